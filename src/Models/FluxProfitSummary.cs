/*
 * Holds one flux profit summary row. Its FluxTradeNum and FluxProfitAmt are plain stored values,
 * and nothing here totals them from FluxProfitDetail rows that share the same UserId, TradeMonth
 * and BrandId.
 */
using System;

namespace MySystem.Models
{
    public class FluxProfitSummary
    {
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        public int Version { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string CreateMan { get; set; }
        public string UpdateMan { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }
        public int BrandId { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// CheckStatus is an int kept apart from Status, and its values are not defined in this
        /// class.
        /// </summary>
        public int CheckStatus { get; set; }
        public int FluxTradeNum { get; set; }
        public decimal FluxProfitAmt { get; set; }
        public int MerUserType { get; set; }
        public string TradeMonth { get; set; }
        public int TopUserId { get; set; }
        public int UserId { get; set; }
    }
}

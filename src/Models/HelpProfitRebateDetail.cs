/*
 * Stores one rebate detail row with separate debit and credit reward amounts for a merchant, user
 * and product type.
 */
using System;

namespace MySystem.Models
{
    public class HelpProfitRebateDetail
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
        public string Remark { get; set; }
        /// <summary>
        /// DebitRewardAmount and CreditRewardAmount are independent decimals with no total
        /// property. TradeDate and TradeMonth are strings, so grouping by month works on text.
        /// </summary>
        public decimal DebitRewardAmount { get; set; }
        public decimal CreditRewardAmount { get; set; }
        public int MerchantId { get; set; }
        public int ProductType { get; set; }
        public int UserId { get; set; }
        public string TradeDate { get; set; }
        public string TradeMonth { get; set; }
    }
}

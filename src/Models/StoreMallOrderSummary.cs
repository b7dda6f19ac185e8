/*
 * Holds one per-store mall order summary row as settable properties. No totals are computed, so
 * OrderNum, OrderAmt, UnitPrice and the settle and refund figures hold whatever values are written
 * into them.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class StoreMallOrderSummary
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
        public int SettleStatus { get; set; }
        public decimal SettleAmt { get; set; }
        public decimal RefundAmt { get; set; }
        public int RefundOrderNum { get; set; }
        /// <summary>
        /// Typed int, unlike the decimal SettleAmt, RefundAmt and UnitPrice beside it, so it can
        /// hold only whole numbers.
        /// </summary>
        public int OrderAmt { get; set; }
        public int OrderNum { get; set; }
        public decimal UnitPrice { get; set; }
        public int BrandId { get; set; }
        public int AgentStoreId { get; set; }
        public int StoreId { get; set; }
        public string TradeMonth { get; set; }
    }
}

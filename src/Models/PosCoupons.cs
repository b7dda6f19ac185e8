/*
 * Holds one coupon as plain properties, sharing the same reduced bookkeeping set as
 * PosCouponOrders.
 */
using System;
namespace MySystem.Models
{
    public class PosCoupons
    {
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }
        public DateTime? UseDate { get; set; }
        /// <summary>
        /// IsLock, IsUse and HelpProfitFlag are unsigned longs starting at 0, while UseDate stays
        /// null until assigned, and nothing keeps IsUse and UseDate in step.
        /// </summary>
        public ulong IsLock { get; set; }
        public ulong IsUse { get; set; }
        public string ExchangeCode { get; set; }
        public int UserId { get; set; }
        public int LeaderUserId { get; set; }
        public int HelpProfitMerchantId { get; set; }
        public int HelpProfitStatus { get; set; }
        public ulong HelpProfitFlag { get; set; }
    }
}

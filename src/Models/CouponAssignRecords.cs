/*
 * Holds one coupon assignment record as a plain set of settable properties with no methods or
 * validation. Only the language defaults apply: ints and decimals start at 0, and strings and
 * nullable dates start at null.
 */
using System;

namespace MySystem.Models
{
    public class CouponAssignRecords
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
        /// <summary>
        /// CouponIds and UserGroupId are strings rather than ints, so whatever format they hold is
        /// read and written outside this class.
        /// </summary>
        public string CouponIds { get; set; }
        public string Mobile { get; set; }
        public string Areas { get; set; }
        public string UserGroupId { get; set; }
        /// <summary>
        /// Each Max/Min pair is two independent decimals or ints, and nothing here requires the Min
        /// value to be at most the Max value.
        /// </summary>
        public decimal CurMoneyMax { get; set; }
        public decimal CurMoneyMin { get; set; }
        public decimal TotalUseIntegralMax { get; set; }
        public decimal TotalUseIntegralMin { get; set; }
        public decimal TotalOrderMoneyMax { get; set; }
        public decimal TotalOrderMoneyMin { get; set; }
        public int UserMaxLevel { get; set; }
        public int UserMinLevel { get; set; }
    }
}

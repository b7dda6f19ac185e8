/*
 * Records one change between two user ids as before and after counts; unlike most classes here it
 * has no Version, CreateMan or UpdateMan.
 */
using System;
namespace MySystem.Models
{
    public class PosCouponOrders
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
        /// <summary>
        /// Nothing here keeps the After values equal to the Before values adjusted by ChangeCount:
        /// BeforeStock 5 with ChangeCount 2 yields no AfterStock, which stays 0 until set.
        /// </summary>
        public int ChangeKind { get; set; }
        public int ChangeCount { get; set; }
        public int AfterOut { get; set; }
        public int AfterTotal { get; set; }
        public int AfterStock { get; set; }
        public int BeforeOut { get; set; }
        public int BeforeTotal { get; set; }
        public int BeforeStock { get; set; }
        public string OrderNo { get; set; }
        public int ToUserId { get; set; }
        public int FromUserId { get; set; }
    }
}

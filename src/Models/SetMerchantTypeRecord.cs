/*
 * Holds one record's values as public get/set properties with no logic, so whatever a caller
 * assigns is kept as is. Nothing checks that the dates, the statuses, or FromUserId and ToUserId
 * agree with each other.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class SetMerchantTypeRecord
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
        /// Held as ulong rather than bool, and starts at 0 on a new instance, as do ActStatus and
        /// BindStatus.
        /// </summary>
        public ulong IsRecyc { get; set; }
        public decimal CreditAmount { get; set; }
        public int PosSnType { get; set; }
        public DateTime? ActDate { get; set; }
        public DateTime? BindDate { get; set; }
        public ulong ActStatus { get; set; }
        public ulong BindStatus { get; set; }
        public string MerNo { get; set; }
        public string PosSn { get; set; }
        public string Note { get; set; }
        public int ToUserId { get; set; }
        public int FromUserId { get; set; }
    }
}

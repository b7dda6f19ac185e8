/*
 * Holds one recharge record as settable properties with no logic. Amount is a decimal with no sign
 * or range check, and BizTime is kept separate from CreateDate; both are nullable.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class SysRechargeRecord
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
        public string ClientIp { get; set; }
        public string BatchCode { get; set; }
        public int SyncStatus { get; set; }
        public decimal Amount { get; set; }
        public DateTime? BizTime { get; set; }
        public int BizType { get; set; }
        public int UserId { get; set; }
        public int ProductType { get; set; }
        /// <summary>
        /// PartnerTradeNo and RechargeRecNo are independent strings, and this class does not
        /// enforce that either one is unique.
        /// </summary>
        public string PartnerTradeNo { get; set; }
        public string RechargeRecNo { get; set; }
    }
}

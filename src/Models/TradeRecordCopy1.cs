/*
 * Carries one trade record as plain settable properties with no logic: its amount, serial and
 * record numbers, the user, merchant, brand and SnNo it ties to, and its flags and dates. Nothing
 * here checks values or ranges.
 */
using System;

namespace MySystem.Models
{
    public class TradeRecordCopy1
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
        public int MerUserId { get; set; }
        public int TopUserId { get; set; }
        public string Remark { get; set; }
        public int BrandId { get; set; }
        /// <summary>
        /// DirectFlag and MerHelpFlag are unsigned 64-bit numbers, unlike the int flags beside
        /// them, so they cannot hold negative values.
        /// </summary>
        public ulong DirectFlag { get; set; }
        public int CapFlag { get; set; }
        public int QrPayFlag { get; set; }
        public int BankCardType { get; set; }
        public decimal TradeAmount { get; set; }
        public string TradeSerialNo { get; set; }
        /// <summary>
        /// ClearDate and TradeDate are nullable and stay null until set.
        /// </summary>
        public DateTime? ClearDate { get; set; }
        public DateTime? TradeDate { get; set; }
        public string SnNo { get; set; }
        public int MerBuddyType { get; set; }
        public int HelpMonthCount { get; set; }
        public ulong MerHelpFlag { get; set; }
        public string MerNo { get; set; }
        public int MerchantId { get; set; }
        public int UserId { get; set; }
        public string RecordNo { get; set; }
    }
}

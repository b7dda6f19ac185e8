/*
 * Carries one flux profit detail row: identity and audit fields shared with the other models, then
 * trade, device and profit values, with no behaviour of its own.
 */
using System;

namespace MySystem.Models
{
    public class FluxProfitDetail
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
        public int MerUserType { get; set; }
        public int TopUserId { get; set; }
        public int BrandId { get; set; }
        public string Remark { get; set; }
        public string PosType { get; set; }
        /// <summary>
        /// FluxProfitAmt, FluxFeeAmt and TradeAmt are separately stored decimals, and no member
        /// derives one from the others.
        /// </summary>
        public decimal FluxProfitAmt { get; set; }
        /// <summary>
        /// FluxStartDate, FluxEndDate, TradeDate, TradeTime and TradeMonth are strings, not
        /// DateTime, so any date arithmetic on them needs parsing first.
        /// </summary>
        public string FluxEndDate { get; set; }
        public string FluxStartDate { get; set; }
        public decimal FluxFeeAmt { get; set; }
        public decimal TradeAmt { get; set; }
        public string TradeOrderNo { get; set; }
        public string FluxOrderNo { get; set; }
        public int ProfitType { get; set; }
        public string SnNo { get; set; }
        public string MerNo { get; set; }
        public int MerchantUserId { get; set; }
        public int MerchantId { get; set; }
        public int UserId { get; set; }
        public string TradeMonth { get; set; }
        public string TradeTime { get; set; }
        public string TradeDate { get; set; }
        public string RecordNo { get; set; }
    }
}

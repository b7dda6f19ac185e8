/*
 * Data holder for one withdrawal: user and bank card details, requested and actual amounts with
 * fees, channel trade numbers, raw request and response text, audit outcome, and a timestamp for
 * each stage.
 */
using System;

namespace MySystem.CashModels
{
    public class WithdrawRecord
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

        public string CashChannel { get; set; }

        public DateTime? OperateDate { get; set; }

        public string OperateBy { get; set; }

        public string Remark { get; set; }

        public string MediaSource { get; set; }

        public string Ip地址 { get; set; }

        public string ReturnMsg { get; set; }

        public string ReturnCode { get; set; }

        /// <summary>
        /// ResData and ReqData hold raw text; nothing here parses or validates it.
        /// </summary>
        public string ResData { get; set; }

        public string ReqData { get; set; }

        /// <summary>
        /// Each stage timestamp here and below is nullable and set on its own; nothing orders them,
        /// so a record can carry an arrival time without an audit time.
        /// </summary>
        public DateTime? TransCompleteTime { get; set; }

        public DateTime? CashTime { get; set; }

        public int TradeStatus { get; set; }

        /// <summary>
        /// Fees and amounts are separate decimal properties, none computed from another, so a
        /// caller that changes TradeAmount must update ActualTradeAmount and the fees itself.
        /// </summary>
        public decimal ManageFee { get; set; }

        public decimal TradeFee { get; set; }

        public decimal ActualTradeAmount { get; set; }

        public decimal TradeAmount { get; set; }

        public string ChannelName { get; set; }

        public string ChannelCode { get; set; }

        public decimal ChannelActualAmount { get; set; }

        public string ChannelTradeNo { get; set; }

        public DateTime? ArrivedTime { get; set; }

        public string AuditRemark { get; set; }

        public int AuditResult { get; set; }

        public int AuditType { get; set; }

        public DateTime? AuditTime { get; set; }

        public string AuditBy { get; set; }

        public DateTime? BizTime { get; set; }

        public string BizName { get; set; }

        public int TradeType { get; set; }

        public string UserBankMobile { get; set; }

        public string BankCardName { get; set; }

        public string UnitedBankNo { get; set; }

        public string BankName { get; set; }

        public string BankCode { get; set; }

        /// <summary>
        /// Card and identity numbers are strings, keeping leading zeros and any letters; "0123"
        /// stored as an int would read 123.
        /// </summary>
        public string BankCardNo { get; set; }

        public string IdcardNo { get; set; }

        public string IdcardType { get; set; }

        public string UserName { get; set; }

        public string UserMobile { get; set; }

        public int UserId { get; set; }

        public string ReqChannelSeq { get; set; }

        public string ReqChannelNo { get; set; }

        public string PartnerTradeNo { get; set; }

        public string CashRecNo { get; set; }
    }
}

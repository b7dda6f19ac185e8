/*
 * Holds one cash record: trade amounts and fees, settlement bank details, channel codes, raw
 * request and response data, and a CashOrderNo. It stores values and computes none.
 */
using System;

namespace MySystem.Models
{
    public class UserCashRecord
    {
        public int Id {get;set;}
        public int Sort {get;set;}
        public int QueryCount {get;set;}
        public int Status {get;set;}
        public int Version {get;set;}
        public DateTime? CreateDate {get;set;}
        public DateTime? UpdateDate {get;set;}
        public string? CreateMan {get;set;}
        public string? UpdateMan {get;set;}
        public string? SeoTitle {get;set;}
        public string? SeoKeyword {get;set;}
        public string? SeoDescription {get;set;}
        public string? Remark {get;set;}
        public string? MediaSource {get;set;}
        public string? Ip {get;set;}
        public DateTime? PaymentDate {get;set;}
        public string? ReturnMsg {get;set;}
        public string? ReturnCode {get;set;}
        public string? ResData {get;set;}
        public string? ReqData {get;set;}
        public decimal ManageFee {get;set;}
        public decimal TradeFee {get;set;}
        /// <summary>
        /// ActualTradeAmount is stored separately from TradeAmount, TradeFee and ManageFee; the
        /// class does not derive it from them.
        /// </summary>
        public decimal ActualTradeAmount {get;set;}
        public decimal TradeAmount {get;set;}
        public string? ChanelName {get;set;}
        public string? ChannelCode {get;set;}
        public string? PayTradeNo {get;set;}
        public int TradeType {get;set;}
        public string? SettleBankName {get;set;}
        public string? SettleBankCardNo {get;set;}
        public string? IdCardNo {get;set;}
        public int UserId {get;set;}
        /// <summary>
        /// CashOrderNo is the only non-nullable string here. Writing null! silences the compiler
        /// warning, but the value is still null at runtime until set.
        /// </summary>
        public string CashOrderNo {get;set;} = null!;
    }
}

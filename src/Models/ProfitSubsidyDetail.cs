/*
 * Holds one subsidy line for a merchant: the subsidy profit and its rate, the credit trade amounts
 * (QR, non-QR and total) next to it, and two user references, SubsidyUserId and BelongUserId.
 * Nothing here ties SubsidyProfit to SubsidyProfitRate or to the amounts. CreditTradeAmt is also
 * not the sum of QrCreditTradeAmt and NonQrCreditTradeAmt unless the caller makes it so.
 */
using System;


namespace MySystem.Models
{
    public class ProfitSubsidyDetail
    {
        #region  Basic Attribute

        public int Id { get; set; }//Id
        public int Sort { get; set; }//Sort
        public int QueryCount { get; set; }//QueryCount
        public int Status { get; set; }//Status
        public int Version { get; set; }//Version
        public DateTime? CreateDate { get; set; }//CreateDate
        public DateTime? UpdateDate { get; set; }//UpdateDate
        public string CreateMan { get; set; }//CreateMan
        public string UpdateMan { get; set; }//UpdateMan
        public string SeoTitle { get; set; }//SeoTitle
        public string SeoKeyword { get; set; }//SeoKeyword
        public string SeoDescription { get; set; }//SeoDescription
        public string Remark { get; set; }//Remark
        public decimal SubsidyProfit { get; set; }//SubsidyProfit
        public decimal SubsidyProfitRate { get; set; }//SubsidyProfitRate
        public decimal CreditProfitRate { get; set; }//CreditProfitRate
        public decimal NonQrCreditTradeAmt { get; set; }//NonQrCreditTradeAmt
        public decimal QrCreditTradeAmt { get; set; }//QrCreditTradeAmt
        public decimal CreditTradeAmt { get; set; }//CreditTradeAmt
        public int SubsidyType { get; set; }//SubsidyType
        public int SubsidyUserId { get; set; }//SubsidyUserId
        /// <summary>
        /// MerHelpFlag is a ulong, so it is never negative and needs an explicit cast to compare
        /// with the int fields.
        /// </summary>
        public ulong MerHelpFlag { get; set; }//MerHelpFlag
        public int BelongUserId { get; set; }//BelongUserId
        /// <summary>
        /// MerStandardDate and MerRegTime are nullable, so null marks a date that was never set,
        /// distinct from DateTime.MinValue.
        /// </summary>
        public DateTime? MerStandardDate { get; set; }//MerStandardDate
        public DateTime? MerRegTime { get; set; }//MerRegTime
        public string SnNo { get; set; }//SnNo
        public string MerNo { get; set; }//MerNo
        public int MerchantId { get; set; }//MerchantId
        /// <summary>
        /// TradeMonth is a string with no enforced format, so comparing or sorting by it works only
        /// as text.
        /// </summary>
        public string TradeMonth { get; set; }//TradeMonth
        public string ProductName { get; set; }//ProductName
        public int BrandId { get; set; }//BrandId
        public string RecordNo { get; set; }//RecordNo
        #endregion
    }
}

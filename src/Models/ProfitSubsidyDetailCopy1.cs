/*
 * Repeats the ProfitSubsidyDetail property set exactly, as its own class, so code written against
 * one type won't accept the other without copying each property across. It stores a single subsidy
 * line: the subsidy profit and rate, a credit profit rate, the QR, non-QR and total credit
 * amounts, two user ids, and the SnNo, MerNo and MerchantId identifiers. It does no validation and
 * derives no values.
 */
using System;


namespace MySystem.Models
{
    public class ProfitSubsidyDetailCopy1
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
        /// <summary>
        /// SubsidyType is an int with no enum attached; it reads as 0 when unset, and this class
        /// gives no value any meaning.
        /// </summary>
        public int SubsidyType { get; set; }//SubsidyType
        public int SubsidyUserId { get; set; }//SubsidyUserId
        public ulong MerHelpFlag { get; set; }//MerHelpFlag
        public int BelongUserId { get; set; }//BelongUserId
        public DateTime? MerStandardDate { get; set; }//MerStandardDate
        public DateTime? MerRegTime { get; set; }//MerRegTime
        public string SnNo { get; set; }//SnNo
        public string MerNo { get; set; }//MerNo
        public int MerchantId { get; set; }//MerchantId
        public string TradeMonth { get; set; }//TradeMonth
        public string ProductName { get; set; }//ProductName
        public int BrandId { get; set; }//BrandId
        /// <summary>
        /// RecordNo is a plain string with no uniqueness rule here, and it is null until set.
        /// </summary>
        public string RecordNo { get; set; }//RecordNo
        #endregion
    }
}

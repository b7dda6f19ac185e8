/*
 * Holds one row of reward figures, pairing each profit with its trade amount for each split
 * (debit, help and not-help credit, QR and non-QR credit, and the credit totals), next to brand
 * and user labels. It has no logic, so the totals agree with the splits only if the code that
 * fills the row makes them agree.
 */
using System;


namespace MySystem.Models
{
    public class ProfitRewardExport
    {
        #region  Basic Attribute

        public int Id { get; set; }//Id
        public int Sort { get; set; }//Sort
        public int QueryCount { get; set; }//QueryCount
        public int Status { get; set; }//Status
        public DateTime? CreateDate { get; set; }//CreateDate
        public DateTime? UpdateDate { get; set; }//UpdateDate
        public string SeoTitle { get; set; }//SeoTitle
        public string SeoKeyword { get; set; }//SeoKeyword
        public string SeoDescription { get; set; }//SeoDescription
        public decimal DebitTradeProfit { get; set; }//DebitTradeProfit
        public decimal DebitTradeAmt { get; set; }//DebitTradeAmt
        public decimal NotHelpCreditTradeProfit { get; set; }//NotHelpCreditTradeProfit
        public decimal NotHelpCreditTradeAmt { get; set; }//NotHelpCreditTradeAmt
        public decimal HelpCreditTradeProfit { get; set; }//HelpCreditTradeProfit
        public decimal HelpCreditTradeAmt { get; set; }//HelpCreditTradeAmt
        public decimal NonQrCreditTradeProfit { get; set; }//NonQrCreditTradeProfit
        public decimal NonQrCreditTradeAmt { get; set; }//NonQrCreditTradeAmt
        public decimal QrCreditTradeProfit { get; set; }//QrCreditTradeProfit
        public decimal QrCreditTradeAmt { get; set; }//QrCreditTradeAmt
        public decimal CreditTradeProfit { get; set; }//CreditTradeProfit
        public decimal CreditTradeAmt { get; set; }//CreditTradeAmt
        public string BrandName { get; set; }//BrandName
        /// <summary>
        /// DirectFlag is a string here, whereas ProfitRecord keeps it as a ulong, so filling this
        /// from those records needs an explicit conversion.
        /// </summary>
        public string DirectFlag { get; set; }//DirectFlag
        /// <summary>
        /// Rank and UserLevel are plain ints that read as 0 when left unset.
        /// </summary>
        public int Rank { get; set; }//Rank
        public int UserLevel { get; set; }//UserLevel
        public string RealName { get; set; }//RealName
        public string MakerCode { get; set; }//MakerCode
        #endregion
    }
}

/*
 * Holds one row of subsidy figures, pairing SubsidyProfit and CreditTradeAmt with text labels such
 * as brand, merchant, direct flag and user names. It has no logic, so every string appears exactly
 * as the code that fills it set it.
 */
using System;


namespace MySystem.Models
{
    public class ProfitSubsidyExport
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
        public decimal SubsidyProfit { get; set; }//SubsidyProfit
        public decimal CreditTradeAmt { get; set; }//CreditTradeAmt
        public string BrandName { get; set; }//BrandName
        /// <summary>
        /// DirectFlag is text here, so a numeric flag from elsewhere must be converted to a string
        /// first.
        /// </summary>
        public string DirectFlag { get; set; }//DirectFlag
        public string MerchantName { get; set; }//MerchantName
        public string KqSnNo { get; set; }//KqSnNo
        public int Rank { get; set; }//Rank
        public int UserLevel { get; set; }//UserLevel
        public string RealName { get; set; }//RealName
        public string MakerCode { get; set; }//MakerCode
        #endregion
    }
}

/*
 * Carries one reward record's figures for a user, brand and merchant: three rate values
 * (AddOrSubRate, ProfitStandardRate, ProfitRate) for each debit and credit split, the profit in
 * each split, and the trade amounts behind them. The class holds no logic, so no total is derived
 * from its parts here. For example, CreditTradeProfit is not computed from the Help, NotHelp, Qr
 * and NonQr values, and whatever code fills the record must keep such totals in step. Unset
 * decimals and ints read as 0, and unset strings and dates read as null.
 */
using System;


namespace MySystem.Models
{
    public class ProfitRewardRecord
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
        public int TopUserId { get; set; }//TopUserId
        /// <summary>
        /// RecordNo and TradeMonth are free strings, and nothing here enforces a format or
        /// uniqueness, so lookups by them depend on how the writer formats them.
        /// </summary>
        public string RecordNo { get; set; }//RecordNo
        public string TradeMonth { get; set; }//TradeMonth
        public string Remark { get; set; }//Remark
        public int CheckStatus { get; set; }//CheckStatus
        /// <summary>
        /// Rates are decimal, so a rate of 0.0063 multiplied by an amount of 10000 gives exactly
        /// 63.0000, with no binary rounding.
        /// </summary>
        public decimal QrDebitAddOrSubRate { get; set; }//QrDebitAddOrSubRate
        public decimal QrDebitProfitStandardRate { get; set; }//QrDebitProfitStandardRate
        public decimal QrDebitProfitRate { get; set; }//QrDebitProfitRate
        public decimal QrCreditAddOrSubRate { get; set; }//QrCreditAddOrSubRate
        public decimal QrCreditProfitStandardRate { get; set; }//QrCreditProfitStandardRate
        public decimal QrCreditProfitRate { get; set; }//QrCreditProfitRate
        public decimal DebitCapSingleReward { get; set; }//DebitCapSingleReward
        public decimal HelpDebitAddOrSubRate { get; set; }//HelpDebitAddOrSubRate
        public decimal HelpDebitProfitStandardRate { get; set; }//HelpDebitProfitStandardRate
        public decimal HelpDebitProfitRate { get; set; }//HelpDebitProfitRate
        public decimal NotHelpDebitAddOrSubRate { get; set; }//NotHelpDebitAddOrSubRate
        public decimal NotHelpDebitProfitStandardRate { get; set; }//NotHelpDebitProfitStandardRate
        public decimal NotHelpDebitProfitRate { get; set; }//NotHelpDebitProfitRate
        public decimal HelpCreditAddOrSubRate { get; set; }//HelpCreditAddOrSubRate
        public decimal HelpCreditProfitStandardRate { get; set; }//HelpCreditProfitStandardRate
        public decimal HelpCreditProfitRate { get; set; }//HelpCreditProfitRate
        public decimal NotHelpCreditAddOrSubRate { get; set; }//NotHelpCreditAddOrSubRate
        public decimal NotHelpCreditProfitStandardRate { get; set; }//NotHelpCreditProfitStandardRate
        public decimal NotHelpCreditProfitRate { get; set; }//NotHelpCreditProfitRate
        /// <summary>
        /// Debit profit is held as a cap part and as non-cap parts split by Help/NotHelp and
        /// Qr/NonQr, matching the DebitCapTradeAmt and non-cap amount properties further down.
        /// </summary>
        public decimal DebitTradeCapProfit { get; set; }//DebitTradeCapProfit
        public decimal HelpDebitNonTradeCapProfit { get; set; }//HelpDebitNonTradeCapProfit
        public decimal NotHelpDebitNonTradeCapProfit { get; set; }//NotHelpDebitNonTradeCapProfit
        public decimal NonQrDebitNonTradeCapProfit { get; set; }//NonQrDebitNonTradeCapProfit
        public decimal QrDebitNonTradeCapProfit { get; set; }//QrDebitNonTradeCapProfit
        public decimal DebitNonTradeCapProfit { get; set; }//DebitNonTradeCapProfit
        public decimal HelpCreditTradeProfit { get; set; }//HelpCreditTradeProfit
        public decimal NotHelpCreditTradeProfit { get; set; }//NotHelpCreditTradeProfit
        public decimal NonQrCreditTradeProfit { get; set; }//NonQrCreditTradeProfit
        public decimal QrCreditTradeProfit { get; set; }//QrCreditTradeProfit
        public decimal CreditTradeProfit { get; set; }//CreditTradeProfit
        public decimal TradeProfit { get; set; }//TradeProfit
        /// <summary>
        /// DebitCapTradeNum is an int count, unlike the decimal amounts beside it, so it can't take
        /// fractional values and can't exceed int.MaxValue (2,147,483,647).
        /// </summary>
        public int DebitCapTradeNum { get; set; }//DebitCapTradeNum
        public decimal DebitCapTradeAmt { get; set; }//DebitCapTradeAmt
        public decimal HelpDebitNonCapTradeAmt { get; set; }//HelpDebitNonCapTradeAmt
        public decimal NotHelpDebitNonCapTradeAmt { get; set; }//NotHelpDebitNonCapTradeAmt
        /// <summary>
        /// This one is named NotCap while the neighbouring debit amounts use NonCap, so any code
        /// that maps these by name must use this exact spelling.
        /// </summary>
        public decimal NonQrDebitNotCapTradeAmt { get; set; }//NonQrDebitNotCapTradeAmt
        public decimal QrDebitNotCapTradeAmt { get; set; }//QrDebitNotCapTradeAmt
        public decimal DebitNonCapTradeAmt { get; set; }//DebitNonCapTradeAmt
        public decimal HelpCreditTradeAmt { get; set; }//HelpCreditTradeAmt
        public decimal NotHelpCreditTradeAmt { get; set; }//NotHelpCreditTradeAmt
        public decimal NonQrCreditTradeAmt { get; set; }//NonQrCreditTradeAmt
        public decimal QrCreditTradeAmt { get; set; }//QrCreditTradeAmt
        public decimal CreditTradeAmt { get; set; }//CreditTradeAmt
        public decimal TradeAmt { get; set; }//TradeAmt
        /// <summary>
        /// The Other amounts have no matching profit properties, unlike the Help, NotHelp, Qr and
        /// NonQr amounts.
        /// </summary>
        public decimal OtherDebitNotCapTradeAmt { get; set; }//OtherDebitNotCapTradeAmt
        public decimal OtherCreditTradeAmt { get; set; }//OtherCreditTradeAmt
        public decimal OtherTradeAmt { get; set; }//OtherTradeAmt
        /// <summary>
        /// ProfitType is a bare int with no enum, so its meaning comes only from the code that
        /// reads it, and an unset value is 0.
        /// </summary>
        public int ProfitType { get; set; }//ProfitType
        public int BrandId { get; set; }//BrandId
        public int MerchantId { get; set; }//MerchantId
        public int UserId { get; set; }//UserId
        #endregion
    }
}

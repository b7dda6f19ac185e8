/*
 * Carries one user's account figures as plain get/set properties with no logic. The class itself
 * does not keep the balance, freeze, total or profit amounts consistent with one another; the code
 * that fills an instance is responsible for that.
 */
using System;

namespace MySystem.Models
{
    public class UserAccount
    {
        public int Id {get;set;}
        public int Sort {get;set;}
        public int QueryCount {get;set;}
        public int Status {get;set;}
        public int Version {get;set;}
        public DateTime? CreateDate {get;set;}
        public DateTime? UpdateDate {get;set;}
        /// <summary>
        /// The string fields are declared nullable, so readers must handle null. The value-type
        /// fields default to zero, and the dates to null.
        /// </summary>
        public string? CreateMan {get;set;}
        public string? UpdateMan {get;set;}
        public string? SeoTitle {get;set;}
        public string? SeoKeyword {get;set;}
        public string? SeoDescription {get;set;}
        /// <summary>
        /// Every money figure is decimal, so sums and differences avoid binary floating-point
        /// rounding.
        /// </summary>
        public decimal TotalOverProfit {get;set;}
        public decimal TeamTotalServiceProfit {get;set;}
        public decimal TeamTotalProfit {get;set;}
        public decimal TeamTotalOverProfit {get;set;}
        public decimal TotalServiceProfit {get;set;}
        public decimal TotalProfit {get;set;}
        public decimal WithdrawAmount {get;set;}
        public int LockStatus {get;set;}
        public int AccountStatus {get;set;}
        public decimal BalanceAmount {get;set;}
        public decimal FreezeAmount {get;set;}
        public decimal TotalAmount {get;set;}
        public int UserProperty {get;set;}
        public int UserType {get;set;}
        public int UserId {get;set;}
        public decimal TempAmount {get;set;}
        public decimal FixedAmount {get;set;}
        public decimal LeaderReserve {get;set;}
        public decimal ValidAmount {get;set;}
        public decimal LeaderBalanceAmount {get;set;}
        public decimal HelpProfitBalanceAmount {get;set;}
    }
}

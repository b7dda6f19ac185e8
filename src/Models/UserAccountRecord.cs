/*
 * Describes one change to a user's account: the change amount plus before and after values for
 * balance, freeze and total, tagged by ChangeType and ProductType integers. The class does no
 * arithmetic, so any before/after relationship depends on the code that fills it.
 */
using System;

namespace MySystem.Models
{
    public class UserAccountRecord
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
        /// <summary>
        /// TransRecordNo may be null, as may the other strings.
        /// </summary>
        public string? TransRecordNo {get;set;}
        public string? Remark {get;set;}
        public decimal AfterBalanceAmount {get;set;}
        public decimal BeforeBalanceAmount {get;set;}
        public decimal AfterFreezeAmount {get;set;}
        public decimal BeforeFreezeAmount {get;set;}
        public decimal AfterTotalAmount {get;set;}
        public decimal BeforeTotalAmount {get;set;}
        public decimal ChangeAmount {get;set;}
        public int ProductType {get;set;}
        public int ChangeType {get;set;}
        public int UserId {get;set;}
    }
}

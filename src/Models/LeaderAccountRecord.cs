/*
 * Records one account change as before and after snapshots of the balance, freeze and total
 * amounts. It matches HelpProfitAccountRecord property for property but is a separate type, so
 * values must be copied across by hand.
 */
using System;

namespace MySystem.Models
{
    public class LeaderAccountRecord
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
        public string TransRecordNo { get; set; }
        public string Remark { get; set; }
        public decimal AfterBalanceAmount { get; set; }
        public decimal BeforeBalanceAmount { get; set; }
        public decimal AfterFreezeAmount { get; set; }
        public decimal BeforeFreezeAmount { get; set; }
        public decimal AfterTotalAmount { get; set; }
        public decimal BeforeTotalAmount { get; set; }
        /// <summary>
        /// ChangeAmount is stored, not derived. ChangeType and ProductType are ints whose codes are
        /// not defined here.
        /// </summary>
        public decimal ChangeAmount { get; set; }
        public int ProductType { get; set; }
        public int ChangeType { get; set; }
        public int UserId { get; set; }
    }
}

/*
 * Records one balance change as paired before and after snapshots of the balance, freeze and total
 * amounts, plus the ChangeAmount. It has the same property set as LeaderAccountRecord.
 */
using System;

namespace MySystem.Models
{
    public class HelpProfitAccountRecord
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
        /// <summary>
        /// No member computes the After values from the Before values and ChangeAmount, so whatever
        /// writes the record must set all seven decimals. For example, BeforeBalanceAmount 100 and
        /// ChangeAmount 20 still leave AfterBalanceAmount at 0 until it is assigned.
        /// </summary>
        public decimal AfterBalanceAmount { get; set; }
        public decimal BeforeBalanceAmount { get; set; }
        public decimal AfterFreezeAmount { get; set; }
        public decimal BeforeFreezeAmount { get; set; }
        public decimal AfterTotalAmount { get; set; }
        public decimal BeforeTotalAmount { get; set; }
        public decimal ChangeAmount { get; set; }
        public int ProductType { get; set; }
        public int ChangeType { get; set; }
        public int UserId { get; set; }
    }
}

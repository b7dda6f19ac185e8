/*
 * Logs one reserve movement with BeforeAmt, ChangeAmt and AfterAmt. Unlike the other models here,
 * it has no Version, CreateMan or UpdateMan properties.
 */
using System;

namespace MySystem.Models
{
    public class LeaderReserveRecord
    {
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }
        public int ChangeType { get; set; }
        /// <summary>
        /// OrderId and SourceUserId are ints defaulting to 0, so an unset value cannot be told
        /// apart from an id of 0.
        /// </summary>
        public int OrderId { get; set; }
        public int SourceUserId { get; set; }
        public string Remark { get; set; }
        public decimal AfterAmt { get; set; }
        public decimal BeforeAmt { get; set; }
        public decimal ChangeAmt { get; set; }
        public string TradeDate { get; set; }
        public string TradeMonth { get; set; }
        public int UserId { get; set; }
    }
}

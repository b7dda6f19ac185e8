/*
 * Holds one activation summary row per store as settable properties with no logic. The five count
 * fields are independent ints, so nothing here makes ActivateNum equal any sum of the others.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class StoreSnActivateSummary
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
        public string Remark { get; set; }
        public int UserApplyNum { get; set; }
        public int EffectActNum { get; set; }
        public int TransferActNum { get; set; }
        public int RejectActNum { get; set; }
        public int ActivateNum { get; set; }
        public int BrandId { get; set; }
        public int AgentStoreId { get; set; }
        public int StoreId { get; set; }
        /// <summary>
        /// TradeMonth and TradeDate are both free strings. No format is checked, and either may be
        /// null.
        /// </summary>
        public string TradeMonth { get; set; }
        public string TradeDate { get; set; }
    }
}

/*
 * Holds one stock-balance row as plain settable properties. The class does no arithmetic, so the
 * Before and After counts, OpSymbol and OpStoreNum are stored independently, and any consistency
 * between them rests with whatever fills them.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class StoreBalance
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
        public int AfterOutNum { get; set; }
        public int BeforeOutNum { get; set; }
        public int AfterLaveNum { get; set; }
        public int BeforeLaveNum { get; set; }
        public int AfterTotalNum { get; set; }
        public int BeforeTotalNum { get; set; }
        /// <summary>
        /// Plain string with no set of allowed values enforced here; it is null on a new instance.
        /// </summary>
        public string OpSymbol { get; set; }
        public int OpStoreNum { get; set; }
        public int BrandId { get; set; }
        public int TransType { get; set; }
        public string TransRecordNo { get; set; }
        public int StoreId { get; set; }
    }
}

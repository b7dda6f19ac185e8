/*
 * Holds one stock-movement row as plain settable properties with no behaviour. It records the
 * source, destination and current store ids, the from and to users with their own dates and
 * remarks, device descriptors, and several int status codes. None of these are validated or
 * derived from one another. On a new instance each int defaults to 0, and each string and date to
 * null.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class StoreStockChange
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
        public string BrandType { get; set; }
        public string ExpressNo { get; set; }
        public int SourceStoreId { get; set; }
        public string ToRemark { get; set; }
        public DateTime? ToDate { get; set; }
        public int ToStoreId { get; set; }
        public int ToUserId { get; set; }
        public string FromRemark { get; set; }
        public DateTime? FromDate { get; set; }
        public int FromUserId { get; set; }
        public string DeviceType { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceVendor { get; set; }
        public int ActRewardUserId { get; set; }
        public int ActiveStatus { get; set; }
        public int BindMerchant { get; set; }
        public int BindStatus { get; set; }
        public int SnStatus { get; set; }
        /// <summary>
        /// Int code with no allowed range enforced here. StoreChangeHistory has a field with the
        /// same name, but nothing links the two classes.
        /// </summary>
        public int StockOpDirect { get; set; }
        public int SnType { get; set; }
        public string SnNo { get; set; }
        public int TransType { get; set; }
        public string BizBatchNo { get; set; }
        public string ChangeNo { get; set; }
        public string ProductName { get; set; }
        public int BrandId { get; set; }
        public int StoreId { get; set; }
    }
}

/*
 * Describes one device within a machine application. It is tied back to that application only by
 * the ApplyId and ApplyNo values, with no navigation property.
 */
using System;

namespace MySystem.Models
{
    public class MachineApplyDetail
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
        /// <summary>
        /// SourceSnNo and UpSrcProName each pair with an int type code, which defaults to 0 even
        /// when its text is null.
        /// </summary>
        public int SourceSnType { get; set; }
        public string SourceSnNo { get; set; }
        public string UpSrcProName { get; set; }
        public int UpSrcProType { get; set; }
        public string DeviceDesc { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceVendor { get; set; }
        public int DeviceStatus { get; set; }
        public string DeviceSnNo { get; set; }
        public int UserId { get; set; }
        public string ProductName { get; set; }
        public int ProductType { get; set; }
        /// <summary>
        /// Both ApplyId and ApplyNo are stored, so keeping them pointed at the same MachineApply is
        /// up to the code that fills them.
        /// </summary>
        public int ApplyId { get; set; }
        public string ApplyNo { get; set; }
    }
}

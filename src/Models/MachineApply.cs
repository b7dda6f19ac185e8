/*
 * Holds one machine application as independent properties on a single object. These cover the
 * applicant and delivery address, the requested device name and count, the audit outcome, shipping
 * and return details, and optional store fields.
 */
using System;

namespace MySystem.Models
{
    public class MachineApply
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
        public string SendSn { get; set; }
        public int TopUserId { get; set; }
        public DateTime? SendDate { get; set; }
        /// <summary>
        /// The Store fields sit beside the applicant's own Address, Areas, Mobile and RealName, so
        /// both sets can be filled and nothing here chooses between them.
        /// </summary>
        public int StoreType { get; set; }
        public int StoreUserId { get; set; }
        public string Remark { get; set; }
        public string StoreManagerMobile { get; set; }
        public string StoreManager { get; set; }
        public string StoreAddress { get; set; }
        public string StoreAreas { get; set; }
        public string StoreName { get; set; }
        public int StoreId { get; set; }
        public string SwapSnExpand { get; set; }
        public string OrderExpand { get; set; }
        public string SwapActProName { get; set; }
        public int SwapActProType { get; set; }
        public int DeliveryType { get; set; }
        public string ExpressName { get; set; }
        public string ExpressNo { get; set; }
        /// <summary>
        /// SendStatus, ReturnStatus and AuditResult are separate int codes, each defaulting to 0,
        /// and no member ties them to Status or to each other.
        /// </summary>
        public int ReturnStatus { get; set; }
        public string ReturnOrderNo { get; set; }
        public int SendStatus { get; set; }
        public DateTime? CompleteTime { get; set; }
        public string AuditRemark { get; set; }
        public int AuditResult { get; set; }
        /// <summary>
        /// AuditTime, CompleteTime, ApplyTime and SendDate are nullable, and null means no time is
        /// stored for that step.
        /// </summary>
        public DateTime? AuditTime { get; set; }
        public string AuditBy { get; set; }
        public DateTime? ApplyTime { get; set; }
        /// <summary>
        /// ApplyDeviceNum is a plain count that is never checked against the number of
        /// MachineApplyDetail rows for this application.
        /// </summary>
        public int ApplyDeviceNum { get; set; }
        public string ApplyDeviceName { get; set; }
        public string Mobile { get; set; }
        public string RealName { get; set; }
        public string Address { get; set; }
        public string Areas { get; set; }
        public string ProductName { get; set; }
        public int BrandId { get; set; }
        public int UserId { get; set; }
        public string ApplyNo { get; set; }
    }
}

/*
 * Holds one storehouse row as plain settable properties with no logic. The three stock counters
 * OutNum, LaveNum and TotalNum are stored separately and never recomputed here. ParentStoreId and
 * ParentNav sit side by side without anything keeping them in step.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class StoreHouse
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
        public string ManageMobile { get; set; }
        public int StoreKind { get; set; }
        public int StoreStatus { get; set; }
        public string LimitTopUserId { get; set; }
        public string Areas { get; set; }
        public string Remark { get; set; }
        public int OutNum { get; set; }
        public int LaveNum { get; set; }
        public int TotalNum { get; set; }
        public int StoreType { get; set; }
        public string ParentNav { get; set; }
        public int ParentStoreId { get; set; }
        public string ManagerEmail { get; set; }
        public int ManageUserId { get; set; }
        public string Address { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// BrandId is a string here, while StoreBalance and the other store classes hold it as int,
        /// so moving values between them needs a conversion.
        /// </summary>
        public string BrandId { get; set; }
        public int UserId { get; set; }
        public string StoreName { get; set; }
        public string StoreNo { get; set; }
        public DateTime? AuthDate { get; set; }
        /// <summary>
        /// Held as ulong and starts at 0; AuthDate is a separate nullable value that nothing ties
        /// to this flag.
        /// </summary>
        public ulong AuthFlag { get; set; }
    }
}

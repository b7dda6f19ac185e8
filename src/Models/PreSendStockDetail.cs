using System;

namespace MySystem.Models
{
    /// <summary>
    /// A reserved transfer of one device (SnId/SnNo) from one agency/user to another. The flags are
    /// UInt64, which maps to a MySQL bit column, so compare them with 0 or 1, not as bool.
    /// </summary>
    public  class PreSendStockDetail
    {
        /// <summary>
        /// 预订划拨数量明细   预订划拨 的情况下，单据锁定，一定时间后自动取消定时任务。
        /// </summary>
        #region Fields
        public Int32 Id { get;set;} 
        /// <summary>
        /// Shared base columns. Cancellation is tracked by CancelFlag and CancelDate, not by
        /// Status.
        /// </summary>
        public Int32 Sort { get;set;} 
        public Int32 QueryCount { get;set;} 
        /// <summary>
        /// A row can be applied (ApplyFlag 1) and later cancelled (CancelFlag 1). Check both flags
        /// before treating stock as reserved.
        /// </summary>
        public Int32 Status { get;set;} 
        public DateTime? CreateDate { get;set;} 
        public DateTime? UpdateDate { get;set;} 
        public String SeoTitle { get;set;} 
        public String SeoKeyword { get;set;} 
        public String SeoDescription { get;set;}
        /// <summary>
        /// 取消时间
        /// </summary>
        public DateTime? CancelDate { get;set;}
        /// <summary>
        /// 取消标志 0:未取消，1已取消
        /// </summary>
        public UInt64 CancelFlag { get;set;}
        /// <summary>
        /// 从哪个机构    机构 关联 sys_store
        /// </summary>
        public Int32 FromStoreId { get;set;}
        /// <summary>
        /// 申请人id 人员 关联 sys_user
        /// </summary>
        public Int32 FromUserId { get;set;}
        /// <summary>
        /// 申请时间
        /// </summary>
        public DateTime? ApplyDate { get;set;}
        /// <summary>
        /// 申请标志 0:未预订 1:已预订
        /// </summary>
        public UInt64 ApplyFlag { get;set;}
        /// <summary>
        /// 源机构
        /// </summary>
        public Int32 SourceStoreId { get;set;}
        /// <summary>
        /// 转移到一级审批或，备注
        /// </summary>
        public String ToRemark { get;set;}
        /// <summary>
        /// 到哪个机构  机构 关联 sys_store
        /// </summary>
        public Int32 ToStoreId { get;set;}
        /// <summary>
        /// 到哪个用户ID 人员 关联 sys_user
        /// </summary>
        public Int32 ToUserId { get;set;}
        /// <summary>
        /// 机具 关联 posmachinestwo
        /// </summary>
        public Int32 SnId { get;set;}
        /// <summary>
        /// SN号 关联 posmachinestwo
        /// </summary>
        public String SnNo { get;set;}
        /// <summary>
        /// 所属品牌BrandId
        /// </summary>
        public Int32 BrandId { get;set;}
        /// <summary>
        /// 所从哪个机构划过来  机构 关联 sys_store
        /// </summary>
        public Int32 StoreId { get;set;}
        #endregion
    }

}

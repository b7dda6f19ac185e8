using System;

namespace MySystem.Models
{
    /// <summary>
    /// Device row that agencies and merchants pass between each other. Owner, binding and
    /// activation are stored as plain ids and 0/1 ints, so no database foreign key or enum is
    /// implied by this type.
    /// </summary>
    public  class PosMachinesTwo
    {
        /// <summary>
        /// 供机构、商户转换的设备表
        /// </summary>
        #region Fields
        public Int32 Id { get;set;} 
        /// <summary>
        /// Sort, QueryCount, Status, the two dates and the Seo fields are the shared base columns
        /// that every entity here repeats. A nullable CreateDate means an unsaved or imported row
        /// can lack it.
        /// </summary>
        public Int32 Sort { get;set;} 
        public Int32 QueryCount { get;set;} 
        public Int32 Status { get;set;} 
        /// <summary>
        /// Status is an int with no meaning given in this file. It is separate from ActivationState
        /// and BindingState, which carry the 0/1 device states.
        /// </summary>
        public DateTime? CreateDate { get;set;} 
        /// <summary>
        /// UpdateDate is nullable, so readers must handle null before comparing times.
        /// </summary>
        public DateTime? UpdateDate { get;set;} 
        /// <summary>
        /// SEO columns are carried on a device row only because every model shares the same column
        /// set. Nothing in this class reads them.
        /// </summary>
        public String SeoTitle { get;set;} 
        public String SeoKeyword { get;set;} 
        public String SeoDescription { get;set;}
        /// <summary>
        /// 供机构余量
        /// </summary>
        public Int32 SourceStoreId { get;set;}
        /// <summary>
        /// 对应partner_transfer_order
        /// </summary>
        public Int32 OrderId { get;set;}
        /// <summary>
        /// 回收期限
        /// </summary>
        public DateTime? RecycEndDate { get;set;}
        /// <summary>
        /// 设备类型，业主机，主机
        /// </summary>
        public String DeviceKind { get;set;}
        /// <summary>
        /// 设备名称
        /// </summary>
        public String DeviceName { get;set;}
        /// <summary>
        /// 批次号，关联机具批次表
        /// </summary>
        public String BatchNo { get;set;} 
        /// <summary>
        /// 设备型号ICR1000-L
        /// </summary>
        public String DeviceType { get;set;} 
        /// <summary>
        /// 设备sn类型（0：星POS, 1：非星pos）
        /// </summary>
        public Int32 PosSnType { get;set;}
        /// <summary>
        /// 绑定商户Id,关联商户表。(正在用的,更新后的)
        /// </summary>
        public Int32 BindMerchantId { get;set;} 
        /// <summary>
        /// 参加的活动，配置模板活动列表中返回
        /// </summary>
        public String ActivityList { get;set;} 
        /// <summary>
        /// 设备属性:扫码交易金额
        /// </summary>
        public Decimal ScanQrTrade { get;set;} 
        /// <summary>
        /// 借记卡交易金额
        /// </summary>
        public Decimal DebitCardTrade { get;set;} 
        /// <summary>
        /// 拥有者机构Id，关联sys_store表
        /// </summary>
        public Int32 StoreId { get;set;} 
        /// <summary>
        /// 退回次数
        /// </summary>
        public Int32 RecycBackCount { get;set;} 
        /// <summary>
        /// 获得奖励参数（D0:消费金额|D1:消费金额|见点:消费金额）
        /// </summary>
        public String PrizeParams { get;set;} 
        /// <summary>
        /// 设备属性:是否是vip设备
        /// </summary>
        public UInt64 IsVip { get;set;} 
        /// <summary>
        /// 设备属性:贷记卡交易金额
        /// </summary>
        public Decimal CreditTrade { get;set;}
        /// <summary>
        /// 所属品牌BrandId
        /// </summary>
        public int BrandId { get; set; } 
        /// <summary>
        /// 机构商户层级关系
        /// </summary>
        public String UserNav { get;set;} 
        /// <summary>
        /// 购买用户ID，关联sys_user表
        /// </summary>
        public Int32 BuyUserId { get;set;} 
        /// <summary>
        /// 划拨时间
        /// </summary>
        public DateTime? TransferTime { get;set;} 
        /// <summary>
        /// POS机设备SN号
        /// </summary>
        public String PosSn { get;set;} 
        /// <summary>
        /// 采购至上级，1：是，0：否
        /// </summary>
        public Int32 IsPurchase { get;set;} 
        /// <summary>
        /// 拥有者用户Id,关联用户表
        /// </summary>
        public Int32 UserId { get;set;} 
        /// <summary>
        /// 绑定时间（不秒）yyyyMMddHHmmss
        /// </summary>
        public DateTime? BindingTime { get;set;} 
        /// <summary>
        /// 激活时间（不秒）yyyyMMddHHmmss
        /// </summary>
        public DateTime? ActivationTime { get;set;} 
        /// <summary>
        /// N/A源系统其他字段
        /// </summary>
        public String Detail { get;set;} 
        /// <summary>
        ///设备激活状态，1：已激活; 0：未激活 
        /// </summary>
        public Int32 ActivationState { get;set;} 
        /// <summary>
        /// 0：未绑定 , 1：已绑定
        /// </summary>
        public Int32 BindingState { get;set;} 
        /// <summary>
        /// 领导人Id，关联user表
        /// </summary>
        public Int32 LeaderUserId { get;set;} 
        /// <summary>
        /// 上一级用户Id，关联user表,记录该设备是从哪个用户那里转让过来的
        /// </summary>
        public Int32 PreUserId { get;set;} 
        /// <summary>
        /// 是否是第一次录入sn号
        /// </summary>
        public Int32 IsFirst { get;set;} 
        #endregion
    }

}

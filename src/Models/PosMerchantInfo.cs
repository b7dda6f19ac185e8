using System;

namespace MySystem.Models
{
    /// <summary>
    /// Merchant row bound to a terminal. BrandId and SnStoreId tie it to the device side, and
    /// KqSnNo holds the serial number as text, so joins by serial number compare strings.
    /// </summary>
    public  class PosMerchantInfo
    {
        /// <summary>
        /// POS机商户信息表 
        /// </summary>
        #region Fields
        public Int32 Id { get;set;} 
        /// <summary>
        /// Shared base columns. Status here is separate from ActiveStatus and MerStatus, which
        /// carry the merchant's own states.
        /// </summary>
        public Int32 Sort { get;set;} 
        public Int32 QueryCount { get;set;} 
        /// <summary>
        /// MerUserType, ActType and MerStatus further down are plain ints whose meanings live only
        /// in their comments. A new code needs every reader updated, not a type change.
        /// </summary>
        public Int32 Status { get;set;} 
        /// <summary>
        /// Timestamps are nullable. MerStandardDate, KqRegTime and MatchTime below are nullable as
        /// well, so a date check on any of them must treat null as "not yet".
        /// </summary>
        public DateTime? CreateDate { get;set;} 
        public DateTime? UpdateDate { get;set;} 
        public String SeoTitle { get;set;} 
        public String SeoKeyword { get;set;} 
        public String SeoDescription { get;set;}
        /// <summary>
        /// 商户所属的顶级用户Id ,供计算活动用
        /// </summary>
        public Int32 TopUserId { get;set;}
        /// <summary>
        /// 商户类型： 0:无码商户，1：注册转码商户,2:注册一代,3:扫码一代，95:快钱申请中，96：快钱导入, 97:未知, 98:老博思特导入,99:老爱店商户
        /// </summary>
        public Int32 MerUserType { get;set;}
        /// <summary>
        /// 备注
        /// </summary>
        public String Remark { get;set;}
        /// <summary>
        /// 所在城市名称
        /// </summary>
        public String City { get;set;}
        /// <summary>
        /// 所在省份名称
        /// </summary>
        public String Province { get;set;}
        /// <summary>
        /// 所属机具的品牌
        /// </summary>
        public Int32 BrandId { get;set;}
        /// <summary>
        /// POS机SN，关联商户sn信息
        /// </summary>
        public Int32 SnStoreId { get;set;}
        /// <summary>
        /// 发展商户类型描述
        /// </summary>
        public String ActTypeDesc { get;set;}
        /// <summary>
        /// 发展商户类型:绑卡拓展，扫码拓展，活动商户
        /// </summary>
        public Int32 ActType { get;set;}
        /// <summary>
        /// 返现资格
        /// </summary>
        public Int32 RebateQual { get;set;}
        /// <summary>
        /// 商户达标时间
        /// </summary>
        public DateTime? MerStandardDate { get;set;}
        /// <summary>
        /// 账户注册时间
        /// </summary>
        public DateTime? KqRegTime { get;set;}
        /// <summary>
        /// 匹配时间
        /// </summary>
        public DateTime? MatchTime { get;set;}
        /// <summary>
        /// SN绑定申请人
        /// </summary>
        public Int32 SnApplyUserId { get;set;}
        /// <summary>
        /// SN绑定方式;0：扫描,1:输入
        /// </summary>
        public Int32 SnType { get;set;}
        /// <summary>
        /// 用户商户无码商户,关联商户表
        /// </summary>
        public Int32 MerUserId { get;set;} 
        /// <summary>
        /// 所属机构Id，关联机构表
        /// </summary>
        public Int32 UserId { get;set;} 
        /// <summary>
        /// 客户经理姓名
        /// </summary>
        public String MgrName { get;set;} 
        /// <summary>
        /// 客户经理编号
        /// </summary>
        public String MgrNo { get;set;} 
        /// <summary>
        /// 获利直接推荐用户Id（第一级）
        /// </summary>
        public Int32 DirectUserId { get;set;} 
        /// <summary>
        ///0：未激活,1：激活 
        /// </summary>
        public Int32 ActiveStatus { get;set;} 
        /// <summary>
        /// 星POS商户审批是否通过【字典1-81】:入力中、开户中、待平台审批、待种子审批、中心审批、提交风控待审批、中心审批通过、中心审批不通过、审核通过、审核不通过、开户成功】
        /// </summary>
        public Int32 MerStatus { get;set;} 
        /// <summary>
        /// SN，关联星POS机设备表
        /// </summary>
        public String KqSnNo { get;set;} 
        /// <summary>
        /// 商户编号
        /// </summary>
        public String KqMerNo { get;set;} 
        /// <summary>
        /// 身份证号
        /// </summary>
        public String MerIdcardNo { get;set;} 
        /// <summary>
        /// 真实姓名
        /// </summary>
        public String MerRealName { get;set;} 
        /// <summary>
        /// 商户超级账户手机
        /// </summary>
        public String MerchantMobile { get;set;} 
        /// <summary>
        /// 星POS商户名称
        /// </summary>
        public String MerchantName { get;set;} 
        /// <summary>
        /// 星POS商户编号
        /// </summary>
        public String MerchantNo { get;set;} 
        #endregion
    }

}

using System;

namespace MySystem.Models
{
    /// <summary>
    /// Profit-sharing record returned from the WeChat split. Status 0 means add cancelled and 2
    /// means split cancelled, unlike the generic 1/0 meaning used elsewhere. UnfreezeUnsplit is a
    /// bit column mapped to UInt64.
    /// </summary>
    public  class ProfitReceiveRecord
    {
        /// <summary>
        /// 微信获利记录表  
        /// name : 多个用|分割，fixdVal: 属性 :0:平台担保收款，1:不需要平台担保
        ////模式 result_msg 备注，ObjectId 现在为子取样姓名，描述
        /// </summary>
        #region Fields
        
        public Int32 Id { get; set; }

        /// <summary>
        /// Icon:排序字段一般为排序号
        /// </summary>				
        public Int32 Sort { get; set; }

        /// <summary>
        /// Icon:本实体统计查询次数
        /// </summary>				
        public Int32 QueryCount { get; set; }

        /// <summary>
        /// Icon:信息状态：1正常，0取消添加，2取消分账
        /// </summary>				
        public Int32 Status { get; set; }

        /// <summary>
        /// Icon:数据库版本号，用于并发管控
        /// </summary>				
        public Int32 Version { get; set; }

        /// <summary>
        /// Icon:创建时间
        /// </summary>				
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// Icon:更新时间
        /// </summary>				
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// Icon:创建人
        /// </summary>				
        public String CreateMan { get; set; }

        /// <summary>
        /// Icon:更新人
        /// </summary>				
        public String UpdateMan { get; set; }

        /// <summary>
        /// Icon:seo标题
        /// </summary>				
        public String SeoTitle { get; set; }

        /// <summary>
        /// Icon:seo关键词
        /// </summary>				
        public String SeoKeyword { get; set; }

        /// <summary>
        /// Icon:seo描述
        /// </summary>				
        public String SeoDescription { get; set; }

        /// <summary>
        /// Icon:状态
        /// </summary>				
        public String State { get; set; }

        /// <summary>
        /// Icon:微信返回订单Id
        /// </summary>				
        public String OrderId { get; set; }

        /// <summary>
        /// Icon:解冻剩余资金：FALSE：不解冻剩余资金，TRUE：解冻剩余资金
        /// </summary>				
        public UInt64 UnfreezeUnsplit { get; set; }

        /// <summary>
        /// Icon:描述
        /// </summary>				
        public String Description { get; set; }

        /// <summary>
        /// Icon:金额
        /// </summary>				
        public Decimal Amount { get; set; }

        /// <summary>
        /// Icon:第三方系统分润订单号
        /// </summary>				
        public String OutOrderNo { get; set; }

        /// <summary>
        /// Icon:微信分账返回交易ID
        /// </summary>				
        public String TransactionId { get; set; }

        /// <summary>
        /// Icon:自定义交易关系
        /// </summary>				
        public String CustomRelation { get; set; }

        /// <summary>
        /// Icon:关系类型
        /// </summary>				
        public String RelationType { get; set; }

        /// <summary>
        /// Icon:不写为经销商商户名（已加密）
        /// 名称
        /// </summary>				
        public String Name { get; set; }

        /// <summary>
        /// Icon:商户 merchant_id ,代理用户 agent_id ,平台 platform,其他名称
        /// </summary>				
        public String Account { get; set; }

        /// <summary>
        /// Icon:类型分润账户
        /// </summary>				
        public String Type { get; set; }

        /// <summary>
        /// Icon:公众号，小程序商户的appid,关联公众号
        /// </summary>				
        public String SubAppId { get; set; }

        /// <summary>
        /// Icon:appid,统一使用微信公众号的appid
        /// </summary>				
        public String AppId { get; set; }

        /// <summary>
        /// Icon:商户号
        /// </summary>				
        public String SubMchid { get; set; }

        /// <summary>
        /// Icon:商户Id
        /// </summary>				
        public Int32 MerchantId { get; set; }

        #endregion
    }

}

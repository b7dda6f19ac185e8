using System;

namespace MySystem.Models
{
    /// <summary>
    /// Profit-sharing receiver setup per merchant. RelationType and Type are free strings that must
    /// match the values WeChat accepts, because nothing here validates them.
    /// </summary>
    public  class ProfitReceives
    {
        /// <summary>
        /// 微信获利分配表  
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
        /// Icon:信息状态：1正常，0删除等其他状态,可自行定义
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
        /// Icon:自定义交易关系,U+R+ENCRYPT_ID=
        /// </summary>				
        public String CustomRelation { get; set; }

        /// <summary>
        /// Icon:关系类型：SERVICE_PROVIDER:服务商、STORE:门店、STAFF:员工、STORE_OWNER:店主、PARTNER:合作伙伴、HEADQUARTER:总部、BRAND:品牌方、DISTRIBUTOR:分销商、
        ///USER:用户、SUPPLIER:供应商、CUSTOM:自定义
        /// </summary>				
        public String RelationType { get; set; }

        /// <summary>
        /// Icon:不写为经销商商户名（已加密）
        /// </summary>				
        public String Name { get; set; }

        /// <summary>
        /// Icon:merchant_id,代理用户 agent_id ,平台 platform,其他
        /// </summary>				
        public String Account { get; set; }

        /// <summary>
        /// Icon:REALNAME_OPENID,AGENT等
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

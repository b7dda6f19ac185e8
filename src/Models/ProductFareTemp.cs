using System;

namespace MySystem.Models
{
    /// <summary>
    /// Merchant shipping fee template. TransportMode and MeterMode are int codes (1 express / 2
    /// pickup; 1 weight / 2 volume / 3 pieces), and IsFree is a bit column mapped to UInt64.
    /// Per-area differences live in ProductFareAreas under this Id.
    /// </summary>
    public  class ProductFareTemp
    {
        /// <summary>
        /// 商家产品运费模板表  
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
        /// Icon:超出"超出运送量"的运费（￥）
        /// </summary>				
        public Decimal MoreFee { get; set; }

        /// <summary>
        /// Icon:超出数量
        /// </summary>				
        public Decimal MoreAmount { get; set; }

        /// <summary>
        /// Icon:如果在指定送的地址以外的，需要加的运费（￥）
        /// </summary>				
        public Decimal FirstFee { get; set; }

        /// <summary>
        /// Icon:起送数量
        /// </summary>				
        public Decimal FirstAmount { get; set; }

        /// <summary>
        /// Icon:商户Id
        /// </summary>				
        public Int32 MerchantId { get; set; }

        /// <summary>
        /// Icon:运送方式1：快递，2：自提
        /// </summary>				
        public Int32 TransportMode { get; set; }

        /// <summary>
        /// Icon:计量方式1：重量，2：体积，3：件数
        /// </summary>				
        public Int32 MeterMode { get; set; }

        /// <summary>
        /// Icon:是否免费快递
        /// </summary>				
        public UInt64 IsFree { get; set; }

        /// <summary>
        /// Icon:发货日期,快递发货时间，自提自提时间
        /// </summary>				
        public Int32 SendDate { get; set; }

        /// <summary>
        /// Icon:发货地址
        /// </summary>				
        public String SendAddress { get; set; }

        /// <summary>
        /// Icon:发货地区
        /// </summary>				
        public String SendAreas { get; set; }

        /// <summary>
        /// Icon:名称
        /// </summary>				
        public String Name { get; set; }

        #endregion
    }

}

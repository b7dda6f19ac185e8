using System;

namespace MySystem.Models
{
    /// <summary>
    /// Stock/price variant of a product (ProductId). IdList and ColName describe the spec
    /// combination as text.
    /// </summary>
    public  class ProductNorm
    {
        /// <summary>
        /// 商品库存规格表  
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
        /// Icon:本商品，用户单笔订单可以购买的数量。(0：不限  n：限购数量个)
        /// </summary>				
        public Int32 LimitCount { get; set; }

        /// <summary>
        /// Icon:商户ID
        /// </summary>				
        public Int32 MerchantId { get; set; }

        /// <summary>
        /// Icon:规格编码
        /// </summary>				
        public String Code { get; set; }

        /// <summary>
        /// Icon:成本价
        /// </summary>				
        public Decimal CostPrice { get; set; }

        /// <summary>
        /// Icon:购买数量
        /// </summary>				
        public Int32 BuyCount { get; set; }

        /// <summary>
        /// Icon:下属库存
        /// </summary>				
        public Int32 Stock { get; set; }

        /// <summary>
        /// Icon:所属商品id
        /// </summary>				
        public Int32 ProductId { get; set; }

        /// <summary>
        /// Icon:社员积分
        /// </summary>				
        public Decimal UserIntegral { get; set; }

        /// <summary>
        /// Icon:会员价
        /// </summary>				
        public Decimal UserPrice { get; set; }

        /// <summary>
        /// Icon:积分
        /// </summary>				
        public Decimal Integral { get; set; }

        /// <summary>
        /// Icon:价格
        /// </summary>				
        public Decimal Price { get; set; }

        /// <summary>
        /// Icon:型号id
        /// </summary>				
        public String IdList { get; set; }

        /// <summary>
        /// Icon:型号名称
        /// </summary>				
        public String ColName { get; set; }

        #endregion
    }

}

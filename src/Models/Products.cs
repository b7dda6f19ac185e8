using System;

namespace MySystem.Models
{
    /// <summary>
    /// Product row. LimitCount 0 means no per-order limit, and the IsRecommend/IsLimit flags are
    /// UInt64 bit columns. ColId may hold several ids separated by '|'.
    /// </summary>
    public  class Products
    {
        /// <summary>
        /// 产品表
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
        /// Icon:商品编码
        /// </summary>				
        public String ProductCode { get; set; }

        /// <summary>
        /// Icon:链接锚点
        /// </summary>				
        public String Title2 { get; set; }

        /// <summary>
        /// Icon:产品标题
        /// </summary>				
        public String Title { get; set; }

        /// <summary>
        /// Icon:是否是促销热销商品
        /// </summary>				
        public UInt64 IsRecommend3 { get; set; }

        /// <summary>
        /// Icon:是否精品
        /// </summary>				
        public UInt64 IsRecommend2 { get; set; }

        /// <summary>
        /// Icon:月销量
        /// </summary>				
        public Int32 MonthSale { get; set; }

        /// <summary>
        /// Icon:商户分类/分组主键
        /// </summary>				
        public String MerchantColId { get; set; }

        /// <summary>
        /// Icon:产品参数设定：json存储
        /// </summary>				
        public String NormJson { get; set; }

        /// <summary>
        /// Icon:关联链接（由联级生成带坐标URL）
        /// </summary>				
        public String LinkUrl { get; set; }

        /// <summary>
        /// Icon:分享详情页
        /// </summary>				
        public String ShareDetail { get; set; }

        /// <summary>
        /// Icon:属性id列表
        /// </summary>				
        public String NormIds { get; set; }

        /// <summary>
        /// Icon:产品类型
        /// </summary>				
        public Int32 MerchantClassId { get; set; }

        /// <summary>
        /// Icon:关键字
        /// </summary>				
        public String KeyWord { get; set; }

        /// <summary>
        /// Icon:本商品，用户单笔订单可以购买的数量。(0：不限  n：限购数量个)
        /// </summary>				
        public Int32 LimitCount { get; set; }

        /// <summary>
        /// Icon:运费模板ID
        /// </summary>				
        public Int32 FareTemplateId { get; set; }

        /// <summary>
        /// Icon:成本价，用户、商户成本
        /// </summary>				
        public Decimal CostPrice { get; set; }

        /// <summary>
        /// Icon:发布日期
        /// </summary>				
        public DateTime? PublishDate { get; set; }

        /// <summary>
        /// Icon:Icon社员积分
        /// </summary>				
        public Decimal UserIntegral { get; set; }

        /// <summary>
        /// Icon:会员价，不是指用户
        /// </summary>				
        public Decimal MemberPrice { get; set; }

        /// <summary>
        /// Icon:积分
        /// </summary>				
        public Decimal Integral { get; set; }

        /// <summary>
        /// Icon:一般价格
        /// </summary>				
        public Decimal Price { get; set; }

        /// <summary>
        /// Icon:原价
        /// </summary>				
        public Decimal SourcePrice { get; set; }

        /// <summary>
        /// Icon:是否是限售商品（促销商品）
        /// </summary>				
        public UInt64 IsLimit { get; set; }

        /// <summary>
        /// Icon:商品活动有效期时间
        /// </summary>				
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Icon:商品活动有效期时间
        /// </summary>				
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Icon:商户Id not for null default 1
        /// </summary>				
        public Int32 MerchantId { get; set; }

        /// <summary>
        /// Icon:是否是推荐商品
        /// </summary>				
        public UInt64 IsRecommend { get; set; }

        /// <summary>
        /// Icon:好评率
        /// </summary>				
        public Decimal GoodPercent { get; set; }

        /// <summary>
        /// Icon:评论总数
        /// </summary>				
        public Int32 CommentCount { get; set; }

        /// <summary>
        /// Icon:类别编号 multiple tags use the | to segment these
        /// </summary>				
        public String ColId { get; set; }

        /// <summary>
        /// Icon:商品详细页图片路径列表
        /// </summary>				
        public String DetailPicPath { get; set; }

        /// <summary>
        /// Icon:模块列表图片
        /// </summary>				
        public String ListPicPath { get; set; }

        /// <summary>
        /// Icon:销售量
        /// </summary>				
        public Int32 BuyCount { get; set; }

        /// <summary>
        /// Icon:库存
        /// </summary>				
        public Int32 Stock { get; set; }

        /// <summary>
        /// Icon:内容,内容格式化包括ubb格式
        /// </summary>				
        public String Contents { get; set; }

        /// <summary>
        /// Icon:详细
        /// </summary>				
        public String Details { get; set; }

        /// <summary>
        /// Icon:名称
        /// </summary>				
        public String ProductName { get; set; }

        #endregion
    }

}

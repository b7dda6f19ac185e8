using System;

namespace MySystem.Models
{
    /// <summary>
    /// Per-area override rows for a fare template, linked by TemplateId. They carry the same
    /// first/more fee pair as ProductFareTemp. Example: FirstAmount 1, FirstFee 10, MoreAmount 1,
    /// MoreFee 5 gives 3 units costing 10 + 2×5 = 20.
    /// </summary>
    public  class ProductFareAreas
    {
        /// <summary>
        /// 模板区域管理表，ProductFareAreas列表没啥用，获取ProductFareTemplate列表关联获取  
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
        /// Icon:设置区域
        /// </summary>				
        public String Areas { get; set; }

        /// <summary>
        /// Icon:模板ID
        /// </summary>				
        public Int32 TemplateId { get; set; }

        /// <summary>
        /// Icon:商户Id
        /// </summary>				
        public Int32 MerchantId { get; set; }

        #endregion
    }

}

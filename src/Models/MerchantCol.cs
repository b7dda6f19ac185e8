using System;

namespace MySystem.Models
{
    /// <summary>
    /// A store-level category. ParentId points to another row and so forms a tree within one
    /// MerchantId. ColId is a separate string key, distinct from the numeric Id. Recommend is an
    /// unsigned integer flag rather than a bool, so test it against 0 and 1. ColName and ColEnName
    /// are carried as two separate names, and ColPicPath holds the image path as text.
    /// </summary>
    public class MerchantCol
    {
        /// <summary>
        /// ID
        /// </summary>
        
        public int Id { get; set; }
        /// <summary>
        /// 排序
        /// </summary>

        public int Sort { get; set; }
        /// <summary>
        /// 查看次数
        /// </summary>

        public int QueryCount { get; set; }
        /// <summary>
        /// 当前状态
        /// </summary>

        public int Status { get; set; }
        /// <summary>
        /// 只读状态
        /// </summary>

        public int Version { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>

        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>

        public DateTime? UpdateDate { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>

        public string CreateMan { get; set; }
        /// <summary>
        /// 更新人
        /// </summary>

        public string UpdateMan { get; set; }
        /// <summary>
        /// 标题
        /// </summary>

        public string SeoTitle { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>

        public string SeoKeyword { get; set; }
        /// <summary>
        /// 描述
        /// </summary>

        public string SeoDescription { get; set; }
        /// <summary>
        /// 店铺Id
        /// </summary>

        public int MerchantId { get; set; }
        /// <summary>
        /// 父Id
        /// </summary>

        public int ParentId { get; set; }
        /// <summary>
        /// 名称
        /// </summary>

        public string ColEnName { get; set; }
        /// <summary>
        /// 推荐
        /// </summary>

        public ulong Recommend { get; set; }
        /// <summary>
        /// 详情
        /// </summary>

        public string ColDetail { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>

        public string ColPicPath { get; set; }
        /// <summary>
        /// 名称
        /// </summary>

        public string ColName { get; set; }
        /// <summary>
        /// ColId
        /// </summary>

        public string ColId { get; set; }

    }
}

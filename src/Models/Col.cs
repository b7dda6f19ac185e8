using System;

namespace MySystem.Models
{
    /// <summary>
    /// A content column in a tree, where ParentId points to the parent column. ColPicPath holds
    /// several image paths separated by commas. Separate template names serve the PC and mobile
    /// list and detail pages. Recommend is an unsigned integer flag, so test it as nonzero rather
    /// than as a bool. ListPageCount sets how many list pages the column has.
    /// </summary>
    public class Col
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
        /// 点击数
        /// </summary>
        public int QueryCount { get; set; }

        /// <summary>
        /// 数据状态（1501有效 1502无效）
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 乐观锁定
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// 记录创建时间
        /// </summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// 记录修改时间
        /// </summary>
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string CreateMan { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        public string UpdateMan { get; set; }

        /// <summary>
        /// SEO标题
        /// </summary>
        public string SeoTitle { get; set; }

        /// <summary>
        /// SEO关键词
        /// </summary>
        public string SeoKeyword { get; set; }

        /// <summary>
        /// SEO描述
        /// </summary>
        public string SeoDescription { get; set; }

        /// <summary>
        /// class名称
        /// </summary>
		public string ClassName { get; set; }

        /// <summary>
        /// col英文导航路径
        /// </summary>
		public string ColEnNav { get; set; }

        /// <summary>
        /// 上级栏目ID
        /// </summary>
		public int ParentId { get; set; }

        /// <summary>
        /// 列表页数
        /// </summary>
		public int ListPageCount { get; set; }

        /// <summary>
        /// 移动端详情页模板名称
        /// </summary>
		public string DetailTempM { get; set; }

        /// <summary>
        /// 移动端列表页模板名称
        /// </summary>
		public string ListTempM { get; set; }

        /// <summary>
        /// pc详情页模板名称
        /// </summary>
		public string DetailTemp { get; set; }

        /// <summary>
        /// pc列表模板页名称
        /// </summary>
		public string ListTemp { get; set; }

        /// <summary>
        /// URL
        /// </summary>
		public string Url { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
		public string Contents { get; set; }

        /// <summary>
        /// 英文名称
        /// </summary>
		public string ColEnName { get; set; }

        /// <summary>
        /// 栏目推荐
        /// </summary>
		public ulong Recommend { get; set; }

        /// <summary>
        /// colDetail
        /// </summary>
		public string ColDetail { get; set; }

        /// <summary>
        /// 图片路径多个(逗号分隔)
        /// </summary>
		public string ColPicPath { get; set; }

        /// <summary>
        /// 栏目名称
        /// </summary>
		public string ColName { get; set; }

        public string ColId { get; set; }
    }
}

using CSRedis;
using MySql.Data.MySqlClient;
using System;

namespace MySystem.Models
{
    /// <summary>
    /// One entry of the app's bottom navigation bar. PageName must match a ResName in the staff
    /// permission configuration for the entry to line up with a permission. ScrollerAnimationImages
    /// holds several image paths separated by English commas, so a path that contains a comma would
    /// split in two. The icon paths are taken from storage space. The colours are plain strings,
    /// and nothing in this record checks their format.
    /// </summary>
    public class AppBottomNavs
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
        /// 背景颜色
        /// </summary>
		public string BgColor { get; set; }

        /// <summary>
        /// 无页面提示
        /// </summary>
		public string NoPageHint { get; set; }

        /// <summary>
        /// 页面名,业务员权限配置里的ResName,
        /// </summary>
		public string PageName { get; set; }

        /// <summary>
        /// 未选中字体颜色
        /// </summary>
		public string NormalTextColor { get; set; }

        /// <summary>
        /// 选中字体颜色
        /// </summary>
		public string SelectTextColor { get; set; }

        /// <summary>
        /// 未选中图标地址,从存储空间取
        /// </summary>
		public string NormalIcon { get; set; }

        /// <summary>
        /// 选中图标地址,从存储空间取
        /// </summary>
		public string SelectIcon { get; set; }

        /// <summary>
        /// 导航显示的标题
        /// </summary>
		public string Title { get; set; }

        /// <summary>
        /// 导航路径
        /// </summary>
		public string PagPath { get; set; }

        /// <summary>
        /// 滑动区域的 图片集(多张之间用英文逗号分隔,滑动区域可支持将图片都滚动完毕后自动跳转到指定的小程序页面)
        /// </summary>
		public string ScrollerAnimationImages { get; set; }

        /// <summary>
        /// 导航样式
        /// </summary>
		public string Style { get; set; }
    }
}

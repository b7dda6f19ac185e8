using CSRedis;
using System;
using System.Net.WebSockets;
using MySql.Data.MySqlClient;
using System.Security.Principal;
namespace MySystem.Models
{
    /// <summary>
    /// The upgrade prompt for one client build. TerminalKind is a string holding 1200 for iOS or
    /// 1201 for Android, so comparisons against it are string comparisons. VersionNum is also a
    /// string. Comparing versions as text puts "10" before "9", so ordering versions needs parsing
    /// first. Title, Info and the two button texts fill the upgrade dialog.
    /// </summary>
    public class AppVersion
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
        /// 下载链接
        /// </summary>
		public string DownloadUrl { get; set; }

        /// <summary>
        /// 取消按钮文字
        /// </summary>
		public string CancelText { get; set; }

        /// <summary>
        /// 确认按钮文字
        /// </summary>
		public string ConfirmText { get; set; }

        /// <summary>
        /// 给用户看的升级说明
        /// </summary>
		public string Info { get; set; }

        /// <summary>
        /// 弹出框标题
        /// </summary>
		public string Title { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
		public string VersionNum { get; set; }

        /// <summary>
        /// 终端类型 1200 ios 1201 安卓
        /// </summary>
		public string TerminalKind { get; set; }
    }
}

using CSRedis;
using MySql.Data.MySqlClient;
using System;
using System.Net.WebSockets;
using System.Security.Principal;

namespace MySystem.Models
{
    /// <summary>
    /// Audit entry for an edit made in the back office. BeforeData and AfterData hold the row's
    /// state before and after the change as strings. Restoring or diffing them needs the same
    /// serialisation that wrote them. The table is named in both English and Chinese. The operator
    /// is recorded by system user name and real name, alongside the shared CreateMan fields.
    /// </summary>
    public class BackEndOpRecord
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
        /// 备注
        /// </summary>
		public string Remark { get; set; }

        /// <summary>
        /// 修改后数据
        /// </summary>
		public string AfterData { get; set; }

        /// <summary>
        /// 修改前数据
        /// </summary>
		public string BeforeData { get; set; }

        /// <summary>
        /// 操作数据表英文名
        /// </summary>
		public string TableEnName { get; set; }

        /// <summary>
        /// 操作数据表中文名
        /// </summary>
		public string TableChName { get; set; }

        /// <summary>
        /// 系统中文名
        /// </summary>
		public string SysRealName { get; set; }

        /// <summary>
        /// 系统用户名
        /// </summary>
		public string SysUserName { get; set; }
    }
}

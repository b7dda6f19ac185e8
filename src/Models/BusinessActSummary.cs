using CSRedis;
using System;
using MySql.Data.MySqlClient;
using System.Security.Principal;
using System.Net.WebSockets;
namespace MySystem.Models
{
    /// <summary>
    /// Count of conditions met per user, partner, brand and trade month, used for activity
    /// statistics. TradeDate is a string whose comment says it is summarised to the trade month.
    /// TradeMonth is also held separately, so the two should agree within a row.
    /// </summary>
    public class BusinessActSummary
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
        /// userId
        /// </summary>
		public int UserId { get; set; }

        /// <summary>
        /// 交易日期 统计到交易月份
        /// </summary>
		public string TradeDate { get; set; }

        /// <summary>
        /// Free-text note with no fixed format.
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 统计条件数量
        /// </summary>
		public int ActCount { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
		public int BrandId { get; set; }

        /// <summary>
        /// TradeMonth
        /// </summary>
		public string TradeMonth { get; set; }

        /// <summary>
        /// 伙伴ID
        /// </summary>
		public int PartnerId { get; set; }

    }
}

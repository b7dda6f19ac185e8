using CSRedis;
using MySql.Data.MySqlClient;
using System;
using System.Net.WebSockets;
using System.Security.Principal;

namespace MySystem.Models
{
    /// <summary>
    /// An activity shown to partners. The enrolment window is stored twice. EnrolStartTime and
    /// EnrolEndTime are strings, while EnrolStartDate and EnrolEndDate are nullable dates, so an
    /// edit to one pair is not seen by code reading the other. BrandId is a string here, while
    /// other records hold it as an int, so matching across tables needs a conversion. A null window
    /// date leaves that bound unset rather than defaulting to some date. IsTop is an int flag, not
    /// a bool.
    /// </summary>
    public class ActivityInfo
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
        /// 活动内容描述
        /// </summary>
		public string ActContent { get; set; }

        /// <summary>
        /// 活动图片
        /// </summary>
		public string ActBanner { get; set; }

        /// <summary>
        /// 页面链接
        /// </summary>
		public string ActReferUrl { get; set; }

        /// <summary>
        /// 报名结束时间
        /// </summary>
		public string EnrolEndTime { get; set; }

        /// <summary>
        /// 报名开始时间
        /// </summary>
		public string EnrolStartTime { get; set; }

        /// <summary>
        /// 报名结束日期
        /// </summary>
		public DateTime? EnrolEndDate { get; set; }

        /// <summary>
        /// 报名开始日期
        /// </summary>
		public DateTime? EnrolStartDate { get; set; }

        /// <summary>
        /// 有效结束日期
        /// </summary>
		public DateTime? EffectEndDate { get; set; }

        /// <summary>
        /// 有效开始时间
        /// </summary>
		public DateTime? EffectStartDate { get; set; }

        /// <summary>
        /// 是否置顶
        /// </summary>
		public int IsTop { get; set; }

        /// <summary>
        /// 限定上架
        /// </summary>
		public string LimitTopBuddy { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
		public string BrandId { get; set; }

        /// <summary>
        /// 活动名称
        /// </summary>
		public string ActName { get; set; }

        /// <summary>
        /// 活动类型
        /// ActTypeRefer下的字段
        /// </summary>
		public int ActType { get; set; }

        /// <summary>
        /// 活动编号
        /// </summary>
		public string ActCode { get; set; }
    }
}

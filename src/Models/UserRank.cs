using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>用户等级表;UserRank:用户等级表</summary>
	public class UserRank
	{

		/// <summary>自增主键</summary>
		public int Id { get; set; }

		/// <summary>排序字段</summary>
		public int Sort { get; set; }

		/// <summary>查询次数</summary>
		public int QueryCount { get; set; }

		/// <summary>状态：0、表示删除,1、表示正常</summary>
		public int Status { get; set; }

		/// <summary>乐观锁，版本标识</summary>
		public int Version { get; set; }

		/// <summary>创建时间(CURRENT_TIMESTAMP)</summary>
		public DateTime? CreateDate { get; set; }

		/// <summary>编辑时间(CURRENT_TIMESTAMP)</summary>
		public DateTime? UpdateDate { get; set; }

		/// <summary>创建人姓名</summary>
		public string CreateMan { get; set; }

		/// <summary>最后更新人姓名</summary>
		public string UpdateMan { get; set; }

		/// <summary>SEO标题</summary>
		public string SeoTitle { get; set; }

		/// <summary>SEO关键字</summary>
		public string SeoKeyword { get; set; }

		/// <summary>SEO描述</summary>
		public string SeoDescription { get; set; }

		/// <summary>运行日期</summary>
		public DateTime? OperateDate { get; set; }

		/// <summary>晋级标志：0：不升级  1：满足晋级条件（考核期内首次满足）  2：已晋级  3：满足保级条件  4：已保级  5：满足降级条件  6：已降级</summary>
		public ulong UpgradeFlag { get; set; }

		/// <summary>等级超数</summary>
		public int ExceedVal { get; set; }

		/// <summary>交易额</summary>
		public decimal TradeAmt { get; set; }

		/// <summary>统计月份</summary>
		public int StatMonth { get; set; }

		/// <summary>统计年份</summary>
		public int StatYear { get; set; }

		/// <summary>晋级等级</summary>
		public int NextRank { get; set; }

		/// <summary>尊享等级</summary>
		public int WhiteRank { get; set; }

		/// <summary>用户等级</summary>
		public int Rank { get; set; }

		/// <summary>所属用户</summary>
		public int UserId { get; set; }
	}
}

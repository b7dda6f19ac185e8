using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>用户月度补贴汇总月表;UserProfitSubsidySummary:用户月度补贴汇总月表</summary>
	public class UserProfitSubsidySummary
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

		/// <summary>审核状态（-1:驳回,0：未审核,1：待审核(用户已确认)、2：已审核，3：已入账（提交需记录审批快照数据，比如：审批人账号与姓名、岗位等）、4：已打印）</summary>
		public int CheckStatus { get; set; }

		/// <summary>总直接分润</summary>
		public decimal SubsidyDirectProfit { get; set; }

		/// <summary>总下级分润</summary>
		public decimal SubsidyJuniorProfit { get; set; }

		/// <summary>总分润</summary>
		public decimal SubsidyTotalProfit { get; set; }

		/// <summary>业务员</summary>
		public string MgrName { get; set; }

		/// <summary>业务员编号</summary>
		public string MgrNo { get; set; }

		/// <summary>月份：yyyy-MM</summary>
		public string TradeMonth { get; set; }

		/// <summary>品牌</summary>
		public int BrandId { get; set; }

		/// <summary>所属用户</summary>
		public int UserId { get; set; }
	}
}

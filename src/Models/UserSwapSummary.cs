using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>互刷统计表;UserSwapSummary:互刷统计表</summary>
	public class UserSwapSummary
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

		/// <summary>规则ID</summary>
		public int RuleId { get; set; }

		/// <summary>参与互刷的产品类型列表</summary>
		public string SwapExtProductTypes { get; set; }

		/// <summary>风控结果</summary>
		public int RiskStatus { get; set; }

		/// <summary>直推笔均交易额</summary>
		public decimal DirAvgTradeAmt { get; set; }

		/// <summary>直推交易额</summary>
		public decimal DirectTradeAmt { get; set; }

		/// <summary>直推有效商户数</summary>
		public int DirectActMerCount { get; set; }

		/// <summary>品牌</summary>
		public int BrandId { get; set; }

		/// <summary>月份：yyyy-MM</summary>
		public string TradeMonth { get; set; }

		/// <summary>上级用户</summary>
		public int TopUserId { get; set; }

		/// <summary>所属用户</summary>
		public int UserId { get; set; }
	}
}

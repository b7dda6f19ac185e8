using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>交易月汇总信息表;UserTradeMonthSummary:交易月汇总信息表</summary>
	public class UserTradeMonthSummary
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

		/// <summary>备注</summary>
		public string Remark { get; set; }

		/// <summary>商城-大额激活订单量</summary>
		public int ActiveBuddyMerStatus { get; set; }

		/// <summary>商城小样机订单量</summary>
		public int MallPosOrderStatus { get; set; }

		/// <summary>借记卡有效交易总次数</summary>
		public int DebitCapTradeNum { get; set; }

		/// <summary>借记卡有效交易总金额</summary>
		public decimal DebitCapTradeAmt { get; set; }

		/// <summary>借记卡非有效交易总金额</summary>
		public decimal DebitNotCapTradeAmt { get; set; }

		/// <summary>贷记卡交易总金额</summary>
		public decimal CreditTradeAmt { get; set; }

		/// <summary>交易总额</summary>
		public decimal TradeAmt { get; set; }

		/// <summary>统计类型，1：交易数据，2：市场数据</summary>
		public int StatType { get; set; }

		/// <summary>品牌</summary>
		public int BrandId { get; set; }

		/// <summary>月份：yyyy-MM</summary>
		public string TradeMonth { get; set; }

		/// <summary>所属用户</summary>
		public int UserId { get; set; }
	}
}

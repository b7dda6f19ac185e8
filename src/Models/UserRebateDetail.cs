using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>用户返利返现日结表;UserRebateDetail:用户返利返现日结表</summary>
	public class UserRebateDetail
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

		/// <summary>奖励单号</summary>
		public string RebateRewardNo { get; set; }

		/// <summary>借记卡总奖励</summary>
		public decimal DebitRewardAmount { get; set; }

		/// <summary>贷记卡总奖励</summary>
		public decimal CreditRewardAmount { get; set; }

		/// <summary>借记卡交易额</summary>
		public decimal DebitTradeAmt { get; set; }

		/// <summary>贷记卡交易额</summary>
		public decimal CreditTradeAmt { get; set; }

		/// <summary>冲返月数</summary>
		public int RebateMonthCount { get; set; }

		/// <summary>返利返现类型：0、普通返利，1、返现</summary>
		public int RebateType { get; set; }

		/// <summary>渠道商户号(所属机构)</summary>
		public string ChannelMerNo { get; set; }

		/// <summary>商户号</summary>
		public int MerchantId { get; set; }

		/// <summary>产品名称</summary>
		public string ProductName { get; set; }

		/// <summary>产品类型：0、终端，1、无卡产品</summary>
		public int ProductType { get; set; }

		/// <summary>业务员</summary>
		public string MgrName { get; set; }

		/// <summary>业务员编号</summary>
		public string MgrNo { get; set; }

		/// <summary>用户ID</summary>
		public int UserId { get; set; }

		/// <summary>交易日期：yyyy-mm-dd</summary>
		public string TradeDate { get; set; }

		/// <summary>月份：yyyy-MM</summary>
		public string TradeMonth { get; set; }
	}
}

using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// 分润记录
    /// </summary>
    public class ProfitRecord {

		/// <summary>主键Id</summary>
		public int Id { get; set; }

		/// <summary>排序号</summary>
		public int Sort { get; set; }

		/// <summary>查看次数</summary>
		public int QueryCount { get; set; }

		/// <summary>状态:0表示关闭,1表示开启,-1表示删除到回收站</summary>
		public int Status { get; set; }

		/// <summary>创建时间</summary>
		public DateTime? CreateDate { get; set; }

		/// <summary>更新时间</summary>
		public DateTime? UpdateDate { get; set; }

		/// <summary>SEO优化：标题</summary>
		public string SeoTitle { get; set; }

		/// <summary>SEO优化：关键词</summary>
		public string SeoKeyword { get; set; }

		/// <summary>SEO优化：摘要</summary>
		public string SeoDescription { get; set; }

		/// <summary>总部机构号</summary>
		public string TopOrgNo { get; set; }

		/// <summary>交易时间</summary>
		public string CreateTime { get; set; }

		/// <summary>清算日期</summary>
		public string ApplyDay { get; set; }

		/// <summary>员工实际收益</summary>
		public string ActualIncomeAmt { get; set; }

		/// <summary>员工分润比例</summary>
		public string IncomeScale { get; set; }

		/// <summary>费率(金额)</summary>
		public string RateFee { get; set; }

		/// <summary>费率(比例)</summary>
		public string ProfitRate { get; set; }

		/// <summary>员工实际返现金额</summary>
		public string ActualCouponAmt { get; set; }

		/// <summary>总部给员工的返现</summary>
		public string CouponAmt { get; set; }

		/// <summary>总部给员工的分润</summary>
		public string ProfitCost { get; set; }

		/// <summary>总部给员工的费率(金额)</summary>
		public string OriginalFee { get; set; }

		/// <summary>总部给员工的费率(比例)</summary>
		public string OriginalRate { get; set; }

		/// <summary>代付推荐商户尾款入账扣率</summary>
		public string BalanceDirection { get; set; }

		/// <summary>数据类型,如果有值,则为福</summary>
		public string ValueType { get; set; }

		/// <summary>订单编号</summary>
		public string OrderNo { get; set; }

		/// <summary>乘以100后与分润金额比对</summary>
		public string Amount { get; set; }

		/// <summary>发展公司</summary>
		public string OrganizationName { get; set; }

		/// <summary>工号</summary>
		public string OrganizationNumber { get; set; }

		/// <summary>请求ID</summary>
		public string RequestId { get; set; }


    }
}

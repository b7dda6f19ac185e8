using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>用户大额SN管理表;UserMallLargeSn:用户大额SN管理表</summary>
	public class UserMallLargeSn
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

		/// <summary>商户号</summary>
		public int StoreId { get; set; }

		/// <summary>出货时间</summary>
		public DateTime? SnShipDate { get; set; }

		/// <summary>SN号类型</summary>
		public int SnType { get; set; }

		/// <summary>SN号</summary>
		public string SnNo { get; set; }

		/// <summary>SN状态</summary>
		public int SnStatus { get; set; }

		/// <summary>达标规则消费金额</summary>
		public decimal RuleOrderAmt { get; set; }

		/// <summary>订单量</summary>
		public int OrderNum { get; set; }

		/// <summary>订单额</summary>
		public decimal OrderAmount { get; set; }

		/// <summary>订单号</summary>
		public string OrderNo { get; set; }

		/// <summary>商品名称</summary>
		public string ProductName { get; set; }

		/// <summary>品牌序号</summary>
		public int BrandId { get; set; }

		/// <summary>用户Id</summary>
		public int UserId { get; set; }
	}
}

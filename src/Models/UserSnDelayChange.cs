using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>SN延期-转移 ;UserSnDelayChange:SN延期-转移 </summary>
	public class UserSnDelayChange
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

		/// <summary>原所属商户Id</summary>
		public int SourceStoreId { get; set; }

		/// <summary>原出货时间</summary>
		public DateTime? SourceSnShipDate { get; set; }

		/// <summary>原SN类型</summary>
		public int SourceSnType { get; set; }

		/// <summary>原SN号</summary>
		public string SourceSnNo { get; set; }

		/// <summary>活动规则Id</summary>
		public int ActivityRuleId { get; set; }

		/// <summary>延期天数</summary>
		public int SnDelayDay { get; set; }

		/// <summary>接收用户Id</summary>
		public int RecUserId { get; set; }

		/// <summary>转移/延期后周期期结束日期</summary>
		public string AfterEndCycleDate { get; set; }

		/// <summary>转移/延期前的周期期结束日期</summary>
		public string BeforeEndCycleDate { get; set; }

		/// <summary>转移前的初始周期期结束日期</summary>
		public string InitCycleDate { get; set; }

		/// <summary>所属商户号</summary>
		public int SnStoreId { get; set; }

		/// <summary>SN号类型</summary>
		public int SnType { get; set; }

		/// <summary>SN号</summary>
		public string SnNo { get; set; }

		/// <summary>收单终端下发批次号</summary>
		public string ChangeRecordNo { get; set; }

		/// <summary>品牌</summary>
		public int BrandId { get; set; }

		/// <summary>所属用户</summary>
		public int UserId { get; set; }
	}
}

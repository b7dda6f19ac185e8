using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>用户分润配置信息表;UserProfit:用户分润配置信息表</summary>
	public class UserProfit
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

		/// <summary>助力分润系数基数</summary>
		public decimal HelpProfitRateBase { get; set; }

		/// <summary>助力分润系数(HelpProfitRateBase+HelpAddOrSubRate)</summary>
		public decimal HelpProfitRate { get; set; }

		/// <summary>B类助力分润金额</summary>
		public decimal HelpProfitPercent { get; set; }

		/// <summary>添加减少系数(HelpProfitRateBase+HelpAddOrSubRate)</summary>
		public decimal HelpAddOrSubRate { get; set; }

		/// <summary>上级用户Id</summary>
		public int TopUserId { get; set; }

		/// <summary>备注</summary>
		public string Remark { get; set; }

		/// <summary>分润系数基数</summary>
		public decimal ProfitRateBase { get; set; }

		/// <summary>添加减少系数(ProfitRateBase+AddOrSubRate)</summary>
		public decimal AddOrSubRate { get; set; }

		/// <summary>分润金额</summary>
		public decimal ProfitPercent { get; set; }

		/// <summary>分润系数(ProfitRateBase+AddOrSubRate)</summary>
		public decimal ProfitRate { get; set; }

		/// <summary>卡类型Id</summary>
		public string CardType { get; set; }

		/// <summary>品牌Id</summary>
		public int BrandId { get; set; }

		/// <summary>所属用户</summary>
		public int UserId { get; set; }
	}
}

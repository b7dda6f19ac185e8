using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>用户分润配置信息表;UserProfitSet:用户分润配置信息表</summary>
	public class UserProfitSet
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

		/// <summary>上级用户id</summary>
		public int TopUserId { get; set; }

		/// <summary>备注</summary>
		public string Remark { get; set; }

		/// <summary>基数</summary>
		public decimal ProfitRateBase { get; set; }

		/// <summary>添加减少系数</summary>
		public decimal AddOrSubRate { get; set; }

		/// <summary>分润比例</summary>
		public decimal ProfitPercent { get; set; }

		/// <summary>分润系数</summary>
		public decimal ProfitRate { get; set; }

		/// <summary>助力分润标记：1、表示助力分润,0：表示付费分润</summary>
		public int HelpFlag { get; set; }

		/// <summary>卡类型</summary>
		public int CardType { get; set; }

		/// <summary>品牌</summary>
		public int BrandId { get; set; }

		/// <summary>所属用户</summary>
		public int UserId { get; set; }
	}
}

using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

// ReSharper disable InconsistentNaming

namespace MySystem.Models
{
    /// <summary>商户流转日志表;UserStoreChange:商户流转日志表</summary>
	public class UserStoreChange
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

		/// <summary>品牌</summary>
		public string BrandType { get; set; }

		/// <summary>变更源备注</summary>
		public string FromRemark { get; set; }

		/// <summary>变更源日期</summary>
		public DateTime? FromDate { get; set; }

		/// <summary>变更源用户</summary>
		public int FromUserId { get; set; }

		/// <summary>激活归属用户</summary>
		public int ActRewardUserId { get; set; }

		/// <summary>激活状态：0、表示未激活,1、表示已激活</summary>
		public int ActiveStatus { get; set; }

		/// <summary>绑定商户</summary>
		public int BindMerchantId { get; set; }

		/// <summary>绑定状态：0、表示未绑定,1、表示已绑定</summary>
		public int BindStatus { get; set; }

		/// <summary>变更批次号</summary>
		public string BizBatchNo { get; set; }

		/// <summary>SN状态</summary>
		public int SnStatus { get; set; }

		/// <summary>源商户Id</summary>
		public int SourceStoreId { get; set; }

		/// <summary>变更目标备注</summary>
		public string ToRemark { get; set; }

		/// <summary>目标日期</summary>
		public DateTime? ToDate { get; set; }

		/// <summary>收货人</summary>
		public int ToStoreId { get; set; }

		/// <summary>操作</summary>
		public int ToUserId { get; set; }

		/// <summary>终端型号</summary>
		public string DeviceModel { get; set; }

		/// <summary>实体类型</summary>
		public string DeviceType { get; set; }

		/// <summary>实体品牌</summary>
		public string DeviceVendor { get; set; }

		/// <summary>库存操作方向(1:增加,-1:减少)</summary>
		public int StockOpDirect { get; set; }

		/// <summary>SN号类型</summary>
		public int SnType { get; set; }

		/// <summary>SN号</summary>
		public string SnNo { get; set; }

		/// <summary>操作类型</summary>
		public int TransType { get; set; }

		/// <summary>收单终端下发批次号</summary>
		public string ChangeRecordNo { get; set; }

		/// <summary>品牌 </summary>
		public int BrandId { get; set; }

		/// <summary>所属用户</summary>
		public int UserId { get; set; }
	}
}

using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// 签约商户信息表
    /// </summary>
    public class Merchants {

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

		/// <summary>AgentNo</summary>
		public string AgentNo { get; set; }

		/// <summary>SN序列号</summary>
		public string SnNo { get; set; }

		/// <summary>提交时间</summary>
		public DateTime? UpdateTime { get; set; }

		/// <summary>创建时间</summary>
		public DateTime? CreateTime { get; set; }

		/// <summary>备注</summary>
		public string Remark { get; set; }

		/// <summary>县份</summary>
		public string City { get; set; }

		/// <summary>省份</summary>
		public string Province { get; set; }

		/// <summary>产品类型</summary>
		public string ProductType { get; set; }

		/// <summary>商户状态</summary>
		public string MerStatus { get; set; }

		/// <summary>审核时间</summary>
		public DateTime? MerAuditDate { get; set; }

		/// <summary>注册时间</summary>
		public DateTime? MerRegDate { get; set; }

		/// <summary>证件号码</summary>
		public string MerIdcardNo { get; set; }

		/// <summary>商户手机号</summary>
		public string MerMobile { get; set; }

		/// <summary>姓名</summary>
		public string MerRealName { get; set; }

		/// <summary>代理商名称</summary>
		public string AgentName { get; set; }

		/// <summary>商户名称</summary>
		public string MerName { get; set; }

		/// <summary>商户号</summary>
		public string MerNo { get; set; }

		/// <summary>备用字段5</summary>
		public string Field5 { get; set; }

		/// <summary>备用字段4</summary>
		public string Field4 { get; set; }

		/// <summary>备用字段3</summary>
		public string Field3 { get; set; }

		/// <summary>备用字段2</summary>
		public string Field2 { get; set; }

		/// <summary>备用字段1</summary>
		public string Field1 { get; set; }


    }
}

using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// 解绑记录
    /// </summary>
    public class UnBindRecord {

		/// <summary>主键Id</summary>
		public int Id { get; set; }

		/// <summary>排序号</summary>
		public int Sort { get; set; }

		/// <summary>查看次数</summary>
		public int QueryCount { get; set; }

		/// <summary>状态:0表示关闭,1表示开启,-1表示删除到回收站</summary>
		public int Status { get; set; }

		/// <summary>记录版本号</summary>
		public int Version { get; set; }

		/// <summary>创建时间</summary>
		public DateTime? CreateDate { get; set; }

		/// <summary>更新时间</summary>
		public DateTime? UpdateDate { get; set; }

		/// <summary>创建人</summary>
		public string CreateMan { get; set; }

		/// <summary>修改人</summary>
		public string UpdateMan { get; set; }

		/// <summary>SEO优化：标题</summary>
		public string SeoTitle { get; set; }

		/// <summary>SEO优化：关键词</summary>
		public string SeoKeyword { get; set; }

		/// <summary>SEO优化：摘要</summary>
		public string SeoDescription { get; set; }

		/// <summary>AgentNo</summary>
		public string AgentNo { get; set; }

		/// <summary>Field5</summary>
		public string Field5 { get; set; }

		/// <summary>Field4</summary>
		public string Field4 { get; set; }

		/// <summary>Field3</summary>
		public string Field3 { get; set; }

		/// <summary>Field2</summary>
		public string Field2 { get; set; }

		/// <summary>Field1</summary>
		public string Field1 { get; set; }

		/// <summary>ChannelSerial</summary>
		public string ChannelSerial { get; set; }

		/// <summary>UnBindTime</summary>
		public DateTime? UnBindTime { get; set; }

		/// <summary>Remark</summary>
		public string Remark { get; set; }

		/// <summary>ProductType</summary>
		public string ProductType { get; set; }

		/// <summary>MerSnNo</summary>
		public string MerSnNo { get; set; }

		/// <summary>MerName</summary>
		public string MerName { get; set; }

		/// <summary>AgentName</summary>
		public string AgentName { get; set; }

		/// <summary>MerNo</summary>
		public string MerNo { get; set; }


    }
}

using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// 交易流水记录
    /// </summary>
    public class TradeFluxRecord {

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

		/// <summary>ProductType</summary>
		public string ProductType { get; set; }

		/// <summary>DeviceNetwork</summary>
		public string DeviceNetwork { get; set; }

		/// <summary>TerminalNo</summary>
		public string TerminalNo { get; set; }

		/// <summary>InputModel</summary>
		public string InputModel { get; set; }

		/// <summary>KqTradeSeq</summary>
		public string KqTradeSeq { get; set; }

		/// <summary>BillType</summary>
		public string BillType { get; set; }

		/// <summary>SourceType</summary>
		public string SourceType { get; set; }

		/// <summary>BizEnterName</summary>
		public string BizEnterName { get; set; }

		/// <summary>BizEnterNo</summary>
		public string BizEnterNo { get; set; }

		/// <summary>SmallDouble</summary>
		public string SmallDouble { get; set; }

		/// <summary>SettleFee</summary>
		public decimal SettleFee { get; set; }

		/// <summary>SettleMethod</summary>
		public string SettleMethod { get; set; }

		/// <summary>FeeAmount</summary>
		public decimal FeeAmount { get; set; }

		/// <summary>BankCardNo</summary>
		public string BankCardNo { get; set; }

		/// <summary>DigAmt</summary>
		public decimal DigAmt { get; set; }

		/// <summary>DigAmtFlag</summary>
		public string DigAmtFlag { get; set; }

		/// <summary>TradeSnNo</summary>
		public string TradeSnNo { get; set; }

		/// <summary>BankCardType</summary>
		public string BankCardType { get; set; }

		/// <summary>TradeTime</summary>
		public string TradeTime { get; set; }

		/// <summary>TradeDate</summary>
		public string TradeDate { get; set; }

		/// <summary>TradeStatus</summary>
		public string TradeStatus { get; set; }

		/// <summary>TradeAmount</summary>
		public decimal TradeAmount { get; set; }

		/// <summary>MerName</summary>
		public string MerName { get; set; }

		/// <summary>TradeSerialNo</summary>
		public string TradeSerialNo { get; set; }

		/// <summary>MerNo</summary>
		public string MerNo { get; set; }

		/// <summary>Field3</summary>
		public string Field3 { get; set; }

		/// <summary>Field2</summary>
		public string Field2 { get; set; }

		/// <summary>Field1</summary>
		public string Field1 { get; set; }


    }
}

using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Trade record from the Kq channel with DeviceNetwork and TerminalNo added. Both DeviceNetwork
    /// and InputModel carry the same source name in their summaries, so check the mapping before
    /// relying on either one. The decimal fields default to 0 when absent, and TradeDate and
    /// TradeTime are strings that must be parsed. It has no KqTrade cost or rebate totals.
    /// </summary>
    public class KqTradeFlux
    {

        /// <summary>
        /// MerNo
        ///</summary>
        public string MerNo { get; set; }

        /// <summary>
        /// Menttp
        ///</summary>
        public string DeviceNetwork { get; set; }

        /// <summary>
        /// Trmno
        ///</summary>
        public string TerminalNo { get; set; }

        /// <summary>
        /// Menttp
        ///</summary>
        public string InputModel { get; set; }

        /// <summary>
        /// Topay
        ///</summary>
        public string KqTradeSeq { get; set; }

        /// <summary>
        /// Fxtp
        ///</summary>
        public string BillType { get; set; }

        /// <summary>
        /// Sourcetype
        ///</summary>
        public string SourceType { get; set; }

        /// <summary>
        /// Bizentname
        ///</summary>
        public string BizEnterName { get; set; }

        /// <summary>
        /// Bizentno
        ///</summary>
        public string BizEnterNo { get; set; }

        /// <summary>
        /// 是否小额返现
        ///</summary>
        public string SmallDouble { get; set; }

        /// <summary>
        /// Setfee
        ///</summary>
        public decimal SettleFee { get; set; }

        /// <summary>
        /// 结算方式
        ///</summary>
        public string SettleMethod { get; set; }

        /// <summary>
        /// Mmsn
        ///</summary>
        public decimal FeeAmount { get; set; }

        /// <summary>
        /// Cardnm
        ///</summary>
        public string BankCardNo { get; set; }

        /// <summary>
        /// UpdateTime
        ///</summary>
        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// CreateTime
        ///</summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// Remark
        ///</summary>
        public string Remark { get; set; }

        /// <summary>
        /// Digam
        ///</summary>
        public decimal DigAmt { get; set; }

        /// <summary>
        /// Digfg
        ///</summary>
        public string DigAmtFlag { get; set; }

        /// <summary>
        /// Termtrace
        ///</summary>
        public string TradeSnNo { get; set; }

        /// <summary>
        /// Cardtype
        ///</summary>
        public string BankCardType { get; set; }

        /// <summary>
        /// Transtm
        ///</summary>
        public string TradeTime { get; set; }

        /// <summary>
        /// Transdt
        ///</summary>
        public string TradeDate { get; set; }

        /// <summary>
        /// 交易状态
        ///</summary>
        public string TradeStatus { get; set; }

        /// <summary>
        /// Prodt
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Transam
        ///</summary>
        public decimal TradeAmount { get; set; }

        /// <summary>
        /// 商户名称
        ///</summary>
        public string MerName { get; set; }
    }
}

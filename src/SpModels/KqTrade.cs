using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Trade as delivered by the Kq channel. TradeDate and TradeTime are separate strings, not a
    /// DateTime, so they need parsing and combining before any date comparison, and a malformed
    /// value passes through unchecked. Every money field is a non-nullable decimal, so an amount
    /// the channel leaves out becomes 0 and cannot be told apart from a real zero. The property
    /// names differ from the source names in the summaries, for example SettleFeeRebateAmt comes
    /// from the source field shown above it, so mapping must follow the summaries and not the
    /// property names. BankCardNo holds the card number in plain text.
    /// </summary>
    public class KqTrade
    {

        /// <summary>
        /// MerNo
        ///</summary>
        public string MerNo { get; set; }

        /// <summary>
        /// Menttp
        ///</summary>
        public string InputModel { get; set; }

        /// <summary>
        /// Topay
        ///</summary>
        public string KqTradeSeq { get; set; }

        /// <summary>
        /// Digst
        ///</summary>
        public string DigStatus { get; set; }

        /// <summary>
        /// S0 是否结算
        ///</summary>
        public string S0settleStatus { get; set; }

        /// <summary>
        /// Totaladdamount
        ///</summary>
        public decimal TotalRebateAmt { get; set; }

        /// <summary>
        /// Totalcostamount
        ///</summary>
        public decimal TotalCostAmt { get; set; }

        /// <summary>
        /// Payratemerid
        ///</summary>
        public decimal SettleRebateAmt { get; set; }

        /// <summary>
        /// Costid
        ///</summary>
        public decimal SettleCostAmt { get; set; }

        /// <summary>
        /// Payratetype
        ///</summary>
        public decimal SettleFeeRebateAmt { get; set; }

        /// <summary>
        /// Paytypeid
        ///</summary>
        public decimal SettleFeeCostAmt { get; set; }

        /// <summary>
        /// Mertp
        ///</summary>
        public string BillType { get; set; }

        /// <summary>
        /// Fee
        ///</summary>
        public decimal SettleTotalFee { get; set; }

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

using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Trade callback from the Kq channel. Besides the trade fields it carries ErrorCode and
    /// ErrorMsg. TradeAmount and DigAmt are non-nullable decimals, so a missing amount reads as 0.
    /// TradeSnNo is filled from a differently named source field than in KqTrade, so the two
    /// classes cannot be copied field by field by name alone. Date and time are separate strings.
    /// </summary>
    public class KqTradeCallBack
    {

        /// <summary>
        /// MerNo
        ///</summary>
        public string MerNo { get; set; }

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
        /// Recetp
        ///</summary>
        public string ReceiptType { get; set; }

        /// <summary>
        /// Stsh
        ///</summary>
        public string IsStoreCashier { get; set; }

        /// <summary>
        /// Digam
        ///</summary>
        public decimal DigAmt { get; set; }

        /// <summary>
        /// Digfg
        ///</summary>
        public string DigAmtFlag { get; set; }

        /// <summary>
        /// Mermobile
        ///</summary>
        public string MerMobile { get; set; }

        /// <summary>
        /// Devtp
        ///</summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// Isudpsn
        ///</summary>
        public string TradeSnNo { get; set; }

        /// <summary>
        /// Cardtype
        ///</summary>
        public string BankCardType { get; set; }

        /// <summary>
        /// Serentytp
        ///</summary>
        public string SerEntryMode { get; set; }

        /// <summary>
        /// Translxcd
        ///</summary>
        public string TradeType { get; set; }

        /// <summary>
        /// Transtm
        ///</summary>
        public string TradeTime { get; set; }

        /// <summary>
        /// Transdt
        ///</summary>
        public string TradeDate { get; set; }

        /// <summary>
        /// 错误信息
        ///</summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// 交易返回码
        ///</summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// 交易状态
        ///</summary>
        public string TradeStatus { get; set; }

        /// <summary>
        /// Prodt
        ///</summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Rateretflg
        ///</summary>
        public string DiscountRateFlag { get; set; }

        /// <summary>
        /// Authcd
        ///</summary>
        public string BankAuthCode { get; set; }

        /// <summary>
        /// Retrefnum
        ///</summary>
        public string TradeReferNo { get; set; }

        /// <summary>
        /// 交易金额
        ///</summary>
        public decimal TradeAmount { get; set; }

        /// <summary>
        /// 商户名称
        ///</summary>
        public string MerName { get; set; }
    }
}

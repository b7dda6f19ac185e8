/*
 * Holds one channel's configuration as a plain data object with no methods. It covers identifiers
 * and audit fields, fee and rate settings for both the merchant side and the channel side, trade
 * limits, trade hours, key strings and endpoint URLs. Every member is a public auto-property, so
 * nothing here validates or links values, and callers set and read them directly.
 */
using System;

namespace MySystem.CashModels
{
    /// <summary>
    /// 渠道设置
    /// </summary>
    public class ChannelSet
    {
        /// <summary>
        /// Int fields default to 0, so an unset Sort, Status or Version reads the same as an
        /// explicit 0.
        /// </summary>
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        public int Version { get; set; }

        /// <summary>
        /// These are nullable, unlike the ints above, so a new instance has null dates rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string CreateMan { get; set; }
        public string UpdateMan { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }
        public string Remark { get; set; }
       
        /// <summary>
        /// 通道类型：1微信公众号2支付宝服务窗3快捷支付4微信扫码5支付宝扫码6网银支付7认证支付
        /// </summary>
        public int PaymentFlowType { get; set; }
        /// <summary>
        /// 结算类型:,D0:零结算,D1:D1分隔
        /// </summary>
        public int SettleType { get; set; }

        /// <summary>
        /// Trade hours are kept as plain strings, so any format check, or any comparison of start
        /// against end, happens outside this class.
        /// </summary>
        public string TradeEndTime { get; set; }
        public string TradeStartTime { get; set; }

        
        /// <summary>
        /// 商户单笔保底手续费
        /// </summary>
        public decimal MerchantCapFee { get; set; }
        /// <summary>
        /// 商户单笔保底手续费限额
        /// </summary>
        public decimal MerchantCapMoney { get; set; }
        /// <summary>
        /// 商户单笔手续费
        /// </summary>
        public decimal MerchantFee { get; set; }
        /// <summary>
        /// 商户费率
        /// </summary>
        public decimal MerchantRate { get; set; }

        /// <summary>
        /// 渠道单笔保底手续费
        /// </summary>
        public decimal ChannelCapFee { get; set; }
        /// <summary>
        /// 渠道单笔保底手续费限额
        /// </summary>
        public decimal ChannelCapMoney { get; set; }
        /// <summary>
        /// 渠道单笔手续费
        /// </summary>
        public decimal ChannelFee { get; set; }
        /// <summary>
        /// 渠道费率
        /// </summary>
        public decimal ChannelRate { get; set; }

        /// <summary>
        /// 单日限额
        /// </summary>
        public decimal DayLimitMoney { get; set; }
        /// <summary>
        /// 单卡单日限额
        /// </summary>
        public decimal SingleCardDayLimit { get; set; }

        /// <summary>
        /// 交易最大限额
        /// </summary>
        public decimal MaxTradeMoney { get; set; }
        /// <summary>
        /// 交易最小限额
        /// </summary>
        public decimal MinTradeMoney { get; set; }
        /// <summary>
        /// This is separate from Status above, and nothing in this class keeps ChannelType,
        /// ChannelStatus and Status consistent.
        /// </summary>
        public int ChannelType { get; set; }
        public int ChannelStatus { get; set; }
        public string MerchantIp { get; set; }
        /// <summary>
        /// Key material is held in two pairs of strings, plain and Pem-named, with no check here
        /// that the pairs agree.
        /// </summary>
        public string PrivateKey { get; set; }
        public string PublicKey { get; set; }
        public string PrivatePemKey { get; set; }
        public string PublicPemKey { get; set; }
        public string ReturnUrl { get; set; }
        public string NotifyUrl { get; set; }
        public string QueryUrl { get; set; }
        public string PayUrl { get; set; }
        public string ChannelMerchantNo { get; set; }
        public string ChannelName { get; set; }
        public string ChannelCode { get; set; }

      
    }
}

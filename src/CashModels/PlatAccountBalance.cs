/*
 * Holds one balance record for a platform account as a plain data object. It has the same audit
 * header and channel fields as PlatAccount, plus a trade date, amounts, a transaction name, type
 * and number, and a user id. No property references PlatAccount directly, and the only shown link
 * between the two is the repeated ChannelCode, ChanAccountIdentity and AccountType fields.
 */
using System;

namespace MySystem.CashModels
{
    /// <summary>
    /// 平台账户余额表
    /// </summary>
    public class PlatAccountBalance
    {
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        public int Version { get; set; }

        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string CreateMan { get; set; }
        public string UpdateMan { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }

        public string ChannelName { get; set; }
        public string ChannelCode { get; set; }
        public string ChanAccountIdentity { get; set; }

        /// <summary>
        /// 交易日期
        /// </summary>
        public DateTime? TradeDate { get; set; }
        /// <summary>
        /// 费用金额
        /// </summary>
        public Decimal ManageFeeAmount { get; set; }
        /// <summary>
        /// 操作金额
        /// </summary>
        public Decimal FeeAmount { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public Decimal TradeAmount { get; set; }
        /// <summary>
        /// 交易记录名字
        /// </summary>
        public string TransName { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public int TransType { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string TransRecordNo { get; set; }
        /// <summary>
        /// This is an int, so an unset UserId is 0, while TransRecordNo and TransName stay null
        /// until assigned.
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// 账户类型：1=佣金账户 2=费用账户 4=支出账户 5=上游账户 6=储蓄账户
        /// </summary>
        public int AccountType { get; set; }
    }
}

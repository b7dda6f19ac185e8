/*
 * Holds one platform account as a plain data object with the shared audit header, the channel it
 * belongs to, a status and type code, and four amounts. There are no methods, so none of the
 * amounts are derived from one another here.
 */
using System;

namespace MySystem.CashModels
{
    /// <summary>
    /// 平台用户表
    /// </summary>
    public class PlatAccount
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
        public int AccountStatus { get; set; }
        /// <summary>
        /// Decimal defaults to 0m, and TotalAmount is not computed from the other three amounts in
        /// this class.
        /// </summary>
        public Decimal ManageFeeAmount { get; set; }
        public Decimal FeeAmount { get; set; }
        public Decimal TradeAmount { get; set; }
        public Decimal TotalAmount { get; set; }

        /// <summary>
        /// 账户类型：1=佣金账户 2=费用账户 4=支出账户 5=上游账户 6=储蓄账户
        /// </summary>
        public int AccountType { get; set; }


    }
}

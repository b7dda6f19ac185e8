using CSRedis;
using MySql.Data.MySqlClient;
using System;
using System.Net.WebSockets;
using System.Security.Principal;

namespace MySystem.Models
{
    /// <summary>
    /// Prize figures for one user, brand, activity and trade month. ProfitRate is stored as the sum
    /// of a holding rate and an additional rate. For example, 0.5 plus 0.25 is stored as 0.75, and
    /// neither part can be recovered from this row. CheckStatus is 0 before reconciliation and 1
    /// after. TradeMonth is a string, so the writer and every filter must use the same format.
    /// </summary>
    public class ActivityPrizeDetail
    {
        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 点击数
        /// </summary>
        public int QueryCount { get; set; }

        /// <summary>
        /// 数据状态（1501有效 1502无效）
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 乐观锁定
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// 记录创建时间
        /// </summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// 记录修改时间
        /// </summary>
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string CreateMan { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        public string UpdateMan { get; set; }

        /// <summary>
        /// SEO标题
        /// </summary>
        public string SeoTitle { get; set; }

        /// <summary>
        /// SEO关键词
        /// </summary>
        public string SeoKeyword { get; set; }

        /// <summary>
        /// SEO描述
        /// </summary>
        public string SeoDescription { get; set; }

        /// <summary>
        /// 上级UserId
        /// </summary>
		public int TopUserId { get; set; }

        /// <summary>
        /// 盈利率 holdingProfitRate + additionalProfitRate
        /// </summary>
		public decimal ProfitRate { get; set; }

        /// <summary>
        /// 活动拿到的奖励
        /// </summary>
		public decimal ActRewardAmt { get; set; }

        /// <summary>
        /// 信用卡交易金额
        /// </summary>
		public decimal CreditTradeAmt { get; set; }

        /// <summary>
        /// 其他产品信用卡交易金额
        /// </summary>
		public decimal OtherProdCreditTradeAmt { get; set; }

        /// <summary>
        /// 交易月份
        /// </summary>
		public string TradeMonth { get; set; }

        /// <summary>
        /// 对账状态 0 未对账 1已对账
        /// </summary>
		public int CheckStatus { get; set; }

        /// <summary>
        /// 交易金额
        /// </summary>
		public decimal TradeAmt { get; set; }

        /// <summary>
        /// 品牌Id
        /// </summary>
		public int BrandId { get; set; }

        /// <summary>
        /// 用户UserId
        /// </summary>
		public int UserId { get; set; }

        /// <summary>
        /// ActivityId
        /// </summary>
		public int ActivityId { get; set; }
    }
}

/*
 * Holds one reward summary record as public properties with no behavior; it repeats the amount,
 * type and date properties of the detail and snapshot classes here, without their SnNo, MerNo and
 * related fields.
 */
using System;
namespace MySystem.Models
{
    public class OpenReward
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
        public int TopUserId { get; set; }
        public int CheckStatus { get; set; }
        public int RewardMerCount { get; set; }
        public string Remark { get; set; }
        public string RewardDesc { get; set; }
        public string OpenRewardNo { get; set; }
        /// <summary>
        /// Debit and credit amounts are separate decimals that default to 0; no total is stored or
        /// computed, so callers add them if they need one.
        /// </summary>
        public decimal DebitRewardAmount { get; set; }
        public decimal CreditRewardAmount { get; set; }
        public decimal DebitTradeAmt { get; set; }
        public decimal CreditTradeAmt { get; set; }
        public int RewardType { get; set; }
        public int BrandId { get; set; }
        public int UserId { get; set; }
        public DateTime? TradeDate { get; set; }
        public string TradeMonth { get; set; }
    }
}

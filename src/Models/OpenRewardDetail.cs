/*
 * Holds one reward detail record as plain properties; OpenRewardNo is a string also present on
 * OpenReward and OpenSnSnapshot, so the three can be matched by value, though nothing here
 * enforces that link.
 */
using System;
namespace MySystem.Models
{
    public class OpenRewardDetail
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
        /// <summary>
        /// OpenDetailRec is a free-form string; any structure inside it is set by the code that
        /// writes it, not here.
        /// </summary>
        public string OpenDetailRec { get; set; }
        public string Remark { get; set; }
        public string RewardDesc { get; set; }
        public string OpenRewardNo { get; set; }
        public decimal DebitRewardAmount { get; set; }
        public decimal CreditRewardAmount { get; set; }
        public decimal DebitTradeAmt { get; set; }
        public decimal CreditTradeAmt { get; set; }
        public string RewardTips { get; set; }
        public int RewardType { get; set; }
        public int MerBuddyType { get; set; }
        public int SnStoreId { get; set; }
        /// <summary>
        /// StandardDate and TradeDate are nullable, while TradeMonth is a separate string, so the
        /// month is not derived from TradeDate and the two can disagree unless the writer keeps
        /// them aligned.
        /// </summary>
        public DateTime? StandardDate { get; set; }
        public int SnApplyUserId { get; set; }
        public int SnType { get; set; }
        public string MerNo { get; set; }
        public string SnNo { get; set; }
        public int DirectUserId { get; set; }
        public int MerchantId { get; set; }
        public string ProductName { get; set; }
        public int BrandId { get; set; }
        public int UserId { get; set; }
        public DateTime? TradeDate { get; set; }
        public string TradeMonth { get; set; }
    }
}

/*
 * Carries most of the reward, merchant and SnNo properties of OpenRewardDetail plus purchase
 * counts, a failure reason and amounts of its own, all as independent settable properties with no
 * link between objects.
 */
using System;
namespace MySystem.Models
{
    public class OpenSnSnapshot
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
        public string UserNav { get; set; }
        public string FailReason { get; set; }
        /// <summary>
        /// RewardAmount sits beside the separate debit and credit reward amounts; the class does
        /// not derive one from the others, so all three must be set explicitly.
        /// </summary>
        public decimal RewardAmount { get; set; }
        /// <summary>
        /// StdBuySnNum and BuySnNum are ints, and BuyPosCount and StadardBuyPosCount below hold
        /// counts too; nothing ties the two pairs together.
        /// </summary>
        public int StdBuySnNum { get; set; }
        public int BuySnNum { get; set; }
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
        public int MerUserType { get; set; }
        public int SnStoreId { get; set; }
        public DateTime? StandardDate { get; set; }
        public int SnApplyUserId { get; set; }
        public int SnType { get; set; }
        public string MerNo { get; set; }
        public string SnNo { get; set; }
        public int DirectUserId { get; set; }
        public int MerchantId { get; set; }
        public int BrandId { get; set; }
        public int UserId { get; set; }
        public DateTime? TradeDate { get; set; }
        public string TradeMonth { get; set; }
        /// <summary>
        /// Int32 and Decimal are the same types as the int and decimal used above, so these
        /// properties behave exactly like the others.
        /// </summary>
        public Int32 BuyPosCount { get; set; }
        public Decimal PrizeAmt { get; set; }
        public Int32 StadardBuyPosCount { get; set; }
    }
}

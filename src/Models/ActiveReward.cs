using CSRedis;
using MySql.Data.MySqlClient;
using System;
using System.Net.WebSockets;
using System.Security.Principal;

namespace MySystem.Models
{
    /// <summary>
    /// One reward row produced for a user under an activity. Status is 1501 for valid and 1502 for
    /// invalid. Version is the optimistic-lock counter, so an update should carry the Version it
    /// read. Three amounts are kept apart. RuleRewardAmount is what the rule produced. DivideAmount
    /// is the share passed to a partner. RewardAmount is the final figure after trades that miss
    /// the requirement are excluded. RewardRef says who the reward reaches: 0 nobody, 1 the
    /// qualifying person's superior, 2 the qualifying person. ActType and SnType take their values
    /// from the enumerations named in their own comments. The date fields are nullable, so a row
    /// can exist before ActDate or StandardDate is set.
    /// </summary>
    public class ActiveReward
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
        /// 团队上上级UserId
        /// </summary>
		public int ParentParentUserId { get; set; }

        /// <summary>
        /// 团队上级UserId
        /// </summary>
		public int ParentUserId { get; set; }

        /// <summary>
        /// 商户UserId
        /// </summary>
		public int MerUserId { get; set; }

        /// <summary>
        /// 团队顶级UserId
        /// </summary>
		public int TopUserId { get; set; }

        /// <summary>
        /// 活动日期
        /// </summary>
		public DateTime? ActDate { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
		public string Remark { get; set; }

        /// <summary>
        /// 市
        /// </summary>
		public string City { get; set; }

        /// <summary>
        /// 省
        /// </summary>
		public string Province { get; set; }

        /// <summary>
        /// 奖励提示
        /// </summary>
		public string RewardTips { get; set; }

        /// <summary>
        /// 奖励引用 0 无 1 触达达标人上级 2 触达达标人本人
        /// </summary>
		public int RewardRef { get; set; }

        /// <summary>
        /// 创客StoreId
        /// </summary>
		public int SnStoreId { get; set; }

        /// <summary>
        /// 活动类型描述
        /// </summary>
		public string ActTypeDesc { get; set; }

        /// <summary>
        /// 活动类型 具体参阅：商户相关奖励方式
        /// </summary>
		public int ActType { get; set; }

        /// <summary>
        /// 创客报名UserId
        /// </summary>
		public int SnApplyUserId { get; set; }

        /// <summary>
        /// 推广身份 具体参阅：用户代理商等级
        /// </summary>
		public int SnType { get; set; }

        /// <summary>
        /// 快钱IC卡
        /// </summary>
		public string KqSnNo { get; set; }

        /// <summary>
        /// 快钱商户编号
        /// </summary>
		public string KqMerNo { get; set; }

        /// <summary>
        /// 在KL_USERS里的层级
        /// </summary>
		public string MerUserNav { get; set; }

        /// <summary>
        /// 直接伙伴人数
        /// </summary>
		public int DirectBuddyNo { get; set; }

        /// <summary>
        /// 用户层级
        /// </summary>
		public string UserNav { get; set; }

        /// <summary>
        /// 品牌Id
        /// </summary>
		public int BrandId { get; set; }

        /// <summary>
        /// 规则生成的金额
        /// </summary>
		public decimal RuleRewardAmount { get; set; }

        /// <summary>
        /// 分成给伙伴的金额
        /// </summary>
		public decimal DivideAmount { get; set; }

        /// <summary>
        /// 最终奖励金额（排除了交易不和要求的）
        /// </summary>
		public decimal RewardAmount { get; set; }

        /// <summary>
        /// 奖励来源userId
        /// </summary>
		public int RewardSourceUserId { get; set; }

        /// <summary>
        /// 达标的日期
        /// </summary>
		public DateTime? StandardDate { get; set; }

        /// <summary>
        /// 商户MerchantId
        /// </summary>
		public int MerchantId { get; set; }

        /// <summary>
        /// 用户UserId
        /// </summary>
		public int UserId { get; set; }
    }
}

using System;

namespace MySystem.Models
{
    /// <summary>
    /// A paying consumer, identified by a WeChat OpenId, a WeChat UnionId or an Alipay user id.
    /// CardFlag, AlipayFlag and WeChatPayFlag are unsigned integer flags that are nonzero when the
    /// card or account is bound. TotalConsumCount, TotalAmount, TotalIntegral and TotalDividend are
    /// running totals. When an order is recorded, they must change together with LastConsumDate or
    /// they drift apart. CurIntgegral holds the points still available to spend, kept apart from
    /// the lifetime total. LastConsumDate is null for a consumer with no purchase yet.
    /// </summary>
    public class Consumers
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
        /// 微信OpenId
        /// </summary>
		public string WechatOpenId { get; set; }

        /// <summary>
        /// 绑卡
        /// </summary>
		public ulong CardFlag { get; set; }

        /// <summary>
        /// 支付宝绑定
        /// </summary>
		public ulong AlipayFlag { get; set; }

        /// <summary>
        /// 微信绑定
        /// </summary>
		public ulong WeChatPayFlag { get; set; }

        /// <summary>
        /// 最近消费日期
        /// </summary>
		public DateTime? LastConsumDate { get; set; }

        /// <summary>
        /// 消费总次数
        /// </summary>
		public int TotalConsumCount { get; set; }

        /// <summary>
        /// 已消费总金额
        /// </summary>
		public decimal TotalAmount { get; set; }

        /// <summary>
        /// 支付宝 用户ID alipayUserId
        /// </summary>
		public string AlipayUserId { get; set; }

        /// <summary>
        /// 微信 unionId
        /// </summary>
		public string WechatUnionid { get; set; }

        /// <summary>
        /// 可用积分
        /// </summary>
		public int CurIntgegral { get; set; }

        /// <summary>
        /// 累计总积分
        /// </summary>
		public int TotalIntegral { get; set; }

        /// <summary>
        /// 累计总分成
        /// </summary>
		public decimal TotalDividend { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
		public string Mobile { get; set; }

        /// <summary>
        /// 用户头像
        /// </summary>
		public string HeadPhoto { get; set; }

        /// <summary>
        /// 用户昵称
        /// </summary>
		public string NickName { get; set; }
    }
}

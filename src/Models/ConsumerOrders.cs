using System;

namespace MySystem.Models
{
    /// <summary>
    /// One consumer purchase at a merchant. PayMode gives the cashback channel: 1 none, 2 WeChat, 3
    /// Alipay, 4 both Alipay and WeChat. CurDivi is this order's reward and MaxDivi is the cap on
    /// it. ReturnMoney is the cashback against PayMoney, the amount spent. IsAct is an unsigned
    /// integer flag, nonzero when the order takes part in an activity. SnNo is a string code, not a
    /// numeric key.
    /// </summary>
    public class ConsumerOrders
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
        /// 本次奖励
        /// </summary>
		public decimal CurDivi { get; set; }

        /// <summary>
        /// 封顶金额
        /// </summary>
		public decimal MaxDivi { get; set; }

        /// <summary>
        /// 创客编号
        /// </summary>
		public string SnNo { get; set; }

        /// <summary>
        /// 返现金额
        /// </summary>
		public decimal ReturnMoney { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
		public decimal PayMoney { get; set; }

        /// <summary>
        /// 返现方式 1 无 2 微信 3 支付宝 4 支付宝&微信
        /// </summary>
		public int PayMode { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
		public string OrderNo { get; set; }

        /// <summary>
        /// 消费者ID
        /// </summary>
		public int ConsumerId { get; set; }

        /// <summary>
        /// 商户
        /// </summary>
		public int MerchantId { get; set; }

        /// <summary>
        /// 参加活动
        /// </summary>
		public ulong IsAct { get; set; }
    }
}

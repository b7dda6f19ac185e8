using System;

namespace MySystem.Models
{
    /// <summary>
    /// Trade totals per user, partner, brand and period. The day is in TradeDate and the month in
    /// TradeMonth, both as strings. PayType is 1 for credit card, 2 for debit card and 3 for
    /// withdrawal to a bank card. A PayType of 999 means not yet summarised, so such rows should be
    /// left out rather than counted as zero. VipFlag packs several unrelated meanings into one
    /// code: 0 no card, 1 has card, 2 counted, 3 not counted, 11 earnings withdrawn, 12 earnings
    /// not withdrawn, 21 current-period earnings not opened. A row therefore carries only one of
    /// these states at a time. The amount columns split totals along several axes: help versus
    /// not-help, direct versus non-direct partner, credit versus debit, QR versus no QR, and capped
    /// debit. Several columns are described as excluding other slices. Before adding columns
    /// together, check which ones overlap, or trades get counted twice. The capped counts are
    /// decimal on the Help side and int on the NotHelp side, so sums that mix them convert the int
    /// to decimal.
    /// </summary>
    public class BusinessTradeSummary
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
        /// 用户UserId
        /// </summary>
		public int UserId { get; set; }

        /// <summary>
        /// 交易类型  1 贷记卡 2 借记卡 3提现到银行卡 999 尚未统计
        /// </summary>
		public int PayType { get; set; }

        /// <summary>
        /// 结算卡标记 0 无卡 1 有卡 2 hr算 3hr不算 11 收益已提 12 收益未提 21 未开启本期收益
        /// </summary>
		public int VipFlag { get; set; }

        /// <summary>
        /// 上上级UserId
        /// </summary>
		public int TopUserId { get; set; }

        /// <summary>
        /// 助力非直接借记卡无二维码交易金额
        /// </summary>
		public decimal HelpNonDirectNonQrDebitTradeAmt { get; set; }

        /// <summary>
        /// 助力直接借记卡无二维码交易金额
        /// </summary>
		public decimal HelpDirectNonQrDebitTradeAmt { get; set; }

        /// <summary>
        /// 助力非直接伙伴借记卡有二维码交易金额
        /// </summary>
		public decimal HelpNonDirectQrDebitTradeAmt { get; set; }

        /// <summary>
        /// 助力直接伙伴借记卡有二维码交易金额
        /// </summary>
		public decimal HelpDirectQrDebitTradeAmt { get; set; }

        /// <summary>
        /// 助力非直接封顶伙伴借记卡笔数
        /// </summary>
		public decimal HelpNonDirectDebitCapNum { get; set; }

        /// <summary>
        /// 助力非直接封顶伙伴借记卡交易金额
        /// </summary>
		public decimal HelpNonDirectDebitCapTradeAmt { get; set; }

        /// <summary>
        /// 助力封顶非直接伙伴借记卡交易金额
        /// </summary>
		public decimal HelpNonDirectDebitTradeAmt { get; set; }

        /// <summary>
        /// 助力直封顶直接伙伴借记卡笔数
        /// </summary>
		public decimal HelpDirectDebitCapNum { get; set; }

        /// <summary>
        /// 助力直封顶直接伙伴借记卡交易金额
        /// </summary>
		public decimal HelpDirectDebitCapTradeAmt { get; set; }

        /// <summary>
        /// 助力封顶直接伙伴借记卡交易金额
        /// </summary>
		public decimal HelpDirectDebitTradeAmt { get; set; }

        /// <summary>
        /// 助力非直接伙伴贷记卡无二维码交易金额
        /// </summary>
		public decimal HelpNonDirectNonQrCreditTradeAmt { get; set; }

        /// <summary>
        /// 助力直接伙伴贷记卡无二维码交易金额
        /// </summary>
		public decimal HelpDirectNonQrCreditTradeAmt { get; set; }

        /// <summary>
        /// 助力非直接伙伴贷记卡有二维码交易金额
        /// </summary>
		public decimal HelpNonDirectQrCreditTradeAmt { get; set; }

        /// <summary>
        /// 助力直接伙伴贷记卡有二维码交易金额
        /// </summary>
		public decimal HelpDirectQrCreditTradeAmt { get; set; }

        /// <summary>
        /// (不含)贷记卡 非直接伙伴不含 非直接封顶伙伴借记卡交易金额
        /// </summary>
		public decimal HelpNonDirectCreditTradeAmt { get; set; }

        /// <summary>
        /// (不含)贷记卡 直接伙伴不含 直接封顶伙伴借记卡交易金额
        /// </summary>
		public decimal HelpDirectCreditTradeAmt { get; set; }

        /// <summary>
        /// (不含)贷记卡 非直接伙伴不含 非封顶伙伴借记卡交易金额
        /// </summary>
		public decimal HelpNonDirectTradeAmt { get; set; }

        /// <summary>
        /// (不含)贷记卡 直接伙伴不含 直接伙伴不封顶借记卡交易金额
        /// </summary>
		public decimal HelpDirectTradeAmt { get; set; }

        /// <summary>
        /// 非助力非直接借记卡无二维码交易金额
        /// </summary>
		public decimal NotHelpNonDirectNonQrDebitTradeAmt { get; set; }

        /// <summary>
        /// 非助力直接借记卡无二维码交易金额
        /// </summary>
		public decimal NotHelpDirectNonQrDebitTradeAmt { get; set; }

        /// <summary>
        /// 非助力非直接伙伴借记卡有二维码交易金额
        /// </summary>
		public decimal NotHelpNonDirectQrDebitTradeAmt { get; set; }

        /// <summary>
        /// 非助力直接伙伴借记卡有二维码交易金额
        /// </summary>
		public decimal NotHelpDirectQrDebitTradeAmt { get; set; }

        /// <summary>
        /// 非助力非直接封顶伙伴借记卡笔数
        /// </summary>
		public int NotHelpNonDirectDebitCapNum { get; set; }

        /// <summary>
        /// 非助力非直接封顶伙伴借记卡交易金额
        /// </summary>
		public decimal NotHelpNonDirectDebitCapTradeAmt { get; set; }

        /// <summary>
        /// 非助力封顶非直接伙伴借记卡交易金额
        /// </summary>
		public decimal NotHelpNonDirectDebitTradeAmt { get; set; }

        /// <summary>
        /// 非助力直封顶直接伙伴借记卡笔数
        /// </summary>
		public int NotHelpDirectDebitCapNum { get; set; }

        /// <summary>
        /// 非助力直封顶直接伙伴借记卡交易金额
        /// </summary>
		public decimal NotHelpDirectDebitCapTradeAmt { get; set; }

        /// <summary>
        /// 非助力封顶直接伙伴借记卡交易金额
        /// </summary>
		public decimal NotHelpDirectDebitTradeAmt { get; set; }

        /// <summary>
        /// 非助力非直接伙伴贷记卡无二维码交易金额
        /// </summary>
		public decimal NotHelpNonDirectNonQrCreditTradeAmt { get; set; }

        /// <summary>
        /// 非助力直接伙伴贷记卡无二维码交易金额
        /// </summary>
		public decimal NotHelpDirectNonQrCreditTradeAmt { get; set; }

        /// <summary>
        /// 非助力非直接伙伴贷记卡有二维码交易金额
        /// </summary>
		public decimal NotHelpNonDirectQrCreditTradeAmt { get; set; }

        /// <summary>
        /// 非助力直接伙伴贷记卡有二维码交易金额
        /// </summary>
		public decimal NotHelpDirectQrCreditTradeAmt { get; set; }

        /// <summary>
        /// 非助力(不含)贷记卡 非直接伙伴不含 非直接封顶伙伴借记卡交易金额
        /// </summary>
		public decimal NotHelpNonDirectCreditTradeAmt { get; set; }

        /// <summary>
        /// 非助力(不含)贷记卡 直接伙伴不含 直接封顶伙伴借记卡交易金额
        /// </summary>
		public decimal NotHelpDirectCreditTradeAmt { get; set; }

        /// <summary>
        /// 非助力(不含)贷记卡 非直接伙伴不含 非封顶伙伴借记卡交易金额
        /// </summary>
		public decimal NotHelpNonDirectTradeAmt { get; set; }

        /// <summary>
        /// 非助力(不含)贷记卡 直接伙伴不含 直接伙伴不封顶借记卡交易金额
        /// </summary>
		public decimal NotHelpDirectTradeAmt { get; set; }

        /// <summary>
        /// 商户名称
        /// </summary>
		public string MgrName { get; set; }

        /// <summary>
        /// 商户编号
        /// </summary>
		public string MgrNo { get; set; }

        /// <summary>
        /// 品牌ID
        /// </summary>
		public int BrandId { get; set; }

        /// <summary>
        /// 交易月份
        /// </summary>
		public string TradeMonth { get; set; }

        /// <summary>
        /// 刷卡日期 日汇总日期
        /// </summary>
		public string TradeDate { get; set; }

        /// <summary>
        /// 伙伴ID
        /// </summary>
		public int PartnerId { get; set; }
    }
}

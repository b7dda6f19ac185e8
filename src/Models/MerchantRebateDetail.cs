using System;

namespace MySystem.Models
{
    //返利明细
    public class MerchantRebateDetail
    {
        
        /// <summary>
        /// One rebate line per terminal and trade period, identified by SnNo, MerNo and MerchantId.
        /// All amounts are decimal yuan. Debit and credit cards are kept in separate trade and
        /// reward columns, so a total is the sum of both. For example, debit 100.00 plus credit
        /// 250.50 gives a trade total of 350.50. TradeDate and TradeMonth are strings, not dates,
        /// so any sorting or filtering on them is textual. MmpUserName and MmpUserNo hold the names
        /// and numbers on the rebate side, which may differ from the local merchant fields.
        /// SyncStatus tracks synchronisation as an integer. BrandId is the product type.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 排序
        /// </summary>

        public int Sort { get; set; }
        /// <summary>
        /// 查看次数
        /// </summary>

        public int QueryCount { get; set; }
        /// <summary>
        /// 当前状态
        /// </summary>

        public int Status { get; set; }
        /// <summary>
        /// 只读状态
        /// </summary>

        public int Version { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>

        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>

        public DateTime? UpdateDate { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>

        public string CreateMan { get; set; }
        /// <summary>
        /// 更新人
        /// </summary>

        public string UpdateMan { get; set; }
        /// <summary>
        /// 标题
        /// </summary>

        public string SeoTitle { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>

        public string SeoKeyword { get; set; }
        /// <summary>
        /// 描述
        /// </summary>

        public string SeoDescription { get; set; }
        /// <summary>
        /// 备注
        /// </summary>

        public string Remark { get; set; }
        /// <summary>
        /// 标准期收益名称
        /// </summary>

        public string RewardDesc { get; set; }
        /// <summary>
        /// 同步状态
        /// </summary>

        public int SyncStatus { get; set; }
        /// <summary>
        /// 借记卡标准期收益金额(元)
        /// </summary>

        public decimal DebitRewardAmount { get; set; }
        /// <summary>
        ///  贷记卡标准期收益金额(元)
        /// </summary>

        public decimal CreditRewardAmount { get; set; }
        /// <summary>
        /// 借记卡交易金额（元）
        /// </summary>

        public decimal DebitTradeAmt { get; set; }
        /// <summary>
        /// 贷记卡交易金额（元）
        /// </summary>

        public decimal CreditTradeAmt { get; set; }
        /// <summary>
        ///  商户名称MMP对应名字
        /// </summary>

        public string MmpUserName { get; set; }
        /// <summary>
        ///   商户号MMP对应编号
        /// </summary>

        public string MmpUserNo { get; set; }
        /// <summary>
        /// 店铺Id
        /// </summary>

        public int MerchantId { get; set; }
        /// <summary>
        /// 标准期起始日期
        /// </summary>

        public DateTime? MerStandardDate { get; set; }
        /// <summary>
        /// 签到时间
        /// </summary>

        public DateTime? MerRegTime { get; set; }
        /// <summary>
        /// 机身号
        /// </summary>

        public string SnNo { get; set; }
        /// <summary>
        ///  商户号
        /// </summary>

        public string MerNo { get; set; }
        /// <summary>
        ///  交易日期
        /// </summary>

        public string TradeDate { get; set; }
        /// <summary>
        /// 交易月份
        /// </summary>

        public string TradeMonth { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>

        public string ProductName { get; set; }
        /// <summary>
        /// 类型
        /// </summary>

        public int BrandId { get; set; }
        public Decimal CreditPrizeAmt { get; set; }
        public Decimal DebitPrizeAmt { get; set; }
    }
}

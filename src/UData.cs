namespace MySystem
{
    /// <summary>
    /// 会员详情逻辑
    /// </summary>
    public class UData
    {
        /// <summary>
        /// 团队活跃
        /// </summary>
        public int TeamActiveCount { get; set; }

        /// <summary>
        /// 团队交易量
        /// </summary>
        public int TeamTransactionCount { get; set; }

        /// <summary>
        /// 团队交易金额
        /// </summary>
        public decimal TeamTransactionMoney { get; set; }

        /// <summary>
        /// 盈利
        /// </summary>
        public decimal ProfitMoney { get; set; }

        /// <summary>
        /// 周转
        /// </summary>
        public decimal ReturnMoney { get; set; }

        /// <summary>
        /// 额度
        /// </summary>
        public decimal OtherMoney { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal TotalMoney { get; set; }
    }
}

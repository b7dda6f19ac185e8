namespace MySystem.Models
{

    /// <summary>
    /// 代理商对象
    /// </summary>
    public class UserData
    {

        /// <summary>
        /// Gets or sets the UserId.
        /// </summary>
        /// <value>The UserId.</value>
        public int UserId
        {
            // UserData is an aggregate object with no Id property, so it is not tied to one table
            // row.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MachineCount.
        /// </summary>
        /// <value>The MachineCount.</value>
        public int MachineCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ProfitRewardRate.
        /// </summary>
        /// <value>The ProfitRewardRate.</value>
        public decimal ProfitRewardRate
        {
            // A decimal rate; its scale, fraction or percent, is not fixed here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CashFreezeAmt.
        /// 提现冻结金额
        /// </summary>
        /// <value>The CashFreezeAmt.</value>
        public decimal CashFreezeAmt
        {
            // The money fields are independent decimals; none is derived from the others on this
            // type.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SettleAmount.
        /// 结算金额
        /// </summary>
        /// <value>The SettleAmount.</value>
        public decimal SettleAmount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ActiveRewardAmount.
        /// 奖励活动结算金额
        /// </summary>
        /// <value>The ActiveRewardAmount.</value>
        public decimal ActiveRewardAmount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ToRefundOrderCount.
        /// 待退货订单
        /// </summary>
        /// <value>The ToRefundOrderCount.</value>
        public int ToRefundOrderCount
        {
            // The order counts are ints defaulting to 0; nothing here prevents negative values.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ToCommentOrderCount.
        /// 待评论订单
        /// </summary>
        /// <value>The ToCommentOrderCount.</value>
        public int ToCommentOrderCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ToReceiveOrderCount.
        /// 待收货订单
        /// </summary>
        /// <value>The ToReceiveOrderCount.</value>
        public int ToReceiveOrderCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ToSendOrderCount.
        /// 待发货订单
        /// </summary>
        /// <value>The ToSendOrderCount.</value>
        public int ToSendOrderCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ToPayOrderCount.
        /// 待支付订单
        /// </summary>
        /// <value>The ToPayOrderCount.</value>
        public int ToPayOrderCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Coupons.
        /// 优惠券
        /// </summary>
        /// <value>The Coupons.</value>
        public decimal Coupons
        {
            // Coupons is a decimal, not a count of coupons.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CollectionCount.
        /// 我收藏的数量
        /// </summary>
        /// <value>The CollectionCount.</value>
        public int CollectionCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the FansCount.
        /// 我的粉丝数量
        /// </summary>
        /// <value>The FansCount.</value>
        public int FansCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the FollowCount.
        /// 我的关注数量
        /// </summary>
        /// <value>The FollowCount.</value>
        public int FollowCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TotalUseIntegral.
        /// 总使用积分
        /// </summary>
        /// <value>The TotalUseIntegral.</value>
        public decimal TotalUseIntegral
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the TotalOrderMoney.
        /// 总订单金额
        /// </summary>
        /// <value>The TotalOrderMoney.</value>
        public decimal TotalOrderMoney
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Integral.
        /// 积分
        /// </summary>
        /// <value>The Integral.</value>
        public decimal Integral
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the CurMoney.
        /// 金额
        /// </summary>
        /// <value>The CurMoney.</value>
        public decimal CurMoney
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the GrowthValue.
        /// 成长值
        /// </summary>
        /// <value>The GrowthValue.</value>
        public int GrowthValue
        {
            // GrowthValue is an int, while Integral is a decimal.
            get;
            set;
        }
    }
}

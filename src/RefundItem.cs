namespace MySystem
{
    /// <summary>
    /// A consumer order's money to send back, read from the ConsumerOrdersStat list. PayMode 1 is
    /// Alipay, 2 WeChat Pay; ProfitId is the ConsumerOrders Id.
    /// </summary>
    public class RefundItem
    {
        public int PayMode { get; set; }
        public string TradeNo { get; set; }
        public decimal RefundMoney { get; set; }
        public decimal TotalMoney { get; set; }
        public int MerchantId { get; set; }
        public int ProfitId { get; set; }
    }
}

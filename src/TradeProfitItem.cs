using System;

namespace MySystem
{
    /// <summary>
    /// One month's profit total for a user and brand, pushed to the TradeProfit and
    /// FluxProfitSummary lists. TradeMonth is the display month (yyyy年MM月), TradeMonthValue yyyyMM.
    /// </summary>
    public class TradeProfitItem
    {
        public decimal TradeProfit { get; set; }
        public string TradeMonth { get; set; }
        public string TradeMonthValue { get; set; }
        public DateTime CreateDate { get; set; }
    }
}

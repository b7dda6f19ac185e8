/*
 * Holds a per-brand summary of a user's machines: six decimal profit amounts plus bound, unbound
 * and total counts, without the key, status and audit columns of the other models.
 */
namespace MySystem.Models
{
    /// <summary>
    /// TotalMachineCount is set on its own, so nothing here keeps it equal to BindCount plus
    /// UnBindCount.
    /// </summary>
    public class UserMachineData
    {
        /// <summary>品牌</summary>
        public string IdBrand { get; set; }
        /// <summary>流量收益</summary>
        public decimal FluxProfit { get; set; }
        /// <summary>其他收益</summary>
        public decimal OtherProfit { get; set; }
        /// <summary>分红收益</summary>
        public decimal DividendsProfit { get; set; }
        /// <summary>开通收益</summary>
        public decimal OpenProfit { get; set; }
        /// <summary>激活收益</summary>
        public decimal ActProfit { get; set; }
        /// <summary>交易收益</summary>
        public decimal TradeProfit { get; set; }
        /// <summary>绑定总数</summary>
        public int BindCount { get; set; }
        /// <summary>未绑定总数</summary>
        public int UnBindCount { get; set; }
        /// <summary>总数</summary>
        public int TotalMachineCount { get; set; }
    }
}

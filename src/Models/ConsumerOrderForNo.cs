/*
 * Pairs an order number string with an integer OrderIds value.
 */
namespace MySystem.Models
{
    public class ConsumerOrderForNo
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// A single int, not a collection, despite the plural name.
        /// </summary>
        public int OrderIds { get; set; }
    }
}

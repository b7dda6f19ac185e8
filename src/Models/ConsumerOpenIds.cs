namespace MySystem.Models
{
    /// <summary>
    /// Lookup row from an OpenId to a consumer id.
    /// </summary>
    public class ConsumerOpenIds
    {
        /// <summary>
        /// OpenId
        /// </summary>
        public string OpenId { get; set; }

        /// <summary>
        /// 消费者id
        /// </summary>
        public int ConsumerId { get; set; }
    }
}

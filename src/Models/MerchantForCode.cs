namespace MySystem.Models
{
    /// <summary>
    /// 验证code获得的对象
    /// </summary>
    public class MerchantForCode
    {
        /// <summary>
        /// 编码
        /// </summary>
        
        public string Code { get; set; }
        /// <summary>
        /// The merchant that owns the checked code.
        /// </summary>
        public int MerchantId { get; set; }
    }
}

namespace MySystem.Models
{
    /// <summary>
    /// 验证name获得的对象
    /// </summary>
    public class MerchantForName
    {
        /// <summary>
        /// 名称
        /// </summary>
        
        public string Name { get; set; }
        /// <summary>
        /// The merchant that owns the checked name.
        /// </summary>
        public int MerchantId { get; set; }
    }
}

namespace MySystem.Models
{
    /// <summary>
    /// 验证mobile获得的对象
    /// </summary>
    public class MerchantForMobile
    {
        /// <summary>
        /// 手机
        /// </summary>
        
        public string Mobile { get; set; }
        /// <summary>
        /// The merchant that owns the checked mobile number.
        /// </summary>
        public int MerchantId { get; set; }
    }
}

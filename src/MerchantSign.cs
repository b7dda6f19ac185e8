namespace MySystem
{
    /// <summary>
    /// A merchant's signing application waiting in the AlipaySignList or WeChatSignList list.
    /// </summary>
    public class MerchantSign
    {
        public int MerchantAddInfoId { get; set; }
        public string BusinessCode { get; set; }
    }
}

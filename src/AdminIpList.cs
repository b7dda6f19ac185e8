namespace MySystem
{
    /// <summary>
    /// Number of visitor IPs counted for one province.
    /// </summary>
    public class AdminIpList
    {
        /// <summary>
        /// 省
        /// </summary>
        public string Province { get; set; }

        /// <summary>
        /// IP数
        /// </summary>
        public int IpCount { get; set; }

    }
}

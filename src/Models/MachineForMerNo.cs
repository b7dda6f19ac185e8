namespace MySystem.Models
{
    /// <summary>
    /// MerNo检查通过显示实体
    /// </summary>
    public class MachineForMerNo
    {
        /// <summary>
        /// 商户号
        /// </summary>
        
        public string MerNo { get; set; }
        /// <summary>
        /// 机具Id
        /// </summary>
        public int SnId { get; set; }
    }
}

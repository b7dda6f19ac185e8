namespace MySystem.Models
{
    /// <summary>
    /// SnNo检查通过显示实体
    /// </summary>
    public class MachineForSnNo
    {
        /// <summary>
        /// 机身号
        /// </summary>
        
        public string SnNo { get; set; }
        /// <summary>
        /// 机具Id
        /// </summary>
        public int SnId { get; set; }
    }
}

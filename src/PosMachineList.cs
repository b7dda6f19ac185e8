namespace MySystem
{
    /// <summary>
    /// A machine in a user's per-brand machine list in Redis.
    /// </summary>
    public class PosMachineList
    {
        public int Id { get; set; }
        public string SnNo { get; set; }
        public bool IsBind { get; set; }
    }
}

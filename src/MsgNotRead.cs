namespace MySystem
{
    /// <summary>
    /// A maker's unread message count, cached in Redis under MsgNotRead:{UserId}.
    /// </summary>
    public class MsgNotRead
    {
        public int PersonalCount { get; set; }
    }
}

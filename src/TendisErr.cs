namespace MySystem
{
    /// <summary>
    /// A failed cache write, logged as JSON by BothdisDbconn: the key, the value or range, and the error.
    /// </summary>
    public class TendisErr
    {
        public string key { get; set; }
        public object value { get; set; }
        public long start { get; set; }
        public long end { get; set; }
        public string errMsg { get; set; }
    }
}

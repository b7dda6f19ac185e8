namespace MySystem
{
    /// <summary>
    /// The JSON envelope an upload answers with.
    /// </summary>
    public class AppResultJson
    {
        public string Status { get; set; }
        public string Info { get; set; }
        public object Data { get; set; }
    }
}

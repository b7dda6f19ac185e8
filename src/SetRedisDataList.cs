namespace MySystem
{
    /// <summary>
    /// Body of a "SetRedisDataList" queue message: the Redis list key and the item as JSON.
    /// </summary>
    public class SetRedisDataList
    {
        public string key { get; set; }
        public string val { get; set; }
    }
}

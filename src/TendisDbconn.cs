using CSRedis;

namespace MySystem
{
    /// <summary>
    /// The second Redis-compatible store (Tendis), with the same calls as RedisDbconn for the
    /// members its callers use.
    /// </summary>
    public class TendisDbconn
    {
        public static readonly TendisDbconn Instance = new TendisDbconn();
        /// <summary>
        /// Client for every call in this class; the start creates it from the TendisConnStr setting.
        /// </summary>
        public static CSRedisClient csredis;

        private TendisDbconn()
        {
        }

        /// <summary>
        /// Pushes the value at the head of the list and returns the list's length, as RedisDbconn.AddList does.
        /// </summary>
        public long AddList(string key, object value)
        {
            return csredis.LPush(key, value);
        }

        /// <summary>
        /// Pops from the tail, the oldest item pushed by AddList; default(T) when the list is empty.
        /// </summary>
        public T RPop<T>(string key)
        {
            return csredis.RPop<T>(key);
        }
    }
}

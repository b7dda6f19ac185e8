using MySystem;
using Newtonsoft.Json.Linq;

namespace Library
{
    /// <summary>
    /// Removes entries from the Redis lists the store-house keeps.
    /// </summary>
    public static class RemoveClass
    {
        /// <summary>
        /// Removes the machine with that Id from a store's machine list.
        /// </summary>
        public static void DeletePosMachineList(string redisKey, int id)
        {
            foreach (string item in RedisDbconn.csredis.LRange(redisKey, 0, -1))
            {
                if ((int?)JObject.Parse(item)["Id"] == id) RedisDbconn.csredis.LRem(redisKey, 0, item);
            }
        }
    }
}

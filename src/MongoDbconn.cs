/*
 * Holds one shared instance; the private constructor blocks creating any other.
 */
namespace MySystem
{
    public class MongoDbconn
    {
        private MongoDbconn()
        {
        }
        public static readonly MongoDbconn Instance = new MongoDbconn();
    }
}

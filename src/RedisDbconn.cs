using CSRedis;
using Microsoft.AspNetCore.Routing.Matching;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem
{
    public class RedisDbconn
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so callers go through Instance.
        /// </summary>
        public static readonly RedisDbconn Instance = new RedisDbconn();
        /// <summary>
        /// Shared client for every call in this class; it must be assigned before any method runs,
        /// since nothing here creates it.
        /// </summary>
        public static CSRedisClient csredis;

        private RedisDbconn()
        {
        }

        /// <summary>  
        /// 使用key-value的方式把键值对插入到内存数据库  
        /// 第一个参数是：键  
        /// 第二个参数是：值  
        /// </summary>  
        /// <param name="key"></param>  
        /// <param name="value"></param>  
        /// <returns></returns>  
        public bool Set(string key, object value)
        {
            return csredis.Set(key, value);
        }

        /// <summary>  
        /// 对某个键增加值
        /// </summary>  
        /// <param name="key"></param>  
        /// <param name="value"></param>  
        /// <returns></returns>  
        public long AddInt(string key, long value = 1)
        {
            return csredis.IncrBy(key, value);
        }
        /// <summary>  
        /// 对某个键增加值
        /// </summary>  
        /// <param name="key"></param>  
        /// <param name="value"></param>  
        /// <returns></returns>  
        public decimal AddNumber(string key, decimal value = 1)
        {
            // The stored value must parse as a number, or the increment fails.
            return csredis.IncrByFloat(key, value);
        }

        /// <summary>  
        /// 使用key获取value  
        /// </summary>  
        /// <param name="key"></param>  
        /// <returns></returns>  
        public T Get<T>(string key)
        {
            // Get returns the default value of T when the key is missing.
            return (T)csredis.Get<T>(key);
        }


        /// <summary>  
        /// key-value的方式设置hash对象  
        /// </summary>  
        /// <param name="key">键</param>  
        /// <param name="field">域</param>        
        /// <param name="value">值</param>  
        public bool HSet(string key, string field, object value)
        {
            return csredis.HSet(key, field, value);
        }

        /// <summary>  
        /// 对某个键hset增加值
        /// </summary>  
        /// <param name="key"></param>  
        /// <param name="value"></param>  
        /// <returns></returns>  
        public long HAddInt(string key, string field, long value = 1)
        {
            return csredis.HIncrBy(key, field, value);
        }
        /// <summary>  
        /// 对某个键hset增加值
        /// </summary>  
        /// <param name="key"></param>  
        /// <param name="value"></param>  
        /// <returns></returns>  
        public decimal HAddNumber(string key, string field, decimal value = 1)
        {
            return csredis.HIncrByFloat(key, field, value);
        }
        /// <summary>  
        /// 根据key和field查询hash对象  
        /// </summary>  
        /// <param name="key">键</param>  
        /// <param name="field">域</param>  
        public T HGet<T>(string key, string field)
        {
            return csredis.HGet<T>(key, field);
        }

        /// <summary>  
        /// 根据key拿到这个key的散列集合  
        /// </summary>  
        /// <param name="key">键</param>  
        public Dictionary<string, T> HGetAll<T>(string key)
        {
            return csredis.HGetAll<T>(key);
        }

        /// <summary>  
        /// 往List中添加一个元素并返回List的长度  
        /// </summary>  
        /// <param name="key">段</param>  
        /// <param name="value">值</param>  
        /// <returns>List长度</returns>  
        public long AddList(string key, object value)
        {
            // LPush puts the value at the head, so newer items come first when reading with
            // GetList.
            return csredis.LPush(key, value);
        }

        /// <summary>  
        /// 往List中添加多个元素并返回List的长度  
        /// </summary>  
        /// <param name="key">段</param>  
        /// <param name="value">值</param>  
        /// <returns>List长度</returns>  
        public long AddList(string key, object[] value)
        {
            // Each element is pushed to the head in turn, so the last array element ends up first.
            return csredis.LPush(key, value);
        }


        public T RPop<T>(string key)
        {
            // Pops from the tail, the oldest item pushed by AddList, which makes the list a
            // first-in first-out queue.
            return (T)csredis.RPop<T>(key);
        }

        /// <summary>  
        /// 往Set中添加一个元素并返回新增元素的数量  
        /// </summary>  
        /// <param name="key">段</param>  
        /// <param name="value">值</param>  
        /// <returns>新增数量</returns>  
        public long SAdd(string key, object value)
        {
            return csredis.SAdd(key, value);
        }

        /// <summary>  
        /// 往Set中添加多个元素并返回新增元素的数量  
        /// </summary>  
        /// <param name="key">段</param>  
        /// <param name="value">值</param>  
        /// <returns>新增数量</returns>  
        public long SAdd(string key, object[] value)
        {
            return csredis.SAdd(key, value);
        }

        /// <summary>  
        /// 获得Set中的全部元素  
        /// </summary>  
        /// <param name="key">段</param>  
        /// <returns>全部元素</returns>  
        public T[] SGetList<T>(string key)
        {
            return (T[])csredis.SMembers<T>(key);
        }

        /// <summary>  
        /// 设置List中索引为index的值为“value”  
        /// </summary>  
        /// <param name="key">段</param>  
        /// <param name="index">位置</param>  
        /// <param name="value">值</param>  
        /// <returns>是否成功</returns>  
        public bool SetList(string key, int index, object value)
        {
            long count = csredis.LLen(key);
            // The index counts from the oldest item because AddList pushes at the head. With 5
            // items, index 0 maps to Redis index 4, the tail.
            long index2 = count - index - 1;
            return csredis.LSet(key, index2, value);
        }

        /// <summary>  
        /// 获得List中的数据  
        /// </summary>  
        /// <param name="key"></param>  
        /// <returns></returns>  
        public List<T> GetList<T>(string key, int pageNum = 1, int pageSize = 10)
        {
            // Pages are 1-based. Page 3 of size 10 gives start 20, end 29, both inclusive, counted
            // from the head where the newest pushes land.
            int start = (pageNum - 1) * pageSize;
            int end = (start + pageSize) - 1;
            var list = csredis.LRange<T>(key, start, end);
            return list.ToList();
        }

        /// <summary>  
        /// 移除指定ListId的内部List的值  
        /// </summary>  
        /// <param name="key"></param>  
        public void DelList<T>(string key, T item)
        {
            // Reads at most 10,000,000 items (page 1, size 10,000,000, range 0 to 9,999,999);
            // anything past that is lost when the list is rewritten.
            var list = GetList<T>(key, 1, 10000000);
            // List.Remove drops only the first equal item, so duplicates after it stay.
            list.Remove(item);
            // Clear treats the key as a pattern, so any other key matching it is deleted too. If
            // the list held only the removed item, the new array is empty.
            Clear(key);
            list.Reverse();
            AddList(key, list.ToArray());
        }


        /// <summary>  
        /// 添加key-score-value（查询时可使用score的范围，也可使用score来排序查询）
        /// </summary>  
        /// <typeparam name="T"></typeparam>  
        /// <param name="key"></param>  
        /// <param name="score"></param>  
        /// <param name="value"></param>              
        public long AddSort(string key, object value, decimal score)
        {
            // Adding an existing member updates its score; the count returned covers new members
            // only.
            return csredis.ZAdd(key, (score, value));
        }
        /// <summary>  
        /// 根据score范围获得指定范围的key-SortedSet数据  
        /// </summary>  
        /// <typeparam name="T"></typeparam>  
        /// <param name="key"></param>  
        /// <returns></returns>  
        public List<T> GetSort<T>(string key, int pageNum = 1, int pageSize = 10)
        {
            // The page numbers are used as positions in score order. Page 2 of size 10 asks for
            // ranks 10 to 19 inclusive.
            var start = (pageNum - 1) * pageSize;
            var end = (start + pageSize);
            var list = csredis.ZRange(key, start, end - 1);
            var result = new List<T>();
            foreach (var item in list)
            {
                // Each member is read as JSON, so values added with AddSort must serialise to JSON
                // of type T.
                result.Add(JsonConvert.DeserializeObject<T>(item));
            }
            return result;
        }


        /// <summary>  
        /// 根据score范围倒序获得指定范围的key-SortedSet数据  
        /// </summary>  
        /// <typeparam name="T"></typeparam>  
        /// <param name="key"></param>  
        /// <returns></returns>  
        public List<T> GetSortDesc<T>(string key, int pageNum = 1, int pageSize = 10)
        {
            var start = (pageNum - 1) * pageSize;
            var end = (start + pageSize);
            // The page numbers are used as positions from the highest score down, like GetSort.
            var list = csredis.ZRevRange(key, start, end - 1);
            var result = new List<T>();
            foreach (var item in list)
            {
                result.Add(JsonConvert.DeserializeObject<T>(item));
            }
            return result;
        }

        /// <summary>  
        /// 修剪列表  
        /// </summary>  
        /// <param name="key"></param>  
        /// <param name="start"></param>  
        /// <param name="end"></param>  
        /// <returns></returns>  
        public bool Remove(string key, long start, long end)
        {
            return csredis.LTrim(key, start, end);
        }

        /// <summary>  
        /// 修剪List，移除前count个元素  
        /// </summary>  
        /// <param name="key"></param>  
        /// <param name="count"></param>  
        public bool RemoveTop(string key, long count)
        {
            // Keeps items from index count to the tail. With 8 items and count 3, indexes 3 to 7
            // remain and the 3 newest are dropped.
            return Instance.Remove(key, count, Instance.Count(key) - 1);
        }

        /// <summary>  
        /// 返回指定Key的List的长度  
        /// </summary>  
        /// <param name="key"></param>  
        /// <returns></returns>  
        public long Count(string key)
        {
            return csredis.LLen(key);
        }

        /// <summary>  
        /// 清理匹配的Key-Value  
        /// </summary>  
        /// <param name="pattern"></param>  
        public void Clear(string pattern)
        {
            // KEYS scans the whole keyspace, so cost grows with the number of keys in the
            // database.
            var keys = csredis.Keys(pattern);
            csredis.Del(keys);
        }

        /// <summary>  
        /// 获取正则匹配的keys
        /// </summary>  
        public string[] GetKeys(string pattern)
        {
            // The pattern is a Redis glob pattern, not a regular expression.
            var keys = csredis.Keys(pattern);
            return keys;
        }

        /// <summary>  
        /// 判断某个数据是否已经被缓存  
        /// </summary>  
        /// <param name="key">键</param>  
        public bool Exists(string key)
        {
            return csredis.Exists(key);
        }

        /// <summary>  
        /// 判断某个数据是否已经被缓存  
        /// </summary>  
        /// <param name="key">键</param>  
        public bool HExists(string key, string field)
        {
            return csredis.HExists(key, field);
        }

        /// <summary>  
        /// 设置key的过期时间  
        /// </summary>  
        /// <param name="key">键</param>  
        public void SetExpire(string key, int expire)
        {
            // Expire is in seconds.
            csredis.Expire(key, expire);
        }
    }
}

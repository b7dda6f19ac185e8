/*
 * Wraps the shared RedisDbconn instance. Its write methods catch and log failures, and its read
 * methods check for the key first, then read it again directly when that first read gives nothing.
 * Each guarded write serializes a TendisErr holding the key, the value or range, and the exception
 * text. It logs that under a tag of "Tendis:" plus the operation name, so the exceptions caught
 * there do not reach the caller. SendMq is the only method that does not call RedisDbconn: it
 * hands the key and a JSON copy of the object to RabbitMQClient. Callers share the static
 * Instance, and the class keeps no other state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MySystem
{
    public class BothdisDbconn
    {
        /// <summary>
        /// Single shared instance; the class has no other fields, so every caller using it sees the
        /// same behaviour and no per-caller state.
        /// </summary>
        public static readonly BothdisDbconn Instance = new BothdisDbconn();

        //数据队列
        public void SendMq(string key, object obj)
        {
            // The object becomes a JSON string in val and the wrapper is then serialized again, so
            // the message carries the payload as an escaped JSON string inside JSON and a reader
            // must deserialize twice to get the object back.
            SetRedisDataList sv = new SetRedisDataList();
            sv.key = key;
            sv.val = JsonConvert.SerializeObject(obj);
            // The literal "SetRedisDataList" passed here matches the wrapper type's name.
            RabbitMQClient.Instance.SendMsg(JsonConvert.SerializeObject(sv), "SetRedisDataList");
        }

        #region 字符串
        public void Set(string key, object value)
        {
            try
            {
                RedisDbconn.Instance.Set(key, value);
            }
            catch (Exception ex)
            {
				// The exception is logged, not rethrown, so a failed Set returns normally;
				// ex.ToString() keeps the stack trace in the log entry.
				TendisErr err = new TendisErr() { key = key,value=value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:Set");
            }
        }
        /// <summary>
        /// Defaults to a step of 1; whole-number steps go through AddInt and decimal steps through
        /// AddNumber, which are separate RedisDbconn calls.
        /// </summary>
        public void AddInt(string key, long value = 1)
        {
            try
            {
                RedisDbconn.Instance.AddInt(key, value);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value =value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:AddInt");
            }
        }
        public void AddNumber(string key, decimal value = 1)
        {
            try
            {
                RedisDbconn.Instance.AddNumber(key, value);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value = value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:AddNumber");
            }
        }
        /// <summary>
        /// Returns the stored value when the key exists and reads non-null. Otherwise it reads the
        /// key once more, and if that yields a value it writes it back with Set before returning
        /// it. A null result is returned unchanged and nothing is written.
        /// </summary>
        public T Get<T>(string key)
        {
            if (RedisDbconn.Instance.Exists(key))
            {
                T val = RedisDbconn.Instance.Get<T>(key);
                if (val != null)
                    return val;
            }
            var datainfo = RedisDbconn.Instance.Get<T>(key);
            if (datainfo != null)
            {
                RedisDbconn.Instance.Set(key, datainfo);
            }
            return datainfo;
        }
        #endregion

        #region 哈希
        //写入哈希
        public void HSet(string key, string field, object value)
        {
            try
            {
                RedisDbconn.Instance.HSet(key, field, value);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value = value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:HSet");
            }
            RedisDbconn.Instance.HSet(key, field, value);
        }
        public void HAddInt(string key, string field, long value = 1)
        {
            try
            {
                RedisDbconn.Instance.HAddInt(key, field, value);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value = value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:HAddInt");
            }
        }
        public void HAddNumber(string key, string field, decimal value = 1)
        {
            try
            {
                RedisDbconn.Instance.HAddNumber(key, field, value);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value = value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:HAddNumber");
            }
        }
        /// <summary>
        /// The existence check here is on the field within the hash, not on the whole key as in
        /// HGetAll.
        /// </summary>
        public T HGet<T>(string key, string field)
        {
            if (RedisDbconn.Instance.HExists(key, field))
            {
                T val = RedisDbconn.Instance.HGet<T>(key, field);
                if (val != null)
                    return val;
            }
            var datainfo = RedisDbconn.Instance.HGet<T>(key, field);
            return datainfo;
        }
        /// <summary>
        /// Checks the whole key, then falls back to a second direct HGetAll whose result, possibly
        /// null, is returned as is.
        /// </summary>
        public Dictionary<string, T> HGetAll<T>(string key)
        {
            if (RedisDbconn.Instance.Exists(key))
            {
                Dictionary<string, T> val = RedisDbconn.Instance.HGetAll<T>(key);
                if (val != null)
                    return val;
            }
            Dictionary<string, T> datainfo = RedisDbconn.Instance.HGetAll<T>(key);
            return datainfo;
        }
        #endregion

        #region 集合
        public void SAdd(string key, object value)
        {
            try
            {
                RedisDbconn.Instance.SAdd(key, value);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value = value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:SAdd");
            }
            RedisDbconn.Instance.SAdd(key, value);
        }
        public void SAdd(string key, object[] value)
        {
            try
            {
                RedisDbconn.Instance.SAdd(key, value);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value = value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:SAdd");
            }
            RedisDbconn.Instance.SAdd(key, value);
        }
        /// <summary>
        /// Unlike the other readers, it treats an empty array like null, so only a non-empty set
        /// returns from the first branch.
        /// </summary>
        public T[] SGetList<T>(string key)
        {
            if (RedisDbconn.Instance.Exists(key))
            {
				// Both branches require val, when not null, to be an array; Length is read only
				// after the null check.
				T[] val = RedisDbconn.Instance.SGetList<T>(key);
                if (val != null)
                      if(val.Length>0)
                    return val;
            }
            T[] datainfo = RedisDbconn.Instance.SGetList<T>(key);
            return datainfo;
        }
        #endregion

        #region 列表
        //写入列表
        public void AddList(string key, object value)
        {
            try
            {
                RedisDbconn.Instance.AddList(key, value);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value = value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:AddList");
            }
        }
        public void AddList(string key, object[] value)
        {
            try
            {
                RedisDbconn.Instance.AddList(key, value);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value = value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:AddList");
            }
			// 60 * 60 * 24 * 180 = 15,552,000 seconds, which is 180 days. The expiry is applied
			// even when the write above failed and was only logged. Only this array overload of
			// AddList sets an expiry.
			int seconds = 60 * 60 * 24 * 180;
			RedisDbconn.Instance.SetExpire(key , seconds); 
        }
        //读取列表
        public List<T> GetList<T>(string key, int pageNum = 1, int pageSize = 10)
        {
            if (RedisDbconn.Instance.Exists(key))
            {
                List<T> val = RedisDbconn.Instance.GetList<T>(key, pageNum, pageSize);
                // Count is read without a null check, so RedisDbconn.GetList must return a list,
                // possibly empty, and never null.
                if (val.Count>0)
                    return val;
            }
            List<T> datainfo = RedisDbconn.Instance.GetList<T>(key, pageNum, pageSize);
            if (datainfo.Count > 0)
            {
                // A non-empty result replaces the key's contents: the key is cleared and then
                // refilled, so afterwards it holds only the items this call returned.
                RedisDbconn.Instance.Clear(key);
                // Each element is boxed into an object[] because AddList takes object[], and a
                // List<T> cannot be passed as one for every T, value types included.
                object[] _obj = new object[datainfo.Count];
                for (int i = 0; i < datainfo.Count; i++)
                {
                    _obj[i] = datainfo[i];
                }
                RedisDbconn.Instance.AddList(key, _obj);
            }
            return datainfo;
        }
        #endregion

        #region 排序集合
        public void AddSort(string key, object value, decimal score)
        {
            try
            {
                RedisDbconn.Instance.AddSort(key, value, score);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = key, value = value, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:AddSort");
            }
            RedisDbconn.Instance.AddSort(key, value, score);
			// Same 180-day expiry of 15,552,000 seconds, applied after each add.
			int seconds = 60 * 60 * 24 * 180;
			RedisDbconn.Instance.SetExpire(key , seconds); 
        }
        //读取排序集合
        public List<T> GetSort<T>(string key, int pageNum = 1, int pageSize = 10)
        {
            if (RedisDbconn.Instance.Exists(key))
            {
                List<T> val = RedisDbconn.Instance.GetSort<T>(key, pageNum, pageSize);
                if (val.Count > 0)
                    return val;
            }
            return RedisDbconn.Instance.GetSort<T>(key, pageNum, pageSize);
        }
        /// <summary>
        /// Same check-then-fallback pattern as GetSort, using the descending reader.
        /// </summary>
        public List<T> GetSortDesc<T>(string key, int pageNum = 1, int pageSize = 10)
        {
            if (RedisDbconn.Instance.Exists(key))
            {
                List<T> val = RedisDbconn.Instance.GetSortDesc<T>(key, pageNum, pageSize);
                if (val.Count > 0)
                    return val;
            }
            return RedisDbconn.Instance.GetSortDesc<T>(key, pageNum, pageSize);
        }
        //删除区间
        public void Remove(string key, long start, long end)
        {
            try
            {
                RedisDbconn.Instance.Remove(key, start, end);
            }
            catch (Exception ex)
            {
				// For a range removal the log records start and end instead of a value.
				TendisErr err = new TendisErr() { key = key, start = start, end = end, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:Remove");
            }
        }
        public void RemoveTop(string key, long count)
        {
            // The range runs from count to the last index, which is Count(key) - 1; with 10
            // entries and count 3, Remove receives 3 to 9.
            Remove(key, count, RedisDbconn.Instance.Count(key) - 1);
        }
        #endregion
        #region
        /// <summary>
        /// Takes a pattern rather than a single key, and on failure the pattern is logged in the
        /// key field.
        /// </summary>
        public void Clear(string pattern)
        {
            try
            {
                RedisDbconn.Instance.Clear(pattern);
                RedisDbconn.Instance.Clear(pattern);
            }
            catch (Exception ex)
            {
				TendisErr err = new TendisErr() { key = pattern, errMsg = ex.ToString() };
				Library.function.WriteLog(JsonConvert.SerializeObject(err), "Tendis:Clear");
            }
        }
        #endregion
    }
}

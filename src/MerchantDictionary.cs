/*
 * Builds Id-to-name lookups for all merchants and for one merchant's classes, and resolves keys
 * back to names with the same helpers as DictionaryClass. Each instance creates one context in a
 * field when it is constructed. Every call on that instance reuses the context, so repeated
 * lookups share it and its change tracking.
 */
using System.Collections.Generic;
using System.Linq;
using MySystem.Models;
using Library;

namespace MySystem
{
    public class MerchantDictionary
    {
        //引用数据连接类
        private WebCMSEntities db = new WebCMSEntities();

        /// <summary>
        /// 获取所有商户
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getMerchantsDic()
        {
            var res = db.Merchants.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (Merchants item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        /// <summary>
        /// 获取商户分类
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getMerchantClassDic(int MerchantId)
        {
            // Only classes whose MerchantId equals the argument are read, so a merchant with no
            // classes gives an empty dictionary rather than an error.
            var res = db.MerchantClass.Where(m=>m.MerchantId == MerchantId).ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (MerchantClass item in res)
            {
                // The value is ColName, as in DictionaryClass.getMerchantClassDic, which returns
                // the same pairs for every merchant.
                result.Add(item.Id.ToString(), item.ColName.ToString());
            }
            return result;
        }

        /// <summary>
        /// 通过key返回dictionary的name
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string getDictionaryNameByKey(Dictionary<string, string> data, string key)
        {
            // A key that is not present returns an empty string, so callers can show a blank
            // instead of handling an exception.
            if (data.ContainsKey(key))
            {
                return data[key];
            }
            return "";
        }

        /// <summary>
        /// 通过key返回dictionary的name
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string getDictionaryNameById(Dictionary<int, string> data, int key)
        {
            if (data.ContainsKey(key))
            {
                return data[key];
            }
            return "";
        }

        /// <summary>
        /// 通过key返回dictionary的name
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string getDictionaryNamesByKeys(Dictionary<string, string> data, string keys)
        {
            string result = "";
            string[] ss = keys.Split(',');
            // Keys must match exactly after splitting on commas. Unmatched keys are dropped and
            // the trailing separator is trimmed, so "5,9" with only "5" present returns that one
            // merchant's name.
            foreach (string item in ss)
            {
                if (data.ContainsKey(item))
                {
                    result += data[item] + ",";
                }
            }
            return result.TrimEnd(',');
        }
    }
}

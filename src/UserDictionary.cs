/*
 * Builds Id-to-name lookups of user groups and user level settings, and resolves stored keys back
 * to names. The db field is created with the instance, and both lookups read through that one
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using MySystem.Models;
using Library;

namespace MySystem
{
    public class UserDictionary
    {
        //引用数据连接类
        private WebCMSEntities db = new WebCMSEntities();

        /// <summary>
        /// 用户组下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getUserGroupDic()
        {
            var res = db.UserGroup.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (UserGroup item in res)
            {
                // Every group row is included; a repeated Id makes Add throw ArgumentException and
                // a null Name throws NullReferenceException.
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        /// <summary>
        /// 用户等级设置下拉列表
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getUserLevelSet()
        {
            // Same pairs as DictionaryClass.getUserLevelSetDic, read through this instance's
            // context instead of a fresh one.
            var res = db.UserLevelSet.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (UserLevelSet item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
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
            // Returns the mapped name when the key is present; any other key, including an empty
            // string not stored, gives "".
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
            // With data {"1":"Gold","2":"Silver"} and keys "2,1" the result is "Silver,Gold",
            // because names follow the order of the keys, not the dictionary.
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

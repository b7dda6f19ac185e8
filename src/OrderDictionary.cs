/*
 * Builds Id-to-name lookups for shipping companies and order refund reasons, and maps stored keys
 * back to names with the shared helper trio. The db field is created with the instance and reused
 * by all its calls.
 */
using System.Collections.Generic;
using System.Linq;
using MySystem.Models;
using Library;

namespace MySystem
{
    public class OrderDictionary
    {
        /// <summary>
        /// One context per instance, reused by both lookups, so calls on the same object read
        /// through the same context and its tracked entities.
        /// </summary>
        private WebCMSEntities db = new WebCMSEntities();

        /// <summary>
        /// 获取发单物流公司
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getErpCompanysDic() {
            var res = db.ErpCompanys.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (ErpCompanys item in res)
            {
                // Keyed by Id, unlike DictionaryClass.getErpCompanysDic which keys by Name, so a
                // stored value from one cannot be resolved with the other's dictionary.
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        /// <summary>
        /// 获取订单退货原因
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getOrderRefundReasonDic()
        {
            var res = db.OrderRefundReason.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (OrderRefundReason item in res)
            {
                // Every refund reason row is included; a repeated Id or a null Name stops the
                // whole call with an exception.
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
            if (data.ContainsKey(key))
            {
                // Returns the name only when the key is present; otherwise the empty string below
                // is returned.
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
            // Each comma-separated piece is looked up as it stands: "2,4" with only "2" known
            // returns just that reason's name, and unknown pieces add nothing.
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

/*
 * Builds Id-to-name lookups of product fare templates and norm templates for a single merchant,
 * plus all products, and resolves keys back to names. The db field is created with the instance
 * and reused by every call on it. Unlike DictionaryClass, the template lookups here are limited to
 * one merchant.
 */
using System.Collections.Generic;
using System.Linq;
using MySystem.Models;
using Library;

namespace MySystem
{
    public class ProductDictionary
    {
        //引用数据连接类
        private WebCMSEntities db = new WebCMSEntities();

        /// <summary>
        ///获取产品运费模板
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getProductFareTempDic(int MerchantId)
        {
            // Only templates with the given MerchantId are kept, whereas
            // DictionaryClass.getProductFareTempDic returns every merchant's templates.
            var res = db.ProductFareTemp.Where(m=>m.MerchantId == MerchantId).ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (ProductFareTemp item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getProductNormTempDic(int MerchantId)
        {
            // Same per-merchant filter for norm templates; a merchant with none yields an empty
            // dictionary.
            var res = db.ProductNormTemp.Where(m => m.MerchantId == MerchantId).ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (ProductNormTemp item in res)
            {
                result.Add(item.Id.ToString(), item.Name.ToString());
            }
            return result;
        }

        public Dictionary<string, string> getProductsDic()
        {
            // Not filtered by merchant: every product row is returned, labelled by ProductName,
            // the same pairs as DictionaryClass.getProductsDic.
            var res = db.Products.ToList();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (Products item in res)
            {
                result.Add(item.Id.ToString(), item.ProductName.ToString());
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
            // A missing key gives an empty string; a null key makes ContainsKey throw
            // ArgumentNullException.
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
            // Pieces are matched exactly, so spaces after commas stop a match; found names are
            // joined with commas and the final comma is trimmed.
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

/*
 * Reads the PageUpdateInfo rows whose SeoKeyword matches a kind into a dictionary keyed by module
 * path, and looks names up in such dictionaries, returning "" when a key is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySystem.Models;
namespace MySystem
{
    public class PageUpdateInfoDictionary
    {
        /// <summary>
        /// One context per instance, shared by every getPageUpdateInfoDic call made on it.
        /// </summary>
        private WebCMSEntities db = new WebCMSEntities();
        /// <summary>
        /// 返回页面信息的字典集合
        /// </summary>
        public Dictionary<string, string> getPageUpdateInfoDic(string Kind = "default")
        {
            var PageUpdateInfoList = db.PageUpdateInfo.Where(m => m.SeoKeyword == Kind).OrderBy(m => m.ModulePath).ToList();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (PageUpdateInfo pageupdateinfo in PageUpdateInfoList)
            {
                // Every ".html" is stripped from the key, so a row with ModulePath
                // "news/list.html" and Title "List" maps "news/list" to "Listnews/list". Add
                // throws on a duplicate key, for example paths "a.html" and "a".
                dic.Add(pageupdateinfo.ModulePath.Replace(".html", ""), pageupdateinfo.Title + pageupdateinfo.ModulePath.Replace(".html", ""));
            }
            return dic;
        }
        public string getDictionaryNameByKey(Dictionary<string, string> data, string key)
        {
            if (data.ContainsKey(key))
            {
                return data[key];
            }
            else
                return "";
        }
        public string getDictionaryNameById(Dictionary<int, string> data, int key)
        {
            if (data.ContainsKey(key))
            {
                return data[key];
            }
            else
                return "";
        }
        /// <summary>
        /// 用','分割 数据（用于修改页面）
        /// </summary>
        /// <param name="data"></param>
        /// <param name="keys">列表中的ID，用,分割</param>
        /// <returns></returns>
        public string getDictionaryNamesByKeys(Dictionary<string, string> data, string keys)
        {
            string str = "";
            // Keys are not trimmed, so "a, b" looks up " b". Unknown keys are skipped, so "a,x,b"
            // with a→A and b→B gives "A,B".
            string[] keylist = keys.Split(',');
            foreach (string key in keylist)
            {
                if (data.ContainsKey(key))
                {
                    str += data[key] + ",";
                }
            }
            return str.TrimEnd(',');
        }
    }
}

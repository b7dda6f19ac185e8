/*
 * Serves CMS rows from Redis first and loads them from WebCMSEntities when the cache misses,
 * writing what it loads back to Redis. Each cache key combines a type prefix with Kind, which is
 * also matched against the table's SeoKeyword column, so each Kind has its own cached copy. The
 * list methods read one large first page of the cached list. On a miss they clear the key and
 * store the full query result, even when it is empty, whereas GetPage caches only a row it found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSRedis;
using MySystem.Models;

namespace MySystem
{
    public class MysqlDbconn
    {
        public static readonly MysqlDbconn Instance = new MysqlDbconn();

        public PageUpdateInfo GetPage(string pageName, string Kind = "default")
        {
            // With pageName "index" and Kind "default", the key is "PageUpdateInfo:default:index"
            // and the row searched for has ModulePath "index.html".
            string Redis_key = "PageUpdateInfo:"+Kind+":" + pageName;
            string FileName = pageName + ".html";
            if (RedisDbconn.Instance.Exists(Redis_key))
            {
                PageUpdateInfo val = RedisDbconn.Instance.Get<PageUpdateInfo>(Redis_key);
                if (val != null)
                    return val;
            }
            WebCMSEntities web = new WebCMSEntities();
            // With no match, null is returned and nothing is cached, so the next call queries the
            // database again.
            var data = web.PageUpdateInfo.FirstOrDefault(m => m.ModulePath == FileName&&m.SeoKeyword==Kind);
            if (data != null)
                RedisDbconn.Instance.Set(Redis_key, data); 
            return data;
        }
        public List<PageUpdateInfo> GetPageList(string Kind = "default")
        {
            string Redis_key = "PageUpdateInfo:"+Kind;
            List<PageUpdateInfo> datainfo = new List<PageUpdateInfo>();
            if (RedisDbconn.Instance.Exists(Redis_key))
            {
                // A page size of 10000 caps what a cached read returns, and an empty cached list
                // counts as a miss and triggers a reload.
                datainfo = RedisDbconn.Instance.GetList<PageUpdateInfo>(Redis_key, 1, 10000);
                if (datainfo.Count > 0)
                    return datainfo;
            }
            WebCMSEntities web = new WebCMSEntities();
            datainfo = web.PageUpdateInfo.Where(m=>m.SeoKeyword==Kind).ToList();
            // Clearing first makes the stored list replace any earlier contents instead of adding
            // to them.
            RedisDbconn.Instance.Clear(Redis_key);
            RedisDbconn.Instance.AddList(Redis_key, datainfo.ToArray());
            web.Dispose();
            return datainfo;
        }
        //底部导航栏
        public List<AppBottomNavs> GetAppNavList(string Kind = "default")
        {
            string Redis_key = "AppBottomNavs:" + Kind;
            List<AppBottomNavs> datainfo = new List<AppBottomNavs>();
            if (RedisDbconn.Instance.Exists(Redis_key))
            {
                // Navigation entries are read with a page size of 1000.
                datainfo = RedisDbconn.Instance.GetList<AppBottomNavs>(Redis_key, 1, 1000);
                if (datainfo.Count > 0)
                    return datainfo;
            }
            WebCMSEntities web = new WebCMSEntities();
			// A Kind ending in "test", such as "defaulttest", selects rows with QueryCount 1; any
			// other Kind selects rows with QueryCount 0.
			int test = 0;
			if (Kind.EndsWith("test")){
				test = 1;
			}
            // Rows are ordered by highest Sort first, with ties broken by ascending Id, and the
            // cached list keeps that order.
            datainfo = web.AppBottomNavs.Where(m=>m.SeoKeyword==Kind &&m.QueryCount==test).OrderByDescending(m=>m.Sort).ThenBy(m=>m.Id).ToList();
            RedisDbconn.Instance.Clear(Redis_key);
            RedisDbconn.Instance.AddList(Redis_key, datainfo.ToArray());
            web.Dispose();
            return datainfo;
        }
        //app版本
        public List<AppVersion> GetAppVersionList(string Kind = "default")
        {
            string Redis_key = "AppVersion:" + Kind;
            List<AppVersion> datainfo = new List<AppVersion>();
            if (RedisDbconn.Instance.Exists(Redis_key))
            {
                datainfo = RedisDbconn.Instance.GetList<AppVersion>(Redis_key, 1, 10000);
                if (datainfo.Count > 0)
                    return datainfo;
            }
            WebCMSEntities web = new WebCMSEntities();
            datainfo = web.AppVersion.Where(m => m.SeoKeyword == Kind).ToList();
            RedisDbconn.Instance.Clear(Redis_key);
            RedisDbconn.Instance.AddList(Redis_key, datainfo.ToArray());
            web.Dispose();
            return datainfo;
        }
        public List<FileUpdateInfo> GetFileList(string Kind = "default")
        {
            string Redis_key = "FileUpdateInfo:"+Kind;
            List<FileUpdateInfo> datainfo = new List<FileUpdateInfo>();
            if (RedisDbconn.Instance.Exists(Redis_key))
            {
                // File lists use the largest page size here, 100000, so one read returns up to
                // that many cached entries.
                datainfo = RedisDbconn.Instance.GetList<FileUpdateInfo>(Redis_key, 1, 100000);
                if (datainfo.Count > 0)
                    return datainfo;
            }
            WebCMSEntities web =new WebCMSEntities();
            datainfo = web.FileUpdateInfo.Where(m => m.SeoKeyword == Kind).ToList();
            RedisDbconn.Instance.Clear(Redis_key);
            RedisDbconn.Instance.AddList(Redis_key, datainfo.ToArray());
            web.Dispose();
            return datainfo;
        }
    }
}

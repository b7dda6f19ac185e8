/*
 * Serves the admin pages and the JSON and text endpoints for PageInfo records: listing, adding,
 * editing, status changes, sorting, import and export. Writes go through AdminContentOther against
 * the "PageInfo" table, are recorded with AddSysLog, and are committed with bsdb.SaveChanges.
 * After an add or an edit, the saved row is read back through bsdb and cached in Redis. Status
 * works as a soft state: Delete sets -1, Close sets 0 and Open sets 1. The list and export queries
 * filter with Status>-1, so deleted rows drop out of both.
 */
using Library;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.BsModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 单页
    /// </summary>
    [Route("Admin/[controller]/[action]"), Area("Admin")]
    public class PageInfoController : BaseController
    {
        public PageInfoController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets this request's connection string each time a controller instance is built; it
            // is read from the BsSqlConnStr setting. Other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }

        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(PageInfo data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string ThisCondition = "";
            // Both filters are always appended, even when their values are empty, so ThisCondition
            // is never empty and the if below always runs. With Title "abc" and ColId 3, the
            // result is ', where: {Title:"abc",ColId:"3"}'.
            ThisCondition += "Title:\"" + data.Title + "\",";
            ThisCondition += "ColId:\"" + data.ColId + "\",";
            if (!string.IsNullOrEmpty(ThisCondition))
            {
                // Drops the trailing comma left by the last pair before the pairs are wrapped in
                // the where clause.
                ThisCondition = ThisCondition.TrimEnd(',');
                ThisCondition = ", where: {" + ThisCondition + "}";
            }
            ViewBag.Condition = ThisCondition;
            return View();

        }

        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexData(PageInfo data, int page = 1, int limit = 30)
        {
            // Field names keyed to codes that go straight to AdminContentOther.IndexData. The
            // query sorts by Id descending, and page and limit (default 1 and 30) are passed
            // through unchanged.
            var Condition = new Dictionary<string, string>();
            Condition.Add("Title", "2");
            Condition.Add("ColId", "1");

            // The extra clause Status>-1 hides rows that Delete has marked -1.
            var jsonObj = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("PageInfo", Condition, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            var pageRows = jsonObj["data"] as List<Dictionary<string, object>>;
            foreach (var j in pageRows)
            {

            }
            return Json(jsonObj);
        }

        /// <summary>
        /// 添加页
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Add(PageInfo data)
        {
            var ForDic = new Dictionary<string, object>();
            ForDic.Add("Title", data.Title);
            ForDic.Add("ColId", data.ColId);
            ForDic.Add("Contents", data.Contents);
            ForDic.Add("SeoTitle", data.SeoTitle);
            ForDic.Add("SeoKeyword", data.SeoKeyword);
            ForDic.Add("SeoDescription", data.SeoDescription);

            // AdminContentOther.Add returns the new row's Id, which is then used for both the log
            // entry and the cache key.
            var Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("PageInfo", ForDic, 0, true);
            AddSysLog(Id.ToString(), "PageInfo", "add");
            // Commits before SetRedis, which reads the row back through bsdb to cache it.
            bsdb.SaveChanges();
            this.SetRedis(Id);
            return "success";
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id, or the default 0, yields an empty PageInfo, so the view always gets a
            // non-null model.
            var ThisPageInfo = bsdb.PageInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new PageInfo();
            ViewBag.data = ThisPageInfo;

            return View();
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Edit(PageInfo data)
        {
            var ForDic = new Dictionary<string, object>();
            ForDic.Add("Title", data.Title);
            ForDic.Add("ColId", data.ColId);
            ForDic.Add("Contents", data.Contents);
            ForDic.Add("SeoTitle", data.SeoTitle);
            ForDic.Add("SeoKeyword", data.SeoKeyword);
            ForDic.Add("SeoDescription", data.SeoDescription);

            // Only the six fields listed above are passed to Edit for this row.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("PageInfo", ForDic, data.Id);
            AddSysLog(data.Id.ToString(), "PageInfo", "update");
            bsdb.SaveChanges();
            // Refreshes the cached copy after the commit. A nonpositive Id or a missing row leaves
            // the cache as it was.
            this.SetRedis(data.Id);
            return "success";
        }
        
        /// <summary>
        /// 删除
        /// </summary>
        public string Delete(string Id)
        {
            // Id is a comma-separated list; for example, "3,7" marks rows 3 and 7. Any item that
            // is not an integer, including the empty item in "3,,7", makes int.Parse throw.
            var Ids = Id.Split(',');
            // The log gets the raw list once, before any row is changed.
            AddSysLog(Id, "PageInfo", "del");
            foreach (var item in Ids)
            {
                int DataId = int.Parse(item);
                var thisData = new Dictionary<string, object>();
                // -1 is the removed state that IndexData and ExportExcel filter out with
                // Status>-1.
                thisData.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("PageInfo", thisData, DataId);
            }
            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 开启
        /// </summary>
        public string Open(string Id)
        {
            var Ids = Id.Split(',');
            AddSysLog(Id, "PageInfo", "open");
            foreach (var item in Ids)
            {
                int DataId = int.Parse(item);
                var thisData = new Dictionary<string, object>();
                // Open sets 1 and Close sets 0; both stay visible in the list, unlike the -1 set
                // by Delete.
                thisData.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("PageInfo", thisData, DataId);
            }
            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public string Close(string Id)
        {
            var Ids = Id.Split(',');
            AddSysLog(Id, "PageInfo", "close");
            foreach (var item in Ids)
            {
                int DataId = int.Parse(item);
                var thisData = new Dictionary<string, object>();
                thisData.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("PageInfo", thisData, DataId);
            }
            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Passes the new sort value and the row Id to AdminContentOther.Sort. Unlike the other
            // writes here, no bsdb.SaveChanges follows.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("PageInfo", Sort, Id);
            AddSysLog(Id.ToString(), "PageInfo", "sort");
            return "success";
        }

        /// <summary>
        /// 导入
        /// </summary>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before LitJson parses it into a
            // JsonData array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            //将json字符串转换成jsondata对象  
            JsonData data = JsonMapper.ToObject(ExcelData);
            // Starts at 1, so element 0 is skipped, and input with fewer than two elements adds
            // nothing. Each new row gets only its create and update dates, and SaveChanges runs
            // once per row inside the loop.
            for (int i = 1; i < data.Count; i++)
            {
                JsonData ss = data[i];
                bsdb.PageInfo.Add(
                    new PageInfo()
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                    }
                );
                bsdb.SaveChanges();
            }

            // Logged once with Id "0" rather than once per imported row.
            AddSysLog("0", "PageInfo", "Import");
            return "success";
        }

        /// <summary>
        /// 导出
        /// </summary>
        public JsonResult ExportExcel(PageInfo data)
        {
            var Condition = new Dictionary<string, string>();
            Condition.Add("Title", "2");
            Condition.Add("ColId", "1");
            // Up to 20000 rows in one page; like IndexData, Status>-1 leaves rows marked removed
            // out.
            var jsonObj = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("PageInfo", Condition, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            var pageRows = jsonObj["data"] as List<Dictionary<string, object>>;
            foreach (var j in pageRows)
            {
            }
            var forJson = new Dictionary<string, object>();
            forJson.Add("Status", "1");
            // The file name embeds the current local time in yyyy-MM-ddTHH:mm:ss form.
            forJson.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            forJson.Add("Obj", pageRows);
            var forField = new Dictionary<string, object>();
            // Fields is sent as an empty object.
            forJson.Add("Fields", forField);
            AddSysLog("0", "PageInfo", "ExportExcel");
            return Json(forJson);

        }

        /// <summary>
        /// 写入缓存
        /// </summary>
        /// <param name="Id"></param>
        private void SetRedis(int Id)
        {
            // An Id of 0 or less skips the lookup and the cache write.
            if (Id > 0)
            {
                
                var data = bsdb.PageInfo.Where(m => m.Id == Id).FirstOrDefault();
                if (data != null)
                {

                    // The key is "PageInfo:" followed by the Id, for example PageInfo:12, and the
                    // value is the whole entity.
                    RedisDbconn.Instance.Set("PageInfo:" + Id.ToString(), data);
                }
            }
        }
    }
}

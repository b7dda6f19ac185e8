/*
 * Serves the admin pages for ProfitObjectsRule records. Listing and export call
 * AdminContentOther.IndexData with the same searchable fields and a filter that hides rows with
 * Status -1. Add and Edit copy posted fields into a column dictionary for AdminContentOther.
 * Delete, Open and Close set Status to -1, 1 or 0 for each id in a comma-separated list. Write
 * actions record the action with AddSysLog and then call db.SaveChanges.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using MySystem.Models;
using LitJson;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Library;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitObjectsRuleController : BaseController
    {
        public ProfitObjectsRuleController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Runs on every construction, so the connection string is set from the SqlConnStr app
            // setting before any action executes.
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        #region Index页面
        /// <summary>
        /// Only renders the page shell; its rows are loaded separately through IndexData.
        /// </summary>
        public IActionResult Index(ProfitObjectsRule data, string right, string ObjectId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        #endregion
        #region Index页面数据
        public JsonResult IndexData(ProfitObjectsRule data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> Searchs = new Dictionary<string, string>();
            // The keys name the request fields IndexData may search on, the same three that
            // ExportExcel uses.
            Searchs.Add("ObjectId", "1");
            Searchs.Add("Name", "1");
            Searchs.Add("Code", "1");
            // The fragment starts with " and" so it can be appended to another condition;
            // Status>-1 hides rows that Delete has marked -1.
            string whereString = " and Status>-1";
            // Sorted by newest Id first; with the defaults, page 2 and limit 30 ask for the second
            // block of 30 rows.
            Dictionary<string, object> re = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectsRule", Searchs, "Id desc", "0", page, limit, whereString, "*", true);
            // The "data" entry must be a List<Dictionary<string, object>>, because the cast yields
            // null otherwise and the loop below would throw.
            List<Dictionary<string, object>> lists = re["data"] as List<Dictionary<string, object>>;
            foreach (var item in lists)
            {

            }
            return Json(re);
        }
        #endregion
        #region Add页面
        public IActionResult Add(string right, string ObjectId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;
            return View();
        }
        #endregion
        #region Add详细逻辑
        [HttpPost]
        public string Add(ProfitObjectsRule data)
        {
            // Only these eight columns are written, so Status and sort order are left for
            // AdminContentOther or the table to set.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("ObjectId", data.ObjectId);
            dic.Add("Name", data.Name);
            dic.Add("StartDate", data.StartDate);
            dic.Add("EndDate", data.EndDate);
            dic.Add("Code", data.Code);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            int RetID = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProfitObjectsRule", dic, 0, true);
            AddSysLog(data.Id.ToString(), "ProfitObjectsRule", "add");
            // Commits whatever the db context is tracking, such as changes made by AddSysLog.
            db.SaveChanges();
            return "success";
        }
        #endregion
        #region Edit页面
        public IActionResult Edit(string right, string ObjectId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;
            // An unknown or missing Id falls back to an empty entity, so the view always receives
            // a non-null model.
            ProfitObjectsRule data = db.ProfitObjectsRule.Where(m => m.Id == Id).FirstOrDefault() ?? new ProfitObjectsRule();
            ViewBag.data = data;
            return View();
        }
        #endregion
        #region Edit详细逻辑
        [HttpPost]
        public string Edit(ProfitObjectsRule data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("ObjectId", data.ObjectId);
            dic.Add("Name", data.Name);
            dic.Add("StartDate", data.StartDate);
            dic.Add("EndDate", data.EndDate);
            dic.Add("Code", data.Code);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            // Overwrites the same eight columns on the row whose key is data.Id.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsRule", dic, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitObjectsRule", "update");
            db.SaveChanges();
            return "success";
        }
        #endregion
        #region 删除
        /// <summary>
        /// Deletion is soft: Status -1 takes rows out of the list and the export. For example,
        /// "3,7" updates two rows, while an empty or non-numeric piece such as a trailing comma
        /// makes int.Parse throw partway through the loop.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(',');
            // Logged once with the raw id list, before any row is changed.
            AddSysLog(Id, "ProfitObjectsRule", "del");
            foreach (string ids in Ids)
            {
                int n_Id = int.Parse(ids);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsRule", dic, n_Id);
            }

            db.SaveChanges();
            return "success";
        }
        #endregion
        #region 开启
        /// <summary>
        /// Same id handling as Delete, but sets Status to 1.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectsRule", "open");
            foreach (string ids in Ids)
            {
                int n_Id = int.Parse(ids);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsRule", dic, n_Id);
            }

            db.SaveChanges();
            return "success";
        }
        #endregion
        #region 关闭
        /// <summary>
        /// Status 0 still passes the Status&gt;-1 filter, so closed rows stay visible in the list.
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectsRule", "close");
            foreach (string ids in Ids)
            {
                int n_Id = int.Parse(ids);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsRule", dic, n_Id);
            }

            db.SaveChanges();
            return "success";
        }
        #endregion
        #region 排序
        /// <summary>
        /// Hands the new sort value for one row to AdminContentOther and makes no db.SaveChanges
        /// call.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProfitObjectsRule", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitObjectsRule", "sort");
            return "success";
        }
        #endregion
        #region 导入
        public string Import(string ExcelData)
        {
            // The client sends the rows URL-encoded, so they are decoded before they are parsed as
            // a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jsonData = JsonMapper.ToObject(ExcelData);

            // Starting at index 1 skips the first element, a header row. An array of 4 elements
            // creates 3 records, and each is saved on its own.
            for (int i = 1; i < jsonData.Count; i = i + 1)
            {
                JsonData item = jsonData[i];
                ProfitObjectsRule Pro = new ProfitObjectsRule();
                Pro.CreateDate = DateTime.Now;
                Pro.UpdateDate = DateTime.Now;
                db.ProfitObjectsRule.Add(Pro);
                db.SaveChanges();
            }
            AddSysLog("0", "ProfitObjectsRule", "Import");
            return "success";
        }
        #endregion
        #region Excel导出
        public JsonResult ExportExcel(ProfitObjectsRule data)
        {
            Dictionary<string, string> Searchs = new Dictionary<string, string>();
            Searchs.Add("ObjectId", "1");
            Searchs.Add("Name", "1");
            Searchs.Add("Code", "1");
            string whereString = " and Status>-1";
            // Export reads page 1 with a limit of 20000 rows, so the limit sets how many rows the
            // file can hold.
            Dictionary<string, object> re = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectsRule", Searchs, "Id desc", "0", 1, 20000, whereString, "", false);
            List<Dictionary<string, object>> lists = re["data"] as List<Dictionary<string, object>>;
            foreach (var item in lists)
            {

            }
            Dictionary<string, Object> dic = new Dictionary<string, Object>();
            dic.Add("Status", "1");
            // The timestamp format yyyy-MM-ddTHH:mm:ss gives each download a distinct file name.
            dic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic.Add("Obj", lists);
            Dictionary<string, Object> dic2 = new Dictionary<string, Object>();
            // Fields is added to dic as an empty dictionary, and Status is the string "1", not a
            // number.
            dic.Add("Fields", dic2);
            AddSysLog("0", "ProfitObjectsRule", "ExportExcel");
            return Json(dic);
        }
        #endregion

    }
}

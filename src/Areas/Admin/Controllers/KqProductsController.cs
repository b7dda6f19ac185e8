/*
 * Admin MVC controller for KqProducts rows covering listing, add and edit forms, status changes,
 * sorting, spreadsheet import and export. Most writes go through AdminContentOther against
 * PublicFunction.MainTables, are logged with AddSysLog, and are followed by SetRedis, which
 * reloads the "KqProductList" Redis list from db. Status is the shared flag: Delete sets -1, Close
 * 0 and Open 1, and both IndexData and the cache leave out -1 rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Library;
using MySystem.Models;
namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class KqProductsController : BaseController
    {
        public KqProductsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Points this request's OtherMySqlConn at the configured connection string on every
            // request before any action runs; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }


        /// <summary>
        /// The Name clause is always appended, so WhereStr is never empty and the view always gets
        /// a condition, e.g. Name "abc" gives `, where: {Name:"abc"}` and a null Name gives
        /// `Name:""`.
        /// </summary>
        public IActionResult Index(KqProducts data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string WhereStr = "";
            {
                WhereStr += "Name:\"" + data.Name + "\",";
            }
            if (!string.IsNullOrEmpty(WhereStr))
            {
                // Drops the trailing comma left by the last appended clause before wrapping it in
                // braces.
                WhereStr = WhereStr.TrimEnd(',');
                WhereStr = ", where: {" + WhereStr + "}";
            }
            ViewBag.Condition = WhereStr;
            return View();
        }
        public JsonResult IndexData(KqProducts data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> search = new Dictionary<string, string>();
            search.Add("Name", "2");
            // The extra filter " and Status>-1" hides rows soft-deleted by Delete, and results
            // come newest Id first, paged by page and limit.
            var json = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("KqProducts", search, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            List<Dictionary<string, object>> list = json["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> dic in list)
            {
            }
            return Json(json);
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(KqProducts data)
        {
            Dictionary<string, object> pars = new Dictionary<string, object>();
            // Only these four columns are written; any other posted property is ignored.
            pars.Add("Name", data.Name);
            pars.Add("SeoTitle", data.SeoTitle);
            pars.Add("SeoKeyword", data.SeoKeyword);
            pars.Add("SeoDescription", data.SeoDescription);
            int insertId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("KqProducts", pars, 0, true);
            AddSysLog(data.Id.ToString(), "KqProducts", "add");
            db.SaveChanges();
            // The cache is rebuilt after the write and SaveChanges so the reloaded list includes
            // the new row.
            SetRedis();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id yields a blank KqProducts, so the view always gets a non-null model.
            var data = db.KqProducts.Where(m => m.Id == Id).FirstOrDefault() ?? new KqProducts();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(KqProducts data)
        {
            Dictionary<string, object> pars = new Dictionary<string, object>();
            pars.Add("Name", data.Name);
            pars.Add("SeoTitle", data.SeoTitle);
            pars.Add("SeoKeyword", data.SeoKeyword);
            pars.Add("SeoDescription", data.SeoDescription);
            // Updates the same four columns as Add on the row matching data.Id.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProducts", pars, data.Id);
            AddSysLog(data.Id.ToString(), "KqProducts", "update");
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        public string Delete(string Id)
        {
            // Id is a comma-separated list, e.g. "3,7" edits rows 3 and 7; an empty or non-numeric
            // segment such as the one after "3," makes int.Parse throw, after the log entry was
            // already written.
            string[] ArrIds = Id.Split(',');
            AddSysLog(Id, "KqProducts", "del");
            foreach (string item in ArrIds)
            {
                int ItemId = int.Parse(item);
                Dictionary<string, object> pars = new Dictionary<string, object>();
                // Soft delete: the row stays in the table but Status -1 drops it from IndexData
                // and the cache.
                pars.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProducts", pars, ItemId);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        public string Open(string Id)
        {
            string[] ArrIds = Id.Split(',');
            AddSysLog(Id, "KqProducts", "open");
            foreach (string item in ArrIds)
            {
                int ItemId = int.Parse(item);
                Dictionary<string, object> pars = new Dictionary<string, object>();
                // Status 1 enables the row; it stays in the cache either way since only -1 is
                // excluded, and the cache is rebuilt below so it carries the new Status.
                pars.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProducts", pars, ItemId);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        public string Close(string Id)
        {
            string[] ArrIds = Id.Split(',');
            AddSysLog(Id, "KqProducts", "close");
            foreach (string item in ArrIds)
            {
                int ItemId = int.Parse(item);
                Dictionary<string, object> pars = new Dictionary<string, object>();
                // Status 0 keeps the row in the cache and in IndexData, since only -1 is excluded.
                pars.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProducts", pars, ItemId);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            // The new Sort value feeds SetRedis, which orders by Sort descending, so higher
            // numbers come first.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("KqProducts", Sort, Id);
            AddSysLog(Id.ToString(), "KqProducts", "sort");
            SetRedis();
            return "success";
        }
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before parsing it as a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so the first array element is never turned into a row.
            for (int i = 1; i < jd.Count; i++)
            {
                LitJson.JsonData item = jd[i];
                // Each row gets only its creation and update times, and SaveChanges runs once per
                // element.
                db.KqProducts.Add(new KqProducts
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "KqProducts", "Import");
            return "success";
        }
        public JsonResult ExportExcel(KqProducts data)
        {
            Dictionary<string, string> search = new Dictionary<string, string>();
            search.Add("Name", "2");
            // Unlike IndexData, the extra condition is empty, so soft-deleted rows are exported
            // too, capped at 20000 rows from page 1.
            var json = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("KqProducts", search, "Id desc", "0", 1, 20000, "", "", false);
            List<Dictionary<string, object>> list = json["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> dic in list)
            {
            }
            Dictionary<string, object> dic1 = new Dictionary<string, object>();
            dic1.Add("Status", "1");
            // The file name carries the current time in yyyy-MM-ddTHH:mm:ss form so repeated
            // exports get distinct names.
            dic1.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic1.Add("Obj", list);
            Dictionary<string, object> fields = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary alongside the rows in Obj.
            dic1.Add("Fields", fields);
            AddSysLog("0", "KqProducts", "ExportExcel");
            return Json(dic1);
        }
        //更新Redis
        private void SetRedis()
        {
            // Ordered by Sort then Id, both descending, e.g. Sort 5 Id 2 comes before Sort 3 Id 9,
            // and equal Sort values put the higher Id first.
            var data = db.KqProducts.Where(m => m.Status > -1).OrderByDescending(m => m.Sort).ThenByDescending(m => m.Id).ToList();
            // Clearing first makes AddList replace the list instead of appending to the old
            // entries.
            RedisDbconn.Instance.Clear("KqProductList");
            RedisDbconn.Instance.AddList("KqProductList", data.ToArray());
        }
    }
}

/*
 * Admin-area MVC controller that lists, creates, edits, deletes, enables, disables, reorders,
 * imports and exports UserLevelSet rows. Most writes go through Library.AdminContentOther with the
 * table name "UserLevelSet", are recorded with AddSysLog, and end with SetRedis, which rebuilds
 * the "UserLevelSet" Redis list from the current rows. Add and Edit also cache the saved row on
 * its own under "UserLevelSet:{Id}". Page actions put RightInfo and the right parameter in ViewBag
 * for their views, while the write actions return the plain string "success".
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserLevelSetController : BaseController
    {
        public UserLevelSetController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // This request's connection string is set on every controller construction; it is not
            // shared with other requests.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        #region Index
        public IActionResult Index(UserLevelSet data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var where = "";
            where += "Name:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.Name) + "\",";
            if (!string.IsNullOrEmpty(where))
            {
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
            ViewBag.Condition = where;
            return View();
        }
        public JsonResult IndexData(UserLevelSet data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> strwhere = new Dictionary<string, string> { };
            // The "2" is passed through unchanged to AdminContentOther.IndexData together with the
            // field name.
            strwhere.Add("Name", "2");
            // Returns one page of rows, newest Id first. page and limit default to 1 and 30 when
            // the request leaves them out.
            Dictionary<string, object> rsdata = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserLevelSet", strwhere, "Id desc", "False", page, limit);
            return Json(rsdata);
        }
        #endregion
        #region Add
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(UserLevelSet data)
        {
            // Each key must match a UserLevelSet column name, because AdminContentOther receives
            // only the table name and this map.
            Dictionary<string, object> rowobj = new Dictionary<string, object>();
            rowobj.Add("Name", data.Name);
            rowobj.Add("Details", data.Details);
            rowobj.Add("UpLevelDays", data.UpLevelDays);
            rowobj.Add("UpLevelIntegral", data.UpLevelIntegral);
            rowobj.Add("UpLevelGrowth", data.UpLevelGrowth);
            rowobj.Add("SeoTitle", data.SeoTitle);
            rowobj.Add("SeoKeyword", data.SeoKeyword);
            rowobj.Add("SeoDescription", data.SeoDescription);
            // The Id returned here is used both for the log entry and to look up the row again for
            // the cache.
            int Id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserLevelSet", rowobj, 0, true);
            AddSysLog(Id.ToString(), "UserLevelSet", "add");
            db.SaveChanges();
            // Reads back the saved row so the per-item cache holds the stored values rather than
            // the posted ones. If no row comes back, the single-item key is not written, but the
            // list is still rebuilt.
            var model = db.UserLevelSet.FirstOrDefault(m => m.Id == Id);
            if (model != null)
            {
                RedisDbconn.Instance.Set("UserLevelSet:" + Id.ToString(), model);
            }
            SetRedis();
            return "success";
        }
        #endregion
        #region Edit
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var model = db.UserLevelSet.FirstOrDefault(m => m.Id == Id);
            if (model == null)
            {
                // An unknown or zero Id gives the view an empty object instead of null, so the
                // same form serves as a blank editor.
                model = new UserLevelSet();
            }
            ViewBag.data = model;
            return View();
        }
        [HttpPost]
        public string Edit(UserLevelSet data)
        {
            Dictionary<string, object> rowobj = new Dictionary<string, object>();
            rowobj.Add("Name", data.Name);
            rowobj.Add("Details", data.Details);
            rowobj.Add("UpLevelDays", data.UpLevelDays);
            rowobj.Add("UpLevelIntegral", data.UpLevelIntegral);
            rowobj.Add("UpLevelGrowth", data.UpLevelGrowth);
            rowobj.Add("SeoTitle", data.SeoTitle);
            rowobj.Add("SeoKeyword", data.SeoKeyword);
            rowobj.Add("SeoDescription", data.SeoDescription);
            // Updates only the listed columns of the row whose key is data.Id. Status and Sort are
            // left out and keep their values.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserLevelSet", rowobj, data.Id);
            AddSysLog(data.Id.ToString(), "UserLevelSet", "update");
            db.SaveChanges();
            var model = db.UserLevelSet.FirstOrDefault(m => m.Id == data.Id);
            if (model != null)
            {
                RedisDbconn.Instance.Set("UserLevelSet:" + data.Id.ToString(), model);
            }
            SetRedis();
            return "success";
        }
        #endregion
        #region Delete
        public string Delete(string Id)
        {
            // Id is a comma-separated list, e.g. "3,7" deletes 3 and then 7. An empty or
            // non-numeric entry makes int.Parse throw, which stops the loop and skips SetRedis.
            var Arrid = Id.Split(',');
            // The log entry stores the raw list once, before any row is processed.
            AddSysLog(Id, "UserLevelSet", "del");
            foreach (var strid in Arrid)
            {
                int tmpid = int.Parse(strid);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("UserLevelSet", tmpid);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        #endregion
        #region Open
        public string Open(string Id)
        {
            var Arrid = Id.Split(',');
            AddSysLog(Id, "UserLevelSet", "open");
            foreach (var strid in Arrid)
            {
                int tmpid = int.Parse(strid);
                Dictionary<string, object> rowobj = new Dictionary<string, object>();
                // Status 1 marks a row as open. Close writes 0 instead, and SetRedis keeps both
                // values because it only filters out Status of -1 or lower.
                rowobj.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserLevelSet", rowobj, tmpid);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        #endregion
        #region Close
        public string Close(string Id)
        {
            var Arrid = Id.Split(',');
            AddSysLog(Id, "UserLevelSet", "close");
            foreach (var strid in Arrid)
            {
                int tmpid = int.Parse(strid);
                Dictionary<string, object> rowobj = new Dictionary<string, object>();
                rowobj.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserLevelSet", rowobj, tmpid);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        #endregion
        #region Sort
        public string Sort(int Id, int Sort)
        {
            // Writes the new Sort value for one row. The rebuilt list is ordered by Sort, highest
            // first, so this changes the row's place in the cache.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserLevelSet", Sort, Id);
            AddSysLog(Id.ToString(), "UserLevelSet", "sort");
            SetRedis();
            return "success";
        }
        #endregion
        #region Import
        public string Import(string ExcelData)
        {
            // The spreadsheet arrives URL-encoded, so it is decoded before LitJson parses it as an
            // array of row objects.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(ExcelData);
            // Starts at 1, so the first element of the array is never imported.
            for (int i = 1; i < data.Count; i++)
            {
                LitJson.JsonData jsonData = data[i];
                // Reads the column under the same label that ExportExcel gives UpLevelGrowth in
                // its Fields map. A missing or non-integer cell throws here.
                int UpLevelGrowth = int.Parse(jsonData["升级需要成长值"].ToString());
                db.UserLevelSet.Add(new UserLevelSet { CreateDate = DateTime.Now, UpdateDate = DateTime.Now, UpLevelGrowth = UpLevelGrowth });
                // Saving once per row means rows before a failing one have already gone through
                // SaveChanges when the exception is raised.
                db.SaveChanges();
            }
            AddSysLog("0", "UserLevelSet", "Import");
            return "success";
        }
        #endregion
        #region ExportExcel
        public JsonResult ExportExcel(UserLevelSet data)
        {
            Dictionary<string, string> strwhere = new Dictionary<string, string> { };
            strwhere.Add("Name", "2");
            // Asks for the first page with up to 20000 rows, so the export is capped at that
            // count.
            Dictionary<string, object> rsdata = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserLevelSet", strwhere, "Id desc", "False", 1, 20000, "", "UpLevelGrowth", false);
            // The "as" cast yields null if the "data" entry is not a List of dictionaries.
            var datalist = rsdata["data"] as List<Dictionary<string, object>>;
            Dictionary<string, object> rowobj = new Dictionary<string, object>();
            rowobj.Add("Status", "1");
            rowobj.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            rowobj.Add("Obj", datalist);
            Dictionary<string, object> field = new Dictionary<string, object>();
            // Maps each exported field to its column heading. Only UpLevelGrowth is exported.
            field.Add("UpLevelGrowth", "升级需要成长值");
            rowobj.Add("Fields", field);
            // 添加日志
            AddSysLog("0", "UserLevelSet", "ExportExcel");
            return Json(rowobj);
        }
        #endregion
        #region 刷新缓存
        private void SetRedis()
        {
            // Clears the key first so AddList does not add to the previous contents.
            RedisDbconn.Instance.Clear("UserLevelSet");
            // Orders by Sort and then by Id, highest first. For example, rows (Id 1, Sort 5), (Id
            // 2, Sort 5) and (Id 3, Sort 9) are stored in the order 3, 2, 1.
            List<UserLevelSet> modellist = db.UserLevelSet.Where(m => m.Status > -1).OrderByDescending(m => m.Sort).ThenByDescending(m => m.Id).ToList();
            RedisDbconn.Instance.AddList("UserLevelSet", modellist.ToArray());
        }
        #endregion
    }
}

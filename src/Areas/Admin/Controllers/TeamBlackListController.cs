/*
 * Serves the admin pages for the TeamBlackList table: listing, add, edit, soft delete, status
 * switches, sort, import and Excel export. Listing and export build the same SQL filter text from
 * the query fields and fetch rows through AdminContentOther.IndexData. Each returned row then has
 * UserId and TopUserId swapped for those users' MakerCode and RealName from db.Users, and has
 * BlackStatus relabelled. Writes go through AdminContentOther Add/Edit/Sort with a column-name
 * dictionary, except Import, which adds entities through db directly. The constructor sets
 * OtherMySqlConn.connstr from the SqlConnStr app setting before any action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Session;
using System.Data;
using Library;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Attribute routing maps each action to Admin/TeamBlackList/{action}, for example
    /// Admin/TeamBlackList/IndexData for the grid data.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class TeamBlackListController : BaseController
    {
        
        /// <summary>
        /// Each construction sets the OtherMySqlConn connection string for the current request
        /// only; other requests are not affected.
        /// </summary>
        public TeamBlackListController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger,setting)
        {
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// Renders only the page shell and passes the permission info and right code to the view;
        /// the grid rows come from IndexData.
        /// </summary>
        public IActionResult Index(TeamBlackList data, string right)
        {
            ViewBag.RightInfo = this.RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON; page and limit default to 1 and 30 when the query
        /// string omits them.
        /// </summary>
        public JsonResult IndexData(TeamBlackList data, string UserIdMakerCode, string UserIdRealName, string TopUserIdMakerCode, string TopUserIdRealName, string BlackStatusSelect, int page = 1, int limit = 30)
        {
            // Passes the two date column names to IndexData with the value "3" each.
            Dictionary<string, string> map = new Dictionary<string, string>();
            map.Add("CreateDate", "3");
            map.Add("EffectStartDate", "3");
            // Every filter starts from Status>-1, so rows soft-deleted by Delete (Status -1) never
            // show; each non-empty field appends one more AND clause.
            string Where = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // User-typed text is embedded inside single quotes after SqlString escaping, so a
                // name such as O'Neil is sent as O''Neil.
                Where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlString(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                Where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlString(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdMakerCode))
            {
                Where += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlString(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName))
            {
                Where += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlString(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(BlackStatusSelect))
            {
                // BlackStatusSelect goes through function.CheckInt and is appended without quotes.
                Where += " and BlackStatus=" + function.CheckInt(BlackStatusSelect);
            }
            AdminContentOther admin = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // The result dictionary is expected to hold the row list under the "data" key; the
            // loop below edits those rows in place, so the JSON returned further down carries the
            // changes.
            Dictionary<string, object> result = admin.IndexData("TeamBlackList", map, "Id desc", "0", page, limit, Where, "*", true);
            List<Dictionary<string, object>> rs = result["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in rs)
            {
                // Each row costs two separate db.Users queries, so a page of 30 rows makes up to
                // 60 lookups.
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                // A missing user falls back to a new Users object, so the row still gets its two
                // keys, holding that object's MakerCode and RealName values.
                Users mUsers = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = mUsers.MakerCode;
                item["UserIdRealName"] = mUsers.RealName;
                // The raw id is removed once resolved, so the client sees only maker code and
                // name.
                item.Remove("UserId");
                int TopUserId = int.Parse(function.CheckInt(item["TopUserId"].ToString()));
                Users mTopUsers = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                item["TopUserIdMakerCode"] = mTopUsers.MakerCode;
                item["TopUserIdRealName"] = mTopUsers.RealName;
                item.Remove("TopUserId");
                // int.Parse throws if BlackStatus is null or not numeric; 1 and 0 get text labels,
                // and any other number keeps its original value.
                int CoinId = int.Parse(item["BlackStatus"].ToString());
                if (CoinId == 1) item["BlackStatus"] = "有效";
                if (CoinId == 0) item["BlackStatus"] = "无效";
            }

            return Json(result);
        }
        /// <summary>
        /// GET form for a new entry; the POST overload below receives the submitted model.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = this.RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(TeamBlackList data)
        {
            // Only these eleven columns are written; keys must match TeamBlackList column names,
            // since AdminContentOther addresses columns by these strings.
            Dictionary<string, object> Main = new Dictionary<string, object>();
            Main.Add("SeoTitle", data.SeoTitle);
            Main.Add("SeoKeyword", data.SeoKeyword);
            Main.Add("SeoDescription", data.SeoDescription);
            Main.Add("UserId", data.UserId);
            Main.Add("TopUserId", data.TopUserId);
            Main.Add("BlackStatus", data.BlackStatus);
            Main.Add("EffectStartDate", data.EffectStartDate);
            Main.Add("EffectEndDate", data.EffectEndDate);
            Main.Add("Remark", data.Remark);
            Main.Add("ManagerName", data.ManagerName);
            Main.Add("ManagerNo", data.ManagerNo);
            AdminContentOther admin = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // The returned id is not used, and the log records data.Id from the posted model.
            int lastId = admin.Add("TeamBlackList", Main, 0, true);
            // The log entry is written before db.SaveChanges, so that call also persists anything
            // AddSysLog stages on db.
            AddSysLog(data.Id.ToString(), "TeamBlackList", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id defaults to 0; when no row matches, an empty TeamBlackList is passed so the form
        /// renders blank.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = this.RightInfo;
            ViewBag.right = right;
            TeamBlackList info = db.TeamBlackList.Where(m => m.Id == Id).FirstOrDefault() ?? new TeamBlackList();
            ViewBag.data = info;
            return View();
        }
        [HttpPost]
        public string Edit(TeamBlackList data)
        {
            // Builds the same eleven-column set as Add, so every one of these columns is
            // overwritten with the posted values, blanks included.
            Dictionary<string, object> Main = new Dictionary<string, object>();
            Main.Add("SeoTitle", data.SeoTitle);
            Main.Add("SeoKeyword", data.SeoKeyword);
            Main.Add("SeoDescription", data.SeoDescription);
            Main.Add("UserId", data.UserId);
            Main.Add("TopUserId", data.TopUserId);
            Main.Add("BlackStatus", data.BlackStatus);
            Main.Add("EffectStartDate", data.EffectStartDate);
            Main.Add("EffectEndDate", data.EffectEndDate);
            Main.Add("Remark", data.Remark);
            Main.Add("ManagerName", data.ManagerName);
            Main.Add("ManagerNo", data.ManagerNo);
            AdminContentOther admin = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Edit updates the posted fields of the row matching data.Id.
            admin.Edit("TeamBlackList", Main, data.Id);
            
            AddSysLog(data.Id.ToString(), "TeamBlackList", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list, e.g. "3,7" marks rows 3 and 7 with Status -1, which hides
        /// them from IndexData and ExportExcel.
        /// </summary>
        public string Delete(string Id)
        {

            string[] arr = Id.Split(',');
            // The log is written before parsing, so it records the whole list even if a later
            // piece fails int.Parse and stops the loop part way.
            AddSysLog(Id, "TeamBlackList", "del");
            foreach (string s in arr)
            {
                // An empty piece, such as the one from a trailing comma in "3,", makes int.Parse
                // throw.
                int item = int.Parse(s);
                Dictionary<string, object> Main = new Dictionary<string, object>();
                Main.Add("Status", -1);
                AdminContentOther admin = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                admin.Edit("TeamBlackList", Main, item);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 1 for each id in the comma-separated list, in the same way as Delete.
        /// </summary>
        public string Open(string Id)
        {

            string[] arr = Id.Split(',');
            AddSysLog(Id, "TeamBlackList", "open");
            foreach (string s in arr)
            {
                int item = int.Parse(s);
                Dictionary<string, object> Main = new Dictionary<string, object>();
                Main.Add("Status", 1);
                AdminContentOther admin = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                admin.Edit("TeamBlackList", Main, item);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 0 for each id in the list; such rows still pass the Status&gt;-1 filter
        /// and stay listed.
        /// </summary>
        public string Close(string Id)
        {

            string[] arr = Id.Split(',');
            AddSysLog(Id, "TeamBlackList", "close");
            foreach (string s in arr)
            {
                int item = int.Parse(s);
                Dictionary<string, object> Main = new Dictionary<string, object>();
                Main.Add("Status", 0);
                AdminContentOther admin = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                admin.Edit("TeamBlackList", Main, item);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Stores the Sort value through AdminContentOther for a single row; unlike the other
        /// writes it does not call db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            AdminContentOther admin = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            admin.Sort("TeamBlackList", Sort, Id);

            AddSysLog(Id.ToString(), "TeamBlackList", "sort");
            return "success";
        }

        /// <summary>
        /// ExcelData arrives URL-encoded and must decode to a JSON array that LitJson can parse.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so the first array entry is skipped; an array of 5 entries yields
            // 4 records.
            for (int i = 1; i < jd.Count; i++)
            {
                LitJson.JsonData arr = jd[i];

                // Each new entity sets only CreateDate and UpdateDate.
                db.TeamBlackList.Add(new TeamBlackList()
                {
                    CreateDate = DateTime.Now, UpdateDate = DateTime.Now
                });


                // Saving inside the loop commits each row on its own, so a failure part way leaves
                // the earlier rows stored.
                db.SaveChanges();
            }
            AddSysLog("0", "TeamBlackList", "Import");
            return "success";
        }

        /// <summary>
        /// Uses the same filters as IndexData but returns a file description for the client instead
        /// of a grid page.
        /// </summary>
        public JsonResult ExportExcel(TeamBlackList data, string UserIdMakerCode, string UserIdRealName, string TopUserIdMakerCode, string TopUserIdRealName, string BlackStatusSelect)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            map.Add("CreateDate", "3");
            map.Add("EffectStartDate", "3");
            string Where = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                Where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlString(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                Where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlString(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdMakerCode))
            {
                Where += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlString(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName))
            {
                Where += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlString(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(BlackStatusSelect))
            {
                Where += " and BlackStatus=" + function.CheckInt(BlackStatusSelect);
            }
            AdminContentOther admin = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Requests page 1 with a limit of 20000 and only the listed columns, so the export
            // holds at most 20000 rows.
            Dictionary<string, object> result = admin.IndexData("TeamBlackList", map, "Id desc", "0", 1, 20000, Where, "UserId,EffectStartDate,EffectEndDate,TopUserId,BlackStatus", false);
            List<Dictionary<string, object>> rs = result["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in rs)
            {
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                Users mUsers = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = mUsers.MakerCode;
                item["UserIdRealName"] = mUsers.RealName;
                item.Remove("UserId");
                int TopUserId = int.Parse(function.CheckInt(item["TopUserId"].ToString()));
                Users mTopUsers = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                item["TopUserIdMakerCode"] = mTopUsers.MakerCode;
                item["TopUserIdRealName"] = mTopUsers.RealName;
                item.Remove("TopUserId");
                int CoinId = int.Parse(item["BlackStatus"].ToString());
                if (CoinId == 1) item["BlackStatus"] = "有效";
                if (CoinId == 0) item["BlackStatus"] = "无效";
            }
            // Status "1" with Info as the file name, built from the current time in
            // yyyy-MM-ddTHH:mm:ss format, and Obj as the row list.
            Dictionary<string, object> export = new Dictionary<string, object>();
            export.Add("Status", "1");
            export.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            export.Add("Obj", rs);
            // Maps row keys to the Chinese column headers; the key order here sets the column
            // order of the sheet.
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("UserIdMakerCode", "创客编号");
            fields.Add("UserIdRealName", "创客姓名");
            fields.Add("TopUserIdMakerCode", "顶级创客编号");
            fields.Add("TopUserIdRealName", "顶级创客姓名");
            fields.Add("EffectStartDate", "生效时间");
            fields.Add("EffectEndDate", "失效时间");
            fields.Add("BlackStatus", "状态");
            fields.Add("CreateDate", "创建时间");
            export.Add("Fields", fields);
            AddSysLog("0", "TeamBlackList", "ExportExcel");
            return Json(export);
        }

        /// <summary>
        /// Doubles each backslash first and then each single quote, e.g. a\b'c becomes a\\b''c; the
        /// order matters because escaping quotes first would add no backslashes for the second step
        /// to double.
        /// </summary>
        private static string SqlString(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}

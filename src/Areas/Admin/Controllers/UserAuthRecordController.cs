/*
 * Serves the admin pages and JSON endpoints for UserAuthRecord rows: it lists, exports, creates,
 * updates, reorders and imports them, and changes their status. Listing and export both query
 * through AdminContentOther.IndexData with a column-to-code map and a "Status>-1" filter, then
 * replace each row's UserId with the result of RelationClass.GetUsersInfo. Writes pass a
 * column-to-value dictionary to AdminContentOther Add or Edit, record the action with AddSysLog
 * and then call db.SaveChanges. Delete, Open and Close keep the rows and set Status to -1, 1 or 0
 * for each comma-separated Id.
 */
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// With these attributes, each action answers at a URL such as Admin/UserAuthRecord/IndexData.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserAuthRecordController : BaseController
    {
        public UserAuthRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Assigns this request's connection string every time the controller is
            // constructed; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// Turns the query-string filters into a script fragment for the view and passes it on in
        /// ViewBag.Condition.
        /// </summary>
        public IActionResult Index(UserAuthRecord data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string Condition = "";
            // JavaScriptStringEncode escapes quotes and backslashes, so a value stays inside its
            // double quotes; a null field gives an empty string.
            Condition = Condition + "ChannelCode:\"" + HttpUtility.JavaScriptStringEncode(data.ChannelCode) + "\",";
            Condition = Condition + "ChannelName:\"" + HttpUtility.JavaScriptStringEncode(data.ChannelName) + "\",";
            Condition = Condition + "RealName:\"" + HttpUtility.JavaScriptStringEncode(data.RealName) + "\",";
            Condition = Condition + "IdcardNo:\"" + HttpUtility.JavaScriptStringEncode(data.IdcardNo) + "\",";
            Condition = Condition + "BankCardAccount:\"" + HttpUtility.JavaScriptStringEncode(data.BankCardAccount) + "\",";
            Condition = Condition + "BankName:\"" + HttpUtility.JavaScriptStringEncode(data.BankName) + "\",";
            Condition = Condition + "BankMobile:\"" + HttpUtility.JavaScriptStringEncode(data.BankMobile) + "\",";
            Condition = Condition + "AuthType:\"" + HttpUtility.JavaScriptStringEncode(data.AuthType.ToString()) + "\",";
            // The branch is always taken here, because eight key/value pairs were appended above.
            // The trailing comma is removed and the text wrapped, giving for example `, where:
            // {ChannelCode:"",ChannelName:"",...}`.
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            return View();
        }
        /// <summary>
        /// Returns one page of records as JSON. page and limit default to 1 and 30 when the request
        /// does not send them.
        /// </summary>
        public JsonResult IndexData(UserAuthRecord data, int page = 1, int limit = 30)
        {
            // Keys name the columns AdminContentOther.IndexData may filter on, and the values are
            // codes passed through unchanged; ExportExcel uses the same map.
            Dictionary<string, string> Types = new Dictionary<string, string>();
            Types.Add("ChannelCode", "2");
            Types.Add("CreateDate", "3");
            Types.Add("ChannelName", "2");
            Types.Add("RealName", "2");
            Types.Add("IdcardNo", "2");
            Types.Add("BankCardAccount", "2");
            Types.Add("BankName", "2");
            Types.Add("BankMobile", "2");
            Types.Add("AuthType", "1");
            // Rows are ordered by Id descending, newest Id first. The extra condition leaves out
            // rows that Delete marked with Status -1.
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserAuthRecord", Types, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            List<Dictionary<string, object>> list = res["data"] as List<Dictionary<string, object>>;
            foreach (var item in list)
            {
                // Rewrites the row in place, so the JSON returned below carries the user info
                // instead of the raw id; int.Parse throws if UserId is missing or not numeric.
                item["UserId"] = RelationClass.GetUsersInfo(int.Parse(item["UserId"].ToString()));
            }
            return Json(res);
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Inserts a record from the posted fields; the dictionary keys are used as the table's
        /// column names.
        /// </summary>
        [HttpPost]
        public string Add(UserAuthRecord data)
        {
            Dictionary<string, object> sqlList = new Dictionary<string, object>();
            sqlList.Add("ChannelCode", data.ChannelCode);
            sqlList.Add("ChannelName", data.ChannelName);
            sqlList.Add("RealName", data.RealName);
            sqlList.Add("IdcardNo", data.IdcardNo);
            sqlList.Add("BankCardAccount", data.BankCardAccount);
            sqlList.Add("BankName", data.BankName);
            sqlList.Add("BankMobile", data.BankMobile);
            sqlList.Add("AuthType", data.AuthType);
            sqlList.Add("SeoTitle", data.SeoTitle);
            sqlList.Add("SeoKeyword", data.SeoKeyword);
            sqlList.Add("SeoDescription", data.SeoDescription);
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserAuthRecord", sqlList, 0, true);
            AddSysLog(data.Id.ToString(), "UserAuthRecord", "add");
            // Commits whatever the db context has pending after the log call, and the action then
            // returns the plain string "success".
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id or the default 0 gives an empty UserAuthRecord, so the view renders a
            // blank form instead of failing.
            UserAuthRecord data = db.UserAuthRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new UserAuthRecord();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(UserAuthRecord data)
        {
            Dictionary<string, object> sqlList = new Dictionary<string, object>();
            sqlList.Add("ChannelCode", data.ChannelCode);
            sqlList.Add("ChannelName", data.ChannelName);
            sqlList.Add("RealName", data.RealName);
            sqlList.Add("IdcardNo", data.IdcardNo);
            sqlList.Add("BankCardAccount", data.BankCardAccount);
            sqlList.Add("BankName", data.BankName);
            sqlList.Add("BankMobile", data.BankMobile);
            sqlList.Add("AuthType", data.AuthType);
            sqlList.Add("SeoTitle", data.SeoTitle);
            sqlList.Add("SeoKeyword", data.SeoKeyword);
            sqlList.Add("SeoDescription", data.SeoDescription);
            // Updates the row whose key is data.Id, with the same eleven columns that Add writes.
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAuthRecord", sqlList, data.Id);
            AddSysLog(data.Id.ToString(), "UserAuthRecord", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Id is a comma-separated list: "3,7" splits into "3" and "7", and each row gets its own
        /// Edit call setting Status to -1. The log entry is written once, with the whole string,
        /// before the loop.
        /// </summary>
        public string Delete(string Id)
        {
            var Ids = Id.Split(',');
            AddSysLog(Id, "UserAuthRecord", "del");
            foreach (var item in Ids)
            {
                // An empty or non-numeric item such as the middle of "3,,7" makes int.Parse throw;
                // rows edited before it stay changed.
                int iid = int.Parse(item);
                Dictionary<string, object> sqlList = new Dictionary<string, object>();
                sqlList.Add("Status", -1);
                var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAuthRecord", sqlList, iid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same flow as Delete, but sets Status to 1, which puts the row back into the Status&gt;-1
        /// listing.
        /// </summary>
        public string Open(string Id)
        {
            var Ids = Id.Split(',');
            AddSysLog(Id, "UserAuthRecord", "open");
            foreach (var item in Ids)
            {
                int iid = int.Parse(item);
                Dictionary<string, object> sqlList = new Dictionary<string, object>();
                sqlList.Add("Status", 1);
                var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAuthRecord", sqlList, iid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same flow as Delete, but sets Status to 0; such rows still appear in IndexData because 0
        /// &gt; -1.
        /// </summary>
        public string Close(string Id)
        {
            var Ids = Id.Split(',');
            AddSysLog(Id, "UserAuthRecord", "close");
            foreach (var item in Ids)
            {
                int iid = int.Parse(item);
                Dictionary<string, object> sqlList = new Dictionary<string, object>();
                sqlList.Add("Status", 0);
                var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAuthRecord", sqlList, iid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Passes the new Sort value and the row Id to AdminContentOther.Sort, then logs the action
        /// under that Id.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserAuthRecord", Sort, Id);
            AddSysLog(Id.ToString(), "UserAuthRecord", "sort");
            return "success";
        }
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded, so it is decoded before LitJson parses it as a JSON
            // array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            dynamic dynamic = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so element 0 is skipped: an array of 5 elements adds 4
            // records.
            for (int i = 1; i < dynamic.Count; i++)
            {
                var m = dynamic[i];
                db.UserAuthRecord.Add(new UserAuthRecord
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                // Saves inside the loop, once per record, so rows saved before a failure stay in
                // the table.
                db.SaveChanges();
            }
            AddSysLog("0", "UserAuthRecord", "Import");
            return "success";
        }
        /// <summary>
        /// Returns every matching record, up to the limit below, in a JSON envelope with a file
        /// name for an .xlsx download.
        /// </summary>
        public JsonResult ExportExcel(UserAuthRecord data)
        {
            Dictionary<string, string> Types = new Dictionary<string, string>();
            Types.Add("ChannelCode", "2");
            Types.Add("CreateDate", "3");
            Types.Add("ChannelName", "2");
            Types.Add("RealName", "2");
            Types.Add("IdcardNo", "2");
            Types.Add("BankCardAccount", "2");
            Types.Add("BankName", "2");
            Types.Add("BankMobile", "2");
            Types.Add("AuthType", "1");
            // Fetches page 1 with a limit of 20000, so at most 20000 rows are exported. Like
            // IndexData, the condition leaves out rows with Status -1.
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserAuthRecord", Types, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            List<Dictionary<string, object>> list = res["data"] as List<Dictionary<string, object>>;
            foreach (var item in list)
            {
                // As in IndexData, UserId is replaced in place before the rows are placed in the
                // envelope.
                item["UserId"] = RelationClass.GetUsersInfo(int.Parse(item["UserId"].ToString()));
            }
            Dictionary<string, object> res2 = new Dictionary<string, object>();
            res2.Add("Status", "1");
            // The file name is a fixed prefix plus the local time, formatted yyyy-MM-ddTHH:mm:ss,
            // plus the .xlsx extension.
            res2.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            res2.Add("Obj", list);
            Dictionary<string, object> Field = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary, so the response maps no column headings.
            res2.Add("Fields", Field);
            AddSysLog("0", "UserAuthRecord", "ExportExcel");
            return Json(res2);
        }
    }
}

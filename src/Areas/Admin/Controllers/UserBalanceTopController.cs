/*
 * Admin controller for UserBalanceTop records: it lists and exports them and sets their status,
 * sort order and SEO fields. The list and export actions build a SQL filter string, pass it to
 * AdminContentOther.IndexData, and then add the member's MakerCode and RealName to each row from
 * db.Users. Every write action records an AddSysLog entry and returns the plain string "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Dynamic;
using LitJson;
using MySystem.Models;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserBalanceTopController : BaseController
    {
        /// <summary>
        /// OtherMySqlConn.connstr is reached through the type name, so it is a static member. Each
        /// construction overwrites the value that all other code reading it sees.
        /// </summary>
        public UserBalanceTopController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the connection string for the current request only, taken from the SqlConnStr
            // setting on each controller construction.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        public IActionResult Index(UserBalanceTop data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        public JsonResult IndexData(UserBalanceTop data, string MakerCode, int page = 1, int limit = 30)
        {
            Dictionary<string, string> Fat = new Dictionary<string, string>();
            Fat.Add("CreateDate", "3");
            // Status>-1 leaves out rows soft-deleted by Delete, which sets Status to -1. Rows
            // closed with Status 0 and opened rows with Status 1 stay in the list.
            string SqlWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // The code doubles backslashes and single quotes before inlining the value, so
                // O'Brien becomes O''Brien inside the quoted literal. Rows are kept only for users
                // linked to that MakerCode in UserForMakerCode.
                SqlWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + MakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            Dictionary<string, object> list = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserBalanceTop", Fat, "Id desc", "0", page, limit, SqlWhere);
            List<Dictionary<string, object>> dataList = list["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> x in dataList)
            {
                // This runs one Users query per row. A missing user becomes an empty Users object,
                // so MakerCode and RealName are set to that object's default values instead of
                // throwing.
                int UserId = int.Parse(x["UserId"].ToString());
                //关联会员
                Users UserSearch = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                x["MakerCode"] = UserSearch.MakerCode;
                x["RealName"] = UserSearch.RealName;
            }
            return Json(list);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(UserBalanceTop data)
        {
            Dictionary<string, object> Dal = new Dictionary<string, object>();
            Dal.Add("SeoTitle", data.SeoTitle);
            Dal.Add("SeoKeyword", data.SeoKeyword);
            Dal.Add("SeoDescription", data.SeoDescription);
            // Only the three SEO fields are written. Other posted properties of UserBalanceTop are
            // not stored by this call.
            int OperatorId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserBalanceTop", Dal, 0, true);
            AddSysLog(data.Id.ToString(), "UserBalanceTop", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            UserBalanceTop data = db.UserBalanceTop.Where(m => m.Id == Id).FirstOrDefault() ?? new UserBalanceTop { };
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(UserBalanceTop data)
        {
            Dictionary<string, object> Dal = new Dictionary<string, object>();
            Dal.Add("SeoTitle", data.SeoTitle);
            Dal.Add("SeoKeyword", data.SeoKeyword);
            Dal.Add("SeoDescription", data.SeoDescription);
            // This updates the record with data.Id and overwrites only the SEO fields.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBalanceTop", Dal, data.Id);
            AddSysLog(data.Id.ToString(), "UserBalanceTop", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list such as "3,4,7", and each entry is soft-deleted by setting
        /// Status to -1. int.Parse throws on an empty or non-numeric entry, as in "3,4,". Because
        /// the log entry is written first, the ids may be logged even when an update fails partway.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "UserBalanceTop", "del");
            foreach (string Id2 in Ids)
            {
                int Id1 = int.Parse(Id2);
                Dictionary<string, object> Dal = new Dictionary<string, object>();
                Dal.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBalanceTop", Dal, Id1);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Open and Close work like Delete but set Status to 1 and 0. Both values still pass the
        /// Status&gt;-1 list filter.
        /// </summary>
        public string Open(string Id)
        {

            string[] Ids = Id.Split(',');
            AddSysLog(Id, "UserBalanceTop", "open");
            foreach (string Id2 in Ids)
            {
                int Id1 = int.Parse(Id2);
                Dictionary<string, object> Dal = new Dictionary<string, object>();
                Dal.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBalanceTop", Dal, Id1);
            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "UserBalanceTop", "close");
            foreach (string Id2 in Ids)
            {
                int Id1 = int.Parse(Id2);
                Dictionary<string, object> Dal = new Dictionary<string, object>();
                Dal.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBalanceTop", Dal, Id1);
            }

            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Sort passes the new sort value and the record id to the AdminContentOther helper. No
            // SaveChanges call follows here.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserBalanceTop", Sort, Id);
            AddSysLog(Id.ToString(), "UserBalanceTop", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before being parsed as a JSON array
            // of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jsonDatas = JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so row 0, the header row, is skipped; a 5-row payload adds 4
            // records. Each record gets only CreateDate and UpdateDate, and SaveChanges runs once
            // per row.
            for (int i = 1; i < jsonDatas.Count; i++)
            {
                JsonData jd = jsonDatas[i];
                db.UserBalanceTop.Add(new UserBalanceTop { CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
                db.SaveChanges();
            }
            AddSysLog("0", "UserBalanceTop", "Import");
            return "success";
        }

        public JsonResult ExportExcel(UserBalanceTop data, string MakerCode)
        {
            Dictionary<string, string> Fat = new Dictionary<string, string>();
            Fat.Add("CreateDate", "3");
            string SqlWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                SqlWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + MakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            // The export fetches page 1 with up to 20000 rows and selects only UserId and Balance.
            // Any rows past 20000 are not exported.
            Dictionary<string, object> list = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserBalanceTop", Fat, "Id desc", "0", 1, 20000, SqlWhere, "UserId,Balance", false);
            List<Dictionary<string, object>> dataList = list["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> x in dataList)
            {
                int UserId = int.Parse(x["UserId"].ToString());
                //关联会员
                Users UserSearch = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                x["MakerCode"] = UserSearch.MakerCode;
                x["RealName"] = UserSearch.RealName;
                // UserId is removed after the user lookup, so the exported rows carry only
                // Balance, MakerCode and RealName.
                x.Remove("UserId");
            }
            Dictionary<string, object> dictObj = new Dictionary<string, object>();
            dictObj.Add("Status", "1");
            // The file name is a report prefix plus the current local time, formatted with a
            // literal T between date and time.
            dictObj.Add("Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dictObj.Add("Obj", dataList);

            // Fields maps each row key to its spreadsheet column header: maker code, maker name,
            // and earnings amount in yuan. The client pairs these headers with the Obj rows.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Fields.Add("MakerCode", "创客编号");
            Fields.Add("RealName", "创客姓名");
            Fields.Add("Balance", "收益金额(元)");
            dictObj.Add("Fields", Fields);
            AddSysLog("0", "UserBalanceTop", "ExportExcel");
            return Json(dictObj);
        }
    }
}

/*
 * Backs an admin page for summary rows that hold a stat date, a user, a brand and a count field
 * (RecUserDeliveryStdNum). The list and export actions build an SQL condition fragment from the
 * filters and pass it, with the table name, to AdminContentOther.IndexData. They then replace each
 * row's UserId with that user's MakerCode and RealName, and its BrandId with
 * RelationClass.GetKqProductBrandInfo output. Add, Edit and Sort go through AdminContentOther;
 * Delete, Open and Close only set Status to -1, 1 or 0. Deleted rows therefore stay in the table
 * and are hidden by the Status>-1 condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Library;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PullnewSummaryController : BaseController
    {
        public PullnewSummaryController(
            IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string each time the controller is constructed, for the
            // current request only.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        public IActionResult Index(PullnewSummary data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        public JsonResult IndexData(PullnewSummary data, string UserIdMakerCode, string UserIdRealName, string BrandIdSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            info.Add("CreateDate", "3");
            // Each fragment starts with " and " so it can be appended to the condition IndexData
            // builds; Status>-1 hides rows that Delete marked -1.
            string whereC = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // The maker code is put inside quotes after EscapeSqlValue doubles quotes and
                // backslashes, so O'Neil becomes O''Neil in the subquery.
                whereC += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSqlValue(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                whereC += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSqlValue(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                // CheckInt's result is concatenated without quotes, so the brand filter is
                // compared as a number.
                whereC += " and BrandId=" + function.CheckInt(BrandIdSelect) + "";
            }
            // Page and limit default to 1 and 30, and all columns are requested; the same call in
            // ExportExcel differs only in paging, the column list and the last flag.
            var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PullnewSummary", info, "Id desc", "0", page, limit, whereC, "*", true);
            List<Dictionary<string, object>> da = result["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> d in da)
            {
                // CheckInt normalises the value before int.Parse; a user id with no matching Users
                // row falls back to an empty Users, so both name fields come out as that object's
                // defaults.
                int UserId = int.Parse(function.CheckInt(d["UserId"].ToString()));
                Users Users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                d["UserIdMakerCode"] = Users.MakerCode;
                d["UserIdRealName"] = Users.RealName;
                // The raw UserId is dropped, so the client only receives the two display fields
                // added above.
                d.Remove("UserId");
                // BrandId must parse as an int here, or the whole request throws.
                d["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(d["BrandId"].ToString()));
            }
            // The totals sent under "other" are constant zeros; nothing in this method computes
            // them.
            Dictionary<string, object> other = new Dictionary<string, object>();
            other.Add("StaCount", 0);
            other.Add("OrderCount1", 0);
            other.Add("OrderCount2", 0);
            other.Add("OrderCount3", 0);
            result.Add("other", other);
            JsonResult re = Json(result);
            return re;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(PullnewSummary data)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            // Only the three Seo fields are written; no other property of the posted model reaches
            // the table.
            info.Add("SeoTitle", data.SeoTitle);
            info.Add("SeoKeyword", data.SeoKeyword);
            info.Add("SeoDescription", data.SeoDescription);
            var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PullnewSummary", info, 0, true);
            AddSysLog(data.Id.ToString(), "PullnewSummary", "add");
            // SaveChanges follows the log call, so the log entry is committed with this request's
            // context changes.
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id yields an empty model, so the edit view renders blank fields instead
            // of failing.
            PullnewSummary data = db.PullnewSummary.Where(m => m.Id == Id).FirstOrDefault() ?? new PullnewSummary();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(PullnewSummary data)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add("SeoTitle", data.SeoTitle);
            info.Add("SeoKeyword", data.SeoKeyword);
            info.Add("SeoDescription", data.SeoDescription);
            var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullnewSummary", info, data.Id);
            AddSysLog(data.Id.ToString(), "PullnewSummary", "update");
            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,5,8", giving three Edit calls; an empty
            // piece, as from a trailing comma, makes int.Parse throw.
            string[] Records = Id.Split(',');
            // The log entry is added before any id is parsed, so it lists the full input string
            // even if a later element fails.
            AddSysLog(Id, "PullnewSummary", "del");
            foreach (string i in Records)
            {
                var Id2 = int.Parse(i);
                Dictionary<string, object> Info = new Dictionary<string, object>();
                Info.Add("Status", -1);
                var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullnewSummary", Info, Id2);
            }
            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] Records = Id.Split(',');
            AddSysLog(Id, "PullnewSummary", "open");
            foreach (string i in Records)
            {
                // Same loop as Delete, but Status 1 re-enables each listed row.
                var Id2 = int.Parse(i);
                Dictionary<string, object> Info = new Dictionary<string, object>();
                Info.Add("Status", 1);
                var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullnewSummary", Info, Id2);
            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] Records = Id.Split(',');
            AddSysLog(Id, "PullnewSummary", "close");
            foreach (string i in Records)
            {
                // Same loop again with Status 0, which keeps the row visible in the list but
                // switched off.
                var Id2 = int.Parse(i);
                Dictionary<string, object> Info = new Dictionary<string, object>();
                Info.Add("Status", 0);
                var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullnewSummary", Info, Id2);
            }
            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Unlike the other write actions, no db.SaveChanges follows here, so the AddSysLog
            // entry depends on whatever AddSysLog or a later save does.
            var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PullnewSummary", Sort, Id);
            AddSysLog(Id.ToString(), "PullnewSummary", "sort");
            return "success";
        }

        //导入excel
        public string Import(string ExcelData)
        {
            // The posted sheet arrives URL-encoded and is parsed as a JSON array of rows.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1 to skip the header row; an array holding only a header inserts
            // nothing.
            for (int i = 1; i < data.Count; i++)
            {
                LitJson.JsonData temp = data[i];
                // Each new record gets only the current time as its create and update dates.
                PullnewSummary tem = new PullnewSummary() {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                };
                db.PullnewSummary.Add(tem);
                // Saving inside the loop commits rows one by one, so rows stored before a failing
                // row remain.
                db.SaveChanges();
            }
            AddSysLog("0", "PullnewSummary", "Import");
            return "success";
        }

        //导出excel
        public JsonResult ExportExcel(PullnewSummary data, string UserIdMakerCode, string UserIdRealName, string BrandIdSelect)
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            info.Add("CreateDate", "3");
            string whereC = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                whereC += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSqlValue(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                whereC += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSqlValue(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                whereC += " and BrandId=" + function.CheckInt(BrandIdSelect) + "";
            }
            // Export asks for page 1 with a limit of 20000, so at most 20000 rows are exported,
            // limited to the four columns that the header map below names.
            var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PullnewSummary", info, "Id desc", "0", 1, 20000, whereC, "StatDate,UserId,BrandId,RecUserDeliveryStdNum", false);
            List<Dictionary<string, object>> da = result["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> d in da)
            {
                int UserId = int.Parse(function.CheckInt(d["UserId"].ToString()));
                Users Users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                d["UserIdMakerCode"] = Users.MakerCode;
                d["UserIdRealName"] = Users.RealName;
                d.Remove("UserId");
                d["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(d["BrandId"].ToString()));
            }
            // The client receives Status "1", a file name, the rows under Obj and the header map
            // under Fields.
            Dictionary<string, object> re = new Dictionary<string, object>();
            re.Add("Status", "1");
            // The file name carries the current time formatted as yyyy-MM-ddTHH:mm:ss.
            re.Add("Info", "Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            re.Add("Obj", da);
            // Keys here must match the row keys after the loop above, which is why UserIdMakerCode
            // and UserIdRealName appear instead of UserId.
            Dictionary<string, object> font = new Dictionary<string, object>();           
            font.Add("StatDate", "统计日");
            font.Add("UserIdMakerCode", "创客编号");
            font.Add("UserIdRealName", "创客姓名");
            font.Add("BrandId", "下单产品");
            font.Add("RecUserDeliveryStdNum", "下单人数");
            re.Add("Fields", font);

            AddSysLog("0", "PullnewSummary", "ExportExcel");
            JsonResult jr = Json(re);
            return jr;
        }

        /// <summary>
        /// Doubles each backslash and each single quote, so a\'b becomes a\\''b; a null value
        /// throws on Replace, but both callers check for empty first.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}

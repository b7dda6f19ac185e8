/*
 * Lists, exports, edits and changes the status of records that move stock between a source user
 * and a target user, each with before and after counts. The list and export actions build a SQL
 * where-fragment from the query strings, escaping free text with SqlEscape, and pass it to
 * AdminContentOther.IndexData. They then replace each row's FromUserId and ToUserId with the maker
 * code and real name looked up in db.Users. Status is the lifecycle flag: Delete writes -1, Close
 * writes 0 and Open writes 1, and both queries start from Status>-1 so deleted rows drop out. Most
 * write actions record an entry through AddSysLog and then call db.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Library;
using MySystem.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PosCouponOrdersController : BaseController
    {
        public PosCouponOrdersController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string on every controller construction, for the current
            // request only; it is not shared across requests.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// Renders the list view, handing it the caller's RightInfo and the right string from the
        /// query.
        /// </summary>
        public IActionResult Index(PosCouponOrders data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON. Each non-empty filter appends one AND clause, so
        /// filters combine; for example, ToUserIdRealName with ChangeKindSelect "2" adds a RealName
        /// subquery on ToUserId and " and ChangeKind=2".
        /// </summary>
        public JsonResult IndexData(PosCouponOrders data,string FromUserIdMakerCode, string FromUserIdRealName, string ToUserIdMakerCode, string ToUserIdRealName, string ChangeKindSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("OrderNo", "1");
            // Every query starts from this clause, which hides rows that Delete marked with Status
            // -1.
            string where = " and Status>-1";

            // The code and name filters match users through the UserForMakerCode and
            // UserForRealName tables by exact equality, after SqlEscape doubles quotes and
            // backslashes.
            if(!string.IsNullOrEmpty(FromUserIdMakerCode))
            {
                where += " and FromUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(FromUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(FromUserIdRealName))
            {
                where += " and FromUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(FromUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdMakerCode))
            {
                where += " and ToUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(ToUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdRealName))
            {
                where += " and ToUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(ToUserIdRealName) + "')";
            }
            // ChangeKindSelect goes through function.CheckInt and int.Parse, so only an integer
            // value is appended to the SQL, never the raw text.
            if (!string.IsNullOrEmpty(ChangeKindSelect))
            {
                where += " and ChangeKind=" + int.Parse(function.CheckInt(ChangeKindSelect));
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // The range arrives as two dates joined by " - ". The start gets 00:00:00 and the
                // end gets 23:59:59, so both end days are covered whole: "S - E" becomes
                // CreateDate>='S 00:00:00' and CreateDate<='E 23:59:59'.
                string[] CreateDateDatas = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string StartDate = SqlEscape(CreateDateDatas[0]);
                string EndDate = SqlEscape(CreateDateDatas[1]);
                where += " and CreateDate>='" + StartDate + " 00:00:00' and CreateDate<='" + EndDate + " 23:59:59'";
            }
            // Rows are sorted newest first by Id. Page and limit pass straight through, defaulting
            // to page 1 of 30 rows.
            var ress = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PosCouponOrders", fields, "Id desc", "0", page, limit,where);
            List<Dictionary<string, object>> Data = ress["data"] as List<Dictionary<string, object>>;
            // Each row costs two Users queries, so a 30-row page makes 60 lookups. An id with no
            // matching user falls back to an empty Users, which leaves the code and name columns
            // at their defaults instead of throwing. The raw id keys are removed, so the client
            // gets only the resolved columns.
            foreach (Dictionary<string, object> a in Data)
            {
                int FromUserId = int.Parse(function.CheckInt(a["FromUserId"].ToString()));
                Users Users1 = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Users();
                a["FromUserIdMakerCode"] = Users1.MakerCode;
                a["FromUserIdRealName"] = Users1.RealName;
                a.Remove("FromUserId");

                int ToUserId = int.Parse(function.CheckInt(a["ToUserId"].ToString()));
                Users Users2 = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Users();
                a["ToUserIdMakerCode"] = Users2.MakerCode;
                a["ToUserIdRealName"] = Users2.RealName;
                a.Remove("ToUserId");
            }
            return Json(ress);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Writes only SeoTitle, SeoKeyword and SeoDescription through AdminContentOther.Add; no
        /// other posted property is passed along.
        /// </summary>
        [HttpPost]
        public string Add(PosCouponOrders data)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PosCouponOrders", fields, 0);
            AddSysLog(data.Id.ToString(), "PosCouponOrders", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // A missing Id, including the default 0, yields a blank PosCouponOrders, so the view
            // always receives an object.
            PosCouponOrders default2 = db.PosCouponOrders.Where(m => m.Id == Id).FirstOrDefault() ?? new PosCouponOrders();
  

            ViewBag.data = default2;
            return View();
        }
        /// <summary>
        /// Sends the same three SEO fields to AdminContentOther.Edit for the row identified by
        /// data.Id.
        /// </summary>
        [HttpPost]
        public string Edit(PosCouponOrders data)
        {
             
        
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCouponOrders", fields, data.Id);
            AddSysLog(data.Id.ToString(), "PosCouponOrders", "update");
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// Marks each listed row with Status -1 through Edit instead of removing it, so IndexData
        /// and ExportExcel stop returning it.
        /// </summary>
        public string Delete(string Id)
        {
            // Id is a comma-separated list: "3,7" yields two Edit calls. The log entry is written
            // once for the whole list before any edit runs. A non-numeric piece makes int.Parse
            // throw, which skips db.SaveChanges.
            string[] ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "PosCouponOrders", "del");
            foreach (string a in ids)
            {
                int id = int.Parse(a);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCouponOrders", fields, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Follows the same pattern as Delete but sets Status 1 on every listed id.
        /// </summary>
        public string Open(string Id)
        {
            string[] ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "PosCouponOrders", "open");
            foreach (string a in ids)
            {
                int id = int.Parse(a);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCouponOrders", fields, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status 0 on every listed id. Closed rows still pass the Status&gt;-1 filter, so
        /// they remain listed.
        /// </summary>
        public string Close(string Id)
        {
            string[] ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "PosCouponOrders", "close");
            foreach (string a in ids)
            {
                int id = int.Parse(a);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCouponOrders", fields, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new Sort value for one row to AdminContentOther.Sort and logs it. Unlike the
        /// other write actions, it makes no db.SaveChanges call.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PosCouponOrders", Sort, Id);
            AddSysLog(Id.ToString(), "PosCouponOrders", "sort");
            return "success";
        }
        /// <summary>
        /// Expects a URL-encoded JSON array. The loop starts at 1 and skips element 0, so a
        /// 5-element array adds 4 rows. Each new row gets only CreateDate and UpdateDate set to
        /// now. SaveChanges runs after every row, so rows added before an exception stay saved.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData Json = LitJson.JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < Json.Count; i++)
            {
                LitJson.JsonData Data = Json[i];

                db.PosCouponOrders.Add(
                    new PosCouponOrders {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                    }
                );
                db.SaveChanges();
            }
            AddSysLog("0", "PosCouponOrders", "Import");
            return "success";
        }
        /// <summary>
        /// Applies the same filters as IndexData except the date range. Returns up to 20000 rows
        /// from page 1, along with a file name and column headings.
        /// </summary>
        public JsonResult ExportExcel(PosCouponOrders data, string FromUserIdMakerCode, string FromUserIdRealName, string ToUserIdMakerCode, string ToUserIdRealName, string ChangeKindSelect)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("CreateDate", "3");
            fields.Add("OrderNo", "1");
            string where = " and Status>-1";

            if (!string.IsNullOrEmpty(FromUserIdMakerCode))
            {
                where += " and FromUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(FromUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(FromUserIdRealName))
            {
                where += " and FromUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(FromUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdMakerCode))
            {
                where += " and ToUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(ToUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdRealName))
            {
                where += " and ToUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(ToUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ChangeKindSelect))
            {
                where += " and ChangeKind=" + int.Parse(function.CheckInt(ChangeKindSelect));
            }
            // Requests these eleven columns. FromUserId and ToUserId are then swapped for codes
            // and names, as in IndexData.
            var ress = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PosCouponOrders", fields, "Id desc", "0", 1, 20000, where,"FromUserId,ToUserId,OrderNo,BeforeStock,BeforeTotal,BeforeOut,AfterStock,AfterTotal,AfterOut,ChangeCount,ChangeKind", false);
            List<Dictionary<string, object>> Data = ress["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> a in Data)
            {
                int FromUserId = int.Parse(function.CheckInt(a["FromUserId"].ToString()));
                Users Users1 = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Users();
                a["FromUserIdMakerCode"] = Users1.MakerCode;
                a["FromUserIdRealName"] = Users1.RealName;
                a.Remove("FromUserId");

                int ToUserId = int.Parse(function.CheckInt(a["ToUserId"].ToString()));
                Users Users2 = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault()??new Users();
                a["ToUserIdMakerCode"] = Users2.MakerCode;
                a["ToUserIdRealName"] = Users2.RealName;
                a.Remove("ToUserId");
            }
            // The response carries Status "1", a timestamped .xlsx file name in Info, and the rows
            // in Obj.
            Dictionary<string, object> ReturnData = new Dictionary<string, object>();
            ReturnData.Add("Status", "1");
            ReturnData.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ReturnData.Add("Obj", Data);

            // Keys mirror the row keys after renaming, including the four resolved user columns,
            // and map each key to its heading text. ChangeKind keeps its stored number.
            Dictionary<string, object> ReturnField = new Dictionary<string, object>();
            ReturnField.Add("FromUserIdMakerCode", "来源创客创客编号");
            ReturnField.Add("FromUserIdRealName", "来源创客真实姓名");
            ReturnField.Add("ToUserIdMakerCode", "目标创客创客编号");
            ReturnField.Add("ToUserIdRealName", "目标创客真实姓名");
            ReturnField.Add("OrderNo", "单号");
            ReturnField.Add("BeforeStock", "变更前机具券库存");
            ReturnField.Add("BeforeTotal", "变更前机具券总数");
            ReturnField.Add("BeforeOut", "变更前机具券使用数");
            ReturnField.Add("AfterStock", "变更后机具券库存");
            ReturnField.Add("AfterTotal", "变更后机具券总数");
            ReturnField.Add("AfterOut", "变更后机具券使用数");
            ReturnField.Add("ChangeCount", "变更数量");
            ReturnField.Add("ChangeKind", "变更类型");
            ReturnData.Add("Fields", ReturnField);
            AddSysLog("0", "PosCouponOrders", "ExportExcel");
            return Json(ReturnData);
        }

        /// <summary>
        /// Doubles each backslash and each single quote so a value can sit inside a single-quoted
        /// SQL literal; for example, a'b\c becomes a''b\\c. Callers pass only non-empty strings,
        /// since Replace on null would throw.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}

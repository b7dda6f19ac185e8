/*
 * An admin area controller for HelpProfitExchange records, covering listing, add, edit, status
 * changes, sort, import and Excel export. The list and export actions build a SQL where-fragment
 * from the filter inputs and pass it to AdminContentOther.IndexData. They then replace each row's
 * UserId with the user's maker code and real name, looked up through db. Add, edit and the status
 * actions write through AdminContentOther and then record a system log entry via AddSysLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using MySystem.Models;
using MySystem;
using LitJson;
using Library;
using System.Data;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin"), Route("Admin/[controller]/[action]")]
    public class HelpProfitExchangeController : BaseController
    {
        public HelpProfitExchangeController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, Microsoft.Extensions.Options.IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // The connection string is assigned to a static field, so every controller
            // construction sets it again for all users of OtherMySqlConn.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
           
        }
        /// <summary>
        /// Doubles backslashes and single quotes so the value stays inside a quoted SQL literal;
        /// for example, O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        public IActionResult Index(HelpProfitExchange data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// The result rows come from IndexData as dictionaries. Each row's UserId is swapped for
        /// display fields before the rows are serialised.
        /// </summary>
        public JsonResult IndexData(HelpProfitExchange data,string UserIdMakerCode,string UserIdRealName,string CreateDateData, int page = 1, int limit = 30)
        {
            var dic = new Dictionary<string, string>();
            // Delete sets Status to -1, so this base filter hides deleted rows while keeping both
            // open (1) and closed (0) rows.
            var wherestr = " and Status>-1";
            
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                wherestr += " and UserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                wherestr += " and UserId in (select UserId from UsersForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // The expected input is "start - end", and the split is on the exact " - "
                // separator. If the separator is missing, dates[1] throws
                // IndexOutOfRangeException.
                var dates = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                var StartDate = SqlEscape(dates[0]);
                var EndDate = SqlEscape(dates[1]);
                // The time suffixes widen the range to whole days, so rows from anywhere on the
                // end date are included.
                wherestr += " and CreateDate>='" + StartDate + " 00:00:00' and CreateDate<='" + EndDate + " 23:59:59'";
            }
            var dic_add = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitExchange", dic, "Id desc", "0", page, limit, wherestr,"*", true);
            var addMoney = dic_add["data"] as List<Dictionary<string, object>>;
            foreach (var m1 in addMoney)
            {
                // CheckInt runs first so that int.Parse receives a value it can read even when the
                // column holds something other than digits.
                var UserId = int.Parse(function.CheckInt(m1["UserId"].ToString()));

                // If no user has this Id, an empty Users object stands in, so the row gets that
                // object's MakerCode and RealName instead of throwing.
                var user_model = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                m1["UserIdMakerCode"] = user_model.MakerCode;
                m1["UserIdRealName"] = user_model.RealName;

                // The raw UserId is dropped once the display fields are set, so the JSON carries
                // only maker code and real name for the user.
                m1.Remove("UserId");
            }


            var result = Json(dic_add);
            return result;
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(HelpProfitExchange data)
        {
            var dic = new Dictionary<string, object>();
            dic.Add("UserId", data.UserId);
            dic.Add("ExchangeCount", data.ExchangeCount);
                        dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            // Only these five fields are written; Status, dates and any other columns of the
            // record are left for AdminContentOther.Add to handle.
            var lastId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("HelpProfitExchange", dic, 0, true);
            
            AddSysLog(data.Id.ToString(), "HelpProfitExchange", "add");
            db.SaveChanges();
            return "success";
        }


        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // A missing or zero Id yields a new HelpProfitExchange, so the edit view renders with
            // empty fields instead of failing.
            var model = db.HelpProfitExchange.Where(m => m.Id == Id).FirstOrDefault() ?? new HelpProfitExchange();
            ViewBag.data = model;
            return View();
        }
        [HttpPost]
        public string Edit(HelpProfitExchange data)
        {
            var dic = new Dictionary<string, object>();
            dic.Add("UserId", data.UserId);
            dic.Add("ExchangeCount", data.ExchangeCount);
                        dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitExchange", dic, data.Id);
            
            AddSysLog(data.Id.ToString(), "HelpProfitExchange", "update");
            db.SaveChanges();
            return "success";
        }
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9", and each part is updated in turn.
            var Ids = Id.Split(',');
            // The log entry is written before any update, so it records the whole requested list
            // even if a later part fails to parse.
            AddSysLog(Id, "HelpProfitExchange", "del");
            foreach (var m in Ids)
            {
                // A part that is not an integer, including the empty string from an empty Id,
                // throws FormatException; rows before it stay updated.
                int iId = int.Parse(m);
                
                var dic = new Dictionary<string, object>();
                dic.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitExchange", dic, iId);

            }
            db.SaveChanges();
            return "success";
        }
        public string Open(string Id)
        {
            var Ids = Id.Split(',');
            AddSysLog(Id, "HelpProfitExchange", "open");
            foreach (var m in Ids)
            {
                int iId = int.Parse(m);
                
                var dic = new Dictionary<string, object>();
                dic.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitExchange", dic, iId);

            }
            db.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            var Ids = Id.Split(',');
            AddSysLog(Id, "HelpProfitExchange", "close");
            foreach (var m in Ids)
            {
                int iId = int.Parse(m);
                
                var dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitExchange", dic, iId);

            }
            db.SaveChanges();
            
            return "success";
        }
        
        /// <summary>
        /// Unlike the other write actions, this one does not call db.SaveChanges after the
        /// AdminContentOther call.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("HelpProfitExchange", Sort, Id);
            AddSysLog(Id.ToString(), "HelpProfitExchange", "sort");
            return "success";
        }
        
        public string  Import(string ExcelData)
        {
	        // The payload arrives URL-encoded and is decoded before being parsed as a JSON array.
	        ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
	        JsonData data = JsonMapper.ToObject(ExcelData);
	        // The loop starts at index 1, so element 0 of the array never produces a row.
	        for(int i = 1; i< data.Count; i++)
	        {
		        JsonData item = data[i];

		        db.HelpProfitExchange.Add(new HelpProfitExchange {CreateDate=DateTime.Now,UpdateDate=DateTime.Now});
		        // SaveChanges runs inside the loop, so each added row is committed on its own.
		        db.SaveChanges();
	        }
	        AddSysLog("0", "HelpProfitExchange", "Import");
	        return "success";
        }
        public JsonResult ExportExcel(HelpProfitExchange data,string UserIdMakerCode,string UserIdRealName)
        {
	        Dictionary<string, string> dic = new Dictionary<string, string>();
	        dic.Add("CreateDate", "3");
            var wherestr = " and Status>-1";

            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                wherestr += " and UserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                wherestr += " and UserId in (select UserId from UsersForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            // This asks for page 1 with a limit of 20000, so an export holds at most 20000 rows,
            // and it selects only the UserId and ExchangeCount columns.
            var dic_add = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitExchange", dic, "Id desc", "0", 1, 20000, wherestr, "UserId,ExchangeCount", false);

            var addMoney = dic_add["data"] as List<Dictionary<string, object>>;
            foreach (var m1 in addMoney)
            {
                var UserId = int.Parse(function.CheckInt(m1["UserId"].ToString()));

                var user_model = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                m1["UserIdMakerCode"] = user_model.MakerCode;
                m1["UserIdRealName"] = user_model.RealName;

                m1.Remove("UserId");
            }

            // The response carries Status, a file name in Info, the rows in Obj and the column
            // headings in Fields; these are the pieces the spreadsheet is built from.
            Dictionary<string, object> dicdata = new Dictionary<string, object>();
	        dicdata.Add("Status", "1");
	        
	        // The timestamp in the file name is precise to the second, so two exports made in the
	        // same second get the same name.
	        dicdata.Add("Info", "Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
	        
	        
	        dicdata.Add("Obj", addMoney);
	        Dictionary<string, object> dicfield = new Dictionary<string, object>();
	        
// The keys must match the row keys set in the loop above, because each key links a row value to
// its column heading.
dicfield.Add("UserIdMakerCode", "创客创客编号");
dicfield.Add("UserIdRealName", "创客真实姓名");
dicfield.Add("ExchangeCount", "兑换数量");
	        dicdata.Add("Fields", dicfield);
	        
	        
	        AddSysLog("0", "HelpProfitExchange", "ExportExcel");

	        var result = Json(dicdata);

	        return result;
        }
    }
}

/*
 * Serves the admin area's pages and JSON endpoints for daily trade summary records. List and
 * export requests build a SQL filter string from the query parameters, fetch a page of rows
 * through AdminContentOther.IndexData, and add maker code and real name for each row's user and
 * top user. The list endpoint also runs four SUM queries through the static OtherMySqlConn with
 * the same filter. Status changes, edits and sorting go through AdminContentOther, and most
 * actions write a system log entry. Each constructed controller overwrites the static connection
 * string that those SUM queries use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class TradeDaySummaryController : BaseController
    {
        /// <summary>
        /// Sets the static OtherMySqlConn.connstr from app settings on every construction. The
        /// value is shared by all requests, so the SUM queries in IndexData depend on a controller
        /// having been built first.
        /// </summary>
        public TradeDaySummaryController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Renders the list page. The data argument is bound but unused, and only the rights info,
        /// right and BrandId are passed to the view.
        /// </summary>
        public IActionResult Index(TradeDaySummary data, string right,string BrandId)
        { 
             
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.BrandId = BrandId;
            return View(); 
        }

        /// <summary>
        /// Returns one page of rows plus filtered totals as JSON. Each optional parameter appends a
        /// clause to where, so an empty parameter adds no condition.
        /// </summary>
        public JsonResult IndexData(TradeDaySummary data, string MakerCode, string RealName, string TradeMonthSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            // These keys and values go to IndexData as they are, alongside the where string.
            Dictionary<string, string> newsmarts = new Dictionary<string, string>();
            newsmarts.Add("BrandId", "1");
            newsmarts.Add("TopUserId", "0");
            // Rows with Status -1, set by Delete, are always excluded, so deleted records
            // disappear from both the list and the totals.
            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where=where+ " and UserId in (select UserId from UserForMakerCode where MakerCode='"+ SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where = where + " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            // Expects "start - end" with dashes inside each date, such as "YYYY-MM-DD -
            // YYYY-MM-DD", which becomes TradeDate >= 'YYYYMMDD' and <= 'YYYYMMDD'. A value
            // without " - " leaves one element, and strCreateDate[1] throws.
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                string[] strCreateDate = CreateDateData.Split(" - ");
                string StartDate = strCreateDate[0].Replace("-", "");
                string EndDate = strCreateDate[1].Replace("-", "");
                where = where + " and TradeDate >= '" + SqlEscape(StartDate) + "' and TradeDate <= '" + SqlEscape(EndDate) + "' ";
            }
            // A month such as "YYYY-MM" is compared as "YYYYMM".
            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                where = where + " and TradeMonth='"+ SqlEscape(TradeMonthSelect.Replace("-", "")) + "'";
            }
            // Requests page page of limit rows ordered by Id descending, selecting all columns.
            // The result dictionary must carry a "data" list, which the loop below enriches in
            // place.
            Dictionary<string, object> info = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TradeDaySummary", newsmarts, "Id desc", "0", page, limit, where, "*", true);
            List<Dictionary<string, object>> dataInfo = info["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> datacon in dataInfo)
            {
                // Makes two user lookups per row. If a user id has no match, an empty Users object
                // is used, so the added fields get that object's default values and no exception
                // is thrown.
                int UserId = int.Parse(datacon["UserId"].ToString());
                Users uModel = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                datacon["MakerCode"] = uModel.MakerCode;
                datacon["RealName"] = uModel.RealName;
                int TopUserId = int.Parse(datacon["TopUserId"].ToString());
                Users uModel1 = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
                datacon["TopMakerCode"] = uModel1.MakerCode;
                datacon["TopRealName"] = uModel1.RealName;
            }
            // The totals use the full where clause without paging, so they cover every matching
            // row, not just the current page.
            Dictionary<string, object> other = new Dictionary<string, object>();
            string HelpDirectTradeAmt = "0.00";
            string HelpNonDirectTradeAmt = "0.00";
            string NotHelpDirectTradeAmt = "0.00";
            string NotHelpNonDirectTradeAmt = "0.00";
            // Leading "where 1=1" lets the where string, which always starts with " and", be
            // appended unchanged.
            DataTable dtHelpDirectTradeAmt = OtherMySqlConn.dtable("select sum(HelpDirectTradeAmt) from TradeDaySummary  where 1=1" + where);
            if (dtHelpDirectTradeAmt.Rows.Count > 0)
            {
                // Passes the raw sum through function.CheckNum before parsing, then formats it
                // with two decimals, so 1234.5 becomes "1234.50". If no row comes back, the
                // default "0.00" stays.
                HelpDirectTradeAmt = decimal.Parse(function.CheckNum(dtHelpDirectTradeAmt.Rows[0][0].ToString())).ToString("f2");
            }
            DataTable dtHelpNonDirectTradeAmt = OtherMySqlConn.dtable("select sum(HelpNonDirectTradeAmt) from TradeDaySummary  where 1=1" + where);
            if (dtHelpNonDirectTradeAmt.Rows.Count > 0)
            {
                HelpNonDirectTradeAmt = decimal.Parse(function.CheckNum(dtHelpNonDirectTradeAmt.Rows[0][0].ToString())).ToString("f2");
            }
            DataTable dtNotHelpDirectTradeAmt = OtherMySqlConn.dtable("select sum(NotHelpDirectTradeAmt) from TradeDaySummary  where 1=1" + where);
            if (dtNotHelpDirectTradeAmt.Rows.Count > 0)
            {
                NotHelpDirectTradeAmt = decimal.Parse(function.CheckNum(dtNotHelpDirectTradeAmt.Rows[0][0].ToString())).ToString("f2");
            }
            DataTable dtNotHelpNonDirectTradeAmt = OtherMySqlConn.dtable("select sum(NotHelpNonDirectTradeAmt) from TradeDaySummary  where 1=1" + where);
            if (dtNotHelpNonDirectTradeAmt.Rows.Count > 0)
            {
                NotHelpNonDirectTradeAmt = decimal.Parse(function.CheckNum(dtNotHelpNonDirectTradeAmt.Rows[0][0].ToString())).ToString("f2");
            }
            other.Add("HelpDirectTradeAmt", HelpDirectTradeAmt);
            other.Add("HelpNonDirectTradeAmt", HelpNonDirectTradeAmt);
            other.Add("NotHelpDirectTradeAmt", NotHelpDirectTradeAmt);
            other.Add("NotHelpNonDirectTradeAmt", NotHelpNonDirectTradeAmt);
            // Adds the totals under "other" next to IndexData's own keys, so the client reads the
            // page and the totals from one response.
            info.Add("other", other);
            JsonResult jsonobj = Json(info);

            return jsonobj;
        }

        /// <summary>
        /// Renders the blank add form with the caller's rights.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// Creates a record holding only the three SEO fields from the posted model, and logs under
        /// the posted Id.
        /// </summary>
        [HttpPost]
        public string Add(TradeDaySummary data)
        { 
            Dictionary<string, object> smarts = new Dictionary<string, object>(); 
            smarts.Add("SeoTitle", data.SeoTitle);
            smarts.Add("SeoKeyword", data.SeoKeyword);
            smarts.Add("SeoDescription", data.SeoDescription);  
            int sm = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("TradeDaySummary", smarts, 0, true);
            AddSysLog(data.Id.ToString(), "TradeDaySummary", "add");
            db.SaveChanges();

            return "success";
        }
        
        /// <summary>
        /// Loads the record to edit. An unknown Id gives a new empty TradeDaySummary, so the view
        /// always receives a non-null model.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            TradeDaySummary Model = db.TradeDaySummary.FirstOrDefault(m => m.Id == Id) ?? new TradeDaySummary();
            
            ViewBag.data = Model;
            return View();
        }

        /// <summary>
        /// Updates only the three SEO fields of record data.Id, leaving every other column
        /// unchanged.
        /// </summary>
        [HttpPost]
        public string Edit(TradeDaySummary data)
        { 
            Dictionary<string, object> smarts = new Dictionary<string, object>(); 
            smarts.Add("SeoTitle", data.SeoTitle);
            smarts.Add("SeoKeyword", data.SeoKeyword);
            smarts.Add("SeoDescription", data.SeoDescription);  
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeDaySummary", smarts, data.Id);
            AddSysLog(data.Id.ToString(), "TradeDaySummary", "update");

            db.SaveChanges();
            return "success";
        }
        
        /// <summary>
        /// Soft-deletes each id in a comma-separated list by setting Status to -1. The log entry is
        /// written before the loop, so it is recorded even if a later id fails int.Parse. An empty
        /// string or a value such as "3,,4" throws at the first empty piece, and ids before it stay
        /// changed.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "TradeDaySummary", "del");
            foreach(var Id_1 in Ids)
            {
                int Id_2 = int.Parse(Id_1);
                Dictionary<string, object> smarts = new Dictionary<string, object>();
                smarts.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeDaySummary", smarts, Id_2);
            }
            db.SaveChanges();
            return "success";
        }

        
        /// <summary>
        /// Same comma-separated loop as Delete, but sets Status to 1.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "TradeDaySummary", "open");
            foreach (var Id_1 in Ids)
            {
                int Id_2 = int.Parse(Id_1);
                Dictionary<string, object> smarts = new Dictionary<string, object>();
                smarts.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeDaySummary", smarts, Id_2);
            }
            db.SaveChanges();
            return "success";
        }
        
        /// <summary>
        /// Same loop, but sets Status to 0. That row still passes the Status&gt;-1 filter, so it
        /// remains visible in the list and export.
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "TradeDaySummary", "close");
            foreach (var Id_1 in Ids)
            {
                int Id_2 = int.Parse(Id_1);
                Dictionary<string, object> smarts = new Dictionary<string, object>();
                smarts.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeDaySummary", smarts, Id_2);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value for one record to AdminContentOther.Sort, then logs it.
        /// </summary>
        public string Sort(int Id,int Sort)
        {   
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("TradeDaySummary", Sort, Id);
            AddSysLog(Id.ToString(), "TradeDaySummary", "sort");

            return "success";
        }

        /// <summary>
        /// Takes URL-encoded JSON, decodes it, and parses it with LitJson into an indexable array.
        /// </summary>
        public string Import(string ExcelData)
        { 
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsondata = LitJson.JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so element 0 never produces a record. Each later element adds one
            // record stamped with the current time and is saved on its own, so a failure partway
            // through keeps the earlier rows.
            for (int i = 1; i < jsondata.Count; i++)
            { 
                LitJson.JsonData datacon = jsondata[i];
                db.TradeDaySummary.Add(
                    new TradeDaySummary()
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                    }
                );
                db.SaveChanges();
            } 
            AddSysLog("0", "TradeDaySummary", "Import");

            return "success";        
        }

        /// <summary>
        /// Builds the JSON that the client turns into a spreadsheet. It applies the same maker,
        /// name and month filters as IndexData, but has no date-range parameter.
        /// </summary>
        public JsonResult ExportExcel(TradeDaySummary data, string MakerCode, string RealName, string TradeMonthSelect)
        {
            Dictionary<string, string> newsmarts = new Dictionary<string, string>(); 
            newsmarts.Add("BrandId", "1");
            // Unlike IndexData, this sends an extra CreateDate entry to IndexData.
            newsmarts.Add("CreateDate", "3");
            newsmarts.Add("TopUserId", "0");
            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where = where + " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where = where + " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                where = where + " and TradeMonth='" + SqlEscape(TradeMonthSelect.Replace("-", "")) + "'";
            }
            // Fetches page 1 with up to 20000 rows, so larger result sets are cut off. The
            // explicit column list decides which fields reach the export, and the final false
            // differs from IndexData's true.
            Dictionary<string, object> info = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TradeDaySummary", newsmarts, "Id desc", "0", 1, 20000, where, "UserId,TopUserId,TradeDate,TradeMonth,NotHelpDirectTradeAmt,NotHelpNonDirectTradeAmt,NotHelpDirectCreditTradeAmt,NotHelpNonDirectCreditTradeAmt,NotHelpDirectQrCreditTradeAmt,NotHelpNonDirectQrCreditTradeAmt,NotHelpDirectNonQrCreditTradeAmt,NotHelpNonDirectNonQrCreditTradeAmt,NotHelpDirectDebitTradeAmt,NotHelpDirectDebitCapTradeAmt,NotHelpDirectDebitCapNum,NotHelpNonDirectDebitTradeAmt,NotHelpNonDirectDebitCapTradeAmt,NotHelpNonDirectDebitCapNum,NotHelpDirectQrDebitTradeAmt,NotHelpNonDirectQrDebitTradeAmt,NotHelpDirectNonQrDebitTradeAmt,NotHelpNonDirectNonQrDebitTradeAmt,HelpDirectTradeAmt,HelpNonDirectTradeAmt,HelpDirectCreditTradeAmt,HelpNonDirectCreditTradeAmt,HelpDirectQrCreditTradeAmt,HelpNonDirectQrCreditTradeAmt,HelpDirectNonQrCreditTradeAmt,HelpNonDirectNonQrCreditTradeAmt,HelpDirectDebitTradeAmt,HelpDirectDebitCapTradeAmt,HelpDirectDebitCapNum,HelpNonDirectDebitTradeAmt,HelpNonDirectDebitCapTradeAmt,HelpNonDirectDebitCapNum,HelpDirectQrDebitTradeAmt,HelpNonDirectQrDebitTradeAmt,HelpDirectNonQrDebitTradeAmt,HelpNonDirectNonQrDebitTradeAmt", false);
            List<Dictionary<string, object>> dataInfo = info["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> datacon in dataInfo)
            {
                int UserId = int.Parse(datacon["UserId"].ToString());
                Users uModel = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                datacon["MakerCode"] = uModel.MakerCode;
                datacon["RealName"] = uModel.RealName;
                int TopUserId = int.Parse(datacon["TopUserId"].ToString());
                Users uModel1 = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
                datacon["TopMakerCode"] = uModel1.MakerCode;
                datacon["TopRealName"] = uModel1.RealName;
                // The ids are needed for the lookups above, then removed so they do not appear as
                // export columns.
                datacon.Remove("UserId");
                datacon.Remove("TopUserId");
            }
            // Status, Info (the file name, with a timestamp taken at request time) and Obj (the
            // rows) make up the payload. Fields follows below.
            Dictionary<string, object> smarts = new Dictionary<string, object>();
            smarts.Add("Status", "1");
            smarts.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+ ".xlsx");
            smarts.Add("Obj", dataInfo);//加载数据
            // Maps each row key to its column caption. Any key in the rows that has no entry here
            // has no caption in Fields.
            Dictionary<string, object> Newfields = new Dictionary<string, object>();
            Newfields.Add("MakerCode", "创客编号");
            Newfields.Add("RealName", "创客姓名");
            Newfields.Add("TopMakerCode", "顶级创客编号");
            Newfields.Add("TopRealName", "顶级创客姓名");
            Newfields.Add("TradeDate", "交易日");
            Newfields.Add("TradeMonth", "交易月");
            Newfields.Add("NotHelpDirectTradeAmt", "直营商户交易总额(非扶持期)");
            Newfields.Add("NotHelpNonDirectTradeAmt", "非直营商户交易总额(非扶持期)");
            Newfields.Add("NotHelpDirectCreditTradeAmt", "直营贷记卡交易总额(非扶持期)");
            Newfields.Add("NotHelpNonDirectCreditTradeAmt", "非直营贷记卡交易总额(非扶持期)");
            Newfields.Add("NotHelpDirectQrCreditTradeAmt", "直营云闪付贷记卡交易额(非扶持期)");
            Newfields.Add("NotHelpNonDirectQrCreditTradeAmt", "非直营云闪付贷记卡交易额(非扶持期)");
            Newfields.Add("NotHelpDirectNonQrCreditTradeAmt", "直营非云闪付贷记卡交易额(非扶持期)");
            Newfields.Add("NotHelpNonDirectNonQrCreditTradeAmt", "非直营非云闪付贷记卡交易额(非扶持期)");
            Newfields.Add("NotHelpDirectDebitTradeAmt", "直营商户借记卡交易总额(非扶持期)");
            Newfields.Add("NotHelpDirectDebitCapTradeAmt", "直营商户借记卡封顶交易总金额(非扶持期)");
            Newfields.Add("NotHelpDirectDebitCapNum", "直营商户借记卡封顶交易总数(非扶持期)");
            Newfields.Add("NotHelpNonDirectDebitTradeAmt", "非直营商户借记卡交易总额(非扶持期)");
            Newfields.Add("NotHelpNonDirectDebitCapTradeAmt", "非直营商户借记卡封顶交易总金额(非扶持期)");
            Newfields.Add("NotHelpNonDirectDebitCapNum", "非直营商户借记卡封顶交易总数(非扶持期)");
            Newfields.Add("NotHelpDirectQrDebitTradeAmt", "直营云闪付非封顶借记卡(非扶持期)");
            Newfields.Add("NotHelpNonDirectQrDebitTradeAmt", "非直营云闪付非封顶借记卡(非扶持期)");
            Newfields.Add("NotHelpDirectNonQrDebitTradeAmt", "直营非云闪付非封顶借记卡(非扶持期)");
            Newfields.Add("NotHelpNonDirectNonQrDebitTradeAmt", "非直营非云闪付非封顶借记卡(非扶持期)");
            Newfields.Add("HelpDirectTradeAmt", "直营商户交易总额(扶持期)");
            Newfields.Add("HelpNonDirectTradeAmt", "非直营商户交易总额(扶持期)");
            Newfields.Add("HelpDirectCreditTradeAmt", "直营贷记卡交易总额(扶持期)");
            Newfields.Add("HelpNonDirectCreditTradeAmt", "非直营贷记卡交易总额(扶持期)");
            Newfields.Add("HelpDirectQrCreditTradeAmt", "直营云闪付贷记卡交易额(扶持期)");
            Newfields.Add("HelpNonDirectQrCreditTradeAmt", "非直营云闪付贷记卡交易额(扶持期)");
            Newfields.Add("HelpDirectNonQrCreditTradeAmt", "直营非云闪付贷记卡交易额(扶持期)");
            Newfields.Add("HelpNonDirectNonQrCreditTradeAmt", "非直营非云闪付贷记卡交易额(扶持期)");
            Newfields.Add("HelpDirectDebitTradeAmt", "直营商户借记卡交易总额(扶持期)");
            Newfields.Add("HelpDirectDebitCapTradeAmt", "直营商户借记卡封顶交易总金额(扶持期)");
            Newfields.Add("HelpDirectDebitCapNum", "直营商户借记卡封顶交易总数(扶持期)");
            Newfields.Add("HelpNonDirectDebitTradeAmt", "非直营商户借记卡交易总额(扶持期)");
            Newfields.Add("HelpNonDirectDebitCapTradeAmt", "非直营商户借记卡封顶交易总金额(扶持期)");
            Newfields.Add("HelpNonDirectDebitCapNum", "非直营商户借记卡封顶交易总数(扶持期)");
            Newfields.Add("HelpDirectQrDebitTradeAmt", "直营云闪付非封顶借记卡(扶持期)");
            Newfields.Add("HelpNonDirectQrDebitTradeAmt", "非直营云闪付非封顶借记卡(扶持期)");
            Newfields.Add("HelpDirectNonQrDebitTradeAmt", "直营非云闪付非封顶借记卡(扶持期)");
            Newfields.Add("HelpNonDirectNonQrDebitTradeAmt", "非直营非云闪付非封顶借记卡(扶持期)");
            smarts.Add("Fields", Newfields);
            AddSysLog("0", "TradeDaySummary", "ExportExcel");
            JsonResult jsonobj = Json(smarts);
            return jsonobj;
        }

        /// <summary>
        /// Doubles backslashes first, then single quotes, so a'b becomes a''b inside the quoted
        /// literals above. Doing the backslashes first keeps the quote step from having its output
        /// re-escaped. A null input comes back as null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }

}

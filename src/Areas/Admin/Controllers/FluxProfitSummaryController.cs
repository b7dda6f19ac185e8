/*
 * Serves an admin page for monthly flux profit summary rows. It lists them with filters, adds and
 * edits them, changes their status in bulk, imports them from JSON and exports them as Excel data.
 * IndexData and ExportExcel build the same SQL condition string from the request filters. They
 * pass it to Library.AdminContentOther to fetch rows, then add the maker code and real name of
 * each row's user and top user. IndexData also feeds that condition into two raw totals queries.
 * Those run through the static Library.OtherMySqlConn connection string, which the constructor
 * sets on each construction.
 */
using LitJson;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class FluxProfitSummaryController : BaseController
    {
        public FluxProfitSummaryController(
           IHttpContextAccessor accessor,
           Microsoft.Extensions.Logging.ILogger<BaseController> logger,
           Microsoft.Extensions.Options.IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // The totals queries in IndexData use this static connection string, so it must be set
            // before any action runs; every controller instance overwrites it with the same
            // configured value.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// The incoming model is not used; the view only gets the permission info and the caller's
        /// right string.
        /// </summary>
        public IActionResult Index(FluxProfitSummary data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of rows plus an "other" entry holding two totals; filter strings are
        /// escaped with SqlEscape, and numeric filters are appended only when they parse as
        /// integers.
        /// </summary>
        public JsonResult IndexData(FluxProfitSummary data, string MakerCode, string RealName, string TopMakerCode, string TopRealName, string TradeMonthSelect, string CheckStatusSelect, int page = 1, int limit = 30)
        {

            Dictionary<string, string> sort = new Dictionary<string, string>();
            // Every condition starts with Status>-1, so rows soft-deleted by Delete (Status -1)
            // never appear.
            string cdt = " and Status>-1";//1.状态为1(2020.01.17决议，后台不再管状态)
            if (!string.IsNullOrEmpty(MakerCode))
            {
                cdt += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                cdt += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopMakerCode))
            {
                cdt += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(TopMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopRealName))
            {
                cdt += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(TopRealName) + "')";
            }
            // Dashes are stripped before parsing, so year-month text like "1234-56" becomes 123456
            // and is compared to TradeMonth as a number; text that still fails to parse adds no
            // filter.
            if (!string.IsNullOrEmpty(TradeMonthSelect) && int.TryParse(TradeMonthSelect.Replace("-", ""), out int tradeMonth))
            {
                cdt += " and TradeMonth=" + tradeMonth;
            }
            // A non-numeric CheckStatusSelect adds no filter rather than failing the request.
            if (!string.IsNullOrEmpty(CheckStatusSelect) && int.TryParse(CheckStatusSelect, out int checkStatus))
            {
                cdt += " and CheckStatus=" + checkStatus;
            }
            // Fetches page `page` of size `limit` ordered by Id descending, with cdt appended as
            // the extra WHERE condition.
            Dictionary<string, object> dic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("FluxProfitSummary", sort, "Id desc", "0", page, limit, cdt);
            //添加
            var data1 = dic["data"] as List<Dictionary<string, object>>;
            // Each row costs two user lookups; a missing user falls back to an empty Users object,
            // so its code and name columns come out with default values instead of throwing.
            foreach (Dictionary<string, object> dr in data1)
            {
                int UserId = int.Parse(dr["UserId"].ToString());
                Users userInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                dr["MakerCode"] = userInfo.MakerCode;
                dr["RealName"] = userInfo.RealName;

                int TopUserId = int.Parse(dr["TopUserId"].ToString());
                Users userTopInfo = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                dr["TopMakerCode"] = userTopInfo.MakerCode;
                dr["TopRealName"] = userTopInfo.RealName;
                // Only 0 and 1 are mapped to labels; any other value stays as the raw number, and
                // int.Parse throws if the column is empty.
                int MerUserType = int.Parse(dr["MerUserType"].ToString());
                if (MerUserType == 0) dr["MerUserType"] = "非商户型创客";
                if (MerUserType == 1) dr["MerUserType"] = "商户型创客";

                // Same mapping rule: 0 and 1 become status labels, other numbers pass through
                // unchanged.
                int CheckStatus = int.Parse(dr["CheckStatus"].ToString());
                if (CheckStatus == 0) dr["CheckStatus"] = "初始";
                if (CheckStatus == 1) dr["CheckStatus"] = "已验证和同步";
            }

            Dictionary<string, object> dicOther = new Dictionary<string, object>();
            string spenddata = "0.00";
            string fulxProfitdata = "0.00";
            //交易笔数
            DataTable dt = Library.OtherMySqlConn.dtable("select count(0) from FluxProfitSummary where (BrandId=3 or BrandId=5)" + cdt);
            if (dt.Rows.Count > 0)
            {
                // The count is formatted with two decimals like the amount, so a count of 7 is
                // sent as "7.00".
                spenddata = decimal.Parse(Library.function.CheckNum(dt.Rows[0][0].ToString())).ToString("f2");
            }

            //流量分润总金额
            dt = Library.OtherMySqlConn.dtable("select sum(FluxProfitAmt) from FluxProfitSummary where (BrandId=3 or BrandId=5)" + cdt);
            if (dt.Rows.Count > 0)
            {
                fulxProfitdata = decimal.Parse(Library.function.CheckNum(dt.Rows[0][0].ToString())).ToString("f2");
            }

            dicOther.Add("TradeCount", spenddata);
            dicOther.Add("FluxProfit", fulxProfitdata);
            // Adds the totals under "other" next to the paging data already in dic, so the client
            // gets the page and the totals in one response.
            dic.Add("other", dicOther);
            JsonResult result = Json(dic);
            return result;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(FluxProfitSummary data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            //页面SEO优化
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            int id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("FluxProfitSummary", dic);
            AddSysLog(data.Id.ToString(), "FluxProfitSummary", "add");
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id yields a blank FluxProfitSummary, so the view renders an empty form
            // instead of failing.
            FluxProfitSummary data = db.FluxProfitSummary.Where(m => m.Id == Id).FirstOrDefault() ?? new FluxProfitSummary();

            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(FluxProfitSummary data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            //页面SEO优化
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            // Updates only the SEO fields of the record with data.Id and leaves the summary
            // columns untouched.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("FluxProfitSummary", dic, data.Id);
            AddSysLog(data.Id.ToString(), "FluxProfitSummary", "update");
            db.SaveChanges();
            return "success";
        }
        #region 删除，开启，关闭，排序
        #region 删除
        /// <summary>
        /// Soft delete: Id is a comma-separated list such as "3,8", and each entry gets Status -1,
        /// which hides it from IndexData and ExportExcel. The log entry is written before the loop,
        /// and int.Parse throws on a non-numeric entry partway through the list.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "FluxProfitSummary", "del");
            foreach (string id in ids)
            {
                int ID = int.Parse(id);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("FluxProfitSummary", dic, ID);

            }
            db.SaveChanges();
            return "success";
        }
        #endregion
        #region 开启
        /// <summary>
        /// Sets Status 1 for each comma-separated id, with the same parsing rules as Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "FluxProfitSummary", "open");
            foreach (string id in ids)
            {
                int ID = int.Parse(id);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("FluxProfitSummary", dic, ID);
            }

            db.SaveChanges();
            return "success";
        }
        #endregion
        #region 关闭
        /// <summary>
        /// Sets Status 0 for each comma-separated id; closed rows still match Status&gt;-1 and stay
        /// listed.
        /// </summary>
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "FluxProfitSummary", "close");
            foreach (string id in ids)
            {
                int ID = int.Parse(id);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("FluxProfitSummary", dic, ID);
            }

            db.SaveChanges();
            return "success";
        }
        #endregion
        #region 排序
        public string Sort(int Id, int Sort)
        {
            // Passes the new sort value for one record to the shared helper; nothing is saved
            // through db here.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("FluxProfitSummary", Sort, Id);
            AddSysLog(Id.ToString(), "FluxProfitSummary", "sort");
            return "success";
        }
        #endregion
        #endregion
        #region Excel导入导出

        #region 导入

        /// <summary>
        /// ExcelData arrives URL-encoded JSON: an array of rows whose first row holds the field
        /// names.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData jd = JsonMapper.ToObject(ExcelData);
            //从1开始 第0行数据为字段
            for (int i = 1; i < jd.Count; i++)
            {
                JsonData rows = jd[i];  //从0开始  第一列数据为序号
                FluxProfitSummary modal = new FluxProfitSummary();
                modal.CreateDate = DateTime.Now;
                modal.UpdateDate = DateTime.Now;
                db.FluxProfitSummary.Add(modal);
                // Saving inside the loop commits each row separately, so an exception partway
                // leaves the earlier rows stored.
                db.SaveChanges();
            }

            AddSysLog("0", "FluxProfitSummary", "Import");
            return "success";
        }
        #endregion
        #region 导出
        /// <summary>
        /// Builds the same condition as IndexData. It fetches up to 20000 rows with a fixed column
        /// list in one page and returns them with a file name and header labels for the client to
        /// build the spreadsheet.
        /// </summary>
        public JsonResult ExportExcel(FluxProfitSummary data,string MakerCode, string RealName, string TopMakerCode, string TopRealName, string TradeMonthSelect, string CheckStatusSelect)
        {

            Dictionary<string, string> sort = new Dictionary<string, string>();
            string cdt = " and Status>-1";//1.状态为1(2020.01.17决议，后台去掉状态)
            if (!string.IsNullOrEmpty(MakerCode))
            {
                cdt += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                cdt += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopMakerCode))
            {
                cdt += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(TopMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopRealName))
            {
                cdt += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(TopRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TradeMonthSelect) && int.TryParse(TradeMonthSelect.Replace("-", ""), out int tradeMonth))
            {
                cdt += " and TradeMonth=" + tradeMonth;
            }
            if (!string.IsNullOrEmpty(CheckStatusSelect) && int.TryParse(CheckStatusSelect, out int checkStatus))
            {
                cdt += " and CheckStatus=" + checkStatus;
            }

            // Page 1 with limit 20000 caps the export; the column list limits which fields the
            // rows carry.
            Dictionary<string, object> dic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("FluxProfitSummary", sort, "Id desc", "0", 1, 20000, cdt, "UserId,TopUserId,TradeMonth,MerUserType,FluxProfitAmt,FluxTradeNum,CheckStatus", false);
            var data1 = dic["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> dr in data1)
            {
                int UserId = int.Parse(dr["UserId"].ToString());
                Users userInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                dr["MakerCode"] = userInfo.MakerCode;
                dr["RealName"] = userInfo.RealName;

                int TopUserId = int.Parse(dr["TopUserId"].ToString());
                Users userTopInfo = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                dr["TopMakerCode"] = userTopInfo.MakerCode;
                dr["TopRealName"] = userTopInfo.RealName;
                int MerUserType = int.Parse(dr["MerUserType"].ToString());
                if (MerUserType == 0) dr["MerUserType"] = "非商户型创客";
                if (MerUserType == 1) dr["MerUserType"] = "商户型创客";

                int CheckStatus = int.Parse(dr["CheckStatus"].ToString());
                if (CheckStatus == 0) dr["CheckStatus"] = "初始";
                if (CheckStatus == 1) dr["CheckStatus"] = "已验证和同步";

                // The raw ids are dropped once they have been turned into codes and names, so the
                // exported rows keep only the labelled columns.
                dr.Remove("UserId");
                dr.Remove("TopUserId");
            }

            Dictionary<string, object> dcreturn = new Dictionary<string, object>();
            dcreturn.Add("Status", "1");
            // The file name includes the current time down to seconds, so exports made at
            // different times get different names.
            dcreturn.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");

            dcreturn.Add("Obj", data1);
            // Maps each row key to its Chinese column header; a key missing here would have no
            // header in the export.
            Dictionary<string, object> fieldreturn = new Dictionary<string, object>();
            fieldreturn.Add("MakerCode", "创客编号");
            fieldreturn.Add("RealName", "创客姓名");
            fieldreturn.Add("TopMakerCode", "顶级创客编号");
            fieldreturn.Add("TopRealName", "顶级创客姓名");
            fieldreturn.Add("TradeMonth", "交易月");
            fieldreturn.Add("MerUserType", "商户创客类型");
            fieldreturn.Add("FluxProfitAmt", "流量分润总金额(元)");
            fieldreturn.Add("FluxTradeNum", "流量卡交易分佣笔数");
            fieldreturn.Add("CheckStatus", "同步账户状态");
            dcreturn.Add("Fields", fieldreturn);
            AddSysLog("0", "FluxProfitSummary", "ExportExcel");
            return Json(dcreturn);
        }
        #endregion
        #endregion

        /// <summary>
        /// Doubles each backslash and each single quote so the value stays inside a quoted MySQL
        /// string literal; for example O'Brien becomes O''Brien and a\b becomes a\\b. A null value
        /// throws, but the callers only pass non-empty strings.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }

}

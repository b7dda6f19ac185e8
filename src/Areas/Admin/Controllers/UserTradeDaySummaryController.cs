/*
 * Serves the admin pages for daily trade summary records. IndexData turns filter parameters into
 * one SQL condition string and pages rows through AdminContentOther. It then adds each row's user
 * maker code, real name and brand info, and attaches totals from two sum queries: one over 'self'
 * rows and one over 'team' rows. The write actions pass field dictionaries to AdminContentOther
 * and record each action with AddSysLog. ExportExcel reuses the same filter pattern with a fixed
 * column list and a header map. The constructor sets the static OtherMySqlConn connection string,
 * which the sum queries in IndexData rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using LitJson;
using System.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using Library;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]

    [Route("Admin/[controller]/[action]")]
    public class UserTradeDaySummaryController : BaseController
    {
        public UserTradeDaySummaryController(IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger,setting)
        {
            // The connection string is static, so it is shared by every OtherMySqlConn caller;
            // each new controller sets it again from the same setting before any action runs.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value can sit inside a single-quoted SQL
        /// literal, e.g. O'Brien becomes O''Brien and a\b becomes a\\b.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public IActionResult Index(TradeDaySummary data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // The product list fills the brand selector in the view.
            var Products = db.KqProducts.OrderBy(m => m.Id).ToList();
            ViewBag.Brands = Products;
            return View();
        }

        /// <summary>
        /// Every filter fragment starts with " and", because the same string is appended both to
        /// the paged query and after "where SeoTitle=..." in the sum queries below. The fixed " and
        /// Status&gt;-1" hides rows that Delete marked with -1.
        /// </summary>
        public JsonResult IndexData(TradeDaySummary data, string MakerCode, string RealName, string TradeMonthSelect, string TradeDateSelect, string BrandId, int page=1,int limit=30)
        {
            Dictionary<string, string> order = new Dictionary<string, string>();
            order.Add("BrandId", "0");

           
            

            //搜索条件处理
            string conditions = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // Matches users through the UserForMakerCode lookup table rather than a column on
                // TradeDaySummary.
                conditions += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";

            }

            if (!string.IsNullOrEmpty(RealName))
            {
                conditions += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";

            }

            if (!string.IsNullOrEmpty(BrandId))
            {
                conditions += " and BrandId ='" + SqlEscape(BrandId) + "'";

            }

            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                // The picker sends a dashed month; stripping the dashes turns YYYY-MM into YYYYMM
                // to match the stored TradeMonth.
                conditions += " and TradeMonth='" + SqlEscape(TradeMonthSelect.Replace("-", "")) + "'";

            }


            if (!string.IsNullOrEmpty(TradeDateSelect))
            {
                // Expects "begin - end" with a space-dash-space separator; each side then loses
                // its dashes (YYYY-MM-DD becomes YYYYMMDD), and both bounds are compared
                // inclusively as strings. Input without the separator has no second element, so
                // TradeDate[1] throws.
                string[] TradeDate = TradeDateSelect.Split(new string[] { " - " }, StringSplitOptions.None);
                string TradeDateBegin = TradeDate[0].Replace("-", "");
                string TradeDateEnd = TradeDate[1].Replace("-", "");

                conditions += " and TradeDate>='" + SqlEscape(TradeDateBegin) + "' and TradeDate<='" + SqlEscape(TradeDateEnd) + "' ";

            }


            //返回的数据
            Dictionary<string, object> dic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TradeDaySummary", order, "Id desc", "0", page, limit, conditions);

            //重构 需要JOIN的数据
            List<Dictionary<string, object>> ListData = dic["data"] as List<Dictionary<string, object>>;
            // Each row costs one user query plus one brand lookup. A missing user falls back to an
            // empty Users, so MakerCode and RealName get that object's defaults instead of
            // failing. BrandId is overwritten with the brand info.
            foreach (var o in ListData) {

                // Throws if a row's UserId is missing or not numeric.
                int UserId = int.Parse(o["UserId"].ToString());
                var UserObj = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                o["MakerCode"]= UserObj.MakerCode;
                o["RealName"] = UserObj.RealName;
                o["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(o["BrandId"].ToString()));
            }




            Dictionary<string, object> info = new Dictionary<string, object>();
            // The "0.00" defaults survive only if dtable returns no rows. A sum with no GROUP BY
            // still returns one row, with NULL when nothing matches, and DBNull then prints as an
            // empty string.
            string HelpDirectTradeAmt = "0.00";
            string NotHelpDirectTradeAmt = "0.00";
            string HelpDirectDebitTradeAmt = "0.00";
            string NotHelpDirectDebitTradeAmt = "0.00";
            string HelpNonDirectTradeAmt = "0.00";
            string NotHelpNonDirectTradeAmt = "0.00";
            string HelpNonDirectDebitTradeAmt = "0.00";
            string NotHelpNonDirectDebitTradeAmt = "0.00";
            // Direct ('self') rows contribute only the four Direct columns; the filters apply
            // because conditions is appended after the where clause.
            System.Data.DataTable dt = OtherMySqlConn.dtable("select sum(HelpDirectTradeAmt),sum(NotHelpDirectTradeAmt),sum(HelpDirectDebitTradeAmt),sum(NotHelpDirectDebitTradeAmt) from TradeDaySummary where SeoTitle='self' " + conditions);
            if (dt.Rows.Count > 0)
            {
                HelpDirectTradeAmt = dt.Rows[0][0].ToString();
                NotHelpDirectTradeAmt = dt.Rows[0][1].ToString();
                HelpDirectDebitTradeAmt = dt.Rows[0][2].ToString();
                NotHelpDirectDebitTradeAmt = dt.Rows[0][3].ToString();
            
            }
            // Team rows contribute only the four NonDirect columns; dt is reused for this second
            // query.
            dt = OtherMySqlConn.dtable("select sum(HelpNonDirectTradeAmt),sum(NotHelpNonDirectTradeAmt),sum(HelpNonDirectDebitTradeAmt),sum(NotHelpNonDirectDebitTradeAmt) from TradeDaySummary where SeoTitle='team' " + conditions);
            if (dt.Rows.Count > 0)
            {
                HelpNonDirectTradeAmt = dt.Rows[0][0].ToString();
                NotHelpNonDirectTradeAmt = dt.Rows[0][1].ToString();
                HelpNonDirectDebitTradeAmt = dt.Rows[0][2].ToString();
                NotHelpNonDirectDebitTradeAmt = dt.Rows[0][3].ToString();

            }

            info.Add("HelpDirectTradeAmt", HelpDirectTradeAmt);
            info.Add("NotHelpDirectTradeAmt", NotHelpDirectTradeAmt);
            info.Add("HelpDirectDebitTradeAmt", HelpDirectDebitTradeAmt);
            info.Add("NotHelpDirectDebitTradeAmt", NotHelpDirectDebitTradeAmt);
            info.Add("HelpNonDirectTradeAmt", HelpNonDirectTradeAmt);
            info.Add("NotHelpNonDirectTradeAmt", NotHelpNonDirectTradeAmt);
            info.Add("HelpNonDirectDebitTradeAmt", HelpNonDirectDebitTradeAmt);
            info.Add("NotHelpNonDirectDebitTradeAmt", NotHelpNonDirectDebitTradeAmt);
            // The totals travel under "other" next to the paged rows, so the page can show sums
            // for the whole filtered set, not just the current page.
            dic.Add("other", info);

            return Json(dic);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(TradeDaySummary data)
        {

            Dictionary<string, object> fields = new Dictionary<string, object>();
            // Only the three Seo fields are written; other columns keep whatever
            // AdminContentOther.Add gives them.
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);
            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("TradeDaySummary", fields);
            AddSysLog(data.Id.ToString(), "TradeDaySummary", "add");
            // SaveChanges runs on the EF context after AdminContentOther has done the insert.
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id yields an empty model, so the form renders blank rather than failing.
            TradeDaySummary data = db.TradeDaySummary.Where(m => m.Id == Id).FirstOrDefault() ?? new MySystem.Models.TradeDaySummary();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(TradeDaySummary data)
        {


            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);
            // Updates only the three Seo fields of the row with data.Id.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeDaySummary", fields, data.Id);
            AddSysLog(data.Id.ToString(), "TradeDaySummary", "update");
            db.SaveChanges();
            return "success";
        }


        #region 操作
        //删除操作
        public string Delete(string Id)
        {
           
            // Id is a comma-separated list, e.g. "3,7,9" gives three edits. Any piece that is not
            // an integer, such as the empty piece in "3,,9", makes int.Parse throw after AddSysLog
            // has already been called.
            string[] list = Id.Split(',');
            AddSysLog(Id, "TradeDaySummary", "del");
            foreach (string i in list)
            {
                int key = int.Parse(i);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                // Status -1 is a soft delete: the row remains, but the Status>-1 filter in
                // IndexData and ExportExcel hides it.
                fields.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeDaySummary", fields, key);
            }
            db.SaveChanges();

            return "success";
        }


        //公开操作
        public string Open(string Id)
        {
            
            string[] list = Id.Split(',');
            AddSysLog(Id, "TradeDaySummary", "open");
            foreach (string i in list)
            {
                int key = int.Parse(i);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                // Status 1 marks a row open; open rows stay visible in the listing.
                fields.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeDaySummary", fields, key);
            }
            db.SaveChanges();

            return "success";
        }


        //关闭操作
        public string Close(string Id)
        {
            
            string[] list = Id.Split(',');
            AddSysLog(Id, "TradeDaySummary", "close");
            foreach (string i in list)
            {
                int key = int.Parse(i);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                // Status 0 marks a row closed, which is still above -1, so closed rows stay in the
                // listing and the export.
                fields.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeDaySummary", fields, key);
            }
            db.SaveChanges();

            return "success";
        }


        //排序操作
        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value and row Id to AdminContentOther.Sort; unlike the other
            // actions, no SaveChanges follows.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("TradeDaySummary", Sort, Id);
            AddSysLog(Id.ToString(), "TradeDaySummary", "sort");
            return "success";
        }


        //导入操作


        public string Import(string ExcelData) {
            // The spreadsheet arrives URL-encoded JSON and is decoded before parsing into an array
            // of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData dtData = JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so the first array element, the header row, is skipped; a
            // sheet with only a header adds nothing.
            for (int i = 1; i < dtData.Count; i++)
            {
                JsonData dr = dtData[i];
                    // Each new record gets only its timestamps and is saved in its own
                    // SaveChanges, so an exception part-way leaves the earlier rows stored.
                    db.TradeDaySummary.Add(new MySystem.Models.TradeDaySummary
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now
                    });
                    db.SaveChanges();

            }
            AddSysLog("0", "TradeDaySummary", "Import");
            return "success";
        }


        /// <summary>
        /// Uses the same maker code, real name and month filters as IndexData, but has no brand or
        /// date-range filter.
        /// </summary>
        public JsonResult ExportExcel(TradeDaySummary data,string MakerCode, string RealName, string TradeMonthSelect)
        {
            Dictionary<string, string> order = new Dictionary<string, string>();
            order.Add("CreateDate", "3");

            order.Add("BrandId", "0");


            //搜索条件处理
            string conditions = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                conditions += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";

            }

            if (!string.IsNullOrEmpty(RealName))
            {
                conditions += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";

            }


            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                conditions += " and TradeMonth='" + SqlEscape(TradeMonthSelect.Replace("-", "")) + "'";

            }


            //返回的数据
            Dictionary<string, object> dic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TradeDaySummary", order, "Id desc", "0", 1, 20000, conditions,
                "UserId,TradeDate,TradeMonth,BrandId,HelpDirectTradeAmt,NotHelpDirectTradeAmt,HelpDirectDebitTradeAmt,NotHelpDirectDebitTradeAmt,HelpNonDirectTradeAmt,NotHelpNonDirectTradeAmt,HelpNonDirectDebitTradeAmt,NotHelpNonDirectDebitTradeAmt,SeoTitle", false);

            List<Dictionary<string, object>> Alldata = dic["data"] as List<Dictionary<string, object>>;
          
            foreach (var o in Alldata)
            {



                int UserId = int.Parse(o["UserId"].ToString());
                var UserObj = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                o["MakerCode"] = UserObj.MakerCode;
                o["RealName"] = UserObj.RealName;
                o["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(o["BrandId"].ToString()));
                // UserId is removed only after it has been used for the user lookup, so it never
                // reaches the spreadsheet.
                o.Remove("UserId");

                // "self" becomes 直营 (direct); every other value, including "team", becomes 非直营
                // (non-direct).
                o["SeoTitle"] = o["SeoTitle"].ToString() == "self" ? "直营":"非直营" ;
            }


            //写入标题和内容
            Dictionary<string, object> finaldata = new Dictionary<string, object>();
            finaldata.Add("Status", "1");
            // The file name carries the export time formatted as yyyy-MM-ddTHH:mm:ss.
            finaldata.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            finaldata.Add("Obj", Alldata);

            //标题头对应
            Dictionary<string, object> title = new Dictionary<string, object>();
            // Maps each row key to its Chinese column header: the selected columns plus the
            // MakerCode and RealName added in the loop.
            title.Add("MakerCode", "创客编号");
            title.Add("RealName", "创客姓名");
            title.Add("TradeDate", "交易日");
            title.Add("TradeMonth", "交易月");
            title.Add("BrandId", "品牌");
            title.Add("SeoTitle", "交易类型");
            title.Add("HelpDirectTradeAmt", "扶持期直营贷记卡交易");
            title.Add("NotHelpDirectTradeAmt", "稳定期直营贷记卡交易");
            title.Add("HelpDirectDebitTradeAmt", "扶持期直营借记卡交易");
            title.Add("NotHelpDirectDebitTradeAmt", "稳定期直营借记卡交易");
            title.Add("HelpNonDirectTradeAmt", "扶持期非直营贷记卡交易");
            title.Add("NotHelpNonDirectTradeAmt", "稳定期非直营贷记卡交易");
            title.Add("HelpNonDirectDebitTradeAmt", "扶持期非直营借记卡交易");
            title.Add("NotHelpNonDirectDebitTradeAmt", "稳定期非直营借记卡交易");
            finaldata.Add("Fields", title);

            AddSysLog("0", "TradeDaySummary", "ExportExcel");
            return Json(finaldata);
        }
        #endregion
    }
}

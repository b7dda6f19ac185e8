/*
 * Admin MVC controller for monthly trade-summary records. IndexData and ExportExcel build the same
 * SQL filter text from the query inputs and pass it to AdminContentOther.IndexData. They then fill
 * in each returned row with brand info, the user's MakerCode and RealName looked up in db.Users,
 * and a text label for StatType. Add and Edit write only the three Seo fields. Delete, Open and
 * Close set Status to -1, 1 or 0 on a comma-separated id list, and the listing filter Status>-1
 * keeps deleted rows out of view. Each write action records an entry through AddSysLog.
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

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 商户每月交易金额统计表
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserTradeMonthSummaryController : BaseController
    {
        public UserTradeMonthSummaryController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // OtherMySqlConn.connstr is kept per request, so it is set for this request
            // each time this controller is created.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles each backslash and each single quote so the value can sit inside a '...' SQL
        /// literal; for example a\b'c becomes a\\b''c. Neither replacement adds the other's
        /// character, so their order does not change the result.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Only sets view data and the brand list, ordered by Id; the table rows are fetched
        /// afterwards through IndexData.
        /// </summary>
        public IActionResult Index(UserTradeMonthSummary data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            
            List<KqProducts> KqProductsList = db.KqProducts.OrderBy(m => m.Id).ToList();
            ViewBag.Brands = KqProductsList;

            return View();
        }

        /// <summary>
        /// Every filter fragment starts with " and ", so any mix of the optional inputs can be
        /// concatenated onto the base Status&gt;-1 condition.
        /// </summary>
        public JsonResult IndexData(UserTradeMonthSummary data, string MakerCode, string RealName, string StatTypeSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            Dictionary<string, string> Worder = new Dictionary<string, string>();
            Worder.Add("BrandId", "1");
            string Where = " and Status>-1";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                Where = Where + " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                Where = Where + " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatTypeSelect))
            {
                // int.Parse throws FormatException on non-numeric input, so only an integer is
                // ever spliced into the SQL here.
                Where = Where+" and StatType="+ int.Parse(StatTypeSelect);
            }

            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // Only the part before " - " is used; it is expected as year-month, and "-01
                // 00:00:00" is appended to it. This gives the half-open range [first of that
                // month, first of the next month). AddMonths rolls December over into January of
                // the following year.
                string[] CreateDateArr = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                DateTime MonthStartDT = DateTime.Parse(CreateDateArr[0] + "-01 00:00:00");
                DateTime NextMonthDT = MonthStartDT.AddMonths(1);
                Where = Where + " and CreateDate>='"+ MonthStartDT.ToString("yyyy-MM-dd HH:mm:ss") + "' and CreateDate<'"+ NextMonthDT.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            //取得数据集
            Dictionary<string, object> jarr = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserTradeMonthSummary", Worder, "Id desc", "0", page, limit, Where);
            // The as cast yields null if "data" is not a list of row dictionaries.
            List<Dictionary<string, object>> jarrPage = jarr["data"] as List<Dictionary<string, object>>;
            
            foreach (Dictionary<string, object> itemObj in jarrPage)
            {
                // Overwrites the numeric BrandId in place with the lookup result, so later code in
                // this loop can no longer read the id from the row.
                itemObj["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(itemObj["BrandId"].ToString()));

                int UserId = int.Parse(itemObj["UserId"].ToString());
                // A missing user falls back to a new Users object, so the row gets that object's
                // default MakerCode and RealName instead of throwing.
                Users UsersInfo = db.Users.FirstOrDefault(m => m.Id == UserId)??new Users();
                itemObj["MakerCode"] = UsersInfo.MakerCode;
                itemObj["RealName"] = UsersInfo.RealName;

                // Only 0 and 1 are turned into labels; any other StatType stays as the stored
                // number.
                int StatType = int.Parse(itemObj["StatType"].ToString());
                if (StatType == 0)
                    itemObj["StatType"] = "直营商户交易统计";
                if (StatType == 1)
                    itemObj["StatType"] = "团队交易统计";
            }

            return Json(jarr);
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(UserTradeMonthSummary data)
        {
            Dictionary<string, object> record = new Dictionary<string, object>();
            record.Add("SeoTitle", data.SeoTitle);
            record.Add("SeoKeyword", data.SeoKeyword);
            record.Add("SeoDescription", data.SeoDescription);
            

            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserTradeMonthSummary", record);
            AddSysLog(data.Id.ToString(), "UserTradeMonthSummary", "add");
            db.SaveChanges();

            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id yields an empty entity, so the edit view renders with blank values
            // instead of failing.
            var data = db.UserTradeMonthSummary.FirstOrDefault(m => m.Id == Id) ?? new UserTradeMonthSummary();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(UserTradeMonthSummary data)
        {
            Dictionary<string, object> record = new Dictionary<string, object>();
            record.Add("SeoTitle", data.SeoTitle);
            record.Add("SeoKeyword", data.SeoKeyword);
            record.Add("SeoDescription", data.SeoDescription);
            
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserTradeMonthSummary", record, data.Id);
            AddSysLog(data.Id.ToString(), "UserTradeMonthSummary", "update");
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Soft delete: sets Status to -1, which the Status&gt;-1 filter in IndexData and
        /// ExportExcel excludes. The log entry covers the whole id string and is written before the
        /// loop. A non-numeric item throws partway through, after the earlier ids have already been
        /// passed to Edit.
        /// </summary>
        public string Delete(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "UserTradeMonthSummary", "del");
            foreach (string item in IdArr)
            {
                int ids = int.Parse(item);
                Dictionary<string, object> record = new Dictionary<string, object>();
                record.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserTradeMonthSummary", record, ids);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 1; the rows remain visible in the listing.
        /// </summary>
        public string Open(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "UserTradeMonthSummary", "open");
            foreach (string item in IdArr)
            {
                int ids = int.Parse(item);
                Dictionary<string, object> record = new Dictionary<string, object>();
                record.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserTradeMonthSummary", record, ids);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 0, which still passes the Status&gt;-1 filter, so closed rows stay
        /// listed.
        /// </summary>
        public string Close(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "UserTradeMonthSummary", "close");
            foreach (string item in IdArr)
            {
                int ids = int.Parse(item);
                Dictionary<string, object> record = new Dictionary<string, object>();
                record.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserTradeMonthSummary", record, ids);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Reordering is left entirely to AdminContentOther.Sort; this action does not call
        /// db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserTradeMonthSummary", Sort, Id);
            AddSysLog(Id.ToString(), "UserTradeMonthSummary", "sort");
            return "success";
        }

        /// <summary>
        /// Expects URL-encoded JSON holding an array of rows. Index 0 is skipped, so an array with
        /// zero or one element adds nothing. Each later row adds one record carrying only
        /// CreateDate and UpdateDate, saved at once with its own SaveChanges call.
        /// </summary>
        public string Import(string ExcelData)
        {
            //保存数据到数据库
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData obj = LitJson.JsonMapper.ToObject(ExcelData);
            int rows = obj.Count;
            for (int i = 1; i < rows; i++)
            {
                LitJson.JsonData cellJson = obj[i];//取出每个单元格的值

                UserTradeMonthSummary itemObj = new UserTradeMonthSummary();
                itemObj.CreateDate = DateTime.Now;
                itemObj.UpdateDate = DateTime.Now;
                db.UserTradeMonthSummary.Add(itemObj);
                db.SaveChanges();
            }

            AddSysLog("0", "UserTradeMonthSummary", "Import");
            return "success";
        }

        /// <summary>
        /// Uses the same filter rules as IndexData, but asks for page 1 with a limit of 20000, so
        /// at most that many rows are exported. It also passes an explicit column list.
        /// </summary>
        public JsonResult ExportExcel(UserTradeMonthSummary data, string MakerCode, string RealName, string StatTypeSelect, string CreateDateData)
        {
            Dictionary<string, string> Worder = new Dictionary<string, string>();
            Worder.Add("BrandId", "1");
            string Where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                Where = Where + " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                Where = Where + " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatTypeSelect))
            {
                Where = Where + " and StatType=" + int.Parse(StatTypeSelect);
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                string[] CreateDateArr = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                DateTime MonthStartDT = DateTime.Parse(CreateDateArr[0] + "-01 00:00:00");
                DateTime NextMonthDT = MonthStartDT.AddMonths(1);
                Where = Where + " and CreateDate>='" + MonthStartDT.ToString("yyyy-MM-dd HH:mm:ss") + "' and CreateDate<'" + NextMonthDT.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            Dictionary<string, object> jarr = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserTradeMonthSummary", Worder, "Id desc", "0", 1, 20000, Where, "UserId,TradeMonth,BrandId,StatType,TradeAmt,CreditTradeAmt,DebitNotCapTradeAmt,DebitCapTradeAmt,DebitCapTradeNum,CreateDate",false);
            List<Dictionary<string, object>> jarrPage = jarr["data"] as List<Dictionary<string, object>>;

            foreach (Dictionary<string, object> itemObj in jarrPage)
            {
                itemObj["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(itemObj["BrandId"].ToString()));

                int UserId = int.Parse(itemObj["UserId"].ToString());
                Users UsersInfo = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                itemObj["MakerCode"] = UsersInfo.MakerCode;
                itemObj["RealName"] = UsersInfo.RealName;

                int StatType = int.Parse(itemObj["StatType"].ToString());
                if (StatType == 0)
                    itemObj["StatType"] = "直营商户交易统计";
                if (StatType == 1)
                    itemObj["StatType"] = "团队交易统计";

                // UserId is needed for the user lookup above and then removed, so it is not
                // included in the exported rows; excelFields has no header for it.
                itemObj.Remove("UserId");
            }


            // The reply carries Status "1", a file name stamped with the current time, the rows
            // under Obj, and the column-key-to-header map under Fields.
            Dictionary<string, object> excelJson = new Dictionary<string, object>();
            excelJson.Add("Status", "1");
            excelJson.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            excelJson.Add("Obj", jarrPage);

            Dictionary<string, object> excelFields = new Dictionary<string, object>();
            excelFields.Add("MakerCode", "创客编码");
            excelFields.Add("RealName", "创客姓名");
            excelFields.Add("TradeMonth", "交易所在月份");
            excelFields.Add("BrandId", "产品类型");
            excelFields.Add("StatType", "交易统计类型");
            excelFields.Add("TradeAmt", "商户交易总额");
            excelFields.Add("CreditTradeAmt", "商户贷记卡交易总金额");
            excelFields.Add("DebitNotCapTradeAmt", "商户非封顶借记卡交易总金额");
            excelFields.Add("DebitCapTradeAmt", "商户借记卡封顶交易总额");
            excelFields.Add("DebitCapTradeNum", "商户借记卡封顶交易总笔数");
            excelFields.Add("CreateDate", "创建时间");

            excelJson.Add("Fields", excelFields);

            AddSysLog("0", "UserTradeMonthSummary", "ExportExcel");
            return Json(excelJson);

        }

    }
}

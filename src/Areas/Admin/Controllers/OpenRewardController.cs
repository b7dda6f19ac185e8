/*
 * Runs the admin pages for OpenReward records. It supports a filtered list, add and edit, status
 * changes for delete, open and close, sorting, a JSON-based Excel import and an Excel export.
 * Generic table reads and writes go through AdminContentOther. Each listed or exported row is
 * enriched with user names from db.Users and brand info from RelationClass. Add, Edit, Delete,
 * Open and Close write a system log and then call db.SaveChanges, while Import saves after every
 * row.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Every action is reached as Admin/OpenReward/{action} inside the Admin area.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class OpenRewardController : BaseController
    {
        public OpenRewardController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string for the current request, on every request that
            // builds this controller; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
		}
        /// <summary>
        /// The view gets only the permission info and the right value; the grid rows are fetched
        /// separately through IndexData.
        /// </summary>
        public IActionResult Index(OpenReward data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Builds extra SQL conditions from the filters and asks AdminContentOther for one page of
        /// OpenReward rows. It then rewrites each row in place with display values before returning
        /// the whole result as JSON.
        /// </summary>
        public JsonResult IndexData(OpenReward data, string MakerCode, string RealName, string CheckStatusSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            Dictionary<string, string> whereinfo = new Dictionary<string, string>();
            whereinfo.Add("BrandId", "0");
            whereinfo.Add("TopUserId", "0");
            // Rows that Delete marks with Status -1 are hidden, while opened (1) and closed (0)
            // rows still appear.
            string wheresql = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // The maker code is matched through a subquery on the user table, and SqlEscape
                // doubles any quote so the value stays inside the literal.
                wheresql += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                wheresql += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            int checkStatus;
            // A value that is not numeric fails TryParse, so the filter is dropped instead of
            // being spliced into the SQL.
            if (!string.IsNullOrEmpty(CheckStatusSelect) && int.TryParse(CheckStatusSelect, out checkStatus))
            {
                wheresql += " and CheckStatus=" + checkStatus;
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // The range must have the form "start - end". Without the " - " separator the
                // array has one element and reading index 1 throws IndexOutOfRangeException.
                string[] aryDateRange = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string StartDate = aryDateRange[0];
                string EndDate = aryDateRange[1];
                // The bounds are widened to 00:00:00 and 23:59:59 so that the whole end day is
                // included.
                wheresql += " and CreateDate>='" + SqlEscape(StartDate) + " 00:00:00' and CreateDate<='" + SqlEscape(EndDate) + " 23:59:59'";
            }
            var ret = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("OpenReward", whereinfo, "Id desc", "0", page, limit, wheresql);
            List<Dictionary<string, object>> dzList = ret["data"] as List<Dictionary<string, object>>;
            foreach(Dictionary<string, object> dLL in dzList)
            {
                // The numeric BrandId is replaced by whatever GetKqProductBrandInfo returns for
                // it, so the client never sees the raw id.
                dLL["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dLL["BrandId"].ToString()));
                int UserId = int.Parse(dLL["UserId"].ToString());
                // This runs one query per row. A user that is not found falls back to a new Users,
                // so the name fields take that object's defaults instead of throwing.
                Users userInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                dLL["MakerCode"] = userInfo.MakerCode;
                dLL["RealName"] = userInfo.RealName;
                int TopUserId = int.Parse(dLL["TopUserId"].ToString());
                Users topUser = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                dLL["TopMakerCode"] = topUser.MakerCode;
                dLL["TopRealName"] = topUser.RealName;
                // Codes 0, 1 and 2 become labels. Any other code keeps its original value because
                // no branch matches.
                int RewardType = int.Parse(dLL["RewardType"].ToString());
                if (RewardType == 0) dLL["RewardType"] = "无开机奖励";
                if (RewardType == 1) dLL["RewardType"] = "开机直接奖励";
                if (RewardType == 2) dLL["RewardType"] = "开机间接奖励";

            }
            // The whole result from IndexData is serialized, including its paging fields next to
            // "data".
            var jarry = Json(ret);
            return jarry;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Only the three SEO fields are passed explicitly; the remaining columns are filled inside
        /// AdminContentOther.Add.
        /// </summary>
        [HttpPost]
        public string Add(OpenReward data)
        {
            Dictionary<string, object> otherInfo = new Dictionary<string, object>();
            otherInfo.Add("SeoTitle", data.SeoTitle);
            otherInfo.Add("SeoKeyword", data.SeoKeyword);
            otherInfo.Add("SeoDescription", data.SeoDescription);
            var ret = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("OpenReward", otherInfo, 0,true);
            //添加系统日志
            this.AddSysLog(data.Id.ToString(), "OpenReward", "add");
            //保存数据
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// A missing or zero Id yields an empty OpenReward, so the view renders a blank form
        /// instead of failing.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            OpenReward data = db.OpenReward.Where(m => m.Id == Id).FirstOrDefault() ?? new OpenReward();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// The record is updated by data.Id, and the three SEO values are passed the same way as in
        /// Add.
        /// </summary>
        [HttpPost]
        public string Edit(OpenReward data)
        {
            Dictionary<string, object> otherInfo = new Dictionary<string, object>();
            otherInfo.Add("SeoTitle", data.SeoTitle);
            otherInfo.Add("SeoKeyword", data.SeoKeyword);
            otherInfo.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenReward", otherInfo, data.Id);
            //添加系统日志
            this.AddSysLog(data.Id.ToString(), "OpenReward", "update");
            //保存数据
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Takes a comma-separated id list and soft-deletes each record by setting Status to -1.
        /// For example, "3,7" makes two Edit calls. The log is written first with the raw string,
        /// so an id that int.Parse rejects throws after logging, and ids earlier in the list have
        /// already been passed to Edit.
        /// </summary>
        public string Delete(string Id)
        {
            string[] arrIds = Id.Split(',');
            //添加系统日志
            this.AddSysLog(Id, "OpenReward", "del");
            
            foreach (string strId in arrIds)
            {
                int inId = int.Parse(strId);
                
                Dictionary<string, object> updateInfo = new Dictionary<string, object>();
                updateInfo.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenReward", updateInfo, inId);
            }
            //保存数据
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Works like Delete but sets Status to 1, and the records stay visible in IndexData.
        /// </summary>
        public string Open(string Id)
        {
            string[] arrIds = Id.Split(',');
            //添加系统日志
            this.AddSysLog(Id, "OpenReward", "open");
            foreach (string strId in arrIds)
            {
                int inId = int.Parse(strId);
                Dictionary<string, object> updateInfo = new Dictionary<string, object>();
                updateInfo.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenReward", updateInfo, inId);
            }
            //保存数据
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Works like Delete but sets Status to 0, which IndexData still lists because it only
        /// hides -1.
        /// </summary>
        public string Close(string Id)
        {
            string[] arrIds = Id.Split(',');
            //添加系统日志
            this.AddSysLog(Id, "OpenReward", "close");
            foreach (string strId in arrIds)
            {
                int inId = int.Parse(strId);

                Dictionary<string, object> updateInfo = new Dictionary<string, object>();
                updateInfo.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenReward", updateInfo, inId);
            }
            //保存数据
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// The new sort value is written through AdminContentOther, and this action does not call
        /// db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("OpenReward", Sort, Id);
            //添加系统日志
            this.AddSysLog(Id.ToString(), "OpenReward", "sort");
            return "success";
        }

        /// <summary>
        /// Expects URL-encoded JSON: an array of row objects keyed by the Chinese column headers.
        /// Element 0 is skipped because the loop starts at 1.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsonObject = JsonMapper.ToObject(ExcelData);
            for (var i = 1; i < jsonObject.Count; i++)
            {
                LitJson.JsonData jsonInfo = jsonObject[i];
                // TradeDate becomes null when the text does not parse. The amount fields go
                // through CheckNum or CheckInt and then decimal.Parse or int.Parse, which throw if
                // the resulting text is not numeric.
                db.OpenReward.Add(new OpenReward
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    TradeDate = DateTime.TryParse(jsonInfo["达标日期"].ToString(), out DateTime tradeDate) ? tradeDate : (DateTime?)null,
                    CreditTradeAmt = decimal.Parse(function.CheckNum(jsonInfo["贷记卡交易总金额(元)"].ToString())),
                    DebitTradeAmt = decimal.Parse(function.CheckNum(jsonInfo["借记卡交易总金额(元)"].ToString())),
                    CreditRewardAmount = decimal.Parse(function.CheckNum(jsonInfo["贷记卡交易奖励金额(元)"].ToString())),
                    DebitRewardAmount = decimal.Parse(function.CheckNum(jsonInfo["借记记卡交易奖励金额(元)"].ToString())),
                    RewardMerCount = int.Parse(function.CheckInt(jsonInfo["达标商户数"].ToString()))
                });
                // Saving inside the loop means rows before a failing row stay stored even though
                // the import stops there.
                db.SaveChanges();
            }
            //添加系统日志
            this.AddSysLog("0", "OpenReward", "Import");

            return "success";
        }

        /// <summary>
        /// Uses the same user and status filters as IndexData but has no date range. It returns at
        /// most 20000 rows (page 1, size 20000) limited to the listed columns.
        /// </summary>
        public JsonResult ExportExcel(OpenReward data,string MakerCode, string RealName, string CheckStatusSelect)
        {
            Dictionary<string, string> whereinfo = new Dictionary<string, string>();
            whereinfo.Add("CreateDate", "3");
            whereinfo.Add("BrandId", "0");
            whereinfo.Add("TopUserId", "0");
            string wheresql = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                wheresql += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                wheresql += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            int checkStatus;
            if (!string.IsNullOrEmpty(CheckStatusSelect) && int.TryParse(CheckStatusSelect, out checkStatus))
            {
                wheresql += " and CheckStatus=" + checkStatus;
            }
            var getAllInfo = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("OpenReward", whereinfo, "Id desc", "0", 1,20000, wheresql,"TradeDate,UserId,TopUserId,BrandId,RewardType,CreditTradeAmt,DebitTradeAmt,CreditRewardAmount,DebitRewardAmount,RewardMerCount,CheckStatus",false);
            List<Dictionary<string, object>> dzInfo = getAllInfo["data"] as List<Dictionary<string, object>>;
            foreach(Dictionary<string, object> dInfo in dzInfo)
            {
                dInfo["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dInfo["BrandId"].ToString()));
                int UserId = int.Parse(dInfo["UserId"].ToString());
                Users userInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                dInfo["MakerCode"] = userInfo.MakerCode;
                dInfo["RealName"] = userInfo.RealName;
                int TopUserId = int.Parse(dInfo["TopUserId"].ToString());
                Users topUser = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                dInfo["TopMakerCode"] = topUser.MakerCode;
                dInfo["TopRealName"] = topUser.RealName;
                int RewardType = int.Parse(dInfo["RewardType"].ToString());
                if (RewardType == 0) dInfo["RewardType"] = "无开机奖励";
                if (RewardType == 1) dInfo["RewardType"] = "开机直接奖励";
                if (RewardType == 2) dInfo["RewardType"] = "开机间接奖励";
                // Status 0 and 1 become labels, and other values pass through unchanged.
                int CheckStatus = int.Parse(dInfo["CheckStatus"].ToString());
                if (CheckStatus == 0) dInfo["CheckStatus"] = "初始";
                if (CheckStatus == 1) dInfo["CheckStatus"] = "已验证和同步";
                // The ids are removed only after they have been used for the user lookups, so they
                // do not become export columns.
                dInfo.Remove("UserId");
                dInfo.Remove("TopUserId");

            }
            // The response carries Status "1", a file name stamped with the current time, the rows
            // under Obj, and the column headers under Fields.
            Dictionary<string, object> ret = new Dictionary<string, object>();
            ret.Add("Status", "1");
            ret.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ret.Add("Obj", dzInfo);
            // Maps each row key to the Chinese header shown in the spreadsheet. A key missing here
            // has no header entry.
            Dictionary<string, string> EName = new Dictionary<string, string>();
            EName.Add("MakerCode", "奖励创客编号");
            EName.Add("RealName", "奖励创客名称");
            EName.Add("TradeDate", "达标日期");
            EName.Add("TopMakerCode", "顶级创客编号");
            EName.Add("TopRealName", "顶级创客名称");
            EName.Add("BrandId", "产品名称");
            EName.Add("RewardType", "奖励类型");
            EName.Add("CreditTradeAmt", "贷记卡交易总金额(元)");
            EName.Add("DebitTradeAmt", "借记卡交易总金额(元)");
            EName.Add("CreditRewardAmount", "贷记卡交易奖励金额(元)");
            EName.Add("DebitRewardAmount", "借记记卡交易奖励金额(元)");
            EName.Add("RewardMerCount", "达标商户数");
            EName.Add("CreateDate", "创建时间");
            EName.Add("CheckStatus", "同步状态");
            ret.Add("Fields", EName);
            //添加系统日志
            this.AddSysLog("0", "OpenReward", "ExportExcel");
            var jarry = Json(ret);
            return jarry;
        }

        /// <summary>
        /// Makes a value safe to place between single quotes in a MySQL literal. Backslashes are
        /// doubled because MySQL treats them as escapes, and single quotes are doubled. For
        /// example, O'Neil becomes O''Neil and a\b becomes a\\b. A null or empty value is returned
        /// unchanged.
        /// </summary>
        private static string SqlEscape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}

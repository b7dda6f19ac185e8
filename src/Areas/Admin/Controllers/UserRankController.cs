/*
 * Admin back-office controller for monthly user rank records (UserRank). Each entry point works
 * through Library.AdminContentOther, which builds table-level queries and edits for "UserRank".
 * The controller's own db context supplies user and level lookups, plus the inserts done by
 * Import. Listing and export share the same filter-building and row-enrichment steps: raw Id
 * columns are turned into display names and trade bounds from UserLevelSet. Status is the
 * lifecycle flag: -1 marks a record removed, and both listings filter it out. Almost every write
 * path ends with AddSysLog to leave an audit entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySystem.Models;
using LitJson;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Mvc;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserRankController : BaseController
    {
        /// <summary>
        /// Sets the static OtherMySqlConn connection string from app settings on every
        /// construction, so every instance of this controller shares it with any other code that
        /// reads Library.OtherMySqlConn.connstr.
        /// </summary>
        public UserRankController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        public IActionResult Index(UserRank data, int? sStatMonth, int? eStatMonth, string right)
        {
          
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // The view receives all level definitions ordered by Id, so it can offer them as
            // choices.
            List<UserLevelSet> Levels = db.UserLevelSet.OrderBy(m => m.Id).ToList();
            ViewBag.Levels = Levels;

            return View();
        }
        /// <summary>
        /// Returns one page of rank rows as JSON, filtered by maker code, real name and a
        /// "year-month" selector, with each row's Id columns swapped for names.
        /// </summary>
        public JsonResult IndexData(UserRank data, string MakerCode, string RealName, string StatMonthSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> searchFullMatch = new Dictionary<string, string>();
            // Passed to IndexData as a full-match criterion alongside the hand-built where clause.
            searchFullMatch.Add("Rank", "0");

            // Rows with Status -1, which Delete sets, are excluded from every listing.
            string where = " and Status>-1";
            if(!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + MakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + RealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(StatMonthSelect))
            {
                // Expects "year-month". Only the first two parts are read, and both must parse as
                // integers, or the month filter is silently dropped. For example, "abc-3" adds no
                // condition.
                var statMonthItems = StatMonthSelect.Split('-');
                int statYear, statMonth;
                if (statMonthItems.Length > 1 && int.TryParse(statMonthItems[0], out statYear) && int.TryParse(statMonthItems[1], out statMonth))
                {
                    where += " and StatYear=" + statYear + " and StatMonth=" + statMonth;
                }
            }

            // Sorted newest Id first. page and limit are handed straight to IndexData, which
            // returns a dictionary whose "data" entry holds the row list.
            var resultDic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserRank", searchFullMatch, "Id desc", "0", page, limit, where);
            var resultData = resultDic["data"] as List<Dictionary<string, object>>;

            foreach (var item in resultData)
            {
                // int.Parse throws if a row's UserId is null or non-numeric. The same holds for
                // Rank, WhiteRank and NextRank below.
                var UserId = int.Parse(item["UserId"].ToString());
                // A missing user falls back to an empty Users, so MakerCode and RealName become
                // null instead of failing. Each row costs four separate database lookups.
                var userInfo = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                item["MakerCode"] = userInfo.MakerCode;
                item["RealName"] = userInfo.RealName;

                var Rank = int.Parse(item["Rank"].ToString());
                var rankInfo = db.UserLevelSet.FirstOrDefault(m => m.Id == Rank) ?? new UserLevelSet();
                // Overwrites the numeric Rank with the level's display name in the same key.
                item["Rank"] = rankInfo.Name;

                var WhiteRank = int.Parse(item["WhiteRank"].ToString());
                var whiteRankInfo = db.UserLevelSet.FirstOrDefault(m => m.Id == WhiteRank) ?? new UserLevelSet();
                item["WhiteRank"] = whiteRankInfo.Name;
                // UpLevelGrowth and UpLevelIntegral of the whitelist level are exposed as the
                // minimum and maximum trade bounds of that tier.
                item["WhiteRankMinTrade"] = whiteRankInfo.UpLevelGrowth;
                item["WhiteRankMaxTrade"] = whiteRankInfo.UpLevelIntegral;
                var NextRank = int.Parse(item["NextRank"].ToString());
                var nextRankInfo = db.UserLevelSet.FirstOrDefault(m => m.Id == NextRank) ?? new UserLevelSet();
                item["NextRank"] = nextRankInfo.Name;
                item["NextRankMinTrade"] = nextRankInfo.UpLevelGrowth;
                item["NextRankMaxTrade"] = nextRankInfo.UpLevelIntegral;

                var StatYear = item["StatYear"].ToString();
                var StatMonth = item["StatMonth"].ToString();
                // Zero-pads single-digit months, so year plus month always forms a six-character
                // sort-friendly string, e.g. month 3 becomes "03".
                if (StatMonth.Length == 1)
                    StatMonth = "0" + StatMonth;
                item["StatMonth"] = StatYear + StatMonth;
            }

            JsonResult result = Json(resultDic);
            return result;
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }
        /// <summary>
        /// Only the three SEO fields from the posted form are written.
        /// </summary>
        [HttpPost]
        public string Add(UserRank data)
        {
            Dictionary<string, object> saveData = new Dictionary<string, object>();
            
            saveData.Add("SeoTitle", data.SeoTitle);
            saveData.Add("SeoKeyword", data.SeoKeyword);
            saveData.Add("SeoDescription", data.SeoDescription);

            var newId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserRank", saveData);
            // The log records data.Id from the posted model, not the newId returned by the insert.
            AddSysLog(data.Id.ToString(), "UserRank", "add");
            db.SaveChanges();

            return "success";
        }
        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;


            // With the default Id of 0 or an unknown Id, the view gets a blank UserRank to fill
            // in.
            var data = db.UserRank.FirstOrDefault(m => m.Id == Id) ?? new UserRank();
            ViewBag.data = data;


            return View();
        }
        [HttpPost]
        public string Edit(UserRank data)
        {
            Dictionary<string, object> saveData = new Dictionary<string, object>();
            
            saveData.Add("SeoTitle", data.SeoTitle);
            saveData.Add("SeoKeyword", data.SeoKeyword);
            saveData.Add("SeoDescription", data.SeoDescription);

            // Updates only the SEO fields of the row matching data.Id. Other columns are left
            // untouched.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserRank", saveData, data.Id);
            AddSysLog(data.Id.ToString(), "UserRank", "update");
            db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Id is a comma-separated list. int.Parse throws on any blank or non-numeric entry, such
        /// as "3,,4".
        /// </summary>
        public string Delete(string Id)
        {
            string[] items = Id.Split(',');
            // The log entry is written before any row changes, so it exists even if a later entry
            // fails to parse.
            AddSysLog(Id, "UserRank", "del");
            foreach (var item in items)
            {
                var Id1 = int.Parse(item);
                Dictionary<string, object> saveData = new Dictionary<string, object>();
                // Soft delete: the row stays in the table with Status -1 and is hidden from
                // listings.
                saveData.Add("Status", -1);
                var result1 = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserRank", saveData, Id1);

            }
            db.SaveChanges();

            return "success";
        }
        public string Open(string Id)
        {
            string[] items = Id.Split(',');

            AddSysLog(Id, "UserRank", "open");
            foreach (var item in items)
            {
                var Id1 = int.Parse(item);
                Dictionary<string, object> saveData = new Dictionary<string, object>();
                // Status 1 marks the rows as open. Close below uses 0, and neither value hides
                // them from the listing.
                saveData.Add("Status", 1);

                var result1 = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserRank", saveData, Id1);

            }
            db.SaveChanges();

            return "success";
        }
        public string Close(string Id)
        {
            string[] items = Id.Split(',');

            AddSysLog(Id, "UserRank", "close");
            foreach (var item in items)
            {
                var Id1 = int.Parse(item);
                Dictionary<string, object> saveData = new Dictionary<string, object>();
                saveData.Add("Status", 0);

                var result1 = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserRank", saveData, Id1);

            }
            db.SaveChanges();

            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            // The reordering is done entirely by AdminContentOther.Sort for the row with this Id.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserRank", Sort, Id);
            AddSysLog(Id.ToString(), "UserRank", "sort");
            return "success";
        }
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded and must decode to a JSON array of objects keyed by
            // the spreadsheet's header text.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData lstdata;
            lstdata = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so the first array element is never imported.
            for (int i = 1; i < lstdata.Count; i++)
            {
                var data = lstdata[i];
                db.UserRank.Add(new UserRank()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    TradeAmt = decimal.Parse(Library.function.CheckNum(data["团队交易总额（万）"].ToString())),
                    OperateDate = DateTime.TryParse(data["修改时间"].ToString(), out DateTime operateDate) ? operateDate : (DateTime?)null
                });
                // Saves once per row, so rows before a failing one stay committed.
                db.SaveChanges();
            }

            AddSysLog("0", "UserRank", "Import");
            return "success";
        }
        /// <summary>
        /// Builds the same filtered, enriched rows as IndexData, but returns them with file name
        /// and column headers for client-side Excel generation.
        /// </summary>
        public JsonResult ExportExcel(UserRank data, string MakerCode, string RealName, string StatMonthSelect)
        {
            Dictionary<string, string> searchFullMatch = new Dictionary<string, string>();
            searchFullMatch.Add("Rank", "0");

            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + MakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + RealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(StatMonthSelect))
            {
                var statMonthItems = StatMonthSelect.Split('-');
                int statYear, statMonth;
                if (statMonthItems.Length > 1 && int.TryParse(statMonthItems[0], out statYear) && int.TryParse(statMonthItems[1], out statMonth))
                {
                    where += " and StatYear=" + statYear + " and StatMonth=" + statMonth;
                }
            }

            // Requests only the listed columns, at most 20000 rows from page 1. The false flag is
            // passed through to IndexData.
            var resultDic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserRank", searchFullMatch, "Id desc", "0", 1, 20000, where, "UserId,StatYear,StatMonth,Rank,WhiteRank,NextRank,TradeAmt,OperateDate", false);
            var resultData = resultDic["data"] as List<Dictionary<string, object>>;
            foreach (var item in resultData)
            {
                var UserId = int.Parse(item["UserId"].ToString());
                var userInfo = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                item["MakerCode"] = userInfo.MakerCode;
                item["RealName"] = userInfo.RealName;

                var Rank = int.Parse(item["Rank"].ToString());
                var rankInfo = db.UserLevelSet.FirstOrDefault(m => m.Id == Rank) ?? new UserLevelSet();
                item["Rank"] = rankInfo.Name;

                var WhiteRank = int.Parse(item["WhiteRank"].ToString());
                var whiteRankInfo = db.UserLevelSet.FirstOrDefault(m => m.Id == WhiteRank) ?? new UserLevelSet();
                item["WhiteRank"] = whiteRankInfo.Name;
                item["WhiteRankMinTrade"] = whiteRankInfo.UpLevelGrowth;
                item["WhiteRankMaxTrade"] = whiteRankInfo.UpLevelIntegral;
                var NextRank = int.Parse(item["NextRank"].ToString());
                var nextRankInfo = db.UserLevelSet.FirstOrDefault(m => m.Id == NextRank) ?? new UserLevelSet();
                item["NextRank"] = nextRankInfo.Name;
                item["NextRankMinTrade"] = nextRankInfo.UpLevelGrowth;
                item["NextRankMaxTrade"] = nextRankInfo.UpLevelIntegral;

                var StatYear = item["StatYear"].ToString();
                var StatMonth = item["StatMonth"].ToString();
                if (StatMonth.Length == 1)
                    StatMonth = "0" + StatMonth;
                item["StatMonth"] = StatYear + StatMonth;

                // UserId and StatYear are dropped after enrichment because MakerCode and the
                // combined StatMonth carry that information.
                item.Remove("UserId");
                item.Remove("StatYear");
            }
            var result = new Dictionary<string, object>();
            result.Add("Status", "1");
            // File name is a fixed prefix plus the current local timestamp.
            result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            result.Add("Obj", resultData);
            // Maps each row key to its column header text. Keys not listed here, such as
            // WhiteRankMinTrade if renamed, would lack a header.
            var filedDic = new Dictionary<string, object>();
            filedDic.Add("MakerCode", "创客编号");
            filedDic.Add("RealName", "创客名称");
            filedDic.Add("Rank", "当前等级名称");
            filedDic.Add("WhiteRank", "白名单等级名称");
            filedDic.Add("WhiteRankMinTrade", "对应档位最小交易量（万）");
            filedDic.Add("WhiteRankMaxTrade", "对应档位最大交易量（万）");
            filedDic.Add("NextRank", "下个等级名称");
            filedDic.Add("NextRankMinTrade", "下个等级对应档位最小交易量（万）");
            filedDic.Add("NextRankMaxTrade", "下个等级对应档位最大交易量（万）");
            filedDic.Add("StatMonth", "统计月份");
            filedDic.Add("TradeAmt", "团队交易总额（万）");
            filedDic.Add("OperateDate", "修改时间");
            result.Add("Fields", filedDic);
            AddSysLog("0", "UserRank", "ExportExcel");
            JsonResult JR = Json(result);
            return JR;
        }
    }
}

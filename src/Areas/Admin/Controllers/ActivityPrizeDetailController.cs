/*
 * Serves the admin screens for the ActivityPrizeDetail table: list, add, edit, bulk status
 * changes, sort, import and Excel export. IndexData and ExportExcel build the same " and …" filter
 * string from the search fields, with text values passed through SqlEscape. Both pass that string
 * to AdminContentOther.IndexData. They then enrich each returned row with activity and brand names
 * plus the user's and top user's maker code and real name, looked up row by row through db. Status
 * acts as a soft-delete flag: Delete sets -1, Close 0 and Open 1. Both queries keep only
 * Status>-1, so deleted rows vanish from the list and the export while closed rows stay visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using LitJson;
using System.Web;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 后台-交易活动用户明细表
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ActivityPrizeDetailController : BaseController
    {
        /// <summary>
        /// Each controller instance assigns the shared static OtherMySqlConn.connstr from the
        /// SqlConnStr app setting, so every request resets that value before any action runs.
        /// </summary>
        public ActivityPrizeDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value can sit inside a quoted SQL literal:
        /// O'Brien becomes O''Brien and a\b becomes a\\b.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 列表
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(ActivityPrizeDetail data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Products ordered by Id fill the view's brand list.
            var brands = db.KqProducts.OrderBy(m => m.Id).ToList();
            ViewBag.Brands = brands;
            return View();
        }

        /// <summary>
        /// page and limit are handed to AdminContentOther.IndexData unchanged, 30 rows per page by
        /// default.
        /// </summary>
        public JsonResult IndexData(ActivityPrizeDetail data, string MakerCode, string RealName, string TopMakerCode, string TopRealName, string ActivityName, string TradeMonthSelect,string CheckStatusSelect, int page = 1, int limit = 30)
        {
            var dic = new Dictionary<string, string> { { "BrandId", "0" } };
            // Every later filter is appended as another " and …" clause, so the string always
            // starts with the Status>-1 clause that hides rows marked deleted.
            string where = " and Status>-1";
            // Maker code and real name are matched through the UserForMakerCode and
            // UserForRealName lookup tables rather than the Users table; the Top* filters apply
            // the same lookups to TopUserId.
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopMakerCode))
            {
                where += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(TopMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopRealName))
            {
                where += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(TopRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ActivityName))
            {
                where += " and ActivityId in (select ActivityId from ProfitObjectsActivesForId where Name='" + SqlEscape(ActivityName) + "')";
            }
            // Dashes are stripped before parsing, so "12-34" becomes TradeMonth=1234; text that
            // still fails to parse adds no filter at all.
            if (!string.IsNullOrEmpty(TradeMonthSelect) && int.TryParse(TradeMonthSelect.Replace("-", ""), out int tradeMonth))
            {
                where += " and TradeMonth=" + tradeMonth;
            }
            // Only a value that parses as an int adds a clause, so an empty or non-numeric
            // selection shows every check status.
            if (!string.IsNullOrEmpty(CheckStatusSelect) && int.TryParse(CheckStatusSelect, out int checkStatus))
            {
                where += " and CheckStatus=" + checkStatus;
            }
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ActivityPrizeDetail", dic, "Id desc", "0", page, limit, where);
            // Each row is a column-name dictionary, and the loop below overwrites or adds display
            // fields in place before the whole result is returned.
            var datalist = res["data"] as List<Dictionary<string, object>>;
            foreach (var item in datalist)
            {
                //活动名称
                item["ActivityName"] = RelationClass.GetProfitObjectsActivesInfo(Int32.Parse(item["ActivityId"].ToString()));
                //产品类型
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(Int32.Parse(item["BrandId"].ToString()));

                var UserId = Int32.Parse(item["UserId"].ToString());
                // A missing user falls back to an empty Users object, so MakerCode and RealName
                // come out null instead of throwing.
                var user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = user.MakerCode;
                item["RealName"] = user.RealName;

                // When ParentNav is empty the TopMakerCode and TopRealName keys are never added to
                // the row.
                if (!string.IsNullOrEmpty(user.ParentNav))
                {
                    // The first id in the comma chain is taken as the top user: ",3,,7," is
                    // trimmed to "3,,7", collapsed to "3,7" and split, giving TopId 3.
                    var TopId = Int32.Parse(user.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                    var top = db.Users.Where(m => m.Id == TopId).FirstOrDefault() ?? new Users();
                    item["TopMakerCode"] = top.MakerCode;
                    item["TopRealName"] = top.RealName;
                }
                // Any CheckStatus other than "1" is shown as the initial state; "1" reads as
                // verified and synced.
                item["CheckStatus"] = (item["CheckStatus"].ToString() == "1" ? "已验证和同步" : "初始");
            }
            return Json(res);
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(ActivityPrizeDetail data)
        {
            // Only the three Seo fields are written through AdminContentOther.Add.
            var dic = new Dictionary<string, object> { { "SeoTitle", data.SeoTitle }, { "SeoKeyword", data.SeoKeyword }, { "SeoDescription", data.SeoDescription } };
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ActivityPrizeDetail", dic);
            // The log uses data.Id from the posted form.
            AddSysLog(data.Id.ToString(), "ActivityPrizeDetail", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // With the default Id of 0, or an unknown Id, the view gets an empty
            // ActivityPrizeDetail.
            var data = db.ActivityPrizeDetail.Where(m => m.Id == Id).FirstOrDefault() ?? new ActivityPrizeDetail();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(ActivityPrizeDetail data)
        {
            // The edit writes back only the three Seo fields for data.Id.
            var dic = new Dictionary<string, object> { { "SeoTitle", data.SeoTitle }, { "SeoKeyword", data.SeoKeyword }, { "SeoDescription", data.SeoDescription } };
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActivityPrizeDetail", dic, data.Id);
            AddSysLog(data.Id.ToString(), "ActivityPrizeDetail", "update");
            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list; each piece must parse as an int or Int32.Parse throws
            // and stops the loop part way.
            string[] Ids = Id.Split(',');
            // The log entry records the whole comma list once, before any row is changed.
            AddSysLog(Id,"ActivityPrizeDetail", "del");
            foreach (string idText in Ids)
            {
                int id = Int32.Parse(idText);
                // Setting Status to -1 is a soft delete: the row stays in the table but drops out
                // of IndexData and ExportExcel through their Status>-1 filter.
                Dictionary<string, object> dic = new Dictionary<string, object> { { "Status", -1 } };
                var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActivityPrizeDetail", dic, id);
            }
            // SaveChanges runs once after the loop to commit anything pending on the db context.
            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "ActivityPrizeDetail", "open");
            foreach (string idText in Ids)
            {
                int id = Int32.Parse(idText);
                // Status 1 marks each listed row as open; the same comma-list parsing rules as
                // Delete apply.
                Dictionary<string, object> dic = new Dictionary<string, object> { { "Status", 1 } };
                var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActivityPrizeDetail", dic, id);

            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "ActivityPrizeDetail", "close");
            foreach (string idText in Ids)
            {
                int id = Int32.Parse(idText);
                // Status 0 marks each listed row as closed; it still passes the Status>-1 list
                // filter.
                Dictionary<string, object> dic = new Dictionary<string, object> { { "Status", 0 } };
                var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActivityPrizeDetail", dic, id);

            }
            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // The new sort value for the single row Id is applied through AdminContentOther.Sort,
            // then the change is logged.
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ActivityPrizeDetail", Sort, Id);
            AddSysLog(Id.ToString(), "ActivityPrizeDetail", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The posted sheet arrives URL-encoded and is decoded before LitJson parses it into an
            // indexed array of rows.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            //excel 转为 JsonData类型
            JsonData json = JsonMapper.ToObject(ExcelData);
            // Index 0 holds the header row, so reading starts at 1; SaveChanges runs once per
            // added row.
            for (int i = 1; i < json.Count; i++)//从第1行开始，跳过表头
            {
                JsonData itemData = json[i];

                db.ActivityPrizeDetail.Add(new ActivityPrizeDetail {
                    CreateDate = System.DateTime.Now,
                    UpdateDate = System.DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "ActivityPrizeDetail", "Import");
            return "success";
        }

        /// <summary>
        /// Takes the same filters as IndexData except the trade-month filter, and returns rows,
        /// file name and column captions as JSON.
        /// </summary>
        public JsonResult ExportExcel(ActivityPrizeDetail data, string MakerCode, string RealName, string TopMakerCode, string TopRealName, string ActivityName, string CheckStatusSelect)
        {
            // Unlike IndexData's dictionary, this one also carries a TradeMonth entry.
            var dic = new Dictionary<string, string> { { "BrandId", "0" }, { "TradeMonth", "1" } };
            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopMakerCode))
            {
                where += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(TopMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopRealName))
            {
                where += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(TopRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ActivityName))
            {
                where += " and ActivityId in (select ActivityId from ProfitObjectsActivesForId where Name='" + SqlEscape(ActivityName) + "')";
            }
            if (!string.IsNullOrEmpty(CheckStatusSelect) && int.TryParse(CheckStatusSelect, out int checkStatus))
            {
                where += " and CheckStatus=" + checkStatus;
            }

            // All matches come back as one page capped at 20000 rows, limited to the listed
            // columns.
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ActivityPrizeDetail", dic, "Id desc", "0", 1, 20000, where, "UserId,ActivityId,BrandId,TradeMonth,TradeAmt,CreditTradeAmt,ActRewardAmt,OtherProdCreditTradeAmt,ProfitRate,CheckStatus", false);
            var datalist = res["data"] as List<Dictionary<string, object>>;
            foreach (var item in datalist)
            {
                //活动名称
                item["ActivityName"] = RelationClass.GetProfitObjectsActivesInfo(Int32.Parse(item["ActivityId"].ToString()));
                //产品类型
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(Int32.Parse(item["BrandId"].ToString()));

                var UserId = Int32.Parse(item["UserId"].ToString());
                var user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = user.MakerCode;
                item["RealName"] = user.RealName;

                if (!string.IsNullOrEmpty(user.ParentNav))
                {
                    var TopId = Int32.Parse(user.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                    var top = db.Users.Where(m => m.Id == TopId).FirstOrDefault() ?? new Users();
                    item["TopMakerCode"] = top.MakerCode;
                    item["TopRealName"] = top.RealName;
                }
                item["CheckStatus"] = (item["CheckStatus"].ToString() == "1" ? "已验证和同步" : "初始");
                // The raw ids are removed only after they have been turned into names, so the
                // export carries names instead of ids.
                item.Remove("ActivityId");
                item.Remove("UserId");
            }
            var RS = new Dictionary<string, object>();
            RS.Add("Status", "1");
            // The file name stamps the current time in yyyy-MM-ddTHH:mm:ss form.
            RS.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            RS.Add("Obj", datalist);
            //定义转化字段
            var Fields = new Dictionary<string, object>();
            Fields.Add("MakerCode", "创客编号");
            Fields.Add("RealName", "创客姓名");
            Fields.Add("ActivityName", "活动名称");
            Fields.Add("TopMakerCode", "顶级创客编号");
            Fields.Add("TopRealName", "顶级创客名称");
            Fields.Add("BrandId", "产品类型");
            Fields.Add("TradeMonth", "交易月份");
            Fields.Add("TradeAmt", "团队交易总金额(元)");
            Fields.Add("CreditTradeAmt", "团队贷记卡交易总金额(元)");
            Fields.Add("ActRewardAmt", "团队交易活动奖励金额(元)");
            Fields.Add("OtherProdCreditTradeAmt", "其他产品贷记卡交易总金额(元)");
            Fields.Add("ProfitRate", "活动奖励对应分成比例(万)");
            Fields.Add("CheckStatus", "同步状态");

            RS.Add("Fields", Fields);
            AddSysLog("0", "ActivityPrizeDetail", "ExportExcel");
            return Json(RS);
        }
    }
}

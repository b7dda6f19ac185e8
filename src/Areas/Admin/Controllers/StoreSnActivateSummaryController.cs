/*
 * Serves the admin pages for StoreSnActivateSummary records: a list view with its JSON data, add
 * and edit forms, batch status changes, sorting, and Excel import and export. Listing and export
 * follow the same path. They build a SQL condition string from the filter inputs and pass it with
 * the table name to AdminContentOther.IndexData. Each returned row is then enriched with
 * StoreHouse number and name for StoreId and AgentStoreId, and a brand value from RelationClass.
 * Writes go through AdminContentOther Add, Edit or Sort, each paired with an AddSysLog entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MySystem.Models;
using LitJson;
using Library;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Requests map to Admin/StoreSnActivateSummary/{action}, so method names are URL segments. The
    /// GET and POST versions of Add and Edit share a name and are told apart only by HttpPost.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class StoreSnActivateSummaryController : BaseController
    {
        /// <summary>
        /// Every time a controller is built, this assigns the static Library.OtherMySqlConn.connstr
        /// from the SqlConnStr setting, so the value is shared by all requests in the process.
        /// </summary>
        public StoreSnActivateSummaryController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside a single-quoted SQL
        /// literal: O'Neil becomes O''Neil and a\b becomes a\\b. A null value would throw, so every
        /// caller checks IsNullOrEmpty first.
        /// </summary>
        private static string SafeSqlString(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        // GET: StoreSnActivateSummaryList
        public IActionResult Index(StoreSnActivateSummary data, string right)
        {
            // Only hands RightInfo from the base class and the right parameter to the view; the
            // rows are loaded afterwards through IndexData.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Builds the list page as JSON. Every filter is appended as its own " and ..." clause. The
        /// starting Status&gt;-1 clause hides rows that Delete has set to -1. Store code and name
        /// filters match through subqueries on StoreForCode and StoreForName, not through columns
        /// of this table.
        /// </summary>
        public JsonResult IndexData(StoreSnActivateSummary data, string StoreIdStoreNo, string StoreIdStoreName, string AgentStoreIdStoreNo, string AgentStoreIdStoreName, string BrandIdSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            Dictionary<string, string> MyOrder = new Dictionary<string, string>();

            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                strWhere += " and StoreId in (select StoreId from StoreForCode where Code='" + SafeSqlString(StoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                strWhere += " and StoreId in (select StoreId from StoreForName where Name='" + SafeSqlString(StoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(AgentStoreIdStoreNo))
            {
                strWhere += " and AgentStoreId in (select StoreId from StoreForCode where Code='" + SafeSqlString(AgentStoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(AgentStoreIdStoreName))
            {
                strWhere += " and AgentStoreId in (select StoreId from StoreForName where Name='" + SafeSqlString(AgentStoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                // CheckInt cleans the input and int.Parse makes it a number, so the brand is
                // embedded without quotes; nothing string-shaped reaches the SQL here.
                strWhere += " and BrandId=" + int.Parse(Library.function.CheckInt(BrandIdSelect));
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // The range arrives as two day strings joined by " - ", for example "A - B". A
                // gets " 00:00:00" and B gets " 23:59:59", so both end days are included in full.
                // Input without the separator has no element [1] and throws
                // IndexOutOfRangeException.
                var CreateDateDatasplit = CreateDateData.Split(new string[]{" - "},StringSplitOptions.None);
                var CreateDatefrom = CreateDateDatasplit[0];
                var CreateDateto = CreateDateDatasplit[1];
                strWhere += " and CreateDate>='" + SafeSqlString(CreateDatefrom) + " 00:00:00' and CreateDate<='" + SafeSqlString(CreateDateto) + " 23:59:59'";
            }
            // MyOrder is empty, rows are ordered by Id descending, and page and limit pass
            // straight through (defaults 1 and 30). The result dictionary carries the row list
            // under "data".
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreSnActivateSummary", MyOrder, "Id desc", "0", page, limit, strWhere);
            var s = res["data"] as List<Dictionary<string, object>>;
            // Each row costs two StoreHouse queries plus a brand lookup, so a full page of 30 rows
            // makes 60 StoreHouse queries. An unknown store id falls back to an empty StoreHouse,
            // so its number and name come out as that object's defaults. The raw id keys are
            // removed, so the client sees only the display fields.
            foreach (Dictionary<string, object> item in s)
            {
                int StoreId = int.Parse(Library.function.CheckInt(item["StoreId"].ToString()));
                var StoreIdInfo = db.StoreHouse.FirstOrDefault(m => m.Id == StoreId) ?? new StoreHouse();
                item["StoreIdStoreNo"] = StoreIdInfo.StoreNo;
                item["StoreIdStoreName"] = StoreIdInfo.StoreName;
                item.Remove("StoreId");
                int AgentStoreId = int.Parse(Library.function.CheckInt(item["AgentStoreId"].ToString()));
                var AgentStoreIdInfo = db.StoreHouse.FirstOrDefault(m => m.Id == AgentStoreId) ?? new StoreHouse();
                item["AgentStoreIdStoreNo"] = AgentStoreIdInfo.StoreNo;
                item["AgentStoreIdStoreName"] = AgentStoreIdInfo.StoreName;
                item.Remove("AgentStoreId");
                // Overwrites the numeric BrandId with whatever GetKqProductBrandInfo returns. This
                // int.Parse has no CheckInt guard, so a non-numeric value throws.
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
            }
            // The footer totals are fixed at zero and are not computed from the rows.
            var other = new Dictionary<string, object>();
            other.Add("ActCount", 0);
            other.Add("RejectActCount", 0);
            other.Add("PutActCount", 0);
            other.Add("EffectActCount", 0);
            other.Add("ApplyCount", 0);
            res.Add("other", other);
            return Json(res);
        }
        // GET: StoreSnActivateSummaryList/Create
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        // POST: StoreSnActivateSummaryList/Create
        [HttpPost]
        public string Add(StoreSnActivateSummary data)
        {
            // Only the three Seo fields are copied into the insert; any other posted fields are
            // not written by this action.
            Dictionary<string, object> MyData = new Dictionary<string, object>();
            MyData.Add("SeoTitle", data.SeoTitle);
            MyData.Add("SeoKeyword", data.SeoKeyword);
            MyData.Add("SeoDescription", data.SeoDescription);
            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("StoreSnActivateSummary", MyData);
            AddSysLog(data.Id.ToString(), "StoreSnActivateSummary", "add");
            db.SaveChanges();
            return "success";
        }

        // GET: StoreSnActivateSummaryList/Edit/5
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Id defaults to 0. An unknown id yields an empty model, so the view renders blank
            // fields instead of failing.
            var data = db.StoreSnActivateSummary.FirstOrDefault(m => m.Id == Id) ?? new StoreSnActivateSummary();
            ViewBag.data = data;

            return View();
        }

        // POST: StoreSnActivateSummaryList/Edit/5
        [HttpPost]
        public string Edit(StoreSnActivateSummary data)
        {
            Dictionary<string, object> MyData = new Dictionary<string, object>();
            MyData.Add("SeoTitle", data.SeoTitle);
            MyData.Add("SeoKeyword", data.SeoKeyword);
            MyData.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreSnActivateSummary", MyData, data.Id);
            AddSysLog(data.Id.ToString(), "StoreSnActivateSummary", "update");
            db.SaveChanges();
            return "success";
        }

        // 删除
        public string Delete(string Id)
        {
            // Soft delete: each comma-separated id gets Status -1, which drops it out of IndexData
            // and ExportExcel. An empty segment such as in "3,,4" makes int.Parse throw partway
            // through, after the earlier ids have already been edited. The log entry is written
            // once, before the loop, with the whole id list.
            string[] MyId = Id.Split(',');

            AddSysLog(Id, "StoreSnActivateSummary", "del");

            foreach (string s in MyId)
            {
                int SId = int.Parse(s);
                Dictionary<string, object> MyOrder = new Dictionary<string, object>();
                MyOrder.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreSnActivateSummary", MyOrder, SId);
            }
            db.SaveChanges();
            return "success";
        }
        //开启
        public string Open(string Id)
        {
            // Open sets Status 1 and Close sets 0. Rows with either value still pass the Status>-1
            // filter and stay listed.
            string[] MyId = Id.Split(',');

            AddSysLog(Id, "StoreSnActivateSummary", "open");

            foreach (string s in MyId)
            {
                int SId = int.Parse(s);
                Dictionary<string, object> MyOrder = new Dictionary<string, object>();
                MyOrder.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreSnActivateSummary", MyOrder, SId);
            }
            db.SaveChanges();
            return "success";
        }
        // 关闭
        public string Close(string Id)
        {
            string[] MyId = Id.Split(',');

            AddSysLog(Id, "StoreSnActivateSummary", "close");

            foreach (string s in MyId)
            {
                int SId = int.Parse(s);
                Dictionary<string, object> MyOrder = new Dictionary<string, object>();
                MyOrder.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreSnActivateSummary", MyOrder, SId);
            }
            db.SaveChanges();
            return "success";
        }
        // 排序
        public string Sort(int Id, int Sort)
        {
            // The new position and the record id are passed in that order to
            // AdminContentOther.Sort; the log is written after the change.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("StoreSnActivateSummary", Sort, Id);

            AddSysLog(Id.ToString(), "StoreSnActivateSummary", "sort");

            return "success";
        }
        //Excel导入
        public string Import(string ExcelData)
        {
            // The JSON array is URL-decoded first. Index 0 is skipped as the header row, so an
            // array of 5 entries inserts 4 records. Only CreateDate and UpdateDate are set on each
            // new record. SaveChanges runs once per row, so rows saved before a failure stay
            // stored.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData ExcelJsonData = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < ExcelJsonData.Count; i++)
            {
                JsonData JsonDataInfo = ExcelJsonData[i];
                db.StoreSnActivateSummary.Add(new StoreSnActivateSummary
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "StoreSnActivateSummary", "Import");
            return "success";
        }
        //Excel导出
        public JsonResult ExportExcel(StoreSnActivateSummary data, string StoreIdStoreNo, string StoreIdStoreName, string AgentStoreIdStoreNo, string AgentStoreIdStoreName, string BrandIdSelect)
        {
            // Uses the same store and brand filters as IndexData but has no date range. It passes
            // CreateDate with "3" in MyOrder where the list passes nothing.
            Dictionary<string, string> MyOrder = new Dictionary<string, string>();
            MyOrder.Add("CreateDate", "3");

            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                strWhere += " and StoreId in (select StoreId from StoreForCode where Code='" + SafeSqlString(StoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                strWhere += " and StoreId in (select StoreId from StoreForName where Name='" + SafeSqlString(StoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(AgentStoreIdStoreNo))
            {
                strWhere += " and AgentStoreId in (select StoreId from StoreForCode where Code='" + SafeSqlString(AgentStoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(AgentStoreIdStoreName))
            {
                strWhere += " and AgentStoreId in (select StoreId from StoreForName where Name='" + SafeSqlString(AgentStoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                strWhere += " and BrandId=" + int.Parse(Library.function.CheckInt(BrandIdSelect));
            }
            // Fetches only page 1 with a limit of 20000, so the export holds at most 20000 rows.
            // The column list limits the fields read to those named here.
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreSnActivateSummary", MyOrder, "Id desc", "0", 1, 20000, strWhere, "TradeDate,TradeMonth,StoreId,AgentStoreId,BrandId,ActivateNum,RejectActNum,TransferActNum,EffectActNum,UserApplyNum,Remark", false);
            var Outdata = res["data"] as List<Dictionary<string, object>>;
            // Applies the same enrichment as the list, so export rows carry the StoreIdStoreNo and
            // AgentStoreIdStoreName style keys that Fields refers to, not the raw ids.
            foreach (Dictionary<string, object> item in Outdata)
            {
                int StoreId = int.Parse(Library.function.CheckInt(item["StoreId"].ToString()));
                var StoreIdInfo = db.StoreHouse.FirstOrDefault(m => m.Id == StoreId) ?? new StoreHouse();
                item["StoreIdStoreNo"] = StoreIdInfo.StoreNo;
                item["StoreIdStoreName"] = StoreIdInfo.StoreName;
                item.Remove("StoreId");
                int AgentStoreId = int.Parse(Library.function.CheckInt(item["AgentStoreId"].ToString()));
                var AgentStoreIdInfo = db.StoreHouse.FirstOrDefault(m => m.Id == AgentStoreId) ?? new StoreHouse();
                item["AgentStoreIdStoreNo"] = AgentStoreIdInfo.StoreNo;
                item["AgentStoreIdStoreName"] = AgentStoreIdInfo.StoreName;
                item.Remove("AgentStoreId");
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
            }
            // The response holds a status flag, a file name stamped with the current time, the
            // rows under Obj, and Fields. Fields maps each row key to its column header, and the
            // client builds the spreadsheet from it.
            var MyResult = new Dictionary<string, object>();
            MyResult.Add("Status", "1");
            MyResult.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            MyResult.Add("Obj", Outdata);
            var Fields = new Dictionary<string, object>();
            Fields.Add("TradeDate", "交易日");
            Fields.Add("TradeMonth", "交易月");
            Fields.Add("StoreIdStoreNo", "仓库仓库编号");
            Fields.Add("StoreIdStoreName", "仓库仓库名称");
            Fields.Add("AgentStoreIdStoreNo", "代理分仓仓库编号");
            Fields.Add("AgentStoreIdStoreName", "代理分仓仓库名称");
            Fields.Add("BrandId", "产品类型");
            Fields.Add("ActivateNum", "激活数量");
            Fields.Add("RejectActNum", "互斥激活数量");
            Fields.Add("TransferActNum", "划拨激活数量(循环机划拨激活数)");
            Fields.Add("EffectActNum", "有效激活数量");
            Fields.Add("UserApplyNum", "创客申请数量");
            Fields.Add("Remark", "备注");
            MyResult.Add("Fields", Fields);
            AddSysLog("0", "StoreSnActivateSummary", "ExportExcel");
            return Json(MyResult);
        }
    }
}

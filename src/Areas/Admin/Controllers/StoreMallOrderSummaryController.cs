/*
 * Serves the admin pages and JSON endpoints for store mall order summary records: filtered
 * listing, Excel export data, editing of the SEO fields, status changes, sorting and import. The
 * listing and export endpoints build the same SQL filter fragment from optional warehouse and
 * agent warehouse codes and names plus a settlement status, pass it to
 * AdminContentOther.IndexData, and then enrich each returned row. Enrichment adds brand info,
 * warehouse numbers and names read from StoreHouse, and a Chinese settlement label. Write actions
 * go through AdminContentOther and record an AddSysLog entry, and rows whose Status is -1 are
 * hidden from both list queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Library;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using LitJson;
using System.Data;
using System.IO.Compression;
using System.Web;
namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Every action is reached as Admin/StoreMallOrderSummary/{action}.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class StoreMallOrderSummaryController : BaseController
    {
        public StoreMallOrderSummaryController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // The connection string is kept per request, so every request that builds this
            // controller sets its own value; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles backslashes and then single quotes, so a value can sit inside a single-quoted
        /// SQL literal, e.g. O'Neil\ becomes O''Neil\\. Backslashes go first so that the escaping
        /// step does not act on characters it added itself.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public IActionResult Index(StoreMallOrderSummary data, string right)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Returns one page of rows plus an "other" object, with each filter added only when its
        /// parameter is non-empty.
        /// </summary>
        public JsonResult IndexData(StoreMallOrderSummary data, string StoreNo, string StoreName, string AgentStoreNo, string AgentStoreName, string SettleStatusSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> FieldsType = new Dictionary<string, string>();
            FieldsType.Add("CreateDate", "3");
            FieldsType.Add("BrandId", "1");
            // Delete sets Status to -1, so this base condition hides deleted rows while keeping
            // both open (1) and closed (0) ones.
            string wherestr = " and Status>-1";
            if(!string.IsNullOrEmpty(StoreNo))
            {
                // The typed code is resolved to StoreId values through the StoreForCode table, so
                // a code with no match filters out every row.
                wherestr += " and StoreId in (select StoreId from StoreForCode where Code='"+ EscapeSql(StoreNo)+"')";
            }
            if (!string.IsNullOrEmpty(StoreName))
            {
                wherestr += " and StoreId in (select StoreId from StoreForName where Name='" + EscapeSql(StoreName) + "')";
            }
            if (!string.IsNullOrEmpty(AgentStoreNo))
            {
                // The agent filters use the same lookup tables but compare against AgentStoreId
                // instead of StoreId.
                wherestr += " and AgentStoreId in (select StoreId from StoreForCode where Code='" + EscapeSql(AgentStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(AgentStoreName))
            {
                wherestr += " and AgentStoreId in (select StoreId from StoreForName where Name='" + EscapeSql(AgentStoreName) + "')";
            }
            // Only a value that parses as an integer adds a condition, so an empty or non-numeric
            // selection means no settlement filter; the number goes in unquoted.
            if (!string.IsNullOrEmpty(SettleStatusSelect) && int.TryParse(SettleStatusSelect, out int settleStatusValue))
            {
                wherestr += " and SettleStatus=" + settleStatusValue;
            }
            // Rows come back ordered by Id descending, paged by page and limit, as a list under
            // the "data" key.
            Dictionary<string, object> jsonObj = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreMallOrderSummary", FieldsType, "Id desc", "0", page, limit, wherestr);            
            var listitem = (List<Dictionary<string, object>>)jsonObj["data"];
            foreach (var item in listitem)
            {
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                // int.Parse throws if a row's StoreId is null or not numeric, which aborts the
                // whole response.
                int StoreId = int.Parse(item["StoreId"].ToString());
                // When no warehouse has this Id, an empty StoreHouse is used, so StoreNo and
                // StoreName come out as default values and no exception is raised.
                StoreHouse StoreHouseInfo = db.StoreHouse.Where(m => m.Id==StoreId).FirstOrDefault() ?? new StoreHouse();
                item["StoreNo"] = StoreHouseInfo.StoreNo;
                item["StoreName"] = StoreHouseInfo.StoreName;
                int AgentStoreId = int.Parse(item["AgentStoreId"].ToString());
                StoreHouse AgentStoreHouseInfo = db.StoreHouse.Where(m => m.Id == AgentStoreId).FirstOrDefault() ?? new StoreHouse();
                item["AgentStoreNo"] = AgentStoreHouseInfo.StoreNo;
                item["AgentStoreName"] = AgentStoreHouseInfo.StoreName;
                // 0 becomes "unsettled" and 1 "settled"; any other value stays as the raw number.
                int SettleStatus = int.Parse(item["SettleStatus"].ToString());
                if (SettleStatus == 0) item["SettleStatus"] = "未结算";
                if (SettleStatus == 1) item["SettleStatus"] = "已结算";
                // Non-empty dates are cut to year-month-day form, and an empty date is sent as an
                // empty string.
                item["CreateDate"] = string.IsNullOrEmpty(item["CreateDate"].ToString()) ? "" : DateTime.Parse(item["CreateDate"].ToString()).ToString("yyyy-MM-dd");
            }
            // These four totals are sent under "other" next to the page data, each fixed at 0.
            Dictionary<string, object> otherdata = new Dictionary<string, object>();           
            otherdata.Add("OrderCount", 0);
            otherdata.Add("OrderAmt", 0);
            otherdata.Add("ReturnOrderCount", 0);
            otherdata.Add("ReturnAmt",0);   
            
            jsonObj.Add("other", otherdata);
            JsonResult result = Json(jsonObj);
            return result;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(StoreMallOrderSummary data)
        {
            Dictionary<string, object> Content1 = new Dictionary<string, object>();
            Content1.Add("SeoTitle", data.SeoTitle);
            Content1.Add("SeoKeyword", data.SeoKeyword);
            Content1.Add("SeoDescription", data.SeoDescription);
            int id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("StoreMallOrderSummary", Content1);
            // The log entry uses data.Id from the posted model, not the id returned by
            // AdminContentOther.Add.
            AddSysLog(data.Id.ToString(), "StoreMallOrderSummary", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An Id with no matching row yields an empty model, so the view shows a blank form.
            StoreMallOrderSummary data = db.StoreMallOrderSummary.Where(m => m.Id == Convert.ToInt32(Id)).FirstOrDefault() ?? new StoreMallOrderSummary();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(StoreMallOrderSummary data)
        {
            Dictionary<string, object> Content1 = new Dictionary<string, object>();
            Content1.Add("SeoTitle", data.SeoTitle);
            Content1.Add("SeoKeyword", data.SeoKeyword);
            Content1.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreMallOrderSummary", Content1, data.Id);
            AddSysLog(data.Id.ToString(), "StoreMallOrderSummary", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Takes a comma-separated Id list, e.g. "3,7", and sets Status to -1 on rows 3 and 7,
        /// which removes them from the listing. One log entry holds the whole string and is written
        /// before any row changes.
        /// </summary>
        public string Delete(string Id)
        {
            var strid= Id.Split(',');
            AddSysLog(Id, "StoreMallOrderSummary", "del");
            foreach (var item in strid)
            {
               
                // An empty or non-numeric piece, such as the trailing part of "3,", throws here
                // after the earlier ids in the list have already been updated.
                int id =Int32.Parse(item);
                Dictionary<string, object> Content1 = new Dictionary<string, object>();
                Content1.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreMallOrderSummary", Content1, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 1 on each comma-separated id, with the same parsing rules as Delete.
        /// </summary>
        public string Open(string Id)
        {
            var strid = Id.Split(',');
            AddSysLog(Id, "StoreMallOrderSummary", "open");
            foreach (var item in strid)
            {
                int id = Int32.Parse(item);
                Dictionary<string, object> Content1 = new Dictionary<string, object>();
                Content1.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreMallOrderSummary", Content1, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 0 on each id; closed rows still appear in the listing because the filter
        /// only excludes -1.
        /// </summary>
        public string Close(string Id)
        {
            var strid = Id.Split(',');
            AddSysLog(Id, "StoreMallOrderSummary", "close");
            foreach (var item in strid)
            {
                int id = Int32.Parse(item);
                Dictionary<string, object> Content1 = new Dictionary<string, object>();
                Content1.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreMallOrderSummary", Content1, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value and the row id to AdminContentOther.Sort. Unlike the other
        /// write actions, this one does not call db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("StoreMallOrderSummary", Sort, Id);
            AddSysLog(Id.ToString(), "StoreMallOrderSummary", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded, so it is decoded before being parsed as a JSON
            // array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData jsonData = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so the first array element is skipped, e.g. a three-element array
            // adds two records.
            for (int i = 1; i < jsonData.Count; i++) {
                var item = jsonData[i];
                // Each new record gets only CreateDate and UpdateDate set to the current time.
                db.StoreMallOrderSummary.Add(new StoreMallOrderSummary() {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now                    
                });
                // Saving once per element means a failure partway leaves the rows before it
                // already stored.
                db.SaveChanges();
            }
            AddSysLog("0", "StoreMallOrderSummary", "Import");
            return "success";
        }

        /// <summary>
        /// Applies the same filters as IndexData but returns up to 20000 rows from page 1, limited
        /// to the listed columns. The response is a payload for building an .xlsx file on the
        /// client.
        /// </summary>
        public JsonResult ExportExcel(StoreMallOrderSummary data, string StoreNo, string StoreName, string AgentStoreNo, string AgentStoreName, string SettleStatusSelect)
        {
            Dictionary<string, string> FieldsType = new Dictionary<string, string>();
            FieldsType.Add("CreateDate", "3");
            FieldsType.Add("BrandId", "1");
            string wherestr = " and Status>-1";
            if (!string.IsNullOrEmpty(StoreNo))
            {
                wherestr += " and StoreId in (select StoreId from StoreForCode where Code='" + EscapeSql(StoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreName))
            {
                wherestr += " and StoreId in (select StoreId from StoreForName where Name='" + EscapeSql(StoreName) + "')";
            }
            if (!string.IsNullOrEmpty(AgentStoreNo))
            {
                wherestr += " and AgentStoreId in (select StoreId from StoreForCode where Code='" + EscapeSql(AgentStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(AgentStoreName))
            {
                wherestr += " and AgentStoreId in (select StoreId from StoreForName where Name='" + EscapeSql(AgentStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(SettleStatusSelect) && int.TryParse(SettleStatusSelect, out int settleStatusValue))
            {
                wherestr += " and SettleStatus=" + settleStatusValue;
            }
            Dictionary<string, object> jsonObj = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreMallOrderSummary", FieldsType, "Id desc", "0", 1, 20000, wherestr, "TradeMonth,StoreId,AgentStoreId,BrandId,UnitPrice,OrderNum,OrderAmt,RefundOrderNum,RefundAmt,SettleStatus,Remark,CreateDate", false);
            var listitem = (List<Dictionary<string, object>>)jsonObj["data"];
            foreach (var item in listitem)
            {
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                int StoreId = int.Parse(item["StoreId"].ToString());
                StoreHouse StoreHouseInfo = db.StoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new StoreHouse();
                item["StoreNo"] = StoreHouseInfo.StoreNo;
                item["StoreName"] = StoreHouseInfo.StoreName;
                int AgentStoreId = int.Parse(item["AgentStoreId"].ToString());
                StoreHouse AgentStoreHouseInfo = db.StoreHouse.Where(m => m.Id == AgentStoreId).FirstOrDefault() ?? new StoreHouse();
                item["AgentStoreNo"] = AgentStoreHouseInfo.StoreNo;
                item["AgentStoreName"] = AgentStoreHouseInfo.StoreName;
                int SettleStatus = int.Parse(item["SettleStatus"].ToString());
                if (SettleStatus == 0) item["SettleStatus"] = "未结算";
                if (SettleStatus == 1) item["SettleStatus"] = "已结算";
                item["CreateDate"] = string.IsNullOrEmpty(item["CreateDate"].ToString()) ? "" : DateTime.Parse(item["CreateDate"].ToString()).ToString("yyyy-MM-dd");
                // The raw warehouse ids are dropped after the lookups above, so only the numbers
                // and names reach the spreadsheet.
                item.Remove("StoreId");
                item.Remove("AgentStoreId");
            }
            Dictionary<string, object> jsonObj1 = new Dictionary<string, object>();
            // Info carries the suggested file name, a Chinese report prefix plus the current
            // timestamp, and Obj carries the rows.
            jsonObj1.Add("Status", "1");
            jsonObj1.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            jsonObj1.Add("Obj", listitem);
            // Maps each row key to its Chinese column header, e.g. StoreNo to warehouse number and
            // SettleStatus to settlement status.
            Dictionary<string, object> fileds = new Dictionary<string, object>();
            fileds.Add("StoreNo", "仓库编号");
            fileds.Add("StoreName", "仓库名称");
            fileds.Add("AgentStoreNo", "代理分仓编号");
            fileds.Add("AgentStoreName", "代理分仓名称");
            fileds.Add("BrandId", "产品类型");
            fileds.Add("TradeMonth", "交易所在月份");
            fileds.Add("CreateDate", "交易日期");
            fileds.Add("UnitPrice", "单价(元)");
            fileds.Add("OrderNum", "订单数量");
            fileds.Add("OrderAmt", "订单金额(元)");
            fileds.Add("RefundOrderNum", "退款订单数量");
            fileds.Add("RefundAmt", "退款金额(元)");
            fileds.Add("SettleStatus", "结算状态");
            fileds.Add("Remark", "备注");
            fileds.Add("UpdateMan", "操作人");
            fileds.Add("UpdateDate", "操作时间");
            jsonObj1.Add("Fields", fileds);
            // The export itself is logged with id "0", because it is not tied to a single record.
            AddSysLog("0", "StoreMallOrderSummary", "ExportExcel");
            JsonResult result = Json(jsonObj1);
            return result;
        }
    }
}

/*
 * Serves the admin screens for profit-receive records: listing, add, edit, status changes,
 * sorting, JSON import and export. Listing and export build the same filter, a per-column search
 * map plus an extra SQL fragment that excludes Status -1 and adds any chosen Type, RelationType or
 * State. Both pass that filter to AdminContent.IndexData, then rewrite the code values in the
 * returned rows into Chinese display labels. Writes go through AdminContent or the db context and
 * are logged with AddSysLog; most are then committed with db.SaveChanges. Delete, Open and Close
 * only set the Status column, and that column is what the listing filter reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.RegularExpressions;
using Library;
using MySystem.Models;
using System.Security.Cryptography;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Every action is reached at Admin/ProfitReceiveRecord/{action}; the GET and POST forms of Add
    /// and Edit share one path and are told apart by HTTP method.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitReceiveRecordController : BaseController
    {
        public ProfitReceiveRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) :
            base(accessor, logger, setting)
        {
        }

        /// <summary>
        /// Removes every character outside A-Z, a-z, 0-9 and underscore, then wraps the rest in
        /// single quotes so it can be joined into the filter text. For example, "STORE_OWNER"
        /// becomes 'STORE_OWNER' and "a-b c" becomes 'abc'; input made only of other characters
        /// becomes ''.
        /// </summary>
        private static string SqlValue(string value)
        {
            return "'" + Regex.Replace(value, "[^A-Za-z0-9_]", "") + "'";
        }

        /// <summary>
        /// Renders the list page only; the rows come later from IndexData. The rights info and the
        /// right parameter go to the view through ViewBag.
        /// </summary>
        public IActionResult Index(ProfitReceiveRecord data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        public JsonResult IndexData(ProfitReceiveRecord data, string TypeSelect, string RelationTypeSelect,
            string StateSelect, int page = 1, int limit = 30)
        {
            // Names the columns the search map offers to IndexData, each with a code: CreateDate
            // gets 3 and the rest get 1. ExportExcel builds the same map, so changes belong in
            // both places.
            Dictionary<string, string> sqlWhere = new Dictionary<string, string>();
            sqlWhere.Add("CreateDate", "3");
            sqlWhere.Add("SubMchid", "1");
            sqlWhere.Add("AppId", "1");
            sqlWhere.Add("SubAppId", "1");
            sqlWhere.Add("Account", "1");
            sqlWhere.Add("TransactionId", "1");
            sqlWhere.Add("OutOrderNo", "1");
            sqlWhere.Add("OrderId", "1");
            // The fragment starts with " and " because it is appended to a condition built
            // elsewhere. The Status>-1 term hides rows that Delete marked with -1.
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(TypeSelect))
            {
                strWhere += " and Type=" + SqlValue(TypeSelect);
            }

            if (!string.IsNullOrEmpty(RelationTypeSelect))
            {
                strWhere += " and RelationType=" + SqlValue(RelationTypeSelect);
            }

            if (!string.IsNullOrEmpty(StateSelect))
            {
                strWhere += " and State=" + SqlValue(StateSelect);
            }

            // Asks for ProfitReceiveRecord rows newest first ("Id desc"), one page of size limit,
            // with all columns ("*"). The result dictionary holds the rows under the "data" key.
            Dictionary<string, object> fieldsInfo =
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitReceiveRecord",
                    sqlWhere, "Id desc", "0", page, limit, strWhere, "*", true);
            List<Dictionary<string, object>> dbo = fieldsInfo["data"] as List<Dictionary<string, object>>;
            // Each check compares the original code held in the local variable, so a label written
            // by one check cannot match a later one. A code not listed here passes through
            // unchanged.
            foreach (var row in dbo)
            {
                string Type = row["Type"].ToString();
                if (Type == "MERCHANT_ID") row["Type"] = "商户ID";
                if (Type == "PERSONAL_OPENID") row["Type"] = "个人openid";
                if (Type == "PERSONAL_SUB_OPENID") row["Type"] = "个人sub_openid";
                if (Type == "") row["Type"] = "";
                string RelationType = row["RelationType"].ToString();
                if (RelationType == "SERVICE_PROVIDER") row["RelationType"] = "服务商";
                if (RelationType == "STORE") row["RelationType"] = "门店";
                if (RelationType == "STAFF") row["RelationType"] = "员工";
                if (RelationType == "STORE_OWNER") row["RelationType"] = "店主";
                if (RelationType == "PARTNER") row["RelationType"] = "合作伙伴";
                if (RelationType == "HEADQUARTER") row["RelationType"] = "总部";
                if (RelationType == "BRAND") row["RelationType"] = "品牌方";
                if (RelationType == "DISTRIBUTOR") row["RelationType"] = "分销商";
                if (RelationType == "USER") row["RelationType"] = "用户";
                if (RelationType == "SUPPLIER") row["RelationType"] = "供应商";
                if (RelationType == "CUSTOM") row["RelationType"] = "自定义";
                if (RelationType == "") row["RelationType"] = "";
                // Adds a display column: "1" becomes 是 (yes), and any other value, including 0 or
                // empty, becomes 否 (no). The raw UnfreezeUnsplit value stays in the row.
                row["UnfreezeUnsplitName"] = row["UnfreezeUnsplit"].ToString() == "1" ? "是" : "否";
                string State = row["State"].ToString();
                if (State == "PROCESSING") row["State"] = "处理中";
                if (State == "FINISHED") row["State"] = "分账完成";
                if (State == "") row["State"] = "";
            }

            // The rows were changed in place, so the dictionary from IndexData, paging data
            // included, goes back with the labels applied.
            return Json(fieldsInfo);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(ProfitReceiveRecord data)
        {
            // Type, RelationType and the other form fields are copied as posted. No value is
            // checked or translated before the insert.
            Dictionary<string, object> fieldValue = new Dictionary<string, object>();
            fieldValue.Add("MerchantId", data.MerchantId);
            fieldValue.Add("SubMchid", data.SubMchid);
            fieldValue.Add("AppId", data.AppId);
            fieldValue.Add("SubAppId", data.SubAppId);
            fieldValue.Add("Type", data.Type);
            fieldValue.Add("Account", data.Account);
            fieldValue.Add("Name", data.Name);
            fieldValue.Add("RelationType", data.RelationType);
            fieldValue.Add("CustomRelation", data.CustomRelation);
            fieldValue.Add("TransactionId", data.TransactionId);
            fieldValue.Add("OutOrderNo", data.OutOrderNo);
            fieldValue.Add("Amount", data.Amount);
            fieldValue.Add("Description", data.Description);
            fieldValue.Add("UnfreezeUnsplit", data.UnfreezeUnsplit);
            fieldValue.Add("SeoTitle", data.SeoTitle);
            fieldValue.Add("SeoKeyword", data.SeoKeyword);
            fieldValue.Add("SeoDescription", data.SeoDescription);
            int newId = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("ProfitReceiveRecord",
                fieldValue, 0, true);
            AddSysLog(data.Id.ToString(), "ProfitReceiveRecord", "add");
            // Commits pending changes on the shared db context, such as the log entry AddSysLog
            // may have queued, after the AdminContent insert.
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id, or the default 0, yields an empty record instead of null, so the view
            // can read ViewBag.data either way.
            ProfitReceiveRecord data = db.ProfitReceiveRecord.FirstOrDefault(m => m.Id == Id) ??
                                       new ProfitReceiveRecord();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(ProfitReceiveRecord data)
        {
            Dictionary<string, object> fieldValue = new Dictionary<string, object>();
            fieldValue.Add("MerchantId", data.MerchantId);
            fieldValue.Add("SubMchid", data.SubMchid);
            fieldValue.Add("AppId", data.AppId);
            fieldValue.Add("SubAppId", data.SubAppId);
            fieldValue.Add("Type", data.Type);
            fieldValue.Add("Account", data.Account);
            fieldValue.Add("Name", data.Name);
            fieldValue.Add("RelationType", data.RelationType);
            fieldValue.Add("CustomRelation", data.CustomRelation);
            fieldValue.Add("TransactionId", data.TransactionId);
            fieldValue.Add("OutOrderNo", data.OutOrderNo);
            fieldValue.Add("Amount", data.Amount);
            fieldValue.Add("Description", data.Description);
            fieldValue.Add("UnfreezeUnsplit", data.UnfreezeUnsplit);
            fieldValue.Add("SeoTitle", data.SeoTitle);
            fieldValue.Add("SeoKeyword", data.SeoKeyword);
            fieldValue.Add("SeoDescription", data.SeoDescription);
            // Updates the row chosen by data.Id with every listed field, so fields left blank on
            // the form overwrite the stored values.
            new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitReceiveRecord", fieldValue,
                data.Id);
            AddSysLog(data.Id.ToString(), "ProfitReceiveRecord", "update");
            db.SaveChanges();
            return "success";
        }


        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,12". int.Parse throws on any part that is
            // not a whole number, for example an empty part from "3,,7". Rows updated before that
            // part keep their change, but the final SaveChanges does not run.
            string[] TempArray = Id.Split(new char[] {','});
            // The log entry gets the whole raw Id list once, before any row is touched.
            AddSysLog(Id, "ProfitReceiveRecord", "del");
            foreach (var TempId in TempArray)
            {
                int RId = int.Parse(TempId);
                Dictionary<string, object> fieldValue = new Dictionary<string, object>();
                // This is a soft delete: the row stays, and the Status>-1 filter in IndexData and
                // ExportExcel hides it.
                fieldValue.Add("Status", -1);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitReceiveRecord",
                    fieldValue, RId);
            }

            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] TempArray = Id.Split(new char[] {','});
            AddSysLog(Id, "ProfitReceiveRecord", "open");
            foreach (var TempId in TempArray)
            {
                int RId = int.Parse(TempId);
                Dictionary<string, object> fieldValue = new Dictionary<string, object>();
                // Status 1 is the enabled state. Like Delete, this splits the list on commas and
                // stops at the first part that fails to parse.
                fieldValue.Add("Status", 1);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitReceiveRecord",
                    fieldValue, RId);
            }

            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] TempArray = Id.Split(new char[] {','});
            AddSysLog(Id, "ProfitReceiveRecord", "close");
            foreach (var TempId in TempArray)
            {
                int RId = int.Parse(TempId);
                Dictionary<string, object> fieldValue = new Dictionary<string, object>();
                // Status 0 disables the row but keeps it visible in the listing, because only -1
                // is filtered out.
                fieldValue.Add("Status", 0);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitReceiveRecord",
                    fieldValue, RId);
            }

            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value and the row Id to AdminContent.Sort. This action does not
            // call db.SaveChanges.
            new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProfitReceiveRecord", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitReceiveRecord", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The client sends the sheet URL-encoded. It must decode to a JSON array of objects
            // whose keys match the property names read below.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jsonData = JsonMapper.ToObject(ExcelData);
            // Starts at 1, so the first element of the array is never imported.
            for (int i = 1; i < jsonData.Count; i++)
            {
                JsonData TempData = jsonData[i];
                // Type, RelationType and State are not read from the import, so new rows keep the
                // model's default values for them. Numbers go through function.CheckInt or
                // CheckNum before int, decimal or ulong parsing.
                db.ProfitReceiveRecord.Add(new ProfitReceiveRecord()
                {
                    CreateDate = DateTime.Now, UpdateDate = DateTime.Now,
                    MerchantId = int.Parse(function.CheckInt(TempData["MerchantId"].ToString())),
                    SubMchid = TempData["SubMchid"].ToString(),
                    AppId = TempData["AppId"].ToString(),
                    SubAppId = TempData["SubAppId"].ToString(),
                    Account = TempData["Account"].ToString(),
                    Name = TempData["Name"].ToString(),
                    CustomRelation = TempData["CustomRelation"].ToString(),
                    TransactionId = TempData["TransactionId"].ToString(),
                    OutOrderNo = TempData["OutOrderNo"].ToString(),
                    Amount = decimal.Parse(function.CheckNum(TempData["Amount"].ToString())),
                    Description = TempData["Description"].ToString(),
                    UnfreezeUnsplit = ulong.Parse(function.CheckInt(TempData["UnfreezeUnsplit"].ToString())),
                    SeoTitle = TempData["SeoTitle"].ToString(),
                    SeoKeyword = TempData["SeoKeyword"].ToString(),
                    SeoDescription = TempData["SeoDescription"].ToString()
                });
                // Saving after each row means rows before a failing one stay in the table.
                db.SaveChanges();
            }

            // One log entry covers the whole import, with "0" in place of a record Id.
            AddSysLog("0", "ProfitReceiveRecord", "Import");
            return "success";
        }

        public JsonResult ExportExcel(ProfitReceiveRecord data, string TypeSelect, string RelationTypeSelect,
            string StateSelect)
        {
            // Same search map and SQL fragment as IndexData, so the export matches the filters
            // shown on the list page.
            Dictionary<string, string> sqlWhere = new Dictionary<string, string>();
            sqlWhere.Add("CreateDate", "3");
            sqlWhere.Add("SubMchid", "1");
            sqlWhere.Add("AppId", "1");
            sqlWhere.Add("SubAppId", "1");
            sqlWhere.Add("Account", "1");
            sqlWhere.Add("TransactionId", "1");
            sqlWhere.Add("OutOrderNo", "1");
            sqlWhere.Add("OrderId", "1");
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(TypeSelect))
            {
                strWhere += " and Type=" + SqlValue(TypeSelect);
            }

            if (!string.IsNullOrEmpty(RelationTypeSelect))
            {
                strWhere += " and RelationType=" + SqlValue(RelationTypeSelect);
            }

            if (!string.IsNullOrEmpty(StateSelect))
            {
                strWhere += " and State=" + SqlValue(StateSelect);
            }

            // Reads up to 20000 rows from page 1, with an empty field list and false as the last
            // argument where IndexData passes "*" and true.
            Dictionary<string, object> fieldsInfo =
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitReceiveRecord",
                    sqlWhere, "Id desc", "0", 1, 20000, strWhere, "", false);
            List<Dictionary<string, object>> dbo = fieldsInfo["data"] as List<Dictionary<string, object>>;
            foreach (var row in dbo)
            {
                string Type = row["Type"].ToString();
                if (Type == "MERCHANT_ID") row["Type"] = "商户ID";
                if (Type == "PERSONAL_OPENID") row["Type"] = "个人openid";
                if (Type == "PERSONAL_SUB_OPENID") row["Type"] = "个人sub_openid";
                if (Type == "") row["Type"] = "";
                string RelationType = row["RelationType"].ToString();
                if (RelationType == "SERVICE_PROVIDER") row["RelationType"] = "服务商";
                if (RelationType == "STORE") row["RelationType"] = "门店";
                if (RelationType == "STAFF") row["RelationType"] = "员工";
                if (RelationType == "STORE_OWNER") row["RelationType"] = "店主";
                if (RelationType == "PARTNER") row["RelationType"] = "合作伙伴";
                if (RelationType == "HEADQUARTER") row["RelationType"] = "总部";
                if (RelationType == "BRAND") row["RelationType"] = "品牌方";
                if (RelationType == "DISTRIBUTOR") row["RelationType"] = "分销商";
                if (RelationType == "USER") row["RelationType"] = "用户";
                if (RelationType == "SUPPLIER") row["RelationType"] = "供应商";
                if (RelationType == "CUSTOM") row["RelationType"] = "自定义";
                if (RelationType == "") row["RelationType"] = "";
                row["UnfreezeUnsplitName"] = row["UnfreezeUnsplit"].ToString() == "1" ? "是" : "否";
                string State = row["State"].ToString();
                if (State == "PROCESSING") row["State"] = "处理中";
                if (State == "FINISHED") row["State"] = "分账完成";
                if (State == "") row["State"] = "";
            }

            // The client reads this envelope: Status "1", a file name in Info, the labelled rows
            // in Obj and column settings in Fields.
            Dictionary<string, object> Result = new Dictionary<string, object>();
            Result.Add("Status", "1");
            // The file name carries the local time, for example Excel报表-2020-01-31T14:05:09.xlsx.
            Result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Result.Add("Obj", dbo);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            // Fields is always sent empty here.
            Result.Add("Fields", Fields);
            AddSysLog("0", "ProfitReceiveRecord", "ExportExcel");
            return Json(Result);
        }
    }
}

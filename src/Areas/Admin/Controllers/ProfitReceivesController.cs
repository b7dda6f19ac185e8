/*
 * Serves the admin pages for ProfitReceives records: list and export queries, add and edit forms,
 * batch status changes, sort order and a JSON import. Most reads and writes go through a
 * Library.AdminContent built per request from the current HttpContext and
 * PublicFunction.MainTables, while the edit form load and Import use the db context directly. The
 * list and export actions share the same filter building and the same mapping of Type and
 * RelationType codes to display labels, so a change to one should be mirrored in the other. Status
 * works as a state flag: Open sets 1, Close sets 0, Delete sets -1, and listings exclude -1. Every
 * write action records an AddSysLog entry and returns the plain string "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;
using LitJson;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Actions are reached as Admin/ProfitReceives/{action}, so the public method names form the
    /// URL and renaming one changes its route.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitReceivesController : BaseController
    {
        public ProfitReceivesController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
        }

        /// <summary>
        /// Renders the list view with only RightInfo and the right value in ViewBag; no records are
        /// loaded here.
        /// </summary>
        public IActionResult Index(ProfitReceives data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        public JsonResult IndexData(ProfitReceives data, string TypeSelect, string RelationTypeSelect, int page = 1, int limit = 30)
        {
            // The same five columns with the same codes are passed by ExportExcel, so keep the two
            // maps in step.
            Dictionary<string, string> keyType = new Dictionary<string, string>();
            keyType.Add("CreateDate", "3");
            keyType.Add("SubMchid", "1");
            keyType.Add("AppId", "1");
            keyType.Add("SubAppId", "1");
            keyType.Add("Account", "1");

            // Starting from Status>-1 hides rows soft-deleted by Delete (Status -1) while keeping
            // both open (1) and closed (0) rows; each later clause begins with " and " so
            // IndexData receives a fragment it can append.
            string Where = " and Status>-1";
            // Example: TypeSelect "MERCHANT_ID" passes FilterValue as 'MERCHANT_ID', giving " and
            // Status>-1 and Type='MERCHANT_ID'"; a value with a space or other symbol yields null
            // and that filter is dropped.
            if (!string.IsNullOrEmpty(TypeSelect) && FilterValue(TypeSelect) != null)
            {
                Where = Where + " and Type=" + FilterValue(TypeSelect) + "";
            }
            if (!string.IsNullOrEmpty(RelationTypeSelect) && FilterValue(RelationTypeSelect) != null)
            {
                Where = Where + " and RelationType=" + FilterValue(RelationTypeSelect) + "";
            }

            Library.AdminContent content = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
            // The caller's page and limit are passed through, and "*" requests every column;
            // ExportExcel calls the same method with different paging and flags.
            Dictionary<string, object> Results = content.IndexData("ProfitReceives", keyType, "Id desc", "0", page, limit, Where, "*", true);
            List<Dictionary<string, object>> list = Results["data"] as List<Dictionary<string, object>>;
            // Each row is rewritten in place, so the returned JSON carries display values instead
            // of the stored codes.
            foreach (Dictionary<string, object> c in list)
            {
                // int.Parse requires the stored MerchantId to be an integer string; the raw id is
                // then replaced by whatever GetMerchantInfoInfo returns.
                c["MerchantId"] = RelationClass.GetMerchantInfoInfo(int.Parse(c["MerchantId"].ToString()));
                // Only Status "1" gets the first label; 0 and any other value get the second, and
                // -1 rows never reach here because of the Where filter.
                c["StatusName"] = c["Status"].ToString() == "1" ? "正常" : "关闭";
                string Type = c["Type"].ToString();
                // Only matching codes are reassigned, so a Type not listed here is shown as its
                // raw code.
                if (Type == "MERCHANT_ID")
                    c["Type"] = "商户ID";
                if (Type == "PERSONAL_OPENID")
                    c["Type"] = "个人openid";
                if (Type == "PERSONAL_SUB_OPENID")
                    c["Type"] = "个人sub_openid";
                if (Type == "")
                    c["Type"] = "";

                // Eleven RelationType codes are mapped; any other value passes through unchanged.
                string RelationType = c["RelationType"].ToString();
                if (RelationType == "SERVICE_PROVIDER")
                    c["RelationType"] = "服务商";
                if (RelationType == "STORE")
                    c["RelationType"] = "门店";
                if (RelationType == "STAFF")
                    c["RelationType"] = "员工";
                if (RelationType == "STORE_OWNER")
                    c["RelationType"] = "店主";
                if (RelationType == "PARTNER")
                    c["RelationType"] = "合作伙伴";
                if (RelationType == "HEADQUARTER")
                    c["RelationType"] = "总部";
                if (RelationType == "BRAND")
                    c["RelationType"] = "品牌方";
                if (RelationType == "DISTRIBUTOR")
                    c["RelationType"] = "分销商";
                if (RelationType == "USER")
                    c["RelationType"] = "用户";
                if (RelationType == "SUPPLIER")
                    c["RelationType"] = "供应商";
                if (RelationType == "CUSTOM")
                    c["RelationType"] = "自定义";
                if (RelationType == "")
                    c["RelationType"] = "";

            }

            // The whole Results dictionary is returned, so any keys IndexData adds besides "data"
            // also reach the client.
            return Json(Results);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Builds the column map from twelve bound fields; Id, Status and the dates are not in the
        /// map.
        /// </summary>
        [HttpPost]
        public string Add(ProfitReceives data)
        {
            Dictionary<string, object> keyValues = new Dictionary<string, object>();
            keyValues.Add("MerchantId", data.MerchantId);
            keyValues.Add("SubMchid", data.SubMchid);
            keyValues.Add("AppId", data.AppId);
            keyValues.Add("SubAppId", data.SubAppId);
            keyValues.Add("Type", data.Type);
            keyValues.Add("Account", data.Account);
            keyValues.Add("Name", data.Name);
            keyValues.Add("RelationType", data.RelationType);
            keyValues.Add("CustomRelation", data.CustomRelation);
            keyValues.Add("SeoTitle", data.SeoTitle);
            keyValues.Add("SeoKeyword", data.SeoKeyword);
            keyValues.Add("SeoDescription", data.SeoDescription);

            Library.AdminContent content = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
            // SaveChanges runs after AddSysLog so changes tracked on db during this request are
            // written before the response.
            int Id = content.Add("ProfitReceives", keyValues, 0, true);
            AddSysLog(data.Id.ToString(), "ProfitReceives", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Id defaults to 0; when no row matches, an empty ProfitReceives is handed to the view
            // so the form renders blank instead of failing on null.
            ProfitReceives data = db.ProfitReceives.Where(m => m.Id == Id).FirstOrDefault();
            if (data == null)
            {
                data = new ProfitReceives();
            }
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(ProfitReceives data)
        {
            // Writes the same twelve columns as Add to the row with data.Id; keep both maps in
            // step when adding a field.
            Dictionary<string, object> keyValues = new Dictionary<string, object>();
            keyValues.Add("MerchantId", data.MerchantId);
            keyValues.Add("SubMchid", data.SubMchid);
            keyValues.Add("AppId", data.AppId);
            keyValues.Add("SubAppId", data.SubAppId);
            keyValues.Add("Type", data.Type);
            keyValues.Add("Account", data.Account);
            keyValues.Add("Name", data.Name);
            keyValues.Add("RelationType", data.RelationType);
            keyValues.Add("CustomRelation", data.CustomRelation);
            keyValues.Add("SeoTitle", data.SeoTitle);
            keyValues.Add("SeoKeyword", data.SeoKeyword);
            keyValues.Add("SeoDescription", data.SeoDescription);

            Library.AdminContent content = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
            content.Edit("ProfitReceives", keyValues, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitReceives", "update");
            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma list: "3,7" edits rows 3 and 7. An empty or non-numeric piece, such as
            // from a trailing comma in "3,7,", makes int.Parse throw.
            string[] ids = Id.Split(',');
            // The log entry is written with the full Id string before any row is touched.
            AddSysLog(Id, "ProfitReceives", "del");
            Library.AdminContent content = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
            foreach (string i in ids)
            {
                int Ids = int.Parse(i);
                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                // Status -1 is a soft delete: the row stays but the Status>-1 filter hides it from
                // listing and export.
                keyValues.Add("Status", -1);
                content.Edit("ProfitReceives", keyValues, Ids);

            }
            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "ProfitReceives", "open");
            Library.AdminContent content = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
            foreach (string i in ids)
            {
                int Ids = int.Parse(i);
                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                // Same comma-list handling as Delete; Status 1 marks the row open.
                keyValues.Add("Status", 1);
                content.Edit("ProfitReceives", keyValues, Ids);
            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "ProfitReceives", "close");
            Library.AdminContent content = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
            foreach (string i in ids)
            {
                int Ids = int.Parse(i);
                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                // Same comma-list handling as Delete; Status 0 marks the row closed.
                keyValues.Add("Status", 0);
                content.Edit("ProfitReceives", keyValues, Ids);
            }
            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            Library.AdminContent content = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
            // Passes the new Sort value and row Id to content.Sort; unlike the other writes, no
            // db.SaveChanges follows.
            content.Sort("ProfitReceives", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitReceives", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The posted text is URL-decoded first, then parsed as a JSON array of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            // Element 0 is skipped by starting at 1, so an array of 4 elements adds 3 rows.
            for (int i = 1; i < jd.Count; i++)
            {
                LitJson.JsonData l = jd[i];
                // Each added row sets only CreateDate and UpdateDate, taken from the server clock.
                db.ProfitReceives.Add(new ProfitReceives()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                // Saving inside the loop commits each row at once, so a failure partway leaves the
                // earlier rows stored.
                db.SaveChanges();
            }
            AddSysLog("0", "ProfitReceives", "Import");
            return "success";
        }

        /// <summary>
        /// 后台列表导出Excel
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(ProfitReceives data, string TypeSelect, string RelationTypeSelect)
        {
            Dictionary<string, string> keyType = new Dictionary<string, string>();
            keyType.Add("CreateDate", "3");
            keyType.Add("SubMchid", "1");
            keyType.Add("AppId", "1");
            keyType.Add("SubAppId", "1");
            keyType.Add("Account", "1");

            // Same filter construction as IndexData, so exported rows match what the list shows
            // apart from paging.
            string Where = " and Status>-1";
            if (!string.IsNullOrEmpty(TypeSelect) && FilterValue(TypeSelect) != null)
            {
                Where = Where + " and Type=" + FilterValue(TypeSelect) + "";
            }
            if (!string.IsNullOrEmpty(RelationTypeSelect) && FilterValue(RelationTypeSelect) != null)
            {
                Where = Where + " and RelationType=" + FilterValue(RelationTypeSelect) + "";
            }

            Library.AdminContent content = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables);
            // Always requests page 1 with a limit of 20000, an empty column string and the flag
            // set to false, instead of the caller's paging.
            Dictionary<string, object> keyValues = content.IndexData("ProfitReceives", keyType, "Id desc", "0", 1, 20000, Where, "", false);
            List<Dictionary<string, object>> list = keyValues["data"] as List<Dictionary<string, object>>;
            // Same code-to-label mapping as IndexData, applied to every exported row.
            foreach (Dictionary<string, object> c in list)
            {
                c["MerchantId"] = RelationClass.GetMerchantInfoInfo(int.Parse(c["MerchantId"].ToString()));
                c["StatusName"] = c["Status"].ToString() == "1" ? "正常" : "关闭";
                string Type = c["Type"].ToString();
                if (Type == "MERCHANT_ID")
                    c["Type"] = "商户ID";
                if (Type == "PERSONAL_OPENID")
                    c["Type"] = "个人openid";
                if (Type == "PERSONAL_SUB_OPENID")
                    c["Type"] = "个人sub_openid";
                if (Type == "")
                    c["Type"] = "";

                string RelationType = c["RelationType"].ToString();
                if (RelationType == "SERVICE_PROVIDER")
                    c["RelationType"] = "服务商";
                if (RelationType == "STORE")
                    c["RelationType"] = "门店";
                if (RelationType == "STAFF")
                    c["RelationType"] = "员工";
                if (RelationType == "STORE_OWNER")
                    c["RelationType"] = "店主";
                if (RelationType == "PARTNER")
                    c["RelationType"] = "合作伙伴";
                if (RelationType == "HEADQUARTER")
                    c["RelationType"] = "总部";
                if (RelationType == "BRAND")
                    c["RelationType"] = "品牌方";
                if (RelationType == "DISTRIBUTOR")
                    c["RelationType"] = "分销商";
                if (RelationType == "USER")
                    c["RelationType"] = "用户";
                if (RelationType == "SUPPLIER")
                    c["RelationType"] = "供应商";
                if (RelationType == "CUSTOM")
                    c["RelationType"] = "自定义";
                if (RelationType == "")
                    c["RelationType"] = "";


            }
            // Response shape: Status "1", Info as a file name stamped with the current time in
            // yyyy-MM-ddTHH:mm:ss form, Obj as the mapped rows, and Fields as an empty dictionary.
            Dictionary<string, object> results = new Dictionary<string, object>();
            results.Add("Status", "1");
            results.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            results.Add("Obj", list);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            results.Add("Fields", Fields);
            AddSysLog("0", "ProfitReceives", "ExportExcel");

            return Json(results);
        }

        private static string FilterValue(string value)
        {
            // Accepts letters, digits and underscores with an optional quote at either end;
            // anything else returns null so the caller skips that filter.
            if (!Regex.IsMatch(value, "^'?[A-Za-z0-9_]+'?$"))
                return null;
            // Strips any quotes and wraps the value in a single pair: "STORE", "'STORE'" and
            // "'STORE" all become 'STORE'.
            return "'" + value.Trim('\'') + "'";
        }

    }

}

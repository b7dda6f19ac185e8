/*
 * Serves the admin pages for role records: list, add, edit, bulk status changes, sort, import and
 * export. Each action builds a dictionary of column values and passes it, with the table name
 * "SysAdminRole", to a new AdminContentOther on the current HttpContext, which does the query or
 * write. Status is the shared state: Delete sets -1, Close 0 and Open 1, and the list and export
 * queries filter on Status>-1. Most writes end with AddSysLog and then bsdb.SaveChanges.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Library;
using MySystem.BsModels;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using LitJson;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class SysAdminRoleController : BaseController
    {
        public SysAdminRoleController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting) {
            // Runs on every request, so each new controller instance sets that request's
            // connection string from configuration; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }

        public IActionResult Index(SysAdminRole data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // Builds a JavaScript object fragment for the view; for Name abc the result is `,
            // where: {Name:"abc"}`. JavaScriptStringEncode escapes quotes and backslashes so the
            // name cannot break out of the string literal.
            string where = "";
            where += "Name:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.Name) + "\",";
            // The Name entry is always appended above, so this check always passes and the
            // trailing comma is always trimmed.
            if (!string.IsNullOrEmpty(where))
            {
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
            ViewBag.Condition = where;
            return View();
        }
        //Ajax加载数据
        public JsonResult IndexData(SysAdminRole data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> Condition = new Dictionary<string, string>();
            // The Name filter is passed to IndexData with its mode value as given.
            Condition.Add("Name", "2");
            // Returns page `page` of `limit` rows, newest Id first. The extra clause " and
            // Status>-1" hides the rows Delete has marked -1.
            Dictionary<string, object> Res = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("SysAdminRole", Condition, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            List<Dictionary<string, object>> Result = (List<Dictionary<string, object>>)Res["data"];
            foreach (Dictionary<string, object> item in Result)
            {

            }
            return Json(Res);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(SysAdminRole data)
        {
            Dictionary<string, object> Data = new Dictionary<string, object>();
            Data.Add("Name", data.Name);
            Data.Add("Details", data.Details);
            // Wraps the right list in commas so every entry has a comma on both sides; for
            // example, a,b is stored as ,a,b,.
            Data.Add("RightInfo", "," + data.RightInfo + ",");
            Data.Add("SeoTitle", data.SeoTitle);
            Data.Add("SeoKeyword", data.SeoKeyword);
            Data.Add("SeoDescription", data.SeoDescription);
            // The new row's Id comes back from Add and is used as the key of the log entry.
            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("SysAdminRole", Data, 0, true);
            AddSysLog(Id.ToString(), "SysAdminRole", "add");
            // Commits whatever is still pending on bsdb after the log call.
            bsdb.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id, including the default 0, gives an empty role, so the view renders a
            // blank form instead of failing.
            SysAdminRole sysadminrole = bsdb.SysAdminRole.FirstOrDefault(m => m.Id == Id) ?? new SysAdminRole();
            ViewBag.data = sysadminrole;
            return View();
        }
        [HttpPost]
        public string Edit(SysAdminRole data)
        {
            Dictionary<string, object> Data = new Dictionary<string, object>();
            Data.Add("Name", data.Name);
            Data.Add("Details", data.Details);
            // Uses the same comma wrapping as Add, so rows stay comparable whichever path saved
            // them.
            Data.Add("RightInfo", "," + data.RightInfo + ",");
            Data.Add("SeoTitle", data.SeoTitle);
            Data.Add("SeoKeyword", data.SeoKeyword);
            Data.Add("SeoDescription", data.SeoDescription);
            // The row to update is picked by data.Id from the posted form.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SysAdminRole", Data, data.Id);
            AddSysLog(data.Id.ToString(), "SysAdminRole", "update");
            bsdb.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7". Each piece goes through int.Parse, so an
            // empty or non-numeric piece throws partway through the loop.
            string[] Ids = Id.Split(',');
            // The log entry records the whole list and is written before any row changes.
            AddSysLog(Id, "SysAdminRole", "del");
            foreach (string pid in Ids)
            {
                int did = int.Parse(pid);
                Dictionary<string, object> Data = new Dictionary<string, object>();
                // A soft delete: the row stays in the table, but the Status>-1 filter drops it
                // from the list and the export.
                Data.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SysAdminRole", Data, did);
            }
            bsdb.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "SysAdminRole", "open");
            foreach (string pid in Ids)
            {
                int did = int.Parse(pid);
                Dictionary<string, object> Data = new Dictionary<string, object>();
                // Open sets Status 1; Close, below, sets 0. Both values still pass the Status>-1
                // filter.
                Data.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SysAdminRole", Data, did);
            }
            bsdb.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "SysAdminRole", "close");
            foreach (string pid in Ids)
            {
                int did = int.Parse(pid);
                Dictionary<string, object> Data = new Dictionary<string, object>();
                Data.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SysAdminRole", Data, did);
            }
            bsdb.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value for this one Id to AdminContentOther, then logs the change.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("SysAdminRole", Sort, Id);
            AddSysLog(Id.ToString(), "SysAdminRole", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The client sends the sheet as URL-encoded JSON, which is decoded before parsing.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData Data = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so the first element of the array is never imported.
            for (int i = 1; i < Data.Count; i++)
            {
                JsonData pd = Data[i];
                bsdb.SysAdminRole.Add(new SysAdminRole
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                // Saves after each row, so rows added before a failure stay in the database.
                bsdb.SaveChanges();
            }
            AddSysLog("0", "SysAdminRole", "Import");
            return "success";
        }

        public JsonResult ExportExcel(SysAdminRole data)
        {
            Dictionary<string, string> Condition = new Dictionary<string, string>();
            Condition.Add("Name", "2");
            // Reads at most 20000 rows from page 1 with the same filters as the list, and without
            // the final flag that IndexData sets to true.
            Dictionary<string, object> Res = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("SysAdminRole", Condition, "Id desc", "0", 1, 20000, " and Status>-1" ,"" , false);
            List<Dictionary<string, object>> Result = (List<Dictionary<string, object>>)Res["data"];
            foreach (Dictionary<string, object> item in Result)
            {

            }
            Dictionary<string, object> back = new Dictionary<string, object>();
            back.Add("Status", "1");
            // The suggested file name carries the export time, for example 2024-01-31T09:05:00.
            back.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            // The rows go back as JSON under Obj, with Status "1" and an empty Fields map.
            back.Add("Obj", Result);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            back.Add("Fields", Fields);
            AddSysLog("0", "SysAdminRole", "ExportExcel");
            return Json(back);
        }
    }
}

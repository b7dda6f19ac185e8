/*
 * Serves the admin pages for CouponsForUser records: the list page and its data feed, add and edit
 * forms, delete, status toggles, sort order, and Excel-style import and export. Most writes go
 * through a new AdminContentOther built from the current HttpContext and
 * PublicFunction.MainTables, followed by an AddSysLog entry and db.SaveChanges. Import is the
 * exception: it adds entities directly to db. IndexData and ExportExcel use the same search
 * parameter map, so the export matches what the list can filter on.
 */
#pragma warning disable 1998
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Web;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Pomelo.EntityFrameworkCore.MySql.Scaffolding.Internal;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class CouponsForUserController : BaseController
    {
        public CouponsForUserController(IHttpContextAccessor accessor,ILogger<BaseController> logger,IOptions<Setting> setting)
        : base(accessor, logger, setting)
        {
            // Assigns a static connection string on every controller construction, so each request
            // resets a value shared by all OtherMySqlConn users.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        public IActionResult Index(CouponsForUser data,string right)
        {
            ViewBag.RightInfo = RightInfo ;
            ViewBag.right = right;
            string ConditionTemp = "" ;
            // With IsUse 1 and IsLock 0, the next two lines produce IsUse:"1",IsLock:"0", and the
            // block below trims the last comma and wraps it as , where: {IsUse:"1",IsLock:"0"}.
            ConditionTemp = ConditionTemp + "IsUse:\"" + data.IsUse.ToString() + "\",";
            ConditionTemp = ConditionTemp + "IsLock:\"" + data.IsLock.ToString() + "\",";
            // Both fields are always appended above, so this branch runs on every request.
            if (!string.IsNullOrEmpty(ConditionTemp))
            {
                ConditionTemp = ConditionTemp.TrimEnd(',');
                ConditionTemp = ", where: {" + ConditionTemp + "}" ;
            }
            ViewBag.Condition = ConditionTemp ;
            return View();
        }
        public JsonResult IndexData(CouponsForUser data, int page = 1, int limit = 30)
        {
        // The keys name the searchable fields; their code values are interpreted inside
        // AdminContentOther.IndexData, which also applies the Id desc ordering and paging.
        Dictionary<string, string> Params = new Dictionary<string, string>();
        Params.Add("CreateDate", "3");
        Params.Add("IsUse", "1");
        Params.Add("IsLock", "1");
        Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("CouponsForUser", Params, "Id desc", "False", page, limit);
        return Json(result);
            }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo ;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(CouponsForUser data)
        {
            // Id is not put in the map, so the new row's key comes from the store; SEO fields pass
            // through as bound, possibly null.
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("IsUse", data.IsUse);
            dicData.Add("IsLock", data.IsLock);
            dicData.Add("UseDate", data.UseDate);
            dicData.Add("SeoTitle", data.SeoTitle);
            dicData.Add("SeoKeyword", data.SeoKeyword);
            dicData.Add("SeoDescription", data.SeoDescription);
        int result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("CouponsForUser", dicData, 0, true);
        // Logs the Id bound from the form, not the value returned by Add.
        AddSysLog(data.Id.ToString(), "CouponsForUser", "add");
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo ;
            ViewBag.right = right;
            // Falls back to an empty entity when no row has this Id, so the view always receives a
            // non-null object.
            var data = db.CouponsForUser.FirstOrDefault(m => m.Id == Id) ?? new CouponsForUser();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(CouponsForUser data)
        {
            // Only these columns are written; Id selects the row instead.
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("IsUse", data.IsUse);
            dicData.Add("IsLock", data.IsLock);
            dicData.Add("UseDate", data.UseDate);
            dicData.Add("SeoTitle", data.SeoTitle);
            dicData.Add("SeoKeyword", data.SeoKeyword);
            dicData.Add("SeoDescription", data.SeoDescription);
        new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CouponsForUser", dicData, data.Id);
        AddSysLog(data.Id.ToString(), "CouponsForUser", "update");
            db.SaveChanges();
            return "success";
        }
        public string Delete(string Id)
        {
            // Id is a comma-separated list, so "3,7" handles row 3 and then row 7. An empty or
            // non-numeric entry makes int.Parse throw after the log line is already written,
            // leaving earlier rows processed.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "CouponsForUser", "del");

            foreach (string tid in Ids)
            {
                int eid = int.Parse(tid);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("CouponsForUser", eid);
            }
            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "CouponsForUser", "open");

            foreach (string tid in Ids)
            {
                int MenuId = int.Parse(tid);
                Dictionary<string, object> dicData = new Dictionary<string, object>();
                // Open writes Status 1 and Close writes Status 0. Both use the same per-Id Edit
                // loop.
                dicData.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CouponsForUser", dicData, MenuId);
            }
            db.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "CouponsForUser", "close");

            foreach (string tid in Ids)
            {
                int eid = int.Parse(tid);
                Dictionary<string, object> dicData = new Dictionary<string, object>();
                dicData.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CouponsForUser", dicData, eid);
            }
            db.SaveChanges();
            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            // Sort is passed before Id. This action does not call db.SaveChanges.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("CouponsForUser", Sort, Id);
            AddSysLog(Id.ToString(), "CouponsForUser", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
                       // ExcelData arrives URL-encoded. After decoding it must be a JSON array of
                       // row objects keyed by the column labels used in ExportExcel.
                       ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData ReDate = JsonMapper.ToObject(ExcelData);
            // Starts at 1, so the first array element is never imported.
            for (var i = 1; i < ReDate.Count; i++)
            {
                                JsonData D = ReDate[i];
                // ulong.Parse throws on a blank or non-numeric cell. Because SaveChanges runs per
                // row, rows before the failing one stay saved.
                ulong IsUse = ulong.Parse(D["是否使用"].ToString());
                ulong IsLock = ulong.Parse(D["是否锁定"].ToString());
                string UseDate = D["使用时间"].ToString();
                db.CouponsForUser.Add(new CouponsForUser ()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    IsUse = IsUse,
                    IsLock = IsLock,
                     UseDate = DateTime.Parse(UseDate),
                });
                // Saving inside the loop commits each row separately rather than as one batch.
                db.SaveChanges();
            }
            AddSysLog("0", "CouponsForUser", "Import");
            return "success";
        }

        public JsonResult ExportExcel(CouponsForUser data)
        {
        Dictionary<string, string> Params = new Dictionary<string, string>();
        Params.Add("CreateDate", "3");
        Params.Add("IsUse", "1");
        Params.Add("IsLock", "1");
        // Asks for page 1 with a limit of 20000, so larger result sets are cut to that many rows.
        // Only IsUse, IsLock and UseDate are selected.
        Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("CouponsForUser", Params, "Id desc", "False", 1, 20000, "", "IsUse,IsLock,UseDate", false);

            // Becomes null if IndexData returns data in another shape, and Obj is then sent as
            // null.
            var jo = result["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> ReMsg = new Dictionary<string, object>();
            ReMsg.Add("Status","1");
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        // These header labels are the same keys Import reads from each row.
        dicData.Add("IsUse", "是否使用");
        dicData.Add("IsLock", "是否锁定");
        dicData.Add("UseDate", "使用时间");
            // The file name carries the export time in yyyy-MM-ddTHH:mm:ss form. The client is
            // expected to build the .xlsx from Obj and Fields.
            ReMsg.Add("Info","Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ReMsg.Add("Obj", jo);
            ReMsg.Add("Fields", dicData);


            AddSysLog("0", "CouponsForUser", "ExportExcel");
            return Json(ReMsg);



        }
    }
}

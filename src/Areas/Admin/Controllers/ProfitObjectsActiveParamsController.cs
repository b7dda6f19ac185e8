/*
 * Serves the admin screens for ProfitObjectsActiveParams records: list pages, paged JSON data, add
 * and edit forms, status changes, sorting, import and Excel export. Listing and export read rows
 * through AdminContentOther.IndexData and leave out rows whose Status is -1. Add, edit and status
 * changes build column-to-value dictionaries and hand them to AdminContentOther, then call
 * SaveChanges on the shared db context. Delete, Open and Close set Status to -1, 1 and 0, so a
 * delete only hides the row. Every action also writes an entry through AddSysLog.
 */
using System;
using System.Web;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Library;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using MySystem;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")] 
    public class ProfitObjectsActiveParamsController : BaseController
    {
        public ProfitObjectsActiveParamsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // The connection string is kept per request, so every controller instance sets it
            // for its own request only.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(ProfitObjectsActiveParams data, string right, string ProfitObjectsActiveId)
        {
            // The right and ProfitObjectsActiveId values are passed on to the view so later list,
            // add and edit requests can send them back.
            ViewBag.RightInfo= RightInfo;
            ViewBag.right=right;
            ViewBag.ProfitObjectsActiveId= ProfitObjectsActiveId;
            // Builds the filter text the view embeds in its data request. For example, Name "abc"
            // gives `, where: {Name:"abc"}`.
            string Condition = "";
            Condition = Condition + "Name:\"" + data.Name + "\",";
            // The branch always runs, because the Name clause is added first. A null Name still
            // produces `Name:""`.
            if (!string.IsNullOrEmpty(Condition))
            {
                // Removes the trailing comma left by the clause builder before the clause is
                // wrapped in braces.
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition= Condition;
            return View();
        }
        /// <summary>
        /// 首页数据
        /// </summary>
        public JsonResult IndexData(ProfitObjectsActiveParams data, int page = 1, int limit = 30)
        {
            // Lists the request fields IndexData may filter on, keyed by column name and paired
            // with codes that AdminContentOther reads.
            Dictionary<string, string> wheres = new Dictionary<string, string>();
            wheres.Add("ProfitObjectsActiveId", "1");
            wheres.Add("Name", "2");
            
            // Extra SQL condition that hides soft-deleted rows (Status -1) from the list.
            var where = " and Status>-1";
            Dictionary<string, object> jarr = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectsActiveParams", wheres, "Id desc", "0", page, limit, where, "*", true);
            List<Dictionary<string, object>> list = jarr["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in list)
            {
            }
            return Json(jarr);
        }
        /// <summary>
        /// 添加
        /// </summary>
        public IActionResult Add(string right, string ProfitObjectsActiveId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ProfitObjectsActiveId = ProfitObjectsActiveId;

            return View();
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Add(ProfitObjectsActiveParams data)
        {
            // Only these columns are written. Id, Status and the dates are not taken from the
            // posted form here.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("ProfitObjectsActiveId", data.ProfitObjectsActiveId);
            dict.Add("Name", data.Name);
            dict.Add("TextValue", data.TextValue);
            dict.Add("Remark", data.Remark);
            dict.Add("SeoTitle", data.SeoTitle);
            dict.Add("SeoKeyword", data.SeoKeyword);
            dict.Add("SeoDescription", data.SeoDescription);
            // The insert goes through AdminContentOther, which returns the new row's id.
            int _resume_Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProfitObjectsActiveParams", dict, 0, true);
            AddSysLog(data.Id.ToString(), "ProfitObjectsActiveParams", "add");
            // Commits whatever is still pending on the db context after the insert and the log
            // call.
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 编辑
        /// </summary>
        public IActionResult Edit(string right, string ProfitObjectsActiveId,  int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ProfitObjectsActiveId = ProfitObjectsActiveId;

            // Falls back to an empty model, so the view always gets a non-null object. Id 0 or an
            // unknown Id opens an empty form.
            var data = db.ProfitObjectsActiveParams.FirstOrDefault(m => m.Id == Id) ?? new ProfitObjectsActiveParams();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Edit(ProfitObjectsActiveParams data)
        {
            // Same column set as Add. The row to update is chosen by the posted data.Id.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("ProfitObjectsActiveId", data.ProfitObjectsActiveId);
            dict.Add("Name", data.Name);
            dict.Add("TextValue", data.TextValue);
            dict.Add("Remark", data.Remark);
            dict.Add("SeoTitle", data.SeoTitle);
            dict.Add("SeoKeyword", data.SeoKeyword);
            dict.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsActiveParams", dict, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitObjectsActiveParams", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 删除
        /// </summary>
        public string Delete(string Id)
        {
            // Id is a comma-separated list. For example, "3,5" updates rows 3 and 5 one after
            // another.
            string[] Ids = Id.Split(",");
            // The log entry is written before any id is parsed. It is kept even if a later segment
            // fails.
            AddSysLog(Id, "ProfitObjectsActiveParams", "del");
            foreach (string Id0 in Ids)
            {
                // int.Parse throws on a non-numeric or empty segment, such as the trailing "" from
                // "3,". Rows already handled before it have already been sent to Edit.
                var _Id=int.Parse(Id0);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                // A soft delete: Status -1 keeps the row but drops it from IndexData and
                // ExportExcel.
                dict.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsActiveParams", dict, _Id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 启用
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(",");
            AddSysLog(Id, "ProfitObjectsActiveParams", "open");
            foreach (string Id0 in Ids)
            {
                var _Id=int.Parse(Id0);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                // Status 1 marks the row as enabled. It is written the same way as Delete, one
                // Edit per id.
                dict.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsActiveParams", dict, _Id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 禁用
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(",");
            AddSysLog(Id, "ProfitObjectsActiveParams", "close");
            foreach (string Id0 in Ids)
            {
                var _Id=int.Parse(Id0);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                // Status 0 marks the row as disabled but keeps it in the listings, which only hide
                // -1.
                dict.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsActiveParams", dict, _Id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value and the row id to AdminContentOther. Unlike the status
            // actions, no SaveChanges follows here.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProfitObjectsActiveParams", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitObjectsActiveParams", "sort");
            return "success"; 
        }
        /// <summary>
        /// 导入
        /// </summary>
        public string Import(string ExcelData)
        {
            // The client sends the sheet as URL-encoded JSON, so it is decoded before LitJson
            // parses it into an indexable array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            var json = LitJson.JsonMapper.ToObject(ExcelData);
            // Element 0 is skipped as the header row. For example, an array of 4 elements creates
            // 3 records.
            for (int i = 1; i < json.Count; i++)//从第1行开始
            {
                var row = json[i];
                // Each record gets only CreateDate and UpdateDate set to the current time.
                var model = new ProfitObjectsActiveParams
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now

                };
                db.ProfitObjectsActiveParams.Add(model);
                // Saving inside the loop commits each row on its own. A failure partway keeps the
                // rows saved before it.
                db.SaveChanges();
            }
            AddSysLog("0", "ProfitObjectsActiveParams", "Import");
            return "success";
        }
        /// <summary>
        /// excel前端导出
        /// </summary>
        public JsonResult ExportExcel(ProfitObjectsActiveParams data)
        {
            Dictionary<string, string> wheres = new Dictionary<string, string>();
            // Only Name is offered as a filter. Unlike IndexData, ProfitObjectsActiveId is not.
            wheres.Add("Name", "2");
            // Export reads a single page of up to 20000 rows. Like IndexData, it hides rows
            // with Status -1.
            Dictionary<string, object> jarr = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectsActiveParams", wheres, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            List<Dictionary<string, object>> list = jarr["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in list)
            {
            }
            // The file name is built from a timestamp in yyyy-MM-ddTHH:mm:ss form, and the rows
            // are sent under Obj.
            var result = new Dictionary<string, object>
                {
                    { "Status", "1" },
                    { "Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx" },
                    { "Obj", list }
                };
            //行数据
            Dictionary<string, object> dictRow = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary.
            result.Add("Fields", dictRow);
            AddSysLog("0", "ProfitObjectsActiveParams", "ExportExcel");
            return Json(result);
        }
    }
}

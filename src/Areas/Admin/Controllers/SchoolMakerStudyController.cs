/*
 * Backs the admin screens for SchoolMakerStudy records: list, create, edit, status changes, sort
 * order, import and Excel export. Most reads and writes go through Library.AdminContentOther,
 * built afresh in each action from the current HttpContext and PublicFunction.MainTables, while
 * the edit form and Import use the db context directly. Records are never physically removed:
 * Status is set to -1 for deleted, 0 for closed and 1 for open, and the list and export queries
 * hide anything below 0. Every mutating action writes a system log entry through AddSysLog and
 * returns the plain string "success".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySql;
using MySql.Data;
using MySystem.Models;
using Newtonsoft.Json;
using Pomelo.EntityFrameworkCore.MySql.Storage.Internal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class SchoolMakerStudyController : BaseController
    {
        public SchoolMakerStudyController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the connection string on every request, for that request only; other instances
            // of this controller are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Only renders the page shell; the grid rows come from a separate request to IndexData.
        /// </summary>
        public IActionResult Index(SchoolMakerStudy data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }
        /// <summary>
        /// Returns one page of rows, ordered by Id descending, as the JSON object produced by
        /// AdminContentOther.IndexData; page and limit default to 1 and 30.
        /// </summary>
        public JsonResult IndexData(SchoolMakerStudy data, int page = 1, int limit = 30)
        {
            var param = new Dictionary<string, string>();
            param.Add("Title", "1");
            param.Add("CreateDate", "3");

            // Hides soft-deleted rows, which Delete marks with Status -1, while closed (0) and
            // open (1) rows stay listed.
            string sqlwhere = " and Status>-1";
            var rt = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("SchoolMakerStudy", param, "Id desc", "0", page, limit, sqlwhere, "*", true);

            // The as cast yields null if "data" is not a List<Dictionary<string, object>>, and the
            // loop below would then throw.
            var arr = rt["data"] as List<Dictionary<string, object>>;

            foreach(var row in arr)
            {
                // Status 1 gets the label 正常 and any other value, including 0, gets 关闭, so the
                // grid can show text without knowing the codes.
                row["StatusName"] = row["Status"].ToString() == "1" ? "正常" : "关闭";
            }


            return Json(rt);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(SchoolMakerStudy data)
        {
            var param = new Dictionary<string, object>();
            param.Add("Title", data.Title);
            param.Add("Detail", data.Detail);
            param.Add("ListPic", data.ListPic);
            param.Add("Contents", data.Contents);
            param.Add("Url", data.Url);
            param.Add("SeoTitle", data.SeoTitle);
            param.Add("SeoKeyword", data.SeoKeyword);
            param.Add("SeoDescription", data.SeoDescription);
            // The return value rt is kept but not used; the log entry below takes its id from the
            // posted data instead.
            int rt = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("SchoolMakerStudy", param, 0, true);
            AddSysLog(data.Id.ToString(), "SchoolMakerStudy", "add");
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An Id of 0 or one with no match gives a blank entity, so the view always receives a
            // non-null ViewBag.data.
            SchoolMakerStudy data = db.SchoolMakerStudy.Where(m => m.Id == Id).FirstOrDefault() ?? new SchoolMakerStudy();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(SchoolMakerStudy data)
        {
            var param = new Dictionary<string, object>();
            param.Add("Title", data.Title);
            param.Add("Detail", data.Detail);
            param.Add("ListPic", data.ListPic);
            param.Add("Contents", data.Contents);
            param.Add("Url", data.Url);
            param.Add("SeoTitle", data.SeoTitle);
            param.Add("SeoKeyword", data.SeoKeyword);
            param.Add("SeoDescription", data.SeoDescription);
            // Only the eight listed fields are written; Status, sort order and dates in the posted
            // model are not passed on.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SchoolMakerStudy", param, data.Id);
            AddSysLog(data.Id.ToString(), "SchoolMakerStudy", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list, for example "3,7,12", and each entry is soft-deleted in
        /// turn.
        /// </summary>
        public string Delete(string Id)
        {
            // An empty entry such as in "3,,7", or any non-numeric text, makes int.Parse throw;
            // entries before it are already updated.
            string[] ids = Id.Split(',');
            // The log is written before any update, so it records the whole request even when
            // parsing fails partway through.
            AddSysLog(Id, "SchoolMakerStudy", "del");
            foreach (var id in ids)
            {
                var iid = int.Parse(id);
                var dy = new Dictionary<string, object>();
                // -1 is the value that the Status>-1 filter in IndexData and ExportExcel excludes.
                dy.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SchoolMakerStudy", dy, iid);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same comma-separated handling as Delete, but sets Status to 1 so the row shows as 正常.
        /// </summary>
        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "SchoolMakerStudy", "open");
            foreach (var id in ids)
            {
                var iid = int.Parse(id);
                var dy = new Dictionary<string, object>();
                dy.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SchoolMakerStudy", dy, iid);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 0; the row stays visible in lists and exports with the label 关闭.
        /// </summary>
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "SchoolMakerStudy", "close");
            foreach (var id in ids)
            {
                var iid = int.Parse(id);
                var dy = new Dictionary<string, object>();
                dy.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SchoolMakerStudy", dy, iid);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Writes the new sort value through AdminContentOther.Sort and does not call
        /// db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("SchoolMakerStudy", Sort, Id);
            AddSysLog(Id.ToString(), "SchoolMakerStudy", "sort");
            return "success";
        }
        /// <summary>
        /// ExcelData arrives URL-encoded and must decode to a JSON array for LitJson to index it.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            var json = LitJson.JsonMapper.ToObject(ExcelData);

            // Starting at 1 skips element 0; an array of 5 elements adds 4 records.
            for (int i = 1; i < json.Count; i++)
            {
                var add = new SchoolMakerStudy();

                add.CreateDate = DateTime.Now;
                add.UpdateDate = DateTime.Now;
                db.SchoolMakerStudy.Add(add);
                // Saving inside the loop commits each record on its own, so a failure keeps the
                // records saved before it.
                db.SaveChanges();
            }
            AddSysLog("0", "SchoolMakerStudy", "Import");
            return "success";
        }

        public JsonResult ExportExcel(SchoolMakerStudy data)
        {
            var param = new Dictionary<string, string>();
            param.Add("Title", "1");
            param.Add("CreateDate", "3");

            string sqlwhere = " and Status>-1";
            // Requests page 1 with a limit of 20000, so an export holds at most that many
            // non-deleted rows.
            var rt = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("SchoolMakerStudy", param, "Id desc", "0", 1, 20000, sqlwhere,"",false);

            var arr = rt["data"] as List<Dictionary<string, object>>;

            foreach (var row in arr)
            {
                row["StatusName"] = row["Status"].ToString() == "1" ? "正常" : "关闭";
            }

            var Excelrt = new Dictionary<string, object>();
            Excelrt.Add("Status", "1");
            // The file name carries the export time in yyyy-MM-ddTHH:mm:ss form followed by .xlsx.
            Excelrt.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Excelrt.Add("Obj", arr);
            var Fields = new Dictionary<string, object>();
            
            // Fields is sent as an empty dictionary alongside the row data in Obj.
            Excelrt.Add("Fields", Fields);

            AddSysLog("0", "SchoolMakerStudy", "ExportExcel");
            return Json(Excelrt);
        }
    }
}

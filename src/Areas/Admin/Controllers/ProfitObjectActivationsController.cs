/*
 * Provides admin pages and JSON endpoints for activation records tied to a profit object: listing,
 * adding, editing, deleting, switching status on or off, sorting, importing and exporting. The
 * page actions only fill ViewBag with the permission info, the right value and the ObjectId, so
 * the views can carry that context into their later calls. Data actions build field dictionaries
 * and send them to AdminContentOther with the table name "ProfitObjectActivations". Most of them
 * then write an entry with AddSysLog and call db.SaveChanges.
 */
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Session;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;


namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitObjectActivationsController : BaseController
    {

        public ProfitObjectActivationsController(IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {


            // This request's connection string is set from app settings on every request, since the
            // controller is created per request; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        public IActionResult Index(ProfitObjectActivations data, string right, string ObjectId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;
            string wheres = "";
            if (!string.IsNullOrEmpty(wheres))
            {
                wheres = wheres.TrimEnd(',');
                wheres = ", where: {" + wheres + "}";
            }
            ViewBag.Condition = wheres;
            return View();
        }

        /// <summary>
        /// Returns one page of rows, newest Id first. Each row's numeric LimitDateKind is swapped
        /// for a display label before the result is sent back as JSON.
        /// </summary>
        public JsonResult IndexData(ProfitObjectActivations data, int page = 1, int limit = 30)
        {
            // The list is filtered to the ObjectId the page was opened with; "1" is the
            // equality search mode.
            var where = new Dictionary<string, string> { };
            where.Add("ObjectId", "1");

            var rs = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectActivations", where, "Id desc", "0", page, limit);
            var l = rs["data"] as List<Dictionary<string, object>>;
            // The codes map as 1 to day, 2 to month, 3 to year and 4 to custom. Any other number
            // stays as it is. A null or non-numeric value makes int.Parse throw, and the whole
            // request fails.
            foreach (var ll in l)
            {
                var k = int.Parse(ll["LimitDateKind"].ToString());
                if (k == 1) ll["LimitDateKind"] = "天";
                if (k == 2) ll["LimitDateKind"] = "月";
                if (k == 3) ll["LimitDateKind"] = "年";
                if (k == 4) ll["LimitDateKind"] = "自定义";
            }
            return Json(rs);
        }

        public IActionResult Add(string right, string ObjectId)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;
            return View();
		}

        [HttpPost]
        public string Add(ProfitObjectActivations data)
        {
            var d = new Dictionary<string, object>();
            d.Add("ObjectId", data.ObjectId);
            d.Add("LimitDateKind", data.LimitDateKind);
            d.Add("LimitDateVal", data.LimitDateVal);
            d.Add("LimitCustomerDate", data.LimitCustomerDate);
            d.Add("ExpiredNumber", data.ExpiredNumber);
            d.Add("ProfitNumber", data.ProfitNumber);
            d.Add("MachineCount", data.MachineCount);
            d.Add("StartDate", data.StartDate);
            d.Add("EndDate", data.EndDate);
            d.Add("Code", data.Code);
            d.Add("SeoTitle", data.SeoTitle);
            d.Add("SeoKeyword", data.SeoKeyword);
            d.Add("SeoDescription", data.SeoDescription);
            var newid = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProfitObjectActivations", d, 0, true);
            AddSysLog(data.Id.ToString(), "ProfitObjectActivations", "add");
            db.SaveChanges();

            return "success";
        }

		public IActionResult Edit(string right, string ObjectId, int Id = 0)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;
            // If Id is 0 or matches no row, the view gets a blank record instead of null, so the
            // form shows empty fields.
            var data = db.ProfitObjectActivations.Where(m => m.Id == Id).FirstOrDefault() ?? new ProfitObjectActivations();
            ViewBag.data = data;
			return View();
		}

        [HttpPost]
        public string Edit(ProfitObjectActivations data)
        {
            var d = new Dictionary<string, object>();
            d.Add("ObjectId", data.ObjectId);
            d.Add("LimitDateKind", data.LimitDateKind);
            d.Add("LimitDateVal", data.LimitDateVal);
            d.Add("LimitCustomerDate", data.LimitCustomerDate);
            d.Add("ExpiredNumber", data.ExpiredNumber);
            d.Add("ProfitNumber", data.ProfitNumber);
            d.Add("MachineCount", data.MachineCount);
            d.Add("StartDate", data.StartDate);
            d.Add("EndDate", data.EndDate);
            d.Add("Code", data.Code);
            d.Add("SeoTitle", data.SeoTitle);
            d.Add("SeoKeyword", data.SeoKeyword);
            d.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectActivations", d, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitObjectActivations", "update");
            db.SaveChanges();


            return "success";
        }

		/// <summary>
		/// Id is a comma-separated list, for example "3,5", which deletes row 3 and then row 5. The
		/// log entry records the raw list before any deletion runs. A non-numeric item makes
		/// int.Parse throw partway through, so earlier items in the list are already deleted.
		/// </summary>
		public string Delete(string Id)
		{
            string[] id = Id.Split(',');

            AddSysLog(Id, "ProfitObjectActivations", "del");
            foreach (string i in id)
            {
                var ids = int.Parse(i);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProfitObjectActivations", ids);
            }
            db.SaveChanges();

            return "success";
		}

        /// <summary>
        /// Sets Status to 1 for each id in the comma-separated list, one Edit call per id. Parsing
        /// fails in the same way as in Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] id = Id.Split(',');

            AddSysLog(Id, "ProfitObjectActivations", "open");
            foreach (string i in id)
            {
                var ids = int.Parse(i);
                Dictionary<string, object> di = new Dictionary<string, object>();
                di.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectActivations", di, ids);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// The reverse of Open: sets Status to 0 for each listed id.
        /// </summary>
        public string Close(string Id)
        {
            string[] id = Id.Split(',');

            AddSysLog(Id, "ProfitObjectActivations", "close");
            foreach (string i in id)
            {
                var ids = int.Parse(i);
                Dictionary<string, object> di = new Dictionary<string, object>();
                di.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectActivations", di, ids);
            }
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// Passes the new sort value for a single row to AdminContentOther.Sort and then logs it.
        /// Unlike the other write actions, it does not call db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProfitObjectActivations", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitObjectActivations", "sort");
            return "success";
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
		{

            // The posted JSON arrives URL-encoded and has to be decoded before LitJson can parse
            // it.
            ExcelData=System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData dt = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first element of the array is never turned into a
            // record.
            for (int i = 1; i < dt.Count; i++)
            {
                LitJson.JsonData dr = dt[i];

                ProfitObjectActivations model = new ProfitObjectActivations();
                model.CreateDate = DateTime.Now;
                model.UpdateDate = DateTime.Now;
                // Each record is saved as soon as it is added, so a failure on a later item leaves
                // the earlier rows stored.
                db.ProfitObjectActivations.Add(model);
                db.SaveChanges();
            }
            AddSysLog("0", "ProfitObjectActivations", "Import"); return "success";
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(ProfitObjectActivations data)
        {
            // The filter dictionary is empty, so the export is not limited to any ObjectId.
            Dictionary<string, string> where = new Dictionary<string, string> { };

            // Reads page 1 with a limit of 20000, so at most 20000 rows are exported, newest Id
            // first.
            var imglist = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectActivations", where, "Id desc", "0", 1, 20000, "", "", false);
            var imglistss = imglist["data"] as List<Dictionary<string, object>>;
            Dictionary<string, object> ex = new Dictionary<string, object>();
            ex.Add("Status", "1");
            // Info holds the download file name, a fixed prefix followed by the current local time
            // in yyyy-MM-ddTHH:mm:ss format and the .xlsx extension.
            ex.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ex.Add("Obj", imglistss);

            Dictionary<string, object> fields = new Dictionary<string, object>();




            // Fields is sent as an empty dictionary, so the response carries no column mapping.
            ex.Add("Fields", fields);
            AddSysLog("0", "ProfitObjectActivations", "ExportExcel");
            return Json(ex);
        }
    }
}

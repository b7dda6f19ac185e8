/*
 * Serves the admin pages and JSON endpoints for MerchantParamSet records: listing, add, edit, soft
 * delete, open and close, sort, import from posted JSON, and export of rows. Every write goes
 * through AdminContent bound to the current request and PublicFunction.MainTables, with row status
 * carried in the Status field (-1 deleted, 0 closed, 1 open). All writes except Sort call
 * db.SaveChanges afterwards. Listing and export both filter on Status>-1, so rows marked by Delete
 * drop out of them. Edit also re-reads the saved row and caches it in Redis.
 */
using System;
using System.Web;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using LitJson;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.Util;
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Library;
namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routes resolve to Admin/MerchantParamSet/{action}, so each public method is reached by its
    /// own name, for example Admin/MerchantParamSet/Delete.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MerchantParamSetController : BaseController
    {
        public MerchantParamSetController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting): base(accessor, logger, setting)
        {
        }
        /// <summary>
        /// Only renders the list page; the rows are fetched afterwards through IndexData, and the
        /// data argument is not read here.
        /// </summary>
        public IActionResult Index(MerchantParamSet data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 列表数据查询
        /// </summary>
        /// <param name="data">参数对象</param>
        /// <param name="page">当前页</param>
        /// <param name="limit">每页显示条数</param>
        public JsonResult IndexData(MerchantParamSet data, int page = 1, int limit = 30)
        {
            var SearchList = new Dictionary<string, string>();
            // Status>-1 hides rows that Delete set to -1, while keeping both open (1) and closed
            // (0) rows.
            string OtherWhere = " and Status>-1";
            // Rows are sorted by Id descending and paged by page and limit, so page 2 with limit
            // 30 asks for the second block of 30 rows; SearchList is empty, so no search filter is
            // passed.
            var list = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantParamSet", SearchList, "Id desc", "0", page, limit, OtherWhere, "*", true);
            var dt = list["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> row in dt)
            {
            }
            // The whole IndexData result is returned as JSON, including its "data" list.
            return Json(list);
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 增
        /// </summary>
        [HttpPost]
        public string Add(MerchantParamSet data)
        {
            // These keys are the column names AdminContent receives for the MerchantParamSet
            // table; Status, CreateDate and Id are not set here.
            var ArrField = new Dictionary<string, object>();
            ArrField.Add("IsAll", data.IsAll);
            ArrField.Add("MinPayMoney", data.MinPayMoney);
            ArrField.Add("GetPercent", data.GetPercent);
            ArrField.Add("ProfitDays", data.ProfitDays);
            ArrField.Add("DiviPercent", data.DiviPercent);
            ArrField.Add("DiviPersons", data.DiviPersons);
            ArrField.Add("SeoTitle", data.SeoTitle);
            ArrField.Add("SeoKeyword", data.SeoKeyword);
            ArrField.Add("SeoDescription", data.SeoDescription);
            var Id = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("MerchantParamSet", ArrField, 0, true);
            AddSysLog(data.Id.ToString(), "MerchantParamSet", "add");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Loads the row for Id into ViewBag.data; when Id is 0 or no row matches, an empty
        /// MerchantParamSet is used, so the view always receives an object.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.Id = Id.ToString();
            var data = db.MerchantParamSet.Where(m => m.Id == Id).FirstOrDefault() ?? new MerchantParamSet();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(MerchantParamSet data)
        {
            // Uses the same field set as Add, so Edit can fall back to an insert with identical
            // columns.
            var ArrField = new Dictionary<string, object>();
            ArrField.Add("IsAll", data.IsAll);
            ArrField.Add("MinPayMoney", data.MinPayMoney);
            ArrField.Add("GetPercent", data.GetPercent);
            ArrField.Add("ProfitDays", data.ProfitDays);
            ArrField.Add("DiviPercent", data.DiviPercent);
            ArrField.Add("DiviPersons", data.DiviPersons);
            ArrField.Add("SeoTitle", data.SeoTitle);
            ArrField.Add("SeoKeyword", data.SeoKeyword);
            ArrField.Add("SeoDescription", data.SeoDescription);
            int Id = 0;
            // A posted Id that matches no row, such as 0 from a new form, turns the edit into an
            // insert, and the new Id is then used for the cache step below.
            bool HasData = db.MerchantParamSet.Any(m => m.Id == data.Id);
            if (!HasData)
            {
                Id = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("MerchantParamSet", ArrField, 0, true);
            }
            else
            {
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantParamSet", ArrField, data.Id);
                Id = data.Id;
            }
            AddSysLog(data.Id.ToString(), "MerchantParamSet", "update");
            db.SaveChanges();
            // The row is re-read after SaveChanges so the cached copy reflects the stored values;
            // if it is still missing, an empty object is cached.
            var editData = db.MerchantParamSet.Where(m => m.Id == Id).FirstOrDefault() ?? new MerchantParamSet();
            // The cache key is the table name plus the Id, so Id 5 gives "MerchantParamSet:5".
            RedisDbconn.Instance.Set("MerchantParamSet:" + Id.ToString(), editData);
            return "success";
        }
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7", which marks rows 3 and 7 with Status -1;
            // each piece goes through int.Parse, so a non-numeric piece throws and stops the loop
            // after the earlier ids were already edited.
            var IdArr = Id.Split(',');
            // The whole id list is logged once, before any row is changed.
            AddSysLog(Id.ToString(), "MerchantParamSet", "del");
            foreach (string idstr in IdArr)
            {
                int deleteId = int.Parse(idstr);
                var ArrField = new Dictionary<string, object>();
                ArrField.Add("Status", -1);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantParamSet", ArrField, deleteId);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Runs the same loop as Delete but sets Status to 1 for each listed id.
        /// </summary>
        public string Open(string Id)
        {
            var IdArr = Id.Split(',');
            AddSysLog(Id.ToString(), "MerchantParamSet", "open");
            foreach (string idstr in IdArr)
            {
                int deleteId = int.Parse(idstr);
                var ArrField = new Dictionary<string, object>();
                ArrField.Add("Status", 1);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantParamSet", ArrField, deleteId);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Runs the same loop with Status 0; closed rows still appear in the list because the
        /// filter is Status&gt;-1.
        /// </summary>
        public string Close(string Id)
        {
            var IdArr = Id.Split(',');
            AddSysLog(Id.ToString(), "MerchantParamSet", "close");
            foreach (string idstr in IdArr)
            {
                int deleteId = int.Parse(idstr);
                var ArrField = new Dictionary<string, object>();
                ArrField.Add("Status", 0);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantParamSet", ArrField, deleteId);
            }
            db.SaveChanges();
            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            // Ordering is handed to AdminContent.Sort with the new Sort value for this one Id; no
            // SaveChanges call follows.
            new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Sort("MerchantParamSet", Sort, Id);
            AddSysLog(Id.ToString(), "MerchantParamSet", "sort");
            return "success";
        }
        public string Import(string ExcelData)
        {
            // The posted text is URL-decoded first and then parsed as a JSON array of row objects.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData data = JsonMapper.ToObject(ExcelData);
            // Starting at index 1 skips the first array element, so an array with a single element
            // imports nothing.
            for (int i = 1; i < data.Count; i++)
            {
                JsonData row = data[i];
                // Every field is stored as the string form of its JSON value, and both dates are
                // set to the current time.
                db.MerchantParamSet.Add(new MerchantParamSet
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    IsAll = row["IsAll"].ToString(),
                    MinPayMoney = row["MinPayMoney"].ToString(),
                    GetPercent = row["GetPercent"].ToString(),
                    ProfitDays = row["ProfitDays"].ToString(),
                    DiviPercent = row["DiviPercent"].ToString(),
                    DiviPersons = row["DiviPersons"].ToString(),
                    SeoTitle = row["SeoTitle"].ToString(),
                    SeoKeyword = row["SeoKeyword"].ToString(),
                    SeoDescription = row["SeoDescription"].ToString(),
                });
                // Saving inside the loop commits each row on its own, so a failure partway through
                // leaves the earlier rows stored.
                db.SaveChanges();
            }
            AddSysLog("0", "MerchantParamSet", "Import");
            return "success";
        }
        public JsonResult ExportExcel(MerchantParamSet data)
        {
            var SearchList = new Dictionary<string, string>();
            string OtherWhere = " and Status>-1";
            // Page 1 with limit 20000 caps the export at 20000 rows, using the same Status>-1
            // filter and Id-descending order as the list.
            var list = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantParamSet", SearchList, "Id desc", "0", 1, 20000, OtherWhere, "", false);
            var dt = list["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> row in dt)
            {
            }
            var OutData = new Dictionary<string, object>();
            OutData.Add("Status", "1");
            // Info carries a file name stamped with the current time; no workbook is built here,
            // and the response holds only the rows in Obj and an empty Fields map.
            OutData.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            OutData.Add("Obj", dt);
            var OutFields = new Dictionary<string, object>();
            OutData.Add("Fields", OutFields);
            AddSysLog("0", "MerchantParamSet", "ExportExcel");
            return Json(OutData);
        }
    }
}

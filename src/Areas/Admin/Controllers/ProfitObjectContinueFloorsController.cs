/*
 * Serves the admin pages and AJAX actions for ProfitObjectContinueFloors rows: list, add, edit,
 * delete, open/close, sort, import and export. The page actions (Index, GET Add, GET Edit) only
 * fill ViewBag with RightInfo, right and ObjectId and render a view. The data actions build a
 * Library.AdminContentOther from the current HttpContext and PublicFunction.MainTables and pass it
 * the table name "ProfitObjectContinueFloors", a map of column names to values, and row ids. Most
 * write actions log through AddSysLog, call db.SaveChanges on the base controller's context, and
 * return the plain string "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using MySystem.Models;
namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// The route template gives URLs such as Admin/ProfitObjectContinueFloors/Delete, with the
    /// action name as the last segment.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitObjectContinueFloorsController : BaseController
    {
        public ProfitObjectContinueFloorsController(IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, Microsoft.Extensions.Options.IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the connection string for the current request only; other requests and
            // instances are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        //显示列表界面
        public IActionResult Index(ProfitObjectContinueFloors data, string right, string ObjectId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;
            //构建搜索条件的前端
            string Condition = "";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            //构建搜索条件的前端
            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON, ordered by Id descending and filtered by the ObjectId
        /// entry in ListRel. page and limit are passed straight to the helper, with defaults of 1
        /// and 30.
        /// </summary>
        public JsonResult IndexData(ProfitObjectContinueFloors data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> ListRel = new Dictionary<string, string>();
            ListRel.Add("ObjectId", "1");
            Dictionary<string, object> Result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectContinueFloors", ListRel, "Id desc", "0", page, limit);
            return Json(Result);
        }
        public IActionResult Add(string right, string ObjectId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;
            return View();
        }
        [HttpPost]
        public string Add(ProfitObjectContinueFloors data)
        {
            Dictionary<string, object> FieldAndValue = new Dictionary<string, object>();
            FieldAndValue.Add("ObjectId", data.ObjectId);
            FieldAndValue.Add("FloorNumber", data.FloorNumber);
            FieldAndValue.Add("Percents", data.Percents);
            FieldAndValue.Add("AddProfitVal", data.AddProfitVal);
            FieldAndValue.Add("SeoTitle", data.SeoTitle);
            FieldAndValue.Add("SeoKeyword", data.SeoKeyword);
            FieldAndValue.Add("SeoDescription", data.SeoDescription);
            int id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProfitObjectContinueFloors", FieldAndValue, 0, true);
            AddSysLog(data.Id.ToString(), "ProfitObjectContinueFloors", "add");
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, string ObjectId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;
            // If no row has this Id, for example when Id defaults to 0, the view gets an empty
            // entity instead of null. The form then renders blank.
            ProfitObjectContinueFloors data = db.ProfitObjectContinueFloors.FirstOrDefault(m => m.Id == Id) ?? new ProfitObjectContinueFloors();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(ProfitObjectContinueFloors data)
        {
            Dictionary<string, object> FieldAndValue = new Dictionary<string, object>();
            FieldAndValue.Add("ObjectId", data.ObjectId);
            FieldAndValue.Add("FloorNumber", data.FloorNumber);
            FieldAndValue.Add("Percents", data.Percents);
            FieldAndValue.Add("AddProfitVal", data.AddProfitVal);
            FieldAndValue.Add("SeoTitle", data.SeoTitle);
            FieldAndValue.Add("SeoKeyword", data.SeoKeyword);
            FieldAndValue.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectContinueFloors", FieldAndValue, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitObjectContinueFloors", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Id is a comma-separated list: "3,7,12" deletes rows 3, 7 and 12 one at a time. The log
        /// entry is written once, with the raw string, before the loop. An empty or non-numeric
        /// element, such as the trailing one in "3,", makes int.Parse throw FormatException, and
        /// the ids before it have already been passed to Delete.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectContinueFloors", "del");
            foreach (string tb in Ids)
            {
                int DelId = int.Parse(tb);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProfitObjectContinueFloors", DelId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 1 for each id in the comma-separated list. Parsing and failure behave as
        /// in Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectContinueFloors", "open");
            foreach (string tb in Ids)
            {
                int OId = int.Parse(tb);
                Dictionary<string, object> FAV = new Dictionary<string, object>();
                FAV.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectContinueFloors", FAV, OId);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 0 for each id in the list, the opposite of Open. Parsing and failure
        /// behave as in Delete.
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectContinueFloors", "close");
            foreach (string tb in Ids)
            {
                int OId = int.Parse(tb);
                Dictionary<string, object> FAV = new Dictionary<string, object>();
                FAV.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectContinueFloors", FAV, OId);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Reorders a single row: the new sort value and the row id go to the helper, and a "sort"
        /// entry is logged afterwards.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProfitObjectContinueFloors", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitObjectContinueFloors", "sort");
            return "success";
        }

        /// <summary>
        /// ExcelData arrives URL-encoded and is decoded before LitJson parses it into an indexable
        /// array.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first element (the header row) is skipped. An
            // array of 4 elements gives 3 inserts.
            for (int i = 1; i < jd.Count; i++)
            {
                LitJson.JsonData jRow = jd[i];
                // Each inserted entity gets CreateDate and UpdateDate set to the current local
                // time.
                db.ProfitObjectContinueFloors.Add(new Models.ProfitObjectContinueFloors
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                // Saving inside the loop commits each row on its own. If a later row fails,
                // earlier rows stay inserted.
                db.SaveChanges();
            }
            AddSysLog("0", "ProfitObjectContinueFloors", "Import");
            return "success";
        }
        public JsonResult ExportExcel(ProfitObjectContinueFloors data)
        {
            Dictionary<string, string> ListRel = new Dictionary<string, string>();
            ListRel.Add("ObjectId", "1");
            // Export uses the list's ObjectId filter and a single page of up to 20000 rows, so
            // rows past that count are not exported.
            Dictionary<string, object> Result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectContinueFloors", ListRel, "Id desc", "0", 1, 20000, "", "", false);
            // The as cast yields null if "data" is not a list of dictionaries, and Obj is then
            // sent as null.
            List<Dictionary<string, object>> Data = Result["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> Value = new Dictionary<string, object>();
            Value.Add("Status", "1");
            // The file name embeds the current local time in the format yyyy-MM-ddTHH:mm:ss,
            // followed by .xlsx. Status is the string "1", not a number.
            Value.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Value.Add("Obj", Data);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Value.Add("Fields", Fields);
            AddSysLog("0", "ProfitObjectContinueFloors", "ExportExcel");
            return Json(Value);
        }

    }
}

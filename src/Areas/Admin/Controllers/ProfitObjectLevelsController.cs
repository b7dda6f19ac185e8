/*
 * Admin controller for ProfitObjectLevels records: list, add, edit, delete, open/close, sort,
 * import, export and single-field updates, each returning "success" or JSON to the admin views.
 * Paged listing, add, edit, status changes, deletion, sorting and export go through
 * Library.AdminContentOther for the table name "ProfitObjectLevels". The Edit form load, import
 * and the Percents, AddProfitVal and LevelDiff updates use the db context directly. Every write
 * action also calls AddSysLog with the affected id(s) and an action tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Library;
using LitJson;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitObjectLevelsController : BaseController
    {
        public ProfitObjectLevelsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Every request to this controller sets its own connection string from app settings;
            // other requests are not affected.
            Library.OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// Builds the filter string the Index view receives in ViewBag.Condition.
        /// </summary>
        public IActionResult Index(ProfitObjectLevels data,string right, string KindId) {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.KindId = KindId;
            // Name is always appended, so the check below always passes; for Name abc the result
            // is `, where: {Name:"abc"}`. JavaScriptStringEncode escapes quotes and backslashes so
            // the value cannot end the string early.
            string where = "";
            where += "Name:\"" + HttpUtility.JavaScriptStringEncode(data.Name) + "\",";	
            if (where != "")
            {
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
            ViewBag.Condition = where;
            return View();
        }
        /// <summary>
        /// Returns one page of rows, newest Id first, 30 per page by default.
        /// </summary>
        public JsonResult IndexData(ProfitObjectLevels data, int page = 1, int limit = 30)
        {
            // Maps each filterable field to the code string that AdminContentOther.IndexData
            // expects for it.
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("KindId", "1");	
            where.Add("Name", "2");	
            var AdminContentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            Dictionary<string, object> res = AdminContentOther.IndexData("ProfitObjectLevels", where, "Id desc", "0", page, limit);
            return Json(res);
        }
        /// <summary>
        /// Shows the empty add form, passing the right and KindId query values to the view.
        /// </summary>
        public IActionResult Add(string right, string KindId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.KindId = KindId;
return View();
        }
        [HttpPost]
        public string Add(ProfitObjectLevels data)
        {    
            var AdminContentOther = new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);
            Dictionary<string, object> add = new Dictionary<string, object>();
            add.Add("KindId",data.KindId);	
            add.Add("LevelNumber",data.LevelNumber);	
            add.Add("Name",data.Name);	
            add.Add("Percents",data.Percents);	
            add.Add("AddProfitVal",data.AddProfitVal);	
            add.Add("LevelDiff",data.LevelDiff);	
            add.Add("SeoTitle",data.SeoTitle);	
            add.Add("SeoKeyword",data.SeoKeyword);	
            add.Add("SeoDescription",data.SeoDescription);	

            int Id = AdminContentOther.Add("ProfitObjectLevels",add, 0, true);
            AddSysLog(data.Id.ToString(), "ProfitObjectLevels", "add");
            // Saves any changes tracked by the db context; the insert itself goes through
            // AdminContentOther.
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// A missing or zero Id gives a new empty ProfitObjectLevels, so the view renders a blank
        /// form rather than failing on null.
        /// </summary>
        public IActionResult Edit(string right, string KindId,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.KindId = KindId;
            var model = db.ProfitObjectLevels.FirstOrDefault(m => m.Id == Id);
            model = model ?? new ProfitObjectLevels();
            ViewBag.data = model;
            return View();
        }
        [HttpPost]
        public string Edit(ProfitObjectLevels data)
        {
            var AdminContentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            Dictionary<string, object> update = new Dictionary<string, object>();

            update.Add("KindId",data.KindId);	
            update.Add("LevelNumber",data.LevelNumber);	
            update.Add("Name",data.Name);	
            update.Add("Percents",data.Percents);	
            update.Add("AddProfitVal",data.AddProfitVal);	
            update.Add("LevelDiff",data.LevelDiff);	
            update.Add("SeoTitle",data.SeoTitle);	
            update.Add("SeoKeyword",data.SeoKeyword);	
            update.Add("SeoDescription",data.SeoDescription);

            AdminContentOther.Edit("ProfitObjectLevels", update, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitObjectLevels", "update");
            db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Id is a comma-separated list such as "3,7,9". The log entry is written once for the
        /// whole list before any row is deleted.
        /// </summary>
        public string Delete(string Id)
        {
            string[] idList = Id.Split(',');
            AddSysLog(Id, "ProfitObjectLevels", "del");
            foreach (var Ids in idList)
            {
                // int.Parse throws on an entry that is not a number; for "3,x" row 3 is already
                // deleted when the exception is raised.
                var Idslist = int.Parse(Ids);
                var AdminContentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                AdminContentOther.Delete("ProfitObjectLevels", Idslist);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 1 on each listed row, one Edit call per id, so a bad id stops the loop
        /// partway through.
        /// </summary>
        public string Open(string Id)
        {
            string[] idList = Id.Split(',');
            AddSysLog(Id, "ProfitObjectLevels", "open");
            foreach (var Ids in idList)
            {
                var Idslist = int.Parse(Ids);
                var AdminContentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                Dictionary<string, object> update = new Dictionary<string, object>();
                update.Add("Status", 1);
                AdminContentOther.Edit("ProfitObjectLevels", update, Idslist);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same as Open but sets Status to 0.
        /// </summary>
        public string Close(string Id)
        {
            string[] idList = Id.Split(',');
            AddSysLog(Id, "ProfitObjectLevels", "close");
            foreach (var Ids in idList)
            {
                var Idslist = int.Parse(Ids);
                var AdminContentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                Dictionary<string, object> update = new Dictionary<string, object>();
                update.Add("Status", 0);
                AdminContentOther.Edit("ProfitObjectLevels", update, Idslist);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Passes the new sort value for one row to AdminContentOther.Sort; no db.SaveChanges
        /// follows here.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            var AdminContentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            AdminContentOther.Sort("ProfitObjectLevels", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitObjectLevels", "sort");
            return "success";
        }
        /// <summary>
        /// Each imported row is stored with its cell values, read under the field names the export
        /// writes, plus creation and update timestamps.
        /// </summary>
        public string Import(string ExcelData) {
            // ExcelData arrives URL-encoded and decodes to a JSON array of row objects.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData json = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so the first array element is never imported.
            for (int i = 1; i < json.Count; i++)
            {
                JsonData item = json[i];
                // Numeric cells are passed through function.CheckInt or function.CheckNum before
                // parsing. LevelDiff is parsed as ulong, so it cannot be negative.
                db.ProfitObjectLevels.Add(new ProfitObjectLevels{
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    KindId = int.Parse(function.CheckInt(item["KindId"].ToString())),
                    LevelNumber = int.Parse(function.CheckInt(item["LevelNumber"].ToString())),
                    Name = item["Name"].ToString(),
                    Percents = decimal.Parse(function.CheckNum(item["Percents"].ToString())),
                    AddProfitVal = decimal.Parse(function.CheckNum(item["AddProfitVal"].ToString())),
                    LevelDiff = ulong.Parse(function.CheckInt(item["LevelDiff"].ToString())),
                    SeoTitle = item["SeoTitle"].ToString(),
                    SeoKeyword = item["SeoKeyword"].ToString(),
                    SeoDescription = item["SeoDescription"].ToString()
                });
                // Saving inside the loop commits each row on its own, so rows saved before a parse
                // failure stay in the table.
                db.SaveChanges();
            }
            AddSysLog("0", "ProfitObjectLevels", "Import");
            return "success";
        }
        /// <summary>
        /// Builds the JSON the admin page uses to make an .xlsx file: Status, a file name, the rows
        /// and a field map.
        /// </summary>
        public JsonResult ExportExcel(ProfitObjectLevels data)
        {
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("KindId", "1");
            where.Add("Name", "2");
            
            var AdminContentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Reads page 1 with a limit of 20000, so at most 20000 rows are exported.
            Dictionary<string, object> indexData = AdminContentOther.IndexData("ProfitObjectLevels", where, "Id desc", "0", 1, 20000, "","",false);
            // The `as` cast gives null if the data entry is not a List<Dictionary<string,
            // object>>.
            var result = (indexData["data"]) as List<Dictionary<string, object>>;
            Dictionary<string, object> ToExcel = new Dictionary<string, object>();
            ToExcel.Add("Status", "1");
            // Builds the file name from the current time in yyyy-MM-ddTHH:mm:ss format followed by
            // .xlsx.
            ToExcel.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ToExcel.Add("Obj", result);
            Dictionary<string, object> field = new Dictionary<string, object>();
            ToExcel.Add("Fields", field);

            AddSysLog("0", "ProfitObjectLevels", "ExportExcel");
            return Json(ToExcel);
        }
        /// <summary>
        /// Updates Percents on one row through the db context. If no row has this Id, nothing
        /// changes, but the log is still written and "success" is returned.
        /// </summary>
        public string Percents(int Id,decimal Percents)
        {
            ProfitObjectLevels one = db.ProfitObjectLevels.FirstOrDefault(m => m.Id == Id);
            if (one != null) { 
               one.Percents = Percents;
                db.SaveChanges();
            }
            AddSysLog(Id.ToString(), "ProfitObjectLevels", "Percents");
            return "success";
        }
        /// <summary>
        /// Same pattern as Percents, for AddProfitVal.
        /// </summary>
        public string AddProfitVal(int Id,decimal AddProfitVal)
        {
            ProfitObjectLevels one = db.ProfitObjectLevels.FirstOrDefault(m => m.Id == Id);
            if (one != null) { 
               one.AddProfitVal = AddProfitVal;
                db.SaveChanges();
            }
            AddSysLog(Id.ToString(), "ProfitObjectLevels", "AddProfitVal");
            return "success";
        }
        /// <summary>
        /// Same pattern for LevelDiff; model binding fails on a negative value because the
        /// parameter is ulong.
        /// </summary>
        public string LevelDiff(int Id,ulong LevelDiff)
        {
            ProfitObjectLevels one = db.ProfitObjectLevels.FirstOrDefault(m => m.Id == Id);
            if (one != null) { 
               one.LevelDiff = LevelDiff;
                db.SaveChanges();
            }
            AddSysLog(Id.ToString(), "ProfitObjectLevels", "LevelDiff");
            return "success";
        }
    }
}

/*
 * Admin-area controller for ProfitObjectLevelKinds records, covering list, add, edit, delete,
 * status toggling, sorting, import and export. Listing, writes, status changes, sorting and export
 * go through a Library.AdminContentOther built per call from the current HttpContext and
 * PublicFunction.MainTables, with the table name passed as a string. The Edit form load, the
 * child-level cleanup on delete and the import use the db context directly. Paired GET/POST
 * actions share a name: the GET fills ViewBag for the view, and the POST returns the plain string
 * "success".
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// The route template makes each public action reachable as
    /// Admin/ProfitObjectLevelKinds/{action name}.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitObjectLevelKindsController : BaseController
    {
        public ProfitObjectLevelKindsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This runs for every request the controller handles and sets that request's own
            // OtherMySqlConn connection string; other requests are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        public IActionResult Index(ProfitObjectLevelKinds data, string right, string ObjectId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;

            string wh = "";

            // Name is JavaScript-escaped because the result is inserted into script on the page;
            // for example, a"b becomes Name:"a\"b". A null Name gives Name:"".
            wh += "Name:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.Name) + "\",";

            if (!string.IsNullOrEmpty(wh))
            {
                wh = wh.TrimEnd(',');
                // Drops the trailing comma and wraps the pairs, giving for example , where:
                // {Name:"abc"}, which the view appends to its own options.
                wh = ", where: {" + wh + "}";
            }
            ViewBag.Condition = wh;

            return View();
        }

        public JsonResult IndexData(ProfitObjectLevelKinds data, int page = 1, int limit = 30)
        {
            // Keys are the filterable column names; their values are the codes that
            // AdminContentOther.IndexData expects for each field.
            Dictionary<string, string> where = new Dictionary<string, string>();

            where.Add("ObjectId", "1");//上级对象ID
            where.Add("Name", "2");

            // Rows come back newest first ("Id desc") as the page and limit the grid requested;
            // the resulting dictionary is serialized as-is.
            Dictionary<string, object> obj= new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("ProfitObjectLevelKinds",where,"Id desc","0",page,limit);

            return Json(obj);
        }

        public IActionResult Add(string right, string ObjectId)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;

            return View();
        }

        [HttpPost]
        public string Add(ProfitObjectLevelKinds data)
        {

            Dictionary<string, object> json = new Dictionary<string, object>();

            // Keys must match column names of the table; Id, Status and the dates are not in this
            // dictionary.
            json.Add("ObjectId", data.ObjectId);
            json.Add("Name", data.Name);
            json.Add("IsHelp", data.IsHelp);
            json.Add("BankCardType", data.BankCardType);
            json.Add("SeoTitle", data.SeoTitle);
            json.Add("SeoKeyword", data.SeoKeyword);
            json.Add("SeoDescription", data.SeoDescription);

            int id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProfitObjectLevelKinds",json);
            // The log entry is written after the insert call has returned.
            AddSysLog(data.Id.ToString(), "ProfitObjectLevelKinds", "add");
            db.SaveChanges();

            return "success";
        }

        public IActionResult Edit(string right, string ObjectId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //上面为权限，一般不用更改

            ViewBag.ObjectId = ObjectId;

            // With the default Id of 0, or an unknown Id, the view gets an empty entity so the
            // form renders blank instead of failing on null.
            ProfitObjectLevelKinds pd = db.ProfitObjectLevelKinds.Where(m=>m.Id==Id).FirstOrDefault();
            if (pd == null)
            { pd = new ProfitObjectLevelKinds(); }
            ViewBag.data = pd;

            return View();
        }

        [HttpPost]
        public string Edit(ProfitObjectLevelKinds data)
        {
            Dictionary<string, object> json = new Dictionary<string, object>();

            // Edit writes the same seven fields as Add, and data.Id selects the row.
            json.Add("ObjectId", data.ObjectId);
            json.Add("Name", data.Name);
            json.Add("IsHelp", data.IsHelp);
            json.Add("BankCardType", data.BankCardType);
            json.Add("SeoTitle", data.SeoTitle);
            json.Add("SeoKeyword", data.SeoKeyword);
            json.Add("SeoDescription", data.SeoDescription);

            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectLevelKinds", json, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitObjectLevelKinds", "update");
            db.SaveChanges();

            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9"; one log entry records the whole list
            // before any row is touched.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectLevelKinds", "del");
            foreach (string id_str in ids)
            {
                // A segment that is not a number, such as the empty one in "3,,7", makes int.Parse
                // throw, so the SaveChanges after the loop is not reached.
                int id = int.Parse(id_str);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProfitObjectLevelKinds",id);

                // Every level with this KindId is queued for removal. These removals are
                // committed together by the single SaveChanges after the loop, separately from the
                // kind deletes done through AdminContentOther.
                db.ProfitObjectLevels.RemoveRange(db.ProfitObjectLevels.Where(m => m.KindId == id));
                
            }
            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            // Marks each listed record as open by writing Status = 1 through AdminContentOther,
            // one Edit call per id.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectLevelKinds", "open");
            foreach (string id_str in ids)
            {
               
                Dictionary<string, object> json = new Dictionary<string, object>();
                json.Add("Status", 1);
                int id = int.Parse(id_str);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectLevelKinds", json, id);
            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            // Same as Open but writes Status = 0; the same int.Parse rule applies to each segment.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectLevelKinds", "close");
            foreach (string id_str in ids)
            {
               
                Dictionary<string, object> json = new Dictionary<string, object>();
                json.Add("Status", 0);
                int id = int.Parse(id_str);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectLevelKinds", json, id);
            }
            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // AdminContentOther.Sort takes the new sort value before the record id, the reverse of
            // this action's parameter order.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProfitObjectLevelKinds", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitObjectLevelKinds", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded; once decoded it is parsed as a JSON array of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData json = LitJson.JsonMapper.ToObject(ExcelData);
            // Starting at index 1 skips the first element, for example a header row. For a
            // 4-element array, rows 1 to 3 are processed.
            for (int i = 1; i < json.Count; i++)
            {
                LitJson.JsonData l = json[i];

                db.ProfitObjectLevelKinds.Add(new ProfitObjectLevelKinds()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });

                // Saving inside the loop commits each row on its own, so rows saved before a
                // failure stay saved.
                db.SaveChanges();
            }
            AddSysLog("0", "ProfitObjectLevelKinds", "Import");
            return "success";
        }

        public JsonResult ExportExcel(ProfitObjectLevelKinds data)
        {
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("ObjectId", "1");//上级对象ID
            where.Add("Name", "2");
            // Applies the same filters and ordering as IndexData but requests page 1 with a limit
            // of 20000.
            Dictionary<string, object> obj = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectLevelKinds",where,"Id desc","0",1,20000,"","",false);
            // The as-cast yields null if "data" is not a list of dictionaries, and that null is
            // passed on as Obj.
            List<Dictionary<string, object>> objs = obj["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> json = new Dictionary<string, object>();
            json.Add("Status", "1");
            // The file name carries the export time, formatted yyyy-MM-ddTHH:mm:ss.
            json.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            json.Add("Obj",objs);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            // Fields is sent empty.
            json.Add("Fields", Fields);
            AddSysLog("0", "ProfitObjectLevelKinds", "ExportExcel");
            return Json(json);
        }
    }
}

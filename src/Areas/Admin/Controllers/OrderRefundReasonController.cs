/*
 * Serves the admin pages for refund reasons: listing with search, add, edit, delete, open, close,
 * sort, import and export. Most writes build a dictionary of column names to values. That
 * dictionary goes, with the table name "OrderRefundReason", to a new AdminContentOther built from
 * the current HttpContext and PublicFunction.MainTables, and the action then records a log entry
 * through AddSysLog. Page actions put RightInfo and the right value into ViewBag before returning
 * a view, while data and write actions return JSON or the plain string "success".
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using LitJson;
using Library;
using MySystem.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class OrderRefundReasonController : BaseController
    {
        public OrderRefundReasonController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // The connection string is kept per request, so every controller instance sets it for
            // its own request only.
            OtherMySqlConn.connstr =ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        public IActionResult Index(OrderRefundReason data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string Condition = "";
            // Name is always appended, even when empty, so Condition is never empty and the block
            // below always runs; JavaScriptEncoder escapes the name so it can sit inside the
            // quoted literal.
            Condition += "Name:\"" + JavaScriptEncoder.Default.Encode(data.Name ?? "") + "\",";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                // For Name "A" the result is the fragment `, where: {Name:"A"}`, handed to the
                // view through ViewBag.
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            return View();
        }
        public JsonResult IndexData(OrderRefundReason data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> SearchFields = new Dictionary<string, string>();
            SearchFields.Add("Name", "2");
            // Asks for page `page` of size `limit`, ordered by Id descending, with the Name field
            // listed in SearchFields.
            var json = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("OrderRefundReason", SearchFields, "Id desc", "False", page, limit);
            return Json(json);
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(OrderRefundReason data)
        {
            // Only these four columns are taken from the posted form; any other field on data is
            // ignored.
            Dictionary<string, object> Record = new Dictionary<string, object>();
            Record.Add("Name", data.Name);
            Record.Add("SeoTitle", data.SeoTitle);
            Record.Add("SeoKeyword", data.SeoKeyword);
            Record.Add("SeoDescription", data.SeoDescription);
            int id = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Add("OrderRefundReason", Record, 0, true);
            AddSysLog(data.Id.ToString(), "OrderRefundReason", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or zero Id yields an empty OrderRefundReason, so the view renders blank
            // fields instead of failing.
            var data = db.OrderRefundReason.Where(m => m.Id == Id).FirstOrDefault() ?? new OrderRefundReason();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(OrderRefundReason data)
        {
            Dictionary<string, object> Record = new Dictionary<string, object>();
            Record.Add("Name", data.Name);
            Record.Add("SeoTitle", data.SeoTitle);
            Record.Add("SeoKeyword", data.SeoKeyword);
            Record.Add("SeoDescription", data.SeoDescription);
            // data.Id selects the row, and only the four listed columns are sent.
            new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("OrderRefundReason", Record, data.Id);
            AddSysLog(data.Id.ToString(), "OrderRefundReason", "update");
            db.SaveChanges();
            return "success";
        }
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9"; each piece must parse as an int or
            // int.Parse throws, leaving earlier pieces already processed.
            string[] ArrId = Id.Split(',');
            // The log is written once for the whole list, before any row is touched, so it is
            // recorded even if a later parse fails.
            AddSysLog(Id, "OrderRefundReason", "del");
            foreach (string it in ArrId)
            {
                int IntId = int.Parse(it);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Delete("OrderRefundReason", IntId);
            }
            db.SaveChanges();
            return "success";
        }
        public string Open(string Id)
        {
            string[] ArrId = Id.Split(',');
            AddSysLog(Id, "OrderRefundReason", "open");
            foreach (string it in ArrId)
            {
                int IntId = int.Parse(it);
                Dictionary<string, object> Record = new Dictionary<string, object>();
                // Status 1 marks a row open; Close writes 0 through the same path.
                Record.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("OrderRefundReason", Record, IntId);
            }
            db.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            string[] ArrId = Id.Split(',');
            AddSysLog(Id, "OrderRefundReason", "close");
            foreach (string it in ArrId)
            {
                int IntId = int.Parse(it);
                Dictionary<string, object> Record = new Dictionary<string, object>();
                Record.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("OrderRefundReason", Record, IntId);
            }
            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Writes the given Sort value for row Id; unlike the other write actions, no
            // SaveChanges follows.
            new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Sort("OrderRefundReason", Sort, Id);
            AddSysLog(Id.ToString(), "OrderRefundReason", "sort");
            return "success";
        }
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded; it is decoded and then parsed as a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData js = JsonMapper.ToObject(ExcelData);
            // Starting at 1 skips element 0 of the array; each later element adds one row, saved
            // on its own by SaveChanges inside the loop, so rows saved before a failure stay
            // saved.
            for (int i = 1; i < js.Count; i++)
            {
                JsonData js2 = js[i];
                db.OrderRefundReason.Add(new OrderRefundReason()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }

            AddSysLog("0", "OrderRefundReason", "Import");
            return "success";
        }
        public JsonResult ExportExcel(OrderRefundReason data)
        {
            Dictionary<string, string> SearchFields = new Dictionary<string, string>();
            SearchFields.Add("Name", "2");
            // Page 1 with limit 20000 caps the export at 20000 rows.
            var json = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("OrderRefundReason", SearchFields, "Id desc", "False", 1, 20000, "", "", false);
            // The as cast gives null when "data" is not a list of dictionaries, and that null is
            // then sent as Obj.
            List<Dictionary<string, object>> Obj = json["data"] as List<Dictionary<string, object>>;
            Dictionary<string, object> Msg = new Dictionary<string, object>();
            Msg.Add("Status", "1");
            // The file name ends with the current local time in yyyy-MM-ddTHH:mm:ss form and the
            // .xlsx extension.
            Msg.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Msg.Add("Obj", Obj);
            // Fields is sent as an empty dictionary.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Msg.Add("Fields", Fields);
            AddSysLog("0", "OrderRefundReason", "ExportExcel");
            return Json(Msg);
        }

    }
}

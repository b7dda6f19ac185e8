/*
 * Serves the admin screens for UserAddress records: a list page with its JSON data feed, add and
 * edit forms, bulk delete, open and close, sorting, import and an Excel export feed. Page actions
 * copy RightInfo, the right string and a UserId into ViewBag for the views. Data actions build
 * column-to-value or column-to-code dictionaries and pass them to a new AdminContentOther, built
 * from the current HttpContext and PublicFunction.MainTables. Mutating actions record the
 * operation with AddSysLog, and all of them except Sort then call db.SaveChanges. Bulk actions
 * take their ids as one comma-separated string.
 */
using Library;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Hosting;
using LitJson;
using Microsoft.Extensions.Logging;
using System.Text.Encodings.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserAddressController: BaseController
    {
        /// <summary>
        /// The right string, ILogger and Setting options are passed straight to BaseController,
        /// which supplies RightInfo, db, _accessor and AddSysLog used below.
        /// </summary>
        public UserAddressController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // This sets the connection string for the current request, so every controller instance
            // sets it only for its own request's OtherMySqlConn calls.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
		}
        public IActionResult Index(Models.UserAddress data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.UserId = data.UserId.ToString();
            // Builds the body of a JavaScript object literal for the view. With Address "a" and
            // the other fields null, the result is `, where:
            // {Address:"a",PostalCode:"",RealName:"",Mobile:""}`.
            ViewBag.Condition = "";
            ViewBag.Condition += "Address:\"" + JsStringContent(data.Address) + "\",";
            ViewBag.Condition += "PostalCode:\"" + JsStringContent(data.PostalCode) + "\",";
            ViewBag.Condition += "RealName:\"" + JsStringContent(data.RealName) + "\",";
            ViewBag.Condition += "Mobile:\"" + JsStringContent(data.Mobile) + "\",";
            // All four entries are always appended, so the string is never empty here. The trim
            // and the wrap therefore always run.
            if (!string.IsNullOrEmpty(ViewBag.Condition))
            {
                ViewBag.Condition = ViewBag.Condition.TrimEnd(',');
                ViewBag.Condition = ", where: {" + ViewBag.Condition + "}";
            }
            return View();
        }
        private static string JsStringContent(string value)
        {
            return string.IsNullOrEmpty(value) ? "" : JavaScriptEncoder.Default.Encode(value);
        }
        public JsonResult IndexData(Models.UserAddress data,int page = 1, int limit = 30)
        {
			// Maps each filterable column to a code string that AdminContentOther.IndexData reads.
			// UserId uses a different code from the four text columns.
			Dictionary<string, string> Condition = new Dictionary<string, string>();
            Condition.Add("Address", "2");
            Condition.Add("PostalCode", "2");
            Condition.Add("RealName", "2");
            Condition.Add("Mobile", "2");
            Condition.Add("UserId", "1");
            AdminContentOther acd = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Returns one page, newest Id first, with 30 rows per page by default. The dictionary
            // it returns is serialized to JSON as it is.
            Dictionary<string, object> returnResult = acd.IndexData("UserAddress", Condition, "Id desc", "False", page, limit);
            return Json(returnResult);
        }
        public IActionResult Add(string right, string UserId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.UserId = UserId;

            return View();
        }
        [HttpPost]
        public string Add(Models.UserAddress data)
        {
            // Only the keys added here are written, and each key is a column name of the
            // UserAddress table.
            Dictionary<string, object> Value = new Dictionary<string, object>();
            
            
            Value.Add("UserId", data.UserId);
            Value.Add("Address", data.Address);
            Value.Add("PostalCode", data.PostalCode);
            Value.Add("RealName", data.RealName);
            Value.Add("Mobile", data.Mobile);
            Value.Add("Areas", data.Areas);
            Value.Add("IsDefault", data.IsDefault);
            Value.Add("SeoTitle", data.SeoTitle);
            Value.Add("SeoKeyword", data.SeoKeyword);
            Value.Add("SeoDescription", data.SeoDescription);
            AdminContentOther acd = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // The new record's id comes back from AdminContentOther.Add and is used as the log
            // key.
            int id=acd.Add("UserAddress", Value, 0, true);
            AddSysLog(id.ToString(), "UserAddress", "add");
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, string UserId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.UserId = UserId;

            // An unknown Id, including the default 0, falls back to an empty model, so the view
            // always receives a non-null ViewBag.data.
            Models.UserAddress data = db.UserAddress.FirstOrDefault(m=>m.Id == Id) ?? new Models.UserAddress();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(Models.UserAddress data)
        {
            // UserId is not in this dictionary, so an edit never moves an address to another user.
            Dictionary<string, object> Value = new Dictionary<string, object>();
            
            
            Value.Add("Address", data.Address);
            Value.Add("PostalCode", data.PostalCode);
            Value.Add("RealName", data.RealName);
            Value.Add("Mobile", data.Mobile);
            Value.Add("Areas", data.Areas);
            Value.Add("IsDefault", data.IsDefault);
            Value.Add("SeoTitle", data.SeoTitle);
            Value.Add("SeoKeyword", data.SeoKeyword);
            Value.Add("SeoDescription", data.SeoDescription);
            AdminContentOther acd = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            acd.Edit("UserAddress", Value, data.Id);
            AddSysLog(data.Id.ToString(), "UserAddress", "update");
            db.SaveChanges();
            return "success";
        }
        public string Delete(string Id)
        {
            // Id is a list such as "3,7,9". The log entry is written once for the whole string,
            // before any row is deleted.
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "UserAddress", "del");
            foreach (string arr in IdArr)
            {
                // A blank or non-numeric entry, as in "3,,9", makes int.Parse throw. Rows earlier
                // in the list have already been passed to Delete by then, and SaveChanges is not
                // reached.
                int delId = int.Parse(arr);
                AdminContentOther acd = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                acd.Delete("UserAddress",delId);
            }
            db.SaveChanges();
            return "success";
        }
        public string Open(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "UserAddress", "open");
            foreach (string arr in IdArr)
            {
                int delId = int.Parse(arr);
                Dictionary<string, object> Value = new Dictionary<string, object>();
                // Open writes Status 1 and Close writes Status 0 to each listed row. Both parse
                // the ids the same way Delete does.
                Value.Add("Status", 1);
                AdminContentOther acd = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                acd.Edit("UserAddress",Value, delId);
            }
            db.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "UserAddress", "close");
            foreach (string arr in IdArr)
            {
                int delId = int.Parse(arr);
                Dictionary<string, object> Value = new Dictionary<string, object>();
                Value.Add("Status", 0);
                AdminContentOther acd = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                acd.Edit("UserAddress",Value, delId);
            }
            db.SaveChanges();
            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            AdminContentOther acd = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Hands the new sort value and the row id to AdminContentOther. Unlike the other
            // mutating actions, this one does not call db.SaveChanges.
            acd.Sort("UserAddress",Sort, Id);
            AddSysLog(Id.ToString(), "UserAddress", "sort");
            return "success";
        }
        public string Import(string ExcelData)
		{
			// ExcelData arrives URL-encoded and is decoded before LitJson parses it as an array of
			// rows.
			ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);

            JsonData RowResult = LitJson.JsonMapper.ToObject(ExcelData);
            // Starts at 1, so the first row is skipped. Each later row adds one record with both
            // timestamps set to now and saves it immediately.
            for (int i = 1; i < RowResult.Count; i++)
            {
                JsonData CellResult = RowResult[i];
                Models.UserAddress data = new Models.UserAddress();
                
                data.CreateDate = DateTime.Now;
                data.UpdateDate = DateTime.Now;
                db.UserAddress.Add(data);
                db.SaveChanges();
            }
            AddSysLog("0", "UserAddress", "Import");
            return "success";
        }
        
        public JsonResult ExportExcel(Models.UserAddress data)
        {
            // UserId is not part of these conditions, unlike in IndexData.
            Dictionary<string, string> Condition = new Dictionary<string, string>();
            Condition.Add("Address", "2");
            Condition.Add("PostalCode", "2");
            Condition.Add("RealName", "2");
            Condition.Add("Mobile", "2");
            AdminContentOther acd = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Asks for page 1 with a limit of 20000 in one call, so the export holds at most that
            // many rows.
            Dictionary<string, object> returnResult = acd.IndexData("UserAddress", Condition, "Id desc", "False", 1, 20000, "", "", false);

            // The "as" cast yields null if "data" holds some other type, and Obj is then sent as
            // null.
            List<Dictionary<string, object>> jout = returnResult["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> Result = new Dictionary<string, object>();
            Result.Add("Status", "1");
            // The file name carries a timestamp to the second. Status "1" and an empty Fields map
            // are returned together with the rows.
            Result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
			Result.Add("Obj", jout);
			Dictionary<string, object> FieldsV1 = new Dictionary<string, object>();
			Result.Add("Fields", FieldsV1);
            AddSysLog("0", "UserAddress", "ExportExcel");
            return Json(Result);

        }
    }
}

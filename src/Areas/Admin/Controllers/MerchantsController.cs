/*
 * Serves the admin pages for merchant records: a filtered list with paged JSON data, add and edit
 * forms with their posts, batch delete, open and close, sorting, JSON import and an export
 * payload. Row reads and writes go through a new AdminContentOther built from the current
 * HttpContext and PublicFunction.MainTables. Each mutating action records an AddSysLog entry, and
 * most finish with db.SaveChanges. Batch actions take one comma-separated id string, and posts
 * reply with the plain text "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Library;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using LitJson;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Attribute routing maps each action to Admin/Merchants/{action}, such as
    /// Admin/Merchants/IndexData.
    /// </summary>
    [Area("Admin"), Route("Admin/[controller]/[action]")]
    public class MerchantsController : BaseController
    {
        public MerchantsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting ) : base(accessor, logger, setting)
        {
            // OtherMySqlConn.connstr is a static field, so every controller construction
            // overwrites it with the "SqlConnStr" app setting for all users of that class.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings[ "SqlConnStr"].ToString();
        }



        public IActionResult Index(Merchants  data, string right)
        { 

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;


            // Null strings concatenate as empty text. For example, Name "A", Principal null, Phone
            // "1" and an IsAuth that prints as 0 produce
            // Name:"A",Principal:"",Phone:"1",IsAuth:"0".
            string where = "";
            where += "Name:\"" + data.Name + "\",";
            where += "Principal:\"" + data.Principal+ "\",";
            where += "Phone:\"" + data.Phone + "\",";
            where += "IsAuth:\"" + data.IsAuth.ToString() + "\",";
            // The check is always true because four entries were just appended. TrimEnd removes
            // the last comma before the text is wrapped as ", where: {...}".
            if (!string.IsNullOrEmpty(where))
            {
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
            

            // The view gets the condition text as-is and builds its own data request from it.
            ViewBag.Condition = where;
            return View();
        }


        /// <summary>
        /// Returns one page of merchants ordered by Id descending, with page defaulting to 1 and
        /// limit to 30.
        /// </summary>
        public JsonResult IndexData(Merchants  data, int page = 1, int limit = 30)
        {
            // Keys are the Merchants columns that can be filtered. The "2" and "1" codes are read
            // by AdminContentOther.IndexData, and ExportExcel must use the same map to match the
            // list.
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { "Name", "2"}, 
                { "Principal", "2"},
                { "Phone", "2"},
                { "IsAuth", "1"},
            };

            Dictionary<string, object> jsondata = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("Merchants", fields, "Id desc", "False", page, limit);

            return Json(jsondata);
        }


        /// <summary>
        /// The GET form only needs the rights data; the posted form goes to the Add overload below.
        /// </summary>
        public IActionResult Add( string right)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;



            return View();
        }

        [HttpPost]
        public string Add(Merchants data)
        {
        

                // Dictionary keys are written as column names, so each must match a Merchants
                // column exactly.
                Dictionary<string, object> fields = new Dictionary<string, object>
                {
                { "Name", data.Name}, 
                { "Logo", data.Logo}, 
                { "Areas", data.Areas}, 
                { "Principal", data.Principal}, 
                { "Phone", data.Phone}, 
                { "BusinessLicense", data.BusinessLicense}, 
                { "StarNum1", data.StarNum1}, 
                { "FollowCount", data.FollowCount}, 
                { "IsAuth", data.IsAuth}, 
                { "CommentCount", data.CommentCount}, 
                { "Address", data.Address}, 
                { "StarNum2", data.StarNum2}, 
                { "StarNum3", data.StarNum3}, 
                { "UserName", data.UserName}, 
                };
                // A password column is added only when text was posted, and the stored value is
                // the function.MD532 result of that text.
                if (!string.IsNullOrEmpty(data.LoginPwd))
                {
                    fields.Add("LoginPwd", function.MD532(data.LoginPwd));
                }
                if (!string.IsNullOrEmpty(data.PayPwd))
                {
                    fields.Add("PayPwd", function.MD532(data.PayPwd));
                }
                // New merchants always start with Status 1, the same value Open writes.
                fields.Add("IsRecommend", data.IsRecommend);
                fields.Add("Title", data.Title);
                fields.Add("Title2", data.Title2);
                fields.Add("Status", 1);
                fields.Add("SeoTitle", data.SeoTitle);
                fields.Add("SeoKeyword", data.SeoKeyword);
                fields.Add("SeoDescription", data.SeoDescription);

                // The 0 and true arguments are passed straight to AdminContentOther.Add.
                int result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("Merchants", fields, 0, true);

                AddSysLog(data.Id.ToString(), "Merchants", "add");
                db.SaveChanges();
                return "success";

        }



        /// <summary>
        /// When Id is 0 or matches no row, an empty Merchants is used, so the view never gets null
        /// data.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;


            Merchants  data = db.Merchants.Where(m => m.Id == Id).FirstOrDefault() ?? new Merchants ();
            ViewBag.data = data;
            return View();
        }


        /// <summary>
        /// Unlike Add, Status is not written, so editing leaves the open or closed state as it was.
        /// An empty password field leaves that column out, so the stored hash stays the same.
        /// </summary>
        [HttpPost]
        public string Edit(Merchants data )
        {

                Dictionary<string, object> fields = new Dictionary<string, object>
                {
                { "Name", data.Name}, 
                { "Logo", data.Logo}, 
                { "Areas", data.Areas}, 
                { "Principal", data.Principal}, 
                { "Phone", data.Phone}, 
                { "BusinessLicense", data.BusinessLicense}, 
                { "StarNum1", data.StarNum1}, 
                { "FollowCount", data.FollowCount}, 
                { "IsAuth", data.IsAuth}, 
                { "CommentCount", data.CommentCount}, 
                { "Address", data.Address}, 
                { "StarNum2", data.StarNum2}, 
                { "StarNum3", data.StarNum3}, 
                { "UserName", data.UserName}, 
                };
                if (!string.IsNullOrEmpty(data.LoginPwd))
                {
                    fields.Add("LoginPwd", function.MD532(data.LoginPwd));
                }
                if (!string.IsNullOrEmpty(data.PayPwd))
                {
                    fields.Add("PayPwd", function.MD532(data.PayPwd));
                }
                fields.Add("IsRecommend", data.IsRecommend);
                fields.Add("Title", data.Title);
                fields.Add("Title2", data.Title2);
                fields.Add("SeoTitle", data.SeoTitle);
                fields.Add("SeoKeyword", data.SeoKeyword);
                fields.Add("SeoDescription", data.SeoDescription);

                // The row is chosen by the posted data.Id, so the form must send the Id back.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("Merchants", fields, data.Id);

                AddSysLog(data.Id.ToString(), "Merchants", "update");
                db.SaveChanges();
                return "success";

        }

        /// <summary>
        /// An Id such as "3,7" splits into 3 and 7, and each is deleted with its own call. The log
        /// gets the whole string once, before the loop. A piece that is not a number, such as the
        /// empty one in "3,,7", makes Int32.Parse throw and stops the loop, so the ids after it are
        /// never processed.
        /// </summary>
        public string Delete(string Id)
        {

            var idList = Id.Split(',');
            AddSysLog(Id, "Merchants", "del");
            foreach (var v in idList)
            {
                int Idv = Int32.Parse(v);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("Merchants", Idv);
            }

            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// Sets Status to 1 for each listed id, with a fresh dictionary on each pass. Parsing
        /// behaves as in Delete.
        /// </summary>
        public string Open(string Id)
        {

            var idList = Id.Split(',');
            AddSysLog(Id, "Merchants", "open");
            foreach (var v in idList)
            {
                int Idv = Int32.Parse(v);
                Dictionary<string, object> fields = new Dictionary<string, object>
                {
                    { "Status", 1 }
                };

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("Merchants", fields, Idv);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Mirrors Open but writes Status 0.
        /// </summary>
        public string Close(string Id)
        {

            var idList = Id.Split(',');
            AddSysLog(Id, "Merchants", "close");
            foreach (var v in idList)
            {
                int Idv = Int32.Parse(v);
                Dictionary<string, object> fields = new Dictionary<string, object>
                {
                    { "Status", 0 }
                };

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("Merchants", fields, Idv);
            }


            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Passes the new Sort value and the row Id to AdminContentOther.Sort. No db.SaveChanges
        /// call follows here.
        /// </summary>
        public string Sort(int Id, int Sort)
        {

            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("Merchants", Sort, Id);

            AddSysLog(Id.ToString(), "Merchants", "sort");

            return "success";
        }
 

        /// <summary>
        /// ExcelData arrives URL-encoded and is decoded before LitJson parses it.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData jd = JsonMapper.ToObject(ExcelData);

            // The loop starts at index 1, so the first element is skipped. For example, an array
            // of 5 elements adds 4 rows.
            for (int i = 1; i < jd.Count; i++)
            {
                JsonData oneData = jd[i];

                // Each row gets CreateDate and UpdateDate set to now, and is saved on its own
                // pass.
                db.Merchants.Add(new Merchants { CreateDate = DateTime.Now    , UpdateDate = DateTime.Now });
                db.SaveChanges();
            }

            AddSysLog("0", "Merchants", "Import");

            return "success";
        }


        /// <summary>
        /// Uses the same filter map as IndexData but asks for page 1 with up to 20000 rows, plus
        /// the extra "", "" and false arguments.
        /// </summary>
        public JsonResult ExportExcel(Merchants  data)
        {

            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { "Name", "2"}, 
                { "Principal", "2"},
                { "Phone", "2"},
                { "IsAuth", "1"},
            };

            Dictionary<string, object> exceldata = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("Merchants", fields, "Id desc", "False", 1, 20000, "", "", false);

            object data1 = exceldata["data"];
            // The as cast gives null when "data" is not a list of dictionaries, and Obj would then
            // be null.
            List<Dictionary<string, object>> listdata = data1 as List<Dictionary<string, object>>;

            Dictionary<string, object> returndata = new Dictionary<string, object>();
            returndata.Add("Status", "1");
            // The file name adds a yyyy-MM-ddTHH:mm:ss timestamp and the .xlsx extension to a
            // fixed prefix.
            returndata.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +".xlsx");
            returndata.Add("Obj", listdata);
 

            // The client receives Status "1", Info, Obj and an empty Fields map.
            Dictionary<string, object> excelfields = new Dictionary<string, object>();

            returndata.Add("Fields", excelfields);

            AddSysLog("0", "Merchants", "ExportExcel");

            return Json(returndata);
        }
    }
}

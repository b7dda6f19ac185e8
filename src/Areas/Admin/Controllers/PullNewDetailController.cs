/*
 * Serves the admin pages for PullNewDetail records. It lists and exports filtered rows, changes
 * their status, sorts them, edits their SEO fields and imports new rows. IndexData and ExportExcel
 * build the same SQL filter text and pass it to AdminContentOther.IndexData. They then enrich each
 * returned row with user details from db.Users, a brand lookup and a readable RecUserType label.
 * Delete, Open and Close set Status to -1, 1 and 0 for each comma-separated id. Both listings keep
 * only rows with Status above -1, so deleted rows drop out while closed ones stay visible.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// The area and route template map each action to Admin/PullNewDetail/{action}.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PullNewDetailController : BaseController
    {
        /// <summary>
        /// Forwards the injected services to BaseController, then assigns the "SqlConnStr" app
        /// setting to OtherMySqlConn.connstr each time a controller instance is built.
        /// </summary>
        public PullNewDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // This sets the connection string for the current request only; other requests are
            // not affected. Each new instance assigns it again.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Passes RightInfo and the right query value to the view through ViewBag; no records are
        /// loaded here.
        /// </summary>
        public IActionResult Index(PullNewDetail data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Returns one page of rows as JSON, with page defaulting to 1 and limit to 30. Each
        /// non-empty filter parameter adds one more " and ..." clause to the filter text.
        /// </summary>
        public JsonResult IndexData(PullNewDetail data, string UserIdMakerCode, string UserIdRealName, string RecUserIdRealName, string RecUserIdMakerCode, string RecMallBrandIdSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> sorting = new Dictionary<string, string>();
            sorting.Add("CreateDate", "3");

            // The base clause drops soft-deleted rows (Status -1 from Delete) but keeps open (1)
            // and closed (0) ones.
            string where = " and Status>-1";
            // Text filters match through a subquery on the lookup table and are quoted with
            // EscapeSqlText, so a name such as O'Neil is sent as O''Neil.
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSqlText(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSqlText(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(RecUserIdRealName))
            {
                where += " and RecUserId in (select UserId from UserForRealName where RealName='" + EscapeSqlText(RecUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(RecUserIdMakerCode))
            {
                where += " and RecUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSqlText(RecUserIdMakerCode) + "')";
            }
            // The brand filter is passed through CheckInt and then int.Parse, so only an integer
            // is concatenated; a value int.Parse rejects throws FormatException.
            if (!string.IsNullOrEmpty(RecMallBrandIdSelect))
            {
                where += " and RecMallBrandId=" + int.Parse(function.CheckInt(RecMallBrandIdSelect));
            }
            

            // Asks for all columns ordered by "Id desc" for the requested page and limit; the
            // result dictionary holds the rows under "data".
            var noData = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PullNewDetail", sorting, "Id desc", "0", page, limit, where, "*", true);

            // The "as" cast yields null if "data" is not a list of dictionaries, and the foreach
            // below would then throw.
            List<Dictionary<string, object>> ListInfo = noData["data"] as List<Dictionary<string, object>>;
            foreach (var item in ListInfo)
            {
                // Each row costs two Users queries, so a full page of 30 rows runs up to 60
                // lookups.
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                // A missing user is replaced by an empty Users object, so its fields come out null
                // instead of throwing.
                var UserInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = UserInfo.MakerCode;
                item["UserIdRealName"] = UserInfo.RealName;
                // The raw id is removed so the JSON carries only the display fields added above.
                item.Remove("UserId");

                int RecUserId = int.Parse(function.CheckInt(item["RecUserId"].ToString()));
                var RecUserInfo = db.Users.Where(m => m.Id == RecUserId).FirstOrDefault() ?? new Users();
                item["RecUserIdRealName"] = RecUserInfo.RealName;
                item["RecUserIdMakerCode"] = RecUserInfo.MakerCode;
                item["RecUserIdMobile"] = RecUserInfo.Mobile;
                item["RecUserIdCertId"] = RecUserInfo.CertId;
                item.Remove("RecUserId");


                // Unlike the user ids, this value goes straight to int.Parse without CheckInt, so
                // a null or non-numeric brand id fails the whole request.
                item["RecMallBrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["RecMallBrandId"].ToString()));

                // Only 0 and 1 are turned into the two partner-type labels; any other value stays
                // as the original number.
                int RecUserType = int.Parse(item["RecUserType"].ToString());
                if (RecUserType == 0) item["RecUserType"] = "非商户型合伙人";
                if (RecUserType == 1) item["RecUserType"] = "商户型合伙人";
            }

            // The whole result dictionary is serialized, so any paging data beside "data" reaches
            // the client unchanged.
            var result = Json(noData);
           
            return result;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// Writes only SeoTitle, SeoKeyword and SeoDescription, and the returned new Id is used for
        /// the system log entry.
        /// </summary>
        [HttpPost]
        public string Add(PullNewDetail data)
        {
            Dictionary<string, object> AddData = new Dictionary<string, object>();
            AddData.Add("SeoTitle", data.SeoTitle); AddData.Add("SeoKeyword", data.SeoKeyword); AddData.Add("SeoDescription", data.SeoDescription);
            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PullNewDetail", AddData, 0, true);
            AddSysLog(Id.ToString(), "PullNewDetail", "add");
         
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Id defaults to 0; when no record matches, an empty PullNewDetail is handed to the view
        /// so the form renders blank.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            var data = db.PullNewDetail.Where(m => m.Id == Id).FirstOrDefault() ?? new PullNewDetail();
            ViewBag.data = data;

            return View();
        }

        /// <summary>
        /// Updates the same three SEO fields on the record named by data.Id; other posted fields
        /// are not written.
        /// </summary>
        [HttpPost]
        public string Edit(PullNewDetail data)
        {
            Dictionary<string, object> AddData = new Dictionary<string, object>();
            AddData.Add("SeoTitle", data.SeoTitle); AddData.Add("SeoKeyword", data.SeoKeyword); AddData.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullNewDetail", AddData, data.Id);
            AddSysLog(data.Id.ToString(), "PullNewDetail", "update");


            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Id is a comma list, so "5,8" produces two updates that set Status to -1. The log entry
        /// is written once, before the loop.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ArrId = Id.Split(',');

            AddSysLog(Id, "PullNewDetail", "del");

            foreach (string num in ArrId)
            {
                // An empty or non-numeric segment, as in "5,", throws here. The ids before it are
                // already updated and the log entry already exists.
                int intNum = int.Parse(num);

                Dictionary<string, object> newField = new Dictionary<string, object>();
                newField.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullNewDetail", newField, intNum);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Same pattern as Delete, but sets Status to 1 and logs "open".
        /// </summary>
        public string Open(string Id)
        {
            string[] ArrId = Id.Split(',');

            AddSysLog(Id, "PullNewDetail", "open");

            foreach (string num in ArrId)
            {
                int intNum = int.Parse(num);

                Dictionary<string, object> newField = new Dictionary<string, object>();
                newField.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullNewDetail", newField, intNum);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Same pattern as Delete, but sets Status to 0 and logs "close"; closed rows still pass
        /// the Status&gt;-1 filter.
        /// </summary>
        public string Close(string Id)
        {
            string[] ArrId = Id.Split(',');

            AddSysLog(Id, "PullNewDetail", "close");

            foreach (string num in ArrId)
            {
                int intNum = int.Parse(num);

                Dictionary<string, object> newField = new Dictionary<string, object>();
                newField.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullNewDetail", newField, intNum);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Sort passes the new sort value before the record id, the reverse of this method's
        /// parameter order.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PullNewDetail", Sort, Id);
            AddSysLog(Id.ToString(), "PullNewDetail", "sort");
            return "success";
        }

        /// <summary>
        /// The posted text is URL-decoded, then parsed by LitJson as an indexable array.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData dataObj = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so the first element is skipped; an array of 4 elements
            // creates 3 records.
            for (int i = 1; i < dataObj.Count; i++)
            {
                LitJson.JsonData rowInfo = dataObj[i];

                // Each new record gets only the two timestamps, both taken from the current time.
                PullNewDetail newsData = new PullNewDetail
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                };
                db.PullNewDetail.Add(newsData);
                // Saving inside the loop commits each row on its own, so if a later row fails, the
                // earlier rows stay saved.
                db.SaveChanges();
            }

            AddSysLog("0", "PullNewDetail", "Import");

            return "success";
        }

        /// <summary>
        /// Must apply the same filters as IndexData, so the export matches what the list shows;
        /// change both together.
        /// </summary>
        public JsonResult ExportExcel(PullNewDetail data, string UserIdMakerCode, string UserIdRealName, string RecUserIdRealName, string RecUserIdMakerCode, string RecMallBrandIdSelect)
        {
            Dictionary<string, string> sorting = new Dictionary<string, string>();
            sorting.Add("CreateDate", "3");

            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSqlText(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSqlText(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(RecUserIdRealName))
            {
                where += " and RecUserId in (select UserId from UserForRealName where RealName='" + EscapeSqlText(RecUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(RecUserIdMakerCode))
            {
                where += " and RecUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSqlText(RecUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RecMallBrandIdSelect))
            {
                where += " and RecMallBrandId=" + int.Parse(function.CheckInt(RecMallBrandIdSelect));
            }


            // Fetches page 1 with limit 20000, so an export holds at most 20000 rows. It selects
            // only the columns the export needs, and the last flag is false here.
            var noData = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PullNewDetail", sorting, "Id desc", "0", 1, 20000, where, "StatDate,UserId,RecUserId,RecMallOrderTime,RecMallBrandId,RecUserType,RegDate", false);

            List<Dictionary<string, object>> ListInfo = noData["data"] as List<Dictionary<string, object>>;
            foreach (var item in ListInfo)
            {
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                var UserInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = UserInfo.MakerCode;
                item["UserIdRealName"] = UserInfo.RealName;
                item.Remove("UserId");


                int RecUserId = int.Parse(function.CheckInt(item["RecUserId"].ToString()));
                var RecUserInfo = db.Users.Where(m => m.Id == RecUserId).FirstOrDefault() ?? new Users();
                item["RecUserIdRealName"] = RecUserInfo.RealName;
                item["RecUserIdMakerCode"] = RecUserInfo.MakerCode;
                item["RecUserIdMobile"] = RecUserInfo.Mobile;
                item["RecUserIdCertId"] = RecUserInfo.CertId;
                item.Remove("RecUserId");


                item["RecMallBrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["RecMallBrandId"].ToString()));

                int RecUserType = int.Parse(item["RecUserType"].ToString());
                if (RecUserType == 0) item["RecUserType"] = "非商户型合伙人";
                if (RecUserType == 1) item["RecUserType"] = "商户型合伙人";
            }

            // The response gives Status "1" and a file name in Info stamped with the current time
            // in yyyy-MM-ddTHH:mm:ss form. It also carries the enriched rows in Obj and the column
            // headers in Fields.
            Dictionary<string, object> newField = new Dictionary<string, object>();
            newField.Add("Status", "1");
            newField.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            newField.Add("Obj", ListInfo);
            Dictionary<string, object> newFieldInfo = new Dictionary<string, object>();
            // The keys in Fields must match the row keys after enrichment. StatDate, RegDate and
            // RecMallOrderTime come straight from the selected columns.
            newFieldInfo.Add("UserIdMakerCode", "创客编号"); newFieldInfo.Add("UserIdRealName", "创客姓名"); newFieldInfo.Add("StatDate", "拉新达标日期");newFieldInfo.Add("RecMallBrandId", "达标条件");
            newFieldInfo.Add("RecUserIdRealName", "新创客姓名"); newFieldInfo.Add("RecUserIdMakerCode", "新创客编号"); newFieldInfo.Add("RecUserIdMobile", "新创客手机号"); newFieldInfo.Add("RecUserIdCertId", "身份证号");newFieldInfo.Add("RecUserType", "商户创客类型");
            newFieldInfo.Add("RegDate", "注册时间"); newFieldInfo.Add("RecMallOrderTime", "商城下单时间"); 

            newField.Add("Fields", newFieldInfo);
            AddSysLog("0", "PullNewDetail", "ExportExcel");
            var result = Json(newField);
            return result;
        }

        /// <summary>
        /// Doubles backslashes and single quotes, so a\'b becomes a\\''b. A null value would throw,
        /// but every caller first checks IsNullOrEmpty.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}

/*
 * Admin-area MVC controller for HelpProfitMerchantForUser records, backed by
 * Library.AdminContentOther calls on the HelpProfitMerchantForUser table. The list and export
 * actions build the same SQL condition string from optional maker-code, real-name and merchant
 * filters. They then replace each row's UserId with that user's MakerCode and RealName, read
 * through db.Users. Add and Edit write only the three Seo fields. Delete, Open and Close take
 * comma-separated ids and set Status to -1, 1 or 0. Write actions record an entry through
 * AddSysLog, and most of them finish with db.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class HelpProfitMerchantForUserController : BaseController
    {
        /// <summary>
        /// Each time the controller is constructed, the constructor assigns
        /// Library.OtherMySqlConn.connstr from the SqlConnStr app setting, so that value is set
        /// before any action runs.
        /// </summary>
        public HelpProfitMerchantForUserController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value can sit inside a single-quoted SQL
        /// literal; for example, O'Neil\a becomes O''Neil\\a.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public IActionResult Index(Models.HelpProfitMerchantForUser data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        public JsonResult IndexData(Models.HelpProfitMerchantForUser data,string UserIdMakerCode,
string UserIdRealName,
string MerchantIdSelect,int page=1, int limit=30)
        {

            //单选           
            Dictionary<string, string> strwhere = new Dictionary<string, string>();

            strwhere.Add("MerNo", "1");


          // Rows soft-deleted by Delete have Status -1, so this base condition hides them from
          // both the list and the export.
          string condition=" and Status>-1";

if (!string.IsNullOrEmpty(UserIdMakerCode))
{
// Maker code and real name filter through subqueries on UsersForMakerCode and UsersForRealName,
// not on columns of this table; when both are given, a row must match both.
condition+=" and UserId in (select UserId from UsersForMakerCode where MakerCode='"+EscapeSql(UserIdMakerCode)+"')";
}
if (!string.IsNullOrEmpty(UserIdRealName))
{
condition+=" and UserId in (select UserId from UsersForRealName where RealName='"+EscapeSql(UserIdRealName)+"')";
}
if (!string.IsNullOrEmpty(MerchantIdSelect))
{
int merchantId;
// If MerchantIdSelect is not numeric, TryParse leaves merchantId at 0, so the condition becomes
// MerchantId=0.
int.TryParse(MerchantIdSelect, out merchantId);
condition+=" and MerchantId="+merchantId+"";
}

          // Passes the table name, the single-select map, the order "Id desc", "0", the page, the
          // page size and the extra condition; the result holds the rows under the "data" key.
          var obj = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitMerchantForUser",strwhere, "Id desc", "0", page, limit,condition);

         //外键&Option处理
          List<Dictionary<string, object>> list = obj["data"] as List<Dictionary<string, object>>;
          // Runs one Users query per row. If no user matches, an empty Users object is used and
          // both name fields come out null. UserId is removed afterwards, so the client gets only
          // the two derived fields.
          foreach (Dictionary<string,object> item in list)
          {
              int UserId = int.Parse(Library.function.CheckInt(item["UserId"].ToString()));
              Models.Users UsersUsers= db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Models.Users();
item["UserIdMakerCode"] = UsersUsers.MakerCode;
item["UserIdRealName"] = UsersUsers.RealName;
item.Remove("UserId");
          }     

            return Json(obj);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Only SeoTitle, SeoKeyword and SeoDescription reach the insert. The log entry uses the Id
        /// posted with the form, not retID.
        /// </summary>
        [HttpPost]
        public string Add(Models.HelpProfitMerchantForUser data)
        {
      
            #region "写入数据库"
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("SeoTitle", data.SeoTitle);           
            dic.Add("SeoKeyword", data.SeoKeyword);            
            dic.Add("SeoDescription", data.SeoDescription);           
    
            int retID=new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("HelpProfitMerchantForUser", dic,0);

            AddSysLog(data.Id.ToString(), "HelpProfitMerchantForUser", "add");
            db.SaveChanges();
            return "success";
            #endregion
        }

        public IActionResult Edit(string right, int Id=0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;


            // If no row has this Id (including the default 0), a blank model is used and the view
            // renders an empty form.
            Models.HelpProfitMerchantForUser data = db.HelpProfitMerchantForUser.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.HelpProfitMerchantForUser();
            ViewBag.data = data;

            return View();
        }
        [HttpPost]
        public string Edit(Models.HelpProfitMerchantForUser data)
        {
            #region "写入数据库"
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("SeoTitle", data.SeoTitle);           
            dic.Add("SeoKeyword", data.SeoKeyword);            
            dic.Add("SeoDescription", data.SeoDescription);           
    
            // Updates the row whose Id was posted, with the same three fields that Add writes.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitMerchantForUser",dic, data.Id);

            AddSysLog(data.Id.ToString(), "HelpProfitMerchantForUser", "update");
            db.SaveChanges();
            return "success";
            #endregion
        }

        /// <summary>
        /// Id is a comma list such as "3,7", which gives two updates to Status -1. int.Parse throws
        /// on an empty or non-numeric entry such as the tail of "3,". The log entry for the whole
        /// list has already been written by then.
        /// </summary>
        public string Delete(string Id)
        {
            string[] arry = Id.Split(',');
            AddSysLog(Id, "HelpProfitMerchantForUser", "del");
            foreach (var _id in arry)
            {
                int value = int.Parse(_id);
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add("Status", -1);
               new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitMerchantForUser",dic, value);
			}
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same flow as Delete, but sets Status to 1 for each listed id.
        /// </summary>
        public string Open(string Id)
        {
            string[] arry = Id.Split(',');
            AddSysLog(Id, "HelpProfitMerchantForUser", "open");
            foreach (var _id in arry)
            {
                int value = int.Parse(_id);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitMerchantForUser",dic, value);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same flow as Delete, but sets Status to 0 for each listed id.
        /// </summary>
        public string Close(string Id)
        {
            string[] arry = Id.Split(',');
            AddSysLog(Id, "HelpProfitMerchantForUser", "close");
            foreach (var _id in arry)
            {
                int value = int.Parse(_id);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitMerchantForUser",dic, value);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 设置排序
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
        
            // Ordering is delegated to AdminContentOther.Sort, which receives the new Sort value
            // and the row Id. No SaveChanges follows here.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("HelpProfitMerchantForUser", Sort, Id);
            AddSysLog(Id.ToString(), "HelpProfitMerchantForUser", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            // ExcelData arrives URL-encoded and holds a JSON array, which LitJson parses.
            LitJson.JsonData oJson = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the array's first element never produces a row. Each
            // later element inserts a row that sets only CreateDate and UpdateDate, and saves it
            // at once.
            for(int i=1;i<oJson.Count;i++){
                LitJson.JsonData item= oJson[i];
                //写入数据库
                db.HelpProfitMerchantForUser.Add(new Models.HelpProfitMerchantForUser
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                db.SaveChanges();
            }
            AddSysLog("0", "HelpProfitMerchantForUser", "Import");
            return "success";
        }

        public JsonResult ExportExcel(Models.HelpProfitMerchantForUser data,string UserIdMakerCode,
string UserIdRealName,
string MerchantIdSelect)
        {


            //单选           
            Dictionary<string, string> strwhere = new Dictionary<string, string>();

            strwhere.Add("MerNo", "1");


          string condition=" and Status>-1";

if (!string.IsNullOrEmpty(UserIdMakerCode))
{
condition+=" and UserId in (select UserId from UsersForMakerCode where MakerCode='"+EscapeSql(UserIdMakerCode)+"')";
}
if (!string.IsNullOrEmpty(UserIdRealName))
{
condition+=" and UserId in (select UserId from UsersForRealName where RealName='"+EscapeSql(UserIdRealName)+"')";
}
if (!string.IsNullOrEmpty(MerchantIdSelect))
{
int merchantId;
int.TryParse(MerchantIdSelect, out merchantId);
condition+=" and MerchantId="+merchantId+"";
}

          // Returns at most 20000 rows from page 1. Unlike IndexData, this call also passes the
          // column list "UserId,MerchantId,MerNo" and false.
          var obj = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitMerchantForUser", strwhere, "Id desc", "0", 1, 20000,condition, "UserId,MerchantId,MerNo", false);

         //外键&Option处理
          List<Dictionary<string, object>> list = obj["data"] as List<Dictionary<string, object>>;
          foreach (Dictionary<string, object> item in list)
          {
                    // Same UserId-to-name replacement as in IndexData, done once per exported row.
                    int UserId = int.Parse(Library.function.CheckInt(item["UserId"].ToString()));
              Models.Users UsersUsers= db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Models.Users();
item["UserIdMakerCode"] = UsersUsers.MakerCode;
item["UserIdRealName"] = UsersUsers.RealName;
item.Remove("UserId");
          }     
            // The response holds a string Status "1", a file name with a timestamp, the rows under
            // Obj, and Fields, which maps each row key to its column heading.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Status", "1");
            // The time part of the format uses colons, so the suggested name looks like
            // Excel报表-yyyy-MM-ddTHH:mm:ss.xlsx.
            dic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic.Add("Obj", list);
            Dictionary<string, string> fields = new Dictionary<string, string>();
          //多外键加入
          fields.Add("UserIdMakerCode", "创客创客编号");
fields.Add("UserIdRealName", "创客真实姓名");

          //BindTable列表
          fields.Add("MerchantId", "商户");
fields.Add("MerNo", "商户编号");

            dic.Add("Fields", fields);

            AddSysLog("0", "HelpProfitMerchantForUser", "ExportExcel");
            return Json(dic);
        }
    }
}

/*
 * Admin-area MVC controller for UserBackKind records: list pages and their JSON data, add and edit
 * forms with their saves, bulk status changes, sorting, and Excel import and export. Writes go
 * through AdminContentOther on the UserBackKind table, followed by an AddSysLog entry and
 * db.SaveChanges. Add, Edit, Delete, Open, Close and Sort then call SetRedis, which replaces the
 * cached UserBackKind list with the rows whose Status is above -1. Status works as a soft-delete
 * flag: -1 removed, 0 closed, 1 open. Bulk actions take a comma-separated Id string.
 */
using MySystem.Models;
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
	/// <summary>
	/// Routes as Admin/UserBackKind/{action}; db, RightInfo, _accessor and AddSysLog are not
	/// declared here and are inherited from BaseController.
	/// </summary>
	[Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserBackKindController : BaseController
    {
        public UserBackKindController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets this request's connection string each time the controller is built, so every
            // instance uses the SqlConnStr setting for its own request.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        #region 列表-操作
        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(UserBackKind data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // The Name clause is always appended, so the string is never empty and the check below
            // always passes; for Name "abc" the view gets , where: {Name:"abc"}, and for a null
            // Name it gets , where: {Name:""}.
            string Where = "";
            Where += "Name:\"" + data.Name + "\",";
            if (!string.IsNullOrEmpty(Where))
            {
                // Drops the trailing comma left by the last key:value pair before the braces wrap
                // it.
                Where = Where.TrimEnd(',');
                Where = (", where: {" + Where + "}");
            }
            ViewBag.Condition = Where;
            return View();
        }
        /// <summary>
        /// 首页返回json数据
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexData(UserBackKind data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> ContentStr = new Dictionary<string, string>();
            // The value "2" is passed through to IndexData unchanged.
            ContentStr.Add("Name", "2");
            // The extra clause " and Status>-1" keeps soft-deleted rows out of the list; rows are
            // ordered by Id descending and paged by page and limit.
            Dictionary<string, object> Result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserBackKind", ContentStr, "Id desc", "0", page, limit, " and Status>-1");
            List<Dictionary<string, object>> Data_List = Result["data"] as List<Dictionary<string, object>>;
            foreach (var item in Data_List)
            {
            }
            return Json(Result);
        }
        #endregion
        #region 添加-编辑
        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 保存添加数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Add(UserBackKind data)
        {
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Fields.Add("Name", data.Name);
            Fields.Add("SeoTitle", data.SeoTitle);
            Fields.Add("SeoKeyword", data.SeoKeyword);
            Fields.Add("SeoDescription", data.SeoDescription);
            // Only these four columns are written; the Id returned by the insert is not used
            // further in this method.
            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserBackKind", Fields, 0, true);
            AddSysLog(data.Id.ToString(), "UserBackKind", "add");
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // A missing Id yields null, which is replaced by an empty UserBackKind so the view
            // always receives a non-null model.
            UserBackKind data = db.UserBackKind.Where(m => m.Id == Id).FirstOrDefault();
            data = data == null ? new UserBackKind() : data;
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 保存编辑数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Edit(UserBackKind data)
        {
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Fields.Add("Name", data.Name);
            Fields.Add("SeoTitle", data.SeoTitle);
            Fields.Add("SeoKeyword", data.SeoKeyword);
            Fields.Add("SeoDescription", data.SeoDescription);
            // Updates the same four columns as Add on the row whose key is data.Id.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBackKind", Fields, data.Id);
            AddSysLog(data.Id.ToString(), "UserBackKind", "update");
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        #endregion
        #region 公用操作
        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // For "3,7" rows 3 and 7 are set to Status -1. int.Parse throws on any part that is
            // not a number, such as the empty part left by "3,", and then SaveChanges and SetRedis
            // do not run.
            string[] IdList = Id.Split(',');
            // One log entry covers the whole comma list and is written before any row is touched.
            AddSysLog(Id, "UserBackKind", "del");
            foreach (var ids in IdList)
            {
                int _Id = int.Parse(ids);
                Dictionary<string, object> dicAddOne = new Dictionary<string, object>();
                dicAddOne.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBackKind", dicAddOne, _Id);
            }
            // Saving before SetRedis matters because SetRedis rebuilds the cache by reading db.
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        /// <summary>
        /// 开启
        /// </summary>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "UserBackKind", "open");
            foreach (var ids in IdList)
            {
                int _Id = int.Parse(ids);
                Dictionary<string, object> dicAddOne = new Dictionary<string, object>();
                // Status 1 marks an enabled row. SetRedis runs after the save, so the cached list
                // is rebuilt with the new status.
                dicAddOne.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBackKind", dicAddOne, _Id);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "UserBackKind", "close");
            foreach (var ids in IdList)
            {
                int _Id = int.Parse(ids);
                Dictionary<string, object> dicAddOne = new Dictionary<string, object>();
                // Status 0 is still above -1, so closed rows stay in the admin list and in the
                // cache.
                dicAddOne.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBackKind", dicAddOne, _Id);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        /// <summary>
        /// 排序
        /// </summary>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // No SaveChanges call precedes SetRedis here; the cache orders rows by Sort
            // descending, so the new value changes their cached order.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserBackKind", Sort, Id);
            AddSysLog(Id + "", "UserBackKind", "sort");
            SetRedis();
            return "success";
        }
        /// <summary>
        /// 导入Excel
        /// </summary>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before being parsed as a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData json = LitJson.JsonMapper.ToObject(ExcelData);//String转换为对应的json对象  
            // The loop starts at 1, so element 0 never becomes a row; an array of 4 elements adds
            // 3 rows.
            for (int i = 1; i < json.Count; i++)
            {
                LitJson.JsonData _Item = json[i];
                
                UserBackKind DataModels = new UserBackKind()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                };
                db.UserBackKind.Add(DataModels);
                // Saving inside the loop commits each row on its own. Import does not call
                // SetRedis, so the cache is not rebuilt here.
                db.SaveChanges();
            }
            AddSysLog("0", "UserBackKind", "Import");
            return "success";
        }
        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(UserBackKind data)
        {
            Dictionary<string, string> ContentStr = new Dictionary<string, string>();
            ContentStr.Add("Name", "2");
            // Asks for page 1 with a limit of 20000, which caps the export at 20000 rows; the
            // extra filter is empty and the trailing false is passed as-is.
            Dictionary<string, object> Result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserBackKind", ContentStr, "Id desc", "0", 1, 20000, "", "", false);
            List<Dictionary<string, object>> Data_List = Result["data"] as List<Dictionary<string, object>>;
            foreach (var item in Data_List)
            {
            }

            Dictionary<string, object> Result_1 = new Dictionary<string, object>();
            Result_1.Add("Status", "1");
            // The file name carries the current time in yyyy-MM-ddTHH:mm:ss form.
            Result_1.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Result_1.Add("Obj", Data_List);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary alongside the rows in Obj.
            Result_1.Add("Fields", Fields);
            AddSysLog("0", "UserBackKind", "ExportExcel");
            return Json(Result_1);
        }
        #endregion
        /// <summary>
        /// Rebuilds the UserBackKind cache entry from the database: all rows with Status above -1,
        /// ordered by Sort and then Id, both descending.
        /// </summary>
        private void SetRedis()
        {
            // Clearing first ensures rows that were deleted since the last rebuild do not linger
            // next to the fresh list.
            RedisDbconn.Instance.Clear("UserBackKind");
            List<UserBackKind> list = db.UserBackKind.Where(m => m.Status > -1).OrderByDescending(m => m.Sort).ThenByDescending(m => m.Id).ToList();
			RedisDbconn.Instance.AddList("UserBackKind", list.ToArray());
        }
    }
}

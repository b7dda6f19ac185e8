/*
 * Admin-area controller for merchant records: list, add, edit, soft delete, open/close, sort,
 * import, export and cache refresh. Most reads and writes go through Library.AdminContent against
 * the "MerchantInfo" table. The EF context db handles single-row lookups, the import and the
 * mapping table. Writing actions record the operation with AddSysLog and then call db.SaveChanges.
 * Add and Edit finish with SetRedis, which re-reads the saved row and pushes it and a
 * mobile-to-merchant mapping into Redis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 此代码由工具生成
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MerchantInfoController : BaseController
    {
        /// <summary>
        /// Passes the accessor, logger and settings to BaseController; every action builds its
        /// AdminContent from _accessor.HttpContext.
        /// </summary>
        public MerchantInfoController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
        }

        /// <summary>
        /// 默认首页
        /// </summary>
        /// <param name="data">搜索条件</param>
        public IActionResult Index(MerchantInfo data, string right)
        {
            // The search model data is not used here; the view gets only the rights info and the
            // right parameter.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            
            return View();
        }

        /// <summary>
        /// 首页数据
        /// </summary>
        /// <param name="data">搜索条件</param>
        /// <param name="page">页数</param>
        /// <param name="limit">每页数量</param>
        public JsonResult IndexData(MerchantInfo data, int page = 1, int limit = 30)
        {
            // Search fields handed to AdminContent.IndexData with their codes; ExportExcel repeats
            // the same four entries, so change both together.
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues.Add("Name", "1");
            keyValues.Add("CreateDate", "3");
            keyValues.Add("Mobile", "1");
            keyValues.Add("IsAuth", "1");

            // Begins with " and" so it is appended to the other query conditions; it hides rows
            // that Delete marked with Status -1.
            var fliter = " and Status>-1";

            // Sorted newest Id first, paged by page and limit (default 30 per page), with "*" as
            // the column list; the result carries the rows under "data".
            Dictionary<string, object> json = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantInfo", keyValues, "Id desc", "0", page, limit, fliter, "*", true);

            // Each row is a column-name-to-value dictionary, so extra display columns can be added
            // in place before serialising.
            List<Dictionary<string, object>> listData = json["data"] as List<Dictionary<string, object>>;
            foreach (var it in listData)
            {
                // Display label: IsAuth "1" gives "是", any other value (for example 0) gives "否".
                it["IsAuthName"] = it["IsAuth"].ToString()=="1"?"是":"否";
            }

            return Json(json);
        }

        /// <summary>
        /// 页面
        /// </summary>
        public IActionResult Add(string right)
        {
            // GET form for a new merchant; only rights data is passed to the view.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="data">保存的数据</param>
        [HttpPost]
        public string Add(MerchantInfo data)
        {
            // Keys are the table's column names, and the values come straight from the posted
            // model.
            Dictionary<string, object> keyValues = new Dictionary<string, object>();
            keyValues.Add("Name", data.Name);
            keyValues.Add("Mobile", data.Mobile);
            keyValues.Add("Areas", data.Areas);
            keyValues.Add("Address", data.Address);
            keyValues.Add("IsAuth", data.IsAuth);
            keyValues.Add("TotalAmount", data.TotalAmount);
            keyValues.Add("TotalOrder", data.TotalOrder);
            keyValues.Add("TotalCustomer", data.TotalCustomer);
            keyValues.Add("TotalUser", data.TotalUser);
            // The password is stored as the MD532 result of the submitted value. Add always
            // applies it, while Edit only does so when a password is given.
            keyValues.Add("LoginPwd", Library.function.MD532(data.LoginPwd));
            keyValues.Add("SeoTitle", data.SeoTitle);
            keyValues.Add("SeoKeyword", data.SeoKeyword);
            keyValues.Add("SeoDescription", data.SeoDescription);

            // The returned new Id feeds both the log entry and the cache refresh.
            var Id = new Library.AdminContent(_accessor.HttpContext,PublicFunction.MainTables).Add("MerchantInfo", keyValues, 0, true);

            AddSysLog(Id.ToString(), "MerchantInfo", "add");
            db.SaveChanges();
            // Runs after the insert so SetRedis reads the row as it was just written.
            SetRedis(Id);
            return "success";
        }


        /// <summary>
        /// 页面
        /// </summary>
        public IActionResult Edit(string right,int Id=0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id, or the default 0, yields an empty MerchantInfo, so the view renders a
            // blank form rather than failing.
            var data = db.MerchantInfo.FirstOrDefault(m => m.Id == Id) ?? new MerchantInfo();
            ViewBag.data = data;
            
            return View();
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="data">保存的数据</param>
        [HttpPost]
        public string Edit(MerchantInfo data)
        {
            Dictionary<string, object> keyValues = new Dictionary<string, object>();
            keyValues.Add("Name", data.Name);
            keyValues.Add("Mobile", data.Mobile);
            keyValues.Add("Areas", data.Areas);
            keyValues.Add("Address", data.Address);
            keyValues.Add("IsAuth", data.IsAuth);
            keyValues.Add("TotalAmount", data.TotalAmount);
            keyValues.Add("TotalOrder", data.TotalOrder);
            keyValues.Add("TotalCustomer", data.TotalCustomer);
            keyValues.Add("TotalUser", data.TotalUser);
            // A blank password leaves LoginPwd out of the update, so the stored value stays as it
            // is.
            if (!string.IsNullOrEmpty(data.LoginPwd))
            {
                keyValues.Add("LoginPwd", Library.function.MD532(data.LoginPwd));
            }
            
            keyValues.Add("SeoTitle", data.SeoTitle);
            keyValues.Add("SeoKeyword", data.SeoKeyword);
            keyValues.Add("SeoDescription", data.SeoDescription);
            // Updates the row whose Id came with the posted form.
            new Library.AdminContent(_accessor.HttpContext,PublicFunction.MainTables).Edit("MerchantInfo", keyValues, data.Id);

            AddSysLog(data.Id.ToString(), "MerchantInfo", "update");
            db.SaveChanges();
            SetRedis(data.Id);
            return "success";
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id">删除的ID</param>
        public string Delete(string Id)
        {
            // Id is a comma-separated list, so "3,7" updates rows 3 and 7. A non-numeric or empty
            // entry such as the tail of "3," makes int.Parse throw after the log entry has been
            // written.
            var arr = Id.Split(',');
            AddSysLog(Id, "MerchantInfo", "del");
            foreach (var id in arr)
            {
                var d = int.Parse(id);
                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                // Soft delete: the row stays in the table, but the Status>-1 filter hides it from
                // the list and the export.
                keyValues.Add("Status", -1);
                new Library.AdminContent(_accessor.HttpContext,PublicFunction.MainTables).Edit("MerchantInfo", keyValues, d);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 开启
        /// </summary>
        /// <param name="Id">开启的ID</param>
        public string Open(string Id)
        {
            var arr = Id.Split(',');
            AddSysLog(Id, "MerchantInfo", "open");
            foreach (var id in arr)
            {
                var d = int.Parse(id);

                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                // Status 1 opens the row; Close sets 0. Both stay visible because the filter only
                // excludes -1.
                keyValues.Add("Status", 1);
                new Library.AdminContent(_accessor.HttpContext,PublicFunction.MainTables).Edit("MerchantInfo", keyValues, d);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="Id">关闭的ID</param>
        public string Close(string Id)
        {
            var arr = Id.Split(',');
            AddSysLog(Id, "MerchantInfo", "close");
            foreach (var id in arr)
            {
                var d = int.Parse(id);

                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                keyValues.Add("Status", 0);
                new Library.AdminContent(_accessor.HttpContext,PublicFunction.MainTables).Edit("MerchantInfo", keyValues, d);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id">ID</param>
        /// <param name="Sort">排序</param>
        public string Sort(int Id, int Sort)
        {
            // Unlike the other writers, this action does not call db.SaveChanges.
            new Library.AdminContent(_accessor.HttpContext,PublicFunction.MainTables).Sort("MerchantInfo", Sort, Id);
            AddSysLog(Id.ToString(), "MerchantInfo", "sort");
            return "success";
        }
        
        /// <summary>
        /// Excel导入
        /// </summary>
        /// <param name="ExcelData">数据</param>
        public string Import(string ExcelData)
        {
            // The payload is URL-decoded before LitJson parses it as a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so element 0 of the array is never read.
            for (int i = 1; i < jsonData.Count; i++)
            {
                LitJson.JsonData item = jsonData[i];
                db.MerchantInfo.Add(new MerchantInfo()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Saves inside the loop, one SaveChanges per element.
                db.SaveChanges();
            }
            AddSysLog("0", "MerchantInfo", "Import");
            return "success";
        }
        

        /// <summary>
        /// Excel导出
        /// </summary>
        /// <param name="data">搜索条件</param>
        public JsonResult ExportExcel(MerchantInfo data)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues.Add("Name", "1");
            keyValues.Add("CreateDate", "3");
            keyValues.Add("Mobile", "1");
            keyValues.Add("IsAuth", "1");

            var fliter = " and Status>-1";

            // Uses the same filters as IndexData but fetches a single page of 20000, so at most
            // 20000 rows are exported, with "" as the column list and the last flag false.
            Dictionary<string, object> json = new Library.AdminContent(_accessor.HttpContext,PublicFunction.MainTables).IndexData("MerchantInfo", keyValues, "Id desc", "0", 1, 20000, fliter,"",false);

            List<Dictionary<string, object>> listData = json["data"] as List<Dictionary<string, object>>;
            foreach (var it in listData)
            {
                it["IsAuthName"] = it["IsAuth"].ToString()=="1"?"是":"否";
            }

            // Response shape: Status "1", Info a file name stamped with the current time in
            // yyyy-MM-ddTHH:mm:ss, Obj the rows, and Fields an empty dictionary.
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            resultData.Add("Status", "1");
            resultData.Add("Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            resultData.Add("Obj", listData);
            Dictionary<string, object> jsonFields = new Dictionary<string, object>();
            resultData.Add("Fields", jsonFields);

            AddSysLog("0", "MerchantInfo", "ExportExcel");
            return Json(resultData);
        }
        
        /// <summary>
        /// Does nothing for Id 0 or below; if the row is missing, an empty MerchantInfo is cached
        /// under "MerchantInfo:"+Id.
        /// </summary>
        private void SetRedis(int Id =0)
        {
            if (Id > 0)
            {
                var merchant = db.MerchantInfo.FirstOrDefault(m => m.Id == Id) ?? new MerchantInfo();
                
                RedisDbconn.Instance.Set("MerchantInfo:"+Id,merchant);
                // The mapping is created only when no row exists for this mobile. An existing
                // mapping that points to another merchant is left unchanged and cached as it is.
                var mer = db.MerchantForMobile.FirstOrDefault(m => m.Mobile == merchant.Mobile);
                if (mer == null)
                {
                    mer = db.MerchantForMobile.Add(new MerchantForMobile()
                    {
                        Mobile = merchant.Mobile,
                        MerchantId = Id
                    }).Entity;
                    // Saved at once so the new mapping exists before it is cached.
                    db.SaveChanges();
                }
                // Keyed by mobile so a merchant can be found from a phone number without a
                // database query.
                RedisDbconn.Instance.Set("MerchantForMobile:"+merchant.Mobile,mer);
            }
            
        }


    }
}

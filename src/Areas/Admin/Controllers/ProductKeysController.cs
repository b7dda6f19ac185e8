/*
 * Admin-area endpoints that list, create, edit, delete, enable, disable, reorder, import and
 * export ProductKeys records holding Name, ProductIds and ColIds. Page actions only fill ViewBag
 * and render a view. Data actions route reads and writes through Library.AdminContentOther against
 * the "ProductKeys" table, call db.SaveChanges and return the text "success". Batch actions take a
 * comma-separated id list and write an AddSysLog entry before looping. Export reuses the listing
 * query with one 20000-row page and wraps the rows in a Status/Info/Obj/Fields dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProductKeysController : BaseController
    {

        /// <summary>
        /// Hands all three services to BaseController, which supplies the inherited members used
        /// below, such as db, _accessor, RightInfo and AddSysLog.
        /// </summary>
        public ProductKeysController(IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, Microsoft.Extensions.Options.IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string on each controller construction, so every request
            // sets its own value before any action runs; other requests are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 首页
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public IActionResult Index(ProductKeys data, string right)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string condition = "";
            // Name is JavaScript-string-encoded inside double quotes so it forms a valid quoted
            // value, e.g. ab"c becomes Name:"ab\"c",.
            condition += "Name:\"" + HttpUtility.JavaScriptStringEncode(data.Name) + "\",";
            if (!string.IsNullOrEmpty(condition))
            {
                condition = condition.TrimEnd(',');
                // The trailing comma is trimmed first, so Name abc yields `, where: {Name:"abc"}`,
                // a string that starts with a comma.
                condition = ", where: {" + condition + "}";
            }
            ViewBag.Condition = condition;

            return View();
        }

        /// <summary>
        /// 首页的数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public JsonResult IndexData(ProductKeys data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> where = new Dictionary<string, string>();

            where.Add("Name", "2");

            // Rows come back newest first (Id descending), and the page and limit values pass
            // straight through, defaulting to page 1 of 30 rows.
            var d = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductKeys", where, "Id desc", "False", page, limit);

            return Json(d);
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(ProductKeys data)
        {

            // Only these three columns go into the insert map, so Status is not set by this
            // action.
            Dictionary<string, object> temp = new Dictionary<string, object>();
            temp.Add("Name", data.Name);
            
            temp.Add("ProductIds", data.ProductIds);
            temp.Add("ColIds", data.ColIds);
            
            var w = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProductKeys", temp, 0, true);
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // A missing Id defaults to 0, and an unmatched Id falls back to an empty ProductKeys,
            // so the view always gets a non-null model.
            ProductKeys model = db.ProductKeys.FirstOrDefault(m => m.Id == Id) ?? new ProductKeys();

            ViewBag.data = model;
            return View();
        }

        [HttpPost]
        public string Edit(ProductKeys data)
        {
         

            Dictionary<string, object> temp = new Dictionary<string, object>();
            temp.Add("Name", data.Name);
            temp.Add("ProductIds", data.ProductIds);
            temp.Add("ColIds", data.ColIds);
            // Only Name, ProductIds and ColIds are written for data.Id, so Status is left as it
            // was.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductKeys", temp, data.Id);

            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // "3,7" splits into "3" and "7"; a null Id throws here, before anything is logged.
            string[] idlist = Id.Split(',');
            AddSysLog(Id, "ProductKeys", "del");

            foreach (var i in idlist)
            {
                // int.Parse throws on an empty or non-numeric piece, e.g. the trailing comma in
                // "3,", after the log entry and any earlier deletes have already run.
                int Ids = int.Parse(i);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProductKeys", Ids);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 启用
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] idlist = Id.Split(',');
            AddSysLog(Id, "ProductKeys", "open");

            foreach (var i in idlist)
            {
                int Ids = int.Parse(i);

                Dictionary<string, object> kv = new Dictionary<string, object>();
                // Status 1 marks each listed record as enabled; Close writes 0 for the same ids.
                kv.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductKeys", kv, Ids);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 禁用
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] idlist = Id.Split(',');
            AddSysLog(Id, "ProductKeys", "close");

            foreach (var i in idlist)
            {
                // The same parse rule as Delete applies: one bad piece stops the loop partway,
                // after the log entry is written.
                int Ids = int.Parse(i);

                Dictionary<string, object> kv = new Dictionary<string, object>();
                kv.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductKeys", kv, Ids);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // The new sort value is passed before the Id, and the log is written after the update,
            // unlike the batch actions, which log first.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProductKeys", Sort, Id);
            AddSysLog(Id.ToString(), "ProductKeys", "sort");
            return "success";
        }
        
        
        /// <summary>
        /// 导入Excel
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);


            // The URL-decoded text must parse as a JSON array, or LitJson throws before any row is
            // added.
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);
            // Index 0 is skipped, so an array of 5 elements adds 4 new empty ProductKeys rows,
            // each saved on its own.
            for (int i = 1; i < jsonData.Count; i++)
            {
                LitJson.JsonData cellData = jsonData[i];

                ProductKeys model=new ProductKeys();
                
                db.ProductKeys.Add(model);
                db.SaveChanges();
            }

            AddSysLog("0", "ProductKeys", "Import");
            return "success";
        }
        


        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(ProductKeys data)
        {
            Dictionary<string, string> where = new Dictionary<string, string>();

            where.Add("Name", "2");

            // One page capped at 20000 rows is the whole export; the last three arguments differ
            // from IndexData's call.
            var d = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductKeys", where, "Id desc", "False", 1, 20000, "", "",false);
            // The `as` cast yields null if "data" is missing or not a list of dictionaries, and
            // that null is then sent as Obj.
            var list = d["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> temp = new Dictionary<string, object>();

            temp.Add("Status", "1");
            // Info carries a file name stamped with the current local time in yyyy-MM-ddTHH:mm:ss
            // form.
            temp.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            temp.Add("Obj", list);
            Dictionary<string, object> fieldm = new Dictionary<string, object>();
            temp.Add("Fields", fieldm);
            AddSysLog("0", "ProductKeys", "ExportExcel");
            return Json(temp);
        }
    }
}

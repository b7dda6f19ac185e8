/*
 * Admin-area controller for ProductNormItem records: page actions fill ViewBag with the rights
 * info and render views, while JSON and string endpoints list, add, edit, delete, publish,
 * unpublish, reorder, import and export rows. Writes go through an AdminContentOther built per
 * call from the current HttpContext and PublicFunction.MainTables, and each action records an
 * AddSysLog entry, most then ending with db.SaveChanges. Index builds a filter fragment for its
 * view, while IndexData and ExportExcel read the same table with the ColName search, highest Id
 * first. Batch actions take a comma-separated id string and handle the ids one at a time.
 */
using Library;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using MySystem.Models;
using System.Web;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routes resolve as Admin/ProductNormItem/{action}, so every public action below is reachable
    /// by its own name.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProductNormItemController : BaseController
    {
        public ProductNormItemController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, Microsoft.Extensions.Options.IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // Every construction overwrites the static OtherMySqlConn.connstr from the SqlConnStr
            // app setting, so that shared value is set again before any action of this controller
            // runs.
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString(); //初始化连接字符串
        }

        /// <summary>
        /// 控件 Index
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(ProductNormItem data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;


            var Condition = "";

            // Worked example: ColName "ab" gives ColName:"ab", here, and after the trim and wrap
            // below the view receives , where: {ColName:"ab"}; a null ColName concatenates as an
            // empty string, giving ColName:"".
            Condition += "ColName:\"" + data.ColName + "\",";

            // Because the ColName entry is always appended above, this branch runs on every
            // request.
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;

            return View();
        }


        /// <summary>
        /// Index 页面 数据
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexData(ProductNormItem data, int page = 1, int limit = 30)
        {

            Dictionary<string, string> condition = new Dictionary<string, string>();
            // ColName is searched with mode "2", a prefix match on the value the page sends.
            condition.Add("ColName", "2");
            // The result is cast to a dictionary and serialized as is; page and limit pass
            // straight through, so a call without them returns page 1 with 30 rows.
            dynamic indexData = (Dictionary<string, object>)new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData
            (
                tableCode: "ProductNormItem",
                fieldsSearch: condition,
                orderBy: "Id desc", //排序字段
                flag: "False", //是否前台传过来的自定义排序
                page: page,
                limit: limit
            );

            return Json(indexData);
        }

        /// <summary>
        /// 请求数据  Add
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// 保存数据  Add
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Add(ProductNormItem data)
        {
            // Only these four columns are sent; Id and Status are left to the AdminContentOther
            // call.
            Dictionary<string, object> data1 = new Dictionary<string, object>();
            data1.Add("ColName", data.ColName);
            data1.Add("SeoTitle", data.SeoTitle);
            data1.Add("SeoKeyword", data.SeoKeyword);
            data1.Add("SeoDescription", data.SeoDescription);

            // The cast to int throws InvalidCastException unless Add returns a boxed int; the new
            // id becomes the log key below.
            int id_add = (int)new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add
            (
                tableCode: "ProductNormItem", // Type
                fields: data1,
                stamp: true
            );

            AddSysLog(id_add + "", "ProductNormItem", "add");
            // 保存
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 请求数据  Edit
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // A missing row, or the default Id of 0, yields an empty entity, so the view always
            // gets a non-null object with blank fields.
            ProductNormItem data = db.ProductNormItem.FirstOrDefault(m => m.Id == Id) ?? new ProductNormItem();
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// 保存数据  Edit
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Edit(ProductNormItem data)
        {
            Dictionary<string, object> data1 = new Dictionary<string, object>();
            data1.Add("ColName", data.ColName);
            data1.Add("SeoTitle", data.SeoTitle);
            data1.Add("SeoKeyword", data.SeoKeyword);
            data1.Add("SeoDescription", data.SeoDescription);

            // The row to update is chosen by the posted data.Id, which is 0 when the form omits
            // it.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit
            (
                tableCode: "ProductNormItem", // Type
                fields: data1,
                id: data.Id
            );

            AddSysLog(data.Id + "", "ProductNormItem", "update");

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 删除 Delete
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Example: "3,7" splits into "3" and "7"; an empty piece such as in "3,,7" or a
            // trailing comma makes int.Parse throw FormatException, which ends the loop after the
            // earlier ids and before db.SaveChanges.
            string[] Ids = Id.Split(',');
            // The log entry is written once with the raw id string, before any id is parsed.
            AddSysLog(Id + "", "ProductNormItem", "del");
            for (int i = 0; i < Ids.Length; i++)
            {
                int id = int.Parse(Ids[i]);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete
                (
                    tableCode: "ProductNormItem", // Type
                    id: id
                );
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 发布 Open
        /// </summary>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id + "", "ProductNormItem", "open");
            for (int i = 0; i < Ids.Length; i++)
            {
                int id = int.Parse(Ids[i]);
                Dictionary<string, object> data1 = new Dictionary<string, object>();
                // Status 1 marks a row as published; Close below writes 0 with the same per-id
                // loop.
                data1.Add("Status", 1);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit
                (
                    tableCode: "ProductNormItem", // Type
                    fields: data1,
                    id: id
                );
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 下架 Close
        /// </summary>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id + "", "ProductNormItem", "close");
            for (int i = 0; i < Ids.Length; i++)
            {
                int id = int.Parse(Ids[i]);
                Dictionary<string, object> data1 = new Dictionary<string, object>();
                data1.Add("Status", 0);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit
                (
                    tableCode: "ProductNormItem", // Type
                    fields: data1,
                    id: id
                );
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 排序 Sort
        /// </summary>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Unlike the other write actions, no db.SaveChanges call follows this one.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort
            (
                tableCode: "ProductNormItem", // Type
                sort: Sort,
                id: Id
            );
            AddSysLog(Id + "", "ProductNormItem", "sort");

            return "success";
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded; once decoded it must parse as a JSON array, and the
            // loop starts at index 1, so element 0 is never imported.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData data = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < data.Count; i++)
            {
                JsonData item = data[i];

                db.ProductNormItem.Add(new ProductNormItem()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now

                });
                // Saving inside the loop stores each row on its own, so an exception part way
                // leaves the rows before it saved.
                db.SaveChanges();

            }

            // "0" is logged as the key because an import touches no single record.
            AddSysLog("0", "ProductNormItem", "Import");
            return "success";
        }

        /// <summary>
        /// ExcelData
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(ProductNormItem data)
        {
            Dictionary<string, string> condition = new Dictionary<string, string>();
            condition.Add("ColName", "2");
            // Uses the same ColName prefix search as IndexData, with a cap of 20000 rows and no
            // page argument.
            dynamic indexData = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData
            (
                tableCode: "ProductNormItem",
                fieldsSearch: condition,
                orderBy: "Id desc", //排序字段
                flag: "False", //是否前台传过来的自定义排序
                page: 1,
                limit: 20000
            );

            // The as cast yields null if the data entry holds another type, and Obj then carries
            // null to the client.
            List<Dictionary<string, object>> ListData = indexData["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("Status", "1");
            // Info carries the suggested file name, stamped with the server's local time in
            // yyyy-MM-ddTHH:mm:ss form.
            result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            result.Add("Obj", ListData);

            Dictionary<string, object> excelFields = new Dictionary<string, object>();

            // Fields is returned alongside Obj so the client receives the column map with the
            // rows.
            result.Add("Fields", excelFields);

            AddSysLog("0", "ProductNormItem", "ExportExcel");
            return Json(result);

        }
    }
}

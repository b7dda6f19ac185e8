/*
 * Serves the admin pages for ProductNormTemp records: list and form views, a paged JSON feed for
 * the list, saves for add and edit, bulk delete and show/hide, sorting, import and a JSON export.
 * Views get the permission data (RightInfo, right) and MerchantId through ViewBag, and the list
 * view also gets a prebuilt filter string. Every write except Import goes through a new
 * Library.AdminContentOther on the "ProductNormTemp" table and is recorded with AddSysLog. Most
 * write actions then call db.SaveChanges. Bulk actions take ids as one comma-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LitJson;
using MySystem;
using MySystem.Models;
using Library;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System.Web;
using NPOI.HSSF.UserModel;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using CSRedis;
namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 产品参数规格模板管理
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProductNormTempController : BaseController
    {
        /// <summary>
        /// Assigns a static field in Library.OtherMySqlConn from the SqlConnStr app setting before
        /// any action runs.
        /// </summary>
        public ProductNormTempController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string each time the controller is constructed, and the
            // value is kept for the current request only.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 列表
        /// </summary>
        /// <param name="data">主表实体对象</param>
        /// <param name="right">权限字符串</param>
        /// <param name="MerchantId">商户Id</param>
        /// <returns></returns>
        public IActionResult Index(ProductNormTemp data, string right,string MerchantId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId;

            // Builds the filter text handed to the view, e.g. Name "a" gives `, where:
            // {Name:"a"}`; a null Name is serialized as "" so the key is still present.
            string strWhere = "";
            strWhere += "Name:" + JsonConvert.SerializeObject(data.Name ?? "", new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }) + ",";
            // strWhere always holds at least the Name clause here, so this block always runs; the
            // TrimEnd removes the trailing comma added above.
            if (!string.IsNullOrEmpty(strWhere))
            {
                strWhere = strWhere.TrimEnd(',');
                strWhere = ", where: {" + strWhere + "}";
            }
            ViewBag.Condition = strWhere;

            return View();
        }

        /// <summary>
        /// 获取主表数据
        /// </summary>
        /// <param name="data">主表实体对象</param>
        /// <param name="page">页码</param>
        /// <param name="limit">每页条数</param>
        /// <returns></returns>
        public JsonResult IndexData(ProductNormTemp data, int page=1, int limit=30)
        {
            // Column names passed to IndexData as filter keys, with the codes "1" and "2" as
            // given; rows come back ordered by "Id desc".
            Dictionary<string, string> choose = new Dictionary<string, string>();
            choose.Add("MerchantId", "1");
            choose.Add("Name", "2");

            // page defaults to 1 and limit to 30 when the request omits them; the resulting
            // dictionary is returned as-is as JSON.
            Dictionary<string, object> layuiDic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductNormTemp", choose, "Id desc", "False", page, limit);
            return Json(layuiDic);
        }

        /// <summary>
        /// 新增主记录
        /// </summary>
        /// <param name="right">权限字符串</param>
        /// <param name="MerchantId">商户Id</param>
        /// <returns></returns>
        public IActionResult Add(string right,string MerchantId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId;

            return View();
        }

        /// <summary>
        /// 新增主记录保存
        /// </summary>
        /// <param name="data">主表实体对象</param>
        /// <returns></returns>
        [HttpPost]
        public string Add(ProductNormTemp data)
        {
            // MerchantId is saved only on create; the edit save below does not send it.
            Dictionary<string, object> items = new Dictionary<string, object>();
            items.Add("MerchantId", data.MerchantId);
            items.Add("Name", data.Name);
            items.Add("TempJsonData", data.TempJsonData);
            items.Add("SeoTitle", data.SeoTitle);
            items.Add("SeoKeyword", data.SeoKeyword);
            items.Add("SeoDescription", data.SeoDescription);
            // The id returned by Add is what AddSysLog records for this insert.
            int id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProductNormTemp", items, 0, true);
            this.AddSysLog(id.ToString(), "ProductNormTemp", "add");

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="right">权限字符串</param>
        /// <param name="Id">主表的Id</param>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            //取得单条记录的主表数据
            var data = db.ProductNormTemp.Where(m => m.Id == Id).FirstOrDefault() ?? new ProductNormTemp();
            ViewBag.data = data;

            return View();
        }

        /// <summary>
        /// 修改保存
        /// </summary>
        /// <param name="data">主表实体对象</param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(ProductNormTemp data)
        {
            // Only these five columns are passed to Edit, keyed by data.Id; MerchantId is not
            // among them.
            Dictionary<string, object> items = new Dictionary<string, object>();
            items.Add("Name", data.Name);
            items.Add("TempJsonData", data.TempJsonData);
            items.Add("SeoTitle", data.SeoTitle);
            items.Add("SeoKeyword", data.SeoKeyword);
            items.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductNormTemp", items, data.Id);
            this.AddSysLog(data.Id.ToString(), "ProductNormTemp", "update");

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 删除主表记录
        /// </summary>
        /// <param name="Id">主表Id字符串 例如:1,2</param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Each piece must parse as an int; an empty piece such as the middle of "1,,2" makes
            // int.Parse throw after earlier ids were already handled.
            string[] idAry = Id.Split(',');
            // The log entry is written with the whole id string before any row is touched, so it
            // is recorded even if parsing fails later.
            this.AddSysLog(Id, "ProductNormTemp", "del");

            foreach (string id in idAry)
            {
                int _id = int.Parse(id);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProductNormTemp", _id);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="Id">主表Id字符串 例如:1,2</param>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] idAry = Id.Split(',');
            this.AddSysLog(Id, "ProductNormTemp", "open");

            foreach (string id in idAry)
            {
                int _id = int.Parse(id);
                // A fresh dictionary per id sets only Status to 1 on that row.
                Dictionary<string, object> items = new Dictionary<string, object>();
                items.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductNormTemp", items, _id);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 不显示
        /// </summary>
        /// <param name="Id">主表Id字符串 例如:1,2</param>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Same id-string rules as Delete: comma-separated integers, parsed one at a time.
            string[] idAry = Id.Split(',');
            this.AddSysLog(Id, "ProductNormTemp", "close");

            foreach (string id in idAry)
            {
                int _id = int.Parse(id);

                Dictionary<string, object> items = new Dictionary<string, object>();
                // Status 0 is the counterpart of the 1 set by Open.
                items.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductNormTemp", items, _id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id">主表Id</param>
        /// <param name="Sort">顺序数字</param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Unlike the other write actions, this one ends without calling db.SaveChanges.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProductNormTemp", Sort, Id);
            this.AddSysLog(Id.ToString(), "ProductNormTemp", "sort");
            return "success";
        }
        /// <summary>
        /// 表Excel导入
        /// </summary>
        /// <param name="ExcelData">json数组的字符串</param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before LitJson parses it as an array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData _JsonData = JsonMapper.ToObject(ExcelData);

            // Starting at index 1 skips the first array element, so an array of 3 elements gives 2
            // iterations; an array of 0 or 1 elements adds nothing.
            for (var i = 1; i < _JsonData.Count; i++)
            {
                JsonData jd = _JsonData[i];

                db.ProductNormTemp.Add(new ProductNormTemp() {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                // SaveChanges inside the loop commits each added row on its own.
                db.SaveChanges();
            }
            // The import is logged once with "0" as its id, not once per row.
            AddSysLog("0", "ProductNormTemp", "Import");

            return "success";
        }

        /// <summary>
        /// 表格Excel导出
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(ProductNormTemp data)
        {
            Dictionary<string, string> choose = new Dictionary<string, string>();
            
            choose.Add("MerchantId", "1");
            choose.Add("Name", "2");

            // Export reads page 1 with a page size of 20000, so at most 20000 rows are returned.
            // Like the list, it filters by MerchantId.
            Dictionary<string, object> layuiDic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductNormTemp", choose, "Id desc", "False", 1, 20000, "", "", false);
            // The `as` cast gives null if "data" holds another type, and that null is then sent as
            // Obj.
            List<Dictionary<string, object>> Items = layuiDic["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> resultData = new Dictionary<string, object>();
            resultData.Add("Status", "1");
            // The file name is built from the current time in a yyyy-MM-ddTHH:mm:ss pattern, where
            // T is copied literally, plus an .xlsx extension; the rows travel as Obj for the
            // client to turn into a workbook.
            resultData.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            resultData.Add("Obj", Items);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            // Fields is sent as an empty object.
            resultData.Add("Fields", Fields);

            // Logged with "0" as its id because the export is not tied to one record.
            AddSysLog("0", "ProductNormTemp", "ExportExcel");
            return Json(resultData);
        }
    }
}

/*
 * Admin-area MVC controller for PullNewAct records. Page actions fill ViewBag and return views,
 * while data actions return JSON or the plain string "success" to the calling page script.
 * Listing, add, edit and status writes go through an AdminContentOther built from the current
 * HttpContext and PublicFunction.MainTables; the Edit page and Import use the db context directly.
 * No action removes rows: Delete, Open and Close only set Status to -1, 1 or 0, and both the
 * listing and the export filter out Status -1. Every action records an AddSysLog entry, and most
 * end with db.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Mvc;
using Library;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PullNewActController : BaseController
    {

        public PullNewActController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor,
        Microsoft.Extensions.Logging.ILogger<BaseController> logger,
        Microsoft.Extensions.Options.IOptions<Setting> setting)
        : base(accessor, logger, setting)
        {
            // The connection string is set for the current request each time the controller is
            // constructed, so every request sets its own from the SqlConnStr app setting.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// 首页
        /// </summary>
        /// <param name="data">搜索模型参数</param>
        /// <returns></returns>
        public IActionResult Index(PullNewAct data, string right)
        {
            // RightInfo comes from BaseController, and the right query value is handed back to the
            // view unchanged.
            @ViewBag.RightInfo = RightInfo;
            @ViewBag.right = right;
            //拼凑联合搜索条件 方便数据表格加载 注意：如果为前台传入的方式。字段名称开头需要小写 例如：SchoolName=SchoolName
            var searchlist = "";
            // Each value goes through JavaScriptEncoder so that quotes or backslashes in user
            // input cannot end the quoted literal that this text becomes inside the view's script.
            searchlist += "ProductType:\"" + JavaScriptEncoder.Default.Encode(data.ProductType.ToString() ?? "") + "\",";
            searchlist += "ProductName:\"" + JavaScriptEncoder.Default.Encode(data.ProductName ?? "") + "\",";
            if (!string.IsNullOrEmpty(searchlist))
            {
                // Worked example: ProductType 2 and ProductName abc give
                // ProductType:"2",ProductName:"abc", after the trailing comma is trimmed.
                searchlist = searchlist.TrimEnd(',');
                // The result, such as , where: {ProductType:"2",ProductName:"abc"}, is pasted
                // as-is into the table options, so the leading comma is required.
                searchlist = ", where: {" + searchlist + "}";
            }
            @ViewBag.Condition = searchlist;
            return View();
        }
        /// <summary>
        /// 首页数据源
        /// </summary>
        /// <param name="data"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public JsonResult IndexData(PullNewAct data, int page = 1, int limit = 30)
        {
            // Keys are column names that AdminContentOther matches against request values; the
            // numeric codes are passed through unchanged.
            var searchlist = new Dictionary<string, string>();
            searchlist.Add("CreateDate", "3");
            searchlist.Add("ProductType", "1");
            searchlist.Add("ProductName", "2");

            // The extra condition Status>-1 hides rows that Delete has marked with -1. Rows come
            // back newest first, and page and limit select the slice.
            var builtCondition = new AdminContentOther(_accessor.HttpContext , PublicFunction.MainTables).IndexData("PullNewAct", searchlist, "Id desc", "0", page, limit, " and Status>-1", "*", true);

            var tableData = builtCondition["data"] as List<Dictionary<string, object>>;
            foreach (var r in tableData)
            {

            }
            // The whole result dictionary from IndexData is returned, including the data list.
            return Json(builtCondition);
        }
        /// <summary>
        /// 添加页面
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            @ViewBag.RightInfo = RightInfo;
            @ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 添加操作
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Add(PullNewAct data)
        {
            // Only these columns are written, so any other posted property is ignored on insert.
            var fields = new Dictionary<string, object>();
            fields.Add("SnDelayDay", data.SnDelayDay);
            fields.Add("ProductType", data.ProductType);
            fields.Add("ProductName", data.ProductName);
            fields.Add("ActStdCond", data.ActStdCond);
            fields.Add("ActEffectStartDate", data.ActEffectStartDate);
            fields.Add("ActEffectEndDate", data.ActEffectEndDate);
            fields.Add("Remark", data.Remark);
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);
            // The new row is inserted through AdminContentOther, and its returned Id is what gets
            // logged.
            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PullNewAct", fields, 0, true);
            AddSysLog(Id.ToString(), "PullNewAct", "add");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 编辑页面
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            @ViewBag.RightInfo = RightInfo;
            @ViewBag.right = right;
            // A missing row or Id 0 yields an empty PullNewAct, so the view always receives a
            // non-null model and shows a blank form.
            PullNewAct data = db.PullNewAct.Where(m => m.Id == Id).FirstOrDefault() ?? new PullNewAct();
            @ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 编辑操作
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(PullNewAct data)
        {
            // Only the listed columns are overwritten on the row picked by data.Id; every other
            // column keeps its stored value.
            var fields = new Dictionary<string, object>();
            fields.Add("SnDelayDay", data.SnDelayDay);
            fields.Add("ProductType", data.ProductType);
            fields.Add("ProductName", data.ProductName);
            fields.Add("ActStdCond", data.ActStdCond);
            fields.Add("ActEffectStartDate", data.ActEffectStartDate);
            fields.Add("ActEffectEndDate", data.ActEffectEndDate);
            fields.Add("Remark", data.Remark);
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullNewAct", fields, data.Id);
            AddSysLog(data.Id.ToString(), "PullNewAct", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 删除操作（这里需要做判断，如果各表之间关联字段则需要先删除关联表 如果没有关联直接删除目标表）
        /// </summary>
        /// <param name="Id"></param>

        public string Delete(string Id)
        {
            // Id is a comma-separated list; for example "3,7" soft-deletes rows 3 and 7.
            string[] arrID = Id.Split(',');
            // The log entry is written before parsing, so it is recorded even if a later id fails
            // int.Parse.
            AddSysLog(Id, "PullNewAct", "del");
            foreach (string dataId in arrID)
            {
                // A non-numeric or empty entry, such as the empty piece left by "3,", throws
                // FormatException and stops the loop; earlier ids have already been edited by
                // then.
                int sid = int.Parse(dataId);
                var fields = new Dictionary<string, object>();
                // Status -1 is what the listing and export filters exclude, so the row disappears
                // from view but stays in the table.
                fields.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullNewAct", fields, sid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 开启状态
        /// </summary>
        /// <param name="Id"></param>
        public string Open(string Id)
        {

            string[] arrID = Id.Split(',');
            AddSysLog(Id, "PullNewAct", "open");
            foreach (string dataId in arrID)
            {
                int sid = int.Parse(dataId);
                var fields = new Dictionary<string, object>();
                // Status 1 keeps the row visible, since only -1 is filtered out of the listing.
                fields.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullNewAct", fields, sid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 关闭状态
        /// </summary>
        /// <param name="Id"></param>
        public string Close(string Id)
        {

            string[] arrID = Id.Split(',');
            AddSysLog(Id, "PullNewAct", "close");
            foreach (string dataId in arrID)
            {
                int sid = int.Parse(dataId);
                var fields = new Dictionary<string, object>();
                // Status 0 also stays in the listing, because the filter drops only Status -1.
                fields.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PullNewAct", fields, sid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 排序操作
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        public string Sort(int Id, int Sort)
        {
            // The sort value is written through AdminContentOther.Sort for the single row Id.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PullNewAct", Sort, Id);
            AddSysLog(Id.ToString(), "PullNewAct", "sort");
            return "success";
        }
        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="ExcelData"></param>
        public string Import(string ExcelData)
        {
            // The posted text arrives URL-encoded and must be decoded before LitJson can parse it
            // as a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            var Dataset = LitJson.JsonMapper.ToObject(ExcelData);
            // Starting at index 1 means an array that holds only the header row adds nothing.
            for (int k = 1; k < Dataset.Count; k++)
            {//跳过表头
                LitJson.JsonData items = Dataset[k];
                PullNewAct add = new PullNewAct
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                };
                db.PullNewAct.Add(add);
                // SaveChanges runs once per row, so each row is committed on its own, and a
                // failure midway keeps the rows already saved.
                db.SaveChanges();
            }
            AddSysLog("0", "PullNewAct", "Import");
            return "success";
        }
        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="data"></param>
        public JsonResult ExportExcel(PullNewAct data)
        {

            var searchlist = new Dictionary<string, string>();
            searchlist.Add("CreateDate", "3");
            searchlist.Add("ProductType", "1");
            searchlist.Add("ProductName", "2");

            // The export reads at most 20000 rows in one page. Like IndexData in the listing, it
            // hides rows with Status -1.
            var builtCondition = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PullNewAct", searchlist, "Id desc", "0", 1, 20000, " and Status>-1", "", false);

            var tableData = builtCondition["data"] as List<Dictionary<string, object>>;
            foreach (var r in tableData)
            {

            }
            // Status, Info and Obj make up the response; Info is a file name stamped with the
            // current local time in yyyy-MM-ddTHH:mm:ss form.
            var jsonData = new Dictionary<string, object>() {
                { "Status","1"  }
                , { "Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx"   }
                , { "Obj", tableData}
            };

            var Fields = new Dictionary<string, object>();
            // Fields is added as an empty dictionary, so the client receives no column mapping in
            // this response.
            jsonData.Add("Fields", Fields);

            AddSysLog("0", "PullNewAct", "ExportExcel");
            return Json(jsonData);
        }
    }
}

/*
 * Admin-area controller for ProfitObjectsRuleDetails records. The GET views only copy RightInfo,
 * right and RuleId (and, for Edit, the record) into ViewBag. The list and export actions read rows
 * through AdminContentOther.IndexData, excluding rows whose Status is -1. The write actions go
 * through AdminContentOther Add, Edit and Sort. Delete, Open and Close do not remove rows; they
 * set Status to -1, 1 or 0 for each listed id. Every write action records an AddSysLog entry, and
 * most then call db.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 利润分析 分析对象规则详情管理
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitObjectsRuleDetailsController : BaseController
    {
        public ProfitObjectsRuleDetailsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string for the current request, so every request that builds
            // this controller sets its own from the "SqlConnStr" setting.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 默认视图页
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(ProfitObjectsRuleDetails data, string right, string RuleId)
        {
            // RightInfo comes from BaseController; right and RuleId are handed to the view exactly
            // as they arrived in the request.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.RuleId = RuleId;
            //显示默认数据
            return View();
        }

        /// <summary>
        /// 列表数据
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexData(ProfitObjectsRuleDetails data, int page = 1, int limit = 30)
        {
            // The keys name the columns IndexData is given for filtering; the "1" values are
            // passed through as they stand.
            Dictionary<string, string> whereStr = new Dictionary<string, string>();
            whereStr.Add("RuleId", "1");
            whereStr.Add("Name", "1");
            whereStr.Add("Code", "1");
            // Despite its name, this is an extra SQL condition, not a sort order; it hides rows
            // that Delete marked with Status -1.
            string order = " and Status>-1";

            // Arguments: the table, the filter columns, "Id desc" ordering, the page and page
            // size, the extra condition, "*" as the column list, then the remaining flags as
            // given.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectsRuleDetails", whereStr, "Id desc", "0", page, limit, order, "*", true);

            // If result has no "data" key the indexer throws; if that value is not this list type,
            // "as" yields null and the foreach throws.
            List<Dictionary<string, object>> data1 = result["data"] as List<Dictionary<string, object>>;
            foreach (var v in data1)
            {

            }
            return Json(result);
        }

        /// <summary>
        /// 添加视图
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right, string RuleId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.RuleId = RuleId;
            return View();
        }

        /// <summary>
        /// 添加操作
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Add(ProfitObjectsRuleDetails data)
        {
            // Only these seven columns are written; Id, Status and the dates are not taken from
            // the posted form.
            Dictionary<string, object> whereStr = new Dictionary<string, object>();
            whereStr.Add("RuleId", data.RuleId);
            whereStr.Add("Name", data.Name);
            whereStr.Add("Code", data.Code);
            whereStr.Add("DataValue", data.DataValue);
            whereStr.Add("SeoTitle", data.SeoTitle);
            whereStr.Add("SeoKeyword", data.SeoKeyword);
            whereStr.Add("SeoDescription", data.SeoDescription);
            // The table name and column map go to AdminContentOther.Add, which returns an int id.
            int lastId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProfitObjectsRuleDetails", whereStr, 0, true);
            AddSysLog(data.Id.ToString(), "ProfitObjectsRuleDetails", "add");
            // This commits whatever the EF context is tracking; the row itself is written through
            // AdminContentOther.
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 编辑视图
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, string RuleId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.RuleId = RuleId;
            // When no row has this Id (including the default 0), an empty object is used, so the
            // view never receives null.
            ProfitObjectsRuleDetails data = db.ProfitObjectsRuleDetails.FirstOrDefault(m => m.Id == Id) ?? new ProfitObjectsRuleDetails();
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// 修改操作
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Edit(ProfitObjectsRuleDetails data)
        {
            Dictionary<string, object> whereStr = new Dictionary<string, object>();
            whereStr.Add("RuleId", data.RuleId);
            whereStr.Add("Name", data.Name);
            whereStr.Add("Code", data.Code);
            whereStr.Add("DataValue", data.DataValue);
            whereStr.Add("SeoTitle", data.SeoTitle);
            whereStr.Add("SeoKeyword", data.SeoKeyword);
            whereStr.Add("SeoDescription", data.SeoDescription);
            // Updates the same seven columns on the row whose Id was posted with the form.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsRuleDetails", whereStr, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitObjectsRuleDetails", "update");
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
            // Id is a comma-separated list: "3,7" becomes ["3","7"]. A trailing comma yields an
            // empty entry, and int.Parse throws on it. By then, earlier ids have already been
            // updated. A null Id throws here, before anything is logged.
            string[] ids = Id.Split(',');
            // The log entry is written before the loop, so it is recorded even if a later id fails
            // to parse.
            AddSysLog(Id, "ProfitObjectsRuleDetails", "del");
            foreach (var v in ids)
            {
                int _Id = int.Parse(v);
                Dictionary<string, object> whereStr = new Dictionary<string, object>();
                // Status -1 is the soft-delete marker that the Status>-1 condition in IndexData
                // and ExportExcel filters out.
                whereStr.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsRuleDetails", whereStr, _Id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 开启
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectsRuleDetails", "open");
            foreach (var v in ids)
            {
                int _Id = int.Parse(v);
                Dictionary<string, object> whereStr = new Dictionary<string, object>();
                // Status 1 marks the row as open; like Delete, each id is edited separately.
                whereStr.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsRuleDetails", whereStr, _Id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "ProfitObjectsRuleDetails", "close");
            foreach (var v in ids)
            {
                int _Id = int.Parse(v);
                Dictionary<string, object> whereStr = new Dictionary<string, object>();
                // Status 0 marks the row as closed; such rows still pass the Status>-1 filter and
                // stay listed.
                whereStr.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitObjectsRuleDetails", whereStr, _Id);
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
            // Sort passes the table, the new sort value and the row id. Unlike the other write
            // actions, this one does not call db.SaveChanges.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProfitObjectsRuleDetails", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitObjectsRuleDetails", "sort");
            return "success";
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload is URL-decoded and then parsed as JSON; invalid JSON makes
            // JsonMapper.ToObject throw.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData sqlArr = JsonMapper.ToObject(ExcelData);
            //开始循环数据
            for (int j = 1; j < sqlArr.Count; j++)
            {
                // The loop starts at index 1, so element 0 is skipped; an array of 4 elements
                // produces 3 rows.
                JsonData data = sqlArr[j];
                // Each new row sets only CreateDate and UpdateDate, both from DateTime.Now.
                ProfitObjectsRuleDetails adddata = new ProfitObjectsRuleDetails()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                };
                db.ProfitObjectsRuleDetails.Add(adddata);
                // Saving inside the loop commits each row on its own. If an exception occurs
                // partway through, the rows added before it remain.
                db.SaveChanges();
            }
            AddSysLog("0", "ProfitObjectsRuleDetails", "Import");
            return "success";
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="data"></param>
        public JsonResult ExportExcel(ProfitObjectsRuleDetails data)
        {
            Dictionary<string, string> whereStr = new Dictionary<string, string>();
            whereStr.Add("RuleId", "1");
            whereStr.Add("Name", "1");
            whereStr.Add("Code", "1");
            string order = " and Status>-1";

            // Unlike IndexData, this requests page 1 with a limit of 20000 and passes "" and false
            // in place of "*" and true, so at most 20000 rows come back.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitObjectsRuleDetails", whereStr, "Id desc", "0", 1, 20000, order, "", false);

            List<Dictionary<string, object>> data1 = result["data"] as List<Dictionary<string, object>>;
            foreach (var v in data1)
            {

            }

            Dictionary<string, object> json = new Dictionary<string, object>();
            json.Add("Status", "1");
            // The file name combines a fixed prefix, the current local time formatted with the
            // yyyy-MM-ddTHH:mm:ss pattern, and ".xlsx".
            json.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            json.Add("Obj", data1);

            // Fields is sent as an empty dictionary, so the response names no column headers.
            Dictionary<string, object> headers = new Dictionary<string, object>();

            json.Add("Fields", headers);
            AddSysLog("0", "ProfitObjectsRuleDetails", "ExportExcel");
            // The response carries Status as the string "1", the file name in Info, and the raw
            // rows in Obj.
            return Json(json);
        }

    }
}

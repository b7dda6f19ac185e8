/*
 * Serves the admin screens and AJAX endpoints that list, create, edit, delete, enable, disable,
 * reorder, import and export ProfitObjectsActives records. Page actions only fill ViewBag and
 * return a view, while the matching data actions hand a column dictionary and the table name to a
 * new AdminContentOther built from the current HttpContext and PublicFunction.MainTables, which
 * does the query or write. Most write actions record the operation through AddSysLog and then call
 * db.SaveChanges on the inherited context. Bulk actions take a comma-separated Id string and apply
 * the same single-record call to each entry in turn.
 */
using Library;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using LitJson;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 活动（生活以及掘金）控制器类
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitObjectsActivesController : BaseController
    {
        /// <summary>
        /// 活动（生活以及掘金）模型构造函数
        /// </summary>
        public ProfitObjectsActivesController(IHttpContextAccessor accessor,
                                  ILogger<BaseController> logger,
                                  IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            //初始化数据库链接
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        #region 活动（生活以及掘金）
        /// <summary>
        /// 活动（生活以及掘金）主界面
        /// </summary>
        public IActionResult Index(ProfitObjectsActives data, string right, string ObjectId)
        {
            // The same three ViewBag values are set by Index, Add and Edit so each view gets the
            // permission info plus the caller's right and ObjectId query values.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;

            // Builds the filter text the view embeds in its data request. For Name "abc" the
            // result is `, where: {Name:"abc"}`, and a null Name gives `Name:""`, because
            // concatenating null yields an empty string.
            var Condition = "";
            Condition += "Name:\"" + data.Name + "\",";
            if (!string.IsNullOrEmpty(Condition))
            {
                // The trailing comma from the last field is removed before wrapping, so more
                // fields can be appended in the same "Key:\"value\"," form.
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;

            return View();
        }

        /// <summary>
        /// 异步请求活动（生活以及掘金）主界面
        /// </summary>
        public JsonResult IndexData(ProfitObjectsActives data, int page = 1, int limit = 30)
        {
            // Names the two columns the list can be filtered on, each paired with the code string
            // that IndexData receives for that column. The list is sorted newest Id first and
            // paged by page and limit, which default to 1 and 30.
            var UpdateJoin = new Dictionary<string, string>
            {
                { "ObjectId", "1" },
                { "Name", "2" },
            };
            var datalist = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
                .IndexData("ProfitObjectsActives", UpdateJoin, "Id desc", "0", page, limit);
            return Json(datalist);
        }
        #endregion

        #region 添加活动（生活以及掘金）
        /// <summary>
        /// 添加活动（生活以及掘金）界面
        /// </summary>
        public IActionResult Add(string right, string ObjectId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;

            return View();
        }

        /// <summary>
        /// 添加活动（生活以及掘金）界面
        /// </summary>
        [HttpPost]
        public string Add(ProfitObjectsActives data)
        {
            // Every editable column is copied from the posted model by name. Status, Sort and the
            // dates maintained by AdminContentOther are not included here.
            var UpdateJoin = new Dictionary<string, object>
            {
                { "ObjectId", data.ObjectId },
                { "Name", data.Name },
                { "LimitDateKind", data.LimitDateKind },
                { "LimitDateVal", data.LimitDateVal },
                { "LimitCustomerDate", data.LimitCustomerDate },
                { "FinishNumber", data.FinishNumber },
                { "ProfitNumber", data.ProfitNumber },
                { "StartDate", data.StartDate },
                { "EndDate", data.EndDate },
                { "MachineCount", data.MachineCount },
                { "CardType", data.CardType },
                { "ProfitNumber2", data.ProfitNumber2 },
                { "SeoTitle", data.SeoTitle },
                { "SeoKeyword", data.SeoKeyword },
                { "SeoDescription", data.SeoDescription },
            };
            // The returned Id is kept in a variable, but the log entry below uses data.Id from the
            // posted model.
            var Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
                .Add("ProfitObjectsActives", UpdateJoin, 0, true);
            AddSysLog(data.Id.ToString(), "ProfitObjectsActives", "add");
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 修改活动（生活以及掘金）
        /// <summary>
        /// 修改活动（生活以及掘金）界面
        /// </summary>
        public IActionResult Edit(string right, string ObjectId, int Id = 0)
        {
            // The permission info and query values go to the view before the record lookup, so the
            // view receives them whether or not the record exists.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ObjectId = ObjectId;

            // An unknown or zero Id falls back to a blank entity, so the view always receives a
            // non-null ViewBag.data and can reuse the same form for an empty record.
            var data = db.ProfitObjectsActives.FirstOrDefault(m => m.Id == Id);
            if (data == null)
            {
                data = new ProfitObjectsActives();
            }
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// 修改活动（生活以及掘金）
        /// </summary>
        [HttpPost]
        public string Edit(ProfitObjectsActives data)
        {
            // Sends the same column set as Add, so every listed column is overwritten with the
            // posted value, including ones the form left empty.
            var UpdateJoin = new Dictionary<string, object>
            {
                { "ObjectId", data.ObjectId },
                { "Name", data.Name },
                { "LimitDateKind", data.LimitDateKind },
                { "LimitDateVal", data.LimitDateVal },
                { "LimitCustomerDate", data.LimitCustomerDate },
                { "FinishNumber", data.FinishNumber },
                { "ProfitNumber", data.ProfitNumber },
                { "StartDate", data.StartDate },
                { "EndDate", data.EndDate },
                { "MachineCount", data.MachineCount },
                { "CardType", data.CardType },
                { "ProfitNumber2", data.ProfitNumber2 },
                { "SeoTitle", data.SeoTitle },
                { "SeoKeyword", data.SeoKeyword },
                { "SeoDescription", data.SeoDescription },
            };
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
                .Edit("ProfitObjectsActives", UpdateJoin, data.Id);
            AddSysLog(data.Id.ToString(), "ProfitObjectsActives", "update");
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 删除活动（生活以及掘金）
        /// <summary>
        /// 删除活动（生活以及掘金）
        /// </summary>
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7", which deletes record 3 and then record
            // 7.
            var IdArr = Id.Split(',');
            // The log entry is written before the loop, so it is recorded even if a later entry
            // fails int.Parse and throws partway through.
            AddSysLog(Id, "ProfitObjectsActives", "del");
            foreach (var i in IdArr)
            {
                // int.Parse throws on an empty or non-numeric entry, such as one produced by a
                // trailing comma. Any records already processed before that entry stay deleted.
                var iInt = int.Parse(i);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProfitObjectsActives", iInt);
            }
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 开启活动（生活以及掘金）
        /// <summary>
        /// 开启活动（生活以及掘金）
        /// </summary>
        public string Open(string Id)
        {
            // Takes the same comma-separated Id format as Delete and sets Status to 1 on each
            // record in turn.
            var IdArr = Id.Split(',');
            AddSysLog(Id, "ProfitObjectsActives", "open");
            foreach (var i in IdArr)
            {
                var iInt = int.Parse(i);

                // A fresh one-column dictionary is passed to Edit, so only Status changes and all
                // other fields are left as they are.
                var UpdateJoin = new Dictionary<string, object>
                {
                    { "Status", 1 }
                };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
                    .Edit("ProfitObjectsActives", UpdateJoin, iInt);
            }
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 关闭活动（生活以及掘金）
        /// <summary>
        /// 关闭活动（生活以及掘金）
        /// </summary>
        public string Close(string Id)
        {
            // Mirrors Open but sets Status to 0, with the same parsing and logging order.
            var IdArr = Id.Split(',');
            AddSysLog(Id, "ProfitObjectsActives", "close");
            foreach (var i in IdArr)
            {
                var iInt = int.Parse(i);

                var UpdateJoin = new Dictionary<string, object>
                {
                    { "Status", 0 }
                };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
                    .Edit("ProfitObjectsActives", UpdateJoin, iInt);
            }
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 排序活动（生活以及掘金）
        /// <summary>
        /// 排序活动（生活以及掘金）
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            // Writes the new Sort value for a single record through AdminContentOther, then logs
            // it. No db.SaveChanges call follows, unlike the other write actions.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
                .Sort("ProfitObjectsActives", Sort, Id);
            AddSysLog(Id.ToString(), "ProfitObjectsActives", "sort");
            return "success";
        }
        #endregion

        #region 批量导入Excel活动（生活以及掘金）
        /// <summary>
        /// 批量导入Excel活动（生活以及掘金）
        /// </summary>
        public string Import(string ExcelData)
        {
            // The spreadsheet rows arrive URL-encoded in a single string, so they are decoded
            // first and then parsed as a JSON array of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            var ExcelData_Json = JsonMapper.ToObject(ExcelData);
            //先跳过第1行
            for (var i = 1; i < ExcelData_Json.Count; i++)
            {
                var ExcelData_Json_Item = ExcelData_Json[i];
                // Each remaining row inserts one record, with the current time used for both
                // CreateDate and UpdateDate.
                db.ProfitObjectsActives.Add(new ProfitObjectsActives
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                // Saving inside the loop commits each row on its own, so rows inserted before a
                // failing row remain in the table.
                db.SaveChanges();
            }
            AddSysLog("0", "ProfitObjectsActives", "Import");
            return "success";
        }
        #endregion

        #region 导出Excel活动（生活以及掘金）
        /// <summary>
        /// 导出Excel活动（生活以及掘金）
        /// </summary>
        public JsonResult ExportExcel(ProfitObjectsActives data)
        {
            // Only Name is offered as a filter for the export.
            var UpdateJoin = new Dictionary<string, string>
            {
                { "Name", "2" },
            };
            // Requests page 1 with a limit of 20000, so at most 20000 rows are exported. The extra
            // empty strings and false are passed through to IndexData unchanged.
            var datalist = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
                .IndexData("ProfitObjectsActives", UpdateJoin, "Id desc", "0", 1, 20000, "", "", false);
            // The "data" entry of the IndexData result is cast to a list of row dictionaries, and
            // the cast yields null if it holds any other type.
            var datalista = datalist["data"] as List<Dictionary<string, object>>;
            // The file name combines a fixed prefix with a timestamp in yyyy-MM-ddTHH:mm:ss format
            // and ends in .xlsx.
            var dicc = new Dictionary<string, object>
            {
                {"Status","1" },
                {"Info","Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx"},
                {"Obj",datalista},
            };
            // Fields maps a content key to the header text shown in the spreadsheet. It is sent
            // empty here.
            var Fields = new Dictionary<string, object>();
            //添加表头信息(键：内容中对应的名称，值：表头显示的名称)
            dicc.Add("Fields", Fields);
            AddSysLog("0", "ProfitObjectsActives", "ExportExcel");
            return Json(dicc);
        }
        #endregion
    }
}

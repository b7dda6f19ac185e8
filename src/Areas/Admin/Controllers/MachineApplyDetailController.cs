/*
 * Admin-area MVC controller for MachineApplyDetail records, covering the list page and its data,
 * add and edit forms, status changes, sorting, and Excel import and export. Most reads and writes
 * go through Library.AdminContentOther, bound to the table name "MachineApplyDetail". Loading the
 * edit form, Import and the SaveChanges calls use the data context db instead. Each write action
 * logs through AddSysLog and replies with the plain string "success". Soft deletion sets Status to
 * -1, and both the list and the export filter on Status>-1, so such rows drop out of them; Open
 * and Close set Status to 1 and 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using Library;
using MySystem.Models;
using LitJson;
using Microsoft.Extensions.Options;
namespace MySystem.Areas.Admin.Controllers {
    /// <summary>
    /// 机器申请详细
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MachineApplyDetailController : BaseController {
        //初始化
        public MachineApplyDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting) {
            // This assigns a static field, so it runs on every controller construction and the
            // value is shared by every caller of OtherMySqlConn.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        public IActionResult Index(MySystem.Models.MachineApplyDetail data, string right, string ApplyId) {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ApplyId = ApplyId;
            //处理查询条件
            string strWhere = "";
            // ApplyNo is escaped with JavaScriptStringEncode because the result is embedded into a
            // script object literal in the view; the two numeric filters are written as they
            // stand.
            strWhere += "ApplyNo:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.ApplyNo) + "\",";
            strWhere += "ProductType:\"" + data.ProductType.ToString() + "\",";
            strWhere += "DeviceStatus:\"" + data.DeviceStatus.ToString() + "\",";
            // strWhere always holds three entries at this point, so this branch always runs; for
            // ApplyNo "A1", ProductType 2 and DeviceStatus 0 it yields , where:
            // {ApplyNo:"A1",ProductType:"2",DeviceStatus:"0"}.
            if (!String.IsNullOrEmpty(strWhere)) {
                strWhere = strWhere.TrimEnd(',');
                strWhere = ", where: {" + strWhere + "}";
            }
            ViewBag.Condition = strWhere;
            return View();
        }
        /// <summary>
        /// 列表数据
        /// </summary>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public JsonResult IndexData(MySystem.Models.MachineApplyDetail data, int page = 1, int limit = 30) {
            // Maps each searchable column to the code string IndexData expects for it; the same
            // map is repeated in ExportExcel, so a change here should be mirrored there.
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("ApplyId", "1");
            fields.Add("ApplyNo", "2");
            fields.Add("CreateDate", "3");
            fields.Add("ProductType", "1");
            fields.Add("DeviceStatus", "1");
            // Rows come newest first (Id desc), one page of size limit, with soft-deleted rows
            // (Status -1) excluded.
            Dictionary<string, object> jsondata = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineApplyDetail", fields, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            List<Dictionary<string, object>> list = jsondata["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in list) {
                // Replaces each row's numeric UserId with the result of GetUsersInfo; int.Parse
                // throws if a row's UserId is missing or not numeric, failing the whole request.
                item["UserId"] = RelationClass.GetUsersInfo(int.Parse(item["UserId"].ToString()));
            }
            return Json(jsondata);
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right, string ApplyId) {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ApplyId = ApplyId;
            return View();
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Add(MySystem.Models.MachineApplyDetail data) {
            Dictionary<string, object> _d = new Dictionary<string, object>();
            _d.Add("ApplyId", data.ApplyId);
            _d.Add("ProductType", data.ProductType);
            _d.Add("Remark", data.Remark);
            _d.Add("SeoTitle", data.SeoTitle);
            _d.Add("SeoKeyword", data.SeoKeyword);
            _d.Add("SeoDescription", data.SeoDescription);
            // Only ApplyId, ProductType, Remark and the three Seo fields are written; other posted
            // properties are ignored.
            int res = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MachineApplyDetail", _d, 0, true);
            // data.Id is logged as posted; it is not taken from the insert result res.
            AddSysLog(data.Id.ToString(), "MachineApplyDetail", "add");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, string ApplyId, int Id = 0) {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.ApplyId = ApplyId;
            // An unknown Id, including the default 0, yields a fresh empty record, so the view
            // always receives a non-null object.
            MySystem.Models.MachineApplyDetail data = db.MachineApplyDetail.Where(m => m.Id == Id).FirstOrDefault() ?? new MySystem.Models.MachineApplyDetail();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(MySystem.Models.MachineApplyDetail data) {
            Dictionary<string, object> _d = new Dictionary<string, object>();
            _d.Add("ApplyId", data.ApplyId);
            _d.Add("ProductType", data.ProductType);
            _d.Add("Remark", data.Remark);
            _d.Add("SeoTitle", data.SeoTitle);
            _d.Add("SeoKeyword", data.SeoKeyword);
            _d.Add("SeoDescription", data.SeoDescription);
            // Writes the same six columns as Add, keyed by the posted Id.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineApplyDetail", _d, data.Id);
            AddSysLog(data.Id.ToString(), "MachineApplyDetail", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 软删除
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id) {
            // Id is a comma-separated list, for example "3,5" soft-deletes rows 3 and 5 with one
            // Edit call each.
            string[] Ids = Id.Split(',');
            // The log entry is written once for the whole list, before any row is changed.
            AddSysLog(Id, "MachineApplyDetail", "del");
            foreach (string Idi in Ids) {
                // int.Parse throws on an empty or non-numeric piece, such as the trailing part of
                // "3,"; rows handled earlier in the loop stay changed.
                int Idint = int.Parse(Idi);
                Dictionary<string, object> _d = new Dictionary<string, object>();
                _d.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineApplyDetail", _d, Idint);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 开启
        /// </summary>
        /// <returns></returns>
        public string Open(string Id) {
            // Same list handling as Delete, but sets Status to 1, which also brings back a
            // soft-deleted row.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "MachineApplyDetail", "open");
            foreach (string Idi in Ids) {
                int Idint = int.Parse(Idi);
                Dictionary<string, object> _d = new Dictionary<string, object>();
                _d.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineApplyDetail", _d, Idint);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public string Close(string Id) {
            // Same list handling as Delete, but sets Status to 0; closed rows still pass the
            // Status>-1 list filter.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "MachineApplyDetail", "close");
            foreach (string Idi in Ids) {
                int Idint = int.Parse(Idi);
                Dictionary<string, object> _d = new Dictionary<string, object>();
                _d.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineApplyDetail", _d, Idint);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 排序
        /// </summary>
        /// <returns></returns>
        public string Sort(int Id, int Sort) {
            // Arguments go to Sort in the order value then Id; the log entry is written only after
            // that call returns.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MachineApplyDetail", Sort, Id);
            AddSysLog(Id.ToString(), "MachineApplyDetail", "sort");
            return "success";
        }
        /// <summary>
        /// 导入数据
        /// </summary>
        /// <returns></returns>
        public string Import(string ExcelData) {
            // The posted payload is URL-encoded JSON, so it is decoded before parsing into an
            // array of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData ExcelDataObj = JsonMapper.ToObject(ExcelData);
            // Starting at index 1 skips the first element of the array.
            for (int i = 1; i < ExcelDataObj.Count; i++) {
                JsonData Item = ExcelDataObj[i];
                //新增
                db.MachineApplyDetail.Add(new Models.MachineApplyDetail() {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Saving inside the loop commits each row separately, so a failure part-way keeps
                // the rows already saved.
                db.SaveChanges();
            }
            AddSysLog("0", "MachineApplyDetail", "Import");
            return "success";
        }
        /// <summary>
        /// 导出数据
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(MySystem.Models.MachineApplyDetail data) {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("ApplyId", "1");
            fields.Add("ApplyNo", "2");
            fields.Add("CreateDate", "3");
            fields.Add("ProductType", "1");
            fields.Add("DeviceStatus", "1");
            // Like IndexData, the Status>-1 filter leaves soft-deleted rows out.
            // At most 20000 rows are returned, as page 1 of size 20000.
            Dictionary<string, object> jsondata = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineApplyDetail", fields, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            List<Dictionary<string, object>> list = jsondata["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in list) {
                // Same UserId replacement as IndexData, with the same failure if a value does not
                // parse.
                item["UserId"] = RelationClass.GetUsersInfo(int.Parse(item["UserId"] .ToString()));
            }
            Dictionary<string, object> res = new Dictionary<string, object>();
            res.Add("Status", "1");
            // The suggested file name carries the current local time in yyyy-MM-ddTHH:mm:ss form
            // plus the .xlsx extension.
            res.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            res.Add("Obj", list);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            // Fields is sent as an empty object.
            res.Add("Fields", Fields);
            AddSysLog("0", "MachineApplyDetail", "ExportExcel");
            return Json(res);
        }
    }
}

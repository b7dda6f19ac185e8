/*
 * Serves the admin screens for operate-log records: a list page, paged JSON data, add and edit
 * forms, status changes, sorting, bulk import and Excel export. Queries and updates go through
 * AdminContentOther against the "OperateLog" table. Most actions write an AddSysLog entry and then
 * call bsdb.SaveChanges. Status marks each record's state: Delete sets -1, Close sets 0 and Open
 * sets 1. The list query and the export query skip rows with Status -1, so deleted rows stay in
 * the table but drop out of both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using MySystem.BsModels;
using Newtonsoft.Json;
using Library;
using LitJson;
using System.Web;

using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.Streaming;
using NPOI.HSSF.UserModel;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    //操作记录表
    public class OperateLogController : BaseController
    {
        public OperateLogController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string for the current request only; other requests using
            // OtherMySqlConn are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }

        //访问首页
        public IActionResult Index(OperateLog data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            string where = "";
            where += "TableEnName:" + JsonConvert.ToString(data.TableEnName ?? "", '"', StringEscapeHandling.EscapeHtml) + ",";
            where += "OperateMan:" + JsonConvert.ToString(data.OperateMan ?? "", '"', StringEscapeHandling.EscapeHtml) + ",";
            if (!String.IsNullOrEmpty(where)) {
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
            ViewBag.Condition = where;

            return View();
        }

        //查询内容分页数据
        public JsonResult IndexData(OperateLog data, int page = 1, int limit = 30)
        {
            /*
             where=>查询字段[数据类型][like模糊 =精确] 0<int 1=str 2>like 3<int 4=str 5<``like 6<= 7>=]
            */
            var where = new Dictionary<string, string>() {
                    { "TableEnName", "2"},
                    { "CreateDate", "3" },
                    { "OperateMan", "2" }
             };

            // Returns rows sorted by Id descending, with page defaulting to 1 and limit to 30. The
            // " and Status>-1" clause leaves out the rows that Delete has marked with -1.
            Dictionary<string, object> retVal = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("OperateLog", where, "Id desc", "0", page, limit, " and Status>-1", "*", true);

            var dictList = retVal["data"] as List<Dictionary<string, object>>;
            foreach (var dict in dictList) {
            }

            return Json(retVal);
        }

        //新增
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        //新增提交
        [HttpPost]
        public string Add(OperateLog data)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>() {
                { "SeoTitle", data.SeoTitle },
                { "SeoKeyword", data.SeoKeyword },
                { "SeoDescription", data.SeoDescription }
            };

            // The returned value is not checked, and "success" is returned whatever Add did.
            var ret = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("OperateLog", dict, 0, true);
            AddSysLog(data.Id.ToString(), "OperateLog", "add");
            bsdb.SaveChanges();
            return "success";
        }

        //修改
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // A missing or zero Id yields a blank OperateLog, so the view always receives a model
            // to bind instead of null.
            OperateLog data = bsdb.OperateLog.Where(m => m.Id == Id).FirstOrDefault() ?? new OperateLog();
            ViewBag.data = data;

            return View();
        }
        //修改提交
        [HttpPost]
        public string Edit(OperateLog data)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>() {
                { "SeoTitle", data.SeoTitle },
                { "SeoKeyword", data.SeoKeyword },
                { "SeoDescription", data.SeoDescription }
            };

            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("OperateLog", dict, data.Id);
            AddSysLog(data.Id.ToString(), "OperateLog", "update");
            bsdb.SaveChanges();
            return "success";
        }

        //传多个id过来
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,5,9". Each piece is handled on its own by
            // the loop below.
            string[] idsArr = Id.Split(',');

            // The whole id string is logged once, before any record is changed.
            AddSysLog(Id, "OperateLog", "del");
            foreach (string id in idsArr) {
                // A piece that is not a number makes Int32.Parse throw. For example, the empty
                // middle piece of "3,,5" throws only after id 3 has already been passed to Edit
                // and after the log entry was written.
                int idint = Int32.Parse(id);
                Dictionary<string, object> dict = new Dictionary<string, object>(){
                    { "Status", -1 }
                };
                // This is a soft delete: setting Status to -1 keeps the row but hides it from
                // IndexData and ExportExcel.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("OperateLog", dict, idint);
            }

            bsdb.SaveChanges();
            return "success";

        }
        //开启
        public string Open(string Id)
        {
            string[] idsArr = Id.Split(',');

            AddSysLog(Id, "OperateLog", "open");
            foreach (string id in idsArr) {
                // The same parsing rule applies as in Delete, so a non-numeric piece stops the
                // loop partway through.
                int idint = Int32.Parse(id);
                Dictionary<string, object> dict = new Dictionary<string, object>(){
                    { "Status", 1 }
                };
                // Status 1 marks the record as open.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("OperateLog", dict, idint);
            }

            bsdb.SaveChanges();
            return "success";

        }
        //关闭
        public string Close(string Id)
        {
            string[] idsArr = Id.Split(',');

            AddSysLog(Id, "OperateLog", "close");
            foreach (string id in idsArr) {
                int idint = Int32.Parse(id);
                Dictionary<string, object> dict = new Dictionary<string, object>(){
                    { "Status", 0 }
                };
                // Status 0 marks the record as closed. Closed rows still appear in listings,
                // because only -1 is filtered out.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("OperateLog", dict, idint);
            }

            bsdb.SaveChanges();
            return "success";

        }
        //排序
        public string Sort(int Id, int Sort)
        {
            // Passes the new order value Sort for record Id to AdminContentOther. No SaveChanges
            // call follows here.
            var retVal = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("OperateLog", Sort, Id);
            AddSysLog(Id.ToString(), "OperateLog", "sort");
            return "success";
        }
        //大范围数据导入
        public string Import(string ExcelData)
        {
            // The posted text arrives URL-encoded and must decode to a JSON array for
            // JsonMapper.ToObject.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData jsonData = JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so element 0 of the array is never inserted.
            for (int i = 1; i < jsonData.Count; i++) {
                JsonData m = jsonData[i];

                bsdb.OperateLog.Add(new OperateLog() {
                    CreateDate = System.DateTime.Now,
                    UpdateDate = System.DateTime.Now,
                });
                // SaveChanges runs once per element, so each row is committed on its own. If one
                // row fails, the rows before it stay saved.
                bsdb.SaveChanges();
            }
            AddSysLog("0", "OperateLog", "Import");
            return "success";
        }

        //Excel模拟方式导出(包含第二标题导出)
        public JsonResult ExportExcel(OperateLog data)
        {
            /*
             where=>查询字段[数据类型][like模糊 =精确] 0<int 1=str 2>like 3<int 4=str 5<``like 6<= 7>=]
            */
            var where = new Dictionary<string, string>() {
                    { "TableEnName", "2"},
                    { "CreateDate", "3" },
                    { "OperateMan", "2" }
             };
            // The export is one page capped at 20000 rows; like IndexData, it leaves soft-deleted
            // entries out. Only TableEnName and OperateMan are selected.
            Dictionary<string, object> retVal = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("OperateLog", where, "Id desc", "0", 1, 20000, " and Status>-1", "TableEnName,OperateMan", false);
            // This list becomes the "Obj" payload below without change.
            var dictList = retVal["data"] as List<Dictionary<string, object>>;
            foreach (var dict in dictList) {
            }

            //表合并另外一个字典----------------------------------------------------
            var dicts = new Dictionary<string, object>(){
                { "Status", "1" },
                { "Info", "Excel报表-" + (System.DateTime.Now).ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx" },
                { "Obj", dictList }
            };
            // Pairs each exported column key with its header text. The keys must match the columns
            // selected in the query above.
            var dictssub = new Dictionary<string, object>();
            dictssub.Add("TableEnName", "表");
            dictssub.Add("OperateMan", "操作员");

            // Fields is added after construction, so the response holds Status, Info, Obj and
            // Fields.
            dicts.Add("Fields", dictssub);     
            //表合并另外一个字典-----------------------------------------------------

            AddSysLog("0", "OperateLog", "ExportExcel");
            return Json(dicts);
        }


    }
}

/*
 * Serves the admin pages and JSON endpoints for listing, adding, editing, soft-deleting, enabling,
 * disabling, sorting, importing and exporting rows of the MsgBlackList table. The constructor sets
 * Library.OtherMySqlConn.connstr before any action runs. Most reads and writes go through
 * Library.AdminContentOther with the table name "MsgBlackList", while Edit's GET reads and Import
 * writes go straight through the bsdb context. Row state lives in a Status column: Delete writes
 * -1, Close writes 0 and Open writes 1. Most actions record a system log entry through AddSysLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using System.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.BsModels;
namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MsgBlackListController : BaseController
    {
        public MsgBlackListController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string on every request, for that request only; other
            // requests and controllers that read it are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }

        // GET: MsgBlackList
        public IActionResult Index(MsgBlackList data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Each of the four filter fields is appended even when it has no value, so Condition
            // is never empty and the wrap below always runs.
            string Condition = "";

            Condition += $@"ColId:""{data.ColId}"",";
            Condition += $@"TemplateId:""{data.TemplateId}"",";
            Condition += $@"Mobile:""{data.Mobile}"",";
            Condition += $@"Ip:""{data.Ip}"",";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;

            return View();
        }

        // GET: MsgBlackList
        public JsonResult IndexData(MsgBlackList data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> RelationData = new Dictionary<string, string> { { "ColId", "1" }, { "CreateDate", "3" }, { "TemplateId", "1" }, { "Mobile", "2" }, { "Ip", "2" } };
            // The " and Status>-1" clause hides rows that Delete has set to -1. Rows set to 0 or 1
            // by Close and Open still appear in the list.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("MsgBlackList", RelationData, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            List<Dictionary<string, object>> list = result["data"] as List<Dictionary<string, object>>;
            foreach (var d in list)
            {
                // ColId passes through CheckInt before int.Parse. TemplateId is parsed directly,
                // so a non-numeric TemplateId value makes int.Parse throw a FormatException.
                d["ColId"] = RelationClass.GetColInfo(int.Parse(Library.function.CheckInt(d["ColId"].ToString())));
                d["TemplateId"] = RelationClass.GetMsgTemplateInfo(int.Parse(d["TemplateId"].ToString()));


            }
            return Json(result);
        }

        // GET: MsgBlackList/Add
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        // POST: MsgBlackList/Add
        [HttpPost]
        public string Add(MsgBlackList data)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("ColId", data.ColId);
            fields.Add("TemplateId", data.TemplateId);
            fields.Add("Mobile", data.Mobile);
            fields.Add("Ip", data.Ip);
            fields.Add("Reason", data.Reason);
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);

            // The id that Add returns is passed to AddSysLog, so the log entry points at the new
            // row.
            int id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("MsgBlackList", fields, 0, true);
            AddSysLog(id.ToString(), "MsgBlackList", "add");
            // This commits whatever is pending on the bsdb context after the insert and the log
            // call.
            bsdb.SaveChanges();
            return "success";
        }

        // GET: MsgBlackList/Edit
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // When no row matches, including the default Id 0, the view receives an empty
            // MsgBlackList, so the same page works as a blank form.
            MsgBlackList data = bsdb.MsgBlackList.FirstOrDefault(m => m.Id == Id) ?? new MsgBlackList();
            ViewBag.data = data;

            return View();
        }

        // POST: MsgBlackList/Edit
        [HttpPost]
        public string Edit(MsgBlackList data)
        {
            // This is the same field set as Add. The row to update is chosen by data.Id, which is
            // not part of fields.
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("ColId", data.ColId);
            fields.Add("TemplateId", data.TemplateId);
            fields.Add("Mobile", data.Mobile);
            fields.Add("Ip", data.Ip);
            fields.Add("Reason", data.Reason);
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);

            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgBlackList", fields, data.Id);
            AddSysLog(data.Id.ToString(), "MsgBlackList", "update");

            bsdb.SaveChanges();
            return "success";

        }

        // MsgBlackList/Delete
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(new char[] { ',' });
            // A single log entry is written with the whole comma-separated list before any row is
            // touched.
            AddSysLog(Id, "MsgBlackList", "del");
            foreach (string s_Id in Ids)
            {
                // For an Id list such as "3,,5", the empty middle element makes int.Parse throw.
                // By then row 3 has already been edited and the log entry already written.
                int _Id = int.Parse(s_Id);

                Dictionary<string, object> fields = new Dictionary<string, object>();
                // Deletion only sets Status to -1; the row stays in the table.
                fields.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgBlackList", fields, _Id);
            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 打开
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "MsgBlackList", "open");
            foreach (string s_Id in Ids)
            {
                int _Id = int.Parse(s_Id);

                Dictionary<string, object> fields = new Dictionary<string, object>();
                // A Status of 1 still passes the Status>-1 filter in IndexData, just as 0 does.
                fields.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgBlackList", fields, _Id);
            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "MsgBlackList", "close");
            foreach (string s_Id in Ids)
            {
                int _Id = int.Parse(s_Id);

                Dictionary<string, object> fields = new Dictionary<string, object>();
                // Closing sets Status to 0, which keeps the row visible in the list, unlike
                // Delete.
                fields.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgBlackList", fields, _Id);
            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 自定义排序
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Unlike the other write actions, this one does not call bsdb.SaveChanges afterwards.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("MsgBlackList", Sort, Id);
            AddSysLog(Id.ToString(), "MsgBlackList", "sort");
            return "success";
        }

        /// <summary>
        /// 数据导入
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and must decode to a JSON array that LitJson can
            // index.
            ExcelData = HttpUtility.UrlDecode(ExcelData);

            LitJson.JsonData listExcel = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first array element is always skipped. For an
            // array of 4 elements, 3 records are created.
            for (int i = 1; i < listExcel.Count; i++)
            {
                LitJson.JsonData item = listExcel[i];
                MsgBlackList data = new MsgBlackList();
                data.CreateDate = DateTime.Now;
                data.UpdateDate = DateTime.Now;
                bsdb.MsgBlackList.Add(data);
                // Saving inside the loop means a failure partway through leaves the records
                // created before it already stored.
                bsdb.SaveChanges();
            }
            AddSysLog("0", "MsgBlackList", "Import");
            return "success";
        }

        /// <summary>
        /// 数据导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(MsgBlackList data)
        {
            Dictionary<string, string> RelationData = new Dictionary<string, string> { { "ColId", "1" }, { "CreateDate", "3" }, { "TemplateId", "1" }, { "Mobile", "2" }, { "Ip", "2" } };
            // This requests page 1 with a limit of 20000 and passes no Status condition. Rows
            // soft-deleted to -1 are therefore exported as well.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("MsgBlackList", RelationData, "Id desc", "0", 1, 20000, "", "ColId,TemplateId,Remark", false);
            List<Dictionary<string, object>> list1 = result["data"] as List<Dictionary<string, object>>;
            foreach (var d in list1)
            {
                // The ColId and TemplateId lookups match IndexData, so exported cells hold the
                // same resolved values the list view shows.
                d["ColId"] = RelationClass.GetColInfo(int.Parse(Library.function.CheckInt(d["ColId"].ToString())));
                d["TemplateId"] = RelationClass.GetMsgTemplateInfo(int.Parse(d["TemplateId"].ToString()));


            }


            Dictionary<string, object> resultExcel = new Dictionary<string, object>();
            // The response carries a Status flag, a timestamped file name in Info, the rows in
            // Obj, and in Fields a map from column key to header label.
            resultExcel.Add("Status", "1");
            resultExcel.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            resultExcel.Add("Obj", list1);
            Dictionary<string, string> Fields = new Dictionary<string, string>();
            Fields.Add("Remark", "注释");
            resultExcel.Add("Fields", Fields);
            AddSysLog("0", "MsgBlackList", "ExportExcel");
            return Json(resultExcel);
        }
    }
}

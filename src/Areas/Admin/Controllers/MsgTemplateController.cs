/*
 * Admin CRUD controller for MsgTemplate records, working through AdminContentOther against the
 * BsTables tables and through the bsdb context. Index and IndexData serve the list page: the first
 * builds a filter literal for the view, and the second returns one page of rows whose Status is
 * above -1. Add, Edit, Delete, Open, Close and Sort write through AdminContentOther and record
 * each action with AddSysLog. Delete, Open and Close only change Status. Import and ExportExcel
 * move Content and Remark through JSON rows keyed by the same two header labels.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.BsModels;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MsgTemplateController : BaseController
    {
        public MsgTemplateController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
        : base(accessor, logger, setting)
        {
            // Sets the connection string for the current request; each request sets its own and
            // does not affect the others.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }

        /// <summary>
        /// Passes the current filter values to the view as a JavaScript object fragment. Each value
        /// is escaped with JavaScriptStringEncode so quotes in user input cannot break the literal.
        /// For example, Title abc with the other fields empty gives `, where:
        /// {Title:"abc",ColId:"",TemplateType:"",MsgType:""}`.
        /// </summary>
        public IActionResult Index(MsgTemplate data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string WhereStr = "";
            WhereStr += "Title:\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(data.Title)) + "\",";
            WhereStr += "ColId:\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(data.ColId)) + "\",";
            WhereStr += "TemplateType:\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(data.TemplateType)) + "\",";
            WhereStr += "MsgType:\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(data.MsgType)) + "\",";
            if (WhereStr != "")
            {
                WhereStr = WhereStr.TrimEnd(',');
                WhereStr = ", where: {" + WhereStr + "}";
            }
            ViewBag.Condition = WhereStr;
            return View();
        }
        /// <summary>
        /// The dic keys name the same four filter fields that Index sends back. Title is tagged "2"
        /// and the others "1", and AdminContentOther.IndexData receives those tags.
        /// </summary>
        public JsonResult IndexData(MsgTemplate data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("Title", "2");
            dic.Add("ColId", "1");
            dic.Add("TemplateType", "1");
            dic.Add("MsgType", "1");
            // Rows with Status -1 are those soft-deleted by Delete, and the " and Status>-1"
            // clause hides them.
            Dictionary<string, object> dicData = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("MsgTemplate", dic, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            var results = dicData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> m in results)
            {
                // The raw ColId is turned into a string, passed through function.CheckInt and
                // parsed. It is then replaced by RelationClass.GetColInfo's result before the page
                // is serialized.
                m["ColId"] = RelationClass.GetColInfo(int.Parse(function.CheckInt(m["ColId"].ToString())));
            }
            return Json(dicData);
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Only Title, ColId, TemplateType, MsgType and the three Seo fields are written. Content,
        /// Remark and Status are not set from the form here.
        /// </summary>
        [HttpPost]
        public string Add(MsgTemplate data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Title", data.Title);
            dic.Add("ColId", data.ColId);
            dic.Add("TemplateType", data.TemplateType);
            dic.Add("MsgType", data.MsgType);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            int id = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("MsgTemplate",dic);
            AddSysLog(data.Id.ToString(), "MsgTemplate", "add");
            bsdb.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Falls back to a new, empty MsgTemplate when no row matches Id, so the view always
            // receives a non-null ViewBag.data.
            MsgTemplate data = bsdb.MsgTemplate.Where(m => m.Id == Id).FirstOrDefault() ?? new MsgTemplate();
            ViewBag.data = data;
            return View();
        }
        
        [HttpPost]
        public string Edit(MsgTemplate data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Title", data.Title);
            dic.Add("ColId", data.ColId);
            dic.Add("TemplateType", data.TemplateType);
            dic.Add("MsgType", data.MsgType);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgTemplate",dic,data.Id);
            AddSysLog(data.Id.ToString(), "MsgTemplate", "update");
            bsdb.SaveChanges();
            return "success";
        }
        
        /// <summary>
        /// Id is a comma-separated list: "3,7" soft-deletes rows 3 and 7 with one Edit call each.
        /// The rows stay in the table with Status -1, which hides them from IndexData and
        /// ExportExcel. A piece that is not an integer makes int.Parse throw.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ArrId = Id.Split(',');
            AddSysLog(Id, "MsgTemplate", "del");
            foreach (string ids in ArrId)
            {
                int iid = int.Parse(ids);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgTemplate", dic, iid);
            }
            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 1 for each comma-separated Id. Unlike Delete, the rows stay visible in
        /// the list, because 1 passes the Status&gt;-1 filter.
        /// </summary>
        public string Open(string Id)
        {
            string[] ArrId = Id.Split(',');
            AddSysLog(Id, "MsgTemplate", "open");
            foreach (string ids in ArrId)
            {
                int iid = int.Parse(ids);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgTemplate", dic, iid);
            }
            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 0 for each comma-separated Id. The rows remain listed and exported
        /// because 0 passes Status&gt;-1.
        /// </summary>
        public string Close(string Id)
        {
            string[] ArrId = Id.Split(',');
            AddSysLog(Id, "MsgTemplate", "close");
            foreach (string ids in ArrId)
            {
                int iid = int.Parse(ids);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgTemplate", dic, iid);
            }
            bsdb.SaveChanges();
            return "success";
        }


        /// <summary>
        /// The arguments go to AdminContentOther.Sort as the new sort value, then the Id.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("MsgTemplate", Sort, Id);
            AddSysLog(Id.ToString(), "MsgTemplate", "sort");
            return "success";
        }

        /// <summary>
        /// ExcelData arrives URL-encoded and must decode to a JSON array of row objects. Each row
        /// needs the two keys that ExportExcel uses as column headers for Content and Remark.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData results = LitJson.JsonMapper.ToObject(ExcelData);
            //数据从第二行开始
            for (int i = 1; i < results.Count; i++)
            {
                // Each row becomes a new MsgTemplate with only Content, Remark and the two
                // timestamps set. Title, ColId and the other fields keep their defaults.
                var item = results[i];
                //添加
                bsdb.MsgTemplate.Add(new MsgTemplate()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate= DateTime.Now,
                    Content = item["内容"].ToString(),
                    Remark = item["注释"].ToString()
                });
                // SaveChanges runs once per row, so rows written before a failing row have already
                // been saved when the exception leaves the loop.
                bsdb.SaveChanges();
            }
            AddSysLog("0", "MsgTemplate", "Import");
            return "success";
        }

        public JsonResult ExportExcel(MsgTemplate data)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("Title", "2");
            dic.Add("ColId", "1");
            dic.Add("TemplateType", "1");
            dic.Add("MsgType", "1");
            // The export takes only the first 20000 rows and, like IndexData, leaves out rows
            // with Status -1.
            Dictionary<string, object> dicData = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("MsgTemplate", dic, "Id desc", "0", 1, 20000, " and Status>-1", "ColId,Content,Remark", false);
            var results = dicData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> m in results)
            {
                // Same ColId replacement as IndexData, so the exported rows carry GetColInfo's
                // value rather than the raw id.
                m["ColId"] = RelationClass.GetColInfo(int.Parse(function.CheckInt(m["ColId"].ToString())));
            }

            Dictionary<string, object> dicResults = new Dictionary<string, object>();
            dicResults.Add("Status", "1");
            // Info holds the suggested file name: a fixed prefix, the current time as
            // yyyy-MM-ddTHH:mm:ss, and .xlsx.
            dicResults.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dicResults.Add("Obj", results);
            // Fields maps the column keys to their header labels. Import reads those same labels
            // back, so an exported sheet can be imported again.
            Dictionary<string, string> DicFields = new Dictionary<string, string>();
            DicFields.Add("Content", "内容");
            DicFields.Add("Remark", "注释");
            dicResults.Add("Fields", DicFields);

            //AddSysLog数据库日志
            AddSysLog("0", "MsgTemplate", "ExportExcel");

            return Json(dicResults);
        }
    }
}

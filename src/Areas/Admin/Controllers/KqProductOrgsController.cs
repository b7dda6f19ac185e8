/*
 * Serves the admin pages for KqProductOrgs records: a list page with its JSON data, add and edit
 * forms with their posts, batch status changes, sorting, Excel import and export. Most reads and
 * writes go through a new AdminContentOther built per call from the current HttpContext and
 * PublicFunction.MainTables, followed by db.SaveChanges. The edit form and the import use db
 * directly. Status carries the record state: Delete sets -1, Close sets 0 and Open sets 1, and the
 * list and export queries keep only Status>-1. The batch actions take a comma-separated Id string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;

using Microsoft.AspNetCore.Mvc;
using Library;
using MySystem.Models;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;


namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class KqProductOrgsController : BaseController
    {

        public KqProductOrgsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the connection string on every construction; it applies only to this request's
            // OtherMySqlConn and AdminContentOther calls.
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        //列表
        public IActionResult Index(KqProductOrgs data, string right, string BrandId)
        {
            // The right, BrandId and RightInfo values are passed to the view unchanged, so it can
            // carry them into later requests.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.BrandId = BrandId;
            string Condition = "";
            Condition = Condition + "Name:\"" + data.Name + "\",";
            // Condition always holds the Name entry at this point, so this branch always runs; for
            // Name "abc" the result is `, where: {Name:"abc"}`, and a null Name gives `Name:""`.
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            return View();
        }


        //列表数据
        public JsonResult IndexData(KqProductOrgs data, int page = 1, int limit = 30)
        {
            // Each key is a filterable column, paired with a code string that AdminContentOther
            // reads; BrandId is listed here but not in the export.
            Dictionary<string, string> InputsFields = new Dictionary<string, string>();
            InputsFields.Add("BrandId", "1");
            InputsFields.Add("Name", "2");
            // The arguments are the table, the filters, the order "Id desc", the page and page
            // size from the request, an extra SQL clause, the column list "*" and a final flag;
            // the result's "data" entry holds the rows.
            Dictionary<string, object> list = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("KqProductOrgs", InputsFields, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            List<Dictionary<string, object>> ObjList = list["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> data11 in ObjList)
            {

            }
            return Json(list);
        }

        //添加
        public IActionResult Add(string right, string BrandId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.BrandId = BrandId;
            return View();
        }



        /// <summary>
        /// Both posts return the plain string "success" as long as no exception is thrown.
        /// </summary>
        [HttpPost]
        public string Add(KqProductOrgs data)
        {
            Dictionary<string, object> InputsFields = new Dictionary<string, object>();
            InputsFields.Add("BrandId", data.BrandId);
			InputsFields.Add("Name", data.Name);
			InputsFields.Add("SeoTitle", data.SeoTitle);
			InputsFields.Add("SeoKeyword", data.SeoKeyword);
			InputsFields.Add("SeoDescription", data.SeoDescription);
			// The fifth parameter `true` passed here must match the flag used by the other calls.
			int ContentId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("KqProductOrgs", InputsFields, 0, true);
            AddSysLog(data.Id.ToString(), "KqProductOrgs", "add");
            db.SaveChanges();
            return "success";
        }

        //编辑
        public IActionResult Edit(string right, string BrandId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.BrandId = BrandId;          
            // An unknown or zero Id falls back to an empty entity, so the view always receives a
            // non-null data object.
            KqProductOrgs data = db.KqProductOrgs.Where(m => m.Id == Id).FirstOrDefault()?? new KqProductOrgs();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(KqProductOrgs data)
        {
            Dictionary<string, object> InputsFields = new Dictionary<string, object>();
            InputsFields.Add("BrandId", data.BrandId);
			InputsFields.Add("Name", data.Name);
			InputsFields.Add("SeoTitle", data.SeoTitle);
			InputsFields.Add("SeoKeyword", data.SeoKeyword);
			InputsFields.Add("SeoDescription", data.SeoDescription);
			new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProductOrgs", InputsFields, data.Id);
            AddSysLog(data.Id.ToString(), "KqProductOrgs", "update");
            db.SaveChanges();
            return "success";
        }
		
		

        /// <summary>
        /// For Id "3,7" the two records get Status -1 one after the other.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(',');
            // The log entry is written before any Id is parsed. A non-numeric or empty segment,
            // such as the trailing one in "3,", makes int.Parse throw after the earlier Ids have
            // already been changed.
            AddSysLog(Id, "KqProductOrgs", "del");
            foreach (string ArrId in Ids)
            {
                int _Id = int.Parse(ArrId);
                Dictionary<string, object> InputsFields = new Dictionary<string, object>();
                InputsFields.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProductOrgs", InputsFields, _Id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Works like Delete, but sets Status to 1, the value the list still shows.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "KqProductOrgs", "open");
            foreach (string ArrId in Ids)
            {
                int _Id = int.Parse(ArrId);
                Dictionary<string, object> InputsFields = new Dictionary<string, object>();
                InputsFields.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProductOrgs", InputsFields, _Id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Works like Delete, but sets Status to 0; the record stays listed because 0 &gt; -1.
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "KqProductOrgs", "close");
            foreach (string ArrId in Ids)
            {
                int _Id = int.Parse(ArrId);
                Dictionary<string, object> InputsFields = new Dictionary<string, object>();
                InputsFields.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProductOrgs", InputsFields, _Id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Unlike the other writes, this one has no db.SaveChanges afterwards.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("KqProductOrgs", Sort, Id);
            AddSysLog(Id.ToString(), "KqProductOrgs", "sort");
            return "success";
        }

        //导入Excel
        public string Import(string ExcelData)
        {
            // The client sends the sheet as URL-encoded JSON, so it is decoded before LitJson
            // parses it.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);

            // When Count is 0 or 1, the loop body never runs and nothing is added.
            for (int i = 1; i < jd.Count; i++)//程序会自动获取excel文件，生成list<map>类型，故从1开始即可
            {
                LitJson.JsonData ReadLDt = jd[i];
                KqProductOrgs data = new KqProductOrgs();
                data.CreateDate = DateTime.Now;
                data.UpdateDate = DateTime.Now;
				// Each row is saved on its own, so rows saved before a failing row stay in the
				// table.
				db.KqProductOrgs.Add(data);
                db.SaveChanges();
            }
            AddSysLog("0", "KqProductOrgs", "Import");
            return "success";
        }
		
        //导出Excel
        public JsonResult ExportExcel(KqProductOrgs data)
        {
            Dictionary<string, string> InputsFields = new Dictionary<string, string>();
            InputsFields.Add("Name", "2");
            // Exports one page of up to 20000 rows; like the list view, Status>-1 leaves
            // soft-deleted rows out.
            Dictionary<string, object> list = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("KqProductOrgs", InputsFields, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            List<Dictionary<string, object>> ObjList = list["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> data11 in ObjList)
            {
                
            }
            Dictionary<string, object> newret = new Dictionary<string, object>();
            newret.Add("Status", "1");
            // The file name is built from the current time in the "yyyy-MM-ddTHH:mm:ss" format.
            newret.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            newret.Add("Obj", ObjList);
            // Fields is sent empty.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            newret.Add("Fields", Fields);
            AddSysLog("0", "KqProductOrgs", "ExportExcel");
            return Json(newret);
        }		
		

    }

}

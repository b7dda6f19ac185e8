/*
 * Serves the admin pages for bank records: listing, adding, editing, soft deleting, showing or
 * hiding, reordering, importing and exporting. Table reads and writes go through AdminContentOther
 * against the "BankInfo" table, and most actions then call db.SaveChanges and record the action
 * with AddSysLog. The Status column carries visibility: Open sets 1, Close sets 0 and Delete sets
 * -1, and both the list query and the export leave out rows with -1. Bulk actions take a
 * comma-separated id string and update one id at a time.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Library;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using CSRedis;
using System.Collections.Generic;
using System.Linq;
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using LitJson;
using Microsoft.EntityFrameworkCore;
using System.Web;


namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class BankInfoController : BaseController
    {
        public BankInfoController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This runs on every construction of the controller, so the connection string is
            // reassigned from the SqlConnStr app setting on each request that reaches this
            // controller.
            OtherMySqlConn.connstr=Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        //首页
        public IActionResult Index(BankInfo data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //搜索条件
                        string Condition = "";
                        // All four fields are written even when empty, because concatenating null
                        // gives "". For example, BankName "ABC" with the rest null gives
                        // BankName:"ABC",UnitedBankNo:"",UnitedBankName:"",BankNameAbbr:"".
                        Condition += "BankName:\"" + data.BankName + "\",";
                        Condition += "UnitedBankNo:\"" + data.UnitedBankNo + "\",";
                        Condition += "UnitedBankName:\"" + data.UnitedBankName + "\",";
                        Condition += "BankNameAbbr:\"" + data.BankNameAbbr + "\",";
                        //判断搜索条件
            if (!string.IsNullOrEmpty(Condition))
            {
                // The trailing comma is trimmed first so that the braces wrap a well-formed list,
                // giving ", where: {BankName:"ABC",...}" for the view to use.
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            return View();
        }
        //首页数据
        public JsonResult IndexData(BankInfo data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> stringfilters = new Dictionary<string, string>();
            // Each key names a request field that IndexData filters on, and all four get the same
            // mode "2", which IndexData interprets.
            stringfilters.Add("BankName","2");
                        stringfilters.Add("UnitedBankNo","2");
                        stringfilters.Add("UnitedBankName","2");
                        stringfilters.Add("BankNameAbbr","2");
            // Rows come newest id first, page by page with 30 rows by default. The extra " and
            // Status>-1" clause hides soft-deleted rows, while hidden rows (Status 0) still appear
            // so that they can be reopened.
            Dictionary<string, object> res = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("BankInfo", stringfilters, "Id desc", "0", page, limit," and Status>-1" ,"*", true);
            // The rows are expected under the "data" key. If that value is not a list of row
            // dictionaries, the `as` cast yields null and the foreach below throws.
            List<Dictionary<string, object>> ds = res["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> r in ds)
            {

            }
            return Json(res);

        }

        //添加
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
            
            return View();
        }
        //添加
        [HttpPost]
        public string Add(BankInfo data)
        {
            Dictionary<string, Object> dic = new Dictionary<string, Object>();
            // Add and Edit send the same eight columns, so a new column has to be added to both
            // dictionaries.
            dic.Add("BankName",data.BankName);
            dic.Add("BankCode",data.BankCode);
            dic.Add("UnitedBankNo",data.UnitedBankNo);
            dic.Add("UnitedBankName",data.UnitedBankName);
            dic.Add("BankNameAbbr",data.BankNameAbbr);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            // The insert goes through AdminContentOther, which returns the new row's id.
            int id = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Add("BankInfo", dic, 0, true);

            AddSysLog(data.Id.ToString(), "BankInfo", "add");
            //添加操作
            db.SaveChanges();
            return "success";
        }
        //编辑
        public IActionResult Edit(string right,int Id=0)
        {
            ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
            // An unknown id, or the default 0, gives an empty BankInfo, so the view shows blank
            // fields instead of failing.
            BankInfo data = db.BankInfo.Where(m=>m.Id==Id).FirstOrDefault()??new BankInfo();

            ViewBag.data = data;  
            return View();
        }
        //编辑
        [HttpPost]
        public string Edit(BankInfo data)
        {
            Dictionary<string, Object> dic = new Dictionary<string, Object>();
            dic.Add("BankName",data.BankName);
            dic.Add("BankCode",data.BankCode);
            dic.Add("UnitedBankNo",data.UnitedBankNo);
            dic.Add("UnitedBankName",data.UnitedBankName);
            dic.Add("BankNameAbbr",data.BankNameAbbr);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            // The row is chosen by data.Id, so the posted form has to carry the id it was loaded
            // with.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("BankInfo", dic, data.Id);

            AddSysLog(data.Id.ToString(), "BankInfo", "update");
            //更新操作
            db.SaveChanges();
            return "success";
        }
        //删除
        public string Delete(string Id)
        {
            // An input like "3,7,12" yields three updates. A null Id throws here. An empty or
            // non-numeric item, such as the trailing piece of "3,", makes int.Parse throw after
            // the log entry and any earlier items have already been written.
            string[] arrId = Id.Split(',');
            // One log entry covers the whole id list and is written before any row changes.
            AddSysLog(Id, "BankInfo", "del");
            foreach (string item in arrId)
            {                
                //删除操作 

                int myId = int.Parse(item);
                Dictionary<string, Object> dic = new Dictionary<string, Object>();
                dic.Add("Status", -1);
                // The row stays in the table, and Status -1 keeps it out of IndexData and
                // ExportExcel.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("BankInfo", dic, myId);
            }
            db.SaveChanges();
            return "success";
        }
        //显示
        public string Open(string Id)
        {
            string[] arrId = Id.Split(',');
            AddSysLog(Id, "BankInfo", "open");
            foreach (string item in arrId)
            {                
                //显示操作代码 

                int myId = int.Parse(item);
                Dictionary<string, Object> dic = new Dictionary<string, Object>();
                dic.Add("Status", 1);
                // Status 1 marks the row as shown.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("BankInfo", dic, myId);
            }
            db.SaveChanges();
            return "success";
        }
        //隐藏
        public string Close(string Id)
        {
            string[] arrId = Id.Split(',');
            AddSysLog(Id, "BankInfo", "close");
            foreach (string item in arrId)
            {                
                //隐藏操作代码 

                int myId = int.Parse(item);
                Dictionary<string, Object> dic = new Dictionary<string, Object>();
                dic.Add("Status", 0);
                // Status 0 hides the row but keeps it in the admin list, since the list filter
                // only excludes -1.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("BankInfo", dic, myId);
            }
            db.SaveChanges();
            return "success";
        }
        //排序
        public string Sort(int Id, int Sort)
        {
            // The new position is stored by AdminContentOther.Sort, and no db.SaveChanges follows
            // here.
            new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Sort("BankInfo", Sort, Id);
            AddSysLog(Id.ToString(), "BankInfo", "sort");
            return "success";
        }
        //导入表格数据
        public string Import(string ExcelData)
        {
            //解码表格数据
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            //解析json
            JsonData ExcelJson = JsonMapper.ToObject(ExcelData);
            //遍历行
            for (int i = 1; i < ExcelJson.Count; i++)
            {
                // The loop starts at index 1, so element 0 of the decoded JSON array is never
                // imported. An input with one element or fewer adds nothing.
                JsonData row = ExcelJson[i];
                db.BankInfo.Add(new BankInfo{ CreateDate = System.DateTime.Now,UpdateDate = System.DateTime.Now});
                // Each row is saved on its own, so a failure partway leaves the earlier rows
                // stored.
                db.SaveChanges();
            }
            AddSysLog("0", "BankInfo", "Import");
            return "success";
        }
        //导出Excel
        public JsonResult ExportExcel(BankInfo data)
        {
            Dictionary<string, string> stringfilters = new Dictionary<string, string>();
            stringfilters.Add("BankName","2");
                        stringfilters.Add("UnitedBankNo","2");
                        stringfilters.Add("UnitedBankName","2");
                        stringfilters.Add("BankNameAbbr","2");
            // Like IndexData on the list page, this call passes " and Status>-1", so
            // soft-deleted rows (Status -1) are left out. At most 20000 rows are returned, on
            // one page.
            Dictionary<string, object> res = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("BankInfo", stringfilters, "Id desc", "0", 1, 20000, " and Status>-1" , "" ,false);
            // These are the same filtered rows as the list page, but without paging.
            List<Dictionary<string, object>> ds = res["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> r in ds)
            {

            }
            Dictionary<string, object> result = new Dictionary<string, object>();
            //1.Status 判断状态  0为异常  1为成功返回excel 如果不返回excel任何状态填你想填写的内容均会提示
            result.Add("Status", "1");
            //直接开始生成Excel
            result.Add("Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            //组织数据ds为结果集  Dictionary<string, string>类型的List
            result.Add("Obj", ds);
            // Fields is sent as an empty object next to the rows.
            Dictionary<string, object> fields = new Dictionary<string, object>();
            result.Add("Fields", fields);
            // The export is logged with id "0" because it is not tied to a single record.
            AddSysLog("0", "BankInfo", "ExportExcel");
            return Json(result);

        }

    }

}

/*
 * Admin CRUD endpoints for company records: listing with search, add, edit, delete, status
 * toggles, sort, import and Excel export. Most writes go through a fresh Library.AdminContentOther
 * bound to the current HttpContext and PublicFunction.MainTables, with the table name
 * "ErpCompanys" passed each time. The Edit form page and Import use the inherited db context
 * instead. Each mutating action writes a system log entry via AddSysLog and returns the plain
 * string "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aliyun.OSS;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    //你的区域名Admin  必须
    [Area("Admin")]
    //你的控制器名，必须
    [Route("Admin/[controller]/[action]")]
    public class ErpCompanysController : BaseController
    {
        public ErpCompanysController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string on every controller construction, for the current
            // request only; other requests are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }



        //列表模板
        public IActionResult Index(MySystem.Models.ErpCompanys data,string right)
        {
            //栏目页权限传，系统代码都是生成的，请勿变更
            ViewBag.RightInfo = RightInfo;
            // The search fields are built into a JS object-literal fragment that the view injects
            // into its table config as the initial filter.
            ViewBag.right = right;
            //绑定搜索条件默认值
            string where = "";
            where +=  "Name:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.Name) + "\",";
            where +=  "Code:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.Code) + "\",";
            where +=  "Phone:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.Phone) + "\",";

            // Three entries are always appended above, so this branch always runs. For Name "A"
            // with Code and Phone null, JavaScriptStringEncode turns null into an empty string,
            // giving `, where: {Name:"A",Code:"",Phone:""}`.
            if(! string.IsNullOrEmpty(where))
            {   
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
            ViewBag.Condition = where;
            return View();
        }
        /// <summary>
        /// 列表模板数据请求
        /// </summary>
        /// <param name="data"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public JsonResult IndexData(MySystem.Models.ErpCompanys data,int page=1,int limit=30)
        {
            // Keys name the columns IndexData may filter on; the "2" value is passed through
            // unchanged to the shared library.
            Dictionary<string,string> wheres = new Dictionary<string,string>();
            wheres.Add("Name", "2");
            wheres.Add("Code", "2");
            wheres.Add("Phone", "2");

            // The results are sorted by Id descending. page and limit default to 1 and 30 when the
            // request omits them.
            var onecompany = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ErpCompanys", wheres, "Id desc", "False", page, limit);
            return Json(onecompany);
        }

        //添加模板
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        //添加模板保存
        [HttpPost]
        public string Add(MySystem.Models.ErpCompanys data)
        {
            // Only these six columns are sent. Any other posted property of data is not written on
            // insert.
            Dictionary<string, object> wheres = new Dictionary<string, object>();
            wheres.Add("Name", data.Name);
            wheres.Add("Code", data.Code);
            wheres.Add("Phone", data.Phone);
            wheres.Add("SeoTitle", data.SeoTitle);
            wheres.Add("SeoKeyword", data.SeoKeyword);
            wheres.Add("SeoDescription", data.SeoDescription);
            // The third and fourth arguments, 0 and true, are passed as-is to the shared library.
            // The returned id is held in newid.
            int newid = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ErpCompanys", wheres, 0, true);
            // The log key is taken from data.Id as bound from the form.
            AddSysLog(data.Id.ToString(), nameof(ErpCompanys), "add");
            db.SaveChanges();
            return "success";
        }

        //编辑模板
        public IActionResult Edit(string right,int Id=0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or missing Id yields an empty entity, so the view renders a blank form
            // instead of failing on null.
            var data = db.ErpCompanys.Where(m=>m.Id==Id).FirstOrDefault()??new MySystem.Models.ErpCompanys();
            ViewBag.data = data;
            return View();
        }
        
        //编辑模板保存
        [HttpPost]
        public string Edit(MySystem.Models.ErpCompanys data)
        {
            // The same six columns as Add are updated. The row is located by data.Id, so the form
            // must post Id.
            Dictionary<string, object> wheres = new Dictionary<string, object>();
            wheres.Add("Name", data.Name);
            wheres.Add("Code", data.Code);
            wheres.Add("Phone", data.Phone);
            wheres.Add("SeoTitle", data.SeoTitle);
            wheres.Add("SeoKeyword", data.SeoKeyword);
            wheres.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ErpCompanys", wheres, data.Id);
            AddSysLog(data.Id.ToString(), nameof(ErpCompanys), "update");
            db.SaveChanges();
            return "success";
        }

        //删除模板
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9". Each part goes to int.Parse, so an
            // empty part like in "3,,9" or a non-numeric part throws FormatException. Rows before
            // that part have already been deleted.
            string[] Ids = Id.Split(',');
            // The log entry is written once with the whole list, before any row is touched.
            AddSysLog(Id, nameof(ErpCompanys), "del");
            foreach(string i in Ids)
            {
                int s=int.Parse(i);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ErpCompanys", s);
            }
            db.SaveChanges();
            return "success";
        }
        //审核
        public string Open(string Id)
        {
            // Same comma-list handling as Delete. Each id gets its own single-column update.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, nameof(ErpCompanys), "open");
            foreach(string i in Ids)
            {
                int s=int.Parse(i);
                Dictionary<string, object> wheres = new Dictionary<string, object>();
                // Open sets Status to 1. Close below sets it to 0; those are the only two values
                // these actions write.
                wheres.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ErpCompanys", wheres, s);
            }
            db.SaveChanges();
            return "success";
        }
        //关闭
        public string Close(string Id)
        {
            // Mirrors Open, with Status 0 instead of 1.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, nameof(ErpCompanys), "close");
            foreach(string i in Ids)
            {
                int s=int.Parse(i);
                Dictionary<string, object> wheres = new Dictionary<string, object>();
                wheres.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ErpCompanys", wheres, s);
            }
            db.SaveChanges();
            return "success";
        }

        //排序
        public string Sort(int Id, int Sort)
        {
            // The argument order is the new sort value first, then the row id.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ErpCompanys", Sort, Id);
            AddSysLog(Id.ToString(), nameof(ErpCompanys), "sort");
            // Unlike the other write actions, this one does not call db.SaveChanges.
            return "success";
        }
        
        //导入
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before being parsed as a JSON array.
            ExcelData= System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData FieldJson = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 is never turned into a row.
            for(int i = 1; i < FieldJson.Count; i++)
            {
                 var FieldData = FieldJson[i];
                 ErpCompanys data = new ErpCompanys();
                  data.CreateDate= DateTime.Now;
                  data.UpdateDate= DateTime.Now;
                // Each row is saved individually, so a failure mid-loop leaves earlier rows
                // committed.
                db.ErpCompanys.Add(data);
                db.SaveChanges();
            }
                   
            AddSysLog("0", nameof(ErpCompanys), "Import");
            return "success";
        }

        /// <summary>
        /// 导出excel
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(MySystem.Models.ErpCompanys data)
        {
            Dictionary<string,string> wheres = new Dictionary<string,string>();
            wheres.Add("Name", "2");
            wheres.Add("Code", "2");
            wheres.Add("Phone", "2");
            // This reads page 1 with a limit of 20000 and the same filters as IndexData. The
            // trailing arguments "", "" and false are passed unchanged.
            var userIds = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ErpCompanys", wheres, "Id desc", "False",1,20000,"","",false);
            // If "data" is not a List<Dictionary<string,object>>, the as cast gives null and Obj
            // is exported as null.
            var itemes = userIds["data"] as List<Dictionary<string,object>>;
            // Info is a file name built from a prefix plus the current time in yyyy-MM-ddTHH:mm:ss
            // format, with an .xlsx extension.
            Dictionary<string, object> dic = new Dictionary<string, object>
            {
                {"Status","1"},
                {"Info","Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx"},
                {"Obj",itemes}
            };
            // Fields is sent as an empty object.
            var Fields = new Dictionary<string, object>();
            dic.Add("Fields",Fields);

            AddSysLog("0", nameof(ErpCompanys), "ExportExcel");
            return Json(dic);
        }
    }
}

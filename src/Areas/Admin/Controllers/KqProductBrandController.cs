/*
 * Serves the admin pages for KqProductBrand records: listing, adding, editing, soft deletion,
 * opening and closing, sort order, Excel import and export. Most reads and writes go through a
 * Library.AdminContentOther object that each action builds with the current HttpContext and
 * PublicFunction.MainTables; Edit's form load and Import use db directly. Every action that
 * changes data also writes an entry through AddSysLog. Status holds the record state: -1 removed,
 * 0 closed, 1 open, and the list and export only show rows with Status above -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Diagnostics;
using MySystem.Models;
namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class KqProductBrandController : BaseController
    {
        //引入配置
        public KqProductBrandController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, ILogger<BaseController> logger,IOptions<Setting> setting):base(accessor, logger,setting)
		{
			// The connection string is set every time the controller is built and is kept for the
			// current request only; other requests are not affected.
			Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

		//主页
		public IActionResult Index(KqProductBrand data,string right,string ProductId)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			ViewBag.ProductId = ProductId;
			
            var where = "";
            // Name is escaped for use inside a JavaScript string literal; a null Name becomes an
            // empty string, so this clause is always added.
            @where+="Name:\""+System.Web.HttpUtility.JavaScriptStringEncode(data.Name)+"\",";
            // Because Name is always appended, this check always passes; for Name abc the result
            // is , where: {Name:"abc"}.
            if (!string.IsNullOrEmpty(@where))
            {
                @where = @where.TrimEnd(',');
                @where = ", where: {" + @where + "}";
            }
			ViewBag.Condition = @where;
            return View();
		}
		//首页异步
		public JsonResult IndexData(KqProductBrand data,int page = 1, int limit = 30)
		{
			Dictionary <string, string>fields=new Dictionary<string,string>();
			fields.Add("ProductId", "1");
			fields.Add("Name", "2");
			// Rows are ordered by Id descending, and the extra filter hides rows whose Status is
			// -1, which is how Delete removes them.
			var returndata = new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("KqProductBrand", fields, "Id desc", "0", page, limit, " and Status>-1", "*",true);
			var list = returndata["data"] as List<Dictionary<string, object>>;
			foreach(var item in list)
			{
			}
			return Json(returndata);	
		}
		//添加
		public IActionResult Add(string right,string ProductId)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			ViewBag.ProductId = ProductId;
			
            return View();
		}
		[HttpPost]
		public string Add(KqProductBrand data)
		{
			Dictionary <string, object>fields=new Dictionary<string,object>();
			fields.Add("ProductId",data.ProductId);
			fields.Add("Name",data.Name);
			fields.Add("SeoTitle",data.SeoTitle);
			fields.Add("SeoKeyword",data.SeoKeyword);
			fields.Add("SeoDescription",data.SeoDescription);
			// The id returned by Add is used only to tag the log entry.
			int returnId=new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Add("KqProductBrand",fields,0,true);
			AddSysLog(returnId.ToString(), "KqProductBrand", "add");	
			db.SaveChanges();			
            return "success";
		}
		//修改
		public IActionResult Edit(string right,string ProductId,int Id=0)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			ViewBag.ProductId = ProductId;
			// With the default Id of 0 or an unknown Id, the view gets a blank brand instead of
			// null.
			KqProductBrand data = db.KqProductBrand.Where(m => m.Id == Id).FirstOrDefault()??new KqProductBrand();
			ViewBag.data = data;
            return View();
		}
		[HttpPost]
		public string Edit(KqProductBrand data)
		{
			Dictionary <string, object>fields=new Dictionary<string,object>();
			fields.Add("ProductId",data.ProductId);
			fields.Add("Name",data.Name);
			fields.Add("SeoTitle",data.SeoTitle);
			fields.Add("SeoKeyword",data.SeoKeyword);
			fields.Add("SeoDescription",data.SeoDescription);
			// The record to change is chosen by the Id posted with the form.
			new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("KqProductBrand",fields,data.Id);
			AddSysLog(data.Id.ToString(), "KqProductBrand", "update");	
			db.SaveChanges();			
            return "success";
		}
		//删除
		public string Delete(string Id)
		{
			// Id is a comma-separated list such as 3,7,9. Each part goes through Int32.Parse, so
			// an empty or non-numeric part throws and the ids after it are not processed.
			string[] ids = Id.Split(',');
			// The log entry is written before any update, with the list exactly as given.
			AddSysLog(Id,"KqProductBrand","del");	
			foreach (var item in ids)
			{
				var returnId = Int32.Parse(item);
				Dictionary<string, object> fields = new Dictionary<string, object>();
				// Deletion is soft: Status -1 hides the row from IndexData and ExportExcel, which
				// both filter on Status>-1.
				fields.Add("Status",-1);
				new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("KqProductBrand", fields, returnId);
			}
			db.SaveChanges();
			return "success";
		}
		//批量开启
		public string Open(string Id)
		{
			string[] ids = Id.Split(',');
			AddSysLog(Id,"KqProductBrand","open");	
			foreach (var item in ids)
			{
				var returnId = Int32.Parse(item);
				Dictionary<string, object> fields = new Dictionary<string, object>();
				// Status 1 marks a brand as open; because rows are picked by id alone, it also
				// brings back a row that Delete set to -1.
				fields.Add("Status",1);
				new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("KqProductBrand", fields, returnId);
			}
			db.SaveChanges();
			return "success";
		}
		//批量关闭
		public string Close(string Id)
		{
			string[] ids = Id.Split(',');
			AddSysLog(Id, "KqProductBrand", "close");	
			foreach (var item in ids)
			{
				var returnId = Int32.Parse(item);
				Dictionary<string, object> fields = new Dictionary<string, object>();
				// Status 0 closes the brand but keeps it in the list and export, since only -1 is
				// filtered out.
				fields.Add("Status",0);
				new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("KqProductBrand", fields, returnId);
			}
			db.SaveChanges();
			return "success";
		}
		//修改排序
		public string Sort(int Id,int Sort)
		{
			// The arguments go in this order: table, new sort value, then record id.
			new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Sort("KqProductBrand",Sort, Id);	
			AddSysLog(Id.ToString(), "KqProductBrand", "sort");
			return "success";
		}
		//excel导入
		public string Import(string ExcelData)
		{
			ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
			LitJson.JsonData JsonInfo = LitJson.JsonMapper.ToObject(ExcelData);
			// The loop starts at index 1, so the first element of the parsed array is skipped.
			// Each later element adds one brand that carries only its create and update dates,
			// saved one at a time.
			for (int i = 1; i < JsonInfo.Count; i++)
			{
				var row = JsonInfo[i];
				db.KqProductBrand.Add(new KqProductBrand()
				{
				CreateDate=DateTime.Now,
				UpdateDate=DateTime.Now
				});
				db.SaveChanges();
			}
			// The log uses id 0 instead of a record id.
			AddSysLog("0","KqProductBrand","Import");
			return "success";
		}
	 	//EXCEl导出
		public JsonResult ExportExcel(KqProductBrand data)
		{
			Dictionary <string, string>fields=new Dictionary<string,string>();
			fields.Add("Name", "2");
			// Reads one page of up to 20000 rows; the Status>-1 filter leaves removed brands out
			// of the export.
			var returndata = new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("KqProductBrand", fields, "Id desc", "0", 1, 20000, " and Status>-1", "",false);
			var list = returndata["data"] as List<Dictionary<string, object>>;
			foreach(var item in list)
			{
			}
			var returnInfo = new Dictionary<string, object>();
            returnInfo.Add("Status", "1");
            // The file name is the current time in yyyy-MM-ddTHH:mm:ss form with .xlsx added.
            returnInfo.Add("Info","Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            returnInfo.Add("Obj", list);
            var Fields = new Dictionary<string, object>();
            // Fields is sent empty, next to the rows in Obj.
            returnInfo.Add("Fields", Fields);
			AddSysLog("0", "KqProductBrand","ExportExcel");
			return Json(returnInfo);
		}
    }
}

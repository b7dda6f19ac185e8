/*
 * Admin-area CRUD controller for activity enrolment records: page actions fill ViewBag and return
 * views, while the list, export, add, edit and status actions read and write the
 * ActivityEnrolRecord table through AdminContentOther. Status encodes the record state, with 1
 * enabled, 0 disabled and -1 logically deleted, and the list and export queries filter on
 * Status>-1. Every mutating action, including Import and ExportExcel, records an operation log
 * through AddSysLog. The list and export actions replace each row's ActId and UserId with whatever
 * RelationClass returns for those ids before serialising.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using MySystem.Models;
using Library;
using System.Xml.Serialization;

namespace MySystem.Areas.Admin.Controllers
{
	[Area("Admin")]
	[Route("Admin/[controller]/[action]")]
	public class ActivityEnrolRecordController : BaseController
	{
		///<summary>
		///构造函数
		///</summary>
		public ActivityEnrolRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
		{
			// This sets the current request's connection string from "SqlConnStr" on every request,
			// so its raw SQL and AdminContentOther calls use it; other requests are not affected.
			Library.OtherMySqlConn.connstr=Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
		}
		
		///<summary>
		///默认页
		///</summary>
		public IActionResult Index(ActivityEnrolRecord data,string right,string ActId)
		{
			// The page view gets the caller's rights, the right code and the activity id through
			// ViewBag.
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			ViewBag.ActId=ActId;
			string where="";
			if(!string.IsNullOrEmpty(where))
			{
				where=where.TrimEnd(',');
				where=", where: {"+where+"}";
			}
			ViewBag.Condition = where;
			return View();
		}
		
		///<summary>
		///列表数据
		///</summary>
		public JsonResult IndexData (ActivityEnrolRecord data, int page = 1, int limit = 30) {
			// Each key is a record column and each value is a code that IndexData uses for that
			// column's search.
			Dictionary<string, string> searchValue = new Dictionary<string, string>() ;
			searchValue.Add("ActId","1");
			searchValue.Add("CreateDate","3");
			// Asks for page `page` of `limit` rows, newest Id first, excluding rows Delete has
			// marked with Status -1.
			var dict = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("ActivityEnrolRecord", searchValue, "Id desc", "0", page, limit," and Status>-1","*",true);
			List<Dictionary<string, object>> list = dict["data"] as List<Dictionary<string, object>>;
			foreach(Dictionary<string,object> row in list) {
				 // int.Parse throws if a row's ActId or UserId is not an integer, which fails the
				 // whole response.
				 row["ActId"] = RelationClass.GetActivityInfoInfo(int.Parse(row["ActId"].ToString()));
				row["UserId"] = RelationClass.GetUsersInfo(int.Parse(row["UserId"].ToString()));
			}
			return Json(dict);
		}
		
		///<summary>
		///添加页
		///</summary>
		public IActionResult Add(string right,string ActId)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			ViewBag.ActId=ActId;
			return View();
		}

		///<summary>
		///添加方法
		///</summary>
		[HttpPost]
		public string Add(ActivityEnrolRecord data)
		{
			// Only ActId and the three Seo fields are written; any other posted properties are
			// ignored.
			Dictionary<string,object> dict = new Dictionary<string, object>();
			dict.Add("ActId",data.ActId);
			dict.Add("SeoTitle",data.SeoTitle);
			dict.Add("SeoKeyword",data.SeoKeyword);
			dict.Add("SeoDescription",data.SeoDescription);
				// The row is inserted through AdminContentOther, not through the db context, so
				// SaveChanges below commits only what the context itself tracks.
				int result = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Add("ActivityEnrolRecord",dict,0,true);

			//添加操作日志
			AddSysLog(data.Id.ToString(),"ActivityEnrolRecord","add");

			db.SaveChanges();
			return "success";
		}
		
		///<summary>
		///修改页
		///</summary>
		public IActionResult Edit(string right,string ActId, int Id = 0)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			ViewBag.ActId=ActId;
			// An unknown Id yields a new empty record, so the view renders a blank form with Id 0
			// and does not throw.
			var data = db.ActivityEnrolRecord.Where(m => m.Id == Id).FirstOrDefault()??new ActivityEnrolRecord();
			ViewBag.data = data;
			return View();
		}

		///<summary>
		///修改方法
		///</summary>
		[HttpPost]
		public string Edit(ActivityEnrolRecord data)
		{

			// Edit writes the same four columns as Add, keyed by data.Id.
			Dictionary<string,object> dict = new Dictionary<string, object>();
			dict.Add("ActId",data.ActId);
			dict.Add("SeoTitle",data.SeoTitle);
			dict.Add("SeoKeyword",data.SeoKeyword);
			dict.Add("SeoDescription",data.SeoDescription);
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("ActivityEnrolRecord",dict,data.Id);
					

			//添加操作日志
			AddSysLog(data.Id.ToString(),"ActivityEnrolRecord","update");

			db.SaveChanges();
			return "success";
		}
		///<summary>
		///删除方法
		///</summary>
		public string Delete(string Id)
		{
			// Id is a comma-separated list, e.g. "3,5" gives two updates; an empty segment such as
			// the trailing one in "3," makes int.Parse throw.
			string[] arrId = Id.Split(',');
			//添加操作日志
			AddSysLog(Id,"ActivityEnrolRecord","del");
			foreach(string id in arrId) {
				int uid = int.Parse(id);
				//逻辑删除
				Dictionary<string,object> dict = new Dictionary<string, object>();
				// Status -1 hides the row from IndexData and ExportExcel while keeping it in the
				// table.
				dict.Add("Status",-1);
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("ActivityEnrolRecord",dict,uid);
			}
			db.SaveChanges();
			return "success";
		}
		///<summary>
		///启用内容
		///</summary>
		public string Open(string Id)
		{
			// Same flow as Delete but sets Status to 1.
			string[] arrId = Id.Split(',');
			//添加操作日志
			AddSysLog(Id,"ActivityEnrolRecord","open");
			foreach(string id in arrId) {
				int uid = int.Parse(id);
				Dictionary<string,object> dict = new Dictionary<string, object>();
				dict.Add("Status",1);
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("ActivityEnrolRecord",dict,uid);
			}
			db.SaveChanges();
			return "success";
		}
		///<summary>
		///禁用内容
		///</summary>
		public string Close(string Id)
		{
			// Same flow as Delete but sets Status to 0; disabled rows still pass the Status>-1
			// filter and show in lists.
			string[] arrId = Id.Split(',');
			//添加操作日志
			AddSysLog(Id,"ActivityEnrolRecord","close");
			foreach(string id in arrId) {
				int uid = int.Parse(id);
				Dictionary<string,object> dict = new Dictionary<string, object>();
				dict.Add("Status",0);
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("ActivityEnrolRecord",dict,uid);
			}
			db.SaveChanges();
			return "success";
		}
		///<summary>
		///排序
		///</summary>
		public string Sort(int Id,int Sort)
		{
			// Writes the new sort value straight through AdminContentOther, so no SaveChanges call
			// follows.
			new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Sort("ActivityEnrolRecord",Sort,Id);
			//添加操作日志
			AddSysLog(Id.ToString(),"ActivityEnrolRecord","sort");
			return "success";
		}
		///<summary>
		///导入
		///</summary>
		public string Import(string ExcelData)
		{
			// The posted JSON arrives URL-encoded and must be decoded before LitJson can parse it.
			ExcelData=System.Web.HttpUtility.UrlDecode(ExcelData);
			LitJson.JsonData data  = LitJson.JsonMapper.ToObject(ExcelData);
			// Starts at index 1, skipping element 0 of the array, for example a header row.
			for(int i=1;i<data.Count;i++){
				LitJson.JsonData item = (data as LitJson.JsonData)[i];
				//保存到数据库
				db.ActivityEnrolRecord.Add(new ActivityEnrolRecord() {
 CreateDate = DateTime.Now, UpdateDate = DateTime.Now ,
 EnrolMonth = item["报名有效月份"].ToString(),
 EffectStartTime = DateTime.TryParse(item["报名有效开始时间"].ToString(), out DateTime start) ? start : (DateTime?)null,
 EffectEndTime = DateTime.TryParse(item["报名有效结束时间"].ToString(), out DateTime end) ? end : (DateTime?)null
				});
				// Each row is saved on its own, so if a later row throws, the rows before it stay
				// in the database.
				db.SaveChanges();
			}
			//添加操作日志
			AddSysLog("0","ActivityEnrolRecord","Import");
			return "success";
		}
		///<summary>
		///导出Excel
		///</summary>
		public JsonResult ExportExcel(ActivityEnrolRecord data)
		{
			Dictionary<string, string> searchValue = new Dictionary<string, string>() ;
			searchValue.Add("CreateDate","3");
			// The export takes page 1 with a limit of 20000, so at most 20000 rows come back. It
			// keeps disabled rows and leaves out logically deleted ones.
			var dict = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("ActivityEnrolRecord", searchValue, "Id desc", "0", 1, 20000," and Status>-1" ,"ActId,UserId,EnrolMonth,EffectStartTime,EffectEndTime",false);
			//提取data
			List<Dictionary<string, object>> DictionaryData = dict["data"] as List<Dictionary<string, object>>;
			foreach(Dictionary<string,object> row in DictionaryData) {
				 row["ActId"] = RelationClass.GetActivityInfoInfo(int.Parse(row["ActId"].ToString()));
				row["UserId"] = RelationClass.GetUsersInfo(int.Parse(row["UserId"].ToString()));
			}
			var result = new Dictionary<string, object>();
			// Result shape: Status "1", Info holds a timestamped .xlsx file name, Obj holds the
			// rows and Fields maps each column to its header.
			result.Add("Status","1");
			result.Add("Info", "Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
			result.Add("Obj", DictionaryData);
			var fields = new Dictionary<string, object>();
								// Key order sets the export column order, and the values are the
								// headers Import reads back.
								fields.Add("ActId" ,"活动");
				fields.Add("UserId" ,"创客");
				fields.Add("EnrolMonth" ,"报名有效月份");
				fields.Add("EffectStartTime" ,"报名有效开始时间");
				fields.Add("EffectEndTime" ,"报名有效结束时间");

			result.Add("Fields", fields);
			//添加操作日志
			AddSysLog("0","ActivityEnrolRecord","ExportExcel");
			return Json(result);
		}
	}
}

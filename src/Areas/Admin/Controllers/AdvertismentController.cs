/*
 * Serves the admin screens for advertisement records: a list page with its JSON data, add and edit
 * forms, bulk delete, open and close by comma-separated ids, sorting, import and Excel export.
 * Each write goes through Library.AdminContentOther on the BsTables set and is recorded with
 * AddSysLog. Afterwards SetRedis reads the rows again through bsdb and rebuilds the Redis list for
 * the affected column, so it runs after the write and, in most actions, after SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using MySystem;
using System.Data;
using LitJson;
namespace MySystem.Areas.Admin.Controllers
{
	[Area("Admin")]
	[Route("Admin/[controller]/[action]")]
	public class AdvertismentController : BaseController {
		public AdvertismentController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting):base(accessor,logger,setting)
		{
			// This request's connection string is set on every controller construction, before any
			// library call uses it; other requests are not affected.
			Library.OtherMySqlConn.connstr =Library.ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
		}
		
		public IActionResult Index(MySystem.BsModels.Advertisment data,string right)
		{
		
			
			ViewBag.RightInfo = RightInfo;	ViewBag.right = right;	ViewBag.SysUserName = SysUserName;
			string Condition = "";
			
			Condition += "Title:\""+data.Title+"\",";
				
			if(!string.IsNullOrEmpty(Condition))
			{
				Condition=Condition.TrimEnd(',');
				Condition=", where: {"+Condition+"}";
			}
			
			ViewBag.Condition = Condition;
			return View();
		}
		
		public JsonResult IndexData(MySystem.BsModels.Advertisment data,int page=1,int limit=30)
		{
			// Loaded once per request and reused for every row below.
			var ColId = new DictionaryClass().getColDic("003");
			var SearchConditions=new Dictionary<string,string> {
				{"Title","2"},
			};
			// Requests one page ordered by Id descending, with Title searched under mode "2"; page
			// 2 with limit 30 covers rows 31 to 60.
			var rs =new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables).IndexData("Advertisment",SearchConditions,"Id desc","False",page, limit);
			List<Dictionary<string, object>> Dt = rs["data"] as List<Dictionary<string, object>>;
			foreach (var row in Dt)
			{
				// Replaces the raw ColId in each returned row with its display name, so the JSON
				// shows names rather than keys.
				row["ColId"] = new DictionaryClass().getDictionaryNameByKey(ColId,row["ColId"].ToString());
			}
			return Json(rs);
		}
		
		
		public IActionResult Add()
		{
			ViewBag.RightInfo = RightInfo;	ViewBag.right = _accessor.HttpContext.Request.Query["right"];		ViewBag.SysUserName = SysUserName;
			return View();			
		}
		
		[HttpPost]
		public string Add(MySystem.BsModels.Advertisment data)
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Title", data.Title);
			dic.Add("ColId", data.ColId);
			dic.Add("PicPath", data.PicPath);
			dic.Add("Contents", data.Contents);
			dic.Add("Url", data.Url);
			// New records always start with Status 1, whatever the posted data holds.
			dic.Add("Status", 1);
			
		var InsertId = new Library.AdminContentOther(  _accessor.HttpContext,PublicFunction.BsTables).Add("Advertisment",dic);
			
			AddSysLog(data.Id.ToString(), "Advertisment","add");
			bsdb.SaveChanges();
			// Uses the id returned by the insert, so the single-item key is written for the new
			// row as well as the column list.
			SetRedis(data.ColId, InsertId);
			return "success";
		}
		
		public IActionResult Edit(int Id=0)
		{
			ViewBag.RightInfo = RightInfo;	ViewBag.right = _accessor.HttpContext.Request.Query["right"];	ViewBag.SysUserName = SysUserName;
			MySystem.BsModels.Advertisment data = bsdb.Advertisment.FirstOrDefault(m => m.Id == Id) ?? new MySystem.BsModels.Advertisment();
			ViewBag.data = data;
			return View();
		}
		
		[HttpPost]
		public string Edit(MySystem.BsModels.Advertisment data)
		{
			// Status is not included, so editing never changes whether a record is open or closed.
			Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Title", data.Title);
			dic.Add("ColId", data.ColId);
			dic.Add("PicPath", data.PicPath);
			dic.Add("Contents", data.Contents);
			dic.Add("Url", data.Url);
			
			new Library.AdminContentOther( _accessor.HttpContext,PublicFunction.BsTables).Edit("Advertisment",dic,data.Id);
			
			AddSysLog(data.Id.ToString(), "Advertisment","update");
			bsdb.SaveChanges();
			SetRedis(data.ColId, data.Id);
			return "success";
		}
		
		public string Delete(string Id)
		{
			// Id is a comma-separated list such as "3,7", which gives two deletions; any part that
			// is not an integer makes int.Parse throw part way through the loop.
			string[] Ids = Id.Split(',');
			AddSysLog(Id, "Advertisment","del");
			foreach(var item in Ids )
			{
				int intId=int.Parse(item);
				string oldColId="";
				// ColId has to be read before the delete, because the row is gone afterwards; if
				// no row is found, oldColId stays "" and the key Advertisment: is rebuilt.
				MySystem.BsModels.Advertisment data = bsdb.Advertisment.FirstOrDefault(m => m.Id == intId);
				if(data !=null)
				{
					oldColId = data.ColId;
				}
				new Library.AdminContentOther( _accessor.HttpContext,PublicFunction.BsTables).Delete("Advertisment",intId);
				
				SetRedis(oldColId);
			}
			bsdb.SaveChanges();
			return "success";
		}
		
		public string Open(string Id)
		{
			string[] Ids = Id.Split(',');
			AddSysLog(Id, "Advertisment","open");
			// The HashSet keeps each column once, so a column's cache is rebuilt a single time
			// even when several ids share it.
			HashSet<string> colIds = new HashSet<string>();
			foreach(var item in Ids )
			{
				int intId=int.Parse(item);
				Dictionary<string, object> param = new Dictionary<string, object>();
				// Open writes Status 1 for each id; Close, below, writes 0 in the same way.
				param.Add("Status", 1);
				new Library.AdminContentOther( _accessor.HttpContext,PublicFunction.BsTables).Edit("Advertisment", param, intId);
				var data = bsdb.Advertisment.FirstOrDefault(m => m.Id == intId);
				if(data !=null)
				{
					colIds.Add(data.ColId);
				}
			}
			bsdb.SaveChanges();
			// The caches are rebuilt only after SaveChanges, so the rebuilt lists hold the new
			// status values.
			foreach(var colId in colIds)
			{
				SetRedis(colId);
			}
			return "success";
		}
		
		public string Close(string Id)
		{
			string[] Ids = Id.Split(',');
			AddSysLog(Id, "Advertisment","close");
			HashSet<string> colIds = new HashSet<string>();
			foreach(var item in Ids )
			{
				int intId=int.Parse(item);
				Dictionary<string, object> param = new Dictionary<string, object>();
				param.Add("Status", 0);
				new Library.AdminContentOther( _accessor.HttpContext,PublicFunction.BsTables).Edit("Advertisment", param, intId);
				var data = bsdb.Advertisment.FirstOrDefault(m => m.Id == intId);
				if(data !=null)
				{
					colIds.Add(data.ColId);
				}
			}
			bsdb.SaveChanges();
			foreach(var colId in colIds)
			{
				SetRedis(colId);
			}
			return "success";
		}
		
		public string Sort(int Id,int Sort)
		{ 
			// Writes the new Sort value first, so SetRedis orders the column's list by it.
			new Library.AdminContentOther( _accessor.HttpContext,PublicFunction.BsTables).Sort("Advertisment", Sort, Id);
			AddSysLog(Id.ToString(), "Advertisment","sort");
			var data = bsdb.Advertisment.FirstOrDefault(m=> m.Id == Id);
			if(data !=null)
			{
				SetRedis( data.ColId);
			}
			return "success";
		}
		
		public string Import(string ExcelData)
		{
			// The payload arrives URL-encoded and is decoded before LitJson parses it as an array.
			ExcelData = HttpUtility.UrlDecode(ExcelData);
			JsonData ExcelJsonData = JsonMapper.ToObject(ExcelData);
			// Starts at index 1, so element 0 is never imported.
			for(var i=1;i<ExcelJsonData.Count;i++)
			{
				JsonData TrueExcelJsonData = ExcelJsonData[i];
				
				//添加
				MySystem.BsModels.Advertisment data=new MySystem.BsModels.Advertisment();
				data.CreateDate=System.DateTime.Now;
				data.UpdateDate=System.DateTime.Now;
				bsdb.Advertisment.Add(data);
				bsdb.SaveChanges();
			}
			AddSysLog("0", "Advertisment","Import");
			return "success";
		}
		
		public JsonResult ExportExcel(MySystem.BsModels.Advertisment data)
		{
			var SearchConditions=new Dictionary<string,string> {
				{"Title","2"},
			};
			// Exports page 1 with a limit of 20000, so at most 20000 rows are returned, using the
			// same ordering and search mode as IndexData.
			var rs =new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables).IndexData("Advertisment",SearchConditions,"Id desc","False",1, 20000);
			List<Dictionary<string, object>> Dt = rs["data"] as List<Dictionary<string, object>>;
			Dictionary<string, object>rs1 = new Dictionary<string, object>();
			rs1.Add("Status", "1");
			// The file name gets the current time, for example Excel报表-2024-01-05T09:30:00.xlsx.
			rs1.Add("Info", "Excel报表-"+System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
			rs1.Add("Obj", Dt);
			Dictionary<string, object>Fields = new Dictionary<string, object>();
			rs1.Add("Fields", Fields);
			
			AddSysLog("0", "Advertisment","ExportExcel");
			return Json(rs1);
		}
		
		
		/// <summary>
		/// The column list is ordered by Sort descending, then Id descending. Clearing the key
		/// before AddList keeps entries that were deleted or moved out of the column from staying
		/// in the list.
		/// </summary>
		private void SetRedis(string ColId, int Id = 0)
		{
			//设置缓存
			var dt = bsdb.Advertisment.Where(m => m.ColId == ColId).OrderByDescending(m=>m.Sort).ThenByDescending(m=>m.Id).ToList();
			RedisDbconn.Instance.Clear("Advertisment:"+ColId);
			RedisDbconn.Instance.AddList("Advertisment:"+ColId, dt.ToArray());
			if (Id > 0)
			{
				// When the id no longer matches a row, an empty record is stored under the
				// single-item key.
				var result = bsdb.Advertisment.FirstOrDefault(m => m.Id == Id) ?? new MySystem.BsModels.Advertisment();
				RedisDbconn.Instance.Set("Advertisment:" + Id.ToString(), result);
			}
		}
	}
}

/*
 * Admin pages and JSON endpoints for MerchantClass records: list, add, edit, delete, open/close,
 * sort, import, export and a per-merchant dropdown. Writes and the list query go through a fresh
 * AdminContentOther built on the current HttpContext and PublicFunction.MainTables, and
 * db.SaveChanges follows most writes. The edit form and GetSelect read db.MerchantClass directly
 * instead. Batch actions take comma-separated ids and write one AddSysLog entry per request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Library;
using LitJson;
using MySystem.Models;
using Aliyun.OSS;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MerchantClassController:BaseController
    {
		public MerchantClassController(IHttpContextAccessor accessor,Microsoft.Extensions.Logging.ILogger<BaseController> logger, Microsoft.Extensions.Options.IOptions<Setting> setting):base(accessor,logger,setting)
		{
			// Each new controller instance resets the static OtherMySqlConn.connstr from app
			// settings, so this value is shared by everything that reads that field.
			OtherMySqlConn.connstr=ConfigurationManager.AppSettings["SqlConnStr"].ToString();			
		}

		#region Index	
		//列表		
		public IActionResult Index(MySystem.Models.MerchantClass data,string right,string MerchantId)
		{
			ViewBag.RightInfo=RightInfo;
			ViewBag.right=right;
			ViewBag.MerchantId=MerchantId;
			string Condition="";
			// The encoder escapes quotes and similar characters so each value stays inside its
			// quoted literal. With ColName "A" and MerchantId "5", the result is `, where:
			// {ColName:"A",MerchantId:"5"}`.
			Condition=Condition+"ColName:\""+JavaScriptEncoder.Default.Encode(data.ColName??"")+"\",";
			Condition=Condition+"MerchantId:\""+JavaScriptEncoder.Default.Encode(MerchantId??"")+"\",";
			
			// Both lines above always append text, so this check is always true here and the
			// trailing comma is always trimmed.
			if(!string.IsNullOrEmpty(Condition))
			{
				Condition=Condition.TrimEnd(',');
				Condition=", where: {"+Condition+"}";
			}

			ViewBag.Condition=Condition;
			return View();
		}
		//数据		
		public JsonResult IndexData(MySystem.Models.MerchantClass data,int page=1,int limit=30)
		{
			Dictionary<string,string> code=new Dictionary<string,string>(); 
			
			// The values "1" and "2" are match codes passed to IndexData. MerchantId and ColName
			// are given different codes, and ExportExcel uses the same entries.
			code.Add("MerchantId","1");
			code.Add("ColName","2");

			AdminContentOther pcc=new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);
			// Results are ordered by "Id desc". With the defaults page=1 and limit=30, the first
			// 30 rows are returned, and the dictionary is serialized as-is.
			Dictionary<string,object> pc=pcc.IndexData("MerchantClass",code, "Id desc", "False",page,limit);

			
			return Json(pc);
		}
		#endregion
		
		#region Add
		//新增		
		public IActionResult Add(string right,string MerchantId)
		{
			ViewBag.RightInfo=RightInfo;
			ViewBag.right=right;
			ViewBag.MerchantId=MerchantId;
			return View();
		}
		//数据		
		[HttpPost]
		public string Add(MySystem.Models.MerchantClass data)
		{
			Dictionary<string,object> pc=new Dictionary<string,object>(); 
			
			pc.Add("MerchantId",data.MerchantId);
			
			pc.Add("ColName",data.ColName);
			
			pc.Add("SeoTitle",data.SeoTitle);
			
			pc.Add("SeoKeyword",data.SeoKeyword);
			
			pc.Add("SeoDescription",data.SeoDescription);
			
			AdminContentOther pcc=new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);
			int ContentId=pcc.Add("MerchantClass", pc,0,true);
			AddSysLog(data.Id.ToString(),"MerchantClass","add");
			db.SaveChanges();
			return "success";	
		}
		#endregion
		
		#region Edit
		//编辑		
		public IActionResult Edit(string right,string MerchantId,int Id = 0)
		{
			ViewBag.RightInfo=RightInfo;
			ViewBag.right=right;
			ViewBag.MerchantId=MerchantId;
			// An unknown or zero Id gives an empty MerchantClass, so the view shows a blank form
			// rather than failing.
			MerchantClass data=db.MerchantClass.Where(m=>m.Id==Id).FirstOrDefault()??new MerchantClass();
			ViewBag.data=data;
			return View();
		}
		//数据		
		[HttpPost]
		public string Edit(MySystem.Models.MerchantClass data)
		{
			Dictionary<string,object> pc=new Dictionary<string,object>(); 
			
			pc.Add("MerchantId",data.MerchantId);
			
			pc.Add("ColName",data.ColName);
			
			pc.Add("SeoTitle",data.SeoTitle);
			
			pc.Add("SeoKeyword",data.SeoKeyword);
			
			pc.Add("SeoDescription",data.SeoDescription);
			AdminContentOther pcc=new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);
			// Only the five listed columns are passed, keyed by data.Id. Status and Sort are
			// changed only by Open, Close and Sort.
			pcc.Edit("MerchantClass", pc,data.Id);
			AddSysLog(data.Id.ToString(),"MerchantClass","update");
			db.SaveChanges();
			return "success";	
		}
		#endregion

		#region Delete
		//删除			
		public string Delete(string Id)
		{
			// int.Parse throws on any empty or non-numeric piece, such as the middle of "3,,4".
			// The log line is written before the loop, and ids before the bad piece have already
			// been passed to Delete.
			string[] arr=Id.Split(',');
			AddSysLog(Id,"MerchantClass","del");
			foreach(string x in arr)
			{
				int num = int.Parse(x); 
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Delete("MerchantClass", num);
			}
			db.SaveChanges();
			return "success";	
		}
		#endregion
		
		#region Open
		//开启			
		public string Open(string Id)
		{
			string[] arr=Id.Split(',');
			AddSysLog(Id,"MerchantClass","open");
			foreach(string x in arr)
			{
				int num = int.Parse(x); 
				Dictionary<string,object> pcs=new Dictionary<string,object>();
				// Open writes Status 1 and Close writes Status 0, one Edit call per id, with the
				// same parsing rules as Delete.
				pcs.Add("Status",1);
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("MerchantClass", pcs,num);
			}
			db.SaveChanges();
			return "success";	
		}
		#endregion
		
		#region Close
		//关闭			
		public string Close(string Id)
		{
			string[] arr=Id.Split(',');
			AddSysLog(Id,"MerchantClass","close");
			foreach(string x in arr)
			{
				int num = int.Parse(x); 
				Dictionary<string,object> pcs=new Dictionary<string,object>();
				pcs.Add("Status",0);
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("MerchantClass", pcs,num);
			}
			db.SaveChanges();
			return "success";	
		}
		#endregion
		
		#region Sort
		//排序		
		public string Sort(int Id,int Sort)
		{
			// One row per call: the new Sort value is passed together with its Id.
			new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Sort("MerchantClass", Sort, Id);
			AddSysLog(Id.ToString(),"MerchantClass","sort");
			return "success";	
		}
		#endregion

		#region Import		
		//导入			
		public string Import(string ExcelData)
		{
			// ExcelData arrives URL-encoded and must decode to a JSON array of objects holding the
			// five keys read below.
			ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
			JsonData jd = JsonMapper.ToObject(ExcelData);
			// Starting at 1 skips element 0 of the array, so a one-element array imports nothing.
			for (int i = 1; i < jd.Count; i++)
			{
				JsonData jd2 = jd[i];
				db.MerchantClass.Add(new MySystem.Models.MerchantClass{ 
					CreateDate = DateTime.Now, 
					UpdateDate = DateTime.Now,
					MerchantId = int.Parse(function.CheckInt(jd2["MerchantId"].ToString())),
					ColName = jd2["ColName"].ToString(),
					SeoTitle = jd2["SeoTitle"].ToString(),
					SeoKeyword = jd2["SeoKeyword"].ToString(),
					SeoDescription = jd2["SeoDescription"].ToString()
				});
				
				// Saving inside the loop commits each row on its own. If a later row throws, for
				// example on a missing key, the rows before it remain in the table.
				db.SaveChanges();
			}
			
			AddSysLog("0", "MerchantClass", "Import");
			return "success";	
		}
		#endregion
		
		#region ExportExcel
		//导出Excel			
		public JsonResult ExportExcel(MySystem.Models.MerchantClass data)
		{
			Dictionary<string,string> code=new Dictionary<string,string>(); 
			
			code.Add("MerchantId","1");
			code.Add("ColName","2");

			AdminContentOther pcc=new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);
			// A single page of up to 20000 rows is fetched with the same filter codes as
			// IndexData, so larger result sets are cut off at that count.
			Dictionary<string,object> pc=pcc.IndexData("MerchantClass", code, "Id desc","False",1,20000,"","",false);
			List<Dictionary<string,object>> list=pc["data"] as List<Dictionary<string,object>>;
			Dictionary<string,object> jsons=new Dictionary<string,object>();
			jsons.Add("Status","1");
			// Info carries the suggested file name, stamped with the current time to the second.
			jsons.Add("Info","Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
			jsons.Add("Obj",list);
			Dictionary<string,object> dic=new Dictionary<string,object>();
			// Fields is sent as an empty object.
			jsons.Add("Fields",dic);
			AddSysLog("0","MerchantClass","ExportExcel");
			return Json(jsons);
		}
		#endregion
		
		#region GetSelect
		//下拉列表		
		public JsonResult GetSelect(int MerchantId)
		{
			// Only classes of the given merchant are returned, highest Sort first and ties broken
			// by newest Id.
			List<MySystem.Models.MerchantClass> list=db.MerchantClass.Where(m => m.MerchantId == MerchantId).OrderByDescending(m =>m.Sort).ThenByDescending(m => m.Id).ToList();
			return Json(list);
		}
		#endregion
	}
}

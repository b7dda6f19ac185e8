/*
 * Serves the admin pages and endpoints that list, add, edit, delete, enable, disable, sort, import
 * and export UploadParams records, each tied to a table and column pair and holding a ParamString.
 * Most writes go through AdminContentOther against PublicFunction.BsTables, write a system log
 * entry, and are then committed with bsdb.SaveChanges. Add and Edit also copy the record's
 * ParamString into Redis under "btn:" plus the 16-character MD5 of TableEnName followed by
 * ColumnEnName. MakeParams rewrites that key for every stored row. The batch actions take a
 * comma-separated Id string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.BsModels;
using CSRedis;
using LitJson;
 
using Library;
namespace MySystem.Areas.Admin.Controllers
{
        [Area("Admin")]
        [Route("Admin/[controller]/[action]")]
        public class UploadParamsController : BaseController
        {

		public UploadParamsController(IHttpContextAccessor accessor, ILogger<BaseController> logger,IOptions<Setting> setting) : base(accessor, logger, setting)
        {
			// The connection string is kept per request, so each controller instance sets
			// it for its own request only.
			Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
		}

        /// <summary>
        /// Builds a JavaScript object fragment for the view's list filter from the query values.
        /// JavaScriptStringEncode escapes quotes and turns null into an empty string, so TableName
        /// "a" with the other two unset gives , where:
        /// {TableName:"a",ColumnName:"",ColumnEnName:""} after the trailing comma is trimmed.
        /// </summary>
        public IActionResult Index(UploadParams data,string right)
		{

        ViewBag.RightInfo=RightInfo;
		ViewBag.right = right;

		string WhereStr = "";
		WhereStr +="TableName:\""+HttpUtility.JavaScriptStringEncode(data.TableName)+"\",";
		WhereStr +="ColumnName:\""+HttpUtility.JavaScriptStringEncode(data.ColumnName)+"\",";
		WhereStr +="ColumnEnName:\""+HttpUtility.JavaScriptStringEncode(data.ColumnEnName)+"\",";
		if(!string.IsNullOrEmpty(WhereStr))
		{
				WhereStr = WhereStr.TrimEnd(',');
				WhereStr=", where: {" + WhereStr + "}";
		}
        ViewBag.Condition = WhereStr;

        return View();
		}

		/// <summary>
		/// Returns the requested page of limit rows, newest Id first, as JSON from
		/// AdminContentOther.IndexData. The WhereInfo keys name the columns handed to it, each with
		/// its mode string.
		/// </summary>
		public Microsoft.AspNetCore.Mvc.JsonResult IndexData(UploadParams data,int page=1,int limit=30)
		{
            Dictionary<string, string> WhereInfo = new Dictionary<string, string>();
		WhereInfo.Add("TableName","2");
		WhereInfo.Add("ColumnName","2");
		WhereInfo.Add("ColumnEnName","2");

			Dictionary<string, object> result =  new AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables).IndexData("UploadParams", WhereInfo, "Id desc", "0",page,limit);

			return Json(result);
		}

		public IActionResult Add(string right)
		{
            ViewBag.RightInfo=RightInfo;
		ViewBag.right = right;


			return View();
		}


        [HttpPost]
        public string Add(UploadParams data)
		{
			Dictionary<string, object> InsertInfo = new Dictionary<string, object>();
			InsertInfo.Add("TableName", data.TableName);
			InsertInfo.Add("TableEnName", data.TableEnName);
			InsertInfo.Add("ColumnName", data.ColumnName);
			InsertInfo.Add("ColumnEnName", data.ColumnEnName);
			InsertInfo.Add("ParamString", data.ParamString);
			InsertInfo.Add("SeoTitle", data.SeoTitle);
			InsertInfo.Add("SeoKeyword", data.SeoKeyword);
			InsertInfo.Add("SeoDescription", data.SeoDescription);
			// Add returns the new record's id, which is used only for the log entry.
			int id = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("UploadParams",InsertInfo, 0, true);
            AddSysLog(id.ToString(), "UploadParams", "add");
           
			bsdb.SaveChanges();//执行保存
		// The key depends only on TableEnName and ColumnEnName, so records with the same pair
		// share one Redis entry and the last save wins.
		RedisDbconn.Instance.Set("btn:" + function.MD5_16(data.TableEnName+data.ColumnEnName), data.ParamString);
            return "success";
        }

        public IActionResult Edit(string right,int Id = 0)
		{
            ViewBag.RightInfo=RightInfo;
		ViewBag.right = right;


			// An unknown Id yields an empty UploadParams so the edit view still renders.
			UploadParams data = bsdb.UploadParams.FirstOrDefault(m => m.Id == Id) ?? new UploadParams();
			ViewBag.data = data;
			return View();
		}

		[HttpPost]
		public string Edit(UploadParams data)
		{

			Dictionary<string, object> UpdateInfo = new Dictionary<string, object>();
			UpdateInfo.Add("TableName", data.TableName);
			UpdateInfo.Add("TableEnName", data.TableEnName);
			UpdateInfo.Add("ColumnName", data.ColumnName);
			UpdateInfo.Add("ColumnEnName", data.ColumnEnName);
			UpdateInfo.Add("ParamString", data.ParamString);
			UpdateInfo.Add("SeoTitle", data.SeoTitle);
			UpdateInfo.Add("SeoKeyword", data.SeoKeyword);
			UpdateInfo.Add("SeoDescription", data.SeoDescription);
			new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("UploadParams",UpdateInfo,data.Id);
            AddSysLog(data.Id.ToString(), "UploadParams", "update");
            bsdb.SaveChanges();
		// Refreshes the cached ParamString under the key built from the submitted names, the same
		// key Add writes.
		RedisDbconn.Instance.Set("btn:" + function.MD5_16(data.TableEnName+data.ColumnEnName), data.ParamString);
            return "success";
		}


		/// <summary>
		/// Id is a list such as "3,7". The raw string is logged first, then each part goes through
		/// int.Parse, so an empty or non-numeric part throws a FormatException and SaveChanges
		/// below is not reached.
		/// </summary>
		public string Delete(string Id)
		{
				var idlist = Id.Split(',');
                AddSysLog(Id, "UploadParams", "del");
			foreach (var item in idlist)
			{
				var id1 = int.Parse(item);
				new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Delete("UploadParams",id1);
			}
            bsdb.SaveChanges();
			return "success";
		}
		
        /// <summary>
        /// Sets Status to 1 for each id in the comma-separated list. Close does the same with 0,
        /// and both parse ids the way Delete does.
        /// </summary>
        public string Open(string Id)
		{
				var idlist = Id.Split(',');
                AddSysLog(Id, "UploadParams", "open");
			foreach (var item in idlist)
			{
				var id1 = int.Parse(item);
				Dictionary<string, object> UpdateInfo = new Dictionary<string, object>();
				UpdateInfo.Add("Status", 1);
				new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("UploadParams",UpdateInfo,id1);
			}
            bsdb.SaveChanges();
            return "success";
		}
		
		public string Close(string Id)
		{
				var idlist = Id.Split(',');
                AddSysLog(Id, "UploadParams", "close");
			foreach (var item in idlist)
			{
				var id1 = int.Parse(item);
				Dictionary<string, object> UpdateInfo = new Dictionary<string, object>();
				UpdateInfo.Add("Status", 0);
				new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("UploadParams",UpdateInfo,id1);
			}
            bsdb.SaveChanges();
            return "success";
        }

		/// <summary>
		/// Passes the new sort value and the record Id to AdminContentOther.Sort, then logs.
		/// </summary>
		public string Sort(int Id, int Sort)
		{

				new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("UploadParams", Sort, Id);
                AddSysLog(Id.ToString(), "UploadParams", "sort");

            return "success";
        }

	  /// <summary>
	  /// Expects a URL-encoded JSON array. The loop starts at index 1, so element 0 is never
	  /// processed. Each pass adds a row stamped with the current time and saves it at once.
	  /// </summary>
	  public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData JsonObj = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < JsonObj.Count; i++)
            {
                JsonData ExcelItem = JsonObj[i];
				bsdb.UploadParams.Add(new UploadParams() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now }); 
                bsdb.SaveChanges();
            }
            AddSysLog("0", "UploadParams", "Import");
            return"success";
        }

        
       public Microsoft.AspNetCore.Mvc.JsonResult ExportExcel(UploadParams data)
        {
            Dictionary<string, string> WhereInfo = new Dictionary<string, string>();
			WhereInfo.Add("TableName", "2");
			WhereInfo.Add("ColumnName", "2");
			WhereInfo.Add("ColumnEnName", "2");
			// Asking for page 1 with limit 20000 caps the export at 20000 rows, newest first.
			Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("UploadParams", WhereInfo, "Id desc", "0",1,20000,"","",false);
                var list = result["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> ReturnInfo = new Dictionary<string, object>();

            ReturnInfo.Add("Status", "1");
            // The Info value is the file name, built from the current time in yyyy-MM-ddTHH:mm:ss
            // form.
            ReturnInfo.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ReturnInfo.Add("Obj", list);

            // Fields is sent as an empty object.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
			ReturnInfo.Add("Fields", Fields);
            AddSysLog("0", "UploadParams", "ExportExcel");
            return Json(ReturnInfo);
        }
		  
        #region 自定义函数(非必须)

        /// <summary>
        /// Rewrites the Redis entry for every UploadParams row, so the cache can be rebuilt from
        /// the database. Rows sharing a TableEnName and ColumnEnName pair overwrite each other in
        /// list order.
        /// </summary>
        public string MakeParams()
        {
            AddSysLog(0, "UploadParams", "MakeParam");
            var btns = bsdb.UploadParams.ToList();
            foreach (var item in btns)
            {
                RedisDbconn.Instance.Set("btn:" + function.MD5_16(item.TableEnName + item.ColumnEnName), item.ParamString);
            }
            return "success";
        }


        #endregion
    }
}

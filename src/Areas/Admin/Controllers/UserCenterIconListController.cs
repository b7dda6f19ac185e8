/*
 * Admin-area controller that lists, adds, edits, deletes, opens, closes, reorders, imports and
 * exports UserCenterIconList records. Listing and most writes go through a
 * Library.AdminContentOther built per call from the current HttpContext and
 * PublicFunction.MainTables. Loading the edit form, Import and the cache rebuild use the db
 * context inherited from BaseController instead. Every write except Import ends with SetRedis,
 * which rebuilds the Redis list "UserCenterIconList" from the database. Delete does not remove
 * rows: it sets Status to -1, and listing, export and the cache all leave such rows out.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Microsoft.AspNetCore.Http.Extensions;


namespace MySystem.Areas.Admin.Controllers
{
	[Area("Admin")]
	[Route("Admin/[controller]/[action]")]
	public class UserCenterIconListController : BaseController
	{
		public UserCenterIconListController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
		{
			// This request's connection string is set every time the controller is
			// constructed; other requests are not affected.
			Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
		}

		/// <summary>
		/// Only passes the permission info and the right string to the view; this action loads no
		/// rows.
		/// </summary>
		public IActionResult Index(UserCenterIconList data, string right)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			return View();
		}

		public JsonResult IndexData(UserCenterIconList data , int page = 1, int limit = 30)
		{
			// The keys Title and Url name the columns IndexData may search on; the "1" values are
			// passed on as they are.
			Dictionary<string,string> filter = new Dictionary<string,string>() ;
			filter.Add("Title" , "1");
			filter.Add("Url" , "1");
			// Begins with " and" so it can follow the main condition, keeping soft-deleted rows
			// (Status -1) out of the page.
			string where = " and Status>-1";
            // Defaults give page 1 with 30 rows, newest Id first; the whole result dictionary,
            // including its "data" entry, is returned as JSON.
            var search = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(
				tableCode: "UserCenterIconList",
				fieldsSearch: filter,
				orderBy: "Id desc",
				flag: "0",
				page: page,
                limit: limit,
                extraWhere: where,
                "*",
                true);

			List<Dictionary<string, object>> list = search["data"] as List<Dictionary<string, object>>;

            return Json(search);
		}

		public IActionResult Add(string right)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			return View();
		}
		[HttpPost]
		public string Add(UserCenterIconList data)
		{
			// Only these six columns are written, so Id, Status, Sort and dates posted with the
			// form are ignored here.
			Dictionary<string,object> parem = new Dictionary<string, object>() ;
			parem.Add("Icon", data.Icon);
			parem.Add("Title", data.Title);
			parem.Add("Url", data.Url);
			parem.Add("SeoTitle", data.SeoTitle);
			parem.Add("SeoKeyword", data.SeoKeyword);
			parem.Add("SeoDescription", data.SeoDescription);
			int rtInt = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add(
				tableCode: "UserCenterIconList",
				fields: parem,
				id: 0,
				true);

			AddSysLog(data.Id.ToString(), "UserCenterIconList", "add");
			db.SaveChanges();
			// Runs after the row is written so the rebuilt cache includes it.
			SetRedis();
			return "success";
		}

		public IActionResult Edit(string right, int Id=0)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			// An unknown Id, or the default 0, yields a blank entity so the view still renders an
			// empty form.
			UserCenterIconList data = db.UserCenterIconList.FirstOrDefault(m=>m.Id==Id)??new UserCenterIconList();

			ViewBag.data = data;
			return View();
		}
		[HttpPost]
		public string Edit(UserCenterIconList data)
		{
			Dictionary<string,object> parem = new Dictionary<string, object>() ;
			parem.Add("Icon", data.Icon);
			parem.Add("Title", data.Title);
			parem.Add("Url", data.Url);
			parem.Add("SeoTitle", data.SeoTitle);
			parem.Add("SeoKeyword", data.SeoKeyword);
			parem.Add("SeoDescription", data.SeoDescription);
			// Overwrites the same six columns on the row with data.Id; any field left empty in the
			// form is written as null.
			new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
			tableCode: "UserCenterIconList",
				fields: parem,
				id: data.Id);
            AddSysLog(data.Id.ToString(), "UserCenterIconList", "update");
            db.SaveChanges();
			SetRedis();
            return "success";
		}

		public string Delete(string Id)
		{
            // Id is a comma-separated list: "3,7" gives two Edit calls that set Status -1 on rows
            // 3 and 7. int.Parse throws on a piece that is empty or not numeric, such as the
            // trailing piece of "3,", after the log entry and any earlier rows have already been
            // written.
            string[] values = Id.Split(',');
            // One log entry covers the whole list, not one per row.
            AddSysLog(Id, "UserCenterIconList", "del");
            foreach (var item in values)
            {
                int id = int.Parse(item);
			    Dictionary<string,object> parem = new Dictionary<string, object>() ;
			    parem.Add("Status", -1);
			    new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
				    tableCode: "UserCenterIconList",
				    fields: parem,
				    id: id);

            }

			db.SaveChanges();
			SetRedis();
			return "success";
		}

		/// <summary>
		/// Same flow as Delete, but sets Status 1, which keeps the row in listings and the cache.
		/// </summary>
		public string Open(string Id)
		{
            string[] values = Id.Split(',');
            AddSysLog(Id, "UserCenterIconList", "open");
            foreach (var item in values)
            {
                int id = int.Parse(item);
			    Dictionary<string,object> parem = new Dictionary<string, object>() ;
			    parem.Add("Status", 1);
			    new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
                    tableCode: "UserCenterIconList",
                    fields: parem,
                    id: id);
            }
			db.SaveChanges();
			SetRedis();
			return "success";
		}

		/// <summary>
		/// Same flow as Open with Status 0; the row stays listed and cached because only -1 is
		/// filtered out.
		/// </summary>
		public string Close(string Id)
		{
            string[] values = Id.Split(',');
            AddSysLog(Id, "UserCenterIconList", "close");
            foreach (var item in values)
            {
                int id = int.Parse(item);
			    Dictionary<string,object> parem = new Dictionary<string, object>() ;
			    parem.Add("Status", 0);
			    new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
				    tableCode: "UserCenterIconList",
				    fields: parem,
				    id: id);
            }
			db.SaveChanges();
			SetRedis();
			return "success";
		}

		public string Sort(int Id, int Sort)
		{
			// SetRedis orders by Sort descending, so a larger value moves the row toward the front
			// of the cached list.
			new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserCenterIconList", Sort, Id);
			AddSysLog(Id.ToString(), "UserCenterIconList", "sort");
			SetRedis();
			return "success";
		}
		public string Import(string ExcelData)
		{
			// The posted text is URL-decoded, then parsed as a JSON array whose element 0 is
			// skipped; each later element supplies the six named fields.
			ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
			LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);
			for (int i = 1; i < jsonData.Count; i++)
			{
				LitJson.JsonData rowValue = jsonData[i];
				UserCenterIconList data = new UserCenterIconList()
				{
					CreateDate=DateTime.Now,
					UpdateDate=DateTime.Now,
					Icon=rowValue["Icon"].ToString(),
					Title=rowValue["Title"].ToString(),
					Url=rowValue["Url"].ToString(),
					SeoTitle=rowValue["SeoTitle"].ToString(),
					SeoKeyword=rowValue["SeoKeyword"].ToString(),
					SeoDescription=rowValue["SeoDescription"].ToString(),
				};

				db.UserCenterIconList.Add(data);
				// Saving per row means the rows before a failing one stay stored. This loop does
				// not refresh the Redis list.
				db.SaveChanges();
			}
			AddSysLog("0", "UserCenterIconList", "Import");
			return "success";
		}
		public JsonResult ExportExcel(UserCenterIconList data)
		{
			Dictionary<string, string> filter = new Dictionary<string, string>();
			filter.Add("Title" , "1");
			filter.Add("Url" , "1");
			string where = " and Status>-1";
			// Same filter and Status condition as IndexData, but a single page of up to 20000
			// rows.
			var search = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(
				tableCode: "UserCenterIconList",
				fieldsSearch: filter,
				orderBy: "Id desc",
				flag: "0",
				page: 1,
				limit: 20000,
				extraWhere: where,
				"",
				false);

			List<Dictionary<string, object>> list = search["data"] as List<Dictionary<string, object>>;


			// The caller gets Status "1", a timestamped .xlsx file name in Info, the rows in Obj
			// and an empty Fields dictionary.
			Dictionary<string,object> search2 = new Dictionary<string, object>();
			search2.Add("Status", "1");
			search2.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
			search2.Add("Obj", list);
			Dictionary<string, object> fields = new Dictionary<string, object>();
			search2.Add("Fields", fields);
			AddSysLog("0", "UserCenterIconList", "ExportExcel");
			return Json(search2);
		}

		private void SetRedis()
		{
			List<UserCenterIconList> list = db.UserCenterIconList.Where(m=>m.Status>-1).OrderByDescending(m=>m.Sort).ThenByDescending(m=>m.Id).ToList();
			// Clear then AddList replaces the whole cached list, so readers between the two calls
			// can find it empty.
			RedisDbconn.Instance.Clear("UserCenterIconList");
			RedisDbconn.Instance.AddList("UserCenterIconList",list.ToArray());
		}			
	}
}

/*
 * Admin pages and endpoints manage AppVideo records: paged listing, add, edit, soft delete,
 * enable, disable, sort, JSON import and export. Listing and writes go through AdminContentOther
 * on the "AppVideo" table. Status -1 marks a deleted row, 0 a closed one and 1 an open one, and
 * both listing and the cache skip -1. Add, Edit, Delete, Open, Close and Sort end by calling
 * SetRedis, so the Redis list "AppVideo" is rebuilt from the database after each change.
 */
using Library;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
	/// <summary>
	///  数字化转型视频库
	/// </summary>
	[Area("Admin")]
	[Route("Admin/[controller]/[action]")]
	public class AppVideoController : BaseController
	{
		public AppVideoController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
		{
			// The static connection string for OtherMySqlConn is set again each time this
			// controller is constructed.
			OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
		}

		public IActionResult Index(AppVideo data, string right)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			return View();
		}
		public JsonResult IndexData(AppVideo data, int page = 1, int limit = 30)
		{
			Dictionary<string, string> Search = new Dictionary<string, string>();
			Search.Add("Name", "1");
			// Rows that Delete marked with Status -1 are left out of the list.
			string Where = " and Status>-1";
			// Rows come newest Id first and are paged by page and limit, so page 2 with limit 30
			// is rows 31 to 60.
			var data2 = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("AppVideo", Search, "Id desc", "0", page, limit, Where);
			List<Dictionary<string, object>> list = data2["data"] as List<Dictionary<string, object>>;
			foreach (var item in list)
			{

			}
			return Json(data2);
		}

		public IActionResult Add(string right)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			return View();
		}
		[HttpPost]
		public string Add(AppVideo data)
		{
			Dictionary<string, object> DataList = new Dictionary<string, object>();
			DataList.Add("Name", data.Name);
			DataList.Add("BannerPic", data.BannerPic);
			DataList.Add("Remark", data.Remark);
			DataList.Add("SeoTitle", data.SeoTitle);
			DataList.Add("SeoKeyword", data.SeoKeyword);
			DataList.Add("SeoDescription", data.SeoDescription);
			int result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("AppVideo", DataList);
			AddSysLog(data.Id.ToString(), "AppVideo", "add");
			db.SaveChanges();
			SetRedis();
			return "success";
		}

		public IActionResult Edit(string right, int Id = 0)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			// A missing Id, or the default of 0, gives an empty AppVideo, so the view always has
			// an object to bind.
			var data = db.AppVideo.FirstOrDefault(m => m.Id == Id) ?? new AppVideo();
			ViewBag.data = data;
			return View();
		}
		[HttpPost]
		public string Edit(AppVideo data)
		{
			Dictionary<string, object> DataList = new Dictionary<string, object>();
			DataList.Add("Name", data.Name);
			DataList.Add("BannerPic", data.BannerPic);
			DataList.Add("Remark", data.Remark);
			DataList.Add("SeoTitle", data.SeoTitle);
			DataList.Add("SeoKeyword", data.SeoKeyword);
			DataList.Add("SeoDescription", data.SeoDescription);
			new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("AppVideo", DataList, data.Id);
			AddSysLog(data.Id.ToString(), "AppVideo", "update");
			db.SaveChanges();
			SetRedis();
			return "success";
		}
		public string Delete(string Id)
		{
			// Id is a comma-separated list, so "3,7" updates rows 3 and 7. An empty or non-numeric
			// piece such as the trailing one in "3," makes int.Parse throw. The log entry is then
			// already written and earlier ids have gone to Edit, but SaveChanges and SetRedis are
			// not reached.
			string[] id = Id.Split(',');
			AddSysLog(Id, "AppVideo", "del");
			for (int i = 0; i < id.Length; i++)
			{
				int _Id = int.Parse(id[i]);
					Dictionary<string, object> DataList = new Dictionary<string, object>();
					// This is a soft delete: the row stays in the table with Status -1.
					DataList.Add("Status", -1);
					new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("AppVideo", DataList, _Id);
			}
			db.SaveChanges();
			SetRedis();
			return "success";
		}
		public string Open(string Id)
		{
			string[] id = Id.Split(',');
			AddSysLog(Id, "AppVideo", "open");
			for (int i = 0; i < id.Length; i++)
			{
				int _Id = int.Parse(id[i]);
					Dictionary<string, object> DataList = new Dictionary<string, object>();
					// Open and Close only switch Status between 1 and 0, and both values stay
					// visible in the listing.
					DataList.Add("Status", 1);
					new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("AppVideo", DataList, _Id);
			}
			db.SaveChanges();
			SetRedis();
			return "success";
		}
		public string Close(string Id)
		{
			string[] id = Id.Split(',');
			AddSysLog(Id, "AppVideo", "close");
			for (int i = 0; i < id.Length; i++)
			{
				int _Id = int.Parse(id[i]);
					Dictionary<string, object> DataList = new Dictionary<string, object>();
					DataList.Add("Status", 0);
					new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("AppVideo", DataList, _Id);
			}
			db.SaveChanges();
			SetRedis();
			return "success";
		}
		public string Sort(int Id, int Sort)
		{
			// Sort changes the value that SetRedis orders by, so the cache is rebuilt right after
			// it.
			new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("AppVideo", Sort, Id);
			AddSysLog(Id.ToString(), "AppVideo", "sort");
			SetRedis();
			return "success";
		}
		public string Import(string ExcelData)
		{
			// The payload arrives URL-encoded and must be decoded before JsonMapper can parse it.
			ExcelData = HttpUtility.UrlDecode(ExcelData);
			JsonData jsonData = JsonMapper.ToObject(ExcelData);
			// Element 0 is skipped. Each later element creates one AppVideo stamped with the
			// current time and is saved on its own, so a failure partway leaves earlier rows
			// stored.
			for (int i = 1; i < jsonData.Count; i++)
			{
				JsonData jd = jsonData[i];
				AppVideo model = new AppVideo();
				model.CreateDate = DateTime.Now;
				model.UpdateDate = DateTime.Now;
				db.AppVideo.Add(model);
				db.SaveChanges();
			}
			AddSysLog("0", "AppVideo", "Import");
			return "success";
		}
		public JsonResult ExportExcel(AppVideo data)
		{
			Dictionary<string, string> Search = new Dictionary<string, string>();
			Search.Add("Name", "1");
			string Where = " and Status>-1";
			// Export reads a single page of at most 20000 rows under the same filter and order as
			// IndexData.
			var data2 = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("AppVideo", Search, "Id desc", "0", 1, 20000, Where, "", false);
			List<Dictionary<string, object>> list = data2["data"] as List<Dictionary<string, object>>;
			foreach (var item in list)
			{

			}
			Dictionary<string, object> data1 = new Dictionary<string, object>();
			data1.Add("Status", "1");
			// The file name carries a timestamp in yyyy-MM-ddTHH:mm:ss form.
			data1.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
			data1.Add("Obj", list);
			Dictionary<string, object> col = new Dictionary<string, object>();
			data1.Add("Fields", col);
			AddSysLog("0", "AppVideo", "ExportExcel");
			return Json(data1);
		}

		/// <summary>
		/// The key is cleared first, then each row that isn't deleted is appended, ordered by Sort
		/// and then Id, both descending. The cache therefore matches the database in that order,
		/// which is why callers run this after SaveChanges.
		/// </summary>
		private void SetRedis()
		{
			RedisDbconn.Instance.Clear("AppVideo");
			var list = db.AppVideo.Where(m => m.Status > -1).OrderByDescending(m => m.Sort).ThenByDescending(m => m.Id).ToList();
			foreach (var item in list)
			{
				RedisDbconn.Instance.AddList("AppVideo", item);
			}
		}
	}
}

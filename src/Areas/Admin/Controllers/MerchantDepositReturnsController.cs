/*
 * Serves the admin pages and JSON endpoints that list, add, edit, change status, sort, import and
 * export rows of the MerchantDepositReturns table. The list and export actions build a SQL
 * where-fragment from optional merchant and user filters and pass it to AdminContent.IndexData.
 * They then replace each row's MerchantId and UserId with fields looked up from the merchant and
 * user tables. Writes go through AdminContent with a column dictionary, are recorded with
 * AddSysLog, and most end with db.SaveChanges. Status is shared across the actions: 1 reads as
 * normal, 0 as closed, and -1, set by Delete, is excluded from both listing and export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
	/// <summary>
	/// 商户保证金返还
	/// </summary>
	[Area("Admin")]
	[Route("Admin/[controller]/[action]")]
	public class MerchantDepositReturnsController : BaseController
	{
		/// <summary>
		/// 构造
		/// </summary>
		public MerchantDepositReturnsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
			: base(accessor, logger, setting)
		{
			// The connection string lives in a static field, so constructing any instance of this
			// controller rewrites the value shared by every user of OtherMySqlConn.
			Library.OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
		}

		/// <summary>
		/// Doubles each backslash and then each single quote so the value can sit inside a '...'
		/// literal. For example, O'Brien becomes O''Brien and a\b becomes a\\b. Callers only pass
		/// strings already checked to be non-empty.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value.Replace("\\", "\\\\").Replace("'", "''");
		}
		
		/// <summary>
		/// Renders the list page, handing the right parameter and RightInfo to the view unchanged.
		/// </summary>
		public IActionResult Index(MerchantDepositReturns data,string right)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
	      return View();
		}

		public JsonResult IndexData(MerchantDepositReturns data, string MerchantIdMerRealName, string MerchantIdMerchantMobile, string MerchantIdMerIdcardNo, string UserIdRealName, string UserIdMakerCode, int page = 1, int limit = 30)
		{
			// Maps column names to codes; IndexData receives this map together with the default
			// order "Id desc".
			Dictionary<string, string> orders = new Dictionary<string, string>() {
									
			{ "CreateDate", "3" }, 			{ "AlipayAccountNo", "1" }, 			{ "OperateMan", "1" }			};

			// Status>-1 hides rows that Delete has marked -1. Each filter below is appended with
			// AND, so a row must satisfy every filter that was supplied.
			string where = " and Status>-1";
			if(!string.IsNullOrEmpty(MerchantIdMerRealName)){
				where += " and MerchantId in (select Id from PosMerchantInfo where MerRealName='" + EscapeSql(MerchantIdMerRealName) + "')";
			}
			if(!string.IsNullOrEmpty(MerchantIdMerchantMobile)){
				where += " and MerchantId in (select Id from PosMerchantInfo where MerchantMobile='" + EscapeSql(MerchantIdMerchantMobile) + "')";
			}
			if(!string.IsNullOrEmpty(MerchantIdMerIdcardNo)){
				where += " and MerchantId in (select Id from PosMerchantInfo where MerIdcardNo='" + EscapeSql(MerchantIdMerIdcardNo) + "')";
			}
			if(!string.IsNullOrEmpty(UserIdRealName)){
				where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(UserIdRealName) + "')";
			}
			if(!string.IsNullOrEmpty(UserIdMakerCode)){
				where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(UserIdMakerCode) + "')";
			}
			// Unlike ExportExcel, this call selects "*" and passes true as its last argument.
			Dictionary<string, object> result = new AdminContent(_accessor.HttpContext, SystemPublicFuction.dbtables)
			.IndexData("MerchantDepositReturns", orders, "Id desc", "0", page, limit, where, "*", true);

			List<Dictionary<string, object>> _data = result["data"] as List<Dictionary<string, object>>;

			// Each row costs two extra queries, one for the merchant and one for the user, so a
			// page of 30 rows means up to 60 lookups. A missing merchant or user yields a blank
			// object, so its fields come out null and the row is kept.
			foreach (Dictionary<string, object> item in _data)
			{
				int MerchantId = int.Parse(function.CheckInt(item["MerchantId"].ToString()));
				var PosMerchantInfoMerchantId = db.PosMerchantInfo.FirstOrDefault(m=>m.Id==MerchantId) ?? new PosMerchantInfo();
				item["MerchantIdMerRealName"] = PosMerchantInfoMerchantId.MerRealName;
				item["MerchantIdMerchantMobile"] = PosMerchantInfoMerchantId.MerchantMobile;
				item["MerchantIdMerIdcardNo"] = PosMerchantInfoMerchantId.MerIdcardNo;
				// Removing the raw MerchantId and UserId keys leaves only the resolved names and
				// numbers in the JSON.
				item.Remove("MerchantId");
				// Only Status 1 reads 正常; 0 and every other value read 关闭.
				item["StatusName"] = item["Status"].ToString() == "1" ? "正常" : "关闭";
				int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
				var UserIdUserId = db.Users.FirstOrDefault(m=>m.Id==UserId) ?? new Users();
				item["UserIdRealName"] = UserIdUserId.RealName;
				item["UserIdMakerCode"] = UserIdUserId.MakerCode;
				item.Remove("UserId");
			}

			JsonResult json = Json(result);
			return json;
		}

		public IActionResult Add(string right)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
	      return View();
		}

		[HttpPost]
		public string Add(MerchantDepositReturns data)
		{
			// The dictionary keys are the table columns written by AdminContent.Add; Edit sends
			// the same set.
			Dictionary<string, object> dic = new Dictionary<string, object>();			dic.Add("SeoTitle", data.SeoTitle);
			dic.Add("MerchantId", data.MerchantId);
			dic.Add("AlipayAccountNo", data.AlipayAccountNo);
			dic.Add("ReturnAmount", data.ReturnAmount);
			dic.Add("OperateMan", data.OperateMan);
			dic.Add("UserId", data.UserId);
			dic.Add("SeoKeyword", data.SeoKeyword);
			dic.Add("SeoDescription", data.SeoDescription);
			int id = new AdminContent(_accessor.HttpContext, SystemPublicFuction.dbtables).Add("MerchantDepositReturns", dic, 0, true);
			AddSysLog(data.Id.ToString(), "MerchantDepositReturns", "add");
			db.SaveChanges();

		  // The action returns "success" whenever no exception escapes.
		  return "success";
		}

		public IActionResult Edit(string right, int Id = 0)
		{
			ViewBag.RightInfo = RightInfo;
			ViewBag.right = right;
			// An Id that matches no row, including the default 0, yields an empty record, so the
			// view always has an object to bind.
			var data = db.MerchantDepositReturns.FirstOrDefault(m=>m.Id==Id) ?? new MerchantDepositReturns();
			ViewBag.data = data;
	      return View();
		}

		[HttpPost]
		public string Edit(MerchantDepositReturns data)
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();			dic.Add("SeoTitle", data.SeoTitle);
			dic.Add("MerchantId", data.MerchantId);
			dic.Add("AlipayAccountNo", data.AlipayAccountNo);
			dic.Add("ReturnAmount", data.ReturnAmount);
			dic.Add("OperateMan", data.OperateMan);
			dic.Add("UserId", data.UserId);
			dic.Add("SeoKeyword", data.SeoKeyword);
			dic.Add("SeoDescription", data.SeoDescription);
			// Updates the row identified by data.Id using the same column set that Add writes.
			new AdminContent(_accessor.HttpContext, SystemPublicFuction.dbtables).Edit("MerchantDepositReturns", dic, data.Id);
			AddSysLog(data.Id.ToString(), "MerchantDepositReturns", "update");
			db.SaveChanges();

			return "success";
		}

		public string Delete(string Id)
		{
			// Id is a comma-separated list such as "3,7". Each part must parse as an int, so
			// "3,,7" or a trailing comma throws FormatException partway through the loop, after
			// the earlier rows were already edited.
			string[] Ids = Id.Split(new char[] { ',' });
			// The log entry records the raw Id string once, before any row is changed.
			AddSysLog(Id, "MerchantDepositReturns", "del");
			foreach (string item in Ids)
			{
				int _Id = int.Parse(item);
				Dictionary<string, object> dic = new Dictionary<string, object>();
				// This is a soft delete: the row stays in the table, but Status -1 removes it from
				// IndexData and ExportExcel results.
				dic.Add("Status", -1);
				new AdminContent(_accessor.HttpContext, SystemPublicFuction.dbtables).Edit("MerchantDepositReturns", dic, _Id);
			}
			db.SaveChanges();
			return "success";
		}

		public string Open(string Id)
		{
			string[] Ids = Id.Split(new char[] { ',' });
			AddSysLog(Id, "MerchantDepositReturns", "open");
			foreach (string item in Ids)
			{
				int _Id = int.Parse(item);
				Dictionary<string, object> dic = new Dictionary<string, object>();
				// Status 1 is the value the list shows as 正常.
				dic.Add("Status", 1);
				new AdminContent(_accessor.HttpContext, SystemPublicFuction.dbtables).Edit("MerchantDepositReturns", dic, _Id);
			}
			db.SaveChanges();
			return "success";
		}

		public string Close(string Id)
		{
			string[] Ids = Id.Split(new char[] { ',' });
			AddSysLog(Id, "MerchantDepositReturns", "close");
			foreach (string item in Ids)
			{
				int _Id = int.Parse(item);
				Dictionary<string, object> dic = new Dictionary<string, object>();
				// Status 0 shows as 关闭, but unlike -1 the row still appears in the list and
				// export.
				dic.Add("Status", 0);
				new AdminContent(_accessor.HttpContext, SystemPublicFuction.dbtables).Edit("MerchantDepositReturns", dic, _Id);
			}
			db.SaveChanges();
			return "success";
		}

		/// <summary>
		/// 拖动应用排序
		/// </summary>
		public string Sort(int Id, int Sort)
		{
			// Passes the new sort value and the row Id to AdminContent.Sort; unlike the other
			// write actions, this one does not call SaveChanges.
			new AdminContent(_accessor.HttpContext, SystemPublicFuction.dbtables).Sort("MerchantDepositReturns", Sort, Id);
			AddSysLog(Id.ToString(), "MerchantDepositReturns", "sort");
			return "success";
		}

		public string Import(string ExcelData)
		{
			// ExcelData arrives URL-encoded and must decode to a JSON array. Starting i at 1 skips
			// element 0.
			ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
			LitJson.JsonData jsonVal = LitJson.JsonMapper.ToObject(ExcelData);
			for (int i = 1; i < jsonVal.Count; i++)
			{
				LitJson.JsonData valItem = jsonVal[i];
				// Each new row gets only the two timestamps. SaveChanges runs once per row, so a
				// failure midway leaves the earlier rows stored.
				db.MerchantDepositReturns.Add(new MerchantDepositReturns
				{
					CreateDate = DateTime.Now,
					UpdateDate = DateTime.Now,
				});
				db.SaveChanges();
			}

			AddSysLog("0", "MerchantDepositReturns", "Import");
			return "success";
		}

		/// <summary>
		/// 导出Excel报表
		/// </summary>
		public JsonResult ExportExcel(MerchantDepositReturns data, string MerchantIdMerRealName, string MerchantIdMerchantMobile, string MerchantIdMerIdcardNo, string UserIdRealName, string UserIdMakerCode)
		{
			Dictionary<string, string> orders = new Dictionary<string, string>() {
									
			{ "CreateDate", "3" }, 			{ "AlipayAccountNo", "1" }, 			{ "OperateMan", "1" }			};

			string where = " and Status>-1";
			if(!string.IsNullOrEmpty(MerchantIdMerRealName)){
				where += " and MerchantId in (select Id from PosMerchantInfo where MerRealName='" + EscapeSql(MerchantIdMerRealName) + "')";
			}
			if(!string.IsNullOrEmpty(MerchantIdMerchantMobile)){
				where += " and MerchantId in (select Id from PosMerchantInfo where MerchantMobile='" + EscapeSql(MerchantIdMerchantMobile) + "')";
			}
			if(!string.IsNullOrEmpty(MerchantIdMerIdcardNo)){
				where += " and MerchantId in (select Id from PosMerchantInfo where MerIdcardNo='" + EscapeSql(MerchantIdMerIdcardNo) + "')";
			}
			if(!string.IsNullOrEmpty(UserIdRealName)){
				where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(UserIdRealName) + "')";
			}
			if(!string.IsNullOrEmpty(UserIdMakerCode)){
				where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(UserIdMakerCode) + "')";
			}
			// Page 1 with a limit of 20000 caps the export at 20000 rows. Status is selected so
			// that StatusName can be computed below.
			Dictionary<string, object> result = new AdminContent(_accessor.HttpContext, SystemPublicFuction.dbtables)
			.IndexData("MerchantDepositReturns", orders, "Id desc", "0", 1, 20000, where, "MerchantId,AlipayAccountNo,ReturnAmount,OperateMan,UserId,Status", false);

			List<Dictionary<string, object>> _data = result["data"] as List<Dictionary<string, object>>;

			foreach (Dictionary<string, object> item in _data)
			{
				int MerchantId = int.Parse(function.CheckInt(item["MerchantId"].ToString()));
				var PosMerchantInfoMerchantId = db.PosMerchantInfo.FirstOrDefault(m => m.Id == MerchantId) ?? new PosMerchantInfo();
				item["MerchantIdMerRealName"] = PosMerchantInfoMerchantId.MerRealName;
				item["MerchantIdMerchantMobile"] = PosMerchantInfoMerchantId.MerchantMobile;
				item["MerchantIdMerIdcardNo"] = PosMerchantInfoMerchantId.MerIdcardNo;
				item.Remove("MerchantId");
				item["StatusName"] = item["Status"].ToString() == "1" ? "正常" : "关闭";
				int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
				var UserIdUserId = db.Users.FirstOrDefault(m=>m.Id==UserId) ?? new Users();
				item["UserIdRealName"] = UserIdUserId.RealName;
				item["UserIdMakerCode"] = UserIdUserId.MakerCode;
				item.Remove("UserId");
			}

			// Status "1" travels with the payload, and Info is a file name stamped with the
			// current time in yyyy-MM-ddTHH:mm:ss form.
			Dictionary<string, object> excel = new Dictionary<string, object>();
			excel.Add("Status", "1");
			excel.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
			excel.Add("Obj", _data);
			// Fields maps row keys to Chinese column headers; Status and StatusName have no entry
			// here.
			Dictionary<string, object> fieldStr = new Dictionary<string, object>();
			fieldStr.Add("MerchantIdMerRealName", "商户商户真实姓名");
			fieldStr.Add("MerchantIdMerchantMobile", "商户商户手机号");
			fieldStr.Add("MerchantIdMerIdcardNo", "商户商户身份证号");			fieldStr.Add("AlipayAccountNo", "支付宝账号");			fieldStr.Add("ReturnAmount", "返还金额");			fieldStr.Add("OperateMan", "操作人");			fieldStr.Add("UserIdRealName", "创客真实姓名");
			fieldStr.Add("UserIdMakerCode", "创客创客编号");
			excel.Add("Fields", fieldStr);

			AddSysLog("0", "MerchantDepositReturns", "ExportExcel");
			JsonResult json = Json(excel);
			return json;
		}
	}
}

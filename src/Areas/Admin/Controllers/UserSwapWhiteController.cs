/*
 * Serves the admin pages and JSON endpoints for the UserSwapWhite table, where each record links a
 * user to a product brand with a remark and a status. The list and the export build the same SQL
 * filter string from the search inputs and fetch rows through AdminContentOther.IndexData. Each
 * row is then enriched with the user's code and name, and with the top user of its ancestor chain,
 * all read through the db context. Writes go through AdminContentOther.Add and Edit with field
 * dictionaries, and each action writes a system log entry. Status -1 marks a removed record, 1 an
 * open one and 0 a closed one; listings hide -1.
 */
using MySystem;
using MySystem.Models;
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
	public class UserSwapWhiteController : BaseController
    {
        public UserSwapWhiteController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This request's connection string is set on every controller construction, from the
            // SqlConnStr app setting; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles each backslash and each single quote so the value can sit inside a quoted SQL
        /// literal built by concatenation; for example O'Neil becomes O''Neil. A null value would
        /// throw, but every caller checks for null or empty first.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Renders the list page; every brand, ordered by Id, is passed to the view as Brands.
        /// </summary>
        public IActionResult Index(UserSwapWhite data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            List<KqProducts> BrandList = db.KqProducts.OrderBy(m => m.Id).ToList();
            ViewBag.Brands = BrandList;
                
            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON; page and limit go straight to IndexData, so by default
        /// this is page 1 with 30 rows.
        /// </summary>
        public JsonResult IndexData(UserSwapWhite data, string MakerCode, string RealName, string StatusSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> Nullable = new Dictionary<string, string>();
			Nullable.Add("BrandId","0");	
			
			// Starting with Status>-1 means rows soft-deleted by Delete (Status -1) never appear,
			// whatever filters are appended after it.
			string WhereStr = " and Status>-1";
			if (!string.IsNullOrEmpty(MakerCode))
            {
				// Filters through a subquery, keeping rows whose user has exactly this code in
				// UserForMakerCode.
				WhereStr+=" and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
			if (!string.IsNullOrEmpty(RealName))
            {
                WhereStr += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            // A non-numeric StatusSelect is dropped rather than rejected, so "abc" lists every
            // non-deleted status; the parsed int is concatenated, so it needs no quoting.
            if (!string.IsNullOrEmpty(StatusSelect) && int.TryParse(StatusSelect, out int StatusVal))
            {
				WhereStr+=" and Status="+StatusVal+"";
            }
			
            Dictionary<string, object> ResultObj = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserSwapWhite", Nullable, "Id desc", "0", page, limit, WhereStr);
            List<Dictionary<string, object>> Info = ResultObj["data"] as List<Dictionary<string, object>>;
            foreach (var item in Info)
            {
                // BrandId is overwritten in place with whatever RelationClass returns for that id,
                // so the JSON carries that value instead of the number.
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));

                int UserId = int.Parse(item["UserId"].ToString());
                // A missing user falls back to an empty Users, leaving MakerCode and RealName null
                // instead of throwing.
                Users Info1 = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = Info1.MakerCode;
                item["RealName"] = Info1.RealName;
                if (!string.IsNullOrEmpty(Info1.ParentNav))
                {
                    // ParentNav is read as a comma-delimited chain of ids whose first id is the
                    // top user. For ",12,,34," trimming gives "12,,34", collapsing the double
                    // comma gives "12,34", and the split yields 12. A non-numeric first element
                    // makes int.Parse throw.
                    int TopId = int.Parse(Info1.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                    Users Info2 = db.Users.Where(m => m.Id == TopId).FirstOrDefault() ?? new Users();
                    item["TopMakerCode"] = Info2.MakerCode;
                    item["TopRealName"] = Info2.RealName;
                }

                // Only status 1 gets the valid label; 0 and every other value get the invalid
                // label.
                item["Status"] = item["Status"].ToString() == "1" ? "有效" : "无效";
            }
            return Json(ResultObj);
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(UserSwapWhite data, string MakerCode)
        {
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            // The posted code is resolved to a user id; an unknown code returns an error text
            // instead of "success", and nothing is written.
            UserForMakerCode Info = db.UserForMakerCode.Where(m => m.MakerCode == MakerCode).FirstOrDefault();
            if (Info == null)
            {
                return "创客编号不存在";
            }
            Fields.Add("UserId", Info.UserId);
            Fields.Add("BrandId", data.BrandId);
            Fields.Add("Remark", data.Remark);
            Fields.Add("Status", data.Status);

            int ResultVal = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserSwapWhite", Fields);
            AddSysLog(data.Id.ToString(), "UserSwapWhite", "add");
            db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Id defaults to 0; when no record matches, an empty record and an empty user give the
        /// view blank data instead of an error.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            UserSwapWhite editData = db.UserSwapWhite.Where(m => m.Id == Id).FirstOrDefault() ?? new UserSwapWhite();
            ViewBag.data = editData;

            Users User1 = db.Users.Where(m => m.Id == editData.UserId).FirstOrDefault() ?? new Users();
            ViewBag.MakerCode = User1.MakerCode;

            return View();
        }
        /// <summary>
        /// Only Remark and Status are written, so the user and brand of an existing record stay
        /// unchanged.
        /// </summary>
        [HttpPost]
        public string Edit(UserSwapWhite data)
        {
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Fields.Add("Remark", data.Remark);
            Fields.Add("Status", data.Status);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapWhite", Fields, data.Id);
            AddSysLog(data.Id.ToString(), "UserSwapWhite", "update");
			
			db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Takes a comma-separated id list such as "3,5" and sets Status -1 on each id, a soft
        /// delete that the list filter hides. The log entry is written before the loop, so it is
        /// recorded even when a later piece, such as the empty one after the comma in "3,5,", makes
        /// int.Parse throw. That exception stops the loop before any later ids are processed.
        /// </summary>
        public string Delete(string Id)
        {      
            string[] IdAry = Id.Split(',');
            AddSysLog(Id, "UserSwapWhite", "del");
            foreach (var item in IdAry)
            {
                int Id1 = int.Parse(item);
                Dictionary<string, object> Fields = new Dictionary<string, object>();
                Fields.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapWhite", Fields, Id1);
            }
            db.SaveChanges();

            return "success";
        }
		/// <summary>
		/// Same loop as Delete, but it sets Status 1, the value the list shows as valid.
		/// </summary>
		public string Open(string Id)
        {      
            string[] IdAry = Id.Split(',');
            AddSysLog(Id, "UserSwapWhite", "open");
            foreach (var item in IdAry)
            {
                int Id1 = int.Parse(item);
                Dictionary<string, object> Fields = new Dictionary<string, object>();
                Fields.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapWhite", Fields, Id1);
            }
            db.SaveChanges();

            return "success";
        }
		/// <summary>
		/// Same loop again, but Status 0 keeps the record visible in the list while showing it as
		/// invalid.
		/// </summary>
		public string Close(string Id)
        {      
			string[] IdAry = Id.Split(',');
            AddSysLog(Id, "UserSwapWhite", "close");
            foreach (var item in IdAry)
            {
                int Id1 = int.Parse(item);
                Dictionary<string, object> Fields = new Dictionary<string, object>();
                Fields.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapWhite", Fields, Id1);
            }
            db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Passes the new sort value straight to AdminContentOther.Sort for record Id; unlike the
        /// other writes, no SaveChanges follows here.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserSwapWhite", Sort, Id);
            AddSysLog(Id.ToString(), "UserSwapWhite", "sort");

            return "success";
        }		

        #region 数据导入导出方法

        /// <summary>
        /// The payload arrives URL-encoded and is decoded, then parsed as a JSON array. Because the
        /// loop starts at 1, element 0 is skipped. Each later element adds one record stamped with
        /// the current time and is saved at once, so a failure midway leaves the earlier rows
        /// stored.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData ImportData = LitJson.JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < ImportData.Count; i++)
            {
                LitJson.JsonData RowData = ImportData[i];
                
                db.UserSwapWhite.Add(new UserSwapWhite
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                db.SaveChanges();
            }

            AddSysLog("0", "UserSwapWhite", "Import");
            return "success";
        }        

        /// <summary>
        /// Takes the same filter inputs as IndexData and builds an identical WHERE string, so the
        /// export matches the rows the list shows.
        /// </summary>
        public JsonResult ExportExcel(UserSwapWhite data, string MakerCode, string RealName, string StatusSelect)
        {
            Dictionary<string, string> Nullable = new Dictionary<string, string>();
			Nullable.Add("BrandId","0");	
			
			string WhereStr = " and Status>-1";
			if (!string.IsNullOrEmpty(MakerCode))
            {
				WhereStr+=" and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
			if (!string.IsNullOrEmpty(RealName))
            {
                WhereStr += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect) && int.TryParse(StatusSelect, out int StatusVal))
            {
				WhereStr+=" and Status="+StatusVal+"";
            }
			
            string Fields = "UserId,BrandId,Remark,Status,Remark";
            // Fetches page 1 with a limit of 20000, so at most 20000 rows are exported; the field
            // list and the false flag are passed on to IndexData.
            Dictionary<string, object> ResultObj = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserSwapWhite", Nullable, "Id desc", "0", 1, 20000, WhereStr, Fields, false);
            List<Dictionary<string, object>> Info = ResultObj["data"] as List<Dictionary<string, object>>;
            foreach (var item in Info)
            {
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));

                int UserId = int.Parse(item["UserId"].ToString());
                Users Info1 = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = Info1.MakerCode;
                item["RealName"] = Info1.RealName;
                if(!string.IsNullOrEmpty(Info1.ParentNav))
                {
                    int TopId = int.Parse(Info1.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                    Users Info2 = db.Users.Where(m => m.Id == TopId).FirstOrDefault() ?? new Users();
                    item["TopMakerCode"] = Info2.MakerCode;
                    item["TopRealName"] = Info2.RealName;
                }

                item["Status"] = item["Status"].ToString() == "1" ? "有效" : "无效";

                // UserId was needed only for the lookups above and is removed so it does not
                // appear in the exported rows.
                item.Remove("UserId");
            }
            
            Dictionary<string, object> Result = new Dictionary<string, object>();
            Result.Add("Status", "1");
            // The suggested file name embeds the current local time in yyyy-MM-ddTHH:mm:ss form.
            Result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Result.Add("Obj", Info);
            // Maps each row key set above to the header text used for it in the export.
            Dictionary<string, object> expFields = new Dictionary<string, object>();
            expFields.Add("MakerCode", "创客编号");
            expFields.Add("RealName", "创客姓名");
            expFields.Add("BrandId", "产品类型");
            expFields.Add("Status", "有效状态");
            expFields.Add("TopMakerCode", "顶级创客编号");
            expFields.Add("TopRealName", "顶级创客名称");
            expFields.Add("Remark", "备注");
            Result.Add("Fields", expFields);

            AddSysLog("0", "UserSwapWhite", "ExportExcel");

            return Json(Result);
        }

        #endregion
    }
}

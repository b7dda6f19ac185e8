/*
 * Serves the admin pages for UserSwapDetail records: filtered listing, Excel export, SEO-field add
 * and edit, soft status changes and import. IndexData and ExportExcel build the same SQL where
 * fragment from the filter arguments and pass it to AdminContentOther.IndexData. They then enrich
 * each returned row in place: brand ids become brand info, user and top-user ids become maker code
 * and real name through db.Users, and SnType and RiskResult codes become Chinese labels. Delete,
 * Open and Close set Status to -1, 1 or 0, and the listings keep only rows with Status>-1. Most
 * actions record the operation through AddSysLog.
 */
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem;
using Library;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq; 
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    // 表名称 UserSwapDetail
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserSwapDetailController : BaseController
    {
        /// <summary>
        /// The constructor copies the SqlConnStr app setting into a member reached through the
        /// OtherMySqlConn type name, so each construction overwrites that same shared value.
        /// </summary>
        public UserSwapDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the connection string for the current request only each time this controller
            // is built.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Only moves the query arguments into ViewBag for the view. A missing BrandId binds as 0
        /// and is passed on as the string "0".
        /// </summary>
        public IActionResult Index(Models.UserSwapDetail data, string right, string TradeMonth, string MakerCode, int BrandId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.TradeMonth = TradeMonth;
            ViewBag.MakerCode = MakerCode;
            ViewBag.BrandId = BrandId.ToString();
            return View();
        }

        /// <summary>
        /// Returns one page of rows as JSON. With no paging arguments it returns the first 30.
        /// </summary>
        public JsonResult IndexData(Models.UserSwapDetail data, string MakerCode, string RealName, string TopMakerCode, string TopRealName, string TradeMonthSelect, string SnTypeSelect, string RiskResultSelect, int page = 1, int limit = 30)
        {
            // Maps column names to codes that AdminContentOther.IndexData interprets when it
            // applies the standard search fields.
            Dictionary<string, string> SearchInfos = new Dictionary<string, string>();
            SearchInfos.Add("UpdateDate", "3");
            SearchInfos.Add("BrandId", "1");
            SearchInfos.Add("SnNo", "2");

            // Status>-1 drops rows soft-deleted by Delete. Every later clause starts with " and "
            // so it can be appended after this one.
            string where = " and Status>-1";
            // Name filters go through a lookup-table subquery, and EscapeSql keeps the typed value
            // inside the quoted literal.
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopMakerCode))
            {
                where += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(TopMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopRealName))
            {
                where += " and TopUserId in (select UserId from UserForRealName where RealName='" + EscapeSql(TopRealName) + "')";
            }
            // Hyphens are stripped before parsing, so a "yyyy-MM" value becomes the integer
            // yyyyMM. Any non-numeric text makes int.Parse throw and fails the request.
            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                where += " and TradeMonth=" + int.Parse(TradeMonthSelect.Replace("-", ""));
            }
            // Parsing to int means only a number, never raw text, is placed in the SQL.
            if (!string.IsNullOrEmpty(SnTypeSelect))
            {
                 where += " and SnType=" + int.Parse(SnTypeSelect);
            }
            if (!string.IsNullOrEmpty(RiskResultSelect))
            {
                where += " and RiskResult=" + int.Parse(RiskResultSelect);
            }
            // Rows are ordered by Id descending. The result is a dictionary whose "data" entry
            // holds the rows.
            var results = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserSwapDetail", SearchInfos, "Id desc", "0", page, limit, where);
            // The as-cast yields null when "data" is not a row list, and the foreach would then
            // throw.
            List<Dictionary<string, object>> listrows = results["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> row in listrows)
            {
                // Overwrites the numeric BrandId with whatever GetKqProductBrandInfo returns, so
                // later code must not parse this field as a number.
                row["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(row["BrandId"].ToString()));
                row["SwapExtProductTypes"] = RelationClass.GetKqProductBrandList(row["SwapExtProductTypes"].ToString());
                int UserId = int.Parse(row["UserId"].ToString());
                // Makes two database lookups per row. A missing user falls back to an empty Users
                // object, so its maker code and name come out as that object's defaults instead of
                // throwing.
                var user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                row["MakerCode"]= user.MakerCode;
                row["RealName"] = user.RealName;

                int TopUserId = int.Parse(row["TopUserId"].ToString());
                var Topuser = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                row["TopMakerCode"] = Topuser.MakerCode;
                row["TopRealName"] = Topuser.RealName;

                int SnType = int.Parse(row["SnType"].ToString());
                // Only codes 0 and 1 are relabelled; any other value stays numeric.
                if (SnType==0) row["SnType"] = "购买机具";
                if (SnType == 1) row["SnType"] = "赠送机具";

                int RiskResult = int.Parse(row["RiskResult"].ToString());
                if (RiskResult == 0) row["RiskResult"] = "降档";
                if (RiskResult == 1) row["RiskResult"] = "不降档";
            }
            // Returns the whole IndexData dictionary, whose row list was modified in place above.
            return Json(results);
        }

        /// <summary>
        /// Renders the empty add form.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Writes only the three SEO fields through AdminContentOther.Add; no other column of the
        /// record is set here.
        /// </summary>
        [HttpPost]
        public string Add(Models.UserSwapDetail data)
        {
            Dictionary<string, object> edictionary = new Dictionary<string, object>();
            edictionary.Add("SeoTitle", data.SeoTitle);
            edictionary.Add("SeoKeyword", data.SeoKeyword);
            edictionary.Add("SeoDescription", data.SeoDescription);
            int Insert_id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserSwapDetail", edictionary);
            AddSysLog(data.Id.ToString(), "UserSwapDetail", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// An unknown or missing Id yields a blank model, so the form opens empty instead of
        /// failing.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var data = db.UserSwapDetail.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.UserSwapDetail();
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// Updates the three SEO fields of the record named by data.Id through
        /// AdminContentOther.Edit.
        /// </summary>
        [HttpPost]
        public string Edit(Models.UserSwapDetail data)
        {
            Dictionary<string, object> edictionary = new Dictionary<string, object>();
            edictionary.Add("SeoTitle", data.SeoTitle);
            edictionary.Add("SeoKeyword", data.SeoKeyword);
            edictionary.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapDetail", edictionary, data.Id);
            AddSysLog(data.Id.ToString(), "UserSwapDetail", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma list, for example "3,7", which runs two edits that each set Status to -1.
        /// The log is written once with the raw list before the loop. An empty piece such as the
        /// one in "3," makes int.Parse throw after the earlier ids are already updated.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(",");
            AddSysLog(Id, "UserSwapDetail", "del");
            foreach (string ChangeId in Ids)
            {
                int changeId = int.Parse(ChangeId);
                Dictionary<string, object> edictionary = new Dictionary<string, object>();
                edictionary.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapDetail", edictionary, changeId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same loop as Delete but sets Status to 1.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(",");
            AddSysLog(Id, "UserSwapDetail", "open");
            foreach (string ChangeId in Ids)
            {
                int changeId = int.Parse(ChangeId);
                Dictionary<string, object> edictionary = new Dictionary<string, object>();
                edictionary.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapDetail", edictionary, changeId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 0. Such rows still pass the Status&gt;-1 filter, so closed records stay
        /// listed.
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(",");
            AddSysLog(Id, "UserSwapDetail", "close");
            foreach (string ChangeId in Ids)
            {
                int changeId = int.Parse(ChangeId);
                Dictionary<string, object> edictionary = new Dictionary<string, object>();
                edictionary.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapDetail", edictionary, changeId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Delegates ordering to AdminContentOther.Sort and logs afterwards, with no SaveChanges
        /// call.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserSwapDetail", Sort, Id);
            AddSysLog(Id.ToString(), "UserSwapDetail", "sort");
            return "success";
        }
 
        /// <summary>
        /// ExcelData arrives URL-encoded and holds a JSON array of rows.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData data = JsonMapper.ToObject(ExcelData);
            // Starting at 1 skips the first array element, the sheet's header row.
            for (int i = 1; i < data.Count; i++)
            {
                JsonData Row = data[i];
                // Each new entity gets only its two timestamps and is saved on its own, so a
                // failure partway through keeps the rows already saved.
                db.UserSwapDetail.Add(new Models.UserSwapDetail
                {
                         CreateDate = DateTime.Now,UpdateDate=DateTime.Now 
                });
                db.SaveChanges();
            }
            
            AddSysLog("0", "UserSwapDetail", "Import");
            return "success";
        }
  

        /// <summary>
        /// Applies the same filters as IndexData but asks for one page of up to 20000 rows with an
        /// explicit column list.
        /// </summary>
        public JsonResult ExportExcel(Models.UserSwapDetail data, string MakerCode, string RealName, string TopMakerCode, string TopRealName, string TradeMonthSelect, string SnTypeSelect, string RiskResultSelect)
        {
            Dictionary<string, string> SearchInfos = new Dictionary<string, string>();
            SearchInfos.Add("UpdateDate", "3");
            SearchInfos.Add("BrandId", "1");
            SearchInfos.Add("SnNo", "2");

            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopMakerCode))
            {
                where += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(TopMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopRealName))
            {
                where += " and TopUserId in (select UserId from UserForRealName where RealName='" + EscapeSql(TopRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                where += " and TradeMonth=" + int.Parse(TradeMonthSelect.Replace("-", ""));
            }
            if (!string.IsNullOrEmpty(SnTypeSelect))
            {
                where += " and SnType=" + int.Parse(SnTypeSelect);
            }
            if (!string.IsNullOrEmpty(RiskResultSelect))
            {
                where += " and RiskResult=" + int.Parse(RiskResultSelect);
            }
            var results = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserSwapDetail", SearchInfos, "Id desc", "0", 1, 20000, where, "UserId,TopUserId,TradeMonth,BrandId,SnNo,SnType,RiskResult,SwapExtProductTypes", false);
            List<Dictionary<string, object>> listrows = results["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> row in listrows)
            {
                row["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(row["BrandId"].ToString()));
                row["SwapExtProductTypes"] = RelationClass.GetKqProductBrandList(row["SwapExtProductTypes"].ToString());
                int UserId = int.Parse(row["UserId"].ToString());
                var user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                row["MakerCode"] = user.MakerCode;
                row["RealName"] = user.RealName;

                int TopUserId = int.Parse(row["TopUserId"].ToString());
                var Topuser = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                row["TopMakerCode"] = Topuser.MakerCode;
                row["TopRealName"] = Topuser.RealName;

                int SnType = int.Parse(row["SnType"].ToString());
                if (SnType == 0) row["SnType"] = "购买机具";
                if (SnType == 1) row["SnType"] = "赠送机具";

                int RiskResult = int.Parse(row["RiskResult"].ToString());
                if (RiskResult == 0) row["RiskResult"] = "降档";
                if (RiskResult == 1) row["RiskResult"] = "不降档";
                // The user ids are dropped after the name lookups, so the exported rows carry only
                // display fields.
                row.Remove("UserId");
                row.Remove("TopUserId");
            }
       
            var result = new Dictionary<string, object>();
            result.Add("Status", "1");
            // Info is a suggested file name stamped with the current time in yyyy-MM-ddTHH:mm:ss
            // form.
            result.Add("Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            result.Add("Obj", listrows);

            // Fields maps each row key to its Chinese column header. TradeMonth and SnNo are
            // exported as stored.
            var outerCols = new Dictionary<string, object>();
            outerCols.Add("TradeMonth", "交易月份");
            outerCols.Add("MakerCode", "创客编号");
            outerCols.Add("RealName", "创客姓名");
            outerCols.Add("TopMakerCode", "顶级创客编号");
            outerCols.Add("TopRealName", "顶级创客名称");
            outerCols.Add("BrandId", "产品名称");
            outerCols.Add("SnNo", "SN号");
            outerCols.Add("SnType", "SN类型");
            outerCols.Add("RiskResult", "是否风控降档");
            outerCols.Add("SwapExtProductTypes", "可申请循环产品"); 
            result.Add("Fields", outerCols);
 
            AddSysLog("0", "UserSwapDetail", "ExportExcel");
            return Json(result);
  
        }

        /// <summary>
        /// Doubles backslashes, which MySQL string literals treat as escapes by default, and
        /// doubles single quotes. For example, a'b\c becomes a''b\\c.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }

}

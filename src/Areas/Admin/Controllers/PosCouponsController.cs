/*
 * Backs the admin pages for PosCoupons: list views, add/edit forms, status switches, import and an
 * Excel export. Filters arrive as request parameters and are turned into a SQL fragment that
 * starts with " and ", so each clause appends to a condition the shared AdminContentOther helper
 * builds. The helper returns a page of rows as dictionaries, and each row then gets display fields
 * from per-row lookups. Writes go through AdminContentOther.Edit or Add and then db.SaveChanges,
 * and every action except Import and ExportExcel logs through AddSysLog before returning the plain
 * string "success".
 */
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PosCouponsController : BaseController
    {
        /// <summary>
        /// Every construction rewrites the static OtherMySqlConn.connstr from the SqlConnStr app
        /// setting, so all code reading that static field shares the value set by the latest
        /// request.
        /// </summary>
        public PosCouponsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Lets free text sit inside a single-quoted SQL literal by doubling backslashes and then
        /// single quotes; for example O'Neil becomes O''Neil. Backslashes are doubled first so the
        /// pass over quotes adds none that would be doubled again.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Checks that every character is an ASCII digit, which lets numeric filters be
        /// concatenated without quotes; "-1" and "1.0" fail. An empty string passes because All
        /// holds on no elements, so callers test IsNullOrEmpty first.
        /// </summary>
        private static bool IsDigits(string value)
        {
            return value.All(c => c >= '0' && c <= '9');
        }

        public IActionResult Index(PosCoupons data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of non-deleted coupons as JSON and swaps the user ids for maker code
        /// and real name.
        /// </summary>
        public JsonResult IndexData(PosCoupons data, string UseDateData, string UserIdMakerCode, string LeaderIdMakerCode, string ExchangeCode, string IsUseSelect, string IsLockSelect, int page = 1, int limit = 30)
        {
            var sort = new Dictionary<string, string>();
            sort.Add("OrderNo", "1");
            // Status -1 is what Delete writes, so this base condition hides soft-deleted rows from
            // the list.
            string str = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // The maker code is matched through the UserForMakerCode table in a subquery.
                str += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(LeaderIdMakerCode))
            {
                str += " and LeaderUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(LeaderIdMakerCode) + "')";
            }
            // Numeric filters are added only when they are all digits; any other value is dropped
            // silently, not rejected.
            if (!string.IsNullOrEmpty(ExchangeCode) && IsDigits(ExchangeCode))
            {
                str += " and ExchangeCode =" + ExchangeCode + "";
            }
            if (!string.IsNullOrEmpty(IsUseSelect) && IsDigits(IsUseSelect))
            {
                str += " and IsUse =" + IsUseSelect + "";
            }
            if (!string.IsNullOrEmpty(IsLockSelect) && IsDigits(IsLockSelect))
            {
                str += " and IsLock=" + IsLockSelect + "";
            }
            if (!string.IsNullOrEmpty(UseDateData))
            {
                // The range must look like "start - end"; with no " - " separator strs[1] is out
                // of range and the request throws. The start gets 00:00:00 and the end 23:59:59 so
                // both whole days are included, e.g. "2020-01-01 - 2020-01-31" covers all of
                // January.
                string[] strs = UseDateData.Split(" - ");
                string time1 = SqlEscape(strs[0]);
                string time2 = SqlEscape(strs[1]);
                str += " and UseDate >='" + time1 + " 00:00:00' and UseDate <='" + time2 + " 23:59:59'";
            }

            // The helper returns a dictionary whose "data" entry holds the rows; page and limit
            // select the page, and the default limit is 30.
            var output = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PosCoupons", sort, "Id desc", "0", page, limit, str, "*", true);
            var list = output["data"] as List<Dictionary<string, object>>;
            foreach (var item in list)
            {
                // CheckInt turns the raw column value into a numeric string before int.Parse. Each
                // row then costs one Users query per id, and an unknown id falls back to an empty
                // Users, so both display fields come out null.
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                var u = db.Users.Where(m => m.Id == UserId)?.FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = u.MakerCode;
                item["UserIdRealName"] = u.RealName;
                // The raw id key is removed so the JSON carries only the display fields.
                item.Remove("UserId");

                int LeaderUserId = int.Parse(function.CheckInt(item["LeaderUserId"].ToString()));
                var u2 = db.Users.Where(m => m.Id == LeaderUserId)?.FirstOrDefault() ?? new Users();
                item["LeaderUserIdMakerCode"] = u2.MakerCode;
                item["LeaderUserIdRealName"] = u2.RealName;
                item.Remove("LeaderUserId");

                // IsUse is parsed without CheckInt, so a null or non-numeric value throws here.
                // Only 0 and 1 get a no/yes label; any other value leaves IsUseName unset.
                int IsUse = int.Parse(item["IsUse"].ToString());
                if (IsUse == 0) item["IsUseName"] = "否";
                if (IsUse == 1) item["IsUseName"] = "是";

                int IsLock = int.Parse(item["IsLock"].ToString());
                if (IsLock == 0) item["IsLockName"] = "否";
                if (IsLock == 1) item["IsLockName"] = "是";
            }
            return Json(output);
        }

        public IActionResult SJQ(PosCoupons data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Works like IndexData but only for coupons with HelpProfitFlag=1. It has no leader filter
        /// and adds the helper-profit status and merchant columns.
        /// </summary>
        public JsonResult SJQData(PosCoupons data, string UseDateData, string UserIdMakerCode, string ExchangeCode, string IsUseSelect, string IsLockSelect, int page = 1, int limit = 30)
        {
            var sort = new Dictionary<string, string>();
            sort.Add("OrderNo", "1");
            string str = " and Status>-1 and HelpProfitFlag=1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                str += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ExchangeCode) && IsDigits(ExchangeCode))
            {
                str += " and ExchangeCode =" + ExchangeCode + "";
            }
            if (!string.IsNullOrEmpty(IsUseSelect) && IsDigits(IsUseSelect))
            {
                str += " and IsUse =" + IsUseSelect + "";
            }
            if (!string.IsNullOrEmpty(IsLockSelect) && IsDigits(IsLockSelect))
            {
                str += " and IsLock=" + IsLockSelect + "";
            }
            if (!string.IsNullOrEmpty(UseDateData))
            {
                string[] strs = UseDateData.Split(" - ");
                string time1 = SqlEscape(strs[0]);
                string time2 = SqlEscape(strs[1]);
                // Unlike IndexData, the start date gets no time suffix, so it is compared as
                // given; only the end is stretched to 23:59:59.
                str += " and UseDate >='" + time1 + "' and UseDate <='" + time2 + " 23:59:59'";
            }

            var output = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PosCoupons", sort, "Id desc", "0", page, limit, str, "*", true);
            var list = output["data"] as List<Dictionary<string, object>>;
            foreach (var item in list)
            {
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                var u = db.Users.Where(m => m.Id == UserId)?.FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = u.MakerCode;
                item["UserIdRealName"] = u.RealName;
                item.Remove("UserId");

                int LeaderUserId = int.Parse(function.CheckInt(item["LeaderUserId"].ToString()));
                var u2 = db.Users.Where(m => m.Id == LeaderUserId)?.FirstOrDefault() ?? new Users();
                item["LeaderUserIdMakerCode"] = u2.MakerCode;
                item["LeaderUserIdRealName"] = u2.RealName;
                item.Remove("LeaderUserId");

                int IsUse = int.Parse(item["IsUse"].ToString());
                if (IsUse == 0) item["IsUseName"] = "否";
                if (IsUse == 1) item["IsUseName"] = "是";

                int IsLock = int.Parse(item["IsLock"].ToString());
                if (IsLock == 0) item["IsLockName"] = "否";
                if (IsLock == 1) item["IsLockName"] = "是";

                int IsSJ = int.Parse(item["HelpProfitFlag"].ToString());
                if (IsSJ == 0) item["IsSJName"] = "否";
                if (IsSJ == 1) item["IsSJName"] = "是";

                int SJUse = int.Parse(item["HelpProfitStatus"].ToString());
                if (SJUse == 0) item["SJUseName"] = "否";
                if (SJUse == 1) item["SJUseName"] = "是";

                // The merchant is looked up by HelpProfitMerchantId. A missing merchant yields an
                // empty PosMerchantInfo, so the cell holds just the "<br />" joiner between empty
                // number and name.
                int HelpProfitMerchantId = int.Parse(function.CheckInt(item["HelpProfitMerchantId"].ToString()));
                var posMerchantInfo = db.PosMerchantInfo.Where(m => m.Id == HelpProfitMerchantId)?.FirstOrDefault() ?? new PosMerchantInfo();
                // Merchant number and name are joined with an HTML line break, which puts them on
                // two lines where the cell is rendered as HTML.
                item["posMerchantInfo"] = posMerchantInfo.MerchantNo + "<br />" + posMerchantInfo.MerchantName;
            }
            return Json(output);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(PosCoupons data)
        {
            var MetaValue = new Dictionary<string, object>
              {
                { "SeoTitle", data.SeoTitle},
                { "SeoKeyword",  data.SeoKeyword },
                { "SeoDescription", data.SeoDescription }
              };

            int id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PosCoupons", MetaValue, 0, true);
            AddSysLog(data.Id.ToString(), "PosCoupons", "add");
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var data = db.PosCoupons.Where(m => m.Id == Id).FirstOrDefault() ?? new PosCoupons();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(PosCoupons data)
        {
            var MetaValue = new Dictionary<string, object>
              {
                { "SeoTitle", data.SeoTitle},
                { "SeoKeyword",  data.SeoKeyword },
                { "SeoDescription", data.SeoDescription }
              };

            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCoupons", MetaValue, data.Id);
            AddSysLog(data.Id.ToString(), "PosCoupons", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Takes a comma-separated id list, e.g. "3,7", and soft-deletes each row by setting Status
        /// to -1, which the list queries then hide. The log entry is written before the loop, so a
        /// bad entry such as a trailing comma makes int.Parse throw after the log call, and rows
        /// edited before it keep their change.
        /// </summary>
        public string Delete(string Id)
        {
            var arr = Id.Split(',');
            AddSysLog(Id, "PosCoupons", "del");
            foreach (string item in arr)
            {
                int id = int.Parse(item);
                var MetaValue = new Dictionary<string, object>
                 {
                   { "Status", -1 }
                 };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCoupons", MetaValue, id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same comma-separated flow as Delete, but it sets Status to 1.
        /// </summary>
        public string Open(string Id)
        {
            var arr = Id.Split(',');
            AddSysLog(Id, "PosCoupons", "open");
            foreach (string item in arr)
            {
                int id = int.Parse(item);
                var MetaValue = new Dictionary<string, object>
                 {
                   { "Status", 1 }
                 };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCoupons", MetaValue, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same comma-separated flow as Delete, but it sets Status to 0. The row stays visible in
        /// the lists because they only hide Status -1.
        /// </summary>
        public string Close(string Id)
        {
            var arr = Id.Split(',');
            AddSysLog(Id, "PosCoupons", "close");
            foreach (string item in arr)
            {
                int id = int.Parse(item);
                var MetaValue = new Dictionary<string, object>
                 {
                   { "Status", 0 }
                 };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCoupons", MetaValue, id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Passes the new sort value to the helper for one row. Unlike the status actions it makes
        /// no db.SaveChanges call.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PosCoupons", Sort, Id);
            AddSysLog(Id.ToString(), "PosCoupons", "sort");
            return "success";
        }
        public string Import(string ExcelData)
        {
            // The payload comes URL-encoded, so it is decoded before LitJson parses it as an
            // array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);

            // The loop starts at index 1, so the first element of the array is never imported.
            for (int i = 1; i < jsonData.Count; i++)
            {
                LitJson.JsonData item = jsonData[i];
                db.PosCoupons.Add(new PosCoupons
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Saving inside the loop commits each row on its own, so a failure partway leaves
                // the earlier rows stored.
                db.SaveChanges();

            }
            AddSysLog("0", "PosCoupons", "Import");

            return "success";

        }

        /// <summary>
        /// Builds an Excel payload from up to 20000 rows of PosCouponOrders that match the given
        /// user and change-kind filters, with user ids replaced by maker code and real name.
        /// </summary>
        public JsonResult ExportExcel(PosCoupons data, string FromUserIdMakerCode, string FromUserIdRealName, string ToUserIdMakerCode, string ToUserIdRealName, string ChangeKindSelect)
        {
            var sort = new Dictionary<string, string>();
            sort.Add("CreateDate", "3");
            sort.Add("OrderNo", "1");
            string str = " and Status>-1";
            if (!string.IsNullOrEmpty(FromUserIdMakerCode))
            {
                str += " and FromUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(FromUserIdMakerCode) + "')";
            }
            // Real-name filters use the UserForRealName table, in the same way the maker-code
            // filters use UserForMakerCode.
            if (!string.IsNullOrEmpty(FromUserIdRealName))
            {
                str += " and FromUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(FromUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdMakerCode))
            {
                str += " and ToUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(ToUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdRealName))
            {
                str += " and ToUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(ToUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ChangeKindSelect) && IsDigits(ChangeKindSelect))
            {
                str += " and ChangeKind=" + ChangeKindSelect + "";
            }

            // Page 1 with limit 20000 fetches everything in one call, capped at 20000 rows; only
            // the listed columns are selected.
            var output = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PosCouponOrders", sort, "Id desc", "0", 1, 20000, str, "FromUserId,ToUserId,OrderNo,BeforeStock,BeforeTotal,BeforeOut,AfterStock,AfterTotal,AfterOut,ChangeCount,ChangeKind", false);

            var list = output["data"] as List<Dictionary<string, object>>;
            foreach (var item in list)
            {
                int FromUserId = int.Parse(function.CheckInt(item["FromUserId"].ToString()));
                var u = db.Users.Where(m => m.Id == FromUserId)?.FirstOrDefault() ?? new Users();
                item["FromUserIdMakerCode"] = u.MakerCode;
                item["FromUserIdRealName"] = u.RealName;
                item.Remove("FromUserId");

                int ToUserId = int.Parse(function.CheckInt(item["ToUserId"].ToString()));
                var u2 = db.Users.Where(m => m.Id == ToUserId)?.FirstOrDefault() ?? new Users();
                item["ToUserIdMakerCode"] = u2.MakerCode;
                item["ToUserIdRealName"] = u2.RealName;
                item.Remove("ToUserId");
            }

            // The response uses Status "1", a file name in Info stamped with the current time, the
            // rows in Obj and a column-to-header map in Fields. Only the keys listed in Fields get
            // a header.
            Dictionary<string, object> excelData = new Dictionary<string, object>();
            excelData.Add("Status", "1");
            excelData.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            excelData.Add("Obj", list);
            Dictionary<string, object> headerObj = new Dictionary<string, object>();
            headerObj.Add("FromUserIdMakerCode", "来源创客创客编号");
            headerObj.Add("FromUserIdRealName", "来源创客真实姓名");
            headerObj.Add("ToUserIdMakerCode", "目标创客创客编号");
            headerObj.Add("ToUserIdRealName", "目标创客真实姓名");
            headerObj.Add("OrderNo", "单号");
            headerObj.Add("BeforeStock", "变更前机具券库存");
            headerObj.Add("BeforeTotal", "变更前机具券总数");
            headerObj.Add("BeforeOut", "变更前机具券使用数");
            headerObj.Add("AfterStock", "变更后机具券库存");
            headerObj.Add("AfterTotal", "变更后机具券总数");
            headerObj.Add("AfterOut", "变更后机具券使用数");
            headerObj.Add("ChangeCount", "变更数量");
            headerObj.Add("ChangeKind", "变更类型");
            excelData.Add("Fields", headerObj);

            AddSysLog("0", "PosCoupons", "ExportExcel");
            return Json(excelData);
        }
    }


}

/*
 * Admin back-office actions for the UserCardForWeChat table: listing, export, create, edit, bulk
 * status changes, sorting and row import. Listing and export build the same SQL where fragment
 * from the filter dropdowns, fetch rows through Library.AdminContent.IndexData, then rewrite each
 * row's Status, CodeType, DateType and MerchantId into display text. Writes go through
 * AdminContent as well, each paired with an AddSysLog entry, and all but Sort then call
 * db.SaveChanges. Status follows one convention throughout: 1 is open, 0 is closed, -1 is deleted,
 * and the Status>-1 filter hides deleted rows from both listing and export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using LitJson;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routed as Admin/UserCardForWeChat/{action}; GET and POST versions of Add and Edit share a
    /// path and are told apart by the HttpPost attribute.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserCardForWeChatController : BaseController
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="accessor"></param>
        /// <param name="logger"></param>
        /// <param name="setting"></param>
        public UserCardForWeChatController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {

        }

        #region 管理员界面
        /// <summary>
        /// Renders the list page without rows of its own, handing the caller's right string and
        /// RightInfo to the view through ViewBag.
        /// </summary>
        public IActionResult Index(UserCardForWeChat data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        public JsonResult IndexData(UserCardForWeChat data, string CodeTypeSelect, string DateTypeSelect, string MerchantIdSelect, int page = 1, int limit = 30)
        {
            // Column names mapped to codes ("1", "3") that AdminContent.IndexData interprets
            // together with the query; ExportExcel repeats the same set so both search the same
            // fields.
            Dictionary<string, string> otherkey = new Dictionary<string, string>();
            otherkey.Add("CardType", "1");
            otherkey.Add("CreateDate", "3");
            otherkey.Add("BrandName", "1");
            otherkey.Add("Title", "1");
            otherkey.Add("Notice", "1");
            // Every clause added below begins with " and ", so the fragment can be appended after
            // whatever condition IndexData builds.
            string where = " and Status>-1";
            
            
            // Backslashes are doubled before single quotes, so the quotes added by the second
            // Replace are not touched again; O'Brien becomes O''Brien, giving " and
            // CodeType='O''Brien'".
            if (!String.IsNullOrEmpty(CodeTypeSelect))
            {
                where += " and CodeType='" + CodeTypeSelect.Replace("\\", "\\\\").Replace("'", "''") + "'";
            }
            
            if (!String.IsNullOrEmpty(DateTypeSelect))
            {
                where += " and DateType='" + DateTypeSelect.Replace("\\", "\\\\").Replace("'", "''") + "'";
            }
            
            int MerchantIdValue;
            // A non-numeric value such as "abc" adds no clause, so the list simply stays
            // unfiltered by merchant; "12" appends " and MerchantId=12".
            if (!String.IsNullOrEmpty(MerchantIdSelect) && Int32.TryParse(MerchantIdSelect, out MerchantIdValue))
            {
                where += " and MerchantId=" + MerchantIdValue;
            }
            
            // Requests the given page, newest first by "Id desc"; the result is a dictionary whose
            // "data" entry is the row list rewritten in place below before the whole dictionary is
            // returned as JSON.
            var OutJson = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserCardForWeChat", otherkey, "Id desc", "0", page, limit, where);

            List<Dictionary<string, object>> list = OutJson["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> dr in list)
            {
                // Only "1" shows as 正常; 0 and any other value show as 关闭, while -1 rows never
                // reach here because of the where filter.
                dr["StatusName"] = dr["Status"].ToString() == "1" ? "正常" : "关闭";
                //点击劵时是否展示更多内容，枚举值为：
                //CODE_TYPE_TEXT：文本
                //CODE_TYPE_BARCODE：一维码
                //CODE_TYPE_QRCODE：二维码
                //CODE_TYPE_ONLY_QRCODE:仅显示二维码
                //CODE_TYPE_ONLY_BARCODE:仅显示一维码
                //CODE_TYPE_NONE:不显示任何码型
                var CodeType = dr["CodeType"].ToString();
                // Each test reads the CodeType captured above rather than dr, so a rewritten value
                // cannot match a later test; an unrecognised code such as "CODE_TYPE_X" is left as
                // raw text, and the empty case maps to itself.
                if (CodeType == "CODE_TYPE_TEXT") dr["CodeType"] = "文本";
                if (CodeType == "CODE_TYPE_BARCODE") dr["CodeType"] = "一维码";
                if (CodeType == "CODE_TYPE_QRCODE") dr["CodeType"] = "二维码";
                if (CodeType == "CODE_TYPE_ONLY_QRCODE") dr["CodeType"] = "仅显示二维码";
                if (CodeType == "CODE_TYPE_ONLY_BARCODE") dr["CodeType"] = "仅显示一维码";
                if (CodeType == "CODE_TYPE_NONE") dr["CodeType"] = "不显示任何码型";
                if (CodeType == "") dr["CodeType"] = "";

                //优惠券有效期的信息
                //DATE_TYPE_FIX_TERM：支持固定时长有效类型
                //DATE_TYPE_FIX_TIME_RANGE：固定日期有效类型
                //DATE_TYPE_PERMANENT：永久有效类型
                var DateType = dr["DateType"].ToString();
                // Same pattern as CodeType: known DateType codes become Chinese labels and
                // anything else stays unchanged.
                if (DateType == "DATE_TYPE_FIX_TERM") dr["DateType"] = "支持固定时长有效类型";
                if (DateType == "DATE_TYPE_FIX_TIME_RANGE") dr["DateType"] = "固定日期有效类型";
                if (DateType == "DATE_TYPE_PERMANENT") dr["DateType"] = "永久有效类型";
                if (DateType == "") dr["DateType"] = "";
                
                // Replaces the numeric MerchantId with whatever RelationClass.GetMerchantInfoInfo
                // returns for it; Int32.Parse throws on empty or non-numeric text, which fails the
                // whole request rather than one row.
                dr["MerchantId"] = RelationClass.GetMerchantInfoInfo(Int32.Parse(dr["MerchantId"].ToString()));
                
                
            }

            return Json(OutJson);
        }

        /// <summary>
        /// Renders the blank create form with the same ViewBag values as Index.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(UserCardForWeChat data)
        {
            // Values keyed by column name; Add and Edit send the same twenty columns, so a new
            // column has to be added to both lists to be saved on create and on update.
            Dictionary<string, object> otherkey = new Dictionary<string, object>();
            otherkey.Add("CardType", data.CardType);
            otherkey.Add("LogoUrl", data.LogoUrl);
            otherkey.Add("CodeType", data.CodeType);
            otherkey.Add("BrandName", data.BrandName);
            otherkey.Add("Title", data.Title);
            otherkey.Add("Color", data.Color);
            otherkey.Add("Notice", data.Notice);
            otherkey.Add("Description", data.Description);
            otherkey.Add("Quantity", data.Quantity);
            otherkey.Add("DateType", data.DateType);
            otherkey.Add("Prerogative", data.Prerogative);
            otherkey.Add("SupplyBonus", data.SupplyBonus);
            otherkey.Add("SupplyBalance", data.SupplyBalance);
            otherkey.Add("EnterName", data.EnterName);
            otherkey.Add("EnterTips", data.EnterTips);
            otherkey.Add("EnterUrl", data.EnterUrl);
            otherkey.Add("MerchantId", data.MerchantId);
            otherkey.Add("SeoTitle", data.SeoTitle);
            otherkey.Add("SeoKeyword", data.SeoKeyword);
            otherkey.Add("SeoDescription", data.SeoDescription);
            
            int Id = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("UserCardForWeChat", otherkey,0);
            AddSysLog(data.Id.ToString(), "UserCardForWeChat", "add");
            db.SaveChanges();

            // Replies with the plain string "success"; an exception in any step above propagates
            // instead of producing a failure string.
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Id defaults to 0; when no row matches, a new empty entity keeps ViewBag.data
            // non-null, so the view renders an empty form.
            UserCardForWeChat data = db.UserCardForWeChat.Where(m => m.Id == Id).FirstOrDefault() ?? new UserCardForWeChat();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(UserCardForWeChat data)
        {
            Dictionary<string, object> otherkey = new Dictionary<string, object>();
            otherkey.Add("CardType", data.CardType);
            otherkey.Add("LogoUrl", data.LogoUrl);
            otherkey.Add("CodeType", data.CodeType);
            otherkey.Add("BrandName", data.BrandName);
            otherkey.Add("Title", data.Title);
            otherkey.Add("Color", data.Color);
            otherkey.Add("Notice", data.Notice);
            otherkey.Add("Description", data.Description);
            otherkey.Add("Quantity", data.Quantity);
            otherkey.Add("DateType", data.DateType);
            otherkey.Add("Prerogative", data.Prerogative);
            otherkey.Add("SupplyBonus", data.SupplyBonus);
            otherkey.Add("SupplyBalance", data.SupplyBalance);
            otherkey.Add("EnterName", data.EnterName);
            otherkey.Add("EnterTips", data.EnterTips);
            otherkey.Add("EnterUrl", data.EnterUrl);
            otherkey.Add("MerchantId", data.MerchantId);
            otherkey.Add("SeoTitle", data.SeoTitle);
            otherkey.Add("SeoKeyword", data.SeoKeyword);
            otherkey.Add("SeoDescription", data.SeoDescription);
            // All twenty columns are sent for row data.Id, so a field left out of the post is sent
            // with the model's default value rather than skipped.
            new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserCardForWeChat", otherkey, data.Id);

            AddSysLog(data.Id.ToString(), "UserCardForWeChat", "update");
            db.SaveChanges();

            var Info = db.UserCardForWeChat.Where(m => m.Id == data.Id).FirstOrDefault() ?? new UserCardForWeChat();

            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list: "3,7" gives two passes, each setting Status to -1 so
            // the row stays in the table but drops out of the Status>-1 listing; the log records
            // the whole list string once.
            string[] arr = Id.Split(',');
            AddSysLog(Id, "UserCardForWeChat", "del");

            foreach (string id in arr)
            {
                // An empty or non-numeric piece, as from a trailing comma in "3,7,", throws here
                // after the earlier ids have already been passed to Edit.
                int Idn = Int32.Parse(id);
                Dictionary<string, object> otherkey = new Dictionary<string, object>();
                otherkey.Add("Status", -1);
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserCardForWeChat", otherkey, Idn);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Same loop as Delete but sets Status to 1, which the list shows as 正常.
        /// </summary>
        public string Open(string Id)
        {
            string[] arr = Id.Split(',');
            AddSysLog(Id, "UserCardForWeChat", "open");
            foreach (string id in arr)
            {
                int Idn = Int32.Parse(id);
                Dictionary<string, object> otherkey = new Dictionary<string, object>();
                otherkey.Add("Status", 1);
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserCardForWeChat", otherkey, Idn);
            }

            db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Same loop with Status 0, which the list shows as 关闭 while the row stays visible.
        /// </summary>
        public string Close(string Id)
        {
            string[] arr = Id.Split(',');
            AddSysLog(Id, "UserCardForWeChat", "close");
            foreach (string id in arr)
            {
                int Idn = Int32.Parse(id);
                Dictionary<string, object> otherkey = new Dictionary<string, object>();
                otherkey.Add("Status", 0);
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserCardForWeChat", otherkey, Idn);
            }
            db.SaveChanges();

            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value and the row id to AdminContent.Sort.
            new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserCardForWeChat", Sort, Id);
            AddSysLog(Id.ToString(), "UserCardForWeChat", "sort");

            return "success";
        }
        #endregion

        #region Import数据导入

        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and must be decoded before LitJson can parse it as a
            // JSON array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jarr = LitJson.JsonMapper.ToObject(ExcelData);
            // Starting at 1 leaves element 0 out, so a 5-element array adds 4 rows, each carrying
            // only CreateDate and UpdateDate; saving inside the loop commits each row on its own,
            // so rows saved before a failure remain.
            for (int i = 1; i < jarr.Count; i++)
            {
                var obj = jarr[i];
                UserCardForWeChat info = new UserCardForWeChat
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                };
                db.UserCardForWeChat.Add(info);
                db.SaveChanges();
            }
            // One log entry with Id "0" covers the whole import.
            AddSysLog("0", "UserCardForWeChat", "Import");

            return "success";
        }

        #endregion

        #region ExportExcel导出数据

        /// <summary>
        /// Takes the same filter parameters as IndexData and builds an identical where fragment, so
        /// the export matches what the list shows.
        /// </summary>
        public JsonResult ExportExcel(UserCardForWeChat data, string CodeTypeSelect, string DateTypeSelect, string MerchantIdSelect)
        {
            Dictionary<string, string> otherkey = new Dictionary<string, string>();
            otherkey.Add("CardType", "1");
            otherkey.Add("CreateDate", "3");
            otherkey.Add("BrandName", "1");
            otherkey.Add("Title", "1");
            otherkey.Add("Notice", "1");
            string where = " and Status>-1";
            if (!String.IsNullOrEmpty(CodeTypeSelect))
            {
                where += " and CodeType='" + CodeTypeSelect.Replace("\\", "\\\\").Replace("'", "''") + "'";
            }

            if (!String.IsNullOrEmpty(DateTypeSelect))
            {
                where += " and DateType='" + DateTypeSelect.Replace("\\", "\\\\").Replace("'", "''") + "'";
            }

            int MerchantIdValue;
            if (!String.IsNullOrEmpty(MerchantIdSelect) && Int32.TryParse(MerchantIdSelect, out MerchantIdValue))
            {
                where += " and MerchantId=" + MerchantIdValue;
            }
            // Fetches a single page of up to 20000 rows in the same order; the trailing "" and
            // false are passed through to IndexData.
            var OutJson = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserCardForWeChat", otherkey, "Id desc", "0", 1, 20000, where,"",false);

            List<Dictionary<string, object>> list = OutJson["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> dr in list)
            {
                dr["StatusName"] = dr["Status"].ToString() == "1" ? "正常" : "关闭";
                //点击劵时是否展示更多内容，枚举值为：
                //CODE_TYPE_TEXT：文本
                //CODE_TYPE_BARCODE：一维码
                //CODE_TYPE_QRCODE：二维码
                //CODE_TYPE_ONLY_QRCODE:仅显示二维码
                //CODE_TYPE_ONLY_BARCODE:仅显示一维码
                //CODE_TYPE_NONE:不显示任何码型
                var CodeType = dr["CodeType"].ToString();
                if (CodeType == "CODE_TYPE_TEXT") dr["CodeType"] = "文本";
                if (CodeType == "CODE_TYPE_BARCODE") dr["CodeType"] = "一维码";
                if (CodeType == "CODE_TYPE_QRCODE") dr["CodeType"] = "二维码";
                if (CodeType == "CODE_TYPE_ONLY_QRCODE") dr["CodeType"] = "仅显示二维码";
                if (CodeType == "CODE_TYPE_ONLY_BARCODE") dr["CodeType"] = "仅显示一维码";
                if (CodeType == "CODE_TYPE_NONE") dr["CodeType"] = "不显示任何码型";
                if (CodeType == "") dr["CodeType"] = "";

                //优惠券有效期的信息
                //DATE_TYPE_FIX_TERM：支持固定时长有效类型
                //DATE_TYPE_FIX_TIME_RANGE：固定日期有效类型
                //DATE_TYPE_PERMANENT：永久有效类型
                var DateType = dr["DateType"].ToString();
                if (DateType == "DATE_TYPE_FIX_TERM") dr["DateType"] = "支持固定时长有效类型";
                if (DateType == "DATE_TYPE_FIX_TIME_RANGE") dr["DateType"] = "固定日期有效类型";
                if (DateType == "DATE_TYPE_PERMANENT") dr["DateType"] = "永久有效类型";
                if (DateType == "") dr["DateType"] = "";
                
                dr["MerchantId"] = RelationClass.GetMerchantInfoInfo(Int32.Parse(dr["MerchantId"].ToString()));
                
            }

            // Response shape: Status "1", Info a file name stamped with the current local time,
            // Obj the rewritten rows, and Fields an empty dictionary.
            Dictionary<string, object> Excel = new Dictionary<string, object>();
            Excel.Add("Status", "1");
            Excel.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Excel.Add("Obj", list);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Excel.Add("Fields", Fields);

            AddSysLog("0", "UserCardForWeChat", "ExportExcel");

            return Json(Excel);
        }
        #endregion
    }
}

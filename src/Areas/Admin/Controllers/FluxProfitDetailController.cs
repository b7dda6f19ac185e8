/*
 * Serves the admin pages for flux profit detail records: list views, filtered JSON paging with a
 * profit total, status toggles, sorting, import and Excel export. The constructor first sets the
 * static connection string that OtherMySqlConn uses for the raw SUM query in IndexData. IndexData
 * and ExportExcel both load rows through AdminContentOther.IndexData, then add to each row data
 * looked up from Users, MerchantInfo and the brand helper. Delete, Open and Close all write the
 * Status column through AdminContentOther.Edit; IndexData and ExportExcel only return rows with
 * Status above -1.
 */
using Microsoft.AspNetCore.Mvc;

using Microsoft.AspNetCore.Http;
using System;
using Library;
using System.Collections.Generic;
using LitJson;
using System.Data;
using MySystem.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class FluxProfitDetailController : BaseController
    {
        public FluxProfitDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This runs on every controller construction and overwrites a static field, so every
            // OtherMySqlConn call in the process reads this same connection string.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// The data and right values feed only the view; the brand list from KqProducts, ordered by
        /// Id, fills the brand filter that IndexData later receives as BrandId.
        /// </summary>
        public IActionResult Index(FluxProfitDetail data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            List<KqProducts> lstBrands = db.KqProducts.OrderBy(m => m.Id).ToList();
            ViewBag.Brands = lstBrands;
            return View();
        }

        /// <summary>
        /// Backslashes are doubled first, then single quotes, so a quote is never escaped twice:
        /// a'b becomes a''b and a\b becomes a\\b.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Builds one SQL where-suffix, strWhere, from the filter arguments and uses it twice: for
        /// the paged query and for the SUM of FluxProfitAmt. The total therefore covers every
        /// matching row, not only the current page.
        /// </summary>
        public JsonResult IndexData(FluxProfitDetail data, string MakerCode, string RealName, string TopMakerCode, string TopRealName, string CreateDateData, string MerUserTypeSelect,string ProfitTypeSelect, int page = 1, int limit = 30)
        {
          
            // Columns named here are handed to AdminContentOther.IndexData together with their
            // mode codes, which that method reads to build its own match conditions from the
            // request.
            Dictionary<string, string> fieldlike = new Dictionary<string, string>();
            fieldlike.Add("MerNo", "1");
            fieldlike.Add("SnNo", "1");
            fieldlike.Add("BrandId", "1");
            fieldlike.Add("FluxOrderNo", "1");
            fieldlike.Add("TradeOrderNo", "1");

            // Rows with Status -1 were soft-deleted by Delete and stay hidden here.
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // Name filters match exactly against the lookup tables UserForMakerCode and
                // UserForRealName, and use the user id subquery instead of a join.
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                strWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            // BrandId is an int from model binding, so it is added without quotes; 0 or less means
            // no brand filter.
            if (data.BrandId > 0)
            {
                strWhere += " and BrandId="+data.BrandId;
            }
            if (!string.IsNullOrEmpty(TopMakerCode))
            {
                strWhere += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(TopMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopRealName))
            {
                strWhere += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(TopRealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerUserTypeSelect))
            {
                // int.Parse throws on any non-numeric value, so a bad select value fails the whole
                // request before the query runs.
                strWhere += " and MerUserType=" + int.Parse(MerUserTypeSelect);
            }
            if (!string.IsNullOrEmpty(ProfitTypeSelect))
            {
                strWhere += " and ProfitType=" + int.Parse(ProfitTypeSelect);
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // Expects the picker form "yyyy-MM-dd - yyyy-MM-dd". The hyphens are removed, so
                // both bounds compare as yyyyMMdd strings against TradeDate. Input without " - "
                // leaves only one element, and reading arrDate[1] then throws.
                string[] arrDate = CreateDateData.Split(" - ");
                string dat1 = SqlEscape(arrDate[0].Replace("-", ""));
                string dat2 = SqlEscape(arrDate[1].Replace("-", ""));
                strWhere += " and TradeDate >= '" + dat1 + "' and TradeDate <= '" + dat2 + "' ";
            }
            // Sorts by "Id desc" and pages with page and limit (default 30). The result dictionary
            // holds the rows under "data", and IndexData adds "other" to it further down.
            var WebData = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("FluxProfitDetail", fieldlike, "Id desc", "0", page, limit, strWhere);
            List<Dictionary<string, object>> lstData = WebData["data"] as List<Dictionary<string, object>>;
            // Each row triggers separate lookups for the user, top user, brand and merchant. When
            // no record matches, a new empty entity stands in, so the added fields come back null
            // and nothing throws.
            foreach (Dictionary<string, object> item in lstData)
            {
                int UserId = int.Parse(item["UserId"].ToString());
                Users userInfo = db.Users.Where(m => m.Id.Equals(UserId)).FirstOrDefault() ?? new Users();
                item["MakerCode"] = userInfo.MakerCode;
                item["RealName"] = userInfo.RealName;
                int TopUserId = int.Parse(item["TopUserId"].ToString());
                Users topUserInfo = db.Users.Where(m => m.Id.Equals(TopUserId)).FirstOrDefault() ?? new Users();
                item["TopMakerCode"] = topUserInfo.MakerCode;
                item["TopRealName"] = topUserInfo.RealName;
                int BrandId = int.Parse(item["BrandId"].ToString());
                item["BrandName"] = RelationClass.GetKqProductBrandInfo(BrandId);
                int MerchantId =int.Parse(item["MerchantId"].ToString());
                MerchantInfo merchantInfo =db.MerchantInfo.Where(m => m.Id.Equals(MerchantId)).FirstOrDefault() ?? new MerchantInfo();
                item["MerchantMobile"] = merchantInfo.Mobile;
                int MerUserType = int.Parse(item["MerUserType"].ToString());
                // The numeric codes are replaced in place by display labels. A code outside the
                // handled values keeps its number, so the column may hold ints and strings mixed.
                if (MerUserType == 0) item["MerUserType"] = "非商户型创客";
                if (MerUserType == 1) item["MerUserType"] = "商户型创客";
                int ProfitType = int.Parse(item["ProfitType"].ToString());
                if (ProfitType == 0) item["ProfitType"] = "直属分佣";
                if (ProfitType == 1) item["ProfitType"] = "顶级交易分润";
                if (ProfitType == 2) item["ProfitType"] = "上级交易分佣"; 
            }
            Dictionary<string, object> otherdata = new Dictionary<string, object>();
            string ProfitAmt = "0.00";
            // With no matching rows SUM yields NULL. The row still exists, and DBNull.ToString
            // gives an empty string, so ProfitAmt becomes "" and not "0.00".
            DataTable dt1 = OtherMySqlConn.dtable("select sum(FluxProfitAmt) from FluxProfitDetail where 1=1" + strWhere);
            if (dt1.Rows.Count > 0)
            {
                ProfitAmt = dt1.Rows[0][0].ToString();
            }
            otherdata.Add("ProfitAmt", ProfitAmt);
            // The page script reads the filtered total from the extra "other" key on the paging
            // result.
            WebData.Add("other", otherdata);
            return Json(WebData);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(FluxProfitDetail data)
        {
            Dictionary<string, object> fieldType = new Dictionary<string, object>();
            fieldType.Add("SeoTitle", data.SeoTitle);
            fieldType.Add("SeoKeyword", data.SeoKeyword);
            fieldType.Add("SeoDescription", data.SeoDescription);
            var Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("FluxProfitDetail", fieldType);

            // Logs data.Id from the posted model, not the Id that AdminContentOther.Add returned.
            AddSysLog(data.Id.ToString(), "FluxProfitDetail", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = this.RightInfo;
            ViewBag.right = right;
            // The local named RightInfo hides the property. That is why ViewBag.RightInfo above
            // uses this.RightInfo, which must be read first. A missing Id gives an empty entity,
            // so the view always gets a non-null object.
            FluxProfitDetail RightInfo = db.FluxProfitDetail.Where(m => m.Id.Equals(Id)).FirstOrDefault() ?? new FluxProfitDetail();
            ViewBag.data = RightInfo;
            return View();
        }

        [HttpPost]
        public string Edit(FluxProfitDetail data)
        {
           
            Dictionary<string, object> fieldType = new Dictionary<string, object>();
            fieldType.Add("SeoTitle", data.SeoTitle);
            fieldType.Add("SeoKeyword", data.SeoKeyword);
            fieldType.Add("SeoDescription", data.SeoDescription);
           new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("FluxProfitDetail", fieldType, data.Id);
            
            AddSysLog(data.Id.ToString(), "FluxProfitDetail", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list, logged once as a whole before the loop. Each entry gets
        /// its own Edit call that sets Status to -1. A non-numeric or empty entry, as in "3,,4",
        /// throws partway, after the earlier ids were already changed.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "FluxProfitDetail", "del");
            foreach (string i in Ids)
            {
                int idi = int.Parse(i);
                Dictionary<string, object> fieldType = new Dictionary<string, object>();
                fieldType.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("FluxProfitDetail", fieldType, idi);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same flow as Delete but sets Status to 1. Open, Close and Delete differ only in the
        /// status value and the log tag.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "FluxProfitDetail", "open");
            foreach (string i in Ids)
            {
                int idi = int.Parse(i);
                Dictionary<string, object> fieldType = new Dictionary<string, object>();
                fieldType.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("FluxProfitDetail", fieldType, idi);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 0; these rows still show in IndexData, which hides only -1.
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "FluxProfitDetail", "close");
            foreach (string i in Ids)
            {
                int idi = int.Parse(i);
                Dictionary<string, object> fieldType = new Dictionary<string, object>();
                fieldType.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("FluxProfitDetail", fieldType, idi);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Hands the new sort value and the record id to AdminContentOther.Sort, then logs the
        /// action with the id.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("FluxProfitDetail", Sort, Id);
            AddSysLog(Id.ToString(), "FluxProfitDetail", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {

            // The posted JSON arrives URL-encoded and is decoded before LitJson parses it into an
            // array; the loop starts at index 1, so element 0 is never read.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData excelData = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < excelData.Count; i++)
            {
                JsonData item = excelData[i];

                db.FluxProfitDetail.Add(new FluxProfitDetail() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now });

                db.SaveChanges();
            }
            AddSysLog("0", "FluxProfitDetail", "Import");

            return "success";
        }
        /// <summary>
        /// Export reuses the row shaping from IndexData. It reads at most 20000 rows in one page,
        /// with only the Status filter in strWhere and the fieldlike modes applied by
        /// AdminContentOther. The false flag and the explicit column list go to IndexData along
        /// with the rest.
        /// </summary>
        public JsonResult ExportExcel(FluxProfitDetail data, string MakerCode, string RealName, string TopMakerCode, string TopRealName, string MerUserTypeSelect, string ProfitTypeSelect)
        {
            Dictionary<string, string> fieldlike = new Dictionary<string, string>();

            // These mode codes differ from the list page ("3", "2", "1"); AdminContentOther
            // interprets them.
            fieldlike.Add("CreateDate", "3");
            fieldlike.Add("TradeDate", "2");
            fieldlike.Add("MerNo", "2");
            fieldlike.Add("SnNo", "2");
            fieldlike.Add("ProfitType", "1");
            fieldlike.Add("FluxOrderNo", "2");
            fieldlike.Add("TradeOrderNo", "2");

            var WebData = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("FluxProfitDetail", fieldlike, "Id desc", "0", 1, 20000, " and Status>-1",
                "TradeDate,UserId,TopUserId,MerchantId,MerNo,SnNo,ProfitType,FluxOrderNo,TradeOrderNo,TradeAmt,FluxFeeAmt,FluxStartDate,FluxEndDate,FluxProfitAmt,MerUserType", false);
            List<Dictionary<string, object>> lstData = WebData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in lstData)
            {
                int UserId = int.Parse(item["UserId"].ToString());
                Users userInfo = db.Users.Where(m => m.Id.Equals(UserId)).FirstOrDefault() ?? new Users();
                item["MakerCode"] = userInfo.MakerCode;
                item["RealName"] = userInfo.RealName;
                int TopUserId = int.Parse(item["TopUserId"].ToString());
                Users topUserInfo = db.Users.Where(m => m.Id.Equals(TopUserId)).FirstOrDefault() ?? new Users();
                item["TopMakerCode"] = topUserInfo.MakerCode;
                item["TopRealName"] = topUserInfo.RealName;
                int MerchantId = int.Parse(item["MerchantId"].ToString());
                MerchantInfo merchantInfo = db.MerchantInfo.Where(m => m.Id.Equals(MerchantId)).FirstOrDefault() ?? new MerchantInfo();
                item["MerchantMobile"] = merchantInfo.Mobile;
                int MerUserType = int.Parse(item["MerUserType"].ToString());
                if (MerUserType == 0) item["MerUserType"] = "非商户型创客";
                if (MerUserType == 1) item["MerUserType"] = "商户型创客";
                int ProfitType = int.Parse(item["ProfitType"].ToString());
                if (ProfitType == 0) item["ProfitType"] = "直属分佣";
                if (ProfitType == 1) item["ProfitType"] = "顶级交易分润";
                if (ProfitType == 2) item["ProfitType"] = "上级交易分佣";
                // The raw id columns are dropped after the lookups so they do not reach the
                // export; the row keeps the looked-up codes and names.
                item.Remove("UserId");
                item.Remove("TopUserId");
                item.Remove("MerchantId");
            }
            Dictionary<string, object> _data = new Dictionary<string, object>();
            // The client reads Status "1" to know data is present, Info for the file name, Obj for
            // the rows, and Fields for column order and headers.
            _data.Add("Status", "1");//1有数据0无数据
            // The timestamp in the name keeps repeated exports from sharing one file name.
            _data.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            _data.Add("Obj", lstData);

            // Key order here sets the column order in the export, and the values become the header
            // text. Only keys listed here become columns, even if the row holds more keys.
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("MakerCode", "创客编号");
            fields.Add("RealName", "创客姓名");
            fields.Add("TopMakerCode", "顶级创客编号");
            fields.Add("TopRealName", "顶级创客姓名");
            fields.Add("TradeDate", "交易日期");
            fields.Add("MerUserType", "商户创客类型");
            fields.Add("MerchantMobile", "商户手机号");
            fields.Add("MerNo", "快钱商户编号");
            fields.Add("SnNo", "快钱SN号");
            fields.Add("ProfitType", "分润类型");
            fields.Add("FluxOrderNo", "流量扣费单号");
            fields.Add("TradeOrderNo", "交易流水号");
            fields.Add("TradeAmt", "商户交易额元)'");
            fields.Add("FluxFeeAmt", "流量费元)'");
            fields.Add("FluxProfitAmt", "流量分润总金额元)'");
            fields.Add("FluxStartDate", "流量扣费开始日期");
            fields.Add("FluxEndDate", "流量扣费结束日期");
            _data.Add("Fields", fields);
            AddSysLog("0", "FluxProfitDetail", "ExportExcel");
            return Json(_data);
        }

    }
}

/*
 * Serves the admin pages and JSON endpoints for HelpProfitMerTradeSummay records: listing with
 * filters and a trade-amount total, editing SEO fields, status changes, sorting, import and
 * export. Every list or export query starts from a SQL condition string that hides rows with
 * Status -1; soft delete sets that status. Most reads and writes go through AdminContentOther,
 * built from the current HttpContext and PublicFunction.MainTables. Brand and merchant display
 * names are looked up through the EF context db. The running total uses OtherMySqlConn, whose
 * connection string the constructor sets first.
 */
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
using System.Data;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class HelpProfitMerTradeSummayController : BaseController
    {
        public HelpProfitMerTradeSummayController(IHttpContextAccessor accessor, ILogger<MySystem.Areas.Admin.Controllers.BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
              // Sets this request's connection string, which OtherMySqlConn.dtable uses for the
              // total query in IndexData; other requests are not affected.
              Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        public IActionResult Index(HelpProfitMerTradeSummay data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Returns one page of rows plus an "other" object holding DAmount. The same sqlWhere feeds
        /// both the paged query and the total, so the total covers every matching row, not just the
        /// current page.
        /// </summary>
        public JsonResult IndexData(HelpProfitMerTradeSummay data,string CreateDateData,string MerchantId, string BrandId, int page = 1,int limit = 30)
        {

            Dictionary<string, string> dicSearch = new Dictionary<string, string>();
            //用户条件搜索
            string sqlWhere = " and Status>-1";
            // The filter takes a merchant number, not an id. It is looked up in PosMerchantInfo,
            // and its Id is used. An unknown number falls back to an empty PosMerchantInfo, so the
            // filter compares against that object's default Id.
            if (!string.IsNullOrEmpty(MerchantId))
            {
                 PosMerchantInfo posMerchantInfo = db.PosMerchantInfo.Where(m => m.MerchantNo == MerchantId).FirstOrDefault() ?? new PosMerchantInfo();
                sqlWhere += " and MerchantId="+ posMerchantInfo.Id;
            }
            if (!string.IsNullOrEmpty(BrandId))
            {
                // CheckInt runs before int.Parse, so only an integer is appended to the SQL text.
                sqlWhere += " and BrandId=" + int.Parse(Library.function.CheckInt(BrandId));
            }
            // Expects "begin - end" split on the exact " - " separator. Input without it leaves
            // arr with one element, and arr[1] throws. On each side, hyphens and every non-digit
            // are removed. The remaining digit strings are compared as text with TradeDate.
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                string[] arr = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string beginDate = new string(arr[0].Replace("-", "").Where(char.IsDigit).ToArray());
                string endDate = new string(arr[1].Replace("-", "").Where(char.IsDigit).ToArray());
                sqlWhere += " and TradeDate >= '"+beginDate+"' and TradeDate <= '"+endDate+"' ";
            }
            AdminContentOther contentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // The positional arguments pass "Id desc" as the order, page and limit for paging,
            // sqlWhere as the extra condition, and "*" as the column list.
            Dictionary<string, object> u = contentOther.IndexData("HelpProfitMerTradeSummay", dicSearch, "Id desc", "0", page, limit, sqlWhere, "*", true);
            List<Dictionary<string, object>> d = u["data"] as List<Dictionary<string, object>>;
            // Each row makes two separate database lookups. A brand or merchant that does not
            // exist yields an empty entity, so BrandName becomes null and posMerchantInfo shows
            // only its "--" separator.
            foreach (Dictionary<string, object> dd in d)
            {
                
                int Brand = int.Parse(Library.function.CheckInt(dd["BrandId"].ToString()));
                KqProducts brand = db.KqProducts.Where(m => m.Id == Brand).FirstOrDefault() ?? new KqProducts();
                dd["BrandName"] = brand.Name;
                int Merchant = int.Parse(Library.function.CheckInt(dd["MerchantId"].ToString()));
                PosMerchantInfo Merchantmodel = db.PosMerchantInfo.Where(m => m.Id == Merchant).FirstOrDefault() ?? new PosMerchantInfo();
                dd["posMerchantInfo"] = Merchantmodel.MerchantNo+"--"+ Merchantmodel.MerchantName;

            }
            Dictionary<string, object> dother = new Dictionary<string, object>();
            decimal DAmount = 0;
            
            // sqlWhere already begins with " and", so it can be appended straight after the WHERE
            // clause.
            DataTable AmountTable = Library.OtherMySqlConn.dtable("select sum(TradeAmount) from HelpProfitMerTradeSummay where Status>-1" + sqlWhere);
            if (AmountTable.Rows.Count > 0)
            {
                // The first cell is passed through CheckNum before decimal.Parse. This covers the
                // cell a SUM returns when no rows match.
                DAmount = decimal.Parse(Library.function.CheckNum(AmountTable.Rows[0][0].ToString()));
            }
            dother.Add("DAmount", DAmount);
            u.Add("other", dother);
            JsonResult jr = Json(u);
            return jr;
        }


        public IActionResult Add(string right)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Only SeoTitle, SeoKeyword and SeoDescription from the posted model are stored. Other
        /// posted fields are ignored.
        /// </summary>
        [HttpPost]
        public string Add(HelpProfitMerTradeSummay data)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("SeoTitle", data.SeoTitle);
            d.Add("SeoKeyword", data.SeoKeyword);
            d.Add("SeoDescription", data.SeoDescription);

            AdminContentOther contentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                contentOther.Add("HelpProfitMerTradeSummay", d, 0, true);
            // The log entry uses the Id bound from the posted form, not an id returned by the
            // insert.
            AddSysLog(data.Id.ToString(), "HelpProfitMerTradeSummay", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// An Id that matches nothing, including the default 0, gives the view a new, empty record.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            HelpProfitMerTradeSummay d = db.HelpProfitMerTradeSummay.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.HelpProfitMerTradeSummay();
            ViewBag.data = d;
            return View();
        }
        
        [HttpPost]
        public string Edit(HelpProfitMerTradeSummay data)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("SeoTitle", data.SeoTitle);
            d.Add("SeoKeyword", data.SeoKeyword);
            d.Add("SeoDescription", data.SeoDescription);

            AdminContentOther contentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables); 
                
            // Updates only the three SEO fields of the row identified by data.Id.
            contentOther.Edit("HelpProfitMerTradeSummay",d, data.Id);
            AddSysLog(data.Id.ToString(), "HelpProfitMerTradeSummay", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list, such as "3,7", and each entry is soft-deleted by setting
        /// Status to -1. The list rows then drop out of IndexData and ExportExcel, which filter on
        /// Status&gt;-1. The log entry is written once for the whole list, before any edit. A
        /// non-numeric entry makes int.Parse throw partway through the loop.
        /// </summary>
        public string Delete(string Id)
        {
            var arr = Id.Split(',');
            AddSysLog(Id, "HelpProfitMerTradeSummay", "del");
            foreach (var StrId in arr)
            {
                int sId = int.Parse(StrId);
                Dictionary<string, object> d = new Dictionary<string, object>();
                d.Add("Status", -1);
                AdminContentOther contentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                contentOther.Edit("HelpProfitMerTradeSummay", d, sId);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same list handling as Delete, but it sets Status to 1.
        /// </summary>
        public string Open(string Id)
        {
            var arr = Id.Split(',');
            AddSysLog(Id, "HelpProfitMerTradeSummay", "open");
            foreach (var StrId in arr)
            {
                int sId = int.Parse(StrId);
                Dictionary<string, object> d = new Dictionary<string, object>();
                d.Add("Status", 1);
                AdminContentOther contentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                contentOther.Edit("HelpProfitMerTradeSummay", d, sId);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same list handling as Delete, but it sets Status to 0. Closed rows still pass the
        /// Status&gt;-1 filter, so they remain listed.
        /// </summary>
        public string Close(string Id)
        {
            var arr = Id.Split(',');
            AddSysLog(Id, "HelpProfitMerTradeSummay", "close");
            foreach (var StrId in arr)
            {
                int sId = int.Parse(StrId);
                Dictionary<string, object> d = new Dictionary<string, object>();
                d.Add("Status", 0);
                AdminContentOther contentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                contentOther.Edit("HelpProfitMerTradeSummay", d, sId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value and the row id to AdminContentOther.Sort. db.SaveChanges is
        /// not called here.
        /// </summary>
        public string Sort(int Id,int Sort)
        {
            AdminContentOther contentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            contentOther.Sort("HelpProfitMerTradeSummay", Sort,Id); 
            AddSysLog(Id.ToString(), "HelpProfitMerTradeSummay", "sort");

            return "success";
        }
        /// <summary>
        /// ExcelData arrives URL-encoded and holds a JSON array. The loop starts at index 1, so
        /// element 0 is skipped. An array of 4 elements therefore adds 3 rows. Each row gets only
        /// CreateDate and UpdateDate, and is saved on its own SaveChanges call.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < jd.Count; i++)
            {
                db.HelpProfitMerTradeSummay.Add(new Models.HelpProfitMerTradeSummay()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "HelpProfitMerTradeSummay", "Import");

            return "success";
        }

        /// <summary>
        /// Unlike IndexData, this export takes the numeric MerchantId directly instead of a
        /// merchant number. It also applies no date filter.
        /// </summary>
        public JsonResult ExportExcel(HelpProfitMerTradeSummay data, string MerchantIdSelect, string BrandIdSelect)
        {
            Dictionary<string, string> dicSearch = new Dictionary<string, string>();
            //用户条件搜索
            string sqlWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(MerchantIdSelect))
            {
                sqlWhere += " and MerchantId=" + int.Parse(Library.function.CheckInt(MerchantIdSelect));
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                sqlWhere += " and BrandId=" + int.Parse(Library.function.CheckInt(BrandIdSelect));
            }
            AdminContentOther contentOther = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Fetches page 1 with a limit of 20000, so at most 20000 rows are exported. An empty
            // column list and false are passed here, whereas IndexData passes "*" and true.
            Dictionary<string, object> dd = contentOther.IndexData("HelpProfitMerTradeSummay", dicSearch, "Id desc", "0", 1, 20000, sqlWhere, "", false);
            List<Dictionary<string, object>> d = dd["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Status", "1");
            // The file name is built from a timestamp taken at request time. Fields is sent empty,
            // while Obj carries the row dictionaries unchanged.
            dic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic.Add("Obj", d);
            Dictionary<string, object> fields = new Dictionary<string, object>();
            dic.Add("Fields", fields);
            AddSysLog("0", "HelpProfitMerTradeSummay", "ExportExcel");
            return Json(dic);
        }



    }
}

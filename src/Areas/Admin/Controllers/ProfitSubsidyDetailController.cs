/*
 * Serves the admin area's pages and JSON endpoints for profit subsidy detail records. IndexData
 * and ExportExcel build the same raw SQL filter from the request parameters and pass it to the
 * shared AdminContentOther.IndexData. Each returned row is then filled in with the brand, the user
 * and merchant names, and a label for the subsidy type. Add and Edit write only the remark and SEO
 * fields. Delete, Open and Close set Status to -1, 1 or 0 on a comma-separated list of ids, and
 * both queries hide rows whose Status is -1. The constructor sets the static connection string
 * that the subsidy total query in IndexData relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MySystem.Models;
using Library;
using System.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitSubsidyDetailController : BaseController
    {
        /// <summary>
        /// Each time the controller is constructed, it overwrites the static OtherMySqlConn.connstr
        /// with the configured SqlConnStr. Because the field is static, this setting is shared by
        /// everything that uses OtherMySqlConn, not just this controller.
        /// </summary>
        public ProfitSubsidyDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor,logger,setting)
        {
            //数据库连接相关类
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 列表页面
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(ProfitSubsidyDetail data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Every product row is passed to the view as Brands, ordered by Id and not filtered.
            List<KqProducts> Brands = db.KqProducts.OrderBy(m => m.Id).ToList();
            ViewBag.Brands = Brands;
            return View();
        }

        /// <summary>
        /// 列表数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public JsonResult IndexData(ProfitSubsidyDetail data, string MerchantNo, string MerchantName, string MakerCode, string RealName, string TradeMonthSelect, string BrandIdSelect, string SubsidyTypeSelect, int page = 1, int limit = 30)
        {
            //搜索条件配置（key：Model变量，value：搜索方式（1 或 > 或 like。默认为=））
            Dictionary<string, string> search = new Dictionary<string, string>();
            // The codes "1" and "2" are read by the shared IndexData, and this action does not
            // interpret them.
            search.Add("BrandId", "1");
            search.Add("MerNo", "2");
            search.Add("SnNo", "2");
            // Every fragment added below begins with " and", so the filter can be appended both to
            // IndexData's own query and to the "where 1=1" total query further down. Rows with
            // Status -1, which Delete sets, are excluded.
            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                where += " and MerchantId in (select MerchantId from MerchantForCode where Code='" + EscapeSql(MerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantName))
            {
                where += " and MerchantId in (select MerchantId from MerchantForName where Name='" + EscapeSql(MerchantName) + "')";
            }
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and SubsidyUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and SubsidyUserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            // Non-numeric input makes int.Parse throw before any query runs. Parsing the value to
            // an integer also means only a number is put into the SQL text.
            if (!string.IsNullOrEmpty(SubsidyTypeSelect))
            {
                where += " and SubsidyType=" + int.Parse(SubsidyTypeSelect);
            }
            // Dashes are removed before parsing, so a month picked as yyyy-MM is compared with
            // TradeMonth as the integer yyyyMM. Any other non-digit character causes a
            // FormatException.
            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                where += " and TradeMonth=" + int.Parse(TradeMonthSelect.Replace("-", ""));
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                where += " and BrandId=" + int.Parse(BrandIdSelect);
            }

            //调用列表数据的公用方法
            Dictionary<string, object> ret = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitSubsidyDetail", search, "Id desc", "0", page, limit, where, "*", true);

            //对数据中特殊的字段进行处理
            List<Dictionary<string, object>> data1 = (List<Dictionary<string, object>>)ret["data"];
            foreach (var dat in data1)
            {
                // The numeric brand id in the row is replaced by whatever GetKqProductBrandInfo
                // returns for it.
                dat["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dat["BrandId"].ToString()));
                int SubsidyUserId = int.Parse(dat["SubsidyUserId"].ToString());
                // Each row runs two extra queries, one for the user and one for the merchant, so a
                // page of 30 rows makes 60 lookups. If no record is found, an empty entity is
                // used, so the name fields come out as that entity's defaults and no exception is
                // thrown.
                Users User = db.Users.FirstOrDefault(m => m.Id == SubsidyUserId) ?? new Users();
                dat["MakerCode"] = User.MakerCode;
                dat["RealName"] = User.RealName;
                int MerchantId = int.Parse(dat["MerchantId"].ToString());
                MerchantInfo CodeInfo = db.MerchantInfo.FirstOrDefault(m => m.Id == MerchantId) ?? new MerchantInfo();
                // MerchantNo is always sent back as an empty string, whatever the MerchantNo
                // filter was.
                dat["MerchantNo"] = "";
                dat["MerchantName"] = CodeInfo.Name;
                int Type = int.Parse(dat["SubsidyType"].ToString());
                // Only types 0 and 1 get a label. Any other value keeps its original number.
                if (Type == 0) dat["SubsidyType"] = "直营商户交易分润补贴";
                if (Type == 1) dat["SubsidyType"] = "下级商户交易分润补贴";
            }
            //总计分润
            Dictionary<string, object> other = new Dictionary<string, object>();
            string SubsidyProfit = "0.00";
            // This total covers every row that matches the filter, not just the current page. An
            // aggregate with no GROUP BY returns a single row, and its value is NULL when nothing
            // matches, which is why it goes through function.CheckNum before being parsed.
            DataTable otherDt = OtherMySqlConn.dtable("select sum(SubsidyProfit) from ProfitSubsidyDetail where 1=1" + where);
            if (otherDt.Rows.Count > 0)
            {
                // "f2" always gives two decimals, so a sum of 12.5 is returned as "12.50".
                SubsidyProfit = decimal.Parse(function.CheckNum(otherDt.Rows[0][0].ToString())).ToString("f2");
            }
            other.Add("SubsidyProfit", SubsidyProfit);
            // The page data and the grand total are returned together, with the total under
            // "other".
            ret.Add("other", other);

            //输出JSON
            JsonResult dataJson = Json(ret);
            return dataJson;
        }

        /// <summary>
        /// 添加maincontent
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// 添加Action
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Add(ProfitSubsidyDetail data)
        {
            
            Dictionary<string, object> maindata = new Dictionary<string, object>();
            // Only the remark and the three SEO fields are copied from the posted model. The
            // subsidy figures cannot be set through this action.
            maindata.Add("Remark", data.Remark);
            maindata.Add("SeoTitle", data.SeoTitle);
            maindata.Add("SeoKeyword", data.SeoKeyword);
            maindata.Add("SeoDescription", data.SeoDescription);

            int Id = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Add("ProfitSubsidyDetail",maindata,0);
            AddSysLog(data.Id.ToString(),"ProfitSubsidyDetail","add");
            db.SaveChanges();
               
            return "success";

        }

        
        /// <summary>
        /// 修改maincontent
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id produces a blank entity, so the view shows an empty form instead of
            // failing on null.
            ProfitSubsidyDetail data = db.ProfitSubsidyDetail.FirstOrDefault(m => m.Id == Id) ?? new ProfitSubsidyDetail();
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// 修改maincontent
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Edit(ProfitSubsidyDetail data)
        {
            Dictionary<string, object> maindata = new Dictionary<string, object>();
            maindata.Add("Remark", data.Remark);
            maindata.Add("SeoTitle", data.SeoTitle);
            maindata.Add("SeoKeyword", data.SeoKeyword);
            maindata.Add("SeoDescription", data.SeoDescription);
            // This updates only the same four fields that Add writes, on the row identified by the
            // posted Id.
            new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("ProfitSubsidyDetail",maindata,data.Id);

            AddSysLog(data.Id.ToString(),"ProfitSubsidyDetail","update");

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 删除maincontent
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list, so "3,7" updates rows 3 and 7. The log entry is
            // written once, for the whole string, before the loop runs. If a later element fails
            // to parse, for example an empty string left after a trailing comma, the rows already
            // processed stay changed.
            string[] arrId = Id.Split(',');
            AddSysLog(Id,"ProfitSubsidyDetail","del");
            foreach(string idText in arrId)
            {
                int rowId = int.Parse(idText);
                Dictionary<string, object> data = new Dictionary<string, object>();
                // The row is marked as deleted rather than removed. Both list queries filter with
                // Status>-1, so the row disappears from them.
                data.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("ProfitSubsidyDetail", data, rowId);
            }

            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// 解冻maincontent
        /// </summary>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] arrId = Id.Split(',');
            AddSysLog(Id,"ProfitSubsidyDetail","open");
            foreach (string idText in arrId)
            {
                int rowId = int.Parse(idText);
                Dictionary<string, object> data = new Dictionary<string, object>();
                // Status 1 puts a row back into the open state. Because this is above the -1
                // cutoff, it also brings a deleted row back into the list.
                data.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("ProfitSubsidyDetail", data, rowId);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 冻结maincontent
        /// </summary>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] arrId = Id.Split(',');
            AddSysLog(Id,"ProfitSubsidyDetail","close");
            foreach (string idText in arrId)
            {
                int rowId = int.Parse(idText);
                Dictionary<string, object> data = new Dictionary<string, object>();
                // Status 0 marks the row as frozen. Since 0 is still above -1, the row stays
                // visible in the list and the export.
                data.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("ProfitSubsidyDetail", data, rowId);
            }

            db.SaveChanges();
            return "success";
      
        }

        /// <summary>
        /// 修改权重
        /// </summary>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // The new weight and the row id are handed to the shared Sort helper. The log entry is
            // written only after that call returns.
            new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Sort("ProfitSubsidyDetail", Sort, Id);
            AddSysLog(Id.ToString(),"ProfitSubsidyDetail","sort");

            return "success";
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The spreadsheet payload arrives URL-encoded and is decoded before LitJson parses it
            // into an indexable array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(ExcelData);
            // Counting starts at 1, so element 0 of the array is never read.
            for (int i = 1; i < data.Count; i++)
            {
                LitJson.JsonData list = data[i];
                db.ProfitSubsidyDetail.Add(new ProfitSubsidyDetail
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now

                });
                // Each row is saved as soon as it is added. If a later row fails, the rows saved
                // before it stay in the database.
                db.SaveChanges();
            }
            AddSysLog("0","ProfitSubsidyDetail","Import");
            return "success";
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(ProfitSubsidyDetail data, string MerchantNo, string MerchantName, string MakerCode, string RealName, string TradeMonthSelect, string SubsidyTypeSelect, string BrandIdSelect)
        {
            //搜索条件配置（key：Model变量，value：搜索方式（1 或 > 或 like。默认为=））
            Dictionary<string, string> search = new Dictionary<string, string>();
            search.Add("BrandId", "1");
            search.Add("MerNo", "2");
            search.Add("SnNo", "2");
            // This filter is built exactly as in IndexData, so the export contains the same rows
            // as the list for the same parameters.
            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                where += " and MerchantId in (select MerchantId from MerchantForCode where Code='" + EscapeSql(MerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantName))
            {
                where += " and MerchantId in (select MerchantId from MerchantForName where Name='" + EscapeSql(MerchantName) + "')";
            }
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and SubsidyUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and SubsidyUserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(SubsidyTypeSelect))
            {
                where += " and SubsidyType=" + int.Parse(SubsidyTypeSelect);
            }
            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                where += " and TradeMonth=" + int.Parse(TradeMonthSelect.Replace("-",""));
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                where += " and BrandId=" + int.Parse(BrandIdSelect);
            }

            //调用列表数据的公用方法
            Dictionary<string, object> ret = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("ProfitSubsidyDetail", search, "Id desc", "0", 1, 20000, where, "BrandId,MerchantId,MerNo,SnNo,MerRegTime,MerStandardDate,SubsidyUserId,SubsidyType,CreditTradeAmt,QrCreditTradeAmt,NonQrCreditTradeAmt,CreditProfitRate,SubsidyProfitRate,SubsidyProfit",false);

            //对数据中特殊的字段进行处理
            List<Dictionary<string, object>> data1 = (List<Dictionary<string, object>>)ret["data"];
            foreach (var dat in data1)
            {
                dat["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dat["BrandId"].ToString()));
                int SubsidyUserId = int.Parse(dat["SubsidyUserId"].ToString());
                Users User = db.Users.FirstOrDefault(m => m.Id == SubsidyUserId)??new Users();
                dat["MakerCode"] = User.MakerCode;
                dat["RealName"] = User.RealName;
                int MerchantId = int.Parse(dat["MerchantId"].ToString());
                dat["MerchantNo"] = "";
                MerchantInfo NameInfo = db.MerchantInfo.FirstOrDefault(m => m.Id == MerchantId)??new MerchantInfo();
                dat["MerchantName"] = NameInfo.Name;
                int Type = int.Parse(dat["SubsidyType"].ToString());
                if (Type == 0) dat["SubsidyType"] = "直营商户交易分润补贴";
                if (Type == 1) dat["SubsidyType"] = "下级商户交易分润补贴";
                // The raw ids are removed once the names have been looked up, so they do not
                // appear among the exported fields.
                dat.Remove("SubsidyUserId");
                dat.Remove("MerchantId");
            }

            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("Status", "1");
            // The file name includes the current time down to the second, so exports made within
            // the same second get the same name.
            result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            result.Add("Obj", data1);


            // Keys map result fields to sheet column titles. The merchant and subsidy user columns
            // take the looked-up names, since the raw ids are removed from each row.
            Dictionary<string, object> data11 = new Dictionary<string, object>();
            // MakerCode and MerchantNo are still present in each row, but they have no entry here.
            data11.Add("BrandId", "品牌");
            data11.Add("MerchantName", "商户");
            data11.Add("MerNo", "渠道商户编号");
            data11.Add("SnNo", "渠道SN号");
            data11.Add("MerRegTime", "渠道注册时间");
            data11.Add("MerStandardDate", "商户激活时间");
            data11.Add("RealName", "补贴人");
            data11.Add("SubsidyType", "分润补贴类型");
            data11.Add("CreditTradeAmt", "商户贷记卡交易总金额");
            data11.Add("QrCreditTradeAmt", "商户(云闪付)贷记卡交易总金额");
            data11.Add("NonQrCreditTradeAmt", "商户(非云闪付)贷记卡交易总金额");
            data11.Add("CreditProfitRate", "(非云闪付)贷记卡交易分润比例");
            data11.Add("SubsidyProfitRate", "创客活动期内直营商户分润万分之十");
            data11.Add("SubsidyProfit", "商户(非云闪付)贷记卡交易分润补贴金额");
            result.Add("Fields", data11);

            AddSysLog("0","ProfitSubsidyDetail","ExportExcel");

            JsonResult dataJson = Json(result);
            return dataJson;
        }

        /// <summary>
        /// First every backslash is doubled, then every single quote, so O'Brien becomes O''Brien
        /// and a\b becomes a\\b. A null value throws. The callers here pass only non-empty strings.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}

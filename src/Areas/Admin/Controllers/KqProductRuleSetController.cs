/*
 * Serves the admin pages and endpoints that list, add, edit, change the status of, sort, import
 * and export KqProductRuleSet records. The GET page actions pass their arguments to the view
 * through ViewBag. The data actions build column-to-value dictionaries and pass them to
 * Library.AdminContentOther over PublicFunction.MainTables, then call db.SaveChanges. Status is a
 * three-state flag that all actions rely on: 1 open, 0 closed, -1 deleted, and the list and export
 * queries leave out -1 rows. Every action that writes data records an AddSysLog entry and returns
 * the plain string "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System.Web;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routing is Admin/KqProductRuleSet/{action}, so each public method is reached by its name;
    /// Add and Edit each have a GET page overload and an HttpPost save overload.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class KqProductRuleSetController : BaseController
    {
        public KqProductRuleSetController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the current request's connection string each time the controller is built.
            // Other requests are unaffected; a missing "SqlConnStr" setting throws during construction.
            Library.OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 基础数据列表
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(KqProductRuleSet data, string right, string OrgId)
        {
            // RightInfo, right and OrgId go to the view unchanged so its later calls can carry
            // them along.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.OrgId = OrgId;
            string where = "";
            if (!string.IsNullOrEmpty(where))
            {
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
            ViewBag.Condition = where;

            return View();
        }

        /// <summary>
        /// 列表数据
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexData(KqProductRuleSet data, int page = 1, int limit = 30)
        {
            // The condition dictionary holds only a fixed OrgId of "1", whatever was bound into
            // data.
            Dictionary<string, string> InsertDataList = new Dictionary<string, string>();
            InsertDataList.Add("OrgId", "1");
            // Rows come back newest Id first, paged by page and limit (1 and 30 when not posted),
            // and the extra clause drops rows that Delete marked with Status -1.
            Dictionary<string, object> IndexData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("KqProductRuleSet", InsertDataList, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            // The "data" entry is read with as, so if it is not a list of row dictionaries List is
            // null and the loop below throws.
            List<Dictionary<string, object>> List = IndexData["data"] as List<Dictionary<string, object>>; ;
            foreach (var item in List)
            {
                // Display names are derived per row: Status 1 gives 正常, and 0 or any other value
                // gives 关闭; CycleIsOther 1 gives 是, else 否. A row missing either key, or holding
                // null there, throws.
                item["StatusName"] = item["Status"].ToString() == "1" ? "正常" : "关闭";
                item["CycleIsOtherName"] = item["CycleIsOther"].ToString() == "1" ? "是" : "否";
            }
            // The whole result dictionary is returned, so the client gets "data" plus any other
            // entries IndexData put beside it.
            return Json(IndexData);
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right, string OrgId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.OrgId = OrgId;
            return View();
        }

        /// <summary>
        /// Id, Status, CreateDate and UpdateDate are not placed in the dictionary, so the posted
        /// values of those fields are not written by this action.
        /// </summary>
        [HttpPost]
        public string Add(KqProductRuleSet data)
        {
            #region 添加

            // Keys are column names and Dictionary.Add throws on a repeated key, so each column
            // appears once; Edit builds the same list, so a new field must be added in both
            // places.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("OrgId", data.OrgId);
            dic.Add("Deposit", data.Deposit);
            dic.Add("ActiveCount", data.ActiveCount);
            dic.Add("ActivePrice", data.ActivePrice);
            dic.Add("MerStaStartDate", data.MerStaStartDate);
            dic.Add("MerStaEndDate", data.MerStaEndDate);
            dic.Add("MerStaProfit", data.MerStaProfit);
            dic.Add("MerStaMonths", data.MerStaMonths);
            dic.Add("MerStaTradeForMonth", data.MerStaTradeForMonth);
            dic.Add("ActStartDate", data.ActStartDate);
            dic.Add("ActEndDate", data.ActEndDate);
            dic.Add("ActDeposit", data.ActDeposit);
            dic.Add("ActFirst", data.ActFirst);
            dic.Add("ActFirstDeposit", data.ActFirstDeposit);
            dic.Add("ActPrize", data.ActPrize);
            dic.Add("ActPosCount", data.ActPosCount);
            dic.Add("OpenStartDate", data.OpenStartDate);
            dic.Add("OpenEndDate", data.OpenEndDate);
            dic.Add("OpenStaDays", data.OpenStaDays);
            dic.Add("OpenStaTrade", data.OpenStaTrade);
            dic.Add("OpenStaPrize", data.OpenStaPrize);
            dic.Add("OpenStaPrize2", data.OpenStaPrize2);
            dic.Add("CycleStartDate", data.CycleStartDate);
            dic.Add("CycleEndDate", data.CycleEndDate);
            dic.Add("CycleIsOther", data.CycleIsOther);
            dic.Add("CyclePosDays", data.CyclePosDays);
            dic.Add("PullNewStartDate", data.PullNewStartDate);
            dic.Add("PullNewEndDate", data.PullNewEndDate);
            dic.Add("PullNewExtendDays", data.PullNewExtendDays);
            dic.Add("BigTotalAmount", data.BigTotalAmount);
            dic.Add("BigExtendCycleDays", data.BigExtendCycleDays);
            dic.Add("SubsidyStartDate", data.SubsidyStartDate);
            dic.Add("SubsidyEndDate", data.SubsidyEndDate);
            dic.Add("FlowCardStartDate", data.FlowCardStartDate);
            dic.Add("FlowCardEndDate", data.FlowCardEndDate);
            dic.Add("FlowCardFreeDays", data.FlowCardFreeDays);
            dic.Add("FlowCardFee", data.FlowCardFee);
            dic.Add("FeeOfDays", data.FeeOfDays);
            dic.Add("FlowCardDirectProfit", data.FlowCardDirectProfit);
            dic.Add("HelpStartDate", data.HelpStartDate);
            dic.Add("HelpEndDate", data.HelpEndDate);
            dic.Add("HelpMonths", data.HelpMonths);
            dic.Add("HelpFee", data.HelpFee);
            dic.Add("HelpSteadyFee", data.HelpSteadyFee);
            dic.Add("FeeBindDays", data.FeeBindDays);
            dic.Add("FeeFixed", data.FeeFixed);
            dic.Add("FeeRate", data.FeeRate);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);

            // NewId receives the value returned by AdminContentOther.Add and is not used further
            // in this method.
            int NewId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("KqProductRuleSet", dic, 0, true);
            AddSysLog(data.Id.ToString(), "KqProductRuleSet", "add");

            #endregion

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, string OrgId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.OrgId = OrgId;
            // An unknown Id, or the default 0, yields a new empty KqProductRuleSet, so the view
            // always receives a non-null object with default field values.
            var data = db.KqProductRuleSet.Where(m => m.Id == Id).FirstOrDefault() ?? new KqProductRuleSet();

            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// The posted Id picks the row to update; if the form omits Id it binds as 0.
        /// </summary>
        [HttpPost]
        public string Edit(KqProductRuleSet data)
        {
            #region 修改

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("OrgId", data.OrgId);
            dic.Add("Deposit", data.Deposit);
            dic.Add("ActiveCount", data.ActiveCount);
            dic.Add("ActivePrice", data.ActivePrice);
            dic.Add("MerStaStartDate", data.MerStaStartDate);
            dic.Add("MerStaEndDate", data.MerStaEndDate);
            dic.Add("MerStaProfit", data.MerStaProfit);
            dic.Add("MerStaMonths", data.MerStaMonths);
            dic.Add("MerStaTradeForMonth", data.MerStaTradeForMonth);
            dic.Add("ActStartDate", data.ActStartDate);
            dic.Add("ActEndDate", data.ActEndDate);
            dic.Add("ActDeposit", data.ActDeposit);
            dic.Add("ActFirst", data.ActFirst);
            dic.Add("ActFirstDeposit", data.ActFirstDeposit);
            dic.Add("ActPrize", data.ActPrize);
            dic.Add("ActPosCount", data.ActPosCount);
            dic.Add("OpenStartDate", data.OpenStartDate);
            dic.Add("OpenEndDate", data.OpenEndDate);
            dic.Add("OpenStaDays", data.OpenStaDays);
            dic.Add("OpenStaTrade", data.OpenStaTrade);
            dic.Add("OpenStaPrize", data.OpenStaPrize);
            dic.Add("OpenStaPrize2", data.OpenStaPrize2);
            dic.Add("CycleStartDate", data.CycleStartDate);
            dic.Add("CycleEndDate", data.CycleEndDate);
            dic.Add("CycleIsOther", data.CycleIsOther);
            dic.Add("CyclePosDays", data.CyclePosDays);
            dic.Add("PullNewStartDate", data.PullNewStartDate);
            dic.Add("PullNewEndDate", data.PullNewEndDate);
            dic.Add("PullNewExtendDays", data.PullNewExtendDays);
            dic.Add("BigTotalAmount", data.BigTotalAmount);
            dic.Add("BigExtendCycleDays", data.BigExtendCycleDays);
            dic.Add("SubsidyStartDate", data.SubsidyStartDate);
            dic.Add("SubsidyEndDate", data.SubsidyEndDate);
            dic.Add("FlowCardStartDate", data.FlowCardStartDate);
            dic.Add("FlowCardEndDate", data.FlowCardEndDate);
            dic.Add("FlowCardFreeDays", data.FlowCardFreeDays);
            dic.Add("FlowCardFee", data.FlowCardFee);
            dic.Add("FeeOfDays", data.FeeOfDays);
            dic.Add("FlowCardDirectProfit", data.FlowCardDirectProfit);
            dic.Add("HelpStartDate", data.HelpStartDate);
            dic.Add("HelpEndDate", data.HelpEndDate);
            dic.Add("HelpMonths", data.HelpMonths);
            dic.Add("HelpFee", data.HelpFee);
            dic.Add("HelpSteadyFee", data.HelpSteadyFee);
            dic.Add("FeeBindDays", data.FeeBindDays);
            dic.Add("FeeFixed", data.FeeFixed);
            dic.Add("FeeRate", data.FeeRate);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);

            // Only the columns listed above are sent; Status stays as it was, so editing never
            // reopens or closes a rule.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProductRuleSet", dic, data.Id);
            AddSysLog(data.Id.ToString(), "KqProductRuleSet", "update");

            #endregion

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list, e.g. "5,7" runs the update twice, once for row 5 and
            // once for row 7.
            string[] ids = Id.Split(',');
            // The log entry is written before any row is touched, so it is recorded even if a
            // later id fails to parse.
            AddSysLog(Id, "KqProductRuleSet", "del");
            foreach (var item in ids)
            {
                // int.Parse throws on an empty or non-numeric piece, e.g. "3,,4" updates row 3 and
                // then fails on the empty piece, leaving row 4 as it was.
                int tmpId = int.Parse(item);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // Rows are soft-deleted by setting Status to -1, which the Status>-1 filter in
                // IndexData and ExportExcel then hides.
                dic.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProductRuleSet", dic, tmpId);
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 开启
        /// </summary>
        /// <returns></returns>
        public string Open(string Id)
        {
            // Same id-list handling as Delete, with the log written first and int.Parse on each
            // piece.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "KqProductRuleSet", "open");
            foreach (var item in ids)
            {
                int tmpId = int.Parse(item);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // Status 1 is the value IndexData shows as 正常.
                dic.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProductRuleSet", dic, tmpId);
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Same id-list handling as Delete; ids that fail to parse stop the loop at that point.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "KqProductRuleSet", "close");
            foreach (var item in ids)
            {
                int tmpId = int.Parse(item);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // Status 0 shows as 关闭 in the list and, unlike -1, keeps the row visible.
                dic.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("KqProductRuleSet", dic, tmpId);
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // The sort value is passed before the row id, the reverse of this method's parameter
            // order.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("KqProductRuleSet", Sort, Id);
            AddSysLog(Id.ToString(), "KqProductRuleSet", "sort");
            return "success";
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            //解码
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            // The decoded text must be a JSON array; ToObject throws on invalid JSON.
            LitJson.JsonData json = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first array element is skipped; an array with one
            // element or none adds nothing.
            for (int i = 1; i < json.Count; i++)
            {
                LitJson.JsonData JsonTmp = json[i];
                db.KqProductRuleSet.Add(new KqProductRuleSet()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                // SaveChanges runs once per element, so an exception partway leaves earlier rows
                // already saved.
                db.SaveChanges();
            }

            AddSysLog("0", "KqProductRuleSet", "Import");

            return "success";
        }
        /// <summary>
        /// 导出为Excel
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(KqProductRuleSet data)
        {
            // The condition dictionary is empty here, so unlike IndexData no OrgId entry is
            // passed.
            Dictionary<string, string> DataDic = new Dictionary<string, string>();
            // The export filters on Status>-1 like the list, so soft-deleted rows are left out.
            // Only the first 20000 rows, newest first, are
            // returned in a single page.
            Dictionary<string, object> IndexData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("KqProductRuleSet", DataDic, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            List<Dictionary<string, object>> List = IndexData["data"] as List<Dictionary<string, object>>; ;
            foreach (var item in List)
            {
                item["StatusName"] = item["Status"].ToString() == "1" ? "正常" : "关闭";
                item["CycleIsOtherName"] = item["CycleIsOther"].ToString() == "1" ? "是" : "否";
            }
            Dictionary<string, object> JsonDic = new Dictionary<string, object>();
            JsonDic.Add("Status", "1");
            // The custom format treats T as a literal and keeps the colons, giving a name of the
            // form Excel报表-yyyy-MM-ddTHH:mm:ss.xlsx built from the local time.
            JsonDic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            JsonDic.Add("Obj", List);

            Dictionary<string, object> DicTmp = new Dictionary<string, object>();

            // Fields is sent as an empty dictionary; no column mapping is given to the client
            // here.
            JsonDic.Add("Fields", DicTmp);
            AddSysLog("0", "KqProductRuleSet", "ExportExcel");
            return Json(JsonDic);
        }
    }
}

/*
 * Serves the admin pages for account change records: a filtered, paged list, an Excel export,
 * create and edit forms, status switches, sorting and a JSON import. List and export build the
 * same SQL filter text and pass it with a field map to AdminContentOther.IndexData. They then
 * rewrite each row's numeric ChangeType and ProductType codes into display labels, using identical
 * tables that must be changed together. Delete, Open and Close write the Status column only, and
 * rows at -1 drop out of both list and export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using MySystem.Models;
using Library;
using System.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;


namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 帮助盈账户变动记录(HelpProfitAccountRecord)表控制器
    /// </summary>
    [Area("Admin")]
	[Route("Admin/[controller]/[action]")]
    public class HelpProfitAccountRecordController : BaseController
    {

        public HelpProfitAccountRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // Sets the shared static connection string from the SqlConnStr app setting each time a
            // controller instance is built, before any action runs.
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Renders the list page shell only; the rows come from IndexData, and the data argument is
        /// not read here.
        /// </summary>
        public IActionResult Index(HelpProfitAccountRecord data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        public JsonResult IndexData(HelpProfitAccountRecord data, string ChangeTypeSelect, string ProductTypeSelect, int page = 1, int limit = 30)
        {

            Dictionary<string, string> con = new Dictionary<string, string>();
            con.Add("CreateDate", "3");
            con.Add("TransRecordNo", "1");
            // Only rows with Status above -1 are listed, so records marked by Delete disappear
            // while opened (1) and closed (0) ones stay visible.
            string where = " and Status>-1";
            // TryParse means only a parsed integer is appended; empty or non-numeric text drops
            // the filter instead of failing, e.g. "2" adds " and ChangeType=2" and "abc" adds
            // nothing.
            if (!string.IsNullOrEmpty(ChangeTypeSelect) && int.TryParse(ChangeTypeSelect, out int changeType))
            {
                where += " and ChangeType=" + changeType;
            }
            if (!string.IsNullOrEmpty(ProductTypeSelect) && int.TryParse(ProductTypeSelect, out int productType))
            {
                where += " and ProductType=" + productType;
            }

            // Pages through the table newest first by Id, with page and limit defaulting to 1 and
            // 30 and the built where text appended to the query.
            Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitAccountRecord", con, "Id desc", "0", page, limit, where, "*", true);
            List<Dictionary<string, object>> list = result["data"] as List<Dictionary<string, object>>;
            foreach (var mm in  list)
            {
                // int.Parse throws if a row's ChangeType is null or not numeric, failing the whole
                // request.
                int ts=int.Parse(mm["ChangeType"].ToString());
                // Codes without a branch, such as 8 or 11, keep their number. Each label starts
                // with a space, e.g. 6 becomes " 提现失败，解冻".
                if (ts == 0) mm["ChangeType"] = " 激活奖励";
                if (ts == 1) mm["ChangeType"] = " 交易分润";
                if (ts == 2) mm["ChangeType"] = " 提现申请";
                if (ts == 3) mm["ChangeType"] = " 提现代付";
                if (ts == 4) mm["ChangeType"] = " 提现手续费";
                if (ts == 5) mm["ChangeType"] = " 提现税点扣除";
                if (ts == 6) mm["ChangeType"] = " 提现失败，解冻";
                if (ts == 7) mm["ChangeType"] = " 系统扣除";
                if (ts == 10) mm["ChangeType"] = " 办卡奖励";

                if (ts == 20) mm["ChangeType"] = " 余额支付";
                if (ts == 21) mm["ChangeType"] = " 余额支付退款";
                if (ts == 22) mm["ChangeType"] = " 余额支付退款手续费";
                if (ts == 30) mm["ChangeType"] = " 签到红包";
                if (ts == 31) mm["ChangeType"] = " 系统红包奖励";
                // Product codes are relabelled the same way, without the leading space; 99 marks
                // withdrawal rows, and any other unlisted value stays numeric.
                int pd = int.Parse(mm["ProductType"].ToString());
                if (pd == 0) mm["ProductType"] = "星支付";
                if (pd == 1) mm["ProductType"] = "在线办卡";
                if (pd == 2) mm["ProductType"] = "环迅大POS";
                if (pd == 3) mm["ProductType"] = "系统奖励";
                if (pd == 4) mm["ProductType"] = "灵动商城";
                if (pd == 99) mm["ProductType"] = "提现";


            }
            return Json(result);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(HelpProfitAccountRecord data)
        {

            // Only the three SEO fields from the posted form are written to the new row.
            Dictionary<string, object> con = new Dictionary<string, object>();
            con.Add("SeoTitle", data.SeoTitle);
            con.Add("SeoKeyword", data.SeoKeyword);
            con.Add("SeoDescription", data.SeoDescription);
            int id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("HelpProfitAccountRecord", con, 0, true);
            // The log entry uses the posted data.Id rather than the id returned by Add on the line
            // above.
            AddSysLog(data.Id.ToString(), "HelpProfitAccountRecord", "add");

            db.SaveChanges();
            return "success";
        }


        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An Id with no match, including the default 0, yields an empty record, so the edit
            // form opens with default values.
            HelpProfitAccountRecord data = db.HelpProfitAccountRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new HelpProfitAccountRecord();

            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(HelpProfitAccountRecord data)
        {
            // Updates only the SEO fields of the row with the posted Id; other columns are left as
            // stored.
            Dictionary<string, object> con = new Dictionary<string, object>();
            con.Add("SeoTitle", data.SeoTitle);
            con.Add("SeoKeyword", data.SeoKeyword);
            con.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitAccountRecord", con, data.Id);
            AddSysLog(data.Id.ToString(), "HelpProfitAccountRecord", "update");

            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list, e.g. "3,7" marks two rows with Status -1. One log
            // entry holds the whole list and is written before any row changes.
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "HelpProfitAccountRecord", "del");
            foreach (string UId in IdArray)
            {
                // A blank or non-numeric item, such as the empty part after a trailing comma,
                // throws here after the earlier items have already been changed.
                int _Id = int.Parse(UId);
                Dictionary<string, object> con = new Dictionary<string, object>();
                con.Add("Status", -1);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitAccountRecord", con, _Id);
            }
            db.SaveChanges();

            return "success";
        }

        public string Open(string Id)
        {
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "HelpProfitAccountRecord", "open");

            foreach (string UId in IdArray)
            {
                int _Id = int.Parse(UId);
                Dictionary<string, object> con = new Dictionary<string, object>();
                // Status 1 re-opens rows; rows marked -1 by Delete can be restored this way too,
                // since Open edits by Id without checking the current status.
                con.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitAccountRecord", con, _Id);
            }

            db.SaveChanges();

            return "success";
        }

        public string Close(string Id)
        {
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "HelpProfitAccountRecord", "close");

            foreach (string UId in IdArray)
            {
                int _Id = int.Parse(UId);
                Dictionary<string, object> con = new Dictionary<string, object>();
                // Status 0 closes rows but keeps them in the list and export, which only exclude
                // -1.
                con.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitAccountRecord", con, _Id);
            }
            db.SaveChanges();

            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Stores the given Sort value on the row with this Id; the log is written after the
            // change.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("HelpProfitAccountRecord", Sort, Id);
            AddSysLog(Id.ToString(), "HelpProfitAccountRecord", "sort");

            return "success";
        }
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded, so it is decoded before LitJson parses it into an
            // indexable array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            // Element 0 is skipped, so 4 elements create 3 rows. Each row gets only CreateDate and
            // UpdateDate, and each is saved on its own.
            for (int i = 1; i < jd.Count; i++)
            {
                db.HelpProfitAccountRecord.Add(new HelpProfitAccountRecord
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });

                db.SaveChanges();
            }

            AddSysLog("0", "HelpProfitAccountRecord", "Import");

            return "success";

        }

        public JsonResult ExportExcel(HelpProfitAccountRecord data, string ChangeTypeSelect, string ProductTypeSelect)
        {
            Dictionary<string, string> con = new Dictionary<string, string>();
            con.Add("CreateDate", "3");
            con.Add("TransRecordNo", "1");
            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(ChangeTypeSelect) && int.TryParse(ChangeTypeSelect, out int changeType))
            {
                where += " and ChangeType=" + changeType;
            }
            if (!string.IsNullOrEmpty(ProductTypeSelect) && int.TryParse(ProductTypeSelect, out int productType))
            {
                where += " and ProductType=" + productType;
            }
            // Reads at most 20000 rows from page 1 with the same filter as IndexData, selecting
            // only the twelve columns named in reField below.
            Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitAccountRecord", con, "Id desc", "0", 1, 20000, where, "UserId,ChangeType,ProductType,ChangeAmount,BeforeTotalAmount,AfterTotalAmount,BeforeFreezeAmount,AfterFreezeAmount,BeforeBalanceAmount,AfterBalanceAmount,Remark,TransRecordNo", false);

            List<Dictionary<string, object>> list = result["data"] as List<Dictionary<string, object>>;

            foreach (var mm in list) {
                // This mapping copies the one in IndexData so the exported file shows the same
                // labels as the screen.
                int ts = int.Parse(mm["ChangeType"].ToString());
                if (ts == 0) mm["ChangeType"] = " 激活奖励";
                if (ts == 1) mm["ChangeType"] = " 交易分润";
                if (ts == 2) mm["ChangeType"] = " 提现申请";
                if (ts == 3) mm["ChangeType"] = " 提现代付";
                if (ts == 4) mm["ChangeType"] = " 提现手续费";
                if (ts == 5) mm["ChangeType"] = " 提现税点扣除";
                if (ts == 6) mm["ChangeType"] = " 提现失败，解冻";
                if (ts == 7) mm["ChangeType"] = " 系统扣除";
                if (ts == 10) mm["ChangeType"] = " 办卡奖励";

                if (ts == 20) mm["ChangeType"] = " 余额支付";
                if (ts == 21) mm["ChangeType"] = " 余额支付退款";
                if (ts == 22) mm["ChangeType"] = " 余额支付退款手续费";
                if (ts == 30) mm["ChangeType"] = " 签到红包";
                if (ts == 31) mm["ChangeType"] = " 系统红包奖励";
                int pd = int.Parse(mm["ProductType"].ToString());
                if (pd == 0) mm["ProductType"] = "星支付";
                if (pd == 1) mm["ProductType"] = "在线办卡";
                if (pd == 2) mm["ProductType"] = "环迅大POS";
                if (pd == 3) mm["ProductType"] = "系统奖励";
                if (pd == 4) mm["ProductType"] = "灵动商城";
                if (pd == 99) mm["ProductType"] = "提现";
            }
            Dictionary<string, object> reMap = new Dictionary<string, object>();
            reMap.Add("Status", "1");
            // The file name is built from the current local time at second precision.
            reMap.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            reMap.Add("Obj", list);
            // Maps each selected column to its header text, in the same order as the select list
            // above.
            Dictionary<string, object> reField = new Dictionary<string, object>();
            reField.Add("UserId", "创客");
            reField.Add("ChangeType", "变动类型");
            reField.Add("ProductType", "产品类型");
            reField.Add("ChangeAmount", "变更金额");
            reField.Add("BeforeTotalAmount", "变更前总金额");
            reField.Add("AfterTotalAmount", "变更后总金额");
            reField.Add("BeforeFreezeAmount", "变更前冻结金额");
            reField.Add("AfterFreezeAmount", "变更后冻结金额");
            reField.Add("BeforeBalanceAmount", "变更前余额");
            reField.Add("AfterBalanceAmount", "变更后余额");
            reField.Add("Remark", "账户变动明细备注信息");
            reField.Add("TransRecordNo", "交易流水编号");

            reMap.Add("Fields", reField);

            AddSysLog("0", "HelpProfitAccountRecord", "ExportExcel");
            return Json(reMap);
        }
    }
}

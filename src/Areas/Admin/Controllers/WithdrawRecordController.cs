/*
 * Serves the admin pages for withdrawal records in the cash database. It lists and exports them
 * with filters, edits their audit fields, switches their Status flag and sorts them. Data goes
 * through Library.AdminContentOther, built on PublicFunction.CashTables for each call. Listing and
 * export share the same filter: they turn numeric TradeStatus values and CashChannel codes into
 * display labels before returning JSON. Each change is logged with AddSysLog before
 * cashdb.SaveChanges is called.
 */
using LitJson;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using MySystem;
using MySystem.CashModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class WithdrawRecordController : BaseController
    {

        /// <summary>
        /// Every request sets its own connection string to the cash database before any data
        /// call runs; other requests are not affected.
        /// </summary>
        public WithdrawRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["CashSqlConnStr"].ToString();
        }

        public IActionResult Index(WithdrawRecord data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Builds the search map and an extra SQL filter from the two select boxes, fetches one
        /// page, then adds labels to each row. In dataSearch, the "1" or "3" beside each column
        /// name is a search mode passed on to IndexData; the two time columns use "3".
        /// </summary>
        public JsonResult IndexData(WithdrawRecord data, string TradeStatusSelect, string CashChannelSelect, int page = 1, int limit = 30)
        {
            var dataSearch = new Dictionary<string, string>();
            dataSearch.Add("CashRecNo", "1");
            dataSearch.Add("PartnerTradeNo", "1");
            dataSearch.Add("UserMobile", "1");
            dataSearch.Add("BizTime", "3");
            dataSearch.Add("ChannelCode", "1");
            dataSearch.Add("TransCompleteTime", "3");
            // Delete sets Status to -1, so this clause hides deleted rows while keeping both
            // opened (1) and closed (0) rows.
            string extendsql = " and Status>-1";
            int tradeStatus;
            // Only a value that parses as an int reaches the SQL text. For example, "5" appends "
            // and TradeStatus=5", while "abc" or an empty value appends nothing.
            if (!string.IsNullOrEmpty(TradeStatusSelect) && int.TryParse(TradeStatusSelect, out tradeStatus))
            {
                extendsql += " and TradeStatus=" + tradeStatus;
            }
            if (!string.IsNullOrEmpty(CashChannelSelect))
            {
                // Backslashes and single quotes are doubled before the value is wrapped in quotes.
                // For example, O'x becomes 'O''x'.
                extendsql += " and CashChannel='" + CashChannelSelect.Replace("\\", "\\\\").Replace("'", "''") + "'";
            }

            var json = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables).IndexData("WithdrawRecord", dataSearch, "Id desc", "0", page, limit, extendsql);
            List<Dictionary<string, object>> datalist = json["data"] as List<Dictionary<string, object>>;
            foreach (var d in datalist)
            {
                // TradeStatus must parse as an int, or the request throws. Codes 0 to 8 get a
                // TradeStatusName, and any other code leaves that key unset while TradeStatus
                // itself stays numeric.
                int sts = int.Parse(d["TradeStatus"].ToString());
                if (sts == 0)
                    d["TradeStatusName"] = "初始化";
                if (sts == 1)
                    d["TradeStatusName"] = "未审核,待打款";
                if (sts == 2)
                    d["TradeStatusName"] = "审核通过,待打款";
                if (sts == 3)
                    d["TradeStatusName"] = "审核不通过,已解冻";
                if (sts == 4)
                    d["TradeStatusName"] = "冻结失败(预留)";
                if (sts == 5)
                    d["TradeStatusName"] = "代付成功";
                if (sts == 6)
                    d["TradeStatusName"] = "代付失败,待核实";
                if (sts == 7)
                    d["TradeStatusName"] = "代付失败,已解冻";
                if (sts == 8)
                    d["TradeStatusName"] = "代付处理中";

                // The channel code is replaced in place by its label. A code not in this list is
                // returned unchanged.
                string CashChannel = d["CashChannel"].ToString();
                if (CashChannel == "CloudAcc")
                    d["CashChannel"] = "云账户";
                if (CashChannel == "KuaiQian")
                    d["CashChannel"] = "快钱";
                if (CashChannel == "CloudPay")
                    d["CashChannel"] = "云银付";
                if (CashChannel == "CloudPayAF")
                    d["CashChannel"] = "安福灵新";
                if (CashChannel == "JuHeBa")
                    d["CashChannel"] = "聚合吧云慧算";
            }
            return Json(json);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Only the two audit fields and the three SEO fields are written to the new row, and 0 is
        /// passed as the final argument to Add. The log entry uses the Id posted with the form.
        /// </summary>
        [HttpPost]
        public string Add(WithdrawRecord data)
        {
            var dt = new Dictionary<string, object>();

            dt.Add("AuditResult", data.AuditResult);
            dt.Add("AuditRemark", data.AuditRemark);
            dt.Add("SeoTitle", data.SeoTitle);
            dt.Add("SeoKeyword", data.SeoKeyword);
            dt.Add("SeoDescription", data.SeoDescription);
            int id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables).Add("WithdrawRecord", dt, 0);

            AddSysLog(data.Id.ToString(), "WithdrawRecord", "add");
            cashdb.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // If no row matches Id, for example Id 0 from a bare URL, the view still gets an empty
            // WithdrawRecord rather than null.
            WithdrawRecord data = cashdb.WithdrawRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new WithdrawRecord();
            ViewBag.data = data;

            return View();
        }
        [HttpPost]
        public string Edit(WithdrawRecord data)
        {
            var dt = new Dictionary<string, object>();
            dt.Add("AuditResult", data.AuditResult);
            dt.Add("AuditRemark", data.AuditRemark);
            dt.Add("SeoTitle", data.SeoTitle);
            dt.Add("SeoKeyword", data.SeoKeyword);
            dt.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables).Edit("WithdrawRecord", dt, data.Id);
            AddSysLog(data.Id.ToString(), "WithdrawRecord", "update");
            cashdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list such as "3,4,7". Every listed row is soft-deleted by
        /// setting Status to -1, and the whole list is logged once before the loop. int.Parse
        /// throws on an empty or non-numeric entry, so "3,,4" fails at the second entry after row 3
        /// has already been edited.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "WithdrawRecord", "del");
            foreach (string i in ids)
            {
                int sid = int.Parse(i);
                var dt = new Dictionary<string, object>();
                dt.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables).Edit("WithdrawRecord", dt, sid);
            }
            cashdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same loop as Delete, but it sets Status to 1, so the rows stay visible in the list and
        /// export.
        /// </summary>
        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "WithdrawRecord", "open");
            foreach (string i in ids)
            {
                int sid = int.Parse(i);
                var dt = new Dictionary<string, object>();
                dt.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables).Edit("WithdrawRecord", dt, sid);
            }
            cashdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same loop as Open, but it sets Status to 0. Closed rows still pass the Status&gt;-1
        /// filter.
        /// </summary>
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "WithdrawRecord", "close");
            foreach (string i in ids)
            {
                int sid = int.Parse(i);
                var dt = new Dictionary<string, object>();
                dt.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables).Edit("WithdrawRecord", dt, sid);
            }
            cashdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Passes the new sort value for one row to the shared Sort helper. This is the only action
        /// here that does not call cashdb.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables).Sort("WithdrawRecord", Sort, Id);
            AddSysLog(Id.ToString(), "WithdrawRecord", "sort");
            return "success";
        }

        /// <summary>
        /// ExcelData arrives URL-encoded and must decode to a JSON array. The loop starts at index
        /// 1, so element 0 never produces a row.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            var json = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < json.Count; i++)
            {
                JsonData obj = json[i];
                // Each new row gets only its create and update timestamps here. It is saved
                // immediately, one SaveChanges per element.
                WithdrawRecord data = new WithdrawRecord()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                };
                cashdb.WithdrawRecord.Add(data);
                cashdb.SaveChanges();
            }
            AddSysLog("0", "WithdrawRecord", "Import");
            return "success";
        }

        /// <summary>
        /// Uses the same filter as IndexData, but always reads page 1 with a limit of 20000, so at
        /// most 20000 rows are exported. It selects only the fourteen columns named in the column
        /// list.
        /// </summary>
        public JsonResult ExportExcel(WithdrawRecord data, string TradeStatusSelect, string CashChannelSelect)
        {
            var dataSearch = new Dictionary<string, string>();
            dataSearch.Add("CashRecNo", "1");
            dataSearch.Add("PartnerTradeNo", "1");
            dataSearch.Add("UserMobile", "1");
            dataSearch.Add("BizTime", "3");
            dataSearch.Add("ChannelCode", "1");
            dataSearch.Add("TransCompleteTime", "3");
            string extendsql = " and Status>-1";
            int tradeStatus;
            if (!string.IsNullOrEmpty(TradeStatusSelect) && int.TryParse(TradeStatusSelect, out tradeStatus))
            {
                extendsql += " and TradeStatus=" + tradeStatus;
            }
            if (!string.IsNullOrEmpty(CashChannelSelect))
            {
                extendsql += " and CashChannel='" + CashChannelSelect.Replace("\\", "\\\\").Replace("'", "''") + "'";
            }

            var json = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables).IndexData("WithdrawRecord", dataSearch, "Id desc", "0", 1, 20000, extendsql, "CashRecNo,UserId,UserMobile,UserName,IdcardNo,BankCardNo,ChannelCode,ChannelName,TradeAmount,TradeFee,ManageFee,TradeStatus,TransCompleteTime,CashChannel", false);
            List<Dictionary<string, object>> datalist = json["data"] as List<Dictionary<string, object>>;
            foreach (var d in datalist)
            {
                // Unlike IndexData, the label overwrites TradeStatus itself, because the
                // spreadsheet column is keyed by TradeStatus. A code outside 0 to 8 is exported as
                // the number.
                int sts = int.Parse(d["TradeStatus"].ToString());
                if (sts == 0)
                    d["TradeStatus"] = "初始化";
                if (sts == 1)
                    d["TradeStatus"] = "未审核,待打款";
                if (sts == 2)
                    d["TradeStatus"] = "审核通过,待打款";
                if (sts == 3)
                    d["TradeStatus"] = "审核不通过,已解冻";
                if (sts == 4)
                    d["TradeStatus"] = "冻结失败(预留)";
                if (sts == 5)
                    d["TradeStatus"] = "代付成功";
                if (sts == 6)
                    d["TradeStatus"] = "代付失败,待核实";
                if (sts == 7)
                    d["TradeStatus"] = "代付失败,已解冻";
                if (sts == 8)
                    d["TradeStatus"] = "代付处理中";

                string CashChannel = d["CashChannel"].ToString();
                if (CashChannel == "CloudAcc")
                    d["CashChannel"] = "云账户";
                if (CashChannel == "KuaiQian")
                    d["CashChannel"] = "快钱";
                if (CashChannel == "CloudPay")
                    d["CashChannel"] = "云银付";
                if (CashChannel == "CloudPayAF")
                    d["CashChannel"] = "安福灵新";
                if (CashChannel == "JuHeBa")
                    d["CashChannel"] = "聚合吧云慧算";
                if (CashChannel == "")
                    d["CashChannel"] = "";
            }
            // The response envelope carries a status, a file name and the rows. The file name is
            // stamped with the current time in yyyy-MM-ddTHH:mm:ss form.
            var data2 = new Dictionary<string, object>();
            data2.Add("Status", "1");
            data2.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            data2.Add("Obj", datalist);
            // Maps each exported column key to its header text. It has the same keys in the same
            // order as the select list passed to IndexData above.
            var fieldCol = new Dictionary<string, object>();

            fieldCol.Add("CashRecNo", "提现单号");
            fieldCol.Add("UserId", "创客");
            fieldCol.Add("UserMobile", "用户手机号");
            fieldCol.Add("UserName", "用户姓名");
            fieldCol.Add("IdcardNo", "身份证号");
            fieldCol.Add("BankCardNo", "提现卡号");
            fieldCol.Add("ChannelCode", "渠道编号");
            fieldCol.Add("ChannelName", "渠道名称");
            fieldCol.Add("TradeAmount", "交易金额");
            fieldCol.Add("TradeFee", "交易渠道手续费");
            fieldCol.Add("ManageFee", "交易平台管理");
            fieldCol.Add("TradeStatus", "订单状态");
            fieldCol.Add("TransCompleteTime", "交易完成时间");
            fieldCol.Add("CashChannel", "代付渠道");
            data2.Add("Fields", fieldCol);
            AddSysLog("0", "WithdrawRecord", "ExportExcel");
            return Json(data2);
        }

    }
}

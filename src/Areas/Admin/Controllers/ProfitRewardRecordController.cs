/*
 * Serves the admin pages for profit reward records: a filtered, paged list with per-row user names
 * and summed totals, status changes, an Excel export and the posting of last month's profits to
 * user accounts. IndexData and ExportExcel build one SQL fragment from the request filters.
 * IndexData sends that fragment both to AdminContentOther.IndexData and to four raw sum queries,
 * so its totals use the same filters as the grid. Syncing runs in two passes keyed by OpType: pass
 * 0 adds amounts to statistics tables and pass 1 credits account balances. Each pass reads rows
 * whose status equals OpType and moves them to OpType + 1, so pass 1 picks up what pass 0 marked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 分润金额统计
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProfitRewardRecordController : BaseController
    {
        #region 构造函数

        /// <summary>
        /// Sets the static OtherMySqlConn.connstr from the SqlConnStr setting each time a
        /// controller is built, because every raw SQL call in this class (the sum queries and the
        /// sync steps) runs through that shared static connection string.
        /// </summary>
        public ProfitRewardRecordController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, Microsoft.Extensions.Options.IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        #endregion 构造函数

        #region 列表

        /// <summary>
        /// Builds no query here: it only turns three filter values into a where-object string that
        /// the view embeds. For example, ProfitType 0, CheckStatus 1 and a null TradeMonth give `,
        /// where: {ProfitType:"0",CheckStatus:"1",TradeMonth:""}`, since a null string concatenates
        /// as empty.
        /// </summary>
        public IActionResult Index(ProfitRewardRecord data, string right, string BrandId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            ViewBag.BrandId = BrandId;

            string Condition = "";

            Condition += "ProfitType:\"" + (data.ProfitType).ToString() + "\",";

            Condition += "CheckStatus:\"" + (data.CheckStatus).ToString() + "\",";

            Condition += "TradeMonth:\"" + data.TradeMonth + "\",";

            // Three key/value pairs are always appended above, so Condition is never empty here
            // and this branch always runs; it removes the trailing comma before wrapping the pairs
            // in braces.
            if (!string.IsNullOrEmpty(Condition))
            {
                    Condition = Condition.TrimEnd(',');
                    Condition = @", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;

            return View();
        }

        /// <summary>
        /// 列表
        /// </summary>
        public JsonResult IndexData(ProfitRewardRecord data, string right, string BrandId, string MakerCode, string RealName, string ProfitTypeSelect, string CheckStatusSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            var con = new Dictionary<string, string>();
            con.Add("BrandId", "1");
            con.Add("TopUserId", "0");

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            ViewBag.BrandId = BrandId;

            // Every clause starts with " and", so the fragment can follow any existing where
            // clause, both inside IndexData and after "where BrandId=..." in the sum queries
            // below. Status -1 is the value Delete writes, so those rows drop out of the list and
            // the totals.
            string Condition = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // The maker code is matched through the UserForMakerCode table and placed inside a
                // quoted literal with backslashes and single quotes doubled, so an input such as
                // O'Neil is sent as O''Neil. RealName below follows the same pattern against
                // UserForRealName.
                Condition += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + MakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                Condition += " and UserId in (select UserId from UserForRealName where RealName='" + RealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(ProfitTypeSelect))
            {
                // int.Parse turns the select value into a bare integer literal. Non-numeric input
                // throws FormatException and fails the request, so no text is added to the SQL.
                Condition += " and ProfitType=" + int.Parse(ProfitTypeSelect) + "";
            }
            if (!string.IsNullOrEmpty(CheckStatusSelect))
            {
                Condition += " and CheckStatus=" + int.Parse(CheckStatusSelect) + "";
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // CreateDateData is expected as "start - end", split on " - ". Input without that
                // separator yields a single element, and cda[1] then throws
                // IndexOutOfRangeException.
                string[] cda = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string sdata = cda[0].Replace("\\", "\\\\").Replace("'", "''");
                string edata = cda[1].Replace("\\", "\\\\").Replace("'", "''");
                // Padding the start with 00:00:00 and the end with 23:59:59 makes both days fully
                // inclusive. For example, "A - B" covers all of day A through the last second of
                // day B.
                Condition += " and CreateDate>='" + sdata + " 00:00:00' and CreateDate<='" + edata + " 23:59:59'";
            }
            // Returns one page (page, limit) of ProfitRewardRecord rows, ordered by Id descending,
            // with the extra Condition applied. The rows sit under the "data" key and are enriched
            // in place below before being serialized.
            Dictionary<string, object> retData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitRewardRecord", con, "Id desc", "0", page, limit, Condition, "*");

            // The as-cast gives null when "data" is not a list of dictionaries, and the foreach
            // would then throw NullReferenceException.
            List<Dictionary<string, object>> datadic = retData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> item in datadic)
            {
                // Each row runs two Users queries (its own user and its top user), so a page of 30
                // rows costs 60 extra lookups. A missing user is replaced by an empty Users
                // object, so the name columns come out as that object's defaults rather than
                // throwing.
                int UserId = int.Parse(item["UserId"].ToString());
                var uinfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = uinfo.MakerCode;
                item["RealName"] = uinfo.RealName;

                int TopUserId = int.Parse(item["TopUserId"].ToString());
                var uplevelInfo = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                item["TopMakerCode"] = uplevelInfo.MakerCode;
                item["TopRealName"] = uplevelInfo.RealName;

                // Numeric ProfitType codes 0, 1 and 2 are swapped for display labels. Any other
                // value keeps its number. CheckStatus below does the same for 0 and 1 only.
                int ptype = int.Parse(item["ProfitType"].ToString());
                if (ptype == 0)
                    item["ProfitType"] = "直营商户交易分润";
                if (ptype == 1)
                    item["ProfitType"] = "团队交易分润";
                if (ptype == 2)
                    item["ProfitType"] = "其他";

                int cstatus = int.Parse(item["CheckStatus"].ToString());
                if (cstatus == 0)
                    item["CheckStatus"] = "初始";
                if (cstatus == 1)
                    item["CheckStatus"] = "已验证和同步";

                // The three "other product" amounts are joined into one HTML string with <br />
                // breaks that overwrites OtherTradeAmt. The cell then holds display text, not a
                // number. Every value is read before the key is reassigned, so the first line
                // still shows the raw amount.
                string HasShow = "";
                HasShow += "其他产品交易总金额:" + item["OtherTradeAmt"].ToString() + "<br />";
                HasShow += "其他产品贷记卡交易总金额:" + item["OtherCreditTradeAmt"].ToString() + "<br />";
                HasShow += "其他产品借记卡非封顶交易总金额:" + item["OtherDebitNotCapTradeAmt"].ToString() + "<br />";
                item["OtherTradeAmt"] = HasShow;

                HasShow = "";
                HasShow += "贷记卡交易总金额:" + item["CreditTradeAmt"].ToString() + "<br />";
                HasShow += "(云闪付)贷记卡交易总金额:" + item["QrCreditTradeAmt"].ToString() + "<br />";
                HasShow += "(非云闪付)贷记卡交易总金额:" + item["NonQrCreditTradeAmt"].ToString() + "<br />";
                HasShow += "(非扶持期)(非云闪付)贷记卡交易总金额:" + item["NotHelpCreditTradeAmt"].ToString() + "<br />";
                HasShow += "(扶持期)(非云闪付)贷记卡交易总金额:" + item["HelpCreditTradeAmt"].ToString() + "<br />";
                // CreditTradeAmt is read on the first line of its block and only then overwritten
                // with the HTML summary. Reversing these steps would print the summary inside
                // itself.
                item["CreditTradeAmt"] = HasShow;

                HasShow = "";
                HasShow += "商户非封顶借记卡交易总额:" + item["DebitNonCapTradeAmt"].ToString() + "<br />";
                HasShow += "(云闪付)商户非封顶借记卡交易总额:" + item["QrDebitNotCapTradeAmt"].ToString() + "<br />";
                HasShow += "(非云闪付)商户非封顶借记卡交易总额:" + item["NonQrDebitNotCapTradeAmt"].ToString() + "<br />";
                HasShow += "(非扶持期)(非云闪付)借记卡非封顶交易总金额:" + item["NotHelpDebitNonCapTradeAmt"].ToString() + "<br />";
                HasShow += "(扶持期)(非云闪付)借记卡非封顶交易总金额:" + item["HelpDebitNonCapTradeAmt"].ToString() + "<br />";
                HasShow += "商户借记卡封顶交易总额:" + item["DebitCapTradeAmt"].ToString() + "<br />";
                HasShow += "商户借记卡封顶交易总笔数:" + item["DebitCapTradeNum"].ToString() + "<br />";
                // The debit summary goes into a new key, MerDebitTradeAmt, and the profit
                // summaries below go into CreditProfitAmt and DebitProfitAmt. The raw debit and
                // profit columns stay numeric in the row.
                item["MerDebitTradeAmt"] = HasShow;



                HasShow = "";
                HasShow += "贷记卡分润总金额:" + item["CreditTradeProfit"].ToString() + "<br />";
                HasShow += "(云闪付)贷记卡交易分润:" + item["QrCreditTradeProfit"].ToString() + "<br />";
                HasShow += "(非云闪付)贷记卡交易分润:" + item["NonQrCreditTradeProfit"].ToString() + "<br />";
                HasShow += "(非扶持期)(非云闪付)贷记卡分润总金额:" + item["NotHelpCreditTradeProfit"].ToString() + "<br />";
                HasShow += "(扶持期)(非云闪付)贷记卡分润总金额:" + item["HelpCreditTradeProfit"].ToString() + "<br />";
                item["CreditProfitAmt"] = HasShow;

                HasShow = "";
                HasShow += "借记卡非封顶交易分润总金额:" + item["DebitNonTradeCapProfit"].ToString() + "<br />";
                HasShow += "(云闪付)借记卡非封顶交易分润总金额:" + item["QrDebitNonTradeCapProfit"].ToString() + "<br />";
                HasShow += "(非云闪付)借记卡非封顶交易分润总金额:" + item["NonQrDebitNonTradeCapProfit"].ToString() + "<br />";
                HasShow += "(非扶持期)(非云闪付)借记卡非封顶交易分润总金额:" + item["NotHelpDebitNonTradeCapProfit"].ToString() + "<br />";
                HasShow += "(扶持期)(非云闪付)借记卡非封顶交易分润总金额:" + item["HelpDebitNonTradeCapProfit"].ToString() + "<br />";
                HasShow += "借记卡封顶交易分润总金额:" + item["DebitTradeCapProfit"].ToString() + "<br />";
                item["DebitProfitAmt"] = HasShow;
            }

            var retOther = new Dictionary<string, object>();

            // These "0.00" strings are returned only when a sum query comes back with no rows. A
            // sum() with no group by still returns one row, so in practice the parsed value
            // replaces them.
            string MerchantTradeAmount= "0.00";
            string CreditTradeAmount = "0.00";
            string MerchantProfitAmount = "0.00";
            string CreditProfitAmount= "0.00";

            // A null BrandId becomes an empty string, so the totals then match rows whose BrandId
            // is ''. The value is escaped the same way as the text filters.
            string SafeBrandId = (BrandId ?? "").Replace("\\", "\\\\").Replace("'", "''");

            // The totals run over all rows matching BrandId plus Condition, not just the current
            // page. Each of the four figures is its own full aggregate query. The cell is passed
            // through Library.function.CheckNum before decimal.Parse.
            var dbResultForTradeAmount = Library.OtherMySqlConn.dtable("select sum(TradeAmt) from ProfitRewardRecord where BrandId='" + SafeBrandId + "'" + Condition);
            if (dbResultForTradeAmount.Rows.Count > 0)
            {
                MerchantTradeAmount = decimal.Parse(Library.function.CheckNum(dbResultForTradeAmount.Rows[0][0].ToString())).ToString();
            }
            var dbResultForCreditTradeAmount = Library.OtherMySqlConn.dtable("select sum(CreditTradeAmt) from ProfitRewardRecord where BrandId='" + SafeBrandId + "'" + Condition);
            if (dbResultForCreditTradeAmount.Rows.Count > 0)
            {
                CreditTradeAmount = decimal.Parse(Library.function.CheckNum(dbResultForCreditTradeAmount.Rows[0][0].ToString())).ToString();
            }

            var dbResultForTradeProfit = Library.OtherMySqlConn.dtable("select sum(TradeProfit) from ProfitRewardRecord where BrandId='" + SafeBrandId + "'" + Condition);
            if (dbResultForTradeProfit.Rows.Count > 0)
            {
                MerchantProfitAmount = decimal.Parse(Library.function.CheckNum(dbResultForTradeProfit.Rows[0][0].ToString())).ToString();
            }
            var dbResultForCreditTradeProfit = Library.OtherMySqlConn.dtable("select sum(CreditTradeProfit) from ProfitRewardRecord where BrandId='" + SafeBrandId + "'" + Condition);
            if (dbResultForCreditTradeProfit.Rows.Count > 0)
            {
                CreditProfitAmount = decimal.Parse(Library.function.CheckNum(dbResultForCreditTradeProfit.Rows[0][0].ToString())).ToString();
            }

            retOther.Add("MerchantTradeAmount", MerchantTradeAmount);
            retOther.Add("CreditTradeAmount", CreditTradeAmount);
            retOther.Add("MerchantProfitAmount", MerchantProfitAmount);
            retOther.Add("CreditProfitAmount", CreditProfitAmount);

            // The totals go under the "other" key next to IndexData's own keys. Dictionary.Add
            // throws if IndexData had already returned an "other" entry.
            retData.Add("other", retOther);

            JsonResult jsonResult = Json(retData);
            return jsonResult;
        }

        #endregion 列表

        #region 添加

        /// <summary>
        /// Renders the empty add form. Only the permission info and the right parameter are passed
        /// to the view.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// 添加
        /// </summary>
        [HttpPost]
        public string Add(ProfitRewardRecord data)
        {
            //添加扩展字段
            var conExtend = new Dictionary<string, object>();
            conExtend.Add("SeoTitle", data.SeoTitle);
            conExtend.Add("SeoKeyword", data.SeoKeyword);
            conExtend.Add("SeoDescription", data.SeoDescription);

            // The new row is written through AdminContentOther with the current HTTP context, the
            // table name and the three Seo values collected in conExtend.
            int returnid = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProfitRewardRecord", conExtend, 0);

            AddSysLog(data.Id.ToString(), "ProfitRewardRecord", "add");

            // Saves whatever is pending on the controller's shared db context after the add and
            // the system log call.
            db.SaveChanges();

            return "success";
        }

        #endregion 添加

        #region 修改

        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // A missing Id, including the default 0, yields an empty ProfitRewardRecord, so the
            // view renders a blank form instead of failing on null.
            ProfitRewardRecord data = db.ProfitRewardRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new ProfitRewardRecord();

            ViewBag.data = data;

            return View();
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        [HttpPost]
        public string Edit(ProfitRewardRecord data)
        {
            //编辑
            var conExtend = new Dictionary<string, object>();
            conExtend.Add("SeoTitle", data.SeoTitle);
            conExtend.Add("SeoKeyword", data.SeoKeyword);
            conExtend.Add("SeoDescription", data.SeoDescription);
            // Updates the row identified by data.Id through AdminContentOther, passing the same
            // three Seo values as Add.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitRewardRecord", conExtend, data.Id);

            AddSysLog(data.Id.ToString(), "ProfitRewardRecord", "update");

            db.SaveChanges();

            return "success";
        }

        #endregion 修改

        #region 删除

        public string Delete(string Id)
        {
            // Id is a comma-separated list; for example, "3,7,9" produces three separate Edit
            // calls. A null Id throws on Split. An empty string gives one empty element, and
            // int.Parse throws on it.
            string[] Ids = Id.Split(',');

            // The log entry is written before the loop. If a later id fails to parse, the log
            // already names the whole list and the ids before it are already updated.
            AddSysLog(Id, "ProfitRewardRecord", "del");

            foreach (string val in Ids)
            {
                var VId = int.Parse(val);

                var conExtend = new Dictionary<string, object>();
                // Delete is a soft delete: Status -1 is excluded by the " and Status>-1" filter in
                // IndexData, ExportExcel and the totals, but the row stays in the table.
                conExtend.Add("Status", -1);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitRewardRecord", conExtend, VId);
            }

            db.SaveChanges();

            return "success";
        }

        #endregion 删除

        #region 开启

        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');

            AddSysLog(Id, "ProfitRewardRecord", "open");

            foreach (string val in Ids)
            {
                var VId = int.Parse(val);

                var conExtend = new Dictionary<string, object>();
                // Open sets Status 1 and Close below sets Status 0. Both values pass the Status>-1
                // filter, so opened and closed rows stay listed.
                conExtend.Add("Status", 1);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitRewardRecord", conExtend, VId);
            }

            db.SaveChanges();

            return "success";
        }

        #endregion 开启

        #region 禁用

        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');

            AddSysLog(Id, "ProfitRewardRecord", "close");

            foreach (string val in Ids)
            {
                var VId = int.Parse(val);

                var conExtend = new Dictionary<string, object>();
                conExtend.Add("Status", 0);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProfitRewardRecord", conExtend, VId);
            }

            db.SaveChanges();

            return "success";
        }

        #endregion 禁用

        #region 排序

        public string Sort(int Id, int Sort)
        {
            // The new sort value is handed to AdminContentOther.Sort for this one Id. Unlike the
            // other actions, this one does not call db.SaveChanges afterwards.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProfitRewardRecord", Sort, Id);

            AddSysLog(Id.ToString(), "ProfitRewardRecord", "sort");

            return "success";
        }

        #endregion 排序

        #region 导入

        public string Import(string ExcelData)
        {
            // The sheet data arrives URL-encoded and is decoded before LitJson parses it into an
            // array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);

            JsonData ret = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 of the parsed array is skipped. SaveChanges
            // runs once per element rather than once at the end.
            for (int i = 1; i < ret.Count; i++)
            {
                JsonData item = ret[i];

                db.ProfitRewardRecord.Add(new ProfitRewardRecord()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });

                db.SaveChanges();
            }

            AddSysLog("0", "ProfitRewardRecord", "Import");

            return "success";
        }

        #endregion 导入

        #region 导出

        /// <summary>
        /// Applies the same maker code, name, profit type and check status filters as IndexData but
        /// has no date range. It returns rows with readable labels plus a key-to-heading map for
        /// building the spreadsheet.
        /// </summary>
        public JsonResult ExportExcel(ProfitRewardRecord data, string MakerCode, string RealName, string ProfitTypeSelect, string CheckStatusSelect)
        {
            var con = new Dictionary<string, string>();
            con.Add("BrandId", "1");
            con.Add("CreateDate", "3");
            con.Add("TopUserId", "0");

            string Condition = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                Condition += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + MakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                Condition += " and UserId in (select UserId from UserForRealName where RealName='" + RealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(ProfitTypeSelect))
            {
                Condition += " and ProfitType=" + int.Parse(ProfitTypeSelect) + "";
            }
            if (!string.IsNullOrEmpty(CheckStatusSelect))
            {
                Condition += " and CheckStatus=" + int.Parse(CheckStatusSelect) + "";
            }
            // Fetches page 1 with a limit of 20000 and an explicit column list, so at most 20000
            // matching rows are exported. Unlike IndexData, no HTML summaries are built, so the
            // amount columns stay numeric.
            Dictionary<string, object> retData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProfitRewardRecord", con, "Id desc", "0", 1, 20000, Condition, "UserId,TopUserId,ProfitType,OtherTradeAmt,OtherCreditTradeAmt,OtherDebitNotCapTradeAmt,TradeAmt,CreditTradeAmt,QrCreditTradeAmt,NonQrCreditTradeAmt,DebitNonCapTradeAmt,QrDebitNotCapTradeAmt,NonQrDebitNotCapTradeAmt,DebitCapTradeAmt,DebitCapTradeNum,TradeProfit,CreditTradeProfit,QrCreditTradeProfit,NonQrCreditTradeProfit,DebitNonTradeCapProfit,QrDebitNonTradeCapProfit,NonQrDebitNonTradeCapProfit,DebitTradeCapProfit,CheckStatus,TradeMonth,RecordNo", false);
            List<Dictionary<string, object>> datadic = retData["data"] as List<Dictionary<string, object>>;

            foreach (Dictionary<string, object> item in datadic)
            {
                int UserId = int.Parse(item["UserId"].ToString());
                var uinfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = uinfo.MakerCode;
                item["RealName"] = uinfo.RealName;

                int TopUserId = int.Parse(item["TopUserId"].ToString());
                var uplevelInfo = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                item["TopMakerCode"] = uplevelInfo.MakerCode;
                item["TopRealName"] = uplevelInfo.RealName;

                int ptype = int.Parse(item["ProfitType"].ToString());
                if (ptype == 0)
                    item["ProfitType"] = "直营商户交易分润";
                if (ptype == 1)
                    item["ProfitType"] = "团队交易分润";
                if (ptype == 2)
                    item["ProfitType"] = "其他";

                int cstatus = int.Parse(item["CheckStatus"].ToString());
                if (cstatus == 0)
                    item["CheckStatus"] = "初始";
                if (cstatus == 1)
                    item["CheckStatus"] = "已验证和同步";

                // UserId and TopUserId are needed only for the name lookups above. They are
                // removed afterwards so they do not appear as columns.
                item.Remove("UserId");
                item.Remove("TopUserId");                
            }

            var dataDic = new Dictionary<string, object>();
            dataDic.Add("Status", "1");
            // The file name carries the current time. The literal T between date and time is
            // copied as is, because T is not a format specifier.
            dataDic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dataDic.Add("Obj", datadic);

            // Fields maps each row key to its column heading. Keys that are absent here, such as
            // the OtherTradeAmt summaries' parts, still sit in each row, and the consumer decides
            // what to print.
            var Fields = new Dictionary<string, object>();

            Fields.Add("RecordNo", "记录单号");
            Fields.Add("MakerCode", "创客编号");
            Fields.Add("RealName", "创客姓名");
            Fields.Add("TopMakerCode", "顶级创客编号");
            Fields.Add("TopRealName", "顶级创客名称");
            Fields.Add("TradeMonth", "交易月");
            Fields.Add("ProfitType", "创客分润类型");

            Fields.Add("OtherTradeAmt", "其他产品交易总金额");
            Fields.Add("OtherCreditTradeAmt", "其他产品贷记卡交易总金额");
            Fields.Add("OtherDebitNotCapTradeAmt", "其他产品借记卡非封顶交易总金额");
            Fields.Add("TradeAmt", "商户交易总额");
            Fields.Add("CreditTradeAmt", "贷记卡交易总金额");
            Fields.Add("QrCreditTradeAmt", "(云闪付)贷记卡交易总金额");
            Fields.Add("NonQrCreditTradeAmt", "(非云闪付)贷记卡交易总金额");
            Fields.Add("DebitNonCapTradeAmt", "商户非封顶借记卡交易总额");
            Fields.Add("QrDebitNotCapTradeAmt", "(云闪付)商户非封顶借记卡交易总额");
            Fields.Add("NonQrDebitNotCapTradeAmt", "(非云闪付)商户非封顶借记卡交易总额");
            Fields.Add("DebitCapTradeAmt", "商户借记卡封顶交易总额");
            Fields.Add("DebitCapTradeNum", "商户借记卡封顶交易总笔数");
            Fields.Add("TradeProfit", "交易分润");
            Fields.Add("CreditTradeProfit", "贷记卡分润总金额");
            Fields.Add("QrCreditTradeProfit", "(云闪付)贷记卡交易分润");
            Fields.Add("NonQrCreditTradeProfit", "(非云闪付)贷记卡交易分润");
            Fields.Add("DebitNonTradeCapProfit", "借记卡非封顶交易分润总金额");
            Fields.Add("QrDebitNonTradeCapProfit", "(云闪付)借记卡非封顶交易分润总金额");
            Fields.Add("NonQrDebitNonTradeCapProfit", "(非云闪付)借记卡非封顶交易分润总金额");
            Fields.Add("DebitTradeCapProfit", "借记卡封顶交易分润总金额");

            Fields.Add("CheckStatus", "验证和同步账户状态");

            dataDic.Add("Fields", Fields);

            AddSysLog("0", "ProfitRewardRecord", "ExportExcel");

            JsonResult jsonResult = Json(dataDic);
            return jsonResult;
        }

        #endregion 导出

        #region 同步交易分润到用户账号余额

        public string SycnData(int BrandId, int OpType = 0)
        {
            // Syncs always target the previous calendar month as yyyyMM. AddMonths handles the
            // year boundary, so a run in month 01 targets month 12 of the prior year.
            string PriceMonth = DateTime.Now.AddMonths(-1).ToString("yyyyMM");

            // OpType 0 adds no suffix, and OpType 1 adds "-1". Each pass therefore has its own
            // marker file, and running pass 0 does not block pass 1 for the same month.
            string OpTypeKey = "";
            if (OpType > 0)
            {
                OpTypeKey = "-" + OpType.ToString();
            }            

            // The marker path is /Balance/{BrandId}/{month}{suffix}.txt. For example, BrandId 3
            // with OpType 1 reads /Balance/3/<month>-1.txt. A non-empty content means this brand,
            // month and pass were already started.
            string writeBase = Library.function.ReadInstance("/Balance/" + BrandId.ToString() + "/" + PriceMonth + OpTypeKey + ".txt");
            if (string.IsNullOrEmpty(writeBase))
            {
                // The marker is written with the current time before the work is queued, so a
                // second click returns the "already synced" message instead of queuing again.
                Library.function.WritePage("/Balance/" + BrandId.ToString() + "/", PriceMonth + OpTypeKey + ".txt", DateTime.Now.ToString());

                // The brand-wide sync is not done here. One entry of the form
                // BrandId#cut#month#cut#OpType#cut#SysUserName is pushed onto the Redis list
                // SycnProfitQueue2 for a separate consumer to split on "#cut#".
                RedisDbconn.Instance.AddList("SycnProfitQueue2", BrandId.ToString() + "#cut#" + PriceMonth + "#cut#" + OpType.ToString()+ "#cut#"+ SysUserName);

                return "success";
            }
            else
            {
                return PriceMonth + "分润已同步，请勿重复操作";
            }
        }

        /// <summary>
        /// Runs the same month sync for one maker code, synchronously in this request. It first
        /// checks a marker file kept in a per-maker subfolder, separate from the brand-wide one.
        /// </summary>
        public string SycnDataByCondi(int BrandId, string MakerCode, int OpType = 0)
        {
            string PriceMonth = DateTime.Now.AddMonths(-1).ToString("yyyyMM");

            string OpTypeKey = "";
            if (OpType > 0)
            {
                OpTypeKey = "-" + OpType.ToString();
            }

            // MakerCode becomes a folder name in the marker path. The check rejects "..",
            // backslashes and characters not allowed in file names before any path is built. An
            // empty MakerCode is rejected too, as its marker would land in the brand folder.
            if (string.IsNullOrEmpty(MakerCode) || MakerCode.Contains("..") || MakerCode.Contains("\\") || MakerCode.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                return "创客编号格式不正确";
            }

            // The marker lives at /Balance/{BrandId}/{MakerCode}/{month}{suffix}.txt. A per-maker
            // run therefore neither blocks nor is blocked by the brand-wide marker for the same
            // month and pass.
            string writeBase = Library.function.ReadInstance("/Balance/" + BrandId.ToString() + "/" + MakerCode + "/" + PriceMonth + OpTypeKey + ".txt");
            if (string.IsNullOrEmpty(writeBase))
            {
                Library.function.WritePage("/Balance/" + BrandId.ToString() + "/" + MakerCode + "/", PriceMonth + OpTypeKey + ".txt", DateTime.Now.ToString());

                // An unknown maker code yields an empty UserForMakerCode, so both steps below then
                // run their queries for UserId 0. The marker file has already been written by
                // then.
                var userinfo = db.UserForMakerCode.Where(m => m.MakerCode == MakerCode).FirstOrDefault() ?? new UserForMakerCode();

                // Trade profit runs first and subsidy second. Each step opens its own context and
                // catches errors per row, so a failure in the first does not stop the second.
                DoTradeProfitByCondi(userinfo.UserId, BrandId, PriceMonth, OpType);
                DoSubsidyProfitByCondi(userinfo.UserId, BrandId, PriceMonth, OpType);

                return "success";
            }
            else
            {
                return PriceMonth + "分润已同步，请勿重复操作";
            }                
        }

        void DoTradeProfitByCondi(int Id,int BrandId, string date, int OpType = 0)
        {
            // Rows are read with CheckStatus equal to OpType and moved to OpType + 1. Pass 0 reads
            // status 0 and leaves 1; pass 1 reads 1 and leaves 2.
            int OpTypeNext = OpType + 1;

            // Uses a fresh WebCMSEntities instead of the controller's db, so the per-row
            // transactions below cover only this context.
            WebCMSEntities dbm = new WebCMSEntities();
            //交易分润
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
            // One row comes back per ProfitType. The amount posted is the sum of the three profit
            // columns, the QR credit profit being part of CreditTradeProfit. For example, 10.00 +
            // 2.50 + 0.50 gives 13.00 for that type.
            var dbResult = Library.OtherMySqlConn.dtable("select UserId,ProfitType,sum(CreditTradeProfit+DebitNonTradeCapProfit+DebitTradeCapProfit) from ProfitRewardRecord where CheckStatus=" + OpType + " and BrandId=" + BrandId + " and TradeMonth='" + date + "' and UserId=" + Id + " group by UserId,ProfitType");
            // The query groups by UserId and ProfitType, so a user with no matching rows yields no
            // rows and the loop does nothing.
            foreach (DataRow dr in dbResult.Rows)
            {
                int UserId = int.Parse(dr["UserId"].ToString());
                // ProfitType is kept as a number for two later uses: choosing the account record's
                // remark and limiting the status update to this type's rows.
                ulong ProfitType = ulong.Parse(dr["ProfitType"].ToString());

                decimal TradeProfit = decimal.Parse(dr[2].ToString());

                // Each grouped row gets its own transaction, so a failure rolls back only that
                // user and type while the loop continues with the next row.
                var transaction = dbm.Database.BeginTransaction();
                try
                {
                    var userinfo = dbm.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();

                    if (OpType == 0)
                    {
                        // Pass 0 keeps one ProfitRecord per user, brand and month, with the month
                        // stored in SeoTitle. It is created and saved on first use so that later
                        // rows find it.
                        var profitRecord = dbm.ProfitRecord.Where(m => m.UserId == UserId && m.BrandId == BrandId && m.SeoTitle == date).FirstOrDefault();
                        if (profitRecord == null)
                        {
                            var addProfitRecord = new ProfitRecord()
                            {
                                CreateDate = DateTime.Now,
                                CreateMan = SysUserName,
                                SeoTitle = date,
                                ParentNav = userinfo.ParentNav,
                                BrandId = BrandId,
                                UserId = UserId
                            };
                            profitRecord = dbm.ProfitRecord.Add(addProfitRecord).Entity;
                            dbm.SaveChanges();
                        }

                        // Both ProfitType rows of a user add into the same record. For example,
                        // 13.00 from type 0 plus 4.00 from type 1 leaves ProfitAmount at 17.00
                        // more than before.
                        profitRecord.ProfitAmount += TradeProfit;

                        string IdBrand = UserId.ToString() + "_" + BrandId.ToString();
                        // UserMachineData is keyed by "UserId_BrandId", such as "42_3" for user 42
                        // and brand 3. When no such row exists, the statistic is skipped and no
                        // row is created.
                        var usermachine = dbm.UserMachineData.Where(m => m.IdBrand == IdBrand).FirstOrDefault();
                        if (usermachine != null)
                        {
                            usermachine.TradeProfit += TradeProfit;
                        }

                        dbm.SaveChanges();
                    }
                    else if(OpType == 1)
                    {
                        // Pass 1 credits the account whose Id equals the user id. A missing
                        // account is created with Id and UserId both set to the user id and saved
                        // before it is changed.
                        var finditem = dbm.UserAccount.Where(m => m.Id == UserId).FirstOrDefault();
                        if (finditem == null)
                        {
                            var adduseraccount = new UserAccount()
                            {
                                Id = UserId,
                                UserId = UserId                                
                            };

                            finditem = dbm.UserAccount.Add(adduseraccount).Entity;

                            dbm.SaveChanges();
                        }

                        // The before and after snapshots let each UserAccountRecord show the full
                        // change. For example, balance 100.00 and total 500.00 with a profit of
                        // 13.00 become 113.00 and 513.00, while the freeze amount stays equal
                        // before and after.
                        decimal BeforeTotalAmount = finditem.TotalAmount;
                        decimal BeforeFreezeAmount = finditem.FreezeAmount;
                        decimal BeforeBalanceAmount = finditem.BalanceAmount;

                        finditem.BalanceAmount += TradeProfit;
                        finditem.TotalAmount += TradeProfit;

                        decimal AfterTotalAmount = finditem.TotalAmount;
                        decimal AfterFreezeAmount = finditem.FreezeAmount;
                        decimal AfterBalanceAmount = finditem.BalanceAmount;

                        // ChangeType 1 marks a trade-profit credit. The remark depends on
                        // ProfitType: 1 gives "直拓商户分润" and every other type gives "品牌推广服务费".
                        var addaccountrecord = new UserAccountRecord(){
                                CreateDate = DateTime.Now,
                                UpdateDate = DateTime.Now,
                                UserId = UserId,
                                ProductType = BrandId,
                                ChangeType = 1,
                                ChangeAmount = TradeProfit,
                                BeforeTotalAmount = BeforeTotalAmount,
                                AfterTotalAmount = AfterTotalAmount,
                                BeforeFreezeAmount = BeforeFreezeAmount,
                                AfterFreezeAmount = AfterFreezeAmount,
                                BeforeBalanceAmount= BeforeBalanceAmount,
                                AfterBalanceAmount = AfterBalanceAmount,
                                Remark= ProfitType == 1 ? "直拓商户分润" : "品牌推广服务费"
                        };

                        var transResult = dbm.UserAccountRecord.Add(addaccountrecord).Entity;
                        dbm.SaveChanges();

                        //清除缓存
                        RedisDbconn.Instance.Clear("UserAccount:" + UserId.ToString());
                        // The cached account and this month's income key are cleared after the
                        // save, so the next read reloads the new balance. The key uses the current
                        // month, not the synced month.
                        RedisDbconn.Instance.Clear("UserAccount:Income:" + UserId.ToString() + ":" + DateTime.Now.ToString("yyyyMM"));
                        //清除缓存
                    }
                    
                    // The status update runs after the commit through OtherMySqlConn, not through
                    // dbm. It is therefore outside the transaction and is limited by brand, month,
                    // user and this ProfitType.
                    transaction.Commit();

                    //修改状态
                    Library.OtherMySqlConn.op("update ProfitRewardRecord set CheckStatus=" + OpTypeNext + " where BrandId=" + BrandId + " and TradeMonth='" + date + "' and UserId=" + UserId + " and ProfitType=" + ProfitType);
                }
                catch (Exception ex)
                {
                    // The log records the user, type and amount of the failed row together with
                    // the exception, under the "同步到余额异常" category.
                    Library.function.WriteLog(DateTime.Now.ToString() + "\n" + UserId.ToString() + "," + ProfitType.ToString() + "," + TradeProfit.ToString() + "\n" + ex.ToString(), "同步到余额异常");
                    transaction.Rollback();
                    // Clearing the change tracker drops the failed row's pending entities. Without
                    // it, the next row's SaveChanges on the same context would try to write them
                    // again.
                    dbm.ChangeTracker.Clear();
                }
            }
            // The context is disposed once, after every grouped row has been processed.
            dbm.Dispose();
        }

        /// <summary>
        /// Follows the same two-pass pattern for subsidies: ProfitSubsidyDetail rows with Status
        /// equal to OpType are summed per SubsidyUserId and moved to OpType + 1 after each commit.
        /// </summary>
        void DoSubsidyProfitByCondi(int Id, int BrandId, string date, int OpType = 0)
        {
            int OpTypeNext = OpType + 1;

            WebCMSEntities dbm = new WebCMSEntities();
            //直营商户补贴计算分润到账户余额
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
            // The query sums SubsidyProfitRate for the one requested user and groups by
            // SubsidyUserId, so it yields at most one row, or none when nothing matches.
            var dbResult = Library.OtherMySqlConn.dtable("select SubsidyUserId,sum(SubsidyProfitRate) from ProfitSubsidyDetail where Status=" + OpType + " and BrandId=" + BrandId + " and TradeMonth='" + date + "' and SubsidyUserId=" + Id + " GROUP BY SubsidyUserId");
            foreach (DataRow dr in dbResult.Rows)
            {
                int UserId = int.Parse(dr["SubsidyUserId"].ToString());
                decimal TradeProfit = decimal.Parse(dr[1].ToString());

                var transaction = dbm.Database.BeginTransaction();
                try
                {
                    var userinfo = dbm.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();

                    // Pass 0 for subsidies touches only UserMachineData.OtherProfit, keyed by
                    // "UserId_BrandId" as above. No ProfitRecord is kept for subsidies.
                    if (OpType == 0)
                    {
                        string IdBrand = UserId.ToString() + "_" + BrandId.ToString();
                        var usermachine = dbm.UserMachineData.Where(m => m.IdBrand == IdBrand).FirstOrDefault();
                        if (usermachine != null)
                        {
                            usermachine.OtherProfit += TradeProfit;
                        }

                        dbm.SaveChanges();
                    }
                    else if (OpType == 1)
                    {
                        var finditem = dbm.UserAccount.Where(m => m.Id == UserId).FirstOrDefault();
                        if (finditem == null)
                        {
                            var adduseraccount = new UserAccount()
                            {
                                Id = UserId,
                                UserId = UserId                                 
                            };

                            finditem = dbm.UserAccount.Add(adduseraccount).Entity;

                            dbm.SaveChanges();
                        }

                        decimal BeforeTotalAmount = finditem.TotalAmount;
                        decimal BeforeFreezeAmount = finditem.FreezeAmount;
                        decimal BeforeBalanceAmount = finditem.BalanceAmount;

                        finditem.BalanceAmount += TradeProfit;
                        finditem.TotalAmount += TradeProfit;

                        decimal AfterTotalAmount = finditem.TotalAmount;
                        decimal AfterFreezeAmount = finditem.FreezeAmount;
                        decimal AfterBalanceAmount = finditem.BalanceAmount;

                        // The account record mirrors the trade-profit one but uses ChangeType 111
                        // and a fixed remark, so subsidy credits can be told apart from
                        // trade-profit credits.
                        var addaccountrecord = new UserAccountRecord()
                        {
                            CreateDate = DateTime.Now,
                            UpdateDate = DateTime.Now,
                            UserId = UserId,
                            ProductType = BrandId,
                            ChangeType = 111, //直拓商户补贴+111
                            ChangeAmount = TradeProfit,
                            BeforeTotalAmount = BeforeTotalAmount,
                            AfterTotalAmount = AfterTotalAmount,
                            BeforeFreezeAmount = BeforeFreezeAmount,
                            AfterFreezeAmount = AfterFreezeAmount,
                            BeforeBalanceAmount = BeforeBalanceAmount,
                            AfterBalanceAmount = AfterBalanceAmount,
                            Remark = "直拓商户补贴"
                        };

                        var transResult = dbm.UserAccountRecord.Add(addaccountrecord).Entity;
                        dbm.SaveChanges();

                        //清除缓存
                        RedisDbconn.Instance.Clear("UserAccount:" + UserId.ToString());
                        RedisDbconn.Instance.Clear("UserAccount:Income:" + UserId.ToString() + ":" + DateTime.Now.ToString("yyyyMM"));
                        //清除缓存
                    }

                    // After the commit, the status of all of this user's subsidy rows for the
                    // brand and month is advanced through OtherMySqlConn, outside the EF
                    // transaction.
                    transaction.Commit();

                    //修改状态
                    Library.OtherMySqlConn.op("update ProfitSubsidyDetail set Status=" + OpTypeNext + " where BrandId=" + BrandId + " and TradeMonth='" + date + "' and SubsidyUserId=" + Id);
                }
                catch (Exception ex)
                {
                    // The failed user and amount are logged with the exception under "同步到补贴异常",
                    // and then that row's transaction is rolled back.
                    Library.function.WriteLog(DateTime.Now.ToString() + "\n" + UserId.ToString() + "," + TradeProfit.ToString() + "\n" + ex.ToString(), "同步到补贴异常");
                    transaction.Rollback();
                }
            }

            // The context is disposed once, after the single grouped row (if any) has been
            // handled.
            dbm.Dispose();
        }

        #endregion 同步交易分润到用户账号余额
    }
}

/*
 * Serves the admin pages for UserCashRecord withdrawal records. The records are split by TradeType
 * into three lists: below 3, exactly 3 (the Leader actions) and exactly 4 (the HelpProfit
 * actions). Each list has a paged JSON data action with per-status amount totals and an Excel
 * export payload. Filters are appended as SQL fragments to one where string that both
 * AdminContentOther.IndexData and the OtherMySqlConn.dtable sum queries consume, so each list and
 * its totals use identical conditions. Payout runs in steps: Cash flags records with QueryCount 1
 * and queues them in Redis, Cancel clears that flag, and ReduceDo marks a record failed and
 * returns its amount to the matching UserAccount balance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using Library;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Newtonsoft.Json;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Attribute routing maps each public action to Admin/UserCashRecord/{action}. Actions that
    /// return string answer with plain text, either success or a Chinese message.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserCashRecordController : BaseController
    {
        public UserCashRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // OtherMySqlConn.connstr is assigned on the type, not on an instance, so every
            // construction resets the connection string that the dtable sum queries in the data
            // actions use. It has to be set before those queries run, which this placement
            // guarantees for every action.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        // GET: Index
        public IActionResult Index(UserCashRecord data, string right)
        {
            // RightInfo comes from BaseController, and right is taken straight from the request;
            // both reach the view unchanged.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Builds a text fragment for the view. For example, CashOrderNo X1 and TradeType 2
            // give , where: {CashOrderNo:"X1",TradeType:"2"}. A null CashOrderNo concatenates as
            // nothing, leaving CashOrderNo:"".
            string condition = "";
            condition += "CashOrderNo:\"" + data.CashOrderNo + "\",";
            condition += "TradeType:\"" + data.TradeType.ToString() + "\",";
            if (!string.IsNullOrEmpty(condition))
            {
                // TrimEnd drops the comma left after the last field before the braces are wrapped
                // around the list.
                condition = condition.TrimEnd(',');
                condition = ", where: {" + condition + "}";
            }
            ViewBag.Condition = condition;

            return View();
        }

        /// <summary>
        /// Returns one page of records with TradeType below 3, newest Id first. It also returns an
        /// other object holding the TradeAmount sums per status under the same filters. Each
        /// non-empty filter adds one and-clause to wherestr, and page and limit go to IndexData as
        /// given.
        /// </summary>
        public JsonResult IndexData(UserCashRecord data, string MakerCode, string RealName, string StatusSelect, string QueryCountSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            // arr pairs field names with codes that IndexData interprets; the codes are passed
            // through as they are.
            Dictionary<string, string> arr = new Dictionary<string, string>();
            arr.Add("CashOrderNo", "1");
            arr.Add("TradeType", "0");

            // Status -1 is what Delete writes, so Status>-1 hides deleted rows from every list and
            // total. TradeType<3 keeps this list apart from the TradeType 3 and 4 pages. Each
            // later clause begins with " and ", so the string can follow either IndexData's own
            // condition or the fixed Status test in the sums below.
            string wherestr = " and Status>-1 and TradeType<3";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                // MakerCode and RealName are matched through the UserForMakerCode and
                // UserForRealName tables to a set of UserIds. SqlEscape doubles backslashes and
                // single quotes before the value goes between the quotes.
                wherestr += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                wherestr += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect))
            {
                // SqlNumber turns the select value into an integer, so a non-numeric value such as
                // abc filters on Status=0.
                wherestr += " and Status=" + SqlNumber(StatusSelect);
            }
            if (!string.IsNullOrEmpty(data.CashOrderNo))
            {
                wherestr += " and CashOrderNo='" + SqlEscape(data.CashOrderNo) + "'";
            }
            // A TradeType of 0, the int default when none is posted, adds no clause.
            if (data.TradeType > 0)
            {
                wherestr += " and TradeType=" + data.TradeType.ToString();
            }
            if (!string.IsNullOrEmpty(QueryCountSelect))
            {
                // The QueryCount filter uses the same submission flag that Cash sets and Cancel
                // clears.
                wherestr += " and QueryCount=" + SqlNumber(QueryCountSelect);
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // CreateDateData is expected to be two dates joined by " - ". Without that
                // separator the split returns one element, and datearr[1] throws
                // IndexOutOfRangeException.
                string[] datearr = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string stime = datearr[0];
                string etime = datearr[1];
                // The time-of-day bounds are appended as text, so the range runs from the start
                // day at 00:00:00 through the end day at 23:59:59, and both whole days are
                // included.
                wherestr += " and CreateDate>='" + SqlEscape(stime) + " 00:00:00' and CreateDate<='" + SqlEscape(etime) + " 23:59:59'";
            }

            // The handler is built from the current HttpContext and PublicFunction.MainTables.
            // IndexData applies arr, the "Id desc" order, the page window and wherestr, and
            // returns a dictionary whose data entry holds the page rows.
            AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            Dictionary<string, object> result_dic = handler.IndexData("UserCashRecord", arr, "Id desc", "0", page, limit, wherestr);

            // Each row is a column-name dictionary edited in place, so keys added here appear in
            // the serialized result_dic.
            List<Dictionary<string, object>> rows_dic_list = result_dic["data"] as List<Dictionary<string, object>>;
            foreach (var rows_dic in rows_dic_list)
            {
                // Runs one Users query per row. A missing user falls back to a new Users, so
                // MakerCode and RealName take that object's default values instead of throwing.
                int UserId = int.Parse(rows_dic["UserId"].ToString());

                Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                rows_dic["MakerCode"] = user.MakerCode;
                rows_dic["RealName"] = user.RealName;

                // The numeric TradeType is replaced in the row by whatever
                // RelationClassForConst.GetTradeTypeInfo returns for it.
                rows_dic["TradeType"] = RelationClassForConst.GetTradeTypeInfo(int.Parse(rows_dic["TradeType"].ToString()));

                // Status 0, 1 and 2 get the labels processing, success and failure. Any other
                // value leaves StatusName unset, so that row has no such key.
                int Status = int.Parse(rows_dic["Status"].ToString());
                if (Status == 0) rows_dic["StatusName"] = "处理中";
                if (Status == 1) rows_dic["StatusName"] = "成功";
                if (Status == 2) rows_dic["StatusName"] = "失败";

                // QueryCount 0 is labelled pending submission and 1 submitted. Cash sets the value
                // to 1 and Cancel resets it to 0; other values get no LockName.
                int QueryCount = int.Parse(rows_dic["QueryCount"].ToString());
                if (QueryCount == 0) rows_dic["LockName"] = "待提交";
                if (QueryCount == 1) rows_dic["LockName"] = "已提交";
            }

            // The totals start at 0.00, so the three keys exist even if a query returns no row.
            Dictionary<string, object> other_dic = new Dictionary<string, object>();

            //待付款
            string WaitAmount = "0.00";
            string SuccessAmount = "0.00";
            string FailAmount = "0.00";

            // Each sum reuses wherestr behind a fixed Status test, so the totals follow every
            // filter. With StatusSelect 1, for example, the Status=0 and Status=2 sums match
            // nothing. An aggregate without GROUP BY still returns one row, holding DBNull, so
            // decimal.Parse receives whatever function.CheckNum returns for that cell's text.
            System.Data.DataTable dtcount1 = OtherMySqlConn.dtable("select sum(TradeAmount) from UserCashRecord where Status=0" + wherestr);
            if (dtcount1.Rows.Count > 0)
            {
                // f2 keeps two decimals, so a sum of 1234.5 becomes 1234.50, formatted with the
                // current culture's separator.
                WaitAmount = decimal.Parse(function.CheckNum(dtcount1.Rows[0][0].ToString())).ToString("f2");
            }
            //成功
            System.Data.DataTable dtcount2 = OtherMySqlConn.dtable("select sum(TradeAmount) from UserCashRecord where Status=1" + wherestr);
            if (dtcount2.Rows.Count > 0)
            {
                SuccessAmount = decimal.Parse(function.CheckNum(dtcount2.Rows[0][0].ToString())).ToString("f2");
            }
            //失败
            System.Data.DataTable dtcount3 = OtherMySqlConn.dtable("select sum(TradeAmount) from UserCashRecord where Status=2" + wherestr);
            if (dtcount3.Rows.Count > 0)
            {
                FailAmount = decimal.Parse(function.CheckNum(dtcount3.Rows[0][0].ToString())).ToString("f2");
            }

            other_dic.Add("WaitAmount", WaitAmount);
            other_dic.Add("SuccessAmount", SuccessAmount);
            other_dic.Add("FailAmount", FailAmount);
            // other is placed beside the keys IndexData returned, so one JSON reply carries both
            // the page rows and the totals.
            result_dic.Add("other", other_dic);

            JsonResult jsons = Json(result_dic);
            return jsons;
        }

        // GET: Add
        public IActionResult Add(string right)
        {
            // Shows the add form with the same view data as Index.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        // POST: Add
        [HttpPost]
        public string Add(UserCashRecord data)
        {
            // Only Remark and the three Seo fields are copied from the posted record; all other
            // posted properties are ignored.
            Dictionary<string, object> adddic = new Dictionary<string, object>();
            adddic.Add("Remark", data.Remark);
            adddic.Add("SeoTitle", data.SeoTitle);
            adddic.Add("SeoKeyword", data.SeoKeyword);
            adddic.Add("SeoDescription", data.SeoDescription);

            AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            int newid = handler.Add("UserCashRecord", adddic, 0);

            // SaveChanges runs after AddSysLog and commits whatever db is tracking at that point.
            AddSysLog(data.Id.ToString(), "UserCashRecord", "add");
            db.SaveChanges();

            return "success";
        }

        // GET: Edit
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // An unknown Id yields a new UserCashRecord, so the form renders with default values
            // instead of failing.
            UserCashRecord data = db.UserCashRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new UserCashRecord();
            ViewBag.data = data;

            return View();
        }

        // POST: Edit
        [HttpPost]
        public string Edit(UserCashRecord data)
        {
            // Uses the same four fields as Add; handler.Edit applies them to the row whose Id is
            // data.Id.
            Dictionary<string, object> editdic = new Dictionary<string, object>();
            editdic.Add("Remark", data.Remark);
            editdic.Add("SeoTitle", data.SeoTitle);
            editdic.Add("SeoKeyword", data.SeoKeyword);
            editdic.Add("SeoDescription", data.SeoDescription);

            AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            handler.Edit("UserCashRecord", editdic, data.Id);

            AddSysLog(data.Id.ToString(), "UserCashRecord", "update");
            db.SaveChanges();

            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list such as 5,8,13. Each entry goes through int.Parse, so
            // an empty or non-numeric entry throws FormatException after the entries before it
            // have already been passed to handler.Edit.
            string[] idarr = Id.Split(',');

            // A single log entry records the whole list before any row is changed.
            AddSysLog(Id, "UserCashRecord", "del");
            foreach (string idc in idarr)
            {
                int newid = int.Parse(idc);
                Dictionary<string, object> editdic = new Dictionary<string, object>();
                // The delete is soft: Status -1 removes the row from every list, export and total
                // in this controller, since all of them require Status>-1.
                editdic.Add("Status", -1);

                // Each id gets its own handler built from the same HttpContext and table set.
                AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                handler.Edit("UserCashRecord", editdic, newid);
            }
           
            // Runs once after the loop, covering anything staged on db by the calls above.
            db.SaveChanges();

            return "success";
        }

        public string Open(string Id)
        {
            // Same parsing and per-id loop as Delete.
            string[] idarr = Id.Split(',');

            AddSysLog(Id, "UserCashRecord", "open");
            foreach (string idc in idarr)
            {
                int newid = int.Parse(idc);
                Dictionary<string, object> editdic = new Dictionary<string, object>();
                // Open writes Status 1, the value labelled success in the lists and summed into
                // SuccessAmount.
                editdic.Add("Status", 1);

                AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                handler.Edit("UserCashRecord", editdic, newid);
            }

            db.SaveChanges();

            return "success";
        }

        public string Close(string Id)
        {
            // Same parsing and per-id loop as Delete.
            string[] idarr = Id.Split(',');

            AddSysLog(Id, "UserCashRecord", "close");
            foreach (string idc in idarr)
            {
                int newid = int.Parse(idc);
                Dictionary<string, object> editdic = new Dictionary<string, object>();
                // Close writes Status 0, the processing value counted in WaitAmount. Only Status
                // changes; QueryCount keeps its value.
                editdic.Add("Status", 0);

                AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                handler.Edit("UserCashRecord", editdic, newid);
            }

            db.SaveChanges();

            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // handler.Sort receives the table name, the new sort value and the row Id. No
            // db.SaveChanges follows here.
            AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            handler.Sort("UserCashRecord", Sort, Id);

            AddSysLog(Id.ToString(), "UserCashRecord", "sort");
            return "success";
        }

        //GET: 导入
        public IActionResult Import(string right)
        {
            // Shows the import page with the usual view data.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }
        [HttpPost]
        public string ImportPost(string ExcelPath)
        {
            // code is a one-off key made by function.MD5_16 from a new Guid. It is returned to the
            // caller, who passes it to CheckImport as key.
            string code = function.MD5_16(Guid.NewGuid().ToString());
            // Pushes four parts onto the ExcelImportV2 Redis list, joined by #cut# in this order:
            // Excel path, table name, code, SysUserName. No import work happens in this request.
            RedisDbconn.Instance.AddList("ExcelImportV2", ExcelPath + "#cut#UserCashRecord#cut#" + code+ "#cut#"+ SysUserName);
            // The reply has the form success|code, so the caller splits on | to get the key.
            return "success|" + code;
        }
        public string CheckImport(string key)
        {
            // Reads the import result stored under CheckImport: plus the key.
            string retstr = RedisDbconn.Instance.Get<string>("CheckImport:" + key);

            if (!string.IsNullOrEmpty(retstr))
            {
                // If the first |-separated part is success, the whole value is returned so any
                // detail after it reaches the caller. Any other value is cut to its first part, so
                // error|x returns error.
                string[] returnarr = retstr.Split('|');
                if (returnarr[0] == "success")
                {
                    return retstr;
                }
                else
                {
                    return returnarr[0];
                }
            }
            else
            {
                // 0 means no value is stored under that key yet.
                return "0";
            }
        }

        //GET: 导出
        public JsonResult ExportExcel(UserCashRecord data, string MakerCode, string RealName, string StatusSelect, string PayStatus)
        {
            // Builds the export payload for the TradeType below 3 list. Unlike IndexData, it takes
            // PayStatus instead of QueryCountSelect and applies no CashOrderNo, TradeType or date
            // filter.
            Dictionary<string, string> arr = new Dictionary<string, string>();
            arr.Add("CashOrderNo", "1");
            arr.Add("CreateDate", "3");
            arr.Add("TradeType", "0");

            // Same base conditions as IndexData, so deleted rows and TradeType 3 and 4 rows never
            // reach the file.
            string wherestr = " and Status>-1 and TradeType<3";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                wherestr += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                wherestr += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect))
            {
                wherestr += " and Status=" + SqlNumber(StatusSelect);
            }
            if (!string.IsNullOrEmpty(PayStatus))
            {
                // PayStatus 2 stands for QueryCount 0. PayStatus 1 gives QueryCount=1, 2 gives
                // QueryCount=0, and other numbers pass through unchanged. int.Parse receives
                // function.CheckInt's output, not the raw text.
                int PayType = int.Parse(function.CheckInt(PayStatus));
                if (PayType == 2)
                {
                    PayType = 0;
                }
                wherestr += " and QueryCount=" + PayType.ToString();
            }

            AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // IndexData runs as page 1 with a size of 20000, so matches beyond that count are left
            // out of the file. It also gets this column list and false as its last argument.
            Dictionary<string, object> result_dic = handler.IndexData("UserCashRecord", arr, "Id desc", "0", 1, 20000, wherestr, "CashOrderNo,UserId,IdCardNo,ActualTradeAmount,Remark,Status,QueryCount,CreateDate", false);

            List<Dictionary<string, object>> rows_dic_list = result_dic["data"] as List<Dictionary<string, object>>;
            foreach (var rows_dic in rows_dic_list)
            {
                // Adds the user's mobile and settlement bank fields to the name fields, then
                // removes UserId, since the file does not show it.
                int UserId = int.Parse(rows_dic["UserId"].ToString());

                Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                rows_dic["MakerCode"] = user.MakerCode;
                rows_dic["RealName"] = user.RealName;
                rows_dic["Mobile"] = user.Mobile;
                rows_dic["SettleBankName"] = user.SettleBankName;
                rows_dic["SettleBankCardNo"] = user.SettleBankCardNo;
                rows_dic.Remove("UserId");

                // Status and QueryCount must still be present when parsed; they are removed only
                // after their labels are set. This leaves each row with the twelve keys that
                // FieldNames lists.
                int Status = int.Parse(rows_dic["Status"].ToString());
                if (Status == 0) rows_dic["StatusName"] = "处理中";
                if (Status == 1) rows_dic["StatusName"] = "成功";
                if (Status == 2) rows_dic["StatusName"] = "失败";
                rows_dic.Remove("Status");

                int QueryCount = int.Parse(rows_dic["QueryCount"].ToString());
                if (QueryCount == 0) rows_dic["LockName"] = "待提交";
                if (QueryCount == 1) rows_dic["LockName"] = "已提交";
                rows_dic.Remove("QueryCount");
            }

            Dictionary<string, object> ret_dic = new Dictionary<string, object>();
            // Status "1" and Info carry a file name stamped with the local time in the
            // yyyy-MM-ddTHH:mm:ss format plus .xlsx, and Obj holds the rows.
            ret_dic.Add("Status", "1");
            ret_dic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ret_dic.Add("Obj", rows_dic_list);

            // FieldNames maps each row key to its Chinese column header, including the amount in
            // yuan, the payout flag and the status. A row key without an entry here has no header.
            Dictionary<string, object> FieldNames = new Dictionary<string, object>();
            FieldNames.Add("CashOrderNo", "提现单号");
            FieldNames.Add("MakerCode", "创客编号");
            FieldNames.Add("RealName", "灵工姓名");
            FieldNames.Add("Mobile", "手机号");
            FieldNames.Add("IdCardNo", "身份证号");
            FieldNames.Add("SettleBankName", "开户行名称");
            FieldNames.Add("SettleBankCardNo", "开户行卡号");
            FieldNames.Add("ActualTradeAmount", "发佣金额(单位：元）");
            FieldNames.Add("LockName", "代付标记");
            FieldNames.Add("StatusName", "状态");
            FieldNames.Add("Remark", "备注");
            FieldNames.Add("CreateDate", "创建时间");
            ret_dic.Add("Fields", FieldNames);

            // The log id is 0 because the export covers many rows rather than one record.
            AddSysLog("0", "UserCashRecord", "ExportExcel");

            JsonResult jsons = Json(ret_dic);
            return jsons;
        }

        // GET: LeaderIndex
        public IActionResult LeaderIndex(UserCashRecord data, string right)
        {
            // Same view data and condition fragment as Index, for the TradeType 3 page.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string condition = "";
            condition += "CashOrderNo:\"" + data.CashOrderNo + "\",";
            condition += "TradeType:\"" + data.TradeType.ToString() + "\",";
            if (!string.IsNullOrEmpty(condition))
            {
                condition = condition.TrimEnd(',');
                condition = ", where: {" + condition + "}";
            }
            ViewBag.Condition = condition;

            return View();
        }

        /// <summary>
        /// Same flow as IndexData with the base condition fixed to TradeType=3 and only CashOrderNo
        /// in arr. The filters, enrichment and the three status sums are otherwise identical.
        /// </summary>
        public JsonResult LeaderIndexData(UserCashRecord data, string MakerCode, string RealName, string StatusSelect, string QueryCountSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            Dictionary<string, string> arr = new Dictionary<string, string>();
            arr.Add("CashOrderNo", "1");

            // TradeType=3 separates this list from the below-3 list and the TradeType 4 list, and
            // the sums below inherit it through wherestr.
            string wherestr = " and Status>-1 and TradeType=3";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                wherestr += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                wherestr += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect))
            {
                wherestr += " and Status=" + SqlNumber(StatusSelect);
            }
            if (!string.IsNullOrEmpty(data.CashOrderNo))
            {
                wherestr += " and CashOrderNo='" + SqlEscape(data.CashOrderNo) + "'";
            }
            if (data.TradeType > 0)
            {
                wherestr += " and TradeType=" + data.TradeType.ToString();
            }
            if (!string.IsNullOrEmpty(QueryCountSelect))
            {
                wherestr += " and QueryCount=" + SqlNumber(QueryCountSelect);
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                string[] datearr = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string stime = datearr[0];
                string etime = datearr[1];
                wherestr += " and CreateDate>='" + SqlEscape(stime) + " 00:00:00' and CreateDate<='" + SqlEscape(etime) + " 23:59:59'";
            }

            AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            Dictionary<string, object> result_dic = handler.IndexData("UserCashRecord", arr, "Id desc", "0", page, limit, wherestr);

            List<Dictionary<string, object>> rows_dic_list = result_dic["data"] as List<Dictionary<string, object>>;
            foreach (var rows_dic in rows_dic_list)
            {
                // Per-row user lookup and labels as in IndexData.
                int UserId = int.Parse(rows_dic["UserId"].ToString());

                Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                rows_dic["MakerCode"] = user.MakerCode;
                rows_dic["RealName"] = user.RealName;

                rows_dic["TradeType"] = RelationClassForConst.GetTradeTypeInfo(int.Parse(rows_dic["TradeType"].ToString()));

                int Status = int.Parse(rows_dic["Status"].ToString());
                if (Status == 0) rows_dic["StatusName"] = "处理中";
                if (Status == 1) rows_dic["StatusName"] = "成功";
                if (Status == 2) rows_dic["StatusName"] = "失败";

                int QueryCount = int.Parse(rows_dic["QueryCount"].ToString());
                if (QueryCount == 0) rows_dic["LockName"] = "待提交";
                if (QueryCount == 1) rows_dic["LockName"] = "已提交";
            }

            Dictionary<string, object> other_dic = new Dictionary<string, object>();

            //待付款
            string WaitAmount = "0.00";
            string SuccessAmount = "0.00";
            string FailAmount = "0.00";

            // The sums reuse wherestr, so they cover only TradeType 3 rows under the same filters.
            System.Data.DataTable dtcount1 = OtherMySqlConn.dtable("select sum(TradeAmount) from UserCashRecord where Status=0" + wherestr);
            if (dtcount1.Rows.Count > 0)
            {
                WaitAmount = decimal.Parse(function.CheckNum(dtcount1.Rows[0][0].ToString())).ToString("f2");
            }
            //成功
            System.Data.DataTable dtcount2 = OtherMySqlConn.dtable("select sum(TradeAmount) from UserCashRecord where Status=1" + wherestr);
            if (dtcount2.Rows.Count > 0)
            {
                SuccessAmount = decimal.Parse(function.CheckNum(dtcount2.Rows[0][0].ToString())).ToString("f2");
            }
            //失败
            System.Data.DataTable dtcount3 = OtherMySqlConn.dtable("select sum(TradeAmount) from UserCashRecord where Status=2" + wherestr);
            if (dtcount3.Rows.Count > 0)
            {
                FailAmount = decimal.Parse(function.CheckNum(dtcount3.Rows[0][0].ToString())).ToString("f2");
            }

            other_dic.Add("WaitAmount", WaitAmount);
            other_dic.Add("SuccessAmount", SuccessAmount);
            other_dic.Add("FailAmount", FailAmount);
            result_dic.Add("other", other_dic);

            JsonResult jsons = Json(result_dic);
            return jsons;
        }

        //GET: 领队导出
        public JsonResult LeaderExportExcel(UserCashRecord data, string MakerCode, string RealName, string StatusSelect, string PayStatus)
        {
            Dictionary<string, string> arr = new Dictionary<string, string>();
            arr.Add("CashOrderNo", "1");
            arr.Add("CreateDate", "3");

            // Fixed TradeType=3 and the soft-delete filter, as in LeaderIndexData.
            string wherestr = " and Status>-1 and TradeType=3";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                wherestr += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                wherestr += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect))
            {
                wherestr += " and Status=" + SqlNumber(StatusSelect);
            }
            if (!string.IsNullOrEmpty(PayStatus))
            {
                // PayStatus 2 maps to QueryCount 0, and other numbers pass through, as in
                // ExportExcel.
                int PayType = int.Parse(function.CheckInt(PayStatus));
                if (PayType == 2)
                {
                    PayType = 0;
                }
                wherestr += " and QueryCount=" + PayType.ToString();
            }

            AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Same 20000-row single page and column list as ExportExcel.
            Dictionary<string, object> result_dic = handler.IndexData("UserCashRecord", arr, "Id desc", "0", 1, 20000, wherestr, "CashOrderNo,UserId,IdCardNo,ActualTradeAmount,Remark,Status,QueryCount,CreateDate", false);

            List<Dictionary<string, object>> rows_dic_list = result_dic["data"] as List<Dictionary<string, object>>;
            foreach (var rows_dic in rows_dic_list)
            {
                // User enrichment and key removal as in ExportExcel, so rows again match the
                // FieldNames keys.
                int UserId = int.Parse(rows_dic["UserId"].ToString());

                Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                rows_dic["MakerCode"] = user.MakerCode;
                rows_dic["RealName"] = user.RealName;
                rows_dic["Mobile"] = user.Mobile;
                rows_dic["SettleBankName"] = user.SettleBankName;
                rows_dic["SettleBankCardNo"] = user.SettleBankCardNo;
                rows_dic.Remove("UserId");

                int Status = int.Parse(rows_dic["Status"].ToString());
                if (Status == 0) rows_dic["StatusName"] = "处理中";
                if (Status == 1) rows_dic["StatusName"] = "成功";
                if (Status == 2) rows_dic["StatusName"] = "失败";
                rows_dic.Remove("Status");

                int QueryCount = int.Parse(rows_dic["QueryCount"].ToString());
                if (QueryCount == 0) rows_dic["LockName"] = "待提交";
                if (QueryCount == 1) rows_dic["LockName"] = "已提交";
                rows_dic.Remove("QueryCount");
            }

            Dictionary<string, object> ret_dic = new Dictionary<string, object>();
            ret_dic.Add("Status", "1");
            ret_dic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ret_dic.Add("Obj", rows_dic_list);

            Dictionary<string, object> FieldNames = new Dictionary<string, object>();
            FieldNames.Add("CashOrderNo", "提现单号");
            FieldNames.Add("MakerCode", "创客编号");
            FieldNames.Add("RealName", "灵工姓名");
            FieldNames.Add("Mobile", "手机号");
            FieldNames.Add("IdCardNo", "身份证号");
            FieldNames.Add("SettleBankName", "开户行名称");
            FieldNames.Add("SettleBankCardNo", "开户行卡号");
            FieldNames.Add("ActualTradeAmount", "发佣金额(单位：元）");
            FieldNames.Add("LockName", "代付标记");
            FieldNames.Add("StatusName", "状态");
            FieldNames.Add("Remark", "备注");
            FieldNames.Add("CreateDate", "创建时间");
            ret_dic.Add("Fields", FieldNames);

            AddSysLog("0", "UserCashRecord", "ExportExcel");

            JsonResult jsons = Json(ret_dic);
            return jsons;
        }

        // GET: HelpProfitIndex
        public IActionResult HelpProfitIndex(UserCashRecord data, string right)
        {
            // Same view data and condition fragment as Index, for the TradeType 4 page.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string condition = "";
            condition += "CashOrderNo:\"" + data.CashOrderNo + "\",";
            condition += "TradeType:\"" + data.TradeType.ToString() + "\",";
            if (!string.IsNullOrEmpty(condition))
            {
                condition = condition.TrimEnd(',');
                condition = ", where: {" + condition + "}";
            }
            ViewBag.Condition = condition;

            return View();
        }

        /// <summary>
        /// Same flow as IndexData with the base condition fixed to TradeType=4.
        /// </summary>
        public JsonResult HelpProfitIndexData(UserCashRecord data, string MakerCode, string RealName, string StatusSelect, string QueryCountSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            Dictionary<string, string> arr = new Dictionary<string, string>();
            arr.Add("CashOrderNo", "1");

            // TradeType=4 scopes the rows and, through wherestr, the three status sums.
            string wherestr = " and Status>-1 and TradeType=4";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                wherestr += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                wherestr += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect))
            {
                wherestr += " and Status=" + SqlNumber(StatusSelect);
            }
            if (!string.IsNullOrEmpty(data.CashOrderNo))
            {
                wherestr += " and CashOrderNo='" + SqlEscape(data.CashOrderNo) + "'";
            }
            if (data.TradeType > 0)
            {
                wherestr += " and TradeType=" + data.TradeType.ToString();
            }
            if (!string.IsNullOrEmpty(QueryCountSelect))
            {
                wherestr += " and QueryCount=" + SqlNumber(QueryCountSelect);
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                string[] datearr = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string stime = datearr[0];
                string etime = datearr[1];
                wherestr += " and CreateDate>='" + SqlEscape(stime) + " 00:00:00' and CreateDate<='" + SqlEscape(etime) + " 23:59:59'";
            }

            AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            Dictionary<string, object> result_dic = handler.IndexData("UserCashRecord", arr, "Id desc", "0", page, limit, wherestr);

            List<Dictionary<string, object>> rows_dic_list = result_dic["data"] as List<Dictionary<string, object>>;
            foreach (var rows_dic in rows_dic_list)
            {
                // Per-row user lookup and labels as in IndexData.
                int UserId = int.Parse(rows_dic["UserId"].ToString());

                Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                rows_dic["MakerCode"] = user.MakerCode;
                rows_dic["RealName"] = user.RealName;

                rows_dic["TradeType"] = RelationClassForConst.GetTradeTypeInfo(int.Parse(rows_dic["TradeType"].ToString()));

                int Status = int.Parse(rows_dic["Status"].ToString());
                if (Status == 0) rows_dic["StatusName"] = "处理中";
                if (Status == 1) rows_dic["StatusName"] = "成功";
                if (Status == 2) rows_dic["StatusName"] = "失败";

                int QueryCount = int.Parse(rows_dic["QueryCount"].ToString());
                if (QueryCount == 0) rows_dic["LockName"] = "待提交";
                if (QueryCount == 1) rows_dic["LockName"] = "已提交";
            }

            Dictionary<string, object> other_dic = new Dictionary<string, object>();

            //待付款
            string WaitAmount = "0.00";
            string SuccessAmount = "0.00";
            string FailAmount = "0.00";

            // The sums reuse wherestr, so they cover only TradeType 4 rows under the same filters.
            System.Data.DataTable dtcount1 = OtherMySqlConn.dtable("select sum(TradeAmount) from UserCashRecord where Status=0" + wherestr);
            if (dtcount1.Rows.Count > 0)
            {
                WaitAmount = decimal.Parse(function.CheckNum(dtcount1.Rows[0][0].ToString())).ToString("f2");
            }
            //成功
            System.Data.DataTable dtcount2 = OtherMySqlConn.dtable("select sum(TradeAmount) from UserCashRecord where Status=1" + wherestr);
            if (dtcount2.Rows.Count > 0)
            {
                SuccessAmount = decimal.Parse(function.CheckNum(dtcount2.Rows[0][0].ToString())).ToString("f2");
            }
            //失败
            System.Data.DataTable dtcount3 = OtherMySqlConn.dtable("select sum(TradeAmount) from UserCashRecord where Status=2" + wherestr);
            if (dtcount3.Rows.Count > 0)
            {
                FailAmount = decimal.Parse(function.CheckNum(dtcount3.Rows[0][0].ToString())).ToString("f2");
            }

            other_dic.Add("WaitAmount", WaitAmount);
            other_dic.Add("SuccessAmount", SuccessAmount);
            other_dic.Add("FailAmount", FailAmount);
            result_dic.Add("other", other_dic);

            JsonResult jsons = Json(result_dic);
            return jsons;
        }

        //GET: 帮助导出
        public JsonResult HelpProfitExportExcel(UserCashRecord data, string MakerCode, string RealName, string StatusSelect, string PayStatus)
        {
            Dictionary<string, string> arr = new Dictionary<string, string>();
            arr.Add("CashOrderNo", "1");
            arr.Add("CreateDate", "3");

            // Fixed TradeType=4 and the soft-delete filter, as in HelpProfitIndexData.
            string wherestr = " and Status>-1 and TradeType=4";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                wherestr += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                wherestr += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect))
            {
                wherestr += " and Status=" + SqlNumber(StatusSelect);
            }
            if (!string.IsNullOrEmpty(PayStatus))
            {
                // PayStatus 2 maps to QueryCount 0, as in the other exports.
                int PayType = int.Parse(function.CheckInt(PayStatus));
                if (PayType == 2)
                {
                    PayType = 0;
                }
                wherestr += " and QueryCount=" + PayType.ToString();
            }

            AdminContentOther handler = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Same 20000-row single page and column list as ExportExcel.
            Dictionary<string, object> result_dic = handler.IndexData("UserCashRecord", arr, "Id desc", "0", 1, 20000, wherestr, "CashOrderNo,UserId,IdCardNo,ActualTradeAmount,Remark,Status,QueryCount,CreateDate", false);

            List<Dictionary<string, object>> rows_dic_list = result_dic["data"] as List<Dictionary<string, object>>;
            foreach (var rows_dic in rows_dic_list)
            {
                // User enrichment and key removal as in ExportExcel.
                int UserId = int.Parse(rows_dic["UserId"].ToString());

                Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                rows_dic["MakerCode"] = user.MakerCode;
                rows_dic["RealName"] = user.RealName;
                rows_dic["Mobile"] = user.Mobile;
                rows_dic["SettleBankName"] = user.SettleBankName;
                rows_dic["SettleBankCardNo"] = user.SettleBankCardNo;
                rows_dic.Remove("UserId");

                int Status = int.Parse(rows_dic["Status"].ToString());
                if (Status == 0) rows_dic["StatusName"] = "处理中";
                if (Status == 1) rows_dic["StatusName"] = "成功";
                if (Status == 2) rows_dic["StatusName"] = "失败";
                rows_dic.Remove("Status");

                int QueryCount = int.Parse(rows_dic["QueryCount"].ToString());
                if (QueryCount == 0) rows_dic["LockName"] = "待提交";
                if (QueryCount == 1) rows_dic["LockName"] = "已提交";
                rows_dic.Remove("QueryCount");
            }

            Dictionary<string, object> ret_dic = new Dictionary<string, object>();
            ret_dic.Add("Status", "1");
            ret_dic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ret_dic.Add("Obj", rows_dic_list);

            Dictionary<string, object> FieldNames = new Dictionary<string, object>();
            FieldNames.Add("CashOrderNo", "提现单号");
            FieldNames.Add("MakerCode", "创客编号");
            FieldNames.Add("RealName", "灵工姓名");
            FieldNames.Add("Mobile", "手机号");
            FieldNames.Add("IdCardNo", "身份证号");
            FieldNames.Add("SettleBankName", "开户行名称");
            FieldNames.Add("SettleBankCardNo", "开户行卡号");
            FieldNames.Add("ActualTradeAmount", "发佣金额(单位：元）");
            FieldNames.Add("LockName", "代付标记");
            FieldNames.Add("StatusName", "状态");
            FieldNames.Add("Remark", "备注");
            FieldNames.Add("CreateDate", "创建时间");
            ret_dic.Add("Fields", FieldNames);

            AddSysLog("0", "UserCashRecord", "ExportExcel");

            JsonResult jsons = Json(ret_dic);
            return jsons;
        }

        //一键提现
        public string Cash(string Id)
        {
            // Id is a comma-separated list parsed entry by entry with int.Parse, as in Delete.
            string[] idarr = Id.Split(',');

            AddSysLog(Id, "UserCashRecord", "cash");

            // Runs before the loop, so anything already staged on db is committed ahead of the
            // record updates.
            db.SaveChanges();

            foreach (string idc in idarr)
            {
                int newid = int.Parse(idc);
                // Only records with QueryCount 0 qualify. An id that is already submitted, or
                // repeated later in the same list, is skipped rather than queued twice.
                UserCashRecord edit = db.UserCashRecord.Where(m => m.Id == newid && m.QueryCount == 0).FirstOrDefault();
                if (edit != null)
                {
                    // The flag is saved before the push, so the JSON placed on CashPayApplyQueue
                    // already shows QueryCount 1 and the new UpdateDate. A record saved with flag
                    // 1 is skipped by later Cash calls until Cancel resets QueryCount.
                    edit.QueryCount = 1;
                    edit.UpdateDate = DateTime.Now;
                    db.SaveChanges();
                    RedisDbconn.Instance.AddList("CashPayApplyQueue", JsonConvert.SerializeObject(edit));
                }
            }
            // success is returned even when no id qualified.
            return "success";
        }

        //GET: 冲正
        public IActionResult Reduce(string right, int Id = 0)
        {
            // Loads the record for the reversal form; an unknown Id shows a blank record.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            UserCashRecord data = db.UserCashRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new UserCashRecord();
            ViewBag.data = data;

            return View();
        }

        //冲正保存
        public string ReduceDo(int Id, string Remark)
        {
            // Logs before the lookup, so the entry is made even when Id matches no record.
            AddSysLog(Id, "UserCashRecord", "Reduce");

            UserCashRecord edit = db.UserCashRecord.Where(m => m.Id == Id).FirstOrDefault();
            if (edit != null)
            {
                // TradeType 3 and 4 records already in Status 2 are treated as reversed and
                // refused with a message. Records of other types reach the branch below, where
                // frozen funds are checked instead.
                if ((edit.TradeType == 3 || edit.TradeType == 4) && edit.Status == 2)
                {
                    return "该记录已冲正";
                }
                // TradeType 3 branch: marks the record failed, notes the remark and operator, and
                // credits TradeAmount back to LeaderBalanceAmount. The account is the UserAccount
                // whose Id equals the record's UserId.
                if (edit.TradeType == 3)
                {
                    edit.Status = 2;
                    edit.Remark = Remark;
                    edit.UpdateMan = SysUserName;

                    UserAccount UserAccountData = db.UserAccount.Where(m => m.Id == edit.UserId).FirstOrDefault();
                    if (UserAccountData != null)
                    {
                        decimal ChangeAmount = edit.TradeAmount;
                        //先加领导奖本金
                        UserAccountData.LeaderBalanceAmount += ChangeAmount;

                        // The before value is derived from the new balance. For example, a balance
                        // of 30 with TradeAmount 100 becomes 130, recorded as before 30 and after
                        // 130. ChangeType 6 and ProductType 99 are fixed for every reversal.
                        LeaderAccountRecord accounti = new LeaderAccountRecord();
                        accounti.CreateDate = DateTime.Now;
                        accounti.UserId = edit.UserId;
                        accounti.ChangeType = 6;
                        accounti.ProductType = 99;
                        accounti.ChangeAmount = ChangeAmount;
                        accounti.BeforeBalanceAmount = UserAccountData.LeaderBalanceAmount - ChangeAmount;
                        accounti.AfterBalanceAmount = UserAccountData.LeaderBalanceAmount;
                        db.LeaderAccountRecord.Add(accounti);

                        // One SaveChanges writes the record status, the balance and the change
                        // record together. The Redis entry UserAccount:{UserId} is then
                        // overwritten with the updated account so cached reads show the new
                        // balance.
                        db.SaveChanges();
                        RedisDbconn.Instance.Set("UserAccount:" + edit.UserId.ToString(), UserAccountData);
                    }
                }
                else if (edit.TradeType == 4)
                {
                    // TradeType 4 branch: the same steps credit HelpProfitBalanceAmount and add a
                    // HelpProfitAccountRecord.
                    edit.Status = 2;
                    edit.Remark = Remark;
                    edit.UpdateMan = SysUserName;

                    UserAccount UserAccountData = db.UserAccount.Where(m => m.Id == edit.UserId).FirstOrDefault();
                    if (UserAccountData != null)
                    {
                        decimal ChangeAmount = edit.TradeAmount;
                        //先加帮助分润余额
                        UserAccountData.HelpProfitBalanceAmount += ChangeAmount;

                        HelpProfitAccountRecord accounti = new HelpProfitAccountRecord();
                        accounti.CreateDate = DateTime.Now;
                        accounti.UserId = edit.UserId;
                        accounti.ChangeType = 6;
                        accounti.ProductType = 99;
                        accounti.ChangeAmount = ChangeAmount;
                        // Before is again derived as after minus the amount, so 50 plus 20 is
                        // logged as before 50 and after 70.
                        accounti.BeforeBalanceAmount = UserAccountData.HelpProfitBalanceAmount - ChangeAmount;
                        accounti.AfterBalanceAmount = UserAccountData.HelpProfitBalanceAmount;
                        db.HelpProfitAccountRecord.Add(accounti);

                        db.SaveChanges();
                        // Refreshes the same UserAccount:{UserId} cache key after the save.
                        RedisDbconn.Instance.Set("UserAccount:" + edit.UserId.ToString(), UserAccountData);
                    }
                }
                else
                {
                    // Other types move the amount from frozen funds back to the available balance
                    // instead of a separate balance.
                    edit.Status = 2;
                    edit.Remark = Remark;
                    edit.UpdateMan = SysUserName;

                    UserAccount UserAccountData = db.UserAccount.Where(m => m.Id == edit.UserId).FirstOrDefault();
                    if (UserAccountData != null)
                    {
                        decimal ChangeAmount = edit.TradeAmount;

                        // Before values are captured first so the change record can show both
                        // sides. TotalAmount is not changed here, so its before and after match.
                        decimal BeforeTotalAmount = UserAccountData.TotalAmount;
                        decimal BeforeFreezeAmount = UserAccountData.FreezeAmount;
                        decimal BeforeBalanceAmount = UserAccountData.BalanceAmount;

                        UserAccountData.BalanceAmount += ChangeAmount;
                        // Example: FreezeAmount 150, BalanceAmount 20 and TradeAmount 100 give
                        // BalanceAmount 120 and FreezeAmount 50. If FreezeAmount is below the
                        // amount, the method returns the frozen-amount-insufficient message before
                        // any SaveChanges in this method.
                        if (UserAccountData.FreezeAmount >= ChangeAmount)
                        {
                            UserAccountData.FreezeAmount -= ChangeAmount;
                        }
                        else
                        {
                            return "冻结金额不足";
                        }

                        decimal AfterTotalAmount = UserAccountData.TotalAmount;
                        decimal AfterFreezeAmount = UserAccountData.FreezeAmount;
                        decimal AfterBalanceAmount = UserAccountData.BalanceAmount;

                        // This record also carries total and frozen amounts, unlike the leader and
                        // help-profit records.
                        UserAccountRecord accounti = new UserAccountRecord();
                        accounti.CreateDate = DateTime.Now;
                        accounti.UpdateDate = DateTime.Now;
                        accounti.UserId = edit.UserId;
                        accounti.ChangeType = 6;
                        accounti.ProductType = 99;
                        accounti.ChangeAmount = ChangeAmount;
                        accounti.BeforeTotalAmount = BeforeTotalAmount;
                        accounti.AfterTotalAmount = AfterTotalAmount;
                        accounti.BeforeFreezeAmount = BeforeFreezeAmount;
                        accounti.AfterFreezeAmount = AfterFreezeAmount;
                        accounti.BeforeBalanceAmount = BeforeBalanceAmount;
                        accounti.AfterBalanceAmount = AfterBalanceAmount;
                        db.UserAccountRecord.Add(accounti);

                        db.SaveChanges();
                        // Refreshes the UserAccount:{UserId} cache entry with the new balance and
                        // frozen amounts.
                        RedisDbconn.Instance.Set("UserAccount:" + edit.UserId.ToString(), UserAccountData);
                    }
                }

                // This final SaveChanges persists the Status 2, Remark and UpdateMan changes even
                // when no UserAccount row was found.
                db.SaveChanges();
            }
            return "success";
        }

        public  string Cancel(string Id)
        {
            // Same comma-separated id list as Cash, parsed with int.Parse.
            string[] idarr = Id.Split(',');
            AddSysLog(Id, "WithdrawRecord", "Cancel");
            foreach (string idc in idarr)
            {
                int newid = int.Parse(idc);
                UserCashRecord edit = db.UserCashRecord.Where(m => m.Id == newid).FirstOrDefault();
                // Records with Status 1 keep their flag. Any other record gets QueryCount 0, which
                // lets Cash queue it again.
                if (edit != null && edit.Status != 1)
                {
                    edit.QueryCount = 0;
                    // Each change is saved on its own, so an exception on a later id leaves the
                    // earlier resets in place.
                    db.SaveChanges();
                }
            }
            return "success";
        }

        /// <summary>
        /// Doubles each backslash and each single quote; for example, O'Neil becomes O''Neil. A
        /// null value throws NullReferenceException, so every caller checks IsNullOrEmpty first.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Always returns an integer's text. 7 gives 7, while abc or a value outside the int range,
        /// such as 99999999999, fails TryParse and gives 0.
        /// </summary>
        private static string SqlNumber(string value)
        {
            int number = 0;
            int.TryParse(value, out number);
            return number.ToString();
        }
    }
}

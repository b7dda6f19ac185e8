/*
 * Serves the admin pages for open-reward detail records: list views, totals, edits, status
 * changes, sorting, import and Excel export. The list and export actions build one SQL filter
 * string from the query inputs, page through the table with AdminContentOther.IndexData, and then
 * fill each row with readable data from the Users, MerchantInfo and StoreHouse tables. The list
 * action also runs a sum query through Library.OtherMySqlConn with the same filter, so the totals
 * match the rows shown. That static connection string is set in the constructor, so every request
 * sets it before any action runs. Write actions go through AdminContentOther and add a system log
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MySystem;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using LitJson;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 表OpenRewardDetail的Controller
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class OpenRewardDetailController : BaseController
    {
        public OpenRewardDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // This sets a static field shared by all requests, not one owned by this instance.
            // IndexData's sum query depends on it being set here before it calls
            // Library.OtherMySqlConn.dtable.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Quotes a user value before it is placed inside single quotes in SQL. Backslashes are
        /// doubled and each single quote becomes two, so a\b'c becomes a\\b''c. A null value is
        /// returned as null. Every filter built below passes its value through here.
        /// </summary>
        private static string SqlEscape(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public IActionResult Index(OpenRewardDetail data, string right)
        {
            // The view reads the current user's rights and the raw right parameter from ViewBag;
            // this action does no query of its own.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right=right;
            return View();
        }

        /// <summary>
        /// Returns one page of records as JSON for the list grid, with each row given readable
        /// fields and an "other" entry holding the totals. The page is 1-based and has at most
        /// limit rows. Empty filter parameters are left out of the WHERE clause.
        /// </summary>
        public JsonResult IndexData(OpenRewardDetail data, string MakerCode, string RealName, string MerchantNo, string MerchantName,string TradeDateData, int page = 1, int limit = 30)
        {
            // These foreign-key entries and their code values are passed as they are to IndexData,
            // which decides how each column is handled.
            Dictionary<string, string> ForeignKeys = new Dictionary<string, string> { };
            ForeignKeys.Add("BrandId", "0");
            ForeignKeys.Add("SnNo", "1");
            ForeignKeys.Add("MerNo", "1");
            ForeignKeys.Add("TopUserId", "0");

            // Status -1 marks a row as deleted (see Delete), so deleted rows never appear in the
            // list or in the totals. Each filter below adds an AND clause that starts with a
            // space, which lets the string be appended after "where 1=1" further down.
            string where = " and Status>-1";

            // Filters by maker code through the UserForMakerCode lookup table, which uses an exact
            // match, not a partial one.
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            // Merchant filters go through the MerchantForCode and MerchantForName lookup tables.
            // They limit MerchantId, not columns on the record itself.
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                where += " and MerchantId in (select MerchantId from MerchantForCode where Code='" + SqlEscape(MerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantName))
            {
                where += " and MerchantId in (select MerchantId from MerchantForName where Name='" + SqlEscape(MerchantName) + "')";
            }

            // Expects two values joined by " - ". The start gets 00:00:00 and the end gets
            // 23:59:59, so both end days are fully included. If the text has no " - ", the split
            // gives one element and reading index 1 throws.
            if (!string.IsNullOrEmpty(TradeDateData))
            {
                string[] TradeDateArr = TradeDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string StartDate = SqlEscape(TradeDateArr[0]);
                string EndDate = SqlEscape(TradeDateArr[1]);
                where += " and TradeDate>='" + StartDate + " 00:00:00' and TradeDate<='" + EndDate + " 23:59:59'";
            }

            // IndexData does the paging, applies the ordering and filter given here, and returns a
            // dictionary whose "data" entry is the page's row list. The code below changes that
            // list in place.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(
            "OpenRewardDetail",
            ForeignKeys,
            "Id desc",//order by 语句
            "0",
            page,
            limit,
            where,
            "*");//查询的字段，*表示全部，也可以用“Id,Name”指定查询

            // The rows are the same objects held in result, so changes made in the loop show up in
            // the JSON.
            List<Dictionary<string, object>> foreighData = (List<Dictionary<string, object>>)result["data"];//用于绑定外键显示

            // Each row does up to six separate database lookups, so the cost grows with the page
            // size. Every int.Parse assumes the column holds an integer and throws if it does not.
            foreach (Dictionary<string, object> ress in foreighData)
            {
                // BrandId is replaced in place by whatever GetKqProductBrandInfo returns, so the
                // id is gone from the output after this.
                ress["BrandId"]= RelationClass.GetKqProductBrandInfo(int.Parse(ress["BrandId"].ToString()));

                //受理创客
                int UserId = int.Parse(ress["UserId"].ToString());
                // If no user matches, an empty Users object is used, so the maker code and name
                // keep their default values and no exception is raised.
                Users Users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                ress["MakerCode"] = Users.MakerCode;
                ress["RealName"] = Users.RealName;

                //受理顶级创客
                int TopUserId = int.Parse(ress["TopUserId"].ToString());
                Users TopUsers = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                ress["TopMakerCode"] = TopUsers.MakerCode;
                ress["TopRealName"] = TopUsers.RealName;

                //受理商户直属创客
                int DirectUserId = int.Parse(ress["DirectUserId"].ToString());
                Users DirectUsers = db.Users.Where(m => m.Id == DirectUserId).FirstOrDefault() ?? new Users();
                ress["DirectMakerCode"] = DirectUsers.MakerCode;
                ress["DirectRealName"] = DirectUsers.RealName;

                 //受理申请机具的创客
                int SnApplyUserId = int.Parse(ress["SnApplyUserId"].ToString());
                Users  SnApplyUsers = db.Users.Where(m => m.Id == SnApplyUserId).FirstOrDefault() ?? new Users();
                ress["SnApplyMakerCode"] = SnApplyUsers.MakerCode;
                ress["SnApplyRealName"] = SnApplyUsers.RealName;

                 //受理商户信息
                int MerchantId = int.Parse(ress["MerchantId"].ToString());
                MerchantInfo MerchantInfo = db.MerchantInfo.Where(m => m.Id == MerchantId).FirstOrDefault() ?? new MerchantInfo();
                // MerchantNo is always sent as an empty string. Only the merchant name is looked
                // up.
                ress["MerchantNo"]="";
                ress["MerchantName"] = MerchantInfo.Name;

                //申请SN的仓库ID
                int SnStoreId = int.Parse(ress["SnStoreId"].ToString());
                //仓库信息
                StoreHouse StoreHouse = db.StoreHouse.Where(m => m.Id == SnStoreId).FirstOrDefault() ?? new StoreHouse();
                ress["StoreNo"] = StoreHouse.StoreNo;
                ress["StoreName"] = StoreHouse.StoreName;

                 //机具类型
                int SnType = int.Parse(ress["SnType"].ToString());
                // The integer codes are swapped for display labels. A value not listed keeps its
                // number, so a SnType of 5 stays 5.
                if (SnType == 0) {
                    ress["SnType"] = "购买机具";
                }
                if (SnType == 1) {
                    ress["SnType"] = "赠送机具";
                }
                //商户创客的类型
                int MerBuddyType= int.Parse(ress["MerBuddyType"].ToString());
                if (MerBuddyType == 0) {
                    ress["MerBuddyType"] = "非商户型创客";
                }
                if (MerBuddyType == 1) {
                    ress["MerBuddyType"] = "商户型创客";
                }

                // Reward codes 0, 1 and 2 get labels. Any other value is left as a number.
                int RewardType= int.Parse(ress["RewardType"].ToString());
                if (RewardType == 0) {
                    ress["RewardType"]="无开机奖励";
                }
                if (RewardType == 1) {
                    ress["RewardType"]="开机直接奖励";
                }
                if (RewardType == 2) {
                    ress["RewardType"]="开机间接奖励";
                }


                 // CheckStatus is the sync status. 0 is the first state and 1 means checked and
                 // synced.
                 int CheckStatus= int.Parse(ress["CheckStatus"].ToString());
                if (CheckStatus == 0) {
                    ress["CheckStatus"]="初始";
                }
                if (CheckStatus == 1) {
                    ress["CheckStatus"]="已验证和同步";
                }
            }

            Dictionary<string, object> other = new Dictionary<string, object>();
            // These defaults apply only if the query returns no row. A SUM over zero matching rows
            // returns one row of NULLs, so ToString gives empty strings, not "0.00".
            string CreditTradeAmt = "0.00";
            string DebitTradeAmt = "0.00";
            string CreditRewardAmount = "0.00";
            string DebitRewardAmount = "0.00";
            // Uses the same WHERE text as the page query, so the totals cover every filtered row,
            // not just the current page.
            DataTable data1 = Library.OtherMySqlConn.dtable("select sum(CreditTradeAmt),sum(DebitTradeAmt),sum(CreditRewardAmount),sum(DebitRewardAmount) from OpenRewardDetail where 1=1"+where);
            if (data1.Rows.Count > 0)
            {
                CreditTradeAmt = data1.Rows[0][0].ToString();
                DebitTradeAmt = data1.Rows[0][1].ToString();
                CreditRewardAmount = data1.Rows[0][2].ToString();
                DebitRewardAmount = data1.Rows[0][3].ToString();
            }
            other.Add("CreditTradeAmt", CreditTradeAmt);
            other.Add("DebitTradeAmt", DebitTradeAmt);
            other.Add("CreditRewardAmount", CreditRewardAmount);
            other.Add("DebitRewardAmount", DebitRewardAmount);
            result.Add("other",other);

            JsonResult js = Json(result);
            return js;
        }

        /// <summary>
        /// Shows the empty add form. The posted form goes to the HttpPost overload below.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right=right;
            return View();
        }

        /// <summary>
        /// Only the three SEO fields are copied to the new row. All other posted properties are
        /// ignored. The id that Add returns is kept in id.
        /// </summary>
        [HttpPost]
        public string Add(OpenRewardDetail data)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);

            int id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("OpenRewardDetail", fields);
            // The log uses the Id that was posted, and db.SaveChanges runs after the
            // AdminContentOther insert and the log call.
            AddSysLog(data.Id.ToString(), "OpenRewardDetail", "add");
            db.SaveChanges();

            return "success";
        }


        /// <summary>
        /// Loads the record named by Id for the form. If no record matches, including the default
        /// Id of 0, the view gets a new empty entity.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right=right;
            OpenRewardDetail data = db.OpenRewardDetail.Where(m => m.Id == Id).FirstOrDefault() ?? new OpenRewardDetail();
            ViewBag.data = data;

            return View();
        }

        /// <summary>
        /// Updates only the SEO fields of the row whose Id was posted. Other columns stay
        /// unchanged.
        /// </summary>
        [HttpPost]
        public string Edit(OpenRewardDetail data)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);

            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenRewardDetail", fields, data.Id);
            AddSysLog(data.Id.ToString(), "OpenRewardDetail", "update");
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list such as "3,7,9". Each entry must parse as an integer; an
        /// empty entry or a space makes int.Parse throw after the log entry has already been
        /// written. Rows are soft-deleted by setting Status to -1, which hides them from IndexData
        /// and ExportExcel.
        /// </summary>
        public string Delete(string Id)
        {
            string[] IdArr = Id.Split(',');
            // A single log entry records the whole id list before any row is changed.
            AddSysLog(Id, "OpenRewardDetail", "del");
            foreach (string Pid in IdArr)
            {
                int idd = int.Parse(Pid);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenRewardDetail", fields, idd);
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Same loop as Delete, but sets Status to 1 for each listed id.
        /// </summary>
        public string Open(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "OpenRewardDetail", "open");
            foreach (string Pid in IdArr)
            {
                int idd = int.Parse(Pid);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenRewardDetail", fields, idd);
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Same loop as Delete, but sets Status to 0. Rows with Status 0 still pass the
        /// Status&gt;-1 filter, so they stay visible in the list.
        /// </summary>
        public string Close(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "OpenRewardDetail", "close");
            foreach (string Pid in IdArr)
            {
                int idd = int.Parse(Pid);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OpenRewardDetail", fields, idd);
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Hands the new sort value for one row to AdminContentOther.Sort. Unlike the other write
        /// actions, this one does not call db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("OpenRewardDetail", Sort, Id);
            AddSysLog(Id.ToString(), "OpenRewardDetail", "sort");

            return "success";
        }

        /// <summary>
        /// ExcelData arrives URL-encoded and, once decoded, must parse as a JSON array of rows.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData JsonObject = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so the first element (the header row) is skipped. An array with
            // zero or one element adds nothing. Each new row gets only its create and update
            // times, and SaveChanges runs once per row.
            for (int i = 1; i < JsonObject.Count; i++)
            {
                JsonData RowObject = JsonObject[i];
                db.OpenRewardDetail.Add(new OpenRewardDetail() {
CreateDate=DateTime.Now,
UpdateDate=DateTime.Now,
                });
                db.SaveChanges();
            }
            // The import is logged once with id "0" after every row has been saved.
            AddSysLog("0", "OpenRewardDetail", "Import");
            return "success";
        }

        /// <summary>
        /// Builds the rows and column headers for an Excel file and returns them as JSON. It uses
        /// the same merchant and maker filters as IndexData but has no trade-date range.
        /// </summary>
        public JsonResult ExportExcel(OpenRewardDetail data, string MakerCode, string RealName, string MerchantNo, string MerchantName)
        {
            Dictionary<string, string> ForeignKeys = new Dictionary<string, string> { };
            // TradeDate is added here because it is in the export's explicit column list.
            // IndexData handles its code value.
            ForeignKeys.Add("TradeDate", "3");
            ForeignKeys.Add("BrandId", "0");
            ForeignKeys.Add("SnNo", "1");
            ForeignKeys.Add("MerNo", "1");
            ForeignKeys.Add("TopUserId", "0");
          
            string where = " and Status>-1";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                where += " and MerchantId in (select MerchantId from MerchantForCode where Code='" + SqlEscape(MerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantName))
            {
                where += " and MerchantId in (select MerchantId from MerchantForName where Name='" + SqlEscape(MerchantName) + "')";
            }


            // Fetches one page of up to 20000 rows, so larger result sets are cut off at that
            // count. Only the listed columns are selected. The last false argument is passed
            // through to IndexData.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(
            "OpenRewardDetail",
            ForeignKeys,
            "Id desc",//order by 语句
            "0",
            1,
            20000,
            where,
            "TradeDate,UserId,TopUserId,BrandId,MerchantId,DirectUserId,SnNo,MerNo,SnType,SnApplyUserId,StandardDate,SnStoreId,MerBuddyType,RewardType,CreditTradeAmt,DebitTradeAmt,CreditRewardAmount,DebitRewardAmount,OpenRewardNo,RewardDesc,CheckStatus",
            false);

            List<Dictionary<string, object>> foreighData = (List<Dictionary<string, object>>)result["data"];//用于绑定外键显示

            foreach (Dictionary<string, object> ress in foreighData)
            {
                // The enrichment is the same as in IndexData, so changes to labels or lookups must
                // be made in both places to keep the list and the export the same.
                ress["BrandId"]= RelationClass.GetKqProductBrandInfo(int.Parse(ress["BrandId"].ToString()));

                //受理创客
                int UserId = int.Parse(ress["UserId"].ToString());
                Users Users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                ress["MakerCode"] = Users.MakerCode;
                ress["RealName"] = Users.RealName;

                //受理顶级创客
                int TopUserId = int.Parse(ress["TopUserId"].ToString());
                Users TopUsers = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                ress["TopMakerCode"] = TopUsers.MakerCode;
                ress["TopRealName"] = TopUsers.RealName;

                //受理商户直属创客
                int DirectUserId = int.Parse(ress["DirectUserId"].ToString());
                Users DirectUsers = db.Users.Where(m => m.Id == DirectUserId).FirstOrDefault() ?? new Users();
                ress["DirectMakerCode"] = DirectUsers.MakerCode;
                ress["DirectRealName"] = DirectUsers.RealName;

                 //受理申请机具的创客
                int SnApplyUserId = int.Parse(ress["SnApplyUserId"].ToString());
                Users  SnApplyUsers = db.Users.Where(m => m.Id == SnApplyUserId).FirstOrDefault() ?? new Users();
                ress["SnApplyMakerCode"] = SnApplyUsers.MakerCode;
                ress["SnApplyRealName"] = SnApplyUsers.RealName;

                 //受理商户信息
                int MerchantId = int.Parse(ress["MerchantId"].ToString());
                MerchantInfo MerchantInfo = db.MerchantInfo.Where(m => m.Id == MerchantId).FirstOrDefault() ?? new MerchantInfo();
                ress["MerchantNo"]="";
                ress["MerchantName"] = MerchantInfo.Name;

                //申请SN的仓库ID
                int SnStoreId = int.Parse(ress["SnStoreId"].ToString());
                //仓库信息
                StoreHouse StoreHouse = db.StoreHouse.Where(m => m.Id == SnStoreId).FirstOrDefault() ?? new StoreHouse();
                ress["StoreNo"] = StoreHouse.StoreNo;
                ress["StoreName"] = StoreHouse.StoreName;

                 //机具类型
                int SnType = int.Parse(ress["SnType"].ToString());
                if (SnType == 0) {
                    ress["SnType"] = "购买机具";
                }
                if (SnType == 1) {
                    ress["SnType"] = "赠送机具";
                }
                //商户创客的类型
                int MerBuddyType= int.Parse(ress["MerBuddyType"].ToString());
                if (MerBuddyType == 0) {
                    ress["MerBuddyType"] = "非商户型创客";
                }
                if (MerBuddyType == 1) {
                    ress["MerBuddyType"] = "商户型创客";
                }

                int RewardType= int.Parse(ress["RewardType"].ToString());
                if (RewardType == 0) {
                    ress["RewardType"]="无开机奖励";
                }
                if (RewardType == 1) {
                    ress["RewardType"]="开机直接奖励";
                }
                if (RewardType == 2) {
                    ress["RewardType"]="开机间接奖励";
                }

                 int CheckStatus= int.Parse(ress["CheckStatus"].ToString());
                if (CheckStatus == 0) {
                    ress["CheckStatus"]="初始";
                }
                if (CheckStatus == 1) {
                    ress["CheckStatus"]="已验证和同步";
                }

                // The raw id columns are removed only after the lookups have read them, so the
                // export holds readable values but no internal ids.
                ress.Remove("UserId");
                ress.Remove("TopUserId");
                ress.Remove("DirectUserId");
                ress.Remove("SnApplyUserId");
                ress.Remove("MerchantId");
                ress.Remove("SnStoreId");
            }

            // The client reads Status "1" as success, Info as the file name made from the current
            // local time, and Obj as the row list.
            Dictionary<string, object> JsonResult = new Dictionary<string, object>();
            JsonResult.Add("Status", "1");
            JsonResult.Add("Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            JsonResult.Add("Obj", foreighData);

            // Maps each row key to the header text for its Excel column. Keys that are in a row
            // but missing from this map, such as RewardDesc's neighbours, have no header, and
            // CreateDate is listed here even though it is not in the selected columns.
            Dictionary<string, object> JsonFields = new Dictionary<string, object>();
            JsonFields.Add("MakerCode", "奖励创客编号");
            JsonFields.Add("RealName", "奖励创客名称");
            JsonFields.Add("TradeDate", "达标日期");
            JsonFields.Add("TopMakerCode", "顶级创客编号");
            JsonFields.Add("TopRealName", "顶级创客名称");
            JsonFields.Add("BrandId", "产品名称");
            JsonFields.Add("MerchantNo", "商户编号");
            JsonFields.Add("MerchantName", "商户名称");
            JsonFields.Add("DirectMakerCode", "商户直属创客编号");
            JsonFields.Add("DirectRealName", "商户直属创客名称");
            JsonFields.Add("MerNo", "快钱商户编号");
            JsonFields.Add("SnNo", "快钱SN号");
            JsonFields.Add("SnType", "机具类型");
            JsonFields.Add("SnApplyMakerCode", "机具申请创客编号");
            JsonFields.Add("SnApplyRealName", "机具申请创客姓名");
            JsonFields.Add("StandardDate", "商户的激活日期");
            JsonFields.Add("StoreNo", "SN仓库编号");
            JsonFields.Add("StoreName", "SN仓库名称");
            JsonFields.Add("MerBuddyType", "商户创客类型");
            JsonFields.Add("RewardType", "奖励类型");
            JsonFields.Add("CreditTradeAmt", "贷记卡交易总金额元)'");
            JsonFields.Add("DebitTradeAmt", "借记卡交易总金额元)'");
            JsonFields.Add("CreditRewardAmount", "贷记卡交易奖励金额元)'");
            JsonFields.Add("DebitRewardAmount", "借记记卡交易奖励金额元)'");
            JsonFields.Add("OpenRewardNo", "开机奖励单号");
            JsonFields.Add("CheckStatus", "同步状态");
            JsonFields.Add("RewardDesc", "奖励描述");
            JsonFields.Add("CreateDate", "创建时间");

            JsonResult.Add("Fields", JsonFields);
            // The export is logged with id "0" because it covers many rows, not one record.
            AddSysLog("0", "OpenRewardDetail", "ExportExcel");
            JsonResult js = Json(JsonResult);
            return js;
        }
    }
}

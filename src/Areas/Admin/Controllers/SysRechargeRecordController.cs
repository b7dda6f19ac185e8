/*
 * Serves the admin pages for recharge/reward records: listing with filters and per-type totals,
 * soft delete and status toggles, Excel import and export, and syncing records into user account
 * balances. List and export build a SQL WHERE fragment, hand it to AdminContentOther for paging,
 * then enrich each row with user names and display labels. Writes go either through
 * AdminContentOther or through the EF context `db`, and each action ends with SaveChanges. Sycn
 * claims each record by flipping SyncStatus from 0 to 2 before crediting it, so the same record is
 * credited only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Net.Http;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Authorization;
using System.Data;
using Library;
using MySystem.Models;
using MySystem;
using NPOI.SS.Formula.Functions;
using System.Security.Cryptography;
using NPOI.XSSF.Streaming.Values;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class SysRechargeRecordController : BaseController
    {
        public SysRechargeRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the static connection string used by OtherMySqlConn for the sum queries in
            // IndexData; it is assigned again each time a controller instance is constructed.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value stays inside a quoted MySQL literal,
        /// e.g. O'Neil becomes O''Neil. It is used only for string filters; numeric filters go
        /// through int.TryParse instead.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public IActionResult Index(SysRechargeRecord data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Returns one page of records as JSON, plus an "other" entry holding the four per-BizType
        /// amount totals over the whole filtered set, not just the current page.
        /// </summary>
        public JsonResult IndexData(SysRechargeRecord data, string MakerCode, string RealName, string RechargeRecNo, string BatchCode, string BizTimeData, string StatusSelect, string SyncStatusSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> search = new Dictionary<string, string>();
            search.Add("BizType", "0");

            // Status -1 marks soft-deleted rows (see Delete), so every query built from strWhere
            // hides them. Each later clause begins with " and" so it can be appended after any
            // existing condition.
            string strWhere = " and Status>-1";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                // Matches by maker code through a subquery on UserForMakerCode, so a code with no
                // mapping yields an empty page rather than an error.
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }

            if (!string.IsNullOrEmpty(RealName))
            {
                strWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }

            if (!string.IsNullOrEmpty(RechargeRecNo))
            {
                strWhere += " and RechargeRecNo='" + SqlEscape(RechargeRecNo) + "'";
            }

            if (!string.IsNullOrEmpty(BatchCode))
            {
                strWhere += " and BatchCode='" + SqlEscape(BatchCode) + "'";
            }

            // Non-numeric or empty selections fail TryParse and add no filter, so "all" choices
            // need no special handling.
            if (int.TryParse(StatusSelect, out int StatusValue))
            {
                strWhere += " and Status=" + StatusValue;
            }

            if (int.TryParse(SyncStatusSelect, out int SyncStatusValue))
            {
                strWhere += " and SyncStatus=" + SyncStatusValue;
            }

            if (!string.IsNullOrEmpty(BizTimeData))
            {
                // Expects "start - end"; a value without the " - " separator leaves arrTime with
                // one element and arrTime[1] throws. The times appended below make the end day
                // inclusive through 23:59:59.
                string[] arrTime = BizTimeData.Split(" - ");
                string StartTime = SqlEscape(arrTime[0]);
                string EndTime = SqlEscape(arrTime[1]);

                strWhere += " and BizTime>='" + StartTime + " 00:00:00' and BizTime<='" + EndTime + " 23:59:59'";
            }

            //取主表对应子表的关联数据列表
            var ContentData = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("SysRechargeRecord",
                search,
                "Id desc",
                "0",
                page, limit, strWhere);

            var jsond = ContentData["data"] as List<Dictionary<string, object>>;

            // Runs one Users query per row; a missing user falls back to an empty Users, so
            // MakerCode and RealName come out null instead of throwing.
            foreach (Dictionary<string, object> item in jsond)
            {
                int UserId = int.Parse(item["UserId"].ToString());
                Users u1 = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = u1.MakerCode;
                item["RealName"] = u1.RealName;

                int BizType = int.Parse(item["BizType"].ToString());
                item["BizType"] = RelationClassForConst.GetChangeTypeInfo(BizType);

                int ProductType = int.Parse(item["ProductType"].ToString());
                item["ProductType"] = RelationClass.GetKqProductBrandInfo(ProductType);
             
                // Status codes 0, 1 and 2 become display labels; any other value keeps its number.
                int Status = int.Parse(item["Status"].ToString());
                if (Status == 0) item["Status"] = "初始";
                if (Status == 1) item["Status"] = "成功";
                if (Status == 2) item["Status"] = "失败";
                int SyncStatus = int.Parse(item["SyncStatus"].ToString());
                if (SyncStatus == 0) item["SyncStatus"] = "未同步";
                if (SyncStatus == 1) item["SyncStatus"] = "已同步";
                if (SyncStatus == 2) item["SyncStatus"] = "同步中";
            }

            Dictionary<string, object> order = new Dictionary<string, object>();

            string BizAmount30 = "0.00";
            string BizAmount31 = "0.00";
            string BizAmount114 = "0.00";
            string BizAmount115 = "0.00";

            DataTable _dt;
            // Each total reuses the full strWhere, so totals follow the same filters as the list.
            // The result goes through CheckNum before decimal.Parse and is formatted to two
            // places, e.g. 1234.5 becomes "1234.50"; the "0.00" default is kept only if no row is
            // returned.
            _dt = Library.OtherMySqlConn.dtable("select sum(Amount) from SysRechargeRecord where BizType=30" + strWhere);
            if (_dt.Rows.Count > 0)
            {
                BizAmount30 = decimal.Parse(Library.function.CheckNum(_dt.Rows[0][0].ToString())).ToString("f2");
            }


            _dt = Library.OtherMySqlConn.dtable("select sum(Amount) from SysRechargeRecord where BizType=31" + strWhere);
            if (_dt.Rows.Count > 0)
            {
                BizAmount31 = decimal.Parse(Library.function.CheckNum(_dt.Rows[0][0].ToString())).ToString("f2");
            }

            _dt = Library.OtherMySqlConn.dtable("select sum(Amount) from SysRechargeRecord where BizType=114" + strWhere);
            if (_dt.Rows.Count > 0)
            {
                BizAmount114 = decimal.Parse(Library.function.CheckNum(_dt.Rows[0][0].ToString())).ToString("f2");
            }

            _dt = Library.OtherMySqlConn.dtable("select sum(Amount) from SysRechargeRecord where BizType=115" + strWhere);
            if (_dt.Rows.Count > 0)
            {
                BizAmount115 = decimal.Parse(Library.function.CheckNum(_dt.Rows[0][0].ToString())).ToString("f2");
            }

            order.Add("BizAmount30", BizAmount30);
            order.Add("BizAmount31", BizAmount31);
            order.Add("BizAmount114", BizAmount114);
            order.Add("BizAmount115", BizAmount115);

            ContentData.Add("other", order);


            JsonResult jsonD = Json(ContentData);

            return jsonD;
        }


        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        [HttpPost]
        public string Add(SysRechargeRecord data)
        {
            Dictionary<string, object> search = new Dictionary<string, object>();

            search.Add("SeoTitle", data.SeoTitle);
            search.Add("SeoKeyword", data.SeoKeyword);
            search.Add("SeoDescription", data.SeoDescription);

            //插入主表
            int MainId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("SysRechargeRecord", search);


            // data.Id comes from the posted model, not from the id returned by the insert.
            AddSysLog(data.Id.ToString(), "SysRechargeRecord", "add");

            db.SaveChanges();

            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // An unknown Id gives an empty record, so the view renders a blank form instead of
            // failing.
            SysRechargeRecord data = db.SysRechargeRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new SysRechargeRecord();

            ViewBag.data = data;

            return View();
        }

        [HttpPost]
        public string Edit(SysRechargeRecord data)
        {
            Dictionary<string, object> search = new Dictionary<string, object>();

            search.Add("SeoTitle", data.SeoTitle);
            search.Add("SeoKeyword", data.SeoKeyword);
            search.Add("SeoDescription", data.SeoDescription);

            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SysRechargeRecord", search, data.Id);

            AddSysLog(data.Id.ToString(), "SysRechargeRecord", "update");

            db.SaveChanges();

            return "success";
        }


        /// <summary>
        /// Id is a comma-separated list such as "3,7,9". One log entry records the raw list, then
        /// each id is set to Status -1, which the list and export filters exclude. A non-numeric
        /// entry makes int.Parse throw partway through, after earlier ids have already been
        /// updated.
        /// </summary>
        public string Delete(string Id)
        {
            string[] arrId = Id.Split(',');

            AddSysLog(Id, "SysRechargeRecord", "del");

            foreach (string Tid in arrId)
            {
                int oneId = int.Parse(Tid);
                Dictionary<string, object> search = new Dictionary<string, object>();
                search.Add("Status", -1);
                //改变状态
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SysRechargeRecord", search, oneId);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Same batch pattern as Delete, but it sets Status to 1.
        /// </summary>
        public string Open(string Id)
        {
            string[] arrId = Id.Split(',');

            AddSysLog(Id, "SysRechargeRecord", "open");

            foreach (string Tid in arrId)
            {
                int oneId = int.Parse(Tid);
                Dictionary<string, object> search = new Dictionary<string, object>();
                search.Add("Status", 1);
                //改变状态
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SysRechargeRecord", search, oneId);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Same batch pattern as Delete, but it sets Status to 0.
        /// </summary>
        public string Close(string Id)
        {
            string[] arrId = Id.Split(',');

            AddSysLog(Id, "SysRechargeRecord", "close");

            foreach (string Tid in arrId)
            {
                int oneId = int.Parse(Tid);
                Dictionary<string, object> search = new Dictionary<string, object>();
                search.Add("Status", 0);
                //改变状态
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SysRechargeRecord", search, oneId);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Delegates reordering of the record to AdminContentOther, then logs it.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("SysRechargeRecord", Sort, Id);

            AddSysLog(Id.ToString(), "SysRechargeRecord", "sort");

            return "success";
        }



        /// <summary>
        /// ExcelData is URL-encoded JSON: an array of rows with row 0 as a header, so the loop
        /// starts at 1. Columns by position are batch code, record number, maker code, a fourth
        /// column, BizType, ProductType, amount, remark and operator.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);

            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);

            for (int i = 1; i < jd.Count; i++)
            {
                LitJson.JsonData rows = jd[i];
                string str1 = rows[0].ToString();
                string str2 = rows[1].ToString();

                string MakerCode = rows[2].ToString();

                string str4 = rows[3].ToString();
                // int.Parse and decimal.Parse throw on blank or non-numeric cells, which stops the
                // import at that row.
                int str5 = int.Parse(rows[4].ToString());
                int str6 = int.Parse(rows[5].ToString());
                decimal str7 = decimal.Parse(rows[6].ToString());

                string str8 = rows[7].ToString();
                string str9 = rows[8].ToString();

                // An unknown maker code yields an empty mapping, so the record is saved with the
                // default UserId.
                UserForMakerCode muser = db.UserForMakerCode.Where(m => m.MakerCode == MakerCode).FirstOrDefault() ?? new UserForMakerCode();

                SysRechargeRecord data = new SysRechargeRecord()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,

                    RechargeRecNo = str2,
                    ProductType = str6,

                    UserId = muser.UserId,

                    BizType = str5,
                    BizTime = DateTime.Now,
                    Amount = str7,
                    BatchCode = str1,
                    SeoDescription = str8,
                    CreateMan = str9
                };

                db.SysRechargeRecord.Add(data);
                // Saving per row means rows before a failing row stay in the database; the import
                // is not all-or-nothing.
                db.SaveChanges();
            }

            AddSysLog("0", "SysRechargeRecord", "Import");

            return "success";
        }


        /// <summary>
        /// Builds the same filters as IndexData, except the record number, batch and date filters,
        /// and returns every row as JSON for a client-side Excel writer.
        /// </summary>
        public JsonResult ExportExcel(SysRechargeRecord data, string MakerCode, string RealName, string StatusSelect, string SyncStatusSelect)
        {
            Dictionary<string, string> search = new Dictionary<string, string>();
            search.Add("RechargeRecNo", "1");
            search.Add("BizType", "0");
            search.Add("BatchCode", "1");
            search.Add("BizTime","3");

            string strWhere = " and Status>-1";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }

            if (!string.IsNullOrEmpty(RealName))
            {
                strWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }

            if (int.TryParse(StatusSelect, out int StatusValue))
            {
                strWhere += " and Status=" + StatusValue;
            }

            if (int.TryParse(SyncStatusSelect, out int SyncStatusValue))
            {
                strWhere += " and SyncStatus=" + SyncStatusValue;
            }

            //取主表对应子表的关联数据列表
            var ContentData = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("SysRechargeRecord",
                search,
                "Id desc",
                "0",
                1, 20000, strWhere,
                "RechargeRecNo,ProductType,UserId,BizType,BizTime,Amount,SyncStatus,BatchCode,Status,SeoDescription,CreateMan", false);

            var jsond = ContentData["data"] as List<Dictionary<string, object>>;

            foreach (Dictionary<string, object> item in jsond)
            {
                int UserId = int.Parse(item["UserId"].ToString());
                Users u1 = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = u1.MakerCode;
                item["RealName"] = u1.RealName;

                int BizType = int.Parse(item["BizType"].ToString());
                // Uses GetBizTypeInfo for the label, while IndexData uses GetChangeTypeInfo.
                item["BizType"] = RelationClassForConst.GetBizTypeInfo(BizType);


                int ProductType = int.Parse(item["ProductType"].ToString());
                item["ProductType"] = RelationClass.GetKqProductBrandInfo(ProductType);

                int Status = int.Parse(item["Status"].ToString());
                if (Status == 0) item["Status"] = "初始";
                if (Status == 1) item["Status"] = "成功";
                if (Status == 2) item["Status"] = "失败";
                int SyncStatus = int.Parse(item["SyncStatus"].ToString());
                if (SyncStatus == 0) item["SyncStatus"] = "未同步";
                if (SyncStatus == 1) item["SyncStatus"] = "已同步";
                if (SyncStatus == 2) item["SyncStatus"] = "同步中";

                // UserId is needed only to look up the maker code and name, so it is dropped
                // before the rows are sent.
                item.Remove("UserId");
            }

            Dictionary<string, object> fret = new Dictionary<string, object>();
            fret.Add("Status", "1");
            fret.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");

            fret.Add("Obj", jsond);
            // Maps row keys to the header text of the exported sheet; the order added here is the
            // order of the Fields entries.
            Dictionary<string, object> ret_heads = new Dictionary<string, object>();
            ret_heads.Add("RechargeRecNo", "奖励单号");
            ret_heads.Add("BatchCode", "批次号");
            ret_heads.Add("MakerCode", "创客编号");
            ret_heads.Add("RealName", "创客姓名");
            ret_heads.Add("BizType", "业务类型");
            ret_heads.Add("ProductType", "产品类型");
            ret_heads.Add("Amount", "奖励金额(元)");
            ret_heads.Add("Status", "状态");

            ret_heads.Add("SeoDescription", "备注");
            ret_heads.Add("BizTime", "奖励时间");


            ret_heads.Add("SyncStatus", "同步状态");
            ret_heads.Add("CreateMan", "操作员");

            fret.Add("Fields", ret_heads);

            AddSysLog("0", "SysRechargeRecord", "ExportExcel");

            JsonResult jsonD = Json(fret);

            return jsonD;
        }

        /// <summary>
        /// Credits each listed record to its user's account. Everything runs in one transaction, so
        /// if an exception occurs before Commit, disposing the transaction rolls back the claims
        /// and credits.
        /// </summary>
        public string Sycn(string Id)
        {
            string[] arrId = Id.Split(',');

            AddSysLog(Id, "SysRechargeRecord", "Sycn");

            using var tran = db.Database.BeginTransaction();
            foreach (string Tid in arrId)
            {
                int oneId = int.Parse(Tid);

                // The conditional update is the claim: it affects one row only while SyncStatus is
                // still 0, so a record that is already synced or being synced returns 0 and is
                // skipped. Ids passed as {0} are sent as parameters.
                int claimed = db.Database.ExecuteSqlRaw("update SysRechargeRecord set SyncStatus=2 where Id={0} and SyncStatus=0", oneId);
                SysRechargeRecord edit = claimed == 1 ? db.SysRechargeRecord.Where(m => m.Id == oneId).FirstOrDefault() : null;

                if (edit != null)
                {
                    // Status and SyncStatus both become 1 here, and are saved with the credit by
                    // the SaveChanges at the end.
                    edit.Status = 1;
                    edit.SyncStatus = 1;

                    //开始入账

                    UserAccount ua = db.UserAccount.Where(m => m.Id == edit.UserId).FirstOrDefault();

                    if (ua == null)
                    {
                        // A missing account is created with Id equal to UserId, which matches the
                        // lookup by Id above, and saved at once inside the transaction.
                        ua = db.UserAccount.Add(new UserAccount() { Id = edit.UserId, UserId = edit.UserId }).Entity;
                        db.SaveChanges();
                    }

                    // Snapshots the balances before the credit, so the ledger row can show before
                    // and after values.
                    decimal BeforeTotalAmount = ua.TotalAmount;
                    decimal BeforeFreezeAmount = ua.FreezeAmount;
                    decimal BeforeBalanceAmount = ua.BalanceAmount;

                    //账户余额，账户总额增加
                    ua.TotalAmount += edit.Amount;
                    // Total and available balance both rise by the amount, and the frozen amount
                    // stays the same. For example, balance 100.00 with amount 25.00 gives before
                    // 100.00 and after 125.00, with frozen equal on both sides.
                    ua.BalanceAmount += edit.Amount;

                    decimal AfterTotalAmount = ua.TotalAmount;
                    decimal AfterFreezeAmount = ua.FreezeAmount;
                    decimal AfterBalanceAmount = ua.BalanceAmount;


                    // Writes one ledger row per credited record, using the record's BizType as the
                    // change type and its remark text.
                    db.UserAccountRecord.Add(new UserAccountRecord
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                        UserId = edit.UserId,
                        ChangeType = edit.BizType,

                        ProductType = edit.ProductType,
                        ChangeAmount = edit.Amount,

                        BeforeTotalAmount = BeforeTotalAmount,
                        AfterTotalAmount = AfterTotalAmount,

                        BeforeFreezeAmount = BeforeFreezeAmount,
                        AfterFreezeAmount = AfterFreezeAmount,

                        BeforeBalanceAmount = BeforeBalanceAmount,
                        AfterBalanceAmount = AfterBalanceAmount,

                        Remark = edit.SeoDescription
                    });

                }
            }

            // Saves all claimed records, account changes and ledger rows together, and only then
            // commits.
            db.SaveChanges();
            tran.Commit();

            return "success";
        }
    }
}

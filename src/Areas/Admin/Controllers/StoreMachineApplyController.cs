/*
 * Admin back-office controller for store machine applications. It lists applications, adds and
 * edits them, exports them and changes their Status. It also audits a shipment by moving each
 * listed machine into the applicant's store. List and export calls build an extra raw SQL
 * condition string from escaped user input and pass it to AdminContentOther.IndexData, then enrich
 * each row with brand and user details from the EF context `db` inherited from BaseController.
 * AuditSend reads an uploaded sheet twice: first to reject duplicate serial numbers, then inside a
 * transaction to write stock change, history and balance records and update store counters. After
 * committing, it marks the application shipped and pushes the amount to hand back onto a Redis
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using Library;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class StoreMachineApplyController : BaseController
    {
        public StoreMachineApplyController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // Assigns the static connection string of OtherMySqlConn on every construction, so all
            // requests share the same value read from the SqlConnStr app setting.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Only fills the ViewBag with the caller's permission info and the right parameter before
        /// rendering the list view.
        /// </summary>
        public IActionResult Index(StoreMachineApply data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of applications as JSON, newest first. The optional filters are date
        /// range, real name and maker code, and each one appends a condition to WhereTwo.
        /// </summary>
        public JsonResult IndexData(StoreMachineApply data, string UserIdRealName, string UserIdMakerCode, string CreateDateData, int page = 1, int limit = 30)
        {
            Dictionary<string, string> WhereInfo = new Dictionary<string, string>();
            
            // Keys name columns handed to AdminContentOther.IndexData; the code strings paired
            // with them are read by that class.
            WhereInfo.Add("ApplyNo", "1");
            WhereInfo.Add("SendMode", "1");
            // Excludes soft-deleted rows, since Delete sets Status to -1.
            string WhereTwo = " and Status>-1";
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // Expects the range as two dates joined by " - ". A value without that separator
                // yields one element, so reading Date[1] throws.
                var Date = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                var start = Date[0];
                var end = Date[1];
                // Widens the dates to whole days, from 00:00:00 on the start day to 23:59:59 on
                // the end day, both inclusive.
                WhereTwo += " and CreateDate>='" + SqlEscape(start) + " 00:00:00' and CreateDate<='" + SqlEscape(end) + " 23:59:59'";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                // Filters by user through a subquery on UsersForRealName, so only users whose
                // RealName matches exactly are kept.
                WhereTwo += " and UserId in (select UserId from UsersForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                WhereTwo += " and UserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            // Arguments are table, filters, sort "Id desc", page, page size, the extra SQL
            // condition and "*" for all columns; the rows come back under the "data" key.
            Dictionary<string, object> json = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreMachineApply", WhereInfo, "Id desc", "0", page, limit, WhereTwo, "*", true);
            List<Dictionary<string, object>> KqProductsForSendInfo = json["data"] as List<Dictionary<string, object>>;
            foreach (var item in KqProductsForSendInfo)
            {
                // Replaces the numeric BrandId with whatever RelationClass returns for it, so the
                // client receives brand info instead of the raw Id.
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                // Status 0, 1 and 2 get a display label; any other value leaves StatusName unset.
                int StatusToInt = int.Parse(item["Status"].ToString());
                if (StatusToInt == 0) item["StatusName"] = "待配货";
                if (StatusToInt == 1) item["StatusName"] = "已发货";
                if(StatusToInt == 2) item["StatusName"] = "已驳回";
                // CheckInt normalises the raw UserId before parsing. A user that is not found
                // becomes an empty Users, so both name fields come out null.
                var UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                var User = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdRealName"] = User.RealName;
                item["UserIdMakerCode"] = User.MakerCode;
                // Drops UserId from the output once its name and maker code have been copied onto
                // the row.
                item.Remove("UserId");
            }

            return Json(json);
        }
        /// <summary>
        /// Renders the empty add form with the caller's permission info.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Inserts a new application from the posted fields through AdminContentOther.Add, then
        /// logs the action and saves pending EF changes.
        /// </summary>
        [HttpPost]
        public string Add(StoreMachineApply data)
        {
            Dictionary<string, object> WhereInfo = new Dictionary<string, object>();
            WhereInfo.Add("BrandId", data.BrandId);
            WhereInfo.Add("ApplyNo", data.ApplyNo);
            WhereInfo.Add("ApplyNum", data.ApplyNum);
            WhereInfo.Add("SendNum", data.SendNum);
            WhereInfo.Add("UseAmount", data.UseAmount);
            WhereInfo.Add("SendMode", data.SendMode);
            WhereInfo.Add("ErpCode", data.ErpCode);
            WhereInfo.Add("SendSn", data.SendSn);
            WhereInfo.Add("UserId", data.UserId);
            WhereInfo.Add("SeoTitle", data.SeoTitle);
            WhereInfo.Add("SeoKeyword", data.SeoKeyword);
            WhereInfo.Add("SeoDescription", data.SeoDescription);
            var addId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("StoreMachineApply", WhereInfo, 0, true);
            AddSysLog(data.Id.ToString(), "StoreMachineApply", "add");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Loads one application and its user for the edit form. A missing Id gives an empty
        /// application and user.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var editData = db.StoreMachineApply.Where(m => m.Id == Id).FirstOrDefault() ?? new StoreMachineApply();
            ViewBag.data = editData;
            var user = db.Users.Where(m => m.Id == editData.UserId).FirstOrDefault() ?? new Users();
            ViewBag.UserId = user.Id;
            ViewBag.RealName = user.RealName;
            ViewBag.UseAmount = editData.UseAmount;
            //处理机具信息
            var Object = new LitJson.JsonData();
            // SendSn holds a JSON array whose entries carry BrandId and ApplyNum. Each entry
            // becomes display rows for the form.
            Object = LitJson.JsonMapper.ToObject(editData.SendSn);
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            for (int I = 0; I < Object.Count; I++)
            {
                var BrandId = Convert.ToInt32(Object[I]["BrandId"].ToString());
                var SendNum = Convert.ToInt32(Object[I]["ApplyNum"].ToString());
                // Matches KqProducts by Id equal to the entry's BrandId. Each matching product
                // adds one row carrying that entry's ApplyNum, and an entry with no match adds
                // nothing.
                var DbList = db.KqProducts.Where(m => m.Id == BrandId).ToList();
                foreach (var item in DbList)
                {
                    Dictionary<string, object> Dics = new Dictionary<string, object>();
                    Dics.Add("BrandId", BrandId);
                    Dics.Add("Name", item.Name);
                    Dics.Add("Num", SendNum);//ApplyNum
                    list.Add(Dics);
                }
            }
            ViewBag.KsProductList = list;
            return View();
        }

        /// <summary>
        /// Saves edits through AdminContentOther.Edit. ApplyNum is recomputed from SendSn and not
        /// taken from the form.
        /// </summary>
        [HttpPost]
        public string Edit(StoreMachineApply data)
        {
            Dictionary<string, object> WhereInfo = new Dictionary<string, object>();
            WhereInfo.Add("SendSn", data.SendSn);
            //处理机具相关信息
            var Object = new LitJson.JsonData();
            Object = LitJson.JsonMapper.ToObject(data.SendSn);
            int Num = 0;
            // Sums ApplyNum over every SendSn entry. For example,
            // [{BrandId:1,ApplyNum:2},{BrandId:3,ApplyNum:5}] gives Num 7.
            for (int I = 0; I < Object.Count; I++)
            {
                var SendNum = Convert.ToInt32(Object[I]["ApplyNum"].ToString());
                Num += SendNum;
            }
            WhereInfo.Add("BrandId", data.BrandId);
            WhereInfo.Add("ApplyNo", data.ApplyNo);
            WhereInfo.Add("ApplyNum", Num);
            WhereInfo.Add("SendNum", data.SendNum);
            WhereInfo.Add("UseAmount", data.UseAmount);
            WhereInfo.Add("SendMode", data.SendMode);
            WhereInfo.Add("ErpCode", data.ErpCode);
            WhereInfo.Add("UserId", data.UserId);
            // Records the current operator as "username-realname" in SeoTitle, replacing whatever
            // the form posted.
            WhereInfo.Add("SeoTitle", SysUserName + "-" + SysRealName);
            WhereInfo.Add("SeoKeyword", data.SeoKeyword);
            WhereInfo.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreMachineApply", WhereInfo, data.Id);
            AddSysLog(data.Id.ToString(), "StoreMachineApply", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Soft-deletes each Id in a comma-separated list by setting Status to -1. A non-numeric
        /// item makes int.Parse throw after the log call and after the earlier Ids were already
        /// edited.
        /// </summary>
        public string Delete(string Id)
        {
            string[] IdLists = Id.Split(',');
            AddSysLog(Id, "StoreMachineApply", "del");
            foreach (var IdItem in IdLists)
            {
                int IdInt = int.Parse(IdItem);
                Dictionary<string, object> WhereInfo = new Dictionary<string, object>();
                WhereInfo.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreMachineApply", WhereInfo, IdInt);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 1 for each comma-separated Id, with the same parsing behaviour as Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] IdLists = Id.Split(',');
            AddSysLog(Id, "StoreMachineApply", "open");
            foreach (var IdItem in IdLists)
            {
                int IdInt = int.Parse(IdItem);
                Dictionary<string, object> WhereInfo = new Dictionary<string, object>();
                WhereInfo.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreMachineApply", WhereInfo, IdInt);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 2 for each comma-separated Id and returns the reserved amount to the
        /// user's account where the existing rule applies.
        /// </summary>
        public string Close(string Id)
        {
            string[] IdLists = Id.Split(',');
            AddSysLog(Id, "StoreMachineApply", "close");
            foreach (var IdItem in IdLists)
            {
                int IdInt = int.Parse(IdItem);
                Dictionary<string, object> WhereInfo = new Dictionary<string, object>();
                WhereInfo.Add("Status", 2);
                //返回使用额度: only an application still waiting (Status 0) holds it; a shipped one had its rest returned at AuditSend
                var QSotre = db.StoreMachineApply.Where(m => m.Id == IdInt).FirstOrDefault();
                // The account is the UserAccount whose Id equals the application's UserId. A
                // missing application or account makes the next line throw NullReferenceException.
                var User = db.UserAccount.Where(m => m.Id == QSotre.UserId).FirstOrDefault();
                // The change to ValidAmount is tracked by EF and written by the SaveChanges after
                // the loop.
                if (QSotre.Status == 0) User.ValidAmount += QSotre.UseAmount;
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreMachineApply", WhereInfo, IdInt);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Delegates the reordering of one row to AdminContentOther.Sort, then logs it.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("StoreMachineApply", Sort, Id);
            AddSysLog(Id.ToString(), "StoreMachineApply", "sort");
            return "success";
        }

        //导入
        public string Import(string ExcelData)
        {
            // The sheet arrives URL-encoded as a JSON array of rows. Row 0 is skipped by the loop
            // below, which starts at index 1.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData json = LitJson.JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < json.Count; i++)
            {
                LitJson.JsonData row = json[i];
                db.StoreMachineApply.Add(new StoreMachineApply
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Saves after every row, so rows added before a failure stay stored.
                db.SaveChanges();
            }
            AddSysLog("0", "StoreMachineApply", "Import");
            return "success";
        }
        /// <summary>
        /// Builds the Excel export payload using the list filters plus an optional numeric brand
        /// filter.
        /// </summary>
        public JsonResult ExportExcel(StoreMachineApply data, string BrandIdSelect, string UserIdRealName, string UserIdMakerCode)
        {
            Dictionary<string, string> WhereInfo = new Dictionary<string, string>();
            //以下是查询条件书写处
            WhereInfo.Add("CreateDate", "3");
            WhereInfo.Add("ApplyNo", "1");
            WhereInfo.Add("SendMode", "1");
            string WhereTwo = " and Status>-1";
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                int BrandIdValue;
                // A brand value that does not parse as an integer is ignored instead of rejected.
                if (int.TryParse(BrandIdSelect, out BrandIdValue))
                {
                    WhereTwo += " and BrandId=" + BrandIdValue;
                }
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                WhereTwo += " and UserId in (select UserId from UsersForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                WhereTwo += " and UserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            // Requests page 1 with a page size of 20000, so an export holds at most 20000 rows,
            // limited to the listed columns.
            Dictionary<string, object> json = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreMachineApply", WhereInfo, "Id desc", "0", 1, 20000, WhereTwo, "BrandId,ApplyNo,ApplyNum,SendNum,UseAmount,SendMode,ErpCode,UserId,Status", false);

            List<Dictionary<string, object>> datalist = json["data"] as List<Dictionary<string, object>>;
            foreach (var item in datalist)
            {
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                // Only "1" becomes the first label; every other Status value gets the second.
                item["StatusName"] = item["Status"].ToString() == "1" ? "正常" : "关闭";
                var UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                var User = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdRealName"] = User.RealName;
                item["UserIdMakerCode"] = User.MakerCode;
                item.Remove("UserId");
            }
            // Status "1" tells the client to produce an Excel file, Info is its file name with a
            // timestamp, and Obj holds the rows.
            Dictionary<string, object> Dics = new Dictionary<string, object>();
            Dics.Add("Status", "1");//1表示输出Excel
            Dics.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");//Excel输出的文件名
            Dics.Add("Obj", datalist);
            // Maps row keys to column headers. Only keys listed here get a header, so StatusName
            // and Status have none.
            Dictionary<string, object> EUpers = new Dictionary<string, object>();

            EUpers.Add("BrandId", "品牌");
            EUpers.Add("ApplyNo", "申请单号");
            EUpers.Add("ApplyNum", "申请台数");
            EUpers.Add("SendNum", "发货台数");
            EUpers.Add("UseAmount", "使用额度");
            EUpers.Add("SendMode", "发货方式");
            EUpers.Add("ErpCode", "快递单号");
            EUpers.Add("UserIdRealName", "创客真实姓名");
            EUpers.Add("UserIdMakerCode", "创客创客编号");
            Dics.Add("Fields", EUpers);
            AddSysLog("0", "StoreMachineApply", "ExportExcel");
            return Json(Dics);
        }

        //审核发货
        public IActionResult AuditSend(string right,int Id = 0)
        {
            // Loads the application and its user's maker code and real name for the shipment
            // review form. A missing Id gives empty objects.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var editData = db.StoreMachineApply.Where(m => m.Id == Id).FirstOrDefault() ?? new StoreMachineApply();
            ViewBag.data = editData;
            var user = db.Users.Where(m => m.Id == editData.UserId).FirstOrDefault() ?? new Users();
            ViewBag.MakerCode = user.MakerCode;
            ViewBag.RealName = user.RealName;
            return View();
        }
        /// <summary>
        /// Ships an approved application. It validates the uploaded serial numbers, then moves each
        /// machine from its brand's source store to the applicant's store, and records the amount
        /// to return.
        /// </summary>
        [HttpPost]
        public string AuditSend(StoreMachineApply data,string ExcelData)
        {
            #region 1.补充相关的状态，发货数来自
            // The status change is prepared here but is only applied at the end, after the
            // transaction commits. SendNum is set equal to the posted ApplyNum.
            var AuditSend = new Dictionary<string, object>();
            AuditSend.Add("ApplyNum", data.ApplyNum);
            AuditSend.Add("SendNum", data.ApplyNum);
            AuditSend.Add("ErpCode", data.ErpCode);
            AuditSend.Add("SendMode", data.SendMode);          
            AuditSend.Add("SeoKeyword", data.SeoKeyword);
            AuditSend.Add("Status", 1);
            // Runs before any validation, so it is called even when the request later returns a
            // warning or an error message.
            AddSysLog(data.Id.ToString(), "StoreMachineApply", "AuditSend");
            #endregion

            #region 2.解析WPS
            
            var snInfo = new Dictionary<string, object>();
            List<Dictionary<string, object>> sninfolist = new List<Dictionary<string, object>>();
            List<SendInfo> sendlist = new List<SendInfo>();
            // The stored application, not the posted data, supplies SendSn, UserId and UseAmount
            // for the rest of the method.
            var Apply = db.StoreMachineApply.Where(m => m.Id == data.Id).FirstOrDefault() ?? new StoreMachineApply();
            LitJson.JsonData SendSn = LitJson.JsonMapper.ToObject(Apply.SendSn);
            Decimal SendAmount = default(Decimal), SendFreeze = default(Decimal);
            // Prices each SendSn entry per machine: 200 for brands 1, 2, 4, 6, 7 and 8, and 300
            // for brands 3, 5 and 9. Other brands add nothing. For example, 3 of brand 2 plus 1 of
            // brand 5 gives 3*200 + 1*300 = 900.
            for (int I = 0; I < SendSn.Count; I++)
            {
                var SendNum = Convert.ToInt32(SendSn[I]["ApplyNum"].ToString());
                var BrandId = Convert.ToInt32(SendSn[I]["BrandId"].ToString());
                if (BrandId == 1 || BrandId == 2 || BrandId == 4 || BrandId == 6 || BrandId == 7 || BrandId == 8)
                {
                    SendAmount += SendNum * 200;
                }
                if (BrandId == 3 || BrandId == 5 || BrandId == 9)
                {
                    SendAmount += SendNum * 300;
                }
            }
            // With UseAmount 1000 and SendAmount 900, SendFreeze is 100. That value is queued at
            // the end as the amount to hand back.
            SendFreeze = Apply.UseAmount - SendAmount;//应退回额度
            StoreHouse ToStore = new StoreHouse();
            var FromStore = new StoreHouse();
            int BrandId_ = 0;
            int FromStoreId_ = 0;
            string strConfirm = "";
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            // Column A holds the serial number, B the brand Id, C a remark stored as BizBatchNo,
            // and D text stored as FromRemark. Row 0 is skipped as the header.
            LitJson.JsonData json = LitJson.JsonMapper.ToObject(ExcelData);
            List<string> SnNoBox = new List<string>();
            for (int i = 1; i < json.Count; i++)
            {
                LitJson.JsonData row = json[i];
                var columns = row.ToJson();
                // Tests for a column by searching the row's JSON text for the quoted key. A
                // missing column yields an empty string, and an empty B makes Convert.ToInt32
                // throw.
                string SnNo = columns.Contains("\"A\"") ? row["A"].ToString() : "";
                string BizBatchNo = columns.Contains("\"B\"") ? row["B"].ToString() : "";
                BrandId_ = Convert.ToInt32(BizBatchNo);
                // Each brand from 1 to 9 maps to a fixed source store Id. A brand outside that
                // range keeps the Id set by the previous row, or 0 on the first row.
                if (BrandId_ == 1) FromStoreId_ = 7;
                
                if (BrandId_ == 2) FromStoreId_ = 721;
                if (BrandId_ == 3) FromStoreId_ = 697;
                if (BrandId_ == 4) FromStoreId_ = 774;
                if (BrandId_ == 5) FromStoreId_ = 775;
                if (BrandId_ == 6) FromStoreId_ = 871;
                if (BrandId_ == 7) FromStoreId_ = 1047;
                if (BrandId_ == 8) FromStoreId_ = 4831;
                if (BrandId_ == 9) FromStoreId_ = 4832;
                // This first pass writes nothing. It collects every repeated serial number so that
                // all duplicates are reported together before any stock moves.
                if (SnNoBox.Contains(SnNo))
                {
                    strConfirm = strConfirm + "以下操作失败" + SnNo + ",该机具重复发货\n";
                }
                SnNoBox.Add(SnNo);
            }
            if (!string.IsNullOrEmpty(strConfirm))
            {
                // The "Warning|" prefix separates this message from the plain "success" and error
                // strings.
                return "Warning|" + strConfirm;
            }
            // The saves below give each record its Id; nothing of them stays unless the whole shipment is committed.
            using var tran = db.Database.BeginTransaction();
            var Operate = new Dictionary<string, int>();
            var OperateFreeze = new Dictionary<string, int>();
            // The second pass re-reads the same rows, now inside the transaction, and performs the
            // moves.
            for (int i = 1; i < json.Count; i++)
            {
                LitJson.JsonData row = json[i];
                var columns = row.ToJson();
                string SnNo = columns.Contains("\"A\"") ? row["A"].ToString() : "";
                string BizBatchNo = columns.Contains("\"B\"") ? row["B"].ToString() : "";
                string Remark = columns.Contains("\"C\"") ? row["C"].ToString() : "";
                string BrandInfo = columns.Contains("\"D\"") ? row["D"].ToString() : "";
                BrandId_ = Convert.ToInt32(BizBatchNo);
                if (BrandId_ == 1) FromStoreId_ = 7;

                if (BrandId_ == 2) FromStoreId_ = 721;
                if (BrandId_ == 3) FromStoreId_ = 697;
                if (BrandId_ == 4) FromStoreId_ = 774;
                if (BrandId_ == 5) FromStoreId_ = 775;
                if (BrandId_ == 6) FromStoreId_ = 871;
                if (BrandId_ == 7) FromStoreId_ = 1047;
                if (BrandId_ == 8) FromStoreId_ = 4831;
                if (BrandId_ == 9) FromStoreId_ = 4832;
                
                // The destination is the applicant's store for this brand; StoreHouse.BrandId is a
                // string, hence the ToString. If the applicant has no such store, ToStore is null
                // and the next line throws.
                ToStore = db.StoreHouse.Where(m => m.UserId == Apply.UserId && m.BrandId == BrandId_.ToString()).FirstOrDefault();
                // Groups rows by source store, destination store and brand so each group gets one
                // pair of balance records. For example, three brand-1 rows for the same applicant
                // give one SendInfo with Num 3.
                var send = sendlist.FirstOrDefault(m => m.FromStoreId == FromStoreId_ && m.ToStoreId == ToStore.Id && m.BrandId == BrandId_);
                if (send == null)
                {
                    var SendInfo = new SendInfo
                    {
                        FromStoreId = FromStoreId_,
                        ToStoreId = ToStore.Id,
                        BrandId = BrandId_,
                        Num = 1
                    };
                    sendlist.Add(SendInfo);
                }
                else
                {
                    send.Num += 1;
                }
                // Each row overwrites this value, so after the loop it holds the last row's serial
                // number followed by a comma.
                Apply.SeoDescription = function.CheckString(SnNo) + ",";
                FromStore = db.StoreHouse.Where(m => m.Id == FromStoreId_).FirstOrDefault();
                //收货机具存储仓信息
                ToStore = db.StoreHouse.Where(m => m.UserId == Apply.UserId && m.BrandId == BrandId_.ToString()).FirstOrDefault();

                MachineForSnNo machinefor = db.MachineForSnNo.Where(m => m.SnNo == SnNo).FirstOrDefault() ?? new MachineForSnNo();
                // A machine can be moved only if its serial number resolves to a PosMachinesTwo
                // row whose BuyUserId and UserId are both 0.
                PosMachinesTwo PmReal = db.PosMachinesTwo.Where(m => m.Id == machinefor.SnId && m.BuyUserId == 0 && m.UserId == 0).FirstOrDefault() ?? new PosMachinesTwo();
                if (PmReal.Id > 0)
                {
                    // Sort carries the application Id, which ties this stock change to the
                    // application. StoreId is the brand's source store.
                    var initcs = db.StoreStockChange.Add(new StoreStockChange()
                    {
                        CreateDate = DateTime.Now,
                        Sort = data.Id,
                        StoreId = FromStoreId_,
                        BrandId = BrandId_,
                        ProductName = RelationClass.GetKqProductBrandInfo(BrandId_),
                        BizBatchNo = Remark,
                        TransType = 1,
                        SnNo = SnNo,
                        StockOpDirect = 1,
                        SnStatus = 1,
                        DeviceVendor = PmReal.DeviceName,
                        DeviceModel = PmReal.DeviceKind,
                        DeviceType = PmReal.DeviceType,
                        FromUserId = FromStore.UserId,
                        FromDate = DateTime.Now,
                        FromRemark = BrandInfo,
                        ToUserId = ToStore.UserId,
                        ToStoreId = ToStore.Id,
                        SourceStoreId = PmReal.SourceStoreId,
                        BrandType = PmReal.DeviceType
                    });
                    // Saved now so that the record number below is built from its Id.
                    db.SaveChanges();
                    // The record number is "CS" plus the new Id left-padded with zeros to 18
                    // digits. For example, Id 123 gives "CS" followed by 15 zeros and then 123.
                    string changeRecordNo = "CS";
                    int changeId = initcs.Entity.Id;
                    string NewchangeId = changeId.ToString();
                    for (int s = 0; s < (18 - changeId.ToString().Length); s++)
                    {
                        NewchangeId = "0" + NewchangeId;
                    }
                    changeRecordNo += NewchangeId;
                    initcs.Entity.ChangeNo = changeRecordNo;

                    //更新机具的仓库信息
                    PmReal.StoreId = ToStore.Id;

                    // The history record reuses the same ChangeRecordNo, so it can be matched with
                    // the stock change above.
                    db.StoreChangeHistory.Add(new StoreChangeHistory()
                    {
                        CreateDate = DateTime.Now,
                        UserId = FromStore.UserId,
                        BrandId = BrandId_,
                        ChangeRecordNo = changeRecordNo,
                        BizBatchNo = Remark,
                        TransType = 1,
                        SnNo = SnNo,
                        SnType = PmReal.PosSnType,
                        StockOpDirect = 1,
                        DeviceVendor = PmReal.DeviceName,
                        DeviceModel = PmReal.DeviceKind,
                        DeviceType = PmReal.DeviceType,
                        FromUserId = FromStore.UserId,
                        FromDate = DateTime.Now,
                        FromRemark = BrandInfo,
                        SourceStoreId = PmReal.SourceStoreId,
                        StoreId = FromStore.Id,
                        ToUserId = ToStore.UserId
                    }
                    );

                    PmReal.StoreId = ToStore.Id;
                    PmReal.UpdateDate = DateTime.Now;
                }
                else
                {
                    // Stops at the first unavailable machine without processing the remaining
                    // rows, and the transaction is never committed.
                    return "总仓无该机具";
                }
            }
            #endregion
            #region 3.结存记录
            // Writes one outgoing and one incoming balance record per group. Each records before
            // and after snapshots of the store counters read at that moment.
            foreach (var item in sendlist)
            {
                //第一个扣减操作
                StoreHouse MoveStroe = db.StoreHouse.Where(m => m.Id == item.FromStoreId).FirstOrDefault() ?? new StoreHouse();
                // For example, with LaveNum 50, OutNum 10 and Num 3, the record shows LaveNum 50
                // to 47 and OutNum 10 to 13; the counters themselves are updated just below.
                StoreBalance s1 = db.StoreBalance.Add(new StoreBalance()
                {
                    CreateDate = DateTime.Now,
                    StoreId = MoveStroe.Id,
                    TransType = 1,
                    BrandId = item.BrandId,
                    OpStoreNum = item.Num,
                    OpSymbol = "-",
                    BeforeTotalNum = MoveStroe.TotalNum,
                    AfterTotalNum = MoveStroe.TotalNum - item.Num,
                    BeforeLaveNum = MoveStroe.LaveNum,
                    AfterLaveNum = MoveStroe.LaveNum - item.Num,
                    BeforeOutNum = MoveStroe.OutNum,
                    AfterOutNum = MoveStroe.OutNum + item.Num,
                }
                ).Entity;
                db.SaveChanges();
                // Uses the same "CS" plus 18-digit zero-padded Id scheme as the stock change
                // number, applied to this balance record's own Id.
                string xx = "CS";
                int id = s1.Id;
                string New_id = id.ToString();
                for (int i = 0; i < (18 - id.ToString().Length); i++)
                {
                    New_id = "0" + New_id;
                }
                xx += New_id;
                s1.TransRecordNo = xx;
                MoveStroe.LaveNum -= item.Num;
                MoveStroe.OutNum += item.Num;
                // At the destination, TotalNum and LaveNum both rise by Num and OutNum stays
                // unchanged.
                var ToStoore = db.StoreHouse.Where(m => m.Id == item.ToStoreId).FirstOrDefault() ?? new StoreHouse();
                StoreBalance s2 = db.StoreBalance.Add(new StoreBalance()
                {
                    CreateDate = DateTime.Now,
                    StoreId = ToStoore.Id,
                    TransType = 0,
                    BrandId = item.BrandId,
                    OpStoreNum = item.Num,
                    OpSymbol = "+",
                    BeforeTotalNum = ToStoore.TotalNum,
                    AfterTotalNum = ToStoore.TotalNum + item.Num,
                    BeforeLaveNum = ToStoore.LaveNum,
                    AfterLaveNum = ToStoore.LaveNum + item.Num,
                    BeforeOutNum = ToStoore.OutNum,
                    AfterOutNum = ToStoore.OutNum
                }
                ).Entity;
                db.SaveChanges();
                string ss = "CS";
                int sid = s2.Id;
                string sNew_id = sid.ToString();
                for (int i = 0; i < (18 - sid.ToString().Length); i++)
                {
                    sNew_id = "0" + sNew_id;
                }
                ss += sNew_id;
                s2.TransRecordNo = ss;
                ToStoore.TotalNum += item.Num;
                ToStoore.LaveNum += item.Num;
            }
            Apply.SeoTitle = SysUserName + "-" + SysRealName;
            // From here on UseAmount holds the priced amount of what was shipped; the difference
            // was captured earlier in SendFreeze.
            Apply.UseAmount = SendAmount;
            db.SaveChanges();
            tran.Commit();
            // The prepared status fields are written through AdminContentOther after the commit,
            // so they are not part of the transaction.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreMachineApply", AuditSend, data.Id);
            // Queues a JSON message of Kind 2 carrying the applicant's UserId, the SendFreeze
            // amount and OperateType 1 onto the StoreApplyQueue Redis list, so the amount is
            // handed off and not credited here.
            string queue = "{\"Kind\":\"2\",\"Data\":{\"UserId\":\"" + Apply.UserId.ToString() + "\",\"Amount\":\"" + SendFreeze.ToString() + "\",\"OperateType\":\"1\"}}";
            RedisDbconn.Instance.AddList("StoreApplyQueue", queue);
            return "success";
            #endregion
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value stays inside a quoted SQL literal;
        /// for example, a'b becomes a''b. A null value throws, and every caller checks for null or
        /// empty first.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Per-request tally used only by AuditSend: the count of machines moved for one source
        /// store, destination store and brand.
        /// </summary>
        private class SendInfo
        {
            public int FromStoreId { get; set; }
            public int ToStoreId { get; set; }
            public int BrandId { get; set; }
            public int Num { get; set; }
        }
    }
}

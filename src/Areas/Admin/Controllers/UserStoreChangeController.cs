/*
 * Serves the admin screens for records in the UserStoreChange table: a paged, filterable list with
 * status counts, an export feed, soft delete, open and close, sort, import, and add and edit of
 * SEO fields. IndexData and ExportExcel follow the same flow. They build an SQL condition fragment
 * from the request and fetch rows through AdminContentOther. They then rewrite each row, replacing
 * id columns with names looked up through db and numeric codes with display labels. Text filters
 * pass through EscapeSql and numeric selects through ToSqlInt before concatenation. Delete, Open,
 * Close, Add and Edit write through AdminContentOther, call AddSysLog and then db.SaveChanges,
 * while Import writes through db directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Library;
using System.Web;
using LitJson;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Attribute routing puts every action at Admin/UserStoreChange/{action}, so the GET and POST
    /// overloads of Add and Edit are told apart only by the HttpPost attribute.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserStoreChangeController : BaseController
    {
        /// <summary>
        /// The three dependencies go unchanged to BaseController, the source of _accessor, db,
        /// RightInfo and AddSysLog, which are used below but not declared in this class.
        /// </summary>
        public UserStoreChangeController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the current request's connection string on every controller construction, so
            // its count queries in IndexData run on whatever "SqlConnStr" holds at that moment.
            Library.OtherMySqlConn.connstr= ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Index loads no rows itself; it only hands the permission info and the right parameter to
        /// the view.
        /// </summary>
        public IActionResult Index(UserStoreChange data, string right)
{ViewBag.RightInfo = RightInfo;ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// Returns one page of rows plus an "other" object with four SnStatus/BindStatus counts
        /// computed under the same filter; page defaults to 1 and limit to 30, and any filter left
        /// null or empty adds no condition.
        /// </summary>
        public JsonResult IndexData(UserStoreChange data, string UserIdMakerCode, string UserIdRealName, string BindMerchantIdMerchantNo, string BindMerchantIdMerchantName, string BrandIdSelect, string TransTypeSelect, string StockOpDirectSelect, string SnStatusSelect, string BindStatusSelect, string ActiveStatusSelect, string BrandTypeSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            // mainfield maps column names to codes read by AdminContentOther.IndexData; here only
            // SnNo is given "1", while ExportExcel also passes CreateDate with "3".
            Dictionary<string, string> mainfield = new Dictionary<string, string>();



            mainfield.Add("SnNo", "1");
            // The fragment starts with " and " because it is appended after an existing condition,
            // both by IndexData and by the count queries below; Status>-1 hides rows that Delete
            // set to -1.
            string where = " and Status>-1";
            // Text filters become subqueries on lookup tables with the value quoted after
            // EscapeSql, so an input such as A'B is written as MakerCode='A''B'.
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(UserIdRealName) + "')";
            }
            // Select filters go through ToSqlInt, so "7" is inserted as 7 while non-numeric text
            // such as "x" becomes 0 and matches only rows whose column is 0.
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                where += " and BrandId=" + ToSqlInt(BrandIdSelect);
            }
            if (!string.IsNullOrEmpty(TransTypeSelect))
            {
                where += " and TransType=" + ToSqlInt(TransTypeSelect);
            }
            if (!string.IsNullOrEmpty(StockOpDirectSelect))
            {
                where += " and StockOpDirect=" + ToSqlInt(StockOpDirectSelect);
            }
            if (!string.IsNullOrEmpty(SnStatusSelect))
            {
                where += " and SnStatus=" + ToSqlInt(SnStatusSelect);
            }
            if (!string.IsNullOrEmpty(BindStatusSelect))
            {
                where += " and BindStatus=" + ToSqlInt(BindStatusSelect);
            }
            if (!string.IsNullOrEmpty(ActiveStatusSelect))
            {
                where += " and ActiveStatus=" + ToSqlInt(ActiveStatusSelect);
            }
            if (!string.IsNullOrEmpty(BindMerchantIdMerchantNo))
            {
                where += " and BindMerchantId in (select MerchantId from MerchantForCode where Code='" + EscapeSql(BindMerchantIdMerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(BindMerchantIdMerchantName))
            {
                where += " and BindMerchantId in (select MerchantId from MerchantForName where Name='" + EscapeSql(BindMerchantIdMerchantName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandTypeSelect))
            {
                where += " and BrandType=" + ToSqlInt(BrandTypeSelect);
            }

            // CreateDateData is expected as two day values joined by " - ", and the filter covers
            // both days whole.
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // Splitting "X - Y" gives ["X","Y"]; input without " - " gives one element, and
                // reading strings[1] then throws IndexOutOfRangeException.
                string[] strings = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string startTime = strings[0];
                // Appending 00:00:00 to the start and 23:59:59 to the end makes both days
                // inclusive, so "X - X" selects the whole of day X.
                string EndTime = strings[1];
                where += " and CreateDate>='" + EscapeSql(startTime) + " 00:00:00' and CreateDate<='" + EscapeSql(EndTime) + " 23:59:59'";
            }
            // Rows come back ordered by Id descending; only res["data"] is read here, and "other"
            // is added to the same dictionary before it is returned.
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserStoreChange", mainfield, "Id desc", "0", page, limit, where);
            // The as cast yields null if "data" is not a List of dictionaries, and the foreach
            // below would then throw.
            var data2 = res["data"] as List<Dictionary<string, object>>;
            // Each row triggers seven single-record lookups (four in Users, two in StoreHouse, one
            // in MerchantInfo) plus a brand lookup, so a 30-row page makes over 200 lookups.
            foreach (var e in data2)
            {
                // A missing Users record is replaced by an empty Users, so an unknown id yields
                // null maker code and name instead of an error; the raw UserId key is then removed
                // so only the resolved fields reach the JSON.
                int UserId = int.Parse(function.CheckInt(e["UserId"].ToString()));
                Users users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                e["UserIdMakerCode"] = users.MakerCode;
                e["UserIdRealName"] = users.RealName;
                e.Remove("UserId");

                // BrandId is parsed with int.Parse directly, without CheckInt, so a null or
                // non-numeric value here throws.
                e["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(e["BrandId"].ToString()));

                // TransType is read once before any assignment, so at most one branch matches;
                // codes not listed, for example 12, stay in the row as their number, and 0 becomes
                // an empty string.
                int TransType = int.Parse(e["TransType"].ToString());
                if (TransType == 10)
                    e["TransType"] = "领取";
                if (TransType == 11)
                    e["TransType"] = "划拨";
                if (TransType == 13)
                    e["TransType"] = "退货";
                if (TransType == 0)
                    e["TransType"] = "";

                // SnType 0 and 1 get labels for purchased and gifted devices; any other value
                // passes through as its number.
                int SnType = int.Parse(e["SnType"].ToString());
                if (SnType == 0)
                    e["SnType"] = "购买机具";
                if (SnType == 1)
                    e["SnType"] = "赠送机具";

                // StockOpDirect 0 is labelled as stock in and 1 as stock out.
                int StockOpDirect = int.Parse(e["StockOpDirect"].ToString());
                if (StockOpDirect == 0)
                    e["StockOpDirect"] = "入库";
                if (StockOpDirect == 1)
                    e["StockOpDirect"] = "出库";

                int ToUserId = int.Parse(function.CheckInt(e["ToUserId"].ToString()));
                Users ToUserIdUser = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Users();
                e["ToUserIdMakerCode"] = ToUserIdUser.MakerCode;
                e["ToUserIdRealName"] = ToUserIdUser.RealName;
                e.Remove("ToUserId");

                // Store ids resolve like user ids, filling number and name from StoreHouse, with
                // an empty StoreHouse when none matches, before the id key is dropped.
                int ToStoreId = int.Parse(function.CheckInt(e["ToStoreId"].ToString()));
                StoreHouse ToStoreIdStoreHouse = db.StoreHouse.Where(m => m.Id == ToStoreId).FirstOrDefault() ?? new StoreHouse();
                e["ToStoreIdStoreNo"] = ToStoreIdStoreHouse.StoreNo;
                e["ToStoreIdStoreName"] = ToStoreIdStoreHouse.StoreName;
                e.Remove("ToStoreId");

                int SourceStoreId = int.Parse(function.CheckInt(e["SourceStoreId"].ToString()));
                StoreHouse SourceStoreIdStoreHouse = db.StoreHouse.Where(m => m.Id == SourceStoreId).FirstOrDefault() ?? new StoreHouse();
                e["SourceStoreIdStoreNo"] = SourceStoreIdStoreHouse.StoreNo;
                e["SourceStoreIdStoreName"] = SourceStoreIdStoreHouse.StoreName;
                e.Remove("SourceStoreId");

                // SnStatus 0 and 1 get labels for not yet allocated and allocated.
                int SnStatus = int.Parse(e["SnStatus"].ToString());
                if (SnStatus == 0)
                    e["SnStatus"] = "未拨出";
                if (SnStatus == 1)
                    e["SnStatus"] = "已拨出";

                // BindStatus 0 and 1 get labels for unbound and bound.
                int BindStatus = int.Parse(e["BindStatus"].ToString());
                if (BindStatus == 0)
                    e["BindStatus"] = "未绑定";
                if (BindStatus == 1)
                    e["BindStatus"] = "已绑定";

                // Only the merchant name is resolved; the merchant number key is always set to an
                // empty string.
                int BindMerchantId = int.Parse(function.CheckInt(e["BindMerchantId"].ToString()));
                MerchantInfo BindMerchantIdMerchantInfo = db.MerchantInfo.Where(m => m.Id == BindMerchantId).FirstOrDefault() ?? new MerchantInfo();
                e["BindMerchantIdMerchantNo"] = "";
                e["BindMerchantIdMerchantName"] = BindMerchantIdMerchantInfo.Name;
                e.Remove("BindMerchantId");

                // ActiveStatus 0 and 1 get labels for not activated and activated.
                int ActiveStatus = int.Parse(e["ActiveStatus"].ToString());
                if (ActiveStatus == 0)
                    e["ActiveStatus"] = "未激活";
                if (ActiveStatus == 1)
                    e["ActiveStatus"] = "已激活";

                // ActRewardUserId and FromUserId below resolve to maker code and real name exactly
                // as UserId does above.
                int ActRewardUserId = int.Parse(function.CheckInt(e["ActRewardUserId"].ToString()));
                Users ActRewardUserIdUser = db.Users.Where(m => m.Id == ActRewardUserId).FirstOrDefault() ?? new Users();
                e["ActRewardUserIdMakerCode"] = ActRewardUserIdUser.MakerCode;
                e["ActRewardUserIdRealName"] = ActRewardUserIdUser.RealName;
                e.Remove("ActRewardUserId");

                int FromUserId = int.Parse(function.CheckInt(e["FromUserId"].ToString()));
                Users FromUserIdUser = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Users();
                e["FromUserIdMakerCode"] = FromUserIdUser.MakerCode;
                e["FromUserIdRealName"] = FromUserIdUser.RealName;
                e.Remove("FromUserId");
            }

            Dictionary<string, object> OtherInfo = new Dictionary<string, object>();

            // Each counter stays 0 when its query returns no rows.
            int NotPutNotBindCount = 0;
            int NotPutBindCount = 0;
            int PutNotBindCount = 0;
            int PutBindCount = 0;

            // Each count appends the same where, so it obeys every filter, including the date
            // range, but ignores page and limit; if the request already filters SnStatus=0, the
            // two SnStatus=1 queries require both values at once and return 0.
            System.Data.DataTable dt = OtherMySqlConn.dtable("select count(0) from UserStoreChange where SnStatus=0 and BindStatus=0" + where);
            if (dt.Rows.Count > 0)
            {
                // The scalar passes through function.CheckNum before int.Parse turns it into the
                // count.
                NotPutNotBindCount = int.Parse(function.CheckNum(dt.Rows[0][0].ToString()));
            }
            dt = OtherMySqlConn.dtable("select count(0) from UserStoreChange where SnStatus=0 and BindStatus=1" + where);
            if (dt.Rows.Count > 0)
            {
                NotPutBindCount = int.Parse(function.CheckNum(dt.Rows[0][0].ToString()));
            }
            dt = OtherMySqlConn.dtable("select count(0) from UserStoreChange where SnStatus=1 and BindStatus=0" + where);
            if (dt.Rows.Count > 0)
            {
                PutNotBindCount = int.Parse(function.CheckNum(dt.Rows[0][0].ToString()));
            }
            dt = OtherMySqlConn.dtable("select count(0) from UserStoreChange where SnStatus=1 and BindStatus=1" + where);
            if (dt.Rows.Count > 0)
            {
                PutBindCount = int.Parse(function.CheckNum(dt.Rows[0][0].ToString()));
            }

            OtherInfo.Add("NotPutNotBindCount", NotPutNotBindCount);
            OtherInfo.Add("NotPutBindCount", NotPutBindCount);
            OtherInfo.Add("PutNotBindCount", PutNotBindCount);
            OtherInfo.Add("PutBindCount", PutBindCount);

            // The counts travel under "other" in the same response as the page rows.
            res.Add("other", OtherInfo);
            return Json(res);
        }

        /// <summary>
        /// The GET form only receives the permission info and the right parameter.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// Only the three SEO fields of the posted model go into the insert dictionary; other
        /// properties of data are not written by this action.
        /// </summary>
        [HttpPost]
        public string Add(UserStoreChange data)
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();

            obj.Add("SeoTitle", data.SeoTitle);
            obj.Add("SeoKeyword", data.SeoKeyword);
            obj.Add("SeoDescription", data.SeoDescription);


            int lastid = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserStoreChange", obj);

            // The log entry uses data.Id from the posted model, not the lastid returned by Add.
            AddSysLog(data.Id.ToString(), "UserStoreChange", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id defaults to 0, and a missing record gives an empty UserStoreChange, so ViewBag.data
        /// is never null.
        /// </summary>
        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;ViewBag.right = right;

            UserStoreChange model = db.UserStoreChange.Where(m => m.Id == Id).FirstOrDefault() ?? new UserStoreChange();
            ViewBag.data = model;
            return View();
        }

        /// <summary>
        /// Updates only the three SEO fields of the record whose id is data.Id.
        /// </summary>
        [HttpPost]
        public string Edit(UserStoreChange data)
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();

            obj.Add("SeoTitle", data.SeoTitle);
            obj.Add("SeoKeyword", data.SeoKeyword);
            obj.Add("SeoDescription", data.SeoDescription);

            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserStoreChange", obj, data.Id);

            AddSysLog(data.Id.ToString(), "UserStoreChange", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 删除项目
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,5"; an empty part, as in "3,,5" or a
            // trailing comma, makes int.Parse throw FormatException after the log call and after
            // Edit has run for the earlier ids.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "UserStoreChange", "del");
            foreach (string one in ids)
            {
                int OneId = int.Parse(one);
                Dictionary<string, object> obj = new Dictionary<string, object>();
                // Status -1 hides the row from IndexData and ExportExcel, which both filter
                // Status>-1, while the row stays in the table.
                obj.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserStoreChange", obj, OneId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 开启状态
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            // Same comma-separated id handling and int.Parse rules as Delete.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "UserStoreChange", "open");
            foreach (string one in ids)
            {
                int OneId = int.Parse(one);
                Dictionary<string, object> obj = new Dictionary<string, object>();
                // Opened rows get Status 1 and closed rows Status 0; both stay listed because only
                // -1 is filtered out.
                obj.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserStoreChange", obj, OneId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭状态
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Same comma-separated id handling and int.Parse rules as Delete.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "UserStoreChange", "close");
            foreach (string one in ids)
            {
                int OneId = int.Parse(one);
                Dictionary<string, object> obj = new Dictionary<string, object>();
                obj.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserStoreChange", obj, OneId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Passes the new Sort value and record Id to AdminContentOther.Sort; unlike Delete,
            // Open, Close, Add and Edit, this action does not call db.SaveChanges.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserStoreChange", Sort, Id);
            AddSysLog(Id.ToString(), "UserStoreChange", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded and is decoded before LitJson parses it.
            ExcelData = HttpUtility.UrlDecode(ExcelData);

            JsonData jsonData = JsonMapper.ToObject(ExcelData);

            // The loop starts at index 1, so element 0 is skipped and an array of N elements adds
            // N-1 records.
            for (int i = 1; i < jsonData.Count; i++)
            {
                JsonData dataObj = jsonData[i];
                // Each added record gets only CreateDate and UpdateDate here, and SaveChanges runs
                // once per iteration, so a failure partway keeps the records already saved.
                db.UserStoreChange.Add(new UserStoreChange()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            // One log entry with id "0" covers the whole import.
            AddSysLog("0", "UserStoreChange", "Import");

            return "success";
        }

        /// <summary>
        /// 导出到Excel
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(UserStoreChange data, string UserIdMakerCode, string UserIdRealName, string BindMerchantIdMerchantNo, string BindMerchantIdMerchantName, string BrandIdSelect, string TransTypeSelect, string StockOpDirectSelect, string SnStatusSelect, string BindStatusSelect, string ActiveStatusSelect, string BrandTypeSelect)
        {
            // Uses the IndexData filters except the date range and returns up to 20000 rows
            // together with a map of column headers.
            Dictionary<string, string> mainfield = new Dictionary<string, string>();


            mainfield.Add("CreateDate", "3");
            mainfield.Add("SnNo", "1");
            string where = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                where += " and BrandId=" + ToSqlInt(BrandIdSelect);
            }
            if (!string.IsNullOrEmpty(TransTypeSelect))
            {
                where += " and TransType=" + ToSqlInt(TransTypeSelect);
            }
            if (!string.IsNullOrEmpty(StockOpDirectSelect))
            {
                where += " and StockOpDirect=" + ToSqlInt(StockOpDirectSelect);
            }
            if (!string.IsNullOrEmpty(SnStatusSelect))
            {
                where += " and SnStatus=" + ToSqlInt(SnStatusSelect);
            }
            if (!string.IsNullOrEmpty(BindStatusSelect))
            {
                where += " and BindStatus=" + ToSqlInt(BindStatusSelect);
            }
            if (!string.IsNullOrEmpty(ActiveStatusSelect))
            {
                where += " and ActiveStatus=" + ToSqlInt(ActiveStatusSelect);
            }
            if (!string.IsNullOrEmpty(BindMerchantIdMerchantNo))
            {
                where += " and BindMerchantId in (select MerchantId from MerchantForCode where Code='" + EscapeSql(BindMerchantIdMerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(BindMerchantIdMerchantName))
            {
                where += " and BindMerchantId in (select MerchantId from MerchantForName where Name='" + EscapeSql(BindMerchantIdMerchantName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandTypeSelect))
            {
                where += " and BrandType=" + ToSqlInt(BrandTypeSelect);
            }

            // Page 1 with limit 20000 caps the export at 20000 rows; the column list includes
            // CreateDate so the change-time column has data.
            var res = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserStoreChange", mainfield, "Id desc", "0", 1, 20000, where, "UserId,BrandId,TransType,SnNo,SnType,StockOpDirect,ToUserId,ToStoreId,SourceStoreId,SnStatus,BindStatus,BindMerchantId,ActiveStatus,ActRewardUserId,FromUserId,CreateDate", false);
            var data2 = res["data"] as List<Dictionary<string, object>>;
            // Applies the same per-row rewriting as IndexData, so a change to one loop must be
            // mirrored in the other to keep list and export consistent.
            foreach (var e in data2)
            {
                int UserId = int.Parse(function.CheckInt(e["UserId"].ToString()));
                Users users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                e["UserIdMakerCode"] = users.MakerCode;
                e["UserIdRealName"] = users.RealName;
                e.Remove("UserId");

                e["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(e["BrandId"].ToString()));

                int TransType = int.Parse(e["TransType"].ToString());
                if (TransType == 10)
                    e["TransType"] = "领取";
                if (TransType == 11)
                    e["TransType"] = "划拨";
                if (TransType == 13)
                    e["TransType"] = "退货";
                if (TransType == 0)
                    e["TransType"] = "";

                int SnType = int.Parse(e["SnType"].ToString());
                if (SnType == 0)
                    e["SnType"] = "购买机具";
                if (SnType == 1)
                    e["SnType"] = "赠送机具";

                int StockOpDirect = int.Parse(e["StockOpDirect"].ToString());
                if (StockOpDirect == 0)
                    e["StockOpDirect"] = "入库";
                if (StockOpDirect == 1)
                    e["StockOpDirect"] = "出库";

                int ToUserId = int.Parse(function.CheckInt(e["ToUserId"].ToString()));
                Users ToUserIdUser = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Users();
                e["ToUserIdMakerCode"] = ToUserIdUser.MakerCode;
                e["ToUserIdRealName"] = ToUserIdUser.RealName;
                e.Remove("ToUserId");

                int ToStoreId = int.Parse(function.CheckInt(e["ToStoreId"].ToString()));
                StoreHouse ToStoreIdStoreHouse = db.StoreHouse.Where(m => m.Id == ToStoreId).FirstOrDefault() ?? new StoreHouse();
                e["ToStoreIdStoreNo"] = ToStoreIdStoreHouse.StoreNo;
                e["ToStoreIdStoreName"] = ToStoreIdStoreHouse.StoreName;
                e.Remove("ToStoreId");

                int SourceStoreId = int.Parse(function.CheckInt(e["SourceStoreId"].ToString()));
                StoreHouse SourceStoreIdStoreHouse = db.StoreHouse.Where(m => m.Id == SourceStoreId).FirstOrDefault() ?? new StoreHouse();
                e["SourceStoreIdStoreNo"] = SourceStoreIdStoreHouse.StoreNo;
                e["SourceStoreIdStoreName"] = SourceStoreIdStoreHouse.StoreName;
                e.Remove("SourceStoreId");

                int SnStatus = int.Parse(e["SnStatus"].ToString());
                if (SnStatus == 0)
                    e["SnStatus"] = "未拨出";
                if (SnStatus == 1)
                    e["SnStatus"] = "已拨出";

                int BindStatus = int.Parse(e["BindStatus"].ToString());
                if (BindStatus == 0)
                    e["BindStatus"] = "未绑定";
                if (BindStatus == 1)
                    e["BindStatus"] = "已绑定";

                int BindMerchantId = int.Parse(function.CheckInt(e["BindMerchantId"].ToString()));
                MerchantInfo BindMerchantIdMerchantInfo = db.MerchantInfo.Where(m => m.Id == BindMerchantId).FirstOrDefault() ?? new MerchantInfo();
                e["BindMerchantIdMerchantNo"] = "";
                e["BindMerchantIdMerchantName"] = BindMerchantIdMerchantInfo.Name;
                e.Remove("BindMerchantId");

                int ActiveStatus = int.Parse(e["ActiveStatus"].ToString());
                if (ActiveStatus == 0)
                    e["ActiveStatus"] = "未激活";
                if (ActiveStatus == 1)
                    e["ActiveStatus"] = "已激活";

                int ActRewardUserId = int.Parse(function.CheckInt(e["ActRewardUserId"].ToString()));
                Users ActRewardUserIdUser = db.Users.Where(m => m.Id == ActRewardUserId).FirstOrDefault() ?? new Users();
                e["ActRewardUserIdMakerCode"] = ActRewardUserIdUser.MakerCode;
                e["ActRewardUserIdRealName"] = ActRewardUserIdUser.RealName;
                e.Remove("ActRewardUserId");

                int FromUserId = int.Parse(function.CheckInt(e["FromUserId"].ToString()));
                Users FromUserIdUser = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Users();
                e["FromUserIdMakerCode"] = FromUserIdUser.MakerCode;
                e["FromUserIdRealName"] = FromUserIdUser.RealName;
                e.Remove("FromUserId");
            }

            // Status "1" goes with a file name built from the current local time, the rewritten
            // rows under Obj and the header map under Fields.
            var res2 = new Dictionary<string, object>();
            res2.Add("Status", "1");
            res2.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            res2.Add("Obj", data2);
            // Every key here must match a key produced by the loop above; BindMerchantIdMerchantNo
            // maps to a column that is always empty because the loop sets it to "".
            var fields = new Dictionary<string, object>();
            fields.Add("UserIdMakerCode", "创客编号");
            fields.Add("UserIdRealName", "创客真实姓名");
            fields.Add("BrandId", "产品类型");
            fields.Add("TransType", "交易类型");
            fields.Add("SnNo", "SN编号");
            fields.Add("SnType", "SN机具类型");
            fields.Add("StockOpDirect", "库存操作方向");
            fields.Add("ToUserIdMakerCode", "收货创客编号");
            fields.Add("ToUserIdRealName", "收货创客真实姓名");
            fields.Add("ToStoreIdStoreNo", "创客退货收货仓库编号");
            fields.Add("ToStoreIdStoreName", "创客退货收货仓库名称");
            fields.Add("SourceStoreIdStoreNo", "源仓库编号");
            fields.Add("SourceStoreIdStoreName", "源仓库名称");
            fields.Add("SnStatus", "SN状态");
            fields.Add("BindStatus", "绑定状态");
            fields.Add("BindMerchantIdMerchantNo", "绑定商户编号");
            fields.Add("BindMerchantIdMerchantName", "绑定商户姓名");
            fields.Add("ActiveStatus", "激活状态");
            fields.Add("ActRewardUserIdMakerCode", "激活奖励创客编号");
            fields.Add("ActRewardUserIdRealName", "激活奖励创客真实姓名");
            fields.Add("FromUserIdMakerCode", "出货创客编号");
            fields.Add("FromUserIdRealName", "出货创客真实姓名");
            fields.Add("CreateDate", "变动时间");
            res2.Add("Fields", fields);

            AddSysLog("0", "UserStoreChange", "ExportExcel");
            return Json(res2);
        }

        /// <summary>
        /// Doubles backslashes and single quotes for use inside a single-quoted literal, so a\'b
        /// becomes a\\''b; null is returned as null, which string concatenation then treats as
        /// empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Returns the parsed number re-rendered as text, so " 12 " gives "12", while "1.5", empty
        /// text or a value beyond int range such as "99999999999" gives "0".
        /// </summary>
        private static string ToSqlInt(string value)
        {
            int number;
            return int.TryParse(value, out number) ? number.ToString() : "0";
        }
    }
}

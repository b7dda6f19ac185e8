/*
 * Runs the admin pages for the PosMachinesTwo table: list, add, edit, reset, soft delete,
 * open/close, sort, import and Excel export. IndexData and ExportExcel each build a SQL where
 * fragment from the request filters and fetch rows through AdminContentOther.IndexData. They then
 * rewrite each row dictionary in place, turning codes into labels and foreign ids into names
 * looked up through db. The write actions pass a field map to AdminContentOther.Add, Edit or Sort
 * and record the action with AddSysLog, and all but Sort call db.SaveChanges. Edit and Home also
 * clear the record's Redis entry.
 */
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Library;
using MySystem.Models;
using Newtonsoft.Json;
using NPOI.HSSF.Record;
using NPOI.HSSF.Util;
using NPOI.OpenXmlFormats.Dml;
using NPOI.OpenXmlFormats.Dml.WordProcessing;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory.Database;
using static NPOI.HSSF.Util.HSSFColor;


namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Every public action is reached as Admin/PosMachinesTwo/{action}.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PosMachinesTwoController : BaseController
    {
        public PosMachinesTwoController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // Sets the connection string on every controller construction, for the current request
            // only; other requests that use OtherMySqlConn keep their own.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
         
        #region Index
        /// <summary>
        /// Only passes RightInfo and the right string to the view; no rows are loaded here, the
        /// list data comes from IndexData.
        /// </summary>
        public IActionResult Index(PosMachinesTwo data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Paging defaults to page 1 with 30 rows, ordered by Id descending; the JSON holds the
        /// converted rows from IndexData plus an "other" block of totals.
        /// </summary>
        public JsonResult IndexData(PosMachinesTwo data,
            string BindingStateSelect, string ActivationStateSelect, string UserIdMakerCode, string UserIdRealName,
            string StoreIdCode, string StoreIdName, string BrandId, string ActivationDateData, string BindingDateData, int page = 1, int limit = 30)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            #region 查询显示字段
            fields.Add("PosSn", "1");
            fields.Add("BrandId", "0");
            #endregion

            // Starting with Status>-1 hides rows soft-deleted by Delete (Status -1). Every clause
            // starts with " and" because the fragment is appended after a base condition, both
            // inside IndexData and in the count query below.
            string where = " and Status>-1";
            #region 查询条件
            // Numeric filters pass through function.CheckInt and int.Parse and are appended
            // unquoted; int.Parse throws FormatException if the checked text is not an integer.
            if (!string.IsNullOrEmpty(BindingStateSelect))
            {
                where += " and BindingState=" + int.Parse(function.CheckInt(BindingStateSelect));
            }
            if (!string.IsNullOrEmpty(ActivationStateSelect))
            {
                where += " and ActivationState=" + int.Parse(function.CheckInt(ActivationStateSelect));
            }
            // Text filters go through SqlEscape, are wrapped in single quotes and matched by exact
            // equality inside a subselect on the lookup table, so partial names do not match.
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdCode))
            {
                where += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreIdCode) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdName))
            {
                where += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreIdName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandId))
            {
                where += " and BrandId =" + int.Parse(function.CheckInt(BrandId));
            }
            if (!string.IsNullOrEmpty(ActivationDateData))
            {
                // The range must be two dates joined by " - ": "A - B" splits into ["A","B"] and
                // gives ActivationTime>='A 00:00:00' and <='B 23:59:59', so both end days are
                // included. Without the separator arrTime has one element and arrTime[1] throws
                // IndexOutOfRangeException.
                string[] arrTime = ActivationDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string date1 = SqlEscape(arrTime[0]);
                string date2 = SqlEscape(arrTime[1]);
                where += " and ActivationTime>='" + date1 + " 00:00:00' and ActivationTime<='" + date2 + " 23:59:59'";
            }
            // Same split and whole-day bounds as the activation range, applied to BindingTime.
            if (!string.IsNullOrEmpty(BindingDateData))
            {
                string[] arrTime = BindingDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string date1 = SqlEscape(arrTime[0]);
                string date2 = SqlEscape(arrTime[1]);
                where += " and BindingTime>='" + date1 + " 00:00:00' and BindingTime<='" + date2 + " 23:59:59'";
            }
            #endregion

            // "*" selects all columns, so each row dictionary holds every column that the loop
            // below reads and replaces.
            Dictionary<string, object> content = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(
                "PosMachinesTwo", fields, "Id desc", "0", page, limit, where, "*", true);

            // The `as` cast gives null if "data" is not a list of dictionaries, and the foreach
            // below would then throw.
            List<Dictionary<string, object>> data_list = content["data"] as List<Dictionary<string, object>>;

            foreach (Dictionary<string, object> item in data_list)
            {
                #region 处理枚举显示
                #region 绑定状态
                // Only 0 and 1 are given labels; any other integer stays as the original value,
                // and non-numeric text makes int.Parse throw.
                int bindingState = int.Parse(item["BindingState"].ToString());
                if (bindingState == 0) item["BindingState"] = "未绑定";
                if (bindingState == 1) item["BindingState"] = "已绑定";
                #endregion

                #region 激活状态
                int ActivationState = int.Parse(item["ActivationState"].ToString());
                if (ActivationState == 0) item["ActivationState"] = "未激活";
                if (ActivationState == 1) item["ActivationState"] = "已激活";
                #endregion

                #region 获取创客信息
                // Each row triggers its own queries: user, store, merchant, plus the leader when
                // LeaderUserId is nonzero. With limit 30 that is up to 120 extra queries per page.
                int UserId =int.Parse(function.CheckInt(item["UserId"].ToString()));
                // A missing user falls back to a new Users object, so the two output fields get
                // that object's default values instead of raising a null reference.
                Users UserInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = UserInfo.MakerCode;
                item["UserIdRealName"] = UserInfo.RealName;
                
                // The raw id is dropped once its display fields are set, so the JSON row carries
                // the maker code and name but not UserId.
                item.Remove("UserId");
 
                #endregion
 

                #region 获取仓库信息
                int StoreId = int.Parse(function.CheckInt(item["StoreId"].ToString()));
                StoreHouse StoreHouseInfo = db.StoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new StoreHouse();
                item["StoreIdCode"] = StoreHouseInfo.StoreNo;
                item["StoreIdName"] = StoreHouseInfo.StoreName;

                item.Remove("StoreId");
                #endregion
                #region 获取产品线
                // Both BrandId and ActivityList are replaced by whatever the RelationClass helpers
                // return for the stored value; BrandId must parse as an integer here, since
                // CheckInt is not applied.
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                item["ActivityList"] = RelationClass.GetProfitObjectsActivesList(item["ActivityList"].ToString());

                #endregion



                #region 绑定商户
                // Same lookup-then-remove pattern as the user and store blocks, using
                // PosMerchantInfo and a blank fallback object.
                int BindMerchantId = int.Parse(function.CheckInt(item["BindMerchantId"].ToString()));
                PosMerchantInfo PosMerchantInfoInfo = db.PosMerchantInfo.Where(m => m.Id == BindMerchantId).FirstOrDefault() ?? new PosMerchantInfo();
                item["BindMerchantIdMerchantNo"] = PosMerchantInfoInfo.MerchantNo;
                item["BindMerchantIdMerchantName"] = PosMerchantInfoInfo.MerchantName;

                item.Remove("BindMerchantId");
                #endregion

                #region sn类型显示
                int PosSnType = int.Parse(item["PosSnType"].ToString());
                if (PosSnType == 0) item["PosSnType"] = "购买机具";
                if (PosSnType == 1) item["PosSnType"] = "赠送机具";
                #endregion

                #region 设备类型
                // Only the two known device codes are relabelled; any other code is left as
                // stored, and an empty string stays empty.
                string DeviceType = item["DeviceType"].ToString();
                if (DeviceType == "KysSignPos") item["DeviceType"] = "快益刷电签POS";
                if (DeviceType == "KssSignPos") item["DeviceType"] = "快闪刷电签POS";
                if (DeviceType == "") item["DeviceType"] = "";
                #endregion

                #region 领导层显示
                int LeaderUserId = int.Parse(function.CheckInt(item["LeaderUserId"].ToString()));

                // When LeaderUserId is 0 no "UserInfo" key is added, so rows differ in their keys;
                // a nonzero id with no matching user yields the fallback object's MakerCode and
                // RealName joined by "_".
                if (LeaderUserId != 0)
                {
                    Users LeaderUserIdInfo = db.Users.Where(m => m.Id == LeaderUserId).FirstOrDefault() ?? new Users();
                    item["UserInfo"] = LeaderUserIdInfo.MakerCode + "_" + LeaderUserIdInfo.RealName;
                }
                #endregion

                #region 是否优惠活动
                int IsFirst = int.Parse(item["IsFirst"].ToString());
                if (IsFirst == 0) item["IsFirst"] = "否";
                if (IsFirst == 1) item["IsFirst"] = "是";
                #endregion

                #endregion
            }

            Dictionary<string, object> other = new Dictionary<string, object>();

            int TotalCount = 0;
            string KysCount99 = "0.00";
            string KssCount99 = "0.00";
            string KssCoun198 = "0.00";
            string KssCount298 = "0.00";

            #region 查询合计
            // Reuses the same where fragment so the total matches the filtered list; "where 1=1"
            // lets the leading " and" attach, e.g. "select count(0) from PosMachinesTwo where 1=1
            // and Status>-1 and BrandId=3".
            DataTable otherdt = OtherMySqlConn.dtable("select count(0) from PosMachinesTwo where 1=1" + where);

            if (otherdt.Rows.Count > 0)
            {
                // If the query returns no row, TotalCount stays 0.
                TotalCount = int.Parse(function.CheckNum(otherdt.Rows[0][0].ToString()));
            }
            other.Add("TotalCount", TotalCount);
            // The four product counts are always sent as the integer 0; only TotalCount comes from
            // the database.
            other.Add("KysCount99", 0);
            other.Add("KssCount99", 0);
            other.Add("KssCoun198", 0);
            other.Add("KssCount298", 0);
            #endregion
            content.Add("other", other);

            JsonResult result = Json(content);
            return result;
        }
        #endregion 

        #region Add
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right; 
            return View();
        }
        /// <summary>
        /// Only the three Seo fields from the posted model go into the new record;
        /// AdminContentOther.Add returns the new id into newid.
        /// </summary>
        [HttpPost]
        public string Add(PosMachinesTwo data)
        {
            Dictionary<string, object> map = new Dictionary<string, object>
            {
                { "SeoTitle", data.SeoTitle },
                { "SeoKeyword", data.SeoKeyword },
                { "SeoDescription", data.SeoDescription }
            };
            int newid = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PosMachinesTwo",
                map, 0, true);

            AddSysLog(data.Id.ToString(), "PosMachinesTwo", "add");
            db.SaveChanges();
            return "success";
        } 
        #endregion Add

        #region Edit
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            
            // A missing or zero Id finds no row and gives the view an empty PosMachinesTwo instead
            // of null.
            PosMachinesTwo data = db.PosMachinesTwo.Where(m => m.Id == Id).FirstOrDefault() ?? new PosMachinesTwo();
         
            ViewBag.data = data;
            return View();
         }
        [HttpPost]
        public string Edit(PosMachinesTwo data)
        {
            // Only PosSnType is written; any other posted field is ignored.
            Dictionary<string, object> map = new Dictionary<string, object> 
            {
                { "PosSnType", data.PosSnType }
            };
     
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
                "PosMachinesTwo", map, data.Id);

            AddSysLog(data.Id.ToString(), "PosMachinesTwo", "update");
            db.SaveChanges();
            // Runs after SaveChanges and removes the cached entry keyed "PosMachinesTwo:" plus the
            // id, e.g. "PosMachinesTwo:42".
            RedisDbconn.Instance.Clear("PosMachinesTwo:" + data.Id.ToString());
            return "success";
        }
        #endregion Edit

        #region Home
        public IActionResult Home(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            PosMachinesTwo data = db.PosMachinesTwo.Where(m => m.Id == Id).FirstOrDefault() ?? new PosMachinesTwo();
           
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Home(PosMachinesTwo data)
        {
            // Posted values are ignored except Id: the record's SeoTitle and SeoKeyword are set to
            // empty strings and PosSnType to 0.
            Dictionary<string, object> map = new Dictionary<string, object> 
            {
                { "SeoTitle", "" },
                { "SeoKeyword", "" }, 
                { "PosSnType", 0 }
            };
     
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
                "PosMachinesTwo", map, data.Id);

            AddSysLog(data.Id.ToString(), "PosMachinesTwo", "home");
            db.SaveChanges();
            RedisDbconn.Instance.Clear("PosMachinesTwo:" + data.Id.ToString());
            return "success";
        }
        #endregion Home 

        #region Delete
        /// <summary>
        /// Id is a comma-separated list such as "3,5,8", and each part is edited separately. The
        /// log entry is written once with the whole list before any parsing, so an empty or
        /// non-numeric part (e.g. a trailing comma) throws FormatException after the log is
        /// written.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "PosMachinesTwo", "del");
            foreach (string item in ids)
            {
                int id = int.Parse(item);
                // Status -1 is the value the list filter Status>-1 excludes, so deleted rows
                // disappear from IndexData and ExportExcel.
                Dictionary<string, object> newfields = new Dictionary<string, object> { { "Status", -1 } };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
                    "PosMachinesTwo", newfields, id);
            }
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region Open
        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "PosMachinesTwo", "open");
            foreach (string item in ids)
            {
                int id = int.Parse(item);
                // Status 1 and Status 0 (Close) both still pass the Status>-1 filter, so opened
                // and closed rows remain listed.
                Dictionary<string, object> newfields = new Dictionary<string, object> { { "Status", 1 } };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
                    "PosMachinesTwo", newfields, id);
            }
            db.SaveChanges();
            return "success";
        }
        #endregion 

        #region Close
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "PosMachinesTwo", "close");
            foreach (string item in ids)
            {
                int id = int.Parse(item);
                Dictionary<string, object> newfields = new Dictionary<string, object> { { "Status", 0 } };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
                    "PosMachinesTwo", newfields, id);
            }
            db.SaveChanges();
            return "success";
        }
        #endregion 

        #region Sort
        /// <summary>
        /// Hands the new sort value and the record id to AdminContentOther.Sort; no db.SaveChanges
        /// is called in this action.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort(
            "PosMachinesTwo", Sort, Id);
            AddSysLog(Id.ToString(), "PosMachinesTwo", "sort");
            return "success";
        }
        #endregion Sort

        #region Import
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and must decode to a JSON array that
            // JsonMapper.ToObject can parse.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData Exceldata = JsonMapper.ToObject(ExcelData);
            // Starting at index 1 skips the array's first element; an array with fewer than two
            // elements adds nothing, but the import is still logged.
            for (int i = 1; i < Exceldata.Count; i++)
            {
                JsonData ExceldataInfo = Exceldata[i];
             
                // Each new entity carries only CreateDate and UpdateDate; SaveChanges runs per
                // element, so rows saved before a failing save stay in the table.
                db.PosMachinesTwo.Add(new PosMachinesTwo()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "PosMachinesTwo", "Import");
            return "success";
        }
        #endregion

        #region ExportExcel
        /// <summary>
        /// Takes the same filters as IndexData except BrandId and paging, so brand is not filtered
        /// and the result is a single fetch.
        /// </summary>
        public JsonResult ExportExcel(PosMachinesTwo data,
            string BindingStateSelect, string ActivationStateSelect, string UserIdMakerCode, string UserIdRealName,
            string StoreIdCode, string StoreIdName, string ActivationDateData, string BindingDateData
            )
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            #region 查询显示字段
            fields.Add("PosSn", "1");
            fields.Add("BrandId", "0");
            #endregion

            string where = " and Status>-1";
            #region 查询条件
            if (!string.IsNullOrEmpty(BindingStateSelect))
            {
                where += " and BindingState=" + int.Parse(function.CheckInt(BindingStateSelect));
            }
            if (!string.IsNullOrEmpty(ActivationStateSelect))
            {
                where += " and ActivationState=" + int.Parse(function.CheckInt(ActivationStateSelect));
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdCode))
            {
                where += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreIdCode) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdName))
            {
                where += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreIdName) + "')";
            }
            if (!string.IsNullOrEmpty(ActivationDateData))
            {
                string[] arrTime = ActivationDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string date1 = SqlEscape(arrTime[0]);
                string date2 = SqlEscape(arrTime[1]);
                where += " and ActivationTime>='" + date1 + " 00:00:00' and ActivationTime<='" + date2 + " 23:59:59'";
            }
            if (!string.IsNullOrEmpty(BindingDateData))
            {
                string[] arrTime = BindingDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string date1 = SqlEscape(arrTime[0]);
                string date2 = SqlEscape(arrTime[1]);
                where += " and BindingTime>='" + date1 + " 00:00:00' and BindingTime<='" + date2 + " 23:59:59'";
            }
            #endregion

            // The limit of 20000 on page 1 caps the export at that many rows, and the explicit
            // column list returns only the fields converted below and named in the header map.
            Dictionary<string, object> content = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(
                "PosMachinesTwo", fields, "Id desc", "0", 1, 20000, where, "BindingState,ActivationState,UserId,StoreId,PosSn,BrandId,ActivityList,BindMerchantId,PosSnType,DeviceType,BindingTime,ActivationTime,TransferTime", false);

            List<Dictionary<string, object>> data_list = content["data"] as List<Dictionary<string, object>>;

            foreach (Dictionary<string, object> item in data_list)
            {
                #region 处理枚举显示
                #region 绑定状态
                int bindingState = int.Parse(item["BindingState"].ToString());
                if (bindingState == 0) item["BindingState"] = "未绑定";
                if (bindingState == 1) item["BindingState"] = "已绑定";

                // A non-empty time that Convert.ToDateTime cannot parse throws FormatException and
                // aborts the whole export.
                if (!string.IsNullOrEmpty(item["BindingTime"].ToString()))
                {
                    DateTime bindingTime = Convert.ToDateTime(item["BindingTime"].ToString());
                }
                #endregion

                #region 激活状态
                int ActivationState = int.Parse(item["ActivationState"].ToString());
                if (ActivationState == 0) item["ActivationState"] = "未激活";
                if (ActivationState == 1) item["ActivationState"] = "已激活";

                if (!string.IsNullOrEmpty(item["ActivationTime"].ToString()))
                {
                    DateTime ActivationTime = Convert.ToDateTime(item["ActivationTime"].ToString());
                }

                if (!string.IsNullOrEmpty(item["TransferTime"].ToString()))
                {
                    DateTime TransferTime = Convert.ToDateTime(item["TransferTime"].ToString());
                }
                #endregion

                #region 获取创客信息
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                Users UserInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = UserInfo.MakerCode;
                item["UserIdRealName"] = UserInfo.RealName;
                item.Remove("UserId");
                #endregion

                #region 获取仓库信息
                int StoreId = int.Parse(function.CheckInt(item["StoreId"].ToString()));
                StoreHouse StoreHouseInfo = db.StoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new StoreHouse();
                item["StoreIdCode"] = StoreHouseInfo.StoreNo;
                item["StoreIdName"] = StoreHouseInfo.StoreName;

                item.Remove("StoreId");
                #endregion
                #region 获取产品线
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                #endregion 

                #region 绑定商户
                int BindMerchantId = int.Parse(function.CheckInt(item["BindMerchantId"].ToString()));
                PosMerchantInfo PosMerchantInfoInfo = db.PosMerchantInfo.Where(m => m.Id == BindMerchantId).FirstOrDefault() ?? new PosMerchantInfo();
                item["BindMerchantIdMerchantNo"] = PosMerchantInfoInfo.MerchantNo;
                item["BindMerchantIdMerchantName"] = PosMerchantInfoInfo.MerchantName;

                item.Remove("BindMerchantId");
                #endregion

                #region sn类型显示
                int PosSnType = int.Parse(item["PosSnType"].ToString());
                if (PosSnType == 0) item["PosSnType"] = "购买机具";
                if (PosSnType == 1) item["PosSnType"] = "赠送机具";
                #endregion

                #endregion
            }


            // Info is the file name: "Excel报表-" followed by the current time in
            // yyyy-MM-ddTHH:mm:ss, with the T copied literally, and ".xlsx".
            Dictionary<string, object> Obj = new Dictionary<string, object>
            {
                { "Status", "1" },
                { "Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx" },
                { "Obj", data_list }
            };

            // Maps each row key to its column header. The keys are the names left after the
            // renames above (UserIdMakerCode, StoreIdCode, BindMerchantIdMerchantNo and so on), so
            // renaming a row key here or above must be done in both places. DeviceType and the
            // three time columns are exported as stored.
            Dictionary<string, object> dit = new Dictionary<string, object>();
            dit.Add("UserIdMakerCode", "创客编号");
            dit.Add("UserIdRealName", "创客姓名");
            dit.Add("StoreIdCode", "仓库编号");
            dit.Add("StoreIdName", "仓库名称");
            dit.Add("BrandId", "产品类型");
            dit.Add("PosSn", "SN编号");
            dit.Add("PosSnType", "SN类型");
            dit.Add("BindMerchantIdMerchantNo", "绑定商户编号");
            dit.Add("BindMerchantIdMerchantName", "绑定商户姓名");
            dit.Add("DeviceType", "设备类型");
            dit.Add("BindingState", "绑定状态");
            dit.Add("BindingTime", "绑定时间");
            dit.Add("ActivationState", "激活状态");
            dit.Add("ActivationTime", "激活时间");
            dit.Add("TransferTime", "划拨时间");
            Obj.Add("Fields", dit);
            AddSysLog("0", "PosMachinesTwo", "ExportExcel");
            JsonResult result = Json(Obj);
            return result;
        }
        #endregion


        #region System 系统方法类
        /// <summary>
        /// Doubles each backslash and each single quote so the value can sit inside a quoted SQL
        /// literal, e.g. a\b'c becomes a\\b''c. A null value throws, but every caller passes only
        /// non-empty strings.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        #endregion

    }
}

/*
 * Serves the admin pages for trade records: a paged, filtered list with totals, an Excel export,
 * simple add/edit forms and bulk status changes. IndexData and ExportExcel follow the same path.
 * Each builds a raw SQL condition string from the request filters and passes it with a field-code
 * map to AdminContentOther.IndexData. It then rewrites each returned row in place, resolving user
 * and merchant ids through db and swapping coded flags for display labels. IndexData also runs two
 * sum queries through OtherMySqlConn with the same condition, while ExportExcel drops the id
 * columns and adds a header map for the client to build the sheet. Delete, Open and Close split a
 * comma-separated id list and set Status to -1, 1 or 0 on each id through AdminContentOther.Edit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Library;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Each action is reached at Admin/TradeRecord/{action name}, for example
    /// Admin/TradeRecord/IndexData.
    /// </summary>
    [Area("Admin"), Route("Admin/[controller]/[action]")]
    public class TradeRecordController : BaseController
    {
        public TradeRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string for the current request only; other requests are not
            // affected. It must be set before the raw total queries in IndexData run.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles every backslash and every single quote so the value can sit between single
        /// quotes in the built SQL, e.g. O'Neil\x becomes O''Neil\\x.
        /// </summary>
        private static string SqlEscape(string value)
        {
            if (value == null)
            {
                // Null gives an empty string instead of throwing, so concatenation still yields a
                // quoted literal.
                return "";
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Only renders the page shell with the rights info and the right and BrandId values; the
        /// rows themselves arrive later through IndexData.
        /// </summary>
        public IActionResult Index(TradeRecord data, string right, string BrandId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.BrandId = BrandId;
            return View();
        }

        /// <summary>
        /// Returns one page of rows as JSON, page 1 and 30 rows by default, plus card-type totals
        /// under the key other.
        /// </summary>
        public JsonResult IndexData(TradeRecord data, string right, string BrandId, string MerchantNo,string MerchantName,string MakerCode,string RealName, string MerMakerCode, string MerRealName, string MerNo, string SnNo, string BankCardTypeSelect, string MerBuddyTypeSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.BrandId = BrandId;
            // The keys and code values are handed to AdminContentOther.IndexData, which applies
            // them alongside the where string; this method never reads them itself.
            Dictionary<string, string> map = new Dictionary<string, string>();
            map.Add("BrandId","1");
            map.Add("MerNo", "2");
            map.Add("SnNo", "2");
            map.Add("TopUserId", "0");

            // Rows with Status -1, the value Delete writes, are always excluded; every filter
            // below is appended with a leading " and " so the string can follow an existing
            // condition.
            string where = " and Status>-1";
           
            // A non-numeric or empty BrandId fails TryParse and adds no filter; a parsed value is
            // inserted as a bare integer, so it needs no quoting.
            if (int.TryParse(BrandId, out int brandIdValue))
            {
                where += " and BrandId=" + brandIdValue;
            }
            // Merchant code and name are matched exactly through subqueries on lookup tables, not
            // against columns of TradeRecord.
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                where += " and MerchantId in (select MerchantId from MerchantForCode where Code='"+ SqlEscape(MerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantName))
            {
                where += " and MerchantId in (select MerchantId from MerchantForName where Name='" + SqlEscape(MerchantName) + "')";
            }
            // MakerCode and RealName filter on UserId, while MerMakerCode and MerRealName below
            // query the same lookup tables but filter on MerUserId.
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerMakerCode))
            {
                where += " and MerUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MerMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(MerRealName))
            {
                where += " and MerUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(MerRealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerNo))
            {
                where += " and MerNo='" + SqlEscape(MerNo) + "'";
            }
            if (!string.IsNullOrEmpty(SnNo))
            {
                where += " and SnNo='" + SqlEscape(SnNo) + "'";
            }
            // An empty select value fails TryParse, so choosing no card type or buddy type leaves
            // those columns unfiltered.
            if (int.TryParse(BankCardTypeSelect, out int bankCardTypeValue))
            {
                where += " and BankCardType=" + bankCardTypeValue;
            }
            if (int.TryParse(MerBuddyTypeSelect, out int merBuddyTypeValue))
            {
                where += " and MerBuddyType=" + merBuddyTypeValue;
            }

            // Expects "start - end" with spaces around the dash; the end gets 23:59:59 so the
            // whole last day is included. A value without that separator splits into one element,
            // and reading DateArray[1] throws.
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                string[] DateArray = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string StartDate = SqlEscape(DateArray[0]);
                string EndDate = SqlEscape(DateArray[1]);
                where += " and CreateDate>='" + StartDate + " 00:00:00' and CreateDate<='" + EndDate + " 23:59:59'";
            }

            // Orders by Id descending, selects every column and uses the page and limit from the
            // request; the where string built above is passed as is.
            Dictionary<string, dynamic> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TradeRecord", map, "Id desc", "0", page, limit, where, "*", true);

            // The rows are changed in place, so the labels and lookups added below reach the JSON
            // without building a new list.
            List<Dictionary<string, dynamic>> dataList = result["data"] as List<Dictionary<string, dynamic>>;
            foreach (Dictionary<string, dynamic> col in dataList)
            {
                // Only the string "1" gives the first label; any other value, including 0 or null
                // converted to text, gives the second.
                col["MerHelpFlag"] = col["MerHelpFlag"].ToString() == "1" ? "是" : "否";
                col["CapFlag"] = col["CapFlag"].ToString() == "1" ? "封顶" : "非封顶";
                col["QrPayFlag"] = col["QrPayFlag"].ToString() == "1" ? "云闪付" : "非云闪付";
                col["DirectFlag"] = col["DirectFlag"].ToString() == "1" ? "直营" : "非直营";
                // Every row runs three Users lookups and one MerchantInfo lookup, so a 30-row page
                // makes up to 120 extra queries. A missing record is replaced by a new empty
                // object, so its fields come back with default values and the row is kept.
                int UserId = int.Parse(col["UserId"].ToString());
                Users usersInfo = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                col["MakerCode"] = usersInfo.MakerCode;
                col["RealName"] = usersInfo.RealName;

                int TopUserId = int.Parse(col["TopUserId"].ToString());
                Users topUsersInfo = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
                col["TopMakerCode"] = topUsersInfo.MakerCode;
                col["TopRealName"] = topUsersInfo.RealName;

                int MerUserId = int.Parse(col["MerUserId"].ToString());
                Users merUsersInfo = db.Users.FirstOrDefault(m => m.Id == MerUserId) ?? new Users();
                col["MerMakerCode"] = merUsersInfo.MakerCode;
                col["MerRealName"] = merUsersInfo.RealName;

                int MerchantId = int.Parse(col["MerchantId"].ToString());
                MerchantInfo MerInfo = db.MerchantInfo.FirstOrDefault(m => m.Id == MerchantId) ?? new MerchantInfo();
                // MerchantNo is always sent as an empty string; only the merchant name is
                // resolved.
                col["MerchantNo"] = "";
                col["MerchantName"] = MerInfo.Name;

                // Only 0 and 1 are relabelled; any other MerBuddyType stays as the raw number, and
                // BankCardType below follows the same rule for 0, 1 and 2.
                int MerBuddyType = int.Parse(col["MerBuddyType"].ToString());
                if (MerBuddyType == 0)
                    col["MerBuddyType"] = "非商户型创客";
                if (MerBuddyType == 1)
                    col["MerBuddyType"] = "商户型创客";


                int BankCardType = int.Parse(col["BankCardType"].ToString());
                if (BankCardType == 0)
                    col["BankCardType"] = "借记卡";
                if (BankCardType == 1)
                    col["BankCardType"] = "贷记卡";
                if (BankCardType == 2)
                    col["BankCardType"] = "准贷记卡";

            }

            // Each total covers every row that matches the filters, not just this page. Note the
            // naming: TotalTrade0 holds the BankCardType=1 sum and TotalTrade1 the BankCardType=0
            // sum.
            Dictionary<string, dynamic> map1 = new Dictionary<string, dynamic>();
            // These defaults are used only when a query returns no row.
            string TotalTrade0="0.00", TotalTrade1="0.00";
            // The where string begins with " and ", so it can follow the card-type condition
            // directly. If the user also chose a card type, one of the two queries has conflicting
            // conditions, and its sum comes back NULL.
            DataTable dt = OtherMySqlConn.dtable("select sum(TradeAmount) from TradeRecord where BankCardType=1" + where);
            if (dt.Rows.Count > 0)
            {
                // A NULL sum arrives as an empty string and goes through CheckNum before
                // decimal.Parse; f2 gives two decimals, e.g. 1234.5 becomes "1234.50".
                TotalTrade0 = decimal.Parse(Library.function.CheckNum(dt.Rows[0][0].ToString())).ToString("f2");
            }


            dt = OtherMySqlConn.dtable("select sum(TradeAmount) from TradeRecord where BankCardType=0" + where);
            if (dt.Rows.Count > 0)
            {
                TotalTrade1 = decimal.Parse(Library.function.CheckNum(dt.Rows[0][0].ToString())).ToString("f2");
            }

            map1.Add("TotalTrade0", TotalTrade0);
            map1.Add("TotalTrade1", TotalTrade1);
            // The totals go under a separate key, so the row list under data is unchanged.
            result.Add("other",map1);
            return Json(result);
            
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Stores only the three Seo fields through AdminContentOther.Add and returns the plain
        /// string "success" instead of a view.
        /// </summary>
        [HttpPost]
        public string Add(TradeRecord data)
        {
            Dictionary<string, dynamic> map = new Dictionary<string, dynamic>();
            map.Add("SeoTitle", data.SeoTitle);
            map.Add("SeoKeyword", data.SeoKeyword);
            map.Add("SeoDescription", data.SeoDescription);
            //添加
            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("TradeRecord", map, 0, true);
            AddSysLog(data.Id.ToString(), "TradeRecord", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id defaults to 0; when no record matches, an empty TradeRecord is passed so the form
        /// renders blank.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            TradeRecord data = db.TradeRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new TradeRecord(); 
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// Updates only the three Seo fields on the row with data.Id; other columns sent in the
        /// form are not written.
        /// </summary>
        [HttpPost]
        public string Edit(TradeRecord data)
        {
            Dictionary<string, dynamic> map = new Dictionary<string, dynamic>();
            map.Add("SeoTitle", data.SeoTitle);
            map.Add("SeoKeyword", data.SeoKeyword);
            map.Add("SeoDescription", data.SeoDescription);
            //修改
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeRecord", map, data.Id);
            AddSysLog(data.Id.ToString(), "TradeRecord", "update");
            db.SaveChanges();
            return "success";
        }

        //只更改状态，为-1则表示已经删除
        public string Delete(string Id)
        {
            // Id is a comma-separated list, e.g. "3,7" gives two edits. A blank or non-numeric
            // piece, as in "3,", makes int.Parse throw at that point in the loop.
            string[] IdList = Id.Split(',');
            // One log entry records the whole id list, written before any row is edited.
            AddSysLog(Id, "TradeRecord", "del");
            foreach (string SId in IdList)
            {
                int IntSId = int.Parse(SId);
                Dictionary<string, dynamic> map = new Dictionary<string, dynamic>();
                map.Add("Status", -1);
                // Each id gets a new AdminContentOther and a new map holding only Status, so no
                // other column is touched.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeRecord", map, IntSId);
            }
            db.SaveChanges();
            return "success";
        }

        //更改状态为1
        public string Open(string Id)
        {
            // Same list handling as Delete, but Status becomes 1; an id already at -1 is set back
            // to 1.
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "TradeRecord", "open");
            foreach (string SId in IdList)
            {
                int IntSId = int.Parse(SId);
                Dictionary<string, dynamic> map = new Dictionary<string, dynamic>();
                map.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeRecord", map, IntSId);
            }
            db.SaveChanges();
            return "success";
        }

        //更改状态为0
        public string Close(string Id)
        {
            // Same list handling as Delete, with Status set to 0; such rows still pass the
            // Status>-1 filter in IndexData.
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "TradeRecord", "close");
            foreach (string SId in IdList)
            {
                int IntSId = int.Parse(SId);
                Dictionary<string, dynamic> map = new Dictionary<string, dynamic>();
                map.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TradeRecord", map, IntSId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// The Sort value is passed before the Id in the call to AdminContentOther.Sort.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            //更改排序
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("TradeRecord", Sort, Id);
            AddSysLog(Id.ToString(), "TradeRecord", "sort");
            return "success";
        }

        //导入Excel，只提交表格数据，到前端JS完成读取，然后直接提交JSON保存
        public string Import(string ExcelData)
        {
            // The client sends the sheet as URL-encoded JSON, so it is decoded before JsonMapper
            // parses it as an array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData data = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so element 0 is skipped, e.g. a 5-element array adds 4 records.
            for (int i = 1; i < data.Count; i++)
            {
                JsonData item = data[i];
                db.TradeRecord.Add(new TradeRecord() {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // SaveChanges runs once per element, so if an element fails, the records saved
                // before it stay in the table.
                db.SaveChanges();
            }
            AddSysLog("0", "TradeRecord", "Import");
            return "success";
        }

        //导出Excel
        public JsonResult ExportExcel(TradeRecord data, string MerchantNo, string MerchantName, string MakerCode, string RealName, string MerMakerCode, string MerRealName, string BankCardTypeSelect, string MerBuddyTypeSelect)
        {
            // Adds a TradeDate entry that the IndexData map lacks, and unlike IndexData the where
            // string below has no BrandId, MerNo, SnNo or date condition.
            Dictionary<string, string> map = new Dictionary<string, string>();
            map.Add("BrandId", "1");
            map.Add("MerNo", "2");
            map.Add("SnNo", "2");
            map.Add("TradeDate", "3");
            map.Add("TopUserId", "0");

            string where = " and Status>-1";
            
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                where += " and MerchantId in (select MerchantId from MerchantForCode where Code='" + SqlEscape(MerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantName))
            {
                where += " and MerchantId in (select MerchantId from MerchantForName where Name='" + SqlEscape(MerchantName) + "')";
            }
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerMakerCode))
            {
                where += " and MerUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MerMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(MerRealName))
            {
                where += " and MerUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(MerRealName) + "')";
            }
            if (int.TryParse(BankCardTypeSelect, out int bankCardTypeValue))
            {
                where += " and BankCardType=" + bankCardTypeValue;
            }
            if (int.TryParse(MerBuddyTypeSelect, out int merBuddyTypeValue))
            {
                where += " and MerBuddyType=" + merBuddyTypeValue;
            }

            // Returns at most 20000 rows in one page, with an explicit column list; those columns
            // plus the names added in the loop are exactly the keys the Fields map below refers
            // to.
            Dictionary<string, dynamic> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TradeRecord", map, "Id desc", "0", 1, 20000, where, "UserId,TopUserId,MerchantId,MerUserId,MerNo,MerBuddyType,SnNo,MerHelpFlag,HelpMonthCount,TradeDate,TradeSerialNo,TradeAmount,BankCardType,CapFlag,QrPayFlag,DirectFlag", false);
            List<Dictionary<string, dynamic>> dataList = result["data"] as List<Dictionary<string, dynamic>>;
            foreach (Dictionary<string, dynamic> col in dataList)
            {
                col["MerHelpFlag"] = col["MerHelpFlag"].ToString() == "1" ? "是" : "否";
                col["CapFlag"] = col["CapFlag"].ToString() == "1" ? "封顶" : "非封顶";
                col["QrPayFlag"] = col["QrPayFlag"].ToString() == "1" ? "云闪付" : "非云闪付";
                col["DirectFlag"] = col["DirectFlag"].ToString() == "1" ? "直营" : "非直营";

                int UserId = int.Parse(col["UserId"].ToString());
                Users usersInfo = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                col["MakerCode"] = usersInfo.MakerCode;
                col["RealName"] = usersInfo.RealName;

                int TopUserId = int.Parse(col["TopUserId"].ToString());
                Users topUsersInfo = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
                col["TopMakerCode"] = topUsersInfo.MakerCode;
                col["TopRealName"] = topUsersInfo.RealName;

                int MerUserId = int.Parse(col["MerUserId"].ToString());
                Users merUsersInfo = db.Users.FirstOrDefault(m => m.Id == MerUserId) ?? new Users();
                col["MerMakerCode"] = merUsersInfo.MakerCode;
                col["MerRealName"] = merUsersInfo.RealName;


                int MerchantId = int.Parse(col["MerchantId"].ToString());
                MerchantInfo MerInfo = db.MerchantInfo.FirstOrDefault(m => m.Id == MerchantId) ?? new MerchantInfo();
                col["MerchantNo"] = "";
                col["MerchantName"] = MerInfo.Name;

                int MerBuddyType = int.Parse(col["MerBuddyType"].ToString());
                if (MerBuddyType == 0)
                    col["MerBuddyType"] = "非商户型创客";
                if (MerBuddyType == 1)
                    col["MerBuddyType"] = "商户型创客";


                // Values other than 0, 1 and 2 keep the raw number.
                int BankCardType = int.Parse(col["BankCardType"].ToString());
                if (BankCardType == 0)
                    col["BankCardType"] = "借记卡";
                if (BankCardType == 1)
                    col["BankCardType"] = "贷记卡";
                if (BankCardType == 2)
                    col["BankCardType"] = "准贷记卡";

                // The id columns are removed only after the lookups above have read them, so the
                // exported rows carry names instead of ids.
                col.Remove("UserId");
                col.Remove("TopUserId");
                col.Remove("MerUserId");
                col.Remove("MerchantId");
                
            }

            Dictionary<string, dynamic> map1 = new Dictionary<string, dynamic>();
            map1.Add("Status", "1");
            // The custom format has no T specifier, so T is copied literally between the date and
            // the time in the file name.
            map1.Add("Info", "Excel报表-"+ DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            map1.Add("Obj", dataList);
            // Each key names a row entry and each value is its column header; a key with no
            // matching row entry gives the client a column it cannot fill.
            Dictionary<string, dynamic> fields = new Dictionary<string, dynamic>();
            
            fields.Add("MakerCode", "创客编码");
            fields.Add("RealName", "创客姓名");
            fields.Add("TopMakerCode", "顶级创客编码");
            fields.Add("TopRealName", "顶级创客名称");
            fields.Add("MerchantNo", "商户编号");
            fields.Add("MerchantName", "商户名称");
            fields.Add("MerMakerCode", "商户直属创客编号");
            fields.Add("MerRealName", "商户直属创客姓名");
            fields.Add("MerNo", "快钱商户编号");
            fields.Add("MerBuddyType", "商户创客类型");
            fields.Add("SnNo", "快钱SN号");
            fields.Add("MerHelpFlag", "是否属于扶持周期内商户");
            fields.Add("HelpMonthCount", "扶持第几个月");
            fields.Add("TradeDate", "交易日期");
            fields.Add("TradeSerialNo", "交易流水号");
            fields.Add("TradeAmount", "交易金额(元)");
            fields.Add("BankCardType", "银行卡类型");
            fields.Add("CapFlag", "借记卡封顶交易标志");
            fields.Add("QrPayFlag", "云闪付标识");
            fields.Add("DirectFlag", "是否直营");
            map1.Add("Fields", fields);
            //返回一个包含：状态status（1表示导出数据）；数据，就是$excelData；表格字段fields；以上这3个缺一不可；info名称：（固定为Excel报表）-时间，这里用于自定义文件名就可以
            
            AddSysLog("0", "TradeRecord", "ExportExcel");
            return Json(map1);
        }
    }
}

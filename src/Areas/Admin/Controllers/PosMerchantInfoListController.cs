/*
 * Serves the admin pages for POS merchant records. It renders views, returns a paged JSON list and
 * a JSON payload for Excel export, changes record status, and queues a request to recompute one
 * merchant's trade amounts. The list and the export both build a SQL condition string and pass it
 * to AdminContentOther.IndexData. They then enrich each returned row in place: four related users
 * and one warehouse are looked up through db, and numeric codes are replaced with Chinese labels.
 * Every database write action is recorded with AddSysLog. The trade-amount request is not computed
 * here; it is pushed onto a Redis list, and a per-merchant marker key limits repeats.
 */
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routes resolve as Admin/PosMerchantInfoList/{action}, so each public method is reached by
    /// its own name. The GET and POST overloads of Add and Edit are told apart by the HttpPost
    /// attribute.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PosMerchantInfoListController : BaseController
    {
        public PosMerchantInfoListController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the connection string on each controller construction, which affects only this
            // request's OtherMySqlConn and AdminContentOther calls.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();

        }
        /// <summary>
        /// Only passes the permission info, the right value and BrandId to the view; the rows
        /// themselves are fetched afterwards through IndexData.
        /// </summary>
        public IActionResult Index(PosMerchantInfo data, string right, string BrandId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.BrandId = BrandId;
            return View();
        }

        /// <summary>
        /// 栏目列表
        /// </summary>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>

        public JsonResult IndexData(PosMerchantInfo data, string MerIdcardNo, string MerchantName,
            int page = 1, int limit = 30)
        {
            Dictionary<string, string> displayname = new Dictionary<string, string>();

            // Status -1 is the value Delete writes, so this base condition hides deleted rows.
            // Each filter below is appended with its own leading " and ".
            string tiaojian = " and Status>-1";
            if (!string.IsNullOrEmpty(MerIdcardNo))
            {
                // SqlEscape doubles quotes and backslashes, so a search for O'Neil becomes like
                // '%O''Neil%' and stays inside the literal. A % or _ typed by the user still acts
                // as a LIKE wildcard.
                tiaojian += " and MerIdcardNo like '%" + SqlEscape(MerIdcardNo) + "%'";
            }
            if (!string.IsNullOrEmpty(MerchantName))
            {
                tiaojian += " and MerchantName like '%" + SqlEscape(MerchantName) + "%'";
            }
            // Reads one page, newest Id first, using the grid's page and limit (defaults 1 and
            // 30). The rows are read back from the "data" key as a list of dictionaries; the loop
            // edits them in place before the whole map is serialized.
            Dictionary<string, object> jsonMap = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PosMerchantInfo", displayname, "Id desc", "0", page, limit, tiaojian);
            var listData = jsonMap["data"] as List<Dictionary<string, object>>;

            // 用户信息 创客直属、商户、激活创客、申请创客
            foreach (Dictionary<string, object> map in listData)
            {
                // Each row must hold integer text in every id and code column parsed below. A null
                // or non-numeric value throws here and fails the whole request.
                int UserId = int.Parse(map["UserId"].ToString());
                // An id with no matching user falls back to an empty Users, so the added code and
                // name columns take that object's defaults. Each row costs four user queries and
                // one warehouse query, so a page of 30 rows makes 150 lookups.
                Users userInfo1 = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                map["MakerCode"] = userInfo1.MakerCode;
                map["RealName"] = userInfo1.RealName;

                int TopUserId = int.Parse(map["TopUserId"].ToString());
                Users userInfo2 = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                map["TopMakerCode"] = userInfo2.MakerCode;
                map["TopRealName"] = userInfo2.RealName;

                int MerUserId = int.Parse(map["MerUserId"].ToString());
                Users userInfo3 = db.Users.Where(m => m.Id == MerUserId).FirstOrDefault() ?? new Users();
                map["MerMakerCode"] = userInfo3.MakerCode;
                map["MerRealName"] = userInfo3.RealName;

                int SnApplyUserId = int.Parse(map["SnApplyUserId"].ToString());
                Users userInfo4 = db.Users.Where(m => m.Id == SnApplyUserId).FirstOrDefault() ?? new Users();
                map["SnApplyMakerCode"] = userInfo4.MakerCode;
                map["SnApplyRealName"] = userInfo4.RealName;

                int SnStoreId = int.Parse(map["SnStoreId"].ToString());
                StoreHouse storeInfo = db.StoreHouse.Where(m => m.Id == SnStoreId).FirstOrDefault() ?? new StoreHouse();
                map["StoreNo"] = storeInfo.StoreNo;
                map["StoreName"] = storeInfo.StoreName;

                // Labels replace only the listed codes; any other value, for example SnType 5, is
                // left as the number.
                int SnType = int.Parse(map["SnType"].ToString());
                if (SnType == 0) map["SnType"] = "购买机具";
                if (SnType == 1) map["SnType"] = "赠送机具";
                // Only the text "1" maps to 是; a 0, a 2 or an empty value all become 否.
                map["RebateQual"] = map["RebateQual"].ToString() == "1" ? "是" : "否";

                int ActType = int.Parse(map["ActType"].ToString());
                if (ActType == 0) map["ActType"] = "正常激活";
                if (ActType == 1) map["ActType"] = "首次已激活MPOS";
                if (ActType == 2) map["ActType"] = "首次已激活KPOS";
                if (ActType == 3) map["ActType"] = "循环机划拨激活";

                int MerStatus = int.Parse(map["MerStatus"].ToString());
                if (MerStatus == 0) map["MerStatus"] = "正常";
                if (MerStatus == 1) map["MerStatus"] = "冻结";
                if (MerStatus == 2) map["MerStatus"] = "关闭";

                int ActiveStatus = int.Parse(map["ActiveStatus"].ToString());
                if (ActiveStatus == 0) map["ActiveStatus"] = "未激活";
                if (ActiveStatus == 1) map["ActiveStatus"] = "已激活";
                if (ActiveStatus == 2) map["ActiveStatus"] = "SN已返现";

                int MerUserType = int.Parse(map["MerUserType"].ToString());
                if (MerUserType == 0) map["MerUserType"] = "非商户型创客";
                if (MerUserType == 1) map["MerUserType"] = "商户型创客";
            }
            // Serializes the whole map from IndexData, so any other keys it returned reach the
            // grid alongside the enriched rows.
            var jsonResult = Json(jsonMap);
            return jsonResult;
        }

        /// <summary>
        /// GET form for adding a record; the POST overload below receives the submitted form.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// 添加栏目
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Add(PosMerchantInfo data)
        {
            // Only the three Seo fields are written by this insert; other bound properties of data
            // are not passed on.
            Dictionary<string, object> map = new Dictionary<string, object>();
            map.Add("SeoTitle", data.SeoTitle);
            map.Add("SeoKeyword", data.SeoKeyword);
            map.Add("SeoDescription", data.SeoDescription);
            int did = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PosMerchantInfo", map, 0);
            AddSysLog(data.Id.ToString(), "PosMerchantInfo", "add");
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id, including the default 0, yields an empty PosMerchantInfo, so the view
            // renders blank fields instead of failing.
            PosMerchantInfo data = db.PosMerchantInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new PosMerchantInfo();
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// 修改栏目
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(PosMerchantInfo data)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            map.Add("SeoTitle", data.SeoTitle);
            map.Add("SeoKeyword", data.SeoKeyword);
            map.Add("SeoDescription", data.SeoDescription);
            // Updates the row identified by data.Id, changing only the three Seo fields.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosMerchantInfo", map, data.Id);
            AddSysLog(data.Id.ToString(), "PosMerchantInfo", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list such as "3,7", which gives one Edit call per id. The log
        /// entry is written before the loop. A malformed part, like the empty one in "3,", throws
        /// FormatException after logging and after the earlier ids were already edited.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ids_array = Id.Split(',');
            AddSysLog(Id, "PosMerchantInfo", "del");
            foreach (string id in ids_array)
            {
                int del_id = int.Parse(id);
                Dictionary<string, object> map = new Dictionary<string, object>();
                // Status -1 is excluded by the Status>-1 condition in both the list and the
                // export, so the row is hidden rather than removed.
                map.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosMerchantInfo", map, del_id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same comma-separated handling as Delete, but it writes Status 1, which keeps the row
        /// visible.
        /// </summary>
        public string Open(string Id)
        {
            string[] ids_array = Id.Split(',');
            AddSysLog(Id, "PosMerchantInfo", "open");
            foreach (string id in ids_array)
            {
                int del_id = int.Parse(id);
                Dictionary<string, object> map = new Dictionary<string, object>();
                map.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosMerchantInfo", map, del_id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same comma-separated handling as Delete, but it writes Status 0; the row stays listed
        /// because only -1 is filtered out.
        /// </summary>
        public string Close(string Id)
        {
            string[] ids_array = Id.Split(',');
            AddSysLog(Id, "PosMerchantInfo", "close");
            foreach (string id in ids_array)
            {
                int del_id = int.Parse(id);
                Dictionary<string, object> map = new Dictionary<string, object>();
                map.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosMerchantInfo", map, del_id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value and the row id to AdminContentOther.Sort. No SaveChanges call
        /// follows, so storing the change rests on Sort itself.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PosMerchantInfo", Sort, Id);
            AddSysLog(Id.ToString(), "PosMerchantInfo", "sort");

            return "success";
        }

        public string Import(string ExcelData)
        {
            // The sheet arrives as URL-encoded JSON, so it is decoded before being parsed.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);

            JsonData data = JsonMapper.ToObject(ExcelData);
            // Iteration starts at index 1, so element 0 of the parsed array never produces a row.
            for (int i = 1; i < data.Count; i++)
            {
                JsonData item = data[i];
                // Each inserted row gets only the two timestamps, and it is committed before the
                // next one is added.
                db.PosMerchantInfo.Add(new PosMerchantInfo() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now });

                db.SaveChanges();
            }
            AddSysLog("0", "PosMerchantInfo", "Import");

            return "success";
        }
        /// <summary>
        /// Builds the same decorated rows as IndexData, but with exact-match filters and dropdown
        /// filters, and returns them with a file name and header text for a client-side Excel
        /// writer.
        /// </summary>
        public JsonResult ExportExcel(PosMerchantInfo data, string MakerCode, string RealName
            , string MerMakerCode, string StoreNo, string StoreName
            , string MerStatusSelect
            , string ActiveStatusSelect, string ActTypeSelect
            , string MerUserTypeSelect)
        {
            Dictionary<string, string> displayname = new Dictionary<string, string>();
            displayname.Add("BrandId", "1");
            displayname.Add("MerchantNo", "1");
            displayname.Add("MerchantName", "1");
            displayname.Add("MerchantMobile", "1");
            displayname.Add("KqMerNo", "1");
            displayname.Add("KqSnNo", "1");
            displayname.Add("KqRegTime", "3");
            displayname.Add("TopUserId", "0");

            string tiaojian = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // Maker code and real name are matched exactly through the UserForMakerCode and
                // UserForRealName tables, unlike the LIKE search in IndexData.
                tiaojian += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                tiaojian += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerMakerCode))
            {
                // Uses the same lookup table as MakerCode but matches the merchant's own user,
                // MerUserId, instead of UserId.
                tiaojian += " and MerUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MerMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(StoreNo))
            {
                // The rows are joined to warehouses by SnStoreId, as the list's warehouse columns are.
                tiaojian += " and SnStoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreName))
            {
                tiaojian += " and SnStoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreName) + "')";
            }
            // A dropdown value applies only when it parses as an integer, so an empty or
            // non-numeric selection adds no filter. A parsed value is appended without quotes
            // because it is already a number.
            if (int.TryParse(MerStatusSelect, out int merStatusValue))
            {
                tiaojian += " and MerStatus=" + merStatusValue;
            }
            if (int.TryParse(ActiveStatusSelect, out int activeStatusValue))
            {
                tiaojian += " and ActiveStatus=" + activeStatusValue;
            }
            if (int.TryParse(ActTypeSelect, out int actTypeValue))
            {
                tiaojian += " and ActType=" + actTypeValue;
            }
            if (int.TryParse(MerUserTypeSelect, out int merUserTypeValue))
            {
                tiaojian += " and MerUserType=" + merUserTypeValue;
            }
            // Passes 1 and 20000 in the positions the list uses for page and limit, along with an
            // explicit column list, so the export takes the newest rows and ignores the grid's
            // paging.
            Dictionary<string, object> jsonMap = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PosMerchantInfo", displayname, "Id desc", "0", 1, 20000, tiaojian, "MerchantNo,MerchantName,MerchantMobile,KqMerNo,KqSnNo,MerStatus,ActiveStatus,UserId,MerUserId,SnType,SnApplyUserId,KqRegTime,ActType,SnStoreId,TopUserId,MerUserType,RebateQual", false);
            var Datalists = jsonMap["data"] as List<Dictionary<string, object>>;
            // 用户信息 创客直属、商户、激活创客、申请创客
            foreach (Dictionary<string, object> map in Datalists)
            {
                int UserId = int.Parse(map["UserId"].ToString());
                Users userInfo1 = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                map["MakerCode"] = userInfo1.MakerCode;
                map["RealName"] = userInfo1.RealName;

                int TopUserId = int.Parse(map["TopUserId"].ToString());
                Users userInfo2 = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                map["TopMakerCode"] = userInfo2.MakerCode;
                map["TopRealName"] = userInfo2.RealName;

                int MerUserId = int.Parse(map["MerUserId"].ToString());
                Users userInfo3 = db.Users.Where(m => m.Id == MerUserId).FirstOrDefault() ?? new Users();
                map["MerMakerCode"] = userInfo3.MakerCode;
                map["MerRealName"] = userInfo3.RealName;

                int SnApplyUserId = int.Parse(map["SnApplyUserId"].ToString());
                Users userInfo4 = db.Users.Where(m => m.Id == SnApplyUserId).FirstOrDefault() ?? new Users();
                map["SnApplyMakerCode"] = userInfo4.MakerCode;
                map["SnApplyRealName"] = userInfo4.RealName;

                int SnStoreId = int.Parse(map["SnStoreId"].ToString());
                StoreHouse storeInfo = db.StoreHouse.Where(m => m.Id == SnStoreId).FirstOrDefault() ?? new StoreHouse();
                map["StoreNo"] = storeInfo.StoreNo;
                map["StoreName"] = storeInfo.StoreName;

                int SnType = int.Parse(map["SnType"].ToString());
                if (SnType == 0) map["SnType"] = "购买机具";
                if (SnType == 1) map["SnType"] = "赠送机具";
                map["RebateQual"] = map["RebateQual"].ToString() == "1" ? "是" : "否";

                int ActType = int.Parse(map["ActType"].ToString());
                if (ActType == 0) map["ActType"] = "正常激活";
                if (ActType == 1) map["ActType"] = "首次已激活MPOS";
                if (ActType == 2) map["ActType"] = "首次已激活KPOS";
                if (ActType == 3) map["ActType"] = "循环机划拨激活";

                int MerStatus = int.Parse(map["MerStatus"].ToString());
                if (MerStatus == 0) map["MerStatus"] = "正常";
                if (MerStatus == 1) map["MerStatus"] = "冻结";
                if (MerStatus == 2) map["MerStatus"] = "关闭";

                int ActiveStatus = int.Parse(map["ActiveStatus"].ToString());
                if (ActiveStatus == 0) map["ActiveStatus"] = "未激活";
                if (ActiveStatus == 1) map["ActiveStatus"] = "已激活";
                if (ActiveStatus == 2) map["ActiveStatus"] = "SN已返现";

                int MerUserType = int.Parse(map["MerUserType"].ToString());
                if (MerUserType == 0) map["MerUserType"] = "非商户型创客";
                if (MerUserType == 1) map["MerUserType"] = "商户型创客";

                // The raw ids are dropped once their looked-up names and codes are added, so the
                // exported rows carry display columns only.
                map.Remove("UserId");
                map.Remove("TopUserId");
                map.Remove("MerUserId");
                map.Remove("SnApplyUserId");
                map.Remove("SnStoreId");
            }

            Dictionary<string, object> retData = new Dictionary<string, object>();

            // The client checks Status "1" to recognise a successful export.
            retData.Add("Status", "1");//1成功，0失败
            // The file name embeds the current time down to the second, so repeated exports get
            // distinct names.
            retData.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");//Excel文件名
            retData.Add("Obj", Datalists);//Excel数据明细
            // Maps each row key to the header text shown in the sheet.
            Dictionary<string, object> fieldname = new Dictionary<string, object>();
            fieldname.Add("MerchantNo", "商户编号");
            fieldname.Add("MerchantName", "商户名称");
            fieldname.Add("MerchantMobile", "商户手机号");
            fieldname.Add("KqMerNo", "快钱商户编码");
            fieldname.Add("KqSnNo", "快钱SN号");
            fieldname.Add("SnType", "机具类型");
            fieldname.Add("RebateQual", "返利资格");
            fieldname.Add("ActType", "激活类型");
            fieldname.Add("MerStatus", "商户状态");
            fieldname.Add("ActiveStatus", "商户激活状态");
            fieldname.Add("MerMakerCode", "商户创客编码");
            fieldname.Add("MerRealName", "商户创客名称");
            fieldname.Add("MerUserType", "商户创客类型");
            fieldname.Add("MakerCode", "直属创客编号");
            fieldname.Add("RealName", "直属创客姓名");
            fieldname.Add("TopMakerCode", "顶级创客编码");
            fieldname.Add("TopRealName", "顶级创客名称");
            fieldname.Add("StoreNo", "SN仓库编号");

            fieldname.Add("StoreName", "SN仓库名称");
            fieldname.Add("SnApplyMakerCode", "申请创客编号");
            fieldname.Add("SnApplyRealName", "申请创客姓名");

            fieldname.Add("KqRegTime", "注册时间");


            retData.Add("Fields", fieldname);//Excel字段名数据字典
            AddSysLog("0", "PosMerchantInfo", "ExportExcel");
            var row = Json(retData);
            return row;
        }
       
        /// <summary>
        /// Renders the date-range form for one merchant; an unknown Id gives an empty record.
        /// </summary>
        public IActionResult SycnTradeAmount(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            PosMerchantInfo data = db.PosMerchantInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new PosMerchantInfo();
            ViewBag.data = data;
            return View();
        }
        //同步交易额
        [HttpPost]
        public string SycnTradeAmountDo(DateTime sdate,DateTime edate ,int MerchantId)
        {
            // A range longer than one calendar month is rejected. With sdate on the 10th and edate
            // on the 12th of the next month, sdate plus one month lands on the 10th, which is
            // before the 12th, so it fails. An edate on the 10th passes because equality is
            // allowed.
            if (sdate.AddMonths(1) < edate)
            {
                return "时间间隔不能超过1个月";
            }
            // Today's midnight is rebuilt by formatting and reparsing the date, so edate must fall
            // strictly before today; any time today, even 00:00:00, is rejected.
            if (edate>=DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd")+" 00:00:00"))
            {
                return "结束时间只能是今天之前";
            }
            // A non-empty marker means a request for this merchant was queued within the marker's
            // lifetime, so a new one is refused.
            string cacheWait = RedisDbconn.Instance.Get<string>("ResetMerchantTradeQueue:" + MerchantId.ToString());
            if (!string.IsNullOrEmpty(cacheWait))
            {
                return "请稍后再试";
            }

            try
            {
                // The entry is the merchant id, start and end joined by "#cut#", with both times
                // in yyyy-MM-dd HH:mm:ss format. Any reader of the list has to split and parse it
                // the same way.
                RedisDbconn.Instance.AddList("ResetMerchantTradeQueue", MerchantId.ToString()+"#cut#"+ sdate.ToString("yyyy-MM-dd HH:mm:ss") + "#cut#" + edate.ToString("yyyy-MM-dd HH:mm:ss"));
                // The marker is set after the push and expires after 3600 seconds. This blocks
                // repeat requests for the same merchant for up to an hour.
                RedisDbconn.Instance.Set("ResetMerchantTradeQueue:" + MerchantId.ToString(), "wait");
                RedisDbconn.Instance.SetExpire("ResetMerchantTradeQueue:" + MerchantId.ToString(), 3600);
            }
            catch(Exception ex)
            {
                // A Redis failure is logged with a timestamp and reported as 同步异常. If the failure
                // happens after the push, the entry stays queued without its marker.
                Library.function.WriteLog(System.DateTime.Now.ToString() + "\n" + ex.ToString(), "统计商户的交易额异常");
                return "同步异常";
            }
                        
            return "success";
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value fits inside a single-quoted SQL
        /// literal, for example it\'s becomes it\\''s. A null value throws, which is why every
        /// caller checks IsNullOrEmpty first.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }

}

/*
 * Serves the admin list, edit and export endpoints for activation reward records. IndexData and
 * ExportExcel build the same SQL filter text from optional query fields and fetch rows through the
 * shared AdminContentOther helper. They then fill each row with merchant, user and storehouse
 * names looked up through db, and replace numeric type codes with display labels. Add, Edit,
 * Delete, Open, Close and Sort write through the same helper and record a system log entry;
 * Delete, Open and Close change only the Status column. The constructor sets the static connection
 * string that IndexData's raw sum query later uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 激活奖励管理
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ActiveRewardController : BaseController
    {
        public ActiveRewardController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // Each construction reassigns the static connection string on OtherMySqlConn from the
            // SqlConnStr setting, so the sum query in IndexData sees it; if the setting is
            // missing, the ToString call throws before any action runs.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// Doubles every backslash and then every single quote before the value is placed between
        /// the quotes of the filter text, so a'b\c becomes a''b\\c. A null value comes back as
        /// null, and string concatenation then adds nothing for it.
        /// </summary>
        private static string SqlSafe(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        /// <summary>
        /// Only renders the list page, with the permission info and the right and BrandId values in
        /// ViewBag; it runs no query, because IndexData loads the rows.
        /// </summary>
        public IActionResult Index(Models.ActiveReward data, string right, string BrandId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.BrandId = BrandId;
            return View();
        }
        /// <summary>
        /// 说明：查询数据
        /// </summary>
        public JsonResult IndexData(Models.ActiveReward data, string right, string BrandId, string MerchantNo, string MerchantName, string MakerCode, string RealName, string MerMakerCode, string MerRealName, string ParentMakerCode, string ParentRealName,
            string ParentParentMakerCode, string ParentParentRealName, string StoreNo, string StoreName, string SnTypeSelect, string ActTypeSelect,string ActDateData,
            int page = 1, int limit = 30)
        {
            // These keys name ActiveReward columns, and the code strings are read by
            // AdminContentOther.IndexData, which receives this map together with whereStr; their
            // meaning is set by that helper, not here.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("BrandId", "1");
            param.Add("KqMerNo", "1");
            param.Add("KqSnNo", "1");
            param.Add("TopUserId", "0");

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.BrandId = BrandId;

            // Every filter starts from Status>-1, which hides rows that Delete marked with -1.
            // Each non-empty field then appends one more and-clause, so all supplied filters must
            // match together.
            string whereStr = " and Status>-1";
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                // Name and code fields match through in-subqueries on lookup tables with exact
                // equality, so a partial name finds nothing.
                whereStr = whereStr + " and MerchantId in (select MerchantId from MerchantForCode where MakerCode='" + SqlSafe(MerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantName))
            {
                whereStr = whereStr + " and MerchantId in (select MerchantId from MerchantForName where RealName='" + SqlSafe(MerchantName) + "')";
            }
            if (!string.IsNullOrEmpty(MakerCode))
            {
                whereStr = whereStr + " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                whereStr = whereStr + " and UserId in (select UserId from UserForRealName where RealName='" + SqlSafe(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerMakerCode))
            {
                whereStr = whereStr + " and MerUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(MerMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(MerRealName))
            {
                whereStr = whereStr + " and MerUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(MerRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ParentMakerCode))
            {
                whereStr = whereStr + " and ParentUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(ParentMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ParentRealName))
            {
                whereStr = whereStr + " and ParentUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(ParentRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ParentParentMakerCode))
            {
                whereStr = whereStr + " and ParentParentUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(ParentParentMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ParentParentRealName))
            {
                whereStr = whereStr + " and ParentParentUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(ParentParentRealName) + "')";
            }
            if (!string.IsNullOrEmpty(StoreNo))
            {
                whereStr = whereStr + " and StoreId in (select StoreId from StoreForCode where Code='" + SqlSafe(StoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreName))
            {
                whereStr = whereStr + " and StoreId in (select StoreId from StoreForName where Name='" + SqlSafe(StoreName) + "')";
            }
            // SnType and ActType are compared against the raw select value, the numeric code,
            // because the loop below turns codes into labels only after the query has run.
            if (!string.IsNullOrEmpty(SnTypeSelect))
            {
                whereStr = whereStr + " and SnType='" + SqlSafe(SnTypeSelect) + "'";
            }
            if (!string.IsNullOrEmpty(ActTypeSelect))
            {
                whereStr = whereStr + " and ActType='" + SqlSafe(ActTypeSelect) + "'";
            }
            if (!string.IsNullOrEmpty(ActDateData))
            {
                // The range arrives as one string split on " - ", so "A - B" gives start A and end
                // B. A value without that separator leaves arr with one element, and arr[1]
                // throws.
                string[] arr = ActDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string startdate = arr[0];
                string enddate = arr[1];
                // The start gets 00:00:00 and the end gets 23:59:59, so both boundary days are
                // fully included.
                whereStr = whereStr + " and ActDate>='" + SqlSafe(startdate) + " 00:00:00' and ActDate<='" + SqlSafe(enddate) + " 23:59:59'";
            }
            // Fetches one page, set by page and limit, ordered newest Id first with all columns.
            // The data entry of the result is the row list that is enriched below and returned as
            // JSON.
            Dictionary<string, object> returnarr = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ActiveReward", param, "Id desc", "0", page, limit, whereStr, "*");

            // Rows are edited in place, so the enriched values reach the JSON through returnarr.
            // Each row costs eight single-row lookups. A missing match falls back to a new entity,
            // which leaves its name fields at their defaults instead of failing the request.
            List<Dictionary<string, object>> _dlist = returnarr["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> _darr in _dlist)
            {
                // Int32.Parse throws if a column value is null or not numeric, which fails the
                // whole request rather than just that row.
                int MerchantId = Int32.Parse(_darr["MerchantId"].ToString());
                var _merchaninfo = db.MerchantInfo.Where(m => m.Id == MerchantId).FirstOrDefault()??new MerchantInfo();
                // MerchantNo is always set to an empty string here; only the merchant name is
                // filled from MerchantInfo.
                _darr["MerchantNo"] = "";
                _darr["MerchantName"] = _merchaninfo.Name;

                int UserId = Int32.Parse(_darr["UserId"].ToString());
                var _userarr = db.Users.Where(m => m.Id == UserId).FirstOrDefault()??new Users();
                _darr["MakerCode"] = _userarr.MakerCode;
                _darr["RealName"] = _userarr.RealName;

                int TopUserId = Int32.Parse(_darr["TopUserId"].ToString());
                var _topuserarr = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                _darr["TopMakerCode"] = _topuserarr.MakerCode;
                _darr["TopRealName"] = _topuserarr.RealName;

                int MerUserId = Int32.Parse(_darr["MerUserId"].ToString());
                var _meruserarr = db.Users.Where(m => m.Id == MerUserId).FirstOrDefault() ?? new Users();
                _darr["MerMakerCode"] = _meruserarr.MakerCode;
                _darr["MerRealName"] = _meruserarr.RealName;

                int ParentUserId = Int32.Parse(_darr["ParentUserId"].ToString());
                var _parentuserarr = db.Users.Where(m => m.Id == ParentUserId).FirstOrDefault() ?? new Users();
                _darr["ParentMakerCode"] = _parentuserarr.MakerCode;
                _darr["ParentRealName"] = _parentuserarr.RealName;

                int ParentParentUserId = Int32.Parse(_darr["ParentParentUserId"].ToString());
                var _parentparentuserarr = db.Users.Where(m => m.Id == ParentParentUserId).FirstOrDefault() ?? new Users();
                _darr["ParentParentMakerCode"] = _parentparentuserarr.MakerCode;
                _darr["ParentParentRealName"] = _parentparentuserarr.RealName;

                int SnApplyUserId = Int32.Parse(_darr["SnApplyUserId"].ToString());
                var _snapplyuserarr = db.Users.Where(m => m.Id == SnApplyUserId).FirstOrDefault() ?? new Users();
                _darr["SnApplyMakerCode"] = _snapplyuserarr.MakerCode;
                _darr["SnApplyRealName"] = _snapplyuserarr.RealName;

                int SnStoreId = Int32.Parse(_darr["SnStoreId"].ToString());
                var _storehousearr = db.StoreHouse.Where(m => m.Id == SnStoreId).FirstOrDefault() ?? new StoreHouse();
                _darr["StoreNo"] = _storehousearr.StoreNo;
                _darr["StoreName"] = _storehousearr.StoreName;

                // Codes 0 and 1 become text labels; any other code stays as the number it was read
                // as.
                int _SnType = Int32.Parse(_darr["SnType"].ToString());
                if (_SnType == 0) _darr["SnType"] = "购买机具";
                if (_SnType == 1) _darr["SnType"] = "赠送机具";

                // Codes 0 to 3 map to labels, so for example 2 becomes the KPOS label; an unlisted
                // code is left unchanged.
                int _ActType= Int32.Parse(_darr["ActType"].ToString());
                if (_ActType == 0) _darr["ActType"] = "正常激活";
                if (_ActType == 1) _darr["ActType"] = "首次已激活MPOS";
                if (_ActType == 2) _darr["ActType"] = "首次已激活KPOS";
                if (_ActType == 3) _darr["ActType"] = "循环机划拨激活";
            }
            Dictionary<string, object> otherdata = new Dictionary<string, object>();
            string RewardAmount = "0.00";
            // The total covers every row matching BrandId plus the same whereStr, not just the
            // current page. A null BrandId is concatenated as empty, which gives BrandId=''.
            System.Data.DataTable dtable = Library.OtherMySqlConn.dtable("select sum(RewardAmount) from ActiveReward where BrandId='" + SqlSafe(BrandId) + "'" + whereStr);
            if (dtable.Rows.Count > 0)
            {
                // The sum is passed through CheckNum and formatted with two decimals, so 12.5
                // becomes 12.50. Whatever CheckNum returns must parse as a decimal, or
                // decimal.Parse throws.
                RewardAmount = decimal.Parse(Library.function.CheckNum((dtable.Rows[0][0]).ToString())).ToString("f2");
            }
            otherdata.Add("RewardAmount", RewardAmount);
            // The page total travels under other.RewardAmount, next to the row data and whatever
            // paging values the helper put in returnarr.
            returnarr.Add("other", otherdata);

            JsonResult returnjson=Json(returnarr);
            return returnjson;
        }
        /// <summary>
        /// 说明：添加数据
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(Models.ActiveReward data)
        {
            Dictionary<string, object> fieldarr = new Dictionary<string, object>();
            fieldarr.Add("SeoTitle", data.SeoTitle);
            fieldarr.Add("SeoKeyword", data.SeoKeyword);
            fieldarr.Add("SeoDescription", data.SeoDescription);
            int Id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ActiveReward", fieldarr);

            AddSysLog(data.Id.ToString(), "ActiveReward", "add");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 说明：修改数据
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            Models.ActiveReward data = db.ActiveReward.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.ActiveReward();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(Models.ActiveReward data)
        {
            Dictionary<string, object> fieldarr = new Dictionary<string, object>();
            fieldarr.Add("SeoTitle", data.SeoTitle);
            fieldarr.Add("SeoKeyword", data.SeoKeyword);
            fieldarr.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActiveReward", fieldarr, data.Id);

            AddSysLog(data.Id.ToString(), "ActiveReward", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 说明：删除数据
        /// </summary>
        public string Delete(string Id)
        {
            string[] Idarr = Id.Split(',');
            // The log entry is written before the loop, so it is recorded even if a later entry
            // fails to parse. Entries before a bad one have already been passed to Edit.
            AddSysLog(Id, "ActiveReward", "del");
            foreach (string _Id in Idarr)
            {
                int __Id = Int32.Parse(_Id);
                Dictionary<string, object> fieldarr = new Dictionary<string, object>();
                fieldarr.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActiveReward", fieldarr, __Id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same flow as Delete, but it sets Status to 1.
        /// </summary>
        public string Open(string Id)
        {
            string[] Idarr = Id.Split(',');
            AddSysLog(Id, "ActiveReward", "open");
            foreach (string _Id in Idarr)
            {
                int __Id = Int32.Parse(_Id);
                Dictionary<string, object> fieldarr = new Dictionary<string, object>();
                fieldarr.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActiveReward", fieldarr, __Id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same flow as Delete, but it sets Status to 0. Closed rows still pass Status&gt;-1, so
        /// they stay in the list, the total and the export.
        /// </summary>
        public string Close(string Id)
        {
            string[] Idarr = Id.Split(',');
            AddSysLog(Id, "ActiveReward", "close");
            foreach (string _Id in Idarr)
            {
                int __Id = Int32.Parse(_Id);
                Dictionary<string, object> fieldarr = new Dictionary<string, object>();
                fieldarr.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActiveReward", fieldarr, __Id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Hands the new sort value and the row Id to the helper and then logs; this action makes
        /// no SaveChanges call of its own.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ActiveReward", Sort, Id);
            AddSysLog(Id.ToString(), "ActiveReward", "sort");
            return "success";
        }
        /// <summary>
        /// 数据导入
        /// </summary>
        public string Import(string ExcelData)
        {
            // The payload is URL-decoded and then parsed as JSON. The loop starts at index 1, so
            // element 0 is never used. Each later element adds one record that carries only the
            // two timestamps, and that record is saved before the next one.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData json = LitJson.JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < json.Count; i++)
            {
                LitJson.JsonData arr = json[i];
                db.ActiveReward.Add(new Models.ActiveReward
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                db.SaveChanges();
            }
            AddSysLog("0", "ActiveReward", "Import");
            return "success";
        }
        /// <summary>
        /// 数据导出
        /// </summary>
        public JsonResult ExportExcel(Models.ActiveReward data, string MerchantNo, string MerchantName, string MakerCode, string RealName, string MerMakerCode, string MerRealName, string ParentMakerCode, string ParentRealName,
            string ParentParentMakerCode, string ParentParentRealName, string StoreNo, string StoreName, string SnTypeSelect, string ActTypeSelect)
        {
            // Same map as IndexData plus an ActDate entry. This action takes no date-range
            // parameter, so it adds no ActDate clause to whereStr.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("BrandId", "1");
            param.Add("KqMerNo", "1");
            param.Add("KqSnNo", "1");
            param.Add("ActDate", "3");
            param.Add("TopUserId", "0");

            // These clauses repeat IndexData's filters field for field, except for the date range.
            // Keep the two lists aligned when a filter changes, so the export matches the list the
            // user sees.
            string whereStr = " and Status>-1";
            if (!string.IsNullOrEmpty(MerchantNo))
            {
                whereStr = whereStr + " and MerchantId in (select MerchantId from MerchantForCode where MakerCode='" + SqlSafe(MerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantName))
            {
                whereStr = whereStr + " and MerchantId in (select MerchantId from MerchantForName where RealName='" + SqlSafe(MerchantName) + "')";
            }
            if (!string.IsNullOrEmpty(MakerCode))
            {
                whereStr = whereStr + " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                whereStr = whereStr + " and UserId in (select UserId from UserForRealName where RealName='" + SqlSafe(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(MerMakerCode))
            {
                whereStr = whereStr + " and MerUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(MerMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(MerRealName))
            {
                whereStr = whereStr + " and MerUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(MerRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ParentMakerCode))
            {
                whereStr = whereStr + " and ParentUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(ParentMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ParentRealName))
            {
                whereStr = whereStr + " and ParentUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(ParentRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ParentParentMakerCode))
            {
                whereStr = whereStr + " and ParentParentUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(ParentParentMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ParentParentRealName))
            {
                whereStr = whereStr + " and ParentParentUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(ParentParentRealName) + "')";
            }
            if (!string.IsNullOrEmpty(StoreNo))
            {
                whereStr = whereStr + " and StoreId in (select StoreId from StoreForCode where Code='" + SqlSafe(StoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreName))
            {
                whereStr = whereStr + " and StoreId in (select StoreId from StoreForName where Name='" + SqlSafe(StoreName) + "')";
            }
            if (!string.IsNullOrEmpty(SnTypeSelect))
            {
                whereStr = whereStr + " and SnType='" + SqlSafe(SnTypeSelect) + "'";
            }
            if (!string.IsNullOrEmpty(ActTypeSelect))
            {
                whereStr = whereStr + " and ActType='" + SqlSafe(ActTypeSelect) + "'";
            }
            // Fetches page 1 with up to 20000 rows and only the named columns, so an export never
            // holds more than 20000 rows. The trailing false is passed straight through to the
            // helper.
            Dictionary<string, object> returnarr = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ActiveReward", param, "Id desc", "0", 1, 20000, whereStr, "MerchantId,ActDate,CreateDate,UserId,MerUserId,ParentUserId,ParentParentUserId,TopUserId,KqMerNo,KqSnNo,SnType,ActType,SnStoreId,SnApplyUserId,RewardAmount", false);

            List<Dictionary<string, object>> _dlist = returnarr["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> _darr in _dlist)
            {
                // Enrichment repeats IndexData's lookups and label mapping. The id columns must
                // still be present at this point, because they are read here before being removed
                // below.
                int MerchantId = Int32.Parse(_darr["MerchantId"].ToString());
                var _merchaninfo = db.MerchantInfo.Where(m => m.Id == MerchantId).FirstOrDefault() ?? new MerchantInfo();
                _darr["MerchantNo"] = "";
                _darr["MerchantName"] = _merchaninfo.Name;

                int UserId = Int32.Parse(_darr["UserId"].ToString());
                var _userarr = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                _darr["MakerCode"] = _userarr.MakerCode;
                _darr["RealName"] = _userarr.RealName;

                int TopUserId = Int32.Parse(_darr["TopUserId"].ToString());
                var _topuserarr = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                _darr["TopMakerCode"] = _topuserarr.MakerCode;
                _darr["TopRealName"] = _topuserarr.RealName;

                int MerUserId = Int32.Parse(_darr["MerUserId"].ToString());
                var _meruserarr = db.Users.Where(m => m.Id == MerUserId).FirstOrDefault() ?? new Users();
                _darr["MerMakerCode"] = _meruserarr.MakerCode;
                _darr["MerRealName"] = _meruserarr.RealName;

                int ParentUserId = Int32.Parse(_darr["ParentUserId"].ToString());
                var _parentuserarr = db.Users.Where(m => m.Id == ParentUserId).FirstOrDefault() ?? new Users();
                _darr["ParentMakerCode"] = _parentuserarr.MakerCode;
                _darr["ParentRealName"] = _parentuserarr.RealName;

                int ParentParentUserId = Int32.Parse(_darr["ParentParentUserId"].ToString());
                var _parentparentuserarr = db.Users.Where(m => m.Id == ParentParentUserId).FirstOrDefault() ?? new Users();
                _darr["ParentParentMakerCode"] = _parentparentuserarr.MakerCode;
                _darr["ParentParentRealName"] = _parentparentuserarr.RealName;

                int SnApplyUserId = Int32.Parse(_darr["SnApplyUserId"].ToString());
                var _snapplyuserarr = db.Users.Where(m => m.Id == SnApplyUserId).FirstOrDefault() ?? new Users();
                _darr["SnApplyMakerCode"] = _snapplyuserarr.MakerCode;
                _darr["SnApplyRealName"] = _snapplyuserarr.RealName;

                int SnStoreId = Int32.Parse(_darr["SnStoreId"].ToString());
                var _storehousearr = db.StoreHouse.Where(m => m.Id == SnStoreId).FirstOrDefault() ?? new StoreHouse();
                _darr["StoreNo"] = _storehousearr.StoreNo;
                _darr["StoreName"] = _storehousearr.StoreName;

                int _SnType = Int32.Parse(_darr["SnType"].ToString());
                if (_SnType == 0) _darr["SnType"] = "购买机具";
                if (_SnType == 1) _darr["SnType"] = "赠送机具";

                int _ActType = Int32.Parse(_darr["ActType"].ToString());
                if (_ActType == 0) _darr["ActType"] = "正常激活";
                if (_ActType == 1) _darr["ActType"] = "首次已激活MPOS";
                if (_ActType == 2) _darr["ActType"] = "首次已激活KPOS";
                if (_ActType == 3) _darr["ActType"] = "循环机划拨激活";

                // The raw id columns are dropped once their names have been filled in, so exported
                // rows carry names instead of these ids; TopUserId, KqMerNo and KqSnNo are not
                // removed.
                _darr.Remove("MerchantId");
                _darr.Remove("UserId");
                _darr.Remove("MerUserId");
                _darr.Remove("ParentUserId");
                _darr.Remove("ParentParentUserId");
                _darr.Remove("SnApplyUserId");
                _darr.Remove("SnStoreId");
            }
            Dictionary<string, object> returnexcelarr = new Dictionary<string, object>();
            // The response carries Status 1, a file name stamped with the current time, the rows
            // under Obj, and under Fields the column keys with their header labels.
            returnexcelarr.Add("Status", "1");
            returnexcelarr.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            returnexcelarr.Add("Obj", _dlist);
            // Each of the 23 keys here must equal a row key written above, because this map pairs
            // row entries with the header text shown for them.
            Dictionary<string, object> _obj = new Dictionary<string, object>();
            _obj.Add("MerchantNo", "商户编号");
            _obj.Add("MerchantName", "商户名称");
            _obj.Add("ActDate", "激活日期");
            _obj.Add("CreateDate", "奖励时间");
            _obj.Add("MakerCode", "奖励创客编号");
            _obj.Add("RealName", "奖励创客名称");
            _obj.Add("MerMakerCode", "直属创客编号");
            _obj.Add("MerRealName", "直属创客名称");
            _obj.Add("ParentMakerCode", "上级创客编码");
            _obj.Add("ParentRealName", "上级创客名称");
            _obj.Add("ParentParentMakerCode", "上上级创客编码");
            _obj.Add("ParentParentRealName", "上上级创客名称");
            _obj.Add("TopMakerCode", "顶级创客编码");
            _obj.Add("TopRealName", "顶级创客名称");
            _obj.Add("KqMerNo", "快钱商户编号");
            _obj.Add("KqSnNo", "快钱SN号");
            _obj.Add("SnType", "机具类型");
            _obj.Add("ActType", "激活类型");
            _obj.Add("StoreNo", "SN仓库编号");
            _obj.Add("StoreName", "SN仓库名称");
            _obj.Add("SnApplyMakerCode", "机具申请创客编号");
            _obj.Add("SnApplyRealName", "机具申请创客姓名");
            _obj.Add("RewardAmount", "奖励金额(元)");
            returnexcelarr.Add("Fields", _obj);

            // The export is logged with "0" as its record id, since it covers many rows rather
            // than one.
            AddSysLog("0", "ActiveReward", "ExportExcel");

            return Json(returnexcelarr);
        }
    }
}

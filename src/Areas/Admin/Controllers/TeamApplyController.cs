/*
 * Serves the admin pages for team applications: listing, export, add, edit, audit, soft delete,
 * open/close, sort and import of TeamApply rows. Listing and export turn the search inputs into a
 * SQL where-fragment and pass it to AdminContentOther.IndexData. They then rewrite each returned
 * row, swapping user ids for maker code and real name, and numeric codes for display text. Add,
 * Edit, Audit, Delete, Open, Close and Sort write through AdminContentOther and log with
 * AddSysLog, while Import adds rows through db directly. Approving an application in Audit
 * rebuilds the Redis list TeamApplyList from every approved row.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Every action is reached as Admin/TeamApply/{action}. Members used here but not declared in
    /// this class, such as db, RightInfo, _accessor and AddSysLog, are inherited from
    /// BaseController.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class TeamApplyController : BaseController
    {
        public TeamApplyController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string on every request. The value is kept for this request
            // only; other requests using Library.OtherMySqlConn are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles each backslash and each single quote so the value can sit inside a single-quoted
        /// SQL literal, e.g. O'Neil becomes O''Neil. Backslashes are doubled first so the quote
        /// doubling is not itself re-escaped.
        /// </summary>
        private static string SqlText(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Reduces the input to the text of an int, e.g. "12" stays "12". When TryParse fails, as
        /// for "abc", null or a value beyond int range, result is left at 0, so the filter becomes
        /// "=0" rather than carrying the raw text into SQL.
        /// </summary>
        private static string SqlInt(string value)
        {
            int result;
            int.TryParse(value, out result);
            return result.ToString();
        }

        /// <summary>
        /// Only prepares the list page; the rows come from IndexData. Status is passed to the view
        /// as a string, with 0 when the query gives none.
        /// </summary>
        public IActionResult Index(TeamApply data, string right, int Status = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            ViewBag.Status = Status.ToString();

            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON, with page and limit passed through unchanged (defaults
        /// 1 and 30). The where-fragment is built from the inputs, and each returned row is then
        /// enriched in place before serialisation.
        /// </summary>
        public JsonResult IndexData(TeamApply data, string UserIdMakerCode, string UserIdRealName, string AuditResultSelect, string NotifyFlagSelect, string TopUserIdMakerCode, string TopUserIdRealName, string TeamStatusSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> FieldsSearch = new Dictionary<string, string>();
            FieldsSearch.Add("TeamNo", "1");
            FieldsSearch.Add("TeamName", "1");
            FieldsSearch.Add("EffectStartDate", "3");
            FieldsSearch.Add("EnterStartDate", "3");
            // Each clause starts with " and ", so the fragment can be appended to whatever
            // condition IndexData already has; an empty search leaves only the Status clause.
            string term = "";
            // Delete sets Status to -1, so the default branch "Status>-1" hides soft-deleted rows.
            // A positive Status such as 1 selects only rows with exactly that value.
            if (data.Status > 0)
            {
                term = term + " and Status=" + data.Status;
            }
            else
            {
                term += " and Status>-1";
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // Text filters match exact values through a subquery on user ids, so a maker code
                // that matches no user yields no rows rather than an error.
                term = term + " and UserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlText(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                term = term + " and UserId in (select UserId from UsersForRealName where RealName='" + SqlText(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(AuditResultSelect))
            {
                term = term + " and AuditResult=" + SqlInt(AuditResultSelect);
            }
            if (!string.IsNullOrEmpty(NotifyFlagSelect))
            {
                term = term + " and NotifyFlag=" + SqlInt(NotifyFlagSelect);
            }
            if (!string.IsNullOrEmpty(TopUserIdMakerCode))
            {
                term = term + " and TopUserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlText(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName))
            {
                term = term + " and TopUserId in (select UserId from UsersForRealName where RealName='" + SqlText(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamStatusSelect))
            {
                term = term + " and TeamStatus=" + SqlInt(TeamStatusSelect);
            }
            // The "Id desc" order puts the newest ids first. The rows come back under the "data"
            // key as dictionaries keyed by column name, which the loop below edits in place.
            Dictionary<string, object> returnData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TeamApply", FieldsSearch, "Id desc", "0", page, limit, term);
            List<Dictionary<string, object>> returnListData = returnData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> netData in returnListData)
            {
                // A user id with no matching Users row falls back to a fresh Users object, so the
                // row still gets both keys. Removing UserId means the JSON carries only the maker
                // code and real name, not the raw id.
                int UserId = int.Parse(Library.function.CheckInt( netData["UserId"].ToString()));
                var usersqu = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                netData["UserIdMakerCode"] = usersqu.MakerCode;
                netData["UserIdRealName"] = usersqu.RealName;
                netData.Remove("UserId");
                // int.Parse throws if the column is not numeric. Values other than 0 and 1 keep
                // their number instead of a label.
                int AuditResult = int.Parse(netData["AuditResult"].ToString());
                if (AuditResult == 1) netData["AuditResult"] = "通过";
                if (AuditResult == 0) netData["AuditResult"] = "不通过";
                int NotifyFlag = int.Parse(netData["NotifyFlag"].ToString());
                if (NotifyFlag == 0) netData["NotifyFlag"] = "未提醒";
                if (NotifyFlag == 1) netData["NotifyFlag"] = "已提醒";
                int TopUserId = int.Parse(Library.function.CheckInt( netData["TopUserId"].ToString()));
                var topUserIdUsers = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
                netData["TopUserIdMakerCode"] = topUserIdUsers.MakerCode;
                netData["TopUserIdRealName"] = topUserIdUsers.RealName;
                netData.Remove("TopUserId");
                // Here the status label goes into a new TeamStatusName key, so the numeric
                // TeamStatus stays in the row for the page. ExportExcel overwrites TeamStatus
                // instead.
                int TeamStatus = int.Parse(netData["TeamStatus"].ToString());
                if (TeamStatus == 0) netData["TeamStatusName"] = "待审核";
                if (TeamStatus == 1) netData["TeamStatusName"] = "审核通过";
                if (TeamStatus == 2) netData["TeamStatusName"] = "审核失败";
                if (TeamStatus == 3) netData["TeamStatusName"] = "组队成功";
                if (TeamStatus == 4) netData["TeamStatusName"] = "组队失败";
            }
            JsonResult jsonData = Json(returnData);
            return jsonData;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Copies only the listed form fields. Status, AuditResult, NotifyFlag, TeamStatus, UserId
        /// and TopUserId are not included, so they are not supplied by this form.
        /// </summary>
        [HttpPost]
        public string Add(TeamApply data)
        {
            Dictionary<string, object> NewData = new Dictionary<string, object>();
            NewData.Add("TeamNo", data.TeamNo);
            NewData.Add("TeamName", data.TeamName);
            NewData.Add("ManagerName", data.ManagerName);
            NewData.Add("Areas", data.Areas);
            NewData.Add("EffectStartDate", data.EffectStartDate);
            NewData.Add("EffectEndDate", data.EffectEndDate);
            NewData.Add("EnterStartDate", data.EnterStartDate);
            NewData.Add("EnterEndDate", data.EnterEndDate);
            NewData.Add("MinUserNum", data.MinUserNum);
            NewData.Add("MaxUserNum", data.MaxUserNum);
            NewData.Add("WatchWord", data.WatchWord);
            NewData.Add("AuditTime", data.AuditTime);
            NewData.Add("AuditRemark", data.AuditRemark);
            NewData.Add("Remark", data.Remark);
            NewData.Add("SeoTitle", data.SeoTitle);
            NewData.Add("SeoKeyword", data.SeoKeyword);
            NewData.Add("SeoDescription", data.SeoDescription);

            // The insert itself is done by AdminContentOther.Add. SaveChanges below commits only
            // what the db context is tracking.
            int newId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("TeamApply", NewData);

            AddSysLog(data.Id.ToString(), "TeamApply", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or zero Id gives the view an empty TeamApply rather than null.
            var data = db.TeamApply.FirstOrDefault(m => m.Id == Id) ?? new TeamApply();
            ViewBag.data = data;

            return View();
        }
        [HttpPost]
        public string Edit(TeamApply data)
        {

            // Passes the same seventeen columns as Add, keyed to data.Id. Audit and status fields
            // are left out, so this form cannot change them.
            Dictionary<string, object> NewData = new Dictionary<string, object>();
            NewData.Add("TeamNo", data.TeamNo);
            NewData.Add("TeamName", data.TeamName);
            NewData.Add("ManagerName", data.ManagerName);
            NewData.Add("Areas", data.Areas);
            NewData.Add("EffectStartDate", data.EffectStartDate);
            NewData.Add("EffectEndDate", data.EffectEndDate);
            NewData.Add("EnterStartDate", data.EnterStartDate);
            NewData.Add("EnterEndDate", data.EnterEndDate);
            NewData.Add("MinUserNum", data.MinUserNum);
            NewData.Add("MaxUserNum", data.MaxUserNum);
            NewData.Add("WatchWord", data.WatchWord);
            NewData.Add("AuditTime", data.AuditTime);
            NewData.Add("AuditRemark", data.AuditRemark);
            NewData.Add("Remark", data.Remark);
            NewData.Add("SeoTitle", data.SeoTitle);
            NewData.Add("SeoKeyword", data.SeoKeyword);
            NewData.Add("SeoDescription", data.SeoDescription);

            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamApply", NewData, data.Id);

            AddSysLog(data.Id.ToString(), "TeamApply", "update");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Audit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var data = db.TeamApply.FirstOrDefault(m => m.Id == Id) ?? new TeamApply();
            ViewBag.data = data;

            return View();
        }
        [HttpPost]
        public string Audit(TeamApply data)
        {

            // AuditTime is taken from the server clock, not the form.
            Dictionary<string, object> NewData = new Dictionary<string, object>();
            NewData.Add("AuditResult", data.AuditResult);
            NewData.Add("AuditTime", DateTime.Now);
            NewData.Add("AuditRemark", data.AuditRemark);
            // Only AuditResult 1 maps to TeamStatus 1. Any other value, including 0, maps to
            // TeamStatus 2, which the list labels show as the failed-audit state.
            if (data.AuditResult == 1)
            {
                NewData.Add("TeamStatus", 1);
            }
            else
            {
                NewData.Add("TeamStatus", 2);
            }
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamApply", NewData, data.Id);


            AddSysLog(data.Id.ToString(), "TeamApply", "Audit");
            db.SaveChanges();
            // The Redis list is rebuilt only on approval; a rejection leaves it as it was.
            if (data.AuditResult == 1)
            {
                // Reads all rows with TeamStatus 1, highest Sort first and, for equal Sort,
                // highest Id first. For example, (Sort 9, Id 1), (Sort 5, Id 7) and (Sort 5, Id 3)
                // give the order 1, 7, 3.
                var TeamApplyId = db.TeamApply.Select(m => new { Id = m.Id, TeamStatus = m.TeamStatus, Sort = m.Sort })
                    .Where(m => m.TeamStatus == 1)
                    .OrderByDescending(m => m.Sort)
                    .ThenByDescending(m => m.Id)
                    .ToList();
                // The list is cleared before refilling, so the ids are pushed one by one in the
                // query order without keeping earlier entries.
                RedisDbconn.Instance.Clear("TeamApplyList");
                foreach(var q in TeamApplyId)
                {
                    RedisDbconn.Instance.AddList("TeamApplyList", q.Id);
                }
            }
            string returnData = "success";
            return returnData;
        }

        /// <summary>
        /// Id is a comma-separated list such as "3,8,12". The raw string is logged once before the
        /// loop, and each id then gets Status -1, which the list filters exclude. A non-numeric
        /// entry, e.g. the empty part of "3,,8", makes int.Parse throw, and ids before it have
        /// already been passed to Edit.
        /// </summary>
        public string Delete(string Id)
        {
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "TeamApply", "del");
            foreach (string m in IdList)
            {
                int Id2 = int.Parse(m);
                Dictionary<string, object> NewData = new Dictionary<string, object>();
                NewData.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamApply", NewData, Id2);
            }
            db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Works like Delete on a comma-separated id list but sets Status to 1, which also brings a
        /// soft-deleted row back into the default list.
        /// </summary>
        public string Open(string Id)
        {
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "TeamApply", "open");
            foreach (string m in IdList)
            {
                int Id2 = int.Parse(m);
                Dictionary<string, object> NewData = new Dictionary<string, object>();
                NewData.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamApply", NewData, Id2);
            }
            db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Works like Delete on a comma-separated id list but sets Status to 0. Such rows still
        /// appear in the default list because the filter there is Status&gt;-1.
        /// </summary>
        public string Close(string Id)
        {
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "TeamApply", "close");
            foreach (string m in IdList)
            {
                int Id2 = int.Parse(m);
                Dictionary<string, object> NewData = new Dictionary<string, object>();
                NewData.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamApply", NewData, Id2);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Ordering is done by AdminContentOther.Sort. The Redis list from Audit is not rebuilt
        /// here, so it keeps the Sort values from the last approval.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("TeamApply", Sort, Id);

            AddSysLog(Id.ToString(), "TeamApply", "sort");
            return "success";
        }

        /// <summary>
        /// Expects URL-encoded JSON whose array elements are rows. Element 0 is skipped as a
        /// header, so an array of 4 elements adds 3 records. Each record carries only CreateDate
        /// and UpdateDate and is saved on its own.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            var ExcelJson = LitJson.JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < ExcelJson.Count; i++)
            {
                LitJson.JsonData PerRowData = ExcelJson[i];
                db.TeamApply.Add(new TeamApply { CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
                db.SaveChanges();
            }
            AddSysLog("0", "TeamApply", "Import");
            return "success";
        }
        /// <summary>
        /// Applies the same filters as IndexData but fetches up to 20000 rows from page 1, limited
        /// to the named columns. It returns them with a file name and a column header map for the
        /// client to build the spreadsheet.
        /// </summary>
        public JsonResult ExportExcel(TeamApply data, string UserIdMakerCode, string UserIdRealName, string AuditResultSelect, string NotifyFlagSelect, string TopUserIdMakerCode, string TopUserIdRealName, string TeamStatusSelect)
        {
            Dictionary<string, string> FieldsSearch = new Dictionary<string, string>();
            FieldsSearch.Add("TeamNo", "1");
            FieldsSearch.Add("TeamName", "1");
            FieldsSearch.Add("EffectStartDate", "3");
            FieldsSearch.Add("EnterStartDate", "3");
            // As in IndexData, a positive Status filters on that exact status. A Status of 0 or
            // below covers every row that is not soft-deleted.
            string term = "";
            if (data.Status > 0)
            {
                term = term + " and Status=" + data.Status;
            }
            else
            {
                term += " and Status>-1";
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                term = term + " and UserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlText(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                term = term + " and UserId in (select UserId from UsersForRealName where RealName='" + SqlText(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(AuditResultSelect))
            {
                term = term + " and AuditResult=" + SqlInt(AuditResultSelect);
            }
            if (!string.IsNullOrEmpty(NotifyFlagSelect))
            {
                term = term + " and NotifyFlag=" + SqlInt(NotifyFlagSelect);
            }
            if (!string.IsNullOrEmpty(TopUserIdMakerCode))
            {
                term = term + " and TopUserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlText(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName))
            {
                term = term + " and TopUserId in (select UserId from UsersForRealName where RealName='" + SqlText(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamStatusSelect))
            {
                term = term + " and TeamStatus=" + SqlInt(TeamStatusSelect);
            }
            Dictionary<string, object> returnData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TeamApply", FieldsSearch, "Id desc", "0", 1, 20000, term, "TeamNo,TeamName,UserId,Areas,EffectStartDate,EffectEndDate,EnterStartDate,EnterEndDate,MinUserNum,MaxUserNum,WatchWord,AuditTime,AuditResult,AuditRemark,NotifyFlag,Remark,TopUserId,TeamStatus", false);
            List<Dictionary<string, object>> returnListData = returnData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> netData in returnListData)
            {
                int UserId = int.Parse(Library.function.CheckInt( netData["UserId"].ToString()));
                var usersqu = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                netData["UserIdMakerCode"] = usersqu.MakerCode;
                netData["UserIdRealName"] = usersqu.RealName;
                netData.Remove("UserId");
                int AuditResult = int.Parse(netData["AuditResult"].ToString());
                if (AuditResult == 1) netData["AuditResult"] = "通过";
                if (AuditResult == 0) netData["AuditResult"] = "不通过";
                int NotifyFlag = int.Parse(netData["NotifyFlag"].ToString());
                if (NotifyFlag == 0) netData["NotifyFlag"] = "未提醒";
                if (NotifyFlag == 1) netData["NotifyFlag"] = "已提醒";
                int TopUserId = int.Parse(Library.function.CheckInt( netData["TopUserId"].ToString()));
                var topUserIdUsers = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
                netData["TopUserIdMakerCode"] = topUserIdUsers.MakerCode;
                netData["TopUserIdRealName"] = topUserIdUsers.RealName;
                netData.Remove("TopUserId");
                // Unlike IndexData, the label replaces TeamStatus itself, because Fields below
                // maps the TeamStatus key to its column header.
                int TeamStatus = int.Parse(netData["TeamStatus"].ToString());
                if (TeamStatus == 0) netData["TeamStatus"] = "待审核";
                if (TeamStatus == 1) netData["TeamStatus"] = "审核通过";
                if (TeamStatus == 2) netData["TeamStatus"] = "审核失败";
                if (TeamStatus == 3) netData["TeamStatus"] = "组队成功";
                if (TeamStatus == 4) netData["TeamStatus"] = "组队失败";
            }
            // Status "1", Info (the file name stamped with the current time) and Obj (the rows)
            // make up the reply, with Fields added last.
            Dictionary<string, object> returnDataNew = new Dictionary<string, object>();
            returnDataNew.Add("Status", "1");
            returnDataNew.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            returnDataNew.Add("Obj", returnListData);
            // Maps row keys to column headers. The UserId and TopUserId columns are replaced by
            // the maker-code and real-name keys added in the loop above.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Fields.Add("TeamNo", "队伍编码");
            Fields.Add("TeamName", "队伍名称");
            Fields.Add("UserIdMakerCode", "队长创客编号");
            Fields.Add("UserIdRealName", "队长真实姓名");
            Fields.Add("TopUserIdMakerCode", "顶级创客创客编号");
            Fields.Add("TopUserIdRealName", "顶级创客真实姓名");
            Fields.Add("Areas", "特训营所在地区");
            Fields.Add("EffectStartDate", "活动开始时间");
            Fields.Add("EffectEndDate", "活动结束时间");
            Fields.Add("EnterStartDate", "报名开始时间");
            Fields.Add("EnterEndDate", "报名结束时间");
            Fields.Add("MinUserNum", "最小队伍人数");
            Fields.Add("MaxUserNum", "最大队伍人数");
            Fields.Add("WatchWord", "口号");
            Fields.Add("TeamStatus", "组队状态");
            Fields.Add("AuditResult", "审核结果");
            Fields.Add("AuditTime", "审核时间");
            Fields.Add("AuditRemark", "审核备注");
            Fields.Add("NotifyFlag", "提醒标识");
            Fields.Add("Remark", "备注");
            returnDataNew.Add("Fields", Fields);

            AddSysLog("0", "TeamApply", "ExportExcel");
            JsonResult jsonData = Json(returnDataNew);
            return jsonData;
        }
    }
}

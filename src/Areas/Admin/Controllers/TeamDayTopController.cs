/*
 * Serves the admin list, export, add, edit, status, sort and import endpoints for TeamDayTop
 * records. IndexData and ExportExcel build the same SQL filter from optional maker-code,
 * real-name, team-number and team-name inputs and pass it to AdminContentOther.IndexData. They
 * then replace each row's TopUserId, TeamId and TeamUserId with display fields looked up through
 * db. Writes go through AdminContentOther (Add, Edit, Sort) or directly through db (Import), with
 * AddSysLog recording each action. Delete, Open and Close differ only in the Status value they
 * write: -1, 1 and 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Microsoft.AspNetCore.Http;

namespace MySystem.Areas.Admin.Controllers
{
	/// <summary>
	/// TeamDayTop团队每日到帐TOP10
	/// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class TeamDayTopController : BaseController
    {
        /// <summary>
        /// Hands the accessor, logger and settings to BaseController; _accessor, db, RightInfo and
        /// AddSysLog used below are inherited members.
        /// </summary>
        public TeamDayTopController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This request's connection string is set on every controller construction; other
            // requests using OtherMySqlConn keep their own value.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
		public IActionResult Index(TeamDayTop data, string right)
        {
            // Add and Edit set the same two ViewBag values, so all three views receive the
            // permission info the same way.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        //数据转换
        public JsonResult IndexData(TeamDayTop data, string TopUserIdMakerCode, string TopUserIdRealName, string TeamIdTeamNo, string TeamIdTeamName, string TeamUserIdMakerCode, string TeamUserIdRealName, int page = 1, int limit = 30)
        {
			// Order and the fixed "Id desc" string are both passed to IndexData, which decides how
			// they are applied.
			Dictionary<string, string> Order = new Dictionary<string, string>();
            Order.Add("TeamStartDate","3");
            // Starting from Status>-1 hides rows that Delete set to -1 while keeping open (1) and
            // closed (0) ones. Each non-empty filter appends another AND ... IN subquery, so
            // filters combine; e.g. TeamIdTeamNo "A1" adds: and TeamId in (select TeamId from
            // TeamApplyForTeamNo where TeamNo='A1').
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(TopUserIdMakerCode)){
                // Values pass through EscapeSql before being quoted, so a name like O'Neil becomes
                // 'O''Neil' in the SQL text.
                strWhere += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName)){
                strWhere += " and TopUserId in (select UserId from UsersForRealName where RealName='" + EscapeSql(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamNo)){
                strWhere += " and TeamId in (select TeamId from TeamApplyForTeamNo where TeamNo='" + EscapeSql(TeamIdTeamNo) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamName)){
                strWhere += " and TeamId in (select TeamId from TeamApplyForTeamName where TeamName='" + EscapeSql(TeamIdTeamName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamUserIdMakerCode)){
                strWhere += " and TeamUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(TeamUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TeamUserIdRealName)){
                strWhere += " and TeamUserId in (select UserId from UsersForRealName where RealName='" + EscapeSql(TeamUserIdRealName) + "')";
            }
            // The returned dictionary holds the requested page of rows under "data"; page and
            // limit default to 1 and 30.
            Dictionary<string, object> Data = new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("TeamDayTop", Order, "Id desc", "0", page, limit, strWhere);
                    List<Dictionary<string, object>> lstData = Data["data"] as List<Dictionary<string, object>>;
                    // Each row costs three db lookups, one per id column, so a page of 30 rows
                    // makes 90 queries.
                    foreach (Dictionary<string, object> row in lstData)
                    {
                        // A user id with no Users row yields a new empty Users, so the two name
                        // fields get that object's default values instead of the call failing.
                        int TopUserId = int.Parse(Library.function.CheckInt(row["TopUserId"].ToString()));
                        var UsersTopUserIdObj = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                        row["TopUserIdMakerCode"] = UsersTopUserIdObj.MakerCode;
                        row["TopUserIdRealName"] = UsersTopUserIdObj.RealName;
                        // The raw id key is dropped after its names are added, so the JSON carries
                        // the MakerCode/RealName columns in its place; TeamId and TeamUserId
                        // follow the same pattern.
                        row.Remove("TopUserId");

                        int TeamId = int.Parse(Library.function.CheckInt(row["TeamId"].ToString()));
                        // TeamId is resolved against TeamApply for the team number and name.
                        var TeamApplyTeamIdObj = db.TeamApply.Where(m => m.Id == TeamId).FirstOrDefault() ?? new TeamApply();
                        row["TeamIdTeamNo"] = TeamApplyTeamIdObj.TeamNo;
                        row["TeamIdTeamName"] = TeamApplyTeamIdObj.TeamName;
                        row.Remove("TeamId");

                        int TeamUserId = int.Parse(Library.function.CheckInt(row["TeamUserId"].ToString()));
                        var UsersTeamUserIdObj = db.Users.Where(m => m.Id == TeamUserId).FirstOrDefault() ?? new Users();
                        row["TeamUserIdMakerCode"] = UsersTeamUserIdObj.MakerCode;
                        row["TeamUserIdRealName"] = UsersTeamUserIdObj.RealName;
                        row.Remove("TeamUserId");
                    }

            // The whole Data dictionary is serialized, so IndexData's other entries travel
            // alongside the rewritten rows.
            JsonResult result = Json(Data);
            return result;
        }
		public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
		[HttpPost]
        public string Add(TeamDayTop data)
        {
            // Only the three SEO fields are sent to AdminContentOther.Add; other posted TeamDayTop
            // properties are not written here.
            Dictionary<string, object> ContentData = new Dictionary<string, object>();
            ContentData.Add("SeoTitle", data.SeoTitle);
            ContentData.Add("SeoKeyword", data.SeoKeyword);
            ContentData.Add("SeoDescription", data.SeoDescription);
            int Status = new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Add("TeamDayTop", ContentData, 0);
            AddSysLog(data.Id.ToString(), "TeamDayTop", "add");
            db.SaveChanges();
            return "success";
        }

		public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Id defaults to 0; when no TeamDayTop has the given Id, the view gets a new empty
            // TeamDayTop rather than null.
            var TeamDayTopData = db.TeamDayTop.Where(m => m.Id == Id).FirstOrDefault() ?? new TeamDayTop();
            ViewBag.data=TeamDayTopData;
            return View();
        }
		[HttpPost]
        public string Edit(TeamDayTop data)
        {
            // As in Add, only the SEO fields are written, to the row identified by data.Id.
            Dictionary<string, object> ContentData = new Dictionary<string, object>();
            ContentData.Add("SeoTitle", data.SeoTitle);
            ContentData.Add("SeoKeyword", data.SeoKeyword);
            ContentData.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("TeamDayTop", ContentData, data.Id);
            AddSysLog(data.Id.ToString(), "TeamDayTop", "update");
            db.SaveChanges();
            return "success";
        }
		public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7", giving one Edit per id that sets Status
            // to -1, which IndexData and ExportExcel then filter out. The log entry is written
            // once with the whole list before any edit.
            string[] ids = Id.Split(',');
            AddSysLog(Id,"TeamDayTop", "del");
            foreach (string _id in ids)
            {
                // A blank or non-numeric entry throws here, after the log call and after earlier
                // ids in the list were already edited.
                int id = int.Parse(_id);
                Dictionary<string, object> Children = new Dictionary<string, object>();
                Children.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("TeamDayTop", Children, id);
            }
            db.SaveChanges();
            return "success";
        }
        public string Open(string Id)
        {
            // Same flow as Delete, but writes Status 1 for each listed id.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "TeamDayTop", "open");
			foreach (string _id in ids)
            {
                int id = int.Parse(_id);
                Dictionary<string, object> Children = new Dictionary<string, object>();
                Children.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("TeamDayTop", Children, id);
            }
            db.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            // Same flow as Delete, but writes Status 0; closed rows still pass the Status>-1
            // filter and stay listed.
            string[] ids = Id.Split(',');
			AddSysLog(Id, "TeamDayTop", "close");
            foreach (string _id in ids)
            {
				int id = int.Parse(_id);
                Dictionary<string, object> Children = new Dictionary<string, object>();
                Children.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("TeamDayTop", Children, id);
            }
            db.SaveChanges();
            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value for one row to AdminContentOther.Sort; unlike the status
            // methods, no db.SaveChanges follows.
            new Library.AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Sort("TeamDayTop", Sort, Id);
            AddSysLog(Id.ToString(), "TeamDayTop", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded; once decoded, LitJson parses it into an indexable
            // array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            var data = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so element 0 is never imported. Each iteration saves on its
            // own, so records added before an exception stay saved.
            for (var i = 1; i < data.Count; i++)
            {
                var row = data[i];
                  db.TeamDayTop.Add(new TeamDayTop() {
                                CreateDate=DateTime.Now,
									UpdateDate=DateTime.Now,
                  });

                  db.SaveChanges();
              }
              // Logged once with id "0" after the loop rather than per record.
              AddSysLog("0", "TeamDayTop", "Import");
              return "success";
        }
        public JsonResult ExportExcel(TeamDayTop data, string TopUserIdMakerCode, string TopUserIdRealName, string TeamIdTeamNo, string TeamIdTeamName, string TeamUserIdMakerCode, string TeamUserIdRealName)
        {
			Dictionary<string, string> Order = new Dictionary<string, string>();
            Order.Add("TeamStartDate","3");
            // The filter is built exactly as in IndexData; a filter added to one method must be
            // added to the other for exports to match the list.
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(TopUserIdMakerCode)){
                strWhere += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName)){
                strWhere += " and TopUserId in (select UserId from UsersForRealName where RealName='" + EscapeSql(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamNo)){
                strWhere += " and TeamId in (select TeamId from TeamApplyForTeamNo where TeamNo='" + EscapeSql(TeamIdTeamNo) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamName)){
                strWhere += " and TeamId in (select TeamId from TeamApplyForTeamName where TeamName='" + EscapeSql(TeamIdTeamName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamUserIdMakerCode)){
                strWhere += " and TeamUserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(TeamUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TeamUserIdRealName)){
                strWhere += " and TeamUserId in (select UserId from UsersForRealName where RealName='" + EscapeSql(TeamUserIdRealName) + "')";
            }
            // Fetches page 1 with a limit of 20000, so at most 20000 rows are exported, restricted
            // to the six named columns.
            Dictionary<string, object> Data = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TeamDayTop", Order, "Id desc", "0", 1, 20000, strWhere, "TopUserId,TeamId,TeamUserId,TeamStartDate,TeamEndDate,TeamActMerNum", false); 
            List<Dictionary<string, object>> lstData = Data["data"] as List<Dictionary<string, object>> ;
            // Same id-to-name rewrite as IndexData, so exported rows carry names instead of ids.
            foreach (Dictionary<string, object> row in lstData)
            {
                int TopUserId = int.Parse(Library.function.CheckInt(row["TopUserId"].ToString()));
                var UsersTopUserIdObj = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                row["TopUserIdMakerCode"] = UsersTopUserIdObj.MakerCode;
                row["TopUserIdRealName"] = UsersTopUserIdObj.RealName;
                row.Remove("TopUserId");

                int TeamId = int.Parse(Library.function.CheckInt(row["TeamId"].ToString()));
                var TeamApplyTeamIdObj = db.TeamApply.Where(m => m.Id == TeamId).FirstOrDefault() ?? new TeamApply();
                row["TeamIdTeamNo"] = TeamApplyTeamIdObj.TeamNo;
                row["TeamIdTeamName"] = TeamApplyTeamIdObj.TeamName;
                row.Remove("TeamId");

                int TeamUserId = int.Parse(Library.function.CheckInt(row["TeamUserId"].ToString()));
                var UsersTeamUserIdObj = db.Users.Where(m => m.Id == TeamUserId).FirstOrDefault() ?? new Users();
                row["TeamUserIdMakerCode"] = UsersTeamUserIdObj.MakerCode;
                row["TeamUserIdRealName"] = UsersTeamUserIdObj.RealName;
                row.Remove("TeamUserId");
            }
            Dictionary<string,object> Result=new Dictionary<string, object>();
            Result.Add("Status", "1");
            // Info is the export file name, stamped with the current time in yyyy-MM-ddTHH:mm:ss
            // form; Obj carries the rewritten rows.
            Result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Result.Add("Obj", lstData);
            // Maps each row key to its column header. TeamStartDate, TeamEndDate and TeamActMerNum
            // keep the raw keys selected in the query, while the other six use keys added in the
            // loop above.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
                    Fields.Add("TopUserIdMakerCode", "顶级创客编号");
                    Fields.Add("TopUserIdRealName", "顶级创客姓名");
                    Fields.Add("TeamIdTeamNo", "队伍编码");
                    Fields.Add("TeamIdTeamName", "队伍名称");
                    Fields.Add("TeamUserIdMakerCode", "团队长创客编号");
                    Fields.Add("TeamUserIdRealName", "团队长创客姓名");
                    Fields.Add("TeamStartDate", "队伍开始时间");
                    Fields.Add("TeamEndDate", "队伍结束时间");
                    Fields.Add("TeamActMerNum", "激活商户数");
            Result.Add("Fields", Fields);
            AddSysLog("0", "TeamDayTop", "ExportExcel");
            JsonResult result = Json(Result);
            return result;//返回Excel导出信息
        }

        /// <summary>
        /// Doubles each backslash, then each single quote; e.g. a\'b becomes a\\''b. A null value
        /// would throw, but every caller checks string.IsNullOrEmpty first.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
	}
}

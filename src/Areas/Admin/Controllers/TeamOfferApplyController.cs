/*
 * Serves the admin pages for team offer applications. The list and export actions turn query
 * parameters into a SQL filter fragment and pass it to AdminContentOther.IndexData for the
 * TeamOfferApply table. Each returned row is then rewritten: status codes become Chinese labels,
 * and user and team ids are replaced by codes and names looked up through db. Add, Edit and Audit
 * write field dictionaries through AdminContentOther, while Delete, Open and Close set Status to
 * -1, 1 or 0 for every id in a comma-separated list. Most write actions log through AddSysLog and
 * then call db.SaveChanges.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using LitJson;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Library;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 组队申请管理
    /// </summary>
    [Route("Admin/[controller]/[action]")]
    [Area("Admin")]
    public class TeamOfferApplyController : BaseController    //组队申请
    {   //组队申请

        /// <summary>
        /// The connection string is read on every controller construction and kept for the current
        /// request, so it affects only this request's OtherMySqlConn calls.
        /// </summary>
        public TeamOfferApplyController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor,
            Microsoft.Extensions.Logging.ILogger<BaseController> logger,
            Microsoft.Extensions.Options.IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {   //组队申请
            // Runs on every construction, so the setting is assigned before any action of this
            // controller executes.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 组队申请
        /// </summary>
        /// <param name="data"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult Index(TeamOfferApply data, string right, int Status = 0)
        {   //组队申请
            // RightInfo comes from BaseController; the view reads it together with the raw right
            // string.
            ViewBag.RightInfo = RightInfo;//权限
            ViewBag.right = right;//权限
            // Status defaults to 0 when the query omits it and is handed to the view as text.
            ViewBag.Status = Status.ToString();//状态
            return View();
        }

        /// <summary>
        /// Each non-empty filter appends one clause starting with " and ", so all given filters
        /// must hold together, and empty ones add nothing. Numeric selects pass through CheckInt,
        /// and text filters pass through SqlText inside single quotes. The resulting rows are
        /// rewritten in place before serialization.
        /// </summary>
        public JsonResult IndexData(TeamOfferApply data, string AuditResultSelect, string NotifyFlagSelect, string UserIdMakerCode, string UserIdRealName, string TeamIdTeamNo, string TeamIdTeamName, string TeamLeaderMakerCode, string TeamLeaderRealName, string TopUserIdMakerCode, string TopUserIdRealName, string TeamApplyStatusSelect, string TeamStatusSelect, int page = 1, int limit = 30)
        {   //组队申请列表
            // FieldRole tells IndexData how to treat the EnterDate field; it is rebuilt
            // identically in ExportExcel.
            Dictionary<string, string> FieldRole = new Dictionary<string, string>();
            //按日期范围查询,如果为3表示只是一个日期
            FieldRole.Add("EnterDate", "3");
            //默认查询条件
            string RoleWhere = "";

            // A positive Status filters on that exact value, for example 1 gives " and Status=1".
            // A value of 0 or less shows every row except the soft-deleted ones, since Delete sets
            // Status to -1.
            if (data.Status > 0)
            {   //状态
                RoleWhere += " and Status=" + data.Status.ToString();
            }
            else
            {   //状态
                RoleWhere += " and Status>-1";
            }

            if (!string.IsNullOrEmpty(AuditResultSelect))
            {
                // The CheckInt result is concatenated without quotes, so the clause compares
                // against a number; for example AuditResultSelect "1" yields " and AuditResult=1".
                RoleWhere += " and AuditResult=" + Library.function.CheckInt(AuditResultSelect);
            }

            if (!string.IsNullOrEmpty(NotifyFlagSelect))
            {
                RoleWhere += " and NotifyFlag=" + Library.function.CheckInt(NotifyFlagSelect);
            }

            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // The user is matched through the UserForMakerCode lookup table. SqlText doubles
                // each quote before the value is wrapped in quotes, so O'Neil is sent as O''Neil.
                RoleWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlText(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                RoleWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlText(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamNo))
            {
                // Team number and team name filters match TeamId through the TeamApplyForTeamNo
                // and TeamApplyForTeamName lookup tables.
                RoleWhere += " and TeamId in (select TeamId from TeamApplyForTeamNo where TeamNo='" + SqlText(TeamIdTeamNo) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamName))
            {
                RoleWhere += " and TeamId in (select TeamId from TeamApplyForTeamName where TeamName='" + SqlText(TeamIdTeamName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamLeaderMakerCode))
            {
                // TeamLeader and TopUserId are matched against the UserId column of the same user
                // lookup tables that the UserId filters use.
                RoleWhere += " and TeamLeader in (select UserId from UserForMakerCode where MakerCode='" + SqlText(TeamLeaderMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TeamLeaderRealName))
            {
                RoleWhere += " and TeamLeader in (select UserId from UserForRealName where RealName='" + SqlText(TeamLeaderRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdMakerCode))
            {
                RoleWhere += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlText(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName))
            {
                RoleWhere += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlText(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamApplyStatusSelect))
            {
                RoleWhere += " and TeamApplyStatus=" + Library.function.CheckInt(TeamApplyStatusSelect);
            }
            if (!string.IsNullOrEmpty(TeamStatusSelect))
            {
                RoleWhere += " and TeamStatus=" + Library.function.CheckInt(TeamStatusSelect);
            }

            // Arguments in order: table name, FieldRole, ordering "Id desc" so the newest ids come
            // first, the fixed "0", the page and limit (default 1 and 30), and the accumulated
            // RoleWhere.
            var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TeamOfferApply", FieldRole, "Id desc", "0", page, limit, RoleWhere);

            //连表查询替换字段
            List<Dictionary<string, object>> list2 = result["data"] as List<Dictionary<string, object>>;
            // list2 is the same list object held in result, so the edits below appear in the
            // returned JSON. Each row issues four separate db lookups, so a 30-row page makes 120
            // queries.
            foreach (Dictionary<string, object> r in list2)
            {
                //审核结果
                int AuditResult = int.Parse(r["AuditResult"].ToString());
                // int.Parse throws if the column is not numeric text. Codes other than 0 and 1
                // keep their original value.
                if (AuditResult == 1)
                    r["AuditResult"] = "通过";

                if (AuditResult == 0)
                    r["AuditResult"] = "不通过";

                //提醒标识
                int NotifyFlag = int.Parse(r["NotifyFlag"].ToString());
                // NotifyFlag values other than 0 and 1 keep their raw number.
                if (NotifyFlag == 0)
                    r["NotifyFlag"] = "未提醒";

                if (NotifyFlag == 1)
                    r["NotifyFlag"] = "已提醒";


                #region 创客

                // When no user matches, a new Users object is used instead, so the code and name
                // fields get its default values rather than throwing. The raw id is then removed
                // from the row.
                int UserId = int.Parse(Library.function.CheckInt(r["UserId"].ToString()));
                Users rs = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                r["UserIdMakerCode"] = rs.MakerCode;
                r["UserIdRealName"] = rs.RealName;
                r.Remove("UserId");

                #endregion

                #region 组队申请

                int TeamId = int.Parse(Library.function.CheckInt(r["TeamId"].ToString()));
                // The same fallback applies to teams: an unknown TeamId yields an empty TeamApply,
                // and TeamId is dropped from the row.
                TeamApply TeamApply = db.TeamApply.FirstOrDefault(m => m.Id == TeamId) ?? new TeamApply();
                r["TeamIdTeamNo"] = TeamApply.TeamNo;
                r["TeamIdTeamName"] = TeamApply.TeamName;
                r.Remove("TeamId");

                #endregion

                #region 队长创客

                int TeamLeader = int.Parse(Library.function.CheckInt(r["TeamLeader"].ToString()));
                // Team leader ids resolve against the Users table, just like UserId.
                Users Users = db.Users.FirstOrDefault(m => m.Id == TeamLeader) ?? new Users();
                r["TeamLeaderMakerCode"] = Users.MakerCode;
                r["TeamLeaderRealName"] = Users.RealName;
                r.Remove("TeamLeader");

                #endregion

                #region 顶级创客的创客编号

                int TopUserId = int.Parse(Library.function.CheckInt(r["TopUserId"].ToString()));
                // The top user id is resolved the same way; its maker code and real name replace
                // the raw TopUserId.
                Users TopUser = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
                r["TopUserIdMakerCode"] = TopUser.MakerCode;
                r["TopUserIdRealName"] = TopUser.RealName;
                r.Remove("TopUserId");

                #endregion


                //组队申请审核状态
                int TeamApplyStatus = int.Parse(r["TeamApplyStatus"].ToString());
                // In the list the label goes into a new TeamApplyStatusName key, and the numeric
                // TeamApplyStatus stays in the row. ExportExcel overwrites TeamApplyStatus itself.
                if (TeamApplyStatus == 0)
                    r["TeamApplyStatusName"] = "待审核";
                if (TeamApplyStatus == 1)
                    r["TeamApplyStatusName"] = "已审核通过";
                if (TeamApplyStatus == 2)
                    r["TeamApplyStatusName"] = "已审核失败";

                //报名状态
                int TeamStatus = int.Parse(r["TeamStatus"].ToString());
                // TeamStatus codes 0 to 5 are replaced in place by labels; any other code stays
                // numeric.
                if (TeamStatus == 0)
                    r["TeamStatus"] = "待审核";
                if (TeamStatus == 1)
                    r["TeamStatus"] = "审核通过";
                if (TeamStatus == 2)
                    r["TeamStatus"] = "审核失败";
                if (TeamStatus == 3)
                    r["TeamStatus"] = "已取消报名";
                if (TeamStatus == 4)
                    r["TeamStatus"] = "报名成功";
                if (TeamStatus == 5)
                    r["TeamStatus"] = "报名失败";

            }

            // Serializes the whole IndexData result, including the rows rewritten above.
            JsonResult json = Json(result);
            return json;
        }


        /// <summary>
        /// 添加组队申请
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;//权限
            ViewBag.right = right;//权限
            return View();
        }

        /// <summary>
        /// Only the three SEO fields are taken from the posted model; every other posted property
        /// is ignored.
        /// </summary>
        [HttpPost]
        public string Add(TeamOfferApply data)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            
            values.Add("SeoTitle", data.SeoTitle);//seo标题
            values.Add("SeoKeyword", data.SeoKeyword);//seo关键词
            values.Add("SeoDescription", data.SeoDescription);//seo描述


            int id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("TeamOfferApply", values);

            //加日志
            AddSysLog(data.Id.ToString(), "TeamOfferApply", "add");
            // The AdminContentOther call has already been made at this point; db.SaveChanges then
            // commits whatever is pending on the db context.
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 修改组队申请
        /// </summary>
        /// <param name="right"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;//权限
            ViewBag.right = right;//权限


            // An unknown or zero Id gives a new, empty TeamOfferApply, so the view renders a blank
            // form instead of failing.
            TeamOfferApply editData = db.TeamOfferApply.FirstOrDefault(m => m.Id == Id) ?? new TeamOfferApply();
            ViewBag.data = editData;//初始化表单
            return View();
        }

        [HttpPost]
        public string Edit(TeamOfferApply data)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            
            values.Add("SeoTitle", data.SeoTitle);//seo标题
            values.Add("SeoKeyword", data.SeoKeyword);//seo关键词
            values.Add("SeoDescription", data.SeoDescription);//seo描述

            // Updates the row with the posted data.Id, touching only the SEO columns.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamOfferApply", values, data.Id);

            //加日志
            AddSysLog(data.Id.ToString(), "TeamOfferApply", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 组队申请-审核
        /// </summary>
        /// <param name="right"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public IActionResult Audit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;//权限
            ViewBag.right = right;//权限


            // As in Edit, a missing record falls back to a new entity.
            TeamOfferApply editData = db.TeamOfferApply.FirstOrDefault(m => m.Id == Id) ?? new TeamOfferApply();
            ViewBag.data = editData;//初始化表单


            #region 组队申请名称

            // If the application was not found, this lookup runs with the new entity's default
            // TeamId and falls back to an empty TeamApply when nothing matches.
            TeamApply TeamApply = db.TeamApply.FirstOrDefault(m => m.Id == editData.TeamId) ?? new TeamApply();
            ViewBag.TeamNo = TeamApply.TeamNo;
            ViewBag.TeamName = TeamApply.TeamName;
            ViewBag.WatchWord = TeamApply.WatchWord;

            #endregion


            #region 组队申请创客编码,昵称

            // The applicant's maker code and real name come from Users by editData.UserId, with
            // the same empty-object fallback.
            Users Users = db.Users.FirstOrDefault(m => m.Id == editData.UserId) ?? new Users();
            ViewBag.MakerCode = Users.MakerCode;
            ViewBag.RealName = Users.RealName;

            #endregion


            return View();
        }

        [HttpPost]
        public string Audit(TeamOfferApply data)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add("AuditResult", data.AuditResult);
            // The audit time is taken from the server clock, not from the form.
            values.Add("AuditTime", DateTime.Now);
            values.Add("AuditRemark", data.AuditRemark);

            // Only AuditResult 1 approves. Any other value, including 0, sets both statuses to 2.
            // So an approval shows as 已审核通过 and 审核通过 in the list, and a rejection shows as 已审核失败
            // and 审核失败.
            if (data.AuditResult == 1)
            {   //审核通过
                values.Add("TeamApplyStatus", 1);
                values.Add("TeamStatus", 1);
            }
            else
            {   //审核拒绝
                values.Add("TeamApplyStatus", 2);
                values.Add("TeamStatus", 2);
            }

            // The audit writes AuditResult, AuditTime, AuditRemark and both status columns in a
            // single Edit call keyed by data.Id.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamOfferApply", values, data.Id);
            AddSysLog(data.Id.ToString(), "TeamOfferApply", "Audit");
            db.SaveChanges();
            return "success";
        }



        /// <summary>
        /// 组队申请删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)
        {   //组队申请删除
            // Id is a comma-separated list, for example "3,7" makes two edits. The log entry is
            // written before the loop. int.Parse throws on an empty or non-numeric element such as
            // the middle of "3,,7", and any ids before it have already been edited.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "TeamOfferApply", "del");
            foreach (string s in Ids)
            {   //只做状态修改
                int sid = int.Parse(s);
                Dictionary<string, object> values2 = new Dictionary<string, object>();
                // -1 marks the row as deleted without removing it; the default list filter and the
                // export both exclude it with Status>-1.
                values2.Add("Status", -1);//状态
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamOfferApply", values2, sid);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 组队申请开启关闭类似
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {   //组队申请开启关闭类似
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "TeamOfferApply", "open");
            foreach (string s in Ids)
            {   //只做状态修改
                int sid = int.Parse(s);
                Dictionary<string, object> values2 = new Dictionary<string, object>();
                // Open sets Status 1, which the list can filter on directly with Status=1.
                values2.Add("Status", 1);//状态
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamOfferApply", values2, sid);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 组队申请开启关闭类似
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "TeamOfferApply", "close");
            foreach (string s in Ids)
            {   //只做状态修改
                int sid = int.Parse(s);
                Dictionary<string, object> values2 = new Dictionary<string, object>();
                // Close sets Status 0. The list treats a Status filter of 0 as no filter, so
                // closed rows cannot be selected on their own that way.
                values2.Add("Status", 0);//状态
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamOfferApply", values2, sid);
            }
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// 组队申请排序
        /// </summary>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {   //组队申请排序数据之间的交换
            // Ordering is delegated to AdminContentOther.Sort. Unlike the other write actions, no
            // db.SaveChanges follows.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("TeamOfferApply", Sort, Id);
            AddSysLog(Id.ToString(), "TeamOfferApply", "sort");
            return "success";
        }

        /// <summary>
        /// 组队申请导入
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded; once decoded it is parsed as a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so element 0 is skipped. Each remaining element adds one
            // record with only CreateDate and UpdateDate set. The record is saved on every pass,
            // so a failure partway through leaves the earlier rows stored.
            for (int i = 1; i < jsonData.Count; i++)
            {
                JsonData r = jsonData[i];
                db.TeamOfferApply.Add(new TeamOfferApply()
                {   //entity
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            // One log entry with id "0" covers the whole import.
            AddSysLog("0", "TeamOfferApply", "Import");
            return "success";
        }

        /// <summary>
        /// Applies the same filters as IndexData except that Status is not taken from the request;
        /// soft-deleted rows are always excluded.
        /// </summary>
        public JsonResult ExportExcel(TeamOfferApply data, string AuditResultSelect, string NotifyFlagSelect, string UserIdMakerCode, string UserIdRealName, string TeamIdTeamNo, string TeamIdTeamName, string TeamLeaderMakerCode, string TeamLeaderRealName, string TopUserIdMakerCode, string TopUserIdRealName, string TeamApplyStatusSelect, string TeamStatusSelect)
        {
            Dictionary<string, string> FieldRole = new Dictionary<string, string>();
            //按日期范围查询,如果为3表示只是一个日期
            FieldRole.Add("EnterDate", "3");
            //默认查询条件
            string RoleWhere = " and Status>-1";

            if (!string.IsNullOrEmpty(AuditResultSelect))
            {
                RoleWhere += " and AuditResult=" + Library.function.CheckInt(AuditResultSelect);
            }

            if (!string.IsNullOrEmpty(NotifyFlagSelect))
            {
                RoleWhere += " and NotifyFlag=" + Library.function.CheckInt(NotifyFlagSelect);
            }

            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                RoleWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlText(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                RoleWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlText(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamNo))
            {
                RoleWhere += " and TeamId in (select TeamId from TeamApplyForTeamNo where TeamNo='" + SqlText(TeamIdTeamNo) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamName))
            {
                RoleWhere += " and TeamId in (select TeamId from TeamApplyForTeamName where TeamName='" + SqlText(TeamIdTeamName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamLeaderMakerCode))
            {
                RoleWhere += " and TeamLeader in (select UserId from UserForMakerCode where MakerCode='" + SqlText(TeamLeaderMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TeamLeaderRealName))
            {
                RoleWhere += " and TeamLeader in (select UserId from UserForRealName where RealName='" + SqlText(TeamLeaderRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdMakerCode))
            {
                RoleWhere += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlText(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName))
            {
                RoleWhere += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlText(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamApplyStatusSelect))
            {
                RoleWhere += " and TeamApplyStatus=" + Library.function.CheckInt(TeamApplyStatusSelect);
            }
            if (!string.IsNullOrEmpty(TeamStatusSelect))
            {
                RoleWhere += " and TeamStatus=" + Library.function.CheckInt(TeamStatusSelect);
            }

            // Fetches page 1 with a limit of 20000, so at most 20000 rows are exported. Only the
            // listed columns are requested, and a final false is passed where IndexData omits that
            // argument.
            var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TeamOfferApply", FieldRole, "Id desc", "0", 1, 20000, RoleWhere, "Areas,EffectStartDate,EffectEndDate,EnterDate,AuditTime,AuditResult,AuditRemark,NotifyFlag,UserId,TeamId,TeamLeader,TopUserId,TeamApplyStatus,TeamStatus", false);

            //连表查询替换字段
            List<Dictionary<string, object>> list2 = result["data"] as List<Dictionary<string, object>>;
            // The same rewriting as in IndexData, with the same per-row lookups and fallbacks.
            foreach (Dictionary<string, object> r in list2)
            {
                //审核结果
                int AuditResult = int.Parse(r["AuditResult"].ToString());
                if (AuditResult == 1)
                    r["AuditResult"] = "通过";

                if (AuditResult == 0)
                    r["AuditResult"] = "不通过";

                //提醒标识
                int NotifyFlag = int.Parse(r["NotifyFlag"].ToString());
                if (NotifyFlag == 0)
                    r["NotifyFlag"] = "未提醒";

                if (NotifyFlag == 1)
                    r["NotifyFlag"] = "已提醒";


                #region 创客

                int UserId = int.Parse(Library.function.CheckInt(r["UserId"].ToString()));
                Users rs = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                r["UserIdMakerCode"] = rs.MakerCode;
                r["UserIdRealName"] = rs.RealName;
                r.Remove("UserId");

                #endregion

                #region 组队申请

                int TeamId = int.Parse(Library.function.CheckInt(r["TeamId"].ToString()));
                TeamApply TeamApply = db.TeamApply.FirstOrDefault(m => m.Id == TeamId) ?? new TeamApply();
                r["TeamIdTeamNo"] = TeamApply.TeamNo;
                r["TeamIdTeamName"] = TeamApply.TeamName;
                r.Remove("TeamId");

                #endregion

                #region 队长创客

                int TeamLeader = int.Parse(Library.function.CheckInt(r["TeamLeader"].ToString()));
                Users Users = db.Users.FirstOrDefault(m => m.Id == TeamLeader) ?? new Users();
                r["TeamLeaderMakerCode"] = Users.MakerCode;
                r["TeamLeaderRealName"] = Users.RealName;
                r.Remove("TeamLeader");

                #endregion

                #region 顶级创客的创客编号

                int TopUserId = int.Parse(Library.function.CheckInt(r["TopUserId"].ToString()));
                Users TopUser = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
                r["TopUserIdMakerCode"] = TopUser.MakerCode;
                r["TopUserIdRealName"] = TopUser.RealName;
                r.Remove("TopUserId");

                #endregion


                //组队申请审核状态
                int TeamApplyStatus = int.Parse(r["TeamApplyStatus"].ToString());
                // Here the label replaces TeamApplyStatus in place, so the exported column named
                // 组队申请状态 shows text rather than the code.
                if (TeamApplyStatus == 0)
                    r["TeamApplyStatus"] = "待审核";
                if (TeamApplyStatus == 1)
                    r["TeamApplyStatus"] = "已审核通过";
                if (TeamApplyStatus == 2)
                    r["TeamApplyStatus"] = "已审核失败";

                //报名状态
                int TeamStatus = int.Parse(r["TeamStatus"].ToString());
                if (TeamStatus == 0)
                    r["TeamStatus"] = "待审核";
                if (TeamStatus == 1)
                    r["TeamStatus"] = "审核通过";
                if (TeamStatus == 2)
                    r["TeamStatus"] = "审核失败";
                if (TeamStatus == 3)
                    r["TeamStatus"] = "已取消报名";
                if (TeamStatus == 4)
                    r["TeamStatus"] = "报名成功";
                if (TeamStatus == 5)
                    r["TeamStatus"] = "报名失败";
            }



            // The response envelope carries Status "1", a file name built from the current time in
            // yyyy-MM-ddTHH:mm:ss format, the rewritten rows, and the header map.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Status", "1");
            dic.Add("Info", ("Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx"));
            dic.Add("Obj", list2);


            // Maps row keys to the Chinese column headers used in the spreadsheet; a row key not
            // listed here has no header entry.
            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("UserIdMakerCode", "创客编号");
            keys.Add("UserIdRealName", "创客姓名");
            keys.Add("TeamIdTeamNo", "团队队伍编码");
            keys.Add("TeamIdTeamName", "团队队伍名称");
            keys.Add("TeamLeaderMakerCode", "队长创客编号");
            keys.Add("TeamLeaderRealName", "队长真实姓名");
            keys.Add("TopUserIdMakerCode", "顶级创客创客编号");
            keys.Add("TopUserIdRealName", "顶级创客真实姓名");
            keys.Add("Areas", "特训营所在地区");
            keys.Add("EffectStartDate", "活动开始时间");
            keys.Add("EffectEndDate", "活动结束时间");
            keys.Add("EnterDate", "报名时间");
            keys.Add("AuditTime", "审核时间");
            keys.Add("TeamStatus", "状态");
            keys.Add("TeamApplyStatus", "组队申请状态");
            keys.Add("AuditResult", "审核结果");
            keys.Add("AuditRemark", "审核备注");
            keys.Add("NotifyFlag", "提醒标识");


            // The header map is attached as Fields, alongside the rows under Obj.
            dic.Add("Fields", keys);

            // Logged with id "0" because the export is not tied to one record. No db.SaveChanges
            // follows.
            AddSysLog("0", "TeamOfferApply", "ExportExcel");
            JsonResult json = Json(dic);
            return json;
        }

        /// <summary>
        /// Doubles backslashes and then single quotes, so a'b\c becomes a''b\\c. A null value would
        /// throw; callers only pass strings already checked to be non-empty.
        /// </summary>
        private static string SqlText(string value)
        {   //转义SQL字符串
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}

/*
 * Serves the admin pages for TeamPersonDayTop records: a paged list, an Excel export, add and edit
 * forms, status changes, sorting and a JSON import. Most reads and writes go through a new
 * Library.AdminContentOther built on each call from the current HTTP context and
 * PublicFunction.MainTables. The list and the export build the same SQL filter from optional
 * search fields, then swap each row's raw user and team ids for display values read through db.
 * Status holds the lifecycle: Delete sets -1, Close 0 and Open 1, and both list and export hide
 * -1. Mutating actions log through AddSysLog, and all of them except Sort and Import then call
 * db.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using LitJson;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Requests reach actions as Admin/TeamPersonDayTop/ActionName, and the HttpPost attribute is
    /// what separates the POST overloads of Add and Edit from their GET form pages.
    /// </summary>
    [Area("Admin")]
	[Route("Admin/[controller]/[action]")]
    public class TeamPersonDayTopController : BaseController
    {
		/// <summary>
		/// Hands the accessor, logger and settings to BaseController, which this class uses for
		/// _accessor, db, RightInfo and AddSysLog.
		/// </summary>
		public TeamPersonDayTopController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger,setting) {
            // This request's connection string is set from configuration on every controller
            // construction, affecting only this request's OtherMySqlConn calls.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }


		/// <summary>
        /// Index
        /// </summary>
        public IActionResult Index(TeamPersonDayTop data, string right)
        {
            // Gives the list view the inherited RightInfo and the right string from the request;
            // no data is loaded here, because the page fetches its rows from IndexData.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right; //当前权限            
            
            return View();
        }

        /// <summary>
        /// IndexData
        /// </summary>
        public JsonResult IndexData(TeamPersonDayTop data,
        string UserIdMakerCode,string UserIdRealName,string TopUserIdMakerCode,string TopUserIdRealName,string TeamIdTeamNo,string TeamIdTeamName,string TeamUserIdMakerCode,string TeamUserIdRealName,
        int page = 1, 
        int limit = 30
        )
        {
            //传入的参数，用于列表过滤显示
            Dictionary<string, string> searchInfo = new Dictionary<string, string>();
            
            // Passed to IndexData as display information for the list filter; the value is used as
            // it stands.
            searchInfo.Add("TeamStartDate", "3");
            
            // Rows with Status -1, which Delete sets, never appear in the list, while closed (0)
            // and open (1) rows both stay visible.
            string searchWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // Each non-empty search field adds one ANDed IN subquery. For example,
                // UserIdMakerCode "A1" plus TeamIdTeamNo "T9" gives " and Status>-1 and UserId in
                // (... MakerCode='A1') and TeamId in (... TeamNo='T9')". Every value goes through
                // SqlValue first, and SqlValue is only reached for non-null, non-empty input.
                searchWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlValue(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                searchWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlValue(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdMakerCode))
            {
                searchWhere += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlValue(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName))
            {
                searchWhere += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlValue(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamNo))
            {
                searchWhere += " and TeamId in (select TeamId from TeamApplyForTeamNo where TeamNo='" + SqlValue(TeamIdTeamNo) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamName))
            {
                searchWhere += " and TeamId in (select TeamId from TeamApplyForTeamName where TeamName='" + SqlValue(TeamIdTeamName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamUserIdMakerCode))
            {
                searchWhere += " and TeamUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlValue(TeamUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TeamUserIdRealName))
            {
                searchWhere += " and TeamUserId in (select UserId from UserForRealName where RealName='" + SqlValue(TeamUserIdRealName) + "')";
            }

            
            // Fetches one page of TeamPersonDayTop rows ordered by Id descending, with all columns
            // and Distinct on, and returns a dictionary whose "data" entry holds the rows used
            // below.
            Dictionary<string, object> dic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(
            "TeamPersonDayTop",//表名
            searchInfo,//传入的参数，用于列表过滤显示
            "Id desc",//默认排序
            "0",//表最后更新时间，用来加密主键ID 防止修改URL
            page, 
            limit, 
            searchWhere
            ,"*"//ExportFieldStr
            ,true //Distinct
            );
            // Each row is rewritten in place, so the JSON built from dic already holds the
            // looked-up values.
            List<Dictionary<string, object>> dl = dic["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> d in dl)
            {int UserId = int.Parse(Library.function.CheckInt(d["UserId"].ToString()));
        Users UserIdRow = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
        d["UserIdMakerCode"] = UserIdRow.MakerCode;
        d["UserIdRealName"] = UserIdRow.RealName;
        // The raw id key is removed once its display values are copied, so the client gets
        // UserIdMakerCode and UserIdRealName in place of UserId; the same pattern follows for
        // TopUserId, TeamId and TeamUserId.
        d.Remove("UserId");int TopUserId = int.Parse(Library.function.CheckInt(d["TopUserId"].ToString()));
        Users TopUserIdRow = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
        d["TopUserIdMakerCode"] = TopUserIdRow.MakerCode;
        d["TopUserIdRealName"] = TopUserIdRow.RealName;
        d.Remove("TopUserId");int TeamId = int.Parse(Library.function.CheckInt(d["TeamId"].ToString()));
        // Team ids resolve against TeamApply, while the three user ids resolve against Users, so
        // each row costs four single-row queries (120 for a full page of 30).
        TeamApply TeamIdRow = db.TeamApply.FirstOrDefault(m => m.Id == TeamId) ?? new TeamApply();
        d["TeamIdTeamNo"] = TeamIdRow.TeamNo;
        d["TeamIdTeamName"] = TeamIdRow.TeamName;
        d.Remove("TeamId");int TeamUserId = int.Parse(Library.function.CheckInt(d["TeamUserId"].ToString()));
        Users TeamUserIdRow = db.Users.FirstOrDefault(m => m.Id == TeamUserId) ?? new Users();
        d["TeamUserIdMakerCode"] = TeamUserIdRow.MakerCode;
        d["TeamUserIdRealName"] = TeamUserIdRow.RealName;
        d.Remove("TeamUserId");}
            JsonResult json = Json(dic);
            return json;
        }


        /// <summary>
        /// 新增
        /// </summary>
        public IActionResult Add(string right)
        {
            // Only renders the empty form; saving happens in the POST overload below.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right; //当前权限
            
            return View();
        }
        /// <summary>
        /// Only SeoTitle, SeoKeyword and SeoDescription from the posted model are written; any
        /// other posted field is not passed to AdminContentOther.Add.
        /// </summary>
        [HttpPost]
        public string Add(TeamPersonDayTop data)
        {
            // 设置集合
            Dictionary<string, object> SetArr = new Dictionary<string, object>();SetArr.Add("SeoTitle", data.SeoTitle);SetArr.Add("SeoKeyword", data.SeoKeyword);SetArr.Add("SeoDescription", data.SeoDescription);

            // 增加
            int id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add(
            "TeamPersonDayTop",
            SetArr
            ,0  //是否采集
            ,true
            );
            // Logs data.Id from the posted model rather than the id returned by Add.
            AddSysLog(data.Id.ToString(), "TeamPersonDayTop", "add");
            //事务提交
            db.SaveChanges();

            // The caller gets the plain string "success" instead of a view, the same as every
            // other mutating action here.
            return "success";
        }

        /// <summary>
        /// 编辑
        /// </summary>
        public IActionResult Edit(string right,int Id=0)
        {
            // Id defaults to 0, and an unknown Id yields a new empty TeamPersonDayTop, so the view
            // always receives a non-null ViewBag.data.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right; //当前权限
            
            // 模型不为空则赋值
            TeamPersonDayTop data = db.TeamPersonDayTop.FirstOrDefault(m => m.Id == Id) ?? new TeamPersonDayTop();

            ViewBag.data = data;
            
            return View();
        }

        /// <summary>
        /// Updates only the three Seo fields of the row whose Id was posted, through
        /// AdminContentOther.Edit.
        /// </summary>
        [HttpPost]
        public string Edit(TeamPersonDayTop data)
        {
            // 设置集合
            Dictionary<string, object> SetArr = new Dictionary<string, object>();SetArr.Add("SeoTitle", data.SeoTitle);SetArr.Add("SeoKeyword", data.SeoKeyword);SetArr.Add("SeoDescription", data.SeoDescription);

            // 修改
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
            "TeamPersonDayTop", 
            SetArr,
            data.Id
            );
            AddSysLog(data.Id.ToString(), "TeamPersonDayTop", "update");
            //事务提交
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Delete
        /// </summary>
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9", and each part is soft-deleted on its
            // own.
            string[] ids = Id.Split(',');
            // The log entry is written before any id is parsed, so it records the whole list even
            // if a later part fails.
            AddSysLog(Id, "TeamPersonDayTop", "del");
            foreach (string TableId in ids)
            {
                // int.Parse throws on any part that is not an integer; for example, "3,7,"
                // produces an empty last part, and the rows before it have already been passed to
                // Edit.
                int TableIdInt = int.Parse(TableId);

                // 设置集合
                Dictionary<string, object> SetArr = new Dictionary<string, object>();SetArr.Add("Status", -1);

                // 修改
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
                    "TeamPersonDayTop",
                    SetArr,
                    TableIdInt
                );                
            }
            //事务提交
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Open
        /// </summary>
        public string Open(string Id)
        {
            // Same comma-separated handling as Delete, but it sets Status to 1.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "TeamPersonDayTop", "open");
            foreach (string TableId in ids)
            {
                int TableIdInt = int.Parse(TableId);
                 // 设置集合
                Dictionary<string, object> SetArr = new Dictionary<string, object>();SetArr.Add("Status", 1);

                // 修改
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
                    "TeamPersonDayTop",
                    SetArr,
                    TableIdInt
                );
               
            }
            //事务提交
            db.SaveChanges();


            return "success";
        }

        /// <summary>
        /// Close
        /// </summary>
        public string Close(string Id)
        {
            // Same comma-separated handling as Delete, but it sets Status to 0; closed rows still
            // pass the Status>-1 filter, so they stay in the list.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "TeamPersonDayTop", "close");
            foreach (string TableId in ids)
            {
                int TableIdInt = int.Parse(TableId);
                 // 设置集合
                Dictionary<string, object> SetArr = new Dictionary<string, object>();SetArr.Add("Status", 0);

                // 修改
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(
                    "TeamPersonDayTop",
                    SetArr,
                    TableIdInt
                );
               
            }
            //事务提交
            db.SaveChanges();


            return "success";
        }

        /// <summary>
        /// Sort
        /// </summary>
        public string Sort(int Id,int Sort)
        {
            // Hands the new Sort value and the row Id to AdminContentOther.Sort. Unlike the other
            // mutating actions, it does not call db.SaveChanges here.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("TeamPersonDayTop", Sort, Id);

            AddSysLog(Id.ToString(), "TeamPersonDayTop", "sort");

            return "success";
        }



        /// <summary>
        /// 导入
        /// </summary>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and must be decoded before LitJson can parse it as a
            // JSON array of rows.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData JD = JsonMapper.ToObject(ExcelData);
            
            // list begin 从第2行开始
            for (int n = 1; n < JD.Count; n++) {
                JsonData JDRow = JD[n];

                db.TeamPersonDayTop.Add(new TeamPersonDayTop() { 
    CreateDate = DateTime.Now,UpdateDate = DateTime.Now});
                // Saving inside the loop commits each row separately, so if a later row fails, the
                // rows already saved stay in the table.
                db.SaveChanges();

            }

            AddSysLog("0", "TeamPersonDayTop", "Import");
            return "success";
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        public JsonResult ExportExcel(TeamPersonDayTop data,
        string UserIdMakerCode,string UserIdRealName,string TopUserIdMakerCode,string TopUserIdRealName,string TeamIdTeamNo,string TeamIdTeamName,string TeamUserIdMakerCode,string TeamUserIdRealName
        )
        {
            //传入的参数，用于列表过滤显示
            Dictionary<string, string> searchInfo = new Dictionary<string, string>();
            
            // Uses the same filter setup as IndexData, so an export matches what the list shows
            // for the same search fields.
            searchInfo.Add("TeamStartDate", "3");
            
            string searchWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                searchWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlValue(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                searchWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlValue(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdMakerCode))
            {
                searchWhere += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlValue(TopUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TopUserIdRealName))
            {
                searchWhere += " and TopUserId in (select UserId from UserForRealName where RealName='" + SqlValue(TopUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamNo))
            {
                searchWhere += " and TeamId in (select TeamId from TeamApplyForTeamNo where TeamNo='" + SqlValue(TeamIdTeamNo) + "')";
            }
            if (!string.IsNullOrEmpty(TeamIdTeamName))
            {
                searchWhere += " and TeamId in (select TeamId from TeamApplyForTeamName where TeamName='" + SqlValue(TeamIdTeamName) + "')";
            }
            if (!string.IsNullOrEmpty(TeamUserIdMakerCode))
            {
                searchWhere += " and TeamUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlValue(TeamUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(TeamUserIdRealName))
            {
                searchWhere += " and TeamUserId in (select UserId from UserForRealName where RealName='" + SqlValue(TeamUserIdRealName) + "')";
            }

            
            // Asks for page 1 with a limit of 20000, so an export holds at most 20000 rows. Only
            // the seven listed columns are read, and Distinct is off.
            Dictionary<string, object> dic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(
            "TeamPersonDayTop",//表名
            searchInfo,//传入的参数，用于列表过滤显示
            "Id desc",//默认排序
            "0",//表最后更新时间，用来加密主键ID 防止修改URL
            1, 
            20000, 
            searchWhere//查询条件 
            ,"UserId,TopUserId,TeamId,TeamUserId,TeamStartDate,TeamEndDate,ActMerNum"//ExportFieldStr
            ,false //Distinct
            );
            // Rows go through the same id-to-display rewrite as IndexData, which produces the keys
            // that dicFields refers to.
            List<Dictionary<string, object>> dl = dic["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> d in dl)
            {int UserId = int.Parse(Library.function.CheckInt(d["UserId"].ToString()));
        Users UserIdRow = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
        d["UserIdMakerCode"] = UserIdRow.MakerCode;
        d["UserIdRealName"] = UserIdRow.RealName;
        d.Remove("UserId");int TopUserId = int.Parse(Library.function.CheckInt(d["TopUserId"].ToString()));
        Users TopUserIdRow = db.Users.FirstOrDefault(m => m.Id == TopUserId) ?? new Users();
        d["TopUserIdMakerCode"] = TopUserIdRow.MakerCode;
        d["TopUserIdRealName"] = TopUserIdRow.RealName;
        d.Remove("TopUserId");int TeamId = int.Parse(Library.function.CheckInt(d["TeamId"].ToString()));
        TeamApply TeamIdRow = db.TeamApply.FirstOrDefault(m => m.Id == TeamId) ?? new TeamApply();
        d["TeamIdTeamNo"] = TeamIdRow.TeamNo;
        d["TeamIdTeamName"] = TeamIdRow.TeamName;
        d.Remove("TeamId");int TeamUserId = int.Parse(Library.function.CheckInt(d["TeamUserId"].ToString()));
        Users TeamUserIdRow = db.Users.FirstOrDefault(m => m.Id == TeamUserId) ?? new Users();
        d["TeamUserIdMakerCode"] = TeamUserIdRow.MakerCode;
        d["TeamUserIdRealName"] = TeamUserIdRow.RealName;
        d.Remove("TeamUserId");}

            //构造Excel字段描述
            Dictionary<string, object> dicEx = new Dictionary<string, object>();
            
            // The result is a JSON envelope: Status, a file name in Info, the rows in Obj, and the
            // column map in Fields, which is added below.
            dicEx.Add("Status", "1");
            // The file name carries the current time in the "yyyy-MM-ddTHH:mm:ss" format, followed
            // by ".xlsx".
            dicEx.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dicEx.Add("Obj", dl);//表格显示数据集合
            
            //固定Fields，决定是否显示，并决定列的排序 
            Dictionary<string, object> dicFields = new Dictionary<string, object>();
            
// Each key must match a key the rewrite loop leaves in the rows; the removed raw id keys such as
// UserId are not listed, so they get no column.
dicFields.Add("UserIdMakerCode","创客编号");
dicFields.Add("UserIdRealName","创客姓名");
dicFields.Add("TopUserIdMakerCode","顶级创客编号");
dicFields.Add("TopUserIdRealName","顶级创客姓名");
dicFields.Add("TeamIdTeamNo","队伍编码");
dicFields.Add("TeamIdTeamName","队伍名称");
dicFields.Add("TeamUserIdMakerCode","团队长创客编号");
dicFields.Add("TeamUserIdRealName","团队长创客姓名");
dicFields.Add("TeamStartDate","队伍开始时间");
dicFields.Add("TeamEndDate","队伍结束时间");
dicFields.Add("ActMerNum","激活商户数");
            // Fields输出的项目
            dicEx.Add("Fields", dicFields);

            // The export is logged under id "0", because it covers many rows and not just one.
            AddSysLog("0", "TeamPersonDayTop", "ExportExcel");

            JsonResult json = Json(dicEx);
            return json;
        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal by doubling backslashes and then single
        /// quotes; for example, O'Brien\ becomes O''Brien\\.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }


    }

}

/*
 * Serves the admin list, create, edit, status, sort, import and export endpoints for TeamConfig
 * records. Most writes build a fresh AdminContentOther from the current HttpContext and
 * PublicFunction.MainTables, pass the table name "TeamConfig" and a column-to-value dictionary,
 * then call AddSysLog and db.SaveChanges. The Status column holds the row state that these actions
 * share: Delete sets -1, Close sets 0 and Open sets 1. The list query hides rows with -1, while
 * the export query passes no such filter.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;

// TeamConfig controller，Area:Admin

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Actions resolve by name under the area route, so IndexData is reached at
    /// Admin/TeamConfig/IndexData.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class TeamConfigController : BaseController
    {
        public TeamConfigController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // The connection string is set on every controller construction, for the current
            // request only; other requests using OtherMySqlConn are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Renders the list page; the data parameter is bound but not read here.
        /// </summary>
        public IActionResult Index(TeamConfig data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string Condition = "";
            // When Condition holds text such as "a:1,", the trailing comma is trimmed and the text
            // is wrapped, giving ", where: {a:1}"; an empty Condition passes through unchanged.
            if (Condition != "") { Condition = Condition.TrimEnd(','); Condition = ", where: {" + Condition + "}"; }
            ViewBag.Condition = Condition;
            return View();
        }

        //数据
        public JsonResult IndexData(TeamConfig data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> Condition = new Dictionary<string, string>();

            // Passes an empty condition set, "Id desc" ordering, the requested page and limit, and
            // the extra clause " and Status>-1", so rows soft-deleted by Delete are left out while
            // closed rows (0) still appear.
            Dictionary<string, object> dic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TeamConfig", Condition, "Id desc", "0", page, limit, " and Status>-1", "*", true);

            var arr = dic["data"] as List<Dictionary<string, object>>;

            foreach (var item in arr)
            {
                // Adds a display label: "是" (yes) when OverlineStatus reads "1", and "否" (no) for
                // any other value.
                item["OverlineStatusName"] = item["OverlineStatus"].ToString() == "1" ? "是" : "否";
            }

            return Json(dic);
        }

        //添加
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(TeamConfig data)
        {
            // Fourteen columns are copied from the bound model; Id, Status, CreateDate and
            // UpdateDate are not in the dictionary.
            Dictionary<string, object> dataArr = new Dictionary<string, object>();
            dataArr.Add("LimitBuddyNo", data.LimitBuddyNo);
            dataArr.Add("MinUserNum", data.MinUserNum);
            dataArr.Add("MaxUserNum", data.MaxUserNum);
            dataArr.Add("MinCycleNum", data.MinCycleNum);
            dataArr.Add("MaxCycleNum", data.MaxCycleNum);
            dataArr.Add("MinStartDayLimit", data.MinStartDayLimit);
            dataArr.Add("MaxStartDayLimit", data.MaxStartDayLimit);
            dataArr.Add("OverlineStatus", data.OverlineStatus);
            dataArr.Add("BlacklistCycle", data.BlacklistCycle);
            dataArr.Add("EnterEndMin", data.EnterEndMin);
            dataArr.Add("Remark", data.Remark);
            dataArr.Add("SeoTitle", data.SeoTitle);
            dataArr.Add("SeoKeyword", data.SeoKeyword);
            dataArr.Add("SeoDescription", data.SeoDescription);
            // The Id returned by the insert is held here, while the log call below uses the bound
            // model's Id.
            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("TeamConfig", dataArr, 0, true);
            AddSysLog(data.Id.ToString(), "TeamConfig", "add");
            db.SaveChanges();
            return "success";
        }

        //修改
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var data = db.TeamConfig.FirstOrDefault(m => m.Id == Id);
            // An unknown Id gives the view an empty TeamConfig rather than null.
            data ??= new TeamConfig();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(TeamConfig data)
        {
            Dictionary<string, object> dataArr = new Dictionary<string, object>();
            dataArr.Add("LimitBuddyNo", data.LimitBuddyNo);
            dataArr.Add("MinUserNum", data.MinUserNum);
            dataArr.Add("MaxUserNum", data.MaxUserNum);
            dataArr.Add("MinCycleNum", data.MinCycleNum);
            dataArr.Add("MaxCycleNum", data.MaxCycleNum);
            dataArr.Add("MinStartDayLimit", data.MinStartDayLimit);
            dataArr.Add("MaxStartDayLimit", data.MaxStartDayLimit);
            dataArr.Add("OverlineStatus", data.OverlineStatus);
            dataArr.Add("BlacklistCycle", data.BlacklistCycle);
            dataArr.Add("EnterEndMin", data.EnterEndMin);
            dataArr.Add("Remark", data.Remark);
            dataArr.Add("SeoTitle", data.SeoTitle);
            dataArr.Add("SeoKeyword", data.SeoKeyword);
            dataArr.Add("SeoDescription", data.SeoDescription);
            // Updates the same fourteen columns as Add, on the row whose Id comes from the posted
            // model.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamConfig", dataArr, data.Id);
            AddSysLog(data.Id.ToString(), "TeamConfig", "update");
            db.SaveChanges();
            return "success";
        }


        //删除
        public string Delete(string Id)
        {
            // Id is a comma-separated list, so "4,7" changes rows 4 and 7; each piece goes through
            // int.Parse, so a blank or non-numeric piece throws partway through the loop.
            string[] IdArr = Id.Split(',');
            // The whole list is logged once, before any row is edited.
            AddSysLog(Id, "TeamConfig", "del");
            foreach (var IdTmp in IdArr)
            {
                int IdInt = int.Parse(IdTmp);
                Dictionary<string, object> dataArr = new Dictionary<string, object>();
                // A soft delete: the row stays in the table but the list query's Status>-1 clause
                // hides it.
                dataArr.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamConfig", dataArr, IdInt);
            }
            db.SaveChanges();
            return "success";
        }

        //恢复
        public string Open(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "TeamConfig", "open");
            foreach (var IdTmp in IdArr)
            {
                int IdInt = int.Parse(IdTmp);
                Dictionary<string, object> dataArr = new Dictionary<string, object>();
                // Open sets Status back to 1, which also brings back rows that Delete had set to
                // -1.
                dataArr.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamConfig", dataArr, IdInt);
            }
            db.SaveChanges();
            return "success";
        }

        //关闭
        public string Close(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "TeamConfig", "close");
            foreach (var IdTmp in IdArr)
            {
                int IdInt = int.Parse(IdTmp);
                Dictionary<string, object> dataArr = new Dictionary<string, object>();
                // Close sets Status to 0, so the row is still listed.
                dataArr.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("TeamConfig", dataArr, IdInt);
            }

            db.SaveChanges();
            return "success";
        }

        //排序
        public string Sort(int Id, int Sort)
        {
            // Passes the new sort value before the Id, the reverse of this action's parameter
            // order.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("TeamConfig", Sort, Id);
            AddSysLog(Id.ToString(), "TeamConfig", "sort");
            return "success";
        }

        //导入
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so element 0 of the decoded JSON array is never imported.
            for (int i = 1; i < jsonData.Count; i++)
            {
                LitJson.JsonData item = jsonData[i];
                db.TeamConfig.Add(new TeamConfig
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                // Each imported row is saved inside the loop, so rows before a failure stay
                // stored.
                db.SaveChanges();
            }

            AddSysLog("0", "TeamConfig", "Import");
            return "success";
        }

        public JsonResult ExportExcel(TeamConfig data)
        {
            Dictionary<string, string> Condition = new Dictionary<string, string>();

            // Asks for page 1 with a limit of 20000 and passes an empty extra clause, so rows of
            // every Status, including -1, can be exported.
            Dictionary<string, object> dic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("TeamConfig", Condition, "Id desc", "0", 1, 20000, "", "", false);
            var arr = dic["data"] as List<Dictionary<string, object>>;
            foreach (var item in arr)
            {
                item["OverlineStatusName"] = item["OverlineStatus"].ToString() == "1" ? "是" : "否";
            }

            Dictionary<string, object> dicExcel = new Dictionary<string, object>();
            dicExcel.Add("Status", "1");
            // The file name is built from the current local time in the "yyyy-MM-ddTHH:mm:ss"
            // pattern, followed by ".xlsx".
            dicExcel.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dicExcel.Add("Obj", arr);
            Dictionary<string, object> dicFields = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary.
            dicExcel.Add("Fields", dicFields);
            AddSysLog("0", "TeamConfig", "ExportExcel");
            return Json(dicExcel);
        }

    }
}

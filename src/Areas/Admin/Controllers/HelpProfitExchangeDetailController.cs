/*
 * Serves the admin pages and JSON endpoints for HelpProfitExchangeDetail records: a filtered list,
 * add, edit, status changes, sorting, import and Excel export. The list and the export build an
 * SQL condition string from the optional filters and pass it with the table name to
 * AdminContentOther.IndexData. Each returned row then gets the user's maker code and real name
 * from db.Users. Most writes go through AdminContentOther Add, Edit or Sort with a dictionary of
 * column values, and each is paired with an AddSysLog entry. Deletion is soft: Status becomes -1,
 * and both list queries exclude such rows with Status>-1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Library;
using LitJson;


namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routes map to Admin/HelpProfitExchangeDetail/{action}; RightInfo, db, _accessor and
    /// AddSysLog are not declared here and come from BaseController.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class HelpProfitExchangeDetailController : BaseController
    {
        public HelpProfitExchangeDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
                       : base(accessor, logger, setting)
        {
            // Sets this request's connection string on every controller construction, from the
            // SqlConnStr setting; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// 根据菜单编号加载列表
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(HelpProfitExchangeDetail data, string right, string RecordId)
        {

            // Index loads no rows itself and only passes the permission info and the right and
            // RecordId values to the view; IndexData returns the list as JSON.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.RecordId = RecordId;
            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON, with page and limit defaulting to 1 and 30. The
        /// filters are optional and combine with AND, and an empty filter adds nothing to the
        /// condition.
        /// </summary>
        public JsonResult IndexData(HelpProfitExchangeDetail data, string UserIdMakerCode, string UserIdRealName, string PosCouponIdSelect, string CreateDateData, int page = 1, int limit = 30)
        {

            Dictionary<string, string> PARM = new Dictionary<string, string> { };
            PARM.Add("RecordId", "1");


            // Every list starts from Status>-1, so soft-deleted rows (Status -1) never appear,
            // while closed rows (Status 0) still do.
            string WHR = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // The maker code is matched through the UsersForMakerCode table and escaped by
                // SqlText, because it is placed inside a quoted SQL literal.
                WHR = WHR + " and UserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlText(UserIdMakerCode) + "')";
            }

            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                WHR = WHR + " and UserId in (select UserId from UsersForRealName where RealName='" + SqlText(UserIdRealName) + "')";
            }

            if (!string.IsNullOrEmpty(PosCouponIdSelect))
            {
                // The coupon id is parsed to an int before concatenation, so only a number is
                // appended to the condition.
                WHR = WHR + " and PosCouponId=" + int.Parse(function.CheckInt(PosCouponIdSelect));
            }

            if (!string.IsNullOrEmpty(CreateDateData))
            {

                //日期查询
                string[] SearchTime = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                // The date range arrives as "start - end". The start gets 00:00:00 and the end
                // gets 23:59:59, so both end days count in full. Input without " - " leaves one
                // element, and reading SearchTime[1] throws.
                string StartTime = SearchTime[0];
                string StopTime = SearchTime[1];
                WHR = WHR + " and CreateDate>='" + SqlText(StartTime) + " 00:00:00' and CreateDate<='" + SqlText(StopTime) + " 23:59:59'";
            }




            // Rows are ordered by Id descending, and the returned dictionary's "data" entry is
            // read below as the list of row dictionaries.
            var _Dictionary = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitExchangeDetail", PARM, "Id desc", "0", page, limit, WHR, "*", true);


            List<Dictionary<string, object>> content_view = _Dictionary["data"] as List<Dictionary<string, object>>;//读取到控件上面
            // Each row costs one Users query. A missing user yields an empty Users, so the two
            // name fields take its defaults instead of failing. UserId is then removed, so the
            // JSON carries the maker code and real name in its place.
            foreach (var item in content_view)
            {
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                var UsersInfo =db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = UsersInfo.MakerCode;
                item["UserIdRealName"] = UsersInfo.RealName;
                item.Remove("UserId");
            }

            JsonResult Result = Json(_Dictionary);
            return Result;

        }





        /// <summary>
        /// 加载添加/修改页面
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right, string RecordId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.RecordId = RecordId;
            return View();
        }


        /// <summary>
        /// Only the seven columns put into PARM are written; Status, dates and Sort are not among
        /// them.
        /// </summary>
        [HttpPost]
        public string Add(HelpProfitExchangeDetail data)
        {

            Dictionary<string, object> PARM = new Dictionary<string, object> { };
            PARM.Add("RecordId", data.RecordId);
            PARM.Add("UserId", data.UserId);
            PARM.Add("PosCouponId", data.PosCouponId);
            PARM.Add("ExchangeCode", data.ExchangeCode);
            PARM.Add("SeoTitle", data.SeoTitle);
            PARM.Add("SeoKeyword", data.SeoKeyword);
            PARM.Add("SeoDescription", data.SeoDescription);

            var _id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("HelpProfitExchangeDetail", PARM, 0, true);

            AddSysLog(data.Id.ToString(), "HelpProfitExchangeDetail", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 加载修改页面
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, string RecordId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.RecordId = RecordId;
            // An Id of 0, or one with no matching row, gives an empty entity, so the same view
            // also serves as a blank form.
            var content_data = db.HelpProfitExchangeDetail.Where(m => m.Id == Id).FirstOrDefault() ?? new HelpProfitExchangeDetail();
            ViewBag.data = content_data;
            return View();
        }


        /// <summary>
        /// Writes the same seven columns as Add onto the existing row identified by data.Id.
        /// </summary>
        [HttpPost]
        public string Edit(HelpProfitExchangeDetail data)
        {

            Dictionary<string, object> PARM = new Dictionary<string, object> { };
            PARM.Add("RecordId", data.RecordId);
            PARM.Add("UserId", data.UserId);
            PARM.Add("PosCouponId", data.PosCouponId);
            PARM.Add("ExchangeCode", data.ExchangeCode);
            PARM.Add("SeoTitle", data.SeoTitle);
            PARM.Add("SeoKeyword", data.SeoKeyword);
            PARM.Add("SeoDescription", data.SeoDescription);


            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitExchangeDetail", PARM, data.Id);
            AddSysLog(data.Id.ToString(), "HelpProfitExchangeDetail", "update");

            db.SaveChanges();
            return "success";
        }




        /// <summary>
        /// 删除(将Status状态设置为-1)
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9", and each part is soft-deleted in turn
            // by setting Status to -1. The log entry is written once, with the raw list, before
            // any row changes. A part that is not an integer makes int.Parse throw and stops the
            // loop there.
            var IdListJson = Id.Split(",");
            AddSysLog(Id, "HelpProfitExchangeDetail", "del");
            foreach (var idForm in IdListJson)
            {
                int id = int.Parse(idForm);
                Dictionary<string, object> PARM = new Dictionary<string, object> { };
                PARM.Add("Status", -1);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitExchangeDetail", PARM, id);

            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 开启
        /// </summary>
        /// <returns></returns>
        public string Open(string Id)
        {
            var IdListJson = Id.Split(",");
            AddSysLog(Id, "HelpProfitExchangeDetail", "open");
            foreach (var idForm in IdListJson)
            {
                int id = int.Parse(idForm);
                Dictionary<string, object> PARM = new Dictionary<string, object> { };
                // Status 1 marks the row as open; like Delete, this action accepts a
                // comma-separated Id list.
                PARM.Add("Status", 1);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitExchangeDetail", PARM, id);

            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public string Close(string Id)
        {
            var IdListJson = Id.Split(",");
            AddSysLog(Id, "HelpProfitExchangeDetail", "close");
            foreach (var idForm in IdListJson)
            {
                int id = int.Parse(idForm);
                Dictionary<string, object> PARM = new Dictionary<string, object> { };
                // Status 0 closes the row without hiding it, because the list filter drops only
                // Status -1.
                PARM.Add("Status", 0);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitExchangeDetail", PARM, id);

            }

            db.SaveChanges();


            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Stores the new sort value for a single record. Unlike the status actions, it takes
            // one Id, not a list, and does not call db.SaveChanges.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("HelpProfitExchangeDetail", Sort, Id);
            AddSysLog(Id.ToString(), "HelpProfitExchangeDetail", "sort");
            return "success";
        }
        /// <summary>
        /// Excel导入功能
        /// </summary>
        /// <returns></returns>
        public string Import(string ExcelData)
        {

            // The posted data is URL-decoded first and then parsed with LitJson.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData JD = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 of the parsed array is not imported, and
            // each pass calls SaveChanges on its own.
            for (int i = 1; i < JD.Count; i++)
            {
                JsonData JDOne = JD[i];
                db.HelpProfitExchangeDetail.Add(new HelpProfitExchangeDetail
                {

                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now

                });
                db.SaveChanges();
            }

            AddSysLog("0", "HelpProfitExchangeDetail", "Import");
            return "success";
        }
        /// <summary>
        /// 导出Excel表功能
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(HelpProfitExchangeDetail data, string UserIdMakerCode, string UserIdRealName, string PosCouponIdSelect)
        {

            // Unlike IndexData, the export takes no date filter; the remaining filters build the
            // same condition string.
            Dictionary<string, string> PARM = new Dictionary<string, string> { };
            PARM.Add("RecordId", "1");
            PARM.Add("CreateDate", "3");
            PARM.Add("ExchangeCode", "1");

            string WHR = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                WHR = WHR + " and UserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlText(UserIdMakerCode) + "')";
            }

            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                WHR = WHR + " and UserId in (select UserId from UsersForRealName where RealName='" + SqlText(UserIdRealName) + "')";
            }

            if (!string.IsNullOrEmpty(PosCouponIdSelect))
            {
                WHR = WHR + " and PosCouponId=" + int.Parse(function.CheckInt(PosCouponIdSelect));
            }

            // The export reads page 1 with a limit of 20000, so it returns at most 20000 rows, and
            // selects only UserId, PosCouponId and ExchangeCode.
            var _Dictionary = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitExchangeDetail", PARM, "Id desc", "0", 1, 20000, WHR, "UserId,PosCouponId,ExchangeCode", false);

            List<Dictionary<string, object>> content_view = _Dictionary["data"] as List<Dictionary<string, object>>;//读取到控件上面
            foreach (var item in content_view)
            {
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                var UsersInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = UsersInfo.MakerCode;
                item["UserIdRealName"] = UsersInfo.RealName;
                item.Remove("UserId");
                // PosCouponId in the row is replaced by the value RelationClass.GetPosCouponsInfo
                // returns for that id, and that value fills the coupon column.
                item["PosCouponId"] =RelationClass.GetPosCouponsInfo( int.Parse(item["PosCouponId"].ToString()));

            }

            Dictionary<string, object> RES = new Dictionary<string, object> { };
            RES.Add("Status", "1");
            // Info carries the suggested file name, stamped with the current local time in
            // yyyy-MM-ddTHH:mm:ss form.
            RES.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            RES.Add("Obj", content_view);

            // Fields maps each row key to its column header. The keys match what the loop above
            // leaves in each row, where UserId has already been removed.
            Dictionary<string, object> FeildsObj = new Dictionary<string, object> { };
            FeildsObj.Add("UserIdMakerCode", "创客创客编号");
            FeildsObj.Add("UserIdRealName", "创客真实姓名");
            FeildsObj.Add("PosCouponId", "券码");
            FeildsObj.Add("ExchangeCode", "兑换券码");



            RES.Add("Fields", FeildsObj);


            AddSysLog("0", "HelpProfitExchangeDetail", "ExportExcel");

            JsonResult Result = Json(RES);
            return Result;
        }

        private static string SqlText(string value)
        {
            // Backslashes are doubled and then single quotes are doubled, so a value like a'b\c
            // becomes a''b\\c and stays inside its quoted literal.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}

/*
 * Admin-area controller for MsgPlacardRead records. It serves a list page with its JSON data, add
 * and edit forms, bulk status changes, sorting, a JSON-based import and an export payload. Writes
 * go through AdminContentOther, addressed by the table name "MsgPlacardRead", then get a system
 * log entry via AddSysLog and a bsdb.SaveChanges call. The Status column carries the record state:
 * Delete writes -1, Close writes 0 and Open writes 1. Listing and export both filter on Status>-1,
 * so deleted rows stay in the table but are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Library;
using MySystem.BsModels;
using LitJson;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;


namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MsgPlacardReadController : BaseController
    {
        public MsgPlacardReadController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
        : base(accessor, logger, setting)
        {
            // Assigns a static field, so every construction resets the connection string shared by
            // all users of OtherMySqlConn. It comes from the BsSqlConnStr app setting, and a
            // missing key throws here.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }


        /// <summary>
        /// Builds a filter string for the view rather than querying. For UserId 5, param becomes
        /// UserId:"5", and then , where: {UserId:"5"} after trimming and wrapping.
        /// </summary>
        public IActionResult Index(MsgPlacardRead data, string right)
        {
            //列表数据
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //搜索参数
            string param = "";
            param += "UserId:\"" + data.UserId + "\",";
            // param always holds the UserId fragment by this point, so the wrapping always runs.
            if (!string.IsNullOrEmpty(param))
            {
                param = param.TrimEnd(',');
                param = ", where: {" + param + "}";
            }
            ViewBag.Condition = param;

            return View();
        }

        public JsonResult IndexData(MsgPlacardRead data, int page = 1, int limit = 30)
        {

            Dictionary<string, string> SearchData = new Dictionary<string, string>();
            // Field names are paired with mode codes that are passed unchanged to
            // AdminContentOther.IndexData, which decides how each request field is matched.
            SearchData.Add("CreateDate", "3");
            SearchData.Add("UserId", "2");

            // Rows come back newest Id first, one page of limit rows, with soft-deleted rows
            // excluded. The result dictionary's "data" entry holds the rows as dictionaries.
            Dictionary<string, object> Result = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("MsgPlacardRead", SearchData, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            List<Dictionary<string, object>> AllData = Result["data"] as List<Dictionary<string, object>>;
            foreach (var item in AllData)
            {
                // Replaces the numeric PlacardId with whatever GetMsgPlacardInfo returns for it.
                // int.Parse throws if the stored value is not an integer.
                item["PlacardId"] = RelationClass.GetMsgPlacardInfo(int.Parse(item["PlacardId"].ToString()));
                // Adds a display column: "是" only when ReadFlag is exactly "1", and "否" for any
                // other value.
                item["ReadFlagName"] = item["ReadFlag"].ToString() == "1" ? "是" : "否";
            }

            return Json(Result);
        }



        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        [HttpPost]
        public string Add(MsgPlacardRead data)
        {
            Dictionary<string, object> Dict = new Dictionary<string, object>();
            Dict.Add("PlacardId",data.PlacardId);
            Dict.Add("UserId",data.UserId);
            Dict.Add("ReadFlag",data.ReadFlag);
            Dict.Add("Remark",data.Remark);
            Dict.Add("SeoTitle",data.SeoTitle);
            Dict.Add("SeoKeyword",data.SeoKeyword);
            Dict.Add("SeoDescription",data.SeoDescription);

            // Inserts only the listed columns into the MsgPlacardRead table through the shared
            // content helper.
            var ReplaceId = new AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables).Add("MsgPlacardRead", Dict, 0, true);
            AddSysLog(data.Id.ToString(), "MsgPlacardRead", "add");
            bsdb.SaveChanges();

            return "success";
        }


        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // An unknown or zero Id yields an empty entity, so the view always receives a non-null
            // ViewBag.data.
            MsgPlacardRead data = bsdb.MsgPlacardRead.Where(m => m.Id == Id).FirstOrDefault() ?? new MsgPlacardRead();
            ViewBag.data = data;

            return View();
        }

        [HttpPost]
        public string Edit(MsgPlacardRead data)
        {
            Dictionary<string, object> Dict = new Dictionary<string, object>();
            Dict.Add("PlacardId",data.PlacardId);
            Dict.Add("UserId",data.UserId);
            Dict.Add("ReadFlag",data.ReadFlag);
            Dict.Add("Remark",data.Remark);
            Dict.Add("SeoTitle",data.SeoTitle);
            Dict.Add("SeoKeyword",data.SeoKeyword);
            Dict.Add("SeoDescription",data.SeoDescription);

            // Updates only the listed columns of the row whose Id is data.Id.
            new AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables).Edit("MsgPlacardRead", Dict, data.Id);
            AddSysLog(data.Id.ToString(), "MsgPlacardRead", "update");

            bsdb.SaveChanges();

            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list, for example "3,7", which produces two Edit calls. A
            // trailing comma gives an empty piece, and int.Parse then throws a FormatException.
            string[] Listid = Id.Split(',');
            // The log entry is written before the loop, so it is recorded even if a later id fails
            // to parse.
            AddSysLog(Id, "MsgPlacardRead", "del");

            foreach (var item in Listid)
            {
                int ids = int.Parse(item);
                Dictionary<string, object> Dict = new Dictionary<string, object>();
                // Deletion is a soft delete: Status -1 hides the row from IndexData and
                // ExportExcel.
                Dict.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables).Edit("MsgPlacardRead", Dict, ids);
            }

            bsdb.SaveChanges();

            return "success";
        }

        public string Open(string Id)
        {
            string[] Listid = Id.Split(',');
            AddSysLog(Id, "MsgPlacardRead", "open");

            foreach (var item in Listid)
            {
                int ids = int.Parse(item);
                Dictionary<string, object> Dict = new Dictionary<string, object>();
                // Status 1 marks each listed row as open; the id parsing is the same as in Delete.
                Dict.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables) .Edit("MsgPlacardRead", Dict, ids);
            }

            bsdb.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] Listid = Id.Split(',');
            AddSysLog(Id, "MsgPlacardRead", "close");

            foreach (var item in Listid)
            {
                int ids = int.Parse(item);
                Dictionary<string, object> Dict = new Dictionary<string, object>();
                // Status 0 marks each listed row as closed, and the row stays visible in the list
                // because 0 > -1.
                Dict.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables).Edit("MsgPlacardRead", Dict, ids);
            }

            bsdb.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value and the row Id to AdminContentOther.Sort for this table.
            new AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables).Sort("MsgPlacardRead", Sort, Id);
            AddSysLog(Id.ToString(), "MsgPlacardRead", "sort");

            return "success";
        }


        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before LitJson parses it as an array
            // of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData Lists = JsonMapper.ToObject(ExcelData);

            //去除表头开始循环获取
            for (int i = 1; i < Lists.Count; i++)
            {
                JsonData item = Lists[i];

                MsgPlacardRead NewRow = new MsgPlacardRead();
                NewRow.CreateDate = DateTime.Now;
                NewRow.UpdateDate = DateTime.Now;
                // Each row is added and saved on its own, so rows saved before a failure remain
                // stored.
                bsdb.MsgPlacardRead.Add(NewRow);
                bsdb.SaveChanges();
            }

            AddSysLog("0", "MsgPlacardRead", "Import");
            return "success";
        }

        public JsonResult ExportExcel(MsgPlacardRead data)
        {
            Dictionary<string, string> SearchData = new Dictionary<string, string>();
            SearchData.Add("CreateDate", "3");
            SearchData.Add("UserId", "2");

            // Page 1 with a limit of 20000 caps the export at 20000 rows. The Status>-1 filter
            // excludes soft-deleted rows, as in IndexData.
            Dictionary<string, object> Result = new AdminContentOther(_accessor.HttpContext,PublicFunction.BsTables).IndexData("MsgPlacardRead", SearchData, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            List<Dictionary<string, object>> AllData = Result["data"] as List<Dictionary<string, object>>;
            foreach (var item in AllData)
            {
                // Enriches each row the same way IndexData does, so exported rows match the list
                // view.
                item["PlacardId"] = RelationClass.GetMsgPlacardInfo(int.Parse(item["PlacardId"].ToString()));
                item["ReadFlagName"] = item["ReadFlag"].ToString() == "1" ? "是" : "否";
            }



            Dictionary<string, object> ReturnJson = new Dictionary<string, object>();
            ReturnJson.Add("Status", "1");
            // The file name carries a timestamp to the second, with a literal T between the date
            // and the time.
            ReturnJson.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            ReturnJson.Add("Obj", AllData);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary alongside the rows in Obj.
            ReturnJson.Add("Fields", Fields);

            AddSysLog("0", "MsgPlacardRead", "ExportExcel");
            return Json(ReturnJson);
        }

    }

}

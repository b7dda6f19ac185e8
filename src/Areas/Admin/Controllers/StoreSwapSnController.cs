/*
 * Admin back-office controller for the StoreSwapSn table. Most actions build a column or value
 * dictionary and hand it to Library.AdminContentOther, which runs the actual list, insert, update
 * and sort work. The list and export actions share the same filter-building steps. After fetching
 * rows, they swap numeric codes and ids for display text and maker details. Status acts as a
 * soft-delete flag: Delete writes -1, Close writes 0 and Open writes 1, and both the list and the
 * export hide rows below zero.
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
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class StoreSwapSnController : BaseController
    {
        /// <summary>
        /// Every request sets its own connection string from app settings. It throws if
        /// the SqlConnStr key is missing.
        /// </summary>
        public StoreSwapSnController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// Renders the list page shell only; the data argument is unused here and the rows are
        /// fetched separately through IndexData.
        /// </summary>
        public IActionResult Index(StoreSwapSn data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON, with page defaulting to 1 and limit to 30, newest
        /// first by Id. Each row's codes are then rewritten into display text for the grid.
        /// </summary>
        public JsonResult IndexData(StoreSwapSn data, string MakerCode, string RealName, string SnTypeSelect, string SwapStatusSelect, string BizStatusSelect, string RiskStatusSelect, int page = 1, int limit = 30)
        {
            // Column names that AdminContentOther.IndexData may filter on from the request, each
            // paired with a code that IndexData itself interprets.
            Dictionary<string, string> Fields = new Dictionary<string, string>();
            Fields.Add("BrandId", "1");
            Fields.Add("SnNo", "1");
            Fields.Add("StandardDate", "3");
            Fields.Add("SwapSnNo", "1");
            Fields.Add("SwapApplyOrderNo", "1");
            Fields.Add("SwapApplyDate", "3");
            // Every extra clause starts with " and ", so IndexData can append the string after its
            // own conditions; this base clause hides rows that Delete marked with Status -1.
            string ex_where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // Backslashes are doubled and single quotes doubled before the value is placed
                // inside quotes, so a name like O'Neil becomes O''Neil in the SQL text.
                ex_where += " and UserId in (select UserId from UserForMakerCode where MakerCode='"+ MakerCode.Replace("\\", "\\\\").Replace("'", "''") +"')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                ex_where += " and UserId in (select UserId from UserForRealName where RealName='" + RealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(SnTypeSelect))
            {
                // int.Parse throws on any non-numeric select value, so an invalid filter fails the
                // request instead of being ignored.
                ex_where += " and SnType=" + int.Parse(SnTypeSelect);
            }
            if (!string.IsNullOrEmpty(SwapStatusSelect))
            {
                ex_where += " and SwapStatus=" + int.Parse(SwapStatusSelect);
            }
            if (!string.IsNullOrEmpty(BizStatusSelect))
            {
                ex_where += " and BizStatus=" + int.Parse(BizStatusSelect);
            }
            if (!string.IsNullOrEmpty(RiskStatusSelect))
            {
                ex_where += " and RiskStatus=" + int.Parse(RiskStatusSelect);
            }

            Dictionary<string, object> dt = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreSwapSn", Fields, "Id desc", "0", page, limit, ex_where);
            // The row list is read back from the "data" key of IndexData's result and edited in
            // place, so the changes below show up in the JSON built from dt.
            List<Dictionary<string, object>> list = dt["data"] as List<Dictionary<string, object>>;
            foreach(Dictionary<string, object> one in list)
            {
                // BrandId is replaced by brand info and SwapExtProductTypes by a brand list, both
                // from RelationClass; these columns must hold parseable values or the loop throws.
                one["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(one["BrandId"].ToString()));
                one["SwapExtProductTypes"] = RelationClass.GetKqProductBrandList(one["SwapExtProductTypes"].ToString());
                int UserId = int.Parse(one["UserId"].ToString());
                // This runs one user query per row. A missing user yields a blank Users object, so
                // the maker fields fall back to its defaults instead of failing.
                Users users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                one["MakerCode"] = users.MakerCode;//创客编号
                one["MakerName"] = users.RealName;//创客名称
                int SnType = int.Parse(one["SnType"].ToString());
                // Only codes 0 and 1 are mapped to labels; any other SnType value is left as the
                // original number.
                if(SnType == 0)
                    one["SnType"] = "购买机具";
                if (SnType == 1)
                    one["SnType"] = "赠送机具";
                int SwapStatus = int.Parse(one["SwapStatus"].ToString());
                // Swap status codes 0, 1 and 2 each get a label, and other values stay numeric;
                // the same pattern is used for the business and risk status columns below.
                if (SwapStatus == 0)
                    one["SwapStatus"] = "未兑换";
                if (SwapStatus == 1)
                    one["SwapStatus"] = "兑换中";
                if (SwapStatus == 2)
                    one["SwapStatus"] = "已兑换";
                int BizStatus = int.Parse(one["BizStatus"].ToString());
                if (BizStatus == 0)
                    one["BizStatus"] = "正常";
                if (BizStatus == 1)
                    one["BizStatus"] = "异常";
                int RiskStatus = int.Parse(one["RiskStatus"].ToString());
                if (RiskStatus == 0)
                    one["RiskStatus"] = "未风控";
                if(RiskStatus == 1)
                    one["RiskStatus"] = "已风控";
            }

            JsonResult json = Json(dt);
            return json;
        }
        /// <summary>
        /// GET form for a new record; only permission info is passed to the view.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(StoreSwapSn data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Remark", data.Remark);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            int Id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("StoreSwapSn", dic);
            AddSysLog(data.Id.ToString(), "StoreSwapSn", "add");
            // Commits pending changes on the EF context after the insert and the log call.
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Loads the record for the edit form. An unknown or zero Id gives an empty StoreSwapSn, so
        /// the view opens with blank fields instead of throwing.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            StoreSwapSn data = db.StoreSwapSn.Where(m => m.Id == Id).FirstOrDefault() ?? new StoreSwapSn();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(StoreSwapSn data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Remark", data.Remark);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreSwapSn", dic, data.Id);
            AddSysLog(data.Id.ToString(), "StoreSwapSn", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Takes a comma-separated id list, e.g. "3,7", and soft-deletes each id by setting Status
        /// to -1 one row at a time. The log entry is written first with the whole raw string. An
        /// empty or non-numeric piece makes int.Parse throw partway through the loop.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "StoreSwapSn", "del");
            foreach (string one in ids)
            {
                int this_id = int.Parse(one);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreSwapSn", dic, this_id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same comma-separated batch pattern as Delete, but sets Status to 1 so the rows count as
        /// enabled.
        /// </summary>
        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "StoreSwapSn", "open");
            foreach (string one in ids)
            {
                int this_id = int.Parse(one);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreSwapSn", dic, this_id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same batch pattern as Open, setting Status to 0; these rows still pass the Status&gt;-1
        /// list filter.
        /// </summary>
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "StoreSwapSn", "close");
            foreach (string one in ids)
            {
                int this_id = int.Parse(one);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreSwapSn", dic, this_id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Passes the new sort value for a single id to AdminContentOther.Sort. Unlike the other
        /// write actions, it does not call db.SaveChanges afterwards.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("StoreSwapSn", Sort, Id);
            AddSysLog(Id.ToString(), "StoreSwapSn", "sort");
            return "success";
        }
        /// <summary>
        /// Expects URL-encoded JSON from an uploaded sheet, decodes it and parses it with LitJson.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData dt = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so the first array entry is skipped. Each remaining entry adds
            // one row stamped with the current time, and SaveChanges is called per row.
            for(int i = 1; i < dt.Count; i++)
            {
                JsonData data = dt[i]; 
                db.StoreSwapSn.Add(new StoreSwapSn()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "StoreSwapSn", "Import");
            return "success";
        }
        /// <summary>
        /// Builds the same filter as IndexData but returns up to 20000 matching rows in one batch,
        /// plus a file name and header map for the client to build a spreadsheet.
        /// </summary>
        public JsonResult ExportExcel(StoreSwapSn data, string MakerCode, string RealName, string SnTypeSelect, string SwapStatusSelect, string BizStatusSelect, string RiskStatusSelect)
        {
            Dictionary<string, string> Fields = new Dictionary<string, string>();
            Fields.Add("BrandId", "1");
            Fields.Add("SnNo", "1");
            Fields.Add("StandardDate", "3");
            Fields.Add("SwapSnNo", "1");
            Fields.Add("SwapApplyOrderNo", "1");
            Fields.Add("SwapApplyDate", "3");
            string ex_where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                ex_where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + MakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                ex_where += " and UserId in (select UserId from UserForRealName where RealName='" + RealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(SnTypeSelect))
            {
                ex_where += " and SnType=" + int.Parse(SnTypeSelect);
            }
            if (!string.IsNullOrEmpty(SwapStatusSelect))
            {
                ex_where += " and SwapStatus=" + int.Parse(SwapStatusSelect);
            }
            if (!string.IsNullOrEmpty(BizStatusSelect))
            {
                ex_where += " and BizStatus=" + int.Parse(BizStatusSelect);
            }
            if (!string.IsNullOrEmpty(RiskStatusSelect))
            {
                ex_where += " and RiskStatus=" + int.Parse(RiskStatusSelect);
            }
            // Page 1 with a limit of 20000 caps the export size, and the string argument names
            // exactly the columns to select. Rows still ordered newest first by Id.
            Dictionary<string, object> dt = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreSwapSn", Fields, "Id desc", "0", 1, 20000, ex_where,"UserId,BrandId,SnNo,SnType,StandardDate,PosType,SwapStatus,BizStatus,RiskStatus,SwapExtProductTypes,SwapSnNo,SwapApplyOrderNo,SwapApplyDate,Remark",false);
            List<Dictionary<string, object>> list = dt["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> one in list)
            {
                one["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(one["BrandId"].ToString()));
                one["SwapExtProductTypes"] = RelationClass.GetKqProductBrandList(one["SwapExtProductTypes"].ToString());
                int UserId = int.Parse(one["UserId"].ToString());
                Users users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                one["MakerCode"] = users.MakerCode;//创客编号
                one["MakerName"] = users.RealName;//创客名称
                int SnType = int.Parse(one["SnType"].ToString());
                if (SnType == 0)
                    one["SnType"] = "购买机具";
                if (SnType == 1)
                    one["SnType"] = "赠送机具";
                int SwapStatus = int.Parse(one["SwapStatus"].ToString());
                if (SwapStatus == 0)
                    one["SwapStatus"] = "未兑换";
                if (SwapStatus == 1)
                    one["SwapStatus"] = "兑换中";
                if (SwapStatus == 2)
                    one["SwapStatus"] = "已兑换";
                int BizStatus = int.Parse(one["BizStatus"].ToString());
                if (BizStatus == 0)
                    one["BizStatus"] = "正常";
                if (BizStatus == 1)
                    one["BizStatus"] = "异常";
                int RiskStatus = int.Parse(one["RiskStatus"].ToString());
                if (RiskStatus == 0)
                    one["RiskStatus"] = "未风控";
                if (RiskStatus == 1)
                    one["RiskStatus"] = "已风控";
                // UserId is needed only to look up maker details, so it is dropped afterwards and
                // does not appear as an export column.
                one.Remove("UserId");
            }
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Status","1");
            // The file name carries the current time to the second, e.g. "2024-05-01T09:30:00"
            // before the .xlsx extension.
            dic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic.Add("Obj", list);
            // Maps each row key to its column header; keys missing from this map, such as any
            // extra column IndexData may add, get no header here.
            Dictionary<string, object> diclist = new Dictionary<string, object>();
            diclist.Add("MakerCode", "创客编号");
            diclist.Add("MakerName", "创客名称");
            diclist.Add("BrandId", "产品类型");
            diclist.Add("SnNo", "激活SN");
            diclist.Add("SnType", "SN类型");
            diclist.Add("StandardDate", "达标日期");
            diclist.Add("PosType", "POS类型");
            diclist.Add("SwapStatus", "兑换状态");
            diclist.Add("BizStatus", "业务状态");
            diclist.Add("RiskStatus", "风控状态");
            diclist.Add("SwapSnNo", "兑换SN");
            diclist.Add("SwapExtProductTypes", "兑换产品类型");
            diclist.Add("SwapApplyOrderNo", "兑换申请单号");
            diclist.Add("SwapApplyDate", "兑换时间");
            diclist.Add("Remark", "备注");
            dic.Add("Fields", diclist);
            AddSysLog("0", "StoreSwapSn", "ExportExcel");
            JsonResult json = Json(dic);
            return json;
        }
    }
}

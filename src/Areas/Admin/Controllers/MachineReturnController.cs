using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin"), Route("Admin/[controller]/[action]")]
    public class MachineReturnController : BaseController
    {
        public MachineReturnController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Assigns the connection string to a static field on the shared MySQL helper each time
            // the controller is built, so any raw SQL run through that helper during this request
            // uses the "SqlConnStr" app setting.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Backslashes are doubled first and single quotes second, so that a value can sit inside
        /// the single-quoted literals of the where fragments built below. For example, O'Neil
        /// becomes O''Neil and a\b becomes a\\b. A null argument would throw, so callers only pass
        /// values already checked with string.IsNullOrEmpty.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public IActionResult Index(MySystem.Models.MachineReturn data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Serves one page of return records as JSON. It builds an extra where fragment from the
        /// optional filters and hands it, with the search field map, "Id desc" ordering, page and
        /// limit, to AdminContentOther.IndexData. It then rewrites each returned row in place, so
        /// the same jsondata object carries the resolved brand, store, maker and audit-status text
        /// back to the client.
        /// </summary>
        public JsonResult IndexData(MySystem.Models.MachineReturn data, string MakerCode, string RealName, string ToStoreNo, string ToStoreName, string AuditStatusSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> search = new Dictionary<string, string>();
            search.Add("ApplyNo", "1");
            search.Add("CreateDate", "3");
            search.Add("DeviceSnNos", "2");
            search.Add("BrandId", "0");
            // Status -1 is what Delete writes. This base condition keeps soft-deleted rows out of
            // the list, while both Open (1) and Close (0) rows still show.
            string swhere = " and Status>-1";
            // Each filter that is present adds its own "and ... in (subquery)" clause, so filters
            // combine with AND. Given both MakerCode and RealName, a row must belong to a user
            // matching both.
            if (!string.IsNullOrEmpty(MakerCode))
            {
                swhere = swhere + " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                swhere = swhere + " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(ToStoreNo))
            {
                swhere = swhere + " and ToStoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(ToStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(ToStoreName))
            {
                swhere = swhere + " and ToStoreId in (select StoreId from StoreForName where Name='" + SqlEscape(ToStoreName) + "')";
            }
            // The status filter is applied only when the text parses as an integer. "0" adds "and
            // AuditStatus=0", while "abc" or an empty value adds nothing and every status is
            // listed.
            if (!string.IsNullOrEmpty(AuditStatusSelect) && int.TryParse(AuditStatusSelect, out int auditStatusValue))
            {
                swhere = swhere + " and AuditStatus=" + auditStatusValue;
            }
            Dictionary<string, object> jsondata = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineReturn", search, "Id desc", "0", page, limit, swhere);
            var list = jsondata["data"] as List<Dictionary<string, object>>;
            // Rows are changed in place. Every lookup below parses the raw column with int.Parse,
            // so a row whose BrandId, ToStoreId, UserId or AuditStatus is not an integer string
            // throws and the request fails.
            foreach (var item in list)
            {
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                int ToStoreId = int.Parse(item["ToStoreId"].ToString());
                // A store or user that no longer exists falls back to a new empty object, so its
                // number and name fields go out as null instead of throwing. Each row costs two
                // separate database queries.
                MySystem.Models.StoreHouse _ToStore = db.StoreHouse.Where(m => m.Id == ToStoreId).FirstOrDefault() ?? new MySystem.Models.StoreHouse();
                item["ToStoreNo"] = _ToStore.StoreNo;
                item["ToStoreName"] = _ToStore.StoreName;
                int UserId = int.Parse(item["UserId"].ToString());
                MySystem.Models.Users _user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new MySystem.Models.Users();
                item["MakerCode"] = _user.MakerCode;
                item["MakerName"] = _user.RealName;
                // Only the values 0, 1 and 2 are replaced with display text. Any other status is
                // left as its number.
                int AuditStatus = int.Parse(item["AuditStatus"].ToString());
                if (AuditStatus == 0)
                    item["AuditStatus"] = "未审核";
                if (AuditStatus == 1)
                    item["AuditStatus"] = "审核通过，退货成功";
                if (AuditStatus == 2)
                    item["AuditStatus"] = "审核失败，退货失败";
            }
            return Json(jsondata);
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]

        public string Add(MySystem.Models.MachineReturn data, string MakerCode)
        {
            Dictionary<string, object> list = new Dictionary<string, object>();
            MySystem.Models.UserForMakerCode _user = db.UserForMakerCode.Where(m => m.MakerCode == MakerCode).FirstOrDefault();
            if (_user == null)
            {
                return "创客编号不存在";
            }
            list.Add("UserId", _user.UserId);
            list.Add("BrandId", data.BrandId);
            list.Add("ToStoreId", data.ToStoreId);
            list.Add("DeviceNum", data.DeviceNum);
            list.Add("DeviceSnNos", data.DeviceSnNos);
            list.Add("Remark", data.Remark);
            int newid = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MachineReturn", list, 0);
            AddSysLog(data.Id.ToString(), "MachineReturn", "add");
            // Commits whatever is pending on the db context after the insert made through
            // AdminContentOther and the log call.
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// An unknown or missing Id yields an empty MachineReturn. The user and store lookups then
        /// search for id 0 and fall back to empty objects, so the view gets null codes and names
        /// instead of an error.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var editData = db.MachineReturn.Where(m => m.Id == Id).FirstOrDefault() ?? new MySystem.Models.MachineReturn();
            ViewBag.data = editData;
            MySystem.Models.Users _user = db.Users.Where(m => m.Id == editData.UserId).FirstOrDefault() ?? new MySystem.Models.Users();
            ViewBag.MakerCode = _user.MakerCode;
            ViewBag.RealName = _user.RealName;
            MySystem.Models.StoreHouse _ToStore = db.StoreHouse.Where(m => m.Id == editData.ToStoreId).FirstOrDefault() ?? new MySystem.Models.StoreHouse();
            ViewBag.StoreNo = _ToStore.StoreNo;
            ViewBag.StoreName = _ToStore.StoreName;
            ViewBag.BrandName = RelationClass.GetKqProductBrandInfo(editData.BrandId);
            return View();
        }
        [HttpPost]
        public string Edit(MySystem.Models.MachineReturn data)
        {
            Dictionary<string, object> list = new Dictionary<string, object>();
            list.Add("BrandId", data.BrandId);
            list.Add("ToStoreId", data.ToStoreId);
            list.Add("DeviceNum", data.DeviceNum);
            list.Add("DeviceSnNos", data.DeviceSnNos);
            list.Add("Remark", data.Remark);
            list.Add("SeoTitle", data.SeoTitle);
            list.Add("SeoKeyword", data.SeoKeyword);
            list.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineReturn", list, data.Id);
            AddSysLog(data.Id.ToString(), "MachineReturn", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list such as "3,7", which leads to one Edit call per id, each
        /// setting Status to -1. The log entry is written once with the whole list before the loop.
        /// If a later part fails int.Parse, the earlier ids have already been edited when the
        /// exception is thrown.
        /// </summary>
        public string Delete(string Id)
        {
            var idarr = Id.Split(',');
            AddSysLog(Id, "MachineReturn", "del");
            foreach (var _id in idarr)
            {
                var iid = int.Parse(_id);
                Dictionary<string, object> list = new Dictionary<string, object>();
                list.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineReturn", list, iid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Works like Delete over a comma-separated id list, but writes Status 1 to each row.
        /// Because the list filter is Status&gt;-1, a deleted row set back to 1 becomes visible
        /// again.
        /// </summary>
        public string Open(string Id)
        {
            var idarr = Id.Split(',');
            AddSysLog(Id, "MachineReturn", "open");
            foreach (var _id in idarr)
            {
                var iid = int.Parse(_id);
                Dictionary<string, object> list = new Dictionary<string, object>();
                list.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineReturn", list, iid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Works like Open, but writes Status 0. Closed rows still pass the Status&gt;-1 filter, so
        /// they stay in the list and in the export.
        /// </summary>
        public string Close(string Id)
        {
            var idarr = Id.Split(',');
            AddSysLog(Id, "MachineReturn", "close");
            foreach (var _id in idarr)
            {
                var iid = int.Parse(_id);
                Dictionary<string, object> list = new Dictionary<string, object>();
                list.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineReturn", list, iid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Passes the new sort value and the row id straight to AdminContentOther.Sort, then logs
        /// the change. Unlike the other write actions, it does not call db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MachineReturn", Sort, Id);
            AddSysLog(Id.ToString(), "MachineReturn", "sort");
            return "success";
        }
        public string Import(string ExcelData)
        {
            // The posted data arrives URL-encoded and is decoded before LitJson parses it into a
            // JsonData list.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData list = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 is skipped. A list of n elements adds n-1
            // rows, and each row is saved on its own inside the loop.
            for (int i = 1; i < list.Count; i++)
            {
                db.MachineReturn.Add(new MachineReturn
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "MachineReturn", "Import");
            return "success";
        }


        /// <summary>
        /// Applies the same filters as IndexData, but requests page 1 with up to 20000 rows and an
        /// explicit column list. The response is a JSON package of rows plus column headers for the
        /// client to turn into a spreadsheet.
        /// </summary>
        public JsonResult ExportExcel(MySystem.Models.MachineReturn data, string MakerCode, string RealName, string ToStoreNo, string ToStoreName, string AuditStatusSelect)
        {
            Dictionary<string, string> search = new Dictionary<string, string>();
            search.Add("ApplyNo", "1");
            search.Add("CreateDate", "3");
            search.Add("DeviceSnNos", "2");
            search.Add("BrandId", "0");
            string swhere = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                swhere = swhere + " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                swhere = swhere + " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(ToStoreNo))
            {
                swhere = swhere + " and ToStoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(ToStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(ToStoreName))
            {
                swhere = swhere + " and ToStoreId in (select StoreId from StoreForName where Name='" + SqlEscape(ToStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(AuditStatusSelect) && int.TryParse(AuditStatusSelect, out int auditStatusValue))
            {
                swhere = swhere + " and AuditStatus=" + auditStatusValue;
            }
            Dictionary<string, object> jsondata = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineReturn", search, "Id desc", "0", 1, 20000, swhere, @"ApplyNo,UserId,BrandId,DeviceNum,ToStoreId,DeviceDesc,AuditStatus,Operator,Remark,CreateDate,UpdateDate", false);
            var list = jsondata["data"] as List<Dictionary<string, object>>;
            foreach (var item in list)
            {
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                int ToStoreId = int.Parse(item["ToStoreId"].ToString());
                MySystem.Models.StoreHouse _ToStore = db.StoreHouse.Where(m => m.Id == ToStoreId).FirstOrDefault() ?? new MySystem.Models.StoreHouse();
                item["ToStoreNo"] = _ToStore.StoreNo;
                item["ToStoreName"] = _ToStore.StoreName;
                int UserId = int.Parse(item["UserId"].ToString());
                MySystem.Models.Users _user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new MySystem.Models.Users();
                item["MakerCode"] = _user.MakerCode;
                // The maker name is stored under "RealName" here rather than "MakerName" as in
                // IndexData, because that is the key the header map below uses.
                item["RealName"] = _user.RealName;
                int AuditStatus = int.Parse(item["AuditStatus"].ToString());
                if (AuditStatus == 0)
                    item["AuditStatus"] = "未审核";
                if (AuditStatus == 1)
                    item["AuditStatus"] = "审核通过，退货成功";
                if (AuditStatus == 2)
                    item["AuditStatus"] = "审核失败，退货失败";
                // The raw id columns are dropped once they have been resolved, so only the
                // readable store and maker fields reach the export.
                item.Remove("UserId");
                item.Remove("ToStoreId");
            }
            Dictionary<string, object> jsondataInfo = new Dictionary<string, object>();
            jsondataInfo.Add("Status", "1");
            // The file name carries the current time, formatted as year-month-day, a literal T,
            // then hours:minutes:seconds.
            jsondataInfo.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            jsondataInfo.Add("Obj", list);
            // Maps each row key to its column header. Rows hold the same keys, which lets the
            // client match values to headers by name.
            Dictionary<string, object> fileds = new Dictionary<string, object>();
            fileds.Add("ApplyNo", "退货申请订单号");
            fileds.Add("MakerCode", "创客编号");
            fileds.Add("RealName", "创客名称");
            fileds.Add("BrandId", "产品类型");
            fileds.Add("DeviceNum", "创客申请退货数量");
            fileds.Add("ToStoreNo", "退回仓库编号");
            fileds.Add("ToStoreName", "退回仓库名称");
            fileds.Add("DeviceDesc", "设备描述");
            fileds.Add("AuditStatus", "订单状态");
            fileds.Add("Remark", "创客退货备注");
            fileds.Add("Operator", "操作人员");
            fileds.Add("CreateDate", "退货申请时间");
            fileds.Add("UpdateDate", "退货审核时间");
            jsondataInfo.Add("Fields", fileds);
            AddSysLog("0", "MachineReturn", "ExportExcel");
            return Json(jsondataInfo);
        }

    }
}

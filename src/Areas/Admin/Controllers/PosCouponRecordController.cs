/*
 * Serves the admin screens for PosCouponRecord rows: listing and export with filters, add, edit,
 * status changes, sorting and import. IndexData and ExportExcel build the same extra SQL condition
 * string from query values and pass it to AdminContentOther.IndexData. They then rewrite each
 * returned row so that coupon and user ids become coupon info and user maker codes and real names.
 * Delete, Open and Close split a comma-separated id list and set Status to -1, 1 or 0
 * respectively. Both listing paths filter on Status>-1, so deleted rows disappear from lists and
 * exports while closed rows stay. Every action that changes data also writes a log entry through
 * AddSysLog.
 */
using Aliyun.OSS;
using Library;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Areas.Admin.Controllers;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PosCouponRecordController : BaseController
    {
        public PosCouponRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Every instance of this controller sets this request's connection string from the
            // SqlConnStr setting before any action runs; other requests are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles each backslash and then each single quote so the value can sit inside a
        /// single-quoted SQL literal. For example, a'b becomes a''b, and a\b becomes a\\b.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Only fills ViewBag for the view. The data and OrderNo arguments are passed through or
        /// ignored, and nothing is queried here.
        /// </summary>
        public IActionResult Index(PosCouponRecord data, string right, string OrderNo)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            ViewBag.OrderNo = OrderNo;
            return View();
        }

        public JsonResult IndexData(PosCouponRecord data, string PosCouponIdSelect, string FromUserIdMakerCode, string FromUserIdRealName, string ToUserIdMakerCode, string ToUserIdRealName, string ChangeKindSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> searcher = new Dictionary<string, string> { { "OrderNo", "1" } };
            // Status -1 is what Delete writes, so this base condition hides deleted rows. Rows
            // closed with 0 or opened with 1 still match.
            string sqlWhere = " and Status>-1";

            if (!string.IsNullOrEmpty(PosCouponIdSelect))
            {
                // The numeric filters go through CheckInt and are concatenated without quotes. The
                // text filters below are quoted and escaped instead.
                sqlWhere += " and PosCouponId=" + Library.function.CheckInt(PosCouponIdSelect);
            }
            if (!string.IsNullOrEmpty(FromUserIdMakerCode))
            {
                // MakerCode and RealName are not columns of this table. They are matched through
                // the UserForMakerCode and UserForRealName tables, and the resulting UserId set
                // restricts FromUserId or ToUserId. Filters combine with AND, so giving both a
                // maker code and a real name requires a user matching both.
                sqlWhere += " and FromUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(FromUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(FromUserIdRealName))
            {
                sqlWhere += " and FromUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(FromUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdMakerCode))
            {
                sqlWhere += " and ToUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(ToUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdRealName))
            {
                sqlWhere += " and ToUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(ToUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ChangeKindSelect))
            {
                sqlWhere += " and ChangeKind=" + Library.function.CheckInt(ChangeKindSelect);
            }

            // Pages with page and limit, orders newest id first, and appends sqlWhere after the
            // built-in conditions. sqlWhere starts with " and", so each added piece chains onto
            // those conditions.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PosCouponRecord", searcher, "Id desc", "0", page, limit, sqlWhere);

            var resultList = result["data"] as List<Dictionary<string, object>>;
            foreach (var item in resultList)
            {
                // Replaces the raw coupon id in place with whatever GetPosCouponsInfo returns. The
                // client therefore never sees the numeric PosCouponId.
                item["PosCouponId"] = RelationClass.GetPosCouponsInfo(int.Parse(item["PosCouponId"].ToString()));

                int FromUserId = int.Parse(Library.function.CheckInt(item["FromUserId"].ToString()));
                // Each row costs two Users queries, one for the sender and one for the receiver.
                // An id with no matching user falls back to a new Users, so the two name fields
                // take that object's defaults instead of throwing.
                Users FromUserId_info = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Users();
                item["FromUserIdMakerCode"] = FromUserId_info.MakerCode;
                item["FromUserIdRealName"] = FromUserId_info.RealName;
                // The raw id key is removed after the lookup, so the JSON carries only the derived
                // maker code and real name fields.
                item.Remove("FromUserId");

                int ToUserId = int.Parse(Library.function.CheckInt(item["ToUserId"].ToString()));
                Users ToUserId_info = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Users();
                item["ToUserIdMakerCode"] = ToUserId_info.MakerCode;
                item["ToUserIdRealName"] = ToUserId_info.RealName;
                item.Remove("ToUserId");
            }

            JsonResult json = Json(result);
            return json;
        }

        public IActionResult Add(string right, string OrderNo)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.OrderNo = OrderNo;
            return View();
        }

        [HttpPost]
        public string Add(PosCouponRecord data)
        {
            // Only these four properties are written. Any other field posted on PosCouponRecord is
            // dropped.
            Dictionary<string, object> pair = new Dictionary<string, object>();
            pair.Add("OrderNo", data.OrderNo);
            pair.Add("SeoTitle", data.SeoTitle);
            pair.Add("SeoKeyword", data.SeoKeyword);
            pair.Add("SeoDescription", data.SeoDescription);
            // The returned id is the new row's key, while the log entry below is keyed by data.Id
            // from the posted model.
            int id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PosCouponRecord", pair);

            AddSysLog(data.Id.ToString(), "PosCouponRecord", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, string OrderNo, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.OrderNo = OrderNo;
            // With the default Id of 0 or an unknown id, the view receives an empty
            // PosCouponRecord, so the form renders blank rather than failing.
            PosCouponRecord data = db.PosCouponRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new PosCouponRecord();

            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(PosCouponRecord data)
        {
            Dictionary<string, object> pair = new Dictionary<string, object>();
            pair.Add("OrderNo", data.OrderNo);
            pair.Add("SeoTitle", data.SeoTitle);
            pair.Add("SeoKeyword", data.SeoKeyword);
            pair.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCouponRecord", pair, data.Id);

            AddSysLog(data.Id.ToString(), "PosCouponRecord", "update");
            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9". The log entry records the whole string
            // once, before any row is touched.
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "PosCouponRecord", "del");
            for (int i = 0; i < IdArr.Length; i++)
            {
                // int.Parse throws on any non-numeric piece, including the empty piece from an
                // input like "3,,9". Rows processed before that piece keep their new Status.
                int _id = int.Parse(IdArr[i]);
                Dictionary<string, object> pair = new Dictionary<string, object> { { "Status", -1 } };
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCouponRecord", pair, _id);
            }
            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "PosCouponRecord", "open");
            for (int i = 0; i < IdArr.Length; i++)
            {
                int _id = int.Parse(IdArr[i]);
                Dictionary<string, object> pair = new Dictionary<string, object> { { "Status", 1 } };
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCouponRecord", pair, _id);
            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "PosCouponRecord", "close");
            for (int i = 0; i < IdArr.Length; i++)
            {
                int _id = int.Parse(IdArr[i]);
                Dictionary<string, object> pair = new Dictionary<string, object> { { "Status", 0 } };
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosCouponRecord", pair, _id);
            }
            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // Unlike the other actions, this one does not call db.SaveChanges. The new sort value
            // is written only through AdminContentOther.Sort.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PosCouponRecord", Sort, Id);

            AddSysLog(Id.ToString(), "PosCouponRecord", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The client sends the sheet URL-encoded, so it is decoded before JSON parsing. It is
            // expected to be a JSON array of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);

            JsonData json = JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so element 0, the sheet's header row, is skipped. An array
            // with one element or none adds nothing but is still logged.
            for (int i = 1; i < json.Count; i++)
            {
                JsonData jd = json[i];
                db.PosCouponRecord.Add(new PosCouponRecord
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Saving inside the loop commits each row on its own. A failure partway through
                // leaves the earlier rows stored.
                db.SaveChanges();
            }

            AddSysLog("0", "PosCouponRecord", "Import");
            return "success";
        }

        public JsonResult ExportExcel(PosCouponRecord data, string PosCouponIdSelect, string FromUserIdMakerCode, string FromUserIdRealName, string ToUserIdMakerCode, string ToUserIdRealName, string ChangeKindSelect)
        {
            // Unlike IndexData, this searcher also carries a CreateDate entry with mode "3". The
            // filter code that follows is otherwise identical to IndexData, so changes to one
            // should be mirrored in the other.
            Dictionary<string, string> searcher = new Dictionary<string, string> {
                { "CreateDate", "3" },
                { "OrderNo", "1" }
             };
            string sqlWhere = " and Status>-1";

            if (!string.IsNullOrEmpty(PosCouponIdSelect))
            {
                sqlWhere += " and PosCouponId=" + Library.function.CheckInt(PosCouponIdSelect);
            }
            if (!string.IsNullOrEmpty(FromUserIdMakerCode))
            {
                sqlWhere += " and FromUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(FromUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(FromUserIdRealName))
            {
                sqlWhere += " and FromUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(FromUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdMakerCode))
            {
                sqlWhere += " and ToUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(ToUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdRealName))
            {
                sqlWhere += " and ToUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(ToUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ChangeKindSelect))
            {
                sqlWhere += " and ChangeKind=" + Library.function.CheckInt(ChangeKindSelect);
            }

            // Requests page 1 with a limit of 20000, the column list
            // PosCouponId,FromUserId,ToUserId,OrderNo,ChangeKind, and a final false argument. The
            // rows are then rewritten exactly as in IndexData.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PosCouponRecord", searcher, "Id desc", "0", 1, 20000, sqlWhere, "PosCouponId,FromUserId,ToUserId,OrderNo,ChangeKind", false);
            var resultList = result["data"] as List<Dictionary<string, object>>;
            foreach (var item in resultList)
            {
                item["PosCouponId"] = RelationClass.GetPosCouponsInfo(int.Parse(item["PosCouponId"].ToString()));

                int FromUserId = int.Parse(Library.function.CheckInt(item["FromUserId"].ToString()));
                Users FromUserId_info = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Users();
                item["FromUserIdMakerCode"] = FromUserId_info.MakerCode;
                item["FromUserIdRealName"] = FromUserId_info.RealName;
                item.Remove("FromUserId");

                int ToUserId = int.Parse(Library.function.CheckInt(item["ToUserId"].ToString()));
                Users ToUserId_info = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Users();
                item["ToUserIdMakerCode"] = ToUserId_info.MakerCode;
                item["ToUserIdRealName"] = ToUserId_info.RealName;
                item.Remove("ToUserId");
            }

            // Status "1", a timestamped .xlsx file name in Info, the rows in Obj and the column
            // labels in Fields make up the payload the export client reads.
            Dictionary<string, object> _Return = new Dictionary<string, object>();
            _Return.Add("Status", "1");
            _Return.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            _Return.Add("Obj", resultList);
            // These keys must match the keys left in each row after the rewrite above, with
            // FromUserId and ToUserId replaced by their MakerCode and RealName fields. Each value
            // is the column header shown in the sheet.
            Dictionary<string, object> _Fields = new Dictionary<string, object>();
            _Fields.Add("PosCouponId", "机具券Id");
            _Fields.Add("FromUserIdMakerCode", "来源创客创客编号");
            _Fields.Add("FromUserIdRealName", "来源创客真实姓名");
            _Fields.Add("ToUserIdMakerCode", "目标创客创客编号");
            _Fields.Add("ToUserIdRealName", "目标创客真实姓名");
            _Fields.Add("OrderNo", "单号");
            _Fields.Add("ChangeKind", "变更类型");
            _Return.Add("Fields", _Fields);

            AddSysLog("0", "PosCouponRecord", "ExportExcel");
            JsonResult json = Json(_Return);
            return json;
        }
    }
}

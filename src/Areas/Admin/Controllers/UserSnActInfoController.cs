/*
 * Serves the admin pages for UserSnActInfo records, which tie an SN to a user, a brand,
 * storehouses and an activation state. IndexData and ExportExcel build the same SQL filter string
 * and hand it to AdminContentOther.IndexData. They then rewrite each returned row in place,
 * turning ids and codes into display text before it is serialized. The write actions change rows
 * through AdminContentOther, record an entry with AddSysLog and call db.SaveChanges. Soft deletes
 * set Status to -1, and both queries filter on Status>-1, so deleted rows stop showing up in the
 * list and the export.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Library;
using Aliyun.OSS;
using LitJson;
using NPOI.HSSF.UserModel;
using Microsoft.AspNetCore.Mvc.Controllers;
namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserSnActInfoController : BaseController
    {
        /// <summary>
        /// Hands the injected services to BaseController. The members the actions rely on, such as
        /// db, _accessor and RightInfo, are not declared in this class and come from that base.
        /// </summary>
        public UserSnActInfoController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, Microsoft.Extensions.Options.IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // Sets the connection string for the current request, so each request has its own value
            // for its OtherMySqlConn calls; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        #region 基本操作
        /// <summary>
        /// Only renders the list page with the user's rights and the right parameter; the rows are
        /// loaded separately by IndexData.
        /// </summary>
        public IActionResult Index(UserSnActInfo data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Each filter is added only when it is present. Empty text leaves the name filters out,
        /// and a select that does not parse as an int adds nothing. For example, BrandIdSelect "2"
        /// appends " and BrandId=2", while "" or "all" leaves BrandId unfiltered.
        /// </summary>
        public JsonResult IndexData(UserSnActInfo data, string UserIdMakerCode, string UserIdRealName, string BrandIdSelect, string SnTypeSelect, string ActiveStatusSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> TableFields = new Dictionary<string, string>();
            TableFields.Add("CreateDate", "3");
            TableFields.Add("SnNo", "1");
            string WhereExt = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // Text filters are quoted with EscapeSqlString. For example, a maker code of A'B
                // becomes 'A''B' inside the subquery.
                WhereExt += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSqlString(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                WhereExt += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSqlString(UserIdRealName) + "')";
            }
            // The numeric filters are appended as parsed ints, not as the raw strings, so only
            // digits and a sign can reach the SQL.
            if (int.TryParse(BrandIdSelect, out int BrandId))
            {
                WhereExt += " and BrandId=" + BrandId + "";
            }
            if (int.TryParse(SnTypeSelect, out int SnType))
            {
                WhereExt += " and SnType=" + SnType + "";
            }
            if (int.TryParse(ActiveStatusSelect, out int ActiveStatus))
            {
                WhereExt += " and ActiveStatus=" + ActiveStatus + "";
            }
            Dictionary<string, Object> ims = new AdminContentOther( _accessor.HttpContext, PublicFunction.MainTables).IndexData("UserSnActInfo", TableFields, "Id desc", "0", page, limit, WhereExt, "*", true);
            // tb is the same list object held in ims, so the edits made to each row below also
            // appear in the Json(ims) result.
            List<Dictionary<string, Object>> tb = (List<Dictionary<string, Object>>)ims["data"];
            foreach (Dictionary<string, Object> tbc in tb)
            {
               // The owning user is looked up by id. When there is no match, the empty Users
               // fallback leaves UserIdMakerCode and UserIdRealName null instead of throwing. Each
               // row costs two db queries here and below.
               int UserId_t = int.Parse(function.CheckInt(tbc["UserId"].ToString()));
               var UserId_c = db.Users.Where(m => m.Id == UserId_t).FirstOrDefault()??new Users { };
               tbc["UserIdMakerCode"] = UserId_c.MakerCode;
               tbc["UserIdRealName"] = UserId_c.RealName;
                tbc.Remove("UserId");
                // BrandId, SnType, ActUserId, ActiveStatus, SourceSnType and SourceStoreId go
                // through plain int.Parse. A null or non-numeric value in any of them throws and
                // fails the whole request.
                tbc["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(tbc["BrandId"].ToString()));
                int SnType_n = int.Parse(tbc["SnType"].ToString());
                // Only codes 0 and 1 are mapped to text. Any other SnType value stays in the row
                // as its number.
                if (SnType_n == 0) tbc["SnType"] = "购买机具";
                if (SnType_n == 1) tbc["SnType"] = "赠送机具";
                int SnStoreId_t = int.Parse(function.CheckInt(tbc["SnStoreId"].ToString()));
               var SnStoreId_c = db.StoreHouse.Where(m => m.Id == SnStoreId_t).FirstOrDefault()??new StoreHouse { };
               tbc["SnStoreIdStoreNo"] = SnStoreId_c.StoreNo;
               tbc["SnStoreIdStoreName"] = SnStoreId_c.StoreName;
                // The raw storehouse id is removed once its number and name have been copied under
                // new keys, just as UserId is removed above.
                tbc.Remove("SnStoreId");
                tbc["ActUserId"] = RelationClass.GetUsersInfo(int.Parse(tbc["ActUserId"].ToString()));
                int ActiveStatus_n = int.Parse(tbc["ActiveStatus"].ToString());
                // ActiveStatus has three labelled states, 0, 1 and 2. Any other value is passed
                // through unchanged.
                if (ActiveStatus_n == 0) tbc["ActiveStatus"] = "未激活";
                if (ActiveStatus_n == 1) tbc["ActiveStatus"] = "已激活";
                if (ActiveStatus_n == 2) tbc["ActiveStatus"] = "SN已返现";
                int SourceSnType_n = int.Parse(tbc["SourceSnType"].ToString());
                if (SourceSnType_n == 0) tbc["SourceSnType"] = "购买机具";
                if (SourceSnType_n == 1) tbc["SourceSnType"] = "赠送机具";
                tbc["SourceStoreId"] = RelationClass.GetStoreHouseInfo(int.Parse(tbc["SourceStoreId"].ToString()));}
            JsonResult IndexJson = Json(ims);
            return IndexJson;
        }

        /// <summary>
        /// Renders the empty add form.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(UserSnActInfo data)
        {
            // Only the three Seo fields are copied from the posted model; every other property of
            // data is ignored.
            Dictionary<string, Object> Fields = new Dictionary<string, Object>();
            Fields.Add("SeoTitle", data.SeoTitle);
            Fields.Add("SeoKeyword", data.SeoKeyword);
            Fields.Add("SeoDescription", data.SeoDescription);
            var NewId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserSnActInfo", Fields, 0, true);
            AddSysLog(data.Id.ToString(), "UserSnActInfo", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// An Id that matches nothing, including the default 0, gives the view a blank
        /// UserSnActInfo instead of null.
        /// </summary>
        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            var data = db.UserSnActInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new UserSnActInfo { };
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(UserSnActInfo data)
        {
            // The update writes only the three Seo fields to the row whose id is data.Id.
            Dictionary<string, Object> Fields = new Dictionary<string, Object>();
            Fields.Add("SeoTitle", data.SeoTitle);
            Fields.Add("SeoKeyword", data.SeoKeyword);
            Fields.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSnActInfo", Fields, data.Id);
            AddSysLog(data.Id.ToString(), "UserSnActInfo", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list, such as "3,5,8". Each piece is soft-deleted by setting
        /// Status to -1.
        /// </summary>
        public string Delete(string Id)
        {
            //批量处理
            string[] abc = Id.Split(new Char[] { ',' });
            // The log entry is written before the loop, so it is recorded even if a later piece
            // fails to parse.
            AddSysLog(Id, "UserSnActInfo", "del");
            foreach (var d in abc)
            {
                // An empty or non-numeric piece, as in "3,,8", makes int.Parse throw. At that
                // point the pieces before it have already been passed to Edit.
                int c = int.Parse(d);
                Dictionary<string, Object> Fields = new Dictionary<string, Object>();
                Fields.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSnActInfo", Fields, c);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 1 for each comma-separated id. Rows stay visible because 1 passes the
        /// Status&gt;-1 filter.
        /// </summary>
        public string Open(string Id)
        {
            //批量处理
            string[] abc = Id.Split(new Char[] { ',' });
            AddSysLog(Id, "UserSnActInfo", "open");
            foreach (var d in abc)
            {
                int c = int.Parse(d);
                Dictionary<string, Object> Fields = new Dictionary<string, Object>();
                Fields.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSnActInfo", Fields, c);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 0 for each comma-separated id. Like opened rows, these still appear in
        /// the list and the export.
        /// </summary>
        public string Close(string Id)
        {
            //批量处理
            string[] abc = Id.Split(new Char[] { ',' });
            AddSysLog(Id, "UserSnActInfo", "close");
            foreach (var d in abc)
            {
                int c = int.Parse(d);
                Dictionary<string, Object> Fields = new Dictionary<string, Object>();
                Fields.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSnActInfo", Fields, c);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sends the new sort value for one id to AdminContentOther.Sort and then logs it. No
        /// db.SaveChanges call is made here.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserSnActInfo", Sort, Id);
            AddSysLog(Id.ToString(), "UserSnActInfo", "sort");
            return "success";
        }

        /// <summary>
        /// ExcelData arrives URL-encoded. It is decoded and then parsed as a JSON array of rows.
        /// </summary>
        public string Import(string ExcelData)
        {
            var sEscapedString = HttpUtility.UrlDecode(ExcelData);
            JsonData jd = LitJson.JsonMapper.ToObject(sEscapedString);
            // The loop starts at 1, so the array's first element never becomes a record. Each
            // remaining element adds one record stamped with the current time and is saved on its
            // own.
            for (int i = 1; i < jd.Count; i++)
            {
                var item = jd[i];//获取每一行数据
                 db.UserSnActInfo.Add(new UserSnActInfo { 
                                        CreateDate = DateTime.Now,UpdateDate = DateTime.Now
                                        });
                db.SaveChanges();
            }
            AddSysLog("0", "UserSnActInfo", "Import");
            return "success";
        }

        /// <summary>
        /// Uses the same filter rules as IndexData, but with a fixed column list, page 1 and a cap
        /// of 20000 rows instead of the caller's paging.
        /// </summary>
        public JsonResult ExportExcel(UserSnActInfo data, string UserIdMakerCode, string UserIdRealName, string BrandIdSelect, string SnTypeSelect, string ActiveStatusSelect)
        {
            Dictionary<string, string> TableFields = new Dictionary<string, string>();
            TableFields.Add("CreateDate", "3");
            TableFields.Add("SnNo", "1");
            string WhereExt = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                WhereExt += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSqlString(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                WhereExt += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSqlString(UserIdRealName) + "')";
            }
            if (int.TryParse(BrandIdSelect, out int BrandId))
            {
                WhereExt += " and BrandId=" + BrandId + "";
            }
            if (int.TryParse(SnTypeSelect, out int SnType))
            {
                WhereExt += " and SnType=" + SnType + "";
            }
            if (int.TryParse(ActiveStatusSelect, out int ActiveStatus))
            {
                WhereExt += " and ActiveStatus=" + ActiveStatus + "";
            }
            // The column list names exactly the fields that the row loop below reads or removes,
            // plus the date and SN fields it passes through untouched.
            Dictionary<string, Object> ims = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserSnActInfo", TableFields, "Id desc", "0", 1, 20000, WhereExt, "UserId,BrandId,SnNo,SnType,SnStoreId,EffectStartCycleDate,EffectEndCycleDate,ActUserId,ActiveStatus,StandardDate,SourceSnNo,SourceSnType,SourceShipDate,SourceStoreId", false);
            List<Dictionary<string, Object>> tb = (List<Dictionary<string, Object>>)ims["data"];
            foreach (Dictionary<string, Object> tbc in tb)
            {
                int UserId_t = int.Parse(function.CheckInt(tbc["UserId"].ToString()));
               var UserId_c = db.Users.Where(m => m.Id == UserId_t).FirstOrDefault()??new Users { };
               tbc["UserIdMakerCode"] = UserId_c.MakerCode;
               tbc["UserIdRealName"] = UserId_c.RealName;
                tbc.Remove("UserId");
                // The same rewriting as in IndexData, so exported cells carry labels and related
                // names instead of raw ids and codes.
                tbc["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(tbc["BrandId"].ToString()));
                int SnType_n = int.Parse(tbc["SnType"].ToString());
                if (SnType_n == 0) tbc["SnType"] = "购买机具";
                if (SnType_n == 1) tbc["SnType"] = "赠送机具";
                int SnStoreId_t = int.Parse(function.CheckInt(tbc["SnStoreId"].ToString()));
               var SnStoreId_c = db.StoreHouse.Where(m => m.Id == SnStoreId_t).FirstOrDefault()??new StoreHouse { };
               tbc["SnStoreIdStoreNo"] = SnStoreId_c.StoreNo;
               tbc["SnStoreIdStoreName"] = SnStoreId_c.StoreName;
                tbc.Remove("SnStoreId");
                tbc["ActUserId"] = RelationClass.GetUsersInfo(int.Parse(tbc["ActUserId"].ToString()));
                int ActiveStatus_n = int.Parse(tbc["ActiveStatus"].ToString());
                if (ActiveStatus_n == 0) tbc["ActiveStatus"] = "未激活";
                if (ActiveStatus_n == 1) tbc["ActiveStatus"] = "已激活";
                if (ActiveStatus_n == 2) tbc["ActiveStatus"] = "SN已返现";
                int SourceSnType_n = int.Parse(tbc["SourceSnType"].ToString());
                if (SourceSnType_n == 0) tbc["SourceSnType"] = "购买机具";
                if (SourceSnType_n == 1) tbc["SourceSnType"] = "赠送机具";
                tbc["SourceStoreId"] = RelationClass.GetStoreHouseInfo(int.Parse(tbc["SourceStoreId"].ToString()));}
            Dictionary<string, Object> Result = new Dictionary<string, Object>();
            Result.Add("Status", "1");
            // The file name embeds the current time to the second, for example
            // Excel报表-2024-01-02T03:04:05.xlsx.
            Result.Add("Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Result.Add("Obj", tb);
            // Maps each row key to its column heading. The keys include UserIdMakerCode and
            // SnStoreIdStoreName, which exist only after the loop above has rewritten the rows.
            Dictionary<string, Object> Fields = new Dictionary<string, Object>();
            Fields.Add("UserIdMakerCode", "创客创客编号");
            Fields.Add("UserIdRealName", "创客真实姓名");
            Fields.Add("BrandId", "产品类型");
            Fields.Add("SnNo", "SN编号");
            Fields.Add("SnType", "SN机具类型");
            Fields.Add("SnStoreIdStoreNo", "SN仓库仓库编号");
            Fields.Add("SnStoreIdStoreName", "SN仓库仓库名称");
            Fields.Add("EffectStartCycleDate", "有效开始循环时间");
            Fields.Add("EffectEndCycleDate", "有效结束循环时间");
            Fields.Add("ActUserId", "激活奖励创客");
            Fields.Add("ActiveStatus", "商户激活状态");
            Fields.Add("StandardDate", "激活日期");
            Fields.Add("SourceSnNo", "源SN编号");
            Fields.Add("SourceSnType", "源SN机具类型");
            Fields.Add("SourceShipDate", "源SN发货时间");
            Fields.Add("SourceStoreId", "源SN发货你仓库");
            Result.Add("Fields", Fields);
            AddSysLog("0", "UserSnActInfo", "ExportExcel");
            // The payload holds Status "1", Info with the file name, Obj with the rows and Fields
            // with the headings.
            JsonResult ExportExcelJson = Json(Result);
            return ExportExcelJson;
        }
        #endregion

        /// <summary>
        /// Doubles backslashes, then doubles single quotes. For example, O'Brien becomes O''Brien
        /// and a\b becomes a\\b. A null value would throw, but both callers pass only strings
        /// already checked with IsNullOrEmpty.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}

/*
 * Serves the admin list, form and AJAX endpoints for pre-send stock detail records: paged JSON
 * data, add and edit, bulk status changes, sorting, import and Excel export. IndexData and
 * ExportExcel build the same SQL filter text from the search fields and pass it to
 * Library.AdminContentOther.IndexData. They then replace each row's id columns with readable
 * warehouse, user, brand and machine fields looked up one row at a time. All writes go through
 * AdminContentOther with a column-to-value dictionary and are logged with AddSysLog. The
 * constructor sets Library.OtherMySqlConn.connstr, a value held on the type, from the SqlConnStr
 * setting before any action runs.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Http;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 仓库发货明细表
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PreSendStockDetailController : BaseController
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PreSendStockDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            //设置另外一个数据库的连接字符串，默认写入sql server数据库的连接字符串
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();     
        }

        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal by doubling each backslash
        /// and then each single quote, so O'Brien becomes O''Brien and a\b becomes a\\b. A null
        /// value throws here, which is why every caller checks String.IsNullOrEmpty first.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 仓库发货明细表[列表页面]
        /// </summary>

        public IActionResult Index(PreSendStockDetail data,string right, string StoreId)
        {
            // Only hands the permission info and the right and StoreId query values to the view;
            // no rows are loaded by this action.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.StoreId = StoreId;
                                 

            return View();
        }

        /// <summary>
        /// 仓库发货明细表[获取数据]
        /// </summary>

        public JsonResult IndexData(PreSendStockDetail data, string StoreIdStoreName, string StoreIdStoreNo, string BrandIdSelect, string ToUserIdMakerCode, string ToUserIdRealName, string ToStoreIdStoreNo, string ToStoreIdStoreName, string SourceStoreIdStoreNo, string SourceStoreIdStoreName, string FromUserIdMakerCode, string FromUserIdRealName, string FromStoreIdStoreNo, string FromStoreIdStoreName, int page = 1, int limit = 30)
        {
            // Keys name the columns the shared IndexData helper may search on, and the code beside
            // each one picks the kind of match: 1 for text and 3 for date, as the inline notes
            // say.
            Dictionary<string, string> dicOperationType = new Dictionary<string, string>();
            dicOperationType.Add("StoreId", "1");  //文本

            dicOperationType.Add("CreateDate", "3");  //日期型

           
            
            dicOperationType.Add("SnNo", "1");  //文本

            
            dicOperationType.Add("ApplyDate", "3");  //日期型

  

            // Rows that Delete has marked with Status -1 are always excluded, while open (1) and
            // closed (0) rows both show. Every later clause starts with " and", so the clauses can
            // be appended in any order.
            string strWhere = " and Status>-1";
                        


            // Each name or number filter maps to ids through a subquery on a lookup table. For
            // example, a StoreIdStoreName of Main adds: and StoreId in (select StoreId from
            // SmallStoreHouseForStoreName where StoreName='Main'). Filters combine with AND, and
            // an empty field adds nothing.
            if (!String.IsNullOrEmpty(StoreIdStoreName))
            {
                strWhere += " and StoreId in (select StoreId from SmallStoreHouseForStoreName where StoreName='" + SqlValue(StoreIdStoreName) + "')";
            }

            if (!String.IsNullOrEmpty(StoreIdStoreNo))
            {
                strWhere += " and StoreId in (select StoreId from SmallStoreHouseForStoreNo where StoreNo='" + SqlValue(StoreIdStoreNo) + "')";
            }
            
            if (!String.IsNullOrEmpty(BrandIdSelect))
            {
                // The brand filter is compared as a number, so the value goes through CheckInt and
                // is appended without quotes.
                strWhere += " and BrandId=" + Library.function.CheckInt(BrandIdSelect);
            }

            if (!String.IsNullOrEmpty(ToUserIdMakerCode))
            {
                strWhere += " and ToUserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlValue(ToUserIdMakerCode) + "')";
            }

            if (!String.IsNullOrEmpty(ToUserIdRealName))
            {
                strWhere += " and ToUserId in (select UserId from UsersForRealName where RealName='" + SqlValue(ToUserIdRealName) + "')";
            }

            if (!String.IsNullOrEmpty(ToStoreIdStoreNo))
            {
                // Receiving, source and shipping warehouse filters use the StoreHouse lookups,
                // while the StoreId filters above use the SmallStoreHouse ones.
                strWhere += " and ToStoreId in (select ToStoreId from StoreHouseForStoreNo where StoreNo='" + SqlValue(ToStoreIdStoreNo) + "')";
            }

            if (!String.IsNullOrEmpty(ToStoreIdStoreName))
            {
                strWhere += " and ToStoreId in (select ToStoreId from StoreHouseForStoreName where StoreName='" + SqlValue(ToStoreIdStoreName) + "')";
            }

            if (!String.IsNullOrEmpty(SourceStoreIdStoreNo))
            {
                strWhere += " and SourceStoreId in (select SourceStoreId from StoreHouseForStoreNo where StoreNo='" + SqlValue(SourceStoreIdStoreNo) + "')";
            }

            if (!String.IsNullOrEmpty(SourceStoreIdStoreName))
            {
                strWhere += " and SourceStoreId in (select SourceStoreId from StoreHouseForStoreName where StoreName='" + SqlValue(SourceStoreIdStoreName) + "')";
            }

            if (!String.IsNullOrEmpty(FromUserIdMakerCode))
            {
                strWhere += " and FromUserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlValue(FromUserIdMakerCode) + "')";
            }

            if (!String.IsNullOrEmpty(FromUserIdRealName))
            {
                strWhere += " and FromUserId in (select UserId from UsersForRealName where RealName='" + SqlValue(FromUserIdRealName) + "')";
            }

            if (!String.IsNullOrEmpty(FromStoreIdStoreNo))
            {
                strWhere += " and FromStoreId in (select FromStoreId from StoreHouseForStoreNo where StoreNo='" + SqlValue(FromStoreIdStoreNo) + "')";
            }

            if (!String.IsNullOrEmpty(FromStoreIdStoreName))
            {
                strWhere += " and FromStoreId in (select FromStoreId from StoreHouseForStoreName where StoreName='" + SqlValue(FromStoreIdStoreName) + "')";
            }


            // Returns a dictionary whose "data" entry holds the page of rows, ordered by Id
            // descending, with all columns. page and limit come from the grid request and default
            // to 1 and 30.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PreSendStockDetail", dicOperationType, "Id desc", "0", page, limit, strWhere, "*", true);

            // If "data" is not a list of row dictionaries, the cast yields null and the loop below
            // throws.
            var data1 = result["data"] as List<Dictionary<string, object>>;

            // Each row costs six database lookups plus two RelationClass calls, so a full page of
            // 30 rows runs about 180 queries.
            foreach (var item in data1)
            {
                // CheckInt normalizes the column text so that int.Parse gets a number. When no
                // warehouse has that id, a new empty SmallStoreHouse stands in, and the name and
                // number become whatever a fresh entity holds.
                var StoreId = int.Parse(Library.function.CheckInt(item["StoreId"].ToString()));
                SmallStoreHouse SmallStoreHouse = db.SmallStoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new SmallStoreHouse();
                item["StoreIdStoreName"] = SmallStoreHouse.StoreName;
                item["StoreIdStoreNo"] = SmallStoreHouse.StoreNo;
                // The raw id key is removed once its display fields are set, so the JSON carries
                // only the looked-up values, and later code must not read item["StoreId"].
                item.Remove("StoreId");
                // BrandId and SnId are parsed directly, without CheckInt. A null value throws
                // NullReferenceException and non-numeric text throws FormatException. Each key
                // keeps its name but now holds the object RelationClass returns.
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                item["SnId"] = RelationClass.GetPosMachinesTwoInfo(int.Parse(item["SnId"].ToString()));
                var ToUserId = int.Parse(Library.function.CheckInt(item["ToUserId"].ToString()));
                Users Users = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Users();
                item["ToUserIdMakerCode"] = Users.MakerCode;
                item["ToUserIdRealName"] = Users.RealName;
                item.Remove("ToUserId");
                var ToStoreId = int.Parse(Library.function.CheckInt(item["ToStoreId"].ToString()));
                StoreHouse StoreHouse = db.StoreHouse.Where(m => m.Id == ToStoreId).FirstOrDefault() ?? new StoreHouse();
                item["ToStoreIdStoreNo"] = StoreHouse.StoreNo;
                item["ToStoreIdStoreName"] = StoreHouse.StoreName;
                item.Remove("ToStoreId");
                var SourceStoreId = int.Parse(Library.function.CheckInt(item["SourceStoreId"].ToString()));
                StoreHouse StoreHouse1 = db.StoreHouse.Where(m => m.Id == SourceStoreId).FirstOrDefault() ?? new StoreHouse();
                item["SourceStoreIdStoreNo"] = StoreHouse1.StoreNo;
                item["SourceStoreIdStoreName"] = StoreHouse1.StoreName;
                item.Remove("SourceStoreId");
                // A flag of "1" shows as 是 and any other value shows as 否. The raw ApplyFlag stays
                // in the row beside the new name field.
                item["ApplyFlagName"] = item["ApplyFlag"].ToString()=="1"?"是":"否";
                var FromUserId = int.Parse(Library.function.CheckInt(item["FromUserId"].ToString()));
                Users Users1 = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Users();
                item["FromUserIdMakerCode"] = Users1.MakerCode;
                item["FromUserIdRealName"] = Users1.RealName;
                item.Remove("FromUserId");
                var FromStoreId = int.Parse(Library.function.CheckInt(item["FromStoreId"].ToString()));
                StoreHouse StoreHouse2 = db.StoreHouse.Where(m => m.Id == FromStoreId).FirstOrDefault() ?? new StoreHouse();
                item["FromStoreIdStoreNo"] = StoreHouse2.StoreNo;
                item["FromStoreIdStoreName"] = StoreHouse2.StoreName;
                item.Remove("FromStoreId");
                item["CancelFlagName"] = item["CancelFlag"].ToString()=="1"?"是":"否";
            }

            // data1 is the same list object stored in result, so the in-place row edits above are
            // part of the returned JSON.
            return Json(result);
        }

        /// <summary>
        /// 添加仓库发货明细表[添加页面]
        /// </summary>

        public IActionResult Add(string right, string StoreId)
        {
            // Prepares the empty add form with the same permission and query values that Index
            // passes.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.StoreId = StoreId;
                                 
           
            return View();
        }

        /// <summary>
        /// 添加仓库发货明细表[添加处理]
        /// </summary>
        [HttpPost]
        public string Add(PreSendStockDetail data)
        {              
            // Keys must match the table's column names. Fields missing from the post carry the
            // model's default values.
            Dictionary<string, object> dicColumnValue = new Dictionary<string, object>();

            dicColumnValue.Add("StoreId", data.StoreId);
                        
            dicColumnValue.Add("BrandId", data.BrandId);

            dicColumnValue.Add("SnId", data.SnId);

            dicColumnValue.Add("ToUserId", data.ToUserId);

            dicColumnValue.Add("ToStoreId", data.ToStoreId);

            dicColumnValue.Add("SourceStoreId", data.SourceStoreId);

            dicColumnValue.Add("ApplyFlag", data.ApplyFlag);

            dicColumnValue.Add("ApplyDate", data.ApplyDate);

            dicColumnValue.Add("FromUserId", data.FromUserId);

            dicColumnValue.Add("FromStoreId", data.FromStoreId);

            dicColumnValue.Add("CancelFlag", data.CancelFlag);

            dicColumnValue.Add("CancelDate", data.CancelDate);
            
            dicColumnValue.Add("SeoTitle", data.SeoTitle);

            dicColumnValue.Add("SeoKeyword", data.SeoKeyword);

            dicColumnValue.Add("SeoDescription", data.SeoDescription);

            // The helper inserts the row and returns its new id in newId.
            int newId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PreSendStockDetail", dicColumnValue, 0, true);

            AddSysLog(data.Id.ToString(), "PreSendStockDetail", "add");

            // Commits whatever the Entity Framework context is tracking at this point; the record
            // itself was written by the helper call above.
            db.SaveChanges();

            // Callers receive the plain text "success" rather than JSON.
            return "success";
        }

        /// <summary>
        /// 修改仓库发货明细表[修改页面]
        /// </summary>
        public IActionResult Edit(string right, string StoreId, int Id = 0)
        {            
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;  
            ViewBag.StoreId = StoreId;                            
                          
            // A missing Id (default 0) or an unknown one gives an empty PreSendStockDetail, so the
            // form still renders with blank fields.
            PreSendStockDetail PreSendStockDetail = db.PreSendStockDetail.Where(m => m.Id == Id).FirstOrDefault() ?? new PreSendStockDetail();
            ViewBag.data = PreSendStockDetail;
                     
            return View();
        }

        /// <summary>
        /// 修改仓库发货明细表[修改处理]
        /// </summary>
        [HttpPost]
        public string Edit(PreSendStockDetail data)
        {  
            // Every listed column is written from the post. A field left out of the form is sent
            // as the model's default instead of keeping its stored value.
            Dictionary<string, object> dicColumnValue = new Dictionary<string, object>();

            dicColumnValue.Add("StoreId", data.StoreId);
                        
            dicColumnValue.Add("BrandId", data.BrandId);

            dicColumnValue.Add("SnId", data.SnId);

            dicColumnValue.Add("ToUserId", data.ToUserId);

            dicColumnValue.Add("ToStoreId", data.ToStoreId);

            dicColumnValue.Add("SourceStoreId", data.SourceStoreId);

            dicColumnValue.Add("ApplyFlag", data.ApplyFlag);

            dicColumnValue.Add("ApplyDate", data.ApplyDate);

            dicColumnValue.Add("FromUserId", data.FromUserId);

            dicColumnValue.Add("FromStoreId", data.FromStoreId);

            dicColumnValue.Add("CancelFlag", data.CancelFlag);

            dicColumnValue.Add("CancelDate", data.CancelDate);
                      
            dicColumnValue.Add("SeoTitle", data.SeoTitle);

            dicColumnValue.Add("SeoKeyword", data.SeoKeyword);

            dicColumnValue.Add("SeoDescription", data.SeoDescription);

            // Updates the row whose id is data.Id with the dictionary above.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PreSendStockDetail", dicColumnValue, data.Id);

            AddSysLog(data.Id.ToString(), "PreSendStockDetail", "update");

            db.SaveChanges();

            return "success";
        }
                  
        /// <summary>
        /// Soft delete: Id is a comma-separated list, so "3,7" makes two Edit calls that set Status
        /// to -1 on rows 3 and 7, and IndexData's Status&gt;-1 filter then hides them. The log
        /// entry is written first with the whole list. An empty entry, as in "3,,7", makes
        /// int.Parse throw after earlier ids have already been updated.
        /// </summary>
        public string Delete(string Id)
        {
            string[] idStr = Id.Split(',');
                                 
            AddSysLog(Id, "PreSendStockDetail", "del");

            foreach (string id in idStr)
            {
                int Id2 = int.Parse(id);

                Dictionary<string, object> dicColumnValue = new Dictionary<string, object>();

                dicColumnValue.Add("Status", -1);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PreSendStockDetail", dicColumnValue, Id2);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Same comma-list handling as Delete, but sets Status to 1. The rows stay visible in the
        /// list.
        /// </summary>
        public string Open(string Id)
        {
            string[] idStr = Id.Split(',');

            AddSysLog(Id, "PreSendStockDetail", "open");

            foreach (string id in idStr)
            {
                int Id2 = int.Parse(id);

                Dictionary<string, object> dicColumnValue = new Dictionary<string, object>();

                dicColumnValue.Add("Status", 1);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PreSendStockDetail", dicColumnValue, Id2);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Same comma-list handling as Delete, but sets Status to 0. The rows still pass the
        /// Status&gt;-1 list filter.
        /// </summary>
        public string Close(string Id)
        {
            string[] idStr = Id.Split(',');

            AddSysLog(Id, "PreSendStockDetail", "close");

            foreach (string id in idStr)
            {
                int Id2 = int.Parse(id);

                Dictionary<string, object> dicColumnValue = new Dictionary<string, object>();

                dicColumnValue.Add("Status", 0);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PreSendStockDetail", dicColumnValue, Id2);
            }

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Hands the new sort value and the row id to the helper. Unlike the other writes, this
        /// action does not call SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PreSendStockDetail", Sort, Id);
            AddSysLog(Id.ToString(), "PreSendStockDetail", "sort");

            return "success";
        }

        /// <summary>
        /// ExcelData arrives URL-encoded and is decoded before being parsed as a JSON array.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);

            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first array element is skipped.
            for (var i = 1; i < jd.Count; i++)
            {
                LitJson.JsonData dataRow = jd[i];

                // Each pass inserts a record with only CreateDate and UpdateDate set and saves it
                // at once, so a failure partway through leaves the earlier records stored.
                db.PreSendStockDetail.Add(new PreSendStockDetail() { CreateDate = DateTime.Now,UpdateDate = DateTime.Now});
                db.SaveChanges();
            }
            AddSysLog("0", "PreSendStockDetail", "Import");
            return "success";
        }


        /// <summary>
        /// Uses the same filters as IndexData but fetches a single page of up to 20000 rows, so
        /// larger result sets are cut off at that count.
        /// </summary>
        public JsonResult ExportExcel(PreSendStockDetail data, string StoreIdStoreName, string StoreIdStoreNo, string BrandIdSelect, string ToUserIdMakerCode, string ToUserIdRealName, string ToStoreIdStoreNo, string ToStoreIdStoreName, string SourceStoreIdStoreNo, string SourceStoreIdStoreName, string FromUserIdMakerCode, string FromUserIdRealName, string FromStoreIdStoreNo, string FromStoreIdStoreName)
        {
            // Mirrors the search settings of IndexData so that an export matches what the list
            // shows for the same filters.
            Dictionary<string, string> dicOperationType = new Dictionary<string, string>();
            dicOperationType.Add("StoreId", "1");  //文本
            dicOperationType.Add("CreateDate", "3");  //日期型

           
            
            dicOperationType.Add("SnNo", "1");  //文本

            
            dicOperationType.Add("ApplyDate", "3");  //日期型

  

            // Excludes soft-deleted rows, as IndexData does.
            string strWhere = " and Status>-1";
                        


            if (!String.IsNullOrEmpty(StoreIdStoreName))
            {
                strWhere += " and StoreId in (select StoreId from SmallStoreHouseForStoreName where StoreName='" + SqlValue(StoreIdStoreName) + "')";
            }

            if (!String.IsNullOrEmpty(StoreIdStoreNo))
            {
                strWhere += " and StoreId in (select StoreId from SmallStoreHouseForStoreNo where StoreNo='" + SqlValue(StoreIdStoreNo) + "')";
            }
            
            if (!String.IsNullOrEmpty(BrandIdSelect))
            {
                strWhere += " and BrandId=" + Library.function.CheckInt(BrandIdSelect);
            }

            if (!String.IsNullOrEmpty(ToUserIdMakerCode))
            {
                strWhere += " and ToUserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlValue(ToUserIdMakerCode) + "')";
            }

            if (!String.IsNullOrEmpty(ToUserIdRealName))
            {
                strWhere += " and ToUserId in (select UserId from UsersForRealName where RealName='" + SqlValue(ToUserIdRealName) + "')";
            }

            if (!String.IsNullOrEmpty(ToStoreIdStoreNo))
            {
                strWhere += " and ToStoreId in (select ToStoreId from StoreHouseForStoreNo where StoreNo='" + SqlValue(ToStoreIdStoreNo) + "')";
            }

            if (!String.IsNullOrEmpty(ToStoreIdStoreName))
            {
                strWhere += " and ToStoreId in (select ToStoreId from StoreHouseForStoreName where StoreName='" + SqlValue(ToStoreIdStoreName) + "')";
            }

            if (!String.IsNullOrEmpty(SourceStoreIdStoreNo))
            {
                strWhere += " and SourceStoreId in (select SourceStoreId from StoreHouseForStoreNo where StoreNo='" + SqlValue(SourceStoreIdStoreNo) + "')";
            }

            if (!String.IsNullOrEmpty(SourceStoreIdStoreName))
            {
                strWhere += " and SourceStoreId in (select SourceStoreId from StoreHouseForStoreName where StoreName='" + SqlValue(SourceStoreIdStoreName) + "')";
            }

            if (!String.IsNullOrEmpty(FromUserIdMakerCode))
            {
                strWhere += " and FromUserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlValue(FromUserIdMakerCode) + "')";
            }

            if (!String.IsNullOrEmpty(FromUserIdRealName))
            {
                strWhere += " and FromUserId in (select UserId from UsersForRealName where RealName='" + SqlValue(FromUserIdRealName) + "')";
            }

            if (!String.IsNullOrEmpty(FromStoreIdStoreNo))
            {
                strWhere += " and FromStoreId in (select FromStoreId from StoreHouseForStoreNo where StoreNo='" + SqlValue(FromStoreIdStoreNo) + "')";
            }

            if (!String.IsNullOrEmpty(FromStoreIdStoreName))
            {
                strWhere += " and FromStoreId in (select FromStoreId from StoreHouseForStoreName where StoreName='" + SqlValue(FromStoreIdStoreName) + "')";
            }


            // Requests only the listed columns, with a final argument of false where IndexData
            // passes true. Id and Status are not among the exported columns.
            Dictionary<string, object> result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PreSendStockDetail", dicOperationType, "Id desc", "0", 1, 20000, strWhere, "StoreId,BrandId,SnNo,SnId,ToUserId,ToStoreId,SourceStoreId,ApplyFlag,ApplyDate,FromUserId,FromStoreId,CancelFlag,CancelDate", false);

            var data1 = result["data"] as List<Dictionary<string, object>>;

            // Uses the same per-row lookups as IndexData. With up to 20000 rows, the per-row
            // queries dominate the export time.
            foreach (var item in data1)
            {
                var StoreId = int.Parse(Library.function.CheckInt(item["StoreId"].ToString()));
                SmallStoreHouse SmallStoreHouse = db.SmallStoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new SmallStoreHouse();
                item["StoreIdStoreName"] = SmallStoreHouse.StoreName;
                item["StoreIdStoreNo"] = SmallStoreHouse.StoreNo;
                item.Remove("StoreId");
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                item["SnId"] = RelationClass.GetPosMachinesTwoInfo(int.Parse(item["SnId"].ToString()));
                var ToUserId = int.Parse(Library.function.CheckInt(item["ToUserId"].ToString()));
                Users Users = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Users();
                item["ToUserIdMakerCode"] = Users.MakerCode;
                item["ToUserIdRealName"] = Users.RealName;
                item.Remove("ToUserId");
                var ToStoreId = int.Parse(Library.function.CheckInt(item["ToStoreId"].ToString()));
                StoreHouse StoreHouse = db.StoreHouse.Where(m => m.Id == ToStoreId).FirstOrDefault() ?? new StoreHouse();
                item["ToStoreIdStoreNo"] = StoreHouse.StoreNo;
                item["ToStoreIdStoreName"] = StoreHouse.StoreName;
                item.Remove("ToStoreId");
                var SourceStoreId = int.Parse(Library.function.CheckInt(item["SourceStoreId"].ToString()));
                StoreHouse StoreHouse1 = db.StoreHouse.Where(m => m.Id == SourceStoreId).FirstOrDefault() ?? new StoreHouse();
                item["SourceStoreIdStoreNo"] = StoreHouse1.StoreNo;
                item["SourceStoreIdStoreName"] = StoreHouse1.StoreName;
                item.Remove("SourceStoreId");
                item["ApplyFlagName"] = item["ApplyFlag"].ToString()=="1"?"是":"否";
                var FromUserId = int.Parse(Library.function.CheckInt(item["FromUserId"].ToString()));
                Users Users1 = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Users();
                item["FromUserIdMakerCode"] = Users1.MakerCode;
                item["FromUserIdRealName"] = Users1.RealName;
                item.Remove("FromUserId");
                var FromStoreId = int.Parse(Library.function.CheckInt(item["FromStoreId"].ToString()));
                StoreHouse StoreHouse2 = db.StoreHouse.Where(m => m.Id == FromStoreId).FirstOrDefault() ?? new StoreHouse();
                item["FromStoreIdStoreNo"] = StoreHouse2.StoreNo;
                item["FromStoreIdStoreName"] = StoreHouse2.StoreName;
                item.Remove("FromStoreId");
                item["CancelFlagName"] = item["CancelFlag"].ToString()=="1"?"是":"否";
            }


            // Status "1" marks success. Info carries a file name stamped with the current time in
            // yyyy-MM-ddTHH:mm:ss form, and Obj carries the rewritten rows.
            var result1 = new Dictionary<string, object>();
            result1.Add("Status", "1");
            result1.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            result1.Add("Obj", data1);
            // Maps row keys to the Chinese column headings, in insertion order. Each key names a
            // field produced for the rows above, such as StoreIdStoreName or FromUserIdRealName.
            var fields = new Dictionary<string, object>();
            fields.Add("StoreIdStoreName", "仓库仓库名称");
            fields.Add("StoreIdStoreNo", "仓库仓库编号");
            fields.Add("BrandId", "产品类型");
            fields.Add("SnNo", "SN编号");
            fields.Add("SnId", "SNID");
            fields.Add("ToUserIdMakerCode", "收货人创客编号");
            fields.Add("ToUserIdRealName", "收货人真实姓名");
            fields.Add("ToStoreIdStoreNo", "收货仓库仓库编号");
            fields.Add("ToStoreIdStoreName", "收货仓库仓库名称");
            fields.Add("SourceStoreIdStoreNo", "源仓库编号仓库编号");
            fields.Add("SourceStoreIdStoreName", "源仓库编号仓库名称");
            fields.Add("ApplyFlag", "申请标记");
            fields.Add("ApplyDate", "申请时间");
            fields.Add("FromUserIdMakerCode", "出货创客创客编号");
            fields.Add("FromUserIdRealName", "出货创客真实姓名");
            fields.Add("FromStoreIdStoreNo", "出货仓库仓库编号");
            fields.Add("FromStoreIdStoreName", "出货仓库仓库名称");
            fields.Add("CancelFlag", "撤回标记");
            fields.Add("CancelDate", "撤回时间");
            result1.Add("Fields", fields);

            // Logged with id "0" because an export is not tied to a single row.
            AddSysLog("0", "PreSendStockDetail", "ExportExcel");
            return Json(result1);
        }
    }
}

/*
 * Backs the admin pages for store change history records: listing, adding, editing, soft-deleting,
 * enabling, disabling, sorting, importing and exporting them. IndexData and ExportExcel share one
 * pattern: they build a SQL filter fragment from the request's filter fields, fetch rows through
 * AdminContentOther.IndexData, then rewrite each row in place. The rewrite swaps numeric codes for
 * display labels and foreign ids for codes and names looked up through the EF context db. Writes
 * go through AdminContentOther with the table name "StoreChangeHistory", followed by AddSysLog and
 * db.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using LitJson;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.Util;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class StoreChangeHistoryController : BaseController
    {
        public StoreChangeHistoryController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets a static connection string on every controller construction, so every request
            // overwrites the same shared value with the configured "SqlConnStr" setting.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles backslashes and then single quotes so a value can be placed inside a
        /// single-quoted SQL literal; for example O'Neil becomes O''Neil. Backslashes are handled
        /// first so the quote step adds no backslashes that would then be doubled again.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Renders the list page. The bound data parameter is not read; only the rights info and
        /// the right string reach the view.
        /// </summary>
        public IActionResult Index(Models.StoreChangeHistory data, string right)
        {



            ViewBag.RightInfo = RightInfo;

            ViewBag.right = right;
            return View();
        }

        public JsonResult IndexData(Models.StoreChangeHistory data, string UserIdMakerCode, string UserIdRealName, string BrandIdSelect, string TransTypeSelect, string SnTypeSelect, string StockOpDirectSelect, string StoreIdStoreNo, string StoreIdStoreName, string CreateDateData, int page = 1, int limit = 30)
        {
            // Search spec passed to AdminContentOther.IndexData alongside the raw where fragment;
            // ExportExcel passes one more entry, CreateDate "3".
            Dictionary<string, string> sear = new Dictionary<string, string>();

            sear.Add("SnNo", "1");

            // Every condition after this one is appended with a leading " and ", so the fragment
            // always starts with the Status test. Rows with Status -1 are the ones Delete marks,
            // so they never appear in the list.
            string strWhere = " and Status>-1";

            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // Filters by user through a subselect on UserForMakerCode, with the text escaped
                // and quoted; an empty string adds no condition at all.
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }

            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                strWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }

            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                // Numeric filters go through CheckInt and are inserted unquoted.
                strWhere += " and BrandId=" + Library.function.CheckInt(BrandIdSelect) + "";
            }

            if (!string.IsNullOrEmpty(TransTypeSelect))
            {
                strWhere += " and TransType=" + Library.function.CheckInt(TransTypeSelect) + "";
            }

            if (!string.IsNullOrEmpty(SnTypeSelect))
            {
                strWhere += " and SnType=" + Library.function.CheckInt(SnTypeSelect) + "";
            }

            if (!string.IsNullOrEmpty(StockOpDirectSelect))
            {
                strWhere += " and StockOpDirect=" + Library.function.CheckInt(StockOpDirectSelect) + "";
            }


            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                strWhere += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreIdStoreNo) + "')";
            }


            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                strWhere += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // Expects the range as two parts joined by " - ", such as "yyyy-MM-dd -
                // yyyy-MM-dd"; a value without that separator has no second element, so
                // rangeArr[1] throws.
                string[] rangeArr = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string minData = SqlEscape(rangeArr[0]);
                string maxData = SqlEscape(rangeArr[1]);
                // Widens the two dates to whole days: the start gets 00:00:00 and the end gets
                // 23:59:59, so both boundary days are included.
                strWhere += " and CreateDate>='" + minData + " 00:00:00' and CreateDate<='" + maxData + " 23:59:59'";
            }


            // Fetches the requested page, newest first by Id, with all columns. The result's
            // "data" entry holds the rows as dictionaries that the loop below edits in place.
            Dictionary<string, object> dic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreChangeHistory", sear, "Id desc", "0", page, limit, strWhere, "*", true);


            List<Dictionary<string, object>> dataList = dic["data"] as List<Dictionary<string, object>>;

            // Turns each raw row into its display form, making one or more database queries per
            // row.
            foreach (Dictionary<string, object> dic1 in dataList)
            {
                int UserId = int.Parse(Library.function.CheckInt(dic1["UserId"].ToString()));
                // A missing user yields an empty Users object, so MakerCode and RealName come out
                // empty rather than throwing. The raw UserId key is removed after its two
                // replacement keys are set.
                Models.Users Users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Models.Users();
                dic1["UserIdMakerCode"] = Users.MakerCode;
                dic1["UserIdRealName"] = Users.RealName;
                dic1.Remove("UserId");
                // BrandId is replaced by whatever GetKqProductBrandInfo returns for that id, using
                // int.Parse directly rather than CheckInt.
                dic1["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dic1["BrandId"].ToString()));
                                                    // Codes 0 to 3 become fixed Chinese labels. Any
                                                    // other code matches no branch and is left as its
                                                    // original value in the row.
                                                    int TransType = int.Parse(dic1["TransType"].ToString());
                            if (TransType == 1) dic1["TransType"] = "调拨";
                            if (TransType == 2) dic1["TransType"] = "出货";
                            if (TransType == 3) dic1["TransType"] = "退货";
                            if (TransType == 0) dic1["TransType"] = "采购";
                                                    // SnType 0 and 1 become labels; other values pass
                                                    // through unchanged.
                                                    int SnType = int.Parse(dic1["SnType"].ToString());
                            if (SnType == 0) dic1["SnType"] = "购买机具";
                            if (SnType == 1) dic1["SnType"] = "赠送机具";
                                                    // StockOpDirect 0 and 1 become the inbound and
                                                    // outbound labels; other values pass through
                                                    // unchanged.
                                                    int StockOpDirect = int.Parse(dic1["StockOpDirect"].ToString());
                            if (StockOpDirect == 0) dic1["StockOpDirect"] = "入库";
                            if (StockOpDirect == 1) dic1["StockOpDirect"] = "出库";
                                // ToUserId is resolved against the StoreHouse table, not Users,
                                // and stored as ToUserIdStoreNo and ToUserIdStoreName. A missing
                                // store gives empty values.
                                int ToUserId = int.Parse(Library.function.CheckInt(dic1["ToUserId"].ToString()));
                Models.StoreHouse StoreHouse = db.StoreHouse.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Models.StoreHouse();
                dic1["ToUserIdStoreNo"] = StoreHouse.StoreNo;
                dic1["ToUserIdStoreName"] = StoreHouse.StoreName;
                dic1.Remove("ToUserId");
                                int ToStoreId = int.Parse(Library.function.CheckInt(dic1["ToStoreId"].ToString()));
                Models.StoreHouse StoreHouse1 = db.StoreHouse.Where(m => m.Id == ToStoreId).FirstOrDefault() ?? new Models.StoreHouse();
                dic1["ToStoreIdStoreNo"] = StoreHouse1.StoreNo;
                dic1["ToStoreIdStoreName"] = StoreHouse1.StoreName;
                dic1.Remove("ToStoreId");
                                int SourceStoreId = int.Parse(Library.function.CheckInt(dic1["SourceStoreId"].ToString()));
                Models.StoreHouse StoreHouse2 = db.StoreHouse.Where(m => m.Id == SourceStoreId).FirstOrDefault() ?? new Models.StoreHouse();
                dic1["SourceStoreIdStoreNo"] = StoreHouse2.StoreNo;
                dic1["SourceStoreIdStoreName"] = StoreHouse2.StoreName;
                dic1.Remove("SourceStoreId");
                                // Each of the four store id columns follows the same steps: look
                                // up the StoreHouse row, add the No and Name keys, then remove the
                                // raw id key.
                                int StoreId = int.Parse(Library.function.CheckInt(dic1["StoreId"].ToString()));
                Models.StoreHouse StoreHouse3 = db.StoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new Models.StoreHouse();
                dic1["StoreIdStoreNo"] = StoreHouse3.StoreNo;
                dic1["StoreIdStoreName"] = StoreHouse3.StoreName;
                dic1.Remove("StoreId");
                            }

            JsonResult jsonResult = Json(dic);
            return jsonResult;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// Only the three Seo fields reach the new row; every other property of the bound model is
        /// ignored.
        /// </summary>
        [HttpPost]
        public string Add(Models.StoreChangeHistory data)
        {

            Dictionary<string, object> Dic = new Dictionary<string, object>();


            Dic.Add("SeoTitle", data.SeoTitle);
            Dic.Add("SeoKeyword", data.SeoKeyword);
            Dic.Add("SeoDescription", data.SeoDescription);
            // Returns the new row's Id, but the log call below records the bound data.Id, not this
            // value.
            int Id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("StoreChangeHistory", Dic, 0, true);

            AddSysLog(data.Id.ToString(), "StoreChangeHistory", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or zero Id gives an empty model, so the view renders a blank form.
            Models.StoreChangeHistory data = db.StoreChangeHistory.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.StoreChangeHistory();

            ViewBag.data = data;

            return View();
        }


        [HttpPost]
        public string Edit(Models.StoreChangeHistory data)
        {
            Dictionary<string, object> Dic = new Dictionary<string, object>();

            Dic.Add("SeoTitle", data.SeoTitle);
            Dic.Add("SeoKeyword", data.SeoKeyword);
            Dic.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreChangeHistory", Dic, data.Id);

            AddSysLog(data.Id.ToString(), "StoreChangeHistory", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Soft-deletes by setting Status to -1 on each id in a comma-separated list. IndexData's
        /// Status&gt;-1 filter then hides these rows.
        /// </summary>
        public string Delete(string Id)
        {
            string[] arrId = Id.Split(',');
            // The log entry is written before any id is parsed, so it records the whole list even
            // if a later part fails int.Parse.
            AddSysLog(Id, "StoreChangeHistory", "del");
            foreach (string i in arrId)
            {
                int seoId = int.Parse(i);


                Dictionary<string, object> Dic = new Dictionary<string, object>();
                Dic.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreChangeHistory", Dic, seoId);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 1 on each comma-separated id, using the same loop and logging order as
        /// Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] arrId = Id.Split(',');
            AddSysLog(Id, "StoreChangeHistory", "open");
            foreach (string i in arrId)
            {
                int seoId = int.Parse(i);


                Dictionary<string, object> Dic = new Dictionary<string, object>();
                Dic.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreChangeHistory", Dic, seoId);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 0 on each comma-separated id. Because the list only drops Status -1,
        /// closed rows are still listed.
        /// </summary>
        public string Close(string Id)
        {
            string[] arrId = Id.Split(',');
            AddSysLog(Id, "StoreChangeHistory", "close");
            foreach (string i in arrId)
            {
                int seoId = int.Parse(i);


                Dictionary<string, object> Dic = new Dictionary<string, object>();
                Dic.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreChangeHistory", Dic, seoId);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Hands the new sort value for one row to AdminContentOther.Sort; unlike the other
        /// writers, it does not call db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {

            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("StoreChangeHistory", Sort, Id);
            AddSysLog(Id.ToString(), "StoreChangeHistory", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before LitJson parses it as an array
            // of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);

            JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);

            // Starts at index 1, so the first element is skipped. An array with zero or one
            // element adds nothing, but the import is still logged.
            for (int i = 1; i < jsonData.Count; i++)
            {
                JsonData json1 = jsonData[i];
                // Each added entity carries only the two timestamps, and SaveChanges runs once per
                // element, so each row commits on its own.
                db.StoreChangeHistory.Add(new Models.StoreChangeHistory() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
                db.SaveChanges();
            }
            //保存日志
            AddSysLog("0", "StoreChangeHistory", "Import");
            return "success";
        }


        /// <summary>
        /// Uses the same filters as IndexData but takes no date range. It returns one large page of
        /// reformatted rows as JSON for the client to turn into a spreadsheet.
        /// </summary>
        public JsonResult ExportExcel(Models.StoreChangeHistory data, string UserIdMakerCode, string UserIdRealName, string BrandIdSelect, string TransTypeSelect, string SnTypeSelect, string StockOpDirectSelect, string StoreIdStoreNo, string StoreIdStoreName)
        {
            Dictionary<string, string> sear = new Dictionary<string, string>();

            sear.Add("CreateDate", "3");
            sear.Add("SnNo", "1");

            string strWhere = " and Status>-1";

            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }

            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                strWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }

            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                strWhere += " and BrandId=" + Library.function.CheckInt(BrandIdSelect) + "";
            }

            if (!string.IsNullOrEmpty(TransTypeSelect))
            {
                strWhere += " and TransType=" + Library.function.CheckInt(TransTypeSelect) + "";
            }

            if (!string.IsNullOrEmpty(SnTypeSelect))
            {
                strWhere += " and SnType=" + Library.function.CheckInt(SnTypeSelect) + "";
            }

            if (!string.IsNullOrEmpty(StockOpDirectSelect))
            {
                strWhere += " and StockOpDirect=" + Library.function.CheckInt(StockOpDirectSelect) + "";
            }


            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                strWhere += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreIdStoreNo) + "')";
            }


            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                strWhere += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreIdStoreName) + "')";
            }
            
            // Fetches page 1 with a limit of 20000 rows. It passes an empty field list and false
            // as the last argument, where IndexData passes "*" and true.
            Dictionary<string, object> dic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreChangeHistory", sear, "Id desc", "0", 1, 20000, strWhere, "", false);

            List<Dictionary<string, object>> dataList = dic["data"] as List<Dictionary<string, object>>;

            // Applies the same per-row rewrite as IndexData, so both outputs use the same keys and
            // labels.
            foreach (Dictionary<string, object> dic1 in dataList)
            {
                int UserId = int.Parse(Library.function.CheckInt(dic1["UserId"].ToString()));
                Models.Users Users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Models.Users();
                dic1["UserIdMakerCode"] = Users.MakerCode;
                dic1["UserIdRealName"] = Users.RealName;
                dic1.Remove("UserId");
                dic1["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dic1["BrandId"].ToString()));
                                                    int TransType = int.Parse(dic1["TransType"].ToString());
                            if (TransType == 1) dic1["TransType"] = "调拨";
                            if (TransType == 2) dic1["TransType"] = "出货";
                            if (TransType == 3) dic1["TransType"] = "退货";
                            if (TransType == 0) dic1["TransType"] = "采购";
                                                    int SnType = int.Parse(dic1["SnType"].ToString());
                            if (SnType == 0) dic1["SnType"] = "购买机具";
                            if (SnType == 1) dic1["SnType"] = "赠送机具";
                                                    int StockOpDirect = int.Parse(dic1["StockOpDirect"].ToString());
                            if (StockOpDirect == 0) dic1["StockOpDirect"] = "入库";
                            if (StockOpDirect == 1) dic1["StockOpDirect"] = "出库";
                                int ToUserId = int.Parse(Library.function.CheckInt(dic1["ToUserId"].ToString()));
                Models.StoreHouse StoreHouse = db.StoreHouse.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Models.StoreHouse();
                dic1["ToUserIdStoreNo"] = StoreHouse.StoreNo;
                dic1["ToUserIdStoreName"] = StoreHouse.StoreName;
                dic1.Remove("ToUserId");
                                int ToStoreId = int.Parse(Library.function.CheckInt(dic1["ToStoreId"].ToString()));
                Models.StoreHouse StoreHouse1 = db.StoreHouse.Where(m => m.Id == ToStoreId).FirstOrDefault() ?? new Models.StoreHouse();
                dic1["ToStoreIdStoreNo"] = StoreHouse1.StoreNo;
                dic1["ToStoreIdStoreName"] = StoreHouse1.StoreName;
                dic1.Remove("ToStoreId");
                                int SourceStoreId = int.Parse(Library.function.CheckInt(dic1["SourceStoreId"].ToString()));
                Models.StoreHouse StoreHouse2 = db.StoreHouse.Where(m => m.Id == SourceStoreId).FirstOrDefault() ?? new Models.StoreHouse();
                dic1["SourceStoreIdStoreNo"] = StoreHouse2.StoreNo;
                dic1["SourceStoreIdStoreName"] = StoreHouse2.StoreName;
                dic1.Remove("SourceStoreId");
                                int StoreId = int.Parse(Library.function.CheckInt(dic1["StoreId"].ToString()));
                Models.StoreHouse StoreHouse3 = db.StoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new Models.StoreHouse();
                dic1["StoreIdStoreNo"] = StoreHouse3.StoreNo;
                dic1["StoreIdStoreName"] = StoreHouse3.StoreName;
                dic1.Remove("StoreId");
                            }

            Dictionary<string, object> obj = new Dictionary<string, object>();
            obj.Add("Status", "1");
            // The suggested file name carries the current time down to the second in the form
            // yyyy-MM-ddTHH:mm:ss, plus an .xlsx extension.
            obj.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            obj.Add("Obj", dataList);

            Dictionary<string, object> Fields = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary, so the response carries no column mapping.
            obj.Add("Fields", Fields);

            AddSysLog("0", "StoreChangeHistory", "ExportExcel");
            JsonResult jsonResult = Json(obj);
            return jsonResult;
        }



    }
}

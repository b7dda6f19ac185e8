/*
 * Serves the admin pages for stock-change records: list pages, add and edit forms, batch status
 * changes, sort, import and Excel export. The list and export actions build a shared SQL filter
 * fragment from optional search inputs, passing each text value through SqlEscape before it is
 * quoted. They query through AdminContentOther and then rewrite each returned row, replacing store
 * and merchant ids with looked-up names and numeric codes with Chinese labels. Delete, Open and
 * Close only rewrite the Status column, and every listing filters on Status>-1, so deleted rows
 * drop out of the list and the export while opened and closed rows stay.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using Library;
using Microsoft.EntityFrameworkCore;
using MySystem.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using LitJson;
using System.Web;
using Aliyun.OSS;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class StoreStockChangeController : BaseController
    {
        #region 构造函数
        public StoreStockChangeController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
        : base(accessor, logger, setting)
        {
            // This sets the connection string each time the controller is constructed, for the
            // current request only.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        #endregion

        #region 设置增、删、改、查的视图页面
        public IActionResult Index(StoreStockChange data, string right)
        {
            // RightInfo comes from BaseController, and the incoming right string is passed through
            // unchanged, so the view can decide which buttons to show.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        #endregion

        #region 返回Json视图容器数据
        public JsonResult IndexData(StoreStockChange data, string StoreIdStoreNo, string StoreIdStoreName, string BrandIdSelect, string TransTypeSelect, string StockOpDirectSelect, string SnStatusSelect, string BindStatusSelect, string BindMerchantMerchantNo, string BindMerchantMerchantName, string ActiveStatusSelect, string BrandTypeSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            //dic Key=>Value（Key=字段名，Value=模式【1=Like %keyword%,2=Like keyword%,3=between,4==,5=LeftLike】）
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Only SnNo is registered for keyword matching here; the creation-date range is
            // appended by hand further down, unlike ExportExcel, which registers CreateDate with
            // mode 3 instead.
            dic.Add("SnNo", "1");
            // Starting from Status>-1 hides soft-deleted rows, which Delete marks with -1, and
            // each later filter is appended with a leading " and ".
            string sqlWhere = " and Status>-1";
            //自定义搜索
            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                // Store number and store name are matched through subqueries, so a store that
                // appears in neither lookup table yields no rows rather than an error.
                sqlWhere += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                sqlWhere += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                sqlWhere += " and BrandId='" + SqlEscape(BrandIdSelect) + "'";
            }
            if (!string.IsNullOrEmpty(TransTypeSelect))
            {
                sqlWhere += " and TransType='" + SqlEscape(TransTypeSelect) + "'";
            }
            if (!string.IsNullOrEmpty(StockOpDirectSelect))
            {
                sqlWhere += " and StockOpDirect='" + SqlEscape(StockOpDirectSelect) + "'";
            }
            if (!string.IsNullOrEmpty(SnStatusSelect))
            {
                sqlWhere += " and SnStatus='" + SqlEscape(SnStatusSelect) + "'";
            }
            if (!string.IsNullOrEmpty(BindStatusSelect))
            {
                sqlWhere += " and BindStatus='" + SqlEscape(BindStatusSelect) + "'";
            }
            if (!string.IsNullOrEmpty(BindMerchantMerchantNo))
            {
                sqlWhere += " and BindMerchant in (select BindMerchant from MerchantForCode where Code='" + SqlEscape(BindMerchantMerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(BindMerchantMerchantName))
            {
                sqlWhere += " and BindMerchant in (select BindMerchant from MerchantForName where Name='" + SqlEscape(BindMerchantMerchantName) + "')";
            }
            if (!string.IsNullOrEmpty(ActiveStatusSelect))
            {
                sqlWhere += " and ActiveStatus='" + SqlEscape(ActiveStatusSelect) + "'";
            }
            if (!string.IsNullOrEmpty(BrandTypeSelect))
            {
                sqlWhere += " and BrandType='" + SqlEscape(BrandTypeSelect) + "'";
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // The range text must contain " - "; for input "A - B", StartTime is "A" and
                // EndTime is "B". Without that separator, timeInfos has one element and reading
                // index 1 throws IndexOutOfRangeException.
                var timeInfos = CreateDateData.Split(new[] { " - " }, StringSplitOptions.None);
                string StartTime = timeInfos[0];
                string EndTime = timeInfos[1];
                // The time-of-day suffixes make the range cover whole days: from the start of
                // StartTime through 23:59:59 of EndTime, with both ends inclusive.
                sqlWhere += " and CreateDate>='" + SqlEscape(StartTime) + " 00:00:00' and CreateDate<='" + SqlEscape(EndTime) + " 23:59:59'";
            }
            // The row order is "Id desc", so the newest records come first; page and limit default
            // to 1 and 30.
            var obj = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreStockChange", dic, "Id desc", "0", page, limit, sqlWhere, "*", true);
            //进行数据返回之前的扩展字段赋值处理
            var objList = obj["data"] as List<Dictionary<string, object>>;
            // Each row does two extra database lookups, one for the store and one for the
            // merchant, so the cost grows with the page size.
            foreach (var info in objList)
            {
                int StoreId = int.Parse(function.CheckInt(info["StoreId"].ToString()));
                // An unknown store id falls back to a new StoreHouse, so the number and name
                // columns take that object's default values instead of throwing.
                var StoreIdInfo = db.StoreHouse.FirstOrDefault(m => m.Id == StoreId) ?? new StoreHouse();
                info["StoreIdStoreNo"] = StoreIdInfo.StoreNo;//仓库编号
                info["StoreIdStoreName"] = StoreIdInfo.StoreName;//仓库名称
                // The raw StoreId key is removed after being replaced by the two display columns,
                // so the client never receives the id.
                info.Remove("StoreId");
                // int.Parse throws if BrandId is not numeric, which aborts the whole response
                // rather than skipping the row.
                info["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(info["BrandId"].ToString()));//数据关联获取对应的产品类型
                int TransType = int.Parse(info["TransType"].ToString());
                // Each check compares the parsed int, not the already-replaced value, so the order
                // of these lines does not matter. A code outside 0 to 3 keeps its original numeric
                // value.
                if (TransType == 1) info["TransType"] = "调拨";
                if (TransType == 2) info["TransType"] = "出货";
                if (TransType == 3) info["TransType"] = "退货";
                if (TransType == 0) info["TransType"] = "采购";
                int StockOpDirect = int.Parse(info["StockOpDirect"].ToString());
                // Only 0 and 1 are mapped here and in the status blocks below; any other value
                // passes through unchanged.
                if (StockOpDirect == 0) info["StockOpDirect"] = "入库";
                if (StockOpDirect == 1) info["StockOpDirect"] = "出库";
                int SnStatus = int.Parse(info["SnStatus"].ToString());
                if (SnStatus == 0) info["SnStatus"] = "未拨出";
                if (SnStatus == 1) info["SnStatus"] = "已拨出";
                int BindStatus = int.Parse(info["BindStatus"].ToString());
                if (BindStatus == 0) info["BindStatus"] = "未绑定";
                if (BindStatus == 1) info["BindStatus"] = "已绑定";
                int BindMerchant = int.Parse(function.CheckInt(info["BindMerchant"].ToString()));
                var BindMerchantInfo = db.MerchantInfo.FirstOrDefault(m => m.Id == BindMerchant) ?? new MerchantInfo();
                // This column is always sent as an empty string; only the merchant name comes from
                // the lookup.
                info["BindMerchantMerchantNo"] = "";//绑定商户编号
                info["BindMerchantMerchantName"] = BindMerchantInfo.Name;//绑定商户姓名
                info.Remove("BindMerchant");
                int ActiveStatus = int.Parse(info["ActiveStatus"].ToString());
                if (ActiveStatus == 0) info["ActiveStatus"] = "未激活";
                if (ActiveStatus == 1) info["ActiveStatus"] = "已激活";
                string BrandType = info["BrandType"].ToString();
                // Brand types other than the two named codes keep their stored text.
                if (BrandType == "KysSignPos") info["BrandType"] = "快益刷电签POS";
                if (BrandType == "KssSignPos") info["BrandType"] = "快闪刷电签POS";
                if (BrandType == "") info["BrandType"] = "";
            }
            // The object returned by IndexData is serialized as-is, so the rewritten rows are
            // nested inside it under "data".
            return Json(obj);
        }
        #endregion

        #region 设置增加、修改页面并返回实体
        public IActionResult Add(string right)
        {
            // This is the GET form; the POST overload below does the save.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(StoreStockChange data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // Only the three SEO fields from the posted model are written; other posted properties
            // are not passed to Add.
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            var aid = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("StoreStockChange", dic, 0, true);
            AddSysLog(data.Id.ToString(), "StoreStockChange", "add");
            // SaveChanges commits changes tracked on db, such as anything AddSysLog queues there.
            // The row itself is written through AdminContentOther.
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // A missing or zero Id gives the view an empty StoreStockChange, so the form opens
            // blank instead of failing.
            StoreStockChange data = db.StoreStockChange.FirstOrDefault(m => m.Id == Id) ?? new StoreStockChange();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(StoreStockChange data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            // The update targets data.Id, so the form must post the record's Id back, and only the
            // three SEO fields change.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreStockChange", dic, data.Id);
            AddSysLog(data.Id.ToString(), "StoreStockChange", "update");
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 设置删除功能
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,5,9", which leads to three separate Edit
            // calls. Any element that is not an integer, including one left empty by a trailing
            // comma, makes int.Parse throw.
            string[] idlist = Id.Split(',');
            // The log entry is written before the loop, so it records the whole list even if a
            // later id fails to parse and stops the updates partway.
            AddSysLog(Id, "StoreStockChange", "del");
            foreach (string i in idlist)
            {
                int ids = int.Parse(i);
                Dictionary<string, object> updata = new Dictionary<string, object>();
                // A status of -1 is a soft delete: the row stays in the table but IndexData and
                // ExportExcel exclude it through Status>-1.
                updata.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreStockChange", updata, ids);
            }
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 设置批量审核数据开启
        public string Open(string Id)
        {
            string[] idlist = Id.Split(',');
            AddSysLog(Id, "StoreStockChange", "open");
            foreach (string i in idlist)
            {
                int ids = int.Parse(i);
                Dictionary<string, object> updata = new Dictionary<string, object>();
                // Status 1 marks the rows as open; they stay visible in listings because the
                // filter keeps any status above -1.
                updata.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreStockChange", updata, ids);
            }
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 设置批量审核数据关闭
        public string Close(string Id)
        {
            string[] idlist = Id.Split(',');
            AddSysLog(Id, "StoreStockChange", "close");
            foreach (string i in idlist)
            {
                int ids = int.Parse(i);
                Dictionary<string, object> updata = new Dictionary<string, object>();
                // Status 0 marks the rows as closed, and like open rows they still appear in
                // listings and exports.
                updata.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreStockChange", updata, ids);
            }
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 排序设置
        public string Sort(int Id, int Sort)
        {
            // The new sort value is passed before the record id. No SaveChanges follows, so only
            // the AdminContentOther call writes this change.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("StoreStockChange", Sort, Id);
            AddSysLog(Id.ToString(), "StoreStockChange", "sort");
            return "success";
        }
        #endregion

        #region 一键导入功能
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded and is decoded before LitJson parses it into a JSON
            // array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            var arrResult = JsonMapper.ToObject(ExcelData);
            // Counting starts at 1, so array element 0 is never imported.
            for (int i = 1; i < arrResult.Count; i++)
            {
                JsonData rowData = arrResult[i];

                var info = new StoreStockChange()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                };
                db.StoreStockChange.Add(info);
                // Each row is saved in its own SaveChanges call, so rows already processed stay
                // stored if a later iteration throws.
                db.SaveChanges();
            }
            AddSysLog("0", "StoreStockChange", "Import");
            return "success";
        }
        #endregion

        #region 一键导出功能
        public JsonResult ExportExcel(StoreStockChange data, string StoreIdStoreNo, string StoreIdStoreName, string BrandIdSelect, string TransTypeSelect, string StockOpDirectSelect, string SnStatusSelect, string BindStatusSelect, string BindMerchantMerchantNo, string BindMerchantMerchantName, string ActiveStatusSelect, string BrandTypeSelect)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Unlike IndexData, export registers CreateDate with mode 3 (between), matching how
            // the pair of dates is handled by AdminContentOther.
            dic.Add("CreateDate", "3");
            dic.Add("SnNo", "1");
            string sqlWhere = " and Status>-1";
            //自定义搜索
            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                sqlWhere += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                sqlWhere += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                sqlWhere += " and BrandId='" + SqlEscape(BrandIdSelect) + "'";
            }
            if (!string.IsNullOrEmpty(TransTypeSelect))
            {
                sqlWhere += " and TransType='" + SqlEscape(TransTypeSelect) + "'";
            }
            if (!string.IsNullOrEmpty(StockOpDirectSelect))
            {
                sqlWhere += " and StockOpDirect='" + SqlEscape(StockOpDirectSelect) + "'";
            }
            if (!string.IsNullOrEmpty(SnStatusSelect))
            {
                sqlWhere += " and SnStatus='" + SqlEscape(SnStatusSelect) + "'";
            }
            if (!string.IsNullOrEmpty(BindStatusSelect))
            {
                sqlWhere += " and BindStatus='" + SqlEscape(BindStatusSelect) + "'";
            }
            if (!string.IsNullOrEmpty(BindMerchantMerchantNo))
            {
                sqlWhere += " and BindMerchant in (select BindMerchant from MerchantForCode where Code='" + SqlEscape(BindMerchantMerchantNo) + "')";
            }
            if (!string.IsNullOrEmpty(BindMerchantMerchantName))
            {
                sqlWhere += " and BindMerchant in (select BindMerchant from MerchantForName where Name='" + SqlEscape(BindMerchantMerchantName) + "')";
            }
            if (!string.IsNullOrEmpty(ActiveStatusSelect))
            {
                sqlWhere += " and ActiveStatus='" + SqlEscape(ActiveStatusSelect) + "'";
            }
            if (!string.IsNullOrEmpty(BrandTypeSelect))
            {
                sqlWhere += " and BrandType='" + SqlEscape(BrandTypeSelect) + "'";
            }
            // The export fetches page 1 with a limit of 20000, so at most 20000 rows are returned,
            // and only the listed columns are selected instead of "*".
            var obj = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreStockChange", dic, "Id desc", "0", 1, 20000, sqlWhere, "StoreId,BrandId,TransType,SnNo,StockOpDirect,SnStatus,BindStatus,BindMerchant,ActiveStatus,ExpressNo,BrandType", false);
            //进行数据返回之前的扩展字段赋值处理
            var objList = obj["data"] as List<Dictionary<string, object>>;
            // This loop repeats the row rewriting done in IndexData; a change to labels or lookups
            // there must be copied here to keep the list and the export consistent.
            foreach (var info in objList)
            {
                int StoreId = int.Parse(function.CheckInt(info["StoreId"].ToString()));
                var StoreIdInfo = db.StoreHouse.FirstOrDefault(m => m.Id == StoreId) ?? new StoreHouse();
                info["StoreIdStoreNo"] = StoreIdInfo.StoreNo;//仓库编号
                info["StoreIdStoreName"] = StoreIdInfo.StoreName;//仓库名称
                info.Remove("StoreId");
                info["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(info["BrandId"].ToString()));//数据关联获取对应的产品类型
                int TransType = int.Parse(info["TransType"].ToString());
                if (TransType == 1) info["TransType"] = "调拨";
                if (TransType == 2) info["TransType"] = "出货";
                if (TransType == 3) info["TransType"] = "退货";
                if (TransType == 0) info["TransType"] = "采购";
                int StockOpDirect = int.Parse(info["StockOpDirect"].ToString());
                if (StockOpDirect == 0) info["StockOpDirect"] = "入库";
                if (StockOpDirect == 1) info["StockOpDirect"] = "出库";
                int SnStatus = int.Parse(info["SnStatus"].ToString());
                if (SnStatus == 0) info["SnStatus"] = "未拨出";
                if (SnStatus == 1) info["SnStatus"] = "已拨出";
                int BindStatus = int.Parse(info["BindStatus"].ToString());
                if (BindStatus == 0) info["BindStatus"] = "未绑定";
                if (BindStatus == 1) info["BindStatus"] = "已绑定";
                int BindMerchant = int.Parse(function.CheckInt(info["BindMerchant"].ToString()));
                var BindMerchantInfo = db.MerchantInfo.FirstOrDefault(m => m.Id == BindMerchant) ?? new MerchantInfo();
                info["BindMerchantMerchantNo"] = "";//绑定商户编号
                info["BindMerchantMerchantName"] = BindMerchantInfo.Name;//绑定商户姓名
                info.Remove("BindMerchant");
                int ActiveStatus = int.Parse(info["ActiveStatus"].ToString());
                if (ActiveStatus == 0) info["ActiveStatus"] = "未激活";
                if (ActiveStatus == 1) info["ActiveStatus"] = "已激活";
                string BrandType = info["BrandType"].ToString();
                if (BrandType == "KysSignPos") info["BrandType"] = "快益刷电签POS";
                if (BrandType == "KssSignPos") info["BrandType"] = "快闪刷电签POS";
                if (BrandType == "") info["BrandType"] = "";
            }
            // The client receives a wrapper object: Status as the string "1", a file name, the row
            // list in Obj and the column headers in Fields.
            var executObj = new Dictionary<string, object>();
            executObj.Add("Status", "1");
            // The file name embeds the current local time, for example "Excel报表-" followed by the
            // timestamp and ".xlsx".
            executObj.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            executObj.Add("Obj", objList);
            // Keys here must match the keys left in each row after rewriting, so StoreIdStoreNo
            // and BindMerchantMerchantName are listed rather than the removed StoreId and
            // BindMerchant.
            var fieldInfos = new Dictionary<string, object>();
            fieldInfos.Add("StoreIdStoreNo", "仓库编号");
            fieldInfos.Add("StoreIdStoreName", "仓库名称");
            fieldInfos.Add("BrandId", "产品类型");
            fieldInfos.Add("TransType", "交易类型");
            fieldInfos.Add("SnNo", "SN编号");
            fieldInfos.Add("StockOpDirect", "库存操作方向");
            fieldInfos.Add("SnStatus", "SN状态");
            fieldInfos.Add("BindStatus", "绑定状态");
            fieldInfos.Add("BindMerchantMerchantNo", "绑定商户编号");
            fieldInfos.Add("BindMerchantMerchantName", "绑定商户姓名");
            fieldInfos.Add("ActiveStatus", "激活状态");
            fieldInfos.Add("ExpressNo", "快递单号");
            fieldInfos.Add("BrandType", "品牌类型");
            fieldInfos.Add("CreateDate", "变动时间");
            executObj.Add("Fields", fieldInfos);
            AddSysLog("0", "StoreStockChange", "ExportExcel");
            return Json(executObj);
        }
        #endregion

        #region SQL字符串转义
        /// <summary>
        /// Every search value goes through this method before it is placed inside single quotes in
        /// the WHERE fragments above.
        /// </summary>
        private static string SqlEscape(string value)
        {
            // A null value becomes an empty string, so callers never concatenate null into the
            // filter text.
            if (value == null) return "";
            // Backslashes are doubled and single quotes are doubled, so for example it's becomes
            // it''s and a\b becomes a\\b, keeping the value as one quoted literal.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        #endregion
    }
}

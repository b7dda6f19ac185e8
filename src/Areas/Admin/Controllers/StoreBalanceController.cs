/*
 * Serves the admin pages and JSON endpoints for StoreBalance records: a paged, filterable list
 * with summed totals, add and edit of three Seo fields, status changes for comma-separated id
 * lists, sorting, an import, and an Excel export. The list and the export build a SQL where
 * fragment from optional filters and pass it to AdminContentOther.IndexData. They then rewrite
 * each returned row: StoreId becomes the store's number and name from db.StoreHouse, numeric type
 * and symbol codes become Chinese labels, and BrandId becomes brand info. Writes go through
 * AdminContentOther.Edit or Add and are logged with AddSysLog. Delete only sets Status to -1,
 * which the list filter Status>-1 then hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Library;
using MySystem.Models;
using System.Data;
using Microsoft.AspNetCore.Http;
using LitJson;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Every action is reached as Admin/StoreBalance/{ActionName} within the Admin area.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class StoreBalanceController : BaseController
    {
        /// <summary>
        /// db, RightInfo and AddSysLog are not declared in this class, so they are inherited
        /// through BaseController, which receives the accessor, logger and settings here.
        /// </summary>
        public StoreBalanceController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, ILogger<BaseController> logger, Microsoft.Extensions.Options.IOptions<Setting> setting)
            : base(accessor, logger,setting)
        {
            // This request's connection string is set on every construction, and the total queries in
            // IndexData use it; other requests are not affected.
            Library.OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"] + "";

        }
        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(StoreBalance data,string right)
        {
            // The view gets the inherited permission info, and the right value is passed through
            // exactly as the request supplied it.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }
        /// <summary>
        /// 查询列表
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexData(StoreBalance data,string StoreIdStoreNo,string StoreIdStoreName,string TransTypeSelect,string CreateDateData,string BrandIdSelect, int page = 1,int limit=30)
        {
            Dictionary<string, string> sortDic = new Dictionary<string, string>();
            sortDic.Add("TransRecordNo", "1");

            // The base condition drops rows with Status -1, which Delete sets. Every later
            // condition starts with " and ", so the whole fragment can follow an existing
            // condition, as it does in IndexData's call and in the total queries below.
            string where = " and Status>-1";
            //add start
            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                where += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                where += " and StoreId in (select StoreId from StoreForStoreName where Name='" + SqlEscape(StoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // CreateDateData must look like "start - end". Splitting on " - " puts the start
                // in arr[0] and the end in arr[1]. Without the separator there is only one
                // element, and arr[1] throws IndexOutOfRangeException.
                string[] arr = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string a = SqlEscape(arr[0]);
                string b = SqlEscape(arr[1]);
                where += " and CreateDate>='" + a + " 00:00:00' and CreateDate<='" + b + " 23:59:59'";

            }

            // The value is appended only when it parses as an integer and goes in unquoted. An
            // empty or non-numeric selection adds no TransType filter.
            if (int.TryParse(TransTypeSelect, out int transType))
            {
                where += " and TransType=" + transType;
            }
            if (int.TryParse(BrandIdSelect, out int brandId))
            {
                where += " and BrandId=" + brandId;
            }
            //add end
            var dic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreBalance", sortDic, "Id desc", "0", page, limit,where);

            //add start
            List<Dictionary<string, object>> list = dic["data"] as List<Dictionary<string, object>>;
            // Each row from IndexData is changed in place, so the JSON returned below carries
            // display values instead of raw ids and codes.
            foreach (var item in list)
            {
                // If StoreId is missing, its text goes through function.CheckInt before int.Parse.
                int StoreId = int.Parse(function.CheckInt(item["StoreId"] + ""));
                // This runs one database query per row. An unknown id falls back to an empty
                // StoreHouse, so the store number and name come out null instead of throwing.
                StoreHouse smodel = db.StoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new StoreHouse();
                item["StoreIdStoreNo"] = smodel.StoreNo;
                item["StoreIdStoreName"] = smodel.StoreName;
                // The raw StoreId is removed, so the client receives only the store number and
                // name.
                item.Remove("StoreId");
                // int.Parse throws if TransType is empty or not numeric. Codes other than 0, 1 and
                // 2 are left as numbers.
                int t = int.Parse(item["TransType"] + "");
                if (t == 0) item["TransType"] = "入库";
                if (t == 1) item["TransType"] = "调拨";
                if (t == 2) item["TransType"] = "出货";
                
                // The numeric brand id is replaced by whatever RelationClass.GetKqProductBrandInfo
                // returns for it.
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"] + ""));
                // "1" becomes 增加 and "2" becomes 减少. Any other non-empty value is left as it was.
                string OpSymbol= item["OpSymbol"] + "";
                if (OpSymbol == "1") item["OpSymbol"] = "增加";
                if (OpSymbol == "2") item["OpSymbol"] = "减少";
                if (OpSymbol == "") item["OpSymbol"] = "";
                
            }



            //计算其他关联数据
            Dictionary<string, object> dicOther = new Dictionary<string, object>();
            // These four totals use the same filters as the list but ignore paging, so they cover
            // every matching row and not just the current page.
            int InCount = 0;
            int MoveInCount = 0;
            int MoveOutCount = 0;
            int OutCount = 0;
            // SUM over no matching rows still returns one row holding NULL. That NULL turns into
            // an empty string before CheckNum, so Rows.Count>0 holds even when nothing matches.
            System.Data.DataTable dt =   Library.OtherMySqlConn.dtable("select sum(OpStoreNum) from StoreBalance where TransType=0"+ where);
            if (dt.Rows.Count>0)
            {
                InCount = int.Parse(Library.function.CheckNum(dt.Rows[0][0] + ""));
            }

            // Transfers (TransType 1) are summed twice, once for OpSymbol '+' as transfers in and
            // once for '-' as transfers out.
            dt = Library.OtherMySqlConn.dtable("select sum(OpStoreNum) from StoreBalance where TransType=1 and OpSymbol='+'" + where);
            if (dt.Rows.Count > 0)
            {
                MoveInCount = int.Parse(Library.function.CheckNum(dt.Rows[0][0] + ""));
            }

            dt = Library.OtherMySqlConn.dtable("select sum(OpStoreNum) from StoreBalance where TransType=1 and OpSymbol='-'" + where);
            if (dt.Rows.Count > 0)
            {
                MoveOutCount = int.Parse(Library.function.CheckNum(dt.Rows[0][0] + ""));
            }

            dt = Library.OtherMySqlConn.dtable("select sum(OpStoreNum) from StoreBalance where TransType=2" + where);
            if (dt.Rows.Count > 0)
            {
                OutCount = int.Parse(Library.function.CheckNum(dt.Rows[0][0] + ""));
            }

           

            // The totals go under the "other" key, next to the keys IndexData already put in dic.
            dicOther.Add("InCount", InCount);
            dicOther.Add("MoveInCount", MoveInCount);
            dicOther.Add("MoveOutCount", MoveOutCount);
            dicOther.Add("OutCount", OutCount);
            dic.Add("other", dicOther);
            //add end

            return Json(dic);
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            

            return View();
        }
        /// <summary>
        /// Only SeoTitle, SeoKeyword and SeoDescription from the posted model are written. Other
        /// posted fields are ignored.
        /// </summary>
        [HttpPost]
        public string Add(StoreBalance data)
        {

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);



            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("StoreBalance", dic);


            // The log entry uses data.Id from the posted model, not the Id returned by the insert.
            AddSysLog(data.Id + "", "StoreBalance", "add");
            db.SaveChanges();




            return "success";
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // An unknown or zero Id gives an empty StoreBalance, so the edit view still renders.
            var data = db.StoreBalance.Where(m => m.Id == Id).FirstOrDefault() ?? new StoreBalance();
            ViewBag.data = data;

            
            

            return View();
        }
        [HttpPost]
        public string Edit(StoreBalance data)
        {


            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);


            // This writes the three Seo fields to the row whose id is data.Id.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreBalance", dic, data.Id);


            AddSysLog(data.Id + "", "StoreBalance", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list. For example, "3,7" makes two Edit calls that each set
            // Status to -1.
            string[] idsArr = Id.Split(',');

            // The whole list is logged once, before the loop. If an item such as "" or "x" makes
            // int.Parse throw, the log entry already exists and the ids after that item are not
            // changed.
            AddSysLog(Id, "StoreBalance", "del");
            foreach (string item in idsArr)
            {
                int intId = int.Parse(item);


                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreBalance", dic, intId);


            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            // This works the same way as Delete but sets Status to 1, so the row stays visible
            // under the Status>-1 filter.
            string[] idsArr = Id.Split(',');
            AddSysLog(Id, "StoreBalance", "open");


            foreach (string item in idsArr)
            {
                int intId = int.Parse(item);

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreBalance", dic, intId);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 隐藏
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            // This works the same way as Open but sets Status to 0. Status 0 also passes
            // Status>-1, so closed rows still appear in the list and the export.
            string[] idsArr = Id.Split(',');
            AddSysLog(Id, "StoreBalance", "close");


            foreach (string item in idsArr)
            {
                int intId = int.Parse(item);

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreBalance", dic, intId);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {

            // The new sort value is handed to AdminContentOther.Sort for the row with this Id, and
            // the change is logged afterwards.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("StoreBalance", Sort, Id);
            AddSysLog(Id + "", "StoreBalance", "sort");

            return "success";
        }
        /// <summary>
        /// Excel数据导入
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The parameter arrives URL-encoded and is decoded before LitJson parses it as an
            // array of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);

            JsonData ExcelDataList = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, which skips the header row at index 0. An array with
            // only a header adds nothing.
            for (int i = 1; i < ExcelDataList.Count; i++)
            {
                JsonData row = ExcelDataList[i];
                //ExcelDataList[0]为表的表头但不为表的主键及字段值则不存于数据库。
                db.StoreBalance.Add(new StoreBalance { CreateDate = DateTime.Now, UpdateDate = DateTime.Now  });
                // Saving inside the loop commits each row by itself, so rows saved before a
                // failure stay in the database.
                db.SaveChanges();
            }
            AddSysLog("0", "StoreBalance", "Import");

            return "success" ;
        }
        /// <summary>
        /// Excel数据导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(StoreBalance data,  string StoreIdStoreNo, string StoreIdStoreName, string TransTypeSelect,string BrandIdSelect)
        {
            // This sort setup is passed to IndexData the same way as in the list, with CreateDate
            // added in front of TransRecordNo.
            Dictionary<string, string> sortDic = new Dictionary<string, string>();
            sortDic.Add("CreateDate", "3");
            sortDic.Add("TransRecordNo", "1");

            // The filters are built as in IndexData, except that there is no date range, and the
            // store-number subquery reads StoreForStoreNo.StoreNo.
            string where = " and Status>-1";
            //add start
            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                where += " and StoreId in (select StoreId from StoreForStoreNo where StoreNo='" + SqlEscape(StoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                where += " and StoreId in (select StoreId from StoreForStoreName where StoreName='" + SqlEscape(StoreIdStoreName) + "')";
            }
            
            if (int.TryParse(TransTypeSelect, out int transType))
            {
                where += " and TransType=" + transType;
            }
            if (int.TryParse(BrandIdSelect, out int brandId))
            {
                where += " and BrandId=" + brandId;
            }
            //add end
            var dic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreBalance", sortDic, "Id desc", "0", 1, 20000, where, "StoreId,TransRecordNo,TransType,BrandId,OpStoreNum,OpSymbol,BeforeTotalNum,AfterTotalNum,BeforeLaveNum,AfterLaveNum,BeforeOutNum,AfterOutNum",false);

            //add start

            List<Dictionary<string, object>> list = dic["data"] as List<Dictionary<string, object>>;
            // The rows get the same per-row rewrite as in IndexData, including the store lookup
            // and the label mapping.
            foreach (var item in list)
            {
                int StoreId = int.Parse(function.CheckInt(item["StoreId"] + ""));
                StoreHouse smodel = db.StoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new StoreHouse();
                item["StoreIdStoreNo"] = smodel.StoreNo;
                item["StoreIdStoreName"] = smodel.StoreName;
                item.Remove("StoreId");
                int t = int.Parse(item["TransType"] + "");
                if (t == 0) item["TransType"] = "入库";
                if (t == 1) item["TransType"] = "调拨";
                if (t == 2) item["TransType"] = "出货";

                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"] + ""));
                string OpSymbol = item["OpSymbol"] + "";
                if (OpSymbol == "1") item["OpSymbol"] = "增加";
                if (OpSymbol == "2") item["OpSymbol"] = "减少";
                if (OpSymbol == "") item["OpSymbol"] = "";
                
            }
            //add end

            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("Status", "1");
            // The file name carries the current local time, formatted as yyyy-MM-ddTHH:mm:ss.
            result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            // Obj holds the rewritten rows, and Fields below maps each row key to its Chinese
            // column header.
            result.Add("Obj", list);

            // These keys match the row keys after the rewrite. StoreIdStoreNo and StoreIdStoreName
            // replace the removed StoreId.
            Dictionary<string, object> fields = new Dictionary<string, object>();
            
            //add start
            fields.Add("StoreIdStoreNo", "仓库仓库编号");
            fields.Add("StoreIdStoreName", "仓库仓库名称");
            fields.Add("TransRecordNo","交易流水编号");
            fields.Add("TransType","交易类型");
            fields.Add("BrandId","产品类型");
            fields.Add("OpStoreNum","操作库存数");
            fields.Add("OpSymbol","操作符");
            fields.Add("BeforeTotalNum","操作前总库存数");
            fields.Add("AfterTotalNum","操作后总库存数");
            fields.Add("BeforeLaveNum","操作前剩余库存数");
            fields.Add("AfterLaveNum","操作后剩余库存数");
            fields.Add("BeforeOutNum","操作前出库数");
            fields.Add("AfterOutNum","操作后出库数");
            //add end

            result.Add("Fields", fields);
            // The export is logged with "0" as its id because it touches no single record.
            AddSysLog("0", "StoreBalance", "ExportExcel");
            return Json(result);
        }

        /// <summary>
        /// Backslashes are doubled first, then each single quote is doubled. For example, O'Neil\
        /// becomes O''Neil\\. A null value throws, which is why callers check IsNullOrEmpty first.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}

/*
 * Serves the admin screens for merchant rebate detail records: a filtered list, an Excel export,
 * and add, edit, status and sort actions. IndexData and ExportExcel build the same raw SQL
 * where-clause from the filter fields and pass it, with a search map, to
 * AdminContentOther.IndexData. They then swap each row's BrandId for brand info and add the
 * merchant name read through db. IndexData also sums amount columns through OtherMySqlConn, using
 * the connection string the constructor assigns. Delete, Open and Close take comma-separated ids
 * and write only the Status column, which the list's Status>-1 filter reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using LitJson;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MerchantRebateDetailController : BaseController
    {
        public MerchantRebateDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the current request's connection string on every request. The totals query
            // in IndexData reads that value; other requests are not affected.
            Library.OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString(); //赋新连接 
        }

        /// <summary>
        /// 页面
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(MySystem.Models.MerchantRebateDetail data, string right)
        {
            // The view gets the caller's permission info and the raw right value; filtering
            // happens later when the page calls IndexData.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// 列表数据
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexData(MySystem.Models.MerchantRebateDetail data, string MerchantNo, string MerchantName, string TradeMonthSelect, string SyncStatusSelect, int page = 1, int limit = 30)
        {
            //搜索
            Dictionary<string, string> search = new Dictionary<string, string>();
            // These search keys and codes go to AdminContentOther.IndexData unchanged, and
            // ExportExcel uses the same set.
            search.Add("BrandId", "1");
            search.Add("CreateDate", "3");
            search.Add("SnNo", "2");
            // Rows with Status -1 are the ones Delete marks, so they drop out of both the list and
            // the totals.
            string wherestr = " and Status>-1";
            // The merchant filters embed user text inside quotes, so SqlEscape must run first. An
            // input of a'b becomes a''b in the clause.
            if (!String.IsNullOrEmpty(MerchantNo)) { wherestr += " and MerchantId in (select MerchantId from MerchantForCode where Code='" + SqlEscape(MerchantNo) + "')"; }
            if (!String.IsNullOrEmpty(MerchantName)) { wherestr += " and MerchantId in (select MerchantId from MerchantForName where Name='" + SqlEscape(MerchantName) + "')"; }
            // Hyphens are removed before parsing, so a value like YYYY-MM becomes the six-digit
            // number YYYYMM. Text that still isn't numeric fails TryParse, and the month filter is
            // skipped without an error.
            if (!String.IsNullOrEmpty(TradeMonthSelect) && int.TryParse(TradeMonthSelect.Replace("-", ""), out int TradeMonthValue)) { wherestr += " and TradeMonth=" + TradeMonthValue; }
            if (!String.IsNullOrEmpty(SyncStatusSelect) && int.TryParse(SyncStatusSelect, out int SyncStatusValue)) { wherestr += " and SyncStatus=" + SyncStatusValue; }

            AdminContentOther adminDatas = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);

            // The call sorts by newest Id and returns one page of `limit` rows. Its "data" entry
            // is cast to a row list below.
            Dictionary<string, object> result = adminDatas.IndexData("MerchantRebateDetail", search, "Id desc", "0", page, limit, wherestr);
            List<Dictionary<string, object>> datalists = result["data"] as List<Dictionary<string, object>>;

            foreach (Dictionary<string, object> datalist in datalists)
            {
                // BrandId is overwritten in place with whatever GetKqProductBrandInfo returns, so
                // the client gets that value instead of the number. A BrandId that is not an
                // integer makes int.Parse throw.
                datalist["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(datalist["BrandId"].ToString()));
                //商户信息
                int MerchantId = int.Parse(datalist["MerchantId"].ToString());
                // Each row costs one MerchantInfo query. A missing merchant falls back to an empty
                // model, so MerchantName is left null instead of throwing.
                Models.MerchantInfo Modelmi = db.MerchantInfo.Where(m => m.Id == MerchantId).FirstOrDefault() ?? new Models.MerchantInfo();
                // MerchantNo and MerchantRealName are always sent as empty strings, so the grid
                // has these keys on every row.
                datalist["MerchantNo"] = "";
                datalist["MerchantName"] = Modelmi.Name;
                datalist["MerchantRealName"] = "";
            }


            //分页其他数据 (可选)
            Dictionary<string, object> other = new Dictionary<string, object>();
            // These defaults hold only if the query returns no row.
            string CreditTradeAmt = "0.00";
            string DebitTradeAmt = "0.00";
            string CreditPrizeAmt = "0.00";
            string DebitPrizeAmt = "0.00";
            // The sum query reuses wherestr alone, so any filtering IndexData applies from the
            // search map does not reach these totals. An aggregate without GROUP BY in MySQL
            // returns one row. When nothing matches, each SUM is NULL, and ToString gives an empty
            // string rather than "0.00".
            System.Data.DataTable dt = Library.OtherMySqlConn.dtable("select sum(CreditTradeAmt),sum(DebitTradeAmt),sum(CreditPrizeAmt),sum(DebitPrizeAmt) from MerchantRebateDetail where 1=1" + wherestr);
            if (dt.Rows.Count > 0)
            {
                CreditTradeAmt = dt.Rows[0][0].ToString();
                DebitTradeAmt = dt.Rows[0][1].ToString();
                CreditPrizeAmt = dt.Rows[0][2].ToString();
                DebitPrizeAmt = dt.Rows[0][3].ToString();
            }
            other.Add("CreditTradeAmt", CreditTradeAmt);
            other.Add("DebitTradeAmt", DebitTradeAmt);
            other.Add("CreditPrizeAmt", CreditPrizeAmt);
            other.Add("DebitPrizeAmt", DebitPrizeAmt);
            // The totals travel under "other" next to the paged data, so the page can show them
            // regardless of which page is displayed.
            result.Add("other", other);
            
            JsonResult results = Json(result);
            return results;
        }


        /// <summary>
        /// 添加页面
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            // This renders the empty add form; the POST overload below does the insert.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// 添加操作
        /// </summary>
        [HttpPost]
        public string Add(MySystem.Models.MerchantRebateDetail data)
        {


            //SEO信息
            Dictionary<string, object> datalist = new Dictionary<string, object>();
            // Only the three SEO fields are copied into the insert map. Other posted properties of
            // data do not reach AdminContentOther.Add.
            datalist.Add("SeoTitle", data.SeoTitle);
            datalist.Add("SeoKeyword", data.SeoKeyword);
            datalist.Add("SeoDescription", data.SeoDescription);
          
            //业务操作
            AdminContentOther Modeldatas = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // The new row's id comes back from Add and is held in id.
            int id = Modeldatas.Add("MerchantRebateDetail", datalist, 0);
            AddSysLog(data.Id.ToString(), "MerchantRebateDetail", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 修改页面
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            // The edit form receives the permission info and the record to edit.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //实体获取信息
            Models.MerchantRebateDetail data = db.MerchantRebateDetail.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.MerchantRebateDetail();
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// 修改操作
        /// </summary>
        [HttpPost]
        public string Edit(MySystem.Models.MerchantRebateDetail data)
        {


            //SEO信息
            Dictionary<string, object> datalist = new Dictionary<string, object>();
            // As with Add, the update map holds only the SEO fields, and data.Id selects the row.
            datalist.Add("SeoTitle", data.SeoTitle);
            datalist.Add("SeoKeyword", data.SeoKeyword);
            datalist.Add("SeoDescription", data.SeoDescription);
          
            //业务操作
            AdminContentOther Modeldatas = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            Modeldatas.Edit("MerchantRebateDetail", datalist, data.Id);
            
            AddSysLog(data.Id.ToString(), "MerchantRebateDetail", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 删除操作
        /// </summary>
        public string Delete(string Id)
        {
            // Ids arrive as a comma list, e.g. "3,7" marks two rows. The log entry is written once
            // with the whole string, before any parsing.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "MerchantRebateDetail", "del");
            foreach (string myId in ids)
            {
                // A blank or non-numeric piece such as the tail of "3," makes int.Parse throw.
                // Rows already edited earlier in the loop stay edited, and the log entry already
                // exists.
                int thisid = int.Parse(myId);
                //业务操作
                Dictionary<string, object> datalist = new Dictionary<string, object>();
                // Setting Status to -1 hides the row from IndexData and ExportExcel without
                // removing it.
                datalist.Add("Status", -1);

                AdminContentOther Modeldatas = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                Modeldatas.Edit("MerchantRebateDetail", datalist, thisid);

                
            }
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// 启用操作
        /// </summary>
        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "MerchantRebateDetail", "open");
            foreach (string myId in ids)
            {
                int thisid = int.Parse(myId);
                //业务操作
                Dictionary<string, object> datalist = new Dictionary<string, object>();
                // Status 1 is the enabled value, which the Status>-1 filter still lists. The loop
                // and parsing rules match Delete.
                datalist.Add("Status", 1);

                AdminContentOther Modeldatas = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                Modeldatas.Edit("MerchantRebateDetail", datalist, thisid);

                
            }
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// 关闭操作
        /// </summary>
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "MerchantRebateDetail", "close");
            foreach (string myId in ids)
            {
                int thisid = int.Parse(myId);
                //业务操作
                Dictionary<string, object> datalist = new Dictionary<string, object>();
                // Status 0 is the disabled value, which stays visible in the list because the
                // filter only excludes -1.
                datalist.Add("Status", 0);

                AdminContentOther Modeldatas = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                Modeldatas.Edit("MerchantRebateDetail", datalist, thisid);

                
            }
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// 排序操作
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            // The new sort value goes to AdminContentOther.Sort for the single row Id, and the
            // action is then logged.
            AdminContentOther Modeldatas = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            Modeldatas.Sort("MerchantRebateDetail", Sort, Id);
            AddSysLog(Id.ToString(), "MerchantRebateDetail", "sort");
            return "success";
        }


        /// <summary>
        /// 网页Excel导入数据接口
        /// </summary>
        public string Import(string ExcelData)
        {
            //对Excel数据编码解码
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            //JSON
            JsonData reader = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first element of the decoded JSON array is not
            // processed.
            for (int i = 1; i < reader.Count; i++)
            {
                JsonData row = reader[i];//第几行数据

                Models.MerchantRebateDetail data = new Models.MerchantRebateDetail();
				
                // Each pass inserts one record carrying only creation and update timestamps, and
                // saves it before the next pass.
                data.CreateDate = DateTime.Now;
	            data.UpdateDate = DateTime.Now;
		    	db.MerchantRebateDetail.Add(data);
                db.SaveChanges();
            }
            AddSysLog("0", "MerchantRebateDetail", "Import");
            return "success";
        }


        /// <summary>
        /// 导出Excel2007版本的方法
        /// </summary>
        public JsonResult ExportExcel(MySystem.Models.MerchantRebateDetail data, string MerchantNo, string MerchantName, string TradeMonthSelect, string SyncStatusSelect)
        {
            //搜索
            Dictionary<string, string> search = new Dictionary<string, string>();
            search.Add("BrandId", "1");
            search.Add("CreateDate", "3");
            search.Add("SnNo", "2");
            string wherestr = " and Status>-1";
            // These filters repeat IndexData's where-clause exactly, so an export holds the same
            // rows the list shows.
            if (!String.IsNullOrEmpty(MerchantNo)) { wherestr += " and MerchantId in (select MerchantId from MerchantForCode where Code='" + SqlEscape(MerchantNo) + "')"; }
            if (!String.IsNullOrEmpty(MerchantName)) { wherestr += " and MerchantId in (select MerchantId from MerchantForName where Name='" + SqlEscape(MerchantName) + "')"; }
            if (!String.IsNullOrEmpty(TradeMonthSelect) && int.TryParse(TradeMonthSelect.Replace("-", ""), out int TradeMonthValue)) { wherestr += " and TradeMonth=" + TradeMonthValue; }
            if (!String.IsNullOrEmpty(SyncStatusSelect) && int.TryParse(SyncStatusSelect, out int SyncStatusValue)) { wherestr += " and SyncStatus=" + SyncStatusValue; }

            AdminContentOther adminDatas = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);

            // Page 1 with a limit of 20000 asks for up to 20000 rows in one call. The named field
            // list limits the columns, and the total count is not requested.
            Dictionary<string, object> result = adminDatas.IndexData(
                "MerchantRebateDetail"      /*表名*/
                , search                     /*全文搜索条件*/
                , "Id desc"             /*默认规则*/
                , "0"                        /*应用权限*/
                , 1                          /*当前页*/
                , 20000                      /*页数*/
                , wherestr                       /*搜索条件*/
                , "BrandId,TradeMonth,TradeDate,MerNo,SnNo,MerRegTime,MerStandardDate,MerchantId,MmpUserNo,MmpUserName,CreditTradeAmt,DebitTradeAmt,CreditRewardAmount,DebitRewardAmount,SyncStatus,RewardDesc"               /*输出字段*/
                , false                      /*是否返回数据总量 为可选项*/
               );
            List<Dictionary<string, object>> datalists = result["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> datalist in datalists)
            {


                datalist["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(datalist["BrandId"].ToString()));
                //商户信息
                int MerchantId = int.Parse(datalist["MerchantId"].ToString());
                // The merchant name is looked up per row, with the same empty-model fallback as
                // the list.
                Models.MerchantInfo Modelmi = db.MerchantInfo.Where(m => m.Id == MerchantId).FirstOrDefault() ?? new Models.MerchantInfo();
                datalist["MerchantNo"] = "";
                datalist["MerchantName"] = Modelmi.Name;
                datalist["MerchantRealName"] = "";
                
                // SyncStatus 0 and 1 are turned into display text. Any other value stays as its
                // number.
                int SyncStatus = int.Parse(datalist["SyncStatus"].ToString());
                if (SyncStatus == 0) datalist["SyncStatus"] = "初始";
                if (SyncStatus == 1) datalist["SyncStatus"] = "已验证和同步";
                // MerchantId is needed only for the lookup above, so it is removed and never
                // reaches the spreadsheet.
                datalist.Remove("MerchantId");
            }
            //json返回
            Dictionary<string, object> datalistjson = new Dictionary<string, object>();
            datalistjson.Add("Status", "1");              //状态
            // Info is the suggested file name, stamped with the current time to the second.
            datalistjson.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            //列表
            datalistjson.Add("Obj", datalists);        //Excel数据
            //表头列
            Dictionary<string, object> ColObj = new Dictionary<string, object>();
			// These pairs map row keys to the header texts for the spreadsheet's columns.
			ColObj.Add("BrandId", "产品类型");
			ColObj.Add("TradeDate", "达标日期");
			ColObj.Add("MerNo", "快钱商户编号");
			ColObj.Add("SnNo", "快钱SN号");
			ColObj.Add("TradeMonth", "交易月");
			ColObj.Add("MerRegTime", "快钱注册时间");
			ColObj.Add("MerStandardDate", "商户激活时间");
			ColObj.Add("MerchantName", "商户名称");
			ColObj.Add("MerchantMobile", "商户手机号");
			ColObj.Add("MerchantRealName", "商户真实姓名");
			ColObj.Add("MmpUserNo", "KYS刷APP用户编号");
			ColObj.Add("MmpUserName", "KYS商户真实姓名");
			ColObj.Add("CreditTradeAmt", "贷记卡交易总金额（元）");
			ColObj.Add("DebitTradeAmt", "借记卡交易总金额（元）");
			ColObj.Add("CreditRewardAmount", "贷记卡交易奖励金额（元）");
			ColObj.Add("DebitRewardAmount", "借记卡交易奖励金额（元）");
			ColObj.Add("SyncStatus", "同步MMP");
			ColObj.Add("RewardDesc", "奖励描述");
		    ColObj.Add("CreateDate", "创建时间");
            datalistjson.Add("Fields", ColObj);
            AddSysLog("0", "MerchantRebateDetail", "ExportExcel");
            // The client receives Status, the file name, the rows and the header map in one JSON
            // object.
            JsonResult results = Json(datalistjson);
            return results;
        }

        private static string SqlEscape(string value)
        {
            // Backslashes are doubled first so the backslashes added next are not doubled again.
            // Then each single quote is doubled. For example, a\b'c becomes a\\b''c. A null value
            // throws.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}

/*
 * Serves the admin pages for UserSwapSummary records: a filtered, paged JSON listing, an
 * Excel-style export payload, form-based add and edit, bulk status changes, sorting and a JSON
 * import. Listing and export share one pipeline: request filters become a raw SQL condition
 * string, AdminContentOther.IndexData runs the query, and each returned row is enriched with brand
 * text and the maker code and real name of the user and the top user. Writes through
 * AdminContentOther take a column-to-value dictionary, and most actions record an AddSysLog entry.
 * The constructor assigns the static OtherMySqlConn connection string, so every instance shares
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MySystem.Models;
using Library;
using LitJson;
using System.Data;
using Microsoft.AspNetCore.Http.Features;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserSwapSummaryController:BaseController
    {
        public UserSwapSummaryController(IHttpContextAccessor accessor,ILogger<BaseController> logger, IOptions<Setting> setting):base(accessor,logger,setting)
        {
            // Runs on every request because a controller instance is created per request; the
            // value comes from the SqlConnStr app setting, and ToString throws if that key is
            // absent.
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        public IActionResult Index(UserSwapSummary data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Filters left empty add nothing to the query, so a request with only page and limit lists
        /// every row that is not soft-deleted, newest Id first.
        /// </summary>
        public JsonResult IndexData(UserSwapSummary data,string MakerCode,string RealName,string TopMakerCode,string TopRealName,string RiskStatusSelect,string TradeMonthSelect,int page=1,int limit=30)
        {
            Dictionary<string,string> wheres=new Dictionary<string, string>(){{"UpdateDate","3"},{"BrandId","0"},};
            // Status -1 is what Delete writes, so this clause hides deleted rows from the listing
            // while keeping them in the table.
            string where = " and Status>-1";
            
#region 自定义查询
            // Text filters go through lookup tables as subqueries; SqlSafe escapes quotes and
            // backslashes because the value is concatenated into SQL text.
            if(!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='"+SqlSafe(MakerCode)+"')";
            }
            if(!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='"+SqlSafe(RealName)+"')";
            }
            // The Top filters use the same lookup tables but compare against TopUserId instead of
            // UserId.
            if(!string.IsNullOrEmpty(TopMakerCode))
            {
                where += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='"+SqlSafe(TopMakerCode)+"')";
            }
            if(!string.IsNullOrEmpty(TopRealName))
            {
                where += " and TopUserId in (select UserId from UserForRealName where RealName='"+SqlSafe(TopRealName)+"')";
            }
            // A value that does not parse as an integer is ignored rather than rejected, so "abc"
            // silently returns unfiltered results.
            if(!string.IsNullOrEmpty(RiskStatusSelect) && int.TryParse(RiskStatusSelect, out int riskStatus))
            {
                where += " and RiskStatus="+riskStatus;
            }
            // Dashes are stripped before parsing, so a month picked in dashed form compares
            // against TradeMonth as one integer of its digits.
            if(!string.IsNullOrEmpty(TradeMonthSelect) && int.TryParse(TradeMonthSelect.Replace("-",""), out int tradeMonth))
            {
                where += " and TradeMonth="+tradeMonth;
            }
#endregion
            // The result dictionary must carry a "data" list; the cast on the next line yields
            // null otherwise and the loop would throw.
            Dictionary<string,object> result=new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserSwapSummary",wheres,"Id desc","0",page,limit,where,"*",true);
            List<Dictionary<string,object>> da=result["data"] as List<Dictionary<string,object>>;
            #region 非数据表的字段
            foreach(Dictionary<string,object> d in da)
            {

#region 关联品牌表BrandId
                // The list view gets a separate BrandName key, while the export overwrites BrandId
                // itself.
                d["BrandName"]=RelationClass.GetKqProductBrandInfo(int.Parse(d["BrandId"].ToString()));
                d["SwapExtProductTypes"]=RelationClass.GetKqProductBrandList(d["SwapExtProductTypes"].ToString());
#endregion

#region 关联用户表UserId
                int UserId=int.Parse(d["UserId"].ToString());
                // A missing user falls back to an empty Users, so MakerCode and RealName come out
                // null instead of throwing; this costs one query per row here and another for
                // TopUserId.
                Users users=db.Users.Where(m=>m.Id==UserId).FirstOrDefault()??new Users();
                d["MakerCode"] = users.MakerCode;
                d["RealName"] = users.RealName;
#endregion

#region 关联用户表
                int TopUserId=int.Parse(d["TopUserId"].ToString());
                Users users1=db.Users.Where(m=>m.Id==TopUserId).FirstOrDefault()??new Users();
                d["TopMakerCode"] = users1.MakerCode;
                d["TopRealName"] = users1.RealName;
#endregion
                // Only 0 and 1 get text labels; any other value stays as the original number in
                // the response.
                int RiskStatus=int.Parse(d["RiskStatus"].ToString());
                if(RiskStatus==0) d["RiskStatus"]="降档";
                if(RiskStatus==1) d["RiskStatus"]="不降档";
            }
            #endregion
            // These two summary counts are always sent as 0.
            Dictionary<string,object> other=new Dictionary<string,object>();
            other.Add("DirectActMerCount",0);
            other.Add("RiskCount",0);
            result.Add("other",other);
            JsonResult json=Json(result);
            return json;
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(UserSwapSummary data)
        {
            // Only the three SEO fields are written; other posted properties are not stored.
            Dictionary<string,object> set=new Dictionary<string, object>(){{"SeoTitle",data.SeoTitle},{"SeoKeyword",data.SeoKeyword},{"SeoDescription",data.SeoDescription},};
            int Id=new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserSwapSummary",set);
            AddSysLog(data.Id.ToString(), "UserSwapSummary", "add");
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right,int Id=0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            UserSwapSummary data=db.UserSwapSummary.Where(m=>m.Id==Id).FirstOrDefault()??new UserSwapSummary();
            ViewBag.data=data;
            return View();
        }
        [HttpPost]
        public string Edit(UserSwapSummary data)
        {
            Dictionary<string,object> set=new Dictionary<string, object>(){{"SeoTitle",data.SeoTitle},{"SeoKeyword",data.SeoKeyword},{"SeoDescription",data.SeoDescription},};
            // Edit targets the row whose Id was posted, with the same three SEO fields as Add.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapSummary",set,data.Id);
            AddSysLog(data.Id.ToString(), "UserSwapSummary", "update");
            db.SaveChanges();
            return "success";
        }
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9"; the log entry records the whole string
            // once, and a non-numeric item throws FormatException partway through the loop.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "UserSwapSummary", "del");
            foreach(string id in Ids)
            {
                int idDel=int.Parse(id);
                // Deletion is soft: Status becomes -1, which the Status>-1 condition in the
                // listing and export then excludes.
                Dictionary<string,object> set=new Dictionary<string, object>(){{"Status",-1},};
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapSummary",set,idDel);
            }
            db.SaveChanges();
            return "success";
        }
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "UserSwapSummary", "open");
            foreach(string id in Ids)
            {
                int idOpen=int.Parse(id);
                // Open sets Status 1 and Close sets 0; both values still pass the Status>-1
                // filter.
                Dictionary<string,object> set=new Dictionary<string, object>(){{"Status",1},};
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapSummary",set,idOpen);
            }
            db.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "UserSwapSummary", "close");
            foreach(string id in Ids)
            {
                int idClose=int.Parse(id);
                Dictionary<string,object> set=new Dictionary<string, object>(){{"Status",0},};
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserSwapSummary",set,idClose);
            }
            db.SaveChanges();
            return "success";
        }
        public string Sort(int Id,int Sort)
        {
            // Unlike the other write actions, this one does not call db.SaveChanges.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserSwapSummary",Sort,Id);
            AddSysLog(Id.ToString(), "UserSwapSummary", "sort");
            return "success";
        }
		public string Import(string ExcelData)
		{
            // The payload arrives URL-encoded and must decode to a JSON array for the indexed
            // access below.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData json = JsonMapper.ToObject(ExcelData);

            // Element 0 is skipped, so a three-element array adds two rows.
            for (int i = 1; i < json.Count; i++)
            {
                JsonData Row = json[i];
                //*** CreateDate用开始 ***
                UserSwapSummary CreateDateRow= new UserSwapSummary();
                // Each new row gets only the two timestamps and is saved on its own, so a failure
                // midway leaves the earlier rows committed.
                CreateDateRow.CreateDate = DateTime.Now;
                CreateDateRow.UpdateDate = DateTime.Now;
                db.UserSwapSummary.Add(CreateDateRow);
                //*** CreateDate用结束 ***
                db.SaveChanges();

            }
            AddSysLog("0", "UserSwapSummary", "Import");
            return "success";
        }
        /// <summary>
        /// Uses the same filter rules as IndexData but returns the rows with column headers for
        /// client-side spreadsheet generation.
        /// </summary>
        public JsonResult ExportExcel(UserSwapSummary data,string MakerCode,string RealName,string TopMakerCode,string TopRealName,string RiskStatusSelect,string TradeMonthSelect)
        {
            Dictionary<string,string> wheres=new Dictionary<string, string>(){{"UpdateDate","3"},{"BrandId","0"},};
            string where = " and Status>-1";
            
#region 自定义查询
            if(!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='"+SqlSafe(MakerCode)+"')";
            }
            if(!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='"+SqlSafe(RealName)+"')";
            }
            if(!string.IsNullOrEmpty(TopMakerCode))
            {
                where += " and TopUserId in (select UserId from UserForMakerCode where MakerCode='"+SqlSafe(TopMakerCode)+"')";
            }
            if(!string.IsNullOrEmpty(TopRealName))
            {
                where += " and TopUserId in (select UserId from UserForRealName where RealName='"+SqlSafe(TopRealName)+"')";
            }
            if(!string.IsNullOrEmpty(RiskStatusSelect) && int.TryParse(RiskStatusSelect, out int riskStatus))
            {
                where += " and RiskStatus="+riskStatus;
            }
            if(!string.IsNullOrEmpty(TradeMonthSelect) && int.TryParse(TradeMonthSelect.Replace("-",""), out int tradeMonth))
            {
                where += " and TradeMonth="+tradeMonth;
            }
#endregion
            // Asks for page 1 with a limit of 20000 and only the exported columns, so a larger
            // match set is cut off at 20000 rows.
            Dictionary<string,object> result=new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserSwapSummary",wheres,"Id desc","0",1,20000,where,"UserId,TopUserId,TradeMonth,BrandId,DirectActMerCount,DirAvgTradeAmt,RiskStatus,SwapExtProductTypes",false);
            List<Dictionary<string,object>> da=result["data"] as List<Dictionary<string,object>>;
            #region 非数据表的字段
            foreach(Dictionary<string,object> d in da)
            {

#region 关联品牌表BrandId
                // Here BrandId itself is replaced with the brand text, because the Fields map uses
                // BrandId as the product-name column.
                d["BrandId"]=RelationClass.GetKqProductBrandInfo(int.Parse(d["BrandId"].ToString()));
                d["SwapExtProductTypes"]=RelationClass.GetKqProductBrandList(d["SwapExtProductTypes"].ToString());
#endregion

#region 关联用户表UserId
                int UserId=int.Parse(d["UserId"].ToString());
                Users users=db.Users.Where(m=>m.Id==UserId).FirstOrDefault()??new Users();
                d["MakerCode"] = users.MakerCode;
                d["RealName"] = users.RealName;
#endregion

#region 关联用户表
                int TopUserId=int.Parse(d["TopUserId"].ToString());
                Users users1=db.Users.Where(m=>m.Id==TopUserId).FirstOrDefault()??new Users();
                d["TopMakerCode"] = users1.MakerCode;
                d["TopRealName"] = users1.RealName;
#endregion
                int RiskStatus=int.Parse(d["RiskStatus"].ToString());
                if(RiskStatus==0) d["RiskStatus"]="降档";
                if(RiskStatus==1) d["RiskStatus"]="不降档";
                // The ids are dropped only after both user lookups have used them, so they are
                // left out of the exported data.
                d.Remove("UserId");
                d.Remove("TopUserId");
            }
            #endregion
            Dictionary<string,object> o=new Dictionary<string,object>();
            o.Add("Status","1");
            // The file name embeds the current local time to the second, so two exports in the
            // same second get the same name.
            o.Add("Info","Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            o.Add("Obj",da);
            // Keys must match the row dictionary keys, including MakerCode and the other columns
            // added during enrichment; a key with no matching data gives an empty column.
            Dictionary<string,string> fields=new  Dictionary<string,string>();
            fields.Add("TradeMonth","交易月份");
            fields.Add("MakerCode","创客编号");
            fields.Add("RealName","创客姓名");
            fields.Add("TopMakerCode","顶级创客编号");
            fields.Add("TopRealName","顶级创客名称");
            fields.Add("BrandId","产品名称");
            fields.Add("DirectActMerCount","上月新增数");
            fields.Add("DirAvgTradeAmt","户均(元)");
            fields.Add("RiskStatus","是否风控降档");
            fields.Add("SwapExtProductTypes","可申请循环产品");
            o.Add("Fields",fields);
            AddSysLog("0", "UserSwapSummary", "ExportExcel");
            JsonResult json=Json(o);
            return json;
        }
        private static string SqlSafe(string value)
        {
            // Backslashes are doubled and single quotes doubled, so O'Neil becomes O''Neil and a\b
            // becomes a\\b inside the quoted SQL literal; a null value throws.
            return value.Replace("\\","\\\\").Replace("'","''");
        }
    }
}

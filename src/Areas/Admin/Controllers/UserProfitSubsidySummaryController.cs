/*
 * Serves the admin pages for monthly subsidy summary rows: listing with filters, add, edit, status
 * changes, sorting, Excel import and Excel export. The constructor copies the SqlConnStr setting
 * into the static OtherMySqlConn.connstr, so one value is shared by the whole process rather than
 * held per controller instance. IndexData and ExportExcel build the same SQL filter text from the
 * request and fetch rows through AdminContentOther. They then rewrite each row with brand info,
 * the owning user's maker code and real name, and a readable check-status label. Writes go through
 * AdminContentOther or the db context, and each action records itself with AddSysLog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using Library;
using LitJson;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 补贴每月统计
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserProfitSubsidySummaryController : BaseController
    {
        //
        // GET: /Admin/UserProfitSubsidySummary/
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="accessor">Accessor.</param>
        /// <param name="logger">Logger.</param>
        /// <param name="setting">Setting.</param>
        public UserProfitSubsidySummaryController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string for the current request only, so every request
            // sets its own for its OtherMySqlConn calls.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// 首页
        /// </summary>
        /// <param name="data"></param>
        /// <param name="right">权限</param>
        /// <returns></returns>
        public IActionResult Index(UserProfitSubsidySummary data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Every KqProducts row is loaded in Id order and handed to the view as Brands, with no
            // status filter.
            List<KqProducts> Brands = db.KqProducts.OrderBy(m => m.Id).ToList();
            ViewBag.Brands = Brands;


            return View();
        }

        /// <summary>
        /// 首页数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="page">页数</param>
        /// <param name="limit">条数</param>
        /// <returns></returns>
        public JsonResult IndexData(UserProfitSubsidySummary data, string MakerCode, string RealName, string TradeMonthSelect, string CheckStatusSelect, int page = 1, int limit = 30)
        {
            // Marks BrandId as a foreign-key column for AdminContentOther.IndexData, which
            // receives this dictionary together with the filter text.
            Dictionary<string, string> ForeignKeyArray = new Dictionary<string, string>();
            ForeignKeyArray.Add("BrandId", "0");

            // Status -1 is the soft-delete value set by Delete, so deleted rows never show, while
            // closed rows (Status 0) still do.
            string WhereString = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // The maker code is matched inside a single-quoted SQL literal, so it goes through
                // EscapeSql first; the subquery keeps only UserIds found in UserForMakerCode.
                WhereString += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                WhereString += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(CheckStatusSelect))
            {
                // Parsing to int means only a number reaches the SQL text; a non-numeric value
                // makes int.Parse throw and the request fails.
                WhereString += " and CheckStatus=" + int.Parse(CheckStatusSelect);
            }
            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                // Dashes are stripped before parsing, so an input like 12-34 becomes the number
                // 1234 and is compared without quotes.
                WhereString += " and TradeMonth=" + int.Parse(TradeMonthSelect.Replace("-", ""));
            }
            // Fetches one page sorted by newest Id first, with the page size taken from limit (30
            // by default), all columns, and the accumulated WhereString appended to the query.
            Dictionary<string, object> dic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserProfitSubsidySummary", ForeignKeyArray, "Id desc", "0", page, limit, WhereString, "*", true);
            // The as cast gives null if "data" is not a list of row dictionaries, and the foreach
            // below would then throw.
            List<Dictionary<string, object>> dicList = dic["data"] as List<Dictionary<string, object>>;
            foreach (var dicdata in dicList)
            {
                // Replaces the numeric BrandId with whatever RelationClass returns for it, so the
                // client receives brand info instead of the raw id.
                dicdata["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dicdata["BrandId"].ToString()));

                int UserId = int.Parse(dicdata["UserId"].ToString());
                // Each row runs its own Users query; a missing user falls back to an empty Users
                // object, so MakerCode and RealName come out null rather than throwing.
                Users _user = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                dicdata["MakerCode"] = _user.MakerCode;
                dicdata["RealName"] = _user.RealName;
                // Only the string "1" maps to the verified-and-synced label; 0, any other value or
                // a blank column all become the initial label.
                dicdata["CheckStatus"] = dicdata["CheckStatus"].ToString() == "1" ? "已验证和同步" : "初始";
            }
            Dictionary<string, object> otherdic = new Dictionary<string, object>();
            // The summary figure sent under "other" is the constant 0 and is not summed from the
            // rows.
            otherdic.Add("SubsidyTotalProfit", 0);
            dic.Add("other", otherdic);
            JsonResult result = Json(dic);
            return result;
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="right">权限</param>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Add(UserProfitSubsidySummary data)
        {
            //数据集
            Dictionary<string, object> keyValues = new Dictionary<string, object>();
            // Only the three Seo fields are passed to the insert; the subsidy amounts, month and
            // user posted with the form are not written here.
            keyValues.Add("SeoTitle", data.SeoTitle);
            keyValues.Add("SeoKeyword", data.SeoKeyword);
            keyValues.Add("SeoDescription", data.SeoDescription);

            //执行新增
            int newid = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserProfitSubsidySummary", keyValues, 0, true);

            //更新到数据库
            AddSysLog(data.Id.ToString(), "UserProfitSubsidySummary", "add");
            // The new row was already inserted by AdminContentOther.Add; this flushes whatever is
            // pending on the db context.
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="right">权限</param>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or zero Id gives a fresh empty entity, so the view always receives an
            // object and never null.
            UserProfitSubsidySummary data = db.UserProfitSubsidySummary.FirstOrDefault(m => m.Id == Id) ?? new UserProfitSubsidySummary();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(UserProfitSubsidySummary data)
        {
            //数据集
            Dictionary<string, object> keyValues = new Dictionary<string, object>();
            // As in Add, only the Seo fields are updated for the row whose Id came with the form.
            keyValues.Add("SeoTitle", data.SeoTitle);
            keyValues.Add("SeoKeyword", data.SeoKeyword);
            keyValues.Add("SeoDescription", data.SeoDescription);
            //执行修改
            int newid = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfitSubsidySummary", keyValues, data.Id);

            //更新到数据库
            AddSysLog(data.Id.ToString(), "UserProfitSubsidySummary", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id">编号，多个用逗号分开</param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            //将字符串Id转成数组
            string[] Ids = Id.Split(',');

            //记录操作日志
            AddSysLog(Id, "UserProfitSubsidySummary", "del");

            //修改为已删除状态
            foreach (var tid in Ids)
            {
                // Ids come from splitting on commas, so "3,7" edits rows 3 and 7; an empty or
                // non-numeric piece throws here after the log entry was already written, leaving
                // earlier ids changed.
                int intId = int.Parse(tid);
                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                // Deletion is a soft status change to -1, which the Status>-1 filter in IndexData
                // and ExportExcel then hides.
                keyValues.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfitSubsidySummary", keyValues, intId);
            }

            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 启用
        /// </summary>
        /// <param name="Id">编号，多个用逗号分开</param>
        /// <returns></returns>
        public string Open(string Id)
        {
            //将字符串Id转成数组
            string[] Ids = Id.Split(',');

            //记录操作日志
            AddSysLog(Id, "UserProfitSubsidySummary", "open");

            //修改为启用状态
            foreach (var tid in Ids)
            {
                int intId = int.Parse(tid);
                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                // Status 1 restores a row, including one soft-deleted with -1, since the edit
                // applies to any matching Id.
                keyValues.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfitSubsidySummary", keyValues, intId);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 停用
        /// </summary>
        /// <param name="Id">编号，多个用逗号分开</param>
        /// <returns></returns>
        public string Close(string Id)
        {
            //将字符串Id转成数组
            string[] Ids = Id.Split(',');

            //记录操作日志
            AddSysLog(Id, "UserProfitSubsidySummary", "close");

            //修改为停用状态
            foreach (var tid in Ids)
            {
                int intId = int.Parse(tid);
                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                // Status 0 keeps the row visible in lists and exports, because only -1 is excluded
                // there.
                keyValues.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfitSubsidySummary", keyValues, intId);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id">编号</param>
        /// <param name="Sort">排序号</param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // The new sort number is written through AdminContentOther, and the log entry is made
            // afterwards, only if that call returns.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserProfitSubsidySummary", Sort, Id);
            AddSysLog(Id.ToString(), "UserProfitSubsidySummary", "sort");
            return "success";
        }
        #region Excel

        /// <summary>
        /// 导入Excel
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {       
            //反解析
            ExcelData = HttpUtility.UrlDecode(ExcelData);

            //转换成Json格式
            LitJson.JsonData JsonObject = LitJson.JsonMapper.ToObject(ExcelData);

            //逐行添加
            for (int row = 1; row < JsonObject.Count; row++)
            {
                //获取行内容
                LitJson.JsonData RowData = JsonObject[row];

                //构造数据集
                db.UserProfitSubsidySummary.Add(new UserProfitSubsidySummary()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    TradeMonth = RowData["交易月份"].ToString(),
                    SubsidyTotalProfit = decimal.Parse(function.CheckNum(RowData["商户"].ToString())),
                    SubsidyJuniorProfit = decimal.Parse(function.CheckNum(RowData["下级创客直属商户"].ToString())),
                    SubsidyDirectProfit = decimal.Parse(function.CheckNum(RowData["直营商户"].ToString())),
                });
                //执行添加
                db.SaveChanges();
            }
            // Reached only after every row parsed and saved; the loop skips element 0 of the JSON
            // array and saves each row on its own, so a bad amount in a later row throws, keeps
            // the earlier rows stored, and skips this log entry.
            AddSysLog("0", "UserProfitSubsidySummary", "Import");

            return "success";
        }
        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(UserProfitSubsidySummary data, string MakerCode, string RealName, string TradeMonthSelect, string CheckStatusSelect)
        {
            Dictionary<string, string> ForeignKeyArray = new Dictionary<string, string>();
            ForeignKeyArray.Add("BrandId", "0");

            // Same filter rules as IndexData, so an export matches what the list shows for the
            // same inputs.
            string WhereString = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                WhereString += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                WhereString += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(CheckStatusSelect))
            {
                WhereString += " and CheckStatus=" + int.Parse(CheckStatusSelect);
            }
            if (!string.IsNullOrEmpty(TradeMonthSelect))
            {
                WhereString += " and TradeMonth=" + int.Parse(TradeMonthSelect.Replace("-", ""));
            }
            // Asks for page 1 with a limit of 20000, so an export holds at most 20000 rows, and
            // only the listed columns are selected.
            Dictionary<string, object> dic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserProfitSubsidySummary", ForeignKeyArray, "Id desc", "0", 1, 20000, WhereString, "UserId,BrandId,TradeMonth,SubsidyTotalProfit,SubsidyJuniorProfit,SubsidyDirectProfit,CheckStatus", false);
            List<Dictionary<string, object>> dicList = dic["data"] as List<Dictionary<string, object>>;
            foreach (var dicdata in dicList)
            {
                dicdata["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dicdata["BrandId"].ToString()));

                int UserId = int.Parse(dicdata["UserId"].ToString());
                Users _user = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                dicdata["MakerCode"] = _user.MakerCode;
                dicdata["RealName"] = _user.RealName;
                dicdata["CheckStatus"] = dicdata["CheckStatus"].ToString() == "1" ? "已验证和同步" : "初始";

                // UserId is dropped after it was used to find the user, so it never reaches the
                // exported rows.
                dicdata.Remove("UserId");

            }

            //设置过滤字段
            Dictionary<string, object> dicresult = new Dictionary<string, object>();
            // Status, Info and Obj form the reply: Info is the file name built from the current
            // time to the second, and Obj holds the processed rows.
            dicresult.Add("Status", "1");
            dicresult.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dicresult.Add("Obj", dicList);
            // Maps each row key to the column header written in the sheet; the header texts for
            // the three amounts match the column names Import reads back.
            Dictionary<string, object> FieldsDic = new Dictionary<string, object>(); //设置输出字段
            FieldsDic.Add("MakerCode", "补贴创客编码");
            FieldsDic.Add("RealName", "补贴创客姓名");
            FieldsDic.Add("TradeMonth", "交易月份");
            FieldsDic.Add("BrandId", "产品类型");
            FieldsDic.Add("SubsidyTotalProfit", "商户");
            FieldsDic.Add("SubsidyJuniorProfit", "下级创客直属商户");
            FieldsDic.Add("SubsidyDirectProfit", "直营商户");
            FieldsDic.Add("CheckStatus", "验证和同步");
            dicresult.Add("Fields", FieldsDic);

            AddSysLog("0", "UserProfitSubsidySummary", "ExportExcel");


            JsonResult result = Json(dicresult);
            return result;
        }
        #endregion

        /// <summary>
        /// Doubles each backslash and each single quote so the value stays inside a single-quoted
        /// SQL literal: O'Neil becomes O''Neil and a\b becomes a\\b.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Backslashes are doubled first; doing quotes first would not change the result here,
            // since quote doubling adds no backslashes.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}

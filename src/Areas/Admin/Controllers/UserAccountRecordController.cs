/*
 * Serves the admin pages and JSON endpoints for user account change records: a filtered list with
 * totals, an Excel export feed, and status, sort, add, edit and import actions. The list and
 * export actions build an extra SQL condition string from the request and pass it, with a
 * searchField map, to Library.AdminContentOther.IndexData. They then enrich each returned row with
 * the user's and the top-level user's MakerCode and RealName, plus readable product and
 * change-type names. IndexData also runs a raw aggregate through Library.OtherMySqlConn, whose
 * static connection string the constructor sets. Status, sort and edit actions write through
 * AdminContentOther and record the action with AddSysLog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http.Headers;
using Aliyun.OSS;
using LitJson;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 用户账户交易记录
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserAccountRecordController : BaseController
    {
        /// <summary>
        /// Library.OtherMySqlConn.connstr is static, so every controller instance rewrites the same
        /// shared value. The dtable aggregate call in IndexData relies on it being set before it
        /// runs.
        /// </summary>
        public UserAccountRecordController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            //连接数据库
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 转义SQL字符串中的特殊字符
        /// </summary>
        /// <param name="value">原始字符串</param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubles backslashes and single quotes, so O'Neil becomes O''Neil and a\b becomes
            // a\\b. A null value throws NullReferenceException. Callers check IsNullOrEmpty first,
            // or pass parts produced by Split, which are never null.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 用户账户子账户余额变更记录地图
        /// </summary>
        /// <param name="data">数据集合</param>
        /// <param name="right">权限</param>
        /// <param name="UserId">用户ID</param>
        /// <returns></returns>
        public IActionResult Index(MySystem.Models.UserAccountRecord data, string right, int UserId = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.UserId = UserId.ToString();

            // Only root users (ParentUserId 0) are offered for the top-user filter. This matches
            // the TopUserId clause in IndexData, which looks for the user's Id at the head of
            // ParentNav.
            List<MySystem.Models.Users> TopUsers = db.Users.Where(m => m.ParentUserId == 0).ToList();
            ViewBag.TopUsers = TopUsers;

            List<MySystem.Models.KqProducts> Brands = db.KqProducts.OrderBy(m => m.Id).ToList();
            ViewBag.Brands = Brands;

            return View();
        }

        /// <summary>
        /// 用户账户子账户余额变更记录列表数据
        /// </summary>
        /// <param name="data">数据集合</param>
        /// <param name="UserId">用户ID</param>
        /// <param name="page">当前第几页</param>
        /// <param name="limit">每页多少条</param>
        /// <returns></returns>
        public JsonResult IndexData(MySystem.Models.UserAccountRecord data, string MakerCode, string RealName, int TopUserId, string CreateDateData, int UserId = 0, int page = 1, int limit = 30)
        {
            // Keys name the columns passed to IndexData alongside the Where string. The numeric
            // codes are read by AdminContentOther and are not interpreted here.
            Dictionary<string, string> searchField = new Dictionary<string, string>();
            searchField.Add("ChangeType", "1");/*交易类型(0冻结,1解冻,2消费,3取消冻结,4冻结重置(恢复初始余额),5变更余额　(1-5金额为冻结金额冻结余额),6交易(监督系统传入,金额为余额),7商户交易预处理(金额为冻结金额),71商户交易预处理冻结(金额为冻结金额),72商户交易预处理解冻(金额为冻结金额),73商户交易预处理消费(金额为冻结金额),74商户交易预处理取消冻结(金额为冻结金额),8商户交易确认(金额为余额),9团队代理补款(金额为余额),10团队伙伴投资返还，11团队推荐，12团队分享，13一级代理投资返还，14一级代理推荐，15一级代理分享，16二级代理投资返还，17二级代理推荐，18二级代理分享，19三级代理投资返还，20三级代理无推荐，21三级代理分享，22三级代理分享团队返现，23合伙人提现，24商家支付的金额消费，25商家服务费支付,26移动APP充值，27移动APP购买消费，28客服回收本金，29系统扣除冻结金额，30 网址站返点，31取消交易，6-30余额流水，11-98余额盈利通道确认) :>>IN(1,2,5,6,11,12,13,14,15,16,17,18,19,20,21,22,30,8,9,24,26,27,28,29,10,98)*/
            searchField.Add("ProductType", "1");/*商品类型(1激活码,2商户服务,3游戏盒)　:>>IN(2,5,6,9,11)*/
            searchField.Add("TransRecordNo", "3");

            // Status>-1 hides rows soft-deleted by Delete, which sets Status to -1. Every later
            // clause starts with " and", so the string can follow a base condition such as the
            // "where 1=1" in the aggregate query below.
            string Where = " and Status>-1";
            // MakerCode and RealName are matched exactly through their lookup tables, not through
            // Users. The text is passed through EscapeSql before it is quoted.
            if (!string.IsNullOrEmpty(MakerCode)) { Where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')"; }
            if (!string.IsNullOrEmpty(RealName)) { Where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')"; }
            // With TopUserId 5, this adds ParentNav like ',5,%', which selects users whose
            // ParentNav starts with ",5,". A zero or missing TopUserId binds as 0 and skips the
            // filter.
            if (TopUserId > 0) { Where += " and UserId in (select Id from Users where ParentNav like '," + TopUserId.ToString() + ",%')"; }
            if (UserId > 0) { Where += " and UserId=" + UserId.ToString(); }

            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // The range must contain " - ": a value like "start - end" splits into two parts.
                // Without the separator, CreateDate[1] throws IndexOutOfRangeException. The start
                // gets 00:00:00 and the end 23:59:59, so both end days are fully included.
                string[] CreateDate = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                var CreateDate1 = EscapeSql(CreateDate[0]);
                var CreateDate2 = EscapeSql(CreateDate[1]);
                Where += " and CreateDate>='" + CreateDate1 + " 00:00:00' and CreateDate<='" + CreateDate2 + " 23:59:59'";
            }
            // Only positive ChangeType and ProductType values add a clause, so a value of 0 means
            // no filter on that column.
            if (data.ChangeType > 0) { Where = Where + " and ChangeType=" + data.ChangeType.ToString(); }
            if (data.ProductType > 0) { Where = Where + " and ProductType=" + data.ProductType.ToString(); }
            if (!string.IsNullOrEmpty(data.TransRecordNo)) { Where = Where + " and TransRecordNo='" + EscapeSql(data.TransRecordNo) + "'"; }
            // Rows are sorted by Id descending and paged by page and limit. The result's "data"
            // entry holds the page rows, which the loop below modifies in place before
            // serialization.
            var jsonData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserAccountRecord", searchField, "Id desc", "0", page, limit, Where);

            //取出明细
            List<Dictionary<string, Object>> dataList = jsonData["data"] as List<Dictionary<string, Object>>;
            // Each row does one Users lookup, plus a second one when ParentNav is set. A UserId
            // with no matching user yields an empty Users object, so MakerCode and RealName become
            // null instead of failing.
            foreach (Dictionary<string, Object> dataItem in dataList)
            {
                int UId = int.Parse(dataItem["UserId"].ToString());
                MySystem.Models.Users usersinfo = db.Users.Where(m => m.Id == UId).FirstOrDefault() ?? new MySystem.Models.Users();
                dataItem["MakerCode"] = usersinfo.MakerCode;
                dataItem["RealName"] = usersinfo.RealName;
                if (!string.IsNullOrEmpty(usersinfo.ParentNav))
                {
                    // The first Id in ParentNav is taken as the top user. Example: ",,5,,12,,"
                    // trims to "5,,12", collapses to "5,12" and gives TopId 5. A non-numeric first
                    // segment throws FormatException. When ParentNav is empty, the TopMakerCode
                    // and TopRealName keys are not added at all.
                    int TopId = int.Parse(usersinfo.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                    MySystem.Models.Users topusersinfo = db.Users.Where(m => m.Id == TopId).FirstOrDefault() ?? new MySystem.Models.Users();
                    dataItem["TopMakerCode"] = topusersinfo.MakerCode;
                    dataItem["TopRealName"] = topusersinfo.RealName;
                }
                // The codes are read back as strings and parsed with int.Parse, so a null or empty
                // column value throws here. The resolved names are added as extra keys beside the
                // numeric codes.
                int ProductType = int.Parse(dataItem["ProductType"].ToString());
                dataItem["ProductTypeName"] = RelationClass.GetKqProductBrandInfo(ProductType);
                int ChangeType = int.Parse(dataItem["ChangeType"].ToString());
                dataItem["ChangeTypeName"] = RelationClassForConst.GetChangeTypeInfo(ChangeType);
            }

            //统计信息
            Dictionary<string, Object> other = new Dictionary<string, Object>();
            string ChangeTypeAmount0 = "0.00";
            string ChangeTypeAmount1 = "0.00";
            string ChangeTypeAmount2 = "0.00";
            string ChangeTypeAmount3 = "0.00";
            string ChangeTypeAmount4 = "0.00";
            string ChangeTypeAmount5 = "0.00";
            string ChangeTypeAmount6 = "0.00";
            string ChangeTypeAmount61 = "0.00";
            string ChangeTypeAmount62 = "0.00";
            string ChangeTypeAmount63 = "0.00";
            string ChangeTypeAmount64 = "0.00";
            string ChangeTypeAmount50 = "0.00";
            string ChangeTypeAmount111 = "0.00";
            string ChangeTypeAmount112 = "0.00";
            string ChangeTypeAmount60 = "0.00";
            string ChangeTypeAmount31 = "0.00";
            // One aggregate pass over every row matching Where, not just the current page, yields
            // sixteen sums. The select order is 0,1,2,6,61,62,63,64,50,111,112,60,31,3,4,5, which
            // is why types 3, 4 and 5 are read from indexes 13, 14 and 15 below. Adding a sum
            // means updating both the select list and these indexes.
            DataTable dt = Library.OtherMySqlConn.dtable("select sum(if(ChangeType=0, ChangeAmount, 0)),sum(if(ChangeType=1, ChangeAmount, 0)),sum(if(ChangeType=2, ChangeAmount, 0)),sum(if(ChangeType=6, ChangeAmount, 0)),sum(if(ChangeType=61, ChangeAmount, 0)),sum(if(ChangeType=62, ChangeAmount, 0)),sum(if(ChangeType=63, ChangeAmount, 0)),sum(if(ChangeType=64, ChangeAmount, 0)),sum(if(ChangeType=50, ChangeAmount, 0)),sum(if(ChangeType=111, ChangeAmount, 0)),sum(if(ChangeType=112, ChangeAmount, 0)),sum(if(ChangeType=60, ChangeAmount, 0)),sum(if(ChangeType=31, ChangeAmount, 0)),sum(if(ChangeType=3, ChangeAmount, 0)),sum(if(ChangeType=4, ChangeAmount, 0)),sum(if(ChangeType=5, ChangeAmount, 0)) from UserAccountRecord where 1=1" + Where);
            DataTable dt2 = Library.OtherMySqlConn.dtable("select SUM(FluxProfitAmt) from FluxProfitDetail where 1=1");
            // A SUM without GROUP BY returns one row, so this branch runs. When nothing matches,
            // MySQL returns NULL, and DBNull.ToString gives an empty string in place of the 0.00
            // default.
            if (dt.Rows.Count > 0)
            {
                ChangeTypeAmount0 = dt.Rows[0][0].ToString();
                ChangeTypeAmount1 = dt.Rows[0][1].ToString();
                ChangeTypeAmount2 = dt.Rows[0][2].ToString();
                ChangeTypeAmount3 = dt.Rows[0][13].ToString();
                ChangeTypeAmount4 = dt.Rows[0][14].ToString();
                ChangeTypeAmount5 = dt.Rows[0][15].ToString();
                ChangeTypeAmount6 = dt.Rows[0][3].ToString();
                ChangeTypeAmount61 = dt.Rows[0][4].ToString();
                ChangeTypeAmount62 = dt.Rows[0][5].ToString();
                ChangeTypeAmount63 = dt.Rows[0][6].ToString();
                ChangeTypeAmount64 = dt.Rows[0][7].ToString();
                ChangeTypeAmount50 = dt.Rows[0][8].ToString();
                ChangeTypeAmount111 = dt.Rows[0][9].ToString();
                ChangeTypeAmount112 = dt.Rows[0][10].ToString();
                ChangeTypeAmount60 = dt.Rows[0][11].ToString();
                ChangeTypeAmount31 = dt.Rows[0][12].ToString();
            }

            // The totals travel under "other" in the same JSON as the page rows. Each key is
            // ChangeTypeAmount followed by the change type number.
            other.Add("ChangeTypeAmount0", ChangeTypeAmount0);
            other.Add("ChangeTypeAmount1", ChangeTypeAmount1);
            other.Add("ChangeTypeAmount2", ChangeTypeAmount2);
            other.Add("ChangeTypeAmount3", ChangeTypeAmount3);
            other.Add("ChangeTypeAmount4", ChangeTypeAmount4);
            other.Add("ChangeTypeAmount5", ChangeTypeAmount5);
            other.Add("ChangeTypeAmount6", ChangeTypeAmount6);
            other.Add("ChangeTypeAmount61", ChangeTypeAmount61);
            other.Add("ChangeTypeAmount62", ChangeTypeAmount62);
            other.Add("ChangeTypeAmount63", ChangeTypeAmount63);
            other.Add("ChangeTypeAmount64", ChangeTypeAmount64);
            other.Add("ChangeTypeAmount50", ChangeTypeAmount50);
            other.Add("ChangeTypeAmount111", ChangeTypeAmount111);
            other.Add("ChangeTypeAmount112", ChangeTypeAmount112);
            other.Add("ChangeTypeAmount60", ChangeTypeAmount60);
            other.Add("ChangeTypeAmount31", ChangeTypeAmount31);
            jsonData.Add("other", other);
            
            return Json(jsonData);
        }

        /// <summary>
        /// 用户账户子账户余额变更记录添加操作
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
        /// 用户账户子账户余额变更记录添加提交操作
        /// </summary>
        /// <param name="data">用户账户子账户余额变更记录实体类</param>
        /// <returns></returns> 
        [HttpPost]
        public string Add(MySystem.Models.UserAccountRecord data)
        {
            Dictionary<string, Object> insertData = new Dictionary<string, Object>();
            // Only the three Seo fields are sent to AdminContentOther.Add; every other posted
            // field is ignored.
            insertData.Add("SeoTitle", data.SeoTitle);
            insertData.Add("SeoKeyword", data.SeoKeyword);
            insertData.Add("SeoDescription", data.SeoDescription);
            int addnum = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserAccountRecord", insertData);
            AddSysLog(data.Id.ToString(), "UserAccountRecord", "add");
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 用户账户子账户余额变更记录编辑操作
        /// </summary>
        /// <param name="right">权限</param>
        /// <param name="Id">当前数据Id</param>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id gives a new empty record, so the view renders a blank form rather than
            // failing.
            MySystem.Models.UserAccountRecord data = db.UserAccountRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new MySystem.Models.UserAccountRecord();
            ViewBag.data = data;

            return View();
        }

        /// <summary>
        /// 用户账户子账户余额变更记录编辑操作提交
        /// </summary>
        /// <param name="data">用户账户子账户余额变更记录实体类</param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(MySystem.Models.UserAccountRecord data)
        {
            Dictionary<string, Object> updataData = new Dictionary<string, Object>();
            // Only the three Seo fields are updated, on the row selected by the posted data.Id.
            updataData.Add("SeoTitle", data.SeoTitle);
            updataData.Add("SeoKeyword", data.SeoKeyword);
            updataData.Add("SeoDescription", data.SeoDescription);
            int updatenum = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAccountRecord", updataData, data.Id);
            AddSysLog(data.Id.ToString(), "UserAccountRecord", "update");
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 用户账户子账户余额变更记录删除操作
        /// </summary>
        /// <param name="Id">当前数据Id</param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9". The log entry is written once for the
            // whole list before any update. Each part goes through int.Parse, so an empty or
            // non-numeric part throws FormatException after the earlier Ids have already been
            // updated. Deletion is soft: Status becomes -1, which the Status>-1 clause in
            // IndexData and ExportExcel excludes.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "UserAccountRecord", "del");
            foreach (string ids in Ids)
            {
                int id = int.Parse(ids);
                Dictionary<string, Object> updataData = new Dictionary<string, Object>();
                updataData.Add("Status", -1);
                int updatenum = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAccountRecord", updataData, id);
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 用户账户子账户余额变更记录开启操作
        /// </summary>
        /// <param name="Id">当前数据Id</param>
        /// <returns></returns>
        public string Open(string Id)
        {
            // Takes the same comma-separated Id list as Delete, with the same parsing rules, and
            // sets Status to 1 for each Id.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "UserAccountRecord", "open");
            foreach (string ids in Ids)
            {
                int id = int.Parse(ids);
                Dictionary<string, Object> updataData = new Dictionary<string, Object>();
                updataData.Add("Status", 1);
                int updatenum = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAccountRecord", updataData, id);
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 用户账户子账户余额变更记录关闭操作
        /// </summary>
        /// <param name="Id">当前数据Id</param>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Sets Status to 0. These rows still pass the Status>-1 filter, so they remain in the
            // list and the export.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "UserAccountRecord", "close");
            foreach (string ids in Ids)
            {
                int id = int.Parse(ids);
                Dictionary<string, Object> updataData = new Dictionary<string, Object>();
                updataData.Add("Status", 0);
                int updatenum = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAccountRecord", updataData, id);
            }
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 用户账户子账户余额变更记录排序操作
        /// </summary>
        /// <param name="Id">当前数据Id</param>
        /// <param name="Sort">排序字段值</param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Logging happens after the write here, unlike the status actions, which log before
            // their updates.
            int updatenum = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserAccountRecord", Sort, Id);
            AddSysLog(Id.ToString(), "UserAccountRecord", "sort");
            return "success";
        }

        /// <summary>
        /// 用户账户子账户余额变更记录导入操作
        /// </summary>
        /// <param name="ExcelData">Excel的json数据</param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded and is decoded before JSON parsing. The loop starts at
            // index 1, so element 0 is never read. Each record is saved by its own SaveChanges
            // call, so a failure partway leaves the earlier records stored.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jsonObj = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < jsonObj.Count; i++)
            {
                JsonData jsonRow = jsonObj[i];

                MySystem.Models.UserAccountRecord data = new MySystem.Models.UserAccountRecord()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                };
                db.UserAccountRecord.Add(data);
                db.SaveChanges();
            }

            AddSysLog("0", "UserAccountRecord", "Import");
            return "success";
        }

        /// <summary>
        /// 用户账户子账户余额变更记录导出Excel操作
        /// </summary>
        /// <param name="data">UserAccountRecord实体</param>
        /// <returns></returns>
        public JsonResult ExportExcel(MySystem.Models.UserAccountRecord data, string MakerCode, string RealName, int TopUserId, int UserId)
        {
            // Builds the same user filters as IndexData. This Where string adds no date range and
            // no ChangeType, ProductType or TransRecordNo clauses, and searchField here also lists
            // CreateDate.
            Dictionary<string, string> searchField = new Dictionary<string, string>();
            searchField.Add("ChangeType", "1");/*交易类型(0冻结,1解冻,2消费,3取消冻结,4冻结重置(恢复初始余额),5变更余额　(1-5金额为冻结金额冻结余额),6交易(监督系统传入,金额为余额),7商户交易预处理(金额为冻结金额),71商户交易预处理冻结(金额为冻结金额),72商户交易预处理解冻(金额为冻结金额),73商户交易预处理消费(金额为冻结金额),74商户交易预处理取消冻结(金额为冻结金额),8商户交易确认(金额为余额),9团队代理补款(金额为余额),10团队伙伴投资返还，11团队推荐，12团队分享，13一级代理投资返还，14一级代理推荐，15一级代理分享，16二级代理投资返还，17二级代理推荐，18二级代理分享，19三级代理投资返还，20三级代理无推荐，21三级代理分享，22三级代理分享团队返现，23合伙人提现，24商家支付的金额消费，25商家服务费支付,26移动APP充值，27移动APP购买消费，28客服回收本金，29系统扣除冻结金额，30 网址站返点，31取消交易，6-30余额流水，11-98余额盈利通道确认) :>>IN(1,2,5,6,11,12,13,14,15,16,17,18,19,20,21,22,30,8,9,24,26,27,28,29,10,98)*/
            searchField.Add("ProductType", "1");/*商品类型(1激活码,2商户服务,3游戏盒)　:>>IN(2,5,6,9,11)*/
            searchField.Add("TransRecordNo", "3");
            searchField.Add("CreateDate", "3");

            string Where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode)) { Where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')"; }
            if (!string.IsNullOrEmpty(RealName)) { Where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')"; }
            if (TopUserId > 0) { Where += " and UserId in (select Id from Users where ParentNav like '," + TopUserId.ToString() + ",%')"; }
            if (UserId > 0) { Where += " and UserId=" + UserId.ToString(); }

            // Fetches page 1 with limit 20000, so at most 20000 rows are exported, limited to the
            // listed columns. The final false argument is passed through to IndexData.
            var jsonData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserAccountRecord", searchField, "Id desc", "0", 1, 20000, Where, "UserId,ProductType,TransRecordNo,ChangeType,ChangeAmount,Remark,BeforeTotalAmount,AfterTotalAmount,BeforeFreezeAmount,AfterFreezeAmount,BeforeBalanceAmount,AfterBalanceAmount,CreateDate", false);
            List<Dictionary<string, Object>> dataList = jsonData["data"] as List<Dictionary<string, Object>>;
            foreach (Dictionary<string, Object> dataItem in dataList)
            {
                int UId = int.Parse(dataItem["UserId"].ToString());
                MySystem.Models.Users usersinfo = db.Users.Where(m => m.Id == UId).FirstOrDefault() ?? new MySystem.Models.Users();
                dataItem["MakerCode"] = usersinfo.MakerCode;
                dataItem["RealName"] = usersinfo.RealName;
                if (!string.IsNullOrEmpty(usersinfo.ParentNav))
                {
                    int TopId = int.Parse(usersinfo.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                    MySystem.Models.Users topusersinfo = db.Users.Where(m => m.Id == TopId).FirstOrDefault() ?? new MySystem.Models.Users();
                    dataItem["TopMakerCode"] = topusersinfo.MakerCode;
                    dataItem["TopRealName"] = topusersinfo.RealName;
                }
                int ProductType = int.Parse(dataItem["ProductType"].ToString());
                dataItem["ProductTypeName"] = RelationClass.GetKqProductBrandInfo(ProductType);
                int ChangeType = int.Parse(dataItem["ChangeType"].ToString());
                dataItem["ChangeTypeName"] = RelationClassForConst.GetChangeTypeInfo(ChangeType);

                // UserId and the raw codes are removed once their names are resolved, so the row
                // keeps the keys that fieldd labels.
                dataItem.Remove("UserId");
                dataItem.Remove("ChangeType");
                dataItem.Remove("ProductType");
            }

            Dictionary<string, Object> jsona = new Dictionary<string, Object>();
            jsona.Add("Status", "1");
            // The T in the format string is not a format specifier and is copied literally into
            // the file name, between the date and the time.
            jsona.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            jsona.Add("Obj", dataList);

            // fieldd maps each row key to the column header text the client receives. The keys are
            // listed in the order they are added here.
            Dictionary<string, Object> fieldd = new Dictionary<string, Object>();
            fieldd.Add("MakerCode", "创客编号");
            fieldd.Add("RealName", "创客姓名");
            fieldd.Add("TopMakerCode", "顶级创客编号");
            fieldd.Add("TopRealName", "顶级创客名称");
            fieldd.Add("ProductTypeName", "产品类型");
            fieldd.Add("TransRecordNo", "交易流水编号");
            fieldd.Add("ChangeTypeName", "交易类型");
            fieldd.Add("ChangeAmount", "交易金额");
            fieldd.Add("Remark", "备注");
            fieldd.Add("BeforeTotalAmount", "交易前总金额");
            fieldd.Add("AfterTotalAmount", "交易后总金额");
            fieldd.Add("BeforeFreezeAmount", "交易前冻结金额");
            fieldd.Add("AfterFreezeAmount", "交易后冻结金额");
            fieldd.Add("BeforeBalanceAmount", "交易前余额");
            fieldd.Add("AfterBalanceAmount", "交易后余额");
            fieldd.Add("CreateDate", "交易时间");

            jsona.Add("Fields", fieldd);
            AddSysLog("0", "UserAccountRecord", "ExportExcel");
            return Json(jsona);
        }
    }
}

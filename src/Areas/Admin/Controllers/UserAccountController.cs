/*
 * Serves the admin pages and JSON endpoints for user account records: a filtered, paged list with
 * summed balances, plus add, edit, freeze, unfreeze, soft delete, sort, import and export. Entity
 * lookups go through the db context. Paged rows come from AdminContentOther.IndexData. Writes are
 * built as column-to-value dictionaries and passed to AdminContentOther.Add or Edit, followed by
 * AddSysLog and db.SaveChanges. The totals query in IndexData runs through the static
 * OtherMySqlConn, whose connection string the constructor sets, so a controller instance must
 * exist before that query runs. GET actions only fill ViewBag for their views, while the POST and
 * id-list actions reply with the plain string "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using MySystem.Models;
using LitJson;
using Library;

//----------这里是手动生成的代码---------
namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 用户详细账户管理类
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserAccountController : BaseController
    {
        public UserAccountController(IHttpContextAccessor accessor, 
            Microsoft.Extensions.Logging.ILogger<BaseController> logger,
            Microsoft.Extensions.Options.IOptions<Setting> setting) : base(accessor, logger, setting)
        { 
            // The connection string is written to a static member on every construction, so all
            // requests share whatever value was set last.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Besides the rights and the incoming right code and UserId, the view gets every user
        /// whose ParentUserId is 0, meaning users with no parent.
        /// </summary>
        public IActionResult Index(UserAccount data, string right, int UserId = 0)//视图-查询数据
        {
            ViewBag.RightInfo = RightInfo;

            ViewBag.right = right;
            ViewBag.UserId = UserId.ToString();

            var data1 = db.Users.Where(m => m.ParentUserId == 0).ToList();
            ViewBag.TopUsers = data1;

            return View();
        }

        /// <summary>
        /// Builds a SQL condition string w that always starts with " and Status&gt;-1", so rows
        /// soft-deleted by Delete (Status -1) never appear. Each supplied filter appends one more
        /// condition. Text values pass through SqlEscape, and numeric values are written as
        /// formatted integers.
        /// </summary>
        public Microsoft.AspNetCore.Mvc.JsonResult IndexData(UserAccount data,
            string CreateDate, string MakerCode, string RealName,int TopUserId,
            string AccountStatusSelect,string CreateDateData, int? sTotalAmount, int? eTotalAmount,
            int UserId=0, int page = 1, int limit = 30)//数据调用-查询数据
        {
            // Pairs query field names with codes that IndexData interprets; the codes are passed
            // on as they stand.
            var dic = new Dictionary<string, string>();
            dic.Add("CreateDate", "3");
            dic.Add("sTotalAmount", "31");
            dic.Add("eTotalAmount", "32");
            string w = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                w += " and Id in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                w += " and Id in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(AccountStatusSelect) && int.TryParse(AccountStatusSelect, out int accountStatus))
            {
                w += " and AccountStatus=" + accountStatus.ToString();
            }
            if (TopUserId > 0)
            {
                // Matches users whose ParentNav begins with the chosen top user's id between
                // commas, the same leading position that the loop below reads as the top ancestor.
                w += " and Id in (select Id from Users where ParentNav like '," + TopUserId.ToString() + ",%')"; 
            }
            if (UserId>0)
            {
                w += " and Id=" + UserId.ToString();
            }
            // Fetches one page, sorted by Id descending, under the conditions built so far; the
            // rows come back as a list of dictionaries under "data".
            var retData = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserAccount", dic, "Id desc", "0", page, limit, w);
            //以下代码会带来性能损失
            var jarr = retData["data"] as List<Dictionary<string, object>>;
            // Each row costs one or two extra queries: one for its user and one for the top
            // ancestor. If the user is missing, an empty Users object is used, leaving the added
            // fields null.
            foreach (var item in jarr)
            {
                int Id = int.Parse(item["Id"].ToString());
                Users u = db.Users.Where(m => m.Id == Id).FirstOrDefault()??new Users();
                item["MakerCode"] = u.MakerCode;
                item["RealName"] = u.RealName;
                if (!string.IsNullOrEmpty(u.ParentNav))
                {
                    // The first id in ParentNav is taken as the top user. For example, ",5,,12,"
                    // trims to "5,,12", collapses to "5,12" and splits to give 5.
                    int TopId = int.Parse(u.ParentNav.Trim(',').Replace(",,",",").Split(',')[0]);
                    Users p = db.Users.Where(m => m.Id == TopId).FirstOrDefault() ?? new Users();
                    item["TopMakerCode"] = p.MakerCode;
                    item["TopRealName"] = p.RealName;
                }
                // An AccountStatus of "0" shows as active (有效); any other value shows as frozen
                // (冻结).
                item["AccountStatusName"] = item["AccountStatus"].ToString() == "0" ? "有效" : "冻结";
            }
            var other = new Dictionary<string, object>();
            //统计查询
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // CreateDateData must hold two dates joined by " - ". Without that separator,
                // arr1[1] throws. Each end is widened to a full day, from 00:00:00 to 23:59:59.
                var arr1 = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string bt = arr1[0];
                string et = arr1[1];
                w += " and CreateDate>='" + SqlEscape(bt) + " 00:00:00' and CreateDate<='" + SqlEscape(et) + " 23:59:59'";
            }
            // The date and balance conditions are appended after the page was fetched. They
            // therefore narrow only the summed totals below, not the rows already held in retData.
            if (sTotalAmount != null)
            {
                w += " and BalanceAmount>=" + sTotalAmount.Value.ToString();
            }
            if (eTotalAmount != null)
            {
                w += " and BalanceAmount<=" + eTotalAmount.Value.ToString();
            }
            // These defaults stay in place only if the sum query returns no row at all.
            string TotalAmount = "0.00", FreezeAmount = "0.00", BalanceAmount = "0.00";
            var dtable = OtherMySqlConn.dtable("select sum(TotalAmount),sum(FreezeAmount),sum(BalanceAmount) " +
                "from UserAccount where 1=1" + w);
            if (dtable.Rows.Count > 0)
            {
                TotalAmount = dtable.Rows[0][0].ToString();
                FreezeAmount = dtable.Rows[0][1].ToString();
                BalanceAmount = dtable.Rows[0][2].ToString();
            }
            other.Add("TotalAmount", TotalAmount);
            other.Add("FreezeAmount", FreezeAmount);
            other.Add("BalanceAmount", BalanceAmount);
            // The totals go under "other", next to the paged data, in the same JSON reply.
            retData.Add("other", other);
            return Json(retData);
        }

        public IActionResult Add(string right)//视图-添加数据
        {
            ViewBag.RightInfo = RightInfo;

            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// Copies eleven posted fields into a column dictionary and inserts them as a new
        /// UserAccount row. The log entry and SaveChanges follow the insert.
        /// </summary>
        [HttpPost]
        public string Add(UserAccount data)//数据调用-添加数据
        {
            var dic = new Dictionary<string, object>();
            dic.Add("UserId", data.UserId);
            dic.Add("UserType", data.UserType);
            dic.Add("UserProperty", data.UserProperty);
            dic.Add("TotalAmount", data.TotalAmount);
            dic.Add("FreezeAmount", data.FreezeAmount);
            dic.Add("BalanceAmount", data.BalanceAmount);
            dic.Add("AccountStatus", data.AccountStatus);
            dic.Add("LockStatus", data.LockStatus);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            var Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserAccount", dic);
            AddSysLog(data.Id.ToString(), "UserAccount", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right,int Id=0)//视图-编辑数据
        {
            ViewBag.RightInfo = RightInfo;

            ViewBag.right = right;

            // An unknown Id yields a blank UserAccount, so the view renders empty fields instead
            // of failing.
            var data = db.UserAccount.Where(m => m.Id == Id).FirstOrDefault() ?? new UserAccount();
            ViewBag.data = data;

            return View();
        }

        /// <summary>
        /// Overwrites the same eleven columns on the row with data.Id, including the amounts, with
        /// whatever was posted.
        /// </summary>
        [HttpPost]
        public string Edit(UserAccount data)//数据调用-编辑数据
        {
            var dic = new Dictionary<string, object>();
            dic.Add("UserId", data.UserId);
            dic.Add("UserType", data.UserType);
            dic.Add("UserProperty", data.UserProperty);
            dic.Add("TotalAmount", data.TotalAmount);
            dic.Add("FreezeAmount", data.FreezeAmount);
            dic.Add("BalanceAmount", data.BalanceAmount);
            dic.Add("AccountStatus", data.AccountStatus);
            dic.Add("LockStatus", data.LockStatus);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAccount", dic, data.Id);
            AddSysLog(data.Id.ToString(), "UserAccount", "update");
            db.SaveChanges();
            return "success";
        }

        public IActionResult CloseRemark(string right, int Id = 0)//视图-冻结账户备注
        {
            ViewBag.RightInfo = RightInfo;

            ViewBag.right = right;

            var data = db.UserAccount.Where(m => m.Id == Id).FirstOrDefault() ?? new UserAccount();
            ViewBag.data = data;

            return View();
        }

        [HttpPost]
        public string CloseRemark(UserAccount data)//数据调用-冻结账户备注数据
        {
            // Freezing sets AccountStatus to 1. It records the operator's user name and real name
            // in UpdateMan and keeps the posted remark in SeoDescription.
            var dic = new Dictionary<string, object>();
            dic.Add("UserId", data.UserId);
            dic.Add("AccountStatus", 1);
            dic.Add("UpdateMan", SysUserName + "-" + SysRealName+ "操作冻结该账户");
            dic.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAccount", dic,data.Id);
            AddSysLog(data.Id.ToString(), "UserAccount", "CloseRemark");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list, for example "3,7", which leads to two Edit calls that each
        /// set Status to -1. The log entry is written before parsing begins. A non-numeric item
        /// makes int.Parse throw partway through, after the earlier ids have already been changed.
        /// </summary>
        public string Delete(string Id)//数据调用-
        {
            //支持批量删除
            var arr = Id.Split(',');
            AddSysLog(Id, "UserAccount", "del");
            foreach (var item in arr)
            {
                int Cid = int.Parse(item);//账户的Id
                var dic = new Dictionary<string, object>();
                dic.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAccount", dic, Cid);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Unfreezing sets AccountStatus back to 0 and clears SeoDescription, the field where
        /// CloseRemark stores the freeze remark.
        /// </summary>
        public string Open(string Id)//数据调用-解冻账户
        {
            //支持批量解冻
            var arr = Id.Split(',');
            AddSysLog(Id, "UserAccount", "open");
            foreach (var item in arr)
            {
                int Cid = int.Parse(item);//账户的Id
                var dic = new Dictionary<string, object>();
                dic.Add("AccountStatus", 0);
                dic.Add("SeoDescription", "");
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAccount", dic, Cid);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Freezes each listed id the same way CloseRemark does, but sets only AccountStatus and
        /// leaves UpdateMan and SeoDescription as they were.
        /// </summary>
        public string Close(string Id)//数据调用-冻结账户
        {
            //支持批量冻结
            var arr = Id.Split(',');
            AddSysLog(Id, "UserAccount", "close");
            foreach (var item in arr)
            {
                int Cid = int.Parse(item);//账户的Id
                var dic = new Dictionary<string, object>();
                dic.Add("AccountStatus", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserAccount", dic, Cid);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Ordering is delegated to AdminContentOther.Sort; this action makes no db.SaveChanges
        /// call.
        /// </summary>
        public string Sort(int Id, int Sort)//数据调用-用户排序
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserAccount", Sort,Id);
            AddSysLog(Id.ToString(), "UserAccount", "sort");
            return "success";
        }

        /// <summary>
        /// 导入Excel文件
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded. It is decoded first and then parsed by LitJson as an
            // array of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jd = JsonMapper.ToObject(ExcelData);
            //第1行数据表头开始循环导入数据
            for (int i = 1; i < jd.Count; i++)
            {
                // Index 0 is the header row, so the loop starts at 1. Each pass adds a UserAccount
                // with only CreateDate and UpdateDate set and saves it at once, one database round
                // trip per row.
                var jd2 = jd[i];
                UserAccount od = new UserAccount { };
                od.CreateDate = DateTime.Now;
                od.UpdateDate = DateTime.Now;
                db.UserAccount.Add(od);
                db.SaveChanges();
            }
            AddSysLog("0", "UserAccount", "Import");
            return "success";
        }

        /// <summary>
        /// 导出Excel文件
        /// </summary>
        /// <returns></returns>
        public Microsoft.AspNetCore.Mvc.JsonResult ExportExcel(UserAccount data, decimal? sTotalAmount, decimal? eTotalAmount)
        {
            var dic = new Dictionary<string, string>();
            dic.Add("CreateDate", "3");
            dic.Add("sTotalAmount", "31");
            dic.Add("eTotalAmount", "32");
            dic.Add("AccountStatus", "1");
            // Reads page 1 with a limit of 20000, so at most 20000 non-deleted rows are exported.
            var retData = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
                .IndexData("UserAccount", dic, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            var jarr = retData["data"] as List<Dictionary<string, object>>;
            foreach (var item in jarr)
            {
                // Replaces each numeric UserId with whatever RelationClass.GetUsersInfo returns
                // for that user.
                item["UserId"] = RelationClass.GetUsersInfo(int.Parse(item["UserId"].ToString()));
            }
            //导出的结果对象object1
            var dic1 = new Dictionary<string, object>();
            dic1.Add("Status", "1");
            // The file name is built from the current local time in yyyy-MM-ddTHH:mm:ss format.
            dic1.Add("Info", "Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            dic1.Add("Obj", jarr);
            //只导出部分字段的数据，顺序不变
            var d = new Dictionary<string, object>();
            dic1.Add("Fields", d);
            AddSysLog("0", "UserAccount", "ExportExcel");
            return Json(dic1);
        }

        /// <summary>
        /// 转义SQL字符串中的特殊字符
        /// </summary>
        private static string SqlEscape(string value)
        {
            // Backslashes are doubled so they stay literal inside a quoted MySQL string, and
            // single quotes are doubled so they cannot end the literal. For example, O'Brien\
            // becomes O''Brien\\.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

    }
}

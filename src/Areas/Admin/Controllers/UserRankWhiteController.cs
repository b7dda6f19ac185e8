/*
 * Admin screens and endpoints for the user rank whitelist: listing with filters, adding, editing,
 * soft-deleting, enabling, disabling, sorting, importing and exporting rows of the UserRankWhite
 * table. Paged reads and field writes go through Library.AdminContentOther using a SQL condition
 * fragment built here, while user lookups and saves use the db context. Each listed or exported
 * row is enriched with the user's maker code and real name, plus those of the parent user and of
 * the first user in the ParentNav chain. Add and Edit also set WhiteRank on the Redis entry
 * "UserRank:{UserId}" when that entry already exists. Status holds -1 for deleted, 0 for closed
 * and 1 for open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserRankWhiteController : BaseController
    {
        public UserRankWhiteController(Microsoft.AspNetCore.Http.IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, Microsoft.Extensions.Options.IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // The connection string is kept per request, and it is set on every request
            // that builds this controller.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles each backslash and each single quote, so O'Brien becomes O''Brien and a\b
        /// becomes a\\b before the value is placed inside a quoted SQL literal.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 列表
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(Models.UserRankWhite data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Builds a condition string of " and ..." clauses and hands it to
        /// AdminContentOther.IndexData together with the paging values, then rewrites each returned
        /// row in place before it is serialised.
        /// </summary>
        public JsonResult IndexData(Models.UserRankWhite data, string MakerCode, string RealName, string StatusSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> order = new Dictionary<string, string>();
            // Rows with Status -1 are the soft-deleted ones, so this base clause hides them from
            // every listing.
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // The maker code must match exactly; the subquery turns it into a set of UserIds.
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                strWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            // A StatusSelect that is not an integer adds no clause; "0" adds " and Status=0".
            if (!string.IsNullOrEmpty(StatusSelect) && int.TryParse(StatusSelect, out int statusValue))
            {
                strWhere += " and Status=" + statusValue;
            }
            Dictionary<string, object> resultData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserRankWhite", order, "Id desc", "0", page, limit, strWhere);
            List<Dictionary<string, object>> list = resultData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> li in list)
            {
                // Replaces the stored numeric rank with the value RelationClass returns for that
                // level.
                li["Rank"] = RelationClass.GetUserLevelSetInfo(int.Parse(li["Rank"].ToString()));
                int UserId = int.Parse(li["UserId"].ToString());
                // An unknown UserId yields an empty Users object, so MakerCode and RealName get
                // that object's default values rather than failing.
                Models.Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Models.Users();
                li["MakerCode"] = user.MakerCode;
                li["RealName"] = user.RealName;
                // Parent columns are added only when a parent exists; otherwise the row has no
                // ParentMakerCode or ParentRealName keys at all.
                if (user.ParentUserId > 0)
                {
                    Models.Users user2 = db.Users.Where(m => m.Id == user.ParentUserId).FirstOrDefault() ?? new Models.Users();
                    li["ParentMakerCode"] = user2.MakerCode;
                    li["ParentRealName"] = user2.RealName;
                }
                if (!string.IsNullOrEmpty(user.ParentNav))
                {
                    // Takes the first id of the chain as the top user: ",,12,,34," trims to
                    // "12,,34", collapses to "12,34" and splits to 12. A non-numeric first element
                    // makes int.Parse throw.
                    int TopId = int.Parse(user.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                    Models.Users user3 = db.Users.Where(m => m.Id == TopId).FirstOrDefault() ?? new Models.Users();
                    li["TopMakerCode"] = user3.MakerCode;
                    li["TopRealName"] = user3.RealName;
                }
                // Only "1" shows as 有效; 0 and any other value show as 无效.
                li["Status"] = li["Status"].ToString() == "1" ? "有效" : "无效";
            }
            JsonResult result = Json(resultData);
            return result;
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

        [HttpPost]
        public string Add(Models.UserRankWhite data, string MakerCode)
        {
            bool Exists = db.UserForMakerCode.Any(m => m.MakerCode == MakerCode);
            if (!Exists)
            {
                return "创客编号不存在";
            }
            Dictionary<string, object> paramer = new Dictionary<string, object>();
            // The existence check above means this lookup finds the row; the fallback object only
            // keeps the code from dereferencing null.
            Models.UserForMakerCode user = db.UserForMakerCode.Where(m => m.MakerCode == MakerCode).FirstOrDefault() ?? new Models.UserForMakerCode();
            // This check has no Status filter, so a user whose row was soft-deleted (Status -1) is
            // still reported as already added.
            Exists = db.UserRankWhite.Any(m => m.UserId == user.UserId);
            if (Exists)
            {
                return "已添加过此创客编号，请勿重复添加";
            }
            paramer.Add("UserId", user.UserId);
            paramer.Add("Rank", data.Rank);
            paramer.Add("Status", data.Status);
            paramer.Add("SeoTitle", data.SeoTitle);
            paramer.Add("SeoKeyword", data.SeoKeyword);
            paramer.Add("SeoDescription", data.SeoDescription);
            int Id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserRankWhite", paramer);
            AddSysLog(data.Id.ToString(), "UserRankWhite", "add");
            db.SaveChanges();
            // The cache entry is only updated, never created; if Redis has no entry for this user,
            // nothing is written there.
            Models.UserRank userrank = RedisDbconn.Instance.Get<Models.UserRank>("UserRank:" + user.UserId.ToString());
            if (userrank != null)
            {
                userrank.WhiteRank = data.Rank;
                RedisDbconn.Instance.Set("UserRank:" + user.UserId.ToString(), userrank);
            }
            return "success";
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            Models.UserRankWhite editData = db.UserRankWhite.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.UserRankWhite();
            ViewBag.data = editData;
            Models.Users UserModel = db.Users.Where(m => m.Id == editData.UserId).FirstOrDefault() ?? new Models.Users();
            ViewBag.MakerCode = UserModel.MakerCode;
            ViewBag.RealName = UserModel.RealName;
            return View();
        }

        [HttpPost]
        public string Edit(Models.UserRankWhite data, string MakerCode)
        {
            Dictionary<string, object> paramer = new Dictionary<string, object>();
            paramer.Add("Rank", data.Rank);
            paramer.Add("Status", data.Status);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserRankWhite", paramer, data.Id);
            AddSysLog(data.Id.ToString(), "UserRankWhite", "update");
            db.SaveChanges();
            Models.UserRankWhite userrankwhite = db.UserRankWhite.Where(m => m.Id == data.Id).FirstOrDefault();
            if (userrankwhite != null)
            {
                Models.UserRank userrank = RedisDbconn.Instance.Get<Models.UserRank>("UserRank:" + userrankwhite.UserId.ToString());
                if (userrank != null)
                {
                    userrank.WhiteRank = data.Rank;
                    RedisDbconn.Instance.Set("UserRank:" + userrankwhite.UserId.ToString(), userrank);
                }
            }
            return "success";
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "UserRankWhite", "del");
            foreach (string t in IdArr)
            {
                int id = int.Parse(t);
                Dictionary<string, object> paramer = new Dictionary<string, object>();
                paramer.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserRankWhite", paramer, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 开启
        /// </summary>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "UserRankWhite", "open");
            foreach (string t in IdArr)
            {
                int id = int.Parse(t);
                Dictionary<string, object> paramer = new Dictionary<string, object>();
                paramer.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserRankWhite", paramer, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "UserRankWhite", "close");
            foreach (string t in IdArr)
            {
                int id = int.Parse(t);
                Dictionary<string, object> paramer = new Dictionary<string, object>();
                paramer.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserRankWhite", paramer, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserRankWhite", Sort, Id);
            AddSysLog(Id.ToString(), "UserRankWhite", "sort");
            return "success";
        }

        /// <summary>
        /// ExcelData arrives URL-encoded and is decoded before LitJson parses it into an indexed
        /// list.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData datas = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first element is skipped; every later element
            // adds one row with both dates set to now and is saved straight away.
            for (int i = 1; i < datas.Count; i++)
            {
                LitJson.JsonData npoiHelperDatas = datas[i];
                db.UserRankWhite.Add(new Models.UserRankWhite
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "UserRankWhite", "Import");
            return "success";
        }

        /// <summary>
        /// Uses the same filters as IndexData but asks for page 1 with a limit of 20000 and only
        /// the UserId, Rank, Status and CreateDate columns, so the page size caps how many rows one
        /// export can hold.
        /// </summary>
        public JsonResult ExportExcel(Models.UserRankWhite data, string MakerCode, string RealName, string StatusSelect)
        {
            Dictionary<string, string> order = new Dictionary<string, string>();
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                strWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect) && int.TryParse(StatusSelect, out int statusValue))
            {
                strWhere += " and Status=" + statusValue;
            }
            Dictionary<string, object> resultData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserRankWhite", order, "Id desc", "0", 1, 20000, strWhere, "UserId,Rank,Status,CreateDate", false);
            List<Dictionary<string, object>> list = resultData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> li in list)
            {
                li["Rank"] = RelationClass.GetUserLevelSetInfo(int.Parse(li["Rank"].ToString()));
                int UserId = int.Parse(li["UserId"].ToString());
                Models.Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Models.Users();
                li["MakerCode"] = user.MakerCode;
                li["RealName"] = user.RealName;
                if (user.ParentUserId > 0)
                {
                    Models.Users user2 = db.Users.Where(m => m.Id == user.ParentUserId).FirstOrDefault() ?? new Models.Users();
                    li["ParentMakerCode"] = user2.MakerCode;
                    li["ParentRealName"] = user2.RealName;
                }
                if (!string.IsNullOrEmpty(user.ParentNav))
                {
                    int TopId = int.Parse(user.ParentNav.Trim(',').Replace(",,", ",").Split(',')[0]);
                    Models.Users user3 = db.Users.Where(m => m.Id == TopId).FirstOrDefault() ?? new Models.Users();
                    li["TopMakerCode"] = user3.MakerCode;
                    li["TopRealName"] = user3.RealName;
                }
                li["Status"] = li["Status"].ToString() == "1" ? "有效" : "无效";
                // UserId is needed for the lookups above and is then removed, so it is not one of
                // the exported keys.
                li.Remove("UserId");
            }
            Dictionary<string, object> excelRes = new Dictionary<string, object>();
            excelRes.Add("Status", "1");
            // The file name carries the current local time in yyyy-MM-ddTHH:mm:ss form.
            excelRes.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            excelRes.Add("Obj", list);
            // Maps row keys to the Chinese column titles. Parent and top keys can be missing from
            // a row when the user has no parent or no ParentNav.
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("MakerCode", "创客编号");
            headers.Add("RealName", "创客姓名");
            headers.Add("ParentMakerCode", "上级创客编号");
            headers.Add("ParentRealName", "上级创客名称");
            headers.Add("TopMakerCode", "顶级创客编号");
            headers.Add("TopRealName", "顶级创客名称");
            headers.Add("Rank", "等级名称");
            headers.Add("Status", "有效状态");
            headers.Add("CreateDate", "创建时间");
            excelRes.Add("Fields", headers);
            AddSysLog("0", "UserRankWhite", "ExportExcel");
            JsonResult result = Json(excelRes);
            return result;
        }
    }
}

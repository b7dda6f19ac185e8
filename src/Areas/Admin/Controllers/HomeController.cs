/*
 * Serves the admin area's home pages: login with a session-held check code, the frame and
 * dashboard pages, menu search, editing the signed-in user's own password and display name, and
 * bulk sample-row generation. On success the login POST writes the user's name, real name, role
 * and id into cookies, and the role's right list and an IsLogin flag of "1" into the session.
 * Later actions read those values back. Index, Main and Search redirect to Login unless IsLogin is
 * "1", AdminInfoPost and MakeData return a message instead, and the profile actions find the
 * account by the SysId cookie. Quit expires the cookies and clears the session flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class HomeController : Controller
    {
        /// <summary>
        /// Gives each action the current HttpContext, which the session and cookie helpers need.
        /// </summary>
        public IHttpContextAccessor _accessor;
        /// <summary>
        /// Field initializers run per controller instance, so each request's controller gets its
        /// own pair of entity contexts; db holds accounts, roles, the right dictionary and system
        /// settings.
        /// </summary>
        public BsModels.WebCMSEntities db = new BsModels.WebCMSEntities();
        /// <summary>
        /// Only read here, for the coupon stock counts on the dashboard.
        /// </summary>
        public Models.WebCMSEntities maindb = new Models.WebCMSEntities();
        public HomeController(IHttpContextAccessor accessor)
        {
            _accessor = accessor;
        }

        public IActionResult Index()
        {
            //是否登录
            if (Library.function.GetSession(_accessor.HttpContext, "IsLogin") != "1")
            {
                return Redirect("/Admin/Home/Login");
            }
            ViewBag.SysUserName = Library.function.GetCookie(_accessor.HttpContext, "SysUserName");
            List<BsModels.RightDic> RightList = db.RightDic.OrderBy(m => m.Id).ToList();
            ViewBag.RightList = RightList;
            ViewBag.SysRealName = Library.function.GetCookie(_accessor.HttpContext, "SysRealName");
            // With a comma-separated list such as 3,12, the value becomes ,3,12, so a search for
            // ,12, matches whole entries only and not 112.
            ViewBag.RightInfo = "," + Library.function.GetSession(_accessor.HttpContext, "RightInfo") + ",";

            ViewBag.MyTaskCount = "0";

            // Only entries with a Url become menu links.
            var menus = db.RightDic.Where(m => !string.IsNullOrEmpty(m.Url)).ToList();
            ViewBag.menus = menus;
            string Role = Library.function.GetCookie(_accessor.HttpContext, "SysRealRole");
            ViewBag.Role = Role;
            return View();
        }

        public IActionResult Main()
        {
            //是否登录
            if (Library.function.GetSession(_accessor.HttpContext, "IsLogin") != "1")
            {
                return Redirect("/Admin/Home/Login");
            }
            //短信发送数量
            var data = db.SystemSet.FirstOrDefault();
            // With no settings row, a blank SystemSet stands in, so QueryCount shows its default
            // instead of throwing.
            if (data == null) data = new BsModels.SystemSet();
            ViewBag.SMSCount = data.QueryCount.ToString();
            //权限列表
            ViewBag.RightInfo = Library.function.GetSession(_accessor.HttpContext, "RightInfo");

            // At most 8 main-menu shortcuts: highest Sort first, with ties broken by ascending Id.
            var menus = db.RightDic.Where(m => m.MainMenu == 1).OrderByDescending(m => m.Sort).ThenBy(m => m.Id).Take(8).ToList();
            ViewBag.menus = menus;

            List<Dictionary<string, object>> statlist = new List<Dictionary<string, object>>();
            var statdata = db.RightDic.Where(m => m.MainStat == 1).OrderBy(m => m.Id).ToList();
            foreach (var item in statdata)
            {
                string PostData = item.Url;
                if (!string.IsNullOrEmpty(PostData))
                {
                    // The table name is the third '/' segment, so "/Admin/Users/Index" splits into
                    // "", "Admin", "Users" and yields "Users"; the Url needs at least two slashes
                    // for index 2 to exist.
                    string TableName = PostData.Split('/')[2];
                    
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    // Drops 管理 and 列表 from the label, so 用户管理列表 is shown as 用户.
                    dic.Add("Name", Library.function.CheckNull(item.Name).Replace("管理", "").Replace("列表", ""));
                    int countnum = 0;
                    // Only a name made of letters, digits and underscores is placed into the count
                    // query text; any other name leaves Count at 0.
                    if (Regex.IsMatch(TableName, "^[A-Za-z0-9_]+$"))
                    {
                        var dt = Library.dbconn.dtable("select count(Id) from " + TableName);
                        // The single cell of the count result is parsed as the row count.
                        if (dt.Rows.Count > 0) countnum = int.Parse(dt.Rows[0][0].ToString());
                    }
                    dic.Add("Count", countnum);
                    statlist.Add(dic);
                }
            }
            //电签券库存
            Dictionary<string, object> dictPos = new Dictionary<string, object>();
            dictPos.Add("Name", "电签券库存");
            // Counts coupons that are unused, unlocked and not held by a user (UserId 0);
            // QueryCount 1 separates this stock from the one counted next with 2.
            dictPos.Add("Count", maindb.PosCoupons.Count(m => m.IsUse == 0 && m.IsLock == 0 && m.UserId == 0 && m.QueryCount == 1));
            statlist.Add(dictPos);
            dictPos = new Dictionary<string, object>();
            dictPos.Add("Name", "大机券库存");
            dictPos.Add("Count", maindb.PosCoupons.Count(m => m.IsUse == 0 && m.IsLock == 0 && m.UserId == 0 && m.QueryCount == 2));
            statlist.Add(dictPos);
            ViewBag.statlist = statlist;

            //快捷功能
            var data2 = db.RightDic.Where(m => m.MainDataList == 1).OrderBy(m => m.Id).ToList();
            ViewBag.datalist = data2;
            string Role = Library.function.GetCookie(_accessor.HttpContext, "SysRealRole");
            ViewBag.Role = Role;
            var rs = View();

            return rs;

        }

        public IActionResult Search(string keywords = "")
        {
            //是否登录
            if (Library.function.GetSession(_accessor.HttpContext, "IsLogin") != "1")
            {
                return Redirect("/Admin/Home/Login");
            }
            //权限列表
            ViewBag.RightInfo = "," + Library.function.GetSession(_accessor.HttpContext, "RightInfo") + ",";
            // Contains with the default empty keywords matches every name, so an empty search
            // lists all entries that have a Url.
            var menus = db.RightDic.Where(m => m.Name.Contains(keywords) && !string.IsNullOrEmpty(m.Url)).ToList();
            ViewBag.menus = menus;
            return View();
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <returns></returns>
        public IActionResult Login()
        {
            Library.function.WriteSession(_accessor.HttpContext, "GotoLogin", "");
            //替换登录用户
            string Password = Library.function.MD5_32(Library.ConfigurationManager.AppSettings["DefaultAdminPassword"]);
            // Runs on every GET of the login page, but an account is added only when no "admin"
            // row exists, so a later password change is not overwritten.
            var sysadmin = db.SysAdmin.FirstOrDefault(m => m.AdminName == "admin");
            if (sysadmin == null)
            {
                string RoleId = "0";
                //创建默认超级管理员角色
                var rightdata = db.SysAdminRole.ToList();
                // The new admin gets the first role returned, or role "0" when no roles exist.
                if (rightdata.Count > 0)
                {
                    RoleId = rightdata[0].Id.ToString();
                }
                db.SysAdmin.Add(new BsModels.SysAdmin
                {
                    AdminName = "admin",
                    Role = RoleId,
                    Password = Password,
                    RealName = "系统管理员",
                });
                db.SaveChanges();
            }
            return View();
        }

        /// <summary>
        /// 验证码: keeps the code in the session, where the login POST compares it once, and draws it.
        /// </summary>
        public IActionResult CheckCode()
        {
            // Each call replaces the stored code, so only the most recently drawn image matches.
            string code = Library.function.get_Random(4);
            Library.function.WriteSession(_accessor.HttpContext, "checkcode", code);
            // The code is drawn as SVG text and sent with the image/svg+xml content type.
            return Content("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"80\" height=\"32\"><text x=\"8\" y=\"24\" font-size=\"22\" font-family=\"monospace\">" + code + "</text></svg>", "image/svg+xml");
        }

        /// <summary>
        /// Whether the code is the one CheckCode drew for this session; the drawn code is cleared, so it serves one login.
        /// </summary>
        public static bool TakeCheckCode(Microsoft.AspNetCore.Http.HttpContext context, string code)
        {
            string sessioncode = Library.function.GetSession(context, "checkcode");
            // Clearing before comparing means a wrong guess also consumes the code, so each
            // attempt needs a fresh CheckCode call.
            Library.function.WriteSession(context, "checkcode", "");
            // An empty stored code never matches, so a login posted without first loading the
            // image fails.
            return sessioncode != "" && sessioncode == code;
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="Pwd"></param>
        /// <param name="CheckCode"></param>
        /// <returns></returns>
        [HttpPost]
        public string Login(string UserName, string Pwd, string CheckCode)
        {
            string Msg = "";
            // The check code is tested before any account lookup; on mismatch the password is
            // never checked.
            if (!TakeCheckCode(_accessor.HttpContext, CheckCode))
            {
                Msg = "验证码错误!!";
            }
            else
            {
                // Stored passwords are MD5_32 hashes, written the same way by the seeded account
                // and by LoginPasswordPost, so the lookup compares hashes.
                Pwd = Library.function.MD5_32(Pwd);
                var sysadmin = db.SysAdmin.FirstOrDefault(m => m.AdminName == UserName && m.Password == Pwd);
                if (sysadmin != null)
                {
                    sysadmin.LastLoginDate = DateTime.Now;
                    db.SaveChanges();
                    Library.function.WriteCookie(_accessor.HttpContext, "SysUserName", sysadmin.AdminName);
                    Library.function.WriteCookie(_accessor.HttpContext, "SysRealName", sysadmin.RealName);
                    Library.function.WriteCookie(_accessor.HttpContext, "SysRealRole", sysadmin.Role);
                    // CheckInt normalizes the role text before parsing. An unknown role id falls
                    // back to a blank role, whose null RightInfo CheckNull turns into an empty
                    // right list.
                    int RoleId = int.Parse(Library.function.CheckInt(sysadmin.Role));
                    var updata = db.SysAdminRole.FirstOrDefault(m => m.Id == RoleId) ?? new BsModels.SysAdminRole();
                    string RightInfo = Library.function.CheckNull(updata.RightInfo);
                    Library.function.WriteSession(_accessor.HttpContext, "RightInfo", RightInfo);
                    string RecId = sysadmin.Id.ToString();
                    Library.function.WriteCookie(_accessor.HttpContext, "SysId", RecId);
                    // IsLogin is written last, after the rights and identity cookies are in place.
                    Library.function.WriteSession(_accessor.HttpContext, "IsLogin", "1");

                    Msg = "success";
                }
                else
                {
                    Msg = "用户名或密码错误";
                }
            }


            return Msg;
        }

        /// <summary>
        /// 退出
        /// </summary>
        public void Quit()
        {

            // Writing empty values with -1 expires the cookies on the client.
            Library.function.WriteCookie(_accessor.HttpContext, "SysUserName", "", -1);
            Library.function.WriteCookie(_accessor.HttpContext, "SysRealName", "", -1);
            Library.function.WriteCookie(_accessor.HttpContext, "SysId", "", -1);
            Library.function.WriteCookie(_accessor.HttpContext, "Role", "", -1);
            Library.function.WriteCookie(_accessor.HttpContext, "IsLogin", "", -1);
            // Clearing the session flag is what makes the guarded pages redirect to Login again.
            Library.function.WriteSession(_accessor.HttpContext, "IsLogin", "");
            // The action returns void, so the redirect is written directly to the response.
            _accessor.HttpContext.Response.Redirect("/Admin/Home/Login");
        }

        /// <summary>
        /// 修改登录密码
        /// </summary>
        /// <returns></returns>
        public IActionResult LoginPassword()
        {
            string Role = Library.function.GetCookie(_accessor.HttpContext, "SysRealRole");
            // Role "3" (商户, merchant) users are sent to the MerchantManage version of this page.
            if (Role == "3")//商户
            {
                return Redirect("/Admin/MerchantManage/LoginPassword");
            }
            return View();
        }

        /// <summary>
        /// 修改登录密码
        /// </summary>
        /// <param name="OldPassword"></param>
        /// <param name="NewPassword"></param>
        /// <param name="NewPassword2"></param>
        /// <returns></returns>
        public string LoginPasswordPost(string OldPassword, string NewPassword, string NewPassword2)
        {
            // Checks run in order and return the first failure message, so a missing old password
            // is reported before a mismatch.
            if (String.IsNullOrEmpty(OldPassword))
            {
                return "请输入旧密码";
            }
            else if (String.IsNullOrEmpty(NewPassword))
            {
                return "请输入新密码";
            }
            else if (String.IsNullOrEmpty(NewPassword2))
            {
                return "请确认密码";
            }
            else if (NewPassword != NewPassword2)
            {
                return "两次密码输入不一致";
            }
            // The account is found by the SysId cookie; when no account matches, 修改失败 (change
            // failed) is returned.
            int SysId = int.Parse(Library.function.CheckInt(Library.function.GetCookie(_accessor.HttpContext, "SysId")));
            var data = db.SysAdmin.FirstOrDefault(m => m.Id == SysId);
            if (data != null)
            {
                // The old password is verified by hashing it and comparing with the stored hash.
                if (Library.function.MD5_32(OldPassword) != data.Password)
                {
                    return "旧密码不正确";
                }
                data.Password = Library.function.MD5_32(NewPassword);
                db.SaveChanges();
                return "success";
            }
            else
                return "修改失败";

        }

        /// <summary>
        /// 修改姓名
        /// </summary>
        /// <returns></returns>
        public IActionResult AdminInfo()
        {
            string Role = Library.function.GetCookie(_accessor.HttpContext, "SysRealRole");
            if (Role == "3")//商户
            {
                return Redirect("/Admin/MerchantManage/AdminInfo");
            }
            int SysId = int.Parse(Library.function.CheckInt(Library.function.GetCookie(_accessor.HttpContext, "SysId")));
            // A blank SysAdmin stands in when no account matches, so the view always receives an
            // object.
            BsModels.SysAdmin data1 = db.SysAdmin.FirstOrDefault(m => m.Id == SysId) ?? new BsModels.SysAdmin();
            ViewBag.data = data1;
            return View();

        }

        /// <summary>
        /// 修改姓名
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string AdminInfoPost(Models.SysAdmin data)
        {
            //是否登录
            if (Library.function.GetSession(_accessor.HttpContext, "IsLogin") != "1")
            {
                return "请先登录";
            }
            // Only RealName is copied from the posted model; every other posted field is ignored.
            int SysId = int.Parse(Library.function.CheckInt(Library.function.GetCookie(_accessor.HttpContext, "SysId")));
            var data1 = db.SysAdmin.FirstOrDefault(m => m.Id == SysId);
            if (data1 != null)
            {
                data1.RealName = data.RealName;
                db.SaveChanges();
                return "success";
            }
            else
                return "修改失败";

        }
        /// <summary>
        /// Fills each table in PublicFunction.MainTables with between 50 and 100 generated rows,
        /// using the SqlConnStr setting through OtherMySqlConn.
        /// </summary>
        public string MakeData()
        {
            //是否登录
            if (Library.function.GetSession(_accessor.HttpContext, "IsLogin") != "1")
            {
                return "请先登录";
            }
            // The connection string is set on OtherMySqlConn itself for the whole loop, and reset
            // at the end.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
            // Each entry maps a table name to a dictionary of column names and their type names.
            var ltable = PublicFunction.MainTables;
            foreach (var item in ltable.Keys)
            {
                var value = ltable[item];
                int number = Library.function.get_Random(50, 100);
                for (int i = 0; i < number; i++)
                {
                    string fields = "";
                    string values = "";
                    foreach (var key in value.Keys)
                    {
                        string ftype = value[key];
                        fields += key + ",";
                        // numeric and int columns get get_Random(1), datetime gets the current
                        // time, bit gets 1, and any other type gets a quoted get_Random(20)
                        // string.
                        if (ftype == "numeric" || ftype == "int")
                        {
                            values += Library.function.get_Random(1) + ",";
                        }
                        else if (ftype == "datetime")
                        {
                            values += "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',";
                        }
                        else if (ftype == "bit")
                        {
                            values += "1,";
                        }
                        else
                        {
                            values += "'" + Library.function.get_Random(20) + "',";
                        }
                    }
                    // With columns Name (text) and Age (int), this builds insert into T (Name,Age)
                    // values ('…',…) after trimming the trailing commas.
                    string insqlstr = "insert into " + item + " (" + fields.TrimEnd(',') + ") values (" + values.TrimEnd(',') + ")";
                    Library.OtherMySqlConn.op(insqlstr);
                }

            }
            // Reached only when every insert completes; if an insert throws, the connection string
            // stays set.
            Library.OtherMySqlConn.connstr = "";
            return "ok";
        }

    }
}

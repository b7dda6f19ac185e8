/*
 * Base class for the admin area's MVC controllers. Each request gets a new instance that opens its
 * own entity contexts and reads host and token settings. The constructor then reads the login
 * session and cookies to fill in the current administrator's id, role, names and right list. For
 * admin paths it also decides whether the request is refused, and OnActionExecuting turns that
 * decision into a redirect to the login page. CheckAdminRight maps the request path onto a
 * controller path and checks that path in RightDic against the session's right ids. The other
 * members are helpers for derived controllers: labels, article links, distances, SysLog writes and
 * decryption of request values.
 */
#pragma warning disable 1591

namespace MySystem.Areas.Admin.Controllers
{
    using System.Linq;
    using System;
    using System.ComponentModel.DataAnnotations;
    using Library;
    using MySystem.Models;

    using System.Threading.Tasks;

    using BsModels = MySystem.BsModels;

    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;

    using System.Security.Claims;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;

    using Newtonsoft.Json;

    public class BaseController : Controller
    {
        public IHttpContextAccessor _accessor;
        public readonly ILogger<BaseController> _logger;
        public readonly IOptions<Setting> _setting;

        public Setting AppSetting;
        public string ApiKey = "API_KEY_PLACEHOLDER";

        /// <summary>
        /// Each controller instance creates its own context for each of four model namespaces; the
        /// logging and right checks in this class use only bsdb.
        /// </summary>
        public WebCMSEntities db = new WebCMSEntities();
        public BsModels.WebCMSEntities bsdb = new BsModels.WebCMSEntities();
        public global::MySystem.SpModels.WebCMSEntities spdb = new global::MySystem.SpModels.WebCMSEntities();

        public global::MySystem.CashModels.WebCMSEntities cashdb = new global::MySystem.CashModels.WebCMSEntities();

        /// <summary>
        /// Field initializers run before the constructor body, so the Host and Database read here
        /// are replaced there by the injected Setting values.
        /// </summary>
        public string Host = ConfigurationManager.AppSettings["Host"].ToString();
        public string ShareHost = "";
        public string SourceHost = OssHelper.Instance.SourceHost;
        public string Database = ConfigurationManager.AppSettings["Database"].ToString();
        /// <summary>
        /// defaultImage is built from the configured Host at initialization, so it keeps that value
        /// even after the constructor replaces Host.
        /// </summary>
        public string defaultImage = ConfigurationManager.AppSettings["Host"].ToString() + "/skin/app/default/static/images/default.jpg";
        public string JwtSecret = ConfigurationManager.AppSettings["JwtSecret"].ToString();
        public string JwtIss = ConfigurationManager.AppSettings["JwtIss"].ToString();
        public string JwtAud = ConfigurationManager.AppSettings["JwtAud"].ToString();


        public string SysUserName = "";
        public string SysRealName = "";
        public string RightInfo = "";
        public int SysId;
        public int SysRealRole;
        /// <summary>
        /// Set by the constructor when an admin request must be refused and read by
        /// OnActionExecuting, because a constructor cannot stop the action from running.
        /// </summary>
        private bool _denyAdminAccess;

        public BaseController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
        {
            _accessor = accessor;
            _logger = logger;
            _setting = setting;

            AppSetting = setting.Value;
            Host = AppSetting.Host;
            Database = AppSetting.Database;

           

            // Any session flag other than "1" counts as not logged in. The identity cookies are
            // reset to empty or zero and the session right list is cleared, so later requests read
            // a blank identity.
            if (function.GetSession(_accessor.HttpContext, "IsLogin") != "1")
            {
                function.WriteCookie(_accessor.HttpContext, "SysUserName", "");
                function.WriteCookie(_accessor.HttpContext, "SysRealName", "");
                function.WriteCookie(_accessor.HttpContext, "SysId", "0");
                function.WriteCookie(_accessor.HttpContext, "SysRealRole", "0");
                function.WriteSession(_accessor.HttpContext, "RightInfo", "");
                // The test uses the lowercased path, so any path containing "admin" in any letter
                // case matches. Other paths proceed with empty identity fields.
                if (_accessor.HttpContext.Request.Path.Value.ToLower().Contains("admin"))
                {
                    _denyAdminAccess = true;
                }             
            }
            else
            {
                // The cookie text passes through function.CheckInt before int.Parse. The parsed id
                // and role drive the role lookup below.
                SysId = int.Parse(function.CheckInt(function.GetCookie(_accessor.HttpContext, "SysId")));
                SysRealRole = int.Parse(function.CheckInt(function.GetCookie(_accessor.HttpContext, "SysRealRole")));

                SysUserName = function.GetCookie(_accessor.HttpContext, "SysUserName");
                SysRealName = function.GetCookie(_accessor.HttpContext, "SysRealName");

                // The role row supplies the right ids as a comma-separated list and caches them in
                // the session, where CheckAdminRight reads them. If no row matches, RightInfo
                // stays empty and the session value is left unchanged.
                var row = bsdb.SysAdminRole.FirstOrDefault(m => m.Id == SysRealRole);
                if (row != null)
                {
                    RightInfo = row.RightInfo;
                    function.WriteSession(_accessor.HttpContext, "RightInfo", row.RightInfo);
                }

                if (_accessor.HttpContext.Request.Path.Value.ToLower().Contains("admin"))
                {
                    // A logged-in user is still refused on admin paths that their role has no
                    // right to. Only the flag is set here; the response is produced in
                    // OnActionExecuting.
                    if (!CheckAdminRight())
                    {
                        _denyAdminAccess = true;
                    }
                }
            }
        }

        /// <summary>
        /// When the constructor has refused the request, it is answered with the login script and the action does not run.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            // Setting context.Result stops MVC from running the action. Returning early also skips
            // the base pre-action logic.
            if (_denyAdminAccess)
            {
                context.Result = new ContentResult { Content = "<script>window.top.location.href='/Admin/Home/Login';</script>", ContentType = "text/html; charset=utf-8" };
                return;
            }
            base.OnActionExecuting(context);
        }

        /// <summary>
        /// Returns true at once for a set of always-allowed path fragments. Otherwise it rewrites
        /// some controller names to the controller whose right covers them and drops the last
        /// segment. It then checks that some RightDic row whose Url contains the remaining path has
        /// an Id in the session right list. Example: /Admin/UserProfit/Index becomes
        /// /Admin/Users/Index, then /Admin/Users.
        /// </summary>
        public bool CheckAdminRight()
        {
            var url = _accessor.HttpContext.Request.Path.Value;
            if (url.Contains("/RightDic/"))
                return true;

            if (url.Contains("/OperateRightList/"))
                return true;

            if (url.Contains("/PageUpdateInfo/"))
                return true;

            if (url.Contains("/FileUpdateInfo/"))
                return true;

            if (url.Contains("/AppBottomNavs/"))
                return true;

            if (url.Contains("/UploadParams/"))
                return true;

            if (url.Contains("/SystemSet/"))
                return true;

            // These two fragments have no slashes, so they match anywhere in the path, including
            // inside controller or action names.
            if (url.Contains("Task"))
                return true;

            if (url.Contains("ProfitObject"))
                return true;

            // The replacements below run in order, and each one works on the result of the
            // previous one.
            if (url.Contains("/KqProductBrand/"))
            {
                url = url.Replace("/KqProductBrand/", "/KqProducts/");
            }

            if (url.Contains("/KqProductOrgs/"))
            {
                url = url.Replace("/KqProductOrgs/", "/KqProducts/");
            }

            if (url.Contains("/KqProductRuleSet/"))
            {
                url = url.Replace("/KqProductRuleSet/", "/KqProducts/");
            }

            if (url.Contains("/UserProfit/"))
            {
                url = url.Replace("/UserProfit/", "/Users/");
            }            

            // Every path containing "/Product", such as /Admin/Products/Edit, is checked as
            // /Admin/Products/Index, so all such pages share one right. KqProducts paths do not
            // match because "Kq" follows the slash.
            if (url.Contains("/Product"))
            {
                url = "/Admin/Products/Index";
            }

            if (url.Contains("/MerchantAddInfo/"))
            {
                url = url.Replace("/MerchantAddInfo/", "/MerchantInfo/");
            }

            if (url.Contains("/MerchantParamSet/"))
            {
                url = url.Replace("/MerchantParamSet/", "/MerchantInfo/");
            }

            if (url.Contains("/PosCouponRecord/"))
            {
                url = url.Replace("/PosCouponRecord/", "/PosCouponOrders/");
            }

            // Cutting at the last slash removes the action name: /Admin/Users/Index becomes
            // /Admin/Users.
            if (!String.IsNullOrEmpty(url))
            {
                url = url.Substring(0, url.LastIndexOf("/"));
            }

            // An empty result, or one whose only slash is at position 0 (such as /Admin taken from
            // /Admin/Index), has no controller segment and is refused.
            if (String.IsNullOrEmpty(url) || url.LastIndexOf("/") <= 0)
            {
                return false;
            }

            // Right ids are compared as strings taken from the session. Url.Contains is a
            // substring test, so the path only has to appear somewhere inside a permitted Url.
            var arrRights = function.GetSession(_accessor.HttpContext, "RightInfo").Split(',');
            var bln = bsdb.RightDic.Any(m => m.Url.Contains(url) && arrRights.Contains(m.Id));

            return bln;
        }

        /// <summary>
        /// Maps order status codes -1 to 6 to display labels. Any other code gives an empty string.
        /// </summary>
        public string getOrderStatus(int status)
        {
            string rt = "";
            switch (status)
            {
                case -1:
                    rt = "已取消";
                    break;
                case 0:
                    rt = "未付款";
                    break;
                case 1:
                    rt = "待发货";
                    break;
                case 2:
                    rt = "待确认";
                    break;
                case 3:
                    rt = "已完成";
                    break;
                case 4:
                    rt = "已评价";
                    break;
                case 5:
                    rt = "退款中";
                    break;
                case 6:
                    rt = "已退款";
                    break;
            }
            return rt;
        }

        /// <summary>
        /// Uses the same scheme for sign-up codes -1 to 1. Any other code gives an empty string.
        /// </summary>
        public string getSignUpStatus(int status)
        {
            string rt = "";
            switch (status)
            {
                case -1:
                    rt = "已取消";
                    break;
                case 0:
                    rt = "未付款";
                    break;
                case 1:
                    rt = "已付款";
                    break;
            }
            return rt;
        }

        public string getUserLevel(int level)
        {
            string rt = "";
            return rt;
        }

        /// <summary>
        /// Codes 1 to 3 give shipping-method labels. Every other code falls to default and returns
        /// an empty string.
        /// </summary>
        public string getMeterMode(int num)
        {
            string s = "";

            switch (num)
            {
                case 1:
                    s = "快递";
                    break;
                case 2:
                    s = "EMS";
                    break;
                case 3:
                    s = "平邮";
                    break;
                default:
                    break;
            }

            return s;
        }


        /// <summary>
        /// Gives labels for show types 2 to 9. Type 1 and all other values give an empty string.
        /// </summary>
        public string getShowTypeName(int ShowType)
        {
            string s = "";
            switch (ShowType)
            {
                case 2:
                    s = "专题";
                    break;
                case 3:
                    s = "图文(大)";
                    break;
                case 4:
                    s = "文本";
                    break;
                case 5:
                    s = "图集";
                    break;
                case 6:
                    s = "直播";
                    break;
                case 7:
                    s = "视频";
                    break;
                case 8:
                    s = "音频";
                    break;
                case 9:
                    s = "图文(小)";
                    break;
                default:
                    break;

            }
            return s;
        }

        /// <summary>
        /// Builds the in-app page path for an article. Types 2, 5, 6 and 7 have their own pages,
        /// and every other type goes to article-detail. Example: ShowType 7 with Id 15 gives
        /// video-detail?ArticleId=15.
        /// </summary>
        public string getLocalUrl(int ShowType, int Id)
        {
            string u = "";
            switch (ShowType)
            {
                case 2:
                    u = "subject?ArticleId=" + Id;
                    break;
                case 5:
                    u = "atlas-detail?ArticleId=" + Id;
                    break;
                case 6:
                    u = "live-detail?ArticleId=" + Id;
                    break;
                case 7:
                    u = "video-detail?ArticleId=" + Id;
                    break;
                default:  //3 9
                    u = "article-detail?ArticleId=" + Id.ToString();
                    break;
            }
            return u;
        }

        /// <summary>
        /// Returns an HTML fragment with two deep links, Android first and iOS second, separated by
        /// &lt;br&gt;. It uses the same type-to-page mapping as getLocalUrl.
        /// </summary>
        public string getSchemeUrl(int ShowType, int Id)
        {
            string u = "";
            switch (ShowType)
            {
                case 2:
                    u = "安卓：ggsj://com.ggsj.ggsj?id=subject?ArticleId=" + Id;
                    u += "<br>IOS：ggsj://?id=subject?ArticleId=" + Id;
                    break;
                case 5:
                    u = "安卓：ggsj://com.ggsj.ggsj?id=atlas-detail?ArticleId=" + Id;
                    u += "<br>IOS：ggsj://?id=atlas-detail?ArticleId=" + Id;
                    break;
                case 6:
                    u = "安卓：ggsj://com.ggsj.ggsj?id=live-detail?ArticleId=" + Id;
                    u += "<br>IOS：ggsj://?id=live-detail?ArticleId=" + Id;
                    break;
                case 7:
                    u = "安卓：ggsj://com.ggsj.ggsj?id=video-detail?ArticleId=" + Id;
                    u += "<br>IOS：ggsj://?id=video-detail?ArticleId=" + Id;
                    break;
                default:  //3 9
                    u = "安卓：ggsj://com.ggsj.ggsj?id=article-detail?ArticleId=" + Id;
                    u += "<br>IOS：ggsj://?id=article-detail?ArticleId=" + Id;
                    break;
            }
            return u;
        }

        /// <summary>
        /// Earth radius in kilometres, which is also the unit of the distance returned.
        /// </summary>
        private double EARTH_RADIUS = 6378.137;
        //计算两点位置的距离，返回两点的距离，单位 千米
        public double GetDistanceNumber(string start, string end)
        {
            // Each argument is "longitude,latitude", in that order. If either point is missing,
            // the method returns 10000000, which sorts after any real distance.
            if (!String.IsNullOrEmpty(start) && !String.IsNullOrEmpty(end))
            {
                string[] startArray = start.Split(',');
                string[] endArray = end.Split(',');

                double lon1 = double.Parse(startArray[0]);
                double lat1 = double.Parse(startArray[1]);
                double lon2 = double.Parse(endArray[0]);
                double lat2 = double.Parse(endArray[1]);

                //转成弧度单位
                double radLat1 = rad(lat1);
                double radLat2 = rad(lat2);

                //纬度差
                double a = radLat1 - radLat2;

                //经度差
                double b = rad(lon1) - rad(lon2);

                // This is the haversine central angle in radians: 2·asin(sqrt(sin²(Δlat/2) + cos
                // lat1·cos lat2·sin²(Δlon/2))).
                double result = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2)));

                // Points one degree of latitude apart on one meridian give an angle of about
                // 0.0174533 rad, and 0.0174533 × 6378.137 ≈ 111.3195 km.
                result = result * EARTH_RADIUS;

                // Rounds to four decimals, so 111.31949 becomes 111.3195.
                result = Math.Round(result * 10000) / 10000;

                return result;
            }
            else
            {
                return 10000000;
            }
        }

        /// <summary>
        /// Converts degrees to radians: 180 becomes π and 90 becomes π/2.
        /// </summary>
        private double rad(double d)
        {
            return d * Math.PI / 180.0;
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        public void AddSysLog(string Id, string Table, string Operation)
        {
            // Id may be a comma-separated list. One SysLog row is added for each entry and all
            // rows are written by a single SaveChanges. An empty or null Id writes nothing.
            if (!String.IsNullOrEmpty(Id))
            {
                string[] arrId = Id.Split(',');
                foreach (string s in arrId)
                {
                    bsdb.SysLog.Add(new BsModels.SysLog
                    {
                        CreateDate = DateTime.Now,
                        CreateMan = SysUserName,
                        Contents = SysUserName + "," + Operation + ",了" + Table + ",Id:" + s
                    });
                }
                bsdb.SaveChanges();
            }
        }

        /// <summary>
        /// Single-id form: adds one row and saves it straight away. The text has the same format as
        /// in the list form.
        /// </summary>
        public void AddSysLog(int Id, string Table, string Operation)
        {
            bsdb.SysLog.Add(new BsModels.SysLog
            {
                CreateDate = DateTime.Now,
                CreateMan = SysUserName,
                Contents = SysUserName + "," + Operation + ",了" + Table + ",Id:" + Id.ToString()
            });
            bsdb.SaveChanges();
        }

        public string DesDecrypt(string content)
        {
            // The value is URL-decoded first, then passed with a fixed key to dbconn.DesDecrypt.
            content = System.Web.HttpUtility.UrlDecode(content);
            return dbconn.DesDecrypt(content, "DES_KEY_PLACEHOLDER");
        }
    }
}
#pragma warning restore 1591

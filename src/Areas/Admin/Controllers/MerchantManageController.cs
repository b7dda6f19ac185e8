/*
 * Serves the merchant side of the admin area: captcha-checked login, logout, a dashboard, a
 * password change and a profile edit. Login stores the merchant's Id as SysId, in the session and
 * in a cookie, and sets the IsLogin flag in the session. Every later action reads SysId back
 * through CurrentMerchantId to pick the merchant's rows, so login must come first. db holds
 * merchants, products and orders, while bsdb supplies role rights for the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;
using Microsoft.AspNetCore.Http;
using MySystem.BsModels;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MerchantManageController : Controller
    {
        public IHttpContextAccessor _accessor;
        /// <summary>
        /// Both contexts are created anew with each controller instance and live as long as it
        /// does.
        /// </summary>
        public MySystem.Models.WebCMSEntities db = new Models.WebCMSEntities();
        public MySystem.BsModels.WebCMSEntities bsdb = new BsModels.WebCMSEntities();

        public MerchantManageController(IHttpContextAccessor accessor)
        {
            _accessor = accessor;
        }

        public IActionResult Index()
        {
            // Only Index checks the IsLogin session flag; any other value, including a missing
            // session, sends the caller to the login page.
            if (function.GetSession(_accessor.HttpContext, "IsLogin") != "1")
            {
                return Redirect("/Admin/MerchantManage/Login");
            }

            ViewBag.SysUserName = function.GetCookie(_accessor.HttpContext, "SysUserName");
            // The full rights dictionary, ordered by Id, goes to the view next to the RightInfo
            // string from login so the view can match them.
            List<RightDic> RightList = bsdb.RightDic.OrderBy(m => m.Id).ToList();
            ViewBag.RightList = RightList;
            ViewBag.SysRealName = function.GetCookie(_accessor.HttpContext, "SysRealName");
            ViewBag.RightInfo = function.GetSession(_accessor.HttpContext, "RightInfo");
            return View();
        }

        private int CurrentMerchantId()
        {
            // The session SysId goes through CheckInt and then int.Parse; if that text is not an
            // integer, int.Parse throws.
            return int.Parse(function.CheckInt(function.GetSession(_accessor.HttpContext, "SysId")));
        }

        public IActionResult Main()
        {
            var SysId = CurrentMerchantId();
            // Both counts are limited to the current merchant, so a merchant sees only its own
            // product and order totals.
            var productCount = db.Products.Count(m => m.MerchantId == SysId);
            var orderCount = db.Orders.Count(m => m.MerchantId == SysId);
            ViewBag.productCount = productCount.ToString();
            ViewBag.orderCount = orderCount.ToString();

            return View();
        }

        public IActionResult Login()
        {
            return View();
        }

        [HttpPost]
        public string Login(string UserName, string Pwd, string CheckCode)
        {
            var msg = "";
            // The captcha is checked before any database work, so a wrong code returns the captcha
            // message whatever the user name and password are.
            if (!HomeController.TakeCheckCode(_accessor.HttpContext, CheckCode))
            {
                msg = "验证码错误!!";
            }
            else
            {
                // The stored LoginPwd is compared with the MD532 hash of the input, so the plain
                // password never reaches the query.
                Pwd = function.MD532(Pwd);
                var data = db.Merchants.FirstOrDefault(m => m.UserName == UserName && m.LoginPwd == Pwd);
                if (data != null)
                {
                    function.WriteCookie(_accessor.HttpContext, "SysUserName", data.UserName);
                    function.WriteCookie(_accessor.HttpContext, "SysRealName", data.Name);
                    function.WriteCookie(_accessor.HttpContext, "SysRealRole", "3");
                    // This local context hides the bsdb field within this method and is disposed
                    // after the session writes.
                    MySystem.BsModels.WebCMSEntities bsdb = new BsModels.WebCMSEntities();
                    // Merchants always get the rights of the role with Id 3, whatever is stored on
                    // the merchant row.
                    var Rdata = bsdb.SysAdminRole.FirstOrDefault(m => m.Id == 3) ?? new BsModels.SysAdminRole();
                    var RightInfo = Rdata.RightInfo;
                    // One right is removed by its comma-wrapped token; for example ",1_1,3_2,4_1,"
                    // becomes ",1_1,4_1,". A list whose first or last entry lacks the outer comma
                    // keeps that entry.
                    RightInfo = RightInfo.Replace(",3_2,", ",");
                    function.WriteSession(_accessor.HttpContext, "RightInfo", RightInfo);
                    var SysId = data.Id.ToString();
                    function.WriteCookie(_accessor.HttpContext, "SysId", SysId);
                    function.WriteSession(_accessor.HttpContext, "SysId", SysId);
                    function.WriteSession(_accessor.HttpContext, "IsLogin", "1");
                    bsdb.Dispose();
                    msg = "success";
                }
                else
                {
                    msg = "用户名或密码错误";
                }
            }
            // The client receives plain text, "success" or a message, rather than a view.
            return msg;
        }

        public void Quit()
        {
            // Each cookie is rewritten empty with -1, and the three session keys are blanked, so
            // Index no longer sees IsLogin as "1".
            function.WriteCookie(_accessor.HttpContext, "SysUserName", "", -1);
            function.WriteCookie(_accessor.HttpContext, "SysRealName", "", -1);
            function.WriteCookie(_accessor.HttpContext, "SysId", "", -1);
            function.WriteCookie(_accessor.HttpContext, "Role", "", -1);
            function.WriteCookie(_accessor.HttpContext, "IsLogin", "", -1);
            function.WriteSession(_accessor.HttpContext, "IsLogin", "");
            function.WriteSession(_accessor.HttpContext, "SysId", "");
            function.WriteSession(_accessor.HttpContext, "RightInfo", "");
            _accessor.HttpContext.Response.Redirect("/Admin/MerchantManage/Login");
        }

        public IActionResult LoginPassword()
        {
            return View();
        }

        /// <summary>
        ///保存商户登录密码
        /// </summary>
        public string LoginPasswordPost(string OldPassword, string NewPassword, string NewPassword2)
        {
            var msg = "";
            var SysId = 0;
            // The checks run in order and the first failing one returns, so an empty old password
            // is reported before a mismatch between the new ones.
            if (string.IsNullOrEmpty(OldPassword))
            {
                msg = "请输入旧密码";
                return msg;
            }
            else if (string.IsNullOrEmpty(NewPassword))
            {
                msg = "请输入新密码";
                return msg;
            }
            else if (string.IsNullOrEmpty(NewPassword2))
            {
                msg = "请确认密码";
                return msg;
            }
            else if (NewPassword != NewPassword2)
            {
                msg = "两次密码输入不一致";
                return msg;
            }
            SysId = CurrentMerchantId();
            var data = db.Merchants.FirstOrDefault(m => m.Id == SysId);
            if (data != null)
            {
                // The old password is hashed with MD5_32 and compared with the stored value; a
                // wrong value returns early and nothing is saved.
                if (function.MD5_32(OldPassword) != data.LoginPwd)
                {
                    msg = "旧密码不正确";
                    return msg;
                }
                data.LoginPwd = function.MD5_32(NewPassword);
                db.SaveChanges();
                msg = "success";
            }
            else
            {
                msg = "修改失败";
            }

            return msg;
        }


        public IActionResult AdminInfo()
        {
            var SysId = CurrentMerchantId();
            // If no row matches SysId, an empty Merchants object is handed to the view instead of
            // null.
            var data = db.Merchants.FirstOrDefault(m => m.Id == SysId) ?? new Models.Merchants();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public string AdminInfoPost(Models.Merchants data)
        {
            var msg = "";
            var SysId = CurrentMerchantId();
            var edata = db.Merchants.FirstOrDefault(m => m.Id == SysId);
            if (edata != null)
            {
                // Only these seven profile fields are copied from the posted model. Id, UserName
                // and LoginPwd on the stored row keep their values whatever the form sends.
                edata.Name = data.Name;
                edata.Phone = data.Phone;
                edata.Areas = data.Areas;
                edata.Address = data.Address;
                edata.BusinessLicense = data.BusinessLicense;
                edata.Logo = data.Logo;
                edata.Principal = data.Principal;
                db.SaveChanges();
                msg = "success";
            }
            else
            {
                msg = "修改失败";
            }

            return msg;
        }
    }
}

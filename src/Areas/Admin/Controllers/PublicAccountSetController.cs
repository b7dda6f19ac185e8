/*
 * Serves the admin area's pages and endpoints for the PublicAccountSet table, whose columns are
 * app, payment, push, SMS and ERP credential fields. The constructor points Library.OtherMySqlConn
 * at the BsSqlConnStr setting before any action runs. Each data action then builds a Dictionary of
 * column names to values and hands it, with the table name, to a new Library.AdminContentOther or
 * AdminContentCustomer helper. Edit treats the table as one settings row, while Delete, Open and
 * Close take comma-separated ids; changing actions write a system log entry through AddSysLog and
 * return the plain string "success".
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PublicAccountSetController : BaseController
    {
        public PublicAccountSetController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting) {
            // This sets the connection string for the current request, so every controller instance
            // sets its own; other requests using Library.OtherMySqlConn are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }

        /// <summary>
        /// Renders the list page; the data and right parameters only feed ViewBag, and rows are
        /// fetched separately by IndexData.
        /// </summary>
        public IActionResult Index(MySystem.BsModels.PublicAccountSet data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Condition starts empty and nothing adds to it here, so the view receives an empty
            // string in ViewBag.Condition.
            string Condition = "";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            return View();
        }

        /// <summary>
        /// Paging defaults to page 1 with 30 rows per page when the query string omits them.
        /// </summary>
        public JsonResult IndexData(MySystem.BsModels.PublicAccountSet data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> Param = new Dictionary<string, string>();
            // The empty Param applies no column filters, so every row is paged in descending Id
            // order; the returned dictionary is serialised as-is for the list grid.
            Dictionary<string, object> Result = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("PublicAccountSet", Param, "Id desc", "False", page, limit);
            return Json(Result);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(MySystem.BsModels.PublicAccountSet data)
        {
            // Only the twelve payment and app fields are sent on insert; every other column is
            // left to the helper and the table.
            Dictionary<string, object> Param = new Dictionary<string, object>();
            Param.Add("AlipayAppId", data.AlipayAppId);
            Param.Add("AlipayPartnerId", data.AlipayPartnerId);
            Param.Add("AlipayPrivateKey", data.AlipayPrivateKey);
            Param.Add("AlipayPublicKey", data.AlipayPublicKey);
            Param.Add("WeChatAppId", data.WeChatAppId);
            Param.Add("WeChatAppSecret", data.WeChatAppSecret);
            Param.Add("WeChatMchId", data.WeChatMchId);
            Param.Add("WeChatPayKey", data.WeChatPayKey);
            Param.Add("WeChatOpenAppId", data.WeChatOpenAppId);
            Param.Add("WeChatOpenAppSecret", data.WeChatOpenAppSecret);
            Param.Add("WeChatMiniAppId", data.WeChatMiniAppId);
            Param.Add("WeChatMiniAppSecret", data.WeChatMiniAppSecret);
            // The new id returned in Lid is not used; the log below records data.Id as bound from
            // the form.
            int Lid = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("PublicAccountSet", Param, 0, true);
            AddSysLog((data.Id).ToString(), "PublicAccountSet", "add");
            bsdb.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Takes the first row of the table rather than looking up Id, and falls back to a
            // blank object so the form always has something to bind when the table is empty.
            MySystem.BsModels.PublicAccountSet data = bsdb.PublicAccountSet.FirstOrDefault() ?? new MySystem.BsModels.PublicAccountSet();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(MySystem.BsModels.PublicAccountSet data)
        {
            // Collects all 32 editable columns; the dictionary keys are the column names passed to
            // the helper, which is why several differ in casing from the model properties
            // (QQAndroidAppId against QqAndroidAppId).
            Dictionary < string, object> Param = new Dictionary<string, object> ();
            Param.Add("AlipayAppId", data.AlipayAppId);
            Param.Add("AlipayPartnerId", data.AlipayPartnerId);
            Param.Add("AlipayPrivateKey", data.AlipayPrivateKey);
            Param.Add("AlipayPublicKey", data.AlipayPublicKey);
            Param.Add("WeChatAppId", data.WeChatAppId);
            Param.Add("WeChatAppSecret", data.WeChatAppSecret);
            Param.Add("WeChatMchId", data.WeChatMchId);
            Param.Add("WeChatPayKey", data.WeChatPayKey);
            Param.Add("WeChatOpenAppId", data.WeChatOpenAppId);
            Param.Add("WeChatOpenAppSecret", data.WeChatOpenAppSecret);
            Param.Add("WeChatMiniAppId", data.WeChatMiniAppId);
            Param.Add("WeChatMiniAppSecret", data.WeChatMiniAppSecret);
            Param.Add("ServerIp", data.ServerIp);
            Param.Add("QQAndroidAppId", data.QqAndroidAppId);
            Param.Add("QQAndroidAppKey", data.QqAndroidAppKey);
            Param.Add("QQIosAppId", data.QqIosAppId);
            Param.Add("QQIosAppKey", data.QqIosAppKey);
            Param.Add("AliyunAccessKeyID", data.AliyunAccessKeyId);
            Param.Add("AliyunAccessKeySecret", data.AliyunAccessKeySecret);
            Param.Add("AliyunPushAndroidAppId", data.AliyunPushAndroidAppId);
            Param.Add("AliyunPushAndroidAppSecret", data.AliyunPushAndroidAppSecret);
            Param.Add("AliyunPushIosAppId", data.AliyunPushIosAppId);
            Param.Add("AliyunPushIosAppSecret", data.AliyunPushIosAppSecret);
            Param.Add("MobAppKey", data.MobAppKey);
            Param.Add("MobAppSecret", data.MobAppSecret);
            Param.Add("MeiQiaAppKey", data.MeiQiaAppKey);
            Param.Add("ErpApiUrl", data.ErpApiUrl);
            Param.Add("ErpAppCode", data.ErpAppCode);
            Param.Add("SmsApiUserId", data.SmsApiUserId);
            Param.Add("SmsApiPwd", data.SmsApiPwd);
            Param.Add("SmsApiSign", data.SmsApiSign);
            Param.Add("SmsApiDefaultTemplate", data.SmsApiDefaultTemplate);
            // Checks only whether any row exists, keeping the table to a single settings record:
            // the first save inserts, later saves update.
            MySystem.BsModels.PublicAccountSet SData = bsdb.PublicAccountSet.FirstOrDefault();
            if (SData == null) {
                // This path uses AdminContentCustomer rather than AdminContentOther and logs the
                // action as "add".
                int Lid = new Library.AdminContentCustomer(_accessor.HttpContext, PublicFunction.BsTables).Add("PublicAccountSet", Param, 0);
                AddSysLog((data.Id).ToString(), "PublicAccountSet", "add");
            }
            else
            {
                // Updates the row whose id came back from the form, so the edit page must post the
                // loaded row's Id.
                new Library.AdminContentCustomer(_accessor.HttpContext, PublicFunction.BsTables).Edit("PublicAccountSet", Param, data.Id);
                AddSysLog((data.Id).ToString(), "PublicAccountSet", "update");
            }
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list, for example "3,7", which deletes row 3 and then row 7.
            string[] Ids = Id.Split(new char[] { ',' });
            // The log entry is written before the loop, so it exists even if a later id fails to
            // parse.
            AddSysLog(Id, "PublicAccountSet", "del");
            foreach (string item in Ids)
            {
                // Int32.Parse throws FormatException on any non-numeric or empty part, such as the
                // trailing empty item in "3,", which stops the loop partway.
                int tid = Int32.Parse(item);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Delete("PublicAccountSet", tid);
            }
            bsdb.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] Ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "PublicAccountSet", "open");
            foreach (string item in Ids)
            {
                int tid = Int32.Parse(item);
                Dictionary<string, object> Param = new Dictionary<string, object>();
                // Open sets Status to 1 for each listed id, one Edit call per id.
                Param.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("PublicAccountSet", Param, tid);
            }
            bsdb.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] Ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "PublicAccountSet", "close");
            foreach (string item in Ids)
            {
                int tid = Int32.Parse(item);
                Dictionary<string, object> Param = new Dictionary<string, object>();
                // Close is the mirror of Open, setting Status to 0.
                Param.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("PublicAccountSet", Param, tid);
            }
            bsdb.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // The helper takes the new sort value before the row id, the reverse of this method's
            // parameter order.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("PublicAccountSet", Sort, Id);
            AddSysLog((Id).ToString(), "PublicAccountSet", "sort");
            return "success";
        }
    }
}

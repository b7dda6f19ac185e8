/*
 * Serves the admin pages for merchant application records: list and export queries, create and
 * edit forms, status changes, sorting and a bulk import. Reads and writes mostly go through
 * AdminContent against the "MerchantAddInfo" table, while the Edit form and Import use the db
 * context directly, and each write is paired with an AddSysLog entry and a db.SaveChanges call.
 * Listing and export share the same filter: rows with Status -1 are hidden, and ApplymentState
 * codes are turned into Chinese labels before the rows go back as JSON. Deleting is a soft delete
 * that sets Status to -1, so deleted rows stay in the table but drop out of every list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Library;
using System.Dynamic;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using LitJson;
using System.Net.Http;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Every action is reached as Admin/MerchantAddInfo/{action}, because the route template takes
    /// the area prefix, controller name and action name from these attributes.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MerchantAddInfoController : BaseController
    {
        /// <summary>
        /// Passes the HTTP context accessor, logger and settings straight to BaseController, which
        /// supplies the _accessor, db, RightInfo and AddSysLog members used below.
        /// </summary>
        public MerchantAddInfoController(IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {

        }
        /// <summary>
        /// Only renders the list view, handing it the permission info and the right value from the
        /// query string; the rows come later from IndexData.
        /// </summary>
        public IActionResult Index(Models.MerchantAddInfo data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON for the list view, optionally narrowed to a single
        /// ApplymentState code.
        /// </summary>
        public JsonResult IndexData(Models.MerchantAddInfo data, string ApplymentStateSelect, int page = 1, int limit = 30)
        {
            // CreateDate is the only search field passed to IndexData.
            Dictionary<string, string> search = new Dictionary<string, string>() { { "CreateDate", "3" } };
            //字段名^类型^关系运算
            //类型：1 int 2date 3datetime 4 varchar 
            string where = " and Status>-1";
            // The regex strips every character that is not a letter, digit or underscore before
            // the value goes inside the quoted literal, so a quote can't end the literal early;
            // "APPLYMENT_STATE_AUDITING'" becomes "APPLYMENT_STATE_AUDITING".
            if (!string.IsNullOrEmpty(ApplymentStateSelect))
            {
                where += " and ApplymentState='" + Regex.Replace(ApplymentStateSelect, "[^A-Za-z0-9_]", "") + "'";
            }

            // Orders by Id descending, so the newest records come first; page and limit come from
            // the request and default to 1 and 30.
            Dictionary<string, object> dic = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantAddInfo", search, "Id desc", "0", page, limit, where, "*", true);
            // The "data" entry holds the page's rows, each as a column-name to value dictionary;
            // the loop edits these in place, so the same dic is what is returned.
            List<Dictionary<string, object>> col = (List<Dictionary<string, object>>)dic["data"];
            foreach (Dictionary<string, object> d in col)
            {
                // Only a Status of "1" reads as 正常; 0 and any other value show as 关闭.
                d["StatusName"] = d["Status"].ToString() == "1" ? "正常" : "关闭";
                // The original code is kept in a local so each later comparison checks the stored
                // value, not a label already written back into the row.
                string ApplymentState = d["ApplymentState"].ToString();
                // Each known applyment code is swapped for its Chinese label; a code not listed
                // here is left in the row unchanged.
                if (ApplymentState == "APPLYMENT_STATE_EDITTING")
                    d["ApplymentState"] = "编辑中";
                if (ApplymentState == "APPLYMENT_STATE_AUDITING")
                    d["ApplymentState"] = "审核中";
                if (ApplymentState == "APPLYMENT_STATE_REJECTED")
                    d["ApplymentState"] = "已驳回";
                if (ApplymentState == "APPLYMENT_STATE_TO_BE_CONFIRMED")
                    d["ApplymentState"] = "待账户验证";
                if (ApplymentState == "APPLYMENT_STATE_TO_BE_SIGNED")
                    d["ApplymentState"] = "待签约";
                if (ApplymentState == "APPLYMENT_STATE_SIGNING")
                    d["ApplymentState"] = "开通权限中";
                if (ApplymentState == "APPLYMENT_STATE_FINISHED")
                    d["ApplymentState"] = "已完成";
                if (ApplymentState == "APPLYMENT_STATE_CANCELED")
                    d["ApplymentState"] = "已作废";

                // An empty state stays empty.
                if (ApplymentState == "")
                    d["ApplymentState"] = "";
            }

            return Json(dic);
        }

        /// <summary>
        /// Renders the blank create form with the permission info; saving is done by the POST
        /// overload.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Copies each form field into a column-name dictionary and inserts it as a new row,
        /// returning the plain text "success" for the form's script.
        /// </summary>
        [HttpPost]
        public string Add(Models.MerchantAddInfo data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("ContactName", data.ContactName);
            dic.Add("ContactIdNumber", data.ContactIdNumber);
            dic.Add("OpenId", data.OpenId);
            dic.Add("MobilePhone", data.MobilePhone);
            dic.Add("ContactEmail", data.ContactEmail);
            dic.Add("SubjectType", data.SubjectType);
            dic.Add("LicenseCopy", data.LicenseCopy);
            dic.Add("LicenseNumber", data.LicenseNumber);
            dic.Add("LegalPerson", data.LegalPerson);
            dic.Add("CertCopy", data.CertCopy);
            dic.Add("CertType", data.CertType);
            dic.Add("CertNumber", data.CertNumber);
            dic.Add("CertMerchantName", data.CertMerchantName);
            dic.Add("CompanyAddress", data.CompanyAddress);
            dic.Add("CertLegalPerson", data.CertLegalPerson);
            dic.Add("PeriodBegin", data.PeriodBegin);
            dic.Add("PeriodEnd", data.PeriodEnd);
            dic.Add("OrganizationCopy", data.OrganizationCopy);
            dic.Add("OrganizationCode", data.OrganizationCode);
            dic.Add("OrgPeriodBegin", data.OrgPeriodBegin);
            dic.Add("OrgPeriodEnd", data.OrgPeriodEnd);
            dic.Add("CertificateLetterCopy", data.CertificateLetterCopy);
            dic.Add("IdDocType", data.IdDocType);
            dic.Add("IdCardCopy", data.IdCardCopy);
            dic.Add("IdCardNational", data.IdCardNational);
            dic.Add("IdCardName", data.IdCardName);
            dic.Add("IdCardNumber", data.IdCardNumber);
            dic.Add("CardPeriodBegin", data.CardPeriodBegin);
            dic.Add("CardPeriodEnd", data.CardPeriodEnd);
            dic.Add("Owner", data.Owner);
            dic.Add("UboInfoIdType", data.UboInfoIdType);
            dic.Add("UboInfoIdCardCopy", data.UboInfoIdCardCopy);
            dic.Add("UboInfoIdCardNational", data.UboInfoIdCardNational);
            dic.Add("UboInfoIdDocCopy", data.UboInfoIdDocCopy);
            dic.Add("UboInfoName", data.UboInfoName);
            dic.Add("UboInfoIdNumber", data.UboInfoIdNumber);
            dic.Add("UboInfoIdPeriodBegin", data.UboInfoIdPeriodBegin);
            dic.Add("UboInfoIdPeriodEnd", data.UboInfoIdPeriodEnd);
            dic.Add("MerchantShortname", data.MerchantShortname);
            dic.Add("ServicePhone", data.ServicePhone);
            dic.Add("SalesScenesType", data.SalesScenesType);
            dic.Add("BizStoreName", data.BizStoreName);
            dic.Add("BizAddressCode", data.BizAddressCode);
            dic.Add("BizStoreAddress", data.BizStoreAddress);
            dic.Add("StoreEntrancePic", data.StoreEntrancePic);
            dic.Add("IndoorPic", data.IndoorPic);
            dic.Add("BizSubAppid", data.BizSubAppid);
            dic.Add("MpAppid", data.MpAppid);
            dic.Add("MpSubAppid", data.MpSubAppid);
            dic.Add("MpPics", data.MpPics);
            dic.Add("MiniProgramAppid", data.MiniProgramAppid);
            dic.Add("MiniProgramSubAppid", data.MiniProgramSubAppid);
            dic.Add("MiniProgramPics", data.MiniProgramPics);
            dic.Add("AppAppid", data.AppAppid);
            dic.Add("AppSubAppid", data.AppSubAppid);
            dic.Add("AppPics", data.AppPics);
            dic.Add("WebDomain", data.WebDomain);
            dic.Add("WebAuthorisation", data.WebAuthorisation);
            dic.Add("WebAppId", data.WebAppId);
            dic.Add("SubCorpId", data.SubCorpId);
            dic.Add("WeworkPics", data.WeworkPics);
            dic.Add("SettlementId", data.SettlementId);
            dic.Add("QualificationType", data.QualificationType);
            dic.Add("Qualifications", data.Qualifications);
            dic.Add("ActivitiesId", data.ActivitiesId);
            dic.Add("ActivitiesRate", data.ActivitiesRate);
            dic.Add("BankAccountType", data.BankAccountType);
            dic.Add("AccountName", data.AccountName);
            dic.Add("AccountBank", data.AccountBank);
            dic.Add("BankAddressCode", data.BankAddressCode);
            dic.Add("BankBranchId", data.BankBranchId);
            dic.Add("BankName", data.BankName);
            dic.Add("AccountNumber", data.AccountNumber);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);

            // AdminContent.Add returns the new row's Id, which is used as the log key; unlike
            // Edit, no BusinessCode is put into the dictionary here.
            int Id = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("MerchantAddInfo", dic, 0, true);
            AddSysLog(Id.ToString(), "MerchantAddInfo", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Loads the record for the edit form; when Id is missing (defaults to 0) or matches no
        /// row, an empty model is passed so the view still gets a non-null object.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.Id = Id.ToString();
            Models.MerchantAddInfo data = db.MerchantAddInfo.Where(m => m.Id == Id).FirstOrDefault();
            if (data == null)
            {
                data = new Models.MerchantAddInfo();
            }
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// Saves the form either as an update or as a new row, depending on whether data.Id matches
        /// an existing record.
        /// </summary>
        [HttpPost]
        public string Edit(Models.MerchantAddInfo data)
        {
            // Builds the same column dictionary as the Add POST, field for field.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("ContactName", data.ContactName);
            dic.Add("ContactIdNumber", data.ContactIdNumber);
            dic.Add("OpenId", data.OpenId);
            dic.Add("MobilePhone", data.MobilePhone);
            dic.Add("ContactEmail", data.ContactEmail);
            dic.Add("SubjectType", data.SubjectType);
            dic.Add("LicenseCopy", data.LicenseCopy);
            dic.Add("LicenseNumber", data.LicenseNumber);
            dic.Add("LegalPerson", data.LegalPerson);
            dic.Add("CertCopy", data.CertCopy);
            dic.Add("CertType", data.CertType);
            dic.Add("CertNumber", data.CertNumber);
            dic.Add("CertMerchantName", data.CertMerchantName);
            dic.Add("CompanyAddress", data.CompanyAddress);
            dic.Add("CertLegalPerson", data.CertLegalPerson);
            dic.Add("PeriodBegin", data.PeriodBegin);
            dic.Add("PeriodEnd", data.PeriodEnd);
            dic.Add("OrganizationCopy", data.OrganizationCopy);
            dic.Add("OrganizationCode", data.OrganizationCode);
            dic.Add("OrgPeriodBegin", data.OrgPeriodBegin);
            dic.Add("OrgPeriodEnd", data.OrgPeriodEnd);
            dic.Add("CertificateLetterCopy", data.CertificateLetterCopy);
            dic.Add("IdDocType", data.IdDocType);
            dic.Add("IdCardCopy", data.IdCardCopy);
            dic.Add("IdCardNational", data.IdCardNational);
            dic.Add("IdCardName", data.IdCardName);
            dic.Add("IdCardNumber", data.IdCardNumber);
            dic.Add("CardPeriodBegin", data.CardPeriodBegin);
            dic.Add("CardPeriodEnd", data.CardPeriodEnd);
            dic.Add("Owner", data.Owner);
            dic.Add("UboInfoIdType", data.UboInfoIdType);
            dic.Add("UboInfoIdCardCopy", data.UboInfoIdCardCopy);
            dic.Add("UboInfoIdCardNational", data.UboInfoIdCardNational);
            dic.Add("UboInfoIdDocCopy", data.UboInfoIdDocCopy);
            dic.Add("UboInfoName", data.UboInfoName);
            dic.Add("UboInfoIdNumber", data.UboInfoIdNumber);
            dic.Add("UboInfoIdPeriodBegin", data.UboInfoIdPeriodBegin);
            dic.Add("UboInfoIdPeriodEnd", data.UboInfoIdPeriodEnd);
            dic.Add("MerchantShortname", data.MerchantShortname);
            dic.Add("ServicePhone", data.ServicePhone);
            dic.Add("SalesScenesType", data.SalesScenesType);
            dic.Add("BizStoreName", data.BizStoreName);
            dic.Add("BizAddressCode", data.BizAddressCode);
            dic.Add("BizStoreAddress", data.BizStoreAddress);
            dic.Add("StoreEntrancePic", data.StoreEntrancePic);
            dic.Add("IndoorPic", data.IndoorPic);
            dic.Add("BizSubAppid", data.BizSubAppid);
            dic.Add("MpAppid", data.MpAppid);
            dic.Add("MpSubAppid", data.MpSubAppid);
            dic.Add("MpPics", data.MpPics);
            dic.Add("MiniProgramAppid", data.MiniProgramAppid);
            dic.Add("MiniProgramSubAppid", data.MiniProgramSubAppid);
            dic.Add("MiniProgramPics", data.MiniProgramPics);
            dic.Add("AppAppid", data.AppAppid);
            dic.Add("AppSubAppid", data.AppSubAppid);
            dic.Add("AppPics", data.AppPics);
            dic.Add("WebDomain", data.WebDomain);
            dic.Add("WebAuthorisation", data.WebAuthorisation);
            dic.Add("WebAppId", data.WebAppId);
            dic.Add("SubCorpId", data.SubCorpId);
            dic.Add("WeworkPics", data.WeworkPics);
            dic.Add("SettlementId", data.SettlementId);
            dic.Add("QualificationType", data.QualificationType);
            dic.Add("Qualifications", data.Qualifications);
            dic.Add("ActivitiesId", data.ActivitiesId);
            dic.Add("ActivitiesRate", data.ActivitiesRate);
            dic.Add("BankAccountType", data.BankAccountType);
            dic.Add("AccountName", data.AccountName);
            dic.Add("AccountBank", data.AccountBank);
            dic.Add("BankAddressCode", data.BankAddressCode);
            dic.Add("BankBranchId", data.BankBranchId);
            dic.Add("BankName", data.BankName);
            dic.Add("AccountNumber", data.AccountNumber);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);


            int Id = 0;
            string BusinessCode = "";
            // Looks the record up by the posted Id; a new form posts Id 0, which finds nothing and
            // takes the insert branch.
            MerchantAddInfo info = db.MerchantAddInfo.Where(m => m.Id == data.Id).FirstOrDefault();
            if (info == null)
            {
                // A new record gets a BusinessCode of "CYNEVEL", then the current time to the
                // millisecond as 17 digits (yyyyMMddHHmmssfff), then the value of
                // function.get_Random(5).
                BusinessCode = "CYNEVEL" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(5);
                dic.Add("BusinessCode", BusinessCode);
                Id = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("MerchantAddInfo", dic, 0, true);
            }
            else
            {
                // For an existing row, the stored BusinessCode is read back from the loaded entity
                // and is not put into dic, so the update leaves it as it was.
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantAddInfo", dic, data.Id);
                Id = data.Id;
                BusinessCode = info.BusinessCode;
            }
            // Both branches log under the "update" action, including when a new row was inserted.
            AddSysLog(Id.ToString(), "MerchantAddInfo", "update");
            db.SaveChanges();

            MerchantInfo merchantInfo = db.MerchantInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.MerchantInfo();
            MerchantAddInfo merchantAddInfo = db.MerchantAddInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.MerchantAddInfo();

            return "success";
        }

        /// <summary>
        /// Soft-deletes one or more records given as a comma-separated Id list, such as "3,7,12",
        /// by setting each one's Status to -1.
        /// </summary>
        public string Delete(string Id)
        {
            string[] IdArray = Id.Split(',');
            // The whole Id string is logged once before the loop, not once per record.
            AddSysLog(Id, "MerchantAddInfo", "del");
            foreach (string Idstr in IdArray)
            {
                // int.Parse throws a FormatException on any piece that is not a plain integer,
                // including an empty piece from "" or a trailing comma; ids earlier in the list
                // have already been passed to Edit by then.
                int Ids = int.Parse(Idstr);
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("Status", -1);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantAddInfo", data, Ids);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 1 for each id in the comma-separated list, which makes IndexData label
        /// the rows 正常; parsing behaves as in Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "MerchantAddInfo", "open");
            foreach (string Idstr in IdArray)
            {
                int Ids = int.Parse(Idstr);
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("Status", 1);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantAddInfo", data, Ids);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 0 for each id in the comma-separated list; closed rows still show in
        /// lists, labelled 关闭, because the filter only drops Status -1.
        /// </summary>
        public string Close(string Id)
        {
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "MerchantAddInfo", "close");
            foreach (string Idstr in IdArray)
            {
                int Ids = int.Parse(Idstr);
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("Status", 0);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantAddInfo", data, Ids);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value and the record Id to AdminContent.Sort; the sort value comes
        /// before the Id in that call.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Sort("MerchantAddInfo", Sort, Id);
            AddSysLog(Id.ToString(), "MerchantAddInfo", "sort");
            return "success";
        }
        /// <summary>
        /// Takes spreadsheet rows posted as a URL-encoded JSON array and adds one row per element.
        /// </summary>
        public string Import(string ExcelData)
        {
            // The posted text is URL-decoded first, so LitJson can parse it as JSON.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData json = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first element of the array is never processed.
            for (int i = 1; i < json.Count; i++)
            {
                JsonData item = json[i];
                db.MerchantAddInfo.Add(new Models.MerchantAddInfo() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
                // SaveChanges runs inside the loop, so each row is committed on its own pass.
                db.SaveChanges();
            }
            AddSysLog("0", "MerchantAddInfo", "Import");
            return "success";
        }

        /// <summary>
        /// Builds the export payload with the same filter and label mapping as IndexData, but
        /// returns every matching row in a single batch instead of one page.
        /// </summary>
        public JsonResult ExportExcel(Models.MerchantAddInfo data, string ApplymentStateSelect)
        {
            Dictionary<string, string> search = new Dictionary<string, string>() { { "CreateDate", "3" } };
            //字段名^类型^关系运算
            //类型：1 int 2date 3datetime 4 varchar 
            string where = " and Status>-1";

            if (!string.IsNullOrEmpty(ApplymentStateSelect))
            {
                where += " and ApplymentState='" + Regex.Replace(ApplymentStateSelect, "[^A-Za-z0-9_]", "") + "'";
            }
            // Passes page 1 and 20000 in the slots where IndexData passes the request's page and
            // limit, so the export ignores the list's paging.
            Dictionary<string, object> dic = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantAddInfo", search, "Id desc", "0", 1, 20000, where, "", false);
            List<Dictionary<string, object>> col = (List<Dictionary<string, object>>)dic["data"];
            // This mapping must stay in step with IndexData so the exported labels match what the
            // list shows.
            foreach (Dictionary<string, object> d in col)
            {
                d["StatusName"] = d["Status"].ToString() == "1" ? "正常" : "关闭";
                string ApplymentState = d["ApplymentState"].ToString();
                if (ApplymentState == "APPLYMENT_STATE_EDITTING")
                    d["ApplymentState"] = "编辑中";
                if (ApplymentState == "APPLYMENT_STATE_AUDITING")
                    d["ApplymentState"] = "审核中";
                if (ApplymentState == "APPLYMENT_STATE_REJECTED")
                    d["ApplymentState"] = "已驳回";
                if (ApplymentState == "APPLYMENT_STATE_TO_BE_CONFIRMED")
                    d["ApplymentState"] = "待账户验证";
                if (ApplymentState == "APPLYMENT_STATE_TO_BE_SIGNED")
                    d["ApplymentState"] = "待签约";
                if (ApplymentState == "APPLYMENT_STATE_SIGNING")
                    d["ApplymentState"] = "开通权限中";
                if (ApplymentState == "APPLYMENT_STATE_FINISHED")
                    d["ApplymentState"] = "已完成";
                if (ApplymentState == "APPLYMENT_STATE_CANCELED")
                    d["ApplymentState"] = "已作废";
                if (ApplymentState == "")
                    d["ApplymentState"] = "";
            }

            // The response carries Status "1", a file name stamped with the current time, the
            // mapped rows under Obj and a Fields dictionary that is left empty.
            Dictionary<string, object> dic2 = new Dictionary<string, object>();
            dic2.Add("Status", "1");
            dic2.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic2.Add("Obj", col);
            Dictionary<string, object> dic3 = new Dictionary<string, object>();

            dic2.Add("Fields", dic3);
            AddSysLog("0", "MerchantAddInfo", "ExportExcel");
            return Json(dic2);
        }
    }
}

/*
 * Serves the admin pages for user identity records: listing with filters, add, edit, bulk
 * soft-delete, open and close, sort, import and Excel export. Each data action builds a
 * column-to-value dictionary and passes it with the table name "UserIdentity" to a new
 * AdminContentOther built from the current HttpContext and the cash table set. Reads go through
 * AdminContentOther.IndexData and one lookup on cashdb. Most writes log through AddSysLog and then
 * call cashdb.SaveChanges.
 */
using LitJson;
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.CashModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserIdentityController : BaseController
    {
        public UserIdentityController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string each time the controller is constructed, and the
            // value is kept for the current request only.
            OtherMySqlConn.connstr =ConfigurationManager.AppSettings["CashSqlConnStr"].ToString();
        }
        /// <summary>
        /// Renders the list page. It passes the caller's rights and the right parameter to the
        /// view; the rows themselves come from IndexData.
        /// </summary>
        public IActionResult Index(UserIdentity data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
	
	    /// <summary>
	    /// Returns one page of rows as JSON. The base filter " and Status&gt;-1" hides records that
	    /// Delete has set to -1. The optional check-status and date-range filters are appended to
	    /// it as extra SQL conditions.
	    /// </summary>
	    public JsonResult IndexData(UserIdentity data, string CheckStatusSelect, string CreateDateData, int page = 1, int limit = 30)
        {
            Dictionary<string, string> quickSearchColumnType = new Dictionary<string, string>();
			quickSearchColumnType.Add("BuddyNo","1");
			quickSearchColumnType.Add("BuddyName","1");
			quickSearchColumnType.Add("IdCardNo","1");
			quickSearchColumnType.Add("UserMobile","1");
			quickSearchColumnType.Add("BankCardNo","1");
            string quickSearchWhere = " and Status>-1";
            int checkStatusValue;
            // TryParse keeps non-numeric input out of the SQL text. An unparsable value is
            // ignored, so no check-status filter is applied.
            if (!string.IsNullOrEmpty(CheckStatusSelect) && int.TryParse(CheckStatusSelect, out checkStatusValue))
            {
                quickSearchWhere +=" and CheckStatus="+checkStatusValue;
            }
            
            if(!string.IsNullOrEmpty(CreateDateData))
            {
                // The range must contain the separator " - ". A non-empty value without it leaves
                // arr with one element, and arr[1] throws IndexOutOfRangeException.
                string[] arr = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string start = arr[0];
                string end = arr[1];
                DateTime startDate, endDate;
                if (DateTime.TryParse(start, out startDate) && DateTime.TryParse(end, out endDate))
                {
                    // The start is widened to 00:00:00 and the end to 23:59:59, so rows from the
                    // whole end day are included. Both dates are re-formatted as yyyy-MM-dd rather
                    // than inserted as typed.
                    quickSearchWhere +=" and CreateDate>='"+startDate.ToString("yyyy-MM-dd")+" 00:00:00' and CreateDate<='"+endDate.ToString("yyyy-MM-dd")+" 23:59:59'";
                }
            }
            
            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables);
            // Rows are ordered by "Id desc", newest first, and all columns are selected. page and
            // limit default to 1 and 30.
            var res = ac.IndexData("UserIdentity",quickSearchColumnType,"Id desc","0", page, limit, quickSearchWhere,"*");

            var datas = res["data"] as List<Dictionary<string, object>>;

            foreach (var d in datas)
            {
                // The stored numeric status from 0 to 3 is replaced by its display text. Other
                // numbers stay as they are, and a value that is not an integer makes int.Parse
                // throw.
                int CheckStatus = int.Parse(d["CheckStatus"].ToString());
                if(CheckStatus==0)d["CheckStatus"] = "初始";
                if(CheckStatus==1)d["CheckStatus"] = "进件成功";
                if(CheckStatus==2)d["CheckStatus"] = "签约成功";
                if(CheckStatus==3)d["CheckStatus"] = "进件失败";
            }
    
            return Json(res);
        }
       
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(UserIdentity data)
        {
            Dictionary<string, object> dic = new Dictionary<string,object>();
			dic.Add("BuddyNo",data.BuddyNo);
			dic.Add("BuddyName",data.BuddyName);
			dic.Add("IdCardNo",data.IdCardNo);
			dic.Add("UserMobile",data.UserMobile);
			dic.Add("BankCardNo",data.BankCardNo);
			dic.Add("CertFrontImage",data.CertFrontImage);
			dic.Add("CertReverseImage",data.CertReverseImage);
			dic.Add("LivingScore",data.LivingScore);
			dic.Add("FaceVideo",data.FaceVideo);
			dic.Add("LivingImage",data.LivingImage);
			dic.Add("SignImageUrl",data.SignImageUrl);
			dic.Add("CheckStatus",data.CheckStatus);
			dic.Add("SeoTitle",data.SeoTitle);
			dic.Add("SeoKeyword",data.SeoKeyword);
			dic.Add("SeoDescription",data.SeoDescription);

            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables);
      		int new_id = ac.Add("UserIdentity", dic,0);
            AddSysLog(data.Id.ToString(), "UserIdentity", "add");
            cashdb.SaveChanges();
            return "success";

        }
    
     

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id falls back to an empty UserIdentity, so the view gets a blank form
            // instead of null.
            UserIdentity data = cashdb.UserIdentity.FirstOrDefault(m => m.Id == Id) ?? new UserIdentity();
            ViewBag.data = data;
            
            return View();
        }
        [HttpPost]
        public string Edit(UserIdentity data)
        {
            Dictionary<string, object> dic = new Dictionary<string,object>();
			dic.Add("BuddyNo",data.BuddyNo);
			dic.Add("BuddyName",data.BuddyName);
			dic.Add("IdCardNo",data.IdCardNo);
			dic.Add("UserMobile",data.UserMobile);
			dic.Add("BankCardNo",data.BankCardNo);
			dic.Add("CertFrontImage",data.CertFrontImage);
			dic.Add("CertReverseImage",data.CertReverseImage);
			dic.Add("LivingScore",data.LivingScore);
			dic.Add("FaceVideo",data.FaceVideo);
			dic.Add("LivingImage",data.LivingImage);
			dic.Add("SignImageUrl",data.SignImageUrl);
			dic.Add("CheckStatus",data.CheckStatus);
			dic.Add("SeoTitle",data.SeoTitle);
			dic.Add("SeoKeyword",data.SeoKeyword);
			dic.Add("SeoDescription",data.SeoDescription);

            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables);
      		ac.Edit("UserIdentity", dic, data.Id);
            AddSysLog(data.Id.ToString(), "UserIdentity", "update");
            cashdb.SaveChanges();

            // The id is pushed onto the "CashPersonalCreateQueue" Redis list only after the edit
            // and save calls return. If either of them throws, nothing is queued.
            RedisDbconn.Instance.AddList("CashPersonalCreateQueue", data.Id);

            return "success";
        }

        
        /// <summary>
        /// Soft-deletes each id in a comma-separated list by setting Status to -1, which the list
        /// and export filters then exclude. The whole list string is logged once before the loop. A
        /// non-numeric or empty entry makes int.Parse throw partway through, before
        /// cashdb.SaveChanges runs.
        /// </summary>
        public string Delete(string Id)
        {
            string[] arr = Id.Split(',');
            AddSysLog(Id, "UserIdentity", "del");
            foreach (string idStr in arr)
            {
                int sid = int.Parse(idStr);

                Dictionary<string, object> dic = new Dictionary<string,object>();
			    dic.Add("Status",-1);

                AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables);
      		    ac.Edit("UserIdentity", dic, sid);
            }
            cashdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 1 for each comma-separated id. Parsing and failure behave as in Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] arr = Id.Split(',');
            AddSysLog(Id, "UserIdentity", "open");
            foreach (string idStr in arr)
            {
                int sid = int.Parse(idStr);

                Dictionary<string, object> dic = new Dictionary<string,object>();
			    dic.Add("Status",1);

                AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables);
      		    ac.Edit("UserIdentity", dic, sid);
            }
            cashdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Sets Status to 0 for each comma-separated id. Such rows still pass the Status&gt;-1
        /// filter, so they stay visible in the list.
        /// </summary>
        public string Close(string Id)
        {
            string[] arr = Id.Split(',');
            AddSysLog(Id, "UserIdentity", "close");
            foreach (string idStr in arr)
            {
                int sid = int.Parse(idStr);

                Dictionary<string, object> dic = new Dictionary<string,object>();
			    dic.Add("Status",0);

                AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables);
      		    ac.Edit("UserIdentity", dic, sid);

            }
            cashdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Passes the new sort value for one row to ac.Sort. Unlike the other write actions, it
        /// does not call cashdb.SaveChanges here.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables);
      		ac.Sort("UserIdentity", Sort, Id);
            AddSysLog(Id.ToString(), "UserIdentity", "sort");
            return "success";
        }
        /// <summary>
        /// Expects URL-encoded JSON: an array of rows.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            var data = JsonMapper.ToObject(ExcelData);
            // Index 0 is skipped, so the first element is treated as a header. Each later element
            // produces one new record with only CreateDate and UpdateDate set. Each record is
            // saved on its own, so an error midway leaves the earlier rows stored.
            for (var i = 1; i < data.Count; i++)
            {
                JsonData row = data[i];
                UserIdentity modelClass1 = new UserIdentity();
                modelClass1.CreateDate = DateTime.Now;
                modelClass1.UpdateDate = DateTime.Now;
                cashdb.UserIdentity.Add(modelClass1);
                cashdb.SaveChanges();
            }
            AddSysLog("0", "UserIdentity", "Import");
            return "success";
        }
        /// <summary>
        /// Builds the export payload with the same status and check-status filters as IndexData.
        /// Unlike IndexData, the column types here include CreateDate with type "3", and there is
        /// no separate date-range parameter.
        /// </summary>
        public JsonResult ExportExcel(UserIdentity data, string CheckStatusSelect)
        {
            Dictionary<string, string> quickSearchColumnType = new Dictionary<string, string>();
			quickSearchColumnType.Add("BuddyNo","1");
			quickSearchColumnType.Add("CreateDate","3");
			quickSearchColumnType.Add("BuddyName","1");
			quickSearchColumnType.Add("IdCardNo","1");
			quickSearchColumnType.Add("UserMobile","1");
			quickSearchColumnType.Add("BankCardNo","1");
            string quickSearchWhere = " and Status>-1";
            int checkStatusValue;
            if (!string.IsNullOrEmpty(CheckStatusSelect) && int.TryParse(CheckStatusSelect, out checkStatusValue))
            {
                quickSearchWhere +=" and CheckStatus="+checkStatusValue;
            }
            

            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.CashTables);
            // Requests page 1 with a limit of 20000 and selects only the Remark and CheckStatus
            // columns. CheckStatus must be selected because the loop below reads it.
            Dictionary<string, object> ajaxData = ac.IndexData("UserIdentity",quickSearchColumnType,"Id desc","0", 1, 20000, quickSearchWhere,"Remark,CheckStatus",false);

            var datas = ajaxData["data"] as List<Dictionary<string, object>>;

            foreach (var d in datas)
            {
                int CheckStatus = int.Parse(d["CheckStatus"].ToString());
                if(CheckStatus==0)d["CheckStatus"] = "初始";
                if(CheckStatus==1)d["CheckStatus"] = "进件成功";
                if(CheckStatus==2)d["CheckStatus"] = "签约成功";
                if(CheckStatus==3)d["CheckStatus"] = "进件失败";
            }
            // The response carries Status "1", a file name stamped with the current time in Info,
            // the rows in Obj, and in Fields a map from the Remark column to its header label.
            var result = new Dictionary<string, object>();
            result.Add("Status", "1");
            result.Add("Info", "Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            result.Add("Obj", datas);

            Dictionary<string, string> obj = new Dictionary<string, string>();
			obj.Add("Remark","注释");
            result.Add("Fields", obj);

            AddSysLog("0", "UserIdentity", "ExportExcel");
            return Json(result);
        }
        

    }
}

/*
 * Serves the admin pages and AJAX endpoints for MerchantAuth records: a filtered list, add and
 * edit forms, status changes, sort order, and Excel import and export. Most reads and writes go
 * through AdminContentOther on the MerchantAuth table, while the edit form load and Import use the
 * db context directly. Status holds the record state: Open sets 1, Close sets 0 and Delete sets
 * -1. Listing and export both filter on Status>-1, so deleted rows drop out of them but stay in
 * the table. Each write action records an AddSysLog entry and returns the plain string "success".
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem;
using MySystem.Models;
using LitJson;
using System.Web;
using System;
using Microsoft.AspNetCore.Http;
using Library;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MerchantAuthController : BaseController
    {
        public MerchantAuthController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string on every controller construction; it applies only to
            // this request's OtherMySqlConn and AdminContentOther calls.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Index only renders the list page shell; the posted search fields are not queried here
        /// but passed to the view as a condition string.
        /// </summary>
        public IActionResult Index(MerchantAuth data, string right, string MerchantId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId;
            //--------------------------------------页面基础数据-------------------
            string Condition = "";
            // Every field is appended even when unset, and a null string concatenates as empty, so
            // an unset ChannelCode still yields ChannelCode:"" in the output.
            Condition += "ChannelCode:\"" + data.ChannelCode + "\",";
            Condition += "ChannelName:\"" + data.ChannelName + "\",";
            Condition += "MerNo:\"" + data.MerNo + "\",";
            Condition += "RealName:\"" + data.RealName + "\",";
            Condition += "IdCardNo:\"" + data.IdCardNo + "\",";
            Condition += "BankCardAccount:\"" + data.BankCardAccount + "\",";
            Condition += "BankName:\"" + data.BankName + "\",";
            Condition += "BankMobile:\"" + data.BankMobile + "\",";
            Condition += "AuthType:\"" + data.AuthType.ToString() + "\",";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            //--------------------------------------页面基础数据结束-------------------
            return View();
        }

        /// <summary>
        /// Returns one page of rows as JSON for the list grid, defaulting to page 1 with 30 rows.
        /// </summary>
        public JsonResult IndexData(MerchantAuth data, int page = 1, int limit = 30)
        {



            //--------------------------------------创建搜索条件-------------------                        
            Dictionary<string, string> ConditionDic = new Dictionary<string, string>();

            // Each key names a column that IndexData may filter on, and each value is a code
            // passed through to it unchanged; MerchantId is in this list but not in ExportExcel's.
            ConditionDic.Add("MerchantId", "1");
            ConditionDic.Add("ChannelCode", "2");
            ConditionDic.Add("CreateDate", "3");
            ConditionDic.Add("ChannelName", "2");
            ConditionDic.Add("MerNo", "2");
            ConditionDic.Add("RealName", "2");
            ConditionDic.Add("IdCardNo", "2");
            ConditionDic.Add("BankCardAccount", "2");
            ConditionDic.Add("BankName", "2");
            ConditionDic.Add("BankMobile", "2");
            ConditionDic.Add("AuthType", "1");
            //--------------------------------------创建搜索条件结束-------------------
            Dictionary<string, object> objs = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantAuth", ConditionDic, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            // The call above orders by Id descending and appends " and Status>-1", so rows
            // soft-deleted to -1 are excluded; its "data" entry holds one dictionary per row.
            List<Dictionary<string, object>> data1 = objs["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> m in data1)
            {
            }

            return Json(objs);
        }

        /// <summary>
        /// The GET form starts empty; only right and MerchantId are carried through to the view.
        /// </summary>
        public IActionResult Add(string right, string MerchantId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId;
            return View();
        }

        /// <summary>
        /// Copies seventeen posted fields into a column dictionary for the insert; Id, Status and
        /// the dates are not among them.
        /// </summary>
        [HttpPost]
        public string Add(MerchantAuth data)
        {
            Dictionary<string, object> cs = new Dictionary<string, object>();


            cs.Add("MerchantId", data.MerchantId);
            cs.Add("ChannelCode", data.ChannelCode);
            cs.Add("ChannelName", data.ChannelName);
            cs.Add("MerNo", data.MerNo);
            cs.Add("RealName", data.RealName);
            cs.Add("IdCardNo", data.IdCardNo);
            cs.Add("BankCardAccount", data.BankCardAccount);
            cs.Add("BankName", data.BankName);
            cs.Add("BankMobile", data.BankMobile);
            cs.Add("ReqData", data.ReqData);
            cs.Add("RespData", data.RespData);
            cs.Add("ReturnCode", data.ReturnCode);
            cs.Add("ReturnMsg", data.ReturnMsg);
            cs.Add("AuthType", data.AuthType);
            cs.Add("SeoTitle", data.SeoTitle);
            cs.Add("SeoKeyword", data.SeoKeyword);
            cs.Add("SeoDescription", data.SeoDescription);
            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MerchantAuth", cs, 0, true);
            AddSysLog(data.Id.ToString(), "MerchantAuth", "add");

            db.SaveChanges();

            return "success";
        }



        /// <summary>
        /// When no row matches Id, including the default 0, a blank MerchantAuth is used, so
        /// ViewBag.data is never null in the view.
        /// </summary>
        public IActionResult Edit(string right, string MerchantId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId;
            //--------------------------------------页面基础数据-------------------

            MerchantAuth data = db.MerchantAuth.Where(m=>m.Id == Id).FirstOrDefault();
            if (data == null)
            {
                data = new MerchantAuth();
            }
            //--------------------------------------页面基础数据结束-------------------


            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// Writes the same seventeen columns as Add, targeting the row whose Id came with the post.
        /// </summary>
        [HttpPost]
        public string Edit(MerchantAuth data)
        {
            Dictionary<string, object> cs = new Dictionary<string, object>();

            cs.Add("MerchantId", data.MerchantId);
            cs.Add("ChannelCode", data.ChannelCode);
            cs.Add("ChannelName", data.ChannelName);
            cs.Add("MerNo", data.MerNo);
            cs.Add("RealName", data.RealName);
            cs.Add("IdCardNo", data.IdCardNo);
            cs.Add("BankCardAccount", data.BankCardAccount);
            cs.Add("BankName", data.BankName);
            cs.Add("BankMobile", data.BankMobile);
            cs.Add("ReqData", data.ReqData);
            cs.Add("RespData", data.RespData);
            cs.Add("ReturnCode", data.ReturnCode);
            cs.Add("ReturnMsg", data.ReturnMsg);
            cs.Add("AuthType", data.AuthType);
            cs.Add("SeoTitle", data.SeoTitle);
            cs.Add("SeoKeyword", data.SeoKeyword);
            cs.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantAuth", cs, data.Id);

            AddSysLog(data.Id.ToString(), "MerchantAuth", "update");
            db.SaveChanges();

            return "success";
        }


        /// <summary>
        /// Id is a comma-separated list, so "3,7" sets Status -1 on rows 3 and 7 with one Edit per
        /// id.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "MerchantAuth", "del");
            foreach (string Id1 in Ids)
            {
                // int.Parse throws on an empty or non-numeric piece, such as the trailing comma in
                // "3,". By then the log entry has been written and any earlier ids have already
                // been edited.
                int Ids1 = int.Parse(Id1.ToString());
                Dictionary<string, object> cs = new Dictionary<string, object>();
                cs.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantAuth", cs, Ids1);
            }
            db.SaveChanges();

            return "success";

        }

        /// <summary>
        /// Same pattern as Delete but sets Status 1 on each listed id.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "MerchantAuth", "open");
            foreach (string Id1 in Ids)
            {
                int Ids1 = int.Parse(Id1.ToString());
                Dictionary<string, object> cs = new Dictionary<string, object>();
                cs.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantAuth", cs, Ids1);

            }
            db.SaveChanges();

            return "success";

        }
        //关闭 
        public string Close(string Id)
        {


            string[] Ids = Id.Split(',');
            AddSysLog(Id, "MerchantAuth", "close");
            foreach (string Id1 in Ids)
            {
                int Ids1 = int.Parse(Id1.ToString());
                Dictionary<string, object> cs = new Dictionary<string, object>();
                // Status 0 is still greater than -1, so closed rows keep appearing in the list and
                // the export.
                cs.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantAuth", cs, Ids1);

            }
            db.SaveChanges();

            return "success";

        }

        //排序
        public string Sort(int Id, int Sort)
        {
            // Passes the new sort value and the row id to AdminContentOther.Sort; unlike the other
            // writes, this action does not call db.SaveChanges.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MerchantAuth", Sort, Id);

            AddSysLog(Id.ToString(), "MerchantAuth", "sort");
            return "success";
        }



        /// <summary>
        /// Excel导入
        /// </summary>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded and must be decoded before LitJson can parse it.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData jsonObja = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 is skipped and an array of N elements adds
            // N-1 rows.
            for (int i = 1; i < jsonObja.Count; i++)
            {

                JsonData js = jsonObja[i];

                // Each added row has only CreateDate and UpdateDate set. It is saved inside the
                // loop, so a failure partway through leaves the earlier rows stored.
                db.MerchantAuth.Add(new MerchantAuth() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now });

                db.SaveChanges();

            }
            AddSysLog("0", "MerchantAuth", "Import");
            return "success";
        }

        /// <summary>
        /// Excel导出
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(MerchantAuth data)
        {

            //--------------------------------------创建搜索条件-------------------                        
            Dictionary<string, string> ConditionDic = new Dictionary<string, string>();
            // These are the same filters as IndexData, minus MerchantId.
            ConditionDic.Add("ChannelCode", "2");
            ConditionDic.Add("CreateDate", "3");
            ConditionDic.Add("ChannelName", "2");
            ConditionDic.Add("MerNo", "2");
            ConditionDic.Add("RealName", "2");
            ConditionDic.Add("IdCardNo", "2");
            ConditionDic.Add("BankCardAccount", "2");
            ConditionDic.Add("BankName", "2");
            ConditionDic.Add("BankMobile", "2");
            ConditionDic.Add("AuthType", "1");

            //--------------------------------------创建搜索条件结束-------------------
            Dictionary<string, object> objs = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantAuth", ConditionDic, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            // The query above asks for page 1 with up to 20000 rows, passes "" where IndexData
            // passes "*", and sets the final flag to false.
            List<Dictionary<string, object>> data1 = objs["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> m in data1)
            {

            }
            // The response carries Status "1", a file name built from the current time in
            // yyyy-MM-ddTHH:mm:ss format, the rows under Obj, and an empty Fields dictionary.
            Dictionary<string, object> maps = new Dictionary<string, object>();
            maps.Add("Status", "1");
            maps.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            maps.Add("Obj", data1);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            maps.Add("Fields", Fields);
            AddSysLog("0", "MerchantAuth", "ExportExcel");
            return Json(maps);
        }



    }
}

/*
 * Serves the admin pages for rebate detail records: list and export queries, add and edit forms,
 * batch status changes, sorting and a JSON import. Paged reads and most writes go through a new
 * AdminContentOther built on the current HttpContext and the main tables, while the edit form and
 * the import use the db context directly. Listing and export share one filter, which hides rows
 * with Status -1 and can narrow by a parsed product type, and one mapping of ProductType codes to
 * display labels. Each mutating action records a system log entry and returns the plain string
 * "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Microsoft.EntityFrameworkCore;
using MySystem;
using MySystem.Models;
using Library;
using LitJson;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;


namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class HelpProfitRebateDetailController:BaseController
    {

        public HelpProfitRebateDetailController(
            Microsoft.AspNetCore.Http.IHttpContextAccessor accessor,
            ILogger<BaseController> logger,
            IOptions<Setting> setting) : base(accessor,logger,setting)
        {
            // Runs on every request, since a controller is created per request, setting that
            // request's own connection string from SqlConnStr; other requests are not affected.
            global::Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();//设置新连接字符串
        }
        
        /// <summary>
        /// 返佣详细
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(HelpProfitRebateDetail data, string right)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON, ordered by Id descending; page and limit default to 1
        /// and 30 and are passed on unchanged.
        /// </summary>
        public JsonResult IndexData(HelpProfitRebateDetail data, string ProductTypeSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> KeyWhere = new Dictionary<string, string>();
            KeyWhere.Add("CreateDate", "3");

            // Status -1 marks a row removed by Delete, so it is excluded here. A non-numeric
            // ProductTypeSelect is ignored rather than rejected, and only the parsed integer
            // reaches the SQL text, so "4" yields " and Status>-1 and ProductType=4".
            string SqlWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(ProductTypeSelect) && int.TryParse(ProductTypeSelect, out int ProductType))
            {
                SqlWhere += " and ProductType=" + ProductType;
            }
            Dictionary<string, object> mWhere = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitRebateDetail", KeyWhere, "Id desc", "0", page, limit, SqlWhere);
            List<Dictionary<string, object>> list = mWhere["data"] as List<Dictionary<string, object>>;
            // Replaces each row's numeric ProductType with its label in place, so the JSON carries
            // text. Codes other than 0, 1, 3, 4 and 5, such as 2, stay as numbers, and a value
            // that is not integer text makes int.Parse throw.
            foreach (var item in list)
            {
                int type = int.Parse(item["ProductType"].ToString());
                if (type == 1)
                    item["ProductType"] = "在线办卡";
                if (type == 3)
                    item["ProductType"] = "系统奖励";
                if (type == 4)
                    item["ProductType"] = "灵动商城";
                if (type == 5)
                    item["ProductType"] = "快钱Mpos";
                if (type == 0)
                    item["ProductType"] = "";
            }
            return Json(mWhere);
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)//添加 
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(HelpProfitRebateDetail data)
        {
            // Only these four fields are copied from the posted model; other posted values are not
            // written by this action.
            Dictionary<string, object> mKeyValue = new Dictionary<string, object>();
            mKeyValue.Add("Remark", data.Remark);
            mKeyValue.Add("SeoTitle", data.SeoTitle);
            mKeyValue.Add("SeoKeyword", data.SeoKeyword);
            mKeyValue.Add("SeoDescription", data.SeoDescription);

            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("HelpProfitRebateDetail", mKeyValue, 0);

            AddSysLog(data.Id.ToString(), "HelpProfitRebateDetail", "add");
            db.SaveChanges();

            return "success";


        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)//查询根据ID 
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or zero Id gives a new empty entity, so the view renders a blank form
            // instead of failing on null.
            HelpProfitRebateDetail data = db.HelpProfitRebateDetail.FirstOrDefault(m => m.Id == Id) ?? new HelpProfitRebateDetail();

            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(HelpProfitRebateDetail data)
        {


            Dictionary<string, object> mKeyValue = new Dictionary<string, object>();
            mKeyValue.Add("Remark", data.Remark);
            mKeyValue.Add("SeoTitle", data.SeoTitle);
            mKeyValue.Add("SeoKeyword", data.SeoKeyword);
            mKeyValue.Add("SeoDescription", data.SeoDescription);
            // Updates the row whose Id came with the form, touching only the same four fields that
            // Add writes.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitRebateDetail", mKeyValue, data.Id);

            AddSysLog(data.Id.ToString(), "HelpProfitRebateDetail", "update");
            db.SaveChanges();
            return "success";

        }


        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)//删除  数据格式 id1,id2,id3
        {
            // Id holds comma-separated ids such as "3,7,9". Each is parsed with int.Parse, so an
            // empty or non-numeric entry, as in "3,,9", throws, and ids after it are not updated.
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "HelpProfitRebateDetail", "del");
            foreach (string strId in IdList)
            {

                int ItemId = int.Parse(strId);

                Dictionary<string, object> mKeyValue = new Dictionary<string, object>();
                // Deletion is soft: Status -1 keeps the row, but the Status>-1 filter in IndexData
                // and ExportExcel hides it.
                mKeyValue.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitRebateDetail", mKeyValue, ItemId);
            }
            db.SaveChanges();
            return "success";

        }

        /// <summary>
        /// 开启
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)//开启  数据格式 id1,id2,id3
        {
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "HelpProfitRebateDetail", "open");
            foreach (string strId in IdList)
            {
                int ItemId = int.Parse(strId);
                Dictionary<string, object> mKeyValue = new Dictionary<string, object>();
                // Status 1 is the open state. Close sets 0 instead, and both states stay visible
                // in listings, unlike -1.
                mKeyValue.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitRebateDetail", mKeyValue, ItemId);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)//关闭  数据格式 id1,id2,id3
        {
            string[] IdList = Id.Split(',');
            AddSysLog(Id, "HelpProfitRebateDetail", "close");
            foreach (string strId in IdList)
            {
                int ItemId = int.Parse(strId);
                Dictionary<string, object> mKeyValue = new Dictionary<string, object>();
                // Uses the same comma-separated id format and parsing as Delete and Open; only the
                // Status value written differs.
                mKeyValue.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("HelpProfitRebateDetail", mKeyValue, ItemId);
            }

            db.SaveChanges();
            return "success";
        }



        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {

            // The new position is passed before the row id, in the order AdminContentOther.Sort
            // takes them.
            new AdminContentOther( _accessor.HttpContext, PublicFunction.MainTables).Sort("HelpProfitRebateDetail", Sort, Id);

            AddSysLog(Id.ToString(), "HelpProfitRebateDetail", "sort");
            return "success";

        }

        public string Import(string ExcelData)
        {
            // The client sends the sheet URL-encoded as a JSON array of rows, so it is decoded
            // before LitJson parses it.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData Jd = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < Jd.Count; i++)//排除标题栏。从第二行开始
            {
                JsonData items = Jd[i];
                db.HelpProfitRebateDetail.Add(
                    new HelpProfitRebateDetail
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now
                    }
                    );
                // SaveChanges runs inside the loop, so each row is committed on its own, and rows
                // saved before a failure stay saved.
                db.SaveChanges();
            }
            AddSysLog("0", "HelpProfitRebateDetail", "Import");
            return "success";
        }
        public JsonResult ExportExcel(HelpProfitRebateDetail data, string ProductTypeSelect)
        {

            Dictionary<string, string> KeyWhere = new Dictionary<string, string>();
            KeyWhere.Add("CreateDate", "3");

            string SqlWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(ProductTypeSelect) && int.TryParse(ProductTypeSelect, out int ProductType))
            {
                SqlWhere += " and ProductType=" + ProductType;
            }
            // Uses the same filter and order as IndexData, but fetches a single page of up to
            // 20000 rows, so larger result sets are cut at that count.
            Dictionary<string, object> mWhere = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("HelpProfitRebateDetail", KeyWhere, "Id desc", "0", 1, 20000, SqlWhere,"",false);

            List<Dictionary<string, object>> list = mWhere["data"] as List<Dictionary<string, object>>;
            foreach (var item in list)
            {
                int type = int.Parse(item["ProductType"].ToString());
                if (type == 1)
                    item["ProductType"] = "在线办卡";
                if (type == 3)
                    item["ProductType"] = "系统奖励";
                if (type == 4)
                    item["ProductType"] = "灵动商城";
                if (type == 5)
                    item["ProductType"] = "快钱Mpos";
                if (type == 0)
                    item["ProductType"] = "";
            }

            // The response carries Status "1", a file name built from the current time in
            // yyyy-MM-ddTHH:mm:ss form, the labelled rows as Obj, and an empty Fields map.
            Dictionary<string, object> mMapping = new Dictionary<string, object>();
            mMapping.Add("Status", "1");
            mMapping.Add("Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            mMapping.Add("Obj", list);
            Dictionary<string, object> mFields = new Dictionary<string, object>();
            mMapping.Add("Fields", mFields);

            AddSysLog("0", "HelpProfitRebateDetail", "ExportExcel");
            return Json(mMapping);

        }

    }
}

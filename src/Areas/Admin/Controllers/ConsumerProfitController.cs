/*
 * Serves the admin pages for ConsumerProfit records: listing, add, edit, status changes, sorting,
 * import and Excel export. IndexData and ExportExcel build the same SQL condition string and hand
 * it to AdminContent.IndexData. They then enrich each returned row with the consumer's nickname
 * and mobile from db.Consumers and replace MerchantId with the RelationClass lookup result.
 * Delete, Open and Close differ only in the Status value they write through AdminContent.Edit: -1,
 * 1 and 0, and the list filter Status>-1 hides the -1 rows. Write actions record an AddSysLog
 * entry and then call db.SaveChanges.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySystem.Areas.Admin.Controllers
{
    //总管理后台控制器
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ConsumerProfitController : BaseController
    {
        public ConsumerProfitController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling each backslash and each
        /// single quote, so a\b's becomes a\\b''s.
        /// </summary>
        private static string SqlText(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #region //列表页面
        /// <summary>
        /// Only passes RightInfo and the right parameter to the view, and runs no query of its own.
        /// </summary>
        public IActionResult Index(ConsumerProfit data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of rows as JSON; page and limit default to 1 and 30 and are passed
        /// straight to AdminContent.IndexData.
        /// </summary>
        public JsonResult IndexData(ConsumerProfit data, string ConsumerIdNickName, string ConsumerIdMobile, string MerchantIdSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> DateField = new Dictionary<string, string>();
            // Registers CreateDate as the date field IndexData uses, with the mode value "3"
            // handed on unchanged.
            DateField.Add("CreateDate", "3");
            // Every condition starts with " and " so further clauses can be appended. The base
            // clause drops rows that Delete marked with Status -1.
            string sWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(ConsumerIdNickName))
            {
                // Matches the nickname exactly, not by pattern, through a subquery on
                // ConsumersForNickName. The value is escaped by SqlText first.
                sWhere += " and ConsumerId in (select ConsumerId from ConsumersForNickName where NickName='" + SqlText(ConsumerIdNickName) + "')";
            }
            if (!string.IsNullOrEmpty(ConsumerIdMobile))
            {
                sWhere += " and ConsumerId in (select ConsumerId from ConsumersForMobile where Mobile='" + SqlText(ConsumerIdMobile) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantIdSelect))
            {
                // The merchant id goes through CheckInt and is appended as an unquoted number.
                sWhere += " and MerchantId=" + Library.function.CheckInt(MerchantIdSelect);
            }
            // Arguments are table name, date fields, order "Id desc", page, limit, the built
            // condition, the field list "*" and true. The result's "data" entry holds the rows.
            Dictionary<string, object> info = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ConsumerProfit", DateField, "Id desc", "0", page, limit, sWhere, "*", true);
            List<Dictionary<string, Object>> obj = info["data"] as List<Dictionary<string, Object>>;
            //查询额外数据
            foreach (Dictionary<string, Object> item in obj)
            {
                // Each row costs one Consumers query. When no consumer matches, an empty Consumers
                // object is used, so the row gets that object's default values instead of failing.
                int ConsumerId=int.Parse(Library.function.CheckInt(item["ConsumerId"].ToString()));
                Consumers cinfo = db.Consumers.Where(m => m.Id == ConsumerId).FirstOrDefault() ?? new Consumers();
                item["ConsumerIdNickName"] = cinfo.NickName;
                item["ConsumerIdMobile"] = cinfo.Mobile;
                // The raw ConsumerId is dropped after enrichment, so the JSON carries only the
                // nickname and mobile.
                item.Remove("ConsumerId");
                // int.Parse throws if a row's MerchantId is not an integer, which aborts the whole
                // response.
                item["MerchantId"] = RelationClass.GetMerchantInfoInfo(int.Parse(item["MerchantId"].ToString()));
            }
            JsonResult jsonData = Json(info);
            return jsonData;
        }
        #endregion

        #region //添加
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }
        /// <summary>
        /// Sends only the three Seo fields to AdminContent.Add, with 0 and true as its further
        /// arguments. The result is stored in Id.
        /// </summary>
        [HttpPost]
        public string Add(ConsumerProfit data)
        {
            //组织参数
            Dictionary<string, Object> Params = new Dictionary<string, Object>();
            Params.Add("SeoTitle", data.SeoTitle);
            Params.Add("SeoKeyword", data.SeoKeyword);
            Params.Add("SeoDescription", data.SeoDescription);

            //添加记录
            int Id = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("ConsumerProfit", Params, 0, true);

            //写入后台日志
            AddSysLog(data.Id.ToString(), "ConsumerProfit", "add");
            //连贯操作完结，提交SQL语句事务处理
            db.SaveChanges();
            // Callers receive the plain string "success" rather than JSON.
            return "success";
        }
        #endregion

        #region //编辑
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // An Id of 0 or an unknown Id gives a new ConsumerProfit, so the view gets an object
            // with default values.
            ConsumerProfit data = db.ConsumerProfit.Where(m => m.Id == Id).FirstOrDefault() ?? new ConsumerProfit();
            ViewBag.data = data;

            return View();
        }
        [HttpPost]
        public string Edit(ConsumerProfit data)
        {
            //组织参数
            Dictionary<string, Object> Params = new Dictionary<string, Object>();
            Params.Add("SeoTitle", data.SeoTitle);
            Params.Add("SeoKeyword", data.SeoKeyword);
            Params.Add("SeoDescription", data.SeoDescription);

            //更新记录
            new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("ConsumerProfit", Params, data.Id);

            //写入后台日志
            AddSysLog(data.Id.ToString(), "ConsumerProfit", "update");
            //连贯操作完结，提交SQL语句事务处理
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region //删除
        /// <summary>
        /// Id is a comma-separated list, so "3,7" sets Status -1 on records 3 and 7. One log entry
        /// is written for the whole string before the loop.
        /// </summary>
        public string Delete(string Id)
        {
            string[] items = Id.Split(',');

            //写入后台日志
            AddSysLog(Id, "ConsumerProfit", "del");

            foreach (string item in items)
            {
                // An empty or non-numeric item, such as one left by a trailing comma, makes
                // int.Parse throw and stops the loop at that point.
                int iId = int.Parse(item);
                //组织参数
                Dictionary<string, Object> Params = new Dictionary<string, Object>();
                Params.Add("Status", -1);

                //更新记录
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("ConsumerProfit", Params, iId);
            }
            //连贯操作完结，提交SQL语句事务处理
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region //启用
        /// <summary>
        /// Same flow as Delete, but Status becomes 1. That puts the record back above the
        /// Status&gt;-1 filter even if it had been deleted.
        /// </summary>
        public string Open(string Id)
        {
            string[] items = Id.Split(',');

            //写入后台日志
            AddSysLog(Id, "ConsumerProfit", "open");

            foreach (string item in items)
            {
                int iId = int.Parse(item);
                //组织参数
                Dictionary<string, Object> Params = new Dictionary<string, Object>();
                Params.Add("Status", 1);

                //更新记录
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("ConsumerProfit", Params, iId);
            }
            //连贯操作完结，提交SQL语句事务处理
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region //关闭
        /// <summary>
        /// Same flow as Delete, but Status becomes 0. The record is still listed, since the filter
        /// only excludes -1.
        /// </summary>
        public string Close(string Id)
        {
            string[] items = Id.Split(',');

            //写入后台日志
            AddSysLog(Id, "ConsumerProfit", "close");

            foreach (string item in items)
            {
                int iId = int.Parse(item);
                //组织参数
                Dictionary<string, Object> Params = new Dictionary<string, Object>();
                Params.Add("Status", 0);

                //更新记录
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("ConsumerProfit", Params, iId);
            }
            //连贯操作完结，提交SQL语句事务处理
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region //排序
        /// <summary>
        /// Passes the new sort value and the record id to AdminContent.Sort. Unlike the other write
        /// actions, this method calls no db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Sort("ConsumerProfit", Sort, Id);

            //写入后台日志
            AddSysLog(Id.ToString(), "ConsumerProfit", "sort");

            return "success";
        }
        #endregion

        #region //导入数据
        /// <summary>
        /// ExcelData arrives URL-encoded and must decode to a JSON array that LitJson can index.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 never produces a record. An array of 5
            // elements yields 4 inserts.
            for (int i = 1; i < jsonData.Count; i++)
            {
                LitJson.JsonData item = jsonData[i];
                db.ConsumerProfit.Add(new ConsumerProfit()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Saving inside the loop commits each record on its own. A failure partway keeps
                // the rows already saved.
                db.SaveChanges();
            }
            //写入后台日志
            AddSysLog("0", "ConsumerProfit", "Import");
            return "success";
        }
        #endregion

        #region //Excel导出
        /// <summary>
        /// Uses the same filters as IndexData but returns every match in one JSON message instead
        /// of a page.
        /// </summary>
        public JsonResult ExportExcel(ConsumerProfit data,string ConsumerIdNickName, string ConsumerIdMobile, string MerchantIdSelect)
        {
            Dictionary<string, string> DateField = new Dictionary<string, string>();
            DateField.Add("CreateDate", "3");
            string sWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(ConsumerIdNickName))
            {
                sWhere += " and ConsumerId in (select ConsumerId from ConsumersForNickName where NickName='" + SqlText(ConsumerIdNickName) + "')";
            }
            if (!string.IsNullOrEmpty(ConsumerIdMobile))
            {
                sWhere += " and ConsumerId in (select ConsumerId from ConsumersForMobile where Mobile='" + SqlText(ConsumerIdMobile) + "')";
            }
            if (!string.IsNullOrEmpty(MerchantIdSelect))
            {
                sWhere += " and MerchantId=" + Library.function.CheckInt(MerchantIdSelect);
            }

            // Always reads page 1 with a limit of 20000, so that is the most rows one export can
            // return. It passes an empty field list and false where IndexData passes "*" and true.
            Dictionary<string, object> info = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ConsumerProfit", DateField, "Id desc", "0", 1, 20000, sWhere, "", false);
            List<Dictionary<string, object>> obj = info["data"] as List<Dictionary<string, object>>;
            //查询额外数据
            foreach (Dictionary<string, Object> item in obj)
            {
                int ConsumerId = int.Parse(Library.function.CheckInt(item["ConsumerId"].ToString()));
                Consumers cinfo = db.Consumers.Where(m => m.Id == ConsumerId).FirstOrDefault() ?? new Consumers();
                item["ConsumerIdNickName"] = cinfo.NickName;
                item["ConsumerIdMobile"] = cinfo.Mobile;
                item.Remove("ConsumerId");
                item["MerchantId"] = RelationClass.GetMerchantInfoInfo(int.Parse(item["MerchantId"].ToString()));
            }
            Dictionary<string, object> mes = new Dictionary<string, object>();
            mes.Add("Status", "1");
            // The suggested file name embeds the current time, for example
            // Excel报表-2024-01-31T09:05:00.xlsx.
            mes.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            mes.Add("Obj", obj);
            Dictionary<string, object> temValues = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary.
            mes.Add("Fields", temValues);

            //写入后台日志
            AddSysLog("0", "ConsumerProfit", "ExportExcel");
            JsonResult jsonData = Json(mes);
            return jsonData;
        }
        #endregion
    }
}

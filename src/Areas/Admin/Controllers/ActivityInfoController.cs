/*
 * Admin back-office controller for activity records in the ActivityInfo table. It serves list,
 * add, edit and detail pages, and batch status changes (-1 deleted, 0 closed, 1 open), sorting,
 * import and Excel export. Searches and writes go through Library.AdminContentOther, single-row
 * reads and the import go through the db context, and each change is logged with AddSysLog. Add,
 * Edit and Delete then call SetRedis, which reads db again, so it must run after the write and
 * SaveChanges to cache the new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySql.Data.MySqlClient;
using MySystem.Models;
using Newtonsoft.Json;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 活动管理
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ActivityInfoController : BaseController
    {
        public ActivityInfoController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets this request's connection string from SqlConnStr on every request, so its raw SQL
            // and AdminContentOther calls use that database; other requests are not affected.
            Library.OtherMySqlConn.connstr =Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();//本地
        }
        /// <summary>
        /// 第一页
        /// </summary>
        public IActionResult Index(ActivityInfo data,string right)
        {
            // RightInfo and the right parameter go to the view unchanged; this action does no
            // lookup of its own.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 获取列表的数据
        /// </summary>
        public JsonResult IndexData(ActivityInfo data, string ActTypeSelect, string IsTopSelect, int page = 1, int limit = 30)
        {
            // 定义查询条件
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            // Column names passed to IndexData, each with a mode code that AdminContentOther
            // interprets.
            keyValuePairs.Add("ActName", "1");
            keyValuePairs.Add("EffectStartDate", "3");
            // Status -1 marks rows removed by Delete, so they never appear in the list.
            string addSqlWhere = " and Status>-1";
            // TryParse drops non-numeric input instead of failing, and only the parsed int is
            // appended, so the SQL fragment holds digits only. For example, ActTypeSelect "1" with
            // IsTopSelect empty gives " and Status>-1 and ActType=1".
            if (!string.IsNullOrEmpty(ActTypeSelect) && int.TryParse(ActTypeSelect, out int actType))
            {
                addSqlWhere = addSqlWhere + " and ActType=" + actType;
            }
            if (!string.IsNullOrEmpty(IsTopSelect) && int.TryParse(IsTopSelect, out int isTop))
            {
                addSqlWhere = addSqlWhere + " and IsTop=" + isTop;
            }

            // Returns page `page` of `limit` rows (defaults 1 and 30), ordered by Id descending,
            // with the rows under the "data" key.
            Dictionary<string, object> list = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ActivityInfo", keyValuePairs, "Id desc", "0", page, limit, addSqlWhere, "*", true);
            List<Dictionary<string, object>> jsarr = list["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> jslist in jsarr)
            {
                // 活动类型(0显示富文本，1链接到指定url)
                int iActType = int.Parse(jslist["ActType"].ToString());
                if (iActType == 0)
                    jslist["ActType"] = "html页面";
                if (iActType == 1)
                    jslist["ActType"] = "指定url";
                // BrandId is replaced by whatever GetKqProductBrandList returns for its string
                // form.
                jslist["BrandId"] = RelationClass.GetKqProductBrandList(jslist["BrandId"].ToString());
                // 置顶(0非置顶，1置顶)
                int iIsTop = int.Parse(jslist["IsTop"].ToString());
                if (iIsTop == 1)
                    jslist["IsTop"] = "是";
                if (iIsTop == 0)
                    jslist["IsTop"] = "否";
            }
            return Json(list);
        }
        /// <summary>
        /// 添加内容
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        ///  点击添加
        /// </summary>
        [HttpPost]
        public string Add(ActivityInfo data)
        {
            //创建数据
            Dictionary<string, object> pd = new Dictionary<string, object>();
            // The code is built from the current time to the second, so two adds within the same
            // second get the same ActCode.
            pd.Add("ActCode", "ACT_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            pd.Add("ActType", data.ActType);
            pd.Add("ActName", data.ActName);
            pd.Add("BrandId", data.BrandId);
            pd.Add("LimitTopBuddy", data.LimitTopBuddy);
            pd.Add("IsTop", data.IsTop);
            pd.Add("EffectStartDate", data.EffectStartDate);
            pd.Add("EffectEndDate", data.EffectEndDate);
            pd.Add("ActReferUrl", data.ActReferUrl);
            pd.Add("ActBanner", data.ActBanner);
            pd.Add("ActContent", data.ActContent);
            pd.Add("Remark", data.Remark);
            pd.Add("CreateMan", SysUserName);
            // The new row's Id returned here keys both the log entry and the cache refresh.
            int objectId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ActivityInfo", pd, 0, true);
            // 保存系统日志
            AddSysLog(objectId.ToString(), "ActivityInfo", "add");
            // The row itself was written by AdminContentOther, not through this context.
            db.SaveChanges();
            // 设置缓存
            SetRedis(objectId, true);
            return "success";
        }
        /// <summary>
        ///点击修改，带出原有数据
        /// </summary>
        public IActionResult Edit(string right ,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id yields an empty ActivityInfo, so the view always receives a non-null
            // object.
            ActivityInfo data = db.ActivityInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new ActivityInfo();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 提交修改数据
        /// </summary>
        [HttpPost]
        public string Edit(ActivityInfo data)
        {
            //修改数据
            Dictionary<string, object> pd = new Dictionary<string, object>();
            // ActCode and CreateMan are not in this dictionary, so an edit leaves them as they
            // were.
            pd.Add("ActType", data.ActType);
            pd.Add("ActName", data.ActName);
            pd.Add("BrandId", data.BrandId);
            pd.Add("LimitTopBuddy", data.LimitTopBuddy);
            pd.Add("IsTop", data.IsTop);
            pd.Add("EffectStartDate", data.EffectStartDate);
            pd.Add("EffectEndDate", data.EffectEndDate);
            pd.Add("ActReferUrl", data.ActReferUrl);
            pd.Add("ActBanner", data.ActBanner);
            pd.Add("ActContent", data.ActContent);
            pd.Add("Remark", data.Remark);
            pd.Add("UpdateMan", SysUserName);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActivityInfo", pd, data.Id);
            // 保存系统日志
            AddSysLog(data.Id.ToString(), "ActivityInfo", "update");
            db.SaveChanges();
            // 设置缓存
            SetRedis(data.Id,false);
            return "success";
        }
        /// <summary>
        /// 获取json的字符串，显示对应的数据，带出详情
        /// </summary>
        public IActionResult Detail(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Same lookup as Edit: a missing Id falls back to an empty object.
            ActivityInfo data = db.ActivityInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new ActivityInfo();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 根据ID的数据进行删除
        /// </summary>
        public string Delete(string Id)
        {
            // Id is a comma-separated list, e.g. "3,7" updates two rows. A blank entry, such as a
            // trailing comma, makes int.Parse throw after the earlier rows were already updated.
            string[] arrId = Id.Split(',');
            // One log entry records the whole Id list before any row changes.
            AddSysLog(Id, "ActivityInfo", "del");
            foreach (string id in arrId)
            {
                int objectId = int.Parse(id);
                Dictionary<string, object> pd = new Dictionary<string, object>();
                // A soft delete: the row stays in the table and is filtered out by every Status>-1
                // query.
                pd.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActivityInfo", pd, objectId);
            }
            db.SaveChanges();
            // Id 0 skips the single-row step, so only the cached Id list is rebuilt without the
            // deleted rows.
            SetRedis(0, true);
            return "success";
        }
        /// <summary>
        /// 开启操作
        /// </summary>
        public string Open(string Id)
        {
            // Same comma-separated format and parse behaviour as Delete.
            string[] arrId = Id.Split(',');
            AddSysLog(Id, "ActivityInfo", "open");
            foreach(string id in arrId)
            {
                int objectId = int.Parse(id);
                Dictionary<string, object> pd = new Dictionary<string, object>();
                // Status 1 still passes the Status>-1 filter, so the cached Id list stays valid
                // and no cache refresh follows.
                pd.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActivityInfo", pd, objectId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭操作
        /// </summary>
        public string Close(string Id)
        {
            string[] arrId = Id.Split(',');
            AddSysLog(Id, "ActivityInfo", "close");
            foreach (string id in arrId)
            {
                int objectId = int.Parse(id);
                Dictionary<string, object> pd = new Dictionary<string, object>();
                // Status 0 also passes Status>-1; as with Open, the cache is not refreshed.
                pd.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ActivityInfo", pd, objectId);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序操作
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            // The sort value is written by AdminContentOther. No SaveChanges or cache refresh
            // follows, so the cached list keeps its previous order until the next full rebuild.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ActivityInfo", Sort, Id);
            // 保存系统日志
            AddSysLog(Id.ToString(), "ActivityInfo", "sort");
            return "success";
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before being parsed as a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jd = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so element 0 is never imported.
            for (int i = 1; i < jd.Count; i++)
            {
                JsonData colData = jd[i];
                // Each element creates a row with only the two timestamps set.
                db.ActivityInfo.Add(new ActivityInfo
                {
                    // 插入时间
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Saving inside the loop commits one row per call. A failure part-way leaves the
                // earlier rows stored.
                db.SaveChanges();
            }
            // 保存系统日志
            AddSysLog("0", "ActivityInfo", "Import");
            return "success";
        }

        /// <summary>
        /// 导出EXCEL表格
        /// </summary>
        public JsonResult ExportExcel(ActivityInfo data, string ActTypeSelect, string IsTopSelect)
        {
            // 定义查询条件
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            keyValuePairs.Add("ActName", "1");
            keyValuePairs.Add("EffectStartDate", "3");
            string addSqlWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(ActTypeSelect) && int.TryParse(ActTypeSelect, out int actType))
            {
                addSqlWhere = addSqlWhere + " and ActType=" + actType;
            }
            if (!string.IsNullOrEmpty(IsTopSelect) && int.TryParse(IsTopSelect, out int isTop))
            {
                addSqlWhere = addSqlWhere + " and IsTop=" + isTop;
            }
            // 根据搜索条件进行查询
            Dictionary<string, object> list = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ActivityInfo", keyValuePairs, "Id desc", "0", 1, 20000, addSqlWhere, "", false);
            List<Dictionary<string, object>> jsarr = list["data"] as List<Dictionary<string, object>>;
            // Rows get the same display conversions as the list page.
            foreach (Dictionary<string, object> jslist in jsarr)
            {
                // 活动类型(0显示富文本，1链接到指定url)
                int iActType = int.Parse(jslist["ActType"].ToString());
                if (iActType == 0)
                    jslist["ActType"] = "html页面";
                if (iActType == 1)
                    jslist["ActType"] = "指定url";
                jslist["BrandId"] = RelationClass.GetKqProductBrandList(jslist["BrandId"].ToString());
                // 置顶(0非置顶，1置顶)
                int iIsTop = int.Parse(jslist["IsTop"].ToString());
                if (iIsTop == 1)
                    jslist["IsTop"] = "是";
                if (iIsTop == 0)
                    jslist["IsTop"] = "否";
            }
            // 下载EXCEL操作
            Dictionary<string, object> pd = new Dictionary<string, object>();
            // The response bundles a status, a file name stamped with the current time, the rows
            // under Obj, and an empty Fields dictionary.
            pd.Add("Status", "1");
            pd.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            pd.Add("Obj", jsarr);
            Dictionary<string, object> fieldsPd = new Dictionary<string, object>();
            pd.Add("Fields", fieldsPd);

            // 保存系统日志
            AddSysLog("0", "ActivityInfo", "ExportExcel");
            return Json(pd);
        }
    
        /// <summary>
        /// 刷新缓存
        /// </summary>
        private void SetRedis(int Id, bool All)
        {
            // All clears the cached Id list and rebuilds it from non-deleted rows, ordered by Sort
            // then Id, both descending. For example, Id 5 Sort 2, Id 9 Sort 0 and Id 7 Sort 2 give
            // the list 7, 5, 9.
            if (All)
            {
                RedisDbconn.Instance.Clear("ActivityInfoList");
                var query = from m in db.ActivityInfo
                            where m.Status > -1
                            orderby m.Sort descending, m.Id descending
                            select new
                            {
                                m.Id
                            };
                foreach (var v in query)
                {
                    RedisDbconn.Instance.AddList("ActivityInfoList", v.Id);
                }
            }
            // A positive Id also caches that row under "ActivityInfo:{Id}". If the row is not
            // found, nothing is written and any old entry stays.
            if (Id > 0)
            {
                var query = db.ActivityInfo.Where(m => m.Id == Id).FirstOrDefault();
                if (query != null)
                {
                    RedisDbconn.Instance.Set("ActivityInfo:" + Id.ToString(), query);
                }
            }
        }
    }
}

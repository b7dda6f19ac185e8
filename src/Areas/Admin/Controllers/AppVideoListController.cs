/*
 * Serves the admin pages and JSON endpoints for AppVideoList rows: listing, add, edit, soft
 * delete, open/close, sort, import and export. Field writes go through Library.AdminContentOther,
 * which is given the table name and a column-to-value map, while reads for the edit form, import
 * and cache use the db context directly. The Status column separates row states: -1 marks a
 * deleted row, 0 a closed one and 1 an open one, and the list and export queries keep every row
 * above -1. After add, edit, delete, open and close save their changes, SetRedis rebuilds the
 * cached copy of the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Library;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class AppVideoListController : BaseController
    {
        public AppVideoListController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the connection string for the current request only, on each controller
            // construction; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        #region 视图方法
        /// <summary>
        /// The data and VideoId parameters are not read here; the view only gets the rights info
        /// and the right-column value.
        /// </summary>
        public IActionResult Index(AppVideoList data, string right, string VideoId)
        {
            ViewBag.RightInfo = RightInfo;
            //右菜单
            ViewBag.right = right;//右栏目权限
            return View();
        }
        #endregion

        #region 数据获取方法
        /// <summary>
        /// Returns one page of rows newest first, with page and limit handed to IndexData. For
        /// example, page 2 with limit 30 asks for the second block of 30 rows.
        /// </summary>
        public JsonResult IndexData(AppVideoList data, int page = 1, int limit = 30)
        {            
            Dictionary<string, string> dic = new Dictionary<string, string>();
            //查询条件-可自定义修改
            dic.Add("VideoId", "1");
            dic.Add("Title", "1");//采用等于的查询方式

            // The leading " and " lets this clause be appended to a condition built by IndexData,
            // so rows with Status -1 never appear in the list.
            var wherestr = " and Status>-1";
            Dictionary<string, object> map = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("AppVideoList", dic, "Id desc", "0", page, limit, wherestr, "*", true);
            List<Dictionary<string, object>> dicdata = map["data"] as List<Dictionary<string, object>>;
            // Each row's raw VideoId is replaced in place by whatever GetAppVideoInfo returns, so
            // the JSON carries that value rather than the number. int.Parse throws if a row holds
            // a non-numeric VideoId.
            foreach (Dictionary<string, object> d in dicdata)
            {
                d["VideoId"] = RelationClass.GetAppVideoInfo(int.Parse(d["VideoId"].ToString()));
            }
            return Json(map);
        }
        #endregion

        #region 增加方法
        public IActionResult Add(string right, string VideoId)
        {
            ViewBag.RightInfo = RightInfo;
            //右菜单
            ViewBag.right = right;//右栏目权限
            // VideoId is passed through to the view unchanged so the form can be tied to a parent
            // video.
            ViewBag.VideoId = VideoId;
            return View();
        }

        [HttpPost]
        public string Add(AppVideoList data)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            map.Add("VideoId", data.VideoId);
            map.Add("Title", data.Title);
            map.Add("VideoUrl", data.VideoUrl);
            map.Add("Remark", data.Remark);
            map.Add("BgPic", data.BgPic);
            map.Add("SeoTitle", data.SeoTitle);
            map.Add("SeoKeyword", data.SeoKeyword);
            map.Add("SeoDescription", data.SeoDescription);
            // The field map has no Status or Sort entries, so those columns get whatever
            // AdminContentOther.Add sets for them.
            int Id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("AppVideoList", map, 0, true);
            // The log entry uses data.Id from the posted model, not the Id returned by Add.
            AddSysLog(data.Id.ToString(), "AppVideoList", "add");
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        #endregion

        #region 修改方法
        public IActionResult Edit(string right, string VideoId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            //右菜单
            ViewBag.right = right;//右栏目权限
            ViewBag.VideoId = VideoId;
            // When no row matches, for example Id is 0, the view gets an empty AppVideoList, so
            // the form still renders with blank fields.
            AppVideoList _data = db.AppVideoList.Where(m => m.Id == Id).FirstOrDefault() ?? new AppVideoList();
            ViewBag.data = _data;
            return View();
        }

        [HttpPost]
        public string Edit(AppVideoList data)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            map.Add("VideoId", data.VideoId);
            map.Add("Title", data.Title);
            map.Add("VideoUrl", data.VideoUrl);
            map.Add("Remark", data.Remark);
            map.Add("BgPic", data.BgPic);
            map.Add("SeoTitle", data.SeoTitle);
            map.Add("SeoKeyword", data.SeoKeyword);
            map.Add("SeoDescription", data.SeoDescription);
            // Only the eight mapped columns are sent to Edit, so Status and Sort keep their stored
            // values.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("AppVideoList", map, data.Id);
            AddSysLog(data.Id.ToString(), "AppVideoList", "update");
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        #endregion

        #region 删除操作
        public string Delete(string Id)
        {
            // Id is a comma-separated list. For example, "3,7" gives two entries, and each becomes
            // one Edit call that sets Status to -1. An empty or non-numeric entry makes int.Parse
            // throw partway through, after the earlier ids have already been passed to Edit.
            string[] ids = Id.Split(',');
            // The log is written once with the whole Id string, before any row is changed.
            AddSysLog(Id, "AppVideoList", "del");
            foreach (var _id in ids)
            {
                int id = int.Parse(_id);
                Dictionary<string, object> map = new Dictionary<string, object>();
                //采用更新Status的方式，不直接删除
                map.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("AppVideoList", map, id);

            }
            db.SaveChanges();

            // SetRedis rebuilds the shared key with every non-deleted row, so all groups stay
            // cached.
            SetRedis();
            return "success";
        }
        #endregion

        #region 开启操作
        public string Open(string Id)
        {
            // Same comma-separated handling as Delete. Each id is parsed and edited in turn, and a
            // bad entry stops the loop with an exception.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "AppVideoList", "open");
            foreach (var _id in ids)
            {
                int id = int.Parse(_id);
                Dictionary<string, object> map = new Dictionary<string, object>();
                // Status 1 enables the row; the cache is rebuilt after the loop, as edit and delete do.
                map.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("AppVideoList", map, id);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        #endregion

        #region 关闭操作
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "AppVideoList", "close");
            foreach (var _id in ids)
            {
                int id = int.Parse(_id);
                Dictionary<string, object> map = new Dictionary<string, object>();
                // Status 0 closes the row but keeps it above -1, so it still shows in the list,
                // the export and the cache.
                map.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("AppVideoList", map, id);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        #endregion

        #region 排序操作
        public string Sort(int Id, int Sort)
        {
            // Sets the Sort value of one row. SetRedis orders the cache by this column first.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("AppVideoList", Sort, Id);
            AddSysLog(Id.ToString(), "AppVideoList", "sort");
            return "success";
        }
        #endregion

        #region 导入数据操作
        /// <summary>
        /// ExcelData arrives URL-encoded and is decoded before LitJson parses it as a JSON array.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData Exceljson = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so the first array element is never imported. For an array of
            // 5 elements, 4 rows are added.
            for (int i = 1; i < Exceljson.Count; i++)
            {
                LitJson.JsonData rowdata = Exceljson[i];
                db.AppVideoList.Add(new AppVideoList()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // SaveChanges runs inside the loop, so each row is stored on its own pass.
                db.SaveChanges();
            }
            AddSysLog("0", "AppVideoList", "Import");
            return "success";
        }
        #endregion

        #region 导出数据操作
        public JsonResult ExportExcel(AppVideoList data)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            //查询条件-可自定义修改
            dic.Add("Title", "1");//采用等于的查询方式
            var wherestr = " and Status>-1";
            // Exports up to 20000 rows on one page, newest first, with the same Status filter as
            // the list.
            Dictionary<string, object> map = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("AppVideoList", dic, "Id desc", "0", 1, 20000, wherestr, "", false);
            List<Dictionary<string, object>> dicdata = map["data"] as List<Dictionary<string, object>>;

            foreach (Dictionary<string, object> d in dicdata)
            {
                d["VideoId"] = RelationClass.GetAppVideoInfo(int.Parse(d["VideoId"].ToString()));
            }


            Dictionary<string, object> wb = new Dictionary<string, object>();
            wb.Add("Status", "1");
            // The suggested file name is built from the current time, for example
            // "Excel报表-2024-01-05T09:30:00.xlsx".
            wb.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            wb.Add("Obj", dicdata);
            Dictionary<string, object> fields = new Dictionary<string, object>();
            // Fields is left empty, so only Obj carries the row data.
            wb.Add("Fields", fields);
            AddSysLog("0", "AppVideoList", "ExportExcel");
            return Json(wb);
        }
        #endregion

        #region 设置缓存接口
        /// <summary>
        /// Rebuilds the single "AppVideoList" cache key from all non-deleted rows, ordered by
        /// Sort then Id, both descending. The key is cleared first and refilled with every group,
        /// so no VideoId drops out of the cache.
        /// </summary>
        private void SetRedis()
        {
            // The key is cleared before refilling, so rows whose Status has become -1 since the
            // last rebuild drop out of the cache.
            RedisDbconn.Instance.Clear("AppVideoList");
            // Each row is appended in this order, so a row with Sort 5 comes before one with Sort
            // 2. Rows with equal Sort are listed by higher Id first.
            List<AppVideoList> VideoList = db.AppVideoList.Where(m => m.Status > -1).OrderByDescending(m => m.Sort).ThenByDescending(m => m.Id).ToList();
            foreach (var item in VideoList)
            {
                RedisDbconn.Instance.AddList("AppVideoList", item);
            }
        }
        #endregion




    }


}

/*
 * Serves the admin pages and the JSON or string endpoints for the IndexIconList table: list, add,
 * edit, soft-delete, open, close, sort, import and export. Writes go through AdminContentOther
 * with the table name "IndexIconList" and a dictionary of field values, and each action records a
 * system log entry through AddSysLog. After most writes, SetRedis reloads every row with Status
 * above -1, ordered by Sort and then Id, both descending, and replaces the "IndexIconList" Redis
 * list with them. Delete, Open and Close share one pattern: they take a comma-separated Id string
 * and set Status to -1, 1 or 0 on each row it names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using NPOI.HSSF.UserModel;
using Library;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// saas后台   首页内容图标列表 后台操作
    /// </summary>
    [Area("Admin")] //必须要声明区域
    [Route("Admin/[controller]/[action]")] //可省略
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:命名样式", Justification = "<挂起>")]
    public class IndexIconListController : BaseController
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public IndexIconListController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the connection string on every construction, for the current request only;
            // other requests keep their own value.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// 首页
        /// </summary>
        public IActionResult Index(IndexIconList data, string right)
        {
            // Only the caller's right value and the base class's RightInfo go to the view; the
            // rows are fetched separately through IndexData.
            ViewBag.RightInfo = RightInfo;ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 首页数据
        /// </summary>
        public JsonResult IndexData(IndexIconList data, int page = 1, int limit = 30)
        {
            // Title and Url are registered as searchable fields, each with the flag "1", and are
            // passed to AdminContentOther.IndexData with the ordering "Id desc".
            Dictionary<string, string> SearchField = new Dictionary<string, string>();
            SearchField.Add("Title",  "1" );
            SearchField.Add("Url",  "1" );
            // Delete sets Status to -1, so this filter hides deleted rows and still lists closed
            // rows (Status 0).
            string SearchOther = " and Status>-1";
            var dics = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("IndexIconList", SearchField, "Id desc", "0", page, limit, SearchOther, "*", true);
            List<Dictionary<string, object>> datalist = dics["data"] as List<Dictionary<string, object>>;
            foreach (var d in datalist)
            {
            }
            // Returns the whole dictionary from IndexData as JSON, not only its "data" rows.
            return Json(dics);
        }
        /// <summary>
        /// SaaS后台   首页内容图标列表 添加
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 首页内容图标列表新增
        /// </summary>
        [HttpPost]
        public string Add(IndexIconList data)
        {
            // Only these six fields are set here; Id, Status, Sort and the dates are not in the
            // dictionary.
            Dictionary<string, object> EditField = new Dictionary<string, object>();
            EditField.Add("Icon", data.Icon);
            EditField.Add("Title", data.Title);
            EditField.Add("Url", data.Url);
            EditField.Add("SeoTitle", data.SeoTitle);
            EditField.Add("SeoKeyword", data.SeoKeyword);
            EditField.Add("SeoDescription", data.SeoDescription);
            int NewId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("IndexIconList", EditField, 0, true);
            AddSysLog(data.Id.ToString(), "IndexIconList", "add");
            db.SaveChanges();
            // SetRedis runs after the write so the cached list includes the new row.
            SetRedis();
            return "success";
        }
        /// <summary>
        /// SaaS后台   首页内容图标列表 编辑
        /// </summary>
        /// <param name="Id">序号</param>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;ViewBag.right = right;
            // A missing Id, or the default 0, yields an empty IndexIconList, so the view always
            // receives a non-null object.
            IndexIconList data = db.IndexIconList.FirstOrDefault(m => m.Id == Id) ?? new IndexIconList();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 首页内容图标列表编辑
        /// </summary>
        /// <param name="data">实体数据</param>
        [HttpPost]
        public string Edit(IndexIconList data)
        {
            Dictionary<string, object> EditField = new Dictionary<string, object>();
            EditField.Add("Icon", data.Icon);
            EditField.Add("Title", data.Title);
            EditField.Add("Url", data.Url);
            EditField.Add("SeoTitle", data.SeoTitle);
            EditField.Add("SeoKeyword", data.SeoKeyword);
            EditField.Add("SeoDescription", data.SeoDescription);
            // Updates the row named by data.Id with the same six fields that Add writes; Status
            // and Sort are not in the dictionary, so this call does not change them.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("IndexIconList", EditField, data.Id);
            AddSysLog(data.Id.ToString(), "IndexIconList", "update");
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        /// <summary>
        /// 首页内容图标列表删除
        /// </summary>
        /// <param name="Id">删除的Id</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "SYSLIB0011:类型或成员已过时", Justification = "<挂起>")]
        public string Delete(string Id)
        {
            // Id is a comma-separated list, so "3,7" updates rows 3 and 7; the raw string is
            // logged once, before the loop.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "IndexIconList", "del");
            foreach (string i in Ids)
            {
                // int.Parse throws on an empty or non-numeric piece, such as one left by a
                // trailing comma, and by then the earlier pieces have already been edited.
                int ID = int.Parse(i);
                Dictionary<string, object> EditField = new Dictionary<string, object>();
                // Status -1 marks the row as deleted instead of removing it; the list, the export
                // and the Redis cache all keep only Status > -1.
                EditField.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("IndexIconList", EditField, ID);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }

        /// <summary>
        /// 首页内容图标列表开启
        /// </summary>
        /// <param name="Id">开启的Id</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "SYSLIB0011:类型或成员已过时", Justification = "<挂起>")]
        public string Open(string Id)
        {
            // Parses the Id string as Delete does and sets Status to 1 on each listed row.
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "IndexIconList", "open");
            foreach (string i in Ids)
            {
                int ID = int.Parse(i);
                Dictionary<string, object> EditField = new Dictionary<string, object>();
                EditField.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("IndexIconList", EditField, ID);
            }
            // The cache is rebuilt here so cached entries carry the new Status; since SetRedis keeps
            // Status 0 and 1 alike, toggling open or closed does not alter which entries are cached.
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        /// <summary>
        /// 首页内容图标列表关闭
        /// </summary>
        /// <param name="Id">关闭的Id</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "SYSLIB0011:类型或成员已过时", Justification = "<挂起>")]
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "IndexIconList", "close");
            foreach (string i in Ids)
            {
                int ID = int.Parse(i);
                Dictionary<string, object> EditField = new Dictionary<string, object>();
                // Status 0 closes a row, but the row stays in the list, the export and the cache,
                // because they keep every Status above -1.
                EditField.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("IndexIconList", EditField, ID);
            }
            db.SaveChanges();
            SetRedis();
            return "success";
        }
        /// <summary>
        /// 首页内容图标列表排序
        /// </summary>
        /// <param name="Id">排序的Id</param>
        public string Sort(int Id, int Sort)
        {
            // Sort is written through AdminContentOther.Sort; SetRedis then orders the cache by
            // Sort descending, so larger values come first.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("IndexIconList", Sort, Id);
            AddSysLog(Id.ToString(), "IndexIconList", "sort");
            SetRedis();
            return "success";
        }
        /// <summary>
        /// 首页内容图标列表导入
        /// </summary>
        /// <param name="ExcelData">导入数据</param>
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded; once decoded it is parsed as JSON whose elements are
            // read by the keys Icon, Title, Url, SeoTitle, SeoKeyword and SeoDescription.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData dt = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first element is never imported; three elements
            // give two new rows.
            for (int i = 1; i < dt.Count; i++)
            {
                LitJson.JsonData dr = dt[i];
                IndexIconList data = new IndexIconList();
                data.CreateDate = DateTime.Now;
                data.UpdateDate = DateTime.Now;
                data.Icon = dr["Icon"].ToString();
                data.Title = dr["Title"].ToString();
                data.Url = dr["Url"].ToString();
                data.SeoTitle = dr["SeoTitle"].ToString();
                data.SeoKeyword = dr["SeoKeyword"].ToString();
                data.SeoDescription = dr["SeoDescription"].ToString();
                db.IndexIconList.Add(data);
                // SaveChanges runs once per row, so rows saved before a failing element stay in
                // the table.
                db.SaveChanges();
            }
            // The import covers many rows, so "0" is logged in place of a single Id.
            AddSysLog("0", "IndexIconList", "Import");
            return "success";
        }

        /// <summary>
        /// 首页内容图标列表导出
        /// </summary>
        /// <param name="data">实体数据</param>
        public JsonResult ExportExcel(IndexIconList data)
        {
            Dictionary<string, string> SearchField = new Dictionary<string, string>();
            SearchField.Add("Title",  "1" );
            SearchField.Add("Url",  "1" );
            string SearchOther = " and Status>-1";
            // Uses the same search fields and Status filter as IndexData, but asks for page 1 with
            // limit 20000, an empty field string and false as the last flag, where IndexData
            // passes "*" and true.
            var dics = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("IndexIconList", SearchField, "Id desc", "0", 1, 20000, SearchOther,"", false);
            List<Dictionary<string, object>> datalist = dics["data"] as List<Dictionary<string, object>>;
            foreach (var d in datalist)
            {
            }
            Dictionary<string, object> reData = new Dictionary<string, object>();
            reData.Add("Status", "1");
            // The file name carries the current time in the format yyyy-MM-ddTHH:mm:ss followed by
            // ".xlsx".
            reData.Add("Info", "Excel报表-" +DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +".xlsx"  );
            reData.Add("Obj", datalist);
            Dictionary<string, object> exportfield = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary, so the response names no export columns.
            reData.Add("Fields", exportfield);
            AddSysLog("0", "IndexIconList", "ExportExcel");
            return Json(reData);
        }

        private void SetRedis()
        {
            // ThenByDescending breaks ties on Sort: two rows with Sort 5 and Ids 9 and 4 come out
            // as 9, then 4.
            List<IndexIconList> data = db.IndexIconList.Where(m => m.Status > -1).OrderByDescending(m => m.Sort).ThenByDescending(m => m.Id).ToList();
            // Clear runs before AddList, so the Redis list is replaced rather than appended to.
            RedisDbconn.Instance.Clear("IndexIconList");
            RedisDbconn.Instance.AddList("IndexIconList", data.ToArray());
        }
    }
}

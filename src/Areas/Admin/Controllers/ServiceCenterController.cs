/*
 * Handles the admin screens for ServiceCenter records: paged listing, add, edit, detail, soft
 * delete, open and close, sorting, spreadsheet import and export. Listing and most writes go
 * through AdminContentOther on the "ServiceCenter" table. Each write is then logged with AddSysLog
 * and followed by db.SaveChanges. Afterwards SetRedis refreshes the cache: the full list key when
 * a positive category id is passed, and the per-record key when a positive record id is passed.
 * Delete sets Status to -1, Close sets 0 and Open sets 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Library;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers {
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ServiceCenterController : BaseController {

        /// <summary>
        /// OtherMySqlConn.connstr is assigned through the type name, so it is static state. Every
        /// request that builds this controller rewrites it from the SqlConnStr setting.
        /// </summary>
        public ServiceCenterController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting) {

            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

        }

        /// <summary>
        /// The data argument is not used. The view only receives rights, and its grid rows come
        /// from IndexData.
        /// </summary>
        public IActionResult Index(ServiceCenter data,string right) {
            ViewBag.RightInfo =RightInfo;
            ViewBag.right = right;
            
            return View();
        }

        public JsonResult IndexData(ServiceCenter data,int page = 1, int limit = 30) {
            // colType lists the columns IndexData may filter on, each paired with a code string
            // that IndexData interprets.
            Dictionary<string, string> colType = new Dictionary<string, string>();
            colType.Add("Title", "2");
colType.Add("CreateDate", "3");
colType.Add("CategoryId", "0");


            string conditions = "";
            // The conditions string is empty, so rows with Status -1 are listed too, unlike
            // ExportExcel. The returned dictionary holds the page of rows under "data".
            Dictionary<string, Object> dResult = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ServiceCenter", colType,"Id desc", "0", page, limit, conditions);
            List<Dictionary<string, Object>> list = dResult["data"] as List<Dictionary<string, Object>>;
            foreach (Dictionary<string, Object> item in list) {
                // The numeric CategoryId is replaced by whatever RelationClass.GetColInfo returns
                // for it. int.Parse throws if the column holds a null or non-numeric value.
                item["CategoryId"] = RelationClass.GetColInfo(int.Parse(item["CategoryId"].ToString()));
                // Only "-1" maps to the deleted label. Every other status, such as 0 or 1, shows
                // as not deleted.
                item["Status"] = item["Status"].ToString() == "-1" ? "已删除" : "未删除";
            }

            return Json(dResult);
        }

        public IActionResult Add(string right) {
            ViewBag.RightInfo =RightInfo;
            ViewBag.right = right;
            
            return View();
        }

        [HttpPost]
        public string Add(ServiceCenter data) {
            Dictionary<string, Object> param = new Dictionary<string, Object>();
            param.Add("Title", data.Title);
            param.Add("SubTitle", data.SubTitle);
            param.Add("Content", data.Content);
            param.Add("CategoryId", data.CategoryId);
            param.Add("CreateMan", SysUserName);
            param.Add("SeoTitle", data.SeoTitle);
            param.Add("SeoKeyword", data.SeoKeyword);
            param.Add("SeoDescription", data.SeoDescription);

            int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ServiceCenter", param, 0);

            AddSysLog(Id.ToString(), "ServiceCenter", "add");
            db.SaveChanges();

            // If CategoryId is 0, only the record's own key is written and the list key is left as
            // it was.
            SetRedis(Id, data.CategoryId);

            return "success";
        }

        public IActionResult Edit(string right, int Id = 0) {
            ViewBag.RightInfo =RightInfo;
            ViewBag.right = right;
            
            // An unknown or zero Id yields an empty ServiceCenter, so the view renders blank
            // fields instead of failing.
            ServiceCenter data = db.ServiceCenter.FirstOrDefault(m => m.Id == Id) ?? new ServiceCenter();
            
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(ServiceCenter data) {
            Dictionary<string, Object> param = new Dictionary<string, Object>();
            param.Add("Title", data.Title);
            param.Add("SubTitle", data.SubTitle);
            param.Add("Content", data.Content);
            param.Add("CategoryId", data.CategoryId);
            param.Add("SeoTitle", data.SeoTitle);
            param.Add("SeoKeyword", data.SeoKeyword);
            param.Add("SeoDescription", data.SeoDescription);

            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ServiceCenter", param, data.Id);

            AddSysLog(data.Id.ToString(), "ServiceCenter", "update");
            db.SaveChanges();

            SetRedis(data.Id, data.CategoryId);

            return "success";
        }

        public IActionResult Detail(string right, int Id = 0) {
            ViewBag.RightInfo =RightInfo;
            ViewBag.right = right;
            
            ServiceCenter data = db.ServiceCenter.FirstOrDefault(m => m.Id == Id) ?? new ServiceCenter();
            
            ViewBag.data = data;
            return View();
        }

        
        /// <summary>
        /// Id is a comma-separated list such as "3,7". An empty segment makes int.Parse throw, and
        /// by then the log entry has already been written.
        /// </summary>
        public string Delete(string Id) {
            string[] aIds = Id.Split(new char[]{ ',' });
            AddSysLog(Id, "ServiceCenter", "del");

            // Distinct categories are collected here so the list key is rebuilt once per category
            // rather than once per id. For example, ids 3 and 7 that are both in category 2 give
            // one rebuild.
            List<int> Categoryidlist = new List<int>();
            foreach (string tmpId in aIds) {
                int id = int.Parse(tmpId);
                ServiceCenter ServiceCenterinfo = db.ServiceCenter.FirstOrDefault(m => m.Id == id) ?? new ServiceCenter();
                if (!Categoryidlist.Contains(ServiceCenterinfo.CategoryId)) {
                    Categoryidlist.Add(ServiceCenterinfo.CategoryId);
                }
                Dictionary<string, Object> param = new Dictionary<string, Object>();
                param.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ServiceCenter", param, id);
                // The row loaded from db is marked -1 as well, so the SaveChanges call below
                // stores the same status through the context. For an id with no row, this changes
                // only a detached empty object.
                ServiceCenterinfo.Status = -1;

                
            }

            db.SaveChanges();
            // These calls run after SaveChanges. Because SetRedis keeps only Status>-1 when it
            // rebuilds the list, the deleted rows drop out of the cached list.
            foreach (int tmpCategoryId in Categoryidlist) {
                SetRedis(0, tmpCategoryId);
            }
            // Each record's own key is rewritten with its -1 status. CategoryId 0 skips a second
            // list rebuild.
            foreach (string tmpId in aIds) {
                SetRedis(int.Parse(tmpId), 0);
            }
        
		return "success";
        }

        public string Open(string Id) {
            string[] aIds = Id.Split(new char[]{ ',' });
            AddSysLog(Id, "ServiceCenter", "open");
            foreach (string tmpId in aIds) {
                int _id = int.Parse(tmpId);
                Dictionary<string, Object> param = new Dictionary<string, Object>();
                param.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ServiceCenter", param, _id);
                // When no row matches, the category lookup yields 0 and the list is not rebuilt.
                // Unlike Delete, this rebuilds the list once per id, so n ids in one category
                // cause n rebuilds.
                SetRedis(_id, db.ServiceCenter.Where(m => m.Id == _id).Select(m => m.CategoryId).FirstOrDefault());
            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id) {
            string[] aIds = Id.Split(new char[]{ ',' });
            AddSysLog(Id, "ServiceCenter", "close");
            foreach (string tmpId in aIds) {
                int _id = int.Parse(tmpId);
                Dictionary<string, Object> param = new Dictionary<string, Object>();
                param.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ServiceCenter", param, _id);
                SetRedis(_id, db.ServiceCenter.Where(m => m.Id == _id).Select(m => m.CategoryId).FirstOrDefault());
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Only the list key is refreshed, because the list is ordered by Sort descending and then
        /// Id descending. The record's own key gets Id 0 and is not rewritten.
        /// </summary>
        public string Sort(int Id, int Sort) {

            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ServiceCenter", Sort, Id);

            AddSysLog(Id.ToString(), "ServiceCenter", "sort");
            ServiceCenter data = db.ServiceCenter.FirstOrDefault(m => m.Id == Id) ?? new ServiceCenter();

            SetRedis(0, data.CategoryId);

            return "success";
        }

        public string Import(string ExcelData) {
            // ExcelData arrives URL-encoded and decodes to a JSON array of row objects.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData data = JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so the first array element is never imported.
            for (int i = 1; i < data.Count; i++) {
                JsonData _data = data[i];

                ServiceCenter _model = new ServiceCenter();
                _model.CreateDate = DateTime.Now;
                _model.UpdateDate = DateTime.Now;
                _model.Title = _data["Title"].ToString();
                _model.SubTitle = _data["SubTitle"].ToString();
                _model.Content = _data["Content"].ToString();
                _model.SeoTitle = _data["SeoTitle"].ToString();
                _model.SeoKeyword = _data["SeoKeyword"].ToString();
                _model.SeoDescription = _data["SeoDescription"].ToString();
                // Rows are added directly through the context, not through AdminContentOther.
                // CategoryId is left at its default, each row is saved on its own, and no cache
                // refresh follows.
                db.ServiceCenter.Add(_model);
                db.SaveChanges();
            }

            AddSysLog("0", "ServiceCenter", "Import");
            return "success";
        }

        public JsonResult ExportExcel(ServiceCenter data) {
            Dictionary<string, string> colType = new Dictionary<string, string>();
            colType.Add("Title", "2");
colType.Add("CreateDate", "3");
colType.Add("CategoryId", "0");


            // Unlike IndexData, this excludes deleted rows. It also asks for up to 20000 rows in a
            // single page.
            string conditions = " and Status>-1";
            Dictionary<string, Object> dResult = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ServiceCenter", colType,"Id desc", "0", 1, 20000, conditions, "",false);
            List<Dictionary<string, Object>> list = dResult["data"] as List<Dictionary<string, Object>>;
            foreach (Dictionary<string, Object> item in list) {
                item["CategoryId"] = RelationClass.GetColInfo(int.Parse(item["CategoryId"].ToString()));
            }

            Dictionary<string, Object> jsonResult = new Dictionary<string, Object>();
            jsonResult.Add("Status", "1");
            // The file name is built from a fixed prefix plus the current time in the format
            // yyyy-MM-ddTHH:mm:ss.
            jsonResult.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            jsonResult.Add("Obj", list);

            // Fields is sent as an empty dictionary.
            Dictionary<string, Object> excelFields = new Dictionary<string, Object>();
            jsonResult.Add("Fields", excelFields);

            AddSysLog("0", "ServiceCenter", "ExportExcel");
            return Json(jsonResult);
        }


        
        /// <summary>
        /// The CategoryId value is only compared with zero. When it is positive, the whole list
        /// across all categories is cleared and rebuilt from every row with Status above -1. When
        /// Id is positive, the row is stored under "ServiceCenter:" plus the id, for example
        /// "ServiceCenter:5". If the row no longer exists, that key is left untouched.
        /// </summary>
        private void SetRedis(int Id, int CategoryId) {
            if (CategoryId > 0) {
                RedisDbconn.Instance.Clear("ServiceCenterList");
                List<ServiceCenter> list = db.ServiceCenter.Where(m=>m.Status>-1).OrderByDescending(m=>m.Sort).ThenByDescending(m=>m.Id).ToList();
                RedisDbconn.Instance.AddList("ServiceCenterList", list.ToArray());

            }

            if (Id > 0) {
                ServiceCenter list = db.ServiceCenter.FirstOrDefault(m=>m.Id==Id);
                if (list != null) {
                    RedisDbconn.Instance.Set("ServiceCenter:" + Id.ToString(), list);
                }
            }
        }


    }
}

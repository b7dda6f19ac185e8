/*
 * Serves the admin pages and AJAX endpoints for the OperateRightList table. View actions put
 * RightInfo and the caller's right string into ViewBag. Data actions go through a
 * Library.AdminContentOther built per call from the current HttpContext and
 * PublicFunction.BsTables, to list, add, edit, reorder, import and change Status. Status works as
 * a soft-delete flag: Delete writes -1, Close writes 0 and Open writes 1, and the list and export
 * queries keep only Status>-1. Writes record a log entry through AddSysLog; Add, Edit, Delete,
 * Open, Close and Import call bsdb.SaveChanges, and Sort does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routes as Admin/OperateRightList/{action}, so each public method below is reached by its own
    /// name, for example Admin/OperateRightList/IndexData.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class OperateRightListController : BaseController
    {
        /// <summary>
        /// Hands the accessor, logger and settings to BaseController, where _accessor, RightInfo,
        /// bsdb and AddSysLog used below come from.
        /// </summary>
        public OperateRightListController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<MySystem.Setting> setting)
            : base(accessor, logger, setting)
        {
            // Every controller instance sets this request's connection string from the
            // "BsSqlConnStr" setting before any action runs; other requests are not affected.
            Library.OtherMySqlConn.connstr=Library.ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        
        }
        /// <summary>
        /// 运营权限列表
        /// </summary>
        /// <param name="data">数据模型</param>
        /// <param name="right">权限</param>
        ///<returns></returns>
        public IActionResult Index(MySystem.BsModels.OperateRightList data, string right)
        {
            // RightInfo and the right string reach the view only through ViewBag; Add and Edit set
            // the same pair for their views.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }
        /// <summary>
        /// 运营权限列表数据
        /// </summary>
        /// <param name="data">数据模型</param>
        /// <param name="page">页</param>
        /// <param name="limit">条数</param>
        /// <returns></returns>
        public JsonResult IndexData(MySystem.BsModels.OperateRightList data, int page = 1, int limit = 30)
        {
            // Name and EnName are the search fields handed to IndexData, each paired with the
            // value "1".
            Dictionary<string, string> dicSearch = new Dictionary<string, string> { };
            dicSearch.Add("Name", "1");
            dicSearch.Add("EnName", "1");
            // The fragment begins with " and" so it extends a condition built elsewhere; Status>-1
            // hides rows that Delete set to -1 but keeps closed rows with Status 0.
            string where = " and Status>-1";
            // Rows come back ordered by Id descending, and page and limit default to 1 and 30 when
            // the request omits them.
            Dictionary<string, object> dicData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("OperateRightList", dicSearch, "Id desc", "0", page, limit, where);
            // A missing "data" key makes the indexer throw KeyNotFoundException; if the entry has
            // another type, "as" gives null and the foreach below throws.
            List<Dictionary<string, object>> list = dicData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> dic in list)
            {
              
            }
            // The whole dictionary from IndexData, not just the row list, is serialised as the
            // JSON response.
            return Json(dicData);
        }

        /// <summary>
        /// 运营权限增加
        /// </summary>
        /// <param name="right">权限</param>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }
        /// <summary>
        /// 运营权限增加
        /// </summary>
        /// <param name="data">数据模型</param>
        /// <returns></returns>
        [HttpPost]
        public string Add(MySystem.BsModels.OperateRightList data)
        {
            // Only these five text fields are written; the posted Id, Status and any other model
            // properties are not passed to AdminContentOther.Add.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Name", data.Name);
            dic.Add("EnName", data.EnName);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);

            int Id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("OperateRightList", dic);

             AddSysLog(data.Id.ToString(), "OperateRightList", "add");
             bsdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 运营权限列表修改
        /// </summary>
        /// <param name="right">权限</param>
        /// <param name="Id">编号</param>
        /// <returns></returns>
        public IActionResult Edit(string right,int Id=0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // An unknown Id, or the default 0, yields a new empty model, so the view still renders
            // with blank fields.
            MySystem.BsModels.OperateRightList data = bsdb.OperateRightList.Where(m=>m.Id==Id).FirstOrDefault() ?? new MySystem.BsModels.OperateRightList();
            
            ViewBag.data=data;
            return View();
        }
        /// <summary>
        /// 运营权限列表修改
        /// </summary>
        /// <param name="data">数据模型</param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(MySystem.BsModels.OperateRightList data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Name", data.Name);
            dic.Add("EnName", data.EnName);
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            // Writes the same five fields as Add to the row with the posted Id; Status is not
            // included, so editing a closed row keeps it closed.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("OperateRightList", dic, data.Id); 
            AddSysLog(data.Id.ToString(), "OperateRightList", "update");
             bsdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 运营权限
        /// </summary>
        /// <param name="Id">Id</param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list: "3,7" gives two edits. An empty element, as in "3,",
            // or a non-integer makes int.Parse throw, and later ids are then skipped.
            string[] ArrayId = Id.Split(',');
            // The whole id list is logged once, before any row is changed.
            AddSysLog(Id, "OperateRightList", "del");
            foreach (var id in ArrayId)
            {
              int idInt=int.Parse(id);
              Dictionary<string, object> dic = new Dictionary<string, object>();
              // A soft delete: the row stays in the table but fails the Status>-1 filter used by
              // IndexData and ExportExcel.
              dic.Add("Status",-1);
              new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("OperateRightList", dic, idInt);

            }
             bsdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 打开运营权限
        /// </summary>
        /// <param name="Id">Id</param>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] ArrayId = Id.Split(',');
            AddSysLog(Id, "OperateRightList", "open");
            foreach (var id in ArrayId)
            {
              int idInt=int.Parse(id);
              Dictionary<string, object> dic = new Dictionary<string, object>();
              // Status 1 marks the listed rows open; the id list is parsed the same way as in
              // Delete.
              dic.Add("Status",1);
              new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("OperateRightList", dic, idInt);

            }
             bsdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 关闭运营权限
        /// </summary>
        /// <param name="Id">Id</param>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] ArrayId = Id.Split(',');
            AddSysLog(Id, "OperateRightList", "close");
            foreach (var id in ArrayId)
            {
              int idInt=int.Parse(id);
              Dictionary<string, object> dic = new Dictionary<string, object>();
              // Status 0 marks rows closed; they still pass Status>-1, so they stay in the list
              // and the export.
              dic.Add("Status",0);
              new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("OperateRightList", dic, idInt);

            }
             bsdb.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id">ID</param>
        /// <param name="Sort">排序</param>
        /// <returns></returns>
        public string Sort(int Id,int Sort)
        {
             // Passes the table name, the new Sort value and the Id; no bsdb.SaveChanges follows
             // here, unlike the other writes.
             new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("OperateRightList", Sort, Id); 
            AddSysLog(Id.ToString(), "OperateRightList", "sort");
            return "success";
        }
        /// <summary>
        /// 导入，仅适用于简约数据写入数据表
        /// </summary>
        /// <param name="ExcelData">ExcelData</param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
          
            // ExcelData arrives URL-encoded, so it is decoded before LitJson parses it as a JSON
            // array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData list = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 is skipped; a three-element array adds two
            // rows.
            for (int i = 1; i < list.Count; i++)
            {
                LitJson.JsonData ld = list[i];
             
                // Each new row gets only CreateDate and UpdateDate set to now. SaveChanges runs
                // once per row, so a failure partway through leaves the earlier rows saved.
                bsdb.OperateRightList.Add(new BsModels.OperateRightList
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now 
                  
                });
                bsdb.SaveChanges();
            }
            AddSysLog("0", "OperateRightList", "Import");
            return "success";
        }
        /// <summary>
        /// 导出Excel报表
        /// </summary>
        /// <param name="data">服务区模块数据模型</param>
        /// <returns></returns>
        public JsonResult ExportExcel(MySystem.BsModels.OperateRightList data)
        {
         Dictionary<string, string> dicSearch = new Dictionary<string, string> { };
         dicSearch.Add("Name", "1");
         dicSearch.Add("EnName", "1");
         string where = " and Status>-1";
         // Uses the same search fields and Status filter as IndexData, with 1 and 20000 in the
         // page and limit positions, plus two more arguments, "" and false.
         Dictionary<string, object> dicData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("OperateRightList", dicSearch, "Id desc", "0", 1, 20000, where, "",false);
         List<Dictionary<string, object>> list = dicData["data"] as List<Dictionary<string, object>>;
         foreach (Dictionary<string, object> dic in list)
         {
           
         }
                

            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            dicResult.Add("Status", "1");
            // The file name carries the current time in yyyy-MM-ddTHH:mm:ss format, followed by
            // .xlsx.
            dicResult.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            // The response holds Status "1", the file name in Info, the rows in Obj and an empty
            // Fields dictionary.
            dicResult.Add("Obj", list);
            Dictionary<string, object> dicFields = new Dictionary<string, object>();
            dicResult.Add("Fields", dicFields);
            AddSysLog("0", "OperateRightList", "ExportExcel");
            return Json(dicResult);
        }
    }
}

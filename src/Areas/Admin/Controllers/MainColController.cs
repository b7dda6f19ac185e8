/*
 * Serves the admin pages and Ajax endpoints for the Col table: a filtered list, add, edit, soft
 * delete, open and close, sort, and Excel import and export. The page actions (Index, Add and the
 * Edit GET) only fill ViewBag and return a view. The Ajax actions build dictionaries of column
 * names and values and pass them to an AdminContentOther, built from the current HttpContext and
 * PublicFunction.MainTables, which does the table work. Status holds each record's state: Delete
 * sets -1, Close sets 0 and Open sets 1, and both the listing and the export keep only Status>-1.
 * Every write action logs through AddSysLog, and all but Sort then call db.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Library;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 后台归属栏目管理
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MainColController : BaseController
    {
        public MainColController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Each construction sets this request's OtherMySqlConn connection string, so every
            // request sets its own from the SqlConnStr app setting.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(Col data,string right)
        {
            // Hands the base controller's RightInfo and the caller's right string to the view
            // unchanged.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Builds a JavaScript object-literal fragment from the two filter fields, with each
            // value escaped for a double-quoted string. A null value encodes to an empty string.
            // For example, ColName "news" with ColEnName null gives ColName:"news",ColEnName:"",
            string wherestr = "";
											wherestr += "ColName:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.ColName) + "\",";
											wherestr += "ColEnName:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.ColEnName) + "\",";
							if (!string.IsNullOrEmpty(wherestr))
            {
                // Trims the trailing comma left by the last append, then wraps the rest, so the
                // example becomes , where: {ColName:"news",ColEnName:""}
                wherestr = wherestr.TrimEnd(',');
                wherestr = ", where: {" + wherestr + "}";
            }
            // The view receives the finished fragment, which starts with a comma.
            ViewBag.Condition = wherestr;
            return View();
        }
        /// <summary>
        /// 索引数据
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexData(Col data, int page = 1, int limit = 30)
        {
            // Maps each filterable field to a type code. The existing comments label code "2" as a
            // plain text box, and both fields use it.
            Dictionary<string, string> prop = new Dictionary<string, string>();
                                                prop.Add("ColName", "2");//普通文本框
                                                prop.Add("ColEnName", "2");//普通文本框
            		    // Asks for page `page` of `limit` rows (default 1 and 30) from Col,
            		    // ordered by Id descending, with all columns. The appended " and
            		    // Status>-1" leaves out rows that Delete marked -1.
            		    Dictionary<string, object> rd = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("Col", prop, "Id desc", "0", page, limit, " and Status>-1", "*", true);
            //自定义处理
            List<Dictionary<string, object>> DicList = rd["data"] as List<Dictionary<string, object>>;
				// Adds a display column to each row in place: a Recommend of "1" becomes 是 and any
				// other value becomes 否. A row whose Recommend is null throws on ToString.
				foreach (Dictionary<string, object> d in DicList)
				{
                                                        //单选双选框
                       d["RecommendName"] = d["Recommend"].ToString() == "1" ? "是" : "否";
                }
            // Returns the whole result as JSON, including the rows changed above.
            return Json(rd);
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Ajax添加
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Add(Col data)
        {
            // Each key is a Col column name, and each value is copied from the posted model as it
            // is, nulls included.
            Dictionary<string, object> prop = new Dictionary<string, object>();//value可传入匿名类、model
                                    prop.Add("ColName", data.ColName);
                                    prop.Add("ColPicPath", data.ColPicPath);
                                    prop.Add("ColDetail", data.ColDetail);
                                    prop.Add("Recommend", data.Recommend);
                                    prop.Add("ColEnName", data.ColEnName);
                                    prop.Add("Contents", data.Contents);
                                    prop.Add("Url", data.Url);
                                    prop.Add("ListTemp", data.ListTemp);
                                    prop.Add("DetailTemp", data.DetailTemp);
                                    prop.Add("ListTempM", data.ListTempM);
                                    prop.Add("DetailTempM", data.DetailTempM);
                                    prop.Add("ListPageCount", data.ListPageCount);
                                    prop.Add("ClassName", data.ClassName);
                                    prop.Add("SeoTitle", data.SeoTitle);
                                    prop.Add("SeoKeyword", data.SeoKeyword);
                                    prop.Add("SeoDescription", data.SeoDescription);
            // Inserts the record through AdminContentOther, and the new id is stored in newid.
            int newid = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Add("Col", prop,0,true);
            AddSysLog(data.Id.ToString(), "Col", "add");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // When Id is missing (the default 0) or matches no record, the view gets an empty Col
            // instead of null.
            Col data = db.Col.FirstOrDefault(m => m.Id == Id) ?? new Col();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// Ajax修改
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(Col data)
        {
            // Uses the same sixteen fields as Add. The record's key is not in prop and is passed
            // to Edit separately as data.Id.
            Dictionary<string, object> prop = new Dictionary<string, object>();
                                    prop.Add("ColName", data.ColName);
                                    prop.Add("ColPicPath", data.ColPicPath);
                                    prop.Add("ColDetail", data.ColDetail);
                                    prop.Add("Recommend", data.Recommend);
                                    prop.Add("ColEnName", data.ColEnName);
                                    prop.Add("Contents", data.Contents);
                                    prop.Add("Url", data.Url);
                                    prop.Add("ListTemp", data.ListTemp);
                                    prop.Add("DetailTemp", data.DetailTemp);
                                    prop.Add("ListTempM", data.ListTempM);
                                    prop.Add("DetailTempM", data.DetailTempM);
                                    prop.Add("ListPageCount", data.ListPageCount);
                                    prop.Add("ClassName", data.ClassName);
                                    prop.Add("SeoTitle", data.SeoTitle);
                                    prop.Add("SeoKeyword", data.SeoKeyword);
                                    prop.Add("SeoDescription", data.SeoDescription);
    		new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("Col", prop, data.Id);
            AddSysLog(data.Id.ToString(), "Col", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Ajax删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list. For example, "3,7,12" causes three Edit calls, each
            // setting Status to -1. The rows stay in the table, and the listing's Status>-1 filter
            // hides them.
            string[] arr = Id.Split(',');
            // The log entry, holding the full list, is written before any row is updated.
            AddSysLog(Id, "Col", "del");
            foreach (string id in arr)
            {
                // int.Parse throws on an empty or non-numeric piece, such as the middle of "3,,7"
                // or the end of "3,". By then the updates for the earlier ids have already been
                // issued.
                int Idint = int.Parse(id);
	    		Dictionary<string, object> prop = new Dictionary<string, object>();//value可传入匿名类、model
                prop.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("Col", prop, Idint);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Ajax开启
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            // Uses the same list and parsing rules as Delete but sets Status to 1, so any listed
            // id is opened, including one previously set to -1.
            string[] arr = Id.Split(',');
            AddSysLog(Id, "Col", "open");
            foreach (string id in arr)
            {
                int Idint = int.Parse(id);
	    		Dictionary<string, object> prop = new Dictionary<string, object>();//value可传入匿名类、model
                prop.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("Col", prop, Idint);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Ajax关闭
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Sets Status to 0. Closed rows still pass Status>-1, so they remain in the listing
            // and the export.
            string[] arr = Id.Split(',');
            AddSysLog(Id, "Col", "close");
            foreach (string id in arr)
            {
                int Idint = int.Parse(id);
	    		Dictionary<string, object> prop = new Dictionary<string, object>();//value可传入匿名类、model
                prop.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("Col", prop, Idint);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Ajax排序
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Passes the new Sort value and the record Id to AdminContentOther.Sort. Unlike the
            // other write actions, no db.SaveChanges call follows here.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("Col", Sort, Id);
            AddSysLog(Id.ToString(), "Col", "sort");
            return "success";
        }
        /// <summary>
        /// 导入ExcelData
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and decodes to a JSON array of row objects.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so element 0 is never imported. A four-element array adds three
            // rows.
            for (int i = 1; i < jsonData.Count; i++)
            {
                LitJson.JsonData obj = jsonData[i];
                // The export titles only ColEnName (英文名), so that is the one value read back
                // from obj; the two dates are set here.
                db.Col.Add(new Col
                {
                                    CreateDate=DateTime.Now,
                                    UpdateDate=DateTime.Now,
                                    ColEnName=obj["英文名"].ToString(),
                });
                // Saving inside the loop commits each row on its own. If row n throws, the rows
                // before it are already stored.
                db.SaveChanges();
            }
            // Logs with id "0" because the import has no single record id.
            AddSysLog("0", "Col", "Import");
            return "success";
        }
        /// <summary>
    	/// 导出Excel
    	/// </summary>
        public JsonResult ExportExcel(Col data)
        {
            // Uses the same filter fields and type codes as IndexData.
            Dictionary<string, string> prop = new Dictionary<string, string>();
                                                prop.Add("ColName", "2");//普通文本框
                                                prop.Add("ColEnName", "2");//普通文本框
            		// Fetches page 1 with up to 20000 rows; like IndexData, Status>-1 leaves
            		// soft-deleted rows out; the false flag differs from IndexData's true.
            		Dictionary<string,object> rd = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("Col", prop, "Id desc", "0", 1, 20000, " and Status>-1", "ColEnName,Recommend",false);
            //自定义处理
            List<Dictionary<string, object>> DicList = rd["data"] as List<Dictionary<string, object>>;
				// Adds RecommendName in the same way as IndexData, so each exported row carries
				// Recommend and RecommendName as well as ColEnName.
				foreach (Dictionary<string, object> d in DicList)
				{
                                                        //单选双选框
                       d["RecommendName"] = d["Recommend"].ToString() == "1" ? "是" : "否";
                }
            // Builds the response. Status is "1", Info is a file name stamped with the current
            // time in yyyy-MM-ddTHH:mm:ss form, and Obj holds the rows.
            Dictionary<string, object> dr = new Dictionary<string, object>();
            dr.Add("Status", "1");
            dr.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dr.Add("Obj", DicList);
            Dictionary<string, object> fieldDic = new Dictionary<string, object>();
			    		// Fields maps row keys to column titles. It has one entry, so ColEnName is
			    		// the only key given a title here.
			    		fieldDic.Add("ColEnName","英文名");
            dr.Add("Fields",fieldDic);
            // Logs with id "0" because the export covers many records.
            AddSysLog("0", "Col", "ExportExcel");
            return Json(dr);
        }
    }
}

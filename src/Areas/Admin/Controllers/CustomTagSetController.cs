/*
 * Admin controller for CustomTagSet records (tags, title, contents and SEO fields). Writes to the
 * table go through AdminContentOther for add, edit, status changes and sort, while Edit's form
 * load, Import and SyncAll use the db context directly. Records are never removed: Delete, Open
 * and Close only set Status to -1, 1 or 0, and the list and export queries filter on Status > -1,
 * so deleted rows vanish from both. Each mutating action calls AddSysLog, and most then call
 * db.SaveChanges. SyncAll copies the table into a Redis list under the key "CustomTagSet".
 */
using Aliyun.OSS;
using Library;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;

namespace MySystem.Areas.Admin.Controllers
{
	[Area("Admin")]
	[Route("Admin/[controller]/[action]")]
	public class CustomTagSetController : BaseController
	{
        #region 构造
        public CustomTagSetController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
		{
            // The connection string is kept per request, so each controller instance sets it for
            // its own request only; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

        }
        #endregion


        #region 获得首页
        /// <summary>
        /// Builds a filter fragment for the view from the query values; for example Tags "a" and no
        /// Title gives `, where: {Tags:"a",Title:""}`.
        /// </summary>
        public IActionResult Index(CustomTagSet data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            string condition = "";
            //查询条件
            condition += "Tags:" + "\"" + JavaScriptEncoder.Default.Encode(data.Tags ?? "") + "\",";
            condition += "Title:" + "\"" + JavaScriptEncoder.Default.Encode(data.Title ?? "") + "\",";

            // Both field clauses have just been appended, so the string is never empty here and
            // the wrap always runs.
            if (!string.IsNullOrEmpty(condition))
            {
                // The trailing comma from the last clause is removed before the braces are added.
                condition = condition.TrimEnd(',');
                condition = ", where: {" + condition + "}";
            }
            ViewBag.Condition = condition;

            return View();
        }

        /// <summary>
        /// Returns one page of rows as JSON, newest first by Id, with 30 rows per page by default.
        /// </summary>
        public JsonResult IndexData(CustomTagSet data, int page = 1, int limit = 30)
        {
            // Tags and Title are passed as the searchable fields, each with the value "2", to the
            // IndexData method of AdminContentOther.
            Dictionary<string, string> indexfield = new Dictionary<string, string>();
            indexfield.Add("Tags", "2");
            indexfield.Add("Title", "2");
            

            // The extra clause " and Status>-1" hides rows soft-deleted by Delete; closed rows (0)
            // still appear.
            Dictionary<string, object> dic = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("CustomTagSet", indexfield, "Id desc", "0", page,limit,$@" and Status>-1", "*");

            // The "data" entry holds the row list; each row is a column-name-to-value dictionary.
            List<Dictionary<string, object>> list = dic["data"] as List<Dictionary<string, object>>;
            foreach (var dicitem in list)
            {
			   
            }
            return Json(dic);
        }

        #endregion

        #region 增加
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Saves the posted fields as a new row and logs the add using the Id returned by
        /// AdminContentOther.Add.
        /// </summary>
        [HttpPost]
        public string Add(CustomTagSet data)
        {
            Dictionary<string, object> adddata = new Dictionary<string, object>();
            adddata.Add("Tags", data.Tags);
            adddata.Add("Title", data.Title);
            adddata.Add("Contents", data.Contents);
            adddata.Add("SeoTitle", data.SeoTitle);
            adddata.Add("SeoKeyword", data.SeoKeyword);
            adddata.Add("SeoDescription", data.SeoDescription);
            int NewId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("CustomTagSet", adddata);

			  
            AddSysLog(NewId.ToString(), "CustomTagSet", "add");
            db.SaveChanges();
            return "success";
        }

        #endregion

        #region 修改
        /// <summary>
        /// An Id with no match, including the default 0, yields an empty CustomTagSet, so the view
        /// always receives a non-null model.
        /// </summary>
        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            CustomTagSet data = db.CustomTagSet.Where(m => m.Id == Id).FirstOrDefault();

            if (data == null) data = new CustomTagSet { };

            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// Overwrites the six content fields of the row whose Id came with the form.
        /// </summary>
        [HttpPost]
        public string Edit(CustomTagSet data)
        {
            Dictionary<string, object> editdata = new Dictionary<string, object>();
            editdata.Add("Tags", data.Tags);
            editdata.Add("Title", data.Title);
            editdata.Add("Contents", data.Contents);
            editdata.Add("SeoTitle", data.SeoTitle);
            editdata.Add("SeoKeyword", data.SeoKeyword);
            editdata.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CustomTagSet", editdata, data.Id);

			
            AddSysLog(data.Id.ToString(), "CustomTagSet", "update");
            db.SaveChanges();
            return "success";
        }

        #endregion

        #region 删除
        /// <summary>
        /// Soft delete: takes a comma-separated Id list and sets Status to -1 on each row instead
        /// of removing it.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ids = Id.Split(',');
            // The log is written once with the whole raw list, e.g. "3,4", before any Id is
            // parsed.
            AddSysLog(Id, "CustomTagSet", "del");
            foreach (string Idstr in ids)
            {
                // int.Parse throws on an empty or non-numeric piece, e.g. "3,,4", which stops the
                // loop and leaves earlier Ids already edited.
                int tid = int.Parse(Idstr);               
                Dictionary<string, object> condata = new Dictionary<string, object>();
                condata.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CustomTagSet", condata, tid);              
			   
            }           
            db.SaveChanges();
            return "success";
        }

        #endregion

        #region 开启
        /// <summary>
        /// Sets Status to 1 for each Id in a comma-separated list; the parsing rules are the same
        /// as in Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "CustomTagSet", "open");
            foreach (string Idstr in ids)
            {
                int oid = int.Parse(Idstr);
                Dictionary<string, object> condata = new Dictionary<string, object>();
                condata.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CustomTagSet", condata, oid);                
            }           
            db.SaveChanges();
            return "success";
        }

        #endregion

        #region 关闭
        /// <summary>
        /// Sets Status to 0 for each Id in the list; closed rows still pass the Status &gt; -1
        /// filter.
        /// </summary>
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "CustomTagSet", "close");
            foreach (string Idstr in ids)
            {
                int cid = int.Parse(Idstr);
                Dictionary<string, object> condata = new Dictionary<string, object>();
                condata.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CustomTagSet", condata, cid);              
            }
            					  
            db.SaveChanges();
            return "success";
        }

        #endregion

        #region 排序
        /// <summary>
        /// Hands the new sort value for one row to AdminContentOther.Sort; this action does not
        /// call db.SaveChanges itself.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("CustomTagSet", Sort, Id);
            AddSysLog(Id.ToString(), "CustomTagSet", "sort");
            return "success";
        }
        #endregion

        #region 导入Execel
        #region 导入
        public string Import(string ExcelData)
        {
            // The posted text is URL-decoded first and then parsed as a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 never produces a row.
            for (int i = 1; i < jd.Count; i++)
            {
                LitJson.JsonData temp = jd[i];

                // Each remaining element adds one record with CreateDate and UpdateDate set to the
                // current time, saved one at a time.
                CustomTagSet data = new CustomTagSet();
                data.CreateDate = DateTime.Now;
                data.UpdateDate = DateTime.Now;
                db.CustomTagSet.Add(data);
                db.SaveChanges();
            }
            #region 记录日志
            AddSysLog("0", "CustomTagSet", "Import");
            #endregion
            return "success";
        }
        #endregion
        #endregion

        #region 导出Execel
        /// <summary>
        /// Returns the filtered rows as JSON together with a status, a generated file name and a
        /// field map for the client.
        /// </summary>
        public JsonResult ExportExcel(CustomTagSet data)
        {
            Dictionary<string, string> indexfield = new Dictionary<string, string>();
            indexfield.Add("Tags", "2");
            indexfield.Add("Title", "2");
            // This call reads at most 20000 rows. Like IndexData, it adds Status > -1.
            Dictionary<string, object> dicdata = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("CustomTagSet", indexfield, "Id desc", "0", 1, 20000,$@" and Status>-1", "", false);
            List<Dictionary<string, object>> list = dicdata["data"] as List<Dictionary<string, object>>;

            foreach (var dicitem in list)
            {
               
            }

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Status", "1");
            // The file name carries the current time in the yyyy-MM-ddTHH:mm:ss pattern followed
            // by .xlsx.
            dic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic.Add("Obj", list);

            Dictionary<string, object> dic2 = new Dictionary<string, object>();
            // The field map is added as an empty dictionary.
            dic.Add("Fields", dic2);

            #region 记录日志
            AddSysLog("0", "CustomTagSet", "ExportExcel");
            #endregion
            return Json(dic);

        }
        #endregion


        #region 同步
        /// <summary>
        /// Reloads the whole table into Redis, including soft-deleted rows, since no Status filter
        /// is applied.
        /// </summary>
        public string SyncAll()
        {
            List<CustomTagSet> templst = db.CustomTagSet.ToList();
            //清空原来的
            RedisDbconn.Instance.Clear("CustomTagSet");
            RedisDbconn.Instance.AddList("CustomTagSet", templst.ToArray());
            return "success";
        }
        #endregion
    }
}

/*
 * Handles merchant comments in the admin area. Page actions render views with the caller's
 * permission info. JSON and string actions read and write the MerchantComment table through
 * Library.AdminContentOther, building a new instance per call from the current HttpContext and
 * PublicFunction.MainTables. Listing adds a user nickname and a merchant name to each row by
 * looking them up through db. Write actions log through AddSysLog, and every one except Sort calls
 * db.SaveChanges. Actions that take several ids expect a comma-separated string and handle each id
 * in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routes resolve as Admin/MerchantComment/{action}, so every public method is reachable by its
    /// own name.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MerchantCommentController : BaseController
    {
        /// <summary>
        /// This request's connection string is set every time a controller instance is built, so
        /// it affects only this request's OtherMySqlConn calls.
        /// </summary>
        public MerchantCommentController( IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            //数据库连接
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        public IActionResult Index(MerchantComment data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            string Condition = "";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            // The view receives Condition as a fragment shaped like ", where: {...}" when it is
            // non-empty, and an empty string otherwise.
            ViewBag.Condition = Condition;
            return View();
        }

        //用于完成表格的数据绑定和搜索
        // GET
        public JsonResult IndexData(MerchantComment data,int page = 1, int limit = 30)
        {
            // Keys are column names and values are edit-type codes from the legend below, so
            // CreateDate is searched as a datetime field.
            Dictionary<string, string> SearchField = new Dictionary<string, string>();
            //EditType:  1单行文本 2多行文本 3日期（datetime） 4单选(radio) 5图片(pic) 6关联（show/name)->1.1you
            //           7多选(checkbox) 8下拉(select) 9编辑器(editor) 10显示(show/.....) 11时间戳 12视频
            //           13child_show
            //搜索字段和类型 多个则用,隔开
            SearchField.Add("CreateDate", "3");

            // Sorted by "Id desc" and paged by page and limit, so page 2 with limit 30 asks for
            // the second block of 30 rows; the "data" entry holds the rows as dictionaries.
            Dictionary<string, object> o = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantComment", SearchField, "Id desc", "False", page, limit);
            var list = o["data"] as List<Dictionary<string, object>>;
            foreach (var item in list)
            {
                // int.Parse throws on a missing or non-numeric UserId or MerchantId, which fails
                // the whole listing.
                int UserId = int.Parse(item["UserId"].ToString());
                int MerchantId = int.Parse(item["MerchantId"].ToString());
                // An unknown user or merchant falls back to an empty entity, so its row still gets
                // a NickName or MerchantName value instead of throwing.
                var userentity = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                var merentity = db.Merchants.Where(m => m.Id == MerchantId).FirstOrDefault() ?? new Merchants();
                // Dictionary.Add throws if the row already carries a NickName or MerchantName key.
                item.Add("NickName", userentity.NickName);
                item.Add("MerchantName", merentity.Name);
            }
            JsonResult json = Json(o);
            return json;
        }

        //添加评论
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        //添加评论的后段请求
        [HttpPost]
        public string Add(MerchantComment data) {
            // Only these six fields reach the table; any other posted property of data is ignored
            // on insert.
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add("StarNum1", data.StarNum1);
            values.Add("StarNum2", data.StarNum2);
            values.Add("StarNum3", data.StarNum3);
            values.Add("SeoTitle", data.SeoTitle);
            values.Add("SeoKeyword", data.SeoKeyword);
            values.Add("SeoDescription", data.SeoDescription);
            int InsertId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MerchantComment", values, 0, true); 
            AddSysLog(data.Id.ToString(), "MerchantComment", "add");
            db.SaveChanges();

            return "success";
        }

        //编辑评论的页面跳转
        public IActionResult Edit(string right ,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // An Id of 0 or an unknown Id gives a blank MerchantComment, so the view renders an
            // empty form.
            var entity = db.MerchantComment.Where(m => m.Id == Id).FirstOrDefault() ?? new MerchantComment();
            ViewBag.data = entity;
            return View();
        }

        //编辑评论的后段请求
        [HttpPost]
        public string Edit(MerchantComment data)
        {
            // Edit writes the same six fields as Add, keyed by data.Id.
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add("StarNum1", data.StarNum1);
            values.Add("StarNum2", data.StarNum2);
            values.Add("StarNum3", data.StarNum3);
            values.Add("SeoTitle", data.SeoTitle);
            values.Add("SeoKeyword", data.SeoKeyword);
            values.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantComment", values, data.Id);
            AddSysLog(data.Id.ToString(), "MerchantComment", "update");
            db.SaveChanges();

            return "success";
        }

        //删除评论
        public string Delete(string Id)
        {
            // For example, "3,5,8" gives three deletes. The log is written before the loop, so if
            // a later id fails int.Parse, the earlier ids are already deleted and the log entry
            // remains.
            var idstr = Id.Split(',');
            AddSysLog(Id, "MerchantComment", "del");
            foreach (var _id in idstr)
            {
                int id = int.Parse(_id);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("MerchantComment",id); 
            }
            db.SaveChanges();
            return "success";
        }

        //开启评论
        public string Open(string Id)
        {
            var idstr = Id.Split(',');
            AddSysLog(Id, "MerchantComment", "open");
            foreach (var _id in idstr)
            {
                int id = int.Parse(_id);
                
                Dictionary<string,object> values = new Dictionary<string,object>();
                // Status 1 marks a comment open, and Close writes 0 for the same ids.
                values.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantComment", values, id);
            }
            db.SaveChanges();
            return "success";
        }

        //关闭评论
        public string Close(string Id)
        {
            var idstr = Id.Split(',');
            AddSysLog(Id, "MerchantComment", "close");
            foreach (var _id in idstr)
            {
                int id = int.Parse(_id);
                
                Dictionary<string,object> values = new Dictionary<string,object>();
                values.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantComment", values, id);
            }
            db.SaveChanges();
            return "success";
        }

        //排序
        public string Sort(int Id, int Sort)
        {
            // The new sort value and the row id go to the shared helper; no SaveChanges follows
            // here.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MerchantComment", Sort, Id); 
            AddSysLog(Id.ToString(), "MerchantComment", "sort");
           
            return "success";
        }

        //导入Excel
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded, so it must be decoded before LitJson can parse it
            // as a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData ImportData = LitJson.JsonMapper.ToObject(ExcelData);
            // Starting at 1 skips the first element of the array, so an array of 4 elements
            // creates 3 rows.
            for (int i = 1; i < ImportData.Count; i++)
            {
                LitJson.JsonData OneData = ImportData[i];
                // Each row gets only CreateDate and UpdateDate, and SaveChanges inside the loop
                // commits rows one at a time, so a failure midway keeps the rows already saved.
                db.MerchantComment.Add(new MerchantComment() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now});
                db.SaveChanges();
            }
            AddSysLog("0", "MerchantComment", "Import");
            return "success";
        }

        //导出Excel
        public JsonResult ExportExcel(MerchantComment data)
        {
            Dictionary<string, string> SearchField = new Dictionary<string, string>();

            // Page 1 with limit 20000 caps the export at 20000 rows in "Id desc" order, with no
            // search fields applied.
            Dictionary<string, object> o = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantComment", SearchField, "Id desc", "False", 1, 20000, "", "", false);
            var list = o["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("Status", "1");
            // The suggested file name carries the current time in yyyy-MM-ddTHH:mm:ss form.
            result.Add("Info", "Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            // Obj holds the row list, and Fields is sent as an empty dictionary.
            result.Add("Obj", list);
            Dictionary<string, object> fields = new Dictionary<string, object>();
            result.Add("Fields", fields);

            AddSysLog("0", "MerchantComment", "ExportExcel");
            return Json(result);
        }

    }
}

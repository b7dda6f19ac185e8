/*
 * Backs the admin screens for MsgPush records: a list page and its JSON grid data, add and edit
 * forms with their posts, status changes, sorting, import from posted JSON and export. Reads and
 * writes go through AdminContentOther on PublicFunction.BsTables, while Edit's form load and
 * Import use the bsdb context directly. Most writes call AddSysLog and then bsdb.SaveChanges. The
 * status actions store -1 for Delete, 0 for Close and 1 for Open. The list data and the export
 * share the same column map and Status filter, and both swap each row's TemplateId for
 * RelationClass.GetMsgTemplateInfo output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using LitJson;
using MySystem.BsModels;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 消息推送
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MsgPushController : BaseController
    {
        public MsgPushController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Points this request's connection string at the BsSqlConnStr setting each time the
            // controller is built; it is kept per request, so other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }

        /// <summary>
        /// 消息推送列表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult Index(MsgPush data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // Builds a JavaScript object-literal fragment that the view appends to its grid
            // options. All three fields are always written, so the string always ends in a comma
            // that TrimEnd removes. For example, ClientType "1", a null Title and TemplateId 0
            // give `, where: {ClientType:"1",Title:"",TemplateId:"0"}`.
            string Condition = "";
            Condition += "ClientType:\"" + JsString(data.ClientType) + "\",";
            Condition += "Title:\"" + JsString(data.Title) + "\",";
            Condition += "TemplateId:\"" + JsString(data.TemplateId) + "\",";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                // The leading ", " lets the view place this directly after other arguments or
                // options.
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;

            return View();
        }

        /// <summary>
        /// Turns any value into a string literal body. Null becomes empty, and
        /// JavaScriptEncoder.Default escapes quotes, backslashes and characters outside Basic
        /// Latin, so a title like a"b cannot end the literal early.
        /// </summary>
        private static string JsString(object value)
        {
            return JavaScriptEncoder.Default.Encode(Convert.ToString(value) ?? "");
        }

        /// <summary>
        /// 获取消息推送列表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public JsonResult IndexData(MsgPush data, int page=1,int limit=30)
        {
            // Names the searchable columns, each with a code that IndexData interprets.
            // ExportExcel builds the same map, so change both together to keep export filters in
            // step with the grid.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ClientType", "1");
            dic.Add("CreateDate", "3");
            dic.Add("Title", "2");
            dic.Add("TemplateId", "1");
            // Requests one page ordered by Id descending, with all columns. The extra SQL fragment
            // keeps only rows whose Status is above -1, which hides rows marked by Delete. The
            // result's "data" key holds the rows as column dictionaries.
            Dictionary<string, object> dicData = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("MsgPush", dic, "Id desc", "0", page, limit," and Status>-1", "*", true);
            List<Dictionary<string, object>> dataList = dicData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> d in dataList)
            {
                // Replaces the numeric template id with the lookup result for display. A null or
                // non-numeric TemplateId makes this line throw, which fails the whole request.
                d["TemplateId"] = RelationClass.GetMsgTemplateInfo(int.Parse(d["TemplateId"].ToString()));
            }

            return Json(dicData);
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Add(MsgPush data)
        {
            // Maps each posted field to its column. The Edit post sends the same set, so a new
            // column must be added in both places. CreateDate, UpdateDate and Status are not sent
            // here.
            Dictionary<string, object> dicInfo = new Dictionary<string, object>();
            dicInfo.Add("ClientType", data.ClientType);
            dicInfo.Add("Url", data.Url);
            dicInfo.Add("Title", data.Title);
            dicInfo.Add("Details", data.Details);
            dicInfo.Add("IsSilent", data.IsSilent);
            dicInfo.Add("Devices", data.Devices);
            dicInfo.Add("TemplateId", data.TemplateId);
            dicInfo.Add("AutoPushDate", data.AutoPushDate);
            dicInfo.Add("Mobiles", data.Mobiles);
            dicInfo.Add("SeoTitle", data.SeoTitle);
            dicInfo.Add("SeoKeyword", data.SeoKeyword);
            dicInfo.Add("SeoDescription", data.SeoDescription);
            int r = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("MsgPush", dicInfo, 0, true);
            //添加系统日志
            AddSysLog(data.Id.ToString(), "MsgPush", "add");
            // Commits whatever bsdb is tracking; the insert itself went through AdminContentOther.
            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult Edit(string right,int Id=0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // When no row has this Id (including the default 0), an empty MsgPush is used so the
            // view gets a blank model instead of null.
            MsgPush data = bsdb.MsgPush.FirstOrDefault(m=>m.Id==Id)??new MsgPush();
            ViewBag.data = data;

            return View();
        }


        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(MsgPush data)
        {
            Dictionary<string, object> dicInfo = new Dictionary<string, object>();
            dicInfo.Add("ClientType", data.ClientType);
            dicInfo.Add("Url", data.Url);
            dicInfo.Add("Title", data.Title);
            dicInfo.Add("Details", data.Details);
            dicInfo.Add("IsSilent", data.IsSilent);
            dicInfo.Add("Devices", data.Devices);
            dicInfo.Add("TemplateId", data.TemplateId);
            dicInfo.Add("AutoPushDate", data.AutoPushDate);
            dicInfo.Add("Mobiles", data.Mobiles);
            dicInfo.Add("SeoTitle", data.SeoTitle);
            dicInfo.Add("SeoKeyword", data.SeoKeyword);
            dicInfo.Add("SeoDescription", data.SeoDescription);
            // Updates the row whose Id came with the post, using the column map built above.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgPush", dicInfo, data.Id);
            //添加系统日志
            AddSysLog(data.Id.ToString(), "MsgPush", "update");
            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list, so "3,7" marks two rows. The log call runs once with
            // the whole string before any row changes. A bad piece, such as the empty one in "3,",
            // makes int.Parse throw after the earlier items' Edit calls have already run.
            string[] Ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "MsgPush", "del");
            foreach (string AId in Ids)
            {
                int intId = int.Parse(AId);

                Dictionary<string, object> dicInfo = new Dictionary<string, object>();
                // Sets Status to -1 instead of removing the row; the Status>-1 filter in IndexData
                // and ExportExcel then hides it.
                dicInfo.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgPush", dicInfo, intId);
            }
            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 开启
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            // Same list handling as Delete, but sets Status to 1.
            string[] Ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "MsgPush", "open");
            foreach (string AId in Ids)
            {
                int intId = int.Parse(AId);

                Dictionary<string, object> dicInfo = new Dictionary<string, object>();
                dicInfo.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgPush", dicInfo, intId);
            }
            bsdb.SaveChanges();
            return "success";
        }


        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Same list handling as Delete, but sets Status to 0.
            string[] Ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "MsgPush", "close");
            foreach (string AId in Ids)
            {
                int intId = int.Parse(AId);

                Dictionary<string, object> dicInfo = new Dictionary<string, object>();
                dicInfo.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("MsgPush", dicInfo, intId);
            }
            bsdb.SaveChanges();
            return "success";
        }
        
        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id,int Sort)
        {
            // Sends the new sort value for one row to AdminContentOther.Sort. No bsdb.SaveChanges
            // call follows here.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("MsgPush", Sort, Id);
            AddSysLog(Id.ToString(), "MsgPush", "sort");
            return "success";
        }

        /// <summary>
        /// 导入
        /// </summary> 
        /// <param name="ExcelData"></param> 
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The JSON array arrives URL-encoded, so it is decoded before LitJson parses it.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jd = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so element 0 is never imported. For [x, rowA, rowB], two records
            // are added.
            for (int i = 1; i < jd.Count; i++)
            {
                JsonData _jd = jd[i];
                // Each row must supply every key read below. IsSilent and TemplateId pass through
                // function.CheckInt before parsing, and an AutoPushDate that does not parse as a
                // date is stored as null.
                bsdb.MsgPush.Add(new MsgPush { 
                    CreateDate=DateTime.Now,
                    UpdateDate = DateTime.Now,
                    ClientType = _jd["ClientType"].ToString(),
                    Url = _jd["Url"].ToString(),
                    Title = _jd["Title"].ToString(),
                    Details = _jd["Details"].ToString(),
                    IsSilent = ulong.Parse(function.CheckInt(_jd["IsSilent"].ToString())),
                    Devices = _jd["Devices"].ToString(),
                    TemplateId = int.Parse(function.CheckInt(_jd["TemplateId"].ToString())),
                    AutoPushDate = DateTime.TryParse(_jd["AutoPushDate"].ToString(), out DateTime autoPushDate) ? autoPushDate : (DateTime?)null,
                    Mobiles = _jd["Mobiles"].ToString(),
                    SeoTitle = _jd["SeoTitle"].ToString(),
                    SeoKeyword = _jd["SeoKeyword"].ToString(),
                    SeoDescription = _jd["SeoDescription"].ToString()
                });
                // Saves after every row, so rows added before a failing row stay committed.
                bsdb.SaveChanges();
            }
            AddSysLog("0", "MsgPush", "Import");
            return "success";
        }

        /// <summary>
        /// 导出
        /// </summary> 
        /// <returns></returns>
        public JsonResult ExportExcel(MsgPush data)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ClientType", "1");
            dic.Add("CreateDate", "3");
            dic.Add("Title", "2");
            dic.Add("TemplateId", "1");
            // Export reads up to 20000 rows from page 1 with the same status filter as IndexData,
            // so soft-deleted rows (Status -1) are left out.
            Dictionary<string, object> dicData = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("MsgPush", dic, "Id desc", "0", 1, 20000, " and Status>-1", "",false);
            List<Dictionary<string, object>> dataList = dicData["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> d in dataList)
            {
                // Same TemplateId replacement as IndexData, so exported rows show the lookup
                // result instead of the id.
                d["TemplateId"] = RelationClass.GetMsgTemplateInfo(int.Parse(d["TemplateId"].ToString()));
            }

            // Builds the reply for the front end. Status is "1", Info is a file name stamped with
            // the time in yyyy-MM-ddTHH:mm:ss form, Obj holds the rows and Fields is an empty
            // dictionary.
            Dictionary<string, object> dic2 = new Dictionary<string, object>();
            dic2.Add("Status", "1");
            dic2.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic2.Add("Obj", dataList);
            Dictionary<string, object> fields = new Dictionary<string, object>();
            dic2.Add("Fields", fields);

            // The log records "0" as the id because the export spans many rows.
            AddSysLog("0", "MsgPush", "ExportExcel");
            return Json(dic2);
        }

       
    }
}

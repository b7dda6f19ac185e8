/*
 * Admin pages and endpoints for managing SchoolMorningMeet records. Listing and export read rows
 * through AdminContentOther.IndexData, and add, edit, status changes and sorting write through the
 * same helper, with each change also logged through AddSysLog. All the writers share one Status
 * column: 1 and 0 switch between the two display labels, and -1 marks a record as removed, which
 * the list and export filters then hide. Form screens come in pairs: a GET puts RightInfo and the
 * right string in ViewBag and renders the view, and a POST saves the data and returns the plain
 * string "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class SchoolMorningMeetController : BaseController
    {
        public SchoolMorningMeetController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This request's connection string is set on every request, since each controller
            // instance is built per request; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        public IActionResult Index(SchoolMorningMeet data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Returns one page of rows as JSON, 30 per page unless limit says otherwise, with the
        /// newest Id first.
        /// </summary>
        public JsonResult IndexData(SchoolMorningMeet data,int page=1, int limit = 30)
        {
            // Maps each searchable column to the match code that IndexData expects; other columns
            // cannot be filtered from the list.
            Dictionary<string, string> OrgSearch = new Dictionary<string, string> {
                    {"Title", "1"},
                    {"CreateDate", "3"},
                    {"Lecturer", "1"},
        };
            // Leaves out soft-deleted rows, whose Status is -1, so records passed to Delete vanish
            // from the list but stay in the table.
            string filterStr = " and Status>-1";
            var retResult = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("SchoolMorningMeet", OrgSearch, "Id desc", "0", page, limit, filterStr, "*", true);
            var t = retResult["data"] as List<Dictionary<string, object>>;
            foreach (var dic in t)
            {
                // Rows with Status "1" get the first label and every other value, including 0 from
                // Close, gets the second.
                dic["StatusName"] = dic["Status"].ToString() == "1" ? "正常" : "关闭";
            }
            return Json(retResult);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(SchoolMorningMeet data)
        {
            // Only these nine columns are sent; Id, Status and the dates are not set here.
            var Info = new Dictionary<string, object>();
            Info.Add("Title", data.Title);
            Info.Add("Lecturer", data.Lecturer);
            Info.Add("Photo", data.Photo);
            Info.Add("StudyPerson", data.StudyPerson);
            Info.Add("Url", data.Url);
            Info.Add("Contents", data.Contents);
            Info.Add("SeoTitle", data.SeoTitle);
            Info.Add("SeoKeyword", data.SeoKeyword);
            Info.Add("SeoDescription", data.SeoDescription);
            int id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("SchoolMorningMeet", Info, 0, true);
            AddSysLog(data.Id.ToString(), "SchoolMorningMeet", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or missing Id gives an empty entity, so the same view renders as a blank
            // form instead of failing.
            var item = db.SchoolMorningMeet.FirstOrDefault(m => m.Id == Id) ?? new SchoolMorningMeet();
            ViewBag.data = item;
            return View();
        }
        
        [HttpPost]
        public string Edit(SchoolMorningMeet data)
        {
            var Info = new Dictionary<string, object>();
            Info.Add("Title", data.Title);
            Info.Add("Lecturer", data.Lecturer);
            Info.Add("Photo", data.Photo);
            Info.Add("StudyPerson", data.StudyPerson);
            Info.Add("Url", data.Url);
            Info.Add("Contents", data.Contents);
            Info.Add("SeoTitle", data.SeoTitle);
            Info.Add("SeoKeyword", data.SeoKeyword);
            Info.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SchoolMorningMeet", Info, data.Id);
            AddSysLog(data.Id.ToString(), "SchoolMorningMeet", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Soft-deletes every id in a comma-separated list, such as "3,7", by setting Status to -1
        /// on each.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Arr = Id.Split(new char[] { ',' });
            AddSysLog(Id, "SchoolMorningMeet", "del");
            foreach (string item in Arr)
            {
                // int.Parse throws on any piece that is not a whole number; for example "3,"
                // leaves an empty last piece. The request then fails after AddSysLog has run and
                // the earlier ids have already been passed to Edit.
                int id = int.Parse(item);
                var Info = new Dictionary<string, object>();
                Info.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SchoolMorningMeet", Info, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 1 on each id in the comma-separated list, which restores the first
        /// display label and also brings back rows hidden by Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] Arr = Id.Split(new char[] { ',' });
            AddSysLog(Id, "SchoolMorningMeet", "open");
            foreach (string item in Arr)
            {
                int id = int.Parse(item);
                var Info = new Dictionary<string, object>();
                Info.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SchoolMorningMeet", Info, id);
            }
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// Sets Status to 0 on each listed id, so they keep showing in the list under the second
        /// label.
        /// </summary>
        public string Close(string Id)
        {
            string[] Arr = Id.Split(new char[] { ',' });
            AddSysLog(Id, "SchoolMorningMeet", "close");
            foreach (string item in Arr)
            {
                int id = int.Parse(item);
                var Info = new Dictionary<string, object>();
                Info.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("SchoolMorningMeet", Info, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value for one record to the helper and logs it; no SaveChanges
        /// follows here.
        /// </summary>
        public string Sort(int Id,int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("SchoolMorningMeet", Sort, Id);
            AddSysLog(Id.ToString(), "SchoolMorningMeet", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData result = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so the first element of the decoded array is skipped. Each
            // remaining element adds one record stamped with the current time, and it is saved
            // straight away.
            for (int i = 1; i < result.Count; i++)
            {
                JsonData item = result[i];
      
                db.SchoolMorningMeet.Add(new SchoolMorningMeet()
                {
                    CreateDate = System.DateTime.Now,
                    UpdateDate = System.DateTime.Now
                });
                db.SaveChanges();

            }
            AddSysLog( "0", "SchoolMorningMeet", "Import");
            return "success";
        }

        public JsonResult ExportExcel(SchoolMorningMeet data)
        {
            Dictionary<string, string> OrgSearch = new Dictionary<string, string> {
                    {"Title", "1"},
                    {"CreateDate", "3"},
                    {"Lecturer", "1"},
        };
            string filterStr = " and Status>-1";
            // Fetches up to 20000 rows from page 1 with the same search and Status filter as the
            // list, so a larger result set is cut off.
            var srcResult = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("SchoolMorningMeet", OrgSearch, "Id desc", "0", 1, 20000, filterStr,"",false);
            var t = srcResult["data"] as List<Dictionary<string, object>>;
            foreach (var dic in t)
            {
                dic["StatusName"] = dic["Status"].ToString() == "1" ? "正常" : "关闭";
            }
            // The file name is the prefix plus the current local time in yyyy-MM-ddTHH:mm:ss form
            // and ".xlsx"; Obj carries the rows with StatusName added.
            var response = new Dictionary<string, object> {
                {"Status", "1"},
                {"Info", ("Excel报表-") + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx"},
                {"Obj", t}
            };          

            // Fields is sent as an empty dictionary, so the response names no column titles.
            Dictionary<string, object> titleInfo = new Dictionary<string, object>();
            response.Add("Fields", titleInfo);

           AddSysLog( "0", "SchoolMorningMeet", "ExportExcel");
           
           return Json(response);
           
        }
    }
}

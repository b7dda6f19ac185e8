/*
 * Serves the admin views and JSON endpoints that manage PageUpdateInfo rows, which hold per-page
 * settings such as colors, title, buttons and a module version. Listing, adding, editing, status
 * changes, sorting and deleting go through Library.AdminContentOther on the PageUpdateInfo table,
 * while version bumps, imports and template discovery use the db context directly. UpdateTemplate
 * fills the SystemFiles field through GetSystemFiles and scan, then adds a row for each .html file
 * under template/app/<Kind> that has none yet. The Kind value is stored in SeoKeyword, which
 * IndexData filters on and SyncAll uses to build the cache key pattern it clears.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using MySystem.Models;
using System.Linq;
using LitJson;
using System.Web;
using System.Text.RegularExpressions;
using System.IO;
namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PageUpdateInfoController : BaseController
    {
        /// <summary>
        /// File paths collected by scan during one UpdateTemplate call; GetSystemFiles replaces the
        /// list at the start of each call, so it must run before the list is read.
        /// </summary>
        private List<string> SystemFiles;
        public PageUpdateInfoController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Every controller instance points this request's connection string at the configured
            // SqlConnStr before any action runs; other requests are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString(); 
        }

        public IActionResult Index(PageUpdateInfo data, string right)
        {
            // Passes the base controller's RightInfo and the caller's right value through to the
            // view unchanged.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string Condition = "";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            return View();
        }
        
        public JsonResult IndexData(PageUpdateInfo data, string Kind = "default", int page = 1, int limit = 30)
        {
            Dictionary<string, string> RelatedTables = new Dictionary<string, string>();

            // Doubles backslashes and single quotes before the value is embedded in a quoted
            // condition, and turns a null Kind into an empty string; for example Kind a'b gives
            // the condition " and SeoKeyword='a''b'".
            string SafeKind = (Kind ?? "").Replace("\\", "\\\\").Replace("'", "''");
            string Condition = " and SeoKeyword='"+SafeKind+"'";
            // Sorts by ModulePath ascending, then newest Id first, and returns whatever dictionary
            // the library builds for the requested page and limit.
            Dictionary<string, object> retObj = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PageUpdateInfo", RelatedTables, "ModulePath asc, Id desc", "False", page, limit, Condition, "*", true);
            return Json(retObj);
        }

        public IActionResult Add()
        {
            ViewBag.right = _accessor.HttpContext.Request.Query["right"];
            return View();
        }

        [HttpPost]
        public string Add(PageUpdateInfo data)
        {
            // Copies each editable field by name into the column map the library inserts; a field
            // missing here is not written.
            Dictionary<string, object> pairs = new Dictionary<string, object>();

            pairs.Add("ModuleVersion", data.ModuleVersion);
            pairs.Add("ModulePath", data.ModulePath);
            pairs.Add("BgColor", data.BgColor);
            pairs.Add("TextColor", data.TextColor);
            pairs.Add("StatusBarStyle", data.StatusBarStyle);
            pairs.Add("ShowTitle", data.ShowTitle);
            pairs.Add("Title", data.Title);
            pairs.Add("IsScrollBar", data.IsScrollBar);
            pairs.Add("IsSkid", data.IsSkid);
            pairs.Add("LeftBtn1", data.LeftBtn1);
            pairs.Add("LeftBtn2", data.LeftBtn2);
            pairs.Add("RightBtn1", data.RightBtn1);
            pairs.Add("RightBtn2", data.RightBtn2);
            pairs.Add("LeftAction1", data.LeftAction1);
            pairs.Add("LeftAction2", data.LeftAction2);
            pairs.Add("RightAction1", data.RightAction1);
            pairs.Add("RightAction2", data.RightAction2);
            pairs.Add("GotoPages", data.GotoPages);
            pairs.Add("MustUpdate", data.MustUpdate);
            pairs.Add("SeoTitle", data.SeoTitle);
            pairs.Add("SeoDescription", data.SeoDescription);
            int retid = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PageUpdateInfo", pairs, 0, true);

            // The log entry uses data.Id from the posted model, not retid returned by the insert.
            AddSysLog(data.Id.ToString(), "PageUpdateInfo", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(int Id = 0)
        {
            ViewBag.right = _accessor.HttpContext.Request.Query["right"];
            // An unknown or zero Id yields a new empty PageUpdateInfo, so the view renders a blank
            // form instead of failing.
            PageUpdateInfo? data = db.PageUpdateInfo.Where(m => m.Id == Id).FirstOrDefault();
            if (data == null)
            {
                data = new PageUpdateInfo();
            }
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(PageUpdateInfo data)
        {
            // Carries the same column set as Add, and the row to change is chosen by data.Id.
            Dictionary<string, object> pairs = new Dictionary<string, object>();
            
            pairs.Add("ModuleVersion", data.ModuleVersion);
            pairs.Add("ModulePath", data.ModulePath);
            pairs.Add("BgColor", data.BgColor);
            pairs.Add("TextColor", data.TextColor);
            pairs.Add("StatusBarStyle", data.StatusBarStyle);
            pairs.Add("ShowTitle", data.ShowTitle);
            pairs.Add("Title", data.Title);
            pairs.Add("IsScrollBar", data.IsScrollBar);
            pairs.Add("IsSkid", data.IsSkid);
            pairs.Add("LeftBtn1", data.LeftBtn1);
            pairs.Add("LeftBtn2", data.LeftBtn2);
            pairs.Add("RightBtn1", data.RightBtn1);
            pairs.Add("RightBtn2", data.RightBtn2);
            pairs.Add("LeftAction1", data.LeftAction1);
            pairs.Add("LeftAction2", data.LeftAction2);
            pairs.Add("RightAction1", data.RightAction1);
            pairs.Add("RightAction2", data.RightAction2);
            pairs.Add("GotoPages", data.GotoPages);
            pairs.Add("MustUpdate", data.MustUpdate);
            pairs.Add("SeoTitle", data.SeoTitle);
            pairs.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PageUpdateInfo", pairs, data.Id);

            AddSysLog(data.Id.ToString(), "PageUpdateInfo", "update");
            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9"; an empty or non-numeric entry (for
            // example after a trailing comma) makes int.Parse throw.
            string[] IdArray = Id.Split(',');
            // The log call runs before any entry is parsed, so it is made even when a later entry
            // fails to parse.
            AddSysLog(Id, "PageUpdateInfo", "del");
            foreach (string it in IdArray)
            {
                // Each id is deleted through its own AdminContentOther instance, one call per id.
                int DelId = int.Parse(it); new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("PageUpdateInfo", DelId);
            }
            db.SaveChanges();
            return "success";
        }
        public string Open(string Id)
        {
            // Same comma-separated id handling as Delete; each listed row gets Status set to 1.
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "PageUpdateInfo", "open");
            foreach (string it in IdArray)
            {
                int DelId = int.Parse(it); Dictionary<string, object> pairs = new Dictionary<string, object>();
                pairs.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PageUpdateInfo", pairs, DelId);
            }

            db.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            // Same comma-separated id handling as Delete; each listed row gets Status set to 0.
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "PageUpdateInfo", "close");
            foreach (string it in IdArray)
            {
                int DelId = int.Parse(it); Dictionary<string, object> pairs = new Dictionary<string, object>();
                pairs.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PageUpdateInfo", pairs, DelId);
            }
            db.SaveChanges();
            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            // The library receives the new sort value first and the row id second; no
            // db.SaveChanges call is made here.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PageUpdateInfo", Sort, Id);
            AddSysLog(Id.ToString(), "PageUpdateInfo", "sort");
            return "success";
        }
        
        public string Import(string ExcelData)
        {
            // The posted data arrives URL-encoded and must decode to a JSON array for the indexed
            // access below.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData d = JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so element 0 of the array never produces a row; each further
            // element adds one record with only the two dates set, saved one at a time.
            for (int i = 1; i < d.Count; i++)
            {
                JsonData t = d[i];
                db.PageUpdateInfo.Add(new PageUpdateInfo() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
                db.SaveChanges();
            }

            AddSysLog("0", "PageUpdateInfo", "Import");
            return "success";
        }

        
        public JsonResult ExportExcel(PageUpdateInfo data)
        {
            Dictionary<string, string> RelatedTables = new Dictionary<string, string>();

            // Requests page 1 with a limit of 20000, unfiltered and ordered by Id descending.
            Dictionary<string, object> retObj = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("PageUpdateInfo", RelatedTables, "Id desc", "False", 1, 20000, "", "", false);
            // The as cast gives null if the library's data entry is not a list of dictionaries,
            // and that null is returned as Obj.
            List<Dictionary<string, object>> retData = retObj["data"] as List<Dictionary<string, object>>;
            Dictionary<string, object> pairs = new Dictionary<string, object>();
            pairs.Add("Status", "1");
            // The file name takes a timestamp in the pattern yyyy-MM-ddTHH:mm:ss after the fixed
            // prefix.
            pairs.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            pairs.Add("Obj", retData);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            pairs.Add("Fields", Fields);
            AddSysLog("0", "PageUpdateInfo", "ExportExcel");
            return Json(pairs);
        }


        public string UpdateVersion(int Id)
        {
            {
                // When no row has this Id nothing changes and the method still returns success.
                PageUpdateInfo? dbdata = db.PageUpdateInfo.Where(m => m.Id == Id).FirstOrDefault();
                if (dbdata != null)
                {
                    // Adds one to the stored version, for example 3 becomes 4, and saves
                    // immediately.
                    dbdata.ModuleVersion += 1;
                    db.SaveChanges();
                }
            }
            return "success";
        }
        public string UpdateTemplate(string Kind = "default")
        {
            // The first SystemSet row is read, or an empty one is used when the table has none,
            // before it is handed to GetSystemFiles.
            SystemSet? setting = db.SystemSet.FirstOrDefault();
            if (setting == null)
            {
                setting = new SystemSet();
            }
            GetSystemFiles(setting,Kind);
            foreach (string item in SystemFiles)
            {
                string template = item.Substring(item.LastIndexOf("/")+1);
                if (template.EndsWith(".html"))
                {
                    {
                        // A page counts as already recorded when a row matches both the file name
                        // and the Kind, so the same file name may exist once per Kind.
                        var ret = db.PageUpdateInfo.Where(m => m.ModulePath == template && m.SeoKeyword==Kind).FirstOrDefault();
                        if (ret == null)
                        {
                            // The file is read again from the Kind folder root joined with the
                            // bare file name.
                            string Content = Library.function.ReadInstanceByFull(Library.function.ReadInstance("/WebRootPath.txt") + "/template/app/"+Kind+"/" + template);
                            if (!string.IsNullOrEmpty(Content))
                            {
                                string seo_title = "";
                                string seo_keyword = "";
                                // The lazy pattern takes the first <title>...</title> pair;
                                // without RegexOptions.Singleline a title broken across lines does
                                // not match and both values stay empty.
                                Match match = new Regex("<title>.*?</title>", RegexOptions.IgnoreCase).Match(Content);
                                if (match.Success)
                                {
                                    seo_title = match.Value.Replace("<title>", "").Replace("</title>", "");
                                    if (seo_title.Contains("-"))
                                    {
                                        // Uses the text after the last dash, so "Shop-My Cart"
                                        // gives "My Cart"; a title with no dash is used whole.
                                        seo_keyword = seo_title.Substring(seo_title.LastIndexOf("-") + 1);
                                    }
                                    else
                                    {
                                        seo_keyword = seo_title;
                                    }
                                }
                                // Kind goes into SeoKeyword and the title-derived text into Title,
                                // with fixed defaults for colors, the left back button, scrolling
                                // and version 1.
                                ret =db.PageUpdateInfo.Add(new PageUpdateInfo() {
                                    CreateDate = DateTime.Now ,
                                    UpdateDate = DateTime.Now ,
                                    SeoTitle = seo_title,
                                    SeoKeyword = Kind,
                                    LeftAction1 = "{\"Url\":\"GoBack#{\\\"Level\\\":\\\"1\\\"}\",\"Jump\":\"1\",\"Kind\":\"2\"}",
                                    LeftBtn1 = "static/images/left.png", 
                                    IsSkid = 1,
                                    IsScrollBar =  0, 
                                    Title = seo_keyword, 
                                    ShowTitle =  1, 
                                    StatusBarStyle =  "default", 
                                    TextColor =  "FFFFFF", 
                                    BgColor =  "FD7538", 
                                    ModulePath =  template, 
                                    ModuleVersion = 1 
                                }).Entity;
                                db.SaveChanges();
                            }
                        }
                    }

                }
            }
            string ret2 = "success";
            return ret2;
        }

        private void GetSystemFiles(SystemSet set,string Kind="default")
        {
            SystemFiles = new List<string>();
            // The base folder comes from the path stored in WebRootPath.txt, with Kind appended as
            // a subfolder.
            string basePath = Library.function.ReadInstance("/WebRootPath.txt") + "/template/app/";
            string path = basePath + Kind + "/";
            // When Kind resolves outside the app template folder the list stays empty and
            // UpdateTemplate adds nothing.
            if (!IsInsideFolder(basePath, path)) return;
            FileSystemInfo info = new DirectoryInfo(path);
            scan(info);
        }
        private static bool IsInsideFolder(string baseDir, string path)
        {
            // GetFullPath resolves segments such as "..", so a Kind of "../x" lands outside root
            // and fails the prefix test.
            string root = Path.GetFullPath(baseDir);
            // The trailing separator keeps a sibling such as app2 from matching the prefix app.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            // Ordinal comparison is exact and case-sensitive.
            return full.StartsWith(root, StringComparison.Ordinal);
        }
        private void scan(FileSystemInfo info)
        {
            // A missing folder or a plain file leaves SystemFiles unchanged.
            if (!info.Exists) return;
            DirectoryInfo? dir = info as DirectoryInfo;
            if (dir == null) return;
            FileSystemInfo[] files = dir.GetFileSystemInfos();
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo? file = files[i] as FileInfo;
                if (file != null)
                    SystemFiles.Add(file.FullName.Substring(file.FullName.IndexOf("template")).Replace("\\", "/"));
                else scan(files[i]);
            }
        }


        public string SyncAll(string Kind = "default")
        {
            SystemSet? setting = db.SystemSet.FirstOrDefault();
            if (setting == null)
            {
                setting = new SystemSet();
            }
            // The first SystemSet row, or an empty one when the table has none, is written to the
            // SystemSet cache key.
            RedisDbconn.Instance.Set("SystemSet", setting);
            List<PageUpdateInfo> list = db.PageUpdateInfo.Where(m=>m.SeoKeyword==Kind).ToList();
            // Removes the cache entries whose keys match the pattern "PageUpdateInfo:" followed by
            // Kind and any suffix, for example PageUpdateInfo:default*.
            RedisDbconn.Instance.Clear("PageUpdateInfo:"+Kind + "*");
            return "success";
        }
    }
}

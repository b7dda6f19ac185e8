/*
 * Manages per-file version records for app skin directories and mirrors them into Redis. Most
 * actions build a dictionary of column values and pass it to a new Library.AdminContentOther
 * instance for the FileUpdateInfo table, write a system log entry, and save the EF context db.
 * UpdateFile walks /skin/app/{Kind}/ under the configured web root through GetSystemFiles and the
 * recursive scan, which fill the SystemFiles field. It inserts a version-0 record for each file
 * not already recorded and not filtered out, then replaces the Redis list "FileUpdateInfo:{Kind}".
 * UpdateVersion raises one record's version number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using LitJson;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    //修改自定义规则routes.MapMvcAttributeRoutes();  ，增加区域是为了区分模块的Controllers
    //指示此变量通过Controller类型属性特性来实现路由规则[controller]===FileUpdateInfoController    [action]===Index
    [Route("Admin/[controller]/[action]")]
    public class FileUpdateInfoController : BaseController
    {
        /// <summary>
        /// Rebuilt on each UpdateFile call by GetSystemFiles and appended to by scan. It holds
        /// paths relative to the Kind directory, such as "css/a.css", and stays empty when the
        /// directory check fails.
        /// </summary>
        private List<string> SystemFiles;

        public FileUpdateInfoController(IHttpContextAccessor accessor, ILogger<BaseController> logger,
            IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This is a static field, so each controller instance overwrites the connection string
            // shared by every user of Library.OtherMySqlConn.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }


        /// <summary>
        /// 主界面功能
        /// </summary>
        /// <param name="data">action方法绑定的数据对象</param>

        public IActionResult Index(FileUpdateInfo data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            String Condition = "";
            // Condition starts empty, so this block is skipped and the view receives an empty
            // string.
            if (!String.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }

            ViewBag.Condition = Condition;
            return View();
        }

        public JsonResult IndexData(FileUpdateInfo data, string Kind = "default", int page = 1, int limit = 30)
        {
            var key = new Dictionary <string, string> {};
            // The Kind filter is appended as raw SQL text. Backslashes are doubled before quotes
            // are doubled, so Kind o'k becomes SeoKeyword='o''k'. A null Kind matches an empty
            // SeoKeyword.
            var mo = " and SeoKeyword='" + (Kind ?? "").Replace("\\", "\\\\").Replace("'", "''") + "'";
            var server = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Rows are sorted by Path, then FileName. page and limit pass straight through, with
            // 30 rows per page by default.
            Dictionary<string, object> result = server.IndexData("FileUpdateInfo", key, "Path asc,FileName asc",
                "False", page, limit, mo, "*", true);
            return Json(result);
        }

        /// <summary>
        /// 添加功能
        /// </summary>
        /// <param name="data">action方法绑定的数据对象</param>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(FileUpdateInfo data)
        {
            // The keys are table column names, so the model's VersionNum is stored in the Version
            // column.
            var dict = new Dictionary<string, object> { };
            dict.Add("Version", data.VersionNum);
            dict.Add("Path", data.Path);
            dict.Add("FileName", data.FileName);
            dict.Add("SeoTitle", data.SeoTitle);
            dict.Add("SeoDescription", data.SeoDescription);
            var server = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            int keyId = server.Add("FileUpdateInfo", dict, 0, true);
            AddSysLog(data.Id.ToString(), "FileUpdateInfo", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 修改功能
        /// </summary>
        /// <param name="data">action方法绑定的数据对象</param>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or zero Id yields an empty FileUpdateInfo, so the view renders blank
            // fields instead of failing.
            FileUpdateInfo fileupdateinfo = db.FileUpdateInfo.Where(m => m.Id == Id).FirstOrDefault() ??
                                            new FileUpdateInfo();
            ViewBag.data = fileupdateinfo;
            return View();
        }

        [HttpPost]
        public string Edit(FileUpdateInfo data)
        {
            var dict = new Dictionary<string, object> { };
            dict.Add("Version", data.VersionNum);
            dict.Add("Path", data.Path);
            dict.Add("FileName", data.FileName);
            dict.Add("SeoTitle", data.SeoTitle);
            dict.Add("SeoDescription", data.SeoDescription);
            var server = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Updates the row named by the posted data.Id with the same five columns that Add
            // writes.
            server.Edit("FileUpdateInfo", dict, data.Id);
            AddSysLog(data.Id.ToString(), "FileUpdateInfo", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 删除功能
        /// </summary>
        /// <param name="Id">主键</param>
        public String Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7,9". A null Id throws at Split. An empty or
            // non-numeric piece makes int.Parse throw FormatException partway through, after the
            // log entry and any earlier deletions.
            String[] ArrId = Id.Split(',');
            // The whole list is logged once, before any row is deleted.
            AddSysLog(Id.ToString(), "FileUpdateInfo", "del");
            //循环删除每个元素
            foreach (String s in ArrId)
            {
                int Newid = int.Parse(s);
                var server = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                server.Delete("FileUpdateInfo", Newid);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 打开功能
        /// </summary>
        /// <param name="Id">主键</param>
        public String Open(string Id)
        {
            //多选 逗号分割
            String[] ArrId = Id.Split(',');
            // Open follows the same split, log and parse order as Delete, so a bad piece stops it
            // midway in the same way.
            AddSysLog(Id.ToString(), "FileUpdateInfo", "open");
            //循环处理每个元素
            foreach (String s in ArrId)
            {
                int Newid = int.Parse(s);
                // Open writes Status 1; Close writes 0 to the same column.
                var dict = new Dictionary<string, object> { {"Status", 1} };
                var server = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                server.Edit("FileUpdateInfo", dict, Newid);
            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭功能
        /// </summary>
        /// <param name="Id">主键</param>
        public String Close(string Id)
        {
            //多选 逗号分割
            String[] ArrId = Id.Split(',');
            AddSysLog(Id.ToString(), "FileUpdateInfo", "close");
            //循环处理每个元素
            foreach (String s in ArrId)
            {
                int Newid = int.Parse(s);

                // Close mirrors Open and differs only in the Status value.
                var dict = new Dictionary<string, object> { {"Status", 0} };
                var server = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                server.Edit("FileUpdateInfo", dict, Newid);
            }

            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// 排序功能
        /// </summary>
        public String Sort(int Id, int Sort)
        {
            var server = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // AdminContentOther.Sort takes the new sort value before the Id. Unlike the other
            // mutating actions here, no db.SaveChanges follows.
            server.Sort("FileUpdateInfo", Sort, Id);
            AddSysLog(Id.ToString(), "FileUpdateInfo", "sort");
            return "success";
        }


        /// <summary>
        /// 导入功能
        /// </summary>
        public String Import(string ExcelData)
        {
            //解码
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            //转换对象
            JsonData data = JsonMapper.ToObject(ExcelData);
            //循环导入
            for (int i = 1; i < data.Count; i++)
            {
                // The loop starts at 1, so element 0 of the decoded JSON array is never read. Each
                // new row is saved separately.
                JsonData rowdata = data[i];

                FileUpdateInfo row = new FileUpdateInfo()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                };
                db.FileUpdateInfo.Add(row);
                db.SaveChanges();
            }
            AddSysLog("0", "FileUpdateInfo", "Import");
            return "success";
        }

        /// <summary>
        /// 导出功能
        /// </summary>
        /// <param name="data">主表实体数据</param>
        public JsonResult ExportExcel(FileUpdateInfo data)
        {
            var key = new Dictionary<string, string> {};
            var server = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Export fetches only page 1, with a limit of 20000, ordered by newest Id first. Any
            // rows beyond 20000 are not included.
            Dictionary<string, object> result = server.IndexData("FileUpdateInfo", key, "Id desc", "False", 1, 20000,
                "", "", false);
            // The as cast yields null if the data entry has another type, and Obj is then null.
            var list = result["data"] as List<Dictionary<string, object>>;
            //构造导出对象
            Dictionary<string, object> expres = new Dictionary<string, object>();
            expres.Add("Status", "1");
            //表格名称
            expres.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            //传递数据
            expres.Add("Obj", list);
            //构造列表头对应字段  "ColumnKey":"列表头字段",
            Dictionary<string, object> ieFields = new Dictionary<string, object>();
            // The Fields map stays empty, so no column headers are supplied.
            expres.Add("Fields", ieFields);
            AddSysLog("0", "FileUpdateInfo", "ExportExcel");
            return Json(expres);
        }

        /// <summary>
        /// 更新版本功能
        /// </summary>
        /// <param name="Id">Id</param>
        public String UpdateVersion(int Id)
        {
            var data = db.FileUpdateInfo.FirstOrDefault(m => m.Id == Id);
            if (data != null)
            {
                // Increments the version and saves it. An unknown Id changes nothing, but the
                // action still returns success. Redis is not refreshed here; only UpdateFile
                // rewrites the cached list.
                data.VersionNum = data.VersionNum + 1;
                db.SaveChanges();
            }

            return "success";
        }

        /// <summary>
        /// 更新文件功能
        /// </summary>
        /// <param name="Kind">Kind</param>
        public String UpdateFile(string Kind = "default")
        {
            var set = db.SystemSet.FirstOrDefault() ?? new SystemSet();
            GetSystemFiles(set, Kind);
            foreach (var systemfile in SystemFiles)
            {
                // The path is split at its last slash: "css/app.css" gives Path "css/" and
                // template "app.css". For a top-level "main.js", LastIndexOf returns -1, the +1
                // makes it 0, and Path is "".
                string Path = systemfile.Substring(0, systemfile.LastIndexOf("/") + 1);
                string template = systemfile.Substring(systemfile.LastIndexOf("/") + 1);
                // HTML files and operating-system or repository artefacts never get records.
                if (!(template.EndsWith(".html") ||
                      template.EndsWith(".DS_Store") ||//mac系统
                      template.EndsWith("LICENSE") ||//github等软件
                      template.EndsWith("Thumbs.db"))//windows系统
                    )
                {
                    // The lookup key is Path plus FileName plus Kind (stored in SeoKeyword), so
                    // the same relative file under two Kinds gets two records.
                    FileUpdateInfo upfile =
                        db.FileUpdateInfo.FirstOrDefault(m =>
                            m.Path == Path && m.FileName == template && m.SeoKeyword == Kind);
                    if (upfile == null)
                    {
                        // Only missing files get a record, starting at version 0. Existing records
                        // are left untouched, so rescanning never resets a version. Each insert is
                        // saved immediately.
                        upfile = db.FileUpdateInfo.Add(new FileUpdateInfo
                        {
                            CreateDate = DateTime.Now,
                            UpdateDate = DateTime.Now,
                            FileName = template,
                            Path = Path,
                            VersionNum = 0,
                            SeoKeyword = Kind
                        }).Entity;
                        db.SaveChanges();
                    }
                }
            }

            // The cached list holds the records of the Kind just scanned, ordered by Path then FileName.
            var mList = db.FileUpdateInfo.Where(m => m.SeoKeyword == Kind).OrderBy(m => m.Path).ThenBy(m => m.FileName).ToList();
            // Clearing before AddList makes the Redis list a full replacement rather than an
            // append.
            RedisDbconn.Instance.Clear("FileUpdateInfo:" + Kind);
            RedisDbconn.Instance.AddList("FileUpdateInfo:" + Kind, mList.ToArray());
            return "success";
        }

        /// <summary>
        /// 得到文件结构
        /// </summary>
        /// <param name="set"></param>
        /// <param name="Kind"></param>
        private void GetSystemFiles(SystemSet set, string Kind = "default")
        {
            // The list is reset first, so stale entries from an earlier scan cannot leak in.
            SystemFiles = new List<string>();
            //读取配置文件
            string skinRootPath = Library.function.ReadInstance("/WebRootPath.txt") + "/skin/app/";
            string systemHtmlFilePath = skinRootPath + Kind + "/";

            //皮肤目录必须位于 /skin/app/ 之下
            string rootFull = Path.GetFullPath(skinRootPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string dirFull = Path.GetFullPath(systemHtmlFilePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Both paths are normalised to full form with exactly one trailing separator. A Kind
            // like "../x" resolves outside the skin root and fails StartsWith. An empty Kind
            // resolves to the root itself and fails the length test. In either case SystemFiles
            // stays empty, and UpdateFile only rewrites Redis.
            if (!dirFull.StartsWith(rootFull, StringComparison.Ordinal) || dirFull.Length <= rootFull.Length)
            {
                return;
            }

            // If the directory does not exist, Exists is false and scan returns at once.
            FileSystemInfo info = new DirectoryInfo(systemHtmlFilePath);
            scan(info, set, Kind);
        }

        private void scan(FileSystemInfo info, SystemSet set, string Kind = "default")
        {
            if (!info.Exists) return;
            // This web-relative marker is what each absolute file name is cut after.
            string systemHtmlFilePath = "/skin/app/" + Kind + "/";

            // scan only reads directories; a file passed in directly is ignored.
            if (!(info is DirectoryInfo dir)) return;
            FileSystemInfo[] files = dir.GetFileSystemInfos();
            for (int i = 0; i < files.Length; i++)
            {
                // Files are recorded; any other entry is a directory and is scanned recursively
                // with the same Kind, to any depth.
                if (files[i] is FileInfo file)
                {
                    string fullName = file.FullName.Replace("\\", "/");
                    // Backslashes become slashes, and the name is cut after the first occurrence
                    // of the marker. For example, ".../skin/app/default/css/a.css" becomes
                    // "css/a.css".
                    SystemFiles.Add(fullName.Substring(fullName.IndexOf(systemHtmlFilePath) + systemHtmlFilePath.Length)
                        .Replace("\\", "/"));
                }
                else
                    scan(files[i], set, Kind);
            }
        }

        /// <summary>
        /// 同步功能
        /// </summary>
        /// <param name="Kind">Kind</param>
        public String SyncAll(string Kind = "default")
        {
            // SyncAll empties the Redis list "FileUpdateInfo:{Kind}" without refilling it.
            // UpdateFile is the action that writes the list again.
            var mList = db.FileUpdateInfo.Where(m => m.SeoKeyword == Kind).ToList();
            //删除Redis中的数据
            RedisDbconn.Instance.Clear("FileUpdateInfo:" + Kind);
            return "success";
        }
    }
}

/*
 * Serves the admin pages for the site-wide settings record: list, add, edit, delete, open or
 * close, sort, import and export, plus the app start-ad image. Most writes build a dictionary
 * keyed by column name and hand it to a new AdminContentOther over the SystemSet table, then log
 * the action with AddSysLog. The edit views and both POST edits act on the first SystemSet row,
 * adding one only when the table is empty. AppStart also records the ad image in FileUpdateInfo,
 * and UploadPhoto saves the file whose path AppStart later receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.BsModels;
using MySystem.Models;
using SystemSet = MySystem.BsModels.SystemSet;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 系统设置
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class SystemSetController : BaseController
    {
        /// <summary>
        /// The connection string is kept per request, so every request to this controller sets
        /// its own value from the BsSqlConnStr app setting.
        /// </summary>
        public SystemSetController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // A missing BsSqlConnStr entry makes ToString throw, so the controller cannot be built
            // and no action runs.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }

        public IActionResult Index(SystemSet data, string right)
        {
            // RightInfo comes from the base controller; the view reads it together with the right
            // query value to decide what the user may do.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //搜索条件处理
            string whereStr = "";
            // Both fields are always appended, even when empty, so the string is never empty and
            // the IsNullOrEmpty check always passes.
            whereStr += "WebUrl:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.WebUrl) + "\",";
            whereStr += "WebName:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.WebName) + "\",";
            if (!string.IsNullOrEmpty(whereStr))
            {
                // For WebUrl "a" and WebName "b" the result is `, where:
                // {WebUrl:"a",WebName:"b"}`. TrimEnd removes the final comma, and the leading
                // comma lets the view append this to an existing option list.
                whereStr = whereStr.TrimEnd(',');
                whereStr = ", where: {" + whereStr + "}";
            }
            ViewBag.Condition = whereStr;
            return View();
        }

        public JsonResult IndexData(SystemSet data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> srhDic = new Dictionary<string, string>();
            // Each key names a column the list may be searched by; the meaning of the "2" values
            // is decided by AdminContentOther.IndexData.
            srhDic.Add("WebUrl", "2");
            srhDic.Add("WebName", "2");
            //自定义数据
            Dictionary<string, object> resultDic = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("SystemSet", srhDic, "Id desc", "False", page, limit);
            return Json(resultDic);
        }

        public IActionResult Add()
        {
            ViewBag.right = _accessor.HttpContext.Request.Query["right"];
            return View();
        }
        [HttpPost]
        public string Add(SystemSet data)
        {
            //以数据对象的字段名为键名创建字典，字典值为表单数据
            Dictionary<string, object> resultDic = new Dictionary<string, object>();
            // The keys must match the SystemSet column names, because AdminContentOther builds the
            // insert from them.
            resultDic.Add("WebUrl", data.WebUrl);
            resultDic.Add("WebName", data.WebName);
            resultDic.Add("IndexKeyword", data.IndexKeyword);
            resultDic.Add("IndexDescription", data.IndexDescription);
            resultDic.Add("UploadExt", data.UploadExt);
            resultDic.Add("UploadMaxSize", data.UploadMaxSize);
            resultDic.Add("UploadAutoZoom", data.UploadAutoZoom);
            resultDic.Add("UploadAutoZoomWidth", data.UploadAutoZoomWidth);
            resultDic.Add("UploadAutoZoomHeight", data.UploadAutoZoomHeight);
            resultDic.Add("UploadAutoWater", data.UploadAutoWater);
            resultDic.Add("UploadWaterPosition", data.UploadWaterPosition);
            resultDic.Add("UploadWaterPath", data.UploadWaterPath);
            resultDic.Add("RightInfo", data.RightInfo);
            resultDic.Add("Address", data.Address);
            resultDic.Add("Phone", data.Phone);
            resultDic.Add("WebStatCode", data.WebStatCode);
            resultDic.Add("Logo", data.Logo);
            //自定义数据库添加
            int result = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("SystemSet", resultDic);
            // The log takes data.Id as posted by the form, not any key produced by the insert.
            AddSysLog(data.Id.ToString(), "SystemSet", "add");
            bsdb.SaveChanges();
            return "success";
        }

        public IActionResult Edit(int Id = 0)
        {
            ViewBag.right = _accessor.HttpContext.Request.Query["right"];
            // The Id argument is not used; the view always gets the first settings row, or an
            // empty SystemSet when there is none, so it never sees null.
            SystemSet data = bsdb.SystemSet.FirstOrDefault() ?? new SystemSet { };
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(SystemSet data)
        {
            //以数据对象的字段名为键名创建字典，字典值为表单数据
            Dictionary<string, object> resultDic = new Dictionary<string, object>();
            // This list has more columns than the POST Add, including UploadAutoZoomQuality,
            // StartAdPhoto and UploadOss, so a field added to the form needs a line here.
            resultDic.Add("WebUrl", data.WebUrl);
            resultDic.Add("WebName", data.WebName);
            resultDic.Add("IndexKeyword", data.IndexKeyword);
            resultDic.Add("IndexDescription", data.IndexDescription);
            resultDic.Add("UploadExt", data.UploadExt);
            resultDic.Add("UploadMaxSize", data.UploadMaxSize);
            resultDic.Add("UploadAutoZoom", data.UploadAutoZoom);
            resultDic.Add("UploadAutoZoomWidth", data.UploadAutoZoomWidth);
            resultDic.Add("UploadAutoZoomHeight", data.UploadAutoZoomHeight);
            resultDic.Add("UploadAutoZoomQuality", data.UploadAutoZoomQuality);
            resultDic.Add("UploadAutoWater", data.UploadAutoWater);
            resultDic.Add("UploadWaterPosition", data.UploadWaterPosition);
            resultDic.Add("UploadWaterPath", data.UploadWaterPath);
            resultDic.Add("RightInfo", data.RightInfo);
            resultDic.Add("Address", data.Address);
            resultDic.Add("Phone", data.Phone);
            resultDic.Add("WebStatCode", data.WebStatCode);
            resultDic.Add("Logo", data.Logo);
            resultDic.Add("StartAdPhoto", data.StartAdPhoto);
            resultDic.Add("UploadOss", data.UploadOss);
            //自定义数据库添加
            SystemSet optionObj = bsdb.SystemSet.FirstOrDefault();
            // An empty table gets a new row; otherwise the row whose Id was posted is updated, so
            // the form must post the Id of the existing row.
            if (optionObj == null)
            {
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("SystemSet", resultDic);
            }
            else
            {
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SystemSet", resultDic, data.Id);
            }
            AddSysLog(data.Id.ToString(), "SystemSet", "update");
            bsdb.SaveChanges();
            return "success";
        }
        public IActionResult AppStart()
        {
            ViewBag.right = _accessor.HttpContext.Request.Query["right"];
            return View();
        }
        [HttpPost]
        public string AppStart(SystemSet data)
        {
            Dictionary<string, object> resultDic = new Dictionary<string, object>();
            // Only StartAdPhoto is written, so the other settings columns of the row stay
            // unchanged.
            resultDic.Add("StartAdPhoto", data.StartAdPhoto);
            //自定义数据库添加
            SystemSet optionObj = bsdb.SystemSet.FirstOrDefault();
            if (optionObj == null)
            {
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("SystemSet", resultDic);
            }
            else
            {
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SystemSet", resultDic, data.Id);
            }
            AddSysLog(data.Id.ToString(), "SystemSet", "AppStart");

            //APP广告
            FileUpdateInfo fileUpdateInfoObj = db.FileUpdateInfo.FirstOrDefault(m => m.FileName == data.StartAdPhoto);
            // A FileUpdateInfo entry is added only the first time a given file name is seen;
            // sending the same image again leaves the existing entry and its VersionNum as they
            // are.
            if (fileUpdateInfoObj == null)
            {
                // StartAdPhoto must not be null. For "a/b/static/images/x.jpg" the part up to the
                // last slash is "a/b/static/images/", and cutting it at "static" leaves
                // "static/images/".
                string path = data.StartAdPhoto.Substring(0, data.StartAdPhoto.LastIndexOf("/") + 1);
                if (path.Contains("static"))
                {
                    path = path.Substring(path.IndexOf("static"));
                }
                // The file name is everything after the last slash, "x.jpg" in the example above.
                // With no slash LastIndexOf gives -1, so the path is empty and the file name is
                // the whole string.
                string fileName = data.StartAdPhoto.Substring(data.StartAdPhoto.LastIndexOf("/") + 1);
                db.FileUpdateInfo.Add(new FileUpdateInfo
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    FileName = fileName,
                    Path = path,
                    VersionNum = 1
                });
            }

            // This saves the FileUpdateInfo row on db; the settings change itself goes through
            // AdminContentOther.
            db.SaveChanges();
            return "success";
        }

        public JsonResult UploadPhoto([FromForm]IFormCollection rf)
        {
            // Only the first uploaded file is used, and a form with no file throws here.
            IFormFile formFile = rf.Files[0];
            SystemSet data = bsdb.SystemSet.FirstOrDefault() ?? new SystemSet { };
            // The file goes under skin/app/default/static/images/ below the root read from
            // WebRootPath.txt, named "startadphoto" plus a yyMMddHHmm stamp.
            string picPath = SystemPublicFuction.GetPicPath(formFile, "skin/app/default/static/images/", function.ReadInstance("/WebRootPath.txt"), "startadphoto" + DateTime.Now.ToString("yyMMddHHmm"));
            // Taking out "wwwroot/" makes the path relative to the web root; the client sends this
            // value back as StartAdPhoto to AppStart.
            return Json(new AppResultJson { Status = "1", Info = "", Data = picPath.Replace("wwwroot/", "") });
        }
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,5", which deletes rows 3 and 5. An empty or
            // non-numeric piece such as the tail of "3," makes int.Parse throw, and the rows
            // before it have already been passed to Delete.
            string[] idArr = Id.Split(',');
            // One log entry is written for the whole list, and before any row is removed.
            AddSysLog(Id, "SystemSet", "del");
            foreach (string oneId in idArr)
            {
                int oid = int.Parse(oneId);
                //自定义数据库删除
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Delete("SystemSet", oid);
            }
            bsdb.SaveChanges();
            return "success";
        }
        public string Open(string Id)
        {
            // Same comma-list handling as Delete; each row gets Status 1.
            string[] idArr = Id.Split(',');
            AddSysLog(Id, "SystemSet", "open");
            foreach (string oneId in idArr)
            {
                int oid = int.Parse(oneId);
                //修改数据
                Dictionary<string, object> resultDic = new Dictionary<string, object>();
                resultDic.Add("Status", 1);
                //自定义数据库修改
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SystemSet", resultDic, oid);
            }
            bsdb.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            // Same comma-list handling as Delete; each row gets Status 0.
            string[] idArr = Id.Split(',');
            AddSysLog(Id, "SystemSet", "close");
            foreach (string oneId in idArr)
            {
                int oid = int.Parse(oneId);
                //修改数据
                Dictionary<string, object> resultDic = new Dictionary<string, object>();
                resultDic.Add("Status", 0);
                //自定义数据库修改
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SystemSet", resultDic, oid);
            }
            bsdb.SaveChanges();
            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            //自定义数据排序
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("SystemSet", Sort, Id);
            AddSysLog(Id.ToString(), "SystemSet", "sort");
            return "success";
        }
        public string Import(string ExcelData)
        {
            // The posted spreadsheet arrives URL-encoded and is decoded before it is parsed as
            // JSON.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            //结果集，格式：[["姓","名"],["张","三"],["李","四"]]
            JsonData jd = JsonMapper.ToObject(ExcelData);
            // Starting at 1 skips row 0, which holds the column headers.
            for (var r = 1; r < jd.Count; r++)
            {
                JsonData linedata = jd[r];
                SystemSet dataObj = new SystemSet { };
                // The columns that Add takes, read under the names the export writes as headers.
                dataObj.WebUrl = linedata["WebUrl"].ToString();
                dataObj.WebName = linedata["WebName"].ToString();
                dataObj.IndexKeyword = linedata["IndexKeyword"].ToString();
                dataObj.IndexDescription = linedata["IndexDescription"].ToString();
                dataObj.UploadExt = linedata["UploadExt"].ToString();
                // Numeric cells go through function.CheckInt before parsing. A value outside the
                // range of int or ulong still makes Parse throw and stops the import.
                dataObj.UploadMaxSize = int.Parse(function.CheckInt(linedata["UploadMaxSize"].ToString()));
                dataObj.UploadAutoZoom = ulong.Parse(function.CheckInt(linedata["UploadAutoZoom"].ToString()));
                dataObj.UploadAutoZoomWidth = int.Parse(function.CheckInt(linedata["UploadAutoZoomWidth"].ToString()));
                dataObj.UploadAutoZoomHeight = int.Parse(function.CheckInt(linedata["UploadAutoZoomHeight"].ToString()));
                dataObj.UploadAutoWater = ulong.Parse(function.CheckInt(linedata["UploadAutoWater"].ToString()));
                dataObj.UploadWaterPosition = linedata["UploadWaterPosition"].ToString();
                dataObj.UploadWaterPath = linedata["UploadWaterPath"].ToString();
                dataObj.RightInfo = linedata["RightInfo"].ToString();
                dataObj.Address = linedata["Address"].ToString();
                dataObj.Phone = linedata["Phone"].ToString();
                dataObj.WebStatCode = linedata["WebStatCode"].ToString();
                dataObj.Logo = linedata["Logo"].ToString();
                dataObj.CreateDate = DateTime.Now;
                dataObj.UpdateDate = DateTime.Now;
                bsdb.SystemSet.Add(dataObj);
                // Saving inside the loop commits each row on its own, so a failure on row 3 keeps
                // rows 1 and 2.
                bsdb.SaveChanges();
            }
            // The import is logged once, with Id "0", and only after every row succeeds.
            AddSysLog("0", "SystemSet", "Import");
            return "success";
        }
        //导出Excel
        public JsonResult ExportExcel(SystemSet data)
        {
            Dictionary<string, string> srhDic = new Dictionary<string, string>();
            srhDic.Add("WebUrl", "2");
            srhDic.Add("WebName", "2");
            //自定义数据
            Dictionary<string, object> resultDic = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("SystemSet", srhDic, "Id desc", "False", 1, 20000);
            // The cast with `as` gives null if IndexData returns "data" as any other type, and
            // that null is what goes out as Obj.
            List<Dictionary<string, object>> listObj = resultDic["data"] as List<Dictionary<string, object>>;
            Dictionary<string, object> excelInfo = new Dictionary<string, object>();
            excelInfo.Add("Status", "1");
            // The file name carries the export time, for example "Excel报表-" followed by a
            // yyyy-MM-ddTHH:mm:ss stamp and ".xlsx".
            excelInfo.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            excelInfo.Add("Obj", listObj);
            Dictionary<string, object> columnDic = new Dictionary<string, object>();
            // Fields goes out as an empty dictionary.
            excelInfo.Add("Fields", columnDic);
            AddSysLog("0", "SystemSet", "ExportExcel");
            return Json(excelInfo);
        }
    }
}

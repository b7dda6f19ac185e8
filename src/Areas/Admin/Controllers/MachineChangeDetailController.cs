/*
 * Serves the admin pages and data calls for MachineChangeDetail records. The GET actions copy the
 * right and ChangeId query values into ViewBag for their views. IndexData and ExportExcel read
 * rows through AdminContentOther.IndexData, and both hide rows whose Status is -1. Writes go
 * through AdminContentOther's Add, Edit and Sort, or straight into db in Import, and every write
 * action records an AddSysLog entry. Status is the soft state these actions share: Delete sets it
 * to -1, Close to 0 and Open to 1.
 */
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using LitJson;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MachineChangeDetailController : BaseController
    {
        public MachineChangeDetailController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Runs on every controller construction, setting this request's connection string from
            // the SqlConnStr app setting; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        // GET: Admin/MachineChangeDetail
        public IActionResult Index(MachineChangeDetail data, string right, string ChangeId)
        {
              ViewBag.RightInfo = RightInfo;
              ViewBag.right = right;
              ViewBag.ChangeId = ChangeId;
              // Builds the filter fragment handed to the view, JavaScript-string-encoding each
              // value so a quote or backslash in a filter cannot break out of its quoted literal.
              string condition = "";
                         condition += "ChangeNo:\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(data.ChangeNo)) + "\",";
                         condition += "BackProductType:\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(data.BackProductType)) + "\",";
                           condition += "BackDeviceStatus:\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(data.BackDeviceStatus)) + "\",";
              // For ChangeNo A1 and empty other fields, the result is , where:
              // {ChangeNo:"A1",BackProductType:"",BackDeviceStatus:""}, with the trailing comma
              // trimmed first.
              if(!string.IsNullOrEmpty(condition))
              {
                 condition = condition.TrimEnd(',');
                 condition=", where: {" + condition + "}";
              }
              ViewBag.Condition = condition;           
            return View();
        }
        public JsonResult IndexData(MachineChangeDetail data, int page = 1, int limit = 30)
        {
            // Lists the fields IndexData may filter on, each paired with the code string passed
            // for it. ChangeId is listed here but not in ExportExcel's list.
            Dictionary<string, string> soso = new Dictionary<string, string>();
                  soso.Add("ChangeId", "1");
                  soso.Add("ChangeNo", "2");
                  soso.Add("CreateDate", "3");
                  soso.Add("BackProductType", "1");
                  soso.Add("BackDeviceStatus", "1");
            // Rows come newest first by Id and exclude soft-deleted ones (Status -1). The returned
            // object is serialized unchanged for the grid.
            object Results = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineChangeDetail", soso, "Id desc", "0", page, limit, " and Status>-1", "*", true);
           return  Json(Results);
        }
        public IActionResult Add(string right, string ChangeId)
        {
            ViewBag.RightInfo = RightInfo;
              ViewBag.right = right;
              ViewBag.ChangeId = ChangeId;

            return View();
        }
        [HttpPost]
        public string Add(MachineChangeDetail data)
        {
                        // Only these six fields are written. Other posted properties, such as
                        // BackDeviceStatus, are not stored by Add.
                        Dictionary<string, object> addData = new Dictionary<string, object>();
                    addData.Add("ChangeId", data.ChangeId);
                    addData.Add("BackProductType", data.BackProductType);
                    addData.Add("Remark", data.Remark);
                    addData.Add("SeoTitle", data.SeoTitle);
                    addData.Add("SeoKeyword", data.SeoKeyword);
                    addData.Add("SeoDescription", data.SeoDescription);
                    int id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MachineChangeDetail", addData, 0, true);
                    AddSysLog(data.Id.ToString(), "MachineChangeDetail", "add");
                    db.SaveChanges();
                    return "success";
        }
        public IActionResult Edit(string right, string ChangeId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
              ViewBag.right = right;
              ViewBag.ChangeId = ChangeId;
            // A missing Id yields an empty record, so the view always receives a non-null data
            // object.
            MachineChangeDetail data = db.MachineChangeDetail.Where(m => m.Id == Id).FirstOrDefault() ?? new MachineChangeDetail();
            ViewBag.data =data;

            return View();
        }
        [HttpPost]
        public string Edit(MachineChangeDetail data)
        {
            // Writes the same six fields as Add, to the row whose Id was posted.
            Dictionary<string, object> addData = new Dictionary<string, object>();
                    addData.Add("ChangeId", data.ChangeId);
                    addData.Add("BackProductType", data.BackProductType);
                    addData.Add("Remark", data.Remark);
                    addData.Add("SeoTitle", data.SeoTitle);
                    addData.Add("SeoKeyword", data.SeoKeyword);
                    addData.Add("SeoDescription", data.SeoDescription);
                    new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineChangeDetail", addData, data.Id);
                    AddSysLog(data.Id.ToString(), "MachineChangeDetail", "update");
                    db.SaveChanges();
                    return "success";
        }
        public string Delete(string Id)
        {
            // Id is a comma-separated list: "3,7" edits rows 3 and 7 in turn. A non-numeric entry
            // makes int.Parse throw, after the log entry and any earlier edits have already run.
            string[] sArray = Id.Split(new char[2] { ',', ',' }); ;
            AddSysLog(Id, "MachineChangeDetail", "del");
            foreach (string m in sArray)
            {
                 int ids = int.Parse(m);
                    Dictionary<string, object> addData = new Dictionary<string, object>();
                    // This is a soft delete: the row stays, but Status -1 hides it from IndexData
                    // and ExportExcel.
                    addData.Add("Status", -1);
                    new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineChangeDetail", addData, ids);
              }
            db.SaveChanges();
            return "success";
        }
        public string Open(string Id)
        {
            string[] sArray = Id.Split(new char[2] { ',', ',' }); ;
            AddSysLog(Id, "MachineChangeDetail", "open");
            foreach (string m in sArray)
            {
                 int ids = int.Parse(m);
                    Dictionary<string, object> addData = new Dictionary<string, object>();
                    // Status 1 marks each listed row as open. The same list parsing as in Delete
                    // applies.
                    addData.Add("Status", 1);
                    new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineChangeDetail", addData, ids);
              }
            db.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            string[] sArray = Id.Split(new char[2] { ',', ',' }); ;
            AddSysLog(Id, "MachineChangeDetail", "close");
            foreach (string m in sArray)
            {
                 int ids = int.Parse(m);
                    Dictionary<string, object> addData = new Dictionary<string, object>();
                    // Status 0 marks each listed row as closed. Such rows still appear in the
                    // lists, because only -1 is filtered out.
                    addData.Add("Status", 0);
                    new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineChangeDetail", addData, ids);
              }
            db.SaveChanges();
            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            // No db.SaveChanges call follows here, unlike the other write actions.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MachineChangeDetail", Sort, Id);
            AddSysLog(Id.ToString(), "MachineChangeDetail", "sort");
            return "success";
        }
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded and is parsed as a JSON array of row objects. The loop
            // starts at 1, so element 0 is never imported.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < jd.Count; i++)
            {
                JsonData jd1 = jd[i];
                    // Rows are added through db rather than AdminContentOther, and each row is
                    // saved on its own. A bad value in row 5 therefore leaves rows 1 to 4 already
                    // stored. ChangeId and BackProductType go through function.CheckInt before
                    // int.Parse.
                    db.MachineChangeDetail.Add(new MachineChangeDetail
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                        ChangeId = int.Parse(function.CheckInt(jd1["ChangeId"].ToString())),
                        BackProductType = int.Parse(function.CheckInt(jd1["BackProductType"].ToString())),
                        Remark = jd1["Remark"].ToString(),
                        SeoTitle = jd1["SeoTitle"].ToString(),
                        SeoKeyword = jd1["SeoKeyword"].ToString(),
                        SeoDescription = jd1["SeoDescription"].ToString()
                    });
                    db.SaveChanges();
            }
             AddSysLog("0", "MachineChangeDetail", "Import");
             return "success";
        }
        public JsonResult ExportExcel(MachineChangeDetail data)
        {
            Dictionary<string, string> soso = new Dictionary<string, string>();
                  soso.Add("ChangeNo", "2");
                  soso.Add("CreateDate", "3");
                  soso.Add("BackProductType", "1");
                  soso.Add("BackDeviceStatus", "1");
            // Exports page 1 with up to 20000 rows. Like IndexData, it hides rows with Status -1.
            object Results = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineChangeDetail", soso, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            Dictionary<string, object> jsonData = new Dictionary<string, object>();
            // Relies on IndexData returning a dictionary whose data entry is the list of row
            // dictionaries.
            List<Dictionary<string, object>> jsonObj = (Results as Dictionary<string, object>)["data"] as List<Dictionary<string, object>>;
            jsonData.Add("Status", "1");
            // The file name carries the export time, with a literal T between date and time.
            jsonData.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            jsonData.Add("Obj", jsonObj);
            // Fields is sent as an empty dictionary alongside the rows.
            var Fields = new Dictionary<string, object>();
            jsonData.Add("Fields",Fields);
            AddSysLog("0", "MachineChangeDetail", "ExportExcel");
            return Json(jsonData);
        }
    }
}

/*
 * Lists, edits, imports and exports the records of changes to a user's storehouse amount, each
 * holding the amount used with the amount before and after. IndexData and ExportExcel share one
 * flow: they build a SQL filter from the query parameters, fetch rows through AdminContent, then
 * rewrite each row for display. Each row's UserId is swapped for the user's real name and maker
 * code, and the numeric type codes become text labels. Add, Edit and the status actions write
 * through AdminContent, call AddSysLog and save the db context. Delete only sets Status to -1, and
 * both listing paths filter those rows out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using MySystem.Models;
using Library;
using Aliyun.OSS;
using LitJson;
using NPOI.HSSF.UserModel;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class StoreHouseAmountRecordController : BaseController
    {

        /// <summary>
        /// Assigns OtherMySqlConn.connstr from the SqlConnStr app setting when the controller is
        /// built, so it is set before any action on this controller runs.
        /// </summary>
        public StoreHouseAmountRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string each time the controller is constructed, so every
            // request sets its own for its OtherMySqlConn calls; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Renders the list page and passes the permission info and the caller's right value to the
        /// view; the data argument is not read.
        /// </summary>
        public IActionResult Index(MySystem.Models.StoreHouseAmountRecord data, string right)
        {
            ViewBag.RightInfo = RightInfo;

            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// Returns one page of rows as JSON for the list grid, with page and limit defaulting to
        /// the first 30 rows.
        /// </summary>
        public JsonResult IndexData(MySystem.Models.StoreHouseAmountRecord data, string UserIdRealName, string UserIdMakerCode, string AmountTypeSelect, string OperateTypeSelect, int page = 1, int limit = 30)
        {
            Dictionary<string, string> OrderArr = new Dictionary<string, string>();
            OrderArr.Add("CreateDate", "3");

            // The base filter drops soft-deleted rows (Status -1, set by Delete); every optional
            // filter below is appended with a leading " and ".
            string Where = " and Status>-1";
            if (!String.IsNullOrEmpty(UserIdRealName))
            {
                // Text filters are pasted into the SQL, so backslashes and single quotes are
                // doubled first, turning O'Brien into O''Brien; the match is an exact RealName
                // equality through a subquery on UserId.
                Where += " and UserId in (select UserId from UsersForRealName where RealName='"+UserIdRealName.Replace("\\", "\\\\").Replace("'", "''")+"')";
            }
            if (!String.IsNullOrEmpty(UserIdMakerCode))
            {
                Where += " and UserId in (select UserId from UsersForMakerCode where MakerCode='"+UserIdMakerCode.Replace("\\", "\\\\").Replace("'", "''")+"')";
            }
            if (!String.IsNullOrEmpty(AmountTypeSelect))
            {
                // The type filters go through function.CheckInt before int.Parse, so only an
                // integer is ever placed into the SQL text.
                Where += " and AmountType="+int.Parse(function.CheckInt(AmountTypeSelect))+"";
            }
            if (!String.IsNullOrEmpty(OperateTypeSelect))
            {
                Where += " and OperateType="+int.Parse(function.CheckInt(OperateTypeSelect))+"";
            }

            // The full column set is fetched here, unlike ExportExcel, which asks for named
            // columns only; AdminContent applies the paging and the "Id desc" order.
            Dictionary<string, object> returnUsers = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreHouseAmountRecord", OrderArr, "Id desc", "0", page, limit, Where, "*", true);

            List<Dictionary<string, object>> List = returnUsers["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> user in List)
            {
                int UserId = int.Parse(function.CheckInt(user["UserId"].ToString()));
                // This runs one Users query per row. When no user matches, an empty Users is used,
                // so the name and maker code come out null instead of throwing.
                var item2 = db.Users.Where(m=>m.Id==UserId).FirstOrDefault() ?? new Users();

                user["UserIdRealName"] = item2.RealName;
                user["UserIdMakerCode"] = item2.MakerCode;
                // UserId is removed after the lookup, so the JSON carries the name and maker code
                // but not the raw id.
                user.Remove("UserId");
                // ApplyId must parse as an int or this throws; the id is replaced by whatever
                // RelationClass returns for that application.
                user["ApplyId"] = RelationClass.GetStoreMachineApplyInfo(int.Parse(user["ApplyId"].ToString()));

                // AmountType 0 becomes the fixed-amount label and 1 the temporary one; any other
                // value is left as the stored number.
                int AmountType = int.Parse(user["AmountType"].ToString());
                if(AmountType == 0) user["AmountType"] = "固定额度";

                if (AmountType == 1) user["AmountType"] = "临时额度";

                // OperateType 1 is shown as increase, 2 as decrease and 0 as blank; other values
                // keep their number.
                int OperateType = int.Parse(user["OperateType"].ToString());
                if (OperateType == 1) user["OperateType"] = "增加";

                if (OperateType == 2) user["OperateType"] = "减少";

                if (OperateType == 0) user["OperateType"] = "";
            }
            
            JsonResult result = Json(returnUsers);
            
            return result;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// Saves a new record from the posted form, storing only OperateType and the three Seo
        /// fields; all other columns are left to AdminContent.Add and the table defaults.
        /// </summary>
        [HttpPost]
        public string Add(MySystem.Models.StoreHouseAmountRecord data)
        {
            Dictionary<string, object> AddInfo = new Dictionary<string, object>();
            AddInfo.Add("OperateType", data.OperateType);
            AddInfo.Add("SeoTitle", data.SeoTitle);
            AddInfo.Add("SeoKeyword", data.SeoKeyword);
            AddInfo.Add("SeoDescription", data.SeoDescription);
            int returnId = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("StoreHouseAmountRecord", AddInfo,0,true);

            this.AddSysLog(data.Id.ToString(), "StoreHouseAmountRecord", "add");

            db.SaveChanges();

            return "success";
        }
        
        // GET: StoreHouseAmountRecord/Edit/5
        public IActionResult Edit(string right, int Id = 0)
        {
            // Loads the record to edit by Id. Id defaults to 0, and a missing record gives an
            // empty model, so the view always receives an object.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            var item = new MySystem.Models.StoreHouseAmountRecord();

            item = db.StoreHouseAmountRecord.Where(m => m.Id == Id).FirstOrDefault() ?? new StoreHouseAmountRecord();
            
            ViewBag.data = item;

            return View();
        }

        /// <summary>
        /// Updates the same four fields that Add writes, on the row given by data.Id.
        /// </summary>
        [HttpPost]
        public string Edit(MySystem.Models.StoreHouseAmountRecord data)
        {
            Dictionary<string, object> EditInfo = new Dictionary<string, object>();
            EditInfo.Add("OperateType", data.OperateType);
            EditInfo.Add("SeoTitle", data.SeoTitle);
            EditInfo.Add("SeoKeyword", data.SeoKeyword);
            EditInfo.Add("SeoDescription", data.SeoDescription);
            new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreHouseAmountRecord", EditInfo, data.Id);

            this.AddSysLog(data.Id.ToString(), "StoreHouseAmountRecord", "update");

            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// Takes a comma-separated list of ids such as "3,7,9" and soft-deletes each one by setting
        /// Status to -1.
        /// </summary>
        public String Delete(string Id)
        {
            string[] Ids = Id.Split(',');

            // The log entry is written once, with the raw id list, before any row is changed.
            this.AddSysLog(Id, "StoreHouseAmountRecord", "del");
            foreach (string ID in Ids)
            {
                // A non-numeric entry, including the empty piece from a trailing comma, makes
                // int.Parse throw, and only the rows before it will already have been updated.
                int id = int.Parse(ID);
                Dictionary<string, object> DelInfo = new Dictionary<string, object>();
                DelInfo.Add("Status",-1);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreHouseAmountRecord", DelInfo, id);
                
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Works like Delete, with the same id-list rules, but sets Status to 1.
        /// </summary>
        public String Open(string Id)
        {
            string[] Ids = Id.Split(',');

            this.AddSysLog(Id, "StoreHouseAmountRecord", "open");
            foreach (string ID in Ids)
            {
                int id = int.Parse(ID);
                Dictionary<string, object> Info = new Dictionary<string, object>();
                Info.Add("Status",1);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreHouseAmountRecord", Info, id);
                
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Works like Delete, with the same id-list rules, but sets Status to 0; rows with 0 still
        /// pass the Status&gt;-1 list filter.
        /// </summary>
        public String Close(string Id)
        {
            string[] Ids = Id.Split(',');

            this.AddSysLog(Id, "StoreHouseAmountRecord", "close");
            foreach (string ID in Ids)
            {
                int id = int.Parse(ID);
                Dictionary<string, object> Info = new Dictionary<string, object>();
                Info.Add("Status",0);
                new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("StoreHouseAmountRecord", Info, id);
                
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value for one record to AdminContent.Sort and logs it under that
        /// record's id.
        /// </summary>
        public String Sort(int Id, int Sort)
        {
            new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Sort("StoreHouseAmountRecord", Sort, Id);
            this.AddSysLog(Id.ToString(), "StoreHouseAmountRecord", "sort");
            return "success";
        }

        /// <summary>
        /// Expects URL-encoded JSON for an array of sheet rows.
        /// </summary>
        public String Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData ExcelDatas = JsonMapper.ToObject(ExcelData);
            // Starting at index 1 skips the first row, taken as the header row.
            for (int i = 1; i < ExcelDatas.Count; i++)
            {
                JsonData item = ExcelDatas[i];
                //保存批量上传是固定字段-Start
                db.StoreHouseAmountRecord.Add(
                    new StoreHouseAmountRecord 
                        { 
                            CreateDate = DateTime.Now ,
                            UpdateDate = DateTime.Now 
                        }
                    );
                // Each row is saved as soon as it is added, so a failure part way through keeps
                // the rows already saved.
                db.SaveChanges();
                //保存批量上传是固定字段-End
            }
            this.AddSysLog("0", "StoreHouseAmountRecord", "Import");
            return "success";

        }

        /// <summary>
        /// Builds the Excel export payload using the same filters and row rewriting as IndexData.
        /// </summary>
        public JsonResult ExportExcel(MySystem.Models.StoreHouseAmountRecord data, string UserIdRealName, string UserIdMakerCode, string AmountTypeSelect, string OperateTypeSelect)
        {
            Dictionary<string, string> OrderArr = new Dictionary<string, string>();
            OrderArr.Add("CreateDate", "3");
            
            string Where = " and Status>-1";
            if (!String.IsNullOrEmpty(UserIdRealName))
            {
                Where += " and UserId in (select UserId from UsersForRealName where RealName='"+UserIdRealName.Replace("\\", "\\\\").Replace("'", "''")+"')";
            }
            if (!String.IsNullOrEmpty(UserIdMakerCode))
            {
                Where += " and UserId in (select UserId from UsersForMakerCode where MakerCode='"+UserIdMakerCode.Replace("\\", "\\\\").Replace("'", "''")+"')";
            }
            if (!String.IsNullOrEmpty(AmountTypeSelect))
            {
                Where += " and AmountType="+int.Parse(function.CheckInt(AmountTypeSelect))+"";
            }
            if (!String.IsNullOrEmpty(OperateTypeSelect))
            {
                Where += " and OperateType="+int.Parse(function.CheckInt(OperateTypeSelect))+"";
            }
            
            // The export reads at most 20000 rows from page 1 and selects only the columns it
            // shows, plus UserId for the name lookup.
            Dictionary<string, object> returnUsers = new AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("StoreHouseAmountRecord", OrderArr, "Id desc", "0", 1, 20000, Where, "UserId,ApplyId,UseAmount,BeforeAmount,AfterAmount,AmountType,OperateType", false);
            
            List<Dictionary<string, object>> List = returnUsers["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> user in List)
            {
                int UserId = int.Parse(function.CheckInt(user["UserId"].ToString()));
                var item2 = db.Users.Where(m=>m.Id==UserId).FirstOrDefault() ?? new Users();

                user["UserIdRealName"] = item2.RealName;
                user["UserIdMakerCode"] = item2.MakerCode;
                user.Remove("UserId");
                user["ApplyId"] = RelationClass.GetStoreMachineApplyInfo(int.Parse(user["ApplyId"].ToString()));

                int AmountType = int.Parse(user["AmountType"].ToString());
                if(AmountType == 0) user["AmountType"] = "固定额度";

                if (AmountType == 1) user["AmountType"] = "临时额度";

                int OperateType = int.Parse(user["OperateType"].ToString());
                if (OperateType == 1) user["OperateType"] = "增加";

                if (OperateType == 2) user["OperateType"] = "减少";

                if (OperateType == 0) user["OperateType"] = "";
            }
            
            // The client builds the sheet from this object: Status "1" for success, Info as the
            // file name with a timestamp, Obj as the rows and Fields as the header text.
            Dictionary<string, object> ResultJson = new Dictionary<string, object>();
            ResultJson.Add("Status", "1");//Status：1成功，0失败。
            ResultJson.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");//导出表格时显示的表名
            ResultJson.Add("Obj", List);//导出的Excel数据
            // Each key in Fields must match a key left in the rewritten rows (UserIdRealName,
            // UserIdMakerCode and the selected columns), because its value becomes that column's
            // header.
            Dictionary<string, object> Fields = new Dictionary<string, object>();

            Fields.Add("UserIdRealName", "创客真实姓名");//对应的值，对应的值为第一排提示字段。
            Fields.Add("UserIdMakerCode", "创客创客编号");//对应的值，对应的值为第一排提示字段。
            Fields.Add("ApplyId", "申请单");//对应的值，对应的值为第一排提示字段。
            Fields.Add("UseAmount", "使用额度");//对应的值，对应的值为第一排提示字段。
            Fields.Add("BeforeAmount", "使用前剩余额度");//对应的值，对应的值为第一排提示字段。
            Fields.Add("AfterAmount", "使用后剩余额度");//对应的值，对应的值为第一排提示字段。
            Fields.Add("AmountType", "额度类别");//对应的值，对应的值为第一排提示字段。
            Fields.Add("OperateType", "操作类别");//对应的值，对应的值为第一排提示字段。
            ResultJson.Add("Fields", Fields);
            this.AddSysLog("0", "StoreHouseAmountRecord", "ExportExcel");
            JsonResult result = Json(ResultJson);
            return result;
        }

    }
}

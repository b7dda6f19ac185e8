/*
 * Serves the admin pages and JSON endpoints for machine unbind records: a filtered list, add and
 * edit forms, batch status changes, sorting, import and an Excel export. The list and the export
 * build the same SQL condition string from the filter inputs and hand it to
 * AdminContentOther.IndexData with the table name. Each returned row is then rewritten, replacing
 * user and merchant ids with looked-up display fields and audit codes with labels. Most writes go
 * through AdminContentOther.Add or Edit with a column-to-value dictionary and are recorded with
 * AddSysLog, while Import adds entities through db directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MachineUnBindController : BaseController
    {
        public MachineUnBindController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)//将接口参数传给基类BaseController构造函数处理
        {
            // The connection string from app settings is set on every controller construction and
            // applies to the current request only.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

        }//End Sub



        /// <summary>
        /// Renders the list page, handing RightInfo and the caller's right string to the view
        /// through ViewBag so the page can work out what the user may do.
        /// </summary>
        public IActionResult Index(MachineUnBind data,string right)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }//End Function



        /// <summary>
        /// Returns one page of the list as JSON, with every filter that has a value narrowing the
        /// result further, since each one is appended with "and".
        /// </summary>
        public JsonResult IndexData(MachineUnBind data, string BrandIdSelect, string AuditStatusSelect, string MerchantIdMerchantName, string MerchantIdKqMerNo, int page = 1, int limit = 30)
        {

            // Column settings for ordering, passed unchanged to IndexData along with the default
            // "Id desc" order.
            Dictionary<string, string> indexOrderBy = new Dictionary<string, string>();
            indexOrderBy.Add("CreateDate", "3");
            indexOrderBy.Add("SnNo", "1");
            indexOrderBy.Add("AuditDate", "3");

            // Rows that Delete sets to Status -1 are always excluded, so soft-deleted records
            // never appear in the list.
            string DataWhere = " and Status>-1";



            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                // When parsing fails the value stays 0, so BrandIdSelect "abc" yields " and
                // BrandId=0" and matches only rows whose brand id is 0, rather than dropping the
                // filter.
                int.TryParse(BrandIdSelect, out int BrandIdValue);
                DataWhere += " and BrandId=" + BrandIdValue;
            }//End if

            if (!string.IsNullOrEmpty(AuditStatusSelect))
            {
                int.TryParse(AuditStatusSelect, out int AuditStatusValue);
                DataWhere += " and AuditStatus=" + AuditStatusValue;
            }//End if



            // Merchant name and merchant number filters match on the PosMerchantInfo columns, and
            // together they intersect. Backslash is doubled and a single quote becomes two before
            // the value goes inside quotes in the SQL text.
            if (!string.IsNullOrEmpty(MerchantIdMerchantName))
            {
                // Example: the name a'b\c is placed in the SQL text as 'a''b\\c', so the quote and
                // backslash are read as literal characters.
                DataWhere += " and MerchantId in (select Id from PosMerchantInfo where MerchantName='" + MerchantIdMerchantName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }//End if

            if (!string.IsNullOrEmpty(MerchantIdKqMerNo))
            {
                DataWhere += " and MerchantId in (select Id from PosMerchantInfo where KqMerNo='" + MerchantIdKqMerNo.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }//End if

            AdminContentOther adminCls = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // The returned dictionary carries the rows under "data", and each row is a
            // column-name-to-value dictionary that the loop below edits in place before it is
            // serialized.
            Dictionary<string, object> dic = adminCls.IndexData("MachineUnBind", indexOrderBy, "Id desc", "0", page, limit, DataWhere, "*");

            List<Dictionary<string, object>> ls2 = dic["data"] as List<Dictionary<string, object>>;
            // Each row makes its own Users and PosMerchantInfo query, so a page of 30 rows costs
            // 60 extra lookups.
            foreach (Dictionary<string, object> item in ls2)
            {

                int UserId = int.Parse(Library.function.CheckInt(item["UserId"].ToString()));
                // A user id with no match falls back to a new Users object, so the row still gets
                // the three user keys, holding that object's default values.
                var UserIdObj = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                item["UserIdRealName"] = UserIdObj.RealName;
                item["UserIdMakerCode"] = UserIdObj.MakerCode;
                item["UserIdMobile"] = UserIdObj.Mobile;
                // UserId is removed once the user fields are copied, so the client only ever sees
                // UserIdRealName, UserIdMakerCode and UserIdMobile.
                item.Remove("UserId");

                // The numeric brand id is overwritten with whatever GetKqProductBrandInfo returns
                // for it, and int.Parse throws if the stored value is not an integer.
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));

                // Only codes 0, 1 and 2 are turned into text labels, and any other code is left as
                // its original value.
                int pos_AuditStatus = int.Parse(item["AuditStatus"].ToString());
                if (pos_AuditStatus == 0) item["AuditStatus"] = "未审核";
                if (pos_AuditStatus == 1) item["AuditStatus"] = "审核通过，处理成功";
                if (pos_AuditStatus == 2) item["AuditStatus"] = "审核失败";

                int MerchantId = int.Parse(Library.function.CheckInt(item["MerchantId"].ToString()));
                var MerchantIdObj = db.PosMerchantInfo.FirstOrDefault(m => m.Id == MerchantId) ?? new PosMerchantInfo();
                item["MerchantIdMerchantName"] = MerchantIdObj.MerchantName;
                item["MerchantIdKqMerNo"] = MerchantIdObj.KqMerNo;
                // MerchantId is likewise swapped for the merchant name and merchant number, with a
                // new PosMerchantInfo as the fallback when no merchant matches.
                item.Remove("MerchantId");
            }//End foreach

            return Json(dic);


        }//End Function


        /// <summary>
        /// 添加函数
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult Add(string right)
        {

            // GET form for a new record. The POST overload with the same name receives the
            // submitted form.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }//End Function


        /// <summary>
        /// 添加数据函数
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Add(MachineUnBind data)
        {

            // Only these six columns are written from the form, and any other bound property of
            // data is not sent to the insert.
            Dictionary<string, object> para = new Dictionary<string, object>();
            para.Add("UserId", data.UserId);
            para.Add("BrandId", data.BrandId);
            para.Add("SnNo", data.SnNo);
            para.Add("SeoTitle", data.SeoTitle);
            para.Add("SeoKeyword", data.SeoKeyword);
            para.Add("SeoDescription", data.SeoDescription);


            AdminContentOther adminCls = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // The insert goes through AdminContentOther, and db.SaveChanges afterwards commits
            // whatever the db context itself is tracking.
            int ret = adminCls.Add("MachineUnBind", para);
            AddSysLog(data.Id.ToString(), "MachineUnBind", "add");
            db.SaveChanges();
            return "success";
        }//End Function


        /// <summary>
        /// 修改函数
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An Id of 0 or an unknown Id gives the view an empty MachineUnBind, so the edit form
            // opens blank instead of failing.
            var ls = db.MachineUnBind.FirstOrDefault(m => m.Id == Id) ?? new MachineUnBind();
            ViewBag.data = ls;
            return View();
        }//End Function

        /// <summary>
        /// 修改函数
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Edit(MachineUnBind data)
        {
            // The same six columns as Add are written, to the row chosen by data.Id.
            Dictionary<string, object> para = new Dictionary<string, object>();
            para.Add("UserId", data.UserId);
            para.Add("BrandId", data.BrandId);
            para.Add("SnNo", data.SnNo);
            para.Add("SeoTitle", data.SeoTitle);
            para.Add("SeoKeyword", data.SeoKeyword);
            para.Add("SeoDescription", data.SeoDescription);


            AdminContentOther adminCls = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            adminCls.Edit("MachineUnBind", para, data.Id);
            AddSysLog(data.Id.ToString(), "MachineUnBind", "update");
            db.SaveChanges();
            return "success";
        }//End Function


        /// <summary>
        /// 删除函数
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id)
        {


            // Id is a comma-separated list, for example "3,5", which soft-deletes rows 3 and 5 by
            // setting Status to -1 on each.
            string[] ids = Id.Split(',');
            // The log entry holds the whole raw id list, and it is written before any row is
            // changed.
            AddSysLog(Id, "MachineUnBind", "del");
            foreach (string item in ids)
            {

                // A blank or non-numeric entry, such as the empty piece after the comma in "3,",
                // makes int.Parse throw after the earlier ids in the list have already been
                // edited.
                int itemId = int.Parse(item);
                Dictionary<string, object> para = new Dictionary<string, object> { { "Status", -1 } };
                AdminContentOther adminCls = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                adminCls.Edit("MachineUnBind", para, itemId);
            }//End foreach


            db.SaveChanges();
            return "success";
        }//End Function

        /// <summary>
        /// 开启函数
        /// </summary>
        /// <returns></returns>
        public string Open(string Id)
        {
            // Works like Delete but sets Status to 1, which brings a record back into the list
            // even if it had been deleted.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "MachineUnBind", "open");
            foreach (string item in ids)
            {

                int itemId = int.Parse(item);
                Dictionary<string, object> para = new Dictionary<string, object> { { "Status", 1 } };
                AdminContentOther adminCls = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                adminCls.Edit("MachineUnBind", para, itemId);
            }//End foreach
            db.SaveChanges();
            return "success";
        }//End Function

        /// <summary>
        /// 关闭函数
        /// </summary>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Works like Delete but sets Status to 0, which still passes the Status>-1 list
            // filter, so closed records stay visible.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "MachineUnBind", "close");
            foreach (string item in ids)
            {

                int itemId = int.Parse(item);
                Dictionary<string, object> para = new Dictionary<string, object> { { "Status", 0 } };
                AdminContentOther adminCls = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                adminCls.Edit("MachineUnBind", para, itemId);
            }//End foreach
            db.SaveChanges();
            return "success";
        }//End Function


        /// <summary>
        /// 排序函数
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value and the record id to AdminContentOther.Sort and then logs
            // it, with no db.SaveChanges call in this action.
            AdminContentOther adminCls = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            adminCls.Sort("MachineUnBind", Sort, Id);
            AddSysLog(Id.ToString(), "MachineUnBind", "sort");
            return "success";

        }

        /// <summary>
        /// 导入函数
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded, so it is decoded before being parsed as JSON into an
            // indexable array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            var arr = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so the first array element is never imported.
            for (int i = 1; i < arr.Count; i++)
            {
                var item = arr[i];
                db.MachineUnBind.Add(new MachineUnBind()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,

                });
                // Changes are saved once per element, so a failure part way leaves the earlier
                // rows already stored.
                db.SaveChanges();
            }//End for
            AddSysLog("0", "MachineUnBind", "Import");
            return "success";
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <returns></returns>
        public JsonResult ExportExcel(MachineUnBind data, string BrandIdSelect, string AuditStatusSelect, string MerchantIdMerchantName, string MerchantIdKqMerNo)
        {

            // Applies the same filters and row rewriting as IndexData, so the conditions in both
            // methods must be kept in step.
            Dictionary<string, string> indexOrderBy = new Dictionary<string, string>();
            indexOrderBy.Add("CreateDate", "3");
            indexOrderBy.Add("SnNo", "1");
            indexOrderBy.Add("AuditDate", "3");

            string DataWhere = " and Status>-1";



            if (!string.IsNullOrEmpty(BrandIdSelect))
            {
                int.TryParse(BrandIdSelect, out int BrandIdValue);
                DataWhere += " and BrandId=" + BrandIdValue;
            }//End if

            if (!string.IsNullOrEmpty(AuditStatusSelect))
            {
                int.TryParse(AuditStatusSelect, out int AuditStatusValue);
                DataWhere += " and AuditStatus=" + AuditStatusValue;
            }//End if



            if (!string.IsNullOrEmpty(MerchantIdMerchantName))
            {
                DataWhere += " and MerchantId in (select Id from PosMerchantInfo where MerchantName='" + MerchantIdMerchantName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }//End if

            if (!string.IsNullOrEmpty(MerchantIdKqMerNo))
            {
                DataWhere += " and MerchantId in (select Id from PosMerchantInfo where KqMerNo='" + MerchantIdKqMerNo.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }//End if

            AdminContentOther adminCls = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Passes page 1 and a limit of 20000 in the positions IndexData uses for page and
            // limit, so at most 20000 matching rows are exported, and it selects only the listed
            // columns.
            Dictionary<string, object> dic = adminCls.IndexData("MachineUnBind", indexOrderBy, "Id desc", "0", 1, 20000, DataWhere, "ApplyNo,UserId,BrandId,SnNo,AuditStatus,AuditDesc,AuditDate,MerchantId", false);

            List<Dictionary<string, object>> ls2 = dic["data"] as List<Dictionary<string, object>>;
            // UserId, MerchantId, BrandId and AuditStatus must be among the selected columns,
            // because the rewriting below reads each of them through ToString and int.Parse.
            foreach (Dictionary<string, object> item in ls2)
            {

                int UserId = int.Parse(Library.function.CheckInt(item["UserId"].ToString()));
                var UserIdObj = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Users();
                item["UserIdRealName"] = UserIdObj.RealName;
                item["UserIdMakerCode"] = UserIdObj.MakerCode;
                item["UserIdMobile"] = UserIdObj.Mobile;
                item.Remove("UserId");

                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));

                int pos_AuditStatus = int.Parse(item["AuditStatus"].ToString());
                if (pos_AuditStatus == 0) item["AuditStatus"] = "未审核";
                if (pos_AuditStatus == 1) item["AuditStatus"] = "审核通过，处理成功";
                if (pos_AuditStatus == 2) item["AuditStatus"] = "审核失败";

                int MerchantId = int.Parse(Library.function.CheckInt(item["MerchantId"].ToString()));
                var MerchantIdObj = db.PosMerchantInfo.FirstOrDefault(m => m.Id == MerchantId) ?? new PosMerchantInfo();
                item["MerchantIdMerchantName"] = MerchantIdObj.MerchantName;
                item["MerchantIdKqMerNo"] = MerchantIdObj.KqMerNo;
                item.Remove("MerchantId");
            }//End foreach


            // The client receives Status "1", a file name stamped with the current time under
            // Info, the rewritten rows under Obj, and the column headers under Fields.
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("Status", "1");
            result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            result.Add("Obj", ls2);

            // Each key must match a key in the rewritten rows, such as UserIdRealName rather than
            // UserId, and each value is the header text for that column.
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("ApplyNo", "解绑申请单号");
            fields.Add("UserIdRealName", "创客真实姓名");
            fields.Add("UserIdMakerCode", "创客创客编号");
            fields.Add("UserIdMobile", "创客手机号");
            fields.Add("BrandId", "机具产品类型");
            fields.Add("SnNo", "机具SN");
            fields.Add("AuditStatus", "审核状态");
            fields.Add("AuditDesc", "审核描述");
            fields.Add("AuditDate", "审核时间");
            fields.Add("MerchantIdMerchantName", "解绑商户商户姓名");
            fields.Add("MerchantIdKqMerNo", "解绑商户渠道商户编码");

            result.Add("Fields", fields);

            // The export is logged with id "0", since it covers a set of rows rather than a single
            // record.
            AddSysLog("0", "MachineUnBind", "ExportExcel");

            return Json(result);

        }//End Function

    }//Class End
}//Namespace End

/*
 * Handles admin-area pages for MachineChange records: a filtered, paged list, saving audit fields
 * on add and edit, Status changes, sorting, a JSON-based import and an Excel-style export.
 * IndexData and ExportExcel build a SQL condition fragment from their filter parameters and pass
 * it to Library.AdminContentOther.IndexData. They then rewrite each returned row in place,
 * swapping user, storehouse and product-type ids for readable values looked up through db and
 * RelationClass. Write actions go through AdminContentOther, record the action with AddSysLog, and
 * most then call db.SaveChanges. Status is -1 for deleted, 0 for closed and 1 for open, and both
 * queries hide rows with Status -1.
 */
namespace MySystem.Areas.Admin.Controllers
{
    using MySystem.Models;
    using Microsoft.AspNetCore.Mvc;
    using System;
    using System.Collections.Generic;
    using Microsoft.AspNetCore.Http;
    using System.Linq;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using System.Linq.Expressions;

    /// <summary>
    /// MachineChange
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MachineChangeController : BaseController
    {
        //方法和类名同名的构造方法是类的构造方法
        public MachineChangeController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This request's connection string is set on every controller construction, so it applies
            // to this request's later uses of OtherMySqlConn; other requests are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 显示记录
        /// </summary>
        public IActionResult Index(Models.MachineChange data, string right)
        {
            // RightInfo comes from BaseController, and the right query value is passed through
            // unchanged so the view can use both.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// 取分页数据
        /// </summary>
        public JsonResult IndexData(Models.MachineChange data, string UserIdRealName, string UserIdMakerCode, string BackProductTypeSelect, string AuditResultSelect, string BackStoreIdStoreName, string BackStoreIdStoreNo, string BackStoreUserIdMakerCode, string BackStoreUserIdRealName, string OutProductTypeSelect, string OutStoreIdStoreName, string OutStoreIdStoreNo, string CreateDateData, int page = 1, int limit = 30)
        {
            // Passes ChangeNo and OutStoreManagerMobile to AdminContentOther as keyword columns
            // with code "1". ExportExcel also adds CreateDate with code "3", so the two key sets
            // are not identical.
            Dictionary<string, string> vKeyword = new Dictionary<string, string> { };
            vKeyword.Add("ChangeNo", "1");
            vKeyword.Add("OutStoreManagerMobile", "1");
            // Starts with Status>-1 so rows soft-deleted by Delete never appear. Each filter below
            // appends its own " and ..." clause, so the fragment always begins with " and "
            // however many filters are set.
            string vWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                // Text filters are escaped by SqlEscape and wrapped in single quotes, then matched
                // exactly, not with LIKE, through a subquery. For example, a name O'Neil becomes
                // RealName='O''Neil'.
                vWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                vWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(BackProductTypeSelect))
            {
                // Select filters go through Library.function.CheckInt, and its string result is
                // appended without quotes, unlike the text filters.
                vWhere += " and BackProductType=" + Library.function.CheckInt(BackProductTypeSelect);
            }
            if (!string.IsNullOrEmpty(AuditResultSelect))
            {
                vWhere += " and AuditResult=" + Library.function.CheckInt(AuditResultSelect);
            }
            if (!string.IsNullOrEmpty(BackStoreIdStoreName))
            {
                vWhere += " and BackStoreId in (select Id from StoreHouse where StoreName='" + SqlEscape(BackStoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(BackStoreIdStoreNo))
            {
                vWhere += " and BackStoreId in (select Id from StoreHouse where StoreNo='" + SqlEscape(BackStoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(BackStoreUserIdMakerCode))
            {
                vWhere += " and BackStoreUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(BackStoreUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(BackStoreUserIdRealName))
            {
                vWhere += " and BackStoreUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(BackStoreUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(OutProductTypeSelect))
            {
                vWhere += " and OutProductType=" + Library.function.CheckInt(OutProductTypeSelect);
            }
            if (!string.IsNullOrEmpty(OutStoreIdStoreName))
            {
                vWhere += " and OutStoreId in (select Id from StoreHouse where StoreName='" + SqlEscape(OutStoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(OutStoreIdStoreNo))
            {
                vWhere += " and OutStoreId in (select Id from StoreHouse where StoreNo='" + SqlEscape(OutStoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // Expects the form "A - B" with a space, hyphen and space. It produces
                // CreateDate>='A 00:00:00' and CreateDate<='B 23:59:59', so both end days count in
                // full. Without that separator the split yields one element, and datelist[1]
                // throws IndexOutOfRangeException.
                string[] datelist = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string start = datelist[0];
                string end = datelist[1];
                vWhere += " and CreateDate>='" + SqlEscape(start) + " 00:00:00' and CreateDate<='" + SqlEscape(end) + " 23:59:59'";
            }
            // Sorts by "Id desc" so higher ids come first, returns every column ("*"), and uses
            // the page and limit values (default 30 per page). The rows come back as dictionaries
            // under the "data" key.
            Dictionary<string, object> arrData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineChange", vKeyword, "Id desc", "0", page, limit, vWhere, "*", true);
            // Each row dictionary is changed in place below. Json(arrData) then sends the changed
            // rows, because arrData still holds this same list.
            List<Dictionary<string, object>> vAarrDatasLi = arrData["data"] as List<Dictionary<string, object>>;
            // Each row triggers four separate db queries, for two users and two storehouses. A
            // full default page of 30 rows therefore costs up to 120 lookups, plus the two
            // product-type calls per row.
            foreach (Dictionary<string, object> vAarrDatasLiDic in vAarrDatasLi)
            {
                //处理外键为id值的 - - -
                int UserId = int.Parse(Library.function.CheckInt(vAarrDatasLiDic["UserId"].ToString()));
                // If no user matches, an empty Users object is used, so the name fields get its
                // default values instead of throwing on null.
                Models.Users UsersData = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Models.Users();
                vAarrDatasLiDic["UserIdRealName"] = UsersData.RealName;
                vAarrDatasLiDic["UserIdMakerCode"] = UsersData.MakerCode;
                // The raw UserId key is removed after its replacement keys are added, so the
                // client sees only the name and code.
                vAarrDatasLiDic.Remove("UserId");
                // Replaces the numeric BackProductType with the value from
                // RelationClass.GetKqProductBrandInfo. A value that int.Parse cannot read throws
                // here and fails the whole request.
                vAarrDatasLiDic["BackProductType"] = RelationClass.GetKqProductBrandInfo(int.Parse(vAarrDatasLiDic["BackProductType"].ToString()));
                //字段枚举
                int AuditResultSelectInfo = int.Parse(vAarrDatasLiDic["AuditResult"].ToString());
                // Maps 0, 1 and 2 to the labels pending, approved and rejected. Any other number
                // is left as the original value.
                if (AuditResultSelectInfo == 0) vAarrDatasLiDic["AuditResult"] = "待审";
                if (AuditResultSelectInfo == 1) vAarrDatasLiDic["AuditResult"] = "通过";
                if (AuditResultSelectInfo == 2) vAarrDatasLiDic["AuditResult"] = "驳回";
                //处理外键为id值的 - - -
                int BackStoreId = int.Parse(Library.function.CheckInt(vAarrDatasLiDic["BackStoreId"].ToString()));
                // Uses the same fallback as the user lookup: a missing storehouse gives an empty
                // StoreHouse, so its name and number come from its defaults.
                Models.StoreHouse StoreHouseData = db.StoreHouse.FirstOrDefault(m => m.Id == BackStoreId) ?? new Models.StoreHouse();
                vAarrDatasLiDic["BackStoreIdStoreName"] = StoreHouseData.StoreName;
                vAarrDatasLiDic["BackStoreIdStoreNo"] = StoreHouseData.StoreNo;
                vAarrDatasLiDic.Remove("BackStoreId");
                //处理外键为id值的 - - -
                int BackStoreUserId = int.Parse(Library.function.CheckInt(vAarrDatasLiDic["BackStoreUserId"].ToString()));
                // The back-store owner is looked up in the same Users table as UserId, but the two
                // get separate result keys: BackStoreUserIdMakerCode and BackStoreUserIdRealName.
                Models.Users BackStoreUserIdUsersData = db.Users.FirstOrDefault(m => m.Id == BackStoreUserId) ?? new Models.Users();
                vAarrDatasLiDic["BackStoreUserIdMakerCode"] = BackStoreUserIdUsersData.MakerCode;
                vAarrDatasLiDic["BackStoreUserIdRealName"] = BackStoreUserIdUsersData.RealName;
                vAarrDatasLiDic.Remove("BackStoreUserId");
                vAarrDatasLiDic["OutProductType"] = RelationClass.GetKqProductBrandInfo(int.Parse(vAarrDatasLiDic["OutProductType"].ToString()));
                //处理外键为id值的 - - -
                int OutStoreId = int.Parse(Library.function.CheckInt(vAarrDatasLiDic["OutStoreId"].ToString()));
                // Fills the out-store name and number the same way, then drops OutStoreId, so all
                // four id columns are removed from each row.
                Models.StoreHouse OutStoreIdStoreHouseData = db.StoreHouse.FirstOrDefault(m => m.Id == OutStoreId) ?? new Models.StoreHouse();
                vAarrDatasLiDic["OutStoreIdStoreName"] = OutStoreIdStoreHouseData.StoreName;
                vAarrDatasLiDic["OutStoreIdStoreNo"] = OutStoreIdStoreHouseData.StoreNo;
                vAarrDatasLiDic.Remove("OutStoreId");
            }
            return Json(arrData);
        }

        /// <summary>
        /// 增加记录
        /// </summary>
        public IActionResult Add(string right)
        {
            // Only fills ViewBag for the empty add form. The POST overload of Add does the saving.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// 增加记录保存
        /// </summary>
        [HttpPost]
        public string Add(Models.MachineChange data)
        {
            // Only these five fields are written. Any other MachineChange property posted by the
            // form is ignored by this action.
            Dictionary<string, object> vData = new Dictionary<string, object> { };
            vData.Add("AuditResult", data.AuditResult);
            vData.Add("AuditRemark", data.AuditRemark);
            vData.Add("SeoTitle", data.SeoTitle);
            vData.Add("SeoKeyword", data.SeoKeyword);
            vData.Add("SeoDescription", data.SeoDescription);
            // Inserts into the MachineChange table through AdminContentOther with the field map, 0
            // and true as arguments, and receives an int back.
            int vId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MachineChange", vData, 0, true);
            AddSysLog(data.Id.ToString(), "MachineChange", "add");
            // Commits any pending changes on db after the log call, then returns the plain string
            // "success" that the page expects.
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 更改记录
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // A missing Id (default 0) or unknown Id gives an empty MachineChange, so the view
            // always gets a non-null model.
            Models.MachineChange data = db.MachineChange.FirstOrDefault(m => m.Id == Id) ?? new Models.MachineChange();
            ViewBag.data = data;

            return View();
        }

        /// <summary>
        /// 更改记录保存
        /// </summary>
        [HttpPost]
        public string Edit(Models.MachineChange data)
        {
            Dictionary<string, object> vData = new Dictionary<string, object> { };
            vData.Add("AuditResult", data.AuditResult);
            vData.Add("AuditRemark", data.AuditRemark);
            vData.Add("SeoTitle", data.SeoTitle);
            vData.Add("SeoKeyword", data.SeoKeyword);
            vData.Add("SeoDescription", data.SeoDescription);
            // Updates the row with data.Id, writing the same five fields as Add and nothing else.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineChange",vData, data.Id);
            AddSysLog(data.Id.ToString(), "MachineChange", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 删除记录/批量删除记录
        /// </summary>
        public string Delete(string Id)
        {
            // Id is a comma-separated list, so "3,7,9" edits three rows. An empty part, as in
            // "3,,7", makes int.Parse throw FormatException, and the rows before it stay edited.
            string[] vIdList = Id.Split(new char[] { ',' });
            // The log entry is written once, with the whole Id string, before any row is changed.
            AddSysLog(Id, "MachineChange", "del");
            foreach (var mId in vIdList)
            {
                int mIdInt = int.Parse(mId);
                Dictionary<string, object> vData = new Dictionary<string, object> { };
                // Delete only sets Status to -1 and does not remove the row. The Status>-1
                // condition in IndexData and ExportExcel then hides it.
                vData.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineChange",vData, mIdInt);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 显示记录/批量显示记录
        /// </summary>
        public string Open(string Id)
        {
            string[] vIdList = Id.Split(new char[] { ',' });
            AddSysLog(Id, "MachineChange", "open");
            foreach (var mId in vIdList)
            {
                int mIdInt = int.Parse(mId);
                Dictionary<string, object> vData = new Dictionary<string, object> { };
                // Open sets Status to 1. The listing filter keeps both 1 and 0, so opening and
                // closing do not change which rows the list shows.
                vData.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineChange",vData, mIdInt);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 隐藏记录/批量隐藏记录
        /// </summary>
        public string Close(string Id)
        {
            string[] vIdList = Id.Split(new char[] { ',' });
            AddSysLog(Id, "MachineChange", "close");
            foreach (var mId in vIdList)
            {
                int mIdInt = int.Parse(mId);
                Dictionary<string, object> vData = new Dictionary<string, object> { };
                // Close sets Status to 0. The split and parse rules are the same as in Delete and
                // Open.
                vData.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineChange",vData, mIdInt);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序记录
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            // Passes the arguments as table, sort value, id, which is a different order from
            // Edit's table, data, id. This action returns without calling db.SaveChanges.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MachineChange", Sort, Id);
            AddSysLog(Id.ToString(), "MachineChange", "sort");
            return "success";
        }

        /// <summary>
        /// 导入(excel文件读取后的json数据再进行处理)
        /// </summary>
        public string Import(string ExcelData)
        {
            // The posted text is URL-decoded first and then parsed by LitJson, so it must decode
            // to valid JSON that can be indexed like an array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData vArrDB = LitJson.JsonMapper.ToObject(ExcelData);
            // Starts at index 1, so element 0 is never imported.
            for (int i = 1; i < (vArrDB.Count); i++)
            {
                LitJson.JsonData vItemData = vArrDB[i];
                //得到了数据就开始对数据库进行操作吧
                db.MachineChange.Add(new Models.MachineChange
                {

                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Saves after each element, so every insert is committed separately. A failure
                // partway through leaves the earlier rows saved.
                db.SaveChanges();
            }
            AddSysLog("0", "MachineChange", "Import");
            return "success";
        }

        /// <summary>
        /// 导出Excel数据
        /// </summary>
        public JsonResult ExportExcel(Models.MachineChange data, string UserIdRealName, string UserIdMakerCode, string BackProductTypeSelect, string AuditResultSelect, string BackStoreIdStoreName, string BackStoreIdStoreNo, string BackStoreUserIdMakerCode, string BackStoreUserIdRealName, string OutProductTypeSelect, string OutStoreIdStoreName, string OutStoreIdStoreNo)
        {
            // Repeats IndexData's filter building but has no CreateDateData parameter, so date
            // ranges are not applied here.
            Dictionary<string, string> vKeyword = new Dictionary<string, string>{};
            vKeyword.Add("ChangeNo", "1");
            vKeyword.Add("CreateDate", "3");
            vKeyword.Add("OutStoreManagerMobile", "1");
            string vWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                vWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                vWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(BackProductTypeSelect))
            {
                vWhere += " and BackProductType=" + Library.function.CheckInt(BackProductTypeSelect);
            }
            if (!string.IsNullOrEmpty(AuditResultSelect))
            {
                vWhere += " and AuditResult=" + Library.function.CheckInt(AuditResultSelect);
            }
            if (!string.IsNullOrEmpty(BackStoreIdStoreName))
            {
                vWhere += " and BackStoreId in (select Id from StoreHouse where StoreName='" + SqlEscape(BackStoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(BackStoreIdStoreNo))
            {
                vWhere += " and BackStoreId in (select Id from StoreHouse where StoreNo='" + SqlEscape(BackStoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(BackStoreUserIdMakerCode))
            {
                vWhere += " and BackStoreUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(BackStoreUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(BackStoreUserIdRealName))
            {
                vWhere += " and BackStoreUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(BackStoreUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(OutProductTypeSelect))
            {
                vWhere += " and OutProductType=" + Library.function.CheckInt(OutProductTypeSelect);
            }
            if (!string.IsNullOrEmpty(OutStoreIdStoreName))
            {
                vWhere += " and OutStoreId in (select Id from StoreHouse where StoreName='" + SqlEscape(OutStoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(OutStoreIdStoreNo))
            {
                vWhere += " and OutStoreId in (select Id from StoreHouse where StoreNo='" + SqlEscape(OutStoreIdStoreNo) + "')";
            }
            // Always asks for page 1 with a limit of 20000, so an export holds at most 20000 rows.
            // It lists the columns explicitly instead of "*" and passes false as the last
            // argument, where IndexData passes true.
            Dictionary<string, object> arrData = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineChange", vKeyword, "Id desc", "0", 1, 20000, vWhere, "ChangeNo,UserId,BackProductType,ChangeDeviceNum,ChangeTime,AuditBy,AuditResult,AuditRemark,ChangeSnExpand,BackStoreId,Remark,BackStoreUserId,OutProductType,OutStoreId,OutStoreManagerMobile", false);
            List<Dictionary<string, object>> vAarrDatasLi = arrData["data"] as List<Dictionary<string, object>>;
            // Uses the same per-row replacement as IndexData, so these rows end up with the same
            // derived keys. Those keys are the ones vFields below relies on.
            foreach (Dictionary<string, object> vAarrDatasLiDic in vAarrDatasLi)
            {
                //处理外键为id值的 - - -
                int UserId = int.Parse(Library.function.CheckInt(vAarrDatasLiDic["UserId"].ToString()));
                Models.Users UsersData = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Models.Users();
                vAarrDatasLiDic["UserIdRealName"] = UsersData.RealName;
                vAarrDatasLiDic["UserIdMakerCode"] = UsersData.MakerCode;
                vAarrDatasLiDic.Remove("UserId");
                vAarrDatasLiDic["BackProductType"] = RelationClass.GetKqProductBrandInfo(int.Parse(vAarrDatasLiDic["BackProductType"].ToString()));
                //字段枚举
                int AuditResultSelectInfo = int.Parse(vAarrDatasLiDic["AuditResult"].ToString());
                if (AuditResultSelectInfo == 0) vAarrDatasLiDic["AuditResult"] = "待审";
                if (AuditResultSelectInfo == 1) vAarrDatasLiDic["AuditResult"] = "通过";
                if (AuditResultSelectInfo == 2) vAarrDatasLiDic["AuditResult"] = "驳回";
                //处理外键为id值的 - - -
                int BackStoreId = int.Parse(Library.function.CheckInt(vAarrDatasLiDic["BackStoreId"].ToString()));
                Models.StoreHouse StoreHouseData = db.StoreHouse.FirstOrDefault(m => m.Id == BackStoreId) ?? new Models.StoreHouse();
                vAarrDatasLiDic["BackStoreIdStoreName"] = StoreHouseData.StoreName;
                vAarrDatasLiDic["BackStoreIdStoreNo"] = StoreHouseData.StoreNo;
                vAarrDatasLiDic.Remove("BackStoreId");
                //处理外键为id值的 - - -
                int BackStoreUserId = int.Parse(Library.function.CheckInt(vAarrDatasLiDic["BackStoreUserId"].ToString()));
                Models.Users BackStoreUserIdUsersData = db.Users.FirstOrDefault(m => m.Id == BackStoreUserId) ?? new Models.Users();
                vAarrDatasLiDic["BackStoreUserIdMakerCode"] = BackStoreUserIdUsersData.MakerCode;
                vAarrDatasLiDic["BackStoreUserIdRealName"] = BackStoreUserIdUsersData.RealName;
                vAarrDatasLiDic.Remove("BackStoreUserId");
                vAarrDatasLiDic["OutProductType"] = RelationClass.GetKqProductBrandInfo(int.Parse(vAarrDatasLiDic["OutProductType"].ToString()));
                //处理外键为id值的 - - -
                int OutStoreId = int.Parse(Library.function.CheckInt(vAarrDatasLiDic["OutStoreId"].ToString()));
                Models.StoreHouse OutStoreIdStoreHouseData = db.StoreHouse.FirstOrDefault(m => m.Id == OutStoreId) ?? new Models.StoreHouse();
                vAarrDatasLiDic["OutStoreIdStoreName"] = OutStoreIdStoreHouseData.StoreName;
                vAarrDatasLiDic["OutStoreIdStoreNo"] = OutStoreIdStoreHouseData.StoreNo;
                vAarrDatasLiDic.Remove("OutStoreId");
            }
            // The response holds Status "1", a file name in Info, the rows in Obj, and the column
            // headers in Fields.
            Dictionary<string, object> arrDataResult = new Dictionary<string, object> { };
            arrDataResult.Add("Status", "1");
            // The file name is built from the current server time in the format
            // yyyy-MM-ddTHH:mm:ss with an .xlsx extension.
            arrDataResult.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            arrDataResult.Add("Obj", vAarrDatasLi);
            // Maps each row key to a Chinese column header. The keys must match the names the loop
            // produces, such as UserIdRealName instead of UserId, or that column gets no header.
            Dictionary<string, string> vFields = new Dictionary<string, string> { };
            vFields.Add("ChangeNo", "转换单号");
            vFields.Add("UserIdRealName", "创客真实姓名");
            vFields.Add("UserIdMakerCode", "创客创客编号");
            vFields.Add("BackProductType", "退回产品类型");
            vFields.Add("ChangeDeviceNum", "转换机具数量");
            vFields.Add("ChangeTime", "转换时间");
            vFields.Add("AuditBy", "审核人");
            vFields.Add("AuditResult", "审核结果");
            vFields.Add("AuditRemark", "审核备注");
            vFields.Add("ChangeSnExpand", "转换机器SN来源");
            vFields.Add("BackStoreIdStoreName", "退回仓库仓库名称");
            vFields.Add("BackStoreIdStoreNo", "退回仓库仓库编号");
            vFields.Add("Remark", "订单备注");
            vFields.Add("BackStoreUserIdMakerCode", "退回仓库归属人创客编号");
            vFields.Add("BackStoreUserIdRealName", "退回仓库归属人真实姓名");
            vFields.Add("OutProductType", "出库产品类型");
            vFields.Add("OutStoreIdStoreName", "出库仓库仓库名称");
            vFields.Add("OutStoreIdStoreNo", "出库仓库仓库编号");
            vFields.Add("OutStoreManagerMobile", "出库仓库联系人手机号");
            arrDataResult.Add("Fields", vFields);
            // The export is logged with "0" as its id, because no single record is involved.
            AddSysLog("0", "MachineChange", "ExportExcel");
            return Json(arrDataResult);
        }
        

        #region 类内部自定义方法

        /// <summary>
        /// 转义SQL字符串值
        /// </summary>
        private static string SqlEscape(string value)
        {
            // Doubles each backslash and each single quote. For example, a\'b becomes a\\''b. A
            // null value throws, so every caller checks for empty input first or passes a piece
            // produced by Split.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #endregion
    }
}

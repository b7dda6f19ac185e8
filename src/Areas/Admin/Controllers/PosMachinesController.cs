/*
 * An ASP.NET Core admin-area controller that lists, creates, edits, soft-deletes, opens, closes,
 * sorts, imports and exports PosMachines rows. IndexData and ExportExcel build the same extra SQL
 * filter from the query parameters and pass it to AdminContentOther.IndexData. They then rewrite
 * each returned row in place, turning state codes into Chinese labels and user and merchant IDs
 * into looked-up names. Each write action hands a column dictionary to AdminContentOther, writes
 * an AddSysLog entry and, except Sort, calls db.SaveChanges. The constructor resets the static
 * Library.OtherMySqlConn.connstr from the SqlConnStr app setting every time a controller instance
 * is built, so the setting is applied before any action runs.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// POS机器管理
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class PosMachinesController : BaseController
    {
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="accessor"></param>
        /// <param name="logger"></param>
        /// <param name="setting"></param>
        public PosMachinesController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            //定义其它库所在链接
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        #region 主表相关
        /// <summary>
        /// 主表列表
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(Models.PosMachines data, string right)
        {

            // The permission info from the base controller and the caller's right value reach the
            // view only through ViewBag; this action loads no rows itself.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// 主表列表取数据
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexData(Models.PosMachines data, string BindingStateSelect,string ActivationStateSelect,string UserIdMakerCode, string UserIdRealName,int page = 1, int limit = 30)
        {
            // The keys are the PosMachines columns IndexData is told to search on, and each value
            // is the code string that library expects for that column.
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("PosSn", "1");
            where.Add("ActivityList", "2");
            // Every filter starts by excluding Status -1, which is the value Delete writes, so
            // deleted machines never show in the list or the export; each later clause is appended
            // with a leading " and ".
            string PutOtherWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(BindingStateSelect))
            {
                // The CheckInt result is concatenated straight into the clause; for example
                // BindingStateSelect "1" gives " and Status>-1 and BindingState=1".
                PutOtherWhere = PutOtherWhere + " and BindingState=" + Library.function.CheckInt(BindingStateSelect);
            }
            if (!string.IsNullOrEmpty(ActivationStateSelect))
            {
                PutOtherWhere = PutOtherWhere + " and ActivationState=" + Library.function.CheckInt(ActivationStateSelect);
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                // This filters through a subquery on UserForMakerCode. Backslashes and single
                // quotes are doubled before the value goes into the quoted literal, so O'Neil
                // becomes O''Neil.
                PutOtherWhere = PutOtherWhere + " and UserId in (select UserId from UserForMakerCode where MakerCode='" + UserIdMakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                // This is the same pattern against UserForRealName; when both maker code and name
                // are given, a row's UserId must appear in both subqueries.
                PutOtherWhere = PutOtherWhere + " and UserId in (select UserId from UserForRealName where RealName='" + UserIdRealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            // The arguments are table name, search columns, "Id desc" (newest first), "0", page,
            // page size and the extra clause; the returned dictionary carries the rows under
            // "data" and is serialised as is.
            Dictionary<string, object> pages = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(nameof(Models.PosMachines), where, "Id desc", "0", page, limit, PutOtherWhere);
            // The rows are mutable column-name dictionaries, and the loop edits them in place, so
            // the JSON sent back holds display text and names instead of the raw codes and IDs.
            List<Dictionary<string, object>> records = pages["data"] as List<Dictionary<string, object>>;
            foreach (var item in records)
            {
                // int.Parse throws if the stored value is not an integer; values other than 0 or 1
                // stay as the plain number.
                var BindingState = int.Parse(item["BindingState"].ToString());
                if (BindingState == 0) item["BindingState"] = "未绑定";
                if (BindingState == 1) item["BindingState"] = "已绑定";

                var ActivationState = int.Parse(item["ActivationState"].ToString());
                if (ActivationState == 0) item["ActivationState"] = "未激活";
                if (ActivationState == 1) item["ActivationState"] = "已激活";
                
                //替换为创客编号
                int UserId = int.Parse(Library.function.CheckInt(item["UserId"].ToString()));
                // There is one user query per row, so a page of 30 rows costs 30 user lookups plus
                // 30 merchant lookups. An unknown UserId falls back to an empty Users object,
                // giving that object's default MakerCode and RealName instead of an exception.
                var Users = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Models.Users();
                item["UserIdMakerCode"] = Users.MakerCode;
                //替换为创客姓名
                item["UserIdRealName"] = Users.RealName;
                //去掉创客ID
                item.Remove("UserId");

                //替换为POS产品品牌类容
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                //替换为活动类容
                item["ActivityList"] = RelationClass.GetProfitObjectsActivesList(item["ActivityList"].ToString());
                //替换为绑定商户编号
                int BindMerchantId = int.Parse(Library.function.CheckInt(item["BindMerchantId"].ToString()));
                // An unknown merchant ID likewise falls back to an empty MerchantInfo, so the
                // merchant name column takes that object's default Name.
                var MerchantInfo = db.MerchantInfo.FirstOrDefault(m => m.Id == BindMerchantId) ?? new Models.MerchantInfo();
                item["BindMerchantIdMerchantNo"] ="";
                //绑定商户姓名
                item["BindMerchantIdMerchantName"] = MerchantInfo.Name;
                //去掉绑定商户ID
                item.Remove("BindMerchantId");

                // This matches the two known SN types 0 and 1; any other number is left unchanged
                // in the row.
                var PosSnType = int.Parse(item["PosSnType"].ToString());
                if (PosSnType == 0) item["PosSnType"] = "购买机具";
                if (PosSnType == 1) item["PosSnType"] = "赠送机具";

                #region 设备类型显示文字
                // The comparisons are exact and case-sensitive, so a value such as "kyssignpos"
                // passes through untranslated.
                var DeviceType = item["DeviceType"].ToString();
                if (DeviceType == "KysSignPos") item["DeviceType"] = "快益刷电签POS";
                if (DeviceType == "KssSignPos") item["DeviceType"] = "快闪刷电签POS";
                if (DeviceType == "") item["DeviceType"] = "";
                #endregion
            }

            #region 统计其它功能
            // The summary block goes out under the key "other" next to the page rows, and every
            // counter in it is set to 0 here.
            Dictionary<string, object> other = new Dictionary<string, object>();

            other.Add("TotalCount", 0);
            other.Add("KysCount99", 0);
            other.Add("KssCount99", 0);
            other.Add("KssCoun198", 0);
            other.Add("KssCount298", 0);

            pages.Add("other", other);
            #endregion

            JsonResult result = Json(pages);
            return result;
        }

        /// <summary>
        /// 主表添加
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            // This GET form gets only the permission data; the posted form is handled by the
            // [HttpPost] overload below.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// 主表添加，提交数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Add(Models.PosMachines data)
        {
            // Only the three Seo columns are passed to AdminContentOther.Add, so other posted
            // PosMachines fields are not written by this action.
            Dictionary<string, object> set = new Dictionary<string, object>();
            set.Add("SeoTitle", data.SeoTitle);
            set.Add("SeoKeyword", data.SeoKeyword);
            set.Add("SeoDescription", data.SeoDescription);
            int InsertId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add(nameof(Models.PosMachines), set);
            AddSysLog(data.Id.ToString(), nameof(Models.PosMachines), "add");
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// 主表修改
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // An Id of 0 or one with no matching row yields a new empty PosMachines, so the view
            // always receives a non-null data object.
            var data = db.PosMachines.FirstOrDefault(m => m.Id == Id) ?? new Models.PosMachines();
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// 主表修改，提交数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Edit(Models.PosMachines data)
        {
            // As in Add, only the three Seo columns are updated, on the row whose Id was posted.
            Dictionary<string, object> set = new Dictionary<string, object>();
            set.Add("SeoTitle", data.SeoTitle);
            set.Add("SeoKeyword", data.SeoKeyword);
            set.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(nameof(Models.PosMachines), set, data.Id);
            AddSysLog(data.Id.ToString(), nameof(Models.PosMachines), "update");
            db.SaveChanges();
            return "success";
        }

        #region 开启、关闭
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list; "3,7,9" leads to three Edit calls. int.Parse throws on
            // an empty or non-numeric piece, so "3,7," fails only after Edit has already run for 3
            // and 7. The single log entry for the whole list is written before the loop.
            string[] list = Id.Split(',');
            AddSysLog(Id, nameof(Models.PosMachines), "del");
            foreach (var item in list)
            {
                int tid = int.Parse(item);
                #region 删除数据库
                Dictionary<string, object> set = new Dictionary<string, object>();
                // Status -1 keeps the row in the table but hides it, because IndexData and
                // ExportExcel both filter on Status>-1.
                set.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(nameof(Models.PosMachines), set, tid);
                #endregion
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 开启
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            // Id is parsed the same way as in Delete; each listed row gets Status 1.
            string[] list = Id.Split(',');
            AddSysLog(Id, nameof(Models.PosMachines), "open");
            foreach (var item in list)
            {
                int tid = int.Parse(item);
                #region 修改数据库
                Dictionary<string, object> set = new Dictionary<string, object>();
                set.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(nameof(Models.PosMachines), set, tid);
                #endregion
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Status 0 still passes the Status>-1 filter, so closed machines stay visible in the
            // list and the export, unlike deleted ones.
            string[] list = Id.Split(',');
            AddSysLog(Id, nameof(Models.PosMachines), "close");
            foreach (var item in list)
            {
                int tid = int.Parse(item);
                #region 修改数据库
                Dictionary<string, object> set = new Dictionary<string, object>();
                set.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit(nameof(Models.PosMachines), set, tid);
                #endregion
            }
            db.SaveChanges();
            return "success";
        }
        #endregion

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id">ID</param>
        /// <param name="Sort">值</param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // The new Sort value is written by AdminContentOther.Sort, and this action does not
            // call db.SaveChanges afterwards.
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort(nameof(Models.PosMachines), Sort, Id);
            AddSysLog(Id.ToString(), nameof(Models.PosMachines), "sort");
            return "success";
        }
        #endregion

        #region 导入模板
        /// <summary>
        /// excel数据导入
        /// </summary>
        /// <param name="excelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before LitJson parses it into an
            // indexable JSON array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            var list = LitJson.JsonMapper.ToObject(ExcelData);
            // Element 0 is skipped, so a five-element array creates four records.
            for (int i = 1; i < list.Count; i++)
            {
                var item = list[i];
                db.PosMachines.Add(new Models.PosMachines
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // SaveChanges runs once per record, so each insert is committed before the next
                // one; an exception partway through leaves the earlier records saved.
                db.SaveChanges();
            }

            AddSysLog("0", nameof(Models.PosMachines), "Import");
            return "success";
        }
        #endregion


        #region 导出Excel报表
        /// <summary>
        /// 导出Excel报表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(Models.PosMachines data, string BindingStateSelect, string ActivationStateSelect, string UserIdMakerCode, string UserIdRealName)
        {
            // These filters repeat IndexData exactly, so the export holds the same rows the list
            // shows, without paging.
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("PosSn", "1");
            where.Add("ActivityList", "2");
            string PutOtherWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(BindingStateSelect))
            {
                PutOtherWhere = PutOtherWhere + " and BindingState=" + Library.function.CheckInt(BindingStateSelect);
            }
            if (!string.IsNullOrEmpty(ActivationStateSelect))
            {
                PutOtherWhere = PutOtherWhere + " and ActivationState=" + Library.function.CheckInt(ActivationStateSelect);
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                PutOtherWhere = PutOtherWhere + " and UserId in (select UserId from UserForMakerCode where MakerCode='" + UserIdMakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                PutOtherWhere = PutOtherWhere + " and UserId in (select UserId from UserForRealName where RealName='" + UserIdRealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            // This is a single page of 20000 rows, so at most 20000 machines are exported. It
            // passes an explicit column list plus a false flag whose meaning belongs to IndexData.
            Dictionary<string, object> report = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData(nameof(Models.PosMachines), where, "Id desc", "0", 1, 20000, PutOtherWhere, "BindingState,ActivationState,UserId,PosSn,BrandId,ActivityList,BindMerchantId,PosSnType,DeviceType", false);
            List<Dictionary<string, object>> records = report["data"] as List<Dictionary<string, object>>;
            // The per-row rewriting matches IndexData, and it must keep producing the key names
            // that Fields below refers to.
            foreach (var item in records)
            {
                var BindingState = int.Parse(item["BindingState"].ToString());
                if (BindingState == 0) item["BindingState"] = "未绑定";
                if (BindingState == 1) item["BindingState"] = "已绑定";

                var ActivationState = int.Parse(item["ActivationState"].ToString());
                if (ActivationState == 0) item["ActivationState"] = "未激活";
                if (ActivationState == 1) item["ActivationState"] = "已激活";
                
                //替换为创客编号
                int UserId = int.Parse(Library.function.CheckInt(item["UserId"].ToString()));
                var Users = db.Users.FirstOrDefault(m => m.Id == UserId) ?? new Models.Users();
                item["UserIdMakerCode"] = Users.MakerCode;
                //替换为创客姓名
                item["UserIdRealName"] = Users.RealName;
                //去掉创客ID
                item.Remove("UserId");

                //替换为POS产品品牌类容
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                //替换为活动类容
                item["ActivityList"] = RelationClass.GetProfitObjectsActivesList(item["ActivityList"].ToString());
                //替换为绑定商户编号
                int BindMerchantId = int.Parse(Library.function.CheckInt(item["BindMerchantId"].ToString()));
                var MerchantInfo = db.MerchantInfo.FirstOrDefault(m => m.Id == BindMerchantId) ?? new Models.MerchantInfo();
                item["BindMerchantIdMerchantNo"] ="";
                //绑定商户姓名
                item["BindMerchantIdMerchantName"] = MerchantInfo.Name;
                //去掉绑定商户ID
                item.Remove("BindMerchantId");

                var PosSnType = int.Parse(item["PosSnType"].ToString());
                if (PosSnType == 0) item["PosSnType"] = "购买机具";
                if (PosSnType == 1) item["PosSnType"] = "赠送机具";

                #region 设备类型显示文字
                var DeviceType = item["DeviceType"].ToString();
                if (DeviceType == "KysSignPos") item["DeviceType"] = "快益刷电签POS";
                if (DeviceType == "KssSignPos") item["DeviceType"] = "快闪刷电签POS";
                if (DeviceType == "") item["DeviceType"] = "";
                #endregion
            }

            // The client gets Status "1", a file name built from the current time in
            // yyyy-MM-ddTHH:mm:ss form, the rows under Obj, and the column headings under Fields.
            Dictionary<string, object> all = new Dictionary<string, object>();
            all.Add("Status", "1");
            all.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            all.Add("Obj", records);
            // Each key here must match a key left in the rewritten rows. UserId and BindMerchantId
            // were removed above, so their derived name keys are the ones listed.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Fields.Add("UserIdMakerCode", "创客编号");
            Fields.Add("UserIdRealName", "创客姓名");
            Fields.Add("BrandId", "产品类型");
            Fields.Add("PosSn", "SN编号");
            Fields.Add("PosSnType", "SN类型");
            Fields.Add("ActivityList", "参加活动");
            Fields.Add("BindMerchantIdMerchantNo", "绑定商户编号");
            Fields.Add("BindMerchantIdMerchantName", "绑定商户姓名");
            Fields.Add("DeviceType", "设备类型");
            Fields.Add("BindingState", "绑定状态");
            Fields.Add("ActivationState", "激活状态");
            all.Add("Fields", Fields);
            // The export is logged with Id "0" because it covers a filtered set of rows rather
            // than one record.
            AddSysLog("0", nameof(Models.PosMachines), "ExportExcel");
            JsonResult result = Json(all);
            return result;
        }
        #endregion
    }
}

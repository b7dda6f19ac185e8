/*
 * Serves the admin screens for machine after-sales renewal requests: listing, adding, editing,
 * enabling, disabling, soft-deleting, sorting, importing and exporting MachineRenew rows.
 * IndexData and ExportExcel build the same extra SQL filter string and pass it, with a map of
 * field names to search types, to AdminContentOther.IndexData. They then rewrite each returned row
 * in place: brand ids are replaced by GetKqProductBrandInfo results, MakerCode and RealName are
 * added from Users, and numeric type and audit codes become text labels. Writes go through
 * AdminContentOther or, in Import, straight through the db context, with AddSysLog recording each
 * action.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MachineRenewController : BaseController
    {
        public MachineRenewController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This request's connection string is set on every controller construction, so it
            // follows the current SqlConnStr setting; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        #region 首页视图
        /// <summary>
        /// Only fills ViewBag with RightInfo and the right value for the list view; no rows are
        /// loaded here.
        /// </summary>
        public IActionResult Index(MachineRenew data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Returns one page of MachineRenew rows as JSON, 30 per page by default and ordered by Id
        /// descending. Every non-empty filter argument adds an AND condition, so each one narrows
        /// the result.
        /// </summary>
        public JsonResult IndexData(MachineRenew data, string MakerCode, string RealName, string DamagedSnTypeSelect, string AuditStatusSelect, int page = 1, int limit = 30)
        {
            //根据年月范围查询时间
            Dictionary<string, string> AreaSearchDict = new Dictionary<string, string>();
            AreaSearchDict.Add("CreateDate", "3");//选择指定年月的查询类型
            AreaSearchDict.Add("DamagedBrandId", "0");//模糊查询
            AreaSearchDict.Add("DamagedSnNo", "1");

            AreaSearchDict.Add("AuditDate", "3");//选择指定年月的查询类型

            // Status>-1 hides rows that Delete marked with -1, while rows set to 1 by Open and 0
            // by Close are still listed.
            string ExStr = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // Backslashes and single quotes are doubled before the value goes inside a quoted
                // SQL literal, so ab'c becomes ab''c. The match is exact, not fuzzy.
                ExStr += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + MakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                ExStr += " and UserId in (select UserId from UserForRealName where RealName='" + RealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            // TryParse means an empty or non-numeric selection, such as an "all" option, adds no
            // condition. Only the parsed integer is appended to the SQL.
            if (int.TryParse(DamagedSnTypeSelect, out int damagedSnTypeValue))
            {
                ExStr += " and DamagedSnType=" + damagedSnTypeValue;
            }
            if (int.TryParse(AuditStatusSelect, out int auditStatusValue))
            {
                ExStr += " and AuditStatus=" + auditStatusValue;
            }
            // The returned dictionary is serialized whole, so keys other than data that it carries
            // reach the client unchanged. Only its data list is rewritten below.
            Dictionary<string, object> retdata = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineRenew", AreaSearchDict, "Id desc", "0", page, limit, ExStr, "*", true);

            //处理品牌和用户类型
            var RetDataList = retdata["data"] as List<Dictionary<string, object>>;
            // Each row is changed in place, keeping its keys but holding display values. Every row
            // costs one Users query plus three brand lookups.
            foreach (var item in RetDataList)
            {
                // int.Parse throws if a stored brand id is empty, which fails the whole request
                // rather than skipping the row.
                item["DamagedBrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["DamagedBrandId"].ToString()));
                item["ReplaceBrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["ReplaceBrandId"].ToString()));
                item["DeliverBrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["DeliverBrandId"].ToString()));

                //处理创客信息
                int UserId = int.Parse(item["UserId"].ToString());
                // A missing user yields an empty Users object, so MakerCode and RealName take its
                // default values instead of throwing.
                Users userInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = userInfo.MakerCode;
                item["RealName"] = userInfo.RealName;

                //处理枚举类型
                int DamagedSnType = int.Parse(item["DamagedSnType"].ToString());
                // Only codes 0 and 1 get a label; any other value stays as the stored number.
                if (DamagedSnType == 0) item["DamagedSnType"] = "购买机具";
                if (DamagedSnType == 1) item["DamagedSnType"] = "赠送机具";

                int ReplaceSnType = int.Parse(item["ReplaceSnType"].ToString());
                if (ReplaceSnType == 0) item["ReplaceSnType"] = "购买机具";
                if (ReplaceSnType == 1) item["ReplaceSnType"] = "赠送机具";

                // AuditStatus 0, 1 and 2 are mapped to labels; other values are left numeric.
                int AuditStatus = int.Parse(item["AuditStatus"].ToString());
                if (AuditStatus == 0) item["AuditStatus"] = "未审核";
                if (AuditStatus == 1) item["AuditStatus"] = "同步循环通过";
                if (AuditStatus == 2) item["AuditStatus"] = "审核失败";
            }
            JsonResult jsonResult = Json(retdata);
            return jsonResult;
        }
        #endregion
        #region 添加视图
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Creates one request for the user who owns MakerCode. An unknown code returns an error
        /// text and inserts nothing.
        /// </summary>
        [HttpPost]
        public string Add(MachineRenew data, string MakerCode)
        {
            Dictionary<string, object> def = new Dictionary<string, object>();
            UserForMakerCode umo = db.UserForMakerCode.Where(m => m.MakerCode == MakerCode).FirstOrDefault();
            if (umo == null)
            {
                return "创客编号不存在";
            }
            // ApplyNo is the current time as yyyyMMddHHmmssfff, down to milliseconds, followed by
            // the output of get_Random(8).
            def.Add("ApplyNo", DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(8));
            def.Add("UserId", umo.UserId);
            def.Add("DamagedBrandId", data.DamagedBrandId);
            def.Add("DamagedSnNo", data.DamagedSnNo);
            def.Add("DamagedSnType", data.DamagedSnType);
            def.Add("ReplaceBrandId", data.ReplaceBrandId);
            def.Add("ReplaceSnNo", data.ReplaceSnNo);
            def.Add("ReplaceSnType", data.ReplaceSnType);
            def.Add("DeliverBrandId", data.DeliverBrandId);
            def.Add("DeliverSnNo", data.DeliverSnNo);
            def.Add("DemandDesc", data.DemandDesc);
            // UpdateMan comes from SysUserName, not from the posted form.
            def.Add("UpdateMan", SysUserName);
            int r = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MachineRenew", def, 0, true);
            AddSysLog(data.Id.ToString(), "MachineRenew", "add");
            db.SaveChanges();
            return "success";
        }
        #endregion

        #region 编辑视图
        /// <summary>
        /// A missing or unknown Id gives a blank MachineRenew, so the view always receives an
        /// object rather than null.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            MachineRenew data = db.MachineRenew.Where(m => m.Id == Id).FirstOrDefault() ?? new MachineRenew();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// Only the three Seo fields are written to row data.Id, so the other MachineRenew columns
        /// keep their stored values.
        /// </summary>
        [HttpPost]
        public string Edit(MachineRenew data)
        {
            Dictionary<string, object> def = new Dictionary<string, object>();
            def.Add("SeoTitle", data.SeoTitle);
            def.Add("SeoKeyword", data.SeoKeyword);
            def.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineRenew", def, data.Id);
            AddSysLog(data.Id.ToString(), "MachineRenew", "update");
            db.SaveChanges();
            return "success";
        }
        #endregion
        #region 公共操作
        /// <summary>
        /// Id is a comma-separated list such as "3,7". Rows are not removed: Status is set to -1,
        /// which the Status&gt;-1 filter in IndexData and ExportExcel hides. A part that is not an
        /// integer makes int.Parse throw partway through the loop.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(',');
            // One log entry is written for the whole list, before any row is changed.
            AddSysLog(Id, "MachineRenew", "del");
            foreach (var itm in Ids)
            {
                int uid = int.Parse(itm);
                Dictionary<string, object> def = new Dictionary<string, object>();
                def.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineRenew", def, uid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same flow as Delete, but sets Status to 1, which keeps the rows listed.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "MachineRenew", "open");
            foreach (var itm in Ids)
            {
                int uid = int.Parse(itm);
                Dictionary<string, object> def = new Dictionary<string, object>();
                def.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineRenew", def, uid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Same flow as Delete, but sets Status to 0. These rows still pass the Status&gt;-1
        /// filter, so they stay visible in the list.
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "MachineRenew", "close");
            foreach (var itm in Ids)
            {
                int uid = int.Parse(itm);
                Dictionary<string, object> def = new Dictionary<string, object>();
                def.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineRenew", def, uid);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Passes the new Sort value for one row to AdminContentOther.Sort. Unlike the other write
        /// actions, it does not call db.SaveChanges.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MachineRenew", Sort, Id);
            AddSysLog(Id.ToString(), "MachineRenew", "sort");
            return "success";
        }
        #endregion
        #region 导入导出
        /// <summary>
        /// ExcelData is URL-encoded JSON: an array of rows, each an array of at least 11 cells in
        /// the order read below. Fewer cells, or a non-numeric id or type cell, throws.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            var jd = LitJson.JsonMapper.ToObject(ExcelData);
            // Starts at index 1 to skip the header row. A payload holding only a header imports
            // nothing but still writes the Import log.
            for (var i = 1; i < jd.Count; i++)
            {
                var for_data = jd[i];
                string MakerCode = for_data[0].ToString();
                int DamagedBrandId = int.Parse(for_data[1].ToString());
                string DamagedSnNo = for_data[2].ToString();
                int DamagedSnType = int.Parse(for_data[3].ToString());
                int ReplaceBrandId = int.Parse(for_data[4].ToString());
                string ReplaceSnNo = for_data[5].ToString();
                int ReplaceSnType = int.Parse(for_data[6].ToString());
                int DeliverBrandId = int.Parse(for_data[7].ToString());
                string DeliverSnNo = for_data[8].ToString();
                string DemandDesc = for_data[9].ToString();
                string UpdateMan = for_data[10].ToString();

                // An unknown maker code stops the import with an error text. Earlier rows stay
                // stored, because SaveChanges runs once per row.
                UserForMakerCode umo = db.UserForMakerCode.Where(m => m.MakerCode == MakerCode).FirstOrDefault();
                if (umo == null)
                {
                    return "创客编号" + MakerCode + "不存在";
                }

                // Unlike Add, the entity is built directly. It sets CreateDate, UpdateDate and
                // ApplyDate (ApplyDate as yyyyMMdd) itself, and ApplyNo follows the same
                // timestamp-plus-random pattern.
                MachineRenew node = new MachineRenew
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    ApplyNo = DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(8),
                    ApplyDate = DateTime.Now.ToString("yyyyMMdd"),
                    UserId = umo.UserId,
                    DamagedBrandId = DamagedBrandId,
                    DamagedSnNo = DamagedSnNo,
                    DamagedSnType = DamagedSnType,
                    ReplaceBrandId = ReplaceBrandId,
                    ReplaceSnNo = ReplaceSnNo,
                    ReplaceSnType = ReplaceSnType,
                    DeliverBrandId = DeliverBrandId,
                    DeliverSnNo = DeliverSnNo,
                    DemandDesc = DemandDesc,
                };
                db.MachineRenew.Add(node);
                db.SaveChanges();
            }
            AddSysLog("0", "MachineRenew", "Import");
            return "success";
        }
        /// <summary>
        /// Applies the same filters as IndexData but fetches up to 20000 rows in a single page with
        /// a fixed column list. It returns the rows together with header labels and a file name for
        /// building a spreadsheet.
        /// </summary>
        public JsonResult ExportExcel(MachineRenew data, string MakerCode, string RealName, string DamagedSnTypeSelect, string AuditStatusSelect)
        {
            //根据年月范围查询时间
            Dictionary<string, string> AreaSearchDict = new Dictionary<string, string>();
            AreaSearchDict.Add("CreateDate", "3");//选择指定年月的查询类型
            AreaSearchDict.Add("DamagedBrandId", "0");//模糊查询
            AreaSearchDict.Add("DamagedSnNo", "1");

            AreaSearchDict.Add("AuditDate", "3");//选择指定年月的查询类型

            string ExStr = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                ExStr += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + MakerCode.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                ExStr += " and UserId in (select UserId from UserForRealName where RealName='" + RealName.Replace("\\", "\\\\").Replace("'", "''") + "')";
            }
            if (int.TryParse(DamagedSnTypeSelect, out int damagedSnTypeValue))
            {
                ExStr += " and DamagedSnType=" + damagedSnTypeValue;
            }
            if (int.TryParse(AuditStatusSelect, out int auditStatusValue))
            {
                ExStr += " and AuditStatus=" + auditStatusValue;
            }
            // The column list sets which keys each row starts with. MakerCode and RealName are
            // added below, and UserId is removed once it has been used.
            Dictionary<string, object> retdata = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineRenew", AreaSearchDict, "Id desc", "0", 1, 20000, ExStr, "ApplyNo,ApplyDate,UserId,DamagedBrandId,DamagedSnNo,DamagedSnType,ReplaceBrandId,ReplaceSnNo,ReplaceSnType,DeliverBrandId,DeliverSnNo,DemandDesc,CreateDate,AuditStatus,AuditDesc,AuditDate,UpdateMan", false);

            //处理品牌和用户类型
            var RetDataList = retdata["data"] as List<Dictionary<string, object>>;
            foreach (var item in RetDataList)
            {
                item["DamagedBrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["DamagedBrandId"].ToString()));
                item["ReplaceBrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["ReplaceBrandId"].ToString()));
                item["DeliverBrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["DeliverBrandId"].ToString()));

                //处理创客信息
                int UserId = int.Parse(item["UserId"].ToString());
                Users userInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["MakerCode"] = userInfo.MakerCode;
                item["RealName"] = userInfo.RealName;

                //处理枚举类型
                int DamagedSnType = int.Parse(item["DamagedSnType"].ToString());
                if (DamagedSnType == 0) item["DamagedSnType"] = "购买机具";
                if (DamagedSnType == 1) item["DamagedSnType"] = "赠送机具";

                int ReplaceSnType = int.Parse(item["ReplaceSnType"].ToString());
                if (ReplaceSnType == 0) item["ReplaceSnType"] = "购买机具";
                if (ReplaceSnType == 1) item["ReplaceSnType"] = "赠送机具";

                int AuditStatus = int.Parse(item["AuditStatus"].ToString());
                if (AuditStatus == 0) item["AuditStatus"] = "未审核";
                if (AuditStatus == 1) item["AuditStatus"] = "同步循环通过";
                if (AuditStatus == 2) item["AuditStatus"] = "审核失败";
                // UserId is needed only to look up the maker, so it is dropped before the rows are
                // returned.
                item.Remove("UserId");
            }

            Dictionary<string, object> retata = new Dictionary<string, object>();
            retata.Add("Status", "1");
            // Info carries a suggested file name stamped with the current time in
            // yyyy-MM-ddTHH:mm:ss form and ending in .xlsx.
            retata.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            retata.Add("Obj", RetDataList);

            // Fields maps row keys to column header text, in the order the entries are added.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Fields.Add("ApplyNo", "机具售后换新申请订单号");
            Fields.Add("MakerCode", "创客编号");
            Fields.Add("RealName", "创客名称");
            Fields.Add("DamagedBrandId", "损坏的机具产品名称");
            Fields.Add("DamagedSnNo", "损坏的机具SN");
            Fields.Add("DamagedSnType", "损坏的机具SN机具类型");
            Fields.Add("ReplaceBrandId", "替换机具产品名称");
            Fields.Add("ReplaceSnNo", "创客机具替换SN");
            Fields.Add("ReplaceSnType", "替换的机具SN机具类型");
            Fields.Add("DeliverBrandId", "仓库换新发货机具产品名称");
            Fields.Add("DeliverSnNo", "仓库换新发货SN");
            Fields.Add("DemandDesc", "售后换新机具处理需求描述");
            Fields.Add("CreateDate", "机具售后换新申请时间");
            Fields.Add("AuditStatus", "同步循环状态");
            Fields.Add("AuditDesc", "机具售后换新审核描述");
            Fields.Add("AuditDate", "同步循环时间");
            Fields.Add("UpdateMan", "操作人员");
            retata.Add("Fields", Fields);
            AddSysLog("0", "MachineRenew", "ExportExcel");
            JsonResult rejson = Json(retata);
            return rejson;
        }
        #endregion
    }
}

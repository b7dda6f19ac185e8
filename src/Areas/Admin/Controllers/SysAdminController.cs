/*
 * Admin-area MVC controller that manages SysAdmin account rows: list pages and their JSON data,
 * add and edit forms, bulk status changes, sorting, and Excel import and export. Most reads and
 * writes go through a fresh AdminContentOther built from the current HttpContext and
 * PublicFunction.BsTables. Each write action records an AddSysLog entry, and most then call
 * bsdb.SaveChanges. Status carries the account state: 1 open, 0 closed and -1 deleted, and
 * listings leave out -1 rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Library;
using MySystem.BsModels;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using LitJson;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class SysAdminController : BaseController
    {
        #region 构造函数
        public SysAdminController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // The static connection string is reassigned from the BsSqlConnStr app setting each
            // time a controller is built, so every action sees it already set.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString(); //数据库连接设置

        }
        #endregion

        #region 基本页面
        public IActionResult Index(SysAdmin data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // Builds the filter text the view receives, e.g. AdminName "tom" with RealName null
            // gives `, where: {AdminName:"tom",RealName:"",Role:"..."}`.
            string where = "";
            where += "AdminName:\"" + data.AdminName + "\",";
            where += "RealName:\"" + data.RealName + "\",";
            where += "Role:\"" + data.Role + "\",";

            // All three entries are always appended, so this branch always runs: the trailing
            // comma is trimmed and the text is wrapped.
            if (!string.IsNullOrEmpty(where))
            {
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
                   
            ViewBag.Condition = where;

            return View();
        }

        public JsonResult IndexData(SysAdmin data, int page = 1, int limit = 30)
        {
            // Maps each searchable column to the type code IndexData uses when filtering that
            // column; ExportExcel passes the same map.
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("AdminName", "2");
            fields.Add("RealName", "2");
            fields.Add("Role", "1");
            fields.Add("LastLoginDate", "3");

            // Rows are ordered newest Id first and paged by page and limit; the extra clause drops
            // deleted rows (Status -1) and the account named admin.
            Dictionary<string, object> rs = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("SysAdmin", fields, "Id desc", "0", page, limit, " and Status>-1 and AdminName!='admin'", "*", true);

            List<Dictionary<string, object>> rsData = rs["data"] as List<Dictionary<string, object>>;
            foreach(Dictionary<string,object> m in rsData)
            {
                // Replaces the stored numeric role with what GetSysAdminRoleInfo returns for
                // display; int.Parse throws if a row's Role is not numeric.
                m["Role"] = RelationClass.GetSysAdminRoleInfo(int.Parse(m["Role"].ToString()));
            }

            return Json(rs);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(SysAdmin data)
        {
            Dictionary<string, object> m = new Dictionary<string, object>();
            m.Add("AdminName", data.AdminName);
            // Only the MD5_32 hash of the submitted password goes into the insert map, never the
            // plain text.
            m.Add("Password", function.MD5_32(data.Password));
            m.Add("RealName", data.RealName);
            m.Add("Role", data.Role);
            m.Add("SeoTitle", data.SeoTitle);
            m.Add("SeoKeyword", data.SeoKeyword);
            m.Add("SeoDescription", data.SeoDescription);
            // Add inserts the mapped columns into SysAdmin and returns the new row's id.
            int newId = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Add("SysAdmin", m, 0, true);

            AddSysLog(data.Id.ToString(), "SysAdmin", "add");

            bsdb.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            SysAdmin m = bsdb.SysAdmin.FirstOrDefault(p => p.Id == Id) ?? new SysAdmin();
            ViewBag.data = m;

            return View();
        }
        [HttpPost]
        public string Edit(SysAdmin data)
        {
            Dictionary<string, object> m = new Dictionary<string, object>();
            m.Add("AdminName", data.AdminName);
            // A blank password leaves the Password key out of the update map, so the stored hash
            // stays as it was.
            if (!string.IsNullOrEmpty(data.Password))
            {
                m.Add("Password", function.MD5_32(data.Password));
            }
                        
            m.Add("RealName", data.RealName);
            m.Add("Role", data.Role);
            m.Add("SeoTitle", data.SeoTitle);
            m.Add("SeoKeyword", data.SeoKeyword);
            m.Add("SeoDescription", data.SeoDescription);
            // Updates only the columns in the map, on the row whose Id was posted.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SysAdmin", m, data.Id);

            AddSysLog(data.Id.ToString(), "SysAdmin", "update");

            bsdb.SaveChanges();
            return "success";
        }

       
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list; e.g. "3,7" sets Status -1 on rows 3 and 7 one at a
            // time, keeping the rows as a soft delete. With "3,x", int.Parse throws on "x" after
            // row 3 has been passed to Edit and after the log entry was written.
            string[] Ids = Id.Split(',');

            AddSysLog(Id, "SysAdmin", "del");

            foreach (string d in Ids)
            {
                int thisId = int.Parse(d);
                Dictionary<string, object> m = new Dictionary<string, object>();
                m.Add("Status", -1);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SysAdmin", m, thisId);
            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 开始使用
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');

            // Same list handling as Delete, but sets Status 1 so the accounts are active again.
            AddSysLog(Id, "SysAdmin", "open");

            foreach (string d in Ids)
            {
                int thisId = int.Parse(d);
                Dictionary<string, object> m = new Dictionary<string, object>();
                m.Add("Status", 1);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SysAdmin", m, thisId);
            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 终止使用
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');

            // Same list handling as Delete, but sets Status 0; unlike -1, these rows still appear
            // in IndexData.
            AddSysLog(Id, "SysAdmin", "close");

            foreach (string d in Ids)
            {
                int thisId = int.Parse(d);
                Dictionary<string, object> m = new Dictionary<string, object>();
                m.Add("Status", 0);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("SysAdmin", m, thisId);
            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Writes the given Sort value onto row Id through AdminContentOther.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("SysAdmin", Sort, Id);

            AddSysLog(Id.ToString(), "SysAdmin", "sort");

            return "success";
        }
        #endregion

        #region Excel导入/导出
        /// <summary>
        /// Excel导入
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded and holds a JSON array of rows; the loop starts at
            // index 1, so the first element is skipped.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData jd = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < jd.Count; i++)
            {
                JsonData jds = jd[i];
                // Each row is inserted with only CreateDate and UpdateDate set, and saved right
                // away inside the loop.
                bsdb.SysAdmin.Add(new SysAdmin()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                bsdb.SaveChanges();
            }
            AddSysLog("0", "SysAdmin", "Import");

            return "success";
        }

        /// <summary>
        /// Excel报表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(SysAdmin data)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("AdminName", "2");
            fields.Add("RealName", "2");
            fields.Add("Role", "1");
            fields.Add("LastLoginDate", "3");

            // Reads page 1 with up to 20000 rows and the same field map, excluding only deleted
            // rows.
            Dictionary<string, object> rs = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("SysAdmin", fields, "Id desc", "0", 1, 20000, " and Status>-1", "", false);

            List<Dictionary<string, object>> rsData = rs["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> m in rsData)
            {
                
            }

            // The response carries Status "1", an Info file name stamped with the current time,
            // the rows in Obj, and an empty Fields map.
            Dictionary<string, object> excelData = new Dictionary<string, object>();
            excelData.Add("Status", "1");
            excelData.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            excelData.Add("Obj", rsData);

            Dictionary<string, object> excelData_Fields = new Dictionary<string, object>();
            excelData.Add("Fields", excelData_Fields);

            AddSysLog("0", "SysAdmin", "ExportExcel");
            return Json(excelData);
        }
        #endregion
    }
}

/*
 * Admin-area controller for the Consumers table: the GET actions put the caller's permission info
 * into ViewBag and render a view, while list, export and write actions go through a new
 * Library.AdminContent built from the current HttpContext and PublicFunction.MainTables. Deletion
 * is soft, setting Status to -1, and both list queries hide such rows with a fixed Status filter.
 * The write actions record a system log through AddSysLog, and most then call db.SaveChanges on
 * the context inherited from BaseController. Bulk status actions take a comma-separated id string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;

#region 
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;
using System.Data;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
#endregion

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ConsumersController : BaseController
    {
        public ConsumersController(IHttpContextAccessor accessor, ILogger<BaseController> logger,
        IOptions<Setting> setting) : base(accessor: accessor, logger: logger, setting: setting)
        {
        }

        /// <summary>
        /// 列表页
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public IActionResult Index(MySystem.Models.Consumers data, string right)
        {
            //权限信息
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Returns one page of rows as JSON; the Seach keys name the columns IndexData may filter
        /// on, and their code values are interpreted inside IndexData.
        /// </summary>
        public JsonResult IndexData(MySystem.Models.Consumers data, int page = 1, int limit = 30)
        {
            //返回结果
            Dictionary<string, string> Seach = new Dictionary<string, string>()
            {
                ["NickName"] = "1",
                ["CreateDate"] = "3",
                ["Mobile"] = "1",
                ["WechatUnionid"] = "1",
                ["AlipayUserId"] = "1",
                
            };
            // The leading " and" lets this fragment be appended to the where clause IndexData
            // builds, so rows with Status -1 (deleted) never reach the list.
            string StaticWhere = " and Status>-1";
            Dictionary<string, object> Results = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("Consumers", Seach, "Id desc", "0", page, limit, StaticWhere, "*", true);
            // IndexData is expected to put a list of row dictionaries under "data"; each row is
            // changed in place, so Results carries the added field back to the client.
            List<Dictionary<string, object>> list = Results["data"] as List<Dictionary<string, object>>;//数据调整
            foreach (var item in list)
            {
                // Only Status "1" shows as 正常; 0, or any other value that passes the filter, shows
                // as 关闭.
                item["StatusName"] = (item["Status"].ToString() == "1") ? "正常" : "关闭";
            }
            return Json(Results);
        }

        /// <summary>
        /// 添加页
        /// </summary>
        /// <param name="right"></param>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            //权限信息
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(MySystem.Models.Consumers data)
        {
            // Keys are column names written by AdminContent.Add; Id is not included, so the new
            // row gets its id from the insert.
            Dictionary<string, object> MK = new Dictionary<string, object>()
            {
                ["NickName"] = data.NickName,
                ["HeadPhoto"] = data.HeadPhoto,
                ["Mobile"] = data.Mobile,
                ["TotalDividend"] = data.TotalDividend,
                ["TotalIntegral"] = data.TotalIntegral,
                ["CurIntgegral"] = data.CurIntgegral,
                ["WechatUnionid"] = data.WechatUnionid,
                ["AlipayUserId"] = data.AlipayUserId,
                ["SeoTitle"] = data.SeoTitle,
                ["SeoKeyword"] = data.SeoKeyword,
                ["SeoDescription"] = data.SeoDescription,
            };
            int Aid = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("Consumers", MK, 0, true);
            AddSysLog(data.Id.ToString(), "Consumers", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            //权限信息
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // A missing or zero Id falls back to an empty model, so the view always receives a
            // non-null data object.
            var data = db.Consumers.Where(m => m.Id == Id).FirstOrDefault() ?? new MySystem.Models.Consumers();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(MySystem.Models.Consumers data)
        {
            // Same column set as Add; every listed field is written, so fields the form leaves
            // empty are passed as they arrived in the model.
            Dictionary<string, object> MK = new Dictionary<string, object>()
            {
                ["NickName"] = data.NickName,
                ["HeadPhoto"] = data.HeadPhoto,
                ["Mobile"] = data.Mobile,
                ["TotalDividend"] = data.TotalDividend,
                ["TotalIntegral"] = data.TotalIntegral,
                ["CurIntgegral"] = data.CurIntgegral,
                ["WechatUnionid"] = data.WechatUnionid,
                ["AlipayUserId"] = data.AlipayUserId,
                ["SeoTitle"] = data.SeoTitle,
                ["SeoKeyword"] = data.SeoKeyword,
                ["SeoDescription"] = data.SeoDescription,
            };
            // The update targets the row whose Id came in with the posted model.
            new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("Consumers", MK, data.Id);
            AddSysLog(data.Id.ToString(), "Consumers", "update");
            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // For "3,7" the ids are 3 and 7. Each part goes through int.Parse, so an empty or
            // non-numeric part throws a FormatException, and any rows before it have already been
            // edited.
            string[] Ids = Id.Split(",");
            // One log entry covers the whole id string, and it is written before any row changes.
            AddSysLog(Id, "Consumers", "del");
            foreach (var item in Ids)
            {
                int ID = int.Parse(item);
                Dictionary<string, object> MK = new Dictionary<string, object>()
                {
                    ["Status"] = -1
                };
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("Consumers", MK, ID);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same flow as Delete, but it sets Status to 1, which the list shows as 正常.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(",");
            AddSysLog(Id, "Consumers", "open");
            foreach (var item in Ids)
            {
                int ID = int.Parse(item);
                Dictionary<string, object> MK = new Dictionary<string, object>()
                {
                    ["Status"] = 1
                };
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("Consumers", MK, ID);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same flow as Delete, but it sets Status to 0, which the list shows as 关闭 and which still
        /// passes the Status&gt;-1 filter.
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(",");
            AddSysLog(Id, "Consumers", "close");
            foreach (var item in Ids)
            {
                int ID = int.Parse(item);
                Dictionary<string, object> MK = new Dictionary<string, object>()
                {
                    ["Status"] = 0
                };
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("Consumers", MK, ID);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value to AdminContent.Sort for the single row Id. Unlike the other
        /// write actions, it makes no db.SaveChanges call here.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Sort("Consumers", Sort, Id);
            AddSysLog(Id.ToString(), "Consumers", "sort");
            return "success";
        }

        /// <summary>
        /// 导入接口
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded, so it is decoded before LitJson parses it into an
            // indexable array of rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsondata = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 of the array is never imported.
            for (int i = 1; i < jsondata.Count; i++)
            {
                LitJson.JsonData data = jsondata[i];
                db.Consumers.Add(new MySystem.Models.Consumers{ CreateDate = DateTime.Now, UpdateDate = DateTime.Now,
                });
                // Saving inside the loop commits each row on its own, so a failure partway through
                // leaves the earlier rows stored.
                db.SaveChanges();

            }
            AddSysLog("0", "Consumers", "Import");
            return "success";
        }

        /// <summary>
        /// excel导出数据
        /// </summary>
        /// <param name="data">数据源</param>
        /// <returns></returns>
        public JsonResult ExportExcel(MySystem.Models.Consumers data)
        {
            //返回结果
            Dictionary<string, string> Seach = new Dictionary<string, string>()
            {
                ["NickName"] = "1",
                ["CreateDate"] = "3",
                ["Mobile"] = "1",
                ["WechatUnionid"] = "1",
                ["AlipayUserId"] = "1",
                
            };
            string StaticWhere = " and Status>-1";
            // Reads page 1 with a limit of 20000, which caps the export at that many rows. The
            // field argument is "" and the last flag is false, where IndexData passes "*" and
            // true.
            Dictionary<string, object> Results = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("Consumers", Seach, "Id desc", "0", 1, 20000, StaticWhere, "", false);
            List<Dictionary<string, object>> list = Results["data"] as List<Dictionary<string, object>>;//数据调整
            foreach (var item in list)
            {
                item["StatusName"] = (item["Status"].ToString() == "1") ? "正常" : "关闭";
            }
            // Status "1", a timestamped .xlsx name in Info, and the rows in Obj form the response
            // the export caller reads.
            Dictionary<string, object> RMap = new Dictionary<string, object>()
            {
                ["Status"] = "1",
                ["Info"] = "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx",
                ["Obj"] = list,
            };

            // Fields is sent as an empty dictionary.
            Dictionary<string, object> Obj = new Dictionary<string, object>();
            
            RMap["Fields"] = Obj;
            AddSysLog("0", "Consumers", "ExportExcel");
            return Json(RMap);
        }
    }
}

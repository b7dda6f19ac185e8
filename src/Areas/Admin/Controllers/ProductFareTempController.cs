/*
 * Serves the admin pages and JSON endpoints for freight templates and the per-region fare rows
 * attached to them. List, export, delete, open, close and sort go through AdminContentOther on the
 * "ProductFareTemp" table. Add and Edit write the template through AdminContentOther, then read
 * the SeoDescription text as a JSON array of region fares. Those fares become ProductFareAreas
 * entities on the db context, and a single SaveChanges commits them. Batch actions take a
 * comma-separated id string, and each write action records an AddSysLog entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Library;
using LitJson;
using MySystem.Models; //导入数据库实体类
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// The route makes each action reachable as Admin/ProductFareTemp/{action}, for example
    /// Admin/ProductFareTemp/IndexData.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProductFareTempController: BaseController
    {
        public ProductFareTempController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Sets the current request's connection string each time this controller is
            // constructed; other requests are not affected.
            Library.OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        //信息列表
        public IActionResult Index(Models.ProductFareTemp data, string right,string MerchantId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId;
            //查询条件前端处理设置
            string cond = "";
            // Builds a JavaScript object-literal fragment for the list view's filter, escaping
            // each value so quotes in a name cannot break the literal; Name "a" with MeterMode 1
            // gives Name:"a",MeterMode:"1", and so on.
            cond += "Name:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.Name) + "\",";
            cond += "MeterMode:\"" + System.Web.HttpUtility.JavaScriptStringEncode(Convert.ToString(data.MeterMode)) + "\",";
            cond += "TransportMode:\"" + System.Web.HttpUtility.JavaScriptStringEncode(Convert.ToString(data.TransportMode)) + "\",";
            // cond always holds the three entries at this point, so the trailing comma is always
            // trimmed and the fragment wrapped, giving , where:
            // {Name:"...",MeterMode:"...",TransportMode:"..."}.
            if (!string.IsNullOrEmpty(cond))
            {
                cond = cond.TrimEnd(',');
                cond = ", where: {" + cond + "}";
            }
            ViewBag.Condition = cond;
            return View();
        }
        //获取信息的JSON
        public JsonResult IndexData(Models.ProductFareTemp data, int page = 1, int limit = 30)
        {
            // Maps each filterable column to a code string that AdminContentOther.IndexData
            // interprets; rows come back ordered by Id descending, one page of size limit.
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("MerchantId", "1");
            where.Add("Name", "2");
            where.Add("MeterMode", "1");
            where.Add("TransportMode", "1");
            Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductFareTemp", where, "Id desc", "False", page, limit);
            List<Dictionary<string, object>> d = (List<Dictionary<string, object>>)result["data"];
            // Replaces the stored IsFree value with display text in place: only the text "1"
            // becomes 是, and any other value, including "0", becomes 否.
            foreach (Dictionary<string, object> dic in d)
            {
                dic["IsFree"] = dic["IsFree"].ToString() == "1" ? "是" : "否";
            }
            return Json(result);
        }
        //添加新信息
        public IActionResult Add(string right,string MerchantId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId;
            return View();
        }
        [HttpPost]
        public string Add(Models.ProductFareTemp data)
        {
            // Unlike the Edit setting, this one includes MerchantId, which fixes the owning
            // merchant when the template is created.
            Dictionary<string, object> setting = new Dictionary<string, object>(){
                { "MerchantId",data.MerchantId},
                { "Name",data.Name},
                { "SendAreas",data.SendAreas },
                { "SendAddress",data.SendAddress},
                { "SendDate",data.SendDate},
                { "IsFree",data.IsFree },
                { "MeterMode", data.MeterMode},
                { "TransportMode", data.TransportMode},
                { "FirstAmount",data.FirstAmount},
                { "FirstFee",data.FirstFee},
                { "MoreAmount",data.MoreAmount},
                { "MoreFee",data.MoreFee},
                { "SeoDescription",data.SeoDescription },
            };
            // The id returned here links every region row created below to the new template.
            int tempId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProductFareTemp", setting, 0, true);
            // SeoDescription must be a JSON array of objects with area, firstAmount, firstFee,
            // moreAmount and moreFee; an empty array adds no region rows.
            JsonData json = JsonMapper.ToObject(data.SeoDescription);
            for (int i = 0; i < json.Count; i++)
            {
                string area = json[i]["area"].ToString();
                // Each numeric field goes through function.CheckNum before decimal.Parse, so the
                // parse only sees what CheckNum returns.
                decimal firstAmount = decimal.Parse(function.CheckNum(json[i]["firstAmount"].ToString()));
                decimal firstFee = decimal.Parse(function.CheckNum(json[i]["firstFee"].ToString()));
                decimal moreAmount = decimal.Parse(function.CheckNum(json[i]["moreAmount"].ToString()));
                decimal moreFee = decimal.Parse(function.CheckNum(json[i]["moreFee"].ToString()));
                db.ProductFareAreas.Add(new ProductFareAreas()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    MerchantId = data.MerchantId,
                    TemplateId = tempId,
                    Areas = area,
                    FirstAmount = firstAmount,
                    FirstFee = firstFee,
                    MoreAmount = moreAmount,
                    MoreFee = moreFee
                });
            }
            AddSysLog(data.Id.ToString(), "ProductFareTemp", "add");
            // The region rows are only queued until this call, so they are committed together
            // after the template call above has run.
            db.SaveChanges();
            return "success";
        }
        //编辑信息
        public IActionResult Edit(string right, string MerchantId, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId;
            // Falls back to an empty model when no template has the given Id, so the view always
            // receives a non-null data object.
            Models.ProductFareTemp data = db.ProductFareTemp.FirstOrDefault(m => m.Id == Id) ?? new Models.ProductFareTemp();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(Models.ProductFareTemp data)
        {
            // MerchantId is not in this setting, so an edit never moves a template to another
            // merchant; the posted MerchantId is only used to find region rows.
            Dictionary<string, object> setting = new Dictionary<string, object>(){
                { "Name",data.Name},
                { "SendAreas",data.SendAreas },
                { "SendAddress",data.SendAddress},
                { "SendDate",data.SendDate},
                { "IsFree",data.IsFree },
                { "MeterMode", data.MeterMode},
                { "TransportMode", data.TransportMode},
                { "FirstAmount",data.FirstAmount},
                { "FirstFee",data.FirstFee},
                { "MoreAmount",data.MoreAmount},
                { "MoreFee",data.MoreFee},
                { "SeoDescription",data.SeoDescription},
            };
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductFareTemp", setting, data.Id);
            JsonData json = JsonMapper.ToObject(data.SeoDescription);
            // Collects every posted area text so that the removal after the loop can keep exactly
            // these regions.
            List<string> postedAreas = new List<string>();
            for (int i = 0; i < json.Count; i++)
            {
                string area = json[i]["area"].ToString();
                postedAreas.Add(area);
                decimal firstAmount = decimal.Parse(function.CheckNum(json[i]["firstAmount"].ToString()));
                decimal firstFee = decimal.Parse(function.CheckNum(json[i]["firstFee"].ToString()));
                decimal moreAmount = decimal.Parse(function.CheckNum(json[i]["moreAmount"].ToString()));
                decimal moreFee = decimal.Parse(function.CheckNum(json[i]["moreFee"].ToString()));
                // A region row is matched on merchant, template and the exact area text; if the
                // area text changes, a new row is added, and rows for regions no longer posted are
                // removed after the loop.
                ProductFareAreas fareAreas = db.ProductFareAreas.FirstOrDefault(m => m.MerchantId == data.MerchantId &&m.TemplateId==data.Id && m.Areas == area);
                // The lookup queries the database and does not see entries queued earlier in this
                // loop, so an area text that appears twice in the posted array is added twice.
                if (fareAreas == null)
                {
                    db.ProductFareAreas.Add(new ProductFareAreas()
                    {
                        CreateDate = DateTime.Now,
                        UpdateDate = DateTime.Now,
                        MerchantId = data.MerchantId,
                        TemplateId = data.Id,
                        Areas = area,
                        FirstAmount = firstAmount,
                        FirstFee = firstFee,
                        MoreAmount = moreAmount,
                        MoreFee = moreFee
                    });
                }
                else
                {
                    fareAreas.UpdateDate = DateTime.Now;
                    fareAreas.Areas = area;
                    fareAreas.FirstAmount = firstAmount;
                    fareAreas.FirstFee = firstFee;
                    fareAreas.MoreAmount = moreAmount;
                    fareAreas.MoreFee = moreFee;
                }
            }
            // Deletes the stored rows for this merchant and template whose area is not in the
            // posted list; existing areas A and B with posted A and C update A, add C and remove
            // B.
            db.ProductFareAreas.RemoveRange(db.ProductFareAreas.Where(m => m.MerchantId == data.MerchantId && m.TemplateId == data.Id && !postedAreas.Contains(m.Areas)).ToList());

            AddSysLog(data.Id.ToString(), "ProductFareTemp", "update");
            db.SaveChanges();
            return "success";
        }
        //删除信息
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,5", giving two deletions; an empty or
            // non-numeric piece makes int.Parse throw after the log entry is written.
            string[] arr = Id.Split(',');
            // One log entry records the whole id string before any row is deleted.
            AddSysLog(Id, "ProductFareTemp", "del");
            foreach (string i in arr)
            {
                int tempId = int.Parse(i);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProductFareTemp", tempId);
            }
            db.SaveChanges();
            return "success";
        }
        //显示信息
        public string Open(string Id)
        {
            string[] arr = Id.Split(',');
            AddSysLog(Id, "ProductFareTemp", "open");
            foreach (string i in arr)
            {
                int tempId = int.Parse(i);
                // Status 1 marks a template as shown; Close writes 0 the same way, one Edit call
                // per id.
                Dictionary<string, object> setting = new Dictionary<string, object>(){
                    { "Status",1}
                };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductFareTemp", setting, tempId);
            }
            db.SaveChanges();
            return "success";
        }
        //隐藏信息
        public string Close(string Id)
        {
            string[] arr = Id.Split(',');
            AddSysLog(Id, "ProductFareTemp", "close");
            foreach (string i in arr)
            {
                int tempId = int.Parse(i);
                Dictionary<string, object> setting = new Dictionary<string, object>(){
                    { "Status",0}
                };
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductFareTemp", setting, tempId);
            }
            db.SaveChanges();
            return "success";
        }
        //排序信息
        public string Sort(int Id, int Sort)
        {
            // The new sort value is passed before the id, matching AdminContentOther.Sort's
            // parameter order; no SaveChanges runs here.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProductFareTemp",Sort, Id);
            AddSysLog(Id.ToString(), "ProductFareTemp", "sort");
            return "success";
        }
        //excel导入
        public string Import(string ExcelData)
        {
            // The posted text arrives URL-encoded and is decoded before being parsed as a JSON
            // array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData json = JsonMapper.ToObject(ExcelData);
            // Starting at index 1 skips the first array element, so an array of 4 elements yields
            // 3 inserts, each saved separately.
            for (int i = 1; i < json.Count; i++)
            {
                JsonData onedata = json[i];
                db.ProductFareTemp.Add(new Models.ProductFareTemp()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "ProductFareTemp", "Import");
            return "success";
        }
        //excel导出
        public JsonResult ExportExcel(Models.ProductFareTemp data)
        {
            // Like IndexData, the export filter includes a MerchantId entry.
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("MerchantId", "1");
            where.Add("Name", "2");
            where.Add("MeterMode", "1");
            where.Add("TransportMode", "1");
            // The export reuses the list filter but asks for page 1 with a limit of 20000, so only
            // the first 20000 matching rows are included.
            Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductFareTemp", where, "Id desc", "False", 1, 20000, "", "", false);
            //默认显示的列
            List<Dictionary<string, object>> d = (List<Dictionary<string, object>>)result["data"];
            // Status, Info (a file name with a timestamp), Obj (the rows) and Fields (an empty
            // column map) are the keys the response carries.
            Dictionary<string, object> rs = new Dictionary<string, object>();
            rs.Add("Status", "1");
            rs.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            rs.Add("Obj", d);
            Dictionary<string, object> dicFields = new Dictionary<string, object>();
            rs.Add("Fields", dicFields);
            AddSysLog("0", "ProductFareTemp", "ExportExcel");
            return Json(rs);
        }

        /// <summary>
        /// 获取运费模板
        /// </summary>
        /// <param name="MerchantId"></param>
        /// <returns></returns>
        public JsonResult GetTemplate(int MerchantId)
        {
            // Returns all of one merchant's templates, highest Sort first, and among equal Sort
            // values the newest Id first; a merchant with no templates gets an empty JSON array.
            var dic = db.ProductFareTemp.Where(m => m.MerchantId == MerchantId).OrderByDescending(m => m.Sort).ThenByDescending(m => m.Id).ToList();
            return Json(dic);
        }
    }
}

/*
 * Admin-area MVC controller that lists, creates, edits, changes the status of, sorts, imports and
 * exports SmallStoreHouse rows. Reads and writes go through AdminContentOther, which takes
 * column-to-value dictionaries and extra SQL condition strings, while the EF context db is used
 * for lookups and SaveChanges. Both listing actions exclude rows with Status -1 and swap each
 * row's FromStoreId for the StoreNo and StoreName of the linked StoreHouse. Most write actions
 * record an AddSysLog entry before returning the plain string "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MySystem;
using MySystem.Models;
using Library;
using LitJson;

namespace MySystem.Areas.Admin.Controllers
{
    [Microsoft.AspNetCore.Mvc.Area("Admin")]
    [Microsoft.AspNetCore.Mvc.Route("Admin/[controller]/[action]")]
    public class SmallStoreHouseController : BaseController
    {
        public SmallStoreHouseController(IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
        
            // Sets the connection string on every controller construction; only this request's
            // OtherMySqlConn calls use this value.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        
        /// <summary>
        /// Passes the base controller's RightInfo and the incoming right value to the view; the
        /// grid data itself is loaded separately through IndexData.
        /// </summary>
        public IActionResult Index(SmallStoreHouse data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right=right;
            return View();
        }
        
        public JsonResult IndexData(SmallStoreHouse data,string CreateDateData,int page = 1, int limit = 30)
        {
            // Field names mapped to mode codes that AdminContentOther.IndexData interprets when
            // building the filter.
            var where = new Dictionary<string, string>();
            // Delete sets Status to -1, so this condition hides deleted rows from the grid.
            string wheresql = " and Status>-1";
            
            
            where.Add("StoreNo","1");
            where.Add("StoreName","1");
            where.Add("Mobile","1");
            
            if(!string.IsNullOrEmpty(CreateDateData))
            {
            	// The range arrives as "begin - end" split on the " - " separator; a value without
            	// that separator yields one element, and the [1] access throws.
            	var CreateDateSplit = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
            	var CreateDateBegin = CreateDateSplit[0];
            	var CreateDateEnd = CreateDateSplit[1];
            	// If either side fails to parse, no date condition is added and the full list is
            	// returned.
            	if(DateTime.TryParse(CreateDateBegin, out DateTime CreateDateBeginValue) && DateTime.TryParse(CreateDateEnd, out DateTime CreateDateEndValue))
            	{
            		// Both ends are widened to whole days, from 00:00:00 on the first date to
            		// 23:59:59 on the last, so a range with equal begin and end still matches that
            		// day.
            		wheresql += " and CreateDate>='"+CreateDateBeginValue.ToString("yyyy-MM-dd")+" 00:00:00' and CreateDate<='"+CreateDateEndValue.ToString("yyyy-MM-dd")+" 23:59:59'";
            	}
			}
        
            // Sorted newest Id first, paged by page and limit, with every column selected.
            var result = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("SmallStoreHouse",where, "Id desc", "0", page, limit, wheresql, "*", true);
        
            var ListObj =  result["data"] as List<Dictionary<string, object>>;
            
            foreach (var obj in ListObj)
            {
            
            	// CheckInt normalises the raw value before int.Parse; each row costs one extra
            	// StoreHouse query.
            	var FromStoreId = int.Parse(function.CheckInt(obj["FromStoreId"].ToString()));
				// A missing or zero FromStoreId falls back to an empty StoreHouse, so the two
				// added fields get default values instead of throwing.
				var FromStoreIdDb = db.StoreHouse.FirstOrDefault(m => m.Id ==FromStoreId ) ?? new StoreHouse();
				obj["FromStoreIdStoreNo"] = FromStoreIdDb.StoreNo;
				obj["FromStoreIdStoreName"] = FromStoreIdDb.StoreName;
			
				// The raw id is dropped so the client only receives the source store's number and
				// name.
				obj.Remove("FromStoreId");
            }
        
        
            return Json(result);
        }
        
        
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right=right;
            return View();
        }
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public string Add(SmallStoreHouse data)
        {
            // Dictionary keys are column names; only these twelve columns are written, so other
            // columns keep whatever defaults the insert applies.
            var dic = new Dictionary<string, object>();
			dic.Add("StoreNo",data.StoreNo);
			dic.Add("StoreName",data.StoreName);
			dic.Add("UserId",data.UserId);
			dic.Add("BrandId",data.BrandId);
			dic.Add("TotalNum",data.TotalNum);
			dic.Add("LaveNum",data.LaveNum);
			dic.Add("Remark",data.Remark);
			dic.Add("Mobile",data.Mobile);
			dic.Add("FromStoreId",data.FromStoreId);
			dic.Add("SeoTitle",data.SeoTitle);
			dic.Add("SeoKeyword",data.SeoKeyword);
			dic.Add("SeoDescription",data.SeoDescription);
            // The returned new row Id is used only for the log entry.
            int Id = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Add("SmallStoreHouse", dic, 0, true);
            AddSysLog(Id.ToString(), "SmallStoreHouse", "add");
            // Commits the EF context's pending changes after the insert done through
            // AdminContentOther.
            db.SaveChanges();
            return "success";
        }
        
        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right=right;
            
            // An unknown Id gives an empty entity, so the form renders blank rather than failing.
            var data = db.SmallStoreHouse.FirstOrDefault(m => m.Id == Id) ?? new SmallStoreHouse();
            ViewBag.data = data;

            return View();
        }
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public string Edit(SmallStoreHouse data)
        {
            var dic = new Dictionary<string, object>();
			dic.Add("StoreNo",data.StoreNo);
			dic.Add("StoreName",data.StoreName);
			dic.Add("UserId",data.UserId);
			dic.Add("BrandId",data.BrandId);
			dic.Add("TotalNum",data.TotalNum);
			dic.Add("LaveNum",data.LaveNum);
			dic.Add("Remark",data.Remark);
			dic.Add("Mobile",data.Mobile);
			dic.Add("FromStoreId",data.FromStoreId);
			dic.Add("SeoTitle",data.SeoTitle);
			dic.Add("SeoKeyword",data.SeoKeyword);
			dic.Add("SeoDescription",data.SeoDescription);
            // Updates the row with data.Id, writing the same twelve columns that Add inserts.
            new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("SmallStoreHouse", dic, data.Id);
            AddSysLog(data.Id.ToString(), "SmallStoreHouse", "update");
            db.SaveChanges();
            return "success";
        }
        
        /// <summary>
        /// Id is a comma-separated list such as "3,7,12"; the whole list is logged once before any
        /// row changes.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Idarr = Id.Split(',');
            AddSysLog(Id, "SmallStoreHouse", "del");
            foreach (string Ids in Idarr)
            {
                // A non-numeric entry throws here, after the earlier ids in the list have already
                // been updated.
                int _Id = int.Parse(Ids);
                var dic = new Dictionary<string, object>();
                // Soft delete: the row stays in the table with Status -1.
                dic.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("SmallStoreHouse", dic, _Id);
            }
            db.SaveChanges();
            return "success";
        }
        
        /// <summary>
        /// Same batch pattern as Delete, setting Status to 1.
        /// </summary>
        public string Open(string Id)
        {
            string[] Idarr = Id.Split(',');
            AddSysLog(Id, "SmallStoreHouse", "open");
            foreach (string Ids in Idarr)
            {
                int _Id = int.Parse(Ids);
                var dic = new Dictionary<string, object>();
                dic.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("SmallStoreHouse", dic, _Id);
            }
            db.SaveChanges();
            return "success";
        }
        
        /// <summary>
        /// Same batch pattern as Delete, setting Status to 0, which IndexData still shows because
        /// only -1 is filtered out.
        /// </summary>
        public string Close(string Id)
        {
            string[] Idarr = Id.Split(',');
            AddSysLog(Id, "SmallStoreHouse", "close");
            foreach (string Ids in Idarr)
            {
                int _Id = int.Parse(Ids);
                var dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("SmallStoreHouse", dic, _Id);
            }
            db.SaveChanges();
            return "success";
        }
        
        public string Sort(int Id, int Sort)
        {
            // Hands the new Sort value and row Id to AdminContentOther.Sort; no SaveChanges
            // follows.
            new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Sort("SmallStoreHouse", Sort, Id);
            AddSysLog(Id.ToString(), "SmallStoreHouse", "sort");
            return "success";
        }
        
        public string Import(string ExcelData)
        {
           // ExcelData is URL-encoded JSON text that LitJson parses into an indexable array.
           ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
           JsonData jd = JsonMapper.ToObject(ExcelData);

            // Starts at index 1, so element 0 is skipped; each iteration saves on its own, one
            // SaveChanges per row.
            for (int i = 1; i < jd.Count; i++)
            {
                JsonData item = jd[i];
            
                db.SmallStoreHouse.Add(new SmallStoreHouse()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges(); 
            }

            AddSysLog("0", "SmallStoreHouse", "Import");
            return "success";
        }
        
        public JsonResult ExportExcel(SmallStoreHouse data,string UserIdSelect,string FromStoreIdStoreNo,string FromStoreIdStoreName)
        {
            var where = new Dictionary<string, string>();
            string wheresql = " and Status>-1";
            
            where.Add("StoreNo","1");
            where.Add("CreateDate","3");
            where.Add("StoreName","1");
            where.Add("BrandId","2");
            where.Add("Mobile","1");
            
            // The user filter is added only when UserIdSelect parses as an int, so the
            // concatenated value is always numeric.
            if(!string.IsNullOrEmpty(UserIdSelect) && int.TryParse(UserIdSelect, out int UserIdValue))
	        {
	        	wheresql += " and UserId="+UserIdValue;
        	}
			if(!string.IsNullOrEmpty(FromStoreIdStoreNo))
	        {
	        	// Backslashes are doubled and single quotes doubled so the value stays inside the
	        	// quoted SQL string.
	        	wheresql += " and FromStoreId in (select FromStoreId from StoreHouseForStoreNo where StoreNo='"+FromStoreIdStoreNo.Replace("\\", "\\\\").Replace("'", "''")+"')";
        	}
			if(!string.IsNullOrEmpty(FromStoreIdStoreName))
	        {
	        	wheresql += " and FromStoreId in (select FromStoreId from StoreHouseForStoreName where StoreName='"+FromStoreIdStoreName.Replace("\\", "\\\\").Replace("'", "''")+"')";
        	}
        
            // Exports at most 20000 rows from page 1, selecting only the listed columns, with the
            // same Status and Id ordering as the grid.
            var result = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("SmallStoreHouse",where, "Id desc", "0", 1, 20000, wheresql, "StoreNo,StoreName,UserId,BrandId,TotalNum,LaveNum,Mobile,FromStoreId", false);
			var ListObj =  result["data"] as List<Dictionary<string, object>>;
	            
            foreach (var obj in ListObj)
            {
            	// Same per-row store lookup as IndexData, so exported rows carry the store number
            	// and name instead of FromStoreId.
            	var FromStoreId = int.Parse(function.CheckInt(obj["FromStoreId"].ToString()));
				var FromStoreIdDb = db.StoreHouse.FirstOrDefault(m => m.Id ==FromStoreId ) ?? new StoreHouse();
				obj["FromStoreIdStoreNo"] = FromStoreIdDb.StoreNo;
				obj["FromStoreIdStoreName"] = FromStoreIdDb.StoreName;
			
				obj.Remove("FromStoreId");
            }

			var dataObj = new Dictionary<string, object>();
            dataObj.Add("Status", "1");
            // The file name includes a timestamp formatted with a T between date and time.
            dataObj.Add("Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dataObj.Add("Obj",ListObj);
            // Maps each exported row key to its header label; the two FromStoreId-derived keys
            // appear here because the raw FromStoreId was removed from every row.
            var dicFields = new Dictionary<string, object>();
            dicFields.Add("StoreNo","仓库编号");
            dicFields.Add("StoreName","仓库名称");
            dicFields.Add("UserId","仓库归属人");
            dicFields.Add("BrandId","产品类型");
            dicFields.Add("TotalNum","总库存数");
            dicFields.Add("LaveNum","剩余库存数");
            dicFields.Add("Mobile","仓库归属人手机号");
            dicFields.Add("FromStoreIdStoreNo","出货仓库仓库编号");
            dicFields.Add("FromStoreIdStoreName","出货仓库仓库名称");
            dataObj.Add("Fields", dicFields);
            
            AddSysLog("0", "SmallStoreHouse", "ExportExcel");
            return Json(dataObj);
        }

    }
}

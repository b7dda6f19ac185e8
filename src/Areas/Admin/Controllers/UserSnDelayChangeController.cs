/*
 * Serves the admin list, form and JSON endpoints for the UserSnDelayChange table, reading and
 * writing rows through AdminContentOther. IndexData and ExportExcel fetch rows and then replace or
 * add columns with user, store, brand and activity lookups. Status works as a soft flag: Delete
 * sets -1, Close sets 0 and Open sets 1, and both reads filter on Status>-1, so deleted rows drop
 * out of every listing. The write actions log through AddSysLog and then call db.SaveChanges,
 * except Sort, which never calls SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Library;
using Microsoft.AspNetCore.Http;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserSnDelayChangeController : BaseController
    {
	    public UserSnDelayChangeController(IHttpContextAccessor accessor,ILogger<BaseController> logger,IOptions<Setting> setting):base(accessor,logger,setting)
        {

        	// OtherMySqlConn.connstr is static, so each controller instance overwrites one shared
        	// value on every request; a missing SqlConnStr setting makes ToString throw here,
        	// before any action runs.
        	OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        public IActionResult Index(Models.UserSnDelayChange data,string right)
        {
    		ViewBag.RightInfo = RightInfo;
    		ViewBag.right = right;
    		return View();
        }

        /// <summary>
        /// Builds extra SQL conditions from the optional filters and hands them to
        /// AdminContentOther.IndexData with page and limit, which default to 1 and 30.
        /// </summary>
        public JsonResult IndexData(Models.UserSnDelayChange data,string MakerCode,string RealName,string SnTypeSelect,string SourceSnTypeSelect,int page = 1,int limit = 30)
        {
        	var fieldSort =new Dictionary<string, string>();
        	fieldSort.Add("BrandId","1");
        	fieldSort.Add("SnNo","1");
        	fieldSort.Add("SourceSnNo","1");
        	fieldSort.Add("SourceSnShipDate","3");

	        // Every later condition is appended to this base, so rows that Delete marked with
	        // Status -1 never appear in the list.
	        var where = " and Status>-1";
        	// Matches users through a subquery on UserForMakerCode; single quotes are doubled, so
        	// O'Neil becomes 'O''Neil' inside the literal.
        	if(!string.IsNullOrEmpty(MakerCode))
        	{
        		where += " and UserId in (select UserId from UserForMakerCode where MakerCode='"+MakerCode.Replace("\\","\\\\").Replace("'","''")+"')";

        	}

        	if(!string.IsNullOrEmpty(RealName))
        	{
        		where += " and UserId in (select UserId from UserForRealName where RealName='"+RealName.Replace("\\","\\\\").Replace("'","''")+"')";

			}

        	// TryParse silently drops non-numeric input: "1" appends " and SnType=1", while "abc"
        	// adds no condition at all.
        	if(!string.IsNullOrEmpty(SnTypeSelect) && int.TryParse(SnTypeSelect, out int snTypeValue))
	        {
		        where += " and SnType=" + snTypeValue;

	        }

        	if(!string.IsNullOrEmpty(SourceSnTypeSelect) && int.TryParse(SourceSnTypeSelect, out int sourceSnTypeValue))
	        {
		        where += " and SourceSnType=" + sourceSnTypeValue;

	        }
        	
		    var opt = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);

		    // Results are ordered by Id descending; the returned dictionary carries the page's
		    // rows under the "data" key.
		    var jsonData = opt.IndexData("UserSnDelayChange",fieldSort,"Id desc","0",page,limit,where,"*",true);
            var jsonDt = jsonData["data"] as List<Dictionary<string,object>>;
            // Each row is rewritten in place, so the JSON sent back holds display values rather
            // than the raw ids for BrandId, ActivityRuleId, SnType and SourceSnType.
            foreach(Dictionary<string,object> a in jsonDt){
            	//后面添加的，用于显示重定义的选项内容
            	
            	a["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(a["BrandId"].ToString()));
            	a["ActivityRuleId"] = RelationClass.GetProfitObjectsActivesInfo(int.Parse(a["ActivityRuleId"].ToString()));
            	
	            int UserId = int.Parse(a["UserId"].ToString());
	            // The ?? fallback turns an unknown UserId into an empty Users object, so MakerCode
	            // and RealName come back null instead of throwing.
	            var uObj = db.Users.FirstOrDefault(m=>m.Id == UserId) ?? new Models.Users();
	            a["MakerCode"] = uObj.MakerCode;
	            a["RealName"] = uObj.RealName;


	            // int.Parse(a[...].ToString()) throws if the column holds null or a non-integer
	            // value, which fails the whole request rather than only that row.
	            int RecUserId = int.Parse(a["RecUserId"].ToString());
	            var reUobj = db.Users.FirstOrDefault(m=>m.Id == RecUserId) ?? new Models.Users();
	            a["RecMakerCode"] = reUobj.MakerCode;
	            a["RecRealName"] = reUobj.RealName;

	            int SnStoreId = int.Parse(a["SnStoreId"].ToString());
	            var StoreObj = db.StoreHouse.FirstOrDefault(m=>m.Id == SnStoreId) ?? new Models.StoreHouse();
	            a["StoreNo"] = StoreObj.StoreNo;
	            a["StoreName"] = StoreObj.StoreName;

	            int SourceStoreId = int.Parse(a["SourceStoreId"].ToString());
	            var SourceObj = db.StoreHouse.FirstOrDefault(m=>m.Id == SourceStoreId) ?? new Models.StoreHouse();
	            a["SourceStoreNo"] = SourceObj.StoreNo;
	            a["SourceStoreName"] = SourceObj.StoreName;

	            // Only the values 0 and 1 are swapped for text labels; any other SnType value
	            // stays as its number.
	            int SnType = int.Parse(a["SnType"].ToString());
	            if(SnType == 0) a["SnType"] = "购买机具";
	            if(SnType == 1) a["SnType"] = "赠送机具";

	            int SourceSnType = int.Parse(a["SourceSnType"].ToString());
	            if(SourceSnType == 0) a["SourceSnType"] = "购买机具";
	            if(SourceSnType == 1) a["SourceSnType"] = "赠送机具";
		    }
            
            var ret = Json(jsonData);
            return ret;
        }

        public IActionResult Add(string right)
        {
    		ViewBag.RightInfo = RightInfo;
    		ViewBag.right = right;

        	return View();

        }

        /// <summary>
        /// Copies only SeoTitle, SeoKeyword and SeoDescription into the insert; the other posted
        /// fields of data are not written.
        /// </summary>
        [HttpPost]
        public string Add(Models.UserSnDelayChange data)
        {
	        var opt = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);

	        var fieldValue =new Dictionary<string, object>();

		    fieldValue.Add("SeoTitle",data.SeoTitle);
		    fieldValue.Add("SeoKeyword",data.SeoKeyword);
		    fieldValue.Add("SeoDescription",data.SeoDescription);
		    var addResult = opt.Add("UserSnDelayChange",fieldValue,0, true);
            AddSysLog(data.Id.ToString(),"UserSnDelayChange","add");

            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
    		ViewBag.RightInfo = RightInfo;
    		ViewBag.right = right;
        	// A missing or unknown Id yields a new empty model, so the view renders blank fields
        	// instead of failing.
        	var obj = db.UserSnDelayChange.FirstOrDefault(m=>m.Id == Id) ?? new Models.UserSnDelayChange();
        	ViewBag.data = obj;

        	return View();
        }

        [HttpPost]
        public string Edit(Models.UserSnDelayChange data)
        {
	        var opt = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);

	        var fieldValue =new Dictionary<string, object>();

		    fieldValue.Add("SeoTitle",data.SeoTitle);
		    fieldValue.Add("SeoKeyword",data.SeoKeyword);
		    fieldValue.Add("SeoDescription",data.SeoDescription);
		        	// Updates only the three Seo fields of the row whose Id was posted.
		        	opt.Edit("UserSnDelayChange",fieldValue, data.Id);

            AddSysLog(data.Id.ToString(),"UserSnDelayChange","update");

            db.SaveChanges();
        	return "success";
        }

        /// <summary>
        /// Id is a comma-separated list, such as "3,7", which soft-deletes rows 3 and 7 one at a
        /// time. The whole string is logged once, before the loop starts.
        /// </summary>
        public string Delete(string Id)
        {
        	string[] Ids = Id.Split(',');
            AddSysLog(Id,"UserSnDelayChange","del");
            foreach(var i in Ids)
            {
        		// An empty or non-numeric piece, such as the middle of "3,,7", throws here after
        		// the earlier ids have already been edited.
        		int EditId = int.Parse(i);
	            var fieldValue =new Dictionary<string, object>();
	            fieldValue.Add("Status",-1);
	            var opt = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);

	            opt.Edit("UserSnDelayChange",fieldValue,EditId);

            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same loop as Delete, but it sets Status to 1, which makes the rows visible again.
        /// </summary>
        public string Open(string Id)
        {
        	string[] Ids = Id.Split(',');
            AddSysLog(Id,"UserSnDelayChange","open");
            foreach(var i in Ids)
            {
        		int EditId = int.Parse(i);
	            var fieldValue =new Dictionary<string, object>();
	            fieldValue.Add("Status",1);
	            var opt = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);

	            opt.Edit("UserSnDelayChange",fieldValue,EditId);

            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same loop as Delete, but it sets Status to 0, which keeps the rows in listings because
        /// they still pass Status&gt;-1.
        /// </summary>
        public string Close(string Id)
        {
        	string[] Ids = Id.Split(',');
            AddSysLog(Id,"UserSnDelayChange","close");
            foreach(var i in Ids)
            {
        		int EditId = int.Parse(i);
	            var fieldValue =new Dictionary<string, object>();
	            fieldValue.Add("Status",0);
	            var opt = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);

	            opt.Edit("UserSnDelayChange",fieldValue,EditId);

            }

            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id,int Sort)
        {
		    var opt = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);

		    // Note the argument order: the new sort value comes first and the row Id second.
		    opt.Sort("UserSnDelayChange",Sort,Id);
            AddSysLog(Id.ToString(),"UserSnDelayChange","sort");
        	return "success";
        }

        /// <summary>
        /// The payload arrives URL-encoded, so it is decoded before LitJson parses it into an
        /// indexable array.
        /// </summary>
        public string Import(string ExcelData)
        {
        	ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
        	var templateJD = LitJson.JsonMapper.ToObject(ExcelData);
        	// Starting at 1 skips element 0. Each element adds a row stamped only with the current
        	// time and saves it on its own, so a failure part way leaves the earlier rows saved.
        	for (int i=1; i<templateJD.Count; i++)
        	{
        		var nObj = templateJD[i];
        		//数据库的操作代码
            	db.UserSnDelayChange.Add(new Models.UserSnDelayChange() 
            		{
            			        CreateDate = DateTime.Now,
		        UpdateDate = DateTime.Now,
            		});         

            	db.SaveChanges();        		

        	}

            AddSysLog("0","UserSnDelayChange","Import");
		    return "success";
        }

        /// <summary>
        /// Exports up to 20000 rows from the first page, filtered only by Status&gt;-1; the filter
        /// arguments of the list page are not applied.
        /// </summary>
        public JsonResult ExportExcel(Models.UserSnDelayChange data)
        {
        	var dataList = new Dictionary<string, string>();
	        dataList.Add("CreateDate","3");
	        dataList.Add("BrandId","1");
	        dataList.Add("SnNo","2");
	        dataList.Add("SnType","1");
	        dataList.Add("SourceSnNo","2");
	        dataList.Add("SourceSnType","1");
	        dataList.Add("SourceSnShipDate","3");
        	
		    var opt = new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables);

		    var data2 = opt.IndexData("UserSnDelayChange",dataList,"Id desc","0",1,20000," and Status>-1","",false);
            var jsonDt = data2["data"] as List<Dictionary<string,object>>;
            //重新组织参数
            foreach(var a in jsonDt)
            {
            	// The id columns are replaced in place with the results of the RelationClass
            	// lookups, so the exported rows hold those values rather than raw ids.
            	a["UserId"] = RelationClass.GetUsersInfo(int.Parse(a["UserId"].ToString()));
            	a["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(a["BrandId"].ToString()));
            	a["SnStoreId"] = RelationClass.GetStoreHouseInfo(int.Parse(a["SnStoreId"].ToString()));
            	a["RecUserId"] = RelationClass.GetUsersInfo(int.Parse(a["RecUserId"].ToString()));
            	a["ActivityRuleId"] = RelationClass.GetProfitObjectsActivesInfo(int.Parse(a["ActivityRuleId"].ToString()));
            	a["SourceStoreId"] = RelationClass.GetStoreHouseInfo(int.Parse(a["SourceStoreId"].ToString()));
		    }
            var jsonData = new Dictionary<string,object>();
            jsonData.Add("Status","1");
            // The file name carries a timestamp in yyyy-MM-ddTHH:mm:ss form.
            jsonData.Add("Info","Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            jsonData.Add("Obj",jsonDt);

            // Fields is always sent as an empty dictionary.
            var jsonDt2 = new Dictionary<string,object>();
            jsonData.Add("Fields",jsonDt2);
            AddSysLog("0","UserSnDelayChange","ExportExcel");
            return Json(jsonData);
        }

    }
}

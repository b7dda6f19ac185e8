/*
 * Serves the admin pages and JSON endpoints for POS merchant records: filtered, paged listing,
 * export, soft delete, lock and unlock, sorting, and queuing a per-merchant trade-amount recount.
 * Reads and writes go through AdminContentOther with a table name and a SQL condition string, and
 * the EF context db is used for per-row lookups and SaveChanges. Before any action runs, the
 * constructor copies the SqlConnStr setting into the static Library.OtherMySqlConn.connstr, so
 * that connection string is shared by everything that reads that field. IndexData, ListData and
 * ExportExcel build the same filter chain and apply the same row enrichment, so a change to one
 * usually has to be repeated in the other two. SycnTradeAmountDo does not compute anything itself;
 * it pushes a job onto a Redis list and sets a per-merchant Redis marker that blocks repeat
 * requests for up to an hour.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MySystem.Models;
using Pomelo.EntityFrameworkCore.MySql;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Options;
using CSRedis;
using System.Linq;
using System.Collections.Generic;
using LitJson;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Library;
using Microsoft.Extensions.Logging;
using System.Web;
using RabbitMQ.Client;
namespace MySystem.Areas.Admin.Controllers
{ 
	/// <summary>
	/// PosMerchantInfo管理控制器
	/// </summary>
	[Area("Admin")]
	[Route("Admin/[controller]/[action]")]
	
	public class PosMerchantInfoController : BaseController
	{
		/// <summary>
		/// 构造函数
		/// </summary>		
		public PosMerchantInfoController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
		{
			//数据库交易数据之前保存到另外的数据库,所以需要另外的数据库连接
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
			
		}
		
		/// <summary>
		/// Doubles each backslash and then puts a backslash before each single quote, so the value
		/// can sit inside a single-quoted MySQL literal. Backslashes must be handled first, or the
		/// backslash added before a quote would be doubled as well: O'Ne\x becomes O\'Ne\\x. The %
		/// and _ characters are left alone, so they still act as wildcards in the LIKE filters. A
		/// null value throws, which is why every caller checks IsNullOrEmpty first.
		/// </summary>
		private static string SqlEscape(string value)
		{
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}
				
		/// <summary>
		/// 默认页面
		/// </summary>	
        #region 默认页面
        public IActionResult Index(PosMerchantInfo data,string right,string BrandId)
		{
			//是否有权限访问本栏目
			ViewBag.RightInfo = RightInfo;
			
			//返回地址
			ViewBag.right = right;
			

			// The brand id is only handed to the view as received; the IndexData action below has
			// no BrandId parameter and adds no brand condition.
			ViewBag.BrandId=BrandId;
			
			return View();
		}
		
		/// <summary>
		/// 获取数据
		/// </summary>	
		public JsonResult IndexData(PosMerchantInfo data,string MerIdcardNo, string MerchantName,string MakerCode,string RealName,string MerMakerCode,string StoreNo,string StoreName,string MerStatusSelect, string ActiveStatusSelect, string ActTypeSelect, string MerUserTypeSelect, int page = 1, int limit = 30)
        {
	    	
            // Field names map to code strings that AdminContentOther.IndexData interprets. The
            // rows it returns also carry fields not listed here, such as UserId, SnType and
            // MerStatus, because the loop below reads them.
            Dictionary<string, string> Columns = new Dictionary<string, string>();
			Columns.Add("BrandId","1");
			Columns.Add("MerchantNo","1");
			Columns.Add("MerchantName","1");
			Columns.Add("MerchantMobile","1");
			Columns.Add("KqMerNo","1");
			Columns.Add("KqSnNo","1");
			Columns.Add("KqRegTime","3");
   			Columns.Add("TopUserId","0");  
			// The condition string always starts with Status>-1, so rows that Delete has set to -1
			// never show up. Each filter appends its own leading " and ". For example,
			// MerchantName "abc" with MerStatusSelect "1" gives " and Status>-1 and MerchantName
			// like '%abc%' and MerStatus=1".
			string sqlParam = " and Status>-1";

			if(!string.IsNullOrEmpty(MerIdcardNo))
			{
				// This is a substring match: any id card number that contains the typed text
				// matches.
				sqlParam += " and MerIdcardNo like '%"+SqlEscape(MerIdcardNo)+"%'";
			}
			if(!string.IsNullOrEmpty(MerchantName))
			{
				sqlParam += " and MerchantName like '%"+SqlEscape(MerchantName)+"%'";
			}
			if(!string.IsNullOrEmpty(MakerCode))
			{
				// The maker code is resolved to user ids through the UserForMakerCode table by
				// exact equality, not by LIKE, and is matched against the row's UserId.
				sqlParam += " and UserId in (select UserId from UserForMakerCode where MakerCode='"+SqlEscape(MakerCode)+"')";
			}
			if(!string.IsNullOrEmpty(RealName))
			{
				sqlParam += " and UserId in (select UserId from UserForRealName where RealName='"+SqlEscape(RealName)+"')";
			}
			if(!string.IsNullOrEmpty(MerMakerCode))
			{
				// The same lookup table is used here, but it is matched against MerUserId, the
				// merchant's own user, rather than UserId.
				sqlParam += " and MerUserId in (select UserId from UserForMakerCode where MakerCode='"+SqlEscape(MerMakerCode)+"')";
			}
			if(!string.IsNullOrEmpty(StoreNo))
			{
				// If StoreNo and StoreName are both given, both SnStoreId conditions are added, so
				// a row must satisfy both.
				sqlParam += " and SnStoreId in (select StoreId from StoreForCode where Code='"+SqlEscape(StoreNo)+"')";

			}
			if (!string.IsNullOrEmpty(StoreName))
			{
				sqlParam += " and SnStoreId in (select StoreId from StoreForName where Name='"+SqlEscape(StoreName)+"')";

			}
			// A select value is only used when it parses as an int. An empty or non-numeric value
			// such as "abc" adds no condition, and only the parsed number is written into the SQL.
			if(!string.IsNullOrEmpty(MerStatusSelect) && int.TryParse(MerStatusSelect, out int merStatusValue))
			{
				sqlParam += " and MerStatus="+merStatusValue; 
			}
			if(!string.IsNullOrEmpty(ActiveStatusSelect) && int.TryParse(ActiveStatusSelect, out int activeStatusValue))
			{
				sqlParam += " and ActiveStatus="+activeStatusValue; 
			}
			if(!string.IsNullOrEmpty(ActTypeSelect) && int.TryParse(ActTypeSelect, out int actTypeValue))
			{
				sqlParam += " and ActType="+actTypeValue; 
			}
			if(!string.IsNullOrEmpty(MerUserTypeSelect) && int.TryParse(MerUserTypeSelect, out int merUserTypeValue))
			{
				sqlParam += " and MerUserType="+merUserTypeValue; 
			}
			// This asks for the PosMerchantInfo table ordered by Id descending, for the given page
			// and limit, with the accumulated condition string. The result's "data" entry holds
			// one dictionary per row.
			Dictionary<string, object> dicRes = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
                .IndexData("PosMerchantInfo", Columns, "Id desc", "0", page, limit, sqlParam);//options信息
			// The rows are edited in place. Because glist is the same list stored in dicRes, the
			// Json call at the end returns the enriched rows. If "data" were not this list type,
			// the as cast would yield null and the foreach would throw.
			List<Dictionary<string, object>> glist = dicRes["data"] as List<Dictionary<string, object>>;
			foreach (Dictionary<string, object> item in glist)
			{
				// Each row triggers five separate lookups: four Users queries and one StoreHouse
				// query. A 30-row page therefore costs 150 queries. If an id field's text is not
				// an integer, int.Parse throws and the whole request fails.
				int UserId = int.Parse(item["UserId"].ToString());
				// A missing user, for example id 0, falls back to an empty Users object, so
				// MakerCode and RealName come out empty instead of causing a null reference.
				Users us1 = db.Users.Where(m=>m.Id== UserId).FirstOrDefault() ?? new Users();//数据模型
				item["MakerCode"] = us1.MakerCode;
				item["RealName"] = us1.RealName;

				int TopUserId= int.Parse(item["TopUserId"].ToString());
				Users us2 = db.Users.Where(m=>m.Id== TopUserId).FirstOrDefault() ?? new Users();//数据模型
				item["TopMakerCode"] = us2.MakerCode;
				item["TopRealName"] = us2.RealName;

				int MerUserId = int.Parse(item["MerUserId"].ToString());
				Users us3 = db.Users.Where(m=>m.Id== MerUserId).FirstOrDefault() ?? new Users();//数据模型
				item["MerMakerCode"] = us3.MakerCode;
				item["MerRealName"] = us3.RealName;

				int SnApplyUserId = int.Parse(item["SnApplyUserId"].ToString());
				Users us4 = db.Users.Where(m=>m.Id== SnApplyUserId).FirstOrDefault() ?? new Users();//数据模型
				item["SnApplyMakerCode"] = us4.MakerCode;
				item["SnApplyRealName"] = us4.RealName;

				int SnStoreId = int.Parse(item["SnStoreId"].ToString());
				// The StoreHouse lookup follows the same pattern: an unknown store id leaves
				// StoreNo and StoreName empty.
				StoreHouse us5 = db.StoreHouse.Where(m=>m.Id== SnStoreId).FirstOrDefault() ?? new StoreHouse();//数据模型
				item["StoreNo"] = us5.StoreNo;
				item["StoreName"] = us5.StoreName;

				int SnType = int.Parse(item["SnType"].ToString());
				// Each status field is overwritten with its display label under the same key. A
				// code with no branch keeps its number; for example, SnType 2 stays 2.
				if (SnType==0) item["SnType"] = "购买机具";
				if (SnType == 1) item["SnType"] = "赠送机具";
				// Only the text "1" becomes 是. Every other value, including "0" or an empty
				// string, becomes 否.
				item["RebateQual"] = item["RebateQual"].ToString()=="1"? "是" : "否";
				int ActType = int.Parse(item["ActType"].ToString());
				// ActType codes 0 through 3 have labels; any other value is returned as the raw
				// number.
				if(ActType==0) item["ActType"]=  "正常激活";
				if(ActType==1) item["ActType"]=  "首次已激活MPOS";
				if(ActType==2) item["ActType"]=  "首次已激活KPOS";
				if (ActType == 3) item["ActType"] = "循环机划拨激活";
				int MerStatus = int.Parse(item["MerStatus"].ToString());
				// MerStatus covers codes 0 to 2 only.
				if(MerStatus==0) item["MerStatus"]=  "正常";
				if(MerStatus==1) item["MerStatus"]=  "冻结";
				if(MerStatus==2) item["MerStatus"]=  "关闭";

				int ActiveStatus = int.Parse(item["ActiveStatus"].ToString());
				if(ActiveStatus==0) item["ActiveStatus"]=  "未激活";
				if(ActiveStatus==1) item["ActiveStatus"]=  "已激活";
				if(ActiveStatus==2) item["ActiveStatus"]=  "SN已返现";
				// MerUserType is parsed as well, so a non-integer value throws here just like the
				// id fields.
				int MerUserType = int.Parse(item["MerUserType"].ToString());
				if(MerUserType==0) item["MerUserType"] = "非商户型创客";
				if(MerUserType==1) item["MerUserType"] = "商户型创客";

            }
			// Returns all of dicRes, with the rows already replaced by their labelled and enriched
			// versions.
			return Json(dicRes);
        }
		#endregion

        #region 默认页面
        /// <summary>
        /// Behaves like Index, except that no BrandId is passed to the view.
        /// </summary>
        public IActionResult List(PosMerchantInfo data, string right)
		{
			//是否有权限访问本栏目
			ViewBag.RightInfo = RightInfo;
			
			//返回地址
			ViewBag.right = right;
			
			
			return View();
		}
		
		/// <summary>
		/// 获取数据
		/// </summary>	
		public JsonResult ListData(PosMerchantInfo data,string MerIdcardNo, string MerchantName, string MakerCode, string RealName, string MerMakerCode, string StoreNo, string StoreName, string MerStatusSelect, string ActiveStatusSelect, string ActTypeSelect, string MerUserTypeSelect, int page = 1, int limit = 30)
		{
			
			// This filter set and the enrichment loop match IndexData; keep the two in step so
			// both grids filter and label rows the same way.
			Dictionary<string, string> Columns = new Dictionary<string, string>();
			Columns.Add("BrandId","1");
			Columns.Add("MerchantNo","1");
			Columns.Add("MerchantName","1");
			Columns.Add("MerchantMobile","1");
			Columns.Add("KqMerNo","1");
			Columns.Add("KqSnNo","1");
			Columns.Add("KqRegTime","3");
   			Columns.Add("TopUserId","0");  
			// Soft-deleted rows, with Status -1, are excluded here as well.
			string sqlParam = " and Status>-1";

			if (!string.IsNullOrEmpty(MerIdcardNo))
			{
				sqlParam += " and MerIdcardNo like '%" + SqlEscape(MerIdcardNo) + "%'";
			}
			if (!string.IsNullOrEmpty(MerchantName))
			{
				sqlParam += " and MerchantName like '%" + SqlEscape(MerchantName) + "%'";
			}
			if (!string.IsNullOrEmpty(MakerCode))
			{
				sqlParam += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
			}
			if (!string.IsNullOrEmpty(RealName))
			{
				sqlParam += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
			}
			if(!string.IsNullOrEmpty(MerMakerCode))
			{
				sqlParam += " and MerUserId in (select UserId from UserForMakerCode where MakerCode='"+SqlEscape(MerMakerCode)+"')";
			}
			if(!string.IsNullOrEmpty(StoreNo))
			{
				sqlParam += " and SnStoreId in (select StoreId from StoreForCode where Code='"+SqlEscape(StoreNo)+"')";

			}
			if (!string.IsNullOrEmpty(StoreName))
			{
				sqlParam += " and SnStoreId in (select StoreId from StoreForName where Name='"+SqlEscape(StoreName)+"')";

			}
			if(!string.IsNullOrEmpty(MerStatusSelect) && int.TryParse(MerStatusSelect, out int merStatusValue))
			{
				sqlParam += " and MerStatus="+merStatusValue; 
			}
			if(!string.IsNullOrEmpty(ActiveStatusSelect) && int.TryParse(ActiveStatusSelect, out int activeStatusValue))
			{
				sqlParam += " and ActiveStatus="+activeStatusValue; 
			}
			if(!string.IsNullOrEmpty(ActTypeSelect) && int.TryParse(ActTypeSelect, out int actTypeValue))
			{
				sqlParam += " and ActType="+actTypeValue; 
			}
			if(!string.IsNullOrEmpty(MerUserTypeSelect) && int.TryParse(MerUserTypeSelect, out int merUserTypeValue))
			{
				sqlParam += " and MerUserType="+merUserTypeValue; 
			}
			// Same table, ordering and paging as IndexData.
			Dictionary<string, object> dicRes = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
				.IndexData("PosMerchantInfo", Columns, "Id desc", "0", page, limit, sqlParam);//options信息
			List<Dictionary<string, object>> glist = dicRes["data"] as List<Dictionary<string, object>>;
			foreach (Dictionary<string, object> item in glist)
			{
				// Same five lookups per row as IndexData, with the same empty-object fallback when
				// an id has no match.
				int UserId = int.Parse(item["UserId"].ToString());
				Users us1 = db.Users.Where(m=>m.Id== UserId).FirstOrDefault() ?? new Users();//数据模型
				item["MakerCode"] = us1.MakerCode;
				item["RealName"] = us1.RealName;

				int TopUserId= int.Parse(item["TopUserId"].ToString());
				Users us2 = db.Users.Where(m=>m.Id== TopUserId).FirstOrDefault() ?? new Users();//数据模型
				item["TopMakerCode"] = us2.MakerCode;
				item["TopRealName"] = us2.RealName;

				int MerUserId = int.Parse(item["MerUserId"].ToString());
				Users us3 = db.Users.Where(m=>m.Id== MerUserId).FirstOrDefault() ?? new Users();//数据模型
				item["MerMakerCode"] = us3.MakerCode;
				item["MerRealName"] = us3.RealName;

				int SnApplyUserId = int.Parse(item["SnApplyUserId"].ToString());
				Users us4 = db.Users.Where(m=>m.Id== SnApplyUserId).FirstOrDefault() ?? new Users();//数据模型
				item["SnApplyMakerCode"] = us4.MakerCode;
				item["SnApplyRealName"] = us4.RealName;

				int SnStoreId = int.Parse(item["SnStoreId"].ToString());
				StoreHouse us5 = db.StoreHouse.Where(m=>m.Id== SnStoreId).FirstOrDefault() ?? new StoreHouse();//数据模型
				item["StoreNo"] = us5.StoreNo;
				item["StoreName"] = us5.StoreName;

				int SnType = int.Parse(item["SnType"].ToString());
				if (SnType==0) item["SnType"] = "购买机具";
				if (SnType == 1) item["SnType"] = "赠送机具";
				// Same rule as in IndexData: only "1" is shown as 是.
				item["RebateQual"] = item["RebateQual"].ToString()=="1"? "是" : "否";
				int ActType = int.Parse(item["ActType"].ToString());
				if(ActType==0) item["ActType"]=  "正常激活";
				if(ActType==1) item["ActType"]=  "首次已激活MPOS";
				if(ActType==2) item["ActType"]=  "首次已激活KPOS";
				if (ActType == 3) item["ActType"] = "循环机划拨激活";
				int MerStatus = int.Parse(item["MerStatus"].ToString());
				if(MerStatus==0) item["MerStatus"]=  "正常";
				if(MerStatus==1) item["MerStatus"]=  "冻结";
				if(MerStatus==2) item["MerStatus"]=  "关闭";

				int ActiveStatus = int.Parse(item["ActiveStatus"].ToString());
				if(ActiveStatus==0) item["ActiveStatus"]=  "未激活";
				if(ActiveStatus==1) item["ActiveStatus"]=  "已激活";
				if(ActiveStatus==2) item["ActiveStatus"]=  "SN已返现";
				int MerUserType = int.Parse(item["MerUserType"].ToString());
				if(MerUserType==0) item["MerUserType"] = "非商户型创客";
				if(MerUserType==1) item["MerUserType"] = "商户型创客";

			}
			// The rows in dicRes have been modified in place by the loop.
			return Json(dicRes);
		}
		#endregion
		

		

		
		#region 新增页面
		/// <summary>
		/// Renders the empty add form; only the access rights and the return address go to the
		/// view.
		/// </summary>
		public IActionResult Add(string right)
		{
			//是否有权限访问本栏目
			ViewBag.RightInfo = RightInfo;
			
			
			//返回地址
			ViewBag.right = right;
			

			return View();
		}
		
		/// <summary>
		/// 保存
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		[HttpPost]
		public string Add(PosMerchantInfo data)
		{
			// Only the three SEO fields are written. Any other posted PosMerchantInfo property is
			// ignored on insert.
			Dictionary<string, object> Columns = new Dictionary<string, object>();//需要操作的字段
						
			Columns.Add("SeoTitle", data.SeoTitle);
			Columns.Add("SeoKeyword", data.SeoKeyword);
			Columns.Add("SeoDescription", data.SeoDescription);

			
						
			// The row is inserted through AdminContentOther, not through the EF context.
			int dataId = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("PosMerchantInfo", Columns);
			AddSysLog(data.Id.ToString(), "PosMerchantInfo", "add");
			
			// Commits whatever the shared db context is tracking; the insert itself was already
			// handed to AdminContentOther.
			db.SaveChanges();
			return "success";
		}
		#endregion
		
		
		

		
		#region 编辑
		/// <summary>
		/// Loads the record for the edit form.
		/// </summary>
		public IActionResult Edit(string right, int Id=0)
		{
			//是否有权限访问本栏目
			ViewBag.RightInfo = RightInfo;
			
			//返回地址
			ViewBag.right = right;
			
			// An unknown or zero Id yields an empty model, so the view renders blank fields
			// instead of failing.
			PosMerchantInfo data = db.PosMerchantInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new PosMerchantInfo();//数据模型
			ViewBag.data = data;

            return View();
		}
		
		/// <summary>
		/// 保存
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		[HttpPost]
		public string Edit(PosMerchantInfo data)
		{
			Dictionary<string, object> Columns = new Dictionary<string, object>();//需要操作的字段
					
			// As in Add, only the three SEO fields are updated, on the row identified by data.Id.
			Columns.Add("SeoTitle", data.SeoTitle);
			Columns.Add("SeoKeyword", data.SeoKeyword);
			Columns.Add("SeoDescription", data.SeoDescription);

						
			new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosMerchantInfo", Columns, data.Id);

            AddSysLog(data.Id.ToString(), "PosMerchantInfo", "update");
			db.SaveChanges();
			return "success";
		}
		#endregion
		
		#region 批量删除
		/// <summary>
		/// Id is a comma-separated list; for example, "3,7,12" produces three edits, each setting
		/// Status to -1, which the Status&gt;-1 filter then hides. The log entry is written once,
		/// with the whole list, before the loop. An entry that is not an integer, such as the empty
		/// part left by a trailing comma in "3,7,", throws in the middle of the loop, after the
		/// earlier ids have already been passed to Edit.
		/// </summary>
		public string Delete(string Id)
		{
			string[] sIds = Id.Split(',');//文章ID数组
			AddSysLog(Id.ToString(), "PosMerchantInfo", "del");
			foreach (string _Id in sIds)
			{
				int iId = int.Parse(_Id);
				Dictionary<string, object> Columns = new Dictionary<string, object>();//需要操作的字段
				Columns.Add("Status", -1);
				new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosMerchantInfo", Columns, iId);
			}
			db.SaveChanges();
			return "success";
		}

		/// <summary>
		/// 批量解锁
		/// </summary>
		/// <param name="Id"></param>
		/// <returns></returns>
		public string Open(string Id)
		{
			string[] sIds = Id.Split(',');//文章ID数组
			AddSysLog(Id.ToString(), "PosMerchantInfo", "open");
			foreach (string _Id in sIds)
			{
				int iId = int.Parse(_Id);
				Dictionary<string, object> Columns = new Dictionary<string, object>();//需要操作的字段
				// Open sets Status to 1 and Close sets it to 0. Rows stay visible in both cases,
				// because both values pass the Status>-1 filter.
				Columns.Add("Status", 1);
				new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosMerchantInfo", Columns, iId);
			}
			db.SaveChanges();
			return "success";
		}

		/// <summary>
		/// 批量锁定
		/// </summary>
		/// <param name="Id"></param>
		/// <returns></returns>
		public string Close(string Id)
		{
			// Close parses and applies ids the same way as Delete and Open.
			string[] sIds = Id.Split(',');//文章ID数组
			AddSysLog(Id.ToString(), "PosMerchantInfo", "close");
			foreach (string _Id in sIds)
			{
				int iId = int.Parse(_Id);
				Dictionary<string, object> Columns = new Dictionary<string, object>();//需要操作的字段
				Columns.Add("Status", 0);
				new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("PosMerchantInfo", Columns, iId);
			}
			db.SaveChanges();
			return "success";
		}		
		#endregion

		#region 排序
		/// <summary>
		/// Passes the new sort value straight to AdminContentOther. Unlike the other write actions,
		/// it does not call db.SaveChanges.
		/// </summary>
		public string Sort(int Id, int Sort)
		{
			new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("PosMerchantInfo", Sort, Id);
			AddSysLog(Id.ToString(), "PosMerchantInfo", "sort");
			return "success";
		}
        #endregion
        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before LitJson parses it into a JSON
            // array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jarr =  LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 of the array is never read. SaveChanges
            // runs inside the loop, committing one row per iteration.
            for (int i=1;i< jarr.Count;i++)
            {
                JsonData item = jarr[i];
                PosMerchantInfo pos = new PosMerchantInfo();
                pos.CreateDate = DateTime.Now;
                pos.UpdateDate = DateTime.Now;

                db.PosMerchantInfo.Add(pos);
                db.SaveChanges();
            }

            
            //添加日志
            AddSysLog("0", "PosMerchantInfo", "Import");

            return "success";
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResult ExportExcel(PosMerchantInfo data,string MakerCode,string RealName, string MerMakerCode, string StoreNo, string StoreName, string MerStatusSelect, string ActiveStatusSelect, string ActTypeSelect, string MerUserTypeSelect)
		{
			// Uses the same filters as IndexData, except that there is no MerIdcardNo or
			// MerchantName filter.
			Dictionary<string, string> Columns = new Dictionary<string, string>();
			Columns.Add("BrandId","1");
			Columns.Add("MerchantNo","1");
			Columns.Add("MerchantName","1");
			Columns.Add("MerchantMobile","1");
			Columns.Add("KqMerNo","1");
			Columns.Add("KqSnNo","1");
			Columns.Add("KqRegTime","3");
   			Columns.Add("TopUserId","0");  
			string sqlParam = " and Status>-1";

			if(!string.IsNullOrEmpty(MakerCode))
			{
				sqlParam += " and UserId in (select UserId from UserForMakerCode where MakerCode='"+SqlEscape(MakerCode)+"')";
			}
			if(!string.IsNullOrEmpty(RealName))
			{
				sqlParam += " and UserId in (select UserId from UserForRealName where RealName='"+SqlEscape(RealName)+"')";
			}
			if(!string.IsNullOrEmpty(MerMakerCode))
			{
				sqlParam += " and MerUserId in (select UserId from UserForMakerCode where MakerCode='"+SqlEscape(MerMakerCode)+"')";
			}
			if(!string.IsNullOrEmpty(StoreNo))
			{
				sqlParam += " and SnStoreId in (select StoreId from StoreForCode where Code='"+SqlEscape(StoreNo)+"')";

			}
			if (!string.IsNullOrEmpty(StoreName))
			{
				sqlParam += " and SnStoreId in (select StoreId from StoreForName where Name='"+SqlEscape(StoreName)+"')";

			}
			if(!string.IsNullOrEmpty(MerStatusSelect) && int.TryParse(MerStatusSelect, out int merStatusValue))
			{
				sqlParam += " and MerStatus="+merStatusValue; 
			}
			if(!string.IsNullOrEmpty(ActiveStatusSelect) && int.TryParse(ActiveStatusSelect, out int activeStatusValue))
			{
				sqlParam += " and ActiveStatus="+activeStatusValue; 
			}
			if(!string.IsNullOrEmpty(ActTypeSelect) && int.TryParse(ActTypeSelect, out int actTypeValue))
			{
				sqlParam += " and ActType="+actTypeValue; 
			}
			if(!string.IsNullOrEmpty(MerUserTypeSelect) && int.TryParse(MerUserTypeSelect, out int merUserTypeValue))
			{
				sqlParam += " and MerUserType="+merUserTypeValue; 
			}
			// Requests page 1 with a limit of 20000, so an export holds at most 20000 rows. The
			// explicit field list and the false flag are passed to IndexData as given.
			Dictionary<string, object> dicRes = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)
				.IndexData("PosMerchantInfo", Columns, "Id desc", "0", 1, 20000, sqlParam, "MerchantNo,MerchantName,MerchantMobile,KqMerNo,KqSnNo,MerStatus,ActiveStatus,UserId,MerUserId,SnType,SnApplyUserId,KqRegTime,ActType,SnStoreId,TopUserId,MerUserType,RebateQual", false);//options信息
        	List<Dictionary<string, object>> glist = dicRes["data"] as List<Dictionary<string, object>>;
			foreach (Dictionary<string, object> item in glist)
			{
				int UserId = int.Parse(item["UserId"].ToString());
				Users us1 = db.Users.Where(m=>m.Id== UserId).FirstOrDefault() ?? new Users();//数据模型
				item["MakerCode"] = us1.MakerCode;
				item["RealName"] = us1.RealName;

				int TopUserId= int.Parse(item["TopUserId"].ToString());
				Users us2 = db.Users.Where(m=>m.Id== TopUserId).FirstOrDefault() ?? new Users();//数据模型
				item["TopMakerCode"] = us2.MakerCode;
				item["TopRealName"] = us2.RealName;

				int MerUserId = int.Parse(item["MerUserId"].ToString());
				Users us3 = db.Users.Where(m=>m.Id== MerUserId).FirstOrDefault() ?? new Users();//数据模型
				item["MerMakerCode"] = us3.MakerCode;
				item["MerRealName"] = us3.RealName;

				int SnApplyUserId = int.Parse(item["SnApplyUserId"].ToString());
				Users us4 = db.Users.Where(m=>m.Id== SnApplyUserId).FirstOrDefault() ?? new Users();//数据模型
				item["SnApplyMakerCode"] = us4.MakerCode;
				item["SnApplyRealName"] = us4.RealName;

				int SnStoreId = int.Parse(item["SnStoreId"].ToString());
				StoreHouse us5 = db.StoreHouse.Where(m=>m.Id== SnStoreId).FirstOrDefault() ?? new StoreHouse();//数据模型
				item["StoreNo"] = us5.StoreNo;
				item["StoreName"] = us5.StoreName;

				int SnType = int.Parse(item["SnType"].ToString());
				if (SnType==0) item["SnType"] = "购买机具";
				if (SnType == 1) item["SnType"] = "赠送机具";
				item["RebateQual"] = item["RebateQual"].ToString()=="1"? "是" : "否";
				int ActType = int.Parse(item["ActType"].ToString());
				if(ActType==0) item["ActType"]=  "正常激活";
				if(ActType==1) item["ActType"]=  "首次已激活MPOS";
				if(ActType==2) item["ActType"]=  "首次已激活KPOS";
				if (ActType == 3) item["ActType"] = "循环机划拨激活";
				int MerStatus = int.Parse(item["MerStatus"].ToString());
				if(MerStatus==0) item["MerStatus"]=  "正常";
				if(MerStatus==1) item["MerStatus"]=  "冻结";
				if(MerStatus==2) item["MerStatus"]=  "关闭";

				int ActiveStatus = int.Parse(item["ActiveStatus"].ToString());
				if(ActiveStatus==0) item["ActiveStatus"]=  "未激活";
				if(ActiveStatus==1) item["ActiveStatus"]=  "已激活";
				if(ActiveStatus==2) item["ActiveStatus"]=  "SN已返现";
				int MerUserType = int.Parse(item["MerUserType"].ToString());
				if(MerUserType==0) item["MerUserType"] = "非商户型创客";
				if(MerUserType==1) item["MerUserType"] = "商户型创客";
				

				// The raw id fields are removed only after their lookups, so that each exported
				// row keeps only display values. Removing them earlier would make the int.Parse
				// calls above throw.
				item.Remove("UserId");
				item.Remove("TopUserId");
				item.Remove("MerUserId");
				item.Remove("SnApplyUserId");
				item.Remove("SnStoreId");


            }

			// The response carries Status "1", a file name stamped with the current time, the rows
			// under Obj, and a Fields map from row key to column header.
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add("Status", "1");
			dic.Add("Info","Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
			dic.Add("Obj",glist);
			// Each key here must match a key filled in the loop above, or its column will have no
			// data. The Chinese strings are the header texts.
			Dictionary<string, object> fields = new Dictionary<string, object>();
			fields.Add("MerchantNo","商户编号");
			fields.Add("MerchantName","商户名称");
			fields.Add("MerchantMobile","商户手机号");
			fields.Add("KqMerNo","快钱商户编码");
			fields.Add("KqSnNo","快钱SN号");
			fields.Add("SnType","机具类型");
			fields.Add("RebateQual","返利资格");
			fields.Add("ActType","激活类型");
			fields.Add("MerStatus","商户状态");
			fields.Add("ActiveStatus","商户激活状态");
			fields.Add("MerMakerCode","商户创客编码");
			fields.Add("MerRealName","商户创客名称");
			fields.Add("MerUserType","商户创客类型");
			fields.Add("MakerCode","直属创客编号");
			fields.Add("RealName","直属创客姓名");
			fields.Add("TopMakerCode","顶级创客编码");
			fields.Add("TopRealName","顶级创客名称");
			fields.Add("StoreNo","SN仓库编号");
			fields.Add("StoreName","SN仓库名称");
			fields.Add("SnApplyMakerCode","申请创客编号");
			fields.Add("SnApplyRealName","申请创客姓名");
			fields.Add("KqRegTime","注册时间");
			dic.Add("Fields",fields);
			AddSysLog("0", "PosMerchantInfo", "ExportExcel");			
			return Json(dic);
		}
		
				/// <summary>
		/// 交易额统计
		/// </summary>
		public IActionResult SycnTradeAmount(string right,int Id=0)
		{
			//是否有权限访问本栏目
			ViewBag.RightInfo = RightInfo;
			
			//返回地址
			ViewBag.right = right;
			
			// Loads the merchant for the recount form; an unknown Id yields an empty model.
			PosMerchantInfo data = db.PosMerchantInfo.Where(m => m.Id == Id).FirstOrDefault() ?? new PosMerchantInfo();//数据模型
			ViewBag.data = data;

			return View();
		}
		
		/// <summary>
		/// Only queues the recount; the computation itself happens in whatever consumes the
		/// ResetMerchantTradeQueue list.
		/// </summary>
		[HttpPost]
		public string SycnTradeAmountDo(DateTime sdate, DateTime edate, int MerchantId)
		{
			// The range may span at most one calendar month. Day 10 of one month to day 10 of the
			// next passes, because the two are equal; day 11 is rejected. AddMonths clamps month
			// ends, so the 31st plus one month lands on the last day of a shorter month.
			if(sdate.AddMonths(1) < edate)
			{
				return "时间间隔不能超过1个月";
			}

			// Formatting now as a date and parsing it back gives midnight today. Any end time
			// today or later is therefore refused.
			if(edate >= DateTime.Parse( DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00") ) return "结束时间只能是今天之前";

			// The per-merchant key acts as a busy marker. While it exists, a job for this merchant
			// is already queued and the request is refused.
			string eMerchantId = RedisDbconn.Instance.Get<string>("ResetMerchantTradeQueue:" + MerchantId);
			if(!string.IsNullOrEmpty(eMerchantId))
			{
				return "请稍后再试";
			}
			try{	
				// Pushes "MerchantId#cut#start#cut#end" with both times formatted as yyyy-MM-dd
				// HH:mm:ss. For merchant 42 the value begins with "42#cut#". The marker is set
				// only after the push, with a 3600-second expiry, so repeat requests are blocked
				// for up to an hour unless the key is removed sooner.
				RedisDbconn.Instance.AddList("ResetMerchantTradeQueue", MerchantId+ "#cut#" +sdate.ToString("yyyy-MM-dd HH:mm:ss") + "#cut#" + edate.ToString("yyyy-MM-dd HH:mm:ss"));
				RedisDbconn.Instance.Set("ResetMerchantTradeQueue:" + MerchantId , "wait" );
				RedisDbconn.Instance.SetExpire("ResetMerchantTradeQueue:" + MerchantId, 3600);
			}
			catch(Exception ex)
			{
                // Writes the exception with a timestamp to the log and returns 同步异常 instead of
                // success.
                Library.function.WriteLog(DateTime.Now.ToString()+"\n" + ex.ToString(),"统计商户的交易额异常");
                return "同步异常";
			}
			return "success";
		}


	}
}

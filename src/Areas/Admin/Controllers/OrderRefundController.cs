/*
 * Admin pages and JSON endpoints for refund requests on orders: list, add, edit, delete, toggle
 * status, sort, import and export. Listing, adding, deleting, status toggling and sorting go
 * through AdminContentOther with the table name "OrderRefund". The edit view, approval and import
 * read and change entities through the db context. Approving a request on the edit POST calls the
 * Alipay or WeChat refund for the linked order, may give back the order's coupon, and marks the
 * request handled. Each write action logs through AddSysLog, and most end with db.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Pomelo.EntityFrameworkCore.MySql;

namespace MySystem.Areas.Admin.Controllers
{
	[Area("Admin")]
	[Route("Admin/[controller]/[action]")]
	public class OrderRefundController : BaseController
	{
		/// <summary>
		/// This request's MySQL connection string is taken from the SqlConnStr setting each time the
		/// controller is created; other requests are not affected.
		/// </summary>
		public OrderRefundController(IHttpContextAccessor accessor, Microsoft.Extensions.Logging.ILogger<BaseController> logger,IOptions<Setting> setting) : base(accessor, logger, setting)
		{
			OtherMySqlConn.connstr=ConfigurationManager.AppSettings["SqlConnStr"].ToString();
		}
		/// <summary>
		/// Builds a filter condition from the search fields for the view to embed in its script.
		/// With Reason 2, Mobile "138" and GoodStatus 1 the result is `, where:
		/// {Reason:"2",Mobile:"138",GoodStatus:"1"}`. Mobile is JavaScript-string encoded because
		/// it is free text placed inside a quoted literal.
		/// </summary>
		public IActionResult Index(OrderRefund data,string right)
		{
			ViewBag.RightInfo=RightInfo;
			ViewBag.right=right;
			string where="";
			where+="Reason:\""+data.Reason.ToString()+"\",";
			where+="Mobile:\""+System.Web.HttpUtility.JavaScriptStringEncode(data.Mobile)+"\",";
			where+="GoodStatus:\""+data.GoodStatus.ToString()+"\",";
			if(!string.IsNullOrEmpty(where)){
				where=where.TrimEnd(',');
				where=", where: {"+where+"}";
			}
			ViewBag.Condition=where;
			return View();
		}
		/// <summary> 
		/// 首页table显示数据
		/// </summary> 
		public JsonResult IndexData(OrderRefund data,int page=1,int limit=30)
		{
			// These two lookups turn the stored keys into display names for each row below.
			Dictionary<string,string> Reason=new OrderDictionary().getOrderRefundReasonDic();
			Dictionary<string,string> ErpCompany=new OrderDictionary().getErpCompanysDic();
			// Lists the columns IndexData filters on, each with a code that is passed through
			// unchanged.
			Dictionary<string,string> field=new Dictionary<string,string>();
			field.Add("Reason","1");
			field.Add("Mobile","2");
			field.Add("GoodStatus","1");
			Dictionary<string,object> result=new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("OrderRefund",field,"Id desc","False",page,limit);
			List<Dictionary<string,object>> rows = result["data"] as  List<Dictionary<string,object>>;
			// Replaces raw values in each returned row before serialising. Reason and ErpCompany
			// become names from the lookups. GoodStatus "1" reads as not yet received and any
			// other value as received. Status "1" reads as processed and any other value as
			// unprocessed.
			foreach(var row in rows){
				row["Reason"]=new DictionaryClass().getDictionaryNameByKey(Reason,row["Reason"].ToString());
				row["ErpCompany"]=new DictionaryClass().getDictionaryNameByKey(ErpCompany,row["ErpCompany"].ToString());
				row["GoodStatus"]=row["GoodStatus"].ToString()=="1"?"未收到货":"已收到货";
				row["Status"]=row["Status"].ToString()=="1"?"已处理":"未处理";
			}
			return Json(result);
		}

		/// <summary> 
		/// 添加
		/// </summary>
		public IActionResult Add(string right)
		{
			ViewBag.RightInfo=RightInfo;
			ViewBag.right=right;
			return View();
		}
		/// <summary> 
		/// 添加提交
		/// </summary>
		[HttpPost]
		public string Add(OrderRefund data)
		{
			// Copies the posted fields into a column-to-value map, which AdminContentOther.Add
			// inserts as a new OrderRefund row.
			Dictionary<string,object> field=new Dictionary<string,object>();
			field.Add("Reason",data.Reason);
			field.Add("Amount",data.Amount);
			field.Add("Contents",data.Contents);
			field.Add("Mobile",data.Mobile);
			field.Add("GoodStatus",data.GoodStatus);
			field.Add("Photos",data.Photos);
			field.Add("ErpCompany",data.ErpCompany);
			field.Add("ErpCode",data.ErpCode);
			field.Add("SeoTitle",data.SeoTitle);
			field.Add("SeoKeyword",data.SeoKeyword);
			field.Add("SeoDescription",data.SeoDescription);
			int newId=new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Add("OrderRefund",field,0,true);
			AddSysLog(data.Id.ToString(),"OrderRefund","add");
			db.SaveChanges();
			return "success";
		}

		/// <summary> 
		/// 修改
		/// </summary>
		public IActionResult Edit(string right,int Id=0)
		{
			ViewBag.RightInfo=RightInfo;
			ViewBag.right=right;
			// A missing Id yields an empty OrderRefund, so the view still gets a model.
			OrderRefund data=db.OrderRefund.Where(m=>m.Id==Id).FirstOrDefault()??new OrderRefund();
			ViewBag.data=data;
			// ProductId must be a comma list of numbers; for example, "3,7" gives ids 3 and 7.
			// int.Parse throws on an empty or non-numeric entry.
			var arr=data.ProductId.Split(',');
			var ids=new List<int>();
			foreach(var tmp in arr){
				ids.Add(int.Parse(tmp));
			}
			// Loads the order products named by those ids for display.
			var products=db.OrderProduct.Where(m=>ids.Contains(m.Id)).ToList();
			ViewBag.products=products;
			return View();
		} 
		
		/// <summary>
		/// 修改编辑提交
		/// </summary>
		[HttpPost]
		public string Edit(OrderRefund data)
		{
			Dictionary<string,object> field=new Dictionary<string,object>();
			// Approves a refund request. The tracked entity's Status set here and the Status 1
			// written through AdminContentOther below both mark it handled. The early return on
			// Status 1 stops a second refund of the same request.
			var refund=db.OrderRefund.Where(m=>m.Id==data.Id).FirstOrDefault();
			if(refund!=null){
				if(refund.Status==1) return "已经处理过了";
				refund.Status=1;
			}
			field.Add("Status",1);
			var order=db.Orders.Where(m=>m.Id==data.OrderId).FirstOrDefault();
			if(order != null){
				// Order status is set to 6 before the refund call and is saved only when the
				// refund reply is a success.
				order.Status=6;
				string status="";
				var config=db.PublicAccountSet.FirstOrDefault()??new PublicAccountSet();
				// PayMode 1 refunds through Alipay, and PayMode 2 refunds through WeChat Pay with
				// the merchant certificate file. Any other mode leaves status empty, so the check
				// below returns failure.
				if(order.PayMode==1){
					status=new Alipay.AlipayPublicClass(_accessor.HttpContext).Refund(config.AlipayAppId,config.AlipayPrivateKey,config.AlipayPublicKey,order.OrderNo,order.ActualPay);
				}
				else if(order.PayMode == 2){
					status=new WeChat.WeChatPublicClass(_accessor.HttpContext).Refund(config.WeChatAppId,config.WeChatMchId,order.OrderNo,order.TradeNo,order.ActualPay,config.WeChatPayKey,Library.function.getPath("/Public/Cert/WeChat/apiclient_cert.p12"));
				}
				// A refund is treated as done only when the payment service reply starts with
				// "success|"; any other reply returns before anything is saved, so the request
				// can be approved again.
				if(!status.StartsWith("success|")){
					return "退款失败";
				}
				if(status.StartsWith("success|")){
					// Counts how many order ids share this order number in OrderForNo; for
					// example, "15,16" gives 2. If no matching record exists, FirstOrDefault()
					// returns null and this line throws.
					int count=db.OrderForNo.Where(m=>m.OrderNo==order.OrderNo).FirstOrDefault().OrderIds.Split(',').Length;
					// The coupon is given back only when the order has one and no other order
					// shares its number. The & operator evaluates both sides.
					if(order.CouponId>0 & count==1){
						var coupons=db.Coupons.Where(m=>m.Id==order.CouponId).FirstOrDefault();
						if(coupons != null){
							// Only non-reusable coupons (IsReUse 0) that the user has marked used
							// are reset to unused and unlocked.
							if(coupons.IsReUse==0){
								var couponUser=db.CouponsForUser.Where(m=>m.UserId==order.UserId && m.CouponId==order.CouponId && m.IsUse==1).FirstOrDefault();
								if(couponUser != null){
									couponUser.IsLock=0;
									couponUser.IsUse=0;
								}
							}
						}
					}
				}
			}			
			// Writes Status 1 even when no refund entity or order was found. The order, refund and
			// coupon changes are saved together by SaveChanges below.
			new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("OrderRefund",field,data.Id);
			AddSysLog(data.Id.ToString(),"OrderRefund","update");
			db.SaveChanges();
			return "success";
		}

		/// <summary> 
		/// 删除
		/// </summary>
		public string Delete(string Id)
		{
			// Id is a comma list such as "4,9". The log is written first, and a non-numeric entry
			// makes int.Parse throw partway through the loop.
			string[] list=Id.Split(',');
			AddSysLog(Id,"OrderRefund","del");
			foreach(var tmpstr in list){
				int tmpId=int.Parse(tmpstr);
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Delete("OrderRefund",tmpId);
			}
			db.SaveChanges();
			return "success";
		}

		/// <summary> 
		/// 启用
		/// </summary>
		public string Open(string Id)
		{
			// Sets Status 1 on each listed id, with the same comma-list format and parse behaviour
			// as Delete.
			string[] list=Id.Split(',');
			AddSysLog(Id,"OrderRefund","open");
			foreach(var tmpstr in list){
				int tmpId=int.Parse(tmpstr);
				Dictionary<string,object> field=new Dictionary<string,object>();
				field.Add("Status",1);
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("OrderRefund",field,tmpId);
			}
			db.SaveChanges();
			return "success";
		}

		/// <summary> 
		/// 关闭
		/// </summary>
		public string Close(string Id)
		{
			// Sets Status 0 on each listed id, which reverses Open.
			string[] list=Id.Split(',');
			AddSysLog(Id,"OrderRefund","close");
			foreach(var tmpstr in list){
				int tmpId=int.Parse(tmpstr);
				Dictionary<string,object> field=new Dictionary<string,object>();
				field.Add("Status",0);
				new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Edit("OrderRefund",field,tmpId);
			}
			db.SaveChanges();
			return "success";
		}

		/// <summary> 
		/// 排序
		/// </summary>
		public string Sort(int Id,int Sort)
		{
			// Passes the new Sort value for Id to AdminContentOther.Sort. This action makes no
			// db.SaveChanges call.
			new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).Sort("OrderRefund",Sort,Id);
			AddSysLog(Id.ToString(),"OrderRefund","sort");
			return "success";
		}

		/// <summary> 
		/// Excel导入
		/// </summary>
		public string Import(string ExcelData)
		{
			// The Excel data arrives as URL-encoded JSON. The loop starts at index 1 to pass over
			// the first row. Each later row adds a record with only its dates set, and each record
			// is saved on its own.
			ExcelData=System.Web.HttpUtility.UrlDecode(ExcelData);
			LitJson.JsonData dt=LitJson.JsonMapper.ToObject(ExcelData);
			for(var i=1;i<dt.Count;i++){
				var row=dt[i];
				
				db.OrderRefund.Add(new OrderRefund(){CreateDate=DateTime.Now,UpdateDate=DateTime.Now});
				db.SaveChanges();

			}
			AddSysLog("0","OrderRefund","Import");
			return "success";
		}

		/// <summary> 
		/// Excel导出
		/// </summary>
		public JsonResult ExportExcel(OrderRefund data)
		{
			Dictionary<string,string> field=new Dictionary<string,string>();
			field.Add("Reason","1");
			field.Add("Mobile","2");
			field.Add("GoodStatus","1");
			// Reads page 1 with a limit of 20000, so at most that many rows are exported. Unlike
			// IndexData, the rows keep their raw stored values.
			Dictionary<string,object> result=new AdminContentOther(_accessor.HttpContext,PublicFunction.MainTables).IndexData("OrderRefund",field,"Id desc","False",1,20000,"","",false);
			List<Dictionary<string,object>> rows = result["data"] as  List<Dictionary<string,object>>;
			// The reply carries Status "1", a file name stamped with the current time, the rows in
			// Obj and an empty Fields map.
			Dictionary<string, object> dic=new Dictionary<string,object>();
			dic.Add("Status","1");
			dic.Add("Info","Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
			dic.Add("Obj", rows);
			Dictionary<string, object> fields = new Dictionary<string,object>();
			dic.Add("Fields",fields);
			AddSysLog("0","OrderRefund","ExportExcel");
			return Json(dic);
		}
	}
}

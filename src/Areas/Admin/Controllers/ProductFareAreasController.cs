/*
 * Admin-area MVC controller that manages ProductFareAreas records, each holding an Areas value,
 * FirstAmount/FirstFee, MoreAmount/MoreFee and three SEO text fields. GET actions render views
 * with the caller's RightInfo and the right string in ViewBag, and IndexData and ExportExcel
 * return rows as JSON. Add, Edit, Delete, Open, Close and Sort write through a new
 * AdminContentOther built from the current HttpContext and PublicFunction.MainTables, and Import
 * adds entities straight to db. Every action except Index, IndexData, the Add and Edit pages and
 * ExportExcel records an AddSysLog entry, and most of them finish with db.SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]

    public class ProductFareAreasController : BaseController
    {
        public ProductFareAreasController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string on every controller construction; it affects only
            // this request's OtherMySqlConn calls.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 页面
        /// </summary>
        public IActionResult Index(ProductFareAreas data,string right)
        {
            //默认读取权限
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string Condition = "";
            // When Condition has content, its trailing comma is dropped and it is wrapped for the
            // view's script; for example "a:1," becomes ", where: {a:1}".
            if (!string.IsNullOrEmpty(Condition)) { Condition = Condition.TrimEnd(','); Condition = ", where: {" + Condition + "}"; }//脚本读条件
            ViewBag.Condition = Condition;//脚本读条件
            return View(); 
        }
        /// <summary>
        /// 页面数据
        /// </summary>
        public JsonResult IndexData(ProductFareAreas data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> Condition = new Dictionary<string, string>();
            // Rows are read with an empty condition set, ordered by "Id desc", and paged by page
            // and limit, which default to 1 and 30.
            Dictionary<string, object> dicdata = new AdminContentOther(this._accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductFareAreas", Condition, "Id desc", "False", page, limit);
            return Json(dicdata);
        }
        /// <summary>
        /// 新增 - 页面
        /// </summary>
        public IActionResult Add(string right)
        {
            //默认读取权限
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 新增 - Post接收
        /// </summary>
        [HttpPost]
        public string Add(ProductFareAreas data)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            // The same eight fields are sent by the Edit post below, so a new column has to be
            // added in both places.
            fields.Add("Areas", data.Areas);
            fields.Add("FirstAmount", data.FirstAmount);
            fields.Add("FirstFee", data.FirstFee);
            fields.Add("MoreAmount", data.MoreAmount);
            fields.Add("MoreFee", data.MoreFee);
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);
            // The id returned here is the only reference to the new row that reaches the log
            // entry.
            int ReturnId = new AdminContentOther(this._accessor.HttpContext, PublicFunction.MainTables).Add("ProductFareAreas", fields, 0, true);//添加记录(返回ID)
            AddSysLog(ReturnId.ToString(), "ProductFareAreas", "add");//记录日志
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 编辑 - 页面
        /// </summary>
        public IActionResult Edit(string right,int Id = 0)
        {
            //默认读取权限
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // If Id is 0 or matches no row, a blank ProductFareAreas is used, so the view always
            // gets a non-null ViewBag.data.
            ProductFareAreas data = db.ProductFareAreas.Where(m => m.Id == Id).FirstOrDefault() ?? new ProductFareAreas();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 编辑 - Post接收
        /// </summary>
        [HttpPost]
        public string Edit(ProductFareAreas data)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("Areas", data.Areas);
            fields.Add("FirstAmount", data.FirstAmount);
            fields.Add("FirstFee", data.FirstFee);
            fields.Add("MoreAmount", data.MoreAmount);
            fields.Add("MoreFee", data.MoreFee);
            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);
            // The update targets data.Id from the posted form; all eight fields are written,
            // including any left empty in the form.
            new AdminContentOther(this._accessor.HttpContext, PublicFunction.MainTables).Edit("ProductFareAreas", fields, data.Id);
            AddSysLog(data.Id.ToString(), "ProductFareAreas", "update");//记录日志
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 删除
        /// </summary>
        public string Delete(string Id)
        {
            
            // Id is a comma-separated list such as "3,7", giving two deletions; an empty segment,
            // as in "3,", makes int.Parse throw a FormatException.
            string[] arrId = Id.Split(',');
            //删除日志
            AddSysLog(Id, "ProductFareAreas", "del");
            foreach (string id in arrId)
            {
                // Each id is parsed and deleted in turn, so ids before a malformed one have
                // already been passed to Delete when the exception stops the loop.
                int IntId = int.Parse(id);
               
                //删除数据
                new AdminContentOther(this._accessor.HttpContext, PublicFunction.MainTables).Delete("ProductFareAreas", IntId);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 显示
        /// </summary>
        public string Open(string Id)
        {
            string[] arrId = Id.Split(',');
            // Open and Close share the same loop shape and differ only in the Status value
            // written: 1 here, 0 in Close.
            AddSysLog(Id, "ProductFareAreas", "open");//记录日志
            foreach (string id in arrId)
            {
                int IntId = int.Parse(id);
                //更改字段
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", 1);
                // Only the Status column is sent, so the other fields of each record are left as
                // they are.
                new AdminContentOther(this._accessor.HttpContext, PublicFunction.MainTables).Edit("ProductFareAreas", fields, IntId);//编辑记录
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 隐藏
        /// </summary>
        public string Close(string Id)
        {
            string[] arrId = Id.Split(',');
            AddSysLog(Id, "ProductFareAreas", "close");//记录日志
            foreach (string id in arrId)
            {
                int IntId = int.Parse(id);
                //更改字段
                Dictionary<string, object> fields = new Dictionary<string, object>();
                // Status 0 is the counterpart of the 1 written by Open.
                fields.Add("Status", 0);
                new AdminContentOther(this._accessor.HttpContext, PublicFunction.MainTables).Edit("ProductFareAreas", fields, IntId);//编辑记录
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 排序用的方法
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            // The arguments are passed in the order table, Sort value, then Id, which is the
            // reverse of this action's parameters.
            new AdminContentOther(this._accessor.HttpContext, PublicFunction.MainTables).Sort("ProductFareAreas", Sort, Id);
            AddSysLog(Id.ToString(), "ProductFareAreas", "sort");
            return "success";
        }
        /// <summary>
        /// 数据导入 - 从Excel到数据库
        /// </summary>
        public string Import(string ExcelData)
        {
            // The incoming text is URL-decoded before parsing, so it is expected to arrive
            // URL-encoded as a JSON array of row objects.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsonArray = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so element 0 is never imported; an array of three
            // elements inserts two records.
            for (int i = 1; i < jsonArray.Count; i++)
            {
                LitJson.JsonData jsonInfo = jsonArray[i];
                ProductFareAreas model = new ProductFareAreas();
                //创建日期
                model.CreateDate = DateTime.Now;
                //更新日期
                model.UpdateDate = DateTime.Now;
                model.Areas = jsonInfo["Areas"].ToString();
                // Each numeric cell goes through function.CheckNum first; decimal.Parse still
                // throws if the text it returns is not a number.
                model.FirstAmount = decimal.Parse(function.CheckNum(jsonInfo["FirstAmount"].ToString()));
                model.FirstFee = decimal.Parse(function.CheckNum(jsonInfo["FirstFee"].ToString()));
                model.MoreAmount = decimal.Parse(function.CheckNum(jsonInfo["MoreAmount"].ToString()));
                model.MoreFee = decimal.Parse(function.CheckNum(jsonInfo["MoreFee"].ToString()));
                model.SeoTitle = jsonInfo["SeoTitle"].ToString();
                model.SeoKeyword = jsonInfo["SeoKeyword"].ToString();
                model.SeoDescription = jsonInfo["SeoDescription"].ToString();
                db.ProductFareAreas.Add(model);
                // Saving inside the loop commits each row on its own, so rows saved before a
                // failing row remain in the table.
                db.SaveChanges();
            }
            // The import is logged once with id "0" after all rows are saved, and it is not logged
            // at all if any row throws.
            AddSysLog("0", "ProductFareAreas", "Import");//记录日志
            return "success";
        }
        /// <summary>
        /// 数据导出 - 查询的结果表转为Excel
        /// </summary>
        public JsonResult ExportExcel(ProductFareAreas data)
        {

            Dictionary<string, string> Condition = new Dictionary<string, string>();
            // A single page of up to 20000 rows is requested, so any rows beyond that are left out
            // of the export.
            Dictionary<string, object> dicdata = new AdminContentOther(this._accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductFareAreas", Condition, "Id desc", "False", 1, 20000, "", "", false);
            // The as cast gives null instead of throwing if "data" holds some other type.
            List<Dictionary<string, object>> list = dicdata["data"] as List<Dictionary<string, object>>;
            //设置导出格式
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Status", "1");
            // The file name is a fixed prefix plus the current server time in yyyy-MM-ddTHH:mm:ss
            // form, with a .xlsx extension.
            dic.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic.Add("Obj", list);
            Dictionary<string, object> dicField = new Dictionary<string, object>();
            // Fields is sent as an empty dictionary alongside the rows in Obj.
            dic.Add("Fields", dicField);
            AddSysLog("0", "ProductFareAreas", "ExportExcel");//记录日志
            return Json(dic);
        }

    }
}

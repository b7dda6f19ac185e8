/*
 * Admin back-office CRUD for the OrderProduct table, served under the Admin area route. The list
 * page's Index passes a filter string to its view, which then pulls rows from IndexData; Add and
 * Edit each have a GET form action and a POST save action. Writes go through AdminContentOther
 * against PublicFunction.MainTables, get a system-log entry from AddSysLog, and end with
 * db.SaveChanges. Import reads rows posted as URL-encoded JSON, and ExportExcel returns the
 * matching rows as JSON with a file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using MySystem.Models;
using Library;
using LitJson;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using NPOI.XSSF.Util;
using NPOI.SS.Util;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.Util;
using NPOI.OpenXmlFormats.Dml;
using System.Drawing.Imaging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Authorization;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class OrderProductController : BaseController
    {
        public OrderProductController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This runs on every request that constructs the controller, and it overwrites the
            // shared static connection string on OtherMySqlConn with the SqlConnStr app setting.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();//导流专用数据库连接
        }

        /// <summary>
        /// GET list page: it only prepares the filter text for the view, and the rows come from
        /// IndexData.
        /// </summary>
        public IActionResult Index(OrderProduct data, string right)   //提交表单提交所有详细信息
        {
            ViewBag.RightInfo = RightInfo;//权限信息
            ViewBag.right = right;//权限信息

            //查询条件
            string where = "";
            where += "ProductName:\"" + JavaScriptEncoder.Default.Encode(data.ProductName ?? "") + "\",";
            // For ProductName abc, the trailing comma is trimmed and the result is ', where:
            // {ProductName:"abc"}', ready to drop into the view's script.
            if (!string.IsNullOrEmpty(where))
            {
                where = where.TrimEnd(',');
                where = ", where: {" + where + "}";
            }
            ViewBag.Condition = where;
            return View();
        }

        /// <summary>
        /// Returns one page of rows for the list table, newest Id first, with page and limit
        /// defaulting to 1 and 30. The fieldWhere entry selects which request field the query
        /// filters on.
        /// </summary>
        public JsonResult IndexData(OrderProduct data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> fieldWhere = new Dictionary<string, string>();
            fieldWhere.Add("ProductName", "2");
            var json = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("OrderProduct", fieldWhere, "Id desc", "False", page, limit);//模糊查询
            return Json(json);
        }

        /// <summary>
        /// GET add form: it sets only the permission info for the view.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;//权限信息
            ViewBag.right = right;//权限信息

            return View();
        }

        [HttpPost]
        public string Add(OrderProduct data)
        {
            // Each key must match a column name of the OrderProduct table. Any column not listed
            // here is not written by Add.
            Dictionary<string, object> fields = new Dictionary<string, object>();

            fields.Add("ProductName", data.ProductName);//商品名称
            fields.Add("ProductPrice", data.ProductPrice);//商品单价
            fields.Add("ProductCount", data.ProductCount);//商品数量
            fields.Add("TotalPrice", data.TotalPrice);//商品总价
            fields.Add("TotalIntegral", data.TotalIntegral);//商品总积分
            fields.Add("ProductPhoto", data.ProductPhoto);//商品图片
            fields.Add("NormDetail", data.NormDetail);//规格详细
            fields.Add("SeoTitle", data.SeoTitle);//Title
            fields.Add("SeoKeyword", data.SeoKeyword);//Keywords
            fields.Add("SeoDescription", data.SeoDescription);//Description

            // The returned new row id is used as the subject of the log entry.
            int id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("OrderProduct", fields, 0, true);
            AddSysLog(id.ToString(), "OrderProduct", "add");
            db.SaveChanges();

            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;//权限信息
            ViewBag.right = right;//权限信息

            // A missing or zero Id gives an empty OrderProduct, so the same view renders a blank
            // form instead of failing.
            var data = db.OrderProduct.FirstOrDefault(m => m.Id == Id);
            if (data == null)
                data = new OrderProduct();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(OrderProduct data)
        {
            // These are the same ten columns that Add writes. A field left empty in the form is
            // written as its posted value, which may be null.
            Dictionary<string, object> fields = new Dictionary<string, object>();

            fields.Add("ProductName", data.ProductName);//商品名称
            fields.Add("ProductPrice", data.ProductPrice);//商品单价
            fields.Add("ProductCount", data.ProductCount);//商品数量
            fields.Add("TotalPrice", data.TotalPrice);//商品总价
            fields.Add("TotalIntegral", data.TotalIntegral);//商品总积分
            fields.Add("ProductPhoto", data.ProductPhoto);//商品图片
            fields.Add("NormDetail", data.NormDetail);//规格详细
            fields.Add("SeoTitle", data.SeoTitle);//Title
            fields.Add("SeoKeyword", data.SeoKeyword);//Keywords
            fields.Add("SeoDescription", data.SeoDescription);//Description
            // The row is chosen by the posted data.Id, which must be bound from the form.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OrderProduct", fields, data.Id);
            AddSysLog(data.Id.ToString(), "OrderProduct", "update");
            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list. For example, "3,7" deletes rows 3 and 7 one at a time.
            // The whole raw string is logged once, before the loop.
            string[] ids = Id.Split(',');
            AddSysLog(Id, "OrderProduct", "del");
            foreach (var item in ids)
            {
                // A piece that is not an integer makes int.Parse throw, and no later id is
                // processed.
                int id = int.Parse(item);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("OrderProduct", id);
            }

            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "OrderProduct", "open");
            foreach (var item in ids)
            {
                int id = int.Parse(item);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                // Open and Close differ only in this value: 1 here and 0 in Close.
                fields.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OrderProduct", fields, id);
            }

            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] ids = Id.Split(',');
            AddSysLog(Id, "OrderProduct", "close");
            foreach (var item in ids)
            {
                int id = int.Parse(item);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("OrderProduct", fields, id);
            }
            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // This moves one row to the given sort value. Unlike the other write actions, it does
            // not call db.SaveChanges.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("OrderProduct", Sort, Id);
            AddSysLog(Id.ToString(), "OrderProduct", "sort");
            return "success";
        }

        /**
       * 导入excel
       */
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded, so it is decoded before JsonMapper parses it as a
            // JSON array of row objects.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            var json = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first array element is never imported.
            for (int i = 1; i < json.Count; i++)
            {
                var rowitem = json[i];
                OrderProduct data = new OrderProduct();
                data.CreateDate = DateTime.Now;
                data.UpdateDate = DateTime.Now;
                data.ProductName = rowitem["ProductName"].ToString();
                data.ProductPrice = rowitem["ProductPrice"].ToString();
                // Numeric cells pass through function.CheckInt or function.CheckNum before
                // parsing. Every key read below must exist in each row object.
                data.ProductCount = int.Parse(function.CheckInt(rowitem["ProductCount"].ToString()));
                data.TotalPrice = decimal.Parse(function.CheckNum(rowitem["TotalPrice"].ToString()));
                data.TotalIntegral = int.Parse(function.CheckInt(rowitem["TotalIntegral"].ToString()));
                data.ProductPhoto = rowitem["ProductPhoto"].ToString();
                data.NormDetail = rowitem["NormDetail"].ToString();
                data.SeoTitle = rowitem["SeoTitle"].ToString();
                data.SeoKeyword = rowitem["SeoKeyword"].ToString();
                data.SeoDescription = rowitem["SeoDescription"].ToString();
                db.OrderProduct.Add(data);
                // Saving inside the loop commits each row on its own, so rows before a failing row
                // stay in the table.
                db.SaveChanges();
            }

            AddSysLog("0", "OrderProduct", "Import");
            return "success";
        }

        /**
         * 导出报表
         */
        public JsonResult ExportExcel(OrderProduct data)
        {
            Dictionary<string, string> fieldWhere = new Dictionary<string, string>();
            fieldWhere.Add("ProductName", "2");
            // Exporting uses the same filter and ordering as IndexData, but asks for page 1 with
            // up to 20000 rows in a single call.
            var json = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("OrderProduct", fieldWhere, "Id desc", "False", 1, 20000, "", "", false);//查找所有数据

            // The as-cast gives null if the "data" entry is not a List of dictionaries, and Obj
            // then carries null.
            var newobj = json["data"] as List<Dictionary<string, object>>;
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("Status", "1");
            // The suggested file name carries a timestamp down to the second.
            fields.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            fields.Add("Obj", newobj);
            Dictionary<string, object> Fields = new Dictionary<string, object>();

            // An empty Fields dictionary is still sent, so the client always receives that key.
            fields.Add("Fields", Fields);

            AddSysLog("0", "OrderProduct", "ExportExcel");
            return Json(fields);
        }

    }
}

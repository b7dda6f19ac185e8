/*
 * Serves the admin pages and JSON endpoints for product comments: listing, adding, editing,
 * deleting, opening, closing, sorting, importing and exporting them. Almost every write goes
 * through a fresh AdminContentOther built from the current HttpContext and
 * PublicFunction.MainTables, using the table name "ProductComment" and a dictionary of column
 * values. The db context is used for lookups and the import loop. Each write action records an
 * AddSysLog entry, and most then call db.SaveChanges. Batch actions take a comma-separated id
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using LitJson;
using Microsoft.Extensions.Options;
using Library;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProductCommentController : BaseController
    {
        public ProductCommentController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This sets the connection string on every construction, for the current request only;
            // other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        /// <summary>
        /// Fills ViewBag with the rights info and the caller's right string, plus a Condition
        /// fragment that the view receives as is.
        /// </summary>
        public IActionResult Index(ProductComment data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            string Condition = "";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            return View();
        }
        /// <summary>
        /// Returns one page of comments, newest id first, with each row extended by the commenter's
        /// nickname and the product name.
        /// </summary>
        public JsonResult IndexData(ProductComment data, int page = 1, int limit = 30)
        {
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            // The value is passed through unchanged as the filter for CreateDate.
            dicWhere.Add("CreateDate", "3");
            Dictionary<string, object> Result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductComment", dicWhere,
                "Id desc", "False", page, limit);
            List<Dictionary<string, object>> list = Result["data"] as List<Dictionary<string, object>>;
            // Each row costs two extra queries, one for the user and one for the product. For
            // example, a page of 30 rows runs 60 lookups.
            foreach (Dictionary<string, object> dic in list)
            {
                // int.Parse throws if a row's UserId or ProductId is null or not numeric, and that
                // fails the whole request.
                int UserId = int.Parse(dic["UserId"].ToString());
                int ProductId = int.Parse(dic["ProductId"].ToString());
                //user
                Users FKModel_UserId = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                //products
                Products FKModel_ProductId = db.Products.Where(m => m.Id == ProductId).FirstOrDefault() ?? new Products();
                // A missing user or product falls back to an empty object, so the added value is
                // null rather than an error. Add throws if the row already has a NickName or
                // ProductName key.
                dic.Add("NickName", FKModel_UserId.NickName);
                dic.Add("ProductName", FKModel_ProductId.ProductName);
            }

            JsonResult json = Json(Result);
            return json;
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }
        /// <summary>
        /// Copies only the nine content and SEO fields, so UserId, ProductId and Status are not set
        /// by this form.
        /// </summary>
        [HttpPost]
        public string Add(ProductComment data)
        {
            Dictionary<string, object> dicAdd = new Dictionary<string, object>();
            dicAdd.Add("Contents", data.Contents);
            dicAdd.Add("StarNum", data.StarNum);
            dicAdd.Add("AgreeCount", data.AgreeCount);
            dicAdd.Add("BackCount", data.BackCount);
            dicAdd.Add("HasPhoto", data.HasPhoto);
            dicAdd.Add("PhotoList", data.PhotoList);
            dicAdd.Add("SeoTitle", data.SeoTitle);
            dicAdd.Add("SeoKeyword", data.SeoKeyword);
            dicAdd.Add("SeoDescription", data.SeoDescription);

            int InsertID = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProductComment", dicAdd);

            AddSysLog(data.Id.ToString(), "ProductComment", "add");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// With the default Id of 0, or any id that does not exist, the view gets a new empty
        /// ProductComment and shows a blank form.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            ProductComment data = db.ProductComment.Where(m => m.Id == Id).FirstOrDefault() ?? new ProductComment();
            ViewBag.data = data;
            return View();
        }
        [HttpPost]
        public string Edit(ProductComment data)
        {
            Dictionary<string, object> dicUpdate = new Dictionary<string, object>();
            dicUpdate.Add("Contents", data.Contents);
            dicUpdate.Add("StarNum", data.StarNum);
            dicUpdate.Add("AgreeCount", data.AgreeCount);
            dicUpdate.Add("BackCount", data.BackCount);
            dicUpdate.Add("HasPhoto", data.HasPhoto);
            dicUpdate.Add("PhotoList", data.PhotoList);
            dicUpdate.Add("SeoTitle", data.SeoTitle);
            dicUpdate.Add("SeoKeyword", data.SeoKeyword);
            dicUpdate.Add("SeoDescription", data.SeoDescription);

            // The update is keyed on data.Id, so the posted form must carry the comment's id.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductComment", dicUpdate, data.Id);

            AddSysLog(data.Id.ToString(), "ProductComment", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Id is a comma-separated list, for example "3,7", which deletes rows 3 and 7 one after
        /// the other. The log entry is written once with the whole list before any row is removed.
        /// </summary>
        public string Delete(string Id)
        {
            string[] strArray = Id.Split(',');
            AddSysLog(Id, "ProductComment", "del");
            foreach (string stritem in strArray)
            {
                // A blank or non-numeric entry, as in "3,", throws here. Rows handled earlier in
                // the loop are already deleted by then.
                int item = int.Parse(stritem);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProductComment", item);
            }
            db.SaveChanges();
            return "success";
        }
        public string Open(string Id)
        {
            string[] strArray = Id.Split(',');
            AddSysLog(Id, "ProductComment", "open");
            foreach (string stritem in strArray)
            {
                int item = int.Parse(stritem);
                
                Dictionary<string, object> dicUpdate = new Dictionary<string, object>();
                // Status 1 marks the comment as open. Close below writes 0 the same way, row by
                // row, with the same parsing rule.
                dicUpdate.Add("Status", 1);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductComment", dicUpdate, item);
            }
            db.SaveChanges();
            return "success";
        }
        public string Close(string Id)
        {
            string[] strArray = Id.Split(',');
            AddSysLog(Id, "ProductComment", "close");
            foreach (string stritem in strArray)
            {
                int item = int.Parse(stritem);
                
                Dictionary<string, object> dicUpdate = new Dictionary<string, object>();
                dicUpdate.Add("Status", 0);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductComment", dicUpdate, item);
            }
            db.SaveChanges();
            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            // Hands the new sort value for one row to AdminContentOther. Unlike the other write
            // actions, this one does not call db.SaveChanges.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProductComment", Sort, Id);

            AddSysLog(Id.ToString(), "ProductComment", "sort");
            return "success";
        }
        #region 导入导出
        public string Import(string ExcelData)
        {
            //JsonResult返回的json字符串会有奇怪的编码，先进行UrlDecode
            ExcelData = HttpUtility.UrlDecode(ExcelData);

            JsonData ExcelJson = JsonMapper.ToObject(ExcelData);

            // Starts at index 1, so element 0 of the array is never imported.
            for (int i = 1; i < ExcelJson.Count; i++)
            {
                JsonData Item = ExcelJson[i];

                // Each row adds a comment that has only its create and update times set.
                db.ProductComment.Add(new ProductComment
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Saving inside the loop commits each row on its own. If a later row fails, the
                // rows saved before it stay in the table.
                db.SaveChanges();
            }
            AddSysLog("0", "ProductComment", "Import");

            return "success";
        }
        public JsonResult ExportExcel(ProductComment data)
        {
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            // Reads up to 20000 rows in a single page, with no filter, so an export never holds
            // more rows than that.
            Dictionary<string, object> Result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductComment", dicWhere,
                "Id desc", "False", 1, 20000, "", "", false);
            List<Dictionary<string, object>> list = Result["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> Excel = new Dictionary<string, object>();
            Excel.Add("Status", "1");
            // The file name is the fixed prefix plus the current time in yyyy-MM-ddTHH:mm:ss form
            // with an .xlsx extension.
            Excel.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");           //Excel文件名

            Excel.Add("Obj", list);

            // Fields is sent as an empty dictionary, so the client receives no field list for the
            // export.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Excel.Add("Fields", Fields); //导出字段

            AddSysLog("0", "ProductComment", "ExportExcel");

            return Json(Excel);
        }
        #endregion

    }
}

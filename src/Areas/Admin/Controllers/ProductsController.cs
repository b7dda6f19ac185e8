/*
 * Serves the admin back office for products: the list page and its JSON data, add and edit forms,
 * bulk delete and shelf toggles, sort order, import and export, and a product picker list. Writes
 * and reads go through AdminContentOther against the "Products" table, and lookups and ownership
 * checks use the db context. Users with SysRealRole 3 are held to their own MerchantId when
 * listing, exporting, adding and editing. Each write follows the same order: change the row, call
 * AddSysLog, call db.SaveChanges (except Sort), then call SetRedis so cached copies of changed
 * products are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Library;
using LitJson;
using MySystem.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.Caching.Distributed;
using System.Security.Cryptography;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProductsController : BaseController
    {
        /// <summary>
        /// Sets the static OtherMySqlConn.connstr from the "SqlConnStr" app setting each time a
        /// controller is built, so every other user of that class shares this value.
        /// </summary>
        public ProductsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Passes the filter from the list form to the view as a text fragment.
        /// </summary>
        public IActionResult Index(Products data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.SysUserName = SysUserName;

            string condition = "";
            // Both pairs are always added, so condition is never empty at the check below and the
            // where wrapper is always added. For ProductName "abc" and MerchantClassId 5 the
            // result is `, where: {ProductName:"abc",MerchantClassId:"5"}`. A null ProductName
            // gives empty quotes.
            condition = condition + "ProductName:\"" + data.ProductName + "\",";
            condition = condition + "MerchantClassId:\"" + data.MerchantClassId.ToString() + "\",";

            if (!string.IsNullOrEmpty(condition))
            {
                condition = condition.TrimEnd(',');
                condition = ", where: {" + condition + "}";
            }


            ViewBag.Condition = condition;
            return View();
        }

        /// <summary>
        /// Returns one page of products as JSON for the list grid, with lookup ids replaced by
        /// display names.
        /// </summary>
        public JsonResult IndexData(Products data, int page = 1, int limit = 30)
        {

            // The lookup tables are built from the MerchantId in the request, so the names shown
            // come from that merchant's templates and classes.
            Dictionary<string, string> productFareTempDic = new ProductDictionary().getProductFareTempDic(data.MerchantId);
            Dictionary<string, string> MerchantClassDic = new MerchantDictionary().getMerchantClassDic(data.MerchantId);

            // Maps each searchable column name to a code string. AdminContentOther.IndexData reads
            // these codes. ProductName uses "2" and the other two columns use "1".
            Dictionary<string, string> widgetDic = new Dictionary<string, string>();

            widgetDic.Add("ColId", "1");
            widgetDic.Add("ProductName", "2");
            widgetDic.Add("MerchantClassId", "1");

            string strWhere = "";



            // Role 3 users see only rows whose MerchantId matches their own SysId. Other roles get
            // no merchant filter.
            if (SysRealRole == 3)
            {
                strWhere = strWhere + " and MerchantId=" + SysId.ToString();
            }


            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);


            // Sorts by newest Id first. It asks for page `page` with `limit` rows (default 1 and
            // 30) and all columns ("*").
            Dictionary<string, object> json = ac.IndexData("Products", widgetDic, "Id desc", "False", page, limit, strWhere, "*", true);

            List<Dictionary<string, object>> data1 = json["data"] as List<Dictionary<string, object>>;

            // Rewrites each row in place before the JSON is returned. FareTemplateId and
            // MerchantClassId become names from the lookup tables. Status "1" becomes the first
            // shelf label and any other value becomes the second.
            foreach (Dictionary<string, object> item in data1)
            {
                item["FareTemplateId"] = new DictionaryClass().getDictionaryNameByKey(productFareTempDic, item["FareTemplateId"].ToString());
                item["MerchantClassId"] = new DictionaryClass().getDictionaryNameByKey(MerchantClassDic, item["MerchantClassId"].ToString());
                item["Status"] = item["Status"].ToString() == "1" ? "已上架" : "已下架";
            }

            return Json(json);
        }


        /// <summary>
        /// Fills ViewBag with the user's rights, id and role so the form can tell whether to offer
        /// a merchant choice.
        /// </summary>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.SysId = SysId.ToString();
            ViewBag.SysRealRole = SysRealRole.ToString();
            ViewBag.right = right;
            ViewBag.SysUserName = SysUserName;

            return View();
        }

        /// <summary>
        /// Creates a product and returns "success" or a message string that the form shows.
        /// </summary>
        [HttpPost]
        public string Add(Products data)
        {

            // ProductName must be unique across the whole table, not per merchant. A name already
            // used by any merchant is rejected before anything is written.
            Products model = db.Products.FirstOrDefault(m => m.ProductName == data.ProductName);
            if (model != null)
            {
                return "商品名称已存在";
            }



            // Role 3 users always create under their own merchant, whatever MerchantId the form
            // posted.
            if (SysRealRole == 3)
            {
                data.MerchantId = Convert.ToInt32(SysId);
            }

            // The keys are column names passed straight to ac.Add. Status is not in this set, so a
            // new product's shelf state is whatever ac.Add or the table default gives it.
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("MerchantId", data.MerchantId);
            fields.Add("ProductName", data.ProductName);
            fields.Add("Details", data.Details);
            fields.Add("Contents", data.Contents);
            fields.Add("Stock", data.Stock);
            fields.Add("BuyCount", data.BuyCount);
            fields.Add("DetailPicPath", data.DetailPicPath);
            fields.Add("ColId", data.ColId);
            fields.Add("CommentCount", data.CommentCount);
            fields.Add("GoodPercent", data.GoodPercent);
            fields.Add("IsRecommend", data.IsRecommend);
            fields.Add("IsRecommend2", data.IsRecommend2);
            fields.Add("IsRecommend3", data.IsRecommend3);
            fields.Add("StartDate", data.StartDate);
            fields.Add("EndDate", data.EndDate);
            fields.Add("IsLimit", data.IsLimit);
            fields.Add("SourcePrice", data.SourcePrice);
            fields.Add("Price", data.Price);
            fields.Add("Integral", data.Integral);
            fields.Add("MemberPrice", data.MemberPrice);
            fields.Add("UserIntegral", data.UserIntegral);
            fields.Add("PublishDate", data.PublishDate);
            fields.Add("CostPrice", data.CostPrice);
            fields.Add("FareTemplateId", data.FareTemplateId);
            fields.Add("LimitCount", data.LimitCount);
            fields.Add("KeyWord", data.KeyWord);
            fields.Add("MerchantClassId", data.MerchantClassId);
            fields.Add("ShareDetail", data.ShareDetail);
            fields.Add("ListPicPath", data.ListPicPath);
            fields.Add("MerchantColId", data.MerchantColId);
            fields.Add("Title", data.Title);
            fields.Add("Title2", data.Title2);

            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);


            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);

            // The returned Id of the new row is used for the log entry and for clearing the detail
            // cache.
            int Id = ac.Add("Products", fields, 0, true);

            AddSysLog(Id.ToString(), "Products", "add");

            db.SaveChanges();

            // With All set, the list cache is cleared. Because Id is above zero, the new product's
            // detail keys are cleared too.
            SetRedis(Id, true);

            return "success";
        }




        /// <summary>
        /// Loads the product for the edit form. An unknown or missing Id yields an empty Products,
        /// so the view always receives a non-null model.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.SysId = SysId.ToString();
            ViewBag.SysRealRole = SysRealRole.ToString();
            ViewBag.right = right;
            ViewBag.SysUserName = SysUserName;

            Products data = db.Products.FirstOrDefault(m => m.Id == Id) ?? new Products();

            ViewBag.data = data;

            return View();
        }


        /// <summary>
        /// Updates every editable column of product data.Id.
        /// </summary>
        [HttpPost]
        public string Edit(Products data)
        {
            // For role 3 the stored row must exist and belong to this user, otherwise the
            // permission message is returned and nothing is written. MerchantId is then forced to
            // the user's own id, so a merchant cannot move a product to another merchant.
            if (SysRealRole == 3)
            {
                int ownId = Convert.ToInt32(SysId);
                Products old = db.Products.FirstOrDefault(m => m.Id == data.Id);
                if (old == null || old.MerchantId != ownId)
                {
                    return "无权限操作";
                }
                data.MerchantId = ownId;
            }

            // Same column set as Add, so Status is left as it is on edit. Open and Close change it
            // separately.
            Dictionary<string, object> fields = new Dictionary<string, object>();
            fields.Add("MerchantId", data.MerchantId);
            fields.Add("ProductName", data.ProductName);
            fields.Add("Details", data.Details);
            fields.Add("Contents", data.Contents);
            fields.Add("Stock", data.Stock);
            fields.Add("BuyCount", data.BuyCount);
            fields.Add("DetailPicPath", data.DetailPicPath);
            fields.Add("ColId", data.ColId);
            fields.Add("CommentCount", data.CommentCount);
            fields.Add("GoodPercent", data.GoodPercent);
            fields.Add("IsRecommend", data.IsRecommend);
            fields.Add("IsRecommend2", data.IsRecommend2);
            fields.Add("IsRecommend3", data.IsRecommend3);
            fields.Add("StartDate", data.StartDate);
            fields.Add("EndDate", data.EndDate);
            fields.Add("IsLimit", data.IsLimit);
            fields.Add("SourcePrice", data.SourcePrice);
            fields.Add("Price", data.Price);
            fields.Add("Integral", data.Integral);
            fields.Add("MemberPrice", data.MemberPrice);
            fields.Add("UserIntegral", data.UserIntegral);
            fields.Add("PublishDate", data.PublishDate);
            fields.Add("CostPrice", data.CostPrice);
            fields.Add("FareTemplateId", data.FareTemplateId);
            fields.Add("LimitCount", data.LimitCount);
            fields.Add("KeyWord", data.KeyWord);
            fields.Add("MerchantClassId", data.MerchantClassId);
            fields.Add("ShareDetail", data.ShareDetail);
            fields.Add("ListPicPath", data.ListPicPath);
            fields.Add("MerchantColId", data.MerchantColId);
            fields.Add("Title", data.Title);
            fields.Add("Title2", data.Title2);

            fields.Add("SeoTitle", data.SeoTitle);
            fields.Add("SeoKeyword", data.SeoKeyword);
            fields.Add("SeoDescription", data.SeoDescription);

            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            ac.Edit("Products", fields, data.Id);

            AddSysLog(data.Id.ToString(), "Products", "update");
            db.SaveChanges();

            SetRedis(data.Id, true);

            return "success";
        }



        /// <summary>
        /// Takes a comma-separated id list. For example, "3,7" deletes rows 3 and 7 one at a time.
        /// </summary>
        public string Delete(string Id)
        {

            string[] IdArr = Id.Split(',');

            // The log gets one entry for the whole id string before any delete runs.
            AddSysLog(Id.ToString(), "Products", "del");

            foreach (string idText in IdArr)
            {
                // int.Parse throws on a piece that is not a number, such as the empty piece from a
                // trailing comma in "3,7,". Rows handled before that piece stay deleted.
                int id = int.Parse(idText);
                AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                ac.Delete("Products", id);
            }

            db.SaveChanges();
            // Id 0 clears only the shared list cache. Detail keys for the deleted ids are not
            // touched here.
            SetRedis(0, true);
            return "success";
        }


        /// <summary>
        /// Sets Status to 1 for each comma-separated id. That value shows as the first label in
        /// IndexData and passes the Status &gt; 0 filter in SetRedis.
        /// </summary>
        public string Open(string Id)
        {

            string[] IdArr = Id.Split(',');

            AddSysLog(Id.ToString(), "Products", "open");

            foreach (string idText in IdArr)
            {
                int id = int.Parse(idText);
                AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", 1);
                ac.Edit("Products", fields, id);
            }

            db.SaveChanges();
            SetRedis(0, true);
            return "success";
        }


        /// <summary>
        /// Sets Status to 0 for each comma-separated id, which moves the product to the second
        /// label and out of the Status &gt; 0 set.
        /// </summary>
        public string Close(string Id)
        {

            string[] IdArr = Id.Split(',');

            AddSysLog(Id.ToString(), "Products", "close");

            foreach (string idText in IdArr)
            {
                int id = int.Parse(idText);
                AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("Status", 0);
                ac.Edit("Products", fields, id);
            }


            db.SaveChanges();
            SetRedis(0, true);
            return "success";
        }


        /// <summary>
        /// Stores the new Sort value for one product through ac.Sort, logs it and clears the list
        /// cache. SetRedis orders products by Sort, highest first.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            ac.Sort("Products", Sort, Id);

            AddSysLog(Id.ToString(), "Products", "sort");

            SetRedis(0, true);
            return "success";
        }



        /* 导入Excel数据 */
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded. It is decoded, then parsed with LitJson as an array
            // of rows.
            ExcelData = HttpUtility.UrlDecode(ExcelData);

            JsonData jsondatalist = JsonMapper.ToObject(ExcelData);

            // The loop starts at index 1, so the first element of the array is always skipped. An
            // array of n elements produces n - 1 products.
            for (int i = 1; i < jsondatalist.Count; i++)
            {
                JsonData jd = jsondatalist[i];

                // Each row adds a product carrying only the create and update times, and saves
                // right away, one SaveChanges per row.
                db.Products.Add(new Models.Products { CreateDate = DateTime.Now, UpdateDate = DateTime.Now, });
                db.SaveChanges();
            }


            AddSysLog("0", "Products", "Import");


            return "success";
        }

        /* 导出Excel表 */
        public JsonResult ExportExcel(Products data)
        {
            Dictionary<string, string> widgetDic = new Dictionary<string, string>();
            widgetDic.Add("ProductName", "2");
            widgetDic.Add("MerchantClassId", "1");

            AdminContentOther ac = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            string strWhere = "";
            // Role 3 users export only their own products, the same rule as IndexData.
            if (SysRealRole == 3)
            {
                strWhere = strWhere + " and MerchantId=" + SysId.ToString();
            }
            // Reads page 1 with up to 20000 rows, newest first. Products beyond that count are
            // left out of the export.
            Dictionary<string, object> json = ac.IndexData("Products", widgetDic, "Id desc", "False", 1, 20000, strWhere, "", false);

            List<Dictionary<string, object>> data1 = json["data"] as List<Dictionary<string, object>>;



            Dictionary<string, object> jsonData2 = new Dictionary<string, object>();
            jsonData2.Add("Status", "1");
            // The file name carries the current local time down to the second, so exports made in
            // different seconds get different names.
            jsonData2.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            jsonData2.Add("Obj", data1);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            // Fields is sent as an empty object.
            jsonData2.Add("Fields", Fields);

            AddSysLog("0", "Products", "ExportExcel");

            return Json(jsonData2);
        }



        /*根据商品类型和店铺获取商品*/
        public List<Dictionary<string, object>> GetProductByCol(string ColIds, string MerchantIds)
        {

            List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();

            var list = db.Products.AsQueryable();


            // An empty or null ColIds applies no column filter. StringSplitOptions.None keeps
            // empty pieces, so "1,,2" also matches products whose ColId is an empty string.
            if (!string.IsNullOrEmpty(ColIds))
            {
                List<string> colidlist = ColIds.Split(',', StringSplitOptions.None).ToList();
                list = list.Where(m => colidlist.Contains(m.ColId));
            }


            List<int> meridlist = new List<int>();
            if (!string.IsNullOrEmpty(MerchantIds))
            {
                // Each merchant id is parsed as an integer. A non-numeric or empty piece throws
                // FormatException before any query runs.
                List<string> MerchantIdlist = MerchantIds.Split(',', StringSplitOptions.None).ToList();

                foreach (string s in MerchantIdlist)
                {
                    meridlist.Add(int.Parse(s));
                }

                list = list.Where(m => meridlist.Contains(m.MerchantId));
            }
            list = list.OrderByDescending(m => m.Id);


            // The query runs only here, when ToList sends the combined filters and ordering to the
            // database.
            foreach (Products preSaleActivity in list.ToList())
            {
                Dictionary<string, object> data1 = new Dictionary<string, object>();
                data1.Add("title", preSaleActivity.ProductName);
                data1.Add("value", preSaleActivity.Id);
                data.Add(data1);
            }

            return data;

        }







        /*设置redis状态 当前后台是写数据库，所以模块内更新redis*/
        /*
           * Id 需要增加或更新的数据Id
           * All 是否全体更新
        */
        private void SetRedis(int Id, bool All)
        {

            /* 前端首页列表缓存 开始 */
            if (All)
            {
                // Clears the cached list key shared by the front end. Writes call this with All
                // true.
                RedisDbconn.Instance.Clear("ProductsList");

                // Reads visible products (Status above zero) ordered by Sort and then Id, both
                // highest first.
                var list = db.Products
                    .Select(m => new
                    {
                        m.Id,
                        m.Status,
                        m.Sort
                    })
                    .Where(m => m.Status > 0)
                    .OrderByDescending(m => m.Sort)
                    .ThenByDescending(m => m.Id)
                    .ToList();
            }
            /* 前端首页列表缓存 结束 */



            /* 前端详情页列表缓存 开始 */
            if (Id > 0)
            {
                Products model = db.Products.FirstOrDefault(m => m.Id == Id);

                // If the row no longer exists, no detail keys are cleared.
                if (model != null)
                {
                    RedisDbconn.Instance.Clear("Products:" + Id.ToString());
                    RedisDbconn.Instance.Clear("ProductNormItem:" + Id.ToString());
                    RedisDbconn.Instance.Clear("ProductNorms:" + Id.ToString());

                    // Each spec row of the product has its own key, so they are loaded by
                    // ProductId and cleared one by one after the product-level keys.
                    List<ProductNorm> productNormList = db.ProductNorm.Where(m => m.ProductId == Id).ToList();
                    foreach (ProductNorm productNorm in productNormList)
                    {
                        RedisDbconn.Instance.Clear("ProductNorm:" + productNorm.Id.ToString());
                    }

                }
            }

            /* 前端详情页列表缓存 结束 */

        }

    }
}

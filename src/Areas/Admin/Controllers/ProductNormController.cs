/*
 * Admin actions for product specification data. Most list, add, delete, status and sort actions
 * hand dictionaries of column values to AdminContentOther and record each action with AddSysLog.
 * EditPost is the core. It rebuilds a product's specification groups and values as ProductNormItem
 * rows and its value combinations as ProductNorm rows from two posted JSON arrays. It also stores
 * both arrays on Products.NormJson, joined by "#cut#", which Edit later splits back apart for the
 * view.
 */
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using MySystem.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Linq;
using Library;
using System.Web;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ProductNormController: BaseController
    {
        /// <summary>
        /// Assigns a static connection string from the "SqlConnStr" app setting each time the
        /// controller is constructed, so every user of Library.OtherMySqlConn in the process shares
        /// the value.
        /// </summary>
        public ProductNormController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            //切换数据库到MySQL的连接
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        public IActionResult Index(ProductNorm data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string kw = "";
            // JavaScriptStringEncode escapes quotes and backslashes so the value can sit inside
            // the double-quoted literal built here.
            kw += "ColName:\""+HttpUtility.JavaScriptStringEncode(data.ColName)+"\",";

            if (!string.IsNullOrEmpty(kw)) {
                kw = kw.TrimEnd(',');
                kw = ", where: {" + kw + "}";
            }
            ViewBag.Condition = kw;
            return View();
        }

        /// <summary>
        /// Defaults to page 1 with 30 rows. The fixed filter map, the "Id desc" order and the
        /// paging are passed to AdminContentOther.IndexData, and its dictionary is returned
        /// unchanged as JSON.
        /// </summary>
        public JsonResult IndexData(ProductNorm data,int page = 1, int limit = 30)
        {
            Dictionary<string, string> temp_where = new Dictionary<string, string>();
            temp_where.Add("ColName", "2");
            Dictionary<string,object> list = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductNorm", temp_where ,"Id desc", "False", page, limit);
            return Json(list);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(ProductNorm data)
        {
            // Keys are column names of the ProductNorm table; the whole dictionary goes to
            // AdminContentOther.Add as one row.
            Dictionary<string,object> temp_add = new Dictionary<string, object>();
            temp_add.Add("ColName", data.ColName);
            temp_add.Add("IdList", data.IdList);
            temp_add.Add("Price", data.Price);
            temp_add.Add("Integral", data.Integral);
            temp_add.Add("UserPrice", data.UserPrice);
            temp_add.Add("UserIntegral", data.UserIntegral);
            temp_add.Add("Stock", data.Stock);
            temp_add.Add("BuyCount", data.BuyCount);   
            temp_add.Add("CostPrice", data.CostPrice);
            temp_add.Add("Code", data.Code);
            temp_add.Add("LimitCount", data.LimitCount);
            temp_add.Add("SeoTitle", data.SeoTitle);
            temp_add.Add("SeoKeyword", data.SeoKeyword);
            temp_add.Add("SeoDescription", data.SeoDescription);


            int max_code = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("ProductNorm", temp_add, 0, true);
            AddSysLog(data.Id.ToString(), "ProductNorm", "add");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// NormJson holds "ItemList#cut#DetailList". When the product is missing or the field is
        /// empty, both halves default to empty JSON arrays.
        /// </summary>
        public IActionResult Edit(string right, int Id,string MerchantId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.Id = Id.ToString();
            ViewBag.MerchantId = MerchantId;

            string norm_data = "[]#cut#[]";
            Products products = db.Products.FirstOrDefault(m=> m.Id == Id);
            if (products != null) {
                if (!string.IsNullOrEmpty(products.NormJson))
                {
                    norm_data = products.NormJson;
                }
            }
            // StringSplitOptions.None keeps empty segments, so a value written by EditPost splits
            // into exactly two parts, unless one part itself contains "#cut#".
            string[] nums = norm_data.Split(new string[] { "#cut#" }, StringSplitOptions.None);

            ViewBag.ItemList = nums[0];
            ViewBag.DetailList = nums[1];
            return View();
        }

        /// <summary>
        /// ItemList is an array of groups shaped {name, vallist:[{name}]}. DetailList is an array
        /// of combinations, each with a title array of value names and its price, stock and limit
        /// fields. MerchantId and Id scope every lookup below.
        /// </summary>
        [HttpPost]
        public string EditPost(string ItemList,string DetailList,int Id,int MerchantId)
        {
            var products = db.Products.FirstOrDefault(m => m.Id == Id);

            if (products != null)
            {

                // Every ProductNormItem of this product is removed and saved first. After that,
                // the lookups in the loops only find rows created earlier in this same call, so a
                // group or value name repeated in ItemList reuses its row instead of adding a
                // second one.
                var pnitem_list = db.ProductNormItem.Where(m => m.ProductId == Id);
                foreach (ProductNormItem pn_temp in pnitem_list) {
                    db.ProductNormItem.Remove(pn_temp);
                }
                db.SaveChanges();

                products.NormJson = ItemList + "#cut#" + DetailList;


                var dic = new Dictionary<string, string>();

                JsonData json = JsonMapper.ToObject(ItemList);

                for (int i = 0; i < json.Count; i++)
                {
                    JsonData item_val = json[i];
                    string name = item_val["name"].ToString();
                    // A group row is matched by ParentId 0. A newly added group leaves ParentId at
                    // its default value.
                    ProductNormItem add = db.ProductNormItem.FirstOrDefault(m => m.ColName.Equals(name) &&
                    m.MerchantId.Equals(MerchantId) &&
                    m.ProductId.Equals(Id) && m.ParentId.Equals(0));
                    if (add == null) {
                        add = (db.ProductNormItem.Add(new ProductNormItem()
                        {
                            CreateDate = DateTime.Now,
                            UpdateDate = DateTime.Now,
                            ColName = name,
                            MerchantId = MerchantId,
                            ProductId = Id
                        }).Entity);
                        // Saving at once gives add.Id its stored key, which the group's values
                        // then use as their ParentId.
                        db.SaveChanges();
                    }

                    JsonData json2 = item_val["vallist"];

                    for (int j = 0;j < json2.Count; j++)
                    {
                        JsonData item_val2 = json2[j];
                        string subname = item_val2["name"].ToString();
                        ProductNormItem pni = db.ProductNormItem.FirstOrDefault(m => m.ColName.Equals(subname) &&
                        m.MerchantId.Equals(MerchantId) &&
                        m.ProductId.Equals(Id) && m.ParentId.Equals(add.Id));
                        if (pni == null) {
                            pni = (db.ProductNormItem.Add(new ProductNormItem()
                            {
                                CreateDate = DateTime.Now,
                                UpdateDate = DateTime.Now,
                                ColName = subname,
                                MerchantId = MerchantId,
                                ProductId = Id,
                                ParentId = add.Id
                            }).Entity);
                            // Saved immediately so that pni.Id, recorded in dic below, is the
                            // stored key.
                            db.SaveChanges();
                        }
                        // Keyed by value name alone, so when the same value name appears in two
                        // groups, or twice in one group, the later Id replaces the earlier one.
                        dic[subname] = pni.Id.ToString();

                    }

                }

                string idstr = "";


                JsonData json3 = JsonMapper.ToObject(DetailList);
                
                for (int i = 0; i < json3.Count; i++)
                {
                    // Each title entry names one value. For example, titles Red and XL, with dic
                    // mapping Red→5 and XL→9, give IdList "5,9" and ColName "Red,XL". Every title
                    // name must appear as a value in ItemList, or the dic lookup throws
                    // KeyNotFoundException.
                    JsonData title = json3[i]["title"];
                    string detailid = "";
                    string namelist = "";
                    for (int j = 0; j < title.Count; j++)
                    {
                        string tname = title[j]["name"].ToString();
                        detailid += dic[tname] + ",";
                        namelist += tname + ",";
                    }
                    // Each numeric field passes through Library.function.CheckNum or CheckInt
                    // before parsing. Whatever those return must parse, or the whole action throws
                    // partway through, after the earlier saves have already been committed.
                    decimal temp_price = decimal.Parse(Library.function.CheckNum(json3[i]["price"].ToString()));
                    decimal temp_inter = decimal.Parse(Library.function.CheckNum(json3[i]["integral"].ToString()));
                    decimal temp_user_price = decimal.Parse(Library.function.CheckNum(json3[i]["userprice"].ToString()));
                    decimal temp_user_inter = decimal.Parse(Library.function.CheckNum(json3[i]["userintegral"].ToString()));
                    int temp_stock = int.Parse(Library.function.CheckInt(json3[i]["stock"].ToString()));
                    string temp_code = json3[i]["code"].ToString();
                    decimal temp_cost_price = decimal.Parse(Library.function.CheckNum(json3[i]["costprice"].ToString()));
                    int temp_limit = int.Parse(Library.function.CheckInt(json3[i]["limitcount"].ToString()));

                    detailid = detailid.TrimEnd(',');
                    namelist = namelist.TrimEnd(',');
                    // Combinations are matched by merchant, product and the joined name list. An
                    // existing combination therefore keeps its Id and is updated in place, while a
                    // changed name list counts as a new combination.
                    ProductNorm product_norm = db.ProductNorm.FirstOrDefault(m => m.MerchantId.Equals(MerchantId) && m.ProductId.Equals(Id) && m.ColName.Equals(namelist));
                    if (product_norm == null) {
                        
                        product_norm = (db.ProductNorm.Add(new ProductNorm {
                            CreateDate=DateTime.Now,
                            UpdateDate=DateTime.Now,
                            ProductId=Id,
                            MerchantId=MerchantId,
                            ColName=namelist,
                            IdList=detailid,
                            Price=temp_price,
                            Integral= temp_inter,
                            UserPrice= temp_user_price,
                            UserIntegral= temp_user_inter,
                            Stock= temp_stock,
                            CostPrice= temp_cost_price,
                            Code=temp_code,
                            LimitCount = temp_limit
                        }).Entity);
                        // Saved at once so product_norm.Id is available for the log entry and for
                        // idstr.
                        db.SaveChanges();
                        AddSysLog(product_norm.Id, "ProductNorm", "add");
                    } else
                    {
                        // Edits to an existing row are only written by the SaveChanges after the
                        // loop.
                        product_norm.Price = temp_price;
                        product_norm.Integral = temp_inter;
                        product_norm.UserPrice = temp_user_price;
                        product_norm.UserIntegral = temp_user_inter;
                        product_norm.Stock = temp_stock;
                        product_norm.CostPrice = temp_cost_price;
                        product_norm.Code = temp_code;
                        product_norm.LimitCount = temp_limit;
                        product_norm.IdList = detailid;

                        AddSysLog(product_norm.Id, "ProductNorm", "update");
                    }
                   // Collects the Id of every combination kept or created in this post, in
                   // DetailList order.
                   idstr += product_norm.Id.ToString()+",";
                }
                
                products.NormIds = idstr.TrimEnd(',');
                db.SaveChanges();

                // Removes this product's ProductNorm rows that the post did not keep. When
                // DetailList is empty, NormIds becomes empty and this block is skipped, so no
                // combination rows are removed.
                if (!string.IsNullOrEmpty(products.NormIds))
                {
                    List<int> nid_list = new List<int>();
                    string[] nids = products.NormIds.Split(',');
                    foreach (string na in nids)
                    {
                        nid_list.Add(int.Parse(na));
                    }

                    // The stale set is chosen by ProductId alone, not by MerchantId.
                    var nids2 = db.ProductNorm.Select(m=> new { Id = m.Id, ProductId = m.ProductId }).Where(m => m.ProductId.Equals(Id) && !nid_list.Contains(m.Id)).ToList();

                    foreach (var eidt in nids2)
                    {
                        var del_temp = db.ProductNorm.FirstOrDefault(m => m.Id.Equals(eidt.Id));
                        if (del_temp != null)
                        {
                            db.ProductNorm.Remove(del_temp);
                        }
                    }
                    db.SaveChanges();
                }

            }
            // Returns "success" even when no product has the given Id and nothing was changed.
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list, e.g. "3,7" deletes rows 3 and 7 one at a time. One log
        /// entry covers the whole string before the loop. A non-numeric or empty part makes
        /// int.Parse throw after the earlier parts were already handed to Delete.
        /// </summary>
        public string Delete(string Id)
        {
            string[] dids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "ProductNorm", "del");
            foreach (var dId in dids)
            {
                int eId = int.Parse(dId);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("ProductNorm", eId);  
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status to 1 for each Id in the comma-separated list, with the same logging and
        /// parsing behaviour as Delete.
        /// </summary>
        public string Open(string Id)
        {
            string[] dids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "ProductNorm", "open");
            foreach (var dId in dids)
            {
                int eId = int.Parse(dId);

                Dictionary<string,object> temp_update = new Dictionary<string, object>();
                temp_update.Add("Status",1);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductNorm",temp_update,eId);
                
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Mirror of Open that sets Status to 0.
        /// </summary>
        public string Close(string Id)
        {
            string[] dids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "ProductNorm", "close");
            foreach (var dId in dids)
            {
                int eId = int.Parse(dId);

                Dictionary<string,object> temp_update = new Dictionary<string, object>();
                temp_update.Add("Status",0);

                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("ProductNorm",temp_update,eId);
                
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value and the row Id to AdminContentOther.Sort, then logs the Id.
        /// </summary>
        public string Sort(int Id,int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("ProductNorm", Sort,Id);
            AddSysLog(Id.ToString(), "ProductNorm", "sort");
            return "success";
        }

        /// <summary>
        /// The posted text is URL-decoded and parsed as a JSON array. Element 0 is skipped, and for
        /// each later element one ProductNorm with CreateDate and UpdateDate set is added and saved
        /// individually.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData jarr = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < jarr.Count; i++)
            {
                JsonData arr = jarr[i];
                db.ProductNorm.Add(new ProductNorm {  CreateDate = DateTime.Now,UpdateDate = DateTime.Now });
                db.SaveChanges();
            }
            AddSysLog("0", "ProductNorm", "Import");
            return "success";
        }

        /// <summary>
        /// Fetches page 1 with up to 20000 rows using the same filter map and order as IndexData.
        /// Info carries a file name stamped with the current local time.
        /// </summary>
        public JsonResult ExportExcel(ProductNorm data)
        {
            Dictionary<string, string> temp_where = new Dictionary<string, string>();
            temp_where.Add("ColName", "2");
            Dictionary<string,object> list = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("ProductNorm", temp_where ,"Id desc", "False", 1, 20000, "", "", false);
            // The as cast yields null if the "data" entry is not a list of dictionaries, and that
            // null is then sent as Obj.
            List<Dictionary<string,object>> exceldata = list["data"] as List<Dictionary<string,object>>;
            
            var excelobj = new Dictionary<string,object>();
            excelobj.Add("Status","1");
            excelobj.Add("Info","Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            excelobj.Add("Obj",exceldata);

            var fieldvalue = new Dictionary<string,object>();
            //表格标题列的

            excelobj.Add("Fields", fieldvalue);

            AddSysLog("0", "ProductNorm", "ExportExcel");
            return Json(excelobj);
        }

        public JsonResult GetTemplate(int MerchantId)
        {
            // Returns all templates of one merchant, with the highest Sort first and Id descending
            // among equal Sort values.
            var list = db.ProductNormTemp.Where(m=> m.MerchantId.Equals(MerchantId)).OrderByDescending(m=> m.Sort).ThenByDescending(m=> m.Id).ToList();
            return Json(list);
        }

        public JsonResult GetTemplateDetail(int Id)
        {
            // Falls back to a new ProductNormTemp, so the client always receives an object even
            // when no template has this Id.
            var list = db.ProductNormTemp.FirstOrDefault(m => m.Id.Equals(Id))??new ProductNormTemp();
            return Json(list);
        }
    }
}

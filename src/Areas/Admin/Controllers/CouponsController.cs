/*
 * Serves the admin pages for coupons: a list page and the JSON feed behind it, create and edit
 * forms, batch open, close and delete, a sort order, and Excel import and export. Most reads and
 * writes go through Library.AdminContentOther for the "Coupons" table. Import is different: it
 * adds entities through db directly. Every action that changes data, and the export, also calls
 * AddSysLog. IndexData turns stored codes into display labels. ExportExcel keeps the raw values
 * and labels each column with the same header text that Import reads back, so an exported sheet
 * can be imported again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Hosting;



namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class CouponsController : BaseController
    {

        public CouponsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // Library.OtherMySqlConn.connstr is static, so this assignment runs on every request
            // that builds the controller. It also sets the connection string for all other code
            // that reads that field.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }






        /// <summary>
        /// Builds a JavaScript object-literal fragment from the bound query values and puts it in
        /// ViewBag.Condition for the list view. Every filter field is always included, even when
        /// its value is empty.
        /// </summary>
        public IActionResult Index(MySystem.Models.Coupons data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            string condition = "";
            // JavaScriptStringEncode escapes quotes and backslashes, so a typed name stays inside
            // the double-quoted literal.
            condition += "Name:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.Name) + "\",";
            condition += "IsNewUser:\"" + data.IsNewUser.ToString() + "\",";
            condition += "IsPublic:\"" + data.IsPublic.ToString() + "\",";
            condition += "Kind:\"" + data.Kind.ToString() + "\",";
            condition += "MerchantId:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.MerchantId) + "\",";
            condition += "ProductColId:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.ProductColId) + "\",";
            condition += "ProductId:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.ProductId) + "\",";
            condition += "UserMaxLevel:\"" + data.UserMaxLevel.ToString() + "\",";
            condition += "UserMinLevel:\"" + data.UserMinLevel.ToString() + "\",";
            condition += "IsRepeat:\"" + data.IsRepeat.ToString() + "\",";
            condition += "RepeatType:\"" + data.RepeatType.ToString() + "\",";
            condition += "IsReUse:\"" + data.IsReUse.ToString() + "\",";


            // Every line above appends text, so this branch always runs. For example, with only
            // Name "a" bound, the result starts `, where: {Name:"a",IsNewUser:"` and ends with
            // `IsReUse:""}`, with the trailing comma removed.
            if (!string.IsNullOrEmpty(condition))
            {
                condition = condition.TrimEnd(',');
                condition = ", where: {" + condition + "}";
            }
            ViewBag.Condition = condition;
            return View();
        }

        /// <summary>
        /// Returns one page of coupons, newest Id first, with raw column values replaced by display
        /// text for the grid. The page and limit values pass straight through to
        /// AdminContentOther.IndexData.
        /// </summary>
        public JsonResult IndexData(MySystem.Models.Coupons data, int page = 1, int limit = 30)
        {
            // Each lookup table is loaded once, before the row loop, so the per-row name lookups
            // below don't query again for every row.
            Dictionary<string, string> merchantsDic = new MerchantDictionary().getMerchantsDic();

            Dictionary<string, string> collectionDictionary = new DictionaryClass().getColDic("");
            Dictionary<string, string> productsDic = new ProductDictionary().getProductsDic();



            Dictionary<string, string> userLevelSet = new UserDictionary().getUserLevelSet();

            // Field name to filter code map handed to IndexData. The codes are interpreted inside
            // AdminContentOther, and ExportExcel uses the same map.
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("Name", "2");
            fields.Add("CreateDate", "3");
            fields.Add("IsNewUser", "1");
            fields.Add("IsPublic", "1");
            fields.Add("Kind", "1");
            fields.Add("MerchantId", "2");
            fields.Add("ProductColId", "1");
            fields.Add("ProductId", "1");
            fields.Add("UserMaxLevel", "1");
            fields.Add("UserMinLevel", "1");
            fields.Add("IsRepeat", "1");
            fields.Add("RepeatType", "1");
            fields.Add("IsReUse", "1");

            Dictionary<string, object> returnInfo = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("Coupons", fields, "Id desc", "False", page, limit);
            // The "data" entry is cast to a row list and changed in place, so returnInfo
            // serialises the translated values.
            List<Dictionary<string, object>> listInfo = returnInfo["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> dc in listInfo)
            {
                // A flag of 1 becomes 是 (yes) and any other value becomes 否 (no).
                dc["IsPublic"] = (dc["IsPublic"].ToString() == "1" ? "是" : "否");
                //修改状态
                dc["Status"] = (dc["Status"].ToString() == "1" ? "正常" : "关闭");
                //修改商家
                dc["MerchantId"] = new DictionaryClass().getDictionaryNamesByKeys(merchantsDic, dc["MerchantId"].ToString());
                //修改商品分类
                dc["ProductColId"] = new DictionaryClass().getDictionaryNameByKey(collectionDictionary, dc["ProductColId"].ToString());
                //修改商品
                dc["ProductId"] = new DictionaryClass().getDictionaryNameByKey(productsDic, dc["ProductId"].ToString());
                //修改创客最高等级
                dc["UserMaxLevel"] = new DictionaryClass().getDictionaryNameByKey(userLevelSet, dc["UserMaxLevel"].ToString());
                //修改创客最低等级
                dc["UserMinLevel"] = new DictionaryClass().getDictionaryNameByKey(userLevelSet, dc["UserMinLevel"].ToString());


                // Coupon kinds 1 to 5 get a type label. Any other code is left as the raw number.
                string kind = dc["Kind"].ToString();
                if (kind == "1")
                {
                    dc["Kind"] = "现金抵扣券";
                }
                else if (kind == "2")
                {
                    dc["Kind"] = "满减券";
                }
                else if (kind == "3")
                {
                    dc["Kind"] = "满折券";
                }
                else if (kind == "4")
                {
                    dc["Kind"] = "折扣券";
                }
                else if (kind == "5")
                {
                    dc["Kind"] = "运费券";
                }
            }
            return Json(returnInfo);
        }
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// Copies the posted fields into a column-to-value map. Id and the timestamps are not
        /// included, and AdminContentOther.Add stores the map as a new Coupons row. The action
        /// returns "success" whenever no exception is thrown.
        /// </summary>
        [HttpPost]
        public string Add(MySystem.Models.Coupons data)
        {
            Dictionary<string, object> dc = new Dictionary<string, object>();

            dc.Add("Name", data.Name);
            dc.Add("Explanation", data.Explanation);
            dc.Add("IsNewUser", data.IsNewUser);
            dc.Add("IsPublic", data.IsPublic);
            dc.Add("Stock", data.Stock);
            dc.Add("Kind", data.Kind);
            dc.Add("MerchantId", data.MerchantId);
            dc.Add("ProductColId", data.ProductColId);
            dc.Add("ProductId", data.ProductId);
            dc.Add("UserMaxLevel", data.UserMaxLevel);
            dc.Add("UserMinLevel", data.UserMinLevel);
            dc.Add("UseStartDate", data.UseStartDate);
            dc.Add("UseEndDate", data.UseEndDate);
            dc.Add("IsRepeat", data.IsRepeat);
            dc.Add("RepeatType", data.RepeatType);
            dc.Add("RepeatCondition", data.RepeatCondition);
            dc.Add("IsReUse", data.IsReUse);
            dc.Add("PublicStartDate", data.PublicStartDate);
            dc.Add("PublicEndDate", data.PublicEndDate);
            dc.Add("PublicMax", data.PublicMax);
            dc.Add("PublicMaxByDay", data.PublicMaxByDay);
            dc.Add("IsSuperpose", data.IsSuperpose);
            dc.Add("AndPromotion", data.AndPromotion);
            dc.Add("FullReduceMoney", data.FullReduceMoney);
            dc.Add("FullReduceData", data.FullReduceData);
            dc.Add("ExpireStartDate", data.ExpireStartDate);
            dc.Add("ExpireEndDate", data.ExpireEndDate);
            dc.Add("SeoTitle", data.SeoTitle);
            dc.Add("SeoKeyword", data.SeoKeyword);
            dc.Add("SeoDescription", data.SeoDescription);

            int Id = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("Coupons", dc, 0, true);
            // Logs data.Id from the posted model. The Id returned by Add on the line above is not
            // used here.
            AddSysLog(data.Id.ToString(), "Coupons", "add");
            db.SaveChanges();
            return "success";

        }




        /// <summary>
        /// With no Id, or an Id that matches no row, the view gets a new empty Coupons, so the form
        /// renders blank instead of failing.
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            MySystem.Models.Coupons data = db.Coupons.Where(m => m.Id == Id).FirstOrDefault() ?? new MySystem.Models.Coupons();
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// Writes the same column set as Add onto the existing row data.Id through
        /// AdminContentOther.Edit. Fields not in the map are left as they are.
        /// </summary>
        [HttpPost]
        public string Edit(MySystem.Models.Coupons data)
        {
            Dictionary<string, object> dc = new Dictionary<string, object>();

            dc.Add("Name", data.Name);
            dc.Add("Explanation", data.Explanation);
            dc.Add("IsNewUser", data.IsNewUser);
            dc.Add("IsPublic", data.IsPublic);
            dc.Add("Stock", data.Stock);
            dc.Add("Kind", data.Kind);
            dc.Add("MerchantId", data.MerchantId);
            dc.Add("ProductColId", data.ProductColId);
            dc.Add("ProductId", data.ProductId);
            dc.Add("UserMaxLevel", data.UserMaxLevel);
            dc.Add("UserMinLevel", data.UserMinLevel);
            dc.Add("UseStartDate", data.UseStartDate);
            dc.Add("UseEndDate", data.UseEndDate);
            dc.Add("IsRepeat", data.IsRepeat);
            dc.Add("RepeatType", data.RepeatType);
            dc.Add("RepeatCondition", data.RepeatCondition);
            dc.Add("IsReUse", data.IsReUse);
            dc.Add("PublicStartDate", data.PublicStartDate);
            dc.Add("PublicEndDate", data.PublicEndDate);
            dc.Add("PublicMax", data.PublicMax);
            dc.Add("PublicMaxByDay", data.PublicMaxByDay);
            dc.Add("IsSuperpose", data.IsSuperpose);
            dc.Add("AndPromotion", data.AndPromotion);
            dc.Add("FullReduceMoney", data.FullReduceMoney);
            dc.Add("FullReduceData", data.FullReduceData);
            dc.Add("ExpireStartDate", data.ExpireStartDate);
            dc.Add("ExpireEndDate", data.ExpireEndDate);
            dc.Add("SeoTitle", data.SeoTitle);
            dc.Add("SeoKeyword", data.SeoKeyword);
            dc.Add("SeoDescription", data.SeoDescription);

            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("Coupons", dc, data.Id);
            AddSysLog(data.Id.ToString(), "Coupons", "update");
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// Id is a comma-separated list, such as "3,7", and each entry is deleted one at a time.
        /// The log entry records the whole string once, before any delete runs.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ids = Id.Split(',');

            AddSysLog(Id, "Coupons", "del");
            foreach (string item in ids)
            {
                // int.Parse throws on an empty or non-numeric entry. For "3,", id 3 has already
                // been passed to Delete when the empty second entry throws.
                int itemId = int.Parse(item);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("Coupons", itemId);
            }
            db.SaveChanges();
            return "success";
        }




        /// <summary>
        /// Sets Status to 1 for each comma-separated id, which IndexData shows as 正常. Parsing
        /// behaves the same as in Delete.
        /// </summary>
        public string Open(string Id)
        {

            string[] ids = Id.Split(',');

            AddSysLog(Id, "Coupons", "open");
            foreach (string item in ids)
            {
                int itemId = int.Parse(item);
                Dictionary<string, object> dc = new Dictionary<string, object>();
                dc.Add("Status", 1);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("Coupons", dc, itemId);
            }
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// Sets Status to 0 for each id, which IndexData shows as 关闭, because any status other than
        /// 1 maps to that label.
        /// </summary>
        public string Close(string Id)
        {
            string[] ids = Id.Split(',');

            AddSysLog(Id, "Coupons", "close");
            foreach (string item in ids)
            {
                int itemId = int.Parse(item);
                Dictionary<string, object> dc = new Dictionary<string, object>();
                dc.Add("Status", 0);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("Coupons", dc, itemId);

            }

            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Passes the new sort value for one row to AdminContentOther.Sort. Unlike the other write
        /// actions, it does not call db.SaveChanges afterwards.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("Coupons", Sort, Id);
            AddSysLog(Id.ToString(), "Coupons", "sort");
            return "success";

        }

        /// <summary>
        /// ExcelData arrives URL-encoded and must decode to a JSON array of row objects. Their keys
        /// are the Chinese header texts that ExportExcel puts in its Fields map.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);

            LitJson.JsonData ld = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so element 0 of the array is never imported.
            for (int j = 1; j < ld.Count; j++)
            {
                LitJson.JsonData jd = ld[j];
                var tmpName = jd["名称"].ToString();
                var tmpExplanation = jd["说明"].ToString();
                // Flag columns are parsed as ulong and level, kind and count columns as int. A
                // blank or text cell throws, so every cell in these columns must hold a plain
                // number.
                var tmpIsNewUser = ulong.Parse(jd["新创客使用"].ToString());
                var tmpIsPublic = ulong.Parse(jd["是否公开领取"].ToString());
                var tmpStock = decimal.Parse(jd["库存"].ToString());
                var tmpKind = int.Parse(jd["优惠券类型"].ToString());
                var tmpMerchantId = jd["商家"].ToString();
                var tmpProductColId = jd["商品分类"].ToString();
                var tmpProductId = jd["商品"].ToString();
                var tmpUserMaxLevel = int.Parse(jd["创客最高等级"].ToString());
                var tmpUserMinLevel = int.Parse(jd["创客最低等级"].ToString());
                // Date cells are kept as strings here and parsed with DateTime.Parse in the
                // current culture when the entity is built below.
                var tmpUseStartDate = jd["开始使用时间"].ToString();
                var tmpUseEndDate = jd["结束使用时间"].ToString();
                var tmpIsRepeat = ulong.Parse(jd["是否重复"].ToString());
                var tmpRepeatType = int.Parse(jd["重复类型"].ToString());
                var tmpIsReUse = ulong.Parse(jd["是否一次性使用"].ToString());
                var tmpPublicStartDate = jd["公开领取开始时间"].ToString();
                var tmpPublicEndDate = jd["公开领取结束时间"].ToString();
                var tmpPublicMax = int.Parse(jd["公开每人领取数量"].ToString());
                var tmpPublicMaxByDay = int.Parse(jd["公开每人每天领取数量"].ToString());
                var tmpIsSuperpose = ulong.Parse(jd["是否叠加使用"].ToString());
                var tmpAndPromotion = ulong.Parse(jd["是否与促销活动同时使用"].ToString());
                var tmpFullReduceMoney = decimal.Parse(jd["满多少可用"].ToString());
                var tmpFullReduceData = decimal.Parse(jd["满减数据"].ToString());
                var tmpExpireStartDate = jd["过期开始时间"].ToString();
                var tmpExpireEndDate = jd["过期结束时间"].ToString();
                // Each row becomes a new Coupons entity with CreateDate and UpdateDate set to the
                // current time. Id is left for the database to assign.
                db.Coupons.Add(new MySystem.Models.Coupons()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    Name = tmpName,
                    Explanation = tmpExplanation,
                    IsNewUser = tmpIsNewUser,
                    IsPublic = tmpIsPublic,
                    Stock = tmpStock,
                    Kind = tmpKind,
                    MerchantId = tmpMerchantId,
                    ProductColId = tmpProductColId,
                    ProductId = tmpProductId,
                    UserMaxLevel = tmpUserMaxLevel,
                    UserMinLevel = tmpUserMinLevel,
                    UseStartDate = DateTime.Parse(tmpUseStartDate),
                    UseEndDate = DateTime.Parse(tmpUseEndDate),
                    IsRepeat = tmpIsRepeat,
                    RepeatType = tmpRepeatType,
                    IsReUse = tmpIsReUse,
                    PublicStartDate = DateTime.Parse(tmpPublicStartDate),
                    PublicEndDate = DateTime.Parse(tmpPublicEndDate),
                    PublicMax = tmpPublicMax,
                    PublicMaxByDay = tmpPublicMaxByDay,
                    IsSuperpose = tmpIsSuperpose,
                    AndPromotion = tmpAndPromotion,
                    FullReduceMoney = tmpFullReduceMoney,
                    FullReduceData = tmpFullReduceData,
                    ExpireStartDate = DateTime.Parse(tmpExpireStartDate),
                    ExpireEndDate = DateTime.Parse(tmpExpireEndDate),

                });
                // Each row is saved on its own. If row 5 fails to parse, rows 1 to 4 are already
                // stored and later rows are not read.
                db.SaveChanges();
            }
            // One log entry covers the whole import, using "0" as its record id.
            AddSysLog("0", "Coupons", "Import");
            return "success";
        }

        /// <summary>
        /// Returns rows plus column headers as JSON, and the client builds the spreadsheet from
        /// them. Values are not translated as in IndexData, so kinds, flags and levels stay numeric
        /// and Import can parse them again.
        /// </summary>
        public JsonResult ExportExcel(MySystem.Models.Coupons data)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("Name", "2");
            fields.Add("CreateDate", "3");
            fields.Add("IsNewUser", "1");
            fields.Add("IsPublic", "1");
            fields.Add("Kind", "1");
            fields.Add("MerchantId", "2");
            fields.Add("ProductColId", "1");
            fields.Add("ProductId", "1");
            fields.Add("UserMaxLevel", "1");
            fields.Add("UserMinLevel", "1");
            fields.Add("IsRepeat", "1");
            fields.Add("RepeatType", "1");
            fields.Add("IsReUse", "1");

            // Reads page 1 with a limit of 20000, so at most 20000 coupons are exported. The
            // comma-separated list sets which columns each row dict carries.
            Dictionary<string, object> returnInfo = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("Coupons", fields, "Id desc", "False", 1, 20000, "", "Name,Explanation,IsNewUser,IsPublic,Stock,Kind,MerchantId,ProductColId,ProductId,UserMaxLevel,UserMinLevel,UseStartDate,UseEndDate,IsRepeat,RepeatType,IsReUse,PublicStartDate,PublicEndDate,PublicMax,PublicMaxByDay,IsSuperpose,AndPromotion,FullReduceMoney,FullReduceData,ExpireStartDate,ExpireEndDate", false);
            List<Dictionary<string, object>> listInfo = returnInfo["data"] as List<Dictionary<string, object>>;
            Dictionary<string, object> retDc = new Dictionary<string, object>();

            retDc.Add("Status", "1");
            // The file name comes from the current local time, formatted with a literal T between
            // date and time.
            retDc.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            retDc.Add("Obj", listInfo);

            // Maps each column to its sheet header. Import reads these same header strings as JSON
            // keys, so renaming one here also breaks importing files exported with the new name.
            Dictionary<string, object> retDc1 = new Dictionary<string, object>();
            retDc1.Add("Name", "名称");
            retDc1.Add("Explanation", "说明");
            retDc1.Add("IsNewUser", "新创客使用");
            retDc1.Add("IsPublic", "是否公开领取");
            retDc1.Add("Stock", "库存");
            retDc1.Add("Kind", "优惠券类型");
            retDc1.Add("MerchantId", "商家");
            retDc1.Add("ProductColId", "商品分类");
            retDc1.Add("ProductId", "商品");
            retDc1.Add("UserMaxLevel", "创客最高等级");
            retDc1.Add("UserMinLevel", "创客最低等级");
            retDc1.Add("UseStartDate", "开始使用时间");
            retDc1.Add("UseEndDate", "结束使用时间");
            retDc1.Add("IsRepeat", "是否重复");
            retDc1.Add("RepeatType", "重复类型");
            retDc1.Add("IsReUse", "是否一次性使用");
            retDc1.Add("PublicStartDate", "公开领取开始时间");
            retDc1.Add("PublicEndDate", "公开领取结束时间");
            retDc1.Add("PublicMax", "公开每人领取数量");
            retDc1.Add("PublicMaxByDay", "公开每人每天领取数量");
            retDc1.Add("IsSuperpose", "是否叠加使用");
            retDc1.Add("AndPromotion", "是否与促销活动同时使用");
            retDc1.Add("FullReduceMoney", "满多少可用");
            retDc1.Add("FullReduceData", "满减数据");
            retDc1.Add("ExpireStartDate", "过期开始时间");
            retDc1.Add("ExpireEndDate", "过期结束时间");
            retDc.Add("Fields", retDc1);

            AddSysLog("0", "Coupons", "ExportExcel");

            return Json(retDc);
        }

    }
}

/*
 * Serves the admin pages for UserProfitSet rows: list and export queries, add and edit forms,
 * status changes, sort order and a JSON import. Reads call AdminContentOther.IndexData with a SQL
 * filter string built from request values. Each returned row is then enriched in place with user
 * names from db.Users and readable labels for card type and support-period flag. Writes pass a
 * column-to-value dictionary to AdminContentOther Add, Edit or Sort, except Import, which adds
 * entities through db directly; every action except the two GET views and IndexData writes an
 * AddSysLog entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserProfitSetController : BaseController
    {
        public UserProfitSetController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // Every construction sets the connection string for the current request, so this
            // request's Library.OtherMySqlConn and AdminContentOther calls use that database;
            // other requests are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles every backslash and every single quote so the value can be placed between single
        /// quotes in the filter strings below; for example a'b becomes a''b.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Loads the lookup lists the list view needs; the filter arguments in data are not read
        /// here.
        /// </summary>
        public IActionResult Index(Models.UserProfitSet data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // Top-level users are those whose ParentUserId is 0.
            var TopUsers = db.Users.Where(m => m.ParentUserId == 0).ToList();
            ViewBag.TopUsers = TopUsers;
            var Brands = db.KqProducts.OrderBy(m=>m.Id).ToList();
            ViewBag.Brands = Brands;
            return View();
        }

        /// <summary>
        /// Returns one page of rows as JSON, with filters from MakerCode, RealName and
        /// CardTypeSelect and with each row's ids replaced or joined by display values.
        /// </summary>
        public JsonResult IndexData(Models.UserProfitSet data,string MakerCode,string RealName,string CardTypeSelect, int page = 1, int limit = 30)
        {
            // These field names and codes are passed to IndexData, whose handling of them lives in
            // AdminContentOther; ExportExcel sends the same set.
            Dictionary<string, string> OrderField_cant_empty = new Dictionary<string, string>();
            OrderField_cant_empty.Add("UpdateDate", "3");
            OrderField_cant_empty.Add("BrandId", "0");
            OrderField_cant_empty.Add("TopUserId", "0");
            // Rows with Status -1 are the ones Delete marks, so they never appear in the list;
            // each filter below adds another "and" clause.
            string Where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
                Where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            if (!string.IsNullOrEmpty(RealName))
                Where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            // A non-numeric CardTypeSelect is dropped silently, so "x" lists all card types
            // instead of failing.
            if (!string.IsNullOrEmpty(CardTypeSelect) && int.TryParse(CardTypeSelect, out int CardTypeValue))
                Where += " and CardType=" + CardTypeValue;
            // Page and limit default to 1 and 30; "Id desc" is the ordering handed to IndexData.
            var dic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserProfitSet", OrderField_cant_empty, "Id desc", "0", page, limit, Where);
            var data_list = dic["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> dic_tmp in data_list)
            {
                // The numeric BrandId is overwritten with the product info, so later code must not
                // parse this key again.
                dic_tmp["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dic_tmp["BrandId"].ToString()));
                int UserId = int.Parse(dic_tmp["UserId"].ToString());
                // A user id with no matching user gives an empty Users object, so MakerCode and
                // RealName come out null rather than throwing; each row runs two such queries.
                Models.Users UserInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Models.Users();
                dic_tmp["MakerCode"] = UserInfo.MakerCode;
                dic_tmp["RealName"] = UserInfo.RealName;
                int TopUserId = int.Parse(dic_tmp["TopUserId"].ToString());
                Models.Users TopUserInfo = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Models.Users();
                dic_tmp["TopMakerCode"] = TopUserInfo.MakerCode;
                dic_tmp["TopRealName"] = TopUserInfo.RealName;
                // Only 0 and 1 get labels; any other CardType value stays numeric in the output.
                int CardType = int.Parse(dic_tmp["CardType"].ToString());
                if (CardType == 0)
                    dic_tmp["CardType"] = "借记卡";
                if (CardType == 1)
                    dic_tmp["CardType"] = "贷记卡";
                // HelpFlag follows the same rule: 0 and 1 become labels, other values pass through
                // unchanged.
                int HelpFlag = int.Parse(dic_tmp["HelpFlag"].ToString());
                if (HelpFlag == 0)
                    dic_tmp["HelpFlag"] = "非扶持期";
                if (HelpFlag == 1)
                    dic_tmp["HelpFlag"] = "扶持期";
            }
            return Json(dic);
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Stores only BrandId and the three Seo fields; other posted properties of data are not
        /// written.
        /// </summary>
        [HttpPost]
        public string Add(Models.UserProfitSet data)
        {
            //执行添加操作
            Dictionary<string, object> InfoDic = new Dictionary<string, object>();
            InfoDic.Add("BrandId", data.BrandId);
            InfoDic.Add("SeoTitle", data.SeoTitle);
            InfoDic.Add("SeoKeyword", data.SeoKeyword);
            InfoDic.Add("SeoDescription", data.SeoDescription);
            int ID = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserProfitSet", InfoDic, 0);
            //添加系统操作记录
            AddSysLog(data.Id.ToString(), "UserProfitSet", "add");
            db.SaveChanges();
            //返回标识结果
            return "success";
        }

        public IActionResult Edit(string right,int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or missing Id yields an empty model, so the view renders a blank form.
            Models.UserProfitSet data = db.UserProfitSet.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.UserProfitSet();
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// Updates the same four columns as Add on the row with data.Id.
        /// </summary>
        [HttpPost]
        public string Edit(Models.UserProfitSet data)
        {
            //执行修改操作
            Dictionary<string, object> InfoDic = new Dictionary<string, object>();
            InfoDic.Add("BrandId", data.BrandId);
            InfoDic.Add("SeoTitle", data.SeoTitle);
            InfoDic.Add("SeoKeyword", data.SeoKeyword);
            InfoDic.Add("SeoDescription", data.SeoDescription);
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfitSet", InfoDic, data.Id);
            //添加系统操作记录
            AddSysLog(data.Id.ToString(), "UserProfitSet", "update");
            db.SaveChanges();
            //返回标识结果
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list such as "3,7"; each id is marked with Status -1 instead of
        /// being removed.
        /// </summary>
        public string Delete(string Id)
        {
            //需要执行ID数据处理
            string[] IDArr = Id.Split(',');
            //添加系统操作记录
            AddSysLog(Id, "UserProfitSet", "del");
            foreach (string IDvar in IDArr)
            {
                // int.Parse throws on an empty or non-numeric piece, as in "3,,7", and ids already
                // edited stay edited.
                int ID = int.Parse(IDvar);
                Dictionary<string, object> InfoDic = new Dictionary<string, object>();
                InfoDic.Add("Status", -1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfitSet", InfoDic, ID);
            }
            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            //需要执行ID数据处理
            string[] IDArr = Id.Split(',');
            //添加系统操作记录
            AddSysLog(Id, "UserProfitSet", "open");
            foreach (string IDvar in IDArr)
            {
                int ID = int.Parse(IDvar);
                Dictionary<string, object> InfoDic = new Dictionary<string, object>();
                // Status 1 marks the row open; Open and Close follow the same split-log-edit
                // pattern as Delete.
                InfoDic.Add("Status", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfitSet", InfoDic, ID);
            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            //需要执行ID数据处理
            string[] IDArr = Id.Split(',');
            //添加系统操作记录
            AddSysLog(Id, "UserProfitSet", "close");
            foreach (string IDvar in IDArr)
            {
                int ID = int.Parse(IDvar);
                Dictionary<string, object> InfoDic = new Dictionary<string, object>();
                // Status 0 marks the row closed; such rows still pass the Status>-1 list filter.
                InfoDic.Add("Status", 0);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfitSet", InfoDic, ID);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets the sort value of one row first and logs afterwards, so a failing Sort call leaves
        /// no log entry.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserProfitSet", Sort, Id);
            //添加系统操作记录
            AddSysLog(Id.ToString(), "UserProfitSet", "sort");
            //返回结果
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The posted text arrives URL-encoded and must be decoded before LitJson parses it as
            // a JSON array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);
            // Starting at 1 skips element 0; for "[h,a,b]" two rows are added.
            for (int i = 1; i < jsonData.Count; i++)
            {
                var data = jsonData[i];
                // Each new row gets only CreateDate and UpdateDate; no value from the JSON element
                // is copied.
                db.UserProfitSet.Add(new Models.UserProfitSet()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                // Saving inside the loop commits rows one by one, so a failure keeps the rows
                // already saved.
                db.SaveChanges();
            }
            AddSysLog("0", "UserProfitSet", "Import");
            return "success";
        }

        /// <summary>
        /// Builds the same filtered list as IndexData for a spreadsheet download, returning rows
        /// plus a header map instead of a page.
        /// </summary>
        public JsonResult ExportExcel(Models.UserProfitSet data,string MakerCode,string RealName,string CardTypeSelect)
        {
            Dictionary<string, string> OrderField_cant_empty = new Dictionary<string, string>();
            OrderField_cant_empty.Add("UpdateDate", "3");
            OrderField_cant_empty.Add("BrandId", "0");
            OrderField_cant_empty.Add("TopUserId", "0");
            string Where = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
                Where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + EscapeSql(MakerCode) + "')";
            if (!string.IsNullOrEmpty(RealName))
                Where += " and UserId in (select UserId from UserForRealName where RealName='" + EscapeSql(RealName) + "')";
            if (!string.IsNullOrEmpty(CardTypeSelect) && int.TryParse(CardTypeSelect, out int CardTypeValue))
                Where += " and CardType=" + CardTypeValue;
            // A single page of up to 20000 rows with a fixed column list; rows beyond that are not
            // exported.
            var dic = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserProfitSet", OrderField_cant_empty, "Id desc", "0", 1, 20000, Where, "UserId,TopUserId,BrandId,CardType,HelpFlag,ProfitRate,ProfitPercent,AddOrSubRate,ProfitRateBase,Remark,UpdateMan,UpdateDate", false);
            var data_list = dic["data"] as List<Dictionary<string, object>>;
            foreach (Dictionary<string, object> dic_tmp in data_list)
            {
                dic_tmp["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(dic_tmp["BrandId"].ToString()));
                int UserId = int.Parse(dic_tmp["UserId"].ToString());
                Models.Users UserInfo = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Models.Users();
                dic_tmp["MakerCode"] = UserInfo.MakerCode;
                dic_tmp["RealName"] = UserInfo.RealName;
                int TopUserId = int.Parse(dic_tmp["TopUserId"].ToString());
                Models.Users TopUserInfo = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Models.Users();
                dic_tmp["TopMakerCode"] = TopUserInfo.MakerCode;
                dic_tmp["TopRealName"] = TopUserInfo.RealName;
                int CardType = int.Parse(dic_tmp["CardType"].ToString());
                if (CardType == 0)
                    dic_tmp["CardType"] = "借记卡";
                if (CardType == 1)
                    dic_tmp["CardType"] = "贷记卡";
                int HelpFlag = int.Parse(dic_tmp["HelpFlag"].ToString());
                if (HelpFlag == 0)
                    dic_tmp["HelpFlag"] = "非扶持期";
                if (HelpFlag == 1)
                    dic_tmp["HelpFlag"] = "扶持期";
                // UserId and TopUserId are removed only after the user lookups, which still need
                // them.
                dic_tmp.Remove("UserId");
                dic_tmp.Remove("TopUserId");
            }
            var dic2 = new Dictionary<string, object>();
            dic2.Add("Status", "1");
            // The file name carries the export time, for example a date and time of the form
            // yyyy-MM-ddTHH:mm:ss followed by .xlsx.
            dic2.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic2.Add("Obj", data_list);
            // Maps each row key to its column title; keys missing from this map have no header,
            // which is why the id keys were removed above.
            Dictionary<string, object> DicKeyToName = new Dictionary<string, object>();
            DicKeyToName.Add("MakerCode", "创客编号");
            DicKeyToName.Add("RealName", "创客姓名");
            DicKeyToName.Add("TopMakerCode", "顶级创客编号");
            DicKeyToName.Add("TopRealName", "顶级创客名称");
            DicKeyToName.Add("BrandId", "产品名称");
            DicKeyToName.Add("CardType", "交易卡类型");
            DicKeyToName.Add("HelpFlag", "扶持期标识");
            DicKeyToName.Add("ProfitRate", "创客预设分润比例");
            DicKeyToName.Add("ProfitPercent", "创客预设分润百分比");
            DicKeyToName.Add("AddOrSubRate", "浮动空间");
            DicKeyToName.Add("ProfitRateBase", "分润比例基数");
            DicKeyToName.Add("Remark", "备注信息");
            DicKeyToName.Add("UpdateMan", "操作员");
            DicKeyToName.Add("UpdateDate", "操作时间");
            dic2.Add("Fields", DicKeyToName);
            //添加系统操作记录
            AddSysLog("0", "UserProfitSet", "ExportExcel");
            return Json(dic2);
        }
    }
}

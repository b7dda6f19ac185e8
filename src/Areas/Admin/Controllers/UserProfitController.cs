/*
 * Serves the admin pages for per-user profit rules stored as UserProfit rows. The list and the
 * export fetch rows through AdminContentOther.IndexData, then swap each UserId and TopUserId for
 * that user's MakerCode and RealName read from db.Users. Add splits the card types and refuses a
 * user, brand and card type already present. For each card type it writes one UserProfit row
 * through AdminContentOther and two UserProfitSet rows through db. Delete, Open and Close only set
 * Status to -1, 1 or 0, and the list filters out Status -1. TopUserId is the first id found in the
 * user's ParentNav.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Library;
using MySystem.Models;
using LitJson;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserProfitController : BaseController
    {
        public UserProfitController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // connstr is set through the type name, so each new controller writes the same
            // process-wide value from the SqlConnStr app setting before any action runs.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }
        public IActionResult Index(UserProfit data,string right, string UserId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.UserId = UserId;  //查询条件
           
            return View();
        }
        public JsonResult IndexData(UserProfit data, int page = 1, int limit = 30)
        {
            //查询的字段条件
            Dictionary<string, string> cond = new Dictionary<string, string>();
            // The literal "1" is handed to IndexData as the value for the UserId field; how it is
            // matched is decided inside IndexData.
            cond.Add("UserId","1");
           
           //是否显示被逻辑删除的数据
            string strcond = " and Status>-1";
            // The arguments are the table, the conditions, the order "Id desc", the page and
            // limit, and strcond, which drops Status -1 rows, the soft-deleted ones written by
            // Delete.
            var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserProfit", cond,"Id desc","0", page, limit,strcond,"*",true);
            List<Dictionary<string, object>> listdata = result["data"] as List<Dictionary<string, object>>;  
            foreach (var dic in listdata)
            {
                // The value passes through CheckInt before int.Parse. If no user matches, the
                // empty Users object leaves MakerCode and RealName null rather than throwing. Each
                // row costs two Users queries, one here and one for TopUserId.
                int UserId = int.Parse(Library.function.CheckInt(dic["UserId"].ToString()));
                var userinfo =(from m in db.Users where m.Id == UserId select m).FirstOrDefault() ?? new Users() { };
                dic["UserIdMakerCode"] = userinfo.MakerCode;
                dic["UserIdRealName"] = userinfo.RealName;
                // The raw id is removed after the lookup, so the JSON row carries the code and
                // name fields in place of UserId.
                dic.Remove("UserId");
                int TopUserId = int.Parse(Library.function.CheckInt(dic["TopUserId"].ToString()));
                var userinfo2 = (from m in db.Users where m.Id == TopUserId select m).FirstOrDefault() ?? new Users() { };
                dic["TopUserIdMakerCode"] = userinfo2.MakerCode;
                dic["TopUserIdRealName"] = userinfo2.RealName;
                dic.Remove("TopUserId");
            }
            return Json(result);
            
        }
        public IActionResult Add(string right,int UserId)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.UserId = UserId.ToString();

            // An unknown or zero UserId gives an empty Users, so the view shows blank code and
            // name, and TopUserId stays 0.
            var userinfo = (from m in db.Users where m.Id == UserId select m).FirstOrDefault() ?? new Users() { };
            ViewBag.MakerCode = userinfo.MakerCode;
            ViewBag.RealName = userinfo.RealName;
            int TopUserId = 0;
            if (!string.IsNullOrEmpty(userinfo.ParentNav))
            {
                // ParentNav is read as a comma-separated id path. For ",3,,7," the trim gives
                // "3,,7", the replace gives "3,7" and the split gives ["3","7"], so TopUserId is
                // 3. int.Parse throws if that first piece is not a number.
                TopUserId = int.Parse(userinfo.ParentNav.Trim(',').Replace(",,", ",").Split(new char[]{',' },StringSplitOptions.None)[0]);
            }
            var userinfo2 = (from m in db.Users where m.Id == TopUserId select m).FirstOrDefault() ?? new Users() { };
            ViewBag.TopMakerCode = userinfo2.MakerCode;
            ViewBag.TopRealName = userinfo2.RealName;

          
            return View();
        }
        [HttpPost]
        public string Add(UserProfit data)
        {
            var userinfo = (from m in db.Users where m.Id == data.UserId select m).FirstOrDefault() ?? new Users() { };
            string ParentNav = userinfo.ParentNav;
            int TopUserId = 0;
            if (!string.IsNullOrEmpty(ParentNav))
            {
                // Same derivation as the GET Add, so the stored TopUserId matches the top user the
                // form displayed.
                TopUserId = int.Parse(ParentNav.Trim(',').Replace(",,", ",").Split(new char[] { ',' }, StringSplitOptions.None)[0]);
            }
           
            // CardType may hold several values, such as "1,2", which makes one pass and one full
            // set of rows per value.
            string[] cardtypearr = data.CardType.Split(new[]{',' }, StringSplitOptions.None);
            foreach (var CardType in cardtypearr)
            {
                // The duplicate check is on user, brand and card type, ignoring soft-deleted
                // rows.
                bool exist = db.UserProfit.Any(m => m.UserId==data.UserId && m.CardType==CardType && m.BrandId==data.BrandId && m.Status>-1);
                // SaveChanges runs inside the loop, so card types listed before a duplicate are
                // already stored when this message returns.
                if (exist)
                {
                    string productname = RelationClass.GetKqProductBrandInfo(data.BrandId);
                    // "1" selects the credit-card label; any other value gets the debit-card
                    // label.
                    string cardtype = CardType == "1" ? "贷记卡" : "借记卡";
                    return "已添加了"+ productname+cardtype+"的分润规则，请勿重复添加";
                }

                // Only these fields reach the UserProfit row; Status and dates are whatever
                // AdminContentOther.Add supplies.
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("UserId", data.UserId);
                dic.Add("TopUserId", TopUserId);
                dic.Add("BrandId", data.BrandId);
                dic.Add("CardType", CardType);
                dic.Add("ProfitRate", data.ProfitRate);
                dic.Add("ProfitPercent", data.ProfitPercent);
                dic.Add("AddOrSubRate", data.AddOrSubRate);
                dic.Add("ProfitRateBase", data.ProfitRateBase);
                dic.Add("Remark", data.Remark);
                dic.Add("HelpAddOrSubRate", data.HelpAddOrSubRate);
                dic.Add("HelpProfitPercent", data.HelpProfitPercent);
                dic.Add("HelpProfitRate", data.HelpProfitRate);
                dic.Add("HelpProfitRateBase", data.HelpProfitRateBase);
                int Id = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserProfit", dic, 0, true);
                AddSysLog(data.Id.ToString(), "UserProfit", "add");

                // Each card type adds two UserProfitSet rows: HelpFlag 0 carries the main rate
                // fields and HelpFlag 1 the Help* fields. int.Parse throws on a non-numeric card
                // type, which would stop the loop after the UserProfit row above was already
                // added.
                db.UserProfitSet.Add(new UserProfitSet() { CreateDate = DateTime.Now, Remark = data.Remark, ProfitRateBase = data.ProfitRateBase, AddOrSubRate = data.AddOrSubRate, ProfitPercent = data.ProfitPercent, ProfitRate = data.ProfitRate,HelpFlag=0,CardType=int.Parse(CardType), BrandId = data.BrandId, UserId = data.UserId, TopUserId = TopUserId });
                db.UserProfitSet.Add(new UserProfitSet() { CreateDate = DateTime.Now, Remark = data.Remark, ProfitRateBase = data.HelpProfitRateBase, AddOrSubRate = data.HelpAddOrSubRate, ProfitPercent = data.HelpProfitPercent, ProfitRate = data.HelpProfitRate, HelpFlag = 1, CardType = int.Parse(CardType), BrandId = data.BrandId, UserId = data.UserId, TopUserId = TopUserId });

                db.SaveChanges();
            }

            return "success";
        }
        public IActionResult Edit(string right, string UserId,int Id=0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.UserId = UserId;
            // An unknown Id gives an empty UserProfit, so the form opens with default values.
            var data = (from m in db.UserProfit where m.Id == Id select m).FirstOrDefault() ?? new UserProfit() { };
            ViewBag.data = data;

            return View();
        }
         [HttpPost]
        public string Edit(UserProfit data)
        {
            // Only the percent, add-or-subtract rate and remark fields and their Help versions
            // change; ProfitRate, ProfitRateBase, brand, card type and users keep their stored
            // values, and no UserProfitSet row is written.
            Dictionary<string,object> dic = new Dictionary<string, object>();
            dic.Add("ProfitPercent",data.ProfitPercent);
            dic.Add("AddOrSubRate",data.AddOrSubRate);
            dic.Add("Remark",data.Remark);
            dic.Add("HelpAddOrSubRate", data.HelpAddOrSubRate);
            dic.Add("HelpProfitPercent", data.HelpProfitPercent);

            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfit", dic, data.Id);
            AddSysLog(data.Id.ToString(), "UserProfit", "update");

            db.SaveChanges();
           
            return "success";


        }
        /// <summary>
        /// Id is a comma-separated list such as "3,5", and each piece gets Status -1, which hides
        /// the row from the list and from the duplicate check in Add. An empty piece, as from a
        /// trailing comma, makes int.Parse throw after earlier ids were updated.
        /// </summary>
        public string Delete(string Id)
        {
            string[] ids = Id.Split(new char[] { ',' });
            // The log gets the whole id string once, before any row changes.
            AddSysLog(Id, "UserProfit", "del");
            foreach (var id in ids)
            {
                int  newId = int.Parse(id);
                Dictionary<string,object> dic = new Dictionary<string, object>();
                dic.Add("Status",-1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfit", dic, newId);
            }
            db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Status 1 is still above -1, so opened rows stay listed and still count as duplicates in
        /// Add.
        /// </summary>
        public string Open(string Id)
        {
            string[] ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "UserProfit", "open");
            foreach (var id in ids)
            {
                int  newId = int.Parse(id);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfit", dic, newId);
            }

            db.SaveChanges();

            return "success";
        }
        /// <summary>
        /// Status 0 hides nothing: closed rows stay in the list and still block a duplicate Add.
        /// </summary>
        public string Close(string Id)
        {
            string[] ids = Id.Split(new char[] { ',' });
            AddSysLog(Id, "UserProfit", "close");
            foreach (var id in ids)
            {
                int  newId = int.Parse(id);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserProfit", dic, newId);
            }

            db.SaveChanges();

            return "success";
        }
        public string Sort(int Id, int Sort)
        {
            // AdminContentOther.Sort receives the new sort value and the row Id.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserProfit", Sort, Id);
            AddSysLog(Id.ToString(), "UserProfit", "sort");

            return "success";
        }
        public string Import(string ExcelData)
        {
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData StorageAreaInfo = JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so element 0 of the decoded JSON array is never imported. Each
            // remaining element adds one row with only CreateDate and UpdateDate set, saved at
            // once.
            for (int i = 1; i < StorageAreaInfo.Count; i++)
            {
                JsonData info = StorageAreaInfo[i];
                db.UserProfit.Add(new UserProfit() { CreateDate = DateTime.Now, UpdateDate = DateTime.Now,  });
                db.SaveChanges();
            }
            AddSysLog("0", "UserProfit", "Import");

            return "success";
        }
        public JsonResult ExportExcel(UserProfit data)
        {
            // No conditions are added, so the export covers every user's rows with Status above
            // -1.
            Dictionary<string, string> cond = new Dictionary<string, string>();
            
           
            //是否显示被逻辑删除的数据
            string strcond = " and Status>-1";
            // 需设定一个较大的limit,可以导出大量数据
            var result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserProfit", cond, "Id desc", "0", 1, 20000, strcond,"",false);
            // Page 1 with limit 20000 caps the export at 20000 rows.
            List<Dictionary<string, object>> list = result["data"] as List<Dictionary<string, object>>;
            foreach (var dic in list)
            {
                // Same user lookup as IndexData, so exported rows carry the same code and name
                // fields in place of the ids.
                int UserId = int.Parse(Library.function.CheckInt(dic["UserId"].ToString()));
                var userinfo = (from m in db.Users where m.Id == UserId select m).FirstOrDefault() ?? new Users() { };
                dic["UserIdMakerCode"] = userinfo.MakerCode;
                dic["UserIdRealName"] = userinfo.RealName;
                dic.Remove("UserId");
                int TopUserId = int.Parse(Library.function.CheckInt(dic["TopUserId"].ToString()));
                var userinfo2 = (from m in db.Users where m.Id == TopUserId select m).FirstOrDefault() ?? new Users() { };
                dic["TopUserIdMakerCode"] = userinfo2.MakerCode;
                dic["TopUserIdRealName"] = userinfo2.RealName;
                dic.Remove("TopUserId");
            }
            Dictionary<string, object> dic_result = new Dictionary<string, object>();
            dic_result.Add("Status","1");
            // The file name carries the current local time in yyyy-MM-ddTHH:mm:ss form plus the
            // .xlsx extension.
            dic_result.Add("Info", "Excel报表-"+DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx");
            dic_result.Add("Obj",list);
            Dictionary<string, object> dic_fields = new Dictionary<string, object>();
           
            // Fields is sent as an empty dictionary; the client gets the rows in Obj and the file
            // name in Info.
            dic_result.Add("Fields",dic_fields);            
            AddSysLog("0", "UserProfit", "ExportExcel");

            return Json(dic_result);
        }
    }
}

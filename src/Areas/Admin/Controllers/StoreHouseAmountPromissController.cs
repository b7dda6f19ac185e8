/*
 * Serves the admin pages for StoreHouseAmountPromiss records, each tying a guarantor user
 * (FromUserId) to a guaranteed user (ToUserId) with a PromissAmount. Listing and export build a
 * raw SQL where-clause from search text, fetch rows through Library.AdminContentOther, then swap
 * both user ids for maker codes and real names read through the EF context db. Add resolves both
 * users by maker code before inserting, Edit only lets the amount go down and charges the drop to
 * a UserAccount's ValidAmount, and Delete sets Status -1 and subtracts the full amount. Edit and
 * Delete then push a JSON MsgPersonal notice for the guarantor onto the Redis list
 * MsgPersonalQueue.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using LitJson;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Actions are reached as Admin/StoreHouseAmountPromiss/{action}; Open sets Status 1, Close
    /// sets 0 and Delete sets -1.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class StoreHouseAmountPromissController : BaseController
    {
        public StoreHouseAmountPromissController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting)
            : base(accessor, logger, setting)
        {
            // This sets the connection string for the current request only, so each new controller
            // instance sets its own request's value from the same setting.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Doubles each backslash and each single quote so a search value stays inside the quoted
        /// literal it is pasted into, e.g. O'Neil becomes O''Neil; null is returned unchanged.
        /// </summary>
        private static string SqlSafe(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Only renders the list page with the caller's rights; the rows come from IndexData.
        /// </summary>
        public IActionResult Index(Models.StoreHouseAmountPromiss data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// Each non-empty search field adds one id IN (subquery) filter on the matching
        /// UserForMakerCode or UserForRealName table, so filters combine with AND.
        /// </summary>
        public JsonResult IndexData(Models.StoreHouseAmountPromiss data
            , string FromUserIdMakerCode//-担保人创客编号 表:StoreHouseAmountPromiss 字段:FromUserId
            , string FromUserIdRealName//-担保人真实姓名 表:StoreHouseAmountPromiss 字段:FromUserId
            , string ToUserIdMakerCode//-担保对象创客编号 表:StoreHouseAmountPromiss 字段:ToUserId
            , string ToUserIdRealName//-担保对象真实姓名 表:StoreHouseAmountPromiss 字段:ToUserId
            , int page = 1, int limit = 30)
        {
            Dictionary<string, string> DictionaryList = new Dictionary<string, string>();
            DictionaryList.Add("CreateDate", "3");
            // Status>-1 hides rows that Delete has marked -1.
            string wheres = " and Status>-1";
            if (!string.IsNullOrEmpty(FromUserIdMakerCode))
            {//-担保人
                wheres += " and FromUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(FromUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(FromUserIdRealName))
            {//-担保人
                wheres += " and FromUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(FromUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdMakerCode))
            {//-被担保人
                wheres += " and ToUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(ToUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdRealName))
            {//-被担保人
                wheres += " and ToUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(ToUserIdRealName) + "')";
            }
            Library.AdminContentOther ac = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Rows come back newest Id first, paged by page and limit, with all columns.
            Dictionary<string, object> obj = ac.IndexData("StoreHouseAmountPromiss", DictionaryList, "Id desc", "0", page, limit, wheres, "*", true);
            List<Dictionary<string, object>> data1 = (List<Dictionary<string, object>>)obj["data"];
            foreach (var d in data1)
            {
                // The numeric user id is replaced by the user's maker code and real name, so the
                // page never sees FromUserId or ToUserId.
                int FromUserId = int.Parse(Library.function.CheckInt(d["FromUserId"].ToString()));
                // An id with no matching user falls back to an empty Users object, giving null
                // code and name instead of an exception.
                Models.Users model1 = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Models.Users { };
                d["FromUserIdMakerCode"] = model1.MakerCode;
                d["FromUserIdRealName"] = model1.RealName;
                d.Remove("FromUserId");

                int ToUserId = int.Parse(Library.function.CheckInt(d["ToUserId"].ToString()));
                Models.Users model2 = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Models.Users { };
                d["ToUserIdMakerCode"] = model2.MakerCode;
                d["ToUserIdRealName"] = model2.RealName;
                d.Remove("ToUserId");

                // Maps Status 0, 1 and 2 to display names; any other value leaves StatusName
                // absent, and a non-numeric Status makes int.Parse throw.
                int Status = int.Parse(d["Status"].ToString());
                if (Status == 0) d["StatusName"] = "确认中";
                if (Status == 1) d["StatusName"] = "成功";
                if (Status == 2) d["StatusName"] = "失败";
            }
            JsonResult jsr = Json(obj);
            return jsr;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        [HttpPost]
        public string Add(string FromUserId, string ToUserId, decimal PromissAmount, string SeoDescription)
        {
            Dictionary<string, object> Dictionary = new Dictionary<string, object>();
            // If either maker code matches no user, the model is null and reading its Id throws
            // before anything is added.
            Models.Users model1 = db.Users.Where(m => m.MakerCode == FromUserId).FirstOrDefault();
            Models.Users model2 = db.Users.Where(m => m.MakerCode == ToUserId).FirstOrDefault();
            db.StoreHouseAmountPromiss.Add(new Models.StoreHouseAmountPromiss()
            {
                CreateDate = DateTime.Now,
                FromUserId = model1.Id,
                ToUserId = model2.Id,
                PromissAmount = PromissAmount,
                SeoDescription = SeoDescription,
            });
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// Treats the numeric FromUserId and ToUserId of the posted model as maker codes, then
        /// inserts through AdminContentOther rather than the EF context.
        /// </summary>
        public string Adds(Models.StoreHouseAmountPromiss data)
        {
            Dictionary<string, object> Dictionary = new Dictionary<string, object>();
            Models.Users model1 = db.Users.Where(m => m.MakerCode == data.FromUserId.ToString()).FirstOrDefault();
            Models.Users model2 = db.Users.Where(m => m.MakerCode == data.ToUserId.ToString()).FirstOrDefault();
            Dictionary.Add("FromUserId", model1.Id);
            Dictionary.Add("ToUserId", model2.Id);
            Dictionary.Add("PromissAmount", data.PromissAmount);
            Library.AdminContentOther ac = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            int Id = ac.Add("StoreHouseAmountPromiss", Dictionary, 0, true);
            AddSysLog(data.Id.ToString(), "StoreHouseAmountPromiss", "add");
            db.SaveChanges();
            return "success";
        }
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown Id gives the view an empty model rather than null.
            Models.StoreHouseAmountPromiss model = db.StoreHouseAmountPromiss.Where(m => m.Id == Id).FirstOrDefault() ?? new Models.StoreHouseAmountPromiss { };

            ViewBag.data = model;
            return View();
        }
        [HttpPost]
        public string Edit(Models.StoreHouseAmountPromiss data)
        {
            Dictionary<string, object> Dictionary = new Dictionary<string, object>();
            Models.StoreHouseAmountPromiss companyModel = db.StoreHouseAmountPromiss.Where(m => m.Id == data.Id).FirstOrDefault();

            Dictionary.Add("FromUserId", companyModel.FromUserId);
            Dictionary.Add("ToUserId", companyModel.ToUserId);
            // Equal amounts pass; e.g. original 1000 and posted 1200 are refused with the message,
            // while 600 goes on.
            if (data.PromissAmount > companyModel.PromissAmount)
            {
                return "修改保证金不可高于原保证金额度！";
            }
            else
                Dictionary.Add("PromissAmount", data.PromissAmount);
            Dictionary.Add("SeoTitle", companyModel.SeoTitle);
            Dictionary.Add("SeoKeyword", companyModel.SeoKeyword);
            Dictionary.Add("SeoDescription", companyModel.SeoDescription);
            Library.AdminContentOther ac = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // The write goes through AdminContentOther; the EF entity companyModel keeps the old
            // amount, which the balance step below relies on.
            ac.Edit("StoreHouseAmountPromiss", Dictionary, data.Id);
            AddSysLog(data.Id.ToString(), "StoreHouseAmountPromiss", "update");

            Models.UserAccount mode = db.UserAccount.Where(m => m.Id == data.ToUserId).FirstOrDefault() ?? new Models.UserAccount { };//可用余额
            // Subtracts the reduction from ValidAmount: original 1000, new 600 lowers ValidAmount
            // by 400. The account is looked up by the posted ToUserId; if none exists the new
            // object is not attached, so SaveChanges stores nothing for it.
            mode.ValidAmount = mode.ValidAmount - (companyModel.PromissAmount - data.PromissAmount);
            db.SaveChanges();

            // Rereads the row without tracking so the notice shows the amount as saved by ac.Edit,
            // not the tracked copy.
            Models.StoreHouseAmountPromiss model = Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AsNoTracking(db.StoreHouseAmountPromiss).Where(m => m.Id == data.Id).FirstOrDefault();
            Models.Users sendModel2 = db.Users.Where(m => m.Id == companyModel.ToUserId).FirstOrDefault();

            //-发消息
            RedisDbconn Dbconn = RedisDbconn.Instance;
            string ListName = "MsgPersonalQueue";
            Models.MsgPersonal MsgModel = new Models.MsgPersonal();
            MsgModel.UserId = companyModel.FromUserId;
            MsgModel.Title = "仓库担保调低";
            // The notice goes to the guarantor and names the guaranteed user by real name and
            // maker code.
            MsgModel.Content = "<div class='f16'>已经为创客 <br/>" + sendModel2.RealName + " " + sendModel2.MakerCode + "进行分仓额度担保调低<br/>担保金额：" + model.PromissAmount.ToString() + " </div>";
            MsgModel.Summary = "已经为创客" + sendModel2.RealName + " " + sendModel2.MakerCode + "进行分仓额度担保调低，担保金额：" + model.PromissAmount.ToString();
            MsgModel.CreateDate = DateTime.Now;
            // The JSON-serialized message is appended to the Redis list MsgPersonalQueue.
            Dbconn.AddList(ListName, JsonConvert.SerializeObject(MsgModel));
            return "success";
        }

        /// <summary>
        /// Id is a comma-separated list; every entry must parse as an int or int.Parse throws
        /// partway through.
        /// </summary>
        public string Delete(string Id)
        {
            string[] Ids = Id.Split(',');
            // One log entry records the whole list before any row is changed.
            AddSysLog(Id, "StoreHouseAmountPromiss", "del");
            foreach (var _Id in Ids)
            {
                int id = int.Parse(_Id);
                Dictionary<string, object> Dictionary = new Dictionary<string, object>();
                Models.StoreHouseAmountPromiss model = db.StoreHouseAmountPromiss.Where(m => m.Id == id).FirstOrDefault();
                Dictionary.Add("Status", -1);
                //-取消分仓担保后可用余额的返还
                Models.UserAccount mode = db.UserAccount.Where(m => m.Id == model.ToUserId).FirstOrDefault();//可用余额
                // Each cancelled row takes its full PromissAmount off the guaranteed user's
                // ValidAmount; a repeated id in the list subtracts it twice, and a missing row or
                // account throws here.
                mode.ValidAmount -= model.PromissAmount;

                Library.AdminContentOther ac = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                // Status -1 removes the row from IndexData and ExportExcel, which both filter on
                // Status>-1.
                ac.Edit("StoreHouseAmountPromiss", Dictionary, id);
            }
            db.SaveChanges();
            // Each cancelled row's guarantor gets a notice of their own.
            foreach (var _Id in Ids)
            {
                // Runs after SaveChanges so the balance changes are stored before any notice is
                // queued; each id, duplicates included, sends one message.
                var storep = db.StoreHouseAmountPromiss.Where(m => m.Id == int.Parse(_Id)).FirstOrDefault();
                Models.Users sendModel2 = db.Users.Where(m => m.Id == storep.ToUserId).FirstOrDefault();

                //-发消息
                RedisDbconn Dbconn = RedisDbconn.Instance;
                string ListName = "MsgPersonalQueue";
                Models.MsgPersonal MsgModel = new Models.MsgPersonal();
                MsgModel.UserId = storep.FromUserId;
                MsgModel.Title = "取消仓库担保";
                MsgModel.Content = "<div class='f16'>已取消为创客 <br/>" + sendModel2.RealName + " " + sendModel2.MakerCode + "的仓库担保金额 " + storep.PromissAmount.ToString() + "元</div>";
                MsgModel.Summary = "已取消为创客 " + sendModel2.RealName + " " + sendModel2.MakerCode + "的仓库担保金额 " + storep.PromissAmount.ToString() + "元";
                MsgModel.CreateDate = DateTime.Now;
                Dbconn.AddList(ListName, JsonConvert.SerializeObject(MsgModel));
            }
            return "success";
        }

        /// <summary>
        /// Sets Status 1 on each listed id, which IndexData shows as the success name.
        /// </summary>
        public string Open(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "StoreHouseAmountPromiss", "open");
            foreach (var _Id in Ids)
            {
                int id = int.Parse(_Id);
                Dictionary<string, object> Dictionary = new Dictionary<string, object>();
                Dictionary.Add("Status", 1);
                Library.AdminContentOther ac = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                ac.Edit("StoreHouseAmountPromiss", Dictionary, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status 0 on each listed id, which IndexData shows as the confirming name.
        /// </summary>
        public string Close(string Id)
        {
            string[] Ids = Id.Split(',');
            AddSysLog(Id, "StoreHouseAmountPromiss", "close");
            foreach (var _Id in Ids)
            {
                int id = int.Parse(_Id);
                Dictionary<string, object> Dictionary = new Dictionary<string, object>();
                Dictionary.Add("Status", 0);
                Library.AdminContentOther ac = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
                ac.Edit("StoreHouseAmountPromiss", Dictionary, id);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Hands the new sort value for one row to AdminContentOther.Sort, then logs it.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            Library.AdminContentOther ac = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            ac.Sort("StoreHouseAmountPromiss", Sort, Id);
            AddSysLog(Id.ToString(), "StoreHouseAmountPromiss", "sort");
            return "success";
        }
        /// <summary>
        /// ExcelData arrives URL-encoded and holds a JSON array of rows parsed with LitJson.
        /// </summary>
        public string Import(string ExcelData)
        {
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            var Rows = JsonMapper.ToObject(ExcelData);
            // Starts at 1 so the first row is skipped, and saves after each added record, so a
            // failure keeps the records already saved.
            for (int _i = 1; _i < Rows.Count; _i++)
            {
                var r = Rows[_i];
                db.StoreHouseAmountPromiss.Add(new Models.StoreHouseAmountPromiss()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                db.SaveChanges();
            }
            AddSysLog("0", "StoreHouseAmountPromiss", "Import");
            return "success";
        }
        /// <summary>
        /// Uses the same filters as IndexData but returns one unpaged batch for building a
        /// spreadsheet.
        /// </summary>
        public JsonResult ExportExcel(Models.StoreHouseAmountPromiss data
          , string FromUserIdMakerCode//-担保人创客编号 表:StoreHouseAmountPromiss 字段:FromUserId
            , string FromUserIdRealName//-担保人真实姓名 表:StoreHouseAmountPromiss 字段:FromUserId
            , string ToUserIdMakerCode//-担保对象创客编号 表:StoreHouseAmountPromiss 字段:ToUserId
            , string ToUserIdRealName//-担保对象真实姓名 表:StoreHouseAmountPromiss 字段:ToUserId
        )
        {
            Dictionary<string, string> DictionaryList = new Dictionary<string, string>();
            DictionaryList.Add("CreateDate", "3");
            string wheres = " and Status>-1";
            if (!string.IsNullOrEmpty(FromUserIdMakerCode))
            {//-担保人
                wheres += " and FromUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(FromUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(FromUserIdRealName))
            {//-担保人
                wheres += " and FromUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(FromUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdMakerCode))
            {//-被担保人
                wheres += " and ToUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlSafe(ToUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(ToUserIdRealName))
            {//-被担保人
                wheres += " and ToUserId in (select UserId from UserForRealName where RealName='" + SqlSafe(ToUserIdRealName) + "')";
            }
            Library.AdminContentOther ac = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables);
            // Fetches at most 20000 rows and only the FromUserId, ToUserId and PromissAmount
            // columns.
            Dictionary<string, object> obj = ac.IndexData("StoreHouseAmountPromiss", DictionaryList, "Id desc", "0", 1, 20000, wheres, "FromUserId,ToUserId,PromissAmount", false);
            List<Dictionary<string, object>> data1 = (List<Dictionary<string, object>>)obj["data"];
            foreach (var d in data1)
            {
                int FromUserId = int.Parse(Library.function.CheckInt(d["FromUserId"].ToString()));
                Models.Users model1 = db.Users.Where(m => m.Id == FromUserId).FirstOrDefault() ?? new Models.Users { };
                d["FromUserIdMakerCode"] = model1.MakerCode;
                d["FromUserIdRealName"] = model1.RealName;
                d.Remove("FromUserId");

                int ToUserId = int.Parse(Library.function.CheckInt(d["ToUserId"].ToString()));
                Models.Users model2 = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Models.Users { };
                d["ToUserIdMakerCode"] = model2.MakerCode;
                d["ToUserIdRealName"] = model2.RealName;
                d.Remove("ToUserId");
            }
            // The response carries Status "1", a file name in Info, the rows in Obj and the column
            // headings in Fields.
            Dictionary<string, object> res = new Dictionary<string, object>();
            res.Add("Status", "1");
            // The file name is the report prefix plus the current local time as
            // yyyy-MM-ddTHH:mm:ss and the .xlsx extension.
            res.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            res.Add("Obj", data1);
            // Keys match the row fields set in the loop above, and each value is the heading for
            // that column; PromissAmount comes straight from the query.
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            Fields.Add("FromUserIdMakerCode", "担保人创客编号");
            Fields.Add("FromUserIdRealName", "担保人真实姓名");
            Fields.Add("ToUserIdMakerCode", "担保对象创客编号");
            Fields.Add("ToUserIdRealName", "担保对象真实姓名");

            Fields.Add("PromissAmount", "担保金额");
            res.Add("Fields", Fields);

            AddSysLog("0", "StoreHouseAmountPromiss", "ExportExcel");
            JsonResult jsr = Json(res);
            return jsr;
        }
    }
}
#pragma warning restore CS1591

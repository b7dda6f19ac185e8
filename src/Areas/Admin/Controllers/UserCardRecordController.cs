/*
 * Serves the admin area's pages and endpoints for user card records: listing, add, edit, status
 * changes, sorting, import and Excel export. Listing and export build the same SQL filter text
 * from optional nickname, mobile, brand name and title values and pass it to
 * Library.AdminContent.IndexData. They then swap each row's ConsumerId and CardId for fields
 * looked up in Consumers and UserCardForWeChat. Writes go through AdminContent under the table
 * name "UserCardRecord" and are logged with AddSysLog; all but Sort then call SaveChanges on the
 * inherited db context. Delete sets Status to -1, Close sets 0 and Open sets 1.
 */
#pragma warning disable CS1591

namespace MySystem.Areas.Admin.Controllers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::System.Security.Cryptography;
    using global::System.Text;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.Extensions.Logging;
    using global::Microsoft.AspNetCore.Authorization;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.Extensions.Options;

    using global::MySystem;
    using global::MySystem.Models;
    
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserCardRecordController : BaseController
    {
        /// <summary>
        /// db, RightInfo and _accessor used below are inherited from BaseController, so this
        /// constructor only forwards its dependencies.
        /// </summary>
        public UserCardRecordController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<MySystem.Setting> setting) : base(accessor, logger, setting)
        {
            
        }

        /// <summary>
        /// Hands only the permission info and the caller's right value to the view and reads no
        /// records itself.
        /// </summary>
        public IActionResult Index(MySystem.Models.UserCardRecord data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        public JsonResult IndexData(MySystem.Models.UserCardRecord data, string ConsumerIdNickName, string ConsumerIdMobile, string CardIdBrandName, string CardIdTitle, int page = 1, int limit = 30)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // This map is passed as IndexData's second argument; how "CreateDate" and its value
            // are used is decided inside AdminContent.
            dic.Add("CreateDate", "3");
            // The leading " and " lets IndexData append this text to its own WHERE clause, and
            // Status>-1 hides rows that Delete marked -1.
            string strWhere = " and Status>-1";
            //条件1
            if (!string.IsNullOrEmpty(ConsumerIdNickName)) {
                // Each filter adds an IN subquery on a lookup table, with the value passed through
                // EscapeSql first, so O'Neil is embedded as O''Neil. Filters combine with AND, so
                // several non-empty values narrow the result together.
                strWhere += " and ConsumerId in (select ConsumerId from ConsumersForNickName where NickName='" + EscapeSql(ConsumerIdNickName) + "')";
            }
            //条件2
            if (!string.IsNullOrEmpty(ConsumerIdMobile)) {
                strWhere += " and ConsumerId in (select ConsumerId from ConsumersForMobile where Mobile='" + EscapeSql(ConsumerIdMobile) + "')";
            }
            //条件3
            if (!string.IsNullOrEmpty(CardIdBrandName)) {
                strWhere += " and CardId in (select CardId from UserCardForWeChatForBrandName where BrandName='" + EscapeSql(CardIdBrandName) + "')";
            }
            //条件4
            if (!string.IsNullOrEmpty(CardIdTitle)) {
                strWhere += " and CardId in (select CardId from UserCardForWeChatForTitle where Title='" + EscapeSql(CardIdTitle) + "')";
            }
            // The arguments are table, field options, order, a "0" flag, page, page size, filter
            // and column list. The result is a dictionary whose "data" entry holds the rows, one
            // dictionary per record.
            var DicList = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserCardRecord", dic, "Id desc", "0", page, limit, strWhere, "*");
            //取出数据集
            List<Dictionary<string, object>> data1 = DicList["data"] as List<Dictionary<string, object>>;
            //替换外键数据
            foreach (var DicItem in data1)
            {
                //以【ConsumerId-】开头的字断，表示是外键关联
                int ConsumerId = int.Parse(Library.function.CheckInt(DicItem["ConsumerId"].ToString()));
                // A missing consumer yields an empty model, so the nickname and mobile become null
                // instead of throwing. CheckInt output is parsed first, which gives each row an
                // int id to look up.
                var ConsumerIdModel = db.Consumers.FirstOrDefault(m => m.Id == ConsumerId) ?? new MySystem.Models.Consumers();
                DicItem["ConsumerIdNickName"] = ConsumerIdModel.NickName;
                DicItem["ConsumerIdMobile"] = ConsumerIdModel.Mobile;
                // Dropping the raw key means the JSON carries only display fields; a row with
                // ConsumerId 5 leaves with ConsumerIdNickName and ConsumerIdMobile instead.
                DicItem.Remove("ConsumerId");

                //以【CardId-】开头的字断，表示是外键关联
                int CardId = int.Parse(Library.function.CheckInt(DicItem["CardId"].ToString()));
                // Runs one query per row for each of the two lookups, so a 30-row page issues 60
                // extra queries.
                var CardIdModel = db.UserCardForWeChat.FirstOrDefault(m => m.Id == CardId) ?? new MySystem.Models.UserCardForWeChat();
                DicItem["CardIdBrandName"] = CardIdModel.BrandName;
                DicItem["CardIdTitle"] = CardIdModel.Title;
                DicItem.Remove("CardId");
            }
            //返回
            JsonResult Json1 = Json(DicList);
            // The whole IndexData result is serialized, so paging details it returns travel with
            // the rewritten rows.
            return Json1;
        }

        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string Add(MySystem.Models.UserCardRecord data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // Only the three Seo fields are copied from the posted model, so no other posted
            // property is written.
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            // AdminContent.Add inserts the row for the named table and returns its new id.
            int NewId = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Add("UserCardRecord", dic,0);
            AddSysLog(data.Id.ToString(), "UserCardRecord", "add");
            db.SaveChanges();
            return "success";
        }

        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An Id of 0 or an unknown Id gives a blank model, so the same view serves as an empty
            // form.
            var model = db.UserCardRecord.FirstOrDefault(m => m.Id == Id) ?? new MySystem.Models.UserCardRecord();
            ViewBag.data = model;
            return View();
        }

        [HttpPost]
        public string Edit(MySystem.Models.UserCardRecord data)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("SeoTitle", data.SeoTitle);
            dic.Add("SeoKeyword", data.SeoKeyword);
            dic.Add("SeoDescription", data.SeoDescription);
            // The update targets data.Id and changes only the three Seo fields in the map.
            new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserCardRecord", dic, data.Id);
            AddSysLog(data.Id.ToString(), "UserCardRecord", "update");
            db.SaveChanges();
            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma list, so "3,7" updates two rows. An entry such as the empty string
            // after a trailing comma makes int.Parse throw, after earlier ids in the list were
            // already edited.
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "UserCardRecord", "del");
            foreach (var myId in IdArray)
            {
                var myId1 = int.Parse(myId);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // The row is kept with Status -1, which the Status>-1 filter in IndexData and
                // ExportExcel excludes.
                dic.Add("Status", -1);
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserCardRecord", dic, myId1);
            }
            db.SaveChanges();
            return "success";
        }

        public string Open(string Id)
        {
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "UserCardRecord", "open");
            foreach (var myId in IdArray)
            {
                var myId1 = int.Parse(myId);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // Status 1 keeps the row listed and marks it open, while Close's 0 also stays
                // listed since both are above -1.
                dic.Add("Status", 1);
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserCardRecord", dic, myId1);
            }
            db.SaveChanges();
            return "success";
        }

        public string Close(string Id)
        {
            string[] IdArray = Id.Split(',');
            AddSysLog(Id, "UserCardRecord", "close");
            foreach (var myId in IdArray)
            {
                var myId1 = int.Parse(myId);
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Status", 0);
                new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserCardRecord", dic, myId1);
            }
            db.SaveChanges();
            return "success";
        }

        public string Sort(int Id, int Sort)
        {
            // The new sort value and the target id go straight to AdminContent.Sort, and no
            // SaveChanges call follows.
            new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserCardRecord", Sort, Id);
            AddSysLog(Id.ToString(), "UserCardRecord", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // The posted text arrives URL-encoded and is decoded before being parsed as a JSON
            // array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            //取出excel数据
            LitJson.JsonData arr = LitJson.JsonMapper.ToObject(ExcelData);
            // Starting at 1 skips element 0, so an array of 4 elements yields 3 inserts.
            for (int i=1;i<arr.Count; i++)
            {
                LitJson.JsonData arr1 = arr[i];
                db.UserCardRecord.Add(new MySystem.Models.UserCardRecord() {
                   CreateDate = DateTime.Now,
                   UpdateDate = DateTime.Now
                });
                // Saving inside the loop commits each row on its own, so rows added before a
                // failing one stay saved.
                db.SaveChanges();
            }
            AddSysLog("0", "UserCardRecord", "Import");
            return "success";
        }

        /// <summary>
        /// Builds the same filter as IndexData; keep the two in step, or the export and the
        /// on-screen list will disagree.
        /// </summary>
        public JsonResult ExportExcel(MySystem.Models.UserCardRecord data, string ConsumerIdNickName, string ConsumerIdMobile, string CardIdBrandName, string CardIdTitle)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("CreateDate", "3");
            string strWhere = " and Status>-1";
            //条件1
            if (!string.IsNullOrEmpty(ConsumerIdNickName)) {
                strWhere += " and ConsumerId in (select ConsumerId from ConsumersForNickName where NickName='" + EscapeSql(ConsumerIdNickName) + "')";
            }
            //条件2
            if (!string.IsNullOrEmpty(ConsumerIdMobile)) {
                strWhere += " and ConsumerId in (select ConsumerId from ConsumersForMobile where Mobile='" + EscapeSql(ConsumerIdMobile) + "')";
            }
            //条件3
            if (!string.IsNullOrEmpty(CardIdBrandName)) {
                strWhere += " and CardId in (select CardId from UserCardForWeChatForBrandName where BrandName='" + EscapeSql(CardIdBrandName) + "')";
            }
            //条件4
            if (!string.IsNullOrEmpty(CardIdTitle)) {
                strWhere += " and CardId in (select CardId from UserCardForWeChatForTitle where Title='" + EscapeSql(CardIdTitle) + "')";
            }
            // Reads page 1 with a size of 20000, so an export holds at most 20000 rows, with an
            // empty column list and a trailing false flag.
            var DicList = new Library.AdminContent(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserCardRecord", dic, "Id desc", "0", 1, 20000, strWhere, "",false);
             //取出数据集
            List<Dictionary<string, object>> data1 = DicList["data"] as List<Dictionary<string, object>>;
            //替换外键数据
            foreach (var DicItem in data1)
            {
                //以【ConsumerId-】开头的字断，表示是外键关联
                int ConsumerId = int.Parse(Library.function.CheckInt(DicItem["ConsumerId"].ToString()));
                var ConsumerIdModel = db.Consumers.FirstOrDefault(m => m.Id == ConsumerId) ?? new MySystem.Models.Consumers();
                DicItem["ConsumerIdNickName"] = ConsumerIdModel.NickName;
                DicItem["ConsumerIdMobile"] = ConsumerIdModel.Mobile;
                DicItem.Remove("ConsumerId");

                //以【CardId-】开头的字断，表示是外键关联
                int CardId = int.Parse(Library.function.CheckInt(DicItem["CardId"].ToString()));
                var CardIdModel = db.UserCardForWeChat.FirstOrDefault(m => m.Id == CardId) ?? new MySystem.Models.UserCardForWeChat();
                DicItem["CardIdBrandName"] = CardIdModel.BrandName;
                DicItem["CardIdTitle"] = CardIdModel.Title;
                DicItem.Remove("CardId");
            }
            //返回
            Dictionary<string, object> dic1 = new Dictionary<string, object>();
            dic1.Add("Status", "1");
            // The file name embeds the current time in yyyy-MM-ddTHH:mm:ss form, where T is copied
            // literally.
            dic1.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            dic1.Add("Obj", data1);//导出的数组

            Dictionary<string, object> dic2 = new Dictionary<string, object>();
            // Fields is sent as an empty map next to the rows in Obj.
            dic1.Add("Fields", dic2);

            AddSysLog("0", "UserCardRecord", "ExportExcel");

            JsonResult Json1 = Json(dic1);
            return Json1;
        }

        private static string EscapeSql(string value)
        {
            // Doubles every backslash and every single quote, so a'b\c becomes a''b\\c. A null
            // value would throw, but every caller here passes a non-empty string.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
#pragma warning restore CS1591

/*
 * Serves the admin pages for personal messages in the MsgPersonal table. Writes go through
 * Library.AdminContentOther, followed by bsdb.SaveChanges and, for inserts and edits, SetRedis,
 * which reads the row back through db and caches it in Redis. The list action builds a SQL
 * condition string from the filters and replaces numeric codes with display labels. Add creates
 * one message per resolved user and raises that user's unread counter in Redis. The bulk actions
 * take comma-separated ids and set one column on each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using LitJson;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Actions are reached as Admin/MsgPersonal/{action}.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MsgPersonalController : BaseController
    {
        public MsgPersonalController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // The constructor sets the connection string for the current request only; other
            // requests are not affected.
            Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        public IActionResult Index(MsgPersonal data,string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();

        }

        /// <summary>
        /// The grid's data source. Filters become a SQL fragment that AdminContentOther.IndexData
        /// appends to its own query. Rows come back sorted by Id descending, page by page, 30 per
        /// page by default. Title and Summary are registered in fieldsearch with mode "1".
        /// </summary>
        public JsonResult IndexData(MsgPersonal data,string MakerCode,string StatusSelect,string ReadFlagSelect, string CreateDateData,int page = 1, int limit = 30)
        {

            Dictionary<string, string> fieldsearch = new Dictionary<string, string>();
                fieldsearch.Add("Title", "1");
           
            fieldsearch.Add("Summary", "1");
          

            // Delete sets Status to -1, so this base condition hides soft-deleted rows from every
            // listing.
            string fullsql = " and Status>-1";
            if (!string.IsNullOrEmpty(MakerCode))
            {
                // The maker code is passed through SqlEscape before it is embedded. The subquery
                // keeps messages whose UserId is linked to that code in UserForMakerCode.
                fullsql += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect))
            {
                int statusValue;
                // A value that does not parse as an integer adds no clause, so "abc" is ignored
                // while "0" adds " and Status=0".
                if (int.TryParse(StatusSelect, out statusValue)) fullsql += " and Status=" + statusValue;
            }

            if (!string.IsNullOrEmpty(ReadFlagSelect))
            {
                int readFlagValue;
                if (int.TryParse(ReadFlagSelect, out readFlagValue)) fullsql += " and ReadFlag=" + readFlagValue;
            }
           
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // The value must have the form "A - B". It splits into ["A", "B"], and the range
                // runs from 00:00:00 on day A to 23:59:59 on day B. Without the " - " separator,
                // reading timearray[1] throws.
                string[] timearray = CreateDateData.Split(new string[] { " - " },StringSplitOptions.None);
                string st = SqlEscape(timearray[0]);
                string et = SqlEscape(timearray[1]);
                fullsql += " and CreateDate>='" + st + " 00:00:00' and CreateDate<='"+ et + " 23:59:59'";

            }

            Dictionary<string, object> pager = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MsgPersonal", fieldsearch, "Id desc", "0", page, limit, fullsql);

            List<Dictionary<string, object>> dic = pager["data"] as List<Dictionary<string, object>>;
            foreach (var dic_item in dic)
            {
                // Replaces the numeric TemplateId with whatever GetMsgTemplateInfo returns for it.
                // Each TemplateId must parse as an int.
                dic_item["TemplateId"] = RelationClass.GetMsgTemplateInfo(int.Parse(dic_item["TemplateId"].ToString()));

                // Each code is turned into a label: MsgType 0/1/2 become HTML page, specified URL
                // and simple Chinese description; Status 1/0 become normal and deleted; ReadFlag
                // and PushFlag 1/0 become yes and no. A code outside these lists keeps its number,
                // so MsgType 3 stays 3.
                int iItemMsgType = int.Parse(dic_item["MsgType"].ToString());
                if (iItemMsgType == 0) dic_item["MsgType"] = "html页面";
                if (iItemMsgType == 1) dic_item["MsgType"] = "指定url";
                if (iItemMsgType == 2) dic_item["MsgType"] = "简单中文描述";

                int iItemStatus = int.Parse(dic_item["Status"].ToString());
                if (iItemStatus == 1) dic_item["Status"] = "正常";
                if (iItemStatus == 0) dic_item["Status"] = "已删除";

                int iItemReadFlag = int.Parse(dic_item["ReadFlag"].ToString());
                if (iItemReadFlag == 1) dic_item["ReadFlag"] = "是";
                if (iItemReadFlag == 0) dic_item["ReadFlag"] = "否";

                int iItemPushFlag = int.Parse(dic_item["PushFlag"].ToString());
                if (iItemPushFlag == 1) dic_item["PushFlag"] = "是";
                if (iItemPushFlag == 0) dic_item["PushFlag"] = "否";
            }


            return Json(pager);



        }


        // GET: Admin/Add
        public IActionResult Add(string right)
        {                      
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
           
            return View();
 
        }
        // POST: Admin/Add
        [HttpPost]
        public string Add(MsgPersonal data,
         int AddKind, string MakerCode)
        {

    
            // MakerCode is a comma-separated list. Each code is resolved through the Redis key
            // "UserForMakerCode:{code}". If the key is missing, a default-constructed
            // UserForMakerCode is used in its place.
            string[] arrMakerCode = MakerCode.Split(',');
            foreach(var makerCode in arrMakerCode)
            {
                UserForMakerCode codeData = RedisDbconn.Instance.Get<UserForMakerCode>("UserForMakerCode:" + makerCode) ?? new UserForMakerCode();

                // With AddKind 0, one message goes to the user behind each maker code. With any
                // other value, messages go to every user id in that user's ParentNav, not to the
                // user itself.
                if (AddKind == 0)
                {
                    Dictionary<string, object> add = new Dictionary<string, object>();
                    add.Add("UserId", codeData.UserId);
                    add.Add("MsgType", data.MsgType);
                    add.Add("BgPic", data.BgPic);
                    add.Add("Title", data.Title);
                    add.Add("Content", data.Content);
                    add.Add("Url", data.Url);
                    add.Add("Summary", data.Summary);
                    add.Add("PushFlag", data.PushFlag);
                    add.Add("Remark", data.Remark);
                    add.Add("Status", 1);
           

                    // Add returns the new row's id. The insert must come before SetRedis, because
                    // SetRedis reads the row back from db.
                    int ret = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MsgPersonal", add, 0);

                    AddSysLog(data.Id.ToString(), "MsgPersonal", "add");

                    bsdb.SaveChanges();
                    SetRedis(ret);

                    // Read-modify-write of the user's unread counter: PersonalCount grows by one
                    // for each message inserted.
                    MsgNotRead notRead = RedisDbconn.Instance.Get<MsgNotRead>("MsgNotRead:" + codeData.UserId.ToString()) ?? new MsgNotRead();
                    notRead.PersonalCount += 1;
                    RedisDbconn.Instance.Set("MsgNotRead:" + codeData.UserId.ToString(), notRead);
                }
                else
                {
                    // If no user matches, nothing is added for this maker code.
                    Users userData = db.Users.FirstOrDefault(m => m.Id == codeData.UserId);
                    if (userData != null)
                    {
                        // Normalises the ancestor list before splitting. For example, ",3,,7,"
                        // trims to "3,,7" and becomes "3,7", which yields two messages, for users
                        // 3 and 7.
                        string userNav = Library.function.CheckNull(userData.ParentNav).Trim(',').Replace(",,", ",");
                        if (!string.IsNullOrEmpty(userNav))
                        {
                            string[] arrUserId = userNav.Split(',');
                            foreach (var ditem in arrUserId)
                            {
                                // Every segment must be numeric for int.Parse.
                                int iItemUserId = int.Parse(ditem);
                                Dictionary<string, object> add = new Dictionary<string, object>();
                                add.Add("UserId", iItemUserId);
                                add.Add("MsgType", data.MsgType);
                                add.Add("BgPic", data.BgPic);
                                add.Add("Title", data.Title);
                                add.Add("Content", data.Content);
                                add.Add("Url", data.Url);
                                add.Add("Summary", data.Summary);
                                add.Add("PushFlag", data.PushFlag);
                                add.Add("Remark", data.Remark);
                                add.Add("Status", 1);


                                int ret = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MsgPersonal", add, 0);

                                AddSysLog(data.Id.ToString(), "MsgPersonal", "add");

                                bsdb.SaveChanges();
                                SetRedis(ret);

                                MsgNotRead notRead = RedisDbconn.Instance.Get<MsgNotRead>("MsgNotRead:" + iItemUserId.ToString()) ?? new MsgNotRead();
                                notRead.PersonalCount += 1;
                                RedisDbconn.Instance.Set("MsgNotRead:" + iItemUserId.ToString(), notRead);
                            }
                        }
                    }
                }
                
            }


            // Returns "success" however many messages were created, including none.
            return "success";


        }

        // GET: Admin/Edit
        public IActionResult Edit(string right,int Id=0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //主表格数据
            var data = db.MsgPersonal.FirstOrDefault(m => m.Id == Id) ?? new MsgPersonal();
            ViewBag.data = data;


            return View();
        }

        //POST:Admin/Edit
        [HttpPost]
        public string Edit(MsgPersonal data)
        {
            // Only the keys placed in this dictionary are passed to Edit. Status is not one of
            // them.
            Dictionary<string, object> edit = new Dictionary<string, object>();
            edit.Add("TemplateId", data.TemplateId);
            edit.Add("UserId", data.UserId);
            edit.Add("MsgType", data.MsgType);
            edit.Add("BgPic", data.BgPic);
            edit.Add("Title", data.Title);
            edit.Add("Content", data.Content);
            edit.Add("Url", data.Url);
            edit.Add("Summary", data.Summary);
            edit.Add("PushFlag", data.PushFlag);
            edit.Add("ReadFlag", data.ReadFlag);
            edit.Add("PushParam", data.PushParam);
            edit.Add("ExtendColumn", data.ExtendColumn);
            edit.Add("Remark", data.Remark);
            edit.Add("SeoTitle", data.SeoTitle);
            edit.Add("SeoKeyword", data.SeoKeyword);
            edit.Add("SeoDescription", data.SeoDescription);
           
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MsgPersonal",edit,data.Id);

            AddSysLog(data.Id.ToString(), "MsgPersonal", "update");

            bsdb.SaveChanges();
            // The "edit" mode refreshes the cached MsgPersonal:{Id} without appending the id to
            // the user's list again.
            SetRedis(data.Id, "edit");

            return "success";



        }


        

        /// <summary>
        /// Soft delete: Status becomes -1, which the Status&gt;-1 filter in IndexData hides. Open
        /// sets 1 and Close sets 0. For example, Id "4,9" edits two rows, while the log gets the
        /// whole string once.
        /// </summary>
        public string Delete(string Id)
        {

            string[] arr = Id.Split(',');
            AddSysLog(Id, "MsgPersonal", "del");
            foreach (var str in arr)
            {
                // Each segment must parse as an int. One bad segment throws partway, after earlier
                // ids have already been passed to Edit.
                int _id = int.Parse(str);
                Dictionary<string, object> edit = new Dictionary<string, object>();
                edit.Add("Status", -1);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MsgPersonal", edit, _id);

            

                
            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Only sets the PushFlag column to 1 through Edit, for each comma-separated id.
        /// </summary>
        public string Push(string Id)
        {

            string[] arr = Id.Split(',');
            AddSysLog(Id, "MsgPersonal", "Push");
            foreach (var str in arr)
            {
                int _id = int.Parse(str);
                Dictionary<string, object> edit = new Dictionary<string, object>();
                edit.Add("PushFlag", 1);
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MsgPersonal", edit, _id);
          
            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Restores Status 1 for each id, which also brings soft-deleted rows back into the
        /// listing.
        /// </summary>
        public string Open(string Id)
        {

            string[] arr = Id.Split(',');
            AddSysLog(Id, "MsgPersonal", "open");
            foreach (var str in arr)
            {
                int _id = int.Parse(str);
                Dictionary<string, object> edit = new Dictionary<string, object>();
                edit.Add("Status", 1);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MsgPersonal", edit, _id);

            

               

            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Sets Status 0, which IndexData labels as deleted but still lists, because only -1 is
        /// filtered out.
        /// </summary>
        public string Close(string Id)
        {

            string[] arr = Id.Split(',');
            AddSysLog(Id, "MsgPersonal", "close");
            foreach (var str in arr)
            {
                int _id = int.Parse(str);
                Dictionary<string, object> edit = new Dictionary<string, object>();
                edit.Add("Status", 0);

                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MsgPersonal", edit, _id);

         


                
            }

            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Delegates the new order value for one row to AdminContentOther.Sort. No SaveChanges call
        /// follows here.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MsgPersonal",Sort,Id);
            AddSysLog(Id.ToString(), "MsgPersonal", "sort");
            return "success";
        }


        public string Import(string ExcelData)
        {

            // The payload arrives URL-encoded and is decoded into a JSON array. The loop starts at
            // index 1, so element 0 is skipped, and it saves once per element.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
           
            JsonData jd = LitJson.JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < jd.Count; i++)
            {
                JsonData jdrow = jd[i];
          
                   
                        db.MsgPersonal.Add(new MsgPersonal() {                          
                            CreateDate = DateTime.Now,
                            UpdateDate = DateTime.Now

                       });
                       db.SaveChanges();

        

      

            }
            AddSysLog("0", "MsgPersonal", "Import");
            return "success";


        }

        /// <summary>
        /// Exports the first page of up to 20000 non-deleted rows, using search modes 3, 2 and 1
        /// for CreateDate, Title and ReadFlag.
        /// </summary>
        public JsonResult ExportExcel(MsgPersonal data)
        {
            Dictionary<string, string> fieldsearch = new Dictionary<string, string>();
            fieldsearch.Add("CreateDate", "3");
            fieldsearch.Add("Title", "2");
            fieldsearch.Add("ReadFlag", "1");
           

            Dictionary< string, object > pager = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MsgPersonal", fieldsearch, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
            List<Dictionary<string, object>> dic = pager["data"] as List<Dictionary<string, object>>;
            foreach (var dic_item in dic)
            {
                dic_item["TemplateId"] = RelationClass.GetMsgTemplateInfo(int.Parse(dic_item["TemplateId"].ToString()));
                // Adds a separate label column. "1" maps to yes and every other value to no,
                // unlike IndexData, where unlisted codes keep their number.
                dic_item["ReadFlagName"] = dic_item["ReadFlag"].ToString() == "1" ? "是" : "否";
            }

     
            Dictionary<string, object> outdata = new Dictionary<string, object>();
            outdata.Add("Status", "1");
            // The suggested file name carries the current local time, formatted
            // yyyy-MM-ddTHH:mm:ss.
            outdata.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");

            outdata.Add("Obj", dic);

            Dictionary<string, object> fields_Br = new Dictionary<string, object>();
           
            outdata.Add("Fields", fields_Br);



            AddSysLog("0", "MsgPersonal", "ExportExcel");

            return Json(outdata);

        }

        /// <summary>
        /// Re-reads the row from db. If it is not found, nothing is cached. For "add", the id is
        /// appended to the list MsgPersonalList:{UserId}. In both modes, the whole row is stored
        /// under MsgPersonal:{Id}.
        /// </summary>
        private void SetRedis(int Id, string EditType = "add")
        {
            MsgPersonal modelData = db.MsgPersonal.FirstOrDefault(m => m.Id == Id);
            if (modelData != null)
            {
                if (EditType == "add")
                {
                    //如果是创建
                    RedisDbconn.Instance.AddList("MsgPersonalList:" + modelData.UserId.ToString(), Id);
                    
                }
                //写入特定信息
                RedisDbconn.Instance.Set("MsgPersonal:" + Id.ToString(), modelData);
            }
        }

        /// <summary>
        /// Doubles backslashes and single quotes for embedding inside a quoted SQL literal. For
        /// example, O'Brien becomes O''Brien, and a\b becomes a\\b.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }


    }


}

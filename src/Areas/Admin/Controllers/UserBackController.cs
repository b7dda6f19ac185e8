/*
 * Serves the admin pages for UserBack records: page actions put permission info and filter text
 * into ViewBag for the views, while data actions read and change the "UserBack" table through
 * Library.AdminContentOther. Listing and export share one path: fetch rows filtered by Status>-1,
 * then replace the UserId and BackKind values with RelationClass lookups and add a yes/no
 * IsPhoneCallBack label. Delete, Open and Close only set Status to -1, 1 or 0, so a deleted row
 * stays in the table but drops out of both lists. Actions that change data write a system log
 * entry through AddSysLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Library;




namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// UserBackController
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class UserBackController : BaseController
    {   public UserBackController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
                // Sets a static connection string on OtherMySqlConn each time the controller is
                // built, so every later use of that class in the process reads this value.
                Library.OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["SqlConnStr"].ToString();

        }
    
        #region 页面操作
            /// <summary>
            /// Builds the filter text the Index view receives; no query runs here.
            /// </summary>
            public IActionResult Index(UserBack data,string right)
            {
                ViewBag.RightInfo = RightInfo;
                ViewBag.right = right;  

                #region 查询条件
                            string Condition = "";
                // Both parts are always appended, so the IsNullOrEmpty check below always passes.
                // With values 1 and 0 the result is `, where:
                // {IsPhoneCallBack:"1",BackStatus:"0"}`, after the trailing comma is trimmed.
                Condition += "IsPhoneCallBack:\"" + data.IsPhoneCallBack.ToString() + "\",";
                Condition += "BackStatus:\"" + data.BackStatus.ToString() + "\",";

                        if (!string.IsNullOrEmpty(Condition))
                        {
                            Condition = Condition.TrimEnd(',');
                            Condition = ", where: {" + Condition + "}";
                        }
                        ViewBag.Condition = Condition;
                #endregion
                return View();
            }

            /// <summary>
            /// Returns one page of rows as JSON for the list view, with the page number and page
            /// size coming from the grid request.
            /// </summary>
            public JsonResult IndexData(UserBack data,int page = 1, int limit = 30)
            {

                // Each key names a column that IndexData filters on; the values are codes handed
                // to IndexData unchanged.
                Dictionary<String, String> queryConditions = new Dictionary<string, string>();      //获取查询条件
                        queryConditions.Add("CreateDate", "3");
                        queryConditions.Add("IsPhoneCallBack", "1");
                        queryConditions.Add("BackStatus", "1");
                
                
                var db = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserBack", queryConditions, "Id desc", "0", page, limit, " and Status>-1", "*", true);
                var li = db["data"] as List<Dictionary<string, Object>>;
                            // int.Parse throws if a row's UserId or BackKind is not an integer
                            // text, which fails the whole request. After this loop those two
                            // fields hold lookup results instead of ids.
                            foreach (Dictionary<string, object> d in li)
                            {
                                d["UserId"] = RelationClass.GetUsersInfo(int.Parse(d["UserId"].ToString()));
                            // Only the text "1" maps to "是"; any other value, including "0", maps
                            // to "否".
                            d["IsPhoneCallBackName"] = d["IsPhoneCallBack"].ToString()=="1"?"是":"否";
                            d["BackKind"] = RelationClass.GetUserBackKindInfo(int.Parse(d["BackKind"].ToString()));
                    }
                return Json(db);
            }

            public IActionResult Add(string right)
            {
                ViewBag.RightInfo = RightInfo;
                ViewBag.right = right;

            return View();
            }

            /// <summary>
            /// Saves a new record from the posted form, storing only the three Seo fields, and
            /// returns the plain text "success" for the page script.
            /// </summary>
            [HttpPost]
            public string Add(UserBack data)
            {
                Dictionary<String, Object> queryConditions = new Dictionary<string, Object>();      //获取查询条件
                            queryConditions.Add("SeoTitle", data.SeoTitle);
                            queryConditions.Add("SeoKeyword", data.SeoKeyword);
                            queryConditions.Add("SeoDescription", data.SeoDescription);
                
                
                int InfoId = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("UserBack", queryConditions, 0, true);
                        AddSysLog(data.Id.ToString(), "UserBack", "add");
                        db.SaveChanges();
                return "success";
            }

            /// <summary>
            /// With no matching Id, including the default 0, the view gets an empty UserBack, so
            /// the same view serves as a blank form.
            /// </summary>
            public IActionResult Edit(string right,int Id=0)
            {
                ViewBag.RightInfo = RightInfo;
                ViewBag.right = right;

                UserBack data =db.UserBack.Where(m => m.Id == Id).FirstOrDefault()?? new UserBack();
                ViewBag.data = data; return View();
            }

            /// <summary>
            /// Updates only the three Seo fields of the row with data.Id; other columns keep their
            /// stored values.
            /// </summary>
            [HttpPost]
            public string Edit(UserBack data)
            {
                Dictionary<String, Object> queryConditions = new Dictionary<string, Object>();      //获取查询条件
                            queryConditions.Add("SeoTitle", data.SeoTitle);
                            queryConditions.Add("SeoKeyword", data.SeoKeyword);
                            queryConditions.Add("SeoDescription", data.SeoDescription);
                    
                    new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBack", queryConditions, data.Id);
                AddSysLog(data.Id.ToString(), "UserBack", "update");
                db.SaveChanges();
                return "success";
            }

            /// <summary>
            /// Id is a comma-separated list, for example "3,7", which sets Status to -1 on rows 3
            /// and 7. The log entry is written before the loop, and a piece that int.Parse rejects
            /// stops the loop, leaving earlier rows already changed.
            /// </summary>
            [HttpPost]
            public string Delete(string Id)
            {
                var idList = Id.Split(',');
                AddSysLog(Id, "UserBack", "del");
                foreach (var item in idList)
                {
                    var i = int.Parse(item);
                    Dictionary<String, Object> queryConditions = new Dictionary<string, Object>();      //获取查询条件
                                                queryConditions.Add("Status", -1);
                    
                    new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBack",queryConditions, i);
                }
                db.SaveChanges();
                return "success";
            }

            /// <summary>
            /// Same list handling as Delete, but sets Status to 1, which brings a deleted or closed
            /// row back into the lists.
            /// </summary>
            public string Open(string Id)
            {
                var idList = Id.Split(',');
                AddSysLog(Id, "UserBack", "open");
                foreach (var item in idList)
                {
                    var i = int.Parse(item);
                    Dictionary<String, Object> queryConditions = new Dictionary<string, Object>();      //获取查询条件
                                                queryConditions.Add("Status", 1);
                    
                    new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBack",queryConditions, i);
                }
                db.SaveChanges();
                return "success";
            }

            /// <summary>
            /// Same list handling as Delete, but sets Status to 0; these rows still pass the
            /// Status&gt;-1 filter, so they stay listed.
            /// </summary>
            public string Close(string Id)
            {
                var idList = Id.Split(',');
                AddSysLog(Id, "UserBack", "close");
                foreach (var item in idList)
                {
                    var i = int.Parse(item);
                    Dictionary<String, Object> queryConditions = new Dictionary<string, Object>();      //获取查询条件
                                                queryConditions.Add("Status", 0);
                    
                    new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("UserBack",queryConditions, i);
                }
                db.SaveChanges();
                return "success";
            }

            /// <summary>
            /// Passes the new sort value and the row id to AdminContentOther.Sort; unlike the other
            /// changing actions, it does not call db.SaveChanges.
            /// </summary>
            public string Sort(int Id, int Sort)
            {
                new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("UserBack", Sort, Id);
                AddSysLog(Id.ToString(), "UserBack", "sort");
                return "success";
            }

            /// <summary>
            /// Expects URL-encoded JSON holding an array of row objects. The loop starts at index
            /// 1, so element 0 is skipped and never imported.
            /// </summary>
            public string Import(string ExcelData)
            {
                ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
                LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(ExcelData);
                for (int i = 1; i < jsonData.Count; i++)
                {
                    LitJson.JsonData json = jsonData[i];
                    db.UserBack.Add(new UserBack { CreateDate=DateTime.Now,UpdateDate=DateTime.Now,
                                                SeoTitle = json["SeoTitle"].ToString(),
                                                SeoKeyword = json["SeoKeyword"].ToString(),
                                                SeoDescription = json["SeoDescription"].ToString()
                                        });
                    // Saves once per row, so if a later row fails, the rows before it are already
                    // stored.
                    db.SaveChanges();
                }
                AddSysLog("0", "UserBack", "Import");
                return "success";
            }

            /// <summary>
            /// Applies the same row changes as IndexData, then wraps the rows for the export page
            /// script.
            /// </summary>
            public JsonResult ExportExcel(UserBack data)
            {
                Dictionary<String,String> queryConditions = new Dictionary<string, string>();      //获取查询条件
                                        queryConditions.Add("CreateDate", "3");
 queryConditions.Add("IsPhoneCallBack", "1");
 queryConditions.Add("BackStatus", "1");

                // Takes one page of up to 20000 rows and, like the list page, leaves soft-deleted rows out.
                var db = new Library.AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("UserBack",queryConditions, "Id desc", "0", 1, 20000, " and Status>-1", "", false);
                var li = db["data"] as List<Dictionary<string, Object>>;
                            foreach (Dictionary<string, object> d in li)
                            {
                                d["UserId"] = RelationClass.GetUsersInfo(int.Parse(d["UserId"].ToString()));
                            d["IsPhoneCallBackName"] = d["IsPhoneCallBack"].ToString()=="1"?"是":"否";
                            d["BackKind"] = RelationClass.GetUserBackKindInfo(int.Parse(d["BackKind"].ToString()));
                }

                // Info holds the file name with a timestamp in yyyy-MM-ddTHH:mm:ss form, Obj holds
                // the rows, and Fields is left empty.
                Dictionary<String,Object> dic = new Dictionary<string, object>() {
                                                { "Status","1" },
                                                { "Info","Excel报表-"+ DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")+".xlsx"},
                                                { "Obj",li},
                                                { "Fields", new Dictionary<String,Object>()
                                                }};
                AddSysLog("0", "UserBack", "ExportExcel");
                return Json(dic);
            }
        #endregion

    }
}

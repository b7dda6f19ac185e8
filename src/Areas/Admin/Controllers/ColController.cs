/*
 * Manages a tree of columns in the admin area, where each column's ColId is its parent's ColId
 * plus a three-digit segment, so a column's ancestors are prefixes of its ColId. The list actions
 * read through AdminContentOther and the bsdb context and shape the rows for a tree view. Add and
 * Edit pick the next free child code under a parent, check that the English name is unique within
 * the top-level branch, and save through bsdb. When Edit moves a column, it rewrites the codes of
 * the column's descendants; for branches 001 and 003 it also rewrites the linked Articles or
 * Advertisment rows with raw SQL through dbconn. After each change, SetRedis rebuilds the Redis
 * list of active descendants under the affected parent code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.BsModels;
using Library;

using LitJson;
using CSRedis;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Each ColId segment is exactly three zero-padded digits. That fixed width lets this
    /// controller use string ordering, Substring(0, Length - 3) for the parent code and StartsWith
    /// for descendants.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class ColController : BaseController
    {
        public ColController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This request's raw-SQL connection string is set from configuration each time the
            // controller is constructed, before any action runs; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }
        /// <summary>
        /// Builds a filter fragment from the query's ColName and ColEnName for the view. For
        /// example, the names News and news give , where: {ColName:"News",ColEnName:"news"} once
        /// the trailing comma is trimmed, and a null name becomes an empty quoted value.
        /// </summary>
        public IActionResult Index(Col data, string right, string CurColId)
        {
            ViewBag.SysUserName = SysUserName;
            ViewBag.RightInfo = RightInfo;
            ViewBag.CurColId = CurColId;
            ViewBag.right = right;
            string Condition = "";
            Condition += "ColName:\"" + data.ColName + "\",";
            Condition += "ColEnName:\"" + data.ColEnName + "\",";
            if (!string.IsNullOrEmpty(Condition))
            {
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;
            
            return View();
        }

        /// <summary>
        /// Returns the columns under CurColId as a flat list of id/pid nodes for a tree view, and
        /// fills in a URL for any column whose Url is blank.
        /// </summary>
        public JsonResult IndexData(Col data, string CurColId, int page = 1, int limit = 30)
        {
            Dictionary<string, string> Condition = new Dictionary<string, string>();
            Condition.Add("ColName", "2");
            Condition.Add("ColEnName", "2");
           
                
            // LIKE with a trailing % keeps CurColId and all of its descendants, and an empty or
            // null CurColId matches every row. The value is escaped because it is concatenated
            // into SQL.
            string AreaWhere =" and ColId like '"+ SqlEscape(CurColId) + "%'";

            Dictionary<string, object> PagedData = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("Col", Condition, "ColId asc", "False", page, limit, AreaWhere, "*", true);
            // Only the rows are used; any other entries AdminContentOther puts in PagedData are
            // not returned to the client.
            List<Dictionary<string, object>> Obj = PagedData["data"] as List<Dictionary<string, object>>;

            List<Dictionary<string, object>> Info = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> dr in Obj)
            {
                string ColId = dr["ColId"].ToString();
                string Url= dr["Url"].ToString();
                // The URL is built from the English names of the column and its ancestors, walking
                // prefixes from the full ColId down to six characters, so the top-level segment is
                // left out. For ColId 001002005, the prefixes 001002005 and 001002 give /{name of
                // 001002}/{name of 001002005}. A prefix with no row adds nothing, a
                // three-character ColId gets an empty URL, and each prefix costs one database
                // query.
                if (string.IsNullOrEmpty(Url))
                {
                    Url = "";
                    int obtainId=ColId.Length;
                    while (obtainId >= 6)
                    {

                        string subcolid = ColId.Substring(0, obtainId);
                        Col subcol = bsdb.Col.Where(m => m.ColId == subcolid).FirstOrDefault();
                        if (subcol!=null)
                        {
                            Url = "/" + subcol.ColEnName + Url;
                        }
                        obtainId -= 3;
                    }
                }

                Dictionary<string, object> data_temp = new Dictionary<string, object>();
                // Id and ParentId must parse as integers or the whole request throws; ParentId 0
                // marks a top-level node.
                data_temp.Add("id", int.Parse(dr["Id"].ToString()));
                data_temp.Add("pid", int.Parse(dr["ParentId"].ToString()));
                data_temp.Add("title", dr["ColName"].ToString());
                data_temp.Add("url", Url);
                data_temp.Add("ColId", ColId);
                // Status "1" shows the first label, and every other value, including 0, shows the
                // second.
                data_temp.Add("Status", (dr["Status"].ToString() == "1" ? "正常" : "关闭"));
                Info.Add(data_temp);
            }

            JsonResult jsonResult = Json(Info);

            return jsonResult;
        }
        /// <summary>
        /// Shows the add form; when no parent is given, it defaults to the 001 branch.
        /// </summary>
        public IActionResult Add(string right, string PColId, string CurColId)
        {
            ViewBag.SysUserName = SysUserName;
            ViewBag.right = right;
            ViewBag.CurColId = CurColId;

            if (string.IsNullOrEmpty(PColId))
            {
                PColId = "001";
            }
            ViewBag.PColId = PColId;

            return View();
        }

        [HttpPost]
        public string Add(Col col, string PColId = "", string CurColId = "")
        {

            string ColId = "";

            // Direct children of PColId are rows with that prefix and exactly three more
            // characters. Because segments are zero-padded, descending string order puts the
            // highest number first. Under 001 with children up to 001007, 007 becomes 8, is padded
            // back to 008, and the new ColId is 001008; with no children the first code is 001001.
            int len = PColId.Length + 3;
            Col maxcol = bsdb.Col.Where(m => m.ColId.StartsWith(PColId) && m.ColId.Length == len).OrderByDescending(m => m.ColId).FirstOrDefault();

            if (maxcol != null)
            {
                string maxcolid = maxcol.ColId;
                int intcolid = int.Parse(maxcolid.Substring(maxcolid.Length - 3)) + 1;
                ColId = intcolid.ToString();
                for (int i = 0; i < (3 - intcolid.ToString().Length); i++)
                {
                    ColId = "0" + ColId;
                }
                ColId = PColId + ColId;
            }
            else
            {

                ColId = PColId + "001";
            }


            // ParentId comes from the parent row's Id; an empty PColId and a missing parent row
            // both give 0.
            Col parent = bsdb.Col.Where(m => m.ColId == PColId).FirstOrDefault() ?? new Col();
            int pid = 0;
            if (!string.IsNullOrEmpty(PColId))
            {
                pid = parent.Id;
            }

            string EnName = col.ColEnName;

            // A blank English name is produced by translating ColName, then removing spaces and
            // apostrophes and lowercasing, so a translation such as About Us is stored as aboutus.
            if (string.IsNullOrEmpty(EnName))
            {
                EnName = new PublicFunction().TranslateZHToEn(col.ColName);
                EnName = EnName.Replace(" ", "").Replace("'", "").ToLower();
               
            }

            // Uniqueness is checked only within the new column's top-level branch, the first three
            // characters of its ColId, so another branch may reuse the same English name. A clash
            // returns the error text and nothing is saved.
            string CheckCol = ColId.Substring(0, 3);
            Col temp = bsdb.Col.Where(m => m.ColId.StartsWith(CheckCol) && m.ColEnName == EnName).FirstOrDefault();
            if (temp != null)
            {
                return "英文名已存在";
            }


            Col c = bsdb.Col.Add(new Col
            {
                ColId = ColId,
                ColName = col.ColName,
                ColEnName = EnName,
                ColPicPath = col.ColPicPath,
                ColDetail = col.ColDetail,
                Recommend = col.Recommend,
                Url = col.Url,
                Contents = col.Contents,
                CreateDate = DateTime.Now,
                SeoTitle = col.SeoTitle,
                SeoKeyword = col.SeoKeyword,
                SeoDescription = col.SeoDescription,
                ParentId = pid,
                Status = 1
            }).Entity;
            // Once saved, the entity's Id is read for the log entry below.
            bsdb.SaveChanges();

            AddSysLog(c.Id.ToString(), "Col", "add");
            // Rebuilds the parent's cached list so that it includes the new column, which starts
            // with Status 1.
            SetRedis(PColId);

            return "success";
        }




        /// <summary>
        /// Loads the column by ColId for the edit form; an unknown ColId yields an empty Col so the
        /// view still renders.
        /// </summary>
        public IActionResult Edit(string right, string ColId, string PColId, string CurColId, int Id = 0)
        {
            ViewBag.SysUserName = SysUserName;
            ViewBag.right = right;
            ViewBag.CurColId = CurColId;

            if (string.IsNullOrEmpty(PColId))
            {
                PColId = "001";
            }
            ViewBag.PColId = PColId;

            Col data = bsdb.Col.Where(m => m.ColId == ColId).FirstOrDefault() ?? new Col();
            ViewBag.data = data;
            return View();
        }

        [HttpPost]
        public string Edit(Col col, string OldEnName, string PColId = "", string CurColId = "")
        {

           
            string ColId = "";

            // The next free child code under PColId is computed exactly as in Add, but it is used
            // only if the column moves to a new parent below.
            int len = PColId.Length + 3;
            Col maxcol = bsdb.Col.Where(m => m.ColId.StartsWith(PColId) && m.ColId.Length == len).OrderByDescending(m => m.ColId).FirstOrDefault();

            if (maxcol != null)
            {
                string maxcolid = maxcol.ColId;
                int intcolid = int.Parse(maxcolid.Substring(maxcolid.Length - 3)) + 1;
                ColId = intcolid.ToString();
                for (int i = 0; i < (3 - intcolid.ToString().Length); i++)
                {
                    ColId = "0" + ColId;
                }
                ColId = PColId + ColId;
            }
            else {
     
                ColId = PColId + "001";
            }

           

            string EnName = col.ColEnName;

            if (string.IsNullOrEmpty(EnName))
            {
               
                EnName = new PublicFunction().TranslateZHToEn(col.ColName);
                EnName = EnName.Replace(" ", "").Replace("'", "").ToLower();

            }

            // The uniqueness scope is taken from PColId here. Rows whose English name equals
            // OldEnName are ignored, so saving a column with its unchanged name does not clash
            // with itself.
            string CheckCol = PColId.Substring(0, 3);
           

            Col temp = bsdb.Col.Where(m => m.ColId.StartsWith(CheckCol) && m.ColEnName == EnName && m.ColEnName != OldEnName).FirstOrDefault();
            if (temp != null)
            {
                return "英文名已存在";
            }



            string OldPColId = null;
            Col c = bsdb.Col.Where(m => m.ColId == col.ColId).FirstOrDefault();
            if (c != null)
            {
                // A move is detected when the stored ColId does not start with the submitted
                // parent code. For example, ColId 001002005 with PColId 001003 compares 001002
                // with 001003, so the column moves and takes the next free code under 001003.
                if (PColId!= col.ColId.Substring(0, PColId.Length))
                {
                    // Linked rows in Articles (branch 001) or Advertisment (branch 003) are
                    // rewritten by raw SQL that runs at once, before SaveChanges. CONCAT keeps
                    // everything after the old code because MySQL SUBSTRING is 1-based. For
                    // example, 001002005007 under old code 001002005 and new code 001003004
                    // becomes 001003004007.
                    if (col.ColId.Substring(0, 3) == "001")
                    {
                        //转更新栏目文章关系
                        dbconn.op("update Articles set ColId=CONCAT('" + SqlEscape(ColId) + "', SUBSTRING(ColId, " + (col.ColId.Length + 1) + ")) where ColId like '" + SqlEscape(col.ColId) + "%'");
                    }
                    else if (col.ColId.Substring(0, 3) == "003")
                    {
                        //转更新栏目广告关系
                        dbconn.op("update Advertisment set ColId=CONCAT('" + SqlEscape(ColId) + "', SUBSTRING(ColId, " + (col.ColId.Length + 1) + ")) where ColId like '" + SqlEscape(col.ColId) + "%'");
                    }
                    string OldColId = col.ColId;
                    // Every descendant at any depth gets the new prefix with its tail kept. These
                    // tracked changes are written together with the column itself by the
                    // SaveChanges call below.
                    foreach (Col sub in bsdb.Col.Where(m => m.ColId.StartsWith(OldColId) && m.ColId.Length > OldColId.Length).ToList())
                    {
                        sub.ColId = ColId + sub.ColId.Substring(OldColId.Length);
                    }
                    // The old parent code is kept so that its cached list can also be rebuilt
                    // after saving.
                    OldPColId = OldColId.Substring(0, OldColId.Length - 3);
                    c.ColId = ColId;
                    //转更新栏目父级连接
                    if (!string.IsNullOrEmpty(PColId))
                    {
                        Col parent = bsdb.Col.Where(m => m.ColId == PColId).FirstOrDefault() ?? new Col();
                        c.ParentId = parent.Id;
                    }
                }

                // These fields are copied whether or not the column moved; Status, Sort and
                // CreateDate keep their stored values.
                c.ColName = col.ColName;
                c.ColEnName = EnName;
                c.ColPicPath = col.ColPicPath;
                c.ColDetail = col.ColDetail;
                c.Recommend = col.Recommend;
                c.Url = col.Url;
                c.Contents = col.Contents;
                c.UpdateDate = DateTime.Now;
                c.SeoTitle = col.SeoTitle;
                c.SeoKeyword = col.SeoKeyword;
                c.SeoDescription = col.SeoDescription;
                bsdb.SaveChanges();
            }
            else
            {
                // When no row has the submitted ColId, the column is inserted with that ColId as
                // given rather than the computed one.
                int pid = 0;
                if (!string.IsNullOrEmpty(PColId))
                {
                    Col parent = bsdb.Col.Where(m => m.ColId == PColId).FirstOrDefault() ?? new Col();
                    pid = parent.Id;
                }
                Col c1 = bsdb.Col.Add(new Col
                {
                    ColId = col.ColId,
                    ColName = col.ColName,
                    ColEnName = EnName,
                    ColPicPath = col.ColPicPath,
                    ColDetail = col.ColDetail,
                    Recommend = col.Recommend,
                    Url = col.Url,
                    Contents = col.Contents,
                    CreateDate = DateTime.Now,
                    SeoTitle = col.SeoTitle,
                    SeoKeyword = col.SeoKeyword,
                    SeoDescription = col.SeoDescription,
                    ParentId = pid,
                    Status = 1
                }).Entity;
                bsdb.SaveChanges();
            }

            // The log records the posted Id, not the Id of the row that was looked up.
            AddSysLog(col.Id.ToString(), "Col", "update");
            SetRedis(PColId);
            if (OldPColId != null)
            {
                SetRedis(OldPColId);
            }

            return "success";
        }

        public string Delete(string Id)
        {
            // Id is a comma-separated list of numeric ids; an item that is not an integer makes
            // int.Parse throw partway through the loop, after earlier items were handled.
            string[] IdArr = Id.Split(',');
            List<string> oldcols = new List<string>();
            AddSysLog(Id, "Col", "del");
            foreach (string BackId in IdArr)
            {
                int tid = int.Parse(BackId);
                // Each column's parent ColId is captured before its row is deleted, because the cache is
                // refreshed after the loop. The list skips duplicates so each key is rebuilt only
                // once.
                Col c = bsdb.Col.Where(m => m.Id == tid).FirstOrDefault() ?? new Col();
                if (c.ColId != null && !oldcols.Contains(c.ColId.Substring(0, c.ColId.Length - 3)))
                {
                    oldcols.Add(c.ColId.Substring(0, c.ColId.Length - 3));
                }
                // Each row is removed through AdminContentOther; the SaveChanges call after the
                // loop writes any changes tracked by bsdb.
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Delete("Col", tid);
            }
            bsdb.SaveChanges();

            // SetRedis is given each deleted column's parent ColId, so it rebuilds that parent's
            // descendant list.
            foreach (string ColId in oldcols)
            {
                SetRedis(ColId);
            }

            string returnstr = "success";
            return returnstr;
        }

        /// <summary>
        /// Sets Status 1 for each listed id and rebuilds that column's parent cache, because
        /// SetRedis keeps only rows with Status 1. An id with no row skips the cache step, and
        /// parents shared by several ids are rebuilt once per id.
        /// </summary>
        public string Open(string Id)
        {
            string[] IdArr = Id.Split(',');
            AddSysLog(Id, "Col", "open");
            foreach (string BackId in IdArr)
            {
                int sid = int.Parse(BackId);
                Dictionary<string, object> Condition = new Dictionary<string, object>();
                Condition.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("Col", Condition, sid);
                string ColId = bsdb.Col.Where(m => m.Id == sid).Select(m => m.ColId).FirstOrDefault();
                if (ColId != null) SetRedis(ColId.Substring(0, ColId.Length - 3));
            }
            bsdb.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Same steps as Open with Status 0, so closed columns drop out of their parent's cached
        /// list.
        /// </summary>
        public string Close(string Id)
        {
            string[] IdArr = Id.Split(',');

            AddSysLog(Id, "Col", "close");
            foreach (string BackId in IdArr)
            {
                int sid = int.Parse(BackId);
                Dictionary<string, object> Condition = new Dictionary<string, object>();
                Condition.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Edit("Col", Condition, sid);
                string ColId = bsdb.Col.Where(m => m.Id == sid).Select(m => m.ColId).FirstOrDefault();
                if (ColId != null) SetRedis(ColId.Substring(0, ColId.Length - 3));
            }
            bsdb.SaveChanges();

            return "success";
        }


        /// <summary>
        /// Only the stored Sort value changes here through AdminContentOther; SetRedis is not
        /// called.
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).Sort("Col", Sort, Id);
            AddSysLog(Id.ToString(), "Col", "sort");
            return "success";
        }

        public string Import(string ExcelData)
        {
            // ExcelData arrives as URL-encoded JSON. The loop starts at index 1, so the first
            // element of the array produces no row, and each row is saved on its own.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData data = JsonMapper.ToObject(ExcelData);
            for (int i = 1; i < data.Count; i++)
            {
                JsonData jd = data[i];
                bsdb.Col.Add(new Col
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                bsdb.SaveChanges();
            }
            AddSysLog("0", "Col", "Import");

            return "success";
        }
        public JsonResult ExportExcel(Col data)
        {
            Dictionary<string, string> Condition = new Dictionary<string, string>();
            Condition.Add("ColName", "2");
            Condition.Add("ColEnName", "2");


            // Exports up to 20000 columns, newest Id first, with no area filter; the file name
            // carries the current time and Fields is sent empty.
            Dictionary<string, object> PagedData = new AdminContentOther(_accessor.HttpContext, PublicFunction.BsTables).IndexData("Col", Condition, "Id desc", "False", 1, 20000, "", "",false );
            List<Dictionary<string, object>> Obj = PagedData["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> jsonData = new Dictionary<string, object>();
            jsonData.Add("Status", "1");
            jsonData.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            jsonData.Add("Obj", Obj);
            Dictionary<string, object> Fields = new Dictionary<string, object>();
            jsonData.Add("Fields", Fields);
            AddSysLog("0", "Col", "ExportExcel");
            return Json(jsonData);
        }

        /// <summary>
        /// Stores under key Col:{ColId} every active descendant at any depth, ordered by Sort
        /// descending, then Id ascending. The key is cleared before the list is added so stale
        /// entries do not remain. An empty ColId matches every active column.
        /// </summary>
        void SetRedis(string ColId)
        {
            int len = ColId.Length;
            List<Col> data = bsdb.Col.Where(m => m.ColId.StartsWith(ColId) && m.ColId.Length>len && m.Status == 1).OrderByDescending(m => m.Sort).ThenBy(m => m.Id).ToList();
            RedisDbconn.Instance.Clear("Col:" + ColId);
            RedisDbconn.Instance.AddList("Col:"+ ColId, data.ToArray());
        }

        /// <summary>
        /// Backslashes are doubled, as MySQL string literals treat them as escapes by default, and
        /// then single quotes are doubled. So O'Brien becomes O''Brien and a\b becomes a\\b, and
        /// null becomes an empty string.
        /// </summary>
        static string SqlEscape(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}

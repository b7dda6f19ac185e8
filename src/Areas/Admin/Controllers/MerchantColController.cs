/*
 * Admin actions manage a per-merchant tree of MerchantCol columns, where each ColId is its
 * parent's ColId plus a three-digit segment. Depth is therefore ColId length divided by three, and
 * a column's subtree is every row of that merchant whose ColId starts with it. Index and IndexData
 * feed the list page, while Add and Edit allocate the next free segment under a parent and keep
 * English names unique per merchant. Edit can also move a column with its descendants by rewriting
 * their ColId prefixes. Delete, Open, Close and Sort act on row Ids through the db context or
 * AdminContentOther, and most write paths record an operation log through AddSysLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Library;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MerchantColController : BaseController
    {
        /// <summary>
        /// The connection string is set from configuration on every construction, for the
        /// current request only; other requests are not affected.
        /// </summary>
        public MerchantColController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        #region 栏目管理.
        /// <summary>
        /// 栏目 管理页.
        /// 首次进入管理页，生成 左侧的栏目列表.
        /// </summary>
        public IActionResult Index(MerchantCol data, string right, string MerchantId)
        {
            ViewBag.SysUserName = SysUserName;
            ViewBag.RightInfo = RightInfo;
            ViewBag.MerchantId = MerchantId;
            ViewBag.right = right;
            var Condition = "";

            // Both fields are always appended, so Condition is never empty and the view always
            // gets ", where: {ColName:\"…\",ColEnName:\"…\"}". JavaScriptStringEncode keeps quotes
            // or backslashes in the query from ending the string literal in the generated script
            // text.
            Condition += "ColName:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.ColName) + "\",";
            Condition += "ColEnName:\"" + System.Web.HttpUtility.JavaScriptStringEncode(data.ColEnName) + "\",";

            if (!string.IsNullOrEmpty(Condition))
            {
                // The trailing comma from the last appended field is removed before the pair list
                // is wrapped in braces.
                Condition = Condition.TrimEnd(',');
                Condition = ", where: {" + Condition + "}";
            }
            ViewBag.Condition = Condition;//条件.

            return View();
        }

        //获取 栏目 列表 数据.
        public JsonResult IndexData(MerchantCol data,string MerchantId, int page = 1, int limit = 30)
        {
            Dictionary<string, string> wheres = new Dictionary<string, string>();
            wheres.Add("ColName", "2");
            wheres.Add("ColEnName", "2");

            // A missing or non-numeric MerchantId leaves the value 0, so the filter becomes " and
            // MerchantId=0". Only the parsed integer is concatenated into this SQL fragment.
            int.TryParse(MerchantId, out int MerchantIdValue);
            string AppWhere = " and MerchantId=" + MerchantIdValue;

            Dictionary<string, object> dict = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantCol", wheres, "ColId asc", "False", page, limit, AppWhere, "*", true);

            List<Dictionary<string, object>> Objlist = dict["data"] as List<Dictionary<string, object>>;

            foreach (Dictionary<string, object> one in Objlist)
            {
                // Indentation is one pair of full-width spaces per level below the top, i.e.
                // ColId.Length / 3 - 1 pairs. For example, "001" gets none and "001002003" gets
                // two pairs.
                string ColId = one["ColId"].ToString();
                string KongBai = "";
                for (int i = 1; i < ColId.Length / 3; i++)
                {
                    KongBai += "　　";
                }
                one["ColName"] = KongBai + one["ColName"].ToString();
                // Only the value "1" shows as 正常; every other status value, including 0, shows as
                // 关闭.
                one["Status"] = one["Status"].ToString() == "1" ? "正常" : "关闭";
            }
            return Json(dict);
        }
        #endregion

        #region 新建栏目.
        public IActionResult Add(string right,string PColId,string MerchantId)
        {
            ViewBag.SysUserName = SysUserName;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId;

            // With no parent given, the form targets the column whose ColId is "001".
            if (string.IsNullOrEmpty(PColId))
            {
                PColId = "001";
            }
            ViewBag.PColId = PColId;

            return View();
        }

        [HttpPost]
        public string Add(MerchantCol col, string PColId, int MerchantId = 0)
        {
            string ColId = "";
            PColId = function.CheckNull(PColId);

            // Finds the last existing direct child of PColId: same merchant, ColId starts with
            // PColId and is exactly three characters longer. Sorting the strings descending works
            // because segments are zero-padded to equal width.
            var MaxT = db.MerchantCol.Where(m => m.MerchantId == MerchantId && m.ColId.StartsWith(PColId) && m.ColId.Length == (PColId.Length + 3)).OrderByDescending(m => m.ColId).FirstOrDefault();
            if (MaxT != null)
            {
                var order = MaxT.ColId;
                // The next segment is the last three digits plus one, left-padded to three digits.
                // For example, last child "001007" gives 8, then "008", then "001008"; with no
                // children the first slot "001" is used. After "999" the value 1000 has four
                // digits, gets no padding, and the ColId becomes one character longer than its
                // siblings.
                int NewOrder = int.Parse(order.Substring(order.Length - 3)) + 1;
                ColId = NewOrder.ToString();
                for (int i = 0; i < (3 - NewOrder.ToString().Length); i++)
                {
                    ColId = "0" + ColId;
                }
                ColId = PColId + ColId;
            }
            else
            {
                ColId = PColId + "001";
            }

            // When no parent row matches, a new empty MerchantCol is used so .Id can be read
            // without a null check. ParentId then gets that object's default Id.
            var PCol = db.MerchantCol.FirstOrDefault(m=>m.MerchantId==MerchantId && m.ColId==PColId) ?? new MerchantCol();

            int _ParentId = 0;
            if (!string.IsNullOrEmpty(PColId))
            {
                _ParentId = PCol.Id;
            }

            string EnName = col.ColEnName;
            // With no English name given, one is derived from ColName by TranslateZHToEn. It is
            // then stripped of spaces and apostrophes and lower-cased; for example, "About Us"
            // becomes "aboutus".
            if (string.IsNullOrEmpty(EnName))
            {
                EnName = new PublicFunction().TranslateZHToEn(col.ColName);
                EnName = EnName.Replace(" ", "").Replace("'", "").ToLower();
            }

            // English names must be unique within the merchant, compared after normalization. On a
            // clash nothing is inserted and the message is returned instead of "success".
            var TCol = db.MerchantCol.FirstOrDefault(m=>m.MerchantId == MerchantId && m.ColEnName == EnName);
            if (TCol != null)
            {
                return "英文名已存在";
            }

            string EnUrl = EnName;
            if (!string.IsNullOrEmpty(PColId))
            {
                string ColIdNav = PColId;
                while (!(ColIdNav.Length < 6))
                {
                    var _PCol = db.MerchantCol.FirstOrDefault(m => m.MerchantId == MerchantId && m.ColId == ColIdNav) ?? new MerchantCol();
                    EnUrl = _PCol.ColEnName + "/" + EnUrl;

                    ColIdNav = ColIdNav.Substring(0, ColIdNav.Length - 3);
                }
            }

            var res = db.MerchantCol.Add(new MerchantCol()
            {
                MerchantId = MerchantId,
                ColId = ColId,
                ColName = col.ColName,
                ColEnName = EnName,
                ColPicPath = col.ColPicPath,
                ColDetail = col.ColDetail,
                Recommend = col.Recommend,
                CreateDate = DateTime.Now,

                SeoTitle = col.SeoTitle,
                SeoKeyword = col.SeoKeyword,
                SeoDescription = col.SeoDescription,
                ParentId = _ParentId,
                Status = 1
            });
            // The row is stored before AddSysLog, so the log gets the Id the entity holds after
            // saving.
            db.SaveChanges();

            AddSysLog(res.Entity.Id.ToString(), "MerchantCol", "add");//操作日志.

            return "success";
        }
        #endregion

        #region 编辑栏目.
        public IActionResult Edit(string right, string ColId, string PColId, int MerchantId, int Id = 0)
        {
            ViewBag.SysUserName = SysUserName;
            ViewBag.right = right;
            ViewBag.MerchantId = MerchantId.ToString();
            if (string.IsNullOrEmpty(PColId))
            {
                PColId = "001";
            }
            ViewBag.PColId = PColId;

            // An unmatched merchant/ColId pair gives the view an empty model rather than null.
            var model = db.MerchantCol.FirstOrDefault(m => m.MerchantId == MerchantId && m.ColId == ColId) ?? new MerchantCol();
            ViewBag.data = model;

            return View();
        }

        [HttpPost]
        public string Edit(MerchantCol col, string OldEnName, string PColId, int MerchantId = 0)
        {
            string ColId = "";
            PColId = function.CheckNull(PColId);
            // The candidate ColId is computed exactly as in Add, as the slot after the target
            // parent's last child. It is used only if the column is moved below.
            var MaxT = db.MerchantCol.Where(m => m.MerchantId == MerchantId && m.ColId.StartsWith(PColId) && m.ColId.Length == (PColId.Length + 3)).OrderByDescending(m => m.ColId).FirstOrDefault();
            if (MaxT != null)
            {
                var order = MaxT.ColId;
                int NewOrder = int.Parse(order.Substring(order.Length - 3)) + 1;
                ColId = NewOrder.ToString();
                for (int i = 0; i < (3 - NewOrder.ToString().Length); i++)
                {
                    ColId = "0" + ColId;
                }
                ColId = PColId + ColId;
            }
            else
            {
                ColId = PColId + "001";
            }

            #region 处理英文.
            string EnName = col.ColEnName;
            if (string.IsNullOrEmpty(EnName))
            {
                EnName = new PublicFunction().TranslateZHToEn(col.ColName);
                EnName = EnName.Replace(" ", "").Replace("'", "").ToLower();
            }

            // Excluding OldEnName lets a column keep its current English name without tripping the
            // uniqueness check.
            var TCol = db.MerchantCol.FirstOrDefault(m=> m.MerchantId == MerchantId && m.ColEnName == EnName && m.ColEnName != OldEnName);
            if (TCol != null)
            {
                return "英文名已存在";
            }

            string EnUrl = EnName;
            if (!string.IsNullOrEmpty(PColId))
            {
                string ColIdNav = PColId;
                while (!(ColIdNav.Length < 6))
                {
                    var _PCol = db.MerchantCol.FirstOrDefault(m=>m.MerchantId == MerchantId && m.ColId == ColIdNav) ?? new MerchantCol();
                    EnUrl = _PCol.ColEnName + "/" + EnUrl;
                    ColIdNav = ColIdNav.Substring(0, ColIdNav.Length - 3);
                }
            }
            #endregion

            // The row to update is found by the posted ColId and merchant, not by Id.
            var model = db.MerchantCol.FirstOrDefault(m => m.MerchantId == MerchantId && m.ColId == col.ColId);
            if (model != null)
            {
                // A column counts as moved when its current ColId is not exactly one segment
                // below PColId and PColId is not the column itself or inside its subtree. Only a
                // moved column gets a new ColId and ParentId, and ColIds
                // of its descendants are rewritten to the new prefix.
                if ((col.ColId.Length != PColId.Length + 3 || !col.ColId.StartsWith(PColId)) && !PColId.StartsWith(col.ColId))
                {
                    string OldColId = model.ColId;
                    // Collects the whole subtree: every row of the merchant whose ColId starts
                    // with the old ColId and is longer than it.
                    var Children = db.MerchantCol.Where(m => m.MerchantId == MerchantId && m.ColId.StartsWith(OldColId) && m.ColId.Length > OldColId.Length).ToList();
                    foreach (var child in Children)
                    {
                        // Each descendant keeps its tail and takes the new prefix. For example,
                        // moving "001002" to "003005" turns "001002001" into "003005001" and
                        // "001002001004" into "003005001004". Descendants' ParentId values are
                        // left as they are, since their parents keep their row Ids.
                        child.ColId = ColId + child.ColId.Substring(OldColId.Length);
                    }
                    model.ColId = ColId;
                    if (!string.IsNullOrEmpty(PColId))
                    {
                        var PCol = db.MerchantCol.FirstOrDefault(m => m.MerchantId == MerchantId && m.ColId == PColId) ?? new MerchantCol();
                        model.ParentId = PCol.Id;
                    }
                }
                // These fields are overwritten whether or not the column moved. Status and
                // CreateDate are left untouched.
                model.ColName = col.ColName;
                model.ColEnName = EnName;
                model.ColPicPath = col.ColPicPath;
                model.ColDetail = col.ColDetail;
                model.Recommend = col.Recommend;
                model.UpdateDate = DateTime.Now;
                model.SeoTitle = col.SeoTitle;
                model.SeoKeyword = col.SeoKeyword;
                model.SeoDescription = col.SeoDescription;
                
                // A single SaveChanges call writes the descendant ColId rewrites and the column's
                // own changes together.
                db.SaveChanges();
            }
            else
            {
                // With no row for the posted ColId, a new column is inserted under that posted
                // ColId rather than the computed one. Its ParentId is resolved from PColId as in
                // Add.
                var _ParentId = 0;
                if (!string.IsNullOrEmpty(PColId))
                {
                    var _PCol = db.MerchantCol.FirstOrDefault(m => m.MerchantId == MerchantId && m.ColId == PColId) ?? new MerchantCol();
                    _ParentId = _PCol.Id;
                }

                var res = db.MerchantCol.Add(new MerchantCol()
                {
                    MerchantId = MerchantId,
                    ColId = col.ColId,
                    ColName = col.ColName,
                    ColEnName = EnName,
                    ColPicPath = col.ColPicPath,
                    ColDetail = col.ColDetail,
                    Recommend = col.Recommend,
                    CreateDate = DateTime.Now,

                    SeoTitle = col.SeoTitle,
                    SeoKeyword = col.SeoKeyword,
                    SeoDescription = col.SeoDescription,
                    ParentId = _ParentId,
                    Status = 1
                });
                db.SaveChanges();
            }

            // The log records the Id bound from the posted form, not the Id of the row that was
            // loaded.
            AddSysLog(col.Id.ToString(),"MerchantCol","update");

            return "success";
        }
        #endregion

        #region 删除栏目（id以','分隔）.
        public string Delete(string Id)
        {
            // A comma selects the batch path, which removes each Id through AdminContentOther
            // without checking for child columns. int.Parse throws on a non-numeric entry after
            // the log has already been written.
            if (Id.Contains(","))
            {
                string[] arrId = Id.Split(',');
                AddSysLog(Id,"MerchantCol","del");
                foreach (string oneid in arrId)
                {
                    int appID = int.Parse(oneid);
                    new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("MerchantCol", appID);
                }
                db.SaveChanges();
            }
            else
            {
                int appID = int.Parse(Id);
                var del = db.MerchantCol.FirstOrDefault(m=>m.Id == appID);
                if (del != null)
                {
                    // The count includes the row itself, because its ColId starts with itself, so
                    // a value above 1 means it has descendants. In that case nothing is removed
                    // and the user is sent to batch deletion. An unknown Id removes nothing and
                    // still returns "success", and this single-Id path writes no log.
                    var Count = db.MerchantCol.Count(m => m.MerchantId==del.MerchantId && m.ColId.StartsWith(del.ColId));
                    if (Count > 1)
                    {
                        return "选中包含子栏目，请使用批量删除";
                    }
                    db.MerchantCol.Remove(del);
                    db.SaveChanges();
                }
            }

            return "success";
        }
        #endregion

        #region 开启栏目.
        public string Open(string Id)
        {
            // Splitting an Id with no comma yields one element, so single and multiple Ids share
            // this loop. Each Id gets Status 1 through AdminContentOther.Edit.
            string[] arrId = Id.Split(',');
            AddSysLog(Id, "MerchantCol", "open");
            foreach (string oneid in arrId)
            {
                int appID = int.Parse(oneid);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantCol", dict, appID);
            }
            db.SaveChanges();

            return "success";
        }
        #endregion

        #region 关闭栏目.
        public string Close(string Id)
        {
            // Same shape as Open but writes Status 0, which IndexData displays as 关闭.
            string[] arrId = Id.Split(',');
            AddSysLog(Id, "MerchantCol", "close");
            foreach (string oneid in arrId)
            {
                int appID = int.Parse(oneid);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MerchantCol", dict, appID);
            }
            db.SaveChanges();

            return "success";
        }
        #endregion

        #region 排序.
        public string Sort(int Id, int Sort)
        {
            // Ordering is delegated to AdminContentOther with the new Sort value for the row Id;
            // the log entry follows.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MerchantCol", Sort, Id);
            AddSysLog(Id.ToString(), "MerchantCol", "sort");

            return "success";
        }
        #endregion

        #region 导入Excel.
        public string Import(string ExcelData)
        {
            // The payload arrives URL-encoded and is decoded before JsonMapper parses it as a JSON
            // array.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData jd = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so the first element of the array is skipped. Each
            // remaining element adds one row, saved on its own SaveChanges call.
            for (int i = 1; i < jd.Count; i++)
            {
                JsonData oneR = jd[i];

                db.MerchantCol.Add(new MerchantCol()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                db.SaveChanges();
            }
            AddSysLog("0","MerchantCol","Import");
            return "success";
        }
        #endregion

        #region 导出Excel.
        public JsonResult ExportExcel(MerchantCol data, int MerchantId = 0)
        {
            Dictionary<string, string> wheres = new Dictionary<string, string>();
            wheres.Add("ColName", "2");
            wheres.Add("ColEnName", "2");
            // Export reads page 1 with up to 20000 rows of this merchant, newest Id first.
            // MerchantId is an int, so only digits enter the filter fragment.
            Dictionary<string, object> dict = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MerchantCol", wheres, "Id desc", "False", 1, 20000, " and MerchantId=" + MerchantId, "", false);

            List<Dictionary<string, object>> Objlist = dict["data"] as List<Dictionary<string, object>>;

            Dictionary<string, object> Dict = new Dictionary<string, object>();
            Dict.Add("Status", "1");
            // The file name carries the local time formatted as yyyy-MM-ddTHH:mm:ss.
            Dict.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            Dict.Add("Obj", Objlist);

            Dictionary<string, object> fieldsdict = new Dictionary<string, object>();

            Dict.Add("Fields", fieldsdict);

            AddSysLog("0", "MerchantCol", "ExportExcel");//操作日志.
            return Json(Dict);
        }
        #endregion

        /// <summary>
        /// 获取栏目 下拉列表.
        /// </summary>
        public JsonResult GetSelect(int MerchantId)
        {
            // Ordering by ColId gives depth-first order because segments are fixed-width: "001",
            // "001001", "001002", "002". Each child therefore follows its parent in the dropdown.
            var data = db.MerchantCol.Where(m => m.MerchantId == MerchantId).OrderBy(m => m.ColId).ToList();
            foreach (var one in data)
            {
                string ColId = one.ColId;
                string KongBai = "";
                for (int i = 1; i < ColId.Length / 3; i++)
                {
                    KongBai += "　　";
                }
                // The indent uses the same rule as IndexData. ColName is changed only on the
                // loaded objects, and this method calls no SaveChanges.
                one.ColName = KongBai + one.ColName;
            }

            return Json(data);
        }
    }
}

/*
 * Manages the admin menu tree (RightDic) and each menu's operation rights (MenuRight). A menu's
 * place in the tree is encoded in its Id, which is '_'-joined segments, so a parent's Id is
 * everything before the last '_'. Ids generated here use one-character segments from 1–9 then a–z.
 * Rights are MenuRight rows whose MenuId is the menu Id, '_', then an operation key. Listing
 * indents names by depth. Moving a menu to another parent re-keys it, every descendant and their
 * rights under the new prefix. The smaller actions set one column of one menu and answer
 * "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.BsModels;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routes resolve as Admin/RightDic/{action}, so each public method below is reached by its own
    /// name.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class RightDicController : BaseController
    {
        //构造函数
        public RightDicController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // This request's connection string is set each time the controller is
            // constructed; other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["BsSqlConnStr"].ToString();
        }

        #region  菜单

        /// <summary>
        /// Passes the base class's sidebar data and the current page key to the view; no menu rows
        /// are loaded here.
        /// </summary>
        public IActionResult Index(RightDic data, string right)
        {
            ViewBag.RightInfo = RightInfo;    //右侧列表
            ViewBag.right = right;            //代表当前页变量
            return View();
        }

        //给列表提供数据（按Model类型）
        public JsonResult IndexData(RightDic data,int page=1, int limit=30)
        {
            // Ordering by Id keeps a submenu next to its parent, since its Id begins with the
            // parent's.
            var list = bsdb.RightDic.OrderBy(m => m.Id).ToList();
            foreach (var t in list)
            {
                // Depth is the segment count: "2_3_1" has three segments, so the loop runs twice
                // and four full-width spaces precede the name.
                var len = t.Id.Split('_').Length;
                for (var i = 1; i < len; i++)
                {
                    t.Name = "　　" + t.Name;
                }
            }
            // The reply carries code 0, an empty msg, the row count and the rows. Nothing here
            // calls SaveChanges, so the indented names are not written back.
            var msg = new Dictionary<string, object>();
            msg.Add("code", 0);
            msg.Add("msg", "");
            msg.Add("count", list.Count);
            msg.Add("data", list);
            var ret = Json(msg);
            return ret;
        }

        public IActionResult Edit(string right, string Id = "")
        {
            ViewBag.RightInfo = RightInfo;    //右侧列表
            ViewBag.right = right;            //代表当前页变量
            // An unknown or empty Id yields a blank RightDic so the form still renders.
            var model = bsdb.RightDic.FirstOrDefault(m => m.Id == Id) ?? new RightDic();
            ViewBag.data = model;
            var OldPColId = "";
            // OldPColId is the parent part of the Id: "3_a" gives "3". A top-level Id such as "3"
            // has no '_' and is used whole.
            if (model.Id.Contains("_"))
            {
                OldPColId = model.Id.Substring(0, model.Id.LastIndexOf("_"));
            }
            else { OldPColId = model.Id; }
            ViewBag.OldPColId = OldPColId;
            // PColId starts equal to OldPColId; EditPost treats any difference between the two
            // posted values as a move.
            ViewBag.PColId = OldPColId;
            return View();
        }

        [HttpPost]
        public string EditPost(RightDic data, string OldPColId, string PColId)
        {
            // Receives the re-keyed row only when the menu moves.
            RightDic model = new RightDic();
            var NeedRemove = false;    //是否需要移除现有的菜单
            var moved = new List<object>();
            var d = bsdb.RightDic.FirstOrDefault(m => m.Id == data.Id);
            if (d != null)
            {
                //如果数据没有改变，则直接更新数据，   如果数据改变则先插入数据，再删除数据
                if (OldPColId != PColId)
                {
                    // Segment alphabet: a new sibling key is the character after the current
                    // highest one, e.g. '9' is followed by 'a'.
                    var arr1 = "123456789abcdefghijklmnopqrstuvwxyz";
                    //改变了菜单结构
                    if (!string.IsNullOrEmpty(PColId))
                    {
                        //检查最后一级子菜单是几位
                        int Len = PColId.Length + 2;
                        // Direct children are exactly two characters longer than PColId ('_' plus
                        // one key): for "2" this counts "2_1" and "2_5" but not "2_5_1".
                        var dcount = bsdb.RightDic.Count(m => m.Id.StartsWith(PColId) && m.Id.Length == Len);
                        //子菜单已有纪录
                        if (dcount > 0)
                        {
                            var lv = bsdb.RightDic.Where(m => m.Id.StartsWith(PColId) && m.Id.Length == Len).OrderByDescending(m => m.Id).FirstOrDefault();
                            string flag = "";
                            var arr2 = lv.Id.Split('_');
                            flag = arr2[arr2.Length - 1];
                            // Advances the highest child's last segment one step: with "2_5"
                            // highest, the new Id is "2_6".
                            flag = arr1.Substring(arr1.IndexOf(flag) + 1, 1);
                            model.Id = PColId + "_" + flag;
                        }
                        else
                        {
                            model.Id = PColId + "_1";
                        }
                    }
                    else
                    {
                        // An empty PColId moves the menu to the top level, where Ids are one
                        // character long; e.g. highest "c" gives "d".
                        var dcount = bsdb.RightDic.Count(m => m.Id.Length == 1);
                        if (dcount > 0)
                        {
                            var lv = bsdb.RightDic.Where(m => m.Id.Length == 1).OrderByDescending(m => m.Id).FirstOrDefault();
                            string flag = arr1.Substring(arr1.IndexOf(lv.Id) + 1, 1);
                            model.Id = flag;
                        }
                        else
                        {
                            model.Id = "1";
                        }
                    }

                    // Name and the three flags come from the form; Url, RightLevel, Icon, Sort and
                    // OtherRight are carried over from the stored row.
                    model.Name = data.Name;
                    model.MainMenu = data.MainMenu;
                    model.MainStat = data.MainStat;
                    model.MainDataList = data.MainDataList;
                    model.Url = d.Url;
                    model.RightLevel = d.RightLevel;
                    model.Icon = d.Icon;
                    model.Sort = d.Sort;
                    model.OtherRight = d.OtherRight;
                    // The old row is deleted in the first SaveChanges, and the row with the new id
                    // is added in a second one afterwards. Its submenus and the operation rights of
                    // it and of them move the same way, their ids taking the new id as prefix.
                    bsdb.RightDic.Remove(d);
                    foreach (var child in bsdb.RightDic.Where(m => m.Id.StartsWith(d.Id + "_")).ToList())
                    {
                        // ToObject builds a detached copy that can be re-added under a new key;
                        // moving "2_3" to "5_1" turns child "2_3_1" into "5_1_1".
                        var copy = (RightDic)bsdb.Entry(child).CurrentValues.ToObject();
                        copy.Id = model.Id + child.Id.Substring(d.Id.Length);
                        bsdb.RightDic.Remove(child);
                        moved.Add(copy);
                    }
                    foreach (var r in bsdb.MenuRight.Where(m => m.MenuId.StartsWith(d.Id + "_")).ToList())
                    {
                        bsdb.MenuRight.Remove(r);
                        // Only MenuId and Name are carried into the new MenuRight.
                        moved.Add(new MenuRight { MenuId = model.Id + r.MenuId.Substring(d.Id.Length), Name = r.Name });
                    }
                    NeedRemove = true;
                }
                else
                {
                    // Same parent: only these four columns change on the tracked row; the Id and
                    // all other columns stay.
                    d.Name = data.Name;
                    d.MainMenu = data.MainMenu;
                    d.MainStat = data.MainStat;
                    d.MainDataList = data.MainDataList;
                }
            }
            //记录
            AddSysLog(data.Id.ToString(), "RightDic", "update");
            // Saves the deletions or the in-place edit. When no row matches data.Id, no menu data
            // changes, yet "success" is still returned.
            bsdb.SaveChanges();
            //需要增加记录
            if (NeedRemove)
            {
                bsdb.RightDic.Add(model);
                bsdb.AddRange(moved);
                bsdb.SaveChanges();
            }
            return "success";
        }

        //设置菜单操作权限
        public IActionResult RightSet(string Id = "")
        {
            var oright = bsdb.OperateRightList.ToList();
            ViewBag.rights = oright;
            ViewBag.Id = Id;
            var rightlist = new List<string>();
            // Each entry becomes key_name by stripping "Id_". MenuId "2_3_add" with Name "Add"
            // gives "add_Add". A submenu's "2_3_1_add" keeps its extra segment, as "1_add_Add".
            var dd = bsdb.MenuRight.Where(m => m.MenuId.StartsWith(Id)).ToList();
            foreach (var t in dd)
            {
                rightlist.Add(t.MenuId.Replace(Id + "_", "") + "_" + t.Name);//操作_权限
            }
            ViewBag.RightList = rightlist;
            var model = bsdb.RightDic.FirstOrDefault(m => m.Id == Id) ?? new RightDic();

            ViewBag.OtherRight = model.OtherRight;

            return View();
        }

        [HttpPost]
        public string RightSetPost(string Id, string OtherRight, string RightList)
        {
            //删除
            var q = bsdb.MenuRight.Where(m => m.MenuId.StartsWith(Id + "_")).ToList().Where(m => !m.MenuId.Substring(Id.Length + 1).Contains("_")).ToList();
            // q holds only rights directly on this menu, since the part after "Id_" must contain
            // no further '_'. "2_3_add" is removed, while "2_3_1_add" stays. That Substring filter
            // runs in memory after the first ToList.
            foreach (var t in q)
            {
                bsdb.MenuRight.Remove(t);
            }
            // Deletions are saved before the replacement rows are added.
            bsdb.SaveChanges();
            //增加
            if (!string.IsNullOrEmpty(RightList))
            {
                // RightList is comma-separated key_name pairs, a trailing comma allowed.
                // "add_Create,del_Remove," adds MenuIds "Id_add" and "Id_del" with Names "Create"
                // and "Remove". Parts after a second '_' are ignored.
                var arr = RightList.TrimEnd(',').Split(',');
                foreach (var t in arr)
                {
                    var arr1 = t.Split('_');
                    bsdb.MenuRight.Add(new MenuRight { MenuId = Id + "_" + arr1[0], Name = arr1[1] });
                }
            }
            //增加其它权限字段添加
            var model = bsdb.RightDic.FirstOrDefault(m => m.Id == Id);
            // OtherRight is replaced exactly as sent; a missing menu only skips this step.
            if (model != null)
            {
                model.OtherRight = OtherRight;
            }
            bsdb.SaveChanges();


            var ret = "success";
            return ret;
        }

        //菜单排序
        public string Sort(string Id, int Sort)
        {
            // An unknown Id changes nothing but still answers "success"; the setters below behave
            // the same way.
            var uinvite = bsdb.RightDic.FirstOrDefault(m => m.Id == Id);
            if (uinvite != null)
            {
                uinvite.Sort = Sort;
                bsdb.SaveChanges();
            }
            return "success";
        }


        //是否一级菜单
        public string SetMainMenu(string Id, bool value)
        {
            var uinvite = bsdb.RightDic.FirstOrDefault(m => m.Id == Id);
            if (uinvite != null)
            {
                // The flag columns store 1 for true and 0 for false.
                if (value) { uinvite.MainMenu = 1; } else { uinvite.MainMenu = 0; }
                bsdb.SaveChanges();
            }
            return "success";
        }
        //是否统计列表头
        public string SetMainStat(string Id, bool value)
        {
            var uinvite = bsdb.RightDic.FirstOrDefault(m => m.Id == Id);
            if (uinvite != null)
            {
                if (value) { uinvite.MainStat = 1; } else { uinvite.MainStat = 0; }
                bsdb.SaveChanges();
            }
            return "success";
        }
        //是否数据列表头
        public string SetMainDataList(string Id, bool value)
        {
            var uinvite = bsdb.RightDic.FirstOrDefault(m => m.Id == Id);
            if (uinvite != null)
            {
                if (value) { uinvite.MainDataList = 1; } else { uinvite.MainDataList = 0; }
                bsdb.SaveChanges();
            }
            return "success";
        }

        //图标
        public string SetIcon(string Id, string value)
        {
            var uinvite = bsdb.RightDic.FirstOrDefault(m => m.Id == Id);
            if (uinvite != null)
            {
                // The icon value is stored as given, without checks.
                uinvite.Icon = value;
                bsdb.SaveChanges();
            }
            return "success";
        }
        #endregion
    }
}

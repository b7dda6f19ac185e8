/*
 * Admin tools for moving a user under a new parent in the user tree. Each user stores its parent
 * id and a ParentNav path of ancestor ids, each wrapped in commas. RelationForUserDo checks the
 * move and rewrites the moved user's path. If asked, it then calls RelationForUserSub to rewrite
 * the path of every descendant. All changes go through the shared db context.
 */
using System;
using System.Linq;
using Library;
using Microsoft.AspNetCore.Mvc;
using MySystem.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using System.Net.Http;
using System.Security.Cryptography;

namespace MySystem.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public partial class SysToolsController : BaseController
    {
        public SysToolsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
        }

        public IActionResult RelationForUser(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }

        /// <summary>
        /// Returns a plain message string: "success" on completion, otherwise the first check that
        /// failed.
        /// </summary>
        [HttpPost]
        public string RelationForUserDo(string MakerCode,string ParentMakerCode,int IsTeam=1)
        {
            if (string.IsNullOrEmpty(MakerCode))
                return "请输入创客编号";
            if (string.IsNullOrEmpty(ParentMakerCode))
                return "请输入上级创客编号";
            // Both codes are upper-cased before lookup, so input case does not matter.
            MakerCode = MakerCode.ToUpper();
            ParentMakerCode = ParentMakerCode.ToUpper();
            Users parentuser= db.Users.FirstOrDefault(m=>m.MakerCode == ParentMakerCode);
            if(parentuser==null)
                return "上级创客编号不存在";
            Users user = db.Users.FirstOrDefault(m => m.MakerCode == MakerCode);
            if(user == null)
                return "创客编号不存在";
            // Matching ",id," rather than the bare id keeps id 12 from matching inside 112, and it
            // rejects a parent that lies within the user's own subtree.
            if (parentuser.Id == user.Id || (parentuser.ParentNav ?? "").Contains("," + user.Id.ToString() + ","))
                return "上级创客不能是自己或自己的下级";

            user.ParentUserId = parentuser.Id;
            // Example: a parent with id 5 and ParentNav ",1," gives ",1,,5,".
            user.ParentNav = parentuser.ParentNav +","+parentuser.Id.ToString()+",";

            if (IsTeam == 1)
            {
                RelationForUserSub(user.Id, user);
            }

            db.SaveChanges();

            function.WriteLog(DateTime.Now.ToString()+":下级："+MakerCode+", 上级："+ParentMakerCode, "换线日志");

            return "success";
        }

        /// <summary>
        /// 递归更新下级的上级关系
        /// </summary>
        /// <param name="ParentUserId"></param>
        private void RelationForUserSub(int ParentUserId,Users puser)
        {
            // Loads only the ids of direct children; each child entity is then fetched and changed
            // one by one.
            var subusers = db.Users.Select(m => new { m.Id, m.ParentUserId, m.ParentNav }).Where(m => m.ParentUserId == ParentUserId).ToList();

            foreach (var subuser in subusers)
            {
                Users user = db.Users.FirstOrDefault(m => m.Id == subuser.Id);
                if (user != null)
                {
                    user.ParentUserId = puser.Id;
                    user.ParentNav= puser.ParentNav + "," + puser.Id.ToString() + ",";
                    db.SaveChanges();

                    // Descends depth-first, so every descendant's path builds on its parent's
                    // freshly updated path.
                    RelationForUserSub(user.Id,user);
                }
            }
        }

        public IActionResult CheckMachine(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            return View();
        }
    }
}

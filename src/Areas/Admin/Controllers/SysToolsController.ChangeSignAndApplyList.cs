/*
 * Admin tools that hand machine coupons or machine serial numbers to the user behind a maker code,
 * and list machine applications with their linked order and applicant. The two POST actions check
 * the form input, turn the maker code into a user id, set the leader on each listed coupon or
 * machine, and save once at the end. They answer with a plain message string, or "success" when
 * done. Index and IndexData build the same row dictionaries from MachineApply records, filtered by
 * a substring of SwapSnExpand. Index feeds a server-rendered view and IndexData returns JSON.
 */
using MySystem.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;

namespace MySystem.Areas.Admin.Controllers
{
    public partial class SysToolsController : BaseController
    {
        
        /// <summary>
        /// Renders the coupon form, passing the rights info and the incoming right value to the
        /// view.
        /// </summary>
        public IActionResult ChangeSignQuan(string right)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string ChangeSignQuanDo(string Coupons,string MakerCode)
        {
            //check
            if (String.IsNullOrEmpty(Coupons))
            {
                return "请输入机具券码，多个券码用回车分隔";
            }

            if (String.IsNullOrEmpty(MakerCode))
            {
                return "请输入创客编号";
            }
            // The maker code must match a row in UserForMakerCode, and that row's UserId becomes
            // the new LeaderUserId.
            var m = db.UserForMakerCode.FirstOrDefault(m => m.MakerCode == MakerCode);
            if (m == null)
            {
                return "创客不存在";
            }
            // Each line of the input is taken as one exchange code exactly as split, with no
            // trimming.
            string[] CouponsArr = Coupons.Split('\n');
            foreach (var item in CouponsArr)
            {
                // Only coupons whose LeaderUserId is still 0 qualify, so a coupon that already has
                // a leader is reported as missing rather than reassigned.
                var n = db.PosCoupons.FirstOrDefault(m => m.ExchangeCode == item&&m.LeaderUserId==0);
                if (n == null)
                {
                    // Returning here skips SaveChanges. With three codes where the second fails,
                    // the change made to the first is not saved by this request.
                    return "机具券不存在";
                }
                n.LeaderUserId = m.UserId;
            }
            // One save for the whole batch, reached only when every line matched.
            db.SaveChanges();
            return "success";
        }


        /// <summary>
        /// Renders the machine SN form, passing the rights info and the right value to the view.
        /// </summary>
        public IActionResult ChangeSignSn(string right)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        [HttpPost]
        public string ChangeSignSnDo(string PosSn, string MakerCode)
        {
            //check
            if (String.IsNullOrEmpty(PosSn))
            {
                return "请输入机具SN，多个SN用回车分隔";
            }

            if (String.IsNullOrEmpty(MakerCode))
            {
                return "请输入创客编号";
            }
            var m = db.UserForMakerCode.FirstOrDefault(m => m.MakerCode == MakerCode);
            if (m == null)
            {
                return "创客不存在";
            }
            // Splitting works as for coupons: one SN per line, used as is.
            string[] PosSnArr = PosSn.Split('\n');
            foreach (var item in PosSnArr)
            {
                // Same rule as for coupons: a machine whose LeaderUserId is nonzero counts as not
                // found.
                var n = db.PosMachinesTwo.FirstOrDefault(m => m.PosSn == item && m.LeaderUserId == 0);
                if (n == null)
                {
                    // As above, an early return leaves the earlier machines in this batch unsaved.
                    return "该机具不存在";
                }
                n.LeaderUserId = m.UserId;
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// Builds the model for the list view. Both search values are matched as substrings of
        /// SwapSnExpand. With neither set, the model is empty. With both set, the two result sets
        /// are appended one after the other, so a record matching both appears twice.
        /// </summary>
        public IActionResult Index(string right, string SwapSnExpand, string SnNos)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            ViewBag.SwapSnExpand = SwapSnExpand;
            ViewBag.SnNos = SnNos;
            List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
            var list = db.MachineApply.Where(m => m.Status > -1).ToList();
            if (!String.IsNullOrEmpty(SwapSnExpand))
            {
                list = db.MachineApply.Where(m => m.Status > -1 && m.SwapSnExpand.Contains(SwapSnExpand)).ToList();
                foreach (var item in list)
                {
                    // The order is found through two columns: Orders.Sort must equal the
                    // application Id and Orders.Id must equal its QueryCount. With no match,
                    // OrderNo is null.
                    var orderss = db.Orders.FirstOrDefault(m => m.Sort == item.Id && m.Id == item.QueryCount);
                    Dictionary<string, object> msg = new Dictionary<string, object>();
                    msg["ApplyNo"] = item.ApplyNo.ToString();
                    msg["OrderNo"] = orderss?.OrderNo;
                    // A missing user is replaced by a new Users object, so MakerCode and RealName
                    // take that object's default values instead of failing.
                    var user = db.Users.FirstOrDefault(u => u.Id == item.UserId) ?? new Users();
                    msg["MakerCode"] = user.MakerCode;
                    msg["RealName"] = user.RealName;
                    // ComeSn is the raw SwapSnExpand text of the application, the same column the
                    // filters search.
                    msg["ComeSn"] = item.SwapSnExpand;
                    msg["SendSn"] = item.SendSn;
                    // A null CreateDate stays null, otherwise it is formatted to the second.
                    msg["CreateDate"] = item.CreateDate?.ToString("yyyy-MM-dd HH:mm:ss");
                    msg["Status"] = item.Status.ToString();
                    data.Add(msg);
                }

            }
            // This block is independent of the one above, so its rows are added after any rows
            // already found.
            if (!String.IsNullOrEmpty(SnNos))
            {
                list = db.MachineApply.Where(m => m.Status > -1 && m.SwapSnExpand.Contains(SnNos)).ToList();
                foreach (var item in list)
                {
                    var orderss = db.Orders.FirstOrDefault(m => m.Sort == item.Id && m.Id == item.QueryCount);
                    Dictionary<string, object> msg = new Dictionary<string, object>();
                    msg["ApplyNo"] = item.ApplyNo.ToString();
                    msg["OrderNo"] = orderss?.OrderNo;
                    var user = db.Users.FirstOrDefault(u => u.Id == item.UserId) ?? new Users();
                    msg["MakerCode"] = user.MakerCode;
                    msg["RealName"] = user.RealName;
                    msg["ComeSn"] = item.SwapSnExpand;
                    msg["SendSn"] = item.SendSn;
                    msg["CreateDate"] = item.CreateDate?.ToString("yyyy-MM-dd HH:mm:ss");
                    msg["Status"] = item.Status.ToString();
                    data.Add(msg);
                }

            }
            return View(data);
        }


        /// <summary>
        /// Returns the same row shape as JSON. Unlike Index, the filters are exclusive:
        /// SwapSnExpand wins when both are given, SnNos applies only when SwapSnExpand is empty,
        /// and with neither every record with Status above -1 is returned.
        /// </summary>
        [HttpPost]
        public JsonResult IndexData(string SwapSnExpand, string SnNos, int page = 1, int limit = 30)
        {
            Dictionary<string, string> filter = new Dictionary<string, string>();
            filter.Add("SwapSnExpand", "1");
            filter.Add("SnNos", "1");
            List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
            var list = db.MachineApply.Where(m => m.Status >-1).ToList();
            if (!String.IsNullOrEmpty(SwapSnExpand))
            {
                list = db.MachineApply.Where(m => m.Status > -1&&m.SwapSnExpand.Contains(SwapSnExpand)).ToList();

                foreach (var item in list)
                {
                    var orderss = db.Orders.FirstOrDefault(m => m.Sort == item.Id && m.Id==item.QueryCount);
                    Dictionary<string, object> msg = new Dictionary<string, object>();
                    msg["ApplyNo"] = item.ApplyNo.ToString();
                    msg["OrderNo"] = orderss?.OrderNo;
                    var user = db.Users.FirstOrDefault(u => u.Id == item.UserId) ?? new Users();
                    msg["MakerCode"] = user.MakerCode;
                    msg["RealName"] = user.RealName;
                    msg["ComeSn"] = item.SwapSnExpand;
                    msg["SendSn"] = item.SendSn;
                    msg["CreateDate"] = item.CreateDate?.ToString("yyyy-MM-dd HH:mm:ss");
                    msg["Status"] = item.Status.ToString();
                    data.Add(msg);
                }

            }
            else if (!String.IsNullOrEmpty(SnNos))
            {
                // SnNos is also matched against SwapSnExpand, not against SendSn.
                list = db.MachineApply.Where(m => m.Status > -1 && m.SwapSnExpand.Contains(SnNos)).ToList();

                foreach (var item in list)
                {
                    var orderss = db.Orders.FirstOrDefault(m => m.Sort == item.Id && m.Id == item.QueryCount);
                    Dictionary<string, object> msg = new Dictionary<string, object>();
                    msg["ApplyNo"] = item.ApplyNo.ToString();
                    msg["OrderNo"] = orderss?.OrderNo;
                    var user = db.Users.FirstOrDefault(u => u.Id == item.UserId) ?? new Users();
                    msg["MakerCode"] = user.MakerCode;
                    msg["RealName"] = user.RealName;
                    msg["ComeSn"] = item.SwapSnExpand;
                    msg["SendSn"] = item.SendSn;
                    msg["CreateDate"] = item.CreateDate?.ToString("yyyy-MM-dd HH:mm:ss");
                    msg["Status"] = item.Status.ToString();
                    data.Add(msg);
                }

            }
            else
            {
                // Unfiltered branch: each record costs one Orders and one Users query, so the work
                // grows with the number of applications.
                list = db.MachineApply.Where(m => m.Status > -1).ToList();

                foreach (var item in list)
                {
                    // Same order link as in Index: Sort holds the application Id and Id must equal
                    // QueryCount.
                    var orderss = db.Orders.FirstOrDefault(m => m.Sort == item.Id && m.Id == item.QueryCount);
                    Dictionary<string, object> msg = new Dictionary<string, object>();
                    msg["ApplyNo"] = item.ApplyNo.ToString();
                    msg["OrderNo"] = orderss?.OrderNo;
                    var user = db.Users.FirstOrDefault(u => u.Id == item.UserId) ?? new Users();
                    msg["MakerCode"] = user.MakerCode;
                    msg["RealName"] = user.RealName;
                    msg["ComeSn"] = item.SwapSnExpand;
                    msg["SendSn"] = item.SendSn;
                    msg["CreateDate"] = item.CreateDate?.ToString("yyyy-MM-dd HH:mm:ss");
                    msg["Status"] = item.Status.ToString();
                    data.Add(msg);
                }

            }
            return Json(data);
        }


        /// <summary>
        /// Only renders its view with the rights info and right value. No data is loaded here.
        /// </summary>
        public IActionResult Prize100(string right)
        {

            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
    }
}

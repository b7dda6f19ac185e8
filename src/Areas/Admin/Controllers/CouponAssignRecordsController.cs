/*
 * Serves the admin pages for coupon-issuing rules: listing, adding, editing, deleting, enabling
 * and disabling, sorting, and Excel import and export. Listing, export and most writes go through
 * AdminContentOther on the CouponAssignRecords table. The Edit form, Import and coupon issuing use
 * the db context directly. After Add or Edit saves a rule, AssignCoupon picks active members who
 * match the rule's level, area, mobile, spending, points, balance and group conditions, and adds
 * one CouponsForUser row per member for each id in CouponIds. Every action that writes data
 * records a system log entry through AddSysLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MySystem.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using Library;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// 后台优惠券发放规则控制器(Mysql方式)
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class CouponAssignRecordsController : BaseController
    {

        /// <summary>
        /// 重写父类构造方法
        /// </summary>    
        public CouponAssignRecordsController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {
            // The connection string is kept per request and set each time the controller is built;
            // other requests are not affected.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// 后台优惠券发放规则列表
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(CouponAssignRecords data, string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            //初始化查询条件json
            string json = "";
            //创客分组
            json += "UserGroupId:\"" + HttpUtility.JavaScriptStringEncode(data.UserGroupId) + "\",";
            //手机号
            json += "Mobile:\"" + HttpUtility.JavaScriptStringEncode(data.Mobile) + "\",";
            //去除json两端的空格和逗号
            if (!string.IsNullOrEmpty(json))
            {
                // Only the trailing comma is removed. For UserGroupId 3 and Mobile 138 the result
                // is , where: {UserGroupId:"3",Mobile:"138"}. JavaScriptStringEncode escapes
                // quotes and backslashes, so typed values stay inside their string literals.
                json = json.TrimEnd(',');
                //补全json两边缺少的大括号
                json = ", where: {" + json + "}";
            }
            ViewBag.Condition = json;
            return View();
        }
        
        /// <summary>
        /// 优惠券发放规则列表数据方法
        /// </summary>
        /// <param name="data">搜索条件实体类</param>
        /// <param name="page">当前页</param>
        /// <param name="limit">每页数量</param>
        /// <returns></returns>
        public JsonResult IndexData(CouponAssignRecords data, int page = 1, int limit = 30)
        {
            //创客等级
            Dictionary<string, string> levelset = new UserDictionary().getUserLevelSet();
            //创客分组
            Dictionary<string, string> userGroupDic = new UserDictionary().getUserGroupDic();
            //定义搜索类型
            Dictionary<string, string> SearchType = new Dictionary<string, string>();
            //搜索匹配方式    0相等=，1不等于!=(仅数字),2模糊%like%,3大于大于(仅数字),4小于小于(仅数字),5小于等于(仅数字),6大于等于(仅数字)
            SearchType.Add("CreateDate", "3");
            // UserGroupId uses fuzzy matching. A search for 3 therefore also matches stored group
            // lists such as 13 or 3,5.
            SearchType.Add("UserGroupId", "2");
            SearchType.Add("Mobile", "2");
            //调用公共方法
            Dictionary<string, object> query = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("CouponAssignRecords", SearchType, "Id desc", "False", page, limit);
            //获取数据列表
            List<Dictionary<string, object>> listData = query["data"] as List<Dictionary<string, object>>;
            // Each row's raw values are replaced in place with display names before serialising.
            // The two level fields are looked up in levelset, and the comma-separated group ids go
            // through getDictionaryNamesByKeys on userGroupDic.
            foreach (var item in listData)
            {
                item["UserMinLevel"] = new DictionaryClass().getDictionaryNameByKey(levelset, item["UserMinLevel"].ToString());
                item["UserMaxLevel"] = new DictionaryClass().getDictionaryNameByKey(levelset, item["UserMaxLevel"].ToString());
                item["UserGroupId"] = new DictionaryClass().getDictionaryNamesByKeys(userGroupDic, item["UserGroupId"].ToString());
            }
            // The whole query dictionary is returned, so any keys IndexData placed beside data
            // reach the client unchanged.
            return Json(query);
        }
        
        /// <summary>
        /// 添加优惠券发放规则视图界面
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// 添加优惠券发放规则方法
        /// </summary>
        /// <param name="data">实体</param>
        /// <returns></returns>
        [HttpPost]
        public string Add(CouponAssignRecords data)
        {
            //定义写入字段
            Dictionary<string, object> field = new Dictionary<string, object>();
            // The dictionary keys are the column names handed to the shared Add for the
            // CouponAssignRecords table. Status and CouponIds-related issuing are not part of this
            // write.
            field.Add("UserMinLevel", data.UserMinLevel);
            field.Add("UserMaxLevel", data.UserMaxLevel);
            field.Add("TotalOrderMoneyMin", data.TotalOrderMoneyMin);
            field.Add("TotalOrderMoneyMax", data.TotalOrderMoneyMax);
            field.Add("TotalUseIntegralMin", data.TotalUseIntegralMin);
            field.Add("TotalUseIntegralMax", data.TotalUseIntegralMax);
            field.Add("CurMoneyMin", data.CurMoneyMin);
            field.Add("CurMoneyMax", data.CurMoneyMax);
            field.Add("UserGroupId", data.UserGroupId);
            field.Add("Areas", data.Areas);
            field.Add("Mobile", data.Mobile);
            field.Add("CouponIds", data.CouponIds);


            //当前登录用户账号后台默认昵称
            field.Add("SeoTitle", SysUserName);
            //调用公共方法添加
            int row = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("CouponAssignRecords", field, 0, true);
            
            // The log entry is keyed by data.Id as bound from the posted form.
            AddSysLog(data.Id.ToString(), "CouponAssignRecords", "add");
            db.SaveChanges();
            //执行发放优惠券方法
            AssignCoupon(data);
            // The row count returned by the shared Add is not inspected. The action returns
            // success whenever no exception was thrown. AssignCoupon reads its conditions from the
            // posted data object, not from the stored row.
            return "success";
        }
        
        /// <summary>
        /// 编辑优惠券发放规则视图界面
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            // An unknown or missing Id yields an empty entity rather than null, so the view always
            // receives an object.
            CouponAssignRecords data = db.CouponAssignRecords.FirstOrDefault(m => m.Id == Id) ?? new CouponAssignRecords();
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// 编辑优惠券发放规则方法
        /// </summary>
        /// <param name="data">实体</param>
        /// <returns></returns>
        [HttpPost]
        public string Edit(CouponAssignRecords data)
        {
            //定义修改字段
            Dictionary<string, object> field = new Dictionary<string, object>();
            field.Add("UserMinLevel", data.UserMinLevel);
            field.Add("UserMaxLevel", data.UserMaxLevel);
            field.Add("TotalOrderMoneyMin", data.TotalOrderMoneyMin);
            field.Add("TotalOrderMoneyMax", data.TotalOrderMoneyMax);
            field.Add("TotalUseIntegralMin", data.TotalUseIntegralMin);
            field.Add("TotalUseIntegralMax", data.TotalUseIntegralMax);
            field.Add("CurMoneyMin", data.CurMoneyMin);
            field.Add("CurMoneyMax", data.CurMoneyMax);
            field.Add("UserGroupId", data.UserGroupId);
            field.Add("Areas", data.Areas);
            field.Add("Mobile", data.Mobile);
            field.Add("CouponIds", data.CouponIds);
            //当前登录用户账号后台默认关键词
            field.Add("SeoKeyword", SysUserName);
            //调用公共方法修改
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CouponAssignRecords", field, data.Id);
            AddSysLog(data.Id.ToString(), "CouponAssignRecords", "update");
            // After an edit, coupons are issued again under the new conditions. AssignCoupon adds
            // rows without looking at existing CouponsForUser rows, so a member who matched before
            // and still matches receives the coupons a second time.
            db.SaveChanges();
            //执行发放优惠券方法
            AssignCoupon(data);
            return "success";
        }

        /// <summary>
        /// 删除优惠券发放规则方法
        /// </summary>
        /// <param name="Id">编号数组</param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            //将传来编号字段转数组
            string[] aId = Id.Split(',');
            // The log records the whole id string once, before any id is parsed. An empty or
            // non-numeric element, such as the trailing one in "3,4,", makes int.Parse throw
            // FormatException and the action stops there.
            AddSysLog(Id, "CouponAssignRecords", "del");
            foreach (var item in aId)
            {
                //转为int类型
                int ids = int.Parse(item);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Delete("CouponAssignRecords", ids);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 开启
        /// </summary>
        /// <param name="Id">编号数组</param>
        /// <returns></returns>
        public string Open(string Id)
        {
            //将传来编号字段转数组
            string[] aId = Id.Split(',');
            // Sets Status 1 for each id, using the same split-and-parse rules as Delete.
            AddSysLog(Id, "CouponAssignRecords", "open");
            foreach (var item in aId)
            {
                //转为int类型
                int ids = int.Parse(item);
                //开启
                //定义修改字段
                Dictionary<string, object> field = new Dictionary<string, object>();
                //以下为需要修改的数据
                //0禁用，1启用
                field.Add("Status", 1);
                //调用公共方法修改
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CouponAssignRecords", field, ids);

            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="Id">编号数组</param>
        /// <returns></returns>
        public string Close(string Id)
        {
            //将传来编号字段转数组
            string[] aId = Id.Split(',');
            // Mirrors Open but writes Status 0.
            AddSysLog(Id, "CouponAssignRecords", "close");
            foreach (var item in aId)
            {
                //转为int类型
                int ids = int.Parse(item);
                //关闭
                //定义修改字段
                Dictionary<string, object> field = new Dictionary<string, object>();
                //0禁用，1启用
                field.Add("Status", 0);
                //调用公共方法修改
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("CouponAssignRecords", field, ids);

            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 排序方法
        /// </summary>
        /// <param name="Id">编号</param>
        /// <param name="Sort">排序数字</param>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            // Unlike the other write actions, no db.SaveChanges call follows. The new value relies
            // on the shared Sort helper alone.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("CouponAssignRecords", Sort, Id);
            AddSysLog(Id.ToString(), "CouponAssignRecords", "sort");
            return "success";
        }

        /// <summary>
        /// Excel导入
        /// </summary>
        /// <param name="ExcelData"></param>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded and decodes to a JSON array of row objects. Their keys
            // are the same Chinese headings that ExportExcel writes.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            LitJson.JsonData jsonexcel = LitJson.JsonMapper.ToObject(ExcelData);
            // The loop starts at 1, so the element at index 0 is never imported.
            for (int i = 1; i < jsonexcel.Count; i++)
            {
                // A missing heading or an unparsable number throws here. Because SaveChanges runs
                // per row, the rows imported before the failing one stay saved.
                LitJson.JsonData item = jsonexcel[i];
                //创客最低等级
                int UserMinLevel = int.Parse(item["创客最低等级"].ToString());
                //创客最高等级
                int UserMaxLevel = int.Parse(item["创客最高等级"].ToString());
                //最小消费总额
                decimal TotalOrderMoneyMin = decimal.Parse(item["最小消费总额"].ToString());
                //最大消费总额
                decimal TotalOrderMoneyMax = decimal.Parse(item["最大消费总额"].ToString());
                //最小消耗积分总额
                decimal TotalUseIntegralMin = decimal.Parse(item["最小消耗积分总额"].ToString());
                //最大消耗积分总额
                decimal TotalUseIntegralMax = decimal.Parse(item["最大消耗积分总额"].ToString());
                //当前最低余额
                decimal CurMoneyMin = decimal.Parse(item["当前最低余额"].ToString());
                //当前最高余额
                decimal CurMoneyMax = decimal.Parse(item["当前最高余额"].ToString());
                //创客分组
                string UserGroupId = item["创客分组"].ToString();
                //创客所在地区
                string Areas = item["创客所在地区"].ToString();
                //手机号
                string Mobile = item["手机号"].ToString();

                //追加数据
                db.CouponAssignRecords.Add(new CouponAssignRecords
                {
                    CreateDate = System.DateTime.Now,
                    UpdateDate = System.DateTime.Now,
                    UserMinLevel = UserMinLevel,
                    UserMaxLevel = UserMaxLevel,
                    TotalOrderMoneyMin = TotalOrderMoneyMin,
                    TotalOrderMoneyMax = TotalOrderMoneyMax,
                    TotalUseIntegralMin = TotalUseIntegralMin,
                    TotalUseIntegralMax = TotalUseIntegralMax,
                    CurMoneyMin = CurMoneyMin,
                    CurMoneyMax = CurMoneyMax,
                    UserGroupId = UserGroupId,
                    Areas = Areas,
                    Mobile = Mobile
                });
                // Each row is committed on its own. Imported rules get no CouponIds and no Status,
                // and AssignCoupon is not run for them.
                db.SaveChanges();

            }
            AddSysLog("0", "CouponAssignRecords", "Import");
            return "success";
        }

        /// <summary>
        /// Excel导出
        /// </summary>
        /// <param name="data">搜索条件实体类</param>
        /// <returns></returns>
        public JsonResult ExportExcel(CouponAssignRecords data)
        {
            //定义搜索类型
            Dictionary<string, string> SearchType = new Dictionary<string, string>();
            //搜索匹配方式    0相等=，1不等于!=(仅数字),2模糊%like%,3大于大于(仅数字),4小于小于(仅数字),5小于等于(仅数字),6大于等于(仅数字)
            SearchType.Add("CreateDate", "3");
            SearchType.Add("UserGroupId", "2");
            // These match IndexData, so the export follows the same filters. The call below
            // fetches only page 1, with at most 20000 rows and only the listed columns, so any
            // rows beyond 20000 are not exported.
            SearchType.Add("Mobile", "2");
            //调用公共方法
            Dictionary<string, object> query = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("CouponAssignRecords", SearchType, "Id desc", "False", 1, 20000, "", "UserMinLevel,UserMaxLevel,TotalOrderMoneyMin,TotalOrderMoneyMax,TotalUseIntegralMin,TotalUseIntegralMax,CurMoneyMin,CurMoneyMax,UserGroupId,Areas,Mobile", false);
            //获取数据列表
            List<Dictionary<string, object>> listData = query["data"] as List<Dictionary<string, object>>;
            //定义返回给前端的对象
            Dictionary<string, object> newQuery = new Dictionary<string, object>();
            //状态1成功，其它失败
            newQuery.Add("Status", "1");
            //Excel文件名
            newQuery.Add("Info", "Excel报表-" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            //查询的数据对象
            newQuery.Add("Obj", listData);
            //给数据对象注入字段 key为你Obj里对象的字段名，value为你要替换的字段名，value可以为空
            Dictionary<string, object> nnn = new Dictionary<string, object>();
            // Keys are query column names and values are the sheet headings, the same ones Import
            // reads. Level and group values are exported as raw ids because no dictionary lookup
            // happens here.
            nnn.Add("UserMinLevel", "创客最低等级");
            nnn.Add("UserMaxLevel", "创客最高等级");
            nnn.Add("TotalOrderMoneyMin", "最小消费总额");
            nnn.Add("TotalOrderMoneyMax", "最大消费总额");
            nnn.Add("TotalUseIntegralMin", "最小消耗积分总额");
            nnn.Add("TotalUseIntegralMax", "最大消耗积分总额");
            nnn.Add("CurMoneyMin", "当前最低余额");
            nnn.Add("CurMoneyMax", "当前最高余额");
            nnn.Add("UserGroupId", "创客分组");
            nnn.Add("Areas", "创客所在地区");
            nnn.Add("Mobile", "手机号");
            newQuery.Add("Fields", nnn);
            AddSysLog("0", "CouponAssignRecords", "ExportExcel");
            return Json(newQuery);
        }


        /// <summary>
        /// 发放优惠券方法
        /// </summary>
        /// <param name="data">规则实体</param>
        /// <returns></returns>
        private void AssignCoupon(CouponAssignRecords data)
        {
            //创客所属会员
            var users = db.Users.Where(m => m.Status == 1);
            // A bound of 0 or less means no limit, and only members with Status 1 are considered.
            // Example: UserMinLevel 2 with UserMaxLevel 0 selects active members at level 2 and
            // above.
            if (data.UserMinLevel > 0)
            {
                users = users.Where(m => m.UserLevel >= data.UserMinLevel);
            }
            if (data.UserMaxLevel > 0)
            {
                users = users.Where(m => m.UserLevel <= data.UserMaxLevel);
            }
            if (!string.IsNullOrEmpty(data.Areas))
            {
                // Areas is a prefix match, so a rule area matches every member area that starts
                // with it. Mobile below is a substring match.
                users = users.Where(m => m.Areas.StartsWith(data.Areas));
            }
            if (!string.IsNullOrEmpty(data.Mobile))
            {
                users = users.Where(m => m.Mobile.Contains(data.Mobile));
            }
            //消费条件
            var userdata = db.UserData.AsQueryable();
            // The six spending, points and balance bounds follow the same rule: 0 leaves that side
            // open. For example, TotalOrderMoneyMin 100 with Max 0 keeps UserData rows whose
            // TotalOrderMoney is at least 100.
            if (data.TotalOrderMoneyMin > 0)
            {
                userdata = userdata.Where(m => m.TotalOrderMoney >= data.TotalOrderMoneyMin);
            }
            if (data.TotalOrderMoneyMax > 0)
            {
                userdata = userdata.Where(m => m.TotalOrderMoney <= data.TotalOrderMoneyMax);
            }
            if (data.TotalUseIntegralMin > 0)
            {
                userdata = userdata.Where(m => m.TotalUseIntegral >= data.TotalUseIntegralMin);
            }
            if (data.TotalUseIntegralMax > 0)
            {
                userdata = userdata.Where(m => m.TotalUseIntegral <= data.TotalUseIntegralMax);
            }
            if (data.CurMoneyMin > 0)
            {
                userdata = userdata.Where(m => m.CurMoney >= data.CurMoneyMin);
            }
            if (data.CurMoneyMax > 0)
            {
                userdata = userdata.Where(m => m.CurMoney <= data.CurMoneyMax);
            }

            // When no bound is set, userdata is unfiltered and uids gets every UserData row's
            // UserId. If that table has any rows, the check below still narrows members to those
            // who have a UserData row.
            List<int> uids = new List<int>();
            // Enumerating runs the UserData query and loads the matching rows into memory. Only
            // UserId is kept.
            foreach (var item in userdata)
            {
                uids.Add(item.UserId);
            }
            //筛选
            if (uids.Count > 0 || data.TotalOrderMoneyMin > 0 || data.TotalOrderMoneyMax > 0 || data.TotalUseIntegralMin > 0 || data.TotalUseIntegralMax > 0 || data.CurMoneyMin > 0 || data.CurMoneyMax > 0)
            {
                // The spending, points and balance filter applies when any bound is set or any
                // UserData row matched. If a bound is set and uids is empty, users is reduced to
                // nobody.
                users = users.Where(m => uids.Contains(m.Id));
            }
            //查询出有指定分组的数组数据
            string[] arrgroup = new string[] { };
            // Group ids are split on commas without trimming. A rule value "3, 5" therefore yields
            // " 5", which does not equal a member group "5".
            if (!string.IsNullOrEmpty(data.UserGroupId))
            {
                arrgroup = data.UserGroupId.Split(',');
            }
            //要派发的优惠券ID
            string[] aCoupon = new string[] { };
            if (!string.IsNullOrEmpty(data.CouponIds))
            {
                aCoupon = data.CouponIds.Split(',');
            }
            // users.ToList() runs the combined member query once. Each qualifying member gets one
            // new row per entry in aCoupon, so an empty CouponIds adds nothing.
            foreach (var item in users.ToList())
            {
                bool bid = true;                

                // A member with a null GroupId is treated as having no groups, so that member
                // never matches a rule that names groups.
                string[] arrcurgroup = function.CheckNull(item.GroupId).Split(',');                
                // Group matching is an intersection of comma-separated ids. When the rule's
                // UserGroupId is empty, arrgroup is empty and no group restriction applies.
                // Example: rule "3,5" and member "5,8" give uc = 1, so that
                // member qualifies.
                int uc = arrgroup.Intersect(arrcurgroup).Count();
                // Both conditions are needed. With no rule groups uc is 0, yet the member must
                // still qualify.
                if (arrgroup.Length > 0 && uc < 1)
                {
                    bid = false;
                }
                if (bid)
                {
                    //开始发放优惠券
                    foreach (var itemc in aCoupon)
                    {
                        // A non-numeric coupon id throws here before SaveChanges, so none of this
                        // call's coupon rows are committed. The rule already saved by Add or Edit
                        // remains.
                        int CouponId = int.Parse(itemc);
                        db.CouponsForUser.Add(new CouponsForUser
                        {
                            CreateDate = System.DateTime.Now,
                            UpdateDate = System.DateTime.Now,
                            UserId = item.Id,
                            CouponId = CouponId,
                        });
                    }
                }
            }
            // One SaveChanges commits every coupon row added in the loop together.
            db.SaveChanges();
        }


    }
}

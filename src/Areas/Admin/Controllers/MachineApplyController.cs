/*
 * Serves the admin back office's machine-application records: a paged, filterable JSON list with
 * device totals, an Excel export built from the same filters, view pages for editing and shipping,
 * and status, sort, import and cancel actions. Filters become a raw SQL fragment that starts by
 * excluding Status -1, the value Delete writes, and that fragment goes to
 * AdminContentOther.IndexData with a searchMap. The list and the export then enrich each row
 * through lookups on the db context and turn numeric codes into display text. Writes go either
 * through AdminContentOther.Edit with a column map or directly through db, and most end with
 * db.SaveChanges. Cancel also changes rows beyond MachineApply: it reverses coupon usage or
 * machine purchase flags, removes the application and its order, and clears Redis keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.ComponentModel.DataAnnotations;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;
using LitJson;
using Library;
using MySystem.Models;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Attribute routing maps each action to Admin/MachineApply/&lt;ActionName&gt;, for example
    /// Admin/MachineApply/IndexData for the list data.
    /// </summary>
    [Area("Admin")]
    [Route("Admin/[controller]/[action]")]
    public class MachineApplyController : BaseController
    {
        /// <summary>
        /// The members db, RightInfo, AddSysLog and _accessor used below are not declared in this
        /// class and come through the BaseController this constructor initialises.
        /// </summary>
        public MachineApplyController(IHttpContextAccessor accessor, ILogger<BaseController> logger, IOptions<Setting> setting) : base(accessor, logger, setting)
        {

            // The raw SQL helper keeps its connection string per request, so every new controller
            // sets it for its own request only.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();

        }

        /// <summary>
        /// Prepares text for use inside a single-quoted SQL literal. Null becomes an empty string,
        /// each backslash is doubled and each single quote is doubled, so a'b becomes a''b and a\b
        /// becomes a\\b. Every free-text filter in IndexData and ExportExcel passes through it
        /// before concatenation.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// ==========================列表操作开始==================================
        /// </summary>
        public IActionResult Index(MachineApply data, string right)
        {
            // The list page gets only the caller's permission info and the right parameter; its
            // rows are fetched afterwards by IndexData.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }

        /// <summary>
        /// 首页列表批量查询
        /// </summary>
        public JsonResult IndexData(MachineApply data, string ApplyNo, string MakerCode, string RealName, string StoreNo
        , string StoreName, string StoreMakerCode, string StatusSelect, string ApplyTimeData, string SendDateData, string SendStatusSelect, string StoreTypeSelect, int page = 1, int limit = 30)
        {

            // searchMap pairs column names with flag strings that AdminContentOther.IndexData
            // interprets; this method builds the map but does not read it again.
            Dictionary<string, string> searchMap = new Dictionary<string, string>();
            searchMap.Add("ApplyNo", "1");
            searchMap.Add("BrandId", "1");
            searchMap.Add("ExpressNo", "1");
            searchMap.Add("DeliveryType", "0");
            searchMap.Add("StoreManager", "1");
            searchMap.Add("TopUserId", "0");
            searchMap.Add("SwapSnExpand", "1");
            searchMap.Add("SendSn", "1");
            // Every query starts by excluding Status -1, the marker Delete writes, so deleted
            // applications drop out of both the page and the totals below.
            string where = " and Status>-1";
            // The value is used after like without % wildcards, so it matches only as typed unless
            // the caller includes % or _ themselves.
            if (!string.IsNullOrEmpty(ApplyNo))
            {
                where += " and ApplyNo like'" + SqlEscape(ApplyNo) + "' ";
            }
            // Maker code and real-name filters narrow UserId through a subquery on a lookup table;
            // filters given together are ANDed, so a row must satisfy all of them.
            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            // Store code and store name narrow StoreId the same way, through StoreForCode and
            // StoreForName.
            if (!string.IsNullOrEmpty(StoreNo))
            {
                where += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreName))
            {
                where += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreName) + "')";
            }
            if (!string.IsNullOrEmpty(StoreMakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(StoreMakerCode) + "')";
            }
            // The three select filters use int.TryParse, so a non-numeric value is dropped
            // silently and the parsed integer is appended without quotes; StatusSelect "2" adds
            // and Status=2.
            if (!string.IsNullOrEmpty(StatusSelect) && int.TryParse(StatusSelect, out int statusValue))
            {
                where = where + " and Status=" + statusValue;
            }
            if (!string.IsNullOrEmpty(SendStatusSelect) && int.TryParse(SendStatusSelect, out int sendStatusValue))
            {
                where += " and SendStatus=" + sendStatusValue;
            }
            if (!string.IsNullOrEmpty(StoreTypeSelect) && int.TryParse(StoreTypeSelect, out int storeTypeValue))
            {
                where += " and StoreType=" + storeTypeValue;
            }
            // The range arrives as two parts joined by " - ". With "A - B" the clause becomes
            // ApplyTime>='A 00:00:00' and ApplyTime<='B 23:59:59', covering both whole days.
            if (!string.IsNullOrEmpty(ApplyTimeData))
            {
                // A value without the " - " separator splits into a single element, and reading
                // r[1] then throws.
                string[] r = ApplyTimeData.Split(new string[] { " - " }, StringSplitOptions.None);
                string begin = r[0], end = r[1];
                where = where + " and ApplyTime>='" + SqlEscape(begin) + " 00:00:00' and ApplyTime<='" + SqlEscape(end) + " 23:59:59'";
            }
            // SendDateData follows the same split and whole-day bounds against the SendDate
            // column.
            if (!string.IsNullOrEmpty(SendDateData))
            {
                string[] r = SendDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string begin = r[0], end = r[1];
                where = where + " and SendDate>='" + SqlEscape(begin) + " 00:00:00' and SendDate<='" + SqlEscape(end) + " 23:59:59'";
            }

            // Fetches one page ordered newest Id first with the built where appended. The rows
            // under "data" are edited in place by the loop below, and this whole dictionary is
            // what gets serialized.
            Dictionary<string, object> dataInfo = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineApply", searchMap, "Id desc", "0", page, limit, where);
            // The cast requires IndexData to store a List<Dictionary<string, object>> under
            // "data"; any other type throws here.
            List<Dictionary<string, object>> list = (List<Dictionary<string, object>>)dataInfo["data"];
            StoreHouse storeHouse;
            Users users;
            int StoreType1;
            string StoreType2;
            Users makerUser, topUser;
            int Status1, DeliveryType1, SendStatus1;
            // Each row costs four single-row lookups, one StoreHouse and three Users, so a 30-row
            // page issues 120 queries besides the page query itself.
            foreach (var item in list)
            {
                // BrandId is replaced by whatever RelationClass.GetKqProductBrandInfo returns for
                // the numeric id, so the client receives that value instead of the number.
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                // int.Parse needs each id column to come back as integer text; an empty or
                // null-valued column throws and fails the whole request.
                int StoreId = int.Parse(item["StoreId"].ToString());
                storeHouse = db.StoreHouse.FirstOrDefault(m => m.Id == StoreId);
                // A missing warehouse is swapped for an empty StoreHouse, so the display text
                // still builds from default property values instead of throwing.
                storeHouse = storeHouse == null ? new StoreHouse() : storeHouse;
                // Display fields join two values with <br /> so the grid renders them on two
                // lines.
                item["StoreInfo"] = storeHouse.StoreNo + "<br />" + storeHouse.StoreName;
                item["StoreContact"] = item["StoreManagerMobile"].ToString() + "<br />" + item["StoreManager"].ToString();
                int StoreUserId = int.Parse(item["StoreUserId"].ToString());
                users = db.Users.FirstOrDefault(m => m.Id == StoreUserId);
                users = users == null ? new Users() : users;
                // StoreType 0 is labelled main warehouse and 1 branch warehouse; any other value
                // leaves the label empty.
                StoreType1 = int.Parse(item["StoreType"].ToString());
                StoreType2 = "";
                if (StoreType1 == 0) { StoreType2 = "总仓"; }
                if (StoreType1 == 1) { StoreType2 = "分仓"; }
                item["StoreUser"] = users.MakerCode + "<br />" + StoreType2;
                int UserId = int.Parse(item["UserId"].ToString());
                makerUser = db.Users.FirstOrDefault(m => m.Id == UserId);
                makerUser = makerUser == null ? new Users() : makerUser;
                item["UserInfo"] = makerUser.MakerCode + "<br />" + makerUser.RealName;
                // TopUserId resolves to a second user whose maker code and name fill TopUserInfo;
                // an id with no matching user gives empty text around the break.
                int TopUserId = int.Parse(item["TopUserId"].ToString());
                topUser = db.Users.FirstOrDefault(m => m.Id == TopUserId);
                topUser = topUser == null ? new Users() : topUser;
                item["TopUserInfo"] = topUser.MakerCode + "<br />" + topUser.RealName;
                item["StoreContact"] = item["RealName"].ToString() + "<br />" + item["Mobile"].ToString();
                // StatusName is set only for 0 pending review, 1 application succeeded and 2
                // application failed; other values leave the key absent from the row.
                Status1 = int.Parse(item["Status"].ToString());
                if (Status1 == 0) { item["StatusName"] = "待审核"; };
                if (Status1 == 1) { item["StatusName"] = "申请成功"; };
                if (Status1 == 2) { item["StatusName"] = "申请失败"; };
                // DeliveryType is overwritten in place: 0 becomes empty, 1 mail with payment on
                // delivery, 2 pickup in person; other values keep the number.
                DeliveryType1 = int.Parse(item["DeliveryType"].ToString());
                if (DeliveryType1 == 0) { item["DeliveryType"] = ""; }
                if (DeliveryType1 == 1) { item["DeliveryType"] = "邮寄到付"; }
                if (DeliveryType1 == 2) { item["DeliveryType"] = "上门自提"; }
                // SendStatus 0 becomes not shipped and 1 shipped; other values stay numeric.
                SendStatus1 = int.Parse(item["SendStatus"].ToString());
                if (SendStatus1 == 0) { item["SendStatus"] = "未发货"; }
                if (SendStatus1 == 1) { item["SendStatus"] = "已发货"; }
                // Courier name and tracking number are joined the same way, and both keys must be
                // present in the row or the indexer throws.
                item["ExpressInfo"] = item["ExpressName"].ToString() + "<br />" + item["ExpressNo"].ToString();
            }

            //查询顶部统计
            Dictionary<string, object> otherInfo = new Dictionary<string, object>();
            int ApplyCount = 0;
            int SendCount = 0;
            // Sums ApplyDeviceNum for unshipped applications across every row matching the
            // filters, not only the current page. It applies only the where text built here, not
            // anything IndexData derives from searchMap. The where is appended after SendStatus=0,
            // so a SendStatus filter of 1 leaves this sum with no rows and ApplyCount at 0.
            DataTable tempData = OtherMySqlConn.dtable("select sum(ApplyDeviceNum) from MachineApply where SendStatus=0" + where);
            if (tempData.Rows.Count > 0)
            {
                // An aggregate over no rows still returns one row, holding SQL NULL, whose text is
                // empty; the text goes through function.CheckNum before int.Parse.
                ApplyCount = int.Parse(function.CheckNum(tempData.Rows[0][0].ToString()));
            }
            // Same sum for shipped applications; a SendStatus filter of 0 empties it in the same
            // way.
            tempData = OtherMySqlConn.dtable("select sum(ApplyDeviceNum) from MachineApply where SendStatus=1" + where);
            if (tempData.Rows.Count > 0)
            {
                SendCount = int.Parse(function.CheckNum(tempData.Rows[0][0].ToString()));
            }
            otherInfo.Add("ApplyCount", ApplyCount);
            otherInfo.Add("SendCount", SendCount);

            // The totals travel under "other" next to the page data, where the client reads
            // ApplyCount and SendCount.
            dataInfo.Add("other", otherInfo);

            JsonResult result = Json(dataInfo);
            return result;
        }

        /// <summary>
        /// ==========================添加操作开始==================================
        /// </summary>
        public IActionResult Add(string right)
        {
            // The add form receives only permission info and the right parameter.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }


        /// <summary>
        /// 首页列表页添加操作
        /// </summary>
        [HttpPost]
        public string Add(MachineApply data)
        {
            // Only the three Seo fields are taken from the posted model; every other posted
            // property is ignored by this action.
            Dictionary<string, object> addMap = new Dictionary<string, object>();
            addMap.Add("SeoTitle", data.SeoTitle);
            addMap.Add("SeoKeyword", data.SeoKeyword);
            addMap.Add("SeoDescription", data.SeoDescription);
            // The insert goes through AdminContentOther rather than db, and the int it returns is
            // kept in ID.
            int ID = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Add("MachineApply", addMap, 0);
            AddSysLog(data.Id.ToString(), "MachineApply", "add");

            // db.SaveChanges persists only what this controller's context tracks; the insert
            // itself was handled by AdminContentOther.
            db.SaveChanges();

            return "success";
        }

        /// <summary>
        /// ==========================编辑操作开始==================================
        /// </summary>
        public IActionResult Edit(string right, int Id = 0)
        {
            // The edit view reads the record and its labels from ViewBag.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // A missing Id, including the default 0, yields an empty MachineApply, so the view
            // still renders with default values.
            MachineApply editData = db.MachineApply.FirstOrDefault(m => m.Id == Id);
            editData = editData == null ? new MachineApply() : editData;
            ViewBag.data = editData;
            // The applicant is looked up by the record's UserId to show maker code and real name;
            // a missing user leaves both empty.
            Users editUser = db.Users.FirstOrDefault(m => m.Id == editData.UserId);
            editUser = editUser == null ? new Users() : editUser;
            ViewBag.MakerCode = editUser.MakerCode;
            ViewBag.RealName = editUser.RealName;
            // Each switch sets its ViewBag label only for the listed codes; an unlisted code
            // leaves that entry null for the view.
            switch (editData.Status)
            {
                case 0:
                    ViewBag.Status = "待审核";
                    break;
                case 1:
                    ViewBag.Status = "申请成功";
                    break;
                case 2:
                    ViewBag.Status = "申请失败";
                    break;
            }
            // AuditResult 0 is labelled not passed and 1 passed.
            switch (editData.AuditResult)
            {
                case 0:
                    ViewBag.AuditResult = "未通过";
                    break;
                case 1:
                    ViewBag.AuditResult = "通过";
                    break;
            }
            // DeliveryType has no case for 0, so the label stays null there, matching the empty
            // text the list shows for 0.
            switch (editData.DeliveryType)
            {
                case 1:
                    ViewBag.DeliveryType = "邮寄到付";
                    break;
                case 2:
                    ViewBag.DeliveryType = "上门自提";
                    break;
            }
            switch (editData.SendStatus)
            {
                case 0:
                    ViewBag.SendStatus = "未发货";
                    break;
                case 1:
                    ViewBag.SendStatus = "已发货";
                    break;
            }
            return View();
        }

        /// <summary>
        /// 首页列表页编辑操作
        /// </summary>
        [HttpPost]
        public string Edit(MachineApply data)
        {
            // As in Add, only the three Seo columns are updated, on the row whose Id was posted.
            Dictionary<string, object> eidtMap = new Dictionary<string, object>();
            eidtMap.Add("SeoTitle", data.SeoTitle);
            eidtMap.Add("SeoKeyword", data.SeoKeyword);
            eidtMap.Add("SeoDescription", data.SeoDescription);
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineApply", eidtMap, data.Id);
            AddSysLog(data.Id.ToString(), "MachineApply", "update");
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 首页列表页删除信息操作(支持批量操作)
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,4,7". Each entry must parse as an integer; a
            // trailing comma as in "3,4," leaves an empty entry that throws after 3 and 4 have
            // been passed to Edit.
            string[] arr = Id.Split(new char[] { ',' });
            // One log entry covers the whole list and is written before any row changes.
            AddSysLog(Id, "MachineApply", "del");
            foreach (string item in arr)
            {
                int item2 = int.Parse(item);
                Dictionary<string, object> eidtMap = new Dictionary<string, object>();
                // Deletion is soft: Status -1 hides the row from IndexData and ExportExcel through
                // their Status>-1 clause.
                eidtMap.Add("Status", -1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineApply", eidtMap, item2);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 后台申请记录列表取消操作
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Cancel(int Id)
        {

            // The cancel is logged before any lookup, so it is recorded even when nothing is
            // found.
            AddSysLog(Id, "MachineApply", "cancel");
            // When the application, its order or its SwapSnExpand text is missing, nothing changes
            // and "success" is still returned.
            MachineApply Data = db.MachineApply.FirstOrDefault(m => m.Id == Id);     //查询申请数据
            if (Data != null)
            {
                // The order is found through the application's QueryCount, which this action uses
                // as the Orders id.
                Orders order = db.Orders.FirstOrDefault(m => m.Id == Data.QueryCount);  //查询订单数据
                if (order != null)
                {
                    string SwapSnExpand = Data.SwapSnExpand;  //优惠券列表
                    if (!string.IsNullOrEmpty(SwapSnExpand))
                    {
                        // The Redis key cleared at the end is built from an MD5_16 of UserId
                        // followed by OrderExpand, so clearing only reaches a key built from those
                        // two values in the same way.
                        var UserExpand = function.MD5_16(Data.UserId.ToString() + Data.OrderExpand);

                        // SwapSnExpand holds one entry per line. All trailing newlines are trimmed
                        // before splitting, so "a\nb\n" gives the two entries a and b with no
                        // empty last entry.
                        string[] SwapSnArr = SwapSnExpand.TrimEnd('\n').Split('\n');
                        // A positive Sort selects the coupon branch; zero or less takes the
                        // machine branch below.
                        if (Data.Sort > 0)  //优惠券兑换记录-优惠券扩展
                        {
                            DateTime datetime = DateTime.Parse("1900-01-01");
                            // Records store Sort minus one, so Sort 3 writes QueryCount 2 on each
                            // coupon record and on the summary order.
                            int QueryCount = (Data.Sort - 1);
                            // One order number, SC plus a millisecond timestamp plus 8 characters
                            // from function.get_Random, is shared by every coupon record and the
                            // summary order from this cancel.
                            var OrderNo = "SC" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + function.get_Random(8);
                            int isChange = 0;  //没有符合规则的优惠券
                            foreach (var item in SwapSnArr)    //遍历优惠券列表
                            {
                                // A coupon qualifies only when its exchange code equals the whole
                                // line, it belongs to the order's user and IsUse is 1; lines
                                // matching no coupon are skipped without error.
                                PosCoupons posCoupon = db.PosCoupons.FirstOrDefault(m => m.ExchangeCode == item && m.UserId == order.UserId && m.IsUse == 1);
                                if (posCoupon != null)   //设置优惠券使用状态
                                {
                                    // Returns the coupon to unused and unlocked and sets UseDate
                                    // to the fixed value parsed above.
                                    posCoupon.IsUse = 0;
                                    posCoupon.IsLock = 0;
                                    posCoupon.UseDate = datetime;

                                    // Each returned coupon gets its own record with ChangeKind 1
                                    // and the same user as sender and receiver.
                                    PosCouponRecord posCouponRecord = db.PosCouponRecord.Add(new PosCouponRecord()
                                    {
                                        QueryCount = QueryCount,
                                        CreateDate = DateTime.Now,
                                        ChangeKind = 1,
                                        OrderNo = OrderNo,
                                        ToUserId = order.UserId,
                                        FromUserId = order.UserId,
                                        PosCouponId = posCoupon.Id,
                                    }).Entity;
                                    isChange++;  //有可转换的优惠券数量加1
                                }
                            }
                            // The per-user summary and the summary order are touched only when at
                            // least one coupon was returned.
                            if (isChange > 0)   //创标优惠券使用流水记录
                            {
                                // PosCouponForUser rows are keyed by the user id itself.
                                PosCouponForUser posCouponForUser = db.PosCouponForUser.FirstOrDefault(m => m.Id == order.UserId);
                                if (posCouponForUser == null)   //无相关优惠券统计记录，创建一条记录
                                {
                                    posCouponForUser = db.PosCouponForUser.Add(new PosCouponForUser() { Id = order.UserId }).Entity;
                                    // This save runs partway through, so it also commits the
                                    // coupon resets and records already added; those stay saved
                                    // even if the final save later fails.
                                    db.SaveChanges();
                                }
                                // Before values are read first and only StockNum changes, so out
                                // and total are equal before and after. Stock 5 with 2 returned
                                // coupons gives BeforeStock 5, AfterStock 7 and ChangeCount 2.
                                int BeforeOut = posCouponForUser.OutNum;
                                int BeforeTotal = posCouponForUser.TotalNum;
                                int BeforeStock = posCouponForUser.StockNum;

                                posCouponForUser.StockNum = posCouponForUser.StockNum + isChange;  //优惠券库存加符合条件的数量 
                                int AfterOut = posCouponForUser.OutNum;
                                int AfterTotal = posCouponForUser.TotalNum;
                                int AfterStock = posCouponForUser.StockNum;

                                PosCouponOrders posCouponOrders = db.PosCouponOrders.Add(new PosCouponOrders()
                                {
                                    QueryCount = QueryCount,
                                    CreateDate = DateTime.Now,
                                    ChangeKind = 1,
                                    ChangeCount = isChange,
                                    AfterOut = AfterOut,
                                    AfterTotal = AfterTotal,
                                    AfterStock = AfterStock,
                                    BeforeOut = BeforeOut,
                                    BeforeTotal = BeforeTotal,
                                    BeforeStock = BeforeStock,
                                    OrderNo = OrderNo,
                                    ToUserId = order.UserId,
                                    FromUserId = order.UserId,
                                }).Entity;
                            }
                            // The application and the order are serialized to the log before
                            // removal, separated by #cut# and followed by a timestamp.
                            function.WriteLog(JsonConvert.SerializeObject(Data) + "#cut#" + JsonConvert.SerializeObject(order) + "#cut#" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "机具申请订单取消日志"); //记录数据
                            // Both rows are removed whether or not any coupon qualified.
                            db.MachineApply.Remove(Data);
                            db.Orders.Remove(order);
                        }
                        else  //更改机具状态
                        {
                            foreach (var item in SwapSnArr)
                            {
                                // The part of each line before its first colon is taken as the
                                // source SN; a line without a colon is used whole.
                                string SourcePosSn = item.Split(':')[0];
                                // An unknown SN yields an empty MachineForSnNo, so the next lookup
                                // runs with its default SnId.
                                MachineForSnNo machineForSnNo = db.MachineForSnNo.FirstOrDefault(m => m.SnNo == SourcePosSn) ?? new MachineForSnNo();  //原POS机SN对应机具记录表
                                PosMachinesTwo posMachinesTwo = db.PosMachinesTwo.FirstOrDefault(m => m.Id == machineForSnNo.SnId);
                                if (posMachinesTwo != null)
                                {
                                    // This log call sits inside the loop, so it writes once for
                                    // each machine found, not once per cancel.
                                    function.WriteLog(JsonConvert.SerializeObject(Data) + "#cut#" + JsonConvert.SerializeObject(order) + "#cut#" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "机具申请订单取消日志"); //记录数据
                                    // The machine goes back to not purchased, and its cached Redis
                                    // entry is dropped so later reads do not return the old value.
                                    posMachinesTwo.IsPurchase = 0;  //设置已申请状态为未申请
                                    RedisDbconn.Instance.Clear("PosMachinesTwo:" + posMachinesTwo.Id.ToString());  //清除机具记录redis缓存
                                }
                            }
                            // Removal happens even when no machine was found.
                            db.MachineApply.Remove(Data);
                            db.Orders.Remove(order);
                        }
                        // The Redis clears run before SaveChanges, so they take effect even if the
                        // save throws.
                        RedisDbconn.Instance.Clear("ConfirmApply2:" + UserExpand);  //清除已选机具类型Redis缓存
                        // One save commits the coupon or machine changes, the new records and both
                        // removals together.
                        db.SaveChanges();
                    }
                }
            }
            return "success";
        }

        /// <summary>
        /// 首页列表页上架操作
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Open(string Id)
        {
            // Follows the same comma-list rules as Delete and sets Status 1, the value the list
            // labels application succeeded.
            string[] arr = Id.Split(new char[] { ',' });
            AddSysLog(Id, "MachineApply", "open");
            foreach (string item in arr)
            {
                int item2 = int.Parse(item);
                Dictionary<string, object> openMap = new Dictionary<string, object>();
                openMap.Add("Status", 1);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineApply", openMap, item2);
            }
            db.SaveChanges();
            return "success";
        }

        /// <summary>
        /// 首页列表页下架操作
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Follows the same comma-list rules and sets Status 0, the value the list labels
            // pending review.
            string[] arr = Id.Split(new char[] { ',' });
            AddSysLog(Id, "MachineApply", "close");
            foreach (string item in arr)
            {
                int item2 = int.Parse(item);
                Dictionary<string, object> closeMap = new Dictionary<string, object>();
                closeMap.Add("Status", 0);
                new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineApply", closeMap, item2);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// ==========================列表操作结束==================================
        /// </summary>



        /// <summary>
        /// ==========================排序操作开始==================================
        /// </summary>

        /// <summary>
        /// 信息排序操作
        /// </summary>
        public string Sort(int Id, int Sort)
        {
            // The new Sort value and the Id are passed to AdminContentOther.Sort, and no
            // db.SaveChanges follows in this action.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Sort("MachineApply", Sort, Id);
            AddSysLog(Id.ToString(), "MachineApply", "sort");
            return "success";
        }
        /// <summary>
        /// ==========================排序操作结束==================================
        /// </summary>


        /// <summary>
        /// ==========================导入Excel操作开始==================================
        /// </summary>
        public string Import(string ExcelData)
        {
            // ExcelData arrives URL-encoded. After decoding, LitJson parses it into an array, and
            // the loop starts at 1 to skip the first element, so 4 elements create 3 rows.
            ExcelData = System.Web.HttpUtility.UrlDecode(ExcelData);
            JsonData datas = JsonMapper.ToObject(ExcelData);
            for (var i = 1; i < datas.Count; i++)
            {
                JsonData item = datas[i];

                db.MachineApply.Add(new MachineApply()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now
                });
                // Each row is saved by its own SaveChanges, so a failure partway leaves the
                // earlier rows in place.
                db.SaveChanges();
            }
            // A single log entry with id "0" is written after the loop.
            AddSysLog("0", "MachineApply", "Import");
            return "success";
        }
        /// <summary>
        /// ==========================导入Excel操作结束==================================
        /// </summary>


        /// <summary>
        /// ==========================导出Excel操作开始==================================
        /// </summary>
        public JsonResult ExportExcel(MachineApply data, string MakerCode, string RealName, string StoreNo
        , string StoreName, string StoreMakerCode, string StatusSelect, string SendStatusSelect, string StoreTypeSelect)
        {
            // This is the list's map plus ApplyTime and SendDate with flag "3".
            Dictionary<string, string> searchMap = new Dictionary<string, string>();
            searchMap.Add("ApplyNo", "1");
            searchMap.Add("BrandId", "1");
            searchMap.Add("ApplyTime", "3");
            searchMap.Add("ExpressNo", "1");
            searchMap.Add("DeliveryType", "0");
            searchMap.Add("StoreManager", "1");
            searchMap.Add("SendDate", "3");
            searchMap.Add("TopUserId", "0");
            searchMap.Add("SwapSnExpand", "1");
            searchMap.Add("SendSn", "1");
            // The export applies the same filters as IndexData except ApplyNo and the two date
            // ranges, which this action does not take as parameters.
            string where = " and Status>-1";

            if (!string.IsNullOrEmpty(MakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(MakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                where += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(RealName) + "')";
            }
            if (!string.IsNullOrEmpty(StoreNo))
            {
                where += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreName))
            {
                where += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreName) + "')";
            }
            if (!string.IsNullOrEmpty(StoreMakerCode))
            {
                where += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(StoreMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(StatusSelect) && int.TryParse(StatusSelect, out int statusValue))
            {
                where = where + " and Status=" + statusValue;
            }
            if (!string.IsNullOrEmpty(SendStatusSelect) && int.TryParse(SendStatusSelect, out int sendStatusValue))
            {
                where += " and SendStatus=" + sendStatusValue;
            }
            if (!string.IsNullOrEmpty(StoreTypeSelect) && int.TryParse(StoreTypeSelect, out int storeTypeValue))
            {
                where += " and StoreType=" + storeTypeValue;
            }


            // Requests page 1 with a limit of 20000 rows and an explicit column list, using the
            // same where as the filters above.
            Dictionary<string, object> dataInfo = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("MachineApply", searchMap, "Id desc", "0", 1, 20000, where, "ApplyNo,UserId,TopUserId,BrandId,Areas,Address,RealName,Mobile,ApplyDeviceName,ApplyDeviceNum,ApplyTime,SendStatus,ExpressNo,ExpressName,DeliveryType,StoreId,StoreName,StoreManager,StoreManagerMobile,Remark,StoreUserId,SendDate,StoreType,Status", false);
            List<Dictionary<string, object>> list = (List<Dictionary<string, object>>)dataInfo["data"];
            StoreHouse storeHouse;
            Users users;
            int StoreType1;
            Users makerUser, topUser;
            int Status1, DeliveryType1, SendStatus1;
            foreach (var item in list)
            {
                item["BrandId"] = RelationClass.GetKqProductBrandInfo(int.Parse(item["BrandId"].ToString()));
                int StoreId = int.Parse(item["StoreId"].ToString());
                storeHouse = db.StoreHouse.FirstOrDefault(m => m.Id == StoreId);
                storeHouse = storeHouse == null ? new StoreHouse() : storeHouse;
                // Unlike the list, values go into separate keys without <br />, so each becomes
                // its own spreadsheet cell.
                item["StoreNo"] = storeHouse.StoreNo;
                item["StoreName"] = storeHouse.StoreName;
                int StoreUserId = int.Parse(item["StoreUserId"].ToString());
                users = db.Users.FirstOrDefault(m => m.Id == StoreUserId);
                users = users == null ? new Users() : users;
                item["StoreMakerCode"] = users.MakerCode;
                StoreType1 = int.Parse(item["StoreType"].ToString());
                // StoreType is replaced in place with its label; values other than 0 and 1 keep
                // the number.
                if (StoreType1 == 0) { item["StoreType"] = "总仓"; }
                if (StoreType1 == 1) { item["StoreType"] = "分仓"; }
                int UserId = int.Parse(item["UserId"].ToString());
                makerUser = db.Users.FirstOrDefault(m => m.Id == UserId);
                makerUser = makerUser == null ? new Users() : makerUser;
                item["MakerCode"] = makerUser.MakerCode;
                item["MakerName"] = makerUser.RealName;
                int TopUserId = int.Parse(item["TopUserId"].ToString());
                topUser = db.Users.FirstOrDefault(m => m.Id == TopUserId);
                topUser = topUser == null ? new Users() : topUser;
                item["TopMakerCode"] = topUser.MakerCode;
                item["TopRealName"] = topUser.RealName;
                // Status is overwritten in place here, whereas the list adds a separate StatusName
                // key.
                Status1 = int.Parse(item["Status"].ToString());
                if (Status1 == 0) { item["Status"] = "待审核"; };
                if (Status1 == 1) { item["Status"] = "申请成功"; };
                if (Status1 == 2) { item["Status"] = "申请失败"; };
                DeliveryType1 = int.Parse(item["DeliveryType"].ToString());
                if (DeliveryType1 == 0) { item["DeliveryType"] = ""; }
                if (DeliveryType1 == 1) { item["DeliveryType"] = "邮寄到付"; }
                if (DeliveryType1 == 2) { item["DeliveryType"] = "上门自提"; }
                SendStatus1 = int.Parse(item["SendStatus"].ToString());
                if (SendStatus1 == 0) { item["SendStatus"] = "未发货"; }
                if (SendStatus1 == 1) { item["SendStatus"] = "已发货"; }
                // The raw id columns are removed after use, so they do not appear in the exported
                // rows.
                item.Remove("UserId");
                item.Remove("TopUserId");
                item.Remove("StoreId");
                item.Remove("StoreUserId");
            }

            // The response carries Status "1", the file name in Info and the rows in Obj.
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("Status", "1");
            // The T in the format string is copied literally, so the name is Excel报表- followed by
            // date, a T, time and .xlsx.
            result.Add("Info", "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx");
            result.Add("Obj", list);    //导出数据

            // Fields maps each row key to the column header used by the export template.
            Dictionary<string, object> res = new Dictionary<string, object>();        //模板扩展属性
            res.Add("ApplyNo", "申请单号");
            res.Add("StoreNo", "发货仓库编号");
            res.Add("StoreName", "发货仓库名称");
            res.Add("StoreMakerCode", "仓库归属创客编号");
            res.Add("StoreRealName", "仓库归属创客名称");
            res.Add("MakerCode", "创客编号");
            res.Add("MakerName", "创客名称");
            res.Add("StoreType", "仓库类型");
            res.Add("StoreManager", "仓库联系人");
            res.Add("StoreManagerMobile", "仓库联系人手机号");
            res.Add("BrandId", "产品类型");
            res.Add("Areas", "收货所在地区");
            res.Add("Address", "收货详细地址");
            res.Add("RealName", "收件人姓名");
            res.Add("Mobile", "收件人手机号");
            res.Add("ApplyDeviceName", "申请机具名称");
            res.Add("ApplyDeviceNum", "申请机具数量");
            res.Add("Status", "订单状态");
            res.Add("ApplyTime", "申请时间");
            res.Add("SendStatus", "发货状态");
            res.Add("SendDate", "发货时间");
            res.Add("ExpressNo", "快递单号");
            res.Add("ExpressName", "快递名称");
            res.Add("DeliveryType", "提货类型");
            res.Add("Remark", "订单备注");

            result.Add("Fields", res);
            // The export is logged with id "0" once the response is assembled.
            AddSysLog("0", "MachineApply", "ExportExcel");
            return Json(result);
        }
        /// <summary>
        /// ==========================导出Excel操作结束==================================
        /// </summary>

        /// <summary>
        /// 总代理发货详细工单
        /// </summary>
        public IActionResult AuditSend(string right, int Id = 0)
        {
            // The shipping form receives permission info and the record to ship.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;

            // A missing Id yields an empty MachineApply, so the form renders with default values.
            MachineApply data = db.MachineApply.FirstOrDefault(m => m.Id == Id);
            data = data == null ? new MachineApply() : data;
            ViewBag.data = data;
            return View();
        }

        /// <summary>
        /// ==========================发货流单操作开始==================================
        /// </summary>

        /// <summary>
        ///申请订单审核和发货操作
        /// </summary>
        [HttpPost]
        public string AuditSend(MachineApply data)
        {
            // Courier, warehouse, audit result and SendSn come from the form, and SendStatus is
            // always set to 1 whatever was posted; Status is left unchanged.
            Dictionary<string, object> auditSendMap = new Dictionary<string, object>();
            auditSendMap.Add("ExpressNo", data.ExpressNo);
            auditSendMap.Add("ExpressName", data.ExpressName);
            auditSendMap.Add("StoreId", data.StoreId);
            auditSendMap.Add("AuditResult", data.AuditResult);
            auditSendMap.Add("SendSn", data.SendSn);
            auditSendMap.Add("SendStatus", 1);
            // The update targets the row whose Id was posted and goes through
            // AdminContentOther.Edit with the map above.
            new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).Edit("MachineApply", auditSendMap, data.Id);
            AddSysLog(data.Id.ToString(), "MachineApply", "AuditSend");
            db.SaveChanges();
            return "success";
        }
    }
}

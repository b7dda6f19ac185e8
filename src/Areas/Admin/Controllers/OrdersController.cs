/*
 * Serves the admin pages and AJAX endpoints for orders. List, export and the paid/failed totals
 * each build a WHERE fragment from query parameters, run it through AdminContentOther or
 * OtherMySqlConn, and then rewrite every row: status codes become labels and linked user, store
 * and product rows are looked up one order at a time through the EF context `db`. Edits, sends,
 * status changes and sorting write through AdminContentOther by order id and then call
 * db.SaveChanges. Export writes an .xlsx file and reports progress under a Redis key that
 * CheckExport reads while it runs. Prize100 reports whether a 100 bonus for an order was paid, and
 * AddPrize100 pays it.
 */
using System;
using System.Web;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MySystem.Models;
using Library;
using LitJson;
using CSRedis;
using NPOI.HSSF.Util;

namespace MySystem.Areas.Admin.Controllers
{
    /// <summary>
    /// Routes are built as Admin/Orders/{action}, so each public method below is reached by its own
    /// name. GET and POST overloads such as Add, Edit, Send and Return share a URL and are told
    /// apart only by the HttpPost attribute.
    /// </summary>
    [Microsoft.AspNetCore.Mvc.Area("Admin")]
    [Microsoft.AspNetCore.Mvc.Route("Admin/[controller]/[action]")]
    public class OrdersController : BaseController
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="accessor"></param>
        public OrdersController(
            IHttpContextAccessor accessor,
            ILogger<BaseController> logger,
            IOptions<Setting> setting
        ) : base(accessor, logger, setting)
        {
            // OtherMySqlConn.connstr is static, so every new controller instance writes the same
            // configured string into shared state. The raw dtable queries in IndexData and
            // IndexDatas depend on it having been set here first.
            OtherMySqlConn.connstr = ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        }

        /// <summary>
        /// Turns free text into the body of a single-quoted SQL literal. Callers add the
        /// surrounding quotes themselves and only call it after an IsNullOrEmpty check, because a
        /// null value would throw on Replace.
        /// </summary>
        private static string SqlEscape(string value)
        {
            // Backslashes are doubled and each single quote becomes two, so a quote stays inside
            // the literal: a'b becomes a''b, and a\b becomes a\\b.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Makes a numeric filter value that is concatenated into SQL without quotes.
        /// </summary>
        private static string SqlNumber(string value)
        {
            int number;
            // int.TryParse accepts surrounding whitespace and a sign, so " 3" gives "3" and "-2"
            // gives "-2". Text such as "abc", or a number beyond the int range, becomes "0", which
            // turns the filter into a test against code 0.
            return int.TryParse(value, out number) ? number.ToString() : "0";
        }

        /// <summary>
        /// 默认页面
        /// </summary>
        /// <returns></returns>
        public IActionResult Index(Orders data, string right)
        {
            // The list page only passes the permission info and the right key to the view. The
            // grid data comes from IndexData.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        public JsonResult IndexData(Orders data, string OrderNo, string TradeNo, string RealName, string Mobile, string StoreContact, string ErpCode, string SnNos, string CreateDateData, string SendDateData, string UserIdMakerCode, string UserIdRealName, string PayModeSelect, string StoreIdStoreNo, string StoreIdStoreName, string RefundStatusSelect, string DeliveryTypeSelect, string SendStatusSelect, string ProductIdSelect, string StoreTypeSelect, string StoreUserIdMakerCode, string StoreUserIdRealName, string PayStatusSelect, int page = 1, int limit = 30)
        {
            // The values "1", "2" and "0" are passed unchanged to AdminContentOther.IndexData,
            // which decides how each named field takes part in the query. This method only
            // supplies the map.
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("OrderNo", "1");
            fields.Add("RealName", "1");
            fields.Add("Mobile", "1");
            fields.Add("ErpCode", "1");
            fields.Add("TradeNo", "1");
            fields.Add("StoreContact", "1");
            fields.Add("SnNos", "2");
            fields.Add("TopUserId", "0");

            // Rows whose Status is -1 are the ones Delete marks, so this base condition keeps them
            // out of the list, the totals and the export alike. Every later condition starts with
            // " and ", so the fragment can be appended directly after any WHERE clause.
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(OrderNo))
            {
                // LIKE is used without adding wildcards, so the order number matches exactly
                // unless the user types % or _ themselves.
                strWhere += " and OrderNo like '" + SqlEscape(OrderNo) + "'";
            }
            if (!string.IsNullOrEmpty(TradeNo))
            {
                strWhere += " and TradeNo='" + SqlEscape(TradeNo) + "'";
            }
            if (!string.IsNullOrEmpty(RealName))
            {
                strWhere += " and RealName='" + SqlEscape(RealName) + "'";
            }
            if (!string.IsNullOrEmpty(Mobile))
            {
                strWhere += " and Mobile='" + SqlEscape(Mobile) + "'";
            }
            // User and store filters go through lookup subqueries on MakerCode, RealName, Code and
            // Name instead of joining those tables directly.
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                strWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(PayModeSelect))
            {
                // Select-box values are numeric codes. A value that does not parse becomes 0
                // through SqlNumber, so bad input filters on code 0 rather than being dropped.
                strWhere += " and PayMode=" + SqlNumber(PayModeSelect);
            }
            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                strWhere += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                strWhere += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(StoreUserIdMakerCode))
            {
                strWhere += " and StoreUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(StoreUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(StoreUserIdRealName))
            {
                strWhere += " and StoreUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(StoreUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(ErpCode))
            {
                strWhere += " and ErpCode='" + SqlEscape(ErpCode) + "'";
            }
            if (!string.IsNullOrEmpty(SnNos))
            {
                strWhere += " and SnNos='" + SqlEscape(SnNos) + "'";
            }
            if (!string.IsNullOrEmpty(CreateDateData))
            {
                // The date range text must look like "start - end", with spaces around the dash.
                // Without the " - " separator the split yields one element and ChangeDate[1]
                // throws IndexOutOfRangeException.
                string[] ChangeDate = CreateDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string ChangeStartDate = ChangeDate[0];
                string ChangeEndDate = ChangeDate[1];
                // Appending 00:00:00 and 23:59:59 makes the range cover the whole of both end
                // days. With an identical start and end, the filter still spans that full day.
                strWhere += " and CreateDate>='" + SqlEscape(ChangeStartDate) + " 00:00:00' and CreateDate<='" + SqlEscape(ChangeEndDate) + " 23:59:59'";
            }
            if (!string.IsNullOrEmpty(SendDateData))
            {
                string[] ChangeDate = SendDateData.Split(new string[] { " - " }, StringSplitOptions.None);
                string ChangeStartDate = ChangeDate[0];
                string ChangeEndDate = ChangeDate[1];
                strWhere += " and SendDate>='" + SqlEscape(ChangeStartDate) + " 00:00:00' and SendDate<='" + SqlEscape(ChangeEndDate) + " 23:59:59'";
            }
            if (!string.IsNullOrEmpty(RefundStatusSelect))
            {
                strWhere += " and RefundStatus=" + SqlNumber(RefundStatusSelect);
            }
            if (!string.IsNullOrEmpty(DeliveryTypeSelect))
            {
                strWhere += " and DeliveryType=" + SqlNumber(DeliveryTypeSelect);
            }
            if (!string.IsNullOrEmpty(SendStatusSelect))
            {
                strWhere += " and SendStatus=" + SqlNumber(SendStatusSelect);
            }
            if (!string.IsNullOrEmpty(ProductIdSelect))
            {
                strWhere += " and Id in (select OrderId from OrderProduct where ProductId=" + SqlNumber(ProductIdSelect) + ")";
            }
            if (!string.IsNullOrEmpty(StoreTypeSelect))
            {
                strWhere += " and StoreType=" + SqlNumber(StoreTypeSelect);
            }
            if (!string.IsNullOrEmpty(PayStatusSelect))
            {
                strWhere += " and PayStatus=" + SqlNumber(PayStatusSelect);
            }

            // Fetches page `page` of `limit` rows ordered by Id descending, with the accumulated
            // filter. The returned dictionary must hold a "data" list of row dictionaries, which
            // is reshaped below and then sent back in the same wrapper.
            Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("Orders", fields, "Id desc", "0", page, limit, strWhere);
            List<Dictionary<string, object>> list = result["data"] as List<Dictionary<string, object>>;
            // Each row is rewritten for display. Several columns are merged into HTML with <br />
            // between the parts, code columns are overwritten with labels, and the id columns used
            // for lookups are removed once their lookup has run.
            foreach (Dictionary<string, object> item in list)
            {
                // The combined cells are built from keys that must all exist in the row. A missing
                // key throws KeyNotFoundException, and a null value throws on ToString.
                item["OrderNo"] = item["OrderNo"].ToString() + "<br />" + item["TradeNo"].ToString();
                item["StoreContact"] = item["StoreContact"].ToString() + "<br />" + item["StoreContactMobile"].ToString();
                item["Address"] = item["Areas"].ToString() + item["Address"].ToString();
                item["RecieveInfo"] = item["RealName"].ToString() + "<br />" + item["Mobile"].ToString();
                item["ErpInfo"] = item["ErpCode"].ToString() + "<br />" + item["ErpName"].ToString();
                // function.CheckInt is applied before int.Parse so the value can be parsed. A user
                // that no longer exists falls back to an empty Users, whose null MakerCode and
                // RealName concatenate as empty text.
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                Users users = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserInfo"] = users.MakerCode + "<br />" + users.RealName;
                item.Remove("UserId");
                item["ErpName"] = RelationClass.GetErpCompanysInfo(int.Parse(function.CheckInt(item["ErpName"].ToString())));
                // PayMode is parsed without CheckInt, so it must already be numeric. Codes 0 to 3
                // get labels; any other code stays as its number.
                int PayMode = int.Parse(item["PayMode"].ToString());
                if (PayMode == 1) item["PayMode"] = "支付宝";
                if (PayMode == 2) item["PayMode"] = "微信";
                if (PayMode == 3) item["PayMode"] = "账户余额";
                if (PayMode == 0) item["PayMode"] = "";
                // The store lookup is kept in `store` because StoreFrom, built further down, also
                // uses store.StoreName after StoreId has been removed from the row.
                int StoreId = int.Parse(function.CheckInt(item["StoreId"].ToString()));
                StoreHouse store = db.StoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new StoreHouse();
                int StoreType = int.Parse(item["StoreType"].ToString());
                if (StoreType == 0) item["StoreType"] = "总仓";
                if (StoreType == 1) item["StoreType"] = "分仓";
                item["Store"] = store.StoreNo + "<br />" + item["StoreType"].ToString();
                item.Remove("StoreId");
                // Refund and send status keep their numeric value and get an extra label key,
                // RefundStatusName or SendStatusName. SendStatus must therefore still be numeric
                // when SendInfo is built below.
                int RefundStatus = int.Parse(item["RefundStatus"].ToString());
                if (RefundStatus == 0) item["RefundStatusName"] = "未退款";
                if (RefundStatus == 1) item["RefundStatusName"] = "已退款";
                int DeliveryType = int.Parse(item["DeliveryType"].ToString());
                if (DeliveryType == 1) item["DeliveryType"] = "邮寄到付";
                if (DeliveryType == 2) item["DeliveryType"] = "上门自提";
                if (DeliveryType == 0) item["DeliveryType"] = "";
                int SendStatus = int.Parse(item["SendStatus"].ToString());
                if (SendStatus == 0) item["SendStatusName"] = "未发货";
                if (SendStatus == 1) item["SendStatusName"] = "已发货";
                if (SendStatus == 2) item["SendStatusName"] = "已退货";
                // An unsent order shows the raw status value "0". Sent or returned orders show the
                // label with the send date under it, so a status code outside 0 to 2 throws here,
                // because SendStatusName was never set.
                if (SendStatus == 0)
                {
                    item["SendInfo"] = item["SendStatus"].ToString();
                }
                else
                {
                    item["SendInfo"] = item["SendStatusName"].ToString() + "<br />" + item["SendDate"].ToString();
                }
                // ProductId is replaced with whatever RelationClass.GetProductsInfo returns for
                // that id. ProductName, by contrast, comes from the first OrderProduct row of the
                // order.
                item["ProductId"] = RelationClass.GetProductsInfo(int.Parse(item["ProductId"].ToString()));
                int Id = int.Parse(function.CheckInt(item["Id"].ToString()));
                // Only the first OrderProduct of the order is read. For an order with several
                // products, ProductName shows a single product name; with none, it is null.
                OrderProduct product = db.OrderProduct.Where(m => m.OrderId == Id).FirstOrDefault() ?? new OrderProduct();
                item["ProductName"] = product.ProductName;
                int StoreUserId = int.Parse(function.CheckInt(item["StoreUserId"].ToString()));
                Users StoreUsers = db.Users.Where(m => m.Id == StoreUserId).FirstOrDefault() ?? new Users();
                // StoreFrom combines the MakerCode of the store's owning user, found by
                // StoreUserId, with the store name found earlier by StoreId.
                item["StoreFrom"] = StoreUsers.MakerCode + "<br />" + store.StoreName;
                item.Remove("StoreUserId");
                int TopUserId = int.Parse(function.CheckInt(item["TopUserId"].ToString()));
                Users users2 = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                item["TopUserInfo"] = users2.MakerCode + "<br />" + users2.RealName;
                item.Remove("TopUserId");
                int PayStatus = int.Parse(item["PayStatus"].ToString());
                if (PayStatus == 0) item["PayStatus"] = "未支付";
                if (PayStatus == 1) item["PayStatus"] = "支付成功";
                if (PayStatus == 2) item["PayStatus"] = "支付失败";
                if (PayStatus == 3) item["PayStatus"] = "支付锁定中";
                if (PayStatus == 4) item["PayStatus"] = "支付处理中";
            }

            // The totals under "other" are computed separately from the page. They cover every row
            // that matches the filter, not just the `limit` rows shown.
            Dictionary<string, object> other = new Dictionary<string, object>();
            string SuccessAmount = "0.00";
            string FailAmount = "0.00";
            // strWhere begins with " and ", so it extends the PayStatus condition directly. If
            // PayStatusSelect is also set, the query has two PayStatus conditions: for example,
            // selecting 2 leaves the paid total with no matching rows.
            System.Data.DataTable dt = OtherMySqlConn.dtable("select sum(TotalPrice) from Orders where PayStatus=1" + strWhere);
            if (dt.Rows.Count > 0)
            {
                // A SUM over no rows returns SQL NULL, whose text is empty. The value goes through
                // function.CheckNum before decimal.Parse, and then "f2" formats it with two
                // decimals, so 1234.5 becomes "1234.50".
                SuccessAmount = decimal.Parse(function.CheckNum(dt.Rows[0][0].ToString())).ToString("f2");
            }
            dt = OtherMySqlConn.dtable("select sum(TotalPrice) from Orders where PayStatus=2" + strWhere);
            if (dt.Rows.Count > 0)
            {
                FailAmount = decimal.Parse(function.CheckNum(dt.Rows[0][0].ToString())).ToString("f2");
            }
            other.Add("SuccessAmount", SuccessAmount);
            other.Add("FailAmount", FailAmount);
            result.Add("other", other);

            // The JSON is the IndexData wrapper with the rewritten "data" list plus the added
            // "other" totals.
            JsonResult jsonResult = Json(result);
            return jsonResult;
        }
        /// <summary>
        /// 数据验证
        /// </summary>
        /// <returns></returns>
        public JsonResult IndexDatas(string UserIdMakerCode, string UserIdRealName, string PayModeSelect, string StoreIdStoreNo, string StoreIdStoreName, string RefundStatusSelect, string DeliveryTypeSelect, string SendStatusSelect, string ProductIdSelect, string StoreTypeSelect, string StoreUserIdMakerCode, string StoreUserIdRealName, string PayStatusSelect, int page = 1, int limit = 30)
        {
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                strWhere += " and UserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                strWhere += " and UserId in (select UserId from UserForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(PayModeSelect))
            {
                strWhere += " and PayMode=" + SqlNumber(PayModeSelect);
            }
            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                strWhere += " and StoreId in (select StoreId from StoreForCode where Code='" + SqlEscape(StoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                strWhere += " and StoreId in (select StoreId from StoreForName where Name='" + SqlEscape(StoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(RefundStatusSelect))
            {
                strWhere += " and RefundStatus=" + SqlNumber(RefundStatusSelect);
            }
            if (!string.IsNullOrEmpty(DeliveryTypeSelect))
            {
                strWhere += " and DeliveryType=" + SqlNumber(DeliveryTypeSelect);
            }
            if (!string.IsNullOrEmpty(SendStatusSelect))
            {
                strWhere += " and SendStatus=" + SqlNumber(SendStatusSelect);
            }
            if (!string.IsNullOrEmpty(ProductIdSelect))
            {
                strWhere += " and ProductId=" + SqlNumber(ProductIdSelect);
            }
            if (!string.IsNullOrEmpty(StoreTypeSelect))
            {
                strWhere += " and StoreType=" + SqlNumber(StoreTypeSelect);
            }
            if (!string.IsNullOrEmpty(StoreUserIdMakerCode))
            {
                strWhere += " and StoreUserId in (select UserId from UserForMakerCode where MakerCode='" + SqlEscape(StoreUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(StoreUserIdRealName))
            {
                strWhere += " and StoreUserId in (select UserId from UserForRealName where RealName='" + SqlEscape(StoreUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(PayStatusSelect))
            {
                strWhere += " and PayStatus=" + SqlNumber(PayStatusSelect);
            }


            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            Dictionary<string, object> result = new Dictionary<string, object>();
            System.Data.DataTable dt = OtherMySqlConn.dtable("select sum(TotalPrice) from Orders where PayStatus=0" + strWhere);
            return null;
        }
        /// <summary>
        /// 新增
        /// </summary>
        /// <returns></returns>
        public IActionResult Add(string right)
        {
            // Renders the empty add form. The form posts back to the overload below.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            return View();
        }
        /// <summary>
        /// 新增数据验证
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public string Add(Orders data)
        {
            // Only these eight fields of the posted order are written. Everything else in the
            // bound Orders object, including prices and statuses, is left to whatever
            // AdminContentOther.Add sets.
            Dictionary<string, object> Others = new Dictionary<string, object>();
            Others.Add("RealName", data.RealName);
            Others.Add("ErpName", data.ErpName);
            Others.Add("ErpCode", data.ErpCode);
            Others.Add("StoreId", data.StoreId);
            Others.Add("SnNos", data.SnNos);
            Others.Add("SeoTitle", data.SeoTitle);
            Others.Add("SeoKeyword", data.SeoKeyword);
            Others.Add("SeoDescription", data.SeoDescription);
            // The row is inserted through AdminContentOther rather than the EF context. The 0
            // passed as the third argument is interpreted by AdminContentOther.
            int NewId = (new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)).Add("Orders", Others, 0);
            AddSysLog(data.Id.ToString(), "Orders", "add");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        public IActionResult Edit(string right, int Id = 0)
        {
            // An unknown or zero Id yields an empty Orders, so the edit view opens with blank
            // values instead of failing.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //获取编辑数据
            var data = db.Orders.Where(m => m.Id == Id).FirstOrDefault() ?? new Orders();
            //获取编辑数据
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 编辑数据验证
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public string Edit(Orders data)
        {
            // Edit writes the same eight fields as Add, keyed by data.Id, so the form must post
            // the order Id for the right row to change.
            Dictionary<string, object> Others = new Dictionary<string, object>();
            Others.Add("RealName", data.RealName);
            Others.Add("ErpName", data.ErpName);
            Others.Add("ErpCode", data.ErpCode);
            Others.Add("StoreId", data.StoreId);
            Others.Add("SnNos", data.SnNos);
            Others.Add("SeoTitle", data.SeoTitle);
            Others.Add("SeoKeyword", data.SeoKeyword);
            Others.Add("SeoDescription", data.SeoDescription);
            (new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)).Edit("Orders", Others, data.Id);
            AddSysLog(data.Id.ToString(), "Orders", "update");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 发货
        /// </summary>
        /// <returns></returns>
        public IActionResult Send(string right, int Id = 0)
        {
            // Prepares the shipping form: the order, the ordering user's MakerCode and RealName,
            // the store name and the order's product rows. Missing rows fall back to empty
            // objects.
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //获取编辑数据
            var editData = db.Orders.Where(m => m.Id == Id).FirstOrDefault() ?? new Orders();
            //获取编辑数据
            ViewBag.data = editData;
            var user = db.Users.Where(m => m.Id == editData.UserId).FirstOrDefault() ?? new Users();
            ViewBag.MakerCode = user.MakerCode;
            ViewBag.RealName = user.RealName;
            var store = db.StoreHouse.Where(m => m.Id == editData.StoreId).FirstOrDefault() ?? new StoreHouse();
            ViewBag.StoreName = store.StoreName;
            //查询订单所属商品
            var products = db.OrderProduct.Where(m => m.OrderId == editData.Id).ToList();
            ViewBag.products = products;
            return View();
        }
        /// <summary>
        /// 发货数据验证
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public string Send(Orders data, string IdList, string StoreIdList, string SnNosList)
        {
            // Every call marks the order as sent with status 1 and the current time, whatever its
            // previous send status was.
            Dictionary<string, object> Others = new Dictionary<string, object>();
            Others.Add("ErpName", data.ErpName);
            Others.Add("ErpCode", data.ErpCode);
            // The order row keeps the whole '#'-joined SnNosList text, while each product line
            // gets only its own segment further down.
            Others.Add("SnNos", SnNosList);
            Others.Add("SendStatus", 1);
            Others.Add("SendDate", DateTime.Now);
            // The three lists are parallel and each ends with '#'. For example, "5#6#" gives ids 5
            // and 6, and StoreIdList "2#3#" gives store 2 for product 5. If StoreIdList or
            // SnNosList has fewer entries than IdList, it throws IndexOutOfRangeException; an
            // empty IdList gives one empty entry that int.Parse rejects.
            string[] IdLists = IdList.TrimEnd('#').Split('#');
            string[] StoreIdLists = StoreIdList.TrimEnd('#').Split('#');
            string[] SnNosLists = SnNosList.TrimEnd('#').Split('#');
            int Len = IdLists.Length;
            for (var i = 0; i < Len; i++)
            {
                // Each entry is an OrderProduct Id, not an order Id. Ids and store ids must parse
                // as integers, or the whole request fails before anything is saved.
                int Id = int.Parse(IdLists[i]);
                int CurrStoreId = int.Parse(StoreIdLists[i]);
                string CurrSnNos = SnNosLists[i];
                // Product lines are changed on tracked EF entities and persisted only by the
                // SaveChanges call at the end. An id with no matching line is skipped silently.
                OrderProduct details = db.OrderProduct.Where(m => m.Id == Id).FirstOrDefault();
                if (details != null)
                {
                    details.StoreId = CurrStoreId;
                    details.SnNos = CurrSnNos;
                }
                // The order's own StoreId is the store of the first product line. Later lines can
                // name other stores, but only the product rows record them.
                if (i == 0)
                {
                    Others.Add("StoreId", CurrStoreId);
                }
            }
            (new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)).Edit("Orders", Others, data.Id);
            AddSysLog(data.Id.ToString(), "Orders", "Send");
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 退货
        /// </summary>
        /// <returns></returns>
        public IActionResult Return(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //获取编辑数据
            var data = db.Orders.Where(m => m.Id == Id).FirstOrDefault() ?? new Orders();
            //获取编辑数据
            ViewBag.data = data;
            return View();
        }
        /// <summary>
        /// 退货数据验证
        /// </summary>
        /// <returns></returns>
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public string Return(Orders data)
        {
            // The log entry is written before the lookup, so a request for a missing order is
            // still logged even though it returns the failure text.
            AddSysLog(data.Id.ToString(), "Orders", "Return");
            var odata = db.Orders.Where(m => m.Id == data.Id).FirstOrDefault();
            if (odata != null)
            {
                //将订单状态改为退货
                odata.RefundActAmount = data.RefundActAmount;
                odata.RefundReason = data.RefundReason;
                // Only the refund fields change here. Status 1 is the code that IndexData and
                // ExportExcel show as refunded, and the send status is left as it was.
                odata.RefundStatus = 1;
                db.SaveChanges();
                return "success";
            }
            return "退货失败";
        }
        /// <summary>
        /// 查看详情
        /// </summary>
        /// <returns></returns>
        public IActionResult Detail(string right, int Id = 0)
        {
            ViewBag.RightInfo = RightInfo;
            ViewBag.right = right;
            //获取编辑数据
            var editData = db.Orders.Where(m => m.Id == Id).FirstOrDefault() ?? new Orders();
            //获取编辑数据
            ViewBag.data = editData;
            var user = db.Users.Where(m => m.Id == editData.UserId).FirstOrDefault() ?? new Users();
            ViewBag.MakerCode = user.MakerCode;
            ViewBag.RealName = user.RealName;
            // Each code is mapped to a label held in ViewBag. A code without a mapping leaves that
            // ViewBag entry unset, so the view receives null for it.
            int PayStatus = editData.PayStatus;
            if (PayStatus == 0) ViewBag.PayStatus = "未支付";
            if (PayStatus == 1) ViewBag.PayStatus = "支付成功";
            if (PayStatus == 2) ViewBag.PayStatus = "支付失败";
            if (PayStatus == 3) ViewBag.PayStatus = "支付锁定中";
            if (PayStatus == 4) ViewBag.PayStatus = "支付处理中";
            int PayMode = editData.PayMode;
            // PayModeCode gives the view a fixed identifier beside the display label for codes 1
            // to 3.
            if (PayMode == 1)
            {
                ViewBag.PayMode = "支付宝支付";
                ViewBag.PayModeCode = "Alipay";
            }
            if (PayMode == 2)
            {
                ViewBag.PayMode = "微信支付";
                ViewBag.PayModeCode = "WeChat";
            }
            if (PayMode == 3)
            {
                ViewBag.PayMode = "账户余额支付";
                ViewBag.PayModeCode = "AccBalancePay";
            }
            int SendStatus = editData.SendStatus;
            if (SendStatus == 0) ViewBag.SendStatus = "未发货";
            if (SendStatus == 1) ViewBag.SendStatus = "已发货";
            if (SendStatus == 2) ViewBag.SendStatus = "已退货";
            int DeliveryType = editData.DeliveryType;
            if (DeliveryType == 1) ViewBag.DeliveryType = "邮寄到付";
            if (DeliveryType == 2) ViewBag.DeliveryType = "上门自提";
            //查询订单所属商品
            var products = db.OrderProduct.Where(m => m.OrderId == editData.Id).ToList();
            // The products are copied into plain dictionaries so the view gets just these fields,
            // with the photo path turned into a full URL.
            List<Dictionary<string, object>> Plist = new List<Dictionary<string, object>>();
            foreach (var item in products)
            {
                Dictionary<string, object> Itm = new Dictionary<string, object>();
                Itm.Add("ProductCode", item.ProductCode);
                Itm.Add("ProductName", item.ProductName);
                Itm.Add("ProductCount", item.ProductCount);
                Itm.Add("ProductPrice", item.ProductPrice);
                Itm.Add("SeoKeyword", item.SeoKeyword);
                Itm.Add("SeoDescription", item.SeoDescription);
                // SourceHost is prefixed as plain text, so ProductPhoto must be a path relative to
                // that host.
                Itm.Add("ProductPhoto", SourceHost + item.ProductPhoto);
                Itm.Add("NormDetail", item.NormDetail);
                Plist.Add(Itm);
            }
            ViewBag.ProductList = Plist;
            return View();
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public string Delete(string Id)
        {
            // Id is a comma-separated list such as "3,7". The ids are parsed one by one as the
            // loop runs, so a bad entry throws after the earlier ids have already been edited; the
            // log line is written before any of them.
            string[] idList = Id.Split(',');
            AddSysLog(Id, "Orders", "del");
            foreach (var curr in idList)
            {
                int id = int.Parse(curr);
                var other = new Dictionary<string, object>();
                // Deleting sets Status to -1 rather than removing the row, and the list and export
                // filters on Status>-1 then hide it.
                other.Add("Status", -1);
                (new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)).Edit("Orders", other, id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 开启
        /// </summary>
        /// <returns></returns>
        public string Open(string Id)
        {
            // Same comma-separated handling as Delete, but it sets Status to 1.
            string[] idList = Id.Split(',');
            AddSysLog(Id, "Orders", "open");
            foreach (var curr in idList)
            {
                int id = int.Parse(curr);
                var other = new Dictionary<string, object>();
                other.Add("Status", 1);
                (new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)).Edit("Orders", other, id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public string Close(string Id)
        {
            // Same comma-separated handling as Delete, but it sets Status to 0. Closed rows still
            // pass the Status>-1 filter, so they stay visible in the list.
            string[] idList = Id.Split(',');
            AddSysLog(Id, "Orders", "close");
            foreach (var curr in idList)
            {
                int id = int.Parse(curr);
                var other = new Dictionary<string, object>();
                other.Add("Status", 0);
                (new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)).Edit("Orders", other, id);
            }
            db.SaveChanges();
            return "success";
        }
        /// <summary>
        /// 排序
        /// </summary>
        /// <returns></returns>
        public string Sort(int Id, int Sort)
        {
            (new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables)).Sort("Orders", Sort, Id);
            // The sort value is stored through AdminContentOther.Sort before logging. This action
            // makes no SaveChanges call of its own.
            AddSysLog(Id.ToString(), "Orders", "sort");
            return "success";
        }


        /// <summary>
        /// 数据导入
        /// </summary>
        /// <returns></returns>
        public string Import(string ExcelData)
        {
            // The posted sheet arrives URL-encoded and is decoded before LitJson parses it into a
            // JSON array.
            ExcelData = HttpUtility.UrlDecode(ExcelData);
            JsonData list = JsonMapper.ToObject(ExcelData);
            // The loop starts at index 1, so list[0] is never visited.
            for (int i = 1; i < list.Count; i++)
            {
                JsonData obj = list[i];
                db.Orders.Add(new Orders()
                {
                    CreateDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                });
                db.SaveChanges();
            }
            AddSysLog("0", "Orders", "Import");
            return "success";
        }
        /// <summary>
        /// 数据导出excel
        /// </summary>
        /// <returns></returns>
        public string ExportExcel(Orders data, string UserIdMakerCode, string UserIdRealName, string PayModeSelect, string StoreIdStoreNo, string StoreIdStoreName, string RefundStatusSelect, string DeliveryTypeSelect, string SendStatusSelect, string ProductIdSelect, string StoreTypeSelect, string StoreUserIdMakerCode, string StoreUserIdRealName, string PayStatusSelect, string RedisKey = "ExportKey")
        {
            // The field map adds CreateDate and SendDate with the value "3" to those used by
            // IndexData. As there, the meaning of each value is left to
            // AdminContentOther.IndexData.
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("CreateDate", "3");
            fields.Add("OrderNo", "1");
            fields.Add("RealName", "1");
            fields.Add("Mobile", "1");
            fields.Add("ErpCode", "1");
            fields.Add("SendDate", "3");
            fields.Add("TradeNo", "1");
            fields.Add("StoreContact", "1");
            fields.Add("SnNos", "2");
            fields.Add("TopUserId", "0");

            // The filter is built the same way as in IndexData, with the same Status>-1 base, but
            // from a smaller set of parameters: order number, contact, date and the other
            // free-text fields are not filters here.
            string strWhere = " and Status>-1";
            if (!string.IsNullOrEmpty(UserIdMakerCode))
            {
                strWhere += " and UserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlEscape(UserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(UserIdRealName))
            {
                strWhere += " and UserId in (select UserId from UsersForRealName where RealName='" + SqlEscape(UserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(PayModeSelect))
            {
                strWhere += " and PayMode=" + SqlNumber(PayModeSelect);
            }
            if (!string.IsNullOrEmpty(StoreIdStoreNo))
            {
                strWhere += " and StoreId in (select StoreId from StoreHouseForStoreNo where StoreNo='" + SqlEscape(StoreIdStoreNo) + "')";
            }
            if (!string.IsNullOrEmpty(StoreIdStoreName))
            {
                strWhere += " and StoreId in (select StoreId from StoreHouseForStoreName where StoreName='" + SqlEscape(StoreIdStoreName) + "')";
            }
            if (!string.IsNullOrEmpty(RefundStatusSelect))
            {
                strWhere += " and RefundStatus=" + SqlNumber(RefundStatusSelect);
            }
            if (!string.IsNullOrEmpty(DeliveryTypeSelect))
            {
                strWhere += " and DeliveryType=" + SqlNumber(DeliveryTypeSelect);
            }
            if (!string.IsNullOrEmpty(SendStatusSelect))
            {
                strWhere += " and SendStatus=" + SqlNumber(SendStatusSelect);
            }
            if (!string.IsNullOrEmpty(ProductIdSelect))
            {
                strWhere += " and ProductId=" + SqlNumber(ProductIdSelect);
            }
            if (!string.IsNullOrEmpty(StoreTypeSelect))
            {
                strWhere += " and StoreType=" + SqlNumber(StoreTypeSelect);
            }
            if (!string.IsNullOrEmpty(StoreUserIdMakerCode))
            {
                strWhere += " and StoreUserId in (select UserId from UsersForMakerCode where MakerCode='" + SqlEscape(StoreUserIdMakerCode) + "')";
            }
            if (!string.IsNullOrEmpty(StoreUserIdRealName))
            {
                strWhere += " and StoreUserId in (select UserId from UsersForRealName where RealName='" + SqlEscape(StoreUserIdRealName) + "')";
            }
            if (!string.IsNullOrEmpty(PayStatusSelect))
            {
                strWhere += " and PayStatus=" + SqlNumber(PayStatusSelect);
            }

            // An XSSF workbook writes the .xlsx format, which matches the file extension used
            // below.
            NPOI.XSSF.UserModel.XSSFWorkbook wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet = wb.CreateSheet("Sheet1");

            // One call reads page 1 with up to 20000 rows, so an export never contains more than
            // 20000 orders. The column string limits what IndexData returns to the fields
            // converted below.
            Dictionary<string, object> result = new AdminContentOther(_accessor.HttpContext, PublicFunction.MainTables).IndexData("Orders", fields, "Id desc", "0", 1, 20000, strWhere, "UserId,OrderNo,RealName,Mobile,TotalPrice,Areas,Address,ErpName,ErpCode,SendDate,PayMode,TradeNo,StoreId,RefundStatus,DeliveryType,SendStatus,ProductId,StoreContact,StoreType,StoreUserId,TopUserId,PayStatus,BuyCount,Remark,Id", false);
            List<Dictionary<string, object>> list = result["data"] as List<Dictionary<string, object>>;
            // The order of insertion into TableFields fixes the column order: each data row and
            // the header row walk the same keys. A key that no row ever sets produces an empty
            // column.
            Dictionary<string, object> TableFields = new Dictionary<string, object>();
            TableFields.Add("UserIdMakerCode", "创客创客编号");
            TableFields.Add("UserIdRealName", "创客真实姓名");
            TableFields.Add("OrderNo", "订单号");
            TableFields.Add("RealName", "姓名");
            TableFields.Add("Mobile", "手机号");
            TableFields.Add("TotalPrice", "总价");
            TableFields.Add("Areas", "所在地区");
            TableFields.Add("Address", "详细地址");
            TableFields.Add("ErpName", "物流名称");
            TableFields.Add("ErpCode", "运单号");
            TableFields.Add("SendDate", "发货时间");
            TableFields.Add("PayMode", "支付方式");
            TableFields.Add("TradeNo", "支付交易号");
            TableFields.Add("StoreIdStoreNo", "仓库编号");
            TableFields.Add("StoreIdStoreName", "仓库名称");
            TableFields.Add("RefundStatus", "退款状态");
            TableFields.Add("DeliveryType", "提货类型");
            TableFields.Add("SendStatus", "发货状态");
            TableFields.Add("ProductId", "商品名称");
            TableFields.Add("StoreContact", "仓库联系人");
            TableFields.Add("StoreType", "仓库类型");
            TableFields.Add("StoreUserIdMakerCode", "仓库归属创客编号");
            TableFields.Add("StoreUserIdRealName", "仓库归属创客姓名");
            TableFields.Add("TopUserIdMakerCode", "顶级创客编号");
            TableFields.Add("TopUserIdRealName", "顶级创客姓名");
            TableFields.Add("PayStatus", "支付状态");
            TableFields.Add("BuyCount", "下单数量");
            TableFields.Add("Remark", "订单备注");
            NPOI.SS.UserModel.ICellStyle cellStyle = null;
            // curr counts data rows from 1, so data starts on the sheet's second row and row 0 is
            // kept free for the header written after the loop.
            int curr = 0;
            foreach (var item in list)
            {
                curr++;
                //转换数据
                int UserId = int.Parse(function.CheckInt(item["UserId"].ToString()));
                Users user = db.Users.Where(m => m.Id == UserId).FirstOrDefault() ?? new Users();
                item["UserIdMakerCode"] = user.MakerCode;
                item["UserIdRealName"] = user.RealName;
                item.Remove("UserId");
                item["ErpName"] = RelationClass.GetErpCompanysInfo(int.Parse(function.CheckInt(item["ErpName"].ToString())));
                int PayMode = int.Parse(item["PayMode"].ToString());
                if (PayMode == 1) item["PayMode"] = "支付宝";
                if (PayMode == 2) item["PayMode"] = "微信";
                if (PayMode == 3) item["PayMode"] = "账户余额";
                if (PayMode == 0) item["PayMode"] = "";
                int StoreId = int.Parse(function.CheckInt(item["StoreId"].ToString()));
                StoreHouse store = db.StoreHouse.Where(m => m.Id == StoreId).FirstOrDefault() ?? new StoreHouse();
                item["StoreIdStoreNo"] = store.StoreNo;
                item["StoreIdStoreName"] = store.StoreName;
                item.Remove("StoreId");
                int RefundStatus = int.Parse(item["RefundStatus"].ToString());
                if (RefundStatus == 0) item["RefundStatus"] = "未退款";
                if (RefundStatus == 1) item["RefundStatus"] = "已退款";
                int DeliveryType = int.Parse(item["DeliveryType"].ToString());
                if (DeliveryType == 1) item["DeliveryType"] = "邮寄到付";
                if (DeliveryType == 2) item["DeliveryType"] = "上门自提";
                if (DeliveryType == 0) item["DeliveryType"] = "";
                int SendStatus = int.Parse(item["SendStatus"].ToString());
                if (SendStatus == 0) item["SendStatus"] = "未发货";
                if (SendStatus == 1) item["SendStatus"] = "已发货";
                if (SendStatus == 2) item["SendStatus"] = "已退货";
                item["ProductId"] = RelationClass.GetProductsInfo(int.Parse(item["ProductId"].ToString()));
                int StoreType = int.Parse(item["StoreType"].ToString());
                if (StoreType == 0) item["StoreType"] = "总仓";
                if (StoreType == 1) item["StoreType"] = "分仓";
                int StoreUserId = int.Parse(function.CheckInt(item["StoreUserId"].ToString()));
                Users StorUsers = db.Users.Where(m => m.Id == StoreUserId).FirstOrDefault() ?? new Users();
                item["StoreUserIdMakerCode"] = StorUsers.MakerCode;
                item["StoreUserIdRealName"] = StorUsers.RealName;
                item.Remove("StoreUserId");
                int TopUserId = int.Parse(function.CheckInt(item["TopUserId"].ToString()));
                Users user2 = db.Users.Where(m => m.Id == TopUserId).FirstOrDefault() ?? new Users();
                item["TopUserIdMakerCode"] = user2.MakerCode;
                item["TopUserIdRealName"] = user2.RealName;
                item.Remove("TopUserId");
                int PayStatus = int.Parse(item["PayStatus"].ToString());
                if (PayStatus == 0) item["PayStatus"] = "未支付";
                if (PayStatus == 1) item["PayStatus"] = "支付成功";
                if (PayStatus == 2) item["PayStatus"] = "支付失败";
                if (PayStatus == 3) item["PayStatus"] = "支付锁定中";
                if (PayStatus == 4) item["PayStatus"] = "支付处理中";
                //查询订单商品信息
                int OrderId = int.Parse(item["Id"].ToString());
                // Every product line of the order is read, but all of them write to the same keys.
                // For an order with several lines, only the last line's values end up in the row.
                List<OrderProduct> products = db.OrderProduct.Where(m => m.OrderId == OrderId).ToList();
                foreach (OrderProduct product in products)
                {
                    item["ProductCode"] = product.ProductCode;
                    item["ProductName"] = product.ProductName;
                    item["ProductCount"] = product.ProductCount;
                    item["ProductPrice"] = product.ProductPrice;
                    item["NormDetail"] = product.NormDetail;
                    // Product columns are added to TableFields only while handling the first
                    // exported row, and only if that order has at least one product line. Whether
                    // any product columns appear therefore depends on the first order.
                    if (curr == 1 && !TableFields.ContainsKey("ProductCode"))
                    {
                        TableFields.Add("ProductCode", "商品编号");
                        TableFields.Add("ProductName", "商品名称");
                        TableFields.Add("ProductCount", "商品数量");
                        TableFields.Add("ProductPrice", "商品单价");
                        TableFields.Add("NormDetail", "商品规格");
                    }
                }
                item.Remove("Id");
                // Rows are numbered by curr, so the first order goes to sheet row 1.
                NPOI.SS.UserModel.IRow row1 = sheet.CreateRow(curr);
                int Ceq = 0;
                //遍历取值

                foreach (string key in TableFields.Keys)
                {
                    NPOI.SS.UserModel.ICell cell = row1.CreateCell(Ceq);
                    // Keys from TableFields that this row never set, and null values, become empty
                    // cells. Every value is written as text, so numbers and prices are stored as
                    // strings.
                    string cellStrVal = (!item.ContainsKey(key) || item[key] == null) ? "" : item[key].ToString();
                    // The first data cell creates the style and every later data cell reuses that
                    // same object. The border settings below are reapplied to it on each cell,
                    // which changes nothing after the first pass.
                    NPOI.SS.UserModel.ICellStyle style = cellStyle ?? (cellStyle = wb.CreateCellStyle());
                    //设置底边框;
                    style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                    //设置右边框;
                    style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                    //设置顶边框;
                    style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                    //设置左边框;
                    style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                    style.BottomBorderColor = HSSFColor.Black.Index;
                    style.TopBorderColor = HSSFColor.Black.Index;
                    style.LeftBorderColor = HSSFColor.Black.Index;
                    style.RightBorderColor = HSSFColor.Black.Index;
                    cell.CellStyle = style;
                    cell.SetCellValue(cellStrVal);
                    Ceq++;
                }

                // After each row, progress is stored as "current / total", such as "15 / 200",
                // under CheckExport plus the caller's key. CheckExport returns that text while the
                // export is still running.
                RedisDbconn.Instance.Set("CheckExport:" + RedisKey, curr.ToString() + " / " + list.Count.ToString());
            }
            // The header is written last because product columns may have been added to
            // TableFields during the loop. Writing it first could leave those columns without
            // titles.
            NPOI.SS.UserModel.IRow row = sheet.CreateRow(0);
            int Cell = 0;
            foreach (string key in TableFields.Keys)
            {
                NPOI.SS.UserModel.ICell cell = row.CreateCell(Cell);
                NPOI.SS.UserModel.ICellStyle style = wb.CreateCellStyle();
                //设置底边框;
                style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                //设置右边框;
                style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                //设置顶边框;
                style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                //设置左边框;
                style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BottomBorderColor = HSSFColor.Black.Index;
                style.TopBorderColor = HSSFColor.Black.Index;
                style.LeftBorderColor = HSSFColor.Black.Index;
                style.RightBorderColor = HSSFColor.Black.Index;
                cell.CellStyle = style;
                cell.SetCellValue(TableFields[key].ToString());
                Cell++;
            }

            //创建excel目录
            string folderPath = function.getPath("/static/export/");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            //创建excel文件
            string fileName = "Excel报表-" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ".xlsx";

            // File.OpenWrite opens an existing file without truncating it, and the using block
            // closes the stream once the workbook has been written.
            using (FileStream fs = System.IO.File.OpenWrite(folderPath + fileName))
            {
                wb.Write(fs);
            }

            AddSysLog("0", "Orders", "ExportExcel");
            // "finish" replaces the last progress value only after the file is on disk, so a
            // poller that sees it can fetch the path.
            RedisDbconn.Instance.Set("CheckExport:" + RedisKey, "finish");

            // The caller gets "success|" followed by the site-relative file path, which it has to
            // split on the pipe.
            return "success|/static/export/" + fileName;
        }

        /// <summary>
        /// 检测导出状态
        /// </summary>
        /// <returns></returns>
        public string CheckExport(string RedisKey = "ExportKey")
        {
            // Returns whatever ExportExcel last stored for this key: a progress fraction,
            // "finish", or nothing if no export has run under it.
            string ResultStr = RedisDbconn.Instance.Get<string>("CheckExport:" + RedisKey);
            return ResultStr;
        }

        /// <summary>
        /// 发放100元奖金
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> Prize100(int Id)
        {
            // Dret always carries "code" and "result". code is "0" only when the parent user
            // qualifies and no payout record is found; every other outcome, including the case
            // where the bonus was already paid, gives "1".
            Dictionary<string, string> Dret = new Dictionary<string, string>();
            string Str = "";
            // A missing order becomes an empty Orders with PayStatus 0, so it is reported as
            // unpaid instead of failing.
            Orders order = db.Orders.Where(m => m.Id == Id).FirstOrDefault() ?? new Orders();
            // Any PayStatus of 1 or more continues, so statuses 2 to 4 are checked as well as
            // status 1.
            if (order.PayStatus < 1)
            {
                Str += "未付款\n";
                Dret.Add("code", "1");
                Dret.Add("result", Str);
                return Dret;
            }
            // The bonus is checked against the direct parent, found through the ordering user's
            // ParentUserId.
            Users user = db.Users.Where(m => m.Id == order.UserId).FirstOrDefault() ?? new Users();
            Users puser = db.Users.Where(m => m.Id == user.ParentUserId).FirstOrDefault() ?? new Users();
            Str += "订单号：" + order.OrderNo + "\n";
            Str += "下单创客\n创客编号：" + user.MakerCode + "，姓名：" + user.RealName + "，手机号：" + user.Mobile + "\n";
            Str += "上级创客\n创客编号：" + puser.MakerCode + "，姓名：" + puser.RealName + "，手机号：" + puser.Mobile + "\n";
            //查询上级下线的购买机
            int PosCountForBuy = db.PosMachinesTwo.Count(m => m.UserId == puser.Id && m.PosSnType == 0);
            int PosCountForAct = db.PosMachinesTwo.Count(m => m.UserId == puser.Id && m.ActivationState == 1);
            // At 3 or more the parent qualifies, and the report says whether a payout record
            // exists and who received it.
            if (PosCountForBuy + PosCountForAct >= 3)
            {
                //查询奖励类型记录
                int ToUserId = 0;
                string Str1 = "未发放";
                // The first lookup matches any UserAccountRecord whose QueryCount equals the order
                // Id. QueryCount is the field AddPrize100 fills with the order Id when it pays.
                var AccountRecord = db.UserAccountRecord.Where(m => m.QueryCount == Id).FirstOrDefault();
                //未查询到，按支付时间前后二分钟查询
                if (AccountRecord == null)
                {
                    // The fallback looks for a change of type 112 and amount 100 for the parent,
                    // created within two minutes either side of the payment time. The payment time
                    // must be set here, as PayDate.Value is read directly.
                    DateTime start = order.PayDate.Value.AddMinutes(-2);
                    DateTime end = order.PayDate.Value.AddMinutes(2);
                    AccountRecord = db.UserAccountRecord.Where(m => m.UserId == puser.Id && m.ChangeType == 112 && m.ChangeAmount == 100 && m.CreateDate >= start && m.CreateDate <= end).FirstOrDefault();
                }
                // The receiver is taken from the record itself, so the expected and the actual
                // recipient lines below can differ.
                if (AccountRecord != null)
                {
                    Str1 = "已发放(发放时间:" + AccountRecord.CreateDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + ")";
                    ToUserId = AccountRecord.UserId;
                    Dret.Add("code", "1");
                }
                else
                {
                    // Code "0" marks a qualified parent with no payout found. AddPrize100 runs the
                    // same checks before paying.
                    Dret.Add("code", "0");
                }
                // With no record, ToUserId stays 0, so the actual-recipient line is built from an
                // empty Users object and shows blank values.
                var tUser = db.Users.Where(m => m.Id == ToUserId).FirstOrDefault() ?? new Users();
                Str += "是否发放：" + Str1 + "\n";
                Str += "应该发放对象\n创客编号：" + puser.MakerCode + "，姓名：" + puser.RealName + "，手机号：" + puser.Mobile + "\n";
                Str += "实际发放对象\n创客编号：" + tUser.MakerCode + "，姓名：" + tUser.RealName + "，手机号：" + tUser.Mobile + "\n";
            }
            else
            {
                // The report shows both counts, so the shortfall from 3 can be read directly: for
                // example, 1 bought and 1 activated gives 2.
                Str += "上级创客未满足条件\n购买机：" + PosCountForBuy.ToString() + "台，激活机：" + PosCountForAct.ToString() + "台\n";
                Dret.Add("code", "1");
            }
            Dret.Add("result", Str);
            return Dret;
        }

        /// <summary>
        /// 补发100元奖金
        /// </summary>
        /// <returns></returns>
        public string AddPrize100(int Id)
        {
            // Every failed precondition falls through to the generic failure text at the end:
            // missing order, missing product line, a first product other than 10 or 11, or a
            // missing user.
            var order = db.Orders.Where(m => m.Id == Id).FirstOrDefault();
            if (order != null)
            {
                var carrpro = db.OrderProduct.Where(m => m.OrderId == Id).FirstOrDefault();
                if (carrpro != null)
                {
                    // Only the first OrderProduct of the order is checked, so an order whose first
                    // line is another product is refused even if a later line is product 10 or 11.
                    if (carrpro.ProductId == 10 || carrpro.ProductId == 11)
                    {
                        var currUand = db.Users.Where(m => m.Id == order.UserId).FirstOrDefault();
                        if (currUand != null)
                        {
                            // Only the parent user's id is needed, so it is held in an anonymous
                            // object and the parent Users row itself is never loaded.
                            var pUser = new { ParentUserId = currUand.ParentUserId };
                            // The threshold is counted the same way as in Prize100, so both
                            // methods agree on whether the parent qualifies.
                            int PosCountForBuy = db.PosMachinesTwo.Count(m => m.UserId == pUser.ParentUserId && m.PosSnType == 0);
                            int PosCountForAct = db.PosMachinesTwo.Count(m => m.UserId == pUser.ParentUserId && m.ActivationState == 1);
                            // Payment happens only when the parent has 3 or more machines counted;
                            // otherwise the counts are returned as text.
                            if (PosCountForBuy + PosCountForAct >= 3)
                            {
                                // This first check requires change type 112 as well as QueryCount
                                // equal to the order Id.
                                var paidRecord = db.UserAccountRecord.Where(m => m.QueryCount == Id && m.ChangeType == 112).FirstOrDefault();
                                // The time-window fallback runs only when PayDate is set; without
                                // it, only the QueryCount match can detect an earlier payment.
                                if (paidRecord == null && order.PayDate != null)
                                {
                                    DateTime start = order.PayDate.Value.AddMinutes(-2);
                                    DateTime end = order.PayDate.Value.AddMinutes(2);
                                    paidRecord = db.UserAccountRecord.Where(m => m.UserId == pUser.ParentUserId && m.ChangeType == 112 && m.ChangeAmount == 100 && m.CreateDate >= start && m.CreateDate <= end).FirstOrDefault();
                                }
                                // Any earlier record stops the payment, so repeated calls for the
                                // same order pay at most once as long as that record can be found.
                                if (paidRecord != null)
                                {
                                    return "奖金已发放";
                                }
                                //加钱
                                var userAccountRecord = db.UserAccount.Where(m => m.Id == pUser.ParentUserId).FirstOrDefault();
                                // An account that does not exist yet is created with Id and UserId
                                // both set to the parent's id, and saved at once so the amounts
                                // read below come from a stored row.
                                if (userAccountRecord == null)
                                {
                                    //生成账户记录
                                    userAccountRecord = db.UserAccount.Add(new UserAccount()
                                    {
                                        Id = pUser.ParentUserId,
                                        UserId = pUser.ParentUserId
                                    }).Entity;
                                    db.SaveChanges();
                                }
                                // The before and after amounts are taken around the change so the
                                // ledger record can show both states.
                                decimal BeforeTotalAmount = userAccountRecord.TotalAmount;
                                decimal BeforeFreezeAmount = userAccountRecord.FreezeAmount;
                                decimal BeforeBalanceAmount = userAccountRecord.BalanceAmount;
                                // Balance and total each grow by 100 and the frozen amount stays
                                // the same. For example, a balance of 50 and a total of 200 become
                                // 150 and 300, and both freeze fields hold the old value.
                                userAccountRecord.BalanceAmount = userAccountRecord.BalanceAmount + 100;
                                userAccountRecord.TotalAmount = userAccountRecord.TotalAmount + 100;
                                decimal AfterTotalAmount = userAccountRecord.TotalAmount;
                                decimal AfterFreezeAmount =userAccountRecord.FreezeAmount;
                                decimal AfterBalanceAmount = userAccountRecord.BalanceAmount;
                                //生成账户动账记录
                                var newRecord = db.UserAccountRecord.Add(new UserAccountRecord()
                                {
                                    CreateDate = DateTime.Now,
                                    UpdateDate = DateTime.Now,
                                    UserId = pUser.ParentUserId,
                                    ChangeType = 112,
                                    ChangeAmount = 100,
                                    BeforeTotalAmount = BeforeTotalAmount,
                                    AfterTotalAmount = AfterTotalAmount,
                                    BeforeFreezeAmount = BeforeFreezeAmount,
                                    AfterFreezeAmount = AfterFreezeAmount,
                                    BeforeBalanceAmount = BeforeBalanceAmount,
                                    AfterBalanceAmount = AfterBalanceAmount,
                                    QueryCount = order.Id,
                                }).Entity;
                                // This save stores both the new balance and the ledger row whose
                                // QueryCount is the order Id, the value the duplicate check looks
                                // for. The cache entry UserAccount:{parent id} is then overwritten
                                // with the updated account object.
                                db.SaveChanges();
                                //强制更新缓存
                                RedisDbconn.Instance.Set("UserAccount:" + pUser.ParentUserId.ToString(), userAccountRecord);
                                // The first query only projects four columns and the second
                                // filters them, so the list holds plain values rather than tracked
                                // entities. Each machine is then reloaded by Id to change it.
                                var POSBuyListx = (from m in db.PosMachinesTwo
                                                  select new
                                                  {
                                                      m.Id,
                                                      m.UserId,
                                                      m.BindingState,
                                                      m.RecycEndDate
                                                  });
                                //加回收期
                                var POSBuyList = (from m in POSBuyListx
                                                  where m.UserId == pUser.ParentUserId
                                                  && m.BindingState == 0
                                                  && m.RecycEndDate != null
                                                  select m
                                              ).ToList();

                                // Only the parent's machines with BindingState 0 and a
                                // RecycEndDate are extended; machines without a date are skipped
                                // by the filter.
                                foreach (var subPos in POSBuyList)
                                {
                                    var POSBuy = db.PosMachinesTwo.Where(m => m.Id == subPos.Id).FirstOrDefault();
                                    if (POSBuy != null)
                                    {
                                        // Each end date moves 30 days later. A date that was
                                        // already in the past moves 30 days past that old date,
                                        // not 30 days from today.
                                        POSBuy.RecycEndDate = POSBuy.RecycEndDate.Value.AddDays(30);
                                    }
                                }
                                // The date changes are saved separately, after the money has
                                // already been stored, so a failure in this part leaves the payout
                                // in place but the dates unchanged.
                                db.SaveChanges();
                                return "success";
                            }
                            else
                            {
                                // The message gives both counts, so the shortfall from the
                                // threshold of 3 can be read directly.
                                return "上级创客未满足条件：购买机：" + PosCountForBuy.ToString() + "台，激活机：" + PosCountForAct.ToString() + "台";
                            }
                        }
                    }
                }
            }
            // Reached when the order, its first product line, its user, or the product 10 or 11
            // condition is missing.
            return "操作失败";
        }
    }
}

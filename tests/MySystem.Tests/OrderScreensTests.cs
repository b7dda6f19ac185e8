/*
 * Covers the order screens. Every list and export must answer. A refund reason goes through a CRUD
 * cycle. An order is sent, returned, totalled and exported. A 100 bonus is paid to an upline. An
 * approved refund goes through Alipay. Rows are seeded through forms or WebCMSEntities, and
 * outcomes are read back through IndexData, the database and Redis. Tests that repeat a call
 * expect the second one to be refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using MySystem.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class OrderScreensTests
    {
        private readonly HttpClient admin;

        public OrderScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Takes the full path, /Admin included, and blocks on the parsed JSON.
        /// </summary>
        private JObject Get(string url)
        {
            return JObject.Parse(admin.GetStringAsync(url).Result);
        }

        [Theory]
        [InlineData("ConsumerOrders"), InlineData("ConsumerProfit"), InlineData("Consumers"), InlineData("CouponsForUser")]
        [InlineData("OrderProduct"), InlineData("OrderRefund"), InlineData("OrderRefundReason"), InlineData("UserCardForWeChat"), InlineData("UserCardRecord")]
        public void ListsAndExportsAnswer(string controller)
        {
            // Lists answer with code 0 and exports with a Status of "1", even with no filters
            // given.
            Assert.Equal(0, (int)Get("/Admin/" + controller + "/IndexData")["code"]);
            Assert.Equal("1", (string)Get("/Admin/" + controller + "/ExportExcel")["Status"]);
        }

        [Fact]
        public void RefundReasonIsAddedFoundEditedAndDeleted()
        {
            string name = ProgramFixture.Unique("Why");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/OrderRefundReason/Add", new Dictionary<string, string> { { "Name", name } }));
            var row = Get("/Admin/OrderRefundReason/IndexData?Name=" + name)["data"].Single();
            // The Id is read as a string because it is sent straight back in the form.
            string id = (string)row["Id"];
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/OrderRefundReason/Edit", new Dictionary<string, string> { { "Id", id }, { "Name", name + "x" } }));
            Assert.Single(Get("/Admin/OrderRefundReason/IndexData?Name=" + name + "x")["data"]);
            // The delete answer is not checked; the empty list afterwards shows the row is gone.
            admin.GetStringAsync("/Admin/OrderRefundReason/Delete?Id=" + id).Wait();
            Assert.Empty(Get("/Admin/OrderRefundReason/IndexData?Name=" + name + "x")["data"]);
        }

        [Fact]
        public void OrderIsSentReturnedAndTotalledByPayStatus()
        {
            string sn = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/Orders/Add", new Dictionary<string, string> { { "RealName", "R" }, { "SnNos", sn }, { "ErpCode", "E1" } }));
            int id;
            using (var db = new WebCMSEntities())
            {
                // The added order becomes paid at 12.5. A second order with the same SnNos is
                // added unpaid at 3, so the totals can be told apart.
                var order = db.Orders.Single(m => m.SnNos == sn);
                order.PayStatus = 1;
                order.TotalPrice = 12.5m;
                db.Orders.Add(new Orders { SnNos = sn, PayStatus = 2, TotalPrice = 3m });
                db.SaveChanges();
                id = order.Id;
            }
            var list = Get("/Admin/Orders/IndexData?SnNos=" + sn);
            Assert.Equal(2, (int)list["count"]);
            // The totals are sums per pay status with two decimals: 12.5 for PayStatus 1 shows as
            // "12.50", and 3 for PayStatus 2 shows as "3.00".
            Assert.Equal("12.50", (string)list["other"]["SuccessAmount"]);
            Assert.Equal("3.00", (string)list["other"]["FailAmount"]);

            // IdList, StoreIdList and SnNosList are #-terminated lists.
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/Orders/Send", new Dictionary<string, string> { { "Id", id.ToString() }, { "ErpCode", "E2" }, { "IdList", "0#" }, { "StoreIdList", "0#" }, { "SnNosList", sn + "#" } }));
            // After sending, the search needs sn followed by %23, an escaped '#'.
            // SendStatusSelect=1 must then leave only the sent order.
            var row = Get("/Admin/Orders/IndexData?SnNos=" + sn + "%23&SendStatusSelect=1")["data"].Single();
            Assert.Equal("已发货", (string)row["SendStatusName"]);
            Assert.Equal("E2", (string)row["ErpCode"]);

            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/Orders/Return", new Dictionary<string, string> { { "Id", id.ToString() }, { "RefundActAmount", "5" }, { "RefundReason", "r" } }));
            Assert.Equal("已退款", (string)Get("/Admin/Orders/IndexData?SnNos=" + sn + "%23&RefundStatusSelect=1")["data"].Single()["RefundStatusName"]);
            // An Id of -5 matches no order and gets the return-failed message.
            Assert.Equal("退货失败", ProgramFixture.Post(admin, "/Admin/Orders/Return", new Dictionary<string, string> { { "Id", "-5" } }));

            // The export answers success with a path under /static/export/, and CheckExport on the
            // same RedisKey answers "finish".
            string key = "K" + sn;
            Assert.StartsWith("success|/static/export/", admin.GetStringAsync("/Admin/Orders/ExportExcel?RedisKey=" + key).Result);
            Assert.Equal("finish", admin.GetStringAsync("/Admin/Orders/CheckExport?RedisKey=" + key).Result);
        }

        [Fact]
        public void Prize100PaysTheUplineOnceHeHasThreeMachines()
        {
            int orderId, parentId, unpaidId;
            using (var db = new WebCMSEntities())
            {
                // The parent is saved first so the child and the three machines, all with
                // PosSnType 0, can point to its Id.
                var parent = db.Users.Add(new Users { MakerCode = ProgramFixture.Unique("P") }).Entity;
                db.SaveChanges();
                var user = db.Users.Add(new Users { ParentUserId = parent.Id }).Entity;
                for (int i = 0; i < 3; i++) db.PosMachinesTwo.Add(new PosMachinesTwo { UserId = parent.Id, PosSnType = 0 });
                db.SaveChanges();
                // One paid order with product 10 qualifies. The unpaid one is used to check the
                // refusal code.
                var order = db.Orders.Add(new Orders { UserId = user.Id, PayStatus = 1, PayDate = DateTime.Now }).Entity;
                var unpaid = db.Orders.Add(new Orders { UserId = user.Id, PayStatus = 0 }).Entity;
                db.SaveChanges();
                db.OrderProduct.Add(new OrderProduct { OrderId = order.Id, ProductId = 10 });
                db.SaveChanges();
                orderId = order.Id; parentId = parent.Id; unpaidId = unpaid.Id;
            }
            // Prize100 answers code "1" for the unpaid order and "0" for the paid one, whose bonus
            // is not yet paid.
            Assert.Equal("1", (string)Get("/Admin/Orders/Prize100?Id=" + unpaidId)["code"]);
            Assert.Equal("0", (string)Get("/Admin/Orders/Prize100?Id=" + orderId)["code"]);

            // The first call pays 100 to the parent. The second is refused with the already-paid
            // message, so the balance stays 100.
            Assert.Equal("success", admin.GetStringAsync("/Admin/Orders/AddPrize100?Id=" + orderId).Result);
            Assert.Equal("奖金已发放", admin.GetStringAsync("/Admin/Orders/AddPrize100?Id=" + orderId).Result);
            using (var db = new WebCMSEntities())
            {
                Assert.Equal(100m, db.UserAccount.Single(m => m.Id == parentId).BalanceAmount);
                // The ledger row carries the order id in QueryCount, and its ChangeType is 112.
                Assert.Equal(112, db.UserAccountRecord.Single(m => m.QueryCount == orderId).ChangeType);
            }
            // The Redis copy of the account must show the same balance as the database.
            Assert.Equal(100m, RedisDbconn.Instance.Get<UserAccount>("UserAccount:" + parentId).BalanceAmount);
            // Once paid, Prize100 answers code "1" with a result noting the payment.
            var shown = Get("/Admin/Orders/Prize100?Id=" + orderId);
            Assert.Equal("1", (string)shown["code"]);
            Assert.Contains("已发放", (string)shown["result"]);
        }

        [Fact]
        public void ApprovedRefundGoesThroughAlipayAndGivesTheCouponBackOnce()
        {
            string no = "NO" + Guid.NewGuid().ToString("N").Substring(0, 10);
            int refundId, orderId, userCouponId;
            using (var db = new WebCMSEntities())
            {
                // The coupon's Id doubles as the user id of the order and the user coupon, so the
                // two rows match each other.
                var coupon = db.Coupons.Add(new Coupons { Name = no, IsReUse = 0 }).Entity;
                db.SaveChanges();
                var order = db.Orders.Add(new Orders { OrderNo = no, PayMode = 1, ActualPay = 8m, CouponId = coupon.Id, UserId = coupon.Id }).Entity;
                db.SaveChanges();
                db.OrderForNo.Add(new OrderForNo { OrderNo = no, OrderIds = order.Id.ToString() });
                var userCoupon = db.CouponsForUser.Add(new CouponsForUser { UserId = coupon.Id, CouponId = coupon.Id, IsUse = 1, IsLock = 1 }).Entity;
                var refund = db.OrderRefund.Add(new OrderRefund { OrderId = order.Id }).Entity;
                db.SaveChanges();
                refundId = refund.Id; orderId = order.Id; userCouponId = userCoupon.Id;
            }
            var form = new Dictionary<string, string> { { "Id", refundId.ToString() }, { "OrderId", orderId.ToString() } };
            // NextAnswers sets the reply for the alipay.trade.refund call. The first reply is a
            // business failure, so Edit must fail and leave both statuses at 0.
            Aop.Api.DefaultAopClient.NextAnswers["alipay.trade.refund"] = "{\"code\":\"40004\",\"msg\":\"Business Failed\"}";
            Assert.Equal("退款失败", ProgramFixture.Post(admin, "/Admin/OrderRefund/Edit", form));
            using (var db = new WebCMSEntities())
                Assert.Equal((0, 0), (db.OrderRefund.Single(m => m.Id == refundId).Status, db.Orders.Single(m => m.Id == orderId).Status));
            // With a success reply, the refund becomes Status 1, the order Status 6, and the user
            // coupon goes back to unused and unlocked.
            Aop.Api.DefaultAopClient.NextAnswers["alipay.trade.refund"] = "{\"code\":\"10000\",\"msg\":\"Success\"}";
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/OrderRefund/Edit", form));
            using (var db = new WebCMSEntities())
            {
                Assert.Equal(1, db.OrderRefund.Single(m => m.Id == refundId).Status);
                Assert.Equal(6, db.Orders.Single(m => m.Id == orderId).Status);
                var userCoupon = db.CouponsForUser.Single(m => m.Id == userCouponId);
                Assert.Equal((0UL, 0UL), (userCoupon.IsUse, userCoupon.IsLock));
            }
            // A third submit of the same refund is refused with the already-handled message.
            Assert.Equal("已经处理过了", ProgramFixture.Post(admin, "/Admin/OrderRefund/Edit", form));
        }
    }
}

/*
 * Exercises the machine screens' admin actions against rows seeded straight through
 * WebCMSEntities, calling each action over the fixture's admin client. It covers listing, editing,
 * sending home and deleting a POS machine, including its Redis entry. It also audits and cancels a
 * machine apply and checks the coupon bookkeeping that Cancel undoes. Other tests check that
 * unknown maker codes are refused and what ExportExcel returns. Results are read back from the
 * database, Redis or the JSON answer.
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
    /// <summary>
    /// The program collection gives this class the same ProgramFixture as the other screen tests,
    /// and xUnit does not run classes of one collection in parallel.
    /// </summary>
    [Collection("program")]
    public class MachineScreensTests
    {
        private readonly HttpClient admin;

        public MachineScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        private string Post(string url, Dictionary<string, string> form) => ProgramFixture.Post(admin, "/Admin/" + url, form);

        [Fact]
        public void PosMachineIsListedEditedSentHomeAndDeleted()
        {
            string sn = ProgramFixture.Unique("SN");
            int id;
            using (var db = new WebCMSEntities())
            {
                var pos = db.PosMachinesTwo.Add(new PosMachinesTwo { PosSn = sn, Status = 1, CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                id = pos.Id;
            }
            var list = JObject.Parse(admin.GetStringAsync("/Admin/PosMachinesTwo/IndexData?PosSn=" + sn).Result);
            Assert.Equal(id, (int)list["data"].Single()["Id"]);
            // IndexData also answers an other object, which must carry TotalCount alongside the
            // data rows.
            Assert.NotNull(list["other"]["TotalCount"]);

            Assert.Equal("success", Post("PosMachinesTwo/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "PosSnType", "2" } }));
            // A stale value is planted under the machine's cache key, so the check after Home
            // shows that Home removes the entry.
            RedisDbconn.Instance.Set("PosMachinesTwo:" + id, "stale");
            Assert.Equal("success", Post("PosMachinesTwo/Home", new Dictionary<string, string> { { "Id", id.ToString() } }));
            using (var db = new WebCMSEntities())
                Assert.Equal(0, db.PosMachinesTwo.Single(m => m.Id == id).PosSnType);
            Assert.False(RedisDbconn.Instance.Exists("PosMachinesTwo:" + id));

            // Delete is called with a GET, not a post, and the IndexData count then drops to 0.
            Assert.Equal("success", admin.GetStringAsync("/Admin/PosMachinesTwo/Delete?Id=" + id).Result);
            Assert.Equal(0, (int)JObject.Parse(admin.GetStringAsync("/Admin/PosMachinesTwo/IndexData?PosSn=" + sn).Result)["count"]);
        }

        [Fact]
        public void AuditSendMarksShippedAndCancelReturnsCouponsAndRemovesTheOrder()
        {
            string code = ProgramFixture.Unique("C");
            // A random user id keeps this test's order, coupon and coupon-for-user rows apart from
            // other tests' rows.
            int userId = new Random().Next(100000000, 900000000);
            int applyId, couponId, orderId;
            using (var db = new WebCMSEntities())
            {
                var order = db.Orders.Add(new Orders { UserId = userId, CreateDate = DateTime.Now }).Entity;
                var coupon = db.PosCoupons.Add(new PosCoupons { ExchangeCode = code, UserId = userId, IsUse = 1, IsLock = 1 }).Entity;
                db.SaveChanges();
                // The apply refers to the order by putting its Id in QueryCount, and to the coupon
                // by its exchange code in SwapSnExpand, newline-terminated. The Cancel checks
                // below depend on both links.
                var apply = db.MachineApply.Add(new MachineApply { UserId = userId, QueryCount = order.Id, SwapSnExpand = code + "\n", Sort = 2, CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                applyId = apply.Id; couponId = coupon.Id; orderId = order.Id;
            }

            Assert.Equal("success", Post("MachineApply/AuditSend", new Dictionary<string, string> { { "Id", applyId.ToString() }, { "ExpressNo", "E1" }, { "AuditResult", "ok" } }));
            using (var db = new WebCMSEntities())
                Assert.Equal(1, db.MachineApply.Single(m => m.Id == applyId).SendStatus);

            // Cancel is a GET. It must delete both the apply and its order and release the coupon.
            Assert.Equal("success", admin.GetStringAsync("/Admin/MachineApply/Cancel?Id=" + applyId).Result);
            using (var db = new WebCMSEntities())
            {
                Assert.False(db.MachineApply.Any(m => m.Id == applyId));
                Assert.False(db.Orders.Any(m => m.Id == orderId));
                // IsUse is an unsigned 64-bit column, so the expected value is written as 0UL.
                Assert.Equal(0UL, db.PosCoupons.Single(m => m.Id == couponId).IsUse);
                Assert.Equal(1, db.PosCouponRecord.Single(m => m.PosCouponId == couponId).QueryCount);
                // PosCouponForUser is looked up by Id equal to the user id, with its StockNum
                // expected to be 1.
                Assert.Equal(1, db.PosCouponForUser.Single(m => m.Id == userId).StockNum);
                Assert.Equal(1, db.PosCouponOrders.Single(m => m.ToUserId == userId).ChangeCount);
            }
        }

        [Fact]
        public void RenewAndReturnRefuseAnUnknownMakerCode()
        {
            // The same unique code is posted to both screens, so no maker can match it, and each
            // must return its refusal text rather than "success".
            var form = new Dictionary<string, string> { { "MakerCode", ProgramFixture.Unique("NoSuch") } };
            Assert.Equal("创客编号不存在", Post("MachineRenew/Add", form));
            Assert.Equal("创客编号不存在", Post("MachineReturn/Add", form));
        }

        [Fact]
        public void MachineReturnEditSavesTheReturnsFields()
        {
            int id;
            using (var db = new WebCMSEntities())
            {
                var row = db.MachineReturn.Add(new MachineReturn { DeviceNum = 1, Remark = "old", CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                id = row.Id;
            }
            // Only Id and the five return fields are posted; the reread must show every one of
            // them replaced.
            Assert.Equal("success", Post("MachineReturn/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "BrandId", "2" }, { "ToStoreId", "9" }, { "DeviceNum", "3" }, { "DeviceSnNos", "S1,S2,S3" }, { "Remark", "new" } }));
            using (var db = new WebCMSEntities())
            {
                var row = db.MachineReturn.Single(m => m.Id == id);
                Assert.Equal((2, 9, 3, "S1,S2,S3", "new"), (row.BrandId, row.ToStoreId, row.DeviceNum, row.DeviceSnNos, row.Remark));
            }
        }

        [Fact]
        public void PosMachineExportKeepsTheListsDateRange()
        {
            string sn = ProgramFixture.Unique("SN");
            using (var db = new WebCMSEntities())
            {
                db.PosMachinesTwo.Add(new PosMachinesTwo { PosSn = sn, ActivationTime = new DateTime(2026, 1, 5), CreateDate = DateTime.Now });
                // Both machines share the serial number. Only the second has a BindingTime, and
                // their activation months differ.
                db.PosMachinesTwo.Add(new PosMachinesTwo { PosSn = sn, ActivationTime = new DateTime(2026, 3, 5), BindingTime = new DateTime(2026, 3, 5), CreateDate = DateTime.Now });
                db.SaveChanges();
            }
            // Each export filters by one date range, given as "start - end". The activation range
            // matches only the first machine, and the binding range only the second.
            Assert.Single(JObject.Parse(admin.GetStringAsync("/Admin/PosMachinesTwo/ExportExcel?PosSn=" + sn + "&ActivationDateData=2026-01-01 - 2026-01-31").Result)["Obj"]);
            Assert.Single(JObject.Parse(admin.GetStringAsync("/Admin/PosMachinesTwo/ExportExcel?PosSn=" + sn + "&BindingDateData=2026-03-01 - 2026-03-31").Result)["Obj"]);
        }

        [Fact]
        public void MachineReturnExportWritesTheMakersNameAndDates()
        {
            string no = ProgramFixture.Unique("RA");
            using (var db = new WebCMSEntities())
            {
                var user = db.Users.Add(new Users { MakerCode = no, RealName = "N" + no }).Entity;
                db.SaveChanges();
                db.MachineReturn.Add(new MachineReturn { ApplyNo = no, UserId = user.Id, CreateDate = new DateTime(2026, 2, 1) });
                db.SaveChanges();
            }
            // The export row carries the maker's RealName, found through the return's UserId, and
            // its CreateDate serialized so it parses back as a DateTime.
            var row = JObject.Parse(admin.GetStringAsync("/Admin/MachineReturn/ExportExcel?ApplyNo=" + no).Result)["Obj"].Single();
            Assert.Equal("N" + no, (string)row["RealName"]);
            Assert.Equal(new DateTime(2026, 2, 1), (DateTime)row["CreateDate"]);
        }
    }
}

/*
 * Checks the warehouse screens for guarantees between users and for machine applications: each
 * test seeds users and rows straight into the main database, posts to the admin action and reads
 * the outcome back. Guarantee changes are also followed into the MsgPersonalQueue list in Redis,
 * where the actions leave a message for the guarantor. Maker codes and SNs come from
 * ProgramFixture.Unique with a letter prefix.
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
    public class StoreScreensTests
    {
        private readonly HttpClient admin;

        public StoreScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        [Fact]
        public void GuaranteesAreAddedLoweredOnlyAndTheGuarantorIsMessaged()
        {
            string from = ProgramFixture.Unique("F"), to = ProgramFixture.Unique("T");
            int fromId, toId;
            using (var db = new WebCMSEntities())
            {
                var f = db.Users.Add(new Users { MakerCode = from, RealName = "From" }).Entity;
                var t = db.Users.Add(new Users { MakerCode = to, RealName = "To" }).Entity;
                db.SaveChanges();
                fromId = f.Id; toId = t.Id;
            }
            // The action takes the users by maker code while the stored row keeps their Ids, which
            // is why the Ids were kept above to find the row.
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/StoreHouseAmountPromiss/Add", new Dictionary<string, string> { { "FromUserId", from }, { "ToUserId", to }, { "PromissAmount", "500" } }));
            int id;
            using (var db = new WebCMSEntities())
            {
                id = db.StoreHouseAmountPromiss.Single(m => m.FromUserId == fromId && m.ToUserId == toId).Id;
            }
            var edit = new Dictionary<string, string> { { "Id", id.ToString() }, { "PromissAmount", "600" } };
            // An edit may only lower the amount: 600 over the stored 500 is refused with its
            // message, then 300 is accepted.
            Assert.Equal("修改保证金不可高于原保证金额度！", ProgramFixture.Post(admin, "/Admin/StoreHouseAmountPromiss/Edit", edit));
            edit["PromissAmount"] = "300";
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/StoreHouseAmountPromiss/Edit", edit));

            // The first queued message for the from-user, the guarantor, must carry the to-user's
            // maker code and the new amount 300.
            var message = RedisDbconn.Instance.GetList<MsgPersonal>("MsgPersonalQueue", 1, 1000).First(m => m.UserId == fromId);
            Assert.Contains(to, message.Summary);
            Assert.Contains("300", message.Summary);
        }

        [Fact]
        public void AuditSendRefusesASnListedTwice()
        {
            int id;
            using (var db = new WebCMSEntities())
            {
                // SendSn starts as an empty JSON array.
                var apply = db.StoreMachineApply.Add(new StoreMachineApply { SendSn = "[]", CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                id = apply.Id;
            }
            string sn = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // ExcelData is a URL-escaped JSON array of sheet rows keyed by column letter: a header
            // row SN/Brand, then the same SN twice.
            string excel = Uri.EscapeDataString("[{\"A\":\"SN\",\"B\":\"Brand\"},{\"A\":\"" + sn + "\",\"B\":\"1\"},{\"A\":\"" + sn + "\",\"B\":\"1\"}]");
            string answer = ProgramFixture.Post(admin, "/Admin/StoreMachineApply/AuditSend", new Dictionary<string, string> { { "Id", id.ToString() }, { "ExcelData", excel } });
            // The repeated SN is answered with a Warning line naming it instead of success.
            Assert.Equal("Warning|以下操作失败" + sn + ",该机具重复发货\n", answer);
        }

        [Fact]
        public void CancellingTwoGuaranteesAtOnceMessagesEachGuarantor()
        {
            var ids = new List<int>(); var guarantors = new List<int>();
            using (var db = new WebCMSEntities())
            {
                // Each round creates a guarantor, a guaranteed user whose account holds 100, and a
                // promise of 100 between them.
                for (int i = 0; i < 2; i++)
                {
                    var from = db.Users.Add(new Users { MakerCode = ProgramFixture.Unique("F") }).Entity;
                    var to = db.Users.Add(new Users { MakerCode = ProgramFixture.Unique("T"), RealName = "To" }).Entity;
                    db.SaveChanges();
                    // The account shares its Id with the user, so it is added only after the first
                    // SaveChanges has given the user an Id.
                    db.UserAccount.Add(new UserAccount { Id = to.Id, UserId = to.Id, ValidAmount = 100m });
                    var promise = db.StoreHouseAmountPromiss.Add(new StoreHouseAmountPromiss { FromUserId = from.Id, ToUserId = to.Id, PromissAmount = 100m }).Entity;
                    db.SaveChanges();
                    ids.Add(promise.Id); guarantors.Add(from.Id);
                }
            }
            // Both promises are cancelled in one post through a comma-separated Id field.
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/StoreHouseAmountPromiss/Delete", new Dictionary<string, string> { { "Id", string.Join(",", ids) } }));
            using (var db = new WebCMSEntities())
            {
                // Cancelled promises stay in the table with Status -1.
                Assert.All(db.StoreHouseAmountPromiss.Where(m => ids.Contains(m.Id)).ToList(), m => Assert.Equal(-1, m.Status));
            }
            var messages = RedisDbconn.Instance.GetList<MsgPersonal>("MsgPersonalQueue", 1, 1000);
            // Every guarantor must get its own cancellation message, not only the first.
            Assert.All(guarantors, g => Assert.Contains(messages, m => m.UserId == g && m.Title == "取消仓库担保"));
        }

        [Fact]
        public void AuditSendMovesTheMachineIntoTheApplicantsStore()
        {
            string sn = ProgramFixture.Unique("SN");
            int applyId, storeId;
            using (var db = new WebCMSEntities())
            {
                // Store 7 is created when missing because the stock change must run from the store
                // with Id 7 to the applicant's store.
                if (!db.StoreHouse.Any(m => m.Id == 7)) db.StoreHouse.Add(new StoreHouse { Id = 7, BrandId = "1" });
                var user = db.Users.Add(new Users { MakerCode = ProgramFixture.Unique("S") }).Entity;
                db.SaveChanges();
                var store = db.StoreHouse.Add(new StoreHouse { UserId = user.Id, BrandId = "1" }).Entity;
                var apply = db.StoreMachineApply.Add(new StoreMachineApply { UserId = user.Id, SendSn = "[]", CreateDate = DateTime.Now }).Entity;
                // MachineForSnNo needs the machine's Id, so it is added after a save.
                var pos = db.PosMachinesTwo.Add(new PosMachinesTwo { PosSn = sn, BrandId = 1 }).Entity;
                db.SaveChanges();
                db.MachineForSnNo.Add(new MachineForSnNo { SnNo = sn, SnId = pos.Id });
                db.SaveChanges();
                applyId = apply.Id; storeId = store.Id;
            }
            string excel = Uri.EscapeDataString("[{\"A\":\"SN\",\"B\":\"Brand\"},{\"A\":\"" + sn + "\",\"B\":\"1\"}]");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/StoreMachineApply/AuditSend", new Dictionary<string, string> { { "Id", applyId.ToString() }, { "ExcelData", excel } }));
            using (var db = new WebCMSEntities())
            {
                var change = db.StoreStockChange.Single(m => m.SnNo == sn);
                Assert.Equal((7, storeId), (change.StoreId, change.ToStoreId));
                // each record is numbered from its own Id
                Assert.Equal("CS" + change.Id.ToString("D18"), change.ChangeNo);
                // The history row for the SN carries the same change number.
                Assert.Equal(change.ChangeNo, db.StoreChangeHistory.Single(m => m.SnNo == sn).ChangeRecordNo);
                var balance = db.StoreBalance.Single(m => m.StoreId == storeId);
                // The balance number is built the same way from the balance row's Id, so Id 42
                // gives CS followed by sixteen zeros and 42.
                Assert.Equal("CS" + balance.Id.ToString("D18"), balance.TransRecordNo);
            }
        }

        [Fact]
        public void ClosingReturnsTheAmountOfAWaitingApplicationOnly()
        {
            int userId, waiting, shipped;
            using (var db = new WebCMSEntities())
            {
                var user = db.Users.Add(new Users { MakerCode = ProgramFixture.Unique("C") }).Entity;
                db.SaveChanges();
                userId = user.Id;
                // The account starts without a ValidAmount set, so its value afterwards is what
                // Close returned.
                db.UserAccount.Add(new UserAccount { Id = userId, UserId = userId });
                // The waiting application, Status 0, used 300 and the shipped one, Status 1, used
                // 200; closing both must return 300 alone.
                var w = db.StoreMachineApply.Add(new StoreMachineApply { UserId = userId, UseAmount = 300m, Status = 0 }).Entity;
                var s = db.StoreMachineApply.Add(new StoreMachineApply { UserId = userId, UseAmount = 200m, Status = 1 }).Entity;
                db.SaveChanges();
                waiting = w.Id; shipped = s.Id;
            }
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/StoreMachineApply/Close", new Dictionary<string, string> { { "Id", waiting + "," + shipped } }));
            using (var db = new WebCMSEntities())
                Assert.Equal(300m, db.UserAccount.Single(m => m.Id == userId).ValidAmount);
        }
    }
}

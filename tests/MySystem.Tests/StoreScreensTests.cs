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
                // Add takes maker codes, not ids, so the ids are kept to find the new row
                // afterwards.
                var f = db.Users.Add(new Users { MakerCode = from, RealName = "From" }).Entity;
                var t = db.Users.Add(new Users { MakerCode = to, RealName = "To" }).Entity;
                db.SaveChanges();
                fromId = f.Id; toId = t.Id;
            }
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/StoreHouseAmountPromiss/Add", new Dictionary<string, string> { { "FromUserId", from }, { "ToUserId", to }, { "PromissAmount", "500" } }));
            int id;
            using (var db = new WebCMSEntities())
            {
                id = db.StoreHouseAmountPromiss.Single(m => m.FromUserId == fromId && m.ToUserId == toId).Id;
            }
            var edit = new Dictionary<string, string> { { "Id", id.ToString() }, { "PromissAmount", "600" } };
            // A guarantee may only be lowered: 500 to 600 is refused, 500 to 300 is accepted.
            Assert.Equal("修改保证金不可高于原保证金额度！", ProgramFixture.Post(admin, "/Admin/StoreHouseAmountPromiss/Edit", edit));
            edit["PromissAmount"] = "300";
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/StoreHouseAmountPromiss/Edit", edit));

            // The lowered guarantee queues a message to the FromUserId user whose summary names
            // the guarantor's code and the new amount. Only the first 1000 queued entries are
            // searched.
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
                // "[]" starts the application with no SNs recorded as sent.
                var apply = db.StoreMachineApply.Add(new StoreMachineApply { SendSn = "[]", CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                id = apply.Id;
            }
            string sn = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // ExcelData is URL-escaped JSON rows whose first row is the column header. The same SN
            // then appears twice, and the second line must be refused as a repeated shipment.
            string excel = Uri.EscapeDataString("[{\"A\":\"SN\",\"B\":\"Brand\"},{\"A\":\"" + sn + "\",\"B\":\"1\"},{\"A\":\"" + sn + "\",\"B\":\"1\"}]");
            string answer = ProgramFixture.Post(admin, "/Admin/StoreMachineApply/AuditSend", new Dictionary<string, string> { { "Id", id.ToString() }, { "ExcelData", excel } });
            // The exact text is checked, so the warning names the SN once, ends with a newline,
            // and no success line precedes it.
            Assert.Equal("Warning|以下操作失败" + sn + ",该机具重复发货\n", answer);
        }
    }
}

/*
 * Drives the admin area over HTTP with the client taken from the shared "program" fixture. Some
 * tests create rows through a screen's Add and Import posts and then read its list. Others push
 * messages onto Redis lists and wait until the effect shows in the database or a list, or seed
 * rows through WebCMSEntities and query the screens' filters. Each test builds its own tagged or
 * random keys, so rows from earlier runs do not match its assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using MySystem.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class EntityTests
    {
        /// <summary>
        /// Client from ProgramFixture.Admin(); every request here goes under "/Admin/".
        /// </summary>
        private readonly HttpClient admin;

        public EntityTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Blocks on the GET and parses the body as a JSON object, so a non-JSON reply throws
        /// instead of failing an assertion.
        /// </summary>
        private JObject List(string url)
        {
            return JObject.Parse(admin.GetStringAsync("/Admin/" + url).Result);
        }

        /// <summary>
        /// Adds one row through the screen's Add and one through its Import (a header row and one
        /// row, as the browser sends them), then opens the list (or the export, where only that
        /// reads the column): it reads every column the rows carry.
        /// </summary>
        private void AddImportAndList(string screen, string tag, string list = "IndexData")
        {
            // Only SeoTitle is posted, so the tag is the one value this row is found by.
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/" + screen + "/Add", new Dictionary<string, string> { { "SeoTitle", tag } }));
            // The first object repeats each column name as its own value, like a header row. The
            // second is the data row, which carries the tag in the enrolment-month column and
            // empty strings elsewhere.
            string excel = Uri.EscapeDataString("[{\"报名有效月份\":\"报名有效月份\",\"报名有效开始时间\":\"报名有效开始时间\",\"报名有效结束时间\":\"报名有效结束时间\",\"SeoTitle\":\"SeoTitle\",\"SeoKeyword\":\"SeoKeyword\",\"SeoDescription\":\"SeoDescription\"},{\"报名有效月份\":\"" + tag + "\",\"报名有效开始时间\":\"\",\"报名有效结束时间\":\"\",\"SeoTitle\":\"\",\"SeoKeyword\":\"\",\"SeoDescription\":\"\"}]");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/" + screen + "/Import", new Dictionary<string, string> { { "ExcelData", excel } }));
            // The chosen list action must return OK even for screens where the test reads nothing
            // more from it.
            var answer = admin.GetAsync("/Admin/" + screen + "/" + list).Result;
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            var json = JObject.Parse(answer.Content.ReadAsStringAsync().Result);
            // Only IndexData replies are checked for code 0 and for the tag in SeoTitle. The tag
            // matches the Add row, because the Import row carries it in another column.
            if (list == "IndexData")
            {
                Assert.Equal(0, (int)json["code"]);
                Assert.Contains(json["data"], row => (string)row["SeoTitle"] == tag);
            }
        }

        // Columns the list reads: UserId/MerchantId, UserId/ProductId, ConsumerId/MerchantId,
        // ConsumerId/CardId, UserId/BackKind; ids it parses: ActId, OperateType, PlacardId, and
        // PosCouponId in the export.
        [Theory]
        [InlineData("MerchantComment", "IndexData")]
        [InlineData("ProductComment", "IndexData")]
        [InlineData("ConsumerProfit", "IndexData")]
        [InlineData("UserCardRecord", "IndexData")]
        [InlineData("UserBack", "IndexData")]
        [InlineData("ActivityEnrolRecord", "IndexData")]
        [InlineData("HelpProfitExchangeDetail", "ExportExcel")]
        [InlineData("StoreHouseAmountRecord", "IndexData")]
        [InlineData("MsgPlacardRead", "IndexData")]
        public void RowsAddedAndImportedWithoutTheirIdsAreListed(string screen, string list)
        {
            // The tag is built from the screen name, so each theory case looks for its own row.
            AddImportAndList(screen, ProgramFixture.Unique(screen), list);
        }

        [Fact]
        public void ProfitObjectRowsAddedAndImportedWithoutNumbersAreListedAndSyncedToRedis()
        {
            // One tag is shared by all four profit-object screens.
            string tag = ProgramFixture.Unique("Po");
            foreach (string screen in new[] { "ProfitObjectActivations", "ProfitObjectLevelKinds", "ProfitObjectFloors", "ProfitObjectContinueFloors" })
            {
                AddImportAndList(screen, tag);
            }
            // The sync must answer "success", and the key checked next must exist afterwards.
            Assert.Equal("success", admin.GetStringAsync("/Admin/ProfitObjects/SyncRedis").Result);
            Assert.True(RedisDbconn.Instance.Exists("pobjlv:kid:0:0:0"));
        }

        [Fact]
        public void PlacardReceiptsTheWorkerStoresAreTheOnesTheScreenLists()
        {
            // Random.Next excludes its upper bound, so the id falls in 100000000 to int.MaxValue
            // minus one.
            int userId = new Random().Next(100000000, int.MaxValue);
            string remark = "read" + Guid.NewGuid().ToString("N");
            // The data message goes onto its list before the job message that names
            // "Ap:MsgPlacardRead:Sycn", so the data is already queued when the job message
            // arrives.
            RedisDbconn.Instance.AddList("Pop:MsgPlacardRead", JsonConvert.SerializeObject(new BsModels.MsgPlacardRead { UserId = userId, PlacardId = 7, Remark = remark, CreateDate = DateTime.Now }));
            RedisDbconn.Instance.AddList("ReceiveTaskService", JsonConvert.SerializeObject(new JobMqMsg { OrderString = "Ap:MsgPlacardRead:Sycn" }));

            // The lambda yields null while the filtered list is empty, and the random Remark
            // confirms the listed row is the queued one.
            var row = ProgramFixture.Until(() => List("MsgPlacardRead/IndexData?UserId=" + userId)["data"].FirstOrDefault());
            Assert.Equal(remark, (string)row["Remark"]);
        }

        [Fact]
        public void APaidCallbackFindsTheConsumerOrderByItsNumberAndMarksItPaidOnlyForItsAmount()
        {
            // A GUID-based order number keeps both orders and their "D" twin distinct per run.
            string orderNo = "CO" + Guid.NewGuid().ToString("N");
            int orderId, dearerId;
            using (var db = new WebCMSEntities())
            {
                // PayMoney 1 and 2: both callbacks below report the same total_fee, so they can
                // match only the cheaper order's amount.
                var order = db.ConsumerOrders.Add(new ConsumerOrders { OrderNo = orderNo, PayMoney = 1m, CreateDate = DateTime.Now }).Entity;
                var dearer = db.ConsumerOrders.Add(new ConsumerOrders { OrderNo = orderNo + "D", PayMoney = 2m, CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                orderId = order.Id;
                dearerId = dearer.Id;
            }
            using (var pxc = new PxcModels.WebCMSEntities())
            {
                // Each order number is mapped to its order id in the second context.
                pxc.ConsumerOrderForNo.Add(new PxcModels.ConsumerOrderForNo { OrderNo = orderNo, OrderIds = orderId });
                pxc.ConsumerOrderForNo.Add(new PxcModels.ConsumerOrderForNo { OrderNo = orderNo + "D", OrderIds = dearerId });
                pxc.SaveChanges();
            }
            // The dearer order's callback is queued first and the cheaper one second, and a job
            // message then names the "PayCallBack" list.
            RedisDbconn.Instance.AddList("PayCallBack", "{\"out_trade_no\":\"" + orderNo + "D\",\"transaction_id\":\"T" + dearerId + "\",\"total_fee\":\"1\"}");
            RedisDbconn.Instance.AddList("PayCallBack", "{\"out_trade_no\":\"" + orderNo + "\",\"transaction_id\":\"T" + orderId + "\",\"total_fee\":\"1\"}");
            RedisDbconn.Instance.AddList("AlipayPayBackService", JsonConvert.SerializeObject(new JobMqMsg { OrderString = "PayCallBack" }));

            Assert.Equal("paid", ProgramFixture.Until(() =>
            {
                // Returns null until the cheaper order reaches Status 1.
                using (var db = new WebCMSEntities()) return db.ConsumerOrders.Any(m => m.Id == orderId && m.Status == 1) ? "paid" : null;
            }));
            // Checked only after the cheaper order is paid: the dearer one must still have Status
            // 0.
            using (var db = new WebCMSEntities()) Assert.Equal(0, db.ConsumerOrders.Single(m => m.Id == dearerId).Status);
        }

        [Fact]
        public void AMakerCodeFilterKeepsOnlyThatMakersRows()
        {
            // User ids from 800000000 to 899999998, with a second row at id plus one that the
            // filter must exclude.
            int userId = 800000000 + new Random().Next(99999999);
            string code = ProgramFixture.Unique("MC");
            int id;
            using (var db = new WebCMSEntities())
            {
                var row = db.PullNewDetail.Add(new PullNewDetail { RecUserId = userId, CreateDate = DateTime.Now }).Entity;
                db.PullNewDetail.Add(new PullNewDetail { RecUserId = userId + 1, CreateDate = DateTime.Now });
                // The maker code is linked only to the first user, so the filter must resolve it
                // to that user id.
                db.UserForMakerCode.Add(new UserForMakerCode { MakerCode = code, UserId = userId });
                db.SaveChanges();
                id = row.Id;
            }
            // Single fails if the filter returns no row or more than one.
            Assert.Equal(id, (int)List("PullNewDetail/IndexData?RecUserIdMakerCode=" + code)["data"].Single()["Id"]);
        }

        [Fact]
        public void EveryFilterOnALookupTableRuns()
        {
            // the lookup finds its row: a consumer's profit by the consumer's nickname
            string nick = ProgramFixture.Unique("Nick");
            using (var db = new WebCMSEntities())
            {
                var consumer = db.Consumers.Add(new Consumers { NickName = nick, CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                db.ConsumerProfit.Add(new ConsumerProfit { ConsumerId = consumer.Id, CreateDate = DateTime.Now });
                db.SaveChanges();
            }
            // Exactly one profit row must match the consumer's unique nickname.
            Assert.Equal(1, (int)List("ConsumerProfit/IndexData?ConsumerIdNickName=" + nick)["count"]);

            // Each URL passes x to every lookup filter. Only the status and, for IndexData, a code
            // of 0 are checked, not the rows returned.
            string[] urls =
            {
                "ConsumerOrders/IndexData?ConsumerIdNickName=x&ConsumerIdMobile=x",
                "ConsumerProfit/IndexData?ConsumerIdNickName=x&ConsumerIdMobile=x",
                "UserCardRecord/IndexData?ConsumerIdNickName=x&ConsumerIdMobile=x&CardIdBrandName=x&CardIdTitle=x",
                "MachineUnBind/IndexData?MerchantIdMerchantName=x&MerchantIdKqMerNo=x",
                "MerchantDepositReturns/IndexData?MerchantIdMerRealName=x&MerchantIdMerchantMobile=x&MerchantIdMerIdcardNo=x",
                "ActivityPrizeDetail/IndexData?ActivityName=x",
                "TeamDayTop/IndexData?TeamIdTeamNo=x&TeamIdTeamName=x",
                "TeamOfferApply/IndexData?TeamIdTeamNo=x&TeamIdTeamName=x",
                "TeamPersonDayTop/IndexData?TeamIdTeamNo=x&TeamIdTeamName=x",
                "PreSendStockDetail/IndexData?StoreIdStoreName=x&StoreIdStoreNo=x&ToStoreIdStoreNo=x&ToStoreIdStoreName=x&SourceStoreIdStoreNo=x&SourceStoreIdStoreName=x&FromStoreIdStoreNo=x&FromStoreIdStoreName=x",
                "MachineChange/IndexData?BackStoreIdStoreName=x&BackStoreIdStoreNo=x&OutStoreIdStoreName=x&OutStoreIdStoreNo=x",
                "StoreBalance/IndexData?StoreIdStoreName=x",
                "StoreBalance/ExportExcel?StoreIdStoreNo=x&StoreIdStoreName=x",
                "SmallStoreHouse/ExportExcel?FromStoreIdStoreNo=x&FromStoreIdStoreName=x",
                "Orders/ExportExcel?StoreIdStoreNo=x&StoreIdStoreName=x",
            };
            foreach (string url in urls)
            {
                var answer = admin.GetAsync("/Admin/" + url).Result;
                // The failure message names the URL and its status.
                Assert.True(answer.StatusCode == HttpStatusCode.OK, url + ": " + answer.StatusCode);
                if (url.Contains("/IndexData")) Assert.Equal(0, (int)JObject.Parse(answer.Content.ReadAsStringAsync().Result)["code"]);
            }
        }
    }
}

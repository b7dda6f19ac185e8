/*
 * Feeds channel records to the running program through Redis lists and waits for its handlers to
 * write them to the database. Each test pushes serialized records first, then puts a JobMqMsg
 * naming the record list on the handler's own list, so the records are already in place when the
 * job appears. The results are polled with ProgramFixture.Until because the handlers run apart
 * from the test. Every key is a fresh random string from New, so rows from earlier runs cannot
 * match. Some tests first seed PosMachinesTwo and the SN or merchant lookup table so that the
 * record can be tied to a machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MySystem.SpModels;
using Newtonsoft.Json;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// The acquirer intake through its handlers on the running program: a channel record is pushed
    /// on the list the job names, then the job on the handler's list.
    /// </summary>
    [Collection("program")]
    public class ProfitHelperTests
    {
        /// <summary>
        /// Creating a client makes the factory start the program's host if it is not running yet;
        /// the client itself is not kept.
        /// </summary>
        public ProfitHelperTests(ProgramFixture program)
        {
            program.Browser();
        }

        [Fact]
        public void KqMerchantIsBoundAndReachesTheMainMerchantInfo()
        {
            // Fresh merchant and SN numbers; the machine and its MachineForSnNo lookup row are
            // saved before the record is pushed.
            string merNo = New(), snNo = New();
            var pos = new Models.PosMachinesTwo { PosSn = snNo };
            using (var db = new Models.WebCMSEntities())
            {
                db.PosMachinesTwo.Add(pos);
                // Saved first so that pos.Id is assigned before it is used as SnId.
                db.SaveChanges();
                db.MachineForSnNo.Add(new Models.MachineForSnNo { SnNo = snNo, SnId = pos.Id });
                db.SaveChanges();
            }
            // The record list is named kq_ plus the merchant number, and Push puts the job naming
            // that list on SycnMerchantInfoService.
            Push("SycnMerchantInfoService", "kq_" + merNo, new KqMerchant { MerNo = merNo, MerSnNo = snNo, ProductType = "1", MerName = "kq", CreateTime = DateTime.Now, MerBindDate = DateTime.Now });

            // Polls until a PosMerchantInfo row with the merchant number exists; if none appears
            // within 30 seconds, Until returns null and the next line fails.
            var info = ProgramFixture.Until(() => { using (var db = new Models.WebCMSEntities()) return db.PosMerchantInfo.FirstOrDefault(m => m.KqMerNo == merNo); });
            Assert.Equal(snNo, info.KqSnNo);
            using (var db = new Models.WebCMSEntities())
            {
                // The machine found through the SN now points to that merchant info row.
                Assert.Equal(info.Id, db.PosMachinesTwo.Single(m => m.Id == pos.Id).BindMerchantId);
            }
        }

        [Fact]
        public void OtherChannelMerchantOnceWithoutBindAndARecordMissingAFieldIsLoggedAndSkipped()
        {
            // The list name is kss_ plus a random tail, so only this test's job reads it.
            string merNo = New(), missing = New(), last = New(), list = "kss_" + New();
            var record = Record(new KssMerchant { MerNo = merNo, ProductType = "1", CreateTime = DateTime.Now });
            // Record fills in every property, so MerName is removed from the dictionary afterwards
            // to leave that field out of the JSON.
            var broken = Record(new KssMerchant { MerNo = missing });
            broken.Remove("MerName");
            // Pushed in this order: the same record twice, the broken one, then a last valid
            // record; waiting for the last one shows the handler went on past the broken record.
            foreach (var item in new[] { record, record, broken, Record(new KssMerchant { MerNo = last }) })
            {
                RedisDbconn.Instance.AddList(list, JsonConvert.SerializeObject(item));
            }
            // The job message for the list, added only after all four records are on it.
            RedisDbconn.Instance.AddList("SycnMerchantInfoService", JsonConvert.SerializeObject(new JobMqMsg { OrderString = "Sp:" + list + ":Sycn" }));

            ProgramFixture.Until(() => { using (var db = new SpModels.WebCMSEntities()) return db.KssMerchant.FirstOrDefault(m => m.MerNo == last); });
            using (var db = new SpModels.WebCMSEntities())
            {
                // The duplicated record yields one merchant with Status 1, not two, and no
                // BindRecord row is created for it.
                Assert.Equal(1, db.Merchants.Count(m => m.MerNo == merNo && m.Status == 1));
                Assert.False(db.BindRecord.Any(m => m.MerNo == merNo));
                // The broken record produced no merchant.
                Assert.False(db.Merchants.Any(m => m.MerNo == missing));
            }
            // The log file for failed records sits in a folder under /log named by today's date as
            // yyyyMMdd, and it must mention the broken record's number.
            string log = Path.Combine(Library.function.getPath("/log/" + DateTime.Now.ToString("yyyyMMdd") + "/"), "渠道商户数据入库异常.txt");
            Assert.Contains(missing, File.ReadAllText(log));
        }

        [Fact]
        public void TradeIsCopiedAndTheTradeServiceBooksIt()
        {
            // refer is the channel reference that both copies of the trade are looked up by.
            string merNo = New(), snNo = New(), refer = New();
            using (var db = new Models.WebCMSEntities())
            {
                // A machine with BrandId 2 and a bound merchant, reachable from the merchant
                // number through MachineForMerNo.
                var pos = db.PosMachinesTwo.Add(new Models.PosMachinesTwo { PosSn = snNo, BrandId = 2, BindMerchantId = 1 }).Entity;
                db.SaveChanges();
                db.MachineForMerNo.Add(new Models.MachineForMerNo { MerNo = merNo, SnId = pos.Id });
                db.SaveChanges();
            }
            // The trade is dated one minute ago, so it falls inside the one-day window passed to
            // Start below.
            var trade = new KqTradeCallBack { TradeReferNo = refer, MerNo = merNo, TradeSnNo = snNo, ProductType = "2", TradeType = "CREDIT", TradeAmount = 12.5m, CreateTime = DateTime.Now.AddMinutes(-1) };
            Push("SycnTradeRecordService", New(), trade);

            // First stage: the trade lands in the SpModels TradeRecord with Status 1.
            var copy = ProgramFixture.Until(() => { using (var db = new SpModels.WebCMSEntities()) return db.TradeRecord.FirstOrDefault(m => m.ChannelSerial == refer); });
            Assert.Equal(1, copy.Status);
            // Second stage, called directly with its result read right after: trades for this SN
            // in the last day are booked into the main database's TradeRecord, found there by
            // RecordNo.
            SycnSpTradeService.Instance.Start(snNo, DateTime.Now.AddDays(-1), DateTime.Now);
            using (var db = new Models.WebCMSEntities())
            {
                Assert.Equal(12.5m, db.TradeRecord.Single(m => m.RecordNo == refer).TradeAmount);
            }
        }

        [Fact]
        public void FluxRecordIsCopied()
        {
            string seq = New();
            // Push sends flux records to Tendis, as its branch for this handler shows.
            Push("SycnFluxRecordService", New(), new KqTradeFlux { KqTradeSeq = seq, MerNo = New(), TradeAmount = 3m });

            var copy = ProgramFixture.Until(() => { using (var db = new SpModels.WebCMSEntities()) return db.TradeFluxRecord.FirstOrDefault(m => m.KqTradeSeq == seq); });
            Assert.Equal(1, copy.Status);
            Assert.Equal(3m, copy.TradeAmount);
        }

        [Fact]
        public void StageRewardIsKept()
        {
            string merNo = New();
            // Stage reward records also go to Tendis, and the kept row must keep MerStdStatus
            // "Yes".
            Push("SycnStageRwdService", New(), new KssStageRwd { MerNo = merNo, ActNo = "CO32101", MerStdStage = "10", MerStdStatus = "Yes" });

            var rwd = ProgramFixture.Until(() => { using (var db = new SpModels.WebCMSEntities()) return db.KssStageRwd.FirstOrDefault(m => m.MerNo == merNo); });
            Assert.Equal("Yes", rwd.MerStdStatus);
        }

        [Fact]
        public void SplitAccountJobDrainsItsList()
        {
            string orderNo = New();
            // Amount is a string property here and is read back as "100".
            var record = Record(new ProfitRecord { OrderNo = orderNo, Amount = "100" });
            // This record list is called SplitAccount, and the job's OrderString is just that
            // name, not the Sp:…:Sycn form that Push builds.
            RedisDbconn.Instance.AddList("SplitAccount", JsonConvert.SerializeObject(record));
            RedisDbconn.Instance.AddList("ReceiveProfitService", JsonConvert.SerializeObject(new JobMqMsg { OrderString = "SplitAccount" }));

            var row = ProgramFixture.Until(() => { using (var db = new SpModels.WebCMSEntities()) return db.ProfitRecord.FirstOrDefault(m => m.OrderNo == orderNo); });
            Assert.Equal("100", row.Amount);
        }

        /// <summary>
        /// Pushes the records on a list (Tendis for flux and stage rewards, as their handlers read),
        /// then the job that names it on the handler's list.
        /// </summary>
        private static void Push(string handler, string list, params object[] records)
        {
            // Each record is first turned into a string dictionary, so every value is serialized
            // as a string.
            foreach (var record in records)
            {
                string json = JsonConvert.SerializeObject(Record(record));
                // Flux and stage reward records go to TendisDbconn and all others go to
                // RedisDbconn; the job itself always goes to Redis.
                if (handler == "SycnFluxRecordService" || handler == "SycnStageRwdService") TendisDbconn.Instance.AddList(list, json);
                else RedisDbconn.Instance.AddList(list, json);
            }
            // Pushed after the loop, so every record is already on its list when the job appears.
            RedisDbconn.Instance.AddList(handler, JsonConvert.SerializeObject(new JobMqMsg { OrderString = "Sp:" + list + ":Sycn" }));
        }

        /// <summary>
        /// A channel record: every property of its class, as strings.
        /// </summary>
        private static Dictionary<string, string> Record(object record)
        {
            // Round-trips the object through JSON: its properties become string keys, and
            // deserializing into string values turns numbers and dates into their text form.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(record));
        }

        private static string New()
        {
            // The first 20 of the 32 hex digits of a new GUID, so each call gives a different key.
            return Guid.NewGuid().ToString("N").Substring(0, 20);
        }
    }
}

/*
 * Drives the admin merchant screens over HTTP through one logged-in client from the shared program
 * fixture. Each action is checked by its plain reply and then read back through the list JSON, the
 * database context or Redis. Every test makes its own keys from random numbers or Unique strings,
 * so rows from other tests or earlier runs never match its filters. The trade-sync theory checks
 * the date-range refusals in order, then removes its own entry from the shared Redis queue before
 * asserting on it.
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
    /// Putting the class in the program collection shares one started ProgramFixture with the other
    /// test classes, and xUnit does not run tests in one collection in parallel.
    /// </summary>
    [Collection("program")]
    public class MerchantScreensTests
    {
        /// <summary>
        /// Its cookies carry the admin session, so every request below runs as the logged-in admin.
        /// </summary>
        private readonly HttpClient admin;

        public MerchantScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Returns the raw body, which the tests compare with "success" or with a refusal message.
        /// </summary>
        private string Post(string url, Dictionary<string, string> form) => ProgramFixture.Post(admin, "/Admin/" + url, form);

        /// <summary>
        /// Blocks on the result and parses a JSON object; the list endpoints used here answer with
        /// a "data" array and a "count".
        /// </summary>
        private JObject Get(string url) => JObject.Parse(admin.GetStringAsync("/Admin/" + url).Result);

        [Fact]
        public void MerchantClassIsAddedListedSelectedEditedAndDeleted()
        {
            string name = ProgramFixture.Unique("Cls");
            // Next's upper bound is exclusive, so ids run from 100000000 to 899999999.
            string merchantId = new Random().Next(100000000, 900000000).ToString();
            Assert.Equal("success", Post("MerchantClass/Add", new Dictionary<string, string> { { "MerchantId", merchantId }, { "ColName", name } }));
            // Single throws on zero or several matches, so this also proves the ColName filter
            // narrows the list to this one row.
            int id = (int)Get("MerchantClass/IndexData?ColName=" + name)["data"].Single()["Id"];
            // GetSelect answers with a bare JSON array, so it is parsed as a JArray instead of
            // going through Get.
            Assert.Equal(name, (string)JArray.Parse(admin.GetStringAsync("/Admin/MerchantClass/GetSelect?MerchantId=" + merchantId).Result).Single()["ColName"]);

            Assert.Equal("success", Post("MerchantClass/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "MerchantId", merchantId }, { "ColName", name + "x" } }));
            // Finding the same id under the new name shows that Edit changed the row in place
            // rather than adding another.
            Assert.Equal(id, (int)Get("MerchantClass/IndexData?ColName=" + name + "x")["data"].Single()["Id"]);

            Assert.Equal("success", admin.GetStringAsync("/Admin/MerchantClass/Delete?Id=" + id).Result);
            Assert.Equal(0, (int)Get("MerchantClass/IndexData?ColName=" + name)["count"]);
        }

        [Fact]
        public void MerchantInfoAddCachesTheMerchantByIdAndMobileAndListsItBeforeAndAfterOpening()
        {
            // A "1", nine random digits and a "9" give an 11-character number, e.g. "1" +
            // "123456789" + "9" = "11234567899".
            string mobile = "1" + new Random().Next(100000000, 999999999) + "9";
            Assert.Equal("success", Post("MerchantInfo/Add", new Dictionary<string, string> { { "Name", ProgramFixture.Unique("M") }, { "Mobile", mobile } }));
            int id;
            // Add answers only "success", so the new id is read from the database by its unique
            // mobile.
            using (var db = new WebCMSEntities())
                id = db.MerchantInfo.Single(m => m.Mobile == mobile).Id;
            Assert.Equal(id, (int)Get("MerchantInfo/IndexData?Mobile=" + mobile)["data"].Single()["Id"]);
            Assert.Equal("success", admin.GetStringAsync("/Admin/MerchantInfo/Open?Id=" + id).Result);
            // The same row must still be listed after Open.
            Assert.Equal(id, (int)Get("MerchantInfo/IndexData?Mobile=" + mobile)["data"].Single()["Id"]);
            // The test expects both Redis entries to exist: the merchant under its id and the id
            // under its mobile.
            Assert.Equal(mobile, RedisDbconn.Instance.Get<MerchantInfo>("MerchantInfo:" + id).Mobile);
            Assert.Equal(id, RedisDbconn.Instance.Get<MerchantForMobile>("MerchantForMobile:" + mobile).MerchantId);
        }

        [Fact]
        public void StoreAndMerchantNameFiltersFindTheirRows()
        {
            string code = ProgramFixture.Unique("S"), name = ProgramFixture.Unique("N");
            int storeId = new Random().Next(100000000, 900000000);
            int merchantId, unbindId;
            using (var db = new WebCMSEntities())
            {
                db.StoreForCode.Add(new StoreForCode { Code = code, StoreId = storeId });
                var mer = db.PosMerchantInfo.Add(new PosMerchantInfo { MerchantName = name, SnStoreId = storeId, CreateDate = DateTime.Now }).Entity;
                // This first save assigns mer.Id, which the unbind row below needs as its
                // MerchantId.
                db.SaveChanges();
                var unbind = db.MachineUnBind.Add(new MachineUnBind { MerchantId = mer.Id, CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                merchantId = mer.Id; unbindId = unbind.Id;
            }
            // The row holds only the store id, so finding it by code expects the list to resolve
            // the code through StoreForCode.
            Assert.Equal(merchantId, (int)Get("PosMerchantInfo/IndexData?StoreNo=" + code)["data"].Single()["Id"]);
            Assert.Equal(unbindId, (int)Get("MachineUnBind/IndexData?MerchantIdMerchantName=" + name)["data"].Single()["Id"]);
        }

        [Theory]
        [InlineData("PosMerchantInfo")]
        [InlineData("PosMerchantInfoList")]
        public void SycnTradeAmountQueuesWhatTheResetWorkerReadsOncePerHour(string controller)
        {
            // A fresh random merchant id keeps this run's queue entry apart from any other entry.
            int merchantId = new Random().Next(100000000, 900000000);
            DateTime today = DateTime.Today;
            Dictionary<string, string> Form(DateTime s, DateTime e) => new Dictionary<string, string> { { "sdate", s.ToString("yyyy-MM-dd HH:mm:ss") }, { "edate", e.ToString("yyyy-MM-dd HH:mm:ss") }, { "MerchantId", merchantId.ToString() } };
            string url = controller + "/SycnTradeAmountDo";

            Assert.Equal("时间间隔不能超过1个月", Post(url, Form(today.AddMonths(-3), today.AddDays(-1))));
            // An end of today at midnight is refused; one second earlier, yesterday at 23:59:59,
            // is accepted on the next line.
            Assert.Equal("结束时间只能是今天之前", Post(url, Form(today.AddDays(-3), today)));
            Assert.Equal("success", Post(url, Form(today.AddDays(-3), today.AddSeconds(-1))));
            // The identical request sent straight after is refused, which the TTL check below ties
            // to a key that lasts at most an hour.
            Assert.Equal("请稍后再试", Post(url, Form(today.AddDays(-3), today.AddSeconds(-1))));

            // Queue entries are "merchantId#cut#start#cut#end"; LRange 0 to -1 reads the whole
            // list, and the prefix match skips other merchants' entries.
            string item = RedisDbconn.csredis.LRange("ResetMerchantTradeQueue", 0, -1).Single(i => i.StartsWith(merchantId + "#cut#"));
            // The entry is removed before the asserts, so a failing assert still leaves the shared
            // queue clean.
            RedisDbconn.csredis.LRem("ResetMerchantTradeQueue", 0, item);
            string[] parts = item.Split(new[] { "#cut#" }, StringSplitOptions.None);
            Assert.Equal(today.AddDays(-3), DateTime.Parse(parts[1]));
            Assert.Equal(today.AddSeconds(-1), DateTime.Parse(parts[2]));
            Assert.InRange(RedisDbconn.csredis.Ttl("ResetMerchantTradeQueue:" + merchantId), 1, 3600);
        }

        [Fact]
        public void DepositReturnAddAndEditSaveTheReturnsFields()
        {
            string account = ProgramFixture.Unique("AL");
            var form = new Dictionary<string, string> { { "AlipayAccountNo", account }, { "MerchantId", "7" }, { "ReturnAmount", "12.5" }, { "OperateMan", "op" }, { "UserId", "8" } };
            Assert.Equal("success", Post("MerchantDepositReturns/Add", form));
            using (var db = new WebCMSEntities())
            {
                var row = db.MerchantDepositReturns.Single(m => m.AlipayAccountNo == account);
                Assert.Equal((7, 12.5m, "op", 8), (row.MerchantId, row.ReturnAmount, row.OperateMan, row.UserId));
                // The same form goes back with its Id added, so Edit receives every field again
                // and only ReturnAmount changes.
                form["Id"] = row.Id.ToString();
            }
            form["ReturnAmount"] = "20";
            Assert.Equal("success", Post("MerchantDepositReturns/Edit", form));
            using (var db = new WebCMSEntities())
                Assert.Equal(20m, db.MerchantDepositReturns.Single(m => m.AlipayAccountNo == account).ReturnAmount);
        }
    }
}

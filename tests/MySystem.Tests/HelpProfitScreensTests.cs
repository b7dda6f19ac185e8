/*
 * Covers the help-profit screens: the exchange screen's add, list, edit and delete, and the month
 * sync that queues work for the help-profit worker through the Redis list "SycnHelpProfitQueue".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class HelpProfitScreensTests
    {
        private readonly HttpClient admin;

        public HelpProfitScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Looks through the first 100 exchange rows for the given ExchangeCount and returns null
        /// when none matches, which is how the deletion is checked.
        /// </summary>
        private JToken Row(string count)
        {
            var list = JObject.Parse(admin.GetStringAsync("/Admin/HelpProfitExchange/IndexData?limit=100").Result);
            return list["data"].FirstOrDefault(r => (string)r["ExchangeCount"] == count);
        }

        [Fact]
        public void ExchangeAddsListsEditsAndDeletes()
        {
            string count = ProgramFixture.Unique("c");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/HelpProfitExchange/Add", new Dictionary<string, string> { { "ExchangeCount", count }, { "UserId", "0" } }));
            int id = (int)Row(count)["Id"];

            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/HelpProfitExchange/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "ExchangeCount", count + "x" }, { "UserId", "0" } }));
            Assert.Equal(id, (int)Row(count + "x")["Id"]);

            Assert.Equal("success", admin.GetStringAsync("/Admin/HelpProfitExchange/Delete?Id=" + id).Result);
            Assert.Null(Row(count + "x"));
        }

        [Fact]
        public void SycnDataQueuesLastMonthForTheHelpProfitWorkerOnce()
        {
            // An OpType the worker ignores keeps each run's marker file unique and the queued item harmless.
            int opType = new Random().Next(100000, 900000);
            // The month before the current one as yyyyMM, followed by the OpType and the operator,
            // joined with "#cut#".
            string month = DateTime.Now.AddMonths(-1).ToString("yyyyMM");
            string item = month + "#cut#" + opType + "#cut#admin";
            Assert.Equal("success", admin.GetStringAsync("/Admin/HelpProfitReward/SycnData?OpType=" + opType).Result);
            // LRem with count 0 removes every matching item and returns how many it removed, so 1
            // proves the item was queued exactly once, and it also clears it from the queue.
            Assert.Equal(1, RedisDbconn.csredis.LRem("SycnHelpProfitQueue", 0, item));
            // The second call for the same month and OpType is refused with a message naming the
            // month instead of queuing again.
            Assert.Equal(month + "分润已同步，请勿重复操作", admin.GetStringAsync("/Admin/HelpProfitReward/SycnData?OpType=" + opType).Result);
        }
    }
}

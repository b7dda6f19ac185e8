/*
 * Checks the admin profit screens: receiver CRUD, the subsidy list total and export filter,
 * duplicate profit rules, the monthly sync queue and the sync by maker code. Each test seeds its
 * own brand number or unique code, directly through WebCMSEntities where the screen has no add
 * action. Results are checked in the list JSON, in the database rows, or in the SycnProfitQueue2
 * entry, which the test removes after reading it.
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
    public class ProfitScreensTests
    {
        private readonly HttpClient admin;

        public ProfitScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Unlike the merchant tests' helper, this one takes the full path including /Admin/.
        /// </summary>
        private JObject Get(string url)
        {
            return JObject.Parse(admin.GetStringAsync(url).Result);
        }

        [Fact]
        public void ProfitReceivesAddsSearchesEditsAndDeletes()
        {
            string account = ProgramFixture.Unique("acc");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/ProfitReceives/Add", new Dictionary<string, string> { { "Account", account }, { "Name", "N1" }, { "SubMchid", "M1" } }));
            var found = Get("/Admin/ProfitReceives/IndexData?Account=" + account);
            // A count of 1 shows that the unique account matches only this row.
            Assert.Equal(1, (int)found["count"]);
            int id = (int)found["data"][0]["Id"];

            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/ProfitReceives/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "Account", account }, { "Name", "N2" } }));
            Assert.Equal("N2", (string)Get("/Admin/ProfitReceives/IndexData?Account=" + account)["data"][0]["Name"]);

            Assert.Equal("success", admin.GetStringAsync("/Admin/ProfitReceives/Delete?Id=" + id).Result);
            // A zero count after the delete shows the row is gone from the list.
            Assert.Equal(0, (int)Get("/Admin/ProfitReceives/IndexData?Account=" + account)["count"]);
        }

        [Fact]
        public void SubsidyTotalSumsTheFilteredRows()
        {
            // Random brand numbers from 100000 to 899999 keep these rows apart from other runs.
            int brand = new Random().Next(100000, 900000);
            using (var db = new WebCMSEntities())
            {
                db.ProfitSubsidyDetail.Add(new ProfitSubsidyDetail { BrandId = brand, SubsidyProfit = 1.25M });
                db.ProfitSubsidyDetail.Add(new ProfitSubsidyDetail { BrandId = brand, SubsidyProfit = 2.25M });
                db.SaveChanges();
            }
            var list = Get("/Admin/ProfitSubsidyDetail/IndexData?BrandIdSelect=" + brand);
            Assert.Equal(2, (int)list["count"]);
            // The "other" object holds the filtered total as a two-decimal string: 1.25 + 2.25 =
            // "3.50".
            Assert.Equal("3.50", (string)list["other"]["SubsidyProfit"]);
        }

        [Fact]
        public void UserProfitRuleIsRefusedTwiceForOneBrandAndCardAndKeepsBothHistoryRows()
        {
            int brand = new Random().Next(100000, 900000);
            var form = new Dictionary<string, string> { { "BrandId", brand.ToString() }, { "CardType", "1" }, { "UserId", "0" }, { "ProfitRate", "0.5" }, { "HelpProfitRate", "0.7" } };
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/UserProfit/Add", form));
            // The second add for the same brand and card type is refused with a message about a
            // duplicate rule.
            Assert.EndsWith("贷记卡的分润规则，请勿重复添加", ProgramFixture.Post(admin, "/Admin/UserProfit/Add", form));
            using (var db = new WebCMSEntities())
            {
                // One add stores two rows, split by HelpFlag, holding ProfitRate 0.5 and
                // HelpProfitRate 0.7; exactly two rows show that the refused add wrote nothing.
                var sets = db.UserProfitSet.Where(m => m.BrandId == brand).OrderBy(m => m.HelpFlag).ToList();
                Assert.Equal(new[] { 0.5M, 0.7M }, sets.Select(m => m.ProfitRate));
            }
        }

        [Fact]
        public void SycnDataQueuesLastMonthForTheV2WorkerOnce()
        {
            int brand = new Random().Next(100000, 900000);
            // The queued month is the previous month as yyyyMM; AddMonths also carries this across
            // a year boundary.
            string month = DateTime.Now.AddMonths(-1).ToString("yyyyMM");
            Assert.Equal("success", admin.GetStringAsync("/Admin/ProfitRewardRecord/SycnData?BrandId=" + brand + "&OpType=1").Result);
            string item = RedisDbconn.csredis.LRange("SycnProfitQueue2", 0, -1).FirstOrDefault(m => m.StartsWith(brand + "#cut#"));
            RedisDbconn.csredis.LRem("SycnProfitQueue2", 0, item);
            // The entry joins the brand, the month, the OpType and the admin's name with "#cut#".
            Assert.Equal(brand + "#cut#" + month + "#cut#1#cut#admin", item);
            // A second sync for the same brand and month is refused with a message that starts
            // with that month.
            Assert.Equal(month + "分润已同步，请勿重复操作", admin.GetStringAsync("/Admin/ProfitRewardRecord/SycnData?BrandId=" + brand + "&OpType=1").Result);
        }

        [Fact]
        public void SycnDataByCondiPostsTheCreditProfitOnceWithItsQrPart()
        {
            string code = ProgramFixture.Unique("PR");
            int userId;
            using (var db = new WebCMSEntities())
            {
                var user = db.Users.Add(new Users { MakerCode = code }).Entity;
                // The save assigns user.Id, which the maker-code mapping and the profit record
                // both need.
                db.SaveChanges();
                userId = user.Id;
                db.UserForMakerCode.Add(new UserForMakerCode { MakerCode = code, UserId = userId });
                db.ProfitRewardRecord.Add(new ProfitRewardRecord { UserId = userId, BrandId = 1, TradeMonth = DateTime.Now.AddMonths(-1).ToString("yyyyMM"), ProfitType = 1, CreditTradeProfit = 10m, QrCreditTradeProfit = 4m, NonQrCreditTradeProfit = 6m, DebitTradeCapProfit = 1m });
                db.SaveChanges();
            }
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/ProfitRewardRecord/SycnDataByCondi", new Dictionary<string, string> { { "BrandId", "1" }, { "MakerCode", code }, { "OpType", "0" } }));
            using (var db = new WebCMSEntities())
                Assert.Equal(11m, db.ProfitRecord.Single(m => m.UserId == userId).ProfitAmount);
        }

        [Fact]
        public void SubsidyExportKeepsTheListsBrand()
        {
            int brand = new Random().Next(100000, 900000);
            string merNo = ProgramFixture.Unique("MN");
            using (var db = new WebCMSEntities())
            {
                db.ProfitSubsidyDetail.Add(new ProfitSubsidyDetail { BrandId = brand, MerNo = merNo });
                // Both rows share the MerNo, so only the brand filter can leave a single row in
                // the export.
                db.ProfitSubsidyDetail.Add(new ProfitSubsidyDetail { BrandId = brand + 1, MerNo = merNo });
                db.SaveChanges();
            }
            Assert.Single(Get("/Admin/ProfitSubsidyDetail/ExportExcel?MerNo=" + merNo + "&BrandIdSelect=" + brand)["Obj"]);
        }
    }
}

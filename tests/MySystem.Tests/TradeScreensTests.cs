/*
 * Checks the trade and swap admin screens, using makers that NewMaker creates straight in the
 * database. Each maker has a parent user and a maker code lookup row, so the screens can filter by
 * maker code and show the parent's code. The summary test seeds two day rows in different months
 * and checks the totals returned in other, once unfiltered and once each under a month or
 * date-range filter. The white list test checks that an unknown maker code is refused before a
 * known one is accepted, listed and deleted.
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
    public class TradeScreensTests
    {
        private readonly HttpClient admin;

        public TradeScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        private JObject Get(string url)
        {
            return JObject.Parse(admin.GetStringAsync(url).Result);
        }

        /// <summary>
        /// The parent user is saved first so that its id can go into the child's ParentUserId and
        /// into ParentNav, written as the id between commas; each SaveChanges assigns the id the
        /// next insert needs.
        /// </summary>
        private static (int Id, string MakerCode) NewMaker()
        {
            string code = ProgramFixture.Unique("M");
            using (var db = new WebCMSEntities())
            {
                var top = db.Users.Add(new Users { MakerCode = code + "t" }).Entity;
                db.SaveChanges();
                var user = db.Users.Add(new Users { MakerCode = code, RealName = "R" + code, ParentUserId = top.Id, ParentNav = "," + top.Id + "," }).Entity;
                db.SaveChanges();
                // This lookup row lets the screens find the user from the maker code.
                db.UserForMakerCode.Add(new UserForMakerCode { MakerCode = code, UserId = user.Id });
                db.SaveChanges();
                return (user.Id, code);
            }
        }

        [Theory]
        [InlineData("TradeRecord"), InlineData("UserSwapDetail"), InlineData("UserSwapSummary"), InlineData("UserTradeDaySummary"), InlineData("UserTradeMonthSummary")]
        public void ListsAndExportsAnswer(string controller)
        {
            // The same check as for the product lists: code 0 from IndexData and Status "1" from
            // ExportExcel.
            Assert.Equal(0, (int)Get("/Admin/" + controller + "/IndexData")["code"]);
            Assert.Equal("1", (string)Get("/Admin/" + controller + "/ExportExcel")["Status"]);
        }

        [Fact]
        public void DaySummaryTotalsFollowTheMakerAndMonthFilters()
        {
            var maker = NewMaker();
            using (var db = new WebCMSEntities())
            {
                db.TradeDaySummary.Add(new TradeDaySummary { UserId = maker.Id, TradeMonth = "202611", TradeDate = "20261105", HelpDirectTradeAmt = 10.5m, NotHelpNonDirectTradeAmt = 2m });
                db.TradeDaySummary.Add(new TradeDaySummary { UserId = maker.Id, TradeMonth = "202612", TradeDate = "20261201", HelpDirectTradeAmt = 4m });
                db.SaveChanges();
            }
            var all = Get("/Admin/TradeDaySummary/IndexData?MakerCode=" + maker.MakerCode);
            Assert.Equal(2, (int)all["count"]);
            // Totals are formatted with two decimals: 10.5 plus 4 gives "14.50" over both rows.
            Assert.Equal("14.50", (string)all["other"]["HelpDirectTradeAmt"]);
            Assert.Equal(maker.MakerCode, (string)all["data"][0]["MakerCode"]);

            // With the month filter only the first row counts, giving 10.50 and 2.00.
            var month = Get("/Admin/TradeDaySummary/IndexData?MakerCode=" + maker.MakerCode + "&TradeMonthSelect=2026-11");
            Assert.Equal("10.50", (string)month["other"]["HelpDirectTradeAmt"]);
            Assert.Equal("2.00", (string)month["other"]["NotHelpNonDirectTradeAmt"]);
            // A date range given as start - end in one value selects only the second row.
            Assert.Equal(1, (int)Get("/Admin/TradeDaySummary/IndexData?MakerCode=" + maker.MakerCode + "&CreateDateData=2026-12-01 - 2026-12-31")["count"]);
        }

        [Fact]
        public void SwapWhiteListNeedsAKnownMakerCode()
        {
            // An unknown maker code gets an error text back instead of "success".
            Assert.Equal("创客编号不存在", ProgramFixture.Post(admin, "/Admin/UserSwapWhite/Add", new Dictionary<string, string> { { "MakerCode", "nobody" + Guid.NewGuid().ToString("N") } }));
            var maker = NewMaker();
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/UserSwapWhite/Add", new Dictionary<string, string> { { "MakerCode", maker.MakerCode }, { "Remark", "w" }, { "Status", "1" } }));
            var row = Get("/Admin/UserSwapWhite/IndexData?MakerCode=" + maker.MakerCode + "&StatusSelect=1")["data"].Single();
            // The list fills RealName from the user and TopMakerCode from the parent's code, which
            // NewMaker set to the code plus t.
            Assert.Equal("R" + maker.MakerCode, (string)row["RealName"]);
            Assert.Equal(maker.MakerCode + "t", (string)row["TopMakerCode"]);

            admin.GetStringAsync("/Admin/UserSwapWhite/Delete?Id=" + (string)row["Id"]).Wait();
            Assert.Empty(Get("/Admin/UserSwapWhite/IndexData?MakerCode=" + maker.MakerCode)["data"]);
        }
    }
}

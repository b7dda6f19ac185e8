/*
 * Checks what the seeded menu, rights and roles give the admin frame and the list screens. The
 * tests cover the special-action buttons with their JSON specs, menu rows that open second lists
 * or tools, the shape of menu names, a merchant login limited to one menu row, and a list with no
 * buttons for missing actions. Menu turns the frame's links into a url-to-name map that several
 * tests share. All tests but one use the admin client made in the constructor; the merchant test
 * logs in through a new browser of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using MySystem.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// The seeded menu, rights and roles (Seed.sql on the empty database the tests start from) as the frame and the list screen show them.
    /// </summary>
    [Collection("program")]
    public class SeedTests
    {
        /// <summary>
        /// Kept so a test can open a new, logged-out browser.
        /// </summary>
        private readonly ProgramFixture program;
        private readonly HttpClient admin;

        public SeedTests(ProgramFixture program)
        {
            this.program = program;
            admin = program.Admin();
        }

        /// <summary>The menu links of a frame: url → the row's name.</summary>
        private static Dictionary<string, string> Menu(string frame) => Regex.Matches(frame, "<a href=\"([^\"]*\\?right=[^\"]*)\" target=\"main\">([^<]*)</a>").ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));

        /// <summary>
        /// Each row gives the page with its right code, the button's data-special code, the button
        /// title, and the exact JSON spec the page must embed under that code.
        /// </summary>
        [Theory]
        [InlineData("Orders/Index?right=9_a", "send", "发货", "{\"title\":\"发货\",\"url\":\"Send\",\"screen\":true,\"id\":\"one\",\"ask\":{}}")]
        [InlineData("UserCashRecord/Index?right=5_4", "import", "导入", "{\"title\":\"导入\",\"url\":\"Import\",\"screen\":true,\"id\":\"\",\"ask\":{}}")]
        [InlineData("MsgPersonal/Index?right=3_2", "push", "推送", "{\"title\":\"推送\",\"url\":\"Push\",\"screen\":false,\"id\":\"many\",\"ask\":{}}")]
        [InlineData("ProfitRewardRecord/Index?right=b_9", "sycndatabycondi", "按创客同步", "{\"title\":\"按创客同步\",\"url\":\"SycnDataByCondi\",\"screen\":false,\"id\":\"\",\"ask\":{\"BrandId\":\"\",\"MakerCode\":\"\",\"OpType\":0}}")]
        public void FirstRoleSeesASpecialActionsButtonOfItsKind(string url, string code, string title, string spec)
        {
            // Decoding first lets the plain quotes in the expected text match quotes that the page
            // sends encoded.
            string page = WebUtility.HtmlDecode(admin.GetStringAsync("/Admin/" + url).Result);
            Assert.Contains("data-special=\"" + code + "\">" + title + "</button>", page);
            Assert.Contains("\"" + code + "\":" + spec, page);
        }

        [Theory]
        [InlineData("/Admin/UserCashRecord/LeaderIndex?right=5_7", "盟主提现记录", "url: 'LeaderIndexData'")]
        [InlineData("/Admin/PosMerchantInfo/List?right=7_c", "机具商户列表", "url: 'ListData'")]
        [InlineData("/Admin/PosCoupons/SJQ?right=6_g", "助力宝券", "url: 'SJQData'")]
        [InlineData("/Admin/SysTools/CheckMachine?right=g_3", "机具补录", "CheckMachineDo")]
        public void MenuRowOpensASecondListOrATool(string url, string name, string shown)
        {
            // The indexer throws if the frame has no link for this url, which fails the test as
            // well.
            Assert.Equal(name, Menu(admin.GetStringAsync("/Admin/Home/Index").Result)[url]);
            // The shown text is the list's data URL or the tool's action name.
            Assert.Contains(shown, admin.GetStringAsync(url).Result);
        }

        [Fact]
        public void MenuNamesAreShortChineseNames()
        {
            var names = Menu(admin.GetStringAsync("/Admin/Home/Index").Result).Values;
            // More than 170 rows are expected, each 2 to 10 characters long with at least one CJK
            // ideograph, which the lookahead checks.
            Assert.True(names.Count > 170);
            Assert.All(names, n => Assert.Matches("^(?=.*\\p{IsCJKUnifiedIdeographs}).{2,10}$", n));
        }

        [Fact]
        public void MerchantLogsInAndSeesOnlyTheMerchantRolesMenuAndHisProducts()
        {
            string name = ProgramFixture.Unique("m");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/Merchants/Add", new Dictionary<string, string> { { "Name", name }, { "UserName", name }, { "LoginPwd", "p" + name } }));
            int merchantId;
            using (var db = new WebCMSEntities())
                merchantId = db.Merchants.Single(m => m.UserName == name).Id;
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/Products/Add", new Dictionary<string, string> { { "ProductName", name }, { "MerchantId", merchantId.ToString() } }));
            // This product belongs to the next merchant id, so the merchant must not see it.
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/Products/Add", new Dictionary<string, string> { { "ProductName", name + "x" }, { "MerchantId", (merchantId + 1).ToString() } }));

            var merchant = program.Browser();
            // The captcha is fetched on the new browser, so its session holds the code that the
            // login checks.
            string code = ProgramFixture.CheckCode(merchant);
            Assert.Equal("success", ProgramFixture.Post(merchant, "/Admin/MerchantManage/Login", new Dictionary<string, string> { { "UserName", name }, { "Pwd", "p" + name }, { "CheckCode", code } }));
            var menu = Menu(merchant.GetStringAsync("/Admin/MerchantManage/Index").Result);
            // Single requires exactly one menu row for the merchant role, the product list.
            Assert.Equal("/Admin/Products/Index?right=8_c", menu.Keys.Single());
            Assert.Contains("data-op=\"add\"", merchant.GetStringAsync("/Admin/Products/Index?right=8_c").Result);
            // The other product's name starts with the same text, so Single expects only the
            // merchant's own product in the list.
            Assert.Equal(name, (string)JObject.Parse(merchant.GetStringAsync("/Admin/Products/IndexData?ProductName=" + name).Result)["data"].Single()["ProductName"]);
        }

        [Fact]
        public void ListShowsNoButtonForAnActionTheControllerLacks()
        {
            string page = admin.GetStringAsync("/Admin/PublicAccountSet/Index?right=2_b").Result;
            Assert.Contains("data-op=\"add\"", page);
            // The list must offer the add button but no import or export button.
            Assert.DoesNotContain("data-op=\"import\"", page);
            Assert.DoesNotContain("data-op=\"export\"", page);
        }
    }
}

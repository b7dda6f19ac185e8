/*
 * Opens admin screens that fall outside the standard list pattern and expects each one to answer
 * 200 with a page containing layui. Screens that take an id get Id=0. The leader index test also
 * checks that the page's script uses LeaderIndexData and LeaderExportExcel, and that the data
 * endpoint answers with a data field.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class SpecialScreensTests
    {
        private readonly HttpClient admin;

        public SpecialScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        [Theory]
        [InlineData("MachineApply/AuditSend?Id=0")]
        [InlineData("StoreMachineApply/AuditSend?Id=0")]
        [InlineData("Orders/Return?Id=0")]
        [InlineData("Orders/Send?Id=0")]
        [InlineData("Orders/Detail?Id=0")]
        [InlineData("PosMachinesTwo/Home?Id=0")]
        [InlineData("TeamApply/Audit?Id=0")]
        [InlineData("TeamOfferApply/Audit?Id=0")]
        [InlineData("UserAccount/CloseRemark?Id=0")]
        [InlineData("SystemSet/AppStart")]
        [InlineData("ActivityInfo/Detail?Id=0")]
        [InlineData("ServiceCenter/Detail?Id=0")]
        [InlineData("UserCashRecord/LeaderIndex")]
        [InlineData("UserCashRecord/HelpProfitIndex")]
        [InlineData("PosCoupons/SJQ")]
        [InlineData("PosMerchantInfo/List")]
        [InlineData("UserCashRecord/Import")]
        [InlineData("UserCashRecord/Reduce?Id=0")]
        [InlineData("PosMerchantInfo/SycnTradeAmount?Id=0")]
        [InlineData("PosMerchantInfoList/SycnTradeAmount?Id=0")]
        public void ScreenOpens(string url)
        {
            // right=1 is joined with & or ? depending on whether the URL already has a query:
            // Orders/Return?Id=0 becomes Orders/Return?Id=0&right=1, and SystemSet/AppStart
            // becomes SystemSet/AppStart?right=1.
            var answer = admin.GetAsync("/Admin/" + url + (url.Contains("?") ? "&" : "?") + "right=1").Result;
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Contains("layui", answer.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void LeaderIndexListsFromLeaderIndexData()
        {
            string page = admin.GetStringAsync("/Admin/UserCashRecord/LeaderIndex?right=1").Result;
            Assert.Contains("url: 'LeaderIndexData'", page);
            Assert.Contains("$.get('LeaderExportExcel'", page);
            Assert.NotNull(JObject.Parse(admin.GetStringAsync("/Admin/UserCashRecord/LeaderIndexData?page=1&limit=1").Result)["data"]);
        }
    }
}

/*
 * Checks the shared list and edit behaviour behind many admin screens through their IndexData, Add
 * and Edit endpoints. Each test writes rows keyed by random numbers from
 * ProgramFixture.UniqueNumber and reads them back through the list filters, so the checks still
 * hold when other data is present. The concurrency test sends requests for two screens on
 * different databases in parallel over one client and expects every answer to hold only its own
 * row, which shows the database is chosen per request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// The table CRUD behind the standard lists: its database per request and its search modes.
    /// </summary>
    [Collection("program")]
    public class TableCrudTests
    {
        private readonly HttpClient admin;

        public TableCrudTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        private JToken List(string controller, string query)
        {
            // Returns only the data array of a list answer.
            return JObject.Parse(admin.GetStringAsync("/Admin/" + controller + "/IndexData?" + query).Result)["data"];
        }

        [Fact]
        public void TwoScreensOnTwoDatabasesAtOnceKeepToTheirOwn()
        {
            // MsgBlackList lives only in the bs database, MerchantClass only in the main one.
            string mobile = ProgramFixture.UniqueNumber(), merchantId = ProgramFixture.UniqueNumber();
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/MsgBlackList/Add", new Dictionary<string, string> { { "Mobile", mobile }, { "ColId", "1" }, { "TemplateId", "1" } }));
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/MerchantClass/Add", new Dictionary<string, string> { { "MerchantId", merchantId }, { "ColName", "c" + merchantId } }));

            var answers = new HttpResponseMessage[100];
            // Even indexes ask MsgBlackList and odd ones ask MerchantClass, 50 requests each, with
            // at most 8 running at once.
            Parallel.For(0, answers.Length, new ParallelOptions { MaxDegreeOfParallelism = 8 }, i => answers[i] = admin.GetAsync(i % 2 == 0 ? "/Admin/MsgBlackList/IndexData?Mobile=" + mobile : "/Admin/MerchantClass/IndexData?MerchantId=" + merchantId).Result);
            Assert.All(answers, answer =>
            {
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                // A request served from the wrong database would find no row and fail Single, so
                // one row in every answer means each request kept to its own screen's database.
                Assert.Single(JObject.Parse(answer.Content.ReadAsStringAsync().Result)["data"]);
            });
        }

        [Fact]
        public void ListOpensWithItsNewRows()
        {
            string title = "T" + ProgramFixture.UniqueNumber();
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/MsgTemplate/Add", new Dictionary<string, string> { { "Title", title }, { "ColId", "1" }, { "MsgType", "1" }, { "TemplateType", "1" } }));
            // The list asks for its data with the where that Index prints, unset numbers as "0".
            string page = admin.GetStringAsync("/Admin/MsgTemplate/Index").Result;
            // Takes the body of the where object that the Index page prints, then turns each
            // name:"value" pair into a name=value query part.
            string where = Regex.Match(page, @"where: \{(.*?)\}").Groups[1].Value;
            string query = string.Join("&", Regex.Matches(where, "(\\w+):\"([^\"]*)\"").Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value));
            // An unset number is printed as "0", so the query carries MsgType=0, yet the new row
            // with MsgType 1 must still be listed, meaning 0 does not filter.
            Assert.Contains("MsgType=0", query);
            Assert.Contains(title, List("MsgTemplate", query).Select(row => (string)row["Title"]));
        }

        [Fact]
        public void ModeOneIsAnEqualMatch()
        {
            string merchantId = ProgramFixture.UniqueNumber();
            // Two ids where the second is the first with a 3 appended, for example 123456789 and
            // 1234567893; a partial match would return both.
            foreach (string id in new[] { merchantId, merchantId + "3" })
            {
                Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/MerchantClass/Add", new Dictionary<string, string> { { "MerchantId", id }, { "ColName", "c" + id } }));
            }
            // Single proves that the MerchantId filter is an exact match.
            Assert.Equal("c" + merchantId, (string)List("MerchantClass", "MerchantId=" + merchantId).Single()["ColName"]);
        }

        [Fact]
        public void ModesThirtyOneAndThirtyTwoAreARangeOnTheColumn()
        {
            // Three totals 10 apart: amount, amount plus 10 and amount plus 20.
            int amount = int.Parse(ProgramFixture.UniqueNumber());
            foreach (int total in new[] { amount, amount + 10, amount + 20 })
            {
                Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/UserAccount/Add", new Dictionary<string, string> { { "UserId", ProgramFixture.UniqueNumber() }, { "TotalAmount", total.ToString() } }));
            }
            // The s and e prefixed filters bound the column; with the range from amount plus 5 to
            // amount plus 15, only amount plus 10 falls inside.
            var rows = List("UserAccount", "sTotalAmount=" + (amount + 5) + "&eTotalAmount=" + (amount + 15));
            Assert.Equal(amount + 10, (decimal)rows.Single()["TotalAmount"]);
        }

        [Fact]
        public void DifferentlyCasedColumnIsSaved()
        {
            // The first Edit has no Id and so adds a row; the Id of the last row the list returns
            // is then used for the second Edit.
            var form = new Dictionary<string, string> { { "ServerIp", "127.0.0.1" } };
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/PublicAccountSet/Edit", form));
            form["Id"] = (string)List("PublicAccountSet", "").Last()["Id"];
            // The controller writes them as "QQAndroidAppId" and "AliyunAccessKeyID".
            form["QqAndroidAppId"] = "qq" + ProgramFixture.UniqueNumber();
            form["AliyunAccessKeyId"] = "ali" + ProgramFixture.UniqueNumber();
            // The form keys follow the model's own casing, and the saved row must return both
            // values under those names.
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/PublicAccountSet/Edit", form));
            var row = List("PublicAccountSet", "").Single(r => (string)r["Id"] == form["Id"]);
            Assert.Equal(form["QqAndroidAppId"], (string)row["QqAndroidAppId"]);
            Assert.Equal(form["AliyunAccessKeyId"], (string)row["AliyunAccessKeyId"]);
        }
    }
}

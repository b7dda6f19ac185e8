/*
 * Drives the admin BankInfo screen over HTTP. One test takes a single row through add, search,
 * edit, sort, export and delete. The other checks that a client without a login cannot delete.
 * Each test creates its own bank and finds it again through the IndexData list, whose JSON holds a
 * count and a data array. The steps within a test depend on one another, so reordering them breaks
 * the later assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// xUnit hands every class in the "program" collection the same ProgramFixture and runs those
    /// classes one after another, so they share one running program and its database.
    /// </summary>
    [Collection("program")]
    public class BankInfoTests
    {
        private readonly ProgramFixture program;
        private readonly HttpClient admin;

        public BankInfoTests(ProgramFixture program)
        {
            this.program = program;
            admin = program.Admin();
        }

        /// <summary>
        /// Blocks on the IndexData call and parses its JSON; the query text is appended to the URL
        /// unescaped.
        /// </summary>
        private JObject List(string query)
        {
            return JObject.Parse(admin.GetStringAsync("/Admin/BankInfo/IndexData?" + query).Result);
        }

        [Fact]
        public void ListsSearchesAddsEditsSortsDeletesAndExports()
        {
            string name = ProgramFixture.Unique("Bank");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/BankInfo/Add", new Dictionary<string, string> { { "BankName", name }, { "BankCode", "B1" } }));
            var found = List("BankName=" + name);
            Assert.Equal(1, (int)found["count"]);
            var row = found["data"][0];
            Assert.Equal("B1", (string)row["BankCode"]);
            Assert.NotEqual("", (string)row["CreateDate"]);
            int id = (int)row["Id"];

            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/BankInfo/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "BankName", name + "x" }, { "BankCode", "B2" } }));
            Assert.Equal("B2", (string)List("BankName=" + name + "x")["data"][0]["BankCode"]);

            // The Sort answer is not checked; the new value is read back from the list instead.
            // The search by the old name still finds the renamed row, so the test expects the
            // BankName filter to match part of a name.
            admin.GetStringAsync("/Admin/BankInfo/Sort?Id=" + id + "&Sort=7").Wait();
            Assert.Equal(7, (int)List("BankName=" + name)["data"][0]["Sort"]);

            // The export answers JSON whose Obj array holds the matching rows, so it is parsed
            // rather than downloaded.
            var export = JObject.Parse(admin.GetStringAsync("/Admin/BankInfo/ExportExcel?BankName=" + name).Result);
            Assert.Contains(export["Obj"], r => (string)r["BankName"] == name + "x");

            Assert.Equal("success", admin.GetStringAsync("/Admin/BankInfo/Delete?Id=" + id).Result);
            Assert.Equal(0, (int)List("BankName=" + name)["count"]);
            Assert.Empty(JObject.Parse(admin.GetStringAsync("/Admin/BankInfo/ExportExcel?BankName=" + name).Result)["Obj"]);
        }

        [Fact]
        public void WithoutALoginADeleteAnswersTheLoginScriptAndLeavesTheRow()
        {
            string name = ProgramFixture.Unique("Bank");
            ProgramFixture.Post(admin, "/Admin/BankInfo/Add", new Dictionary<string, string> { { "BankName", name } });
            var delete = new Dictionary<string, string> { { "Id", (string)List("BankName=" + name)["data"][0]["Id"] } };

            // The delete is sent through a client that has not logged in. The expected answer is a
            // script that sends the top window to the login page. The count check that follows
            // shows the row is still there.
            Assert.Equal("<script>window.top.location.href='/Admin/Home/Login';</script>", ProgramFixture.Post(program.Browser(), "/Admin/BankInfo/Delete", delete));
            Assert.Equal(1, (int)List("BankName=" + name)["count"]);

            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/BankInfo/Delete", delete));
            Assert.Equal(0, (int)List("BankName=" + name)["count"]);
        }
    }
}

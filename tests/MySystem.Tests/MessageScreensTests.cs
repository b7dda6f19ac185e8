/*
 * Covers the admin message screens. A theory runs add, edit and delete on four screens, and one
 * test follows a personal message from creation to the recipient's Redis caches, push and
 * deletion. Values come from ProgramFixture.UniqueNumber because some fields, such as Mobile and
 * UserId, take digits only.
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
    public class MessageScreensTests
    {
        private readonly HttpClient admin;

        public MessageScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        private JToken List(string controller, string query)
        {
            return JObject.Parse(admin.GetStringAsync("/Admin/" + controller + "/IndexData?" + query).Result)["data"];
        }

        [Theory]
        [InlineData("MsgBlackList", "Mobile", "ColId=1&TemplateId=1")]
        [InlineData("MsgTemplate", "Title", "ColId=1&MsgType=1&TemplateType=1")]
        [InlineData("MsgPush", "Title", "TemplateId=1&ClientType=1")]
        [InlineData("MsgPlacardRead", "UserId", "PlacardId=1")]
        public void ScreenAddsListsEditsAndDeletes(string controller, string field, string extra)
        {
            string value = ProgramFixture.UniqueNumber();
            // Every InlineData here carries extra fields, so the split needs no
            // RemoveEmptyEntries; "ColId=1&TemplateId=1" gives two form fields.
            var form = extra.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
            form[field] = value;
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/" + controller + "/Add", form));
            string id = (string)List(controller, field + "=" + value).Single()["Id"];

            // Appending "1" keeps the edited value all digits.
            form[field] = value + "1";
            form["Id"] = id;
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/" + controller + "/Edit", form));
            Assert.Equal(id, (string)List(controller, field + "=" + value + "1").Single()["Id"]);

            Assert.Equal("success", admin.GetStringAsync("/Admin/" + controller + "/Delete?Id=" + id).Result);
            // These screens must remove the row outright; unlike the content screens, no row may
            // be left marked as deleted.
            Assert.Empty(List(controller, field + "=" + value + "1"));
        }

        [Fact]
        public void PersonalMessageGoesToTheMakersCachesAndIsPushed()
        {
            string code = "M" + ProgramFixture.UniqueNumber();
            int userId = int.Parse(ProgramFixture.UniqueNumber());
            // Seeds the maker-code mapping straight into Redis, so that AddKind 0 with this
            // MakerCode resolves to userId without creating a user.
            RedisDbconn.Instance.Set("UserForMakerCode:" + code, new UserForMakerCode { MakerCode = code, UserId = userId });
            string title = "T" + ProgramFixture.UniqueNumber();
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/MsgPersonal/Add", new Dictionary<string, string> { { "AddKind", "0" }, { "MakerCode", code }, { "Title", title }, { "MsgType", "2" } }));
            var row = List("MsgPersonal", "Title=" + title).Single();
            int id = (int)row["Id"];
            // Message type 2 must be listed by its display text rather than the number.
            Assert.Equal("简单中文描述", (string)row["MsgType"]);
            // The user id is unique to this run, so the user's message list must hold exactly the
            // new id and the unread personal count must be exactly 1.
            Assert.Equal(new[] { id }, RedisDbconn.Instance.GetList<int>("MsgPersonalList:" + userId, 1, 10));
            Assert.Equal(1, RedisDbconn.Instance.Get<MsgNotRead>("MsgNotRead:" + userId).PersonalCount);

            Assert.Equal("success", admin.GetStringAsync("/Admin/MsgPersonal/Push?Id=" + id).Result);
            // Pushing must switch PushFlag, which the list shows as "是".
            Assert.Equal("是", (string)List("MsgPersonal", "Title=" + title).Single()["PushFlag"]);
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/MsgPersonal/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "UserId", userId.ToString() }, { "Title", title + "e" }, { "PushFlag", "1" } }));
            // Editing must also rewrite the cached copy under "MsgPersonal:{id}".
            Assert.Equal(title + "e", RedisDbconn.Instance.Get<MsgPersonal>("MsgPersonal:" + id).Title);

            Assert.Equal("success", admin.GetStringAsync("/Admin/MsgPersonal/Delete?Id=" + id).Result);
            Assert.Empty(List("MsgPersonal", "Title=" + title + "e"));
        }
    }
}

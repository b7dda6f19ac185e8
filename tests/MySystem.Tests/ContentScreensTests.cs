/*
 * Checks the admin content screens end to end: add, find by a unique value, edit, check the Redis
 * cache where one exists, then delete. One theory covers twelve screens, each described by a text
 * field, an optional cache key and any extra form fields it needs. A second test covers the column
 * screen, whose English name comes from the translate service.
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
    public class ContentScreensTests
    {
        private readonly HttpClient admin;

        public ContentScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        private JToken List(string controller, string query)
        {
            // Returns only the "data" array of the screen's IndexData JSON for the given query.
            return JObject.Parse(admin.GetStringAsync("/Admin/" + controller + "/IndexData?" + query).Result)["data"];
        }

        /// <summary>What Redis holds under the key: a string's value or a list's items joined.</summary>
        internal static string Cached(string key)
        {
            // A list key is read whole (LRange from 0 to -1) and joined with newlines. Any other
            // key is read as a string, and a missing key gives "" so that Assert.Contains still
            // has a string to search.
            if (RedisDbconn.csredis.Type(key) == CSRedis.KeyType.List)
                return string.Join("\n", RedisDbconn.csredis.LRange(key, 0, -1));
            return RedisDbconn.csredis.Get(key) ?? "";
        }

        [Theory]
        [InlineData("AppVideo", "Name", "AppVideo", "")]
        [InlineData("AppVideoList", "Title", "AppVideoList", "VideoId=7")]
        [InlineData("CustomTagSet", "Title", null, "")]
        [InlineData("ErpCompanys", "Name", null, "")]
        [InlineData("IndexIconList", "Title", "IndexIconList", "")]
        [InlineData("UserCenterIconList", "Title", "UserCenterIconList", "")]
        [InlineData("MainCol", "ColName", null, "")]
        [InlineData("PageInfo", "Title", "PageInfo:{id}", "ColId=1")]
        [InlineData("SchoolMakerStudy", "Title", null, "")]
        [InlineData("SchoolMorningMeet", "Title", null, "")]
        [InlineData("ServiceCenter", "Title", "ServiceCenter:{id}", "CategoryId=3")]
        [InlineData("Advertisment", "Title", "Advertisment:{id}", "ColId=003001")]
        public void ScreenAddsListsEditsCachesAndDeletes(string controller, string field, string cacheKey, string extra)
        {
            string value = ProgramFixture.Unique(controller);
            // The extra fields are parsed from query form; for example, "VideoId=7" gives {
            // VideoId: "7" }. RemoveEmptyEntries makes "" give an empty form rather than a
            // one-item split that has no "=".
            var form = extra.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
            form[field] = value;
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/" + controller + "/Add", form));
            string id = (string)List(controller, field + "=" + value).Single()["Id"];

            form[field] = value + "e";
            form["Id"] = id;
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/" + controller + "/Edit", form));
            Assert.Equal(id, (string)List(controller, field + "=" + value + "e").Single()["Id"]);
            // A null cacheKey means the screen has no cache to check. "{id}" is replaced with the
            // record's id, so "PageInfo:{id}" becomes, say, "PageInfo:15".
            if (cacheKey != null)
                Assert.Contains(value + "e", Cached(cacheKey.Replace("{id}", id)));

            Assert.Equal("success", admin.GetStringAsync("/Admin/" + controller + "/Delete?Id=" + id).Result);
            // Passes whether the screen removes the row or keeps it marked with the status text
            // "已删除"; any other status left in the list fails.
            Assert.DoesNotContain(List(controller, field + "=" + value + "e"), r => (string)r["Status"] != "已删除");
        }

        [Fact]
        public void ColTakesItsEnglishNameFromTheTranslatorAndRefusesADuplicateInItsBranch()
        {
            string name = ProgramFixture.Unique("Lanmu ");
            string enName = name.Replace(" ", "").ToLower();
            var form = new Dictionary<string, string> { { "ColName", name }, { "PColId", "009" } };
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/Col/Add", form));
            // The column list is a bare JSON array rather than an object with "data", filtered
            // here by the parent branch 009.
            var row = JArray.Parse(admin.GetStringAsync("/Admin/Col/IndexData?CurColId=009&ColName=" + Uri.EscapeDataString(name)).Result).Single();
            Assert.Equal("/" + enName, (string)row["url"]);
            Assert.Contains(enName, Cached("Col:009"));

            // Adding the same form again gives the same English name in branch 009, and the screen
            // refuses it with that message instead of "success".
            Assert.Equal("英文名已存在", ProgramFixture.Post(admin, "/Admin/Col/Add", form));
        }
    }
}

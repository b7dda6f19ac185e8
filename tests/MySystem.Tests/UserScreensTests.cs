/*
 * Exercises the feedback kind, rank white list and team black list admin screens with the shared
 * admin client. Each test checks both the saved database rows and the copies the screens keep in
 * Redis. Names, maker codes and remarks come from ProgramFixture.Unique, so each run finds only
 * its own rows.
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
    /// Joins the "program" collection so this class uses the same fixture and admin client as the
    /// other screen tests.
    /// </summary>
    [Collection("program")]
    public class UserScreensTests
    {
        private readonly HttpClient admin;

        public UserScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Calls IndexData filtered by Name. The JSON answer carries a data array and a count.
        /// </summary>
        private JObject List(string name)
        {
            return JObject.Parse(admin.GetStringAsync("/Admin/UserBackKind/IndexData?Name=" + name).Result);
        }

        private bool Cached(string name)
        {
            // Reads at most 1000 entries of the "UserBackKind" Redis list. A kind stored beyond
            // that would not be seen.
            return RedisDbconn.Instance.GetList<UserBackKind>("UserBackKind", 1, 1000).Any(k => k.Name == name);
        }

        [Fact]
        public void FeedbackKindsAreAddedEditedDeletedAndKeptInTheCache()
        {
            string name = ProgramFixture.Unique("Kind");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/UserBackKind/Add", new Dictionary<string, string> { { "Name", name } }));
            // The unique name makes the first row of data the kind just added.
            int id = (int)List(name)["data"][0]["Id"];
            Assert.True(Cached(name));

            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/UserBackKind/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "Name", name + "x" } }));
            // The count of 1 under the new name shows Edit renamed the row in place instead of
            // adding a second one.
            Assert.Equal(1, (int)List(name + "x")["count"]);

            Assert.Equal("success", admin.GetStringAsync("/Admin/UserBackKind/Delete?Id=" + id).Result);
            Assert.Equal(0, (int)List(name)["count"]);
            // Delete must also drop the kind from the cache, so the check uses the edited name.
            Assert.False(Cached(name + "x"));
        }

        [Fact]
        public void RankWhiteListNeedsAKnownMakerOnceAndSetsTheCachedWhiteRank()
        {
            string code = ProgramFixture.Unique("W");
            // Gives a user id between 800000000 and 899999998.
            int userId = 800000000 + new Random().Next(99999999);
            var form = new Dictionary<string, string> { { "MakerCode", code }, { "Rank", "5" }, { "Status", "1" } };
            // Add is refused with its error text while no UserForMakerCode row maps the code.
            Assert.Equal("创客编号不存在", ProgramFixture.Post(admin, "/Admin/UserRankWhite/Add", form));

            using (var db = new WebCMSEntities())
            {
                db.UserForMakerCode.Add(new UserForMakerCode { MakerCode = code, UserId = userId });
                db.SaveChanges();
            }
            // Seeds a cached UserRank so the Add below has an entry to set WhiteRank on.
            RedisDbconn.Instance.Set("UserRank:" + userId, new UserRank { UserId = userId });
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/UserRankWhite/Add", form));
            Assert.Equal(5, RedisDbconn.Instance.Get<UserRank>("UserRank:" + userId).WhiteRank);
            // Posting the same form a third time is refused because the code is already on the
            // list.
            Assert.Equal("已添加过此创客编号，请勿重复添加", ProgramFixture.Post(admin, "/Admin/UserRankWhite/Add", form));
        }

        [Fact]
        public void TeamBlackListAddAndEditSaveTheEntrysFields()
        {
            string remark = ProgramFixture.Unique("TB");
            // The unique remark finds the row again. The date strings are bound to DateTime
            // fields.
            var form = new Dictionary<string, string> { { "UserId", "7" }, { "TopUserId", "8" }, { "BlackStatus", "1" }, { "EffectStartDate", "2026-01-01" }, { "EffectEndDate", "2026-12-31" }, { "Remark", remark }, { "ManagerName", "m" }, { "ManagerNo", "n" } };
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/TeamBlackList/Add", form));
            using (var db = new WebCMSEntities())
            {
                var row = db.TeamBlackList.Single(m => m.Remark == remark);
                // One tuple compares every field at once. Value throws if a date was not saved.
                Assert.Equal((7, 8, 1, new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "m", "n"), (row.UserId, row.TopUserId, row.BlackStatus, row.EffectStartDate.Value, row.EffectEndDate.Value, row.ManagerName, row.ManagerNo));
                form["Id"] = row.Id.ToString();
            }
            // Edit posts the same form with the row's Id added, changing only BlackStatus from 1
            // to 0.
            form["BlackStatus"] = "0";
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/TeamBlackList/Edit", form));
            using (var db = new WebCMSEntities())
                Assert.Equal(0, db.TeamBlackList.Single(m => m.Remark == remark).BlackStatus);
        }
    }
}

/*
 * Drives the admin screens for activities, team applications, team offers and team configs over
 * HTTP. It then checks the outcome in the database through WebCMSEntities and in the Redis cache
 * through RedisDbconn. Each test creates its own record under a name from ProgramFixture.Unique,
 * so a filtered list or query finds exactly that row among leftovers from other runs. Being in the
 * "program" collection, the class shares its fixture with the other test classes there, and xUnit
 * does not run them in parallel with one another.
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
    public class ActivityScreensTests
    {
        private readonly HttpClient admin;

        public ActivityScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Posts the form to an /Admin/ path with the shared admin client and returns the response
        /// text, which the screens answer with "success" on success.
        /// </summary>
        private string Post(string url, Dictionary<string, string> form)
        {
            return ProgramFixture.Post(admin, "/Admin/" + url, form);
        }

        private JObject List(string url)
        {
            return JObject.Parse(admin.GetStringAsync("/Admin/" + url).Result);
        }

        /// <summary>
        /// Runs one activity through its whole life and checks both caches after each step: the id
        /// list "ActivityInfoList" and the per-record key "ActivityInfo:{id}".
        /// </summary>
        [Fact]
        public void ActivityAddsListsEditsDeletesAndKeepsItsCache()
        {
            string name = ProgramFixture.Unique("Act");
            Assert.Equal("success", Post("ActivityInfo/Add", new Dictionary<string, string> { { "ActName", name }, { "ActType", "1" }, { "IsTop", "0" }, { "BrandId", "1" } }));
            var found = List("ActivityInfo/IndexData?ActName=" + name);
            // The count is exactly 1 only because the name is unique; a shared name would also
            // match earlier runs.
            Assert.Equal(1, (int)found["count"]);
            int id = (int)found["data"][0]["Id"];
            // Items 1 to 100000 of the cached id list, a range wide enough to hold the new id.
            Assert.Contains(id, RedisDbconn.Instance.GetList<int>("ActivityInfoList", 1, 100000));
            Assert.Equal(name, RedisDbconn.Instance.Get<ActivityInfo>("ActivityInfo:" + id).ActName);

            // Edit posts every field again, not just the changed name, and the cached record must
            // show the new name straight away.
            Assert.Equal("success", Post("ActivityInfo/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "ActName", name + "x" }, { "ActType", "1" }, { "IsTop", "1" }, { "BrandId", "1" } }));
            Assert.Equal(name + "x", RedisDbconn.Instance.Get<ActivityInfo>("ActivityInfo:" + id).ActName);

            // Delete is a GET that returns "success". The record must then vanish from both the
            // filtered list and the cached id list.
            Assert.Equal("success", admin.GetStringAsync("/Admin/ActivityInfo/Delete?Id=" + id).Result);
            Assert.Equal(0, (int)List("ActivityInfo/IndexData?ActName=" + name)["count"]);
            Assert.DoesNotContain(id, RedisDbconn.Instance.GetList<int>("ActivityInfoList", 1, 100000));
        }

        [Fact]
        public void TeamApplyAuditSetsTeamStatusAndListsApprovedTeams()
        {
            string name = ProgramFixture.Unique("Team");
            Assert.Equal("success", Post("TeamApply/Add", new Dictionary<string, string> { { "TeamName", name }, { "TeamNo", name }, { "MaxUserNum", "9" } }));
            var found = List("TeamApply/IndexData?TeamName=" + name);
            int id = (int)found["data"][0]["Id"];

            // AuditResult 1 approves the team. This must set TeamStatus to 1, store the remark and
            // stamp AuditTime, and the approved id must appear in "TeamApplyList".
            Assert.Equal("success", Post("TeamApply/Audit", new Dictionary<string, string> { { "Id", id.ToString() }, { "AuditResult", "1" }, { "AuditRemark", "ok" } }));
            using (var db = new WebCMSEntities())
            {
                var team = db.TeamApply.First(m => m.Id == id);
                Assert.Equal((1, "ok"), (team.TeamStatus, team.AuditRemark));
                Assert.NotNull(team.AuditTime);
            }
            Assert.Contains(id, RedisDbconn.Instance.GetList<int>("TeamApplyList", 1, 100000));

            // A second audit with result 2 rejects the team. Only the stored TeamStatus 2 is
            // checked, not the response or the cached list.
            Post("TeamApply/Audit", new Dictionary<string, string> { { "Id", id.ToString() }, { "AuditResult", "2" } });
            using (var db = new WebCMSEntities()) Assert.Equal(2, db.TeamApply.First(m => m.Id == id).TeamStatus);
        }

        [Fact]
        public void TeamOfferAuditMovesBothStatusesTogether()
        {
            string tag = ProgramFixture.Unique("Offer");
            // The list is not used to find the offer; the new row is looked up in the database by
            // its unique SeoTitle instead.
            Assert.Equal("success", Post("TeamOfferApply/Add", new Dictionary<string, string> { { "SeoTitle", tag } }));
            int id;
            using (var db = new WebCMSEntities()) id = db.TeamOfferApply.First(m => m.SeoTitle == tag).Id;

            // Rejects first (2), then approves (1). After each audit, AuditResult, TeamApplyStatus
            // and TeamStatus must all hold the same number.
            foreach (var (result, status) in new[] { (2, 2), (1, 1) })
            {
                Assert.Equal("success", Post("TeamOfferApply/Audit", new Dictionary<string, string> { { "Id", id.ToString() }, { "AuditResult", result.ToString() } }));
                using (var db = new WebCMSEntities())
                {
                    var offer = db.TeamOfferApply.First(m => m.Id == id);
                    Assert.Equal((result, status, status), (offer.AuditResult, offer.TeamApplyStatus, offer.TeamStatus));
                }
            }
        }

        [Fact]
        public void TeamConfigNamesOverlineAndSoftDeletes()
        {
            string remark = ProgramFixture.Unique("Cfg");
            Assert.Equal("success", Post("TeamConfig/Add", new Dictionary<string, string> { { "Remark", remark }, { "OverlineStatus", "1" }, { "MaxUserNum", "20" } }));
            // limit=1000 pulls one large page so the new row can be found by its unique Remark
            // without filtering on the server.
            var row = List("TeamConfig/IndexData?limit=1000")["data"].First(r => (string)r["Remark"] == remark);
            // OverlineStatus 1 must be listed by its display text "是" rather than the number.
            Assert.Equal("是", (string)row["OverlineStatusName"]);
            int id = (int)row["Id"];

            // Delete is a soft delete. The row leaves the list, but the database keeps it with
            // Status -1.
            Assert.Equal("success", admin.GetStringAsync("/Admin/TeamConfig/Delete?Id=" + id).Result);
            Assert.DoesNotContain(List("TeamConfig/IndexData?limit=1000")["data"], r => (int)r["Id"] == id);
            using (var db = new WebCMSEntities()) Assert.Equal(-1, db.TeamConfig.First(m => m.Id == id).Status);
        }
    }
}

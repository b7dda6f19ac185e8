/*
 * Exercises the profit object admin screens: first a plain add, list, edit, open and delete round
 * trip, then a rule tree built under one object. The tree test adds a level kind, a level, a
 * floor, a rule and a rule detail. Each child is added with the parent id read back from the
 * database, because the Add endpoints answer only with a status. The test then edits level fields
 * through single-value GETs, copies the object, and checks that SyncRedis writes the tree to Redis
 * keys built from those ids.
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
    public class ProfitObjectScreensTests
    {
        private readonly HttpClient admin;

        public ProfitObjectScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Puts the admin area path in front of the URL and returns the raw body, which the tests
        /// expect to be "success" when the form is accepted.
        /// </summary>
        private string Post(string url, Dictionary<string, string> form)
        {
            return ProgramFixture.Post(admin, "/Admin/" + url, form);
        }

        /// <summary>
        /// Parses a list answer; the tests read its data rows and its count.
        /// </summary>
        private JObject List(string url)
        {
            return JObject.Parse(admin.GetStringAsync("/Admin/" + url).Result);
        }

        [Fact]
        public void ProfitObjectAddsListsEditsAndDeletes()
        {
            string name = ProgramFixture.Unique("Pobj");
            // The list row gives MaxLevel back as a string.
            Assert.Equal("success", Post("ProfitObjects/Add", new Dictionary<string, string> { { "Name", name }, { "MaxLevel", "5" } }));
            var row = List("ProfitObjects/IndexData?Name=" + name)["data"][0];
            Assert.Equal("5", (string)row["MaxLevel"]);
            // The list shows Status as display text, not a number; a new object starts with this
            // text.
            Assert.Equal("关闭", (string)row["Status"]);
            int id = (int)row["Id"];

            Assert.Equal("success", Post("ProfitObjects/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "Name", name }, { "MaxLevel", "6" } }));
            // Open switches the Status text to the other value, which is checked below together
            // with the edited MaxLevel.
            admin.GetStringAsync("/Admin/ProfitObjects/Open?Id=" + id).Wait();
            row = List("ProfitObjects/IndexData?Name=" + name)["data"][0];
            Assert.Equal("6", (string)row["MaxLevel"]);
            Assert.Equal("开启", (string)row["Status"]);

            // Delete answers with a plain "success" body rather than JSON.
            Assert.Equal("success", admin.GetStringAsync("/Admin/ProfitObjects/Delete?Id=" + id).Result);
            // A count of 0 confirms the row is gone from the filtered list.
            Assert.Equal(0, (int)List("ProfitObjects/IndexData?Name=" + name)["count"]);
        }

        [Fact]
        public void RuleTreeIsBuiltCopiedEditedInlineAndSyncedToRedis()
        {
            // Eight hex digits tag every name in the tree, so lookups by name or parent id find
            // only this run's rows.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            Post("ProfitObjects/Add", new Dictionary<string, string> { { "Name", "Src" + tag } });
            int srcId;
            // Ids are read from the database because each child's Add needs its parent's id.
            using (var db = new WebCMSEntities()) srcId = db.ProfitObjects.First(m => m.Name == "Src" + tag).Id;

            Assert.Equal("success", Post("ProfitObjectLevelKinds/Add", new Dictionary<string, string> { { "ObjectId", srcId.ToString() }, { "Name", "K" + tag }, { "IsHelp", "1" }, { "BankCardType", "0" } }));
            int kindId;
            using (var db = new WebCMSEntities()) kindId = db.ProfitObjectLevelKinds.First(m => m.ObjectId == srcId).Id;
            // Level number 3 and the level name are what the pobjlv key and its value carry after
            // SyncRedis.
            Assert.Equal("success", Post("ProfitObjectLevels/Add", new Dictionary<string, string> { { "KindId", kindId.ToString() }, { "LevelNumber", "3" }, { "Name", "L" + tag }, { "Percents", "0.5" } }));
            Assert.Equal("success", Post("ProfitObjectFloors/Add", new Dictionary<string, string> { { "ObjectId", srcId.ToString() }, { "FloorNumber", "1" }, { "Percents", "0.1" } }));
            Assert.Equal("success", Post("ProfitObjectsRule/Add", new Dictionary<string, string> { { "ObjectId", srcId.ToString() }, { "Code", "HelpPolicy" }, { "Name", "R" + tag } }));
            int ruleId;
            using (var db = new WebCMSEntities()) ruleId = db.ProfitObjectsRule.First(m => m.ObjectId == srcId).Id;
            Assert.Equal("success", Post("ProfitObjectsRuleDetails/Add", new Dictionary<string, string> { { "RuleId", ruleId.ToString() }, { "Code", "Days" }, { "DataValue", "30" }, { "Name", "D" + tag } }));

            int levelId;
            using (var db = new WebCMSEntities()) levelId = db.ProfitObjectLevels.First(m => m.KindId == kindId).Id;
            // Each of these GETs sets one field of the level inline; the values are checked after
            // the copy below.
            admin.GetStringAsync("/Admin/ProfitObjectLevels/Percents?Id=" + levelId + "&Percents=0.7").Wait();
            admin.GetStringAsync("/Admin/ProfitObjectLevels/AddProfitVal?Id=" + levelId + "&AddProfitVal=2.5").Wait();
            admin.GetStringAsync("/Admin/ProfitObjectLevels/LevelDiff?Id=" + levelId + "&LevelDiff=4").Wait();

            // a new object copied from the first gets its own kind (with its levels) and floors
            Post("ProfitObjects/Add", new Dictionary<string, string> { { "Name", "Copy" + tag }, { "CopyId", srcId.ToString() } });
            using (var db = new WebCMSEntities())
            {
                var level = db.ProfitObjectLevels.First(m => m.Id == levelId);
                // All three inline edits were saved: Percents 0.7, AddProfitVal 2.5 and LevelDiff
                // 4, the last stored as an unsigned long.
                Assert.Equal((0.7m, 2.5m, 4UL), (level.Percents, level.AddProfitVal, level.LevelDiff));
                int copyId = db.ProfitObjects.First(m => m.Name == "Copy" + tag).Id;
                var kind = db.ProfitObjectLevelKinds.Single(m => m.ObjectId == copyId);
                Assert.Equal("L" + tag, db.ProfitObjectLevels.Single(m => m.KindId == kind.Id).Name);
                Assert.Equal(1, db.ProfitObjectFloors.Count(m => m.ObjectId == copyId));
                // The source kind still has exactly one level, so the copy made new rows instead
                // of moving the old ones.
                Assert.Equal(1, db.ProfitObjectLevels.Count(m => m.KindId == kindId));
            }

            Assert.Equal("success", admin.GetStringAsync("/Admin/ProfitObjects/SyncRedis").Result);
            // Rule details are stored under the object id, the rule code and the detail code, here
            // giving "30" for Days.
            Assert.Equal("30", RedisDbconn.Instance.Get<string>("pobjrule:" + srcId + ":HelpPolicy:Days"));
            // The source object's kind id can be read back as an int.
            Assert.Equal(kindId, RedisDbconn.Instance.Get<int>("pobjlv:kid:" + srcId + ":1:0"));
            // Each level is stored under its kind id and level number, here 3, and comes back with
            // its name.
            Assert.Equal("L" + tag, RedisDbconn.Instance.Get<ProfitObjectLevels>("pobjlv" + kindId + ":3").Name);
            // A floor only has to exist, keyed by object id and floor number.
            Assert.True(RedisDbconn.Instance.Exists("pobjfl" + srcId + ":1"));
        }
    }
}

/*
 * Each test writes its rows straight into the databases through Add, which chooses the bs context
 * for types in MySystem.BsModels and the main context otherwise, and marks them with an upper-case
 * eight-character tag so searches find only them. Screen actions are reached through Get and Post
 * with the admin client. Worker tests instead push serialized rows onto a Redis list, push a job
 * message onto ReceiveTaskService, and then read the database back inside ProgramFixture.Until.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using MySystem.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// Slips found in the screens and workers, each through the action that showed it.
    /// </summary>
    [Collection("program")]
    public class SlipTests
    {
        private readonly ProgramFixture program;
        private readonly HttpClient admin;
        /// <summary>
        /// Upper case lets a test lower-case the tag to build a value that differs from it in case
        /// alone.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

        public SlipTests(ProgramFixture program)
        {
            this.program = program;
            admin = program.Admin();
        }

        /// <summary>
        /// Saves one row in its own context and returns it, with any key the database generated
        /// filled in by EF Core; the context is chosen from the row's runtime type, so callers may
        /// pass a row typed as object, as DrainUpdatesTheRowThatExists does.
        /// </summary>
        private static T Add<T>(T row) where T : class
        {
            using Microsoft.EntityFrameworkCore.DbContext db = row.GetType().Namespace == "MySystem.BsModels" ? new MySystem.BsModels.WebCMSEntities() : new WebCMSEntities();
            db.Add(row);
            db.SaveChanges();
            return row;
        }

        private string Get(string url)
        {
            return admin.GetStringAsync("/Admin/" + url).Result;
        }

        /// <summary>
        /// Reads the arguments as name and value in turn: ("Id", "5", "Name", "C") gives Id=5 and
        /// Name=C; a repeated name keeps its last value, and an odd count throws on the missing
        /// value.
        /// </summary>
        private string Post(string url, params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return ProgramFixture.Post(admin, "/Admin/" + url, form);
        }

        [Fact]
        public void ProductKeysEditShowsAndSavesTheRowItIsGiven()
        {
            // A first row is added so the edit page has more than one row to pick from and must
            // show the one whose Id it is given.
            Add(new ProductKeys { Name = "A" + tag });
            var second = Add(new ProductKeys { Name = "B" + tag });
            Assert.Contains("value=\"B" + tag + "\"", Get("ProductKeys/Edit?Id=" + second.Id));

            // Saving must write both Name and ProductIds to that row, read back together as a
            // pair.
            Assert.Equal("success", Post("ProductKeys/Edit", "Id", second.Id.ToString(), "Name", "C" + tag, "ProductIds", "1,2"));
            using var db = new WebCMSEntities();
            Assert.Equal(("C" + tag, "1,2"), db.ProductKeys.Where(m => m.Id == second.Id).Select(m => new ValueTuple<string, string>(m.Name, m.ProductIds)).First());
        }

        [Fact]
        public void ExportsReadTheColumnsTheySelect()
        {
            // The export must return the single tagged row with Status 1 shown through StatusName
            // as display text.
            Add(new MerchantDepositReturns { AlipayAccountNo = "AL" + tag, Status = 1 });
            Assert.Equal("正常", (string)JObject.Parse(Get("MerchantDepositReturns/ExportExcel?AlipayAccountNo=AL" + tag))["Obj"].Single()["StatusName"]);

            // The store gets a StoreForCode row tying its number to its Id; the summary, searched
            // by StoreNo, must come back with its date written as 2026-03-04.
            var store = Add(new StoreHouse { StoreNo = "ST" + tag });
            Add(new StoreForCode { Code = store.StoreNo, StoreId = store.Id });
            Add(new StoreMallOrderSummary { StoreId = store.Id, BrandId = 1, CreateDate = new DateTime(2026, 3, 4) });
            Assert.Equal("2026-03-04", (string)JObject.Parse(Get("StoreMallOrderSummary/ExportExcel?StoreNo=" + store.StoreNo))["Obj"].Single()["CreateDate"]);

            // UserIdentity lives in the cash database, which Add does not know, so it is saved
            // through that context directly.
            using (var cash = new MySystem.CashModels.WebCMSEntities())
            {
                cash.UserIdentity.Add(new MySystem.CashModels.UserIdentity { BuddyNo = "BD" + tag, CheckStatus = 2 });
                cash.SaveChanges();
            }
            // CheckStatus 2 must be exported as its display text rather than the number.
            Assert.Equal("签约成功", (string)JObject.Parse(Get("UserIdentity/ExportExcel?BuddyNo=BD" + tag))["Obj"].Single()["CheckStatus"]);
        }

        [Theory]
        [InlineData("IndexData")]
        [InlineData("ListData")]
        public void PosMerchantInfoIsFoundByItsIdCardNumber(string action)
        {
            // Both list actions must filter by MerIdcardNo; the tagged number matches exactly one
            // row, whose Id must be the one added.
            var merchant = Add(new PosMerchantInfo { MerIdcardNo = "ID" + tag, MerchantName = "N" + tag });
            Assert.Equal(merchant.Id, (int)JObject.Parse(Get("PosMerchantInfo/" + action + "?MerIdcardNo=ID" + tag))["data"].Single()["Id"]);
        }

        /// <summary>
        /// A browser logged in through MerchantManage/Login as a new merchant named N + tag.
        /// </summary>
        private (HttpClient, Merchants) MerchantLogin()
        {
            // The stored password is the MD532 hash of the plain one, while the login form posts
            // the plain one.
            var merchant = Add(new Merchants { UserName = "m" + tag, LoginPwd = Library.function.MD532("pw" + tag), Name = "N" + tag });
            var browser = program.Browser();
            // The code is drawn for this same browser, since a login accepts only the code drawn
            // for its own browser.
            string code = ProgramFixture.CheckCode(browser);
            Assert.Equal("success", ProgramFixture.Post(browser, "/Admin/MerchantManage/Login", new Dictionary<string, string> { { "UserName", "m" + tag }, { "Pwd", "pw" + tag }, { "CheckCode", code } }));
            return (browser, merchant);
        }

        [Fact]
        public void MerchantQuitEndsTheMerchantsSession()
        {
            var (browser, _) = MerchantLogin();
            Assert.Contains("N" + tag, browser.GetStringAsync("/Admin/MerchantManage/AdminInfo").Result);

            // After Quit, Index answers with a redirect and AdminInfo no longer shows the
            // merchant's name, so the merchant's login is gone from that browser.
            browser.GetAsync("/Admin/MerchantManage/Quit").Wait();
            Assert.Equal(HttpStatusCode.Redirect, browser.GetAsync("/Admin/MerchantManage/Index").Result.StatusCode);
            Assert.DoesNotContain("N" + tag, browser.GetStringAsync("/Admin/MerchantManage/AdminInfo").Result);
        }

        [Fact]
        public void MerchantProfileIsSavedOnlyFromItsOwnForm()
        {
            var (browser, merchant) = MerchantLogin();
            // A GET and a POST without the antiforgery token must both fail; only the token
            // scraped from the hidden __RequestVerificationToken field of AdminInfo lets the save
            // through.
            Assert.NotEqual(HttpStatusCode.OK, browser.GetAsync("/Admin/MerchantManage/AdminInfoPost?Name=G" + tag).Result.StatusCode);
            Assert.NotEqual(HttpStatusCode.OK, browser.PostAsync("/Admin/MerchantManage/AdminInfoPost", new FormUrlEncodedContent(new Dictionary<string, string> { { "Name", "P" + tag } })).Result.StatusCode);
            string token = System.Text.RegularExpressions.Regex.Match(browser.GetStringAsync("/Admin/MerchantManage/AdminInfo").Result, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            Assert.Equal("success", ProgramFixture.Post(browser, "/Admin/MerchantManage/AdminInfoPost", new Dictionary<string, string> { { "__RequestVerificationToken", token }, { "Name", "F" + tag } }));
            using var db = new WebCMSEntities();
            Assert.Equal("F" + tag, db.Merchants.Single(m => m.Id == merchant.Id).Name);
        }

        [Fact]
        public void ProfitObjectLevelKindsDeleteRemovesEveryLevelOfTheKind()
        {
            // Two levels are added so the delete must remove every level of the kind, not just
            // one.
            var kind = Add(new ProfitObjectLevelKinds { Name = "K" + tag });
            Add(new ProfitObjectLevels { KindId = kind.Id, LevelNumber = 1 });
            Add(new ProfitObjectLevels { KindId = kind.Id, LevelNumber = 2 });
            Assert.Equal("success", Post("ProfitObjectLevelKinds/Delete", "Id", kind.Id.ToString()));
            using var db = new WebCMSEntities();
            Assert.False(db.ProfitObjectLevels.Any(m => m.KindId == kind.Id));
        }

        [Theory]
        [InlineData("CheckMachineDo")]
        [InlineData("CheckMachine2Do")]
        public void CheckMachineBindsTheMerchantItMakesFromTheSpRecords(string action)
        {
            // The Sp database holds a bind record and a merchant for the machine's SN; the action
            // must turn them into a bound merchant, which SeeSnDetailDo then reports by number and
            // name.
            var maker = Add(new Users { MakerCode = "K" + tag });
            var pos = Add(new PosMachinesTwo { PosSn = "SN" + tag, BrandId = 1 });
            using (var sp = new MySystem.SpModels.WebCMSEntities())
            {
                sp.BindRecord.Add(new MySystem.SpModels.BindRecord { MerSnNo = pos.PosSn, MerNo = "MER" + tag, CreateTime = DateTime.Now });
                sp.Merchants.Add(new MySystem.SpModels.Merchants { MerNo = "MER" + tag, SnNo = pos.PosSn, ProductType = "1", MerName = "N" + tag });
                sp.SaveChanges();
            }
            Assert.Equal("success", Post("SysTools/" + action, "MakerCode", maker.MakerCode, "PosSn", pos.PosSn));
            Assert.Contains("商户编号：MER" + tag + "，商户姓名：N" + tag, Post("SysTools/SeeSnDetailDo", "PosSn", pos.PosSn));
        }

        [Theory]
        [InlineData("Users", "Pop:Users", "SeoTitle")]
        [InlineData("UserAddress", "Pop:UserAddress", "SeoTitle")]
        [InlineData("TeamApply", "Pop:TeamApply", "SeoTitle")]
        [InlineData("TeamOfferApply", "Pop:TeamOfferApply", "SeoTitle")]
        [InlineData("Products", "Pop:Products", "SeoTitle")]
        [InlineData("Consumers", "Pop:Consumers", "SeoTitle")]
        [InlineData("OrderProduct", "Pop:OrderProduct", "SeoTitle")]
        [InlineData("PosMachines", "Pop:PosMachines", "SeoTitle")]
        [InlineData("ConsumerOrders", "Pop:ConsumerOrders", "SeoTitle")]
        [InlineData("ConsumerOpenIds", "Pop:ConsumerOpenIds", "ConsumerId")]
        [InlineData("Orders", "Pop:Orders", "SeoTitle")]
        [InlineData("MachineApply", "Pop:MachineApply", "SeoTitle")]
        [InlineData("MerchantParamSet", "Pop:MerchantParamSet", "SeoTitle")]
        [InlineData("MsgPersonal", "MsgPersonalQueue", "SeoTitle")]
        [InlineData("MsgPlacardRead", "Pop:MsgPlacardRead", "SeoTitle")]
        public void DrainUpdatesTheRowThatExists(string table, string queue, string column)
        {
            // The placard receipts are kept in the bs database, where their screen lists them.
            var type = typeof(Users).Assembly.GetType("MySystem.Models." + table) ?? typeof(Users).Assembly.GetType("MySystem.BsModels." + table);
            // ConsumerOpenIds is keyed by its string OpenId, every other table in the data by Id.
            var key = type.GetProperty(table == "ConsumerOpenIds" ? "OpenId" : "Id");
            var row = Activator.CreateInstance(type);
            // A string key is filled in before saving; an integer Id is left unset.
            if (key.PropertyType == typeof(string)) key.SetValue(row, "O" + tag);
            Add(row);
            // ConsumerOpenIds is checked through ConsumerId with a random int from 1 to
            // int.MaxValue - 1; every other table gets the tagged string in SeoTitle.
            object changed = column == "ConsumerId" ? new Random().Next(1, int.MaxValue) : "S" + tag;
            // The change is made on the in-memory row after saving, so the database still holds
            // the old value until the worker applies the queued copy.
            type.GetProperty(column).SetValue(row, changed);
            // The whole row, key included, goes on the table's list, and a job message with the
            // table's Sycn order string goes on ReceiveTaskService.
            RedisDbconn.Instance.AddList(queue, JsonConvert.SerializeObject(row));
            RedisDbconn.Instance.AddList("ReceiveTaskService", JsonConvert.SerializeObject(new JobMqMsg { OrderString = "Ap:" + table + ":Sycn" }));

            // The callback returns the stored row once its column equals the changed value and
            // null before that; Equals compares the boxed int or string by value.
            Assert.NotNull(ProgramFixture.Until(() =>
            {
                using Microsoft.EntityFrameworkCore.DbContext db = type.Namespace == "MySystem.BsModels" ? new MySystem.BsModels.WebCMSEntities() : new WebCMSEntities();
                var stored = db.Find(type, key.GetValue(row));
                return Equals(type.GetProperty(column).GetValue(stored), changed) ? stored : null;
            }));
        }

        [Fact]
        public void DrainSavesTheItemsThatFollowABatchThatFailed()
        {
            // two OpenIds that differ in case alone are one key to the database, so the first batch of 20 fails
            var items = new[] { "o" + tag.ToLower(), "O" + tag }.Concat(Enumerable.Range(2, 19).Select(i => "P" + tag + i)).Append("L" + tag).Select(id => JsonConvert.SerializeObject(new ConsumerOpenIds { OpenId = id })).ToArray();
            // All 22 items are pushed at once: the case clash sits in items 1 and 2 inside the
            // first 20, and L + tag is item 22, in the batch after.
            RedisDbconn.Instance.AddList("Pop:ConsumerOpenIds", items);
            RedisDbconn.Instance.AddList("ReceiveTaskService", JsonConvert.SerializeObject(new JobMqMsg { OrderString = "Ap:ConsumerOpenIds:Sycn" }));
            // Finding L + tag stored shows the items after the failed batch were still saved.
            Assert.NotNull(ProgramFixture.Until(() =>
            {
                using var db = new WebCMSEntities();
                return db.ConsumerOpenIds.FirstOrDefault(m => m.OpenId == "L" + tag);
            }));
        }
    }
}

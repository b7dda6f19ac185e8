/*
 * Drives the admin add, edit and special screens over HTTP the way a browser does. Form fetches a
 * page and scrapes each named input and its value into a dictionary. The test then overwrites a
 * few fields, and Post sends the whole dictionary back to the action. Each test first seeds rows
 * directly through an entity context. It then checks the action's answer string, which is
 * "success" on the accepted path, and rereads the database to see what was stored. Both helpers
 * prefix every url with /Admin/ and use the fixture's admin client, so they share its session.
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
    /// The shared add and edit form and the special screens, posted as the browser posts them: the page's inputs with their values.
    /// </summary>
    [Collection("program")]
    public class FormTests
    {
        /// <summary>
        /// Kept so a test can ask the fixture for a separate browser client, which does not carry
        /// the admin client's session.
        /// </summary>
        private readonly ProgramFixture program;
        private readonly HttpClient admin;

        public FormTests(ProgramFixture program)
        {
            this.program = program;
            admin = program.Admin();
        }

        /// <summary>
        /// Opens a form page and gives the named inputs with the values it holds.
        /// </summary>
        private Dictionary<string, string> Form(string url)
        {
            string page = admin.GetStringAsync("/Admin/" + url).Result;
            // Matches every input tag whose name is made of word characters. Inputs sharing one
            // name are grouped and the first one's value is kept, so ToDictionary never meets a
            // duplicate key. A tag with no value attribute maps to an empty string, because the
            // failed Match yields an empty group. Entities such as &amp; are decoded back to &.
            // Selects, textareas and names containing other characters are not collected, so a
            // test must add those fields by hand.
            return Regex.Matches(page, "<input[^>]*\\bname=\"(\\w+)\"[^>]*>").GroupBy(m => m.Groups[1].Value)
                .ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(Regex.Match(g.First().Value, "value=\"([^\"]*)\"").Groups[1].Value));
        }

        private string Post(string url, Dictionary<string, string> form)
        {
            return ProgramFixture.Post(admin, "/Admin/" + url, form);
        }

        [Fact]
        public void ActionParametersGetInputs()
        {
            // Unique prefixes keep these maker codes from matching rows left by other tests
            // sharing the database.
            string code = ProgramFixture.Unique("M"), code2 = ProgramFixture.Unique("M");
            int userId, userId2;
            using (var db = new WebCMSEntities())
            {
                var user = db.Users.Add(new Users { MakerCode = code }).Entity;
                var user2 = db.Users.Add(new Users { MakerCode = code2 }).Entity;
                // Ids are read only after SaveChanges, when the database has assigned them, and
                // the UserForMakerCode link needs userId, so it goes in a second save.
                db.SaveChanges();
                userId = user.Id; userId2 = user2.Id;
                db.UserForMakerCode.Add(new UserForMakerCode { MakerCode = code, UserId = userId });
                db.SaveChanges();
            }
            // The right=1 flag is sent only on the GET that renders the page; the post goes to the
            // bare action path.
            var form = Form("UserRankWhite/Add?right=1");
            form["MakerCode"] = code;
            form["Rank"] = "3";
            Assert.Equal("success", Post("UserRankWhite/Add", form));

            // StoreHouseAmountPromiss Add binds no entity: its parameters are the whole form.
            form = Form("StoreHouseAmountPromiss/Add?right=1");
            // Sorting the keys makes the check independent of input order on the page, while still
            // requiring exactly these four inputs and no others.
            Assert.Equal(new[] { "FromUserId", "PromissAmount", "SeoDescription", "ToUserId" }, form.Keys.OrderBy(k => k));
            // The user-id fields are given maker codes; the check below expects them stored as
            // userId and userId2, so the action must resolve each code to its user.
            form["FromUserId"] = code;
            form["ToUserId"] = code2;
            form["PromissAmount"] = "500";
            Assert.Equal("success", Post("StoreHouseAmountPromiss/Add", form));
            using (var db = new WebCMSEntities())
            {
                Assert.Equal(3, db.UserRankWhite.Single(m => m.UserId == userId).Rank);
                // Pairing ToUserId with PromissAmount in one tuple checks both in one comparison,
                // and Single also fails if the post stored zero rows or more than one.
                Assert.Equal((userId2, 500m), db.StoreHouseAmountPromiss.Where(m => m.FromUserId == userId).Select(m => ValueTuple.Create(m.ToUserId, m.PromissAmount)).Single());
            }
        }

        [Fact]
        public void EditKeepsStatus()
        {
            int id;
            using (var db = new WebCMSEntities())
            {
                // A random UserId in 1000000..8999999 keeps this row apart from other tests' rows.
                // Status 1 is set only here, so the reread shows whether Edit carried it through.
                var white = db.UserRankWhite.Add(new UserRankWhite { UserId = new Random().Next(1000000, 9000000), Rank = 2, Status = 1 }).Entity;
                db.SaveChanges();
                id = white.Id;
            }
            // The scraped edit page holds the row's current values, including Id, so posting it
            // back with only Rank changed must leave every other field as it was.
            var form = Form("UserRankWhite/Edit?right=1&Id=" + id);
            form["Rank"] = "4";
            Assert.Equal("success", Post("UserRankWhite/Edit", form));
            using (var db = new WebCMSEntities())
            {
                var white = db.UserRankWhite.Single(m => m.Id == id);
                Assert.Equal((4, 1), (white.Rank, white.Status));
            }
        }

        [Fact]
        public void SysAdminEditWithoutPasswordKeepsTheLogin()
        {
            string name = ProgramFixture.Unique("a"), password = ProgramFixture.Unique("p");
            var form = Form("SysAdmin/Add?right=1");
            form["AdminName"] = name;
            form["Password"] = password;
            form["Role"] = "1";
            Assert.Equal("success", Post("SysAdmin/Add", form));
            int id;
            // Admins live in the BsModels context, a separate WebCMSEntities from the
            // MySystem.Models one used elsewhere in this class.
            using (var bsdb = new MySystem.BsModels.WebCMSEntities()) { id = bsdb.SysAdmin.Single(m => m.AdminName == name).Id; }

            form = Form("SysAdmin/Edit?right=1&Id=" + id);
            // The edit page renders Password empty, so the post below sends an empty password
            // along with the new RealName.
            Assert.Equal("", form["Password"]);
            form["RealName"] = "R" + name;
            Assert.Equal("success", Post("SysAdmin/Edit", form));
            // The login runs in a separate browser client so that it proves the unchanged password
            // works on its own, not through the admin client's session. CheckCode is fetched in
            // that same client first, because the login post needs it.
            var browser = program.Browser();
            string check = ProgramFixture.CheckCode(browser);
            Assert.Equal("success", ProgramFixture.Post(browser, "/Admin/Home/Login", new Dictionary<string, string> { { "UserName", name }, { "Pwd", password }, { "CheckCode", check } }));
        }

        [Fact]
        public void ColAddsUnderItsParentAndEdits()
        {
            string name = ProgramFixture.Unique("c");
            // Opening Add with PColId=001 places the new column under 001; the check below expects
            // its ColId to be 001 followed by three digits.
            var form = Form("Col/Add?right=1&PColId=001");
            form["ColName"] = name;
            form["ColEnName"] = name;
            Assert.Equal("success", Post("Col/Add", form));
            MySystem.BsModels.Col parent;
            using (var bsdb = new MySystem.BsModels.WebCMSEntities()) { parent = bsdb.Col.Single(m => m.ColEnName == name); }
            Assert.Matches("^001\\d{3}$", parent.ColId);

            form = Form("Col/Add?right=1&PColId=" + parent.ColId);
            form["ColName"] = name + "x";
            form["ColEnName"] = name + "x";
            Assert.Equal("success", Post("Col/Add", form));
            string childId;
            using (var bsdb = new MySystem.BsModels.WebCMSEntities())
            {
                var child = bsdb.Col.Single(m => m.ColEnName == name + "x");
                // The first child of a parent gets the parent's ColId with 001 appended, for
                // example 001005 becomes 001005001. Its ParentId is the parent's numeric Id, not
                // its ColId.
                Assert.Equal((parent.ColId + "001", parent.Id), (child.ColId, child.ParentId));
                childId = child.ColId;
            }

            // Edit is opened by the child's ColId together with its parent's ColId.
            form = Form("Col/Edit?right=1&ColId=" + childId + "&PColId=" + parent.ColId);
            form["ColName"] = name + "y";
            Assert.Equal("success", Post("Col/Edit", form));
            using (var bsdb = new MySystem.BsModels.WebCMSEntities())
            {
                // The row is found again by the unchanged ColEnName; the edit must rename ColName
                // and keep ColId.
                var child = bsdb.Col.Single(m => m.ColEnName == name + "x");
                Assert.Equal((childId, name + "y"), (child.ColId, child.ColName));
            }
        }

        [Fact]
        public void ProductNormEditPostsTheProductsItemsToEditPost()
        {
            int merchant = new Random().Next(100000, 900000), productId, normId;
            // NormJson stores the item list and the detail list joined by the #cut# marker. The
            // page is expected to write each part back out literally.
            string items = "[{\"name\":\"Color\",\"vallist\":[{\"name\":\"Red\"}]}]";
            string detail = "[{\"title\":[{\"name\":\"Red\"}],\"price\":\"9\",\"integral\":\"0\",\"userprice\":\"8\",\"userintegral\":\"0\",\"stock\":\"5\",\"code\":\"c\",\"costprice\":\"1\",\"limitcount\":\"0\"}]";
            using (var db = new WebCMSEntities())
            {
                var product = db.Products.Add(new Products { ProductName = ProgramFixture.Unique("P"), MerchantId = merchant, NormJson = items + "#cut#" + detail }).Entity;
                db.SaveChanges();
                var norm = db.ProductNorm.Add(new ProductNorm { ProductId = product.Id, MerchantId = merchant, ColName = "Red" }).Entity;
                db.SaveChanges();
                productId = product.Id; normId = norm.Id;
            }
            // The list opens the row with its own Id and MerchantId, the Edit GET's parameters.
            string page = admin.GetStringAsync("/Admin/ProductNorm/Edit?right=1&Id=" + normId + "&MerchantId=" + merchant).Result;
            Assert.Contains("$.each(" + items + ", function", page);
            Assert.Contains("$.each(" + detail + ", function", page);
            // Captures the action name, Id and MerchantId from the page's postAnswer call. The Id
            // it posts is the product's Id, not the ProductNorm row's Id the page was opened with.
            var post = Regex.Match(page, "postAnswer\\('(\\w+)', \\{ Id: '(\\d+)', MerchantId: '(\\d+)'");
            Assert.Equal(("EditPost", productId.ToString(), merchant.ToString()), (post.Groups[1].Value, post.Groups[2].Value, post.Groups[3].Value));

            // The form is built by hand because the page assembles ItemList and DetailList in
            // script rather than in named inputs.
            var form = new Dictionary<string, string> { { "Id", post.Groups[2].Value }, { "MerchantId", post.Groups[3].Value }, { "ItemList", items }, { "DetailList", detail } };
            Assert.Equal("success", Post("ProductNorm/" + post.Groups[1].Value, form));
            using (var db = new WebCMSEntities())
            {
                Assert.Equal(2, db.ProductNormItem.Count(m => m.ProductId == productId));
                // Stock 5 and price 9 come from the single entry in the detail JSON. Single also
                // requires exactly one ProductNorm row for the product after the post.
                Assert.Equal((5, 9m), db.ProductNorm.Where(m => m.ProductId == productId).Select(m => ValueTuple.Create(m.Stock, m.Price)).Single());
            }
        }

        [Fact]
        public void SendOffersTheErpCompanysAndTheListNamesTheChosenOne()
        {
            string sn = ProgramFixture.Unique("SN"), erp = ProgramFixture.Unique("E");
            int orderId, erpId, lineId;
            using (var db = new WebCMSEntities())
            {
                var company = db.ErpCompanys.Add(new ErpCompanys { Name = erp }).Entity;
                var order = db.Orders.Add(new Orders { OrderNo = sn, PayStatus = 1 }).Entity;
                db.SaveChanges();
                var line = db.OrderProduct.Add(new OrderProduct { OrderId = order.Id, ProductName = "p", ProductCount = 1 }).Entity;
                db.SaveChanges();
                orderId = order.Id; erpId = company.Id; lineId = line.Id;
            }
            string page = admin.GetStringAsync("/Admin/Orders/Send?right=1&Id=" + orderId).Result;
            // Without RegexOptions.Singleline the .* does not cross line breaks, so the select tag
            // and the company's option must share a line of the page.
            Assert.Matches("<select name=\"ErpName\">.*<option value=\"" + erpId + "\">" + erp + "</option>", page);

            var form = Form("Orders/Send?right=1&Id=" + orderId);
            form["ErpName"] = erpId.ToString();
            form["ErpCode"] = "E9";
            // IdList, StoreIdList and SnNosList are # terminated lists holding one entry each, all
            // for the single order line.
            form["IdList"] = lineId + "#";
            form["StoreIdList"] = "0#";
            form["SnNosList"] = sn + "#";
            Assert.Equal("success", Post("Orders/Send", form));
            // %23 is the URL-encoded #, so the SnNos filter is sent in the same # terminated form.
            // Single requires exactly one matching row.
            var row = JObject.Parse(admin.GetStringAsync("/Admin/Orders/IndexData?SnNos=" + sn + "%23").Result)["data"].Single();
            Assert.Equal(erp, (string)row["ErpName"]);
        }
    }
}

/*
 * Drives the product admin screens over HTTP as the admin logged in through the shared fixture.
 * Results are checked in the JSON the screens return and, where needed, directly in the database
 * through WebCMSEntities. Each test writes names made unique by ProgramFixture.Unique, or uses a
 * random merchant id, and filters lists by that value, so rows left by other tests or runs do not
 * match. The norm item test follows one row through add, lookup, open, sort, edit, export and
 * delete, and each step reads back the state the previous step left.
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
    public class ProductScreensTests
    {
        /// <summary>
        /// Client logged in once per instance of the class; its cookie session carries the admin
        /// login to every request below.
        /// </summary>
        private readonly HttpClient admin;

        public ProductScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Fetches the URL synchronously and parses the body as JSON; a body that is not JSON makes
        /// JToken.Parse throw, which fails the test.
        /// </summary>
        private JToken Get(string url)
        {
            return JToken.Parse(admin.GetStringAsync(url).Result);
        }

        [Theory]
        [InlineData("KqProductBrand"), InlineData("KqProductOrgs"), InlineData("KqProductRuleSet"), InlineData("ProductComment"), InlineData("ProductFareAreas")]
        [InlineData("ProductFareTemp"), InlineData("ProductNorm"), InlineData("ProductNormTemp")]
        public void ListsAndExportsAnswer(string controller)
        {
            // IndexData reports success with code 0, while ExportExcel reports it with Status "1"
            // as a string, so the two checks read different fields of different types.
            Assert.Equal(0, (int)Get("/Admin/" + controller + "/IndexData")["code"]);
            Assert.Equal("1", (string)Get("/Admin/" + controller + "/ExportExcel")["Status"]);
        }

        [Fact]
        public void NormItemIsAddedFoundClosedSortedEditedAndDeleted()
        {
            string name = ProgramFixture.Unique("Norm");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/ProductNormItem/Add", new Dictionary<string, string> { { "ColName", name } }));
            // Single fails if the unique name matched no row or more than one, so it also checks
            // that Add created exactly one row.
            var row = Get("/Admin/ProductNormItem/IndexData?ColName=" + name)["data"].Single();
            string id = (string)row["Id"];
            Assert.NotEqual("", (string)row["CreateDate"]);

            // Open and Sort are plain GETs whose bodies are ignored; their effect is checked by
            // reading the row again, where Status becomes 1 and Sort takes the 4 sent in the
            // query.
            admin.GetStringAsync("/Admin/ProductNormItem/Open?Id=" + id).Wait();
            admin.GetStringAsync("/Admin/ProductNormItem/Sort?Id=" + id + "&Sort=4").Wait();
            row = Get("/Admin/ProductNormItem/IndexData?ColName=" + name)["data"].Single();
            Assert.Equal(1, (int)row["Status"]);
            Assert.Equal(4, (int)row["Sort"]);

            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/ProductNormItem/Edit", new Dictionary<string, string> { { "Id", id }, { "ColName", name + "x" } }));
            // Filtering by the old name still finds the renamed row (name plus x), so the export
            // filter matches on part of the column rather than the whole value.
            Assert.Contains(Get("/Admin/ProductNormItem/ExportExcel?ColName=" + name)["Obj"], r => (string)r["ColName"] == name + "x");
            admin.GetStringAsync("/Admin/ProductNormItem/Delete?Id=" + id).Wait();
            // After Delete, the same filter returns an empty data array.
            Assert.Empty(Get("/Admin/ProductNormItem/IndexData?ColName=" + name)["data"]);
        }

        [Fact]
        public void BrandListIsCachedOnAdd()
        {
            string name = ProgramFixture.Unique("Brand");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/KqProducts/Add", new Dictionary<string, string> { { "Name", name } }));
            Assert.Single(Get("/Admin/KqProducts/IndexData?Name=" + name)["data"]);
            // Add also writes the brand to the KqProductList list in Redis; entries 1 to 1000 of
            // that list are searched for the new name.
            Assert.Contains(RedisDbconn.Instance.GetList<KqProducts>("KqProductList", 1, 1000), b => b.Name == name);
        }

        [Fact]
        public void NormEditBuildsCombinationsAndDropsTheUnsent()
        {
            // A random six-digit merchant id keeps this test's products and fare templates apart
            // from those of other tests.
            int merchant = new Random().Next(100000, 900000);
            int productId, fareId;
            using (var db = new WebCMSEntities())
            {
                // The product and the fare templates are inserted straight into the database,
                // because only EditPost and the lookups are under test; ColId is built from the
                // merchant id so that GetProductByCol can find the product later.
                var product = db.Products.Add(new Products { ProductName = ProgramFixture.Unique("P"), ColId = "c" + merchant, MerchantId = merchant }).Entity;
                var fare = db.ProductFareTemp.Add(new ProductFareTemp { MerchantId = merchant, Sort = 5, Name = "fare" }).Entity;
                // The second template has the lower Sort, yet the GetTemplate check below expects
                // "fare" before "fare2", so that list is not ordered by ascending Sort.
                db.ProductFareTemp.Add(new ProductFareTemp { MerchantId = merchant, Sort = 1, Name = "fare2" });
                db.SaveChanges();
                productId = product.Id; fareId = fare.Id;
            }
            // One spec, Color, with two values; each DetailList entry names one combination
            // through its title list and carries price, stock and the other fields as strings.
            string items = "[{\"name\":\"Color\",\"vallist\":[{\"name\":\"Red\"},{\"name\":\"Blue\"}]}]";
            string detail = "{\"title\":[{\"name\":\"NAME\"}],\"price\":\"9.5\",\"integral\":\"0\",\"userprice\":\"9\",\"userintegral\":\"0\",\"stock\":\"STOCK\",\"code\":\"c\",\"costprice\":\"1\",\"limitcount\":\"0\"}";
            // Two combinations: Red with stock 3 and Blue with stock 4.
            string both = "[" + detail.Replace("NAME", "Red").Replace("STOCK", "3") + "," + detail.Replace("NAME", "Blue").Replace("STOCK", "4") + "]";
            var form = new Dictionary<string, string> { { "Id", productId.ToString() }, { "MerchantId", merchant.ToString() }, { "ItemList", items }, { "DetailList", both } };
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/ProductNorm/EditPost", form));
            // The second post sends only Red, now with stock 7, and leaves Blue out.
            form["DetailList"] = "[" + detail.Replace("NAME", "Red").Replace("STOCK", "7") + "]";
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/ProductNorm/EditPost", form));
            using (var db = new WebCMSEntities())
            {
                // Single proves that Blue's combination was removed, leaving only Red with the
                // later stock of 7 and the price of 9.5 from the detail.
                var norm = db.ProductNorm.Single(m => m.ProductId == productId);
                Assert.Equal(("Red", 7, 9.5m), (norm.ColName, norm.Stock, norm.Price));
                // The product's NormIds holds the id of the one combination that remains.
                Assert.Equal(norm.Id.ToString(), db.Products.Single(m => m.Id == productId).NormIds);
                // Three ProductNormItem rows stay tied to the product after both posts.
                Assert.Equal(3, db.ProductNormItem.Count(m => m.ProductId == productId));
            }

            Assert.Equal(new[] { "fare", "fare2" }, Get("/Admin/ProductFareTemp/GetTemplate?MerchantId=" + merchant).Select(t => (string)t["Name"]));
            // GetProductByCol finds the product by the ColId and merchant set at the start and
            // returns its id in value.
            var byCol = Get("/Admin/Products/GetProductByCol?ColIds=c" + merchant + "&MerchantIds=" + merchant).Single();
            Assert.Equal(productId, (int)byCol["value"]);
        }
    }
}

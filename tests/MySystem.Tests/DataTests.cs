/*
 * Checks that MysqlDbconn.GetPageList reads pages from the database on the first call and then
 * serves them from Redis under "PageUpdateInfo:{kind}", so rows added later are not seen.
 */
using System;
using System.Linq;
using MySystem.Models;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class DataTests
    {
        public DataTests(ProgramFixture program)
        {
            program.Browser();
        }

        [Fact]
        public void PageListComesFromTheDatabaseThenFromItsCache()
        {
            string kind = ProgramFixture.Unique("test");
            using (var db = new WebCMSEntities())
            {
                db.PageUpdateInfo.Add(new PageUpdateInfo { SeoKeyword = kind, SeoTitle = "first", CreateDate = DateTime.Now });
                db.SaveChanges();
            }
            Assert.Equal("first", MysqlDbconn.Instance.GetPageList(kind).Single().SeoTitle);
            using (var db = new WebCMSEntities())
            {
                db.PageUpdateInfo.Add(new PageUpdateInfo { SeoKeyword = kind, SeoTitle = "second", CreateDate = DateTime.Now });
                db.SaveChanges();
            }
            // The second row is in the database, yet the call still returns only "first", which
            // shows the answer came from the cache filled by the first call.
            Assert.Equal("first", MysqlDbconn.Instance.GetPageList(kind).Single().SeoTitle);
            Assert.True(RedisDbconn.Instance.Exists("PageUpdateInfo:" + kind));
        }
    }
}

/*
 * Checks that the started program answers an unknown path with 404 and reaches Redis. Items pushed
 * with AddList come back from RPop in the order they were pushed, and an empty list yields null.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class StartTests
    {
        private readonly ProgramFixture program;

        public StartTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task StartAnswersAndJoinsRedis()
        {
            var response = await program.Browser().GetAsync("/no-such-page");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            // A Guid in the key keeps separate runs from reading each other's items.
            string key = "StartTests:" + Guid.NewGuid().ToString("N");
            RedisDbconn.Instance.AddList(key, "first");
            RedisDbconn.Instance.AddList(key, "second");
            Assert.Equal("first", RedisDbconn.Instance.RPop<string>(key));
            Assert.Equal("second", RedisDbconn.Instance.RPop<string>(key));
            Assert.Null(RedisDbconn.Instance.RPop<string>(key));
        }
    }
}

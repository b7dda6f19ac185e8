/*
 * Checks the GraphQL endpoint at /g/api. A GET carries the query in the query string. A POST with
 * content type application/graphql carries it as the raw body. Both are expected to answer with
 * the root query type named "Query". Any other path under /g is expected to pass on and end in a
 * 404.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class GraphQLTests
    {
        private readonly ProgramFixture program;

        public GraphQLTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public async Task GetAnswersTheQueryString()
        {
            var response = await program.Browser().GetAsync("/g/api?query=" + System.Uri.EscapeDataString("{__typename}"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("Query", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["data"]["__typename"]);
        }

        [Fact]
        public async Task PostAnswersTheBody()
        {
            var response = await program.Browser().PostAsync("/g/api", new StringContent("{ __schema { queryType { name } } }", Encoding.UTF8, "application/graphql"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("Query", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["data"]["__schema"]["queryType"]["name"]);
        }

        [Fact]
        public async Task OtherPathsPassOn()
        {
            // The query is the same as in the GET test, so the 404 can only come from the path.
            var response = await program.Browser().GetAsync("/g/other?query=" + System.Uri.EscapeDataString("{__typename}"));
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
    }
}

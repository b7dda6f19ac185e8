using System.Net.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// The whole program, started once through its own start against the servers scripts/services.sh runs.
    /// </summary>
    public class ProgramFixture : WebApplicationFactory<Program>
    {
        public HttpClient Browser()
        {
            return CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}

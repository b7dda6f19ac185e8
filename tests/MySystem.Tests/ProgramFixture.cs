using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// A browser logged in through Home/Login with the captcha, as the admin account the login page creates.
        /// </summary>
        public HttpClient Admin(string password = "DEFAULT_ADMIN_PASSWORD")
        {
            var browser = Browser();
            browser.GetAsync("/Admin/Home/Login").Wait();
            string code = CheckCode(browser);
            string answer = Post(browser, "/Admin/Home/Login", new Dictionary<string, string> { { "UserName", "admin" }, { "Pwd", password }, { "CheckCode", code } });
            return answer == "success" ? browser : throw new System.Exception(answer);
        }

        /// <summary>
        /// The code the captcha image draws, which the session keeps for the next login.
        /// </summary>
        public static string CheckCode(HttpClient browser)
        {
            return System.Text.RegularExpressions.Regex.Match(browser.GetStringAsync("/Admin/Home/CheckCode").Result, ">([^<]+)</text>").Groups[1].Value;
        }

        /// <summary>
        /// Reads until the value is there, for at most 30 seconds: the workers answer in their own time.
        /// </summary>
        public static T Until<T>(System.Func<T> read)
        {
            var end = System.DateTime.Now.AddSeconds(30);
            T value = read();
            while (value == null && System.DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(250);
                value = read();
            }
            return value;
        }

        /// <summary>
        /// The prefix and eight hex digits: a value no other test or run has written.
        /// </summary>
        public static string Unique(string prefix)
        {
            return prefix + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// A nine-digit number, for the columns that hold numbers, that no other test is likely to use.
        /// </summary>
        public static string UniqueNumber()
        {
            return new System.Random().Next(100000000, 199999999).ToString();
        }

        public static string Post(HttpClient browser, string url, Dictionary<string, string> form)
        {
            return browser.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}

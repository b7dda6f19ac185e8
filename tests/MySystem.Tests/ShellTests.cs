/*
 * Drives the admin shell over HTTP through the shared "program" collection fixture: the login page
 * and its captcha, the frame with its menu links and search box, role rights that trim those menus
 * and page buttons, and the shared list, add and edit views. Login takes a fresh browser from the
 * fixture, reads the code drawn for that same browser and posts it with the credentials, so each
 * call starts a session of its own. Menus counts the menu links of whichever browser it is given.
 * Tests that create rows name them with a random eight-character tag so reruns against the same
 * database do not collide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    [Collection("program")]
    public class ShellTests
    {
        private readonly ProgramFixture program;

        public ShellTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Returns the browser with the server's answer so that a successful login can be reused
        /// for later requests; with rightCode false it appends "x" to the drawn code, which must
        /// give the captcha message before any password check.
        /// </summary>
        private (HttpClient, string) Login(string user, string pwd, bool rightCode = true)
        {
            var browser = program.Browser();
            string code = ProgramFixture.CheckCode(browser);
            return (browser, ProgramFixture.Post(browser, "/Admin/Home/Login", new Dictionary<string, string> { { "UserName", user }, { "Pwd", pwd }, { "CheckCode", rightCode ? code : code + "x" } }));
        }

        /// <summary>
        /// Counts occurrences of "?right=" in the frame as menu links: Split gives one more piece
        /// than there are separators, so a frame holding one such link gives 2 pieces and a count
        /// of 1.
        /// </summary>
        private static int Menus(HttpClient browser) => browser.GetStringAsync("/Admin/Home/Index").Result.Split("?right=").Length - 1;

        [Fact]
        public void LoginPageAndFrameShowTheMenu()
        {
            // A fresh browser with no login asking for the main area gets a redirect whose
            // Location is the login page; reading Location relies on the browser handing back the
            // redirect rather than following it.
            var main = program.Browser().GetAsync("/Admin/Home/Main").Result;
            Assert.Equal("/Admin/Home/Login", main.Headers.Location.ToString());
            string page = program.Browser().GetStringAsync("/Admin/Home/Login").Result;
            Assert.Contains("/Admin/Home/CheckCode", page);
            Assert.Contains("/lib/layui/layui.js", page);
            string frame = program.Admin().GetStringAsync("/Admin/Home/Index").Result;
            Assert.Contains("href=\"/Admin/BankInfo/Index?right=2_4\"", frame);
            Assert.Contains("src=\"/Admin/Home/Main\"", frame);
        }

        [Fact]
        public void FrameSearchBoxOpensTheMenusNamedByTheWordInTheMainArea()
        {
            var admin = program.Admin();
            string frame = admin.GetStringAsync("/Admin/Home/Index").Result;
            Assert.Contains("action=\"/Admin/Home/Search\" target=\"main\"", frame);
            Assert.Contains("name=\"keywords\"", frame);
            Assert.Contains(">退出</a>", frame);
            // The keyword is URL-escaped because it is not ASCII; the answer must hold the
            // BankInfo menu link with its right code.
            Assert.Contains("href=\"/Admin/BankInfo/Index?right=2_4\"", admin.GetStringAsync("/Admin/Home/Search?keywords=" + Uri.EscapeDataString("银行")).Result);
        }

        [Fact]
        public void WrongCaptchaAndWrongPasswordGiveTheirMessages()
        {
            // The wrong code is paired with the right password and the right code with a wrong
            // password, so each answer shows one check alone.
            Assert.Equal("验证码错误!!", Login("admin", "DEFAULT_ADMIN_PASSWORD", false).Item2);
            Assert.Equal("用户名或密码错误", Login("admin", "wrong").Item2);
        }

        /// <summary>
        /// Both logins take the code the server drew, once: not one the client sets in its own cookie, not an
        /// empty one, not one a login has used already.
        /// </summary>
        [Theory]
        [InlineData("/Admin/Home/Login")]
        [InlineData("/Admin/MerchantManage/Login")]
        public void CaptchaIsTheOneTheServerDrewAndServesOneLogin(string login)
        {
            var browser = program.Browser();
            var own = new HttpRequestMessage(HttpMethod.Post, login) { Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "UserName", "admin" }, { "Pwd", "wrong" }, { "CheckCode", "1234" } }) };
            // Form and cookie agree on 1234, yet the login must refuse it because no such code was
            // drawn for this browser.
            own.Headers.Add("Cookie", "checkcode=1234");
            Assert.Equal("验证码错误!!", browser.SendAsync(own).Result.Content.ReadAsStringAsync().Result);
            // With no CheckCode field at all, a browser that has not drawn a code still gets the
            // captcha message, so an empty code never matches.
            Assert.Equal("验证码错误!!", ProgramFixture.Post(browser, login, new Dictionary<string, string> { { "UserName", "admin" }, { "Pwd", "wrong" } }));
            string code = ProgramFixture.CheckCode(browser);
            // The drawn code passes and the password check answers; the next post reuses that code
            // with another password and must again get the captcha message, so one drawn code
            // serves a single login.
            Assert.Equal("用户名或密码错误", ProgramFixture.Post(browser, login, new Dictionary<string, string> { { "UserName", "admin" }, { "Pwd", "wrong" }, { "CheckCode", code } }));
            Assert.Equal("验证码错误!!", ProgramFixture.Post(browser, login, new Dictionary<string, string> { { "UserName", "admin" }, { "Pwd", "DEFAULT_ADMIN_PASSWORD" }, { "CheckCode", code } }));
        }

        [Fact]
        public void RoleWithFewerRightsSeesFewerMenusAndIsSentToLogin()
        {
            var admin = program.Admin();
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The role holds only the rights 2, 2_4 and 2_4_add; 2_4 is the right code the
            // BankInfo link carries in the frame.
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/SysAdminRole/Add", new Dictionary<string, string> { { "Name", "R" + tag }, { "RightInfo", "2,2_4,2_4_add" } }));
            // The new role's Id is read from the first row of the list data filtered by its tagged
            // name.
            string role = (string)JObject.Parse(admin.GetStringAsync("/Admin/SysAdminRole/IndexData?Name=R" + tag).Result)["data"][0]["Id"];
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/SysAdmin/Add", new Dictionary<string, string> { { "AdminName", "u" + tag }, { "Password", "p" + tag }, { "Role", role } }));

            var (user, answer) = Login("u" + tag, "p" + tag);
            Assert.Equal("success", answer);
            // The role's frame shows one menu link while the admin's shows more than ten, so the
            // frame is built from the logged-in user's rights.
            Assert.Equal(1, Menus(user));
            Assert.True(Menus(admin) > 10);
            // The granted page renders without a login redirect and shows the add button but not
            // edit, since the role holds 2_4_add and nothing for edit.
            string bank = user.GetStringAsync("/Admin/BankInfo/Index?right=2_4").Result;
            Assert.DoesNotContain("/Admin/Home/Login", bank);
            Assert.Contains("data-op=\"add\"", bank);
            Assert.DoesNotContain("data-op=\"edit\"", bank);
            // A page outside the role's rights answers with a script that sends the whole window,
            // not only the frame, to the login page.
            Assert.Equal("<script>window.top.location.href='/Admin/Home/Login';</script>", user.GetStringAsync("/Admin/SysAdmin/Index?right=1_6").Result);

            // The old password is checked first; after the change, a fresh login with the new
            // password must succeed.
            Assert.Equal("旧密码不正确", ProgramFixture.Post(user, "/Admin/Home/LoginPasswordPost", new Dictionary<string, string> { { "OldPassword", "x" }, { "NewPassword", "n" + tag }, { "NewPassword2", "n" + tag } }));
            Assert.Equal("success", ProgramFixture.Post(user, "/Admin/Home/LoginPasswordPost", new Dictionary<string, string> { { "OldPassword", "p" + tag }, { "NewPassword", "n" + tag }, { "NewPassword2", "n" + tag } }));
            Assert.Equal("success", Login("u" + tag, "n" + tag).Item2);
        }

        [Fact]
        public void SharedViewsRenderForBankInfo()
        {
            var admin = program.Admin();
            // The list view points its table at IndexData and starts its where values from the
            // search fields, here an empty BankName.
            string index = admin.GetStringAsync("/Admin/BankInfo/Index?right=2_4").Result;
            Assert.Contains("url: 'IndexData'", index);
            Assert.Contains("where: {BankName:\"\"", index);
            Assert.Contains("data-op=\"export\"", index);
            Assert.Contains("name=\"BankCode\"", admin.GetStringAsync("/Admin/BankInfo/Add?right=2_4").Result);
            string edit = admin.GetStringAsync("/Admin/BankInfo/Edit?right=2_4&Id=1").Result;
            Assert.Contains("name=\"Id\"", edit);
            Assert.Contains("name=\"UnitedBankNo\"", edit);
            // The role add page renders its rights tree with checkboxes.
            Assert.Contains("showCheckbox: true", admin.GetStringAsync("/Admin/SysAdminRole/Add?right=1_5").Result);
        }
    }
}

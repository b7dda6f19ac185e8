/*
 * Drives the admin screens for upload parameters, file and page version registries, the app start
 * picture and the menu tree through the fixture's admin HTTP client. It then checks what each
 * action left in the database, in Redis or on disk. Most tests name their data with
 * ProgramFixture.Unique so runs don't read each other's rows. The menu test instead uses fixed ids
 * under "z" and clears them first. Form posts go through ProgramFixture.Post and plain reads
 * through Get, and most actions answer with the bare text success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Library;
using MySystem.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// Tests of the "program" collection share one ProgramFixture instance, and xUnit runs the
    /// tests of a collection one after another rather than in parallel.
    /// </summary>
    [Collection("program")]
    public class SystemScreensTests
    {
        private readonly HttpClient admin;

        public SystemScreensTests(ProgramFixture program)
        {
            admin = program.Admin();
        }

        /// <summary>
        /// Blocks on the request and returns the body. GetStringAsync throws on a non-success
        /// status, so a failing screen fails the test here.
        /// </summary>
        private string Get(string url)
        {
            return admin.GetStringAsync(url).Result;
        }

        [Fact]
        public void UploadParamsAreListedAndCachedUnderTheButtonKey()
        {
            string table = ProgramFixture.Unique("T");
            // The expected cache key is "btn:" plus MD5_16 of the table name joined with the
            // column name. For a table named TX the hashed text is TXPic.
            string key = "btn:" + function.MD5_16(table + "Pic");
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/UploadParams/Add", new Dictionary<string, string> { { "TableName", table }, { "TableEnName", table }, { "ColumnEnName", "Pic" }, { "ParamString", "{width:1},{max_file_size:2}" } }));
            // The unique table name makes the filter return just the new row, and Single throws
            // otherwise. That row's Id drives the Edit and Delete below.
            var row = JObject.Parse(Get("/Admin/UploadParams/IndexData?TableName=" + table))["data"].Single();
            Assert.Equal("{width:1},{max_file_size:2}", RedisDbconn.Instance.Get<string>(key));
            // GetUploadParam is given the same table-plus-column text, so it must read back the
            // value that Add stored.
            Assert.Equal("{width:1},{max_file_size:2}", new PublicFunction().GetUploadParam(table + "Pic"));

            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/UploadParams/Edit", new Dictionary<string, string> { { "Id", (string)row["Id"] }, { "TableName", table }, { "TableEnName", table }, { "ColumnEnName", "Pic" }, { "ParamString", "{width:3},{max_file_size:4}" } }));
            // Edit must overwrite the cached value as well as the row.
            Assert.Equal("{width:3},{max_file_size:4}", RedisDbconn.Instance.Get<string>(key));
            // Delete is a GET that answers success. The filtered listing must then be empty.
            Assert.Equal("success", Get("/Admin/UploadParams/Delete?Id=" + row["Id"]));
            Assert.Empty(JObject.Parse(Get("/Admin/UploadParams/IndexData?TableName=" + table))["data"]);
        }

        [Fact]
        public void FileAndPageRegistriesBumpVersionsAndFillTheCachesTheirReadersTake()
        {
            string kind = ProgramFixture.Unique("k");
            int fileId, pageId;
            using (var db = new WebCMSEntities())
            {
                // The rows are written straight to the database, so only the UpdateVersion calls
                // below change their versions.
                var file = db.FileUpdateInfo.Add(new FileUpdateInfo { SeoKeyword = kind, Path = "css/", FileName = "a.css", CreateDate = DateTime.Now }).Entity;
                var page = db.PageUpdateInfo.Add(new PageUpdateInfo { SeoKeyword = kind, ModulePath = "index.html", ModuleVersion = 1, CreateDate = DateTime.Now }).Entity;
                db.SaveChanges();
                fileId = file.Id;
                pageId = page.Id;
            }
            Get("/Admin/FileUpdateInfo/UpdateVersion?Id=" + fileId);
            Get("/Admin/PageUpdateInfo/UpdateVersion?Id=" + pageId);
            // One UpdateVersion call leaves the file's VersionNum at 1.
            Assert.Equal("1", (string)JObject.Parse(Get("/Admin/FileUpdateInfo/IndexData?Kind=" + kind))["data"].Single()["VersionNum"]);

            Assert.Equal("success", Get("/Admin/FileUpdateInfo/UpdateFile?Kind=" + kind));
            // UpdateFile copies the kind's files into the Redis list "FileUpdateInfo:" plus kind.
            // The read takes the first page of up to 100 entries.
            var cached = RedisDbconn.Instance.GetList<FileUpdateInfo>("FileUpdateInfo:" + kind, 1, 100);
            Assert.Equal(1, cached.Single().VersionNum);
            Get("/Admin/FileUpdateInfo/SyncAll?Kind=" + kind);
            // SyncAll must remove that cached list again.
            Assert.False(RedisDbconn.Instance.Exists("FileUpdateInfo:" + kind));

            // The page is found by "index" for ModulePath index.html. Its version went from 1 to 2
            // through the UpdateVersion call above.
            Assert.Equal(2, MysqlDbconn.Instance.GetPage("index", kind).ModuleVersion);
            Get("/Admin/PageUpdateInfo/SyncAll?Kind=" + kind);
            Assert.False(RedisDbconn.Instance.Exists("PageUpdateInfo:" + kind + ":index"));
            // The page sync must leave the SystemSet cache entry in place.
            Assert.True(RedisDbconn.Instance.Exists("SystemSet"));
        }

        [Fact]
        public void AppStartSavesThePictureAndRegistersItsFile()
        {
            var upload = new MultipartFormDataContent();
            // The body is three bytes, sent in the form field "file" with the name ad.png.
            upload.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "file", "ad.png");
            // The JSON answer's Data field holds the web path of the saved picture.
            var answer = JObject.Parse(admin.PostAsync("/Admin/SystemSet/UploadPhoto", upload).Result.Content.ReadAsStringAsync().Result);
            string pic = (string)answer["Data"];
            Assert.StartsWith("/skin/app/default/static/images/startadphoto", pic);
            // The web path maps under WebRootPath once its leading slash is dropped. The file is
            // deleted afterwards so the run leaves nothing on disk.
            string saved = Path.Combine(function.WebRootPath, pic.TrimStart('/'));
            Assert.True(File.Exists(saved));
            File.Delete(saved);

            string name = ProgramFixture.Unique("ad") + ".png";
            int id;
            using (var bsdb = new MySystem.BsModels.WebCMSEntities())
                id = bsdb.SystemSet.Select(m => m.Id).FirstOrDefault();
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/SystemSet/AppStart", new Dictionary<string, string> { { "Id", id.ToString() }, { "StartAdPhoto", "/skin/app/default/static/images/" + name } }));
            using (var bsdb = new MySystem.BsModels.WebCMSEntities())
                Assert.Equal("/skin/app/default/static/images/" + name, bsdb.SystemSet.First().StartAdPhoto);
            using (var db = new WebCMSEntities())
                Assert.Equal("static/images/", db.FileUpdateInfo.Single(m => m.FileName == name).Path);
        }

        [Fact]
        public void MovingAMenuTakesItsSubmenusAndRightsAlong()
        {
            using (var bs = new MySystem.BsModels.WebCMSEntities())
            {
                // The menu ids are fixed, so leftovers of earlier runs are removed before the tree
                // is built again.
                bs.RightDic.RemoveRange(bs.RightDic.Where(m => m.Id.StartsWith("z")));
                bs.MenuRight.RemoveRange(bs.MenuRight.Where(m => m.MenuId.StartsWith("z")));
                bs.SaveChanges();
                // Builds parent z with children z_1 and z_2 and grandchild z_1_1. Each icon is "i"
                // plus the original id, so a moved record can be traced.
                foreach (string id in new[] { "z", "z_1", "z_2", "z_1_1" }) bs.RightDic.Add(new MySystem.BsModels.RightDic { Id = id, Name = id, Icon = "i" + id });
                bs.MenuRight.AddRange(new MySystem.BsModels.MenuRight { MenuId = "z_1_add", Name = "添加" }, new MySystem.BsModels.MenuRight { MenuId = "z_1_1_edit", Name = "修改" });
                bs.SaveChanges();
            }
            // Moves z_1 from parent z to parent z_2.
            Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/RightDic/EditPost", new Dictionary<string, string> { { "Id", "z_1" }, { "Name", "A" }, { "OldPColId", "z" }, { "PColId", "z_2" } }));
            using (var bs = new MySystem.BsModels.WebCMSEntities())
            {
                // z_1 becomes z_2_1 and its child z_1_1 becomes z_2_1_1. Both keep their old
                // icons, which shows the records moved rather than being created anew.
                Assert.Equal(new[] { "z:iz", "z_2:iz_2", "z_2_1:iz_1", "z_2_1_1:iz_1_1" }, bs.RightDic.Where(m => m.Id.StartsWith("z")).OrderBy(m => m.Id).Select(m => m.Id + ":" + m.Icon).ToArray());
                // The rights follow their menus: z_1_add becomes z_2_1_add and z_1_1_edit becomes
                // z_2_1_1_edit.
                Assert.Equal(new[] { "z_2_1_1_edit", "z_2_1_add" }, bs.MenuRight.Where(m => m.MenuId.StartsWith("z")).OrderBy(m => m.MenuId).Select(m => m.MenuId).ToArray());
            }
        }
    }
}

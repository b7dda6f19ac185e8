/*
 * Runs the program's callers of outside services, directly or through the admin screens: OSS
 * uploads and the OSS queue, the Alipay signing query and signing check, and Alipay and WeChat
 * refunds. Results are judged by the services' replies and by the files that appear under getPath.
 * Where a test needs a reply of its own, it queues one before the call that reads it: through
 * DefaultAopClient.NextAnswers for Alipay, or with a POST to the WeChat pay URL. The OSS setting
 * is switched on only inside a try block, so it is switched back off even if an assert fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Aop.Api;
using Library;
using LitJson;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// The program's callers of the outside services, run through the stand-ins in stubs/.
    /// </summary>
    [Collection("program")]
    public class OutsideServicesTests
    {
        private readonly ProgramFixture program;

        public OutsideServicesTests(ProgramFixture program)
        {
            this.program = program;
            // Reads program.Services and discards the value, so whatever its getter does runs
            // before each test.
            _ = program.Services;
        }

        [Fact]
        public void UploadGoesThroughOssWhenTheSystemSettingSaysSo()
        {
            var admin = program.Admin();
            // Posts a three-byte file as the "file" field and returns the "Data" field of the JSON
            // answer, which is the stored picture path.
            Func<string> upload = () =>
            {
                var form = new System.Net.Http.MultipartFormDataContent();
                form.Add(new System.Net.Http.ByteArrayContent(new byte[] { 7, 8, 9 }), "file", "oss.png");
                return (string)Newtonsoft.Json.Linq.JObject.Parse(admin.PostAsync("/Admin/SystemSet/UploadPhoto", form).Result.Content.ReadAsStringAsync().Result)["Data"];
            };
            // the SystemSet screen switches OSS in the bs database's row
            Action<string> oss = on =>
            {
                using (var bsdb = new BsModels.WebCMSEntities())
                    Assert.Equal("success", ProgramFixture.Post(admin, "/Admin/SystemSet/Edit", new Dictionary<string, string> { { "Id", bsdb.SystemSet.Select(m => m.Id).FirstOrDefault().ToString() }, { "UploadOss", on } }));
            };
            // This setting is shared by the whole program, which is why the finally block below
            // turns it back off.
            oss("1");
            try
            {
                string pic = upload();
                // The bucket copy is expected under /oss/, then the bucket name, then PathName and
                // the picture path.
                string stored = function.getPath("/oss/" + OssHelper.Instance.bucketName + "/" + OssHelper.Instance.PathName + pic);
                // Until stops on "" once the file exists; after 30 seconds it returns null, which
                // fails the check.
                Assert.True(ProgramFixture.Until(() => File.Exists(stored) ? "" : null) != null);
                Assert.False(File.Exists(function.getPath(pic)));
                // Only the path part of the SourceHost URL is requested, so the program itself
                // serves the picture back.
                var served = admin.GetAsync(new Uri(OssHelper.Instance.SourceHost + pic).AbsolutePath).Result;
                Assert.Equal(new byte[] { 7, 8, 9 }, served.Content.ReadAsByteArrayAsync().Result);
                File.Delete(stored);
            }
            finally
            {
                oss("0");
            }
            // With OSS off, the upload must stay local and nothing may appear in the bucket.
            string local = upload();
            Assert.True(File.Exists(function.getPath(local)));
            Assert.False(File.Exists(function.getPath("/oss/" + OssHelper.Instance.bucketName + "/" + OssHelper.Instance.PathName + local)));
            File.Delete(function.getPath(local));
        }

        [Fact]
        public void OssQueueUploadsTheFileIntoTheBucket()
        {
            string data = "/upload/" + Guid.NewGuid().ToString("N") + ".txt";
            string local = function.getPath(OssHelper.Instance.PathName + data);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllText(local, "picture");
            OssHelper.Instance.Add(data);
            string stored = function.getPath("/oss/" + OssHelper.Instance.bucketName + "/" + OssHelper.Instance.PathName + data);
            // Waits up to 100 × 100 ms, 10 seconds, for the queue to move the local file away.
            for (int i = 0; i < 100 && File.Exists(local); i++) Thread.Sleep(100);
            Assert.Equal("picture", File.ReadAllText(stored));
            Assert.False(File.Exists(local));
            File.Delete(stored);
            // CheckOSSPic is expected to put SourceHost in front of a relative img src.
            Assert.Equal("<img src=\"" + OssHelper.Instance.SourceHost + data + "\">", OssHelper.Instance.CheckOSSPic("<img src=\"" + data + "\">"));
        }

        [Fact]
        public void OssUploadOfAMissingFileFailsAndKeepsTheQueueEntry()
        {
            string queued = Path.GetTempFileName();
            // The temporary file plays the queue entry; when the source is missing, the upload
            // throws and the entry file must remain.
            Assert.Throws<FileNotFoundException>(() => OssHelper.Instance.ScanQueue("/upload/missing.txt", queued));
            Assert.True(File.Exists(queued));
            File.Delete(queued);
        }

        [Fact]
        public void AlipaySignQueryFindsTheSigningStillUnderReview()
        {
            JsonData reply = JsonMapper.ToObject(new AlipayFunction(null).QuerySignStatus("B" + Guid.NewGuid().ToString("N")))["alipay_open_agent_order_query_response"];
            Assert.Equal("10000", reply["code"].ToString());
            // Code "10000" is success, and the status must be none of the confirmed or cancelled
            // states.
            Assert.DoesNotContain(reply["order_status"].ToString(), new[] { "MERCHANT_CONFIRM", "MERCHANT_CONFIRM_SUCCESS", "MERCHANT_APPLY_ORDER_CANCELED" });
        }

        [Fact]
        public void AlipaySigningAwaitingConfirmationStoresWhereItsQrCodeIs()
        {
            int id;
            using (var pxc = new MySystem.PxcModels.WebCMSEntities())
            {
                var info = pxc.MerchantAddInfo.Add(new MySystem.PxcModels.MerchantAddInfo()).Entity;
                pxc.SaveChanges();
                id = info.Id;
            }
            // Clearing the list leaves this one signing as the only one the check service reads.
            RedisDbconn.Instance.Clear("AlipaySignList");
            RedisDbconn.Instance.AddList("AlipaySignList", Newtonsoft.Json.JsonConvert.SerializeObject(new MerchantSign { MerchantAddInfoId = id, BusinessCode = "B1" }));
            DefaultAopClient.NextAnswers["alipay.open.agent.order.query"] = "{\"code\":\"10000\",\"order_status\":\"MERCHANT_CONFIRM\",\"confirm_url\":\"https://example.test/confirm\",\"merchant_pid\":\"P1\"}";
            // The asserts run straight after Start, so they expect this run to have handled the
            // list before it returns.
            CheckAlipaySignService.Instance.Start(new JobMqMsg());
            using (var pxc = new MySystem.PxcModels.WebCMSEntities())
            {
                string stored = pxc.MerchantAddInfo.Single(m => m.Id == id).SeoKeyword;
                // The stored value is "Alipay:" + path + ";", and the QR image must exist under
                // /bsserver_com; the stored value is the failure message.
                Assert.True(File.Exists(function.getPath("/bsserver_com" + stored.Substring("Alipay:".Length).TrimEnd(';'))), stored);
            }
        }

        [Fact]
        public void AlipayRefundIsRefusedUnlessTheServiceAgrees()
        {
            JsonData refused = JsonMapper.ToObject(new AlipayFunction(null).Refund("T1", "1.00", "token"))["alipay_trade_refund_response"];
            // With no reply queued, the refund must not come back with the success code.
            Assert.NotEqual("10000", refused["code"].ToString());
            Assert.StartsWith("fail|", new Alipay.AlipayPublicClass(null).Refund("app", "key", "public", "O1", 1m));
            DefaultAopClient.NextAnswers["alipay.trade.refund"] = "{\"code\":\"10000\",\"msg\":\"Success\",\"refund_fee\":\"1.00\"}";
            // With a successful reply queued, the same call is expected to answer "success|".
            Assert.StartsWith("success|", new Alipay.AlipayPublicClass(null).Refund("app", "key", "public", "O1", 1m));
        }

        [Fact]
        public void WeChatRefundIsRefusedUnlessTheServiceAgrees()
        {
            Dictionary<string, string> refused = new WeChatFunction().Refund("app", "mch", "sub", 1m, 2m, "T1", "R" + Guid.NewGuid().ToString("N"));
            Assert.False(refused.ContainsKey("status"));
            string next = ConfigurationManager.AppSettings["WeChatPayUrl"] + "stand-in/next/v3/refund/domestic/refunds";
            // This POST sets the next refund reply, whose refund_id "W1" shows up in "success|W1".
            function.PostWebRequest(next, "{\"refund_id\":\"W1\",\"status\":\"SUCCESS\"}", new Dictionary<string, string>(), "application/json");
            Assert.Equal("success|W1", new WeChat.WeChatPublicClass(null).Refund("app", "mch", "O1", "T1", 1m, "key", "apiclient_cert.p12"));
        }
    }
}

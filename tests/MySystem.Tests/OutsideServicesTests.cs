using System;
using System.IO;
using System.Threading;
using Library;
using Xunit;

namespace MySystem.Tests
{
    /// <summary>
    /// The program's callers of the outside services, run through the stand-ins in stubs/.
    /// </summary>
    [Collection("program")]
    public class OutsideServicesTests
    {
        public OutsideServicesTests(ProgramFixture program)
        {
            _ = program.Services;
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
            for (int i = 0; i < 100 && File.Exists(local); i++) Thread.Sleep(100);
            Assert.Equal("picture", File.ReadAllText(stored));
            Assert.False(File.Exists(local));
            Assert.Equal("<img src=\"" + OssHelper.Instance.SourceHost + data + "\">", OssHelper.Instance.CheckOSSPic("<img src=\"" + data + "\">"));
        }

        [Fact]
        public void OssUploadOfAMissingFileFailsAndKeepsTheQueueEntry()
        {
            string queued = Path.GetTempFileName();
            Assert.Throws<FileNotFoundException>(() => OssHelper.Instance.ScanQueue("/upload/missing.txt", queued));
            Assert.True(File.Exists(queued));
            File.Delete(queued);
        }
    }
}

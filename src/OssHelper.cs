/*
 * Uploads local files to an OSS bucket through a file-based queue, and rewrites relative image
 * paths in HTML to point at the OSS host. Add writes a path into a new text file under
 * /OSSTempFiles/. Once Start has run, a background loop reads each such file every second and
 * passes its text to the private ScanQueue, which uploads the named local file and then removes
 * the queue file. The public ScanQueue uploads one path at once with a fresh client. It and
 * CheckOSSPic act only while OssStatus is true, and callers reach everything through the static
 * Instance.
 */
using Aliyun.OSS;
using Library;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
namespace MySystem
{
    public class OssHelper
    {
        private string key = "YOUR_ACCESS_KEY_ID";
        private string secret = "YOUR_ACCESS_KEY_SECRET";
        public string PathName = ConfigurationManager.AppSettings["Database"].ToString();
        public string endpoint = "oss-cn-chengdu.aliyuncs.com";
        public string bucketName = "example-bucket";
        public string SourceHost = ConfigurationManager.AppSettings["OssHost"].ToString();
        private OssHelper()
        {

        }
        /// <summary>
        /// Gates the public ScanQueue and CheckOSSPic; the background loop does not read it.
        /// </summary>
        public bool OssStatus = true;
        /// <summary>
        /// Queued entries are uploaded only after this runs. Each call starts a further looping
        /// thread, and IsBackground lets the process exit without ending it.
        /// </summary>
        public void Start()
        {
            Thread WaitThread = new Thread(threadStart);
            WaitThread.IsBackground = true;
            WaitThread.Start();
        }
        public void Add(string data)
        {
            string from = "/OSSTempFiles/";
            // Naming the file from a hash of a new Guid gives each call its own queue entry; the
            // file body is the path to upload.
            function.WritePage(from, function.MD532(Guid.NewGuid().ToString()) + ".txt", data);
        }
        private void threadStart()
        {
            // One client serves the whole loop, which never returns.
            OssClient client = new OssClient(endpoint, key, secret);
            while (true)
            {
                string dir = function.getPath("/OSSTempFiles/");
                DirectoryInfo dirInfo = new DirectoryInfo(dir);
                if (dirInfo.Exists)
                {
                    if (dirInfo.GetFiles().Length > 0)
                    {
                        // An exception ends only the current entry. The failing entry's queue file is not
                        // deleted, so it is tried again on the next pass one second later, while
                        // the entries after it are still tried in this pass.
                        foreach (FileInfo dir1 in dirInfo.GetFiles())
                        {
                            try
                            {
                                string FileFullName = dir + dir1.Name;//文件相对文件夹位置
                                string filedata = function.ReadInstance("/OSSTempFiles/" + dir1.Name);
                                ScanQueue(filedata, FileFullName, client);
                            }
                            catch (Exception ex)
                            {
                                function.WriteLog(ex.ToString(), "OSS上传队列异常");
                            }
                        }
                    }
                }
                Thread.Sleep(1000);
            }
        }
        public void ScanQueue(string data, string FileFullName)
        {
            if (OssStatus)
            {
                OssClient client = new OssClient(endpoint, key, secret);
                ScanQueue(data, FileFullName, client);
            }
        }
        /// <summary>
        /// data is a path relative to PathName. The remote key is data without leading slashes when
        /// it already starts with PathName, else PathName + data; with PathName "db/", both
        /// "db/a.jpg" and "a.jpg" give "db/a.jpg". A PutObject exception leaves both files in place
        /// and reaches the caller.
        /// </summary>
        private void ScanQueue(string data, string FileFullName, OssClient client)
        {
            string wwwpath = function.getPath(PathName + data);//文件本地路径
            string key = data.TrimStart('/');//文件远程路径带文件名
            if (!data.StartsWith(PathName))//  /DataBase/
            {
                key = PathName + data;
            }
            PutObjectResult sm = client.PutObject(bucketName, key, wwwpath, new ObjectMetadata() { ExpirationTime = DateTime.Parse("2050-12-31 23:59:59") });
            if (!string.IsNullOrEmpty(sm.ETag))
            {
                // The local copy is removed only for a 32-character ETag, the length of a hex MD5
                // digest; the queue file below is removed either way.
                if (sm.ETag.Length == 32)//md5
                {
                    if (File.Exists(wwwpath))
                    {
                        File.Delete(wwwpath);
                    }
                }
            }
            if (File.Exists(FileFullName))
            {
                File.Delete(FileFullName);
            }
        }
        public string CheckOSSPic(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                content = "";
            }
            if (OssStatus)
            {

                MatchCollection ms = Regex.Matches(content, "<img.*?>");
                foreach (Match m in ms)//只处理ui中的，不处理远程的图片
                {
                    string imgstr = m.Value;
                    Match m1 = Regex.Match(imgstr, "src=\".*?\"");
                    if (m1.Success)
                    {
                        string userid = m1.Value.Replace("src=\"", "").Replace("\"", "");
                        if (userid.Length > 0 && !userid.StartsWith("http"))
                        {
                            content = content.Replace(m1.Value, "src=\"" + Instance.SourceHost + userid + "\"");//替换OSS开头的图片路径,本地图片替换为oss的图片
                        }
                    }


                }
            }

            return content;
        }
        /// <summary>
        /// 单利模式
        /// </summary>
        public static readonly OssHelper Instance = new OssHelper();
    }
}

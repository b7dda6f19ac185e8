// Stand-in for the Aliyun OSS SDK (namespace Aliyun.OSS), which no registry here serves: only the
// members that src/OssHelper.cs calls. Nothing goes to Aliyun. Each object is copied into a folder per
// bucket under the web root, {web root}/oss/{bucket}/{key}, where the program serves it as a static
// file, and its ETag is the MD5 of its content.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Aliyun.OSS
{
    /// <summary>
    /// Stores objects in the local bucket folders; the endpoint and the keys are not needed for that.
    /// </summary>
    public class OssClient
    {
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
        }

        /// <summary>
        /// Copies the local file to the bucket folder under key (replacing an older copy) and returns
        /// its ETag. A missing local file throws FileNotFoundException, as a failed upload would.
        /// </summary>
        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload, ObjectMetadata metadata)
        {
            string folder = Path.GetFullPath(Library.function.getPath("/oss/" + bucketName + "/"));
            string target = Path.GetFullPath(Path.Combine(folder, key.TrimStart('/', '\\')));
            if (!target.StartsWith(folder))
            {
                throw new ArgumentException("The object key leaves its bucket: " + key);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(fileToUpload, target, true);
            using (FileStream stream = File.OpenRead(target))
            {
                return new PutObjectResult { ETag = Convert.ToHexString(MD5.HashData(stream)) };
            }
        }
    }

    /// <summary>
    /// Object settings sent with an upload; the stand-in keeps objects until they are deleted by hand.
    /// </summary>
    public class ObjectMetadata
    {
        public DateTime ExpirationTime { get; set; }
    }

    /// <summary>
    /// The answer to an upload: ETag is the MD5 of the stored content, 32 hex characters.
    /// </summary>
    public class PutObjectResult
    {
        public string ETag { get; set; }
    }
}

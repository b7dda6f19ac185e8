using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Http;

namespace Library
{
    /// <summary>
    /// Table map and upload helpers for the screens that do not go through PublicFunction.
    /// </summary>
    public static class SystemPublicFuction
    {
        /// <summary>
        /// The main database's table map (the same dictionary as PublicFunction.MainTables).
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dbtables = MySystem.PublicFunction.MainTables;

        /// <summary>
        /// Saves an upload as dir/fileName (keeping its extension) under the web root and returns that
        /// path relative to the web root. With OSS on (GetOssStatus), the file is saved under the OSS
        /// worker's folder (OssHelper.PathName) and queued for it, and is then served from OssHost + path.
        /// </summary>
        public static string GetPicPath(IFormFile file, string dir, string webRoot, string fileName)
        {
            bool oss = new MySystem.PublicFunction().GetOssStatus() != "";
            string relative = dir.Trim('/') + "/" + fileName + Path.GetExtension(file.FileName);
            string full = Path.Combine(string.IsNullOrEmpty(webRoot) ? function.WebRootPath : webRoot, oss ? MySystem.OssHelper.Instance.PathName + "/" + relative : relative);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            using (var stream = File.Create(full))
            {
                file.CopyTo(stream);
            }
            if (oss)
            {
                MySystem.OssHelper.Instance.Add("/" + relative);
            }
            return "/" + relative;
        }
    }
}

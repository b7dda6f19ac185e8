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
        /// path relative to the web root.
        /// </summary>
        public static string GetPicPath(IFormFile file, string dir, string webRoot, string fileName)
        {
            string relative = dir.Trim('/') + "/" + fileName + Path.GetExtension(file.FileName);
            string full = Path.Combine(string.IsNullOrEmpty(webRoot) ? function.WebRootPath : webRoot, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            using (var stream = File.Create(full))
            {
                file.CopyTo(stream);
            }
            return "/" + relative;
        }
    }
}

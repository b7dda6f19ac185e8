/*
 * Gathers static helpers that the rest of the program calls directly: input checks that return "0"
 * or "" in place of bad input, cookie and session access on a given HttpContext, MD5 hashes,
 * random digits, and file, log and QR writes under WebRootPath. One HttpClient serves all outgoing
 * GET and POST calls, which block until the reply arrives. Random and the log files are shared
 * across threads, so both are used only under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using QRCoder;

namespace Library
{
    /// <summary>
    /// Common helpers: input checks, cookies and session, hashes, files under the web root, logs and HTTP.
    /// </summary>
    public static class function
    {
        /// <summary>
        /// Physical folder behind the site's virtual paths; the start sets it to the web root.
        /// </summary>
        public static string WebRootPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot");
        /// <summary>
        /// One client is shared by every request, so connections are reused and not opened per
        /// call.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Random is not thread-safe, so every draw from it is made inside lock(random).
        /// </summary>
        private static readonly Random random = new Random();
        private static readonly object logLock = new object();

        /// <summary>
        /// "  42 " gives "42", while "4.2", "abc" or null give "0", so the result is always an
        /// integer literal.
        /// </summary>
        public static string CheckInt(string s)
        {
            return IsInt(s) ? s.Trim() : "0";
        }

        public static string CheckNum(string s)
        {
            // The parse uses the current culture, so whether "1,5" passes depends on that culture;
            // "3.5" returns "3.5" and "" returns "0".
            return !string.IsNullOrWhiteSpace(s) && decimal.TryParse(s.Trim(), out _) ? s.Trim() : "0";
        }

        public static string CheckNull(this string s)
        {
            return s ?? "";
        }

        /// <summary>
        /// Escapes a value that is pasted into SQL text.
        /// </summary>
        public static string CheckString(string s)
        {
            // Backslashes are doubled and single quotes doubled, so O'Brien becomes O''Brien and
            // a\b becomes a\\b.
            return CheckNull(s).Replace("\\", "\\\\").Replace("'", "''");
        }

        public static bool IsInt(string s)
        {
            // Only the form is checked, an optional minus followed by digits, so "+5" fails and a
            // digit string of any length passes.
            return !string.IsNullOrWhiteSpace(s) && Regex.IsMatch(s.Trim(), "^-?[0-9]+$");
        }

        public static string GetCookie(HttpContext context, string name)
        {
            return context.Request.Cookies[name] ?? "";
        }

        public static void WriteCookie(HttpContext context, string name, string value, int expires = 0)
        {
            // A negative expires deletes the cookie, 0 leaves it as a session cookie with no
            // Expires, and a positive value sets it to expire that many minutes from now.
            if (expires < 0)
            {
                context.Response.Cookies.Delete(name);
                return;
            }
            var options = new CookieOptions { Path = "/" };
            if (expires > 0) options.Expires = DateTimeOffset.Now.AddMinutes(expires);
            context.Response.Cookies.Append(name, value ?? "", options);
        }

        public static string GetSession(HttpContext context, string key)
        {
            // A missing key gives "" rather than null; the session middleware must be enabled, or
            // context.Session throws.
            return context.Session.GetString(key) ?? "";
        }

        public static void WriteSession(HttpContext context, string key, string value)
        {
            context.Session.SetString(key, value ?? "");
        }

        public static string MD5_32(string s)
        {
            // The result is 32 lowercase hex characters, and null is hashed as the empty string.
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(s ?? ""));
            return Convert.ToHexString(bytes).ToLower();
        }

        public static string MD532(string s)
        {
            return MD5_32(s);
        }

        public static string MD5_16(string s)
        {
            // Takes characters 8 to 23 of the 32-character hash, that is, its middle 16.
            return MD5_32(s).Substring(8, 16);
        }

        /// <summary>
        /// A random string of digits of the given length.
        /// </summary>
        public static string get_Random(int length)
        {
            var sb = new StringBuilder();
            lock (random)
            {
                // Each character is a digit from 0 to 9, so leading zeros can occur, and a length
                // of 0 gives "".
                for (int i = 0; i < length; i++) sb.Append(random.Next(10));
            }
            return sb.ToString();
        }

        public static int get_Random(int min, int max)
        {
            // max is exclusive, so (1, 10) gives 1 to 9, and min greater than max throws
            // ArgumentOutOfRangeException.
            lock (random) return random.Next(min, max);
        }

        public static string getPath(string virtualPath)
        {
            // Leading slashes are trimmed because Path.Combine would otherwise treat "/log/x" as
            // rooted and drop WebRootPath.
            return Path.Combine(WebRootPath, virtualPath.TrimStart('/', '\\'));
        }

        public static string ReadInstance(string virtualPath)
        {
            return ReadInstanceByFull(getPath(virtualPath));
        }

        public static string ReadInstanceByFull(string fullPath)
        {
            // A missing file reads as "", so callers cannot tell it apart from an empty file.
            return File.Exists(fullPath) ? File.ReadAllText(fullPath) : "";
        }

        public static void WritePage(string dir, string fileName, string content)
        {
            string folder = getPath(dir);
            Directory.CreateDirectory(folder);
            // WriteAllText replaces any existing file of that name.
            File.WriteAllText(Path.Combine(folder, fileName), content);
        }

        public static void WriteLog(string content, string logName)
        {
            // Logs go in one folder per day, named yyyyMMdd under /log, with one file per logName.
            string folder = getPath("/log/" + DateTime.Now.ToString("yyyyMMdd") + "/");
            lock (logLock)
            {
                Directory.CreateDirectory(folder);
                // Each entry is a timestamp line, then the content, then a blank line, and the
                // lock keeps two threads of this process from interleaving appends.
                File.AppendAllText(Path.Combine(folder, logName + ".txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n" + content + "\r\n\r\n");
            }
        }

        public static string GetWebRequest(string url)
        {
            // .Result blocks the caller, and a status other than success surfaces as an
            // AggregateException wrapping HttpRequestException.
            return http.GetStringAsync(url).Result;
        }

        public static string PostWebRequest(string url, string body, Dictionary<string, string> headers, string contentType)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body ?? "", Encoding.UTF8, contentType) };
            // TryAddWithoutValidation refuses content headers on the request, so Content-Type
            // comes only from the contentType argument.
            foreach (var header in headers) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            // The body is read whatever the status code, so an error page comes back as the
            // result.
            return http.Send(request).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Writes a QR code of content as a PNG file in the virtual folder path.
        /// </summary>
        public static void CreateQRCode2(string content, string fileName, string path, int size)
        {
            using var generator = new QRCodeGenerator();
            // Error correction level Q lets the code still be read with part of it covered.
            using var data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.Q);
            // size is the number of pixels per module, so the image grows with both size and the
            // length of content.
            var png = new PngByteQRCode(data).GetGraphic(size);
            string folder = getPath(path);
            Directory.CreateDirectory(folder);
            // An existing file with the same name is overwritten.
            File.WriteAllBytes(Path.Combine(folder, fileName), png);
        }
    }
}

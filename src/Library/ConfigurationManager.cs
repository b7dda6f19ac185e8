using System.Collections.Specialized;

namespace Library
{
    /// <summary>
    /// The program's settings by key; the start fills it from the AppSettings section of appsettings.json.
    /// </summary>
    public static class ConfigurationManager
    {
        public static NameValueCollection AppSettings = new NameValueCollection();
    }
}

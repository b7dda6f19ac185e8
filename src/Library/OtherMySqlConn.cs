using System.Data;
using System.Threading;
using MySql.Data.MySqlClient;

namespace Library
{
    /// <summary>
    /// Raw SQL on the connection string that the caller set in connstr: each request and each worker
    /// keeps its own (an AsyncLocal), and one that set none reads SqlConnStr.
    /// </summary>
    public static class OtherMySqlConn
    {
        private static readonly AsyncLocal<string> current = new AsyncLocal<string>();

        public static string connstr
        {
            get { return current.Value ?? ConfigurationManager.AppSettings["SqlConnStr"]; }
            set { current.Value = value; }
        }

        public static DataTable dtable(string sql)
        {
            return dbconn.dtable(sql, connstr);
        }

        public static int op(string sql)
        {
            return dbconn.op(sql, connstr);
        }
    }
}

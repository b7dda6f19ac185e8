using System.Data;
using MySql.Data.MySqlClient;

namespace Library
{
    /// <summary>
    /// Raw SQL on the connection string that the last caller set in connstr.
    /// </summary>
    public static class OtherMySqlConn
    {
        public static string connstr = ConfigurationManager.AppSettings["SqlConnStr"];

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

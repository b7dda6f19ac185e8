/*
 * Runs raw SQL through MySqlConnector objects and decrypts DES text. The one-argument dtable and
 * op read the SqlConnStr setting and call the overloads that take a connection string and
 * parameters, and OtherMySqlConn and the admin CRUD classes call those overloads directly. Each
 * call opens its own connection and disposes it before returning, so no connection or transaction
 * spans two calls.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using MySql.Data.MySqlClient;

namespace Library
{
    /// <summary>
    /// Raw SQL on the main database (SqlConnStr), and the DES decrypt the admin uses.
    /// </summary>
    public static class dbconn
    {
        /// <summary>
        /// SqlConnStr is read from AppSettings on every call, so a change to the setting applies to
        /// the next query.
        /// </summary>
        public static DataTable dtable(string sql)
        {
            return dtable(sql, ConfigurationManager.AppSettings["SqlConnStr"]);
        }

        public static int op(string sql)
        {
            return op(sql, ConfigurationManager.AppSettings["SqlConnStr"]);
        }

        /// <summary>
        /// The connection is never opened here because Fill opens a closed connection itself and
        /// closes it again afterwards.
        /// </summary>
        public static DataTable dtable(string sql, string connectionString, params MySqlParameter[] parameters)
        {
            using var conn = new MySqlConnection(connectionString);
            using var cmd = new MySqlCommand(sql, conn);
            // The parameters are added as given, so one MySqlParameter object cannot be passed to
            // two commands; IndexData copies them for its count query for that reason.
            cmd.Parameters.AddRange(parameters);
            var table = new DataTable();
            using var adapter = new MySqlDataAdapter(cmd);
            adapter.Fill(table);
            return table;
        }

        public static int op(string sql, string connectionString, params MySqlParameter[] parameters)
        {
            using var conn = new MySqlConnection(connectionString);
            // ExecuteNonQuery needs an open connection, unlike Fill, so op opens it first.
            conn.Open();
            using var cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddRange(parameters);
            // The result is the affected-row count, for example 0 when an update's where clause
            // matches nothing.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// DES-CBC decrypt of base64 text; the first 8 bytes of the key are both key and IV.
        /// </summary>
        public static string DesDecrypt(string cipher, string key)
        {
            // The key is padded with spaces and cut to 8 characters, so "abc" becomes "abc"
            // followed by five spaces, and only the first 8 characters of a longer key count.
            byte[] keyBytes = Encoding.UTF8.GetBytes(key.PadRight(8).Substring(0, 8));
            using var des = DES.Create();
            des.Key = keyBytes;
            des.IV = keyBytes;
            byte[] input = Convert.FromBase64String(cipher);
            // DecryptCbc takes the IV as its argument and uses PKCS7 padding, so text that is not
            // base64 throws FormatException and a wrong key or bad padding throws
            // CryptographicException.
            return Encoding.UTF8.GetString(des.DecryptCbc(input, keyBytes));
        }
    }
}

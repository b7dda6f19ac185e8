/*
 * Copies every row of a named table from the Pxc1 source database into the same table on the
 * dbconn database, row by row, with hand-built SQL. Start reads source rows whose Id is above a
 * cursor i. For each row it checks the target for that Id and issues an UPDATE if the row is there
 * and an INSERT if not. The cursor moves to each row's Id, and the outer loop queries again until
 * the source returns no rows; the last Id is then stored in Redis under "Start"+table+"Id". The
 * table name goes into the SQL exactly as it is given.
 */
using System;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System.Linq.Expressions;
using MySystem.Models;
using Library;
using Newtonsoft.Json;
using System.Data.Common;
using Microsoft.Extensions.Configuration;
using Pomelo.EntityFrameworkCore.MySql.Scaffolding.Internal;
using System.Linq;
using System.Data;

/// <summary>
/// 公共服务
/// </summary>
namespace MySystem
{
    public class PublicTableHelper
    {
        public static readonly PublicTableHelper Instance = new PublicTableHelper();

        private PublicTableHelper() { }

        /// <summary>
        /// 公共服务
        /// </summary>
        public string Start(string table)
        {
            bool flag = true;
            // OtherMySqlConn.connstr is kept per run (async flow), so this points only this run's
            // raw SQL at the Pxc1 source; concurrent runs keep their own connection string.
            OtherMySqlConn.connstr = Library.ConfigurationManager.AppSettings["Pxc1SqlConnStr"].ToString();
            string msg = "success";
            // Cursor over source Ids. It always starts at 0, so each run walks the whole table,
            // and the value saved to Redis at the end is not read back here.
            int i = 0;
            while (flag)
            {
                // Remembers the cursor before this query, so the catch can tell whether any row
                // moved it.
                int start = i;
                try
                {
                    // There is no LIMIT, so one query returns every remaining row. The next pass
                    // of the outer loop is what confirms the end, when its query comes back empty.
                    DataTable dt = OtherMySqlConn.dtable("select * from " + table + " where Id>" + i.ToString() + " order by Id");
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // The cursor moves before the row is written, so a row that throws is
                            // skipped, because the next query starts after its Id.
                            i = int.Parse(function.CheckInt(row["Id"].ToString()));
                            string upsql = "";
                            string sql = "";
                            // The columns of this result come from the target's schema even when
                            // no row matches. They decide which fields are copied and how, and
                            // each field is read from the source row by column name.
                            DataTable dt2 = dbconn.dtable("select * from " + table + " where Id=" + i.ToString());
                            if (dt2.Rows.Count > 0)
                            {
                                foreach (DataColumn dc in dt2.Columns)
                                {
                                    // Null and empty values are left out, so an UPDATE keeps the
                                    // target's current value for them and an INSERT leaves them
                                    // out of its column list.
                                    if (!string.IsNullOrEmpty(row[dc.ColumnName].ToString()))
                                    {
                                        // Only int, decimal and ulong columns are written
                                        // unquoted; every other type, DateTime included, goes in
                                        // as a quoted string.
                                        if (dc.DataType == typeof(int) || dc.DataType == typeof(decimal) || dc.DataType == typeof(ulong))
                                        {
                                            upsql += dc.ColumnName + "=" + row[dc.ColumnName].ToString() + ",";
                                        }
                                        else
                                        {
                                            string val = "";
                                            if (dc.DataType == typeof(DateTime))
                                            {
                                                val = DateTime.Parse(row[dc.ColumnName].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                                            }
                                            else
                                            {
                                                val = row[dc.ColumnName].ToString();
                                            }
                                            // Doubles backslashes and single quotes so the value
                                            // stays inside its quotes; for example it's becomes
                                            // it''s.
                                            val = val.Replace("\\", "\\\\").Replace("'", "''");
                                            upsql += dc.ColumnName + "='" + val + "',";
                                        }
                                    }
                                }
                                upsql = upsql.TrimEnd(',');
                                string _sql = "update " + table + " set " + upsql + " where Id=" + i.ToString();
                                dbconn.op(_sql);
                            }
                            else
                            {
                                foreach (DataColumn dc in dt2.Columns)
                                {
                                    if (!string.IsNullOrEmpty(row[dc.ColumnName].ToString()))
                                    {
                                        upsql += dc.ColumnName + ",";
                                        if (dc.DataType == typeof(int) || dc.DataType == typeof(decimal) || dc.DataType == typeof(ulong))
                                        {
                                            sql += row[dc.ColumnName].ToString() + ",";
                                        }
                                        else
                                        {
                                            string val = "";
                                            if (dc.DataType == typeof(DateTime))
                                            {
                                                val = DateTime.Parse(row[dc.ColumnName].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                                            }
                                            else
                                            {
                                                val = row[dc.ColumnName].ToString();
                                            }
                                            val = val.Replace("\\", "\\\\").Replace("'", "''");
                                            sql += "'" + val + "',";
                                        }
                                    }
                                }
                                upsql = upsql.TrimEnd(',');
                                sql = sql.TrimEnd(',');
                                string _sql = "insert into " + table + " (" + upsql + ") values (" + sql + ")";
                                dbconn.op(_sql);
                            }
                            i = int.Parse(function.CheckInt(row["Id"].ToString()));
                        }
                    }
                    else
                    {
                        flag = false;
                        RedisDbconn.Instance.Set("Start" + table + "Id", i);
                    }
                }
                catch (Exception ex)
                {
                    ErrorMsg em = new ErrorMsg();
                    em.Time = DateTime.Now;
                    em.ErrorContent = ex.ToString();
                    RedisDbconn.Instance.AddList(table + ":Error", em);
                    // Stops only when the failure came before any row moved the cursor, such as a
                    // failed source query. With start 0 and rows 1, 2 and 3 where row 3 throws, i
                    // is 3, so the loop carries on and queries from Id > 3.
                    if (i == start)
                    {
                        flag = false;
                        msg = ex.Message;
                    }
                }
            }
            // The connection string is cleared so later OtherMySqlConn calls in this run cannot reach
            // the source by accident.
            OtherMySqlConn.connstr = "";
            return msg;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Http;
using MySql.Data.MySqlClient;

namespace Library
{
    /// <summary>
    /// The table CRUD behind the admin lists, on the connection in OtherMySqlConn.connstr.
    /// Tables maps each table to its columns (column → type), so only columns the table has are written.
    /// </summary>
    public class AdminContentOther
    {
        protected HttpContext context;
        protected Dictionary<string, Dictionary<string, string>> tables;

        public AdminContentOther(HttpContext context, Dictionary<string, Dictionary<string, string>> tables)
        {
            this.context = context;
            this.tables = tables;
        }

        protected virtual string ConnStr
        {
            get { return OtherMySqlConn.connstr; }
        }

        /// <summary>
        /// One page of the table in the layui table shape: code, msg, count and data, and search: the searched
        /// columns and their modes, which the list screen gives an input each.
        /// fieldsSearch maps a column to its search mode (1 and any other equal, 2 like v%, 3 date range
        /// "a - b", 5 like %v, 31 and 32 the lower and upper bound of the column named without its s/e
        /// prefix); the value is read from the request under the field's name, and "0" filters nothing.
        /// </summary>
        public Dictionary<string, object> IndexData<T>(string tableCode, Dictionary<string, T> fieldsSearch, string orderBy, string flag, int page, int limit, string extraWhere = "", string columns = "*", bool count = true)
        {
            var parameters = new List<MySqlParameter>();
            string where = " where 1=1";
            foreach (var field in fieldsSearch)
            {
                string value = RequestValue(field.Key);
                if (string.IsNullOrEmpty(value) || value == "0") continue;
                string name = "@s" + parameters.Count;
                switch (field.Value?.ToString())
                {
                    case "2": where += " and " + field.Key + " like " + name; value = value + "%"; break;
                    case "5": where += " and " + field.Key + " like " + name; value = "%" + value; break;
                    case "31": where += " and " + field.Key.Substring(1) + ">=" + name; break;
                    case "32": where += " and " + field.Key.Substring(1) + "<=" + name; break;
                    case "3":
                        string[] range = value.Split(new string[] { " - " }, StringSplitOptions.None);
                        where += " and " + field.Key + ">=" + name + " and " + field.Key + "<=" + name + "e";
                        parameters.Add(new MySqlParameter(name + "e", range[range.Length - 1].Trim() + (range[range.Length - 1].Trim().Length <= 10 ? " 23:59:59" : "")));
                        value = range[0].Trim();
                        break;
                    default: where += " and " + field.Key + "=" + name; break;
                }
                parameters.Add(new MySqlParameter(name, value));
            }
            where += extraWhere;
            var result = new Dictionary<string, object>();
            DataTable rows = dbconn.dtable("select " + (string.IsNullOrEmpty(columns) ? "*" : columns) + " from " + tableCode + where + (string.IsNullOrEmpty(orderBy) ? "" : " order by " + orderBy) + " limit " + Math.Max(0, (page - 1) * limit) + "," + limit, ConnStr, parameters.ToArray());
            var data = new List<Dictionary<string, object>>();
            foreach (DataRow row in rows.Rows)
            {
                var item = new Dictionary<string, object>();
                foreach (DataColumn column in rows.Columns)
                {
                    item[column.ColumnName] = row[column] is DBNull ? "" : row[column];
                }
                data.Add(item);
            }
            object total = count ? dbconn.dtable("select count(*) from " + tableCode + where, ConnStr, parameters.Select(p => new MySqlParameter(p.ParameterName, p.Value)).ToArray()).Rows[0][0] : data.Count;
            result.Add("code", 0);
            result.Add("msg", "");
            result.Add("count", Convert.ToInt32(total));
            result.Add("data", data);
            result.Add("search", fieldsSearch.ToDictionary(f => f.Key, f => f.Value?.ToString()));
            return result;
        }

        /// <summary>
        /// Inserts a row and returns its Id. With id above 0 the row takes that Id; with stamp the
        /// row gets CreateDate, UpdateDate and CreateMan when the table has them and they are not given.
        /// </summary>
        public int Add<T>(string tableCode, Dictionary<string, T> fields, int id = 0, bool stamp = false)
        {
            var values = Known(tableCode, fields);
            if (id > 0) values["Id"] = id;
            if (stamp)
            {
                Stamp(tableCode, values, "CreateDate", DateTime.Now);
                Stamp(tableCode, values, "UpdateDate", DateTime.Now);
                Stamp(tableCode, values, "CreateMan", function.GetCookie(context, "SysUserName"));
            }
            string sql = "insert into " + tableCode + " (" + string.Join(",", values.Keys) + ") values (" + string.Join(",", values.Keys.Select(k => "@" + k)) + "); select last_insert_id();";
            return Convert.ToInt32(dbconn.dtable(sql, ConnStr, Parameters(values)).Rows[0][0]);
        }

        /// <summary>
        /// Updates the row with that Id; returns the number of rows changed.
        /// </summary>
        public int Edit<T>(string tableCode, Dictionary<string, T> fields, int id)
        {
            var values = Known(tableCode, fields);
            values.Remove("Id");
            if (values.Count == 0) return 0;
            string sql = "update " + tableCode + " set " + string.Join(",", values.Keys.Select(k => k + "=@" + k)) + " where Id=@Id";
            values["Id"] = id;
            return dbconn.op(sql, ConnStr, Parameters(values));
        }

        /// <summary>
        /// Deletes the row with that Id, or each row of a comma list of Ids.
        /// </summary>
        public int Delete(string tableCode, int id)
        {
            return dbconn.op("delete from " + tableCode + " where Id=@Id", ConnStr, new MySqlParameter("@Id", id));
        }

        public int Delete(string tableCode, string ids)
        {
            return ids.Split(',', StringSplitOptions.RemoveEmptyEntries).Sum(id => Delete(tableCode, int.Parse(function.CheckInt(id))));
        }

        public int Sort(string tableCode, int sort, int id)
        {
            return dbconn.op("update " + tableCode + " set Sort=@Sort where Id=@Id", ConnStr, new MySqlParameter("@Sort", sort), new MySqlParameter("@Id", id));
        }

        private string RequestValue(string name)
        {
            var request = context.Request;
            string value = request.Query[name];
            if (string.IsNullOrEmpty(value) && request.HasFormContentType) value = request.Form[name];
            if (string.IsNullOrEmpty(value)) value = request.Query[name + "Data"];
            return value?.Trim();
        }

        private Dictionary<string, object> Known<T>(string tableCode, Dictionary<string, T> fields)
        {
            tables.TryGetValue(tableCode, out var columns);
            var values = new Dictionary<string, object>();
            foreach (var f in fields)
            {
                string column = columns == null ? f.Key : Column(columns, f.Key);
                if (column != null) values[column] = f.Value;
            }
            return values;
        }

        private void Stamp(string tableCode, Dictionary<string, object> values, string column, object value)
        {
            if (tables.TryGetValue(tableCode, out var columns) && (column = Column(columns, column)) != null && !values.ContainsKey(column)) values[column] = value;
        }

        /// <summary>
        /// The table's own spelling of a column named in any case; null when the table has no such column.
        /// </summary>
        private static string Column(Dictionary<string, string> columns, string name)
        {
            return columns.Keys.FirstOrDefault(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
        }

        private static MySqlParameter[] Parameters(Dictionary<string, object> values)
        {
            return values.Select(v => new MySqlParameter("@" + v.Key, v.Value ?? DBNull.Value)).ToArray();
        }
    }

    /// <summary>
    /// The same CRUD on the main database (SqlConnStr), whatever OtherMySqlConn.connstr holds.
    /// </summary>
    public class AdminContent : AdminContentOther
    {
        public AdminContent(HttpContext context, Dictionary<string, Dictionary<string, string>> tables) : base(context, tables) { }

        protected override string ConnStr
        {
            get { return ConfigurationManager.AppSettings["SqlConnStr"]; }
        }
    }

    /// <summary>
    /// The same CRUD, used for the account settings table.
    /// </summary>
    public class AdminContentCustomer : AdminContentOther
    {
        public AdminContentCustomer(HttpContext context, Dictionary<string, Dictionary<string, string>> tables) : base(context, tables) { }
    }
}

/*
 * Looks up one display column of one row by Id, in the SqlConnStr database or, for three tables,
 * the BsSqlConnStr one. Each public getter only names its table, column and setting. Names turns a
 * comma list of ids into comma-joined names by calling Name once per id, one query each.
 */
using System.Collections.Generic;
using System.Linq;
using Library;
using MySql.Data.MySqlClient;

namespace MySystem
{
    /// <summary>
    /// Display names for the ids the admin lists show.
    /// </summary>
    public static class RelationClass
    {
        /// <summary>
        /// The column of the row with that Id, or "" when there is none.
        /// </summary>
        private static string Name(string table, string column, int id, string setting = "SqlConnStr")
        {
            // Only the Id goes in as a parameter; table and column are joined into the SQL text,
            // so callers pass them as fixed literals. The first column of the first row is the
            // answer.
            var rows = dbconn.dtable("select " + column + " from " + table + " where Id=@Id", ConfigurationManager.AppSettings[setting], new MySqlParameter("@Id", id)).Rows;
            // A row whose column is NULL also gives "", since DBNull's text is empty.
            return rows.Count > 0 ? rows[0][0].ToString() : "";
        }

        /// <summary>
        /// The names of a comma list of ids, joined by commas.
        /// </summary>
        private static string Names(string table, string ids)
        {
            // A null list is read as an empty string. Items that function.IsInt rejects are
            // dropped before int.Parse.
            IEnumerable<string> names = (ids ?? "").Split(',').Where(function.IsInt).Select(id => Name(table, "Name", int.Parse(id)));
            // Ids with no row give "" and are left out, so for "3,9" with no row 9 the result is
            // just the name of 3, with no trailing comma.
            return string.Join(",", names.Where(n => n != ""));
        }

        /// <summary>
        /// The List getters go through Names, which always reads the Name column in the SqlConnStr
        /// database.
        /// </summary>
        public static string GetKqProductBrandInfo(int id) { return Name("KqProductBrand", "Name", id); }
        public static string GetKqProductBrandList(string ids) { return Names("KqProductBrand", ids); }
        public static string GetUsersInfo(int id) { return Name("Users", "RealName", id); }
        public static string GetMerchantInfoInfo(int id) { return Name("MerchantInfo", "Name", id); }
        /// <summary>
        /// This getter, GetMsgTemplateInfo and GetSysAdminRoleInfo read the BsSqlConnStr database;
        /// the rest use SqlConnStr.
        /// </summary>
        public static string GetColInfo(int id) { return Name("Col", "ColName", id, "BsSqlConnStr"); }
        public static string GetMsgTemplateInfo(int id) { return Name("MsgTemplate", "Title", id, "BsSqlConnStr"); }
        public static string GetProfitObjectsActivesInfo(int id) { return Name("ProfitObjectsActives", "Name", id); }
        public static string GetProfitObjectsActivesList(string ids) { return Names("ProfitObjectsActives", ids); }
        public static string GetStoreHouseInfo(int id) { return Name("StoreHouse", "StoreName", id); }
        public static string GetPosCouponsInfo(int id) { return Name("PosCoupons", "ExchangeCode", id); }
        public static string GetActivityInfoInfo(int id) { return Name("ActivityInfo", "ActName", id); }
        public static string GetAppVideoInfo(int id) { return Name("AppVideo", "Name", id); }
        public static string GetErpCompanysInfo(int id) { return Name("ErpCompanys", "Name", id); }
        public static string GetKqProductsInfo(int id) { return Name("KqProducts", "Name", id); }
        public static string GetMsgPlacardInfo(int id) { return Name("MsgPlacard", "Title", id); }
        public static string GetPosMachinesTwoInfo(int id) { return Name("PosMachinesTwo", "PosSn", id); }
        public static string GetProductsInfo(int id) { return Name("Products", "ProductName", id); }
        public static string GetStoreMachineApplyInfo(int id) { return Name("StoreMachineApply", "ApplyNo", id); }
        public static string GetUserBackKindInfo(int id) { return Name("UserBackKind", "Name", id); }
        public static string GetUserLevelSetInfo(int id) { return Name("UserLevelSet", "Name", id); }
        public static string GetSysAdminRoleInfo(int id) { return Name("SysAdminRole", "Name", id, "BsSqlConnStr"); }
    }
}

// Stand-in for the maker's client framework class BaseOp: the signed-in session, and database access that runs the
// given SQL on SQLite through the database server stand-in (SqlServerStandIn).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace BaseClient
{
    public static class BaseOp
    {
        // The session, set by the client's sign-in.
        public static long Userid, Orgid, Deptid;
        public static string Dept, Username, Datarang;
        public static DataTable whs = new DataTable();

        private static string connectionString;
        private static readonly Dictionary<string, object> saveValues = new Dictionary<string, object>();
        private static int placeholder;

        [ThreadStatic]
        internal static SqliteConnection Current;

        static BaseOp()
        {
            SqlServerStandIn.RegisterFunctions();
        }

        public static string ConnectionString
        {
            get { return connectionString ?? (connectionString = ReadIniData("DataBase", "ConnectionString", "")); }
            set { connectionString = value; }
        }

        public static DataTable BillReport
        {
            get { return ReturnDataTable("SELECT * FROM BillReport"); }
        }

        public static DataSet ReturnDataSet(string sql)
        {
            var data = new DataSet();
            Run(sql, false, data, null);
            return data;
        }

        public static DataTable ReturnDataTable(string sql)
        {
            return ReturnDataSet(sql).Tables[0];
        }

        public static string ReturnValu(string sql)
        {
            DataTable table = ReturnDataTable(sql);
            if (table.Rows.Count == 0) return "0";
            return Convert.ToString(table.Rows[0][0], CultureInfo.InvariantCulture);
        }

        public static int ExcSql(string sql)
        {
            return Run(sql, true, null, null);
        }

        public static int ExcStr(string sql)
        {
            return Run(sql, false, null, null);
        }

        internal static object Scalar(string sql, params object[] args)
        {
            DataTable table = Query(sql, args).Tables[0];
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        /// <summary>Runs new SQL whose values are given as @p0, @p1, ...</summary>
        internal static DataSet Query(string sql, params object[] args)
        {
            var data = new DataSet();
            Run(sql, true, data, args.Select((a, i) => new { a, i }).ToDictionary(x => "@p" + x.i, x => x.a));
            return data;
        }

        internal static int Run(string sql, bool transaction, DataSet data, Dictionary<string, object> args)
        {
            var values = new Dictionary<string, object>(args ?? (data == null ? saveValues : new Dictionary<string, object>()));
            if (args == null && data == null) saveValues.Clear();
            using (var con = new SqliteConnection(ConnectionString))
            {
                con.Open();
                Current = con;
                SqliteTransaction tr = transaction ? con.BeginTransaction() : null;
                try
                {
                    foreach (var st in SqlServerStandIn.Translate(sql))
                    {
                        using (var cmd = new SqliteCommand(st.Key, con, tr))
                        {
                            foreach (var p in values.Concat(st.Value ?? new Dictionary<string, object>()))
                                if (Regex.IsMatch(st.Key, Regex.Escape(p.Key) + @"(?![\w@#$])"))
                                    cmd.Parameters.AddWithValue(p.Key, p.Value is DateTime ? ((DateTime)p.Value).ToString("yyyy-MM-dd HH:mm:ss") : p.Value ?? DBNull.Value);
                            if (data == null)
                            {
                                cmd.ExecuteNonQuery();
                                continue;
                            }
                            var table = new DataTable(data.Tables.Count == 0 ? "Table" : "Table" + data.Tables.Count);
                            new SqliteDataAdapter(cmd).Fill(table);
                            if (table.Columns.Count > 0) data.Tables.Add(table);
                        }
                    }
                    int changes;
                    using (var cmd = new SqliteCommand("SELECT total_changes()", con, tr))
                        changes = Convert.ToInt32(cmd.ExecuteScalar());
                    if (tr != null) tr.Commit();
                    return changes;
                }
                catch
                {
                    if (tr != null) tr.Rollback();
                    throw;
                }
            }
        }

        public static long GetTableId(string table)
        {
            return Convert.ToInt64(Scalar("INSERT OR IGNORE INTO SysTableId (TableName, LastId) VALUES (@p0, 0); UPDATE SysTableId SET LastId=LastId+1 WHERE TableName=@p0; SELECT LastId FROM SysTableId WHERE TableName=@p0", table.ToUpperInvariant()));
        }

        public static DateTime GetServerDateTime()
        {
            return SqlServerStandIn.Date(Scalar("SELECT GETDATE()"));
        }

        public static DateTime GetServerDate()
        {
            return GetServerDateTime().Date;
        }

        public static string GetSysparaValue(string code)
        {
            return Convert.ToString(Scalar("SELECT ParaValue FROM Syspara WHERE ParaCode=@p0", code));
        }

        /// <summary>The INSERT / UPDATE / DELETE statements for the rows that changed; their values wait for the next ExcSql or ExcStr.</summary>
        public static string ReturnSaveSql(DataTable table, string tableName, string keyColumn)
        {
            var target = new HashSet<string>(Query("PRAGMA table_info(" + tableName + ")").Tables[0].Rows.Cast<DataRow>().Select(r => r["name"].ToString()), StringComparer.OrdinalIgnoreCase);
            var sql = new StringBuilder();
            foreach (DataRow row in table.Rows)
            {
                var columns = table.Columns.Cast<DataColumn>().Where(c => target.Contains(c.ColumnName)).ToList();
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        sql.Append("INSERT INTO " + tableName + " (" + string.Join(",", columns.Select(c => "[" + c.ColumnName + "]")) + ") VALUES (");
                        sql.Append(string.Join(",", columns.Select(c => Value(row[c]))) + ");");
                        break;
                    case DataRowState.Modified:
                        columns = columns.Where(c => !Equals(row[c, DataRowVersion.Original], row[c])).ToList();
                        if (columns.Count == 0) break;
                        sql.Append("UPDATE " + tableName + " SET " + string.Join(",", columns.Select(c => "[" + c.ColumnName + "]=" + Value(row[c]))));
                        sql.Append(" WHERE [" + keyColumn + "]=" + Value(row[keyColumn]) + ";");
                        break;
                    case DataRowState.Deleted:
                        sql.Append("DELETE FROM " + tableName + " WHERE [" + keyColumn + "]=" + Value(row[keyColumn, DataRowVersion.Original]) + ";");
                        break;
                }
            }
            return sql.ToString();
        }

        private static string Value(object value)
        {
            string name = "@sv" + (++placeholder);
            saveValues[name] = value;
            return name;
        }

        public static int PublicSaveData(DataTable table, string tableName, string keyColumn)
        {
            string sql = ReturnSaveSql(table, tableName, keyColumn);
            if (sql.Length == 0) return 0;
            int result = ExcSql(sql);
            if (result > 0) table.AcceptChanges();
            return result;
        }

        /// <summary>The client's notice after a save (its shell refreshes the open windows); nothing to refresh here.</summary>
        public static void OpenSaved()
        {
        }

        public static string ReadIniData(string section, string key, string defaultValue)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BaseClient.ini");
            string current = null;
            if (File.Exists(file))
            {
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2).Trim();
                    else if (line.Contains("=") && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return defaultValue;
        }

        public static DialogResult Msg(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Msg(string text, int type)
        {
            return MessageBox.Show(text, "", type == 2 ? MessageBoxButtons.YesNo : MessageBoxButtons.OK);
        }

        /// <summary>Stand-in for the report printer: writes the data as XML to DefaultDir\report.xml.</summary>
        public static void Print(DataSet data, string report, string a, string b)
        {
            Directory.CreateDirectory(PublicClass.GetDefaultDir());
            data.WriteXml(Path.Combine(PublicClass.GetDefaultDir(), report + ".xml"));
        }
    }
}

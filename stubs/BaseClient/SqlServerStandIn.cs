// Stand-in for the database server (SQL Server, and Oracle for OparateOutStore): it translates the given SQL for
// SQLite just before it runs, never touching text inside quotes, registers the server's functions with SQLite, and
// runs the stand-ins of the stored procedures that the files call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace BaseClient
{
    internal static class SqlServerStandIn
    {
        // Procedure stand-ins: positional arguments are @p0, @p1, ...; named ones keep their names.
        private static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "GetStoreInSheet", "SELECT * FROM StoreIn WHERE StoreID=@p0; SELECT * FROM StoreProgram_ChangeLog WHERE StoreID=@p0" },
            { "GetStoreInWhsWork", "SELECT * FROM StoreIn WHERE StoreID=@p0; SELECT * FROM Storeprogram WHERE StoreID=@p0" },
            { "104-StorageMove", "SELECT * FROM TD_WAREHOUSE_MOVEM WHERE WHSMove_Mid=@p0; SELECT * FROM TD_WAREHOUSE_MOVEB WHERE WHSMove_Mid=@p0" },
            { "WhsShiftAnalyse_P", "SELECT * FROM whsShift_M WHERE MID=@p0; SELECT * FROM whsShift_I WHERE whsShift_Mid=@p0" },
            { "SpWHSBillVoid", "UPDATE whsShift_M SET whsShift_State='作废' WHERE MID=@MID" },
            { "Sd_Serv_Org_Fee_hp", "UPDATE Sd_In_Out_Related SET outday=julianday(@p2)-julianday(inbilldate) WHERE inbilldate BETWEEN @p1 AND @p2 AND CusGid IN (SELECT CustomerGid FROM Cur_Customer WHERE CustomerCode=@p0)" },
        };

        private static readonly string[] Starts = { "SELECT", "INSERT", "UPDATE", "DELETE", "WITH", "EXEC", "EXECUTE" };
        private static readonly string[] CharTypes = { "CHAR", "VARCHAR", "NCHAR", "NVARCHAR", "TEXT" };

        private static bool Is(string tok, string word)
        {
            return tok != null && string.Equals(tok, word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Sig(string tok)
        {
            return !char.IsWhiteSpace(tok[0]) && !tok.StartsWith("--");
        }

        private static bool WordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }

        private static List<string> Tokenize(string sql)
        {
            var toks = new List<string>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int j = i + 1;
                if (char.IsWhiteSpace(c))
                {
                    while (j < n && char.IsWhiteSpace(sql[j])) j++;
                }
                else if (c == '-' && j < n && sql[j] == '-')
                {
                    while (j < n && sql[j] != '\n') j++;
                }
                else if (c == '\'')
                {
                    while (j < n && !(sql[j] == '\'' && (j + 1 >= n || sql[j + 1] != '\''))) j += sql[j] == '\'' ? 2 : 1;
                    if (j >= n) throw new InvalidOperationException("Unclosed quotation mark after the character string " + sql.Substring(i));
                    j = Math.Min(j + 1, n);
                }
                else if (c == '[' || c == '"')
                {
                    j = sql.IndexOf(c == '[' ? ']' : '"', i + 1);
                    // An unclosed [ or double quote runs to the end of the text here, whereas SQL
                    // Server stops with an unclosed-quotation error.
                    j = j < 0 ? n : j + 1;
                }
                else if (char.IsDigit(c))
                {
                    // T-SQL reads "1order" as a number and a keyword
                    while (j < n && (char.IsDigit(sql[j]) || sql[j] == '.' && j + 1 < n && char.IsDigit(sql[j + 1]))) j++;
                    if (j < n && WordChar(sql[j]))
                    {
                        toks.Add(sql.Substring(i, j - i) + " ");
                        i = j;
                        continue;
                    }
                }
                else if (WordChar(c))
                {
                    while (j < n && WordChar(sql[j])) j++;
                }
                else if ("<>!|".IndexOf(c) >= 0 && j < n && "=>|".IndexOf(sql[j]) >= 0)
                {
                    j++;
                }
                toks.Add(sql.Substring(i, j - i));
                i = j;
            }
            return toks;
        }

        /// <summary>The batch as SQLite statements, each with the arguments of the procedure that it stands for.</summary>
        internal static List<KeyValuePair<string, Dictionary<string, object>>> Translate(string sql)
        {
            var result = new List<KeyValuePair<string, Dictionary<string, object>>>();
            foreach (List<string> st in Split(Tokenize(sql)))
            {
                List<string> sig = st.Where(Sig).ToList();
                string proc = null;
                int argAt = 0;
                if (Is(sig[0], "EXEC") || Is(sig[0], "EXECUTE"))
                {
                    proc = sig[1].Trim('[', ']');
                    argAt = 2;
                }
                else if (sig[0].StartsWith("[") && Procedures.ContainsKey(sig[0].Trim('[', ']')))
                {
                    proc = sig[0].Trim('[', ']');
                    argAt = 1;
                }
                if (proc != null)
                {
                    var args = ProcedureArgs(sig.Skip(argAt).ToList());
                    foreach (var inner in Translate(Procedures[proc]))
                        result.Add(new KeyValuePair<string, Dictionary<string, object>>(inner.Key, args));
                    continue;
                }
                result.Add(new KeyValuePair<string, Dictionary<string, object>>(string.Concat(Rewrite(st)), null));
            }
            return result;
        }

        private static List<List<string>> Split(List<string> toks)
        {
            var list = new List<List<string>>();
            var cur = new List<string>();
            int depth = 0;
            string first = null, prev = null;
            foreach (string tok in toks)
            {
                bool start = depth == 0 && first != null && !Is(first, "CREATE") && Starts.Any(s => Is(tok, s))
                    && !(Is(tok, "SELECT") && (Is(prev, "UNION") || Is(prev, "ALL") || prev == ")" && (Is(first, "WITH") || Is(first, "INSERT"))));
                if (start || tok == ";" && depth == 0)
                {
                    if (first != null) list.Add(cur);
                    cur = new List<string>();
                    first = prev = null;
                    if (tok == ";") continue;
                }
                if (tok == "(" || Is(first, "CREATE") && (Is(tok, "BEGIN") || Is(tok, "CASE"))) depth++;
                if (tok == ")" || Is(first, "CREATE") && Is(tok, "END")) depth--;
                cur.Add(tok);
                if (Sig(tok))
                {
                    first = first ?? tok;
                    prev = tok;
                }
            }
            if (first != null) list.Add(cur);
            return list;
        }

        private static Dictionary<string, object> ProcedureArgs(List<string> sig)
        {
            var args = new Dictionary<string, object>();
            var values = new List<List<string>> { new List<string>() };
            foreach (string tok in sig)
            {
                if (tok == ",") values.Add(new List<string>());
                else values[values.Count - 1].Add(tok);
            }
            for (int i = 0; i < values.Count; i++)
            {
                List<string> v = values[i];
                if (v.Count == 0) continue;
                string name = "@p" + i;
                if (v.Count > 2 && v[0].StartsWith("@") && v[1] == "=")
                {
                    name = v[0];
                    v = v.Skip(2).ToList();
                }
                string text = string.Concat(v);
                args[name] = text.StartsWith("'") ? (object)text.Substring(1, text.Length - 2).Replace("''", "'") : text;
            }
            return args;
        }

        private static int NextSig(List<string> t, int i)
        {
            while (i < t.Count && !Sig(t[i])) i++;
            return i;
        }

        private static int PrevSig(List<string> t, int i)
        {
            while (i >= 0 && !Sig(t[i])) i--;
            return i;
        }

        // The arguments inside the parentheses that open at t[open], split at their commas.
        private static List<List<string>> Args(List<string> t, int open, out int close)
        {
            var args = new List<List<string>> { new List<string>() };
            int depth = 0;
            for (close = open; close < t.Count; close++)
            {
                string tok = t[close];
                if (tok == "(" && depth++ == 0) continue;
                if (tok == ")" && --depth == 0) break;
                if (tok == "," && depth == 1) args.Add(new List<string>());
                else args[args.Count - 1].Add(tok);
            }
            return args;
        }

        private static List<string> Rewrite(List<string> st)
        {
            var t = new List<string>();
            for (int i = 0; i < st.Count; i++)
            {
                if (Is(st[i], "dbo") && i + 1 < st.Count && st[i + 1] == ".") i++;
                else if (Is(st[i], "sysdate")) t.Add("GETDATE()");
                else if (Is(st[i], "ISNULL") && st[NextSig(st, i + 1)] == "(") t.Add("IFNULL");
                else t.Add(st[i]);
            }
            t = ConvertToCast(t);
            Top(t);
            int s0 = NextSig(t, 0), s1 = NextSig(t, s0 + 1);
            if (Is(t[s0], "DELETE") && !Is(t[s1], "FROM")) t.Insert(s0 + 1, " FROM");
            if (Is(t[s0], "UPDATE")) t = UpdateFromJoin(t, t[s1]);
            Concatenation(t);
            return t;
        }

        // CONVERT(type, x [, style]) becomes CAST(x AS type).
        private static List<string> ConvertToCast(List<string> t)
        {
            var r = new List<string>();
            for (int i = 0; i < t.Count; i++)
            {
                int open = NextSig(t, i + 1);
                if (Is(t[i], "CONVERT") && open < t.Count && t[open] == "(")
                {
                    // A third, style argument of CONVERT is dropped, so the value converts as a
                    // plain CAST does, unlike SQL Server, which formats dates and numbers by that
                    // style.
                    var args = Args(t, open, out i);
                    r.Add("CAST");
                    r.Add("(");
                    r.AddRange(ConvertToCast(args[1]));
                    r.Add(" AS ");
                    r.AddRange(args[0]);
                    r.Add(")");
                }
                else r.Add(t[i]);
            }
            return r;
        }

        // SELECT TOP n ... becomes SELECT ... LIMIT n.
        private static void Top(List<string> t)
        {
            int depth = 0;
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i] == "(") depth++;
                if (t[i] == ")") depth--;
                int n = NextSig(t, i + 1);
                if (depth == 0 && Is(t[i], "TOP") && n < t.Count)
                {
                    string count = t[n];
                    t.RemoveRange(i, n - i + 1);
                    // The LIMIT goes at the end of the whole statement, so after a UNION it caps
                    // the combined result, while SQL Server's TOP caps only the SELECT it belongs
                    // to.
                    t.Add(" LIMIT " + count);
                    return;
                }
            }
        }

        // UPDATE t SET ... FROM t INNER JOIN a ON c1 INNER JOIN b ON c2 WHERE w
        // becomes UPDATE t SET ... FROM a, b WHERE c1 AND c2 AND w.
        private static List<string> UpdateFromJoin(List<string> t, string target)
        {
            int depth = 0, from = -1, where = t.Count;
            bool join = false;
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i] == "(") depth++;
                if (t[i] == ")") depth--;
                if (depth != 0) continue;
                if (Is(t[i], "FROM") && from < 0) from = i;
                if (Is(t[i], "JOIN") && from >= 0) join = true;
                if (Is(t[i], "WHERE") && from >= 0 && where == t.Count) where = i;
            }
            if (!join) return t;
            var tables = new List<List<string>> { new List<string>() };
            var conditions = new List<List<string>>();
            List<string> cur = tables[0];
            depth = 0;
            for (int i = from + 1; i < where; i++)
            {
                if (t[i] == "(") depth++;
                if (t[i] == ")") depth--;
                if (depth == 0 && Is(t[i], "INNER")) continue;
                if (depth == 0 && Is(t[i], "JOIN")) tables.Add(cur = new List<string>());
                else if (depth == 0 && Is(t[i], "ON")) conditions.Add(cur = new List<string>());
                else cur.Add(t[i]);
            }
            var sig = tables[0].Where(Sig).ToList();
            if (sig.Count == 1 && Is(sig[0], target)) tables.RemoveAt(0);
            var r = t.Take(from).ToList();
            r.Add("FROM " + string.Join(", ", tables.Select(x => string.Concat(x).Trim())) + " WHERE ");
            r.Add(string.Join(" AND ", conditions.Select(x => "(" + string.Concat(x).Trim() + ")")));
            if (where < t.Count) r.Add(" AND (" + string.Concat(t.Skip(where + 1)).Trim() + ")");
            return r;
        }

        // + beside a string literal or a conversion to a character type becomes ||.
        private static void Concatenation(List<string> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i] != "+") continue;
                int l = PrevSig(t, i - 1), r = NextSig(t, i + 1);
                bool text = l >= 0 && t[l].StartsWith("'") || r < t.Count && (t[r].StartsWith("'") || CharCast(t, r));
                if (!text && l >= 0 && t[l] == ")")
                {
                    int depth = 0, open = l;
                    for (; open >= 0; open--)
                    {
                        if (t[open] == ")") depth++;
                        if (t[open] == "(" && --depth == 0) break;
                    }
                    int cast = PrevSig(t, open - 1);
                    text = cast >= 0 && CharCast(t, cast);
                }
                // A + between two other values, such as two text columns, stays +, which SQLite
                // treats as numeric addition, unlike SQL Server, which joins two strings.
                if (text) t[i] = "||";
            }
        }

        private static bool CharCast(List<string> t, int i)
        {
            if (!Is(t[i], "CAST")) return false;
            int depth = 0;
            for (int k = NextSig(t, i + 1); k < t.Count; k++)
            {
                if (t[k] == "(") depth++;
                if (t[k] == ")" && --depth == 0) return false;
                if (depth == 1 && t[k].Trim().Equals("AS", StringComparison.OrdinalIgnoreCase))
                    return CharTypes.Any(c => Is(t[NextSig(t, k + 1)], c));
            }
            return false;
        }

        internal static void RegisterFunctions()
        {
            SqliteFunction.RegisterFunction(typeof(GetDate));
            SqliteFunction.RegisterFunction(typeof(Year));
            SqliteFunction.RegisterFunction(typeof(Month));
            SqliteFunction.RegisterFunction(typeof(ToDate));
            SqliteFunction.RegisterFunction(typeof(Decode));
            SqliteFunction.RegisterFunction(typeof(ShowCtn));
        }

        internal static DateTime Date(object value)
        {
            return value is DateTime ? (DateTime)value : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // This returns local time as text to the whole second, whereas SQL Server's
                // GETDATE gives a datetime value with fractions of a second.
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }

        [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class Year : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] == null || args[0] is DBNull ? null : (object)Date(args[0]).Year;
            }
        }

        [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class Month : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] == null || args[0] is DBNull ? null : (object)Date(args[0]).Month;
            }
        }

        [SqliteFunction(Name = "TO_DATE", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class ToDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // The format argument is not used and the text is parsed with the invariant
                // culture, unlike Oracle's TO_DATE, which reads the value by that format.
                return Date(args[0]).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }

        // DECODE(x, search1, result1, ..., [default])
        [SqliteFunction(Name = "DECODE", Arguments = -1, FuncType = FunctionType.Scalar)]
        private class Decode : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                for (int i = 1; i + 1 < args.Length; i += 2)
                    if (Equals(Convert.ToString(args[0]), Convert.ToString(args[i]))) return args[i + 1];
                return args.Length % 2 == 0 ? args[args.Length - 1] : null;
            }
        }

        // ShowCtn(pdtypeid, qty, 1|2): whole cartons, or units left over, by PDType.Qty (units a carton).
        [SqliteFunction(Name = "ShowCtn", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class ShowCtn : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                decimal qty = Convert.ToDecimal(args[1] is DBNull ? 0 : args[1]);
                object perCarton;
                using (var cmd = new SqliteCommand("SELECT Qty FROM PDType WHERE PDTypeID=@p0", BaseOp.Current))
                {
                    cmd.Parameters.AddWithValue("@p0", args[0]);
                    perCarton = cmd.ExecuteScalar();
                }
                decimal unit = perCarton == null || perCarton is DBNull ? 0 : Convert.ToDecimal(perCarton);
                if (unit <= 0) return Convert.ToInt64(args[2]) == 1 ? 0 : qty;
                return Convert.ToInt64(args[2]) == 1 ? Math.Floor(qty / unit) : qty % unit;
            }
        }
    }
}

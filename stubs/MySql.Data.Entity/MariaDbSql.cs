// Rewrites the T-SQL that EF6's SQL Server generator writes (manifest token "2008") into MariaDB's dialect:
// [x] -> `x` and no [dbo]., N'..' -> '..' (backslashes doubled: MariaDB reads them as escapes), TOP (n) -> LIMIT n at the
// end of that SELECT, CAST/CONVERT types, DATEPART/DATEADD/DATEDIFF, LEN, CHARINDEX, SysDateTime(), MDB_CONCAT -> CONCAT,
// INSERT -> INSERT INTO, and the identity read-back after an INSERT (@@ROWCOUNT, scope_identity()) as a second statement.
// Skip/Take paging comes as row_number() OVER (...), which MariaDB runs as it is. CROSS/OUTER APPLY has no MariaDB form.
// A correlated derived table in FROM (EF's Any inside Any), which MariaDB refuses, is inlined: see InlineCorrelated.
// The text is cut into tokens and nested into parenthesised groups, so each rewrite sees whole function calls and SELECT levels.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySql.Data.Entity
{
    static class MariaDbSql
    {
        public const string ConcatFunction = "MDB_CONCAT";

        sealed class Group : List<object> { }   // items: string tokens and nested groups

        static readonly Dictionary<string, string> Parts = new Dictionary<string, string>
        {
            { "year", "YEAR" }, { "month", "MONTH" }, { "day", "DAYOFMONTH" }, { "dayofyear", "DAYOFYEAR" },
            { "hour", "HOUR" }, { "minute", "MINUTE" }, { "second", "SECOND" },
        };

        public static string Translate(string tsql)
        {
            int pos = 0;
            var root = Parse(Tokenize(tsql), ref pos);
            InlineCorrelated(root);
            Rewrite(root, "INSERT".Equals(root.OfType<string>().FirstOrDefault(t => t != " "), StringComparison.OrdinalIgnoreCase));
            return Join(root);
        }

        static List<string> Tokenize(string s)
        {
            var tokens = new List<string>();
            for (int i = 0, j; i < s.Length; i = j)
            {
                char c = s[i];
                j = i + 1;
                if (char.IsWhiteSpace(c))
                {
                    while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
                    tokens.Add(" ");
                }
                else if (c == '\'' || (c == 'N' && j < s.Length && s[j] == '\''))
                {
                    int open = c == '\'' ? i : j;
                    for (j = open + 1; ; j += 2)
                    {
                        j = s.IndexOf('\'', j);
                        if (j + 1 >= s.Length || s[j + 1] != '\'') break;
                    }
                    j++;
                    tokens.Add("'" + s.Substring(open + 1, j - open - 2).Replace("\\", "\\\\") + "'");
                }
                else if (c == '[')
                {
                    j = s.IndexOf(']', i) + 1;
                    var name = s.Substring(i + 1, j - i - 2);
                    if (name == "dbo" && j < s.Length && s[j] == '.') j++;
                    else tokens.Add("`" + name + "`");
                }
                else if (IsWordChar(c))
                {
                    while (j < s.Length && IsWordChar(s[j])) j++;
                    tokens.Add(s.Substring(i, j - i));
                }
                else tokens.Add(c.ToString());
            }
            return tokens;
        }

        static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '$' || c == '#';
        }

        static Group Parse(List<string> tokens, ref int pos)
        {
            var g = new Group();
            while (pos < tokens.Count)
            {
                var t = tokens[pos++];
                if (t == "(") g.Add(Parse(tokens, ref pos));
                else if (t == ")") break;
                else g.Add(t);
            }
            return g;
        }

        static string Join(IEnumerable<object> items)
        {
            return string.Concat(items.Select(x => x is Group ? "(" + Join((Group)x) + ")" : (string)x));
        }

        static int NextItem(Group g, int i)
        {
            do i++; while (i < g.Count && " ".Equals(g[i]));
            return i;
        }

        static readonly string[] Clauses = { "GROUP", "ORDER", "HAVING", "UNION", "INTERSECT", "EXCEPT" };

        static bool Is(object x, string word)
        {
            return word.Equals(x as string, StringComparison.OrdinalIgnoreCase);
        }

        static IEnumerable<object> Tokens(Group g)
        {
            return g.SelectMany(x => x is Group ? Tokens((Group)x) : new[] { x }).Where(x => !" ".Equals(x));
        }

        // FROM (SELECT a.x AS y, ... FROM t AS a [WHERE c]) AS p, where the inner SELECT refers to an alias it does not define
        // ("Unknown column" on MariaDB), becomes FROM t AS a, with c ANDed into the enclosing WHERE and p.y read as a.x.
        static void InlineCorrelated(Group g)
        {
            foreach (var child in g.OfType<Group>()) InlineCorrelated(child);
            for (int i = 0; i < g.Count; i++)
            {
                var d = g[i] as Group;
                int asAt = NextItem(g, i), nameAt = NextItem(g, asAt);
                if (d == null || nameAt >= g.Count || !Is(g[asAt], "AS") || !Is(g.Take(i).LastOrDefault(x => !" ".Equals(x)), "FROM")) continue;
                var w = d.Where(x => !" ".Equals(x)).ToList();
                int from = w.FindIndex(x => Is(x, "FROM"));
                if (from < 6 || from % 6 != 0 || !Is(w[0], "SELECT") || w.Count < from + 4 || w[from + 1] is Group || !Is(w[from + 2], "AS")
                    || w.Count > from + 4 && !Is(w[from + 4], "WHERE")
                    || w.Any(x => Clauses.Concat(new[] { "DISTINCT", "TOP" }).Any(k => Is(x, k)))
                    || Enumerable.Range(0, from / 6).Select(n => 6 * n + 1).Any(k => !".".Equals(w[k + 1]) || !Is(w[k + 3], "AS") || k + 5 < from && !",".Equals(w[k + 5])))
                    continue;
                var tokens = Tokens(d).ToList();
                if (!tokens.Where((t, k) => k + 1 < tokens.Count && ".".Equals(tokens[k + 1])).Except(tokens.Where((t, k) => k > 0 && Is(tokens[k - 1], "AS"))).Any())
                    continue;
                var columns = Enumerable.Range(0, from / 6).ToDictionary(n => w[6 * n + 5], n => w.GetRange(6 * n + 1, 3));
                var cond = new Group();
                if (w.Count > from + 4) cond.AddRange(d.Skip(d.IndexOf(w[from + 4]) + 1));
                Rename(g, g[nameAt], columns);
                g.RemoveRange(i, nameAt - i + 1);
                g.InsertRange(i, new[] { w[from + 1], " ", "AS", " ", w[from + 3] });
                if (cond.Count == 0) continue;
                int end = g.FindIndex(i, x => Clauses.Any(k => Is(x, k)));
                if (end < 0) end = g.Count;
                int where = g.FindIndex(i, end - i, x => Is(x, "WHERE"));
                if (where < 0) { g.InsertRange(end, new object[] { " WHERE ", cond, " " }); continue; }
                var rest = new Group();
                rest.AddRange(g.GetRange(where + 1, end - where - 1));
                g.RemoveRange(where + 1, end - where - 1);
                g.InsertRange(where + 1, new object[] { " ", cond, " AND ", rest, " " });
            }
        }

        static void Rename(Group g, object name, Dictionary<object, List<object>> columns)
        {
            for (int i = 0; i < g.Count; i++)
            {
                if (g[i] is Group) Rename((Group)g[i], name, columns);
                else if (name.Equals(g[i]) && i + 2 < g.Count && ".".Equals(g[i + 1]))
                {
                    var column = columns[g[i + 2]];
                    g.RemoveRange(i, 3);
                    g.InsertRange(i, column);
                }
            }
        }

        static void Rewrite(Group g, bool insert)
        {
            foreach (var child in g.OfType<Group>()) Rewrite(child, false);
            for (int i = 0; i < g.Count; i++)
            {
                var word = g[i] as string;
                if (word == null) continue;
                int next = NextItem(g, i);
                switch (word.ToUpperInvariant())
                {
                    case "APPLY":
                        throw new NotSupportedException("MariaDB has no CROSS/OUTER APPLY; the query needs another LINQ shape: " + Join(g));
                    case "@@ROWCOUNT":
                        g[i] = "ROW_COUNT()";
                        break;
                    case "INSERT":
                        g.Insert(i + 1, " INTO");
                        break;
                    case "SELECT":   // the identity read-back after an INSERT is a second statement
                        if (insert) g.Insert(i++, ";");
                        break;
                    case "TOP":
                        var limit = " LIMIT " + Join((Group)g[next]);
                        g.RemoveRange(i, next - i + 1);
                        int end = i;
                        while (end < g.Count && !new[] { "UNION", "INTERSECT", "EXCEPT" }.Contains((g[end] as string ?? "").ToUpperInvariant())) end++;
                        g.Insert(end, end < g.Count ? limit + " " : limit);
                        break;
                    default:
                        var call = next < g.Count ? g[next] as Group : null;
                        var text = call == null ? null : Function(word.ToUpperInvariant(), call);
                        if (text == null) break;
                        g.RemoveRange(i, next - i + 1);
                        g.Insert(i, text);
                        break;
                }
            }
        }

        // A function call of the SQL Server generator, with its arguments already rewritten; null if it stays as it is.
        static string Function(string name, Group g)
        {
            var args = new List<string> { "" };
            foreach (var x in g)
            {
                if (",".Equals(x)) args.Add("");
                else args[args.Count - 1] += x is Group ? "(" + Join((Group)x) + ")" : (string)x;
            }
            var a = args.Select(x => x.Trim()).ToArray();
            switch (name)
            {
                case "CAST":
                    int asAt = g.FindLastIndex(x => "AS".Equals(x as string, StringComparison.OrdinalIgnoreCase));
                    return "CAST(" + Join(g.Take(asAt)) + "AS " + Type(Join(g.Skip(asAt + 1))) + ")";
                case "CONVERT":   // convert(datetime2, '2024-01-02 03:04:05.0000000', 121): a DateTime constant
                    return "CAST(" + a[1] + " AS " + Type(a[0]) + ")";
                case "DATEPART":
                    // A datepart missing from Parts, such as week, weekday or millisecond, all of
                    // which SQL Server's DATEPART accepts, throws KeyNotFoundException here.
                    return Parts[a[0].ToLowerInvariant()] + "(" + a[1] + ")";
                case "DATEADD":   // same argument order as TIMESTAMPADD(unit, n, x)
                    return "TIMESTAMPADD(" + a[0].ToUpperInvariant() + ", " + a[1] + ", " + a[2] + ")";
                case "DATEDIFF":   // SQL Server counts the unit boundaries crossed from a[1] to a[2]
                    switch (a[0].ToLowerInvariant())
                    {
                        case "year": return "(YEAR(" + a[2] + ") - YEAR(" + a[1] + "))";
                        case "month": return "PERIOD_DIFF(EXTRACT(YEAR_MONTH FROM " + a[2] + "), EXTRACT(YEAR_MONTH FROM " + a[1] + "))";
                        case "day": return "DATEDIFF(" + a[2] + ", " + a[1] + ")";
                        case "hour": return "(FLOOR(TO_SECONDS(" + a[2] + ") / 3600) - FLOOR(TO_SECONDS(" + a[1] + ") / 3600))";
                        case "minute": return "(FLOOR(TO_SECONDS(" + a[2] + ") / 60) - FLOOR(TO_SECONDS(" + a[1] + ") / 60))";
                        case "second": return "(TO_SECONDS(" + a[2] + ") - TO_SECONDS(" + a[1] + "))";
                        default: throw new NotSupportedException("DATEDIFF(" + a[0] + ") has no MariaDB rewrite here");
                    }
                // CHAR_LENGTH counts trailing spaces, which SQL Server's LEN leaves out: 'ab  '
                // gives 4 here and 2 on SQL Server.
                case "LEN": return "CHAR_LENGTH(" + Join(g) + ")";
                case "CHARINDEX": return "LOCATE(" + Join(g) + ")";
                // NOW(6) keeps microseconds, one fractional digit fewer than SYSDATETIME's seven.
                case "SYSDATETIME": return "NOW(6)";
                case "SYSUTCDATETIME": return "UTC_TIMESTAMP(6)";
                case "SCOPE_IDENTITY": return "LAST_INSERT_ID()";
                case ConcatFunction: return "CONCAT(" + Join(g) + ")";
                default: return null;
            }
        }

        // SQL Server type of a CAST/CONVERT -> MariaDB CAST type.
        static string Type(string sqlType)
        {
            var t = sqlType.Trim().ToLowerInvariant();
            var name = t.Split('(')[0].Trim();
            switch (name)
            {
                // CAST to SIGNED keeps the value as it is: casting 5 to bit gives 5 here where SQL
                // Server gives 1, and casting 300 to tinyint gives 300 where SQL Server raises an
                // overflow error.
                case "bit": case "tinyint": case "smallint": case "int": case "bigint": return "SIGNED";
                case "decimal": case "numeric": return "DECIMAL" + t.Substring(name.Length);
                case "money": return "DECIMAL(19,4)";
                // real is 4 bytes on SQL Server but becomes an 8-byte DOUBLE here, so digits that
                // SQL Server would round away are kept.
                case "float": case "real": return "DOUBLE";
                case "date": return "DATE";
                case "time": return "TIME(6)";
                // smalldatetime, rounded to the minute on SQL Server, and datetime, rounded to
                // about 1/300 second, both keep microseconds here.
                case "datetime": case "datetime2": case "smalldatetime": return "DATETIME(6)";
                // The length of binary(n) or varbinary(n) is dropped, so the value is not padded
                // or cut to n bytes as it is on SQL Server.
                case "binary": case "varbinary": return "BINARY";
                // Other types, the string types among them, become CHAR with no length, so CAST(x
                // AS nvarchar(3)) keeps the whole string where SQL Server cuts it to three
                // characters.
                default: return "CHAR";
            }
        }
    }
}

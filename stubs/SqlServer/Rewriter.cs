// Stand-in for Microsoft SQL Server (part of the TDS endpoint): rewrites one T-SQL statement into
// PostgreSQL's dialect, token by token. General rules only (syntax and functions), no rule for a given query.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    public sealed class Translated
    {
        public string Sql;
        public List<string> Names;            // names of the top-level select list as written ("" no name, null for *)
        public string Head;                    // first keyword
        public string DdlTable;                // table created/altered: its written name
        public List<string> DdlColumns = new List<string>();
        public string InsertTable;             // INSERT: target table and the columns it names
        public List<string> InsertColumns;
    }

    public static class Rewriter
    {
        // PostgreSQL reserved words that T-SQL lets stand as plain names: always quoted.
        static readonly HashSet<string> PgOnlyReserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "analyse", "analyze", "array", "asymmetric", "both", "concurrently", "do", "freeze", "ilike", "initially", "lateral",
          "leading", "limit", "offset", "only", "placing", "returning", "similar", "symmetric", "trailing", "variadic", "window",
          "verbose", "overlaps", "isnull", "notnull", "collation", "deferrable" };

        static readonly HashSet<string> NotFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "IN", "EXISTS", "VALUES", "AS", "ON", "AND", "OR", "NOT", "WHERE", "FROM", "JOIN", "SELECT", "INTO", "WHEN", "THEN",
          "ELSE", "SET", "BY", "HAVING", "TABLE", "UNION", "ALL", "DISTINCT", "IS", "LIKE", "CASE", "END", "OVER", "USING", "ANY", "SOME" };

        public static int Match(List<Tok> t, int i)
        {
            int d = 0;
            for (int j = i; j < t.Count; j++)
            {
                if (t[j].Is("(")) d++;
                else if (t[j].Is(")")) { d--; if (d == 0) return j; }
            }
            throw new SqlError(102, "Incorrect syntax: unbalanced parentheses.");
        }

        public static List<List<Tok>> SplitCommas(List<Tok> t) => SplitAt(t, x => x.Is(","), false);

        static List<List<Tok>> SplitAt(List<Tok> t, Func<Tok, bool> sep, bool keepSep)
        {
            var r = new List<List<Tok>>(); var cur = new List<Tok>(); int d = 0;
            foreach (var x in t)
            {
                if (x.Is("(")) d++; else if (x.Is(")")) d--;
                if (d == 0 && sep(x)) { r.Add(cur); cur = new List<Tok>(); if (keepSep) cur.Add(x); continue; }
                cur.Add(x);
            }
            r.Add(cur);
            return r;
        }

        static int FindTop(List<Tok> t, int from, params string[] words)
        {
            int d = 0;
            for (int i = from; i < t.Count; i++)
            {
                if (t[i].Is("(")) d++; else if (t[i].Is(")")) d--;
                else if (d == 0 && t[i].Kind == TK.Word && words.Any(w => t[i].Is(w))) return i;
            }
            return -1;
        }

        static Tok W(string s, bool sp = true) => new Tok(TK.Word, s, sp);
        static Tok O(string s, bool sp = false) => new Tok(TK.Op, s, sp);
        static List<Tok> Ws(string s) => Lexer.Lex(s).Select(x => { x.Space = true; return x; }).ToList();

        [ThreadStatic] static Func<string, string, string> columnType;

        // columnType(table, column) gives a column's PostgreSQL type, for '' assigned to non-character columns.
        public static Translated Translate(List<Tok> src, Func<Tok, Tok> variable, Func<string, string, string> colType = null)
        {
            columnType = colType;
            var t = Prepass(src, variable);
            var r = new Translated { Head = t.Count > 0 ? t[0].Text.ToUpperInvariant() : "" };
            if (t.Count == 0) { r.Sql = ""; return r; }
            List<Tok> o;
            if (t[0].Is("CREATE") && t.Count > 2 && t[1].Is("TABLE")) o = CreateTable(t, r);
            else if (t[0].Is("ALTER") && t.Count > 2 && t[1].Is("TABLE")) o = AlterTable(t, r);
            else if (t[0].Is("CREATE") && FindTop(t, 0, "INDEX") > 0) o = CreateIndex(Clean(t));
            else if (t[0].Is("UPDATE")) o = Walk(Update(t));
            else if (t[0].Is("DELETE")) o = Walk(Delete(t));
            else if (t[0].Is("INSERT")) o = Walk(Insert(t, r));
            else if (t[0].Is("SELECT")) o = Walk(SelectLevel(t, r));
            else o = Walk(t);
            r.Sql = Lexer.Render(o);
            return r;
        }

        // Names, quoting, variables, dbo. prefixes, @@functions.
        static List<Tok> Prepass(List<Tok> src, Func<Tok, Tok> variable)
        {
            var t = new List<Tok>();
            for (int i = 0; i < src.Count; i++)
            {
                var x = src[i].Clone();
                if (x.IsName && x.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < src.Count && src[i + 1].Is("."))
                {
                    if (t.Count >= 2 && t[t.Count - 1].Is(".") && t[t.Count - 2].IsName) { x.Space = t[t.Count - 2].Space; t.RemoveRange(t.Count - 2, 2); }
                    i++; if (i + 1 < src.Count) { var n = src[i + 1].Clone(); n.Space = x.Space; t.Add(n); i++; }
                    continue;
                }
                if (x.Kind == TK.Word && PgOnlyReserved.Contains(x.Text) && !(i + 1 < src.Count && src[i + 1].Is("("))) x.Kind = TK.Quoted;
                if (x.Kind == TK.Word && x.Text.StartsWith("#")) x.Kind = TK.Quoted;
                if (x.Kind == TK.Var) x = variable(x);
                t.Add(x);
            }
            return t;
        }

        // Recursion over parentheses: sub-queries and function calls.
        static List<Tok> Walk(List<Tok> t)
        {
            var o = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.Is("("))
                {
                    int j = Match(t, i);
                    var inner = t.GetRange(i + 1, j - i - 1);
                    var fn = o.Count > 0 && o[o.Count - 1].Kind == TK.Word && !NotFunctions.Contains(o[o.Count - 1].Text) ? o[o.Count - 1] : null;
                    if (fn != null) { o.RemoveAt(o.Count - 1); o.AddRange(Func(fn, inner)); }
                    else { o.Add(k); o.AddRange(Query(inner)); o.Add(t[j]); }
                    i = j; continue;
                }
                o.Add(k);
            }
            return o;
        }

        static List<Tok> Query(List<Tok> t) => t.Count > 0 && t[0].Is("SELECT") ? Walk(SelectLevel(t, null)) : Walk(t);

        static List<Tok> Join(List<List<Tok>> parts)
        {
            var o = new List<Tok>();
            for (int i = 0; i < parts.Count; i++) { if (i > 0) o.Add(O(",")); o.AddRange(parts[i]); }
            return o;
        }

        static List<Tok> Call(Tok fn, string name, List<Tok> inner)
        {
            var o = new List<Tok> { new Tok(TK.Word, name, fn.Space), O("(") };
            o.AddRange(inner); o.Add(O(")")); return o;
        }

        static List<Tok> Func(Tok fn, List<Tok> inner)
        {
            string n = fn.Text.ToUpperInvariant();
            var args = SplitCommas(inner);
            switch (n)
            {
                case "COUNT":
                    {
                        var o = new List<Tok> { new Tok(TK.Word, "CAST", fn.Space), O("(") };
                        o.AddRange(Call(fn, "count", Walk(inner))); o.Add(W("AS")); o.Add(W("integer")); o.Add(O(")"));
                        return o;
                    }
                case "ISNULL": return Call(fn, "COALESCE", Walk(inner));
                case "SUM": return Call(fn, "tds_sum", Walk(inner));
                case "AVG": return Call(fn, "tds_avg", Walk(inner));
                case "CHAR": case "NCHAR": return Call(fn, "chr", Walk(inner));
                case "CAST":
                    {
                        int a = -1, d = 0;
                        for (int i = 0; i < inner.Count; i++) { if (inner[i].Is("(")) d++; else if (inner[i].Is(")")) d--; else if (d == 0 && inner[i].Is("AS")) a = i; }
                        if (a < 0) return Call(fn, fn.Text, Walk(inner));
                        return CastTo(fn, Walk(inner.GetRange(0, a)), inner.GetRange(a + 1, inner.Count - a - 1), null);
                    }
                case "CONVERT":
                    if (args.Count < 2) return Call(fn, fn.Text, Walk(inner));
                    return CastTo(fn, Walk(args[1]), args[0], args.Count > 2 ? Walk(args[2]) : null);
                case "DATEPART": case "DATEADD": case "DATEDIFF":
                    {
                        var parts = args.Select(Walk).ToList();
                        if (args[0].Count == 1 && args[0][0].IsName) parts[0] = new List<Tok> { new Tok(TK.Str, args[0][0].Text.ToLowerInvariant(), false) };
                        return Call(fn, fn.Text.ToLowerInvariant(), Join(parts));
                    }
            }
            return Call(fn, fn.Text, Walk(inner));
        }

        public enum Cat { Str, Dt, Int, Other }

        public static string MapType(List<Tok> type, bool ddl, out Cat cat)
        {
            cat = Cat.Other;
            if (type.Count == 0) return "text";
            string n = type[0].Text.ToLowerInvariant();
            var nums = type.Skip(1).Where(x => x.Kind == TK.Num).Select(x => x.Text).ToList();
            bool max = type.Any(x => x.Is("MAX"));
            switch (n)
            {
                case "int": case "integer": cat = Cat.Int; return "integer";
                case "bigint": cat = Cat.Int; return "bigint";
                // tinyint becomes smallint here, so values below 0 or above 255 are stored, unlike
                // SQL Server, whose tinyint only holds 0 to 255.
                case "smallint": case "tinyint": cat = Cat.Int; return "smallint";
                case "bit": return "boolean";
                case "decimal": case "numeric": case "dec":
                    return nums.Count == 0 ? "numeric(18,0)" : nums.Count == 1 ? $"numeric({nums[0]},0)" : $"numeric({nums[0]},{nums[1]})";
                case "money": return "numeric(19,4)";
                case "smallmoney": return "numeric(10,4)";
                case "float": return nums.Count > 0 && int.Parse(nums[0]) <= 24 ? "real" : "double precision";
                case "real": return "real";
                // All three date-time types become timestamp(3) here, which keeps milliseconds. In
                // SQL Server, datetime2 keeps up to seven fractional digits and smalldatetime
                // rounds to the minute.
                case "datetime": case "datetime2": case "smalldatetime": cat = Cat.Dt; return "timestamp(3)";
                case "date": cat = Cat.Dt; return "date";
                case "time": return "time";
                case "datetimeoffset": return "timestamptz";
                case "uniqueidentifier": return "uuid";
                // rowversion and timestamp become a plain bytea column here, which gets no value
                // of its own. In SQL Server, such a column is filled with a new binary number each
                // time its row is inserted or updated.
                case "binary": case "varbinary": case "image": case "timestamp": case "rowversion": return "bytea";
                // xml and sql_variant become plain text here, so nothing checks that an xml value
                // is well formed and no base type is kept. SQL Server's xml type rejects text that
                // is not well-formed XML, and sql_variant remembers each value's own type.
                case "sql_variant": case "xml": cat = Cat.Str; return ddl ? "citext" : "text";
                case "char": case "nchar": case "varchar": case "nvarchar": case "text": case "ntext": case "sysname": case "character":
                    cat = Cat.Str;
                    // In table definitions, every character type becomes citext here, with no
                    // declared length and no padding. SQL Server rejects values longer than the
                    // declared length and pads char(n) and nchar(n) with spaces.
                    if (ddl) return "citext";
                    if (max || n == "text" || n == "ntext") return "text";
                    string len = nums.Count > 0 ? nums[0] : "30";
                    return (n == "char" || n == "nchar" || n == "character") ? $"char({len})" : $"varchar({len})";
            }
            return Lexer.Render(type);
        }

        static List<Tok> CastTo(Tok fn, List<Tok> expr, List<Tok> type, List<Tok> style)
        {
            string pg = MapType(type, false, out var cat);
            var o = new List<Tok> { new Tok(TK.Word, "CAST", fn.Space), O("(") };
            var sty = style ?? new List<Tok> { new Tok(TK.Num, "0") };
            if (cat == Cat.Str || (cat == Cat.Dt && style != null) || cat == Cat.Int)
            {
                o.Add(W(cat == Cat.Str ? "tds_str" : cat == Cat.Dt ? "tds_todt" : "tds_intsrc")); o.Add(O("(")); o.AddRange(expr);
                if (cat != Cat.Int) { o.Add(O(",")); o.AddRange(sty); }
                o.Add(O(")"));
            }
            else o.AddRange(expr);
            o.Add(W("AS")); o.AddRange(Ws(pg)); o.Add(O(")"));
            return o;
        }

        // Select list: TOP n, alias = expr, 'string' aliases, written names; UNION parts each.
        static List<Tok> SelectLevel(List<Tok> t, Translated r)
        {
            var parts = SplitAt(t, x => x.Is("UNION") || x.Is("EXCEPT") || x.Is("INTERSECT"), true);
            if (parts.Count > 1)
            {
                parts[parts.Count - 1] = UnionOrderBy(parts[0], parts[parts.Count - 1]);
                var o = new List<Tok>();
                for (int i = 0; i < parts.Count; i++)
                {
                    var part = parts[i];
                    int s = 0; while (s < part.Count && !part[s].Is("SELECT") && !part[s].Is("(")) s++;
                    o.AddRange(part.Take(s));
                    var rest = part.Skip(s).ToList();
                    var one = rest.Count > 0 && rest[0].Is("SELECT") ? OneSelect(rest, i == 0 ? r : null, out bool lim) : rest;
                    o.AddRange(one);
                }
                return o;
            }
            return OneSelect(t, r, out _);
        }

        // ORDER BY after a UNION names the first select's items, also as that select wrote them (N.Name):
        // an item written as an expression of the first select list becomes that column's position.
        static List<Tok> UnionOrderBy(List<Tok> first, List<Tok> last)
        {
            int ob = FindTop(last, 0, "ORDER");
            int s = 0; while (s < first.Count && (first[s].Is("UNION") || first[s].Is("ALL") || first[s].Is("("))) s++;
            if (ob < 0 || ob + 1 >= last.Count || !last[ob + 1].Is("BY") || s >= first.Count || !first[s].Is("SELECT")) return last;
            int i = s + 1;
            if (i < first.Count && (first[i].Is("DISTINCT") || first[i].Is("ALL"))) i++;
            if (i < first.Count && first[i].Is("TOP")) { i++; i = i < first.Count && first[i].Is("(") ? Match(first, i) + 1 : i + 1; }
            int end = FindTop(first, i, "FROM", "INTO", "WHERE", "GROUP", "ORDER", "HAVING", "FOR", "OPTION");
            var items = SplitCommas(first.GetRange(i, (end < 0 ? first.Count : end) - i));
            string Key(IEnumerable<Tok> x) => string.Join(" ", x.Select(k => k.Text.ToLowerInvariant()));
            var exprs = items.Select(it =>
            {
                if (it.Count > 2 && it[0].IsName && it[1].Is("=")) return Key(it.Skip(2));
                int c = it.Count;
                if (c > 2 && it[c - 2].Is("AS")) return Key(it.Take(c - 2));
                if (c > 1 && it[c - 1].IsName && !it[c - 2].Is(".") && IsValueEnd(it[c - 2])) return Key(it.Take(c - 1));
                return Key(it);
            }).ToList();
            var names = items.Select(it => it.Count > 2 && it[0].IsName && it[1].Is("=") ? it[0].Text : WrittenName(it)).ToList();
            int oend = FindTop(last, ob + 2, "OPTION", "FOR");
            if (oend < 0) oend = last.Count;
            var order = SplitCommas(last.GetRange(ob + 2, oend - ob - 2)).Select(it =>
            {
                int e = it.Count > 1 && (it[it.Count - 1].Is("ASC") || it[it.Count - 1].Is("DESC")) ? it.Count - 1 : it.Count;
                if (e == 1 && it[0].Kind == TK.Num) return it;
                string key = Key(it.Take(e));
                int k = exprs.IndexOf(key);
                if (k < 0 && e == 3 && it[1].Is(".") && it[2].IsName)
                    k = names.FindIndex(n => n != null && n.Equals(it[2].Text, StringComparison.OrdinalIgnoreCase));
                if (k < 0 || (e == 1 && it[0].IsName && names.Any(n => n != null && n.Equals(it[0].Text, StringComparison.OrdinalIgnoreCase)))) return it;
                var n2 = new List<Tok> { new Tok(TK.Num, (k + 1).ToString(), true) }; n2.AddRange(it.Skip(e));
                return n2;
            }).ToList();
            var o = last.Take(ob + 2).ToList(); o.AddRange(Join(order)); o.AddRange(last.Skip(oend));
            return o;
        }

        static List<Tok> OneSelect(List<Tok> t, Translated r, out bool limited)
        {
            limited = false;
            var head = new List<Tok> { t[0] };
            int i = 1;
            if (i < t.Count && (t[i].Is("DISTINCT") || t[i].Is("ALL"))) head.Add(t[i++]);
            List<Tok> limit = null;
            if (i < t.Count && t[i].Is("TOP"))
            {
                i++;
                if (t[i].Is("(")) { int j = Match(t, i); limit = t.GetRange(i, j - i + 1); i = j + 1; }
                else limit = new List<Tok> { t[i++] };
                // TOP n PERCENT drops the limit here, so every row is returned. SQL Server returns
                // only that percentage of the rows.
                if (i < t.Count && t[i].Is("PERCENT")) { i++; limit = null; }
                // WITH TIES is skipped here, so the output is cut at exactly n rows by LIMIT. SQL
                // Server also returns any further rows that tie with the last one on the ORDER BY
                // values.
                if (i + 1 < t.Count && t[i].Is("WITH") && t[i + 1].Is("TIES")) i += 2;
            }
            int end = FindTop(t, i, "FROM", "INTO", "WHERE", "GROUP", "ORDER", "HAVING", "FOR", "OPTION");
            if (end < 0) end = t.Count;
            var items = SplitCommas(t.GetRange(i, end - i));
            var names = new List<string>();
            var newItems = new List<List<Tok>>();
            foreach (var it0 in items)
            {
                var it = it0;
                if (it.Count > 2 && it[0].IsName && it[1].Is("="))
                {
                    var alias = it[0].Clone(); alias.Space = true;
                    it = it.Skip(2).ToList(); it[0] = it[0].Clone(); it[0].Space = true;
                    it.Add(W("AS")); it.Add(alias);
                }
                int c = it.Count;
                if (c >= 2 && it[c - 1].Kind == TK.Str && (it[c - 2].Is("AS") || IsValueEnd(it[c - 2])))
                    it[c - 1] = new Tok(TK.Quoted, it[c - 1].Text, true);
                names.Add(WrittenName(it));
                newItems.Add(it);
            }
            if (r != null) r.Names = names;
            if (r != null && end + 1 < t.Count && t[end].Is("INTO") && t[end + 1].IsName)
            { r.DdlTable = t[end + 1].Text; r.DdlColumns.AddRange(names.Where(x => !string.IsNullOrEmpty(x))); }
            var o = new List<Tok>(head);
            o.AddRange(Join(newItems));
            o.AddRange(NullsFirst(t.Skip(end).ToList()));
            if (limit != null) { o.Add(W("LIMIT")); o.AddRange(limit); limited = true; }
            return o;
        }

        // ORDER BY puts NULLs first when ascending, last when descending, as SQL Server does.
        static List<Tok> NullsFirst(List<Tok> t)
        {
            int ob = FindTop(t, 0, "ORDER");
            if (ob < 0 || ob + 1 >= t.Count || !t[ob + 1].Is("BY")) return t;
            int end = FindTop(t, ob + 2, "LIMIT", "OFFSET", "FOR", "OPTION");
            if (end < 0) end = t.Count;
            var o = t.Take(ob + 2).ToList();
            var items = SplitCommas(t.GetRange(ob + 2, end - ob - 2)).Select(it =>
            {
                if (it.Count == 0 || it.Any(x => x.Is("NULLS"))) return it;
                var n = new List<Tok>(it); n.Add(W("NULLS")); n.Add(W(it[it.Count - 1].Is("DESC") ? "LAST" : "FIRST"));
                return n;
            }).ToList();
            o.AddRange(Join(items)); o.AddRange(t.Skip(end));
            return o;
        }

        static readonly HashSet<string> ExprKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "THEN", "ELSE", "WHEN", "LIKE", "AND", "OR", "NOT", "IS", "IN", "BETWEEN", "ESCAPE", "SELECT", "DISTINCT", "RETURN", "CASE", "AS" };

        static bool IsValueEnd(Tok x) => x.Is(")") || x.Kind == TK.Num || x.Kind == TK.Quoted || (x.Kind == TK.Word && !ExprKeywords.Contains(x.Text));

        static string WrittenName(List<Tok> it)
        {
            int c = it.Count;
            if (c == 0) return "";
            if (it[c - 1].Is("*")) return null;
            if (c >= 2 && it[c - 2].Is("AS") && it[c - 1].IsName) return it[c - 1].Text;
            if (it[c - 1].IsName)
            {
                if (c == 1) return it[0].Text;
                if (it[c - 2].Is(".")) { for (int k = c - 2; k >= 0; k -= 2) { if (!it[k].Is(".")) return ""; if (k == 1) return it[c - 1].Text; } return ""; }
                if (IsValueEnd(it[c - 2]) || it[c - 2].Kind == TK.Str) return it[c - 1].Text;
            }
            return "";
        }

        // A FROM list split into (joinWords, table tokens, on-condition) segments.
        sealed class Seg { public List<Tok> Join = new List<Tok>(); public List<Tok> Table = new List<Tok>(); public List<Tok> On; }

        static List<Seg> Segments(List<Tok> from)
        {
            var segs = new List<Seg>(); var cur = new Seg(); int d = 0; bool inOn = false;
            for (int i = 0; i < from.Count; i++)
            {
                var x = from[i];
                if (x.Is("(")) d++; else if (x.Is(")")) d--;
                bool joinWord = d == 0 && (x.Is(",") || x.Is("JOIN") || x.Is("INNER") || x.Is("LEFT") || x.Is("RIGHT") || x.Is("FULL") || x.Is("OUTER") || x.Is("CROSS"));
                if (joinWord)
                {
                    if (cur.Table.Count > 0) { segs.Add(cur); cur = new Seg(); inOn = false; }
                    cur.Join.Add(x); continue;
                }
                if (d == 0 && x.Is("ON") && !inOn) { inOn = true; cur.On = new List<Tok>(); continue; }
                if (inOn) cur.On.Add(x); else cur.Table.Add(x);
            }
            if (cur.Table.Count > 0) segs.Add(cur);
            return segs;
        }

        static string SegAlias(Seg s) => s.Table.Count >= 2 && s.Table[s.Table.Count - 1].IsName && !s.Table[s.Table.Count - 2].Is(".") ? s.Table[s.Table.Count - 1].Text : null;
        static string SegName(Seg s) => s.Table.Count > 0 ? (s.Table.Count >= 3 && s.Table[1].Is(".") ? s.Table[2].Text : s.Table[0].Text) : "";

        // Removes the segment naming the target (its name or alias); its ON condition goes to the WHERE list.
        static Seg TakeTarget(List<Seg> segs, string target, List<List<Tok>> conds)
        {
            for (int i = 0; i < segs.Count; i++)
            {
                var s = segs[i];
                string alias = SegAlias(s);
                bool hit = alias != null ? alias.Equals(target, StringComparison.OrdinalIgnoreCase)
                                         : SegName(s).Equals(target, StringComparison.OrdinalIgnoreCase);
                if (!hit) continue;
                segs.RemoveAt(i);
                if (s.On != null) conds.Add(s.On);
                if (i == 0 && segs.Count > 0)
                {
                    if (segs[0].On != null) conds.Add(segs[0].On);
                    segs[0].On = null; segs[0].Join.Clear();
                }
                return s;
            }
            // The target named by its table while FROM gives that table an alias: SQL Server binds it to that
            // single reference.
            var named = segs.Where(s => SegAlias(s) != null && SegName(s).Equals(target, StringComparison.OrdinalIgnoreCase)).ToList();
            if (named.Count == 1 && !segs.Any(s => target.Equals(SegAlias(s), StringComparison.OrdinalIgnoreCase)))
            {
                var s = named[0]; int i = segs.IndexOf(s);
                segs.RemoveAt(i);
                if (s.On != null) conds.Add(s.On);
                if (i == 0 && segs.Count > 0)
                {
                    if (segs[0].On != null) conds.Add(segs[0].On);
                    segs[0].On = null; segs[0].Join.Clear();
                }
                return s;
            }
            return null;
        }

        // name.column becomes alias.column, where the target table took the alias that FROM gave it.
        static List<Tok> Requalify(List<Tok> t, string name, Seg seg)
        {
            string alias = seg == null ? null : SegAlias(seg);
            if (alias == null || name == null || alias.Equals(name, StringComparison.OrdinalIgnoreCase)) return t;
            return t.Select((x, i) => x.IsName && x.Text.Equals(name, StringComparison.OrdinalIgnoreCase) && i + 1 < t.Count && t[i + 1].Is(".") && (i == 0 || !t[i - 1].Is("."))
                ? new Tok(x.Kind, alias, x.Space) : x).ToList();
        }

        static List<Tok> RenderSegs(List<Seg> segs)
        {
            var o = new List<Tok>();
            foreach (var s in segs)
            {
                o.AddRange(s.Join); o.AddRange(s.Table);
                if (s.On != null) { o.Add(W("ON")); o.AddRange(s.On); }
            }
            return o;
        }

        static List<Tok> WhereWith(List<List<Tok>> conds, List<Tok> where)
        {
            var o = new List<Tok>();
            if (conds.Count == 0 && (where == null || where.Count == 0)) return o;
            o.Add(W("WHERE"));
            bool first = true;
            foreach (var c in conds.Concat(where != null && where.Count > 0 ? new[] { where } : new List<Tok>[0]))
            {
                if (!first) o.Add(W("AND"));
                o.Add(O("(", true)); o.AddRange(c); o.Add(O(")")); first = false;
            }
            return o;
        }

        // SQL Server turns '' into the zero of a date or number column (1900-01-01, 0); PostgreSQL refuses it.
        static List<Tok> Blank(string table, string col, List<Tok> value)
        {
            if (columnType == null || value.Count != 1 || !((value[0].Kind == TK.Str && value[0].Text == "") || (value[0].Kind == TK.Num && value[0].Text == "''"))) return value;
            string ty = columnType(table, col) ?? "";
            string z = ty.StartsWith("timestamp") || ty == "date" ? "'1900-01-01'" : ty == "boolean" ? "false"
                : ty is "integer" or "smallint" or "bigint" or "double precision" or "real" || ty.StartsWith("numeric") ? "0" : null;
            return z == null ? value : new List<Tok> { new Tok(TK.Num, z, value[0].Space) };
        }

        static List<Tok> Update(List<Tok> t)
        {
            int set = FindTop(t, 1, "SET");
            if (set < 0) return t;
            var target = t.GetRange(1, set - 1);
            int from = FindTop(t, set, "FROM");
            int where = FindTop(t, set, "WHERE");
            int setEnd = from >= 0 ? from : where >= 0 ? where : t.Count;
            var assigns = SplitCommas(t.GetRange(set + 1, setEnd - set - 1)).Select(a =>
            {
                if (a.Count > 3 && a[0].IsName && a[1].Is(".") && a[2].IsName && a[3].Is("=")) { a = a.Skip(2).ToList(); a[0] = a[0].Clone(); a[0].Space = true; }
                return a;
            }).ToList();
            var o = new List<Tok> { t[0] };
            var conds = new List<List<Tok>>();
            List<Tok> fromToks = null;
            Seg takenSeg = null; string tname = null;
            if (from >= 0)
            {
                int fEnd = where > from ? where : t.Count;
                var segs = Segments(t.GetRange(from + 1, fEnd - from - 1));
                tname = target.Count == 1 ? target[0].Text : null;
                var seg = takenSeg = tname != null ? TakeTarget(segs, tname, conds) : null;
                if (seg != null && SegAlias(seg) != null) target = seg.Table;
                if (segs.Count > 0) { fromToks = new List<Tok> { W("FROM") }; fromToks.AddRange(RenderSegs(segs)); }
            }
            string table = target.Count == 1 ? target[0].Text : target.Count > 0 ? SegName(new Seg { Table = target }) : "";
            assigns = assigns.Select(a => a.Count > 2 && a[0].IsName && a[1].Is("=") ? a.Take(2).Concat(Blank(table, a[0].Text, a.Skip(2).ToList())).ToList() : a).ToList();
            o.AddRange(target); o.Add(W("SET")); o.AddRange(Join(assigns));
            if (fromToks != null) o.AddRange(fromToks);
            o.AddRange(WhereWith(conds, where >= 0 ? t.Skip(where + 1).ToList() : null));
            return Requalify(o, tname, takenSeg);
        }

        static List<Tok> Delete(List<Tok> t)
        {
            int i = 1;
            if (i < t.Count && t[i].Is("FROM")) i++;
            int from2 = FindTop(t, i, "FROM");
            int where = FindTop(t, i, "WHERE");
            int tEnd = from2 >= 0 ? from2 : where >= 0 ? where : t.Count;
            var target = t.GetRange(i, tEnd - i);
            var o = new List<Tok> { t[0], W("FROM") };
            var conds = new List<List<Tok>>();
            if (from2 < 0) { o.AddRange(target); if (where >= 0) o.AddRange(t.Skip(where)); return o; }
            int fEnd = where > from2 ? where : t.Count;
            var segs = Segments(t.GetRange(from2 + 1, fEnd - from2 - 1));
            var seg = TakeTarget(segs, target[target.Count - 1].Text, conds);
            o.AddRange(seg != null ? seg.Table : target);
            if (segs.Count > 0) { o.Add(W("USING")); o.AddRange(RenderSegs(segs)); }
            o.AddRange(WhereWith(conds, where >= 0 ? t.Skip(where + 1).ToList() : null));
            return Requalify(o, target[target.Count - 1].Text, seg);
        }

        static List<Tok> Insert(List<Tok> t, Translated r)
        {
            if (t.Count > 1 && !t[1].Is("INTO")) { var o = new List<Tok> { t[0], W("INTO") }; o.AddRange(t.Skip(1)); t = o; }
            if (t.Count > 3)
            {
                r.InsertTable = t[2].Text;
                if (t[3].Is("(")) r.InsertColumns = SplitCommas(t.GetRange(4, Match(t, 3) - 4)).Where(c => c.Count > 0).Select(c => c[c.Count - 1].Text).ToList();
                int v = r.InsertColumns != null ? Match(t, 3) + 1 : -1;
                if (v > 0 && v < t.Count && t[v].Is("VALUES"))
                {
                    var o = t.Take(v + 1).ToList();
                    for (int i = v + 1; i < t.Count; i++)
                    {
                        if (!t[i].Is("(")) { o.Add(t[i]); continue; }
                        int j = Match(t, i);
                        var vals = SplitCommas(t.GetRange(i + 1, j - i - 1));
                        if (vals.Count == r.InsertColumns.Count) vals = vals.Select((x, k) => Blank(r.InsertTable, r.InsertColumns[k], x)).ToList();
                        o.Add(t[i]); o.AddRange(Join(vals)); o.Add(t[j]); i = j;
                    }
                    t = o;
                }
            }
            int sel = FindTop(t, 2, "SELECT");
            if (sel > 0) { var o = t.Take(sel).ToList(); o.AddRange(SelectLevel(t.Skip(sel).ToList(), null)); return o; }
            return t;
        }

        // DDL -------------------------------------------------------------------------------------------

        static readonly HashSet<string> Dropped = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "CLUSTERED", "NONCLUSTERED", "ASC", "DESC", "ROWGUIDCOL", "TEXTIMAGE_ON", "FILESTREAM_ON" };

        // Drops SQL Server storage options: CLUSTERED, ASC/DESC, WITH (...), ON [PRIMARY], COLLATE x.
        static List<Tok> Clean(List<Tok> t)
        {
            var o = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                if (x.Kind == TK.Word && Dropped.Contains(x.Text)) { if (x.Is("TEXTIMAGE_ON")) i++; continue; }
                if (x.Is("WITH") && i + 1 < t.Count && t[i + 1].Is("(")) { i = Match(t, i + 1); continue; }
                if (x.Is("ON") && i + 1 < t.Count && t[i + 1].IsName && !t[i + 1].Is("DELETE") && !t[i + 1].Is("UPDATE") && (i + 2 >= t.Count || !t[i + 2].Is("("))) { i++; continue; }
                // COLLATE and its collation name are dropped here, so the column or expression
                // gets no collation of its own. In SQL Server, the named collation decides
                // comparison and sorting.
                if (x.Is("COLLATE")) { i++; continue; }
                if (x.Is("NOT") && i + 2 < t.Count && t[i + 1].Is("FOR") && t[i + 2].Is("REPLICATION")) { i += 2; continue; }
                o.Add(x);
            }
            return o;
        }

        // Index names are per table in SQL Server, per schema in PostgreSQL: the table's name goes in front.
        static List<Tok> CreateIndex(List<Tok> t)
        {
            int ix = FindTop(t, 0, "INDEX"), on = FindTop(t, ix, "ON");
            if (ix < 0 || on != ix + 2 || on + 1 >= t.Count) return t;
            var o = new List<Tok>(t);
            // The index is created here under the name table_index, not under the name written in
            // the statement. In SQL Server, the index keeps the name it was given, and that name
            // only has to be unique within its table.
            o[ix + 1] = new Tok(TK.Quoted, t[on + 1].Text + "_" + t[ix + 1].Text, true);
            return o;
        }

        static readonly string[] ConstraintStarts = { "CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX" };

        static List<Tok> ColumnDef(List<Tok> def, Translated r)
        {
            var o = new List<Tok> { def[0] };
            r.DdlColumns.Add(def[0].Text);
            int i = 1;
            var type = new List<Tok>();
            if (i < def.Count) type.Add(def[i++]);
            if (i < def.Count && def[i].Is("(")) { int j = Match(def, i); type.AddRange(def.GetRange(i, j - i + 1)); i = j + 1; }
            string pg = MapType(type, true, out _);
            var rest = Clean(def.Skip(i).ToList());
            int id = rest.FindIndex(x => x.Is("IDENTITY"));
            if (id >= 0)
            {
                string seed = "1", inc = "1";
                int e = id + 1;
                if (e < rest.Count && rest[e].Is("("))
                {
                    int j = Match(rest, e);
                    var a = SplitCommas(rest.GetRange(e + 1, j - e - 1));
                    seed = Lexer.Render(a[0]); if (a.Count > 1) inc = Lexer.Render(a[1]);
                    e = j + 1;
                }
                var repl = Ws($"GENERATED BY DEFAULT AS IDENTITY (START WITH {seed} INCREMENT BY {inc})");
                rest = rest.Take(id).Concat(repl).Concat(rest.Skip(e)).ToList();
                // A numeric IDENTITY column becomes bigint here, so the column cannot hold
                // identity values beyond bigint's range. SQL Server allows decimal or numeric
                // identity columns with a precision of up to 38 digits.
                if (pg.StartsWith("numeric")) pg = "bigint";
            }
            o.AddRange(Ws(pg));
            o.AddRange(Walk(rest));
            return o;
        }

        static List<Tok> CreateTable(List<Tok> t, Translated r)
        {
            int open = t.FindIndex(x => x.Is("("));
            if (open < 0) return t;
            var name = t.GetRange(2, open - 2);
            r.DdlTable = name[name.Count - 1].Text;
            int close = Match(t, open);
            var defs = SplitCommas(t.GetRange(open + 1, close - open - 1)).Where(d => d.Count > 0).Select(d =>
                ConstraintStarts.Any(c => d[0].Is(c)) ? Clean(d) : ColumnDef(d, r)).ToList();
            var o = t.Take(open).ToList();
            o.Add(O("(", true)); o.AddRange(Join(defs)); o.Add(O(")"));
            return o;
        }

        static List<Tok> AlterTable(List<Tok> t, Translated r)
        {
            r.DdlTable = t[2].Text;
            // WITH NOCHECK is removed along with WITH CHECK, so the constraint is added without
            // that option here. In SQL Server, WITH NOCHECK adds the constraint without checking
            // the rows already in the table.
            if (t.Count > 4 && t[3].Is("WITH") && (t[4].Is("CHECK") || t[4].Is("NOCHECK"))) t = t.Take(3).Concat(t.Skip(5)).ToList();
            var o = t.Take(3).ToList();
            if (t.Count < 4) return o;
            // ALTER TABLE ... CHECK or NOCHECK CONSTRAINT gives an empty statement here, so no
            // constraint is enabled or disabled. In SQL Server, this statement turns checking of
            // the named constraints on or off for later inserts and updates.
            if (t[3].Is("CHECK") || t[3].Is("NOCHECK")) return new List<Tok>();
            var act = t[3];
            var rest = t.Skip(4).ToList();
            var items = new List<List<Tok>>();
            if (act.Is("ADD"))
            {
                foreach (var it in SplitCommas(rest))
                {
                    if (it.Count == 0) continue;
                    int dflt = it.FindIndex(x => x.Is("DEFAULT")), forI = it.FindIndex(x => x.Is("FOR"));
                    if (it[0].Is("CONSTRAINT") && dflt > 0 && forI > dflt)
                    {
                        var a = Ws("ALTER COLUMN"); a.AddRange(it.Skip(forI + 1)); a.AddRange(Ws("SET DEFAULT"));
                        a.AddRange(Walk(it.GetRange(dflt + 1, forI - dflt - 1))); items.Add(a);
                    }
                    else if (ConstraintStarts.Any(c => it[0].Is(c))) { var a = Ws("ADD"); a.AddRange(Clean(it)); items.Add(a); }
                    else { var a = Ws("ADD COLUMN"); a.AddRange(ColumnDef(it, r)); items.Add(a); }
                }
            }
            else if (act.Is("DROP"))
            {
                string kind = "COLUMN";
                if (rest.Count > 0 && (rest[0].Is("COLUMN") || rest[0].Is("CONSTRAINT"))) { kind = rest[0].Text.ToUpperInvariant(); rest = rest.Skip(1).ToList(); }
                foreach (var it in SplitCommas(rest)) { var a = Ws("DROP " + kind); a.AddRange(it); items.Add(a); }
            }
            else if (act.Is("ALTER") && rest.Count > 2 && rest[0].Is("COLUMN"))
            {
                var col = rest[1];
                var type = new List<Tok> { rest[2] };
                int i = 3;
                if (i < rest.Count && rest[i].Is("(")) { int j = Match(rest, i); type.AddRange(rest.GetRange(i, j - i + 1)); i = j + 1; }
                string pg = MapType(type, true, out _);
                var a = Ws("ALTER COLUMN"); a.Add(col); a.AddRange(Ws("TYPE " + pg + " USING")); a.Add(col); a.AddRange(Ws("::" + pg));
                items.Add(a);
                var tail = rest.Skip(i).ToList();
                if (tail.Count > 0)
                {
                    var b = Ws("ALTER COLUMN"); b.Add(col);
                    b.AddRange(Ws(tail[0].Is("NOT") ? "SET NOT NULL" : "DROP NOT NULL"));
                    items.Add(b);
                }
            }
            else { o.Add(act); o.AddRange(Walk(Clean(rest))); return o; }
            o.AddRange(Join(items));
            return o;
        }
    }

    public sealed class SqlError : Exception
    {
        public int Number;
        public SqlError(int number, string msg) : base(msg) { Number = number; }
    }
}

// Stand-in for Microsoft SQL Server (part of the TDS endpoint): splits a T-SQL batch into statements
// (with or without semicolons) and the control flow of IF/ELSE, BEGIN/END, WHILE, DECLARE and SET @var.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    public abstract class Stmt { }
    public sealed class SqlStmt : Stmt { public List<Tok> T; }
    public sealed class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
    public sealed class WhileStmt : Stmt { public List<Tok> Cond; public Stmt Body; }
    public sealed class BlockStmt : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    public sealed class DeclareStmt : Stmt { public List<(string Name, List<Tok> Type, List<Tok> Init)> Vars = new List<(string, List<Tok>, List<Tok>)>(); }
    public sealed class SetVarStmt : Stmt { public string Name; public string Op; public List<Tok> Expr; }
    public sealed class SelectAssignStmt : Stmt { public List<(string Name, List<Tok> Expr)> Items = new List<(string, List<Tok>)>(); public List<Tok> Rest; }
    public sealed class TranStmt : Stmt { public string Op; }
    public sealed class OptionStmt : Stmt { public List<Tok> T; }

    public sealed class BatchParser
    {
        readonly List<Tok> t; int p;
        BatchParser(List<Tok> toks) { t = toks; }

        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "DECLARE", "IF", "WHILE", "BEGIN", "PRINT", "EXEC", "EXECUTE", "TRUNCATE", "USE", "RETURN", "CREATE", "GO", "COMMIT", "ROLLBACK", "ELSE", "INSERT", "UPDATE", "DELETE", "SET", "ALTER", "DROP", "SELECT", "RAISERROR" };

        public static List<Stmt> Parse(List<Tok> toks)
        {
            var bp = new BatchParser(toks);
            return bp.List(false);
        }

        bool More => p < t.Count;

        List<Stmt> List(bool untilEnd)
        {
            var r = new List<Stmt>();
            while (More)
            {
                if (t[p].Is(";")) { p++; continue; }
                if (untilEnd && t[p].Is("END")) { p++; break; }
                var s = One();
                if (s != null) r.Add(s);
            }
            return r;
        }

        Stmt One()
        {
            var k = t[p];
            Tok next = p + 1 < t.Count ? t[p + 1] : null;
            // A GO token is skipped here as an empty statement. SQL Server itself rejects GO
            // inside a batch with a syntax error, because GO is only a batch separator that client
            // tools such as sqlcmd remove before sending.
            if (k.Is("GO")) { p++; return null; }
            if (k.Is("IF") || k.Is("WHILE"))
            {
                p++;
                var cond = Collect(true);
                var body = One();
                while (More && t[p].Is(";")) p++;
                if (k.Is("WHILE")) return new WhileStmt { Cond = cond, Body = body };
                Stmt el = null;
                if (More && t[p].Is("ELSE")) { p++; el = One(); }
                return new IfStmt { Cond = cond, Then = body, Else = el };
            }
            if (k.Is("BEGIN"))
            {
                if (next != null && (next.Is("TRAN") || next.Is("TRANSACTION")))
                {
                    p += 2; SkipTranName(); return new TranStmt { Op = "BEGIN" };
                }
                p++;
                var b = new BlockStmt(); b.Body = List(true); return b;
            }
            if (k.Is("COMMIT") || k.Is("ROLLBACK"))
            {
                p++;
                if (More && (t[p].Is("TRAN") || t[p].Is("TRANSACTION") || t[p].Is("WORK"))) p++;
                SkipTranName();
                return new TranStmt { Op = k.Text.ToUpperInvariant() };
            }
            if (k.Is("DECLARE")) return Declare();
            if (k.Is("SET") && next != null && next.Kind == TK.Var && !next.Text.StartsWith("@@"))
            {
                p += 2;
                string op = "=";
                if (More && t[p].Kind == TK.Op && t[p].Text != "=" && p + 1 < t.Count && t[p + 1].Is("=")) { op = t[p].Text; p++; }
                if (More && t[p].Is("=")) p++;
                return new SetVarStmt { Name = next.Text, Op = op, Expr = Collect(false, true) };
            }
            if (k.Is("SET") || k.Is("PRINT") || k.Is("USE")) return new OptionStmt { T = Collect(false) };
            var toks = Collect(false);
            if (toks.Count > 2 && toks[0].Is("SELECT") && toks[1].Kind == TK.Var && !toks[1].Text.StartsWith("@@") && toks[2].Is("="))
                return SelectAssign(toks);
            return new SqlStmt { T = toks };
        }

        void SkipTranName()
        {
            if (More && (t[p].Kind == TK.Var || (t[p].Kind == TK.Word && !Starts.Contains(t[p].Text) && !t[p].Is("END")))) p++;
        }

        Stmt Declare()
        {
            p++;
            var d = new DeclareStmt();
            while (More && t[p].Kind == TK.Var)
            {
                string name = t[p++].Text;
                if (More && t[p].Is("AS")) p++;
                var type = new List<Tok>();
                if (More) type.Add(t[p++]);
                if (More && t[p].Is("("))
                {
                    int j = Rewriter.Match(t, p);
                    type.AddRange(t.GetRange(p, j - p + 1)); p = j + 1;
                }
                List<Tok> init = null;
                if (More && t[p].Is("=")) { p++; init = Collect(false, true); }
                d.Vars.Add((name, type, init));
                if (More && t[p].Is(",")) p++; else break;
            }
            return d;
        }

        static Stmt SelectAssign(List<Tok> toks)
        {
            var s = new SelectAssignStmt();
            var list = new List<Tok>(); int end = toks.Count;
            int depth = 0;
            for (int i = 1; i < toks.Count; i++)
            {
                if (toks[i].Is("(")) depth++; else if (toks[i].Is(")")) depth--;
                if (depth == 0 && (toks[i].Is("FROM") || toks[i].Is("WHERE") || toks[i].Is("ORDER") || toks[i].Is("GROUP") || toks[i].Is("HAVING"))) { end = i; break; }
            }
            foreach (var item in Rewriter.SplitCommas(toks.GetRange(1, end - 1)))
                s.Items.Add((item[0].Text, item.Skip(2).ToList()));
            s.Rest = toks.GetRange(end, toks.Count - end);
            return s;
        }

        // Collects one statement's tokens (or an IF/WHILE condition) up to the start of the next statement.
        List<Tok> Collect(bool cond, bool stopAtComma = false)
        {
            var r = new List<Tok>();
            int depth = 0, caseDepth = 0, start = p;
            Tok head = More ? t[p] : null;
            bool srcSeen = false, setSeen = false;
            for (; p < t.Count; p++)
            {
                var x = t[p];
                Tok prev = p > start ? t[p - 1] : null;
                if (x.Is("(")) depth++;
                else if (x.Is(")")) depth--;
                else if (depth == 0)
                {
                    if (x.Is(";")) { p++; break; }
                    if (stopAtComma && caseDepth == 0 && x.Is(",")) break;
                    if (x.Is("CASE")) caseDepth++;
                    else if (x.Is("END")) { if (caseDepth > 0) caseDepth--; else break; }
                    else if (caseDepth == 0 && (p > start || cond || stopAtComma) && Boundary(x, prev, cond || stopAtComma ? null : head, ref srcSeen, ref setSeen)) break;
                }
                r.Add(x);
            }
            return r;
        }

        static bool Boundary(Tok x, Tok prev, Tok head, ref bool srcSeen, ref bool setSeen)
        {
            if (x.Kind != TK.Word || !Starts.Contains(x.Text)) { if (x.Is("VALUES")) srcSeen = true; return false; }
            bool hInsert = head != null && head.Is("INSERT"), hUpdate = head != null && head.Is("UPDATE"), hAlter = head != null && head.Is("ALTER");
            bool ddl = head != null && (head.Is("CREATE") || hAlter);
            if (x.Is("SELECT"))
            {
                if (hInsert && !srcSeen) { srcSeen = true; return false; }
                if (prev != null && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS"))) return false;
                return true;
            }
            if (x.Is("SET"))
            {
                if (hUpdate && !setSeen) { setSeen = true; return false; }
                if (hAlter || (ddl && prev != null && (prev.Is("DELETE") || prev.Is("UPDATE")))) return false;
                return true;
            }
            if ((x.Is("UPDATE") || x.Is("DELETE")) && ddl && prev != null && prev.Is("ON")) return false;
            if ((x.Is("ALTER") || x.Is("DROP")) && hAlter) return false;
            return true;
        }
    }
}

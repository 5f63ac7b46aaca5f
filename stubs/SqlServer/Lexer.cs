// Stand-in for Microsoft SQL Server (part of the TDS endpoint): splits T-SQL text into tokens,
// respecting string literals, [bracketed] and "quoted" names and comments.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    public enum TK { Word, Quoted, Str, Num, Op, Var }

    public sealed class Tok
    {
        public TK Kind;
        public string Text;     // Word/Op/Num/Var: as written; Quoted: the bare name; Str: the literal's value
        public bool Space;      // whitespace before it
        public Tok(TK k, string t, bool sp = true) { Kind = k; Text = t; Space = sp; }
        public bool Is(string w) => (Kind == TK.Word || Kind == TK.Op) && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
        public bool IsName => Kind == TK.Word || Kind == TK.Quoted;
        public override string ToString() => Render();
        public string Render()
        {
            switch (Kind)
            {
                case TK.Str: return "'" + Text.Replace("'", "''") + "'";
                // A [bracketed] or "quoted" name is always written back in double quotes and in
                // lower case, so [OrderID] renders as "orderid", where SQL Server would keep the
                // name's case.
                case TK.Quoted: return "\"" + Text.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
                default: return Text;
            }
        }
        public Tok Clone() => new Tok(Kind, Text, Space);
    }

    public static class Lexer
    {
        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            bool sp = false;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { sp = true; i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; sp = true; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    while (i < n)
                    {
                        if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                        else i++;
                    }
                    sp = true; continue;
                }
                // The N of a Unicode literal is dropped, so N'abc' and 'abc' give the same Str
                // token, where SQL Server types the first as nvarchar and the second as varchar.
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'')
                {
                    var sb = new StringBuilder(); i++;
                    while (i < n)
                    {
                        if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(TK.Str, sb.ToString(), sp)); sp = false; continue;
                }
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder(); i++;
                    while (i < n)
                    {
                        if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(TK.Quoted, sb.ToString(), sp)); sp = false; continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                    {
                        i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                        // A binary literal such as 0x1F becomes the text '\x1F'::bytea, not a SQL
                        // Server binary value.
                        r.Add(new Tok(TK.Num, "'\\x" + s.Substring(st + 2, i - st - 2) + "'::bytea", sp)); sp = false; continue;
                    }
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
                    {
                        i += 2; while (i < n && char.IsDigit(s[i])) i++;
                        r.Add(new Tok(TK.Num, "(" + s.Substring(st, i - st) + "::float8)", sp)); sp = false; continue;
                    }
                    r.Add(new Tok(TK.Num, s.Substring(st, i - st), sp)); sp = false; continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    int st = i; i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(st, i - st);
                    r.Add(new Tok(c == '@' ? TK.Var : TK.Word, w, sp)); sp = false; continue;
                }
                string op = c.ToString();
                if (i + 1 < n)
                {
                    string two = s.Substring(i, 2);
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "::" || two == "||") op = two;
                }
                i += op.Length;
                if (op == "!<") op = ">="; else if (op == "!>") op = "<=";
                r.Add(new Tok(TK.Op, op, sp)); sp = false;
            }
            return r;
        }

        public static string Render(IEnumerable<Tok> toks)
        {
            var sb = new StringBuilder();
            foreach (var t in toks)
            {
                if (sb.Length > 0 && t.Space) sb.Append(' ');
                else if (sb.Length > 0 && NeedsGap(sb[sb.Length - 1], t)) sb.Append(' ');
                sb.Append(t.Render());
            }
            return sb.ToString();
        }

        static bool NeedsGap(char prev, Tok t)
        {
            string r = t.Render();
            if (r.Length == 0) return false;
            bool a = char.IsLetterOrDigit(prev) || prev == '_' || prev == '"' || prev == '\'' || prev == '$';
            bool b = char.IsLetterOrDigit(r[0]) || r[0] == '_' || r[0] == '"' || r[0] == '\'' || r[0] == '$';
            return a && b;
        }
    }
}

// Stand-in for Microsoft SQL Server (part of the TDS endpoint): one client connection. Answers PRELOGIN and
// LOGIN7, runs SQL batches, sp_executesql RPCs and transaction-manager requests on PostgreSQL (Npgsql).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class Var { public object Value; public string PgType; }

    public sealed partial class Session
    {
        public static string PgBase = "Host=127.0.0.1;Port=5432";
        static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> NameMaps = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();

        readonly TcpClient client;
        readonly TdsPackets io;
        NpgsqlConnection pg;
        NpgsqlTransaction tx;
        long txId;
        string database;
        ConcurrentDictionary<string, string> names;
        Dictionary<string, Var> vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        bool fmtOnly; string bulkTable;

        static int sessions;
        readonly int id = System.Threading.Interlocked.Increment(ref sessions);
        public Session(TcpClient c) { client = c; io = new TdsPackets(c.GetStream()); }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, status, data) = io.Read();
                    if (Trace) Console.WriteLine($"[{id}] message 0x{type:X2} ({data.Length} bytes)");
                    if ((status & 0x08) != 0 || (status & 0x10) != 0) Reset();
                    switch (type)
                    {
                        case 0x12: Prelogin(); break;
                        case 0x10: if (!Login(data)) return; break;
                        case 0x01: SqlBatch(data); break;
                        case 0x03: Rpc(data); break;
                        case 0x0E: TransMgr(data); break;
                        case 0x07: BulkLoad(data); break;
                        // An attention message only gets a DONE with the attention bit set. Each
                        // request is answered in full before the next read, so nothing is left
                        // running to cancel. SQL Server would cancel the running request and then
                        // acknowledge.
                        case 0x06: { var tw = new TokenWriter(); tw.Done(0xFD, TokenWriter.DoneAttn, 0, 0); io.Send(4, tw.ToArray()); } break;
                        default: { var tw = new TokenWriter(); tw.Message(true, 4002, 16, "Unsupported TDS message type " + type); tw.Done(0xFD, TokenWriter.DoneError, 0, 0); io.Send(4, tw.ToArray()); } break;
                    }
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine("session: " + e); }
            finally
            {
                try { tx?.Dispose(); pg?.Dispose(); } catch { }
                client.Close();
            }
        }

        void Reset()
        {
            if (tx != null) { try { tx.Rollback(); } catch { } tx.Dispose(); tx = null; }
        }

        void Prelogin()
        {
            var opts = new List<(byte, byte[])>
            {
                (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 })
            };
            var ms = new MemoryStream();
            int off = opts.Count * 5 + 1;
            foreach (var (t, d) in opts) { ms.WriteByte(t); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte(0); ms.WriteByte((byte)d.Length); off += d.Length; }
            ms.WriteByte(0xFF);
            foreach (var (_, d) in opts) ms.Write(d, 0, d.Length);
            io.Send(4, ms.ToArray());
        }

        static string Ucs2(byte[] d, int offPos)
        {
            int ib = BitConverter.ToUInt16(d, offPos), cch = BitConverter.ToUInt16(d, offPos + 2);
            return cch == 0 ? "" : Encoding.Unicode.GetString(d, ib, cch * 2);
        }

        bool Login(byte[] d)
        {
            int packetSize = BitConverter.ToInt32(d, 8);
            string db = Ucs2(d, 68);
            // A login with no database falls back to a fixed database name here, whereas SQL
            // Server uses the login's default database.
            if (db == "") db = "RelateCRM";
            var tw = new TokenWriter();
            string pgdb = db.ToLowerInvariant(), user = Ucs2(d, 40);
            // LOGIN7 carries the password with each byte's nibbles swapped, then XOR 0xA5.
            string pwd = Encoding.Unicode.GetString(d.Skip(BitConverter.ToUInt16(d, 44)).Take(BitConverter.ToUInt16(d, 46) * 2).Select(b => (byte)((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4)).ToArray());
            try
            {
                pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder($"{PgBase};Database={pgdb};Timezone={LocalZone()};Pooling=false;Include Error Detail=true")
                    { Username = user, Password = pwd }.ConnectionString);
                pg.Open();
                database = db;
                names = NameMaps.GetOrAdd(pgdb, _ => new ConcurrentDictionary<string, string>());
                LoadNames();
            }
            catch (Exception e)
            {
                if (e is PostgresException pe && pe.SqlState.StartsWith("28")) tw.Message(true, 18456, 14, $"Login failed for user '{user}'.");
                else tw.Message(true, 4060, 11, $"Cannot open database \"{db}\" requested by the login. The login failed. ({e.Message})");
                tw.Done(0xFD, TokenWriter.DoneError, 0, 0);
                io.Send(4, tw.ToArray());
                return false;
            }
            if (packetSize < 512 || packetSize > 32767) packetSize = 4096;
            tw.EnvString(1, db, "master");
            tw.EnvBytes(7, TokenWriter.Collation, null);
            tw.EnvString(2, "us_english", "");
            tw.Message(false, 5701, 0, $"Changed database context to '{db}'.");
            tw.LoginAck("Microsoft SQL Server");
            tw.EnvString(4, packetSize.ToString(), "4096");
            tw.Done(0xFD, 0, 0, 0);
            io.Send(4, tw.ToArray());
            io.PacketSize = packetSize;
            return true;
        }

        static string LocalZone()
        {
            try { var id = TimeZoneInfo.Local.Id; return string.IsNullOrEmpty(id) || id.Contains(';') ? "UTC" : id; } catch { return "UTC"; }
        }

        void LoadNames()
        {
            using var cmd = new NpgsqlCommand("SELECT lname, name FROM tds_names", pg);
            try
            {
                using var r = cmd.ExecuteReader();
                while (r.Read()) names[r.GetString(0)] = r.GetString(1);
            }
            catch (PostgresException) { }
        }

        static int SkipHeaders(byte[] d) => d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;

        void SqlBatch(byte[] d)
        {
            int p = SkipHeaders(d);
            string sql = Encoding.Unicode.GetString(d, p, d.Length - p);
            vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            var tw = new TokenWriter();
            RunBatch(sql, tw, 0xFD);
            tw.Done(0xFD, 0, 0, 0);
            io.Send(4, tw.ToArray());
        }

        void Rpc(byte[] d)
        {
            var tw = new TokenWriter();
            try
            {
                var rd = new ParamReader(d, SkipHeaders(d));
                int nlen = rd.U16();
                // Of the procedure IDs that an RPC may send instead of a name, only 10 is taken as
                // sp_executesql. Any other ID becomes "?" and fails below, while SQL Server also
                // accepts system procedures such as sp_prepare and sp_execute by ID.
                string proc = nlen == 0xFFFF ? (rd.U16() == 10 ? "sp_executesql" : "?") : rd.Str(nlen);
                rd.U16();
                var ps = new List<(string Name, Var V)>();
                while (!rd.End && rd.Peek != 0x80 && rd.Peek != 0xFF && rd.Peek != 0xFE)
                {
                    string name = rd.Str(rd.B()); rd.B();
                    var v = rd.Value();
                    ps.Add((name, v));
                }
                // Only sp_executesql with at least one parameter runs here, and anything else
                // fails with 2812. SQL Server would also run the stored procedures defined in the
                // database.
                if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || ps.Count == 0)
                    throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
                vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
                foreach (var (n, v) in ps.Skip(2)) vars[n] = v;
                RunBatch(Convert.ToString(ps[0].V.Value), tw, 0xFF);
                tw.ReturnStatus(0);
                tw.Done(0xFE, 0, 0xE0, 0);
            }
            catch (SqlError e)
            {
                tw.Message(true, e.Number, 16, e.Message);
                tw.Done(0xFE, TokenWriter.DoneError, 0xE0, 0);
            }
            io.Send(4, tw.ToArray());
        }

        void TransMgr(byte[] d)
        {
            var tw = new TokenWriter();
            var rd = new ParamReader(d, SkipHeaders(d));
            int req = rd.U16();
            try
            {
                switch (req)
                {
                    case 5: Begin(tw, rd.B()); break;
                    case 7: Commit(tw); break;
                    case 8:
                        {
                            string name = rd.End ? "" : rd.Str(rd.B());
                            if (name != "" && tx != null) tx.Rollback(name); else Rollback(tw);
                        }
                        break;
                    case 9: { string name = rd.Str(rd.B()); if (tx != null) tx.Save(name); } break;
                    // Transaction-manager requests other than begin, commit, rollback and save get
                    // error 8509 here, where SQL Server handles them, such as enlisting in a
                    // distributed transaction.
                    default: throw new SqlError(8509, "Distributed transactions are not supported.");
                }
                tw.Done(0xFD, 0, 0, 0);
            }
            catch (Exception e) when (e is SqlError || e is PostgresException || e is InvalidOperationException)
            {
                tw.Message(true, e is SqlError se ? se.Number : 3902, 16, e.Message);
                tw.Done(0xFD, TokenWriter.DoneError, 0, 0);
            }
            io.Send(4, tw.ToArray());
        }

        void Begin(TokenWriter tw, int iso)
        {
            // A second BEGIN fails with 8501, whereas SQL Server nests it and raises @@TRANCOUNT.
            if (tx != null) throw new SqlError(8501, "A transaction is already open on this connection.");
            // Isolation values other than 3, 4 and 5 all start a read-committed transaction,
            // including read uncommitted and "no change". SQL Server honours both of those.
            var level = iso == 3 ? IsolationLevel.RepeatableRead : iso == 4 ? IsolationLevel.Serializable : iso == 5 ? IsolationLevel.Snapshot : IsolationLevel.ReadCommitted;
            tx = pg.BeginTransaction(level);
            txId++;
            tw.EnvBytes(8, BitConverter.GetBytes(txId), null);
        }

        void Commit(TokenWriter tw)
        {
            if (tx == null) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            tx.Commit(); tx.Dispose(); tx = null;
            tw.EnvBytes(9, null, BitConverter.GetBytes(txId));
        }

        void Rollback(TokenWriter tw)
        {
            if (tx == null) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            tx.Rollback(); tx.Dispose(); tx = null;
            tw.EnvBytes(10, null, BitConverter.GetBytes(txId));
        }

        // Runs the statements of a batch; the first error ends the batch with an ERROR token.
        static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";

        void RunBatch(string sql, TokenWriter tw, byte doneToken)
        {
            if (Trace) Console.WriteLine($"[{id}] batch: " + sql);
            try
            {
                var stmts = BatchParser.Parse(Lexer.Lex(sql));
                foreach (var s in stmts) Exec(s, tw, doneToken);
            }
            catch (SqlError e)
            {
                if (Trace) Console.WriteLine($"[{id}]    error {e.Number}: {e.Message}");
                // Every error goes out with severity 16, whatever class SQL Server would give the
                // same error number.
                tw.Message(true, e.Number, 16, e.Message);
                tw.Done(doneToken, TokenWriter.DoneError | TokenWriter.DoneMore, 0, 0);
            }
        }

        void Exec(Stmt s, TokenWriter tw, byte doneToken)
        {
            switch (s)
            {
                case SqlStmt q:
                    {
                        if (q.T.Count == 0) return;
                        if ((q.T[0].Is("EXEC") || q.T[0].Is("EXECUTE")) && q.T.Any(x => x.Is("sp_tablecollations_100") || x.Is("sp_tablecollations_90")))
                        { TableCollations(q.T, tw, doneToken); break; }
                        if (q.T.Count > 2 && q.T[0].Is("INSERT") && q.T[1].Is("BULK"))
                        {
                            bulkTable = q.T[2].Text;
                            tw.Done(doneToken, TokenWriter.DoneMore, 0, 0);
                            break;
                        }
                        if (q.T[0].Is("EXEC") || q.T[0].Is("EXECUTE"))
                            throw new SqlError(2812, $"Could not find stored procedure '{(q.T.Count > 1 ? q.T[1].Text : "")}'.");
                        var tr = Rewriter.Translate(q.T, ResolveVar, ColumnType);
                        if (Trace) Console.WriteLine($"[{id}]    pg: " + tr.Sql);
                        RunSql(tr, tw, doneToken);
                        break;
                    }
                case BlockStmt b: foreach (var x in b.Body) Exec(x, tw, doneToken); break;
                case IfStmt f:
                    if (Truth(f.Cond)) { if (f.Then != null) Exec(f.Then, tw, doneToken); }
                    else if (f.Else != null) Exec(f.Else, tw, doneToken);
                    break;
                case WhileStmt wl:
                    for (int n = 0; Truth(wl.Cond); n++)
                    {
                        // More than 100000 passes of one WHILE loop raise error 50000, while SQL
                        // Server sets no such limit.
                        if (n > 100000) throw new SqlError(50000, "WHILE loop ran too long.");
                        Exec(wl.Body, tw, doneToken);
                    }
                    break;
                case DeclareStmt dc:
                    foreach (var (name, type, init) in dc.Vars)
                    {
                        string pgt = Rewriter.MapType(type, false, out var cat);
                        var v = new Var { PgType = cat == Rewriter.Cat.Str ? null : pgt };
                        vars[name] = v;
                        if (init != null) v.Value = Eval(init, v.PgType);
                    }
                    break;
                case SetVarStmt sv:
                    {
                        var v = Lookup(sv.Name);
                        var expr = sv.Expr;
                        if (sv.Op != "=")
                        {
                            expr = new List<Tok> { new Tok(TK.Var, sv.Name), new Tok(TK.Op, sv.Op), new Tok(TK.Op, "(") };
                            expr.AddRange(sv.Expr); expr.Add(new Tok(TK.Op, ")"));
                        }
                        v.Value = Eval(expr, v.PgType);
                        break;
                    }
                case SelectAssignStmt sa:
                    {
                        var toks = new List<Tok> { new Tok(TK.Word, "SELECT") };
                        for (int i = 0; i < sa.Items.Count; i++)
                        {
                            if (i > 0) toks.Add(new Tok(TK.Op, ","));
                            var pgt = Lookup(sa.Items[i].Name).PgType;
                            toks.AddRange(pgt != null ? Typed(sa.Items[i].Expr, pgt) : sa.Items[i].Expr);
                        }
                        toks.AddRange(sa.Rest);
                        var rows = Query(Rewriter.Translate(toks, ResolveVar).Sql);
                        if (rows.Count > 0)
                            for (int i = 0; i < sa.Items.Count; i++) Lookup(sa.Items[i].Name).Value = rows[rows.Count - 1][i];
                        break;
                    }
                case TranStmt t:
                    if (t.Op == "BEGIN") Begin(tw, 2);
                    else if (t.Op == "COMMIT") Commit(tw);
                    else Rollback(tw);
                    break;
                case OptionStmt o:
                    // USE only accepts the database opened at login and otherwise fails with 911,
                    // where SQL Server would switch the connection to that database.
                    if (o.T.Count >= 2 && o.T[0].Is("USE") && !o.T[1].Text.Equals(database, StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(911, $"Database '{o.T[1].Text}' does not exist. Only '{database}' is served here.");
                    if (o.T.Count >= 3 && o.T[1].Is("FMTONLY")) fmtOnly = o.T[2].Is("ON");
                    if (o.T.Count >= 3 && o.T[1].Is("DATEFORMAT"))
                    {
                        string f = o.T[2].Text.ToLowerInvariant();
                        Query($"SET DateStyle = 'ISO, {(f.StartsWith("d") ? "DMY" : f.StartsWith("y") ? "YMD" : "MDY")}'");
                    }
                    break;
            }
        }

        static List<Tok> Typed(List<Tok> e, string pgType)
        {
            var r = new List<Tok> { new Tok(TK.Word, "CAST"), new Tok(TK.Op, "(") };
            r.AddRange(e); r.Add(new Tok(TK.Word, "AS")); r.Add(new Tok(TK.Num, pgType)); r.Add(new Tok(TK.Op, ")"));
            return r;
        }

        readonly Dictionary<string, string> colTypes = new Dictionary<string, string>();

        string ColumnType(string table, string col)
        {
            string key = (table + "." + col).ToLowerInvariant();
            if (colTypes.TryGetValue(key, out var ty)) return ty;
            var rows = Query("SELECT format_type(a.atttypid, NULL) FROM pg_attribute a WHERE a.attrelid = to_regclass(" + Literal(table.ToLowerInvariant(), null) +
                ") AND a.attname = " + Literal(col.ToLowerInvariant(), null));
            return colTypes[key] = rows.Count > 0 ? (string)rows[0][0] : null;
        }

        Var Lookup(string name)
        {
            if (!vars.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
            return v;
        }

        bool Truth(List<Tok> cond)
        {
            var toks = Lexer.Lex("SELECT CASE WHEN");
            toks.AddRange(cond); toks.AddRange(Lexer.Lex("THEN 1 ELSE 0 END"));
            var rows = Query(Rewriter.Translate(toks, ResolveVar).Sql);
            return rows.Count > 0 && Convert.ToInt32(rows[0][0]) == 1;
        }

        object Eval(List<Tok> expr, string pgType)
        {
            var toks = new List<Tok> { new Tok(TK.Word, "SELECT") };
            toks.AddRange(pgType != null ? Typed(expr, pgType) : expr);
            var rows = Query(Rewriter.Translate(toks, ResolveVar).Sql);
            return rows.Count > 0 ? rows[0][0] : null;
        }

        Tok ResolveVar(Tok v)
        {
            string n = v.Text;
            string text;
            if (n.StartsWith("@@"))
            {
                // Only @@IDENTITY and @@TRANCOUNT are known, and any other global variable fails
                // with 137. SQL Server has many more, such as @@ROWCOUNT and @@ERROR.
                switch (n.ToUpperInvariant())
                {
                    case "@@IDENTITY": text = "tds_identity()"; break;
                    // Because transactions never nest here, the count is only ever 0 or 1.
                    case "@@TRANCOUNT": text = tx != null ? "1" : "0"; break;   // SqlBulkCopy's first query reads it
                    default: throw new SqlError(137, $"Unsupported global variable {n}.");
                }
            }
            else { var x = Lookup(n); text = Literal(x.Value, x.PgType); }
            return new Tok(TK.Num, text, v.Space);
        }

        public static string Literal(object v, string pgType)
        {
            var ci = CultureInfo.InvariantCulture;
            if (v == null || v is DBNull) return pgType == null ? "NULL" : $"CAST(NULL AS {pgType})";
            switch (v)
            {
                case string s:
                    s = "'" + s.Replace("\0", "").Replace("'", "''") + "'";
                    return pgType == null ? s : $"CAST({s} AS {pgType})";
                case bool b: return b ? "true" : "false";
                case byte or short or int or long: { string t = Convert.ToString(v, ci); return t.StartsWith("-") ? "(" + t + ")" : t; }
                case decimal m: return $"({m.ToString(ci)}::numeric)";
                case double f: return $"({f.ToString("R", ci)}::float8)";
                case float f4: return $"({f4.ToString("R", ci)}::real)";
                case DateTime dt: return pgType == "date" ? $"('{dt:yyyy-MM-dd}'::date)" : $"('{dt.ToString("yyyy-MM-dd HH:mm:ss.fff", ci)}'::timestamp)";
                case DateTimeOffset dto: return $"('{dto.ToString("yyyy-MM-dd HH:mm:ss.fffzzz", ci)}'::timestamptz)";
                case TimeSpan ts: return $"('{ts.ToString("c", ci)}'::time)";
                case Guid g: return $"('{g}'::uuid)";
                case byte[] bytes: return $"('\\x{Convert.ToHexString(bytes)}'::bytea)";
            }
            return "'" + Convert.ToString(v, ci).Replace("'", "''") + "'";
        }

        List<object[]> Query(string sql)
        {
            var rows = new List<object[]>();
            Guarded(() =>
            {
                using var cmd = new NpgsqlCommand(sql, pg, tx);
                using var r = cmd.ExecuteReader();
                while (r.Read()) { var a = new object[r.FieldCount]; for (int i = 0; i < a.Length; i++) a[i] = SafeValue(r, i); rows.Add(a); }
            });
            return rows;
        }

        // Runs f; inside a transaction behind a savepoint, so that an error leaves the transaction open.
        void Guarded(Action f)
        {
            if (tx != null) tx.Save("tds_stmt");
            try
            {
                f();
                if (tx != null) tx.Release("tds_stmt");
            }
            catch (PostgresException e)
            {
                if (tx != null) { try { tx.Rollback("tds_stmt"); } catch { } }
                throw new SqlError(MapError(e), e.MessageText + (e.Detail != null ? " " + e.Detail : ""));
            }
            catch (NpgsqlException e)
            {
                throw new SqlError(50000, e.Message);
            }
        }

        static int MapError(PostgresException e)
        {
            switch (e.SqlState)
            {
                case "42P01": return 208;    // Invalid object name
                case "42703": return 207;    // Invalid column name
                case "23505": return 2627;   // duplicate key
                case "23502": return 515;    // cannot insert NULL
                case "23503": return 547;    // constraint conflict
                case "22012": return 8134;   // divide by zero
                case "40P01": return 1205;   // deadlock
                case "42P07": return 2714;   // object already exists
                case "42701": return 2705;   // column names must be unique
                case "42601": return 102;    // syntax
                case "22P02": case "22007": case "22008": return 245; // conversion failed
                case "22001": return 8152;   // truncated
                // PostgreSQL states not listed come back as 50000, the number SQL Server uses for
                // user-raised messages, so clients do not see a specific SQL Server error number
                // for them.
                default: return 50000;
            }
        }
    }
}

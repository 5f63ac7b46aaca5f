// Stand-in for Microsoft SQL Server (part of the TDS endpoint): runs one translated statement on PostgreSQL
// and writes its result set (types mapped to SQL Server's) or its row count as TDS tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed partial class Session
    {
        void RunSql(Translated tr, TokenWriter tw, byte doneToken)
        {
            if (string.IsNullOrWhiteSpace(tr.Sql)) return;
            List<Col> cols = null; var rows = new List<object[]>(); int affected = -1;
            bool share = tx != null && !fmtOnly && tr.Head == "SELECT" && tr.DdlTable == null && !NoShare.IsMatch(tr.Sql);
            Guarded(() =>
            {
                if (share)
                {
                    tx.Save("tds_read");
                    try
                    {
                        // SQL Server's default LOCK_TIMEOUT of -1 waits for locks without limit.
                        // This stub gives up the locking read after 20 s instead.
                        using (var set = new NpgsqlCommand("SET LOCAL lock_timeout = '20s'", pg, tx)) set.ExecuteNonQuery();
                        using var sc = new NpgsqlCommand(tr.Sql + " FOR SHARE", pg, tx);
                        using var sr = sc.ExecuteReader();
                        if (sr.FieldCount > 0) { cols = Columns(sr, tr); while (sr.Read()) { var a = new object[sr.FieldCount]; for (int i = 0; i < a.Length; i++) a[i] = SafeValue(sr, i); rows.Add(a); } }
                        sr.Close();
                        tx.Rollback("tds_read");
                        return;
                    }
                    catch (PostgresException e) when (e.SqlState == "0A000" || e.SqlState == "55P03" || e.SqlState == "55000" || e.SqlState.StartsWith("42"))
                    {
                        tx.Rollback("tds_read"); cols = null; rows.Clear();
                    }
                }
                using var cmd = new NpgsqlCommand(tr.Sql, pg, tx);
                using var r = cmd.ExecuteReader(fmtOnly ? System.Data.CommandBehavior.SchemaOnly : System.Data.CommandBehavior.Default);
                if (r.FieldCount > 0)
                {
                    cols = Columns(r, tr);
                    while (!fmtOnly && r.Read())
                    {
                        var a = new object[r.FieldCount];
                        for (int i = 0; i < a.Length; i++) a[i] = SafeValue(r, i);
                        rows.Add(a);
                    }
                }
                r.Close();
                affected = r.RecordsAffected;
            });
            if (tr.DdlTable != null) { RecordNames(tr); colTypes.Clear(); identityColumns.Clear(); }
            if (tr.DdlTable != null && tr.Head == "SELECT")
            {
                CaseInsensitiveColumns(tr.DdlTable);
                affected = Convert.ToInt32(Query($"SELECT count(*) FROM \"{tr.DdlTable.ToLowerInvariant()}\"")[0][0]);
            }
            if (tr.InsertColumns != null && affected > 0) Reseed(tr);
            int more = TokenWriter.DoneMore | (tx != null ? TokenWriter.DoneInXact : 0);
            if (cols != null)
            {
                Fit(cols, rows);
                tw.ColMetadata(cols);
                foreach (var row in rows) { tw.B(0xD1); for (int i = 0; i < cols.Count; i++) tw.Value(cols[i], row[i]); }
                tw.Done(doneToken, more | TokenWriter.DoneCount, 0xC1, rows.Count);
                return;
            }
            bool dml = tr.Head == "INSERT" || tr.Head == "UPDATE" || tr.Head == "DELETE" || tr.Head == "SELECT";
            int cmdCode = tr.Head == "INSERT" ? 0xC3 : tr.Head == "UPDATE" ? 0xC5 : tr.Head == "DELETE" ? 0xC4 : tr.Head == "SELECT" ? 0xC1 : 0;
            tw.Done(doneToken, more | (dml && affected >= 0 ? TokenWriter.DoneCount : 0), cmdCode, dml && affected >= 0 ? affected : 0);
        }

        // Inside a transaction a plain SELECT waits for rows that another open transaction has changed, as
        // SQL Server's locking READ COMMITTED does: it reads FOR SHARE behind a savepoint that is rolled back
        // once the rows are read, which lets the share locks go at once. Queries that PostgreSQL cannot lock
        // (aggregates, DISTINCT, UNION, outer joins) and a wait over 20 s read without waiting.
        static readonly System.Text.RegularExpressions.Regex NoShare = new System.Text.RegularExpressions.Regex(
            @"\b(count|sum|tds_sum|tds_avg|avg|min|max|string_agg|array_agg)\s*\(|\b(union|except|intersect|distinct|group|having|over|left|right|full)\b",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        static object SafeValue(NpgsqlDataReader r, int i)
        {
            if (r.IsDBNull(i)) return null;
            try
            {
                object v = r.GetValue(i);
                if (v is DateOnly d) return d.ToDateTime(TimeOnly.MinValue);
                if (v is TimeOnly t) return t.ToTimeSpan();
                return v;
            }
            catch (Exception e) when (e is OverflowException || e is InvalidCastException)
            {
                // A numeric that does not fit a .NET decimal falls back to a double, or else to
                // its text, and Fit then reports the whole column as float. SQL Server returns
                // decimal values exactly, up to 38 digits of precision.
                try { return r.GetDouble(i); } catch { return r.GetFieldValue<string>(i); }
            }
        }

        List<Col> Columns(NpgsqlDataReader r, Translated tr)
        {
            var schema = r.GetColumnSchema();
            var cols = new List<Col>();
            int n = r.FieldCount;
            var written = tr.Names;
            int stars = written == null ? -1 : written.Count(x => x == null);
            int firstStar = written == null ? -1 : written.IndexOf(null), lastStar = written == null ? -1 : written.LastIndexOf(null);
            for (int i = 0; i < n; i++)
            {
                string pgName = r.GetName(i);
                string name = null; bool fromList = false;
                if (written != null)
                {
                    if (stars == 0 && written.Count == n) { name = written[i]; fromList = true; }
                    else if (stars > 0 && i < firstStar) { name = written[i]; fromList = true; }
                    else if (stars > 0 && n - i <= written.Count - 1 - lastStar) { name = written[written.Count - (n - i)]; fromList = true; }
                }
                if (!fromList || name == null)
                    name = pgName == "?column?" ? "" : names.TryGetValue(pgName.ToLowerInvariant(), out var w) ? w : pgName;
                var c = new Col { Name = name };
                if (schema[i].IsIdentity == true || schema[i].IsAutoIncrement == true) c.Flags |= 0x0010;
                if (schema[i].AllowDBNull == false) c.Flags &= ~0x0001;
                var ft = r.GetFieldType(i);
                string dtn = r.GetDataTypeName(i);
                if (ft == typeof(int)) c.Kind = ColKind.Int4;
                else if (ft == typeof(long)) c.Kind = ColKind.Int8;
                else if (ft == typeof(short)) c.Kind = ColKind.Int2;
                else if (ft == typeof(byte)) c.Kind = ColKind.Int1;
                else if (ft == typeof(bool)) c.Kind = ColKind.Bit;
                else if (ft == typeof(double)) c.Kind = ColKind.Flt8;
                else if (ft == typeof(float)) c.Kind = ColKind.Flt4;
                else if (ft == typeof(decimal))
                {
                    c.Kind = ColKind.Dec;
                    var sc = schema[i];
                    if (sc.NumericPrecision is int p && p > 0 && p <= 38 && sc.NumericScale is int s && s >= 0) { c.Precision = (byte)p; c.Scale = (byte)s; }
                    else c.Precision = 0; // decided from the values
                }
                else if (ft == typeof(DateTime) || ft == typeof(DateOnly)) c.Kind = dtn == "date" ? ColKind.Date : ColKind.DateTime;
                else if (ft == typeof(Guid)) c.Kind = ColKind.Guid;
                else if (ft == typeof(byte[])) c.Kind = ColKind.Binary;
                else c.Kind = ColKind.NVarChar;
                cols.Add(c);
            }
            return cols;
        }

        // Decides what the metadata could not know before the rows: numeric scale, long strings, overflowed numerics.
        static void Fit(List<Col> cols, List<object[]> rows)
        {
            for (int i = 0; i < cols.Count; i++)
            {
                var c = cols[i];
                if (c.Kind == ColKind.Dec)
                {
                    if (rows.Any(r => r[i] is double)) { c.Kind = ColKind.Flt8; continue; }
                    if (c.Precision == 0)
                    {
                        int scale = 0;
                        foreach (var r in rows) if (r[i] is decimal m) scale = Math.Max(scale, (int)m.Scale);
                        c.Precision = 38; c.Scale = (byte)Math.Min(scale, 20);
                    }
                }
                else if (c.Kind == ColKind.NVarChar)
                {
                    foreach (var r in rows) if (r[i] != null && !(r[i] is string)) r[i] = Convert.ToString(r[i], System.Globalization.CultureInfo.InvariantCulture);
                    // The column is sent in the long PLP form only when a returned value exceeds
                    // 4000 characters, so the reported type of the same query can change with its
                    // data. SQL Server takes the type from the column or expression, not from the
                    // rows.
                    c.Plp = rows.Any(r => r[i] is string s && s.Length > 4000);
                }
                else if (c.Kind == ColKind.Binary) c.Plp = rows.Any(r => r[i] is byte[] b && b.Length > 8000);
            }
        }

        // The column collations that SqlBulkCopy asks for (sp_tablecollations_100): one row per column, no collation names.
        void TableCollations(List<Tok> t, TokenWriter tw, byte doneToken)
        {
            string arg = t.LastOrDefault(x => x.Kind == TK.Str)?.Text ?? "";
            string table = arg.Split('.').Last().Trim('[', ']', '"').ToLowerInvariant();
            RunSql(new Translated { Head = "SELECT", Sql = "SELECT a.attnum::int AS colid, a.attname::text AS name, NULL::bytea AS tds_collation, NULL::text AS collation_name " +
                "FROM pg_attribute a WHERE a.attrelid = to_regclass(" + Literal(table, null) + ") AND a.attnum > 0 AND NOT a.attisdropped ORDER BY a.attnum" }, tw, doneToken);
        }

        // INSERT BULK t (cols...) names the table; the BULK LOAD message that follows carries the rows.
        void BulkLoad(byte[] d)
        {
            var tw = new TokenWriter();
            try
            {
                if (bulkTable == null) throw new SqlError(4801, "BULK LOAD without INSERT BULK.");
                var rd = new ParamReader(d, 0);
                if (rd.B() != 0x81) throw new SqlError(4801, "BULK LOAD data must start with COLMETADATA.");
                int n = rd.U16();
                var types = new List<ParamReader.TypeInfo>(); var names = new List<string>();
                for (int i = 0; i < n; i++)
                {
                    rd.I32(); rd.U16();
                    var ti = rd.ReadType(); types.Add(ti);
                    if (ti.T == 0x63 || ti.T == 0x23 || ti.T == 0x22) { int parts = rd.B(); for (int k = 0; k < parts; k++) rd.Str(rd.U16()); }
                    names.Add(rd.Str(rd.B()));
                }
                var rows = new List<string>();
                while (!rd.End && rd.Peek == 0xD1)
                {
                    rd.B();
                    rows.Add("(" + string.Join(", ", types.Select(ti => { var v = rd.Value(ti, true); return Literal(v.Value, v.PgType); })) + ")");
                }
                string cols = string.Join(", ", names.Select(x => "\"" + x.ToLowerInvariant().Replace("\"", "\"\"") + "\""));
                long count = 0;
                for (int i = 0; i < rows.Count; i += 500)
                {
                    string sql = $"INSERT INTO \"{bulkTable.ToLowerInvariant()}\" ({cols}) VALUES {string.Join(", ", rows.Skip(i).Take(500))}";
                    Guarded(() => { using var cmd = new NpgsqlCommand(sql, pg, tx); count += cmd.ExecuteNonQuery(); });
                }
                tw.Done(0xFD, TokenWriter.DoneCount, 0, count);
            }
            catch (SqlError e)
            {
                tw.Message(true, e.Number, 16, e.Message);
                tw.Done(0xFD, TokenWriter.DoneError, 0, 0);
            }
            bulkTable = null;
            io.Send(4, tw.ToArray());
        }

        // An INSERT that names the identity column moves the identity on past the highest value, as SQL Server does.
        // The identity column of each table (null: none), read once like colTypes and forgotten on DDL.
        readonly Dictionary<string, string> identityColumns = new Dictionary<string, string>();

        void Reseed(Translated tr)
        {
            string table = tr.InsertTable.ToLowerInvariant();
            if (!identityColumns.TryGetValue(table, out var col))
            {
                var rows = Query("SELECT a.attname FROM pg_attribute a WHERE a.attrelid = to_regclass(" + Literal(table, null) + ") AND a.attidentity <> ''");
                identityColumns[table] = col = rows.Count > 0 ? (string)rows[0][0] : null;
            }
            if (col == null) return;
            if (!tr.InsertColumns.Any(c => c.Equals(col, StringComparison.OrdinalIgnoreCase))) return;
            string tbl = Literal(tr.InsertTable.ToLowerInvariant(), null);
            // A highest value below 1 (an ID 0 row alone) leaves the next identity at 1.
            string max = $"COALESCE((SELECT max(\"{col}\") FROM \"{tr.InsertTable.ToLowerInvariant()}\"), 0)";
            // The sequence is set to the table's present maximum even when that is below the value
            // the sequence had already reached, for example after the highest rows were deleted.
            // SQL Server only moves the current identity up on such an insert, never down.
            Query($"SELECT setval(pg_get_serial_sequence({tbl}, {Literal(col, null)}), GREATEST({max}, 1), {max} >= 1)");
        }

        // A table made by SELECT ... INTO compares its character columns without case, like the tables of the DDL.
        void CaseInsensitiveColumns(string table)
        {
            string t = Literal(table.ToLowerInvariant(), null);
            var rows = Query("SELECT a.attname FROM pg_attribute a WHERE a.attrelid = to_regclass(" + t + ") AND a.attnum > 0 AND NOT a.attisdropped " +
                "AND a.atttypid IN ('text'::regtype, 'varchar'::regtype, 'bpchar'::regtype)");
            if (rows.Count == 0) return;
            Query($"ALTER TABLE \"{table.ToLowerInvariant()}\" " + string.Join(", ", rows.Select(r => $"ALTER COLUMN \"{r[0]}\" TYPE citext")));
        }

        void RecordNames(Translated tr)
        {
            var all = new List<string> { tr.DdlTable }; all.AddRange(tr.DdlColumns);
            foreach (var n in all)
            {
                string l = n.ToLowerInvariant();
                if (names.ContainsKey(l) || n == l) continue;
                names[l] = n;
                try
                {
                    using var cmd = new NpgsqlCommand("INSERT INTO tds_names (lname, name) VALUES ($1, $2) ON CONFLICT (lname) DO NOTHING", pg, tx);
                    cmd.Parameters.Add(new NpgsqlParameter { Value = l }); cmd.Parameters.Add(new NpgsqlParameter { Value = n });
                    Guarded(() => cmd.ExecuteNonQuery());
                }
                catch (SqlError) { }
            }
        }
    }
}

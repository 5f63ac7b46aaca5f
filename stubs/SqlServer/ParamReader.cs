// Stand-in for Microsoft SQL Server (part of the TDS endpoint): reads the typed parameter values of an RPC
// request (TYPE_INFO + value) into .NET values and the PostgreSQL type they stand for.
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class ParamReader
    {
        readonly byte[] d; int p;
        public ParamReader(byte[] data, int pos) { d = data; p = pos; }
        public bool End => p >= d.Length;
        public byte Peek => d[p];
        public byte B() => d[p++];
        public int U16() { int v = BitConverter.ToUInt16(d, p); p += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(d, p); p += 4; return v; }
        public string Str(int chars) { var s = Encoding.Unicode.GetString(d, p, chars * 2); p += chars * 2; return s; }
        byte[] Take(int n) { var b = new byte[n]; Array.Copy(d, p, b, 0, n); p += n; return b; }

        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(d, p); p += 8;
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true) { int n = I32(); if (n == 0) break; ms.Write(d, p, n); p += n; }
            return ms.ToArray();
        }

        static DateTime OldDateTime(int days, uint ticks) => Base1900.AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerMillisecond * 10 / 3.0)));

        static long TimeTicks(byte[] b, int len, int scale)
        {
            long v = 0; for (int i = len - 1; i >= 0; i--) v = (v << 8) | b[i];
            for (int i = scale; i < 7; i++) v *= 10;
            return v;
        }

        static int Date3(byte[] b, int off) => b[off] | (b[off + 1] << 8) | (b[off + 2] << 16);

        public sealed class TypeInfo { public byte T; public int Len, MaxLen; public byte Prec, Scale; }

        // TYPE_INFO of a parameter or of a bulk-load column.
        public TypeInfo ReadType()
        {
            var ti = new TypeInfo { T = B() };
            switch (ti.T)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: ti.Len = B(); break;
                case 0x6A: case 0x6C: ti.Len = B(); ti.Prec = B(); ti.Scale = B(); break;
                case 0x29: case 0x2A: case 0x2B: ti.Scale = B(); break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: ti.MaxLen = U16(); p += 5; break;
                case 0xA5: case 0xAD: ti.MaxLen = U16(); break;
                case 0x63: case 0x23: ti.MaxLen = I32(); p += 5; break;
                case 0x22: ti.MaxLen = I32(); break;
            }
            return ti;
        }

        public Var Value() => Value(ReadType(), false);

        // A value of the given type; inRow: text/ntext/image carry a text pointer (bulk-load rows).
        public Var Value(TypeInfo ti, bool inRow)
        {
            byte t = ti.T;
            switch (t)
            {
                case 0x30: return new Var { Value = (int)B(), PgType = "smallint" };
                case 0x34: { var v = BitConverter.ToInt16(d, p); p += 2; return new Var { Value = v, PgType = "smallint" }; }
                case 0x38: return new Var { Value = I32(), PgType = "integer" };
                case 0x7F: { var v = BitConverter.ToInt64(d, p); p += 8; return new Var { Value = v, PgType = "bigint" }; }
                case 0x32: return new Var { Value = B() != 0, PgType = "boolean" };
                case 0x3E: { var v = BitConverter.ToDouble(d, p); p += 8; return new Var { Value = v, PgType = "double precision" }; }
                case 0x3B: { var v = BitConverter.ToSingle(d, p); p += 4; return new Var { Value = v, PgType = "real" }; }
                case 0x3D: { int days = I32(); uint ticks = (uint)I32(); return new Var { Value = OldDateTime(days, ticks), PgType = "timestamp(3)" }; }
                case 0x26: // INTN
                    {
                        int n = B();
                        object v = n == 0 ? null : n == 1 ? (object)(int)d[p] : n == 2 ? BitConverter.ToInt16(d, p) : n == 4 ? BitConverter.ToInt32(d, p) : (object)BitConverter.ToInt64(d, p);
                        p += n; return new Var { Value = v, PgType = ti.Len == 8 ? "bigint" : "integer" };
                    }
                case 0x68: { int n = B(); object v = n == 0 ? null : (object)(d[p] != 0); p += n; return new Var { Value = v, PgType = "boolean" }; }
                case 0x6D:
                    {
                        int n = B();
                        object v = n == 0 ? null : n == 4 ? (object)(double)BitConverter.ToSingle(d, p) : BitConverter.ToDouble(d, p);
                        p += n; return new Var { Value = v, PgType = "double precision" };
                    }
                case 0x6E: case 0x3C: case 0x7A: // money
                    {
                        int n = t == 0x6E ? B() : t == 0x3C ? 8 : 4;
                        object v = null;
                        if (n == 8) { long hi = BitConverter.ToInt32(d, p), lo = BitConverter.ToUInt32(d, p + 4); v = ((hi << 32) | lo) / 10000m; }
                        else if (n == 4) v = BitConverter.ToInt32(d, p) / 10000m;
                        p += n; return new Var { Value = v, PgType = "numeric(19,4)" };
                    }
                case 0x6A: case 0x6C: // decimal / numeric
                    {
                        int n = B();
                        if (n == 0) return new Var { Value = null, PgType = "numeric" };
                        bool pos = B() == 1;
                        var ints = new int[4];
                        for (int i = 0; i < (n - 1) / 4; i++) ints[i] = BitConverter.ToInt32(d, p + i * 4);
                        p += n - 1;
                        var sd = new SqlDecimal(ti.Prec, ti.Scale, pos, ints);
                        return new Var { Value = sd.Value, PgType = "numeric" };
                    }
                case 0x6F: case 0x3A:
                    {
                        int n = t == 0x6F ? B() : 4;
                        object v = null;
                        if (n == 8) v = OldDateTime(BitConverter.ToInt32(d, p), BitConverter.ToUInt32(d, p + 4));
                        else if (n == 4) v = Base1900.AddDays(BitConverter.ToUInt16(d, p)).AddMinutes(BitConverter.ToUInt16(d, p + 2));
                        p += n; return new Var { Value = v, PgType = "timestamp(3)" };
                    }
                case 0x28: { int n = B(); object v = n == 0 ? null : (object)DateTime.MinValue.AddDays(Date3(d, p)); p += n; return new Var { Value = v, PgType = "date" }; }
                case 0x29: { int n = B(); object v = n == 0 ? null : (object)new TimeSpan(TimeTicks(Take(n), n, ti.Scale)); return new Var { Value = v, PgType = "time" }; }
                case 0x2A: case 0x2B:
                    {
                        int n = B();
                        if (n == 0) return new Var { Value = null, PgType = t == 0x2A ? "timestamp" : "timestamptz" };
                        var b = Take(n); int tl = n - 3 - (t == 0x2B ? 2 : 0);
                        var dt = DateTime.MinValue.AddDays(Date3(b, tl)).AddTicks(TimeTicks(b, tl, ti.Scale));
                        if (t == 0x2A) return new Var { Value = dt, PgType = "timestamp" };
                        short off = BitConverter.ToInt16(b, tl + 3);
                        return new Var { Value = new DateTimeOffset(dt.AddMinutes(off), TimeSpan.FromMinutes(off)), PgType = "timestamptz" };
                    }
                case 0x24: { int n = B(); object v = n == 0 ? null : (object)new Guid(Take(n)); return new Var { Value = v, PgType = "uuid" }; }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        bool bin = t == 0xA5 || t == 0xAD, uni = t == 0xE7 || t == 0xEF;
                        byte[] raw;
                        if (ti.MaxLen == 0xFFFF) raw = Plp();
                        else { int n = U16(); raw = n == 0xFFFF ? null : Take(n); }
                        if (bin) return new Var { Value = raw, PgType = "bytea" };
                        // Non-Unicode text is always read as Latin-1, because ReadType skips the
                        // five collation bytes of its TYPE_INFO; SQL Server uses the code page of
                        // that collation.
                        return new Var { Value = raw == null ? null : uni ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw), PgType = null };
                    }
                case 0x63: case 0x23: case 0x22: // ntext, text, image
                    {
                        byte[] raw;
                        if (inRow)
                        {
                            int ptr = B();
                            if (ptr == 0) raw = null; else { p += ptr + 8; raw = Take(I32()); }
                        }
                        else { int n = I32(); raw = n == -1 ? null : Take(n); }
                        if (t == 0x22) return new Var { Value = raw, PgType = "bytea" };
                        return new Var { Value = raw == null ? null : t == 0x63 ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw), PgType = null };
                    }
            }
            // Any type not handled above, such as xml or sql_variant, which SQL Server accepts,
            // ends the read with error 8016.
            throw new SqlError(8016, $"Unsupported parameter type 0x{t:X2}.");
        }
    }
}

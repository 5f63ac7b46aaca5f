// Stand-in for Microsoft SQL Server (part of the TDS endpoint): TDS packets and the tokens of a response.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TdsPackets
    {
        readonly Stream s;
        public int PacketSize = 4096;
        public TdsPackets(Stream stream) { s = stream; }

        void ReadExact(byte[] b, int n)
        {
            int o = 0;
            while (o < n) { int k = s.Read(b, o, n - o); if (k <= 0) throw new EndOfStreamException(); o += k; }
        }

        // One message: its type, the first packet's status, the payload of all its packets.
        public (byte Type, byte Status, byte[] Data) Read()
        {
            var ms = new MemoryStream(); var h = new byte[8];
            byte type = 0, status0 = 0; bool first = true;
            while (true)
            {
                ReadExact(h, 8);
                int len = (h[2] << 8) | h[3];
                var body = new byte[len - 8];
                ReadExact(body, body.Length);
                ms.Write(body, 0, body.Length);
                if (first) { type = h[0]; status0 = h[1]; first = false; }
                if ((h[1] & 1) != 0) break;
            }
            return (type, status0, ms.ToArray());
        }

        public void Send(byte type, byte[] payload)
        {
            int max = PacketSize - 8, off = 0; byte id = 1;
            do
            {
                int n = Math.Min(max, payload.Length - off);
                bool last = off + n >= payload.Length;
                // Header bytes 4 and 5, the session ID, are always 0, whereas SQL Server fills in
                // its server process ID. Byte 6 counts packets from 1 and wraps after 255.
                var h = new byte[] { type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)((n + 8) & 0xFF), 0, 0, id++, 0 };
                s.Write(h, 0, 8); s.Write(payload, off, n); off += n;
            } while (off < payload.Length);
            s.Flush();
        }
    }

    public enum ColKind { Int1, Int2, Int4, Int8, Bit, Flt4, Flt8, Dec, DateTime, Date, Guid, NVarChar, Binary }

    public sealed class Col
    {
        public string Name; public ColKind Kind; public byte Precision = 38, Scale; public bool Plp; public int Flags = 0x0001 | 0x0008;
    }

    public sealed class TokenWriter
    {
        public readonly MemoryStream Ms = new MemoryStream();
        readonly BinaryWriter w;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        public TokenWriter() { w = new BinaryWriter(Ms); }
        public byte[] ToArray() => Ms.ToArray();

        public void B(byte b) => w.Write(b);
        public void U16(int v) => w.Write((ushort)v);
        public void I32(int v) => w.Write(v);
        public void I64(long v) => w.Write(v);
        public void Bytes(byte[] b) => w.Write(b);
        public void BVarChar(string s) { s = s ?? ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s = s ?? ""; w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        byte[] Sub(Action<TokenWriter> f) { var t = new TokenWriter(); f(t); return t.ToArray(); }

        void WithLen(byte token, Action<TokenWriter> f) { var b = Sub(f); B(token); U16(b.Length); Bytes(b); }

        public void EnvString(byte type, string nv, string ov) => WithLen(0xE3, t => { t.B(type); t.BVarChar(nv); t.BVarChar(ov); });
        public void EnvBytes(byte type, byte[] nv, byte[] ov) => WithLen(0xE3, t =>
        {
            t.B(type); t.B((byte)(nv?.Length ?? 0)); if (nv != null) t.Bytes(nv); t.B((byte)(ov?.Length ?? 0)); if (ov != null) t.Bytes(ov);
        });

        public void LoginAck(string prog) => WithLen(0xAD, t =>
        {
            // The TDS and server version bytes are fixed values rather than the version of a
            // running server.
            t.B(1); t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); t.BVarChar(prog); t.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        });

        public void Message(bool error, int number, byte cls, string msg, int line = 1) => WithLen(error ? (byte)0xAA : (byte)0xAB, t =>
        {
            // The line number stays 1 unless a caller passes another one, and none of the calls in
            // Session do. SQL Server reports the line within the batch.
            t.I32(number); t.B(1); t.B(cls); t.UsVarChar(msg); t.BVarChar("RELATE-PG"); t.BVarChar(""); t.I32(line);
        });

        public const int DoneMore = 0x1, DoneError = 0x2, DoneInXact = 0x4, DoneCount = 0x10, DoneAttn = 0x20;
        public void Done(byte token, int status, int curCmd, long rows) { B(token); U16(status); U16(curCmd); I64(rows); }
        public void ReturnStatus(int v) { B(0x79); I32(v); }

        public void ColMetadata(List<Col> cols)
        {
            B(0x81); U16(cols.Count);
            foreach (var c in cols)
            {
                I32(0); U16(c.Flags);
                switch (c.Kind)
                {
                    case ColKind.Int1: B(0x26); B(1); break;
                    case ColKind.Int2: B(0x26); B(2); break;
                    case ColKind.Int4: B(0x26); B(4); break;
                    case ColKind.Int8: B(0x26); B(8); break;
                    case ColKind.Bit: B(0x68); B(1); break;
                    case ColKind.Flt4: B(0x6D); B(4); break;
                    case ColKind.Flt8: B(0x6D); B(8); break;
                    case ColKind.Dec: B(0x6A); B(17); B(c.Precision); B(c.Scale); break;
                    case ColKind.DateTime: B(0x6F); B(8); break;
                    case ColKind.Date: B(0x28); break;
                    case ColKind.Guid: B(0x24); B(16); break;
                    // Every string column carries the one fixed collation, where SQL Server sends
                    // each column's own collation.
                    case ColKind.NVarChar: B(0xE7); U16(c.Plp ? 0xFFFF : 8000); Bytes(Collation); break;
                    case ColKind.Binary: B(0xA5); U16(c.Plp ? 0xFFFF : 8000); break;
                }
                BVarChar(c.Name);
            }
        }

        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public void Value(Col c, object v)
        {
            bool nul = v == null || v is DBNull;
            switch (c.Kind)
            {
                case ColKind.Int1: if (nul) B(0); else { B(1); B(Convert.ToByte(v)); } break;
                case ColKind.Int2: if (nul) B(0); else { B(2); w.Write(Convert.ToInt16(v)); } break;
                case ColKind.Int4: if (nul) B(0); else { B(4); w.Write(Convert.ToInt32(v)); } break;
                case ColKind.Int8: if (nul) B(0); else { B(8); w.Write(Convert.ToInt64(v)); } break;
                case ColKind.Bit: if (nul) B(0); else { B(1); B((byte)(Convert.ToBoolean(v) ? 1 : 0)); } break;
                case ColKind.Flt4: if (nul) B(0); else { B(4); w.Write(Convert.ToSingle(v)); } break;
                case ColKind.Flt8: if (nul) B(0); else { B(8); w.Write(Convert.ToDouble(v)); } break;
                case ColKind.Dec:
                    if (nul) { B(0); break; }
                    {
                        var d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v)), c.Precision, c.Scale);
                        B(17); B((byte)(d.IsPositive ? 1 : 0));
                        foreach (int x in d.Data) w.Write(x);
                    }
                    break;
                case ColKind.DateTime:
                    if (nul) { B(0); break; }
                    {
                        var dt = (DateTime)v;
                        int days = (int)(dt.Date - Base1900).TotalDays;
                        long ticks = (long)Math.Round((dt - dt.Date).Ticks / (TimeSpan.TicksPerMillisecond * 10 / 3.0));
                        if (ticks >= 25920000) { days++; ticks = 0; }
                        B(8); w.Write(days); w.Write((uint)ticks);
                    }
                    break;
                case ColKind.Date:
                    if (nul) { B(0); break; }
                    {
                        int days = (int)(((DateTime)v).Date - DateTime.MinValue).TotalDays;
                        B(3); B((byte)days); B((byte)(days >> 8)); B((byte)(days >> 16));
                    }
                    break;
                case ColKind.Guid: if (nul) B(0); else { B(16); Bytes(((Guid)v).ToByteArray()); } break;
                case ColKind.NVarChar:
                case ColKind.Binary:
                    {
                        byte[] data = nul ? null : c.Kind == ColKind.Binary ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                        if (c.Plp)
                        {
                            if (data == null) { w.Write(ulong.MaxValue); break; }
                            w.Write((ulong)data.Length);
                            if (data.Length > 0) { I32(data.Length); Bytes(data); }
                            I32(0);
                        }
                        else if (data == null) U16(0xFFFF);
                        else { U16(data.Length); Bytes(data); }
                    }
                    break;
            }
        }
    }
}

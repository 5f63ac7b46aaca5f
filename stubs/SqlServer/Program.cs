// Stand-in for Microsoft SQL Server: a TDS endpoint on 127.0.0.1:1433 whose batches run on PostgreSQL.
//   SqlServer serve [port]               listen (PostgreSQL from env SQLSTANDIN_PG or the default in Session)
//   SqlServer load <database> <file>...   send T-SQL files (batches split at GO lines) through the endpoint
// The port is 1433 unless the serve argument or env SQLSTANDIN_PORT gives another (load uses SQLSTANDIN_PORT).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Port => int.TryParse(Environment.GetEnvironmentVariable("SQLSTANDIN_PORT"), out int p) ? p : 1433;

        public static int Main(string[] args)
        {
            var pgEnv = Environment.GetEnvironmentVariable("SQLSTANDIN_PG");
            if (!string.IsNullOrEmpty(pgEnv)) Session.PgBase = pgEnv;
            if (args.Length > 0 && args[0] == "load") return Loader.Load(args[1], args[2..]);
            int port = args.Length > 1 ? int.Parse(args[1]) : Port;
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
            while (true)
            {
                var c = l.AcceptTcpClient();
                c.NoDelay = true;
                new Thread(() => new Session(c).Run()) { IsBackground = true }.Start();
            }
        }
    }

    // A small TDS client: PRELOGIN, LOGIN7, then one SQL batch per GO-separated part of each file.
    public static class Loader
    {
        public static int Load(string db, string[] files)
        {
            using var c = new TcpClient("127.0.0.1", Program.Port);
            var io = new TdsPackets(c.GetStream());
            io.Send(0x12, new byte[] { 0xFF });
            io.Read();
            io.Send(0x10, Login7(db));
            if (Scan(io.Read().Data, "login") > 0) return 1;
            int errors = 0;
            foreach (var f in files)
            {
                // Only a line holding GO alone, with an optional semicolon, splits the file.
                // sqlcmd also accepts GO followed by a repeat count and runs the batch that many
                // times, but this loader leaves such a line inside the batch.
                var parts = Regex.Split(File.ReadAllText(f), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                foreach (var part in parts)
                {
                    if (part.Trim() == "") continue;
                    var ms = new MemoryStream();
                    var hdr = new byte[22]; hdr[0] = 22; hdr[4] = 18; hdr[8] = 2; hdr[18] = 1;
                    ms.Write(hdr); ms.Write(Encoding.Unicode.GetBytes(part));
                    io.Send(0x01, ms.ToArray());
                    errors += Scan(io.Read().Data, Path.GetFileName(f));
                }
            }
            Console.WriteLine(errors == 0 ? "schema loaded" : $"schema loaded with {errors} error(s)");
            return errors == 0 ? 0 : 2;
        }

        static byte[] Login7(string db)
        {
            var strings = new[] { Environment.MachineName, "relate", "relate", "loader", "127.0.0.1", "", "loader", "", db };
            var fixedPart = new byte[94];
            var data = new MemoryStream();
            int off = 94;
            BitConverter.GetBytes(0x74000004).CopyTo(fixedPart, 4);
            BitConverter.GetBytes(4096).CopyTo(fixedPart, 8);
            int[] slots = { 36, 40, 44, 48, 52, 56, 60, 64, 68 };
            for (int i = 0; i < slots.Length; i++)
            {
                var b = Encoding.Unicode.GetBytes(strings[i]);
                if (i == 2) for (int k = 0; k < b.Length; k++) b[k] = (byte)((b[k] << 4 | b[k] >> 4) ^ 0xA5);   // the password, as LOGIN7 carries it
                BitConverter.GetBytes((ushort)off).CopyTo(fixedPart, slots[i]);
                BitConverter.GetBytes((ushort)strings[i].Length).CopyTo(fixedPart, slots[i] + 2);
                data.Write(b); off += b.Length;
            }
            foreach (int s in new[] { 78, 82, 86 }) BitConverter.GetBytes((ushort)off).CopyTo(fixedPart, s);
            var all = new byte[94 + data.Length];
            fixedPart.CopyTo(all, 0); data.ToArray().CopyTo(all, 94);
            BitConverter.GetBytes(all.Length).CopyTo(all, 0);
            return all;
        }

        // Prints ERROR tokens; returns how many there were.
        static int Scan(byte[] d, string where)
        {
            int p = 0, errors = 0;
            while (p < d.Length)
            {
                byte t = d[p++];
                if (t == 0xAA || t == 0xAB || t == 0xE3 || t == 0xAD)
                {
                    int len = BitConverter.ToUInt16(d, p);
                    if (t == 0xAA)
                    {
                        int num = BitConverter.ToInt32(d, p + 2), n = BitConverter.ToUInt16(d, p + 8);
                        Console.Error.WriteLine($"{where}: error {num}: {Encoding.Unicode.GetString(d, p + 10, n * 2)}");
                        errors++;
                    }
                    p += 2 + len;
                }
                else if (t == 0xFD || t == 0xFE || t == 0xFF) p += 12;
                else if (t == 0x79) p += 4;
                else break;
            }
            return errors;
        }
    }
}

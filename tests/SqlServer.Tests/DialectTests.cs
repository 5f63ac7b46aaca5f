// The T-SQL dialect that the product's jobs rest on, run through System.Data.SqlClient against the SQL Server
// stand-in (stubs/SqlServer, started by start.sh when port 1433 does not answer).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Xunit;

public class DialectTests
{
    const string CS = "data source=127.0.0.1;initial catalog=RelateCRM;user id=sa;password=sa;persist security info=False";
    static readonly object Gate = new object();
    static bool started;

    static SqlConnection Open()
    {
        lock (Gate)
        {
            if (!started)
            {
                try { using (new TcpClient("127.0.0.1", 1433)) { } }
                catch (SocketException)
                {
                    var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    while (!File.Exists(Path.Combine(dir.FullName, "stubs/SqlServer/start.sh"))) dir = dir.Parent;
                    var p = Process.Start(new ProcessStartInfo("bash", Path.Combine(dir.FullName, "stubs/SqlServer/start.sh")) { UseShellExecute = false });
                    p.WaitForExit();
                }
                started = true;
            }
        }
        var c = new SqlConnection(CS); c.Open(); return c;
    }

    static object Scalar(SqlConnection c, string sql, SqlTransaction tx = null) => new SqlCommand(sql, c, tx).ExecuteScalar();
    static int Exec(SqlConnection c, string sql, SqlTransaction tx = null) => new SqlCommand(sql, c, tx).ExecuteNonQuery();
    static DataTable Table(SqlConnection c, string sql) { var t = new DataTable(); new SqlDataAdapter(sql, c).Fill(t); return t; }
    static void Fresh(SqlConnection c, string name, string cols) => Exec(c, $"IF OBJECT_ID('{name}') IS NOT NULL DROP TABLE {name}\nCREATE TABLE {name} ({cols})");

    [Fact]
    public void CaseInsensitiveCompareAndPlusJoinsStrings()
    {
        using (var c = Open())
        {
            Fresh(c, "T_Ci", "ID int IDENTITY(1,1) PRIMARY KEY, Name varchar(50), Town nvarchar(max)");
            Exec(c, "INSERT INTO T_Ci (Name, Town) VALUES ('Acme Ltd', N'Cork')");
            Assert.Equal(1, Scalar(c, "SELECT COUNT(*) FROM T_Ci WHERE Name = 'ACME LTD' AND Town LIKE 'c%'"));
            Assert.Equal("Acme Ltd, Cork", Scalar(c, "SELECT Name + ', ' + Town FROM T_Ci WHERE [Name] = 'acme ltd'"));
            Assert.Equal(DBNull.Value, Scalar(c, "SELECT Name + NULL FROM T_Ci"));
        }
    }

    [Fact]
    public void StringFunctions()
    {
        using (var c = Open())
        {
            var t = Table(c, "SELECT LEN('ab  ') L, CHARINDEX('C', 'abcabc', 4) CI, ISNUMERIC('12.5') N1, ISNUMERIC('x1') N0, " +
                "ISNULL(NULL, 'dflt') Dflt, SUBSTRING('Relate', 2, 3) Sub, LEFT('Relate', 3) Lft, Joined = CONVERT(varchar, 42) + ' days', " +
                "CAST(3.7 AS int) Trunc, CAST(SUBSTRING('INV0012', 4, 4) AS int) + 1 Num");
            var r = t.Rows[0];
            Assert.Equal(new object[] { 2, 6, 1, 0, "dflt", "ela", "Rel", "42 days", 3, 13 }, r.ItemArray);
        }
    }

    [Fact]
    public void DatesAndConversions()
    {
        using (var c = Open())
        {
            var r = Table(c, "DECLARE @d datetime SET @d = '2026-03-15 10:30:00' SELECT DATEADD(day, 20, @d) Plus20, DATEADD(month, -1, @d) Minus1M, " +
                "DATEDIFF(day, '2026-03-01', @d) Days, DATEDIFF(hour, '2026-03-15 08:59', @d) Hrs, DATEPART(month, @d) M, DATEPART(hh, @d) H, " +
                "YEAR(@d) Y, DAY(@d) D, CONVERT(varchar(10), @d, 103) UK, CONVERT(datetime, '13/12/2026', 103) Parsed, " +
                "CAST(FLOOR(CAST(@d AS float)) AS datetime) Midnight, DATEADD(hour, 2, CONVERT(datetime, CONVERT(varchar(10), @d, 101))) + DATEADD(minute, 15, 0) Slot, " +
                "DATEDIFF(second, GETDATE(), DATEADD(second, 5, GETDATE())) Secs").Rows[0];
            Assert.Equal(new DateTime(2026, 4, 4, 10, 30, 0), r["Plus20"]);
            Assert.Equal(new DateTime(2026, 2, 15, 10, 30, 0), r["Minus1M"]);
            Assert.Equal(new object[] { 14, 2, 3, 10, 2026, 15, "15/03/2026" }, new[] { r["Days"], r["Hrs"], r["M"], r["H"], r["Y"], r["D"], r["UK"] });
            Assert.Equal(new DateTime(2026, 12, 13), r["Parsed"]);
            Assert.Equal(new DateTime(2026, 3, 15), r["Midnight"]);
            Assert.Equal(new DateTime(2026, 3, 15, 2, 15, 0), r["Slot"]);
            Assert.Equal(5, r["Secs"]);
        }
    }

    [Fact]
    public void IdentityCountsAndWrittenNames()
    {
        using (var c = Open())
        {
            Fresh(c, "T_Ident", "ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, ClientName varchar(50), Amount money, Active bit DEFAULT 0");
            Assert.Equal(1, Convert.ToInt32(Scalar(c, "INSERT INTO T_Ident (ClientName, Amount) VALUES ('A', 10.5) SELECT @@IDENTITY AS ID")));
            Assert.Equal(2, Convert.ToInt32(Scalar(c, "INSERT T_Ident (ClientName, Amount, Active) VALUES ('B', 2, 1); SELECT @@IDENTITY")));
            Assert.Equal("B", Scalar(c, "SELECT T.ClientName FROM T_Ident T WHERE T.ID = 1 UNION SELECT T.ClientName FROM T_Ident T ORDER BY T.ClientName DESC"));
            Assert.Equal(2, Exec(c, "UPDATE T_Ident SET Amount = Amount * 2 WHERE Active = 0 OR ClientName = 'b'"));
            Assert.IsType<int>(Scalar(c, "SELECT COUNT(*) FROM T_Ident"));
            var t = Table(c, "SELECT TOP 1 *, Total = Amount + 1, ClientName AS [Who Is], ID FROM T_Ident ORDER BY ID DESC");
            Assert.Equal("ID,ClientName,Amount,Active,Total,Who Is,ID1", string.Join(",", Array.ConvertAll(new DataColumn[t.Columns.Count].Fill(t.Columns), x => x.ColumnName)));
            Assert.Equal(new object[] { 2, "B", 4m, true, 5m, "B", 2 }, t.Rows[0].ItemArray);
            Exec(c, "SET IDENTITY_INSERT T_Ident ON INSERT INTO T_Ident (ID, ClientName) VALUES (10, NULL) SET IDENTITY_INSERT T_Ident OFF");
            Assert.Equal(11, Convert.ToInt32(Scalar(c, "INSERT INTO T_Ident (ClientName) VALUES ('C') SELECT @@IDENTITY")));
            Assert.Equal(10, Scalar(c, "SELECT TOP 1 ID FROM T_Ident ORDER BY ClientName"));
            Assert.Equal(24, Scalar(c, "SELECT SUM(ID) FROM T_Ident"));
        }
    }

    [Fact]
    public void UpdateAndDeleteFromJoinsAndSelectInto()
    {
        using (var c = Open())
        {
            Fresh(c, "T_Jrn", "ID int IDENTITY(1,1) PRIMARY KEY, AllocAmount decimal(16,2) DEFAULT 0");
            Exec(c, "INSERT INTO T_Jrn (AllocAmount) VALUES (0) INSERT INTO T_Jrn (AllocAmount) VALUES (0) INSERT INTO T_Jrn (AllocAmount) VALUES (0)");
            Exec(c, "IF OBJECT_ID('T_Alloc') IS NOT NULL DROP TABLE T_Alloc");
            Exec(c, "SELECT ID AS JournalID, 7.5 AS Amount INTO T_Alloc FROM T_Jrn WHERE ID < 3");
            Assert.Equal(2, Exec(c, "UPDATE T_Jrn SET T_Jrn.AllocAmount = T_Jrn.AllocAmount + T_Alloc.Amount FROM T_Jrn, T_Alloc WHERE T_Jrn.ID = T_Alloc.JournalID"));
            Assert.Equal(1, Exec(c, "UPDATE J SET AllocAmount = 1 FROM T_Jrn J INNER JOIN T_Alloc A ON A.JournalID = J.ID WHERE A.JournalID = 2"));
            Assert.Equal(1, Exec(c, "DELETE T_Jrn FROM T_Jrn INNER JOIN T_Alloc A ON A.JournalID = T_Jrn.ID WHERE A.JournalID = 1"));
            Assert.Equal("2:1.00,3:0.00", string.Join(",", Array.ConvertAll(Table(c, "SELECT ID, AllocAmount FROM T_Jrn ORDER BY ID").Select(), r => r[0] + ":" + r[1])));
        }
    }

    [Fact]
    public void TransactionSurvivesFailedStatementAndRollsBack()
    {
        using (var c = Open())
        {
            Fresh(c, "T_Tx", "ID int IDENTITY(1,1) PRIMARY KEY, Note varchar(20)");
            var tx = c.BeginTransaction();
            Exec(c, "INSERT INTO T_Tx (Note) VALUES ('one')", tx);
            Assert.Throws<SqlException>(() => Exec(c, "DROP TABLE T_Tx_Missing", tx));
            Exec(c, "INSERT INTO T_Tx (Note) VALUES ('two')", tx);
            Assert.Equal(2, Scalar(c, "SELECT COUNT(*) FROM T_Tx", tx));
            tx.Rollback();
            Assert.Equal(0, Scalar(c, "SELECT COUNT(*) FROM T_Tx"));
            tx = c.BeginTransaction();
            Exec(c, "INSERT INTO T_Tx (Note) VALUES ('kept')", tx);
            tx.Commit();
            Assert.Equal("kept", Scalar(c, "SELECT Note FROM T_Tx"));
        }
    }

    [Fact]
    public void ErrorsRaiseSqlExceptionWithDatabaseMessage()
    {
        using (var c = Open())
        {
            var e = Assert.Throws<SqlException>(() => Scalar(c, "SELECT Name FROM T_NoSuchTable"));
            Assert.Equal(208, e.Number);
            Assert.Contains("t_nosuchtable", e.Message);
            Assert.Equal(8134, Assert.Throws<SqlException>(() => Scalar(c, "SELECT 1 / 0")).Number);
            Assert.Equal(1, Scalar(c, "SELECT 1"));
        }
    }

    [Fact]
    public void TypedParametersRoundTrip()
    {
        using (var c = Open())
        {
            Fresh(c, "T_Par", "ID int IDENTITY(1,1) PRIMARY KEY, Code char(5), Name varchar(50), Amount decimal(16,2), Rate float, On1 datetime, Flag bit, Notes ntext, Pic image");
            var ins = new SqlCommand("INSERT INTO T_Par (Code, Name, Amount, Rate, On1, Flag, Notes, Pic) VALUES (@Code, @Name, @Amount, @Rate, @On, @Flag, @Notes, @Pic) SELECT @@IDENTITY", c);
            ins.Parameters.Add("@Code", SqlDbType.Char, 5).Value = "AB";
            ins.Parameters.Add("@Name", SqlDbType.VarChar).Value = "O'Brien -- 1";
            ins.Parameters.Add("@Amount", SqlDbType.Decimal).Value = -12.5m;
            ins.Parameters.Add("@Rate", SqlDbType.Float).Value = 0.125;
            ins.Parameters.Add("@On", SqlDbType.DateTime).Value = new DateTime(2026, 5, 6, 7, 8, 9);
            ins.Parameters.Add("@Flag", SqlDbType.Bit).Value = true;
            ins.Parameters.Add("@Notes", SqlDbType.NText).Value = new string('n', 6000);
            ins.Parameters.Add("@Pic", SqlDbType.Image).Value = new byte[] { 1, 2, 3 };
            int id = Convert.ToInt32(ins.ExecuteScalar());
            var sel = new SqlCommand("SELECT Code, Name, Amount, Rate, On1, Flag, LEN(Notes), Pic FROM T_Par WHERE ID = @ID AND Name = @N AND On1 > @Before", c);
            sel.Parameters.AddWithValue("@ID", id); sel.Parameters.AddWithValue("@N", "o'brien -- 1");
            sel.Parameters.Add("@Before", SqlDbType.DateTime).Value = new DateTime(2026, 1, 1);
            using (var r = sel.ExecuteReader())
            {
                Assert.True(r.Read());
                Assert.Equal(new object[] { "AB", "O'Brien -- 1", -12.5m, 0.125, new DateTime(2026, 5, 6, 7, 8, 9), true, 6000, new byte[] { 1, 2, 3 } },
                    new[] { r[0].ToString().Trim(), r[1], r[2], r[3], r[4], r[5], r[6], r[7] });
            }
            var nul = new SqlCommand("UPDATE T_Par SET Name = @Name WHERE ID = @ID", c);
            nul.Parameters.Add("@Name", SqlDbType.VarChar).Value = DBNull.Value; nul.Parameters.AddWithValue("@ID", id);
            Assert.Equal(1, nul.ExecuteNonQuery());
            Assert.Equal(DBNull.Value, Scalar(c, "SELECT Name FROM T_Par"));
            Exec(c, "UPDATE T_Par SET On1 = '', Amount = '' WHERE ID = " + id);
            Assert.Equal("1900-01-01 0.00", Table(c, "SELECT On1, Amount FROM T_Par").Select("", "", DataViewRowState.CurrentRows) is var rs ? $"{rs[0][0]:yyyy-MM-dd} {rs[0][1]}" : "");
        }
    }

    [Fact]
    public void BulkCopyWritesRows()
    {
        using (var c = Open())
        {
            Fresh(c, "T_Bulk", "ID int IDENTITY(1,1) PRIMARY KEY, ClientID int, WorkflowStatus varchar(50)");
            var dt = new DataTable();
            dt.Columns.Add("ClientID", typeof(int)); dt.Columns.Add("WorkflowStatus", typeof(string));
            dt.Rows.Add(7, "Open"); dt.Rows.Add(8, null);
            var bulk = new SqlBulkCopy(CS) { DestinationTableName = "T_Bulk" };
            bulk.ColumnMappings.Add("ClientID", "ClientID"); bulk.ColumnMappings.Add("WorkflowStatus", "WorkflowStatus");
            bulk.WriteToServer(dt);
            Assert.Equal("1:7:Open,2:8:", string.Join(",", Array.ConvertAll(Table(c, "SELECT * FROM T_Bulk ORDER BY ID").Select(), r => r[0] + ":" + r[1] + ":" + r[2])));
        }
    }

    [Fact]
    public void ControlFlowBatch()
    {
        using (var c = Open())
        {
            var r = Table(c, "DECLARE @n int, @s varchar(20) SET @n = 4 SET @n += 1 SELECT @s = 'x' + CONVERT(varchar, @n) " +
                "IF @n > 3 BEGIN SELECT @n * 2 AS Twice, @s AS Label END ELSE SELECT 0 AS Twice, '' AS Label").Rows[0];
            Assert.Equal(10, r["Twice"]);
            Assert.Equal("x5", r["Label"]);
        }
    }
}

static class Ext
{
    public static T[] Fill<T>(this T[] a, System.Collections.ICollection src) { src.CopyTo(a, 0); return a; }
}

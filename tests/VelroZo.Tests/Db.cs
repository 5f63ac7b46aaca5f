using System;
using System.Data.SqlClient;

// The tests share rows of one database (Settings, TOKEN counters): run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VelroZo.Tests
{
	// The tests' link to the SQL Server stand-in (stubs/SqlServer) on this machine.
	public static class Db
	{
		public const string ConnectionString =
			"data source=127.0.0.1;initial catalog=RelateCRM;user id=relate;password=relate;persist security info=True";

		public static SqlConnection Open()
		{
			var conn = new SqlConnection(ConnectionString);
			conn.Open();
			return conn;
		}

		// Runs one statement with @p0, @p1 … parameters and returns the first column of the first row.
		public static object Scalar(string sql, params object[] args)
		{
			using (var conn = Open())
			using (var cmd = new SqlCommand(sql, conn))
			{
				for (int i = 0; i < args.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
				object value = cmd.ExecuteScalar();
				return value == DBNull.Value ? null : value;
			}
		}

		// Runs an INSERT with @p0, @p1 … parameters and returns the identity that it made.
		public static int Insert(string sql, params object[] args)
		{
			return Convert.ToInt32(Scalar(sql + " SELECT @@IDENTITY", args));
		}

		// A connection to a port where no server answers, for the paths where opening it fails.
		public static SqlConnection Down()
		{
			return new SqlConnection("data source=127.0.0.1,1;user id=sa;password=sa;Connect Timeout=2");
		}

		// A connection to the stand-in's master database, which has no RelateCRM table, for the paths where the first query fails.
		public static SqlConnection Master()
		{
			return new SqlConnection(ConnectionString.Replace("RelateCRM", "master"));
		}

		// A code no other test run has used, for rows a test makes.
		public static string Unique(string prefix)
		{
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
		}
	}
}

// Sends one SQL file as a single batch to the SQL Server stand-in (used by run-alerts.sh through Mono's
// C# shell: SQLFILE=FILE csharp -r:System.Data sqlbatch.cs).
var c = new System.Data.SqlClient.SqlConnection("data source=127.0.0.1;initial catalog=RelateCRM;user id=relate;password=relate;persist security info=True");
c.Open();
new System.Data.SqlClient.SqlCommand(System.IO.File.ReadAllText(Environment.GetEnvironmentVariable("SQLFILE")), c).ExecuteNonQuery();
c.Close();
Console.WriteLine("rows loaded");

/*
 * Exercises VelroZo's record classes against one open SqlConnection. It inserts a NameMaster, then
 * a Client that points at it, then a Job under that client, and finally reads the client and its
 * jobs back. The order matters because each insert needs the ID set on the object before it. Any
 * failed call prints ErrorMsg and returns exit code 1.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using VelroZo;

// Example caller of VelroZo: sets a SqlConnection, adds a client and a job, then lists them back.
// Usage: mono VelroZo.Example.exe [server]   (default 127.0.0.1, the SQL Server stand-in)
static class Program
{
	static int Main(string[] args)
	{
		string strServer = args.Length > 0 ? args[0] : "127.0.0.1";
		var objConnection = new SqlConnection("data source=" + strServer + ";initial catalog=RelateCRM;persist security info=True;user id=relate;password=relate");
		objConnection.Open();
		// The time-of-day suffix turns 14:03:09 into EX140309, so runs in different seconds use
		// different codes.
		string strCode = "EX" + DateTime.Now.ToString("HHmmss");

		var objName = new NameMaster { Connection = objConnection, Name = "Example Client " + strCode };
		var objClient = new Client { Connection = objConnection };
		objClient.InitDatabaseFields();
		objClient.Code = strCode;
		objClient.ClientType = "Client";
		objClient.FileAs = objName.Name;
		objClient.UserID = 1;
		if (!objName.InsertData())
			return Fail(objName.ErrorMsg);
		// objName.ID is only set by the name insert, which is why that insert must come first.
		objClient.NameID = objName.ID;
		if (!objClient.InsertData())
			return Fail(objClient.ErrorMsg);

		var objJob = new Job { Connection = objConnection, ClientID = objClient.ID, Code = strCode + "-1", Name = "Year end accounts", UserID = 1 };
		if (!objJob.InsertData())
			return Fail(objJob.ErrorMsg);

		var objRead = new Client { Connection = objConnection, ID = objClient.ID };
		if (!objRead.FetchData())
			return Fail(objRead.ErrorMsg);
		Console.WriteLine("Client {0}: {1} {2}", objRead.ID, objRead.Code.Trim(), objRead.Name.Trim());

		DataTable dtJobs = new Job { Connection = objConnection, ClientID = objClient.ID }.FetchGridData("Staffwise", 0);
		foreach (DataRow row in dtJobs.Rows)
			Console.WriteLine("  Job {0}: {1} {2}", row["ID"], row["JobCode"].ToString().Trim(), row["JobDescription"].ToString().Trim());
		objConnection.Close();
		return 0;
	}

	static int Fail(string strErrorMsg)
	{
		Console.Error.WriteLine(strErrorMsg);
		return 1;
	}
}

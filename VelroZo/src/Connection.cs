/*
 * Builds an ADO.NET connection string from a database type, server, user id and password, and
 * wraps a SqlConnection that is opened and closed on demand. Both constructors fill the parts,
 * build the string once and create the SqlConnection from it. The parameterless one reads the user
 * id and password from the AppSettings keys "UserID" and "Password". Setting a part through a
 * property clears the cached string, so the next Open on a closed connection rebuilds it from the
 * current parts.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
namespace VelroZo
{
	/// <summary>
	/// The connection object. This class initiates the connection to the database.
	/// </summary>
	public class Connection
	{
		/// <summary>
		/// strConn caches the built connection string; while it holds non-blank text,
		/// CreateConnString keeps it unchanged.
		/// </summary>
		string strDBType, strServerName, strUserID, strPassword, strConn;

		SqlConnection sqlConn;
		OleDbConnection oleConn;

		//constructors
		public Connection()
		{
			Initialize();
			strDBType = "SQLSERVER";
			strServerName = "sqlserver.example";
			strUserID = System.Configuration.ConfigurationManager.AppSettings["UserID"];
			strPassword = System.Configuration.ConfigurationManager.AppSettings["Password"];
			
			CreateConnString();
			sqlConn = new SqlConnection(strConn);
		}
		public Connection (string DBType,string ServerName,string UserID,string PassWord)  
		{
			Initialize();
			strDBType = DBType;
			strServerName = ServerName;
			strUserID = UserID;
			strPassword = PassWord;
			CreateConnString();
			sqlConn = new SqlConnection(strConn);
            sqlConn.Close();
           
		}
		private void Initialize()
		{
			strDBType = "";
			strServerName = "";
			strUserID = "";
			strPassword = "";
			sqlConn = null;
			oleConn = null;
		}
		/// <summary>
		/// Returns at once when strConn already holds non-blank text, so only a cleared or unset
		/// string is rebuilt. Any type other than exactly "ORACLE", including an empty string,
		/// takes the SQL Server branch.
		/// </summary>
		private void CreateConnString()
		{
			if(strConn != null && strConn.Trim() != "")
			{
				return;
			}
			if(strDBType == "ORACLE")
			{
				string strProvider = "Provider=MSDAORA.1;data source= RelateCRM";
				string strServer = @"Server=" + strServerName;
				string strUser = "user id=" + strUserID;
				string strPwd = "password=" + strPassword;
                strConn = strProvider + ";" + strUser + ";" + strPwd + ";" + strServer;
				if (oleConn != null)
					oleConn.ConnectionString = strConn;	
			}
			else
			{
				// Example: server "srv", user "u", password "p" gives "data source=srv;initial
				// catalog=RelateCRM;persist security info=False;user id=u;password=p".
				string strDataSource = @"data source=" + strServerName;
                string strDBName = @"initial catalog=RelateCRM";
                string strUser = "user id=" + strUserID;
                string strPwd = "password=" + strPassword;
                strConn = strDataSource + ";" + strDBName + ";" 
                          + "persist security info=False;" + strUser + ";" + strPwd;
                if (sqlConn != null)
                    sqlConn.ConnectionString = strConn;
			}
		}
		/// <summary>
		/// Rebuilds the string just before opening, picking up any part changed through a property
		/// since the last build; a connection that is not closed is left alone.
		/// </summary>
		public void Open()
		{
			if (sqlConn != null)
				if (sqlConn.State == System.Data.ConnectionState.Closed)
				{
					CreateConnString();
					sqlConn.Open();
				}
				
		}
		public void Close()
		{
			if (sqlConn != null)
				if (sqlConn.State != System.Data.ConnectionState.Closed)
				{
					sqlConn.Close();
				}
				
		}
		public void Dispose()
		{
			sqlConn.Dispose();
		}
		//***********************************************************
		//Properties
		//***********************************************************
		public string DatabaseType
		{
			// Write-only; clearing ConnectionString here makes CreateConnString rebuild from the
			// new value on the next Open, and the other three part setters work the same way.
			set 
			{
				strDBType = value;
				this.ConnectionString = "";
			}
		}
		public string ServerName
		{
			set 
			{
				strServerName = value;
				this.ConnectionString = "";
			}
		}
		public string UserID
		{
			set 
			{
				strUserID = value;
				this.ConnectionString = "";
			}
		}
		public string Password
		{
			set 
			{
				strPassword = value;
				this.ConnectionString = "";
			}
		}
		/// <summary>
		/// A non-blank value set here is kept by CreateConnString in place of a string built from
		/// the parts.
		/// </summary>
		public string ConnectionString
		{
			set 
			{
				strConn = value;
			}
		}
		
	}
}

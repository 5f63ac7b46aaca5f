/*
 * Manages rows of PendingLicence, each a licence request holding client, job, user and company
 * counts, renewal date, serial number and registration info, with a status set to 'Pending' on
 * insert and 'Completed' by MakeComplete. It also copies the licence figures into the Registration
 * table, and it serializes tables to encrypted XML. The caller assigns Connection and, for
 * single-row work, ID. Each method closes the shared connection if it is open, reopens it and
 * leaves it open. The command, reader, transaction and SQL text are fields shared by all methods,
 * so one instance should not run two methods at the same time.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public class PendingLicence
	{
		/// <summary>
		/// Each call replaces objCommand and, where it uses one, objTransaction, so these fields
		/// describe only the latest call.
		/// </summary>
		private SqlDataReader objReader;
		/// <summary>
		/// Supplied through Connection; methods close and reopen it but never dispose it.
		/// </summary>
		private SqlConnection objConnection;
		private string strSQL;
		private SqlCommand objCommand;
		private SqlTransaction objTransaction;
		/// <summary>
		/// The year-1 value used as the empty date; AddDateParameter sends it as NULL.
		/// </summary>
		private DateTime dtNull;

		private int intID;
		private DateTime dtRenewalDate;
		private bool boolUnlimitedClient;
		private int intNoClients;
		private int intNoStaffs;
		private int intNoUsers;
		private string strSerialNo;
		private int intClientID;
		private int intJobID;
		private string strDatabaseName;
		private DateTime dtDBCreateDate;
		/// <summary>
		/// The only column FetchData copies from a PendingLicence row.
		/// </summary>
		private string strRegistrationInfo;

		private string strEmail1;
		private string strPracticeName;
		private string strPracticeCode;
		private string strProductCode;
		/// <summary>
		/// Resets every data field except intID, setting strings to '', numbers to 0, the flag to
		/// false and dates to dtNull.
		/// </summary>
		public void InitDatabaseFields()
		{
			strDatabaseName = "";
			dtRenewalDate = dtNull;
			intNoClients = 0;
			intNoStaffs = 0;
			intNoUsers = 0;
			strSerialNo = "";
			boolUnlimitedClient = false;
			intClientID = 0;
			intJobID = 0;
			dtDBCreateDate = dtNull;
			strProductCode = "";
			strRegistrationInfo = "";
			strEmail1 = "";
			strPracticeName = "";
			strPracticeCode = "";
		}
		public string ProductCode
		{
			get
			{
				return strProductCode;
			}
			set
			{
				strProductCode = value;
			}
		}

		public string PracticeName
		{
			get
			{
				return strPracticeName;
			}
			set
			{
				strPracticeName = value;
			}
		}

		public string PracticeCode
		{
			get
			{
				return strPracticeCode;
			}
			set
			{
				strPracticeCode = value;
			}
		}

		public DateTime DBCreateDate
		{
			get
			{
				return dtDBCreateDate;
			}
			set
			{
				dtDBCreateDate = value;
			}
		}

		public string RegistrationInfo
		{
			get
			{
				return strRegistrationInfo;
			}
			set
			{
				strRegistrationInfo = value;
			}
		}
		public string Email1
		{
			get
			{
				return strEmail1;
			}
			set
			{
				strEmail1 = value;
			}
		}
		public string DatabaseName
		{
			get
			{
				return strDatabaseName;
			}
			set
			{
				strDatabaseName = value;
			}
		}
		public int ID
		{
			get
			{
				return intID;
			}
			set
			{
				intID = value;
			}
		}
		public DateTime RenewalDate
		{
			get
			{
				return dtRenewalDate;
			}
			set
			{
				dtRenewalDate = value;
			}
		}
		public bool UnlimitedClient
		{
			get
			{
				return boolUnlimitedClient;
			}
			set
			{
				boolUnlimitedClient = value;
			}
		}
		public int NoClients
		{
			get
			{
				return intNoClients;
			}
			set
			{
				intNoClients = value;
			}
		}
		public int NoStaffs
		{
			get
			{
				return intNoStaffs;
			}
			set
			{
				intNoStaffs = value;
			}
		}
		public int NoUsers
		{
			get
			{
				return intNoUsers;
			}
			set
			{
				intNoUsers = value;
			}
		}
		public string SerialNo
		{
			get
			{
				return strSerialNo;
			}
			set
			{
				strSerialNo = value;
			}
		}
		public int ClientID
		{
			get
			{
				return intClientID;
			}
			set
			{
				intClientID = value;
			}
		}
		public int JobID
		{
			get
			{
				return intJobID;
			}
			set
			{
				intJobID = value;
			}
		}
		/// <summary>
		/// Connection is not set here and must be assigned before any database method runs, because
		/// each one reads objConnection.State first.
		/// </summary>
		public PendingLicence()
		{
			objTransaction = null;
			dtNull = new DateTime(1,1,1);
			InitDatabaseFields();
		}
		public SqlConnection Connection
		{
			get
			{
				return objConnection;
			}
			set
			{
				objConnection = value;
			}
		}
		/// <summary>
		/// Gives 0 for DBNull or for any value Convert.ToInt32 rejects, such as the string 'abc';
		/// used for the Registration user-count columns.
		/// </summary>
		private int SetIntegerValue(Object Val)
		{
			int i = 0;
			if (!Convert.IsDBNull(Val))
			{
				try
				{
					i = Convert.ToInt32(Val);
				}
				catch
				{
					//ignore the error and use zero
				}
			}
			return i;
		}
		/// <summary>
		/// A DBNull or unconvertible value ends as the year-1 date, which AddDateParameter turns
		/// back into NULL.
		/// </summary>
		private static DateTime SetDateTimeValue(Object Val)
		{
			DateTime dt = new DateTime(1,1,1);
			try
			{
				dt = Convert.ToDateTime(Val);
			}
			catch
			{
				//ignore the error
			}
			return dt;
		}
		/// <summary>
		/// Both null and empty strings are sent as NULL. DBNull.ToString() gives '', so a NULL
		/// column read with ToString and passed through here is written back as NULL.
		/// </summary>
		private void AddVarCharParameter(SqlCommand objCmd, string strParameterName, String strValue)
		{
			if (strValue == null)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = Convert.DBNull;
			}
			else
			{
				strValue.Trim();
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : Convert.DBNull);
			}
		}
		/// <summary>
		/// Sends the flag as the text 'Yes' or 'No', the form FetchGridData compares
		/// UnlimitedCompanies against.
		/// </summary>
		private void AddboolParameter(SqlCommand objCmd, string strParameterName, Boolean boolValue)
		{
			if (boolValue == true)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = "Yes";
			}
			else
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = "No";
			}
		}
		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1) ? dtValue : Convert.DBNull;
		}
		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
		{

			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;
		}
		
		/// <summary>
		/// Passing 'All' returns every request. Any other strStatus, null included, filters on an
		/// exact match of the stored Status, with null sent as ''. An exception yields an empty
		/// table.
		/// </summary>
		public DataTable FetchGridData(string strStatus)
		{
			DataTable dtblFecthedData = new DataTable();
			// With the left joins, a request whose ClientID or JobID matches nothing gets NULL for
			// N.Name or J.Code. NULL <> '' is not true, so the stored PracticeName or ProductCode
			// is shown instead.
			strSQL = "Select PL.ID,Case when N.Name <>'' then N.Name else PL.PracticeName end as PracticeName,  Case when J.Code <>'' then J.Code else PL.ProductCode end as ProductCode,C.Code as PracticeCode, ";
			// The count is turned to text so one column can hold either 'Unlimited' or a number,
			// for example 5 becomes '5'.
			strSQL += " Case when PL.UnlimitedCompanies ='Yes' then 'Unlimited' else CONVERT(varchar(10),PL.NoofCompanies) end as NoOfCompanies, ";
			// A non-NULL Status other than 'Completed' displays as 'Pending'. A NULL Status falls
			// to the ELSE branch and stays NULL. The Where filter below tests the stored value,
			// not this display value.
			strSQL += " PL.ClientID,PL.JobID , PL.NoofUsers,Pl.LicencerenewalDate,PL.SerialNo,Case when PL.Status <>'Completed' then 'Pending' else PL.Status end as Status  from PendingLicence PL "; 
			strSQL += " Left Join Client C on C.id=PL.ClientID "; 
			strSQL += " Left Join Name N on N.id=C.NameID "; 
			strSQL += " Left Join Job J on J.id=PL.JobID ";
			if ( strStatus != "All")
			{
				strSQL = strSQL + " Where PL.Status= @Status"; 
			}
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand = new SqlCommand (strSQL, objConnection);
				if ( strStatus != "All")
					objCommand.Parameters.AddWithValue("@Status", strStatus ?? "");
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(objCommand);
				myDataAdapter.Fill(dtblFecthedData);
				objCommand.Dispose();
				return dtblFecthedData;
			}
			catch (Exception)
			{
				//ignore unable to connect
				return dtblFecthedData;
			}
		}
		/// <summary>
		/// Sets Status to 'Completed' for the row with key ID inside a transaction; returns true
		/// even when no row has that ID.
		/// </summary>
		public bool MakeComplete()
		{
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

				objCommand.CommandText = "UPDATE PendingLicence Set Status = 'Completed' Where ID=@ID ";
				AddIntParameter(objCommand, "@ID", intID);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();

				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch (Exception )
			{
				objTransaction.Rollback();
				objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Other fields keep their current values. Returns true whether or not the row exists;
		/// false comes only from an exception.
		/// </summary>
		public bool FetchData()
		{
			strSQL = "Select * from PendingLicence Where ID=@ID";
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand = new SqlCommand (strSQL, objConnection);
				objCommand.Parameters.AddWithValue("@ID", intID);
				objReader = objCommand.ExecuteReader();

				if (objReader.Read())
				{
					
					strRegistrationInfo = objReader["RegistrationInfo"].ToString().Trim();
				
					
					
					objReader.Close();
				}
				objCommand.Dispose();
				return true;
			}
			catch (Exception )
			{
				//ignore unable to connect
				return false;
			}
		}
		/// <summary>
		/// intID is cleared first, so ID is 0 after a failure or when no identity is read back; on
		/// success it holds the new row's key. Empty strings and a year-1 renewal date are stored
		/// as NULL, and Status is always 'Pending'.
		/// </summary>
		public bool InsertData()
		{
			try
			{
				objReader=null;
				intID=0;
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				objCommand.CommandText = "INSERT INTO PendingLicence (ClientID, JobID, NoOfUsers, NoOfCompanies, UnlimitedCompanies, LicenceRenewalDate, PracticeName, ProductCode,RegistrationInfo,SerialNo,Status) VALUES (@ClientID, @JobID, @NoOfUsers, @NoOfCompanies, @UnlimitedCompanies, @LicenceRenewalDate, @PracticeName, @ProductCode,@RegistrationInfo,@SerialNo,'Pending') SELECT @@IDENTITY AS ID";
				
				AddIntParameter(objCommand, "@ClientID", intClientID);
				AddIntParameter(objCommand, "@JobID",intJobID);
				// NoOfCompanies is filled from NoClients. UnlimitedCompanies goes through the
				// VarChar helper with 'Yes' or 'No', which gives the same value AddboolParameter
				// would.
				AddIntParameter(objCommand, "@NoOfCompanies", intNoClients);
				AddIntParameter(objCommand, "@NoOfUsers", intNoUsers);

				if (boolUnlimitedClient == true)
					AddVarCharParameter(objCommand, "@UnlimitedCompanies", "Yes");
				else
					AddVarCharParameter(objCommand, "@UnlimitedCompanies", "No");
				AddDateParameter(objCommand, "@LicenceRenewalDate", this.dtRenewalDate);
				AddVarCharParameter(objCommand, "@PracticeName", this.strPracticeName);
				AddVarCharParameter(objCommand, "@ProductCode", this.strProductCode);
				AddVarCharParameter(objCommand, "@RegistrationInfo",this.strRegistrationInfo);
				AddVarCharParameter(objCommand, "@SerialNo", this.strSerialNo);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
					intID=Convert.ToInt32(objReader["ID"]);
				objReader.Close();

				objCommand.Parameters.Clear();
				
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch (Exception )
			{
				//ignore unable to connect
				objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// The statement has no WHERE clause, so it applies to every row in Registration. Only
		/// boolNewMethod sets the statement.
		/// </summary>
		public bool UpdateData(bool boolNewMethod, string strSLNO)
		{
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

				if (boolNewMethod)
					objCommand.CommandText = "UPDATE Registration Set " + 
						"RenewalDate = @RenewalDate, " +
						"NoClients = @NoClients, " +
						"NoStaffs = @NoStaffs, " +
						"NoUsers = @NoUsers, " +
						"SerialNo = @SerialNo, " +
						"DemoData = @DemoData, " +
						"FirstLoggedOn = @FirstLoggedOn, " +
						"ShowWarning = @ShowWarning, " +
						"Contact = @Contact, " +
						"Billing = @Billing, " +
						"Project = @Project, " +
						"Marketing = @Marketing, " +
						"Financial = @Financial, " +
						"Purchase = @Purchase, " +
						"MultiCurrency = @MultiCurrency, " +
						"ClientAcc = @ClientAcc, " +
						"DocManagement = @DocManagement, " +
						"DeadLineManagement = @DeadLineManagement, " +
						"FundManagement = @FundManagement, " +
						"UnlimitedClient = @UnlimitedClient, " +
						"ContactUser = @ContactUser, " +
						"BillingUser = @BillingUser, " +
						"ProjectUser = @ProjectUser, " +
						"MarketingUser = @MarketingUser, " +
						"FinancialUser = @FinancialUser, " + 
						"PurchaseUser = @PurchaseUser, " + 
						"MultiCurrencyUser = @MultiCurrencyUser, " +
						"ClientAccUser = @ClientAccUser, " +
						"DocManagementUser = @DocManagementUser, " +
						"DeadLineManagementUser = @DeadLineManagementUser, " +
						"FundManagementUser = @FundManagementUser," + 
						"RegnType=@RegnType ";
					AddDateParameter(objCommand, "@RenewalDate", dtRenewalDate);
					AddIntParameter(objCommand, "@NoClients", intNoClients);
					AddIntParameter(objCommand, "@NoStaffs", intNoStaffs);
					AddIntParameter(objCommand, "@NoUsers", intNoUsers);
					AddVarCharParameter(objCommand, "@SerialNo", strSerialNo);
					AddboolParameter(objCommand, "@UnlimitedClient", boolUnlimitedClient);
					// The columns a licence request does not carry keep their current values.
					string strUpdate = objCommand.CommandText;
					// The SELECT reuses the same command so it stays inside the transaction. The
					// text is swapped here and restored before the UPDATE, and the parameters
					// already added are sent along with the SELECT, which does not refer to them.
					objCommand.CommandText = "SELECT * FROM Registration";
					objReader = objCommand.ExecuteReader();
					// Only the first Registration row is read. If the table is empty, indexing the
					// reader throws, so the transaction rolls back and false is returned. The
					// reader must be closed before the UPDATE can run on the same connection.
					objReader.Read();
					// A NULL text column becomes '' through ToString and is written back as NULL
					// by AddVarCharParameter, so NULLs survive the round trip; NULL user counts,
					// in contrast, come back as 0 through SetIntegerValue.
					AddVarCharParameter(objCommand, "@DemoData", objReader["DemoData"].ToString());
					// A NULL or unreadable FirstLoggedOn becomes the year-1 date and is stored
					// again as NULL.
					AddDateParameter(objCommand, "@FirstLoggedOn", SetDateTimeValue(objReader["FirstLoggedOn"]));
					AddVarCharParameter(objCommand, "@ShowWarning", objReader["ShowWarning"].ToString());
					AddVarCharParameter(objCommand, "@Contact", objReader["Contact"].ToString());
					AddVarCharParameter(objCommand, "@Billing", objReader["Billing"].ToString());
					AddVarCharParameter(objCommand, "@Project", objReader["Project"].ToString());
					AddVarCharParameter(objCommand, "@Marketing", objReader["Marketing"].ToString());
					AddVarCharParameter(objCommand, "@Financial", objReader["Financial"].ToString());
					AddVarCharParameter(objCommand, "@Purchase", objReader["Purchase"].ToString());
					AddVarCharParameter(objCommand, "@MultiCurrency", objReader["MultiCurrency"].ToString());
					AddVarCharParameter(objCommand, "@ClientAcc", objReader["ClientAcc"].ToString());
					AddVarCharParameter(objCommand, "@DocManagement", objReader["DocManagement"].ToString());
					AddVarCharParameter(objCommand, "@DeadLineManagement", objReader["DeadLineManagement"].ToString());
					AddVarCharParameter(objCommand, "@FundManagement", objReader["FundManagement"].ToString());
					AddIntParameter(objCommand, "@ContactUser", SetIntegerValue(objReader["ContactUser"]));
					AddIntParameter(objCommand, "@BillingUser", SetIntegerValue(objReader["BillingUser"]));
					AddIntParameter(objCommand, "@ProjectUser", SetIntegerValue(objReader["ProjectUser"]));
					AddIntParameter(objCommand, "@MarketingUser", SetIntegerValue(objReader["MarketingUser"]));
					AddIntParameter(objCommand, "@FinancialUser", SetIntegerValue(objReader["FinancialUser"]));
					AddIntParameter(objCommand, "@PurchaseUser", SetIntegerValue(objReader["PurchaseUser"]));
					AddIntParameter(objCommand, "@MultiCurrencyUser", SetIntegerValue(objReader["MultiCurrencyUser"]));
					AddIntParameter(objCommand, "@ClientAccUser", SetIntegerValue(objReader["ClientAccUser"]));
					AddIntParameter(objCommand, "@DocManagementUser", SetIntegerValue(objReader["DocManagementUser"]));
					AddIntParameter(objCommand, "@DeadLineManagementUser", SetIntegerValue(objReader["DeadLineManagementUser"]));
					AddIntParameter(objCommand, "@FundManagementUser", SetIntegerValue(objReader["FundManagementUser"]));
					AddVarCharParameter(objCommand, "@RegnType", objReader["RegnType"].ToString());
					objReader.Close();
					objCommand.CommandText = strUpdate;
					objCommand.ExecuteNonQuery();
					objCommand.Parameters.Clear();
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch (Exception)
			{
				objTransaction.Rollback();
				objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Renames the passed table to Registration as a side effect, then writes it as XML into
		/// memory. The true argument is writeHierarchy, so related child tables are included. The
		/// XML is read back as text and the result of Encrypt.doEncrypt on that text is returned.
		/// </summary>
		public string SerializeTableToString(DataTable dtblOpt)
		{
			dtblOpt.TableName = "Registration";
			System.IO.MemoryStream objSr = new System.IO.MemoryStream();
			dtblOpt.WriteXml(objSr, true);		
					
			// WriteXml leaves the stream positioned at its end, so without this rewind ReadToEnd
			// would return an empty string.
			objSr.Seek(0,System.IO.SeekOrigin.Begin);
			System.IO.StreamReader objSrReader = new System.IO.StreamReader(objSr);
			string strXMLResult = objSrReader.ReadToEnd();
			Encrypt.doEncrypt(strXMLResult);
			return Encrypt.doEncrypt(strXMLResult);
		}
		

		/// <summary>
		/// Deletes the request with key ID in a transaction; returns true even when no row matched,
		/// and intID keeps its value.
		/// </summary>
		public bool DeleteData()
		{
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				objCommand.CommandText = "DELETE FROM PendingLicence WHERE ID=@ID";
				AddIntParameter(objCommand, "@ID", intID);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();

				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch (Exception )
			{
				objTransaction.Rollback();
				objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Concatenates the decimal ASCII code of each character and parses the digits as a long;
		/// for example, "AB" gives 65 and 66, then "6566", then 6566. An empty string returns 0, a
		/// null string throws at Length, and characters outside ASCII encode as '?', code 63. Ten
		/// letters give at least 20 digits, which is above Int64.MaxValue, so Convert.ToInt64
		/// throws OverflowException.
		/// </summary>
		public static long GetAscii(string strString)
		{
			string strResult = "";
			int intUserLength = strString.Length;
			if(intUserLength == 0)
				return 0;
			System.Text.ASCIIEncoding objAsii = new System.Text.ASCIIEncoding();
			byte[] byteArr=objAsii.GetBytes(strString) ;
			foreach (byte b in byteArr)
			{
				strResult = strResult + Convert.ToString(b);
			}
			return Convert.ToInt64(strResult);
		}

	}
}

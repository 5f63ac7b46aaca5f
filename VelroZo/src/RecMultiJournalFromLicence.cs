/*
 * Holds one recurring licence billing record and a SQL Server connection, and provides a
 * transaction lifecycle, a per-record user lock and a query that lists licences still due for
 * billing. Callers set Connection first. BeginTransaction reopens it and binds a shared command to
 * a new transaction; CommitTransaction or RollbackTransaction end it, dispose that command and
 * close the connection. FetchPendingData reuses the same command and reader fields and closes any
 * open connection before running, so it belongs outside a transaction. Failures are not thrown:
 * the exception text goes into ErrorMsg, and into ErrorType as well in FetchPendingData.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public class RecMultiJournalFromLicence
	{
		/// <summary>
		/// sqlComm and sqlTran are created by BeginTransaction and used by CommitTransaction and
		/// RollbackTransaction. FetchPendingData replaces sqlComm and sqlReader with its own.
		/// </summary>
		SqlDataReader sqlReader = null;
		SqlConnection sqlConn = null;
		SqlCommand sqlComm = null;
		SqlTransaction sqlTran = null;

		//Private Defined Variables
		private string strSQL;
		/// <summary>
		/// Only reachable through ID; InitDatabaseFields does not reset it.
		/// </summary>
		private Int32 intID;//Auto inc no
		private Int32 intTranID;//Product no
		private string strTranType;
		private string strTranSubType;
		private string strDocNo;//invoice no
		private string strRefNo;//eg Credit card no.
		private DateTime dtTranDate; //invoice date
		private Int32 intNominalID;//Nominal account
		private Double dblDebit;//Balance
		private Double dblCredit;//Balance
		private string strHeaderNarration;
		private string strNarration;
		/// <summary>
		/// The schedule fields from here to intEntriesPosted are not reset by InitDatabaseFields,
		/// so they keep earlier values until set again.
		/// </summary>
		private DateTime dtFirstEntry;//Start Date
		private DateTime dtPaymentFirstEntry;//Start Date
		private Int32 intNoOfEntries;//no of time for Payment to be made or invoice generated
		private string strFrequency;//eg weekly, monthly
		private string strPutOnHold;//boolean value on/off
		private DateTime dtLastEntry; //Last Generated Date
		private Int32 intEntriesPosted; //no of times Payment made or invoice generated
		private Int32 intCreatedBy;
		private DateTime dtCreatedOn;
		private Int32 intLastChangedBy;
		private DateTime dtLastChangedOn;
		//final entries
		private string strNominalCode;
		private string strNominalDesc;
		private string strErrMsg;
		private string strErrType;
		private Int32 intCostCentreID;
		private string strCostCentreCode;
		/// <summary>
		/// Set to true after BeginTransaction succeeds and back to false once a commit or rollback
		/// completes without error.
		/// </summary>
		private Boolean boolInTran;


		/// <summary>
		/// Puts the record's fields back to blank values (empty strings, zeros, year-1 dates) and
		/// is called by the constructor. ID, TranSubType and the schedule fields are left
		/// untouched.
		/// </summary>
		public void InitDatabaseFields()
		{
			intTranID = 0;
			strTranType = "";
			strDocNo = "";
			strRefNo = "";
			// new DateTime(0) is year 1, which AddDateParameter sends as NULL, so a reset date
			// reaches the database as no date.
			dtTranDate = new DateTime(0);
			intNominalID = 0;
			dblDebit = 0;
			dblCredit = 0;
			strHeaderNarration = "";
			strNarration = "";
			intCreatedBy = 0;
			dtCreatedOn = new DateTime(0);
			intLastChangedBy = 0;
			dtLastChangedOn = new DateTime(0);
			strNominalCode = "";
			strNominalDesc = "";
			strErrMsg = "";
			strErrType = "";
			intCostCentreID = 0;
			strCostCentreCode = "";
		}

		#region Database Fields

		public Int32 ID
		{
			get{return intID;}
			set{ intID = value;}
		}

		public Int32 TranID
		{
			get{return intTranID;}
			set{ intTranID = value;}
		}//ProductID

		public string TranType
		{
			get{return strTranType;}
			set{strTranType = value;}
		}

		public string TranSubType
		{
			get{return strTranSubType;}
			set{strTranSubType = value;}
		}

		public string DocNo
		{
			get{return strDocNo;}
			set{ strDocNo = value;}
		}//InvoiceNo

		public string RefNo
		{
			get{return strRefNo;}
			set{ strRefNo = value;}
		}//CreditCardNo

		public DateTime TranDate
		{
			get{return dtTranDate;}
			set{ dtTranDate = value;}
		}

		public Int32 NominalID
		{
			get{return intNominalID;}
			set{ intNominalID = value;}
		}//nominal account

		public Double Debit
		{
			get{return dblDebit;}
			set{ dblDebit = value;}
		}//Balance

		public Double Credit
		{
			get{return dblCredit;}
			set{ dblCredit = value;}
		}//Balance

		public string HeaderNarration
		{
			get{return strHeaderNarration;}
			set{ strHeaderNarration = value;}
		}

		public string Narration
		{
			get{return strNarration;}
			set{ strNarration = value;}
		}

		public DateTime FirstEntry
		{
			get{return dtFirstEntry;}
			set{ dtFirstEntry = value;}
		}//startDate

		public DateTime PaymentFirstEntry
		{
			get{return dtPaymentFirstEntry;}
			set{ dtPaymentFirstEntry = value;}
		}//startDate

		public Int32 NoOfEntries
		{
			get{return intNoOfEntries;}
			set{ intNoOfEntries = value;}
		}//no of time supp To be paid or invoice to be generated

		public string Frequency
		{
			get{return strFrequency;}
			set{ strFrequency = value;}
		}

		public string PutOnHold
		{
			get{return strPutOnHold;}
			set{ strPutOnHold = value;}
		}

		public DateTime LastEntry
		{
			get{return dtLastEntry;}
			set{ dtLastEntry = value;}
		}

		public Int32 EntriesPosted
		{
			get{return intEntriesPosted;}
			set{ intEntriesPosted = value;}
		}

		public Int32 CreatedBy
		{
			get{return intCreatedBy;}
			set{ intCreatedBy = value;}
		}

		public DateTime CreatedOn
		{
			get{return dtCreatedOn;}
			set{ dtCreatedOn = value;}
		}

		public Int32 LastChangedBy
		{
			get{return intLastChangedBy;}
			set{ intLastChangedBy = value;}
		}

		public DateTime LastChangedOn
		{
			get{return dtLastChangedOn;}
			set{ dtLastChangedOn = value;}
		}

		//final entries
		public string NominalCode
		{
			get{return strNominalCode;}
			set{ strNominalCode = value;}
		}
		public string NominalDesc
		{
			get{return strNominalDesc;}
			set{ strNominalDesc = value;}
		}

		public string ErrorMsg
		{
			get{return strErrMsg;}
			set{ strErrMsg = value;}
		}
		public string ErrorType
		{
			get{return strErrType;}
			set{ strErrType = value;}
		}
		public Int32 CostCentreID
		{
			get{return intCostCentreID;}
			set{ intCostCentreID = value;}
		}
		public string CostCentreCode
		{
			get{return strCostCentreCode;}
			set{ strCostCentreCode = value;}
		}
		#endregion

		/// <summary>
		/// Must be assigned before BeginTransaction, SetLock, ReleaseLock or FetchPendingData. Left
		/// null, BeginTransaction throws on State; the catch stores the error and it returns false.
		/// </summary>
		public SqlConnection Connection
		{
			get{return sqlConn;}
			set{ sqlConn = value;}
		}

		/// <returns>true or false</returns>
		public Boolean BeginTransaction()
		{
			try
			{
				// SqlConnection.Open throws on a connection that is already open, so an open
				// connection is closed first.
				if(sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				//open connection
				sqlConn.Open();
				//start transaction	
				sqlTran = sqlConn.BeginTransaction();
				//Create Command
				sqlComm = new SqlCommand();
				//assign connection property to our connection object
				sqlComm.Connection = this.Connection;
				//Since we are working in transaction 
				sqlComm.Transaction = sqlTran;
				// Reached only after the connection, transaction and command have all been set up.
				boolInTran = true;
				return true;
			}
			catch(Exception e)
			{
				//on Error make function false
				ErrorMsg = e.ToString();
				// False tells the caller nothing was started; ErrorMsg holds the exception text.
				return false;
			}
		}//end of function BeginTransaction

		public void CommitTransaction()
		{
			// There is no return value, so callers can only see a failure through ErrorMsg. If
			// Commit throws, the command and connection are not disposed or closed, and boolInTran
			// stays true.
			try
			{
				//now commit changes
				sqlTran.Commit();
				//release resources
				sqlComm.Dispose();
				this.Connection.Close();
				boolInTran = false;
			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString();
			}
		}


		public void RollbackTransaction()
		{
			// Without an earlier BeginTransaction, sqlTran is null; the resulting exception ends
			// up only in ErrorMsg.
			try
			{
				//rollback any changes in case of error
				sqlTran.Rollback();
				//Close Connection
				sqlComm.Dispose();
				this.Connection.Close();
				boolInTran = false;
			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString();
			}
		}


		/// <summary>
		/// The constructor
		/// </summary>
		public RecMultiJournalFromLicence()
		{
			// A new record therefore starts with blank fields and year-1 dates.
			InitDatabaseFields();
		}

		/// <summary>
		/// The Add Date Parameter Function 
		/// </summary>
		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{
			// Dates in year 1, such as DateTime.MinValue or new DateTime(0), go out as NULL. Any
			// date from year 2 onward is sent as given.
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = (dtValue.Year>1)?dtValue:System.Convert.DBNull;
		}//end function

		/// <summary>
		/// The Add Character Parameter Function 
		/// </summary>
		private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{   
			// A null string is sent as a Char-typed NULL. Any other string is trimmed and sent as
			// VarChar, so "  AB " is stored as "AB" and an empty string stays empty rather than
			// NULL.
			if(strValue==null)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
				objCmd.Parameters[strParameterName].Value = System.Convert.DBNull;
			}
			else
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = strValue.Trim();
			}
		}//end function

		/// <summary>
		/// The Add Int Parameter 
		/// </summary>
		private void AddIntParameter(SqlCommand objCmd, string strParameterName, Int32 intValue)
		{
			// Adds the value as given, so zero is sent as 0 and never as NULL.
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;
		}//end function

		/// <summary>
		/// The Add double Parameter 
		/// </summary>
		private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
		{
			// Float is SQL Server's counterpart of a .NET double, so the value is sent unchanged;
			// zero stays 0.
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
			objCmd.Parameters[strParameterName].Value = dblValue;
		}//end function

		/// <summary>
		///    The SetLock function
		/// </summary>
		/// <returns>true if successful, or fail if database error</returns>
		public Boolean SetLock()
		{
			// Claims the record for the user through UserLock. The key is the fixed code "RB", the
			// record's TranID and LastChangedBy as the user. ReleaseLock must be called with the
			// same TranID and LastChangedBy to free the same lock.
			Boolean boolReturnCode;

			try
			{
				UserLock myLock = new UserLock();
				myLock.Connection = this.Connection;
				myLock.UserID = this.LastChangedBy;
				myLock.LockCode = "RB";
				myLock.LockUNO = this.TranID;
				//try to xlock the record to the user
				boolReturnCode = myLock.Insertlock();
				if(boolReturnCode == false)
				{
					// Adds context to UserLock's own message. With TranType "Bill", the text ends
					// in "this Recurring Bill".
					ErrorMsg = myLock.ErrorMsg + "this Recurring " + this.TranType;
				}
				return boolReturnCode;
			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString();
				return false;
			}
		}//end of function SetLock

		/// <summary>
		///    The ReleaseLock function
		/// </summary>
		/// <returns>true if successful, or fail if database error</returns>
		public Boolean ReleaseLock()
		{
			Boolean boolReturnCode;

			try
			{
				// Builds the same lock key as SetLock. On a false result it does not copy
				// UserLock's message into ErrorMsg.
				UserLock myLock = new UserLock();
				myLock.Connection = this.Connection;
				myLock.UserID = this.LastChangedBy;
				myLock.LockCode = "RB";
				myLock.LockUNO = this.TranID;
				//release record lock
				boolReturnCode = myLock.Releaselock();
				
				return boolReturnCode;
			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString();
				return false;
			}
		}//end of function ReleaseLock

		/// <summary>
		/// Runs one query over all licences and returns them as a DataTable shaped for the billing
		/// screen, with one "Bill" row per licence. The connection is left open when it returns. On
		/// error, ErrorMsg and ErrorType are set and the table comes back with whatever columns and
		/// rows were filled before the failure.
		/// </summary>
		public DataTable FetchPendingData()
		{
			DataTable Results = new DataTable();
			// Declared as object so a missing date can be stored in the row as null instead of a
			// made-up date.
			Object dt; // FirstEntry
			Object dt1; // LastEntry
			Object dt2; // PaymentFirstEntry
			Int32 intRecJrnlHdrID = 0;
			Int32 intClientID = 0;
			Int32 intJobID = 0;
			Double dblTotalNetAmount = 0;
			Double dblTotalVATAmount = 0;
			Double dblTotalGrossAmount = 0;
			// This local hides the field of the same name, so reading rows does not change the
			// NominalID property. CostCentreID, by contrast, writes to the field.
			Int32 intNominalID = 0;
			Int32 intBankID = 0;
			String strPaymentMethod = "";
			String strSelected = "";
			string strCQuery;
			strCQuery = "SELECT RJ.ID,J.CostCentreID, RJ.FirstEntry,";
			strCQuery += "RJ.NoOfEntries, RJ.Frequency, RJ.PutOnHold,RJ.Licence_Status, RJ.ProformaBill,";
			strCQuery += "RJ.IgnoreWIP, RJ.AmountBasis, RJ.Notes, RJ.TotalNet as TotalNetAmount, RJ.TotalVATAmount, RJ.TotalGrossAmount,";
			strCQuery += "RJ.LastEntry,RJ.PaymentMethod,RJ.BankID,RJ.Selected,";
			strCQuery += "RJ.EntriesPosted, CL.Code as ClientCode,CN.Name as ClientName,J.ID as JobID,J.Code as JobCode,J.Name as JobName,RJ.ClientID,J.NominalID,RJ.PaymentFirstEntry,RJ.Email1,RJ.Email2,RJ.ShowBreakdown ";
			strCQuery += "from ProductLicence RJ LEFT JOIN Client CL ON (RJ.ClientID = CL.ID) ";
			strCQuery += "LEFT JOIN NAME CN ON (CL.NameID = CN.ID) ";
			strCQuery += "LEFT JOIN JOB J ON (RJ.JobID = J.ID) ";
			// Keeps licences whose status is NULL, empty or Active, that have fewer entries posted
			// than planned, and whose net total is not zero. With NoOfEntries 12, a licence is
			// listed at 11 posted and drops out at 12. A NULL on either side of that comparison is
			// never true, so those rows are excluded. The LEFT JOINs keep licences that have no
			// client or job, with those columns returned as NULL.
			strCQuery += "Where (RJ.Licence_Status is null or RJ.Licence_Status='' or RJ.Licence_Status='Active')  and RJ.NoOfEntries > RJ.EntriesPosted and RJ.TotalNet<>0 ";
			strCQuery +="Order by CL.Code ";
			
			strSQL = "";
			strSQL = strCQuery;
			try
			{
				sqlComm = new SqlCommand(strSQL, this.sqlConn);
				// Any open connection is closed first, which also ends a transaction begun on it
				// before the reader runs.
				if(sqlComm.Connection.State != ConnectionState.Closed)
				{
					sqlComm.Connection.Close();
				}
				sqlComm.Connection.Open();
				sqlReader = sqlComm.ExecuteReader();
				// The 44 columns must stay in the same order as the 44 values in the Rows.Add
				// array below, because the values are matched by position.
				Results.Columns.Add("ID", System.Type.GetType("System.Int32"));
				Results.Columns.Add("TranID", System.Type.GetType("System.Int32"));
				Results.Columns.Add("TranType", System.Type.GetType("System.String"));
				Results.Columns.Add("TranSubType", System.Type.GetType("System.String"));
				Results.Columns.Add("Amount", System.Type.GetType("System.Decimal"));
				Results.Columns.Add("FirstEntry", System.Type.GetType("System.DateTime"));
				Results.Columns.Add("NoOfEntries", System.Type.GetType("System.Int32"));
				Results.Columns.Add("Frequency", System.Type.GetType("System.String"));
				Results.Columns.Add("PutOnHold", System.Type.GetType("System.String"));
				Results.Columns.Add("Licence_Status", System.Type.GetType("System.String"));
				Results.Columns.Add("DocNo", System.Type.GetType("System.String"));
				Results.Columns.Add("RefNo", System.Type.GetType("System.String"));
				Results.Columns.Add("AutoAllocate", System.Type.GetType("System.String"));
				Results.Columns.Add("ProformaBill", System.Type.GetType("System.String"));
				Results.Columns.Add("IgnoreWIP", System.Type.GetType("System.String"));
				Results.Columns.Add("AmountBasis", System.Type.GetType("System.String"));
				Results.Columns.Add("Narration", System.Type.GetType("System.String"));
				Results.Columns.Add("NetAmount", System.Type.GetType("System.Decimal"));
				Results.Columns.Add("VATAmount", System.Type.GetType("System.Decimal"));
				Results.Columns.Add("GrossAmount", System.Type.GetType("System.Decimal"));
				Results.Columns.Add("AllocAmount", System.Type.GetType("System.Decimal"));
				Results.Columns.Add("Balance", System.Type.GetType("System.Decimal"));
				Results.Columns.Add("DiscAmount", System.Type.GetType("System.Decimal"));
				Results.Columns.Add("LastEntry", System.Type.GetType("System.DateTime"));
				Results.Columns.Add("EntriesPosted", System.Type.GetType("System.Int32"));
				Results.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
				Results.Columns.Add("ClientCode", System.Type.GetType("System.String"));
				Results.Columns.Add("ClientName", System.Type.GetType("System.String"));
				Results.Columns.Add("JobID", System.Type.GetType("System.Int32"));
				Results.Columns.Add("JobCode", System.Type.GetType("System.String"));
				Results.Columns.Add("JobName", System.Type.GetType("System.String"));
				Results.Columns.Add("SupplierName", System.Type.GetType("System.String"));
				Results.Columns.Add("SupplierID", System.Type.GetType("System.Int32"));
				Results.Columns.Add("Number", System.Type.GetType("System.Int32"));
				Results.Columns.Add("Generate", System.Type.GetType("System.Boolean"));
				Results.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
				Results.Columns.Add("AnalysisID", System.Type.GetType("System.Int32"));
				Results.Columns.Add("PaymentMethod", System.Type.GetType("System.String"));
				Results.Columns.Add("BankID", System.Type.GetType("System.Int32"));
				Results.Columns.Add("PaymentFirstEntry", System.Type.GetType("System.DateTime"));
				Results.Columns.Add("Selected", System.Type.GetType("System.String"));
				Results.Columns.Add("Email1", System.Type.GetType("System.String"));
				Results.Columns.Add("Email2", System.Type.GetType("System.String"));
				Results.Columns.Add("ShowBreakdown", System.Type.GetType("System.String"));
				while (sqlReader.Read())
				{
					// CostCentreID comes from the joined job. When there is no job it is DBNull,
					// Convert.ToInt32 throws, and the catch uses 0. The field keeps the last row's
					// value.
					try
					{
						intCostCentreID = Convert.ToInt32(sqlReader["CostCentreID"]);
					}
					catch
					{
						intCostCentreID = 0;
					}
					// A DBNull column gives an empty ToString(), so a length of zero means the
					// database value was NULL.
					if(sqlReader["FirstEntry"].ToString().Length > 0) dt = Convert.ToDateTime(sqlReader["FirstEntry"]); else dt = null;
					if(sqlReader["LastEntry"].ToString().Length > 0) dt1 = Convert.ToDateTime(sqlReader["LastEntry"]); else dt1 = null;

					if(sqlReader["ID"].ToString().Length > 0) intRecJrnlHdrID = Convert.ToInt32(sqlReader["ID"]); else intRecJrnlHdrID = 0;
					if(sqlReader["ClientID"].ToString().Length > 0) intClientID = Convert.ToInt32(sqlReader["ClientID"]); else intClientID = 0;
					if(sqlReader["JobID"].ToString().Length > 0) intJobID = Convert.ToInt32(sqlReader["JobID"]); else intJobID = 0;
					if(sqlReader["TotalNetAmount"].ToString().Length > 0) dblTotalNetAmount = Convert.ToDouble(sqlReader["TotalNetAmount"]); else dblTotalNetAmount = 0;
					if(sqlReader["TotalVATAmount"].ToString().Length > 0) dblTotalVATAmount = Convert.ToDouble(sqlReader["TotalVATAmount"]); else dblTotalVATAmount = 0;
					if(sqlReader["TotalGrossAmount"].ToString().Length > 0) dblTotalGrossAmount = Convert.ToDouble(sqlReader["TotalGrossAmount"]); else dblTotalGrossAmount = 0;// gross 
					if(sqlReader["NominalID"].ToString().Length > 0) intNominalID = Convert.ToInt32(sqlReader["NominalID"]); else intNominalID = 0;
					if(sqlReader["BankID"].ToString().Length > 0) intBankID = Convert.ToInt32(sqlReader["BankID"]); else intBankID = 0;
					strPaymentMethod = sqlReader["PaymentMethod"].ToString();
					strSelected = sqlReader["Selected"].ToString();
					// Every value other than exactly "No" becomes "Yes", including NULL, empty or
					// "no". Generate is then true unless Selected is "No".
					if(strSelected != "No") strSelected = "Yes";
					Boolean bSelected = true;
					if(strSelected == "No")bSelected = false;
					
					if(sqlReader["PaymentFirstEntry"].ToString().Length > 0) dt2 = Convert.ToDateTime(sqlReader["PaymentFirstEntry"]); else dt2 = null;

					// Amount and GrossAmount both get the gross total, and AnalysisID gets the
					// job's NominalID. TranID, the three document numbers and the allocation,
					// balance and discount columns start blank or zero. IgnoreWIP is always "Yes",
					// whatever the column holds. NoOfEntries and EntriesPosted are converted
					// without a null check, because the WHERE clause only lets through rows where
					// both are non-null.
					Results.Rows.Add(new object[]{ intRecJrnlHdrID,0,"Bill","",dblTotalGrossAmount,dt, 
					                               Convert.ToInt32(sqlReader["NoOfEntries"]),sqlReader["Frequency"].ToString(), 
					                               sqlReader["PutOnHold"].ToString(),sqlReader["Licence_Status"].ToString(),
												   "","","",//Docnos
					                               sqlReader["ProformaBill"].ToString(),"Yes",sqlReader["AmountBasis"].ToString(),
					                               sqlReader["Notes"].ToString(),dblTotalNetAmount,dblTotalVATAmount,dblTotalGrossAmount,0,0,0,dt1,
												   Convert.ToInt32(sqlReader["EntriesPosted"]),	
					                               intClientID,sqlReader["ClientCode"].ToString(), sqlReader["ClientName"].ToString(),
					                               intJobID,sqlReader["JobCode"].ToString(), sqlReader["JobName"].ToString(),"",0,0,bSelected,//Generate
												   intCostCentreID,intNominalID,strPaymentMethod,
					                               intBankID,dt2,strSelected,sqlReader["Email1"].ToString(),sqlReader["Email2"].ToString(),sqlReader["ShowBreakdown"].ToString()
					                                  }); 
				}
				// Only the reader and command are released; the connection stays open for the
				// caller.
				sqlReader.Close();
				sqlComm.Dispose();
			}//end of try
			catch(Exception e)
			{
				// A failed query or conversion stops the loop. The error is recorded with type
				// "System" instead of being thrown.
				strErrMsg = e.ToString();
				strErrType = "System";
			}//end of catch
			// Callers should check ErrorMsg, because an empty table can mean either that no
			// licence is due or that the query failed.
			return Results;
		}

	}//end of class
}

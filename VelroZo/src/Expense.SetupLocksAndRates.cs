/*
 * Reads and deletes expense work-in-progress rows and looks up related data through the shared
 * SqlConnection held in Connection: VAT rates, staff grades and dates, WIP analysis types, expense
 * control settings and mileage rates. Each query method opens Connection only when it is closed
 * and shows a wait cursor while it runs. On a SqlException it records the message in strErrMsg,
 * closes the connection and returns its default value instead of throwing. DeleteExpenseBatch
 * relies on GetBatchExpenseID to fill WipIDs first, then reverses balances and deletes inside one
 * transaction. The lock methods take and release UserLock records, and GetMileageRate runs
 * SetRateSource first so the rate comes from either the staff member or their grade.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data.OleDb;

namespace VelroZo
{
	public partial class Expense
	{

		#region EXPENSE CLASSCONSTRUCTORS
		/// <summary>
		/// Looks up a VAT rate by code when strCodeDesc is exactly "Code" (case-sensitive), or by
		/// description for any other value; strVATCode supplies the value in both cases. If several
		/// rows match, the last one read wins. If none match or the query fails, 0 is returned, and
		/// a failure shows only in strErrMsg.
		/// </summary>
		public double GetVatRate (string strVATCode, string strCodeDesc)
		{
			double dblRate = 0;
			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "";

			if (strCodeDesc=="Code")
			{
				strSQL = "SELECT RATE FROM VATRATE WHERE CODE = @CODE ";
			}
			else
			{
				strSQL = "SELECT RATE FROM VATRATE WHERE DESCRIPTION = @DESCRIPTION ";
			}

			// The parameter must match the placeholder chosen above, so the same Code/description
			// test is repeated here.
			SqlCommand cmdTemp = new SqlCommand (strSQL , Connection);
			if (strCodeDesc=="Code")
			{
				cmdTemp .Parameters.Add(new SqlParameter("@CODE", SqlDbType.VarChar));
				cmdTemp.Parameters["@Code"].Value = strVATCode;
			}
			else
			{
				cmdTemp .Parameters.Add(new SqlParameter("@DESCRIPTION", SqlDbType.VarChar));
				cmdTemp.Parameters["@DESCRIPTION"].Value = strVATCode;
			}

			try
			{
				// Connection is shared by the class. It is opened only when closed and left open
				// after a successful read, so later calls can reuse it.
				if (Connection.State == ConnectionState.Closed)
					Connection.Open();

				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				
				while( dtrTemp.Read())
				{
					dblRate = Convert.ToDouble (dtrTemp["RATE"].ToString ());
				}

				dtrTemp.Close();
				Cursor.Current = Cursors.Default;
				return dblRate ;
								
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection .Close ();
				cmdTemp .Dispose ();		
				return dblRate ;
			}
			
			
		}

		/// <summary>
		/// Deletes the current-year expense WIP rows of one batch. For rows that have been passed,
		/// it first reverses their effect on client, job and WIP analysis balances. ExpType
		/// "Direct" limits the delete to intStaff's rows; any other value targets rows with STAFFID
		/// 0 and ignores intStaff. Returns false with strErrMsg set if the ID lookup fails or the
		/// transaction hits a SqlException.
		/// </summary>
		public bool DeleteExpenseBatch (int intBatch, int intStaff, int intYear, string ExpType)
		{
		
			// strErrMsg is cleared here so that a non-empty value afterwards can only come from a
			// failure in GetBatchExpenseID.
			strErrMsg = "";
			GetBatchExpenseID (intStaff, intBatch, intYear, ExpType);
			if (strErrMsg != "")
				return false;

			string Sql="";
			// This WHERE clause mirrors the one in GetBatchExpenseID, so the rows deleted are the
			// ones whose IDs were just collected into WipIDs.
			if (ExpType == "Direct")
			{
				Sql = "DELETE FROM WIP WHERE TRANTYPE = 'Expense' AND BATCHID = @BATCHID AND STAFFID = @STAFFID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
			}
			else
			{
				Sql = "DELETE FROM WIP WHERE TRANTYPE = 'Expense' AND BATCHID = @BATCHID AND STAFFID = 0 AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
			}

			SqlCommand cmdTemp = null;
			SqlTransaction trnTemp = null;
			cmdTemp= new SqlCommand ();
			if (Connection.State == ConnectionState.Closed)
				Connection.Open();
			// The transaction starts before the loop, so the balance updates and the delete are
			// committed together or rolled back together.
			trnTemp = Connection.BeginTransaction();
			cmdTemp.Connection = Connection;               
			cmdTemp.Transaction = trnTemp;

			try
			{
				for (int i = 0; i < WipIDs.Count; i++)
				{
					int intWipID = Convert.ToInt32 (WipIDs[i]);
					// The class field intID is set to each WIP id before GetPass is called for
					// that row, and it keeps the last id after the loop.
					intID = intWipID;
					// Balances are reversed only for rows where GetPass returns "Yes"; other rows
					// are deleted without touching any balance. Each helper is handed cmdTemp,
					// which carries trnTemp.
					if (GetPass () == "Yes")
					{
						Functions.UpdateClientWIPBalance (cmdTemp, intWipID, true);
						Functions.UpdateJobWIPBalance (cmdTemp, intWipID, true);
						Functions.UpdateWIPAnalBalance (cmdTemp, intWipID, true);
					}
				}

				// Any parameters left on the shared command by the balance updates are cleared
				// before it is reused for the delete.
				cmdTemp.Parameters.Clear ();
				cmdTemp.CommandText = Sql ;

				cmdTemp.Parameters.Add (new SqlParameter ("@BATCHID", SqlDbType.Int));
				cmdTemp.Parameters["@BATCHID"].Value = intBatch;

				// @STAFFID appears only in the Direct statement. The other statement has STAFFID =
				// 0 written into its text, so the parameter is not added there.
				if (ExpType == "Direct")
				{
					cmdTemp.Parameters.Add (new SqlParameter ("@STAFFID", SqlDbType.Int));
					cmdTemp.Parameters["@STAFFID"].Value = intStaff;
				}

				cmdTemp.Parameters.Add (new SqlParameter ("@YRPREFIX", SqlDbType.Int));
				cmdTemp.Parameters["@YRPREFIX"].Value = intYear;

				cmdTemp.Parameters.Add (new SqlParameter ("@TRANTYPE", SqlDbType.VarChar));
				cmdTemp.Parameters["@TRANTYPE"].Value = "Expense";

				cmdTemp.ExecuteNonQuery();

				// Commit happens only after the delete succeeds. The finally block also closes the
				// connection and disposes both objects on every path, including exceptions other
				// than SqlException, which are not caught here.
				trnTemp.Commit (); 
				Connection.Close ();
				cmdTemp.Dispose ();
				trnTemp.Dispose ();
				Cursor.Current = Cursors.Default;

				return true;
			}
			catch (SqlException er)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				// Rollback undoes any balance updates already made in the loop as well as the
				// delete.
				trnTemp.Rollback ();
				Connection.Close ();
				cmdTemp.Dispose ();
				trnTemp.Dispose ();
				return false;
			}
			finally
			{
				Connection.Close ();
				cmdTemp.Dispose ();
				trnTemp.Dispose ();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Fills WipIDs with the IDs of the current-year expense rows in one batch, filtered the
		/// same way as the delete in DeleteExpenseBatch. On a SqlException it sets strErrMsg and
		/// leaves WipIDs as it was, because the list is cleared only after the reader opens.
		/// </summary>
		private void GetBatchExpenseID (int intStaff, int intBatch, int intYear, string ExpType)
		{
			Cursor.Current = Cursors.WaitCursor;
			string strSQL="";
			if (ExpType == "Direct")
			{
				strSQL = "SELECT ID FROM WIP WHERE TRANTYPE = 'Expense' AND BATCHID = @BATCHID AND STAFFID = @STAFFID AND YRPREFIX = @YRPREFIX  AND TRANTYPE = @TRANTYPE AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
			}
			else
			{
				strSQL = "SELECT ID FROM WIP WHERE TRANTYPE = 'Expense' AND BATCHID = @BATCHID AND STAFFID = 0 AND YRPREFIX = @YRPREFIX  AND TRANTYPE = @TRANTYPE AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
			}
			
			SqlCommand cmdTemp = new SqlCommand (strSQL , Connection);
			
			
			cmdTemp .Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
			cmdTemp.Parameters["@BATCHID"].Value = intBatch ;

			if (ExpType == "Direct")
			{
				cmdTemp .Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
				cmdTemp.Parameters["@STAFFID"].Value = intStaff ;
			}
			
			cmdTemp .Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
			cmdTemp.Parameters["@YRPREFIX"].Value = intYear ;

			cmdTemp.Parameters.Add (new SqlParameter ("@TRANTYPE", SqlDbType.VarChar));
			cmdTemp.Parameters["@TRANTYPE"].Value = "Expense";

			

			try
			{

				if (Connection.State == ConnectionState.Closed)
					Connection.Open();
				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				// The list is cleared only once the query has run, so repeated calls replace its
				// contents rather than append to them.
				WipIDs.Clear ();
				while (dtrTemp .Read ())
				{
					int intID = Convert.ToInt32 (dtrTemp["ID"].ToString ());
					WipIDs.Add (intID);
				}
				dtrTemp .Close();
				cmdTemp .Dispose();
				Cursor.Current = Cursors.Default;
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection.Close();
				cmdTemp .Dispose ();
			}
			
		}

		/// <summary>
		/// Wraps each dot-separated part of a table or column name in square brackets, so the name
		/// can be put into SQL text where parameters cannot be used. Outer brackets and spaces are
		/// stripped first and any inner ']' is doubled. For example, " dbo.[Client]" becomes
		/// "[dbo].[Client]", and "a]b" becomes "[a]]b]". Null or empty input is returned unchanged.
		/// </summary>
		private static string QuoteName (string strName)
		{
			if (string.IsNullOrEmpty (strName))
				return strName;

			string[] strParts = strName.Split ('.');
			for (int i = 0; i < strParts.Length; i++)
				strParts[i] = "[" + strParts[i].Trim ().Trim ('[', ']').Replace ("]", "]]") + "]";
			return string.Join (".", strParts);
		}

                /// <summary>
		/// get Code from a table by the value of a field
		/// </summary>
		/// <param name="strTableName"></param>
		/// <param name="strFieldName"></param>
		/// <param name="strValue"></param>
		/// <returns></returns>
		public string GetCode (string strTableName, string strFieldName , string strValue)
		{
			string strDesc="";
			Cursor.Current = Cursors.WaitCursor;
			// Table and column names are bracketed by QuoteName, while the searched value goes in
			// as @value. The last matching row's Code is returned, or an empty string when nothing
			// matches or the query fails.
			string strSQL = "select Code from  " + QuoteName (strTableName) + " Where " + QuoteName (strFieldName) + " = @value" ;
			SqlCommand cmdTemp = new SqlCommand (strSQL , Connection);
				
			cmdTemp .Parameters.Add(new SqlParameter("@value", SqlDbType.VarChar));
			cmdTemp.Parameters["@value"].Value = strValue;


			try
			{
				if (Connection.State == ConnectionState.Closed)
					Connection.Open();
				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				while( dtrTemp.Read())
				{
					strDesc = dtrTemp["Code"].ToString ();
				}

				dtrTemp.Close();
				Cursor.Current = Cursors.Default;
				return strDesc ;
								
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection .Close ();
				cmdTemp .Dispose ();		
				return strDesc ;
			}
				
		}

		/// <summary>
		/// get the value of a field from a table by Code
		/// </summary>
		/// <param name="strTableName"></param>
		/// <param name="strFieldName"></param>
		/// <param name="strValue"></param>
		/// <returns></returns>
		public string GetString (string strTableName, string strFieldName , string strValue)
		{
			// A blank or whitespace-only code returns an empty string without querying the
			// database.
			if (strValue.Trim () == "")
				return "";

			string strDesc="";
			Cursor.Current = Cursors.WaitCursor;
			// Only the field and table names are placed into the SQL text, through QuoteName; the
			// code value is passed as @Code.
			string strSQL = "select " + QuoteName (strFieldName) + " from  " + QuoteName (strTableName) + " Where Code = @Code" ;
			SqlCommand cmdTemp = new SqlCommand (strSQL , Connection);
				
			cmdTemp .Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
			cmdTemp.Parameters["@Code"].Value = strValue;


			try
			{
				if (Connection.State == ConnectionState.Closed)
					Connection.Open();
				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				while( dtrTemp.Read())
				{
					// The column is read back by strFieldName exactly as given. When several rows
					// share the code, the last row's value is returned.
					strDesc = dtrTemp[strFieldName].ToString ();
				}

				dtrTemp.Close();
				Cursor.Current = Cursors.Default;
				return strDesc ;
								
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection .Close ();
				cmdTemp .Dispose ();		
				return strDesc ;
			}
				
		}


		#endregion

		#region EXPENSE CLASS METHODS
		/// <summary>
		/// Loads the single current-year WIP row whose ID equals the intID field, joined to its
		/// client, client name, job, WIP analysis code and activity. The result goes into a new
		/// DataTable with a fixed column layout. Returns the table, which has no rows when nothing
		/// matches, or null after a SqlException with strErrMsg set.
		/// </summary>
		public DataTable FetchData ()
		{
			Cursor.Current = Cursors.WaitCursor;
			DataTable dt = new DataTable();

			// Outer joins keep the WIP row even when it has no client, job, analysis or activity.
			// NAME is joined through CLIENT, so a missing client also leaves Name empty.
			string Sql = "select T.*, " +
				"C.CODE AS CLIENTCODE, " +
				"N.NAME, " +
				"J.CODE AS JOBCODE, " +
				"W.CODE AS WIPDrCODE, " +
				"A.DESCRIPTION AS ACTIVITYDESC " +
				"FROM WIP T " +
				"LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID " +
				"LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID " +
				"LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID " +
				"LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
				"LEFT JOIN NAME N ON  C.NAMEID = N.ID " +
				"WHERE T.ID = @ID AND T.YEARFLAG = 'C'";

			SqlCommand cmdTemp = new SqlCommand (Sql , Connection);
			
			cmdTemp .Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			cmdTemp.Parameters["@ID"].Value = intID;

			SqlDataReader dtrTemp = null;
			try
			{
				if (Connection.State == ConnectionState.Closed)
					Connection.Open();
				dtrTemp = cmdTemp .ExecuteReader();

			
				// The column order here must match the order of the values in the object array
				// passed to Rows.Add below, because rows are filled by position.
				dt.Columns.Add ("ID", Type.GetType ("System.String"));
				dt.Columns.Add ("BatchID", Type.GetType ("System.String"));
				dt.Columns.Add ("BatchNo", Type.GetType ("System.String"));
				dt.Columns.Add ("StaffID", Type.GetType ("System.String"));
				dt.Columns.Add ("PostDate", Type.GetType ("System.DateTime"));
				dt.Columns.Add ("RefNo", Type.GetType ("System.String"));
				dt.Columns.Add ("AccUnits", Type.GetType ("System.String"));
				dt.Columns.Add ("BatchTotal", Type.GetType ("System.String"));
				dt.Columns.Add ("CheckTotal", Type.GetType ("System.String"));
				dt.Columns.Add ("ChequeNo", Type.GetType ("System.String"));
				dt.Columns.Add ("Narration", Type.GetType ("System.String"));
				dt.Columns.Add ("TranDate", Type.GetType ("System.DateTime"));
				dt.Columns.Add ("ClientCode", Type.GetType ("System.String"));
				dt.Columns.Add ("JobCode", Type.GetType ("System.String"));
				dt.Columns.Add ("WIPDrCode", Type.GetType ("System.String"));
				dt.Columns.Add ("ActivityDesc", Type.GetType ("System.String"));
				dt.Columns.Add ("Units", Type.GetType ("System.Double"));
				dt.Columns.Add ("RateID", Type.GetType ("System.String"));
				dt.Columns.Add ("Rate", Type.GetType ("System.Double"));
				dt.Columns.Add ("NetAmount", Type.GetType ("System.Double"));
				dt.Columns.Add ("DiscPercent", Type.GetType ("System.String"));
				dt.Columns.Add ("DiscAmount", Type.GetType ("System.String"));
				dt.Columns.Add ("SurchargePercent", Type.GetType ("System.String"));
				dt.Columns.Add ("SurchargeAmount", Type.GetType ("System.String"));
				dt.Columns.Add ("Cap", Type.GetType ("System.String"));
				dt.Columns.Add ("GrossAmount", Type.GetType ("System.Double"));
				dt.Columns.Add ("CostRate", Type.GetType ("System.String"));
				dt.Columns.Add ("CostAmount", Type.GetType ("System.String"));
				dt.Columns.Add ("Balance", Type.GetType ("System.String"));
				dt.Columns.Add ("Passed", Type.GetType ("System.Boolean"));
				dt.Columns.Add ("CreatedBy", Type.GetType ("System.String"));
				dt.Columns.Add ("CreatedOn", Type.GetType ("System.String"));
				dt.Columns.Add ("LastChangedBy", Type.GetType ("System.String"));
				dt.Columns.Add ("LastChangedOn", Type.GetType ("System.String"));
				dt.Columns.Add ("Name", Type.GetType ("System.String"));


				while( dtrTemp.Read())
				{
					// Convert.ToDateTime(null) gives DateTime.MinValue, which remains the value
					// when the database column is NULL or empty.
					DateTime dtPost = Convert.ToDateTime (null);
					if (dtrTemp["POSTDATE"].ToString ().Length > 0)
						dtPost = Convert.ToDateTime (dtrTemp["POSTDATE"].ToString ());

					DateTime dtTran = Convert.ToDateTime (null);
					if (dtrTemp["TranDate"].ToString ().Length > 0)
						dtTran = Convert.ToDateTime (dtrTemp["TranDate"].ToString ());
					
					DateTime dtCreatedOn = Convert.ToDateTime (null);
					if (dtrTemp["CreatedOn"].ToString ().Length > 0)
						dtCreatedOn = Convert.ToDateTime (dtrTemp["CreatedOn"].ToString ());

					DateTime dtLastChangedOn = Convert.ToDateTime (null);
					if (dtrTemp["LastChangedOn"].ToString ().Length > 0)
						dtLastChangedOn = Convert.ToDateTime (dtrTemp["LastChangedOn"].ToString ());

					bool blPassed ;
					// Passed is stored as text, and only the exact string "Yes" maps to true.
					if (dtrTemp["Passed"].ToString () =="Yes")
					{
						blPassed = true;
					}
					else
					{
						blPassed = false;
					}



					// Units, Rate, NetAmount and GrossAmount are parsed to double from their
					// string form; most other values are kept as strings.
					dt.Rows.Add (new object[] 
													{dtrTemp["ID"].ToString ()
													, dtrTemp["BatchID"].ToString ()
													, dtrTemp["BatchNo"].ToString ()
													, dtrTemp["StaffID"].ToString ()
													, dtPost
													, dtrTemp["RefNo"].ToString ()
													, dtrTemp["AccUnits"].ToString ()
													, dtrTemp["BatchTotal"].ToString ()
													, dtrTemp["CheckTotal"].ToString ()
													, dtrTemp["ChequeNo"].ToString ()
													, dtrTemp["Narration"].ToString ()
													, dtTran
													, dtrTemp["ClientCode"].ToString ()
													, dtrTemp["JobCode"].ToString ()
													, dtrTemp["WIPDrCode"].ToString ()
													, dtrTemp["ActivityDesc"].ToString ()
													, Convert.ToDouble (dtrTemp["Units"].ToString ())
													, dtrTemp["RateID"].ToString ()
													, Convert.ToDouble (dtrTemp["Rate"].ToString ())
													, Convert.ToDouble (dtrTemp["NetAmount"].ToString ())
													, dtrTemp["DiscPercent"].ToString ()
													, dtrTemp["DiscAmount"].ToString ()
													, dtrTemp["SurchargePercent"].ToString ()
													, dtrTemp["SurchargeAmount"].ToString ()
													, dtrTemp["Cap"].ToString ()
													, Convert.ToDouble (dtrTemp["GrossAmount"].ToString ())
													, dtrTemp["CostRate"].ToString ()
													, dtrTemp["CostAmount"].ToString ()
													, dtrTemp["Balance"].ToString ()
													, blPassed
													, dtrTemp["CreatedBy"].ToString ()
													, dtCreatedOn
													, dtrTemp["LastChangedBy"].ToString ()
													, dtLastChangedOn
													, dtrTemp["Name"].ToString ()
													}
						);
				}

				dtrTemp .Close();

				cmdTemp .Dispose();
				Cursor.Current = Cursors.Default;
	
				return dt ;
								
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection.Close ();
				if (dtrTemp != null)
					dtrTemp .Close ();			
				cmdTemp .Dispose ();		
				return null ;
			}
			
		}

		/// <summary>
		/// Returns the GRADEID of the given staff member, or 0 when the staff row is absent or the
		/// query fails.
		/// </summary>
		public int GetStaffGradeID (int intStaff)
		{
			int intID=0;
			Cursor.Current = Cursors.WaitCursor;
			string strSQL="";
			strSQL = "SELECT GRADEID FROM STAFF WHERE ID = @ID"; 
			SqlCommand cmdTemp = new SqlCommand (strSQL , Connection);
			
			cmdTemp .Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			cmdTemp.Parameters["@ID"].Value = intStaff;

			try
			{

				if (Connection.State == ConnectionState.Closed)
					Connection.Open();
				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				
				while (dtrTemp .Read ())
				{
					intID = Convert.ToInt32 (dtrTemp["GRADEID"].ToString ());
				}
				dtrTemp .Close();
				cmdTemp .Dispose();
				Cursor.Current = Cursors.Default;
				return intID;
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection.Close();
				cmdTemp .Dispose ();
				return intID ;
			}
			
		}

		/// <summary>
		/// Loads the control amount and expense action set up for a staff grade and WIP id into
		/// dblControlAmount and strAction. Both are reset first, so they read 0 and an empty string
		/// when no setup row matches or the query fails. With several matches the last row wins.
		/// </summary>
		public void SetExpenseSetup (int intStaffGrade, int intWIP)
		{
			dblControlAmount = 0;
			strAction = "";

			Cursor.Current = Cursors.WaitCursor;
			string strSQL="";
			strSQL = "SELECT CONTROLAMOUNT, EXPENSEACTION FROM EXPENSESETUP WHERE  STAFFGRADEID = @STAFFGRADEID AND WIPID = @WIPID" ; 
			SqlCommand cmdTemp = new SqlCommand (strSQL , Connection);

			cmdTemp .Parameters.Add(new SqlParameter("@STAFFGRADEID", SqlDbType.Int));
			cmdTemp.Parameters["@STAFFGRADEID"].Value = intStaffGrade;

			cmdTemp .Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
			cmdTemp.Parameters["@WIPID"].Value = intWIP;

			try
			{

				if (Connection.State == ConnectionState.Closed)
					Connection.Open();

				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				
				while (dtrTemp .Read ())
				{
					dblControlAmount = Convert.ToDouble (dtrTemp["CONTROLAMOUNT"].ToString ());
					strAction = dtrTemp["EXPENSEACTION"].ToString ();
				}
				dtrTemp .Close();
				cmdTemp .Dispose();
				Cursor.Current = Cursors.Default;

			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection.Close();
				cmdTemp .Dispose ();
			}
			
		}

		/// <summary>
		/// Takes the batch lock for the current staff member, year prefix and intBatchID, then
		/// checks that the batch is not locked for allocation. The lock code is "OL" followed by
		/// the staff id and year prefix: staff 12 with year prefix 3 gives "OL123". Returns true
		/// only when the lock was inserted and no allocation lock exists. In the allocation case
		/// the new lock is released again.
		/// </summary>
		public bool SetLock ()
		{
			try
			{
				UserLock lock1 = new UserLock ();
				lock1.Connection = Connection;
				lock1.UserID = intLogonUser;
				 
				//**** First check Batch is not being modified
				lock1.LockCode = "OL" + intStaffID.ToString () + intYrPrefix.ToString ();
				lock1.LockUNO =  intBatchID;
				bool blProceed = lock1.Insertlock();
				// When Insertlock fails, its message is completed with "this Expense" for display,
				// and no release is attempted because nothing was taken.
				if (blProceed == false)
				{
					ErrorMsg = lock1.ErrorMsg + "this Expense";
					return blProceed;
				}
					

				// A true result here means the batch is locked for allocation, so the lock just
				// inserted is given back and the method reports failure.
				blProceed = lock1.IsWIPBatchLockedForAlloc ("Expense", intBatchID);
				if (blProceed == true)
				{
					lock1.LockCode = "OL" + intStaffID.ToString () + intYrPrefix.ToString ();
					lock1.LockUNO = intBatchID;
					lock1.Releaselock ();
					ErrorMsg = lock1.ErrorMsg;
					
				}

				// Inverts blProceed, so the result is true only when the allocation check found no
				// lock.
				return (blProceed == false);
			}
			catch(System.Exception er)
			{
				ErrorMsg = er.ToString ();
				return false;
			}
		}

		/// <summary>
		/// Client-level variant of SetLock. The lock code is plain "OL", the unit number is the
		/// client id, and the allocation check also takes intBatchID together with that client. It
		/// follows the same insert, check and release-on-conflict sequence.
		/// </summary>
		public bool SetLock (int intClientID)
		{
			try
			{
				UserLock lock1 = new UserLock ();
				lock1.Connection = Connection;
				lock1.UserID = intLogonUser;
				 
				lock1.LockCode = "OL";
				lock1.LockUNO =  intClientID;
				bool blProceed = lock1.Insertlock();
				if (blProceed == false)
				{
					ErrorMsg = lock1.ErrorMsg + "this Client";
					return blProceed;
				}
					

				blProceed = lock1.IsWIPBatchLockedForAlloc ("Expense", intBatchID, intClientID);
				if (blProceed == true)
				{
					lock1.LockCode = "OL";
					lock1.LockUNO = intClientID;
					lock1.Releaselock ();
					ErrorMsg = lock1.ErrorMsg;
					
				}

				return (blProceed == false);
			}
			catch(System.Exception er)
			{
				ErrorMsg = er.ToString ();
				return false;
			}
		}

		/// <summary>
		/// Releases the batch lock taken by SetLock() by rebuilding the same "OL" + staff id + year
		/// prefix code. intStaffID, intYrPrefix and intBatchID must therefore still hold the values
		/// they had when the lock was set.
		/// </summary>
		public bool ReleaseLock ()
		{
			try
			{
				UserLock lock1 = new UserLock ();
				lock1.Connection = Connection;
				lock1.UserID = intLogonUser;
				 
				lock1.LockCode = "OL" + intStaffID.ToString () + intYrPrefix.ToString ();
				lock1.LockUNO =  intBatchID;
				bool blProceed = lock1.Releaselock();
			
				return blProceed;
			}
			catch(System.Exception er)
			{
				ErrorMsg = er.ToString ();
				return false;
			}
		}

		/// <summary>
		/// Releases the client lock taken by SetLock(int) for the same client id, using the plain
		/// "OL" code.
		/// </summary>
		public bool ReleaseLock (int intClientID)
		{
			try
			{
				UserLock lock1 = new UserLock ();
				lock1.Connection = Connection;
				lock1.UserID = intLogonUser;
				 
				lock1.LockCode = "OL";
				lock1.LockUNO =  intClientID;
				bool blProceed = lock1.Releaselock();
			
				return blProceed;
			}
			catch(System.Exception er)
			{
				ErrorMsg = er.ToString ();
				return false;
			}
		}

		/// <summary>
		/// Returns the staff member's LEAVINGDATE. The preset 5000-01-01 value is returned when the
		/// row is missing, the column is empty or the query fails.
		/// </summary>
		public DateTime GetStaffLeavingDate (int intStaff)
		{
			DateTime dtGetDate = new DateTime(5000, 1, 1);
			Cursor.Current = Cursors.WaitCursor;
			string Sql = "SELECT LEAVINGDATE FROM STAFF WHERE ID = @ID ";
			SqlCommand cmdTemp = new SqlCommand (Sql , Connection);
			cmdTemp .Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			cmdTemp.Parameters["@ID"].Value = intStaff;

			try
			{
				if (Connection.State == ConnectionState.Closed)
					Connection.Open();
				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				
				while( dtrTemp.Read())
				{
					if (dtrTemp["LEAVINGDATE"].ToString () != "")
					{
						dtGetDate = Convert.ToDateTime (dtrTemp["LEAVINGDATE"].ToString ());
					}
					
				}

				dtrTemp.Close();
				cmdTemp .Dispose();
				Cursor.Current = Cursors.Default;
				return dtGetDate;
				
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection.Close ();
				cmdTemp .Dispose ();		
				return dtGetDate ;
			}			
		}

		/// <summary>
		/// Follows the same pattern as GetStaffLeavingDate for TAKEONDATE, with 0005-01-01 returned
		/// when no date is found.
		/// </summary>
		public DateTime GetStaffJoiningDate (int intStaff)
		{
			DateTime dtGetDate = new DateTime(5, 1, 1);
			Cursor.Current = Cursors.WaitCursor;
			string Sql = "SELECT TAKEONDATE FROM STAFF WHERE ID = @ID ";
			SqlCommand cmdTemp = new SqlCommand (Sql , Connection);
			cmdTemp .Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			cmdTemp.Parameters["@ID"].Value = intStaff;

			try
			{
				if (Connection.State == ConnectionState.Closed)
					Connection.Open();
				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				
				while( dtrTemp.Read())
				{
					if (dtrTemp["TAKEONDATE"].ToString () != "")
					{
						dtGetDate = Convert.ToDateTime (dtrTemp["TAKEONDATE"].ToString ());
					}
					
				}

				dtrTemp.Close();
				cmdTemp .Dispose();
				Cursor.Current = Cursors.Default;
				return dtGetDate;
				
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection.Close ();
				cmdTemp .Dispose ();		
				return dtGetDate ;
			}			
		}

		/// <summary>
		/// Returns the TYPE of the WIP analysis with the given code. Empty TYPE values are skipped,
		/// so a blank later row does not overwrite an earlier value, and "" is returned when none
		/// is found.
		/// </summary>
		public string GetWIPType (string strCode)
		{
			string strType="";
			Cursor.Current = Cursors.WaitCursor;
			string Sql = "SELECT TYPE FROM WIPANALYSIS WHERE CODE = @CODE ";
			SqlCommand cmdTemp = new SqlCommand (Sql , Connection);
			cmdTemp .Parameters.Add(new SqlParameter("@CODE", SqlDbType.VarChar));
			cmdTemp.Parameters["@CODE"].Value = strCode;

			try
			{
				if (Connection.State == ConnectionState.Closed)
					Connection.Open();
				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				
				while( dtrTemp.Read())
				{
					if (dtrTemp["TYPE"].ToString () != "")
					{
						strType = dtrTemp["TYPE"].ToString ();
					}
					
				}

				dtrTemp.Close();
				cmdTemp .Dispose();
				Cursor.Current = Cursors.Default;
				return strType;
				
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection.Close ();
				cmdTemp .Dispose ();		
				return strType ;
			}			
		}

		/// <summary>
		/// Sets strRateSource and intGradeID from the current staff member's STAFF row.
		/// UseGradeRate "Yes" selects "Grade" with that row's GradeID; any other value selects
		/// "Staff" with intGradeID set to -1.
		/// </summary>
		private void SetRateSource ()
		{
			//*****************************************************************
			//****** Determine if mileage rate to be taken from STAFF or GRADE
			//*****************************************************************
			strRateSource = "";
			// With no staff id, strRateSource stays empty, which makes GetMileageRate return 0; a
			// missing STAFF row has the same effect.
			if (intStaffID <= 0)
				return ;

			Cursor.Current = Cursors.WaitCursor;
			string strSQL="";
			strSQL = "SELECT GradeID, UseGradeRate FROM STAFF WHERE ID = @ID "; 
			SqlCommand cmdTemp = new SqlCommand (strSQL , Connection);

			cmdTemp .Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			cmdTemp.Parameters["@ID"].Value = intStaffID;

			try
			{

				if (Connection.State == ConnectionState.Closed)
					Connection.Open();
				SqlDataReader dtrTemp = null;
				dtrTemp = cmdTemp .ExecuteReader();
				
				while (dtrTemp .Read ())
				{
					if (dtrTemp["UseGradeRate"].ToString () == "Yes")
					{
						strRateSource = "Grade";
						intGradeID = Convert.ToInt32 (dtrTemp["GradeID"].ToString ());
					}
					else
					{
						strRateSource = "Staff";
						intGradeID = -1;
					}
				}
				dtrTemp .Close();
				Cursor.Current = Cursors.Default;

			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				Connection.Close();
				cmdTemp .Dispose ();
			}
		}
		
		/// <summary>
		/// Asks ChargeoutRates for the staff member's rates current at dtDate and returns its
		/// Mileage figure. ChargeoutRates is given the connection string rather than the shared
		/// connection. Only SqlException is caught, in which case 0 is returned.
		/// </summary>
		private double GetDefaultMileageRateFromStaff(int intID, DateTime dtDate)
		{
			double dblRate=0;
			ChargeoutRates rate = new ChargeoutRates ();
			rate.ConnStr = Connection.ConnectionString;

			try
			{
				rate.GetCurrentRate (intID, "Staff", dtDate);
				dblRate = rate.Mileage;
				Cursor.Current = Cursors.Default;
				return dblRate;
				
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				return dblRate ;
			}

		}

		/// <summary>
		/// Grade counterpart of GetDefaultMileageRateFromStaff, passing "Grade" and the grade id
		/// instead of a staff id.
		/// </summary>
		private double GetDefaultMileageRateFromGrade (int intID, DateTime dtDate)
		{
			double dblRate=0;
			Cursor.Current = Cursors.WaitCursor;
			
			ChargeoutRates rate = new ChargeoutRates ();
			rate.ConnStr = Connection.ConnectionString;
			
			try
			{
				rate.GetCurrentRate (intID, "Grade", dtDate);
				dblRate = rate.Mileage;
				Cursor.Current = Cursors.Default;
				return dblRate;
				
			}
			catch (SqlException er)  
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message ;
				return dblRate ;
			}


		}
		
		/// <summary>
		/// Reads the rate source again on every call, so the result follows the current intStaffID.
		/// For example, a staff member with UseGradeRate "Yes" and GradeID 4 gets the grade-4
		/// mileage rate for dtDate. Any other setting uses the staff member's own rate, and with no
		/// staff id or no STAFF row the result is 0.
		/// </summary>
		public double GetMileageRate (DateTime dtDate)
		{
			SetRateSource ();
			if (strRateSource == "Grade")
			{
				return GetDefaultMileageRateFromGrade (intGradeID, dtDate);
			}
			else if (strRateSource == "Staff")
			{
				return GetDefaultMileageRateFromStaff (intStaffID, dtDate);

			}
			else
				return 0;
		}

		#endregion

	}
}

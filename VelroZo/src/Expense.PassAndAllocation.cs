/*
 * Reads and updates the current-year (YEARFLAG 'C') Expense rows of one WIP batch, and looks up
 * related amounts and descriptions in WIPALLOCATION, JOB/CLIENT and WIPANALYSIS. Most methods take
 * a staff id, batch, year and expense type. "Direct" limits rows to the given staff id; any other
 * type either fixes STAFFID at 0 or, in GetUnPassed and CheckPass, drops the staff condition. Each
 * method shows a wait cursor, opens the shared Connection only if it is closed, and runs one
 * parameterized command. On SqlException it saves the message in strErrMsg, closes the connection
 * and returns its starting value. UpdatePassed calls GetPassed before its own update, and the read
 * methods leave the connection open on success while the two update methods close it.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VelroZo
	{
	public partial class Expense
		{ 
        #region PUBLIC METHODS

        /// <summary>
        /// Returns "No" when at least one matching Expense row has PASSED equal to 'NO', empty or
        /// NULL, and "Yes" otherwise, so a batch with no rows reports "Yes". For example, rows
        /// whose PASSED values are 'Yes', 'Yes' and NULL give "No". For non-Direct types only rows
        /// with STAFFID 0 are checked, and intStaff is ignored.
        /// </summary>
        public string GetPassed(int intStaff, int intBatch, int intYear, string ExpType)
		{
			// The starting value is what gets returned both when no row matches and when the query
			// throws a SqlException.
			string strReturnValue = "Yes";
			Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            // The SQL text and the parameter list below branch on the same test, because only the
            // Direct text contains an @STAFFID placeholder.
            if (ExpType == "Direct")
            {
                strSQL = "SELECT PASSED FROM WIP WHERE STAFFID = @STAFFID AND ( PASSED = 'NO' OR PASSED = '' OR PASSED IS NULL)  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE  AND YEARFLAG = 'C'";
            }
            else
            {
                strSQL = "SELECT PASSED FROM WIP WHERE STAFFID = 0 AND ( PASSED = 'NO' OR PASSED = '' OR PASSED IS NULL)  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE  AND YEARFLAG = 'C'";
            }
			SqlCommand Cmd = new SqlCommand(strSQL, Connection);
            if (ExpType == "Direct")
            {
                Cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                Cmd.Parameters["@STAFFID"].Value = intStaff;
            }
            Cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
			Cmd.Parameters["@BATCHID"].Value = intBatch; 
			Cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
			Cmd.Parameters["@YRPREFIX"].Value = intYear;
			Cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
			Cmd.Parameters["@TRANTYPE"].Value = "Expense";
			try
			{
				// The connection is shared with the other methods, so an already open connection
				// is reused and stays open after a successful read.
				if(Connection.State == ConnectionState.Closed) 
				{
					Connection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				// Any returned row sets the answer; the loop still reads the remaining rows, but
				// their values do not change the result.
				while(objDR.Read()) 
				{
					strReturnValue = "No";
                    
				}
				objDR.Close();											
				Cmd.Dispose();
				Cursor.Current = Cursors.Default;
				return strReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				// After an error, callers can tell it apart from a normal "Yes" only by checking
				// strErrMsg.
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return strReturnValue;
			}

		}

        /// <summary>
        /// The inverse check: returns "Yes" if any matching row has PASSED exactly 'Yes', otherwise
        /// "No", so an empty batch gives "No". The non-Direct query has no STAFFID condition at
        /// all, so it counts passed rows of every staff id in the batch, including 0.
        /// </summary>
        public string GetUnPassed(int intStaff, int intBatch, int intYear, string ExpType)
		{
			// The starting value "No" is returned both when nothing matches and on SqlException.
			string strReturnValue = "No";
			Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            if (ExpType == "Direct")
            {
                strSQL = "SELECT PASSED FROM WIP WHERE STAFFID = @STAFFID AND PASSED = 'Yes'  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE  AND YEARFLAG = 'C'";
            }
            else
            {
                strSQL = "SELECT PASSED FROM WIP WHERE PASSED = 'Yes'  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE  AND YEARFLAG = 'C'";

            }
			SqlCommand Cmd = new SqlCommand(strSQL, Connection);
            if (ExpType == "Direct")
            {
                Cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                Cmd.Parameters["@STAFFID"].Value = intStaff;
            }
            Cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
			Cmd.Parameters["@BATCHID"].Value = intBatch; 
			Cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
			Cmd.Parameters["@YRPREFIX"].Value = intYear;
			Cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
			Cmd.Parameters["@TRANTYPE"].Value = "Expense";
			try
			{
				if(Connection.State == ConnectionState.Closed) 
				{
					Connection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				// Finding one row is enough to set the result; later rows leave it as "Yes".
				while(objDR.Read()) 
				{
					strReturnValue = "Yes";
				}
				objDR.Close();											
				Cmd.Dispose();
				Cursor.Current = Cursors.Default;
				return strReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return strReturnValue;
			}
		}

        public bool CheckPass(int intStaff, int intBatch, int intYear, string ExpType)
        {
            bool blReturnValue = false;
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            // Each fragment ends with a space so the appended clauses stay separate words in the
            // final SQL.
            strSQL = "SELECT PASSED FROM WIP WHERE ";
            if (ExpType == "Direct")
            {
                strSQL += "STAFFID = @STAFFID AND ";

            }
            strSQL += "PASSED = 'Yes' ";
            strSQL += "AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand Cmd = new SqlCommand(strSQL, Connection);
            if (ExpType == "Direct")
            {
                Cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                Cmd.Parameters["@STAFFID"].Value = intStaff;
            }
            Cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            Cmd.Parameters["@BATCHID"].Value = intBatch;
            Cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            Cmd.Parameters["@YRPREFIX"].Value = intYear;
            Cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            Cmd.Parameters["@TRANTYPE"].Value = "Expense";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDR = null;
                objDR = Cmd.ExecuteReader();
                // Only whether a row exists matters, so the loop stops at the first row; the
                // reader is still closed below.
                while (objDR.Read())
                {
                    blReturnValue = true;
                    break;
                }
                objDR.Close();
                Cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return blReturnValue;
            }
            catch (SqlException SQLExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = SQLExc.Message;
                Connection.Close();
                Cmd.Dispose();
                return blReturnValue;
            }
        }

        /// <summary>
        /// Finds a job by its code within the client that has the given client code, and returns
        /// the job code and name joined by four spaces. For example, code J01 and name Audit give
        /// "J01    Audit". Returns an empty string when there is no match or on error. If more than
        /// one CLIENT row has the code, SQL Server rejects the scalar subquery, and the error is
        /// caught here.
        /// </summary>
        public string GetJobString(string strClientCd, string strJobCd)
		{
			string strReturnValue = "";

			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "SELECT CODE, NAME FROM JOB WHERE CODE = @JOBCODE AND CLIENTID = (SELECT ID FROM CLIENT WHERE CODE = @CLIENTCODE)";
			SqlCommand Cmd = new SqlCommand(strSQL, Connection);
			Cmd.Parameters.Add(new SqlParameter("@JOBCODE", SqlDbType.VarChar));
			Cmd.Parameters["@JOBCODE"].Value = strJobCd;
			Cmd.Parameters.Add(new SqlParameter("@CLIENTCODE", SqlDbType.VarChar));
			Cmd.Parameters["@CLIENTCODE"].Value = strClientCd;
			try
			{
				if(Connection.State == ConnectionState.Closed) 
				{
					Connection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				// If several jobs match, the last row read overwrites the earlier ones.
				while(objDR.Read()) 
				{
					strReturnValue = objDR["CODE"].ToString() + "    " + objDR["NAME"].ToString();
				}
				objDR.Close();
												
				Cmd.Dispose();
				Cursor.Current = Cursors.Default;
				return strReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return strReturnValue;
			}
		}

        /// <summary>
        /// Returns the AmtAllowed value for a WIPANALYSIS code, or 0.0 when the code is missing,
        /// the value is NULL, or the query fails. A NULL value reads as an empty string through
        /// ToString and is skipped by the check below.
        /// </summary>
        public Double GetWIPLimit(string strWIPCode)
        {
            double dblReturnValue = 0.0;

            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "select AmtAllowed from wipanalysis where  Code = @Code";
            SqlCommand Cmd = new SqlCommand(strSQL, Connection);
            Cmd.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
            Cmd.Parameters["@Code"].Value = strWIPCode;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDR = null;
                objDR = Cmd.ExecuteReader();
                while (objDR.Read())
                {
                    if (objDR["AmtAllowed"].ToString() != "")
                    {
                        dblReturnValue = System.Convert.ToDouble(objDR["AmtAllowed"].ToString());
                    }
                }
                objDR.Close();

                Cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return dblReturnValue;
            }
            catch (SqlException SQLExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = SQLExc.Message;
                Connection.Close();
                Cmd.Dispose();
                return dblReturnValue;
            }
        }
        /// <summary>
        /// Sums the allocation AMOUNT of every WIP row in the batch that is an Expense main row
        /// (TRANSUBTYPE NULL or empty) with EXPENSETYPE equal to ExpType. Direct restricts rows to
        /// intStaff, and other types use STAFFID 0. For example, two WIP rows with allocations of
        /// 40, and of 60 and 25, give 125.
        /// </summary>
        public Double GetWIPAllocAmount(int intStaff, int intBatch, int intYear, string ExpType)
		{
			double  dblReturnValue = 0.0;

			Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            if (ExpType == "Direct")
            {
                strSQL = "SELECT  SUM (AMOUNT) AS ALLOCAMT FROM WIPALLOCATION WHERE WIPID IN (SELECT ID FROM WIP WHERE STAFFID = @STAFFID AND EXPENSETYPE = @EXPENSETYPE  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE  AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C')";
            }
            else
            {
                strSQL = "SELECT  SUM (AMOUNT) AS ALLOCAMT FROM WIPALLOCATION WHERE WIPID IN (SELECT ID FROM WIP WHERE STAFFID = 0 AND EXPENSETYPE = @EXPENSETYPE  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE  AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C')";

            }
           SqlCommand Cmd = new SqlCommand(strSQL, Connection);
            if (ExpType == "Direct")
            {
                Cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                Cmd.Parameters["@STAFFID"].Value = intStaff;
            }
            Cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
			Cmd.Parameters["@BATCHID"].Value = intBatch;
			Cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
			Cmd.Parameters["@YRPREFIX"].Value = intYear;
			Cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
			Cmd.Parameters["@TRANTYPE"].Value = "Expense";
            Cmd.Parameters.Add(new SqlParameter("@EXPENSETYPE", SqlDbType.VarChar));
            // ExpType does two jobs here: it picks the staff branch and it is the EXPENSETYPE
            // filter value, so a "Direct" call matches only rows whose EXPENSETYPE is 'Direct'.
            Cmd.Parameters["@EXPENSETYPE"].Value = ExpType;
            try
			{
				if(Connection.State == ConnectionState.Closed) 
				{
					Connection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				// SUM without GROUP BY always returns exactly one row. When no allocation matches,
				// its value is NULL, which ToString turns into "" and the check below maps to 0.
				while(objDR.Read()) 
				{
					if(objDR["ALLOCAMT"].ToString() == "") 
					{
						dblReturnValue = 0;
					}
					else 
					{
						dblReturnValue = System.Convert.ToDouble(objDR["ALLOCAMT"].ToString());
					}
                }
				objDR.Close();											
				Cmd.Dispose();
				Cursor.Current = Cursors.Default;
				return dblReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return dblReturnValue;
			}
		}

		/// <summary>
		/// Totals the allocations of one WIP row by its id. The NULL-to-0 handling is the same as
		/// in the batch overload, so a row with no allocations gives 0.
		/// </summary>
		public Double GetWIPAllocAmount(int intWIPID)
		{
			double  dblReturnValue = 0.0;
			
			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "SELECT  SUM (AMOUNT) AS ALLOCAMT FROM WIPALLOCATION WHERE WIPID = @ID ";
			SqlCommand Cmd = new SqlCommand(strSQL, Connection);
			Cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			Cmd.Parameters["@ID"].Value = intWIPID;
			try
			{
				if(Connection.State == ConnectionState.Closed) 
				{
					Connection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				while(objDR.Read()) 
				{
					if(objDR["ALLOCAMT"].ToString() == "") 
					{
						dblReturnValue = 0;
					}
					else 
					{
						dblReturnValue = System.Convert.ToDouble(objDR["ALLOCAMT"].ToString());
					}
				}
				objDR.Close();											
				Cmd.Dispose();
				Cursor.Current = Cursors.Default;
				return dblReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return dblReturnValue;
			}
		}

        /// <summary>
        /// Returns LINKEDOUTLAYREFID from the batch's Expense row whose TRANSUBTYPE is 'Linked'. It
        /// returns 0 when no such row exists, the column is NULL, or the query fails. With several
        /// linked rows the last one read wins, and the query has no ORDER BY to fix which one that
        /// is.
        /// </summary>
        public int GetLinkedID(int intStaff, int intBatch, int intYear, string ExpType)
		{
			int intReturnValue = 0;
			
			Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            if (ExpType == "Direct")
            {
                strSQL = "SELECT  LINKEDOUTLAYREFID FROM WIP WHERE STAFFID = @STAFFID  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE and TRANSUBTYPE = 'Linked' AND YEARFLAG = 'C'";
            }
            else
            {
                strSQL = "SELECT  LINKEDOUTLAYREFID FROM WIP WHERE STAFFID = 0  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE and TRANSUBTYPE = 'Linked' AND YEARFLAG = 'C'";

            }
            SqlCommand Cmd = new SqlCommand(strSQL, Connection);
            if (ExpType == "Direct")
            {
                Cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                Cmd.Parameters["@STAFFID"].Value = intStaff;
            }
            Cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
			Cmd.Parameters["@BATCHID"].Value = intBatch;
			Cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
			Cmd.Parameters["@YRPREFIX"].Value = intYear;
			Cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
			Cmd.Parameters["@TRANTYPE"].Value = "Expense";
			try
			{
				if(Connection.State == ConnectionState.Closed) 
				{
					Connection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				while(objDR.Read()) 
				{
					if(objDR["LINKEDOUTLAYREFID"].ToString() == "") 
					{
						intReturnValue = 0;
					}
					else 
					{
						// The value is parsed from its text form with Convert.ToInt32, using the
						// same empty-string test for NULL as the allocation methods.
						intReturnValue = System.Convert.ToInt32(objDR["LINKEDOUTLAYREFID"].ToString());
					}
				}
				objDR.Close();											
				Cmd.Dispose();
				Cursor.Current = Cursors.Default;
				return intReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return intReturnValue;
			}
		}

		/// <summary>
		/// Returns LINKEDOUTLAYREFID for a single WIP row by id. It returns 0 when the row is
		/// missing or the value is NULL.
		/// </summary>
		public int GetLinkedID(int intWIPID)
		{
			int intReturnValue = 0;
			
			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "SELECT LINKEDOUTLAYREFID FROM WIP WHERE ID = @ID ";
			SqlCommand Cmd = new SqlCommand(strSQL, Connection);
			Cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			Cmd.Parameters["@ID"].Value = intWIPID;
			try
			{
				if(Connection.State == ConnectionState.Closed) 
				{
					Connection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				while(objDR.Read()) 
				{
					if(objDR["LINKEDOUTLAYREFID"].ToString() == "") 
					{
						intReturnValue = 0;
					}
					else 
					{
						intReturnValue = System.Convert.ToInt32(objDR["LINKEDOUTLAYREFID"].ToString());
					}
				}
				objDR.Close();											
				Cmd.Dispose();
				Cursor.Current = Cursors.Default;
				return intReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return intReturnValue;
			}
		}

        /// <summary>
        /// Copies the header values dtPostDate, strRefNo, strChequeNo and dblCheckTotal onto every
        /// main row (TRANSUBTYPE NULL or empty) of the batch. It also stamps LastChangedBy with
        /// intLogonUser and LastChangedOn with the current time, so those fields must be set before
        /// the call. Runs in its own transaction and returns true after the commit. On SqlException
        /// it rolls back, saves the message and returns false.
        /// </summary>
        public bool UpdateHeader(int intStaff, int intBatch, int intYear, string ExpType)
        {
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            if (ExpType == "Direct")
            {
                strSQL = "UPDATE WIP SET PostDate = @PostDate, RefNo = @RefNo, ChequeNo = @ChequeNo, CheckTotal = @CheckTotal, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
                " WHERE  BATCHID = @BATCHID AND STAFFID = @STAFFID " +
                " AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE " +
                " AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
            }
            else
            {
                strSQL = "UPDATE WIP SET PostDate = @PostDate, RefNo = @RefNo, ChequeNo = @ChequeNo, CheckTotal = @CheckTotal, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
                " WHERE  BATCHID = @BATCHID AND STAFFID = 0  " +
                " AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE " +
                " AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";


            }
            // Declared outside the try so that the catch and finally blocks can roll back and
            // dispose whatever was created before a failure.
            SqlCommand Cmd = null;
            SqlTransaction tr = null;

            try
            {

                Cmd = new SqlCommand();
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                // BeginTransaction needs an open connection, so it has to come after the Open
                // above.
                tr = Connection.BeginTransaction();

                Cmd.Connection = Connection;
                // SqlClient refuses to run a command on a connection with a pending local
                // transaction unless the command's Transaction property is set, so this assignment
                // is required.
                Cmd.Transaction = tr;

                Cmd.CommandText = strSQL;
                Cmd.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                Cmd.Parameters["@PostDate"].Value = dtPostDate;
                Cmd.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                Cmd.Parameters["@RefNo"].Value = strRefNo;
                Cmd.Parameters.Add(new SqlParameter("@ChequeNo", SqlDbType.VarChar));
                Cmd.Parameters["@ChequeNo"].Value = strChequeNo;
                Cmd.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                Cmd.Parameters["@CheckTotal"].Value = dblCheckTotal;
                if (ExpType == "Direct")
                {
                    Cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                    Cmd.Parameters["@STAFFID"].Value = intStaff;
                }
                Cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
                Cmd.Parameters["@BATCHID"].Value = intBatch;
                Cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
                Cmd.Parameters["@YRPREFIX"].Value = intYear;
                Cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                Cmd.Parameters["@TRANTYPE"].Value = "Expense";
                Cmd.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                // LastChangedBy is sent as VarChar, filled from the intLogonUser value.
                Cmd.Parameters["@LastChangedBy"].Value = intLogonUser;
                Cmd.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                // DateTime.Now is the client machine's local time, not the database server's
                // clock.
                Cmd.Parameters["@LastChangedOn"].Value = System.DateTime.Now;

                Cmd.ExecuteNonQuery();
                tr.Commit();
                Cmd.Dispose();
                Connection.Close();
                return true;

            }
            catch (SqlException SQLExc)
            {
                // tr is still null if the failure happened before BeginTransaction, for example
                // when Open itself failed.
                if (tr != null)
                {
                    tr.Rollback();
                }
                Connection.Close();
                Cmd.Dispose();
                if (tr != null)
                {
                    tr.Dispose();
                }
                Cursor.Current = Cursors.Default;
                strErrMsg = SQLExc.Message;
                return false;
            }
            finally
            {
                // The finally block runs after both the successful return and the catch, so the
                // connection is closed whenever this method exits.
                Connection.Close();
                Cmd.Dispose();
                if (tr != null)
                {
                    tr.Dispose();
                }
                Cursor.Current = Cursors.Default;
            }



        }

        /// <summary>
        /// First calls GetPassed, outside the transaction, then writes its result into HeaderPassed
        /// on every main row of the batch. HeaderPassed therefore becomes "No" if any row in scope
        /// is unpassed, and "Yes" otherwise or when GetPassed hit a database error. GetPassed looks
        /// at all Expense rows whatever their TRANSUBTYPE, while this update only changes rows
        /// whose TRANSUBTYPE is NULL or empty.
        /// </summary>
        public bool UpdatePassed(int intStaff, int intBatch, int intYear, string ExpType)
        {
            // This call must come before the transaction starts. GetPassed leaves the connection
            // open on success, so the Open below is usually skipped; after an error it has closed
            // the connection, and it is reopened below.
            string strPassedStatus = GetPassed(intStaff, intBatch, intYear, ExpType);

            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            if (ExpType == "Direct")
            {
                strSQL = "UPDATE WIP SET HeaderPassed = @HeaderPassed  " +
                " WHERE  BATCHID = @BATCHID AND STAFFID = @STAFFID " +
                " AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE" +
                " AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
            }
            else
            {
                strSQL = "UPDATE WIP SET HeaderPassed = @HeaderPassed  " +
                " WHERE  BATCHID = @BATCHID AND STAFFID = 0  " +
                " AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE" +
                " AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
            }
            
            SqlCommand Cmd = null;
            SqlTransaction tr = null;

            try
            {

                Cmd = new SqlCommand();
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                tr = Connection.BeginTransaction();

                Cmd.Connection = Connection;
                Cmd.Transaction = tr;

                Cmd.CommandText = strSQL;
                if (ExpType == "Direct")
                {
                    Cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                    Cmd.Parameters["@STAFFID"].Value = intStaff;
                }
                Cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
                Cmd.Parameters["@BATCHID"].Value = intBatch;
                Cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
                Cmd.Parameters["@YRPREFIX"].Value = intYear;
                Cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                Cmd.Parameters["@TRANTYPE"].Value = "Expense";
                Cmd.Parameters.Add(new SqlParameter("@HeaderPassed", SqlDbType.VarChar));
                // Stores the literal "Yes" or "No" string that GetPassed returned.
                Cmd.Parameters["@HeaderPassed"].Value = strPassedStatus;

                Cmd.ExecuteNonQuery();
                tr.Commit();
                Cmd.Dispose();
                Connection.Close();
                return true;

            }
            catch (SqlException SQLExc)
            {
                if (tr != null)
                {
                    tr.Rollback();
                }
                Connection.Close();
                Cmd.Dispose();
                if (tr != null)
                {
                    tr.Dispose();
                }
                Cursor.Current = Cursors.Default;
                strErrMsg = SQLExc.Message;
                return false;
            }
            finally
            {
                Connection.Close();
                Cmd.Dispose();
                if (tr != null)
                {
                    tr.Dispose();
                }
                Cursor.Current = Cursors.Default;
            }



        }

		/// <summary>
		/// Reads PASSED for the row whose id is the instance field intID, so intID must be set
		/// first. It uses BrowseConnection rather than Connection. Returns the raw column text, or
		/// "" when the row is missing, the value is NULL, or the query fails.
		/// </summary>
		public string GetPass()
		{
			string strReturnValue = "";
			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "SELECT PASSED FROM WIP WHERE ID = @ID ";
			SqlCommand Cmd = new SqlCommand(strSQL, BrowseConnection);
			Cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			Cmd.Parameters["@ID"].Value = intID;
			try
			{
				if(BrowseConnection.State == ConnectionState.Closed) 
				{
					BrowseConnection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				while(objDR.Read()) 
				{
					strReturnValue = objDR["PASSED"].ToString();
				}
				objDR.Close();											
				Cmd.Dispose();
				Cursor.Current = Cursors.Default;
				return strReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return "";
			}
		}

        /// <summary>
        /// Builds a VAT label for an outlay-type analysis code: the VAT code, a space, the rate in
        /// "n" format and a percent sign. Under an en-US culture, code S with rate 20 gives "S
        /// 20.00%". Returns "" when no outlay row matches or its VatCode is empty.
        /// </summary>
        public string GetVATDesc(string strWIPCode)
		{
            string strReturnValue = "";

			Cursor.Current = Cursors.WaitCursor;
            string strSQL = "select code, VatCode, VatRate from wipanalysis where  type = 'outlay' and Code = @Code";
			SqlCommand Cmd = new SqlCommand(strSQL, Connection);
			Cmd.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
			Cmd.Parameters["@Code"].Value = strWIPCode;
			try
			{
				if(Connection.State == ConnectionState.Closed) 
				{
					Connection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				while(objDR.Read()) 
                {
                    // Rows with an empty VatCode add nothing, so an earlier row's label, or the
                    // empty default, is kept.
                    if (objDR["VATCode"].ToString() != "")
                    {
                        strReturnValue = objDR["VATCode"].ToString() + " " + System.Convert.ToDouble(objDR["VATRate"]).ToString("n") + "%";
                    }
				}
				objDR.Close();											
				Cursor.Current = Cursors.Default;
				return strReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return strReturnValue;
			}
		}


        /// <summary>
        /// Returns the highest BATCHID when boolMax is true, otherwise the lowest, among
        /// current-year Expense rows of the given expense type. Both branches use the alias
        /// MAXBATCH so they can share the reading code below. With no matching rows the aggregate
        /// is NULL and 0 is returned, and 0 is also returned on SqlException.
        /// </summary>
        public int GetMinMaxBatchNumber(int intYear, bool boolMax, string ExpenseType)
		{
			int intReturnValue = 0;
			Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            if (boolMax)
            {
                strSQL = "SELECT MAX(BATCHID) AS MAXBATCH FROM WIP WHERE TRANTYPE = 'Expense' AND EXPENSETYPE = @EXPENSETYPE ";
            }
            else
            {
                strSQL = "SELECT MIN(BATCHID) AS MAXBATCH FROM WIP WHERE TRANTYPE = 'Expense' AND EXPENSETYPE = @EXPENSETYPE ";


            }
            // The leading space keeps this clause apart from the trailing text of either branch
            // above.
            strSQL += " AND YEARFLAG = 'C'";

			SqlCommand Cmd = new SqlCommand(strSQL, Connection);
            Cmd.Parameters.Add(new SqlParameter("@EXPENSETYPE", SqlDbType.VarChar));
            Cmd.Parameters["@EXPENSETYPE"].Value = ExpenseType;
            try
			{
				if(Connection.State == ConnectionState.Closed) 
				{
					Connection.Open();
				}
				SqlDataReader objDR = null;
				objDR = Cmd.ExecuteReader();
				while(objDR.Read()) 
				{
					// A NULL aggregate reads as an empty string, so 0 here means that no batch of
					// this type exists in the current year.
					if(objDR["MAXBATCH"].ToString() == "") intReturnValue = 0;
					else intReturnValue = System.Convert.ToInt32(objDR["MAXBATCH"]);
				}
				objDR.Close();											
				Cmd.Dispose();
				Cursor.Current = Cursors.Default;
				return intReturnValue;
			}
			catch(SqlException SQLExc) 
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLExc.Message;
				Connection.Close();
				Cmd.Dispose();
				return 0;
			}
		}

		#endregion
	}
}

/*
 * Reads and updates the WIP, JOB, CLIENT, STAFF and WIPANALYSIS tables through the class's shared
 * Connection to support expense entry: it toggles a WIP row's Passed flag, looks up default job
 * and WIP codes, validates codes, builds the expense batch grid, and finds batch and year numbers.
 * Every method opens the connection only when it is closed, and most show a wait cursor while they
 * work. Every method but FetchGridData catches SqlException, stores the message in strErrMsg,
 * closes the connection and returns a neutral value (false, "", 0 or -1) instead of throwing. On
 * success most methods leave the connection open. UpdatePass is the only writer and keeps its
 * balance calls and its UPDATE in one transaction, and the staff, year and type overload of
 * GetMaxBatch relies on GetMaxYear to choose the year.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

    namespace VelroZo
    {
    public partial class Expense
    {
        /// <summary>
        /// Sets the Passed flag of WIP row intID to 'Yes' or 'No' according to PassWIP and stamps
        /// intLogonUser and the current time. It returns true after a commit, or false with
        /// strErrMsg set after a SqlException. The balance helpers and the UPDATE share one command
        /// and one transaction, so a SQL failure in any of them rolls back all of them.
        /// </summary>
        public bool UpdatePass(int intID, bool PassWIP)
        {
            string strSQL ="";
            // The old state is read before the transaction opens, and its only use is to decide
            // whether the first group of balance calls runs.
            string strOldPass = GetPass();
            // update WIP#
            if (PassWIP)
            {
                strSQL = "UPDATE WIP SET Passed = 'Yes', LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
                         " WHERE ID = @ID";
            }
            else
            {
                strSQL = "UPDATE WIP SET Passed = 'No', LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
                         " WHERE ID = @ID";
            }
            // set SQL Command for the new transaction
            SqlCommand cmd = null;
            SqlTransaction trans = null;
            try
            {
                cmd = new SqlCommand(strSQL, Connection);
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                // Everything from here to Commit runs under this transaction. The helper calls
                // receive cmd, so they use its connection and transaction.
                trans = Connection.BeginTransaction();
                cmd.Transaction = trans;
                //UPDATE WIP BALANCE FOR CLIENT AND JOB AND WIP ANALYSIS
                if (strOldPass == "Yes")
                {
                    // Runs only when the stored state was already "Yes". These calls receive the
                    // row ID and true, and they run before the Passed flag is rewritten.
                    Functions.UpdateClientWIPBalance(cmd, intID, true);
                    Functions.UpdateJobWIPBalance(cmd, intID, true);
                    Functions.UpdateWIPAnalBalance(cmd, intID, true);
                }
                // Clearing the parameters and resetting CommandText makes the UPDATE run exactly
                // as built above, whatever the helper calls left on the shared command.
                cmd.Parameters.Clear();
                cmd.CommandText = strSQL;
                cmd.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@LastChangedBy"].Value = intLogonUser;
                cmd.Parameters["@LastChangedOn"].Value = DateTime.Now;
                cmd.Parameters["@ID"].Value = intID;
                cmd.ExecuteNonQuery();
                
                //DRClient = intClientID  DRJob  = intJobID  CRWIPID = intWIPCRID   DRWIPID intWIPDrID
                if (strPassed == "Yes")
                {
                    // This tests the class field strPassed, not the PassWIP argument, so this
                    // second group of balance calls depends on object state that this method does
                    // not assign. The client, job, WIP IDs and amount also come from fields.
                    Functions.UpdateClientWIPBalance(cmd, intClientID, dblNetAmount);
                    Functions.UpdateJobWIPBalance(cmd, intJobID, dblNetAmount);
                    // The debit and credit IDs get the amount in opposite slots. For example, with
                    // dblNetAmount 50 the call for intWIPDrID passes (0, 50) and the call for
                    // intWIPCrID passes (50, 0).
                    Functions.UpdateWIPAnalBalance(cmd, intWIPDrID, 0, dblNetAmount);
                    Functions.UpdateWIPAnalBalance(cmd, intWIPCrID, dblNetAmount, 0);
                }
                
                cmd.Dispose();
                // Commit is the last step. If any earlier call throws a SqlException, the catch
                // rolls the whole transaction back instead.
                trans.Commit();
            }
            catch (SqlException ex)
            {
                // trans is still null when the failure came before BeginTransaction, for example
                // in Connection.Open, and in that case there is nothing to roll back.
                if (trans != null) trans.Rollback();
                Connection.Close();
                cmd.Dispose();
                if (trans != null) trans.Dispose();
                strErrMsg = ex.Message;
                return false;
            }
            finally
            {
                // The finally block also runs after the catch's return and when any other
                // exception escapes, so the connection is closed on every exit from this method.
                Connection.Close();
                cmd.Dispose();
                if (trans != null) trans.Dispose();
            }

            // Reached only after Commit has succeeded.
            return true;
        }


        /// <summary>
        /// Returns the job code only when the client has exactly one job. With no job, with two or
        /// more jobs, or after a SqlException it returns "", so a caller can tell a lookup failure
        /// from "no default" only through strErrMsg.
        /// </summary>
        public string GetDefaultJobCode(int intClient)
        {
            string strJobCode = "";
            Cursor.Current = Cursors.WaitCursor;

            // The WHERE on C.ID discards the outer join's unmatched rows, so only jobs whose
            // CLIENTID equals intClient come back.
            string strSQL = "select J.CODE AS JOBCODE FROM JOB J LEFT OUTER JOIN CLIENT C ON " +
                            " J.CLIENTID = C.ID " +
            " WHERE C.ID = @ID";
            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = intClient;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                int intRecCount = 0;
                // Every row overwrites strJobCode and increments the count. For example, a client
                // with jobs A and B ends with a count of 2, and the method returns "" even though
                // strJobCode holds B.
                while (dr.Read())
                {
                    strJobCode = dr["JOBCODE"].ToString();
                    intRecCount++;
                }
                dr.Close();
                Cursor.Current = Cursors.Default;

                if (intRecCount == 1)
                    return strJobCode;
                else
                    return "";
                
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                // Closing the connection here means the next call on this object reopens it
                // through its Closed-state check.
                Connection.Close();
                cmd.Dispose();
                return "";
            }
        }

        /// <summary>
        /// Returns the WIP analysis code that the staff member's DEFWIPID points to. It returns ""
        /// when the staff ID is unknown, when no WIP analysis row matches, or when the query fails.
        /// </summary>
        public string GetDefaultWIPCode(int intStaff)
        {
            string strWIPCode = "";
            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "SELECT W.CODE AS WIPCODE FROM WIPANALYSIS W, STAFF S WHERE S.DEFWIPID = W.ID AND S.ID = @ID";
            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = intStaff;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                // If several rows come back, the last one read wins.
                while (dr.Read())
                {
                    strWIPCode = dr["WIPCODE"].ToString();
                }
                dr.Close();
                Cursor.Current = Cursors.Default;
                return strWIPCode;

            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return "";
            }
        }



        /// <summary>
        /// Returns true when a job with code strJob belongs to the client with code strClient,
        /// joined through J.ClientID = C.ID. It returns false when nothing matches or when a
        /// SqlException occurs.
        /// </summary>
        public bool IsJobforClient(string strClient, string strJob)
        {
            bool boolYes = false;
            Cursor.Current = Cursors.WaitCursor;


            string strSQL = "select J.ID from job J, Client C where " +
                            " C.CODE = @Client and J.code = @Job " +
                            " and J.ClientID = C.ID";

            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@Client", SqlDbType.VarChar));
            cmd.Parameters["@Client"].Value = strClient;
            cmd.Parameters.Add(new SqlParameter("@Job", SqlDbType.VarChar));
            cmd.Parameters["@Job"].Value = strJob;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                // The loop only detects whether at least one row exists. The number of matching
                // rows does not change the result.
                while (dr.Read())
                {
                    boolYes = true;
                }
                dr.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return boolYes;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Checks that strWIPCode is an Outlay or Mileage analysis code for the requested charge
        /// type. With boolChargeable true, the chargeable column must be 'Chargeable' or 'Both';
        /// with false, it must be 'Non-Chargeable' or 'Both'. A 'Both' code therefore passes either
        /// way.
        /// </summary>
        public bool IsWIPOutlayOrMileage(string strWIPCode, bool boolChargeable)
        {
            bool boolYes = false;
            Cursor.Current = Cursors.WaitCursor;

            string strSQL;

            if (boolChargeable)
            {
                strSQL = "select code from wipanalysis where  type in ('outlay','Mileage') and chargeable in ('Chargeable','Both') and Code = @Code";
            }
            else
            {
               strSQL = "select code from wipanalysis where  type in ('outlay','Mileage') and chargeable in ('Non-Chargeable','Both') and Code = @Code";
            }
            
            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
            cmd.Parameters["@Code"].Value = strWIPCode;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    boolYes = true;
                }
                dr.Close();
                Cursor.Current = Cursors.Default;
                return boolYes;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns true when the WIP analysis code has type 'Outlay'. Unlike IsWIPOutlayOrMileage,
        /// it does not accept Mileage and ignores the chargeable column.
        /// </summary>
        public bool IsWIPOutlay(string strWIPCode)
        {
            bool boolYes = false;
            Cursor.Current = Cursors.WaitCursor;


            string strSQL = "SELECT CODE FROM WIPANALYSIS WHERE TYPE = 'Outlay' AND CODE = @CODE";
                    
            
            SqlCommand cmd= new SqlCommand(strSQL,Connection);
            cmd.Parameters.Add(new SqlParameter("@CODE", SqlDbType.VarChar));
            cmd.Parameters["@CODE"].Value = strWIPCode;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    boolYes = true;
                }
                dr.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return boolYes;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Makes the same Outlay test as the code-based overload, but finds the row by its ID
        /// instead of its code.
        /// </summary>
        public bool IsWIPOutlay(int intWIPID)
        {
            bool boolYes = false;
            Cursor.Current = Cursors.WaitCursor;


            string strSQL = "SELECT CODE FROM WIPANALYSIS WHERE TYPE = 'Outlay' AND ID = @ID";

            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = intWIPID;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    boolYes = true;
                }
                dr.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return boolYes;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return false;
            }
        }



        /// <summary>
        /// Builds the table behind the expense batch grid, with one row per group of 'Expense' WIP
        /// rows and the gross cost summed as TOTAL. ExpenseType "All" skips the type filter,
        /// "Indirect" drops both the staff filter and the STAFFID column, and any other value
        /// filters by staff and type. strFilterOption "C" keeps YEARFLAG 'C', "P" keeps 'L', and
        /// any other value keeps every year flag.
        /// </summary>
        public DataTable FetchGridData(int intStaff, string ExpenseType)
        {
            DataTable dt = new DataTable();
            // The column order here must match the positional arguments of the dt.Rows.Add calls
            // at the end of the loop.
            dt.Columns.Add("STAFFID", Type.GetType("System.Int32"));
            dt.Columns.Add("CREATEDBY", Type.GetType("System.Int32"));
            dt.Columns.Add("YRPREFIX", Type.GetType("System.Int32"));
            dt.Columns.Add("BATCHID", Type.GetType("System.Int32"));
            dt.Columns.Add("TIMEDATE", Type.GetType("System.DateTime"));
            dt.Columns.Add("BATCHNO", Type.GetType("System.String"));
            dt.Columns.Add("REFNO", Type.GetType("System.String"));
            dt.Columns.Add("TOTAL", Type.GetType("System.Double"));
            dt.Columns.Add("PASSED", Type.GetType("System.String"));
            dt.Columns.Add("EXPENSETYPE", Type.GetType("System.String"));
            dt.Columns.Add("TRANSUBTYPE", Type.GetType("System.String"));
            dt.Columns.Add("LINKED", Type.GetType("System.String"));
            dt.Columns.Add("HEADERPASSED", Type.GetType("System.String"));
            dt.Columns.Add("YEARFLAG", Type.GetType("System.String"));

            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";

            //ExpenseType =All, Indirect, Direct

            if (ExpenseType == "All")
            {
                strSQL = "SELECT STAFFID, YRPREFIX, BATCHID , HEADERPASSED, POSTDATE, EXPENSETYPE, BATCHNO,";
                strSQL = strSQL + "REFNO ,TRANSUBTYPE, YEARFLAG, BATCHDATE, SUM(COSTGROSSAMOUNT) AS TOTAL " +
                    "FROM WIP WHERE ";
                // Inside the "All" branch ExpenseType is "All", so this test is always true there
                // and the staff filter is always applied.
                if (ExpenseType != "Indirect")
                {
                    strSQL = strSQL + " (STAFFID = @ID) AND ";
                }
                      strSQL = strSQL + "TRANTYPE='Expense' ";

                if (strFilterOption == "C") strSQL = strSQL + "AND YEARFLAG = 'C' ";
                if (strFilterOption == "P") strSQL = strSQL + "AND YEARFLAG = 'L'";

                strSQL = strSQL +  "GROUP BY STAFFID, YRPREFIX, BATCHID, HEADERPASSED, POSTDATE, EXPENSETYPE, BATCHNO, REFNO, TRANSUBTYPE, YEARFLAG, BATCHDATE " +
                          "ORDER BY STAFFID, YRPREFIX, BATCHID";
            }
            else
            {
                if (ExpenseType != "Indirect")
                {
                    strSQL = "SELECT STAFFID, YRPREFIX, BATCHID , HEADERPASSED, POSTDATE, EXPENSETYPE, BATCHNO,";
                    strSQL = strSQL + "REFNO ,TRANSUBTYPE, YEARFLAG, BATCHDATE, SUM(COSTGROSSAMOUNT) AS TOTAL " +
                        "FROM WIP WHERE ";
                }
                else
                {
                    // Indirect rows are grouped without STAFFID, so rows from different staff with
                    // the same year, batch and other grouped values merge into one total.
                    strSQL = "SELECT YRPREFIX, BATCHID , HEADERPASSED, POSTDATE, EXPENSETYPE, BATCHNO,";
                    strSQL = strSQL + "REFNO ,TRANSUBTYPE, YEARFLAG, BATCHDATE, SUM(COSTGROSSAMOUNT) AS TOTAL " +
                        "FROM WIP WHERE ";
                }
                
                if (ExpenseType != "Indirect")
                {
                    strSQL = strSQL + " (STAFFID = @ID) AND ";
                }
                strSQL = strSQL +  "TRANTYPE='Expense' AND EXPENSETYPE = @EXPENSETYPE ";
                if (strFilterOption == "C") strSQL = strSQL + "AND YEARFLAG = 'C' ";
                if (strFilterOption == "P") strSQL = strSQL + "AND YEARFLAG = 'L'";
                if (ExpenseType != "Indirect")
                {
                    strSQL = strSQL + "GROUP BY STAFFID, YRPREFIX, BATCHID, HEADERPASSED, POSTDATE, EXPENSETYPE, BATCHNO, REFNO, TRANSUBTYPE, YEARFLAG, BATCHDATE " +
                          "ORDER BY STAFFID, YRPREFIX, BATCHID";
                }
                else
                {
                    strSQL = strSQL + "GROUP BY YRPREFIX, BATCHID, HEADERPASSED, POSTDATE, EXPENSETYPE, BATCHNO, REFNO, TRANSUBTYPE, YEARFLAG, BATCHDATE " +
                          "ORDER BY YRPREFIX, BATCHID";
                }
            }

            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            // Allows up to 300 seconds for the grouping query instead of the default command
            // timeout.
            cmd.CommandTimeout = 300;//5mins
            // Parameters are added only for placeholders that appear in the text: the "All" query
            // has no @EXPENSETYPE, and the "Indirect" query has no @ID.
            if (ExpenseType != "All")
            {
                cmd.Parameters.Add(new SqlParameter("@EXPENSETYPE", SqlDbType.VarChar));
                cmd.Parameters["@EXPENSETYPE"].Value = ExpenseType;
            }
            if (ExpenseType != "Indirect")
            {
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@ID"].Value = intStaff;
            }
               
            

            if (Connection.State == ConnectionState.Closed)
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
            }

            SqlDataReader dr = null;
            // No try/catch surrounds this read, so a SqlException propagates to the caller and
            // strErrMsg is not set.
            dr = cmd.ExecuteReader();

            // dtXPost is declared outside the loop and reassigned only when POSTDATE is non-empty.
            // A row with an empty POSTDATE therefore keeps the previous row's value, or
            // DateTime.MinValue if it is the first row.
            DateTime dtXPost = Convert.ToDateTime(null);
            string strPassed = "";
            string strLinked = "";
            
            while (dr.Read())
            {
                if (dr["POSTDATE"].ToString().Length>0)
                    dtXPost = Convert.ToDateTime(dr["POSTDATE"].ToString());

                // A blank header flag shows as "No". A linked row, meaning one with a non-empty
                // TRANSUBTYPE, shows Linked "Yes" and Passed "N/A" whatever its header flag says.
                strPassed = dr["HEADERPASSED"].ToString().Trim();
                if (strPassed == "")
                    strPassed = "No";

                if (dr["TRANSUBTYPE"].ToString() == "")
                {
                    strLinked = "No";
                }
                else
                {
                    strLinked = "Yes";
                    strPassed = "N/A"; 
                }
                
                string strBatchNo="";
                strBatchNo = dr["BATCHNO"].ToString();
                strBatchNo = strBatchNo.Trim();
                DateTime dtBdate = Convert.ToDateTime(null);

                if (dr["BATCHDATE"].ToString().Length > 0)
                    dtBdate = Convert.ToDateTime(dr["BATCHDATE"].ToString());

                

                string strBatchCode = "";

                if (ExpenseType != "Indirect")
                {
                    // Padding with 13 spaces makes Substring(0, 13) safe for short values. For
                    // example, "B12" becomes 16 characters, and its first 13 are "B12" plus ten
                    // spaces, which is not "Linked Outlay".
                    string strLinkCon = dr["BATCHNO"].ToString() + "             ";
                    
                    // Batches whose number starts with "Linked Outlay" skip SetBatchDate and keep
                    // BATCHNO untrimmed.
                    if (strLinkCon.Substring(0,13) != "Linked Outlay")
                    {
                        // SetBatchDate fills, for strBatchType, the batch start and end dates used
                        // just below. For example, a weekly batch shows as "12 [01/03/2021 -
                        // 07/03/2021]".
                        SetBatchDate(dr["BATCHNO"].ToString());

                        // strBatchType and the two batch dates are read only after SetBatchDate
                        // has run. Daily batches show just the start date, and batch types other
                        // than Week, Fortnight and Daily show the trimmed BATCHNO.
                        if (strBatchType == "Week" || strBatchType == "Fortnight")
                        {
                            strBatchCode = strBatchNo + " [" + dtBatchStartDate.ToString("dd/MM/yyyy") + " - " + dtBatchEndDate.ToString("dd/MM/yyyy") + "]";
                        }
                        else if (strBatchType == "Daily")
                        {
                            strBatchCode = dtBatchStartDate.ToString("dd/MM/yyyy");
                        }
                        else
                        {
                            strBatchCode = dr["BATCHNO"].ToString().Trim();
                        }
                    }
                    else
                        strBatchCode = dr["BATCHNO"].ToString();
                }
                else
                {
                    // Indirect batches never go through SetBatchDate and show only the trimmed
                    // batch number.
                    strBatchCode = strBatchNo;
                }

                // Only "Direct" rows carry the real STAFFID, while "All" and "Indirect" rows get
                // 0. CREATEDBY is 0 in both branches, and strPassed fills both the PASSED and
                // HEADERPASSED columns.
                if (ExpenseType == "Direct")
                {
                    dt.Rows.Add(System.Convert.ToInt32(dr["STAFFID"].ToString()),
                     0,
                     System.Convert.ToInt32(dr["YRPREFIX"].ToString()),
                     System.Convert.ToInt32(dr["BATCHID"].ToString()),
                                dtXPost,
                     strBatchCode,
                     dr["REFNO"].ToString(),
                     dr["TOTAL"].ToString(),
                     strPassed,
                     dr["EXPENSETYPE"].ToString(),
                     dr["TRANSUBTYPE"].ToString(),
                     strLinked,
                     strPassed,
                     dr["YEARFLAG"].ToString()
                     );
                }
                else
                {
                    dt.Rows.Add(0,
                     0,
                     System.Convert.ToInt32(dr["YRPREFIX"].ToString()),
                     System.Convert.ToInt32(dr["BATCHID"].ToString()),
                                dtXPost,
                     strBatchCode,
                     dr["REFNO"].ToString(),
                     dr["TOTAL"].ToString(),
                     strPassed,
                     dr["EXPENSETYPE"].ToString(),
                     dr["TRANSUBTYPE"].ToString(),
                     strLinked,
                      strPassed,
                     dr["YEARFLAG"].ToString()
                     );
                }

            }
            // The reader is closed, but the connection stays open for later calls on this object.
            dr.Close();
            Cursor.Current = Cursors.Default;
            return dt;
        }

   
        /// <summary>
        /// Returns the highest batch number among one staff member's unlinked, current-year Expense
        /// rows of the given expense type. It returns 0 when no row matches or the query fails.
        /// </summary>
        public int GetMaxBatch(int intStaff, int intYr, string ExpenseType)
        {
            int intBatch = 0;
            // For example, if the staff member's matching row with the highest ID has yrPrefix 7,
            // the search uses 7 even when intYr is 8. Only a staff member with no such row falls
            // back to intYr.
            int intWIPyr = GetMaxYear(intStaff);
            if (intWIPyr == 0)
                intWIPyr = intYr;
            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "";
            
                strSQL = "select Max(BatchID) as MAXBATCH from WIP " +
                    "Where StaffID = @StaffID and  yrPrefix = @yrPrefix " + 
                     "AND TRANTYPE = @TRANTYPE AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') " + 
                      "AND ExpenseType = @ExpenseType  AND YEARFLAG = 'C'";

          
            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            cmd.Parameters["@StaffID"].Value = intStaff;
            cmd.Parameters.Add(new SqlParameter("@yrPrefix", SqlDbType.Int));
            cmd.Parameters["@yrPrefix"].Value = intWIPyr;
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Expense";
            cmd.Parameters.Add(new SqlParameter("@ExpenseType", SqlDbType.VarChar));
            cmd.Parameters["@ExpenseType"].Value = ExpenseType;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                // MAX always returns one row. With no matching rows its value is NULL, which
                // ToString turns into "", so the method returns 0.
                while (dr.Read())
                {
                    if (dr["MAXBATCH"].ToString() == "")
                    {
                        intBatch = 0;
                    }
                    else
                    {
                        intBatch = System.Convert.ToInt32(dr["MAXBATCH"].ToString());
                    }
                }
                dr.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return intBatch;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return intBatch;
            }
        }


        /// <summary>
        /// Runs the same lookup as the staff overload but over every staff member and with no
        /// yrPrefix condition. It therefore returns the highest batch of any year among rows
        /// flagged 'C'.
        /// </summary>
        public int GetMaxBatch(string ExpenseType)
        {
            int intBatch = 0;
            
            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "";

            strSQL = "select Max(BatchID) as MAXBATCH from WIP " +
                 "Where  " +
               "TRANTYPE = @TRANTYPE AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') " +
                "AND ExpenseType = @ExpenseType  AND YEARFLAG = 'C'";


            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Expense";
            cmd.Parameters.Add(new SqlParameter("@ExpenseType", SqlDbType.VarChar));
            cmd.Parameters["@ExpenseType"].Value = ExpenseType;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    if (dr["MAXBATCH"].ToString() == "")
                    {
                        intBatch = 0;
                    }
                    else
                    {
                        intBatch = System.Convert.ToInt32(dr["MAXBATCH"].ToString());
                    }
                }
                dr.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return intBatch;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return intBatch;
            }
        }

        /// <summary>
        /// Returns the staff member's highest current-year Expense batch within the highest
        /// YRPREFIX found on any Expense row. Unlike the other overloads it also counts linked rows
        /// and leaves the cursor alone. It returns -1 instead of 0 when the query fails, which
        /// separates an error from "no batches".
        /// </summary>
        public int GetMaxBatch(int intStaff)
        {
            int intBatch = 0;

            // The subquery looks across all staff and all year flags. So if only other staff have
            // rows in the newest year, this staff member gets 0.
            string strSQL = "select Max(BatchID) as MAXBATCH from WIP Where StaffID = @StaffID " +
                     "AND TRANTYPE = @TRANTYPE  AND YEARFLAG = 'C' and YrPrefix IN(SELECT MAX(YRPREFIX) FROM WIP WHERE TRANTYPE=@TRANTYPE)";


            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            cmd.Parameters["@StaffID"].Value = intStaff;
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Expense";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    if (dr["MAXBATCH"].ToString() == "")
                    {
                        intBatch = 0;
                    }
                    else
                    {
                        intBatch = System.Convert.ToInt32(dr["MAXBATCH"].ToString());
                    }
                }
                dr.Close();
                cmd.Dispose();
                return intBatch;
            }
            catch (SqlException ex)
            {
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return -1;
            }
        }

        /// <summary>
        /// Returns the yrPrefix of the staff member's unlinked, current-year Expense row with the
        /// highest ID, which is not necessarily the highest yrPrefix. It returns 0 when no row
        /// matches or the query fails.
        /// </summary>
        public int GetMaxYear(int intStaff)
        {
            int intYr = 0;
            Cursor.Current = Cursors.WaitCursor;

            // When no row matches, the subquery yields NULL and the outer query returns no rows.
            // The loop then never runs and 0 is returned.
            string strSQL = "select yrPrefix from wip where id = (select max(ID) from wip where StaffID = @StaffID " +
             "AND TRANTYPE = @TRANTYPE  AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C')";


            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            cmd.Parameters["@StaffID"].Value = intStaff;
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Expense";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // A matching row whose yrPrefix is NULL also gives 0, the same result as no
                    // row at all.
                    if (dr["yrPrefix"].ToString() == "")
                    {
                        intYr = 0;
                    }
                    else
                    {
                        intYr = System.Convert.ToInt32(dr["yrPrefix"].ToString());
                    }
                }
                dr.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return intYr;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return intYr;
            }
        }

        /// <summary>
        /// Works like the staff overload, but takes the highest-ID unlinked, current-year Expense
        /// row across every staff member.
        /// </summary>
        public int GetMaxYear()
        {
            int intYr = 0;
            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "select yrPrefix from wip where id = (select max(ID) from wip where TRANTYPE = @TRANTYPE  " +
                "AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C')";


            SqlCommand cmd = new SqlCommand(strSQL, Connection);
           
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Expense";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    if (dr["yrPrefix"].ToString() == "")
                    {
                        intYr = 0;
                    }
                    else
                    {
                        intYr = System.Convert.ToInt32(dr["yrPrefix"].ToString());
                    }
                }
                dr.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return intYr;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return intYr;
            }
        }



        /// <summary>
        /// Returns true when at least one unlinked, current-year Expense row has the given year,
        /// batch number and expense type. For "Direct" the row must also belong to intStaff. For
        /// any other type intStaff is ignored, and only rows stored with STAFFID 0 count.
        /// </summary>
        public bool IsBatchExist(int intStaff, int intYr, int intBatch, string ExpenseType)
        {
            bool boolRtn = false;

            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "";

                if (ExpenseType == "Direct")
                {
                    strSQL = "select ID from WIP " +
                        "Where StaffID = @StaffID and  yrPrefix = @yrPrefix and BatchID = @BatchID " +
                         "AND TRANTYPE = @TRANTYPE AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C' " +
                         "and ExpenseType = @ExpenseType";
                }
                else
                {
                    strSQL = "select ID from WIP " +
                       "Where STAFFID = 0   and  yrPrefix = @yrPrefix and BatchID = @BatchID " +
                        "AND TRANTYPE = @TRANTYPE AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C' " +
                        "and ExpenseType = @ExpenseType";
                }


            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            // @StaffID is added only for "Direct", because the other query has the literal 0 in
            // its place.
            if (ExpenseType == "Direct")
            {
                cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                cmd.Parameters["@StaffID"].Value = intStaff;
            }
            cmd.Parameters.Add(new SqlParameter("@yrPrefix", SqlDbType.Int));
            cmd.Parameters["@yrPrefix"].Value = intYr;
            cmd.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
            cmd.Parameters["@BatchID"].Value = intBatch;
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Expense";
            cmd.Parameters.Add(new SqlParameter("@ExpenseType", SqlDbType.VarChar));
            cmd.Parameters["@ExpenseType"].Value = ExpenseType;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                // One matching row is enough. The number of rows does not change the result.
                while (dr.Read())
                {
                    boolRtn = true;
                }
                dr.Close();
                Cursor.Current = Cursors.Default;
                return boolRtn;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                //Trap SQL Exceptions
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return false;
            }
        }



    }//expense
    }

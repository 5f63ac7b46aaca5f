/*
 * Reads VAT settings, the next transaction number and billing data from SQL Server for a recurring
 * bill, keeping results in fields shared by the rest of the class. GetDefaultVAT and
 * SetVATCodeRate fill VATID, VATCode and VATRate, and GetTranID stores its result in intTranID,
 * which FetchNominalAnalysisData then uses as its query key. The four Fetch methods share
 * objSQlComm and sqlConn: when boolInTran is false each builds its own command and closes the
 * connection when done, otherwise it reuses the existing command and leaves the connection open.
 * Each Fetch method copies the reader into a DataTable with a fixed column order, and on
 * SqlException stores the text in ErrorMsg and returns null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class RecurringBill
    {
        // Get VAT Code from Client
        public int GetDefaultVAT(string ClientJobType)
        {
            // The wait cursor is set back to the default just before the successful return.
            Cursor.Current = Cursors.WaitCursor;
            int intTempVATID = 0;
            string strTempVATCode = "";
            double dblTempVATRate = 0;
            string strSQL = "";
            // Clearing the VAT fields first lets the later VATID <= 0 test detect that the job
            // query was skipped or found no row.
            VATID = 0;
            VATCode = "";
            VATRate = 0;
            // The client row is joined to VATRATE through its VATID, so a client whose VATID
            // matches no rate gives no rows and the temporaries stay 0, "" and 0.
            strSQL = "SELECT C.VATID, VR.CODE, VR.RATE FROM CLIENT C, VATRATE VR WHERE VR.ID=C.VATID AND C.ID=@ID";

            SqlCommand objSQLComm = new SqlCommand(strSQL, Connection);
            // The shared Connection is opened only if closed, and this method does not close it
            // afterwards.
            if (Connection.State == ConnectionState.Closed)
                Connection.Open();
            objSQLComm = new SqlCommand(strSQL, Connection);
            try
            {
                SqlDataReader objDataReader = null;
                objSQLComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQLComm.Parameters["@ID"].Value = ClientID;
                objDataReader = objSQLComm.ExecuteReader();
                VATID = 0;
                // If several rows come back, the values of the last row read are kept.
                while (objDataReader.Read())
                {
                    intTempVATID = int.Parse(objDataReader["VATID"].ToString());
                    strTempVATCode = objDataReader["CODE"].ToString().Trim();
                    dblTempVATRate = double.Parse(objDataReader["RATE"].ToString().Trim());
                }
                objDataReader.Close();

                // Only the exact, case-sensitive value "Job" triggers the job-level lookup; any
                // other value goes straight to the client rate.
                if (ClientJobType == "Job")
                {
                    // Get the VAT Code from the Job
                    strSQL = "SELECT J.VATID, VR.CODE, VR.RATE FROM JOB J, VATRATE VR WHERE VR.ID=J.VATID AND J.CLIENTID=@CLIENTID AND J.ID=@JOBID";
                    // The same command object is reused, so its parameters are cleared before the
                    // job query's two are added.
                    objSQLComm.CommandText = strSQL;
                    objSQLComm.Parameters.Clear();
                    objSQLComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                    objSQLComm.Parameters["@CLIENTID"].Value = ClientID;
                    objSQLComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    objSQLComm.Parameters["@JOBID"].Value = JobID;
                    objDataReader = objSQLComm.ExecuteReader();
                    while (objDataReader.Read())
                    {
                        VATID = int.Parse(objDataReader["VATID"].ToString());
                        VATCode = objDataReader["CODE"].ToString().Trim();
                        VATRate = double.Parse(objDataReader["RATE"].ToString().Trim());
                    }
                    objDataReader.Close();
                }
                // Fallback to the client rate when the job lookup was skipped, found no row or
                // gave a non-positive VATID. Example: client VATID 2, code S, rate 20 and no job
                // row gives VATID 2, VATCode S, VATRate 20 and returns 2.
                if (VATID <= 0)
                {
                    //take the ClientVATID and set to the JobVATID
                    VATID = intTempVATID;
                    VATCode = strTempVATCode;
                    VATRate = dblTempVATRate;
                }

                Cursor.Current = Cursors.Default;
                objSQLComm.Dispose();
                // The chosen ID is returned and is also left in VATID alongside its code and rate.
                return VATID;
            }
            catch (SqlException err)
            {
                // On a SqlException the full exception text goes to ErrorMsg and 0 is returned,
                // the same value returned for a client with no matching VAT rate.
                ErrorMsg = err.ToString();
                objSQLComm.Dispose();
                return 0;
            }
        }

        public void SetVATCodeRate()
        {
            // Returns the VAT Code and VAT Rate from VAT Rates Table
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            // Looks up the code and rate for whatever value VATID already holds, so VATID must be
            // set first, for example by GetDefaultVAT.
            strSQL += "SELECT CODE AS VATCODE, RATE AS VATRATE FROM VATRATE WHERE ID=@ID";

            // A separate connection built from the shared Connection's connection string leaves
            // the shared connection's state untouched; it is closed in the finally block.
            SqlConnection conn = new SqlConnection(Connection.ConnectionString);
            if (conn.State == ConnectionState.Closed)
                conn.Open();
            SqlCommand objSQLComm = new SqlCommand(strSQL, conn);
            try
            {
                SqlDataReader objDataReader = null;
                objSQLComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQLComm.Parameters["@ID"].Value = VATID;
                objDataReader = objSQLComm.ExecuteReader();
                // VATID keeps the ID looked up; if no row is found, VATCode and VATRate keep
                // their previous values.
                while (objDataReader.Read())
                {
                    VATCode = objDataReader["VATCODE"].ToString().Trim();
                    // double.Parse reads the rate's text with the current culture's number format.
                    VATRate = double.Parse(objDataReader["VATRATE"].ToString());
                }
                objDataReader.Close();

                Cursor.Current = Cursors.Default;
                objSQLComm.Dispose();
                conn.Close();
            }
            catch (SqlException err)
            {
                // After an error the VAT fields keep whatever values they held before or were
                // partly set to.
                ErrorMsg = err.ToString();
                objSQLComm.Dispose();
            }
            finally
            {
                // Runs on every path; calling Close on an already closed SqlConnection does
                // nothing further, so the earlier Close on success is harmless.
                conn.Close();
            }
        }

        public int GetTranID()
        {
            // Generates the next Free TranID

            int intTempCounter = 0;
            // The next number is the highest TRANID among Sales Invoice rows in RECURRINGJOURNAL
            // plus one. Example: a highest TRANID of 41 gives 42, and no matching rows gives 1.
            string stringSQL =
                "SELECT MAX(TRANID) AS MAXID FROM RECURRINGJOURNAL WHERE ";
            stringSQL += "TRANTYPE = 'Sales Invoice'";
            SqlConnection conn = new SqlConnection(Connection.ConnectionString);
            if (conn.State == ConnectionState.Closed)
                conn.Open();
            SqlCommand objCommand = new SqlCommand(stringSQL, conn);
            try
            {
                SqlDataReader sqlDataReaderThis = null;
                sqlDataReaderThis = objCommand.ExecuteReader();
                while (sqlDataReaderThis.Read())
                {
                    // MAX always returns one row, and its value is DBNull when no rows match,
                    // which is counted as 0.
                    if (sqlDataReaderThis["MAXID"] == System.DBNull.Value)
                        intTempCounter = 0;
                    else
                        intTempCounter = Int32.Parse(sqlDataReaderThis["MAXID"].ToString());
                }
                sqlDataReaderThis.Close();
                intTempCounter += 1;
                // The new number is also kept in intTranID, the field FetchNominalAnalysisData
                // binds as @TranID.
                intTranID = intTempCounter;
                objCommand.Dispose();
                conn.Close();
                return intTempCounter;
            }
            catch
            {
                // The bare catch returns 0 for any exception without setting ErrorMsg, and
                // intTranID keeps its previous value.
                objCommand.Dispose();
                return 0;
            }
        }

        // Fetch Amount to be Billed
        public DataTable FetchJobData()
        {
            string strSQL;
            SqlDataReader objDataReader = null;
            DataTable objTable = null;
            // Every return path of this method restores the default cursor.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Open local SQLComm if it requires it
                if (boolInTran == false)
                {
                    objSQlComm = new SqlCommand();
                    objSQlComm.Connection = sqlConn;
                }
                objTable = new DataTable();
                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();
                strSQL = "";
                // Gives one row per recurring WIP line of the journal, with the sum of
                // NETAMOUNT-ALLOCAMOUNT over matching WIP for the same client and job. Example:
                // net 300 with 100 allocated plus net 50 with none allocated gives UNALLOCAMOUNT
                // 250.
                strSQL += "SELECT RW.CLIENTID, RW.JOBID, RW.NETAMOUNT,";
                strSQL += "\tSUM(W.NETAMOUNT-W.ALLOCAMOUNT) AS UNALLOCAMOUNT ";
                strSQL += "FROM RECURRINGWIP RW LEFT OUTER JOIN WIP W ";
                strSQL += "ON (RW.CLIENTID=W.CLIENTID AND W.JOBID=RW.JOBID AND ";
                // AND binds tighter than OR, so a WIP row matches when it is passed Time or
                // Expense, or when it is any Journal, and in either case it must also share the
                // client and job.
                strSQL += "((W.TRANTYPE IN ('Time', 'Expense')) AND (W.PASSED = 'Yes') OR (W.TRANTYPE = 'Journal'))) ";
                // The LEFT OUTER JOIN keeps recurring lines that have no matching WIP, and for
                // those the SUM is NULL.
                strSQL += "WHERE RW.JOURNALID=@JOURNALID ";
                strSQL += "GROUP BY RW.CLIENTID, RW.JOBID, RW.NETAMOUNT ";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                // intID, a field of the class, picks which recurring journal's lines are read.
                objSQlComm.Parameters["@JOURNALID"].Value = intID;
                objSQlComm.CommandText = strSQL;
                objDataReader = objSQlComm.ExecuteReader();
                // Create DataTable
                objTable.Columns.Add("CLIENTID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("NETAMOUNT", System.Type.GetType("System.Double"));
                objTable.Columns.Add("UNALLOCAMOUNT", System.Type.GetType("System.Double"));
                objTable.Columns.Add("ACTUALNETAMOUNT", System.Type.GetType("System.Double"));
                double dblUnalloc = 0;
                while (objDataReader.Read())
                {
                    // A NULL sum, meaning no matching WIP, is stored as 0.
                    if (objDataReader["UNALLOCAMOUNT"] == System.DBNull.Value)
                        dblUnalloc = 0;
                    else
                        dblUnalloc = Convert.ToDouble(objDataReader["UNALLOCAMOUNT"]);
                    // ACTUALNETAMOUNT is always 0 here; this method never fills it in.
                    objTable.Rows.Add(new object[] 
                    { 
                        Convert.ToInt32(objDataReader["CLIENTID"]), // ClientID = 0
                        Convert.ToInt32(objDataReader["JOBID"]), // JobID = 1
                        Convert.ToDouble(objDataReader["NETAMOUNT"]), // Net = 2
                        dblUnalloc, // Unalloc = 3
                        0 // ActualNetAmount = 4
                    });
                }
                objDataReader.Close();
                // Close local SQLComm if it was created
                if (boolInTran == false)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return objTable;
            }
            catch (SqlException err)
            {
                ErrorMsg = err.ToString();
                if (objDataReader != null)
                    objDataReader.Close();
                if (boolInTran == false)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally { }
        }

        // Fetch WIP for the associated Bill
        public DataTable FetchWIPJobData(int intJournalID)
        {
            string strSQL;

            SqlDataReader objDataReader = null;
            DataTable objTable = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Open local SQLComm if it requires it
                if (boolInTran == false)
                {
                    objSQlComm = new SqlCommand();
                    objSQlComm.Connection = sqlConn;
                }
                objTable = new DataTable();
                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();
                //Assign Bill SQL Query string to our String SQLStatement variable
                strSQL = "SELECT JOBID,CONVNETAMOUNT,CONVVATAMOUNT FROM WIP Where TranSubType=@TranSubType and JOURNALID=@JOURNALID ";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                // The subtype filter is a fixed text value sent as a VarChar parameter.
                objSQlComm.Parameters["@TranSubType"].Value = "Bills Raised";
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSQlComm.Parameters["@JOURNALID"].Value = intJournalID;
                objSQlComm.CommandText = strSQL;
                objDataReader = objSQlComm.ExecuteReader();
                // Create DataTable
                objTable.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("CONVNETAMOUNT", System.Type.GetType("System.Double"));
                objTable.Columns.Add("CONVVATAMOUNT", System.Type.GetType("System.Double"));
                while (objDataReader.Read())
                {
                    objTable.Rows.Add(new object[] 
                    { 
                        Convert.ToInt32(objDataReader["JOBID"]), // JobID = 0
                        Convert.ToDouble(objDataReader["CONVNETAMOUNT"]), // CONVNETAMOUNT = 1
                        Convert.ToDouble(objDataReader["CONVVATAMOUNT"]) // CONVVATAMOUNT = 2
                    });
                }
                objDataReader.Close();

                // Close local SQLComm if it was created
                if (boolInTran == false)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return objTable;
            }
            catch (SqlException err)
            {
                // Returns null on a SqlException, so callers must check for null before using the
                // table.
                ErrorMsg = err.ToString();
                if (objDataReader != null)
                    objDataReader.Close();
                if (boolInTran == false)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally { }
        }

        // Fetch WIP Allocation Data
        public DataTable FetchWIPAllocationData(int CID, int JID)
        {
            // Retrieves all the WIP that has not been allocated to a
            // Sales Invoice for the passed Client JOB.

            string strSQL;

            SqlDataReader objDataReader = null;
            DataTable objTable = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Open local SQLComm if it requires it
                if (boolInTran == false)
                {
                    objSQlComm = new SqlCommand();
                    objSQlComm.Connection = sqlConn;
                }
                objTable = new DataTable();

                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();
                strSQL = "";
                // Lists open WIP for one client and job: passed Time or Expense entries and all
                // Journal entries. Unlike FetchJobData, the open amount here is
                // GROSSAMOUNT-ALLOCAMOUNT, not the net amount.
                strSQL += "SELECT ID, JOURNALID, CLIENTID, JOBID, STAFFID,";
                strSQL += "TRANTYPE, TRANDATE, WIPDRID, WIPCRID,";
                strSQL += "(GROSSAMOUNT-ALLOCAMOUNT) AS UNALLOCAMOUNT FROM WIP ";
                strSQL += "WHERE ((TRANTYPE IN ('Time', 'Expense')) AND (PASSED = 'Yes') OR (TRANTYPE = 'Journal')) ";
                // Rows whose gross amount is fully allocated are left out; non-zero remainders are
                // kept whether positive or negative.
                strSQL += "AND (GROSSAMOUNT-ALLOCAMOUNT)<>0 ";
                strSQL += "AND CLIENTID=@CLIENTID AND JOBID=@JOBID ";
                // Ordering by TRANDATE and then ID gives a repeatable oldest-first order even when
                // several rows share a date.
                strSQL += "ORDER BY TRANDATE,ID";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters["@CLIENTID"].Value = CID;
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters["@JOBID"].Value = JID;
                objSQlComm.CommandText = strSQL;
                objDataReader = objSQlComm.ExecuteReader();

                // Create DataTable
                objTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("JOURNALID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("CLIENTID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("STAFFID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
                objTable.Columns.Add("TRANDATE", System.Type.GetType("System.DateTime"));
                objTable.Columns.Add("WIPDRID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("WIPCRID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("UNALLOCAMOUNT", System.Type.GetType("System.Double"));
                double dblUnalloc = 0;
                while (objDataReader.Read())
                {
                    // A NULL remainder, possible when either amount is NULL, is stored as 0.
                    if (objDataReader["UNALLOCAMOUNT"] == System.DBNull.Value)
                        dblUnalloc = 0;
                    else
                        dblUnalloc = Convert.ToDouble(objDataReader["UNALLOCAMOUNT"]);
                    objTable.Rows.Add(new object[] 
                    { 
                        Convert.ToInt32(objDataReader["ID"]), // ID = 0
                        Convert.ToInt32(objDataReader["JOURNALID"]), // JOURNALID = 1
                        Convert.ToInt32(objDataReader["CLIENTID"]), // CLIENTID = 2
                        Convert.ToInt32(objDataReader["JOBID"]), // JOBID = 3
                        Convert.ToInt32(objDataReader["STAFFID"]), // STAFFID = 4
                        Convert.ToString(objDataReader["TRANTYPE"]), // TRANTYPE = 5
                        Convert.ToDateTime(objDataReader["TRANDATE"]), // TRANDATE = 6
                        Convert.ToInt32(objDataReader["WIPDRID"]), // DRID = 7
                        Convert.ToInt32(objDataReader["WIPCRID"]), // CRID = 8
                        dblUnalloc //= 9
                    });
                }
                objDataReader.Close();

                // Close local SQLComm if it was created
                if (boolInTran == false)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return objTable;
            }
            catch (SqlException err)
            {
                // ErrorMsg holds the full exception text, and the partly read table is discarded.
                ErrorMsg = err.ToString();
                if (objDataReader != null)
                    objDataReader.Close();
                if (boolInTran == false)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally { }
        }

        // Get the Nominal Analysis Entries for the Selected Bill
        public DataTable FetchNominalAnalysisData()
        {
            string strSQL;
            int intVATContID;

            SqlDataReader objDataReader = null;
            DataTable objTable = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Open local SQLComm if it requires it
                if (boolInTran == false)
                {
                    objSQlComm = new SqlCommand();
                    objSQlComm.Connection = sqlConn;
                }
                objTable = new DataTable();
                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();
                strSQL = "";
                // Reads the Analysis and Control lines of the Sales Invoice whose TranID is
                // intTranID. NominalAnalysis is left-joined to supply the nominal code.
                strSQL += "SELECT J.ID, J.NominalID, J.TranSubType, N.Code NominalCode, N.Description NominalDesc, ";
                strSQL += "J.Debit, J.Credit, J.VATID, J.VATCode, J.VATRate, J.NetAmount, J.VATAmount, ";
                strSQL += "J.GrossAmount, J.Narration, J.HeaderNarration, J.CostCentreID, J.VATRefID, RJ.NominalID VATContID ";
                strSQL += "FROM RecurringJournal J ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                // The self-join follows VATRefID to another RecurringJournal line and returns that
                // line's NominalID as VATContID.
                strSQL += "LEFT OUTER JOIN RecurringJournal RJ ON J.VATRefID = RJ.ID ";
                strSQL += "WHERE J.TranType = 'Sales Invoice' AND J.TranSubType IN('Analysis','Control') ";
                strSQL += "AND J.TranID = @TranID ";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                // Uses the intTranID field, which GetTranID also writes.
                objSQlComm.Parameters["@TranID"].Value = intTranID;
                objSQlComm.CommandText = strSQL;
                objDataReader = objSQlComm.ExecuteReader();

                // Create DataTable
                objTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("TranSubType", System.Type.GetType("System.String"));
                objTable.Columns.Add("VATRefID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("Debit", System.Type.GetType("System.Double"));
                objTable.Columns.Add("Credit", System.Type.GetType("System.Double"));
                objTable.Columns.Add("Net", System.Type.GetType("System.Double"));
                objTable.Columns.Add("VATID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("VATCode", System.Type.GetType("System.String"));
                objTable.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                objTable.Columns.Add("VATCodeRate", System.Type.GetType("System.String"));
                objTable.Columns.Add("VATAmt", System.Type.GetType("System.Double"));
                objTable.Columns.Add("Gross", System.Type.GetType("System.Double"));
                objTable.Columns.Add("VATContID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("NomID", System.Type.GetType("System.Int32"));
                objTable.Columns.Add("NomCode", System.Type.GetType("System.String"));
                objTable.Columns.Add("Narr", System.Type.GetType("System.String"));
                objTable.Columns.Add("HeaderNarration", System.Type.GetType("System.String"));
                objTable.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                while (objDataReader.Read())
                {
                    // VATContID is NULL when VATRefID points at no row, and it is stored as 0.
                    if (objDataReader["VATContID"] == System.DBNull.Value)
                        intVATContID = 0;
                    else
                        intVATContID = Convert.ToInt32(objDataReader["VATContID"]);
                    // VATCodeRate joins the code and the rate's string form, so code S with rate
                    // 20 shows as "S 20%". Convert.ToString turns a DBNull nominal code or
                    // narration into an empty string.
                    objTable.Rows.Add(new object[] 
                    { 
                        Convert.ToInt32(objDataReader["ID"]), // ID = 0
                        Convert.ToString(objDataReader["TranSubType"]), // TranSubType = 1
                        Convert.ToInt32(objDataReader["VATRefID"]), // VATRefID = 2
                        Convert.ToDouble(objDataReader["Debit"]), // Debit = 3
                        Convert.ToDouble(objDataReader["Credit"]), // Credit = 4
                        Convert.ToDouble(objDataReader["NetAmount"]), // Net = 5
                        Convert.ToInt32(objDataReader["VATID"]), // VATID = 6
                        Convert.ToString(objDataReader["VATCode"]), // VATCode = 7
                        Convert.ToDouble(objDataReader["VATRate"]), // VATRate = 8
                        Convert.ToString(objDataReader["VATCode"])+" "+Convert.ToString(objDataReader["VATRate"])+"%", // VATCodeRate = 9
                        Convert.ToDouble(objDataReader["VATAmount"]), // VATAmt = 10
                        Convert.ToDouble(objDataReader["GrossAmount"]), // Gross = 11
                        intVATContID, // VATContID = 12
                        Convert.ToInt32(objDataReader["NominalID"]), // NomID = 13
                        Convert.ToString(objDataReader["NominalCode"]), // NomCode = 14
                        Convert.ToString(objDataReader["Narration"]), // Narration = 15
                        objDataReader["HeaderNarration"].ToString(), // HeaderNarration = 16
                        Convert.ToInt32(objDataReader["CostCentreID"]) // CostCentre = 17
                    });
                }
                objDataReader.Close();

                // Close local SQLComm if it was created
                if (boolInTran == false)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return objTable;
            }
            catch (SqlException err)
            {
                // Error handling and cleanup follow the same pattern as the other Fetch methods.
                ErrorMsg = err.ToString();
                if (objDataReader != null)
                    objDataReader.Close();

                // Close local SQLComm if it was created
                if (boolInTran == false)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;
                return null;
            }
            finally { }
        }
    }
}

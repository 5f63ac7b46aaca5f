/*
 * Reads and adjusts the stored figures that a fees journal affects: client and job fee balances,
 * allocated and discount totals on Journal control rows, WIP allocated amounts, and an in-memory
 * table of per-cost-centre control totals. Most writers run on the shared Connection inside
 * SQLTran, and several of them add a difference (new minus previous) to a column rather than
 * setting it, so running one twice applies the change twice. Helpers that take the caller's
 * SqlCommand clear its parameters and replace its text, so the command's earlier setup is lost
 * after each call. Read helpers fall back to 0 or null on failure and record the message in
 * ErrorMsg or strErrMsg. Several writers also roll SQLTran back when a SqlException occurs, so a
 * false result from them leaves no open transaction for later steps.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class FeesJournal
    {
        /// <summary>
        /// Sums the gross of this journal's Master Control row per client and passes the negated
        /// total to ReverseClientFeesBalance, inside SQLTran.
        /// </summary>
        public void UpdateClientFeesBalance()
        {
            SqlCommand Comm = null;
            SqlDataReader Dr = null;

            try
            {
                String strSQL = "";

                // Under Currency Adjustment posting the Master Control row is looked up under that
                // transaction type; otherwise it is looked up under Fees Journal. The rest of the
                // method is the same for both.
                if (strFromPosting == "Currency Adjustment")
                {
                    strSQL = "Select CLIENTID, SUM(GROSSAMOUNT) AS GROSSAMT From	Journal Where TranType='Currency Adjustment' And ";
                    strSQL += "TranSubType='Master Control' And ID = @JournalID Group By CLIENTID";
                }
                else
                {
                    strSQL = "Select CLIENTID, SUM(GROSSAMOUNT) AS GROSSAMT From	Journal Where TranType='Fees Journal' And ";
                    strSQL += "TranSubType='Master Control' And ID = @JournalID Group By CLIENTID";
                }
                Comm = new SqlCommand(strSQL, Connection);
                Comm.Transaction = SQLTran;
                Comm.Parameters.Add(new SqlParameter("@JournalID", System.Data.SqlDbType.Int));
                Comm.Parameters["@JournalID"].Value = intID;

                Dr = Comm.ExecuteReader();
                double dblAmt = 0d;
                int intClientID = 0;
                // If several client groups come back, only the last row's client and amount are
                // kept. With no row at all, client 0 and amount 0 are passed on.
                while (Dr.Read())
                {
                    intClientID = int.Parse(Dr["CLIENTID"].ToString());
                    dblAmt = double.Parse(Dr["GROSSAMT"].ToString());
                }
                Dr.Close();
                Comm.Dispose();

                // The sign is flipped before the call. Example: a GROSSAMT of 250 is passed as
                // -250.
                ReverseClientFeesBalance(intClientID, 0 - dblAmt);

            }
            catch (Exception ex)
            {
                // Failures are not rethrown and do not roll back SQLTran. Only ErrorMsg records
                // them, so callers of this void method must check ErrorMsg to detect a failure.
                ErrorMsg = ex.ToString();
                if (Dr != null)
                    Dr.Close();
                Comm.Dispose();
            }
        }

        /// <summary>
        /// Mirrors UpdateClientFeesBalance at job level. It groups this journal's Master Control
        /// gross by JOBID and passes the negated sum to ReverseJobFeesBalance.
        /// </summary>
        public void UpdateJobFeesBalance()
        {
            SqlCommand Comm = null;
            SqlDataReader Dr = null;
            
            try
            {
                String strSQL = "";

                if (strFromPosting == "Currency Adjustment")
                {
                    strSQL = "Select JOBID, SUM(GROSSAMOUNT) AS GROSSAMT From Journal Where TranType='Currency Adjustment' And ";
                    strSQL += "TranSubType='Master Control' And ID = @JournalID Group By JOBID";
                }
                else
                {
                    strSQL = "Select JOBID, SUM(GROSSAMOUNT) AS GROSSAMT From Journal Where TranType='Fees Journal' And ";
                    strSQL += "TranSubType='Master Control' And ID = @JournalID Group By JOBID";
                }

                Comm = new SqlCommand(strSQL, Connection);
                Comm.Transaction = SQLTran;
                Comm.Parameters.Add(new SqlParameter("@JournalID", System.Data.SqlDbType.Int));
                Comm.Parameters["@JournalID"].Value = intID;

                Dr = Comm.ExecuteReader();
                int intJobID = 0;
                double dblGrossAmt = 0d;

                while (Dr.Read())
                {
                    intJobID = int.Parse(Dr["JOBID"].ToString());
                    dblGrossAmt = double.Parse(Dr["GROSSAMT"].ToString());
                }
                Dr.Close();
                Comm.Dispose();

                // Example: a GROSSAMT of 400 for job 12 becomes ReverseJobFeesBalance(12, -400).
                // With no matching row, job 0 and amount 0 are used.
                ReverseJobFeesBalance(intJobID, 0 - dblGrossAmt);

            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                if (Dr != null)
                    Dr.Close();
                Comm.Dispose();
            }
        }

        /// <summary>
        /// Reports whether any Fees Journal Master Control row under intTranID carries a nonzero
        /// ALLOCAMOUNT. In other words, it tells whether allocations have already been recorded
        /// against the master row.
        /// </summary>
        public bool IsBillAdjust()
        {
            bool bln = false;
            String strSQL = "";

            strSQL = "SELECT COUNT(ID) AS CNT FROM JOURNAL WHERE TRANTYPE='Fees Journal' AND TRANSUBTYPE='Master Control' ";
            strSQL += "AND TRANID = @TRANID AND ALLOCAMOUNT<>0";

            // The shared connection is opened if it is closed, and this query runs outside
            // SQLTran.
            if (this.Connection.State == System.Data.ConnectionState.Closed)
            {
                this.Connection.Open();
            }

            SqlCommand Comm = new SqlCommand(strSQL, Connection);
            SqlDataReader Dr = null;
            try
            {
                Comm.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
                Comm.Parameters["@TRANID"].Value = intTranID;

                Dr = Comm.ExecuteReader();
                while (Dr.Read())
                {
                    // COUNT returns one row, so the loop makes a single check. Any count above
                    // zero gives true.
                    if (Dr["CNT"] != System.DBNull.Value)
                    {
                        if (int.Parse(Dr["CNT"].ToString()) > 0)
                        {
                            bln = true;
                            break;
                        }
                    }
                }

                Dr.Close();
                Comm.Dispose();

                return bln;
            }
            catch (SqlException ex)
            {
                // On a SqlException the cursor is reset, ErrorMsg is set and false is returned, so
                // a failed query reads the same as "not adjusted".
                Cursor.Current = Cursors.Default;
                if (Dr != null)
                    Dr.Close();
                Comm.Dispose();

                ErrorMsg = ex.ToString(); 
                return false;
            }
        }

        /// <summary>
        /// Returns the first row's value of one column as an int, or 0 when there is no row. The
        /// query runs inside SQLTran.
        /// </summary>
        public int GetIntFieldValue(String strTableName, String strFieldName, String strCondition)
        {
            int intVal = 0;
            String strSQL;

            // The table, field and condition are joined verbatim, and the trimmed condition must
            // carry its own WHERE keyword. Example: ("JOURNAL", "TRANID", "WHERE ID=5") gives
            // "SELECT TRANID From JOURNAL WHERE ID=5".
            strSQL = "SELECT " + strFieldName + " From " + strTableName + " ";
            if (strCondition.Trim() != "")
            {
                strSQL += strCondition.Trim();
            }
            try
            {
                SqlCommand Comm = new SqlCommand(strSQL, Connection);
                Comm.Transaction = SQLTran;

                SqlDataReader Dr = null;
                Dr = Comm.ExecuteReader();
                if (Dr.Read())
                {
                    // The value is read back by strFieldName, so that name must match the column
                    // name the query returns.
                    intVal = System.Convert.ToInt32(Dr[strFieldName]);
                }

                Dr.Close();
                return intVal;
            }
            catch
            {
                // Any exception, including a NULL value that Convert.ToInt32 cannot convert,
                // yields 0. A failure therefore looks the same as a real zero or a missing row.
                return 0;
            }
        }

        /// <summary>
        /// Recomputes the allocated amount of each Fees Journal Control row under intTranID, per
        /// cost centre, from the WIP rows this journal raised as bills. It runs inside SQLTran.
        /// </summary>
        public void UpdateJournalAllocAmt()
        {
            SqlCommand Comm = new SqlCommand("", Connection);
            Comm.Transaction = SQLTran;
            Comm.Parameters.Clear();

            try
            {
                // Sums WIP AllocAmount per cost centre for this journal's Fees Journal / Bills
                // Raised rows. Example: two rows in cost centre 3 holding 40 and 60 give one row,
                // (3, 100).
                String strSQL = "select CostCentreID, sum(AllocAmount) as AllocAmount from WIP Where JournalID=@ID and TranType='Fees Journal' and TranSubType='Bills Raised' Group By CostCentreID";
                Comm.CommandText = strSQL;

                Comm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                Comm.Parameters["@ID"].Value = intID;

                SqlDataReader Dr = null;
                Dr = Comm.ExecuteReader();

                DataTable dt = new DataTable();
                dt.Columns.Add("COSTCENTREID", Type.GetType("System.String"));
                dt.Columns.Add("ALLOCAMOUNT", Type.GetType("System.Double"));

                // The totals are copied into a DataTable and the reader is closed first, because
                // the same command and connection are then reused for the updates.
                while (Dr.Read())
                {
                    dt.Rows.Add(Convert.ToInt32(Dr["COSTCENTREID"].ToString()), Convert.ToDouble(Dr["ALLOCAMOUNT"].ToString()));
                }
                Dr.Close();

                // This sets AllocAmount outright rather than adding to it. Control rows whose cost
                // centre has no WIP rows keep their old value.
                strSQL = "Update Journal Set AllocAmount=@AllocAmount Where CostCentreID=@CostCentreID and TranType='Fees Journal'";
                strSQL += "and TranSubType='Control' and TranID=@TranID";

                Comm.Parameters.Clear();
                Comm.CommandText = strSQL;
                // Parameters are rebuilt for each cost centre, so each update matches the Control
                // row of exactly that cost centre under the same TranID.
                foreach (DataRow Row in dt.Rows)
                {
                    Comm.Parameters.Clear();
                    Comm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    Comm.Parameters["@TranID"].Value = intTranID;

                    Comm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                    Comm.Parameters["@CostCentreID"].Value = Convert.ToDouble(Row["COSTCENTREID"].ToString());

                    Comm.Parameters.Add(new SqlParameter("@AllocAmount", System.Data.SqlDbType.Decimal));
                    Comm.Parameters["@AllocAmount"].Value = Convert.ToDouble(Row["ALLOCAMOUNT"].ToString());

                    Comm.ExecuteNonQuery();
                }

                dt.Dispose();

            }
            catch (SqlException ex)
            {
                // A SqlException rolls SQLTran back, and no error is returned because the method
                // is void. ErrorMsg is the only sign of the failure.
                ErrorMsg = ex.ToString(); SQLTran.Rollback();

                Comm.Dispose();
            }
        }

        /// <summary>
        /// Returns ID, type, subtype and ALLOCAMOUNT for every journal row under intTranID, outside
        /// SQLTran. It returns null on failure.
        /// </summary>
        public DataTable GetJournalAllocAmount()
        {
            String strSQL = "SELECT ID, TRANTYPE, TRANSUBTYPE, ALLOCAMOUNT FROM JOURNAL WHERE TRANID=@TRANID";

            if (this.Connection.State == System.Data.ConnectionState.Closed)
            {
                this.Connection.Open();
            }
            SqlCommand Comm = new SqlCommand(strSQL, Connection);
            Comm.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
            Comm.Parameters["@TRANID"].Value = intTranID;


            DataTable dt = new DataTable();

            dt.Columns.Add("ID", Type.GetType("System.Int32"));
            dt.Columns.Add("TRANTYPE", Type.GetType("System.String"));
            dt.Columns.Add("TRANSUBTYPE", Type.GetType("System.String"));
            dt.Columns.Add("ALLOCAMOUNT", Type.GetType("System.Decimal"));

            try
            {
                SqlDataReader Dr = null;
                Dr = Comm.ExecuteReader();
                while (Dr.Read())
                {
                    dt.Rows.Add(Dr["ID"], Dr["TRANTYPE"], Dr["TRANSUBTYPE"], Dr["ALLOCAMOUNT"]);
                }
                Dr.Close();

                Comm.Dispose(); Comm = null;
                // The shared connection is closed after the read even if it was open before the
                // call, so later callers may find it closed.
                this.Connection.Close();

                return dt;
            }
            catch
            {
                // Any exception returns null rather than an empty table, so callers must test for
                // null before reading rows.
                return null;
            }
        }

        /// <summary>
        /// For every allocation where the given record (intRecID) is the adjuster of a Bill or Fees
        /// Journal bill under the parent client, it pushes that allocation's amount plus discount
        /// into WIP, Journal and the Sales Invoice control row. It uses the caller's command
        /// throughout.
        /// </summary>
        public bool UpdateAllocationBalances(SqlCommand objSQlComm, int intRecID, int intRecClient)
        {
            bool bln = false;

            objSQlComm.Parameters.Clear();
            // ALLOCATION is inner-joined to WIP on document, client and job. Only allocations
            // whose document still has a Bills Raised WIP row under this parent client are
            // returned.
            String strSQL = "SELECT W.ID, A.DOCID AS JOURNALID, A.JOBID, A.DISCOUNT, A.AMOUNT AS THISALLOC " +
            "FROM WIP W, ALLOCATION A " +
            "WHERE A.ADJID = @FEESID AND A.DOCID = W.JOURNALID AND A.CLIENTID=W.CLIENTID AND A.JOBID=W.JOBID " +
            "AND W.TRANTYPE in('Bill','Fees Journal') AND W.TRANSUBTYPE='Bills Raised' " +
            "AND W.PARENTCLIENTID=@CLIENTID";

            objSQlComm.CommandText = strSQL;

            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = intRecClient;

            objSQlComm.Parameters.Add(new SqlParameter("@FEESID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@FEESID"].Value = intRecID;

            DataTable dt = new DataTable();
            dt.Columns.Add("ID", Type.GetType("System.Int32"));
            dt.Columns.Add("JOURNALID", Type.GetType("System.Int32"));
            dt.Columns.Add("JOBID", Type.GetType("System.Int32"));
            dt.Columns.Add("DISCOUNT", Type.GetType("System.Decimal"));
            dt.Columns.Add("THISALLOC", Type.GetType("System.Decimal"));

            try
            {
                if (this.Connection.State == System.Data.ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader Dr = null;
                Dr = objSQlComm.ExecuteReader();
                double dblThisAlloc = 0d, dblDiscount = 0d;

                // All rows are buffered before any update, because each update below reuses
                // objSQlComm and a reader cannot stay open on it.
                while (Dr.Read())
                {
                    dt.Rows.Add(Dr["ID"], Dr["JOURNALID"], Dr["JOBID"], Dr["DISCOUNT"], Dr["THISALLOC"]);
                }
                Dr.Close();

                foreach (DataRow Row in dt.Rows)
                {
                    dblThisAlloc = 0d; dblDiscount = 0d;

                    // Null DISCOUNT or THISALLOC values read as empty strings and count as zero.
                    if (Row["THISALLOC"].ToString() != "")
                        dblThisAlloc = Convert.ToDouble(Row["THISALLOC"].ToString());
                    if (Row["DISCOUNT"].ToString() != "")
                        dblDiscount = Convert.ToDouble(Row["DISCOUNT"].ToString());

                    // Each call passes amount plus discount as the current figure and zero as the
                    // previous one. For Journal, the discount is passed separately as well.
                    UpdateWIPAllocAmount(objSQlComm, dblDiscount + dblThisAlloc, 0d, Convert.ToInt32(Row["ID"]));
                    UpdateJournalAllocAmount(objSQlComm, Convert.ToInt32(Row["JOURNALID"].ToString()),
                        dblDiscount + dblThisAlloc, 0d, dblDiscount, 0d);

                    // The control row to update is found through the document's TRANID and the
                    // cost centre of its Bill WIP row. If either lookup fails it yields 0, and the
                    // update then matches no row.
                    int MasterID = GetMasterTranID(objSQlComm, Convert.ToInt32(Row["JOURNALID"].ToString()));
                    int WIPCostID = GetWIPCostCentre(objSQlComm, Convert.ToInt32(Row["JOURNALID"].ToString()), intRecClient, Convert.ToInt32(Row["JOBID"].ToString()), "Bill");

                    // Example: an allocation of 30 with a discount of 5 adds 35 to ALLOCAMOUNT and
                    // 5 to DISCAMOUNT on the Sales Invoice Control row.
                    UpdateInvoiceControl(objSQlComm, MasterID, WIPCostID, dblDiscount + dblThisAlloc, 0, dblDiscount, 0, "Sales Invoice");
                }
                // The caller's command is disposed here, on success and on failure alike.
                objSQlComm.Dispose();
                return bln;
            }
            catch
            {
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Adds the change in allocation and discount to the Control row that matches TranID, cost
        /// centre and the given transaction type. Repeated calls with the same figures accumulate.
        /// </summary>
        private bool UpdateInvoiceControl(SqlCommand objSQlComm, int TranID, int CostID, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, string AdjType)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                String strSQL = "UPDATE JOURNAL SET "
                + " ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, "
                + " DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT "
                + " WHERE TRANID = @TRANID AND COSTCENTREID = @COSTCENTREID AND TRANTYPE = @TRANTYPE AND TRANSUBTYPE = 'Control'";

                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));

                // Only the differences are written. Example: new 50 and previous 30 add 20 to
                // ALLOCAMOUNT; new 0 and previous 30 subtract 30.
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = dbldisc - dblPrevDisc;
                objSQlComm.Parameters["@TRANID"].Value = TranID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = CostID;
                objSQlComm.Parameters["@TRANTYPE"].Value = AdjType;

                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException ex)
            {
                // This path sets ErrorMsg and disposes the caller's command but leaves SQLTran
                // untouched, unlike UpdatePreviousReceiptControl.
                ErrorMsg = ex.ToString();

                objSQlComm.Dispose(); return false;
            }
        }


        /// <summary>
        /// Looks up the TRANID of the journal row whose ID is given, reusing the caller's command.
        /// It yields 0 when no row is found, when TRANID is null, or on a SqlException, whose
        /// message goes to strErrMsg.
        /// </summary>
        public int GetMasterTranID(SqlCommand objSQlComm, int MasterControlID)
        {
            objSQlComm.Parameters.Clear();
            int intRecID = 0;
            Cursor.Current = Cursors.WaitCursor;

            String strSQL = "SELECT  TRANID FROM JOURNAL WHERE ID=@ID ";
            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));

            objSQlComm.Parameters["@ID"].Value = MasterControlID;
            try
            {
                SqlDataReader Dr = null;
                Dr = objSQlComm.ExecuteReader();
                while (Dr.Read())
                {
                    // A null TRANID reads as an empty string and is mapped to 0 instead of failing
                    // conversion.
                    if (Dr["TRANID"].ToString() == "")
                    {
                        intRecID = 0;
                    }
                    else
                    {
                        intRecID = System.Convert.ToInt32(Dr["TRANID"].ToString());
                    }
                }
                Dr.Close();
                Cursor.Current = Cursors.Default;
                return intRecID;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                return intRecID;
            }

        }

        /// <summary>
        /// Returns the COSTCENTREID of the WIP row for a journal, client, job and transaction type,
        /// or 0 when none is found. It reuses the caller's command.
        /// </summary>
        public int GetWIPCostCentre(SqlCommand objSQlComm, int JID, int Client, int Job, String AdjType)
        {
            objSQlComm.Parameters.Clear();
            int intRecID = 0;
            Cursor.Current = Cursors.WaitCursor;
            String strSQL = "SELECT  COSTCENTREID FROM WIP WHERE JOURNALID=@JOURNALID AND CLIENTID = @CLIENTID AND JOBID = @JOBID AND TRANTYPE = @TRANTYPE ";
            // For Sales Credit Note and Bill types only, the search is narrowed to Bills Raised
            // rows. The clause and its parameter are added under the same test, so the two must
            // change together.
            if (AdjType == "Sales Credit Note" || AdjType == "Bill")
                strSQL += " AND TRANSUBTYPE = @TRANSUBTYPE";

            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@JOURNALID"].Value = JID;
            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = Client;
            objSQlComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@JOBID"].Value = Job;
            objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
            objSQlComm.Parameters["@TRANTYPE"].Value = AdjType;

            if (AdjType == "Sales Credit Note" || AdjType == "Bill")
            {
                objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
            }
            try
            {
                SqlDataReader Dr = null;
                Dr = objSQlComm.ExecuteReader();
                // If several WIP rows match, the last one read decides the cost centre.
                while (Dr.Read())
                {
                    if (Dr["COSTCENTREID"].ToString() == "")
                    {
                        intRecID = 0;
                    }
                    else
                    {
                        intRecID = System.Convert.ToInt32(Dr["COSTCENTREID"].ToString());
                    }
                }
                Dr.Close();
                Cursor.Current = Cursors.Default;
                return intRecID;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                return intRecID;
            }
        }

        /// <summary>
        /// Builds an empty table with nine columns, all typed as string, so values stored in it
        /// must be converted when read back.
        /// </summary>
        private DataTable GetResultTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("DOCID", Type.GetType("System.String"));
            dt.Columns.Add("ADJID", Type.GetType("System.String"));
            dt.Columns.Add("ALLOCATION", Type.GetType("System.String"));
            dt.Columns.Add("DISCOUNT", Type.GetType("System.String"));
            dt.Columns.Add("OLDALLOCATION", Type.GetType("System.String"));
            dt.Columns.Add("OLDDISCOUNT", Type.GetType("System.String"));
            dt.Columns.Add("WIPID", Type.GetType("System.String"));
            dt.Columns.Add("TRANTYPE", Type.GetType("System.String"));
            dt.Columns.Add("TRANDATE", Type.GetType("System.String"));
            return dt;
        }


        /// <summary>
        /// Lists the Fees Journal WIP balances still open for a client and job. This journal's own
        /// header allocation comes first, when positive, followed by other journals' WIP rows. It
        /// returns null on a SqlException.
        /// </summary>
        private DataTable FetchUnallocatedReceipts(SqlCommand Comm, int ClientID, int JOBID)
        {
            // The header figure is fetched before the caller's command is cleared and reused
            // below.
            double dblHeaderAmt = GetHeaderAllocation(ClientID, JOBID);

            Cursor.Current = Cursors.WaitCursor;
            DataTable dt = new DataTable();

            Comm.Parameters.Clear();
            // Only rows with gross above allocated qualify, and this journal's own WIP rows are
            // excluded by JOURNALID. Rows are ordered by ID, so older entries come first.
            String strSQL = "SELECT * FROM WIP "
                           + "WHERE (GROSSAMOUNT - ALLOCAMOUNT) > 0 "
                           + "AND TRANTYPE = 'Fees Journal' AND CLIENTID = @CLIENTID AND JOURNALID <> @JOURNALID AND JOBID = @JOBID ORDER BY ID";
            Comm.CommandText = strSQL;
            Comm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
            Comm.Parameters["@CLIENTID"].Value = ClientID;

            Comm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
            Comm.Parameters["@JOBID"].Value = JOBID;

            Comm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
            Comm.Parameters["@JOURNALID"].Value = intID;

            SqlDataReader Dr = null;
            try
            {
                Dr = Comm.ExecuteReader();
                dt.Columns.Add("JOURNALID", Type.GetType("System.String"));
                dt.Columns.Add("GROSSAMOUNT", Type.GetType("System.String"));
                dt.Columns.Add("LEFTAMOUNT", Type.GetType("System.String"));
                dt.Columns.Add("BALANCEAMOUNT", Type.GetType("System.String"));

                double dblBalAmount = 0;

                // The header row uses this journal's ID, a gross of 0, and the header amount as
                // both its left and balance figures.
                if (dblHeaderAmt > 0)
                {
                    dt.Rows.Add(intID, 0, dblHeaderAmt, dblHeaderAmt);
                }

                while (Dr.Read())
                {
                    // Left and balance both start as gross minus allocated. Example: gross 500
                    // with 120 allocated gives 380 in each column.
                    dblBalAmount = Convert.ToDouble(Dr["GROSSAMOUNT"].ToString()) - Convert.ToDouble(Dr["ALLOCAMOUNT"].ToString());
                    dt.Rows.Add(Dr["JOURNALID"].ToString(), Convert.ToDouble(Dr["GROSSAMOUNT"].ToString()), dblBalAmount, dblBalAmount);
                }
                Dr.Close();

                Cursor.Current = Cursors.Default;
                return dt;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                if (Dr != null)
                    Dr.Close();
                return null;
            }


        }


        /// <summary>
        /// Deletes the allocation between one document and one adjuster, narrowed further to a
        /// client and job. It uses the caller's command inside its transaction.
        /// </summary>
        private bool DeleteFromAllocation(SqlCommand objSQlComm, int intDocID, int intReceiptID, int Clientid, int Jobid)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                String strSQL = "DELETE FROM ALLOCATION "
                + "WHERE DOCID = @DOCID AND ADJID = @ADJID AND CLIENTID=@CLIENTID AND JOBID = @JOBID";

                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DOCID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", System.Data.SqlDbType.Int));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@ADJID"].Value = intReceiptID;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                // A SqlException rolls SQLTran back and disposes the caller's command, so later
                // steps in the same save cannot continue on it.
                ErrorMsg = ex.ToString(); SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }


        #region Costcentre Adjust
        /// <summary>
        /// Folds each row of dblJobDataTable into tblCostCentreControl, one entry per header cost
        /// centre, adding the job's header amount, discount and allocation.
        /// </summary>
        public void AdjustControlRecords()
        {
            // Without a cost-centre split nothing is accumulated here.
            if (CostCentreSplit == false) { return; }
            double dblJobAmount = 0d;
            int intPrevJob = -1;
            foreach (DataRow Row in dblJobDataTable.Rows)
            {
                double dblDiscount = 0d;
                double dblAlloc = 0d;

                int CliID = 0;
                int jobID = 0;
                int costID = 0;

                if (Row["CLIENTID"].ToString() != "")
                    CliID = Convert.ToInt32(Row["CLIENTID"]);

                if (Row["JOBID"].ToString() != "")
                    jobID = Convert.ToInt32(Row["JOBID"]);

                if (Row["DISCOUNT"].ToString() != "")
                    dblDiscount = Convert.ToDouble(Row["DISCOUNT"]);

                if (Row["THISALLOC"].ToString() != "")
                    dblAlloc = Convert.ToDouble(Row["THISALLOC"]);

                costID = this.GetHeaderCostCentre(CliID, jobID);

                // The header amount is added only when the job differs from the previous row's
                // job. Example: jobs 7, 7, 9 add 7's amount once and 9's once. If job 7 reappears
                // after 9, its amount is added again.
                if (intPrevJob != jobID)
                    dblJobAmount = this.GetHeaderAmount(CliID, jobID);
                else
                    dblJobAmount = 0;

                intPrevJob = jobID;

                // Rows with neither a header amount nor a positive allocation are skipped, even
                // when they carry a discount.
                if (dblJobAmount > 0 || dblAlloc > 0)
                {
                    // A negative index from GetDataIndex is treated as "no entry yet for this cost
                    // centre".
                    int intIndex = this.GetDataIndex(tblCostCentreControl, costID);

                    if (intIndex < 0)
                    {
                        // Values are added by position as cost centre, job, gross, discount and
                        // allocation, so they must follow tblCostCentreControl's column order.
                        tblCostCentreControl.Rows.Add(costID, jobID, dblJobAmount, dblDiscount, dblAlloc);
                    }
                    else
                    {
                        tblCostCentreControl.Rows[intIndex]["GROSS"] = Convert.ToDouble(tblCostCentreControl.Rows[intIndex]["GROSS"].ToString()) + dblJobAmount;
                        tblCostCentreControl.Rows[intIndex]["DISCOUNT"] = Convert.ToDouble(tblCostCentreControl.Rows[intIndex]["DISCOUNT"].ToString()) + dblDiscount;
                        tblCostCentreControl.Rows[intIndex]["ALLOCATION"] = Convert.ToDouble(tblCostCentreControl.Rows[intIndex]["ALLOCATION"].ToString()) + dblAlloc;
                        // Once an entry has received more than one contribution, its JOBID is set
                        // to 0.
                        tblCostCentreControl.Rows[intIndex]["JOBID"] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one allocation line to tblCostCentreControl. The caller supplies the previous job,
        /// so a job's header amount is counted only on the first line of a run of the same job.
        /// </summary>
        public void AdjustControlRecords(double dblDiscount, double dblAllocation, int intClient, int intJob, int intPrevJob)
        {
            int intCostID = 0;
            // Without a split, the journal's own intCostCentreID is used. With a split, the header
            // cost centre is used, falling back to intCostCentreID when the lookup gives 0.
            if (!(CostCentreSplit == true))
            {
                intCostID = intCostCentreID;
                if (intCostID == 0)
                    intCostID = intCostCentreID;
            }
            else
            {
                intCostID = this.GetHeaderCostCentre(intClient, intJob);
                if (intCostID == 0)
                    intCostID = intCostCentreID;
            }

            double dblJobAmount = 0d;
            // Example: intPrevJob 4 with intJob 5 adds job 5's header amount, while intPrevJob 5
            // with intJob 5 adds nothing for gross.
            if (intPrevJob != intJob)
                dblJobAmount = this.GetHeaderAmount(intClient, intJob);
            else
                dblJobAmount = 0;

            // Unlike the parameterless overload, a positive discount alone is enough to create or
            // update an entry.
            if (dblJobAmount > 0 || dblAllocation > 0 || dblDiscount > 0)
            {
                int intIndex = this.GetDataIndex(tblCostCentreControl, intCostID);
                if (intIndex < 0)
                {
                    tblCostCentreControl.Rows.Add(intCostID, intJob, dblJobAmount, dblDiscount, dblAllocation);
                }
                else
                {

                    tblCostCentreControl.Rows[intIndex]["GROSS"] = Convert.ToDouble(tblCostCentreControl.Rows[intIndex]["GROSS"].ToString()) + dblJobAmount;
                    tblCostCentreControl.Rows[intIndex]["DISCOUNT"] = Convert.ToDouble(tblCostCentreControl.Rows[intIndex]["DISCOUNT"].ToString()) + dblDiscount;
                    tblCostCentreControl.Rows[intIndex]["ALLOCATION"] = Convert.ToDouble(tblCostCentreControl.Rows[intIndex]["ALLOCATION"].ToString()) + dblAllocation;
                    tblCostCentreControl.Rows[intIndex]["JOBID"] = 0;

                }
            }

        }
        #endregion


        /// <summary>
        /// Adds an amount to ALLOCAMOUNT on the Fees Journal WIP row that has an empty TRANSUBTYPE
        /// for the given journal, client and job. The intWipRecID argument is matched against
        /// JOURNALID, and a negative amount reduces the total.
        /// </summary>
        private bool UpdateWIP(SqlCommand objSQlComm, 
            int intWipRecID, double dblAllocationAmt, int Clientid, int Jobid)
        {

            // A zero amount sends no statement and still reports success.
            if (dblAllocationAmt == 0)
            {
                return true;
            }

            objSQlComm.Parameters.Clear();
            try
            {
                // Only the row with TRANSUBTYPE '' is changed, so Bills Raised rows of the same
                // journal are not touched.
                String strSQL = "UPDATE WIP SET "
                + "ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT "
                + " WHERE TRANTYPE = 'Fees Journal' AND TRANSUBTYPE = ''  AND JOURNALID = @JOURNALID" +
                " AND CLIENTID = @CLIENTID AND JOBID = @JOBID";

                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));

                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@JOURNALID"].Value = intWipRecID;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                // A SqlException rolls SQLTran back and disposes the caller's command before
                // returning false.
                ErrorMsg = ex.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose(); return false;
            }
        }
        

        /// <summary>
        /// Same difference-based update as UpdateInvoiceControl, but with the transaction type
        /// fixed to Fees Journal. It also rolls SQLTran back on failure.
        /// </summary>
        private bool UpdatePreviousReceiptControl(SqlCommand objSQlComm,
               int TranID, int CostID, double dblAllocAmt,
               double dblPrevAllocAmt, double dbldisc, double dblPrevDisc)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                String strSQL = "UPDATE JOURNAL SET "
                + " ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, "
                + " DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT "
                + " WHERE TRANID = @TRANID AND COSTCENTREID = @COSTCENTREID AND TRANTYPE = 'Fees Journal' AND TRANSUBTYPE = 'Control'";

                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", System.Data.SqlDbType.Int));

                // Example: a previous allocation of 80 with discount 0 replaced by 60 with
                // discount 5 adds -20 to ALLOCAMOUNT and 5 to DISCAMOUNT.
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = dbldisc - dblPrevDisc;
                objSQlComm.Parameters["@TRANID"].Value = TranID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = CostID;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                SQLTran.Rollback();

                objSQlComm.Dispose(); return false;
            }
        }
    }
}

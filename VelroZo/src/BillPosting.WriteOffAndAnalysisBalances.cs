/*
 * Writes write-off postings into the WIP table and keeps the running debit and credit totals in
 * the WIPAnalysis and NominalAnalysis tables in step with posted transactions. Each database call
 * runs on the shared Connection and, apart from the WIP lookup at the end, inside the shared
 * SQLTran, which these methods never commit or roll back. When the write-off insert runs first it
 * fixes intBatchID and records WriteOffID, and the two-argument allocation insert then reuses that
 * batch. The balance updaters read the source rows, buffer them in a DataTable, then add each
 * amount, or subtract it when Reverse is set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace VelroZo
{
    public partial class BillPosting
    {
        #region "Bill Methods"
        /// <summary>
        /// Inserts one 'Write-Off' row into WIP for the current client and job, taking every value
        /// from class fields, and stores the new row's identity in WriteOffID. Returns true on
        /// success; on any exception it returns false with the message in strErrMsg and ErrorMsg.
        /// </summary>
        public bool InsertWriteOffData()
        {
            string strSQL;
            // Declared outside the try so the catch can close a reader left open by a failure.
            SqlDataReader DR = null;
            try
            {
                SqlCommand objCommand = null;

                strSQL = "";
                strSQL += "INSERT INTO WIP (TranDate, TranType, TranSubType, BatchID, RefNo, JournalID,ParentClientID, ClientID, JobID,CostCentreID, ";
                strSQL += "WIPDrID, WIPCrID, NetAmount, GrossAmount, CheckTotal, Narration,Passed,SignedOff, CreatedBy, CreatedOn) ";
                strSQL += "Values (@TranDate, @TranType, @TranSubType, @BatchID, @RefNo, @JournalID,@ParentClientID, @ClientID, @JobID,@CostCentreID, ";
                strSQL += "@WIPDrID, @WIPCrID, @NetAmount, @GrossAmount, @CheckTotal, @Narration,@Passed,@SignedOff, @CreatedBy, @CreatedOn) ";
                // Appended to the insert so the same round trip returns the new identity;
                // @@IDENTITY is the last identity created in the session, read below into
                // WriteOffID.
                strSQL += "SELECT @@IDENTITY AS ID";

                objCommand = new SqlCommand(strSQL, Connection);
                // Setting SQLTran ties this insert and the balance update below to the caller's
                // transaction; a command on a connection with a pending local transaction must
                // carry that transaction or it will not execute.
                objCommand.Transaction = SQLTran;
                // A zero intBatchID means no batch is open yet, so one is drawn from
                // Functions.GetMaxID under the LastWriteOffBatchID key; because intBatchID is a
                // field, later inserts through this object keep the same batch until it is reset.
                if(intBatchID == 0)intBatchID = Functions.GetMaxID(objCommand, "LastWriteOffBatchID");
                // The command text and parameters are set again because the command was just
                // passed to GetMaxID, so nothing it left on the command reaches the insert.
                objCommand.CommandText = strSQL;
                objCommand.Parameters.Clear();

                objCommand.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                objCommand.Parameters["@BatchID"].Value = intBatchID;
                objCommand.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                // JournalID is always 0 on a write-off row.
                objCommand.Parameters["@JournalID"].Value = 0;

                objCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                // Convert.ToDateTime(null) yields DateTime.MinValue, so an unset dtTranDate is
                // stored as NULL rather than as that minimum date.
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    objCommand.Parameters["@TranDate"].Value = DBNull.Value;
                }
                else
                {
                    objCommand.Parameters["@TranDate"].Value = dtTranDate;
                }

                objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                objCommand.Parameters["@TranType"].Value = "Write-Off";
                objCommand.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                objCommand.Parameters["@TranSubType"].Value = "";
                objCommand.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                objCommand.Parameters["@RefNo"].Value = strREFNO;
                objCommand.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
                objCommand.Parameters["@ParentClientID"].Value = intParentClientID;
                objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objCommand.Parameters["@ClientID"].Value = intClientID;
                objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objCommand.Parameters["@JobID"].Value = intJobID;
                objCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                objCommand.Parameters["@CostCentreID"].Value = CostCentreID;
                objCommand.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                // Only the debit side is filled here, from intWIPCreditID, with WIPCrID 0; the
                // allocation rows do the opposite and fill only WIPCrID.
                objCommand.Parameters["@WIPDrID"].Value = intWIPCreditID;
                objCommand.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                objCommand.Parameters["@WIPCrID"].Value = 0;
                objCommand.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                // Net, gross and check total all take WriteOffAmount, so the three totals are
                // equal on every write-off row.
                objCommand.Parameters["@NetAmount"].Value = WriteOffAmount;
                objCommand.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                objCommand.Parameters["@GrossAmount"].Value = WriteOffAmount;
                objCommand.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                objCommand.Parameters["@CheckTotal"].Value = WriteOffAmount;

                objCommand.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                // Narration is cut to its first 2048 characters, so a 3000-character note keeps
                // characters 0 to 2047; a null strNarration throws here and the method returns
                // false.
                if (strNarration.Length > 2048)
                    objCommand.Parameters["@Narration"].Value = strNarration.Substring(0,2048);
                else
                    objCommand.Parameters["@Narration"].Value = strNarration;

                objCommand.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                objCommand.Parameters["@Passed"].Value = "Yes";
                objCommand.Parameters.Add(new SqlParameter("@SignedOff", SqlDbType.VarChar));
                // A row is marked signed off when CurrentStatus is 'Signed Off' or empty; any
                // other value, including null, gives 'No'.
                if (CurrentStatus == "Signed Off" || CurrentStatus=="")
                    objCommand.Parameters["@SignedOff"].Value = "Yes";
                else
                    objCommand.Parameters["@SignedOff"].Value = "No";
                objCommand.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                objCommand.Parameters["@CreatedBy"].Value = UserID;
                objCommand.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                // CreatedOn takes today's date with a midnight time, while TranDate keeps whatever
                // time dtTranDate holds.
                objCommand.Parameters["@CreatedOn"].Value = DateTime.Today;

                DR = objCommand.ExecuteReader();
                // If no identity row comes back, WriteOffID keeps its previous value.
                if (DR.Read())
                    WriteOffID = Convert.ToInt32(DR["ID"]);
                // The reader is closed before the command is reused, because the connection cannot
                // run another command while a reader is open unless it allows multiple active
                // result sets.
                DR.Close();
                // The WIP analysis balance of intWIPCreditID is adjusted only when boolRelateUser
                // is set; the amount goes in the last amount argument, whereas the allocation
                // inserts pass it in the middle one.
                if (boolRelateUser)
                {
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPCreditID, 0, WriteOffAmount);
                }

                objCommand.Dispose();
                objCommand = null;
                return true;
            }
            catch (Exception ex)
            {
                // Closing a leftover reader frees the connection for the caller's next command.
                if (DR != null)
                    DR.Close();
                // The message is kept in both strErrMsg and ErrorMsg and the cursor is reset to
                // the default, since nothing is rethrown; SQLTran is left as it stands.
                strErrMsg = ex.Message.ToString();
                ErrorMsg = strErrMsg;
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Posts one 'Write-Off Alloc' row that fills the credit side with the WIP analysis row
        /// WIPAnalID and carries WriteOffAmt under the batch intBID. It reads back no identity. On
        /// failure it returns false with the full exception text in strErrMsg.
        /// </summary>
        public bool InsertWriteOffAllocData(int WIPAnalID, double WriteOffAmt, int intBID)
        {
            string strSQL = string.Empty;
            // Declared before the try so the catch can dispose it.
            SqlCommand objCommand = null;

            try
            {
                objCommand = new SqlCommand("", Connection);
                objCommand.Transaction = SQLTran;
                // The supplied batch overwrites intBatchID unconditionally, so later calls that
                // test intBatchID == 0 see this batch.
                intBatchID = intBID;
                strSQL = "INSERT INTO WIP (TranDate, TranType, TranSubType, RefNo, BatchID, ";
                strSQL += "CheckTotal,ParentClientID, ClientID, JobID,CostCentreID, WIPDrID, WIPCrID, NetAmount, ";
                strSQL += "GrossAmount, Narration, Passed,SignedOff, CreatedBy, CreatedOn) ";
                strSQL += "Values (@TranDate, @TranType, @TranSubType, @RefNo, @BatchID, ";
                strSQL += "@CheckTotal,@ParentClientID, @ClientID, @JobID,@CostCentreID, @WIPDrID, @WIPCrID, @NetAmount, ";
                strSQL += "@GrossAmount, @Narration, @Passed,@SignedOff, @CreatedBy, @CreatedOn) ";

                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;

                objCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    objCommand.Parameters["@TranDate"].Value = DBNull.Value;
                }
                else
                {
                    objCommand.Parameters["@TranDate"].Value = dtTranDate;
                }
                objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                objCommand.Parameters["@TranType"].Value = "Write-Off Alloc";
                objCommand.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                objCommand.Parameters["@TranSubType"].Value = "";
                objCommand.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                objCommand.Parameters["@RefNo"].Value = strREFNO;
                objCommand.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                objCommand.Parameters["@BatchID"].Value = intBatchID;
                objCommand.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                // CheckTotal, NetAmount and GrossAmount all take the WriteOffAmt argument, so one
                // write-off can be spread over several allocation rows with a different amount on
                // each.
                objCommand.Parameters["@CheckTotal"].Value = WriteOffAmt;
                objCommand.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
                objCommand.Parameters["@ParentClientID"].Value = intParentClientID;
                objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objCommand.Parameters["@ClientID"].Value = intClientID;
                objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objCommand.Parameters["@JobID"].Value = intJobID;
                objCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                objCommand.Parameters["@CostCentreID"].Value = CostCentreID;
                objCommand.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                // WIPDrID is 0 and WIPCrID holds WIPAnalID, the reverse of the write-off row's
                // layout.
                objCommand.Parameters["@WIPDrID"].Value = 0;
                objCommand.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                objCommand.Parameters["@WIPCrID"].Value = WIPAnalID;
                objCommand.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                objCommand.Parameters["@NetAmount"].Value = WriteOffAmt;
                objCommand.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                objCommand.Parameters["@GrossAmount"].Value = WriteOffAmt;

                objCommand.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                if (strNarration.Length > 2048)
                    objCommand.Parameters["@Narration"].Value = strNarration.Substring(0, 2048);
                else
                    objCommand.Parameters["@Narration"].Value = strNarration;

                objCommand.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                objCommand.Parameters["@Passed"].Value = "Yes";
                objCommand.Parameters.Add(new SqlParameter("@SignedOff", SqlDbType.VarChar));
                if (CurrentStatus == "Signed Off" || CurrentStatus=="")
                    objCommand.Parameters["@SignedOff"].Value = "Yes";
                else
                    objCommand.Parameters["@SignedOff"].Value = "No";
                objCommand.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                objCommand.Parameters["@CreatedBy"].Value = UserID;
                objCommand.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                objCommand.Parameters["@CreatedOn"].Value = DateTime.Today;

                objCommand.ExecuteNonQuery();
                // Parameters are cleared before the command is handed to UpdateWIPAnalBalance so
                // the insert's parameters do not go along with it.
                objCommand.Parameters.Clear();

                if (boolRelateUser)
                {
                    // When boolRelateUser is set, WIPAnalID's balance moves by WriteOffAmt, given
                    // in the first amount position, whereas the write-off row passes its amount in
                    // the second.
                    Functions.UpdateWIPAnalBalance(objCommand, WIPAnalID, WriteOffAmt, 0);
                }

                objCommand.Dispose();
                objCommand = null;
                return true;
            }
            catch (Exception ex)
            {
                // ex.ToString() keeps the stack trace with the message; ErrorMsg is not set here
                // and the cursor is not reset.
                strErrMsg = ex.ToString();
                objCommand.Dispose();
                objCommand = null;
                return false;
            }

        }

        /// <summary>
        /// Posts a 'Write-Off Alloc' row like the three-argument overload, but takes the batch from
        /// intBatchID, drawing a new one from Functions.GetMaxID only while it is still 0, so rows
        /// posted after InsertWriteOffData share its batch.
        /// </summary>
        public bool InsertWriteOffAllocData(int WIPAnalID, double WriteOffAmt)
        {
            string strSQL = string.Empty;
            SqlCommand objCommand = null;

            try
            {
                objCommand = new SqlCommand("", Connection);
                objCommand.Transaction = SQLTran;
                // When intBatchID is already set, for example by an earlier InsertWriteOffData
                // call, no new batch is drawn.
                if (intBatchID == 0) intBatchID = Functions.GetMaxID(objCommand, "LastWriteOffBatchID");
                strSQL = "INSERT INTO WIP (TranDate, TranType, TranSubType, RefNo, BatchID, ";
                strSQL += "CheckTotal,ParentClientID, ClientID, JobID,CostCentreID, WIPDrID, WIPCrID, NetAmount, ";
                strSQL += "GrossAmount, Narration, Passed,SignedOff, CreatedBy, CreatedOn) ";
                strSQL += "Values (@TranDate, @TranType, @TranSubType, @RefNo, @BatchID, ";
                strSQL += "@CheckTotal,@ParentClientID, @ClientID, @JobID,@CostCentreID, @WIPDrID, @WIPCrID, @NetAmount, ";
                strSQL += "@GrossAmount, @Narration, @Passed,@SignedOff, @CreatedBy, @CreatedOn) ";

                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;

                objCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    objCommand.Parameters["@TranDate"].Value = DBNull.Value;
                }
                else
                {
                    objCommand.Parameters["@TranDate"].Value = dtTranDate;
                }
                objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                objCommand.Parameters["@TranType"].Value = "Write-Off Alloc";
                objCommand.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                objCommand.Parameters["@TranSubType"].Value = "";
                objCommand.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                objCommand.Parameters["@RefNo"].Value = strREFNO;
                objCommand.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                objCommand.Parameters["@BatchID"].Value = intBatchID;
                objCommand.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                objCommand.Parameters["@CheckTotal"].Value = WriteOffAmount;
                objCommand.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
                objCommand.Parameters["@ParentClientID"].Value = intParentClientID;
                objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objCommand.Parameters["@ClientID"].Value = intClientID;
                objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objCommand.Parameters["@JobID"].Value = intJobID;
                objCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                objCommand.Parameters["@CostCentreID"].Value = CostCentreID;
                objCommand.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                objCommand.Parameters["@WIPDrID"].Value = 0;
                objCommand.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                objCommand.Parameters["@WIPCrID"].Value = WIPAnalID;
                objCommand.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                objCommand.Parameters["@NetAmount"].Value = WriteOffAmt;
                objCommand.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                objCommand.Parameters["@GrossAmount"].Value = WriteOffAmt;

                objCommand.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                if (strNarration.Length > 2048)
                    objCommand.Parameters["@Narration"].Value = strNarration.Substring(0, 2048);
                else
                    objCommand.Parameters["@Narration"].Value = strNarration;

                objCommand.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                objCommand.Parameters["@Passed"].Value = "Yes";
                objCommand.Parameters.Add(new SqlParameter("@SignedOff", SqlDbType.VarChar));
                if (CurrentStatus == "Signed Off" || CurrentStatus=="")
                    objCommand.Parameters["@SignedOff"].Value = "Yes";
                else
                    objCommand.Parameters["@SignedOff"].Value = "No";
                objCommand.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                objCommand.Parameters["@CreatedBy"].Value = UserID;
                objCommand.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                objCommand.Parameters["@CreatedOn"].Value = DateTime.Today;

                objCommand.ExecuteNonQuery();
                // Parameters are cleared so the command reaches UpdateWIPAnalBalance without the
                // insert's parameters.
                objCommand.Parameters.Clear();

                if (boolRelateUser)
                {
                    Functions.UpdateWIPAnalBalance(objCommand, WIPAnalID, WriteOffAmt, 0);
                }

                objCommand.Dispose();
                objCommand = null;
                return true;
            }
            catch (Exception ex)
            {
                // Failure leaves earlier work in SQLTran untouched and is reported only through
                // strErrMsg and the false return.
                strErrMsg = ex.ToString();
                objCommand.Dispose();
                objCommand = null;
                return false;
            }

        }

        /// <summary>
        /// Adds the debits and credits of the current Sales Invoice's journal lines to their
        /// NominalAnalysis rows and then to each row's ACCHEADID row, or subtracts them when
        /// Reverse is set. Returns false as soon as one update fails, leaving earlier updates
        /// applied within SQLTran; exceptions while reading the lines are not caught here.
        /// </summary>
        public bool UpdateNomAnalBalance(bool Reverse)
        {
            SqlCommand objCommand = null;
            string strSQL = "";
            strSQL = "SELECT NOMINALID, DEBIT, CREDIT FROM JOURNAL ";
            // The subquery finds the TRANID of the journal row whose ID is the ID field and whose
            // PERIODNO is not 9999; every Sales Invoice line of that transaction except its
            // Control lines is then selected.
            strSQL += "WHERE TRANTYPE = @TRANTYPE AND TRANID IN(SELECT TRANID FROM JOURNAL WHERE ID=@ID AND PERIODNO <> 9999) AND TRANSUBTYPE<>'Control'";

            objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Transaction = SQLTran;
            objCommand.CommandText = strSQL;
            SqlDataReader DR = null;

            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Sales Invoice";
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            // ID is the class field naming the journal row, so it must be set before the call.
            objCommand.Parameters["@ID"].Value = ID;

            DR = objCommand.ExecuteReader();

            // The lines are copied into a DataTable so the reader can be closed before the updates
            // run on the same connection.
            DataTable table = new DataTable();
            table.Columns.Add("NOMINALID", Type.GetType("System.Int32"));
            table.Columns.Add("DEBIT", Type.GetType("System.Decimal"));
            table.Columns.Add("CREDIT", Type.GetType("System.Decimal"));

            while (DR.Read())
            {
                // DEBIT and CREDIT are parsed from their text form; a NULL value gives an empty
                // string and a FormatException that leaves this method uncaught.
                table.Rows.Add(Int32.Parse(DR["NOMINALID"].ToString()), Double.Parse(DR["DEBIT"].ToString()), Double.Parse(DR["CREDIT"].ToString()));
            }
            DR.Close();

            // With no matching lines nothing is updated and the method still returns true.
            if (table.Rows.Count > 0)
            {
                strSQL = "";
                if (Reverse)
                {
                    // Reverse undoes an earlier posting by subtracting the same amounts: a line
                    // with DEBIT 0 and CREDIT 100 lowers Credit by 100 where the forward call
                    // raised it by 100.
                    strSQL = "UPDATE NominalAnalysis SET Credit = Credit - @CREDIT, ";
                    strSQL += "Debit = Debit - @DEBIT WHERE ID = @ID ";
                }
                else
                {
                    strSQL = "UPDATE NominalAnalysis SET Credit = Credit + @CREDIT, ";
                    strSQL += "Debit = Debit + @DEBIT WHERE ID = @ID ";
                }
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;
                // The three parameters are created once for the first pass and only their values
                // change per line.
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));

                // First pass: each line's amounts go to the NominalAnalysis row named by its
                // NOMINALID.
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    try
                    {
                        objCommand.Parameters["@ID"].Value = Int32.Parse(table.Rows[i]["NOMINALID"].ToString());
                        objCommand.Parameters["@CREDIT"].Value = Double.Parse(table.Rows[i]["CREDIT"].ToString());
                        objCommand.Parameters["@DEBIT"].Value = Double.Parse(table.Rows[i]["DEBIT"].ToString());
                        objCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                        return false;
                    }
                }

                // Second pass: the same amounts go to the row named by the ACCHEADID of each
                // NOMINALID, so a line on nominal 40 whose ACCHEADID is 12 changes both row 40 and
                // row 12; if row 40 has no ACCHEADID, the subquery gives NULL and no row is
                // updated.
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    try
                    {
                        int id;
                        id = Int32.Parse(table.Rows[i]["NOMINALID"].ToString());
                        strSQL = "";
                        if (Reverse)
                            strSQL = "UPDATE NOMINALANALYSIS SET DEBIT=DEBIT-@DEBIT, CREDIT=CREDIT-@CREDIT WHERE ID =(SELECT ACCHEADID FROM NOMINALANALYSIS WHERE ID=@ID)";
                        else
                            strSQL = "UPDATE NOMINALANALYSIS SET DEBIT=DEBIT+@DEBIT, CREDIT=CREDIT+@CREDIT WHERE ID =(SELECT ACCHEADID FROM NOMINALANALYSIS WHERE ID=@ID)";
                        objCommand.CommandText = strSQL;
                        // The parameters are rebuilt for every line because the command text is
                        // replaced on each pass through the loop.
                        objCommand.Parameters.Clear();
                        objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        objCommand.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
                        objCommand.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));
                        objCommand.Parameters["@ID"].Value = id;
                        objCommand.Parameters["@CREDIT"].Value = Double.Parse(table.Rows[i]["CREDIT"].ToString());
                        objCommand.Parameters["@DEBIT"].Value = Double.Parse(table.Rows[i]["DEBIT"].ToString());
                        objCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                        return false;
                    }

                }
            }
            DR.Close();
            objCommand.Dispose();
            objCommand = null;
            return true;
        }

        /// <summary>
        /// Adds the net amount of each 'Bill' WIP row whose JOURNALID is the ID field to the
        /// WIPAnalysis rows on its debit and credit sides, or subtracts it when Reverse is set.
        /// Returns false on the first failed update, leaving earlier ones applied within SQLTran.
        /// </summary>
        public bool UpdateWIPBalance(bool Reverse)
        {
            SqlCommand objCommand = null;
            string strSQL = "";
            strSQL = "SELECT WIPDRID, WIPCRID, NETAMOUNT, TRANSUBTYPE FROM WIP ";
            strSQL += "WHERE TRANTYPE='Bill' AND JOURNALID=@ID";

            objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Transaction = SQLTran;
            objCommand.CommandText = strSQL;
            SqlDataReader DR = null;

            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            // ID is the class field, so the bill's journal ID must be set before the call.
            objCommand.Parameters["@ID"].Value = ID;

            DR = objCommand.ExecuteReader();

            DataTable table = new DataTable();
            table.Columns.Add("WIPDRID", Type.GetType("System.Int32"));
            table.Columns.Add("WIPCRID", Type.GetType("System.Int32"));
            table.Columns.Add("NETAMOUNT", Type.GetType("System.Decimal"));

            int intWIPDR = 0;
            int intWIPCR = 0;
            int tempID = 0;
            double dblNetAmount = 0;

            // Rows are buffered so the reader is closed before any update runs on the connection.
            while (DR.Read())
            {
                intWIPDR = Int32.Parse(DR["WIPDRID"].ToString());
                intWIPCR = Int32.Parse(DR["WIPCRID"].ToString());
                dblNetAmount = Double.Parse(DR["NETAMOUNT"].ToString());
                // A negative amount is posted as a positive one with its sides swapped: WIPDRID 5,
                // WIPCRID 8, NETAMOUNT -50 becomes debit 8 and credit 5 with 50, so the
                // WIPAnalysis updates always receive non-negative amounts.
                if (dblNetAmount < 0)
                {
                    tempID = intWIPDR;
                    intWIPDR = intWIPCR;
                    intWIPCR = tempID;
                    dblNetAmount = Math.Abs(dblNetAmount);
                }
                table.Rows.Add(intWIPDR, intWIPCR, dblNetAmount);
                intWIPDR = 0;
                intWIPCR = 0;
                tempID = 0;
                dblNetAmount = 0;
            }
            DR.Close();
            if (table.Rows.Count > 0)
            {
                strSQL = "";
                if (Reverse)
                {
                    strSQL = "UPDATE WIPANALYSIS SET CREDIT = CREDIT - @CREDIT, ";
                    strSQL += "DEBIT = DEBIT - @DEBIT WHERE ID = @ID ";
                }
                else
                {
                    strSQL = "UPDATE WIPANALYSIS SET CREDIT = CREDIT + @CREDIT, ";
                    strSQL += "DEBIT = DEBIT + @DEBIT WHERE ID = @ID ";
                }
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    try
                    {
                        int drID = int.Parse(table.Rows[i]["WIPDRID"].ToString());
                        int crID = int.Parse(table.Rows[i]["WIPCRID"].ToString());
                        double drAmount = double.Parse(table.Rows[i]["NETAMOUNT"].ToString());
                        double crAmount = double.Parse(table.Rows[i]["NETAMOUNT"].ToString());
                        // A side whose ID is 0 or less is skipped, so a row with WIPCRID 0 changes
                        // only its debit side; each side is a separate update with the other
                        // amount set to 0.
                        if (drID > 0)
                        {
                            objCommand.Parameters["@ID"].Value = drID;
                            objCommand.Parameters["@DEBIT"].Value = drAmount;
                            objCommand.Parameters["@CREDIT"].Value = 0; 
                            objCommand.ExecuteNonQuery();
                        }
                        if (crID > 0)
                        {
                            objCommand.Parameters["@ID"].Value = crID;
                            objCommand.Parameters["@DEBIT"].Value = 0; 
                            objCommand.Parameters["@CREDIT"].Value = crAmount; 
                            objCommand.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            DR.Close();
            objCommand.Dispose();
            objCommand = null;
            return true;
        }

        /// <summary>
        /// Works like UpdateWIPBalance(bool) but reads the Bill rows of the journal mID instead of
        /// the ID field.
        /// </summary>
        public bool UpdateWIPBalance(bool Reverse,int mID)
        {
            SqlCommand objCommand = null;
            string strSQL = "";
            strSQL = "SELECT WIPDRID, WIPCRID, NETAMOUNT, TRANSUBTYPE FROM WIP ";
            strSQL += "WHERE TRANTYPE='Bill' AND JOURNALID=@ID";

            objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Transaction = SQLTran;
            objCommand.CommandText = strSQL;
            SqlDataReader DR = null;

            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = mID;

            DR = objCommand.ExecuteReader();

            DataTable table = new DataTable();
            table.Columns.Add("WIPDRID", Type.GetType("System.Int32"));
            table.Columns.Add("WIPCRID", Type.GetType("System.Int32"));
            table.Columns.Add("NETAMOUNT", Type.GetType("System.Decimal"));

            int intWIPDR = 0;
            int intWIPCR = 0;
            int tempID = 0;
            double dblNetAmount = 0;

            while (DR.Read())
            {
                intWIPDR = Int32.Parse(DR["WIPDRID"].ToString());
                intWIPCR = Int32.Parse(DR["WIPCRID"].ToString());
                dblNetAmount = Double.Parse(DR["NETAMOUNT"].ToString());
                if (dblNetAmount < 0)
                {
                    tempID = intWIPDR;
                    intWIPDR = intWIPCR;
                    intWIPCR = tempID;
                    dblNetAmount = Math.Abs(dblNetAmount);
                }
                table.Rows.Add(intWIPDR, intWIPCR, dblNetAmount);
                intWIPDR = 0;
                intWIPCR = 0;
                tempID = 0;
                dblNetAmount = 0;
            }
            DR.Close();
            if (table.Rows.Count > 0)
            {
                strSQL = "";
                if (Reverse)
                {
                    strSQL = "UPDATE WIPANALYSIS SET CREDIT = CREDIT - @CREDIT, ";
                    strSQL += "DEBIT = DEBIT - @DEBIT WHERE ID = @ID ";
                }
                else
                {
                    strSQL = "UPDATE WIPANALYSIS SET CREDIT = CREDIT + @CREDIT, ";
                    strSQL += "DEBIT = DEBIT + @DEBIT WHERE ID = @ID ";
                }
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    try
                    {
                        int drID = int.Parse(table.Rows[i]["WIPDRID"].ToString());
                        int crID = int.Parse(table.Rows[i]["WIPCRID"].ToString());
                        double drAmount = double.Parse(table.Rows[i]["NETAMOUNT"].ToString());
                        double crAmount = double.Parse(table.Rows[i]["NETAMOUNT"].ToString());
                        if (drID > 0)
                        {
                            objCommand.Parameters["@ID"].Value = drID;
                            objCommand.Parameters["@DEBIT"].Value = drAmount;
                            objCommand.Parameters["@CREDIT"].Value = 0;
                            objCommand.ExecuteNonQuery();
                        }
                        if (crID > 0)
                        {
                            objCommand.Parameters["@ID"].Value = crID;
                            objCommand.Parameters["@DEBIT"].Value = 0;
                            objCommand.Parameters["@CREDIT"].Value = crAmount;
                            objCommand.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            DR.Close();
            objCommand.Dispose();
            objCommand = null;
            return true;
        }

        /// <summary>
        /// Fills WipIDs with one entry per Time, Expense or Journal WIP row of the client, and also
        /// of the job when intJob is above 0; each entry is the row ID followed by a two-letter
        /// code. Runs outside SQLTran and opens Connection itself when it is closed.
        /// </summary>
        private void GetBatchWIPID(int intClient, int intJob)
        {
            string strSQL = "SELECT ID, TRANTYPE FROM WIP WHERE TRANTYPE IN('Time','Expense','Journal') AND CLIENTID = @CLIENTID ";
            // A job of 0 or less drops the job filter; @JOBID is still added below, but the SQL
            // then never uses it.
            if (intJob > 0)
                strSQL += "AND JOBID=@JOBID";

            // On success the connection is left open afterwards.
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            SqlCommand cmdWIP = new SqlCommand(strSQL, Connection);
            cmdWIP.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            cmdWIP.Parameters["@CLIENTID"].Value = intClient;
            cmdWIP.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
            cmdWIP.Parameters["@JOBID"].Value = intJob;
            try
            {
                SqlDataReader rdrWIP = null;
                rdrWIP = cmdWIP.ExecuteReader();

                // WipIDs is cleared only after the query has started, so a failing query leaves
                // the previous entries in place.
                WipIDs.Clear();
                while (rdrWIP.Read())
                {
                    int Id = Convert.ToInt32(rdrWIP["ID"].ToString());
                    string TranType = rdrWIP["TRANTYPE"].ToString();
                    // Entries look like '123TS' for Time, '45OL' for Expense and '7JN' for
                    // Journal, with the code appended to the ID and no separator.
                    if (TranType == "Time") TranType = "TS";
                    if (TranType == "Expense") TranType = "OL";
                    if (TranType == "Journal") TranType = "JN";
                    WipIDs.Add(Id.ToString() + TranType);
                }
                rdrWIP.Close();
                cmdWIP.Dispose();
                cmdWIP = null;
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught: its message goes to strErrMsg and the connection is
                // closed, while any other exception reaches the caller.
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                Connection.Close();
                cmdWIP.Dispose();
                cmdWIP = null;
            }
        }

        #endregion

    }
}

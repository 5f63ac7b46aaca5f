/*
 * Keeps client and job fee balances, nominal balances and a cost-centre control table in step with
 * receipt rows, and deletes receipts inside a single SQL transaction. The header rows in
 * dblHeaderTable feed small lookups and the cost-centre roll-ups in tblCostCentreControl. Database
 * work goes one of two ways. The delete path passes one SqlCommand, bound to DelConnection and its
 * transaction, through every step. The save path builds commands on this.Connection and enlists
 * them in SaveTran, so those methods need SaveTran open before they are called. Where rows are
 * read and then updated, they are first copied into a DataTable so the reader is closed before the
 * next statement runs.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class Receipt
	{
        #region Class Methods
        /// <summary>
        /// Adds the amount of each header row with a non-zero AMOUNT into tblCostCentreControl,
        /// keyed by cost centre. When strUseCostCentre is not "Yes", every amount goes to
        /// intDefaultCostID, so all headers land on one control row. Example: headers of 100 (job
        /// 5) and 50 (job 7) on cost centre 3. The first adds row {3, 5, 100, 0, 0}. The second
        /// finds that row, raises GROSS to 150 and sets JOBID to 0, because the row now spans more
        /// than one job.
        /// </summary>
        public void AdjustHeaderControlRecords()
        {
            double dblHeadAmount;
            double dblHeadAlloc;
            int intHeadCost;
            int intHeadClient;
            int intHeadJob;
            int intIndex;

            foreach (DataRow MyRow in dblHeaderTable.Rows)
            {
                // The accumulators are reset for each row, so an empty column in one row cannot
                // carry over the previous row's value.
                dblHeadAmount = 0;
                dblHeadAlloc = 0;
                intHeadCost = 0;
                intHeadClient = 0;
                intHeadJob = 0;
                if (MyRow["CLIENTID"].ToString() != "") intHeadClient = SetIntegerValue(MyRow["CLIENTID"]);
                if (MyRow["JOBID"].ToString() != "") intHeadJob = SetIntegerValue(MyRow["JOBID"]);
                if (MyRow["COSTCENTREID"].ToString() != "") intHeadCost = SetIntegerValue(MyRow["COSTCENTREID"]);
                if (strUseCostCentre != "Yes") intHeadCost = intDefaultCostID;
                if (MyRow["AMOUNT"].ToString() != "") dblHeadAmount = SetDoubleValue(MyRow["AMOUNT"]);
                if (MyRow["ALLOCATED"].ToString() != "") dblHeadAlloc = SetDoubleValue(MyRow["ALLOCATED"]);
                if (dblHeadAmount != 0 && dblHeadAlloc == 0)
                {
                    intIndex = GetDataIndex(tblCostCentreControl, intHeadCost);
                    if (intIndex < 0)
                    {
                        tblCostCentreControl.Rows.Add(new object[]{intHeadCost, intHeadJob, 
                                                                            dblHeadAmount, 0, 0});
                    }
                    else
                    {
                        tblCostCentreControl.Rows[intIndex]["GROSS"] = SetDoubleValue(tblCostCentreControl.Rows[intIndex]["GROSS"].ToString()) + dblHeadAmount;
                        tblCostCentreControl.Rows[intIndex]["JOBID"] = 0;
                    }
                }
                // Allocated headers are folded in the same way as unallocated ones, so any
                // non-zero AMOUNT reaches the control table.
                if (dblHeadAmount != 0 && dblHeadAlloc != 0)
                {
                    intIndex = GetDataIndex(tblCostCentreControl, intHeadCost);
                    if (intIndex < 0)
                    {
                        tblCostCentreControl.Rows.Add(new object[]{intHeadCost, intHeadJob, 
                                                                            dblHeadAmount, 0, 0});
                    }
                    else
                    {
                        tblCostCentreControl.Rows[intIndex]["GROSS"] = SetDoubleValue(tblCostCentreControl.Rows[intIndex]["GROSS"].ToString()) + dblHeadAmount;
                        tblCostCentreControl.Rows[intIndex]["JOBID"] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Does the same roll-up for one job, taking its values from GetHeaderDetails. The values
        /// start at zero, so a job with no header row gives a zero amount and adds nothing.
        /// </summary>
        public void AdjustHeaderControlRecords(int intJob)
        {
            double dblAmount = 0;
            double dblAllocation = 0;
            int intClient = 0;
            int intCostID = 0;
            int intIndex;

            GetHeaderDetails(intJob, ref intClient, ref intCostID, ref dblAmount, ref dblAllocation);
            if (strUseCostCentre != "Yes") intCostID = intDefaultCostID;
            if (dblAmount != 0 && dblAllocation == 0)
            {
                intIndex = GetDataIndex(tblCostCentreControl, intCostID);
                if (intIndex < 0)
                {
                    tblCostCentreControl.Rows.Add(new object[]{intCostID, intJob, 
												                    dblAmount, 0, 0});
                }
                else
                {
                    tblCostCentreControl.Rows[intIndex]["GROSS"] = SetDoubleValue(tblCostCentreControl.Rows[intIndex]["GROSS"].ToString()) + dblAmount;
                    tblCostCentreControl.Rows[intIndex]["JOBID"] = 0;
                }
            }
        }

        /// <summary>
        /// Adds a receipt's gross plus discount back to the client's fee balance, using the
        /// caller's command and therefore its transaction. The loop keeps the last row read. If no
        /// Master Control row matches, both values stay 0 and no update is made. Example: gross 200
        /// and discount 10 pass +210, the opposite sign of what UpdateClientFeesBalance posts.
        /// </summary>
        public void ReverseClientFeesBalance(SqlCommand _com, int _id)
        {
            SqlDataReader _dr = null;
            try
            {
                string strSQL = "Select CLIENTID, GROSSAMOUNT, DISCAMOUNT From Journal Where TranType='Receipt' And ";
                strSQL += "TranSubType='Master Control' And ID = @JournalID";
                // The command is shared with other steps, so its parameters and text are replaced
                // here before use.
                _com.Parameters.Clear();
                _com.CommandText = strSQL;
                _com.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                _com.Parameters["@JournalID"].Value = _id;
                _dr = _com.ExecuteReader();
                double _amount = 0;
                double _discount = 0;
                int _client = 0;
                while (_dr.Read())
                {
                    // An empty CLIENTID, GROSSAMOUNT or DISCAMOUNT makes Parse throw. The catch
                    // closes the reader and rethrows, which rolls back the caller's transaction.
                    _client = int.Parse(_dr["CLIENTID"].ToString());
                    _amount = double.Parse(_dr["GROSSAMOUNT"].ToString());
                    _discount = double.Parse(_dr["DISCAMOUNT"].ToString());
                }
                // The reader must be closed before the same command runs the balance update on its
                // connection.
                _dr.Close();
                if (_amount != 0 || _discount != 0)
                {
                    Functions.UpdateClientFeesBalance(_com, _client, _amount + _discount);
                }
            }
            catch
            {
                if (_dr != null) _dr.Close();
                throw;
            }
        }

        /// <summary>
        /// Adds gross plus allocated discount back to each job that has a WIP receipt line for this
        /// journal. It uses the caller's command.
        /// </summary>
        public void ReverseJobFeesBalance(SqlCommand _com, int _id)
        {
            SqlDataReader _dr = null;
            try
            {
                string strSQL = "Select JOBID, GROSSAMOUNT, ALLOCDISC From WIP Where TranType='Receipt' ";
                strSQL += "And JournalID = @JournalID";
                _com.Parameters.Clear();
                _com.CommandText = strSQL;
                _com.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                _com.Parameters["@JournalID"].Value = _id;
                _dr = _com.ExecuteReader();
                // The rows are buffered into a table so the reader can be closed before the shared
                // command issues one update per job.
                DataTable _dt = new DataTable();
                _dt.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                _dt.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.Decimal"));
                _dt.Columns.Add("ALLOCDISC", System.Type.GetType("System.Decimal"));
                while (_dr.Read())
                {
                    int _jobid = int.Parse(_dr["JOBID"].ToString());
                    double _amount = double.Parse(_dr["GROSSAMOUNT"].ToString());
                    double _discount = 0;
                    // A null ALLOCDISC counts as 0. A null JOBID or GROSSAMOUNT makes Parse throw
                    // instead.
                    if (_dr["ALLOCDISC"] != System.DBNull.Value) _discount = double.Parse(_dr["ALLOCDISC"].ToString());
                    _dt.Rows.Add(new object[] { _jobid, _amount, _discount });
                }
                _dr.Close();
                foreach (DataRow MyRow in _dt.Rows)
                {
                    // Lines whose gross and discount are both zero are skipped, so they cause no
                    // update call.
                    if (double.Parse(MyRow["GROSSAMOUNT"].ToString()) != 0 || double.Parse(MyRow["ALLOCDISC"].ToString()) != 0)
                    {
                        Functions.UpdateJobFeesBalance(_com, int.Parse(MyRow["JOBID"].ToString()), double.Parse(MyRow["GROSSAMOUNT"].ToString()) + double.Parse(MyRow["ALLOCDISC"].ToString()));
                    }
                }
                _dt.Dispose();
                
            }
            catch
            {
                if (_dr != null) _dr.Close();
                throw;
            }
        }

        /// <summary>
        /// Deletes one receipt inside its own transaction on DelConnection. Every step shares
        /// DelSQLCommand, so an exception from any step rolls back all of them together. The
        /// balances are reversed before the rows are deleted, because the reversal queries read the
        /// Journal and WIP rows that the later steps remove. Returns false and puts the message in
        /// strErrMsg on any exception.
        /// </summary>
        public bool DeleteData(int intRecID, int intRecTranID, int intRecClient, int intRecJob, string strDoc)
        {
            SqlCommand DelSQLCommand = new SqlCommand();
            SqlTransaction DelTran = null;
            SqlConnection DelConnection = this.DelConnection;
            // ConnectionString can only be changed while the connection is closed, so an open
            // connection is closed first.
            if (DelConnection.State == ConnectionState.Open) DelConnection.Close();
            
            DelConnection.ConnectionString = strConnectionString;
            // Open and BeginTransaction run outside the try. A failure here throws to the caller
            // instead of returning false.
            DelConnection.Open();
            DelTran = DelConnection.BeginTransaction();
            DelSQLCommand.Connection = DelConnection;
            DelSQLCommand.Transaction = DelTran;

            try
            {
                // A receipt with no client has no fee, allocation or client-payment records to
                // undo, so only the nominal and delete steps run.
                if (intRecClient != 0)
                {
                    //Reverse Client Fee Balance
                    ReverseClientFeesBalance(DelSQLCommand, intRecID);
                    //Reverse Job Fee Balance
                    ReverseJobFeesBalance(DelSQLCommand, intRecID);
                    UpdateNominalBalances(DelSQLCommand, intRecTranID, strDoc);
                    UpdateAllocationBalances(DelSQLCommand, intRecID, intRecClient);
                    DeleteAllocation(DelSQLCommand, intRecID);
                    DeleteWIPAllocation(DelSQLCommand, intRecID);
                    DeleteClientPayments(DelSQLCommand, intRecID);
                    DeleteReceipts(DelSQLCommand, strDoc, intRecTranID);
                }
                else
                {
                    UpdateNominalBalances(DelSQLCommand, intRecTranID, strDoc);
                    DeleteAllocation(DelSQLCommand, intRecID);
                    DeleteWIPAllocation(DelSQLCommand, intRecID);
                    DeleteReceipts(DelSQLCommand, strDoc, intRecTranID);
                }
                DelTran.Commit();
                DelTran.Dispose();
                DelSQLCommand.Dispose();
                DelConnection.Close();
                DelConnection.Dispose();
                return true;
            }
            catch (Exception myerror)
            {
                // Rollback undoes every step already run through DelSQLCommand, including the
                // balance reversals.
                strErrMsg = myerror.Message;
                DelTran.Rollback();
                DelTran.Dispose();
                DelSQLCommand.Dispose();
                DelConnection.Close();
                DelConnection.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Same sequence as the overload that takes a DocNo, but it assigns ConnectionString
        /// only when DelConnection holds none, and it calls DeleteClientPayments only in that
        /// other overload. Otherwise it uses the connection string DelConnection already holds.
        /// </summary>
        public bool DeleteData(int intRecID, int intRecTranID, int intRecClient, int intRecJob)
        {
            SqlCommand DelSQLCommand = new SqlCommand();
            SqlTransaction DelTran = null;
            SqlConnection DelConnection = this.DelConnection;
            if (DelConnection.State == ConnectionState.Open) DelConnection.Close();
            // A connection string already on DelConnection is kept, and strConnectionString is
            // used only when it is empty.
            if (string.IsNullOrEmpty(DelConnection.ConnectionString)) DelConnection.ConnectionString = strConnectionString;

            DelConnection.Open();
            DelTran = DelConnection.BeginTransaction();
            DelSQLCommand.Connection = DelConnection;
            DelSQLCommand.Transaction = DelTran;

            //Save the transaction for deleting the record
            try
            {
                if (intRecClient != 0)
                {
                    // Stores the client in intClientID, the field that UpdateClientFeesBalance
                    // reads.
                    intClientID = intRecClient;
                    //Reverse Client Fee Balance
                    ReverseClientFeesBalance(DelSQLCommand, intRecID);
                    //Reverse Job Fee Balance
                    ReverseJobFeesBalance(DelSQLCommand, intRecID);
                    UpdateNominalBalances(DelSQLCommand, intRecTranID, intRecID);
                    UpdateAllocationBalances(DelSQLCommand, intRecID, intRecClient);
                    DeleteAllocation(DelSQLCommand, intRecID);
                    DeleteWIPAllocation(DelSQLCommand, intRecID);
                    DeleteReceipts(DelSQLCommand, intRecTranID);
                }
                else
                {
                    UpdateNominalBalances(DelSQLCommand, intRecTranID, intRecID);
                    DeleteAllocation(DelSQLCommand, intRecID);
                    DeleteWIPAllocation(DelSQLCommand, intRecID);
                    DeleteReceipts(DelSQLCommand, intRecTranID);
                }
                DelTran.Commit();
                DelTran.Dispose();
                DelSQLCommand.Dispose();
                DelConnection.Close();
                DelConnection.Dispose();
                return true;
            }
            catch (Exception myerror)
            {
                strErrMsg = myerror.Message;
                DelTran.Rollback();
                DelTran.Dispose();
                DelSQLCommand.Dispose();
                DelConnection.Close();
                DelConnection.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Deletes every receipt that FetchBatchData returns. Each receipt is deleted in its own
        /// transaction through the DocNo overload of DeleteData. The results of DeleteData are not
        /// checked. A receipt that fails leaves its message in strErrMsg while the loop goes on,
        /// and receipts deleted before it stay committed.
        /// </summary>
        public bool DeleteLodgementBatchData(string strDoc)
        {
            DataTable myTable = new DataTable();
            // strDocNo is assigned before the fetch, so it holds this batch's document number
            // during the fetch and the deletes.
            strDocNo = strDoc;
            myTable = FetchBatchData();
            try
            {
                foreach (DataRow MyRow in myTable.Rows)
                {
                    // intClientID is set for each row before its delete, so it holds the client of
                    // the receipt being deleted.
                    intClientID = SetIntegerValue(MyRow["CLIENTID"]);

                    DeleteData(SetIntegerValue(MyRow["ID"]), SetIntegerValue(MyRow["TRANID"]),
                                SetIntegerValue(MyRow["CLIENTID"]), 
                                SetIntegerValue(MyRow["JOBID"]), MyRow["DOCNO"].ToString());
                }
                myTable.Dispose();
                return true;
            }
            catch (SqlException myerror)
            {
                strErrMsg = myerror.Message;
                myTable.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Deletes each row FetchData returns for this receipt ID, using the overload without a
        /// DocNo. Every row is passed the same intRecID with its own TRANID, CLIENTID and JOBID. As
        /// with the batch delete, the results of DeleteData are not checked.
        /// </summary>
        public bool DeleteReceiptData(int intRecID)
        {
            DataTable myTable = new DataTable();
            ID = intRecID;
            myTable = FetchData();
            try
            {
                foreach (DataRow MyRow in myTable.Rows)
                {
                    DeleteData(intRecID, SetIntegerValue(MyRow["TRANID"]),
                                SetIntegerValue(MyRow["CLIENTID"]), SetIntegerValue(MyRow["JOBID"]));
                }
                myTable.Dispose();
                return true;
            }
            catch (SqlException myerror)
            {
                strErrMsg = myerror.Message;
                myTable.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Posts a receipt against the client held in intClientID by passing the negated sum.
        /// Example: amount 100 and discount 5 post −105. Both zero posts nothing. The command joins
        /// SaveTran, so this runs inside the save transaction.
        /// </summary>
        public void UpdateClientFeesBalance(double dblAmount, double dblDiscount)
        {
            if (dblAmount != 0 || dblDiscount != 0)
            {
                SqlCommand SQLComm = new SqlCommand("", this.Connection);
                SQLComm.Transaction = SaveTran;
                Functions.UpdateClientFeesBalance(SQLComm, intClientID, -(dblAmount + dblDiscount));
            }
        } 
        
        /// <summary>
        /// The opposite of UpdateClientFeesBalance for a given client. It passes +(amount +
        /// discount) within SaveTran, and skips the call when both are zero.
        /// </summary>
        public void ReverseClientFeesBalance(int intclient, double dblAmount, double dblDiscount)
        {
            if (dblAmount != 0 || dblDiscount != 0)
            {
                SqlCommand SQLComm = new SqlCommand("", this.Connection);
                SQLComm.Transaction = SaveTran;
                Functions.UpdateClientFeesBalance(SQLComm, intclient, dblAmount + dblDiscount);
            }
        }

        /// <summary>
        /// Adds a job's amount plus discount back within SaveTran. It is the counterpart of
        /// UpdateJobFeesBalance, which subtracts.
        /// </summary>
        public void ReverseJobFeesBalance(int JID, double dblAmount, double dblDiscAmount)
        {
            if (dblAmount != 0 || dblDiscAmount != 0)
            {
                SqlCommand SQLComm = new SqlCommand("", this.Connection);
                SQLComm.Transaction = SaveTran;
                Functions.UpdateJobFeesBalance(SQLComm, JID, dblAmount + dblDiscAmount);
            }
        }

        /// <summary>
        /// Subtracts amount plus discount from the job's fee balance within SaveTran. Example: 80
        /// and 4 pass −84.
        /// </summary>
        public void UpdateJobFeesBalance(int JID, double dblAmount, double dblDiscAmount)
        {
            if (dblAmount != 0 || dblDiscAmount != 0)
            {
                SqlCommand SQLComm = new SqlCommand("", this.Connection);
                SQLComm.Transaction = SaveTran;
                Functions.UpdateJobFeesBalance(SQLComm, JID, -(dblAmount + dblDiscAmount));
            }
        }
        
        /// <summary>
        /// Same reversal as the SqlCommand overload, but it reads the Master Control row for intID
        /// within SaveTran, opening this.Connection if it is closed. It then applies the values
        /// through the three-argument overload. No matching row leaves zeros, so no update is made.
        /// </summary>
        public void ReverseClientFeesBalance()
        {
            SqlCommand SQLComm = null;
            SqlDataReader SQLRead = null;
            try
            {
                string strSQL = "Select CLIENTID, GROSSAMOUNT, DISCAMOUNT From Journal Where TranType='Receipt' And ";
                strSQL += "TranSubType='Master Control' And ID = @JournalID";
                if (this.Connection.State == ConnectionState.Closed) this.Connection.Open();
                SQLComm = new SqlCommand(" ", this.Connection);
                SQLComm.Transaction = SaveTran;
                SQLComm.CommandText = strSQL;
                SQLComm.Parameters.Clear();
                SQLComm.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                SQLComm.Parameters["@JournalID"].Value = intID;
                SQLRead = SQLComm.ExecuteReader();
                double dblAmount = 0;
                double dblDiscount = 0;
                int intClient = 0; 
                while (SQLRead.Read())
                {
                    intClient = int.Parse(SQLRead["CLIENTID"].ToString());
                    dblAmount = double.Parse(SQLRead["GROSSAMOUNT"].ToString());
                    dblDiscount = double.Parse(SQLRead["DISCAMOUNT"].ToString());
                }
                SQLRead.Close();
                // The reader and command are released before the update, because the update issues
                // its own command on the same connection.
                SQLComm.Dispose();
                ReverseClientFeesBalance(intClient, dblAmount, dblDiscount);
            }
            catch
            {
                if (SQLRead != null) SQLRead.Close();
                if (SQLComm != null) SQLComm.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reverses job fee balances within SaveTran for every WIP receipt line of journal intID.
        /// It buffers the lines first so the reader is closed before the per-job updates. A
        /// SqlException's message is kept in strErrMsg before it is rethrown.
        /// </summary>
        public void ReverseJobFeesBalance()
        {
            SqlCommand SQLComm = null;
            SqlDataReader SQLRead = null;
            try
            {
                string strSQL = "Select JOBID, GROSSAMOUNT, ALLOCDISC From WIP Where TranType='Receipt' ";
                strSQL += "And JournalID = @JournalID";
                SQLComm = new SqlCommand(strSQL, this.Connection);
                SQLComm.Transaction = SaveTran;
                SQLComm.Parameters.Clear();
                SQLComm.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                SQLComm.Parameters["@JournalID"].Value = intID;
                SQLRead = SQLComm.ExecuteReader();
                DataTable dblTable = new DataTable();
                dblTable.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                dblTable.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.Decimal"));
                dblTable.Columns.Add("ALLOCDISC", System.Type.GetType("System.Decimal"));
                while (SQLRead.Read())
                {
                    //Reverse job fees
                    double dblDiscAmount = 0;
                    int intJobID = int.Parse(SQLRead["JOBID"].ToString());
                    double dblAmount = double.Parse(SQLRead["GROSSAMOUNT"].ToString());
                    if (SQLRead["ALLOCDISC"] != System.DBNull.Value)dblDiscAmount = double.Parse(SQLRead["ALLOCDISC"].ToString());
                    dblTable.Rows.Add(new object[] { intJobID, dblAmount , dblDiscAmount});
                }
                SQLRead.Close();
                SQLComm.Dispose();
                foreach (DataRow MyRow in dblTable.Rows)
                {
                    ReverseJobFeesBalance(int.Parse(MyRow["JOBID"].ToString()), 
                                                    double.Parse(MyRow["GROSSAMOUNT"].ToString()), 
                                                    double.Parse(MyRow["ALLOCDISC"].ToString()));
                }
                dblTable.Dispose();
            }
            catch (SqlException myerror)
            {
                strErrMsg = myerror.Message;
                if (SQLRead != null) SQLRead.Close();
                if (SQLComm != null) SQLComm.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Writes AllocAmount to the Master Control journal row or rows whose TranID is intTranID,
        /// within SaveTran.
        /// </summary>
        public void UpdateReceiptAlloc()
        {

            SqlCommand SQLComm = null;
            try
            {
                string strSQL = "UPDATE JOURNAL SET  ALLOCAMOUNT = @ALLOCAMOUNT WHERE TranID = @ID and TranType='Receipt' and Transubtype='Master Control'";
                SQLComm = new SqlCommand(strSQL, this.Connection);
                SQLComm.Transaction = SaveTran;
                SQLComm.CommandText = strSQL;
                SQLComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                SQLComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                SQLComm.Parameters["@ALLOCAMOUNT"].Value = AllocAmount;
                SQLComm.Parameters["@ID"].Value = intTranID;
                SQLComm.ExecuteNonQuery();
            }
            catch
            {
                if (SQLComm != null) SQLComm.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Charges each job named on the WIP receipt lines of journal intID with its gross plus
        /// allocated discount, subtracted through the three-argument overload. This undoes
        /// ReverseJobFeesBalance. Rows are buffered before the updates, as in the reverse method.
        /// </summary>
        public void UpdateJobFeesBalance()
        {
            SqlCommand SQLComm = null;
            SqlDataReader SQLRead = null;
            try
            {
                string strSQL = "Select JOBID, GROSSAMOUNT, ALLOCDISC From WIP Where TranType='Receipt' ";
                strSQL += "And JournalID = @JournalID";
                SQLComm = new SqlCommand(strSQL, this.Connection);
                SQLComm.Transaction = SaveTran;
                SQLComm.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                SQLComm.Parameters["@JournalID"].Value = intID;
                SQLRead = SQLComm.ExecuteReader();
                DataTable dblTable = new DataTable();
                dblTable.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                dblTable.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.Decimal"));
                dblTable.Columns.Add("ALLOCDISC", System.Type.GetType("System.Decimal"));

                while (SQLRead.Read())
                {
                    int intJobID = int.Parse(SQLRead["JOBID"].ToString());
                    double dblAmount = double.Parse(SQLRead["GROSSAMOUNT"].ToString());
                    double dblDiscAmount = 0;
                    if (SQLRead["ALLOCDISC"] != System.DBNull.Value) dblDiscAmount = double.Parse(SQLRead["ALLOCDISC"].ToString());
                    dblTable.Rows.Add(new object[] { intJobID, dblAmount, dblDiscAmount });
                }
                SQLRead.Close();
                SQLComm.Dispose();
                foreach (DataRow MyRow in dblTable.Rows)
                {
                    UpdateJobFeesBalance(int.Parse(MyRow["JOBID"].ToString()),
                                                double.Parse(MyRow["GROSSAMOUNT"].ToString()),
                                                double.Parse(MyRow["ALLOCDISC"].ToString()));
                }
                dblTable.Dispose();
            }
            catch
            {
                if (SQLRead != null) SQLRead.Close();
                if (SQLComm != null) SQLComm.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Builds a one-row table from the header allocation for the given client and job. The
        /// allocation is taken as an absolute value. Example: ALLOCATED −40 gives a row {intID, 0,
        /// 40, 40, 40}. A zero allocation, or no matching header, gives an empty table with the
        /// same columns. All columns are string-typed, so the numbers are stored as text.
        /// </summary>
        private DataTable FetchUnallocatedReceipts(SqlCommand Comm, int ClientID, 
            int ParentClientID, int JOBID)
        {
            double dblAmount = GetHeaderAllocation(ClientID, JOBID);

            DataTable dblTable = new DataTable();
            try
            {
                dblTable.Columns.Add("JOURNALID", System.Type.GetType("System.String"));
                dblTable.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.String"));
                dblTable.Columns.Add("LEFTAMOUNT", System.Type.GetType("System.String"));
                dblTable.Columns.Add("BALANCEAMOUNT", System.Type.GetType("System.String"));
                dblTable.Columns.Add("ALLOCAMOUNT", System.Type.GetType("System.String"));
                dblAmount = Math.Abs(dblAmount);
                if (dblAmount != 0)
                {
                    dblTable.Rows.Add(new object[]{intID,
                        0,
                        dblAmount,
                        dblAmount, dblAmount});
                }
                return dblTable;
            }
            catch (SqlException myerror)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = myerror.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns an empty table whose columns are all string-typed, so callers must parse any
        /// numbers they put in it.
        /// </summary>
        private DataTable GetResultTable()
        {
            DataTable MyTable = new DataTable();
            MyTable.Columns.Add("DOCID", System.Type.GetType("System.String"));
            MyTable.Columns.Add("ADJID", System.Type.GetType("System.String"));
            MyTable.Columns.Add("ALLOCATION", System.Type.GetType("System.String"));
            MyTable.Columns.Add("DISCOUNT", System.Type.GetType("System.String"));
            MyTable.Columns.Add("OLDALLOCATION", System.Type.GetType("System.String"));
            MyTable.Columns.Add("OLDDISCOUNT", System.Type.GetType("System.String"));
            MyTable.Columns.Add("WIPID", System.Type.GetType("System.String"));
            MyTable.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
            MyTable.Columns.Add("TRANDATE", System.Type.GetType("System.String"));
            return MyTable;
        }

        /// <summary>
        /// Returns ALLOCATED from the first header row that matches both client and job, or 0 when
        /// none matches.
        /// </summary>
        private double GetHeaderAllocation(int intClient, int intJob)
        {
            double dblAllocated = 0;
            foreach (DataRow MyRow in dblHeaderTable.Rows)
            {
                if (SetIntegerValue(MyRow["CLIENTID"]) == intClient && SetIntegerValue(MyRow["JOBID"]) == intJob)
                {
                    dblAllocated = SetDoubleValue(MyRow["ALLOCATED"]);
                    return dblAllocated;
                }
            }
            return dblAllocated;
        }

        /// <summary>
        /// Returns AMOUNT of the first header matching client and job. The result is 0 when none
        /// matches or when that row's AMOUNT is empty.
        /// </summary>
        private double GetHeaderAmount(int intClient, int intJob)
        {
            double dblAmount = 0;
            foreach (DataRow MyRow in dblHeaderTable.Rows)
            {
                if (SetIntegerValue(MyRow["CLIENTID"]) == intClient && SetIntegerValue(MyRow["JOBID"]) == intJob)
                {
                    if (MyRow["AMOUNT"].ToString() != "") dblAmount = SetDoubleValue(MyRow["AMOUNT"]);
                    return dblAmount;
                }
            }
            return dblAmount;
        }

        /// <summary>
        /// Matches on job only and does not stop at the first hit, so when several rows share the
        /// job, the last one wins. Empty columns leave the caller's value unchanged, so the
        /// callers' starting values act as defaults.
        /// </summary>
        private void GetHeaderDetails(int intJob, ref int intClient, ref int intCostID, ref double dblAmount, ref double dblAllocation)
        {
            foreach (DataRow MyRow in dblHeaderTable.Rows)
            {
                if (SetIntegerValue(MyRow["JOBID"]) == intJob)
                {
                    if (MyRow["CLIENTID"].ToString() != "") intClient = SetIntegerValue(MyRow["CLIENTID"]);
                    if (MyRow["COSTCENTREID"].ToString() != "") intCostID = SetIntegerValue(MyRow["COSTCENTREID"]);
                    if (MyRow["AMOUNT"].ToString() != "") dblAmount = SetDoubleValue(MyRow["AMOUNT"]);
                    if (MyRow["ALLOCATED"].ToString() != "") dblAllocation = SetDoubleValue(MyRow["ALLOCATED"]);
                }
            }
        }

        /// <summary>
        /// Sums AMOUNT over the header rows that have an amount but nothing allocated yet. Example:
        /// rows (100, 0), (50, 50) and (30, 0) give 130.
        /// </summary>
        private double GetHeaderAmount()
        {
            double dblAmount = 0;
            foreach (DataRow MyRow in dblHeaderTable.Rows)
            {
                if (SetDoubleValue(MyRow["AMOUNT"]) != 0 && SetDoubleValue(MyRow["ALLOCATED"]) == 0)
                {
                    if (MyRow["AMOUNT"].ToString() != "") dblAmount = dblAmount + SetDoubleValue(MyRow["AMOUNT"]);
                }
            }
            return dblAmount;
        }

        /// <summary>
        /// Returns COSTCENTREID of the first header matching client and job. It returns 0 when no
        /// row matches or the column is empty, and does not apply the strUseCostCentre default.
        /// </summary>
        private int GetHeaderCostCentre(int intClient, int intJob)
        {
            int intCost = 0;
            foreach (DataRow MyRow in dblHeaderTable.Rows)
            {
                if (SetIntegerValue(MyRow["CLIENTID"]) == intClient && SetIntegerValue(MyRow["JOBID"]) == intJob)
                {
                    if (MyRow["COSTCENTREID"].ToString() != "") intCost = SetIntegerValue(MyRow["COSTCENTREID"]);
                    return intCost;
                }
            }
            return intCost;
        }

        /// <summary>
        /// Returns LEFTALLOCATED of the first header matching client and job, or 0.
        /// </summary>
        private double GetHeaderLeftAllocated(int intClient, int intJob)
        {
            double dblLeftAloc = 0;
            foreach (DataRow MyRow in dblHeaderTable.Rows)
            {
                if (SetIntegerValue(MyRow["CLIENTID"]) == intClient && SetIntegerValue(MyRow["JOBID"]) == intJob)
                {
                    dblLeftAloc = SetDoubleValue(MyRow["LEFTALLOCATED"]);
                    return dblLeftAloc;
                }
            }
            return dblLeftAloc;
        }

		/// <summary>
		/// Totals THISALLOC across every row of dblJobDataTable. An empty table gives 0.
		/// </summary>
		private double GetAllocationTotal()
		{
			double dblTotal = 0;
			foreach(DataRow MyRow in dblJobDataTable.Rows)
			{
				dblTotal = dblTotal + SetDoubleValue(MyRow["THISALLOC"]);
			}
			return dblTotal;
		}

		/// <summary>
		/// Totals DISCOUNT across every row of dblJobDataTable in the same way.
		/// </summary>
		private double GetDiscountTotal()
		{
			double dblTotal=0;
			foreach(DataRow MyRow in dblJobDataTable.Rows)
			{
				dblTotal = dblTotal + SetDoubleValue(MyRow["DISCOUNT"]);
			}
			return dblTotal;
		}

		/// <summary>
		/// Lists ID and CLIENTID of the current-year Master Control receipt rows for a document
		/// number, oldest first. It opens this.Connection if it is closed and returns null on a
		/// SqlException, with the message in strErrMsg.
		/// </summary>
		public DataTable FetchBatchIDs(string DocNo)
		{
			Cursor.Current = Cursors.WaitCursor;
			DataTable myTable = new DataTable();
			string strSQL="SELECT ID, CLIENTID FROM JOURNAL WHERE TRANTYPE = 'RECEIPT'"+
                    "AND TRANSUBTYPE = 'Master Control' AND DOCNO = @DOCNO AND YEARFLAG = 'C' ORDER BY TRANDATE";
			SqlCommand myCommand =new SqlCommand(strSQL,this.Connection);
			myCommand.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
			myCommand.Parameters["@DOCNO"].Value=DocNo;
			SqlDataReader myReader = null;
			try
			{
				if(this.Connection.State ==ConnectionState.Closed) 
				{
					this.Connection.Open();	
				}
				myReader = myCommand.ExecuteReader();
                myTable.Columns.Add("ID", Type.GetType("System.String"));
                myTable.Columns.Add("CLIENTID", Type.GetType("System.String"));
				while(myReader.Read())
				{
                    // A missing client is stored as "0", so callers can treat it as the no-client
                    // case that DeleteData handles.
                    if (myReader["CLIENTID"].ToString() == "")
                    {
                        myTable.Rows.Add(new object[]{myReader["ID"].ToString(), "0"});
                    }
                    else
                    {
                        myTable.Rows.Add(new object[]{myReader["ID"].ToString(), myReader["CLIENTID"].ToString()});
                    }
				}
				myReader.Close();
                myCommand.Dispose();
                Cursor.Current = Cursors.Default;
				return myTable;
			}
			catch(SqlException myerror)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = myerror.Message;
				this.Connection.Close();
				myReader.Close();
				myCommand.Dispose();			
				return null;
			}
		}

		/// <summary>
		/// Returns the client of a current-year Master Control receipt. If several rows match, the
		/// last one read wins. It returns 0 when no row matches, when CLIENTID is empty, or on a
		/// SqlException.
		/// </summary>
		public int FetchClientID(int intReceipt)
		{
			Cursor.Current = Cursors.WaitCursor;
			int intClient=0;
			string strSQL="SELECT CLIENTID FROM JOURNAL WHERE TRANTYPE = 'RECEIPT'"+
                "AND TRANSUBTYPE = 'Master Control' AND ID = @ID AND YEARFLAG = 'C'";
			SqlCommand myCommand =new SqlCommand(strSQL,this.Connection);
			myCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			myCommand.Parameters["@ID"].Value=intReceipt;
			SqlDataReader myReader = null;
			try
			{
				if(this.Connection.State ==ConnectionState.Closed) 
				{
					this.Connection.Open();	
				}
				myReader = myCommand.ExecuteReader();
				while(myReader.Read())
				{
                    if (myReader["CLIENTID"].ToString() != "")intClient = SetIntegerValue(myReader["CLIENTID"].ToString());
				}
				myReader.Close();
				myCommand.Dispose();
                Cursor.Current = Cursors.Default;
				return intClient;
			}
			catch(SqlException myerror)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = myerror.Message;
				this.Connection.Close();
				myReader.Close();
				myCommand.Dispose();			
				return intClient;
			}
        }

        /// <summary>
        /// Returns true without using the command.
        /// </summary>
        private bool UpdateReconciled(SqlCommand objSQlComm)
        {
            return true;
        }

		/// <summary>
		/// Posts the opposite of each current-year receipt journal line for strDocNo and intTranID
		/// through the caller's command, but only when boolRelateUser is true. Lines are read on a
		/// separate new connection, so the reader can stay open while DeleteSQlComm runs updates on
		/// its own connection and transaction. A SqlException here is swallowed, and the method
		/// returns false instead of rolling back the caller.
		/// </summary>
		public bool UpdateNominalBalances(SqlCommand DeleteSQlComm)
		{
			bool boolResult=false;
			// Clears any parameters left on the shared command by earlier steps.
			DeleteSQlComm.Parameters.Clear();
			string strSQL="SELECT ID, TRANID, DOCNO, TRANTYPE, TRANSUBTYPE, NOMINALID, DEBIT, CREDIT FROM JOURNAL WHERE"
					   +" TRANTYPE = 'RECEIPT' AND DOCNO = @DOCNO AND TRANID = @TRANID AND PERIODNO <> 9999 and YearFlag<>'L' ";
			SqlConnection myNewConnection= new SqlConnection(this.Connection.ConnectionString);
			if(myNewConnection.State==ConnectionState.Open)
			{
				myNewConnection.Close();
			}
			SqlCommand myCommand =new SqlCommand(strSQL,myNewConnection);
			myCommand.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
			myCommand.Parameters["@DOCNO"].Value=strDocNo;
			myCommand.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
			myCommand.Parameters["@TRANID"].Value=intTranID;
			try
			{
				if(myNewConnection.State==ConnectionState.Closed)
				{
					myNewConnection.Open();	
				}

				SqlDataReader myReader  = null;
				myReader= myCommand.ExecuteReader();
				while(myReader.Read())
				{
					//' Credit or debit the money to the correct account
					//' Relate User Updates
					if(myReader["TRANSUBTYPE"].ToString() == "Control")
					{
						// A Control line is reversed by passing its DEBIT negated, as the last
						// argument.
						if(boolRelateUser==true) 
						{
							Functions.UpdateNomAnalBalance(DeleteSQlComm,SetIntegerValue(myReader["NOMINALID"].ToString()),0, - SetDoubleValue(myReader["DEBIT"].ToString()));
						}
					}
					if(myReader["TRANSUBTYPE"].ToString() == "Analysis")
					{
						// In Analysis lines, the discount nominal is reversed on its DEBIT and any
						// other nominal on its CREDIT, in the other argument slot.
						if (SetIntegerValue(myReader["NOMINALID"].ToString()) == intDiscountID)
						{
							if(boolRelateUser==true) 
							{
								//' Relate User Updates
								Functions.UpdateNomAnalBalance(DeleteSQlComm,SetIntegerValue(myReader["NOMINALID"].ToString()),0,  - SetDoubleValue(myReader["DEBIT"].ToString()));
							}
						}
						else
						{
							if(boolRelateUser==true) 
							{
								//' Relate User Updates
								Functions.UpdateNomAnalBalance(DeleteSQlComm,SetIntegerValue(myReader["NOMINALID"].ToString()), - SetDoubleValue(myReader["CREDIT"].ToString()),0);
							}
						}
					}
					if(myReader["TRANSUBTYPE"].ToString() == "VAT")
					{
						// In VAT lines, the VAT control nominal is reversed on its CREDIT and any
						// other nominal on its DEBIT.
						if (SetIntegerValue(myReader["NOMINALID"].ToString()) == intVATControlID)
						{
							if(boolRelateUser==true) 
							{
								//' Relate User Updates
								Functions.UpdateNomAnalBalance(DeleteSQlComm,SetIntegerValue(myReader["NOMINALID"].ToString()), - SetDoubleValue(myReader["CREDIT"].ToString()),0);
							}
						}
						else
						{
							if(boolRelateUser==true) 
							{
								//' Relate User Updates
								Functions.UpdateNomAnalBalance(DeleteSQlComm,SetIntegerValue(myReader["NOMINALID"].ToString()), 0, 	- SetDoubleValue(myReader["DEBIT"].ToString()));
							}
						}
					}
				}
				myReader.Close();
				myCommand.Dispose();
				myNewConnection.Dispose();
				return boolResult;
			}
			catch (SqlException myerror)
			{
				string strErr = myerror.Message;
				myCommand.Dispose();
				myNewConnection.Dispose();
				return false;
			}
		}
		
		/// <summary>
		/// Returns the position of the first row whose COSTID equals CostID. It returns −1 for a
		/// null table or when no row matches. The callers test for a negative result to decide
		/// between adding a row and updating one.
		/// </summary>
		private int GetDataIndex(DataTable dbtbl, int CostID)
		{
            int i=-1;
            int intCount = 0;
            if (dbtbl == null) return i;
            foreach (DataRow MyRow in dbtbl.Rows)
			{
                if (SetIntegerValue(MyRow["COSTID"].ToString()) == CostID) return intCount;
                intCount++;
			}
			return i;
		}

        /// <summary>
        /// Same search as GetDataIndex, but a row must match both COSTID and JOBID.
        /// </summary>
        private int GetJobDataIndex(DataTable dbtbl, int CostID, int JobID)
        {
            int i = -1;
            int intCount = 0;
            if (dbtbl == null) return i;
            foreach (DataRow MyRow in dbtbl.Rows)
            {
                if (SetIntegerValue(MyRow["COSTID"].ToString()) == CostID && 
                            SetIntegerValue(MyRow["JOBID"].ToString()) == JobID) return intCount;
                intCount++;
            }
            return i;
        }
        #endregion
    }
}

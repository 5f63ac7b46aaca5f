/*
 * Builds bank reconciliation data for client money held in a bank account. It totals and lists
 * receipts, payments and transfers from ClientReceipt, ClientPayments and ClientTransfers up to a
 * date, and writes reconciled flags and dates back to them. All database work goes through the
 * Connection property, either on it directly or on new connections built from its connection
 * string, so Connection must be set before any data call. A transfer is seen from both sides: as
 * money in where the bank is ToBankID, and as money out where it is FromBankID, each side with its
 * own reconcile columns. Failures put the exception text in ErrorMsg and return false, null or 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    /// <summary>
    /// An instance keeps state between calls. NominalAccBalance is added to by each FetchGridData
    /// or FetchGridDataNew call, and sqlComm and the per-row fields are overwritten by every call,
    /// so two calls running at once on one instance would share them.
    /// </summary>
    public class ClientBankReconciliation
    {
        /// <summary>
        /// Balance figures exposed through the properties at the end. Of these, only dblAccountBal
        /// is changed by methods here: the two grid fetches add the net of their period totals into
        /// it. The other three are read and written only through their properties.
        /// </summary>
        double dblAccountBal, dblOutPayment, dblOutReceipt, dblReconciledBal;
        /// <summary>
        /// Set only through the Connection property. Initialize leaves it null, and every data
        /// method dereferences it or its ConnectionString.
        /// </summary>
        private SqlConnection sqlConn;
        /// <summary>
        /// Reused by the methods that query sqlConn directly. Each of them creates a new command
        /// into this field and disposes it before returning.
        /// </summary>
        private SqlCommand sqlComm;
        /// <summary>
        /// intUserID is handed to UserLock by SetLock and ReleaseLock. intClientsID holds the CID
        /// of the row FetchGridData is currently reading and is overwritten for each row.
        /// </summary>
        private int intUserID, intClientsID;
        /// <summary>
        /// Backing field for ErrorMsg. It holds the full text of the last caught exception and is
        /// not cleared by a later successful call.
        /// </summary>
        private string strErrMsg;
        /// <summary>
        /// Scratch fields for one grid row. FetchGridData resets and refills them for each row
        /// before adding it to the table, and GetSingleReceipt fills them from its own query, so
        /// after a call they hold the last row read.
        /// </summary>
        private int intpID = 0, intpTranID = 0;
        /// <summary>
        /// Convert.ToDateTime(null) yields DateTime.MinValue. The class uses this value throughout
        /// to mean "no date", and UpdateData writes SQL NULL when it receives it.
        /// </summary>
        private DateTime dtpTranDate = Convert.ToDateTime(null);
        private string strpTranType = "", strpTranSubType = "", strpDocNo = "";
        private string strpRefNo = "";
        /// <summary>
        /// Per-row amounts. They become 0 when the column is NULL or not numeric, through
        /// SetDoubleValue.
        /// </summary>
        private double dblpTempCr = 0, dblpTempDr = 0;
        private string strpNarration = "";
        private bool boolpReconciled = false;
        /// <summary>
        /// Reconcile date of the current row. It is DateTime.MinValue when the database column is
        /// NULL.
        /// </summary>
        private DateTime dtpReconcileDate = Convert.ToDateTime(null);
        /// <summary>
        /// Connection is left null here, so it must be assigned before any method that queries the
        /// database.
        /// </summary>
        public ClientBankReconciliation()
        {
            Initialize();
        }
        #region Private Methods
        /// <summary>
        /// Initializes the connection and command
        /// </summary>
        private void Initialize()
        {
            // Only the connection, command, user and error text are reset. The balances and row
            // fields keep their field initialisers.
            sqlConn = null;
            sqlComm = null;
            intUserID = 0;
            strErrMsg = "";
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// TranType selects the table and column pair: "Receipt" and "Payment" use Reconciled and
        /// ReconcileDate, "Transfer From" uses Reconciled1 and ReconcileDate1, and "Transfer To"
        /// uses Reconciled2 and ReconcileDate2. Passing DateTime.MinValue as ReconciledDate clears
        /// the date. The row is matched on both RefNo and ID. Returns false on any exception and
        /// sets ErrorMsg.
        /// </summary>
        public bool UpdateData(string TranType, string TranSubType, int ID, int TranID, string RefNo, string Reconciled, DateTime ReconciledDate)
        {
            // The SQL text is built from fixed pieces only; every caller-supplied value is passed
            // in through parameters.
            string strSQL = "";

            // The wait cursor is set back to the default on both the success path and the failure
            // path.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // An open connection is closed first so that Open below always starts from a
                // closed state; calling Open on an already open SqlConnection throws.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                // A fresh command is made for each call and disposed before return on both paths.
                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;
                // Each branch writes either a literal null or the @ReconcileDate placeholder. An
                // unrecognised TranType leaves strSQL empty, and executing a command with empty
                // text throws, so the call ends in the catch block and returns false.
                if (TranType == "Receipt")
                {
                    strSQL = "UPDATE CLIENTRECEIPT SET Reconciled = @Reconciled, ";
                    // Example: TranType "Payment" with ReconciledDate equal to DateTime.MinValue
                    // produces UPDATE CLIENTPAYMENTS SET Reconciled = @Reconciled, ReconcileDate =
                    // null WHERE RefNo = @RefNo AND ID = @ID.
                    if (ReconciledDate == Convert.ToDateTime(null))
                        strSQL += "ReconcileDate = null ";
                    else
                        strSQL += "ReconcileDate = @ReconcileDate ";
                    strSQL += "WHERE RefNo = @RefNo AND ID = @ID ";
                }
                else if (TranType == "Payment")
                {
                    strSQL = "UPDATE CLIENTPAYMENTS SET Reconciled = @Reconciled, ";
                    if (ReconciledDate == Convert.ToDateTime(null))
                        strSQL += "ReconcileDate = null ";
                    else
                        strSQL += "ReconcileDate = @ReconcileDate ";
                    strSQL += "WHERE RefNo = @RefNo AND ID = @ID ";
                }
                else if (TranType == "Transfer From")
                {
                    // Transfer rows carry two reconcile pairs. Columns ending in 1 belong to the
                    // sending side (matched by FromBankID in the fetch methods), and columns
                    // ending in 2 to the receiving side (ToBankID).
                    strSQL = "UPDATE CLIENTTRANSFERS SET Reconciled1 = @Reconciled, ";
                    if (ReconciledDate == Convert.ToDateTime(null))
                        strSQL += "ReconcileDate1 = null ";
                    else
                        strSQL += "ReconcileDate1 = @ReconcileDate ";
                    strSQL += "WHERE RefNo = @RefNo AND ID = @ID ";
                }
                else if (TranType == "Transfer To")
                {
                    strSQL = "UPDATE CLIENTTRANSFERS SET Reconciled2 = @Reconciled, ";
                    if (ReconciledDate == Convert.ToDateTime(null))
                        strSQL += "ReconcileDate2 = null ";
                    else
                        strSQL += "ReconcileDate2 = @ReconcileDate ";
                    strSQL += "WHERE RefNo = @RefNo AND ID = @ID ";
                }
                // The parameter set must match the placeholders chosen above, so it is rebuilt
                // from empty every time.
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = RefNo;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = ID;
                sqlComm.Parameters.Add(new SqlParameter("@Reconciled", SqlDbType.VarChar));
                // Reconciled is stored as text. The fetch methods read "Yes" as true and "No" as
                // false, so values written here should use those spellings to show up as ticked or
                // unticked.
                sqlComm.Parameters["@Reconciled"].Value = Reconciled;
                // @ReconcileDate is added only when the SQL text contains its placeholder, which
                // is when the date is not DateTime.MinValue.
                if (ReconciledDate != Convert.ToDateTime(null))
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ReconcileDate", SqlDbType.DateTime));
                    sqlComm.Parameters["@ReconcileDate"].Value = ReconciledDate;
                }
                // The affected row count is not checked: an update that matches no row still
                // returns true.
                sqlComm.ExecuteNonQuery();
                sqlComm.Dispose();
                
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception sqlex)
            {
                // ToString keeps the exception type, message and stack trace. The command is
                // disposed and the connection closed before false is returned.
                ErrorMsg = sqlex.ToString();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }
        /// <summary>
        /// Returns one table row per receipt, payment and transfer side for the bank up to
        /// ReconcileDate, in TranDate order, and as a side effect adds the net movement up to that
        /// date into NominalAccBalance. ClientID 0 drops the client filter, so every client's
        /// entries for the bank are included. Entriestype "Reconciled" or "Unreconciled" filters on
        /// whether the reconcile date is set; any other value returns both kinds. Returns null on a
        /// SqlException.
        /// </summary>
        public DataTable FetchGridData(int ClientID, int BankID, DateTime ReconcileDate, string Entriestype)
        {
            string strSQL;
            SqlDataReader rdr = null;
            DataTable dtbl = null;

            Cursor.Current = Cursors.WaitCursor;

            DateTime dtReconcileDate;
            double dblDr = 0, dblCr = 0;
            try
            {
                // A new command is created each call and attached to sqlConn before the connection
                // is reopened.
                sqlComm = new SqlCommand();
                dtbl = new DataTable();

                sqlComm.Connection = sqlConn;
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                // First query: four single-row totals, one per source. Receipts and incoming
                // transfers are Debit; payments and outgoing transfers are Credit. UNION ALL keeps
                // all four rows even when two totals are equal, which a plain UNION would merge
                // into one.
                strSQL = "SELECT Sum(Amount) Debit, 0 as Credit, ";
                strSQL += "'' as Reverse ";
                strSQL += "FROM ClientReceipt WHERE ";
                // The client condition is placed before the bank condition so that each "and"
                // always joins two conditions. The matching @ClientID parameter is added below
                // under the same test.
                if (ClientID != 0)
                {
                    strSQL += "ClientID=@ClientID and ";
                }
                strSQL += "BankID = @BankID AND TranDate <= @TranDate ";

                strSQL += "Union All ";
                strSQL += "SELECT 0 as Debit, Sum(Amount) as Credit, ";
                strSQL += "'' as Reverse ";
                strSQL += "FROM ClientPayments WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "ClientID=@ClientID and ";
                }
                strSQL += "BankID = @BankID AND TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT Sum(Amount) Debit, 0 as Credit, ";
                strSQL += "'' as Reverse ";
                strSQL += "FROM ClientTransfers WHERE ";
                // Incoming transfers are filtered on ToClientID and ToBankID, outgoing ones on
                // FromClientID and FromBankID. A transfer between two banks therefore counts once
                // on each bank's side.
                if (ClientID != 0)
                {
                    strSQL += "ToClientID=@ClientID and ";
                }
                strSQL += "ToBankID = @BankID AND TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT 0 as Debit, Sum(Amount) as Credit, ";
                strSQL += "'' as Reverse ";
                strSQL += "FROM ClientTransfers WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "FromClientID=@ClientID and ";
                }
                strSQL += "FromBankID = @BankID AND TranDate <= @TranDate ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                // @ClientID is added only when the SQL text refers to it, under the same ClientID
                // test used while building the text.
                if (ClientID != 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters["@ClientID"].Value = ClientID;
                }
                sqlComm.Parameters.Add(new SqlParameter("@BankID", SqlDbType.Int));
                sqlComm.Parameters["@BankID"].Value = BankID;
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters["@TranDate"].Value = ReconcileDate;
                rdr = sqlComm.ExecuteReader();

                string strReverse = "";

                //Find out the Balance that needs to be displayed as on date of Bank Reconcilitation
                while (rdr.Read())
                {
                    // SUM over no rows returns NULL, and SetDoubleValue turns that into 0, so an
                    // empty source leaves the balance unchanged. Example: totals of 500 receipts,
                    // 200 payments, 100 in and 50 out add 500 - 200 + 100 - 50 = 350 to
                    // dblAccountBal, on top of whatever it already held.
                    dblDr = 0;
                    dblCr = 0;
                    strReverse = rdr["Reverse"].ToString();
                    
                    if (dblDr == 0)
                        dblDr = SetDoubleValue(rdr["Debit"]);
                    if (dblCr == 0)
                        dblCr = SetDoubleValue(rdr["Credit"]);
                    if (dblDr != 0)
                        dblAccountBal += dblDr;
                    if (dblCr != 0)
                        dblAccountBal -= dblCr;
                }
                // The reader has to be closed before sqlComm can run the second query on the same
                // connection.
                rdr.Close();

                strSQL = "";
                // Second query: the individual entries. Each branch sets its own TranType literal,
                // so UNION never merges rows from different sources. Reconciled and ReconcileDate
                // come from the column pair that belongs to that side of the entry.
                strSQL += "SELECT ID,0 as TranID, TranDate, ";
                strSQL += "'Receipt' As TranType, '' as DOCNO, ";
                strSQL += "RefNo, Amount as Debit, 0 as Credit, ";
                strSQL += "Narrative As Narration, Reconciled, ReconcileDate,'Single Receipt' as Type,'' as Name,'' as Reverse ,ClientID as CID ";
                strSQL += "FROM ClientReceipt WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "ClientID=@ClientID and ";
                }
                strSQL += "BankID = @BankID AND TranDate <= @TranDate ";
                // Filtering uses the reconcile date, not the Reconciled text, so a row with text
                // "Yes" but no date counts as unreconciled here.
                if (Entriestype == "Reconciled")
                    strSQL += "AND ReconcileDate IS NOT NULL ";
                else if (Entriestype == "Unreconciled")
                    strSQL += "AND ReconcileDate IS NULL ";

                strSQL += "UNION ";
                strSQL += "SELECT ID,0 as TranID, Trandate, ";
                strSQL += "'Payment' As TranType, '' as DOCNO, ";
                strSQL += "RefNo, 0 as Debit, Amount as Credit, ";
                strSQL += "Narrative As Narration, Reconciled, ReconcileDate,'Single Payment' as Type,'' as Name,'' as Reverse , ClientID as CID ";
                strSQL += "FROM ClientPayments WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "ClientID=@ClientID and ";
                }
                strSQL += "BankID = @BankID AND TranDate <= @TranDate ";
                if (Entriestype == "Reconciled")
                    strSQL += "AND ReconcileDate IS NOT NULL ";
                else if (Entriestype == "Unreconciled")
                    strSQL += "AND ReconcileDate IS NULL ";

                strSQL += "UNION ";
                strSQL += "SELECT ID,0 as TranID, TranDate, ";
                strSQL += "'Transfer To' As TranType, '' as DOCNO, ";
                strSQL += "RefNo, Amount as Debit, 0 as Credit, ";
                strSQL += "Narrative As Narration, Reconciled2 as Reconciled, ReconcileDate2 as ReconcileDate,'Transfer Receipt' as Type,'' as Name,'' as Reverse,ToClientID as CID ";
                strSQL += "FROM ClientTransfers WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "ToClientID=@ClientID and ";
                }
                strSQL += "ToBankID = @BankID AND TranDate <= @TranDate ";
                if (Entriestype == "Reconciled")
                    strSQL += "AND ReconcileDate2 IS NOT NULL ";
                else if (Entriestype == "Unreconciled")
                    strSQL += "AND ReconcileDate2 IS NULL ";

                strSQL += "UNION ";
                strSQL += "SELECT ID,0 as TranID, Trandate, ";
                strSQL += "'Transfer From' As TranType, '' as DOCNO, ";
                strSQL += "RefNo, 0 as Debit, Amount as Credit, ";
                strSQL += "Narrative As Narration, Reconciled1 as Reconciled, ReconcileDate1 as ReconcileDate, 'Transfer Payment' as Type,'' as Name,'' as Reverse , FromClientID as CID ";
                strSQL += "FROM ClientTransfers WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "FromClientID=@ClientID and ";
                }
                strSQL += "FromBankID = @BankID AND TranDate <= @TranDate ";
                if (Entriestype == "Reconciled")
                    strSQL += "AND ReconcileDate1 IS NOT NULL ";
                else if (Entriestype == "Unreconciled")
                    strSQL += "AND ReconcileDate1 IS NULL ";

                // ORDER BY applies to the whole union, so rows from all four sources are
                // interleaved by date.
                strSQL += "Order By TranDate ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                if (ClientID != 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters["@ClientID"].Value = ClientID;
                }
                sqlComm.Parameters.Add(new SqlParameter("@BankID", SqlDbType.Int));
                sqlComm.Parameters["@BankID"].Value = BankID;
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters["@TranDate"].Value = ReconcileDate;
                rdr = sqlComm.ExecuteReader();

                // The column order must match the object array in Rows.Add below. Credit comes
                // before Debit both here and in that array.
                dtbl.Columns.Add("ID", Type.GetType("System.Int32"));
                dtbl.Columns.Add("TranID", Type.GetType("System.Int32"));
                dtbl.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("TranType", Type.GetType("System.String"));
                dtbl.Columns.Add("TranSubType", Type.GetType("System.String"));
                dtbl.Columns.Add("DocNo", Type.GetType("System.String"));
                dtbl.Columns.Add("RefNo", Type.GetType("System.String"));
                dtbl.Columns.Add("Credit", Type.GetType("System.Double"));
                dtbl.Columns.Add("Debit", Type.GetType("System.Double"));
                dtbl.Columns.Add("Narration", Type.GetType("System.String"));
                dtbl.Columns.Add("Reconciled", Type.GetType("System.Boolean"));
                dtbl.Columns.Add("ReconcileDate", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("CID", Type.GetType("System.Int32"));

                // bRecd is declared outside the loop. A Reconciled value other than NULL, "No" or
                // "Yes" keeps the previous row's value, starting from false for the first row.
                Boolean bRecd = false;
                strReverse = "";
                string typ = "";
                //Populating the Grid
                while (rdr.Read())
                {
                    // Every row field is reset before reading, so no value carries over from the
                    // previous row into a column this row leaves unset.
                    intpID = 0;
                    intpTranID = 0;
                    dtpTranDate = Convert.ToDateTime(null);
                    strpTranType = "";
                    strpTranSubType = "";
                    strpDocNo = "";
                    strpRefNo = "";
                    dblpTempCr = 0;
                    dblpTempDr = 0;
                    strpNarration = "";
                    boolpReconciled = false;
                    dtpReconcileDate = Convert.ToDateTime(null);
                    strReverse = rdr["Reverse"].ToString();
                    intpID = SetIntegerValue(rdr["ID"]);
                    intpTranID = SetIntegerValue(rdr["TranID"]);
                    dtpTranDate = SetDateTimeValue(rdr["TranDate"]);
                    strpTranType = Convert.ToString(rdr["TranType"]);
                    strpDocNo = Convert.ToString(rdr["DocNo"]);
                    strpRefNo = Convert.ToString(rdr["RefNo"]);
                    typ = rdr["Type"].ToString();
                    intClientsID = SetIntegerValue(rdr["CID"]);
                    // A NULL reconcile date becomes DateTime.MinValue, the same value UpdateData
                    // treats as no date.
                    if (rdr["ReconcileDate"] == DBNull.Value)
                        dtReconcileDate = Convert.ToDateTime(null);
                    else
                        dtReconcileDate = Convert.ToDateTime(rdr["ReconcileDate"]);
                    if (rdr["Reconciled"] == DBNull.Value)
                        bRecd = false;
                    else if (Convert.ToString(rdr["Reconciled"]) == "No")
                        bRecd = false;
                    else if (Convert.ToString(rdr["Reconciled"]) == "Yes")
                        bRecd = true;
                    dblDr = 0;
                    dblCr = 0;
                    if (dblDr == 0)
                        dblDr = SetDoubleValue(rdr["Debit"]);
                    if (dblCr == 0)
                        dblCr = SetDoubleValue(rdr["Credit"]);
                    strReverse = rdr["Reverse"].ToString();
                    
                    // dblCr goes into the Credit column and dblDr into Debit through these fields.
                    dblpTempCr = dblCr;
                    dblpTempDr = dblDr;
                    
                    strpNarration = Convert.ToString(rdr["Narration"]);

                    // Only payment rows get the Name treatment. A blank narration is replaced by
                    // Name; otherwise a non-empty Name is put in front, so Name "X" with narration
                    // "Rent" gives "X - Rent".
                    if (strpTranType == "Payment")
                    {
                        if (strpNarration.Trim() == "")
                            strpNarration = Convert.ToString(rdr["Name"]);
                        else
                        {
                            if (Convert.ToString(rdr["Name"]) != "")
                                strpNarration = Convert.ToString(rdr["Name"]) + " - " + strpNarration;
                        }
                    }
                    boolpReconciled = bRecd;
                    dtpReconcileDate = dtReconcileDate;

                    // TranSubType is always empty here, because strpTranSubType is only ever reset
                    // in this loop.
                    dtbl.Rows.Add(new object[] {intpID,intpTranID,dtpTranDate,strpTranType,
                        strpTranSubType,strpDocNo,strpRefNo,dblpTempCr,dblpTempDr,strpNarration,boolpReconciled,
                    dtpReconcileDate,intClientsID});
                }
                // On success the reader, command and connection are closed, in that order, before
                // the table is returned.
                rdr.Close();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return dtbl;
            }
            catch (SqlException err)
            {
                // Only SqlException is handled. The partly built table is dropped and null is
                // returned, with the exception text in ErrorMsg.
                ErrorMsg = err.ToString();
                if (rdr != null)
                    rdr.Close();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
        }
        /// <summary>
        /// Takes the same balance step as FetchGridData, but loads the entries with a
        /// SqlDataAdapter, resolves Narration in SQL and fixes the Reconciled value per branch.
        /// There are only two outcomes: Entriestype "Unreconciled" returns entries with no
        /// reconcile date, and any other value returns entries that have one. A NULL ReconcileDate
        /// stays DBNull in this table instead of becoming DateTime.MinValue.
        /// </summary>
        public DataTable FetchGridDataNew(int ClientID, int BankID, DateTime ReconcileDate, string Entriestype)
        {
            string strSQL;
            SqlDataReader rdr = null;
            DataTable dtbl = null;

            Cursor.Current = Cursors.WaitCursor;

            DateTime dtTranDate;
            double dblDr = 0, dblCr = 0;
            try
            {
                sqlComm = new SqlCommand();
                dtbl = new DataTable();

                sqlComm.Connection = sqlConn;
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                // The totals query is identical to the one in FetchGridData; its four rows are
                // netted into dblAccountBal below.
                strSQL = "SELECT Sum(Amount) Debit, 0 as Credit, ";
                strSQL += "'' as Reverse ";
                strSQL += "FROM ClientReceipt WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "ClientID=@ClientID and ";
                }
                strSQL += "BankID = @BankID AND TranDate <= @TranDate ";

                strSQL += "Union All ";
                strSQL += "SELECT 0 as Debit, Sum(Amount) as Credit, ";
                strSQL += "'' as Reverse ";
                strSQL += "FROM ClientPayments WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "ClientID=@ClientID and ";
                }
                strSQL += "BankID = @BankID AND TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT Sum(Amount) Debit, 0 as Credit, ";
                strSQL += "'' as Reverse ";
                strSQL += "FROM ClientTransfers WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "ToClientID=@ClientID and ";
                }
                strSQL += "ToBankID = @BankID AND TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT 0 as Debit, Sum(Amount) as Credit, ";
                strSQL += "'' as Reverse ";
                strSQL += "FROM ClientTransfers WHERE ";
                if (ClientID != 0)
                {
                    strSQL += "FromClientID=@ClientID and ";
                }
                strSQL += "FromBankID = @BankID AND TranDate <= @TranDate ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                if (ClientID != 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters["@ClientID"].Value = ClientID;
                }
                sqlComm.Parameters.Add(new SqlParameter("@BankID", SqlDbType.Int));
                sqlComm.Parameters["@BankID"].Value = BankID;
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters["@TranDate"].Value = ReconcileDate;
                rdr = sqlComm.ExecuteReader();

                string strReverse = "";

                //Find out the Balance that needs to be displayed as on date of Bank Reconcilitation
                while (rdr.Read())
                {
                    // Each total row adds its Debit or subtracts its Credit. A NULL sum converts
                    // to 0 and changes nothing.
                    dblDr = 0;
                    dblCr = 0;
                    strReverse = rdr["Reverse"].ToString();

                    if (dblDr == 0)
                        dblDr = SetDoubleValue(rdr["Debit"]);
                    if (dblCr == 0)
                        dblCr = SetDoubleValue(rdr["Credit"]);
                    if (dblDr != 0)
                        dblAccountBal += dblDr;
                    if (dblCr != 0)
                        dblAccountBal -= dblCr;
                }

                // Typed columns declared before Fill are filled by name from the query. Query
                // columns with no counterpart here, such as Type, Name and Reverse, are added to
                // the table by Fill, and TranSubType, which the query lacks, stays null.
                dtbl.Columns.Add("ID", Type.GetType("System.Int32"));
                dtbl.Columns.Add("TranID", Type.GetType("System.Int32"));
                dtbl.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("TranType", Type.GetType("System.String"));
                dtbl.Columns.Add("TranSubType", Type.GetType("System.String"));
                dtbl.Columns.Add("DocNo", Type.GetType("System.String"));
                dtbl.Columns.Add("RefNo", Type.GetType("System.String"));
                dtbl.Columns.Add("Credit", Type.GetType("System.Double"));
                dtbl.Columns.Add("Debit", Type.GetType("System.Double"));
                dtbl.Columns.Add("Narration", Type.GetType("System.String"));
                dtbl.Columns.Add("Reconciled", Type.GetType("System.Boolean"));
                dtbl.Columns.Add("ReconcileDate", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("CID", Type.GetType("System.Int32"));

                // The adapter runs on conna, a second connection built from the same connection
                // string, while rdr is still open on sqlConn. Fill opens conna itself and closes
                // it again after loading.
                SqlDataAdapter daAttend = new SqlDataAdapter();
                SqlConnection conna = new SqlConnection(this.Connection.ConnectionString);

                // In the unreconciled branch every row is marked 'false' whatever Reconciled text
                // is stored. The filter uses the reconcile date column of each entry's own side.
                if(Entriestype == "Unreconciled")
                {
                    strSQL = "";
                    strSQL += "SELECT CR.ID,0 as TranID, TranDate, ";
                    strSQL += "'Receipt' As TranType, '' as DOCNO, ";
                    strSQL += "RefNo, Amount as Debit, 0 as Credit, ";
                    // The CASE picks Narrative when it is a non-empty string. An empty or NULL
                    // Narrative falls back to the client's name from the left joins, which is
                    // itself NULL when the client or name row is missing.
                    strSQL += "Case when Narrative <> '' then Narrative else N.Name end as Narration, 'false' as Reconciled, ReconcileDate,'Single Receipt' as Type,'' as Name,'' as Reverse,ClientID as CID ";
                    strSQL += "FROM ClientReceipt CR ";
                    // Left joins keep entries whose client or name row is missing instead of
                    // dropping them.
                    strSQL += "Left join Client C on CR.ClientID=C.ID ";
                    strSQL += "Left join Name N on C.NameID=N.ID ";
                    strSQL += "WHERE ";
                    if (ClientID != 0)
                    {
                        strSQL += "ClientID=@ClientID and ";
                    }
                    strSQL += "BankID = @BankID AND TranDate <= @TranDate ";

                    strSQL += "AND ReconcileDate IS NULL ";

                    strSQL += "UNION ";
                    strSQL += "SELECT CP.ID,0 as TranID, Trandate, ";
                    strSQL += "'Payment' As TranType, '' as DOCNO, ";
                    strSQL += "RefNo, 0 as Debit, Amount as Credit, ";
                    strSQL += "Case when Narrative <> '' then Narrative else N.Name end as Narration, 'false' as Reconciled, ReconcileDate,'Single Payment' as Type,'' as Name,'' as Reverse,ClientID as CID  ";
                    strSQL += "FROM ClientPayments CP ";
                    strSQL += "Left join Client C on CP.ClientID=C.ID ";
                    strSQL += "Left join Name N on C.NameID=N.ID ";
                    strSQL += "WHERE ";
                    if (ClientID != 0)
                    {
                        strSQL += "ClientID=@ClientID and ";
                    }
                    strSQL += "BankID = @BankID AND TranDate <= @TranDate ";

                    strSQL += "AND ReconcileDate IS NULL ";

                    strSQL += "UNION ";
                    strSQL += "SELECT CT.ID,0 as TranID, TranDate, ";
                    strSQL += "'Transfer To' As TranType, '' as DOCNO, ";
                    strSQL += "RefNo, Amount as Debit, 0 as Credit, ";
                    strSQL += "Case when Narrative <> '' then Narrative else N.Name end as Narration, 'false' as Reconciled, ReconcileDate2 as ReconcileDate,'Transfer Receipt' as Type,'' as Name,'' as Reverse,ToClientID as CID ";
                    strSQL += "FROM ClientTransfers CT ";
                    strSQL += "Left join Client C on CT.ToClientID=C.ID ";
                    strSQL += "Left join Name N on C.NameID=N.ID ";
                    strSQL += "WHERE ";
                    if (ClientID != 0)
                    {
                        strSQL += "ToClientID=@ClientID and ";
                    }
                    strSQL += "ToBankID = @BankID AND TranDate <= @TranDate ";

                    strSQL += "AND ReconcileDate2 IS NULL ";

                    strSQL += "UNION ";
                    strSQL += "SELECT CT.ID,0 as TranID, Trandate, ";
                    strSQL += "'Transfer From' As TranType, '' as DOCNO, ";
                    strSQL += "RefNo, 0 as Debit, Amount as Credit, ";
                    strSQL += "Case when Narrative <> '' then Narrative else N.Name end as Narration, 'false' as Reconciled, ReconcileDate1 as ReconcileDate, 'Transfer Payment' as Type,'' as Name,'' as Reverse,FromClientID as CID ";
                    strSQL += "FROM ClientTransfers CT ";
                    strSQL += "Left join Client C on CT.FromClientID=C.ID ";
                    strSQL += "Left join Name N on C.NameID=N.ID ";
                    strSQL += "WHERE ";
                    if (ClientID != 0)
                    {
                        strSQL += "FromClientID=@ClientID and ";
                    }
                    strSQL += "FromBankID = @BankID AND TranDate <= @TranDate ";
                    strSQL += "AND ReconcileDate1 IS NULL ";

                    strSQL += "Order By TranDate ";
                    // Parameters are bound on the adapter's own command. The same ClientID test
                    // used in the text decides whether @ClientID is added.
                    daAttend.SelectCommand = new System.Data.SqlClient.SqlCommand(strSQL, conna);
                    if (ClientID != 0)
                    {
                        daAttend.SelectCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                        daAttend.SelectCommand.Parameters["@ClientID"].Value = ClientID;
                    }
                    daAttend.SelectCommand.Parameters.Add(new SqlParameter("@BankID", SqlDbType.Int));
                    daAttend.SelectCommand.Parameters["@BankID"].Value = BankID;
                    daAttend.SelectCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                    daAttend.SelectCommand.Parameters["@TranDate"].Value = ReconcileDate;
                    daAttend.Fill(dtbl);
                }
                else
                {
                    // Any Entriestype other than "Unreconciled", including "Reconciled" and any
                    // other text, lands here. It returns only entries with a reconcile date, each
                    // marked 'true'.
                    strSQL = "";
                    strSQL += "SELECT CR.ID,0 as TranID, TranDate, ";
                    strSQL += "'Receipt' As TranType, '' as DOCNO, ";
                    strSQL += "RefNo, Amount as Debit, 0 as Credit, ";
                    strSQL += "Case when Narrative <> '' then Narrative else N.Name end as Narration, 'true' as Reconciled, ReconcileDate,'Single Receipt' as Type,'' as Name,'' as Reverse,ClientID as CID ";
                    strSQL += "FROM ClientReceipt CR ";
                    strSQL += "Left join Client C on CR.ClientID=C.ID ";
                    strSQL += "Left join Name N on C.NameID=N.ID ";
                    strSQL += "WHERE ";
                    if (ClientID != 0)
                    {
                        strSQL += "ClientID=@ClientID and ";
                    }
                    strSQL += "BankID = @BankID AND TranDate <= @TranDate ";

                    strSQL += "AND ReconcileDate IS NOT NULL ";

                    strSQL += "UNION ";
                    strSQL += "SELECT CP.ID,0 as TranID, Trandate, ";
                    strSQL += "'Payment' As TranType, '' as DOCNO, ";
                    strSQL += "RefNo, 0 as Debit, Amount as Credit, ";
                    strSQL += "Case when Narrative <> '' then Narrative else N.Name end as Narration, 'true' as Reconciled, ReconcileDate,'Single Payment' as Type,'' as Name,'' as Reverse,ClientID as CID  ";
                    strSQL += "FROM ClientPayments CP ";
                    strSQL += "Left join Client C on CP.ClientID=C.ID ";
                    strSQL += "Left join Name N on C.NameID=N.ID ";
                    strSQL += "WHERE ";
                    if (ClientID != 0)
                    {
                        strSQL += "ClientID=@ClientID and ";
                    }
                    strSQL += "BankID = @BankID AND TranDate <= @TranDate ";

                    strSQL += "AND ReconcileDate IS NOT NULL ";

                    strSQL += "UNION ";
                    strSQL += "SELECT CT.ID,0 as TranID, TranDate, ";
                    strSQL += "'Transfer To' As TranType, '' as DOCNO, ";
                    strSQL += "RefNo, Amount as Debit, 0 as Credit, ";
                    strSQL += "Case when Narrative <> '' then Narrative else N.Name end as Narration, 'true' as Reconciled, ReconcileDate2 as ReconcileDate,'Transfer Receipt' as Type,'' as Name,'' as Reverse,ToClientID as CID ";
                    strSQL += "FROM ClientTransfers CT ";
                    strSQL += "Left join Client C on CT.ToClientID=C.ID ";
                    strSQL += "Left join Name N on C.NameID=N.ID ";
                    strSQL += "WHERE ";
                    if (ClientID != 0)
                    {
                        strSQL += "ToClientID=@ClientID and ";
                    }
                    strSQL += "ToBankID = @BankID AND TranDate <= @TranDate ";

                    strSQL += "AND ReconcileDate2 IS NOT NULL ";

                    strSQL += "UNION ";
                    strSQL += "SELECT CT.ID,0 as TranID, Trandate, ";
                    strSQL += "'Transfer From' As TranType, '' as DOCNO, ";
                    strSQL += "RefNo, 0 as Debit, Amount as Credit, ";
                    strSQL += "Case when Narrative <> '' then Narrative else N.Name end as Narration, 'true' as Reconciled, ReconcileDate1 as ReconcileDate, 'Transfer Payment' as Type,'' as Name,'' as Reverse,FromClientID as CID ";
                    strSQL += "FROM ClientTransfers CT ";
                    strSQL += "Left join Client C on CT.FromClientID=C.ID ";
                    strSQL += "Left join Name N on C.NameID=N.ID ";
                    strSQL += "WHERE ";
                    if (ClientID != 0)
                    {
                        strSQL += "FromClientID=@ClientID and ";
                    }
                    strSQL += "FromBankID = @BankID AND TranDate <= @TranDate ";
                    strSQL += "AND ReconcileDate1 IS NOT NULL ";

                    strSQL += "Order By TranDate ";
                    daAttend.SelectCommand = new System.Data.SqlClient.SqlCommand(strSQL, conna);
                    if (ClientID != 0)
                    {
                        daAttend.SelectCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                        daAttend.SelectCommand.Parameters["@ClientID"].Value = ClientID;
                    }
                    daAttend.SelectCommand.Parameters.Add(new SqlParameter("@BankID", SqlDbType.Int));
                    daAttend.SelectCommand.Parameters["@BankID"].Value = BankID;
                    daAttend.SelectCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                    daAttend.SelectCommand.Parameters["@TranDate"].Value = ReconcileDate;
                    daAttend.Fill(dtbl);
                }
                // The totals reader is closed only now, after Fill has used the other connection.
                // sqlConn is not closed on this path; the next data method closes it before
                // reopening.
                rdr.Close();
                sqlComm.Dispose();
                conna.Close();
                daAttend.Dispose();
                Cursor.Current = Cursors.Default;
                return dtbl;
            }
            catch (SqlException err)
            {
                // Failure handling is the same as in FetchGridData: ErrorMsg holds the exception
                // text and null is returned.
                ErrorMsg = err.ToString();
                if (rdr != null)
                    rdr.Close();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
        }

        /// <summary>
        /// Returns the net movement for one client on one bank up to ReconcileDate: receipts and
        /// incoming transfers minus payments and outgoing transfers. Unlike the grid fetches it
        /// does not touch NominalAccBalance. ClientID is always filtered, so 0 matches only rows
        /// stored with client 0.
        /// </summary>
        public double GetNominalBalance(int ClientID, int BankID, DateTime ReconcileDate)
        {
            // A zero BankID returns before any connection work, leaving the cursor and ErrorMsg as
            // they were.
            if(BankID==0) return 0;
			
            string strSQL;
            double dblAmount=0,dblDebit=0,dblCredit=0;
            SqlDataReader rdr = null;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;
                // An open connection is closed and reopened so Open never runs on an already open
                // connection.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                // UNION ALL yields four single-row totals. UNION would merge any two that happened
                // to be equal.
                strSQL = "SELECT Sum(Amount) Debit, 0 Credit ";
                strSQL += "FROM ClientReceipt WHERE ";
                strSQL += "ClientID=@ClientID AND BankID = @BankID AND ";
                strSQL += "TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT 0 Debit, Sum(Amount) Credit ";
                strSQL += "FROM ClientPayments WHERE ";
                strSQL += "ClientID=@ClientID AND BankID = @BankID AND ";
                strSQL += "TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT Sum(Amount) Debit, 0 Credit ";
                strSQL += "FROM ClientTransfers WHERE ";
                strSQL += "ToClientID=@ClientID AND ToBankID = @BankID AND ";
                strSQL += "TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT 0 Debit, Sum(Amount) Credit ";
                strSQL += "FROM ClientTransfers WHERE ";
                strSQL += "FromClientID=@ClientID AND FromBankID = @BankID AND ";
                strSQL += "TranDate <= @TranDate ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = ClientID;
                sqlComm.Parameters.Add(new SqlParameter("@BankID", SqlDbType.Int));
                sqlComm.Parameters["@BankID"].Value = BankID;
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters["@TranDate"].Value = ReconcileDate;
                rdr = sqlComm.ExecuteReader();
                while (rdr.Read())
                {
                    // Example: receipts 300, payments 120, transfers in NULL (read as 0) and out
                    // 30 give 300 - 120 + 0 - 30 = 150.
                    dblDebit = SetDoubleValue(rdr["Debit"]);
                    dblCredit = SetDoubleValue(rdr["Credit"]);
                    if (dblDebit!=0)
                        dblAmount += dblDebit;
                    if (dblCredit != 0)
                        dblAmount -= dblCredit;
                }
                rdr.Close();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return dblAmount;
            }
            catch (SqlException err)
            {
                // On a SqlException the result is 0 with ErrorMsg set. A real zero balance returns
                // the same value, so only ErrorMsg tells the two apart.
                ErrorMsg = err.ToString();
                if (rdr != null)
                    rdr.Close();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return 0;
            }
        }
        /// <summary>
        /// Bank-wide version of the method above: the same four totals with no client filter, so
        /// entries of every client on the bank are netted together. BankID 0 and a SqlException
        /// both return 0.
        /// </summary>
        public double GetNominalBalance(int BankID, DateTime ReconcileDate)
        {
            if(BankID==0) return 0;
			
            string strSQL;
            double dblAmount=0,dblDebit=0,dblCredit=0;
            SqlDataReader rdr = null;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                strSQL = "SELECT Sum(Amount) Debit, 0 Credit ";
                strSQL += "FROM ClientReceipt WHERE ";
                strSQL += "BankID = @BankID AND ";
                strSQL += "TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT 0 Debit, Sum(Amount) Credit ";
                strSQL += "FROM ClientPayments WHERE ";
                strSQL += "BankID = @BankID AND ";
                strSQL += "TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT Sum(Amount) Debit, 0 Credit ";
                strSQL += "FROM ClientTransfers WHERE ";
                strSQL += "ToBankID = @BankID AND ";
                strSQL += "TranDate <= @TranDate ";
                strSQL += "Union All ";
                strSQL += "SELECT 0 Debit, Sum(Amount) Credit ";
                strSQL += "FROM ClientTransfers WHERE ";
                strSQL += "FromBankID = @BankID AND ";
                strSQL += "TranDate <= @TranDate ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@BankID", SqlDbType.Int));
                sqlComm.Parameters["@BankID"].Value = BankID;
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters["@TranDate"].Value = ReconcileDate;
                rdr = sqlComm.ExecuteReader();
                while (rdr.Read())
                {
                    dblDebit = SetDoubleValue(rdr["Debit"]);
                    dblCredit = SetDoubleValue(rdr["Credit"]);
                    if (dblDebit != 0)
                        dblAmount += dblDebit;
                    if (dblCredit != 0)
                        dblAmount -= dblCredit;
                }
                rdr.Close();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return dblAmount;
            }
            catch (SqlException err)
            {
                ErrorMsg = err.ToString();
                if (rdr != null)
                    rdr.Close();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return 0;
            }
        }
        /// <summary>
        /// Loads receipts for one client, bank and RefNo up to ReconcileDate and copies each row
        /// into the shared row fields. With several rows the fields end up holding the last row's
        /// values; with none they keep what they had. ClientID 0 returns at once. Amount is read
        /// into the credit field here.
        /// </summary>
        private void GetSingleReceipt(int BankID, int ClientID, string strRefNo, DateTime ReconcileDate, string strReverse)
        {
            if (ClientID == 0) return;

            string strSQL;
            DataSet ds = new DataSet();
            // This is a separate connection built from Connection's connection string. It is
            // opened before the try block, so a failure to open leaves the method as an exception
            // rather than through the catch.
            SqlConnection Conn = new SqlConnection(this.Connection.ConnectionString);
            if (Conn.State == ConnectionState.Open)
            {
                Conn.Close();
            }
            Conn.Open();
            SqlCommand Cmd = new SqlCommand();
            Cmd.Connection = Conn;
            try
            {
                strSQL = "Select J.ID,0 as TranID,J.TranDate,'Receipt' as TranType,'' as DocNo,J.RefNo, ";
				strSQL += "J.Narrative,J.ReconcileDate,J.Reconciled, ";
				strSQL += "Amount as Credit,0 as Debit,";
				strSQL += "N.Name from ClientReceipt J ";
				strSQL += "Left Join Client C on J.ClientID=C.ID ";
				strSQL += "Left Join Name N on C.NameID=N.ID ";
				if (strReverse == "Yes") {
					strSQL += "where J.BankID=@BankID and J.ClientID=@ClientID and J.RefNo=@RefNo and J.TranDate <= @TranDate ";
				}
				else {
					strSQL += "where J.BankID=@BankID and J.ClientID=@ClientID and J.RefNo=@RefNo and J.TranDate <= @TranDate ";
				}
                SqlDataAdapter da = new SqlDataAdapter(strSQL, Conn);
                da.SelectCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                da.SelectCommand.Parameters["@ClientID"].Value = ClientID;
                da.SelectCommand.Parameters.Add(new SqlParameter("@BankID", SqlDbType.Int));
                da.SelectCommand.Parameters["@BankID"].Value = BankID;
                da.SelectCommand.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                da.SelectCommand.Parameters["@RefNo"].Value = strRefNo;
                da.SelectCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                da.SelectCommand.Parameters["@TranDate"].Value = ReconcileDate;
                da.Fill(ds);
                da.Dispose();

                // i holds the row count and j walks from 0 to i - 1, so an empty result skips the
                // loop.
                for (int i = ds.Tables[0].Rows.Count, j = 0; j <= i - 1; j++)
                {
                    intpID = Convert.ToInt32(ds.Tables[0].Rows[j]["ID"]);
                    intpTranID = Convert.ToInt32(ds.Tables[0].Rows[j]["TranID"]);
                    dtpTranDate = Convert.ToDateTime(ds.Tables[0].Rows[j]["TranDate"]);
                    strpTranType = Convert.ToString(ds.Tables[0].Rows[j]["TranType"]);
                    strpDocNo = Convert.ToString(ds.Tables[0].Rows[j]["DocNo"]);
                    strpRefNo = Convert.ToString(ds.Tables[0].Rows[j]["RefNo"]);
                    dblpTempCr = SetDoubleValue(ds.Tables[0].Rows[j]["Credit"]);
                    dblpTempDr = SetDoubleValue(ds.Tables[0].Rows[j]["Debit"]);
                    strpNarration = Convert.ToString(ds.Tables[0].Rows[j]["Narrative"]);
                    // A blank narration is replaced by the client's Name; otherwise a non-empty
                    // Name is put in front, joined by " - ".
                    if (strpNarration.Trim() == "")
                        strpNarration = Convert.ToString(ds.Tables[0].Rows[j]["Name"]);
                    else
                    {
                        if (Convert.ToString(ds.Tables[0].Rows[j]["Name"]) != "")
                            strpNarration = Convert.ToString(ds.Tables[0].Rows[j]["Name"]) + " - " + strpNarration;
                    }
                    if (ds.Tables[0].Rows[j]["ReconcileDate"] == DBNull.Value)
                        dtpReconcileDate = Convert.ToDateTime(null);
                    else
                        dtpReconcileDate = Convert.ToDateTime(ds.Tables[0].Rows[j]["ReconcileDate"]);
                    // Reconciled text "Yes" maps to true; NULL, "No" and any other text leave it
                    // false.
                    boolpReconciled = false;
                    if (ds.Tables[0].Rows[j]["Reconciled"] == DBNull.Value)
                        boolpReconciled = false;
                    else if (Convert.ToString(ds.Tables[0].Rows[j]["Reconciled"]) == "No")
                        boolpReconciled = false;
                    else if (Convert.ToString(ds.Tables[0].Rows[j]["Reconciled"]) == "Yes")
                        boolpReconciled = true;
                }
                ds.Dispose();
                Cmd.Dispose();
                Conn.Close();
            }
            catch (SqlException err)
            {
                // ErrorMsg is the only signal of failure, because the method returns nothing.
                ErrorMsg = err.ToString();
                ds.Dispose();
                Cmd.Dispose();
                Conn.Close();
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Reports whether the Journal holds more than one 'Receipt' row with TranSubtype 'Master
        /// Control' for the given DocNo. Two or more rows give true; zero or one give false. An
        /// empty DocNo returns false without a query, and a SqlException also returns false with
        /// ErrorMsg set.
        /// </summary>
        private bool IsMultipleReceipt(string strDocNo)
        {
            bool boolMultRec = false;
            if (strDocNo == "")
                return boolMultRec;
            string strSQL;
            DataSet ds = new DataSet();
            // Works on its own connection built from Connection's connection string, opened before
            // the try block.
            SqlConnection con = new SqlConnection(this.Connection.ConnectionString);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            try
            {
                strSQL = "Select DocNo from Journal ";
                strSQL += "where trantype='Receipt' and TranSubtype='Master Control' ";
                strSQL += "and DocNo=@DocNo ";
                strSQL += "AND TranDate <= @TranDate";

                SqlDataAdapter da = new SqlDataAdapter(strSQL, con);
                da.SelectCommand.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                da.SelectCommand.Parameters["@DocNo"].Value = strDocNo;
                da.SelectCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                // Binding @TranDate to SqlDateTime.MaxValue makes the date condition accept every
                // stored date, so only rows with a NULL TranDate are left out.
                da.SelectCommand.Parameters["@TranDate"].Value = System.Data.SqlTypes.SqlDateTime.MaxValue;
                da.Fill(ds);
                da.Dispose();
                int i = ds.Tables[0].Rows.Count;
                if (i > 1)
                    boolMultRec = true;
                ds.Dispose();
                cmd.Dispose();
                con.Close();
                return boolMultRec;
            }
            catch (SqlException err)
            {
                ErrorMsg = err.ToString();
                ds.Dispose();
                cmd.Dispose();
                con.Close();
                Cursor.Current = Cursors.Default;
                return boolMultRec;
            }
        }
        double SetDoubleValue(object Val)
        {
            double dblVal = 0;
            try
            {
                dblVal = Convert.ToDouble(Val);
            }
            catch { }
            return dblVal;
        }
        /// <summary>
        /// Falls back to 1 January of year 1, which equals DateTime.MinValue, the class's no-date
        /// value, when conversion fails, for example on DBNull.
        /// </summary>
        DateTime SetDateTimeValue(object Val)
        {
            DateTime dtVal = new DateTime(1, 1, 1);
            try
            {
                dtVal = Convert.ToDateTime(Val);
            }
            catch { }
            return dtVal;
        }
        /// <summary>
        /// Falls back to 0 when conversion fails, for example on DBNull. Convert.ToInt32 rounds a
        /// fractional value to the nearest integer, and halves go to the even neighbour.
        /// </summary>
        int SetIntegerValue(object Val)
        {
            int intVal = 0;
            try
            {
                intVal = Convert.ToInt32(Val);
            }
            catch { }
            return intVal;
        }
        /// <summary>
        /// Asks UserLock to insert a lock with code "BT" and number 0 for UserID on the current
        /// connection. When Insertlock returns false, ErrorMsg holds the lock object's own message
        /// followed by a line ending in "is already working on Bank Transfer". Any exception also
        /// gives false.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool blnRetValue;
                //Lock the Table
                UserLock objLock = new UserLock();
                objLock.Connection = sqlConn;
                objLock.UserID = UserID;
                objLock.LockCode = "BT";
                objLock.LockUNO = 0;
                blnRetValue = objLock.Insertlock();
                if (!blnRetValue)
                {
                    ErrorMsg = objLock.ErrorMsg + "\nis already working on Bank Transfer";
                }
                return blnRetValue;
            }
            catch (Exception Ex)
            {
                ErrorMsg = Ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Calls Releaselock with the same LockCode, LockUNO and UserID fields that SetLock sets. A
        /// false result from Releaselock leaves ErrorMsg untouched; only an exception writes it.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool blnRetValue;
                //Release the lock on the Table
                UserLock objLock = new UserLock();
                objLock.Connection = sqlConn;
                objLock.UserID = UserID;
                objLock.LockCode = "BT";
                objLock.LockUNO = 0;
                blnRetValue = objLock.Releaselock();
                return blnRetValue;
            }
            catch (Exception Ex)
            {
                ErrorMsg = Ex.ToString();
                return false;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The running balance the grid fetches add into. Setting it before a fetch, for example to
        /// 0, makes it hold the total for that call alone.
        /// </summary>
        public double NominalAccBalance
        {
            get { return dblAccountBal; }
            set { dblAccountBal = value; }
        }
        /// <summary>
        /// Stored and returned as given; no method in this class reads or computes it.
        /// </summary>
        public double OutstandingPayment
        {
            get { return dblOutPayment; }
            set { dblOutPayment = value; }
        }
        /// <summary>
        /// Stored and returned as given; no method in this class reads or computes it.
        /// </summary>
        public double OutstandingReceipt
        {
            get { return dblOutReceipt; }
            set { dblOutReceipt = value; }
        }
        /// <summary>
        /// Stored and returned as given; no method in this class reads or computes it.
        /// </summary>
        public double ReconciledBalance
        {
            get { return dblReconciledBal; }
            set { dblReconciledBal = value; }
        }
        /// <summary>
        /// Passed to UserLock by SetLock and ReleaseLock; the queries do not use it.
        /// </summary>
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }
        /// <summary>
        /// Gets or sets the SQL connection for this instance
        /// </summary>
        public SqlConnection Connection
        {
            get { return sqlConn; }
            set { sqlConn = value; }
        }
        /// <summary>
        /// Gets or sets the error message
        /// </summary>
        public string ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }
        #endregion
    }
}

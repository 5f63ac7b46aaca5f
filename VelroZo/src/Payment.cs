/*
 * Loads, lists and unwinds supplier payments held in the Journal table, all through one
 * caller-supplied SqlConnection that every method shares. Most fetch methods put a new SqlCommand
 * in the shared sqlComm field, open the connection if it is closed, and copy reader rows into
 * typed DataTables or into this object's fields. SQL errors become ErrorMsg text plus a null or
 * false return. FetchData loads the payment by ID and sets TranID, which FetchNominalAnalysisData
 * then needs to list the analysis lines, and FetchLinkedOutlayData lists the WIP rows tied to one
 * Journal line. ReverseAllocation joins a transaction opened by BeginTransaction, or opens and
 * commits its own when none is open. ReverseBalances runs on whatever command sqlComm holds, and
 * the caller ends a shared transaction with CommitTransaction or RollbackTransaction.
 */
namespace VelroZo
{
    using System;
    using System.Data.SqlClient;
    using System.Data;
    using System.Windows.Forms;

    /// <summary>
    ///    Payment Class that implements the Journal payment records and it's
    ///    methods to retrieve them
    /// </summary>
    public partial class Payment
    {
        /// <summary>
        /// Journal row ID of the payment; FetchData and FetchPaymentData look the payment up by it,
        /// and ReverseAllocation matches it against Allocation.AdjID.
        /// </summary>
        private int intID;
        /// <summary>
        /// Transaction number of the payment, filled by FetchData; FetchNominalAnalysisData selects
        /// the analysis lines by it, so it must be set before those lines are listed.
        /// </summary>
        private int intTranID;
        private DateTime dtTranDate;
        /// <summary>
        /// For a current-year row, FetchData and FetchGridData show period 9999 as "Future Period"
        /// instead of the period table's description.
        /// </summary>
        private int intPeriodNo;
        /// <summary>
        /// FetchGridData also uses this field as scratch for each row, so after a grid fetch
        /// PeriodDesc holds the description of the last row listed.
        /// </summary>
        private string strPeriodDesc;
        /// <summary>
        /// Filled from the DocNo column by FetchData.
        /// </summary>
        private string strChequeNo;
        private string strRefNo;
        private string strPayType;
        private int intSupplierID;
        private string strSupplierCode;
        private string strSupplierName;
        /// <summary>
        /// Backs both NominalID and AnalysisID.
        /// </summary>
        private int intNominalID;
        private string strNarration;
        private double dblNetAmount;
        private double dblVATAmount;
        private double dblGrossAmount;
        private int intVATID;
        private string strVATCode;
        private double dblVATRate;
        private string strPayee;

        /// <summary>
        /// Supplied through Connection; the methods open and close it themselves, so callers should
        /// not rely on it staying open between calls.
        /// </summary>
        private SqlConnection sqlConn;
        /// <summary>
        /// Replaced by every fetch method except FetchPaymentData, and by BeginTransaction. Calling
        /// one of those fetches between BeginTransaction and the commit replaces the
        /// transaction-bound command and closes the connection, which rolls the open transaction
        /// back.
        /// </summary>
        private SqlCommand sqlComm;
        /// <summary>
        /// Only written on failure (or "No Record Found" in FetchData), never cleared on success,
        /// so it can hold text from an earlier call.
        /// </summary>
        private string strErrMsg = string.Empty;
        /// <summary>
        /// Set when the payment is negative: FetchInvoiceData then lists no documents to allocate.
        /// </summary>
        public bool boolNegativePayment = false;
        /// <summary>
        /// Set by BeginTransaction, or by ReverseAllocation when it opens its own transaction.
        /// </summary>
        private SqlTransaction sqlTran;
        /// <summary>
        /// True only between a successful BeginTransaction and a CommitTransaction or
        /// RollbackTransaction that runs without error; ReverseAllocation reads it to decide
        /// whether to open, commit and roll back by itself.
        /// </summary>
        private bool boolInTran;
        private int intWIPBatchID;
        private double dblDiscAmount;
        private int intUserID;
        private bool boolRelateUser;
        /// <summary>
        /// FetchData sets "C" for a current-year row and "L" for any other flag.
        /// </summary>
        private string strYearFlag;

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// ID
        /// </summary>
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// TranID
        /// </summary>
        public int TranID
        {
            get { return intTranID; }
            set { intTranID = value; }
        }


        /// <summary>
        /// This property corresponds to the mebmer variable
        /// TranDate
        /// </summary>
        public DateTime TranDate
        {
            get { return dtTranDate; }
            set { dtTranDate = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// PeriodNo
        /// </summary>
        public int PeriodNo
        {
            get { return intPeriodNo; }
            set { intPeriodNo = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// PeriodDesc
        /// </summary>
        public string PeriodDesc
        {
            get { return strPeriodDesc; }
            set { strPeriodDesc = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// RefNo
        /// </summary>
        public string RefNo
        {
            get { return strRefNo; }
            set { strRefNo = value; }
        }

        
        /// <summary>
        /// This property corresponds to the mebmer variable
        /// Paytype
        /// </summary>
        public string PayType
        {
            get { return strPayType; }
            set { strPayType = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// SupplierID
        /// </summary>
        public int SupplierID
        {
            get { return intSupplierID; }
            set { intSupplierID = value; }
        }

        
        /// <summary>
        /// This property corresponds to the mebmer variable
        /// SupplierCode
        /// </summary>
        public string SupplierCode
        {
            get { return strSupplierCode; }
            set { strSupplierCode = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// SupplierName
        /// </summary>
        public string SupplierName
        {
            get { return strSupplierName; }
            set { strSupplierName = value; }
        }


        /// <summary>
        /// This property corresponds to the mebmer variable
        /// NominalID
        /// </summary>
        public int NominalID
        {
            get { return intNominalID; }
            set { intNominalID = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// AnalysisID
        /// </summary>
        public int AnalysisID
        {
            // Reads and writes the same field as NominalID, so setting either one changes what
            // both return.
            get { return intNominalID; }
            set { intNominalID = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// NetAmount
        /// </summary>
        public double NetAmount
        {
            get { return dblNetAmount; }
            set { dblNetAmount = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// VATID
        /// </summary>
        public int VATID
        {
            get { return intVATID; }
            set { intVATID = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// VATCode
        /// </summary>
        public string VATCode
        {
            get { return strVATCode; }
            set { strVATCode = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// VATRate
        /// </summary>
        public double VATRate
        {
            get { return dblVATRate; }
            set { dblVATRate = value; }
        }


        /// <summary>
        /// This property corresponds to the mebmer variable
        /// VATAmount
        /// </summary>
        public double VATAmount
        {
            get { return dblVATAmount; }
            set { dblVATAmount = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// GrossAmount
        /// </summary>
        public double GrossAmount
        {
            get { return dblGrossAmount; }
            set { dblGrossAmount = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// Narration
        /// </summary>
        public string Narration
        {
            get { return strNarration; }
            set { strNarration = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// Connection
        /// </summary>
        /// 
        public SqlConnection Connection
        {
            // Must be set before any other method is called, since every database call goes
            // through this connection.
            get { return sqlConn; }
            set { sqlConn = value; }
        }

        /// <summary>
        /// This property corresponds to the mebmer variable
        /// ErrMsgs
        /// </summary>
        public string ErrorMsg
        {
            // Most failures store the exception's full ToString text, stack trace included;
            // FetchPaymentData stores only the message.
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        /// <summary>
        /// FetchData keeps the previous value when the column cannot be converted, for example when
        /// it is NULL.
        /// </summary>
        public double ConversionRate { get; set; }

        public string Payee
        {
            get { return strPayee; }
            set { strPayee = value; }
        }

        //This will tell in the UI that Record is from previous year or not
        public string YearFlag
        {
            get { return strYearFlag; }
            set { strYearFlag = value; }
        }

        public double DiscAmount
        {
            get { return dblDiscAmount; }
            set { dblDiscAmount = value; }
        }

        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }

        public bool RelateUser
        {
            get { return boolRelateUser; }
            set { boolRelateUser = value; }
        }

        /// <summary>
        /// Starts a transaction on a newly opened connection. Until CommitTransaction or
        /// RollbackTransaction, the methods that test boolInTran reuse it and leave the commit or
        /// rollback to the caller.
        /// </summary>
        public bool BeginTransaction()
        {
            try
            {
                // Closing a SqlConnection rolls back any transaction still pending on it, so the
                // new transaction always starts on a fresh open.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                // SqlClient rejects a command on a connection with a pending local transaction
                // unless the command's Transaction is set, so the command is bound here and later
                // reused by ReverseBalances and ReverseAllocation.
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                sqlComm.Transaction = sqlTran;
                boolInTran = true;
                return true;
            }
            catch (Exception e)
            {
                // Any failure, a null Connection included, comes back as ErrorMsg text and a false
                // return instead of an exception.
                ErrorMsg = e.ToString();
                return false;
            }
        }

        public void CommitTransaction()
        {
            try
            {
                // Needs sqlTran and sqlComm from BeginTransaction or a standalone
                // ReverseAllocation; without them the resulting exception is caught and only
                // recorded in ErrorMsg.
                sqlTran.Commit();
                sqlComm.Dispose();
                this.Connection.Close();
                // Reached only when commit, dispose and close all succeed; if any of them throws,
                // boolInTran stays true.
                boolInTran = false;
            }
            catch (Exception e)
            {
                // There is no return value and nothing is rethrown, so ErrorMsg is the only way a
                // caller can see that the commit failed.
                ErrorMsg = e.ToString();
            }
        }

        public void RollbackTransaction()
        {
            try
            {
                // Same preconditions and error handling as CommitTransaction.
                sqlTran.Rollback();
                sqlComm.Dispose();
                this.Connection.Close();
                boolInTran = false;
            }
            catch (Exception e)
            {
                ErrorMsg = e.ToString();
            }
        }

        /// <summary>
        /// Undoes the balance effects of the payment and its linked outlays, keyed by TranID and
        /// ID, so it must run inside the open transaction before those rows change. With
        /// RelateUser off it does nothing; any exception becomes a false return.
        /// </summary>
        private bool ReverseBalances()
        {
            try
            {
                if (boolRelateUser)
                {
                    // Runs on sqlComm as it currently stands, so sqlComm must still be the
                    // transaction-bound command from BeginTransaction when this is called.
                    Functions.UpdateNomAnalBalance(sqlComm, true, intTranID, "Payment");
                    // The payment lowered the supplier balance, so reversing adds its gross back.
                    Functions.UpdateSupplierBalance(sqlComm, false, intID);

                    // Linked Outlays
                    Functions.UpdateClientWIPBalance(sqlComm, true, intID);
                    Functions.UpdateJobWIPBalance(sqlComm, true, intID);
                    Functions.UpdateWIPAnalBalance(sqlComm, true, intID);
                }
                return true;
            }
            catch
            {
                // The exception is discarded and ErrorMsg is left unchanged, so a false return
                // carries no detail.
                return false;
            }
        }

        /// <summary>
        /// Rounds half away from zero to intDigit places, as the purchase documents do.
        /// </summary>
        public static double Round(double dblVal, int intDigit)
        {
            // ReverseAllocation uses this to round each Control line's share to 2 places.
            return PurchaseCreditNote.Round(dblVal, intDigit);
        }

        /// <summary>
        /// Takes back every allocation this payment made: each document's AllocAmount loses the
        /// allocated amount and discount, its Control lines lose their gross share, the payment's
        /// own AllocAmount and DiscAmount go to 0 and its Allocation rows are deleted.
        /// </summary>
        public bool ReverseAllocation()
        {
            string SqlStr;
            // dtAlloc holds one row per document this payment was allocated to; dtbl is refilled
            // with the Control lines of one document on each pass.
            DataTable dtAlloc = null;
            DataTable dtbl = null;
            SqlDataReader sqlRdr = null;

            // Only SqlException is caught below; any other exception propagates with the wait
            // cursor still showing.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Outside a caller's transaction the method opens its own, so the whole reversal
                // either commits or rolls back as one unit in both cases.
                if (!boolInTran)
                {
                    if (this.Connection.State == ConnectionState.Open)
                    {
                        this.Connection.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }
                // Update document allocation reducing the allocation & discount amount
                SqlStr = "UPDATE Journal SET Journal.AllocAmount = abs(J.AllocAmount) - A.Amount - A.Discount ";
                // abs() is taken before subtracting, so a document whose AllocAmount is stored
                // negative still ends with a positive remainder: -300 with Amount 200 and Discount
                // 10 becomes 90.
                SqlStr += "FROM Journal J, Allocation A WHERE A.DocID = J.ID AND A.AdjID = @AdjID AND A.AdjTranType = 'Payment' ";
                sqlComm.CommandText = SqlStr;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = intID;
                sqlComm.ExecuteNonQuery();

                // The Allocation rows still exist here because they are only deleted at the end.
                // The amounts come from Allocation, not from the Journal.AllocAmount that was just
                // changed.
                SqlStr = "SELECT J.ID, J.TranID, J.TranType, J.GrossAmount, A.DocID, ";
                SqlStr += "A.Amount AllocAmount, Discount FROM Allocation A, Journal J ";
                SqlStr += "WHERE A.AdjID = @AdjID AND A.AdjTranType = 'Payment' ";
                SqlStr += "AND A.DocID = J.ID ";
                sqlComm.CommandText = SqlStr;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = intID;
                sqlRdr = sqlComm.ExecuteReader();

                // Rows are buffered and the reader closed before the loop, because by default a
                // SqlConnection cannot run the per-document commands while a reader is open on it.
                dtAlloc = new DataTable();
                dtAlloc.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtAlloc.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                dtAlloc.Columns.Add("TranType", System.Type.GetType("System.String"));
                dtAlloc.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dtAlloc.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
                dtAlloc.Columns.Add("DiscAmount", System.Type.GetType("System.Double"));
                while (sqlRdr.Read())
                {
                    dtAlloc.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]),
                                                      Convert.ToInt32(sqlRdr["TranID"]),
                                                      Convert.ToString(sqlRdr["TranType"]),
                                                      Convert.ToDouble(sqlRdr["GrossAmount"]),
                                                      Convert.ToDouble(sqlRdr["AllocAmount"]),
                                                      Convert.ToDouble(sqlRdr["Discount"])
                                                  });
                }
                sqlRdr.Close();

                dtbl = new DataTable();
                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("Amount", System.Type.GetType("System.Double"));

                // Example: a document of gross 1000 with Control lines of 600 and 400, settled by
                // 500 plus a 20 discount, has those lines reduced by 312 and 208.
                foreach (DataRow dr in dtAlloc.Rows)
                {
                    // Get the gross amount of each cost centre's Control line of the document
                    SqlStr = "SELECT ID, GrossAmount FROM Journal ";
                    SqlStr += "WHERE TranID = @TranID AND TranType = @TranType ";
                    SqlStr += "AND TranSubType = 'Control' ";
                    sqlComm.CommandText = SqlStr;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = Convert.ToInt32(dr["TranID"]);
                    sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                    sqlComm.Parameters["@TranType"].Value = Convert.ToString(dr["TranType"]);
                    sqlRdr = sqlComm.ExecuteReader();
                    // Cleared for each document so that only that document's own Control lines are
                    // adjusted.
                    dtbl.Rows.Clear();
                    while (sqlRdr.Read())
                    {
                        dtbl.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]),
                                                      Convert.ToDouble(sqlRdr["GrossAmount"])});
                    }
                    sqlRdr.Close();

                    // Each Control line loses its gross share of (allocation + discount)
                    foreach (DataRow drc in dtbl.Rows)
                    {
                        SqlStr = "UPDATE Journal SET AllocAmount = abs(AllocAmount) - @AllocAmount ";
                        SqlStr += "WHERE ID = @ID ";
                        sqlComm.CommandText = SqlStr;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                        // Share = line gross × (allocated + discount) ÷ document gross, rounded to
                        // 2 places; because each line is rounded separately, the shares can add up
                        // to a penny more or less than the total.
                        sqlComm.Parameters["@AllocAmount"].Value = Round(Convert.ToDouble(drc["Amount"]) * (Convert.ToDouble(dr["AllocAmount"]) + Convert.ToDouble(dr["DiscAmount"])) / Convert.ToDouble(dr["GrossAmount"]), 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        sqlComm.Parameters["@ID"].Value = Convert.ToInt32(drc["ID"]);
                        sqlComm.ExecuteNonQuery();
                    }
                }
                dtAlloc.Dispose();
                dtbl.Dispose();

                // The allocation also added to the payment's own AllocAmount and DiscAmount
                SqlStr = "UPDATE Journal SET AllocAmount = 0, DiscAmount = 0 WHERE ID = @ID ";
                // Set to zero rather than reduced, because the DELETE below removes every
                // Allocation row of this payment in the same run.
                sqlComm.CommandText = SqlStr;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                sqlComm.ExecuteNonQuery();

                // Remove the allocation record
                SqlStr = "DELETE FROM Allocation WHERE AdjID = @AdjID AND ";
                // This runs last because both the document update and the Control-line loop find
                // their rows through these Allocation records.
                SqlStr += "AdjTranType = 'Payment' ";
                sqlComm.CommandText = SqlStr;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = intID;
                sqlComm.ExecuteNonQuery();

                // Only a transaction this method opened is committed here; inside BeginTransaction
                // the commit is left to the caller.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException er)
            {
                ErrorMsg = er.ToString();
                // The reader may still be open if a Control-line read failed, and it is closed so
                // that the connection is free for the rollback.
                if (sqlRdr != null && !sqlRdr.IsClosed) sqlRdr.Close();
                // Inside a caller's transaction nothing is rolled back here, so the caller has to
                // call RollbackTransaction after the false return.
                if (!boolInTran)
                {
                    // sqlTran.Connection is null once the transaction has already ended, for
                    // example after the server rolled it back on a severe error, and Rollback is
                    // then skipped.
                    if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                    if (sqlComm != null) sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;
                return false;
            }
        }
		
		/// <summary>
        /// This method is used to fetch the payment grid data filtered by bank and transaction year
        /// </summary>
        public DataTable FetchGridData(string BankSelection, string TransactionYear)
        {
            SqlDataReader objDataReader = null;
            DataTable dsResult = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Opens the connection only if it is closed, but always closes it at the end
                // whatever its state was on entry.
                sqlComm = new SqlCommand();
                // instantiating datatable object
                dsResult = new DataTable();

                sqlComm.Connection = sqlConn;
                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                string strSQL;

                strSQL = "SELECT J.ID, J.TranId, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
                strSQL += "J.DocNo, J.RefNo, J.PayType, J.TranType, J.SupplierID, SN.Name SupplierName, ";
                strSQL += "J.AnalysisID, A.Description AnalysisDesc, A.Code AnalysisCode, ";
                strSQL += "J.NominalID, N.Code NominalCode, N.Description  NominalDesc, ";
                strSQL += "J.NetAmount, J.VATAmount, J.GrossAmount, J.Narration, J.ReconcileDate, ";
                strSQL += "SC.Name CreaterName, J.YearFLag ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSQL += "LEFT OUTER JOIN Name SN ON S.NameID = SN.ID ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis A ON J.AnalysisID = A.ID ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "LEFT OUTER JOIN Staff SC ON J.CreatedBy = SC.ID ";
                // Only rows with TranSubType 'Master Control' are listed, and their NominalID is
                // the nominal that BankSelection is matched against.
                strSQL += "WHERE J.TranType = 'Payment' AND J.TranSubType = 'Master Control' ";

                // These are exact text matches; any other TransactionYear value adds no year
                // filter, so both years are listed.
                if (TransactionYear == "Current Year Transactions")
                    strSQL += "AND J.YEARFLAG = 'C' ";
                else if (TransactionYear == "Previous Year Transactions")
                    strSQL += "AND J.YEARFLAG = 'L' ";


                // The bank is matched on the nominal's description, not its code, and is passed as
                // a parameter; "All" or an empty string lists every bank.
                if ((BankSelection != "All") && (BankSelection != ""))
                    strSQL += "AND N.Description = @BankName ";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();

                // This must stay the same test as above, since the SQL refers to @BankName only
                // when that clause was added.
                if ((BankSelection != "All") && (BankSelection != ""))
                {
                    sqlComm.Parameters.Add(new SqlParameter("@BankName", SqlDbType.VarChar));
                    sqlComm.Parameters["@BankName"].Value = BankSelection;
                }

                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();
                //	Obtaining results
                objDataReader = sqlComm.ExecuteReader();

                // Creating Columns for the DataTable

                dsResult.Columns.Add("ID", System.Type.GetType("System.Int32"));
                // The order of these columns is the order of the values in Rows.Add below, so the
                // two must be changed together.
                dsResult.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dsResult.Columns.Add("DocNo", System.Type.GetType("System.String"));
                dsResult.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dsResult.Columns.Add("PayType", System.Type.GetType("System.String"));
                dsResult.Columns.Add("TranType", System.Type.GetType("System.String"));
                dsResult.Columns.Add("SupplierName", System.Type.GetType("System.String"));
                // Filled with the nominal code, four spaces, then the nominal description.
                dsResult.Columns.Add("BankCodeDesc", System.Type.GetType("System.String"));
                dsResult.Columns.Add("AnalysisCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("AnalysisDesc", System.Type.GetType("System.String"));
                dsResult.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("Narration", System.Type.GetType("System.String"));
                dsResult.Columns.Add("Reconciled", System.Type.GetType("System.String"));
                dsResult.Columns.Add("SupplierID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("NominalCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("NominalDesc", System.Type.GetType("System.String"));
                dsResult.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
                dsResult.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                dsResult.Columns.Add("YearFlag", System.Type.GetType("System.String"));


                while (objDataReader.Read())
                {
                    // Current-year rows with PeriodNo 9999 show "Future Period"; any row not
                    // flagged "C" shows "Previous Year" whatever its period.
                    if (Convert.ToString(objDataReader["YearFlag"]) == "C")
                    {
                        if (Convert.ToInt32(objDataReader["PeriodNo"]) == 9999)
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = Convert.ToString(objDataReader["PeriodDesc"]);
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }
                    string strAnalysisCode;
                    string strAnalysisDesc;

                    // A NULL or blank analysis description is shown as "Split Analysis" with an
                    // empty code.
                    if ((objDataReader["AnalysisDesc"] == System.DBNull.Value) || (objDataReader["AnalysisDesc"].ToString().Trim() == ""))
                    {
                        strAnalysisDesc = "Split Analysis";
                        strAnalysisCode = "";
                    }
                    else
                    {
                        strAnalysisDesc = Convert.ToString(objDataReader["AnalysisDesc"]);
                        strAnalysisCode = Convert.ToString(objDataReader["AnalysisCode"]);
                    }


                    string strReconciled;
                    // Any ReconcileDate value counts as reconciled, whatever the date.
                    if (objDataReader["ReconcileDate"] == System.DBNull.Value)
                        strReconciled = "No";
                    else
                        strReconciled = "Yes";
                    string strSupplierName = "";
                    strSupplierName = Convert.ToString(objDataReader["SupplierName"]);
                    // Convert.ToString gives an empty string for a NULL name, so a payment with no
                    // supplier shows its narration in the supplier column.
                    if (strSupplierName == "")
                    {
                        strSupplierName = Convert.ToString(objDataReader["Narration"]);
                    }

                    // ID, TranID, TranDate, SupplierID and PeriodNo must be non-NULL, because
                    // Convert throws on DBNull and that exception is not a SqlException caught
                    // here.
                    dsResult.Rows.Add
                    (
                        Convert.ToInt32(objDataReader["ID"]), Convert.ToInt32(objDataReader["TranID"]),
                        Convert.ToDateTime(objDataReader["TranDate"]),
                        Convert.ToString(objDataReader["DocNo"]),
                        Convert.ToString(objDataReader["RefNo"]), Convert.ToString(objDataReader["PayType"]),
                        Convert.ToString(objDataReader["TranType"]), strSupplierName,
                        Convert.ToString(objDataReader["NominalCode"]) + "    " +
                        Convert.ToString(objDataReader["NominalDesc"]), strAnalysisCode, strAnalysisDesc,
                        Convert.ToDouble(objDataReader["NetAmount"]), Convert.ToDouble(objDataReader["VATAmount"]),
                        Convert.ToDouble(objDataReader["GrossAmount"]), Convert.ToString(objDataReader["Narration"]),
                        strReconciled, Convert.ToInt32(objDataReader["SupplierID"]),
                        Convert.ToString(objDataReader["NominalCode"]), Convert.ToString(objDataReader["NominalDesc"]),
                        Convert.ToInt32(objDataReader["PeriodNo"]), strPeriodDesc,
                        Convert.ToString(objDataReader["CreaterName"]), Convert.ToString(objDataReader["YearFlag"])
                    );
                }

                objDataReader.Close(); // Close the reader
                sqlComm.Dispose();
                sqlConn.Close(); // Closing the Database connection
                Cursor.Current = Cursors.Default;
                return dsResult;
            }
            catch (SqlException sqlExec)
            {
                // On a SQL error the result is null, not an empty table, so callers must test for
                // null.
                ErrorMsg = sqlExec.ToString();
                if (objDataReader != null)
                    objDataReader.Close(); // Close the reader
                sqlComm.Dispose();
                sqlConn.Close(); // Closing the Database connection
                Cursor.Current = Cursors.Default;
                return null;
            }

        }

        /// <summary>
        /// Returns every Journal column of the row whose ID is this.ID as an untyped table, which
        /// is empty when no row matches, and leaves the sqlComm field untouched.
        /// </summary>
        public DataTable FetchPaymentData()
        {
            DataTable dt = new DataTable();
            try
            {

                Cursor.Current = Cursors.WaitCursor;
                string strSQL = "";
                strSQL = "Select * from Journal where ID=@ID ";

                // This local command hides the sqlComm field, so whatever command the field holds
                // is not replaced.
                SqlCommand sqlComm = new SqlCommand(strSQL, Connection);
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.ID;
                SqlDataAdapter da = new SqlDataAdapter(sqlComm);
                // Fill opens the connection if it is closed and closes it afterwards, so the
                // connection ends in the same state it started in.
                da.Fill(dt);
                Cursor.Current = Cursors.Default;
                return dt;
            }
            catch (SqlException sqlExec)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = sqlExec.Message;
                return null;
            }

        }

        /// <summary>
        /// This method is used to fetch details of the Payment on the basis of ID
        /// </summary>
        public bool FetchData()
        {
            SqlDataReader objDataReader = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;
                string strSQL;
                strSQL = "SELECT J.ID, J.TranID, J.TranDate, J.PeriodNo, PD.PeriodDesc, J.DocNo, J.RefNo, J.PayType, J.TranType, J.SupplierID, ";
                strSQL += "S.Code SupplierCode, SN.Name SupplierName, J.NominalID, N.Description NomDesc, J.Debit, ";
                strSQL += "J.Credit, J.NetAmount, J.VATAmount, J.GrossAmount, J.Narration, ";
                strSQL += "J.VATID, J.VATCode, J.VATRate, J.Payee, J.YearFLag,J.ConversionRate ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSQL += "LEFT OUTER JOIN Name SN ON S.NameID = SN.ID ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "WHERE J.ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                // The lookup uses intID, so ID must be set first; a successful load also sets
                // TranID, which FetchNominalAnalysisData needs.
                sqlComm.Parameters["@ID"].Value = intID;
                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                //	Obtaining results
                objDataReader = sqlComm.ExecuteReader(CommandBehavior.CloseConnection);

                // CommandBehavior.CloseConnection makes closing the reader also close the
                // connection, so the later sqlConn.Close calls find it already closed.
                if (objDataReader.Read())
                {
                    intID = Convert.ToInt32(objDataReader["ID"]);
                    intTranID = Convert.ToInt32(objDataReader["TranID"]);
                    intPeriodNo = Convert.ToInt32(objDataReader["PeriodNo"]);
                    // Any YearFlag other than "C", NULL included, is treated as last year and
                    // stored as "L".
                    if (Convert.ToString(objDataReader["YearFlag"]) == "C")
                    {
                        if (intPeriodNo == 9999)
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = Convert.ToString(objDataReader["PeriodDesc"]);

                        YearFlag = "C"; //For current year

                    }
                    else
                    {
                        strPeriodDesc = "Previous Year"; 

                        YearFlag = "L"; //For Last Year

                    }
                        dtTranDate = Convert.ToDateTime(objDataReader["TranDate"]);
                    strChequeNo = Convert.ToString(objDataReader["DocNo"]);
                    strRefNo = Convert.ToString(objDataReader["RefNo"]);
                    strPayType = Convert.ToString(objDataReader["PayType"]);
                    // SupplierID, NominalID and VATID go through Convert.ToInt32, so a NULL in any
                    // of them throws an exception that is not caught here.
                    intSupplierID = Convert.ToInt32(objDataReader["SupplierID"]);
                    strSupplierCode = Convert.ToString(objDataReader["SupplierCode"]);
                    strSupplierName = Convert.ToString(objDataReader["SupplierName"]);
                    intNominalID = Convert.ToInt32(objDataReader["NominalID"]);
                    strPayee = Convert.ToString(objDataReader["Payee"]);
                    strNarration = Convert.ToString(objDataReader["Narration"]);
                    dblNetAmount = Convert.ToDouble(objDataReader["NetAmount"]);
                    intVATID = Convert.ToInt32(objDataReader["VATID"]);
                    strVATCode = Convert.ToString(objDataReader["VATCode"]);
                    dblVATRate = Convert.ToDouble(objDataReader["VATRate"]);
                    dblVATAmount = Convert.ToDouble(objDataReader["VATAmount"]);
                    dblGrossAmount = Convert.ToDouble(objDataReader["GrossAmount"]);
                    // Only ConversionRate is guarded, so a NULL or unconvertible value leaves the
                    // property at its previous value instead of failing the whole load.
                    try
                    {
                        ConversionRate = Convert.ToDouble(objDataReader["ConversionRate"]);
                    }
                    catch
                    { }

                    objDataReader.Close(); // Close the reader
                    sqlComm.Dispose();
                    sqlConn.Close(); // Closing the Database connection
                    Cursor.Current = Cursors.Default;
                    return true;
                }
                else
                {
                    // A missing row is an ordinary false return with "No Record Found", unlike the
                    // SQL-error path, which stores the exception text.
                    objDataReader.Close(); // Close the reader
                    sqlComm.Dispose();
                    sqlConn.Close(); // Closing the Database connection
                    ErrorMsg = "No Record Found";
                    Cursor.Current = Cursors.Default;
                    return false;
                }
            }
            catch (SqlException sqlExec)
            {
                ErrorMsg = sqlExec.ToString();
                sqlComm.Dispose();
                sqlConn.Close(); // Closing the Database connection
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// This method is used to fetch Payment Nominal Analysis Data
        /// </summary>
        public DataTable FetchNominalAnalysisData()
        {
            string strSQL;
            int intTempNomID = 0;
            bool blIsLinkedOutlay = false;
            SqlDataReader objDataReader = null;
            DataTable dsResult = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();
                // instantiating datatable object
                dsResult = new DataTable();

                sqlComm.Connection = sqlConn;

                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                //--------------------------------
                // GET LINKED OUTLAY NOMINAL CODE
                //--------------------------------
                strSQL = "SELECT NominalOutlayCont FROM Settings ";
                // Only the first Settings row is read. With no row intTempNomID stays 0, and a
                // NULL value makes Convert.ToInt32 throw into the general catch, which rethrows.
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                objDataReader = sqlComm.ExecuteReader();
                if (objDataReader.Read())
                {
                    intTempNomID = Convert.ToInt32(objDataReader["NominalOutlayCont"]);
                }
                // Closed before the next query, since that query runs on the same connection.
                objDataReader.Close();

                //--------------------------------
                // GET BATCH LINE ITEMS
                //--------------------------------

                strSQL = "SELECT J.ID, J.NominalID, N.Code NominalCode, N.Description NominalDesc, N.Locked NominalLocked, ";
                strSQL += "J.VATID, J.VATCode, J.VATRate,VR.Description, J.NetAmount, J.VATAmount, J.GrossAmount, ";
                strSQL += "J.Narration, J.VATRefID, J.CostCentreID, CC.Code CostCentreCode, J.LinkedOutlay ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSQL += "LEFT OUTER JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
                strSQL += "LEFT OUTER JOIN VATRate VR ON J.VATID = VR.ID ";
                strSQL += "WHERE TranType = 'Payment' AND TranSubType = 'Analysis' ";
                // Uses intTranID, so FetchData must have run or TranID must have been set first.
                strSQL += "AND TranID = @TranID ";


                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.CommandText = strSQL;

                //	Obtaining results
                objDataReader = sqlComm.ExecuteReader();

                // Creating Columns for the DataTable
                dsResult.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("VATRefID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("Net", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("VATID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("VATCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("VATCodeRate", System.Type.GetType("System.String"));
                dsResult.Columns.Add("VATAmt", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("Gross", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("NomID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("NomCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("NomDesc", System.Type.GetType("System.String"));
                dsResult.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("Narr", System.Type.GetType("System.String"));
                dsResult.Columns.Add("IsLinkedOutlay", System.Type.GetType("System.Boolean"));
                dsResult.Columns.Add("TempNomID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("Locked", System.Type.GetType("System.String"));


                string strVATCodeRate;
                while (objDataReader.Read())
                {

                    // VATID 0 gives an empty label; otherwise code, rate and description are
                    // joined, so code S, rate 20 and description Standard give "S 20%   Standard".
                    if (Convert.ToInt32(objDataReader["VATID"]) == 0)
                        strVATCodeRate = "";
                    else
                        strVATCodeRate = Convert.ToString(objDataReader["VATCode"]) + " " + Convert.ToString(objDataReader["VATRate"]) + "%   " + Convert.ToString(objDataReader["Description"]);

                    // Net effect: a line is flagged as a linked outlay when LinkedOutlay is "Yes",
                    // or when its NominalID equals the outlay nominal from Settings, whatever else
                    // LinkedOutlay holds.
                    if (objDataReader["LinkedOutlay"] != System.DBNull.Value)
                    {
                        if (Convert.ToString(objDataReader["LinkedOutlay"]) == "Yes")
                        {
                            blIsLinkedOutlay = true;
                        }
                        else
                        {
                            if (Convert.ToInt32(objDataReader["NominalID"]) == intTempNomID)
                                blIsLinkedOutlay = true;
                            else
                                blIsLinkedOutlay = false;
                        }
                    }
                    else
                    {
                        if (Convert.ToInt32(objDataReader["NominalID"]) == intTempNomID)
                            blIsLinkedOutlay = true;
                        else
                            blIsLinkedOutlay = false;
                    }


                    // TempNomID repeats NominalID, and Locked holds the nominal's Locked value as
                    // text, which is empty when it is NULL.
                    dsResult.Rows.Add(Convert.ToInt32(objDataReader["ID"]), Convert.ToInt32(objDataReader["VATRefID"]),
                                        Convert.ToDouble(objDataReader["NetAmount"]), Convert.ToInt32(objDataReader["VATID"]),
                                        Convert.ToString(objDataReader["VATCode"]), Convert.ToDouble(objDataReader["VATRate"]), strVATCodeRate,
                                        Convert.ToDouble(objDataReader["VATAmount"]), Convert.ToDouble(objDataReader["GrossAmount"]),
                                        Convert.ToInt32(objDataReader["NominalID"]), Convert.ToString(objDataReader["NominalCode"]),
                                        Convert.ToString(objDataReader["NominalDesc"]), Convert.ToInt32(objDataReader["CostCentreID"]),
                                        Convert.ToString(objDataReader["CostCentreCode"]), Convert.ToString(objDataReader["Narration"]),
                                        blIsLinkedOutlay, Convert.ToInt32(objDataReader["NominalID"]), Convert.ToString(objDataReader["NominalLocked"])
                                    );

                }

                objDataReader.Close(); // Close the reader
                sqlComm.Dispose();
                sqlConn.Close(); // Closing the Database connection
                Cursor.Current = Cursors.Default;
                return dsResult;

            }
            catch (SqlException sqlExec)
            {
                // On a SQL error the caller gets null and the exception text is kept in ErrorMsg.
                ErrorMsg = sqlExec.ToString();
                if (objDataReader != null)
                    objDataReader.Close(); // Close the reader
                sqlComm.Dispose();
                sqlConn.Close(); // Closing the Database connection
                Cursor.Current = Cursors.Default;
                return null;
            }
            catch (Exception)
            {
                // Any other exception gets the same cleanup but is rethrown to the caller, and
                // ErrorMsg is left unchanged.
                if (objDataReader != null)
                    objDataReader.Close(); // Close the reader
                sqlComm.Dispose();
                sqlConn.Close(); // Closing the Database connection
                Cursor.Current = Cursors.Default;
                throw;
            }

        }

        /// <summary>
        /// This method is used to fetch linked outlay data
        /// </summary>
        public DataTable FetchLinkedOutlayData(int JournalID)
        {
            string strSQL;
            SqlDataReader objDataReader = null;
            DataTable dsResult = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();
                // instantiating datatable object
                dsResult = new DataTable();

                sqlComm.Connection = sqlConn;

                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                strSQL = "";

                strSQL = "SELECT W.ID, W.BatchID, W.StaffID, S.Code StaffCode, S.Name StaffName, ";
                strSQL += "W.ClientID, C.Code ClientCode, CN.Name ClientName, W.JobID, J.Code JobCode, ";
                strSQL += "J.Name JobName, W.CostCentreID, CC.Code CostCentreCOde, W.WIPDrID, WA.Code WIPDrCode, ";
                // MarkupChanged is always 'N' when fetched, and DefaultMarkupPercent comes from
                // the WIP analysis code, not from the WIP row itself.
                strSQL += "WA.Description WIPDrDesc, W.NetAmount,W.CostNetAmount,W.MarkupPercent,W.MarkupAmount,WA.MarkupPercent as DefaultMarkupPercent,'N' as MarkupChanged,W.Narration as Notes ";
                strSQL += "FROM WIP W ";
                strSQL += "LEFT OUTER JOIN STAFF S ON W.StaffID = S.ID ";
                strSQL += "LEFT OUTER JOIN CLIENT C ON W.ClientID = C.ID ";
                strSQL += "LEFT OUTER JOIN Name CN ON C.NameID = CN.ID ";
                strSQL += "LEFT OUTER JOIN JOB J ON W.JobID = J.ID ";
                strSQL += "LEFT OUTER JOIN CostCentre CC ON W.CostCentreID = CC.ID ";
                strSQL += "LEFT OUTER JOIN WIPAnalysis WA ON W.WIPDrID = WA.ID ";
                // Lists the WIP rows whose LinkedOutlayRefID equals JournalID; an ID with no rows
                // gives an empty table, not null.
                strSQL += "WHERE W.LinkedOutlayRefID = @LinkedOutlayRefID ";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = JournalID;

                sqlComm.CommandText = strSQL;

                //	Obtaining results
                objDataReader = sqlComm.ExecuteReader();

                // Creating Columns for the DataTable
                dsResult.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("ClientName", System.Type.GetType("System.String"));
                dsResult.Columns.Add("JobID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("JobCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("JobName", System.Type.GetType("System.String"));
                dsResult.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("StaffID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("StaffCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("StaffName", System.Type.GetType("System.String"));
                // WIPID, WIPCode and WIPDesc are filled from WIPDrID and its analysis code, and
                // Amount is filled from the WIP NetAmount.
                dsResult.Columns.Add("WIPID", System.Type.GetType("System.Int32"));
                dsResult.Columns.Add("WIPCode", System.Type.GetType("System.String"));
                dsResult.Columns.Add("WIPDesc", System.Type.GetType("System.String"));
                dsResult.Columns.Add("Amount", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("CostNetAmount", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("MarkupPercent", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("MarkupAmount", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("DefaultMarkupPercent", System.Type.GetType("System.Double"));
                dsResult.Columns.Add("MarkupChanged", System.Type.GetType("System.String"));
                dsResult.Columns.Add("Notes", System.Type.GetType("System.String")); 

                while (objDataReader.Read())
                {
                    // The four markup figures may be NULL and default to 0. They are declared
                    // inside the loop, so one row's values never carry over into the next.
                    double dCostNetAmount = 0, dMarkupPercent = 0, dMarkupAmount = 0, dDefaultMarkupPercent = 0;

                    if (objDataReader["CostNetAmount"] != System.DBNull.Value)
                        dCostNetAmount = Convert.ToDouble(objDataReader["CostNetAmount"].ToString());
                    if (objDataReader["MarkupPercent"] != System.DBNull.Value)
                        dMarkupPercent = Convert.ToDouble(objDataReader["MarkupPercent"].ToString());
                    if (objDataReader["MarkupAmount"] != System.DBNull.Value)
                        dMarkupAmount = Convert.ToDouble(objDataReader["MarkupAmount"].ToString());
                    if (objDataReader["DefaultMarkupPercent"] != System.DBNull.Value)
                        dDefaultMarkupPercent = Convert.ToDouble(objDataReader["DefaultMarkupPercent"].ToString());

                    // ID, ClientID, JobID, CostCentreID, StaffID, WIPDrID and NetAmount are
                    // converted without a NULL check, unlike the markup columns above.
                    dsResult.Rows.Add(Convert.ToInt32(objDataReader["ID"]), Convert.ToInt32(objDataReader["ClientID"]),
                                        Convert.ToString(objDataReader["ClientCode"]), Convert.ToString(objDataReader["ClientName"]),
                                        Convert.ToInt32(objDataReader["JobID"]), Convert.ToString(objDataReader["JobCode"]),
                                        Convert.ToString(objDataReader["JobName"]), Convert.ToInt32(objDataReader["CostCentreID"]),
                                        Convert.ToString(objDataReader["CostCentreCode"]), Convert.ToInt32(objDataReader["StaffID"]),
                                        Convert.ToString(objDataReader["StaffCode"]), Convert.ToString(objDataReader["StaffName"]),
                                        Convert.ToInt32(objDataReader["WIPDrID"]), Convert.ToString(objDataReader["WIPDrCode"]),
                                        Convert.ToString(objDataReader["WIPDrDesc"]), Convert.ToDouble(objDataReader["NetAmount"]), dCostNetAmount,
                                        dMarkupPercent, dMarkupAmount, dDefaultMarkupPercent, objDataReader["MarkupChanged"].ToString(), objDataReader["Notes"].ToString().Trim()
                                    );

                }

                objDataReader.Close(); // Close the reader
                sqlComm.Dispose();
                sqlConn.Close(); // Closing the Database connection
                Cursor.Current = Cursors.Default;
                return dsResult;

            }
            catch (SqlException sqlExec)
            {
                ErrorMsg = sqlExec.ToString();
                if (objDataReader != null)
                    objDataReader.Close(); // Close the reader
                sqlComm.Dispose();
                sqlConn.Close(); // Closing the Database connection
                Cursor.Current = Cursors.Default;
                // Only SqlException is caught here; any other exception propagates to the caller.
                return null;
            }

        }
    }
}

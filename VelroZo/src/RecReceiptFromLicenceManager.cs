/*
 * Posts receipts from product licence records into the ledger and matches them against a client's
 * outstanding bills. InsertIntoMainJournalTable drives the main path. FetchRecurringRecords
 * expands one licence into Master Control, Control and Analysis rows, and TransferTojournal
 * inserts them into JOURNAL or adds them to a matching Master Control row. For a client receipt,
 * InsertWIP, AdjustAllocationGridRecords and UpdateReceiptAllocAmount then record the WIP row, the
 * allocation links and the allocated totals. The steps read the caller's instance fields and share
 * the transaction in objSQLTran, which several helpers roll back on a SQL error. InsertData writes
 * template rows to RECURRINGJOURNAL, and GetNextLodgementNumber issues numbers from TOKEN.
 */
namespace VelroZo
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows.Forms;
    using VelroZo;

    /// <summary>
    /// Keeps one receipt's header values, amounts and working tables in mutable fields. Callers set
    /// the properties and then call a posting method. The helpers read and write those same fields
    /// rather than taking them as arguments, so values one step leaves behind feed the next, and
    /// the order of calls matters. Examples are intNewMainID, dblAllocAmount, ID and
    /// intCostCentreID.
    /// </summary>
    public class RecReceiptFromLicenceManager
    {
        private int intUserID;
	    private int intID;
        /// <summary>
        /// Journal ID of the Master Control row written by the current posting, copied from
        /// TransferTojournal's result in InsertIntoMainJournalTable. Allocation rows use it as
        /// ADJID. AdjustAllocationGridRecords uses it to find the receipt's TRANID and its WIP cost
        /// centre.
        /// </summary>
        private int intNewMainID;
        private int intTranID;
        private int intCostCentreID;
        private int intDefaultCostID;
        private string strDocNo;
        private string strRefNo;
        private string strPayType;
        private DateTime dtDocDate;
        private string strTranType;
        private string strTranSubType;
        private int intClientID;
        private int intJobID;
        private string strNarration;
        private int intNominalID;
        private int intAnalysisID;
        private int intVATControlID;
        private int intDiscountID;
        private double dblDebit;
        private double dblCredit;
        private string strReconciled;
        private double dblNetAmount;
        private double dblVATAmount;
        private double dblGrossAmount;
        private double dblBalanceAmount;
        /// <summary>
        /// Running total of THISALLOC over the allocation grid, reset to 0 and summed by
        /// AdjustAllocationGridRecords. InsertIntoMainJournalTable rounds it to two places and
        /// passes it to UpdateReceiptAllocAmount. Row discounts are not included in it.
        /// </summary>
        private double dblAllocAmount = 0;
        private double dblDiscAmount;
        private double dblPrevAllocAmount;
        private double dblPrevDiscAmount;
        private int intVATID;
        private string strVATCode;
        private double dblVATRate;
        private double dblCurrencyFactor = 0;
        /// <summary>
        /// Starts at 0 until BankCurrencyFactor is set. It multiplies the receipt and line amounts
        /// in AutoAllocation, TransferTojournal, InsertWIP and the fees balance updates, so if it
        /// is left at 0 each of those converted amounts computes as 0.
        /// </summary>
        private double dblBCurrencyFactor = 0;
        /// <summary>
        /// Split lines read by InsertCostCentreSplitControl. The rows need COSTCENTREID, GROSS and
        /// VATAmt columns, and empty values count as 0.
        /// </summary>
        private DataTable dblSplitDataTable;
        /// <summary>
        /// Allocation grid in the shape built by FetchAllocRecords: one row per bill, with the new
        /// THISALLOC and DISCOUNT beside the OLD values loaded from the database. The caller may
        /// supply it; InsertWIP and AdjustAllocationGridRecords refetch it in the cases they check.
        /// </summary>
        private DataTable dblAllocationDataTable;
        /// <summary>
        /// Compared with the exact string "Yes". Any other value, null included, keeps the grid the
        /// caller supplied, unless that grid is null.
        /// </summary>
        private string strAutoAllocate;
        private DateTime dtFirstEntry;
        private int intNoOfEntries;
        private string strFrequency;
        private string strOnHold;
        private DateTime dtLastEntry;
        private int intEntriesPosted;
        /// <summary>
        /// Connection is used by the fetch, save, delete, lock and lodgement methods.
        /// TranConnection is the one InsertIntoMainJournalTable resets and opens for its posting
        /// transaction.
        /// </summary>
        private SqlConnection sqlConn;
        private SqlConnection sqlTranConn;
        private string strErrMsg;
        private string strMode;
        /// <summary>
        /// Transaction begun by InsertData or InsertIntoMainJournalTable. Helpers reach it through
        /// SQLTran to roll back on a SqlException, so they must run only while one of those methods
        /// holds it open.
        /// </summary>
        private SqlTransaction objSQLTran;
        private bool boolCostCentreSplit;
        /// <summary>
        /// Not assigned in this class. GetNextLodgementNumber declares a local variable of the same
        /// name, which hides this field.
        /// </summary>
        public SqlTransaction SaveTran;
        private string strConnString;
        /// <summary>
        /// ID of the Master Control journal row that CheckUpdate found for the same client and
        /// date, or 0 when none matched. TransferTojournal copies it into ID so the merge UPDATE
        /// targets that row.
        /// </summary>
        private int intMasterControlID;
        /// <summary>
        /// Set from AnalysisID at the start of each transfer. CheckUpdate replaces it when the
        /// matched row's AnalysisID parses as an integer.
        /// </summary>
        private int intAnalysisIDForControl;
        
        public RecReceiptFromLicenceManager()
        {
        }

        public double CurrencyFactor
        {
            get
            {
                return dblCurrencyFactor;
            }
            set
            {
                // Input of zero or below is stored as 1, so setting 0 or -2 yields a factor of 1.
                // Once set through here, the factor is always positive.
                if (value > 0) dblCurrencyFactor = value;
                else dblCurrencyFactor = 1;
            }
        }
        public double BankCurrencyFactor
        {
            get
            {
                return dblBCurrencyFactor;
            }
            set
            {
                // Follows the same rule as CurrencyFactor: a value that is not positive becomes 1.
                // This factor, not CurrencyFactor, is the one the posting code multiplies amounts
                // by.
                if (value > 0) dblBCurrencyFactor = value;
                else dblBCurrencyFactor = 1;
            }
        }
        /// <summary>
        /// FetchRecurringRecords, InsertData, InsertIntoMainJournalTable and GetNextLodgementNumber
        /// close, reset and reopen their connection with this string. It must therefore be set
        /// before any of them runs.
        /// </summary>
        public string ConnString
        {
            get
            {
                return strConnString;
            }
            set
            {
                strConnString = value;
            }
        }
        #region Connection
        public SqlConnection Connection
        {
            get
            {
                return this.sqlConn;
            }
            set
            {
                this.sqlConn = value;
            }
        }
        public SqlConnection TranConnection
        {
            get
            {
                return this.sqlTranConn;
            }
            set
            {
                this.sqlTranConn = value;
            }
        }
        /// <summary>
        /// Helpers roll back through this property, so it returns whichever transaction InsertData
        /// or InsertIntoMainJournalTable last began.
        /// </summary>
        public SqlTransaction SQLTran
        {
            get
            {
                return this.objSQLTran;
            }
            set
            {
                this.objSQLTran = value;
            }
        }
        
        /// <summary>
        /// Holds the last error text. Some paths store the exception's Message and others its full
        /// ToString. A lock refusal appends a fixed suffix to UserLock's message.
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return this.strErrMsg;
            }
            set
            {
                this.strErrMsg = value;
            }
        }
        /// <summary>
        /// DeleteWIP acts only when this is exactly "Edit".
        /// </summary>
        public string Mode
        {
            get
            {
                return this.strMode;
            }
            set
            {
                this.strMode = value;
            }
        }
        #endregion
        #region Properties
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }
	    /// <summary>
	    /// Serves as the record to fetch or lock, and also as the Master Control journal ID that
	    /// TransferTojournal sets and returns.
	    /// </summary>
	    public int ID
        {
            get { return intID; }
            set { intID = value; }
        }
        /// <summary>
        /// Replaces a cost centre of 0 in the RECURRINGJOURNAL writes.
        /// </summary>
        public int DefaultCostID
        {
            get { return intDefaultCostID; }
            set { intDefaultCostID = value; }
        }
        /// <summary>
        /// CheckUpdate overwrites this with the matched header's TRANID. InsertData writes it to
        /// RECURRINGJOURNAL.
        /// </summary>
        public int TranID
        {
            get { return intTranID; }
            set { intTranID = value; }
        }
        public int CostCentreID
        {
            get { return intCostCentreID; }
            set { intCostCentreID = value; }
        }
        public string DocNo
        {
            get { return strDocNo; }
            set { strDocNo = value; }
        }
        public string RefNo
        {
            get { return strRefNo; }
            set { strRefNo = value; }
        }
        public string PayType
        {
            get { return strPayType; }
            set { strPayType = value; }
        }
        public DateTime DocDate
        {
            get { return dtDocDate; }
            set { dtDocDate = value; }
        }
        public string TranType
        {
            get { return strTranType; }
            set { strTranType = value; }
        }
        public string TranSubType
        {
            get { return strTranSubType; }
            set { strTranSubType = value; }
        }
        public int ClientID
        {
            get { return intClientID; }
            set { intClientID = value; }
        }
        public int JobID
        {
            get { return intJobID; }
            set { intJobID = value; }
        }
        public string Narration
        {
            get { return strNarration; }
            set { strNarration = value; }
        }
        public int NominalID
        {
            get { return intNominalID; }
            set { intNominalID = value; }
        }
        public int AnalysisID
        {
            get { return intAnalysisID; }
            set { intAnalysisID = value; }
        }
        public int VATControlID
        {
            get { return intVATControlID; }
            set { intVATControlID = value; }
        }
        public int DiscountID
        {
            get { return intDiscountID; }
            set { intDiscountID = value; }
        }
        public double Debit
        {
            get { return dblDebit; }
            set { dblDebit = value; }
        }
        public double Credit
        {
            get { return dblCredit; }
            set { dblCredit = value; }
        }
        public string Reconciled
        {
            get { return strReconciled; }
            set { strReconciled = value; }
        }
        public double NetAmount
        {
            get { return dblNetAmount; }
            set { dblNetAmount = value; }
        }
        public double GrossAmount
        {
            get { return dblGrossAmount; }
            set { dblGrossAmount = value; }
        }
        /// <summary>
        /// Added to the header's BALANCE when TransferTojournal merges into an existing Master
        /// Control row. The RECURRINGJOURNAL writes store it as BALANCE.
        /// </summary>
        public double BalanceAmount
        {
            get { return dblBalanceAmount; }
            set { dblBalanceAmount = value; }
        }
        public double AllocAmount
        {
            get { return dblAllocAmount; }
            set { dblAllocAmount = value; }
        }
        public double DiscAmount
        {
            get { return dblDiscAmount; }
            set { dblDiscAmount = value; }
        }
        public double PrevAllocAmount
        {
            get { return dblPrevAllocAmount; }
            set { dblPrevAllocAmount = value; }
        }
        public double PrevDiscAmount
        {
            get { return dblPrevDiscAmount; }
            set { dblPrevDiscAmount = value; }
        }
        public double VATAmount
        {
            get { return dblVATAmount; }
            set { dblVATAmount = value; }
        }
        public string VATCode
        {
            get { return strVATCode; }
            set { strVATCode = value; }
        }
        public double VATRate
        {
            get { return dblVATRate; }
            set { dblVATRate = value; }
        }
        public int VATID
        {
            get { return intVATID; }
            set { intVATID = value; }
        }
        public string AutoAllocate
        {
            get { return strAutoAllocate; }
            set { strAutoAllocate = value; }
        }
        public DateTime FirstEntry
        {
            get { return dtFirstEntry; }
            set { dtFirstEntry = value; }
        }
        public int NoOfEntries
        {
            get { return intNoOfEntries; }
            set { intNoOfEntries = value; }
        }
        public string Frequency
        {
            get { return strFrequency; }
            set { strFrequency = value; }
        }
        public string OnHold
        {
            get { return strOnHold; }
            set { strOnHold = value; }
        }
        public DateTime LastEntry
        {
            get { return dtLastEntry; }
            set { dtLastEntry = value; }
        }
        public int EntriesPosted
        {
            get { return intEntriesPosted; }
            set { intEntriesPosted = value; }
        }
        public DataTable SplitDataTable
        {
            get { return dblSplitDataTable; }
            set { dblSplitDataTable = value; }
        }
        public DataTable AllocationDataTable
        {
            get { return dblAllocationDataTable; }
            set { dblAllocationDataTable = value; }
        }
        /// <summary>
        /// Chooses InsertData's path for a receipt with no client. True groups SplitDataTable by
        /// cost centre; false writes one Control row.
        /// </summary>
        public bool CostCentreSplit
        {
            get { return boolCostCentreSplit; }
            set { boolCostCentreSplit = value; }
        }

        #endregion

        #region Fetch Allocation Records
        /// <summary>
        /// Builds the allocation grid for a client and job. FetchAllocRecords reads the bill rows,
        /// then each row's ALLOCAMOUNT is reworked to exclude this receipt's share and UNALLOCATED
        /// is filled in. Example: a bill of gross 500 with ALLOCATION amounts totalling 300, of
        /// which this receipt holds 100 with discount 10, gives ALLOCAMOUNT 300 - 110 = 190 and
        /// UNALLOCATED 500 - 300 = 200.
        /// </summary>
        public DataTable FetchAllocGridData(SqlCommand objSQlComm, int intClient, int intJob, int intReceiptID,bool IsDraftBill)
        {
            DataTable dblAllocTable = new DataTable();
            dblAllocTable = FetchAllocRecords(objSQlComm, intClient, intJob, intReceiptID, IsDraftBill);
            double dblAmt, dblAllocAmt, dblBal, dblDisc;
            foreach (DataRow dbr in dblAllocTable.Rows)
            {
                // Gross is rounded to two places before UNALLOCATED is computed; the allocation
                // sums are used as read.
                dblAmt = Round(Convert.ToDouble(dbr["GROSSAMOUNT"].ToString()), 2);
                dblAllocAmt = 0;
                dblBal = Convert.ToDouble(dbr["THISALLOC"].ToString());
                dblDisc = Convert.ToDouble(dbr["DISCOUNT"].ToString());
                // INVNO is the ALLOCATION DOCID from the outer join. FetchAllocRecords stores it
                // as 0 when this receipt has no allocation row for the bill.
                if (Convert.ToInt32(dbr["INVNO"].ToString()) != 0)
                {
                    // The reader from FetchAllocRecords is already closed, so this query can reuse
                    // the same command. It clears and replaces the command's parameters and text.
                    dblAllocAmt = GetTotalAllocAmount(objSQlComm, Convert.ToInt32(dbr["INVNO"].ToString()));
                    dbr["ALLOCAMOUNT"] = dblAllocAmt - (dblBal + dblDisc);
                    dbr["UNALLOCATED"] = dblAmt - dblAllocAmt;
                }
                else
                {
                    // Without a link to this receipt, THISALLOC and DISCOUNT are 0, so ALLOCAMOUNT
                    // keeps WIP's figure. UNALLOCATED is then gross less that figure, e.g. 500 -
                    // 120 = 380.
                    dblAllocAmt = Convert.ToDouble(dbr["ALLOCAMOUNT"].ToString());
                    dbr["ALLOCAMOUNT"] = dblAllocAmt - (dblBal + dblDisc);
                    dbr["UNALLOCATED"] = dblAmt - dblAllocAmt;
                }
            }
            return dblAllocTable;
        }
        #endregion
        #region Fetch Allocation Records
        /// <summary>
        /// Reads the bills raised for a client and job into a fixed-shape table, together with any
        /// ALLOCATION row this receipt already holds against each bill. The command is shared, so
        /// its parameters are cleared and its text replaced first, and its connection is opened if
        /// closed. On a SqlException it resets the wait cursor, sets ErrorMsg and returns null.
        /// </summary>
        public DataTable FetchAllocRecords(SqlCommand objSQlComm, int intClient, int intJob, int intReceiptID,bool IsDraftBill)
        {
            Cursor.Current = Cursors.WaitCursor;
            objSQlComm.Parameters.Clear();
            DataTable dblAllocTable = new DataTable();
            string strSQL = "";

            // Receipt ID 0 lists only YEARFLAG C bills whose allocation is still below gross. A
            // nonzero receipt ID drops both conditions, so bills this receipt fully settled
            // earlier still appear.
            if (intReceiptID == 0)
            {
                strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, ";
                strSQL += "W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO  ";
                strSQL += "FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID ";
                // The receipt filter sits in the ON clause, so every matching bill still appears,
                // and the allocation columns are null where this receipt has no link.
                strSQL += "AND A.ADJID = @RECEIPTID ";
                strSQL += "WHERE W.TRANTYPE  IN('Bill','Fees Journal') ";
                strSQL += "AND W.TRANSUBTYPE = 'Bills Raised' ";
                strSQL += "AND W.CLIENTID = @CLIENTID ";
                strSQL += "AND W.ALLOCAMOUNT < W.GROSSAMOUNT ";
                // With IsDraftBill, bills whose SignedOff is anything other than Yes, null or
                // empty are left out. Fees Journal rows are kept whatever their SignedOff value.
                if (IsDraftBill) strSQL += " AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                strSQL += "AND W.JOBID = @JOBID ";
                strSQL += "AND W.YEARFLAG = 'C' ";
                strSQL += "ORDER BY W.TRANDATE ";
            }
            else
            {
                strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, ";
                strSQL += "W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO  ";
                strSQL += "FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID ";
                strSQL += "AND A.ADJID = @RECEIPTID ";
                strSQL += "WHERE W.TRANTYPE  IN('Bill','Fees Journal') ";
                strSQL += "AND W.TRANSUBTYPE = 'Bills Raised' ";
                strSQL += "AND W.CLIENTID = @CLIENTID  ";
                if (IsDraftBill) strSQL += " AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                strSQL += "AND W.JOBID = @JOBID ";
                strSQL += "ORDER BY W.TRANDATE ";
            }
            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = intClient;
            objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
            objSQlComm.Parameters["@JOBID"].Value = intJob;
            objSQlComm.Parameters.Add(new SqlParameter("@RECEIPTID", SqlDbType.Int));
            objSQlComm.Parameters["@RECEIPTID"].Value = intReceiptID;
            SqlDataReader objSQLDR = null;

            try
            {
                // The caller's command may arrive with its connection closed. It is opened here
                // and is not closed afterwards.
                if (objSQlComm.Connection.State == ConnectionState.Closed)
                {
                    objSQlComm.Connection.Open();
                }
                objSQLDR = objSQlComm.ExecuteReader();
                dblAllocTable.Columns.Add("ID", Type.GetType("System.String"));
                dblAllocTable.Columns.Add("JOURNALID", Type.GetType("System.String"));
                dblAllocTable.Columns.Add("DOCNO", Type.GetType("System.String"));
                dblAllocTable.Columns.Add("REFNO", Type.GetType("System.String"));
                dblAllocTable.Columns.Add("INVNO", Type.GetType("System.String"));
                dblAllocTable.Columns.Add("TRANDATE", Type.GetType("System.DateTime"));
                dblAllocTable.Columns.Add("TRANTYPE", Type.GetType("System.String"));
                dblAllocTable.Columns.Add("TRANSUBTYPE", Type.GetType("System.String"));
                dblAllocTable.Columns.Add("GROSSAMOUNT", Type.GetType("System.Double"));
                dblAllocTable.Columns.Add("DISCAMOUNT", Type.GetType("System.Double"));
                dblAllocTable.Columns.Add("ALLOCAMOUNT", Type.GetType("System.Double"));
                dblAllocTable.Columns.Add("UNALLOCATED", Type.GetType("System.Double"));
                dblAllocTable.Columns.Add("DISCOUNT", Type.GetType("System.Double"));
                dblAllocTable.Columns.Add("THISALLOC", Type.GetType("System.Double"));
                // OLDDISCOUNT and OLDTHISALLOC start as copies of DISCOUNT and THISALLOC. After
                // the user or AutoAllocation changes the new columns, the posting code writes only
                // the difference.
                dblAllocTable.Columns.Add("OLDDISCOUNT", Type.GetType("System.Double"));
                dblAllocTable.Columns.Add("OLDTHISALLOC", Type.GetType("System.Double"));

                while (objSQLDR.Read())
                {
                    // A null TRANDATE becomes DateTime.MinValue, which is what Convert.ToDateTime
                    // returns for a null string.
                    DateTime dtTranDate = Convert.ToDateTime(null);
                    if (objSQLDR["TRANDATE"].ToString().Length > 0)
                        dtTranDate = Convert.ToDateTime(objSQLDR["TRANDATE"].ToString());
                    int intInvNo=0;
                    // Null outer-join columns read as empty strings. INVNO, THISALLOC and DISCOUNT
                    // therefore fall back to 0 when the bill has no allocation from this receipt.
                    if (objSQLDR["INVNO"].ToString()!="")
                        intInvNo=Convert.ToInt32(objSQLDR["INVNO"].ToString());
                    
                    double dblAllocAmt=0;
                    if(objSQLDR["THISALLOC"].ToString()!="")
                        dblAllocAmt=Convert.ToDouble(objSQLDR["THISALLOC"].ToString());

                    double dblDisc=0;
                    if(objSQLDR["DISCOUNT"].ToString()!="")
                        dblDisc=Convert.ToDouble(objSQLDR["DISCOUNT"].ToString());

                    // UNALLOCATED starts at 0 and is computed later by FetchAllocGridData or
                    // AutoAllocation. The values below follow the column order added above, so
                    // both lists must change together.
                    double dblUnAlloc = 0;
                    dblAllocTable.Rows.Add(objSQLDR["ID"].ToString(), objSQLDR["JOURNALID"].ToString(),
                        objSQLDR["DOCNO"].ToString(), objSQLDR["REFNO"].ToString(), intInvNo.ToString(),
                        dtTranDate, objSQLDR["TRANTYPE"].ToString(), objSQLDR["TRANSUBTYPE"].ToString(),
                        Convert.ToDouble(objSQLDR["GROSSAMOUNT"].ToString()),
                        Convert.ToDouble(objSQLDR["DISCAMOUNT"].ToString()),
                        Convert.ToDouble(objSQLDR["ALLOCAMOUNT"].ToString()),
                        dblUnAlloc, dblDisc, dblAllocAmt, dblDisc, dblAllocAmt);
                }
                // Closing the reader frees the shared command for the GetTotalAllocAmount queries
                // that FetchAllocGridData runs next.
                objSQLDR.Close();
                Cursor.Current = Cursors.Default;
                return dblAllocTable;

            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                if (objSQLDR != null) objSQLDR.Close();
                return null;
            }
        }
        #endregion

        #region Total Alloc Amount
        /// <summary>
        /// Returns the sum of ALLOCATION.AMOUNT for one document across all receipts; discounts are
        /// not summed. SUM over no rows gives null, which reads as an empty string and yields 0. A
        /// SqlException also returns 0 and sets ErrorMsg. The query runs on the caller's command,
        /// whose connection must already be open.
        /// </summary>
        public double GetTotalAllocAmount(SqlCommand objSQlComm, int intDoc)
        {
            objSQlComm.Parameters.Clear();
            double Tot = 0.00;
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "SELECT  SUM (AMOUNT) AS ALLOCAMT ";
            strSQL += "FROM ALLOCATION ";
            strSQL += "WHERE DOCID = @DOCID ";

            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
            objSQlComm.Parameters["@DOCID"].Value = intDoc;

            try
            {
                SqlDataReader objSQLDR = null;
                objSQLDR = objSQlComm.ExecuteReader();
                while (objSQLDR.Read())
                {
                    if (objSQLDR["ALLOCAMT"].ToString() == "")
                    {
                        Tot = 0.00;
                    }
                    else
                    {
                        Tot = Convert.ToDouble(objSQLDR["ALLOCAMT"].ToString());
                    }
                }
                objSQLDR.Close();
                Cursor.Current = Cursors.Default;
                return Tot;
            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                return Tot;
            }
        }
        #endregion
        #region Auto Allocate records
        /// <summary>
        /// Spreads the receipt over the grid rows in their existing order; FetchAllocRecords sorts
        /// them by transaction date, so older bills are paid first. Each row's balance is
        /// GROSSAMOUNT less ALLOCAMOUNT. A row takes its whole balance while the remaining receipt
        /// covers it, then whatever remains, then nothing. Example: a receipt of 250 against
        /// balances 100, 200 and 80 allocates 100, 150 and 0, leaving UNALLOCATED 0, 50 and 80.
        /// </summary>
        private void AutoAllocation(DataTable dtbl)
        {
            // The amount to spread is the net amount times BankCurrencyFactor, rounded to two
            // places. For example, net 100 with factor 1.2 gives 120.
            double dblReceiptAmt = Round(dblNetAmount * dblBCurrencyFactor, 2);
            
            double dblBalAmt;
            foreach (DataRow dbr1 in dtbl.Rows)
            {
                // Every row is cleared first, so allocations the caller or an earlier run left in
                // the grid are replaced rather than added to.
                dbr1["DISCOUNT"] = 0.00;
                dbr1["THISALLOC"] = 0.00;
                dblBalAmt = 0;
                dblBalAmt = Convert.ToDouble(dbr1["GROSSAMOUNT"]) - Convert.ToDouble(dbr1["ALLOCAMOUNT"]);
                // A balance equal to the remaining amount passes this first test, so the receipt
                // is used up exactly and the remainder becomes 0.
                if (dblBalAmt <= dblReceiptAmt && dblReceiptAmt > 0)
                {
                    dbr1["THISALLOC"] = dblBalAmt;
                    dblReceiptAmt = dblReceiptAmt - dblBalAmt;
                }
                else if (dblBalAmt >= dblReceiptAmt && dblReceiptAmt > 0)
                {
                    dbr1["THISALLOC"] = dblReceiptAmt;
                    dblReceiptAmt = 0;
                }
                // Discount is always 0 at this point, so UNALLOCATED is the balance less the
                // amount just allocated.
                dbr1["UNALLOCATED"] = dblBalAmt - (Convert.ToDouble(dbr1["DISCOUNT"]) + Convert.ToDouble(dbr1["THISALLOC"]));
            }
        }
        #endregion
        #region Adjust Allocation Gridview records
        /// <summary>
        /// Writes the allocation grid to the ledger inside the posting transaction. For each bill
        /// row, the change between the new and OLD allocation, discount included, goes to the
        /// bill's WIP row, its journal row, the bill's Control rows and this receipt's Control
        /// rows. The ALLOCATION link is then replaced. InsertWIP must run first, because the
        /// receipt's cost centre is read from the WIP row that call inserts.
        /// </summary>
        private void AdjustAllocationGridRecords(SqlCommand objSQlComm, DateTime dtTranDate,bool IsDraftBill)
        {
            // Reset so the total reflects only this run; InsertIntoMainJournalTable reads it
            // straight after this method returns.
            dblAllocAmount = 0;
            try
            {
                // Auto-allocation discards any grid the caller supplied, rebuilds it from
                // outstanding bills, then fills in THISALLOC.
                if (strAutoAllocate == "Yes")
                {
                    dblAllocationDataTable = FetchAllocGridData(objSQlComm, intClientID, intJobID, 0, IsDraftBill);
                    AutoAllocation(dblAllocationDataTable);
                }
                // With no grid, or a grid with no rows, nothing is allocated and dblAllocAmount
                // stays 0.
                if (dblAllocationDataTable == null) return;
                if (dblAllocationDataTable.Rows.Count == 0) return;
                int intWIP = 0;
                int intCostCentre = 0;
                string strType = "";
                foreach (DataRow dbr in dblAllocationDataTable.Rows)
                {
                    strType = "";
                    strType = dbr["TRANTYPE"].ToString().Trim();
                    // Bill rows are matched against Control rows of type Sales Invoice. Other
                    // types, such as Fees Journal, keep their own name for UpdateInvoiceControl.
                    if (strType == "Bill") strType = "Sales Invoice";
                    // The amounts passed include discount on both sides. For example, new 80 + 5
                    // against old 50 + 0 raises the WIP allocation by 35 and the allocated
                    // discount by 5.
                    UpdateWIPAllocAmount(objSQlComm,
                       Convert.ToDouble(dbr["DISCOUNT"]) + Convert.ToDouble(dbr["THISALLOC"]),
                        Convert.ToDouble(dbr["OLDDISCOUNT"]) + Convert.ToDouble(dbr["OLDTHISALLOC"]),
                        Convert.ToDouble(dbr["DISCOUNT"]), Convert.ToDouble(dbr["OLDDISCOUNT"]), Convert.ToInt32(dbr["ID"]));
                    UpdateJournalAllocAmount(objSQlComm,
                        Convert.ToInt32(dbr["JOURNALID"]),
                        Convert.ToDouble(dbr["DISCOUNT"]) + Convert.ToDouble(dbr["THISALLOC"]),
                        Convert.ToDouble(dbr["OLDDISCOUNT"]) + Convert.ToDouble(dbr["OLDTHISALLOC"]),
                        Convert.ToDouble(dbr["DISCOUNT"]), Convert.ToDouble(dbr["OLDDISCOUNT"]));

                    //Update invoice control with alloc amount
                    intWIP = GetMasterTranID(objSQlComm, Convert.ToInt32(dbr["JOURNALID"]));
                    // The bill's TRANID comes from its journal row and its cost centre from its
                    // Bills Raised WIP row, so only the Control row for that transaction and cost
                    // centre is updated.
                    intCostCentre = GetWIPCostCentre(objSQlComm, Convert.ToInt32(dbr["JOURNALID"]), intClientID, intJobID, "Bill");
                    UpdateInvoiceControl(objSQlComm, intWIP, intCostCentre,
                        Convert.ToDouble(dbr["DISCOUNT"]) + Convert.ToDouble(dbr["THISALLOC"]),
                        Convert.ToDouble(dbr["OLDDISCOUNT"]) + Convert.ToDouble(dbr["OLDTHISALLOC"]),
                        Convert.ToDouble(dbr["DISCOUNT"]), Convert.ToDouble(dbr["OLDDISCOUNT"]), strType);
                    //Update receipt control with alloc amount
                     intWIP = GetMasterTranID(objSQlComm, intNewMainID);
                     // intNewMainID is the journal ID of the receipt's Master Control row. This
                     // lookup finds the Receipt WIP row that InsertWIP wrote with that JOURNALID.
                     intCostCentre = GetWIPCostCentre(objSQlComm, intNewMainID, intClientID, intJobID, "Receipt");
                    UpdateInvoiceControl(objSQlComm, intWIP, intCostCentre,
                        Convert.ToDouble(dbr["DISCOUNT"]) + Convert.ToDouble(dbr["THISALLOC"]),
                        Convert.ToDouble(dbr["OLDDISCOUNT"]) + Convert.ToDouble(dbr["OLDTHISALLOC"]),
                        Convert.ToDouble(dbr["DISCOUNT"]), Convert.ToDouble(dbr["OLDDISCOUNT"]), "Receipt");

                    DeleteFromAllocation(objSQlComm, Convert.ToInt32(dbr["ID"]), intNewMainID);
                    // The link is inserted under the bill's JOURNALID. InsertToAllocation skips it
                    // when both allocation and discount are 0, so a bill left unpaid gets no row.
                    InsertToAllocation(objSQlComm, Convert.ToInt32(dbr["JOURNALID"]), dbr["TRANTYPE"].ToString(), Convert.ToDateTime(dbr["TRANDATE"]),
                        Convert.ToDouble(dbr["THISALLOC"]), Convert.ToDouble(dbr["DISCOUNT"]), dtTranDate);

                    // Only THISALLOC counts toward the receipt's allocated total; a row's discount
                    // does not.
                    dblAllocAmount = dblAllocAmount + Convert.ToDouble(dbr["THISALLOC"]);
                }
            }
            catch
            {
                // Errors pass straight to InsertIntoMainJournalTable, whose handlers end the
                // transaction and return false.
                throw;
            }
        }
        #endregion
        #region Update WIP Alloc
        /// <summary>
        /// Adds the change in allocation to a bill's WIP row and takes the same change off its
        /// BALANCE. Both amounts are deltas: new 120 against previous 100 adds 20 to ALLOCAMOUNT
        /// and subtracts 20 from BALANCE, and a lower new value subtracts. Only Bills Raised rows
        /// of type Bill or Fees Journal are touched. On a SqlException it records the error, rolls
        /// back SQLTran and returns false.
        /// </summary>
        private bool UpdateWIPAllocAmount(SqlCommand objSQlComm, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, int intWIPID)
        {
            // A grid row with no WIP ID has nothing to update and counts as success.
            if (intWIPID == 0)
                return true;
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "UPDATE WIP SET ";
                strSQL += "ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, ";
                strSQL += "ALLOCDISC = ALLOCDISC + @ALLOCDISC, ";
                strSQL += "BALANCE = BALANCE - @ALLOCAMOUNT ";
                strSQL += "WHERE ID = @ID ";
                strSQL += "AND TRANTYPE IN('Bill', 'Fees Journal') ";
                strSQL += "AND TRANSUBTYPE = 'Bills Raised' ";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCDISC", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@ALLOCDISC"].Value = (dbldisc - dblPrevDisc);
                objSQlComm.Parameters["@ID"].Value = intWIPID;

                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion
        #region Update Journal Alloc
        /// <summary>
        /// Adds the allocation and discount deltas to a single JOURNAL row by ID, with no type
        /// filter. A SqlException rolls back SQLTran and returns false.
        /// </summary>
        private bool UpdateJournalAllocAmount(SqlCommand objSQlComm, int intJournalID, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "UPDATE JOURNAL SET ";
                strSQL += "ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, ";
                strSQL += " DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT";
                strSQL += " WHERE ID = @ID";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                // For example, new 85 against previous 50 adds 35 to ALLOCAMOUNT, and a discount
                // falling from 5 to 0 subtracts 5 from DISCAMOUNT.
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@DISCAMOUNT"].Value = (dbldisc - dblPrevDisc);
                objSQlComm.Parameters["@ID"].Value = intJournalID;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion
        #region Update receipt control Alloc
        /// <summary>
        /// Records the receipt's allocated total in two places. The Master Control JOURNAL row
        /// gains dblAllocAmt on top of its existing ALLOCAMOUNT, while the receipt's WIP row for
        /// this client and job has ALLOCAMOUNT set to it outright. Repeated calls therefore
        /// accumulate on the journal but not on WIP. A SqlException rolls back SQLTran and returns
        /// false.
        /// </summary>
        private bool UpdateReceiptAllocAmount(SqlCommand objSQlComm,int intRec, double dblAllocAmt)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "UPDATE JOURNAL SET ";
                strSQL += "ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT ";
                strSQL += " WHERE ID = @ID";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                if (dblAllocationDataTable == null) objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                if (dblAllocationDataTable.Rows.Count == 0) objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt;
                objSQlComm.Parameters["@ID"].Value = intRec;

                objSQlComm.ExecuteNonQuery();
                // The WIP row is matched on JournalID, with the client and job taken from the
                // ClientID and JobID properties.
                strSQL = "UPDATE WIP SET ";
                strSQL += "ALLOCAMOUNT = @ALLOCAMOUNT ";
                strSQL += " WHERE JournalID = @ID and Clientid=@ClientID and JobID=@JobID";

                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));

                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt;
                objSQlComm.Parameters["@ID"].Value = intRec;
                objSQlComm.Parameters["@ClientID"].Value = ClientID;
                objSQlComm.Parameters["@JobID"].Value = JobID;
                // These checks come after the value is assigned above, so with an empty allocation
                // table the WIP row's ALLOCAMOUNT is set to 0 whatever was passed.
                if (dblAllocationDataTable == null) objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                if (dblAllocationDataTable.Rows.Count == 0) objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                objSQlComm.CommandText = strSQL;
                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion
        #region -- Delete From Allocation --
        /// <summary>
        /// Removes the ALLOCATION rows pairing one document with one receipt. A SqlException rolls
        /// back SQLTran and returns false.
        /// </summary>
        private bool DeleteFromAllocation(SqlCommand objSQlComm, int intDocID, int intReceiptID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "DELETE FROM ALLOCATION WHERE DOCID = @DOCID AND ADJID = @ADJID";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@ADJID"].Value = intReceiptID;
                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion

        #region -- Insert to Allocation --
        /// <summary>
        /// Adds one ALLOCATION row linking a document to the receipt in intNewMainID, stamped with
        /// the current user and time. The receipt side always records type Receipt and dtTranDate,
        /// and CONVAMOUNT repeats the allocation amount. A SqlException rolls back SQLTran and
        /// returns false.
        /// </summary>
        private bool InsertToAllocation(SqlCommand objSQlComm, int intDocID, string strDocTranType,
            DateTime dtDocTranDate, double dblAllocationAmt, double dblDiscountAmt, DateTime dtTranDate)
        {
            // A row with no allocation and no discount is not written and reports success, as for
            // an unpaid bill in an auto-allocated grid.
            if ((dblAllocationAmt == 0) && (dblDiscountAmt == 0)) return true;

            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "INSERT INTO ALLOCATION(DOCID, DOCTRANTYPE, DOCTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, ";
                strSQL += "AMOUNT, DISCOUNT, CLIENTID, JOBID, CONVAMOUNT, ";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQL += " VALUES ";
                strSQL += "(@DOCID, @DOCTRANTYPE, @DOCTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, ";
                strSQL += "@AMOUNT, @DISCOUNT, @CLIENTID, @JOBID, @CONVAMOUNT, ";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANDATE", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@DOCTRANTYPE"].Value = strDocTranType;
                objSQlComm.Parameters["@DOCTRANDATE"].Value = dtDocTranDate;
                // ADJID comes from the intNewMainID field rather than a parameter, so
                // InsertIntoMainJournalTable must have set it before this runs.
                objSQlComm.Parameters["@ADJID"].Value = intNewMainID;
                objSQlComm.Parameters["@ADJTRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@ADJTRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                objSQlComm.Parameters["@CONVAMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                objSQlComm.ExecuteNonQuery();
                
                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion

        #region Fetchdata
        /// <summary>
        /// Reads the RECURRINGJOURNAL row whose ID is intID and whose YEARFLAG is C into a new
        /// table. Client code, name, bank account text and job code come from left joins.
        /// Connection is opened if closed and left open. A SqlException returns null and sets
        /// ErrorMsg.
        /// </summary>
        public DataTable FetchData()
        {
            Cursor.Current = Cursors.WaitCursor;
            DataTable dblRecurringTable = new DataTable();

            // BANKACCOUNT joins the nominal code and description with four spaces between them.
            string strSQL = "select R.*, C.CODE AS CLIENTCODE, NA.NAME, (N.CODE + '    ' + N.DESCRIPTION) AS BANKACCOUNT, ";
            strSQL += "J.CODE AS JOBCODE ";
            strSQL += "FROM RECURRINGJOURNAL R ";
            strSQL += "LEFT OUTER JOIN CLIENT C ";
            strSQL += "ON  R.CLIENTID = C.ID ";
            strSQL += "LEFT OUTER JOIN JOB J ";
            strSQL += "ON  R.JOBID = J.ID ";
            strSQL += "LEFT OUTER JOIN NOMINALANALYSIS N ";
            strSQL += "ON  R.NOMINALID = N.ID ";
            strSQL += "LEFT JOIN NAME NA ";
            strSQL += "ON  C.NAMEID = NA.ID ";
            strSQL += "WHERE R.ID = @ID ";
            strSQL += "AND R.YEARFLAG = 'C' ";

            SqlCommand objSQlComm = new SqlCommand(strSQL, this.Connection);

            if (this.Connection.State == ConnectionState.Closed)
            {
                this.Connection.Open();
            }
            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = intID;
            SqlDataReader objSQLDR = null;
            try
            {
                objSQLDR = objSQlComm.ExecuteReader();
                dblRecurringTable.Columns.Add("BANKACCOUNT", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("REFNO", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("PayType", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("CLIENTID", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("JOBID", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("NARRATION", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("DEBIT", Type.GetType("System.Double"));
                dblRecurringTable.Columns.Add("NETAMOUNT", Type.GetType("System.Double"));
                dblRecurringTable.Columns.Add("VATAMOUNT", Type.GetType("System.Double"));
                dblRecurringTable.Columns.Add("GROSSAMOUNT", Type.GetType("System.Double"));
                dblRecurringTable.Columns.Add("AUTOALLOCATE", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("FIRSTENTRY", Type.GetType("System.DateTime"));
                dblRecurringTable.Columns.Add("NOOFENTRIES", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("FREQUENCY", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("PUTONHOLD", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("Licence_Status", Type.GetType("System.String"));
                dblRecurringTable.Columns.Add("LASTENTRY", Type.GetType("System.DateTime"));                
                dblRecurringTable.Columns.Add("ENTRIESPOSTED", Type.GetType("System.String"));
                while (objSQLDR.Read())
                {
                    // Missing first and last entry dates become DateTime.MinValue, and a missing
                    // posted count becomes 0.
                    DateTime dblFirst = Convert.ToDateTime(null);
                    if (objSQLDR["FIRSTENTRY"].ToString().Length > 0)
                        dblFirst = Convert.ToDateTime(objSQLDR["FIRSTENTRY"].ToString());

                    DateTime dblLast = Convert.ToDateTime(null);
                    if (objSQLDR["LASTENTRY"].ToString().Length > 0)
                        dblLast = Convert.ToDateTime(objSQLDR["LASTENTRY"].ToString());

                    int intPosted = 0;
                    if (objSQLDR["ENTRIESPOSTED"].ToString() != "")
                        intPosted = Convert.ToInt32(objSQLDR["ENTRIESPOSTED"].ToString());

                    // Numeric columns are passed as strings, and the DataTable converts them to
                    // each column's type as the row is added.
                    dblRecurringTable.Rows.Add(objSQLDR["BANKACCOUNT"].ToString(), objSQLDR["REFNO"].ToString(),
                        objSQLDR["PayType"].ToString(), objSQLDR["CLIENTID"].ToString(),
                        objSQLDR["JOBID"].ToString(), objSQLDR["NARRATION"].ToString(),
                        objSQLDR["DEBIT"].ToString(), objSQLDR["NETAMOUNT"].ToString(),
                        objSQLDR["VATAMOUNT"].ToString(), objSQLDR["GROSSAMOUNT"].ToString(),
                        objSQLDR["AUTOALLOCATE"].ToString(),
                        dblFirst, objSQLDR["NOOFENTRIES"].ToString(),
                        objSQLDR["FREQUENCY"].ToString(), objSQLDR["PUTONHOLD"].ToString(), objSQLDR["Licence_Status"].ToString(),
                        dblLast, intPosted);
                }
                objSQLDR.Close();
                Cursor.Current = Cursors.Default;
                return dblRecurringTable;
            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                if (objSQLDR != null) objSQLDR.Close();
                objSQlComm.Dispose();
                return null;
            }
        }
        #endregion
        #region Fetch Recurring Record
        /// <summary>
        /// Turns one ProductLicence row into the three journal lines TransferTojournal posts:
        /// Master Control, Control and Analysis, in that order. Each line carries the licence's
        /// total gross, the job's cost centre, the licence client and job, and the current
        /// NominalID and AnalysisID properties, so the caller must set those first. It runs on
        /// Connection, outside the posting transaction, and closes it afterwards. A SqlException
        /// returns null and sets ErrorMsg.
        /// </summary>
        public DataTable FetchRecurringRecords(int intID)
        {
            Cursor.Current = Cursors.WaitCursor;
            DataTable dblControlTable = new DataTable();
            string strSQL = "SELECT J.ID, J.FirstEntry as TRANDATE,";
            strSQL += "J.CLIENTID, J.JOBID, ";
            strSQL += "J.TotalNET as NetAmount, V.ID as VATID, J.TOTALVATAMOUNT as VATAmount, ";
            strSQL += "J.TotalGROSSAMOUNT as GrossAmount, J.Notes, J.PROFORMABILL, J.IGNOREWIP, ";
            strSQL += "J.AMOUNTBASIS, J.TEMPLATEID, ";
            strSQL += "J.CREATEDON, J.CREATEDBY, V.CODE AS VATCODE, ";
            strSQL += "V.RATE AS VATRATE,J.FirstEntry, J.NoOfEntries, ";
            strSQL += "J.Frequency, J.PutOnHold,J.Licence_Status, J.LastEntry, J.EntriesPosted,J.Notes,Job.CostCentreID ";
            strSQL += "FROM ProductLicence J  ";
            strSQL += "LEFT JOIN Job ON (Job.ID = J.JobID)  ";
            strSQL += "LEFT JOIN VATRATE V ON (J.TotalVATCode = V.Code)  ";
            strSQL += "WHERE J.ID=@ID ";

            SqlCommand objSQlComm = new SqlCommand(strSQL, this.Connection);
            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = intID;
            SqlDataReader objSQLDR = null;

            try
            {
                // ConnectionString can only be replaced while the connection is closed, so it is
                // closed first even if it was open.
                this.Connection.Close();
                this.Connection.ConnectionString = strConnString;
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                objSQLDR = objSQlComm.ExecuteReader();
                dblControlTable.Columns.Add("ID", Type.GetType("System.String"));
                dblControlTable.Columns.Add("COSTCENTREID", Type.GetType("System.String"));
                dblControlTable.Columns.Add("TRANID", Type.GetType("System.String"));
                dblControlTable.Columns.Add("REFNO", Type.GetType("System.String"));
                dblControlTable.Columns.Add("PayType", Type.GetType("System.String"));
                dblControlTable.Columns.Add("TRANTYPE", Type.GetType("System.String"));
                dblControlTable.Columns.Add("TRANSUBTYPE", Type.GetType("System.String"));
                dblControlTable.Columns.Add("CLIENTID", Type.GetType("System.String"));
                dblControlTable.Columns.Add("JOBID", Type.GetType("System.String"));
                dblControlTable.Columns.Add("NOMINALID", Type.GetType("System.String"));
                dblControlTable.Columns.Add("ANALYSISID", Type.GetType("System.String"));
                dblControlTable.Columns.Add("DEBIT", Type.GetType("System.Double"));
                dblControlTable.Columns.Add("CREDIT", Type.GetType("System.Double"));
                dblControlTable.Columns.Add("NETAMOUNT", Type.GetType("System.Double"));
                dblControlTable.Columns.Add("VATAMOUNT", Type.GetType("System.Double"));
                dblControlTable.Columns.Add("GROSSAMOUNT", Type.GetType("System.Double"));
                dblControlTable.Columns.Add("NARRATION", Type.GetType("System.String"));
                dblControlTable.Columns.Add("VATID", Type.GetType("System.String"));
                dblControlTable.Columns.Add("VATREFID", Type.GetType("System.String"));
                dblControlTable.Columns.Add("VATCODE", Type.GetType("System.String"));
                dblControlTable.Columns.Add("VATRATE", Type.GetType("System.Double"));
                
                double dblVATRate = 0;
                
                while (objSQLDR.Read())
                {
                    // A missing VAT rate, such as when no VATRATE row matches, fails to convert
                    // and leaves 0.
                    dblVATRate = 0;
                    try
                    { dblVATRate = Convert.ToDouble(objSQLDR["VATRATE"].ToString()); }
                    catch { }
                    // The Master Control and Control lines debit the gross and put the same gross
                    // in NET and GROSS, with VAT 0. A gross of 120 yields DEBIT 120, NET 120, VAT
                    // 0. TRANID is 0 and REFNO and PayType are empty; TransferTojournal supplies
                    // the real TRANID.
                    dblControlTable.Rows.Add(objSQLDR["ID"].ToString(), objSQLDR["COSTCENTREID"].ToString(), 
                        0,"","", "Receipt", "Master Control",
                        objSQLDR["CLIENTID"].ToString(), objSQLDR["JOBID"].ToString(),
                        NominalID, AnalysisID, 
                        Convert.ToDouble(objSQLDR["GROSSAMOUNT"].ToString()), 0,
                        Convert.ToDouble(objSQLDR["GROSSAMOUNT"].ToString()), 0,
                        Convert.ToDouble(objSQLDR["GROSSAMOUNT"].ToString()), objSQLDR["Notes"].ToString(),
                        objSQLDR["VATID"].ToString(), 0,
                        objSQLDR["VATCODE"].ToString(), dblVATRate);

                    dblControlTable.Rows.Add(objSQLDR["ID"].ToString(), objSQLDR["COSTCENTREID"].ToString(), 
                        0,"","", "Receipt", "Control",
                        objSQLDR["CLIENTID"].ToString(), objSQLDR["JOBID"].ToString(),
                        NominalID, AnalysisID, 
                        Convert.ToDouble(objSQLDR["GROSSAMOUNT"].ToString()), 0,
                        Convert.ToDouble(objSQLDR["GROSSAMOUNT"].ToString()), 0,
                        Convert.ToDouble(objSQLDR["GROSSAMOUNT"].ToString()), objSQLDR["Notes"].ToString(),
                        objSQLDR["VATID"].ToString(), 0,
                        objSQLDR["VATCODE"].ToString(), dblVATRate);

                    // The Analysis line swaps the nominal and analysis IDs and credits the gross,
                    // with NET and VAT 0, which balances the Control line's debit.
                    dblControlTable.Rows.Add(objSQLDR["ID"].ToString(), objSQLDR["COSTCENTREID"].ToString(),
                        0, "", "", "Receipt", "Analysis",
                        objSQLDR["CLIENTID"].ToString(), objSQLDR["JOBID"].ToString(),
                        AnalysisID, NominalID,
                        0, Convert.ToDouble(objSQLDR["GROSSAMOUNT"].ToString()),
                        0, 0,
                        Convert.ToDouble(objSQLDR["GROSSAMOUNT"].ToString()), objSQLDR["Notes"].ToString(),
                        objSQLDR["VATID"].ToString(), 0,
                        objSQLDR["VATCODE"].ToString(), dblVATRate);
                }
                objSQLDR.Close();
                objSQlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return dblControlTable;

            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                this.Connection.Close();
                if (objSQLDR != null) objSQLDR.Close();
                objSQlComm.Dispose();
                return null;
            }
        }
        #endregion

        #region Transfer to Journal
        /// <summary>
        /// Writes the licence lines to JOURNAL under one transaction number and returns the Master
        /// Control row's ID. If CheckUpdate finds a processed Master Control row for the same
        /// client and date, that row's totals are increased instead of inserting a header, and the
        /// other lines take its TRANID and DocNo. Otherwise a fresh TRANID is taken. Converted
        /// amounts use BankCurrencyFactor and the CONV columns keep the licence values, so gross
        /// 120 at factor 1.5 posts DEBIT 180 and CONVDEBIT 120.
        /// </summary>
        int TransferTojournal(SqlCommand objSQlComm, DataTable RecurringData, DateTime JournalTranDate, int JournalPeriodNo)
        {
            try
            {
                objSQlComm.Parameters.Clear();
                string strType = ""; string strSQL = "";
                strSQL = "INSERT INTO JOURNAL(COSTCENTREID, TRANDATE, PERIODNO, TRANID, CLIENTID, JOBID, REFNO, PayType, DOCNO, DOCDATE, ";
                strSQL += "TRANTYPE, TRANSUBTYPE, ";
                strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NETAMOUNT, VATAMOUNT, GROSSAMOUNT, HEADERTOTAL, ";
                strSQL += "NARRATION, VATID, VATREFID, VATCODE, VATRATE, ";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON, CONVDEBIT, CONVCREDIT, CONVNETAMOUNT, CONVGROSSAMOUNT, CONVVATAMOUNT, CONVGROSSAMOUNT1,ProcessFlag)";
                strSQL += " VALUES ";
                strSQL += "(@COSTCENTREID, @TRANDATE, @PERIODNO, @TRANID, @CLIENTID, @JOBID, @REFNO, @PayType, @DOCNO, @DOCDATE, ";
                strSQL += "@TRANTYPE, @TRANSUBTYPE, ";
                strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NETAMOUNT, @VATAMOUNT, @GROSSAMOUNT, @HEADERTOTAL, ";
                strSQL += "@NARRATION, @VATID, @VATREFID, @VATCODE, @VATRATE, ";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON, @CONVDEBIT, @CONVCREDIT, @CONVNETAMOUNT, @CONVGROSSAMOUNT, @CONVVATAMOUNT, @CONVGROSSAMOUNT1,@ProcessFlag)";
                // The trailing SELECT returns the new identity in the same batch. It is read only
                // for the Master Control line.
                strSQL += "SELECT @@IDENTITY AS AUTOID";

                int intMainID = 0;
                intMasterControlID = 0;
                intAnalysisIDForControl = intAnalysisID;
                // CheckUpdate runs on its own connection, outside this transaction. When it finds
                // a match it sets TranID, DocNo and intMasterControlID.
                bool blnUpdate = CheckUpdate(JournalTranDate);
                if (blnUpdate)
                {
                    strDocNo = DocNo;
                    // The match's TRANID keeps this posting's lines under the existing receipt
                    // transaction.
                    intMainID = TranID;
                    // ID now names the matched header, which both the merge UPDATE and the return
                    // value use.
                    ID = intMasterControlID;

                }
                else { intMainID = GetMainTranID(objSQlComm, "Receipt"); }

                // Rows arrive Master Control first from FetchRecurringRecords, so the header is
                // written or merged before its Control and Analysis lines.
                foreach (DataRow dbr in RecurringData.Rows)
                {
                    strType = dbr["TRANSUBTYPE"].ToString();

                    // Merging adds this posting's amounts to the header and forces its JOBID to 0.
                    // BALANCE grows by the BalanceAmount field, not by the line amount.
                    if (blnUpdate == true && strType == "Master Control")
                    {
                        objSQlComm.Parameters.Clear();
                        try
                        {
                            string strUpdateSQL = "UPDATE JOURNAL SET JOBID = 0, HEADERTOTAL = HEADERTOTAL+@HEADERTOTAL,DEBIT = DEBIT+@DEBIT, ";
                            strUpdateSQL += "NETAMOUNT = NETAMOUNT+@NETAMOUNT, GROSSAMOUNT = GROSSAMOUNT+@GROSSAMOUNT, VATAMOUNT = VATAMOUNT+@VATAMOUNT, BALANCE = BALANCE+@BALANCE, ";
                            strUpdateSQL += "CONVDEBIT = CONVDEBIT+@CONVDEBIT,CONVNETAMOUNT = CONVNETAMOUNT+@CONVNETAMOUNT, CONVGROSSAMOUNT = CONVGROSSAMOUNT+@CONVGROSSAMOUNT,";
                            strUpdateSQL += "CONVVATAMOUNT = CONVVATAMOUNT+@CONVVATAMOUNT, CONVGROSSAMOUNT1 = CONVGROSSAMOUNT1+@CONVGROSSAMOUNT1 ";
                            strUpdateSQL += "WHERE TRANTYPE = 'Receipt' AND ID = @ID AND TRANSUBTYPE = 'Master Control'";

                            objSQlComm.CommandText = strUpdateSQL;
                            objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL", SqlDbType.Decimal));  
                            objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@CONVDEBIT", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@CONVNETAMOUNT", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@CONVVATAMOUNT", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT1", SqlDbType.Decimal));
                            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                                                        

                            objSQlComm.Parameters["@HEADERTOTAL"].Value = Round(Convert.ToDouble(dbr["GROSSAMOUNT"].ToString()),2);
                            // The merged DEBIT, NET, GROSS and VAT come from the receipt fields
                            // times BankCurrencyFactor, while HEADERTOTAL and the CONV columns
                            // come from the line. For example, a gross field of 100 at factor 1.2
                            // adds 120 to DEBIT.
                            objSQlComm.Parameters["@DEBIT"].Value = Round(dblGrossAmount * dblBCurrencyFactor, 2);
                            objSQlComm.Parameters["@NETAMOUNT"].Value = Round(dblNetAmount * dblBCurrencyFactor, 2);
                            objSQlComm.Parameters["@GROSSAMOUNT"].Value = Round(dblGrossAmount * dblBCurrencyFactor, 2);
                            objSQlComm.Parameters["@VATAMOUNT"].Value = Round(dblVATAmount * dblBCurrencyFactor, 2);
                            objSQlComm.Parameters["@BALANCE"].Value = dblBalanceAmount;
                            objSQlComm.Parameters["@CONVDEBIT"].Value = Round(Convert.ToDouble(dbr["DEBIT"].ToString()),2);
                            objSQlComm.Parameters["@CONVNETAMOUNT"].Value = Round(Convert.ToDouble(dbr["NETAMOUNT"].ToString()),2);
                            objSQlComm.Parameters["@CONVVATAMOUNT"].Value = Round(Convert.ToDouble(dbr["VATAMOUNT"].ToString()), 2);
                            objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = Round(Convert.ToDouble(dbr["GROSSAMOUNT"].ToString()),2);
                            objSQlComm.Parameters["@CONVGROSSAMOUNT1"].Value = Round(Convert.ToDouble(dbr["GROSSAMOUNT"].ToString()),2);
                            objSQlComm.Parameters["@ID"].Value = ID;

                            objSQlComm.ExecuteNonQuery();
                        }
                        catch (SqlException objExc)
                        {
                            strErrMsg = objExc.ToString();
                            throw;
                        }
                    }
                    else
                    {
                        objSQlComm.Parameters.Clear();

                        objSQlComm.CommandText = strSQL;
                        objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                        objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                        objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                        objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                        objSQlComm.Parameters.Add(new SqlParameter("@DOCDATE", SqlDbType.DateTime));
                        objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                        objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                        objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                        objSQlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@VATREFID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@VATCODE", SqlDbType.VarChar));
                        objSQlComm.Parameters.Add(new SqlParameter("@VATRATE", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                        objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                        objSQlComm.Parameters.Add(new SqlParameter("@CONVDEBIT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@CONVCREDIT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@CONVNETAMOUNT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@CONVVATAMOUNT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT1", SqlDbType.Decimal));
                        objSQlComm.Parameters.Add(new SqlParameter("@ProcessFlag", SqlDbType.VarChar));
                        // For a client receipt the header's cost centre is 0 and other lines use
                        // the line's cost centre. When that value is empty and fails to parse,
                        // intCostCentreID keeps its previous value, which InsertWIP later writes
                        // as well.
                        if (Convert.ToInt32(dbr["CLIENTID"].ToString()) != 0)
                        {

                            if (dbr["TRANSUBTYPE"].ToString() == "Master Control")
                            {
                                objSQlComm.Parameters["@COSTCENTREID"].Value = 0;
                            }
                            else
                            {
                                try { intCostCentreID = Convert.ToInt32(dbr["COSTCENTREID"].ToString()); }
                                catch { }
                                objSQlComm.Parameters["@COSTCENTREID"].Value = intCostCentreID;
                            }
                        }
                        else
                        {
                            // Without a client, the line's cost centre is converted directly.
                            objSQlComm.Parameters["@COSTCENTREID"].Value = Convert.ToInt32(dbr["COSTCENTREID"].ToString());
                        }

                        objSQlComm.Parameters["@TRANDATE"].Value = JournalTranDate;
                        objSQlComm.Parameters["@PERIODNO"].Value = JournalPeriodNo;
                        objSQlComm.Parameters["@TRANID"].Value = intMainID;
                        objSQlComm.Parameters["@CLIENTID"].Value = Convert.ToInt32(dbr["CLIENTID"].ToString());
                        objSQlComm.Parameters["@JOBID"].Value = Convert.ToInt32(dbr["JOBID"].ToString());
                        objSQlComm.Parameters["@REFNO"].Value = dbr["REFNO"].ToString();
                        objSQlComm.Parameters["@PayType"].Value = dbr["PayType"].ToString();
                        // This is the caller's DocNo, or the matched header's DocNo when
                        // CheckUpdate found one.
                        objSQlComm.Parameters["@DOCNO"].Value = strDocNo;
                        objSQlComm.Parameters["@DOCDATE"].Value = JournalTranDate;
                        objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                        objSQlComm.Parameters["@TRANSUBTYPE"].Value = dbr["TranSubType"].ToString();
                        objSQlComm.Parameters["@NOMINALID"].Value = Convert.ToInt32(dbr["NOMINALID"].ToString());
                        objSQlComm.Parameters["@ANALYSISID"].Value = Convert.ToInt32(dbr["ANALYSISID"].ToString());
                        // Ledger amounts are multiplied by BankCurrencyFactor and each rounded to
                        // two places.
                        objSQlComm.Parameters["@DEBIT"].Value = Round(Convert.ToDouble(dbr["DEBIT"].ToString())*dblBCurrencyFactor,2);
                        objSQlComm.Parameters["@CREDIT"].Value = Round(Convert.ToDouble(dbr["CREDIT"].ToString()) * dblBCurrencyFactor, 2);
                        objSQlComm.Parameters["@NETAMOUNT"].Value = Round(Convert.ToDouble(dbr["NETAMOUNT"].ToString()) * dblBCurrencyFactor, 2);
                        objSQlComm.Parameters["@VATAMOUNT"].Value = Round(Convert.ToDouble(dbr["VATAMOUNT"].ToString()) * dblBCurrencyFactor, 2);
                        // GROSSAMOUNT is rebuilt from NET plus VAT rather than taken from the
                        // line. The Analysis line, whose NET and VAT are 0, therefore posts a
                        // GROSSAMOUNT of 0 while its HEADERTOTAL keeps the line gross.
                        objSQlComm.Parameters["@GROSSAMOUNT"].Value = Round((Convert.ToDouble(dbr["NETAMOUNT"].ToString()) + Convert.ToDouble(dbr["VATAMOUNT"].ToString()))*dblBCurrencyFactor,2);
                        objSQlComm.Parameters["@HEADERTOTAL"].Value = Round(Convert.ToDouble(dbr["GROSSAMOUNT"].ToString()),2);
                        objSQlComm.Parameters["@NARRATION"].Value = dbr["NARRATION"].ToString();

                        // Empty VAT fields from the licence join fall back to 0 instead of failing
                        // the conversion.
                        int intVATID = 0;
                        if (dbr["VATID"].ToString() != "") intVATID = Convert.ToInt32(dbr["VATID"]);
                        objSQlComm.Parameters["@VATID"].Value = intVATID;

                        int intVATRefID = 0;
                        if (dbr["VATREFID"].ToString() != "") intVATRefID = Convert.ToInt32(dbr["VATREFID"]);
                        objSQlComm.Parameters["@VATREFID"].Value = intVATRefID;

                        objSQlComm.Parameters["@VATCODE"].Value = dbr["VATCODE"].ToString();

                        double dblVATRate = 0;
                        if (dbr["VATRATE"].ToString() != "") dblVATRate = Convert.ToDouble(dbr["VATRATE"]);
                        objSQlComm.Parameters["@VATRATE"].Value = dblVATRate;

                        objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                        objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                        objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                        objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                        objSQlComm.Parameters["@CONVDEBIT"].Value = Round(Convert.ToDouble(dbr["DEBIT"].ToString()),2);
                        objSQlComm.Parameters["@CONVCREDIT"].Value = Round(Convert.ToDouble(dbr["CREDIT"].ToString()),2);
                        objSQlComm.Parameters["@CONVNETAMOUNT"].Value = Round(Convert.ToDouble(dbr["NETAMOUNT"].ToString()),2);
                        objSQlComm.Parameters["@CONVVATAMOUNT"].Value = Round(Convert.ToDouble(dbr["VATAMOUNT"].ToString()),2);
                        objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = Round(Convert.ToDouble(dbr["GROSSAMOUNT"].ToString()),2);
                        objSQlComm.Parameters["@CONVGROSSAMOUNT1"].Value = Round(Convert.ToDouble(dbr["GROSSAMOUNT"].ToString()),2);
                        objSQlComm.Parameters["@HEADERTOTAL"].Value = Round(Convert.ToDouble(dbr["GROSSAMOUNT"].ToString()),2);
                        // ProcessFlag Yes is what CheckUpdate looks for, so a later posting for
                        // the same client and date merges into this header.
                        objSQlComm.Parameters["@ProcessFlag"].Value = "Yes";
                        try
                        {
                            // Only the header insert runs as a reader, so that its new identity
                            // can be captured into ID.
                            if (strType == "Master Control")
                            {
                                SqlDataReader objSQLDR = null;
                                objSQLDR = objSQlComm.ExecuteReader();
                                if (objSQLDR.Read())
                                {
                                    ID = Convert.ToInt32(objSQLDR["AUTOID"]);
                                }
                                objSQLDR.Close();
                            }
                            else
                            {
                                objSQlComm.ExecuteNonQuery();
                            }

                        }
                        catch (SqlException objExc)
                        {
                            strErrMsg = objExc.Message;
                            throw;
                        }
                    }
                    // A period number of 9999 writes the journal lines without any nominal balance
                    // update.
                    if (JournalPeriodNo != 9999)
                    {
                        // Nominal amounts use the same conversion and rounding as the journal
                        // lines, e.g. a credit of 120 at factor 1.5 gives 180.
                        double NomDebit = Round(Convert.ToDouble(dbr["DEBIT"].ToString()) * dblBCurrencyFactor,2);
                        double NomCredit = Round(Convert.ToDouble(dbr["CREDIT"].ToString()) * dblBCurrencyFactor,2);

                        // Control lines pass their converted debit as the last argument, and
                        // Analysis or VAT lines pass their converted credit as the third. A Master
                        // Control line updates no balance.
                        if (strType == "Control")
                        {
                            Functions.UpdateNomAnalBalance(objSQlComm, Convert.ToInt32(dbr["NOMINALID"].ToString()), 0, NomDebit);
                        }
                        else if (strType == "Analysis")
                        {
                            Functions.UpdateNomAnalBalance(objSQlComm, Convert.ToInt32(dbr["NOMINALID"].ToString()), NomCredit, 0);
                        }
                        else if (strType == "VAT")
                        {
                            Functions.UpdateNomAnalBalance(objSQlComm, Convert.ToInt32(dbr["NOMINALID"].ToString()), NomCredit, 0);
                        }
                    }
                }
            }
            catch (SqlException objExc)
            {
                strErrMsg = objExc.Message;
                throw;
            }
            // This returns ID, which is only set by the header insert or by CheckUpdate. A failed
            // insert raises the error to the caller instead of returning an ID.
            return ID;
        }
        #endregion
        #region -- Update Last Entry --
        /// <summary>
        /// Sets LASTENTRY and adds one to ENTRIESPOSTED on the RECURRINGJOURNAL Master Control
        /// receipt row with the given TRANID. It does not roll back: a SqlException only sets
        /// ErrorMsg and returns false.
        /// </summary>
        private bool UpdateLastEntry(SqlCommand objSQlComm, int intRecTran, DateTime dtRecTranDate, int intRecNo)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "UPDATE RECURRINGJOURNAL SET LASTENTRY = @LASTENTRY, ENTRIESPOSTED = ENTRIESPOSTED + @ENTRIESPOSTED WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE = 'Master Control'";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@LASTENTRY", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@ENTRIESPOSTED", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters["@LASTENTRY"].Value = dtRecTranDate;
                objSQlComm.Parameters["@ENTRIESPOSTED"].Value = 1;
                objSQlComm.Parameters["@TRANID"].Value = intRecTran;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                return false;
            }
        }
        #endregion
        #region Save
        /// <summary>
        /// Saves the receipt template to RECURRINGJOURNAL in its own transaction on Connection,
        /// reopened with strConnString. Only a receipt with ClientID 0 writes rows: one Control
        /// line, or one per cost centre, depending on CostCentreSplit. With a client, the
        /// transaction commits with no statements run. Returns true after commit.
        /// </summary>
        public bool InsertData()
        {
            SqlCommand objSQlComm = new SqlCommand();
            objSQLTran = null;

            SqlConnection objSQlConnLoc;
            objSQlConnLoc = this.Connection;
            // Closing first lets the ConnectionString be replaced, which is allowed only on a
            // closed connection.
            if (objSQlConnLoc.State == ConnectionState.Open) objSQlConnLoc.Close();
            objSQlConnLoc.ConnectionString = strConnString;
            objSQlConnLoc.Open();
            objSQLTran = objSQlConnLoc.BeginTransaction();
            objSQlComm.Connection = objSQlConnLoc;
            objSQlComm.Transaction = objSQLTran;


            try
            {
                if (intClientID != 0)
                {
                }
                else
                {
                    // Each insert helper rolls back SQLTran on a SqlException and returns false.
                    // That result is not read here, so the Commit below meets a finished
                    // transaction and throws InvalidOperationException.
                    if (CostCentreSplit) InsertCostCentreSplitControl(objSQlComm);
                    else InsertSplitControl(objSQlComm);
                }
                objSQLTran.Commit();
                objSQLTran.Dispose();
                objSQlComm.Dispose();
                objSQlConnLoc.Close();
                objSQlConnLoc.Dispose();
                return true;
            }
            catch (InvalidOperationException)
            {
                // A step failed and rolled SQLTran back already, leaving its message in ErrorMsg.
                objSQLTran.Dispose();
                objSQlComm.Dispose();
                objSQlConnLoc.Close();
                objSQlConnLoc.Dispose();
                return false;
            }
            catch (SqlException objExc)
            {
                strErrMsg = objExc.Message;
                objSQLTran.Rollback();
                objSQLTran.Dispose();
                objSQlComm.Dispose();
                objSQlConnLoc.Close();
                objSQlConnLoc.Dispose();
                return false;
            }
        }

        #endregion

        #region Transaction ID
        /// <summary>
        /// Returns one more than the highest TRANID of the given type, read through the caller's
        /// transaction command. A SqlException returns 0 and sets ErrorMsg.
        /// </summary>
        public int GetMainTranID(SqlCommand objSQlComm, string TranType)
        {
            objSQlComm.Parameters.Clear();
            int intRecord = 0;
            string strSQL = "SELECT MAX(TRANID) AS MAXID FROM JOURNAL WHERE ";
            strSQL += "TRANTYPE = @TRANTYPE";
            try
            {
                SqlDataReader objSQLDR = null;
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters["@TRANTYPE"].Value = TranType;
                objSQLDR = objSQlComm.ExecuteReader();
                while (objSQLDR.Read())
                {
                    // MAX over no rows returns DBNull, which maps to 0, so the first TRANID issued
                    // is 1; after 41 the next is 42.
                    if (objSQLDR["MAXID"] == System.DBNull.Value)
                        intRecord = 0;
                    else intRecord = int.Parse(objSQLDR["MAXID"].ToString());
                }
                objSQLDR.Close();
                intRecord = intRecord + 1;
                return intRecord;
            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                return 0;
            }
        }
        /// <summary>
        /// Returns the highest JOURNAL ID among Master Control receipt rows, or 0 when there are
        /// none or a SqlException occurs.
        /// </summary>
        private int GetMaxMainID(SqlCommand objSQlComm)
        {
            int intMaxMainID = 0;
            objSQlComm.Parameters.Clear();
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "SELECT MAX(ID) AS MAXIMUMID FROM JOURNAL WHERE TRANTYPE = 'Receipt' AND TRANSUBTYPE = 'Master Control'";

            try
            {
                objSQlComm.CommandText = strSQL;
                SqlDataReader objSQLDR = null;
                objSQLDR = objSQlComm.ExecuteReader();
                while (objSQLDR.Read())
                {
                    if (objSQLDR["MAXIMUMID"].ToString() != "")
                        intMaxMainID = Convert.ToInt32(objSQLDR["MAXIMUMID"].ToString());
                }
                objSQLDR.Close();
                return intMaxMainID;
            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                return intMaxMainID;
            }
        }

        #endregion

        #region Insert into WIP
        /// <summary>
        /// Posts one licence as a receipt inside a transaction on TranConnection. It fetches the
        /// licence lines and writes them to JOURNAL. For a client it then adds the WIP row,
        /// allocates against bills, stores the allocated total and reduces the client and job fees
        /// balances. Order matters: intNewMainID must be set before the WIP row and allocations are
        /// written, and InsertWIP must run before AdjustAllocationGridRecords reads the receipt's
        /// WIP cost centre.
        /// </summary>
        public bool InsertIntoMainJournalTable(int intRecID,DateTime dtRecTranDate, DateTime dtReceiptDate,
            int intPeriodNo, int intRecNo,bool IsDraftBill)
        {
            SqlCommand objSQlComm = new SqlCommand();
            objSQLTran = null;
            SqlConnection objSQlConnLoc;
            objSQlConnLoc = TranConnection;

            // The connection is closed before its ConnectionString is replaced, then reopened for
            // the new transaction.
            if (objSQlConnLoc.State == ConnectionState.Open) objSQlConnLoc.Close();
            objSQlConnLoc.ConnectionString = strConnString;
            objSQlConnLoc.Open();
            objSQLTran = objSQlConnLoc.BeginTransaction();
            objSQlComm.Connection = objSQlConnLoc;
            objSQlComm.Transaction = objSQLTran;
            
            DataTable dblRecurringData = new DataTable();
            try
            {
                DateTime dtAppliedTranDate = dtRecTranDate;
                // A receipt date other than DateTime.MinValue replaces the run date for every row
                // written below.
                if (dtReceiptDate != Convert.ToDateTime(null))
                {
                    dtRecTranDate = dtReceiptDate;
                }
                // FetchRecurringRecords reads on Connection, not on this transaction's command. It
                // also resets Connection's ConnectionString, which CheckUpdate later copies.
                dblRecurringData = FetchRecurringRecords(intRecID);
                int intMainTranID=TransferTojournal(objSQlComm, dblRecurringData, dtRecTranDate, intPeriodNo);
                // The returned ID is the Master Control journal row, which the WIP row, the
                // allocations and the receipt totals below all key on.
                intNewMainID=intMainTranID;
                // Clearing RefNo gives the WIP row that InsertWIP writes an empty REFNO.
                RefNo = "";
                // Receipts without a client stop at the journal lines, with no WIP, allocation or
                // fees balance written.
                if (intClientID != 0)
                {
                    // The bool results of these helpers are not read. A helper that rolled back
                    // makes the next command, or the Commit, throw InvalidOperationException.
                    InsertWIP(objSQlComm, dtRecTranDate, intPeriodNo, intMainTranID,IsDraftBill,intRecID);
                    AdjustAllocationGridRecords(objSQlComm,dtRecTranDate,IsDraftBill);
                    UpdateReceiptAllocAmount(objSQlComm,intMainTranID, Round(dblAllocAmount,2));
                    // Fees balances fall by the converted gross: gross 100 at factor 1.2 passes
                    // -120 to each.
                    Functions.UpdateClientFeesBalance(objSQlComm, intClientID, Round(dblGrossAmount * -1 * dblBCurrencyFactor, 2));
                    Functions.UpdateJobFeesBalance(objSQlComm, intJobID, Round(dblGrossAmount * -1 * dblBCurrencyFactor, 2));
                }
                objSQLTran.Commit();
                objSQLTran.Dispose();
                objSQlComm.Dispose();
                objSQlConnLoc.Close();
                objSQlConnLoc.Dispose();
                dblRecurringData.Dispose();
                dblRecurringData.Dispose();
                // Only the in-memory count changes; RECURRINGJOURNAL is not updated here.
                intEntriesPosted = intEntriesPosted + 1;
                return true;
            }
            catch (InvalidOperationException)
            {
                // A step failed and rolled SQLTran back already, leaving its message in ErrorMsg.
                objSQLTran.Dispose();
                objSQlComm.Dispose();
                objSQlConnLoc.Close();
                objSQlConnLoc.Dispose();
                return false;
            }
            catch (Exception objExc)
            {
                // Other failures, including SqlExceptions rethrown by TransferTojournal, reach
                // here with the transaction still open, and it is rolled back.
                strErrMsg = objExc.Message;
                dblRecurringData.Dispose();
                objSQLTran.Rollback();
                objSQLTran.Dispose();
                objSQlComm.Dispose();
                objSQlConnLoc.Close();
                objSQlConnLoc.Dispose();
                dblRecurringData.Dispose();
                return false;
            }
        }
        #endregion

        #region Delete Recurring Receipts
        /// <summary>
        /// Deletes every RECURRINGJOURNAL receipt row with the given TRANID on Connection, outside
        /// any transaction, opening the connection if it is closed. A SqlException sets ErrorMsg
        /// and returns false.
        /// </summary>
        public bool DeleteRecurringReceipts(int intRecTranID)
        {
            try
            {
                string strSQL = "DELETE FROM RECURRINGJOURNAL WHERE TRANTYPE = 'Receipt'  AND TRANID = @TRANID";

                SqlCommand objSQlComm = new SqlCommand(strSQL, this.Connection);
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters["@TRANID"].Value = intRecTranID;
                objSQlComm.ExecuteNonQuery();
                
                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                return false;
            }
        }
        #endregion

        #region InsertWIP
        /// <summary>
        /// Inserts the receipt's row into WIP against journal JrnlID. NET and GROSS hold the
        /// converted gross and the CONV columns hold the gross before conversion. ALLOCAMOUNT is
        /// the full converted gross when auto-allocating and the grid has rows; otherwise it is 0.
        /// A SqlException rolls back SQLTran and returns false.
        /// </summary>
        public bool InsertWIP(SqlCommand objSQlComm, DateTime TrDate, int PeriodNo, int JrnlID,bool IsDraftBill,int intRecID)
        {
            // The grid is fetched here when auto-allocating or when the caller supplied none.
            // AdjustAllocationGridRecords fetches it again for auto-allocation.
            if (strAutoAllocate == "Yes" || dblAllocationDataTable == null)
                dblAllocationDataTable = FetchAllocGridData(objSQlComm, intClientID, intJobID, 0, IsDraftBill);
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "";
                strSQL = "INSERT INTO WIP(COSTCENTREID, JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
                strSQL += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
                strSQL += "VATAMOUNT, GROSSAMOUNT, BALANCE,ALLOCAMOUNT,";
                strSQL += "DISCPERCENT, DISCAMOUNT,";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON, CONVNETAMOUNT, CONVGROSSAMOUNT,CONVGROSSAMOUNT1, CONVVATAMOUNT,RecID)";
                strSQL += " VALUES ";
                strSQL += "(@COSTCENTREID, @JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
                strSQL += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
                strSQL += "@GROSSAMOUNT, @BALANCE, @ALLOCAMOUNT,";
                strSQL += "@DISCPERCENT, @DISCAMOUNT,";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON, @CONVNETAMOUNT, @CONVGROSSAMOUNT,@CONVGROSSAMOUNT1, @CONVVATAMOUNT,@RecID)";

                objSQlComm.Parameters.Clear();
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@PARENTCLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@WIPDRID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@WIPCRID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCPERCENT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVNETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVVATAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT1", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@RecID", SqlDbType.Int));


                // intCostCentreID holds the last cost centre TransferTojournal parsed from a
                // licence line, or its earlier value if none parsed. GetWIPCostCentre later reads
                // it back from this row.
                objSQlComm.Parameters["@COSTCENTREID"].Value = intCostCentreID;
                objSQlComm.Parameters["@JOURNALID"].Value = JrnlID;
                objSQlComm.Parameters["@DOCNO"].Value = DocNo;
                objSQlComm.Parameters["@REFNO"].Value = RefNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "";
                objSQlComm.Parameters["@TRANDATE"].Value = TrDate;
                objSQlComm.Parameters["@PERIODNO"].Value = PeriodNo;
                objSQlComm.Parameters["@PARENTCLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                objSQlComm.Parameters["@WIPDRID"].Value = 0;
                objSQlComm.Parameters["@WIPCRID"].Value = 0;
                // NET and GROSS both take the converted gross and VAT is 0. For example, gross 100
                // at factor 1.2 writes 120 to each.
                objSQlComm.Parameters["@NETAMOUNT"].Value = Round(dblGrossAmount * dblBCurrencyFactor, 2);
                if (strAutoAllocate == "Yes")
                {
                    objSQlComm.Parameters["@ALLOCAMOUNT"].Value = Round(dblGrossAmount * dblBCurrencyFactor, 2);
                    if (dblAllocationDataTable == null) objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                    if (dblAllocationDataTable.Rows.Count == 0) objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                }
                else
                {
                    objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                }
                objSQlComm.Parameters["@VATAMOUNT"].Value = 0;
                objSQlComm.Parameters["@BALANCE"].Value = 0;
                objSQlComm.Parameters["@GROSSAMOUNT"].Value = Round(dblGrossAmount * dblBCurrencyFactor, 2);
                objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                // The CONV columns keep the gross before BankCurrencyFactor is applied.
                objSQlComm.Parameters["@CONVNETAMOUNT"].Value = Round(dblGrossAmount , 2);
                objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
                objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = Round(dblGrossAmount , 2);
                objSQlComm.Parameters["@CONVGROSSAMOUNT1"].Value = Round(dblGrossAmount, 2);
                objSQlComm.Parameters["@RecID"].Value = intRecID;
                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion

        #region Rounding
        /// <summary>
        /// Rounds halves up for positive values and toward zero for negative ones. With two digits,
        /// 1.125 gives 1.13 but -1.125 gives -1.12, because Floor(-112.5 + 0.5) is -112. Zero stays
        /// 0, since Math.Sign(0) is 0. The scaled value passes through its string form before
        /// rounding.
        /// </summary>
        public static double Round(double dblVal, int intDigit)
        {
            double dblTemp = System.Convert.ToDouble(System.Convert.ToString(dblVal * Math.Pow(10, intDigit)));
            dblTemp = Math.Sign(dblTemp) * Math.Abs(Math.Floor(dblTemp + 0.5));
            return (dblTemp / Math.Pow(10, intDigit));
        }
        #endregion
        #region Journal

        #region Insert
        /// <summary>
        /// Writes the template's Control lines for a receipt with no client, one per cost centre.
        /// SplitDataTable rows with a positive GROSS are grouped by COSTCENTREID, summing GROSS and
        /// VATAmt. Each group becomes a row with DEBIT and GROSS equal to the summed gross and NET
        /// equal to gross less VAT. Example: lines (3, 100, 20), (3, 50, 10) and (0, 40, 0) give
        /// one default-centre row of 40 and a centre 3 row of 150 gross, 30 VAT, 120 net.
        /// </summary>
        private bool InsertCostCentreSplitControl(SqlCommand objSQlComm)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "INSERT INTO RECURRINGJOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                strSQL += "TRANTYPE, TRANSUBTYPE, ";
                strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
                strSQL += "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE, ";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQL += " VALUES ";
                strSQL += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                strSQL += "@TRANTYPE, @TRANSUBTYPE, ";
                strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
                strSQL += "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE, ";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                // Header values are bound once; the loop below changes only the cost centre and
                // amounts between inserts.
                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Control";
                objSQlComm.Parameters["@NOMINALID"].Value = intNominalID;
                objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                objSQlComm.Parameters["@CREDIT"].Value = 0;
                objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                objSQlComm.Parameters["@BALANCE"].Value = dblBalanceAmount;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                DataTable dblCCTalble = new DataTable();
                int intControlIndex = 0;
                dblCCTalble.Columns.Add("COSTID", Type.GetType("System.Int32"));
                dblCCTalble.Columns.Add("GROSS", Type.GetType("System.Double"));
                dblCCTalble.Columns.Add("VAT", Type.GetType("System.Double"));

                // Sorting by COSTCENTREID makes the groups form, and later insert, in ascending
                // cost-centre order.
                foreach (DataRow dbr in dblSplitDataTable.Select("", "COSTCENTREID ASC"))
                {
                    double dblyvGross = 0;
                    double dblyvVatAmt = 0;
                    int intyvCostID = 0;

                    if (dbr["GROSS"].ToString() != "") dblyvGross = Convert.ToDouble(dbr["GROSS"]);
                    if (dbr["VATAmt"].ToString() != "") dblyvVatAmt = Convert.ToDouble(dbr["VATAmt"]);
                    if (dbr["COSTCENTREID"].ToString() != "") intyvCostID = Convert.ToInt32(dbr["COSTCENTREID"]);

                    // Lines with zero or negative gross are left out of every group.
                    if (dblyvGross > 0)
                    {
                        intControlIndex = GetDataIndex(dblCCTalble, intyvCostID);
                        if (intControlIndex < 0)
                        {
                            dblCCTalble.Rows.Add(intyvCostID, dblyvGross, dblyvVatAmt);
                        }
                        else
                        {
                            dblCCTalble.Rows[intControlIndex]["GROSS"] = Convert.ToDouble(dblCCTalble.Rows[intControlIndex]["GROSS"].ToString()) + dblyvGross;
                            dblCCTalble.Rows[intControlIndex]["VAT"] = Convert.ToDouble(dblCCTalble.Rows[intControlIndex]["VAT"].ToString()) + dblyvVatAmt;
                        }
                    }
                }

                foreach (DataRow dbr in dblCCTalble.Rows)
                {
                    // A cost centre of 0, which also covers an empty COSTCENTREID, is replaced by
                    // DefaultCostID.
                    if (Convert.ToInt32(dbr["COSTID"].ToString()) == 0)
                    {
                        objSQlComm.Parameters["@COSTCENTREID"].Value = intDefaultCostID;
                    }
                    else
                    {
                        objSQlComm.Parameters["@COSTCENTREID"].Value = Convert.ToInt32(dbr["COSTID"].ToString());
                    }
                    objSQlComm.Parameters["@DEBIT"].Value = Convert.ToDouble(dbr["GROSS"].ToString());
                    objSQlComm.Parameters["@NETAMOUNT"].Value = Convert.ToDouble(dbr["GROSS"].ToString()) - Convert.ToDouble(dbr["VAT"].ToString());
                    objSQlComm.Parameters["@VATAMOUNT"].Value = Convert.ToDouble(dbr["VAT"].ToString());
                    objSQlComm.Parameters["@GROSSAMOUNT"].Value = Convert.ToDouble(dbr["GROSS"].ToString());

                    objSQlComm.ExecuteNonQuery();
                }
                dblCCTalble.Dispose();
                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Writes a single Control line to RECURRINGJOURNAL for a receipt with no client. It
        /// carries the receipt's gross as DEBIT and its own net, VAT and gross figures,
        /// unconverted. A SqlException rolls back SQLTran and returns false.
        /// </summary>
        private bool InsertSplitControl(SqlCommand objSQlComm)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "INSERT INTO RECURRINGJOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                strSQL += "TRANTYPE, TRANSUBTYPE, ";
                strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
                strSQL += "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE, ";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQL += " VALUES ";
                strSQL += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                strSQL += "@TRANTYPE, @TRANSUBTYPE, ";
                strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
                strSQL += "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE, ";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                // A zero cost centre is replaced in the field itself, so later reads of
                // CostCentreID also return the default.
                if (intCostCentreID == 0) intCostCentreID = intDefaultCostID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = intCostCentreID;
                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Control";
                objSQlComm.Parameters["@NOMINALID"].Value = intNominalID;
                objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                objSQlComm.Parameters["@DEBIT"].Value = dblGrossAmount;
                objSQlComm.Parameters["@CREDIT"].Value = 0;
                objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                objSQlComm.Parameters["@NETAMOUNT"].Value = dblNetAmount;
                objSQlComm.Parameters["@GROSSAMOUNT"].Value = dblGrossAmount;
                objSQlComm.Parameters["@VATAMOUNT"].Value = dblVATAmount;
                objSQlComm.Parameters["@BALANCE"].Value = dblBalanceAmount;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Linear search that returns the position of the first row whose COSTID equals CostID.
        /// Returns -1 when there is no match or the table is null.
        /// </summary>
        private int GetDataIndex(DataTable dbtbl, int CostID)
        {
            int intFetchValue = -1;
            int intIndex = 0;
            if (dbtbl == null) return intFetchValue;
            foreach (DataRow dr in dbtbl.Rows)
            {
                if (Convert.ToInt32(dr["COSTID"].ToString()) == CostID) return intIndex;
                intIndex++;
            }
            return intFetchValue;
        }
        #endregion
        #endregion

        #region WIP
        /// <summary>
        /// In Edit mode, removes the Receipt WIP rows for the journal ID in intID. In any other
        /// mode it does nothing and returns true. A SqlException rolls back SQLTran and returns
        /// false.
        /// </summary>
        public bool DeleteWIP(SqlCommand objSQlComm)
        {
            try
            {
                string strSQL = "";

                if (strMode == "Edit")
                {
                    strSQL = "DELETE FROM WIP WHERE TRANTYPE='Receipt' AND JOURNALID = @JOURNALID ";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = strSQL;
                    objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                    objSQlComm.Parameters["@JOURNALID"].Value = intID;
                    objSQlComm.ExecuteNonQuery();
                }
                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion

        #region Locks
        /// <summary>
        /// Asks UserLock to insert a lock for this user on the record in intID under lock code RE,
        /// using Connection. On refusal, ErrorMsg takes UserLock's message with a fixed suffix
        /// appended. Any exception returns false.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool blnFlag;
                UserLock objUserLock = new UserLock();
                objUserLock.Connection = this.Connection;
                objUserLock.UserID = intUserID;
                objUserLock.LockCode = "RE";
                objUserLock.LockUNO = intID;
                blnFlag = objUserLock.Insertlock();
                if (!blnFlag)
                {
                    ErrorMsg = objUserLock.ErrorMsg + "this Recurring Receipt";
                }
                return blnFlag;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Releases the lock SetLock took, matched by the same user, code and intID. Any exception
        /// returns false and sets ErrorMsg.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool blnFlag;
                UserLock objUserLock = new UserLock();
                objUserLock.Connection = this.Connection;
                objUserLock.UserID = intUserID;
                objUserLock.LockCode = "RE";
                objUserLock.LockUNO = intID;
                blnFlag = objUserLock.Releaselock();
                return blnFlag;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        #endregion 
        #region Control Section
        /// <summary>
        /// Returns the TRANID of the JOURNAL row with the given ID. It returns 0 when the row is
        /// missing, its TRANID is null, or a SqlException occurs. AdjustAllocationGridRecords uses
        /// it to find the transaction whose Control rows it updates.
        /// </summary>
        public int GetMasterTranID(SqlCommand objSQlComm, int MasterControlID)
        {
            objSQlComm.Parameters.Clear();
            int intRecord = 0;
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "SELECT  TRANID FROM JOURNAL WHERE ID=@ID ";

            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = MasterControlID;
            try
            {
                SqlDataReader objSQLDR = null;
                objSQLDR = objSQlComm.ExecuteReader();
                while (objSQLDR.Read())
                {
                    if (objSQLDR["TRANID"].ToString() == "")
                    {
                        intRecord = 0;
                    }
                    else
                    {
                        intRecord = Convert.ToInt32(objSQLDR["TRANID"].ToString());
                    }
                }
                objSQLDR.Close();
                Cursor.Current = Cursors.Default;
                return intRecord;
            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                return intRecord;
            }
        }

        
        /// <summary>
        /// Returns the cost centre of the WIP row for a journal, client, job and type. It returns 0
        /// when no row matches or the column is null. When several rows match, the last one read
        /// wins.
        /// </summary>
        public int GetWIPCostCentre(SqlCommand objSQlComm, int JID, int Client, int Job, string AdjType)
        {
            objSQlComm.Parameters.Clear();
            int intRecord = 0;
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "SELECT  COSTCENTREID FROM WIP WHERE JOURNALID=@JOURNALID AND CLIENTID = @CLIENTID AND JOBID = @JOBID AND TRANTYPE = @TRANTYPE ";
            // For Bill and Sales Credit Note lookups only Bills Raised rows count. Other types,
            // such as Receipt, match any sub-type.
            if (AdjType == "Sales Credit Note" || AdjType == "Bill") strSQL += " AND TRANSUBTYPE = @TRANSUBTYPE";
            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
            objSQlComm.Parameters["@JOURNALID"].Value = JID;
            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = Client;
            objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
            objSQlComm.Parameters["@JOBID"].Value = Job;
            objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objSQlComm.Parameters["@TRANTYPE"].Value = AdjType;

            if (AdjType == "Sales Credit Note" || AdjType == "Bill")
            {
                objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
            }
            try
            {
                SqlDataReader objSQLDR = null;
                objSQLDR = objSQlComm.ExecuteReader();
                while (objSQLDR.Read())
                {
                    if (objSQLDR["COSTCENTREID"].ToString() == "")
                    {
                        intRecord = 0;
                    }
                    else
                    {
                        intRecord = Convert.ToInt32(objSQLDR["COSTCENTREID"].ToString());
                    }
                }
                objSQLDR.Close();
                Cursor.Current = Cursors.Default;
                return intRecord;
            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                return intRecord;
            }
        }
        
        /// <summary>
        /// Adds allocation and discount deltas to the Control journal rows of one transaction, cost
        /// centre and type; new 80 against previous 50 adds 30. Unlike UpdateWIPAllocAmount and
        /// UpdateJournalAllocAmount, it does not roll back on a SqlException. It records the error,
        /// disposes the command and returns false.
        /// </summary>
        private bool UpdateInvoiceControl(SqlCommand objSQlComm, int TranID, int CostID, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, string AdjType)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "UPDATE JOURNAL SET "; 
                strSQL += " ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, ";
                strSQL += " DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT";
                strSQL += " WHERE TRANID = @TRANID AND COSTCENTREID = @COSTCENTREID AND TRANTYPE = @TRANTYPE AND TRANSUBTYPE = 'Control'";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@DISCAMOUNT"].Value = (dbldisc - dblPrevDisc);
                objSQlComm.Parameters["@TRANID"].Value = TranID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = CostID;
                objSQlComm.Parameters["@TRANTYPE"].Value = AdjType;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Reads LASTLODGEMENTNO from TOKEN, keeping the value from the last row read. Returns 0
        /// when the table is empty, the value is null, or a SqlException occurs.
        /// </summary>
        private int GetLastLodgementToken(SqlCommand objSQlComm)
        {
            int intLodgToken = 0;
            objSQlComm.Parameters.Clear();
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "SELECT LASTLODGEMENTNO FROM TOKEN";
            try
            {
                objSQlComm.CommandText = strSQL;
                SqlDataReader objSQLDR = null;
                objSQLDR = objSQlComm.ExecuteReader();
                while (objSQLDR.Read())
                {
                    if (objSQLDR["LASTLODGEMENTNO"].ToString() == "")
                    {
                        intLodgToken = 0;
                    }
                    else
                    {
                        intLodgToken = Convert.ToInt32(objSQLDR["LASTLODGEMENTNO"].ToString());
                    }
                }
                objSQLDR.Close();
                Cursor.Current = Cursors.Default;
                return intLodgToken;
            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                return 0;
            }
        }

        /// <summary>
        /// Overwrites LASTLODGEMENTNO. With no WHERE clause, every TOKEN row takes the value.
        /// Errors only set ErrorMsg.
        /// </summary>
        private void UpdateToken(SqlCommand objSQlComm, int TokenValue)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "UPDATE TOKEN SET LASTLODGEMENTNO = @LASTLODGEMENTNO";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@LASTLODGEMENTNO", SqlDbType.Int));
                objSQlComm.Parameters["@LASTLODGEMENTNO"].Value = TokenValue;
                objSQlComm.ExecuteNonQuery();
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
            }
        }

        /// <summary>
        /// Returns true when any Receipt journal row with YEARFLAG C already uses the document
        /// number. A SqlException returns false, which GetNextLodgementNumber treats as the number
        /// being free.
        /// </summary>
        private bool LodgementExists(SqlCommand objSQlComm, string strLodgDoc)
        {
            bool blnFlag = false;
            objSQlComm.Parameters.Clear();
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "SELECT ID FROM JOURNAL WHERE DOCNO = @DOCNO AND TRANTYPE = 'Receipt' AND YEARFLAG = 'C' ";
            try
            {
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                objSQlComm.Parameters["@DOCNO"].Value = strLodgDoc;
                SqlDataReader objSQLDR = null;
                objSQLDR = objSQlComm.ExecuteReader();
                while (objSQLDR.Read())
                {
                    blnFlag = true;
                }
                objSQLDR.Close();
                Cursor.Current = Cursors.Default;
                return blnFlag;
            }
            catch (SqlException objExc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objExc.Message;
                return false;
            }
        }
        /// <summary>
        /// Issues the next lodgement number by combining LodgPrefix with a counter kept in TOKEN,
        /// inside its own named transaction on Connection. The counter steps on by one from the
        /// stored value, and numbers already used by a receipt are skipped. Example: prefix L and
        /// stored 104 give L105 and store 105 when L105 is unused. On a SqlException it rolls back
        /// and returns an empty string.
        /// </summary>
        public string GetNextLodgementNumber(string LodgPrefix, int intLodgStart)
        {
            // This local variable hides the public SaveTran field, which stays untouched.
            SqlTransaction SaveTran = null;
            SqlCommand objSQlComm = new SqlCommand();

            try
            {
                // Closing first allows the ConnectionString to be replaced before reopening.
                sqlConn.Close();
                sqlConn.ConnectionString = strConnString;
                sqlConn.Open();

                // Every read and token update below shares this transaction. A SqlException rolls
                // it back by name.
                SaveTran = sqlConn.BeginTransaction("SampleTransaction");

                objSQlComm.Connection = sqlConn;
                objSQlComm.Transaction = SaveTran;
                int intLodgToken = 0;
                string strLodgNo = "";

                intLodgToken = GetLastLodgementToken(objSQlComm);
                // A stored value below the start jumps to the start, so start 100 with stored 40
                // gives 100 rather than 41.
                if (intLodgToken < intLodgStart) intLodgToken = intLodgStart;
                else intLodgToken++;
                strLodgNo = LodgPrefix + intLodgToken.ToString();
                // Each pass rereads the stored counter, builds a candidate from it and saves the
                // counter plus one. The loop therefore walks forward until LodgementExists reports
                // a free number.
                while (LodgementExists(objSQlComm, strLodgNo))
                {
                    intLodgToken = GetLastLodgementToken(objSQlComm);
                    strLodgNo = LodgPrefix + intLodgToken.ToString();
                    intLodgToken++;
                    UpdateToken(objSQlComm, intLodgToken);
                }
                // The counter is stored even when the loop never ran.
                UpdateToken(objSQlComm, intLodgToken);

                SaveTran.Commit();
                return strLodgNo;
            }
            catch (SqlException objExc)
            {
                strErrMsg = objExc.Message;
                SaveTran.Rollback("SampleTransaction");
                SaveTran.Dispose();
                objSQlComm.Dispose();
                sqlConn.Close();
                return "";
            }
        }
        /// <summary>
        /// Looks for an existing processed Master Control receipt for ClientID on the given date.
        /// On a match it loads TranID, DocNo and intMasterControlID, plus AnalysisID if it parses,
        /// and returns true. It opens its own connection from Connection's ConnectionString,
        /// outside the posting transaction.
        /// </summary>
        private bool CheckUpdate(DateTime dtGenerationDate)
        {
            intMasterControlID = 0;
            bool blnValue = false;
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            strSQL = "SELECT ID,DocNo,TranID,AnalysisID from journal WHERE ClientID=@ClientID and TranDate=@TranDate and TranType='Receipt' and TranSubType='Master Control' and ProcessFlag='Yes'";
            SqlConnection objSQlConn = new SqlConnection(this.Connection.ConnectionString);
            if (objSQlConn.State==ConnectionState.Closed)
            {
                objSQlConn.Open();
            }
            SqlCommand objSQlComm = new SqlCommand(strSQL, objSQlConn);
            try
            {
                SqlDataReader objSQLDR = null;
                objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                objSQlComm.Parameters["@ClientID"].Value = ClientID;
                objSQlComm.Parameters["@TranDate"].Value = dtGenerationDate;

                objSQLDR = objSQlComm.ExecuteReader();
                // Each matching row overwrites the previous values, so the last row read decides
                // TranID, DocNo and the header ID.
                while (objSQLDR.Read())
                {
                    TranID = int.Parse(objSQLDR["TranID"].ToString());
                    intMasterControlID = int.Parse(objSQLDR["ID"].ToString());
                    DocNo = objSQLDR["DocNo"].ToString();
                    // A null or non-numeric AnalysisID leaves intAnalysisIDForControl at the
                    // AnalysisID set by TransferTojournal.
                    try { intAnalysisIDForControl = int.Parse(objSQLDR["AnalysisID"].ToString()); }
                    catch { }
                    blnValue = true;
                }
                objSQLDR.Close();
                Cursor.Current = Cursors.Default;
                objSQlComm.Dispose();
                objSQlConn.Close();
                return blnValue;
            }
            catch (SqlException objExc)
            {
                ErrorMsg = objExc.ToString();
                objSQlComm.Dispose();
                return blnValue;
            }
        }
        #endregion
    }
}

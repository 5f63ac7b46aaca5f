/*
 * Records a supplier purchase invoice as a group of Journal rows that share one TranID, and posts
 * any recharged outlays to the WIP table. InsertData writes the 'Master Control' header row, and
 * that row's identity becomes ID. For each split, InsertNomAnalSplitData adds a VAT row, an
 * Analysis row and a Control row per cost centre, while InsertLinkOutlayData adds WIP rows that
 * point back at ID. All writes share the sqlConn, sqlComm and sqlTran fields: after
 * BeginTransaction the write methods join the caller's transaction and leave the commit to
 * CommitTransaction or RollbackTransaction, otherwise each one opens and commits its own. Ledger
 * balance updates run only when RelateUser is true.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VelroZo
{
    /// <summary>
    /// Holds one invoice's header values in fields exposed as properties: callers set the
    /// properties and then call a method, and the Fetch methods fill the fields back in. The Insert
    /// and Update methods catch every exception and return false. The Fetch methods, DeleteData and
    /// RecalculateConvertedAmount catch only SqlException, so other failures, such as converting a
    /// NULL column, reach the caller. On a caught failure the exception text goes to ErrorMsg.
    /// </summary>
    public class PurchaseInvoice
    {
        int intID, intWIPBatchID, intTranID, intPeriodNo, intSupplierID, intNominalID, intAnalysisID;
        /// <summary>
        /// intUserID is written to CreatedBy on inserts and LastChangedBy on updates, and is passed
        /// to UserLock as the lock owner.
        /// </summary>
        int intVATID, intUserID;
        /// <summary>
        /// NetAmount and VATAmount drive what InsertData and UpdateData store, since Credit and
        /// GrossAmount are recomputed as their sum. The nominal and supplier balance calls pass
        /// dblGrossAmount exactly as the caller set it.
        /// </summary>
        double dblNetAmount, dblVATAmount, dblGrossAmount;
        /// <summary>
        /// dblCurrencyFactor multiplies document amounts into the Conv base-currency columns.
        /// dblConversionRate is only written to the ConversionRate column and takes part in no
        /// calculation in this class.
        /// </summary>
        double dblVATRate, dblCurrencyFactor;
        DateTime dtTranDate;
        /// <summary>
        /// strPeriodDesc, strSupplierCode and strSupplierName are filled only by FetchData for
        /// display; no write method sends them to the database.
        /// </summary>
        string strPeriodDesc, strInvoiceNo, strRefNo, strSupplierCode, strSupplierName;
        string strNarration, strVATCode, strErrMsg, strYearFlag;
        /// <summary>
        /// One connection, one command and one transaction are shared by all methods. Most methods
        /// close the connection when they finish, and many assign a new command to sqlComm, so an
        /// instance can serve only one operation at a time.
        /// </summary>
        SqlConnection sqlConn;
        SqlCommand sqlComm;
        SqlTransaction sqlTran;
        /// <summary>
        /// boolInTran is set only by BeginTransaction and cleared by CommitTransaction or
        /// RollbackTransaction. While it is true, the insert and update methods reuse sqlComm and
        /// sqlTran as they are and neither commit nor close. boolRelateUser gates every balance
        /// update call made into Functions.
        /// </summary>
        bool boolInTran, boolRelateUser;
        double dblConversionRate;

        /// <summary>
        /// The constructor resets all state through Initialize. Connection must be assigned
        /// afterwards, because every database method dereferences sqlConn.
        /// </summary>
        public PurchaseInvoice()
        {
            Initialize();
        }
        private void Initialize()
        {
            intID = 0;
            intWIPBatchID = 0;
            intTranID = 0;
            // Convert.ToDateTime(null) yields DateTime.MinValue. The insert and update methods
            // compare against that same value to send a database NULL for DocDate and TranDate
            // when no date was set.
            dtTranDate = System.Convert.ToDateTime(null);
            intPeriodNo = 0;
            strPeriodDesc = "";
            strInvoiceNo = "";
            strRefNo = "";
            intSupplierID = 0;
            strSupplierCode = "";
            strSupplierName = "";
            strNarration = "";
            dblNetAmount = 0;
            dblVATAmount = 0;
            dblGrossAmount = 0;
            intNominalID = 0;
            intAnalysisID = 0;
            intVATID = 0;
            strVATCode = "";
            dblVATRate = 0;
            // CurrencyFactor starts at 0 here, which bypasses the property setter that would turn
            // 0 into 1. Until CurrencyFactor is assigned, every ConvDebit and ConvCredit computed
            // by this class is Round(x × 0) = 0.
            dblCurrencyFactor = 0;
            sqlConn = null;
            sqlComm = null;
            boolInTran = false;
            intUserID = 0;
            strErrMsg = "";
            boolRelateUser = false;
            strYearFlag = "";
            dblConversionRate = 0;
        }

        #region DatabaseOption
        /// <summary>
        /// Starts a caller-managed transaction; any open connection is closed and reopened first.
        /// After a true return, InsertData, InsertNomAnalSplitData, InsertLinkOutlayData,
        /// UpdateData, UpdateHeaderData, UpdateLinkOutlayNotes and RecalculateConvertedAmount all
        /// run inside this transaction, and the caller must end it with CommitTransaction or
        /// RollbackTransaction. On failure the method returns false, puts the exception text in
        /// ErrorMsg and leaves boolInTran false.
        /// </summary>
        public bool BeginTransaction()
        {
            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                // this.Connection returns the same sqlConn field, so the command and the
                // transaction are bound to one connection.
                sqlComm.Connection = this.Connection;
                sqlComm.Transaction = sqlTran;
                boolInTran = true;
                return true;
            }
            catch (Exception ex)
            {
                // ToString keeps the exception type and stack trace as well as the message; most
                // methods in this class store that full form in ErrorMsg.
                ErrorMsg = ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Commits the caller-managed transaction, then disposes the shared command and closes the
        /// connection. If Commit throws, the error goes to ErrorMsg, the remaining steps are
        /// skipped and boolInTran stays true.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                sqlTran.Commit();
                sqlComm.Dispose();
                this.Connection.Close();
                boolInTran = false;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
            }
        }
        /// <summary>
        /// Works like CommitTransaction but rolls back, so every write made since BeginTransaction,
        /// including balance updates run through the shared command, is undone together.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                sqlTran.Rollback();
                sqlComm.Dispose();
                this.Connection.Close();
                boolInTran = false;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
            }
        }
        #endregion

        #region Insert
        /// <summary>
        /// Writes the invoice header as one Journal row with TranSubType 'Master Control' and sets
        /// ID from the new identity. It must run before InsertNomAnalSplitData, which copies
        /// TranID, and before InsertLinkOutlayData, which copies ID. Credit and GrossAmount are
        /// NetAmount plus VATAmount: net 100 and VAT 20 give Credit 120, and with CurrencyFactor
        /// 1.5, ConvCredit 180. On any exception it returns false with ErrorMsg set, rolling back
        /// first only when it opened the transaction itself.
        /// </summary>
        public bool InsertData()
        {
            string strSQL;
            SqlDataReader sqlDR = null;

            // The wait cursor is reset to Default on both the success and the failure return paths
            // below.
            Cursor.Current = Cursors.WaitCursor;

            try
            {

                // Outside a caller transaction the method builds its own: it closes the
                // connection, reopens it, begins a transaction and binds a fresh command to it.
                // Inside a caller transaction, sqlComm already carries the transaction from
                // BeginTransaction.
                if (!boolInTran)
                {
                    if (sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }

                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // The new transaction number comes from Functions.GetMaxID with the
                // "LastPurchaseInvTranNo" key, run on this transaction's command. Every later
                // Journal row of this invoice reuses intTranID.
                intTranID = Functions.GetMaxID(sqlComm, "LastPurchaseInvTranNo");
                // Resetting the batch ID makes the first InsertLinkOutlayData call after this
                // insert take a new WIP batch number, instead of reusing one left by an earlier
                // invoice handled by the same object.
                intWIPBatchID = 0;

                strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, ";
                strSQL += "Debit, Credit, ConvDebit, ConvCredit, NetAmount, VATAmount, GrossAmount, VATID, ";
                strSQL += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
                strSQL += "CreatedOn) ";
                strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, ";
                strSQL += "@Debit, @Credit, @ConvDebit, @ConvCredit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                strSQL += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
                strSQL += "@CreatedOn) ";
                // The trailing SELECT returns the new identity in the same batch as the INSERT,
                // which is why the command is run with ExecuteReader rather than ExecuteNonQuery.
                strSQL += "SELECT @@IDENTITY AS ID";


                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;

                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));

                // The same MinValue check feeds both DocDate and TranDate, so the document date is
                // always stored equal to the transaction date.
                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = dtTranDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;

                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));

                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = dtTranDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                // These TranType and TranSubType literals are what later queries filter on.
                // FetchGridData, IsPurchaseInvoiceDuplicate and RecalculateConvertedAmount find
                // the header only by 'Purchase Invoice' together with 'Master Control'.
                sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";

                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters["@TranSubType"].Value = "Master Control";

                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;

                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = intNominalID;

                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;

                // The header is posted as a pure credit of net plus VAT with Debit 0.
                // InsertNomAnalSplitData later posts the matching debits on the VAT and Analysis
                // rows.
                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                sqlComm.Parameters["@Debit"].Value = 0;

                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                sqlComm.Parameters["@Credit"].Value = dblNetAmount + dblVATAmount;

                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlComm.Parameters["@ConvDebit"].Value = 0;


                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                // Round is this class's own half-up rounding, not Math.Round. For example, net 100
                // and VAT 17.5 with CurrencyFactor 2 give 117.5 × 2 = 235 as ConvCredit.
                sqlComm.Parameters["@ConvCredit"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2); // Conversion to Base Currency

                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;

                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters["@VATAmount"].Value = dblVATAmount;

                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = dblNetAmount + dblVATAmount;

                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters["@VATID"].Value = intVATID;

                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                // The header always stores VATRefID 0; only Analysis rows carry a VATRefID, which
                // points at their VAT row.
                sqlComm.Parameters["@VATRefID"].Value = 0;

                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters["@VATCode"].Value = strVATCode;

                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters["@VATRate"].Value = dblVATRate;

                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;

                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;

                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;

                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                // CreatedOn holds today's date at midnight, since DateTime.Today carries no time
                // of day.
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

                sqlDR = sqlComm.ExecuteReader();
                // If the batch returns no row, intID keeps its previous value and the method still
                // reports success.
                if (sqlDR.Read()) intID = System.Convert.ToInt32(sqlDR["ID"]);
                sqlDR.Close();

                // With RelateUser, the header's nominal account balance (skipped for period 9999)
                // and the supplier balance are updated with GrossAmount as the caller set it, not
                // with the net-plus-VAT sum stored above.
                if (RelateUser)
                {
                    if (intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm, intNominalID, dblGrossAmount, 0);
                    Functions.UpdateSupplierBalance(sqlComm, intSupplierID, dblGrossAmount);
                }

                // The method commits and closes only when it opened the transaction itself. Inside
                // a caller transaction the insert stays pending until CommitTransaction.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;

                return true;
            }
            catch (Exception ex)
            {
                strErrMsg = ex.ToString();

                // Rollback happens here only for a self-opened transaction. Inside a caller
                // transaction nothing is undone, so the caller sees false and must call
                // RollbackTransaction itself.
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    if (sqlDR != null) sqlDR.Close();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;

                return false;
            }
        }
        /// <summary>
        /// Posts one analysis split of the current invoice (its TranID comes from InsertData or
        /// FetchData) as up to three Journal writes. A 'VAT' row debits VATControlID with the split
        /// VAT. An 'Analysis' row debits the AnalysisID account with the split net. The split's
        /// gross is then added to the invoice's 'Control' row for CostCentreID, which is created on
        /// first use. The strYearFlag argument hides the field of the same name and is trimmed
        /// before storing. Returns false with ErrorMsg set on any exception.
        /// </summary>
        public bool InsertNomAnalSplitData(double SplitNetAmount, double SplitVATAmount, int VATID, string VATCode,
            double VATRate, int AnalysisID, int CostCentreID, int VATControlID, string Notes, string IsLinkedOutlay, string strYearFlag)
        {
            string strSQL;
            int PCID = 0, TotRec = 0;
            SqlDataReader sqlDR = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (!boolInTran)
                {
                    if (sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }

                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // First need to insert the control account entries for the vat. Need to return the ID 
                // to enter as a Ref on the expense line
                strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                strSQL += "Debit, Credit, ConvDebit, ConvCredit, NetAmount, VATAmount, GrossAmount, VATID, ";
                strSQL += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
                strSQL += "CreatedOn,YearFlag) ";
                strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                strSQL += "@Debit, @Credit, @ConvDebit, @ConvCredit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                strSQL += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
                strSQL += "@CreatedOn,@YearFlag) ";
                strSQL += "SELECT @@IDENTITY AS ID";

                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));

                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;

                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = dtTranDate;
                }

                sqlComm.Parameters["@RefNo"].Value = strRefNo;

                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = dtTranDate;
                }
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";

                // On 'VAT' rows, NominalID holds the VAT control account and AnalysisID holds the
                // header's NominalID. This is the reverse of the header row, where NominalID is
                // the header nominal and AnalysisID is intAnalysisID.
                sqlComm.Parameters["@TranSubType"].Value = "VAT";

                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;

                sqlComm.Parameters["@NominalID"].Value = VATControlID;

                sqlComm.Parameters["@AnalysisID"].Value = intNominalID;

                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;

                // The VAT row is a pure debit of SplitVATAmount. For example, a split of net 100
                // and VAT 20 with CurrencyFactor 1.2 gives Debit 20 and ConvDebit 24. The
                // NetAmount, VATAmount and GrossAmount columns still carry the whole split (100,
                // 20 and 120), as they do on the Analysis row.
                sqlComm.Parameters["@Debit"].Value = SplitVATAmount;

                sqlComm.Parameters["@Credit"].Value = 0;

                sqlComm.Parameters["@ConvDebit"].Value = Round(SplitVATAmount * dblCurrencyFactor, 2);

                sqlComm.Parameters["@ConvCredit"].Value = 0;

                sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;

                sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;

                sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;

                sqlComm.Parameters["@VATID"].Value = VATID;

                sqlComm.Parameters["@VATRefID"].Value = 0;

                sqlComm.Parameters["@VATCode"].Value = VATCode;

                sqlComm.Parameters["@VATRate"].Value = VATRate;

                sqlComm.Parameters["@Narration"].Value = Notes;

                sqlComm.Parameters["@CreatedBy"].Value = intUserID;

                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;

                // Trim throws on a null strYearFlag argument; the catch turns that into a false
                // return with ErrorMsg set, and a self-opened transaction is rolled back.
                sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();

                sqlDR = sqlComm.ExecuteReader();
                // The VAT row's identity is kept in PCID so the Analysis row below can store it as
                // VATRefID, which FetchNominalAnalysisData later returns. If no row is read, PCID
                // stays 0.
                if (sqlDR.Read()) PCID = System.Convert.ToInt32(sqlDR["ID"]); //should return PCID
                sqlDR.Close();

                if (RelateUser)
                {
                    // The VAT control account balance is updated with the split VAT; this is
                    // skipped for period 9999 and whenever RelateUser is false.
                    if (intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm, VATControlID, 0, SplitVATAmount);
                }

                // On the Analysis row, NominalID is the expense account given by AnalysisID,
                // AnalysisID again holds the header's nominal, and LinkedOutlay stores
                // IsLinkedOutlay as given. With no SELECT appended, ExecuteNonQuery is enough.
                strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, LinkedOutlay, ";
                strSQL += "Debit, Credit, ConvDebit, ConvCredit, NetAmount, VATAmount, GrossAmount, VATID, ";
                strSQL += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, CreatedOn,YearFlag) ";
                strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, @LinkedOutlay, ";
                strSQL += "@Debit, @Credit, @ConvDebit, @ConvCredit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                strSQL += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, @CreatedOn,@YearFlag) ";

                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlay", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));

                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;

                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = dtTranDate;
                }

                sqlComm.Parameters["@RefNo"].Value = strRefNo;

                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = dtTranDate;
                }

                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";

                sqlComm.Parameters["@TranSubType"].Value = "Analysis";

                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;

                sqlComm.Parameters["@NominalID"].Value = AnalysisID;

                sqlComm.Parameters["@AnalysisID"].Value = intNominalID;

                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;

                // FetchNominalAnalysisData treats the text "Yes" in this column as marking a
                // linked outlay.
                sqlComm.Parameters["@LinkedOutlay"].Value = IsLinkedOutlay;

                sqlComm.Parameters["@Debit"].Value = SplitNetAmount;

                sqlComm.Parameters["@Credit"].Value = 0;

                sqlComm.Parameters["@ConvDebit"].Value = Round(SplitNetAmount * dblCurrencyFactor, 2);

                sqlComm.Parameters["@ConvCredit"].Value = 0;

                sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;

                sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;

                sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;

                sqlComm.Parameters["@VATID"].Value = VATID;

                // Links this Analysis row to the VAT row inserted just before it. UpdateData
                // deletes both rows together by TranID.
                sqlComm.Parameters["@VATRefID"].Value = PCID;

                sqlComm.Parameters["@VATCode"].Value = VATCode;

                sqlComm.Parameters["@VATRate"].Value = VATRate;

                sqlComm.Parameters["@Narration"].Value = Notes;

                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;

                sqlComm.Parameters["@CreatedBy"].Value = intUserID;

                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

                sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();

                sqlComm.ExecuteNonQuery();

                if (RelateUser)
                {
                    // The expense account balance moves by the split net only. The gross goes onto
                    // the Control row below, and that branch makes no balance call.
                    if (intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm, AnalysisID, 0, SplitNetAmount);
                }

                // There is one Control row per TranID and CostCentreID, and the count decides
                // between adding to that row and inserting a new one. Splits of 100+20 and 50+10,
                // both in cost centre 3, end as one Control row with Credit 180, GrossAmount 180,
                // NetAmount 150 and VATAmount 30. A third split in cost centre 4 gets its own
                // Control row.
                strSQL = "SELECT Count(ID) TotRec FROM Journal ";
                strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Invoice' ";
                strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;

                sqlDR = sqlComm.ExecuteReader();
                if (sqlDR.Read()) TotRec = System.Convert.ToInt32(sqlDR["TotRec"]);
                sqlDR.Close();

                if (TotRec > 0)
                {
                    // The UPDATE adds this split's amounts to the existing totals. YearFlag and
                    // ConversionRate are overwritten with this split's values rather than
                    // accumulated.
                    strSQL = "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
                    strSQL += "ConvDebit = ConvDebit + @ConvDebit, ConvCredit = ConvCredit + @ConvCredit, ";
                    strSQL += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
                    strSQL += "GrossAmount = GrossAmount + @GrossAmount,YearFlag=@YearFlag,ConversionRate=@ConversionRate ";
                    strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Invoice' ";
                    strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";

                    sqlComm.Parameters.Clear();
                    sqlComm.CommandText = strSQL;

                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));


                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                    sqlComm.Parameters["@Debit"].Value = 0;
                    sqlComm.Parameters["@Credit"].Value = SplitNetAmount + SplitVATAmount;
                    sqlComm.Parameters["@ConvDebit"].Value = 0;
                    // ConvCredit is rounded per split before it is added, so a Control row's
                    // ConvCredit can differ by a cent from its total Credit converted in one step.
                    // RecalculateConvertedAmount recomputes every Conv column from the stored
                    // amounts when it is called.
                    sqlComm.Parameters["@ConvCredit"].Value = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2); // Conversion to Base Currency
                    sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                    sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                    sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
                    sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();
                    sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;

                    sqlComm.ExecuteNonQuery();
                }
                else
                {
                    // The first split for a cost centre creates its Control row. NominalID and
                    // AnalysisID take the header's values, the VAT fields are zeroed, and
                    // Narration takes the header narration rather than the split's Notes.
                    strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                    strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                    strSQL += "Debit, Credit, ConvDebit, ConvCredit, NetAmount, VATAmount, GrossAmount, VATID, ";
                    strSQL += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
                    strSQL += "CreatedOn,YearFlag) ";
                    strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                    strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                    strSQL += "@Debit, @Credit, @ConvDebit, @ConvCredit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                    strSQL += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
                    strSQL += "@CreatedOn,@YearFlag) ";

                    sqlComm.Parameters.Clear();
                    sqlComm.CommandText = strSQL;

                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));


                    sqlComm.Parameters["@TranID"].Value = intTranID;

                    sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;

                    if (dtTranDate == System.Convert.ToDateTime(null))
                    {
                        sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                    }
                    else
                    {
                        sqlComm.Parameters["@DocDate"].Value = dtTranDate;
                    }

                    sqlComm.Parameters["@RefNo"].Value = strRefNo;

                    if (dtTranDate == System.Convert.ToDateTime(null))
                    {
                        sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                    }
                    else
                    {
                        sqlComm.Parameters["@TranDate"].Value = dtTranDate;
                    }
                    sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                    sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";

                    sqlComm.Parameters["@TranSubType"].Value = "Control";

                    sqlComm.Parameters["@SupplierID"].Value = intSupplierID;

                    sqlComm.Parameters["@NominalID"].Value = intNominalID;

                    sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;

                    sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;

                    sqlComm.Parameters["@Debit"].Value = 0;

                    sqlComm.Parameters["@Credit"].Value = SplitNetAmount + SplitVATAmount;

                    sqlComm.Parameters["@ConvDebit"].Value = 0;

                    sqlComm.Parameters["@ConvCredit"].Value = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2); // Conversion to Base Currency

                    sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;

                    sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;

                    sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;

                    sqlComm.Parameters["@VATID"].Value = 0;

                    sqlComm.Parameters["@VATRefID"].Value = 0;

                    sqlComm.Parameters["@VATCode"].Value = 0;

                    sqlComm.Parameters["@VATRate"].Value = 0;

                    sqlComm.Parameters["@Narration"].Value = strNarration;

                    sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;

                    sqlComm.Parameters["@CreatedBy"].Value = intUserID;

                    sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

                    sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();

                    sqlComm.ExecuteNonQuery();
                }

                // All writes of this split, and their balance updates, commit together only when
                // this call opened the transaction.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;

                return true;

            }
            catch (Exception ex)
            {
                strErrMsg = ex.ToString();
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    if (sqlDR != null) sqlDR.Close();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;

                return false;
            }
        }
        /// <summary>
        /// Recharges part of the invoice to a client job as one WIP row with TranType 'Expense' and
        /// TranSubType 'Linked'. Its LinkedOutlayRefID is the invoice's ID, so InsertData or
        /// FetchData must have set ID first. Amount is the cost and MarkupAmount the uplift: the
        /// row's NetAmount is their sum, while GrossAmount and the Cost columns keep the bare cost.
        /// BatchTotal is stored as both BatchTotal and CheckTotal. The strNarration and strYearFlag
        /// arguments hide the fields of the same names, are trimmed, and must not be null.
        /// </summary>
        public bool InsertLinkOutlayData(int ClientID, int JobID, int CostCentreID, int StaffID, int WIPDebitAnalID,
            int WIPOutlayControlID, double Amount, double BatchTotal, string strNarration,
            string strYearFlag, double MarkupAmount)
        {
            string strSQL;
            double TotalAmount = 0, MarkupPercent = 0;

            // MarkupPercent is derived from the two amounts: Amount 200 with MarkupAmount 30 gives
            // 30 / 200 × 100 = 15, and TotalAmount 230. A zero or negative Amount gives 0 percent
            // instead of a division by zero, but TotalAmount still adds the markup, so Amount 0
            // with markup 30 stores NetAmount 30 at 0%.
            if (Amount > 0)
                MarkupPercent = MarkupAmount / Amount * 100;
            else
                MarkupPercent = 0;
            TotalAmount = Amount + MarkupAmount;


            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (!boolInTran)
                {
                    if (sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }

                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // The batch ID is taken once per object and kept, so all outlays recharged from one
                // invoice share a batch. UpdateData reloads the existing batch ID so edited outlays go
                // back into it. This call uses the transaction's command prepared above.
                if (!(intWIPBatchID > 0)) intWIPBatchID = Functions.GetMaxID(sqlComm, "LastLinkedOutlayBatchID");

                strSQL = "INSERT INTO WIP (TranType, TranSubType, BatchID, BatchNo, YrPrefix, StaffID, ";
                strSQL += "PostDate, RefNo, BatchTotal, CheckTotal, ChequeNo, Narration, ";
                strSQL += "TranDate, PeriodNo, ClientID, JobID, CostCentreID, WIPDrID, WIPCrID, Units, Rate,  ";
                strSQL += "NetAmount, GrossAmount, VATCode, VATRate, VATAmount, Passed, HeaderPassed,";
                strSQL += "ExpenseType, LinkedOutlayRefID, CreatedBy, CreatedOn,YearFlag,CostNetAmount,CostGrossAmount,CostVATAmount,MarkupPercent,MarkupAmount) ";
                strSQL += "VALUES (@TranType, @TranSubType, @BatchID, @BatchNo, @YrPrefix, @StaffID, ";
                strSQL += "@PostDate, @RefNo, @BatchTotal, @CheckTotal, @ChequeNo, @Narration, ";
                strSQL += "@TranDate, @PeriodNo, @ClientID, @JobID, @CostCentreID, @WIPDrID, @WIPCrID, @Units, @Rate, ";
                strSQL += "@NetAmount, @GrossAmount, @VATCode, @VATRate, @VATAmount, @Passed, @HeaderPassed, ";
                strSQL += "@ExpenseType, @LinkedOutlayRefID, @CreatedBy, @CreatedOn,@YearFlag,@CostNetAmount,@CostGrossAmount,@CostVATAmount,@MarkupPercent,@MarkupAmount) ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@BatchNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@YrPrefix", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@BatchTotal", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ChequeNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@Units", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Rate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@HeaderPassed", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@ExpenseType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@CostGrossAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@CostNetAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@CostVATAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@MarkupPercent", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@MarkupAmount", SqlDbType.Float));

                // 'Expense' is the TranType that UpdateData, UpdateHeaderData and DeleteData use
                // to find these rows again.
                sqlComm.Parameters["@TranType"].Value = "Expense";

                sqlComm.Parameters["@TranSubType"].Value = "Linked";

                sqlComm.Parameters["@BatchID"].Value = intWIPBatchID;

                // BatchNo is display text built from the batch ID, so batch 42 gives "Linked
                // Outlay Batch No. 42". TranDate goes into YrPrefix, PostDate and TranDate without
                // the MinValue check used on Journal rows. An unset date therefore sends
                // DateTime.MinValue, which SQL Server's datetime type cannot hold, and the insert
                // returns false, so TranDate must be set first.
                sqlComm.Parameters["@BatchNo"].Value = "Linked Outlay Batch No. " + intWIPBatchID.ToString();

                sqlComm.Parameters["@YrPrefix"].Value = dtTranDate.Year;

                sqlComm.Parameters["@StaffID"].Value = StaffID;

                sqlComm.Parameters["@PostDate"].Value = dtTranDate;

                sqlComm.Parameters["@RefNo"].Value = strRefNo;

                sqlComm.Parameters["@BatchTotal"].Value = BatchTotal;

                sqlComm.Parameters["@CheckTotal"].Value = BatchTotal;

                sqlComm.Parameters["@ChequeNo"].Value = "";

                sqlComm.Parameters["@Narration"].Value = strNarration.Trim();

                sqlComm.Parameters["@TranDate"].Value = dtTranDate;

                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                sqlComm.Parameters["@ClientID"].Value = ClientID;

                sqlComm.Parameters["@JobID"].Value = JobID;

                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;

                sqlComm.Parameters["@WIPDrID"].Value = WIPDebitAnalID;

                sqlComm.Parameters["@WIPCrID"].Value = WIPOutlayControlID;

                sqlComm.Parameters["@Units"].Value = 0;

                sqlComm.Parameters["@Rate"].Value = 0;

                sqlComm.Parameters["@NetAmount"].Value = TotalAmount;

                sqlComm.Parameters["@GrossAmount"].Value = Amount;

                sqlComm.Parameters["@VatCode"].Value = "";

                sqlComm.Parameters["@VATRate"].Value = 0;

                sqlComm.Parameters["@VATAmount"].Value = 0;

                sqlComm.Parameters["@Passed"].Value = "Yes";

                sqlComm.Parameters["@HeaderPassed"].Value = "Yes";

                // A StaffID above 0 marks the outlay "Direct"; 0 or below makes it "Indirect".
                if (StaffID > 0)
                    sqlComm.Parameters["@ExpenseType"].Value = "Direct";
                else
                    sqlComm.Parameters["@ExpenseType"].Value = "Indirect";

                // Ties the WIP row to the invoice header. UpdateData and DeleteData delete the WIP
                // expense rows by this value, and FetchLinkedOutlayData reads them back by it.
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;

                sqlComm.Parameters["@CreatedBy"].Value = intUserID;

                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

                sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();

                sqlComm.Parameters["@CostGrossAmount"].Value = Amount;

                sqlComm.Parameters["@CostNetAmount"].Value = Amount;

                sqlComm.Parameters["@CostVATAmount"].Value = 0;

                sqlComm.Parameters["@MarkupPercent"].Value = MarkupPercent;

                sqlComm.Parameters["@MarkupAmount"].Value = MarkupAmount;

                sqlComm.ExecuteNonQuery();

                // The client, job and both WIP analysis balances move by the marked-up
                // TotalAmount. The WIP debit account and the outlay control account receive it in
                // opposite argument positions of UpdateWIPAnalBalance.
                if (RelateUser)
                {
                    Functions.UpdateClientWIPBalance(sqlComm, ClientID, TotalAmount);
                    Functions.UpdateJobWIPBalance(sqlComm, JobID, TotalAmount);
                    Functions.UpdateWIPAnalBalance(sqlComm, WIPDebitAnalID, 0, TotalAmount);
                    Functions.UpdateWIPAnalBalance(sqlComm, WIPOutlayControlID, TotalAmount, 0);
                }

                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;

                return true;

            }
            catch (Exception ex)
            {
                strErrMsg = ex.ToString();
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;

                return false;
            }
        }
        #endregion

        #region Data Retrieval
        /// <summary>
        /// Builds the invoice list grid from the 'Master Control' rows only, so there is one row
        /// per invoice. A TransactionYear of "Current Year Transactions" keeps YearFlag 'C',
        /// "Previous Year Transactions" keeps 'L', and any other text applies no year filter. The
        /// method assigns a new command to the shared sqlComm and closes the connection when done,
        /// so it must not be called between BeginTransaction and CommitTransaction or
        /// RollbackTransaction. Returns null with ErrorMsg set on a SqlException.
        /// </summary>
        public DataTable FetchGridData(string TransactionYear)
        {
            string strSQL, tmpPeriod, tmpCreatedBy;
            SqlDataReader sqlDR = null;
            DataTable dt = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();
                dt = new DataTable();
                sqlComm.Connection = sqlConn;

                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "SELECT J.ID, J.TranId, J.TranDate, J.PeriodNo, PD.PeriodDesc, J.DocNo, ";
                strSQL += "J.RefNo, J.TranType, J.SupplierID, SN.Name SupplierName, J.AnalysisID, ";
                strSQL += "N.Description AnalysisDesc, J.NetAmount, J.VATAmount, J.GrossAmount, ";
                strSQL += "J.AllocAmount, SC.Name CreaterName, J.YearFlag ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.AnalysisID = N.ID ";
                // This INNER JOIN needs S.NameID, so an invoice whose SupplierID has no Supplier
                // row, or whose supplier has no Name row, is left out of the grid even though
                // Supplier itself is outer-joined.
                strSQL += "INNER JOIN Name SN ON S.NameID = SN.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "LEFT OUTER JOIN Staff SC ON J.CreatedBy = SC.ID ";
                strSQL += "WHERE J.TranType = 'Purchase Invoice' AND J.TranSubType = 'Master Control'  ";

                if (TransactionYear == "Current Year Transactions") strSQL += "AND J.YEARFLAG = 'C' ";
                else if (TransactionYear == "Previous Year Transactions") strSQL += "AND J.YEARFLAG = 'L' ";

                // Columns are positional: the object array added for each row below must list its
                // values in exactly this order.
                dt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
                dt.Columns.Add("DocNo", System.Type.GetType("System.String"));
                dt.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dt.Columns.Add("SupplierName", System.Type.GetType("System.String"));
                dt.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("Analysis", System.Type.GetType("System.String"));
                dt.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("SupplierID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                dt.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                dt.Columns.Add("YearFlag", System.Type.GetType("System.String"));

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();
                while (sqlDR.Read())
                {
                    // Period text: YearFlag 'C' with PeriodNo 9999 shows "Future Period", other
                    // 'C' rows show the PeriodsDate description, and every other flag shows
                    // "Previous Year".
                    if (System.Convert.ToString(sqlDR["YearFlag"]) == "C")
                    {
                        if (System.Convert.ToInt32(sqlDR["PeriodNo"]) == 9999) tmpPeriod = "Future Period";
                        else tmpPeriod = System.Convert.ToString(sqlDR["PeriodDesc"]);
                    }
                    else
                    {
                        tmpPeriod = "Previous Year";
                    }

                    // When the header's AnalysisID matches no Nominalanalysis row, the grid shows
                    // "Split Analysis". The variable tmpCreatedBy holds this analysis text; the
                    // creator's name comes from CreaterName.
                    if (sqlDR["AnalysisDesc"] != System.DBNull.Value)
                        tmpCreatedBy = System.Convert.ToString(sqlDR["AnalysisDesc"]);
                    else
                        tmpCreatedBy = "Split Analysis";

                    dt.Rows.Add(new object[] { System.Convert.ToInt32(sqlDR["ID"]), System.Convert.ToInt32(sqlDR["TranID"]),
                        System.Convert.ToDateTime(sqlDR["TranDate"]), tmpPeriod, System.Convert.ToString(sqlDR["DocNo"]),
                        System.Convert.ToString(sqlDR["RefNo"]), System.Convert.ToString(sqlDR["SupplierName"]), 
                        System.Convert.ToDouble(sqlDR["NetAmount"]), System.Convert.ToDouble(sqlDR["VATAmount"]),
                        System.Convert.ToDouble(sqlDR["GrossAmount"]), tmpCreatedBy,
                        System.Convert.ToDouble(sqlDR["AllocAmount"]), System.Convert.ToInt32(sqlDR["SupplierID"]),
                        System.Convert.ToInt32(sqlDR["PeriodNo"]), System.Convert.ToString(sqlDR["CreaterName"]),
                        System.Convert.ToString(sqlDR["YearFlag"])});
                }
                sqlDR.Close();

                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return dt;

            }
            catch (SqlException e)
            {
                // On failure the method returns null instead of a table, so callers must test for
                // null and read ErrorMsg.
                ErrorMsg = e.ToString();
                if (sqlDR != null) sqlDR.Close();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return null;
            }

        }
        /// <summary>
        /// Extends the grid with payment data. With boolOutstanding, only invoices whose absolute
        /// gross exceeds their absolute allocation are kept: gross 120 with 50 allocated stays,
        /// while gross -120 with -120 allocated is dropped. The three extra columns are the
        /// PaySupplier tick, Balance (gross minus allocated, 70 in the first example) and DueDate.
        /// The same shared-command and connection rules apply as for the other overload.
        /// </summary>
        public DataTable FetchGridData(string TransactionYear, bool boolOutstanding)
        {
            string strSQL, tmpPeriod, tmpCreatedBy;
            SqlDataReader sqlDR = null;
            DataTable dt = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();
                dt = new DataTable();
                sqlComm.Connection = sqlConn;

                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "SELECT J.ID, J.TranId, J.TranDate, J.PeriodNo, PD.PeriodDesc, J.DocNo, ";
                strSQL += "J.RefNo, J.TranType, J.SupplierID, SN.Name SupplierName, J.AnalysisID, ";
                strSQL += "N.Description AnalysisDesc, J.NetAmount, J.VATAmount, J.GrossAmount, ";
                strSQL += "J.AllocAmount, SC.Name CreaterName, J.YearFlag,J.PaySupplier,J.GrossAmount - J.AllocAmount as Balance,CT.Terms ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.AnalysisID = N.ID ";
                strSQL += "INNER JOIN Name SN ON S.NameID = SN.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "LEFT OUTER JOIN Staff SC ON J.CreatedBy = SC.ID ";
                // CreditTerms is joined through the supplier, so the due date uses the supplier's
                // terms as they stand when the grid is loaded.
                strSQL += " Left Join CreditTerms CT on CT.ID =S.CreditTermsID ";
                strSQL += "WHERE J.TranType = 'Purchase Invoice' AND J.TranSubType = 'Master Control'  ";

                if (TransactionYear == "Current Year Transactions") strSQL += "AND J.YEARFLAG = 'C' ";
                else if (TransactionYear == "Previous Year Transactions") strSQL += "AND J.YEARFLAG = 'L' ";
                if (boolOutstanding) strSQL += "AND abs(J.GrossAmount) > abs(J.AllocAmount) ";

                dt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
                dt.Columns.Add("DocNo", System.Type.GetType("System.String"));
                dt.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dt.Columns.Add("SupplierName", System.Type.GetType("System.String"));
                dt.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("Analysis", System.Type.GetType("System.String"));
                dt.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("SupplierID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                dt.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                dt.Columns.Add("YearFlag", System.Type.GetType("System.String"));
                dt.Columns.Add("PaySupplier", System.Type.GetType("System.Boolean"));
                dt.Columns.Add("Balance", System.Type.GetType("System.Double"));
                dt.Columns.Add("DueDate", System.Type.GetType("System.DateTime"));

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();

                bool boolPaymentChecked = false;
                while (sqlDR.Read())
                {
                    if (System.Convert.ToString(sqlDR["YearFlag"]) == "C")
                    {
                        if (System.Convert.ToInt32(sqlDR["PeriodNo"]) == 9999) tmpPeriod = "Future Period";
                        else tmpPeriod = System.Convert.ToString(sqlDR["PeriodDesc"]);
                    }
                    else
                    {
                        tmpPeriod = "Previous Year";
                    }

                    if (sqlDR["AnalysisDesc"] != System.DBNull.Value)
                        tmpCreatedBy = System.Convert.ToString(sqlDR["AnalysisDesc"]);
                    else
                        tmpCreatedBy = "Split Analysis";

                    // PaySupplier text "Yes" ticks the pay box, while NULL or "No" clears it.
                    if (sqlDR["PaySupplier"] == System.DBNull.Value)
                        boolPaymentChecked = false;
                    else if (System.Convert.ToString(sqlDR["PaySupplier"]) == "No")
                        boolPaymentChecked = false;
                    else if (System.Convert.ToString(sqlDR["PaySupplier"]) == "Yes")
                        boolPaymentChecked = true;

                    DateTime dtDueDate;
                    int intTerm;

                    // DueDate is TranDate plus the Terms value in days, so 30-day terms put it 30
                    // days after TranDate. A supplier with no credit terms, or with Terms 0, gets
                    // TranDate itself as the due date.
                    if (sqlDR["Terms"] == System.DBNull.Value)
                    {
                        dtDueDate = System.Convert.ToDateTime(sqlDR["TranDate"]); 
                    }
                    else
                    {
                        intTerm = System.Convert.ToInt32(sqlDR["Terms"]);
                        dtDueDate = System.Convert.ToDateTime(sqlDR["TranDate"]).AddDays(intTerm);
                    }

                    dt.Rows.Add(new object[] { System.Convert.ToInt32(sqlDR["ID"]), System.Convert.ToInt32(sqlDR["TranID"]),
                        System.Convert.ToDateTime(sqlDR["TranDate"]), tmpPeriod, System.Convert.ToString(sqlDR["DocNo"]),
                        System.Convert.ToString(sqlDR["RefNo"]), System.Convert.ToString(sqlDR["SupplierName"]), 
                        System.Convert.ToDouble(sqlDR["NetAmount"]), System.Convert.ToDouble(sqlDR["VATAmount"]),
                        System.Convert.ToDouble(sqlDR["GrossAmount"]), tmpCreatedBy,
                        System.Convert.ToDouble(sqlDR["AllocAmount"]), System.Convert.ToInt32(sqlDR["SupplierID"]),
                        System.Convert.ToInt32(sqlDR["PeriodNo"]), System.Convert.ToString(sqlDR["CreaterName"]),
                        System.Convert.ToString(sqlDR["YearFlag"]),boolPaymentChecked,System.Convert.ToDouble(sqlDR["Balance"]),dtDueDate });
                }
                sqlDR.Close();

                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return dt;

            }
            catch (SqlException e)
            {
                ErrorMsg = e.ToString();
                if (sqlDR != null) sqlDR.Close();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return null;
            }

        }

        // To Fetch each individual record
        public bool FetchData()
        {
            // Loads the Journal row whose ID equals the ID property into the header fields, and
            // returns false with ErrorMsg "No Record Found" when no row matches. Only the fields
            // assigned below are refreshed; AnalysisID, the VAT fields, CurrencyFactor and the
            // rest keep their previous values. The method opens the connection if it is closed,
            // runs outside any transaction and closes the connection at the end.
            string strSQL;
            SqlDataReader sqlDR = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;

                strSQL = "SELECT J.ID, J.TranID, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
                strSQL += "J.DocNo, J.RefNo, J.TranType, J.SupplierID, S.Code SupplierCode, ";
                strSQL += "SN.Name SupplierName, J.NominalID, N.Description NomDesc, J.Debit, ";
                strSQL += "J.Credit, J.NetAmount, J.VATAmount, J.GrossAmount, J.Narration, J.YearFlag,J.ConversionRate ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                // The nominal description is joined on NominalID here, whereas the grid queries
                // join Nominalanalysis on AnalysisID.
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSQL += "INNER JOIN Name SN ON S.NameID = SN.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "WHERE J.ID = @ID ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                sqlComm.Parameters["@ID"].Value = intID;

                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                sqlDR = sqlComm.ExecuteReader();

                if (sqlDR.Read())
                {
                    intID = System.Convert.ToInt32(sqlDR["ID"]);
                    intTranID = System.Convert.ToInt32(sqlDR["TranID"]);
                    dtTranDate = System.Convert.ToDateTime(sqlDR["TranDate"]);
                    intPeriodNo = System.Convert.ToInt32(sqlDR["PeriodNo"]);

                    if (System.Convert.ToString(sqlDR["YearFlag"]) == "C")
                    {
                        if (intPeriodNo == 9999) strPeriodDesc = "Future Period";
                        else strPeriodDesc = System.Convert.ToString(sqlDR["PeriodDesc"]);
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }

                    strInvoiceNo = System.Convert.ToString(sqlDR["DocNo"]);
                    strRefNo = System.Convert.ToString(sqlDR["RefNo"]);
                    intSupplierID = System.Convert.ToInt32(sqlDR["SupplierID"]);
                    strSupplierCode = System.Convert.ToString(sqlDR["SupplierCode"]);
                    strSupplierName = System.Convert.ToString(sqlDR["SupplierName"]);
                    intNominalID = System.Convert.ToInt32(sqlDR["NominalID"]);
                    strNarration = System.Convert.ToString(sqlDR["Narration"]);
                    dblNetAmount = System.Convert.ToDouble(sqlDR["NetAmount"]);
                    dblVATAmount = System.Convert.ToDouble(sqlDR["VATAmount"]);
                    dblGrossAmount = System.Convert.ToDouble(sqlDR["GrossAmount"]);
                    // YearFlag is trimmed here, unlike in the grid queries, so a space-padded
                    // column value still compares equal to "C" elsewhere.
                    strYearFlag = System.Convert.ToString(sqlDR["YearFlag"].ToString().Trim());
                    try
                    {
                    ConversionRate = System.Convert.ToDouble(sqlDR["ConversionRate"]);
                 
                     }
                     catch
                     {
                     
                     }

                    sqlDR.Close();

                    sqlComm.Dispose();
                    sqlConn.Close();

                    Cursor.Current = Cursors.Default;

                    return true;
                }

                sqlDR.Close();

                sqlComm.Dispose();
                sqlConn.Close();

                // Reaching this point means no row had ID equal to intID, and every field keeps
                // its previous value.
                ErrorMsg = "No Record Found";

                Cursor.Current = Cursors.Default;

                return false;

            }
            catch (SqlException e)
            {
                ErrorMsg = e.ToString();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return false;
            }

        }
        /// <summary>
        /// Returns the invoice's 'Analysis' rows for the current TranID as the split grid; each row
        /// carries the VATRefID of its VAT row. The method first reads NominalOutlayCont from
        /// Settings. A row counts as a linked outlay when its LinkedOutlay column is "Yes", or
        /// otherwise when its NominalID equals that setting. TranID must be set first, for example
        /// by FetchData. The same shared-command and connection rules apply as for the grid
        /// fetches, and a SqlException returns null.
        /// </summary>
        public DataTable FetchNominalAnalysisData()
        {
            string strSQL;
            int NominalOutlayCont = 0;
            bool isLinkedOutlay = false;
            SqlDataReader sqlDR = null;
            DataTable dt = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();
                dt = new DataTable();
                sqlComm.Connection = sqlConn;

                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "SELECT NominalOutlayCont FROM Settings ";
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();

                // With no Settings row, NominalOutlayCont stays 0, so the fallback test below then
                // marks only rows whose NominalID is 0.
                if (sqlDR.Read())
                {
                    NominalOutlayCont = System.Convert.ToInt32(sqlDR["NominalOutlayCont"]);
                }

                // The reader is closed before the next query because a connection allows only one
                // open reader unless Multiple Active Result Sets is enabled.
                sqlDR.Close();

                strSQL = "SELECT J.ID, J.NominalID, N.Code NominalCode, N.Description NominalDesc, N.Locked NominalLocked, ";
                strSQL += "J.VATID, J.VATCode, J.VATRate,VR.Description, J.NetAmount, J.VATAmount, J.GrossAmount, ";
                strSQL += "J.Narration, J.VATRefID, J.CostCentreID, CC.Code CostCentreCode, J.LinkedOutlay,J.YearFlag ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSQL += "LEFT OUTER JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
                strSQL += "LEFT OUTER JOIN VATRate VR ON J.VATID = VR.ID ";
                strSQL += "WHERE TranType = 'Purchase Invoice' AND TranSubType = 'Analysis' ";
                strSQL += "AND TranID = @TranID ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();

                dt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("VATRefID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("Net", System.Type.GetType("System.Double"));
                dt.Columns.Add("VATID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("VATCode", System.Type.GetType("System.String"));
                dt.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                dt.Columns.Add("VATCodeRate", System.Type.GetType("System.String"));
                dt.Columns.Add("VATAmt", System.Type.GetType("System.Double"));
                dt.Columns.Add("Gross", System.Type.GetType("System.Double"));
                dt.Columns.Add("NomID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("NomCode", System.Type.GetType("System.String"));
                dt.Columns.Add("NomDesc", System.Type.GetType("System.String"));
                dt.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                dt.Columns.Add("Narr", System.Type.GetType("System.String"));
                dt.Columns.Add("IsLinkedOutlay", System.Type.GetType("System.Boolean"));
                dt.Columns.Add("TempNomID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("Locked", System.Type.GetType("System.String"));
                dt.Columns.Add("YearFlag", System.Type.GetType("System.String"));

                while (sqlDR.Read())
                {
                    if (sqlDR["LinkedOutlay"] != System.DBNull.Value && System.Convert.ToString(sqlDR["LinkedOutlay"]) == "Yes")
                    {
                        isLinkedOutlay = true;
                    }
                    else
                    {
                        if (System.Convert.ToInt32(sqlDR["NominalID"]) == NominalOutlayCont)
                        {
                            isLinkedOutlay = true;
                        }
                        else
                        {
                            isLinkedOutlay = false;
                        }
                    }
                    // VATCodeRate is display text made of the code, the rate with "%", three
                    // spaces and the VATRate description: code "S", rate 20 and description
                    // "Standard" give "S 20%   Standard". TempNomID starts equal to NomID.
                    dt.Rows.Add(new object[] { System.Convert.ToInt32(sqlDR["ID"]), System.Convert.ToInt32(sqlDR["VATRefID"]),
                        System.Convert.ToDouble(sqlDR["NetAmount"]), System.Convert.ToInt32(sqlDR["VATID"]),
                        System.Convert.ToString(sqlDR["VATCode"]), System.Convert.ToDouble(sqlDR["VATRate"]), 
                        System.Convert.ToString(sqlDR["VATCode"]) + " " + System.Convert.ToString(sqlDR["VATRate"]) + "%   " + 
                        System.Convert.ToString(sqlDR["Description"]),
                        System.Convert.ToDouble(sqlDR["VATAmount"]), System.Convert.ToDouble(sqlDR["GrossAmount"]),
                        System.Convert.ToInt32(sqlDR["NominalID"]), System.Convert.ToString(sqlDR["NominalCode"]),
                        System.Convert.ToString(sqlDR["NominalDesc"]), System.Convert.ToInt32(sqlDR["CostCentreID"]), 
                        System.Convert.ToString(sqlDR["CostCentreCode"]), System.Convert.ToString(sqlDR["Narration"]),
                        isLinkedOutlay, System.Convert.ToInt32(sqlDR["NominalID"]), 
                        System.Convert.ToString(sqlDR["NominalLocked"]), System.Convert.ToString(sqlDR["YearFlag"])});
                }
                sqlDR.Close();

                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return dt;

            }
            catch (SqlException e)
            {
                ErrorMsg = e.ToString();
                sqlDR.Close();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return null;
            }
        }
        /// <summary>
        /// Lists the WIP rows whose LinkedOutlayRefID equals JournalID, the header ID that
        /// InsertLinkOutlayData stored, and joins staff, client, job, cost centre and WIP analysis
        /// codes for display. Amount is the WIP NetAmount, which is cost plus markup.
        /// DefaultMarkupPercent comes from the WIP debit analysis account, and MarkupChanged is
        /// always the "N" selected by the query.
        /// </summary>
        public DataTable FetchLinkedOutlayData(int JournalID)
        {
            string strSQL;
            SqlDataReader sqlDR = null;
            DataTable dt = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();
                dt = new DataTable();
                sqlComm.Connection = sqlConn;

                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "SELECT W.ID, W.BatchID, W.StaffID, S.Code StaffCode, S.Name StaffName, ";
                strSQL += "W.ClientID, C.Code ClientCode, CN.Name ClientName, W.JobID, J.Code JobCode, ";
                strSQL += "J.Name JobName, W.CostCentreID, CC.Code CostCentreCode, W.WIPDrID, ";
                strSQL += "WA.Code WIPDrCode, WA.Description WIPDrDesc, W.NetAmount,W.YearFlag,W.CostNetAmount,W.MarkupPercent,W.MarkupAmount,WA.MarkupPercent as DefaultMarkupPercent,'N' as MarkupChanged,W.Narration as Notes ";
                strSQL += "FROM WIP W ";
                strSQL += "LEFT OUTER JOIN STAFF S ON W.StaffID = S.ID ";
                strSQL += "LEFT OUTER JOIN CLIENT C ON W.ClientID = C.ID ";
                strSQL += "LEFT OUTER JOIN Name CN ON C.NameID = CN.ID ";
                strSQL += "LEFT OUTER JOIN JOB J ON W.JobID = J.ID ";
                strSQL += "LEFT OUTER JOIN CostCentre CC ON W.CostCentreID = CC.ID ";
                strSQL += "LEFT OUTER JOIN WIPAnalysis WA ON W.WIPDrID = WA.ID ";
                strSQL += "WHERE W.LinkedOutlayRefID = @LinkedOutlayRefID ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = JournalID;

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();

                dt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                dt.Columns.Add("ClientName", System.Type.GetType("System.String"));
                dt.Columns.Add("JobID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("JobCode", System.Type.GetType("System.String"));
                dt.Columns.Add("JobName", System.Type.GetType("System.String"));
                dt.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                dt.Columns.Add("StaffID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("StaffCode", System.Type.GetType("System.String"));
                dt.Columns.Add("StaffName", System.Type.GetType("System.String"));
                dt.Columns.Add("WIPID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("WIPCode", System.Type.GetType("System.String"));
                dt.Columns.Add("WIPDesc", System.Type.GetType("System.String"));
                dt.Columns.Add("Amount", System.Type.GetType("System.Double"));
                dt.Columns.Add("YearFlag", System.Type.GetType("System.String"));
                dt.Columns.Add("CostNetAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("MarkupPercent", System.Type.GetType("System.Double"));
                dt.Columns.Add("MarkupAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("DefaultMarkupPercent", System.Type.GetType("System.Double"));
                dt.Columns.Add("MarkupChanged", System.Type.GetType("System.String"));
                dt.Columns.Add("Notes", System.Type.GetType("System.String"));


                while (sqlDR.Read())
                {
                    double CostNetAmount = 0, CostMarkupPercent = 0,CostMarkupAmount =0,DefaultMarkupPercent=0;
                    // NULL cost or markup columns are read as 0, so a row written without them
                    // loads as zero cost and zero markup rather than failing.
                    if (sqlDR["CostNetAmount"] != System.DBNull.Value) CostNetAmount = System.Convert.ToDouble(sqlDR["CostNetAmount"].ToString());
                    if (sqlDR["MarkupPercent"] != System.DBNull.Value) CostMarkupPercent = System.Convert.ToDouble(sqlDR["MarkupPercent"].ToString());
                    if (sqlDR["MarkupAmount"] != System.DBNull.Value) CostMarkupAmount = System.Convert.ToDouble(sqlDR["MarkupAmount"].ToString());
                    if (sqlDR["DefaultMarkupPercent"] != System.DBNull.Value) DefaultMarkupPercent = System.Convert.ToDouble(sqlDR["DefaultMarkupPercent"].ToString());
                    
                    // The integer IDs go through Convert.ToInt32, which throws on DBNull. A WIP
                    // row with a NULL StaffID, ClientID, JobID, CostCentreID or WIPDrID therefore
                    // ends the method with an exception the SqlException handler does not catch.
                    // Rows written by InsertLinkOutlayData always fill these columns.
                    dt.Rows.Add(new object[] { System.Convert.ToInt32(sqlDR["ID"]), System.Convert.ToInt32(sqlDR["ClientID"]), 
                        System.Convert.ToString(sqlDR["ClientCode"]), System.Convert.ToString(sqlDR["ClientName"]), 
                        System.Convert.ToInt32(sqlDR["JobID"]), System.Convert.ToString(sqlDR["JobCode"]),
                        System.Convert.ToString(sqlDR["JobName"]), System.Convert.ToInt32(sqlDR["CostCentreID"]), 
                        System.Convert.ToString(sqlDR["CostCentreCode"]), System.Convert.ToInt32(sqlDR["StaffID"]),
                        System.Convert.ToString(sqlDR["StaffCode"]), System.Convert.ToString(sqlDR["StaffName"]),
                        System.Convert.ToInt32(sqlDR["WIPDrID"]), System.Convert.ToString(sqlDR["WIPDrCode"]), 
                        System.Convert.ToString(sqlDR["WIPDrDesc"]), System.Convert.ToDouble(sqlDR["NetAmount"])
                        ,System.Convert.ToString(sqlDR["YearFlag"]),CostNetAmount,CostMarkupPercent,CostMarkupAmount,DefaultMarkupPercent,sqlDR["MarkupChanged"].ToString(),System.Convert.ToString(sqlDR["Notes"])});
                }
                sqlDR.Close();

                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return dt;

            }
            catch (SqlException e)
            {
                ErrorMsg = e.ToString();
                sqlDR.Close();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return null;
            }
        }
        /// <summary>
        /// Lists supplier items that still have an unallocated amount. These are the Control rows
        /// of payments, purchase credit notes and purchase journals whose Purpose is 'Credit', with
        /// SupplierID above 0 and GrossAmount different from AllocAmount. The list is not limited
        /// to one supplier or one year. UnAllocAmount is gross minus allocated, so a payment of 500
        /// with 200 allocated shows 300.
        /// </summary>
        public DataTable FetchAllocationGridData()
        {
            string strSQL, tmpAnalysis, tmpTranDesc;
            SqlDataReader sqlDR = null;
            DataTable dt = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();
                dt = new DataTable();
                sqlComm.Connection = sqlConn;

                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "SELECT J.ID, J.TranId, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
                strSQL += "J.DocNo, J.RefNo, J.TranType, J.SupplierID, SN.Name SupplierName, ";
                strSQL += "J.AnalysisID, N.Description AnalysisDesc, J.NetAmount,  ";
                strSQL += "J.VATAmount, J.GrossAmount, J.AllocAmount ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.AnalysisID = N.ID ";
                strSQL += "INNER JOIN Name SN ON S.NameID = SN.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "WHERE (J.TranType IN ('Payment', 'Purchase Credit Note') ";
                strSQL += "OR (J.TranType = 'Purchase Journal' AND Purpose = 'Credit'))  ";
                strSQL += "AND J.TranSubType = 'Control'  AND J.SupplierID > 0 ";
                strSQL += "AND GrossAmount <> AllocAmount ";

                dt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("DocNo", System.Type.GetType("System.String"));
                dt.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dt.Columns.Add("TranType", System.Type.GetType("System.String"));
                dt.Columns.Add("SupplierName", System.Type.GetType("System.String"));
                dt.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("Analysis", System.Type.GetType("System.String"));
                dt.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("UnAllocAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("SupplierID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                dt.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();

                while (sqlDR.Read())
                {
                    if (sqlDR["AnalysisDesc"] != System.DBNull.Value)
                        tmpAnalysis = System.Convert.ToString(sqlDR["AnalysisDesc"]);
                    else
                        tmpAnalysis = "";

                    tmpTranDesc = "";

                    // TranType is shortened for display to "Payment", "Credit Note" or "Journal";
                    // any other type would show an empty string.
                    if (System.Convert.ToString(sqlDR["TranType"]) == "Payment") tmpTranDesc = "Payment";
                    else if (System.Convert.ToString(sqlDR["TranType"]) == "Purchase Credit Note")
                        tmpTranDesc = "Credit Note";
                    else if (System.Convert.ToString(sqlDR["TranType"]) == "Purchase Journal")
                        tmpTranDesc = "Journal";

                    dt.Rows.Add(new object[] { System.Convert.ToInt32(sqlDR["ID"]), System.Convert.ToInt32(sqlDR["TranID"]),
                        System.Convert.ToDateTime(sqlDR["TranDate"]), System.Convert.ToString(sqlDR["DocNo"]),
                        System.Convert.ToString(sqlDR["RefNo"]), tmpTranDesc,
                        System.Convert.ToString(sqlDR["SupplierName"]), System.Convert.ToDouble(sqlDR["NetAmount"]),
                        System.Convert.ToDouble(sqlDR["VATAmount"]), System.Convert.ToDouble(sqlDR["GrossAmount"]),
                        tmpAnalysis, System.Convert.ToDouble(sqlDR["AllocAmount"]), 
                        System.Convert.ToDouble(sqlDR["GrossAmount"]) - System.Convert.ToDouble(sqlDR["AllocAmount"]),
                        System.Convert.ToInt32(sqlDR["SupplierID"]), System.Convert.ToInt32(sqlDR["PeriodNo"]), 
                        System.Convert.ToString(sqlDR["PeriodDesc"])});
                }
                sqlDR.Close();

                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return dt;

            }
            catch (SqlException e)
            {
                ErrorMsg = e.ToString();
                if (sqlDR != null) sqlDR.Close();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return null;
            }

        }
        #endregion

        #region Update
        /// <summary>
        /// Rewrites an invoice after an edit, inside one transaction. It reverses the balances
        /// posted for the invoice and keeps the WIP batch ID of its linked outlays in
        /// intWIPBatchID. It then deletes the WIP expense rows and every 'Analysis', 'VAT' and
        /// 'Control' Journal row of the TranID, overwrites the 'Master Control' row with the
        /// current fields, and reposts the header balances. Splits and outlays are not rewritten,
        /// so the current ones have to be posted again with InsertNomAnalSplitData and
        /// InsertLinkOutlayData. ID and TranID must be loaded first.
        /// </summary>
        public bool UpdateData()
        {
            string strSQL;
            SqlDataReader sqlDR = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Uses the same self-or-caller transaction setup as InsertData; ReverseBalances
                // below runs on whichever command results.
                if (!boolInTran)
                {
                    if (this.Connection.State == System.Data.ConnectionState.Open)
                    {
                        this.Connection.Close();
                    }

                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                // Reverse off all balances
                if (!ReverseBalances())
                {
                    // ReverseBalances swallows its own exceptions and does not set ErrorMsg, so on
                    // this path the caller gets false with whatever ErrorMsg held before.
                    if (!boolInTran)
                    {
                        sqlTran.Rollback();
                        sqlComm.Dispose();
                        this.Connection.Close();
                    }
                    Cursor.Current = Cursors.Default;
                    return false;
                }

                // Get Batch ID of the WIP Expense Batch to which a Linked Outlay was inserted
                strSQL = "SELECT DISTINCT BatchID FROM WIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQL += "TranType = 'Expense' ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;

                sqlDR = sqlComm.ExecuteReader();

                // If the invoice had no outlays, no row is read and intWIPBatchID keeps its value
                // (0 on a freshly constructed object), so the next InsertLinkOutlayData takes a
                // new batch. If outlays span several batches, DISTINCT returns one row per batch
                // and only the first row read is kept.
                if (sqlDR.Read()) intWIPBatchID = System.Convert.ToInt32(sqlDR["BatchID"]);

                sqlDR.Close();

                sqlComm.Parameters.Clear();

                // Delete all WIP records with the TranType as Expense with a refto LinkedOutlayRefID record JournalID
                strSQL = "DELETE FROM WIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQL += "TranType = 'Expense' ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;

                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();

                // The 'Master Control' row is not in this list, so it survives the delete; ID
                // stays valid, and reposted WIP rows link back to the same header.
                strSQL = "DELETE FROM JOURNAL WHERE TranID = @TranID AND ";
                strSQL += "TranType = 'Purchase Invoice' AND TranSubType IN ('Analysis', 'VAT', 'Control')";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();

                // Overwrites the header with the current fields, recomputing the amounts as
                // InsertData does. TranID, TranType, TranSubType, CreatedBy and CreatedOn are left
                // unchanged, while LastChangedBy and LastChangedOn record the edit.
                strSQL = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, ";
                strSQL += "RefNo = @RefNo, TranDate = @TranDate, PeriodNo = @PeriodNo, ";
                strSQL += "SupplierID = @SupplierID, NominalID = @NominalID, ";
                strSQL += "AnalysisID = @AnalysisID, Debit = @Debit, Credit = @Credit, ConvDebit = @ConvDebit, ConvCredit = @ConvCredit,";
                strSQL += "NetAmount = @NetAmount, VATAmount = @VATAmount, GrossAmount = @GrossAmount, ";
                strSQL += "VATID = @VATID, VATCode = @VATCode, VATRate = @VATRate, ";
                strSQL += "Narration = @Narration,ConversionRate=@ConversionRate, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                strSQL += "WHERE ID = @ID ";

                sqlComm.CommandText = strSQL;
                // Set Parameters
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;

                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));

                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = dtTranDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;

                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = dtTranDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;

                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = intNominalID;

                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;

                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                sqlComm.Parameters["@Debit"].Value = 0;

                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                sqlComm.Parameters["@Credit"].Value = dblNetAmount + dblVATAmount;

                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlComm.Parameters["@ConvDebit"].Value = 0;


                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                sqlComm.Parameters["@ConvCredit"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2); // Conversion to Base Currency

                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;

                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters["@VATAmount"].Value = dblVATAmount;

                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = dblNetAmount + dblVATAmount;

                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters["@VATID"].Value = intVATID;

                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters["@VATCode"].Value = strVATCode;

                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters["@VATRate"].Value = dblVATRate;

                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = intUserID;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;

                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value =ConversionRate;

                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;

                sqlComm.ExecuteNonQuery();

                // Reposts the header balances with GrossAmount as InsertData does. The splits' VAT
                // and expense balances come back only when InsertNomAnalSplitData runs again with
                // RelateUser set.
                if (RelateUser)
                {
                    if (intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm, intNominalID, dblGrossAmount, 0);
                    Functions.UpdateSupplierBalance(sqlComm, intSupplierID, dblGrossAmount);
                }

                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;

                return true;

            }
            catch (Exception ex)
            {
                strErrMsg = ex.ToString();
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;

                return false;
            }
        }
        /// <summary>
        /// Changes header details without touching amounts. It makes the same true-flagged nominal
        /// and supplier calls that ReverseBalances makes, updates the reference fields on the
        /// 'Master Control' and 'Control' rows and then on the 'Analysis' and 'VAT' rows, repeats
        /// the calls with false, and finally updates the linked WIP expense rows. Linked-outlay WIP
        /// balances are not reversed here, and the Conv columns are not recomputed;
        /// RecalculateConvertedAmount does that.
        /// </summary>
        public bool UpdateHeaderData()
        {
            string strSQL;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (!boolInTran)
                {
                    if (this.Connection.State == System.Data.ConnectionState.Open)
                    {
                        this.Connection.Close();
                    }

                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                // These calls run before the UPDATEs and the false-flagged calls run after them,
                // so the two sets of balance calls bracket the change.
                if (RelateUser)
                {
                    Functions.UpdateNomAnalBalance(sqlComm, true, intTranID, "Purchase Invoice");
                    Functions.UpdateSupplierBalance(sqlComm, true, intID);
                }

                // 'Master Control' and 'Control' rows carry the header nominal in NominalID; their
                // AnalysisID is not changed here.
                strSQL = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, RefNo = @RefNo, ";
                strSQL += "TranDate = @TranDate, PeriodNo = @PeriodNo, SupplierID = @SupplierID, ";
                strSQL += "NominalID = @NominalID, Narration = @Narration, LastChangedBy = @LastChangedBy, ";
                strSQL += "LastChangedOn = @LastChangedOn,ConversionRate=@ConversionRate ";
                strSQL += "WHERE TranType = 'Purchase Invoice' AND TranSubType IN ('Master Control', 'Control') ";
                strSQL += "AND TranID = @TranID ";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;

                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));

                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = dtTranDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;

                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = dtTranDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;

                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = intNominalID;

                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = intUserID;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;
                

                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();

                // 'Analysis' and 'VAT' rows take the header nominal in AnalysisID, matching how
                // InsertNomAnalSplitData stored it. Their own NominalID, the expense or VAT
                // control account, is left alone.
                strSQL = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, RefNo = @RefNo, ";
                strSQL += "TranDate = @TranDate, PeriodNo = @PeriodNo, SupplierID = @SupplierID, ";
                strSQL += "AnalysisID = @AnalysisID, LastChangedBy = @LastChangedBy, ";
                strSQL += "LastChangedOn = @LastChangedOn,ConversionRate=@ConversionRate ";
                strSQL += "WHERE TranType = 'Purchase Invoice' AND TranSubType IN ('Analysis', 'VAT') ";
                strSQL += "AND TranID = @TranID ";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;

                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));

                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = dtTranDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;

                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = dtTranDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;

                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value = intNominalID;


                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = intUserID;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;
                

                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                if (RelateUser)
                {
                    // Repeats the balance calls made before the UPDATEs, now with false, once the
                    // rows carry the new supplier, nominal and period.
                    Functions.UpdateNomAnalBalance(sqlComm, false, intTranID, "Purchase Invoice");
                    Functions.UpdateSupplierBalance(sqlComm, false, intID);
                }

                // WIP rows are matched on Narration equal to the header's current narration, as
                // well as on the link to ID. Outlay rows whose narration differs, such as those
                // stored by InsertLinkOutlayData with their own argument, keep their old dates and
                // reference. PostDate and TranDate are sent unchecked, so TranDate must be set.
                strSQL = "UPDATE WIP SET YrPrefix = @YrPrefix, PostDate = @PostDate, ";
                strSQL += "RefNo = @RefNo, TranDate = @TranDate, LastChangedBy = @LastChangedBy, ";
                strSQL += "LastChangedOn = @LastChangedOn WHERE TranType = 'Expense' AND Narration = @Narration AND ";
                strSQL += "LinkedOutlayRefID = @LinkedOutlayRefID ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@YrPrefix", SqlDbType.Int));
                sqlComm.Parameters["@YrPrefix"].Value = dtTranDate.Year;

                sqlComm.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                sqlComm.Parameters["@PostDate"].Value = dtTranDate;

                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;

                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters["@TranDate"].Value = dtTranDate;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = intUserID;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;

                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;

                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;

                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;

                return true;

            }
            catch (Exception ex)
            {
                strErrMsg = ex.ToString();
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;

                return false;
            }
        }
        /// <summary>
        /// Replaces the Narration of one WIP row chosen by its own ID, not by the invoice link, so
        /// it can change any WIP row. The strNarration argument hides the field and is stored as
        /// given, without the trim that InsertLinkOutlayData applies. The method never sets the
        /// wait cursor but resets it to Default on return.
        /// </summary>
        public bool UpdateLinkOutlayNotes(int intOutlayID, string strNarration)
        {
            try
            {
                if (!boolInTran)
                {
                    if (sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }

                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                string strSQL = "Update  WIP Set Narration=@Narration where ID=@ID ";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;

                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intOutlayID;



                sqlComm.ExecuteNonQuery();

                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;

                return true;

            }
            catch (Exception ex)
            {
                strErrMsg = ex.ToString();
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;

                return false;
            }
            
        }
        /// <summary>
        /// Undoes the balances this invoice posted, using the current sqlComm, so the command and
        /// transaction must already be set up, as UpdateData and DeleteData do. With RelateUser it
        /// passes TranID with "Purchase Invoice" for nominal balances, and ID for the supplier and
        /// for the client, job and WIP analysis balances of linked outlays. Any exception is
        /// reported only as false. With RelateUser false it does nothing and returns true.
        /// </summary>
        private bool ReverseBalances()
        {
            try
            {
                if (RelateUser)
                {
                    Functions.UpdateNomAnalBalance(sqlComm, true, intTranID, "Purchase Invoice");
                    Functions.UpdateSupplierBalance(sqlComm, true, intID);

                    // Linked Outlays
                    Functions.UpdateClientWIPBalance(sqlComm, true, intID);
                    Functions.UpdateJobWIPBalance(sqlComm, true, intID);
                    Functions.UpdateWIPAnalBalance(sqlComm, true, intID);
                }


                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// Removes the whole invoice in its own transaction, whatever boolInTran says. It reverses
        /// balances, deletes the linked WIP expense rows, then deletes every Journal row with this
        /// TranID and TranType 'Purchase Invoice', header included. It replaces the shared command
        /// and transaction and closes the connection, so it must not be called inside a caller
        /// transaction. If ReverseBalances fails, it rolls back and returns false; only
        /// SqlException is caught after that point.
        /// </summary>
        public bool DeleteData()
        {
            string strSQL;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();

                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }

                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm.Connection = sqlConn;
                sqlComm.Transaction = sqlTran;

                // Reverse off all balances
                if (!ReverseBalances())
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    sqlConn.Close();

                    Cursor.Current = Cursors.Default;
                    return false;
                }

                // Delete all WIP records with the TranType as Expense with a refto LinkedOutlayRefID record JournalID
                strSQL = "DELETE FROM WIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQL += "TranType = 'Expense' ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;

                sqlComm.ExecuteNonQuery();

                strSQL = "DELETE FROM JOURNAL WHERE TranID = @TranID AND ";
                strSQL += "TranType = 'Purchase Invoice' ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.ExecuteNonQuery();

                sqlTran.Commit();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return true;
            }
            catch (SqlException e)
            {
                ErrorMsg = e.ToString();
                sqlTran.Rollback();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return false;

            }
        }
        #endregion

        #region Locking
        /// <summary>
        /// Takes UserLock locks for editing: code "PI" on the invoice ID when ID is above 0, then
        /// code "SA" on SupplierID when that is above 0. A failed or throwing supplier lock
        /// releases the invoice lock taken just before. A new invoice (ID 0) locks only the
        /// supplier, and with both IDs at 0 the method takes nothing and returns true. On a refused
        /// lock, ErrorMsg is the lock object's message followed by text naming what was locked.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool boolSuccess;
                UserLock lockObject = new UserLock();

                lockObject.Connection = this.Connection;
                lockObject.UserID = UserID;


                if (intID > 0)
                {
                    try
                    {
                        lockObject.LockCode = "PI";
                        lockObject.LockUNO = ID;
                        boolSuccess = lockObject.Insertlock();
                        if (!boolSuccess)
                        {
                            ErrorMsg = lockObject.ErrorMsg + "this Purchase Invoice";
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }

                if (intSupplierID > 0)
                {
                    try
                    {
                        lockObject.LockCode = "SA";
                        lockObject.LockUNO = SupplierID;

                        boolSuccess = lockObject.Insertlock();

                        if (!boolSuccess)
                        {
                            if (intID > 0)
                            {
                                lockObject.LockCode = "PI";
                                lockObject.LockUNO = ID;
                                lockObject.Releaselock();
                            }
                            ErrorMsg = lockObject.ErrorMsg + "this Supplier Allocation";
                            return false;
                        }
                    }
                    catch
                    {
                        if (intID > 0)
                        {
                            lockObject.LockCode = "PI";
                            lockObject.LockUNO = ID;
                            lockObject.Releaselock();
                        }
                        return false;
                    }
                }

                return true;


            }
            catch (Exception e)
            {
                ErrorMsg = e.ToString();
                return false;
            }
        }
        /// <summary>
        /// Releases the "PI" lock on ID first, then the "SA" lock on SupplierID, and stops at the
        /// first failure, so a failed invoice release leaves the supplier lock in place. Both
        /// releases are attempted whatever the IDs are, including 0.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool boolSuccess;
                UserLock lockObject = new UserLock();

                lockObject.Connection = this.Connection;
                lockObject.UserID = UserID;

                try
                {
                    lockObject.LockCode = "PI";
                    lockObject.LockUNO = ID;
                    boolSuccess = lockObject.Releaselock();
                    if (!boolSuccess)
                    {
                        ErrorMsg = lockObject.ErrorMsg + "this Purchase Invoice";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }

                try
                {
                    lockObject.LockCode = "SA";
                    lockObject.LockUNO = intSupplierID;
                    boolSuccess = lockObject.Releaselock();
                    if (!boolSuccess)
                    {
                        ErrorMsg = lockObject.ErrorMsg + "this Purchase Invoice";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }

                return true;

            }

            catch (Exception e)
            {
                ErrorMsg = e.ToString();
                return false;
            }

        }
	  /// <summary>
	  /// Invoice-only variant: takes just the "PI" lock on ID, does not check that ID is above 0,
	  /// and returns the lock result directly. It pairs with ReleaseLock1.
	  /// </summary>
	  public bool SetLock1( )
	  {
		try
		{
		    bool boolSuccess;
		    UserLock lockObject = new UserLock();

		    lockObject.Connection = this.Connection;
		    lockObject.UserID = UserID;
		    lockObject.LockCode = "PI";
		    lockObject.LockUNO = ID;
		    boolSuccess = lockObject.Insertlock();
		    if (!boolSuccess)
		    {
			ErrorMsg = lockObject.ErrorMsg+"this Purchase Invoice" ;
			
		    }
		    return boolSuccess;

		}
		catch (Exception e)
		{
		    ErrorMsg = e.ToString();
		    return false;
		}
	  }

	  /// <summary>
	  /// Releases only the "PI" lock on ID. A false result from Releaselock sets no ErrorMsg; only
	  /// an exception does.
	  /// </summary>
	  public bool ReleaseLock1( )
	  {
		try
		{
		    bool boolSuccess;
		    UserLock lockObject = new UserLock();

		    lockObject.Connection = this.Connection;
		    lockObject.UserID = UserID;
		    lockObject.LockCode = "PI";
		    lockObject.LockUNO = ID;
		    boolSuccess = lockObject.Releaselock();
		    
		    return boolSuccess;

		}
		catch (Exception e)
		{
		    ErrorMsg = e.ToString();
		    return false;
		}
	  }

        #endregion
        #region Properties
        /// <summary>
        /// Setting ID before FetchData selects the row to load; InsertData overwrites it with the
        /// new header identity.
        /// </summary>
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }
        /// <summary>
        /// Must belong to the loaded invoice before FetchNominalAnalysisData, UpdateData,
        /// UpdateHeaderData, DeleteData or RecalculateConvertedAmount, which all select rows by it.
        /// </summary>
        public int TranID
        {
            get { return intTranID; }
            set { intTranID = value; }
        }
        public DateTime TranDate
        {
            get { return dtTranDate; }
            set { dtTranDate = value; }
        }
        /// <summary>
        /// PeriodNo 9999 marks a future period: nominal balance updates skip it and the grids show
        /// "Future Period".
        /// </summary>
        public int PeriodNo
        {
            get { return intPeriodNo; }
            set { intPeriodNo = value; }
        }
        public string PeriodDesc
        {
            get { return strPeriodDesc; }
            set { strPeriodDesc = value; }
        }
        public string InvoiceNo
        {
            get { return strInvoiceNo; }
            set { strInvoiceNo = value; }
        }
        public string RefNo
        {
            get { return strRefNo; }
            set { strRefNo = value; }
        }
        public int SupplierID
        {
            get { return intSupplierID; }
            set { intSupplierID = value; }
        }
        public string SupplierCode
        {
            get { return strSupplierCode; }
            set { strSupplierCode = value; }
        }
        public string SupplierName
        {
            get { return strSupplierName; }
            set { strSupplierName = value; }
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
        public double NetAmount
        {
            get { return dblNetAmount; }
            set { dblNetAmount = value; }
        }
        public double VATAmount
        {
            get { return dblVATAmount; }
            set { dblVATAmount = value; }
        }
        public int VATID
        {
            get { return intVATID; }
            set { intVATID = value; }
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
        /// <summary>
        /// Used only in the balance postings of InsertData and UpdateData. The GrossAmount stored
        /// on the header is always NetAmount plus VATAmount.
        /// </summary>
        public double GrossAmount
        {
            get { return dblGrossAmount; }
            set { dblGrossAmount = value; }
        }
        public string Narration
        {
            get { return strNarration; }
            set { strNarration = value; }
        }
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }

        }
        /// <summary>
        /// Must be assigned before any database call. Most methods close it when they finish, while
        /// IsPurchaseInvoiceDuplicate and GetVATDate leave it open after success.
        /// </summary>
        public SqlConnection Connection
        {
            get { return sqlConn; }
            set { sqlConn = value; }
        }
        /// <summary>
        /// Usually holds the full exception text, but GetVATDate stores only the message and
        /// FetchData stores "No Record Found". It is not cleared on success, so it may still hold
        /// an earlier error.
        /// </summary>
        public string ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }
        /// <summary>
        /// When false, every write skips all balance updates and only the Journal and WIP rows
        /// change.
        /// </summary>
        public bool RelateUser
        {
            get { return boolRelateUser; }
            set { boolRelateUser = value; }
        }
        /// <summary>
        /// Zero or negative values are stored as 1, so a factor of -2 makes the Conv columns equal
        /// the document amounts. A factor of 1.25 turns an amount of 100 into 125.
        /// </summary>
        public double CurrencyFactor
        {
            get { return dblCurrencyFactor; }
            set
            {
                if (value > 0)
                    dblCurrencyFactor = value;
                else
                    dblCurrencyFactor = 1;
            }
        }
        /// <summary>
        /// Filled by FetchData, trimmed. The insert methods take the year flag as an argument
        /// instead of reading this property, and InsertData stores no YearFlag.
        /// </summary>
        public string YearFlag
        {
            get { return strYearFlag; }
            set { strYearFlag = value; }
        }

        /// <summary>
        /// Written to ConversionRate on the Journal writes here; the Conv columns are computed from
        /// CurrencyFactor, not from this value.
        /// </summary>
        public double ConversionRate
        {
            get { return dblConversionRate; }
            set { dblConversionRate = value; }
        }
        #endregion

        /// <summary>
        /// Recomputes the base-currency Conv columns of every Journal row of the invoice from its
        /// document amounts and the current CurrencyFactor, then adjusts for rounding so the totals
        /// agree. Control totals are forced to match the 'Master Control' row, and the non-header
        /// debits are forced to match their credits. It runs in the caller's transaction when one
        /// is open, otherwise in its own. It returns nothing: a SqlException lands in ErrorMsg, and
        /// other exceptions reach the caller.
        /// </summary>
        public void RecalculateConvertedAmount()
        {
            string strSQL = "";
            double Debit = 0, Credit = 0, JournalConvDebit = 0, JournalConvCredit = 0;
            double NewDebit = 0, NewCredit = 0, NewNetAmount = 0, NewVATAmount = 0;
            double NetAmount = 0, VATAmount = 0;
            double ConvAmount = 0;
            int TransID = 0;
            SqlDataReader sqlDR = null;
            DataTable dt = null;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                dt = new DataTable();

                if (!boolInTran)
                {
                    if (sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }

                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // insert data into datatable

                DataTable dtCalculator = new DataTable();

                // Rows are first copied into this table, because a connection holds only one open
                // reader without Multiple Active Result Sets; the per-row UPDATEs can run only
                // after the reader is closed.
                dtCalculator.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtCalculator.Columns.Add("Debit", System.Type.GetType("System.Double"));
                dtCalculator.Columns.Add("Credit", System.Type.GetType("System.Double"));
                dtCalculator.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dtCalculator.Columns.Add("VATAmount", System.Type.GetType("System.Double"));

                sqlComm.Parameters.Clear();

                // Selects every 'Purchase Invoice' row of the TranID, header included, with no
                // TranSubType filter.
                strSQL = "Select ID, Debit, Credit, NetAmount, VatAmount From Journal Where TranType='Purchase Invoice' and TranID=@TranID";

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));

                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();
                while (sqlDR.Read())
                {
                    DataRow drCalculator = dtCalculator.NewRow();
                    drCalculator["ID"] = System.Convert.ToInt32(sqlDR["ID"].ToString());
                    drCalculator["Debit"] = System.Convert.ToDouble(sqlDR["Debit"].ToString());
                    drCalculator["Credit"] = System.Convert.ToDouble(sqlDR["Credit"].ToString());
                    drCalculator["NetAmount"] = System.Convert.ToDouble(sqlDR["NetAmount"].ToString());
                    drCalculator["VATAmount"] = System.Convert.ToDouble(sqlDR["VATAmount"].ToString());
                    dtCalculator.Rows.Add(drCalculator);
                }
                sqlDR.Close();

                // Update Conv_Debit,Conv_Credit,Conv_NetAmount,Conv_VATAmount

                int ID = 0;
                double Net = 0, VAT = 0, Debit1 = 0, Credit1 = 0;

                foreach (DataRow drCal in dtCalculator.Rows)
                {
                    ID = 0;
                    Debit1 = 0;
                    Credit1 = 0;
                    Net = 0;
                    VAT = 0;

                    ID = System.Convert.ToInt32(drCal["ID"].ToString());
                    Debit1 = System.Convert.ToDouble(drCal["Debit"].ToString());
                    Credit1 = System.Convert.ToDouble(drCal["Credit"].ToString());
                    Net = System.Convert.ToDouble(drCal["NetAmount"].ToString());
                    VAT = System.Convert.ToDouble(drCal["VATAmount"].ToString());

                    strSQL = "Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
                    strSQL += "ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
                    strSQL += "ConvGrossAmount=@ConvGrossAmount, ConvGrossAmount1=@ConvGrossAmount1 Where ID=@ID";

                    sqlComm.Parameters.Clear();


                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                    sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Decimal));

                    sqlComm.Parameters["@ID"].Value = ID;

                    // Each Conv column is its document amount times CurrencyFactor, rounded to 2
                    // places per row. ConvGrossAmount1 is the only column not converted: it holds
                    // net plus VAT rounded to 2 places.
                    sqlComm.Parameters["@ConvDebit"].Value = Round(Debit1 * dblCurrencyFactor, 2);
                    sqlComm.Parameters["@ConvCredit"].Value = Round(Credit1 * dblCurrencyFactor, 2); // Conversion to Base Currency
                    sqlComm.Parameters["@ConvNetAmount"].Value = Round(Net * dblCurrencyFactor, 2); // Conversion to Base Currency
                    sqlComm.Parameters["@ConvVATAmount"].Value = Round(VAT * dblCurrencyFactor, 2); // Conversion to Base Currency
                    sqlComm.Parameters["@ConvGrossAmount"].Value = Round((Net + VAT) * dblCurrencyFactor, 2); // Conversion to Base Currency
                    sqlComm.Parameters["@ConvGrossAmount1"].Value = Round((Net + VAT), 2);

                    sqlComm.CommandText = strSQL;

                    sqlComm.ExecuteNonQuery();
                }

                dtCalculator.Dispose();
                dtCalculator = null;

                // The parameters left over from the last row's UPDATE are still on the command;
                // this query uses only the @TranID added below.
                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQL += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQL += "Where TranType='Purchase Invoice' and TranID=@TranID and TranSubType='Control'";
                
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));

                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();

                double ConvTotalDebit = 0, ConvTotalCredit = 0, ConvTotalNet = 0, ConvTotalVAT = 0;

                while (sqlDR.Read())
                {
                    ConvTotalDebit = System.Convert.ToDouble(sqlDR["TotalDebit"].ToString());
                    ConvTotalCredit = System.Convert.ToDouble(sqlDR["TotalCredit"].ToString());
                    ConvTotalNet = System.Convert.ToDouble(sqlDR["TotalNet"].ToString());
                    ConvTotalVAT = System.Convert.ToDouble(sqlDR["TotalVAT"].ToString());
                }
                sqlDR.Close();

                // The sums are rounded again because adding 2-place doubles can leave binary
                // noise, as in 0.1 + 0.2 = 0.30000000000000004, which would defeat the equality
                // tests below.
                ConvTotalDebit = Round(ConvTotalDebit, 2);
                ConvTotalCredit = Round(ConvTotalCredit, 2);
                ConvTotalNet = Round(ConvTotalNet, 2);
                ConvTotalVAT = Round(ConvTotalVAT, 2);

                /* Compare the master control totals with the control totals and add any 
                 * difference to the last control entry
                 */

                strSQL = "";

                sqlComm.Parameters.Clear();

                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQL += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQL += "Where TranType='Purchase Invoice' and TranID=@TranID and TranSubType='Master Control'";
                
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));

                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();

                while (sqlDR.Read())
                {
                    Debit = System.Convert.ToDouble(sqlDR["TotalDebit"].ToString());
                    Credit = System.Convert.ToDouble(sqlDR["TotalCredit"].ToString());
                    NetAmount = System.Convert.ToDouble(sqlDR["TotalNet"].ToString());
                    VATAmount = System.Convert.ToDouble(sqlDR["TotalVAT"].ToString());
                }
                Debit = Round(Debit, 2);
                Credit = Round(Credit, 2);
                NetAmount = Round(NetAmount, 2);
                VATAmount = Round(VATAmount, 2);
                sqlDR.Close();
                
                NewDebit = 0;
                NewCredit = 0;
                NewNetAmount = 0;
                NewVATAmount = 0;

                // The header's converted totals take precedence, and any difference is added to
                // one Control row. A header ConvCredit of 150.00 against Control rows summing to
                // 149.99 gives NewCredit 0.01 (to floating precision), so the last Control row
                // rises by 0.01 and the Control rows then total 150.00. Debit, net and VAT are
                // corrected the same way in the same UPDATE.
                if (Debit != ConvTotalDebit) NewDebit = Debit - ConvTotalDebit;
                if (Credit != ConvTotalCredit) NewCredit = Credit - ConvTotalCredit;
                if (NetAmount != ConvTotalNet) NewNetAmount = NetAmount - ConvTotalNet;
                if (VATAmount != ConvTotalVAT) NewVATAmount = VATAmount - ConvTotalVAT;

                if (NewDebit != 0 || NewCredit != 0 || NewNetAmount != 0 || NewVATAmount != 0)
                {
                    strSQL = "";

                    sqlComm.Parameters.Clear();

                    // ORDER BY ID DESC, with a break after the first read, picks the Control row
                    // with the highest ID. If there is no Control row, ControlID stays 0 and the
                    // UPDATE is sent with ID 0.
                    strSQL = "Select ID From Journal Where TranType='Purchase Invoice' and ";
                    strSQL += "TranID=@TranID and TranSubType='Control' Order By ID DESC";

                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    
                    sqlComm.Parameters["@TranID"].Value = intTranID;

                    sqlComm.CommandText = strSQL;

                    sqlDR = sqlComm.ExecuteReader();

                    int ControlID = 0;

                    while (sqlDR.Read())
                    {
                        ControlID = System.Convert.ToInt32(sqlDR["ID"].ToString());
                        break;
                    }
                    sqlDR.Close();

                    strSQL = "";

                    sqlComm.Parameters.Clear();

                    strSQL = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
                    strSQL += "ConvCredit=ConvCredit+@ConvCredit,";
                    strSQL += "ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    strSQL += "ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
                    strSQL += "Where TranType='Purchase Invoice' and ";
                    strSQL += "TranID=@TranID and ID=@ID";

                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    
                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters["@ID"].Value = ControlID;
                    sqlComm.Parameters["@ConvDebit"].Value = NewDebit;
                    sqlComm.Parameters["@ConvCredit"].Value = NewCredit;
                    sqlComm.Parameters["@ConvNetAmount"].Value = NewNetAmount;
                    sqlComm.Parameters["@ConvVATAmount"].Value = NewVATAmount;

                    sqlComm.CommandText = strSQL;

                    sqlComm.ExecuteNonQuery();
                }

                strSQL = "";

                sqlComm.Parameters.Clear();

                // A second check across all rows except the header: base-currency debits must
                // equal credits. Converted debits of 179.98 against credits of 180.00 give
                // ConvAmount 0.02, which is added to the ConvDebit of the Analysis row with the
                // highest ID so the posting balances. Only that one row's ConvDebit changes.
                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
                strSQL += "From Journal Where TranType='Purchase Invoice' and TranID=@TranID ";
                strSQL += "and TranSubType<>'Master Control'";

                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
               
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.CommandText = strSQL;

                sqlDR = sqlComm.ExecuteReader();

                while (sqlDR.Read())
                {
                    JournalConvDebit = System.Convert.ToDouble(sqlDR["TotalDebit"].ToString());
                    JournalConvCredit = System.Convert.ToDouble(sqlDR["TotalCredit"].ToString());
                }
                sqlDR.Close();

                // The raw sums are compared exactly, so a difference of under half a cent rounds
                // ConvAmount to 0 and the UPDATE below then adds nothing.
                if (JournalConvDebit != JournalConvCredit)
                {
                    ConvAmount = JournalConvCredit - JournalConvDebit;
                    ConvAmount = Round(ConvAmount, 2);

                    strSQL = "";

                    strSQL = "Select ID from Journal Where TranType='Purchase Invoice' ";
                    strSQL += "and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";

                    // This query and the UPDATE below run with the @TranID parameter still on the
                    // command; the UPDATE uses only the @ID and @ConvDebit it adds.
                    sqlComm.CommandText = strSQL;
                
                    sqlDR = sqlComm.ExecuteReader();

                    while (sqlDR.Read())
                    {
                        TransID = System.Convert.ToInt32(sqlDR["ID"].ToString());

                        break;
                    }
                    sqlDR.Close();

                    strSQL = "";

                    strSQL = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit Where ID=@ID";

                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = TransID;
                    
                    sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    sqlComm.Parameters["@ConvDebit"].Value = ConvAmount;
                    
                    
                    

                    sqlComm.CommandText = strSQL;

                    sqlComm.ExecuteNonQuery();
                }

                Cursor.Current = Cursors.Default;

                // Commits only a self-opened transaction. Inside a caller transaction the
                // recalculated values wait for CommitTransaction.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

            }

            catch (SqlException e)
            {
                ErrorMsg = e.ToString();

                if (sqlDR != null) sqlDR.Close();

                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Rounds to intDigit decimal places, with halves going toward positive infinity. The value
        /// is scaled by 10 to the power intDigit, passed through its string form, then floored
        /// after adding 0.5. Round(2.125, 2) scales to 212.5, and Floor(213.0) gives 213, so the
        /// result is 2.13. Round(-2.125, 2) scales to -212.5, and Floor(-212.0) gives -212, so the
        /// result is -2.12. The Sign and Abs wrapping gives the same value as the floor alone.
        /// </summary>
        public static double Round(double dblVal, int intDigit)
        {
            double dblTemp = System.Convert.ToDouble(System.Convert.ToString(dblVal * System.Math.Pow(10, intDigit)));
            dblTemp = System.Math.Sign(dblTemp) * System.Math.Abs(System.Math.Floor(dblTemp + 0.5));
            return dblTemp / System.Math.Pow(10, intDigit);
        }
        /// <summary>
        /// Returns false at once in "Edit" or "View" mode. Otherwise it returns true when a 'Master
        /// Control' row with the same DocNo exists for the current SupplierID. It opens the
        /// connection when closed and leaves it open, and uses its own command, so the shared
        /// sqlComm is untouched. A SqlException also returns false, with ErrorMsg set, so only
        /// ErrorMsg tells an error apart from "no duplicate".
        /// </summary>
        public bool IsPurchaseInvoiceDuplicate(string Mode, string DocumentNo)
        {
            if (Mode == "Edit" || Mode == "View") return false;
            bool boolDuplicate = false;

            string strSelect = "";

            // Modified for checking against suppliers also
            strSelect = "SELECT COUNT(*) AS CNT FROM JOURNAL WHERE TRANTYPE='Purchase Invoice' AND TRANSUBTYPE='Master Control' ";
            strSelect += "AND DOCNO = @DOCNO and SupplierID=@SupplierID";

            if (this.Connection.State == System.Data.ConnectionState.Closed)
            {
                this.Connection.Open();
            }
            SqlCommand objCommand = new System.Data.SqlClient.SqlCommand(strSelect, this.Connection);
            try
            {
                SqlDataReader objReader = null;
                objCommand.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                objCommand.Parameters["@DOCNO"].Value = DocumentNo;
                objCommand.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.VarChar));
                objCommand.Parameters["@SupplierID"].Value = intSupplierID;
                objReader = objCommand.ExecuteReader();
                // COUNT(*) always returns exactly one row, so this loop runs once.
                while (objReader.Read())
                {
                    if (objReader["CNT"] != System.DBNull.Value)
                    {
                        if (int.Parse(objReader["CNT"].ToString()) > 0)
                        {
                            boolDuplicate = true;
                            break;
                        }
                    }
                }
                objReader.Close();
                objCommand.Dispose();
                objCommand = null;
                return boolDuplicate;
            }
            catch (SqlException e)
            {
                ErrorMsg = e.ToString();
                objCommand.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Returns the VatDate of a 'Purchase Invoice' row with the given TranID, or
        /// DateTime.MinValue when no row has one; when several rows carry a VatDate, the one read
        /// last wins. The local sqlComm hides the shared field, so the shared command is left
        /// alone. The connection stays open after success and is closed only on a SqlException,
        /// whose Message goes to ErrorMsg.
        /// </summary>
        public DateTime GetVATDate(int TranID)
        {
            DateTime VATDate = System.Convert.ToDateTime(null);
            Cursor.Current = Cursors.WaitCursor;
            string strQry = "select VatDate from Journal where TranID=@TranID and TranType='Purchase Invoice' and VatDate is not null ";
            SqlCommand sqlComm = new SqlCommand(strQry, this.Connection);
            sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
            sqlComm.Parameters["@TranID"].Value = TranID;
            try
            {
                if (this.Connection.State == System.Data.ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader sqlDr = null;
                sqlDr = sqlComm.ExecuteReader();
                while (sqlDr.Read())
                {
                    // The date is converted to text and parsed back with the current culture,
                    // which relies on that culture reading its own output format.
                    VATDate = System.Convert.ToDateTime(sqlDr["VATDate"].ToString());

                }
                sqlDr.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;

                return VATDate;
            }

            catch (SqlException e)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = e.Message;
                this.Connection.Close();
                sqlComm.Dispose();
                return VATDate;
            }

        }


    }
}

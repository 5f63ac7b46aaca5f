using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
namespace VelroZo
{
	/// <summary>
	/// Business object for one recurring supplier purchase invoice template. The template is a set
	/// of RecurringJournal rows sharing one TranID: a Master Control row plus VAT, Analysis and
	/// per-cost-centre Control rows. Its client and job outlays are RecurringWIP rows linked to the
	/// master row's ID. GenerateRecurringInvoice copies the template into Journal and WIP and
	/// updates the balances.
	/// </summary>
	public class RecurringPurchaseInvoice
	{
		// Members to hold property values
		private int intID;
		/// <summary>
		/// 0 means no outlay batch has been allocated for this object yet. InsertLinkOutlayData
		/// allocates one on first use, and UpdateData reloads it from existing outlays.
		/// </summary>
		private int intWIPBatchID;
		private int intTranID;
		private string strInvoiceNo;
		private string strRefNo;
		private int intSupplierID;
		private string strSupplierCode;
		private string strSupplierName;
		private int intNominalID;
		private int intAnalysisID;
		private string strNarration ;
		private string strHeaderNarration ;
		private double dblNetAmount;
        private double dblVATAmount;
        private double dblGrossAmount;
		private int intVATID;
        private string strVATCode;
        private double dblVATRate;
		private DateTime dtFirstEntryDate;
		private int intNoOfEntries;
		private string strFrequency;
		private DateTime dtLastEntryDate;
		private long lngEntriesPosted;
		private string strPutOnHold;
		// Members for persistence information
		private SqlConnection sqlConn;
		private SqlCommand sqlComm;
		private SqlTransaction sqlTran;
		/// <summary>
		/// True while a transaction started by BeginTransaction or GenerateRecurringInvoice is
		/// open. Write methods then leave commit, rollback and closing to the owner.
		/// </summary>
		private bool boolInTran;
        // Members to hold status
        private int intUserID;
        private string strErrMsg;
        private double dblCurrencyFactor;

		// Default constructor
		public RecurringPurchaseInvoice()
		{
			Initialize();
		}
		private void Initialize()
		{
			intID = 0;
            intWIPBatchID = 0;
			intTranID = 0;
			strInvoiceNo = "";
			strRefNo = "";
			intSupplierID = 0;
			strSupplierCode = "";
			strSupplierName = "";
			strNarration = "";
			strHeaderNarration ="";
            dblNetAmount = 0;
            dblVATAmount = 0;
            dblGrossAmount = 0;
			intNominalID = 0;
            intAnalysisID = 0;
			intVATID = 0;
            strVATCode = "";
            dblVATRate = 0;
            // The factor starts at 0, not 1. Only the CurrencyFactor setter maps a non-positive
            // factor to 1.
            dblCurrencyFactor=0;
			// Convert.ToDateTime(null) yields DateTime.MinValue. That is the "no date" marker,
			// which inserts and updates write as NULL.
			dtFirstEntryDate = Convert.ToDateTime(null);
			intNoOfEntries = 0;
			strFrequency = "";
			dtLastEntryDate = Convert.ToDateTime(null);
			lngEntriesPosted = 0;
			strPutOnHold = "No";
			sqlConn  = null;
			sqlComm = null;
			boolInTran = false;
            intUserID = 0;
            strErrMsg = "";
		}

		/// <summary>
		/// Opens a caller-owned transaction. While boolInTran is true, the insert, update and fetch
		/// methods use this command and neither commit nor close. The caller must finish with
		/// CommitTransaction or RollbackTransaction. Returns false with ErrorMsg set if opening
		/// fails.
		/// </summary>
		public bool BeginTransaction()
		{
			try
			{
				// Closing an open connection first discards any transaction still pending on it.
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				
				sqlConn.Open();
				//Start a local transaction
				sqlTran = sqlConn.BeginTransaction();
				//Assign transaction object for a pending local transaction
				sqlComm = new SqlCommand();
				// Connection returns sqlConn, so the command runs on the connection that was just
				// opened.
				sqlComm.Connection = Connection;
				sqlComm.Transaction = sqlTran;
				boolInTran = true;
				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg= ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Errors only go into ErrorMsg, since nothing is returned. A caller must check ErrorMsg to
		/// know whether the commit happened. If the commit throws, boolInTran stays true.
		/// </summary>
		public void CommitTransaction()
		{
			try
			{
				//Commit transaction
				sqlTran.Commit();
				sqlComm.Dispose();
				this.Connection.Close();
				boolInTran = false;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
		}

		/// <summary>
		/// Like CommitTransaction, failures show up only in ErrorMsg, and boolInTran stays true if
		/// the rollback throws.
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
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
		}

        /// <summary>
        /// Writes the template's Master Control row. It must run before InsertNomAnalSplitData and
        /// InsertLinkOutlayData. It sets intTranID, which the split rows share, and intID, which
        /// linked outlays store as LinkedOutlayRefID.
        /// </summary>
        public bool InsertData()
        {
            string strSQLComm;
            SqlDataReader dtrRead = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {

                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    //Start a local transaction
                    sqlTran = sqlConn.BeginTransaction();
                    //Assign transaction object for a pending local transaction
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

				// The new TranID is one past what GetRecurringMaxTranID returns for recurring
				// purchase invoices, and it is read on this command.
				intTranID = Functions.GetRecurringMaxTranID(sqlComm, "Purchase Invoice") + 1;
                // Clearing the batch ID makes the first InsertLinkOutlayData for this template
                // allocate a fresh outlay batch.
                intWIPBatchID = 0;
                strSQLComm = "INSERT INTO RecurringJournal (TranID, DocNo, RefNo, ";
                strSQLComm += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, ";
                strSQLComm += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                strSQLComm += "VATRefID, VATCode, VATRate, Narration, HeaderNarration,";
                strSQLComm += "FirstEntry, NoOfEntries, Frequency, LastEntry, ";
                strSQLComm += "EntriesPosted, PutOnHold, CreatedBy, CreatedOn) ";
                strSQLComm += "Values (@TranID, @DocNo, @RefNo, ";
                strSQLComm += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, ";
                strSQLComm += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                strSQLComm += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration,";
                strSQLComm += "@FirstEntry, @NoOfEntries, @Frequency, @LastEntry, ";
                strSQLComm += "@EntriesPosted, @PutOnHold, @CreatedBy, @CreatedOn) ";
                // The identity read back becomes intID, the key used by FetchData, linked outlays,
                // UpdateData and SetLock.
                strSQLComm += "SELECT @@IDENTITY AS ID";

                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters["@TranSubType"].Value = "Master Control";
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = intNominalID;
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                sqlComm.Parameters["@Debit"].Value = 0;
                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                // The master is the supplier side: credit is net + VAT and debit is 0. GrossAmount
                // is stored as the same sum, so a separately set GrossAmount property is not
                // written.
                sqlComm.Parameters["@Credit"].Value = dblNetAmount + dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters["@VATAmount"].Value = dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = dblNetAmount + dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters["@VATID"].Value = intVATID;
                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                sqlComm.Parameters["@VATRefID"].Value = 0;
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters["@VATCode"].Value = strVATCode;
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters["@VATRate"].Value = dblVATRate;
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;
                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                sqlComm.Parameters["@HeaderNarration"].Value = strHeaderNarration;
                sqlComm.Parameters.Add(new SqlParameter("@FirstEntry", SqlDbType.DateTime));
                // A MinValue first-entry date is written as NULL. FetchData reads FirstEntry back
                // without a NULL check.
                if (dtFirstEntryDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@FirstEntry"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@FirstEntry"].Value = dtFirstEntryDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@NoOfEntries", SqlDbType.Int));
                sqlComm.Parameters["@NoOfEntries"].Value = intNoOfEntries;
                sqlComm.Parameters.Add(new SqlParameter("@Frequency", SqlDbType.VarChar));
                sqlComm.Parameters["@Frequency"].Value = strFrequency;
                sqlComm.Parameters.Add(new SqlParameter("@LastEntry", SqlDbType.DateTime));
                if (dtLastEntryDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@LastEntry"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@LastEntry"].Value = dtLastEntryDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@EntriesPosted", SqlDbType.Int));
                sqlComm.Parameters["@EntriesPosted"].Value = lngEntriesPosted;
                sqlComm.Parameters.Add(new SqlParameter("@PutOnHold", SqlDbType.VarChar));
                sqlComm.Parameters["@PutOnHold"].Value = strPutOnHold;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                // DateTime.Today has no time part, so CreatedOn carries only the date.
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                dtrRead = sqlComm.ExecuteReader();
                if (dtrRead.Read())
                    intID = Convert.ToInt32(dtrRead["ID"]);
                dtrRead.Close();
                // The commit and close happen only when this call opened its own transaction.
                // Inside a caller's transaction the row stays uncommitted.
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
                // The rollback covers only a transaction this call opened. A caller's transaction
                // is left for the caller to roll back.
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    if (dtrRead != null)
                        dtrRead.Close();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Adds one cost-analysis split: a VAT row, an Analysis row pointing at it, and the Control
        /// row for the split's cost centre. intTranID must already be set by InsertData or
        /// FetchData.
        /// </summary>
        public bool InsertNomAnalSplitData(double SplitNetAmount, double SplitVATAmount, int VATID, string VATCode, double VATRate, int AnalysisID, int CostCentreID, int VATControlID, string Notes, string IsLinkedOutlay, string strHNotes)
        {
            string strSQLComm;
            int TotRec = 0;
            int intIRefID = 0;
            SqlDataReader dtrRead = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {

                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    //Start a local transaction
                    sqlTran = sqlConn.BeginTransaction();
                    //Assign transaction object for a pending local transaction
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                strSQLComm = "INSERT INTO RecurringJournal (TranID, DocNo, RefNo, TranType, TranSubType, ";
                strSQLComm += "SupplierID, NominalID, AnalysisID, CostCentreID, Debit, Credit,";
                strSQLComm += " NetAmount, VATAmount, GrossAmount, VATID, VATRefID, VATCode, VATRate, ";
                strSQLComm += "Narration, HeaderNarration, CreatedBy, CreatedOn) ";
                strSQLComm += "Values (@TranID, @DocNo, @RefNo, @TranType, @TranSubType, ";
                strSQLComm += "@SupplierID, @NominalID, @AnalysisID, @CostCentreID, @Debit, @Credit, ";
                strSQLComm += "@NetAmount, @VATAmount, @GrossAmount, @VATID, @VATRefID, @VATCode, @VATRate, ";
                strSQLComm += "@Narration, @HeaderNarration, @CreatedBy, @CreatedOn) ";
                strSQLComm += "SELECT @@IDENTITY AS ID";

                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));

                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";
                sqlComm.Parameters["@TranSubType"].Value = "VAT";
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                // On split rows, NominalID holds the posting account: the VAT control here, and
                // the analysis nominal on the next row. AnalysisID holds the header nominal.
                sqlComm.Parameters["@NominalID"].Value = VATControlID;
                sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                sqlComm.Parameters["@Debit"].Value = VATAmount;
                sqlComm.Parameters["@Credit"].Value = 0;
                sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
                sqlComm.Parameters["@VATID"].Value = VATID;
                sqlComm.Parameters["@VATRefID"].Value = 0; 
                sqlComm.Parameters["@VATCode"].Value = VATCode;
                sqlComm.Parameters["@VATRate"].Value = VATRate;
                sqlComm.Parameters["@Narration"].Value = Notes;
                sqlComm.Parameters["@HeaderNarration"].Value = strHNotes;
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                // The VAT row's identity is read back so the Analysis row can point at it through
                // VATRefID. FetchNominalAnalysisData follows that link to recover the VAT control.
                dtrRead = sqlComm.ExecuteReader();
                if (dtrRead.Read())
                    intIRefID = Convert.ToInt32(dtrRead["ID"]);
                dtrRead.Close();

                strSQLComm = "";
                strSQLComm += "INSERT INTO RecurringJournal (TranID, DocNo, RefNo, ";
                strSQLComm += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, LinkedOutlay, ";
                strSQLComm += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                strSQLComm += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
                strSQLComm += "CreatedOn) ";
                strSQLComm += "Values (@TranID, @DocNo, @RefNo, ";
                strSQLComm += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, @LinkedOutlay, ";
                strSQLComm += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                strSQLComm += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
                strSQLComm += "@CreatedOn) ";

                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlay", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));

                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";
                sqlComm.Parameters["@TranSubType"].Value = "Analysis";
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                sqlComm.Parameters["@NominalID"].Value = AnalysisID;
                sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                // The value is stored as passed. FetchNominalAnalysisData treats only "Yes", or a
                // line on the outlay-control nominal, as linked.
                sqlComm.Parameters["@LinkedOutlay"].Value = IsLinkedOutlay;
                sqlComm.Parameters["@Debit"].Value = SplitNetAmount;
                sqlComm.Parameters["@Credit"].Value = 0; 
                sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
                sqlComm.Parameters["@VATID"].Value = VATID;
                sqlComm.Parameters["@VATRefID"].Value = intIRefID;
                sqlComm.Parameters["@VATCode"].Value = VATCode;
                sqlComm.Parameters["@VATRate"].Value = VATRate;
                sqlComm.Parameters["@Narration"].Value = Notes;
                sqlComm.Parameters["@HeaderNarration"].Value = strHNotes;
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                sqlComm.ExecuteNonQuery();

                // Control rows are kept one per TranID and cost centre. A second split in the same
                // cost centre adds its net, VAT and gross to the existing row, so 100 + 20 and 50
                // + 10 leave one row with Credit 180. The count and the update run on the same
                // command, inside the same transaction.
                strSQLComm = "SELECT Count(ID) TotRec FROM RecurringJournal ";
                strSQLComm += "WHERE TranID = @TranID AND TranType = 'Purchase Invoice' ";
                strSQLComm += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                
                dtrRead = sqlComm.ExecuteReader();
                if (dtrRead.Read())
                    TotRec = Convert.ToInt32(dtrRead["TotRec"]);
                dtrRead.Close();
                
                // The update adds to the existing row; it does not replace values. Running the
                // same split twice therefore doubles that cost centre's control amounts.
                if (TotRec > 0)
                {
                    strSQLComm = "";
                    strSQLComm += "UPDATE RecurringJournal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
                    strSQLComm += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
                    strSQLComm += "GrossAmount = GrossAmount + @GrossAmount ";
                    strSQLComm += "WHERE TranID = @TranID AND TranType = 'Purchase Invoice' ";
                    strSQLComm += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                    
                    sqlComm.CommandText = strSQLComm;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));

                    sqlComm.Parameters["@TranID"].Value = intTranID;          
                    sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                    sqlComm.Parameters["@Debit"].Value = 0;
                    sqlComm.Parameters["@Credit"].Value = SplitNetAmount + SplitVATAmount;
                    sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                    sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                    sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;

                    sqlComm.ExecuteNonQuery();
                }
                else
                {
                    strSQLComm = "";
                    strSQLComm += "INSERT INTO RecurringJournal (TranID, DocNo, RefNo, ";
                    strSQLComm += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                    strSQLComm += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                    strSQLComm += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
                    strSQLComm += "CreatedOn) ";
                    strSQLComm += "Values (@TranID, @DocNo, @RefNo, ";
                    strSQLComm += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                    strSQLComm += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                    strSQLComm += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
                    strSQLComm += "@CreatedOn) ";

                    sqlComm.CommandText = strSQLComm;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));

                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
                    sqlComm.Parameters["@RefNo"].Value = strRefNo;
                    sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";
                    sqlComm.Parameters["@TranSubType"].Value = "Control";
                    sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                    sqlComm.Parameters["@NominalID"].Value = intNominalID;
                    sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
                    sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                    sqlComm.Parameters["@Debit"].Value = 0;
                    sqlComm.Parameters["@Credit"].Value = SplitNetAmount + SplitVATAmount;
                    sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                    sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                    sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
                    sqlComm.Parameters["@VATID"].Value = 0;
                    sqlComm.Parameters["@VATRefID"].Value = 0;
                    sqlComm.Parameters["@VATCode"].Value = 0;
                    sqlComm.Parameters["@VATRate"].Value = 0;
                    sqlComm.Parameters["@Narration"].Value = Notes;
                    sqlComm.Parameters["@HeaderNarration"].Value = strHNotes;
                    sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                    sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

                    sqlComm.ExecuteNonQuery();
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
                    if (dtrRead != null)
                        dtrRead.Close();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }

        }

        /// <summary>
        /// Records one client/job outlay against the template in RecurringWIP, linked by intID.
        /// InsertData must have run first, or ID must be set. All outlays added through one object
        /// share intWIPBatchID.
        /// </summary>
        public bool InsertLinkOutlayData(int ClientID, int JobID, int CostCentreID, int StaffID, int WIPDebitAnalID, int WIPOutlayControlID, double Amount, double BatchTotal, string strHNarr,double dblDefaultMarkupPercent)
        {
            string strSQLComm;
            SqlDataReader dtrRead = null;
            Cursor.Current = Cursors.WaitCursor;
            double dblMarkupAmount = 0;
            double dblMarkedUpAmount=0;
            // Marked-up amount is cost plus the percentage of cost. Example: 100 at 15 gives 115,
            // and the markup alone is 115 - 100 = 15.
            dblMarkedUpAmount = Amount + ((Amount * dblDefaultMarkupPercent) * 0.01);
            dblMarkupAmount = dblMarkedUpAmount - Amount;
            try
            {

                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    //Start a local transaction
                    sqlTran = sqlConn.BeginTransaction();
                    //Assign transaction object for a pending local transaction
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // A batch is allocated only while the ID is 0. UpdateData preloads the existing batch
                // so that edited outlays stay in it.
                if (!(intWIPBatchID > 0))
                    intWIPBatchID = Functions.GetMaxID(sqlComm, "LastLinkedOutlayBatchID");
                strSQLComm = "INSERT INTO RecurringWIP (TranType, TranSubType, TranDate, BatchID, BatchNo, YrPrefix, StaffID, ";
                strSQLComm += "PostDate, RefNo, BatchTotal, CheckTotal, ChequeNo, Narration, ";
                strSQLComm += "ClientID, JobID, CostCentreID, WIPDrID, WIPCrID, Units, Rate,  ";
                strSQLComm += "NetAmount, GrossAmount, VATCode, VATRate, VATAmount, Passed, HeaderPassed, ";
                strSQLComm += "ExpenseType, LinkedOutlayRefID, CreatedBy, CreatedOn,CostNetAmount,CostGrossAmount,CostVATAmount,MarkupPercent,MarkupAmount) ";
                strSQLComm += "VALUES (@TranType, @TranSubType, @TranDate, @BatchID, @BatchNo, @YrPrefix, @StaffID, ";
                strSQLComm += "@PostDate, @RefNo, @BatchTotal, @CheckTotal, @ChequeNo, @Narration, ";
                strSQLComm += "@ClientID, @JobID, @CostCentreID, @WIPDrID, @WIPCrID, @Units, @Rate, ";
                strSQLComm += "@NetAmount, @GrossAmount, @VATCode, @VATRate, @VATAmount, @Passed, @HeaderPassed, ";
                strSQLComm += "@ExpenseType, @LinkedOutlayRefID, @CreatedBy, @CreatedOn,@CostNetAmount,@CostGrossAmount,@CostVATAmount,@MarkupPercent,@MarkupAmount) ";
                                
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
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
                sqlComm.Parameters.Add(new SqlParameter("@CostGrossAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@CostNetAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@CostVATAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@MarkupPercent", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@MarkupAmount", SqlDbType.Float));
                sqlComm.Parameters["@TranType"].Value = "Expense";
                sqlComm.Parameters["@TranSubType"].Value = "Linked";
                sqlComm.Parameters["@TranDate"].Value = System.DateTime.Today;
                sqlComm.Parameters["@BatchID"].Value = intWIPBatchID;
                // The batch label is this fixed text followed by the batch ID.
                sqlComm.Parameters["@BatchNo"].Value = "Linked Outlay Batch No. " + intWIPBatchID.ToString();
                sqlComm.Parameters["@YrPrefix"].Value = System.DateTime.Today.Year;
                sqlComm.Parameters["@StaffID"].Value = StaffID;
                sqlComm.Parameters["@PostDate"].Value = System.DateTime.Today;
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters["@BatchTotal"].Value = BatchTotal;
                sqlComm.Parameters["@CheckTotal"].Value = BatchTotal;
                sqlComm.Parameters["@ChequeNo"].Value = "";
                sqlComm.Parameters["@Narration"].Value = strHNarr.Trim();
                sqlComm.Parameters["@ClientID"].Value = ClientID;
                sqlComm.Parameters["@JobID"].Value = JobID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                sqlComm.Parameters["@WIPDrID"].Value = WIPDebitAnalID;
                sqlComm.Parameters["@WIPCrID"].Value = WIPOutlayControlID;
                sqlComm.Parameters["@Units"].Value = 0;
                sqlComm.Parameters["@Rate"].Value = 0; 
                // NetAmount and GrossAmount carry the marked-up figure, as no VAT is added. The
                // Cost columns keep the supplier cost, and FetchLinkedOutlayData returns NetAmount
                // as Amount.
                sqlComm.Parameters["@NetAmount"].Value = dblMarkedUpAmount;
                sqlComm.Parameters["@GrossAmount"].Value = dblMarkedUpAmount;
                // SqlParameterCollection matches names without regard to case, so "@VatCode" finds
                // the "@VATCode" parameter added above.
                sqlComm.Parameters["@VatCode"].Value = "";
                sqlComm.Parameters["@VATRate"].Value = 0;
                sqlComm.Parameters["@VATAmount"].Value = 0;
                sqlComm.Parameters["@Passed"].Value = "Yes";
                sqlComm.Parameters["@HeaderPassed"].Value = "Yes";
                // A positive StaffID marks the outlay Direct; 0 or less marks it Indirect.
                // GenerateRecurringInvoice applies the same rule.
                if (StaffID > 0)
                    sqlComm.Parameters["@ExpenseType"].Value = "Direct";
                else
                    sqlComm.Parameters["@ExpenseType"].Value = "Indirect";
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters["@CostGrossAmount"].Value = Amount;
                sqlComm.Parameters["@CostNetAmount"].Value = Amount;
                sqlComm.Parameters["@CostVATAmount"].Value = 0;
                sqlComm.Parameters["@MarkupPercent"].Value = dblDefaultMarkupPercent;
                sqlComm.Parameters["@MarkupAmount"].Value = dblMarkupAmount;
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
            catch(Exception ex)
            {
                strErrMsg = ex.ToString();
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    if (dtrRead != null)
                        dtrRead.Close();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Loads the RecurringJournal row whose ID equals intID and sets intTranID, which the other
        /// fetches and updates depend on. Returns false with "No Record Found" when no row matches.
        /// Only SqlException is caught here.
        /// </summary>
        public bool FetchData()
        {
            string strSQLComm;
            SqlDataReader dtrRead = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (!boolInTran)
                {
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                }



                strSQLComm = "";
                strSQLComm += "SELECT J.ID, J.TranID, J.DocNo, J.RefNo, J.TranType, J.SupplierID, ";
                strSQLComm += "S.Code SupplierCode, SN.Name SupplierName, J.NominalID, N.Description NomDesc, ";
                strSQLComm += "J.AnalysisID, J.Debit, J.Credit, J.NetAmount, J.VATAmount, ";
                strSQLComm += " J.GrossAmount, J.VATID, J.VATCode, J.VATRate, J.Narration, J.HeaderNarration,";
                strSQLComm += "J.FirstEntry, J.NoOfEntries, J.Frequency, J.LastEntry, ";
                strSQLComm += "J.EntriesPosted, J.PutOnHold ";
                strSQLComm += "FROM RECURRINGJOURNAL J ";
                strSQLComm += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSQLComm += "LEFT OUTER JOIN Name SN ON S.NameID = SN.ID ";
                strSQLComm += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSQLComm += "WHERE J.ID = @ID ";

                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                
                // The connection is opened here only if it is closed. Inside a transaction it is
                // already open, and it stays open afterwards.
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                dtrRead = sqlComm.ExecuteReader();
                if (dtrRead.Read())
                {
                    intID = Convert.ToInt32(dtrRead["ID"]);
                    intTranID = Convert.ToInt32(dtrRead["TranID"]);
                    strInvoiceNo = Convert.ToString(dtrRead["DocNo"]);
                    strRefNo = Convert.ToString(dtrRead["RefNo"]);
                    intSupplierID = Convert.ToInt32(dtrRead["SupplierID"]);
                    strSupplierCode = Convert.ToString(dtrRead["SupplierCode"]);
                    strSupplierName = Convert.ToString(dtrRead["SupplierName"]);
                    intNominalID = Convert.ToInt32(dtrRead["NominalID"]);
                    intAnalysisID = Convert.ToInt32(dtrRead["AnalysisID"]);
                    strNarration = Convert.ToString(dtrRead["Narration"]);
                    strHeaderNarration = Convert.ToString(dtrRead["HeaderNarration"]);
                    dblNetAmount = Convert.ToDouble(dtrRead["NetAmount"]);
                    dblVATAmount = Convert.ToDouble(dtrRead["VATAmount"]);
                    intVATID = Convert.ToInt32(dtrRead["VATID"]);
                    strVATCode = Convert.ToString(dtrRead["VATCode"]);
                    dblVATRate = Convert.ToDouble(dtrRead["VATRate"]);
                    dblGrossAmount = Convert.ToDouble(dtrRead["GrossAmount"]);
                    dtFirstEntryDate = Convert.ToDateTime(dtrRead["FirstEntry"]);
                    intNoOfEntries = Convert.ToInt32(dtrRead["NoOfEntries"]);
                    strFrequency = Convert.ToString(dtrRead["Frequency"]);
                    // A NULL LastEntry or EntriesPosted leaves whatever value the object already
                    // held; it is not reset to the initial value.
                    if (dtrRead["LastEntry"] != System.DBNull.Value)
                        dtLastEntryDate = Convert.ToDateTime(dtrRead["LastEntry"]);
                    if (dtrRead["EntriesPosted"] != System.DBNull.Value)
                        lngEntriesPosted = Convert.ToInt32(dtrRead["EntriesPosted"]);                    
                    strPutOnHold = Convert.ToString(dtrRead["PutOnHold"]);

                    dtrRead.Close();
                    if (!boolInTran)
                    {
                        sqlComm.Dispose();
                        sqlConn.Close();
                    }
                    Cursor.Current = Cursors.Default;
                    return true;
                }
                else
                {
                    dtrRead.Close();
                    if (!boolInTran)
                    {
                        sqlComm.Dispose();
                        sqlConn.Close();
                    }
                    ErrorMsg = "No Record Found";
                    Cursor.Current = Cursors.Default;
                    return false;
                }
            }
            catch (SqlException err)
            {
                ErrorMsg = err.ToString();
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Returns the template's Analysis rows with their VAT details, in the column order defined
        /// below. Returns null on a SQL error.
        /// </summary>
        public DataTable FetchNominalAnalysisData()
        {
            string strSQLComm;
            int intVATContID;
            int intNomOutlay = 0;
            bool boolIsLinked = false;
            SqlDataReader dtrRead = null;
            DataTable dtbTabData = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (!boolInTran)
                {
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                }
                dtbTabData = new DataTable();


                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                // NominalOutlayCont is read from the first Settings row. Without a row it stays 0,
                // and then only LinkedOutlay = "Yes" marks a line as linked.
                strSQLComm = "SELECT NominalOutlayCont FROM Settings ";
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();

                sqlComm.CommandText = strSQLComm;
                dtrRead = sqlComm.ExecuteReader();
                if (dtrRead.Read())
                {
                    intNomOutlay = Convert.ToInt32(dtrRead["NominalOutlayCont"]);
                }
                dtrRead.Close();

                strSQLComm = "SELECT J.ID, J.NominalID, N.Code NominalCode, N.Description NominalDesc,  N.Locked NominalLocked, ";
                strSQLComm += "J.VATID, J.VATCode, J.VATRate,VR.Description,  J.NetAmount, J.VATAmount, ";
                strSQLComm += "J.GrossAmount, J.Narration, J.HeaderNarration, J.VATRefID, RJ.NominalID VATContID, ";
                strSQLComm += "J.CostCentreID, CC.Code CostCentreCode, J.LinkedOutlay ";
                strSQLComm += "FROM RecurringJournal J ";
                strSQLComm += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSQLComm += "LEFT OUTER JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
                // The self-join on VATRefID brings the nominal of the split's VAT row back as
                // VATContID.
                strSQLComm += "LEFT OUTER JOIN RecurringJournal RJ ON J.VATRefID = RJ.ID ";
                strSQLComm += "LEFT OUTER JOIN VATRate VR ON J.VATID = VR.ID ";
                strSQLComm += "WHERE J.TranType = 'Purchase Invoice' AND J.TranSubType = 'Analysis' ";
                strSQLComm += "AND J.TranID = @TranID ";

                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.CommandText = strSQLComm;
                dtrRead = sqlComm.ExecuteReader();
                
                dtbTabData.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("VATRefID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("Net", System.Type.GetType("System.Double"));
                dtbTabData.Columns.Add("VATID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("VATCode", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                dtbTabData.Columns.Add("VATCodeRate", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("VATAmt", System.Type.GetType("System.Double"));
                dtbTabData.Columns.Add("Gross", System.Type.GetType("System.Double"));
                dtbTabData.Columns.Add("VATContID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("NomID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("NomCode", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("NomDesc", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("Narr", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("HeaderNarration", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("IsLinkedOutlay", System.Type.GetType("System.Boolean"));
                dtbTabData.Columns.Add("TempNomID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("Locked", System.Type.GetType("System.String"));

                while (dtrRead.Read())
                {
                    // A split whose VAT row is missing gets VATContID 0.
                    if(dtrRead["VATContID"] == System.DBNull.Value)
                        intVATContID = 0;
                    else
                        intVATContID = Convert.ToInt32(dtrRead["VATContID"]);
                    // A line counts as linked when it is flagged "Yes" or when its nominal is the
                    // Settings outlay-control nominal.
                    if (dtrRead["LinkedOutlay"] != System.DBNull.Value && Convert.ToString(dtrRead["LinkedOutlay"]) == "Yes")
                    {
                        boolIsLinked = true;
                    }
                    else
                    {
                        if (Convert.ToInt32(dtrRead["NominalID"]) == intNomOutlay)
                            boolIsLinked = true;
                        else
                            boolIsLinked = false;
                    }
                    // VATCodeRate is for display. For example, code "S", rate 20 and description
                    // "Standard" give "S 20%   Standard", with three spaces. TempNomID starts out
                    // equal to NomID.
                    dtbTabData.Rows.Add(new object[] { Convert.ToInt32(dtrRead["ID"]), Convert.ToInt32(dtrRead["VATRefID"]), 
                        Convert.ToDouble(dtrRead["NetAmount"]), Convert.ToInt32(dtrRead["VATID"]), Convert.ToString(dtrRead["VATCode"]),
                        Convert.ToDouble(dtrRead["VATRate"]),Convert.ToString(dtrRead["VATCode"])+" "+Convert.ToString(dtrRead["VATRate"])+"%   "+Convert.ToString(dtrRead["Description"]),  
                        Convert.ToDouble(dtrRead["VATAmount"]), Convert.ToDouble(dtrRead["GrossAmount"]),
                        intVATContID, Convert.ToInt32(dtrRead["NominalID"]), Convert.ToString(dtrRead["NominalCode"]),
                        Convert.ToString(dtrRead["NominalDesc"]), Convert.ToInt32(dtrRead["CostCentreID"]),
                        Convert.ToString(dtrRead["CostCentreCode"]), Convert.ToString(dtrRead["Narration"]),dtrRead["HeaderNarration"].ToString(),boolIsLinked,Convert.ToInt32(dtrRead["NominalID"]),Convert.ToString(dtrRead["NominalLocked"]) });
                }
                dtrRead.Close();
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return dtbTabData;
            }
            catch (SqlException err)
            {
                ErrorMsg = err.ToString();
                if (dtrRead != null)
                    dtrRead.Close();
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally
            {
            }
        }


        /// <summary>
        /// JournalID is matched against LinkedOutlayRefID. For a template, pass the
        /// RecurringJournal master ID, as GenerateRecurringInvoice does. Amount is the marked-up
        /// NetAmount.
        /// </summary>
        public DataTable FetchLinkedOutlayData(int JournalID)
        {
            string strSQLComm;
            SqlDataReader dtrRead = null;
            DataTable dtbTabData = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (!boolInTran)
                {
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                }
                dtbTabData = new DataTable();


                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                strSQLComm = "";
                strSQLComm = "SELECT W.ID, W.BatchID, W.StaffID, S.Code StaffCode, S.Name StaffName, ";
                strSQLComm += "W.ClientID, C.Code ClientCode, CN.Name ClientName, W.JobID, J.Code JobCode, ";
                strSQLComm += "J.Name JobName, W.CostCentreID, CC.Code CostCentreCode, W.WIPDrID, WA.Code WIPDrCode, ";
                // DefaultMarkupPercent comes from the debit WIP code. It reflects that code's
                // current setting, not the one in force when the outlay was saved.
                strSQLComm += "WA.Description WIPDrDesc,  W.WIPCrID, W.NetAmount,W.CostNetAmount,W.MarkupPercent,W.MarkupAmount,WA.MarkupPercent as DefaultMarkupPercent,W.Narration as Notes ";
                strSQLComm += "FROM RECURRINGWIP W ";
                strSQLComm += "LEFT OUTER JOIN STAFF S ON W.StaffID = S.ID ";
                strSQLComm += "LEFT OUTER JOIN CLIENT C ON W.ClientID = C.ID ";
                strSQLComm += "LEFT OUTER JOIN Name CN ON C.NameID = CN.ID ";
                strSQLComm += "LEFT OUTER JOIN JOB J ON W.JobID = J.ID ";
                strSQLComm += "LEFT OUTER JOIN CostCentre CC ON W.CostCentreID = CC.ID ";
                strSQLComm += "LEFT OUTER JOIN WIPAnalysis WA ON W.WIPDrID = WA.ID ";
                strSQLComm += "WHERE W.LinkedOutlayRefID = @LinkedOutlayRefID ";

                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = JournalID;

                sqlComm.CommandText = strSQLComm;
                dtrRead = sqlComm.ExecuteReader();

                dtbTabData.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("ClientName", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("JobID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("JobCode", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("JobName", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("StaffID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("StaffCode", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("StaffName", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("WIPID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("WIPCode", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("WIPDesc", System.Type.GetType("System.String"));
                dtbTabData.Columns.Add("WIPOutLayContID", System.Type.GetType("System.Int32"));
                dtbTabData.Columns.Add("Amount", System.Type.GetType("System.Double"));
                dtbTabData.Columns.Add("CostNetAmount", System.Type.GetType("System.Double"));
                dtbTabData.Columns.Add("MarkupPercent", System.Type.GetType("System.Double"));
                dtbTabData.Columns.Add("MarkupAmount", System.Type.GetType("System.Double"));
                dtbTabData.Columns.Add("DefaultMarkupPercent", System.Type.GetType("System.Double"));
                dtbTabData.Columns.Add("Notes", System.Type.GetType("System.String"));

                while (dtrRead.Read())
                {

                    double dblCostNetAmt = 0;
                    double dblMarkupPercent = 0;
                    double dblMarkupAmount = 0;
                    double dblDefaultMarkupPercent=0;

                    // NULL cost and markup values come back as 0. A cost of 0 makes
                    // GenerateRecurringInvoice skip the row.
                    if (!(dtrRead["CostNetAmount"] == System.DBNull.Value))
                        dblCostNetAmt = Convert.ToDouble(dtrRead["CostNetAmount"].ToString());
                if (!(dtrRead["MarkupPercent"] == System.DBNull.Value))
                        dblMarkupPercent = Convert.ToDouble(dtrRead["MarkupPercent"].ToString());
                    if (!(dtrRead["MarkupAmount"] == System.DBNull.Value))
                     dblMarkupAmount = Convert.ToDouble(dtrRead["MarkupAmount"].ToString());
                    if (!(dtrRead["DefaultMarkupPercent"] == System.DBNull.Value))
                        dblDefaultMarkupPercent = Convert.ToDouble(dtrRead["DefaultMarkupPercent"].ToString());
                    
                    dtbTabData.Rows.Add(new object[] { Convert.ToInt32(dtrRead["ID"]), 
                        Convert.ToInt32(dtrRead["ClientID"]), Convert.ToString(dtrRead["ClientCode"]), 
                        Convert.ToString(dtrRead["ClientName"]), Convert.ToInt32(dtrRead["JobID"]), 
                        Convert.ToString(dtrRead["JobCode"]), Convert.ToString(dtrRead["JobName"]), 
                        Convert.ToInt32(dtrRead["CostCentreID"]), Convert.ToString(dtrRead["CostCentreCode"]),
                        Convert.ToInt32(dtrRead["StaffID"]), Convert.ToString(dtrRead["StaffCode"]),
                        Convert.ToString(dtrRead["StaffName"]), Convert.ToInt32(dtrRead["WIPDrID"]),
                        Convert.ToString(dtrRead["WIPDrCode"]), Convert.ToString(dtrRead["WIPDrDesc"]),
                        Convert.ToInt32(dtrRead["WIPCrID"]), Convert.ToDouble(dtrRead["NetAmount"]),
                        dblCostNetAmt,dblMarkupPercent,dblMarkupAmount,dblDefaultMarkupPercent,Convert.ToString(dtrRead["Notes"])  });
                }
                dtrRead.Close();
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return dtbTabData;
            }
            catch (SqlException err)
            {
                ErrorMsg = err.ToString();
                if (dtrRead != null)
                    dtrRead.Close();
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Rewrites the template. It deletes the template's RecurringWIP outlays and all its
        /// Analysis, VAT and Control rows, then updates the master in place. The caller must re-add
        /// the splits and outlays afterwards. Outside a transaction opened with BeginTransaction,
        /// the deletes commit by themselves and only the master remains.
        /// </summary>
        public bool UpdateData()
        {
            string strSQLComm;
            SqlDataReader dtrRead = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {

                if (!boolInTran)
                {
                    if (this.Connection.State == ConnectionState.Open)
                    {
                        this.Connection.Close();
                    }
                    sqlConn.Open();
                    //Start a local transaction
                    sqlTran = sqlConn.BeginTransaction();
                    //Assign transaction object for a pending local transaction
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }                

                // The batch ID is read before the delete, so re-inserted outlays keep their old
                // batch through InsertLinkOutlayData's zero check. If the rows belong to several
                // batches, only the first one the server returns is kept.
                strSQLComm = "SELECT DISTINCT BatchID FROM RecurringWIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQLComm += "TranType = 'Expense' ";
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
                dtrRead = sqlComm.ExecuteReader();
                if (dtrRead.Read())
                    intWIPBatchID = Convert.ToInt32(dtrRead["BatchID"]);
                dtrRead.Close();
                strSQLComm = "DELETE FROM RecurringWIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQLComm += "TranType = 'Expense' ";
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;                
                sqlComm.ExecuteNonQuery();

                // Master Control is not in the list, so it survives. It keeps its ID, and with it
                // the LinkedOutlayRefID link and the record lock key.
                strSQLComm = "DELETE FROM RecurringJournal WHERE TranID = @TranID AND ";
                strSQLComm += "TranType = 'Purchase Invoice' AND TranSubType IN ('Analysis', 'VAT', 'Control')";
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.ExecuteNonQuery();

                
                strSQLComm = "";
                strSQLComm += "UPDATE RecurringJournal SET DocNo = @DocNo, RefNo = @RefNo, ";
                strSQLComm += "SupplierID = @SupplierID, NominalID = @NominalID, ";
                strSQLComm += "AnalysisID = @AnalysisID, Debit = @Debit, Credit = @Credit, ";
                strSQLComm += "NetAmount = @NetAmount, VATAmount = @VATAmount, GrossAmount = @GrossAmount, ";
                strSQLComm += "VATID = @VATID, VATCode = @VATCode, VATRate = @VATRate, ";
                strSQLComm += "Narration = @Narration, HeaderNarration = @HeaderNarration,";
                strSQLComm += "FirstEntry = @FirstEntry, NoOfEntries = @NoOfEntries, Frequency = @Frequency, ";
                strSQLComm += "LastEntry = @LastEntry, EntriesPosted = @EntriesPosted, PutOnHold = @PutOnHold, ";
                strSQLComm += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                // The master is found by ID. The split rows deleted above are found by intTranID,
                // so both fields must belong to the same template.
                strSQLComm += "WHERE ID = @ID ";

                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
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
                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                sqlComm.Parameters["@HeaderNarration"].Value = strHeaderNarration;
                sqlComm.Parameters.Add(new SqlParameter("@FirstEntry", SqlDbType.DateTime));
                if (dtFirstEntryDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@FirstEntry"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@FirstEntry"].Value = dtFirstEntryDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@NoOfEntries", SqlDbType.Int));
                sqlComm.Parameters["@NoOfEntries"].Value = intNoOfEntries;
                sqlComm.Parameters.Add(new SqlParameter("@Frequency", SqlDbType.VarChar));
                sqlComm.Parameters["@Frequency"].Value = strFrequency;
                sqlComm.Parameters.Add(new SqlParameter("@LastEntry", SqlDbType.DateTime));
                if (dtLastEntryDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@LastEntry"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@LastEntry"].Value = dtLastEntryDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@EntriesPosted", SqlDbType.Int));
                sqlComm.Parameters["@EntriesPosted"].Value = lngEntriesPosted;
                sqlComm.Parameters.Add(new SqlParameter("@PutOnHold", SqlDbType.VarChar));
                sqlComm.Parameters["@PutOnHold"].Value = strPutOnHold;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = intUserID;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                sqlComm.ExecuteNonQuery();

				if (!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					this.Connection.Close();
				}
				Cursor.Current = Cursors.Default;
				return true;
            }
            catch(Exception ex)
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
        /// Updates the header fields of the template and its outlays without touching amounts, VAT
        /// or splits.
        /// </summary>
        public bool UpdateHeaderData()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {

                if (!boolInTran)
                {
                    if (this.Connection.State == ConnectionState.Open)
                    {
                        this.Connection.Close();
                    }
                    sqlConn.Open();
                    //Start a local transaction
                    sqlTran = sqlConn.BeginTransaction();
                    //Assign transaction object for a pending local transaction
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                string strSQLComm = "";

                strSQLComm += "UPDATE RecurringJournal SET DocNo = @DocNo, RefNo = @RefNo, ";
                strSQLComm += "SupplierID = @SupplierID, NominalID = @NominalID, Narration = @Narration, HeaderNarration = @HeaderNarration,";
                strSQLComm += "FirstEntry = @FirstEntry, NoOfEntries = @NoOfEntries, Frequency = @Frequency, ";
                strSQLComm += "LastEntry = @LastEntry, EntriesPosted = @EntriesPosted, PutOnHold = @PutOnHold, ";
                strSQLComm += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                // Header fields go to the master and to the per-cost-centre Control rows, which
                // share the header nominal.
                strSQLComm += "WHERE TranType = 'Purchase Invoice' AND TranSubType IN ('Master Control', 'Control') ";
                strSQLComm += "AND TranID = @TranID ";

                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = intNominalID;
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;
                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                sqlComm.Parameters["@HeaderNarration"].Value = strHeaderNarration;
                sqlComm.Parameters.Add(new SqlParameter("@FirstEntry", SqlDbType.DateTime));
                if (dtFirstEntryDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@FirstEntry"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@FirstEntry"].Value = dtFirstEntryDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@NoOfEntries", SqlDbType.Int));
                sqlComm.Parameters["@NoOfEntries"].Value = intNoOfEntries;
                sqlComm.Parameters.Add(new SqlParameter("@Frequency", SqlDbType.VarChar));
                sqlComm.Parameters["@Frequency"].Value = strFrequency;
                sqlComm.Parameters.Add(new SqlParameter("@LastEntry", SqlDbType.DateTime));
                if (dtLastEntryDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@LastEntry"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@LastEntry"].Value = dtLastEntryDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@EntriesPosted", SqlDbType.Int));
                sqlComm.Parameters["@EntriesPosted"].Value = lngEntriesPosted;
                sqlComm.Parameters.Add(new SqlParameter("@PutOnHold", SqlDbType.VarChar));
                sqlComm.Parameters["@PutOnHold"].Value = strPutOnHold;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = intUserID;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();
                strSQLComm = "";
			        strSQLComm += "UPDATE RecurringJournal SET DocNo = @DocNo, RefNo = @RefNo, ";
			        strSQLComm += "SupplierID = @SupplierID, AnalysisID = @AnalysisID, ";
			        strSQLComm += "Narration = @Narration, HeaderNarration= @HeaderNarration, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
			        // Split rows receive the header nominal in AnalysisID, as
			        // InsertNomAnalSplitData writes it.
			        strSQLComm += "WHERE TranType = 'Purchase Invoice' AND TranSubType IN ('Analysis', 'VAT') ";
			        strSQLComm += "AND TranID = @TranID ";

			        sqlComm.CommandText = strSQLComm;
			        sqlComm.Parameters.Clear();
			        sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
			        sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
			        sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
			        sqlComm.Parameters["@RefNo"].Value = strRefNo;
			        sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
			        sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
			        sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
			        sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
			        sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
			        sqlComm.Parameters["@Narration"].Value = strNarration;
			        sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
			        sqlComm.Parameters["@HeaderNarration"].Value = strHeaderNarration;
                    sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
			        sqlComm.Parameters["@LastChangedBy"].Value = intUserID;
			        sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
			        sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
			        sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
			        sqlComm.Parameters["@TranID"].Value = intID;

			        sqlComm.ExecuteNonQuery();



                
                // Only outlays whose Narration equals the current HeaderNarration are restamped.
                // Their PostDate and YrPrefix move to today.
                strSQLComm = "UPDATE RecurringWIP SET YrPrefix = @YrPrefix, PostDate = @PostDate, ";
                strSQLComm += "RefNo = @RefNo, LastChangedBy = @LastChangedBy, ";
                strSQLComm += "LastChangedOn = @LastChangedOn WHERE TranType = 'Expense' AND Narration = @Narration AND ";
                strSQLComm += "LinkedOutlayRefID = @LinkedOutlayRefID ";
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@YrPrefix", SqlDbType.Int));
                sqlComm.Parameters["@YrPrefix"].Value = System.DateTime.Today.Year;
                sqlComm.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                sqlComm.Parameters["@PostDate"].Value = System.DateTime.Today;
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = intUserID;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strHeaderNarration;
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
            catch(Exception ex)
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
        /// Sets the narration of one RecurringWIP row, chosen by intOutlayID.
        /// </summary>
        public bool UpdateLinkOutlayNotes(int intOutlayID,string strNarration)
        {
            try
            {

                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    //Start a local transaction
                    sqlTran = sqlConn.BeginTransaction();
                    //Assign transaction object for a pending local transaction
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }
                string strSQLComm = "Update  RecurringWIP Set Narration=@Narration where ID=@ID ";
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strHeaderNarration;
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
		/// Always runs in its own transaction, whatever boolInTran says. Closing an open connection
		/// first discards any transaction pending on it. Outlays are deleted before the journal
		/// rows, and every purchase-invoice row of intTranID goes. Only SqlException is caught.
		/// </summary>
		public bool DeleteData()
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				sqlComm = new SqlCommand();
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();
				//Start a local transaction
				sqlTran = sqlConn.BeginTransaction();
				//Assign transaction object for a pending local transaction
				sqlComm.Connection = sqlConn;
				sqlComm.Transaction = sqlTran;

                string strSQLComm = "DELETE FROM RecurringWIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQLComm += "TranType = 'Expense' ";
				sqlComm.CommandText = strSQLComm;
				sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
				sqlComm.ExecuteNonQuery();

				strSQLComm = "DELETE FROM RecurringJournal WHERE TranID = @TranID AND ";
				strSQLComm += "TranType = 'Purchase Invoice' ";
				sqlComm.CommandText = strSQLComm;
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
			catch (SqlException err)
			{
				ErrorMsg = err.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}
		/// <summary>
		/// Returns the next number to append to strInvoiceNo, based on posted Journal purchase
		/// invoices, or -1 on a SQL error. Example: with RENT7 and RENT12 posted and InvoiceNo
		/// "RENT", the text from position 5 onward is cast to int, 12 is the highest, and 13 is
		/// returned. With no match it returns 1.
		/// </summary>
		private int GenerateInvoice()
		{
            string strRecNo = "";
			strRecNo = strInvoiceNo;
			string strSQLComm;
			SqlDataReader dtrRead = null;
			try
			{

				if (!boolInTran)
				{
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;


				}

				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				int intStrRecNoLen = 0;
				int intSubRecNo = 0;
				// An empty InvoiceNo makes LEFT(DocNo, 0) match every row, and the substring then
				// starts at position 1. Every purchase invoice whose whole DocNo is numeric then
				// takes part.
				intStrRecNoLen = strInvoiceNo.Length;
				// SUBSTRING is 1-based, so the suffix starts one past the stem length. At most 10
				// characters of it are read.
				intSubRecNo = strInvoiceNo.Length + 1;
				strSQLComm = "";
                // The two lengths are integers formatted into the SQL text. The stem itself is
                // passed as a parameter.
                strSQLComm = "SELECT top 1 CAST(SUBSTRING(DocNo," + intSubRecNo + ",10) AS int) as MaxDocNo FROM Journal ";
                // The match is on the prefix only. Stem "INV" also counts "INV15", written under a
                // stem "INV1", as number 15.
                strSQLComm = strSQLComm + "WHERE LEFT(DocNo," + intStrRecNoLen + ")= @DocNO ";
                strSQLComm += "AND TranType='Purchase Invoice' ";
                // Suffixes that ISNUMERIC rejects are left out, so "RENT12A" does not count.
                strSQLComm = strSQLComm + "AND ISNUMERIC(SUBSTRING(DocNo," + intSubRecNo + ",10))<>0 ";
                strSQLComm = strSQLComm + "Order By CAST(SUBSTRING(DocNo," + intSubRecNo + ",10) AS int) Desc ";
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNO"].Value = strInvoiceNo;
				dtrRead = sqlComm.ExecuteReader();
                int intRecNo = 0;
                if (dtrRead.Read())
                {
                    // DBNull.ToString() is empty, so this length test already sends a NULL result
                    // to 0 before the DBNull check.
                    if (dtrRead["MaxDocNo"].ToString().Trim().Length > 0)
                    {
                        if (dtrRead["MaxDocNo"] != DBNull.Value)
                            intRecNo = Convert.ToInt32(dtrRead["MaxDocNo"].ToString());
                        else
                            intRecNo = 0;
                    }
                    else
                        intRecNo = 0;
                }

				dtrRead.Close();
				if (!boolInTran)
				{
					sqlComm.Dispose();
					sqlConn.Close();
				}
                // With no readable row, intRecNo is still 0 here, so 1 is returned.
                return intRecNo + 1;
			}
			catch (SqlException err)
			{
				ErrorMsg = err.ToString();
				if (dtrRead != null)
					dtrRead.Close();
				if (!boolInTran)
				{
					sqlComm.Dispose();
					sqlConn.Close();
				}
				return -1;
			}
			finally
			{
			}
		}

        public bool GenerateRecurringInvoice(int RecurringInvoiceID, DateTime GenerationDate, int PeriodNo)
		{
            string strSQLComm;
            SqlDataReader dtrRead = null;
            DataTable dtbAnalData;
            DataTable dtbLinkOutlayData;
            int TotRec = 0;
            int intJTranID = 0;
            int intNewTranID = 0;
            int intAnID = 0;
            int intBatNo = 0;
            double dblLinkedTotAmt = 0;
            int intInvoiceSeqNo = 0;
            double Rate = 0;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Closing an open connection rolls back any transaction still pending on it, so no
                // other work may be in progress on this connection when generation starts.
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                sqlConn.Open();
                //Start a local transaction
                sqlTran = sqlConn.BeginTransaction();
                //Assign transaction object for a pending local transaction
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                sqlComm.Transaction = sqlTran;
                // The flag is set before the fetches below. FetchData, FetchLinkedOutlayData,
                // FetchNominalAnalysisData and GenerateInvoice then run on this transaction's
                // command and leave the connection open.
                boolInTran = true;

                intNewTranID = Functions.GetMaxID(sqlComm, "LastPurchaseInvTranNo");                
                intID = RecurringInvoiceID;
                if (!FetchData())
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    this.Connection.Close();
                    Cursor.Current = Cursors.Default;
                    return false;
                }
                dtbLinkOutlayData = FetchLinkedOutlayData(RecurringInvoiceID);
                dtbAnalData = FetchNominalAnalysisData();
                // The sequence number is read from Journal before any of this invoice's rows are
                // inserted. Every row of the posting carries the same stem + number as DocNo.
                intInvoiceSeqNo = GenerateInvoice();
                ////For Purchase Invoice
                strSQLComm = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                strSQLComm += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, ";
                strSQLComm += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                strSQLComm += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
                strSQLComm += "CreatedOn, ConvDebit, ConvCredit, ConvNetAmount,ConvVATAmount, ConvGrossAmount,ConvGrossAmount1) ";
                strSQLComm += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                strSQLComm += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, ";
                strSQLComm += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                strSQLComm += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
                strSQLComm += "@CreatedOn,@ConvDebit, @ConvCredit, @ConvNetAmount,@ConvVATAmount, @ConvGrossAmount,@ConvGrossAmount1) ";
                strSQLComm += "SELECT @@IDENTITY AS ID";

                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Add("@TranID", SqlDbType.Int);
				sqlComm.Parameters["@TranID"].Value = intNewTranID;
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo + Convert.ToString(intInvoiceSeqNo);
                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                sqlComm.Parameters["@DocDate"].Value = GenerationDate;
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters["@TranDate"].Value = GenerationDate;
                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = PeriodNo;
                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters["@TranSubType"].Value = "Master Control";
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
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters["@VATAmount"].Value = dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = dblNetAmount + dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters["@VATID"].Value = intVATID;
                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                sqlComm.Parameters["@VATRefID"].Value = 0;
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters["@VATCode"].Value = strVATCode;
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters["@VATRate"].Value = dblVATRate;
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                // The master row takes the header narration in both narration columns.
                sqlComm.Parameters["@Narration"].Value = strHeaderNarration; 
                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                sqlComm.Parameters["@HeaderNarration"].Value = strHeaderNarration;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlComm.Parameters["@ConvDebit"].Value = 0;
                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                // The master credits the converted net + VAT. Example: net 100, VAT 20, factor
                // 0.85 gives ConvCredit and ConvGrossAmount of 102.00 and ConvNetAmount of 85.00.
                sqlComm.Parameters["@ConvCredit"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
                sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                sqlComm.Parameters["@ConvNetAmount"].Value = Round(dblNetAmount * dblCurrencyFactor, 2);
                sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Float));
                sqlComm.Parameters["@ConvVATAmount"].Value = dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                sqlComm.Parameters["@ConvGrossAmount"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                // ConvGrossAmount1 keeps net + VAT in the invoice's own currency, rounded to 2
                // places but not converted. With the figures above it is 120.00.
                sqlComm.Parameters["@ConvGrossAmount1"].Value = Round((dblNetAmount + dblVATAmount), 2);
                dtrRead = sqlComm.ExecuteReader();
                if (dtrRead.Read())
                    intJTranID = Convert.ToInt32(dtrRead["ID"]);
                dtrRead.Close();

                // When PeriodNo is 9999, no nominal balance is updated, here or in the loop below.
                // The supplier balance is updated regardless.
                if(PeriodNo!=9999)
                    Functions.UpdateNomAnalBalance(sqlComm, intNominalID, dblGrossAmount, 0);
                // Balances use dblGrossAmount as loaded by FetchData, while the Credit column
                // recomputes net + VAT. InsertData and UpdateData always store gross as net + VAT,
                // so the two agree for rows written by this class.
                Functions.UpdateSupplierBalance(sqlComm, intSupplierID, dblGrossAmount);
                dblLinkedTotAmt = 0;

                foreach (DataRow dtrVat in dtbAnalData.Rows)
                {
                    intAnID = 0;
                    // A line with a NULL or zero net is skipped entirely, VAT line included, even
                    // if it carries VAT.
                    if (dtrVat["Net"] != DBNull.Value && Convert.ToDouble(dtrVat["Net"]) != 0)
                    {
                        // The VAT line is written first so that its identity can be stored as
                        // VATRefID on the Analysis line that follows. This mirrors the recurring
                        // rows.
                        strSQLComm = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                        strSQLComm += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                        strSQLComm += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                        strSQLComm += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
                        strSQLComm += "CreatedOn, ConvDebit, ConvCredit, ConvNetAmount,ConvVATAmount, ConvGrossAmount,ConvGrossAmount1) ";
                        strSQLComm += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                        strSQLComm += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                        strSQLComm += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                        strSQLComm += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
                        strSQLComm += "@CreatedOn,@ConvDebit, @ConvCredit, @ConvNetAmount,@ConvVATAmount, @ConvGrossAmount,@ConvGrossAmount1) ";
                        strSQLComm += "SELECT @@IDENTITY AS ID";

                        sqlComm.CommandText = strSQLComm;
                        sqlComm.Parameters.Clear();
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
                        sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                        sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                        sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                        sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                        sqlComm.Parameters["@TranID"].Value = intNewTranID;
                        sqlComm.Parameters["@DocNo"].Value = strInvoiceNo + Convert.ToString(intInvoiceSeqNo);
						// Convert.ToDateTime(null) is DateTime.MinValue. A generation date equal
						// to it is written as NULL on the split rows.
						if (GenerationDate == Convert.ToDateTime(null))
						{
							sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
						}
						else
						{
							sqlComm.Parameters["@DocDate"].Value = GenerationDate;
						}
                        sqlComm.Parameters["@RefNo"].Value = strRefNo;
						if (GenerationDate == Convert.ToDateTime(null))
						{
							sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
						}
						else
						{
							sqlComm.Parameters["@TranDate"].Value = GenerationDate;
						}
                        sqlComm.Parameters["@PeriodNo"].Value = PeriodNo;
                        sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";
                        sqlComm.Parameters["@TranSubType"].Value = "VAT";
                        sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                        // VATContID is the nominal of the recurring VAT row, found through the
                        // self-join on VATRefID. It is 0 when that row is missing.
                        sqlComm.Parameters["@NominalID"].Value = Convert.ToInt32(dtrVat["VATContID"]);
                        sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
                        sqlComm.Parameters["@CostCentreID"].Value = Convert.ToInt32(dtrVat["CostCentreID"]);
                        sqlComm.Parameters["@Debit"].Value = Convert.ToDouble(dtrVat["VATAmt"]);
                        sqlComm.Parameters["@Credit"].Value = 0;
                        sqlComm.Parameters["@NetAmount"].Value = Convert.ToDouble(dtrVat["Net"]);
                        sqlComm.Parameters["@VATAmount"].Value = Convert.ToDouble(dtrVat["VATAmt"]);
                        sqlComm.Parameters["@GrossAmount"].Value = Convert.ToDouble(dtrVat["Net"]) + Convert.ToDouble(dtrVat["VATAmt"]);
                        sqlComm.Parameters["@VATID"].Value = Convert.ToInt32(dtrVat["VATID"]);
                        sqlComm.Parameters["@VATRefID"].Value = 0;
                        sqlComm.Parameters["@VATCode"].Value = Convert.ToString(dtrVat["VATCode"]);
                        sqlComm.Parameters["@VATRate"].Value = Convert.ToString(dtrVat["VATRate"]);
                        sqlComm.Parameters["@Narration"].Value = Convert.ToString(dtrVat["Narr"]);
                        sqlComm.Parameters["@HeaderNarration"].Value = (dtrVat["HeaderNarration"]).ToString();
                        sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                        sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                        sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                        sqlComm.Parameters["@ConvDebit"].Value = Round(Convert.ToDouble(dtrVat["VATAmt"]) * dblCurrencyFactor, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                        sqlComm.Parameters["@ConvCredit"].Value = 0;
                        sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                        sqlComm.Parameters["@ConvNetAmount"].Value = Round(Convert.ToDouble(dtrVat["Net"]) * dblCurrencyFactor, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Float));
                        sqlComm.Parameters["@ConvVATAmount"].Value = Round(Convert.ToDouble(dtrVat["VATAmt"]) * dblCurrencyFactor, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                        sqlComm.Parameters["@ConvGrossAmount"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                        sqlComm.Parameters["@ConvGrossAmount1"].Value = Round((dblNetAmount + dblVATAmount) , 2);

                        dtrRead = sqlComm.ExecuteReader();
                        if (dtrRead.Read())
                            intAnID = Convert.ToInt32(dtrRead["ID"]);
                        dtrRead.Close();

                        if (PeriodNo != 9999)
                            Functions.UpdateNomAnalBalance(sqlComm, Convert.ToInt32(dtrVat["VATContID"]), 0, Convert.ToDouble(dtrVat["VATAmt"]));

                        strSQLComm = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                        strSQLComm += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, LinkedOutlay, ";
                        strSQLComm += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                        strSQLComm += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
                        strSQLComm += "CreatedOn, ConvDebit, ConvCredit, ConvNetAmount,ConvVATAmount, ConvGrossAmount,ConvGrossAmount1) ";
                        strSQLComm += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                        strSQLComm += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, @LinkedOutlay, ";
                        strSQLComm += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                        strSQLComm += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
                        strSQLComm += "@CreatedOn,@ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVATAmount, @ConvGrossAmount,@ConvGrossAmount1) ";

                        sqlComm.CommandText = strSQLComm;
                        sqlComm.Parameters.Clear();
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
                        sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                        sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                        sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                        sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                        sqlComm.Parameters["@TranID"].Value = intNewTranID;
                        sqlComm.Parameters["@DocNo"].Value = strInvoiceNo + Convert.ToString(intInvoiceSeqNo);
						if (GenerationDate == Convert.ToDateTime(null))
						{
							sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
						}
						else
						{
							sqlComm.Parameters["@DocDate"].Value = GenerationDate;
						}
                        sqlComm.Parameters["@RefNo"].Value = strRefNo;
						if (GenerationDate == Convert.ToDateTime(null))
						{
							sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
						}
						else
						{
							sqlComm.Parameters["@TranDate"].Value = GenerationDate;
						}
                        sqlComm.Parameters["@PeriodNo"].Value = PeriodNo;
                        sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";
                        sqlComm.Parameters["@TranSubType"].Value = "Analysis";
                        sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                        sqlComm.Parameters["@NominalID"].Value = Convert.ToInt32(dtrVat["NomID"]);
                        sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
                        sqlComm.Parameters["@CostCentreID"].Value = Convert.ToInt32(dtrVat["CostCentreID"]);
                        // The journal LinkedOutlay flag comes from FetchNominalAnalysisData. That
                        // method also treats a line posted to the Settings outlay-control nominal
                        // as linked, even when the recurring row is not marked "Yes".
                        if (Convert.ToBoolean(dtrVat["IsLinkedOutlay"]))
                        {
                            sqlComm.Parameters["@LinkedOutlay"].Value = "Yes";
                        }
                        else
                        {
                            sqlComm.Parameters["@LinkedOutlay"].Value = "No";
                        }
                        sqlComm.Parameters["@Debit"].Value = Convert.ToDouble(dtrVat["Net"]);
                        sqlComm.Parameters["@Credit"].Value = 0;
                        sqlComm.Parameters["@NetAmount"].Value = Convert.ToDouble(dtrVat["Net"]);
                        sqlComm.Parameters["@VATAmount"].Value = Convert.ToDouble(dtrVat["VATAmt"]);
                        sqlComm.Parameters["@GrossAmount"].Value = Convert.ToDouble(dtrVat["Net"]) + Convert.ToDouble(dtrVat["VATAmt"]);
                        sqlComm.Parameters["@VATID"].Value = Convert.ToInt32(dtrVat["VATID"]);
                        sqlComm.Parameters["@VATRefID"].Value = intAnID;
                        sqlComm.Parameters["@VATCode"].Value = Convert.ToString(dtrVat["VATCode"]);
                        sqlComm.Parameters["@VATRate"].Value = Convert.ToString(dtrVat["VATRate"]);
                        sqlComm.Parameters["@Narration"].Value = Convert.ToString(dtrVat["Narr"]);
                        sqlComm.Parameters["@HeaderNarration"].Value = (dtrVat["HeaderNarration"]).ToString();
                        sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                        sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                        sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                        sqlComm.Parameters["@ConvDebit"].Value = Round(Convert.ToDouble(dtrVat["Net"]) * dblCurrencyFactor, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                        sqlComm.Parameters["@ConvCredit"].Value = 0;
                        sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                        sqlComm.Parameters["@ConvNetAmount"].Value = Round(dblNetAmount * dblCurrencyFactor, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Float));
                        sqlComm.Parameters["@ConvVATAmount"].Value = Round(dblVATAmount * dblCurrencyFactor, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                        sqlComm.Parameters["@ConvGrossAmount"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                        sqlComm.Parameters["@ConvGrossAmount1"].Value = Round((dblNetAmount + dblVATAmount) , 2);

                        sqlComm.ExecuteNonQuery();
                        if (Convert.ToBoolean(dtrVat["IsLinkedOutlay"]))
                            dblLinkedTotAmt += Round(dblNetAmount * dblCurrencyFactor, 2);
                        if (PeriodNo != 9999)
                            Functions.UpdateNomAnalBalance(sqlComm, Convert.ToInt32(dtrVat["NomID"]), 0, Convert.ToDouble(dtrVat["Net"]));

                        // There is at most one Control row per new TranID and cost centre. The
                        // first Analysis line in a cost centre inserts it, and later lines add to
                        // it. Example: lines of 100 + 20 VAT and 50 + 10 VAT in one cost centre
                        // leave one Control row with Credit 180, Net 150 and VAT 30.
                        strSQLComm = "SELECT Count(ID) TotRec FROM Journal ";
                        strSQLComm += "WHERE TranID = @TranID AND TranType = 'Purchase Invoice' ";
                        strSQLComm += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                        sqlComm.CommandText = strSQLComm;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                        sqlComm.Parameters["@TranID"].Value = intNewTranID;
                        sqlComm.Parameters["@CostCentreID"].Value = Convert.ToInt32(dtrVat["CostCentreID"]);
                        dtrRead = sqlComm.ExecuteReader();
                        // COUNT always returns exactly one row. TotRec is therefore refreshed for
                        // each line's cost centre and never carries over from the previous line.
                        if (dtrRead.Read())
                            TotRec = Convert.ToInt32(dtrRead["TotRec"]);
                        dtrRead.Close();

                        if (TotRec > 0)
                        {
                            strSQLComm = "";
                            strSQLComm += "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
                            strSQLComm += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
                            // Only these columns accumulate. ConvNetAmount, ConvVATAmount and the
                            // two converted gross columns keep the values written by the first
                            // insert for that cost centre.
                            strSQLComm += "GrossAmount = GrossAmount + @GrossAmount,ConvDebit=ConvDebit + @ConvDebit,ConvCredit=ConvCredit +@ConvCredit ";
                            strSQLComm += "WHERE TranID = @TranID AND TranType = 'Purchase Invoice' ";
                            strSQLComm += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                            sqlComm.CommandText = strSQLComm;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                            sqlComm.Parameters["@TranID"].Value = intNewTranID;
                            sqlComm.Parameters["@CostCentreID"].Value = Convert.ToInt32(dtrVat["CostCentreID"]);
                            sqlComm.Parameters["@Debit"].Value = 0;
                            sqlComm.Parameters["@Credit"].Value = Convert.ToDouble(dtrVat["Net"]) + Convert.ToDouble(dtrVat["VATAmt"]);
                            sqlComm.Parameters["@NetAmount"].Value = Convert.ToDouble(dtrVat["Net"]);
                            sqlComm.Parameters["@VATAmount"].Value = Convert.ToDouble(dtrVat["VATAmt"]);
                            sqlComm.Parameters["@GrossAmount"].Value = Convert.ToDouble(dtrVat["Net"]) + Convert.ToDouble(dtrVat["VATAmt"]);
                            sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                            sqlComm.Parameters["@ConvDebit"].Value = 0;
                            sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                            sqlComm.Parameters["@ConvCredit"].Value = Round((Convert.ToDouble(dtrVat["Net"]) + Convert.ToDouble(dtrVat["VATAmt"])) * dblCurrencyFactor, 2);
                            sqlComm.ExecuteNonQuery();
                        }
                        else
                        {
                            strSQLComm = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                            strSQLComm += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                            strSQLComm += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                            strSQLComm += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
                            strSQLComm += "CreatedOn, ConvDebit, ConvCredit, ConvNetAmount,ConvVATAmount,ConvGrossAmount,ConvGrossAmount1) ";
                            strSQLComm += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                            strSQLComm += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                            strSQLComm += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                            strSQLComm += "@VATRefID, @VATCode, @VATRate,  @Narration, @HeaderNarration, @CreatedBy, ";
                            strSQLComm += "@CreatedOn,@ConvDebit, @ConvCredit, @ConvNetAmount,@ConvVATAmount, @ConvGrossAmount,@ConvGrossAmount1) ";

                            sqlComm.CommandText = strSQLComm;
                            sqlComm.Parameters.Clear();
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
                            sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));

                            sqlComm.Parameters["@TranID"].Value = intNewTranID;
                            sqlComm.Parameters["@DocNo"].Value = strInvoiceNo + Convert.ToString(intInvoiceSeqNo);
							if (GenerationDate == Convert.ToDateTime(null))
							{
								sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
							}
							else
							{
								sqlComm.Parameters["@DocDate"].Value = GenerationDate;
							}
                            sqlComm.Parameters["@RefNo"].Value = strRefNo;
							if (GenerationDate == Convert.ToDateTime(null))
							{
								sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
							}
							else
							{
								sqlComm.Parameters["@TranDate"].Value = GenerationDate;
							}
                            sqlComm.Parameters["@PeriodNo"].Value = PeriodNo;
                            sqlComm.Parameters["@TranType"].Value = "Purchase Invoice";
                            sqlComm.Parameters["@TranSubType"].Value = "Control";
                            sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                            sqlComm.Parameters["@NominalID"].Value = intNominalID;
                            sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
                            sqlComm.Parameters["@CostCentreID"].Value = Convert.ToInt32(dtrVat["CostCentreID"]);
                            sqlComm.Parameters["@Debit"].Value = 0;
                            sqlComm.Parameters["@Credit"].Value = Convert.ToDouble(dtrVat["Net"]) + Convert.ToDouble(dtrVat["VATAmt"]);
                            sqlComm.Parameters["@NetAmount"].Value = Convert.ToDouble(dtrVat["Net"]);
                            sqlComm.Parameters["@VATAmount"].Value = Convert.ToDouble(dtrVat["VATAmt"]);
                            sqlComm.Parameters["@GrossAmount"].Value = Convert.ToDouble(dtrVat["Net"]) + Convert.ToDouble(dtrVat["VATAmt"]);
                            sqlComm.Parameters["@VATID"].Value = 0;
                            sqlComm.Parameters["@VATRefID"].Value = 0;
                            sqlComm.Parameters["@VATCode"].Value = 0;
                            sqlComm.Parameters["@VATRate"].Value = 0;
                            sqlComm.Parameters["@Narration"].Value = strHeaderNarration;
                            sqlComm.Parameters["@HeaderNarration"].Value = strHeaderNarration;
                            sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                            sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                            sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                            sqlComm.Parameters["@ConvDebit"].Value = 0;
                            sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                            sqlComm.Parameters["@ConvCredit"].Value = Round((Convert.ToDouble(dtrVat["Net"]) + Convert.ToDouble(dtrVat["VATAmt"])) * dblCurrencyFactor, 2);
                            sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                            sqlComm.Parameters["@ConvNetAmount"].Value = Round(dblNetAmount  * dblCurrencyFactor, 2);
                            sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Float));
                            sqlComm.Parameters["@ConvVATAmount"].Value = Round(dblVATAmount * dblCurrencyFactor, 2);
                            sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                            sqlComm.Parameters["@ConvGrossAmount"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
                            sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                            sqlComm.Parameters["@ConvGrossAmount1"].Value = Round((dblNetAmount + dblVATAmount), 2);

                            sqlComm.ExecuteNonQuery();
                        }
                    }
                }

                // if voucher is linked outlay
                if (dtbLinkOutlayData.Rows.Count > 0)
                {
                    DataRow dtrLink;
                    dtrLink=dtbLinkOutlayData.Rows[0];
                    // One batch number serves every outlay row posted by this generation. It is
                    // one past what GetMaxBatchNumber returns for expenses, using the first row's
                    // StaffID and the generation year.
                    intBatNo = Functions.GetMaxBatchNumber(sqlComm, "Expense", Convert.ToInt32(dtrLink["StaffID"]), GenerationDate.Year) + 1;
                }
                Rate = 0;
                foreach (DataRow dtrLink in dtbLinkOutlayData.Rows)
                {
                    Rate = 0;
                    // A row whose CostNetAmount is NULL or zero posts nothing.
                    if (dtrLink["CostNetAmount"] != System.DBNull.Value && Convert.ToDouble(dtrLink["CostNetAmount"]) != 0)
                    {
                        // The rate is the debit WIP code's current DefaultMarkupPercent, as
                        // returned by FetchLinkedOutlayData. The MarkupPercent stored on the
                        // recurring outlay is not used. A NULL rate means no markup.
                        if (!(dtrLink["DefaultMarkupPercent"] == System.DBNull.Value))
                            Rate = Convert.ToDouble(dtrLink["DefaultMarkupPercent"].ToString());
                        double dblMarkedUpAmount = 0;
                        double dblMarkupAmount = 0;
                        double dblCostAmt = 0;
                        // Every row converts its stored cost with the currency factor and rounds to 2
                        // places. For example, 80 at a factor of 1.1 gives 88.00.
                        dblCostAmt = Round((Convert.ToDouble(dtrLink["CostNetAmount"]) * dblCurrencyFactor), 2);
                        // Markup is applied on cost. A cost of 200 at 12.5 gives 200 + 25 =
                        // 225. That 225 becomes NetAmount and GrossAmount, and the 25 goes to
                        // MarkupAmount.
                        dblMarkedUpAmount = dblCostAmt + ((dblCostAmt * Rate) * 0.01);
                        dblMarkupAmount = dblMarkedUpAmount - dblCostAmt;
                        strSQLComm = "INSERT INTO WIP (TranType, TranSubType, BatchID, BatchNo, YrPrefix, StaffID, ";
                        strSQLComm += "PostDate, RefNo, BatchTotal, CheckTotal, ChequeNo, Narration, ";
                        strSQLComm += "TranDate, ClientID, JobID, CostCentreID, WIPDrID, WIPCrID, Units, Rate,  ";
                        strSQLComm += "NetAmount, GrossAmount, VATCode, VATRate, VATAmount, Passed, HeaderPassed, ";
                        strSQLComm += "ExpenseType, LinkedOutlayRefID, CreatedBy, CreatedOn,CostNetAmount,CostGrossAmount,CostVATAmount,MarkupPercent,MarkupAmount) ";
                        strSQLComm += "VALUES (@TranType, @TranSubType, @BatchID, @BatchNo, @YrPrefix, @StaffID, ";
                        strSQLComm += "@PostDate, @RefNo, @BatchTotal, @CheckTotal, @ChequeNo, @Narration, ";
                        strSQLComm += "@TranDate, @ClientID, @JobID, @CostCentreID, @WIPDrID, @WIPCrID, @Units, @Rate, ";
                        strSQLComm += "@NetAmount, @GrossAmount, @VATCode, @VATRate, @VATAmount, @Passed,@HeaderPassed, ";
                        strSQLComm += "@ExpenseType, @LinkedOutlayRefID, @CreatedBy, @CreatedOn,@CostNetAmount,@CostGrossAmount,@CostVATAmount,@MarkupPercent,@MarkupAmount) ";

                        sqlComm.CommandText = strSQLComm;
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
                        sqlComm.Parameters.Add(new SqlParameter("@CostGrossAmount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@CostNetAmount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@CostVATAmount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@MarkupPercent", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@MarkupAmount", SqlDbType.Float));

                        sqlComm.Parameters["@TranType"].Value = "Expense";
                        sqlComm.Parameters["@TranSubType"].Value = "Linked";
                        sqlComm.Parameters["@BatchID"].Value = intBatNo;
                        sqlComm.Parameters["@BatchNo"].Value = "Linked Outlay Batch No. " + intBatNo.ToString();
                        sqlComm.Parameters["@YrPrefix"].Value = GenerationDate.Year;
                        sqlComm.Parameters["@StaffID"].Value = Convert.ToInt32(dtrLink["StaffID"]);
                        sqlComm.Parameters["@PostDate"].Value = GenerationDate;
                        sqlComm.Parameters["@RefNo"].Value = strRefNo;
                        // BatchTotal and CheckTotal carry the whole invoice net + VAT on every
                        // outlay row, not the row's own amount.
                        sqlComm.Parameters["@BatchTotal"].Value = dblNetAmount + dblVATAmount;
                        sqlComm.Parameters["@CheckTotal"].Value = dblNetAmount + dblVATAmount;
                        sqlComm.Parameters["@ChequeNo"].Value = "";
                        sqlComm.Parameters["@Narration"].Value = Convert.ToString(dtrLink["Notes"]).Trim();
                        sqlComm.Parameters["@TranDate"].Value = GenerationDate;
                        sqlComm.Parameters["@ClientID"].Value = Convert.ToInt32(dtrLink["ClientID"]);
                        sqlComm.Parameters["@JobID"].Value = Convert.ToInt32(dtrLink["JobID"]);
                        sqlComm.Parameters["@CostCentreID"].Value = Convert.ToInt32(dtrLink["CostCentreID"]);
                        sqlComm.Parameters["@WIPDrID"].Value = Convert.ToInt32(dtrLink["WIPID"]);
                        sqlComm.Parameters["@WIPCrID"].Value = Convert.ToInt32(dtrLink["WIPOutLayContID"]);
                        sqlComm.Parameters["@Units"].Value = 0;
                        sqlComm.Parameters["@Rate"].Value = 0;
                        sqlComm.Parameters["@NetAmount"].Value = dblMarkedUpAmount;
                        sqlComm.Parameters["@GrossAmount"].Value = dblMarkedUpAmount;
                        sqlComm.Parameters["@VatCode"].Value = "";
                        sqlComm.Parameters["@VATRate"].Value = 0;
                        sqlComm.Parameters["@VATAmount"].Value = 0;
                        sqlComm.Parameters["@Passed"].Value = "Yes";
                        sqlComm.Parameters["@HeaderPassed"].Value = "Yes";
                        if (Convert.ToInt32(dtrLink["StaffID"]) > 0)
                            sqlComm.Parameters["@ExpenseType"].Value = "Direct";
                        else
                            sqlComm.Parameters["@ExpenseType"].Value = "Indirect";
                        // Posted WIP rows point at the Journal Master Control row inserted
                        // above (intJTranID). RecurringWIP rows point instead at the
                        // RecurringJournal master row's ID.
                        sqlComm.Parameters["@LinkedOutlayRefID"].Value = intJTranID;
                        sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                        sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                        sqlComm.Parameters["@CostGrossAmount"].Value = dblCostAmt;
                        sqlComm.Parameters["@CostNetAmount"].Value = dblCostAmt;
                        sqlComm.Parameters["@CostVATAmount"].Value = 0;
                        sqlComm.Parameters["@MarkupPercent"].Value = Rate;
                        sqlComm.Parameters["@MarkupAmount"].Value = dblMarkupAmount;
                        sqlComm.ExecuteNonQuery();
                                                    
                        // Client and job WIP balances grow by the marked-up amount, not by the
                        // cost.
                        Functions.UpdateClientWIPBalance(sqlComm, Convert.ToInt32(dtrLink["ClientID"]), dblMarkedUpAmount);
                        Functions.UpdateJobWIPBalance(sqlComm, Convert.ToInt32(dtrLink["JobID"]), dblMarkedUpAmount);
                        // The debit WIP code and the outlay control receive the same amount,
                        // in opposite argument positions of UpdateWIPAnalBalance.
                        Functions.UpdateWIPAnalBalance(sqlComm, Convert.ToInt32(dtrLink["WIPID"]), 0, dblMarkedUpAmount);
                        Functions.UpdateWIPAnalBalance(sqlComm, Convert.ToInt32(dtrLink["WIPOutLayContID"]), dblMarkedUpAmount, 0);
                    }
                }

                sqlComm.Parameters.Clear();
                // Every RecurringJournal row of the template gets the new LastEntry, not only the
                // master. EntriesPosted + 1 stays NULL on rows where that column is NULL; split
                // rows never set EntriesPosted.
                strSQLComm = "UPDATE RecurringJournal SET LastEntry = @LastEntry, EntriesPosted = EntriesPosted + 1 ";
                strSQLComm += "WHERE TranID = @TranID AND TranType = 'Purchase Invoice' ";
                sqlComm.CommandText = strSQLComm;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@LastEntry", SqlDbType.DateTime));
                sqlComm.Parameters["@LastEntry"].Value = GenerationDate;
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.ExecuteNonQuery();

                // The commit comes after all journal, WIP and template writes made on this
                // command, so a failure at any step rolls back the whole posting.
                sqlTran.Commit();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception ex)
            {
                strErrMsg = ex.ToString();
                sqlTran.Rollback();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
                boolInTran = false;
            }
        }
        private double GetConvNetAmount(int intTranID)
        {
            if (!(intTranID > 0))
            {
                return 0;
            }

            string strSQLComm = "";
            strSQLComm = "Select Sum(ConvNetAmount) as ConvNetAmount from Journal where TranType='Purchase Invoice' and TranSubType='Analysis' and TranID=@TranID and LinkedOutlay='Yes' ";

            SqlConnection objDbConn = new SqlConnection(this.Connection.ConnectionString);
            objDbConn.Open();
            objDbConn.Close();

            SqlCommand objComm = new SqlCommand();
            objComm.CommandText = strSQLComm;
            objComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
            objComm.Parameters["@TranID"].Value = intTranID;
            objComm.Connection = objDbConn;
            objDbConn.Open();

            SqlDataReader dtrRead = null;

            dtrRead = objComm.ExecuteReader();
            double dblConvNetAmount = 0;
            while (dtrRead.Read())
            {
                try
                { dblConvNetAmount = Convert.ToDouble(dtrRead["ConvNetAmount"]); }
                catch
                { dblConvNetAmount = 0; }
            }

            dtrRead.Close();
            objDbConn.Close();
            objDbConn.Dispose();
            objComm.Dispose();

            return dblConvNetAmount;
        }
        /// <summary>
        /// Rounds to intDigit decimal places, with halves going up toward positive infinity. The
        /// scaled value goes through a string first. In double, 2.345 * 100 is 234.49999999999997;
        /// as a string it becomes 234.5, which rounds to 235, giving 2.35. Negative halves move
        /// toward zero: -2.345 gives -2.34, while -2.346 gives -2.35.
        /// </summary>
        private double Round(double dblVal, int intDigit)
        {
            double dblNumber = Convert.ToDouble(Convert.ToString(dblVal * (Math.Pow(10, intDigit))));
            // The sign is taken off and put back after Floor(x + 0.5). For -234.5: Sign is -1,
            // Floor(-234.0) is -234, Abs gives 234, and the result is -234.
            dblNumber = Math.Sign(dblNumber) * Math.Abs(Math.Floor(dblNumber + .5));
            return dblNumber / (Math.Pow(10, intDigit));
        }

        /// <summary>
        /// Takes the template lock, then the supplier lock. If the supplier lock fails, the
        /// template lock is released, so the caller ends up holding both or neither. An ID or
        /// SupplierID of 0 or less skips that lock, so an unsaved template locks only its supplier.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool BlnRetVar;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = UserID;
                if (intID >0)
                {
                    try
                    {
                        objLock.LockCode = "RI";
                        objLock.LockUNO = ID;
                        BlnRetVar = objLock.Insertlock();
                        if (!BlnRetVar)
                        {
                            // ErrorMsg is the lock object's message with the locked item named at
                            // the end.
                            ErrorMsg = objLock.ErrorMsg + "this Recurring Purchase Invoice";
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                if (SupplierID > 0)
                {
                    try
                    {
                        objLock.LockCode = "SA";
                        objLock.LockUNO = SupplierID;
                        BlnRetVar = objLock.Insertlock();
                        if (!BlnRetVar)
                        {
                            if (intID > 0)
                            {
                                objLock.LockCode = "RI";
                                objLock.LockUNO = ID;
                                objLock.Releaselock();
                            }
                            ErrorMsg = objLock.ErrorMsg + "this supplier";
                            return false;
                        }
                    }
                    catch
                    {
                        if (intID > 0)
                        {
                            objLock.LockCode = "RI";
                            objLock.LockUNO = ID;
                            objLock.Releaselock();
                        }
                        return false;
                    }
                }
                return true;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
                return false;
            }
        }

        /// <summary>
        /// Releases the locks in the order they were taken. If the template release fails, the
        /// method returns before the supplier lock is released.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool BlnRetVar;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = UserID;
                try
                {
                    objLock.LockCode = "RI";
                    objLock.LockUNO = ID;
                    BlnRetVar = objLock.Releaselock();
                    if (!BlnRetVar)
                    {
                        ErrorMsg = objLock.ErrorMsg + "this Recurring Purchase Invoice";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                if (SupplierID > 0)
                {
                    try
                    {
                        objLock.LockCode = "SA";
                        objLock.LockUNO = SupplierID;
                        BlnRetVar = objLock.Releaselock();
                        if (!BlnRetVar)
                        {
                            ErrorMsg = objLock.ErrorMsg + "this supplier";
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();

                return false;
            }
        }
		// Public properties
		public int ID
		{
            get { return intID; }
            set { intID = value; }
		}
		
		public int TranID
		{
			get { return intTranID; }
			set{intTranID = value;}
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
        /// <summary>
        /// Setting this changes nothing that InsertData or UpdateData store, since they write net +
        /// VAT. GenerateRecurringInvoice uses the value loaded by FetchData for the supplier and
        /// nominal balances.
        /// </summary>
        public double GrossAmount
        {
            get { return dblGrossAmount; }
            set { dblGrossAmount = value; }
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
		public string Narration
		{
			get { return strNarration; }
			set { strNarration = value; }
		}
		public string HeaderNarration
		{
			get { return strHeaderNarration; }
			set { strHeaderNarration = value; }
		}
		public DateTime FirstEntryDate
		{
			get { return dtFirstEntryDate; }
			set { dtFirstEntryDate = value; }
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
		public DateTime LastEntryDate
		{
			get { return dtLastEntryDate; }
			set { dtLastEntryDate = value; }
		}
		public long EntriesPosted
		{
			get { return lngEntriesPosted; }
			set { lngEntriesPosted = value; }
		}
		public string PutOnHold
		{
			get { return strPutOnHold; }
			set { strPutOnHold = value; }
		}	
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }

        // Public property representing ADO.NET connection
		public SqlConnection Connection
		{
			// Must be set before any data method is called. The object opens and closes this
			// connection itself.
			get { return sqlConn; }
			set 
			{
                sqlConn = value; 
			}
		}
        public string ErrorMsg
        {
            get { return strErrMsg; } 
            set { strErrMsg = value; }
        }
        /// <summary>
        /// A zero or negative factor is stored as 1, so amounts convert at par. Initialize writes
        /// the field directly, not through this setter. Until this property is set, every amount
        /// that GenerateRecurringInvoice multiplies by the factor comes out as 0.
        /// </summary>
        public double CurrencyFactor
        {
            get { return dblCurrencyFactor; }
            set {
                if (value > 0)
                    dblCurrencyFactor = value;
                else
                    dblCurrencyFactor = 1;
                }
        }
	}
}

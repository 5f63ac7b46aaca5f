/*
 * Records purchase credit notes as groups of Journal rows that share one TranID. Each note has one
 * Master Control row. Each split line adds a VAT row and an Analysis row, and its amounts are
 * added into a Control row kept per cost centre. Optional WIP Expense rows link the note to
 * clients and jobs, and Allocation rows match the note against the supplier's open documents.
 * InsertData must run first (or ID and TranID must be set or loaded by FetchData), because every
 * later insert, update, reversal and lock uses intID and intTranID. All write methods share one
 * connection, command and transaction held in fields; after BeginTransaction they join the
 * caller's transaction, and otherwise each opens, commits and closes its own.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
namespace VelroZo
{
	/// <summary>
	/// Summary description for PurchaseCreditNote.
	/// </summary>
	public class PurchaseCreditNote
	{
		/// <summary>
		/// When true, InsertAllocation subtracts the allocated amount from the matched document's
		/// Master Control and Control rows instead of adding it, while this note's own rows are
		/// still increased. It is a public field that Initialize never resets, so it keeps its
		/// value for every later allocation made through the same instance until the caller changes
		/// it.
		/// </summary>
		public bool boolNegativePayment = false;
		private int intID;
		/// <summary>
		/// Batch number shared by the WIP linked-outlay rows of one note. InsertData resets it to
		/// 0, so the first InsertLinkOutlayData call draws a new number and later calls reuse it.
		/// UpdateData reloads the existing batch, so outlays inserted again after an edit stay in
		/// their old batch.
		/// </summary>
		private int intWIPBatchID;
		/// <summary>
		/// Transaction number shared by every Journal row of this note. Queries that gather the
		/// VAT, Analysis and Control rows, and the deletes in UpdateData and DeleteData, all filter
		/// on it together with the TranType text Purchase Credit Note.
		/// </summary>
		private int intTranID;
		/// <summary>
		/// DateTime.MinValue, which is what Convert.ToDateTime(null) returns, marks an unset date.
		/// The Journal writes send DBNull for DocDate and TranDate in that case, but the WIP writes
		/// pass the value through unchanged.
		/// </summary>
		private DateTime dtTranDate;
		/// <summary>
		/// Period 9999 is shown as Future Period by the fetch methods. For that period the nominal
		/// balance updates are skipped, while supplier balance updates still run.
		/// </summary>
		private int intPeriodNo;
		private string strPeriodDesc;
		private string strInvoiceNo;
		private string strRefNo;
		private int intSupplierID;
		private string strSupplierCode;
		private string strSupplierName;
		private int intNominalID;
		private int intAnalysisID;
		private string strNarration;
		private double dblNetAmount;
		private double dblVATAmount;
		/// <summary>
		/// The Journal rows compute gross themselves as NetAmount plus VATAmount, but InsertData
		/// and UpdateData post this field to the nominal and supplier balances. The two figures
		/// agree only when the caller sets GrossAmount to net plus VAT.
		/// </summary>
		private double dblGrossAmount;
		private int intVATID;
		private string strVATCode;
		private double dblVATRate;
		private double dblAllocAmount;
		/// <summary>
		/// Multiplier used by RecalculateConvertedAmount for every Conv column. The CurrencyFactor
		/// setter turns zero or negative input into 1, but the field starts at 0, so converted
		/// amounts come out as zero until the property has been assigned.
		/// </summary>
		private double dblCurrencyFactor=0;

		/// <summary>
		/// Supplied by the caller through Connection. Every database method opens and closes it
		/// itself; most write methods first close an already open connection and then reopen it.
		/// </summary>
		private SqlConnection sqlConn;
		/// <summary>
		/// Replaced by whichever method starts work, including the fetch methods, which build their
		/// own command without a transaction. Only one operation should therefore run on an
		/// instance at a time.
		/// </summary>
		private SqlCommand sqlComm;
		private SqlTransaction sqlTran;
		/// <summary>
		/// True between BeginTransaction and CommitTransaction or RollbackTransaction. While it is
		/// set, the insert, update and reverse methods reuse sqlComm and sqlTran and leave commit,
		/// rollback and closing to the caller. DeleteData sets it for its own duration so that
		/// ReverseAllocation joins its transaction.
		/// </summary>
		private bool boolInTran;
		private int intUserID;
		private string strErrMsg;
		/// <summary>
		/// Gates every call into Functions that adjusts nominal, supplier, client, job or WIP
		/// analysis balances. When it is false, only the Journal, WIP and Allocation rows are
		/// written and no balance moves.
		/// </summary>
		private bool boolRelateUser;
		/// <summary>
		/// Set to C or L by FetchData from the row's YearFlag; FetchGridData treats C as current
		/// year and anything else as previous year. InsertNomAnalSplitData and InsertLinkOutlayData
		/// take a parameter with the same name that hides this field, so the written YearFlag comes
		/// from the caller's argument.
		/// </summary>
		private string strYearFlag;

        /// <summary>
        /// Stored unchanged in the ConversionRate column of every Journal row this class writes or
        /// updates. Unlike CurrencyFactor, it takes part in no calculation here.
        /// </summary>
        private double dblConversionRate;

		#region Class Constructors
		public PurchaseCreditNote()
		{
			// Gives every field a defined starting value. Connection still has to be assigned
			// before any database method is called, because sqlConn starts as null.
			Initialize();
		}
		#endregion

		#region Class Functions
		// Initialise
		private void Initialize()
		{
			intID = 0;
			intWIPBatchID = 0;
			intTranID = 0;
			// Convert.ToDateTime(null) yields DateTime.MinValue, which is the sentinel every
			// Journal write compares against before choosing DBNull.
			dtTranDate = Convert.ToDateTime(null);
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
			dblAllocAmount = 0;
			dblCurrencyFactor=0;

			sqlConn = null;
			sqlComm = null;
			boolInTran = false;
			intUserID = 0;
			strErrMsg = "";
			boolRelateUser = false;
			strYearFlag = "";
            dblConversionRate = 0;
		}

		// Begin a transaction
		public bool BeginTransaction()
		{
			try
			{
				// An already open connection is closed and then reopened before the transaction
				// starts. The command created here is reused by every later write until
				// CommitTransaction or RollbackTransaction disposes it.
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();
				sqlTran = sqlConn.BeginTransaction();
				sqlComm = new SqlCommand();
				sqlComm.Connection = this.Connection;
				sqlComm.Transaction = sqlTran;
				boolInTran = true;
				return true;	
			}
			catch(Exception e)
			{
				// On failure the method returns false with the full exception text in ErrorMsg.
				// boolInTran stays false, so later calls still run in transactions of their own.
				ErrorMsg = e.ToString();
				return false;
			}
		}

		// Commit any pending transaction
		public void CommitTransaction()
		{
			try
			{
				// Commits, disposes the shared command and closes the connection. Errors are
				// recorded only in ErrorMsg, and if Commit throws, boolInTran is left true.
				sqlTran.Commit();
				sqlComm.Dispose();
				this.Connection.Close();
				boolInTran = false;
			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString();
			}
		}

		// Rollback any pending transaction
		public void RollbackTransaction()
		{
			try
			{
				// Mirrors CommitTransaction but undoes every write made since BeginTransaction. A
				// failure leaves the error text in ErrorMsg and boolInTran still true.
				sqlTran.Rollback();
				sqlComm.Dispose();
				this.Connection.Close();
				boolInTran = false;
			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString();
			}
		}

		// Insert record
		public bool InsertData()
		{
			string SqlStr;
			SqlDataReader sqlRdr=null;

			// The wait cursor covers the whole insert, and both the success path and the failure
			// path restore the default cursor before returning.
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// A private transaction is opened only when the caller has not begun one. The same
				// test at the end of the method decides whether this method commits or leaves that
				// to the caller.
				if (!boolInTran)
				{
					if (sqlConn.State == ConnectionState.Open)
					{
						sqlConn.Close();
					}
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}
				// Get a new Tran ID from the LastID table
				intTranID = Functions.GetMaxID(sqlComm, "LastPurchaseCrnTranNo");
				// Resetting the batch makes the first InsertLinkOutlayData call for this new note
				// draw a fresh batch number, rather than reusing one left from an earlier note
				// handled by the same instance.
				intWIPBatchID = 0;

				// Insert record into Journal for Master Control
				SqlStr = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
				SqlStr += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, ";
				SqlStr += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
				SqlStr += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
				SqlStr += "CreatedOn) ";
				SqlStr += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
				SqlStr += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, ";
				SqlStr += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
				SqlStr += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
				SqlStr += "@CreatedOn) ";
				// The trailing SELECT @@IDENTITY returns the new row's identity in the same batch.
				// That is why ExecuteReader is used instead of ExecuteNonQuery; the value read
				// becomes intID.
				SqlStr += "SELECT @@IDENTITY AS ID";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
				// An unset date is sent as DBNull. DocDate and TranDate always receive the same
				// value, because both come from dtTranDate.
				if (dtTranDate == Convert.ToDateTime(null))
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
				if (dtTranDate == Convert.ToDateTime(null))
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
                // The TranType text and the TranSubType Master Control are the keys that
                // FetchGridData, IsPurchaseCreditNoteDuplicate, UpdateHeaderData and
                // RecalculateConvertedAmount filter on. Changing either value would hide the row
                // from those methods.
                sqlComm.Parameters["@TranType"].Value = "Purchase Credit Note";
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters["@TranSubType"].Value = "Master Control";
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = intNominalID;
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                // The Master Control row carries the whole note on the debit side. For example,
                // net 100 and VAT 20 give Debit 120 and Credit 0. The VAT and Analysis rows
                // written per line later carry the matching credits.
                sqlComm.Parameters["@Debit"].Value = dblNetAmount+dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                sqlComm.Parameters["@Credit"].Value = 0;
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters["@VATAmount"].Value = dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = dblNetAmount + dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters["@VATID"].Value = intVATID;
                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                // Only Analysis rows point at a VAT row through VATRefID, so the master row stores
                // 0 here.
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
                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
				sqlRdr = sqlComm.ExecuteReader();
				
				// Returns 0 for intID if the identity row is not read. Every later method keyed on
				// ID depends on this value.
				if (sqlRdr.Read()) intID = Convert.ToInt32(sqlRdr["ID"]);
				
				sqlRdr.Close();
				// The balance postings use dblGrossAmount rather than net plus VAT, and they run
				// on the same command, so they commit or roll back together with the row. For
				// period 9999 only the nominal update is skipped. A gross of 120 reduces the
				// supplier balance by 120 in every period.
				if (boolRelateUser)		// Relate User module
				{
					if(!(intPeriodNo == 9999))
						Functions.UpdateNomAnalBalance(sqlComm, intNominalID, 0, dblGrossAmount);
					Functions.UpdateSupplierBalance(sqlComm, intSupplierID, -1 * dblGrossAmount);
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
			catch(Exception e)
			{
				// The error text is kept in ErrorMsg. A private transaction is rolled back and its
				// reader closed here; inside a caller's transaction, rolling back is left to the
				// caller.
				strErrMsg = e.ToString();
				if (!boolInTran)
				{
					sqlTran.Rollback();
					if (sqlRdr != null) sqlRdr.Close();
					sqlComm.Dispose();
					sqlConn.Close();
				}
				
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		// Insert Nominal Analysis split record
		public bool InsertNomAnalSplitData(double SplitNetAmount, double SplitVATAmount, 
			int VATID, string VATCode, double VATRate, int AnalysisID, int CostCentreID, int VATControlID, 
			string Notes, string IsLinkedOutlay, string strYearFlag)
		{
			// Writes one split line of a saved note: a VAT row, an Analysis row, and the line's
			// share of the Control row for its cost centre. It relies on intTranID, intNominalID,
			// the supplier and the dates already set by InsertData or FetchData. The strYearFlag
			// parameter, not the field, supplies YearFlag.
			string SqlStr;
			// Holds the identity of the VAT row written first. The Analysis row stores it as
			// VATRefID, so the two rows of one line stay linked; FetchNominalAnalysisData reads
			// this link back.
			int intVATRefID=0;
			// Counts the existing Control rows for this note and cost centre. Zero means a new
			// Control row has to be inserted.
			int PurchCrnCtlRecords=0;
			SqlDataReader sqlRdr=null;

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
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}
				// Insert record into Journal for VAT
				SqlStr = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
				SqlStr += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
				SqlStr += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
				SqlStr += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
				SqlStr += "CreatedOn,YearFlag) ";
				SqlStr += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
				SqlStr += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
				SqlStr += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
				SqlStr += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
				SqlStr += "@CreatedOn,@YearFlag) ";
				SqlStr += "SELECT @@IDENTITY AS ID";
				sqlComm.CommandText = SqlStr;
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
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
				sqlComm.Parameters["@TranID"].Value = intTranID;
				sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@DocDate"].Value = dtTranDate;
				}
				sqlComm.Parameters["@RefNo"].Value = strRefNo;
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@TranDate"].Value = dtTranDate;
				}
				sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;
				sqlComm.Parameters["@TranType"].Value = "Purchase Credit Note";
				// The VAT row posts to the VAT control nominal, with the line's VAT as a credit
				// and the header nominal kept in AnalysisID. For example, net 100 and VAT 20 give
				// Credit 20, NetAmount 100 and GrossAmount 120.
				sqlComm.Parameters["@TranSubType"].Value = "VAT";
				sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
				sqlComm.Parameters["@NominalID"].Value = VATControlID;
				sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
				sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
				sqlComm.Parameters["@Debit"].Value = 0;
				sqlComm.Parameters["@Credit"].Value = SplitVATAmount;
				sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
				sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
				sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
				sqlComm.Parameters["@VATID"].Value = VATID;
				sqlComm.Parameters["@VATRefID"].Value = 0;
				sqlComm.Parameters["@VATCode"].Value = VATCode;
				sqlComm.Parameters["@VATRate"].Value = VATRate;
				sqlComm.Parameters["@Narration"].Value = Notes;
                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;
				sqlComm.Parameters["@CreatedBy"].Value = intUserID;
				sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
				// Trimmed before writing, so surrounding spaces in the caller's flag are not
				// stored.
				sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();
				sqlRdr = sqlComm.ExecuteReader();
				
				// Must be read before the Analysis insert below, because that insert writes this
				// identity into its VATRefID column.
				if (sqlRdr.Read()) intVATRefID = Convert.ToInt32(sqlRdr["ID"]);
				
				sqlRdr.Close();

				if (boolRelateUser)		// Relate User module
				{
					// The VAT amount goes in the first amount slot, the opposite slot from the one
					// InsertData uses for the header nominal. The call is skipped for period 9999.
					if(!(intPeriodNo == 9999))
						Functions.UpdateNomAnalBalance(sqlComm, VATControlID, SplitVATAmount, 0);
				}
	
				// Insert record into Journal for Analysis
				SqlStr = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
				SqlStr += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, LinkedOutlay, ";
				SqlStr += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
				SqlStr += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
				SqlStr += "CreatedOn,YearFlag) ";
				SqlStr += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
				SqlStr += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, @LinkedOutlay, ";
				SqlStr += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
				SqlStr += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
				SqlStr += "@CreatedOn,@YearFlag) ";
				sqlComm.CommandText = SqlStr;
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
				sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
				sqlComm.Parameters["@TranID"].Value = intTranID;
				sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@DocDate"].Value = dtTranDate;
				}
				sqlComm.Parameters["@RefNo"].Value = strRefNo;
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@TranDate"].Value = dtTranDate;
				}
				sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;
				sqlComm.Parameters["@TranType"].Value = "Purchase Credit Note";
				sqlComm.Parameters["@TranSubType"].Value = "Analysis";
				sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
				// The Analysis row credits the line's net amount to the line's own analysis
				// nominal, again with the header nominal in AnalysisID. It also carries the
				// IsLinkedOutlay text, which FetchNominalAnalysisData compares with Yes.
				sqlComm.Parameters["@NominalID"].Value = AnalysisID;
				sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
				sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
				sqlComm.Parameters["@LinkedOutlay"].Value = IsLinkedOutlay;
				sqlComm.Parameters["@Debit"].Value = 0;
				sqlComm.Parameters["@Credit"].Value = SplitNetAmount;
				sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
				sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
				sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
				sqlComm.Parameters["@VATID"].Value = VATID;
				sqlComm.Parameters["@VATRefID"].Value = intVATRefID;
				sqlComm.Parameters["@VATCode"].Value = VATCode;
				sqlComm.Parameters["@VATRate"].Value = VATRate;
				sqlComm.Parameters["@Narration"].Value = Notes;
                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;
				sqlComm.Parameters["@CreatedBy"].Value = intUserID;
				sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
				sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();
				// No identity is needed from the Analysis row, so this insert has no trailing
				// SELECT and runs as a non-query.
				sqlComm.ExecuteNonQuery();

				if (boolRelateUser)		// Relate User module
				{
					if(!(intPeriodNo == 9999))
						Functions.UpdateNomAnalBalance(sqlComm, AnalysisID, SplitNetAmount, 0);
				}
				
				// Insert or update the Control record
				// Get the number of records with the same tran_no & include cost centre
				SqlStr = "SELECT Count(ID) TotRec FROM Journal ";
				// The note keeps one Control row per cost centre. This count decides whether the
				// line is added into the existing row or whether a new row is created.
				SqlStr += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
				SqlStr += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = intTranID;
				sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
				sqlRdr = sqlComm.ExecuteReader();
				
				if (sqlRdr.Read()) PurchCrnCtlRecords =Convert.ToInt32(sqlRdr["TotRec"]);
			
				sqlRdr.Close();
				// For example, two lines in cost centre 5 with gross 60 and 40 produce a single
				// Control row with Debit 100. A third line in cost centre 7 starts a second
				// Control row.
				if (PurchCrnCtlRecords > 0)		// Update this line into the existing Control record
				{
					// Adds the line's debit, net, VAT and gross onto the running totals.
					// ConversionRate is overwritten with the current value rather than
					// accumulated.
					SqlStr = "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
					SqlStr += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
					SqlStr += "GrossAmount = GrossAmount + @GrossAmount,ConversionRate=@ConversionRate ";
					SqlStr += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
					SqlStr += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID And YearFlag=@YearFlag ";
					sqlComm.CommandText = SqlStr;
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
					sqlComm.Parameters["@TranID"].Value = intTranID;
					sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
					sqlComm.Parameters["@Debit"].Value = SplitNetAmount + SplitVATAmount;
					sqlComm.Parameters["@Credit"].Value = 0;
					sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
					sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
					sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
					sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();
					sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;
					sqlComm.ExecuteNonQuery();
				}
				else							// Create new Control record for the Cost Centre
				{
					// A new Control row takes the header nominal and analysis, zero VAT fields and
					// the header narration, and debits the line's gross. Later lines for the same
					// cost centre add to it through the UPDATE above.
					SqlStr = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
					SqlStr += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
					SqlStr += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
					SqlStr += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
					SqlStr += "CreatedOn,YearFlag) ";
					SqlStr += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
					SqlStr += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
					SqlStr += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
					SqlStr += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
					SqlStr += "@CreatedOn,@YearFlag) ";
					sqlComm.CommandText = SqlStr;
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
					sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
					sqlComm.Parameters["@TranID"].Value = intTranID;
					sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
					if (dtTranDate == Convert.ToDateTime(null))
					{
						sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
					}
					else
					{
						sqlComm.Parameters["@DocDate"].Value = dtTranDate;
					}
					sqlComm.Parameters["@RefNo"].Value = strRefNo;
					if (dtTranDate == Convert.ToDateTime(null))
					{
						sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
					}
					else
					{
						sqlComm.Parameters["@TranDate"].Value = dtTranDate;
					}
					sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;
					sqlComm.Parameters["@TranType"].Value = "Purchase Credit Note";
					sqlComm.Parameters["@TranSubType"].Value = "Control";
					sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
					sqlComm.Parameters["@NominalID"].Value = intNominalID;
					sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
					sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
					sqlComm.Parameters["@Debit"].Value = SplitNetAmount + SplitVATAmount;
					sqlComm.Parameters["@Credit"].Value = 0;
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
					sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
					sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();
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
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				if (!boolInTran)
				{
					sqlTran.Rollback();
					if (sqlRdr != null) sqlRdr.Close();
					sqlComm.Dispose();
					sqlConn.Close();
				}
				
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		// Insert Link Outlay To Client/Job record
		public bool InsertLinkOutlayData(int ClientID, int JobID, int CostCentreID, int StaffID, 
			int WIPDebitAnalID, int WIPOutlayControlID, double Amount, double BatchTotal, 
			string strNarration, string strYearFlag, double MarkupAmount)
		{
			// Writes one WIP Expense row that links part of the note to a client and a job, with a
			// markup on top of the cost. The parameters strNarration and strYearFlag and the local
			// dblNetAmount hide the fields of the same names, so the note's header narration and
			// amounts stay untouched.
			string SqlStr;
			SqlDataReader sqlRdr=null;
			
			Cursor.Current = Cursors.WaitCursor;

			double dblNetAmount=0;
			double dblMarkupPercent=0;
			// The markup percent is derived from the two amounts. Amount 200 with MarkupAmount 20
			// gives 10 percent and a WIP net of 220. A zero or negative Amount gives 0 percent,
			// which also avoids a division by zero.
			if(Amount>0)
				dblMarkupPercent=(MarkupAmount/Amount)*100;
			else
				dblMarkupPercent=0;
			dblNetAmount=Amount+MarkupAmount;  

			try
			{
				if (!boolInTran)
				{
					if (sqlConn.State == ConnectionState.Open)
					{
						sqlConn.Close();
					}
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}
				// The first outlay of a note draws a batch number from the LastLinkedOutlayBatchID
				// counter. Later outlays, and outlays re-inserted after UpdateData, reuse the
				// stored intWIPBatchID, so all outlays of one note share a batch.
				if (!(intWIPBatchID > 0))	// No WIP Batch ID
					intWIPBatchID = Functions.GetMaxID(sqlComm, "LastLinkedOutlayBatchID");
				// Insert a WIP Linked Outlay record
				SqlStr = "INSERT INTO WIP (TranType, TranSubType, BatchID, BatchNo, YrPrefix, StaffID, ";
				SqlStr += "PostDate, RefNo, BatchTotal, CheckTotal, ChequeNo, Narration, ";
				SqlStr += "TranDate, PeriodNo, ClientID, JobID, CostCentreID, WIPDrID, WIPCrID, Units, Rate,  ";
				SqlStr += "NetAmount, GrossAmount, VATCode, VATRate, VATAmount, Passed, HeaderPassed, ";
				SqlStr += "ExpenseType, LinkedOutlayRefID, CreatedBy, CreatedOn,YearFlag,CostNetAmount,CostGrossAmount,CostVATAmount,MarkupPercent,MarkupAmount) ";
				SqlStr += "VALUES (@TranType, @TranSubType, @BatchID, @BatchNo, @YrPrefix, @StaffID, ";
				SqlStr += "@PostDate, @RefNo, @BatchTotal, @CheckTotal, @ChequeNo, @Narration, ";
				SqlStr += "@TranDate, @PeriodNo, @ClientID, @JobID, @CostCentreID, @WIPDrID, @WIPCrID, @Units, @Rate, ";
				SqlStr += "@NetAmount, @GrossAmount, @VATCode, @VATRate, @VATAmount, @Passed, @HeaderPassed, ";
				SqlStr += "@ExpenseType, @LinkedOutlayRefID, @CreatedBy, @CreatedOn,@YearFlag,@CostNetAmount,@CostGrossAmount,@CostVATAmount,@MarkupPercent,@MarkupAmount) ";
				sqlComm.CommandText = SqlStr;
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
		
				sqlComm.Parameters["@TranType"].Value = "Expense";
				sqlComm.Parameters["@TranSubType"].Value = "Linked";
				sqlComm.Parameters["@BatchID"].Value = intWIPBatchID;
				sqlComm.Parameters["@BatchNo"].Value = "Linked Outlay Batch No. " + intWIPBatchID.ToString();
				// PostDate, TranDate and YrPrefix come straight from dtTranDate, with no DBNull
				// substitution for an unset date.
				sqlComm.Parameters["@YrPrefix"].Value = dtTranDate.Year;
				sqlComm.Parameters["@StaffID"].Value = StaffID;
				sqlComm.Parameters["@PostDate"].Value = dtTranDate;
				sqlComm.Parameters["@RefNo"].Value = strRefNo;
				sqlComm.Parameters["@BatchTotal"].Value = BatchTotal;
				// CheckTotal follows the sign of Amount. With BatchTotal 500, a positive Amount
				// stores 500, while a zero or negative Amount stores -500.
				if(Amount>0)
					sqlComm.Parameters["@CheckTotal"].Value = BatchTotal;
				else
					sqlComm.Parameters["@CheckTotal"].Value = -1 * BatchTotal;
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
				// NetAmount carries cost plus markup. GrossAmount and the Cost columns hold the
				// bare cost, and all VAT fields are zero.
				sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;
				sqlComm.Parameters["@GrossAmount"].Value = Amount;
				// Parameter lookup by name in SqlClient falls back to a case-insensitive match, so
				// @VatCode reaches the @VATCode parameter added above.
				sqlComm.Parameters["@VatCode"].Value = "";
				sqlComm.Parameters["@VATRate"].Value = 0;
				sqlComm.Parameters["@VATAmount"].Value = 0;
				sqlComm.Parameters["@Passed"].Value = "Yes";
				sqlComm.Parameters["@HeaderPassed"].Value = "Yes";
                // A positive StaffID marks the outlay as Direct; a StaffID of zero or less marks
                // it Indirect.
                if(StaffID>0)
					sqlComm.Parameters["@ExpenseType"].Value = "Direct";
				else
					sqlComm.Parameters["@ExpenseType"].Value = "Indirect";
				// Linking the row to the note's Master Control ID is how FetchLinkedOutlayData,
				// UpdateData, UpdateHeaderData and DeleteData find these WIP rows again.
				sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
				sqlComm.Parameters["@CreatedBy"].Value = intUserID;
				sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
				sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();
				sqlComm.Parameters["@CostGrossAmount"].Value =Amount;
				sqlComm.Parameters["@CostNetAmount"].Value = Amount;
				sqlComm.Parameters["@CostVATAmount"].Value = 0;
				sqlComm.Parameters["@MarkupPercent"].Value =  dblMarkupPercent;
				sqlComm.Parameters["@MarkupAmount"].Value = MarkupAmount;
				sqlComm.ExecuteNonQuery();
				// The client, the job and the two WIP analysis balances all move by the marked-up
				// net. The debit analysis receives it in the second slot and the outlay control in
				// the first. Unlike the Journal postings, these calls run for every period.
				if (boolRelateUser)		// Relate User module
				{
					
					Functions.UpdateClientWIPBalance(sqlComm, ClientID, dblNetAmount);
					Functions.UpdateJobWIPBalance(sqlComm, JobID, dblNetAmount);
					Functions.UpdateWIPAnalBalance(sqlComm, WIPDebitAnalID, 0, dblNetAmount);
					Functions.UpdateWIPAnalBalance(sqlComm, WIPOutlayControlID, dblNetAmount, 0);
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
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				if (!boolInTran)
				{
					sqlTran.Rollback();
					if (sqlRdr != null) sqlRdr.Close();
					sqlComm.Dispose();
					sqlConn.Close();
				}
				
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		// Insert Allocation record
		public bool InsertAllocation(int InvoiceID, double AllocAmount, int SuspenseCostCentreID)
		{
			// Records that AllocAmount of this note settles the supplier document whose Master
			// Control row is InvoiceID. The amount is then spread over the Control rows of both
			// the document and this note. It needs intID and intTranID of a saved note.
			string SqlStr;
			string DocTranType="";
			int DocTranID=0;
			int intCounter=0;
			double dblDocAmount=0, dblRemAmount=0;
			double dblTotGrossAmount=0;
			DateTime DocTranDate=Convert.ToDateTime(null);
			SqlDataReader sqlRdr=null;
			DataTable dtbl=null;
			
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
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}
				// Get the amt from the allocation
				SqlStr = "SELECT TranID, TranType, TranDate, GrossAmount FROM Journal ";
				SqlStr += "WHERE ID = @ID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = InvoiceID;
				sqlRdr = sqlComm.ExecuteReader();
				
				while (sqlRdr.Read())
				{
					DocTranID = Convert.ToInt32(sqlRdr["TranID"]);
					DocTranType =  Convert.ToString(sqlRdr["TranType"]);
					DocTranDate = Convert.ToDateTime(sqlRdr["TranDate"]);
					dblDocAmount = Convert.ToDouble(sqlRdr["GrossAmount"]);
				}
			
				sqlRdr.Close();

				// Insert record into Allocation
				SqlStr = "INSERT INTO Allocation (DocID, DocTranType, DocTranDate, AdjID, ";
				SqlStr += "AdjTranType, AdjTranDate, Amount, CreatedBy, CreatedOn) ";
				SqlStr += "VALUES (@DocID, @DocTranType, @DocTranDate, @AdjID, ";
				SqlStr += "@AdjTranType, @AdjTranDate, @Amount, @CreatedBy, @CreatedOn) ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@DocTranType", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@DocTranDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AdjTranType", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@AdjTranDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				sqlComm.Parameters["@DocID"].Value = InvoiceID;
				sqlComm.Parameters["@DocTranType"].Value = DocTranType;
				sqlComm.Parameters["@DocTranDate"].Value = DocTranDate;
				sqlComm.Parameters["@AdjID"].Value = intID;
				sqlComm.Parameters["@AdjTranType"].Value = "Purchase Credit Note";
				sqlComm.Parameters["@AdjTranDate"].Value = dtTranDate;
				sqlComm.Parameters["@Amount"].Value = AllocAmount;
				sqlComm.Parameters["@CreatedBy"].Value = intUserID;
				sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
				sqlComm.ExecuteNonQuery();
				
				// Update Invoice AllocAmount in the Journal control line
				SqlStr = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
				SqlStr += "WHERE ID = @ID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));

				// For a negative document chosen in a payment, the amount is subtracted from the
				// document's AllocAmount instead of being added.
				if(this.boolNegativePayment==true)
				{
					// negative purchase db note  selected in Purchase payment 
					sqlComm.Parameters["@AllocAmount"].Value = -1 * AllocAmount;
				}
				else
				{
					sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
				}

				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = InvoiceID;
				sqlComm.ExecuteNonQuery();

				// Splitting the allocation amount and updating the allocation for all control records
				// Get the sum of gross amount for all cost centres
				SqlStr = "SELECT ID, GrossAmount FROM Journal ";
				SqlStr += "WHERE TranID = @TranID AND TranType = @TranType ";
				SqlStr += "AND TranSubType = 'Control' ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = DocTranID;
				sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
				sqlComm.Parameters["@TranType"].Value = DocTranType;
				sqlRdr = sqlComm.ExecuteReader();
				
				dtbl = new DataTable();
				dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("Amount", System.Type.GetType("System.Double"));
				while (sqlRdr.Read())
				{
					dtbl.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]),
												Convert.ToDouble(sqlRdr["GrossAmount"])});
				}
				sqlRdr.Close();

				// Split the allocation amount into the various Cost Centres and update it
				dblRemAmount = AllocAmount;
				foreach (DataRow dr in dtbl.Rows)
				{
					intCounter++;
					SqlStr = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
					SqlStr += "WHERE ID = @ID ";
					sqlComm.CommandText = SqlStr;
					sqlComm.Parameters.Clear();
					if (intCounter <dtbl.Rows.Count)
					{
						sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
						if(this.boolNegativePayment==true)
						{
							// negative purchase db note  selected in Purchase payment 
							sqlComm.Parameters["@AllocAmount"].Value =-1 * Round(Convert.ToDouble(dr["Amount"]) * AllocAmount / dblDocAmount, 2);
						}
						else
						{
							sqlComm.Parameters["@AllocAmount"].Value = Round(Convert.ToDouble(dr["Amount"]) * AllocAmount / dblDocAmount, 2);
						}
						dblRemAmount -= Round(Convert.ToDouble(dr["Amount"]) * AllocAmount / dblDocAmount, 2);
					}
					else
					{
						sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
						if(this.boolNegativePayment==true)
						{
							// negative purchase db note  selected in Purchase payment 
							sqlComm.Parameters["@AllocAmount"].Value = -1 * Round(dblRemAmount, 2);
						}
						else
						{
							sqlComm.Parameters["@AllocAmount"].Value = Round(dblRemAmount, 2);
						}
					}
					sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					sqlComm.Parameters["@ID"].Value = Convert.ToInt32(dr["ID"]);
					sqlComm.ExecuteNonQuery();
				}
				// Emptying the table lets the same two columns hold this note's Control rows in
				// the next step.
				if (dtbl != null) dtbl.Clear();

				// Update Credit Note AllocAmount in the Journal control line
				SqlStr = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
				SqlStr += "WHERE ID = @ID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
				// The note's own Master Control row always receives the positive amount, whatever
				// boolNegativePayment says.
				sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = intID;
				sqlComm.ExecuteNonQuery();

				// Splitting the allocation amount and updating the allocation for all control records
				// Get the sum of gross amount for all cost centres except the Suspense Cost Centre
				// for the same credit note
				SqlStr = "SELECT ID, GrossAmount FROM Journal ";
				// Only this note's Control rows outside SuspenseCostCentreID are read and summed,
				// so the suspense cost centre receives no share of the allocation.
				SqlStr += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
				SqlStr += "AND TranSubType = 'Control' AND CostCentreID <> @CostCentreID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = intTranID;
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
				sqlRdr = sqlComm.ExecuteReader();
				dblTotGrossAmount=0;
				while (sqlRdr.Read())
				{
					dblTotGrossAmount += Convert.ToDouble(sqlRdr["GrossAmount"]);
					dtbl.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]),
												Convert.ToDouble(sqlRdr["GrossAmount"])});
				}
				sqlRdr.Close();

				// Split the allocation amount into the various Cost Centres and update it
				dblRemAmount = AllocAmount;
				intCounter = 0;
				foreach (DataRow dr in dtbl.Rows)
				{
					intCounter++;
					SqlStr = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
					SqlStr += "WHERE ID = @ID ";
					sqlComm.CommandText = SqlStr;
					sqlComm.Parameters.Clear();
					if (intCounter <dtbl.Rows.Count)
					{
						sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
						sqlComm.Parameters["@AllocAmount"].Value = Round(Convert.ToDouble(dr["Amount"]) * AllocAmount / dblTotGrossAmount, 2);
						dblRemAmount -= Round(Convert.ToDouble(dr["Amount"]) * AllocAmount / dblTotGrossAmount, 2);
					}
					else
					{
						sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
						sqlComm.Parameters["@AllocAmount"].Value = Round(dblRemAmount, 2);
					}
					sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					sqlComm.Parameters["@ID"].Value = Convert.ToInt32(dr["ID"]);
					sqlComm.ExecuteNonQuery();
				}
				dtbl.Dispose();

				if (!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}
				
				Cursor.Current = Cursors.Default;
				return true;	
			}
			catch(Exception e)
			{
				// Any exception lands here. A private transaction is rolled back, and the reader
				// and table are released first.
				strErrMsg = e.ToString();
				sqlRdr.Close();
				dtbl.Dispose();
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

		// Fetch all records
		public DataTable FetchGridData(string TransactionYear)
		{
			// Lists one row per note, taken from its Master Control row, with supplier name,
			// analysis description and creator. The command runs without a transaction, and the
			// connection is closed at the end even if it was open when the method was called.
			string SqlStr;
			string Analysis;
			SqlDataReader sqlRdr=null;
			DataTable dtbl=null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				sqlComm = new SqlCommand();
				dtbl = new DataTable();
				sqlComm.Connection = sqlConn;
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				SqlStr = "SELECT J.ID, J.TranId, J.TranDate, J.PeriodNo, PD.PeriodDesc, J.DocNo, J.RefNo, J.TranType, ";
				SqlStr += "J.SupplierID, SN.Name SupplierName, J.AnalysisID, N.Description AnalysisDesc, ";
				SqlStr += "J.NetAmount, J.VATAmount, J.GrossAmount, ";
				SqlStr += "SC.Name CreaterName, J.YearFlag ";
				SqlStr += "FROM JOURNAL J ";
				SqlStr += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
				SqlStr += "LEFT OUTER JOIN Name SN ON S.NameID = SN.ID ";
				SqlStr += "LEFT OUTER JOIN Nominalanalysis N ON J.AnalysisID = N.ID ";
				SqlStr += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
				SqlStr += "LEFT OUTER JOIN Staff SC ON J.CreatedBy = SC.ID ";
				SqlStr += "WHERE J.TranType = 'Purchase Credit Note' ";
				SqlStr += "AND J.TranSubType = 'Master Control' ";
				// Current Year Transactions keeps rows with YearFlag C, and Previous Year
				// Transactions keeps rows with L. Any other text applies no year filter, so both
				// kinds are listed.
				if(TransactionYear=="Current Year Transactions")
					SqlStr += "AND J.YEARFLAG = 'C' ";
				else if(TransactionYear=="Previous Year Transactions")
					SqlStr += "AND J.YEARFLAG = 'L' ";
				dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("TranID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
				dtbl.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
				dtbl.Columns.Add("DocNo", System.Type.GetType("System.String"));
				dtbl.Columns.Add("RefNo", System.Type.GetType("System.String"));
				dtbl.Columns.Add("SupplierName", System.Type.GetType("System.String"));
				dtbl.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("Analysis", System.Type.GetType("System.String"));
				dtbl.Columns.Add("SupplierID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
				// Distinguishes current year and previous year transactions
				dtbl.Columns.Add("YearFlag", System.Type.GetType("System.String"));

				sqlComm.CommandText = SqlStr;
				sqlRdr = sqlComm.ExecuteReader();				
				while (sqlRdr.Read())
				{
					// Rows flagged C show Future Period for period 9999 and the stored description
					// otherwise; every other flag shows Previous Year. The text is also written to
					// the strPeriodDesc field as a side effect.
					if(Convert.ToString(sqlRdr["YearFlag"])=="C")
					{
						if (Convert.ToInt32(sqlRdr["PeriodNo"]) == 9999)
							strPeriodDesc = "Future Period";
						else
							strPeriodDesc = Convert.ToString(sqlRdr["PeriodDesc"]);					
					}
					else
					{
						strPeriodDesc = "Previous Year";
					}
					// A missing analysis description, such as when AnalysisID matches no
					// Nominalanalysis row, is shown as Split Analysis.
					if(sqlRdr["AnalysisDesc"] != System.DBNull.Value)
						Analysis = Convert.ToString(sqlRdr["AnalysisDesc"]);
					else
						Analysis = "Split Analysis";
					dtbl.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]),
												Convert.ToInt32(sqlRdr["TranID"]), 
												Convert.ToDateTime(sqlRdr["TranDate"]), 
												strPeriodDesc, 
												Convert.ToString(sqlRdr["DocNo"]),
												Convert.ToString(sqlRdr["RefNo"]),
												Convert.ToString(sqlRdr["SupplierName"]),
												Convert.ToDouble(sqlRdr["NetAmount"]),
												Convert.ToDouble(sqlRdr["VATAmount"]),
												Convert.ToDouble(sqlRdr["GrossAmount"]),
												Analysis,
												Convert.ToInt32(sqlRdr["SupplierID"]),
												Convert.ToInt32(sqlRdr["PeriodNo"]),
												Convert.ToString(sqlRdr["CreaterName"]),
												Convert.ToString(sqlRdr["YearFlag"])
												});
				}
				sqlRdr.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				
				Cursor.Current = Cursors.Default;
				return dtbl;
			}
			catch (SqlException er)
			{
				// Only SqlException is caught. The method then returns null with the error text
				// kept in ErrorMsg.
				ErrorMsg = er.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				
				Cursor.Current = Cursors.Default;
				return null;
			}
		}

		// Fetch the control record
		public bool FetchData()
		{
			// Loads the Journal row whose ID is intID into the fields, using LEFT joins to fill in
			// supplier and nominal names. When no row matches, it returns false with No Record
			// Found in ErrorMsg.
			string SqlStr;
			SqlDataReader sqlRdr=null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				sqlComm = new SqlCommand();
				sqlComm.Connection = sqlConn;
				SqlStr = "SELECT J.ID, J.TranID, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
				SqlStr += "J.DocNo, J.RefNo, J.TranType, J.SupplierID, S.Code SupplierCode, ";
				SqlStr += "SN.Name SupplierName, J.NominalID, N.Description NomDesc, J.Debit, ";
				SqlStr += "J.Credit, J.NetAmount, J.VATID, J.VATCode, J.VATRate, J.VATAmount, ";
				SqlStr += "J.GrossAmount, J.Narration, J.YearFlag,J.ConversionRate  ";
				SqlStr += "FROM JOURNAL J ";
				SqlStr += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
				SqlStr += "LEFT OUTER JOIN Name SN ON S.NameID = SN.ID ";
				SqlStr += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
				SqlStr += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
				SqlStr += "WHERE J.ID = @ID ";

				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = intID;
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				sqlRdr = sqlComm.ExecuteReader();					
				
				if (sqlRdr.Read())
				{
					intID = Convert.ToInt32(sqlRdr["ID"]);
					intTranID = Convert.ToInt32(sqlRdr["TranID"]);
					dtTranDate = Convert.ToDateTime(sqlRdr["TranDate"]);
					intPeriodNo = Convert.ToInt32(sqlRdr["PeriodNo"]);
					// strYearFlag is normalised here, so any stored value other than C becomes L.
					if(Convert.ToString(sqlRdr["YearFlag"])=="C")
					{
						if (intPeriodNo == 9999)
							strPeriodDesc = "Future Period";
						else
							strPeriodDesc =  Convert.ToString(sqlRdr["PeriodDesc"]);
						strYearFlag="C";
					}
					else
					{
						strPeriodDesc = "Previous Year";
						strYearFlag="L";
					}
					strInvoiceNo = Convert.ToString(sqlRdr["DocNo"]);
					strRefNo = Convert.ToString(sqlRdr["RefNo"]);
					intSupplierID = Convert.ToInt32(sqlRdr["SupplierID"]);
					strSupplierCode = Convert.ToString(sqlRdr["SupplierCode"]);
					strSupplierName = Convert.ToString(sqlRdr["SupplierName"]);
					intNominalID = Convert.ToInt32(sqlRdr["NominalID"]);
					strNarration = Convert.ToString(sqlRdr["Narration"]);
					dblNetAmount = Convert.ToDouble(sqlRdr["NetAmount"]);
					intVATID = Convert.ToInt32(sqlRdr["VATID"]);
					strVATCode = Convert.ToString(sqlRdr["VATCode"]);
					dblVATRate = Convert.ToDouble(sqlRdr["VATRate"]);
					dblVATAmount = Convert.ToDouble(sqlRdr["VATAmount"]);
					dblGrossAmount = Convert.ToDouble(sqlRdr["GrossAmount"]);

                    // ConversionRate is read on its own, and any conversion failure, such as a
                    // NULL column, is ignored. In that case the previously held rate stays in
                    // place.
                    try
                    {
                        ConversionRate = Convert.ToDouble(sqlRdr["ConversionRate"]);

                    }
                    catch
                    {
                    }
					sqlRdr.Close();
					sqlComm.Dispose();
					sqlConn.Close();
					
					Cursor.Current = Cursors.Default;
					return true;
				}
				else
				{
					sqlRdr.Close();
					sqlComm.Dispose();
					sqlConn.Close();
					ErrorMsg = "No Record Found";
					
					Cursor.Current = Cursors.Default;
					return false;
				}
			}
			catch (SqlException er)
			{
				ErrorMsg = er.ToString();
				sqlComm.Dispose();
				sqlConn.Close();
				
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		// Fetch all the nominal analysis records
		public DataTable FetchNominalAnalysisData()
		{
			// Returns the Analysis rows of the note (selected by intTranID) as split lines. Each
			// line is flagged when it counts as a linked outlay.
			string SqlStr;
			int intNominalControl=0;
			bool boolFlag=false;
			SqlDataReader sqlRdr=null;
			DataTable dtbl=null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				sqlComm = new SqlCommand();
				dtbl = new DataTable();
				sqlComm.Connection = sqlConn;
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				// Reads the outlay control nominal from Settings. If no Settings row exists, it
				// stays 0.
				SqlStr = "SELECT NominalOutlayCont FROM Settings ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = SqlStr;
				sqlRdr = sqlComm.ExecuteReader();
				if (sqlRdr.Read())
				{
					intNominalControl = Convert.ToInt32(sqlRdr["NominalOutlayCont"]);
				}
				sqlRdr.Close();

				SqlStr = "SELECT J.ID, J.NominalID, N.Code NominalCode, N.Description NominalDesc, N.Locked NominalLocked, ";
				SqlStr += "J.VATID, J.VATCode, J.VATRate,VR.Description, J.NetAmount, J.VATAmount, J.GrossAmount, ";
				SqlStr += "J.Narration, J.VATRefID, J.CostCentreID, CC.Code CostCentreCode, J.LinkedOutlay ";
				SqlStr += "FROM JOURNAL J ";
				SqlStr += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
				SqlStr += "LEFT OUTER JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
				SqlStr += "LEFT OUTER JOIN VATRate VR ON J.VATID = VR.ID ";
				SqlStr += "WHERE TranType = 'Purchase Credit Note' AND TranSubType = 'Analysis' ";
				SqlStr += "AND TranID = @TranID ";
                                
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = intTranID;
				sqlComm.CommandText = SqlStr;
				sqlRdr = sqlComm.ExecuteReader();

				dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("VATRefID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("Net", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("VATID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("VATCode", System.Type.GetType("System.String"));
				dtbl.Columns.Add("VATRate", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("VATCodeRate", System.Type.GetType("System.String"));
				dtbl.Columns.Add("VATAmt", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("Gross", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("NomID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("NomCode", System.Type.GetType("System.String"));
				dtbl.Columns.Add("NomDesc", System.Type.GetType("System.String"));
				dtbl.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
				dtbl.Columns.Add("Narr", System.Type.GetType("System.String"));
				dtbl.Columns.Add("IsLinkedOutlay", System.Type.GetType("System.Boolean"));
				dtbl.Columns.Add("TempNomID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("Locked", System.Type.GetType("System.String"));
				while (sqlRdr.Read())
				{
					// A row counts as a linked outlay when its LinkedOutlay column is Yes or,
					// failing that, when it posts to the outlay control nominal read from
					// Settings.
					if(sqlRdr["LinkedOutlay"] != System.DBNull.Value && Convert.ToString(sqlRdr["LinkedOutlay"]) == "Yes")
					{
						boolFlag = true;
					}
					else
					{
						if (Convert.ToInt32(sqlRdr["NominalID"]) == intNominalControl) 
							boolFlag = true;
						else 
							boolFlag = false;
					}
					// VATCodeRate is display text built from the code, the rate with a percent
					// sign, three spaces and the VAT description; code S, rate 20 and description
					// Standard give S 20%   Standard. TempNomID repeats NominalID alongside NomID.
					dtbl.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]),
												Convert.ToInt32(sqlRdr["VATRefID"]),
												Convert.ToDouble(sqlRdr["NetAmount"]), 
												Convert.ToInt32(sqlRdr["VATID"]),
												Convert.ToString(sqlRdr["VATCode"]), 
												Convert.ToDouble(sqlRdr["VATRate"]), 
												Convert.ToString(sqlRdr["VATCode"]) + " " + Convert.ToString(sqlRdr["VATRate"]) + "%   " + Convert.ToString(sqlRdr["Description"]), 
												Convert.ToDouble(sqlRdr["VATAmount"]), 
												Convert.ToDouble(sqlRdr["GrossAmount"]), 
												Convert.ToInt32(sqlRdr["NominalID"]), 
												Convert.ToString(sqlRdr["NominalCode"]), 
												Convert.ToString(sqlRdr["NominalDesc"]), 
												Convert.ToInt32(sqlRdr["CostCentreID"]), 
												Convert.ToString(sqlRdr["CostCentreCode"]), 
												Convert.ToString(sqlRdr["Narration"]),
												boolFlag,
												Convert.ToInt32(sqlRdr["NominalID"]),
												Convert.ToString(sqlRdr["NominalLocked"])
												});
				}
				sqlRdr.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				
				Cursor.Current = Cursors.Default;
				return dtbl;
			}
			catch (SqlException er)
			{
				ErrorMsg = er.ToString();
				sqlRdr.Close();
				sqlComm.Dispose();
				sqlConn.Close();				
				Cursor.Current = Cursors.Default;
				return null;
			}
		}

		// Fetch all the linked outlay records
		public DataTable FetchLinkedOutlayData(int JournalID)
		{
			// Returns the WIP rows whose LinkedOutlayRefID equals JournalID, which are the outlays
			// InsertLinkOutlayData wrote for that note. Each row comes with its client, job,
			// staff, cost centre and WIP analysis names.
			string SqlStr;
			SqlDataReader sqlRdr=null;
			DataTable dtbl=null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				sqlComm = new SqlCommand();
				dtbl = new DataTable();
				sqlComm.Connection = sqlConn;
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				SqlStr = "";

				SqlStr = "SELECT W.ID, W.BatchID, W.StaffID, S.Code StaffCode, S.Name StaffName, ";
				SqlStr += "W.ClientID, C.Code ClientCode, CN.Name ClientName, W.JobID, J.Code JobCode, ";
				SqlStr += "J.Name JobName, W.CostCentreID, CC.Code CostCentreCode, W.WIPDrID, ";
				// MarkupChanged is a constant N column. DefaultMarkupPercent comes from the WIP
				// analysis record, not from the stored outlay row.
				SqlStr += "WA.Code WIPDrCode, WA.Description WIPDrDesc, W.NetAmount,W.CostNetAmount,W.MarkupPercent,W.MarkupAmount,WA.MarkupPercent as DefaultMarkupPercent,'N' as MarkupChanged,W.Narration as Notes ";
				SqlStr += "FROM WIP W ";
				SqlStr += "LEFT OUTER JOIN STAFF S ON W.StaffID = S.ID ";
				SqlStr += "LEFT OUTER JOIN CLIENT C ON W.ClientID = C.ID ";
				SqlStr += "LEFT OUTER JOIN Name CN ON C.NameID = CN.ID ";
				SqlStr += "LEFT OUTER JOIN JOB J ON W.JobID = J.ID ";
				SqlStr += "LEFT OUTER JOIN COstCentre CC ON W.CostCentreID = CC.ID ";
				SqlStr += "LEFT OUTER JOIN WIPAnalysis WA ON W.WIPDrID = WA.ID ";
				SqlStr += "WHERE W.LinkedOutlayRefID = @LinkedOutlayRefID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
				sqlComm.Parameters["@LinkedOutlayRefID"].Value = JournalID;
				sqlComm.CommandText = SqlStr;
				sqlRdr = sqlComm.ExecuteReader();
				dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("ClientCode", System.Type.GetType("System.String"));
				dtbl.Columns.Add("ClientName", System.Type.GetType("System.String"));
				dtbl.Columns.Add("JobID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("JobCode", System.Type.GetType("System.String"));
				dtbl.Columns.Add("JobName", System.Type.GetType("System.String"));
				dtbl.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
				dtbl.Columns.Add("StaffID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("StaffCode", System.Type.GetType("System.String"));
				dtbl.Columns.Add("StaffName", System.Type.GetType("System.String"));
				dtbl.Columns.Add("WIPID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("WIPCode", System.Type.GetType("System.String"));
				dtbl.Columns.Add("WIPDesc", System.Type.GetType("System.String"));
				dtbl.Columns.Add("Amount", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("CostNetAmount", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("MarkupPercent", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("MarkupAmount", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("DefaultMarkupPercent", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("MarkupChanged", System.Type.GetType("System.String"));
				dtbl.Columns.Add("Notes", System.Type.GetType("System.String"));
				while (sqlRdr.Read())
				{
					double CostNetAmount=0;
					double MarkupPercent=0;
					double MarkupAmount=0;
					double DefaultMarkupPercent=0;
					// Nullable cost and markup columns become 0 when they hold no value.
					if(sqlRdr["CostNetAmount"] != System.DBNull.Value)
						CostNetAmount= Convert.ToDouble(sqlRdr["CostNetAmount"].ToString());
					if(sqlRdr["MarkupPercent"] != System.DBNull.Value)
						MarkupPercent= Convert.ToDouble(sqlRdr["MarkupPercent"].ToString());
					if(sqlRdr["MarkupAmount"] != System.DBNull.Value)
						MarkupAmount= Convert.ToDouble(sqlRdr["MarkupAmount"].ToString());
					if(sqlRdr["DefaultMarkupPercent"] != System.DBNull.Value)
						DefaultMarkupPercent= Convert.ToDouble(sqlRdr["DefaultMarkupPercent"].ToString());

					// Amount and CostNetAmount are returned as absolute values, so the sign of a
					// stored outlay never reaches the table.
					dtbl.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]),
												Convert.ToInt32(sqlRdr["ClientID"]), 
												Convert.ToString(sqlRdr["ClientCode"]),
												Convert.ToString(sqlRdr["ClientName"]), 
												Convert.ToInt32(sqlRdr["JobID"]), 
												Convert.ToString(sqlRdr["JobCode"]), 
												Convert.ToString(sqlRdr["JobName"]), 
												Convert.ToInt32(sqlRdr["CostCentreID"]), 
												Convert.ToString(sqlRdr["CostCentreCode"]), 
												Convert.ToInt32(sqlRdr["StaffID"]), 
												Convert.ToString(sqlRdr["StaffCode"]), 
												Convert.ToString(sqlRdr["StaffName"]), 
												Convert.ToInt32(sqlRdr["WIPDrID"]), 
												Convert.ToString(sqlRdr["WIPDrCode"]), 
												Convert.ToString(sqlRdr["WIPDrDesc"]), 
					                      Math.Abs(Convert.ToDouble(sqlRdr["NetAmount"])),
					                      Math.Abs(CostNetAmount),
					                      MarkupPercent,
					                      MarkupAmount,
					                      DefaultMarkupPercent,
					                      sqlRdr["MarkupChanged"].ToString(),
					                      sqlRdr["Notes"].ToString().Trim()
					});    
				}
				sqlRdr.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				
				Cursor.Current = Cursors.Default;
				return dtbl;
			}
			catch (SqlException er)
			{
				ErrorMsg = er.ToString();
				sqlRdr.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				
				Cursor.Current = Cursors.Default;
				return null;
			}
			finally
			{

			}
		}

		// Fetch all matching allocation records
		public DataTable FetchInvoiceData(int Supplier_ID)
		{
			// Lists the supplier's documents that this note can settle: purchase invoices,
			// negative payments and debit-type purchase journals, each taken from its Master
			// Control row. Each is joined to any existing allocation from this note through AdjID
			// equal to ID.
			string SqlStr;
			double Amount, Discount, Allo_Amt;
			SqlDataReader sqlRdr=null;
			DataTable dtbl=null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				sqlComm = new SqlCommand();
				dtbl = new DataTable();
				sqlComm.Connection = sqlConn;
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				SqlStr = "";

				SqlStr += "SELECT J.ID, J.TranId, J.TranType, J.TranDate, J.DocNo, J.NetAmount, abs(J.GrossAmount) as GrossAmount, ";
				SqlStr += "abs(J.AllocAmount) as AllocAmount, A.Discount, A.Amount ";
				SqlStr += "FROM JOURNAL J ";
				SqlStr += "LEFT OUTER JOIN Allocation A ON (J.ID = A.DocID AND A.AdjID = @AdjID) ";
				SqlStr += "WHERE (J.TranType = 'Purchase Invoice' OR (J.TranType = 'Payment' AND J.GrossAmount <0) OR";
				SqlStr += "(J.TranType = 'Purchase Journal' AND J.Purpose = 'Debit') OR ";
				SqlStr += "(J.TranType = 'Purchase Journal' AND J.Purpose = 'Op. Bal (Dr.)') OR ";
				SqlStr += "(J.TranType = 'Purchase Journal' AND J.Purpose = 'OpBal(Dr)NoVAT')) AND ";
				SqlStr += "J.TranSubType = 'Master Control' AND J.SupplierID = @SupplierID ";

				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
				sqlComm.Parameters["@AdjID"].Value = intID;
				sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
				sqlComm.Parameters["@SupplierID"].Value = Supplier_ID;
				sqlComm.CommandText = SqlStr;
				sqlRdr = sqlComm.ExecuteReader();
				dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("TranID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("TranType", System.Type.GetType("System.String"));
				dtbl.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
				dtbl.Columns.Add("InvNo", System.Type.GetType("System.String"));
				dtbl.Columns.Add("Amount", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("AmountPaid", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("AmountUnPaid", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("Discount", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("Allocation", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("NetAmount", System.Type.GetType("System.Double"));

				while (sqlRdr.Read())
				{
					if (sqlRdr["Amount"] == System.DBNull.Value)
					{
						Amount = 0;
					}
					else
					{
						Amount = Convert.ToDouble(sqlRdr["Amount"]);
					}
					if (sqlRdr["Discount"] == System.DBNull.Value)
					{
						Discount = 0;
					}
					else
					{
						Discount = Convert.ToDouble(sqlRdr["Discount"]);
					}

					// The open amount adds back whatever this note already allocated, so a
					// document the note fully settled stays listed. For example, gross 100 with
					// AllocAmount 60, of which this note gave 20 and no discount, gives open 60,
					// AmountPaid 40 and Allocation 20. Rows with an open amount of zero are
					// skipped.
					Allo_Amt = Convert.ToDouble(sqlRdr["GrossAmount"]) - Convert.ToDouble(sqlRdr["AllocAmount"]) + Discount + Amount;
					if (Allo_Amt == 0)
					{
					}
					else {
						dtbl.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]), 
												   Convert.ToInt32(sqlRdr["TranID"]),
												   Convert.ToString(sqlRdr["TranType"]), 
												   Convert.ToDateTime(sqlRdr["TranDate"]), 
												   Convert.ToString(sqlRdr["DocNo"]), 
												   Convert.ToDouble(sqlRdr["GrossAmount"]), 
												   Convert.ToDouble(sqlRdr["AllocAmount"])-Discount-Amount,
												   Allo_Amt,
												   Discount,
												   Amount,
												   Convert.ToDouble(sqlRdr["NetAmount"])
												   });
					}
				}
				// The reader is closed but the connection is left open. Any exception, not only
				// SQL errors, returns null without setting ErrorMsg.
				sqlRdr.Close();
				
				Cursor.Current = Cursors.Default;
				return dtbl;
			}
			catch
			{
				Cursor.Current = Cursors.Default;
				return null;
			}
		}
		// Update a record
		public bool UpdateData()
		{
			// Rewrites a saved note. It undoes the note's balance postings and allocations,
			// removes its WIP outlays and its VAT, Analysis and Control rows, then updates the
			// Master Control row in place. ID and TranID therefore survive, and the insert methods
			// can add lines, outlays and allocations again under the same numbers.
			string SqlStr;
			SqlDataReader sqlRdr=null;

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
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = this.Connection;
					sqlComm.Transaction = sqlTran;
				}
				// Reverse the original balance amount in the Nominal Analysis & Supplier Control
				if (!ReverseBalances())
				{
					if (!boolInTran)
					{
						sqlTran.Rollback();
						sqlComm.Dispose();
						this.Connection.Close();
					}
					
					Cursor.Current = Cursors.Default;
					return false;
				}
				// Reverse all the allocation transactions
				if (!ReverseAllocation())
				{
					sqlTran.Rollback();
					sqlComm.Dispose();
					sqlConn.Close();
					
					Cursor.Current = Cursors.Default;
					return false;
				}
				// Keeps the note's existing WIP batch number, so outlays inserted again after this
				// update land in the same batch.
				SqlStr = "SELECT DISTINCT BatchID FROM WIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
				SqlStr += "TranType = 'Expense' ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
				sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
				sqlRdr = sqlComm.ExecuteReader();
				
				if (sqlRdr.Read()) intWIPBatchID = Convert.ToInt32(sqlRdr["BatchID"]);
				
				sqlRdr.Close();
				
				// Remove WIP record
				SqlStr = "DELETE FROM WIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
				SqlStr += "TranType = 'Expense' ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
				sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
				sqlComm.ExecuteNonQuery();
				
				// Remove Journal analysis, VAT & control records
				SqlStr = "DELETE FROM JOURNAL WHERE TranID = @TranID AND ";
				// The Master Control row is left in place, so ID, TranID and the Allocation rows
				// that point at it stay valid.
				SqlStr += "TranType = 'Purchase Credit Note' AND TranSubType IN ('Analysis', 'VAT', 'Control')";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = intTranID;
				sqlComm.ExecuteNonQuery();
								
				// Update Journal Master Control record
				SqlStr = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, RefNo = @RefNo, ";
				SqlStr += "TranDate = @TranDate, PeriodNo = @PeriodNo, SupplierID = @SupplierID, ";
				SqlStr += "NominalID = @NominalID, AnalysisID = @AnalysisID, Debit = @Debit, ";
				SqlStr += "Credit = @Credit, NetAmount = @NetAmount, VATID = @VATID, VATCode = @VATCode,";
				SqlStr += "VATRate = @VATRate, VATAmount = @VATAmount, GrossAmount = @GrossAmount,ConversionRate = @ConversionRate, ";
				SqlStr += "Narration = @Narration, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
				SqlStr += "WHERE ID = @ID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
				sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
				sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
				if (dtTranDate == Convert.ToDateTime(null))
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
				if (dtTranDate == Convert.ToDateTime(null))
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
				sqlComm.Parameters["@Debit"].Value = dblNetAmount + dblVATAmount;
				sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
				sqlComm.Parameters["@Credit"].Value = 0;
				sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
				sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;
				sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
				sqlComm.Parameters["@VATID"].Value = intVATID;
				sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
				sqlComm.Parameters["@VATCode"].Value = strVATCode;
				sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
				sqlComm.Parameters["@VATRate"].Value = dblVATRate;
				sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
				sqlComm.Parameters["@VATAmount"].Value = dblVATAmount;
				sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
				sqlComm.Parameters["@GrossAmount"].Value = dblNetAmount + dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;
				sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
				sqlComm.Parameters["@Narration"].Value = strNarration;
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
				sqlComm.Parameters["@LastChangedBy"].Value = intUserID;
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Today;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = intID;
				sqlComm.ExecuteNonQuery();

				// Posts the new figures with the same calls InsertData makes: the nominal balance
				// outside period 9999, and the supplier balance reduced by the gross.
				if (boolRelateUser)		// Relate User module
				{
					if(!(intPeriodNo == 9999))
						Functions.UpdateNomAnalBalance(sqlComm, intNominalID, 0, dblGrossAmount);
					Functions.UpdateSupplierBalance(sqlComm, intSupplierID, -1 * dblGrossAmount);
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
			catch(Exception e)
			{
				strErrMsg = e.ToString();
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

		// Update the header details
		public bool UpdateHeaderData()
		{
			// Changes only the header fields (number, dates, period, supplier, nominal and
			// narration) across all rows of the note, without rebuilding its lines.
			string SqlStr;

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
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = this.Connection;
					sqlComm.Transaction = sqlTran;
				}
				// The balance work brackets the row updates. These are the same calls
				// ReverseBalances makes; after the rows are changed, the same calls run again with
				// the flags flipped.
				if (boolRelateUser)		// Relate User module
				{
					Functions.UpdateNomAnalBalance(sqlComm, true, intTranID, "Purchase Credit Note");
					Functions.UpdateSupplierBalance(sqlComm, false, intID);
				}
				
				// Update Journal Master Control & Control records
				SqlStr = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, RefNo = @RefNo, ";
				SqlStr += "TranDate = @TranDate, PeriodNo = @PeriodNo, SupplierID = @SupplierID, ";
				SqlStr += "NominalID = @NominalID, Narration = @Narration, LastChangedBy = @LastChangedBy, ";
                SqlStr += "LastChangedOn = @LastChangedOn,ConversionRate=@ConversionRate ";
				// Master Control and Control rows take the new nominal in NominalID. Analysis and
				// VAT rows keep their own NominalID and take it in AnalysisID instead, matching
				// how InsertNomAnalSplitData writes them.
				SqlStr += "WHERE TranType = 'Purchase Credit Note' AND TranSubType IN ('Master Control', 'Control') ";
				SqlStr += "AND TranID = @TranID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
				sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
				sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
				if (dtTranDate == Convert.ToDateTime(null))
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
				if (dtTranDate == Convert.ToDateTime(null))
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
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Today;
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				sqlComm.Parameters.Clear();
				// Update Journal Analysis & VAT records
				SqlStr = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, RefNo = @RefNo, ";
				SqlStr += "TranDate = @TranDate, PeriodNo = @PeriodNo, SupplierID = @SupplierID, AnalysisID = @AnalysisID, ";
				SqlStr += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn,ConversionRate=@ConversionRate ";
				SqlStr += "WHERE TranType = 'Purchase Credit Note' AND TranSubType IN ('Analysis', 'VAT') ";
				SqlStr += "AND TranID = @TranID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
				sqlComm.Parameters["@DocNo"].Value = strInvoiceNo;
				sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
				if (dtTranDate == Convert.ToDateTime(null))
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
				if (dtTranDate == Convert.ToDateTime(null))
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
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Today;
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				if (boolRelateUser)		// Relate User module
				{
					Functions.UpdateNomAnalBalance(sqlComm, false, intTranID, "Purchase Credit Note");
					Functions.UpdateSupplierBalance(sqlComm, true, intID);
				}
				
				// Update WIP entry
				SqlStr = "UPDATE WIP SET YrPrefix = @YrPrefix, PostDate = @PostDate, ";
				SqlStr += "RefNo = @RefNo, TranDate = @TranDate, LastChangedBy = @LastChangedBy, ";
				// WIP rows are matched on the narration as well as LinkedOutlayRefID. Because
				// strNarration already holds the new narration, only outlays whose narration
				// equals it are updated.
				SqlStr += "LastChangedOn = @LastChangedOn WHERE TranType = 'Expense' AND Narration = @Narration AND ";
				SqlStr += "LinkedOutlayRefID = @LinkedOutlayRefID ";
				sqlComm.CommandText = SqlStr;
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
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Today;
				sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
				sqlComm.Parameters["@Narration"].Value = strNarration;
				sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
				sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				// Update Allocation record
				SqlStr = "UPDATE Allocation SET AdjTranDate = @AdjTranDate, ";
				SqlStr += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
				SqlStr += "WHERE AdjID = @AdjID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AdjTranDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
				sqlComm.Parameters["@AdjID"].Value = intID;
				sqlComm.Parameters["@AdjTranDate"].Value = dtTranDate;
				sqlComm.Parameters["@LastChangedBy"].Value = intUserID;
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Today;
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
			catch(Exception e)
			{
				strErrMsg = e.ToString();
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

		// Update linked outlay notes
		public bool UpdateLinkOutlayNotes(int intOutlayID, string strNarration)
		{
			// Replaces the narration of one WIP row, selected by its ID. No balances change.
			try
			{
				if (!boolInTran)
				{
					if (sqlConn.State == ConnectionState.Open)
					{
						sqlConn.Close();
					}
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}
				// Update WIP entry
				string SqlStr;

				SqlStr = "Update  WIP Set Narration=@Narration where ID=@ID ";
				sqlComm.CommandText = SqlStr;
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
			catch(Exception e)
			{
				strErrMsg = e.ToString();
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

		// Reverse all the balances of all linked transactions
		private bool ReverseBalances()
		{
			// Undoes the note's balance effects through Functions, keyed by TranID for nominals
			// and by ID for supplier, client, job and WIP analysis. It runs on the shared sqlComm,
			// so a command and transaction must already exist. Any exception returns false without
			// setting ErrorMsg.
			try
			{
				if (boolRelateUser)		// Relate User module
				{
					Functions.UpdateNomAnalBalance(sqlComm, true, intTranID, "Purchase Credit Note");
					Functions.UpdateSupplierBalance(sqlComm, false, intID);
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

		// Delete record
		public bool DeleteData()
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// A connection that is already open is closed and then reopened, so the delete
				// always runs in a transaction of its own.
				sqlComm = new SqlCommand();
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();
				sqlTran = sqlConn.BeginTransaction();
				sqlComm.Connection = sqlConn;
				sqlComm.Transaction = sqlTran;
				// Setting boolInTran makes ReverseAllocation reuse this transaction instead of
				// opening another. The finally block clears it again even when the delete fails.
				boolInTran = true;

				// Reverse the original balance amount in the Nominal Analysis & Supplier Control
				if (!ReverseBalances())
				{
					sqlTran.Rollback();
					sqlComm.Dispose();
					sqlConn.Close();
					
					Cursor.Current = Cursors.Default;
					return false;
				}
				// Reverse all the allocation transactions
				if (!ReverseAllocation())
				{
					sqlTran.Rollback();
					sqlComm.Dispose();
					sqlConn.Close();
					
					Cursor.Current = Cursors.Default;
					return false;
				}
				// Remove WIP record
				string SqlStr = "DELETE FROM WIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
				SqlStr += "TranType = 'Expense' ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
				sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
				sqlComm.ExecuteNonQuery();

				// Remove Journal record
				SqlStr = "DELETE FROM JOURNAL WHERE TranID = @TranID AND ";
				// Deletes every Journal row of the note, including the Master Control row.
				SqlStr += "TranType = 'Purchase Credit Note' ";
				sqlComm.CommandText = SqlStr;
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
			catch (SqlException er)
			{
				// Only SqlException is caught here. Other exceptions propagate after finally has
				// cleared boolInTran.
				ErrorMsg = er.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				sqlConn.Close();
				
				Cursor.Current = Cursors.Default;
				return false;
			}
			finally
			{
				boolInTran = false;
			}
		}

		// Reverse all the allocation transactions
		public bool ReverseAllocation()
		{
			// Undoes every allocation this note made. It reduces the settled documents'
			// AllocAmount on their Master Control and Control rows, zeroes the note's own figure,
			// and deletes the Allocation rows.
			string SqlStr;
			DataTable dtAlloc=null;
			DataTable dtbl=null;
			SqlDataReader sqlRdr=null;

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
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = this.Connection;
					sqlComm.Transaction = sqlTran;
				}
				// Update Invoice allocation reducing the allocation & discount amount
				SqlStr = "UPDATE Journal SET Journal.AllocAmount = abs(J.AllocAmount) - A.Amount - A.Discount ";
				SqlStr += "FROM Journal J, Allocation A WHERE A.DocID = J.ID AND A.AdjID = @AdjID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
				sqlComm.Parameters["@AdjID"].Value = intID;
				sqlComm.ExecuteNonQuery();

				// Update each of the analysis journal for the allocation
				SqlStr = "SELECT J.ID, J.TranID, J.TranType, J.GrossAmount, A.DocID, ";
				SqlStr += "A.Amount AllocAmount, Discount FROM Allocation A, Journal J ";
				SqlStr += "WHERE A.AdjID = @AdjID AND A.AdjTranType = 'Purchase Credit Note' ";
				SqlStr += "AND A.DocID = J.ID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
				sqlComm.Parameters["@AdjID"].Value = intID;
				// The allocations are copied into a table first, so the reader is closed before
				// the per-document queries and updates below.
				sqlRdr = sqlComm.ExecuteReader();
				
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

				// Each settled document has its own set of Control rows. The table is cleared and
				// refilled for every document before its rows are reduced.
				foreach (DataRow dr in dtAlloc.Rows)
				{
					// Get the sum of gross amount for all cost centres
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
					dtbl.Rows.Clear();
					while (sqlRdr.Read())
					{
						dtbl.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]),
													  Convert.ToDouble(sqlRdr["GrossAmount"])});
					}
					sqlRdr.Close();

					// Split the allocation amount into the various Cost Centres and update it
					foreach (DataRow drc in dtbl.Rows)
					{
						// Each Control row of the document loses its gross share of amount plus
						// discount, rounded to 2 places. For example, document gross 300 with
						// Control rows of 100 and 200 and an allocation of 60 with no discount
						// reduces them by 20 and 40.
						SqlStr = "UPDATE Journal SET AllocAmount = abs(AllocAmount) - @AllocAmount ";
						SqlStr += "WHERE ID = @ID ";
						sqlComm.CommandText = SqlStr;
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
						sqlComm.Parameters["@AllocAmount"].Value = Round(Convert.ToDouble(drc["Amount"]) * (Convert.ToDouble(dr["AllocAmount"]) + Convert.ToDouble(dr["DiscAmount"])) / Convert.ToDouble(dr["GrossAmount"]), 2);
						sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
						sqlComm.Parameters["@ID"].Value = Convert.ToInt32(drc["ID"]);
						sqlComm.ExecuteNonQuery();
					}
				}
				dtAlloc.Dispose();
				dtbl.Dispose();

				// Update Credit Note AllocAmount in the Journal control line
				SqlStr = "UPDATE Journal SET AllocAmount = 0 WHERE ID = @ID ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = intID;
				sqlComm.ExecuteNonQuery();

				// Remove the allocation record
				SqlStr = "DELETE FROM Allocation WHERE AdjID = @AdjID AND ";
				SqlStr += "AdjTranType = 'Purchase Credit Note' ";
				sqlComm.CommandText = SqlStr;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
				sqlComm.Parameters["@AdjID"].Value = intID;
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
			catch (SqlException er)
			{
				// Only SqlException is caught. The tables are disposed, and a private transaction
				// is rolled back.
				ErrorMsg = er.ToString();
				dtAlloc.Dispose();
				dtbl.Dispose();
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

		// Object locking
		public bool SetLock()
		{
			// Takes up to two UserLock locks: code PC on this note's ID when the note is saved,
			// and code SA on its supplier when one is set. If the supplier lock fails, the note
			// lock is released again, so the call never leaves only one of the two locks it took.
			try
			{
				bool boolProceed;
				UserLock clsLock = new UserLock();
				clsLock.Connection = this.Connection;
				clsLock.UserID = this.UserID;
				
				// Check lock for purchase credit note
				if (intID > 0)
				{
					try
					{
						clsLock.LockCode = "PC";
						clsLock.LockUNO = this.ID;
						boolProceed = clsLock.Insertlock();
						if (!boolProceed)
						{
							// ErrorMsg combines the UserLock message with the name of the locked
							// object at the end.
							ErrorMsg = clsLock.ErrorMsg + "this Purchase Credit Note";
							return false;
						}
					}
					catch
					{
						return false;
					}
				}
				// Check lock for supplier allocation
				if (intSupplierID > 0)
				{
					try
					{
						clsLock.LockCode = "SA";
						clsLock.LockUNO = this.SupplierID;
						boolProceed = clsLock.Insertlock();
						if (!boolProceed)
						{
							if (intID > 0)
							{
								clsLock.LockCode = "PC";
								clsLock.LockUNO = this.ID;
								clsLock.Releaselock();
							}
							ErrorMsg = clsLock.ErrorMsg + "this Supplier Allocation";
							return false;
						}
					}
					catch
					{
						if (intID > 0)
						{
							clsLock.LockCode = "PC";
							clsLock.LockUNO = this.ID;
							clsLock.Releaselock();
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

		// Object unlocking
		public bool ReleaseLock()
		{
			// Releases PC on ID and SA on the supplier without checking whether either was taken.
			// A failure on the first release returns before the second is tried.
			try
			{
				bool boolProceed;
				UserLock clsLock = new UserLock();
				clsLock.Connection = this.Connection;
				clsLock.UserID = this.UserID;
				
				// Check lock for purchase credit note
				try
				{
					clsLock.LockCode = "PC";
					clsLock.LockUNO = this.ID;
					boolProceed = clsLock.Releaselock();
					if (!boolProceed)
					{
						ErrorMsg = clsLock.ErrorMsg + "this Purchase Credit Note";
						return false;
					}
				}
				catch
				{
					return false;
				}

				// Check lock for supplier allocation
				try
				{
					clsLock.LockCode = "SA";
					clsLock.LockUNO = this.intSupplierID;
					boolProceed = clsLock.Releaselock();
					if (!boolProceed)
					{
						ErrorMsg = clsLock.ErrorMsg + "this Supplier Allocation";
						return false;
					}
				}
				catch
				{
					return false;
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
        /// Fills the Conv columns of every Journal row of the note by multiplying by CurrencyFactor
        /// and rounding. It then pushes rounding differences into one row, so converted Control
        /// totals match the master and converted debits match credits, and finally converts the
        /// note's Allocation rows. Errors are only recorded in ErrorMsg.
        /// </summary>
        public void RecalculateConvertedAmount()
        {
			string SqlStr="";
			double dblSourceDebit=0, dblSourceCredit=0;
			double dblDiffDebit=0, dblDiffCredit=0, dblDiffNet=0,dblDiffVAT=0;
			SqlDataReader sqlRdr=null;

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
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}
				DataTable dtbl=new DataTable();
				dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
				dtbl.Columns.Add("Debit", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("Credit", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
				dtbl.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
				sqlComm.Parameters.Clear();
				// All rows of the note, of every subtype, are copied to a table, so the reader is
				// closed before the per-row updates.
				SqlStr="Select ID, Debit, Credit, NetAmount, VatAmount From Journal Where TranType='Purchase Credit Note' and TranID=@TranID";
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value=intTranID;
				sqlComm.CommandText = SqlStr;
				sqlRdr = sqlComm.ExecuteReader();
				DataRow dr;
				while (sqlRdr.Read())
				{
					dr=dtbl.NewRow();
					dr["ID"]=Convert.ToInt32(sqlRdr["ID"].ToString());
					dr["Debit"]=Convert.ToDouble(sqlRdr["Debit"].ToString());
					dr["Credit"]=Convert.ToDouble(sqlRdr["Credit"].ToString());
					dr["NetAmount"]=Convert.ToDouble(sqlRdr["NetAmount"].ToString());
					dr["VATAmount"]=Convert.ToDouble(sqlRdr["VATAmount"].ToString());
					dtbl.Rows.Add(dr);
				}
				sqlRdr.Close();
				double dblDebit=0,dblCredit=0,dblNetAmount=0,dblVATAmount=0;

			//Updating the Converted amount of each and every record
			int intRecID=0;
			double dblRecDr=0,dblRecCr=0,dblRecNet=0,dblRecVAT=0;
			foreach (DataRow dr2 in dtbl.Rows)
			{
				intRecID=0; dblRecDr=0;dblRecCr=0;dblRecNet=0;dblRecVAT=0;
				intRecID=Convert.ToInt32(dr2["ID"].ToString());
				dblRecDr=Convert.ToDouble(dr2["Debit"].ToString());
				dblRecCr=Convert.ToDouble(dr2["Credit"].ToString());
				dblRecNet=Convert.ToDouble(dr2["NetAmount"].ToString());
				dblRecVAT=Convert.ToDouble(dr2["VATAmount"].ToString());
				SqlStr="Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
				SqlStr+="ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
				SqlStr+="ConvGrossAmount=@ConvGrossAmount, ConvGrossAmount1=@ConvGrossAmount1 Where ID=@ID";
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Decimal));
				sqlComm.Parameters["@ID"].Value=intRecID;
				// Each value is converted and then rounded to 2 places; for example, factor 0.5
				// turns a debit of 10.25 into 5.125, which rounds to 5.13.
				sqlComm.Parameters["@ConvDebit"].Value=Round(dblRecDr*dblCurrencyFactor,2);
				sqlComm.Parameters["@ConvCredit"].Value=Round(dblRecCr*dblCurrencyFactor,2);
				sqlComm.Parameters["@ConvNetAmount"].Value=Round(dblRecNet*dblCurrencyFactor,2);
				sqlComm.Parameters["@ConvVATAmount"].Value=Round(dblRecVAT*dblCurrencyFactor,2);
                // Gross is built from the line's own net plus the line's own VAT. ConvGrossAmount1
                // holds the same figure before conversion.
                sqlComm.Parameters["@ConvGrossAmount"].Value=Round((dblRecNet+dblRecVAT)*dblCurrencyFactor,2);
                sqlComm.Parameters["@ConvGrossAmount1"].Value=Round((dblRecNet+dblRecVAT),2);
				sqlComm.CommandText=SqlStr;
				sqlComm.ExecuteNonQuery();
			}
			dtbl.Dispose();
			dtbl=null;
			// Calculating the control totals
			SqlStr="Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
			SqlStr+="Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
			// Sums the converted Control rows. Their totals are compared with the converted Master
			// Control row read next.
			SqlStr+="Where TranType='Purchase Credit Note' and TranID=@TranID and TranSubType='Control'";
			sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
			sqlComm.Parameters["@TranID"].Value=intTranID;
			sqlComm.CommandText = SqlStr;
			sqlRdr = sqlComm.ExecuteReader();
			double dblControlDbtAmt=0,dblControlCrdAmt=0,dblControlNetAmt=0,dblControlVatAmt=0;
			while (sqlRdr.Read())
			{
				dblControlDbtAmt=Convert.ToDouble(sqlRdr["TotalDebit"].ToString());
				dblControlCrdAmt=Convert.ToDouble(sqlRdr["TotalCredit"].ToString());
				dblControlNetAmt=Convert.ToDouble(sqlRdr["TotalNet"].ToString());
				dblControlVatAmt=Convert.ToDouble(sqlRdr["TotalVAT"].ToString());
			}
			sqlRdr.Close();
			dblControlDbtAmt=Round(dblControlDbtAmt,2);
			dblControlCrdAmt=Round(dblControlCrdAmt,2);
			dblControlNetAmt=Round(dblControlNetAmt,2);
			dblControlVatAmt=Round(dblControlVatAmt,2);
	
			SqlStr="";
			sqlComm.Parameters.Clear();
			// Calculating the master control totals
			SqlStr="Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
			SqlStr+="Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
			SqlStr+="Where TranType='Purchase Credit Note' and TranID=@TranID and TranSubType='Master Control'";
			sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
			sqlComm.Parameters["@TranID"].Value=intTranID;
			sqlComm.CommandText = SqlStr;
			sqlRdr = sqlComm.ExecuteReader();
			while (sqlRdr.Read())
			{
				dblDebit=Convert.ToDouble(sqlRdr["TotalDebit"].ToString());
				dblCredit=Convert.ToDouble(sqlRdr["TotalCredit"].ToString());
				dblNetAmount=Convert.ToDouble(sqlRdr["TotalNet"].ToString());
				dblVATAmount=Convert.ToDouble(sqlRdr["TotalVAT"].ToString());
			}
			dblDebit=Round(dblDebit,2);
			dblCredit=Round(dblCredit,2);
			dblNetAmount=Round(dblNetAmount,2);
			dblVATAmount=Round(dblVATAmount,2);
			sqlRdr.Close();
			dblDiffDebit=0;
			dblDiffCredit=0;
			dblDiffNet=0;
			dblDiffVAT=0;
			// Each difference is master minus Control total. For example, a master that converts
			// to 5.13 while its Control rows total 5.14 gives a debit difference of -0.01.
			if(dblDebit!=dblControlDbtAmt)
				dblDiffDebit=dblDebit-dblControlDbtAmt;
			
			if(dblCredit!=dblControlCrdAmt)
				dblDiffCredit=dblCredit-dblControlCrdAmt;
										
			if(dblNetAmount!=dblControlNetAmt)
				dblDiffNet=dblNetAmount-dblControlNetAmt;
										
			if(dblVATAmount!=dblControlVatAmt)
				dblDiffVAT=dblVATAmount-dblControlVatAmt;
			
			if(dblDiffDebit!=0 || dblDiffCredit!=0 || dblDiffNet!=0 || dblDiffVAT!=0)
			{
				// Getting the id of last control record
				SqlStr="";
				sqlComm.Parameters.Clear();
				// The Control row with the highest ID absorbs all four differences, so the Control
				// totals then match the master exactly.
				SqlStr="Select ID From Journal Where TranType='Purchase Credit Note' and ";
				SqlStr+="TranID=@TranID and TranSubType='Control' Order By ID DESC";
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value=intTranID;
				sqlComm.CommandText = SqlStr;
				sqlRdr = sqlComm.ExecuteReader();
				int intMaxControlID=0;
				while (sqlRdr.Read())
				{
					intMaxControlID=Convert.ToInt32(sqlRdr["ID"].ToString());
					break;
				}
				sqlRdr.Close();
				SqlStr="";
				sqlComm.Parameters.Clear();
				SqlStr="Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
				SqlStr+="ConvCredit=ConvCredit+@ConvCredit,";
				SqlStr+="ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
				SqlStr+="ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
				SqlStr+="Where TranType='Purchase Credit Note' and ";
				SqlStr+="TranID=@TranID and ID=@ID";
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
				sqlComm.Parameters["@TranID"].Value=intTranID;
				sqlComm.Parameters["@ID"].Value=intMaxControlID;
				sqlComm.Parameters["@ConvDebit"].Value=dblDiffDebit;
				sqlComm.Parameters["@ConvCredit"].Value=dblDiffCredit;
				sqlComm.Parameters["@ConvNetAmount"].Value=dblDiffNet;
				sqlComm.Parameters["@ConvVATAmount"].Value=dblDiffVAT;
				sqlComm.CommandText = SqlStr;
				sqlComm.ExecuteNonQuery();
			}
			SqlStr="";
			sqlComm.Parameters.Clear();
			// Updation of the difference after converting in the analysis line
			SqlStr="Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
			SqlStr+="From Journal Where TranType='Purchase Credit Note' and TranID=@TranID ";
			SqlStr+="and TranSubType<>'Master Control'";
			sqlComm.Parameters.Clear();
			sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
			sqlComm.Parameters["@TranID"].Value=intTranID;
			sqlComm.CommandText = SqlStr;
			sqlRdr = sqlComm.ExecuteReader();
			while (sqlRdr.Read())
			{
				dblSourceDebit=Convert.ToDouble(sqlRdr["TotalDebit"].ToString());
				dblSourceCredit=Convert.ToDouble(sqlRdr["TotalCredit"].ToString());
			}
			sqlRdr.Close();
			if(dblSourceDebit!=dblSourceCredit)
			{
				dblDiffCredit=dblSourceDebit-dblSourceCredit;
				dblDiffCredit=Round(dblDiffCredit,2);
				// Getting the id of last record
				SqlStr="";
				SqlStr="Select ID from Journal Where TranType='Purchase Credit Note' ";
				SqlStr+="and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";
				sqlComm.CommandText = SqlStr;
				sqlRdr=sqlComm.ExecuteReader();
				int intMaxCreditID=0;
				while (sqlRdr.Read())
				{
					intMaxCreditID=Convert.ToInt32(sqlRdr["ID"].ToString());
					break;
				}
				sqlRdr.Close();
				SqlStr="";
				SqlStr="Update Journal Set ConvCredit=ConvCredit+@ConvCredit Where ID=@ID";
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			    sqlComm.Parameters["@ID"].Value=intMaxCreditID;
				sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
				sqlComm.Parameters["@ConvCredit"].Value=dblDiffCredit;
				sqlComm.CommandText = SqlStr;
				sqlComm.ExecuteNonQuery();
			}

			// Update allocation for the converted amounts
			SqlStr="Update Allocation Set ConvAmount=ROUND(Amount*@Conv,2),";
			SqlStr+="ConvDiscount=Discount*@Conv ";
			SqlStr+="Where ADJTranType='Purchase Credit Note' and ";
			SqlStr+="AdjID=@ID";
			sqlComm.Parameters.Clear();
			sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			sqlComm.Parameters.Add(new SqlParameter("@Conv", SqlDbType.Decimal));
			sqlComm.Parameters["@ID"].Value=ID;
			sqlComm.Parameters["@Conv"].Value=dblCurrencyFactor;
			sqlComm.CommandText = SqlStr;
			sqlComm.ExecuteNonQuery();

			sqlComm.Dispose();
			Cursor.Current = Cursors.Default;


			if (!boolInTran)
			{
				sqlTran.Commit();
				sqlComm.Dispose();
				sqlConn.Close();
			}
			}
			catch (SqlException er)
			{
				ErrorMsg = er.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				if (!boolInTran)
				{
					sqlTran.Rollback();
					sqlComm.Dispose();
					sqlConn.Close();
				}
				
				Cursor.Current = Cursors.Default;
			}
        }
        
		#endregion

		#region Class Properties
		public int ID
		{
			get
			{
				return intID;
			}
			set
			{
				intID = value;
			}
		}
		public int TranID
		{
			get
			{
				return intTranID;
			}
			set
			{
				intTranID = value;
			}
		}
		public DateTime TranDate
		{
			get
			{
				return dtTranDate;
			}
			set
			{
				dtTranDate = value;
			}
		}
		public int PeriodNo
		{
			get
			{
				return intPeriodNo;
			}
			set
			{
				intPeriodNo = value;
			}
		}
		public string PeriodDesc
		{
			get
			{
				return strPeriodDesc;
			}
			set
			{
				strPeriodDesc = value;
			}
		}
		/// <summary>
		/// Held in strInvoiceNo and written to the DocNo column of every Journal row of the note.
		/// IsPurchaseCreditNoteDuplicate checks the same column.
		/// </summary>
		public string CreditNoteNo
		{
			get
			{
				return strInvoiceNo;
			}
			set
			{
				strInvoiceNo = value;
			}
		}
		public string RefNo
		{
			get
			{
				return strRefNo;
			}
			set
			{
				strRefNo = value;
			}
		}
		public int SupplierID
		{
			get
			{
				return intSupplierID;
			}
			set
			{
				intSupplierID = value;
			}
		}
		public string SupplierCode
		{
			get
			{
				return strSupplierCode;
			}
			set
			{
				strSupplierCode = value;
			}
		}
		public string SupplierName
		{
			get
			{
				return strSupplierName;
			}
			set
			{
				strSupplierName = value;
			}
		}
		public int NominalID
		{
			get
			{
				return intNominalID;
			}
			set
			{
				intNominalID = value;
			}
		}
		public int AnalysisID
		{
			get
			{
				return intAnalysisID;
			}
			set
			{
				intAnalysisID = value;
			}
		}
		public double NetAmount
		{
			get
			{
				return dblNetAmount;
			}
			set
			{
				dblNetAmount = value;
			}
		}
		public int VATID
		{
			get
			{
				return intVATID;
			}
			set
			{
				intVATID = value;
			}
		}
		public string VATCode
		{
			get
			{
				return strVATCode;
			}
			set
			{
				strVATCode = value;
			}
		}
		public double VATRate
		{
			get
			{
				return dblVATRate;
			}
			set
			{
				dblVATRate = value;
			}
		}
		public double VATAmount
		{
			get
			{
				return dblVATAmount;
			}
			set
			{
				dblVATAmount = value;
			}
		}
		/// <summary>
		/// Used only for the balance postings in InsertData and UpdateData; the Journal rows
		/// compute their gross from net plus VAT.
		/// </summary>
		public double GrossAmount
		{
			get
			{
				return dblGrossAmount;
			}
			set
			{
				dblGrossAmount = value;
			}
		}
		public double AllocAmount
		{
			get
			{
				return dblAllocAmount;
			}
			set
			{
				dblAllocAmount = value;
			}
		}
		public string Narration
		{
			get
			{
				return strNarration;
			}
			set
			{
				strNarration = value;
			}
		}
		public int UserID
		{
			get
			{
				return intUserID;
			}
			set
			{
				intUserID = value;
			}
		}
		/// <summary>
		/// Must be assigned before any database method runs. The class opens and closes the
		/// connection itself, and often closes it at the end even if it was open on entry.
		/// </summary>
		public SqlConnection Connection
		{
			get
			{
				return sqlConn;
			}
			set
			{
				sqlConn = value;
			}
		}
		public string ErrorMsg
		{
			get
			{
				return strErrMsg;
			}
			set
			{
				strErrMsg = value;
			}
		}
		/// <summary>
		/// Turns the balance updates through Functions on or off for every write method.
		/// </summary>
		public bool RelateUser
		{
			get
			{
				return boolRelateUser;
			}
			set
			{
				boolRelateUser = value;
			}
		}
		public string YearFlag
		{
			get
			{
				return strYearFlag;
			}
			set
			{
				strYearFlag = value;
			}
		}
		
		public double CurrencyFactor
		{
			get
			{
				return dblCurrencyFactor;
			}
			set
			{
				// Zero and negative factors are replaced by 1, so assigning -2 stores 1.
				if(value>0)
					dblCurrencyFactor=value;
				else
					dblCurrencyFactor=1;
			}
		}

        /// <summary>
        /// Written to the ConversionRate column by the insert and update methods, and read back by
        /// FetchData.
        /// </summary>
        public double ConversionRate
        {
            get
            {
                return dblConversionRate;
            }
            set
            {
                dblConversionRate = value;
            }
        }

		/// <summary>
		/// Rounds half away from zero to intDigit decimals. It adds 5 in the next decimal place to
		/// the absolute value, keeps the whole part, and cuts the fraction's text to intDigit
		/// digits. Round(1.236, 2) adds .005 to get 1.241, keeps 1 and the fraction text .24, and
		/// returns 1.24; Round(-1.236, 2) returns -1.24. Zero returns 0.
		/// </summary>
		public static double Round(double dblVal, int intDigit)
		{
			bool boolPositive=true;
			if (dblVal < 0) boolPositive=false;
			dblVal=Math.Abs(dblVal);
			if (dblVal.ToString().Length == 0) return 0; else if (dblVal == 0) return 0; else
			{
				double dblOrigVal=0, dblResult;
				int intWhole=0;
				double dblFraction=0;
				string strtmp="", strRound=".";
				string strFinalRound="";
				// Builds the offset text as a point followed by intDigit zeros and then 5;
				// intDigit 2 gives .005.
				for(int k=0;k<=intDigit-1;k++)
				{
					strRound = strRound + "0";
				}
				strRound = strRound + '5';
				dblOrigVal = dblVal + Convert.ToDouble(strRound);
				intWhole = Convert.ToInt32(Math.Floor(dblOrigVal));
				dblFraction = dblOrigVal - intWhole;
				strtmp = dblFraction.ToString();
				if (strtmp != "0")
				{
					strtmp = strtmp + "000";
					// Padding with 000 keeps Substring in range for short fractions, so 0.2
					// becomes 0.2000. Substring(1, intDigit + 1) then drops the leading 0 and
					// keeps the point and intDigit digits, giving .20.
					strtmp = strtmp.Substring(1, intDigit + 1);
				}
				strFinalRound = intWhole.ToString() + strtmp;
				dblResult = Convert.ToDouble(strFinalRound);
				if(!boolPositive) dblResult = -dblResult;
				return dblResult;
			}
		}

		public bool IsPurchaseCreditNoteDuplicate(string Mode, string DocumentNo)
		{
			// Edit and Alloc modes always pass this check without querying.
			if (Mode=="Edit"||Mode=="Alloc")
				return false;
			bool boolDuplicate = false;
			string strSql="";
			// Counts Master Control rows of purchase credit notes with the same document number;
			// any count above zero is a duplicate.
			strSql="SELECT COUNT(*) AS CNT FROM JOURNAL WHERE TRANTYPE='Purchase Credit Note' AND TRANSUBTYPE='Master Control' ";
			strSql=strSql +"AND DOCNO = @DOCNO";
			// The connection is opened if closed and left open afterwards. An SQL error returns
			// false with ErrorMsg set.
			if (this.Connection.State == ConnectionState.Closed)
			{
				this.Connection.Open();
			}
			
			SqlCommand objcmd = new SqlCommand(strSql, this.Connection);
			try
			{
				SqlDataReader dr=null;
				objcmd.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
				objcmd.Parameters["@DOCNO"].Value = DocumentNo;	
				dr=objcmd.ExecuteReader();
				while(dr.Read())
				{
					if(dr["CNT"]!=System.DBNull.Value)
					{
						if(int.Parse(dr["CNT"].ToString())>0)
						{
							boolDuplicate  = true;
							break;
						}
					}
				}
				dr.Close();
				objcmd.Dispose();
				objcmd=null;
				return boolDuplicate;
			}
			catch (SqlException er)
			{
				ErrorMsg = er.ToString();
				objcmd.Dispose();
				return false;
			}
		}
	
		/// <summary>
		/// Returns the VatDate of the note's rows with this TranID, taking the last non-null value
		/// read. It returns DateTime.MinValue when no row has a VAT date or when an SQL error
		/// occurs. The connection is left open on success and closed on error.
		/// </summary>
		public DateTime GetVATDate(int TranID)
		{
			DateTime dtDate=Convert.ToDateTime(null);
			Cursor.Current = Cursors.WaitCursor;
			string strSql="";
			strSql="select VatDate from Journal where TranID=@TranID and TranType='Purchase Credit Note' and VatDate is not null ";
			SqlCommand objCmd=new SqlCommand(strSql, this.Connection);
			objCmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
			objCmd.Parameters["@TranID"].Value=TranID;
			try
			{
				if (this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				SqlDataReader dr=null;
				dr=objCmd.ExecuteReader();
				while(dr.Read())
				{
					dtDate=Convert.ToDateTime(dr["VATDate"].ToString());
				}
				dr.Close();
				objCmd.Dispose();
				Cursor.Current = Cursors.Default;
				return dtDate;
			}
			catch (SqlException er)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = er.Message;
				Connection.Close();
				objCmd.Dispose();
				return dtDate;
			}
		}
		#endregion
	}
}

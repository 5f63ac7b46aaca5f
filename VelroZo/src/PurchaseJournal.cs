/*
 * Keeps one purchase journal in memory and stores it in the Journal table as rows that share one
 * TranID. InsertData writes a Master Control row, and InsertNomAnalSplitData writes a VAT row, an
 * Analysis row and a per-cost-centre Control row for each split. Allocation rows tie the journal's
 * master ID to other documents, and InsertAllocation, ReverseAllocation and FetchInvoiceData keep
 * the AllocAmount columns in step. The write methods share sqlConn, sqlComm and sqlTran: they join
 * a transaction opened by BeginTransaction, or otherwise open, commit and close their own, though
 * DeleteData always opens its own. Failures are mostly reported by a false or null return with the
 * exception text in ErrorMsg.
 */
using System;
using System.Data;

namespace VelroZo
{
	/// <summary>
	/// The fields hold the journal header as it was last set or loaded, and the database methods
	/// read them as parameter values. Some methods also write back into them: InsertData sets intID
	/// and intTranID, FetchData fills most header fields, and FetchGridData overwrites
	/// strPeriodDesc and strJournalType while it walks its rows.
	/// </summary>
	public class PurchaseJournal
	{
		private int intID;
		/// <summary>
		/// Number shared by every row of one journal: the master, VAT, Analysis and Control rows.
		/// InsertData takes a fresh value from Functions.GetMaxID. The split, update, delete and
		/// conversion methods select rows by it, so it has to be set before any of them is called.
		/// </summary>
		private int intTranID;
		/// <summary>
		/// DateTime.MinValue, the result of Convert.ToDateTime(null), marks "no date". The Journal
		/// writes then send DBNull for DocDate and TranDate. InsertAllocation and the Allocation
		/// update in UpdateHeaderData pass the value on unchanged.
		/// </summary>
		private DateTime dtTranDate;
		/// <summary>
		/// The value 9999 makes the insert and update methods skip the nominal balance calls while
		/// still updating the supplier balance. On current-year rows the fetch methods label it
		/// "Future Period".
		/// </summary>
		private int intPeriodNo;
		private string strPeriodDesc;
		/// <summary>
		/// Stored in the Purpose column. The three values "Debit", "Op. Bal (Dr.)" and
		/// "OpBal(Dr)NoVAT" form the group that every side choice in this class tests for. Any
		/// other value, including an empty string, takes the opposite branch.
		/// </summary>
		private string strJournalType;
		private string strJournalNo;
		private string strRefNo;
		private int intSupplierID;
		private string strSupplierCode;
		private string strSupplierName;
		/// <summary>
		/// Nominal of the master row. InsertNomAnalSplitData and UpdateHeaderData copy it into the
		/// AnalysisID column of the VAT and Analysis rows, which links each split back to the
		/// journal's nominal.
		/// </summary>
		private int intNominalID;
		/// <summary>
		/// Written only to the master row and to Control rows created by InsertNomAnalSplitData.
		/// </summary>
		private int intAnalysisID;
		private string strNarration;
		private double dblNetAmount;
		private double dblVATAmount;
		/// <summary>
		/// Only the balance calls in InsertData and UpdateData read this value. The GrossAmount
		/// column those methods write is computed from net plus VAT.
		/// </summary>
		private double dblGrossAmount;
		private int intVATID;
		private string strVATCode;
		private double dblVATRate;
		/// <summary>
		/// Connection, command and transaction shared by all methods. A write method in its own
		/// transaction replaces sqlComm and sqlTran. The fetch methods replace sqlComm and close
		/// the connection, which ends any transaction still pending on it.
		/// </summary>
		private System.Data.SqlClient.SqlConnection sqlConn;
		private System.Data.SqlClient.SqlCommand sqlComm;
		private System.Data.SqlClient.SqlTransaction sqlTran;
		/// <summary>
		/// True between BeginTransaction and a successful CommitTransaction or RollbackTransaction.
		/// DeleteData and UpdateData also set it for a while so that helper methods join their
		/// transaction instead of opening another one.
		/// </summary>
		private bool boolInTran;
		private int intUserID;
		private string strErrMsg;
		/// <summary>
		/// FetchData sets it to "C" or "L". InsertNomAnalSplitData has a parameter with the same
		/// name that hides this field, so the split rows store the argument, not this value.
		/// </summary>
		private string strYearFlag;
		/// <summary>
		/// Copied into the ConversionRate column by every Journal insert and update in this class.
		/// </summary>
		private double dblConversionRate;
		/// <summary>
		/// Stays 0 until CurrencyFactor is assigned, and the setter never stores 0 or a negative
		/// value. RecalculateConvertedAmount multiplies by this field, so running it before a
		/// factor is set writes zero converted amounts.
		/// </summary>
		private double dblCurrencyFactor = 0;
		/// <summary>
		/// When true, InsertAllocation negates the amount it adds to the allocated document's row
		/// and to that document's Control rows. The amounts added to this journal's own rows are
		/// never negated.
		/// </summary>
		public bool boolNegativePayment = false;

		/// <summary>
		/// Starts every field at its empty value. A Connection must be assigned before any database
		/// method is called.
		/// </summary>
		public PurchaseJournal()
		{
			Initialize();
		}

		/// <summary>
		/// Resets the header fields and the connection references. sqlTran, dblCurrencyFactor and
		/// boolNegativePayment keep the values given by their field initializers.
		/// </summary>
		private void Initialize()
		{
			this.intID = 0;
			this.intTranID = 0;
			// Convert.ToDateTime(null) returns DateTime.MinValue, the "no date" value that the
			// write methods test against.
			this.dtTranDate = Convert.ToDateTime(null);
			this.intPeriodNo = 0;
			this.strPeriodDesc = "";
			this.strJournalType = "";
			this.strJournalNo = "";
			this.strRefNo = "";
			this.intSupplierID = 0;
			this.strSupplierCode = "";
			this.strSupplierName = "";
			this.strNarration = "";
			this.dblNetAmount = 0;
			this.dblVATAmount = 0;
			this.dblGrossAmount = 0;
			this.intNominalID = 0;
			this.intAnalysisID = 0;
			this.intVATID = 0;
			this.strVATCode = "";
			this.dblVATRate = 0;
			// With a null connection, the first database method fails on sqlConn.State. Most
			// methods catch that failure and report it through ErrorMsg.
			this.sqlConn = null;
			this.sqlComm = null;
			this.boolInTran = false;
			this.intUserID = 0;
			this.strErrMsg = "";
			this.strYearFlag = "";
			this.dblConversionRate = 0;
		}

		/// <summary>
		/// Opens a transaction that InsertData, InsertNomAnalSplitData, InsertAllocation,
		/// UpdateData, UpdateHeaderData, ReverseAllocation and RecalculateConvertedAmount then
		/// join, so a master row and its splits can be committed or rolled back together. Returns
		/// false and sets ErrorMsg when the connection cannot be opened.
		/// </summary>
		public bool BeginTransaction()
		{
			try
			{
				// An already open connection is closed first, so the transaction always starts on
				// a freshly opened connection. Closing it also drops anything still uncommitted on
				// it.
				if (sqlConn.State == System.Data.ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();
				sqlTran = sqlConn.BeginTransaction();
				// The command gets the transaction here because SqlClient rejects commands on a
				// connection that has a pending transaction unless the command carries it.
				sqlComm = new System.Data.SqlClient.SqlCommand();
				sqlComm.Connection = this.Connection;
				sqlComm.Transaction = sqlTran;
				// From here on, the write methods skip their own open, commit and close steps and
				// run on this sqlComm.
				this.boolInTran = true;
				return true;
			}
			catch (Exception e)
			{
				this.ErrorMsg = e.ToString();
				return false;
			}
		}

		/// <summary>
		/// Ends the shared transaction, disposes the command and closes the connection. It has no
		/// return value: failure shows only in ErrorMsg.
		/// </summary>
		public void CommitTransaction()
		{
			try
			{
				// If Commit throws, the lines below are skipped, so boolInTran stays true and the
				// connection stays open.
				sqlTran.Commit();
				sqlComm.Dispose();
				this.Connection.Close();
				this.boolInTran = false;
			}
			catch (Exception e)
			{
				this.ErrorMsg = e.ToString();
			}
		}

		/// <summary>
		/// Mirrors CommitTransaction but discards the work. It too records failure only in ErrorMsg
		/// and leaves boolInTran true if Rollback throws.
		/// </summary>
		public void RollbackTransaction()
		{
			try
			{
				sqlTran.Rollback();
				sqlComm.Dispose();
				this.Connection.Close();
				this.boolInTran = false;
			}
			catch (Exception e)
			{
				this.ErrorMsg = e.ToString();
			}
		}

		/// <summary>
		/// Writes the journal's Master Control row from the header fields, under a newly drawn
		/// TranID, and records the new row ID in intID. It then moves the nominal and supplier
		/// balances by the gross amount. Outside BeginTransaction it commits on its own, so splits
		/// added afterwards go into separate transactions.
		/// </summary>
		public bool InsertData()
		{
			string strSQL;
			System.Data.SqlClient.SqlDataReader dr = null;

			// The wait cursor is set back to default on both the success and the failure path.
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			try
			{
				// Own-transaction setup, used only when no caller transaction is active. The same
				// block is repeated in the other write methods.
				if (!boolInTran)
				{
					if (sqlConn.State == System.Data.ConnectionState.Open)
					{
						sqlConn.Close();
					}
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new System.Data.SqlClient.SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}

				// GetMaxID receives sqlComm, so it runs on the same connection and transaction as
				// the INSERT. Calling InsertData twice on one object therefore starts a second
				// journal under a new TranID.
				this.intTranID = Functions.GetMaxID(sqlComm, "LastPurchaseJrnTranNo");

				// A single batch both inserts the row and returns its identity through SELECT
				// @@IDENTITY, which is why ExecuteReader is used instead of ExecuteNonQuery.
				strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
				strSQL += "TranType, TranSubType, Purpose, SupplierID, NominalID, AnalysisID, ";
				strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
				strSQL += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
				strSQL += "CreatedOn) ";
				strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, @TranType, ";
				strSQL += "@TranSubType, @Purpose, @SupplierID, @NominalID, @AnalysisID, ";
				strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
				strSQL += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
				strSQL += "@CreatedOn) ";
				strSQL += "SELECT @@IDENTITY AS ID";

				sqlComm.CommandText = strSQL;

				// sqlComm is reused from statement to statement, so each statement clears the
				// parameters left by the previous one before adding its own.
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = this.intTranID;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@DocNo"].Value = this.strJournalNo;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
				// DocDate and TranDate both come from dtTranDate. The MinValue sentinel becomes
				// DBNull in both columns.
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@DocDate"].Value = this.dtTranDate;
				}

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@RefNo"].Value = this.strRefNo;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
				}

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@PeriodNo"].Value = this.intPeriodNo;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
				// The fixed TranType "Purchase Journal" with TranSubType "Master Control"
				// identifies the master row. FetchGridData, FetchInvoiceData, UpdateHeaderData and
				// RecalculateConvertedAmount filter on this pair.
				sqlComm.Parameters["@TranType"].Value = "Purchase Journal";

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@TranSubType"].Value = "Master Control";

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Purpose", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@Purpose"].Value = this.strJournalType;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@SupplierID"].Value = this.intSupplierID;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NominalID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@NominalID"].Value = this.intNominalID;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@AnalysisID"].Value = this.intAnalysisID;

				// Picks the side of the master row. For a "Debit" journal with net 100 and VAT 20,
				// Debit is 0 and Credit is 120. For "Credit", or any value outside the three,
				// Debit is 120 and Credit is 0.
				if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
				{
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Debit", System.Data.SqlDbType.Float));
					sqlComm.Parameters["@Debit"].Value = 0;

					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Credit", System.Data.SqlDbType.Float));
					sqlComm.Parameters["@Credit"].Value = dblNetAmount + dblVATAmount;
				}
				else
				{
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Debit", System.Data.SqlDbType.Float));
					sqlComm.Parameters["@Debit"].Value = dblNetAmount + dblVATAmount;

					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Credit", System.Data.SqlDbType.Float));
					sqlComm.Parameters["@Credit"].Value = 0;
				}

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
				sqlComm.Parameters["@NetAmount"].Value = this.dblNetAmount;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
				sqlComm.Parameters["@VATAmount"].Value = this.dblVATAmount;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
				// The stored gross is always net plus VAT, whatever dblGrossAmount holds.
				sqlComm.Parameters["@GrossAmount"].Value = this.dblNetAmount + this.dblVATAmount;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@VATID"].Value = this.intVATID;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
				// VATRefID is only filled on Analysis rows, where it points to their VAT row. The
				// master row stores 0.
				sqlComm.Parameters["@VATRefID"].Value = 0;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@VATCode"].Value = this.strVATCode;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRate", System.Data.SqlDbType.Float));
				sqlComm.Parameters["@VATRate"].Value = this.dblVATRate;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@Narration"].Value = this.strNarration;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConversionRate", System.Data.SqlDbType.Float));
				sqlComm.Parameters["@ConversionRate"].Value = this.ConversionRate;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@CreatedBy"].Value = this.intUserID;

				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
				// DateTime.Today has no time part, so CreatedOn records the date only.
				sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

				dr = sqlComm.ExecuteReader();
				// If the batch returns no row, intID keeps its previous value.
				if (dr.Read()) this.intID = Convert.ToInt32(dr["ID"]);
				dr.Close();

				// For the debit group, the nominal call gets the amount in its first amount
				// argument and the supplier balance moves by +dblGrossAmount. For other types, the
				// amount goes in the second argument and the supplier balance moves by
				// −dblGrossAmount. With period 9999 only the supplier call runs.
				if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
				{
					if (intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm, intNominalID, this.dblGrossAmount, 0);
					Functions.UpdateSupplierBalance(sqlComm, intSupplierID, this.dblGrossAmount);
				}
				else
				{
					if (intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm, intNominalID, 0, this.dblGrossAmount);
					Functions.UpdateSupplierBalance(sqlComm, intSupplierID, -1 * this.dblGrossAmount);
				}

				// Only a transaction this method opened is committed here. Inside a caller's
				// transaction, the rows stay pending until CommitTransaction.
				if (!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}

				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				return true;
			}
			catch (Exception e)
			{
				// Every exception type is caught here, not just SqlException.
				this.strErrMsg = e.ToString();

				// Inside a caller's transaction nothing is rolled back here. The failed work stays
				// in that transaction until the caller calls RollbackTransaction.
				if (!boolInTran)
				{
					// If the reader was never created (failure before ExecuteReader), dr is null
					// here and there is nothing to close.
					if (dr != null) dr.Close();
					sqlTran.Rollback();
					sqlComm.Dispose();
					sqlConn.Close();
				}

				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				return false;
			}
		}

        /// <summary>
        /// Adds one split line to a journal whose intTranID is already set, normally just after
        /// InsertData. It writes a VAT row and an Analysis row, and adds the split's gross to the
        /// Control row of its cost centre, creating that row if needed. A null strYearFlag makes
        /// Trim throw, which the catch turns into a false return.
        /// </summary>
        public bool InsertNomAnalSplitData(	double SplitNetAmount, double SplitVATAmount, int VATID,
											string VATCode, double VATRate, int AnalysisID, int CostCentreID,
											int VATControlID, string Notes, string strYearFlag)
        {
            string strSQL;
            int VATRefID = 0, TotRec = 0;
            System.Data.SqlClient.SqlDataReader dr = null;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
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
                    sqlComm = new System.Data.SqlClient.SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // First statement: the VAT row. It ends with SELECT @@IDENTITY so that the
                // Analysis row written next can refer to it through VATRefID.
                strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                strSQL += "TranType, TranSubType, Purpose, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                strSQL += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
                strSQL += "CreatedOn,YearFlag) ";
                strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                strSQL += "@TranType, @TranSubType, @Purpose, @SupplierID, @NominalID, @AnalysisID, @CostCentreID,";
                strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                strSQL += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
                strSQL += "@CreatedOn,@YearFlag) ";
                strSQL += "SELECT @@IDENTITY AS ID";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                // All parameters are declared first and given values afterwards. The three
                // statements in this method follow the same pattern.
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Purpose", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Debit", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Credit", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConversionRate", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@YearFlag", System.Data.SqlDbType.VarChar));

                sqlComm.Parameters["@TranID"].Value = this.intTranID;
                sqlComm.Parameters["@DocNo"].Value = this.strJournalNo;
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters["@RefNo"].Value = this.strRefNo;
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters["@PeriodNo"].Value = this.intPeriodNo;
                sqlComm.Parameters["@TranType"].Value = "Purchase Journal";
                // TranSubType "VAT" marks the row holding the tax part. NominalID is the VAT
                // control account passed in, and AnalysisID carries the journal's own nominal.
                sqlComm.Parameters["@TranSubType"].Value = "VAT";
                sqlComm.Parameters["@Purpose"].Value = this.strJournalType;
                sqlComm.Parameters["@SupplierID"].Value = this.intSupplierID;
                sqlComm.Parameters["@NominalID"].Value = VATControlID;
                sqlComm.Parameters["@AnalysisID"].Value = this.intNominalID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                // Split rows sit on the opposite side from the master row. For a "Debit" journal
                // with master Credit 120, the VAT row gets Debit 20 and the Analysis row gets
                // Debit 100, which together match the 120.
                if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                {
                    sqlComm.Parameters["@Debit"].Value = SplitVATAmount;
                    sqlComm.Parameters["@Credit"].Value = 0;
                }
                else
                {
                    sqlComm.Parameters["@Debit"].Value = 0;
                    sqlComm.Parameters["@Credit"].Value = SplitVATAmount;
                }
                sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                // Every split row stores the whole split: net, VAT and gross are the same on the
                // VAT and Analysis rows. Only Debit and Credit differ between them.
                sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
                sqlComm.Parameters["@VATID"].Value = VATID;
                sqlComm.Parameters["@VATRefID"].Value = 0;
                sqlComm.Parameters["@VATCode"].Value = VATCode;
                sqlComm.Parameters["@VATRate"].Value = VATRate;
                sqlComm.Parameters["@Narration"].Value = Notes;
                sqlComm.Parameters["@ConversionRate"].Value = this.ConversionRate;
                sqlComm.Parameters["@CreatedBy"].Value = this.intUserID;
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();
                dr = sqlComm.ExecuteReader();
                // If no identity row comes back, VATRefID stays 0 and the Analysis row is linked
                // to nothing.
                if (dr.Read()) VATRefID = Convert.ToInt32(dr["ID"]);
                dr.Close();

                // As for the master row, the nominal call takes the amount in the argument
                // position opposite to the column it fills on the row. Period 9999 skips the call.
                if (intPeriodNo != 9999)
                {
                    if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                        Functions.UpdateNomAnalBalance(sqlComm, VATControlID, 0, SplitVATAmount);
                    else
                        Functions.UpdateNomAnalBalance(sqlComm, VATControlID, SplitVATAmount, 0);
                }

                // Second statement: the Analysis row. It has no identity select, because nothing
                // later needs its ID.
                strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                strSQL += "TranType, TranSubType, Purpose, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                strSQL += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
                strSQL += "CreatedOn,YearFlag) ";
                strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                strSQL += "@TranType, @TranSubType, @Purpose, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                strSQL += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
                strSQL += "@CreatedOn,@YearFlag) ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Purpose", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Debit", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Credit", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConversionRate", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@YearFlag", System.Data.SqlDbType.VarChar));

                sqlComm.Parameters["@TranID"].Value = this.intTranID;
                sqlComm.Parameters["@DocNo"].Value = this.strJournalNo;
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters["@RefNo"].Value = this.strRefNo;
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters["@PeriodNo"].Value = this.intPeriodNo;
                sqlComm.Parameters["@TranType"].Value = "Purchase Journal";
                sqlComm.Parameters["@TranSubType"].Value = "Analysis";
                sqlComm.Parameters["@Purpose"].Value = this.strJournalType;
                sqlComm.Parameters["@SupplierID"].Value = this.intSupplierID;
                // The Analysis row stores the split's analysis account as NominalID and the
                // journal's nominal as AnalysisID. UpdateHeaderData keeps that second link by
                // writing intNominalID into AnalysisID.
                sqlComm.Parameters["@NominalID"].Value = AnalysisID;
                sqlComm.Parameters["@AnalysisID"].Value = this.intNominalID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                {
                    // The Analysis row carries only the net amount on its side. The VAT part is on
                    // the VAT row written above.
                    sqlComm.Parameters["@Debit"].Value = SplitNetAmount;
                    sqlComm.Parameters["@Credit"].Value = 0;
                }
                else
                {
                    sqlComm.Parameters["@Debit"].Value = 0;
                    sqlComm.Parameters["@Credit"].Value = SplitNetAmount;
                }
                sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
                sqlComm.Parameters["@VATID"].Value = VATID;
                // Points the Analysis row at the VAT row just inserted. FetchNominalAnalysisData
                // returns this link to the split grid.
                sqlComm.Parameters["@VATRefID"].Value = VATRefID;
                sqlComm.Parameters["@VATCode"].Value = VATCode;
                sqlComm.Parameters["@VATRate"].Value = VATRate;
                sqlComm.Parameters["@Narration"].Value = Notes;
                sqlComm.Parameters["@ConversionRate"].Value = this.ConversionRate;
                sqlComm.Parameters["@CreatedBy"].Value = this.intUserID;
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();
                sqlComm.ExecuteNonQuery();

                // Moves the analysis account's balance by the net amount, with the same argument
                // mirroring as the VAT account above.
                if (intPeriodNo != 9999)
                {
                    if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                        Functions.UpdateNomAnalBalance(sqlComm, AnalysisID, 0, SplitNetAmount);
                    else
                        Functions.UpdateNomAnalBalance(sqlComm, AnalysisID, SplitNetAmount, 0);
                }

                // One Control row is kept per cost centre of a journal. This count decides whether
                // the split is added to an existing row or starts a new one.
                strSQL = "SELECT Count(ID) TotRec FROM Journal ";
                strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = this.intTranID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                dr = sqlComm.ExecuteReader();
                if (dr.Read()) TotRec = Convert.ToInt32(dr["TotRec"]);
                dr.Close();

                // Update path. Example for a "Debit" journal: a first split of net 100 and VAT 20
                // in cost centre 5 inserts a Control row with Credit 120. A second split of 50 and
                // 10 there raises it to Credit 180, Net 150, VAT 30 and Gross 180.
                if (TotRec > 0)
                {
                    strSQL = "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
                    strSQL += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
                    // YearFlag and ConversionRate are replaced with the current values, not added
                    // up like the amounts.
                    strSQL += "GrossAmount = GrossAmount + @GrossAmount,YearFlag=@YearFlag,ConversionRate=@ConversionRate ";
                    strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                    strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Debit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Credit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@YearFlag", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConversionRate", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@TranID"].Value = this.intTranID;
                    sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                    sqlComm.Parameters["@Debit"].Value = SplitNetAmount + SplitVATAmount;
                    // The Control row sits on the same side as the master row: Credit for the
                    // debit group and Debit otherwise.
                    if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                    {
                        sqlComm.Parameters["@Debit"].Value = 0;
                        sqlComm.Parameters["@Credit"].Value = SplitNetAmount + SplitVATAmount;
                    }
                    else
                    {
                        sqlComm.Parameters["@Debit"].Value = SplitNetAmount + SplitVATAmount;
                        sqlComm.Parameters["@Credit"].Value = 0;
                    }
                    sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                    sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                    sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
                    sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();
                    sqlComm.Parameters["@ConversionRate"].Value = this.ConversionRate;
                    sqlComm.ExecuteNonQuery();
                }
                else
                {
                    // Insert path, taken for the first split of each cost centre.
                    strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                    strSQL += "TranType, TranSubType, Purpose, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                    strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                    strSQL += "VATRefID, VATCode, VATRate, Narration,ConversionRate, CreatedBy, ";
                    strSQL += "CreatedOn,YearFlag) ";
                    strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                    strSQL += "@TranType, @TranSubType, @Purpose, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                    strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                    strSQL += "@VATRefID, @VATCode, @VATRate, @Narration,@ConversionRate, @CreatedBy, ";
                    strSQL += "@CreatedOn,@YearFlag) ";

                    sqlComm.CommandText = strSQL;

                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Purpose", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Debit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Credit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConversionRate", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@YearFlag", System.Data.SqlDbType.VarChar));

                    sqlComm.Parameters["@TranID"].Value = this.intTranID;
                    sqlComm.Parameters["@DocNo"].Value = this.strJournalNo;
                    if (dtTranDate == Convert.ToDateTime(null))
                    {
                        sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                    }
                    else
                    {
                        sqlComm.Parameters["@DocDate"].Value = this.dtTranDate;
                    }
                    sqlComm.Parameters["@RefNo"].Value = this.strRefNo;
                    if (dtTranDate == Convert.ToDateTime(null))
                    {
                        sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                    }
                    else
                    {
                        sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
                    }
                    sqlComm.Parameters["@PeriodNo"].Value = this.intPeriodNo;
                    sqlComm.Parameters["@TranType"].Value = "Purchase Journal";
                    sqlComm.Parameters["@TranSubType"].Value = "Control";
                    sqlComm.Parameters["@Purpose"].Value = this.strJournalType;
                    sqlComm.Parameters["@SupplierID"].Value = this.intSupplierID;
                    // A new Control row takes the journal's nominal and analysis IDs, blank VAT
                    // fields and the journal narration, not the split notes. No balance call is
                    // made for Control rows in this method.
                    sqlComm.Parameters["@NominalID"].Value = this.intNominalID;
                    sqlComm.Parameters["@AnalysisID"].Value = this.intAnalysisID;
                    sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                    if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                    {
                        sqlComm.Parameters["@Debit"].Value = 0;
                        sqlComm.Parameters["@Credit"].Value = SplitNetAmount + SplitVATAmount;
                    }
                    else
                    {
                        sqlComm.Parameters["@Debit"].Value = SplitNetAmount + SplitVATAmount;
                        sqlComm.Parameters["@Credit"].Value = 0;
                    }
                    sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                    sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                    sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
                    sqlComm.Parameters["@VATID"].Value = 0;
                    sqlComm.Parameters["@VATRefID"].Value = 0;
                    sqlComm.Parameters["@VATCode"].Value = "";
                    sqlComm.Parameters["@VATRate"].Value = 0;
                    sqlComm.Parameters["@Narration"].Value = this.strNarration;
                    sqlComm.Parameters["@ConversionRate"].Value = this.ConversionRate;
                    sqlComm.Parameters["@CreatedBy"].Value = this.intUserID;
                    sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                    sqlComm.Parameters["@YearFlag"].Value = strYearFlag.Trim();

                    sqlComm.ExecuteNonQuery();
                }

				// Commit only when this call opened the transaction. Each split is then durable on
				// its own, separately from the master row.
				if (!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return true;
            }
            catch (Exception e)
            {
                this.strErrMsg = e.ToString();

				if (!boolInTran)
				{
					if (dr != null) dr.Close();
					sqlTran.Rollback();
					sqlComm.Dispose();
					sqlConn.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Records that this journal, identified by intID as AdjID, settles AllocAmount of document
        /// row InvoiceID. It adds the amount to that document's AllocAmount and spreads it over the
        /// document's Control rows, then does the same for this journal's master row and its
        /// Control rows outside the suspense cost centre. The journal must already be saved, so
        /// that intID and intTranID are set.
        /// </summary>
        public bool InsertAllocation(int InvoiceID, double AllocAmount, int SuspenseCostCentreID)
        {
            string strSQL, Purpose = "";
            int TTranID = 0, RecCount = 0;
            double TotAmt = 0, UnAllocAmt;
            DateTime dt = Convert.ToDateTime(null);
            System.Data.SqlClient.SqlDataReader dr = null;
            System.Data.DataTable ddt = null;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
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
                    sqlComm = new System.Data.SqlClient.SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // Reads the document's transaction, type, date and gross. If no row matches,
                // TTranID stays 0, Purpose stays empty, dt stays MinValue and TotAmt stays 0.
                strSQL = "SELECT TranID, TranType, TranDate, GrossAmount FROM Journal ";
                strSQL += "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = InvoiceID;
                dr = sqlComm.ExecuteReader();
                while (dr.Read())
                {
                    TTranID = Convert.ToInt32(dr["TranID"]);
                    Purpose = Convert.ToString(dr["TranType"]);
                    dt = Convert.ToDateTime(dr["TranDate"]);
                    TotAmt = Convert.ToDouble(dr["GrossAmount"]);
                }
                dr.Close();
                
                // The Allocation row pairs the document (Doc fields) with this journal (Adj
                // fields). ReverseAllocation and FetchInvoiceData find these rows through AdjID.
                strSQL = "INSERT INTO Allocation (DocID, DocTranType, DocTranDate, AdjID, ";
                strSQL += "AdjTranType, AdjTranDate, Amount, CreatedBy, CreatedOn) ";
                strSQL += "VALUES (@DocID, @DocTranType, @DocTranDate, @AdjID, ";
                strSQL += "@AdjTranType, @AdjTranDate, @Amount, @CreatedBy, @CreatedOn) ";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocTranType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocTranDate", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AdjTranType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AdjTranDate", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Amount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedBy", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));

                sqlComm.Parameters["@DocID"].Value = InvoiceID;
                sqlComm.Parameters["@DocTranType"].Value = Purpose;
                sqlComm.Parameters["@DocTranDate"].Value = dt;
                sqlComm.Parameters["@AdjID"].Value = intID;
                sqlComm.Parameters["@AdjTranType"].Value = "Purchase Journal";
                sqlComm.Parameters["@AdjTranDate"].Value = dtTranDate;
                sqlComm.Parameters["@Amount"].Value = AllocAmount;
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                sqlComm.ExecuteNonQuery();

                // The amount is added to the document's own row, negated when boolNegativePayment
                // is set.
                strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                strSQL += "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
				if (boolNegativePayment)
					sqlComm.Parameters["@AllocAmount"].Value = (-1 * AllocAmount);
				else
					sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = InvoiceID;
                sqlComm.ExecuteNonQuery();

                // The document's Control rows are found through the TranID and TranType read
                // above.
                strSQL = "SELECT ID, GrossAmount FROM Journal ";
                strSQL += "WHERE TranID = @TranID AND TranType = @TranType ";
                strSQL += "AND TranSubType = 'Control' ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = TTranID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@TranType"].Value = Purpose;
                dr = sqlComm.ExecuteReader();

                // The rows are copied into a DataTable so the reader is closed before the UPDATE
                // loop runs. SqlClient allows only one open reader per connection unless multiple
                // active result sets are turned on.
                ddt = new System.Data.DataTable();
                ddt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("Amount", System.Type.GetType("System.Double"));
                while (dr.Read())
                {
                    ddt.Rows.Add(new Object[] { 
				   Convert.ToInt32(dr["ID"]),
				   Convert.ToDouble(dr["GrossAmount"]) });
                }
                dr.Close();
                // Spread rule: each row except the last gets Round(rowGross × AllocAmount ÷
                // TotAmt, 2), and the last gets whatever is left. Example: 100 over three Control
                // rows of 100 each (TotAmt 300) gives 33.33, 33.33 and 33.34.
                UnAllocAmt = AllocAmount;
                foreach (System.Data.DataRow myRow in ddt.Rows)
                {
                    RecCount++;
                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    strSQL += "WHERE ID = @ID ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    // Giving the last row the remainder makes the parts add up to exactly
                    // AllocAmount despite the rounding.
                    if (RecCount < ddt.Rows.Count)
                    {
                        sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
						if (boolNegativePayment)
							sqlComm.Parameters["@AllocAmount"].Value = (-1 * Round(Convert.ToDouble(myRow["Amount"]) * AllocAmount / TotAmt, 2));
						else
							sqlComm.Parameters["@AllocAmount"].Value = Round(Convert.ToDouble(myRow["Amount"]) * AllocAmount / TotAmt, 2);
                        // The remainder is kept unsigned even when the flag negates the stored
                        // values, so the last row's share has the same sign handling as the
                        // others.
                        UnAllocAmt = UnAllocAmt - Round(Convert.ToDouble(myRow["Amount"]) * AllocAmount / TotAmt, 2);
                    }
                    else
                    {
                        sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
						if (boolNegativePayment)
							sqlComm.Parameters["@AllocAmount"].Value = (-1 * Round(UnAllocAmt, 2));
						else
							sqlComm.Parameters["@AllocAmount"].Value = Round(UnAllocAmt, 2);
                    }
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = Convert.ToInt32(myRow["ID"]);
                    sqlComm.ExecuteNonQuery();
                }

				// Clear removes the rows but keeps the columns, so the same table is reused for
				// this journal's own Control rows.
				if (ddt !=null ) ddt.Clear();

                // This journal's master row receives the amount as given, whatever
                // boolNegativePayment holds.
                strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                strSQL += "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.intID;
                sqlComm.ExecuteNonQuery();

                // Only this journal's Control rows outside SuspenseCostCentreID share the amount,
                // and TotAmt becomes the sum of their gross. Example: rows of 120 and 60 with 90
                // allocated get 60 and 30.
                strSQL = "SELECT ID, GrossAmount FROM Journal ";
                strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                strSQL += "AND TranSubType = 'Control' AND CostCentreID <> @CostCentreID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = this.intTranID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                dr = sqlComm.ExecuteReader();

                TotAmt = 0;
                while (dr.Read())
                {
                    TotAmt += Convert.ToDouble(dr["GrossAmount"]);
                    ddt.Rows.Add(new Object[] { 
				   Convert.ToInt32(dr["ID"]),
				   Convert.ToDouble(dr["GrossAmount"]) });
                }
                dr.Close();

                UnAllocAmt = AllocAmount;
                // With no matching rows, the loop does nothing and only the master row receives
                // the amount.
                RecCount = 0;
                foreach (System.Data.DataRow myRow in ddt.Rows)
                {
                    RecCount++;
                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    strSQL += "WHERE ID = @ID ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    if (RecCount < ddt.Rows.Count)
                    {
                        sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
                        // If the qualifying rows' gross sums to zero and there are two or more of
                        // them, the division gives an infinite or NaN value and Round throws on
                        // its Int32 conversion. The method then returns false.
                        sqlComm.Parameters["@AllocAmount"].Value = Round(Convert.ToDouble(myRow["Amount"]) * AllocAmount / TotAmt, 2);
                        UnAllocAmt = UnAllocAmt - Round(Convert.ToDouble(myRow["Amount"]) * AllocAmount / TotAmt, 2);
                    }
                    else
                    {
                        sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
                        sqlComm.Parameters["@AllocAmount"].Value = Round(UnAllocAmt, 2);
                    }
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = Convert.ToInt32(myRow["ID"]);
                    sqlComm.ExecuteNonQuery();
                }

                ddt.Dispose();

				if (!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return true;
            }

            catch (Exception e)
            {
                // Any exception type ends here.
                this.strErrMsg = e.ToString();
				// ddt or dr can still be null if the failure came before they were created, and
				// then they are skipped.
				if (ddt != null) ddt.Dispose();
				if (dr != null && !dr.IsClosed) 
				{
					dr.Close();
				}

				if (!boolInTran)
				{
					sqlTran.Rollback();
					if (dr != null) dr.Close();
					sqlComm.Dispose();
					sqlConn.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Builds the journal list grid: one row per Master Control row, with supplier, analysis,
        /// period and creator names joined in. "Current Year Transactions" filters on YearFlag 'C',
        /// "Previous Year Transactions" on 'L', and any other text applies no filter. Returns null
        /// on a SqlException.
        /// </summary>
        public System.Data.DataTable FetchGridData(string TransactionYear)
        {
            string strSQL;
            System.Data.SqlClient.SqlDataReader dr = null;
            System.Data.DataTable ddt = null;
            string strAnal;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // A new command replaces the shared sqlComm and the connection is closed at the
                // end, so this method must not run between BeginTransaction and CommitTransaction.
                sqlComm = new System.Data.SqlClient.SqlCommand();
                ddt = new System.Data.DataTable();
                sqlComm.Connection = sqlConn;
                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "SELECT J.ID, J.TranId, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
                strSQL += "J.DocNo, J.RefNo, J.TranType, J.SupplierID, SN.Name SupplierName, ";
                strSQL += "J.AnalysisID, N.Description AnalysisDesc, J.NetAmount, ";
                strSQL += "J.VATAmount, J.GrossAmount, J.AllocAmount, J.Purpose, ";
                strSQL += "SC.Name CreaterName, J.YearFlag ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSQL += "LEFT OUTER JOIN Name SN ON S.NameID = SN.ID ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.AnalysisID = N.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "LEFT OUTER JOIN Staff SC ON J.CreatedBy = SC.ID ";
                // Only master rows are listed, so each journal appears once, however many splits
                // it has.
                strSQL += "WHERE J.TranType = 'Purchase Journal' AND J.TranSubType = 'Master Control' ";
                if (TransactionYear == "Current Year Transactions")
                    strSQL += "AND J.YEARFLAG = 'C' ";
                else if (TransactionYear == "Previous Year Transactions")
                    strSQL += "AND J.YEARFLAG = 'L' ";

                ddt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                ddt.Columns.Add("DocNo", System.Type.GetType("System.String"));
                ddt.Columns.Add("RefNo", System.Type.GetType("System.String"));
                ddt.Columns.Add("JournalType", System.Type.GetType("System.String"));
                ddt.Columns.Add("SupplierName", System.Type.GetType("System.String"));
                ddt.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                ddt.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                ddt.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                ddt.Columns.Add("Analysis", System.Type.GetType("System.String"));
                ddt.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
                ddt.Columns.Add("SupplierID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
                ddt.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                ddt.Columns.Add("YearFlag", System.Type.GetType("System.String"));

                sqlComm.CommandText = strSQL;
                dr = sqlComm.ExecuteReader();
                while (dr.Read())
                {
                    // The labels are written into the strPeriodDesc and strJournalType fields.
                    // After the loop, those fields hold the last row's values, not the loaded
                    // journal's.
                    if (Convert.ToString(dr["YearFlag"]) == "C")
                    {
                        // A current-year row in period 9999 shows "Future Period". Any YearFlag
                        // other than "C", including NULL, shows "Previous Year".
                        if (Convert.ToInt32(dr["PeriodNo"]) == 9999)
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = Convert.ToString(dr["PeriodDesc"]);
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }

                    // When the join finds no Nominalanalysis row for the master's AnalysisID, the
                    // grid shows "Split Analysis".
                    if (dr["AnalysisDesc"] != System.DBNull.Value)
                        strAnal = Convert.ToString(dr["AnalysisDesc"]);
                    else
                        strAnal = "Split Analysis";

                    // Only the two NoVAT codes get longer display names. Every other Purpose is
                    // shown as stored.
                    if (Convert.ToString(dr["Purpose"]) == "OpBal(Dr)NoVAT")
                        strJournalType = "Op. Bal (Dr.) without VAT";
                    else if (Convert.ToString(dr["Purpose"]) == "OpBal(Cr)NoVAT")
                        strJournalType = "Op. Bal (Cr.) without VAT";
                    else
                        strJournalType = Convert.ToString(dr["Purpose"]);

                    // Convert.ToDateTime and Convert.ToInt32 throw on DBNull, so a NULL TranDate,
                    // PeriodNo, SupplierID or TranID makes this method fail. Only a SqlException
                    // is caught below, so such an error goes to the caller.
                    ddt.Rows.Add(new Object[] { 
				   Convert.ToInt32(dr["ID"]),
				   Convert.ToInt32(dr["TranID"]),
				   Convert.ToDateTime(dr["TranDate"]),
				   Convert.ToString(dr["DocNo"]),
				   Convert.ToString(dr["RefNo"]),
				   strJournalType,
				   Convert.ToString(dr["SupplierName"]),
				   Convert.ToDouble(dr["NetAmount"]),
				   Convert.ToDouble(dr["VATAmount"]),
				   Convert.ToDouble(dr["GrossAmount"]),
				   strAnal,
				   Convert.ToDouble(dr["AllocAmount"]),
				   Convert.ToInt32(dr["SupplierID"]),
				   Convert.ToInt32(dr["PeriodNo"]),
				   strPeriodDesc,
				   Convert.ToString(dr["CreaterName"]),
				   Convert.ToString(dr["YearFlag"])});
                }
                dr.Close();

                sqlComm.Dispose();
                sqlConn.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return ddt;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                ErrorMsg = e.ToString();

                if (dr != null) dr.Close();
                sqlComm.Dispose();
                sqlConn.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Loads the row whose ID is intID into the header fields. Returns false with "No Record
        /// Found" when no row matches. It does not check TranSubType, and it leaves intAnalysisID,
        /// intVATID, strVATCode and dblVATRate as they were. UpdateData writes those four back
        /// unchanged.
        /// </summary>
        public bool FetchData()
        {
            string strSQL;
            System.Data.SqlClient.SqlDataReader dr = null;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // A new command replaces the shared sqlComm, and it is not given a transaction.
                sqlComm = new System.Data.SqlClient.SqlCommand();
                sqlComm.Connection = sqlConn;

                strSQL = "SELECT J.ID, J.TranID, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
                strSQL += "J.DocNo, J.RefNo, J.TranType, J.Purpose, J.SupplierID, ";
                strSQL += "S.Code SupplierCode, SN.Name SupplierName, J.NominalID, ";
                strSQL += "N.Description NomDesc, J.Debit, J.Credit, J.NetAmount, ";
                strSQL += "J.VATAmount, J.GrossAmount, J.Narration, J.YearFlag,J.ConversionRate ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSQL += "LEFT OUTER JOIN Name SN ON S.NameID = SN.ID ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "WHERE J.ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.intID;

                // The connection is opened only if it is closed. It is closed again on every path
                // that completes.
                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                dr = sqlComm.ExecuteReader();
                if (dr.Read())
                {
                    this.intID = Convert.ToInt32(dr["ID"]);
                    this.intTranID = Convert.ToInt32(dr["TranID"]);
                    this.dtTranDate = Convert.ToDateTime(dr["TranDate"]);
                    this.intPeriodNo = Convert.ToInt32(dr["PeriodNo"]);
                    // Any YearFlag other than "C" is normalised to "L" in strYearFlag.
                    if (Convert.ToString(dr["YearFlag"]) == "C")
                    {
                        if (intPeriodNo == 9999)
                            this.strPeriodDesc = "Future Period";
                        else
                            this.strPeriodDesc = Convert.ToString(dr["PeriodDesc"]);
                        this.strYearFlag = "C";
                    }
                    else
                    {
                        this.strPeriodDesc = "Previous Year";
                        this.strYearFlag = "L";
                    }
                    this.strJournalNo = Convert.ToString(dr["DocNo"]);
                    this.strJournalType = Convert.ToString(dr["Purpose"]);
                    this.strRefNo = Convert.ToString(dr["RefNo"]);
                    this.intSupplierID = Convert.ToInt32(dr["SupplierID"]);
                    this.strSupplierCode = Convert.ToString(dr["SupplierCode"]);
                    this.strSupplierName = Convert.ToString(dr["SupplierName"]);
                    this.intNominalID = Convert.ToInt32(dr["NominalID"]);
                    this.strNarration = Convert.ToString(dr["Narration"]);
                    this.dblNetAmount = Convert.ToDouble(dr["NetAmount"]);
                    this.dblVATAmount = Convert.ToDouble(dr["VATAmount"]);
                    this.dblGrossAmount = Convert.ToDouble(dr["GrossAmount"]);
                    // If ConversionRate cannot be converted, for example when it is NULL, the
                    // exception is swallowed and the previous value stays in place.
                    try
                    {
                        ConversionRate = Convert.ToDouble(dr["ConversionRate"]);
                    }
                    catch
                    {
                    }

                    dr.Close();
                    sqlComm.Dispose();
                    sqlConn.Close();

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    return true;
                }
                else
                {
                    // No matching row is not an error: the method cleans up, sets the message and
                    // returns false.
                    dr.Close();
                    sqlComm.Dispose();
                    sqlConn.Close();

                    this.ErrorMsg = "No Record Found";
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    return false;
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Only SqlException is caught. A NULL in a converted column throws past this
                // handler.
                ErrorMsg = e.ToString();

                sqlComm.Dispose();
                sqlConn.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                return false;
            }
        }

        /// <summary>
        /// Returns the split lines of the journal in intTranID for editing: one grid row per
        /// Analysis row, with nominal, cost-centre and VAT-rate details joined in. VAT and Control
        /// rows are not listed. The Analysis row's VATRefID lets the caller find the matching VAT
        /// row.
        /// </summary>
        public System.Data.DataTable FetchNominalAnalysisData()
        {
            string strSQL;
            string VATCodeRate = "";
            System.Data.SqlClient.SqlDataReader dr = null;
            System.Data.DataTable ddt = null;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                sqlComm = new System.Data.SqlClient.SqlCommand();
                ddt = new System.Data.DataTable();
                sqlComm.Connection = sqlConn;
                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "";
                strSQL += "SELECT J.ID, J.NominalID, N.Code NominalCode, N.Description NominalDesc, N.Locked NominalLocked, ";
                strSQL += "J.VATID, J.VATCode,VR.Description, J.VATRate, J.NetAmount, J.VATAmount, J.GrossAmount, ";
                strSQL += "J.Narration, J.VATRefID, J.CostCentreID, CC.Code CostCentreCode ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSQL += "LEFT OUTER JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
                strSQL += "LEFT OUTER JOIN VATRate VR ON J.VATID = VR.ID ";
                // Selecting by TranID and sub type 'Analysis' gives exactly the rows that
                // InsertNomAnalSplitData wrote, one per split.
                strSQL += "WHERE TranType = 'Purchase Journal' AND TranSubType = 'Analysis' ";
                strSQL += "AND TranID = @TranID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = this.intTranID;

                sqlComm.CommandText = strSQL;
                dr = sqlComm.ExecuteReader();

                ddt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("VATRefID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("Net", System.Type.GetType("System.Double"));
                ddt.Columns.Add("VATID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("VATCode", System.Type.GetType("System.String"));
                ddt.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                ddt.Columns.Add("VATCodeRate", System.Type.GetType("System.String"));
                ddt.Columns.Add("VATAmt", System.Type.GetType("System.Double"));
                ddt.Columns.Add("Gross", System.Type.GetType("System.Double"));
                ddt.Columns.Add("NomID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("NomCode", System.Type.GetType("System.String"));
                ddt.Columns.Add("NomDesc", System.Type.GetType("System.String"));
                ddt.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                ddt.Columns.Add("Narr", System.Type.GetType("System.String"));
                ddt.Columns.Add("IsLinkedOutlay", System.Type.GetType("System.Boolean"));
                ddt.Columns.Add("TempNomID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("Locked", System.Type.GetType("System.String"));

                while (dr.Read())
                {
                    // The label is empty when VATID is 0. Otherwise it joins code, rate and
                    // description: code "S", rate 20 and description "Standard" give "S 20%
                    // Standard".
                    if (Convert.ToInt32(dr["VATID"]) == 0) VATCodeRate = "";
                    else VATCodeRate = Convert.ToString(dr["VATCode"]) + " " + Convert.ToString(dr["VATRate"]) + "%   " + Convert.ToString(dr["Description"]);
                    // IsLinkedOutlay always starts as false and TempNomID starts as a second copy
                    // of NominalID. Locked is the text form of the nominal's Locked column.
                    ddt.Rows.Add(new Object[] { 
				   Convert.ToInt32(dr["ID"]),
				   Convert.ToInt32(dr["VATRefID"]),
				   Convert.ToDouble(dr["NetAmount"]),
				   Convert.ToInt32(dr["VATID"]),
				   Convert.ToString(dr["VATCode"]),
				   Convert.ToDouble(dr["VATRate"]),
				   VATCodeRate,
				   Convert.ToDouble(dr["VATAmount"]),
				   Convert.ToDouble(dr["GrossAmount"]),
				   Convert.ToInt32(dr["NominalID"]),
				   Convert.ToString(dr["NominalCode"]),
				   Convert.ToString(dr["NominalDesc"]),
				   Convert.ToInt32(dr["CostCentreID"]),
				   Convert.ToString(dr["CostCentreCode"]),
				   Convert.ToString(dr["Narration"]),
				   false,
                   Convert.ToInt32(dr["NominalID"]),
				   Convert.ToString(dr["NominalLocked"])
                   });
                }
                dr.Close();

                sqlComm.Dispose();
                sqlConn.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return ddt;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Only SqlException is caught here.
                ErrorMsg = e.ToString();

                dr.Close();
                sqlComm.Dispose();
                sqlConn.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Lists a supplier's open items that this journal can settle: purchase invoices, payments
        /// with a negative gross, and Master Control rows of debit-group purchase journals. Items
        /// fully settled by others are left out. Returns null on any error without setting
        /// ErrorMsg.
        /// </summary>
        public System.Data.DataTable FetchInvoiceData(int Supplier_ID)
        {
            string strSQL;
            double Amount, Discount, AmountUnPaid;
            System.Data.SqlClient.SqlDataReader dr = null;
            System.Data.DataTable ddt = null;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                sqlComm = new System.Data.SqlClient.SqlCommand();
                ddt = new System.Data.DataTable();
                sqlComm.Connection = sqlConn;
                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "";
                // abs is applied to GrossAmount and AllocAmount, so negative payments and negated
                // allocations compare as positive sizes.
                strSQL += "SELECT J.ID, J.TranId, J.TranDate, J.TranType, J.DocNo, abs(J.GrossAmount) as GrossAmount, ";
                strSQL += "abs(J.AllocAmount) as AllocAmount, A.Discount, A.Amount ";
                strSQL += "FROM JOURNAL J ";
                // The join adds only allocations made by this journal (AdjID = intID). Amount and
                // Discount are NULL for documents it has not touched.
                strSQL += "LEFT OUTER JOIN Allocation A ON (J.ID = A.DocID AND A.AdjID = @AdjID) ";
                // Only master rows qualify, so each document appears once. TranSubType is tested
                // outside the parentheses and applies to every branch.
                strSQL += "WHERE (J.TranType = 'Purchase Invoice' OR (J.TranType = 'Payment' AND J.GrossAmount<0) OR";
                strSQL += "(J.TranType = 'Purchase Journal' AND J.Purpose = 'Debit') OR ";
                strSQL += "(J.TranType = 'Purchase Journal' AND J.Purpose = 'Op. Bal (Dr.)') OR ";
                strSQL += "(J.TranType = 'Purchase Journal' AND J.Purpose = 'OpBal(Dr)NoVAT')) AND ";
                strSQL += "J.TranSubType = 'Master Control' AND J.SupplierID = @SupplierID ";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = this.intID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = Supplier_ID;

                sqlComm.CommandText = strSQL;
                dr = sqlComm.ExecuteReader();

                ddt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("TranType", System.Type.GetType("System.String"));
                ddt.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                ddt.Columns.Add("InvNo", System.Type.GetType("System.String"));
                ddt.Columns.Add("Amount", System.Type.GetType("System.Double"));
                ddt.Columns.Add("AmountPaid", System.Type.GetType("System.Double"));
                ddt.Columns.Add("AmountUnPaid", System.Type.GetType("System.Double"));
                ddt.Columns.Add("Discount", System.Type.GetType("System.Double"));
                ddt.Columns.Add("Allocation", System.Type.GetType("System.Double"));

                while (dr.Read())
                {
                    if (dr["Amount"] == System.DBNull.Value)
                    {
                        Amount = 0;
                    }
                    else
                    {
                        Amount = Convert.ToDouble(dr["Amount"]);
                    }
                    if (dr["Discount"] == System.DBNull.Value)
                    {
                        Discount = 0;
                    }
                    else
                    {
                        Discount = Convert.ToDouble(dr["Discount"]);
                    }
                    // The unpaid sum adds back this journal's own allocation so that it can be
                    // edited again. Example: gross 500 and AllocAmount 300, of which this journal
                    // gave 100 with no discount: unpaid is 500 − 300 + 0 + 100 = 300, paid by
                    // others is 200 and Allocation is 100.
                    AmountUnPaid = Convert.ToDouble(dr["GrossAmount"]) - Convert.ToDouble(dr["AllocAmount"]) + Discount + Amount;
                    // The test is exact double equality. Only rows whose unpaid amount works out
                    // to exactly 0 are skipped.
                    if (AmountUnPaid == 0)
                    {
                        continue;
                    }

                    // AmountPaid holds what other documents have allocated, with this journal's
                    // amount and discount taken out.
                    ddt.Rows.Add(new Object[] { 
				   Convert.ToInt32(dr["ID"]),
				   Convert.ToInt32(dr["TranID"]),
				   Convert.ToString(dr["TranType"]),
				   Convert.ToDateTime(dr["TranDate"]),
				   Convert.ToString(dr["DocNo"]),
				   Convert.ToDouble(dr["GrossAmount"]),
				   Convert.ToDouble(dr["AllocAmount"]) - Discount - Amount,
				   AmountUnPaid,
				   Discount,
				   Amount });
                }
                // Unlike the other fetch methods, this one leaves the command and connection open.
                // The next write method closes an open connection before opening its own
                // transaction.
                dr.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return ddt;
            }
            catch
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return null;
            }
        }

        /// <summary>
        /// Saves an edited journal under the same ID and TranID. It reverses the old balances and
        /// allocations, deletes the Analysis, VAT and Control rows, rewrites the master row, and
        /// applies the new balances. After it succeeds, the journal has only its master row until
        /// its splits are inserted again.
        /// </summary>
        public bool UpdateData()
        {
            string strSQL;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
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
                    sqlComm = new System.Data.SqlClient.SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                // ReverseBalances runs on the command set up above, so it is part of the same
                // transaction.
                if (!ReverseBalances())
                {
					if (!boolInTran)
					{
						sqlTran.Rollback();
						sqlComm.Dispose();
						this.Connection.Close();
					}

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    return false;
                }

                // ReverseAllocation joins the transaction used here instead of opening its own.
                bool boolSaveInTran = boolInTran;
                bool boolAllocReversed;
                // The flag is forced to true so that ReverseAllocation skips its own transaction,
                // and the finally block restores it even when ReverseAllocation throws.
                boolInTran = true;
                try
                {
                    boolAllocReversed = ReverseAllocation();
                }
                finally
                {
                    boolInTran = boolSaveInTran;
                }
                // This rollback and close run even when the caller opened the transaction.
                if (!boolAllocReversed)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    sqlConn.Close();

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    return false;
                }

                // The master row stays, keeping its ID and TranID, so locks and later allocations
                // keep pointing at it.
                strSQL = "DELETE FROM JOURNAL WHERE TranID = @TranID AND ";
                strSQL += "TranType = 'Purchase Journal' AND TranSubType IN ('Analysis', 'VAT', 'Control')";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = this.intTranID;
                sqlComm.ExecuteNonQuery();

                // The master row is rewritten by ID, with the same side choice and gross rule as
                // InsertData.
                strSQL = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, RefNo = @RefNo, ";
                strSQL += "TranDate = @TranDate, PeriodNo = @PeriodNo, Purpose = @Purpose, ";
                strSQL += "SupplierID = @SupplierID, NominalID = @NominalID, AnalysisID = @AnalysisID, ";
                strSQL += "Debit = @Debit, Credit = @Credit, NetAmount = @NetAmount, VATAmount = @VATAmount, ";
                strSQL += "GrossAmount = @GrossAmount, VATID = @VATID, VATCode = @VATCode, VATRate = @VATRate, ";
                strSQL += "Narration = @Narration, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn,ConversionRate=@ConversionRate ";
                strSQL += "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = this.strJournalNo;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = this.strRefNo;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = this.intPeriodNo;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Purpose", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Purpose"].Value = this.strJournalType;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = this.intSupplierID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = this.intNominalID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value = this.intAnalysisID;
                if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                {
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Debit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@Debit"].Value = 0;

                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Credit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@Credit"].Value = dblNetAmount + dblVATAmount;
                }
                else
                {
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Debit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@Debit"].Value = dblNetAmount + dblVATAmount;

                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Credit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@Credit"].Value = 0;
                }
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = this.dblNetAmount;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@VATAmount"].Value = this.dblVATAmount;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = this.dblNetAmount + this.dblVATAmount;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@VATID"].Value = this.intVATID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@VATCode"].Value = this.strVATCode;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@VATRate"].Value = this.dblVATRate;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConversionRate", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = this.ConversionRate;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = this.strNarration;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = this.intUserID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.intID;
                sqlComm.ExecuteNonQuery();

                // The new balances are applied the same way as in InsertData, from dblGrossAmount
                // and with the period 9999 skip.
                if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                {
                    if (intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm, intNominalID, this.dblGrossAmount, 0);
                    Functions.UpdateSupplierBalance(sqlComm, intSupplierID, this.dblGrossAmount);
                }
                else
                {
                    if (intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm, intNominalID, 0, this.dblGrossAmount);
                    Functions.UpdateSupplierBalance(sqlComm, intSupplierID, -1 * this.dblGrossAmount);
                }

				if (!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					this.Connection.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return true;
            }
            catch (Exception e)
            {
                this.strErrMsg = e.ToString();

				if (!boolInTran)
				{
					sqlTran.Rollback();
					sqlComm.Dispose();
					this.Connection.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Saves header-only edits without touching amounts or splits. It reverses the balances,
        /// copies the header fields onto every row of the journal, re-applies the balances, and
        /// moves the allocation date. Nominal, supplier and period changes are reflected in the
        /// balances because the reversal runs before the updates and the re-application runs after
        /// them.
        /// </summary>
        public bool UpdateHeaderData()
        {
            string strSQL;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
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
                    sqlComm = new System.Data.SqlClient.SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                // These overloads take the TranID or master ID, not amounts, so they have to run
                // before the rows change, while the old values are still stored.
                Functions.UpdateNomAnalBalance(sqlComm, true, intTranID, "Purchase Journal");
                // The supplier flag comes from the journal type held in memory, unlike
                // ReverseBalances, which reads the stored Purpose.
                if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                    Functions.UpdateSupplierBalance(sqlComm, true, intID);
                else
                    Functions.UpdateSupplierBalance(sqlComm, false, intID);

                // Master and Control rows keep the journal's nominal in NominalID, so NominalID is
                // updated here. Amounts and Purpose are not changed.
                strSQL = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, RefNo = @RefNo, ";
                strSQL += "TranDate = @TranDate, PeriodNo = @PeriodNo, SupplierID = @SupplierID, ";
                strSQL += "NominalID = @NominalID, Narration = @Narration, LastChangedBy = @LastChangedBy, ";
                strSQL += "LastChangedOn = @LastChangedOn,ConversionRate=@ConversionRate ";
                strSQL += "WHERE TranType = 'Purchase Journal' AND TranSubType IN ('Master Control', 'Control') ";
                strSQL += "AND TranID = @TranID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = this.strJournalNo;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = this.strRefNo;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = this.intPeriodNo;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = this.intSupplierID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = this.intNominalID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = this.strNarration;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = this.intUserID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = this.intTranID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConversionRate", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = this.ConversionRate;
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Clear();
                // Analysis and VAT rows keep their own accounts in NominalID, so only AnalysisID
                // gets the journal nominal, matching how InsertNomAnalSplitData wrote them.
                strSQL = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, RefNo = @RefNo, ";
                strSQL += "TranDate = @TranDate, PeriodNo = @PeriodNo, SupplierID = @SupplierID, ";
                strSQL += "AnalysisID = @AnalysisID, LastChangedBy = @LastChangedBy, ";
                strSQL += "LastChangedOn = @LastChangedOn,ConversionRate=@ConversionRate ";
                strSQL += "WHERE TranType = 'Purchase Journal' AND TranSubType IN ('Analysis', 'VAT') ";
                strSQL += "AND TranID = @TranID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = this.strJournalNo;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = this.intPeriodNo;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = this.strRefNo;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
                }
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = this.intSupplierID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value = this.intNominalID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = this.intUserID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = this.intTranID;
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConversionRate", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = this.ConversionRate;
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // Each flag is the opposite of the one in the matching call above, so the same
                // pair of helpers first takes out and then puts back the journal's effect.
                Functions.UpdateNomAnalBalance(sqlComm, false, intTranID, "Purchase Journal");
                if ((strJournalType == "Debit") || (strJournalType == "Op. Bal (Dr.)") || (strJournalType == "OpBal(Dr)NoVAT"))
                    Functions.UpdateSupplierBalance(sqlComm, false, intID);
                else
                    Functions.UpdateSupplierBalance(sqlComm, true, intID);

                // Only the date of this journal's allocations changes. The amounts stay as
                // recorded.
                strSQL = "UPDATE Allocation SET AdjTranDate = @AdjTranDate, ";
                strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                strSQL += "WHERE AdjID = @AdjID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AdjTranDate", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedBy", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters["@AdjID"].Value = this.intID;
                sqlComm.Parameters["@AdjTranDate"].Value = this.dtTranDate;
                sqlComm.Parameters["@LastChangedBy"].Value = this.intUserID;
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

				if (!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					this.Connection.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return true;
            }
            catch (Exception e)
            {
                this.strErrMsg = e.ToString();

				if (!boolInTran)
				{
					sqlTran.Rollback();
					sqlComm.Dispose();
					this.Connection.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Undoes the effect of the stored journal on nominal and supplier balances, using the
        /// shared sqlComm and its transaction, so the caller must have set them up. Returns false
        /// on any exception without setting ErrorMsg or closing the reader.
        /// </summary>
        private bool ReverseBalances()
        {
            string strSQL, Purpose = "";
            System.Data.SqlClient.SqlDataReader dr = null;

            try
            {
                // The nominal reversal is keyed by TranID and type and covers every row of the
                // journal.
                Functions.UpdateNomAnalBalance(sqlComm, true, intTranID, "Purchase Journal");

                strSQL = "SELECT Purpose FROM Journal WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.intID;
                dr = sqlComm.ExecuteReader();
                // The stored Purpose is used, not strJournalType, because the caller may already
                // have changed the type in memory. The old balances have to be reversed on the
                // side they were originally posted on.
                if (dr.Read()) Purpose = Convert.ToString(dr["Purpose"]);
                dr.Close();

                if ((Purpose == "Debit") || (Purpose == "Op. Bal (Dr.)") || (Purpose == "OpBal(Dr)NoVAT"))
                    Functions.UpdateSupplierBalance(sqlComm, true, intID);
                else
                    Functions.UpdateSupplierBalance(sqlComm, false, intID);

                return true;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the whole journal in its own transaction. It reverses the balances and
        /// allocations first, then removes every row of the TranID. Setting boolInTran makes the
        /// helper methods reuse this transaction.
        /// </summary>
        public bool DeleteData()
        {
            string strSQL;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // DeleteData always starts its own transaction. Any transaction begun with
                // BeginTransaction is dropped when the open connection is closed below.
                sqlComm = new System.Data.SqlClient.SqlCommand();
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm.Connection = sqlConn;
                sqlComm.Transaction = sqlTran;
                this.boolInTran = true;

                if (!ReverseBalances())
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    sqlConn.Close();

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    return false;
                }

               // ReverseAllocation sees boolInTran as true and reuses sqlTran.
               if (!ReverseAllocation())
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    sqlConn.Close();

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    return false;
               }

                // Every row of the journal goes, including the Master Control row, so intID no
                // longer points at a stored row.
                strSQL = "DELETE FROM JOURNAL WHERE TranID = @TranID AND ";
                strSQL += "TranType = 'Purchase Journal' ";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = this.intTranID;
                sqlComm.ExecuteNonQuery();
                sqlTran.Commit();
                sqlComm.Dispose();
                sqlConn.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // Only SqlException is handled here. The finally block still resets the flag when
                // anything else is thrown.
                ErrorMsg = e.ToString();

                sqlTran.Rollback();
                sqlComm.Dispose();
                sqlConn.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }
            finally
            {
                // The flag is reset to false unconditionally, including when a caller had set it
                // through BeginTransaction.
                this.boolInTran = false;
            }
        }

        /// <summary>
        /// Takes every allocation made by this journal off the documents it settled, first from
        /// each document row and then proportionally from that document's Control rows. It then
        /// clears this journal's AllocAmount for credit-type journals and deletes the Allocation
        /// rows. It joins the caller's transaction when boolInTran is set.
        /// </summary>
        public bool ReverseAllocation()
        {
            string strSQL;
            System.Data.DataTable ddt = null;
            System.Data.DataTable dddt = null;
            System.Data.SqlClient.SqlDataReader dr = null;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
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
                    sqlComm = new System.Data.SqlClient.SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                // Sets AllocAmount to the absolute stored value less the allocation's Amount and
                // Discount, joining each Allocation row made by this journal to its document row.
                strSQL = "UPDATE Journal SET Journal.AllocAmount = abs(J.AllocAmount) - A.Amount - A.Discount ";
                strSQL += "FROM Journal J, Allocation A WHERE A.DocID = J.ID AND A.AdjID = @AdjID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = this.intID;
                sqlComm.ExecuteNonQuery();

                // The allocations are copied into a table first, so the reader is closed before
                // the per-document queries and updates run on the same connection.
                strSQL = "SELECT J.ID, J.TranID, J.TranType, J.GrossAmount, A.DocID, ";
                strSQL += "A.Amount AllocAmount, Discount FROM Allocation A, Journal J ";
                strSQL += "WHERE A.AdjID = @AdjID AND A.AdjTranType = 'Purchase Journal' ";
                strSQL += "AND A.DocID = J.ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = this.intID;
                dr = sqlComm.ExecuteReader();
                ddt = new System.Data.DataTable();
                ddt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                ddt.Columns.Add("TranType", System.Type.GetType("System.String"));
                ddt.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                ddt.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
                ddt.Columns.Add("DiscAmount", System.Type.GetType("System.Double"));
                while (dr.Read())
                {
                    ddt.Rows.Add(new Object[] { 
				   Convert.ToInt32(dr["ID"]),
				   Convert.ToInt32(dr["TranID"]),
				   Convert.ToString(dr["TranType"]),
				   Convert.ToDouble(dr["GrossAmount"]),
				   Convert.ToDouble(dr["AllocAmount"]),
				   Convert.ToDouble(dr["Discount"])});
                }
                dr.Close();

                dddt = new System.Data.DataTable();
                dddt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dddt.Columns.Add("Amount", System.Type.GetType("System.Double"));
                // dddt is cleared for each document, so it holds only that document's Control
                // rows.
                foreach (System.Data.DataRow myRow in ddt.Rows)
                {
                    strSQL = "SELECT ID, GrossAmount FROM Journal ";
                    strSQL += "WHERE TranID = @TranID AND TranType = @TranType ";
                    strSQL += "AND TranSubType = 'Control' ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = Convert.ToInt32(myRow["TranID"]);
                    sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters["@TranType"].Value = Convert.ToString(myRow["TranType"]);
                    dr = sqlComm.ExecuteReader();
                    dddt.Rows.Clear();
                    while (dr.Read())
                    {
                        dddt.Rows.Add(new Object[] { 
				   Convert.ToInt32(dr["ID"]),
				   Convert.ToDouble(dr["GrossAmount"]) });
                    }
                    dr.Close();

                    foreach (System.Data.DataRow myRow1 in dddt.Rows)
                    {
                        strSQL = "UPDATE Journal SET AllocAmount = abs(AllocAmount) - @AllocAmount ";
                        strSQL += "WHERE ID = @ID ";
                        sqlComm.CommandText = strSQL;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
                        // Each Control row loses its share of amount plus discount. For a document
                        // gross of 300 with Control rows of 200 and 100, and an allocation of 90
                        // with no discount, the rows lose 60 and 30.
                        sqlComm.Parameters["@AllocAmount"].Value = Round(Convert.ToDouble(myRow1["Amount"]) * (Convert.ToDouble(myRow["AllocAmount"]) + Convert.ToDouble(myRow["DiscAmount"])) / Convert.ToDouble(myRow["GrossAmount"]), 2);
                        sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@ID"].Value = Convert.ToInt32(myRow1["ID"]);
                        sqlComm.ExecuteNonQuery();
                    }
                }
                ddt.Dispose();
                dddt.Dispose();

                // Only credit-type journals have their own AllocAmount reset. This journal's
                // Control rows keep theirs, though UpdateData and DeleteData delete those rows
                // afterwards.
                strSQL = "UPDATE Journal SET AllocAmount = 0 WHERE ID = @ID ";
                strSQL += "AND (Purpose = 'Credit' OR Purpose = 'Op. Bal (Cr.)' OR Purpose = 'OpBal(Cr)NoVAT') ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.intID;
                sqlComm.ExecuteNonQuery();

                // The Allocation rows are deleted last, because the steps above read them.
                strSQL = "DELETE FROM Allocation WHERE AdjID = @AdjID AND ";
                strSQL += "AdjTranType = 'Purchase Journal' ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = this.intID;
                sqlComm.ExecuteNonQuery();

				if (!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					this.Connection.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                ErrorMsg = e.ToString();
                if (ddt != null) ddt.Dispose();
                if (dddt != null) dddt.Dispose();

				if (dr != null && !dr.IsClosed) 
				{
					dr.Close();
				}

				if (!boolInTran)
				{
					sqlTran.Rollback();
					sqlComm.Dispose();
					this.Connection.Close();
				}

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }
         }

		/// <summary>
		/// Takes a "PJ" lock on the journal ID and an "SA" lock on the supplier ID, each only when
		/// its ID is positive. If the supplier lock fails, the journal lock just taken is released,
		/// so the method never returns false while still holding it.
		/// </summary>
		public bool SetLock()
		{
			try
			{
				bool Ret;
				UserLock myLock=new UserLock();
				myLock.Connection=this.Connection;
				myLock.UserID=this.UserID;

				// A new journal with ID 0 takes no journal lock, only the supplier lock below.
				if (this.intID>0)
				{
					try
					{
						myLock.LockCode="PJ";
						myLock.LockUNO=this.ID;
						Ret=myLock.Insertlock();
						if (!Ret)
						{
							this.ErrorMsg=myLock.ErrorMsg+"this Purchase Journal";
							return false;
						}
					}
					catch
					{
						return false;
					}
				}
				if (this.intSupplierID>0)
				{
					try
					{
						myLock.LockCode="SA";
						myLock.LockUNO=this.SupplierID;
						Ret=myLock.Insertlock();
						if (!Ret)
						{
							// Releases the "PJ" lock taken above before reporting failure.
							if (this.intID>0)
							{
								myLock.LockCode="PJ";
								myLock.LockUNO=this.ID;
								myLock.Releaselock();
							}
							this.ErrorMsg=myLock.ErrorMsg+"this Supplier Allocation";
							return false;
						}
					}
					catch
					{
						if (this.intID>0)
						{
							myLock.LockCode="PJ";
							myLock.LockUNO=this.ID;
							myLock.Releaselock();
						}
						return false;
					}
				}
				return true;
			}
			catch (Exception e)
			{ 
				this.ErrorMsg=e.ToString();
				return false;
			}
		}
		/// <summary>
		/// Releases the "PJ" lock and then the "SA" lock, without checking whether the IDs are
		/// positive. If the first release fails, the second is not tried.
		/// </summary>
		public bool ReleaseLock()
		{
			try
			{
				bool Ret;
				UserLock myLock=new UserLock();
				myLock.Connection=this.Connection;
				myLock.UserID=this.UserID;

				try
				{
					myLock.LockCode="PJ";
					myLock.LockUNO=this.ID;
					Ret=myLock.Releaselock();
					if (!Ret)
					{
						this.ErrorMsg=myLock.ErrorMsg+"this Purchase Journal";
						return false;
					}
				}
				catch
				{
					return false;
				}
				try
				{
					myLock.LockCode="SA";
					myLock.LockUNO=this.intSupplierID;
					Ret=myLock.Releaselock();
					if (!Ret)
					{
						this.ErrorMsg=myLock.ErrorMsg+"this Purchase Journal";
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
				this.ErrorMsg=e.ToString();
				return false;
			}
		}
		
		/// <summary>
		/// Fills the converted-currency columns of every row of the journal by multiplying by
		/// dblCurrencyFactor and rounding to two places. It then pushes rounding differences onto
		/// single rows so that converted debits match converted credits and the Control rows match
		/// the master row. It also converts this journal's Allocation rows. Returns nothing:
		/// failures show only in ErrorMsg.
		/// </summary>
		public void RecalculateConvertedAmount()
		{
			string strSQL="";
			double TotDr=0, TotCr=0, TotNet=0, TotVAT=0;
			int MaxID=0;
			System.Data.SqlClient.SqlDataReader dr=null;
			System.Data.DataTable dt = null;

			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			try
			{
				dt=new System.Data.DataTable();
				
				if (!boolInTran)
				{
					if (sqlConn.State == System.Data.ConnectionState.Open)
					{
						sqlConn.Close();
					}
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new System.Data.SqlClient.SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}
				
				// The rows are copied into a table so the reader is closed before the per-row
				// UPDATEs run on the same connection.
				System.Data.DataTable ddt = new System.Data.DataTable();
				ddt.Columns.Add("ID", System.Type.GetType("System.Int32"));
				ddt.Columns.Add("Debit", System.Type.GetType("System.Double"));
				ddt.Columns.Add("Credit",System.Type.GetType("System.Double"));
				ddt.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
				ddt.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
				
				sqlComm.Parameters.Clear();
				strSQL="Select ID, Debit, Credit, NetAmount, VatAmount From Journal Where TranType='Purchase Journal' and TranID=@TranID";
				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value=this.intTranID;
				sqlComm.CommandText=strSQL;
				dr = sqlComm.ExecuteReader();
				while(dr.Read())
				{
					DataRow r=ddt.NewRow();
					r["ID"]=Convert.ToInt32(dr["ID"].ToString());
					r["Debit"]=Convert.ToDouble(dr["Debit"].ToString());
					r["Credit"]=Convert.ToDouble(dr["Credit"].ToString());
					r["NetAmount"]=Convert.ToDouble(dr["NetAmount"].ToString());
					r["VATAmount"]=Convert.ToDouble(dr["VATAmount"].ToString());
					ddt.Rows.Add(r);				
				}
				dr.Close();
				int NewID=0;
				double NewDebit=0, NewCredit=0, NewNet=0, NewVAT=0;
				foreach (DataRow myRow in ddt.Rows)
				{
					NewID=0; NewDebit=0; NewCredit=0; NewNet=0; NewVAT=0;
					NewID=Convert.ToInt32(myRow["ID"].ToString());
					NewDebit=Convert.ToDouble(myRow["Debit"].ToString());
					NewCredit=Convert.ToDouble(myRow["Credit"].ToString());
					NewNet=Convert.ToDouble(myRow["NetAmount"].ToString());
					NewVAT=Convert.ToDouble(myRow["VATAmount"].ToString());
			
					strSQL="Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
					strSQL+="ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
					strSQL+="ConvGrossAmount=@ConvGrossAmount, ConvGrossAmount1=@ConvGrossAmount1 Where ID=@ID";
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvCredit", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvVATAmount", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvGrossAmount1", System.Data.SqlDbType.Decimal));

					sqlComm.Parameters["@ID"].Value=NewID;
					// Example with factor 1.5: a row with Debit 10, NetAmount 8 and VATAmount 2
					// stores ConvDebit 15, ConvNetAmount 12, ConvVATAmount 3, ConvGrossAmount 15
					// and ConvGrossAmount1 10.
					sqlComm.Parameters["@ConvDebit"].Value=Round(NewDebit*dblCurrencyFactor,2);
					sqlComm.Parameters["@ConvCredit"].Value=Round(NewCredit*dblCurrencyFactor,2);
					sqlComm.Parameters["@ConvNetAmount"].Value=Round(NewNet*dblCurrencyFactor,2);
					sqlComm.Parameters["@ConvVATAmount"].Value=Round(NewVAT*dblCurrencyFactor,2);
					// The converted gross uses the row's own NetAmount plus the row's own VAT
					// for every row. ConvGrossAmount1 stores the same sum without
					// conversion.
					sqlComm.Parameters["@ConvGrossAmount"].Value=Round((NewNet+NewVAT)*dblCurrencyFactor,2);
					sqlComm.Parameters["@ConvGrossAmount1"].Value=Round(NewNet+NewVAT,2);

					sqlComm.CommandText=strSQL;
					sqlComm.ExecuteNonQuery();
				}
				ddt.Dispose();
				ddt=null;
				
				// The master row is left out, so the totals compare the split and Control rows,
				// which sit on opposite sides.
				strSQL="Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
				strSQL+="From Journal Where TranType='Purchase Journal' and TranID=@TranID ";
				strSQL+="and TranSubType<>'Master Control'";

				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value=this.intTranID;
				sqlComm.CommandText=strSQL;
				dr = sqlComm.ExecuteReader();
				while(dr.Read())
				{
					TotDr=Convert.ToDouble(dr["TotalDebit"].ToString());
					TotCr=Convert.ToDouble(dr["TotalCredit"].ToString());
				}
				dr.Close();

				// The difference goes to one Analysis row. For example, converted debits of 100.01
				// against credits of 100.00 give NewConv −0.01, so that row's ConvDebit drops by
				// 0.01.
				if (TotDr!=TotCr)
				{
					double NewConv=TotCr-TotDr;
					NewConv=Round(NewConv,2);

					strSQL="";
					// This query uses the @TranID parameter still in the collection from the
					// totals query above, because the parameters are not cleared in between.
					strSQL="Select ID from Journal Where TranType='Purchase Journal' ";
					strSQL+="and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";
					sqlComm.CommandText=strSQL;
					dr = sqlComm.ExecuteReader();
					while(dr.Read())
					{
						// The break keeps the first row read, which under ORDER BY ID DESC is the
						// Analysis row with the highest ID.
						MaxID=Convert.ToInt32(dr["ID"].ToString());
						break;
					}
					dr.Close();
					strSQL="";
					strSQL="Update Journal Set ConvDebit=ConvDebit+@ConvDebit Where ID=@ID";
					// These parameters are added next to the @TranID that is still in the
					// collection.
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
					sqlComm.Parameters["@ID"].Value=MaxID;
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters["@ConvDebit"].Value=NewConv;
					sqlComm.CommandText=strSQL;
					sqlComm.ExecuteNonQuery();											
				}
				
				//Update Control Account
				strSQL="";
				
				// The Control rows' converted totals are compared with the master row's below,
				// field by field.
				sqlComm.Parameters.Clear();
				strSQL="Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
				strSQL+="Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
				strSQL+="Where TranType='Purchase Journal' and TranID=@TranID and TranSubType='Control'";
				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value=this.intTranID;
				sqlComm.CommandText=strSQL;
				dr = sqlComm.ExecuteReader();
				double ConTotDr=0, ConTotCr=0, ConTotNet=0, ConTotVAT=0;
				while(dr.Read())
				{
					ConTotDr=Convert.ToDouble(dr["TotalDebit"].ToString());
					ConTotCr=Convert.ToDouble(dr["TotalCredit"].ToString());
					ConTotNet=Convert.ToDouble(dr["TotalNet"].ToString());
					ConTotVAT=Convert.ToDouble(dr["TotalVAT"].ToString());
				}
				dr.Close();
			
				ConTotDr=Round(ConTotDr,2);
				ConTotCr=Round(ConTotCr,2);
				ConTotNet=Round(ConTotNet,2);
				ConTotVAT=Round(ConTotVAT,2);

				strSQL="";
				
				sqlComm.Parameters.Clear();
				strSQL="Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
				strSQL+="Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
				strSQL+="Where TranType='Purchase Journal' and TranID=@TranID and TranSubType='Master Control'";
				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value=this.intTranID;
				sqlComm.CommandText=strSQL;
				dr = sqlComm.ExecuteReader();

				while(dr.Read())
				{
					TotDr=Convert.ToDouble(dr["TotalDebit"].ToString());
					TotCr=Convert.ToDouble(dr["TotalCredit"].ToString());
					TotNet=Convert.ToDouble(dr["TotalNet"].ToString());
					TotVAT=Convert.ToDouble(dr["TotalVAT"].ToString());
				}
				TotDr=Round(TotDr,2);
				TotCr=Round(TotCr,2);
				TotNet=Round(TotNet,2);
				TotVAT=Round(TotVAT,2);
				dr.Close();

				double NewConvDr=0, NewConvCr=0, NewConvNet=0, NewConvVat=0;
				// Each difference is master minus Control. Example: master ConvCredit 120.00
				// against Control rows summing to 119.99 gives NewConvCr 0.01.
				if (ConTotDr!=TotDr) 
					NewConvDr=TotDr-ConTotDr;
				if (ConTotCr!=TotCr) 
					NewConvCr=TotCr-ConTotCr;
				if (ConTotNet!=TotNet) 
					NewConvNet=TotNet-ConTotNet;
				if (ConTotVAT!=TotVAT) 
					NewConvVat=TotVAT-ConTotVAT;

				if (NewConvDr!=0 || NewConvCr!=0 || NewConvNet!=0 || NewConvVat!=0)
				{
					strSQL="";
					sqlComm.Parameters.Clear();
					strSQL="Select ID From Journal Where TranType='Purchase Journal' and ";
					strSQL+="TranID=@TranID and TranSubType='Control' Order By ID DESC";
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
					sqlComm.Parameters["@TranID"].Value=this.intTranID;
					sqlComm.CommandText=strSQL;
					dr = sqlComm.ExecuteReader();
					int ContMaxID=0;
					// This loop has no break, so ContMaxID ends as the last row read, which under
					// ORDER BY ID DESC is the Control row with the lowest ID.
					while(dr.Read())
					{
						ContMaxID=Convert.ToInt32(dr["ID"].ToString());
					}
					dr.Close();
					strSQL="";
					sqlComm.Parameters.Clear();
					strSQL="Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
					strSQL+="ConvCredit=ConvCredit+@ConvCredit,";
					strSQL+="ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
					strSQL+="ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
					strSQL+="Where TranType='Purchase Journal' and ";
					strSQL+="TranID=@TranID and ID=@ID";
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvCredit", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConvVATAmount", System.Data.SqlDbType.Decimal));
					sqlComm.Parameters["@TranID"].Value=this.intTranID;
					sqlComm.Parameters["@ID"].Value=ContMaxID;
					sqlComm.Parameters["@ConvDebit"].Value=NewConvDr;
					sqlComm.Parameters["@ConvCredit"].Value=NewConvCr;
					sqlComm.Parameters["@ConvNetAmount"].Value=NewConvNet;
					sqlComm.Parameters["@ConvVATAmount"].Value=NewConvVat;
				
					sqlComm.CommandText=strSQL;
					sqlComm.ExecuteNonQuery();
				}

				//Update Allocation
				strSQL="Update Allocation Set ConvAmount=ROUND(Amount*@Conv,2),";
				// ConvAmount is rounded to two places in SQL, while ConvDiscount stores the
				// unrounded product.
				strSQL+="ConvDiscount=Discount*@Conv ";
				strSQL+="Where ADJTranType='Purchase Journal' and ";
				strSQL+="AdjID=@ID";
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
				sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Conv", System.Data.SqlDbType.Decimal));
				sqlComm.Parameters["@ID"].Value=this.ID;
				sqlComm.Parameters["@Conv"].Value=dblCurrencyFactor;
				sqlComm.CommandText=strSQL;														
				sqlComm.ExecuteNonQuery();
				
				// Disposing the command does not end sqlTran, so the commit below still applies.
				sqlComm.Dispose();
				
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;

				if (!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}

			}
			catch (System.Data.SqlClient.SqlException e)
			{
				// Only SqlException is recorded. The method returns normally either way, so
				// callers have to check ErrorMsg.
				ErrorMsg = e.ToString();
				
				if (dr != null) dr.Close();

				if (!boolInTran)
				{
					sqlTran.Rollback();
					sqlComm.Dispose();
					sqlConn.Close();
				}

				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
			}
		}
		
		

        /// <summary>
        /// Identity of the Master Control row. Set it before FetchData, SetLock or any allocation
        /// call.
        /// </summary>
        public int ID
        {
            get
            {
                return this.intID;
            }
            set
            {
                this.intID = value;
            }
        }
        /// <summary>
        /// Shared TranID of all rows of the journal. InsertData replaces it with a newly drawn
        /// number.
        /// </summary>
        public int TranID
        {
            get
            {
                return this.intTranID;
            }
            set
            {
                this.intTranID = value;
            }
        }
        /// <summary>
        /// Assigning DateTime.MinValue makes the Journal writes store NULL dates.
        /// </summary>
        public DateTime TranDate
        {
            get
            {
                return this.dtTranDate;
            }
            set
            {
                this.dtTranDate = value;
            }
        }
        /// <summary>
        /// 9999 suppresses the nominal balance calls.
        /// </summary>
        public int PeriodNo
        {
            get
            {
                return this.intPeriodNo;
            }
            set
            {
                this.intPeriodNo = value;
            }
        }
        public string PeriodDesc
        {
            get
            {
                return this.strPeriodDesc;
            }
            set
            {
                this.strPeriodDesc = value;
            }
        }
        /// <summary>
        /// The side of every posting depends on whether this is one of the three debit-group
        /// values.
        /// </summary>
        public string JournalType
        {
            get
            {
                return this.strJournalType;
            }
            set
            {
                this.strJournalType = value;
            }
        }
        public string JournalNo
        {
            get
            {
                return this.strJournalNo;
            }
            set
            {
                this.strJournalNo = value;
            }
        }
        public string RefNo
        {
            get
            {
                return this.strRefNo;
            }
            set
            {
                this.strRefNo = value;
            }
        }
        public int SupplierID
        {
            get
            {
                return this.intSupplierID;
            }
            set
            {
                this.intSupplierID = value;
            }
        }
        public string SupplierCode
        {
            get
            {
                return this.strSupplierCode;
            }
            set
            {
                this.strSupplierCode = value;
            }
        }
        public string SupplierName
        {
            get
            {
                return this.strSupplierName;
            }
            set
            {
                this.strSupplierName = value;
            }
        }
        public int NominalID
        {
            get
            {
                return this.intNominalID;
            }
            set
            {
                this.intNominalID = value;
            }
        }
        public int AnalysisID
        {
            get
            {
                return this.intAnalysisID;
            }
            set
            {
                this.intAnalysisID = value;
            }
        }
        public double NetAmount
        {
            get
            {
                return this.dblNetAmount;
            }
            set
            {
                this.dblNetAmount = value;
            }
        }
        public double VATAmount
        {
            get
            {
                return this.dblVATAmount;
            }
            set
            {
                this.dblVATAmount = value;
            }
        }
        /// <summary>
        /// Read only by the balance calls. The stored gross is always recomputed from NetAmount
        /// plus VATAmount.
        /// </summary>
        public double GrossAmount
        {
            get
            {
                return this.dblGrossAmount;
            }
            set
            {
                this.dblGrossAmount = value;
            }
        }
        public int VATID
        {
            get
            {
                return this.intVATID;
            }
            set
            {
                this.intVATID = value;
            }
        }
        public string VATCode
        {
            get
            {
                return this.strVATCode;
            }
            set
            {
                this.strVATCode = value;
            }
        }
        public double VATRate
        {
            get
            {
                return this.dblVATRate;
            }
            set
            {
                this.dblVATRate = value;
            }
        }
        /// <summary>
        /// Factor used by RecalculateConvertedAmount.
        /// </summary>
        public double CurrencyFactor
        {
            get
            {
                return this.dblCurrencyFactor;
            }
            set
            {
                // Zero or negative input is stored as 1: setting −2 or 0 gives a factor of 1.
                if (value>0)
                    this.dblCurrencyFactor = value;
                else
                    this.dblCurrencyFactor = 1;
            }
        }
        public string Narration
        {
            get
            {
                return this.strNarration;
            }
            set
            {
                this.strNarration = value;
            }
        }
        public int UserID
        {
            get
            {
                return this.intUserID;
            }
            set
            {
                this.intUserID = value;
            }
        }
        /// <summary>
        /// Must be set before any database method. Most methods open and close it themselves.
        /// </summary>
        public System.Data.SqlClient.SqlConnection Connection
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
        /// Filled by FetchData. InsertNomAnalSplitData does not read it and takes its year flag as
        /// a parameter.
        /// </summary>
        public string YearFlag
        {
            get
            {
                return this.strYearFlag;
            }
            set
            {
                this.strYearFlag = value;
            }
        }
        /// <summary>
        /// Written to the ConversionRate column on inserts and updates. It has no part in
        /// RecalculateConvertedAmount, which uses CurrencyFactor.
        /// </summary>
        public double ConversionRate
        {
            get
            {
                return this.dblConversionRate;
            }
            set
            {
                this.dblConversionRate = value;
            }
        }

		/// <summary>
		/// Rounds half away from zero. It adds half a unit in the last kept place to the absolute
		/// value, cuts off the extra digits through the decimal text, and restores the sign.
		/// Round(2.5, 0) gives 3, Round(−2.5, 0) gives −3, and Round(0.125, 2) gives 0.13.
		/// </summary>
		public static double Round(double dblVal, int intDigit)
		{
			//This function is to round the double to n Digits

			bool IsPositive=true;
			// The sign is set aside so the rounding works on the absolute value and the result is
			// negated at the end.
			if (dblVal<0)
				IsPositive=false;

			dblVal=Math.Abs(dblVal);
			if (Convert.ToString(dblVal).Length==0) return 0;
			else if (dblVal==0) return 0;
			else
			{
				double Ret=0;
				int Quotient=0;
				double Remainder=0;
				string RemainderStr="";
				string RoundStr=".";
				string RetParse="";
				// Builds the half unit as text: intDigit 2 gives ".005" and intDigit 0 gives ".5".
				for (int i=0;i<=intDigit-1;i++)
				{
					RoundStr+="0";
				}
				RoundStr+='5';
				Ret=dblVal+Convert.ToDouble(RoundStr);
				// The integer part must fit in Int32. Values of about 2.1 billion or more, as well
				// as NaN and infinity, make this conversion throw.
				Quotient=Convert.ToInt32(Math.Floor(Ret));
				Remainder=Ret-Quotient; //Quotient=int, Remainder=double
				// Decimal text never uses exponent notation.
				RemainderStr=Convert.ToDecimal(Remainder).ToString();
				// A zero remainder gives the text "0", which yields no fractional part: Round(2.5,
				// 0) gives Ret 3.0 and returns "3".
				if (RemainderStr!="0")
				{
					RemainderStr+="000";
					// The padding guarantees enough characters. Substring keeps the separator and
					// intDigit digits: Round(1.25, 1) has a remainder of about 0.3, giving
					// "0.3000" and then ".3", so the result is 1.3.
					RemainderStr=RemainderStr.Substring(1,intDigit+1);
				}
				else
					RemainderStr="";
				RetParse=Quotient.ToString()+RemainderStr;
				double checkdblRet=0;
				checkdblRet=Convert.ToDouble(RetParse);
				
				// The sign set aside at the start is restored only here, after the digits are cut
				// off.
				if (!IsPositive)
					checkdblRet = -(checkdblRet);

				return checkdblRet;
			}
		}
	}
}

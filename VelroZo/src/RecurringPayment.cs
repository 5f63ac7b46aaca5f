/*
 * Stores one recurring supplier payment as a single RecurringJournal row in SQL Server, taking the
 * values from private fields that the constructor sets to defaults. InsertData can run on its own,
 * opening, committing and closing its own transaction. It can also run inside a transaction the
 * caller starts with BeginTransaction and ends with CommitTransaction or RollbackTransaction, and
 * the boolInTran flag chooses between the two. For grouped work the order is BeginTransaction,
 * then one or more InsertData calls, then commit or rollback. Failures are caught, and their text
 * is kept as an error message rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class RecurringPayment
	{
        /// <summary>
        /// Identity value the database assigns to the inserted row; InsertData reads it back after
        /// the insert.
        /// </summary>
        private int intID; 
        /// <summary>
        /// Next number in the recurring payment sequence, which InsertData sets to the current
        /// maximum plus one.
        /// </summary>
        private int intTranID; 
        private int intWIPBatchID;
	    private string strRefNo;
        private string strPayType;
        private int intSupplierID;
		private string strSupplierCode;
		private string strSupplierName;
        private int intNominalID;
        private int intAnalysisID;
        private string strNarration;
        private string strHeaderNarration;
        private double dblNetAmount; 
        private double dblVATAmount; 
        private double dblGrossAmount;
        private double dblDiscAmount;
        private int intVATID; 
        private string strVATCode; 
        private double dblVATRate; 
        private string strAutoAllocate; 
        /// <summary>
        /// DateTime.MinValue in this field or in dtLastEntryDate means no date is set, and
        /// InsertData writes that case as NULL.
        /// </summary>
        private DateTime dtFirstEntryDate; 
        private int intNoOfEntries; 
        private string strFrequency; 
        private DateTime dtLastEntryDate; 
        private int intEntriesPosted;
        private string strPutOnHold;

        private SqlConnection sqlConn;
        private SqlCommand sqlComm;
        private SqlTransaction sqlTran;
        /// <summary>
        /// True between a successful BeginTransaction and a Commit or Rollback that completes.
        /// While it is true, InsertData reuses sqlComm and sqlTran and leaves the outcome to the
        /// caller.
        /// </summary>
        private bool boolInTran;
        private int intUserID;
        private string strErrMsg; 
        private double dblCurrencyFactor; 
        private bool boolSameCurrency; 
        private double dblSuppCurrencyFactor; 

        public RecurringPayment()
        {
            Initialize();
        }

		/// <summary>
		/// Strings start empty except strAutoAllocate and strPutOnHold, which start as "No". Both
		/// dates start as DateTime.MinValue, because Convert.ToDateTime(null) returns that value.
		/// sqlConn is null afterwards, so a connection must be supplied before any database call.
		/// </summary>
		private void Initialize()
		{
		    intID = 0;
			intTranID = 0; 
            intWIPBatchID = 0;
		    strRefNo = "";
            strPayType = "";
            intSupplierID = 0;
			strSupplierCode = "";
			strSupplierName = "";
            strNarration = "";
            strHeaderNarration = "";
	        dblNetAmount = 0;
	        dblVATAmount = 0;
	        dblGrossAmount = 0;
	        dblDiscAmount = 0;
	        intNominalID = 0;
	        intAnalysisID = 0;
	        intVATID = 0;
	        strVATCode = "";
	        dblVATRate = 0;
	        strAutoAllocate = "No";
	        dtFirstEntryDate = Convert.ToDateTime(null);
	        intNoOfEntries = 0;
	        strFrequency = "";
	        dtLastEntryDate = Convert.ToDateTime(null);
	        intEntriesPosted = 0;
	        strPutOnHold = "No";

	        sqlConn = null;
			sqlComm = null;
			boolInTran = false;
            intUserID = 0;
			strErrMsg = "";
			dblCurrencyFactor = 0;
			dblSuppCurrencyFactor = 0;
			boolSameCurrency = false;
		}

		public bool BeginTransaction()
		{
			try
			{
				// An already open connection is closed first, so the transaction always starts on
				// a freshly opened connection. If sqlConn has not been set, this access throws and
				// the method returns false with the error text stored.
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();

				sqlTran = sqlConn.BeginTransaction();
				// The command is bound to both the connection and the transaction, so later
				// InsertData calls run inside this transaction.
				sqlComm = new SqlCommand();
				sqlComm.Connection = this.Connection;
				sqlComm.Transaction = sqlTran;
				boolInTran = true;

				return true;
			}
			catch (System.Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		public void CommitTransaction()
		{
			// If Commit throws, the error text is stored and boolInTran stays true, because the
			// flag is cleared only after the connection is closed. There is no return value, so
			// callers must read the error message to detect a failure.
			try
			{
				sqlTran.Commit();
				sqlComm.Dispose();
				this.Connection.Close();
				boolInTran = false;
			}
			catch (System.Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
		}

		public void RollbackTransaction()
		{
			// Works like CommitTransaction: the command is disposed and the connection closed only
			// after the rollback succeeds.
			try
			{
				sqlTran.Rollback();
				sqlComm.Dispose();
				this.Connection.Close();
				boolInTran = false;
			}
			catch (System.Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
		}

	    /// <summary>
	    /// Writes the current field values as one row and returns true on success, storing the new
	    /// row's identity in intID. On failure it returns false with the exception text in
	    /// strErrMsg. The wait cursor is shown during the work and restored on both paths.
	    /// </summary>
	    public bool InsertData()
	    {
            string sqlString;
		    SqlDataReader myReader = null;

		    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            try
            {
                // Without an outer transaction the method builds its own connection, transaction
                // and command, so the sequence lookup and the insert commit or fail together.
                // Clearing sqlTran and sqlComm first lets the catch block tell which of them were
                // created before a failure.
                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlTran = null;
                    sqlComm = null;
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // The lookup runs through sqlComm, so it reads within the same transaction as the
                // insert. For example, a current maximum of 41 gives TranID 42.
                intTranID = Functions.GetRecurringMaxTranID(sqlComm, "Payment") + 1;

                // The batch ID is reset to zero on every insert and is not written to the row.
                intWIPBatchID = 0;

                sqlString = "";
			    sqlString += "INSERT INTO RecurringJournal (TranID, DocNo, RefNo, PayType, TranDate, ";
			    sqlString += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, ";
			    sqlString += "Debit, Credit, NetAmount, VATAmount, GrossAmount, DiscAmount, ";
			    sqlString += "VATID, VATRefID, VATCode, VATRate, Narration, HeaderNarration,";
			    sqlString += "AutoAllocate, FirstEntry, NoOfEntries, Frequency, LastEntry, ";
                sqlString += "EntriesPosted, PutOnHold, CreatedBy, CreatedOn) ";
			    sqlString += "Values (@TranID, @DocNo, @RefNo, @PayType, @TranDate, ";
                sqlString += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, ";
                sqlString += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @DiscAmount, ";
                sqlString += "@VATID, @VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration,";
                sqlString += "@AutoAllocate, @FirstEntry, @NoOfEntries, @Frequency, @LastEntry, ";
                sqlString += "@EntriesPosted, @PutOnHold, @CreatedBy, @CreatedOn) ";
                // SELECT @@IDENTITY returns the last identity value generated in the session,
                // which the reader below reads as ID.
                sqlString += "SELECT @@IDENTITY AS ID";

                sqlComm.CommandText = sqlString;
                // Clearing the parameters means none left from earlier use of the shared command
                // stay attached to this insert.
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = "";
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                sqlComm.Parameters["@PayType"].Value = strPayType;
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                // TranDate and CreatedOn both take today's date with no time part, independent of
                // the first entry date.
                sqlComm.Parameters["@TranDate"].Value = DateTime.Today;
                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters["@TranType"].Value = "Payment";
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters["@TranSubType"].Value = "Master Control";
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = intNominalID;
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
                // The payment sits on the credit side. Debit is 0, and Credit and GrossAmount are
                // both net plus VAT, while the discount is stored separately and not subtracted.
                // For example, net 100 and VAT 20 give Credit 120 and GrossAmount 120.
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
                sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                sqlComm.Parameters["@DiscAmount"].Value = dblDiscAmount;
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
                sqlComm.Parameters.Add(new SqlParameter("@AutoAllocate", SqlDbType.VarChar));
                sqlComm.Parameters["@AutoAllocate"].Value = strAutoAllocate;
                sqlComm.Parameters.Add(new SqlParameter("@FirstEntry", SqlDbType.DateTime));
                // Comparing against DateTime.MinValue detects a date that was never set, and such
                // a date is sent as NULL rather than as the minimum date.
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
                sqlComm.Parameters["@EntriesPosted"].Value = intEntriesPosted;
                sqlComm.Parameters.Add(new SqlParameter("@PutOnHold", SqlDbType.VarChar));
                sqlComm.Parameters["@PutOnHold"].Value = strPutOnHold;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;

                myReader = sqlComm.ExecuteReader();

                // If the batch returns no row, intID keeps its previous value. The reader is
                // closed before any commit, so the connection is free for further commands.
                if (myReader.Read()) intID = Convert.ToInt32(myReader["ID"]);

                myReader.Close();

                // Under an outer transaction, the commit and the connection close are left to
                // CommitTransaction.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return true;
            }
            catch (System.Exception e)
            {
                strErrMsg = e.ToString();
                // Only a transaction this method opened is rolled back here. Under an outer
                // transaction the failure is reported through the return value, and the caller
                // decides whether to call RollbackTransaction. The null checks cover failures that
                // happen before the reader, transaction or command exist.
                if (!boolInTran)
                {
                    if (myReader != null) myReader.Close();
                    if (sqlTran != null) sqlTran.Rollback();
                    if (sqlComm != null) sqlComm.Dispose();
                    sqlConn.Close();
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }
	    }
    }
}

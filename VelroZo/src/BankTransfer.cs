/*
 * Records a transfer between two bank accounts as two JOURNAL rows that share one TranID. The
 * 'From' row credits the source account, the 'To' row debits the destination, and each row names
 * the other account in AnalysisID. Callers set Connection, UserID and the transfer fields through
 * the properties, then call InsertData, or call FetchData before UpdateData or DeleteData;
 * FetchGridData lists one row per transfer for a grid. The write methods run inside one
 * SqlTransaction on the shared connection and keep the NominalAnalysis Credit/Debit totals in
 * step, but skip balance changes for period 9999. The data methods report failure by returning
 * false or null and leave the exception text in ErrorMsg.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	/// <summary>
	/// Holds one transfer in private fields exposed by properties. Every database method opens and
	/// closes the caller-supplied Connection itself, so the connection must be set before any of
	/// them is called.
	/// </summary>
	public class BankTransfer
	{
        /// <summary>
        /// Identity of a JOURNAL row. InsertData sets it to the From row's identity; FetchData and
        /// UpdateData use it as their key, and SetLock and ReleaseLock use it as the lock number.
        /// </summary>
        private int intID;
        /// <summary>
        /// Transfer number shared by the From and To rows. InsertData obtains it from
        /// Functions.GetMaxID, and DeleteData removes rows by it.
        /// </summary>
        private int intTranID;
        /// <summary>
        /// DateTime.MinValue (what Convert.ToDateTime(null) returns) stands for "no date" and is
        /// written to the database as NULL.
        /// </summary>
        private DateTime dtTranDate;
        /// <summary>
        /// Period 9999 is shown as "Future Period" for current-year rows, and all balance updates
        /// in this class are skipped for it.
        /// </summary>
        private int intPeriodNo;
        private int intCostCentreID;
        /// <summary>
        /// Display text only. FetchData and FetchGridData fill it from YearFlag and PeriodNo; no
        /// write method stores it.
        /// </summary>
        private string strPeriodDesc;
        private string strTranType;
        private string strRefNo;

        /// <summary>
        /// Goes into NominalID on the From row and into AnalysisID on the To row.
        /// </summary>
        private int intFromBankID;
        private string strFromBankCode;
        private string strFromBankDesc;

        /// <summary>
        /// Mirror of the from-bank ID: NominalID on the To row, AnalysisID on the From row.
        /// </summary>
        private int intToBankID;
        private string strToBankCode;
        private string strToBankDesc;

        /// <summary>
        /// Written as Credit on the From row and as Debit on the To row; the other side of each row
        /// is 0.
        /// </summary>
        private double dblAmount;
        /// <summary>
        /// Written as ConvCredit on the From row and ConvDebit on the To row.
        /// </summary>
        private double dblConvAmount;
        /// <summary>
        /// Reaches only the To row's ConvGrossAmount1, and FetchData never reads it back.
        /// </summary>
        private double dblConvGrossAmt1;
		private string strNarration;
        private string strCCCode;
        private string strCCDescription;
        private double dblConversionRate;

        /// <summary>
        /// Shared by every method. The write methods close it and reopen it, and the fetch methods
        /// open it only when it is closed.
        /// </summary>
        private SqlConnection sqlConn;
        private SqlCommand sqlComm;
        /// <summary>
        /// Set by the write methods and read in their catch blocks to decide on rollback.
        /// </summary>
        private SqlTransaction sqlTran;

        private int intUserID;
        /// <summary>
        /// Holds err.ToString() or a message from the last failed call. It is not cleared when a
        /// later call succeeds.
        /// </summary>
        private string strErrMsg;
		public BankTransfer()
		{
			Initialize();
		}

        /// <summary>
        /// Resets every field to zero, empty or the no-date sentinel. The connection is set to
        /// null, so it must be assigned again before use.
        /// </summary>
        private void Initialize()
        {
            intID = 0;
            intTranID = 0;
            dtTranDate = Convert.ToDateTime(null);
            intPeriodNo = 0;
            intCostCentreID = 0;
            strPeriodDesc = "";
            strTranType = "";
            strRefNo = "";
            intFromBankID = 0;
            strFromBankCode = "";
            strFromBankDesc = "";
            intToBankID = 0;
            strToBankCode = "";
            strToBankDesc = "";
            dblAmount = 0;
            dblConvAmount = 0;
            dblConvGrossAmt1 = 0;
            strNarration = "";
            sqlConn = null;
            intUserID = 0;
            strErrMsg = "";
            strCCCode = "";
            strCCDescription = "";
            dblConversionRate = 0;
        }

		/// <summary>
		/// Writes the From and To rows and the balance changes in one transaction. Returns true
		/// after commit. On any exception it rolls back, stores the text in ErrorMsg and returns
		/// false, with intID and intTranID possibly already changed.
		/// </summary>
		public bool InsertData()
		{
			string sqlCmd;
			SqlDataReader sqlReader = null;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// An already-open connection is closed and reopened, so BeginTransaction always
				// starts on a freshly opened connection.
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();
				sqlTran = sqlConn.BeginTransaction();
				sqlComm = new SqlCommand();

				sqlComm.Connection	= sqlConn;
				sqlComm.Transaction	= sqlTran;

				// Gets the next transfer number. GetMaxID is handed the transactional command, so
				// anything it runs through that command commits or rolls back with the inserts.
				intTranID = Functions.GetMaxID(sqlComm,"LastBankTransferTranNo");

				sqlComm.Parameters.Clear();
				
                // One batch serves both rows. The trailing SELECT @@IDENTITY returns the identity
                // produced by the INSERT in the same batch.
                sqlCmd  = "INSERT INTO JOURNAL(TranID, TranDate, PeriodNo, CostCentreID, TranType, TranSubType, RefNo, ";
                sqlCmd += "NominalID, AnalysisID, Credit, Debit,ConvCredit, ConvDebit,ConvGrossAmount1, ConversionRate,Narration, YearFlag, CreatedBy, CreatedOn) ";
                sqlCmd += "Values (@TranID, @TranDate, @PeriodNo, @CostCentreID, @TranType, @TranSubType, @RefNo, ";
                sqlCmd += "@NominalID, @AnalysisID, @Credit, @Debit,@ConvCredit, @ConvDebit,@ConvGrossAmount1,@ConversionRate, @Narration, @YearFlag, @CreatedBy, @CreatedOn) ";
                sqlCmd += "SELECT @@IDENTITY AS ID";
				
				sqlComm.CommandText = sqlCmd;

				// The parameters are added once and reused for the To row; only their values
				// change between the two executions.
				sqlComm.Parameters.Add(new SqlParameter("@TranID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@TranDate",SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodNo",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@TranType",SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@TranSubType",SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@RefNo",SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@NominalID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AnalysisID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Credit",SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@Debit",SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@Narration",SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@YearFlag",SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn",SqlDbType.DateTime));

				sqlComm.Parameters["@TranID"].Value			= intTranID;
				// The MinValue sentinel is sent as NULL rather than as a real date.
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@TranDate"].Value	= DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@TranDate"].Value	= dtTranDate;
				}
				sqlComm.Parameters["@PeriodNo"].Value		= intPeriodNo;
				sqlComm.Parameters["@CostCentreID"].Value	= intCostCentreID;
				sqlComm.Parameters["@TranType"].Value		= "Bank Transfer";
				sqlComm.Parameters["@TranSubType"].Value	= "From";
				sqlComm.Parameters["@RefNo"].Value			= strRefNo;
				// From row: NominalID is the source bank, AnalysisID is the destination, and the
				// amount is on the Credit side.
				sqlComm.Parameters["@NominalID"].Value		= intFromBankID;
				sqlComm.Parameters["@AnalysisID"].Value		= intToBankID;
				sqlComm.Parameters["@Credit"].Value			= dblAmount;
				sqlComm.Parameters["@Debit"].Value			= 0;
                sqlComm.Parameters["@ConvCredit"].Value		= dblConvAmount;
                sqlComm.Parameters["@ConvDebit"].Value		= 0;
                // On the From row, ConvGrossAmount1 receives the base Amount; the To row receives
                // dblConvGrossAmt1 instead.
                sqlComm.Parameters["@ConvGrossAmount1"].Value	= dblAmount;
                sqlComm.Parameters["@ConversionRate"].Value		= dblConversionRate;
				sqlComm.Parameters["@Narration"].Value		= strNarration;
				// New rows are always flagged "C". The grid treats any flag other than "L" as a
				// current-year transaction.
				sqlComm.Parameters["@YearFlag"].Value		= "C";
				sqlComm.Parameters["@CreatedBy"].Value		= intUserID; 
				sqlComm.Parameters["@CreatedOn"].Value		= DateTime.Today; 

				// The reader returns the From row's identity. It must be closed before the same
				// command runs again on this connection.
				sqlReader = sqlComm.ExecuteReader();

				if (sqlReader.Read())	intID = Convert.ToInt32(sqlReader["ID"]);
				sqlReader.Close();

				// To row: the same values with the accounts swapped and the amounts moved to the
				// Debit side.
				sqlComm.Parameters["@TranID"].Value			= intTranID;
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@TranDate"].Value	= DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@TranDate"].Value	= dtTranDate;
				}
				sqlComm.Parameters["@PeriodNo"].Value		= intPeriodNo;
				sqlComm.Parameters["@CostCentreID"].Value	= intCostCentreID;
				sqlComm.Parameters["@TranType"].Value		= "Bank Transfer";
				sqlComm.Parameters["@TranSubType"].Value	= "To";
				sqlComm.Parameters["@RefNo"].Value			= strRefNo;
				sqlComm.Parameters["@NominalID"].Value		= intToBankID;
				sqlComm.Parameters["@AnalysisID"].Value		= intFromBankID;
				sqlComm.Parameters["@Credit"].Value			= 0;
				sqlComm.Parameters["@Debit"].Value			= dblAmount;
                sqlComm.Parameters["@ConvCredit"].Value		= 0;
                sqlComm.Parameters["@ConvDebit"].Value		= dblConvAmount;
                sqlComm.Parameters["@ConvGrossAmount1"].Value	= dblConvGrossAmt1;
                sqlComm.Parameters["@ConversionRate"].Value		= dblConversionRate;
                sqlComm.Parameters["@Narration"].Value = strNarration;
				sqlComm.Parameters["@YearFlag"].Value		= "C";
				sqlComm.Parameters["@CreatedBy"].Value		= intUserID; 
				sqlComm.Parameters["@CreatedOn"].Value		= DateTime.Today; 

				// The batch still ends with SELECT @@IDENTITY, but ExecuteNonQuery discards its
				// result, so intID keeps the From row's identity.
				sqlComm.ExecuteNonQuery();

				// The amount goes in the third argument for the source account and in the fourth
				// for the destination, the same sides as Credit and Debit in the rows just
				// written. Period 9999 leaves balances untouched.
				if(intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm,intFromBankID,dblAmount,0);
				if(intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm,intToBankID,0,dblAmount);

				// The rows and the balance changes become visible together only at this commit.
				sqlTran.Commit();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch (Exception err)
			{
				// All exception types are caught here. sqlTran.Connection is null once a
				// transaction has finished, so Rollback is attempted only on a live one.
				strErrMsg = err.ToString();
				if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
				if (sqlReader != null) sqlReader.Close();
				if (sqlComm != null) sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}


		/// <summary>
		/// Rewrites both rows of the transfer that contains row intID. It first backs the old
		/// amounts out of NominalAnalysis, then overwrites the two rows, then applies the new
		/// amounts. Everything runs in one transaction with the same failure handling as
		/// InsertData.
		/// </summary>
		public bool UpdateData()
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();
				sqlTran = sqlConn.BeginTransaction();
				sqlComm = new SqlCommand();

				sqlComm.Connection	= sqlConn;
				sqlComm.Transaction	= sqlTran;

                // Subtracts each existing row's Credit and Debit from its own account. Example: an
                // old From row crediting account A with 500 lowers A.Credit by 500, and the old To
                // row lowers B.Debit by 500. It must run before the JOURNAL updates because it
                // reads the old values. The 9999 test uses the stored period of row @ID, not the
                // new intPeriodNo.
                string sqlCmd = "UPDATE NominalAnalysis SET NominalAnalysis.Credit = NA.Credit - J.Credit, ";
                sqlCmd += "NominalAnalysis.Debit = NA.Debit - J.Debit   ";
                sqlCmd += "FROM NominalAnalysis NA, JOURNAL J WHERE J.NominalID = NA.ID ";
                sqlCmd += "AND J.ID IN (SELECT ID FROM JOURNAL WHERE TranID IN ";
                sqlCmd += "(SELECT TranID FROM JOURNAL WHERE ID = @ID AND PeriodNo <> 9999) ";
                sqlCmd += "AND TranType = 'Bank Transfer') ";

				sqlComm.CommandText = sqlCmd;

				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value		= intID;
				sqlComm.ExecuteNonQuery();

				sqlComm.Parameters.Clear();

                // Finds the From row through the TranID of row @ID, so intID may be the ID of
                // either row of the transfer.
                sqlCmd = "UPDATE JOURNAL SET TranDate = @TranDate, PeriodNo = @PeriodNo, CostCentreID = @CostCentreID, RefNo = @RefNo,";
                sqlCmd += "NominalID = @NominalID, AnalysisID = @AnalysisID, Credit = @Credit, ";
                sqlCmd += "Debit = @Debit,ConvCredit = @ConvCredit,ConvDebit = @ConvDebit,ConvGrossAmount1=@ConvGrossAmount1,ConversionRate=@ConversionRate, Narration = @Narration, LastChangedBy = @LastChangedBy, ";
                sqlCmd += "LastChangedOn = @LastChangedOn ";
                sqlCmd += "WHERE ID IN (SELECT ID FROM JOURNAL WHERE TranID IN ";
                sqlCmd += "(SELECT TranID FROM JOURNAL WHERE ID = @ID) ";
                sqlCmd += "AND TranType = 'Bank Transfer' AND TranSubType = 'From') ";
				
				sqlComm.CommandText = sqlCmd;

				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@TranDate",SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodNo",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@RefNo",SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@NominalID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AnalysisID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Credit",SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@Debit",SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@Narration",SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn",SqlDbType.DateTime));

				sqlComm.Parameters["@ID"].Value				= intID;
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@TranDate"].Value	= DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@TranDate"].Value	= dtTranDate;
				}
				sqlComm.Parameters["@PeriodNo"].Value		= intPeriodNo;
				sqlComm.Parameters["@CostCentreID"].Value	= intCostCentreID;
				sqlComm.Parameters["@RefNo"].Value			= strRefNo;
				sqlComm.Parameters["@NominalID"].Value		= intFromBankID;
				sqlComm.Parameters["@AnalysisID"].Value		= intToBankID;
				sqlComm.Parameters["@Credit"].Value			= dblAmount;
				sqlComm.Parameters["@Debit"].Value			= 0;
                sqlComm.Parameters["@ConvCredit"].Value		= dblConvAmount;
                sqlComm.Parameters["@ConvDebit"].Value		= 0;
                sqlComm.Parameters["@ConvGrossAmount1"].Value	= dblAmount;
                sqlComm.Parameters["@ConversionRate"].Value		= dblConversionRate;
                sqlComm.Parameters["@Narration"].Value = strNarration;
				sqlComm.Parameters["@LastChangedBy"].Value	= intUserID;
				sqlComm.Parameters["@LastChangedOn"].Value	= DateTime.Today;

				sqlComm.ExecuteNonQuery();

				sqlComm.Parameters.Clear();

                // Same statement for the To row, with the accounts swapped and the amounts on the
                // Debit side.
                sqlCmd = "UPDATE JOURNAL SET TranDate = @TranDate, PeriodNo = @PeriodNo, CostCentreID = @CostCentreID, RefNo = @RefNo,";
                sqlCmd += "NominalID = @NominalID, AnalysisID = @AnalysisID, Credit = @Credit, ";
                sqlCmd += "Debit = @Debit,ConvCredit = @ConvCredit,ConvDebit = @ConvDebit,ConvGrossAmount1=@ConvGrossAmount1,ConversionRate=@ConversionRate, Narration = @Narration, LastChangedBy = @LastChangedBy, ";
                sqlCmd += "LastChangedOn = @LastChangedOn ";
                sqlCmd += "WHERE ID IN (SELECT ID FROM JOURNAL WHERE TranID IN ";
                sqlCmd += "(SELECT TranID FROM JOURNAL WHERE ID = @ID) ";
                sqlCmd += "AND TranType = 'Bank Transfer' AND TranSubType = 'To') ";
				
				sqlComm.CommandText = sqlCmd;

				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@TranDate",SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodNo",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@RefNo",SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@NominalID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AnalysisID",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Credit",SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@Debit",SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@Narration",SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn",SqlDbType.DateTime));

				sqlComm.Parameters["@ID"].Value				= intID;
				if (dtTranDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@TranDate"].Value	= DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@TranDate"].Value	= dtTranDate;
				}
				sqlComm.Parameters["@PeriodNo"].Value		= intPeriodNo;
				sqlComm.Parameters["@CostCentreID"].Value	= intCostCentreID;
				sqlComm.Parameters["@RefNo"].Value			= strRefNo;
				sqlComm.Parameters["@NominalID"].Value		= intToBankID;
				sqlComm.Parameters["@AnalysisID"].Value		= intFromBankID;
				sqlComm.Parameters["@Credit"].Value			= 0;
				sqlComm.Parameters["@Debit"].Value			= dblAmount;
                sqlComm.Parameters["@ConvCredit"].Value		= 0;
                sqlComm.Parameters["@ConvDebit"].Value		= dblConvAmount;
                sqlComm.Parameters["@ConvGrossAmount1"].Value	= dblConvGrossAmt1;
                sqlComm.Parameters["@ConversionRate"].Value		= dblConversionRate;
                sqlComm.Parameters["@Narration"].Value = strNarration;
				sqlComm.Parameters["@LastChangedBy"].Value	= intUserID;
				sqlComm.Parameters["@LastChangedOn"].Value	= DateTime.Today;

				sqlComm.ExecuteNonQuery();

				// Applies the new amounts to the current accounts. If the accounts changed, the
				// reversal above hit the old accounts (read from the old rows) and these calls hit
				// the new ones.
				if(intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm,intFromBankID,dblAmount,0);
				if(intPeriodNo != 9999) Functions.UpdateNomAnalBalance(sqlComm,intToBankID,0,dblAmount);

				sqlTran.Commit();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch (Exception err)
			{
				// Unlike InsertData, this handler has no reader to close; every statement here is
				// run with ExecuteNonQuery.
				strErrMsg = err.ToString();
				if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
				if (sqlComm != null) sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Builds a grid table with one row per transfer, using only the From rows. "Current Year
		/// Transactions" and "Previous Year Transactions" filter on YearFlag, and any other text
		/// applies no year filter. Returns null after a SqlException.
		/// </summary>
		public DataTable FetchGridData(string TransactionYear)
		{
            // Runs before the try block. It opens the connection if it is closed and leaves it
            // open, which is why the open below is conditional.
            int iAppCurId = GetPracticeCurrency();
            int iToCurrId = 0;
            double dblCreditAmt=0;
			string sqlQry;
			SqlDataReader sqlReader = null;
			DataTable dataTable = null;
			Cursor.Current = Cursors.WaitCursor;

			// NC joins the source account (NominalID) and ND joins the destination (AnalysisID);
			// their CurrencyIDs decide which amount column is shown. The LEFT joins keep a row
			// even when a lookup row is missing.
			sqlQry  = "SELECT J.ID, J.TranID, J.TranDate, J.PeriodNo, PD.PeriodDesc, J.CostCentreID, CC.Code as CCCode, ";
            sqlQry += "J.RefNo, J.NominalID, NC.Code FromBankCode, NC.Description FromBankDesc, ";
            sqlQry += "J.AnalysisID, ND.Code ToBankCode, ND.Description ToBankDesc, J.Credit,J.ConvCredit, ";
            sqlQry += "J.Narration, SC.Name CreaterName, J.YearFlag,NC.CurrencyID as FromCurrencyID,ND.CurrencyID as ToCurrencyID ";
            sqlQry += "FROM JOURNAL J ";
            sqlQry += "LEFT OUTER JOIN NominalAnalysis NC ON J.NominalID  = NC.ID ";
            sqlQry += "LEFT OUTER JOIN NominalAnalysis ND ON J.AnalysisID = ND.ID ";
            sqlQry += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
            sqlQry += "LEFT OUTER JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
            sqlQry += "LEFT OUTER JOIN Staff SC ON J.CreatedBy = SC.ID ";
            sqlQry += "WHERE J.TranType = 'Bank Transfer' AND J.TranSubType = 'From' ";
			if (TransactionYear=="Current Year Transactions")
				sqlQry += "AND J.YEARFLAG <> 'L' ";
			else if (TransactionYear=="Previous Year Transactions")
				sqlQry += "AND J.YEARFLAG = 'L' ";

			try
			{
				sqlComm = new SqlCommand();
				dataTable = new DataTable();

				sqlComm.Connection  = Connection;
				sqlComm.CommandText = sqlQry;

				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}

				sqlReader = sqlComm.ExecuteReader();
				// The column order must match the object array built in Rows.Add below.
				dataTable.Columns.Add("ID",				System.Type.GetType("System.Int32"));
				dataTable.Columns.Add("TranID",			System.Type.GetType("System.Int32"));
				dataTable.Columns.Add("TranDate",		System.Type.GetType("System.DateTime"));
				dataTable.Columns.Add("RefNo",			System.Type.GetType("System.String"));
				dataTable.Columns.Add("FromBankCodeDesc",		System.Type.GetType("System.String"));
				dataTable.Columns.Add("ToBankCodeDesc",		System.Type.GetType("System.String"));
				dataTable.Columns.Add("Amount",			System.Type.GetType("System.Double"));
				dataTable.Columns.Add("PeriodNo",		System.Type.GetType("System.Int32"));
				dataTable.Columns.Add("PeriodDesc",		System.Type.GetType("System.String"));
				dataTable.Columns.Add("CreatedBy",		System.Type.GetType("System.String"));
				dataTable.Columns.Add("CostCentreID",	System.Type.GetType("System.Int32"));
				dataTable.Columns.Add("CCCode",			System.Type.GetType("System.String"));
				dataTable.Columns.Add("YearFlag",			System.Type.GetType("System.String"));

				while (sqlReader.Read())
				{
                    // Rows flagged "C" show "Future Period" for period 9999 and the PeriodDesc
                    // text otherwise; every other flag shows "Previous Year".
                    if (Convert.ToString(sqlReader["YearFlag"]) == "C")
                    {
                        if (Convert.ToInt32(sqlReader["PeriodNo"]) == 9999)
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = Convert.ToString(sqlReader["PeriodDesc"]);
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }
                    // Reset for each row. A NULL ToCurrencyID makes Convert.ToInt32 throw
                    // InvalidCastException, which is swallowed, so the value stays 0.
                    iToCurrId = 0;
                    try
                    {
                        iToCurrId = Convert.ToInt32(sqlReader["ToCurrencyID"]);
                    }
                    catch
                    {
                    }

                    //if to currency id is not the same with practice currency
                    if (iToCurrId != iAppCurId && iAppCurId > 0 && iToCurrId > 0)
                    {
                        // Converted amounts are shown only when both currencies are known and they
                        // differ. Example: practice currency 1 and destination 2 gives ConvCredit;
                        // destination 1, or either ID equal to 0, gives Credit.
                        dblCreditAmt = Convert.ToDouble(sqlReader["ConvCredit"]);
                    }
                    else
                    {
                        dblCreditAmt = Convert.ToDouble(sqlReader["Credit"]);
                    }
					// Each bank column is its code and description joined by four spaces. A NULL
					// TranDate stays DBNull in the table.
					dataTable.Rows.Add(new object[] 
						{
							Convert.ToInt32(sqlReader["ID"]),
							Convert.ToInt32(sqlReader["TranID"]),
							sqlReader["TranDate"] is DBNull ? (object)DBNull.Value : Convert.ToDateTime(sqlReader["TranDate"]),
							Convert.ToString(sqlReader["RefNo"]),
                            Convert.ToString(sqlReader["FromBankCode"])+ "    " +Convert.ToString(sqlReader["FromBankDesc"]),
                            Convert.ToString(sqlReader["ToBankCode"])+ "    " +Convert.ToString(sqlReader["ToBankDesc"]),
                            dblCreditAmt,
							Convert.ToInt32(sqlReader["PeriodNo"]),
							strPeriodDesc,
                            Convert.ToString(sqlReader["CreaterName"]),
							Convert.ToInt32(sqlReader["CostCentreID"]),
                             Convert.ToString(sqlReader["CCCode"]),
                              Convert.ToString(sqlReader["YearFlag"])
                        });
				}
				sqlReader.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return dataTable;
			}
			catch (SqlException err)
			{
				// Only SqlException is handled here; other exception types reach the caller.
				ErrorMsg = err.ToString();
				if (sqlReader != null) sqlReader.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return null;
			}
		}

		/// <summary>
		/// Loads row intID into the fields. Returns false with "No Record Found" when no row
		/// matches, and false with the exception text after a SqlException.
		/// </summary>
		public bool FetchData()
		{
			string sqlQry;
			SqlDataReader sqlReader = null;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				sqlComm = new SqlCommand();
				sqlComm.Connection = this.Connection;
				
                // Reads Credit and ConvCredit only, so the fields take their values from the From
                // row's side of the transfer.
                sqlQry  = "SELECT J.ID, J.TranID, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
                sqlQry += "J.CostCentreID, CC.Code as CCCode, CC.Description as CCDescription,";
                sqlQry += "J.RefNo, J.NominalID, NC.Description FromBankDesc, ";
                sqlQry += "NC.Code FromBankCode, J.AnalysisID, ND.Description ToBankDesc, ";
                sqlQry += "ND.Code ToBankCode, J.Credit, J.Narration, J.YearFlag,J.ConversionRate,J.ConvCredit ";
                sqlQry += "FROM JOURNAL J ";
                sqlQry += "LEFT OUTER JOIN NominalAnalysis NC ON J.NominalID  = NC.ID ";
                sqlQry += "LEFT OUTER JOIN NominalAnalysis ND ON J.AnalysisID = ND.ID ";
                sqlQry += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                sqlQry += "LEFT OUTER JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
                sqlQry += "WHERE J.ID = @ID ";

				sqlComm.CommandText = sqlQry;
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = intID;

				if(this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				
				sqlReader = sqlComm.ExecuteReader();

				if (sqlReader.Read())
				{
					
					intID					= Convert.ToInt32(sqlReader["ID"]);
					intTranID				= Convert.ToInt32(sqlReader["TranID"]);
					// A NULL date becomes the MinValue sentinel, which the write methods turn back
					// into NULL.
					dtTranDate				= sqlReader["TranDate"] is DBNull ? Convert.ToDateTime(null) : Convert.ToDateTime(sqlReader["TranDate"]);
					intPeriodNo				= Convert.ToInt32(sqlReader["PeriodNo"]);
                    // Same period-description rule as the grid.
                    if (Convert.ToString(sqlReader["YearFlag"]) == "C")
                    {
                        if (intPeriodNo == 9999)
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = Convert.ToString(sqlReader["PeriodDesc"]);
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }
					strRefNo				= Convert.ToString(sqlReader["RefNo"]);
					intFromBankID			= Convert.ToInt32(sqlReader["NominalID"]);
					strFromBankCode			= Convert.ToString(sqlReader["FromBankCode"]);
					strFromBankDesc			= Convert.ToString(sqlReader["FromBankDesc"]);
					intToBankID				= Convert.ToInt32(sqlReader["AnalysisID"]);
					strToBankCode			= Convert.ToString(sqlReader["ToBankCode"]);
					strToBankDesc			= Convert.ToString(sqlReader["ToBankDesc"]);
					// ConvGrossAmount1 is not part of this query, so dblConvGrossAmt1 keeps
					// whatever value it already had.
					dblAmount				= Convert.ToDouble(sqlReader["Credit"]);
                    try
                    {
                        dblConvAmount = Convert.ToDouble(sqlReader["ConvCredit"]);
                    }
                    catch
                    {
                    }
					strNarration			= Convert.ToString(sqlReader["Narration"]);
					intCostCentreID			= Convert.ToInt32(sqlReader["CostCentreID"]);
                    strCCCode               = Convert.ToString(sqlReader["CCCode"]);
                    strCCDescription        = Convert.ToString(sqlReader["CCDescription"]);
                    // Same handling as ConvCredit: a NULL rate leaves dblConversionRate at its
                    // previous value.
                    try
                    {
                        dblConversionRate = Convert.ToDouble(sqlReader["ConversionRate"]);
                    }
                    catch
                    {
                    }
					sqlReader.Close();
					sqlComm.Dispose();
					sqlConn.Close();
					Cursor.Current = Cursors.Default;
					return true;
				}
				sqlReader.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				// Reached when intID matches no row. The fields keep their previous values.
				ErrorMsg = "No Record Found";
				Cursor.Current = Cursors.Default;
				return false;
			}
			catch (SqlException err)
			{
				ErrorMsg = err.ToString();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Removes every Bank Transfer row carrying intTranID, so TranID must be set first, for
		/// example by FetchData. Balances are reversed inside the same transaction before the rows
		/// go.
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
				sqlTran = sqlConn.BeginTransaction();
				sqlComm.Connection = sqlConn;
				sqlComm.Transaction = sqlTran;

				string sqlCmd;

                // Subtracts each row's own Credit and Debit from its account, skipping rows in
                // period 9999. It must precede the DELETE because it reads the rows being removed.
                sqlCmd = "UPDATE NominalAnalysis SET NominalAnalysis.Credit = NA.Credit - J.Credit, ";
                sqlCmd += "NominalAnalysis.Debit = NA.Debit - J.Debit   ";
                sqlCmd += "FROM NominalAnalysis NA, JOURNAL J ";
                sqlCmd += "WHERE J.NominalID = NA.ID AND J.TranID = @TranID ";
                sqlCmd += "AND J.TranType = 'Bank Transfer' AND J.PeriodNo <> 9999 ";

				sqlComm.CommandText = sqlCmd;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranID",SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value	= intTranID;
				sqlComm.ExecuteNonQuery();

				sqlComm.Parameters.Clear();

                // One statement removes both the From and the To row of the transfer.
                sqlCmd = "DELETE FROM JOURNAL WHERE TranID = @TranID AND ";
                sqlCmd += "TranType = 'Bank Transfer' ";

				sqlComm.CommandText = sqlCmd;
				sqlComm.Parameters.Add(new SqlParameter("@TranID",SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value	= intTranID;
				sqlComm.ExecuteNonQuery();

				sqlTran.Commit();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch (SqlException err)
			{
				// Only SqlException is caught and rolled back here.
				ErrorMsg = err.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

        /// <summary>
        /// Returns the CurrencyID from the first row of Settings, or 0 when there is no row, when
        /// the value is empty or not a number, or after a SqlException. It leaves the shared
        /// connection open.
        /// </summary>
        private int GetPracticeCurrency()
        {
            int iCurrId = 0;
            string sqlQry;
            sqlQry = "SELECT CurrencyID  FROM Settings ";

            if (this.Connection.State == ConnectionState.Closed)
            {
                this.Connection.Open();
            }
            SqlCommand cmdPracticeCurrency = new SqlCommand(sqlQry, this.Connection);
            try
            {
                SqlDataReader outPracticeCurrency = null;
                outPracticeCurrency = cmdPracticeCurrency.ExecuteReader();
                while (outPracticeCurrency.Read())
                {
                    try
                    {
                        // A NULL value becomes an empty string, so Convert.ToInt32 throws
                        // FormatException, which is swallowed and keeps 0.
                        iCurrId = Convert.ToInt32(outPracticeCurrency["CurrencyID"].ToString());
                    }
                    catch
                    {
                    }
                    // Only the first row is read, whatever else Settings contains.
                    break;
                }
                outPracticeCurrency.Close();
                cmdPracticeCurrency.Dispose();
                return iCurrId;
            }
            catch (SqlException err)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = err.ToString();
                cmdPracticeCurrency.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// Takes a UserLock under code "BT" for this transfer's ID and user, so ID and UserID must
        /// be set first. On refusal, the lock's own message followed by the Bank Transfer text is
        /// left in ErrorMsg.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool blnResult;
                UserLock objLock = new UserLock();
                objLock.Connection = sqlConn;
                objLock.UserID = UserID;
                objLock.LockCode = "BT";
                objLock.LockUNO = ID;
                blnResult = objLock.Insertlock();
                if (!blnResult)
                {
                    ErrorMsg = objLock.ErrorMsg + "\nis already working on Bank Transfer";
                }
                return blnResult;

            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
                return false;
            }
        }

        /// <summary>
        /// Releases the lock with the same code, ID and user as SetLock; those values must match
        /// for the same lock to be addressed.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool blnResult;
                UserLock objLock = new UserLock();
                objLock.Connection = sqlConn;
                objLock.UserID = UserID;
                objLock.LockCode = "BT";
                objLock.LockUNO = ID;
                blnResult = objLock.Releaselock();
                return blnResult;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
                return false;
            }
        }
      
		/// <summary>
		/// After InsertData this is the From row's identity, and it is the key used by FetchData,
		/// UpdateData and the lock methods.
		/// </summary>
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

		/// <summary>
		/// DateTime.MinValue means no date and is saved as NULL.
		/// </summary>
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

		/// <summary>
		/// Setting 9999 makes the write methods skip the NominalAnalysis balance calls.
		/// </summary>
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

		
		public int CostCentreID
		{
			get
			{
				return intCostCentreID;
			}
			set
			{
				intCostCentreID = value;
			}
		}
        /// <summary>
        /// Read-only; only FetchData fills it, together with CCDescription.
        /// </summary>
        public string CCCode
        {
            get
            {
                return strCCCode;
            }
        }
        public string CCDescription
        {
            get
            {
                return strCCDescription;
            }
        }

		/// <summary>
		/// The SQL in this class writes and filters on the literal "Bank Transfer", not on this
		/// value.
		/// </summary>
		public string TranType
		{
			get
			{
				return strTranType;
			}
			set
			{
				strTranType = value;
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

    

        public int FromBankAccountID
		{
			get
			{
				return intFromBankID;
			}
			set
			{
				intFromBankID = value;
			}
		}

		public string FromBankAccountCode
		{
			get
			{
				return strFromBankCode;
			}
			set
			{
				strFromBankCode = value;
			}
		}

		public string FromBankAccountDesc
		{
			get
			{
				return strFromBankDesc;
			}
			set
			{
				strFromBankDesc = value;
			}
		}

		public int ToBankAccountID
		{
			get
			{
				return intToBankID;
			}
			set
			{
				intToBankID = value;
			}
		}

		public string ToBankAccountCode
		{
			get
			{
				return strToBankCode;
			}
			set
			{
				strToBankCode = value;
			}
		}

		public string ToBankAccountDesc
		{
			get
			{
				return strToBankDesc;
			}
			set
			{
				strToBankDesc = value;
			}
		}

		public double Amount
		{
			get
			{
				return dblAmount;
			}
			set
			{
				dblAmount = value;
			}
		}
        /// <summary>
        /// Written to ConvCredit and ConvDebit. FetchGridData shows the ConvCredit value when the
        /// destination currency differs from the practice currency.
        /// </summary>
        public double ConvAmount
        {
            get
            {
                return dblConvAmount;
            }
            set
            {
                dblConvAmount = value;
            }
        }
        /// <summary>
        /// Stored only on the To row's ConvGrossAmount1.
        /// </summary>
        public double ConvGrossAmt1
        {
            get
            {
                return dblConvGrossAmt1;
            }
            set
            {
                dblConvGrossAmt1 = value;
            }
        }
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
		/// Must be assigned before any database method is called, because each of them opens and
		/// closes it.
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

		/// <summary>
		/// Also written directly by the fetch, delete, currency and lock methods when they fail.
		/// </summary>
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


	}
}

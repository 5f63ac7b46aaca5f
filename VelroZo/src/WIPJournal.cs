/*
 * Holds one WIP journal line in memory and moves it to and from the WIP table. Every row it
 * inserts has TranType Journal, and its batch-wide updates and deletes filter on that type. Each
 * insert, update or batch delete also moves the running WIP balances of the client, the job and
 * the debit WIP analysis code through Functions; update and delete first undo the amounts already
 * stored. The database methods share sqlConn, sqlComm, sqlTran and boolInTran. After
 * BeginTransaction they all reuse that one transaction and leave the commit or rollback to the
 * caller; otherwise each opens, commits and closes its own. SetLock and ReleaseLock guard a batch
 * with a WJ user lock.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public class WIPJournal
	{
		/// <summary>
		/// Identity of the WIP row. InsertData sets it from the identity query, and UpdateData and
		/// FetchData use it as the key.
		/// </summary>
		private int intID;
		/// <summary>
		/// Written to the StaffID column and exposed through PostedByID.
		/// </summary>
		private int intStaffID;
		private string strStaffName;
		/// <summary>
		/// DateTime.MinValue, as set by Initialize, means no date; every write then sends DBNull
		/// for PostDate instead of the value.
		/// </summary>
		private DateTime dtPostDate;
		private string strRefNo;
		/// <summary>
		/// Groups journal lines. Zero at insert time makes InsertData fetch a new batch ID, and a
		/// value above zero makes FetchGridData return only that batch. It also keys the header
		/// update, the batch delete and the WJ lock.
		/// </summary>
		private int intBatchID;
		private string strBatchNo;
		private DateTime dtTranDate;
		/// <summary>
		/// Set only through the write-only PeriodNo property and written only by InsertData;
		/// UpdateData and UpdateHeaderInfo work out their own period from TranDate.
		/// </summary>
		private int intPeriodNo;
		private string strTranType;
		private string strTranSubType;
		private int intClientID;
		private string strClientCode;
		private string strClientName;
		private int intJobID;
		private string strJobCode;
		private string strJobName;
		private int intCostCentreID;
		private string strCostCentreCode;
		private string strCostCentreDesc;
		/// <summary>
		/// The WIP analysis code whose Debit or Credit balance moves with each insert, update and
		/// delete.
		/// </summary>
		private int intWIPDrID;
		/// <summary>
		/// Stored in the WIPCrID column; none of the balance updates here is passed this ID.
		/// </summary>
		private int intWIPCrID;
		private int intActivityID;
		/// <summary>
		/// Signed amount: zero or positive goes to the debit side, negative to the credit side. It
		/// is written to both NetAmount and GrossAmount.
		/// </summary>
		private double dblNetAmount;
		private string strNarration;
		private double dblBatchTotal;
		private double dblBalance;

		/// <summary>
		/// Supplied by the caller through Connection; every method here opens and closes it as it
		/// needs.
		/// </summary>
		private SqlConnection sqlConn;
		/// <summary>
		/// Rebuilt by each unit of work and shared with the Functions helpers, so its parameters
		/// are cleared before each new statement.
		/// </summary>
		private SqlCommand sqlComm;
		private SqlTransaction sqlTran;

		/// <summary>
		/// True between BeginTransaction and a successful commit or rollback. While it is set, the
		/// write methods neither open, commit nor close anything themselves.
		/// </summary>
		private bool boolInTran;
		private int intUserID;
		/// <summary>
		/// Holds the text of the last failure, mostly the full exception ToString, for the caller
		/// to read after a false or null result.
		/// </summary>
		private string strErrMsg;

		/// <summary>
		/// Leaves Connection null, so Connection must be set before any database method is called.
		/// </summary>
		public WIPJournal()
		{
			Initialize();
		}
        /// <summary>
        /// Convert.ToDateTime(null) yields DateTime.MinValue, which the write methods treat as "no
        /// date" and send as DBNull.
        /// </summary>
        private void Initialize()
        {
            intID = 0;
            intStaffID = 0;
            strStaffName = "";
            dtPostDate = Convert.ToDateTime(null);
            strRefNo = "";
            intBatchID = 0;
            strBatchNo = "";
            dtTranDate = Convert.ToDateTime(null);
            intPeriodNo = 0;
            strTranType = "";
            strTranSubType = "";
            intClientID = 0;
            strClientName = "";
            strClientCode = "";
            intJobID = 0;
            strJobCode = "";
            strJobName = "";
            intCostCentreID = 0;
            strCostCentreCode = "";
            strCostCentreDesc = "";
            intWIPDrID = 0;
            intWIPCrID = 0;
            intActivityID = 0;
            dblNetAmount = 0;
            strNarration = "";
            dblBatchTotal = 0;
            dblBalance = 0;
            sqlConn = null;
            boolInTran = false;
            intUserID = 0;
            strErrMsg = "";
        }
        /// <summary>
        /// Starts a caller-owned transaction that InsertData, UpdateData, UpdateHeaderInfo and
        /// DeleteBatchData will then join instead of opening their own. An already open connection
        /// is closed and reopened first, so sqlTran and sqlComm are both bound to the freshly
        /// opened connection. Returns false with ErrorMsg set on any failure, including a null
        /// Connection.
        /// </summary>
        public bool BeginTransaction()
        {
            try
            {
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Connection = Connection;
                sqlComm.Transaction = sqlTran;
                boolInTran = true;
                return true;
            }
            catch (Exception exc)
            {
                ErrorMsg = exc.ToString();
                return false;
            }
        }
        /// <summary>
        /// Commits the transaction opened by BeginTransaction, then frees the command and closes
        /// the connection. If no transaction is pending the Commit call throws, so the method
        /// returns false and boolInTran keeps its old value.
        /// </summary>
        public bool CommitTransaction()
        {
            try
            {
                sqlTran.Commit();
                sqlComm.Dispose();
                Connection.Close();
                boolInTran = false;
                return true;
            }
            catch (Exception exc)
            {
                ErrorMsg = exc.ToString();
                return false;
            }
        }
        /// <summary>
        /// Undoes every write made since BeginTransaction, including the balance changes made
        /// through Functions on the same command. A failure returns false and leaves boolInTran
        /// unchanged.
        /// </summary>
        public bool RollBackTransaction()
        {
            try
            {
                sqlTran.Rollback();
                sqlComm.Dispose();
                Connection.Close();
                boolInTran = false;
                return true;
            }
            catch (Exception exc)
            {
                ErrorMsg = exc.ToString();
                return false;
            }
        }

        /// <summary>
        /// Inserts this line as a new Journal row, reads back its identity into ID, then adds
        /// NetAmount to the client, job and debit WIP analysis balances. All of this runs on one
        /// command and transaction, so either everything lands or, when the method owns the
        /// transaction, nothing does.
        /// </summary>
        public bool InsertData()
        {
            string strSQLSelect;
            SqlDataReader dtrPosition = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Outside a caller's transaction the method owns a transaction of its own, which
                // it commits or rolls back before returning.
                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = Connection;
                    sqlComm.Transaction = sqlTran;
                }

                // A zero BatchID starts a new batch: Functions.GetMaxID is given the shared
                // command and the key name LastWIPJournalBatchID, and its result becomes the batch
                // ID used for this row. The field keeps that value, so later inserts through the
                // same object join the same batch.
                if (intBatchID == 0)
                    intBatchID = Functions.GetMaxID(sqlComm, "LastWIPJournalBatchID");

                // sqlComm may still hold parameters from an earlier statement run on it, so they
                // are cleared before this statement's set is added.
                sqlComm.Parameters.Clear();
                strSQLSelect = "INSERT INTO WIP (TranDate, PeriodNo, TranType, BatchID, BatchNo, StaffID, ";
                strSQLSelect += "PostDate, RefNo, CheckTotal, Narration, ClientID, JobID, CostCentreID, WIPDrID, ";
                strSQLSelect += "WIPCrID, ActivityID, NetAmount, GrossAmount, Balance, Passed, YearFlag, ";
                strSQLSelect += "CreatedBy, CreatedOn) ";
                strSQLSelect += "Values(@TranDate, @PeriodNo, @TranType, @BatchID, @BatchNo, @StaffID, ";
                strSQLSelect += "@PostDate, @RefNo, @CheckTotal, @Narration, @ClientID, @JobID, @CostCentreID, ";
                strSQLSelect += "@WIPDrID, @WIPCrID, @ActivityID, @NetAmount, @GrossAmount, ";
                strSQLSelect += "@Balance, @Passed, @YearFlag, @CreatedBy, @CreatedOn) ";
                // The INSERT and the identity SELECT go as one batch, so the reader's first row
                // carries the new row's ID.
                strSQLSelect += "SELECT @@IDENTITY AS ID";

                sqlComm.CommandText = strSQLSelect;

                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                // The MinValue sentinel from Initialize becomes NULL in the database, not a real
                // date.
                if (dtTranDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = dtTranDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                // Takes whatever was set through PeriodNo. Unlike UpdateData, it is not derived
                // from TranDate here, so a caller that never sets PeriodNo writes 0.
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;
                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters["@TranType"].Value = "Journal";
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = intBatchID;
                sqlComm.Parameters.Add(new SqlParameter("@BatchNo", SqlDbType.VarChar));
                sqlComm.Parameters["@BatchNo"].Value = strBatchNo;
                sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                sqlComm.Parameters["@StaffID"].Value = intStaffID;
                sqlComm.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                if (dtPostDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@PostDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@PostDate"].Value = dtPostDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                // CheckTotal is written as 0 on insert, as it is by both update methods.
                sqlComm.Parameters["@CheckTotal"].Value = 0;
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = intClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = intJobID;
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters["@CostCentreID"].Value = intCostCentreID;
                sqlComm.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                sqlComm.Parameters["@WIPDrID"].Value = intWIPDrID;
                sqlComm.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                sqlComm.Parameters["@WIPCrID"].Value = intWIPCrID;
                sqlComm.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                sqlComm.Parameters["@ActivityID"].Value = intActivityID;
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                // Gross and net are written as the same value.
                sqlComm.Parameters["@GrossAmount"].Value = dblNetAmount;
                sqlComm.Parameters.Add(new SqlParameter("@Balance", SqlDbType.Float));
                sqlComm.Parameters["@Balance"].Value = dblBalance;
                sqlComm.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                sqlComm.Parameters["@Passed"].Value = "Yes";
                sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
                // YearFlag C is what FetchGridData selects for "Current Year Transactions".
                sqlComm.Parameters["@YearFlag"].Value = "C";
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters["@CreatedBy"].Value = UserID;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                // DateTime.Today carries no time of day, so CreatedOn is midnight of the posting
                // date.
                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;

                dtrPosition = sqlComm.ExecuteReader();
                // Retrieve identity value.

                if (dtrPosition.Read())
                    ID = Convert.ToInt32(dtrPosition["ID"]);

                // The reader has to be closed before the balance updates reuse the same command
                // and connection; SqlClient allows only one open reader per connection here.
                dtrPosition.Close();

                // Adds the signed amount to the client's WIP balance; a negative amount lowers it.
                Functions.UpdateClientWIPBalance(sqlComm, intClientID, dblNetAmount);

                Functions.UpdateJobWIPBalance(sqlComm, intJobID, dblNetAmount);

                // Splits the amount by sign for the analysis balance: 120 passes (0, 120), and -50
                // passes (50, 0), so the magnitude is always positive and only its argument
                // position changes.
                if (dblNetAmount >= 0)
                {
                    Functions.UpdateWIPAnalBalance(sqlComm, intWIPDrID, 0, dblNetAmount); ;
                }
                else
                {
                    Functions.UpdateWIPAnalBalance(sqlComm, intWIPDrID, -1 * dblNetAmount, 0);
                }

                // Only a self-owned transaction is committed here; inside a caller's transaction
                // the work stays pending until CommitTransaction.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception exc)
            {
                strErrMsg = exc.ToString();
                // Inside a caller's transaction nothing is undone here, so the caller must call
                // RollBackTransaction. ID may already hold the new identity if the failure came
                // after the insert.
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    if (dtrPosition != null)
                        dtrPosition.Close();
                    sqlComm.Dispose();
                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }

        }
        /// <summary>
        /// Rewrites an existing Journal row identified by ID. It first backs out the row's stored
        /// amounts from the client, job and WIP analysis balances, then writes the new values,
        /// copies the header fields to the rest of the batch and applies the new amounts. The
        /// back-out must come before the row is rewritten, because those statements read NetAmount
        /// and WIPDrID from the stored row.
        /// </summary>
        public bool UpdateData()
        {
            string strSQLSelect;
            // This local hides the field of the same name, so the PeriodNo property has no effect
            // on updates.
            int intPeriodNo = 0;
            SqlDataReader dtrPosition = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // The period is looked up from TranDate before any self-owned transaction exists.
                // Inside a caller's transaction it goes through the shared command; otherwise it
                // goes straight through Connection.
                intPeriodNo = boolInTran ? Functions.GetPeriodNo(sqlComm, dtTranDate) : Functions.GetPeriodNo(Connection, dtTranDate);

                if (!boolInTran)
                {
                    if (Connection.State == ConnectionState.Open)
                    {
                        Connection.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = Connection;
                    sqlComm.Transaction = sqlTran;
                }

                // These overloads are given the row ID and true rather than an amount. They run
                // while the WIP row still has its old ClientID, JobID and NetAmount.
                Functions.UpdateClientWIPBalance(sqlComm, intID, true);
                Functions.UpdateJobWIPBalance(sqlComm, intID, true);

                sqlComm.Parameters.Clear();
                // Backs out a stored positive amount from the Debit column of the stored analysis
                // code. For example, a stored NetAmount of 100 lowers Debit by 100, while a zero
                // or negative row matches nothing here.
                strSQLSelect = "UPDATE WIPANALYSIS SET WIPANALYSIS.Debit = WA.Debit - W.NetAmount ";
                strSQLSelect += "FROM WIPANALYSIS WA, WIP W WHERE W.WIPDrID = WA.ID AND W.ID = @ID ";
                strSQLSelect += "AND W.NetAmount > 0 ";
                sqlComm.CommandText = strSQLSelect;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();
                // Backs out a stored negative amount from Credit. For example, a stored NetAmount
                // of -40 gives Credit + (-40), so Credit drops by 40.
                strSQLSelect = "UPDATE WIPANALYSIS SET WIPANALYSIS.Credit = WA.Credit + W.NetAmount ";
                strSQLSelect += "FROM WIPANALYSIS WA, WIP W WHERE W.WIPDrID = WA.ID AND W.ID = @ID ";
                strSQLSelect += "AND W.NetAmount < 0 ";
                sqlComm.CommandText = strSQLSelect;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();
                strSQLSelect = "";
                // Rewrites the row's own fields. BatchID, TranType, YearFlag, CreatedBy and
                // CreatedOn are not in the SET list, so they keep their stored values.
                strSQLSelect += "UPDATE WIP SET TranDate = @TranDate, PeriodNo = @PeriodNo, ";
                strSQLSelect += "BatchNo = @BatchNo, StaffID = @StaffID, ";
                strSQLSelect += "PostDate = @PostDate, RefNo = @RefNo, CheckTotal = @CheckTotal,";
                strSQLSelect += "Narration = @Narration, ClientID = @ClientID, JobID = @JobID, ";
                strSQLSelect += "CostCentreID = @CostCentreID, WIPDrID = @WIPDrID, WIPCrID = @WIPCrID, ";
                strSQLSelect += "ActivityID = @ActivityID, NetAmount = @NetAmount, GrossAmount = @GrossAmount, ";
                strSQLSelect += "Balance = @Balance, Passed = @Passed, ";
                strSQLSelect += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                strSQLSelect += "WHERE ID = @ID ";

                sqlComm.CommandText = strSQLSelect;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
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
                sqlComm.Parameters.Add(new SqlParameter("@BatchNo", SqlDbType.VarChar));
                sqlComm.Parameters["@BatchNo"].Value = strBatchNo;
                sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                sqlComm.Parameters["@StaffID"].Value = intStaffID;
                sqlComm.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                if (dtPostDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@PostDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@PostDate"].Value = dtPostDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                sqlComm.Parameters["@CheckTotal"].Value = 0;
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = intClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = intJobID;
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters["@CostCentreID"].Value = intCostCentreID;
                sqlComm.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                sqlComm.Parameters["@WIPDrID"].Value = intWIPDrID;
                sqlComm.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                sqlComm.Parameters["@WIPCrID"].Value = intWIPCrID;
                sqlComm.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                sqlComm.Parameters["@ActivityID"].Value = intActivityID;
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = dblNetAmount;
                sqlComm.Parameters.Add(new SqlParameter("@Balance", SqlDbType.Float));
                sqlComm.Parameters["@Balance"].Value = dblBalance;
                sqlComm.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                sqlComm.Parameters["@Passed"].Value = "Yes";
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Today;

                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();
                // Copies the header fields (TranDate, PeriodNo, PostDate, RefNo, CheckTotal) to
                // every Journal row of the same batch, so a change made on one line shows on all
                // its siblings. This is the same statement UpdateHeaderInfo runs.
                strSQLSelect = "UPDATE WIP SET TranDate = @TranDate, PeriodNo = @PeriodNo, ";
                strSQLSelect += "PostDate = @PostDate, RefNo = @RefNo, CheckTotal = @CheckTotal ";
                strSQLSelect += "WHERE BatchID = @BatchID AND TranType = 'Journal'";
                sqlComm.CommandText = strSQLSelect;
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = intBatchID;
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
                sqlComm.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                if (dtPostDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@PostDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@PostDate"].Value = dtPostDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                sqlComm.Parameters["@CheckTotal"].Value = 0;

                sqlComm.ExecuteNonQuery();


                // Applies the new amounts exactly as InsertData does, against the possibly changed
                // client, job and debit analysis IDs.
                Functions.UpdateClientWIPBalance(sqlComm, intClientID, dblNetAmount);

                Functions.UpdateJobWIPBalance(sqlComm, intJobID, dblNetAmount);

                // Same sign split as InsertData: 75 passes (0, 75), and -30 passes (30, 0).
                if (dblNetAmount >= 0)
                {
                    Functions.UpdateWIPAnalBalance(sqlComm, intWIPDrID, 0, dblNetAmount);
                }
                else
                {
                    Functions.UpdateWIPAnalBalance(sqlComm, intWIPDrID, -1 * dblNetAmount, 0);
                }

                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception exc)
            {
                strErrMsg = exc.ToString();
                // As in InsertData, a caller-owned transaction is left for the caller to roll
                // back.
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    if (dtrPosition != null)
                        dtrPosition.Close();
                    sqlComm.Dispose();


                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }

        }
        /// <summary>
        /// Copies the header fields to every Journal row of BatchID without touching amounts or
        /// balances. Use it when only the batch header has changed.
        /// </summary>
        public bool UpdateHeaderInfo()
        {
            string strSQLSelect;
            int intPeriodNo = 0;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // The period comes from TranDate through Functions.GetPeriodNo, not from the
                // PeriodNo property.
                intPeriodNo = boolInTran ? Functions.GetPeriodNo(sqlComm, dtTranDate) : Functions.GetPeriodNo(Connection, dtTranDate);

                if (!boolInTran)
                {
                    if (Connection.State == ConnectionState.Open)
                    {
                        Connection.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = Connection;
                    sqlComm.Transaction = sqlTran;
                }

                sqlComm.Parameters.Clear();
                // Every Journal row in the batch gets the same TranDate, PeriodNo, PostDate and
                // RefNo, and CheckTotal is written as 0.
                strSQLSelect = "UPDATE WIP SET ";
                strSQLSelect += "TranDate = @TranDate, PeriodNo = @PeriodNo, PostDate = @PostDate, ";
                strSQLSelect += "RefNo = @RefNo, CheckTotal = @CheckTotal ";
                strSQLSelect += "WHERE BatchID = @BatchID  AND TranType = 'Journal'";

                sqlComm.CommandText = strSQLSelect;
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = intBatchID;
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
                sqlComm.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                if (dtPostDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@PostDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@PostDate"].Value = dtPostDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                sqlComm.Parameters["@CheckTotal"].Value = 0;

                sqlComm.ExecuteNonQuery();

                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception exc)
            {
                strErrMsg = exc.ToString();
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }

        }

        /// <summary>
        /// Builds a grid table of Journal rows joined to their client, job, cost centre, staff, WIP
        /// analysis, activity and creator names. It runs without a transaction, closes Connection
        /// when done, and returns null after a SqlException with ErrorMsg set.
        /// </summary>
        public DataTable FetchGridData(string DateFormat, string TransactionYear)
        {
            string strSQLSelect;
            double dblDebitAmount, dblCreditAmount;
            SqlDataReader dtrPosition = null;
            DataTable dtbStock = null;

            Cursor.Current = Cursors.WaitCursor;

            strSQLSelect = "SELECT W.ID, W.TranDate, W.TranType, W.TranSubType, W.BatchID, W.BatchNo, ";
            strSQLSelect += "W.StaffID, W.PostDate, W.RefNo, W.CheckTotal, W.Narration, W.ClientID, W.JobID, ";
            strSQLSelect += "W.WIPDrID, W.WIPCrID, W.ActivityID, W.NetAmount, W.Balance, W.AllocAmount, ";
            strSQLSelect += "NC.Name ClientName, C.Code ClientCode, C.ClientType, J.Name JobName, J.Code JobCode, ";
            strSQLSelect += "W.CostCentreID, CC.Code CostCentreCode, CC.Description CostCentreDesc, ";
            strSQLSelect += "S.Code StaffCode, S.Name StaffName, WD.Code WIPDrCode, WD.Description WIPDrDesc, ";
            strSQLSelect += "WC.Code WIPCrCode, A.Description ActivityDesc, A.Code ActivityCode, W.Passed, ";
            strSQLSelect += "SC.Name CreaterName, W.YearFlag ";
            strSQLSelect += "FROM WIP W ";
            strSQLSelect += "LEFT OUTER JOIN Client C ON W.ClientID = C.ID ";
            strSQLSelect += "LEFT OUTER JOIN Job J ON W.JobID = J.ID ";
            strSQLSelect += "LEFT OUTER JOIN CostCentre CC ON W.CostCentreID = CC.ID ";
            strSQLSelect += "LEFT OUTER JOIN Staff S ON W.StaffID = S.ID ";
            strSQLSelect += "LEFT OUTER JOIN WIPAnalysis WD ON W.WIPDrID = WD.ID ";
            strSQLSelect += "LEFT OUTER JOIN WIPAnalysis WC ON W.WIPCrID = WC.ID ";
            strSQLSelect += "LEFT OUTER JOIN Activity A ON W.ActivityID = A.ID ";
            strSQLSelect += "LEFT OUTER JOIN Name NC ON C.NameID = NC.ID ";
            strSQLSelect += "LEFT OUTER JOIN Staff SC ON W.CreatedBy = SC.ID ";
            strSQLSelect += "WHERE W.TranType = 'Journal' ";
            // A batch ID above zero narrows the result to that batch and ignores TransactionYear.
            if (intBatchID > 0)
                strSQLSelect += "AND BatchID = @BatchID ";
            else
            {
                // Without a batch, "Current Year Transactions" keeps YearFlag C and "Previous Year
                // Transactions" keeps L; any other text applies no year filter and returns Journal
                // rows of both years.
                if (TransactionYear == "Current Year Transactions")
                    strSQLSelect += "AND W.YearFlag = 'C' ";
                else if (TransactionYear == "Previous Year Transactions")
                    strSQLSelect += "AND W.YearFlag = 'L' ";
            }

            try
            {
                // A new command replaces the shared sqlComm, and it is not attached to sqlTran.
                sqlComm = new SqlCommand();
                dtbStock = new DataTable();
                sqlComm.Connection = Connection;
                sqlComm.CommandText = strSQLSelect;

                if (intBatchID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                    sqlComm.Parameters["@BatchID"].Value = BatchID;
                }

                // An already open connection is reused rather than reopened.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                dtrPosition = sqlComm.ExecuteReader();

                // The Rows.Add below fills these columns by position, so the order of columns here
                // and of values there must stay in step.
                dtbStock.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtbStock.Columns.Add("BatchID", System.Type.GetType("System.Int32"));
                dtbStock.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dtbStock.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("ClientName", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("JobCode", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("JobName", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("WIPCode", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("WIPDesc", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("ActivityCode", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("ActivityDesc", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("DebitAmount", System.Type.GetType("System.Double"));
                dtbStock.Columns.Add("CreditAmount", System.Type.GetType("System.Double"));
                dtbStock.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
                dtbStock.Columns.Add("Narration", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("PostDate", System.Type.GetType("System.DateTime"));
                dtbStock.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("CheckTotal", System.Type.GetType("System.Double"));
                dtbStock.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                dtbStock.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("CostCentreDesc", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("StaffID", System.Type.GetType("System.Int32"));
                dtbStock.Columns.Add("StaffCode", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("StaffName", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dtbStock.Columns.Add("JobID", System.Type.GetType("System.Int32"));
                dtbStock.Columns.Add("WIPID", System.Type.GetType("System.Int32"));
                dtbStock.Columns.Add("ActivityID", System.Type.GetType("System.Int32"));
                dtbStock.Columns.Add("YearFlag", System.Type.GetType("System.String"));
                dtbStock.Columns.Add("IsProspect", System.Type.GetType("System.String"));


                while (dtrPosition.Read())
                {
                    dblDebitAmount = 0;
                    dblCreditAmount = 0;
                    // Turns the signed NetAmount into two unsigned columns: -30 gives Debit 0 and
                    // Credit 30, 45 gives Debit 45 and Credit 0, and 0 leaves both at 0.
                    if (Convert.ToDouble(dtrPosition["NetAmount"]) < 0)
                        dblCreditAmount = -1 * Convert.ToDouble(dtrPosition["NetAmount"]);
                    else
                        dblDebitAmount = Convert.ToDouble(dtrPosition["NetAmount"]);

                    string IsProspect = "No";

                    // ClientType is compared after trimming, so a padded "Prospect" still counts;
                    // a row with no client gives an empty string and stays "No".
                    if (dtrPosition["CLIENTTYPE"].ToString().Trim() == "Prospect")
                        IsProspect = "Yes";


                    // The WIPCode, WIPDesc and WIPID columns are filled from the debit analysis
                    // code, and CreatedBy holds the creator's staff name from the CreatedBy join.
                    dtbStock.Rows.Add(new object[] {
                        Convert.ToInt32(dtrPosition["ID"]),
                        Convert.ToInt32(dtrPosition["BatchID"]),
                        Convert.ToDateTime(dtrPosition["TranDate"]),
                        Convert.ToString(dtrPosition["ClientCode"]),
                        Convert.ToString(dtrPosition["ClientName"]),
                        Convert.ToString(dtrPosition["JobCode"]),
                        Convert.ToString(dtrPosition["JobName"]),
				        Convert.ToString(dtrPosition["WIPDrCode"]),
                        Convert.ToString( dtrPosition["WIPDrDesc"]),
                        Convert.ToString( dtrPosition["ActivityCode"]),
                        Convert.ToString( dtrPosition["ActivityDesc"]),
                        dblDebitAmount,
                        dblCreditAmount,
                        Convert.ToDouble(dtrPosition["AllocAmount"]),
                        Convert.ToString(dtrPosition["Narration"]),
                        Convert.ToString(dtrPosition["CreaterName"]),
                        Convert.ToDateTime(dtrPosition["PostDate"]),
                        Convert.ToString(dtrPosition["RefNo"]),
                        Convert.ToDouble(dtrPosition["CheckTotal"]),
                        Convert.ToInt32(dtrPosition["CostCentreID"]),
                        Convert.ToString(dtrPosition["CostCentreCode"]),
                        Convert.ToString(dtrPosition["CostCentreDesc"]),
                        Convert.ToInt32(dtrPosition["StaffID"]),
                        Convert.ToString(dtrPosition["StaffCode"]),
                        Convert.ToString(dtrPosition["StaffName"]),
                        Convert.ToInt32(dtrPosition["ClientID"]),
                        Convert.ToInt32(dtrPosition["JobID"]),
                        Convert.ToInt32(dtrPosition["WIPDrID"]),
                        Convert.ToInt32(dtrPosition["ActivityID"]),
                        Convert.ToString(dtrPosition["YearFlag"]),
                        IsProspect
                    });
                }

                dtrPosition.Close();
                sqlComm.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;

                return dtbStock;
            }
            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                if (dtrPosition != null)
                    dtrPosition.Close();
                sqlComm.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally { }
        }
        /// <summary>
        /// Loads the row whose ID equals ID into this object's fields, on a fresh command outside
        /// any transaction. It returns false with "No Record Found" when there is no such row, or
        /// with the exception text after a SqlException.
        /// </summary>
        public bool FetchData()
        {
            string strSQLSelect;
            SqlDataReader dtrPosition = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = Connection;

                strSQLSelect = "SELECT W.ID, W.TranDate, W.TranType, W.TranSubType, W.BatchID, W.BatchNo, ";
                strSQLSelect += "W.StaffID, W.PostDate, W.RefNo, W.CheckTotal, W.Narration, W.ClientID, W.JobID, ";
                strSQLSelect += "W.WIPDrID, W.WIPCrID, W.ActivityID, W.NetAmount, W.Balance, W.Passed, ";
                strSQLSelect += "NC.Name As ClientName, C.Code As ClientCode, J.Name As JobName,  ";
                strSQLSelect += "J.Code As JobCode, W.CostCentreID, CC.Code CostCentreCode,   ";
                strSQLSelect += "CC.Description CostCentreDesc ";
                strSQLSelect += "FROM WIP W ";
                strSQLSelect += "LEFT OUTER JOIN Client C ON W.ClientID = C.ID ";
                strSQLSelect += "LEFT OUTER JOIN Job J ON W.JobID = J.ID ";
                strSQLSelect += "LEFT OUTER JOIN CostCentre CC ON W.CostCentreID = CC.ID ";
                strSQLSelect += "LEFT OUTER JOIN Name NC ON C.NameID = NC.ID ";
                strSQLSelect += "WHERE W.ID = @ID";
                sqlComm.CommandText = strSQLSelect;

                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                dtrPosition = sqlComm.ExecuteReader();

                // ID is the key, so at most one row is read.
                if (dtrPosition.Read())
                {
                    intID = Convert.ToInt32(dtrPosition["ID"]);
                    dtTranDate = Convert.ToDateTime(dtrPosition["TranDate"]);
                    strTranType = Convert.ToString(dtrPosition["TranType"]);
                    strTranSubType = Convert.ToString(dtrPosition["TranSubType"]);
                    intBatchID = Convert.ToInt32(dtrPosition["BatchID"]);
                    strBatchNo = Convert.ToString(dtrPosition["BatchNo"]);
                    intStaffID = Convert.ToInt32(dtrPosition["StaffID"]);
                    dtPostDate = Convert.ToDateTime(dtrPosition["PostDate"]);
                    strRefNo = Convert.ToString(dtrPosition["RefNo"]);
                    strNarration = Convert.ToString(dtrPosition["Narration"]);
                    intClientID = Convert.ToInt32(dtrPosition["ClientID"]);
                    strClientCode = Convert.ToString(dtrPosition["ClientCode"]);
                    intJobID = Convert.ToInt32(dtrPosition["JobID"]);
                    strJobCode = Convert.ToString(dtrPosition["JobCode"]);
                    intCostCentreID = Convert.ToInt32(dtrPosition["CostCentreID"]);
                    strCostCentreCode = Convert.ToString(dtrPosition["CostCentreCode"]);
                    intWIPCrID = Convert.ToInt32(dtrPosition["WIPCrID"]);
                    intWIPDrID = Convert.ToInt32(dtrPosition["WIPDrID"]);
                    intActivityID = Convert.ToInt32(dtrPosition["ActivityID"]);
                    dblNetAmount = Convert.ToDouble(dtrPosition["NetAmount"]);
                    dblBalance = Convert.ToDouble(dtrPosition["Balance"]);

                    dtrPosition.Close();
                    sqlComm.Dispose();
                    Connection.Close();
                    Cursor.Current = Cursors.Default;
                    return true;
                }
                else
                {
                    // With no matching row the fields keep their earlier values.
                    dtrPosition.Close();
                    sqlComm.Dispose();
                    Connection.Close();
                    ErrorMsg = "No Record Found";
                    Cursor.Current = Cursors.Default;
                    return false;
                }
            }

            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                sqlComm.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally { }
        }
        /// <summary>
        /// Deletes a batch's unallocated Journal lines and, before that, backs out their amounts
        /// from the client, job and debit WIP analysis balances. Lines with a nonzero AllocAmount
        /// are neither deleted nor backed out.
        /// </summary>
        public bool DeleteBatchData()
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // As with the other writes, a self-owned transaction is opened only when no caller
                // transaction is active.
                if (!boolInTran)
                {
                    sqlComm = new SqlCommand();
                    if (Connection.State == ConnectionState.Open)
                    {
                        Connection.Close();
                    }
                    Connection.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm.Connection = Connection;
                    sqlComm.Transaction = sqlTran;
                }

                string strSQLSelect;
                SqlDataReader dtrPosition = null;
                DataTable dtbTemp = null;

                // Sums the deletable lines per client, so each client balance gets one adjustment;
                // for example, lines of 60 and -20 for one client give a single change of -40.
                strSQLSelect = "Select Sum(NetAmount) NetAmount, ClientID  ";
                strSQLSelect += "FROM WIP WHERE BatchID = @BatchID ";
                strSQLSelect += "AND TranType = 'JOURNAL' AND AllocAmount = 0 ";
                strSQLSelect += "Group By ClientID ";

                sqlComm.CommandText = strSQLSelect;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = intBatchID;

                // Rows are copied into a DataTable and the reader is closed before any balance
                // update, because the same command and connection cannot run another statement
                // while this reader is open.
                dtrPosition = sqlComm.ExecuteReader();

                dtbTemp = new DataTable();
                dtbTemp.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dtbTemp.Columns.Add("NetAmount", System.Type.GetType("System.Decimal"));

                while (dtrPosition.Read())
                {
                    dtbTemp.Rows.Add(new object[] {
                        System.Convert.ToInt32(dtrPosition["ClientID"]),
                        System.Convert.ToDouble(dtrPosition["NetAmount"])});
                }
                dtrPosition.Close();

                if (dtbTemp.Rows.Count > 0)
                {
                    for (int intCntr = 0; intCntr <= dtbTemp.Rows.Count - 1; intCntr++)
                    {
                        // The summed amount is negated, so the client balance moves back by what
                        // the lines had added.
                        Functions.UpdateClientWIPBalance(sqlComm, System.Convert.ToInt32(dtbTemp.Rows[intCntr]["ClientID"]), -1 * System.Convert.ToDouble(dtbTemp.Rows[intCntr]["NetAmount"]));
                    }
                }

                dtbTemp.Dispose();



                // Same back-out as for clients, grouped by job.
                strSQLSelect = "Select Sum(NetAmount) NetAmount, JobID  ";
                strSQLSelect += "FROM WIP WHERE BatchID = @BatchID ";
                strSQLSelect += "AND TranType = 'JOURNAL' AND AllocAmount = 0 ";
                strSQLSelect += "Group By JobID ";

                sqlComm.CommandText = strSQLSelect;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = intBatchID;

                dtrPosition = sqlComm.ExecuteReader();

                dtbTemp = new DataTable();
                dtbTemp.Columns.Add("JobID", System.Type.GetType("System.Int32"));
                dtbTemp.Columns.Add("NetAmount", System.Type.GetType("System.Decimal"));

                while (dtrPosition.Read())
                {
                    dtbTemp.Rows.Add(new object[] {
                        System.Convert.ToInt32(dtrPosition["JobID"]),
                        System.Convert.ToDouble(dtrPosition["NetAmount"])});
                }
                dtrPosition.Close();

                if (dtbTemp.Rows.Count > 0)
                {
                    for (int intCntr = 0; intCntr <= dtbTemp.Rows.Count - 1; intCntr++)
                    {
                        Functions.UpdateJobWIPBalance(sqlComm, System.Convert.ToInt32(dtbTemp.Rows[intCntr]["JobID"]), -1 * System.Convert.ToDouble(dtbTemp.Rows[intCntr]["NetAmount"]));
                    }
                }

                dtbTemp.Dispose();



                // The analysis balance is backed out per line, not per sum, so that each line's
                // sign chooses its own side.
                strSQLSelect = "Select NetAmount, WIPDrID, WIPCrID ";
                strSQLSelect += "FROM WIP WHERE BatchID = @BatchID ";
                strSQLSelect += "AND TranType = 'JOURNAL' AND AllocAmount = 0 ";

                sqlComm.CommandText = strSQLSelect;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = intBatchID;

                dtrPosition = sqlComm.ExecuteReader();

                dtbTemp = new DataTable();
                dtbTemp.Columns.Add("WIPDrID", System.Type.GetType("System.Int32"));
                dtbTemp.Columns.Add("NetAmount", System.Type.GetType("System.Decimal"));

                while (dtrPosition.Read())
                {
                    dtbTemp.Rows.Add(new object[] {
                        System.Convert.ToInt32(dtrPosition["WIPDrID"]),
                        System.Convert.ToDouble(dtrPosition["NetAmount"])});
                }
                dtrPosition.Close();

                if (dtbTemp.Rows.Count > 0)
                {
                    for (int intCntr = 0; intCntr <= dtbTemp.Rows.Count - 1; intCntr++)
                    {
                        // Mirrors InsertData with the sign turned around: a line of 120, inserted
                        // as (0, 120), is backed out as (0, -120); a line of -50, inserted as (50,
                        // 0), is backed out as (-50, 0).
                        if (System.Convert.ToDouble(dtbTemp.Rows[intCntr]["NetAmount"]) >= 0)
                            Functions.UpdateWIPAnalBalance(sqlComm, System.Convert.ToInt32(dtbTemp.Rows[intCntr]["WIPDrID"]), 0
                                , -1 * System.Convert.ToDouble(dtbTemp.Rows[intCntr]["NetAmount"]));
                        else if (System.Convert.ToDouble(dtbTemp.Rows[intCntr]["NetAmount"]) < 0)
                            Functions.UpdateWIPAnalBalance(sqlComm, System.Convert.ToInt32(dtbTemp.Rows[intCntr]["WIPDrID"])
                                , System.Convert.ToDouble(dtbTemp.Rows[intCntr]["NetAmount"]), 0);
                    }
                }

                dtbTemp.Dispose();


                // Uses the same filter as the three reads above, so only the lines that were
                // backed out are removed.
                strSQLSelect = "DELETE FROM WIP WHERE BatchID = @BatchID AND TranType = 'JOURNAL' ";
                strSQLSelect += "AND ALLOCAMOUNT = 0";

                sqlComm.CommandText = strSQLSelect;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = intBatchID;
                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();

                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return true;
            }

            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }

        }
        /// <summary>
        /// Takes the WJ user lock for this batch and returns true only if it got the lock and the
        /// batch is not locked for allocation. If the lock cannot be inserted, ErrorMsg gets the
        /// lock's message followed by "this WIP Journal". If the batch is locked for allocation,
        /// the lock just taken is released again and the method returns false.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool boolReply;
                UserLock objLock = new UserLock();

                objLock.Connection = Connection;
                objLock.UserID = UserID;
                objLock.LockCode = "WJ";
                objLock.LockUNO = intBatchID;
                boolReply = objLock.Insertlock();
                if (boolReply == false)
                {
                    // The lock's message is joined directly to the suffix, so it reads as one
                    // sentence only if the lock's text ends to fit.
                    ErrorMsg = objLock.ErrorMsg + "this WIP Journal";
                    return boolReply;
                }

                // A true reply here means the batch is held for allocation, so the overall result
                // is inverted below.
                boolReply = objLock.IsWIPBatchLockedForAlloc("Journal", intBatchID);
                if (boolReply == true)
                {
                    objLock.LockCode = "WJ";
                    objLock.LockUNO = intBatchID;
                    // Gives back the lock taken above so a refused batch stays unlocked by this
                    // user.
                    objLock.Releaselock();
                    ErrorMsg = objLock.ErrorMsg;
                    return (!boolReply);
                }

                return (!boolReply);
            }
            catch (Exception exc)
            {
                ErrorMsg = exc.ToString();
                return false;
            }
        }
        /// <summary>
        /// Releases the WJ lock for BatchID and returns UserLock's reply, or false with ErrorMsg
        /// set if an exception is thrown.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool boolReply;
                UserLock objLock = new UserLock();

                objLock.Connection = Connection;
                objLock.UserID = UserID;
                objLock.LockCode = "WJ";
                objLock.LockUNO = intBatchID;
                boolReply = objLock.Releaselock();
                return boolReply;
            }
            catch (Exception exc)
            {
                ErrorMsg = exc.ToString();
                return false;
            }
        }
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }
        /// <summary>
        /// Maps to the staff ID written to the StaffID column.
        /// </summary>
        public int PostedByID
        {
            get { return intStaffID; }
            set { intStaffID = value; }
        }
        public string PostedByName
        {
            get { return strStaffName; }
            set { strStaffName = value; }
        }
        public DateTime PostDate
        {
            get { return dtPostDate; }
            set { dtPostDate = value; }
        }
        public string RefNo
        {
            get { return strRefNo; }
            set { strRefNo = value; }
        }
        public int BatchID
        {
            get { return intBatchID; }
            set { intBatchID = value; }
        }
        public string BatchNo
        {
            get { return strBatchNo; }
            set { strBatchNo = value; }
        }
        public DateTime TranDate
        {
            get { return dtTranDate; }
            set { dtTranDate = value; }
        }
        /// <summary>
        /// Write-only; the value is used by InsertData alone.
        /// </summary>
        public int PeriodNo
        {
            set { intPeriodNo = value; }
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
        public string ClientCode
        {
            get { return strClientCode; }
            set { strClientCode = value; }
        }
        public string ClientName
        {
            get { return strClientName; }
            set { strClientName = value; }
        }
        public int JobID
        {
            get { return intJobID; }
            set { intJobID = value; }
        }
        public string JobCode
        {
            get { return strJobCode; }
            set { strJobCode = value; }
        }
        public string JobName
        {
            get { return strJobName; }
            set { strJobName = value; }
        }
        public int CostCentreID
        {
            get { return intCostCentreID; }
            set { intCostCentreID = value; }
        }
        public string CostCentreCode
        {
            get { return strCostCentreCode; }
            set { strCostCentreCode = value; }
        }
        public string CostCentreDesc
        {
            get { return strCostCentreDesc; }
            set { strCostCentreDesc = value; }
        }
        /// <summary>
        /// The analysis code whose balance every write in this class adjusts.
        /// </summary>
        public int WIPDebitID
        {
            get { return intWIPDrID; }
            set { intWIPDrID = value; }
        }
        public int WIPCreditID
        {
            get { return intWIPCrID; }
            set { intWIPCrID = value; }
        }
        public int ActivityID
        {
            get { return intActivityID; }
            set { intActivityID = value; }
        }
        public double NetAmount
        {
            get { return dblNetAmount; }
            set { dblNetAmount = value; }
        }
        public string Narration
        {
            get { return strNarration; }
            set { strNarration = value; }
        }
        public double BatchTotal
        {
            get { return dblBatchTotal; }
            set { dblBatchTotal = value; }
        }
        public double Balance
        {
            get { return dblBalance; }
            set { dblBalance = value; }
        }
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }
        /// <summary>
        /// Must be set before any database call; every method here opens and closes it.
        /// </summary>
        public SqlConnection Connection
        {
            get { return sqlConn; }
            set { sqlConn = value; }
        }
        public string ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

    }
}

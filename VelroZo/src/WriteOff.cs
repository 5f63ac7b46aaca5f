/*
 * Persists a work-in-progress write-off to SQL Server and keeps related balances in step through
 * the Functions helpers. A write-off is made of a WIP header row, its per-entry allocation rows
 * and its WIPAllocation links. The insert, update and delete methods share one connection, one
 * command and one transaction, all held in fields. When a caller has opened a transaction with
 * BeginTransaction, they post into it and leave commit or rollback to the caller; otherwise each
 * opens, commits and closes its own. Update and delete first reverse the batch's balances and
 * allocation rows, so an edit is a full undo followed by a repost. Failures come back as a false
 * or null return with the exception text in ErrorMsg, and SetLock and ReleaseLock wrap UserLock
 * entries on the write-off and its client.
 */
using System; 
using System.Data; 
using System.Windows.Forms; 
using System.Data.SqlClient;

namespace VelroZo
{
    /// <summary>
    /// Data object for a WIP write-off transaction.
    /// </summary>
    public class WriteOff
    {//Class

        #region Constructor

        /// <summary>
        /// Define all variables needed for this class.
        /// </summary>
        public WriteOff()
        {//Constructor
            this.Initialize();
        }//Constructor

        /// <summary>
        /// Resets every field to its empty value. The transaction date becomes DateTime.MinValue,
        /// which Convert.ToDateTime returns for a null string; the insert, update and link methods
        /// treat that value as "no date" and send DBNull.
        /// </summary>
        private void Initialize()
        {
            this.intID = 0;
            this.intBatchID = 0;
            this.strRefNo = "";
            this.dblCheckTotal = 0;
            this.dtTranDate = System.Convert.ToDateTime((string)null);
            this.strTranType = "";
            this.intClientID = 0;
            this.strClientName = "";
            this.strClientCode = "";
            this.intJobID = 0;
            this.strJobCode = "";
            this.strJobName = "";
            this.dblTotAllocAmt = 0;
            this.strNarration = "";
            this.intWIPDebitID = 0;
            this.intWIPCreditID = 0;
            this.intCostCentreID = 0;
            // Connection starts null, so it must be assigned before any database method runs; each
            // of them reads sqlConn or its connection string first.
            this.sqlConn = null;
            // False means each write method manages its own transaction; only BeginTransaction
            // sets it true, and CommitTransaction or RollbackTransaction clear it.
            this.boolInTran = false;
            this.intUserID = 0;
            this.strErrMsg = "";
        }

        #endregion //Constructor

        #region Transaction 
        
        /// <summary>
        /// Starts a caller-owned transaction that later InsertData, InsertAllocData,
        /// InsertAllocReferenceData and UpdateData calls join instead of opening their own. An
        /// already open connection is closed and reopened first, so the transaction starts on a
        /// fresh session. On failure it returns false with the exception text in ErrorMsg, and
        /// boolInTran keeps its earlier value.
        /// </summary>
        public bool BeginTransaction() 
        {
            try
            {
                if ((sqlConn.State == System.Data.ConnectionState.Open))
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
            catch (Exception e1)
            {
                ErrorMsg = e1.ToString();
                return false;
            }
        }

        /// <summary>
        /// Commits the transaction started by BeginTransaction, disposes the shared command and
        /// closes the connection. If Commit throws, the later steps are skipped, boolInTran stays
        /// true and the exception text goes to ErrorMsg; nothing is returned, so ErrorMsg is the
        /// only sign of failure.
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
            catch (Exception e1)
            {
                ErrorMsg = e1.ToString();
            }
        }
        
        /// <summary>
        /// Mirrors CommitTransaction but rolls back instead; an exception again leaves boolInTran
        /// true and shows only in ErrorMsg.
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
            catch (Exception e1)
            {
                ErrorMsg = e1.ToString();
            }
        }
        #endregion //Transaction 

        #region Public

        /// <summary>
        /// Inserts the write-off header row into WIP, stores its new identity in ID, and posts the
        /// total to the debit analysis, client and job balances. The steps run in this order: look
        /// up the period number, open a transaction unless one is shared, take a batch number if
        /// none is set, insert, read back the identity, make the three balance calls, then commit
        /// only if this method owns the transaction. Any exception returns false with ErrorMsg set;
        /// in its own transaction it also rolls back.
        /// </summary>
        public bool InsertData()
        {//InsertData
            string strSQL;
            SqlDataReader sqlDR = null;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                int intPeriodNo = 0;
                // The period number is looked up on a short-lived second connection built from the
                // same connection string, before the shared command is set up, so this read takes
                // no part in the shared transaction.
                System.Data.SqlClient.SqlConnection sqlPeriodConn = new SqlConnection(this.sqlConn.ConnectionString);
                sqlPeriodConn.Open();
                intPeriodNo = Functions.GetPeriodNo(sqlPeriodConn, this.dtTranDate);
                sqlPeriodConn.Close();
                sqlPeriodConn.Dispose(); 
                // With no caller transaction, the shared connection is reset and a new transaction
                // and command are created here. With one active, the existing sqlComm and sqlTran
                // are reused as they stand.
                if (!boolInTran)
                {
                    if ((sqlConn.State == System.Data.ConnectionState.Open))
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                // A batch ID of 0 means none has been assigned, so the next number is taken from
                // the LastWriteOffBatchID counter through the open command. A non-zero value is
                // kept, which lets the allocation rows written later share this header's batch.
                if (this.intBatchID == 0)
                    this.intBatchID = Functions.GetMaxID(sqlComm, "LastWriteOffBatchID");   

                //-- Set the Insert query
                strSQL = "INSERT INTO WIP (TranDate, TranType, TranSubType, RefNo, BatchID, ";
                strSQL += "CheckTotal, ClientID, JobID, CostCentreID, WIPDrID, WIPCrID, NetAmount, ";
                strSQL += "GrossAmount, Narration, Passed, YearFlag, PeriodNo, CreatedBy, CreatedOn) ";
                strSQL += "Values (@TranDate, @TranType, @TranSubType, @RefNo, @BatchID, ";
                strSQL += "@CheckTotal, @ClientID, @JobID, @CostCentreID, @WIPDrID, @WIPCrID, @NetAmount, ";
                strSQL += "@GrossAmount, @Narration, @Passed, @YearFlag, @PeriodNo, @CreatedBy, @CreatedOn) ";
                // SELECT @@IDENTITY in the same batch returns the last identity value produced in
                // this session; ExecuteReader below reads it as the new row's ID.
                strSQL += "SELECT @@IDENTITY AS ID";
                sqlComm.CommandText = strSQL;

                //-- Transaction Date
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                // DateTime.MinValue, the value Initialize leaves, marks an unset date and is
                // stored as NULL.
                if (this.dtTranDate == System.Convert.ToDateTime((string)null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
                }
                
                //-- Transaction Type
                sqlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                // The header row is always typed Write-Off and the rows from InsertAllocData are
                // typed Write-Off Alloc. The grid, reversal and delete queries select on these two
                // exact strings.
                sqlComm.Parameters["@TranType"].Value = "Write-Off";
                
                //-- Transaction SubType
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                // TranSubType is always empty for write-offs; FetchAllocData reads this column
                // only to pick Accrued WIP bills and credit notes.
                sqlComm.Parameters["@TranSubType"].Value = "";
                
                //-- RefNo
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = this.strRefNo;

                //-- BatchID
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = this.intBatchID;
                
                //-- CheckTotal
                sqlComm.Parameters.Add(new SqlParameter("@CheckTotal", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@CheckTotal"].Value = this.dblCheckTotal;
                
                //-- ClientID
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = this.intClientID;

                //-- JobID
                sqlComm.Parameters.Add(new SqlParameter("@JobID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = this.intJobID;

                //-- CostCentreID
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@CostCentreID"].Value = this.intCostCentreID;
                
                //-- WIPDrID
                sqlComm.Parameters.Add(new SqlParameter("@WIPDrID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@WIPDrID"].Value = this.intWIPDebitID;
                
                //-- WIPCrID
                sqlComm.Parameters.Add(new SqlParameter("@WIPCrID", System.Data.SqlDbType.Int));
                // The header carries only the debit analysis. The credit side is recorded on each
                // allocation row, where WIPDrID is 0 instead.
                sqlComm.Parameters["@WIPCrID"].Value = 0;
                
                //-- NetAmount
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                // Net and gross amount both take TotalAllocatedAmt, the same figure posted to the
                // balances below and read back by FetchData.
                sqlComm.Parameters["@NetAmount"].Value = this.TotalAllocatedAmt;

                //-- GrossAmount
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = this.TotalAllocatedAmt;
                
                //-- Narration
                sqlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = this.strNarration;

                //-- Passed
                sqlComm.Parameters.Add(new SqlParameter("@Passed", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Passed"].Value = "Yes";

                //-- YearFlag
                sqlComm.Parameters.Add(new SqlParameter("@YearFlag", System.Data.SqlDbType.VarChar));
                // New headers are flagged C, which FetchGridData matches for Current Year
                // Transactions.
                sqlComm.Parameters["@YearFlag"].Value = "C";

                //-- PeriodNo
                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;
                
                //-- CreatedBy
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@CreatedBy"].Value = this.UserID; 
        
                //-- CreatedOn
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                // DateTime.Today holds only the date part, so the time of day of creation is not
                // recorded.
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
 
                // The reader is closed before the balance calls reuse sqlComm, since a connection
                // cannot run another command while a reader is open. If no row comes back, ID
                // keeps its earlier value.
                sqlDR = sqlComm.ExecuteReader();
                if (sqlDR.Read())
                    this.ID = System.Convert.ToInt32(sqlDR["ID"]);
                sqlDR.Close(); 

                // The debit analysis gets 0 and then the total, in that argument order, while
                // client and job get the total negated; for a total of 250, both the client call
                // and the job call receive -250. UpdateData repeats these three calls after its
                // reversal.
                Functions.UpdateWIPAnalBalance(sqlComm, this.intWIPDebitID, 0, this.TotalAllocatedAmt);
                Functions.UpdateClientWIPBalance(sqlComm, this.intClientID, -1 * this.TotalAllocatedAmt);
                Functions.UpdateJobWIPBalance(sqlComm, this.intJobID, -1 * this.TotalAllocatedAmt);

                // Only a transaction opened by this method is committed here; inside a caller
                // transaction the work stays pending until CommitTransaction.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception e1)
            {
                strErrMsg = e1.ToString();
                // Rollback and cleanup happen only for a transaction this method owns. Inside a
                // caller transaction the shared transaction is left open for the caller to roll
                // back.
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    if (sqlDR != null)
                        sqlDR.Close();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;
                return false;
            }
        }//InsertData

        /// <summary>
        /// Adds one Write-Off Alloc row to WIP that credits WriteOffAmt to the analysis WIPAnalID,
        /// then posts that amount to the analysis balance. It uses intBatchID as InsertData does,
        /// so rows written after the header share its batch; if the batch is still 0, a new one is
        /// taken here. It follows the same own-or-shared transaction rule as InsertData.
        /// </summary>
        public bool InsertAllocData(int WIPAnalID, double WriteOffAmt)
        {//InsertAllocData
            try
            {
                string strSQL;
               
                int intPeriodNo = 0;
                System.Data.SqlClient.SqlConnection sqlPeriodConn = new SqlConnection(this.sqlConn.ConnectionString);
                sqlPeriodConn.Open();
                intPeriodNo = Functions.GetPeriodNo(sqlPeriodConn, this.dtTranDate);
                sqlPeriodConn.Close();
                sqlPeriodConn.Dispose();

                if (!boolInTran)
                {
                    if ((this.Connection.State == System.Data.ConnectionState.Open))
                    {
                        this.Connection.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                if (this.intBatchID == 0)
                    this.intBatchID = Functions.GetMaxID(sqlComm, "LastWriteOffBatchID");

                //-- Set the Insert query
                strSQL = "INSERT INTO WIP (TranDate, TranType, TranSubType, RefNo, BatchID, ";
                strSQL += "CheckTotal, ClientID, JobID, CostCentreID, WIPDrID, WIPCrID, NetAmount, ";
                // Unlike the header insert, this column list has no YearFlag and no identity
                // read-back, so the new row's ID is not kept.
                strSQL += "GrossAmount, Narration, Passed, PeriodNo, CreatedBy, CreatedOn) ";
                strSQL += "Values (@TranDate, @TranType, @TranSubType, @RefNo, @BatchID, ";
                strSQL += "@CheckTotal, @ClientID, @JobID, @CostCentreID, @WIPDrID, @WIPCrID, @NetAmount, ";
                strSQL += "@GrossAmount, @Narration, @Passed, @PeriodNo, @CreatedBy, @CreatedOn) ";
                // Clearing first matters when sqlComm is shared: an earlier call in the same
                // transaction leaves its parameters on the command, and re-adding the same names
                // would clash.
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;

                //-- Transaction Date
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                if (this.dtTranDate == System.Convert.ToDateTime((string)null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
                }
                
                //-- Transaction Type
                sqlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                // Every alloc row carries this exact type, which ReverseBlances sums by and
                // deletes by.
                sqlComm.Parameters["@TranType"].Value = "Write-Off Alloc";
                
                //-- Transaction SubType
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@TranSubType"].Value = "";
                
                //-- RefNo
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = this.strRefNo;

                //-- BatchID
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = this.intBatchID;
                
                //-- CheckTotal
                sqlComm.Parameters.Add(new SqlParameter("@CheckTotal", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@CheckTotal"].Value = this.dblCheckTotal;
                
                //-- ClientID
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = this.intClientID;

                //-- JobID
                sqlComm.Parameters.Add(new SqlParameter("@JobID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = this.intJobID;

                //-- CostCentreID
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@CostCentreID"].Value = this.intCostCentreID;
                
                //-- WIPDrID
                sqlComm.Parameters.Add(new SqlParameter("@WIPDrID", System.Data.SqlDbType.Int));
                // Debit is 0 and credit is the chosen analysis, the mirror of the header row;
                // ReverseBlances later groups these rows by WIPCrID.
                sqlComm.Parameters["@WIPDrID"].Value = 0;
                
                //-- WIPCrID
                sqlComm.Parameters.Add(new SqlParameter("@WIPCrID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@WIPCrID"].Value = WIPAnalID;
                
                //-- NetAmount
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = WriteOffAmt;

                //-- GrossAmount
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = WriteOffAmt;
                
                //-- Narration
                sqlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = this.strNarration;

                //-- Passed
                sqlComm.Parameters.Add(new SqlParameter("@Passed", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Passed"].Value = "Yes";

                //-- PeriodNo
                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                //-- CreatedBy
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@CreatedBy"].Value = this.UserID; 
        
                //-- CreatedOn
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
 
                // ExecuteNonQuery returns no identity here, so nothing records which WIP row this
                // call created.
                sqlComm.ExecuteNonQuery();
                
                // Parameters are cleared so the balance helper starts from an empty collection on
                // the shared command.
                sqlComm.Parameters.Clear();
                // The amount goes in the first amount position and 0 in the second, the reverse of
                // the header's debit posting. ReverseBlances undoes it by passing the summed
                // amount negated in the same position: two calls with 40 and 60 against analysis
                // 12 are later reversed as one call with -100.
                Functions.UpdateWIPAnalBalance(sqlComm, WIPAnalID, WriteOffAmt, 0);

                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception e1)
            {
                strErrMsg = e1.ToString();
                // Unlike InsertData, Rollback is skipped when sqlTran is null or already finished
                // (its Connection is null). A failure before this method began its transaction
                // therefore does not act on a missing or ended one.
                if (!boolInTran && sqlTran != null && sqlTran.Connection != null)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }
                return false;
            }
        }//InsertAllocData

        /// <summary>
        /// Writes a WIPAllocation row that links one WIP entry, given by its ID, type and date, to
        /// this write-off, then adds WriteOffAmt to that entry's allocated amount through
        /// UpdateWIPAllocAmount. The link's AdjID is this.ID, so ID must already hold the
        /// write-off's row ID, as set by InsertData or FetchData; with ID 0 the link names no
        /// write-off. It needs no period number and takes no batch number.
        /// </summary>
        public bool InsertAllocReferenceData(int WIPRecID, string WIPRecType, System.DateTime WIPRecDate, double WriteOffAmt)
        {//InsertAllocReferenceData
            try
            {
                if (!boolInTran)
                {
                    if ((this.Connection.State == System.Data.ConnectionState.Open))
                    {
                        this.Connection.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                string strSQL = "INSERT INTO WIPAllocation (WIPID, WIPTranType, WIPTranDate, ";
                strSQL += "AdjID, AdjTranType, AdjTranDate, Amount, CreatedBy, CreatedOn) ";
                strSQL += "VALUES (@WIPID, @WIPTranType,  @WIPTranDate, @AdjID, ";
                strSQL += "@AdjTranType, @AdjTranDate, @Amount, @CreatedBy, @CreatedOn) ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;

                //-- WIPRecordID
                sqlComm.Parameters.Add(new SqlParameter("@WIPID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@WIPID"].Value = WIPRecID;
                
                //-- WIPRecordType
                sqlComm.Parameters.Add(new SqlParameter("@WIPTranType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@WIPTranType"].Value = WIPRecType;
                
                //-- WIPRecordDate
                sqlComm.Parameters.Add(new SqlParameter("@WIPTranDate", System.Data.SqlDbType.DateTime));
                // The entry's date uses the same MinValue marker as the write-off date and is
                // stored as NULL when unset.
                if (WIPRecDate == System.Convert.ToDateTime((string)null))
                    sqlComm.Parameters["@WIPTranDate"].Value = System.DBNull.Value;
                else 
                    sqlComm.Parameters["@WIPTranDate"].Value = WIPRecDate;

                //-- AdjID
                sqlComm.Parameters.Add(new SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = this.ID;
                
                //-- AdjTranType
                sqlComm.Parameters.Add(new SqlParameter("@AdjTranType", System.Data.SqlDbType.VarChar));
                // ReverseBlances deletes links by AdjID and this exact type, so the two must stay
                // the same.
                sqlComm.Parameters["@AdjTranType"].Value = "Write-Off";

                //-- AdjTranDate
                sqlComm.Parameters.Add(new SqlParameter("@AdjTranDate", System.Data.SqlDbType.DateTime));
                if (this.dtTranDate == System.Convert.ToDateTime((string)null))
                    sqlComm.Parameters["@AdjTranDate"].Value = System.DBNull.Value;
                else 
                    sqlComm.Parameters["@AdjTranDate"].Value = this.dtTranDate; 

                //-- Amount
                sqlComm.Parameters.Add(new SqlParameter("@Amount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@Amount"].Value = WriteOffAmt;

                //-- CreatedBy
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@CreatedBy"].Value = this.UserID; 
        
                //-- CreatedOn
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
 
                sqlComm.ExecuteNonQuery();

                // This raises the allocated amount on the linked entry; FetchAllocData later reads
                // it as AllocAmount to work out what is still unallocated.
                Functions.UpdateWIPAllocAmount(sqlComm, WIPRecID, WriteOffAmt);

                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception e1)
            {
                strErrMsg = e1.ToString();
                if (!boolInTran && sqlTran != null && sqlTran.Connection != null)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }
                return false;
            }
        }//InsertAllocReferenceData

        /// <summary>
        /// Rewrites the existing header row identified by ID and reposts its balances.
        /// ReverseBlances first reverses the old balances and deletes the batch's alloc rows and
        /// this write-off's links. The header is then updated, and the same three balance calls as
        /// InsertData are applied. Afterward the batch has no Write-Off Alloc rows and no
        /// WIPAllocation links for this ID until InsertAllocData and InsertAllocReferenceData are
        /// called again.
        /// </summary>
        public bool UpdateData()
        {//UpdateData
            Cursor.Current = Cursors.WaitCursor;
            string strSQL;
            int intPeriodNo = 0;
            // The period lookup runs before the try block, so an exception from it propagates to
            // the caller instead of becoming a false return.
            System.Data.SqlClient.SqlConnection sqlPeriodConn = new SqlConnection(this.Connection.ConnectionString);
            sqlPeriodConn.Open();
            intPeriodNo = Functions.GetPeriodNo(sqlPeriodConn, this.dtTranDate);
            sqlPeriodConn.Close();
            sqlPeriodConn.Dispose();

            try
            {
                if (!boolInTran)
                {
                    if ((this.Connection.State == System.Data.ConnectionState.Open))
                    {
                        this.Connection.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }

                // A failed reversal has already put the exception text in ErrorMsg. This branch
                // only rolls back when the transaction is owned here, and returns false before the
                // header is touched.
                if (!ReverseBlances())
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

                // ReverseBlances left its own query and parameters on the shared command, so they
                // are cleared before the UPDATE is built.
                sqlComm.Parameters.Clear();

                //-- Set the Update query
                strSQL = "UPDATE WIP SET PeriodNo=@PeriodNo, TranDate = @TranDate, TranType = @TranType,";
                strSQL += "RefNo = @RefNo, CheckTotal = @CheckTotal, ClientID = @ClientID, ";
                strSQL += "JobID = @JobID, CostCentreID = @CostCentreID, WIPDrID = @WIPDrID, ";
                strSQL += "WIPCrID = @WIPCrID, NetAmount = @NetAmount, GrossAmount = @GrossAmount, ";
                strSQL += "Narration = @Narration,  LastChangedBy = @LastChangedBy, ";
                strSQL += "LastChangedOn = @LastChangedOn WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;

                //-- ID
                sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.intID;

                //-- PeriodNo
                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;

                //-- Transaction Date
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                if (this.dtTranDate == System.Convert.ToDateTime((string)null))
                {
                    sqlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = this.dtTranDate;
                }
                
                //-- Transaction Type
                sqlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@TranType"].Value = "Write-Off";
                
                //-- RefNo
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = this.strRefNo;

                //-- CheckTotal
                sqlComm.Parameters.Add(new SqlParameter("@CheckTotal", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@CheckTotal"].Value = this.dblCheckTotal;
                
                //-- ClientID
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = this.intClientID;

                //-- JobID
                sqlComm.Parameters.Add(new SqlParameter("@JobID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = this.intJobID;

                //-- CostCentreID
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@costCentreID"].Value = this.intCostCentreID;
                
                //-- WIPDrID
                sqlComm.Parameters.Add(new SqlParameter("@WIPDrID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@WIPDrID"].Value = this.intWIPDebitID;
                
                //-- WIPCrID
                sqlComm.Parameters.Add(new SqlParameter("@WIPCrID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@WIPCrID"].Value = 0;
                
                //-- NetAmount
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = this.TotalAllocatedAmt;

                //-- GrossAmount
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = this.TotalAllocatedAmt;
                
                //-- Narration
                sqlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = this.strNarration;

                //-- LastChangedBy
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = this.UserID;

                //-- LastChangedOn
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
 
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // After the reversal, these calls post the current TotalAllocatedAmt exactly as
                // InsertData does, so the edited total is what ends up posted.
                Functions.UpdateWIPAnalBalance(sqlComm, this.intWIPDebitID, 0, this.TotalAllocatedAmt);
                Functions.UpdateClientWIPBalance(sqlComm, this.intClientID, -1 * this.TotalAllocatedAmt);
                Functions.UpdateJobWIPBalance(sqlComm, this.intJobID, -1 * this.TotalAllocatedAmt);
                
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }

                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception e1)
            {
                strErrMsg = e1.ToString();
                if (!boolInTran)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }
                
                Cursor.Current = Cursors.Default;
                return false;
            }
        }//UpdateData

        /// <summary>
        /// Works on sqlComm inside the caller's transaction and never commits or rolls back itself.
        /// It undoes what the write-off posted, then removes its allocation rows and links. First
        /// the balance helpers run. Then the batch's Write-Off Alloc rows are summed per credit
        /// analysis, and each sum is posted back negated. Next the allocated amounts on linked
        /// entries are reversed. Finally the alloc rows and WIPAllocation links are deleted. Any
        /// exception returns false with ErrorMsg set, leaving rollback to the caller.
        /// </summary>
        private bool ReverseBlances()
        {//ReverseBlances
            try
            {
                int intClientID = this.ID;
                Functions.UpdateClientWIPBalance(sqlComm, intClientID, false);
                int intJobID = this.ID;
                Functions.UpdateJobWIPBalance(sqlComm, intJobID, false);
                int intWriteOffID = this.ID;
                Functions.UpdateWIPAnalBalance(sqlComm, intWriteOffID, true);

                string strSQL;
                //-- Commence reading the records for this Batch
                //-- To update the appropriate balances
                SqlDataReader sqlDR = null;
                System.Data.DataTable Table = null;
                // Summing in SQL gives one row per credit analysis. For batch rows of 50 and 30 on
                // analysis 12 and 20 on analysis 15, the result is 80 for 12 and 20 for 15.
                strSQL = "SELECT Sum(NetAmount) NetAmount, WIPCrID ";
                strSQL += "FROM WIP WHERE BatchID = @BatchID AND ";
                strSQL += "TranType = 'Write-Off Alloc' ";
                strSQL += "Group By WIPCrID ";

                sqlComm.CommandText = strSQL; 
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = this.intBatchID;
                sqlDR = sqlComm.ExecuteReader();
                // The rows are copied into a DataTable and the reader is closed before any balance
                // call, because those calls reuse sqlComm on the same connection, which cannot run
                // a command while a reader is open.
                Table = new System.Data.DataTable();
                Table.Columns.Add("WIPCrID", System.Type.GetType("System.Int32"));
                Table.Columns.Add("NetAmount", System.Type.GetType("System.Decimal"));

                while (sqlDR.Read())
                {//While reader
                    Table.Rows.Add(new Object[] { System.Convert.ToInt32(sqlDR["WIPCrID"]),
                                                  System.Convert.ToDouble(sqlDR["NetAmount"])});
                }//While reader
                sqlDR.Close();

                // With no alloc rows in the batch the loop is skipped, and only the helper calls
                // and deletes run.
                if (Table.Rows.Count > 0)
                {
                    for (int intCounter = 0; intCounter < Table.Rows.Count; intCounter++)
                    {
                        // Each sum is passed negated in the position InsertAllocData used, so in
                        // the example above analysis 12 receives -80 and analysis 15 receives -20.
                        Functions.UpdateWIPAnalBalance(sqlComm, System.Convert.ToInt32(Table.Rows[intCounter]["WIPCrID"]),
                            -1 * System.Convert.ToDouble(Table.Rows[intCounter]["NetAmount"]), 0);
                    }
                }
                Table.Dispose();

                // This runs while this write-off's WIPAllocation links still exist; the delete of
                // those links follows below.
                Functions.UpdateWIPAllocAmount(sqlComm, this.intID, true);

                // Clearing drops the @BatchID of the grouping query, and anything the helper call
                // left, before the same name is added again.
                sqlComm.Parameters.Clear();
                //-- Delete The Record for this Batch
                strSQL = "DELETE FROM WIP WHERE BatchID = @BatchID  ";
                strSQL += "AND TranType = 'Write-Off Alloc' ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = this.intBatchID;
                sqlComm.ExecuteNonQuery();

                // Links are removed by AdjID equal to intID and type Write-Off, matching what
                // InsertAllocReferenceData wrote. The header row itself is not deleted here;
                // DeleteData removes it afterward.
                strSQL = "DELETE FROM WIPAllocation WHERE AdjID = @ID AND ADJTRANTYPE='Write-Off' ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.intID;
                sqlComm.ExecuteNonQuery();

                return true;
            }
            catch (Exception e1)
            {
                strErrMsg = e1.ToString();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }//ReverseBlances

        /// <summary>
        /// Builds a grid table of write-off header rows, joined with client name and code, job name
        /// and code, debit and credit analysis codes and the creator's staff name. It replaces the
        /// shared sqlComm field and closes the connection when done, which would end any
        /// transaction begun with BeginTransaction. It returns null, with ErrorMsg set, on a
        /// SqlException.
        /// </summary>
        public System.Data.DataTable FetchGridData(string TransactionYear)
        { //--FetchGridData
            string strSQL;
            SqlDataReader sqlDR = null;
            System.Data.DataTable Table = null;

            Cursor.Current = Cursors.WaitCursor;

            //-- Build the SQL String for the
            //-- list of write-offs
            strSQL = "SELECT W.ID, W.JournalID, W.BatchID, W.TranDate, W.TranType, W.PostDate, ";
            strSQL += "W.RefNo, W.CheckTotal, W.Narration, W.ClientID, W.JobID, W.WIPDrID, ";
            strSQL += "W.WIPCrID, W.NetAmount, CN.Name ClientName, C.Code ClientCode, ";
            strSQL += "J.Name JobName, J.Code JobCode, WD.Code WIPDrCode, WC.Code WIPCrCode, ";
            strSQL += "SC.Name CreaterName, W.YearFlag ";
            strSQL += "FROM WIP W ";
            strSQL += "LEFT OUTER JOIN Client C ON W.ClientID = C.ID ";
            // The inner join to Name comes after the left join to Client, so a row whose client
            // has no matching Client and Name records is dropped from the result.
            strSQL += "INNER JOIN Name CN ON C.NameID = CN.ID ";
            strSQL += "LEFT OUTER JOIN Job J ON W.JobID = J.ID ";
            strSQL += "LEFT OUTER JOIN WIPAnalysis WD ON W.WIPDrID = WD.ID ";
            strSQL += "LEFT OUTER JOIN WIPAnalysis WC ON W.WIPCrID = WC.ID ";
            strSQL += "LEFT OUTER JOIN Staff SC ON W.CreatedBy = SC.ID ";
            strSQL += "WHERE W.TranType = 'Write-Off' ";

            // Only these two exact strings add a year filter; any other value, including null,
            // returns write-offs of every year.
            if (TransactionYear == "Current Year Transactions")
                strSQL += "AND W.YearFlag = 'C' ";
            else if (TransactionYear == "Previous Year Transactions")
                strSQL += "AND W.YearFlag = 'L' ";

            try
            {
                sqlComm = new SqlCommand();
                Table = new System.Data.DataTable();
                sqlComm.Connection = this.Connection;
                sqlComm.CommandText = strSQL;
                // The command may run up to 300 seconds before timing out.
                sqlComm.CommandTimeout = 300;
                if (this.Connection.State == System.Data.ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                sqlDR = sqlComm.ExecuteReader();
                Table.Columns.Add("ID", System.Type.GetType("System.Int32"));
                Table.Columns.Add("BatchID", System.Type.GetType("System.Int32"));
                Table.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                Table.Columns.Add("RefNo", System.Type.GetType("System.String"));
                // Narration is exposed under the column name Notes, and the creator's staff name
                // under CreatedBy, not under the query aliases.
                Table.Columns.Add("Notes", System.Type.GetType("System.String"));
                Table.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                Table.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                Table.Columns.Add("ClientName", System.Type.GetType("System.String"));
                Table.Columns.Add("JobCode", System.Type.GetType("System.String"));
                Table.Columns.Add("JobName", System.Type.GetType("System.String"));
                Table.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                Table.Columns.Add("JournalID", System.Type.GetType("System.Int32"));
                Table.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                Table.Columns.Add("YearFlag", System.Type.GetType("System.String"));

                int intJnlID = 0;
                while (sqlDR.Read())
                {
                    intJnlID = 0;
                    // A null JournalID is shown as 0.
                    if (sqlDR["JournalID"] != System.DBNull.Value)
                    {
                        intJnlID = System.Convert.ToInt32(sqlDR["JournalID"].ToString());
                    }
                    
                    Table.Rows.Add(new Object[] {System.Convert.ToInt32(sqlDR["ID"]), 
                                                  System.Convert.ToInt32(sqlDR["BatchID"]),
                                                  sqlDR["TranDate"], 
                                                  System.Convert.ToString(sqlDR["RefNo"]),
                                                  System.Convert.ToString(sqlDR["Narration"]),
                                                  System.Convert.ToInt32(sqlDR["ClientID"]),
                                                  System.Convert.ToString(sqlDR["ClientCode"]), 
                                                  System.Convert.ToString(sqlDR["ClientName"]),
                                                  System.Convert.ToString(sqlDR["JobCode"]), 
                                                  System.Convert.ToString(sqlDR["JobName"]),
                                                  System.Convert.ToDouble(sqlDR["NetAmount"]), 
                                                  intJnlID,
                                                  System.Convert.ToString(sqlDR["CreaterName"]),
                                                  System.Convert.ToString(sqlDR["YearFlag"])});
                }
                sqlDR.Close();
                sqlComm.Dispose();
                // The connection is closed after reading, even if it was already open when the
                // method started.
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return Table;
            }
            catch (System.Data.SqlClient.SqlException SQLex)
            {
                // Only SqlException is caught here; any other exception propagates to the caller.
                ErrorMsg = SQLex.ToString();
                if (sqlDR != null)
                    sqlDR.Close();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
        } //--FetchGridData

        /// <summary>
        /// Lists the WIP entries for this write-off's client and job that can take an allocation,
        /// with how much of each is still free and how much this write-off already holds. Eligible
        /// entries are Time, Expense and Journal rows marked Passed, and Bill or Sales Credit Note
        /// rows of subtype Accrued WIP. ClientID, JobID and ID must be set first; ID decides which
        /// write-off's links count as its own.
        /// </summary>
        public System.Data.DataTable FetchAllocData()
        { //--FetchAllocData
            string strSQL;
            SqlDataReader sqlDR = null;
            System.Data.DataTable Table = null;
            double dblAmount = 0;
            double dblAllocAmt = 0;
            double dblPrevAllocAmt = 0;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;

                //-- Build the SQL String to read the WIP entries open for allocation
                strSQL = "SELECT W.ID, W.TranDate, W.TranType, W.StaffID, W.ClientID, ";
                strSQL += "W.JobID, W.WIPDrID, W.NetAmount, ";
                strSQL += "S.Name StaffName, S.Code StaffCode, WD.Code WIPDrCode, ";
                strSQL += "WD.Description WIPDrDesc, ";
                strSQL += "W.AllocAmount, WA.Amount PreviousAmt ";
                strSQL += "FROM WIP W ";
                strSQL += "LEFT OUTER JOIN Staff S ON W.StaffID = S.ID ";
                strSQL += "LEFT OUTER JOIN WIPAnalysis WD ON W.WIPDrID = WD.ID ";
                // The join brings in only this write-off's link for each entry, as PreviousAmt;
                // with ID 0 it matches links whose AdjID is 0.
                strSQL += "LEFT OUTER JOIN WIPAllocation WA ON (W.ID = WA.WIPID AND WA.AdjID = @AdjID) ";

                strSQL += "WHERE ((W.TranType IN ('Time', 'Expense', 'Journal') AND Passed = 'Yes' ) ";
                strSQL += " or (W.TranType IN ('Bill', 'Sales Credit Note') AND TranSubType = 'Accrued WIP')) ";
                // Under SQL null logic, an entry whose NetAmount equals its AllocAmount is
                // excluded unless this write-off holds a non-zero link on it. With no link,
                // WA.Amount is null, the test is unknown and the row drops out. Entries not fully
                // allocated always pass this test.
                strSQL += "AND NOT (W.NetAmount = W.AllocAmount AND WA.Amount = 0) ";
                strSQL += "AND W.ClientID = @ClientID AND W.JobID = @JobID ";

                // The command is rebuilt here with the final SQL and connection, replacing the one
                // created above.
                sqlComm = new SqlCommand(strSQL, this.Connection);

                sqlComm.Parameters.Add(new SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = this.intID;

                sqlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = this.intClientID;

                sqlComm.Parameters.Add(new SqlParameter("@JobID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = this.intJobID;

                if (this.Connection.State == System.Data.ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                sqlDR = sqlComm.ExecuteReader();

                Table = new System.Data.DataTable();
                Table.Columns.Add("ID", System.Type.GetType("System.Int64"));
                Table.Columns.Add("TRANDATE", System.Type.GetType("System.DateTime"));
                Table.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
                Table.Columns.Add("CLIENTID", System.Type.GetType("System.Int64"));
                Table.Columns.Add("JOBID", System.Type.GetType("System.Int64"));
                Table.Columns.Add("STAFFID", System.Type.GetType("System.Int64"));
                Table.Columns.Add("STAFFCODE", System.Type.GetType("System.String"));
                Table.Columns.Add("STAFFDESCRIPTION", System.Type.GetType("System.String"));
                Table.Columns.Add("WIPID", System.Type.GetType("System.Int64"));
                Table.Columns.Add("WIPCODE", System.Type.GetType("System.String"));
                Table.Columns.Add("DESCRIPTION", System.Type.GetType("System.String"));
                Table.Columns.Add("AMOUNT", System.Type.GetType("System.Double"));
                Table.Columns.Add("UNALLOC", System.Type.GetType("System.Double"));
                Table.Columns.Add("PREVALLOC", System.Type.GetType("System.Double"));
                Table.Columns.Add("ALLOC", System.Type.GetType("System.Double"));

                while (sqlDR.Read())
                {
                    dblAmount = System.Convert.ToDouble(sqlDR["NetAmount"]);
                    dblAllocAmt = System.Convert.ToDouble(sqlDR["AllocAmount"]);
                    // No link for this write-off yields a null PreviousAmt, which is treated as 0.
                    if (sqlDR["PreviousAmt"] == System.DBNull.Value)
                        dblPrevAllocAmt = 0;
                    else
                        dblPrevAllocAmt = System.Convert.ToDouble(sqlDR["PreviousAmt"]);

                    // Take NetAmount 500, AllocAmount 300 and PreviousAmt 100. They give AMOUNT
                    // 500 and UNALLOC 200. PREVALLOC is 200, the part of AllocAmount not held by
                    // this write-off. ALLOC is 100, this write-off's own share.
                    Table.Rows.Add(new Object[] {System.Convert.ToInt32(sqlDR["ID"]), 
                                        System.Convert.ToDateTime(sqlDR["TranDate"]), 
                                        System.Convert.ToString(sqlDR["TranType"]),
                                        System.Convert.ToInt32(sqlDR["ClientID"]),
                                        System.Convert.ToInt32(sqlDR["JobID"]), 
                                        System.Convert.ToInt32(sqlDR["StaffID"]),
                                        System.Convert.ToString(sqlDR["StaffCode"]), 
                                        System.Convert.ToString(sqlDR["StaffName"]),
                                        System.Convert.ToInt32(sqlDR["WIPDrID"]), 
                                        System.Convert.ToString(sqlDR["WIPDrCode"]),
                                        System.Convert.ToString(sqlDR["WIPDrDesc"]), 
                                        dblAmount,
                                        dblAmount - dblAllocAmt, 
                                        dblAllocAmt - dblPrevAllocAmt, 
                                        dblPrevAllocAmt});
                    
                }
                sqlDR.Close();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return Table;
            }
            catch (SqlException SQLex)
            {
                ErrorMsg = SQLex.ToString();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
        } //--FetchAllocData

        /// <summary>
        /// Loads the header row whose ID is in intID into the fields, including client and job
        /// names and codes, with the stored net amount going into TotalAllocatedAmt. It returns
        /// false with ErrorMsg "No Record Found" when no row matches, and false with the exception
        /// text on a SqlException. TranType is selected but not assigned, so strTranType keeps its
        /// earlier value.
        /// </summary>
        public bool FetchData()
        {//FetchData
            string strSQL;
            SqlDataReader sqlDR = null;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;

                //-- Build the SQL String to read the write-off from the WIP table 
                strSQL = "SELECT W.ID, W.BatchID, W.TranDate, W.TranType, W.PostDate, W.RefNo, W.CheckTotal, ";
                strSQL += "W.Narration, W.ClientID, W.JobID, W.CostCentreID, W.NetAmount, W.WIPDrID, W.WIPCrID, ";
                strSQL += "CN.Name ClientName, C.Code ClientCode, J.Name JobName, J.Code JobCode  ";
                strSQL += "FROM WIP W ";
                strSQL += "LEFT OUTER JOIN Client C ON W.ClientID = C.ID ";
                strSQL += "INNER JOIN Name CN ON C.NameID = CN.ID ";
                strSQL += "LEFT OUTER JOIN Job J ON W.JobID = J.ID ";
                // The query does not filter on TranType, so the ID of an alloc row also loads,
                // bringing that row's own amounts.
                strSQL += "WHERE W.ID = @ID";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.intID;
                if (this.Connection.State == System.Data.ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                sqlDR = sqlComm.ExecuteReader();
                if (sqlDR.Read())
                {
                    this.intID = System.Convert.ToInt32(sqlDR["ID"]);
                    this.intBatchID = System.Convert.ToInt32(sqlDR["BatchID"]);
                    this.TranDate = System.Convert.ToDateTime(sqlDR["TranDate"]);
                    this.strRefNo = System.Convert.ToString(sqlDR["RefNo"]);
                    this.intClientID = System.Convert.ToInt32(sqlDR["ClientID"]);
                    this.strClientCode = System.Convert.ToString(sqlDR["ClientCode"]);
                    this.strClientName = System.Convert.ToString(sqlDR["ClientName"]);
                    this.intJobID = System.Convert.ToInt32(sqlDR["JobID"]);
                    this.strJobCode = System.Convert.ToString(sqlDR["JobCode"]);
                    this.strJobName = System.Convert.ToString(sqlDR["JobName"]);
                    this.intCostCentreID = System.Convert.ToInt32(sqlDR["CostCentreID"]);
                    this.intWIPDebitID = System.Convert.ToInt32(sqlDR["WIPDrID"]);
                    this.intWIPCreditID = System.Convert.ToInt32(sqlDR["WIPCrID"]);
                    this.strNarration = System.Convert.ToString(sqlDR["Narration"]);
                    this.dblCheckTotal = System.Convert.ToDouble(sqlDR["CheckTotal"]);
                    // The stored NetAmount returns as TotalAllocatedAmt, the figure UpdateData
                    // posts again.
                    this.dblTotAllocAmt = System.Convert.ToDouble(sqlDR["NetAmount"]);

                    sqlDR.Close();
                    sqlComm.Dispose();
                    this.Connection.Close();
                    Cursor.Current = Cursors.Default;
                    return true;

                }
                else
                {
                    sqlDR.Close();
                    sqlComm.Dispose();
                    this.Connection.Close();
                    this.ErrorMsg = "No Record Found";
                    Cursor.Current = Cursors.Default;
                    return false;
                }
            }
            catch (System.Data.SqlClient.SqlException SQLex)
            {
                ErrorMsg = SQLex.ToString();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }//FetchData

        /// <summary>
        /// Removes the write-off. It reads the batch from the row with this ID, reverses balances
        /// and links with ReverseBlances, then deletes every Write-Off and Write-Off Alloc row in
        /// that batch. It always opens, commits and closes its own transaction and ignores
        /// boolInTran, replacing the shared sqlComm and sqlTran.
        /// </summary>
        public bool DeleteData() 
        {//DeleteData
            Cursor.Current = Cursors.WaitCursor;
            //-- Set the delete Query using the passed UNO
            
            try
            {
                sqlComm = new SqlCommand();
                if ((this.Connection.State == System.Data.ConnectionState.Open))
                {
                    this.Connection.Close();
                }
                this.Connection.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm.Connection = this.Connection;
                sqlComm.Transaction = sqlTran;

                string strSQL;
                SqlDataReader sqlDR = null;

                strSQL = "SELECT BatchID FROM WIP WHERE ID = @ID ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.intID;
                sqlDR = sqlComm.ExecuteReader();
                // If no row has this ID, intBatchID keeps its current value, so the reversal and
                // delete then act on whatever batch the object already held.
                if (sqlDR.Read())
                    this.intBatchID = System.Convert.ToInt32(sqlDR["BatchID"]);
                sqlDR.Close();

                // ReverseBlances has already removed the batch's alloc rows, so the delete below
                // mainly removes the header.
                if (!ReverseBlances())
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    this.Connection.Close();
                    Cursor.Current = Cursors.Default;
                    return false;
                }

                // Both types are matched, so the header and any remaining alloc rows of the batch
                // go together; other WIP rows sharing the batch number are left.
                strSQL = "DELETE FROM WIP WHERE TranType IN ('Write-Off', 'Write-Off Alloc') ";
                strSQL += "AND BatchID = @BatchID ";

                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@BatchID"].Value = this.intBatchID;
                sqlComm.ExecuteNonQuery();

                sqlTran.Commit();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return true; 
            }
            catch (System.Data.SqlClient.SqlException SQLex)
            {
                // Only SqlException is caught and rolled back here; other exceptions reach the
                // caller with the transaction still open.
                this.ErrorMsg = SQLex.ToString();
                sqlTran.Rollback();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }//DeleteData

        /// <summary>
        /// Takes UserLock entries for an edit: code WO on the write-off when ID is positive, then
        /// codes OL and TS on the client when ClientID is positive. Each lock is inserted in turn,
        /// and the first failure returns false; locks taken before it are not released here.
        /// ErrorMsg gets UserLock's message followed by the item's name, while an exception inside
        /// a step returns false without changing ErrorMsg.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool boolRetFlag;
                UserLock lock1 = new UserLock();
                lock1.Connection = Connection;
                lock1.UserID = UserID;
                // A new write-off with ID 0 takes no WO lock, only the client locks.
                if (intID > 0)
                {
                    try
                    {
                        lock1.LockCode = "WO";
                        lock1.LockUNO = ID;
                        boolRetFlag = lock1.Insertlock();
                        if (!boolRetFlag)
                        {
                            ErrorMsg = lock1.ErrorMsg + "this WriteOff";
                            return false;
                        }
                    }
                    catch  
                    {
                        return false;
                    }
                }
                if (this.intClientID > 0)
                {
                    try
                    {
                        lock1.LockCode = "OL";
                        lock1.LockUNO = this.intClientID;
                        boolRetFlag = lock1.Insertlock();
                        if (!boolRetFlag)
                        {
                            ErrorMsg = lock1.ErrorMsg + "this Client";
                            return false;
                        }
                    }
                    catch  
                    {
                        return false;
                    }
                    try
                    {
                        lock1.LockCode = "TS";
                        lock1.LockUNO = this.intClientID;
                        boolRetFlag = lock1.Insertlock();
                        if (!boolRetFlag)
                        {
                            ErrorMsg = lock1.ErrorMsg + "this Client";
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
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Releases the WO lock on ID and then the OL and TS locks on the client, in that order and
        /// without checking whether ID or ClientID is 0. It stops at the first failure, so the
        /// locks after it stay in place; messages follow the same pattern as SetLock.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool boolRetFlag;
                UserLock lock1 = new UserLock();
                lock1.Connection = Connection;
                lock1.UserID = UserID;
                try
                {
                    lock1.LockCode = "WO";
                    lock1.LockUNO = ID;
                    boolRetFlag = lock1.Releaselock();
                    if (!boolRetFlag)
                    {
                        ErrorMsg = lock1.ErrorMsg + "this WriteOff";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                try
                {
                    lock1.LockCode = "OL";
                    lock1.LockUNO = this.intClientID;
                    boolRetFlag = lock1.Releaselock();
                    if (!boolRetFlag)
                    {
                        ErrorMsg = lock1.ErrorMsg + "this Client";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                try
                {
                    lock1.LockCode = "TS";
                    lock1.LockUNO = this.intClientID;
                    boolRetFlag = lock1.Releaselock();
                    if (!boolRetFlag)
                    {
                        ErrorMsg = lock1.ErrorMsg + "this Client";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }


        #endregion //Public

        #region Accessors

        /// <summary>
        /// Get the value for intID.
        /// </summary>
        public int ID
        {
            // Set by InsertData from the new identity, or by the caller. InsertAllocReferenceData,
            // UpdateData, ReverseBlances, FetchData and FetchAllocData all key on it.
            get { return this.intID; }
            set { this.intID = value;}
        }
        /// <summary>
        /// Get the value for intBatchID.
        /// </summary>
        public int BatchID
        {
            // Zero means unassigned, and InsertData or InsertAllocData then takes the next
            // LastWriteOffBatchID number. DeleteData overwrites it from the stored row.
            get { return this.intBatchID; }
            set { this.intBatchID = value; }
        }
        /// <summary>
        /// Get the value for strRefNo.
        /// </summary>
        public string RefNo
        {
            get { return this.strRefNo; }
            set { this.strRefNo = value; }
        }
        /// <summary>
        /// Get the value for CheckTotal.
        /// </summary>
        public double CheckTotal
        {
            get { return this.dblCheckTotal; }
            set { this.dblCheckTotal = value; }
        }
        /// <summary>
        /// Get the value for TranDate.
        /// </summary>
        public System.DateTime TranDate
        {
            // DateTime.MinValue is the unset marker written as NULL; the period lookup receives
            // this value unchanged.
            get { return this.dtTranDate; }
            set { this.dtTranDate = value; }
        }
        /// <summary>
        /// Get the Code for Type.
        /// </summary>
        public string TranType
        {
            // Initialize clears it and FetchData does not set it; the write methods use fixed type
            // strings instead.
            get { return this.strTranType; }
            set { this.strTranType = value; }
        }
        /// <summary>
        /// Get the ID for ClientID.
        /// </summary>
        public int ClientID
        {
            get { return this.intClientID; }
            set { this.intClientID = value; }
        }
        /// <summary>
        /// Get the value for Client Code.
        /// </summary>
        public string ClientCode
        {
            get { return this.strClientCode; }
            set { this.strClientCode = value; }
        }
        /// <summary>
        /// Get the value for Client Name
        /// </summary>
        public string ClientName
        {
            get { return this.strClientName; }
            set { this.strClientName = value; }
        }
        /// <summary>
        /// Get the ID for JobID.
        /// </summary>
        public int JobID
        {
            get { return this.intJobID; }
            set { this.intJobID = value; }
        }
        /// <summary>
        /// Get the value for Job Code.
        /// </summary>
        public string JobCode
        {
            get { return this.strJobCode; }
            set { this.strJobCode = value; }
        }
        /// <summary>
        /// Get the value for Job Name
        /// </summary>
        public string JobName
        {
            get { return this.strJobName; }
            set { this.strJobName = value; }
        }
        /// <summary>
        /// Get the ID for WIPDebitID.
        /// </summary>
        public int WIPDebitID
        {
            get { return this.intWIPDebitID; }
            set { this.intWIPDebitID = value; }
        }
        /// <summary>
        /// Get the ID for WIPCreditID.
        /// </summary>
        public int WIPCreditID
        {
            // Loaded by FetchData, but the header insert and update always write WIPCrID as 0
            // whatever this holds.
            get { return this.intWIPCreditID; }
            set { this.intWIPCreditID = value; }
        }
        /// <summary>
        /// Get the value for Total Allocated Amount.
        /// </summary>
        public double TotalAllocatedAmt
        {
            // Stored as both NetAmount and GrossAmount of the header and posted negated to the
            // client and job balances.
            get { return this.dblTotAllocAmt; }
            set { this.dblTotAllocAmt = value; }
        }
        /// <summary>
        /// Get the ID for CostCentreID.
        /// </summary>
        public int CostCentreID
        {
            get { return this.intCostCentreID; }
            set { this.intCostCentreID = value; }
        }
        /// <summary>
        /// Get the value for strNarration.
        /// </summary>
        public string Narration
        {
            get { return this.strNarration; }
            set { this.strNarration = value; }
        }

        /// <summary>
        /// Get the UserID for the User
        /// </summary>
        public int UserID
        {
            // Written as CreatedBy or LastChangedBy and handed to UserLock by the lock methods.
            get { return this.intUserID; }
            set { this.intUserID = value; }
        }
        /// <summary>
        /// Get the Database Connection
        /// </summary>
        public SqlConnection Connection
        {
            // Every database method reads this; insert, update and delete close and reopen it, and
            // the fetch methods close it after use.
            get { return this.sqlConn; }
            set { this.sqlConn = value; }
        }
        /// <summary>
        /// Get the Database Connection ErrMsg
        /// </summary>
        public string ErrorMsg
        {
            // Holds the full exception text from ToString, stack trace included, or a short
            // message from FetchData or the lock methods.
            get { return this.strErrMsg; }
            set { this.strErrMsg = value; }
        }

        #endregion //Accessors

        #region Members

        private int intID;
        private int intBatchID;
        private string strRefNo;
        private double dblCheckTotal;
        private System.DateTime dtTranDate;
        private string strTranType;
        private int intClientID;
        private string strClientCode;
        private string strClientName;
        private int intJobID;
        private string strJobCode;
        private string strJobName;
        private double dblTotAllocAmt;
        private string strNarration;
        private int intWIPDebitID;
        private int intWIPCreditID;
        private int intCostCentreID;
        private SqlConnection sqlConn;
        /// <summary>
        /// Shared by all methods. Each method that starts its own work replaces it, and it is
        /// reused as it stands inside a BeginTransaction transaction.
        /// </summary>
        private SqlCommand sqlComm;
        /// <summary>
        /// The transaction the shared command runs in. After commit or rollback its Connection is
        /// null, which InsertAllocData and InsertAllocReferenceData check before rolling back.
        /// </summary>
        private SqlTransaction sqlTran;
        private bool boolInTran;
        private int intUserID;
        private string strErrMsg;
       
        #endregion //Members
    }//--Class
}

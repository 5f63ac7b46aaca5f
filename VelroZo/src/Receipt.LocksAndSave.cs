/*
 * Takes and releases user locks for a receipt and its client, and runs the receipt's save steps
 * against the database inside one shared transaction. The lock methods build a UserLock on the
 * same connection and try the "RE" lock keyed by the receipt ID and the "CA" lock keyed by the
 * client. SetLock and its twin undo the first lock when the second fails. A save runs
 * BeginTransaction, then one or more public steps, each building SaveComm bound to SaveTran and
 * handing it to helpers such as InsertWIP or DeleteWIP, then EndTransaction to commit. A step that
 * catches a SqlException, or sees a helper return false, rolls back SaveTran and closes the
 * connection, so the rest of that save cannot go on.
 */
#region Using
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using VelroZo;
#endregion

namespace VelroZo
{
    public partial class Receipt
    {
        /// <summary>
        /// Removes the Journal rows whose TRANTYPE is 'Receipt' and whose TRANID equals
        /// intRecTranID, using the caller's command, so it runs in whatever transaction that
        /// command carries. On a SqlException it returns false with the exception text in ErrorMsg,
        /// and other exceptions propagate. Unlike the public delete helpers, it leaves the command
        /// undisposed on failure.
        /// </summary>
        private bool DeleteReceipts(SqlCommand objSQlComm, int intRecTranID)
        {

            // The command is shared between steps, so parameters left by an earlier statement are
            // cleared and only @TRANID is bound to this one.
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "DELETE FROM JOURNAL WHERE TRANTYPE = 'Receipt'  AND TRANID = @TRANID";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters["@TRANID"].Value = intRecTranID;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.ErrorMsg = SQLexc.ToString();
                return false;
            }
        }//DeleteReceipts
        /// <summary>
        /// Takes the receipt lock and then the client lock for intUserID, skipping either when its
        /// ID is zero or negative. With intID 0 and intClientID 42, only the "CA" lock on the
        /// client is tried. With both at 0 it returns true having locked nothing. Type only changes
        /// the failure wording: "Receipt" names the receipt, and any other value, null included,
        /// names a lodgement.
        /// </summary>
        public bool SetLock(string Type)
        {
            try
            {

                bool bTruefalse;
                UserLock objUserLock = new UserLock();
                objUserLock.Connection = this.Connection;
                objUserLock.UserID = intUserID;
                if (intID > 0)
                {
                    try
                    {
                        // The "RE" lock is keyed by intID. If Insertlock reports false, UserLock's
                        // own ErrorMsg is prefixed to the item wording and the client lock is not
                        // attempted.
                        objUserLock.LockCode = "RE";
                        objUserLock.LockUNO = intID;
                        bTruefalse = objUserLock.Insertlock();
                        if (bTruefalse == false)
                        {
                            if (Type == "Receipt") this.ErrorMsg = objUserLock.ErrorMsg + "this Receipt";
                            else this.ErrorMsg = objUserLock.ErrorMsg + "this Lodgement";
                            return bTruefalse;
                        }
                    }
                    catch
                    {
                        // An exception while taking the first lock returns false without setting
                        // ErrorMsg, so the caller sees whatever message was there before.
                        return false;
                    }
                }
                if (intClientID > 0)
                {
                    try
                    {
                        // The client lock is keyed by the ClientID property, while the test above
                        // reads intClientID.
                        objUserLock.LockCode = "CA";
                        objUserLock.LockUNO = ClientID;
                        bTruefalse = objUserLock.Insertlock();
                        if (bTruefalse == false)
                        {
                            // When the client lock fails after the receipt lock was taken, the
                            // receipt lock is released again so the user is not left holding only
                            // half of the pair. Releaselock's own result is ignored here.
                            if (intID > 0)
                            {
                                objUserLock.LockCode = "RE";
                                objUserLock.LockUNO = ID;
                                objUserLock.Releaselock();
                            }
                            this.ErrorMsg = objUserLock.ErrorMsg + "this Client Allocation";
                            return false;
                        }
                    }
                    catch
                    {
                        // The same undo runs when taking the client lock throws, and again
                        // ErrorMsg is not updated.
                        if (intID > 0)
                        {
                            objUserLock.LockCode = "RE";
                            objUserLock.LockUNO = ID;
                            objUserLock.Releaselock();
                        }
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only errors outside the two inner try blocks, such as setting up UserLock, reach
                // here.
                this.ErrorMsg = ex.ToString();
                return false;
            }

        }//SetLock
        /// <summary>
        /// Releases the "RE" lock on intID and then the "CA" lock on intClientID held by intUserID,
        /// with no test that either ID is above zero. If the receipt release reports false or
        /// throws, the method returns at once and the client release is not attempted.
        /// </summary>
        public bool ReleaseLock()
        {
            bool bTruefalse;
            UserLock objUserLock = new UserLock();
            objUserLock.Connection = this.Connection;
            try
            {
                objUserLock.UserID = intUserID;
                objUserLock.LockCode = "RE";
                objUserLock.LockUNO = intID;
                bTruefalse = objUserLock.Releaselock();
                if (bTruefalse == false)
                {
                    this.ErrorMsg = objUserLock.ErrorMsg + "this Receipt";
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }

            // The same UserLock is reused; only the code and key change, so the UserID and
            // Connection set above still apply.
            try
            {
                objUserLock.LockCode = "CA";
                objUserLock.LockUNO = intClientID;
                bTruefalse = objUserLock.Releaselock();
                if (bTruefalse == false)
                {
                    this.ErrorMsg = objUserLock.ErrorMsg + "this Receipt Client";
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
            return true;
        }//ReleaseLock
        /// <summary>
        /// Takes only the "CA" lock on intClientID, without the receipt lock and without testing
        /// the client ID. The failure message names the item as a client.
        /// </summary>
        public bool SetAllocationLock()
        {
            try
            {

                bool bTruefalse;
                UserLock objUserLock = new UserLock();
                objUserLock.Connection = this.Connection;
                objUserLock.UserID = intUserID;
                objUserLock.LockCode = "CA";
                objUserLock.LockUNO = intClientID;
                bTruefalse = objUserLock.Insertlock();
                if (bTruefalse == false)
                {
                    this.ErrorMsg = objUserLock.ErrorMsg + "this Client";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
        }//SetAllocationLock
        /// <summary>
        /// Runs the same steps as SetLock(string). It takes the receipt lock on intID if that is
        /// above zero, then the client lock on ClientID if intClientID is above zero, and releases
        /// the receipt lock when the second fails. Type again only chooses between receipt and
        /// lodgement wording.
        /// </summary>
        public bool SetAllocationLock(string Type)
        {
            try
            {

                bool bTruefalse;
                UserLock objUserLock = new UserLock();
                objUserLock.Connection = this.Connection;
                objUserLock.UserID = intUserID;
                if (intID > 0)
                {
                    try
                    {
                        objUserLock.LockCode = "RE";
                        objUserLock.LockUNO = intID;
                        bTruefalse = objUserLock.Insertlock();
                        if (bTruefalse == false)
                        {
                            if (Type == "Receipt") this.ErrorMsg = objUserLock.ErrorMsg + "this Receipt";
                            else this.ErrorMsg = objUserLock.ErrorMsg + "this Lodgement";
                            return bTruefalse;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                if (intClientID > 0)
                {
                    try
                    {
                        objUserLock.LockCode = "CA";
                        objUserLock.LockUNO = ClientID;
                        bTruefalse = objUserLock.Insertlock();
                        if (bTruefalse == false)
                        {
                            if (intID > 0)
                            {
                                objUserLock.LockCode = "RE";
                                objUserLock.LockUNO = ID;
                                objUserLock.Releaselock();
                            }
                            this.ErrorMsg = objUserLock.ErrorMsg + "this Client Allocation";
                            return false;
                        }
                    }
                    catch
                    {
                        if (intID > 0)
                        {
                            objUserLock.LockCode = "RE";
                            objUserLock.LockUNO = ID;
                            objUserLock.Releaselock();
                        }
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
        }//SetAllocationLock
        /// <summary>
        /// Takes no lock itself: it asks UserLock whether intUserID already holds the "CA" lock on
        /// intClientID, and reports that case as a failure. Returns true when the check finds no
        /// such lock.
        /// </summary>
        public bool SetAllocLock()
        {
            try
            {

                bool bTruefalse;
                UserLock objUserLock = new UserLock();
                objUserLock.Connection = this.Connection;
                objUserLock.UserID = intUserID;
                objUserLock.LockCode = "CA";
                objUserLock.LockUNO = intClientID;
                bTruefalse = objUserLock.CheckIfItemAlreadyLockedBySameUser();
                if (bTruefalse == true)
                {
                    this.ErrorMsg = objUserLock.ErrorMsg + "this Client";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
        }//SetAllocLock
        /// <summary>
        /// Releases only the "CA" lock on intClientID and leaves any receipt lock in place,
        /// matching what SetAllocationLock() takes.
        /// </summary>
        public bool ReleaseAllocationLock()
        {
            bool bTruefalse;
            UserLock objUserLock = new UserLock();
            objUserLock.Connection = this.Connection;
            try
            {
                objUserLock.UserID = intUserID;
                objUserLock.LockCode = "CA";
                objUserLock.LockUNO = intClientID;
                bTruefalse = objUserLock.Releaselock();
                if (bTruefalse == false)
                {
                    this.ErrorMsg = objUserLock.ErrorMsg + "this Client Allocation";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
        }//ReleaseAllocationLock
        /// <summary>
        /// Deletes the WIP rows written for this receipt, matched by TRANTYPE 'Receipt' and
        /// JOURNALID equal to intID. Unless strMode is exactly "Edit", it runs nothing and returns
        /// true. On a SqlException it stores the text in ErrorMsg, disposes the caller's command
        /// and returns false, so that command must not be reused afterwards.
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
            catch (SqlException SQLexc)
            {
                this.ErrorMsg = SQLexc.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }//DeleteWIP
        /// <summary>
        /// Deletes the Allocation rows where this receipt is the adjusting side (ADJTRANTYPE
        /// 'Receipt', ADJID equal to intID). It runs in Edit mode only, and its failure handling
        /// matches DeleteWIP.
        /// </summary>
        public bool DeleteAllocation(SqlCommand objSQlComm)
        {

            try
            {
                string strSQL = "";
                if (strMode == "Edit")
                {
                    strSQL = "DELETE FROM Allocation WHERE ADJTRANTYPE='Receipt' AND ADJID = @ADJID ";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = strSQL;
                    objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                    objSQlComm.Parameters["@ADJID"].Value = intID;
                    objSQlComm.ExecuteNonQuery();

                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.ErrorMsg = SQLexc.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }//DeleteAllocation()
        public bool DeleteAllocation(SqlCommand objSQlComm, bool neg)
        {

            try
            {
                string strSQL = "";
                if (strMode == "Edit")
                {
                    strSQL = "DELETE FROM Allocation WHERE DOCTRANTYPE='Receipt' AND DOCID = @ADJID ";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = strSQL;
                    objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                    objSQlComm.Parameters["@ADJID"].Value = intID;
                    objSQlComm.ExecuteNonQuery();

                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.ErrorMsg = SQLexc.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }//DeleteAllocation(bool neg)
        /// <summary>
        /// Writes one WIP row for the receipt, tied to the journal by intID and to the cost centre
        /// by CostID. The amounts are fixed as for a plain receipt: VAT, balance and both discount
        /// fields are 0, and gross equals dblNetAmount. A net of 250.00 is therefore stored as net
        /// 250.00, gross 250.00, VAT 0. On a SqlException the command is disposed and false is
        /// returned, as in DeleteWIP.
        /// </summary>
        public bool InsertWIP(SqlCommand objSQlComm, int CostID)
        {

            try
            {
                string strSQL = "";
                strSQL = "INSERT INTO WIP(COSTCENTREID, JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
                strSQL += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
                strSQL += "VATAMOUNT, GROSSAMOUNT, BALANCE,ALLOCAMOUNT,";
                strSQL += "DISCPERCENT, DISCAMOUNT,";
                strSQL += "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,CONVERSIONRATE)";
                strSQL += " VALUES ";
                strSQL += "(@COSTCENTREID, @JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
                strSQL += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
                strSQL += "@GROSSAMOUNT, @BALANCE, @ALLOCAMOUNT,";
                strSQL += "@DISCPERCENT, @DISCAMOUNT,";
                strSQL += "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@CONVERSIONRATE)";
                // SqlClient binds parameters by name, so the order of the Add calls below need not
                // follow the column list, but every name in VALUES has to be added.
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
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));

                objSQlComm.Parameters["@COSTCENTREID"].Value = CostID;
                objSQlComm.Parameters["@JOURNALID"].Value = intID;
                objSQlComm.Parameters["@DOCNO"].Value = DocNo;
                objSQlComm.Parameters["@REFNO"].Value = RefNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "";
                objSQlComm.Parameters["@TRANDATE"].Value = TranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                objSQlComm.Parameters["@PARENTCLIENTID"].Value = ParentClientID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                // Both WIP link IDs start at 0 for a receipt row.
                objSQlComm.Parameters["@WIPDRID"].Value = 0;
                objSQlComm.Parameters["@WIPCRID"].Value = 0;
                objSQlComm.Parameters["@NETAMOUNT"].Value = dblNetAmount;
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmount;
                objSQlComm.Parameters["@VATAMOUNT"].Value = 0;
                objSQlComm.Parameters["@BALANCE"].Value = 0;
                // Gross is taken from the net amount, which with VAT fixed at 0 keeps gross equal
                // to net plus VAT.
                objSQlComm.Parameters["@GROSSAMOUNT"].Value = dblNetAmount;
                objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                // CREATEDBY reads the intUserID field, while LASTCHANGEDBY reads the UserID
                // property.
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                // DateTime.Now is read separately for the created and changed stamps, so the two
                // can differ by a few ticks.
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@CONVERSIONRATE"].Value = ConversionRate;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.ErrorMsg = SQLexc.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }//InsertWIP
        /// <summary>
        /// Starts the save transaction on this.Connection, which SaveCon then refers to. An already
        /// open connection is closed and reopened first, so the transaction always starts on a
        /// freshly opened connection. It must run before any of the save steps below, because they
        /// bind SaveComm to SaveTran.
        /// </summary>
        public void BeginTransaction()
        {
            SaveTran = null;
            SaveCon = this.Connection;
            if (SaveCon.State == ConnectionState.Open) SaveCon.Close();
            SaveCon.Open();
            SaveTran = SaveCon.BeginTransaction();
        }//BeginTransaction
        public void EndTransaction()
        {
            // Commits the work of every step run since BeginTransaction and leaves the connection
            // open. Only call it when no step has returned false, because those steps have already
            // rolled back and disposed SaveTran.
            SaveTran.Commit();
            SaveTran.Dispose();
        }//EndTransaction
        /// <summary>
        /// Rolls back the pending save after a step has returned false, and closes the shared
        /// connection in the same way as the wrappers' catch blocks.
        /// </summary>
        private bool RollbackSave()
        {
            SaveTran.Rollback();
            SaveTran.Dispose();
            SaveCon.Close();
            SaveCon.Dispose();
            return false;
        }//RollbackSave
        /// <summary>
        /// Main save for a receipt. intClientID chooses between a client receipt and a split
        /// receipt with no client, and strMode chooses between inserting the master control row
        /// ("Add") and updating it (any other value). Both paths then clear the analysis records
        /// before writing new ones. Only a SqlException escaping a helper stops the sequence and
        /// rolls back.
        /// </summary>
        public bool InsertData()
        {
            // An empty year flag becomes "C" before any row is written; a null flag is left as it
            // is.
            if (strYearFlag == "") strYearFlag = "C";
            // Each helper replaces the command text and parameters. What matters here is the
            // binding to SaveTran, which BeginTransaction must already have set.
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (intClientID != 0)
                {
                    if (strMode == "Add")
                    {
                        InsertMasterControlReceipt(SaveComm);
                        UpdateReconciled(SaveComm);
                    }
                    else
                    {
                        // In Edit mode the nominal balances are updated before the master control
                        // row is rewritten.
                        UpdateNominalBalances(SaveComm);
                        UpdateMasterControlReceipt(SaveComm);

                    }
                    // Existing analysis records are deleted before the new analysis is inserted,
                    // in both Add and Edit.
                    DeleteAnalysisRecords(SaveComm);
                    // CostCentreSplit chooses the cost-centre form of the analysis insert.
                    if (CostCentreSplit == true) InsertCostCentreAnalysisReceipt(SaveComm);
                    else InsertAnalysisReceipt(SaveComm);

                    // DiscountSplit chooses the cost-centre pair of discount and contra-discount
                    // journals. Either pair is written discount first, then contra.
                    if (DiscountSplit == true)
                    {
                        InsertCostCentreDiscountJournal(SaveComm);
                        InsertCostCentreContraDiscountJournal(SaveComm);
                    }
                    else
                    {
                        InsertDiscountJournal(SaveComm);
                        InsertContraDiscountJournal(SaveComm);
                    }
                    // CreateDataTable runs last, and only on the client path.
                    CreateDataTable();

                }
                else
                {
                    // Path with no client: the same Add/Edit split, but using the split master
                    // control helpers.
                    if (strMode == "Add")
                    {
                        InsertSplitMasterControl(SaveComm);
                        UpdateReconciled(SaveComm);
                    }
                    else
                    {
                        UpdateNominalBalances(SaveComm);
                        UpdateMasterControlSplit(SaveComm);

                    }
                    DeleteAnalysisRecords(SaveComm);
                    // After the analysis is deleted, the control analysis ID and split grid
                    // records are adjusted before the split control rows are inserted.
                    UpdateControlAnalysisID(SaveComm);
                    AdjustSplitGridRecords(SaveComm);
                    if (CostCentreSplit == true) InsertCostCentreSplitControl(SaveComm);
                    else InsertSplitControl(SaveComm);

                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                // The message goes to strErrMsg, not to ErrorMsg as in the lock and helper
                // methods. The transaction, command and connection are then all torn down, so no
                // further step of this save can run on them.
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }

        }//InsertData
        /// <summary>
        /// Client receipt save limited to inserting the master control row and then calling
        /// UpdateReconciled, the same first two steps InsertData takes in Add mode.
        /// </summary>
        public bool InsertClientReceiptData()
        {
            if (strYearFlag == "") strYearFlag = "C";
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                InsertMasterControlReceipt(SaveComm);
                UpdateReconciled(SaveComm);
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//InsertClientReceiptData
        /// <summary>
        /// Edit-mode counterpart: updates the nominal balances, rewrites the master control row and
        /// deletes the analysis records, without inserting any new analysis.
        /// </summary>
        public bool UpdateClientReceiptData()
        {
            if (strYearFlag == "") strYearFlag = "C";
            // The connection is opened here if it is closed, before SaveComm is built on it.
            if (this.Connection.State == ConnectionState.Closed)
                this.Connection.Open();
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {

                UpdateNominalBalances(SaveComm);
                UpdateMasterControlReceipt(SaveComm);
                DeleteAnalysisRecords(SaveComm);

                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//UpdateClientReceiptData()
        /// <summary>
        /// Writes the analysis and control rows for one part of a client receipt. When
        /// strCostCentre is exactly "Yes", the job, cost centre and amount passed in go to the
        /// cost-centre helpers. Any other value uses the plain helpers, which are not given these
        /// arguments.
        /// </summary>
        public bool InsertClientReceiptAnalysisControlData(string strCostCentre, int intJobID, int intCostCenterID, double dblAmount)
        {
            if (strYearFlag == "") strYearFlag = "C";
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (strCostCentre == "Yes")
                {
                    InsertCostCentreAnalysisClientReceipt(SaveComm, intJobID, intCostCenterID, dblAmount);
                    InsertCostCentreControlClientReceipt(SaveComm, intJobID, intCostCenterID, dblAmount);
                }
                else
                {
                    InsertAnalysisReceipt(SaveComm);
                    InsertSplitControl(SaveComm);
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//InsertClientReceiptAnalysisControlData()
        /// <summary>
        /// Adds one WIP row for the given job and amount. The cost centre ID is passed only when
        /// strCostCentre is "Yes"; otherwise 0 is sent in its place. A false result from the helper
        /// rolls back through RollbackSave, while a SqlException takes the catch below.
        /// </summary>
        public bool InsertClientReceiptWIPData(string strCostCentre, int intJobID, int intCostCenterID, double dblAmount)
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (strCostCentre == "Yes")
                {
                    if (!InsertWIP(SaveComm, intJobID, intCostCenterID, dblAmount)) return RollbackSave();
                }
                else
                {
                    if (!InsertWIP(SaveComm, intJobID, 0, dblAmount)) return RollbackSave();
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//InsertClientReceiptWIPData()
        /// <summary>
        /// Deletes this receipt's WIP rows for a client receipt; with intClientID 0 it does nothing
        /// and returns true. DeleteWIP also skips the delete outside Edit mode.
        /// </summary>
        public bool DeleteWIPData()
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (intClientID != 0)
                {
                    // When DeleteWIP returns false it has already disposed SaveComm, so
                    // RollbackSave only has the transaction and connection left to close.
                    if (!DeleteWIP(SaveComm)) return RollbackSave();
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//DeleteWIPData()
        /// <summary>
        /// Client-only wrapper for the adjusting-side allocation delete; a false from the helper
        /// rolls back the whole save.
        /// </summary>
        public bool DeleteAllocation()
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (intClientID != 0)
                {
                    if (!DeleteAllocation(SaveComm)) return RollbackSave();
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//DeleteAllocation()
        /// <summary>
        /// Same as DeleteAllocation(), but for the allocations where the receipt is the document
        /// side.
        /// </summary>
        public bool DeleteAllocation(bool neg)
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (intClientID != 0)
                {
                    if (!DeleteAllocation(SaveComm, neg)) return RollbackSave();
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//DeleteAllocation(neg)
        /// <summary>
        /// Runs DeleteWIP without the client test, for receipts with no client, and the Edit-mode
        /// rule inside DeleteWIP still applies. The connection is opened if closed, after SaveComm
        /// has been bound to SaveTran.
        /// </summary>
        public bool DeleteWIPDataForNonClient()
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            if (this.Connection.State == ConnectionState.Closed) this.Connection.Open();
            try
            {
                if (!DeleteWIP(SaveComm)) return RollbackSave();
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//DeleteWIPDataForNonClient()
        /// <summary>
        /// Removes, in one statement, the allocations on either side of this receipt, the same rows
        /// the two DeleteAllocation overloads remove separately. It runs only for a client receipt
        /// in Edit mode; otherwise it returns true without running anything.
        /// </summary>
        public bool DeleteReceiptAllocation()
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (intClientID != 0)
                {
                    if (strMode == "Edit")
                    {
                        string strSQL = "";
                        // Both parameters carry intID, one for each side of the OR.
                        strSQL = "DELETE FROM ALLOCATION WHERE (DocTRANTYPE='Receipt' AND DocID = @DocID) or (ADJTRANTYPE='Receipt' AND ADJID = @ADJID) ";
                        SaveComm.Parameters.Clear();
                        SaveComm.CommandText = strSQL;
                        SaveComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                        SaveComm.Parameters["@DocID"].Value = intID;
                        SaveComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                        SaveComm.Parameters["@ADJID"].Value = intID;
                        SaveComm.ExecuteNonQuery();

                    }
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//DeleteReceiptAllocation
        /// <summary>
        /// For a client receipt in Edit mode, zeroes AllocAmount, AllocDisc, Balance and DiscAmount
        /// on the receipt's WIP rows. A row must match the journal (intID), the client and the job
        /// together, so WIP rows of the same receipt under another job are left as they are.
        /// </summary>
        public bool UpdateReceiptWIPAllocAmount()
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (intClientID != 0)
                {
                    if (strMode == "Edit")
                    {
                        string strSQL = "";
                        strSQL = "Update WIP set AllocAmount=0,AllocDisc = 0, Balance = 0, DiscAmount = 0 WHERE TranType='Receipt' AND JournalID = @JournalID and ClientID=@ClientID and JobID=@JobID ";
                        SaveComm.Parameters.Clear();
                        SaveComm.CommandText = strSQL;
                        SaveComm.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                        SaveComm.Parameters["@JournalID"].Value = intID;
                        SaveComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                        SaveComm.Parameters["@ClientID"].Value = intClientID;
                        SaveComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                        SaveComm.Parameters["@JobID"].Value = intJobID;
                        SaveComm.ExecuteNonQuery();

                    }
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//UpdateReceiptWIPAllocAmount
        /// <summary>
        /// For a client receipt in Edit mode, zeroes AllocAmount, DiscAmount and Balance on the
        /// Journal row whose ID is intID and whose TranType is 'Receipt'.
        /// </summary>
        public bool UpdateReceiptJournalAllocAmount()
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (intClientID != 0)
                {
                    if (strMode == "Edit")
                    {
                        string strSQL = "";
                        strSQL = "Update Journal set AllocAmount = 0, DiscAmount = 0, Balance = 0 WHERE TranType='Receipt' AND ID = @ID ";
                        SaveComm.Parameters.Clear();
                        SaveComm.CommandText = strSQL;
                        SaveComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        SaveComm.Parameters["@ID"].Value = intID;
                        SaveComm.ExecuteNonQuery();

                    }
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//UpdateReceiptJournalAllocAmount
        /// <summary>
        /// Same reset as the overload above, but for the Journal row given by intJID. The client
        /// and Edit tests still read this object's fields.
        /// </summary>
        public bool UpdateReceiptJournalAllocAmount(int intJID)
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (intClientID != 0)
                {
                    if (strMode == "Edit")
                    {
                        string strSQL = "";
                        strSQL = "Update Journal set AllocAmount = 0, DiscAmount = 0, Balance = 0 WHERE TranType='Receipt' AND ID = @ID ";
                        SaveComm.Parameters.Clear();
                        SaveComm.CommandText = strSQL;
                        SaveComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        SaveComm.Parameters["@ID"].Value = intJID;
                        SaveComm.ExecuteNonQuery();

                    }
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//UpdateReceiptJournalAllocAmount
        /// <summary>
        /// Client-only wrapper around InsertWIP with the given cost centre; with intClientID 0 no
        /// row is written and the result is true. A false from InsertWIP means it has already
        /// disposed SaveComm, and RollbackSave then undoes the rest of the save.
        /// </summary>
        public bool InsertWIPData(int CostID)
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;
            try
            {
                if (intClientID != 0)
                {
                    if (!InsertWIP(SaveComm, CostID)) return RollbackSave();
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                this.strErrMsg = SQLexc.Message;
                SaveTran.Rollback();
                SaveTran.Dispose();
                SaveComm.Dispose();
                SaveCon.Close();
                SaveCon.Dispose();
                return false;
            }
        }//InsertWIPData()

    }
}

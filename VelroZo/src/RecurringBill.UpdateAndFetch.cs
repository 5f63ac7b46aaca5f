/*
 * Keeps a recurring sales bill in the database. It writes a control row per cost centre into
 * RECURRINGJOURNAL, updates or deletes the bill's own row by intID, adds a RECURRINGWIP row, and
 * takes or releases the "RB" user lock. FetchData loads the bill from every "Sales Invoice" row
 * with the current TranID, and GetDefaultAnalysis finds a default nominal from the client or the
 * job. Most methods share sqlConn, SQLTran and boolInTran. Outside a transaction each call opens
 * the connection if it is closed and then closes it; inside one the connection stays open for the
 * caller. FetchData sets intID, boolIsSplitted, UserID and CreatedOn, which the insert, update and
 * delete methods read later.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class RecurringBill
    {
        #region Execution subroutines
        /// <summary>
        /// Writes one "Sales Invoice"/"Control" journal row for a single cost centre, posted to
        /// SalesControlID. Its amounts come from NET and VATAmt, its cost centre from mCostCentreID
        /// and its header narration from strHNarr. VAT id, code, narration and discount are written
        /// as 0 or empty, and the other columns come from instance state. Example: NET 100 and
        /// VATAmt 20 give debit, gross and balance of 120, credit 0, NETAMOUNT 100 and VATAMOUNT
        /// 20.
        /// </summary>
        public bool InsertControlForCostCentre(double NET, int mCostCentreID, int VATID, string VATCode,double VATRate, double VATAmt, int NomID, string Narr, double Discount , string strHNarr)
        {
            // A net of exactly zero counts as success, writes no row and never touches the
            // connection. Negative nets are still written.
            if (NET == 0)
                return true;

            // This local starts null, so the test below always passes and each call builds a new
            // command on Connection, even inside a transaction.
            SqlCommand objSqlComm = null;

            try
            {
                // The column list and the VALUES list must stay in the same order. Each
                // placeholder needs a parameter below, either declared and filled by name or added
                // through the Add*Parameter helpers.
                string strSqlComm = "INSERT INTO RECURRINGJOURNAL(TRANID, CLIENTID, JOBID, CostCentreID, DocNO,";
                strSqlComm += "REFNO, TRANDATE, TRANTYPE, TRANSUBTYPE,";
                strSqlComm += "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
                strSqlComm += "NARRATION, HEADERNARRATION, VATREFID, VATID, VATCODE, VATRATE,";
                strSqlComm += "NETAMOUNT, GROSSAMOUNT, BALANCE, DISCAMOUNT, PROFORMABILL, IGNOREWIP, AMOUNTBASIS, AutoAllocate,";
                strSqlComm += "RECONCILED,RECONCILEDATE,PROCESSFLAG,FIRSTENTRY,NOOFENTRIES,FREQUENCY,PUTONHOLD,";
                strSqlComm += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSqlComm += " VALUES ";
                strSqlComm += "(@TRANID, @CLIENTID, @JOBID, @CostCentreID, @DocNO,";
                strSqlComm += "@REFNO, @TRANDATE, @TRANTYPE, @TRANSUBTYPE,";
                strSqlComm += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
                strSqlComm += "@VATAMOUNT, @NARRATION, @HEADERNARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
                strSqlComm += "@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @DISCAMOUNT, @PROFORMABILL, @IGNOREWIP, @AMOUNTBASIS, @AutoAllocate,";
                strSqlComm += "@RECONCILED,@RECONCILEDATE,@PROCESSFLAG,@FIRSTENTRY,@NOOFENTRIES,@FREQUENCY,@PUTONHOLD,";
                strSqlComm += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON) ";
                strSqlComm += "SELECT @@IDENTITY AS ID";

                if (!boolInTran || objSqlComm == null)
                {
                    objSqlComm = new SqlCommand(strSqlComm, this.Connection);
                }
                // Assigning the shared SQLTran lets this insert take part in the caller's
                // transaction when boolInTran is set.
                objSqlComm.Transaction = SQLTran;

                // The connection is opened only if it is closed, so a connection an outer
                // transaction already holds open is reused as it is.
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                // Clearing first means a command that is reused never carries parameters left from
                // an earlier statement.
                objSqlComm.Parameters.Clear();
                objSqlComm.CommandText = strSqlComm;

                // These typed parameters are declared without values, and each one gets its Value
                // by name further down. A parameter added here and left without a value would make
                // the insert fail.
                objSqlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                objSqlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@HEADERNARRATION", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@VATREFID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@VATCODE", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@VATRATE", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@PROFORMABILL", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@IGNOREWIP", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AMOUNTBASIS", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AutoAllocate", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSqlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                // The seven scheduling columns come from instance fields through helper methods
                // that add and fill each parameter in one step.
                AddCharParameter(objSqlComm, "@Reconciled", strReconciled);
                AddDateParameter(objSqlComm, "@ReconcileDate", dtReconcileDate);
                AddCharParameter(objSqlComm, "@ProcessFlag", strProcessFlag);
                AddDateParameter(objSqlComm, "@FirstEntry", dtFirstEntry);
                AddIntParameter(objSqlComm, "@NoOfEntries", intNoOfEntries);
                AddCharParameter(objSqlComm, "@Frequency", strFrequency);
                AddCharParameter(objSqlComm, "@PutOnHold", strPutOnHold);

                // UserID of zero or less means no stored creator has been loaded, so intUserID and
                // the current time are written. Otherwise the creator and CreatedOn that FetchData
                // read are kept, and the creation details survive a rewrite.
                if (UserID <= 0)
                {
                    objSqlComm.Parameters["@CREATEDBY"].Value = intUserID;
                    objSqlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                }
                else
                {
                    objSqlComm.Parameters["@CREATEDBY"].Value = UserID;
                    objSqlComm.Parameters["@CREATEDON"].Value = CreatedOn;
                }
                // The last-change stamp is always the current time, whichever creator branch ran.
                objSqlComm.Parameters["@LASTCHANGEDBY"].Value = intLastChangedBy;
                objSqlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;

                objSqlComm.Parameters["@TRANID"].Value = TranID;
                objSqlComm.Parameters["@CLIENTID"].Value = ClientID;
                objSqlComm.Parameters["@JOBID"].Value = JobID;
                objSqlComm.Parameters["@CostCentreID"].Value = mCostCentreID;
                objSqlComm.Parameters["@DocNO"].Value = strDocNO;
                objSqlComm.Parameters["@REFNO"].Value = strRefNO;
                objSqlComm.Parameters["@TRANDATE"].Value = TranDate;
                objSqlComm.Parameters["@TRANTYPE"].Value = "Sales Invoice";
                objSqlComm.Parameters["@TRANSUBTYPE"].Value = "Control";
                objSqlComm.Parameters["@NOMINALID"].Value = SalesControlID;
                // boolIsSplitted is true when FetchData found an AnalysisID of 0 on the master
                // row. A split bill writes analysis 0 here; otherwise the bill's AnalysisID is
                // copied.
                if (boolIsSplitted)
                    objSqlComm.Parameters["@ANALYSISID"].Value = 0;
                else
                    objSqlComm.Parameters["@ANALYSISID"].Value = AnalysisID;
                // Debit, gross and balance all hold NET + VATAmt, and credit stays 0, so the
                // control row always sits on the debit side.
                objSqlComm.Parameters["@DEBIT"].Value = NET + VATAmt;
                objSqlComm.Parameters["@CREDIT"].Value =  0;
                objSqlComm.Parameters["@VATAMOUNT"].Value = VATAmt;
                objSqlComm.Parameters["@NARRATION"].Value = "";
                objSqlComm.Parameters["@HEADERNARRATION"].Value = strHNarr;

                objSqlComm.Parameters["@VATREFID"].Value = 0;
                objSqlComm.Parameters["@VATID"].Value = 0;
                objSqlComm.Parameters["@VATCODE"].Value = "";
                // The VAT rate comes from the instance's VATRate property while VAT id and code
                // are fixed at 0 and empty.
                objSqlComm.Parameters["@VATRATE"].Value = this.VATRate;
                objSqlComm.Parameters["@NETAMOUNT"].Value = NET;
                objSqlComm.Parameters["@GROSSAMOUNT"].Value = NET + VATAmt;
                objSqlComm.Parameters["@BALANCE"].Value = NET + VATAmt;
                objSqlComm.Parameters["@DISCAMOUNT"].Value = 0;
                objSqlComm.Parameters["@PROFORMABILL"].Value = ProformaBill;
                objSqlComm.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                objSqlComm.Parameters["@AMOUNTBASIS"].Value = AmountBasis;                
                objSqlComm.Parameters["@AutoAllocate"].Value = AutoAllocate;
                objSqlComm.ExecuteNonQuery();
                // Outside a transaction the command is disposed and the connection closed. Inside
                // one both stay open so the caller can run further statements and commit.
                if (!boolInTran)
                {
                    objSqlComm.Dispose();
                    sqlConn.Close();
                }
                return true;
            }
            catch (SqlException objErrExp)
            {
                // Only SqlException is caught here. Its full text goes to ErrorMsg, objSQLTran is
                // rolled back and false is returned. Other exceptions pass up to the caller
                // without a rollback.
                ErrorMsg = objErrExp.ToString();
                objSQLTran.Rollback();
                objSqlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Rewrites the bill's row with ID = intID from the instance fields. Debit and NetAmount
        /// both take dblAmount, Credit is 0 and GrossAmount is dblAmount + dblVATAmount. Example:
        /// 500 and 100 store debit 500, net 500 and gross 600. TRANID, CLIENTID, JOBID, REFNO, the
        /// VAT columns and the creator columns are not in the SET list, so they keep their stored
        /// values.
        /// </summary>
        public bool UpdateData()
        {
            try
            {
                string strSqlQuery = "UPDATE RecurringJournal Set " + 
                                    "DocNO = @DocNO, " +
                                    "TranDate = @TranDate, " +
                                    "TranType = @TranType, " + 
                                    "TranSubType = @TranSubType, " + 
                                    "NominalID = @NominalID, "+
                                    "AnalysisID = @AnalysisID, "+
                                    "Debit = @Debit, "+
                                    "Credit = @Credit, "+
                                       "NetAmount=@NetAmount, GrossAmount=@GrossAmount,"+
                                    "Reconciled = @Reconciled, " + 
                                    "ReconcileDate = @ReconcileDate, " + 
                                    "Narration = @Narration, " + 
                                    "HeaderNarration = @HeaderNarration," +
                                    "ProcessFlag = @ProcessFlag, " + 
                                    "FirstEntry = @FirstEntry, " + 
                                    "NoOfEntries = @NoOfEntries, " + 
                                    "Frequency = @Frequency, " + 
                                    "PutOnHold = @PutOnHold, " + 
                                    "LastEntry = @LastEntry, " + 
                                    "EntriesPosted = @EntriesPosted, " + 
                                    "LastChangedBy = @LastChangedBy, " + 
                                    "LastChangedOn = @LastChangedOn " +
                                    "Where ID = @ID";

                // This uses the shared objSQlComm field. Inside a transaction a command left by an
                // earlier call is reused; outside one a fresh command replaces it.
                if (!boolInTran || objSQlComm == null)
                {
                    objSQlComm = new SqlCommand(strSqlQuery, this.Connection);
                }
                objSQlComm.Transaction = SQLTran;

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                objSQlComm.Parameters.Clear();
                objSQlComm.CommandText = strSqlQuery;

                AddIntParameter(objSQlComm, "@ID", intID);
                AddCharParameter(objSQlComm, "@DocNO", strDocNO);
                AddDateParameter(objSQlComm, "@TranDate", dtTranDate);
                AddCharParameter(objSQlComm, "@TranType", strTranType);
                AddCharParameter(objSQlComm, "@TranSubType", strTranSubType);
                AddIntParameter(objSQlComm, "@NominalID", intNominalID);
                AddIntParameter(objSQlComm, "@AnalysisID", intAnalysisID);
                // Credit is fixed at 0 whatever the instance holds.
                AddDblParameter(objSQlComm, "@Debit", dblAmount);
                AddDblParameter(objSQlComm, "@Credit", 0);
                AddDblParameter(objSQlComm, "@NetAmount", dblAmount);
                AddDblParameter(objSQlComm, "@GrossAmount", dblAmount + dblVATAmount);
                AddCharParameter(objSQlComm, "@Reconciled", strReconciled);
                AddDateParameter(objSQlComm, "@ReconcileDate", dtReconcileDate);
                AddCharParameter(objSQlComm, "@Narration", strNarration);
                AddCharParameter(objSQlComm, "@HeaderNarration", strHeaderNarration);
                AddCharParameter(objSQlComm, "@ProcessFlag", strProcessFlag);
                AddDateParameter(objSQlComm, "@FirstEntry", dtFirstEntry);
                AddIntParameter(objSQlComm, "@NoOfEntries", intNoOfEntries);
                AddCharParameter(objSQlComm, "@Frequency", strFrequency);
                AddCharParameter(objSQlComm, "@PutOnHold", strPutOnHold);
                AddDateParameter(objSQlComm, "@LastEntry", dtLastEntry);
                AddIntParameter(objSQlComm, "@EntriesPosted", intEntriesPosted);
                AddIntParameter(objSQlComm, "@LastChangedBy", intLastChangedBy);
                // LastChangedOn comes from the dtLastChangedOn field, not the clock. The insert
                // methods write the current time instead.
                AddDateParameter(objSQlComm, "@LastChangedOn", dtLastChangedOn);

                objSQlComm.ExecuteNonQuery();
                // Clearing after the run leaves the shared command empty for the next statement in
                // the same transaction.
                objSQlComm.Parameters.Clear();
                if (!boolInTran)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                return true;
            }
            catch (System.Exception objErrExp)
            {
				// Any exception lands here. The message goes to strErrMsg with strErrType
				// "System", not to ErrorMsg as in the insert methods.
				strErrMsg = objErrExp.ToString();
				strErrType = "System";
                objSQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Adds one "Bills"/"Bills Raised" row to RECURRINGWIP, linked to the journal row through
        /// intID. The debit WIP id comes from BillRaisedCont and the credit id is 0. Gross equals
        /// NetAmount. JobID here is the parameter, which hides any member of the same name, while
        /// the client comes from intClientID.
        /// </summary>
        public bool InsertRecurringWIP(int JobID, int WIPDrID, int WIPCrID, double NetAmount)
        {
            // As in InsertControlForCostCentre, the null local means a new command is built on
            // every call.
            SqlCommand objSqlComm = null;

            try
            {
                string strSqlComm = "INSERT INTO RECURRINGWIP(JOURNALID, TRANDATE, TRANTYPE, TRANSUBTYPE,";
                strSqlComm += "CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT, GROSSAMOUNT, PROFORMABILL, IGNOREWIP,";
                strSqlComm += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSqlComm += " VALUES ";
                strSqlComm += "(@JOURNALID, @TRANDATE, @TRANTYPE, @TRANSUBTYPE,";
                strSqlComm += "@CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @GROSSAMOUNT, @PROFORMABILL, @IGNOREWIP,";
                strSqlComm += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                if (!boolInTran || objSqlComm == null)
                {
                    objSqlComm = new SqlCommand(strSqlComm, this.Connection);
                }
                objSqlComm.Transaction = SQLTran;

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                objSqlComm.Parameters.Clear();
                objSqlComm.CommandText = strSqlComm;

                objSqlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                objSqlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@WIPDRID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@WIPCRID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@PROFORMABILL", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@IGNOREWIP", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSqlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                // intID must already hold the journal row's ID, for example as set by FetchData,
                // before this is called. Otherwise the WIP row links to whatever ID the field
                // holds.
                objSqlComm.Parameters["@JOURNALID"].Value = intID;
                objSqlComm.Parameters["@TRANTYPE"].Value = "Bills";
                objSqlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
                objSqlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                objSqlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSqlComm.Parameters["@JOBID"].Value = JobID;
                objSqlComm.Parameters["@WIPDRID"].Value = BillRaisedCont;
                objSqlComm.Parameters["@WIPCRID"].Value = 0;
                objSqlComm.Parameters["@NETAMOUNT"].Value = NetAmount;
                objSqlComm.Parameters["@GROSSAMOUNT"].Value = NetAmount;
                objSqlComm.Parameters["@PROFORMABILL"].Value = ProformaBill;
                objSqlComm.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                // Both branches write UserID as creator. They differ only in CREATEDON: the
                // current time when UserID is zero or less, the stored CreatedOn otherwise.
                if (UserID <= 0)
                {
                    objSqlComm.Parameters["@CREATEDBY"].Value = UserID;
                    objSqlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                }
                else
                {
                    objSqlComm.Parameters["@CREATEDBY"].Value = UserID;
                    objSqlComm.Parameters["@CREATEDON"].Value = CreatedOn;
                }
                // The last changer here is UserID, whereas the journal insert uses
                // intLastChangedBy.
                objSqlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
                objSqlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;

                objSqlComm.ExecuteNonQuery();
                if (!boolInTran)
                {
                    objSqlComm.Dispose();
                    sqlConn.Close();
                }
                return true;
            }
            catch (SqlException objErrExp)
            {
                // Only SqlException is caught. It records ErrorMsg, rolls back objSQLTran and
                // returns false.
                ErrorMsg = objErrExp.ToString();
                objSQLTran.Rollback();
                objSqlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Deletes only the RecurringJournal row whose ID equals intID. Other rows with the same
        /// TranID, such as VAT or control rows, are not touched by this statement.
        /// </summary>
        public bool DeleteData()
        {
            try
            {
                string strSqlQuery = "DELETE FROM RecurringJournal WHERE ID = @ID";
                // A new command is built only outside a transaction. Inside one, the shared
                // objSQlComm must already exist from an earlier call such as FetchData or
                // UpdateData.
                if (!boolInTran)
                {
                    objSQlComm = new SqlCommand(strSqlQuery, this.Connection);
                }
                objSQlComm.Transaction = SQLTran;

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                objSQlComm.Parameters.Clear();
                objSQlComm.CommandText = strSqlQuery;

                AddIntParameter(objSQlComm, "@ID", intID);

                objSQlComm.ExecuteNonQuery();
                objSQlComm.Parameters.Clear();
                if (!boolInTran)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                return true;
            }
            catch (System.Exception objErrExp)
            {
				// Any exception fills strErrMsg and strErrType, then rolls back SQLTran before
				// returning false.
				strErrMsg = objErrExp.ToString();
				strErrType = "System";
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        #endregion

        #region Lock and Unlock Jobs

        /// <summary>
        /// Takes the "RB" lock on this recurring bill's ID for LastChangedBy. False means the lock was not
        /// taken. ErrorMsg then holds the lock's own message followed by the "already working"
        /// text.
        /// </summary>
        public bool SetLock()
        {
            // The lock key is LastChangedBy, the code "RB" and the bill's ID. ReleaseLock builds
            // the same key, so these values must not change between the two calls.
            try
            {
                bool boolReturn = false;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = LastChangedBy;
                objLock.LockCode = "RB";
                objLock.LockUNO = ID;

                boolReturn = objLock.Insertlock();
                if (!boolReturn )
                {
                    ErrorMsg = objLock.ErrorMsg + "\nis already working on Recurring Journal";
                }
                return boolReturn;
            }
            catch (System.Exception objErrExp)
            {
				// An exception also returns false, the same result as a lock that was not taken.
				// Only ErrorMsg tells the two apart.
				ErrorMsg = objErrExp.ToString();
                return false;
            }
        }

        /// <summary>
        /// Releases the lock SetLock took, using the same user, code and ID. A plain false from
        /// Releaselock leaves ErrorMsg as it was; only an exception writes it.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool boolReturn = false;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = LastChangedBy;
                objLock.LockCode = "RB";
                objLock.LockUNO = ID;
                boolReturn = objLock.Releaselock();
                return boolReturn;
            }
            catch (System.Exception objErrExp)
            {
				ErrorMsg = objErrExp.ToString();
                return false;
            }
        }

        #endregion

        #region Fetch Data
        /// <summary>
        /// Loads the bill for TranID from every RECURRINGJOURNAL row with TRANTYPE "Sales Invoice".
        /// The "Master Control" row fills the header fields, each "VAT" row adds its credit to
        /// VATAmount, and rows of any other subtype, such as cost-centre "Control" rows, are read
        /// and skipped. The query has no ORDER BY, so VAT rows may arrive before the master row.
        /// </summary>
        public bool FetchData()
        {
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            // The split flag is reset first so it reflects only this fetch. VAT rows read before
            // the master row therefore see it as false.
            boolIsSplitted = false;
            string strSqlQuery = "SELECT J.ID, J.TRANID, J.DOCNO, J.REFNO, J.TRANDATE,";
            strSqlQuery += "J.TRANTYPE, J.TRANSUBTYPE, J.CLIENTID, J.JOBID, J.NOMINALID,";
            strSqlQuery += "J.ANALYSISID, J.DEBIT, J.CREDIT, J.NETAMOUNT, J.VATID, J.VATAMOUNT,";
            strSqlQuery += "J.GROSSAMOUNT, J.NARRATION, J.HEADERNARRATION, J.PROFORMABILL, J.IGNOREWIP,";
            strSqlQuery += "J.AutoAllocate, J.AMOUNTBASIS, J.TEMPLATEID,";
            strSqlQuery += "J.CREATEDON, J.CREATEDBY, V.CODE AS VATCODE,";
            strSqlQuery += "V.RATE AS VATRATE,J.ProcessFlag, J.FirstEntry, J.NoOfEntries,";
            strSqlQuery += "J.Frequency, J.PutOnHold, J.LastEntry, J.EntriesPosted,";
            strSqlQuery += "N.Description as NominalDesc, A.Description as AnalysisDesc ";
            strSqlQuery += "FROM RECURRINGJOURNAL J ";
            // Left joins keep rows that have no matching VAT rate or nominal. Those columns come
            // back as DBNull, whose ToString is empty, and the Length checks below test for that.
            strSqlQuery += "LEFT JOIN VATRATE V ON (J.VATID = V.ID) ";
            strSqlQuery += "Left Join NominalAnalysis N on (J.NominalID = N.ID) ";
            strSqlQuery += "Left Join NominalAnalysis A on (J.AnalysisID = A.ID) ";
            strSqlQuery += "WHERE J.TRANID=@TRANID AND J.TRANTYPE='Sales Invoice'";
            // Command setup and the connection open sit outside the try, so a failure to open
            // passes up to the caller.
            if (!boolInTran || objSQlComm == null)
            {
                objSQlComm = new SqlCommand(strSqlQuery, this.Connection);
            }
            objSQlComm.Transaction = SQLTran;

            if (sqlConn.State == ConnectionState.Closed)
            {
                sqlConn.Open();
            }
            objSQlComm.Parameters.Clear();
            objSQlComm.CommandText = strSqlQuery;

            try
            {
                SqlDataReader dr = null;
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters["@TRANID"].Value = TranID;
                
                dr = objSQlComm.ExecuteReader();
                while (dr.Read())
                {
                    if (dr["TranSubType"].ToString() == "Master Control")
                    {
                        // ID, ClientID, JobID and later TemplateID go through int.Parse unguarded.
                        // A null there gives an empty string and a FormatException, which the
                        // SqlException handler does not catch.
                        intID = int.Parse(dr["ID"].ToString());
                        intClientID = int.Parse(dr["ClientID"].ToString());
                        intJobID = int.Parse(dr["JobID"].ToString());
                        strDocNO = dr["DocNO"].ToString();
                        strTranType = dr["TranType"].ToString();
                        strTranSubType = dr["TranSubType"].ToString();
                        strNarration = dr["Narration"].ToString();
                        strHeaderNarration = dr["HeaderNarration"].ToString();                        
                        strProcessFlag = dr["ProcessFlag"].ToString();
                        strFrequency = dr["Frequency"].ToString();
                        strPutOnHold = dr["PutOnHold"].ToString();
                        strNominalDesc = dr["NominalDesc"].ToString();
                        strAnalysisDesc = dr["AnalysisDesc"].ToString();

                        strProformaBill = dr["PROFORMABILL"].ToString();
                        strIgnoreWIP = dr["IGNOREWIP"].ToString();
                        // FixedBill mirrors IgnoreWIP: "Yes" becomes "Yes", and any other value
                        // becomes empty.
                        if (strIgnoreWIP == "Yes")
                            strFixedBill = "Yes";
                        else
                            strFixedBill = "";
                        intTemplateID = int.Parse(dr["TemplateID"].ToString());

                        // A null column leaves the field with its previous value. For example, a
                        // null LastEntry keeps whatever dtLastEntry already held.
                        if (dr["TranDate"].ToString().Length > 0)
                        {
                            dtTranDate = System.Convert.ToDateTime(dr["TranDate"].ToString());
                        }

                        if (dr["FirstEntry"].ToString().Length > 0)
                        {
                            dtFirstEntry = System.Convert.ToDateTime(dr["FirstEntry"].ToString());
                        }

                        if (dr["LastEntry"].ToString().Length > 0)
                        {
                            dtLastEntry = System.Convert.ToDateTime(dr["LastEntry"].ToString());
                        }

                        if (dr["CreatedOn"].ToString().Length > 0)
                        {
                            dtCreatedOn = System.Convert.ToDateTime(dr["CreatedOn"].ToString());
                        }

                        if (dr["NominalID"].ToString().Length > 0)
                        {
                            intNominalID = System.Convert.ToInt32(dr["NominalID"].ToString());
                        }

                        if (dr["AnalysisID"].ToString().Length > 0)
                        {
                            intAnalysisID = System.Convert.ToInt32(dr["AnalysisID"].ToString());
                        }

                        if (dr["NoOfEntries"].ToString().Length > 0)
                        {
                            intNoOfEntries = System.Convert.ToInt32(dr["NoOfEntries"].ToString());
                        }
                        if (dr["EntriesPosted"].ToString().Length > 0)
                        {
                            intEntriesPosted = System.Convert.ToInt32(dr["EntriesPosted"].ToString());
                        }

                        if (dr["CreatedBy"].ToString().Length > 0)
                        {
                            intUserID = System.Convert.ToInt32(dr["CreatedBy"].ToString());
                        }

                        // The bill counts as split when intAnalysisID is 0. If the AnalysisID
                        // column was null, the field keeps its earlier value, so the flag follows
                        // that value.
                        boolIsSplitted = intAnalysisID == 0;

                        strRefNO = dr["REFNO"].ToString();
                        strNarration = dr["Narration"].ToString();
                        strHeaderNarration = dr["HeaderNarration"].ToString();
                        strAmountBasis = dr["AMOUNTBASIS"].ToString();
                        strAutoAllocate = dr["AutoAllocate"].ToString();
                        // NetAmount, GrossAmount, UserID and CreatedOn are parsed without null
                        // checks. UserID and CreatedOn feed the creator-keeping branch in the
                        // insert methods.
                        NetAmount = double.Parse(dr["NETAMOUNT"].ToString());
                        GrossAmount = double.Parse(dr["GROSSAMOUNT"].ToString());
                        UserID = int.Parse(dr["CREATEDBY"].ToString());
                        CreatedOn = System.DateTime.Parse(dr["CREATEDON"].ToString());
                    }
                    else if (dr["TranSubType"].ToString() == "VAT")
                    {
                        // VATAmount is added to, not reset, in this method. Two VAT rows with
                        // credits 15 and 5 raise it by 20 from its current value.
                        VATAmount += double.Parse(dr["Credit"].ToString());
                        // On an unsplit bill each VAT row overwrites VAT id, code and rate, so the
                        // last row read wins. A split bill stores 0 and empty values instead.
                        if (!boolIsSplitted)
                        {
                            intVATID = int.Parse(dr["VATID"].ToString());
                            strVATCode = dr["VATCode"].ToString();
                            dblVATRate = double.Parse(dr["VATRate"].ToString());
                        }
                        else
                        {
                            intVATID = 0;
                            strVATCode = "";
                            dblVATRate = 0;
                        }

                    }
                }
                // The reader is closed before the connection. Outside a transaction the connection
                // is then closed and the command disposed.
                dr.Close();
                if (!boolInTran)
                {
                    sqlConn.Close();
                    objSQlComm.Dispose();
                }
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return true;
            }
            catch (SqlException objErrExp)
            {
                // Only SqlException is handled here. It sets ErrorMsg, disposes the command and
                // returns false.
                ErrorMsg = objErrExp.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns a default nominal ID and also stores it in intAnalysisID. It tries the client's
        /// NOMINALID first and falls back to the job's when the client gives no positive value. In
        /// "Edit" mode the client and job are found through the journal row for TranID; any other
        /// Mode uses ClientID directly. Example: a client NOMINALID that is null and a job
        /// NOMINALID of 42 give 42.
        /// </summary>
        public  int GetDefaultAnalysis(string Mode)
        {
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            string strSqlQuery = "";
            if(Mode == "Edit")
                strSqlQuery = "SELECT NOMINALID FROM CLIENT WHERE ID=(SELECT CLIENTID FROM RECURRINGJOURNAL WHERE TRANTYPE='Sales Invoice' AND TRANID=@TRANID)";
            else
                strSqlQuery = "SELECT NOMINALID FROM CLIENT WHERE ID=@ID";

            // It opens its own connection from the same connection string, so this lookup does not
            // use sqlConn and is not enlisted in SQLTran.
            SqlConnection sqlConn1 = new SqlConnection(this.Connection.ConnectionString);
            SqlCommand objSqlComm = new SqlCommand(strSqlQuery, sqlConn1);

            if (sqlConn1.State == ConnectionState.Closed)
            {
                sqlConn1.Open();
            }
            try
            {
                SqlDataReader dr = null;
                if (Mode == "Edit")
                {
                    objSqlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                    objSqlComm.Parameters["@TRANID"].Value = TranID;
                }
                else
                {
                    objSqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSqlComm.Parameters["@ID"].Value = ClientID;
                }

                dr = objSqlComm.ExecuteReader();
                // The result starts at 0, so no matching row returns 0. When several rows match,
                // the last one read wins.
                intAnalysisID = 0;
                while (dr.Read())
                {
                    if (dr["NOMINALID"] == System.DBNull.Value)
                        intAnalysisID = 0;
                    else
                        intAnalysisID = int.Parse(dr["NOMINALID"].ToString());
                }
                dr.Close();

                // The job lookup runs whenever the client gave 0 or a negative value.
                if (!(intAnalysisID > 0))
                {
                    if (Mode == "Edit")
                        strSqlQuery = "SELECT NOMINALID FROM JOB WHERE ID=(SELECT JOBID FROM RECURRINGJOURNAL WHERE TRANTYPE='Sales Invoice' AND TRANID=@TRANID)";
                    else
                        strSqlQuery = "SELECT NOMINALID FROM JOB WHERE CLIENTID=@CLIENTID";
                    objSqlComm.CommandText = strSqlQuery;
                    // The parameters are cleared before rebinding because the job query may use a
                    // different parameter name from the client query.
                    objSqlComm.Parameters.Clear();
                    if (Mode == "Edit")
                    {
                        objSqlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                        objSqlComm.Parameters["@TRANID"].Value = TranID;
                    }
                    else
                    {
                        objSqlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                        objSqlComm.Parameters["@CLIENTID"].Value = ClientID;
                    }


                    dr = objSqlComm.ExecuteReader();
                    while (dr.Read())
                    {
                        if (dr["NOMINALID"] == System.DBNull.Value)
                            intAnalysisID = 0;
                        else
                            intAnalysisID = int.Parse(dr["NOMINALID"].ToString());
                    }
                    dr.Close();
                }
				// The cursor is restored and this method's own connection closed only on the
				// success path.
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                objSqlComm.Dispose();
                sqlConn1.Close();
                return intAnalysisID;
            }
            catch (SqlException objErrExp)
            {
                // A SqlException returns 0, the same value as "no default found", with the detail
                // left in ErrorMsg.
                ErrorMsg = objErrExp.ToString();
                objSqlComm.Dispose();
                return 0;
            }
        }
        #endregion

    }
}

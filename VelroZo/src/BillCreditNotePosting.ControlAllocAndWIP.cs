/*
 * Posts the allocation side of a bill credit note and writes its WIP ledger rows.
 * UpdateAllocatedAmtInControl spreads a bill's master-control allocated total over its control
 * lines in proportion to gross, and UpdateJournalAllocForControl adds allocation and discount
 * changes to control lines; both run on a command the caller supplies. InsertWIP and
 * InsertRecoveryProfitability insert rows into WIP under SQLTran, and the second uses
 * ClientIDByJobID, which also stores the client id in intClientID. IsBillCreditNoteAdjust and
 * IsExist are read-only checks keyed on this.intID that build their own commands without SQLTran.
 * UpdateJournalAllocForControl, InsertWIP, InsertRecoveryProfitability and ClientIDByJobID roll
 * back SQLTran when they fail, while UpdateAllocatedAmtInControl only records ErrorMsg and returns
 * false.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Linq;

namespace VelroZo
{
    public partial class BillCreditNotePosting
    {
        /// <summary>
        /// For each bill or fees journal that adjustment mID is allocated against, reads that
        /// journal's master-control allocated total and gross, then rewrites ALLOCAMOUNT on every
        /// control line sharing its TRANID so the lines carry the same share of their own gross and
        /// add up to the total. It works entirely through objSQlComm, so any transaction on that
        /// command covers the updates. Returns true after every journal is processed and false with
        /// ErrorMsg set on a SqlException; other exceptions are not caught here.
        /// </summary>
        public bool UpdateAllocatedAmtInControl(SqlCommand objSQlComm, int mID)
        {
            double dblTotalAlloc = 0;
            double dblTotalGross = 0;
            double dblPerAlloc = 0;
            double dblControlGross = 0;
            double dblAmt = 0;
            double dblAmt1 = 0;
            int intCount = 0;
            int intControlID = 0;

            objSQlComm.Parameters.Clear();

            try
            {
                objSQlComm.Parameters.Clear();
                DataTable dtbl = new DataTable();
                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
                DataRow dRow;
                string strSQL;
                // DISTINCT keeps a journal that appears in several allocation rows from being
                // spread more than once.
                strSQL = "SELECT DISTINCT A.DOCID AS JOURNALID FROM ALLOCATION A WHERE A.ADJID = @JOURNALID AND A.DOCTRANTYPE IN('Bill', 'Fees Journal')";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSQlComm.Parameters["@JOURNALID"].Value = mID;
                SqlDataReader dtrR = null;
                dtrR = objSQlComm.ExecuteReader();
                while (dtrR.Read())
                {
                    dRow = null;
                    dRow = dtbl.NewRow();
                    dRow["ID"] = (Convert.ToInt32(dtrR["JOURNALID"]));
                    dtbl.Rows.Add(dRow);
                }
                // The ids are copied into dtbl and the reader is closed before the loop, because
                // the same command and connection are reused for every query and update below.
                dtrR.Close();

                foreach (DataRow dr1 in dtbl.Rows)
                {
                    int intID = 0;
                    intID = Convert.ToInt32(dr1["ID"].ToString());

                    // The total comes from the journal row itself when it is the master control
                    // line; if no row is read, dblTotalAlloc keeps the value it had before this
                    // query.
                    strSQL = "SELECT SUM(ALLOCAMOUNT) AS TOTALLOC FROM JOURNAL WHERE TRANSUBTYPE='Master Control' AND ID=@ID";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = strSQL;
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQlComm.Parameters["@ID"].Value = intID;
                    dtrR = null;
                    dtrR = objSQlComm.ExecuteReader();
                    while (dtrR.Read())
                    {
                        dblTotalAlloc = Convert.ToDouble(dtrR["TOTALLOC"].ToString());
                    }
                    dtrR.Close();
                    objSQlComm.Parameters.Clear();
                    // Gross of the same journal row, used as the base of the allocation ratio.
                    strSQL = "SELECT SUM(GROSSAMOUNT) AS TOTGROSS FROM JOURNAL WHERE TRANTYPE IN('Sales Invoice', 'Fees Journal') AND ID=@ID";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = strSQL;
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQlComm.Parameters["@ID"].Value = intID;
                    dtrR = null;
                    dtrR = objSQlComm.ExecuteReader();
                    while (dtrR.Read())
                    {
                        dblTotalGross = Convert.ToDouble(dtrR["TOTGROSS"].ToString());
                    }
                    dtrR.Close();
                    objSQlComm.Parameters.Clear();

                    // Fraction of the gross that is allocated, e.g. 100 allocated out of 300 gross
                    // gives 0.3333.
                    dblPerAlloc = dblTotalAlloc / dblTotalGross;

                    DataTable dtbl1 = new DataTable();
                    dtbl1.Columns.Add("ID", System.Type.GetType("System.Int32"));
                    dtbl1.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                    dtbl1.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
                    // Control lines are those with TRANSUBTYPE 'Control' in the same transaction
                    // (TRANID) as journal intID, including intID itself if it is a control line.
                    strSQL = "SELECT ID, GROSSAMOUNT FROM JOURNAL WHERE TRANSUBTYPE='Control' AND TRANTYPE IN('Sales Invoice', 'Fees Journal') AND TRANID IN(SELECT TRANID FROM JOURNAL WHERE ID=@ID AND TRANTYPE IN('Sales Invoice', 'Fees Journal')) ";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = strSQL;
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQlComm.Parameters["@ID"].Value = intID;
                    dtrR = null;
                    dtrR = objSQlComm.ExecuteReader();
                    // intCount counts the control lines just read, so the loop below can tell when
                    // it reaches the last row.
                    intCount = 0;
                    while (dtrR.Read())
                    {
                        intControlID = Convert.ToInt32(dtrR["ID"].ToString());
                        dblControlGross = Convert.ToDouble(dtrR["GROSSAMOUNT"].ToString());
                        dRow = dtbl1.NewRow();
                        dRow["ID"] = intControlID;
                        dRow["GrossAmount"] = dblControlGross;
                        // Each line gets its gross times the ratio, rounded to two places: 100
                        // gross at 0.3333 gives 33.33.
                        dblAmt = this.Round(dblControlGross * dblPerAlloc, 2);
                        // A line's share is capped at its own gross so rounding or a ratio above 1
                        // cannot allocate more than the line is worth.
                        if (dblAmt > dblControlGross)
                            dblAmt = dblControlGross;

                        dRow["AllocAmount"] = dblAmt;
                        dtbl1.Rows.Add(dRow);
                        intCount++;
                    }
                    dtrR.Close();
                    objSQlComm.Parameters.Clear();
                    // dblAmt is reset here and from now on holds the running sum of shares already
                    // written, before the last row.
                    int intRow = 0;
                    dblAmt = 0;

                    foreach (DataRow dr2 in dtbl1.Rows)
                    {
                        intRow++;
                        intControlID = Convert.ToInt32(dr2["ID"].ToString());
                        dblAmt1 = Convert.ToDouble(dr2["AllocAmount"].ToString());
                        // The last row read takes whatever is left of the total, so rounding
                        // differences land on it. With three lines of 100 gross and 100 allocated:
                        // 33.33, 33.33, then 100 - 66.66 = 33.34. That remainder is not capped at
                        // the line's gross.
                        if (intCount == intRow)
                        {
                            dblAmt1 = dblTotalAlloc - dblAmt;
                        }
                        else
                        {
                            dblAmt = dblAmt + dblAmt1;
                        }

                        strSQL = "UPDATE JOURNAL SET ALLOCAMOUNT = @ALLOCAMOUNT WHERE TRANSUBTYPE='Control' AND ID=@ID";
                        objSQlComm.Parameters.Clear();
                        objSQlComm.CommandText = strSQL;
                        objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        objSQlComm.Parameters["@ID"].Value = intControlID;
                        // The double share is sent as a Decimal parameter, matching how the other
                        // amount columns are written.
                        objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                        objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAmt1;
                        objSQlComm.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                // The full exception text, stack trace included, is kept for the caller to show or
                // log.
                ErrorMsg = SQLexc.ToString();
                return false;
            }
        }
        /// <summary>
        /// Moves the allocation and discount on the control lines of type mTranType that share a
        /// TRANID with journal intJournalID by the difference between new and previous values, so a
        /// re-posting changes the stored totals instead of adding the full amounts again. On a
        /// SqlException it rolls back SQLTran and disposes objSQlComm, so the caller cannot reuse
        /// that command after a false result.
        /// </summary>
        private bool UpdateJournalAllocForControl(SqlCommand objSQlComm, int intJournalID, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, string mTranType)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL;
                // The update is relative (column plus parameter), so calling it twice with the
                // same arguments applies the difference twice.
                strSQL = "UPDATE JOURNAL SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT,DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT WHERE TRANTYPE =@TranType and TRANSUBTYPE='Control' AND TRANID IN(SELECT TRANID FROM JOURNAL WHERE ID=@ID AND TRANTYPE IN('Sales Invoice', 'Fees Journal')) ";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                // Only the change is applied: new 150 against previous 100 adds 50; new 80 against
                // previous 100 subtracts 20.
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = dbldisc - dblPrevDisc;
                objSQlComm.Parameters["@ID"].Value = intJournalID;
                objSQlComm.Parameters["@TRANTYPE"].Value = mTranType;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException sqlexc)
            {
                ErrorMsg = sqlexc.ToString();
                // The rollback ends the shared transaction, so every earlier statement in it is
                // undone, not only this update.
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Reports whether any WIPAllocation row points at a WIP row of journal this.intID, showing
        /// the wait cursor while it queries. It opens the connection if it is closed and leaves it
        /// open afterwards. A SqlException returns false, the same answer as "no allocations", with
        /// the detail left in ErrorMsg.
        /// </summary>
        public bool IsBillCreditNoteAdjust()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            bool val = false;
            string strSQL = "";
            // COUNT always yields one row, so the loop below reads at most one value; a count of 0
            // leaves val false.
            strSQL = "Select Count(WIPID) as Cnt from WIPAllocation where WIPId in (select ID from WIP where Journalid=@JournalID)";

            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
            if (this.Connection.State == ConnectionState.Closed)
                this.Connection.Open();
            try
            {
                SqlDataReader dtrR = null;
                objCommand.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                objCommand.Parameters["@JournalID"].Value = this.intID;
                dtrR = objCommand.ExecuteReader();
                while (dtrR.Read())
                {
                    // The DBNull check guards the parse; int.Parse is only reached with a real
                    // count.
                    if (dtrR["Cnt"] != DBNull.Value)
                        if (int.Parse(dtrR["Cnt"].ToString()) > 0)
                        {
                            val = true;
                            break;
                        }
                }
                dtrR.Close();
                // The cursor is reset on both the normal and the SqlException path so the wait
                // cursor does not stay on screen.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                objCommand.Dispose();
                return val;
            }
            catch (SqlException sqlexc)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                ErrorMsg = sqlexc.ToString();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns true when Allocation holds at least one row with AdjID equal to this.intID and
        /// DocTranType 'Receipt'. A SqlException returns false without setting ErrorMsg, so a
        /// failed query reads the same as "none found".
        /// </summary>
        public bool IsExist()
        {
            SqlCommand objCommand = null;
            SqlDataReader dtrR = null;
            bool val = false;
            string strSQL = "";
            // The connection is opened only if closed and is not closed here, so it stays in
            // whatever state later code expects.
            if (this.Connection.State == ConnectionState.Closed)
                this.Connection.Open();

            strSQL = "Select count(*) as CNT from Allocation where AdjID=@AdjID and DocTranType=@DocTranType ";
            try
            {
                objCommand = new SqlCommand(strSQL, this.Connection);
                objCommand.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                objCommand.Parameters["@AdjID"].Value = this.intID;
                objCommand.Parameters.Add(new SqlParameter("@DocTranType", SqlDbType.VarChar));
                objCommand.Parameters["@DocTranType"].Value = "Receipt";
                dtrR = objCommand.ExecuteReader();
                // COUNT(*) returns one row even when nothing matches, so a zero count takes the
                // else branch and val stays false.
                if (dtrR.Read())
                {
                    if (Convert.ToInt32(dtrR["CNT"]) > 0)
                        val = true;
                    else
                        val = false;
                }
                objCommand.Dispose();
                dtrR.Close();
                return val;
            }
            catch (SqlException)
            {
                // The reader may still be null if ExecuteReader itself threw, hence the null check
                // before closing it.
                objCommand.Dispose();
                if (dtrR != null)
                    dtrR.Close();
                return false;
            }
        }

        /// <summary>
        /// Writes the credit note's WIP ledger rows inside SQLTran: always one 'Bills Raised' row,
        /// and when IgnoreWIP is "No" and dblWIPAllocAmount is not zero, a second 'WIP Billed' row.
        /// The second insert reuses the same command and parameters, changing only the fields it
        /// sets, so every other column repeats the first row's values. On a SqlException it rolls
        /// back SQLTran and returns false with ErrorMsg set.
        /// </summary>
        public bool InsertWIP()
        {
            SqlCommand objSQlComm = null;
            try
            {
                string strSQL = "INSERT INTO WIP(JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
                strSQL += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
                strSQL += "VATAMOUNT, GROSSAMOUNT, ALLOCAMOUNT, BALANCE,";
                strSQL += "PROFORMABILL,SignedOff, IGNOREWIP,";
                strSQL += "DISCPERCENT, DISCAMOUNT, COSTCENTREID, ";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,YEARFLAG,CONVERSIONRATE)";
                strSQL += " VALUES ";
                strSQL += "(@JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
                strSQL += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
                strSQL += "@GROSSAMOUNT, @ALLOCAMOUNT, @BALANCE, @PROFORMABILL,@SignedOff, @IGNOREWIP,";
                strSQL += "@DISCPERCENT, @DISCAMOUNT, @COSTCENTREID, ";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@YEARFLAG,@CONVERSIONRATE)"; ;
                objSQlComm = new SqlCommand(strSQL, this.Connection);
                // Joining SQLTran ties these inserts to the rest of the posting, so a later
                // rollback removes them too.
                objSQlComm.Transaction = SQLTran;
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
                objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@PROFORMABILL", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@SignedOff", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@IGNOREWIP", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));
                objSQlComm.Parameters["@JOURNALID"].Value = this.ID;
                objSQlComm.Parameters["@DOCNO"].Value = this.DocNo;
                objSQlComm.Parameters["@REFNO"].Value = this.RefNo;
                // Amounts below are stored negated because a credit note reverses the bill it
                // adjusts.
                objSQlComm.Parameters["@TRANTYPE"].Value = "Sales Credit Note";

                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";

                objSQlComm.Parameters["@TRANDATE"].Value = this.TranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = this.PeriodNo;
                objSQlComm.Parameters["@PARENTCLIENTID"].Value = this.intParentClientID;
                objSQlComm.Parameters["@CLIENTID"].Value = this.intClientID;
                objSQlComm.Parameters["@JOBID"].Value = this.intJobID;
                // When WIP is ignored the debit control id is written as 0 rather than the
                // bills-raised control.
                if (this.IgnoreWIP == "No")
                    objSQlComm.Parameters["@WIPDRID"].Value = this.intBillRaisedCont;
                else
                    objSQlComm.Parameters["@WIPDRID"].Value = 0;
                objSQlComm.Parameters["@WIPCRID"].Value = 0;
                objSQlComm.Parameters["@NETAMOUNT"].Value = -(dblNetAmount);
                objSQlComm.Parameters["@VATAMOUNT"].Value = -(dblVATAmount);
                objSQlComm.Parameters["@BALANCE"].Value = 0;
                // Gross is the negated sum of net and VAT: net 100 and VAT 20 are stored as -100,
                // -20 and gross -120.
                objSQlComm.Parameters["@GROSSAMOUNT"].Value = -(dblNetAmount + dblVATAmount);
                objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmount;
                // An empty ProformaBill is normalised to "No" on the object itself, so the change
                // persists after this call.
                if (this.ProformaBill == "")
                    this.ProformaBill = "No";
                objSQlComm.Parameters["@PROFORMABILL"].Value = this.ProformaBill;
                // Status "Signed Off" or an empty status both count as signed off.
                if (this.CurrentStatus == "Signed Off" || this.CurrentStatus == "")
                    objSQlComm.Parameters["@SignedOff"].Value = "Yes";
                else
                    objSQlComm.Parameters["@SignedOff"].Value = "No";
                objSQlComm.Parameters["@IGNOREWIP"].Value = this.IgnoreWIP;

                objSQlComm.Parameters["@COSTCENTREID"].Value = this.intCostCentreID;
                objSQlComm.Parameters["@CONVERSIONRATE"].Value = this.ConversionRate;
                // An existing creator (CreatedBy > 0) and creation time are kept; otherwise the
                // current user and the current time are recorded.
                if (this.CreatedBy > 0)
                {
                    objSQlComm.Parameters["@CREATEDBY"].Value = this.CreatedBy;
                    objSQlComm.Parameters["@CREATEDON"].Value = this.CreatedOn;
                }
                else
                {
                    objSQlComm.Parameters["@CREATEDBY"].Value = this.UserID;
                    objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                }
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = this.UserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@YEARFLAG"].Value = this.YearFlag;
                objSQlComm.ExecuteNonQuery();
                if (this.IgnoreWIP == "No")
                {
                    if (dblWIPAllocAmount != 0)
                    {
                        // For the 'WIP Billed' row the credit side is set to the WIP-billed
                        // control and the debit side cleared, the reverse of the first row.
                        objSQlComm.Parameters["@TRANTYPE"].Value = "Sales Credit Note";
                        objSQlComm.Parameters["@TRANSUBTYPE"].Value = "WIP Billed";

                        // Date and period here come from dtTranDate and intPeriodNo, while the
                        // first row used TranDate and PeriodNo.
                        objSQlComm.Parameters["@TRANDATE"].Value = this.dtTranDate;
                        objSQlComm.Parameters["@PERIODNO"].Value = this.intPeriodNo;
                        objSQlComm.Parameters["@WIPDRID"].Value = 0;
                        objSQlComm.Parameters["@WIPCRID"].Value = this.intWIPBilledCont;
                        objSQlComm.Parameters["@NETAMOUNT"].Value = -(dblWIPAllocAmount);
                        // VAT, gross, balance, discount and the other untouched parameters still
                        // hold the first row's values when this row is inserted.
                        objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                        objSQlComm.ExecuteNonQuery();
                    }
                }

                return true;

            }

            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                // The rollback cancels all work in the shared transaction, not only this insert.
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Inserts at most one recovery row into WIP under SQLTran for job JobID, chosen by
        /// TRANSUBTYPE: 'Accrued WIP' debits WIPID with AMOUNT for StaffID, 'Profit' credits WIPID
        /// with -AMOUNT, and 'Loss' debits WIPID with -AMOUNT. A zero AMOUNT or any other subtype
        /// inserts nothing but still returns true. On a SqlException it rolls back SQLTran and
        /// returns false with ErrorMsg set.
        /// </summary>
        public bool InsertRecoveryProfitability(int StaffID, int JobID, int WIPID, double AMOUNT, string TRANSUBTYPE)
        {
            SqlCommand objSQlComm = null;
            try
            {
                string strSQL = "INSERT INTO WIP(JOURNALID, STAFFID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
                strSQL += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT, DISCPERCENT,";
                strSQL += "DISCAMOUNT, COSTCENTREID,SignedOff, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,YEARFLAG,NARRATION)";
                strSQL += " VALUES ";
                strSQL += "(@JOURNALID, @STAFFID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
                strSQL += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @DISCPERCENT,";
                strSQL += "@DISCAMOUNT, @COSTCENTREID,@SignedOff, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@YEARFLAG,@NARRATION)";
                objSQlComm = new SqlCommand(strSQL, this.Connection);
                objSQlComm.Transaction = SQLTran;
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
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
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCPERCENT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@SignedOff", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSQlComm.Parameters["@JOURNALID"].Value = this.ID;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Sales Credit Note";
                objSQlComm.Parameters["@STAFFID"].Value = 0;
                objSQlComm.Parameters["@PARENTCLIENTID"].Value = this.intParentClientID;
                // The client is looked up from the job and stored in the intClientID field, so
                // code that reads intClientID after this call sees this job's client.
                intClientID = ClientIDByJobID(JobID);
                objSQlComm.Parameters["@CLIENTID"].Value = this.intClientID;
                objSQlComm.Parameters["@JOBID"].Value = JobID;
                objSQlComm.Parameters["@DOCNO"].Value = this.DocNo;
                objSQlComm.Parameters["@REFNO"].Value = this.RefNo;
                objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@TRANDATE"].Value = this.dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = this.PeriodNo;
                objSQlComm.Parameters["@COSTCENTREID"].Value = this.CostCentreID;
                // Same signed-off rule as InsertWIP: "Signed Off" or an empty status means "Yes".
                if (this.CurrentStatus == "Signed Off" || this.CurrentStatus == "")
                    objSQlComm.Parameters["@SignedOff"].Value = "Yes";
                else
                    objSQlComm.Parameters["@SignedOff"].Value = "No";
                if (this.CreatedBy > 0)
                {
                    objSQlComm.Parameters["@CREATEDBY"].Value = this.CreatedBy;
                    objSQlComm.Parameters["@CREATEDON"].Value = this.CreatedOn;
                }
                else
                {
                    objSQlComm.Parameters["@CREATEDBY"].Value = this.UserID;
                    objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                }
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = this.UserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@YEARFLAG"].Value = this.YearFlag;
                // Narration is cut to its first 2048 characters; shorter text is sent unchanged.
                if (this.RecoveryNarration.Length > 2048)
                    objSQlComm.Parameters["@NARRATION"].Value = this.RecoveryNarration.Substring(0, 2048);
                else
                    objSQlComm.Parameters["@NARRATION"].Value = this.RecoveryNarration;
                // Only the accrued-WIP row carries a staff id.
                if (TRANSUBTYPE == "Accrued WIP" && AMOUNT != 0)
                {
                    objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Accrued WIP";
                    objSQlComm.Parameters["@STAFFID"].Value = StaffID;
                    objSQlComm.Parameters["@WIPDRID"].Value = WIPID;
                    objSQlComm.Parameters["@WIPCRID"].Value = 0;
                    objSQlComm.Parameters["@NETAMOUNT"].Value = AMOUNT;
                    objSQlComm.ExecuteNonQuery();
                }
                // The staff id is cleared so the profit and loss branches below never carry it.
                objSQlComm.Parameters["@STAFFID"].Value = 0;
                // A profit is written as a credit to WIPID with the sign flipped: AMOUNT 50 is
                // stored as -50 with WIPCRID set.
                if (TRANSUBTYPE == "Profit" && AMOUNT != 0)
                {
                    objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Profit";
                    objSQlComm.Parameters["@WIPDRID"].Value = 0;
                    objSQlComm.Parameters["@WIPCRID"].Value = WIPID;
                    objSQlComm.Parameters["@NETAMOUNT"].Value = -AMOUNT;
                    objSQlComm.ExecuteNonQuery();
                }
                // A loss is written as a debit to WIPID, also with the sign flipped: AMOUNT -30 is
                // stored as 30 with WIPDRID set.
                if (TRANSUBTYPE == "Loss" && AMOUNT != 0)
                {
                    objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Loss";
                    objSQlComm.Parameters["@WIPDRID"].Value = WIPID;
                    objSQlComm.Parameters["@WIPCRID"].Value = 0;
                    objSQlComm.Parameters["@NETAMOUNT"].Value = -AMOUNT;
                    objSQlComm.ExecuteNonQuery();
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                // Unlike InsertWIP, the command is not disposed on this path.
                SQLTran.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Returns the ClientID of job intJID, or 0 when no job row is found. The query runs inside
        /// SQLTran, and any exception, not only a SqlException, rolls that transaction back and
        /// returns the value read so far.
        /// </summary>
        public int ClientIDByJobID(int intJID)
        {
            SqlCommand objSQlComm = new SqlCommand();
            string strSQL;
            int intClientID = 0;
            strSQL = "Select ClientID from job where ID=@JID";
            try
            {
                objSQlComm.Connection = this.Connection;
                // The command joins SQLTran so it can run on a connection that already has an open
                // transaction.
                objSQlComm.Transaction = SQLTran;
                if (this.Connection.State == ConnectionState.Closed)
                    this.Connection.Open();
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@JID", SqlDbType.Int));
                objSQlComm.Parameters["@JID"].Value = intJID;
                SqlDataReader dtrR = objSQlComm.ExecuteReader();
                // If several rows came back, the last one read would win; one row per ID gives
                // that job's client.
                while (dtrR.Read())
                    intClientID = int.Parse(dtrR[0].ToString());
                objSQlComm.Dispose();
                dtrR.Close();
                return intClientID;
            }
            catch (Exception)
            {
                // The rollback ends the shared transaction, so callers such as
                // InsertRecoveryProfitability go on with their own statements after it is gone.
                SQLTran.Rollback();
                return intClientID;
            }
        }
    }
}

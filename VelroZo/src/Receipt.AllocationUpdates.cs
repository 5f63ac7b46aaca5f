/*
 * Records the ledger side of a receipt: it posts discount journal rows per cost-centre allocation
 * and moves allocation and discount running totals on WIP and JOURNAL rows. Every method works on
 * a SqlCommand supplied by the caller. Each one clears that command's parameters, sets its
 * CommandText and executes it, so calls must run one after another on the same command. A method
 * returns true when it succeeds or has nothing to do. On a SqlException it stores the exception
 * text in ErrorMsg, disposes the shared command and returns false, so the caller cannot use that
 * command after a false result.
 */
using System;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
namespace VelroZo
{
    public partial class Receipt
    {

        #region Discount
        /// <summary>
        /// Inserts one JOURNAL row for each row of dblCostCentreAllocationDataTable. Each row
        /// debits the discount nominal (intDiscountID) with that row's AMOUNT and records the same
        /// figure as DISCAMOUNT, with ALLOCAMOUNT and CREDIT both zero. Header fields such as
        /// TRANID, CLIENTID, DocNO, TRANDATE and PERIODNO come from the receipt's fields and are
        /// the same on every row. Job and cost centre come from the allocation row.
        /// </summary>
        private bool InsertCostCentreContraDiscountJournal(SqlCommand objSQlComm)
        {
            // An exact zero discount skips the whole method, so nothing is inserted even when the
            // allocation table has rows.
            if (dblDiscAmount == 0)
                return true;
            objSQlComm.Parameters.Clear();
            try
            {
                string lstrsqlstmt = ""; double ldblDebitAmt = 0; double ldblAlloc = 0;
                foreach (DataRow dr in dblCostCentreAllocationDataTable.Rows)
                {
                    // The parameter set is rebuilt on every pass, so the previous row's parameters
                    // have to be removed before they are added again.
                    objSQlComm.Parameters.Clear();
                    // Convert.ToDateTime(null) yields DateTime.MinValue, so an unset document date
                    // picks the statement that leaves DOCDATE out of the column list entirely.
                    if (dtDocDate == Convert.ToDateTime(null))
                    {
                        lstrsqlstmt = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                        lstrsqlstmt += "TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                        lstrsqlstmt += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                        lstrsqlstmt += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                        lstrsqlstmt += " VALUES ";
                        lstrsqlstmt += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                        lstrsqlstmt += "@TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                        lstrsqlstmt += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                        lstrsqlstmt += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                    }
                    else
                    {
                        lstrsqlstmt = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                        lstrsqlstmt += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                        lstrsqlstmt += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                        lstrsqlstmt += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                        lstrsqlstmt += " VALUES ";
                        lstrsqlstmt += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                        lstrsqlstmt += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                        lstrsqlstmt += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                        lstrsqlstmt += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                    }

                    objSQlComm.CommandText = lstrsqlstmt;
                    objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                    // This test must match the one at the top of the loop: @DOCDATE is declared
                    // and filled only when the chosen statement refers to it.
                    if (dtDocDate != Convert.ToDateTime(null))
                        objSQlComm.Parameters.Add(new SqlParameter("@DOCDATE", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@HEADERNARRATION", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                    // COSTCENTREID, DEBIT, ALLOCAMOUNT and DISCAMOUNT are left unset here and
                    // filled further down from the current allocation row.
                    objSQlComm.Parameters["@TRANID"].Value = intTranID;
                    objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                    objSQlComm.Parameters["@JOBID"].Value = SetIntegerValue(dr["JOBID"].ToString());
                    objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                    objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                    objSQlComm.Parameters["@PayType"].Value = strPayType;
                    if (dtDocDate != Convert.ToDateTime(null))
                        objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
                    objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                    objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                    // Every row inserted here is typed Receipt with subtype Analysis, whatever the
                    // allocation row holds.
                    objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                    objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                    objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                    objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                    objSQlComm.Parameters["@NOMINALID"].Value = intDiscountID;
                    objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                    // The discount always goes on the debit side; credit is fixed at zero for
                    // these rows.
                    objSQlComm.Parameters["@CREDIT"].Value = 0d;
                    objSQlComm.Parameters["@NARRATION"].Value = "";
                    objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                    objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                    // An unset reconcile date (DateTime.MinValue) is stored as NULL instead of the
                    // minimum date.
                    if (ReconcileDate != Convert.ToDateTime(null))
                        objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                    else
                        objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;
                    objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                    objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                    objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                    objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                    // Worked example: a row with AMOUNT 25 and COSTID 0 inserts DEBIT 25,
                    // DISCAMOUNT 25 and ALLOCAMOUNT 0 against cost centre intDefaultCostID.
                    ldblDebitAmt = SetDoubleValue(dr["AMOUNT"].ToString());
                    ldblAlloc = SetDoubleValue(dr["ALLOCATION"].ToString());
                    // A zero cost id on the allocation row falls back to intDefaultCostID.
                    if (SetIntegerValue(dr["COSTID"].ToString()) == 0)
                    {
                        objSQlComm.Parameters["@COSTCENTREID"].Value = intDefaultCostID;
                    }
                    else
                    {
                        objSQlComm.Parameters["@COSTCENTREID"].Value = SetIntegerValue(dr["COSTID"].ToString());
                    }
                    objSQlComm.Parameters["@DEBIT"].Value = ldblDebitAmt;
                    objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0d;
                    objSQlComm.Parameters["@DISCAMOUNT"].Value = ldblDebitAmt;
                    // Rows are written one at a time, so a failure partway through leaves earlier
                    // rows from this loop already executed. Undoing them is up to whatever
                    // transaction the command carries.
                    objSQlComm.ExecuteNonQuery();

                    // The balance update runs once per inserted row with that row's amount. The
                    // nominal's movement is therefore the sum of the allocation rows, and only
                    // when boolRelateUser is set.
                    if (boolRelateUser == true)
                    {
                        // update Nominal and Analysis  netmovements if year is not closing
                        if (intPeriodNo != 9999 && strYearFlag != "L")
                            Functions.UpdateNomAnalBalance(objSQlComm, intDiscountID, 0, ldblDebitAmt);
                    }
                }
                // Also reached when the allocation table is empty, so no rows still counts as
                // success.
                return true;
            }
            catch (SqlException e)
            {
                // The command is disposed before returning false, so a caller that goes on to the
                // next update step with it will fail.
                ErrorMsg = e.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion Discount

        #region AllocationUpdates
        #region UpdateWIP
        /// <summary>
        /// Applies a change to a bill-type WIP row. ALLOCAMOUNT grows by (new − previous
        /// allocation), ALLOCDISC grows by (new − previous discount), and BALANCE falls by the
        /// allocation change only. Example: previous allocation 40 and new 100 gives a change of
        /// 60, so ALLOCAMOUNT +60 and BALANCE −60; a discount moving from 0 to 5 adds 5 to
        /// ALLOCDISC without touching BALANCE.
        /// </summary>
        private bool UpdateWIPAllocAmount(SqlCommand objSQlComm, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, int intWIPID)
        {
            // A WIP id of 0 means there is no WIP row; the method returns true without touching
            // the command.
            if (intWIPID == 0)
                return true;
            objSQlComm.Parameters.Clear();
            try
            {
                // Only rows typed Bill, Fees Journal or Sales Credit Note with subtype Bills
                // Raised are matched. Any other ID updates zero rows and the method still returns
                // true.
                string lstrsqlstmt = "UPDATE WIP SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, ALLOCDISC = ALLOCDISC + @ALLOCDISC, BALANCE = BALANCE - @ALLOCAMOUNT WHERE ID = @ID AND TRANTYPE IN('Bill', 'Fees Journal','Sales Credit Note') AND TRANSUBTYPE = 'Bills Raised'";
                objSQlComm.CommandText = lstrsqlstmt;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCDISC", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@ALLOCDISC"].Value = (dbldisc - dblPrevDisc);
                objSQlComm.Parameters["@ID"].Value = intWIPID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Allocation-only overload with no type or subtype filter: any WIP row with this ID is
        /// changed. Example: previous 50 and new 30 gives a change of −20, so ALLOCAMOUNT −20 and
        /// BALANCE +20. ALLOCDISC is left alone.
        /// </summary>
        private bool UpdateWIPAllocAmount(SqlCommand objSQlComm, double dblAllocAmt, double dblPrevAllocAmt, int intWIPID)
        {
            if (intWIPID == 0)
                return true;
            objSQlComm.Parameters.Clear();
            try
            {
                string lstrsqlstmt = "UPDATE WIP SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT,BALANCE = BALANCE - @ALLOCAMOUNT WHERE ID = @ID  ";
                objSQlComm.CommandText = lstrsqlstmt;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@ID"].Value = intWIPID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Variant for Bill rows with a negative GrossAmount and subtype Bills Raised. BALANCE
        /// falls by the allocation change as in the other variants. ALLOCAMOUNT and ALLOCDISC,
        /// however, are stored as the negation of (current value + change).
        /// </summary>
        private bool UpdateWIPAllocAmountNBill(SqlCommand objSQlComm, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, int intWIPID)
        {
            if (intWIPID == 0)
                return true;
            objSQlComm.Parameters.Clear();
            try
            {
                // Example: a stored ALLOCAMOUNT of 10 with an allocation change of 5 is written
                // back as −15, while BALANCE drops by 5. ALLOCDISC is treated the same way with
                // the discount change.
                string lstrsqlstmt = "UPDATE WIP SET ALLOCAMOUNT = -(ALLOCAMOUNT + @ALLOCAMOUNT), ALLOCDISC = -(ALLOCDISC + @ALLOCDISC), BALANCE = BALANCE - @ALLOCAMOUNT WHERE ID = @ID AND (TranType = 'Bill' AND GrossAmount < 0)  AND TRANSUBTYPE = 'Bills Raised'";
                objSQlComm.CommandText = lstrsqlstmt;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCDISC", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@ALLOCDISC"].Value = (dbldisc - dblPrevDisc);
                objSQlComm.Parameters["@ID"].Value = intWIPID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Same change-based arithmetic as the bill variant, but the target is a WIP row typed
        /// Receipt with a positive GrossAmount. No subtype is checked.
        /// </summary>
        private bool UpdateWIPAllocAmountReceipt(SqlCommand objSQlComm, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, int intWIPID)
        {
            if (intWIPID == 0)
                return true;
            objSQlComm.Parameters.Clear();
            try
            {
                string lstrsqlstmt = "UPDATE WIP SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, ALLOCDISC = ALLOCDISC + @ALLOCDISC, BALANCE = BALANCE - @ALLOCAMOUNT WHERE ID = @ID AND TranType = 'Receipt' AND GrossAmount >0 ";
                objSQlComm.CommandText = lstrsqlstmt;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCDISC", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@ALLOCDISC"].Value = (dbldisc - dblPrevDisc);
                objSQlComm.Parameters["@ID"].Value = intWIPID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Sets the discount on the Receipt WIP rows tied to a journal entry and job. Despite its
        /// name, intWIPID is compared with WIP.JOURNALID here, not with WIP.ID. When matching rows
        /// exist, their ALLOCDISC is overwritten; when none exist, a zero-amount Receipt WIP row is
        /// inserted to carry the discount.
        /// </summary>
        private bool UpdateWIPDiscAmount(SqlCommand objSQlComm, double dbldisc, int intWIPID, int intCLIENT, int intJOB)
        {
            if (intWIPID == 0)
                return true;
            string lstrsqlstmt = "";
            objSQlComm.Parameters.Clear();
            try
            {
                lstrsqlstmt = "SELECT ID FROM WIP WHERE JOURNALID = @ID AND TRANTYPE = 'Receipt' AND JOBID = @JOBID";
                objSQlComm.CommandText = lstrsqlstmt;
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ID"].Value = intWIPID;
                objSQlComm.Parameters["@JOBID"].Value = intJOB;
                SqlDataReader reader = null;
                // The reader only counts matches and is closed before the same command runs its
                // next statement. Leaving it open would block the following ExecuteNonQuery on the
                // connection.
                reader = objSQlComm.ExecuteReader();
                int n = 0;
                while (reader.Read())
                {
                    n++;
                }
                reader.Close();
                // Any match takes the update path, and all matching rows for that journal entry
                // and job are updated, not just the first.
                if (n > 0)
                {
                    lstrsqlstmt = "";
                    // ALLOCDISC is assigned outright here, not increased by a change as in the
                    // other WIP methods, so dbldisc must be the full discount.
                    lstrsqlstmt = "UPDATE WIP SET ALLOCDISC = @ALLOCDISC WHERE JOURNALID = @ID AND TRANTYPE = 'Receipt' AND JOBID = @JOBID";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = lstrsqlstmt;
                    objSQlComm.Parameters.Add(new SqlParameter("@ALLOCDISC", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQlComm.Parameters["@ALLOCDISC"].Value = dbldisc;
                    objSQlComm.Parameters["@ID"].Value = intWIPID;
                    objSQlComm.Parameters["@JOBID"].Value = intJOB;
                    objSQlComm.ExecuteNonQuery();
                    return true;
                }
                //insert into WIPSTABLE
                lstrsqlstmt = "";
                // Reached only when no Receipt WIP row exists for this journal entry and job.
                lstrsqlstmt = "INSERT INTO WIP(COSTCENTREID, JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
                lstrsqlstmt += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
                lstrsqlstmt += "VATAMOUNT, GROSSAMOUNT, BALANCE,ALLOCAMOUNT,";
                lstrsqlstmt += "DISCPERCENT, DISCAMOUNT, ALLOCDISC, ";
                lstrsqlstmt += "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                lstrsqlstmt += " VALUES ";
                lstrsqlstmt += "(@COSTCENTREID, @JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
                lstrsqlstmt += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
                lstrsqlstmt += "@GROSSAMOUNT, @BALANCE, @ALLOCAMOUNT,";
                lstrsqlstmt += "@DISCPERCENT, @DISCAMOUNT, @ALLOCDISC,";
                lstrsqlstmt += "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                objSQlComm.Parameters.Clear();
                objSQlComm.CommandText = lstrsqlstmt;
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
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCDISC", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                // JOURNALID is set to intWIPID, so a later call with the same journal entry and
                // job finds this row in the SELECT and updates it instead of inserting a second
                // one.
                objSQlComm.Parameters["@COSTCENTREID"].Value = intDefaultCostID;
                objSQlComm.Parameters["@JOURNALID"].Value = intWIPID;
                objSQlComm.Parameters["@DOCNO"].Value = DocNo;
                objSQlComm.Parameters["@REFNO"].Value = RefNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                // With an empty subtype and zero gross amount, this row is not matched by the
                // Bills Raised filters or by the GrossAmount > 0 filter of the Receipt variant.
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "";
                objSQlComm.Parameters["@TRANDATE"].Value = TranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                objSQlComm.Parameters["@PARENTCLIENTID"].Value = ParentClientID;
                objSQlComm.Parameters["@CLIENTID"].Value = intCLIENT;
                objSQlComm.Parameters["@JOBID"].Value = intJOB;
                objSQlComm.Parameters["@WIPDRID"].Value = 0;
                objSQlComm.Parameters["@WIPCRID"].Value = 0;
                // All money columns start at zero, so the row carries only the discount in
                // ALLOCDISC and has no effect on balance.
                objSQlComm.Parameters["@NETAMOUNT"].Value = 0;
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@VATAMOUNT"].Value = 0;
                objSQlComm.Parameters["@BALANCE"].Value = 0;
                objSQlComm.Parameters["@GROSSAMOUNT"].Value = 0;
                objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@ALLOCDISC"].Value = dbldisc;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion UpdateWIP

        #region UpdateJournal
        /// <summary>
        /// Adds the change in allocation and the change in discount to a JOURNAL row. Example:
        /// previous allocation 100 and new 80, with discount 5 both times, gives ALLOCAMOUNT −20
        /// and DISCAMOUNT +0. Unlike the WIP methods, there is no early return for an id of 0.
        /// </summary>
        private bool UpdateJournalAllocAmount(SqlCommand objSQlComm, int intJournalID, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string lstrsqlstmt = "UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT,  DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT WHERE ID = @ID ";
                objSQlComm.CommandText = lstrsqlstmt;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@DISCAMOUNT"].Value = (dbldisc - dblPrevDisc);
                objSQlComm.Parameters["@ID"].Value = intJournalID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Removes an earlier allocation from a JOURNAL row. ALLOCAMOUNT drops by allocation plus
        /// discount, and DISCAMOUNT drops by the discount. Example: an old allocation of 90 with a
        /// discount of 10 takes 100 off ALLOCAMOUNT and 10 off DISCAMOUNT.
        /// </summary>
        private bool UpdateBillAllocAmount(SqlCommand objSQlComm, double OldAllocation, double OldDiscount, int intJournalID, string strTranType)
        {
            // The result is carried in boolUpdated so that success and failure both leave through
            // the single return after the try block.
            bool boolUpdated = false;
            objSQlComm.Parameters.Clear();
            try
            {

                string lstrsqlstmt = "";
                lstrsqlstmt = "UPDATE JOURNAL SET ALLOCAMOUNT = ALLOCAMOUNT-@ALLOCAMOUNT,  DISCAMOUNT = DISCAMOUNT-@DISCAMOUNT WHERE ID = @ID ";
                objSQlComm.CommandText = lstrsqlstmt;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                // The discount is counted inside the amount taken off ALLOCAMOUNT, as well as
                // being taken off DISCAMOUNT separately.
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (OldAllocation + OldDiscount);
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters["@DISCAMOUNT"].Value = (OldDiscount);
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ID"].Value = intJournalID;
                objSQlComm.ExecuteNonQuery();
                boolUpdated = true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                boolUpdated = false;
            }
            return boolUpdated;
        }
        /// <summary>
        /// Sets ALLOCAMOUNT and DISCAMOUNT on the JOURNAL row straight to zero, whatever they held,
        /// instead of subtracting earlier amounts.
        /// </summary>
        private bool UpdateJournalAllocAmount(SqlCommand objSQlComm, int intJournalID, string strTranType)
        {
            bool boolUpdated = false;
            objSQlComm.Parameters.Clear();
            try
            {

                string lstrsqlstmt = "";

                // Because this overwrites instead of adjusting, every allocation ever recorded
                // against the row is cleared, not only the one being reversed.
                lstrsqlstmt = "UPDATE JOURNAL SET ALLOCAMOUNT = 0,  DISCAMOUNT =0 WHERE ID = @ID ";
                objSQlComm.CommandText = lstrsqlstmt;

                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ID"].Value = intJournalID;
                objSQlComm.ExecuteNonQuery();
                boolUpdated = true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                boolUpdated = false;
            }
            return boolUpdated;
        }
        #endregion UpdateJournal
        #endregion AllocationUpdates
    }
}

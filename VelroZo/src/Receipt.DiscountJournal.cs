/*
 * Writes the discount side of a receipt into the JOURNAL table through a SqlCommand supplied by
 * the caller, using two parameterised INSERT routines on the Receipt class.
 * InsertCostCentreDiscountJournal writes one credit row per row of
 * dblCostCentreAllocationDataTable against intAnalysisID. InsertContraDiscountJournal writes a
 * single debit row for dblDiscAmount against intDiscountID. Both take their header values from
 * fields of the class: transaction, client, document and reference numbers, dates, period, year
 * flag and user. Both do nothing when dblDiscAmount is 0, and both may pass the amount on to
 * Functions.UpdateNomAnalBalance. On a SqlException each stores the text in ErrorMsg, disposes the
 * command it was given and returns false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VelroZo
{
    public partial class Receipt
    {
        /// <summary>
        /// Returns true once every allocation row has been inserted, or at once when there is no
        /// discount, and false on the first SqlException. With an empty allocation table the loop
        /// body never runs, so true is returned and nothing is credited, even when dblDiscAmount is
        /// not zero.
        /// </summary>
        private bool InsertCostCentreDiscountJournal(SqlCommand objSQlComm)
        {
            string strSQL;
            // A zero discount returns before Parameters.Clear, so the caller's command comes back
            // untouched, with its existing parameters still on it.
            if (dblDiscAmount == 0)
            {
                return (true);
            }
            objSQlComm.Parameters.Clear();
            try
            {
                strSQL = "";
                double dblCurrentCostAmount = 0;
                double dblCurrentCostAllocation = 0;
                // Each allocation row becomes its own journal line. For example, rows with AMOUNT
                // 30 and 20 produce two inserts, CREDIT 30 and CREDIT 20, each under that row's
                // cost centre and job. The contra method then posts one DEBIT equal to
                // dblDiscAmount.
                foreach (DataRow dr in dblCostCentreAllocationDataTable.Rows)
                {
                    // The same parameter names are added again on every pass, so the collection
                    // must be emptied first; otherwise the second Add of @COSTCENTREID would
                    // duplicate a name. Clearing also drops anything left on the shared command by
                    // the previous pass.
                    objSQlComm.Parameters.Clear();

                    // Convert.ToDateTime(null) yields DateTime.MinValue, which stands for "no
                    // document date". In that case DOCDATE is left out of both the column list and
                    // the VALUES list, and that column is the only difference between the two SQL
                    // texts.
                    if (dtDocDate == Convert.ToDateTime(null))
                    {
                        strSQL = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                        strSQL += "TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                        strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                        strSQL += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                        strSQL += " VALUES ";
                        strSQL += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                        strSQL += "@TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                        strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                        strSQL += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                    }
                    else
                    {
                        strSQL = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                        strSQL += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                        strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                        strSQL += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                        strSQL += " VALUES ";
                        strSQL += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                        strSQL += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                        strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                        strSQL += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                    }
                    
                    // The text is set on every pass, so the insert is back in place even after the
                    // previous pass handed this command to Functions.UpdateNomAnalBalance.
                    objSQlComm.CommandText = strSQL;
                    //Set Variables
                    objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                    // @DOCDATE is added, and later assigned, under the same test that chose the
                    // SQL text. If these checks disagreed, the statement could name @DOCDATE
                    // without it being supplied, and executing it would raise a SqlException.
                    if (dtDocDate != Convert.ToDateTime(null)) objSQlComm.Parameters.Add(new SqlParameter("@DOCDATE", SqlDbType.DateTime));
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

                    //Assign Values

                    objSQlComm.Parameters["@TRANID"].Value = intTranID;
                    objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                    // Row cells are turned into text with ToString before conversion, so a DBNull
                    // cell reaches SetIntegerValue as an empty string.
                    objSQlComm.Parameters["@JOBID"].Value = SetIntegerValue(dr["JOBID"].ToString());
                    objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                    objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                    objSQlComm.Parameters["@PayType"].Value = strPayType;
                    if (dtDocDate != Convert.ToDateTime(null)) objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
                    objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                    objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                    objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                    objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                    objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                    objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                    // Nominal and analysis are the reverse of the contra line. Here NOMINALID is
                    // intAnalysisID and ANALYSISID is intDiscountID, while
                    // InsertContraDiscountJournal uses intDiscountID as nominal and intAnalysisID
                    // as analysis.
                    objSQlComm.Parameters["@NOMINALID"].Value = intAnalysisID;
                    objSQlComm.Parameters["@ANALYSISID"].Value = intDiscountID;
                    objSQlComm.Parameters["@DEBIT"].Value = 0;
                    objSQlComm.Parameters["@NARRATION"].Value = "";
                    objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                    objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                    objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                    objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                    objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                    // The row's AMOUNT becomes both CREDIT and DISCAMOUNT of this journal line,
                    // and is also the amount sent to the balance update below.
                    dblCurrentCostAmount = SetDoubleValue(dr["AMOUNT"].ToString());
                    dblCurrentCostAllocation = SetDoubleValue(dr["ALLOCATION"].ToString());

                    // A COSTID of 0 falls back to intDefaultCostID. For example, COSTID 0 with
                    // intDefaultCostID 5 posts to cost centre 5, while COSTID 12 posts to 12.
                    // Unlike the contra method, this choice is made per row and changes no field.
                    if (SetIntegerValue(dr["COSTID"].ToString()) == 0)
                    {
                        objSQlComm.Parameters["@COSTCENTREID"].Value = intDefaultCostID;
                    }
                    else
                    {
                        objSQlComm.Parameters["@COSTCENTREID"].Value = SetIntegerValue(dr["COSTID"].ToString());
                    }

                    objSQlComm.Parameters["@CREDIT"].Value = dblCurrentCostAmount;
                    objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                    objSQlComm.Parameters["@DISCAMOUNT"].Value = dblCurrentCostAmount;
                    objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                    // MinValue again means "no date" and is sent as DBNull, because
                    // DateTime.MinValue lies below the range of SQL Server's datetime type, which
                    // starts in 1753.
                    if (ReconcileDate != Convert.ToDateTime(null)) objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                    else objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;

                    // Each row is executed before the next is built. If a later row fails, the
                    // earlier rows have already been sent through this command's connection.
                    objSQlComm.ExecuteNonQuery();


                    // Balances are updated only when boolRelateUser is set, the period is not 9999
                    // and the year flag is not "L"; otherwise only the journal row is written.
                    // Here the row amount goes in the third argument, with 0 in the fourth.
                    if (boolRelateUser)
                    {
                        if ((intPeriodNo != 9999) && (strYearFlag != "L")) Functions.UpdateNomAnalBalance(objSQlComm, intAnalysisID, dblCurrentCostAmount, 0);
                    }
                }
                return (true);
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught; any other exception type reaches the caller. The
                // caller's command is disposed here, so it cannot be reused after a false result.
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return (false);
            }
        }

        /// <summary>
        /// Posts the debit side of the discount as one JOURNAL row for the full dblDiscAmount, with
        /// intDiscountID as nominal. Returns true on success or when there is no discount, and
        /// false after a SqlException.
        /// </summary>
        private bool InsertContraDiscountJournal(SqlCommand objSQlComm)
        {
            string strSQL;
            // As in the cost centre method, a zero discount returns before the parameters are
            // cleared.
            if (dblDiscAmount == 0)
            {
                return (true);
            }
            objSQlComm.Parameters.Clear();
            try
            {
                // Same DOCDATE rule as above: a MinValue document date removes the column and its
                // parameter from the insert.
                if (dtDocDate == Convert.ToDateTime(null))
                {
                    strSQL = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                    strSQL += "TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                    strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                    strSQL += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                    strSQL += " VALUES ";
                    strSQL += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                    strSQL += "@TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                    strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                    strSQL += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                }
                else
                {
                    strSQL = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                    strSQL += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                    strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                    strSQL += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                    strSQL += " VALUES ";
                    strSQL += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                    strSQL += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                    strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                    strSQL += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                }
                objSQlComm.CommandText = strSQL;
                //Set Variables
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                if (dtDocDate != Convert.ToDateTime(null)) objSQlComm.Parameters.Add(new SqlParameter("@DOCDATE", SqlDbType.DateTime));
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

                //Assign Values
                if (intCostCentreID == 0) intCostCentreID = intDefaultCostID;
                // If intCostCentreID was 0, it has just been replaced by intDefaultCostID. The
                // change stays on the field, so later code on this Receipt sees the default id
                // instead of 0.
                objSQlComm.Parameters["@COSTCENTREID"].Value = intCostCentreID;
                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                if (dtDocDate != Convert.ToDateTime(null)) objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
                objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                objSQlComm.Parameters["@NOMINALID"].Value = intDiscountID;
                objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                // Trace: a dblDiscAmount of 50 gives one row with DEBIT 50, CREDIT 0 and
                // DISCAMOUNT 50 under nominal intDiscountID.
                objSQlComm.Parameters["@DEBIT"].Value = dblDiscAmount;
                objSQlComm.Parameters["@CREDIT"].Value = 0;
                objSQlComm.Parameters["@NARRATION"].Value = "";
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = dblDiscAmount;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                if (ReconcileDate != Convert.ToDateTime(null)) objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                else objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                objSQlComm.ExecuteNonQuery();

                if (boolRelateUser)
                {
                    // Here the discount goes in as the fourth argument, with 0 as the third, the
                    // reverse of the cost centre method's per-row call. The same boolRelateUser,
                    // period 9999 and "L" guards apply.
                    if ((intPeriodNo != 9999) && (strYearFlag != "L")) Functions.UpdateNomAnalBalance(objSQlComm, intDiscountID, 0, dblDiscAmount);
                }
                return (true);
            }
            catch (SqlException ex)
            {
                // Same failure handling as the cost centre method: the text is kept in ErrorMsg
                // and the caller's command is disposed before returning false.
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return (false);
            }
        }

    }
}

/*
 * Writes and removes receipt rows in the JOURNAL table through one SqlCommand that the caller
 * passes in, and each method resets it by clearing its parameters and replacing its CommandText.
 * The two insert methods build the same parameterised INSERT and fill it from the Receipt fields;
 * the second takes gross, allocated, discount, cost centre and job from its arguments. Both mark
 * the row as a "Receipt"/"Control" debit with credit 0 and may then pass the nominal to
 * Functions.UpdateNomAnalBalance. UpdateControlAnalysisID sets the ANALYSISID of the row whose ID
 * is intID from the split-line table, and DeleteAnalysisRecords clears a transaction's receipt
 * rows except "Master Control" ones. Each method stores the text of a SqlException in ErrorMsg and
 * returns false; other exceptions reach the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class Receipt
    {
        /// <summary>
        /// Inserts the control row for the whole receipt from the header fields as they stand.
        /// Before binding, a cost centre of 0 is replaced by intDefaultCostID, and because this
        /// writes to the field intCostCentreID itself, later calls on the same instance also see
        /// the default. Returns true once the insert and any balance step have run, and false with
        /// ErrorMsg set if SQL Server raised an error.
        /// </summary>
        private bool InsertControlReceipt(SqlCommand objSQlComm)
        {
            // The command is shared with the caller's other steps, so parameters left from an
            // earlier statement are removed before these are added.
            objSQlComm.Parameters.Clear();
            try
            {
                string strInsert;

                // -----------------------------------------------------------------------------
                // Insert The NEW Control Receipt
                // -----------------------------------------------------------------------------
                strInsert  = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                strInsert += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                strInsert += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NETAMOUNT, GROSSAMOUNT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                strInsert += "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,CONVERSIONRATE,RECONCILED,RECONCILEDATE)";
                strInsert += " VALUES ";
                strInsert += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                strInsert += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                strInsert += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NETAMOUNT, @GROSSAMOUNT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                strInsert += "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@CONVERSIONRATE,@RECONCILED,@RECONCILEDATE)";
                strInsert += "SELECT @@IDENTITY AS AUTOID";

                // The column list and the VALUES list match by position, not by name, so a column
                // added to one list has to be added to the other at the same place.
                objSQlComm.CommandText = strInsert;

                // JOURNAL TABLE -------------------------------------------------
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                // Each placeholder in the text needs a parameter here with the same name; only the
                // types are set now, and values are assigned below by name. The Decimal parameters
                // receive double values from the fields.
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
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
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));


                // CHECK FOR COSTCENTRE NULL  --------------------------------------------
                if (intCostCentreID == 0) intCostCentreID = intDefaultCostID;

                // JOURNAL TABLE -------------------------------------------------
                objSQlComm.Parameters["@COSTCENTREID"].Value    = intCostCentreID;
                // COSTCENTREID above was bound after the zero check, so it is 0 only if
                // intDefaultCostID is itself 0.
                objSQlComm.Parameters["@TRANID"].Value          = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value        = intClientID;
                objSQlComm.Parameters["@JOBID"].Value           = intJobID;
                objSQlComm.Parameters["@DocNO"].Value           = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value           = strRefNo;
                objSQlComm.Parameters["@PayType"].Value         = strPayType;
                objSQlComm.Parameters["@DOCDATE"].Value         = dtDocDate;
                objSQlComm.Parameters["@TRANDATE"].Value        = dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value        = intPeriodNo;
                // TRANTYPE "Receipt" matches the filter in DeleteAnalysisRecords, and "Control" is
                // not "Master Control", so rows written here are among those that method deletes
                // for the same TRANID.
                objSQlComm.Parameters["@TRANTYPE"].Value        = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value     = "Control";                
                objSQlComm.Parameters["@HEADERTOTAL"].Value     = dblHeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                objSQlComm.Parameters["@NOMINALID"].Value       = intNominalID;
      
                // A client ID above zero uses the row's own analysis ID; 0 or any negative value
                // falls back to intNonDebtorsID.
                if (intClientID > 0)
                    objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                else
                    objSQlComm.Parameters["@ANALYSISID"].Value = intNonDebtorsID;

                // The control row is always a pure debit of the gross amount; e.g. gross 120.00
                // with net 100.00 writes DEBIT 120.00, CREDIT 0, NETAMOUNT 100.00, GROSSAMOUNT
                // 120.00.
                objSQlComm.Parameters["@DEBIT"].Value           = dblGrossAmount;
                objSQlComm.Parameters["@CREDIT"].Value          = 0;
                objSQlComm.Parameters["@NETAMOUNT"].Value       = dblNetAmount;
                objSQlComm.Parameters["@GROSSAMOUNT"].Value     = dblGrossAmount;
                objSQlComm.Parameters["@NARRATION"].Value       = strNarration;
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value     = dblAllocAmount;
                objSQlComm.Parameters["@DISCAMOUNT"].Value      = dblDiscAmount;
                objSQlComm.Parameters["@YEARFLAG"].Value        = strYearFlag;
                objSQlComm.Parameters["@CREATEDBY"].Value       = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value       = System.DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value   = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value   = System.DateTime.Now;
                objSQlComm.Parameters["@CONVERSIONRATE"].Value  = ConversionRate;
                objSQlComm.Parameters["@RECONCILED"].Value      = Reconciled;
                // Convert.ToDateTime(null) gives DateTime.MinValue, so an unset ReconcileDate is
                // written as SQL NULL rather than that date, which is below the range SQL Server's
                // datetime type can store.
                if (ReconcileDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value   = ReconcileDate;
                else
                    objSQlComm.Parameters["@RECONCILEDATE"].Value   = DBNull.Value;            

                // The row is written before the balance step below, so a SqlException here leaves
                // the nominal balance untouched.
                objSQlComm.ExecuteNonQuery();


                // ----------------------------------------------------------------
                // Filter the data back to Relate user
                // ----------------------------------------------------------------
                if (boolRelateUser)
                {
                    // Rows with period 9999 or year flag "L" are still written to the journal but
                    // leave nominal balances unchanged. The balance moves by the gross amount that
                    // the row debits.
                    if (intPeriodNo != 9999 && strYearFlag != "L")
                        Functions.UpdateNomAnalBalance(objSQlComm, intNominalID, 0.0, dblGrossAmount);

                }

                // True is returned whether or not the balance step ran, e.g. for a user who is not
                // a Relate user or for period 9999.
                return true;
            }
            catch (SqlException SQLErr)
            {
                  // The whole exception text, including the stack trace, goes into ErrorMsg; the
                  // method itself shows nothing to the user.
                  ErrorMsg = SQLErr.ToString();
                  return false;
            }
        }

        /// <summary>
        /// Inserts one control row for a single cost-centre and job portion of a receipt, taking
        /// the amounts, cost centre and job from its arguments and every other column from the
        /// Receipt fields. A Cost of 0 becomes intDefaultCostID only in the local argument, so the
        /// field intCostCentreID is left alone. NETAMOUNT is also set to Gross; e.g. Gross 50,
        /// Alloc 30, Discount 2 gives DEBIT 50, NETAMOUNT 50, GROSSAMOUNT 50, ALLOCAMOUNT 30,
        /// DISCAMOUNT 2.
        /// </summary>
        private bool InsertCostCentreControlReceipt(SqlCommand objSQlComm, double Gross, double Alloc, double Discount, int Cost, int Job)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strInsert;

                // -----------------------------------------------------------------------------
                // Insert The NEW Control Receipt
                // -----------------------------------------------------------------------------
                strInsert = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                // The SQL text is identical to InsertControlReceipt's, so a column change has to
                // be made in both places.
                strInsert += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                strInsert += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NETAMOUNT, GROSSAMOUNT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                strInsert += "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,CONVERSIONRATE,RECONCILED,RECONCILEDATE)";
                strInsert += " VALUES ";
                strInsert += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                strInsert += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                strInsert += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NETAMOUNT, @GROSSAMOUNT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                strInsert += "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@CONVERSIONRATE,@RECONCILED,@RECONCILEDATE)";
                strInsert += "SELECT @@IDENTITY AS AUTOID";

                objSQlComm.CommandText = strInsert;

                // JOURNAL TABLE -------------------------------------------------
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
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
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));


                // CHECK FOR COSTCENTRE NULL  --------------------------------------------
                if (Cost == 0) Cost = intDefaultCostID;

                // JOURNAL TABLE -------------------------------------------------
                objSQlComm.Parameters["@COSTCENTREID"].Value = Cost;
                // TRANID and CLIENTID come from the instance, so every portion row written for one
                // receipt shares the same TRANID and is removed together by DeleteAnalysisRecords.
                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = Job;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
                objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Control";
                objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                objSQlComm.Parameters["@NOMINALID"].Value = intNominalID;

                // The analysis ID is chosen from the client ID exactly as in InsertControlReceipt
                // and does not depend on Cost or Job.
                if (intClientID > 0)
                    objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                else
                    objSQlComm.Parameters["@ANALYSISID"].Value = intNonDebtorsID;

                objSQlComm.Parameters["@DEBIT"].Value = Gross; 
                objSQlComm.Parameters["@CREDIT"].Value = 0; 
                objSQlComm.Parameters["@NETAMOUNT"].Value = Gross;
                objSQlComm.Parameters["@GROSSAMOUNT"].Value = Gross;
                objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = Alloc;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = Discount;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                if (ReconcileDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                else
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;

                objSQlComm.ExecuteNonQuery();


                // ----------------------------------------------------------------
                // Filter the data back to Relate user
                // ----------------------------------------------------------------
                if (boolRelateUser)
                {
                    // Same period and year-flag rule as InsertControlReceipt, but the balance of
                    // intNominalID moves by this portion's Gross, so one call per portion moves it
                    // by the sum of the portions.
                    if (intPeriodNo != 9999 && strYearFlag != "L")
                        Functions.UpdateNomAnalBalance(objSQlComm, intNominalID, 0.0, Gross);

                }

                return true;
            }
            catch (SqlException SQLErr)
            {
                ErrorMsg = SQLErr.ToString();
                return false;
            }
        }


        /// <summary>
        /// Sets the ANALYSISID of the journal row whose ID is intID from the lines in
        /// dblSplitDataTable, so intID must already hold that row's ID. A line counts only when its
        /// GROSS cell is non-empty; a DBNull cell converts to an empty string and is skipped. With
        /// exactly one counted line, the value written is the SetIntegerValue result of its NomID;
        /// with none, or with two or more, 0 is written. If the table is null, the method returns
        /// true without touching the database.
        /// </summary>
        private bool UpdateControlAnalysisID(SqlCommand objSQlComm)
        {
            // Stays 0 unless a counted line has a non-empty NomID, so a single valued line with a
            // blank NomID also writes 0.
            int intControlNomID = 0;
            int intlineCount = 0;

            // ----------------------------------------------------------------
            // The control transaction has a NomID == 0, but in this case we 
            // need to attach the control to the first line with a value to
            // maintain the Relation between the Control
            // ----------------------------------------------------------------
            if (dblSplitDataTable == null)
                return true;
            else
            {

                // Example: lines (GROSS "100", NomID "12") and (GROSS "", NomID "15") count once
                // and write the SetIntegerValue result of "12"; adding a line (GROSS "40", NomID
                // "20") makes the count 2, and 0 is written instead.
                foreach (DataRow dr in dblSplitDataTable.Rows)
                {
                    if (dr["GROSS"].ToString() != "")
                    {
                        // The value is overwritten on every counted line, so it holds the last
                        // valued line's NomID, and that value survives only when there is one such
                        // line.
                        if (dr["NomID"].ToString() != "")
                            intControlNomID = SetIntegerValue(dr["NomID"]);

                        // Counting continues even when NomID is blank, so a second valued line
                        // without a NomID still forces the result to 0.
                        intlineCount++;
                    }
                    else
                        continue;
                }

                // ----------------------------------------------------------------
                // If there was more than one line then Control is Cost centre
                // ----------------------------------------------------------------
                if (intlineCount > 1)
                    intControlNomID = 0;

            }


            // The early return for a null table comes before this reset, so in that case the
            // command keeps whatever parameters the previous step left.
            objSQlComm.Parameters.Clear();

            try
            {
                string strUpdate;

                // -----------------------------------------------------------------------------
                // Update the used Control Receipt
                // -----------------------------------------------------------------------------
                strUpdate = "UPDATE JOURNAL SET ANALYSISID = @ANALYSISID WHERE ID = @ID";

                objSQlComm.CommandText = strUpdate;
                objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                objSQlComm.Parameters["@ANALYSISID"].Value = intControlNomID;

                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                // intID is not set in this method; if no row has that ID, the UPDATE affects
                // nothing and the method still returns true.
                objSQlComm.Parameters["@ID"].Value = intID;

                objSQlComm.ExecuteNonQuery();
           

                return true;
            }
            catch (SqlException SQLErr)
            {
                ErrorMsg = SQLErr.ToString();
                return false;
            }            
        }

        /// <summary>
        /// Removes every JOURNAL row with TRANTYPE "Receipt" and TRANID equal to intTranID except
        /// rows whose TRANSUBTYPE is "Master Control". The "Control" rows written by both insert
        /// methods are removed too. Returns true even when no row matched, and false with ErrorMsg
        /// set on a SqlException.
        /// </summary>
        private bool DeleteAnalysisRecords(SqlCommand objSQlComm)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strDelete;


                // -----------------------------------------------------------------------------
                // Delete all Journal Items but controls
                // -----------------------------------------------------------------------------
                    strDelete = "DELETE FROM JOURNAL WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE <> 'Master Control'";
                    // Under SQL comparison rules, a row whose TRANSUBTYPE is NULL does not satisfy
                    // the <> test, so such rows are kept along with the "Master Control" ones.
                    objSQlComm.CommandText = strDelete;
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                    objSQlComm.Parameters["@TRANID"].Value = intTranID;
                    // Because of the TRANTYPE filter, rows of other transaction types that share
                    // this TRANID stay in place.
                    objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException SQLErr)
            {
                ErrorMsg = SQLErr.ToString();
                return false;
            }
        }

    }
}

/*
 * Posts a receipt's discount to the Journal table as two balancing rows. InsertDiscJournal credits
 * the discount with the analysis ID as nominal and the discount ID as analysis.
 * InsertContraDiscJournal debits the same amount with the two IDs swapped. Both methods take a
 * caller's command, clear its parameters and read the amounts, IDs, dates and currency factor from
 * fields that the rest of the class fills in beforehand. The two fees-balance methods rebuild
 * client and per-job fees balances through per-client work tables, using the class connection and
 * the SaveTran transaction. Small helpers round values, find a receipt's cost centre, list a
 * receipt's discounted rows and read a dated currency rate.
 */
using System;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class Receipt
    {
        //Insert Discount Data
        private bool InsertDiscJournal(SqlCommand objSQlComm)
        {
            // A zero discount writes nothing and still reports success, so callers can always run
            // this pair without first checking the amount.
            if (dbl_DAmt == 0)
                return true;

            // The caller's command may still hold the parameters of its previous statement, so
            // they are cleared before the full set for this insert is added again.
            objSQlComm.Parameters.Clear();

            SqlConnection objConn = new SqlConnection(this.Connection.ConnectionString);

            if (objConn.State == ConnectionState.Closed)
                objConn.Open();
            
            // Only SqlException is caught. Any other exception passes to the caller, and the
            // connection opened above is then left open.
            try
            {
                string strSQL = "";

                // Credit Entry
                strSQL = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                strSQL = strSQL + "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                strSQL = strSQL + "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,CONVDEBIT,CONVCREDIT,CONVDISCAMOUNT, ";
                strSQL = strSQL + "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQL = strSQL + " VALUES ";
                strSQL = strSQL + "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                strSQL = strSQL + "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                strSQL = strSQL + "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,@CONVDEBIT,@CONVCREDIT,@CONVDISCAMOUNT, ";
                strSQL = strSQL + "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                // Convert.ToDateTime(null) is DateTime.MinValue. @DOCDATE is filled with the date
                // only when it differs from that value, and is NULL otherwise.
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
                objSQlComm.Parameters.Add(new SqlParameter("@CONVDEBIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVCREDIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVDISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                // This assigns the field, not a local value. The default cost centre therefore
                // stays in place for the contra entry.
                if (int_CostCentreID == 0)
                    int_CostCentreID = intDefaultCostID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = int_CostCentreID;
                objSQlComm.Parameters["@TRANID"].Value = int_TranID;
                objSQlComm.Parameters["@CLIENTID"].Value = int_CID;
                objSQlComm.Parameters["@JOBID"].Value = int_JID;
                objSQlComm.Parameters["@DocNO"].Value = str_DocNo;
                objSQlComm.Parameters["@REFNO"].Value = str_RefNo;
                objSQlComm.Parameters["@PayType"].Value = str_PayType;
                if (dt_DocDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@DOCDATE"].Value = dt_DocDate;
                else
                    objSQlComm.Parameters["@DOCDATE"].Value = DBNull.Value;
                objSQlComm.Parameters["@TRANDATE"].Value = dt_TranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = int_PeriodNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                // The header total and header narration are copied unchanged onto the discount
                // row, so every row of the receipt carries the same header values.
                objSQlComm.Parameters["@HEADERTOTAL"].Value = dbl_HeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = str_HeaderNarration;
                // On the credit side the analysis ID goes into NOMINALID and the discount ID into
                // ANALYSISID. The contra entry swaps them, so the two rows mirror each other.
                objSQlComm.Parameters["@NOMINALID"].Value = int_AnalysisID;
                objSQlComm.Parameters["@ANALYSISID"].Value = int_DiscountID;
                objSQlComm.Parameters["@DEBIT"].Value = 0;
                // The discount is written as the credit and also as DISCAMOUNT. The debit and the
                // allocated amount are zero.
                objSQlComm.Parameters["@CREDIT"].Value = dbl_DAmt;
                objSQlComm.Parameters["@NARRATION"].Value = "";
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = dbl_DAmt;
                objSQlComm.Parameters["@CONVDEBIT"].Value = 0;
                // Converted values are the discount times the currency factor, rounded to two
                // places by Round. For example, 10 × 0.8125 = 8.125 becomes 8.13. With a factor of
                // 0, both CONV columns are 0.
                objSQlComm.Parameters["@CONVCREDIT"].Value = Round(dbl_DAmt * dblCurrencyFactor, 2);
                objSQlComm.Parameters["@CONVDISCAMOUNT"].Value = Round(dbl_DAmt * dblCurrencyFactor, 2);
                objSQlComm.Parameters["@YEARFLAG"].Value = str_YearFlag;
                objSQlComm.Parameters["@CREATEDBY"].Value = UserID;
                // CREATEDON and LASTCHANGEDON each read DateTime.Now separately, so the two can
                // differ by a tick.
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                objSQlComm.ExecuteNonQuery();

                // The balance update is skipped when the period number is 9999 or the year flag is
                // "L". Otherwise the analysis ID is passed with the discount as the third argument
                // and 0 as the fourth.
                if (int_PeriodNo != 9999 && str_YearFlag != "L")
                    Functions.UpdateNomAnalBalance(objSQlComm, int_AnalysisID, dbl_DAmt, 0);

                objConn.Close();
                return true;
            }
            catch (SqlException exc)
            {
                objConn.Close();
                // On failure the full exception text is shown and the caller's command is disposed
                // before false is returned, so the caller must not reuse that command.
                MessageBox.Show(exc.ToString());
                objSQlComm.Dispose();
                return false;
            }
        }

        //Insert Contra Discount Data
        private bool InsertContraDiscJournal(SqlCommand objSQlComm)
        {
            // Same zero-discount shortcut as the credit entry, so either both rows are written or
            // neither is.
            if (dbl_DAmt == 0)
                return true;

            objSQlComm.Parameters.Clear();
            
            // Unlike the credit entry, this method opens no connection of its own. It relies
            // entirely on the connection and transaction already set on the caller's command.
            try
            {
                // Contra Debit Entry
                string strSQL = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                strSQL = strSQL + "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                strSQL = strSQL + "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,CONVDEBIT,CONVCREDIT,CONVDISCAMOUNT, ";
                strSQL = strSQL + "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQL = strSQL + " VALUES ";
                strSQL = strSQL + "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                strSQL = strSQL + "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                strSQL = strSQL + "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,@CONVDEBIT,@CONVCREDIT,@CONVDISCAMOUNT, ";
                strSQL = strSQL + "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                objSQlComm.CommandText = strSQL;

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
                objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVDEBIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVCREDIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVDISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                // This check matters mainly when the contra runs without the credit entry first.
                // After InsertDiscJournal has run, the field already holds a non-zero ID.
                if (int_CostCentreID == 0)
                    int_CostCentreID = intDefaultCostID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = int_CostCentreID;
                objSQlComm.Parameters["@TRANID"].Value = int_TranID;
                objSQlComm.Parameters["@CLIENTID"].Value = int_CID;
                objSQlComm.Parameters["@JOBID"].Value = int_JID;
                objSQlComm.Parameters["@DocNO"].Value = str_DocNo;
                objSQlComm.Parameters["@REFNO"].Value = str_RefNo;
                objSQlComm.Parameters["@PayType"].Value = str_PayType;
                if (dt_DocDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@DOCDATE"].Value = dt_DocDate;
                else
                    objSQlComm.Parameters["@DOCDATE"].Value = DBNull.Value;
                objSQlComm.Parameters["@TRANDATE"].Value = dt_TranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = int_PeriodNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                objSQlComm.Parameters["@HEADERTOTAL"].Value = dbl_HeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = str_HeaderNarration;
                // The IDs are swapped relative to the credit entry, so the discount ID becomes the
                // nominal and the analysis ID becomes the analysis.
                objSQlComm.Parameters["@NOMINALID"].Value = int_DiscountID;
                objSQlComm.Parameters["@ANALYSISID"].Value = int_AnalysisID;
                // The discount is now the debit, and CONVDEBIT takes the converted value while
                // CONVCREDIT is 0. DISCAMOUNT and CONVDISCAMOUNT stay the same as on the credit
                // row.
                objSQlComm.Parameters["@DEBIT"].Value = dbl_DAmt;
                objSQlComm.Parameters["@CREDIT"].Value = 0;
                objSQlComm.Parameters["@NARRATION"].Value = "";
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = dbl_DAmt;
                objSQlComm.Parameters["@CONVDEBIT"].Value = Round(dbl_DAmt * dblCurrencyFactor, 2);
                objSQlComm.Parameters["@CONVCREDIT"].Value = 0;
                objSQlComm.Parameters["@CONVDISCAMOUNT"].Value = Round(dbl_DAmt * dblCurrencyFactor, 2);
                objSQlComm.Parameters["@YEARFLAG"].Value = str_YearFlag;
                objSQlComm.Parameters["@CREATEDBY"].Value = UserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                objSQlComm.ExecuteNonQuery();

                // Same skip rule as the credit entry. Here the balance change goes to the discount
                // ID, with 0 third and the discount fourth, the reverse of the credit side.
                if (int_PeriodNo != 9999 && str_YearFlag != "L")
                    Functions.UpdateNomAnalBalance(objSQlComm, int_DiscountID, 0, dbl_DAmt);
                
                return true;
            }
            catch (SqlException exc)
            {
                MessageBox.Show(exc.ToString());
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Rounds half away from zero for positive values. Negative values are rounded on their
        /// signed value before the sign is reapplied, so a negative half rounds toward zero.
        /// </summary>
        public static double Round(double dblVal, int intDigit)
        {
            // The scaled value passes through its default string form and is parsed back, so the
            // rounding below works on the digits that text form keeps.
            double dblX = Convert.ToDouble(Convert.ToString(dblVal * Math.Pow(10, intDigit)));
            // Traces: 0.125 to two places gives 12.5, then Floor(13.0) = 13, so the result is
            // 0.13. For -0.125 it gives -12.5, then Floor(-12.0) = -12, whose absolute value 12
            // takes the sign back to give -0.12. Zero has sign 0 and stays 0.
            dblX = Math.Sign(dblX) * Math.Abs(Math.Floor(dblX + 0.5));

            return (dblX / Math.Pow(10, intDigit));
        }

        //Receipt CostCentre
        private int CostCentre(int intClientID, int intJobID, int intTranID)
        {
            // Returns 0 when no matching receipt analysis row exists, so callers see 0 both for
            // "not found" and for a stored 0.
            int intRetValue = 0;
            // The lookup runs on a separate connection built from the same connection string. It
            // is not enlisted in SaveTran and does not touch the caller's command.
            SqlConnection objConn1 = new SqlConnection(this.Connection.ConnectionString);
            SqlCommand objComm1 = new SqlCommand();
            SqlDataReader objDR1 = null;

            objComm1.Connection = objConn1;

            if (objConn1.State == ConnectionState.Closed)
                objConn1.Open();

            string strSQL = "Select CostCentreID from Journal " +
                "where TranID=@TranID and TranType='Receipt' and TranSubType='Analysis' and ClientID=@ClientID and JobID=@JobID";
            objComm1.CommandText = strSQL;
            objComm1.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
            objComm1.Parameters["@TRANID"].Value = intTranID;
            objComm1.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objComm1.Parameters["@CLIENTID"].Value = intClientID;
            objComm1.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
            objComm1.Parameters["@JOBID"].Value = intJobID;
            objDR1 = objComm1.ExecuteReader();
            // Every matching row is read and each one overwrites the result. When the rows hold
            // different cost centres, whichever row the server returns last wins.
            while (objDR1.Read())
            {
                intRetValue = SetIntegerValue(objDR1["CostCentreID"].ToString().Trim());
            }
            objDR1.Close();
            objComm1.Dispose();
            objConn1.Close();
            objConn1.Dispose();
            return intRetValue;
        }

        // Update Client FeesBalance
        public void UpdateClientFeesBalance(int intClientID)
        {

            // The command is bound to the class connection and the SaveTran transaction, so all
            // work tables and updates below take part in that transaction. The connection must
            // already be open.
            SqlCommand objSQLComm = new SqlCommand("", this.Connection);
            objSQLComm.Transaction = SaveTran;
            objSQLComm.Parameters.Clear();

            string strSQL = string.Empty;
            // Work table names carry the client ID. Client 42, for example, uses Temp_CFees42 and
            // Temp_Balance42, so balances for different clients use different tables.
            string strTempTable = "Temp_CFees" + intClientID.ToString();
            try
            {
                // An earlier run may have left this table behind. The drop is attempted first, and
                // the empty catch ignores the error raised when the table does not exist.
                strSQL = "DROP TABLE " + strTempTable;
                objSQLComm.CommandText = strSQL;
                objSQLComm.ExecuteNonQuery();
            }
            catch { }

            strSQL = "CREATE TABLE " + strTempTable + " (Amount numeric(16,2)) ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            // Bills and sales credit notes count positively. When DraftBilling is "Yes", only rows
            // signed off as "Yes", null or empty are included. WIP rows are matched on
            // ParentClientID here.
            strSQL = "INSERT INTO " + strTempTable + " SELECT SUM(GrossAmount) FROM WIP ";
            strSQL += "WHERE TranType IN ('Bill','Sales Credit Note') AND TranSubType = 'Bills Raised' ";
            if (DraftBilling == "Yes")
                strSQL += "And (WIP.SignedOff='Yes' or WIP.SignedOff is null or WIP.SignedOff='') ";
            strSQL = strSQL + "And ParentClientID = " + intClientID.ToString() + " ";
            objSQLComm.CommandText = strSQL;
            // A SUM with no matching rows still inserts one row holding NULL, so the work table
            // always ends up with four rows.
            objSQLComm.ExecuteNonQuery();

            // Receipts are entered negated together with their allocated discount. A receipt with
            // GrossAmount 600 and AllocDisc 20 contributes -620.
            strSQL = "INSERT INTO " + strTempTable + " SELECT SUM(-GrossAmount-AllocDisc) FROM WIP ";
            strSQL += "WHERE TranType = 'Receipt' ";
            strSQL = strSQL + "AND ParentClientID = " + intClientID.ToString() + " ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            // Fees journal and currency adjustment master-control rows are matched on ClientID.
            // Debit rows add their GrossAmount, and the credit rows below subtract it.
            strSQL = "INSERT INTO " + strTempTable + " SELECT SUM(GrossAmount) FROM Journal ";
            strSQL += "WHERE TranType In ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            strSQL += "AND Debit <> 0 ";
            strSQL = strSQL + "And ClientID = " + intClientID.ToString() + " ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            strSQL = "INSERT INTO " + strTempTable + " SELECT SUM(-GrossAmount) FROM Journal ";
            strSQL += "WHERE TranType In ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            strSQL += "AND Credit <> 0 ";
            strSQL = strSQL + "And ClientID = " + intClientID.ToString() + " ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            string strTempTable1 = "Temp_Balance" + intClientID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempTable1;
                objSQLComm.CommandText = strSQL;
                objSQLComm.ExecuteNonQuery();
            }
            catch { }
            strSQL = "CREATE TABLE " + strTempTable1 + " (Amount numeric(16,2)) ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            // SUM skips the NULL rows. With bills of 1000, the receipt above at -620, a journal
            // debit of 50 and a credit of 30, the balance is 1000 - 620 + 50 - 30 = 400. If all
            // four rows are NULL, the total is NULL.
            strSQL = "INSERT INTO " + strTempTable1 + " SELECT SUM(Amount) FROM " + strTempTable + " ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            try
            {
                strSQL = "DROP TABLE " + strTempTable;
                objSQLComm.CommandText = strSQL;
                objSQLComm.ExecuteNonQuery();
            }
            catch { }

            // The update joins the client row to the single-row balance table by listing both in
            // FROM, so the client takes that one amount, including NULL.
            strSQL = "UPDATE Client SET Client.FeesBalance = " + strTempTable1 + ".Amount ";
            strSQL = strSQL + "FROM Client, " + strTempTable1 + " WHERE Client.ID = " + intClientID.ToString() + " ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            try
            {
                strSQL = "DROP TABLE " + strTempTable1;
                objSQLComm.CommandText = strSQL;
                objSQLComm.ExecuteNonQuery();
            }
            catch { }

            // Turns a NULL total into 0. This statement has no client filter, so it applies to
            // every client whose FeesBalance is null.
            strSQL = "UPDATE Client SET FeesBalance = 0 where FeesBalance is null ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            objSQLComm.Dispose();
            objSQLComm.Cancel();
        }

        // Update Client Job FeesBalance
        public void UpdateClientJobFeesBalance(int intClientID)
        {

            SqlCommand objSQLComm = new SqlCommand("", this.Connection);
            objSQLComm.Transaction = SaveTran;
            objSQLComm.Parameters.Clear();

            string strSQL = string.Empty;

            // Uses the same work table names as the client-level method. A failure that leaves
            // these tables behind does not stop a later run, because each one is dropped before it
            // is created.
            string strTempTable = "Temp_CFees" + intClientID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempTable;
                objSQLComm.CommandText = strSQL;
                objSQLComm.ExecuteNonQuery();
            }
            catch { }

            // The work tables carry JobID, so each job gets its own total. A grouped SUM over no
            // matching rows inserts no row at all, unlike the ungrouped sums in the client-level
            // method.
            strSQL = "CREATE TABLE " + strTempTable + " (JobID int, Amount numeric(16,2)) ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            // Here WIP rows are matched on ClientID rather than ParentClientID, grouped by job,
            // with the same sign-off filter when DraftBilling is "Yes".
            strSQL = "INSERT INTO " + strTempTable + " SELECT JobID, SUM(GrossAmount) FROM WIP ";
            strSQL += "WHERE TranType IN ('Bill','Sales Credit Note') AND TranSubType = 'Bills Raised' ";
            if (DraftBilling == "Yes")
                strSQL += "And (WIP.SignedOff='Yes' or WIP.SignedOff is null or WIP.SignedOff='') ";
            strSQL = strSQL + "and ClientID = " + intClientID.ToString() + " GROUP BY JobID ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            strSQL = "INSERT INTO " + strTempTable + " SELECT JobID, SUM(-GrossAmount-AllocDisc) FROM WIP ";
            strSQL += "WHERE TranType = 'Receipt' ";
            // Only receipts with a positive JobID are counted, so receipts without a job never
            // reach any job's balance.
            strSQL = strSQL + "AND JobID > 0 and ClientID = " + intClientID.ToString() + " GROUP BY JobID ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            strSQL = "INSERT INTO " + strTempTable + " SELECT JobID, SUM(GrossAmount) FROM Journal ";
            strSQL += "WHERE TranType In ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            strSQL = strSQL + "AND Debit <> 0 and ClientID = " + intClientID.ToString() + " GROUP BY JobID ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            strSQL = "INSERT INTO " + strTempTable + " SELECT JobID, SUM(-GrossAmount) FROM Journal ";
            strSQL += "WHERE TranType In ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            strSQL = strSQL + "AND Credit <> 0 and ClientID = " + intClientID.ToString() + " GROUP BY JobID ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            string strTempTable1 = "Temp_Balance" + intClientID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempTable1;
                objSQLComm.CommandText = strSQL;
                objSQLComm.ExecuteNonQuery();
            }
            catch { }
            strSQL = "CREATE TABLE " + strTempTable1 + " (JobID int, Amount numeric(16,2)) ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            // The grouped sums are added per job. A job with bills of 300 and a receipt
            // contributing -120 ends at 180. A job that appears only with NULL sums ends at NULL.
            strSQL = "INSERT INTO " + strTempTable1 + " SELECT JobID, SUM(Amount) FROM " + strTempTable + " GROUP BY JobID ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            try
            {
                strSQL = "DROP TABLE " + strTempTable;
                objSQLComm.CommandText = strSQL;
                objSQLComm.ExecuteNonQuery();
            }
            catch { }

            // Only jobs of this client that have a row in the balance table are updated. Jobs with
            // no WIP or journal activity keep their current FeesBalance, and no NULL-to-zero step
            // follows.
            strSQL = "UPDATE Job SET Job.FeesBalance = " + strTempTable1 + ".Amount ";
            strSQL = strSQL + "FROM Job, " + strTempTable1 + " WHERE Job.ID = " + strTempTable1 + ".JobID ";
            strSQL = strSQL + "and Job.ClientID = " + intClientID.ToString() + " ";
            objSQLComm.CommandText = strSQL;
            objSQLComm.ExecuteNonQuery();

            try
            {
                strSQL = "DROP TABLE " + strTempTable1;
                objSQLComm.CommandText = strSQL;
                objSQLComm.ExecuteNonQuery();
            }
            catch { }

            objSQLComm.Dispose();
            objSQLComm.Cancel();
        }

        public DataTable FetchReceiptDiscountData()
        {
            DataTable dt = new DataTable();

            try
            {
                // The wait cursor is restored on both the success path and the SqlException path.
                Cursor.Current = Cursors.WaitCursor;

                string strTemp = "";

                // The subquery finds the transaction of the journal row whose ID is in the ID
                // field. The outer query returns that transaction's receipt analysis rows with a
                // non-zero DiscAmount, for example both rows of a discount pair.
                strTemp = "Select ID,DiscAmount,Debit,Credit from Journal where TranType='Receipt' and TranSubType='Analysis' and DiscAmount<>0 and TranID in" +
                    "(Select TranID from Journal where ID=@ID) ";

                SqlCommand objComm = new SqlCommand(strTemp, this.Connection);
                objComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objComm.Parameters["@ID"].Value = ID;
                SqlDataAdapter da = new SqlDataAdapter(objComm);
                // Fill opens the class connection if it is closed and closes it again afterwards.
                // If the connection is already open, it is left open. No transaction is set on
                // this command.
                da.Fill(dt);

                Cursor.Current = Cursors.Default;

                return dt;
            }
            catch (SqlException exc)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = exc.Message;
                // On a SQL error the method returns null rather than an empty table and stores the
                // message in strErrMsg, so callers must check for null.
                return null;
            }
        }

        private double GetCurrencyRate(int intCurrencyID, DateTime dt)
        {
            double dblRetValue = 0;

            // The rate is valid for a date when that date falls within STARTDATE and FINISHDATE,
            // with both ends included.
            string strSQL = "SELECT RATE FROM CURRENCYRATE Where CURRENCYID = @CURRID AND STARTDATE <= @DT AND FINISHDATE >= @DT";
            SqlConnection objConn = new SqlConnection(this.Connection.ConnectionString);
            SqlCommand objComm = new SqlCommand(strSQL, objConn);
            
            try
            {
                if (objConn.State == ConnectionState.Closed)
                {
                    objConn.Open();
                }

                objComm.Parameters.Add(new SqlParameter("@CURRID", SqlDbType.Int));
                objComm.Parameters["@CURRID"].Value = intCurrencyID;

                objComm.Parameters.Add(new SqlParameter("@DT", SqlDbType.DateTime));
                objComm.Parameters["@DT"].Value = dt;

                SqlDataReader objDataReader = objComm.ExecuteReader();
                // Only the first matching row is used. When no range covers the date, the result
                // stays 0.
                if (objDataReader.Read())
                {
                    dblRetValue = SetDoubleValue(objDataReader["RATE"].ToString());
                }
                objDataReader.Close();

                objConn.Close();
                objConn.Dispose();
                objComm.Dispose();
                return dblRetValue;
            }
            catch (SqlException exc)
            {
                objConn.Close();
                objConn.Dispose();
                // After a SQL error the value is returned as read so far, normally 0, so callers
                // cannot tell a missing rate from a failed lookup by the value alone.
                MessageBox.Show("Read Currency Rate", exc.Message.ToString());
                return dblRetValue;
            }
        }
    }
}

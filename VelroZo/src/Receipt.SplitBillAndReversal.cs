/*
 * Writes a receipt's split lines into JOURNAL and undoes a receipt's effect on balances,
 * allocations and journal rows. InsertBillforSplit writes an optional VAT row and then an Analysis
 * row for one line, and links the Analysis row to the VAT row through VATREFID. It updates nominal
 * balances through Functions.UpdateNomAnalBalance. The UpdateNominalBalances overloads and
 * UpdateAllocationBalances read existing rows and post negated amounts. The three delete methods
 * remove WIP, allocation and journal rows, and the readers look up the same rows those deletes
 * remove, so they must run first. All methods share class state such as intTranID, strDocNo,
 * dblCurrencyFactor, boolRelateUser, ErrorMsg and Connection, which the readers close and reopen.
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
        /// Writes one split line through the caller's command: a VAT row when VATID is above zero,
        /// then an Analysis row in every case, both as credits. Each amount is divided by
        /// dblCurrencyFactor and rounded to 2 places. With factor 1, GROSS 120 and VATAmt 20, the
        /// VAT row credits 20 and the Analysis row credits 100, and both store net 100 with gross
        /// and balance 120. Returns false with ErrorMsg set only for a SqlException; any other
        /// exception reaches the caller.
        /// </summary>
        public bool InsertBillforSplit(SqlCommand objSQlComm, double GROSS, int VATID, string VATCode, double VATRate, double VATAmt, int CostID, int NomID, string Narr, double Discount)
        {
            // A zero gross writes nothing and counts as success, while a negative gross is still
            // posted.
            if (GROSS == 0) return true;
            // Drops parameters left on the shared command by its previous use, because every name
            // is added again below.
            objSQlComm.Parameters.Clear();
            try
            {
                // Stays 0 when no VAT row is written, so the Analysis row then carries VATREFID 0.
                int intVATREFID = 0;
                // Built once and used for both inserts, which differ only in their parameter
                // values.
                string strSQL = "INSERT INTO JOURNAL(TRANID, DocNO,";
                strSQL += "REFNO, PayType, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, COSTCENTREID, ";
                strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
                strSQL += "NARRATION, VATREFID, VATID, VATCODE, VATRATE,";
                strSQL += "NETAMOUNT, GROSSAMOUNT, BALANCE, DISCAMOUNT, CLIENTACCREFID, CLIENTBANKID,";
                strSQL += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQL += " VALUES ";
                strSQL += "(@TRANID, @DocNO,";
                strSQL += "@REFNO, @PayType, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @COSTCENTREID, ";
                strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
                strSQL += "@VATAMOUNT, @NARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
                strSQL += "@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @DISCAMOUNT, @CLIENTACCREFID, ";
                strSQL += "@CLIENTBANKID, @YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = strSQL;
                // A VAT ID of 0 or below skips both the VAT row and the lookup of its ID.
                if (VATID > 0)
                {
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@VATREFID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@VATCODE", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@VATRATE", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@CLIENTACCREFID", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@CLIENTBANKID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                    objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;

                    // The created and last-changed fields both get intUserID and the local time of
                    // this call.
                    objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                    objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                    objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                    objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                    // Header values come from class fields for the current receipt, so those
                    // fields must be set before this method is called.
                    objSQlComm.Parameters["@TRANID"].Value = intTranID;
                    objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                    objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                    objSQlComm.Parameters["@PayType"].Value = strPayType;
                    objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                    objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                    // The MAX(ID) lookup below and the reversal methods search for these type and
                    // subtype strings, so the strings must match there.
                    objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                    objSQlComm.Parameters["@TRANSUBTYPE"].Value = "VAT";
                    // A cost centre of 0 falls back to intDefaultCostID, and the new CostID also
                    // carries into the Analysis row.
                    if (CostID == 0) CostID = intDefaultCostID;

                    objSQlComm.Parameters["@COSTCENTREID"].Value = CostID;
                    // The VAT row posts to the VAT control nominal and records intNominalID as its
                    // analysis ID.
                    objSQlComm.Parameters["@NOMINALID"].Value = intVATControlID;
                    objSQlComm.Parameters["@ANALYSISID"].Value = intNominalID;

                    objSQlComm.Parameters["@DEBIT"].Value = 0;
                    // Credit and VAT amount hold the same converted figure: VATAmt 20 with factor
                    // 1.25 gives 16.
                    objSQlComm.Parameters["@CREDIT"].Value = Round(VATAmt / dblCurrencyFactor, 2);
                    objSQlComm.Parameters["@VATAMOUNT"].Value = Round(VATAmt / dblCurrencyFactor, 2);
                    objSQlComm.Parameters["@NARRATION"].Value = Narr;
                    // The VAT row refers to no other row. Only the Analysis row gets a VATREFID.
                    objSQlComm.Parameters["@VATREFID"].Value = 0;
                    objSQlComm.Parameters["@VATID"].Value = VATID;
                    objSQlComm.Parameters["@VATCODE"].Value = VATCode;
                    objSQlComm.Parameters["@VATRATE"].Value = VATRate;
                    // Net is gross less VAT before conversion: GROSS 120, VATAmt 20 and factor
                    // 1.25 give a net of 80, and gross and balance of 96.
                    objSQlComm.Parameters["@NETAMOUNT"].Value = Round((GROSS - VATAmt) / dblCurrencyFactor, 2);
                    objSQlComm.Parameters["@GROSSAMOUNT"].Value = Round(GROSS / dblCurrencyFactor, 2);
                    objSQlComm.Parameters["@BALANCE"].Value = Round(GROSS / dblCurrencyFactor, 2);
                    objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
                    objSQlComm.Parameters["@CLIENTACCREFID"].Value = strClientAccRefID;
                    objSQlComm.Parameters["@CLIENTBANKID"].Value = intClientBankID;

                    objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                    // Convert.ToDateTime on a null string gives DateTime.MinValue, so an unset
                    // ReconcileDate is stored as NULL instead of that minimum date.
                    if(ReconcileDate != Convert.ToDateTime(null))
                        objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                    else
                        objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;

                    // Runs on the caller's command, so the insert uses whatever connection and
                    // transaction that command already has.
                    objSQlComm.ExecuteNonQuery();

                    // Balances change only when boolRelateUser is set. Otherwise the row is
                    // written but no nominal total moves.
                    if (boolRelateUser)
                    {
                        // Rows in period 9999 or with year flag "L" are left out of balances. The
                        // reversal queries exclude the same rows, so those rows are never reversed
                        // either.
                        if (intPeriodNo != 9999 && strYearFlag != "L")
                            Functions.UpdateNomAnalBalance(objSQlComm, intVATControlID, Round(VATAmt / dblCurrencyFactor, 2), 0);
                    }

                    // BEGIN GET JOURNAL ID JUST INSERTED AS THIS IS USED IN JOURNAL ANALYSIS RECORD //
                    objSQlComm.Parameters.Clear();
                    // Takes the highest ID among all Receipt VAT rows in JOURNAL, without
                    // filtering on this transaction, and uses it as the Analysis row's VATREFID.
                    string strGetJournalID = "SELECT MAX(ID) AS MAXID FROM JOURNAL WHERE ";
                    strGetJournalID += "TRANTYPE = 'Receipt' AND TRANSUBTYPE='VAT'";

                    objSQlComm.CommandText = strGetJournalID;
                    SqlDataReader objSQLDataReader = null;
                    objSQLDataReader = objSQlComm.ExecuteReader();

                    // The aggregate gives a single row, so the loop sets intVATREFID once.
                    while (objSQLDataReader.Read())
                        intVATREFID = int.Parse(objSQLDataReader["MAXID"].ToString());

                    // The reader must be closed before the same command runs the next insert,
                    // because a connection without multiple active result sets allows only one
                    // open reader.
                    objSQLDataReader.Close();
                }

                // INSERT INTO JOURNAL ANALYSIS //
                objSQlComm.Parameters.Clear();
                // Puts back the insert text that the MAX query replaced, then adds every parameter
                // again because they were cleared.
                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@VATREFID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@VATCODE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@VATRATE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTACCREFID", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTBANKID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                // The Analysis row posts the net amount to the line's own nominal NomID and links
                // to the VAT row through intVATREFID.
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                // Needed again here for the path where no VAT row was written and the earlier
                // fallback did not run.
                if (CostID == 0) CostID = intDefaultCostID;

                objSQlComm.Parameters["@COSTCENTREID"].Value = CostID;
                objSQlComm.Parameters["@NOMINALID"].Value = NomID;
                objSQlComm.Parameters["@ANALYSISID"].Value = intNominalID;
                
                objSQlComm.Parameters["@DEBIT"].Value = 0;
                // Credit is net, not gross, so the VAT and Analysis credits add up to the
                // converted gross apart from rounding: 16 + 80 = 96 in the example above.
                objSQlComm.Parameters["@CREDIT"].Value = Round((GROSS - VATAmt) / dblCurrencyFactor, 2);
                objSQlComm.Parameters["@VATAMOUNT"].Value = Round(VATAmt / dblCurrencyFactor, 2);
                objSQlComm.Parameters["@NARRATION"].Value = Narr;
                objSQlComm.Parameters["@VATREFID"].Value = intVATREFID;
                objSQlComm.Parameters["@VATID"].Value = VATID;
                objSQlComm.Parameters["@VATCODE"].Value = VATCode;
                objSQlComm.Parameters["@VATRATE"].Value = VATRate;
                objSQlComm.Parameters["@NETAMOUNT"].Value = Round((GROSS - VATAmt) / dblCurrencyFactor, 2);
                objSQlComm.Parameters["@GROSSAMOUNT"].Value = Round(GROSS / dblCurrencyFactor, 2);
                objSQlComm.Parameters["@BALANCE"].Value = Round(GROSS / dblCurrencyFactor, 2);
                // Both rows write a discount of 0.
                objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@CLIENTACCREFID"].Value = strClientAccRefID;
                objSQlComm.Parameters["@CLIENTBANKID"].Value = intClientBankID;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                if (ReconcileDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                else
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;

                objSQlComm.ExecuteNonQuery();

                if (boolRelateUser)
                {
                    // Same balance rule as for the VAT row, here adding the net credit to NomID.
                    if (intPeriodNo != 9999 && strYearFlag != "L")
                        Functions.UpdateNomAnalBalance(objSQlComm, NomID, Round((GROSS - VATAmt) / dblCurrencyFactor, 2), 0);
                }

                return true;
            }
            catch (SqlException er)
            {
                // Only SqlException is caught, and its full text goes to ErrorMsg. This method
                // does not remove a VAT row already written if the Analysis insert fails.
                ErrorMsg = er.ToString();
                return false;
            }
        }

        /// <summary>
        /// Reverses the balance effect of each receipt journal row with this document number and
        /// transaction ID by calling Functions.UpdateNomAnalBalance with negated amounts. In every
        /// call in this file, the third argument carries credit amounts and the fourth carries
        /// debit amounts. The method reads the rows it reverses, so it must run before
        /// DeleteReceipts removes them.
        /// </summary>
        public bool UpdateNominalBalances(SqlCommand DeleteSQlComm, int intRecTranID, string strDoc)
        {
            bool Return = false;

            // The caller's command carries the balance updates while this method's reader is open,
            // so its old parameters are cleared first.
            DeleteSQlComm.Parameters.Clear();
            string strSQL = "SELECT ID, TRANID, DOCNO, TRANTYPE, TRANSUBTYPE, NOMINALID, DEBIT, CREDIT FROM JOURNAL ";
            // Excludes period 9999 and year flag "L" rows, which were never added to balances when
            // inserted.
            strSQL += "WHERE TRANTYPE = 'RECEIPT' AND DOCNO = @DOCNO AND TRANID = @TRANID AND PERIODNO <> 9999 and YearFlag<>'L' ";
            // Connection is closed if open and reopened in the try block, so the query always
            // starts on a freshly opened connection.
            if (Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }
            // A separate command owns the reader. The balance updates go through DeleteSQlComm,
            // which must be able to execute while this reader stays open on Connection.
            SqlCommand objSQLComm = new SqlCommand(strSQL, Connection);

            objSQLComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
            objSQLComm.Parameters["@DOCNO"].Value = strDoc;
            objSQLComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
            objSQLComm.Parameters["@TRANID"].Value = intRecTranID;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objSQLDataReader = null;
                objSQLDataReader = objSQLComm.ExecuteReader();

                // Subtypes are compared exactly and case-sensitively, and rows with any other
                // subtype are skipped.
                while (objSQLDataReader.Read())
                {
                    // Control rows are reversed on the debit side only.
                    if (objSQLDataReader["TRANSUBTYPE"].ToString() == "Control")
                    {
                        if (boolRelateUser)
                        {
                            // The stored text is converted to a number and negated to undo the
                            // original posting: a debit of 50 leads to a call with 0 and -50.
                            Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), 0, -SetDoubleValue(objSQLDataReader["DEBIT"].ToString()));
                        }
                    }

                    // Analysis rows on the discount nominal have their debit reversed. Every other
                    // Analysis row, such as one written by InsertBillforSplit, has its credit
                    // reversed, so a credit of 100 gives a call with -100 and 0.
                    if (objSQLDataReader["TRANSUBTYPE"].ToString() == "Analysis")
                    {
                        if (SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()) == intDiscountID)
                        {
                            if (boolRelateUser)
                            {
                                Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), 0, -SetDoubleValue(objSQLDataReader["DEBIT"].ToString()));
                            }
                        }
                        else
                        {
                            if (boolRelateUser)
                            {
                                Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), -SetDoubleValue(objSQLDataReader["CREDIT"].ToString()), 0);
                            }
                        }
                    }
                    if (objSQLDataReader["TRANSUBTYPE"].ToString() == "VAT")
                    {
                        // VAT rows on the VAT control nominal are reversed on both sides. VAT
                        // rows on any other nominal are reversed on the credit side.
                        if (SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()) == intVATControlID)
                        {
                            if (boolRelateUser)
                            {
                                Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), -SetDoubleValue(objSQLDataReader["CREDIT"].ToString()), -SetDoubleValue(objSQLDataReader["DEBIT"].ToString()));
                            }
                        }
                        else
                        {
                            if (boolRelateUser)
                            {
                                Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), -SetDoubleValue(objSQLDataReader["CREDIT"].ToString()), 0);
                            }
                        }
                    }
                }
                // The reader and its own command are released, and Connection is left open.
                objSQLDataReader.Close();
                objSQLComm.Dispose();
                return Return;
            }
            catch
            {
                // Every exception type is caught. Updates already sent through DeleteSQlComm
                // before the failure are not undone here.
                objSQLComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Does the same reversal as the document-number overload, but only for the receipt journal
        /// row whose ID is intRecID within transaction intRecTranID.
        /// </summary>
        private bool UpdateNominalBalances(SqlCommand DeleteSQlComm, int intRecTranID, int intRecID)
        {
            bool Return = false;

            DeleteSQlComm.Parameters.Clear();
            string strSQL = "SELECT ID, TRANID, DOCNO, TRANTYPE, TRANSUBTYPE, NOMINALID, DEBIT, CREDIT FROM JOURNAL ";
            // Filters by row ID instead of document number. The period and year-flag exclusions
            // are unchanged.
            strSQL += "WHERE TRANTYPE = 'RECEIPT' AND ID = @ID AND TRANID = @TRANID AND PERIODNO <> 9999 and YearFlag<>'L' ";
            if (Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }
            SqlCommand objSQLComm = new SqlCommand(strSQL, Connection);

            objSQLComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSQLComm.Parameters["@ID"].Value = intRecID;
            objSQLComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
            objSQLComm.Parameters["@TRANID"].Value = intRecTranID;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objSQLDataReader = null;
                objSQLDataReader = objSQLComm.ExecuteReader();

                while (objSQLDataReader.Read())
                {
                    // This if has no braces, so the Control test governs only the boolRelateUser
                    // block below it.
                    if (objSQLDataReader["TRANSUBTYPE"].ToString() == "Control")
                        if (boolRelateUser)
                        {
                            Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), 0, -SetDoubleValue(objSQLDataReader["DEBIT"].ToString()));
                        }

                    if (objSQLDataReader["TRANSUBTYPE"].ToString() == "Analysis")
                    {
                        if (SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()) == intDiscountID)
                        {
                            if (boolRelateUser)
                            {
                                Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), 0, -SetDoubleValue(objSQLDataReader["DEBIT"].ToString()));
                            }
                        }
                        else
                        {
                            if (boolRelateUser)
                            {
                                Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), -SetDoubleValue(objSQLDataReader["CREDIT"].ToString()), 0);
                            }
                        }
                    }
                    if (objSQLDataReader["TRANSUBTYPE"].ToString() == "VAT")
                    {
                        // VAT-control rows reverse both sides and other VAT rows reverse only the
                        // credit, as in the other overload.
                        if (SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()) == intVATControlID)
                        {
                            if (boolRelateUser)
                            {
                                Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), -SetDoubleValue(objSQLDataReader["CREDIT"].ToString()), -SetDoubleValue(objSQLDataReader["DEBIT"].ToString()));
                            }
                        }
                        else
                        {
                            if (boolRelateUser)
                            {
                                Functions.UpdateNomAnalBalance(DeleteSQlComm, SetIntegerValue(objSQLDataReader["NOMINALID"].ToString()), -SetDoubleValue(objSQLDataReader["CREDIT"].ToString()), 0);
                            }
                        }
                    }
                }
                objSQLDataReader.Close();
                objSQLComm.Dispose();
                return Return;
            }
            catch
            {
                objSQLComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Backs out each allocation made by receipt intRecID. For every allocation joined to its
        /// WIP row, it adjusts the WIP and journal allocated amounts, the invoice control row, and
        /// the receipt control row's allocated total. The helpers run on DeleteSQlComm while this
        /// reader is open. The method reads ALLOCATION by ADJID, so it must run before
        /// DeleteAllocation removes those rows.
        /// </summary>
        private bool UpdateAllocationBalances(SqlCommand DeleteSQlComm, int intRecID, int intRecClient)
        {
            bool Return = false;

            DeleteSQlComm.Parameters.Clear();
            // Joins each allocation to the WIP row it was made against by journal ID, client and
            // job.
            string strSQL = "SELECT W.ID,W.TranType, A.DOCID AS JOURNALID, A.JOBID, A.DISCOUNT, A.AMOUNT AS THISALLOC ";
            strSQL += "FROM WIP W, ALLOCATION A WHERE A.ADJID = @RECEIPTID AND A.DOCID = W.JOURNALID ";
            // AND binds tighter than OR, so a row qualifies when the allocation's document type is
            // Receipt, or when the WIP row is a Bill or Fees Journal with subtype Bills Raised.
            strSQL += "AND A.CLIENTID=W.CLIENTID AND A.JOBID=W.JOBID AND (A.DOCTRANTYPE IN('Receipt') or W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE='Bills Raised') ";

            if (Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }
            SqlCommand objSQLComm = new SqlCommand(strSQL, Connection);

            objSQLComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objSQLComm.Parameters["@CLIENTID"].Value = intRecClient;
            objSQLComm.Parameters.Add(new SqlParameter("@RECEIPTID", SqlDbType.Int));
            objSQLComm.Parameters["@RECEIPTID"].Value = intRecID;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objSQLDataReader = null;
                objSQLDataReader = objSQLComm.ExecuteReader();

                double addToWIPAmount = 0;
                double addToWIPDisc = 0;
                int intMasterTranID = 0;
                int intWIPCostCentreID = 0;
                int intJournalId = 0;

                while (objSQLDataReader.Read())
                {
                    // Amounts are reset for each row so that a NULL column does not reuse the
                    // previous row's figure.
                    addToWIPAmount = 0;
                    addToWIPDisc = 0;
                    intJournalId = SetIntegerValue(objSQLDataReader["JOURNALID"]);

                    // A NULL column reads as an empty string and leaves the amount at 0.
                    if (objSQLDataReader["THISALLOC"].ToString() != "")
                        addToWIPAmount = SetDoubleValue(objSQLDataReader["THISALLOC"]);

                    if (objSQLDataReader["DISCOUNT"].ToString() != "")
                        addToWIPDisc = SetDoubleValue(objSQLDataReader["DISCOUNT"]);

                    // WIP rows of type Receipt get the allocated amount passed back with its sign
                    // unchanged and no discount. Other WIP rows get allocation plus discount
                    // negated. For example, allocation 100 with discount 5 sends -105 as the total
                    // and -5 as the discount.
                    if (objSQLDataReader["TRANTYPE"].ToString().Trim() == "Receipt")
                    {
                        UpdateWIPAllocAmount(DeleteSQlComm, addToWIPAmount, 0, SetIntegerValue(objSQLDataReader["ID"]));
                        UpdateJournalAllocAmount(DeleteSQlComm, SetIntegerValue(objSQLDataReader["JOURNALID"]), addToWIPAmount, 0, 0, 0);
                    }
                    else
                    {
                        UpdateWIPAllocAmount(DeleteSQlComm, -(addToWIPAmount + addToWIPDisc), 0, -addToWIPDisc, 0, SetIntegerValue(objSQLDataReader["ID"]));
                        //Update journal record for invoice
                        UpdateJournalAllocAmount(DeleteSQlComm, SetIntegerValue(objSQLDataReader["JOURNALID"]), -(addToWIPDisc + addToWIPAmount), 0, -addToWIPDisc, 0);
                    }

                    // Both branches then update the invoice control row. It is found through the
                    // allocated journal's master transaction and the WIP cost centre, looked up
                    // with intClientID and the row's job.
                    intMasterTranID = GetMasterTranID(DeleteSQlComm, SetIntegerValue(objSQLDataReader["JOURNALID"]));
                    intWIPCostCentreID = GetWIPCostCentre(DeleteSQlComm, SetIntegerValue(objSQLDataReader["JOURNALID"]), intClientID, SetIntegerValue(objSQLDataReader["JOBID"]), "B");

                    //Update Invoice Control row
                    UpdateInvoiceControl(DeleteSQlComm, intMasterTranID, intWIPCostCentreID, -(addToWIPDisc + addToWIPAmount), 0, -addToWIPDisc, 0, "Sales Invoice");

                    //Update Receipt Control row with amount allocated
                    UpdateReceiptAllocatedAmtInControl(DeleteSQlComm, intJournalId);

                }
                // The reader and its command are released, and Connection stays open for the
                // caller.
                objSQLDataReader.Close();
                objSQLComm.Dispose();
                return Return;
            }
            catch
            {
                // Every exception type is caught. Helper updates already made for earlier rows are
                // not undone here.
                objSQLComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Removes the WIP rows of type Receipt whose JOURNALID is intRecID, using the caller's
        /// command. On a SqlException it stores the text in ErrorMsg and disposes the caller's
        /// command, so that command should not be used again after a false result.
        /// </summary>
        private bool DeleteWIPAllocation(SqlCommand objSQlComm, int intRecID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strDelWIPSQL = "DELETE FROM WIP WHERE JOURNALID = @JOURNALID AND TRANTYPE = 'Receipt'";
                objSQlComm.CommandText = strDelWIPSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSQlComm.Parameters["@JOURNALID"].Value = intRecID;
                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException er)
            {
                ErrorMsg = er.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Removes each allocation whose ADJID is intRecID and whose ADJTRANTYPE is Receipt. After
        /// this runs, UpdateAllocationBalances finds nothing for the receipt. Failure handling
        /// matches DeleteWIPAllocation, including disposing the caller's command.
        /// </summary>
        private bool DeleteAllocation(SqlCommand objSQlComm, int intRecID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strDelAllocSQL = "DELETE FROM ALLOCATION WHERE ADJID = @ADJID AND ADJTRANTYPE = 'Receipt'";
                objSQlComm.CommandText = strDelAllocSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters["@ADJID"].Value = intRecID;
                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException er)
            {
                ErrorMsg = er.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Deletes every Receipt journal row with this document number and transaction ID, whatever
        /// its subtype, period or year flag, so it also removes rows that the UpdateNominalBalances
        /// query skips.
        /// </summary>
        private bool DeleteReceipts(SqlCommand objSQlComm, string strDoc, int intRecTranID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strDelSQL = "DELETE FROM JOURNAL WHERE TRANTYPE = 'Receipt' AND DOCNO = @DOCNO " + 
                                    " AND TRANID = @TRANID";
                objSQlComm.CommandText = strDelSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                objSQlComm.Parameters["@DOCNO"].Value = strDoc;
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters["@TRANID"].Value = intRecTranID;
                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException er)
            {
                // Unlike the other two deletes, this one leaves the caller's command undisposed
                // when it fails.
                ErrorMsg = er.ToString();
                return false;
            }
        }
    }
}

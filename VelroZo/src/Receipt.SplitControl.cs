/*
 * Writes a receipt's control postings into the JOURNAL table through a SqlCommand that the caller
 * supplies and keeps. Each method clears that command's parameters, builds a parameterised INSERT,
 * and binds values from fields of this Receipt (transaction, client, job, document, period,
 * amounts, reconciliation and user), tagging the row with TRANTYPE "Receipt" and a subtype. The
 * master-control insert reads the new row's identity back into intID. The plain control insert
 * writes one row, and the cost-centre variant totals dblSplitDataTable per cost centre and writes
 * one row per total; both may then call Functions.UpdateNomAnalBalance. A SqlException is caught,
 * its text is kept in ErrorMsg, the command is disposed and false is returned, while other
 * exceptions propagate.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class Receipt
    {
        #region Methods
        
        /// <summary>
        /// Inserts the "Master Control" row for the receipt, with the gross amount as a debit and
        /// no cost centre column, and captures the new row's identity. The insert and the identity
        /// select run as one batch through ExecuteReader. If the reader yields no row, intID keeps
        /// whatever value it had before. Returns true on success and false after a SqlException.
        /// </summary>
        private bool InsertSplitMasterControl(SqlCommand objSQlComm)
        {
            // The command is shared with the caller's other statements, so the previous
            // statement's parameters are removed before this statement's ones are added.
            objSQlComm.Parameters.Clear();
            try
            {
                // The column list and the VALUES list must stay in the same order, because SQL
                // pairs columns with values by position and not by parameter name.
                String SQLQuery =
                    "INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                SQLQuery += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                SQLQuery += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
                SQLQuery += "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE,RECONCILED,RECONCILEDATE, ";
                SQLQuery += "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                SQLQuery += " VALUES ";
                SQLQuery += "(@TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                SQLQuery += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                SQLQuery += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
                SQLQuery += "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE,@RECONCILED,@RECONCILEDATE, ";
                SQLQuery += "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                // Appended to the same batch so that the key of the row just inserted comes back
                // as a single result column named AUTOID, which is read below.
                SQLQuery += "SELECT @@IDENTITY AS AUTOID";
                
                objSQlComm.CommandText = SQLQuery;
                SqlDataReader dr = null;
                // Parameters are declared with their SQL types here and given values further down.
                // Every name used in the query text must be added, in any order, because binding
                // is by name.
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
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                
                objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));

                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                // Values come straight from Receipt fields, which must be filled in before the
                // call; nothing here checks them.
                objSQlComm.Parameters["@TRANID"].Value = intTranID; 
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;                                                                                                                                 
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
                objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Master Control";
                objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                objSQlComm.Parameters["@NOMINALID"].Value = intNominalID;
                // A row with a client (intClientID above zero) takes that client's intAnalysisID.
                // With no client (zero or negative), the row is posted against intNonDebtorsID
                // instead; for example, intClientID 0 stores intNonDebtorsID.
                if (intClientID > 0)
                    objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                else
                    objSQlComm.Parameters["@ANALYSISID"].Value = intNonDebtorsID;
                
                // The control row puts the whole gross amount on the debit side, with a credit of
                // zero.
                objSQlComm.Parameters["@DEBIT"].Value = dblGrossAmount;
                objSQlComm.Parameters["@CREDIT"].Value = 0;
                objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                objSQlComm.Parameters["@NETAMOUNT"].Value = dblNetAmount;
                objSQlComm.Parameters["@GROSSAMOUNT"].Value = dblGrossAmount;
                objSQlComm.Parameters["@VATAMOUNT"].Value = dblVATAmount;
                objSQlComm.Parameters["@BALANCE"].Value = dblBalanceAmount;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                // Convert.ToDateTime(null) yields DateTime.MinValue, so an unset reconcile date is
                // stored as a database NULL rather than as that minimum date.
                if (ReconcileDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate; 
                else
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;

                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                // Both the created and last-changed stamps take this machine's local time and the
                // same user, since the row is new.
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                // The reader is closed on this success path before control returns, so the shared
                // command and its connection are free for the caller's next statement.
                dr = objSQlComm.ExecuteReader();
                if (dr.Read())
                    intID = SetIntegerValue(dr["AUTOID"]);
                dr.Close();
                return true;
            }
            catch (SqlException ex)
            {
                // Only SqlException is handled here. The full exception text is kept in ErrorMsg,
                // and the caller's command is disposed, so it should not be reused after a false
                // return.
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return false;
            }

        }
        /// <summary>
        /// Inserts a single "Control" row for the whole receipt, this time with a cost centre, and
        /// then may adjust a nominal balance. The amounts are the Receipt fields as they stand,
        /// with no division by dblCurrencyFactor as the cost-centre variant does, and no identity
        /// is read back.
        /// </summary>
        private bool InsertSplitControl(SqlCommand objSQlComm)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                // Same shape as the master-control insert with COSTCENTREID added in front. Again,
                // the column and value lists must stay aligned by position.
                String SQLQuery =
                    "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                SQLQuery += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                SQLQuery += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
                SQLQuery += "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE, YEARFLAG,RECONCILED,RECONCILEDATE, ";
                SQLQuery += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                SQLQuery += " VALUES ";
                SQLQuery += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                SQLQuery += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                SQLQuery += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
                SQLQuery += "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE, @YEARFLAG,@RECONCILED,@RECONCILEDATE,";
                SQLQuery += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = SQLQuery;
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
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));

                objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));

                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                // A zero cost centre is replaced by intDefaultCostID in the field itself, so the
                // default stays on this Receipt after the call and not only in this insert.
                if (intCostCentreID == 0) intCostCentreID = intDefaultCostID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = intCostCentreID;
                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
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
                if (intClientID > 0)
                    objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                else
                    objSQlComm.Parameters["@ANALYSISID"].Value = intNonDebtorsID;

                objSQlComm.Parameters["@DEBIT"].Value = dblGrossAmount;
                objSQlComm.Parameters["@CREDIT"].Value = 0;
                objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                objSQlComm.Parameters["@NETAMOUNT"].Value = dblNetAmount;
                objSQlComm.Parameters["@GROSSAMOUNT"].Value = dblGrossAmount;
                objSQlComm.Parameters["@VATAMOUNT"].Value = dblVATAmount;
                objSQlComm.Parameters["@BALANCE"].Value = dblBalanceAmount;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;

                if (ReconcileDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                else
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                // ExecuteNonQuery is enough here because nothing is read back from this insert.
                objSQlComm.ExecuteNonQuery();

                if (boolRelateUser == true)
                {
                    // The balance update runs only when boolRelateUser is true, the period number
                    // is not 9999 and the year flag is not "L". It is handed the same command, so
                    // it shares the caller's connection and any transaction set on it, and it gets
                    // zero and the gross amount as its last two arguments.
                    if (intPeriodNo != 9999 && strYearFlag != "L")
                        Functions.UpdateNomAnalBalance(objSQlComm, intNominalID, 0, dblGrossAmount);

                }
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
        /// Inserts "Control" rows split by cost centre. Lines in dblSplitDataTable are summed per
        /// COSTCENTREID, and each total becomes one JOURNAL row, divided by dblCurrencyFactor and
        /// passed through Round with 2. All columns except cost centre and the four amount columns
        /// are bound once and reused for every row. The balance update afterwards uses the
        /// receipt's dblGrossAmount, not the converted per-row totals.
        /// </summary>
        private bool InsertCostCentreSplitControl(SqlCommand objSQlComm)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                String SQLQuery =
                    "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                SQLQuery += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                SQLQuery += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
                SQLQuery += "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE,RECONCILED,RECONCILEDATE, ";
                SQLQuery += "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                SQLQuery += " VALUES ";
                SQLQuery += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                SQLQuery += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                SQLQuery += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
                SQLQuery += "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE,@RECONCILED,@RECONCILEDATE, ";
                SQLQuery += "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = SQLQuery;
                // @COSTCENTREID and the debit, net, VAT and gross parameters are declared here but
                // only get values inside the loop below, once per cost-centre total.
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
                objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));

                objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));

                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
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
                if (intClientID > 0)
                    objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                else
                    objSQlComm.Parameters["@ANALYSISID"].Value = intNonDebtorsID;
                
                // Credit stays zero for every row the loop writes. Debit and the other amounts are
                // filled in for each cost centre.
                objSQlComm.Parameters["@CREDIT"].Value = 0;
                
                objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                
                objSQlComm.Parameters["@BALANCE"].Value = dblBalanceAmount;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                if (ReconcileDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                else
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                //Check if there are multiple cost ids
                DataTable dtbl = new DataTable();
                // Working table keyed by cost centre. COSTID holds the cost centre, and GROSS and
                // VAT hold running sums, with one row per distinct cost centre found among the
                // split lines.
                dtbl.Columns.Add("COSTID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("GROSS", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("VAT", System.Type.GetType("System.Double"));
                int intRow = 0;
                double dblGrossAmt;
                double dblVATAmt;
                int intCostID;
                // The empty filter takes every split line, in ascending COSTCENTREID order.
                // Working rows are added when a cost centre is first seen, so the inserts follow
                // that same order.
                foreach (DataRow drow in dblSplitDataTable.Select("", "COSTCENTREID ASC"))
                {
                    dblGrossAmt = 0;
                    dblVATAmt = 0;
                    intCostID = 0;

                    // Blank cells count as zero. A line with no GROSS or VATAmt adds 0, and a line
                    // with no COSTCENTREID is grouped under cost centre 0. Note that the source
                    // column is VATAmt while the working column is VAT.
                    if (drow["GROSS"].ToString() != "")
                        dblGrossAmt = SetDoubleValue(drow["GROSS"]);
                    if (drow["VATAmt"].ToString() != "")
                        dblVATAmt = SetDoubleValue(drow["VATAmt"]);
                    if (drow["COSTCENTREID"].ToString() != "")
                        intCostID = SetIntegerValue(drow["COSTCENTREID"]);

                    // Lines with zero gross are skipped entirely, even when they carry VAT. A cost
                    // centre whose lines all have zero gross therefore gets no JOURNAL row.
                    if (dblGrossAmt != 0)
                    {
                        // A negative index from GetDataIndex is treated as "cost centre not yet in
                        // the table", and any other value as the row to add into.
                        intRow = GetDataIndex(dtbl, intCostID);
                        //Add NEW
                        if (intRow < 0)
                            dtbl.Rows.Add(new Object[] { intCostID, dblGrossAmt, dblVATAmt });
                        //UPDATE OLD
                        else
                        {
                            // Running totals: lines for cost centre 5 with gross 120 / VAT 20 and
                            // gross 60 / VAT 10 leave one working row with GROSS 180 and VAT 30.
                            dtbl.Rows[intRow]["GROSS"] = SetDoubleValue(dtbl.Rows[intRow]["GROSS"].ToString()) + dblGrossAmt;
                            dtbl.Rows[intRow]["VAT"] = SetDoubleValue(dtbl.Rows[intRow]["VAT"].ToString()) + dblVATAmt;
                        }
                    }

                }
                foreach (DataRow drow1 in dtbl.Rows)
                {
                    // Cost centre 0, which includes lines with a blank cost centre, is written as
                    // intDefaultCostID. A group for 0 and a group whose ID already equals
                    // intDefaultCostID stay separate, so both produce rows with the same
                    // COSTCENTREID.
                    if(SetIntegerValue(drow1["COSTID"].ToString())==0)
                    {
                        objSQlComm.Parameters["@COSTCENTREID"].Value = intDefaultCostID;
                    }
                    else
                    {
                        objSQlComm.Parameters["@COSTCENTREID"].Value = SetIntegerValue(drow1["COSTID"].ToString());
                    }
                    
                    // Each amount is divided by dblCurrencyFactor before Round. Tracing the group
                    // above with a factor of 1.5: debit and gross are 180 / 1.5 = 120, net is (180
                    // − 30) / 1.5 = 100, and VAT is 30 / 1.5 = 20. The factor must not be zero,
                    // since the double division would then give an infinite or NaN value.
                    objSQlComm.Parameters["@DEBIT"].Value = Round(SetDoubleValue(drow1["GROSS"].ToString()) / dblCurrencyFactor, 2);
                    // Net, VAT and gross are each divided and rounded on their own, so after
                    // rounding net plus VAT need not equal gross exactly.
                    objSQlComm.Parameters["@NETAMOUNT"].Value = Round((SetDoubleValue(drow1["GROSS"].ToString()) - SetDoubleValue(drow1["VAT"].ToString()))/dblCurrencyFactor, 2);
                    objSQlComm.Parameters["@VATAMOUNT"].Value = Round(SetDoubleValue(drow1["VAT"].ToString()) / dblCurrencyFactor, 2);
                    objSQlComm.Parameters["@GROSSAMOUNT"].Value = Round(SetDoubleValue(drow1["GROSS"].ToString()) / dblCurrencyFactor, 2);
                    // The same command is run once per cost-centre total, with only the cost
                    // centre and the amounts changed between runs.
                    objSQlComm.ExecuteNonQuery();
                }
                dtbl.Dispose();
                // Same conditions as in InsertSplitControl. This point is reached even when the
                // working table was empty and no row was inserted, and the method still returns
                // true.
                if (boolRelateUser == true)
                {
                    if (intPeriodNo != 9999 && strYearFlag != "L")
                        Functions.UpdateNomAnalBalance(objSQlComm, intNominalID, 0, dblGrossAmount);

                }
                return true;
            }
            catch (SqlException ex)
            {
                // If a SqlException arises partway through the loop, rows already inserted for
                // earlier cost centres are not removed here; undoing them rests on the caller's
                // transaction, if any.
                ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
                return false;
            }

        }
        #endregion
    }
}

/*
 * Writes receipt analysis lines into the JOURNAL table through a SqlCommand supplied by the
 * caller, and can then adjust the nominal and analysis balances through
 * Functions.UpdateNomAnalBalance. There are three ways to post: one credit for the whole receipt,
 * one credit per cost centre grouped from dblCostCentreJobDataTable, or one credit for a job and
 * cost centre given by the caller. Each method reads the receipt's header fields, such as
 * transaction, client, document numbers, dates, period, year flag and user, so these must be set
 * before it is called. Each method rebuilds the parameter set from scratch and runs the insert. On
 * a SqlException it stores the exception text in ErrorMsg, disposes a command object and returns
 * false. Balances change only when boolRelateUser is set, the period is not 9999 and the year flag
 * is not "L".
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
namespace VelroZo
{
    public partial class Receipt
    {
        #region InsertRecords
        /// <summary>
        /// Writes a single credit line to JOURNAL for the whole receipt, then updates the nominal
        /// and analysis balance when the period rules allow it. It returns false with ErrorMsg set
        /// if SQL fails.
        /// </summary>
        private bool InsertAnalysisReceipt(SqlCommand objSQlComm)
        {
            // The same command is reused across inserts, so earlier parameters must be removed
            // before the same names are added again.
            objSQlComm.Parameters.Clear();
            // Only SqlException is caught. Any other exception leaves the method with ErrorMsg
            // unchanged and no false result, for example the InvalidOperationException that
            // ExecuteNonQuery raises on a closed connection.
            try
            {
                // The two branches differ only by the DOCDATE column and its @DOCDATE value.
                // INSERT matches values to columns by position, so any column added or removed
                // must change both lists in both branches.
                string strSql = "";
                // Convert.ToDateTime(null) gives DateTime.MinValue, so this tests for "no document
                // date set". When it is unset, DOCDATE is left out of the column list so no value
                // is supplied for it.
                if (dtDocDate == System.Convert.ToDateTime(null))
                {
                    strSql = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                    strSql += "TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                    strSql += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                    strSql += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                    strSql += " VALUES ";
                    strSql += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                    strSql += "@TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                    strSql += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                    strSql += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                }
                else
                {
                    strSql = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                    strSql += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                    strSql += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                    strSql += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                    strSql += " VALUES ";
                    strSql += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                    strSql += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                    strSql += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                    strSql += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                }

                // The text is set before any parameters exist. This is fine because nothing is
                // sent to the server until ExecuteNonQuery runs below.
                objSQlComm.CommandText = strSql;




                // Parameters are declared here with their SQL types only, and values are assigned
                // by name further down. The amount fields are doubles but are declared as
                // SqlDbType.Decimal, so the provider converts them when the command runs.
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                // This test must give the same result as the one that chose the SQL text. If the
                // text names @DOCDATE but the collection has no such parameter, or the reverse,
                // the command fails at execution.
                if (dtDocDate != System.Convert.ToDateTime(null))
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

                // This overwrites the field itself, so later calls on this object also see the
                // default cost centre instead of zero.
                if (intCostCentreID == 0)
                    intCostCentreID = intDefaultCostID;

                // This is read after the fallback above, so a zero is sent only when
                // intDefaultCostID is itself zero.
                objSQlComm.Parameters["@COSTCENTREID"].Value = intCostCentreID;

                // The header values are copied straight from the receipt fields. Every line
                // written for the same receipt therefore shares the same transaction, client, job,
                // document and reference numbers.
                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                if (dtDocDate != System.Convert.ToDateTime(null))
                    objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
                objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                // TRANTYPE and TRANSUBTYPE are the same literal pair in all three methods. Rows
                // from any posting route can only be told apart by cost centre, job and credit.
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                // The values are written as they stand: @NOMINALID receives intAnalysisID and
                // @ANALYSISID receives intNominalID. Keep this pairing in line with the other
                // insert methods and with the balance update, which uses intAnalysisID.
                objSQlComm.Parameters["@NOMINALID"].Value = intAnalysisID;
                objSQlComm.Parameters["@ANALYSISID"].Value = intNominalID;
                // A receipt analysis line is always a credit, so debit, allocation and discount
                // are fixed at zero.
                objSQlComm.Parameters["@DEBIT"].Value = 0.00;
                // The credit is the whole gross amount. For example, a gross amount of 250.00
                // gives one row crediting 250.00, and the balance update below moves by the same
                // 250.00.
                objSQlComm.Parameters["@CREDIT"].Value = dblGrossAmount;
                objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0.00;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = 0.00;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                // CREATEDON and LASTCHANGEDON each read the clock separately, so they can differ
                // slightly.
                objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                // The Reconciled value is written as it stands, whatever the reconcile date is.
                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                // A MinValue reconcile date means "not reconciled on a date" and is stored as
                // NULL. MinValue is outside the SQL DateTime range.
                if (ReconcileDate != System.Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                else objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;
                // The journal row is written before the balance is adjusted. If the balance update
                // then throws a SqlException, the insert has already run on this command. Whether
                // it stays depends on any transaction the caller attached to the command.
                objSQlComm.ExecuteNonQuery();

                if (boolRelateUser)
                {
                    // Balances are not touched for period 9999 or for year flag "L". They are also
                    // left alone unless boolRelateUser is set.
                    if (intPeriodNo != 9999 && strYearFlag != "L") // only update nomanal and analbalance in the relationship is user to user
                        Functions.UpdateNomAnalBalance(objSQlComm, intAnalysisID, dblGrossAmount, 0.00);
                }


                // True means the insert and any balance update that applied finished without a
                // SqlException. It does not show whether the balance was actually updated.
                return true;
            }
            catch (SqlException SQLException)
            {
                // ToString keeps the exception type, message and stack trace, not just Message, so
                // ErrorMsg can be long.
                ErrorMsg = SQLException.ToString();
                // The command is disposed before false is returned, so a caller that gets false
                // should not run further statements on it.
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Splits the receipt into one JOURNAL credit line per cost centre, taken from
        /// dblCostCentreJobDataTable. It then makes a single balance update for the receipt total.
        /// </summary>
        private bool InsertCostCentreAnalysisReceipt(SqlCommand objSQlComm)
        {
            // This runs before the try block, exactly as in the single-line method. Anything
            // thrown here is not turned into a false result.
            objSQlComm.Parameters.Clear();
            try
            {
                string strSql = "";
                // The same DOCDATE choice as in the single-line method. This test and the two
                // @DOCDATE tests below must always agree.
                if (dtDocDate == System.Convert.ToDateTime(null))
                {
                    strSql = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                    strSql += "TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                    strSql += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                    strSql += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                    strSql += " VALUES ";
                    strSql += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                    strSql += "@TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                    strSql += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                    strSql += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                }
                else
                {
                    strSql = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                    strSql += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                    strSql += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                    strSql += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                    strSql += " VALUES ";
                    strSql += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                    strSql += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                    strSql += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                    strSql += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                }

                objSQlComm.CommandText = strSql;




                // @COSTCENTREID, @JOBID and @CREDIT are declared here but get their values inside
                // the posting loop, once per grouped line. Every other parameter is set once and
                // shared by all lines.
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                if (dtDocDate != System.Convert.ToDateTime(null))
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

                // Unlike the single-line method, the receipt's own intJobID and intCostCentreID
                // fields are not read here. Job and cost centre come from each grouped row
                // instead.
                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                if (dtDocDate != System.Convert.ToDateTime(null))
                    objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
                objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                objSQlComm.Parameters["@NOMINALID"].Value = intAnalysisID;
                objSQlComm.Parameters["@ANALYSISID"].Value = intNominalID;
                // Debit, allocation and discount are fixed at zero for every grouped line. Only
                // the credit changes from line to line.
                objSQlComm.Parameters["@DEBIT"].Value = 0.00;
                objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0.00;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = 0.00;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                if (ReconcileDate != System.Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                else objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;
                // The timestamps are taken once, before the loop, so every line of this receipt
                // shares the same CREATEDON and LASTCHANGEDON values.
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;

                // Working table that totals AMOUNT per cost centre before posting.
                DataTable dblTable = new DataTable();
                // These three columns are built with Type.GetType strings as Int32, Int32 and
                // Double. AMOUNT is therefore summed as a double.
                dblTable.Columns.Add("COSTID", Type.GetType("System.Int32"));
                dblTable.Columns.Add("JOBID", Type.GetType("System.Int32"));
                dblTable.Columns.Add("AMOUNT", Type.GetType("System.Double"));
                // This holds the working table's row position for the current source row's cost
                // centre. It is recalculated for each row.
                int index = 0;
                // Only rows with CLIENTID > 0 are posted, taken in ascending cost centre order.
                // Rows are grouped by cost centre alone, so the grouped line keeps the JOBID of
                // the first row seen for that centre. For example, rows (centre 3, job 7, 100) and
                // (centre 3, job 9, 50) give one line: centre 3, job 7, credit 150.
                foreach (DataRow dblRow in dblCostCentreJobDataTable.Select("CLIENTID>0", "COSTCENTREID ASC"))
                {
                    // A row whose AMOUNT and ALLOCATED are both zero is skipped. A row with only
                    // ALLOCATED non-zero still adds its AMOUNT, so it can produce a line with a
                    // zero credit.
                    if (SetDoubleValue(dblRow["AMOUNT"].ToString()) != 0.00 ||
                        SetDoubleValue(dblRow["ALLOCATED"].ToString()) != 0.00)

                    {
                        // GetDataIndex returns a negative value when the cost centre is not yet in
                        // the working table.
                        index = GetDataIndex(dblTable, SetIntegerValue(dblRow["COSTCENTREID"].ToString()));
                        // A negative index means this cost centre has not been seen yet, so a new
                        // working row is started with that row's job and amount. ALLOCATED only
                        // decides whether a row counts and is never carried into the working
                        // table.
                        if (index < 0)
                        {
                            // The first qualifying row for a centre fixes its JOBID. Later rows
                            // for the same centre only add to AMOUNT, through the else branch.
                            dblTable.Rows.Add(SetIntegerValue(dblRow["COSTCENTREID"].ToString()),
                                              SetIntegerValue(dblRow["JOBID"].ToString()),
                                              SetDoubleValue(dblRow["AMOUNT"].ToString()));
                        }
                        else
                            dblTable.Rows[index]["AMOUNT"] = SetDoubleValue(dblTable.Rows[index]["AMOUNT"].ToString()) +
                                                             SetDoubleValue(dblRow["AMOUNT"].ToString());

                    }
                }

                // add lines to transaction
                foreach (DataRow dblRow in dblTable.Rows)
                {
                    // A grouped cost centre of zero is posted against the default cost centre
                    // instead.
                    if (SetIntegerValue(dblRow["COSTID"].ToString()) == 0)
                    {
                        // Grouping happened before this substitution. If the source data has rows
                        // for centre 0 and also for the default centre, they produce two separate
                        // lines with the same COSTCENTREID.
                        objSQlComm.Parameters["@COSTCENTREID"].Value = intDefaultCostID;
                    }
                    else
                    {

                        // The grouped cost centre is parsed again from the working row, so it is
                        // posted exactly as it was grouped.
                        objSQlComm.Parameters["@COSTCENTREID"].Value = SetIntegerValue(dblRow["COSTID"].ToString());
                    }
                    // This is the JOBID kept from the first source row of the centre, not a
                    // combined value for all its rows.
                    objSQlComm.Parameters["@JOBID"].Value = SetIntegerValue(dblRow["JOBID"].ToString());
                    // The credit is the grouped sum. For example, source amounts 100 and 50 for
                    // centre 3 give one credit of 150.
                    objSQlComm.Parameters["@CREDIT"].Value = SetDoubleValue(dblRow["AMOUNT"].ToString());


                    // Each execution sends the shared header values together with this line's
                    // three values. If a later line fails, the lines already executed are not
                    // undone here, and the method returns false from the catch.
                    objSQlComm.ExecuteNonQuery();
                }
                // The working table is only needed to build the lines and is released once they
                // are written.
                dblTable.Dispose();
                // The balance is updated once for the whole receipt using dblGrossAmount, not once
                // per line, as the journal lines themselves carry the gross amounts.
                if (boolRelateUser)
                {

                    if (intPeriodNo != 9999 && strYearFlag != "L") // only update nomanal and analbalance in the relationship is user to user
                        Functions.UpdateNomAnalBalance(objSQlComm, intAnalysisID, dblGrossAmount, 0.00);
                }
                // True is returned even when no grouped line was written, for example when every
                // row has CLIENTID 0 or zero amounts. The balance update above still ran with
                // dblGrossAmount in that case.
                return true;
            }
            catch (SqlException SQLException)
            {
                // As in the single-line method, the full exception text is kept for the caller to
                // read from ErrorMsg.
                ErrorMsg = SQLException.ToString();
                // The passed command is disposed on failure, so the caller cannot go on using it
                // for further lines.
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Posts one credit line for a job and cost centre supplied by the caller. The balance
        /// update uses that line's amount, so each call adds its own share.
        /// </summary>
        public bool InsertCostCentreAnalysisClientReceipt(SqlCommand objSQlComm, int intJobID, int intCostCentID,
            double dblAmount)
        {
            // This method is public, unlike the other two, and takes the job, cost centre and
            // amount as arguments. A caller posts several lines by calling it once per line, and
            // each call rebuilds the whole parameter set.
            objSQlComm.Parameters.Clear();
            try
            {
                string strSql = "";
                // The statement is built in one pass. DOCDATE is inserted in two places, once in
                // the column list and once in the value list, and both use the same test so the
                // positions stay matched.
                strSql = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                // Like @DOCDATE below, DOCDATE is left out when no document date is set.
                if (dtDocDate != System.Convert.ToDateTime(null))
                    strSql += "DOCDATE, ";
                strSql += "TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                strSql += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                strSql += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSql += " VALUES ";
                strSql += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                if (dtDocDate != System.Convert.ToDateTime(null))
                    strSql += "@DOCDATE, ";
                strSql += "@TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                strSql += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                strSql += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";


                SaveComm.CommandText = strSql;


                // The parameter set matches the other two methods. That includes @DOCDATE only
                // when a document date is set, which must agree with the text built above.
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                if (dtDocDate != System.Convert.ToDateTime(null))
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

                // The header values come from the receipt fields, while JOBID, CREDIT and
                // COSTCENTREID are filled from the method's arguments further down.
                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                if (dtDocDate != System.Convert.ToDateTime(null))
                    objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
                objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                objSQlComm.Parameters["@NOMINALID"].Value = intAnalysisID;
                objSQlComm.Parameters["@ANALYSISID"].Value = intNominalID;
                objSQlComm.Parameters["@DEBIT"].Value = 0.00;
                objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0.00;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = 0.00;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;

                // For example, a call with job 7, cost centre 0 and amount 80 writes JOBID 7, the
                // default cost centre and a credit of 80. It then moves the balance by 80 when the
                // period rules allow.
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                objSQlComm.Parameters["@CREDIT"].Value = dblAmount;
                // A cost centre of zero falls back to the default cost centre, as in the grouped
                // posting.
                if (intCostCentID == 0)
                {
                    objSQlComm.Parameters["@COSTCENTREID"].Value = intDefaultCostID;
                }
                else
                {

                    objSQlComm.Parameters["@COSTCENTREID"].Value = intCostCentID;
                }

                // The reconcile values are set last, but the order does not matter because all
                // values are in place before ExecuteNonQuery.
                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                if (ReconcileDate != System.Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                else objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;

                // One row is written per call. Nothing here checks that dblAmount is non-zero, so
                // a zero amount still produces a row with a zero credit.
                objSQlComm.ExecuteNonQuery();

                if (boolRelateUser)
                {
                    // Same period and year-flag rule as the other inserts, but the balance moves
                    // by dblAmount for this line only.
                    if (intPeriodNo != 9999 && strYearFlag != "L") // only update nomanal and analbalance in the relationship is user to user
                        Functions.UpdateNomAnalBalance(objSQlComm, intAnalysisID, dblAmount, 0.00);

                }


                // True means this one line, and its balance share when that applies, finished
                // without a SqlException.
                return true;
            }
            catch (SqlException SQLException)
            {
                // The full exception text goes into ErrorMsg, replacing any earlier message from
                // another posting call.
                ErrorMsg = SQLException.ToString();
                SaveComm.Dispose();
                return false;
            }
        }
        #endregion
    }
}

/*
 * Loads the journal header rows of one receipt batch into a new DataTable, selecting them by the
 * document number held in the strDocNo field. The three FetchBatchData overloads run nearly the
 * same query. One filters by a caller-given year flag and sums allocations from the WIP and
 * ALLOCATION tables. One fixes the year flag to "C" and reads the journal's stored allocation
 * amount. One reuses a caller's SqlCommand and returns fewer columns. Each copies reader values
 * row by row into typed columns, rewriting the shared strPeriodDesc field as it goes, and on
 * SqlException stores the message in strErrMsg and returns null.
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
        /// Returns bank-side "Master Control" receipt journals whose DOCNO equals strDocNo and
        /// whose YearFlag equals TransactionYear, so strDocNo must be set before the call. It works
        /// on the shared Connection field.
        /// </summary>
        public DataTable FetchBatchData(String TransactionYear)
        {
           
            // The cursor is put back to Default both before the normal return and in the
            // SqlException handler below.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            DataTable objDataTable = new DataTable();
            string sSQl = "";
            
            // ALLOCAMOUNT sums every ALLOCATION row whose ADJID or DocID matches a 'Receipt' WIP
            // row of the journal with the same client and job. The sign flips when the WIP net
            // amount is negative: an allocation of 30 against a WIP netamount of -50 contributes
            // -30. BANKACCOUNT joins nominal code and description with four spaces, so "1200" and
            // "Bank" give "1200    Bank".
            sSQl = "SELECT J.ID, J.TRANID, J.DOCNO, J.DOCDATE, J.REFNO, J.PayType, J.TRANDATE, J.PERIODNO, PD.PERIODDESC, J.TRANTYPE, J.TRANSUBTYPE, sum(case when WIP.netamount <0 then -AL.CONVAMOUNT else AL.CONVAMOUNT end) AS ALLOCAMOUNT, J.CLIENTID, J.JOBID, J.RECONCILED, J.NARRATION, J.HEADERNARRATION, J.HEADERTOTAL, J.CONVDEBIT AS TOTAL, NA.NAME AS CLIENTNAME, CL.CODE AS CLIENTCODE, JO.NAME AS JOBNAME, JO.CODE AS JOBCODE, J.ANALYSISID, J.CONVNETAMOUNT AS NETAMOUNT, J.CONVVATAMOUNT AS VATAMOUNT, (N.CODE + '    ' + N.DESCRIPTION) AS BANKACCOUNT, N1.DESCRIPTION AS ANALYSISDESC, C.DESCRIPTION AS CURRENCY, J.YearFlag FROM JOURNAL J LEFT OUTER JOIN CLIENT CL ON J.CLIENTID = CL.ID LEFT OUTER JOIN JOB JO ON J.JOBID = JO.ID LEFT OUTER JOIN NAME NA ON CL.NAMEID = NA.ID LEFT OUTER JOIN NOMINALANALYSIS N ON J.NOMINALID = N.ID LEFT OUTER JOIN NOMINALANALYSIS N1 ON J.ANALYSISID = N1.ID LEFT OUTER JOIN CURRENCY C ON N.CURRENCYID = C.ID LEFT OUTER JOIN PERIODSDATE PD ON J.PERIODNO = PD.PERIODNO left Join WIP on WIP.Journalid=J.ID and WIP.TranType='Receipt' LEFT OUTER JOIN ALLOCATION AL ON ((WIP.Journalid = AL.ADJID or WIP.Journalid = AL.DocID) and WIP.Clientid=AL.Clientid and WIP.Jobid=AL.Jobid) ";
            // Testing J.NOMINALID = N.ID in the WHERE clause drops journals without a matching
            // nominal record, so the left join to N acts as an inner join, and only bank accounts
            // with ISBANKACC = 'Yes' qualify. The GROUP BY folds the rows that the WIP and
            // ALLOCATION joins multiply, so SUM runs over them per journal. Rows come back in
            // transaction-date order.
            sSQl = sSQl + "WHERE J.TRANTYPE = 'RECEIPT' AND J.TRANSUBTYPE = 'Master Control' AND J.NOMINALID = N.ID AND N.ISBANKACC = 'Yes' AND J.DOCNO = @DOCNO AND J.YEARFLAG = @YEARFLAG GROUP BY J.ID, J.TranID, J.DocNo, J.DocDate, J.RefNo, J.PayType, J.TranDate, J.PeriodNo, PD.PeriodDesc, J.TranType, J.TranSubType,J.AllocAmount,J.ClientID, J.JobID, J.Reconciled, J.Narration, J.HeaderNarration, J.HeaderTotal, J.ConvDebit,NA.Name, CL.Code, JO.Code, JO.Name, JO.Code, J.AnalysisID, J.ConvNetAmount, J.ConvVATAmount, N.Code,N.Description, N1.Description, C.Description, J.YearFlag ORDER BY J.TRANDATE";

            SqlCommand objSQlComm = new SqlCommand(sSQl, Connection);
            // Only this overload raises the timeout, to 300 seconds from the SqlCommand default of
            // 30.
            objSQlComm.CommandTimeout = 300;
            objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
            objSQlComm.Parameters["@DOCNO"].Value = strDocNo;
            objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
            // A null TransactionYear is sent as an empty string rather than left without a value,
            // so the query still runs but matches only journals whose YearFlag is empty.
            objSQlComm.Parameters["@YEARFLAG"].Value = (object)TransactionYear ?? "";

            SqlDataReader dr = null;

            try
            {
                // An already open connection is reused as is. On the success path the connection
                // is not closed afterwards.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                // Columns are defined only once the reader has executed. Their order must match
                // the positional object array given to Rows.Add below: allocation and money
                // columns are Double, the two dates are DateTime, and everything else is String.
                dr = objSQlComm.ExecuteReader();
                objDataTable.Columns.Add("ID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("REFNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PayType", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANSUBTYPE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ALLOCAMOUNT", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("CLIENTID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JOBID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CLIENTNAME", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JOBNAME", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CLIENTCODE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JOBCODE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANDATE", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("PERIODNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PERIODDESC", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BANKACCOUNT", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DOCNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DOCDATE", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("HEADERTOTAL", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("HEADERNARRATION", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("NARRATION", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TOTAL", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("NETAMOUNT", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("VATAMOUNT", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("ANALYSISDESC", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("RECONCILED", System.Type.GetType("System.String")); 

                while (dr.Read())
                {
                    // Convert.ToDateTime(null) yields DateTime.MinValue, which stands in for a
                    // NULL date because DBNull.ToString() is empty and fails the length test.
                    // Dates are parsed back from their string form, so the round trip depends on
                    // the current culture's date format.
                    DateTime dTranDate = Convert.ToDateTime(null);
                    if (dr["TRANDATE"].ToString().Length > 0 )
                        dTranDate = Convert.ToDateTime(dr["TRANDATE"].ToString());

                    DateTime dDocDate = Convert.ToDateTime(null);
                    if (dr["DOCDATE"].ToString().Length > 0 )
                        dDocDate = Convert.ToDateTime(dr["DOCDATE"].ToString());

                    string anaDesc = "";
                    // An ANALYSISID that SetIntegerValue reads as 0 is shown as "Split Analysis"
                    // instead of the joined N1 description.
                    if ((SetIntegerValue(dr["ANALYSISID"].ToString()) == 0))
                    {
                        anaDesc = "Split Analysis";
                    }
                    else
                    {
                        anaDesc = dr["ANALYSISDESC"].ToString();
                    }

                    // Only year flag "C" keeps period text: period number 9999 becomes "Future
                    // Period" and any other takes PERIODDESC from PERIODSDATE. Every other flag
                    // becomes "Previous Year". The text goes into the class field strPeriodDesc,
                    // so after the loop that field holds the last row's value.
                    if (Convert.ToString(dr["YearFlag"]) == "C")
                    {
                        if (SetIntegerValue(dr["PeriodNo"]) == 9999)
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = Convert.ToString(dr["PeriodDesc"]);
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }
                    double dAllocamount = 0;
                    // A NULL sum, which arises when no allocation row matched, leaves the amount
                    // at 0 without calling SetDoubleValue.
                    if ((dr["ALLOCAMOUNT"] != DBNull.Value))
                    {
                        dAllocamount = SetDoubleValue(dr["ALLOCAMOUNT"].ToString());
                    }

                    // Values are placed by position, so adding, removing or reordering a column
                    // above means changing this array in the same place.
                    objDataTable.Rows.Add(new object[] { 
						dr["ID"].ToString(), 
						dr["TRANID"].ToString(),  
						dr["REFNO"].ToString(),
                        dr["PayType"].ToString(),
                        dr["TRANTYPE"].ToString(),
                        dr["TRANSUBTYPE"].ToString(),
                        dAllocamount,
                        dr["CLIENTID"].ToString(),
                        dr["JOBID"].ToString(),
                        dr["CLIENTNAME"].ToString(),
                        dr["JOBNAME"].ToString(),
                        dr["CLIENTCODE"].ToString(),
                        dr["JOBCODE"].ToString(),
                        dTranDate,
                        dr["PERIODNO"].ToString(),
                        strPeriodDesc,
                        dr["BANKACCOUNT"].ToString(),
                        dr["DOCNO"].ToString(),
                        dDocDate,
                        SetDoubleValue(dr["HEADERTOTAL"].ToString()),
                        dr["HEADERNARRATION"].ToString(),
                        dr["NARRATION"].ToString(),
                        SetDoubleValue(dr["TOTAL"].ToString()),
                        SetDoubleValue(dr["NETAMOUNT"].ToString()),
						SetDoubleValue(dr["VATAMOUNT"].ToString()),
                        anaDesc,
                        dr["RECONCILED"].ToString()                    
                        });
                }
                // The reader and command are released here and in the SqlException handler, while
                // the connection stays open.
                dr.Close();
                objSQlComm.Dispose();

                System.Windows.Forms.Cursor.Current = Cursors.Default;

                return objDataTable;
            }
            catch (SqlException ex)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                // Callers must check for a null result and then read strErrMsg. Unlike the success
                // path, this handler closes the shared connection. The reader is closed only if
                // ExecuteReader got as far as assigning it.
                strErrMsg = ex.Message;
                Connection.Close();
                if (dr != null)
                    dr.Close();
                objSQlComm.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Performs the same batch lookup as the year-taking overload, but the year flag is fixed
        /// to 'C' and the timeout is left at its default. ALLOCAMOUNT comes from the journal's own
        /// stored column rather than being summed from allocations. It returns the same 27-column
        /// layout, in the same order.
        /// </summary>
        public DataTable FetchBatchData()
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            DataTable objDataTable = new DataTable();
            string sSQl = "";

            // ALLOCATION is joined on ADJID, but none of its columns are selected. Because the
            // GROUP BY includes J.ALLOCAMOUNT, any duplicate rows that join produces fold back
            // into one.
            sSQl = "SELECT J.ID, J.TRANID, J.DOCNO, J.DOCDATE, J.REFNO, J.PayType, J.TRANDATE, J.PERIODNO, PD.PERIODDESC, J.TRANTYPE, J.TRANSUBTYPE, J.ALLOCAMOUNT AS ALLOCAMOUNT, J.CLIENTID, J.JOBID, J.RECONCILED, J.NARRATION, J.HEADERNARRATION, J.HEADERTOTAL, J.CONVDEBIT AS TOTAL, NA.NAME AS CLIENTNAME, CL.CODE AS CLIENTCODE, JO.NAME AS JOBNAME, JO.CODE AS JOBCODE, J.ANALYSISID, J.CONVNETAMOUNT AS NETAMOUNT, J.CONVVATAMOUNT AS VATAMOUNT, (N.CODE + '    ' + N.DESCRIPTION) AS BANKACCOUNT, N1.DESCRIPTION AS ANALYSISDESC, C.DESCRIPTION AS CURRENCY, J.YEARFLAG FROM JOURNAL J LEFT OUTER JOIN CLIENT CL ON J.CLIENTID = CL.ID LEFT OUTER JOIN JOB JO ON J.JOBID = JO.ID LEFT OUTER JOIN NAME NA ON CL.NAMEID = NA.ID LEFT OUTER JOIN NOMINALANALYSIS N ON J.NOMINALID = N.ID LEFT OUTER JOIN NOMINALANALYSIS N1 ON J.ANALYSISID = N1.ID LEFT OUTER JOIN CURRENCY C ON N.CURRENCYID = C.ID LEFT OUTER JOIN PERIODSDATE PD ON J.PERIODNO = PD.PERIODNO LEFT OUTER JOIN ALLOCATION AL ON J.ID = AL.ADJID ";
            // The filters match the year-taking overload except that YEARFLAG is the literal 'C',
            // so no year parameter is needed.
            sSQl = sSQl + "WHERE TRANTYPE = 'RECEIPT'AND TRANSUBTYPE = 'Master Control' AND J.NOMINALID = N.ID AND N.ISBANKACC = 'Yes' AND DOCNO = @DOCNO AND J.YEARFLAG = 'C' GROUP BY J.ID, J.TranID, J.DocNo, J.DocDate, J.RefNo, J.PayType, J.TranDate, J.PeriodNo, PD.PeriodDesc, J.TranType, J.TranSubType,J.ALLOCAMOUNT,J.ClientID, J.JobID, J.Reconciled, J.Narration, J.HeaderNarration, J.HeaderTotal, J.ConvDebit,NA.Name, CL.Code, JO.Code, JO.Name, JO.Code, J.AnalysisID, J.ConvNetAmount, J.ConvVATAmount, N.Code,N.Description, N1.Description, C.Description, J.YearFlag ORDER BY TRANDATE";

            SqlCommand objSQlComm = new SqlCommand(sSQl, Connection);
            objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
            // @DOCNO again comes from the strDocNo field, read at the moment of the call.
            objSQlComm.Parameters["@DOCNO"].Value = strDocNo;

            SqlDataReader dr = null;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    // The shared connection is reopened here after a previous SqlException closed
                    // it.
                    Connection.Open();
                }
                dr = objSQlComm.ExecuteReader();
                objDataTable.Columns.Add("ID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("REFNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PayType", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANSUBTYPE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ALLOCAMOUNT", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("CLIENTID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JOBID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CLIENTNAME", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JOBNAME", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CLIENTCODE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JOBCODE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANDATE", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("PERIODNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PERIODDESC", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BANKACCOUNT", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DOCNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DOCDATE", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("HEADERTOTAL", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("HEADERNARRATION", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("NARRATION", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TOTAL", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("NETAMOUNT", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("VATAMOUNT", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("ANALYSISDESC", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("RECONCILED", System.Type.GetType("System.String")); 

                while (dr.Read())
                {
                    DateTime dTranDate = Convert.ToDateTime(null);
                    if (dr["TRANDATE"].ToString().Length > 0)
                        dTranDate = Convert.ToDateTime(dr["TRANDATE"].ToString());

                    DateTime dDocDate = Convert.ToDateTime(null);
                    if (dr["DOCDATE"].ToString().Length > 0)
                        dDocDate = Convert.ToDateTime(dr["DOCDATE"].ToString());

                    string anaDesc = "";
                    // Uses the same zero-ANALYSISID rule as the other 27-column overload.
                    if ((SetIntegerValue(dr["ANALYSISID"].ToString()) == 0))
                    {
                        anaDesc = "Split Analysis";
                    }
                    else
                    {
                        anaDesc = dr["ANALYSISDESC"].ToString();
                    }

                    // Given the WHERE clause, YearFlag is always "C" here, so only the 9999 test
                    // decides between "Future Period" and PERIODDESC.
                    if (Convert.ToString(dr["YearFlag"]) == "C")
                    {
                        if (SetIntegerValue(dr["PeriodNo"]) == 9999)
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = Convert.ToString(dr["PeriodDesc"]);
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }

                    // J.ALLOCAMOUNT itself may be NULL on a journal, and then the value stays 0.
                    double dAllocamount = 0;
                    if ((dr["ALLOCAMOUNT"] != DBNull.Value))
                    {
                        dAllocamount = SetDoubleValue(dr["ALLOCAMOUNT"].ToString());
                    }

                    // The positional order is identical to the year-taking overload, so both
                    // return the same table layout.
                    objDataTable.Rows.Add(new object[] { 
						dr["ID"].ToString(), 
						dr["TRANID"].ToString(),  
						dr["REFNO"].ToString(),
                        dr["PayType"].ToString(),
                        dr["TRANTYPE"].ToString(),
                        dr["TRANSUBTYPE"].ToString(),
                        dAllocamount,
                        dr["CLIENTID"].ToString(),
                        dr["JOBID"].ToString(),
                        dr["CLIENTNAME"].ToString(),
                        dr["JOBNAME"].ToString(),
                        dr["CLIENTCODE"].ToString(),
                        dr["JOBCODE"].ToString(),
                        dTranDate,
                        dr["PERIODNO"].ToString(),
                        strPeriodDesc,
                        dr["BANKACCOUNT"].ToString(),
                        dr["DOCNO"].ToString(),
                        dDocDate,
                        SetDoubleValue(dr["HEADERTOTAL"].ToString()),
                        dr["HEADERNARRATION"].ToString(),
                        dr["NARRATION"].ToString(),
                        SetDoubleValue(dr["TOTAL"].ToString()),
                        SetDoubleValue(dr["NETAMOUNT"].ToString()),
						SetDoubleValue(dr["VATAMOUNT"].ToString()),
                        anaDesc,
                        dr["RECONCILED"].ToString()
                       
                        });
                }
                dr.Close();
                objSQlComm.Dispose();

                System.Windows.Forms.Cursor.Current = Cursors.Default;

                return objDataTable;
            }
            catch (SqlException ex)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                // Closing the shared connection means the next call on this class reopens it
                // through the Closed check.
                Connection.Close();
                if (dr != null)
                    dr.Close();
                objSQlComm.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Runs a reduced batch query on a command supplied by the caller, using that command's
        /// connection and any transaction attached to it. This overload never opens or closes a
        /// connection. It returns 17 columns, without client, job, analysis, allocation, net or VAT
        /// values.
        /// </summary>
        public DataTable FetchBatchData(SqlCommand objSQlComm)
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            // Clearing the parameters and replacing CommandText discards whatever the caller had
            // set on the command, and nothing restores it afterwards. The command is not disposed,
            // since the caller supplied it.
            objSQlComm.Parameters.Clear();

            DataTable objDataTable = new DataTable();
            string sSQl = "";

            // TOTAL here is the raw J.DEBIT, whereas the other overloads use CONVDEBIT, and
            // BANKACCOUNT is the nominal description alone without its code. No aggregating join
            // is made, so there is no GROUP BY.
            sSQl = "SELECT J.ID, J.TRANID, J.DOCNO, J.DOCDATE, J.REFNO, J.PayType, J.TRANDATE, J.PERIODNO, PD.PERIODDESC, J.TRANTYPE, J.TRANSUBTYPE, J.RECONCILED, J.NARRATION, J.HEADERNARRATION, J.HEADERTOTAL, J.DEBIT AS TOTAL, N.DESCRIPTION AS BANKACCOUNT, C.DESCRIPTION AS CURRENCY, J.YearFlag FROM JOURNAL J LEFT OUTER JOIN NOMINALANALYSIS N ON J.NOMINALID = N.ID  LEFT OUTER JOIN CURRENCY C ON N.CURRENCYID = C.ID LEFT OUTER JOIN PERIODSDATE PD ON J.PERIODNO = PD.PERIODNO WHERE TRANTYPE = 'RECEIPT'AND TRANSUBTYPE = 'Master Control' AND J.NOMINALID = N.ID AND N.ISBANKACC = 'Yes' AND DOCNO = @DOCNO  AND J.YEARFLAG = 'C' ORDER BY TRANDATE";

            objSQlComm.CommandText = sSQl;

            objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
            objSQlComm.Parameters["@DOCNO"].Value = strDocNo;

            SqlDataReader dr = null;

            try
            {
                // The command's connection must already be open. Otherwise ExecuteReader throws
                // InvalidOperationException, which the SqlException handler does not catch.
                dr = objSQlComm.ExecuteReader();
                objDataTable.Columns.Add("ID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("REFNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PayType", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANSUBTYPE", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TRANDATE", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("PERIODNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PERIODDESC", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BANKACCOUNT", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DOCNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DOCDATE", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("HEADERTOTAL", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("HEADERNARRATION", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("NARRATION", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TOTAL", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("RECONCILED", System.Type.GetType("System.String")); 

                while (dr.Read())
                {
                    DateTime dTranDate = Convert.ToDateTime(null);
                    if (dr["TRANDATE"].ToString().Length > 0)
                        dTranDate = Convert.ToDateTime(dr["TRANDATE"].ToString());

                    DateTime dDocDate = Convert.ToDateTime(null);
                    if (dr["DOCDATE"].ToString().Length > 0)
                        dDocDate = Convert.ToDateTime(dr["DOCDATE"].ToString());

                    // The query filters on YEARFLAG = 'C', so the "Previous Year" branch cannot be
                    // reached from this overload.
                    if (Convert.ToString(dr["YearFlag"]) == "C")
                    {
                        if (SetIntegerValue(dr["PeriodNo"]) == 9999)
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = Convert.ToString(dr["PeriodDesc"]);
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }

                    // Seventeen positional values follow the narrower column list above. Code that
                    // reads the allocation, client, job or amount columns of the other overloads
                    // will not find them in this table.
                    objDataTable.Rows.Add(new object[] { 
						dr["ID"].ToString(), 
						dr["TRANID"].ToString(),  
						dr["REFNO"].ToString(),
                        dr["PayType"].ToString(),
                        dr["TRANTYPE"].ToString(),                        
                        dr["TRANSUBTYPE"].ToString(),
                        dTranDate,
                        dr["PERIODNO"].ToString(),
                        strPeriodDesc,
                        dr["BANKACCOUNT"].ToString(),
                        dr["DOCNO"].ToString(),
                        dDocDate,
                        SetDoubleValue(dr["HEADERTOTAL"].ToString()),
                        dr["HEADERNARRATION"].ToString(),
                        dr["NARRATION"].ToString(),
                        SetDoubleValue(dr["TOTAL"].ToString()),
                        dr["RECONCILED"].ToString()
                        });
                }
                // Only the reader is closed; the command and its connection remain the caller's to
                // manage.
                dr.Close();

                System.Windows.Forms.Cursor.Current = Cursors.Default;

                return objDataTable;
            }
            catch (SqlException ex)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                // Keeps the same null-and-strErrMsg contract as the other overloads, but leaves
                // the caller's connection and command untouched.
                strErrMsg = ex.Message;
                if (dr != null)
                    dr.Close();
                return null;
            }
        }
    }
}

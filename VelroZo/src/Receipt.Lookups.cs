/*
 * Reads and updates receipt records in the JOURNAL, WIP and ALLOCATION tables, working from field
 * values already held on the Receipt object. The update methods build parameterised UPDATE
 * statements, run them and report success as a bool; the two header updates do this inside their
 * own transaction on the shared Connection. Lookup methods open the shared Connection if it is
 * closed, read rows into a scalar or a DataTable, and record any SqlException message in strErrMsg
 * instead of throwing. FetchData also fills linked-client and period fields as side effects. The
 * two allocation checks use a separate connection built from the same connection string.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class Receipt
    {
        #region Private Methods

        /// <summary>
        /// Rewrites the 'Master Control' JOURNAL row(s) for the current TRANID using the caller's
        /// command, so it runs on whatever connection and transaction the caller has attached. It
        /// returns true once ExecuteNonQuery finishes, even if no row matched. A SqlException is
        /// turned into false with the text stored in ErrorMsg; other exception types propagate to
        /// the caller.
        /// </summary>
        private bool UpdateMasterControlReceipt(SqlCommand objSQlComm)
        {
            // The command is shared with the caller, so it is cleared first; otherwise parameters
            // from an earlier statement on the same command would be sent along with this one.
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQLComm = "";
                // In standalone mode only the audit columns change, so header values stored in the
                // row stay as they are. Otherwise every header column is overwritten from the
                // object's fields.
                if (boolStandAlone)
                {
                    strSQLComm = "UPDATE JOURNAL SET LASTCHANGEDBY = @LASTCHANGEDBY, LASTCHANGEDON = @LASTCHANGEDON WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE = 'Master Control'";
                }
                else
                {
                    strSQLComm = "UPDATE JOURNAL SET CLIENTID = @CLIENTID, JOBID = @JOBID, REFNO = @REFNO, PayType = @PayType, TRANDATE = @TRANDATE, PERIODNO = @PERIODNO, HEADERTOTAL = @HEADERTOTAL, HEADERNARRATION = @HEADERNARRATION, NOMINALID = @NOMINALID, ANALYSISID = @ANALYSISID, DEBIT = @DEBIT, CREDIT = @CREDIT, NETAMOUNT = @NETAMOUNT, GROSSAMOUNT = @GROSSAMOUNT, NARRATION = @NARRATION, ALLOCAMOUNT = @ALLOCAMOUNT, DISCAMOUNT = @DISCAMOUNT, CLIENTACCREFID=@CLIENTACCREFID, CLIENTBANKID=@CLIENTBANKID,LASTCHANGEDBY = @LASTCHANGEDBY, LASTCHANGEDON = @LASTCHANGEDON, VATAmount = @VATAmount,CONVERSIONRATE=@CONVERSIONRATE WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE = 'Master Control'";
                }
                objSQlComm.CommandText = strSQLComm;

                // The parameters added here must match the statement chosen above: three for
                // standalone mode and the full set otherwise. A name used in the SQL but not added
                // would make ExecuteNonQuery fail.
                if (boolStandAlone)
                {
                    objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                }
                else
                {
                    objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@HEADERNARRATION", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@CLIENTACCREFID", SqlDbType.VarChar));
                    objSQlComm.Parameters.Add(new SqlParameter("@CLIENTBANKID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                    objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Decimal));
                    objSQlComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));
                }

                // Values are assigned only when the full parameter set exists. Indexing one of
                // these names in standalone mode would throw, because those parameters were never
                // added.
                if (!boolStandAlone)
                {
                    objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                    objSQlComm.Parameters["@JOBID"].Value = intJobID;
                    objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                    objSQlComm.Parameters["@PayType"].Value = strPayType;
                    objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                    objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                    objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                    objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                    objSQlComm.Parameters["@NOMINALID"].Value = intNominalID;
                    objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                    // The master row is stored as a debit of the gross amount with a zero credit.
                    // For example, dblGrossAmount 120.00 writes DEBIT 120.00 and CREDIT 0, and
                    // GROSSAMOUNT also gets 120.00.
                    objSQlComm.Parameters["@DEBIT"].Value = dblGrossAmount;
                    objSQlComm.Parameters["@CREDIT"].Value = 0.0;
                    objSQlComm.Parameters["@NETAMOUNT"].Value = dblNetAmount;
                    objSQlComm.Parameters["@GROSSAMOUNT"].Value = dblGrossAmount;
                    objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmount;
                    objSQlComm.Parameters["@DISCAMOUNT"].Value = dblDiscAmount;
                    objSQlComm.Parameters["@NARRATION"].Value = strNarration;
                    objSQlComm.Parameters["@CLIENTACCREFID"].Value = strClientAccRefID;
                    objSQlComm.Parameters["@CLIENTBANKID"].Value = intClientBankID;
                    // VATAmount is written as 0 whatever VAT the receipt holds.
                    objSQlComm.Parameters["@VATAmount"].Value = 0;
                    objSQlComm.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                }

                // Both statements share these three parameters, so they are set once after the
                // branch. LASTCHANGEDON takes the local machine clock, not the server time.
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@TRANID"].Value = intTranID;

                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException e)
            {
                // ErrorMsg receives the full exception text, including the stack trace, whereas
                // the public methods below store only e.Message in strErrMsg.
                this.ErrorMsg = e.ToString();
                return false;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Renames a receipt's temporary document number to strDocNo in JOURNAL and also sets the
        /// document date, header total, narration and audit columns. The update runs in its own
        /// transaction on the shared Connection. It commits, then closes the connection and returns
        /// true. On SqlException it rolls back, closes, stores the message in strErrMsg, resets the
        /// cursor and returns false.
        /// </summary>
        public bool UpdateJournalHeader(string strTemp)
        {
            SqlCommand objSql = null;
            SqlTransaction transRec = null;

            try
            {
                string strSQL = "UPDATE JOURNAL SET DOCNO = @DOCNO, DOCDATE = @DOCDATE, HEADERTOTAL = @HEADERTOTAL, HEADERNARRATION = @HEADERNARRATION, ";
                strSQL = strSQL + "LASTCHANGEDBY = @LASTCHANGEDBY, LASTCHANGEDON = @LASTCHANGEDON ";
                // Rows are matched by DOCNO rather than ID, so every Receipt row carrying the
                // temporary number is changed by this single statement.
                strSQL = strSQL + "WHERE TRANTYPE = 'Receipt' AND DOCNO = @TEMPDOCNO";

                objSql = new SqlCommand(strSQL, Connection);

                // An already-open connection is used as it is. On both the success and the
                // SqlException paths it is closed before return, so a caller that had it open will
                // find it closed.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                // The transaction starts before the parameters are built and is attached to the
                // command. A command on a connection with a pending local transaction must
                // reference that transaction, or execution fails.
                transRec = Connection.BeginTransaction();
                objSql.Transaction = transRec;
                objSql.Parameters.Add(new SqlParameter("@DOCNO", System.Data.SqlDbType.VarChar));
                objSql.Parameters.Add(new SqlParameter("@DOCDATE", System.Data.SqlDbType.DateTime));
                objSql.Parameters.Add(new SqlParameter("@HEADERTOTAL", System.Data.SqlDbType.Decimal));
                objSql.Parameters.Add(new SqlParameter("@HEADERNARRATION", System.Data.SqlDbType.VarChar));
                objSql.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                objSql.Parameters.Add(new SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));
                objSql.Parameters.Add(new SqlParameter("@TEMPDOCNO", System.Data.SqlDbType.VarChar));

                objSql.Parameters["@DOCNO"].Value = strDocNo;
                objSql.Parameters["@DOCDATE"].Value = dtDocDate;
                objSql.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                objSql.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                objSql.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSql.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                objSql.Parameters["@TEMPDOCNO"].Value = strTemp;

                objSql.ExecuteNonQuery();

                // After the commit, the new DOCNO and header values are visible to other
                // connections. The connection is then closed, which returns it to the pool.
                transRec.Commit();

                objSql.Dispose();
                Connection.Close();
                return true;
            }
            catch (SqlException e)
            {
                // The rollback undoes the partial update so the rows keep their temporary number.
                // The connection is then closed.
                transRec.Rollback();
                Connection.Close();
                objSql.Dispose();
                transRec.Dispose();
                strErrMsg = e.Message;
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return false;
            }
        }
        /// <summary>
        /// Applies the same temporary-to-final DOCNO renaming to WIP rows of type Receipt, and
        /// changes only the DOCNO column. When it is called with the same strTemp as
        /// UpdateJournalHeader, the WIP and JOURNAL rows end up with the same DOCNO. Transaction
        /// handling, connection closing and the error path follow UpdateJournalHeader.
        /// </summary>
        public bool UpdateWIPHeader(string strTemp)
        {
            SqlCommand objSql = null;
            SqlTransaction transRec = null;

            try
            {
                // Every WIP Receipt row that has the temporary number is renamed; when none match,
                // the method still commits and returns true.
                string strSQL = "UPDATE WIP SET DOCNO = @DOCNO WHERE TRANTYPE = 'Receipt' AND DOCNO = @TEMPDOCNO";

                objSql = new SqlCommand(strSQL, Connection);

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                // The transaction wraps a single statement. It has to be set on the command before
                // ExecuteNonQuery because the connection now has a pending transaction.
                transRec = Connection.BeginTransaction();
                objSql.Transaction = transRec;
                objSql.Parameters.Add(new SqlParameter("@DOCNO", System.Data.SqlDbType.VarChar));
                objSql.Parameters.Add(new SqlParameter("@TEMPDOCNO", System.Data.SqlDbType.VarChar));
                objSql.Parameters["@DOCNO"].Value = strDocNo;
                objSql.Parameters["@TEMPDOCNO"].Value = strTemp;

                objSql.ExecuteNonQuery();

                transRec.Commit();

                objSql.Dispose();
                Connection.Close();
                return true;
            }
            catch (SqlException e)
            {
                transRec.Rollback();
                Connection.Close();
                objSql.Dispose();
                transRec.Dispose();
                strErrMsg = e.Message;
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return false;
            }
        }
        /// <summary>
        /// Returns true when any Receipt 'Master Control' JOURNAL row already uses strLodgementNo
        /// as its DOCNO. The current receipt is not excluded, so checking a saved receipt's own
        /// number also returns true. On SqlException the flag is still false, so the return value
        /// alone cannot tell a failed query from "no duplicate"; strErrMsg holds the message.
        /// </summary>
        public bool IsDuplicateLodgement(string strLodgementNo)
        {
            SqlCommand objSQlComm = null;
            bool boolDupLodg = false;

            Cursor.Current = Cursors.WaitCursor;

            // Only master-control rows are checked, so detail rows that share the same DOCNO do
            // not count twice.
            string strSQLComm = "SELECT ID FROM JOURNAL WHERE TRANTYPE = 'Receipt' AND TRANSUBTYPE = 'Master Control'  AND DOCNO = @DOCNO";
            objSQlComm = new SqlCommand(strSQLComm, Connection);
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", System.Data.SqlDbType.VarChar));
            objSQlComm.Parameters["@DOCNO"].Value = strLodgementNo;
            try
            {
                SqlDataReader objSQLReader = null;
                objSQLReader = objSQlComm.ExecuteReader();
                // Rows are not inspected, only counted as present. One or more rows sets the flag;
                // an empty result leaves it false.
                while (objSQLReader.Read())
                {
                    boolDupLodg = true;
                }
                objSQLReader.Close();
                Cursor.Current = Cursors.Default;
                objSQlComm.Dispose();
                Connection.Close();
                return boolDupLodg;
            }
            catch (SqlException e)
            {
                Connection.Close();
                objSQlComm.Dispose();
                strErrMsg = e.Message;
                Cursor.Current = Cursors.Default;
                return boolDupLodg;
            }
        }
        /// <summary>
        /// Looks up the TRANID of a Receipt JOURNAL row by its ID. It returns 0 when no row
        /// matches, when TRANID is null, or when a SqlException occurs; in the exception case
        /// strErrMsg is also set. The shared Connection is closed before return.
        /// </summary>
        public int GetTranID(int intRecID)
        {
            SqlCommand objSQlComm = null;
            int intTranID = 0;
            Cursor.Current = Cursors.WaitCursor;

            string strSQLComm = "SELECT TRANID FROM JOURNAL WHERE TRANTYPE = 'Receipt' AND ID = @ID";
            objSQlComm = new SqlCommand(strSQLComm, Connection);
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = intRecID;

            try
            {
                SqlDataReader objSQLReader = null;
                objSQLReader = objSQlComm.ExecuteReader();
                while (objSQLReader.Read())
                {
                    // DBNull converts to an empty string, so this check skips null TRANIDs and
                    // leaves the result at 0 instead of passing DBNull to SetIntegerValue.
                    if (objSQLReader["TRANID"].ToString() != "")
                        intTranID = SetIntegerValue(objSQLReader["TRANID"]);
                }
                objSQLReader.Close();
                Cursor.Current = Cursors.Default;
                objSQlComm.Dispose();
                Connection.Close();
                return intTranID;
            }
            catch (SqlException e)
            {
                Connection.Close();
                objSQlComm.Dispose();
                strErrMsg = e.Message;
                Cursor.Current = Cursors.Default;
                return intTranID;
            }
        }
        /// <summary>
        /// Runs two queries on the shared Connection. The first collects the clients linked for
        /// billing to the client of journal row ID into strClientLink and sets boolIsLink. The
        /// second loads journal row intID with its period description, client code and name, and
        /// job code into a DataTable. It also updates strPeriodDesc, strClientAccRefID,
        /// intClientBankID and intNominalID. The connection is left open on return, and null is
        /// returned if the second query throws a SqlException.
        /// </summary>
        public System.Data.DataTable FetchData()
        {
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";

            // Client rows are joined through ClientLink, where MasterID is the CLIENTID of the
            // given journal row; the IDs returned are the child clients linked for billing.
            strSQL = strSQL + "Select C.ID, C.Code, N.Name From Client C, ClientLink CL, Name N Where ";
            strSQL = strSQL + "C.ID=CL.ChildID and C.NAMEID = N.ID AND CL.LinkType='Linked for Billing' and ";
            strSQL = strSQL + "CL.MasterID IN(SELECT DISTINCT CLIENTID FROM JOURNAL ";
            strSQL = strSQL + "WHERE ID=@ID)";

            SqlCommand objSQlComm = new SqlCommand(strSQL, Connection);
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            objSQlComm = new SqlCommand(strSQL, Connection);
            objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = ID;

            SqlDataReader objSQLReader = null;
            objSQLReader = objSQlComm.ExecuteReader();
            int intRecCnt = 0;
            // The string is reset before the loop, so a repeated call rebuilds the list instead of
            // appending to the previous one.
            strClientLink = "";
            while (objSQLReader.Read())
            {
                strClientLink = strClientLink + objSQLReader["ID"].ToString() + ",";
                intRecCnt = intRecCnt + 1;
            }
            // The trailing comma is trimmed. For example, child IDs 12 and 15 build "12,15," and
            // end as "12,15"; with no rows the value stays "".
            if (strClientLink != "")
                strClientLink = strClientLink.Substring(0, strClientLink.Length - 1).Trim();
            // boolIsLink is only ever set to true here. When no linked clients are found, it keeps
            // whatever value it had before the call.
            if (intRecCnt > 0)
                boolIsLink = true;

            // The first reader must be closed before the same command and connection run the
            // second ExecuteReader, because a connection without multiple active result sets
            // allows only one open reader.
            objSQLReader.Close();

            strSQL = "";
            System.Data.DataTable ReceiptTab = new DataTable();

            // The period, client, name and job joins are LEFT joins, so the journal row is still
            // returned when any of them has no match; the joined columns then come back null.
            // YearFlag and the CONV* amounts are read from R.*, so they must be JOURNAL columns.
            strSQL = "select R.*, PD.PERIODDESC, C.CODE AS CLIENTCODE, N.NAME, J.CODE AS JOBCODE ";
            strSQL = strSQL + "FROM JOURNAL R LEFT OUTER JOIN CLIENT C ON ";
            strSQL = strSQL + " R.CLIENTID = C.ID LEFT OUTER JOIN JOB J ON ";
            strSQL = strSQL + " R.JOBID = J.ID LEFT JOIN NAME N ON ";
            strSQL = strSQL + " C.NAMEID = N.ID LEFT JOIN PERIODSDATE PD ON R.PERIODNO = PD.PERIODNO ";
            strSQL = strSQL + "WHERE R.ID = @ID";

            objSQlComm.CommandText = strSQL;
            // The command is reused from the first query, so the old @ID parameter is removed
            // before a new one bound to intID is added.
            objSQlComm.Parameters.Clear();
            objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = intID;
            try
            {
                objSQLReader = objSQlComm.ExecuteReader();

                // The columns are declared in the same order as the positional values in Rows.Add
                // below. Moving one without the other puts values under the wrong column or fails
                // type conversion, because DataTable converts each supplied value to its column
                // type.
                ReceiptTab.Columns.Add("TRANDATE", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("PERIODNO", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("PERIODDESC", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("TRANID", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("REFNO", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("PayType", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("CLIENTID", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("JOBID", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("NARRATION", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("DEBIT", System.Type.GetType("System.Double"));
                ReceiptTab.Columns.Add("NETAMOUNT", System.Type.GetType("System.Double"));
                ReceiptTab.Columns.Add("VATAMOUNT", System.Type.GetType("System.Double"));
                ReceiptTab.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.Double"));

                ReceiptTab.Columns.Add("CONVNETAMOUNT", System.Type.GetType("System.Double"));
                ReceiptTab.Columns.Add("CONVVATAMOUNT", System.Type.GetType("System.Double"));
                ReceiptTab.Columns.Add("CONVGROSSAMOUNT", System.Type.GetType("System.Double"));
                ReceiptTab.Columns.Add("CLIENTACCREFID", System.Type.GetType("System.String"));
                ReceiptTab.Columns.Add("CLIENTBANKID", System.Type.GetType("System.Int32"));
                ReceiptTab.Columns.Add("CONVERSIONRATE", System.Type.GetType("System.Double"));
                ReceiptTab.Columns.Add("BANKID", System.Type.GetType("System.Int32"));
                ReceiptTab.Columns.Add("DOCNO", System.Type.GetType("System.String"));

                while (objSQLReader.Read())
                {
                    // Converting a null string yields DateTime.MinValue, which is the value kept
                    // when TRANDATE is null or empty. Because the TRANDATE column is typed String,
                    // the date is stored in its string form.
                    DateTime datTranDate = System.Convert.ToDateTime((string)null);
                    if (objSQLReader["TRANDATE"].ToString().Length > 0)
                        datTranDate = System.Convert.ToDateTime(objSQLReader["TRANDATE"].ToString());
                    
                    // When YearFlag is "C", the description comes from PERIODSDATE, except that
                    // PeriodNo 9999 shows "Future Period". Any other flag, including null, shows
                    // "Previous Year".
                    if (System.Convert.ToString(objSQLReader["YearFlag"]) == "C")
                    {
                        if ((SetIntegerValue(objSQLReader["PeriodNo"]) == 9999))
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = System.Convert.ToString(objSQLReader["PeriodDesc"]);
                        
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }
                    // These three fields are overwritten only when the column is not null. A null
                    // value therefore leaves the field's previous value in place, and that value
                    // is written into this row.
                    if (objSQLReader["ClientAccRefID"] != DBNull.Value)
                    {
                        strClientAccRefID = objSQLReader["ClientAccRefID"].ToString(); 
                    }
                    if (objSQLReader["ClientBankID"] != DBNull.Value)
                    {
                        intClientBankID = SetIntegerValue(objSQLReader["ClientBankID"].ToString());
                    }
                    if (objSQLReader["NominalID"] != DBNull.Value)
                    {
                        intNominalID = SetIntegerValue(objSQLReader["NominalID"].ToString());
                    }

                    // Values are supplied by position, matching the column order above. The BANKID
                    // column receives intNominalID.
                    ReceiptTab.Rows.Add(
                            datTranDate
                            , objSQLReader["PERIODNO"].ToString()
                            , strPeriodDesc
                            , objSQLReader["TRANID"].ToString()
                            , objSQLReader["REFNO"].ToString()
                            , objSQLReader["PayType"].ToString()
                            , objSQLReader["CLIENTID"].ToString()
                            , objSQLReader["JOBID"].ToString()
                            , objSQLReader["NARRATION"].ToString()
                            , objSQLReader["DEBIT"].ToString()
                            , objSQLReader["NETAMOUNT"].ToString()
                            , objSQLReader["VATAMOUNT"].ToString()
                            , objSQLReader["GROSSAMOUNT"].ToString()

                            , objSQLReader["CONVNETAMOUNT"].ToString()
                            , objSQLReader["CONVVATAMOUNT"].ToString()
                            , objSQLReader["CONVGROSSAMOUNT"].ToString()
                            , strClientAccRefID
                            , intClientBankID
                            , objSQLReader["CONVERSIONRATE"].ToString()
                            , intNominalID
                            , objSQLReader["DOCNO"].ToString()
                        );
                }
                // The reader is closed, but the shared Connection stays open for the caller.
                objSQLReader.Close();
                Cursor.Current = Cursors.Default;
                return ReceiptTab;
            }
            catch (SqlException e)
            {
                // On failure the partially built table is discarded and null is returned, so
                // callers must check for null before using the result.
                Cursor.Current = Cursors.Default;
                strErrMsg = e.Message;
                objSQLReader.Close();
                objSQlComm.Dispose();
                return null;
            }
        }
        /// <summary>
        /// Returns every JOURNAL column of the row whose id is the ID member, as an untyped
        /// DataTable. SqlDataAdapter.Fill opens and closes the connection itself when it is closed.
        /// A missing row gives an empty table, while a SqlException gives null with strErrMsg set.
        /// </summary>
        public System.Data.DataTable FetchReceiptData()
        {
            System.Data.DataTable ReceiptTab = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQL = "";
                strSQL = "Select * from Journal where ID=@ID ";
                SqlCommand objSQlComm = new SqlCommand(strSQL, Connection);
                objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@ID"].Value = ID;
                SqlDataAdapter SqlApt = new SqlDataAdapter(objSQlComm);
                SqlApt.Fill(ReceiptTab);
                Cursor.Current = Cursors.Default;
                return ReceiptTab;
            }
            catch (SqlException e)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Does the same as the public FetchReceiptData but for an explicit row id instead of the
        /// ID member.
        /// </summary>
        private System.Data.DataTable FetchReceiptData(int intRID)
        {
            System.Data.DataTable ReceiptTab = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQL = "";
                strSQL = "Select * from Journal where ID=@ID ";
                SqlCommand objSQlComm = new SqlCommand(strSQL, Connection);
                objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@ID"].Value = intRID;
                SqlDataAdapter SqlApt = new SqlDataAdapter(objSQlComm);
                SqlApt.Fill(ReceiptTab);
                Cursor.Current = Cursors.Default;
                return ReceiptTab;
            }
            catch (SqlException e)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Returns one row per distinct ClientID among the WIP rows attached to the given journal
        /// id. An empty table means no WIP rows, and null means a SqlException occurred.
        /// </summary>
        public System.Data.DataTable GetReceiptClient(int intJournalID)
        {
            System.Data.DataTable ReceiptClientTab = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQL = "";
                strSQL = "Select Distinct ClientID from WIP where JournalID=@JournalID ";

                SqlCommand objSQlComm = new SqlCommand(strSQL, Connection); ;
                objSQlComm.Parameters.Add(new SqlParameter("@JournalID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@JournalID"].Value = intJournalID;
                SqlDataAdapter SqlApt = new SqlDataAdapter(objSQlComm);
                SqlApt.Fill(ReceiptClientTab);
                Cursor.Current = Cursors.Default;
                return ReceiptClientTab;
            }
            catch (SqlException e)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Like GetReceiptClient, but returns the distinct ParentClientID values of the journal's
        /// WIP rows.
        /// </summary>
        public System.Data.DataTable GetReceiptParentClient(int intJournalID)
        {
            System.Data.DataTable ReceiptClientTab = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQL = "";
                strSQL = "Select Distinct ParentClientID from WIP where JournalID=@JournalID ";

                SqlCommand objSQlComm = new SqlCommand(strSQL, Connection); ;
                objSQlComm.Parameters.Add(new SqlParameter("@JournalID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@JournalID"].Value = intJournalID;
                SqlDataAdapter SqlApt = new SqlDataAdapter(objSQlComm);
                SqlApt.Fill(ReceiptClientTab);
                Cursor.Current = Cursors.Default;
                return ReceiptClientTab;
            }
            catch (SqlException e)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Finds the journals on the other side of the Allocation rows for the given id, and the
        /// direction depends on boolNegativeReceipt. For a negative receipt the id is matched as
        /// DocID and AdjIDs are returned; otherwise it is matched as AdjID and DocIDs are returned.
        /// The result column is named AdjID or DocID accordingly, so callers must read the matching
        /// name.
        /// </summary>
        public System.Data.DataTable GetReceiptJournalID(int intJournalID)
        {
            System.Data.DataTable ReceiptJournalTab = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQL = "";
                if (boolNegativeReceipt)
                    strSQL = "Select Distinct AdjID from Allocation where DocID=@DocID ";
                else
                    strSQL = "Select Distinct DocID from Allocation where AdjID=@AdjID ";

                SqlCommand objSQlComm = new SqlCommand(strSQL, Connection); ;

                // The parameter name has to match the SQL chosen by the same flag above; otherwise
                // the query fails with an undeclared variable.
                if (boolNegativeReceipt)
                {
                    objSQlComm.Parameters.Add(new SqlParameter("@DocID", System.Data.SqlDbType.Int));
                    objSQlComm.Parameters["@DocID"].Value = intJournalID;
                }
                else
                {
                    objSQlComm.Parameters.Add(new SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                    objSQlComm.Parameters["@AdjID"].Value = intJournalID;
                }

                SqlDataAdapter SqlApt = new SqlDataAdapter(objSQlComm);
                SqlApt.Fill(ReceiptJournalTab);
                Cursor.Current = Cursors.Default;
                return ReceiptJournalTab;
            }
            catch (SqlException e)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Returns the NetAmount of each WIP row for the journal, one row per WIP line. There is no
        /// DISTINCT and no SUM, so equal amounts appear more than once and any total must be summed
        /// by the caller.
        /// </summary>
        public System.Data.DataTable GetReceiptNetAmount(int intJournalID)
        {
            System.Data.DataTable ReceiptNetTab = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQL = "";
                strSQL = "Select NetAmount from WIP where JournalID=@JournalID ";

                SqlCommand objSQlComm = new SqlCommand(strSQL, Connection); ;
                objSQlComm.Parameters.Add(new SqlParameter("@JournalID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@JournalID"].Value = intJournalID;
                SqlDataAdapter SqlApt = new SqlDataAdapter(objSQlComm);
                SqlApt.Fill(ReceiptNetTab);
                Cursor.Current = Cursors.Default;
                return ReceiptNetTab;
            }
            catch (SqlException e)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Checks Allocation in both directions for intID, either as ADJID or as DOCID. It runs on
        /// a separate connection, so the shared Connection's open or closed state is left
        /// untouched. It returns false when there are no positive matches or when a SqlException
        /// occurs.
        /// </summary>
        public bool IsAlreadyAllocated()
        {
            SqlCommand objSQlComm = null;
            bool boolAllocated = false;

            Cursor.Current = Cursors.WaitCursor;

            string strSQLComm = "";
            strSQLComm = "SELECT DOCID FROM ALLOCATION WHERE ADJID = @ID ";
            strSQLComm = strSQLComm + "Union All ";
            // With UNION ALL, the result column takes the name DOCID from the first SELECT, so
            // reading "DOCID" below also returns the ADJID values from the second half.
            strSQLComm = strSQLComm + "SELECT ADJID FROM ALLOCATION WHERE DOCID = @ID ";
            SqlConnection Conn = new SqlConnection(this.Connection.ConnectionString);
            objSQlComm = new SqlCommand(strSQLComm, Conn);
            if (Conn.State == ConnectionState.Closed)
            {
                Conn.Open();
            }
            objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = intID;
            try
            {
                SqlDataReader objSQLReader = null;
                objSQLReader = objSQlComm.ExecuteReader();
                // Only a positive value counts as allocated. For example, a row with ADJID = intID
                // and DOCID = 7 sets the flag, while a row with DOCID = intID and ADJID = 0 yields
                // 0 and is ignored.
                while (objSQLReader.Read())
                {
                    // Any exception raised while reading or converting a single row is swallowed,
                    // so that row is skipped and the scan continues.
                    try
                    {
                        if (SetIntegerValue(objSQLReader["DOCID"].ToString()) > 0)
                            boolAllocated = true;
                    }
                    catch
                    {
                    }
                }
                objSQLReader.Close();
                Cursor.Current = Cursors.Default;
                objSQlComm.Dispose();
                // This closes the separate connection opened above; the shared Connection is never
                // touched by this method.
                Conn.Close();

                return boolAllocated;
            }
            catch (SqlException e)
            {
                Conn.Close();
                objSQlComm.Dispose();
                strErrMsg = e.Message;
                Cursor.Current = Cursors.Default;
                return false;
            }
        }
        /// <summary>
        /// Checks one direction only, returning true when any Allocation row has ADJID equal to
        /// intID. Unlike IsAlreadyAllocated, a row counts even when its DOCID is 0 or null, because
        /// rows are not inspected.
        /// </summary>
        public bool OldIsAlreadyAllocated()
        {
            SqlCommand objSQlComm = null;
            bool boolAllocated = false;

            Cursor.Current = Cursors.WaitCursor;

            string strSQLComm = "SELECT DOCID FROM ALLOCATION WHERE ADJID = @ADJID";
            // A new connection is built from the shared connection string, so this check does not
            // depend on or change the state of Connection.
            SqlConnection Conn = new SqlConnection(this.Connection.ConnectionString);
            objSQlComm = new SqlCommand(strSQLComm, Conn);
            if (Conn.State == ConnectionState.Closed)
            {
                Conn.Open();
            }
            objSQlComm.Parameters.Add(new SqlParameter("@ADJID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@ADJID"].Value = intID;
            try
            {
                SqlDataReader objSQLReader = null;
                objSQLReader = objSQlComm.ExecuteReader();
                // Finding any row is enough to set the flag; an empty result leaves it false.
                while (objSQLReader.Read())
                {
                    boolAllocated = true;
                }
                objSQLReader.Close();
                Cursor.Current = Cursors.Default;
                objSQlComm.Dispose();
                Conn.Close();
                return boolAllocated;
            }
            catch (SqlException e)
            {
                // On SqlException the method returns false, the same value as "not allocated", and
                // the message goes to strErrMsg.
                Conn.Close();
                objSQlComm.Dispose();
                strErrMsg = e.Message;
                Cursor.Current = Cursors.Default;
                return false;
            }
        }
        #endregion
    }
}

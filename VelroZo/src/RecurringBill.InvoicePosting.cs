/*
 * Supports recurring sales billing over SQL Server tables: it works out the next numeric suffix
 * for an invoice document prefix, reads master-control rows of RecurringJournal into a grid table,
 * writes VAT and allocation figures into WIP rows, and recalculates currency-converted amounts on
 * Journal and WIP rows. The methods share the class's connection, command and transaction fields.
 * When boolInTran is set, GenerateInvoice, UpdateVATforWIP and AdjustWIPAlloc reuse the existing
 * objSQlComm so their statements join the caller's work. Where a SqlException is caught, its text
 * goes to ErrorMsg and the method returns -1, null or nothing instead of rethrowing.
 */
using System;

using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    // CLASS TO HANDLE BILLS AS WELL AS PROFORMA BILLS
    //--------------------------------------------------

    public partial class RecurringBill
    {
        //  FUNCTION TO CREATE NEXT DOCUMENT NUMBER
        //------------------------------------------------
       
        private int GenerateInvoice()
        {
            // Returns the largest purely numeric suffix found after strDocNO on Sales Invoice
            // rows, plus one. With no matching row it returns 1, and it returns -1 on a
            // SqlException. For example, with prefix "INV" and DocNos "INV41" and "INV7", the
            // suffixes are 41 and 7, so the method returns 42.
            int intNextNumber;
            string strActualDocNo = "";
            strActualDocNo = this.strDocNO;
            string strSQLQuery;
            SqlDataReader objSQLReader = null;
            try
            {
                // Inside a transaction the existing objSQlComm is reused, so it must already be
                // set up by the caller. Outside one, a fresh command is bound to sqlConn.
                if (!boolInTran)
                {
                    objSQlComm = new SqlCommand();
                    objSQlComm.Connection = sqlConn;
                }
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                int intLength = 0;
                int intStart = 0;
                // intLength is the prefix length used by LEFT. intStart is the 1-based position
                // just after the prefix, used by SUBSTRING. For "INV" these are 3 and 4. Only up
                // to 10 suffix characters are read.
                intLength = this.strDocNO.Length;
                intStart = (this.strDocNO.Length) + 1;
                strSQLQuery = "";

                strSQLQuery = "SELECT top 1 CAST(SUBSTRING(DocNo," + intStart + ",10) AS int) as MaxDocNo FROM Journal ";
                strSQLQuery = strSQLQuery + "WHERE LEFT(DocNo," + intLength + ")= @DocNO ";
                strSQLQuery = strSQLQuery + "AND TranType='Sales Invoice' ";
                // The ISNUMERIC, digits-only and int range filters and the '.' exclusion keep only
                // suffixes the CAST to int can take. Without them, one non-integer DocNo with the
                // same prefix would make the whole query fail.
                strSQLQuery = strSQLQuery + "AND ISNUMERIC(SUBSTRING(DocNo," + intStart + ",10))<>0 and DocNo not like '%.%' ";
                strSQLQuery = strSQLQuery + "AND SUBSTRING(DocNo," + intStart + ",10) NOT LIKE '%[^0-9]%' ";
                // A 10-character suffix is compared as text against the int maximum. Because both
                // strings have the same length and hold only digits, this text comparison gives
                // the same result as a numeric one.
                strSQLQuery = strSQLQuery + "AND (LEN(SUBSTRING(DocNo," + intStart + ",10))<10 OR SUBSTRING(DocNo," + intStart + ",10)<='2147483647') ";
                // Sorting the cast suffix in descending order and taking TOP 1 yields the maximum
                // numeric suffix, not the one that sorts highest as text. For example, 41 beats 7
                // even though "7" > "41" as strings.
                strSQLQuery = strSQLQuery + "Order By CAST(SUBSTRING(DocNo," + intStart + ",10) AS int) Desc ";

                objSQlComm.CommandText = strSQLQuery;
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters["@DocNO"].Value = this.strDocNO;
                objSQLReader = objSQlComm.ExecuteReader();
                intNextNumber = 0;
                if (objSQLReader.Read())
                {
                    // A NULL column converts to an empty string, so this length test also covers
                    // the DBNull case checked on the next line.
                    if (objSQLReader["MaxDocNo"].ToString().Trim().Length > 0)
                    {
                        if (objSQLReader["MaxDocNo"] != System.DBNull.Value)
                            intNextNumber = Convert.ToInt32(objSQLReader["MaxDocNo"].ToString());
                        else
                            intNextNumber = 0;
                    }
                    else
                        intNextNumber = 0;
                }
                objSQLReader.Close();
                // The command is disposed and the connection closed only when this method created
                // them. Inside a transaction both are left for the caller.
                if (!boolInTran)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                // A missing row leaves intNextNumber at 0, so numbering for a new prefix starts at
                // 1.
                return intNextNumber + 1;
            }
            catch (SqlException SQLExc)
            {
                ErrorMsg = SQLExc.ToString();
                if (objSQLReader != null)
                    objSQLReader.Close();
                if (!boolInTran)
                {
                    objSQlComm.Dispose();
                    sqlConn.Close();
                }
                // A return value of -1 tells the caller that no number could be read. The
                // exception text is kept in ErrorMsg.
                return -1;
            }
            finally
            { }
        }

        // FUNCTION TO UPDATE VAT AMOUNT IN WIP 
        //------------------------------------
        private void UpdateVATforWIP(int CID, int JID, int JournalID, double GrossAmt, double VATAmt)
        {
            // This clears the parameters on whatever objSQlComm currently holds, so the field must
            // already reference a command even when a new one is about to be created.
            objSQlComm.Parameters.Clear();
            // The update is limited to the 'Bill' / 'Bills Raised' WIP rows of one journal, client
            // and job. It overwrites GrossAmount and VATAmount with the values passed in, rather
            // than adding to them.
            string mstrSql = "UPDATE WIP SET GrossAmount=@GrossAmount, VATAmount=@VATAmount ";
            mstrSql = mstrSql + "Where JournalID=@JournalID and ClientID=@ClientID and JobID=@JobID ";
            mstrSql = mstrSql + "and TranType='Bill' and TranSubType='Bills Raised'";
            if (!boolInTran)
            {
                objSQlComm = new SqlCommand();
                objSQlComm.Connection = sqlConn;
            }
            if (sqlConn.State == ConnectionState.Closed)
            {
                sqlConn.Open();
            }
            objSQlComm.Parameters.Clear();
            objSQlComm.CommandText = mstrSql;
            objSQlComm.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
            objSQlComm.Parameters["@JournalID"].Value = JournalID;
            objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
            objSQlComm.Parameters["@ClientID"].Value = CID;
            objSQlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
            objSQlComm.Parameters["@JobID"].Value = JID;
            objSQlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
            objSQlComm.Parameters["@GrossAmount"].Value = GrossAmt;
            objSQlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
            objSQlComm.Parameters["@VATAmount"].Value = VATAmt;
            // No exception is caught here, so a SQL failure propagates to the caller. In that
            // case, outside a transaction, the connection stays open.
            objSQlComm.ExecuteNonQuery();
            if (!boolInTran)
            {
                objSQlComm.Dispose();
                sqlConn.Close();
            }
        }


        // FUNCTION TO UPDATED NOM AND ANAL BAL BASED ON JOURNAL ID
        //----------------------------------------------------------
        public void UpdateNomAnalBal(int InvoiceID)
        {
            // The command uses this.Connection and this.SQLTran, so the balance update runs inside
            // the current transaction when one exists. The recalculation itself is delegated to
            // Functions.UpdateNomAnalBalance for the given journal ID.
            SqlCommand myCommand = new SqlCommand("", this.Connection);
            myCommand.Transaction = this.SQLTran;
            Functions.UpdateNomAnalBalance(myCommand, InvoiceID, "Sales Invoice", false);
            myCommand.Dispose();
        }

        

        /// <summary>
        /// These three properties read and write the same fields that FetchGridData overwrites on
        /// every row. After that method runs, they hold the last row's values.
        /// </summary>
        public string InvoiceType
        {
            get
            {
                return this.strInvType;
            }
            set
            {
                this.strInvType = value;
            }
        }
        public string InvoiceSubType
        {
            get
            {
                return this.strInvSubType;
            }
            set
            {
                this.strInvSubType = value;
            }
        }
        public string BillType
        {
            get
            {
                return this.strBillType;
            }
            set
            {
                this.strBillType = value;
            }
        }

        // FUNCTION TO FETCH SALES INVOICE / CREDIT NOTE DATA 
        //---------------------------------------------------------
        public DataTable FetchGridData(string strTranType)
        {
            // Loads master-control rows of RecurringJournal for the requested transaction types,
            // joining client name, job name and analysis description, into a DataTable for a grid.
            // Returns null on a SqlException. The wait cursor is restored on both the success and
            // error paths.
            string mstrSql;
            SqlDataReader myReader = null;
            DataTable myTable = null;
            SqlCommand myCommand = new SqlCommand();
            Cursor.Current = Cursors.WaitCursor;
            mstrSql = "Select J.ID, J.TranID,J.DocNO,J.RefNO,J.TranDate,J.TranType,J.ProformaBill,J.IgnoreWIP,";
            mstrSql = mstrSql + "J.TranSubType, J.ClientID,J.JobID,J.NominalID,J.AnalysisID,NA.Description,";
            mstrSql = mstrSql + "J.NetAmount,J.VATAmount,J.GrossAmount, J.VATCode,J.VATRate,J.Narration,J.HeaderNarration,";
            mstrSql = mstrSql + "NM.Name ClientName,JB.Name As JobName From RecurringJournal J ";
            // Outer joins keep a journal row even when its client, name, job or analysis record is
            // missing. The missing text columns then come back as NULL.
            mstrSql = mstrSql + "Left Outer Join Client CL ON J.ClientID = CL.ID ";
            mstrSql = mstrSql + "Left Outer Join Name NM ON NM.ID = CL.NameID ";
            mstrSql = mstrSql + "LEFT OUter Join Job JB ON J.JobID = JB.ID ";
            mstrSql = mstrSql + "LEFT OUter Join NominalAnalysis NA ON (NA.ID = J.AnalysisID) ";
            // The argument is a list of types joined by the separator ',' (quote, comma, quote).
            // Each part becomes its own parameter. For example, "Sales Invoice','Sales Credit
            // Note" yields @TranType0 and @TranType1, giving the clause IN
            // (@TranType0,@TranType1). A null or empty argument produces a single parameter
            // holding an empty string.
            string[] arrTranTypes = (strTranType ?? "").Split(new string[] { "','" }, StringSplitOptions.None);
            string strTypeParams = "";
            for (int intIdx = 0; intIdx < arrTranTypes.Length; intIdx++)
            {
                strTypeParams = strTypeParams + (intIdx > 0 ? "," : "") + "@TranType" + intIdx;
                myCommand.Parameters.Add(new SqlParameter("@TranType" + intIdx, SqlDbType.VarChar));
                myCommand.Parameters["@TranType" + intIdx].Value = arrTranTypes[intIdx];
            }
            mstrSql = mstrSql + " Where J.TranType IN (" + strTypeParams + ") AND ";
            mstrSql = mstrSql + " J.TranSubTYpe = 'Master Control'";

            try
            {
                myTable = new DataTable();
                myCommand.Connection = this.Connection;
                myCommand.CommandText = mstrSql;
                if (this.Connection.State == System.Data.ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                myReader = myCommand.ExecuteReader();

                // Columns are added in the same order as the values passed to Rows.Add below.
                // Adding, removing or reordering a column here requires the same change there.
                myTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
                myTable.Columns.Add("TRANID", System.Type.GetType("System.Int32"));
                myTable.Columns.Add("DOCNO", System.Type.GetType("System.String"));
                myTable.Columns.Add("RefNo", System.Type.GetType("System.String"));
                myTable.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                myTable.Columns.Add("BillType", System.Type.GetType("System.String"));
                myTable.Columns.Add("TranType", System.Type.GetType("System.String"));
                myTable.Columns.Add("TranSubType", System.Type.GetType("System.String"));
                myTable.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                myTable.Columns.Add("ClientName", System.Type.GetType("System.String"));
                myTable.Columns.Add("JobId", System.Type.GetType("System.Int32"));
                myTable.Columns.Add("JobName", System.Type.GetType("System.String"));
                myTable.Columns.Add("NominalID", System.Type.GetType("System.Int32"));
                myTable.Columns.Add("AnalysisID", System.Type.GetType("System.Int32"));
                myTable.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                myTable.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                myTable.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                myTable.Columns.Add("Analysis", System.Type.GetType("System.String"));
                myTable.Columns.Add("VATCode", System.Type.GetType("System.String"));
                myTable.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                myTable.Columns.Add("Narration", System.Type.GetType("System.String"));
                myTable.Columns.Add("HeaderNarration", System.Type.GetType("System.String"));

                while (myReader.Read())
                {

                    // A NULL TranDate becomes DateTime.MinValue in the grid.
                    if (myReader["TranDate"] == DBNull.Value)
                    {
                        this.dtTranDate = Convert.ToDateTime(null);
                    }
                    else
                    {
                        this.dtTranDate = Convert.ToDateTime(myReader["TranDate"]);
                    }
                    // Any TranType other than Sales Invoice, compared case-insensitively, is
                    // labelled a Sales Credit Note with Credit Control.
                    if (Convert.ToString(myReader["TranType"]).ToUpper() == "SALES INVOICE")
                    {
                        this.strInvType = "Sales Invoice";
                        this.strInvSubType = "Sales Control";
                    }
                    else
                    {
                        this.strInvType = "Sales Credit Note";
                        this.strInvSubType = "Credit Control";
                    }

                    // Only sales invoices can be "Proforma" or "without WIP". For example, an
                    // invoice with ProformaBill 'Yes' and IgnoreWIP 'No' shows as "Proforma with
                    // WIP", while every credit note shows as "Standard with WIP".
                    if (Convert.ToString(myReader["TranType"]).ToUpper() == "SALES INVOICE" && Convert.ToString(myReader["ProformaBill"]).ToUpper() == "YES")
                        this.strBillType = "Proforma";
                    else
                        this.strBillType = "Standard";
                    if (Convert.ToString(myReader["TranType"]).ToUpper() == "SALES INVOICE" && Convert.ToString(myReader["IgnoreWIP"]).ToUpper() == "YES")
                        this.strBillType = this.strBillType + " without WIP";
                    else
                        this.strBillType = this.strBillType + " with WIP";
                    string strJobName = Convert.ToString(myReader["JobName"]);
                    // The ID, client, job, nominal, analysis and amount columns are converted
                    // without a DBNull check, so these values are expected to be present on every
                    // row returned.
                    myTable.Rows.Add(Convert.ToInt32(myReader["ID"]),
                                                Convert.ToInt32(myReader["TRANID"]),
                                                Convert.ToString(myReader["DOCNO"]),
                                                Convert.ToString(myReader["RefNo"]),
                                                this.dtTranDate,
                                                this.strBillType,
                                                this.strInvType,
                                                this.strInvSubType,
                                                Convert.ToInt32(myReader["ClientID"]),
                                                Convert.ToString(myReader["ClientName"]),
                                                Convert.ToInt32(myReader["JobID"]),
                                                strJobName,
                                                Convert.ToInt32(myReader["NominalID"]),
                                                Convert.ToInt32(myReader["AnalysisID"]),
                                                Convert.ToDouble(myReader["NetAmount"]),
                                                Convert.ToDouble(myReader["VATAmount"]),
                                                Convert.ToDouble(myReader["GrossAmount"]),
                                                Convert.ToString(myReader["Description"]),
                                                Convert.ToString(myReader["VATCode"]),
                                                Convert.ToDouble(myReader["VATRate"]),
                                                Convert.ToString(myReader["Narration"]),
                                                myReader["HeaderNarration"].ToString());


                }
                myReader.Close();
                myCommand.Dispose();
                // This.Connection is closed here on success, whether or not it was open before the
                // call.
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return myTable;
            }
            catch (SqlException SQLExc)
            {
                this.ErrorMsg = SQLExc.ToString();
                if (myReader != null)
                    myReader.Close();
                myCommand.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally
            { }
        }

        #region Function to Update Bill Allocation to WIP

        // FUNCTION TO UPDATE BILL ALLOCATION IN WIP
        //-------------------------------------------------
        public void AdjustWIPAlloc(int intWIPID)
        {
            // Finds the total amount that bill adjustment intWIPID has allocated to each WIP row,
            // then raises ALLOCAMOUNT and lowers BALANCE on each of those WIP rows by that total.
            // On a SqlException it stores the message and rolls back SQLTran if one is set.
            string strSQLQuery;
            SqlDataReader objSQLReader;
            DataTable myTable;
            int intCount;
            

            try
            {
                strSQLQuery = "";
                // Grouping by WIPID yields one total per target WIP row. For example, allocations
                // of 30 and 20 to WIP row 5 become a single row with total 50.
                strSQLQuery = "SELECT ADJID, WIPID, SUM(AMOUNT) AS TOTAMOUNT FROM WIPALLOCATION ";
                strSQLQuery = strSQLQuery + "WHERE ADJID = @ADJID AND ADJTRANTYPE='Bill' ";
                strSQLQuery = strSQLQuery + "GROUP BY ADJID, WIPID";
                // A new command is created when not in a transaction, or when none exists yet. In
                // either case the command is attached to SQLTran on the next line.
                if (!boolInTran || objSQlComm == null)
                {
                    objSQlComm = new SqlCommand(strSQLQuery, this.Connection);
                }

                objSQlComm.Transaction = this.SQLTran;

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                objSQlComm.Parameters.Clear();
                objSQlComm.CommandText = strSQLQuery;
                objSQLReader = null;
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters["@ADJID"].Value = intWIPID;
                objSQLReader = objSQlComm.ExecuteReader();

                // The totals are first copied into a DataTable so the reader can be closed before
                // the same command runs the updates. A connection cannot start another command
                // while a reader is still open on it.
                myTable = new DataTable();
                myTable.Columns.Add("ADJID", System.Type.GetType("System.Int32"));
                myTable.Columns.Add("WIPID", System.Type.GetType("System.Int32"));
                myTable.Columns.Add("TOTAMOUNT", System.Type.GetType("System.Decimal"));

                while (objSQLReader.Read())
                {
                    myTable.Rows.Add(int.Parse(objSQLReader["ADJID"].ToString()),
                                     int.Parse(objSQLReader["WIPID"].ToString()),
                                     double.Parse(objSQLReader["TOTAMOUNT"].ToString()));
                }
                objSQLReader.Close();
                if (myTable.Rows.Count > 0)
                {
                    strSQLQuery = "";
                    // Continuing the example, a total of 50 adds 50 to ALLOCAMOUNT and subtracts
                    // 50 from BALANCE on WIP row 5. Only rows of type Time, Expense or Journal, or
                    // Bill rows with subtype Accrued WIP, are changed.
                    strSQLQuery = "UPDATE WIP SET ALLOCAMOUNT=(ALLOCAMOUNT+@AMOUNT), BALANCE=(BALANCE-@AMOUNT) ";
                    strSQLQuery = strSQLQuery + "WHERE ID = @ID AND (TRANTYPE IN('Time','Expense','Journal') OR ";
                    strSQLQuery = strSQLQuery + "((TRANTYPE='Bill') AND (TRANSUBTYPE='Accrued WIP')))";

                    objSQlComm.CommandText = strSQLQuery;
                    objSQlComm.Parameters.Clear();
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    // The parameters are created once, and only their values change on each pass
                    // of the loop.
                    objSQlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));

                    for (intCount = 0; intCount < myTable.Rows.Count; intCount++)
                    {
                        try
                        {
                            objSQlComm.Parameters["@ID"].Value = int.Parse(myTable.Rows[intCount]["WIPID"].ToString());
                            objSQlComm.Parameters["@AMOUNT"].Value = double.Parse(myTable.Rows[intCount]["TOTAMOUNT"].ToString());
                            objSQlComm.ExecuteNonQuery();
                        }
                        catch (SqlException Err)
                        {
                            this.ErrorMsg = Err.ToString();
                            // A failure on any row rolls back the whole transaction. Updates
                            // already made to earlier rows are undone with it, and no further rows
                            // are processed.
                            if (this.SQLTran != null)
                                this.SQLTran.Rollback();
                            objSQlComm.Dispose();
                            return;
                        }
                    }
                }

            }

            catch (SqlException Err)
            {
                this.ErrorMsg = Err.ToString();
                if (this.SQLTran != null)
                    this.SQLTran.Rollback();
                objSQlComm.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Rounds half upward to intDigit decimals. The scaled value goes through a string round
        /// trip before the floor is applied. For example, Round(3.14159, 2) scales to 314.159,
        /// floors 314.659 to 314, and returns 3.14. Round(2.5, 0) gives 3, while Round(-2.5, 0)
        /// gives -2.
        /// </summary>
        private double Round(double dblVal, int intDigit)
        {
            double dblTemp = System.Convert.ToDouble(System.Convert.ToString(dblVal * Math.Pow(10, intDigit)));
            dblTemp = Math.Sign(dblTemp) * Math.Abs(Math.Floor(dblTemp + 0.5));
            return dblTemp / Math.Pow(10.0, intDigit);
        }

        // FUNCTION TO RECALCULATE CONVERTED AMOUNT OF ALL POSTINGS
        //-------------------------------------------------------------
        public void OldRecalculateConvertedAmount(SqlCommand objCommand, int mTranID, Int32 intSalesInvID)
        {
            // Recalculates the converted amounts for one sales invoice in five steps on the
            // caller's command. First it converts every journal line at dblCurrencyFactor to 2
            // decimals. Next it balances converted debits against credits on an Analysis line.
            // Then it aligns the Control lines with the Master Control line. Finally it converts
            // the invoice's WIP bill rows.
            string mstrSql = "";
            double totDebit = 0;
            double totCredit = 0;
            double totAmount = 0;
            int intMaxID = 0;
            SqlDataReader myReader = null;
            DataTable myTable = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                myTable = new DataTable();
                DataTable dtTemp = new DataTable();
                dtTemp.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtTemp.Columns.Add("Debit", System.Type.GetType("System.Double"));
                dtTemp.Columns.Add("Credit", System.Type.GetType("System.Double"));
                dtTemp.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dtTemp.Columns.Add("VATAmount", System.Type.GetType("System.Double"));

                // The command is supplied by the caller, so its connection and any transaction
                // come from the caller. The caller must have opened the connection.
                objCommand.Parameters.Clear();
                mstrSql = "Select ID, Debit, Credit, NetAmount, VatAmount From Journal Where TranType='Sales Invoice' and TranID=@TranID";
                objCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                objCommand.Parameters["@TranID"].Value = mTranID;
                objCommand.CommandText = mstrSql;
                myReader = objCommand.ExecuteReader();

                while (myReader.Read())
                {
                    // All rows are buffered before any update is made, because the reader must be
                    // closed before the command can run the per-row updates.
                    DataRow dr = dtTemp.NewRow();
                    dr["ID"] = Convert.ToInt32(myReader["ID"].ToString());
                    dr["Debit"] = Convert.ToDouble(myReader["Debit"].ToString());
                    dr["Credit"] = Convert.ToDouble(myReader["Credit"].ToString());
                    dr["NetAmount"] = Convert.ToDouble(myReader["NetAmount"].ToString());
                    dr["VATAmount"] = Convert.ToDouble(myReader["VATAmount"].ToString());
                    dtTemp.Rows.Add(dr);
                }
                myReader.Close();

                int intID = 0;
                double dblDebit = 0;
                double dblCredit = 0;
                double dblNetAmount = 0;
                double dblVATAmount = 0;
                foreach (DataRow drRow in dtTemp.Rows)
                {
                    intID = 0;
                    dblDebit = 0;
                    dblCredit = 0;
                    dblNetAmount = 0;
                    dblVATAmount = 0;
                    intID = Convert.ToInt32(drRow["ID"].ToString());
                    dblDebit = Convert.ToDouble(drRow["Debit"].ToString());
                    dblCredit = Convert.ToDouble(drRow["Credit"].ToString());
                    dblNetAmount = Convert.ToDouble(drRow["NetAmount"].ToString());
                    dblVATAmount = Convert.ToDouble(drRow["VATAmount"].ToString());
                    mstrSql = "Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
                    mstrSql = mstrSql + "ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
                    mstrSql = mstrSql + "ConvGrossAmount=@ConvGrossAmount Where ID=@ID";
                    objCommand.Parameters.Clear();
                    objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objCommand.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));

                    objCommand.Parameters["@ID"].Value = intID;
                    objCommand.Parameters["@ConvDebit"].Value = Round(dblDebit * dblCurrencyFactor, 2);
                    objCommand.Parameters["@ConvCredit"].Value = Round(dblCredit * dblCurrencyFactor, 2);
                    objCommand.Parameters["@ConvNetAmount"].Value = Round(dblNetAmount * dblCurrencyFactor, 2);
                    objCommand.Parameters["@ConvVATAmount"].Value = Round(dblVATAmount * dblCurrencyFactor, 2);
                    // Converted gross is computed from net plus VAT, not from the stored gross.
                    // For example, with net 100, VAT 20 and a factor of 1.1, it becomes 132.00.
                    objCommand.Parameters["@ConvGrossAmount"].Value = Round(((dblNetAmount + dblVATAmount) * dblCurrencyFactor), 2);
                    objCommand.CommandText = mstrSql;
                    objCommand.ExecuteNonQuery();
                }
                dtTemp.Dispose(); dtTemp = null;

                // Each line is rounded on its own, so the totals can drift apart by a few pence.
                // Master Control lines are left out of this balance check.
                mstrSql = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
                mstrSql = mstrSql + "From Journal Where TranType='Sales Invoice' and TranID=@TranID ";
                mstrSql = mstrSql + "and TranSubType<>'Master Control'";
                objCommand.Parameters.Clear();
                objCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                objCommand.Parameters["@TranID"].Value = mTranID;
                objCommand.CommandText = mstrSql;
                myReader = objCommand.ExecuteReader();

                while (myReader.Read())
                {
                    totDebit = Convert.ToDouble(myReader["TotalDebit"].ToString());
                    totCredit = Convert.ToDouble(myReader["TotalCredit"].ToString());
                }
                myReader.Close();
                if (totDebit != totCredit)
                {
                    // The difference, credit minus debit, is added to one line's converted debit.
                    // For example, converted credits of 100.01 against debits of 100.00 add 0.01
                    // to that debit.
                    totAmount = totCredit - totDebit;
                    totAmount = Round(totAmount, 2);
                    mstrSql = "";
                    mstrSql = "Select ID from Journal Where TranType='Sales Invoice' ";
                    mstrSql = mstrSql + "and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";
                    // The parameters are not cleared here, so @TranID from the previous query is
                    // still present for this query. The update below then adds @ID and @ConvDebit
                    // alongside it.
                    objCommand.CommandText = mstrSql;
                    myReader = objCommand.ExecuteReader();
                    // The loop breaks after the first row, and the rows come in descending ID
                    // order, so the Analysis line with the highest ID is chosen. With no Analysis
                    // line, intMaxID stays 0 and the update targets ID 0.
                    while (myReader.Read())
                    {
                        intMaxID = Convert.ToInt32(myReader["ID"].ToString());
                        break;
                    }
                    myReader.Close();

                    mstrSql = "";
                    mstrSql = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit Where ID=@ID";
                    objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objCommand.Parameters["@ID"].Value = intMaxID;
                    objCommand.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    objCommand.Parameters["@ConvDebit"].Value = totAmount;
                    objCommand.CommandText = mstrSql;
                    objCommand.ExecuteNonQuery();
                }

                mstrSql = "";
                objCommand.Parameters.Clear();
                mstrSql = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                mstrSql = mstrSql + "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                mstrSql = mstrSql + "Where TranType='Sales Invoice' and TranID=@TranID and TranSubType='Control'";
                objCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                objCommand.Parameters["@TranID"].Value = mTranID;
                objCommand.CommandText = mstrSql;
                myReader = objCommand.ExecuteReader();

                double totDebitConv = 0;
                double totCreditConv = 0;
                double totNetConv = 0;
                double totVatConv = 0;

                while (myReader.Read())
                {
                    if (myReader["TotalDebit"] != DBNull.Value)
                        totDebitConv = Convert.ToDouble(myReader["TotalDebit"].ToString());
                    if (myReader["TotalCredit"] != DBNull.Value)
                        totCreditConv = Convert.ToDouble(myReader["TotalCredit"].ToString());
                    if (myReader["TotalNet"] != DBNull.Value)
                        totNetConv = Convert.ToDouble(myReader["TotalNet"].ToString());
                    if (myReader["TotalVAT"] != DBNull.Value)
                        totVatConv = Convert.ToDouble(myReader["TotalVAT"].ToString());
                }
                myReader.Close();
                // The Control totals are rounded to 2 decimals so they can be compared directly
                // with the Master Control totals below.
                totDebitConv = Round(totDebitConv, 2);
                totCreditConv = Round(totCreditConv, 2);
                totNetConv = Round(totNetConv, 2);
                totVatConv = Round(totVatConv, 2);
                mstrSql = "";
                objCommand.Parameters.Clear();
                mstrSql = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                mstrSql = mstrSql + "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                mstrSql = mstrSql + "Where TranType='Sales Invoice' and TranID=@TranID and TranSubType='Master Control'";
                objCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                objCommand.Parameters["@TranID"].Value = mTranID;
                objCommand.CommandText = mstrSql;
                myReader = objCommand.ExecuteReader();

                // If a Master Control sum is NULL, its variable keeps the value left over from the
                // last row of the conversion loop above.
                while (myReader.Read())
                {
                    if (myReader["TotalDebit"] != DBNull.Value)
                        dblDebit = Convert.ToDouble(myReader["TotalDebit"].ToString());
                    if (myReader["TotalCredit"] != DBNull.Value)
                        dblCredit = Convert.ToDouble(myReader["TotalCredit"].ToString());
                    if (myReader["TotalNet"] != DBNull.Value)
                        dblNetAmount = Convert.ToDouble(myReader["TotalNet"].ToString());
                    if (myReader["TotalVAT"] != DBNull.Value)
                        dblVATAmount = Convert.ToDouble(myReader["TotalVAT"].ToString());
                }
                dblDebit = Round(dblDebit, 2);
                dblCredit = Round(dblCredit, 2);
                dblNetAmount = Round(dblNetAmount, 2);
                dblVATAmount = Round(dblVATAmount, 2);

                myReader.Close();

                double AdjD = 0; double AdjC = 0; double AdjN = 0; double AdjV = 0;
                // Each difference is Master Control minus Control. For example, a master net of
                // 500.00 against control nets totalling 499.98 gives AdjN = 0.02.
                if (dblDebit != totDebitConv) AdjD = dblDebit - totDebitConv;
                if (dblCredit != totCreditConv) AdjC = dblCredit - totCreditConv;
                if (dblNetAmount != totNetConv) AdjN = dblNetAmount - totNetConv;
                if (dblVATAmount != totVatConv) AdjV = dblVATAmount - totVatConv;

                if (AdjD != 0 || AdjC != 0 || AdjN != 0 || AdjV != 0)
                {
                    mstrSql = "";
                    objCommand.Parameters.Clear();
                    mstrSql = "Select ID From Journal Where TranType='Sales Invoice' and ";
                    mstrSql = mstrSql + "TranID=@TranID and TranSubType='Control' Order By ID DESC";
                    objCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    objCommand.Parameters["@TranID"].Value = mTranID;
                    objCommand.CommandText = mstrSql;
                    myReader = objCommand.ExecuteReader();
                    int intJournalID = 0;
                    // Every row overwrites intJournalID, and the rows come in descending ID order,
                    // so the Control line finally adjusted is the one with the lowest ID.
                    while (myReader.Read())
                    {
                        intJournalID = Convert.ToInt32(myReader["ID"].ToString());
                    }
                    myReader.Close();

                    mstrSql = "";
                    objCommand.Parameters.Clear();
                    // All four adjustments are added to that single Control line, so after this
                    // update the Control totals match the Master Control totals.
                    mstrSql = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
                    mstrSql = mstrSql + "ConvCredit=ConvCredit+@ConvCredit,";
                    mstrSql = mstrSql + "ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    mstrSql = mstrSql + "ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
                    mstrSql = mstrSql + "Where TranType='Sales Invoice' and ";
                    mstrSql = mstrSql + "TranID=@TranID and ID=@ID";
                    objCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objCommand.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    objCommand.Parameters["@TranID"].Value = mTranID;
                    objCommand.Parameters["@ID"].Value = intJournalID;
                    objCommand.Parameters["@ConvDebit"].Value = AdjD;
                    objCommand.Parameters["@ConvCredit"].Value = AdjC;
                    objCommand.Parameters["@ConvNetAmount"].Value = AdjN;
                    objCommand.Parameters["@ConvVATAmount"].Value = AdjV;
                    objCommand.CommandText = mstrSql;
                    objCommand.ExecuteNonQuery();
                }
                
                // WIP bill rows linked to intSalesInvID are converted at the same factor. Unlike
                // the journal lines, these values are not rounded here.
                mstrSql = "Update WIP Set ConvNetAmount=NetAmount*@Conv,";
                mstrSql = mstrSql + "ConvGrossAmount=GrossAmount*@Conv,";
                mstrSql = mstrSql + "ConvVATAmount=VATAmount*@Conv ";
                mstrSql = mstrSql + "Where TranType='Bill' and ";
                mstrSql = mstrSql + "JournalID=@ID";
                objCommand.Parameters.Clear();
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Conv", SqlDbType.Decimal));
                objCommand.Parameters["@ID"].Value = intSalesInvID;
                objCommand.Parameters["@Conv"].Value = dblCurrencyFactor;
                objCommand.CommandText = mstrSql;
                objCommand.ExecuteNonQuery();

                Cursor.Current = Cursors.Default;
            }
            catch (SqlException SQLExc)
            {
                // Only the message is recorded. No rollback is done here, so any earlier updates
                // stay in place until the caller commits or rolls back its transaction.
                this.ErrorMsg = SQLExc.ToString();
                if (myReader != null)
                    myReader.Close();
                Cursor.Current = Cursors.Default;
            }
        }
    }

}

/*
 * Reads and writes recurring payment records in SQL Server for a WinForms screen, using
 * connection, command and transaction fields shared with the rest of the RecurringPayment class.
 * InsertLinkOutlayData adds one marked-up linked outlay row to RecurringWIP. FetchGridData lists
 * the payment headers, FetchData loads one header by intID into the class fields, and
 * FetchNominalAnalysisData lists the analysis lines for intTranID. While boolInTran is true the
 * methods reuse the caller's sqlComm and leave opening, committing and closing to the caller;
 * otherwise each method opens and closes the connection itself. FetchData fills intTranID from the
 * header row, so running it first ties the analysis lines to that header.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class RecurringPayment
    {
        #region Methods

        /// <summary>
        /// 
        /// This method adds a Linked Outlay entry to the Recurring WIP table,
        /// including cost gross, net and VAT amounts, markup amount and markup percent.
        /// </summary>
        /// <param name="ClientID">ClientID</param>
        /// <param name="JobID">Job#</param>
        /// <param name="CostCentreID">Cost Center ID</param>
        /// <param name="StaffID">Staff#</param>
        /// <param name="WIPDebitAnalID">WIP#</param>
        /// <param name="WIPOutlayControlID">Linked Outlay Control</param>
        /// <param name="Amount">Amount</param>
        /// <param name="BatchTotal">Batch Total</param>
        /// <param name="dblDefaultMarkupPercent">Markup percent</param>
        /// <param name="strNotes">Narration</param>
        /// <returns></returns>
        public bool InsertLinkOutlayData(int ClientID, int JobID, int CostCentreID, int StaffID, int WIPDebitAnalID, int WIPOutlayControlID, double Amount, double BatchTotal, double dblDefaultMarkupPercent, string strNotes)
        {
            string strSql;
            SqlDataReader sqlRd = null;
            Cursor.Current = Cursors.WaitCursor;
            double dblmarkupamt = 0;
            double dblMarkupAmount = 0;
            // The marked-up value is the cost plus the cost times the percent over 100: an Amount
            // of 100 at 15 percent gives 100 + 100 * 15 * 0.01 = 115.
            dblmarkupamt = Amount + (Amount * dblDefaultMarkupPercent * 0.01);
            // The markup alone is the difference, 115 - 100 = 15 in that example. A zero percent
            // gives a markup of 0 and a marked-up value equal to Amount.
            dblMarkupAmount = dblmarkupamt - Amount;
            try
            {
                // With no outer transaction the method owns the whole unit of work: it resets the
                // connection, starts its own transaction and builds a fresh command bound to both,
                // so the insert commits or rolls back on its own.
                if (!boolInTran)
                {
                    // An already open connection is closed first, so Open below does not throw and
                    // the new transaction starts from a connection state this method controls.
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // The batch ID comes from Functions.GetMaxID only while intWIPBatchID is zero or
                // negative. Once set, later calls on this object write into the same batch until
                // the field is changed elsewhere. GetMaxID runs on sqlComm, so it takes part in
                // the current transaction.
                if (!(intWIPBatchID > 0))
                    intWIPBatchID = Functions.GetMaxID(sqlComm, "LastLinkedOutlayBatchID");
                strSql = "INSERT INTO RecurringWIP (TranType, TranSubType, BatchID, BatchNo, YrPrefix, StaffID, ";
                strSql += "PostDate, RefNo, BatchTotal, CheckTotal, ChequeNo, Narration, ";
                strSql += "TranDate, ClientID, JobID, CostCentreID, WIPDrID, WIPCrID, Units, Rate,  ";
                strSql += "NetAmount, GrossAmount, VATCode, VATRate, VATAmount, Passed, HeaderPassed, ";
                strSql += "ExpenseType, LinkedOutlayRefID, CreatedBy, CreatedOn,CostNetAmount,CostGrossAmount,CostVATAmount,MarkupPercent,MarkupAmount) ";
                strSql += "VALUES (@TranType, @TranSubType, @BatchID, @BatchNo, @YrPrefix, @StaffID, ";
                strSql += "@PostDate, @RefNo, @BatchTotal, @CheckTotal, @ChequeNo, @Narration, ";
                strSql += "@TranDate, @ClientID, @JobID, @CostCentreID, @WIPDrID, @WIPCrID, @Units, @Rate, ";
                strSql += "@NetAmount, @GrossAmount, @VATCode, @VATRate, @VATAmount, @Passed, @HeaderPassed, ";
                strSql += "@ExpenseType, @LinkedOutlayRefID, @CreatedBy, @CreatedOn,@CostNetAmount,@CostGrossAmount,@CostVATAmount,@MarkupPercent,@MarkupAmount) ";

                sqlComm.CommandText = strSql;
                // sqlComm may be shared with the caller's transaction and still carry parameters
                // from an earlier statement, so they are cleared before this statement's set is
                // added.
                sqlComm.Parameters.Clear();

                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@BatchNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@YrPrefix", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@BatchTotal", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@ChequeNo", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@Units", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Rate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@HeaderPassed", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@ExpenseType", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@CostGrossAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@CostNetAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@CostVATAmount", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@MarkupPercent", SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@MarkupAmount", SqlDbType.Float));
                // Parameters are looked up by name, so their order here need not follow the column
                // list in the INSERT text, but each name must match a placeholder there.
                sqlComm.Parameters["@TranType"].Value = "Expense";
                sqlComm.Parameters["@TranSubType"].Value = "Linked";
                sqlComm.Parameters["@BatchID"].Value = intWIPBatchID;
                // BatchNo is display text built from the ID; for example, batch 7 gives "Linked
                // Outlay Batch No. 7".
                sqlComm.Parameters["@BatchNo"].Value = "Linked Outlay Batch No. " + intWIPBatchID.ToString();
                // YrPrefix, PostDate, TranDate and CreatedOn all come from the local machine's
                // date at the time of the call, with no time part.
                sqlComm.Parameters["@YrPrefix"].Value = DateTime.Today.Year;
                sqlComm.Parameters["@StaffID"].Value = StaffID;
                sqlComm.Parameters["@PostDate"].Value = DateTime.Today;
                sqlComm.Parameters["@RefNo"].Value = "";
                // CheckTotal is given the same figure as BatchTotal, so the two columns always
                // agree for rows written here.
                sqlComm.Parameters["@BatchTotal"].Value = BatchTotal;
                sqlComm.Parameters["@CheckTotal"].Value = BatchTotal;
                sqlComm.Parameters["@ChequeNo"].Value = "";
                sqlComm.Parameters["@Narration"].Value = strNotes.Trim();
                sqlComm.Parameters["@TranDate"].Value = DateTime.Today;
                sqlComm.Parameters["@ClientID"].Value = ClientID;
                sqlComm.Parameters["@JobID"].Value = JobID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                sqlComm.Parameters["@WIPDrID"].Value = WIPDebitAnalID;
                sqlComm.Parameters["@WIPCrID"].Value = WIPOutlayControlID;
                // A linked outlay is stored as a plain amount, so Units and Rate are zero.
                sqlComm.Parameters["@Units"].Value = 0;
                sqlComm.Parameters["@Rate"].Value = 0;
                // The recurring WIP net and gross figures carry the marked-up value, 115 in the
                // example, as no VAT is added. The cost columns keep the plain cost of 100.
                sqlComm.Parameters["@NetAmount"].Value = dblmarkupamt;
                sqlComm.Parameters["@GrossAmount"].Value = dblmarkupamt;
                // The VAT fields are empty or zero, matching the net and gross figures below,
                // which are equal.
                sqlComm.Parameters["@VatCode"].Value = "";
                sqlComm.Parameters["@VATRate"].Value = 0;
                sqlComm.Parameters["@VATAmount"].Value = 0;
                sqlComm.Parameters["@Passed"].Value = "Yes";
                sqlComm.Parameters["@HeaderPassed"].Value = "Yes";
                // A positive StaffID marks the expense as Direct. A StaffID of 0 or a negative
                // value marks it Indirect.
                if (StaffID > 0)
                    sqlComm.Parameters["@ExpenseType"].Value = "Direct";
                else
                    sqlComm.Parameters["@ExpenseType"].Value = "Indirect";
                // LinkedOutlayRefID points back to the recurring payment held in intID, so that
                // field must be set before this call.
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                // The cost columns hold the unmarked Amount, 100 in the example, with a VAT amount
                // of zero.
                sqlComm.Parameters["@CostGrossAmount"].Value = Amount;
                sqlComm.Parameters["@CostNetAmount"].Value = Amount;
                sqlComm.Parameters["@CostVATAmount"].Value = 0;
                // Both the percent and the markup it produced are stored, 15 and 15 in the
                // example, so the row shows how the net figure was reached.
                sqlComm.Parameters["@MarkupPercent"].Value = dblDefaultMarkupPercent;
                sqlComm.Parameters["@MarkupAmount"].Value = dblMarkupAmount;
                // The insert runs inside sqlTran either way. When boolInTran is true, nothing is
                // committed here and the row stays pending until the caller commits.
                sqlComm.ExecuteNonQuery();

                // Only a transaction that this method began is committed and torn down; an outer
                // transaction is left open for further statements.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception err)
            {
                // Any exception lands here, not just SqlException. Its full text goes to
                // strErrMsg, while the fetch methods below write to ErrorMsg, and the caller only
                // sees false.
                strErrMsg = err.ToString();
                if (!boolInTran)
                {
                    // Rollback runs only while the transaction is still live, since SqlTransaction
                    // clears Connection once it has been committed or rolled back. Inside an outer
                    // transaction nothing is undone here, and the caller decides what to do.
                    if (sqlTran != null && sqlTran.Connection != null)
                        sqlTran.Rollback();
                    if (sqlRd != null)
                        sqlRd.Close();
                    if (sqlComm != null)
                        sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// 
        /// This method retrieves Recurring Payment data from database.
        /// 
        /// </summary>
        /// <remarks></remarks>
        public DataTable FetchGridData()
        {
            string strSql;
            string strAnalysisDesc;

            SqlDataReader sqlRd = null;
            DataTable dtbData = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // This method always builds its own command and closes the connection at the end,
                // whatever boolInTran holds.
                sqlComm = new SqlCommand();
                dtbData = new DataTable();

                sqlComm.Connection = sqlConn;

                // The connection is opened only when closed, so a connection left open by earlier
                // work is reused rather than reopened.
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                // The left joins keep a payment row even when it has no supplier, supplier name or
                // analysis code; those columns then come back null.
                strSql = "SELECT J.ID, J.TranId, J.TranDate, J.DocNo, J.RefNo, J.PayType, J.TranType, ";
                strSql += "J.SupplierID, SN.Name SupplierName, J.AnalysisID, N.Description AnalysisDesc, ";
                strSql += "J.NetAmount, J.VATAmount, J.GrossAmount ";
                strSql += "FROM RECURRINGJOURNAL J ";
                strSql += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSql += "LEFT OUTER JOIN Name SN ON S.NameID = SN.ID ";
                strSql += "LEFT OUTER JOIN Nominalanalysis N ON J.AnalysisID = N.ID ";
                // Only master control payment rows from RECURRINGJOURNAL are listed, one per payment.
                // Analysis lines are not included.
                strSql += "WHERE J.TranType = 'Payment' AND J.TranSubType = 'Master Control' ";

                // The column order here must match the value order in Rows.Add below, since rows
                // are added by position.
                dtbData.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtbData.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                dtbData.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dtbData.Columns.Add("DocNo", System.Type.GetType("System.String"));
                dtbData.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dtbData.Columns.Add("PayType", System.Type.GetType("System.String"));
                dtbData.Columns.Add("TranType", System.Type.GetType("System.String"));
                dtbData.Columns.Add("SupplierName", System.Type.GetType("System.String"));
                dtbData.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dtbData.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                dtbData.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dtbData.Columns.Add("Analysis", System.Type.GetType("System.String"));

                sqlComm.CommandText = strSql;
                sqlRd = sqlComm.ExecuteReader();

                while (sqlRd.Read())
                {
                    // A null AnalysisDesc becomes an empty string. SupplierName goes through
                    // Convert.ToString, which also turns a null into an empty string. The numeric
                    // and date columns get no such check, and a null in them throws.
                    if (sqlRd["AnalysisDesc"] != System.DBNull.Value)
                        strAnalysisDesc = Convert.ToString((sqlRd["AnalysisDesc"]));
                    else
                        strAnalysisDesc = "";
                    // Each reader row becomes one grid row. SupplierID and AnalysisID are read by
                    // the query but not copied into the table.
                    dtbData.Rows.Add(
                        Convert.ToInt32(sqlRd["ID"]),
                        Convert.ToInt32(sqlRd["TranID"]),
                        Convert.ToDateTime(sqlRd["TranDate"]),
                        Convert.ToString(sqlRd["DocNo"]),
                        Convert.ToString(sqlRd["RefNo"]),
                        Convert.ToString(sqlRd["PayType"]),
                        Convert.ToString(sqlRd["TranType"]),
                        Convert.ToString(sqlRd["SupplierName"]),
                        Convert.ToDouble(sqlRd["NetAmount"]),
                        Convert.ToDouble(sqlRd["VATAmount"]),
                        Convert.ToDouble(sqlRd["GrossAmount"]),
                        strAnalysisDesc
                        );
                }

                sqlRd.Close();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;
                return dtbData;
            }
            catch (SqlException err)
            {
                // Only SqlException is caught here; it yields a null table with the message in
                // ErrorMsg. Other errors, such as a failed conversion of a null column, propagate
                // to the caller.
                ErrorMsg = err.ToString();
                if (sqlRd != null)
                    sqlRd.Close();
                sqlComm.Dispose();
                sqlConn.Close();

                Cursor.Current = Cursors.Default;
                return null;
            }
        }


        /// <summary>
        /// 
        /// This method opens Recurring Payment for given ID.
        /// 
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool FetchData()
        {
            string strSql;
            SqlDataReader sqlRd = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Inside an outer transaction the caller's sqlComm is reused, already bound to the
                // connection and transaction, as SQL Server requires while a local transaction is
                // pending on the connection. Otherwise a new command on sqlConn is built.
                if (!boolInTran)
                {
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                }

                strSql = "SELECT J.ID, J.TranID, J.TranDate, J.DocNo, J.RefNo, J.PayType, J.TranType, J.SupplierID, ";
                strSql += "S.Code SupplierCode, SN.Name SupplierName, J.NominalID, N.Description NomDesc, ";
                strSql += "J.AnalysisID, NA.Description AnalDesc, J.Debit, J.Credit, J.NetAmount, J.VATAmount, ";
                strSql += "J.GrossAmount, J.Narration, J.HeaderNarration, J.VATID, J.VATCode, J.VATRate, J.AutoAllocate, J.FirstEntry, ";
                strSql += "J.NoOfEntries, J.Frequency, J.LastEntry, J.EntriesPosted, J.PutOnHold ";
                strSql += "FROM RECURRINGJOURNAL J ";
                strSql += "LEFT OUTER JOIN Supplier S ON J.SupplierID = S.ID ";
                strSql += "LEFT OUTER JOIN Name SN ON S.NameID = SN.ID ";
                strSql += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSql += "LEFT OUTER JOIN Nominalanalysis NA ON J.AnalysisID = N.ID ";
                // The header is looked up by the intID field, so intID must hold the wanted
                // payment's ID before the call.
                strSql += "WHERE J.ID = @ID ";

                sqlComm.CommandText = strSql;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;

                // Opening only when closed lets the method run on a connection that an outer
                // transaction already holds open.
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                sqlRd = sqlComm.ExecuteReader();

                if (sqlRd.Read())
                {
                    // Every field below is overwritten from the row. A null in any column
                    // converted without a check throws, and that exception is not caught by the
                    // SqlException handler below.
                    intID = Convert.ToInt32(sqlRd["ID"]);
                    intTranID = Convert.ToInt32(sqlRd["TranID"]);
                    strRefNo = Convert.ToString(sqlRd["RefNo"]);
                    strPayType = Convert.ToString(sqlRd["PayType"]);
                    intSupplierID = Convert.ToInt32(sqlRd["SupplierID"]);
                    strSupplierCode = Convert.ToString(sqlRd["SupplierCode"]);
                    strSupplierName = Convert.ToString(sqlRd["SupplierName"]);
                    intNominalID = Convert.ToInt32(sqlRd["NominalID"]);
                    intAnalysisID = Convert.ToInt32(sqlRd["AnalysisID"]);
                    strNarration = Convert.ToString(sqlRd["Narration"]);
                    strHeaderNarration = sqlRd["HeaderNarration"].ToString();
                    dblNetAmount = Convert.ToDouble(sqlRd["NetAmount"]);
                    dblVATAmount = Convert.ToDouble(sqlRd["VATAmount"]);
                    dblGrossAmount = Convert.ToDouble(sqlRd["GrossAmount"]);
                    intVATID = Convert.ToInt32(sqlRd["VATID"]);
                    VATCode = Convert.ToString(sqlRd["VATCode"]);
                    VATRate = Convert.ToDouble(sqlRd["VATRate"]);
                    strAutoAllocate = Convert.ToString(sqlRd["AutoAllocate"]);
                    dtFirstEntryDate = Convert.ToDateTime(sqlRd["FirstEntry"]);
                    intNoOfEntries = Convert.ToInt32(sqlRd["NoOfEntries"]);
                    strFrequency = Convert.ToString(sqlRd["Frequency"]);
                    // LastEntry and EntriesPosted may be null. A null leaves dtLastEntryDate and
                    // intEntriesPosted with whatever values they held before the call.
                    if (sqlRd["LastEntry"] != System.DBNull.Value)
                        dtLastEntryDate = Convert.ToDateTime(sqlRd["LastEntry"]);
                    if (sqlRd["EntriesPosted"] != System.DBNull.Value)
                        intEntriesPosted = Convert.ToInt32(sqlRd["EntriesPosted"]);
                    strPutOnHold = Convert.ToString(sqlRd["PutOnHold"]);

                    // The reader is closed before the command is disposed or reused, since an open
                    // reader keeps the connection busy.
                    sqlRd.Close();

                    if (!boolInTran)
                    {
                        sqlComm.Dispose();
                        sqlConn.Close();
                    }

                    Cursor.Current = Cursors.Default;
                    return true;
                }
                else
                {
                    sqlRd.Close();
                    if (!boolInTran)
                    {
                        sqlComm.Dispose();
                        sqlConn.Close();
                    }
                    // An unknown ID is reported as false with this message, and the class fields
                    // keep their earlier values.
                    ErrorMsg = "No Record Found";
                    Cursor.Current = Cursors.Default;
                    return false;
                }
            }
            catch (SqlException err)
            {
                // Inside an outer transaction the command and connection are left open for the
                // caller, even after a SqlException.
                ErrorMsg = err.ToString();
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// 
        /// This method retrieves Recurring Payment detail data from database 
        /// for a given TranID.
        /// 
        /// </summary>
        /// <remarks></remarks>
        public DataTable FetchNominalAnalysisData()
        {
            string strSql;
            // intNominalOutlayCont starts at 0 and stays 0 if Settings returns no row.
            int intVATContID, intNominalOutlayCont = 0;
            bool boolLinkedOutlay = false;
            SqlDataReader sqlRd = null;
            DataTable dtbData = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (!boolInTran)
                {
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                }

                dtbData = new DataTable();

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                // The first step reads the nominal configured as the outlay control in Settings.
                // Only the first row returned is used.
                strSql = "SELECT NominalOutlayCont FROM Settings ";
                sqlComm.CommandText = strSql;
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSql;

                sqlRd = sqlComm.ExecuteReader();
                if (sqlRd.Read())
                {
                    intNominalOutlayCont = Convert.ToInt32(sqlRd["NominalOutlayCont"]);
                }
                // This reader is closed before the second query, because the same command and
                // connection are reused and an open reader would block it.
                sqlRd.Close();
                // The self join on VATRefID fetches the nominal of the VAT line linked to each
                // analysis line, returned as VATContID. The other left joins keep a line even when
                // its nominal, cost centre or VAT rate row is missing.
                strSql = "SELECT J.ID, J.NominalID, N.Code NominalCode, N.Description NominalDesc,  N.Locked NominalLocked, ";
                strSql += "J.VATID, J.VATCode, J.VATRate,VR.Description, J.NetAmount, J.VATAmount, ";
                strSql += "J.GrossAmount, J.Narration, J.HeaderNarration, J.VATRefID, RJ.NominalID VATContID, ";
                strSql += "J.CostCentreID, CC.Code CostCentreCode, J.LinkedOutlay ";
                strSql += "FROM RecurringJournal J ";
                strSql += "LEFT OUTER JOIN Nominalanalysis N ON J.NominalID = N.ID ";
                strSql += "LEFT OUTER JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
                strSql += "LEFT OUTER JOIN RecurringJournal RJ ON J.VATRefID = RJ.ID ";
                strSql += "LEFT OUTER JOIN VATRate VR ON J.VATID = VR.ID ";
                // Only analysis lines of the payment whose TranID is in intTranID are returned,
                // and FetchData sets that field from the header.
                strSql += "WHERE J.TranType = 'Payment' AND J.TranSubType = 'Analysis' ";
                strSql += "AND J.TranID = @TranID ";

                sqlComm.CommandText = strSql;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                // intTranID is the only parameter, so the parameters left over from the Settings
                // query, cleared above, cannot leak into this one.
                sqlComm.Parameters["@TranID"].Value = intTranID;

                sqlComm.CommandText = strSql;

                sqlRd = sqlComm.ExecuteReader();

                dtbData.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtbData.Columns.Add("VATRefID", System.Type.GetType("System.Int32"));
                dtbData.Columns.Add("Net", System.Type.GetType("System.Double"));
                dtbData.Columns.Add("VATID", System.Type.GetType("System.Int32"));
                dtbData.Columns.Add("VATCode", System.Type.GetType("System.String"));
                dtbData.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                dtbData.Columns.Add("VATCodeRate", System.Type.GetType("System.String"));
                dtbData.Columns.Add("VATAmt", System.Type.GetType("System.Double"));
                dtbData.Columns.Add("Gross", System.Type.GetType("System.Double"));
                dtbData.Columns.Add("VATContID", System.Type.GetType("System.Int32"));
                dtbData.Columns.Add("NomID", System.Type.GetType("System.Int32"));
                dtbData.Columns.Add("NomCode", System.Type.GetType("System.String"));
                dtbData.Columns.Add("NomDesc", System.Type.GetType("System.String"));
                dtbData.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                dtbData.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                dtbData.Columns.Add("Narr", System.Type.GetType("System.String"));
                dtbData.Columns.Add("HeaderNarration", System.Type.GetType("System.String"));
                dtbData.Columns.Add("IsLinkedOutlay", System.Type.GetType("System.Boolean"));
                dtbData.Columns.Add("TempNomID", System.Type.GetType("System.Int32"));
                dtbData.Columns.Add("Locked", System.Type.GetType("System.String"));
                string strCode = "";

                while (sqlRd.Read())
                {
                    // A VATID of 0 gives an empty label. Otherwise the label joins code, rate and
                    // description; for example, code V1, rate 20 and description Rate A give "V1
                    // 20%   Rate A".
                    if (Convert.ToInt32(sqlRd["VATID"]) == 0)
                        strCode = "";
                    else
                        strCode = Convert.ToString(sqlRd["VATCode"]) + " " + Convert.ToString(sqlRd["VATRate"]) + "%   " +
                            Convert.ToString(sqlRd["Description"]);

                    // VATContID is null when no VAT line matches VATRefID, and it is stored as 0.
                    if (sqlRd["VATContID"] == System.DBNull.Value)
                        intVATContID = 0;
                    else
                        intVATContID = Convert.ToInt32(sqlRd["VATContID"]);

                    // A line counts as a linked outlay when its LinkedOutlay column is "Yes", or
                    // failing that, when its nominal is the outlay control from Settings. For
                    // example, a line with LinkedOutlay null and NominalID equal to
                    // NominalOutlayCont is flagged true. If Settings had no row, the comparison is
                    // against 0.
                    if (sqlRd["LinkedOutlay"] != System.DBNull.Value && Convert.ToString(sqlRd["LinkedOutlay"]) == "Yes")
                    {
                        boolLinkedOutlay = true;
                    }
                    else
                    {
                        if (Convert.ToInt32(sqlRd["NominalID"]) == intNominalOutlayCont)
                            boolLinkedOutlay = true;
                        else
                            boolLinkedOutlay = false;
                    }
                    // Values go in by position and must follow the column order defined above.
                    // TempNomID starts as a second copy of NominalID, and Locked carries the
                    // nominal's Locked value as text.
                    dtbData.Rows.Add(
                        Convert.ToInt32(sqlRd["ID"]),
                        Convert.ToInt32(sqlRd["VATRefID"]),
                        Convert.ToDouble(sqlRd["NetAmount"]),
                        Convert.ToInt32(sqlRd["VATID"]),
                        Convert.ToString(sqlRd["VATCode"]),
                        Convert.ToDouble(sqlRd["VATRate"]),
                        strCode,
                        Convert.ToDouble(sqlRd["VATAmount"]),
                        Convert.ToDouble(sqlRd["GrossAmount"]),
                        intVATContID,
                        Convert.ToInt32(sqlRd["NominalID"]),
                        Convert.ToString(sqlRd["NominalCode"]),
                        Convert.ToString(sqlRd["NominalDesc"]),
                        Convert.ToInt32(sqlRd["CostCentreID"]),
                        Convert.ToString(sqlRd["CostCentreCode"]),
                        Convert.ToString(sqlRd["Narration"]),
                        sqlRd["HeaderNarration"].ToString(),
                        boolLinkedOutlay,
                        Convert.ToInt32(sqlRd["NominalID"]),
                        Convert.ToString(sqlRd["NominalLocked"])
                        );
                }

                sqlRd.Close();

                // As in FetchData, a command and connection owned by an outer transaction are left
                // open for later statements.
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;
                return dtbData;
            }
            catch (SqlException err)
            {
                // On a SqlException the method returns null with the message in ErrorMsg. Only
                // SqlException is caught, so a conversion error from a null column reaches the
                // caller instead.
                ErrorMsg = err.ToString();
                if (sqlRd != null)
                    sqlRd.Close();

                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                Cursor.Current = Cursors.Default;
                return null;
            }
        }

        #endregion
    }
}

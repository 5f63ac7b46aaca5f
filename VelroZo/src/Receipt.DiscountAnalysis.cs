/*
 * Recomputes allocation and discount totals on Journal rows and rebuilds the discount analysis
 * rows of receipts in a SQL Server database. UpdateLinkJournalAllocAmount runs on the shared
 * Connection inside SaveTran. It sums WIP allocations into scratch tables and spreads the totals
 * over control rows. The other methods open their own connections from
 * Connection.ConnectionString, so their work commits outside that transaction.
 * ClearDiscountJournal and OldClearDiscountJournal reverse nominal balances for discounted
 * receipts and then remove the discount analysis rows through DeleteDiscountJournal, using
 * GetDeletableRecord to decide whether anything is left to reverse. The two InsertDiscountAnalysis
 * overloads delete those rows and insert new ones, passing each receipt's values through instance
 * fields that are reset and refilled for every fetched row.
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
        /// Works in two stages: it first adds the WIP allocation totals to the journal row itself,
        /// then it shares the client's master control totals out over the control rows. It finishes
        /// by copying Journal dates onto Allocation rows. Each stage builds and drops its own
        /// scratch tables.
        /// </summary>
        public void UpdateLinkJournalAllocAmount(int intJournalID, int intClientID)
        {
            // The command is bound to Connection and SaveTran, so every statement here commits or
            // rolls back with the caller's transaction. The caller must have opened both before
            // calling.
            SqlCommand cmd = new SqlCommand("", Connection);
            cmd.Transaction = SaveTran;
            cmd.Parameters.Clear();
            string strSQL = "";
            // The scratch table name carries the journal ID, so runs for different journals use
            // different tables. For example, journal 512 uses Temp_LJRNAlloc512.
            String tempTable = "Temp_LJRNAlloc" + intJournalID.ToString();

            // The table is dropped first in case an earlier run left it behind. When it does not
            // exist the error is ignored, and the CREATE below starts from an empty table.
            try
            {
                strSQL = "DROP TABLE " + tempTable;
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();
            }
            catch { }//Dummy Catch

            strSQL = "CREATE TABLE " + tempTable + " (JournalID int, Amount numeric(16,2), Discount numeric(16,2), ConvDiscount numeric(16,2)) ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // This is the bill side. Only 'Bills Raised' rows of the listed types with a nonzero
            // allocation or discount are summed, giving at most one row for this journal.
            strSQL = "INSERT INTO " + tempTable + " SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal','Currency Adjustment') ";
            strSQL = strSQL + "AND TranSubtype='Bills Raised' and (AllocAmount<>0 or AllocDisc <> 0)  ";
            strSQL = strSQL + "and JournalID=" + intJournalID.ToString() + " GROUP BY JournalID";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // Receipt rows are summed by a separate insert, so the scratch table can hold two rows
            // for the same JournalID, one from each insert.
            strSQL = "INSERT INTO " + tempTable + " SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Receipt')" +
                "and (AllocAmount<>0 or AllocDisc <>0) and JournalID=" + intJournalID.ToString() + " ";
            strSQL += "GROUP BY JournalID ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // AllocAmount is added to the value already stored, while DiscAmount and
            // ConvDiscAmount are replaced. Running this twice for the same journal therefore adds
            // the WIP totals twice. A journal with no qualifying WIP rows has no scratch row and
            // is left unchanged.
            strSQL = "UPDATE Journal SET Journal.AllocAmount = Journal.AllocAmount+" + tempTable + ".Amount," +
            "Journal.DiscAmount = " + tempTable + ".Discount," +
            "Journal.ConvDiscAmount = " + tempTable + ".ConvDiscount " +
            "FROM Journal, " + tempTable + " WHERE Journal.ID = " + tempTable + ".JournalID ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            try
            {
                strSQL = "DROP TABLE " + tempTable;
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();
            }
            catch { }//Dummy Catch

            // The second stage works per client. Temp_Journal1_<client> collects the master
            // control figures together with the negated gross amounts of suspense control rows.
            string tempTable1 = "";
            tempTable1 = "Temp_Journal1_" + intClientID.ToString();

            try
            {
                strSQL = "DROP TABLE " + tempTable1;
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();
            }
            catch { }//Dummy Catch

            strSQL = "CREATE TABLE " + tempTable1 + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2), ConvDiscAmount numeric(16,2)) ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // Master control rows supply the gross, allocated and discount totals that are later
            // divided among the control rows.
            strSQL = "INSERT INTO " + tempTable1 + " SELECT TranID, TranType, GrossAmount, AllocAmount, DiscAmount,ConvDiscAmount FROM Journal ";
            strSQL = strSQL + "WHERE TranSubType = 'Master Control'  and ClientID=" + intClientID + " ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // Control rows on the suspense cost centre go in with a negated GrossAmount and zero
            // amounts, so grouping subtracts them from the master gross. For example, a master
            // gross of 1000 with a suspense row of 200 leaves 800 as the base of the split.
            strSQL = "INSERT INTO " + tempTable1 + " SELECT TranID, TranType, -GrossAmount, 0, 0,0 FROM Journal ";
            strSQL = strSQL + "WHERE TranSubType = 'Control' AND CostCentreID = " + SuspenCostCentreID.ToString().Trim() + "  and ClientID=" + intClientID + " ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            tempTable = "";
            // The tempTable variable is reused for the grouped totals, since the journal-level
            // scratch table has already been dropped.
            tempTable = "Temp_Journal" + intClientID.ToString();

            try
            {
                strSQL = "DROP TABLE " + tempTable;
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();
            }
            catch { }//Dummy Catch

            strSQL = "CREATE TABLE " + tempTable + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2),ConvDiscAmount numeric(16,2)) ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // Grouping by TranID and TranType gives one row per transaction: net gross, plus the
            // allocated and discount totals from the master rows.
            strSQL = "INSERT INTO " + tempTable + " SELECT TranID, TranType, SUM(GrossAmount), SUM(AllocAmount), SUM(DiscAmount),SUM(ConvDiscAmount) FROM " + tempTable1 + " GROUP BY TranID, TranType ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // Each control row gets a share of the transaction's allocation and discount in
            // proportion to its own gross, rounded to 2 places. For example, a 300 row against a
            // grouped gross of 800 with 400 allocated gets ROUND(300/800*400,2) = 150. Because
            // each share is rounded separately, the shares can differ slightly from the total.
            strSQL = "UPDATE Journal SET Journal.AllocAmount = ROUND((Journal.GrossAmount / " + tempTable + ".GrossAmount) * " + tempTable + ".AllocAmount, 2), ";
            strSQL = strSQL + "Journal.DiscAmount = ROUND((Journal.GrossAmount / " + tempTable + ".GrossAmount) * " + tempTable + ".DiscAmount, 2), ";
            strSQL = strSQL + "Journal.ConvDiscAmount = ROUND((Journal.GrossAmount / " + tempTable + ".GrossAmount) * " + tempTable + ".ConvDiscAmount, 2) ";
            strSQL = strSQL + "FROM Journal, " + tempTable + " WHERE Journal.TranID = " + tempTable + ".TranID AND Journal.TranType = " + tempTable + ".TranType AND Journal.TranSubType = 'Control' ";
            // When cost centres are used, suspense cost centre control rows are left out and keep
            // their values; otherwise they are updated too. The GrossAmount <> 0 filter keeps zero
            // out of the divisor.
            if (UseCostCentre == "Yes")
                strSQL = strSQL + "AND " + tempTable + ".GrossAmount <> 0 AND Journal.CostCentreID <> " + SuspenCostCentreID.ToString().Trim() + " ";
            else
                strSQL = strSQL + "AND " + tempTable + ".GrossAmount <> 0 ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // Where the grouped gross is zero there is no ratio to apply, so each matching control
            // row gets the full totals instead of a share.
            strSQL = "UPDATE Journal SET Journal.AllocAmount = " + tempTable + ".AllocAmount, ";
            strSQL = strSQL + "Journal.DiscAmount = " + tempTable + ".DiscAmount, ";
            strSQL = strSQL + "Journal.ConvDiscAmount = " + tempTable + ".ConvDiscAmount ";
            strSQL = strSQL + "FROM Journal, " + tempTable + " WHERE Journal.TranID = " + tempTable + ".TranID AND Journal.TranType = " + tempTable + ".TranType AND Journal.TranSubType = 'Control' ";
            strSQL = strSQL + "AND " + tempTable + ".GrossAmount = 0 ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // The per-client scratch tables are dropped. Any failure here is ignored, as with the
            // earlier drops.
            try
            {
                strSQL = "DROP TABLE " + tempTable1;
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();
            }
            catch { }

            try
            {
                strSQL = "DROP TABLE " + tempTable;
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

            }
            catch { }

            // Copies the TranDate of the linked Journal row into the Allocation rows: AdjTranDate
            // through AdjID, then DocTranDate through DocID. Only rows whose dates differ are
            // written.
            strSQL = "UPDATE Allocation SET AdjTranDate = Trandate FROM Journal WHERE Journal.ID = Allocation.AdjID AND AdjTranDate <> TranDate ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            strSQL = "UPDATE Allocation SET DocTranDate = TranDate FROM Journal WHERE Journal.ID = Allocation.DocID AND DocTranDate <> TranDate ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            cmd.Dispose();
        }

        /// <summary>
        /// Clears the discount postings of every discounted receipt master row for one client.
        /// Balances are reversed where analysis rows remain, and the analysis rows are deleted in
        /// all cases.
        /// </summary>
        public void OldClearDiscountJournal(int intClientID)
        {
            // Any exception is shown in a message box and not rethrown, so the caller carries on
            // as if the clear had finished.
            try
            {

                double dblDiscountAmount = 0;
                int intAnalysisID = 0;
                int intReceiptNominalID = 0;
                int intTranID = 0;

                DataTable dtblTemp = new DataTable();

                //CLEAR DISCOUNT TRANSACTIONS
                SqlConnection conn = new SqlConnection(Connection.ConnectionString);
                SqlCommand cmd = new SqlCommand();

                cmd.Connection = conn;
                if (conn.State == ConnectionState.Closed)
                    conn.Open();

                //Clear Discount Transactions
                string strSQL = "Select * from Journal where TranType='Receipt' and TranSubType='Master Control' and ClientID=" + intClientID.ToString() + " and DiscAmount<>0 ";
                // The adapter uses the connection that is already open and leaves it open for the
                // loop below.
                SqlDataAdapter adapter = new SqlDataAdapter(strSQL, conn);

                adapter.Fill(dtblTemp);
                foreach (DataRow dr in dtblTemp.Rows)
                {
                    // The stored discount is negated before the balance calls. For example,
                    // DiscAmount 25 becomes -25, passed in the first amount position for the row's
                    // analysis account and in the second for the DiscountID account.
                    dblDiscountAmount = -1 * SetDoubleValue(dr["DiscAmount"].ToString());
                    intAnalysisID = SetIntegerValue(dr["AnalysisID"].ToString());
                    intReceiptNominalID = DiscountID;
                    intTranID = SetIntegerValue(dr["TranID"].ToString());

                    // Balances are reversed only while matching analysis rows still exist. A
                    // transaction whose rows were already deleted therefore has nothing reversed a
                    // second time.
                    if (GetDeletableRecord(intClientID, intTranID) > 0)
                    {
                        // intPeriodNo is a class field rather than a value from the row, so this
                        // check gives the same answer for every receipt in the loop.
                        if (intPeriodNo != 9999)
                        {
                            //RollBack Discount/Other Income Amount
                            Functions.UpdateNomAnalBalance(cmd, intAnalysisID, dblDiscountAmount, 0);
                            Functions.UpdateNomAnalBalance(cmd, intReceiptNominalID, 0, dblDiscountAmount);
                        }
                    }

                    // The delete runs whether or not balances were reversed. When no rows match,
                    // it removes nothing.
                    DeleteDiscountJournal(intClientID, intTranID);

                }
                cmd.Dispose();
                conn.Close();
                conn.Dispose();

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.ToString());
            }
        }

        /// <summary>
        /// Same as the method above for the one receipt with this journal ID, except that
        /// receipts with YearFlag "L" also keep their balances.
        /// </summary>
        public void ClearDiscountJournal(int intJournalID)
        {
            try
            {

                double dblDiscountAmount = 0;
                int intAnalysisID = 0;
                int intReceiptNominalID = 0;
                int intTranID = 0;
                string strYearFlag = "";

                DataTable dtblTemp = new DataTable();

                //CLEAR DISCOUNT TRANSACTIONS
                SqlConnection conn = new SqlConnection(Connection.ConnectionString);
                SqlCommand cmd = new SqlCommand();

                cmd.Connection = conn;
                if (conn.State == ConnectionState.Closed)
                    conn.Open();

                //Clear Discount Transactions
                string strSQL = "Select * from Journal where TranType='Receipt' and TranSubType='Master Control' and ID=" + intJournalID.ToString() + " and DiscAmount<>0 ";
                // The query filters on the row ID instead of the client, so only the receipt with
                // this journal ID is read.
                SqlDataAdapter adapter = new SqlDataAdapter(strSQL, conn);

                adapter.Fill(dtblTemp);
                foreach (DataRow dr in dtblTemp.Rows)
                {
                    dblDiscountAmount = -1 * SetDoubleValue(dr["DiscAmount"].ToString());
                    intAnalysisID = SetIntegerValue(dr["AnalysisID"].ToString());
                    intReceiptNominalID = DiscountID;
                    intTranID = SetIntegerValue(dr["TranID"].ToString());
                    strYearFlag = dr["YearFlag"].ToString();
                    // The client comes from the row itself, because this overload receives only
                    // the journal ID. That client feeds both the deletable check and the delete.
                    int intClientID = SetIntegerValue(dr["ClientID"].ToString());
                    if (GetDeletableRecord(intClientID, intTranID) > 0)
                    {
                        if (intPeriodNo != 9999 && strYearFlag != "L")
                        {
                            //RollBack Discount/Other Income Amount
                            Functions.UpdateNomAnalBalance(cmd, intAnalysisID, dblDiscountAmount, 0);
                            Functions.UpdateNomAnalBalance(cmd, intReceiptNominalID, 0, dblDiscountAmount);
                        }
                    }

                    DeleteDiscountJournal(intClientID, intTranID);

                }
                cmd.Dispose();
                conn.Close();
                conn.Dispose();

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.ToString());
            }
        }

        /// <summary>
        /// Runs the same query and returns the same count as GetDeletableRecord.
        /// </summary>
        private int OldGetDeletableRecord(int intClientID, int intTranID)
        {
            int intRecord = 0;

            SqlConnection conn = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand();

            cmd.Connection = conn;
            if (conn.State == ConnectionState.Closed)
                conn.Open();

            string strSQL = "Select Count(*) as CNT from Journal where TranID=@TranID and TranType='Receipt' and TranSubType='Analysis' and ClientID=@ClientID and (NominalID=@NominalID or AnalysisID=@AnalysisID)";
            cmd.CommandText = strSQL;
            SqlDataReader dr = null;
            cmd.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
            cmd.Parameters["@TRANID"].Value = intTranID;
            cmd.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
            cmd.Parameters["@CLIENTID"].Value = intClientID;
            cmd.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
            cmd.Parameters["@NominalID"].Value = DiscountID;
            cmd.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
            cmd.Parameters["@AnalysisID"].Value = DiscountID;
            dr = cmd.ExecuteReader();
            if (dr.Read())
                intRecord = SetIntegerValue(dr["CNT"].ToString().Trim());
            cmd.Dispose();
            conn.Close();
            conn.Dispose();

            return intRecord;
        }

        /// <summary>
        /// Counts the receipt analysis rows for the transaction and client whose nominal or
        /// analysis account is DiscountID. This is exactly the filter DeleteDiscountJournal deletes
        /// by, so 0 means a delete would remove nothing. The method returns 0 when no row is read.
        /// </summary>
        private int GetDeletableRecord(int intClientID, int intTranID)
        {
            int intRecord = 0;

            SqlConnection conn = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand();

            cmd.Connection = conn;
            if (conn.State == ConnectionState.Closed)
                conn.Open();

            string strSQL = "Select Count(*) as CNT from Journal where TranID=@TranID and TranType='Receipt' and TranSubType='Analysis' and ClientID=@ClientID and (NominalID=@NominalID or AnalysisID=@AnalysisID)";
            cmd.CommandText = strSQL;
            SqlDataReader dr = null;
            cmd.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
            cmd.Parameters["@TRANID"].Value = intTranID;
            cmd.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
            cmd.Parameters["@CLIENTID"].Value = intClientID;
            cmd.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
            cmd.Parameters["@NominalID"].Value = DiscountID;
            cmd.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
            cmd.Parameters["@AnalysisID"].Value = DiscountID;
            dr = cmd.ExecuteReader();
            if (dr.Read())
                intRecord = SetIntegerValue(dr["CNT"].ToString().Trim());
            cmd.Dispose();
            conn.Close();
            conn.Dispose();

            return intRecord;
        }

        /// <summary>
        /// Rebuilds discount analysis rows for the receipts listed in strTable. It takes each
        /// discount amount from that table rather than from Journal.
        /// </summary>
        private void InsertDiscountAnalysis(string strTable)
        {
            int intJournalID = 0;

            SqlConnection conn = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand();
            SqlDataReader sdr = null;

            cmd.Connection = conn;
            if (conn.State == ConnectionState.Closed)
                conn.Open();

            // strTable is concatenated into the SQL, so it must be a table name with ID, TranType
            // and Discount columns. The subquery picks receipts with a nonzero Discount and loads
            // their Journal rows.
            string strSQL = "Select * from Journal where ID in (Select ID from  " + strTable + "  where TranType ='Receipt' and Discount<>0)";
            cmd.CommandText = strSQL;
            // The reader keeps conn busy for the whole loop. Every nested query therefore runs on
            // another connection: conn1, or the ones the helpers open.
            sdr = cmd.ExecuteReader();

            while (sdr.Read())
            {
                // A fresh connection and command are created for each journal and reused for each
                // row that FetchReceiptData returns for it.
                SqlConnection conn1 = new SqlConnection(Connection.ConnectionString);
                SqlCommand cmd1 = new SqlCommand();
                intJournalID = SetIntegerValue(sdr["ID"].ToString().Trim());
                DataTable dtblReceipt = new DataTable();
                dtblReceipt = FetchReceiptData(intJournalID);

                foreach (DataRow DR in dtblReceipt.Rows)
                {
                    // conn1 is closed if open and then reopened, so each row's inserts start on a
                    // newly opened connection.
                    if (!(conn1.State == ConnectionState.Closed))
                    {
                        conn1.Close();
                    }

                    conn1.Open();
                    cmd1.Connection = conn1;

                    // All shared fields are reset before they are filled. Values left unset below,
                    // such as dbl_DiscAmount, or DocDate when it is blank, therefore never carry
                    // over from the previous row. Convert.ToDateTime on null gives
                    // DateTime.MinValue.
                    int_CostCentreID = 0;
                    int_TranID = 0;
                    int_CID = 0;
                    int_JID = 0;
                    str_DocNo = "";
                    str_RefNo = "";
                    str_PayType = "";
                    dt_DocDate = Convert.ToDateTime(null);
                    dt_TranDate = Convert.ToDateTime(null);
                    int_PeriodNo = 0;
                    dbl_HeaderTotal = 0;
                    str_HeaderNarration = "";
                    int_AnalysisID = 0;
                    int_DiscountID = 0;
                    dbl_DiscAmount = 0;
                    dbl_DAmt = 0;
                    str_YearFlag = "";

                    int_CostCentreID = SetIntegerValue(DR["CostCentreID"].ToString());
                    int_TranID = SetIntegerValue(DR["TranID"].ToString());
                    int_CID = SetIntegerValue(DR["ClientID"].ToString());
                    int_JID = SetIntegerValue(DR["JobID"].ToString());
                    str_DocNo = DR["DocNo"].ToString().Trim();
                    str_RefNo = DR["RefNo"].ToString().Trim();
                    // The DataRow indexer throws when a column is missing, so a row set without
                    // PayType falls back to a blank pay type.
                    try
                    {
                        str_PayType = DR["PayType"].ToString().Trim();
                    }
                    catch
                    {
                        str_PayType = "";
                    }
                    // A null DocDate converts to an empty string, and dt_DocDate then stays at
                    // DateTime.MinValue.
                    if (DR["DocDate"].ToString() != "")
                        dt_DocDate = Convert.ToDateTime(DR["DocDate"].ToString());
                    dt_TranDate = Convert.ToDateTime(DR["TRANDATE"].ToString());
                    int_PeriodNo = SetIntegerValue(DR["PeriodNo"].ToString());
                    dbl_HeaderTotal = SetDoubleValue(DR["HeaderTotal"].ToString().Trim());
                    str_HeaderNarration = DR["HeaderNarration"].ToString().Trim();
                    int_AnalysisID = SetIntegerValue(DR["AnalysisID"].ToString());
                    int_DiscountID = DiscountID;
                    // The discount comes from strTable through DiscountAmount, which sums every
                    // nonzero line for this journal, not from Journal.DiscAmount.
                    dbl_DAmt = DiscountAmount(strTable, intJournalID);
                    str_YearFlag = DR["YearFlag"].ToString().Trim();

                    // Existing discount analysis rows for the transaction are deleted before the
                    // inserts, so a rerun replaces those rows rather than adding to them.
                    DeleteDiscountJournal(int_CID, int_TranID);
                    // Both inserts receive only cmd1, which is bound to conn1. The values they
                    // need are in the fields set above.
                    InsertDiscJournal(cmd1);
                    InsertContraDiscJournal(cmd1);
                }
                cmd1.Dispose();
                conn1.Close();
                conn1.Dispose();
            }
            sdr.Close();
            cmd.Dispose();
            conn.Close();
            conn.Dispose();
        }

        /// <summary>
        /// Rebuilds discount analysis rows for every discounted receipt master row of one client,
        /// using the discount stored on the receipt row itself.
        /// </summary>
        public void InsertDiscountAnalysis(int intClientID)
        {
            int intJournalID = 0;

            SqlConnection conn = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand();
            SqlDataReader sdr = null;

            cmd.Connection = conn;
            if (conn.State == ConnectionState.Closed)
                conn.Open();

            // This is the same row set that OldClearDiscountJournal selects for the client.
            string strSQL = "Select * from Journal where TranType='Receipt' and TranSubType='Master Control' and ClientID=" + intClientID + " and DiscAmount<>0";
            cmd.CommandText = strSQL;
            // The reader holds conn open while the loop runs, so the inserts and deletes use conn1
            // and the helpers' own connections.
            sdr = cmd.ExecuteReader();

            while (sdr.Read())
            {
                SqlConnection conn1 = new SqlConnection(Connection.ConnectionString);
                SqlCommand cmd1 = new SqlCommand();
                intJournalID = SetIntegerValue(sdr["ID"].ToString().Trim());
                DataTable dtblReceipt = new DataTable();
                dtblReceipt = FetchReceiptData(intJournalID);

                foreach (DataRow DR in dtblReceipt.Rows)
                {
                    if (!(conn1.State == ConnectionState.Closed))
                    {
                        conn1.Close();
                    }

                    conn1.Open();
                    cmd1.Connection = conn1;

                    int_CostCentreID = 0;
                    int_TranID = 0;
                    int_CID = 0;
                    int_JID = 0;
                    str_DocNo = "";
                    str_RefNo = "";
                    str_PayType = "";
                    dt_DocDate = Convert.ToDateTime(null);
                    dt_TranDate = Convert.ToDateTime(null);
                    int_PeriodNo = 0;
                    dbl_HeaderTotal = 0;
                    str_HeaderNarration = "";
                    int_AnalysisID = 0;
                    int_DiscountID = 0;
                    dbl_DiscAmount = 0;
                    dbl_DAmt = 0;
                    str_YearFlag = "";

                    int_CostCentreID = SetIntegerValue(DR["CostCentreID"].ToString());
                    int_TranID = SetIntegerValue(DR["TranID"].ToString());
                    int_CID = SetIntegerValue(DR["ClientID"].ToString());
                    int_JID = SetIntegerValue(DR["JobID"].ToString());
                    str_DocNo = DR["DocNo"].ToString().Trim();
                    str_RefNo = DR["RefNo"].ToString().Trim();
                    try
                    {
                        str_PayType = DR["PayType"].ToString().Trim();
                    }
                    catch
                    {
                        str_PayType = "";
                    }
                    if (DR["DocDate"].ToString() != "")
                        dt_DocDate = Convert.ToDateTime(DR["DocDate"].ToString());
                    dt_TranDate = Convert.ToDateTime(DR["TRANDATE"].ToString());
                    int_PeriodNo = SetIntegerValue(DR["PeriodNo"].ToString());
                    dbl_HeaderTotal = SetDoubleValue(DR["HeaderTotal"].ToString().Trim());
                    str_HeaderNarration = DR["HeaderNarration"].ToString().Trim();
                    int_AnalysisID = SetIntegerValue(DR["AnalysisID"].ToString());
                    int_DiscountID = DiscountID;
                    // Here the discount is the DiscAmount of the fetched receipt row, so no
                    // scratch table is needed.
                    dbl_DAmt = SetDoubleValue(DR["DiscAmount"].ToString().Trim());
                    str_YearFlag = DR["YearFlag"].ToString().Trim();

                    DeleteDiscountJournal(int_CID, int_TranID);
                    InsertDiscJournal(cmd1);
                    InsertContraDiscJournal(cmd1);
                    // cmd1 is cancelled and disposed after each row. The next iteration assigns
                    // its Connection again to the reopened conn1 before it is used.
                    cmd1.Cancel();
                    cmd1.Dispose();
                }
                conn1.Close();
                conn1.Dispose();
            }
            sdr.Close();
            cmd.Dispose();
            conn.Close();
            conn.Dispose();
        }

        /// <summary>
        /// Sums every nonzero receipt Discount line in strTable for the ID. For example, lines of
        /// 10.00 and 5.50 give 15.50. With no matching lines it returns 0.
        /// </summary>
        private double DiscountAmount(string strTable, int intID)
        {
            double dblDiscount = 0;

            SqlConnection conn = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand();
            SqlDataReader sdr = null;

            cmd.Connection = conn;
            if (conn.State == ConnectionState.Closed)
                conn.Open();

            // strTable is placed into the SQL as written, so it must name an existing table with
            // Discount, TranType and ID columns.
            string strSQL = "Select Discount from " + strTable + " where TranType ='Receipt' and Discount<>0 and ID=" + intID.ToString();
            cmd.CommandText = strSQL;
            sdr = cmd.ExecuteReader();

            while (sdr.Read())
            {
                dblDiscount = dblDiscount + SetDoubleValue(sdr["Discount"].ToString().Trim());
            }

            sdr.Close();
            cmd.Dispose();
            conn.Close();
            conn.Dispose();
			
			return dblDiscount;
        }

        /// <summary>
        /// Deletes the receipt analysis rows for the client and transaction whose nominal or
        /// analysis account is DiscountID. Its filter matches GetDeletableRecord.
        /// </summary>
        private void DeleteDiscountJournal(int intClientID, int intTranID)
        {
            // A separate connection with no transaction is used, so the delete commits as soon as
            // it runs, whatever happens on Connection or SaveTran.
            SqlConnection conn = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand();

            cmd.Connection = conn;
            if (conn.State == ConnectionState.Closed)
                conn.Open();

            string strSQL = "Delete from Journal where TranID=@TranID and TranType='Receipt' and TranSubType='Analysis' and ClientID=@ClientID and (NominalID=@NominalID or AnalysisID=@AnalysisID)";
            cmd.CommandText = strSQL;

            cmd.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
            cmd.Parameters["@TRANID"].Value = intTranID;
            cmd.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
            cmd.Parameters["@CLIENTID"].Value = intClientID;
            cmd.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
            cmd.Parameters["@NominalID"].Value = DiscountID;
            cmd.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
            cmd.Parameters["@AnalysisID"].Value = DiscountID;

            // Deleting when no rows match is not an error, so callers may run this
            // unconditionally, as both clear methods do.
            cmd.ExecuteNonQuery();

            cmd.Dispose();
            conn.Close();
            conn.Dispose();

        }
    }
}

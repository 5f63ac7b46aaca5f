/*
 * Records an allocation of a purchase journal against a target Journal row (InvoiceID), running
 * every statement through sqlComm inside either the caller's transaction (boolInTran set) or one
 * it opens and commits itself. It reads the UseCostCentre setting, the target row and the journal
 * row (JournalID). With cost centres on, it moves the allocated amount out of the suspense cost
 * centre into the target's cost centres as new VAT, Analysis and Control rows, then shrinks or
 * deletes the suspense rows. It then inserts or increments the Allocation row and raises
 * AllocAmount on the rows involved, returning false with strErrMsg set on any exception.
 */
using System;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class PurchaseAllocation
	{     

        /// <summary>
        /// Returns true once every statement has run and, when the method owns the transaction,
        /// after it has been committed; returns false after any exception, with its own transaction
        /// rolled back. When boolInTran is true the caller must already have opened sqlConn and
        /// bound sqlComm to its transaction, because the method then uses sqlComm as it finds it
        /// and neither commits nor rolls back. The class fields sqlConn, sqlTran, sqlComm,
        /// boolInTran and intUserID must be set before the call; Round is a member of this class
        /// and is always passed 2 here.
        /// </summary>
        public bool InsertAllocationForJournal(int InvoiceID, int JournalID, int SuspenseCostCentreID,
            int VATControlID, double AllocAmount, double DiscountAmount)
        {
            string sql;
            string strUsesCC = "";
            bool boolAllocExist = false;
            // dblJournalAmt is the gross share written for the current cost centre on each loop
            // pass, while dblAllocAmt starts as the capped total and is reduced by each share so
            // the last row can take the remainder.
            double dblJournalAmt = 0, dblAllocAmt = 0;
            double dblJournalDiscAmt = 0, dblDiscountAmt = 0;
            // dblNewVATAmt is the VAT part of the current share, and dblRemainingDisc holds the
            // discount not yet given out, which the last cost-centre row receives.
            double dblNewVATAmt = 0, dblRemainingDisc = 0;
            // intCCRec holds the count of existing Control rows for the current cost centre and
            // decides between updating that row and inserting a new one.
            int intCCRec = 0;
            int intLoopCnt = 0;
            bool boolPayment = false;
            string strTranType = "";
            int intTranID = 0;
            double dblGrossAmount = 0;
            // Convert.ToDateTime(null) yields DateTime.MinValue, so dteTranDate keeps that value,
            // and is written as DocTranDate of a new Allocation row, if no target row is found.
            DateTime dteTranDate = Convert.ToDateTime(null);
            string strDocNo = "", strRefNo = "", strPurpose = "";
            // dteDocDate likewise stays DateTime.MinValue if the journal row is missing; it
            // becomes DocDate and TranDate of every inserted row and the Allocation row's
            // AdjTranDate.
            DateTime dteDocDate = Convert.ToDateTime(null);
            int intCashTranID = 0, intPeriodNo = 0, intNominalID = 0, intAnalysisID = 0;
            int intSupplierID = 0, intCostCentreID = 0, intVATID = 0, intNCC = 0;
            string strVATCode = "", strNarration = "";
            double dblVATRate = 0;
            // GrossAmount of the suspense Analysis row, that is the most that can be moved to the
            // real cost centres; it also decides whether the suspense rows are reduced or deleted.
            double dblGrossTotAmount = 0;
            // dblAllocTotAmt is the fixed numerator for every non-last share, unlike dblAllocAmt
            // which shrinks as shares are taken; keeping both lets the last row absorb rounding
            // without changing the other rows' proportions.
            double dblAllocTotAmt = 0;
            // Declared outside the try so the catch block can close the reader and dispose the
            // table if a statement fails partway through.
            SqlDataReader dtrSource = null;
            DataTable dtbJournal = null;
            // The wait cursor is set back to Cursors.Default on both the success and the failure
            // path.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Check for existing transaction.
                // If no existing one create a new transaction.
                if (!boolInTran)
                {
                    // Open throws on a connection that is already open, so an open connection is
                    // closed first to get a fresh one for the new transaction.
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    // From here on every statement must go through sqlComm so it runs inside
                    // sqlTran; SqlClient rejects a command that lacks the transaction while the
                    // connection has a pending local transaction.
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }
                // Get system setting inforamtion.
                sql = "SELECT UseCostCentre FROM Settings ";
                // Parameters are cleared before each statement because sqlComm is shared by all of
                // them; parameters left from the previous statement would otherwise be sent again.
                sqlComm.CommandText = sql;
                sqlComm.Parameters.Clear();
                dtrSource = sqlComm.ExecuteReader();
                // Only the first Settings row is read; if the table is empty strUsesCC stays empty
                // and the method takes the non-cost-centre branch near the end.
                if (dtrSource.Read())
                    strUsesCC = Convert.ToString(dtrSource["UseCostCentre"]);
                // Each reader is closed before sqlComm runs again, since by default a connection
                // allows only one open reader at a time.
                dtrSource.Close();
                // Get journal transaction id.
                sql = "SELECT TranID, TranType, TranDate, DiscAmount, GrossAmount FROM Journal ";
                sql += "WHERE ID = @ID ";
                sqlComm.CommandText = sql;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter(
                    "@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = InvoiceID;
                dtrSource = sqlComm.ExecuteReader();
                // If no row matches, intTranID stays 0, strTranType stays empty and dblGrossAmount
                // stays 0; if several were returned the last one read would win.
                while (dtrSource.Read())
                {
                    intTranID = Convert.ToInt32(dtrSource["TranID"]);
                    strTranType = Convert.ToString(dtrSource["TranType"]);
                    // The comparison is exact and case-sensitive; only the TranType "Payment"
                    // makes the AllocAmount and DiscAmount increments on the target rows negative
                    // further down.
                    if (strTranType == "Payment")
                        boolPayment = true;
                    dteTranDate = Convert.ToDateTime(dtrSource["TranDate"]);
                    dblDiscountAmt = Convert.ToDouble(dtrSource["DiscAmount"]);
                    dblGrossAmount = Convert.ToDouble(dtrSource["GrossAmount"]);
                }
                dtrSource.Close();
                // Get drilldown for current journal ID.
                sql = "SELECT ID, TranID, TranDate, DocNo, RefNo, PeriodNo, ";
                sql += "NominalID, AnalysisID, SupplierID, Purpose FROM Journal ";
                sql += "WHERE ID = @ID ";
                sqlComm.CommandText = sql;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter(
                    "@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = JournalID;
                dtrSource = sqlComm.ExecuteReader();
                if (dtrSource.Read())
                {
                    intCashTranID = Convert.ToInt32(dtrSource["TranID"]);
                    dteDocDate = Convert.ToDateTime(dtrSource["TranDate"]);
                    strDocNo = Convert.ToString(dtrSource["DocNo"]);
                    strRefNo = Convert.ToString(dtrSource["RefNo"]);
                    intPeriodNo = Convert.ToInt32(dtrSource["PeriodNo"]);
                    // intNominalID is the journal row's nominal; it becomes AnalysisID on the new
                    // VAT and Analysis rows and NominalID on a new Control row.
                    intNominalID = Convert.ToInt32(dtrSource["NominalID"]);
                    intSupplierID = Convert.ToInt32(dtrSource["SupplierID"]);
                    strPurpose = Convert.ToString(dtrSource["Purpose"]);
                }
                dtrSource.Close();
                // Exact match on "Yes"; any other value, including an empty or missing setting,
                // skips the cost-centre split and uses the simpler TranID-based updates in the
                // else branch.
                if (strUsesCC == "Yes")
                {
                    // Reads the purchase journal's Analysis row that still sits in the suspense
                    // cost centre. Only the first matching row is used: its GrossAmount is what
                    // suspense still holds, and its VAT details, NominalID (kept as intAnalysisID)
                    // and Narration are copied onto the rows created for each target cost centre.
                    sql = "SELECT ID, GrossAmount, VATID, VATCode, VATRate, NominalID, Narration ";
                    sql += "FROM JOURNAL WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                    sql += "AND TranSubType = 'Analysis' AND CostCentreID = @CostCentreID ";
                    sqlComm.CommandText = sql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = intCashTranID;
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@CostCentreID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                    dtrSource = sqlComm.ExecuteReader();
                    // Zero means no suspense Analysis row was found, in which case nothing is
                    // moved between cost centres and dtbJournal stays empty for the later
                    // AllocAmount loop.
                    dblGrossTotAmount = 0;
                    if (dtrSource.Read())
                    {
                        intVATID = Convert.ToInt32(dtrSource["VATID"]);
                        strVATCode = Convert.ToString(dtrSource["VATCode"]);
                        dblVATRate = Convert.ToDouble(dtrSource["VATRate"]);
                        intAnalysisID = Convert.ToInt32(dtrSource["NominalID"]);
                        strNarration = Convert.ToString(dtrSource["Narration"]);
                        dblGrossTotAmount = Convert.ToDouble(dtrSource["GrossAmount"]);
                    }
                    dtrSource.Close();
                    // dtbJournal holds the target's Control rows and is used twice: to split the
                    // allocation across cost centres and later to raise each of those rows'
                    // AllocAmount. It is created even when it stays empty so the later foreach and
                    // Dispose have a table to work on.
                    dtbJournal = new DataTable();
                    dtbJournal.Columns.Add("ID", Type.GetType("System.Int32"));
                    dtbJournal.Columns.Add("TranID", Type.GetType("System.Int32"));
                    // CostCentreID is a string column, so the int read from the reader is stored
                    // as text and turned back into an int with Convert.ToInt32 when the rows are
                    // walked; Amount is decimal and is read back as double.
                    dtbJournal.Columns.Add("CostCentreID", Type.GetType("System.String"));
                    dtbJournal.Columns.Add("Amount", Type.GetType("System.Decimal"));
                    if (dblGrossTotAmount > 0)
                    {
                        // Get all cost centre from the same invoice (Control).
                        sql = "SELECT ID, TranID, CostCentreID, GrossAmount FROM Journal ";
                        sql += "WHERE TranID = @TranID AND TranType = @TranType ";
                        sql += "AND TranSubType = 'Control' ";
                        sqlComm.CommandText = sql;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@TranID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@TranID"].Value = intTranID;
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@TranType", System.Data.SqlDbType.VarChar));
                        sqlComm.Parameters["@TranType"].Value = strTranType;
                        dtrSource = sqlComm.ExecuteReader();
                        while (dtrSource.Read())
                        {
                            dtbJournal.Rows.Add(new object[] {
                                Convert.ToInt32(dtrSource["ID"]),
                                Convert.ToInt32(dtrSource["TranID"]),
                                Convert.ToInt32(dtrSource["CostCentreID"]),
                                Convert.ToDouble(dtrSource["GrossAmount"])});
                        }
                        dtrSource.Close();
                        intLoopCnt = 0;
                        // The amount moved out of suspense is capped at what suspense still holds.
                        // DiscountAmount only feeds the last row's share when the allocation fits
                        // within that cap. Otherwise dblRemainingDisc starts at 0.
                        if (AllocAmount <= dblGrossTotAmount)
                        {
                            dblAllocAmt = AllocAmount;
                            dblRemainingDisc = DiscountAmount;
                            dblAllocTotAmt = AllocAmount;
                        }
                        else
                        {
                            // Example: suspense holds 800 and AllocAmount is 900, so only 800 is
                            // split across the cost centres, while the Allocation row and the
                            // AllocAmount updates further down still use the full 900.
                            dblAllocAmt = dblGrossTotAmount;
                            dblAllocTotAmt = dblGrossTotAmount;
                        }
                        // Rows are walked in the order the reader returned them; that order
                        // decides which row counts as last and therefore which one absorbs the
                        // rounding remainder and the remaining discount.
                        foreach (DataRow dRow in dtbJournal.Rows)
                        {
                            intLoopCnt++;
                            intCostCentreID = Convert.ToInt32(dRow["CostCentreID"]);
                            // The last row takes whatever is left of dblAllocAmt instead of its
                            // own rounded share, so the amounts written add up to the capped
                            // allocation exactly. Example: three Control rows of 100 in a gross of
                            // 300 with 100 allocated give 33.33, 33.33, then 100 - 66.66 = 33.34.
                            if (intLoopCnt == dtbJournal.Rows.Count)
                            {
                                dblJournalAmt = dblAllocAmt;
                                // VAT is taken out of a VAT-inclusive amount with a percentage
                                // rate: a share of 120 at a rate of 20 gives 120 * 20 / 120 = 20
                                // VAT and 100 net. A rate of 0 gives no VAT.
                                dblNewVATAmt = Round(((dblJournalAmt * dblVATRate) / (100 + dblVATRate)), 2);
                                dblJournalDiscAmt = dblRemainingDisc;
                                dblRemainingDisc = 0;
                            }
                            else
                            {
                                // Each other row's share is its Control amount over the target's
                                // GrossAmount, times the capped total, passed to Round with 2.
                                // Example: rows of 600 and 400 in a gross of 1000 with 500
                                // allocated give 300 here, leaving 200 for the last row.
                                dblJournalAmt = Round(
                                Convert.ToDouble(dRow["Amount"]) * dblAllocTotAmt / dblGrossAmount, 2);
                                dblNewVATAmt = Round(((dblJournalAmt * dblVATRate) / (100 + dblVATRate)), 2);
                                // Subtracting each share here is what leaves the correct remainder
                                // for the last row, so this must happen before the next pass reads
                                // dblAllocAmt.
                                dblAllocAmt = dblAllocAmt - dblJournalAmt;
                                // Discount shares use the same weights over the full
                                // DiscountAmount; subtracting each from dblRemainingDisc leaves
                                // the last row whatever discount is still unassigned.
                                dblJournalDiscAmt = Round(Convert.ToDouble(dRow["Amount"]) * DiscountAmount/ dblGrossAmount, 2);
                                dblRemainingDisc = dblRemainingDisc - dblJournalDiscAmt;
                            }
                            // Rows already in the suspense cost centre are skipped, so only other
                            // cost centres receive new rows and only their shares are taken out of
                            // suspense.
                            if (SuspenseCostCentreID != intCostCentreID)
                            {
                                sql = "";
                                // First insert: a VAT row for the target cost centre posted to
                                // VATControlID, crediting the VAT part. The trailing SELECT
                                // @@IDENTITY returns the new row's ID in the same batch, read
                                // below as intNCC.
                                sql += "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                                sql += "TranType, TranSubType, Purpose, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                                sql += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                                sql += "VATRefID, VATCode, VATRate, Narration, CreatedBy, ";
                                sql += "CreatedOn) ";
                                sql += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                                sql += "@TranType, @TranSubType, @Purpose, @SupplierID, @NominalID, @AnalysisID, @CostCentreID,";
                                sql += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                                sql += "@VATRefID, @VATCode, @VATRate, @Narration, @CreatedBy, ";
                                sql += "@CreatedOn) ";
                                sql += "SELECT @@IDENTITY AS ID";
                                sqlComm.CommandText = sql;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@Purpose", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                                // All new rows carry intCashTranID, so they join the purchase
                                // journal's own set of rows rather than the target's.
                                sqlComm.Parameters["@TranID"].Value = intCashTranID;
                                sqlComm.Parameters["@DocNo"].Value = strDocNo;
                                sqlComm.Parameters["@DocDate"].Value = dteDocDate;
                                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                                sqlComm.Parameters["@TranDate"].Value = dteDocDate;
                                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;
                                sqlComm.Parameters["@TranType"].Value = "Purchase Journal";
                                sqlComm.Parameters["@TranSubType"].Value = "VAT";
                                sqlComm.Parameters["@Purpose"].Value = strPurpose;
                                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                                // On the VAT row the VAT control account is the nominal, and the
                                // journal row's NominalID is stored as the analysis.
                                sqlComm.Parameters["@NominalID"].Value = VATControlID;
                                sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
                                sqlComm.Parameters["@CostCentreID"].Value = intCostCentreID;
                                sqlComm.Parameters["@Debit"].Value = 0;
                                // With a share of 300 at a rate of 20, this row gets Credit 50,
                                // VATAmount 50, NetAmount 250 and GrossAmount 300.
                                sqlComm.Parameters["@Credit"].Value = dblNewVATAmt;
                                sqlComm.Parameters["@NetAmount"].Value = dblJournalAmt - dblNewVATAmt;
                                sqlComm.Parameters["@VATAmount"].Value = dblNewVATAmt;
                                sqlComm.Parameters["@GrossAmount"].Value = dblJournalAmt;
                                sqlComm.Parameters["@VATID"].Value = intVATID;
                                sqlComm.Parameters["@VATRefID"].Value = 0;
                                sqlComm.Parameters["@VATCode"].Value = strVATCode;
                                sqlComm.Parameters["@VATRate"].Value = dblVATRate;
                                sqlComm.Parameters["@Narration"].Value = strNarration;
                                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                                dtrSource = sqlComm.ExecuteReader();
                                if (dtrSource.Read())
                                    intNCC = Convert.ToInt32(dtrSource["ID"]);
                                dtrSource.Close();
                                sql = "";
                                // Second insert: the Analysis row for the target cost centre,
                                // crediting the net part to the nominal taken from the suspense
                                // Analysis row; VATRefID links it to the VAT row just created
                                // through intNCC.
                                sql += "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                                sql += "TranType, TranSubType, Purpose, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                                sql += "Debit, Credit, NetAmount, VATAmount, GrossAmount,VATID, ";
                                sql += "VATRefID, VATCode, VATRate, Narration, CreatedBy, ";
                                sql += "CreatedOn) ";
                                sql += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                                sql += "@TranType, @TranSubType, @Purpose, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                                sql += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                                sql += "@VATRefID, @VATCode, @VATRate, @Narration, @CreatedBy, ";
                                sql += "@CreatedOn) ";
                                sqlComm.CommandText = sql;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@Purpose", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                                sqlComm.Parameters["@TranID"].Value = intCashTranID;
                                sqlComm.Parameters["@DocNo"].Value = strDocNo;
                                sqlComm.Parameters["@DocDate"].Value = dteDocDate;
                                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                                sqlComm.Parameters["@TranDate"].Value = dteDocDate;
                                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;
                                sqlComm.Parameters["@TranType"].Value = "Purchase Journal";
                                sqlComm.Parameters["@TranSubType"].Value = "Analysis";
                                sqlComm.Parameters["@Purpose"].Value = strPurpose;
                                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                                // NominalID is the suspense row's nominal and AnalysisID again
                                // holds the journal row's NominalID, as on the VAT row.
                                sqlComm.Parameters["@NominalID"].Value = intAnalysisID;
                                sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
                                sqlComm.Parameters["@CostCentreID"].Value = intCostCentreID;
                                sqlComm.Parameters["@Debit"].Value = 0;
                                // With the 300 share at 20, Credit and NetAmount are 250, so this
                                // credit and the VAT row's 50 together balance the 300 debit on
                                // the Control row.
                                sqlComm.Parameters["@Credit"].Value = dblJournalAmt - dblNewVATAmt;
                                sqlComm.Parameters["@NetAmount"].Value = dblJournalAmt - dblNewVATAmt;
                                sqlComm.Parameters["@VATAmount"].Value = dblNewVATAmt;
                                sqlComm.Parameters["@GrossAmount"].Value = dblJournalAmt;
                                sqlComm.Parameters["@VATID"].Value = intVATID;
                                sqlComm.Parameters["@VATRefID"].Value = intNCC;
                                sqlComm.Parameters["@VATCode"].Value = strVATCode;
                                sqlComm.Parameters["@VATRate"].Value = dblVATRate;
                                sqlComm.Parameters["@Narration"].Value = strNarration;
                                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                                sqlComm.ExecuteNonQuery();
                                // Third step: each cost centre keeps one Control row per purchase
                                // journal, so first count whether one already exists for this cost
                                // centre before adding the debit.
                                sql = "SELECT Count(ID) TotRec FROM Journal ";
                                sql += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                                sql += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                                sqlComm.CommandText = sql;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter(
                                    "@TranID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter(
                                    "@CostCentreID", System.Data.SqlDbType.Int));
                                sqlComm.Parameters["@TranID"].Value = intCashTranID;
                                sqlComm.Parameters["@CostCentreID"].Value = intCostCentreID;
                                dtrSource = sqlComm.ExecuteReader();
                                if (dtrSource.Read())
                                    intCCRec = Convert.ToInt32(dtrSource["TotRec"]);
                                dtrSource.Close();
                                // An existing Control row is incremented: Debit, NetAmount,
                                // VATAmount, GrossAmount and AllocAmount all rise by this share,
                                // so repeated allocations to the same cost centre accumulate on
                                // one row.
                                if (intCCRec > 0)
                                {
                                    sql = "";
                                    sql += "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
                                    sql += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
                                    sql += "GrossAmount = GrossAmount + @GrossAmount, AllocAmount = AllocAmount + @AllocAmount ";
                                    sql += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                                    sql += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                                    sqlComm.CommandText = sql;
                                    sqlComm.Parameters.Clear();
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@TranID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@CostCentreID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@Debit", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@Credit", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@NetAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@VATAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@GrossAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                    "@AllocAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters["@TranID"].Value = intCashTranID;
                                    sqlComm.Parameters["@CostCentreID"].Value = intCostCentreID;
                                    sqlComm.Parameters["@Debit"].Value = dblJournalAmt;
                                    sqlComm.Parameters["@Credit"].Value = 0;
                                    sqlComm.Parameters["@NetAmount"].Value = dblJournalAmt - dblNewVATAmt;
                                    sqlComm.Parameters["@VATAmount"].Value = dblNewVATAmt;
                                    sqlComm.Parameters["@GrossAmount"].Value = dblJournalAmt;
                                    sqlComm.Parameters["@AllocAmount"].Value = dblJournalAmt;
                                    sqlComm.ExecuteNonQuery();
                                }
                                else
                                {
                                    // A new Control row debits the full share and is marked as
                                    // already allocated through AllocAmount; here NominalID is the
                                    // journal row's nominal and AnalysisID the suspense analysis
                                    // nominal, with an empty narration.
                                    sql = "";
                                    sql += "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                                    sql += "TranType, TranSubType,Purpose, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                                    sql += "Debit, Credit, NetAmount, VATAmount, GrossAmount, AllocAmount, VATID, ";
                                    sql += "VATRefID, VATCode, VATRate, Narration, CreatedBy, ";
                                    sql += "CreatedOn) ";
                                    sql += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                                    sql += "@TranType, @TranSubType,@Purpose, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                                    sql += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @AllocAmount, @VATID, ";
                                    sql += "@VATRefID, @VATCode, @VATRate, @Narration, @CreatedBy, ";
                                    sql += "@CreatedOn) ";
                                    sqlComm.CommandText = sql;
                                    sqlComm.Parameters.Clear();
                                    sqlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                                    sqlComm.Parameters.Add(new SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
                                    sqlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                                    sqlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                                    sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                                    sqlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                                    sqlComm.Parameters.Add(new SqlParameter("@Purpose", System.Data.SqlDbType.VarChar));
                                    sqlComm.Parameters.Add(new SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter("@Credit", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                                    sqlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                                    sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                                    sqlComm.Parameters["@TranID"].Value = intCashTranID;
                                    sqlComm.Parameters["@DocNo"].Value = strDocNo;
                                    sqlComm.Parameters["@DocDate"].Value = dteDocDate;
                                    sqlComm.Parameters["@RefNo"].Value = strRefNo;
                                    sqlComm.Parameters["@TranDate"].Value = dteDocDate;
                                    sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;
                                    sqlComm.Parameters["@TranType"].Value = "Purchase Journal";
                                    sqlComm.Parameters["@TranSubType"].Value = "Control";
                                    sqlComm.Parameters["@Purpose"].Value = strPurpose;
                                    sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                                    sqlComm.Parameters["@NominalID"].Value = intNominalID;
                                    sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
                                    sqlComm.Parameters["@CostCentreID"].Value = intCostCentreID;
                                    sqlComm.Parameters["@Debit"].Value = dblJournalAmt;
                                    sqlComm.Parameters["@Credit"].Value = 0;
                                    sqlComm.Parameters["@NetAmount"].Value = dblJournalAmt - dblNewVATAmt;
                                    sqlComm.Parameters["@VATAmount"].Value = dblNewVATAmt;
                                    sqlComm.Parameters["@GrossAmount"].Value = dblJournalAmt;
                                    sqlComm.Parameters["@AllocAmount"].Value = dblJournalAmt;
                                    sqlComm.Parameters["@VATID"].Value = intVATID;
                                    sqlComm.Parameters["@VATRefID"].Value = 0;
                                    sqlComm.Parameters["@VATCode"].Value = strVATCode;
                                    sqlComm.Parameters["@VATRate"].Value = dblVATRate;
                                    sqlComm.Parameters["@Narration"].Value = "";
                                    sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                                    sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                                    sqlComm.ExecuteNonQuery();
                                }
                                // Fourth step: take this share out of the suspense cost centre.
                                // Only when the allocation is strictly below what suspense holds
                                // are its Control, VAT and Analysis rows reduced; otherwise they
                                // are deleted. Example: suspense 800 and allocation 500 leave 300
                                // on the suspense rows once every share has been subtracted.
                                if (AllocAmount < dblGrossTotAmount)
                                {
                                    // The suspense Control row carries a debit, so its Debit
                                    // falls; the VAT and Analysis rows below carry credits and
                                    // have Credit lowered instead, each by the part the new row of
                                    // the same kind received.
                                    sql = "UPDATE Journal SET NetAmount = NetAmount - @NetAmount, ";
                                    sql += "VATAmount = VATAmount - @VATAmount, GrossAmount = GrossAmount - @GrossAmount, ";
                                    sql += "Debit = Debit - @Debit ";
                                    sql += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                                    sql += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                                    sqlComm.CommandText = sql;
                                    sqlComm.Parameters.Clear();
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@NetAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@VATAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@GrossAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@Debit", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@TranID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@CostCentreID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters["@NetAmount"].Value = dblJournalAmt - dblNewVATAmt;
                                    sqlComm.Parameters["@VATAmount"].Value = dblNewVATAmt;
                                    sqlComm.Parameters["@GrossAmount"].Value = dblJournalAmt;
                                    sqlComm.Parameters["@Debit"].Value = dblJournalAmt;
                                    sqlComm.Parameters["@TranID"].Value = intCashTranID;
                                    sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                    sqlComm.ExecuteNonQuery();
                                    // The suspense VAT row loses the VAT part from its net, VAT,
                                    // gross and Credit, mirroring the new VAT row's amounts.
                                    sql = "UPDATE Journal SET NetAmount = NetAmount - @NetAmount, ";
                                    sql += "VATAmount = VATAmount - @VATAmount, GrossAmount = GrossAmount - @GrossAmount, ";
                                    sql += "Credit = Credit - @Credit ";
                                    sql += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                                    sql += "AND TranSubType = 'VAT' AND CostCentreID = @CostCentreID ";
                                    sqlComm.CommandText = sql;
                                    sqlComm.Parameters.Clear();
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@NetAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@VATAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@GrossAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@Credit", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@TranID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@CostCentreID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters["@NetAmount"].Value = dblJournalAmt - dblNewVATAmt;
                                    sqlComm.Parameters["@VATAmount"].Value = dblNewVATAmt;
                                    sqlComm.Parameters["@GrossAmount"].Value = dblJournalAmt;
                                    sqlComm.Parameters["@Credit"].Value = dblNewVATAmt;
                                    sqlComm.Parameters["@TranID"].Value = intCashTranID;
                                    sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                    sqlComm.ExecuteNonQuery();
                                    // The suspense Analysis row loses the net part from its Credit
                                    // and the matching net, VAT and gross amounts, mirroring the
                                    // new Analysis row.
                                    sql = "UPDATE Journal SET NetAmount = NetAmount - @NetAmount, ";
                                    sql += "VATAmount = VATAmount - @VATAmount, GrossAmount = GrossAmount - @GrossAmount, ";
                                    sql += "Credit = Credit - @Credit ";
                                    sql += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                                    sql += "AND TranSubType = 'Analysis' AND CostCentreID = @CostCentreID ";
                                    sqlComm.CommandText = sql;
                                    sqlComm.Parameters.Clear();
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@NetAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@VATAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@GrossAmount", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@Credit", System.Data.SqlDbType.Float));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@TranID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@CostCentreID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters["@NetAmount"].Value = dblJournalAmt - dblNewVATAmt;
                                    sqlComm.Parameters["@VATAmount"].Value = dblNewVATAmt;
                                    sqlComm.Parameters["@GrossAmount"].Value = dblJournalAmt;
                                    sqlComm.Parameters["@Credit"].Value = dblJournalAmt - dblNewVATAmt;
                                    sqlComm.Parameters["@TranID"].Value = intCashTranID;
                                    sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                    sqlComm.ExecuteNonQuery();
                                }
                                else
                                {
                                    // Allocating all of what suspense holds, or more, removes
                                    // every suspense Control, Analysis and VAT row of the journal.
                                    // The statement runs on each pass; after the first one it
                                    // simply matches no rows.
                                    sql = "DELETE FROM JOURNAL WHERE ";
                                    sql += "TranID = @TranID AND TranType = 'Purchase Journal' ";
                                    sql += "AND TranSubType IN ('Control', 'Analysis', 'VAT') ";
                                    sql += "AND CostCentreID = @CostCentreID ";
                                    sqlComm.CommandText = sql;
                                    sqlComm.Parameters.Clear();
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@TranID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters.Add(new SqlParameter(
                                        "@CostCentreID", System.Data.SqlDbType.Int));
                                    sqlComm.Parameters["@TranID"].Value = intCashTranID;
                                    sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                    sqlComm.ExecuteNonQuery();
                                }
                            }
                        }
                        // After the split, every Analysis row of the purchase journal is read
                        // again: VAT id, code, rate and nominal are kept only when exactly one
                        // Analysis row exists, and end as 0 or empty when there are none or
                        // several.
                        sql = "SELECT VATID, VATCode, VATRate, NominalID FROM JOURNAL ";
                        sql += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                        sql += "AND TranSubType = 'Analysis' ";
                        sqlComm.CommandText = sql;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@TranID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@TranID"].Value = intCashTranID;
                        dtrSource = sqlComm.ExecuteReader();
                        intLoopCnt = 0;
                        intVATID = 0;
                        strVATCode = "";
                        dblVATRate = 0;
                        intNominalID = 0;
                        while (dtrSource.Read())
                        {
                            intLoopCnt++;
                            intVATID = Convert.ToInt32(dtrSource["VATID"]);
                            strVATCode = Convert.ToString(dtrSource["VATCode"]);
                            dblVATRate = Convert.ToDouble(dtrSource["VATRate"]);
                            intNominalID = Convert.ToInt32(dtrSource["NominalID"]);
                            // A second row, even one with identical values, clears what the first
                            // row set and stops the reading.
                            if (intLoopCnt > 1)
                            {
                                intVATID = 0;
                                strVATCode = "";
                                dblVATRate = 0;
                                intNominalID = 0;
                                break;
                            }
                        }
                        // The reader is closed whether the loop ended normally or through break,
                        // before sqlComm is used again.
                        dtrSource.Close();
                        // Writes the chosen values onto the journal's Master Control and Control
                        // rows, including any Control rows inserted above, so these header rows
                        // show VAT and analysis only when one Analysis row remains.
                        sql = "UPDATE JOURNAL SET VATID = @VATID, VATCode = @VATCode, ";
                        sql += "VATRate = @VATRate, AnalysisID = @AnalysisID ";
                        sql += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                        sql += "AND TranSubType IN ('Master Control', 'Control') ";
                        sqlComm.CommandText = sql;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@VATID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@VATCode", System.Data.SqlDbType.Text));
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@VATRate", System.Data.SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@AnalysisID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@TranID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@VATID"].Value = intVATID;
                        sqlComm.Parameters["@VATCode"].Value = strVATCode;
                        sqlComm.Parameters["@VATRate"].Value = dblVATRate;
                        sqlComm.Parameters["@TranID"].Value = intCashTranID;
                        sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
                        sqlComm.ExecuteNonQuery();
                    }
                }
                // Looks for an Allocation row already linking this target (DocID) to this journal
                // (AdjID); a match turns this step into an increment instead of an insert.
                sql = "SELECT * FROM Allocation WHERE DocID = @DocID ";
                sql += "AND AdjID = @AdjID AND AdjTranType = 'Purchase Journal'";
                sqlComm.CommandText = sql;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter(
                    "@DocID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter(
                    "@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@DocID"].Value = InvoiceID;
                sqlComm.Parameters["@AdjID"].Value = JournalID;
                dtrSource = sqlComm.ExecuteReader();
                if (dtrSource.Read())
                {
                    boolAllocExist = true;
                }
                dtrSource.Close();
                // If the first record on new allocation symbol.
                if (!boolAllocExist)
                {
                    // Amount is AllocAmount as passed, not the capped amount split across cost
                    // centres, and DocTranType is the target's TranType read at the start.
                    sql = "INSERT INTO Allocation (DocID, DocTranType, DocTranDate, AdjID, ";
                    sql += "AdjTranType, AdjTranDate, Amount, CreatedBy, CreatedOn) ";
                    sql += "VALUES (@DocID, @DocTranType, @DocTranDate, @AdjID, ";
                    sql += "@AdjTranType, @AdjTranDate, @Amount, @CreatedBy, @CreatedOn) ";
                    sqlComm.CommandText = sql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@DocID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@DocTranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@DocTranDate", System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@AdjID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@AdjTranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@AdjTranDate", System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@Amount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@CreatedBy", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@CreatedOn", System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters["@DocID"].Value = InvoiceID;
                    sqlComm.Parameters["@DocTranType"].Value = strTranType;
                    // DocTranDate comes from the target row and AdjTranDate from the journal row.
                    sqlComm.Parameters["@DocTranDate"].Value = dteTranDate;
                    sqlComm.Parameters["@AdjID"].Value = JournalID;
                    sqlComm.Parameters["@AdjTranType"].Value = "Purchase Journal";
                    sqlComm.Parameters["@AdjTranDate"].Value = dteDocDate;
                    sqlComm.Parameters["@Amount"].Value = AllocAmount;
                    sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                    sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                    sqlComm.ExecuteNonQuery();
                }
                // If there is existing allocation symbol.
                else
                {
                    // A repeat allocation adds both AllocAmount and DiscountAmount to the existing
                    // row; its WHERE also matches DocTranType against the target's TranType.
                    sql = "UPDATE Allocation SET Amount = Amount + @Amount , Discount = Discount + @Discount ";
                    sql += "WHERE DocID = @DocID AND DocTranType = @DocTranType ";
                    sql += "AND AdjID = @AdjID  AND AdjTranType = 'Purchase Journal'";
                    sqlComm.CommandText = sql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@Amount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@Discount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@DocID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@AdjID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@DocTranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters["@Amount"].Value = AllocAmount;
                    sqlComm.Parameters["@Discount"].Value = DiscountAmount;
                    sqlComm.Parameters["@DocID"].Value = InvoiceID;
                    sqlComm.Parameters["@AdjID"].Value = JournalID;
                    sqlComm.Parameters["@DocTranType"].Value = strTranType;
                    sqlComm.ExecuteNonQuery();
                }
                // With cost centres, rows are updated one by one by ID; the else branch updates
                // Master Control and Control rows by TranID instead.
                if (strUsesCC == "Yes")
                {
                    // Update invoice amount
                    sql = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount,DiscAmount= DiscAmount + @DiscAmount ";
                    // The target row's AllocAmount rises by allocation plus discount and its
                    // DiscAmount by the discount, both negated when the target is a Payment.
                    // Example: 500 allocated with 10 discount adds 510 and 10, or -510 and -10 for
                    // a payment.
                    sql += "WHERE ID = @ID ";
                    sqlComm.CommandText = sql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@AllocAmount", System.Data.SqlDbType.Float));
                    if (boolPayment)
                        sqlComm.Parameters["@AllocAmount"].Value = -1 * (AllocAmount + DiscountAmount);
                    else
                        sqlComm.Parameters["@AllocAmount"].Value = AllocAmount + DiscountAmount;
                    sqlComm.Parameters.Add(new SqlParameter(
                       "@DiscAmount", System.Data.SqlDbType.Float));
                    if (boolPayment)
                        sqlComm.Parameters["@DiscAmount"].Value = -1 * (DiscountAmount);
                    else
                        sqlComm.Parameters["@DiscAmount"].Value = (DiscountAmount);
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@ID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = InvoiceID;
                    sqlComm.ExecuteNonQuery();
                    // Each target Control row gets its own part of the full AllocAmount and
                    // DiscountAmount, each rounded separately with 2 and negated for a payment.
                    // Example: a 600 row in a gross of 1000 with 500 and 10 gets 300 + 6 = 306. No
                    // row takes a remainder here, and an empty table updates nothing.
                    foreach (DataRow dRow in dtbJournal.Rows)
                    {
                        sql = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                        sql += "WHERE ID = @ID ";
                        sqlComm.CommandText = sql;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@AllocAmount", System.Data.SqlDbType.Float));
                        if (boolPayment)
                            sqlComm.Parameters["@AllocAmount"].Value = -1 * 
                                (Round(Convert.ToDouble(dRow["Amount"]) * AllocAmount / dblGrossAmount, 2) + 
                                 Round(Convert.ToDouble(dRow["Amount"]) * DiscountAmount / dblGrossAmount, 2));
                        else
                            sqlComm.Parameters["@AllocAmount"].Value =
                                (Round(Convert.ToDouble(dRow["Amount"]) * AllocAmount / dblGrossAmount, 2) +
                                 Round(Convert.ToDouble(dRow["Amount"]) * DiscountAmount / dblGrossAmount, 2));
                        sqlComm.Parameters.Add(new SqlParameter(
                            "@ID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@ID"].Value = Convert.ToInt32(dRow["ID"]);
                        sqlComm.ExecuteNonQuery();
                    }
                    // The table is disposed only on this path; on the non-cost-centre path it was
                    // never created, and the catch block disposes it if a failure comes first.
                    dtbJournal.Dispose();
                    
                    // Update discription amount
                    sql = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    // The journal row's own AllocAmount rises by the plain AllocAmount, without
                    // the discount and without the Payment sign.
                    sql += "WHERE ID = @ID ";
                    sqlComm.CommandText = sql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter(
                    "@AllocAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@ID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = JournalID;
                    sqlComm.ExecuteNonQuery();
                }
                else
                {
                    // Update invoice amount
                    sql = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    // Without cost centres, the target transaction's Master Control and Control
                    // rows are matched by TranID and TranType and each gets the plain AllocAmount;
                    // discount and the Payment sign play no part here.
                    sql += "WHERE TranID = @TranID AND TranType = @TranType ";
                    sql += "AND TranSubType IN ('Master Control', 'Control') ";
                    sqlComm.CommandText = sql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@AllocAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@TranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters["@TranType"].Value = strTranType;
                    sqlComm.ExecuteNonQuery();
                    // Update Description amount.
                    sql = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    // The purchase journal's own Master Control and Control rows, found through
                    // intCashTranID, are raised by the same amount.
                    sql += "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
                    sql += "AND TranSubType IN ('Master Control', 'Control') ";
                    sqlComm.CommandText = sql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@AllocAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter(
                        "@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = intCashTranID;
                    sqlComm.ExecuteNonQuery();
                }
                // Only a transaction this method opened is committed and its connection closed;
                // under a caller's transaction the caller commits, and sqlComm stays open for its
                // next statement.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception e)
            {
                // The full exception text, stack trace included, is kept for the caller, since the
                // method itself only returns false.
                strErrMsg = e.ToString();
                if (dtbJournal != null)
                    dtbJournal.Dispose();
                // A reader left open by the failing statement is closed before the transaction and
                // connection are touched.
                if (dtrSource != null && !dtrSource.IsClosed)
                {
                    dtrSource.Close();
                }
                // Under a caller's transaction nothing is rolled back here; the caller sees false
                // and decides what to do with the statements already run in its transaction.
                if (!boolInTran)
                {
                    // A SqlTransaction's Connection is null once it has been committed or rolled
                    // back, so this skips a transaction that has already finished.
                    if (sqlTran != null && sqlTran.Connection != null)
                        sqlTran.Rollback();
                    if (sqlComm != null)
                        sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }
    }
}

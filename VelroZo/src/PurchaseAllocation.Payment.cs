/*
 * Records a supplier payment's allocation against a purchase document in the Journal and
 * Allocation tables, within one SQL transaction. It reads the Settings cost-centre flag, the
 * target document row and the payment row. When cost centres are in use, it splits the allocated
 * and discount amounts across the document's Control rows by cost centre. For each cost centre it
 * posts matching Analysis and Control lines for the payment, then reduces or deletes the payment's
 * suspense-cost-centre lines. It then creates or increments the Allocation link and adds the
 * amounts to the DiscAmount and AllocAmount totals of the document and payment rows. The sqlConn,
 * sqlComm and sqlTran fields, the boolInTran flag, intUserID and strErrMsg are shared with the
 * rest of the partial class; when boolInTran is set, the caller must already have sqlComm bound to
 * an open transaction and must commit or roll back itself.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;

namespace VelroZo
{
    public partial class PurchaseAllocation
    {
    #region Purchase Payment Method
        /// <summary>
        /// Returns true once every statement has run, and has committed if it opened its own
        /// transaction; otherwise it stores the exception text in strErrMsg and returns false.
        /// InvoiceID and PaymentID are Journal row IDs, and their TranIDs are read from those rows.
        /// DiscountCont is an ID whose Analysis lines are excluded when matching cost-centre lines.
        /// Because AllocAmount and DiscountAmount are always added to existing totals, calling
        /// twice with the same pair doubles them.
        /// </summary>
        public Boolean InsertAllocationForPayment(Int32 InvoiceID, Int32 PaymentID, 
            Int32 SuspenseCostCentreID, Int32 DiscountCont, double DiscountAmount,
            double AllocAmount)
        {
            String strSQL;
            // Holds the Settings.UseCostCentre text. Later branches test it for exactly "Yes" or
            // exactly "No". Any other value, such as the initial one kept when Settings returns no
            // row, follows every non-"Yes" branch but skips the final "No"-only update.
            String strUseCCentre = "";
            // Set when an Allocation row already links this document and payment; that choice
            // makes the link an update instead of an insert.
            Boolean blnAllocTest = false;
            // Share of the allocation posted to the current cost centre in the loop. The suspense
            // lines are reduced by this same amount.
            Double dblAmount = 0;
            // Running remainder of the allocation not yet handed out to cost centres, after any
            // currency conversion.
            Double dblPayAmount = 0;
            // Current cost centre's share of DiscountAmount, which goes into the payment Control
            // line's DiscAmount.
            Double dblConvPayAmount = 0;
            // Running remainder of the discount not yet handed out, reduced in step with
            // dblPayAmount.
            Double dblInvPayAmount = 0;
            Int32 intCCID = 0;
            Int32 intCCRecs = 0;
            String strYear = "";
            String strNarration = "";
            Int32 intInvID = 0;         //TranID for Purchase Invoice
            Double dblInvoiceAmount = 0;    //GrossAmount for Purchase Invoice
            // Convert.ToDateTime(null) yields DateTime.MinValue. If no Journal row matches
            // InvoiceID, DocTranDate in the Allocation insert receives that value.
            DateTime dtmInvoiceDate = Convert.ToDateTime(null);
            String strDocNo = "";
            String strRefNo = "";
            // Also stays DateTime.MinValue if PaymentID matches no row; it then feeds DocDate,
            // TranDate and the currency-rate lookup.
            DateTime dtmTranDate = Convert.ToDateTime(null);      //TranDate for Payment
            Int32 intPayID = 0;         //TranID for Payment
            Int32 intPeriod = 0;
            // The payment row's NominalID and AnalysisID. New Analysis lines store them crosswise
            // (NominalID from intAnalIDPayment, AnalysisID from intNomIDPayment), while new
            // Control lines store them straight.
            Int32 intNomIDPayment = 0;
            Int32 intAnalIDPayment = 0;
            Int32 intSuppID = 0;
            // Currencies of the bank nominal and the supplier. When they differ, amounts are
            // divided by the supplier-currency rate and the suspense balance is read from
            // ConvGrossAmount.
            Int32 intBankCurr = 0;
            Int32 intSuppCurr = 0;
            // Set when the target document is itself a Payment. It flips the sign of the
            // document-side DiscAmount and AllocAmount increments.
            Boolean isAlloc = false;
            // TranType of the target document. It is reused to find the document's Control rows
            // and is stored as DocTranType in Allocation.
            String TranType = "";
            
            // One reader serves every query, and each step closes it before the next command runs,
            // because a SqlConnection normally allows only one open reader at a time.
            SqlDataReader sdrData = null;
            // Filled only in the cost-centre branch with the document's Control rows; otherwise it
            // stays null, which the catch block checks before disposing it.
            DataTable dtabSuspTrans = null;

            // The cursor is set back to Cursors.Default on both the success and the failure
            // return.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Opens a private connection and transaction only when no outer transaction is
                // active. Otherwise every statement below runs on the caller's existing sqlComm
                // and transaction.
                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        // Closing first lets Open succeed even if an earlier call left the shared
                        // connection open.
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    // The new command is bound to the new transaction, since SqlClient rejects
                    // commands on a connection with a pending local transaction unless their
                    // Transaction is set.
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                strSQL = "SELECT UseCostCentre FROM Settings ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sdrData = sqlComm.ExecuteReader();
                // Only the first Settings row is read; with no row, strUseCCentre keeps its
                // initial value.
                if (sdrData.Read()) strUseCCentre = Convert.ToString(sdrData["UseCostCentre"]);
                sdrData.Close();

                // Looks up the target document by row ID for its TranID, type, date and gross
                // amount. That GrossAmount is the divisor in every proportional split below.
                strSQL = "SELECT TranID, TranType, TranDate, GrossAmount FROM Journal ";
                strSQL += "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = InvoiceID;
                sdrData = sqlComm.ExecuteReader();
                // If several rows matched, the last one read would win. With no match, intInvID
                // and dblInvoiceAmount stay 0.
                while (sdrData.Read())
                {
                    intInvID = Convert.ToInt32(sdrData["TranID"]);
                    TranType = Convert.ToString(sdrData["TranType"]);
                    if (TranType == "Payment")
                        isAlloc = true;
                    dtmInvoiceDate = Convert.ToDateTime(sdrData["TranDate"]);
                    dblInvoiceAmount = Convert.ToDouble(sdrData["GrossAmount"]);
                }
                sdrData.Close();

                // Reads the payment row with its bank nominal's currency (through
                // NominalAnalysis), its supplier's currency, and the conversion rate already
                // stored on the payment.
                strSQL = "SELECT J.ID,J.TranID, J.TranDate, J.DocNo, J.RefNo, J.PeriodNo, ";
                strSQL += "J.NominalID, J.AnalysisID, J.SupplierID,N.CurrencyID as BankCurrency,S.CurrencyID as SupplierCurrency ,J.ConversionRate FROM Journal J ";
                strSQL += "LEFT JOIN NominalAnalysis N ON N.ID = J.NominalID ";
                strSQL += "LEFT JOIN Supplier S ON S.ID=J.SupplierID ";
                strSQL += "WHERE J.ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = PaymentID;
                sdrData = sqlComm.ExecuteReader();
                double dblExistingConversionRate = 0;
                // When no payment row matches, the IDs, period and both currencies stay 0. The
                // currencies then compare equal, so no conversion is attempted.
                if (sdrData.Read())
                {
                    intPayID = Convert.ToInt32(sdrData["TranID"]);
                    dtmTranDate = Convert.ToDateTime(sdrData["TranDate"]);
                    strDocNo = Convert.ToString(sdrData["DocNo"]);
                    strRefNo = Convert.ToString(sdrData["RefNo"]);
                    intPeriod = Convert.ToInt32(sdrData["PeriodNo"]);
                    intNomIDPayment = Convert.ToInt32(sdrData["NominalID"]);
                    intAnalIDPayment = Convert.ToInt32(sdrData["AnalysisID"]);
                    intSuppID = Convert.ToInt32(sdrData["SupplierID"]);
                    // Convert.ToInt32 throws on DBNull. A payment whose LEFT JOINs find no nominal
                    // or supplier currency therefore ends in the catch block with a false return.
                    intBankCurr = Convert.ToInt32(sdrData["BankCurrency"]);
                    intSuppCurr = Convert.ToInt32(sdrData["SupplierCurrency"]);
                    // This rate is passed to GetCurrencyRate and is written as ConversionRate on
                    // every payment line inserted, increased or reduced below.
                    dblExistingConversionRate = SetDoubleValue(sdrData["ConversionRate"]);
                }
                sdrData.Close();

                // Taken only when the setting is exactly "Yes". It posts the allocation cost
                // centre by cost centre and draws it out of the payment's suspense cost centre.
                if (strUseCCentre == "Yes")
                {
                    // Fetches the payment's Analysis line on the suspense cost centre. Its amount
                    // is the old suspense balance checked after each posting.
                    strSQL = "SELECT ID, GrossAmount,ConvGrossAmount, NominalID, Narration, YEARFLAG ";
                    strSQL += "FROM JOURNAL WHERE TranID = @TranID AND TranType = 'Payment' ";
                    strSQL += "AND TranSubType = 'Analysis' AND CostCentreID = @CostCentreID ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = intPayID;
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                    sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                    sdrData = sqlComm.ExecuteReader();
                    // Stays 0 if the payment has no suspense Analysis line; then any AllocAmount
                    // of zero or more leads to the delete branch further down.
                    Double dblOldAlloc = 0;
                    if (sdrData.Read())
                    {
                        // Replaces the payment row's AnalysisID with this suspense line's
                        // NominalID, so new Analysis lines take the suspense line's account.
                        intAnalIDPayment = Convert.ToInt32(sdrData["NominalID"]);
                        strNarration = Convert.ToString(sdrData["Narration"]);
                        // With differing currencies the old balance comes from ConvGrossAmount,
                        // otherwise from GrossAmount.
                        if (intBankCurr != intSuppCurr)
                            dblOldAlloc = Convert.ToDouble(sdrData["ConvGrossAmount"]);
                        else
                            dblOldAlloc = Convert.ToDouble(sdrData["GrossAmount"]);
                        // Narration and YearFlag are copied onto the Analysis lines created below.
                        strYear = Convert.ToString(sdrData["YearFlag"]);
                    }
                    sdrData.Close();

                    // Collects every Control row of the target document, on any cost centre,
                    // including the suspense one.
                    strSQL = "SELECT ID, TranID, CostCentreID, GrossAmount FROM Journal ";
                    strSQL += "WHERE TranID = @TranID AND TranType = @TranType ";
                    strSQL += "AND TranSubType = 'Control' ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = intInvID;
                    sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                    sqlComm.Parameters["@TranType"].Value = TranType;
                    sdrData = sqlComm.ExecuteReader();

                    // In-memory copy of those rows, so the reader can be closed before the per-row
                    // inserts and updates reuse the same command.
                    dtabSuspTrans = new DataTable();
                    dtabSuspTrans.Columns.Add("ID", System.Type.GetType("System.Int32"));
                    dtabSuspTrans.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                    // CostCentreID is typed as string and Amount as decimal. The Int32 and double
                    // values added are stored in those column types, and every later read goes
                    // back through Convert.
                    dtabSuspTrans.Columns.Add("CostCentreID", System.Type.GetType("System.String"));
                    dtabSuspTrans.Columns.Add("Amount", System.Type.GetType("System.Decimal"));

                    Boolean blnSuspenseFound = false;
                    while (sdrData.Read())
                    {
                        if (!blnSuspenseFound)
                        {
                            if (Convert.ToInt32(sdrData["CostCentreID"]) == SuspenseCostCentreID)
                            {
                                blnSuspenseFound = true;
                                
                            }
                        }
                        // A null ID, TranID, CostCentreID or GrossAmount makes Convert throw here,
                        // which aborts the whole allocation.
                        dtabSuspTrans.Rows.Add(Convert.ToInt32(sdrData["ID"]),
                            Convert.ToInt32(sdrData["TranID"]),
                            Convert.ToInt32(sdrData["CostCentreID"]),
                            Convert.ToDouble(sdrData["GrossAmount"]));
                       

                    }
                    sdrData.Close();

                    // Counts the rows visited so the last row can be recognised.
                    Int32 introw = 0;
                    // Both remainders start at the full amounts and shrink by each earlier row's
                    // share.
                    dblPayAmount = AllocAmount;
                    dblInvPayAmount = DiscountAmount;
                    Double dblSuppRate = 1;
                    // Example: AllocAmount 100 and DiscountAmount 5 at a rate of 1.25 give
                    // starting remainders of 80.00 and 4.00.
                    if (intBankCurr != intSuppCurr)
                    {

                        // The rate is looked up for the supplier currency on the payment date,
                        // with the payment's stored rate also passed in.
                        dblSuppRate = GetCurrencyRate(intSuppCurr, dtmTranDate, dblExistingConversionRate);
                        // A zero rate is replaced by 1, so the divisions below stay finite and the
                        // amounts pass through unconverted.
                        if (dblSuppRate == 0) dblSuppRate = 1;
                        dblPayAmount = Round(dblPayAmount / dblSuppRate, 2);
                        dblInvPayAmount = Round(dblInvPayAmount / dblSuppRate, 2);

                    }
                  

                    // With no Control rows, nothing is posted to any cost centre and nothing is
                    // taken off suspense. With one row, that row is also the last and receives the
                    // whole amount.
                    foreach (DataRow dtrRow in dtabSuspTrans.Rows)
                    {
                        introw++;
                        intCCID = Convert.ToInt32(dtrRow["CostCentreID"]);
                        // The last row takes whatever remains instead of its own computed share,
                        // so rounding differences land there and the shares add up to the
                        // converted totals. Example: three 100 rows on a 300 document with 100
                        // allocated at rate 1 give 33.33, 33.33 and 33.34.
                        if (introw == dtabSuspTrans.Rows.Count)
                        {
                            dblAmount = dblPayAmount;
                            dblPayAmount = 0;
                            dblConvPayAmount = dblInvPayAmount;
                            dblInvPayAmount = 0;
                        }
                        else
                        {
                            // Each earlier row gets its share of the document total, rounded to
                            // two places: row amount × AllocAmount ÷ dblInvoiceAmount ÷ dblSuppRate.
                            // A 200 row on a 300 document with 90 allocated gets 60.00 in the same
                            // currency. The shares are converted at the same rate as the running
                            // remainders set above.
                            dblAmount = Round(Convert.ToDouble(dtrRow["Amount"]) * AllocAmount / dblInvoiceAmount / dblSuppRate, 2);
                            // The remainders are reduced by the rounded shares rather than
                            // recomputed, which is what lets the last row close the gap.
                            dblPayAmount = dblPayAmount - dblAmount;
                            // A document GrossAmount of zero makes these double divisions give
                            // infinity or NaN instead of throwing.
                            dblConvPayAmount = Round(Convert.ToDouble(dtrRow["Amount"]) * DiscountAmount / dblInvoiceAmount / dblSuppRate, 2);
                            dblInvPayAmount = dblInvPayAmount - dblConvPayAmount;
                        }

                        // Nothing is posted for a row on the suspense cost centre itself. Its
                        // share has still been subtracted from the remainders, so that share does
                        // not pass to the last row.
                        if (SuspenseCostCentreID == intCCID)
                        {
                           
                        }
                        else
                        {
                            // Looks for an existing payment Analysis line on this cost centre.
                            // Lines whose NominalID or AnalysisID equals DiscountCont are ignored,
                            // so discount postings are never added to.
                            strSQL = "SELECT Count(ID) TotRec FROM Journal ";
                            strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' AND TranSubType = 'Analysis' ";
                            strSQL += "AND NominalID != @DiscountID AND AnalysisID != @DiscountID ";
                            strSQL += "AND CostCentreID = @CostCentreID ";
                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = intPayID;
                            sqlComm.Parameters.Add(new SqlParameter("@DiscountID", SqlDbType.Int));
                            sqlComm.Parameters["@DiscountID"].Value = DiscountCont;
                            sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                            sqlComm.Parameters["@CostCentreID"].Value = intCCID;
                            sdrData = sqlComm.ExecuteReader();
                            // Reset before each read, so an empty result counts as no existing
                            // line.
                            intCCRecs = 0;
                            if (sdrData.Read()) intCCRecs = Convert.ToInt32(sdrData["TotRec"]);
                            sdrData.Close();

                            // With no matching line, a new debit Analysis line is inserted;
                            // otherwise the share is added to every matching line.
                            if (intCCRecs <= 0)
                            {

                                strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                                strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                                strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                                strSQL += "VATRefID, VATCode, VATRate, Narration , ConvDebit, ConvCredit, ConvNetAmount, ConvVatAmount, ConvGrossAmount, ConvGrossAmount1,ConversionRate, YearFlag, CreatedBy, ";
                                strSQL += "CreatedOn) ";
                                strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                                strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                                strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                                strSQL += "@VATRefID, @VATCode, @VATRate, @Narration, @ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVatAmount, @ConvGrossAmount, @ConvGrossAmount1,@ConversionRate, @YearFlag, @CreatedBy, ";
                                strSQL += "@CreatedOn) ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvVatAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                                sqlComm.Parameters["@TranID"].Value = intPayID;
                                sqlComm.Parameters["@DocNo"].Value = strDocNo;
                                sqlComm.Parameters["@DocDate"].Value = dtmTranDate;
                                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                                sqlComm.Parameters["@TranDate"].Value = dtmTranDate;
                                sqlComm.Parameters["@PeriodNo"].Value = intPeriod;
                                sqlComm.Parameters["@TranType"].Value = "Payment";
                                sqlComm.Parameters["@TranSubType"].Value = "Analysis";
                                sqlComm.Parameters["@SupplierID"].Value = intSuppID;
                                // Crosswise from the Control insert below: the account read from
                                // the suspense Analysis line goes into NominalID, and the payment
                                // row's NominalID goes into AnalysisID.
                                sqlComm.Parameters["@NominalID"].Value = intAnalIDPayment;
                                sqlComm.Parameters["@AnalysisID"].Value = intNomIDPayment;
                                sqlComm.Parameters["@CostCentreID"].Value = intCCID;
                                sqlComm.Parameters["@Debit"].Value = dblAmount;
                                sqlComm.Parameters["@Credit"].Value = 0;
                                sqlComm.Parameters["@NetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@VATAmount"].Value = 0;
                                sqlComm.Parameters["@GrossAmount"].Value = dblAmount;
                                // The Conv columns get the same already-converted share as the
                                // base columns.
                                sqlComm.Parameters["@ConvDebit"].Value = dblAmount;
                                sqlComm.Parameters["@ConvCredit"].Value = 0;
                                sqlComm.Parameters["@ConvNetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvVatAmount"].Value = 0;
                                sqlComm.Parameters["@ConvGrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvGrossAmount1"].Value = dblAmount;
                                sqlComm.Parameters["@ConversionRate"].Value = dblExistingConversionRate;
                                sqlComm.Parameters["@VATID"].Value = 0;
                                sqlComm.Parameters["@VATRefID"].Value = 0;
                                sqlComm.Parameters["@VATCode"].Value = "";
                                sqlComm.Parameters["@VATRate"].Value = 0;
                                // Narration and YearFlag come from the suspense Analysis line read
                                // earlier; if there was none, they keep their initial values.
                                sqlComm.Parameters["@Narration"].Value = strNarration;
                                sqlComm.Parameters["@YearFlag"].Value = strYear;
                                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                                // DateTime.Today stores the date with a midnight time part.
                                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                                sqlComm.ExecuteNonQuery();
                            }
                            else
                            {
                                // Adds the share to the debit and amount columns. ConversionRate
                                // is overwritten, not accumulated.
                                strSQL = "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
                                strSQL += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount,";
                                strSQL += "GrossAmount = GrossAmount  + @GrossAmount, ";
                                strSQL += "ConvDebit = ConvDebit + @ConvDebit, ConvCredit = ConvCredit + @ConvCredit, ";
                                strSQL += "ConvNetAmount = ConvNetAmount + @ConvNetAmount, ConvVatAmount = ConvVatAmount + @ConvVatAmount, ";
                                strSQL += "ConvGrossAmount = ConvGrossAmount + @ConvGrossAmount , ConvGrossAmount1 = ConvGrossAmount1 + @ConvGrossAmount1,ConversionRate=@ConversionRate ";
                                strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
                                strSQL += "AND TranSubType = 'Analysis' AND CostCentreID = @CostCentreID ";
                                strSQL += "AND NominalID != @DiscountID AND AnalysisID != @DiscountID ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvVatAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@DiscountID", SqlDbType.Int));
                                sqlComm.Parameters["@Debit"].Value = dblAmount;
                                sqlComm.Parameters["@Credit"].Value = 0;
                                sqlComm.Parameters["@NetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@VATAmount"].Value = 0;
                                sqlComm.Parameters["@GrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvDebit"].Value = dblAmount;
                                sqlComm.Parameters["@ConvCredit"].Value = 0;
                                sqlComm.Parameters["@ConvNetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvVatAmount"].Value = 0;
                                sqlComm.Parameters["@ConvGrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvGrossAmount1"].Value = dblAmount;
                                sqlComm.Parameters["@ConversionRate"].Value = dblExistingConversionRate;
                                sqlComm.Parameters["@TranID"].Value = intPayID;
                                sqlComm.Parameters["@CostCentreID"].Value = intCCID;
                                sqlComm.Parameters["@DiscountID"].Value = DiscountCont;
                                sqlComm.ExecuteNonQuery();
                            }

                            // Same existence check for the payment's Control line on this cost
                            // centre; here DiscountCont plays no part.
                            strSQL = "SELECT Count(ID) TotRec FROM Journal ";
                            strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
                            strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = intPayID;
                            sqlComm.Parameters["@CostCentreID"].Value = intCCID;
                            sdrData = sqlComm.ExecuteReader();
                            intCCRecs = 0;
                            if (sdrData.Read()) intCCRecs = Convert.ToInt32(sdrData["TotRec"]);
                            sdrData.Close();
                            
                           
                            if (intCCRecs > 0)
                            {
                                
                               // Credits the existing Control line with the share. It also adds
                               // the share to AllocAmount and the cost centre's discount share to
                               // DiscAmount.
                               strSQL = "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
                                    strSQL += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
                                    strSQL += "GrossAmount = GrossAmount + @GrossAmount, DiscAmount = DiscAmount + @DiscAmount ,AllocAmount = AllocAmount + @AllocAmount, ";
                                    strSQL += "ConvDebit = ConvDebit + @ConvDebit, ConvCredit = ConvCredit + @ConvCredit, ";
                                    strSQL += "ConvNetAmount = ConvNetAmount + @ConvNetAmount, ConvVatAmount = ConvVatAmount + @ConvVatAmount, ";
                                    strSQL += "ConvGrossAmount = ConvGrossAmount + @ConvGrossAmount , ConvGrossAmount1 = ConvGrossAmount1 + @ConvGrossAmount1,ConversionRate=@ConversionRate ";
                                    strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
                                    strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvVatAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                                sqlComm.Parameters["@TranID"].Value = intPayID;
                                sqlComm.Parameters["@CostCentreID"].Value = intCCID;
                                sqlComm.Parameters["@Debit"].Value = 0;
                                sqlComm.Parameters["@Credit"].Value = dblAmount;
                                sqlComm.Parameters["@NetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@VATAmount"].Value = 0;
                                sqlComm.Parameters["@GrossAmount"].Value = dblAmount;
                                // The cost centre's discount share from the split above, already
                                // divided by the supplier rate.
                                sqlComm.Parameters["@DiscAmount"].Value = dblConvPayAmount;
                                sqlComm.Parameters["@AllocAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvDebit"].Value = 0;
                                sqlComm.Parameters["@ConvCredit"].Value = dblAmount;
                                sqlComm.Parameters["@ConvNetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvVatAmount"].Value = 0;
                                sqlComm.Parameters["@ConvGrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvGrossAmount1"].Value = dblAmount;
                                sqlComm.Parameters["@ConversionRate"].Value = dblExistingConversionRate;
                                sqlComm.ExecuteNonQuery();
                            }
                            else
                            {

                                // New Control line for this cost centre, created with the share as
                                // both its credit and its allocated amount.
                                strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                                strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                                strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount,DiscAmount,AllocAmount, VATID, ";
                                strSQL += "VATRefID, VATCode, VATRate, Narration, ";
                                strSQL += "ConvDebit, ConvCredit, ConvNetAmount, ConvVatAmount, ConvGrossAmount, ConvGrossAmount1,ConversionRate, YearFlag, CreatedBy, ";
                                strSQL += "CreatedOn) ";
                                strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                                strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                                strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount,@DiscAmount,@AllocAmount, @VATID, ";
                                strSQL += "@VATRefID, @VATCode, @VATRate, @Narration, ";
                                strSQL += "@ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVatAmount, @ConvGrossAmount, @ConvGrossAmount1,@ConversionRate, @YearFlag, @CreatedBy, ";
                                strSQL += "@CreatedOn) ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvVatAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                                sqlComm.Parameters["@TranID"].Value = intPayID;
                                sqlComm.Parameters["@DocNo"].Value = strDocNo;
                                sqlComm.Parameters["@DocDate"].Value = dtmTranDate;
                                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                                sqlComm.Parameters["@TranDate"].Value = dtmTranDate;
                                sqlComm.Parameters["@PeriodNo"].Value = intPeriod;
                                sqlComm.Parameters["@TranType"].Value = "Payment";
                                sqlComm.Parameters["@TranSubType"].Value = "Control";
                                sqlComm.Parameters["@SupplierID"].Value = intSuppID;
                                // Control lines keep the payment row's NominalID and the suspense
                                // line's account in their own columns, the reverse of the Analysis
                                // insert.
                                sqlComm.Parameters["@NominalID"].Value = intNomIDPayment;
                                sqlComm.Parameters["@AnalysisID"].Value = intAnalIDPayment;
                                sqlComm.Parameters["@CostCentreID"].Value = intCCID;
                                sqlComm.Parameters["@Debit"].Value = 0;
                                sqlComm.Parameters["@Credit"].Value = dblAmount;
                                sqlComm.Parameters["@NetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@VATAmount"].Value = 0;
                                sqlComm.Parameters["@GrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@DiscAmount"].Value = dblConvPayAmount;
                                sqlComm.Parameters["@AllocAmount"].Value = dblAmount;
                                sqlComm.Parameters["@VATID"].Value = 0;
                                sqlComm.Parameters["@VATRefID"].Value = 0;
                                sqlComm.Parameters["@VATCode"].Value = "";
                                sqlComm.Parameters["@VATRate"].Value = 0;
                                // Unlike the Analysis insert, the Control line's narration is
                                // written blank.
                                sqlComm.Parameters["@Narration"].Value = "";
                                sqlComm.Parameters["@ConvDebit"].Value = 0;
                                sqlComm.Parameters["@ConvCredit"].Value = dblAmount;
                                sqlComm.Parameters["@ConvNetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvVatAmount"].Value = 0;
                                sqlComm.Parameters["@ConvGrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvGrossAmount1"].Value = dblAmount;
                                sqlComm.Parameters["@ConversionRate"].Value = dblExistingConversionRate;
                                sqlComm.Parameters["@YearFlag"].Value = strYear;
                                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                                sqlComm.ExecuteNonQuery();
                            }


                            // While AllocAmount is below the old suspense balance, both suspense
                            // lines are reduced by this cost centre's share; otherwise they are
                            // deleted. This runs once per non-suspense row. Example: rows of 60
                            // and 30, an old balance of 100 and AllocAmount 90 lower each suspense
                            // line by 90 in total, leaving 10.
                            if (AllocAmount < dblOldAlloc)
                            {
                                // Takes the share off the suspense Control line's credit and
                                // amount columns.
                                strSQL = "UPDATE Journal SET NetAmount = NetAmount - @NetAmount, ";
                                strSQL += "GrossAmount = GrossAmount - @GrossAmount, ConvGrossAmount = ConvGrossAmount - @ConvGrossAmount, ConvGrossAmount1 = ConvGrossAmount1 - @ConvGrossAmount1,ConversionRate=@ConversionRate, Credit = Credit - @Credit, ConvCredit = ConvCredit - @ConvCredit ";
                                strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
                                strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters["@NetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@GrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvGrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvGrossAmount1"].Value = dblAmount;
                                sqlComm.Parameters["@ConversionRate"].Value = dblExistingConversionRate;
                                sqlComm.Parameters["@Credit"].Value = dblAmount;
                                sqlComm.Parameters["@ConvCredit"].Value = dblAmount;
                                sqlComm.Parameters["@TranID"].Value = intPayID;
                                sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                sqlComm.ExecuteNonQuery();

                                // Takes the same share off the suspense Analysis line's debit and
                                // amount columns, so both suspense lines shrink together.
                                strSQL = "UPDATE Journal SET NetAmount = NetAmount - @NetAmount, ";
                                strSQL += "GrossAmount = GrossAmount - @GrossAmount, ConvGrossAmount = ConvGrossAmount - @ConvGrossAmount,ConvGrossAmount1 = ConvGrossAmount1 - @ConvGrossAmount1,ConversionRate=@ConversionRate, Debit = Debit - @Debit, ConvDebit = ConvDebit - @ConvDebit  ";
                                strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
                                strSQL += "AND TranSubType = 'Analysis' AND CostCentreID = @CostCentreID ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters["@NetAmount"].Value = dblAmount;
                                sqlComm.Parameters["@GrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvGrossAmount"].Value = dblAmount;
                                sqlComm.Parameters["@ConvGrossAmount1"].Value = dblAmount;
                                sqlComm.Parameters["@ConversionRate"].Value = dblExistingConversionRate;
                                sqlComm.Parameters["@Debit"].Value = dblAmount;
                                sqlComm.Parameters["@ConvDebit"].Value = dblAmount;
                                sqlComm.Parameters["@TranID"].Value = intPayID;
                                sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                sqlComm.ExecuteNonQuery();
                            }
                            else
                            {
                                // Deletes both suspense lines of the payment. On later rows of the
                                // same loop, the delete finds nothing left to remove.
                                strSQL = "DELETE FROM JOURNAL WHERE  ";
                                strSQL += "TranID = @TranID AND TranType = 'Payment' ";
                                strSQL += "AND TranSubType IN ('Control', 'Analysis') ";
                                strSQL += "AND CostCentreID = @CostCentreID ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters["@TranID"].Value = intPayID;
                                sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                sqlComm.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // Checks whether this document and payment are already linked. The match uses
                // DocID, AdjID and AdjTranType only.
                strSQL = "SELECT * FROM Allocation WHERE DocID = @DocID ";
                strSQL += "AND AdjID = @AdjID AND AdjTranType = 'Payment'";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                sqlComm.Parameters["@DocID"].Value = InvoiceID;
                sqlComm.Parameters["@AdjID"].Value = PaymentID;
                sdrData = sqlComm.ExecuteReader();
                if (sdrData.Read())
                {
                    blnAllocTest = true;
                }
                sdrData.Close();

                // First allocation between the pair: a new link row records the amounts as passed,
                // without currency conversion.
                if (!blnAllocTest)
                {
                    strSQL = "INSERT INTO Allocation (DocID, DocTranType, DocTranDate, AdjID, ";
                    strSQL += "AdjTranType, AdjTranDate, Amount, Discount, CreatedBy, CreatedOn) ";
                    strSQL += "VALUES (@DocID, @DocTranType, @DocTranDate, @AdjID, ";
                    strSQL += "@AdjTranType, @AdjTranDate, @Amount, @Discount, @CreatedBy, @CreatedOn) ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@DocTranType", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@DocTranDate", SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjTranType", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjTranDate", SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Discount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                    sqlComm.Parameters["@DocID"].Value = InvoiceID;
                    // The document's own TranType, so a Payment allocated against a Payment is
                    // stored with DocTranType Payment.
                    sqlComm.Parameters["@DocTranType"].Value = TranType;
                    sqlComm.Parameters["@DocTranDate"].Value = dtmInvoiceDate;
                    sqlComm.Parameters["@AdjID"].Value = PaymentID;
                    sqlComm.Parameters["@AdjTranType"].Value = "Payment";
                    sqlComm.Parameters["@AdjTranDate"].Value = dtmTranDate;
                    sqlComm.Parameters["@Amount"].Value = AllocAmount;
                    sqlComm.Parameters["@Discount"].Value = DiscountAmount;
                    sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                    sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                    sqlComm.ExecuteNonQuery();
                }
                else
                {
                    // Repeat allocation: the amounts accumulate on the existing link row, which
                    // this update also filters by DocTranType.
                    strSQL = "UPDATE Allocation SET Amount = Amount + @Amount,  ";
                    strSQL += "Discount = Discount + @Discount WHERE DocID = @DocID ";
                    strSQL += "AND DocTranType = @DocTranType AND AdjID = @AdjID  ";
                    strSQL += "AND AdjTranType = 'Payment'";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Discount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@DocTranType", SqlDbType.VarChar));
                    sqlComm.Parameters["@Amount"].Value = AllocAmount;
                    sqlComm.Parameters["@Discount"].Value = DiscountAmount;
                    sqlComm.Parameters["@DocID"].Value = InvoiceID;
                    sqlComm.Parameters["@AdjID"].Value = PaymentID;
                    sqlComm.Parameters["@DocTranType"].Value = TranType;
                    sqlComm.ExecuteNonQuery();
                }

                // Adds the allocation to the target document's own row. The allocated total
                // includes the discount, so allocating 90 with a discount of 10 adds 100 to
                // AllocAmount and 10 to DiscAmount.
                strSQL = "UPDATE Journal SET DiscAmount = DiscAmount + @DiscAmount,AllocAmount = AllocAmount + @AllocAmount ";
                strSQL += "WHERE ID = @ID ";
                // With cost centres on, a document row on the suspense cost centre is left
                // unchanged.
                if (strUseCCentre == "Yes")
                {
                    strSQL += "And CostCentreID <> @CostCentreID ";
                }
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                // When the target is a Payment, its totals move the other way, for example -10 and
                // -100 in the case above.
                if (isAlloc)
                    sqlComm.Parameters["@DiscAmount"].Value = -1 * DiscountAmount;
                else
                    sqlComm.Parameters["@DiscAmount"].Value = DiscountAmount;
                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                if (isAlloc)
                    sqlComm.Parameters["@AllocAmount"].Value = -1 * (DiscountAmount + AllocAmount);
                else
                    sqlComm.Parameters["@AllocAmount"].Value = (DiscountAmount + AllocAmount);
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = InvoiceID;
                if (strUseCCentre == "Yes")
                {
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                    sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                }
                sqlComm.ExecuteNonQuery();
                // Also spreads the same totals over each Control row of the document in proportion
                // to its GrossAmount, again skipping rows on the suspense cost centre.
                if (strUseCCentre == "Yes")
                {
                    foreach (DataRow dtrRow in dtabSuspTrans.Rows)
                    {
                        strSQL = "UPDATE Journal SET DiscAmount = DiscAmount + @DiscAmount,AllocAmount = AllocAmount + @AllocAmount ";
                        strSQL += "WHERE ID = @ID ";
                        // Always true inside this branch, so the suspense filter is always added.
                        if (strUseCCentre == "Yes")
                        {
                            strSQL += "And CostCentreID <> @CostCentreID ";
                        }
                        sqlComm.CommandText = strSQL;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                        // These shares use DiscountAmount and AllocAmount as passed, without the
                        // supplier-rate conversion. Each row is rounded on its own, with no
                        // remainder carried to the last row. Example: a 200 row on a 300 document
                        // with 90 allocated and 10 discount gets 6.67 DiscAmount and 66.67
                        // AllocAmount.
                        if (isAlloc)
                            sqlComm.Parameters["@DiscAmount"].Value = -1 * Round(Convert.ToDouble(dtrRow["Amount"]) * DiscountAmount / dblInvoiceAmount, 2);
                        else
                            sqlComm.Parameters["@DiscAmount"].Value = Round(Convert.ToDouble(dtrRow["Amount"]) * DiscountAmount / dblInvoiceAmount, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                        if (isAlloc)
                            sqlComm.Parameters["@AllocAmount"].Value = (-1) * Round(Convert.ToDouble(dtrRow["Amount"]) * (DiscountAmount + AllocAmount) / dblInvoiceAmount, 2);
                        else
                            sqlComm.Parameters["@AllocAmount"].Value = Round(Convert.ToDouble(dtrRow["Amount"]) * (DiscountAmount + AllocAmount) / dblInvoiceAmount, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        // Targets the Control row by the ID captured when the table was filled.
                        sqlComm.Parameters["@ID"].Value = Convert.ToInt32(dtrRow["ID"]);
                        if (strUseCCentre == "Yes")
                        {
                            sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                            sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                        }
                        sqlComm.ExecuteNonQuery();
                    }

                    // The table is created only in the "Yes" branch, so it is disposed here on
                    // success and in the catch block on failure.
                    dtabSuspTrans.Dispose();
                }
                else
                {

                    // Without cost centres, the document's Control rows are updated directly. Here
                    // AllocAmount excludes the discount and the sign is not flipped for a Payment
                    // target.
                    strSQL = "UPDATE Journal SET DiscAmount = DiscAmount + @DiscAmount,AllocAmount = AllocAmount + @AllocAmount ";
                    strSQL += "WHERE TranID = @TranID AND TranType = @TranType AND TranSubType = 'Control' ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                    sqlComm.Parameters["@DiscAmount"].Value = DiscountAmount;
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = intInvID;
                    sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                    sqlComm.Parameters["@TranType"].Value = TranType;
                    sqlComm.ExecuteNonQuery();
                }

                //Update PayDoc

                strSQL = "UPDATE Journal SET DiscAmount = DiscAmount + @DiscAmount,AllocAmount = AllocAmount + @AllocAmount ";
                // Adds the allocation and discount to the payment's own row, always as positive
                // amounts. With cost centres on, a payment row on the suspense cost centre is
                // skipped.
                strSQL += "WHERE ID = @ID ";
                if (strUseCCentre == "Yes")
                {
                    strSQL += "and CostCentreID <> @CostCentreID ";
                }
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                sqlComm.Parameters["@DiscAmount"].Value = DiscountAmount;
                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = PaymentID;
                if (strUseCCentre == "Yes")
                {
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                    sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                }
                sqlComm.ExecuteNonQuery();

                // Only an exact "No" setting also adds AllocAmount to the payment's Control lines;
                // the discount is not added there.
                if (strUseCCentre == "No")
                {

                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' AND TranSubType = 'Control' ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = intPayID;
                    sqlComm.ExecuteNonQuery();
                }
                // Commits and closes only what this call opened. With an outer transaction nothing
                // is committed here and the connection stays open.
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
                // The full exception text, including the stack trace, is kept in strErrMsg, and
                // the exception does not propagate.
                strErrMsg = e.ToString();
                if (dtabSuspTrans != null)
                {
                    dtabSuspTrans.Dispose();
                }
                // Closes any reader left open by the failing step before the transaction is rolled
                // back.
                if (sdrData != null && !sdrData.IsClosed)
                {
                    sdrData.Close();
                }
                // With an outer transaction nothing is rolled back here; the caller has to act on
                // the false return.
                if (!boolInTran)
                {
                    // SqlTransaction.Connection becomes null once a transaction is committed or
                    // rolled back. A completed transaction, such as one left from an earlier call
                    // when Open or BeginTransaction failed, is therefore not rolled back again.
                    if (sqlTran != null && sqlTran.Connection != null)
                    {
                        sqlTran.Rollback();
                    }
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                // The false return is the only failure signal; strErrMsg holds the detail.
                return false;
            }
        }

    #endregion
    }
}

/*
 * Posts one occurrence of a stored recurring payment to the ledger inside a single SQL
 * transaction, using the class's shared connection, command and transaction fields. It loads the
 * template through FetchData and writes the master journal line. It then adjusts the nominal and
 * supplier balances. With no supplier, the amount is spread over the nominal analysis lines and
 * any linked outlays are raised as work-in-progress entries. With a supplier, the amount is posted
 * to the purchase ledger control and, if auto-allocation is on, allocated against that supplier's
 * open invoices. The run ends by advancing the recurring template's counters and committing; every
 * failure path rolls back, so no partial posting survives.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	#region RecurringPayment
	public partial class RecurringPayment
	{
		#region GenerateRecurringPayment

		/// <summary>
		/// Returns true only after the transaction commits. GenDate becomes the document,
		/// transaction, posting and last-entry date, and PeriodNo is stored on the journal line and
		/// passed to every split. When an exception causes the failure, its full text is left in
		/// strErrMsg. A false from FetchData or from a split returns without setting strErrMsg
		/// here.
		/// </summary>
		public bool GenerateRecurringPayment(int RecPaymentID, DateTime GenDate, int PeriodNo)
		{
			// Each statement below is built into this one string and then assigned to
			// sqlComm.CommandText, so the text and its parameters must always be replaced together
			// before each execute.
			string strSQL;
			// Declared outside the try so the catch block can close a reader that a failed query
			// left open.
			SqlDataReader sqlRead=null;
			
			//NominalAnalysis Details
			DataTable dtNominalAnalysis = null;
            // Holds the supplier invoices chosen for auto-allocation, one row per invoice with the
            // share of this payment it receives. It is created before any query so every exit path
            // can dispose it, even when auto-allocation never adds its columns.
            DataTable dtPostAlloc = null;
            // Filled with the template's linked outlay rows. It is only read when there is no
            // supplier, but it is disposed on every path.
            DataTable dtLinkedOutlay = null;
			// Built only on the cost-centre auto-allocation path; it stays null otherwise, which
			// is why the disposal steps check it first.
			DataTable dtCCSplit = null;
			// Counts cost-centre rows within one invoice, so the last row can take the rounding
			// remainder.
			int intRow = 0;
			int intNewID = 0;
			int intTranNo = 0;
            int intBatchNo = 0;
			// dblToAllocate is the unallocated balance of the invoice being read. dblRemaining
			// first holds the payment amount not yet allocated. On the cost-centre path it is then
			// reused, once per invoice, for the allocation left to spread over that invoice's cost
			// centres.
			double dblToAllocate=0.0 ;
			double dblRemaining = 0.0;
			// Charge minus cost for the current linked outlay row; reset for each row before it is
			// worked out.
			double MarkupAmt = 0.0;
			// These four are filled from the SETTINGS row in the supplier branch and keep these
			// zero defaults when no row is found.
			int intSuspenseCCID = 0;
            int intSplitCCID = 0;
            double dblSplitAmount = 0.0;
            int intCostCentreID = 0;
            // Set per analysis row to "Yes" or "No" and passed as a text flag to each split.
            string strLinkedOutlay = "";

            // Every return path below puts the cursor back to Default, including the failure
            // returns and the catch block.
            Cursor.Current = Cursors.WaitCursor;
			// Fetch The Data
			//===============

			try
			{
				// If the Connection property reports an open connection it is closed before
				// sqlConn is opened for this run.
				if(Connection.State == ConnectionState.Open)
				{
					Connection.Close();
				}
				// Setup The Connection and the transaction
				//=========================================
				sqlConn.Open();

				// All statements below run through sqlComm enlisted in this transaction. SqlClient
				// rejects a command on a connection with a pending local transaction unless the
				// command carries that transaction.
				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.Transaction = sqlTran;
				// Tells the finally block that a transaction was started; the flag is cleared
				// there on every exit.
				boolInTran = true;

                dtPostAlloc = new DataTable();
				// Get New IDs
				//=============

				intTranNo = Functions.GetMaxID(sqlComm, "LastPaymentTranNo");

                // Sets the template ID on the instance before FetchData, which takes no argument.
                intID = RecPaymentID;
				// FetchData loads the template fields used below. When it fails, or a split below
				// fails, the finally block rolls the transaction back.
				if(!FetchData())
				{
					return false;
				}
				//= Fetch the transaction =====================================================

				dtLinkedOutlay = FetchLinkedOutlayData(RecPaymentID);
				// Loaded for every run, though only the no-supplier branch walks its rows.
				dtNominalAnalysis = FetchNominalAnalysisData();
				
				// Insert into Journal 
				//=====================

				strSQL="INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, PayType, TranDate, PeriodNo, ";
				strSQL+="TranType, TranSubType, SupplierID, NominalID, AnalysisID, ";
				strSQL+="Debit, Credit, NetAmount, VATAmount, GrossAmount, DiscAmount, ";
				strSQL+="VATID, VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
				strSQL+="CreatedOn, ConvDebit, ConvCredit, ConvNetAmount, ConvVATAmount, ConvGrossAmount, ConvGrossAmount1) ";
				strSQL+="Values (@TranID, @DocNo, @DocDate, @RefNo, @PayType, @TranDate, @PeriodNo, ";
				strSQL+="@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, ";
				strSQL+="@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @DiscAmount, ";
				strSQL+="@VATID, @VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
				strSQL+="@CreatedOn, @ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVATAmount, @ConvGrossAmount, @ConvGrossAmount1 ) ";
				strSQL+="SELECT @@IDENTITY AS ID";

				sqlComm.CommandText = strSQL;
				sqlComm.Parameters.Clear();
				
				// Each placeholder in the statement needs a parameter of the same name; values are
				// assigned after all are added.
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@ConvDiscAmount", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));
				
                // The document number is left empty; TranID carries the new transaction number.
                sqlComm.Parameters["@TranID"].Value = intTranNo;
                sqlComm.Parameters["@DocNo"].Value = "";
				sqlComm.Parameters["@DocDate"].Value = GenDate;
				sqlComm.Parameters["@RefNo"].Value = RefNo;
				sqlComm.Parameters["@PayType"].Value = PayType;
				sqlComm.Parameters["@TranDate"].Value = GenDate;
				sqlComm.Parameters["@PeriodNo"].Value = PeriodNo;
				sqlComm.Parameters["@TranType"].Value = "Payment";
				sqlComm.Parameters["@TranSubType"].Value = "Master Control";
				sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
				sqlComm.Parameters["@NominalID"].Value = intNominalID;
				sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
				sqlComm.Parameters["@Debit"].Value = 0;
				// The master line is a credit for the gross: net 100 plus VAT 20 gives Credit 120
				// and Debit 0.
				sqlComm.Parameters["@Credit"].Value = (dblNetAmount + dblVATAmount);
				sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;
				sqlComm.Parameters["@VATAmount"].Value = dblVATAmount;
				sqlComm.Parameters["@GrossAmount"].Value = (dblNetAmount + dblVATAmount);
                sqlComm.Parameters["@DiscAmount"].Value = dblDiscAmount;
				sqlComm.Parameters["@VATID"].Value = intVATID;
				sqlComm.Parameters["@VATRefID"].Value = 0;
                sqlComm.Parameters["@VATCode"].Value = strVATCode;
                sqlComm.Parameters["@VATRate"].Value = dblVATRate;
                sqlComm.Parameters["@Narration"].Value = strHeaderNarration;
				sqlComm.Parameters["@HeaderNarration"].Value = strHeaderNarration;
				sqlComm.Parameters["@CreatedBy"].Value = intUserID;
				sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                sqlComm.Parameters["@ConvDebit"].Value = 0;
                // Converted figures are the base amounts times dblCurrencyFactor, rounded to 2
                // places; with gross 120 and factor 1.5, ConvCredit is 180.00.
                sqlComm.Parameters["@ConvCredit"].Value = Round(((dblNetAmount + dblVATAmount) * dblCurrencyFactor), 2);
                sqlComm.Parameters["@ConvNetAmount"].Value = Round((dblNetAmount * dblCurrencyFactor), 2);
                sqlComm.Parameters["@ConvVATAmount"].Value = Round((dblVATAmount * dblCurrencyFactor), 2);
                sqlComm.Parameters["@ConvGrossAmount"].Value = Round(((dblNetAmount + dblVATAmount) * dblCurrencyFactor), 2);
				sqlComm.Parameters["@ConvDiscAmount"].Value = Round((dblDiscAmount * dblCurrencyFactor), 2);
				double dblTotal = 0;
				// ConvGrossAmount1 converts the rounded total back. With the same currency it
				// divides by dblCurrencyFactor (180.00 / 1.5 = 120.00); otherwise it divides by
				// dblSuppCurrencyFactor (180.00 / 1.2 = 150.00). dblTotal is kept for the supplier
				// balance update below.
				if(SameCurrency)
				{
					dblTotal = Round(((dblNetAmount + dblVATAmount) * dblCurrencyFactor), 2);
					sqlComm.Parameters["@ConvGrossAmount1"].Value = Round(dblTotal / dblCurrencyFactor, 2);
				}
				else
				{
					dblTotal = Round(((dblNetAmount + dblVATAmount) * dblCurrencyFactor), 2);
					sqlComm.Parameters["@ConvGrossAmount1"].Value = Round(dblTotal / dblSuppCurrencyFactor, 2);
				}
				// The reader yields the identity row produced by the trailing SELECT; if no row
				// comes back, intNewID stays 0.
				sqlRead=sqlComm.ExecuteReader();
				if(sqlRead.Read())
                    intNewID = Convert.ToInt32(sqlRead["ID"]);
				// The reader must be closed before sqlComm runs again. The nominal balance update
				// that follows is skipped when PeriodNo is 9999. The supplier balance is then
				// reduced by the same back-converted total stored in ConvGrossAmount1.
				sqlRead.Close();	

				// Update The Nominal Balance
				//===========================

                if (PeriodNo != 9999)
                    Functions.UpdateNomAnalBalance(sqlComm, intNominalID, dblNetAmount + dblVATAmount, 0);

				// Update the supplier 
				//====================
				if(SameCurrency)
					Functions.UpdateSupplierBalance(sqlComm,intSupplierID, -1*Round(dblTotal/dblCurrencyFactor, 2));
				else		
					Functions.UpdateSupplierBalance(sqlComm,intSupplierID, -1*Round(dblTotal/dblSuppCurrencyFactor, 2));

					// Add into NominalAnalysis
					//================================
				if (SupplierID <= 0)
				{
                    // This branch runs when SupplierID is zero or negative. Each analysis row with
                    // a non-zero Net becomes one split line tied to the new journal row.
                    foreach (DataRow dr in dtNominalAnalysis.Rows)
                    {
                        if (dr["Net"] != System.DBNull.Value)
                        {
                            // A null or zero Net is skipped, so empty template rows post nothing.
                            if (dr["Net"] == System.DBNull.Value || Convert.ToDouble(dr["Net"]) == 0)
                                continue;

                            // A null IsLinkedOutlay counts as "No".
                            if (dr["IsLinkedOutlay"] != System.DBNull.Value && Convert.ToBoolean(dr["IsLinkedOutlay"]))
                                strLinkedOutlay = "Yes";
                            else
                                strLinkedOutlay = "No";

                            if (!GenNomAnalSplitData(intNewID, intTranNo, GenDate, PeriodNo, Convert.ToDouble(dr["Net"]), Convert.ToDouble(dr["VATAmt"]), 0,
                                 Convert.ToInt32(dr["VATID"]), Convert.ToString(dr["VATCode"]), Convert.ToDouble(dr["VATRate"]),
                                 Convert.ToInt32(dr["NomID"]), Convert.ToInt32(dr["CostCentreID"]),
                                Convert.ToInt32(dr["VATContID"]), Convert.ToString(dr["Narr"]), strLinkedOutlay, strHeaderNarration))
                            {
                                // boolInTran is set to true above, so this cleanup block is
                                // skipped; the finally block rolls the transaction back.
                                if (!boolInTran)
                                {
                                    dtLinkedOutlay.Dispose();
                                    dtPostAlloc.Dispose();
                                    sqlTran.Rollback();
                                    sqlComm.Dispose();
                                    sqlConn.Close();
                                }
                                // Reached on a failed split; the transaction is still pending here
                                // and is undone in finally.
                                Cursor.Current = Cursors.Default;
                                return false;
                            }
                        }
                    }

                    // Add the linked outlays into WIP
                    //================================
                    if (dtLinkedOutlay.Rows.Count > 0)
                    {
                        // One batch number covers every WIP line raised in this run.
                        intBatchNo = Functions.GetMaxID(sqlComm, "LastLinkedOutlayBatchID");
                        double dblMarkupPercent = 0;
                        // Each linked outlay row with a cost becomes one WIP line plus four
                        // balance updates.
                        foreach (DataRow dr in dtLinkedOutlay.Rows)
                        {
                            // Reset per row, so a row with a null markup never inherits the
                            // previous row's percent.
                            dblMarkupPercent = 0;
                            // Rows with a null or zero cost are skipped and post nothing.
                            if (dr["CostNetAmount"] == System.DBNull.Value || Convert.ToDouble(dr["CostNetAmount"]) == 0)
                                continue;

                            if (dr["DefaultMarkupPercent"] != System.DBNull.Value)
                                dblMarkupPercent = Convert.ToDouble(dr["DefaultMarkupPercent"].ToString());

                            double dblChargeAmount = 0;
                            MarkupAmt = 0;
                            double dblCostAmount = Convert.ToDouble(dr["CostNetAmount"]);
                            // The charge is cost plus cost times percent over 100, with no
                            // rounding: cost 200 at 15 percent gives a charge of 230 and a markup
                            // of 30.
                            dblChargeAmount = dblCostAmount + dblCostAmount * dblMarkupPercent * 0.01;
                            MarkupAmt = dblChargeAmount - dblCostAmount;

                            // The WIP line records both the charged amount and the cost amount,
                            // plus the markup percent and amount used.
                            strSQL = "INSERT INTO WIP (TranType, TranSubType, BatchID, BatchNo, YrPrefix, StaffID, ";
                            strSQL += "PostDate, RefNo, BatchTotal, CheckTotal, ChequeNo, Narration,  ";
                            strSQL += "TranDate, ClientID, JobID, CostCentreID, WIPDrID, WIPCrID, Units, Rate,  ";
                            strSQL += "NetAmount, GrossAmount, VATCode, VATRate, VATAmount, Passed, HeaderPassed, ";
                            strSQL += "ExpenseType, LinkedOutlayRefID, CreatedBy, CreatedOn,CostNetAmount,CostGrossAmount,CostVATAmount,MarkupPercent,MarkupAmount) ";
                            strSQL += "VALUES (@TranType, @TranSubType, @BatchID, @BatchNo, @YrPrefix, @StaffID, ";
                            strSQL += "@PostDate, @RefNo, @BatchTotal, @CheckTotal, @ChequeNo, @Narration,  ";
                            strSQL += "@TranDate, @ClientID, @JobID, @CostCentreID, @WIPDrID, @WIPCrID, @Units, @Rate, ";
                            strSQL += "@NetAmount, @GrossAmount, @VATCode, @VATRate, @VATAmount, @Passed, @HeaderPassed, ";
                            strSQL += "@ExpenseType, @LinkedOutlayRefID, @CreatedBy, @CreatedOn,@CostNetAmount,@CostGrossAmount,@CostVATAmount,@MarkupPercent,@MarkupAmount) ";

                            sqlComm.CommandText = strSQL;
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

                            sqlComm.Parameters["@TranType"].Value = "Expense";
                            sqlComm.Parameters["@TranSubType"].Value = "Linked";
                            // BatchID takes the batch number as a number, and BatchNo stores it as
                            // readable text.
                            sqlComm.Parameters["@BatchID"].Value = intBatchNo;
                            sqlComm.Parameters["@BatchNo"].Value = "Linked Outlay Batch No. " + intBatchNo.ToString();
                            // YrPrefix is the calendar year of GenDate.
                            sqlComm.Parameters["@YrPrefix"].Value = GenDate.Year;
                            // StaffID, ClientID, JobID, CostCentreID, WIPID and WIPOutLayContID
                            // are converted with Convert.ToInt32, so a null in any of them throws
                            // and the run rolls back.
                            sqlComm.Parameters["@StaffID"].Value = Convert.ToInt32(dr["StaffID"]);
                            sqlComm.Parameters["@PostDate"].Value = GenDate;
                            sqlComm.Parameters["@RefNo"].Value = strRefNo;
                            // Batch and check totals carry the whole payment's gross, not this
                            // line's charge.
                            sqlComm.Parameters["@BatchTotal"].Value = (dblNetAmount + dblVATAmount);
                            sqlComm.Parameters["@CheckTotal"].Value = (dblNetAmount + dblVATAmount);
                            sqlComm.Parameters["@ChequeNo"].Value = "";
                            sqlComm.Parameters["@Narration"].Value = Convert.ToString(dr["Notes"]).Trim();
                            sqlComm.Parameters["@TranDate"].Value = GenDate;
                            sqlComm.Parameters["@ClientID"].Value = Convert.ToInt32(dr["ClientID"]);
                            sqlComm.Parameters["@JobID"].Value = Convert.ToInt32(dr["JobID"]);
                            sqlComm.Parameters["@CostCentreID"].Value = Convert.ToInt32(dr["CostCentreID"]);
                            sqlComm.Parameters["@WIPDrID"].Value = Convert.ToInt32(dr["WIPID"]);
                            sqlComm.Parameters["@WIPCrID"].Value = Convert.ToInt32(dr["WIPOutLayContID"]);
                            sqlComm.Parameters["@Units"].Value = 0;
                            sqlComm.Parameters["@Rate"].Value = 0;
                            // The charge is stored as both net and gross, with VAT set to zero.
                            sqlComm.Parameters["@NetAmount"].Value = dblChargeAmount;
                            sqlComm.Parameters["@GrossAmount"].Value = dblChargeAmount;
                            sqlComm.Parameters["@VATCode"].Value = "";
                            sqlComm.Parameters["@VATRate"].Value = 0;
                            sqlComm.Parameters["@VATAmount"].Value = 0;
                            sqlComm.Parameters["@Passed"].Value = "Yes";
                            sqlComm.Parameters["@HeaderPassed"].Value = "Yes";
                            // A positive staff ID marks the expense as Direct; zero or negative
                            // marks it Indirect.
                            if (Convert.ToInt32(dr["StaffID"]) > 0)
                                sqlComm.Parameters["@ExpenseType"].Value = "Direct";
                            else
                                sqlComm.Parameters["@ExpenseType"].Value = "Indirect";
                            // Links this WIP line back to the journal row inserted above.
                            sqlComm.Parameters["@LinkedOutlayRefID"].Value = intNewID;
                            sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                            sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                            sqlComm.Parameters["@CostGrossAmount"].Value = dblCostAmount;
                            sqlComm.Parameters["@CostNetAmount"].Value = dblCostAmount;
                            sqlComm.Parameters["@CostVATAmount"].Value = 0;
                            sqlComm.Parameters["@MarkupPercent"].Value = dblMarkupPercent;
                            sqlComm.Parameters["@MarkupAmount"].Value = MarkupAmt;
                            sqlComm.ExecuteNonQuery();

                            // Client and job WIP balances rise by the charge. UpdateWIPAnalBalance
                            // is then called twice with the charge in opposite argument positions,
                            // once for the WIPID account and once for WIPOutLayContID, so each
                            // side of the entry is recorded.
                            Functions.UpdateClientWIPBalance(sqlComm, Convert.ToInt32(dr["ClientID"]), dblChargeAmount);
                            Functions.UpdateJobWIPBalance(sqlComm, Convert.ToInt32(dr["JobID"]), dblChargeAmount);
                            Functions.UpdateWIPAnalBalance(sqlComm, Convert.ToInt32(dr["WIPID"]), 0, dblChargeAmount);
                            Functions.UpdateWIPAnalBalance(sqlComm, Convert.ToInt32(dr["WIPOutLayContID"]), dblChargeAmount, 0);
                        }
                    }
                }

				// This branch runs when SupplierID is positive. The payment is posted against the
				// purchase ledger control account from settings and may be allocated to open
				// invoices.
				if (SupplierID > 0)
				{
					// Only the first settings row is read. If there is none, the four values keep
					// their defaults, so strUseCostCentre matches neither "Yes" nor "No" and the
					// final else branch posts at cost centre 0.
					strSQL = "SELECT PurchLedgCont, SuspenseCCID, UseCostCentre, CostCentreID FROM SETTINGS ";
					sqlComm.CommandText = strSQL;
					sqlComm.Parameters.Clear();
					sqlRead=sqlComm.ExecuteReader();

					int intPurchNomID = 0;
					string strUseCostCentre = "";
                    if (sqlRead.Read())
                    {
                        intPurchNomID = Convert.ToInt32(sqlRead["PurchLedgCont"]);
                        intSuspenseCCID = Convert.ToInt32(sqlRead["SuspenseCCID"]);
                        strUseCostCentre = Convert.ToString(sqlRead["UseCostCentre"]);
                        intCostCentreID = Convert.ToInt32(sqlRead["CostCentreID"]);
                    }

                    sqlRead.Close();
                    // When cost centres are turned off, the lowest existing cost centre ID
                    // replaces the settings value.
                    if (strUseCostCentre == "No")
                    {
                        strSQL = "SELECT min(ID) ID FROM COSTCENTRE ";
                        sqlComm.CommandText = strSQL;
                        sqlComm.Parameters.Clear();
                        sqlRead = sqlComm.ExecuteReader();
                        if (sqlRead.Read())
                        {
                            // MIN returns NULL on an empty table, and in that case the settings
                            // value is left in place.
                            if (sqlRead["ID"] != System.DBNull.Value)
                                intCostCentreID = Convert.ToInt32(sqlRead["ID"]);
                        }
                        sqlRead.Close();
                        // A default cost centre is created only when the MIN lookup found nothing
                        // and the settings value was 0. Its identity is read back the same way as
                        // the journal row's.
                        if (intCostCentreID == 0)
                        {
                            strSQL = "INSERT INTO CostCentre(Code, Description) ";
                            strSQL += "Values (@Code, @Description) ";
                            strSQL += "SELECT @@IDENTITY AS ID";

                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Clear();

                            sqlComm.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
                            sqlComm.Parameters["@Code"].Value = "000";
                            sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                            sqlComm.Parameters["@Description"].Value = "Default Cost Centre";
                            sqlRead = sqlComm.ExecuteReader();
                            if (sqlRead.Read())
                                intCostCentreID = Convert.ToInt32(sqlRead["ID"]);
                            sqlRead.Close();
                        }
                    }
					
					// The amount to allocate starts at the member GrossAmount. If auto-allocation
					// is off, it stays at that full value for the steps below.
					dblRemaining = GrossAmount;	

					if (strAutoAllocate == "Yes")
					{
                        // Selects the supplier's open debit documents: purchase invoices and
                        // debit-type purchase journals, master control lines only, whose
                        // AllocAmount is below Credit. They are used up in whatever order the
                        // query returns them.
                        strSQL = "SELECT ID, TranID, TranType, TranDate, GrossAmount, AllocAmount  ";
                        strSQL += "FROM JOURNAL WHERE (TranType = 'Purchase Invoice'  ";
                        strSQL += "OR (TranType = 'Purchase Journal' AND (Purpose = 'Debit' OR Purpose = 'Op. Bal (Dr.)' OR Purpose = 'OpBal(Dr)NoVAT'))) ";
                        strSQL += "AND TranSubType = 'Master Control' AND AllocAmount < Credit ";
						strSQL += "AND SupplierID = @SupplierID ";

						sqlComm.CommandText = strSQL;
						sqlComm.Parameters.Clear();

						sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
						sqlComm.Parameters["@SupplierID"].Value = intSupplierID;

						sqlRead = sqlComm.ExecuteReader();

						// Amount holds the invoice's gross, and AllocAmount holds the share of
						// this payment given to it; the split step below uses the ratio of the
						// two.
						dtPostAlloc.Columns.Add("ID", System.Type.GetType("System.Int32"));
						dtPostAlloc.Columns.Add("TranID", System.Type.GetType("System.Int32"));
						dtPostAlloc.Columns.Add("TranType", System.Type.GetType("System.String"));
						dtPostAlloc.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
						dtPostAlloc.Columns.Add("Amount", System.Type.GetType("System.Double"));
						dtPostAlloc.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
						
						// Example: a payment of 500 against open balances of 300 then 400. The
						// first invoice takes 300, leaving 200. The second has 200 <= 400, so it
						// takes 200, the remainder becomes 0 and the loop stops.
						while(sqlRead.Read())
						{
							dblToAllocate = Convert.ToDouble(sqlRead["GrossAmount"]) - Convert.ToDouble(sqlRead["AllocAmount"]);

							// Checked before a row is added, so an exhausted payment adds no
							// zero-amount allocation.
							if (dblRemaining <= 0)
								break;
							
							// A payment that fits in this invoice's open balance is taken in full
							// here, and reading stops.
							if(dblRemaining <= dblToAllocate)
							{
								dtPostAlloc.Rows.Add(new object[] {Convert.ToInt32(sqlRead["ID"]),
								Convert.ToInt32(sqlRead["TranID"]), Convert.ToString(sqlRead["TranType"]), Convert.ToDateTime(sqlRead["TranDate"]), Convert.ToDouble(sqlRead["GrossAmount"]), dblRemaining});
								dblRemaining = 0;
								break;
							}
							else
							{
								dtPostAlloc.Rows.Add(new object[] {Convert.ToInt32(sqlRead["ID"]),
								Convert.ToInt32(sqlRead["TranID"]), Convert.ToString(sqlRead["TranType"]), Convert.ToDateTime(sqlRead["TranDate"]), 
								Convert.ToDouble(sqlRead["GrossAmount"]), dblToAllocate});
							}
							// Only reached when the invoice balance was smaller than the
							// remainder, so the result stays positive.
							dblRemaining = dblRemaining - dblToAllocate;
						}
						sqlRead.Close();
					}

                    // With cost centres on, any unallocated part goes to the suspense cost centre,
                    // and each allocated part is split across the cost centres of the invoice it
                    // pays.
                    if (strUseCostCentre == "Yes")
                    {
                        // The remainder, which is all of GrossAmount when auto-allocation is off,
                        // is posted to the purchase ledger control at the suspense cost centre
                        // with no VAT.
                        if (dblRemaining > 0)
                        {
                            if (!GenNomAnalSplitData(intNewID, intTranNo, GenDate, PeriodNo, dblRemaining, 0, 0, 0, "",
                               0, intPurchNomID, intSuspenseCCID, 0, Narration, "No", HeaderNarration))
                            {
                                if (!boolInTran)
                                {
                                    dtLinkedOutlay.Dispose();
                                    dtPostAlloc.Dispose();
                                    sqlTran.Rollback();
                                    sqlComm.Dispose();
                                    sqlConn.Close();
                                }
                                Cursor.Current = Cursors.Default;
                                return false;
                            }

                        }
                        if (strAutoAllocate == "Yes")
                        {
                            // The Amount column is typed Decimal; each value added is converted to
                            // it as the row is stored.
                            dtCCSplit = new DataTable();
                            dtCCSplit.Columns.Add("ID", System.Type.GetType("System.Int32"));
                            dtCCSplit.Columns.Add("CostCentreID", System.Type.GetType("System.String"));
                            dtCCSplit.Columns.Add("Amount", System.Type.GetType("System.Decimal"));

                            foreach (DataRow drAlloc in dtPostAlloc.Rows)
                            {
                                // Reads the invoice's Control lines, one per cost centre, whose
                                // gross amounts give the proportions for splitting this
                                // allocation.
                                strSQL = "SELECT ID, TranID, CostCentreID, GrossAmount FROM Journal ";
                                strSQL += "WHERE TranID = @TranID AND TranType = @TranType ";
                                strSQL += "AND TranSubType = 'Control' ";

                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();

                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters["@TranID"].Value = Convert.ToInt32(drAlloc["TranID"]);
                                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                                sqlComm.Parameters["@TranType"].Value = Convert.ToString(drAlloc["TranType"]);
                                sqlRead = sqlComm.ExecuteReader();

                                // Cleared for each invoice, so the split only ever uses the
                                // current invoice's lines.
                                dtCCSplit.Rows.Clear();
                                while (sqlRead.Read())
                                {
                                    dtCCSplit.Rows.Add(new object[] {Convert.ToInt32(sqlRead["ID"]),
                                    Convert.ToInt32(sqlRead["CostCentreID"]), Convert.ToDouble(sqlRead["GrossAmount"])});
                                }
                                sqlRead.Close();

                                // Split the allocation across the invoice's cost centres
                                intRow = 0;
                                dblRemaining = Convert.ToDouble(drAlloc["AllocAmount"]);
                                foreach (DataRow drSplit in dtCCSplit.Rows)
                                {
                                    intRow++;
                                    intSplitCCID = Convert.ToInt32(drSplit["CostCentreID"]);
                                    // Every row but the last gets its rounded proportional share,
                                    // and the last takes what is left, so the parts add up exactly
                                    // to the allocation. Example: 200 allocated to an invoice of
                                    // 300 with lines of 100, 150 and 50 gives 66.67 and 100.00,
                                    // and the last line gets 33.33.
                                    if (intRow == dtCCSplit.Rows.Count)
                                    {
                                        dblSplitAmount = dblRemaining;
                                    }
                                    else
                                    {
                                        dblSplitAmount = Round(Convert.ToDouble(drSplit["Amount"]) * Convert.ToDouble(drAlloc["AllocAmount"]) / Convert.ToDouble(drAlloc["Amount"]), 2);
                                        dblRemaining -= dblSplitAmount;
                                    }

                                    // Unlike the remainder and analysis calls, which pass 0, this
                                    // call passes the split amount both as the amount and as the
                                    // seventh argument.
                                    if (!GenNomAnalSplitData(intNewID, intTranNo, GenDate, PeriodNo, dblSplitAmount, 0, dblSplitAmount, 0, "",
                                       0, intPurchNomID, intSplitCCID, 0, Narration, "No", HeaderNarration))
                                    {
                                        if (!boolInTran)
                                        {
                                            dtLinkedOutlay.Dispose();
                                            dtPostAlloc.Dispose();
                                            sqlTran.Rollback();
                                            sqlComm.Dispose();
                                            sqlConn.Close();
                                        }
                                        Cursor.Current = Cursors.Default;
                                        return false;
                                    }
                                }

                                // Records the allocation with the invoice as the document side and
                                // this payment as the adjusting side. ConvAmount is stored equal
                                // to Amount, with no currency factor applied.
                                strSQL = "INSERT INTO Allocation (DocID, DocTranType, DocTranDate, AdjID, ";
                                strSQL += "AdjTranType, AdjTranDate, Amount, Discount, ConvAmount, ConvDiscount, CreatedBy, CreatedOn) ";
                                strSQL += "VALUES (@DocID, @DocTranType, @DocTranDate, @AdjID, ";
                                strSQL += "@AdjTranType, @AdjTranDate, @Amount, @Discount, @ConvAmount, @ConvDiscount, @CreatedBy, @CreatedOn) ";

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
                                sqlComm.Parameters.Add(new SqlParameter("@ConvAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@ConvDiscount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));


                                sqlComm.Parameters["@DocID"].Value = Convert.ToInt32(drAlloc["ID"]);
                                sqlComm.Parameters["@DocTranType"].Value = Convert.ToString(drAlloc["TranType"]);
                                sqlComm.Parameters["@DocTranDate"].Value = Convert.ToDateTime(drAlloc["TranDate"]);
                                sqlComm.Parameters["@AdjID"].Value = intNewID;
                                sqlComm.Parameters["@AdjTranType"].Value = "Payment";
                                sqlComm.Parameters["@AdjTranDate"].Value = GenDate;
                                sqlComm.Parameters["@Amount"].Value = Convert.ToDouble(drAlloc["AllocAmount"]);
                                sqlComm.Parameters["@Discount"].Value = 0;
                                sqlComm.Parameters["@ConvAmount"].Value = Convert.ToDouble(drAlloc["AllocAmount"]);
                                sqlComm.Parameters["@ConvDiscount"].Value = 0;
                                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                                sqlComm.ExecuteNonQuery();

                                // Raising the invoice's master AllocAmount is what the
                                // open-invoice query compares with Credit. A fully paid invoice
                                // therefore drops out of later runs.
                                strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                                strSQL += "WHERE ID = @ID ";

                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();

                                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                                sqlComm.Parameters["@AllocAmount"].Value = Convert.ToDouble(drAlloc["AllocAmount"]);
                                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                                sqlComm.Parameters["@ID"].Value = Convert.ToInt32(drAlloc["ID"]);
                                sqlComm.ExecuteNonQuery();

                                // Each Control line of the invoice is raised by its own rounded
                                // proportion, worked out the same way as the non-last split
                                // amounts above.
                                foreach (DataRow drSplit in dtCCSplit.Rows)
                                {
                                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                                    strSQL += "WHERE ID = @ID ";

                                    sqlComm.CommandText = strSQL;
                                    sqlComm.Parameters.Clear();

                                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                                    sqlComm.Parameters["@AllocAmount"].Value = Round(Convert.ToDouble(drSplit["Amount"]) * Convert.ToDouble(drAlloc["AllocAmount"]) / Convert.ToDouble(drAlloc["Amount"]), 2);
                                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                                    sqlComm.Parameters["@ID"].Value = Convert.ToInt32(drSplit["ID"]);
                                    sqlComm.ExecuteNonQuery();
                                }
                                dtCCSplit.Dispose();

                                // The payment's own journal row grows by each invoice's
                                // allocation, so it ends at the total allocated.
                                strSQL = "UPDATE JOURNAL SET AllocAmount = AllocAmount + @AllocAmount ";
                                strSQL += "WHERE ID = @ID ";

                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();

                                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                                sqlComm.Parameters["@AllocAmount"].Value = Convert.ToDouble(drAlloc["AllocAmount"]);
                                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                                sqlComm.Parameters["@ID"].Value = intNewID;
                                sqlComm.ExecuteNonQuery();
                            }
                        }
                    }
                    else
                    {
                        // With cost centres not set to "Yes", the whole GrossAmount, if positive,
                        // goes to the purchase ledger control at one cost centre. That is the
                        // lowest existing cost centre when they are off, or the settings value
                        // otherwise.
                        if (GrossAmount > 0)
                        {
                            if (!GenNomAnalSplitData(intNewID, intTranNo, GenDate, PeriodNo, GrossAmount, 0, 0, 0, "",
                               0, intPurchNomID, intCostCentreID, 0, Narration, "No", HeaderNarration))
                            {
                                if (!boolInTran)
                                {
                                    dtLinkedOutlay.Dispose();
                                    dtPostAlloc.Dispose();
                                    sqlTran.Rollback();
                                    sqlComm.Dispose();
                                    sqlConn.Close();
                                }
                                Cursor.Current = Cursors.Default;
                                return false;
                            }

                        }

                        // When auto-allocation is off, dtPostAlloc has no rows and this loop does
                        // nothing.
                        foreach (DataRow dr in dtPostAlloc.Rows)
                        {
                            strSQL = "INSERT INTO Allocation (DocID, DocTranType, DocTranDate, AdjID, ";
                            strSQL += "AdjTranType, AdjTranDate, Amount, Discount, ConvAmount, ConvDiscount, CreatedBy, CreatedOn) ";
                            strSQL += "VALUES (@DocID, @DocTranType, @DocTranDate, @AdjID, ";
                            strSQL += "@AdjTranType, @AdjTranDate, @Amount, @Discount, @ConvAmount, @ConvDiscount, @CreatedBy, @CreatedOn) ";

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
                            sqlComm.Parameters.Add(new SqlParameter("@ConvAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@ConvDiscount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));


                            sqlComm.Parameters["@DocID"].Value = Convert.ToInt32(dr["ID"]);
                            sqlComm.Parameters["@DocTranType"].Value = Convert.ToString(dr["TranType"]);
                            sqlComm.Parameters["@DocTranDate"].Value = Convert.ToDateTime(dr["TranDate"]);
                            sqlComm.Parameters["@AdjID"].Value = intNewID;
                            sqlComm.Parameters["@AdjTranType"].Value = "Payment";
                            sqlComm.Parameters["@AdjTranDate"].Value = GenDate;
                            sqlComm.Parameters["@Amount"].Value = Convert.ToDouble(dr["AllocAmount"]);
                            sqlComm.Parameters["@Discount"].Value = 0;
                            sqlComm.Parameters["@ConvAmount"].Value = Convert.ToDouble(dr["AllocAmount"]);
                            sqlComm.Parameters["@ConvDiscount"].Value = 0;
                            sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                            sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                            sqlComm.ExecuteNonQuery();

                            // Raises the invoice's master line by its allocation, which takes it
                            // out of later open-invoice queries once fully paid.
                            strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                            strSQL += "WHERE ID = @ID ";

                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Clear();

                            sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                            sqlComm.Parameters["@AllocAmount"].Value = Convert.ToDouble(dr["AllocAmount"]);
                            sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                            sqlComm.Parameters["@ID"].Value = Convert.ToInt32(dr["ID"]);
                            sqlComm.ExecuteNonQuery();

                            // This update matches every Control line of the invoice by TranID and
                            // TranType, and each matched line is raised by the full allocation
                            // amount.
                            strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                            strSQL += "WHERE TranID = @TranID  AND TranType = @TranType AND TranSubType = 'Control'";

                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Clear();

                            sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                            sqlComm.Parameters["@AllocAmount"].Value = Convert.ToDouble(dr["AllocAmount"]);
                            sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = Convert.ToInt32(dr["TranID"]);
                            sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                            sqlComm.Parameters["@TranType"].Value = Convert.ToString(dr["TranType"]);
                            sqlComm.ExecuteNonQuery();
                        }

                        // Sets the payment row's allocated total outright. For example, a 500
                        // payment with 0 left unallocated stores 500; with auto-allocation off,
                        // dblRemaining still equals GrossAmount, so 0 is stored.
                        strSQL = "UPDATE JOURNAL SET AllocAmount = @AllocAmount ";
                        strSQL += "WHERE ID = @ID ";

                        sqlComm.CommandText = strSQL;
                        sqlComm.Parameters.Clear();

                        sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                        sqlComm.Parameters["@AllocAmount"].Value = GrossAmount - dblRemaining;
                        sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        sqlComm.Parameters["@ID"].Value = intNewID;
                        sqlComm.ExecuteNonQuery();
                    }
					
				}
                // Runs on both branches. It stamps GenDate as the template's last entry and adds
                // one to its posted count, choosing the template by the member intTranID with
                // TranType Payment.
                strSQL = "UPDATE RecurringJournal SET LastEntry = @LastEntry, EntriesPosted = EntriesPosted + 1 ";
				strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";

				sqlComm.CommandText = strSQL;
				sqlComm.Parameters.Clear();
                
                sqlComm.Parameters.Add(new SqlParameter("@LastEntry", SqlDbType.DateTime));
				sqlComm.Parameters["@LastEntry"].Value = GenDate;
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = intTranID;
				sqlComm.ExecuteNonQuery();
					
                // dtCCSplit only exists on the cost-centre auto-allocation path, hence its null
                // check.
                dtPostAlloc.Dispose();
                if (dtCCSplit != null)
                    dtCCSplit.Dispose();
                dtLinkedOutlay.Dispose();
				dtNominalAnalysis.Dispose();
                
				// Once Commit succeeds, the transaction no longer reports a connection, so the
				// finally block's rollback check is false and the commit stands.
				sqlTran.Commit();
				sqlComm.Dispose();
				this.Connection.Close();

				Cursor.Current = Cursors.Default;
				return true;
			}
			catch(Exception ex) 
			{
                // Exception.ToString keeps the type, message and stack trace for the caller.
                strErrMsg = ex.ToString();
				// The reader is closed first so the connection has no open reader when the
				// transaction is rolled back.
				if(sqlRead != null && !sqlRead.IsClosed)
				{
					sqlRead.Close();
				}
                if (dtPostAlloc != null)
                    dtPostAlloc.Dispose();
				if (dtCCSplit != null)
					dtCCSplit.Dispose();
                if (dtLinkedOutlay != null)
                    dtLinkedOutlay.Dispose();
				if (dtNominalAnalysis != null)
					dtNominalAnalysis.Dispose();

				// A transaction that has already completed reports a null Connection, and rolling
				// it back again would throw inside the catch block.
				if (sqlTran != null && sqlTran.Connection != null)
					sqlTran.Rollback();
				if (sqlComm != null)
					sqlComm.Dispose();
				this.Connection.Close();

				Cursor.Current = Cursors.Default;
				return false;
			}
			finally
			{
				// An early return leaves the transaction pending: undo it and end the in-transaction state.
				if (boolInTran && sqlTran != null && sqlTran.Connection != null)
				{
					sqlTran.Rollback();
					sqlComm.Dispose();
					this.Connection.Close();
				}
				// Cleared on every exit, whether success, failure return or exception, so the next
				// call starts with the flag off.
				boolInTran = false;
			}
		}
		#endregion 
	}
	#endregion
}

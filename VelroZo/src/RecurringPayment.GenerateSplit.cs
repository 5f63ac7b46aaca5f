/*
 * Posts one split of a recurring payment to the Journal table as balanced double-entry rows and
 * keeps nominal balances in step. The method writes up to three rows: an optional VAT row, then an
 * analysis row, then a control row, all tagged with the payment's TranID and the split's
 * CostCentreID. It returns true on success, or false with the exception text in strErrMsg. All
 * work goes through the class-wide sqlConn, sqlTran and sqlComm. When boolInTran is false the
 * method opens and commits its own transaction; otherwise it runs inside the caller's transaction
 * and leaves commit or rollback to the caller. Supplier, nominal, user, reference and currency
 * values come from class fields, so the caller must set them first.
 */
using System;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class RecurringPayment
	{
		/// <summary>
		/// For a split with net 100 and VAT 20, it debits 20 to VATControlID, debits 100 to
		/// AnalysisID and credits 120 on the control row, so each call keeps the entries balanced.
		/// SplitAllocAmt reaches only the control row's AllocAmount, and IsLinkedOutlay is stored
		/// only when intSupplierID is not positive. Calling it again for the same TranID and
		/// CostCentreID adds to the existing control row, and with a supplier also to the existing
		/// analysis row, instead of inserting another. VAT rows are inserted afresh on every call.
		/// Both nominal balance updates are skipped when PaymentPeriodNo is 9999.
		/// </summary>
		private bool GenNomAnalSplitData(int PaymentID,int PaymentTranID,DateTime PaymentTranDate,int
			PaymentPeriodNo,double SplitNetAmount,double SplitVATAmount,double SplitAllocAmt,
			int VATID,string VATCode,double VATRate,int AnalysisID,int CostCentreID,int VATControlID,
			string Notes,string IsLinkedOutlay,string strHNotes)
		{
			string SQL;
			// v_id holds the identity of the VAT row written by this call. It stays 0 when VATID
			// is not positive, and that 0 is what the analysis rows then store as VATRefID.
			// rec_count is reused by both existence checks.
			int v_id = 0,rec_count;
			// Declared outside the try so the catch block can close a reader that a failure left
			// open.
			SqlDataReader drSQL = null;

			// The wait cursor is reset to Default on both the success and the failure return, so
			// any new exit path must reset it too.
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;			
		
			try
			{
				// A stand-alone call builds its own transaction. An open sqlConn is closed and
				// reopened, so the method always starts from a newly opened connection, and a new
				// sqlComm bound to the new transaction replaces the field. When boolInTran is
				// true, sqlComm must already be bound to the caller's open connection and
				// transaction.
				if(!boolInTran)
								{
					if(sqlConn.State == System.Data.ConnectionState.Open)
					{
						sqlConn.Close();
					}
					sqlConn.Open();
					// While a transaction is pending on a connection, every command on that
					// connection must have its Transaction set, which is why the new command is
					// assigned sqlTran before any statement runs.
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;	
					sqlComm.Transaction = sqlTran;			
				}
				// A VAT row is written only for a positive VATID. Otherwise no VAT row exists, the
				// VAT control balance is left alone, and v_id remains 0.
				if(VATID > 0)
				{
					v_id = 0;

					SQL  = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, PayType, TranDate, PeriodNo, ";
					SQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
					SQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
					SQL += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
					SQL += "CreatedOn, ConvDebit, ConvCredit, ConvNetAmount, ConvVATAmount, ConvGrossAmount, ConvGrossAmount1) ";

					SQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @PayType, @TranDate, @PeriodNo, ";
					SQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
					SQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
					SQL += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
					SQL += "@CreatedOn, @ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVATAmount, @ConvGrossAmount, @ConvGrossAmount1) ";
					// Appending SELECT @@IDENTITY to the same batch returns the new row's identity
					// as a result set, which is why this insert runs through ExecuteReader.
					// @@IDENTITY is the last identity generated in the session, including one
					// created by a trigger.
					SQL += "SELECT @@IDENTITY AS ID";
					
					sqlComm.CommandText = SQL;
		
					// sqlComm is shared by every statement in the method, so each statement clears
					// the collection and adds its own set. This keeps names from the previous
					// statement from carrying over.
					sqlComm.Parameters.Clear();

					//Add the Parameters
					sqlComm.Parameters.Add(new SqlParameter("@TranID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@DocNo",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@DocDate",System.Data.SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@RefNo",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@PayType",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@TranDate",System.Data.SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@PeriodNo",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@TranType",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@TranSubType",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@SupplierID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@NominalID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@AnalysisID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@Debit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@Credit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@NetAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@VATAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@GrossAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@VATID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@VATRefID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@VATCode",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@VATRate",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@Narration",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@CreatedBy",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CreatedOn",System.Data.SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@ConvDebit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvDiscAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1",System.Data.SqlDbType.Float));

					// TranID, the two dates, RefNo and PayType are the same on every row this
					// method writes, which ties the VAT, analysis and control rows to one payment.
					sqlComm.Parameters["@TranID"].Value = PaymentTranID;
					sqlComm.Parameters["@DocNo"].Value = "";
					sqlComm.Parameters["@DocDate"].Value = PaymentTranDate;
					sqlComm.Parameters["@RefNo"].Value = strRefNo;
					sqlComm.Parameters["@PayType"].Value = strPayType;
					sqlComm.Parameters["@TranDate"].Value = PaymentTranDate;
					sqlComm.Parameters["@PeriodNo"].Value = PaymentPeriodNo;
					// The count queries further down find rows by these TranType and TranSubType
					// literals ('Analysis' and 'Control'), so the strings written here and there
					// must stay identical.
					sqlComm.Parameters["@TranType"].Value = "Payment";
					sqlComm.Parameters["@TranSubType"].Value = "VAT";
					sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
					// The VAT row is posted to VATControlID as its NominalID, while the AnalysisID
					// column receives the class field intNominalID. The analysis rows below follow
					// the same crossed pattern, with NominalID taking the AnalysisID argument.
					sqlComm.Parameters["@NominalID"].Value = VATControlID;
					sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
					sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
					// The VAT row is a pure debit of the VAT amount but still records the split's
					// net and gross. For example, net 100 and VAT 20 give Debit 20, NetAmount 100,
					// VATAmount 20 and GrossAmount 120.
					sqlComm.Parameters["@Debit"].Value = SplitVATAmount;
					sqlComm.Parameters["@Credit"].Value = 0;
					sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
					sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
					sqlComm.Parameters["@GrossAmount"].Value = SplitNetAmount + SplitVATAmount;
					sqlComm.Parameters["@VATID"].Value = VATID;
					sqlComm.Parameters["@VATRefID"].Value = 0;
					sqlComm.Parameters["@VATCode"].Value = VATCode;
					sqlComm.Parameters["@VATRate"].Value = VATRate;
					sqlComm.Parameters["@Narration"].Value = Notes;
					sqlComm.Parameters["@HeaderNarration"].Value = strHNotes;
					sqlComm.Parameters["@CreatedBy"].Value = intUserID;
					// DateTime.Today carries no time of day, so CreatedOn records the date only.
					sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
					// Each Conv column is the plain amount multiplied by dblCurrencyFactor and
					// passed through Round with 2. With a factor of 1.25 and VAT of 20, ConvDebit
					// is 25 and ConvGrossAmount for net 100 is 150.
					sqlComm.Parameters["@ConvDebit"].Value = Round(SplitVATAmount * dblCurrencyFactor,2);
					sqlComm.Parameters["@ConvCredit"].Value = 0;
					sqlComm.Parameters["@ConvNetAmount"].Value = Round(SplitNetAmount * dblCurrencyFactor, 2);
					sqlComm.Parameters["@ConvVATAmount"].Value = Round(SplitVATAmount * dblCurrencyFactor, 2);
					sqlComm.Parameters["@ConvGrossAmount"].Value = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2);
					sqlComm.Parameters["@ConvDiscAmount"].Value = 0;
					// ConvGrossAmount1 is computed in one of two ways. With SameCurrency, the
					// split gross is converted and then divided back by the same factor: 120 times
					// 1.25 gives 150, and 150 divided by 1.25 gives 120. Otherwise the class
					// fields dblNetAmount and dblVATAmount are used instead of the split amounts.
					// They are converted with dblCurrencyFactor and divided by
					// dblSuppCurrencyFactor: totals of 240 with factors 1.25 and 1.5 give 300,
					// then 200. The same block appears in the analysis and control inserts, so a
					// change must be copied there.
					if (SameCurrency)
					{
						double dblConvVal = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2);
						sqlComm.Parameters["@ConvGrossAmount1"].Value = Round(dblConvVal / dblCurrencyFactor, 2);
					}
					else
					{
						double dblConvVal = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
						sqlComm.Parameters["@ConvGrossAmount1"].Value = Round(dblConvVal / dblSuppCurrencyFactor, 2);
					}
					// If no row comes back, v_id stays 0. The reader is closed right after reading
					// because a connection allows only one open reader unless MARS is enabled, and
					// sqlComm is reused at once.
					drSQL = sqlComm.ExecuteReader();
					if(drSQL.Read())
						v_id = Convert.ToInt32(drSQL["ID"]);
					drSQL.Close();

					//*****************************//
					//Update the balance on Nominal//
					//Debit The VAT Control Acc    //
					//*****************************//
					if(PaymentPeriodNo != 9999)
						Functions.UpdateNomAnalBalance(sqlComm,VATControlID,0,SplitVATAmount);
				}
				// With a positive intSupplierID, analysis rows are merged so there is one row per
				// TranID and CostCentreID, which is either inserted or incremented. Without a
				// supplier, the else branch inserts a new analysis row on every call.
				if(intSupplierID > 0)
				{
					//*****************************//
					//Check if the Analysis Rec    //
					//already Exits                //
					//*****************************//
					SQL  = "SELECT Count(ID) TotRec FROM Journal ";
					// The match uses only TranID, TranType, TranSubType and CostCentreID.
					// AnalysisID and VATID are not part of it, so a later split with the same cost
					// centre is added to the row that holds the first split's account and VAT
					// fields.
					SQL += "WHERE TranID = @TranID AND TranType = 'Payment' AND ";
					SQL += "TranSubType = 'Analysis' AND CostCentreID = @CostCentreID ";
					
					sqlComm.CommandText = SQL;
		
					sqlComm.Parameters.Clear();

					//Add the Parameters
					sqlComm.Parameters.Add(new SqlParameter("@TranID",System.Data.SqlDbType.Int));
					sqlComm.Parameters["@TranID"].Value = PaymentTranID;
					sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",System.Data.SqlDbType.Int));
					sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
					drSQL = sqlComm.ExecuteReader();
					// The count is reset before the read, so a query that returns no row counts as
					// zero and leads to an insert.
					rec_count = 0;
					if(drSQL.Read())
						rec_count = Convert.ToInt32(drSQL["TotRec"]);
					drSQL.Close();

					// No existing analysis row for this payment and cost centre, so this call
					// creates it.
					if(rec_count <= 0)
					{
						//***********************
						//Add A-Nominal Ac
						//Debit= Net
						//For analysis (customer)
						//***********************
						SQL  = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, PayType, TranDate, PeriodNo, ";
						SQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
						SQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
						SQL += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
						SQL += "CreatedOn, ConvDebit, ConvCredit, ConvNetAmount, ConvVATAmount, ConvGrossAmount, ConvGrossAmount1) ";

						SQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @PayType, @TranDate, @PeriodNo, ";
						SQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
						SQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
						SQL += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
						SQL += "@CreatedOn , @ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVATAmount, @ConvGrossAmount, @ConvGrossAmount1 ) ";

						sqlComm.CommandText = SQL;
		
						sqlComm.Parameters.Clear();

						//Add the Parameters
						sqlComm.Parameters.Add(new SqlParameter("@TranID",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@DocNo",System.Data.SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@DocDate",System.Data.SqlDbType.DateTime));
						sqlComm.Parameters.Add(new SqlParameter("@RefNo",System.Data.SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@PayType",System.Data.SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@TranDate",System.Data.SqlDbType.DateTime));
						sqlComm.Parameters.Add(new SqlParameter("@PeriodNo",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@TranType",System.Data.SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@TranSubType",System.Data.SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@SupplierID",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@NominalID",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@AnalysisID",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@Debit",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@Credit",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@NetAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@VATAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@GrossAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@VATID",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@VATRefID",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@VATCode",System.Data.SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@VATRate",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@Narration",System.Data.SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration",System.Data.SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@CreatedBy",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@CreatedOn",System.Data.SqlDbType.DateTime));
						sqlComm.Parameters.Add(new SqlParameter("@ConvDebit",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvDiscAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1",System.Data.SqlDbType.Float));

						sqlComm.Parameters["@TranID"].Value = PaymentTranID;
						sqlComm.Parameters["@DocNo"].Value = "";
						sqlComm.Parameters["@DocDate"].Value = PaymentTranDate;
						sqlComm.Parameters["@RefNo"].Value = strRefNo;
						sqlComm.Parameters["@PayType"].Value = strPayType;
						sqlComm.Parameters["@TranDate"].Value = PaymentTranDate;
						sqlComm.Parameters["@PeriodNo"].Value = PaymentPeriodNo;
						sqlComm.Parameters["@TranType"].Value = "Payment";
						sqlComm.Parameters["@TranSubType"].Value = "Analysis";
						sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
						sqlComm.Parameters["@NominalID"].Value = AnalysisID;
						sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
						sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
						// The analysis row debits the split's net amount. The VAT part is carried
						// only as information in VATAmount and GrossAmount, because the VAT debit
						// sits on the VAT row.
						sqlComm.Parameters["@Debit"].Value = SplitNetAmount;
						sqlComm.Parameters["@Credit"].Value = 0;
						sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
						sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
						sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
						sqlComm.Parameters["@VATID"].Value = VATID;
						// This links the analysis row to the VAT row inserted earlier in this
						// call. It is 0 when no VAT row was written.
						sqlComm.Parameters["@VATRefID"].Value = v_id;
						sqlComm.Parameters["@VATCode"].Value = VATCode;
						sqlComm.Parameters["@VATRate"].Value = VATRate;
						sqlComm.Parameters["@Narration"].Value = Notes;
						sqlComm.Parameters["@HeaderNarration"].Value = strHNotes;
						sqlComm.Parameters["@CreatedBy"].Value = intUserID;
						sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
						sqlComm.Parameters["@ConvDebit"].Value = Round(SplitNetAmount * dblCurrencyFactor, 2);
						sqlComm.Parameters["@ConvCredit"].Value = 0;
						sqlComm.Parameters["@ConvNetAmount"].Value = Round(SplitNetAmount * dblCurrencyFactor, 2);
						sqlComm.Parameters["@ConvVATAmount"].Value = Round(SplitVATAmount * dblCurrencyFactor, 2);
						sqlComm.Parameters["@ConvGrossAmount"].Value = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2);
						sqlComm.Parameters["@ConvDiscAmount"].Value = 0;
						if (SameCurrency)
						{
							double dblConvVal = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2);
							sqlComm.Parameters["@ConvGrossAmount1"].Value = Round(dblConvVal / dblCurrencyFactor, 2);
						}
						else
						{
							double dblConvVal = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
							sqlComm.Parameters["@ConvGrossAmount1"].Value = Round(dblConvVal / dblSuppCurrencyFactor, 2);
						}
						// ExecuteNonQuery is enough here because this insert does not ask for the
						// new identity.
						sqlComm.ExecuteNonQuery();
					}
					else
					{
						// The update adds to Debit, Credit, NetAmount, VATAmount, GrossAmount,
						// ConvDebit and ConvCredit only. ConvNetAmount, ConvVATAmount,
						// ConvGrossAmount, ConvGrossAmount1, VATRefID and the narrations keep the
						// values of the first insert. For example, a row at net 100 and VAT 20
						// that receives a split of 50 and 10 ends with Debit 150, NetAmount 150,
						// VATAmount 30 and GrossAmount 180.
						SQL  = "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
						SQL += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount,";
						SQL += "GrossAmount = GrossAmount  + @GrossAmount,ConvDebit=ConvDebit + @ConvDebit,ConvCredit=ConvCredit + @ConvCredit ";
						SQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
						SQL += "AND TranSubType = 'Analysis' AND CostCentreID = @CostCentreID ";
						sqlComm.CommandText = SQL;
		
						sqlComm.Parameters.Clear();

						//Add the Parameters
						sqlComm.Parameters.Add(new SqlParameter("@Debit",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@Credit",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@NetAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@VATAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@GrossAmount",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvDebit",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",System.Data.SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@TranID",System.Data.SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",System.Data.SqlDbType.Int));

						sqlComm.Parameters["@Debit"].Value = SplitNetAmount;
						// Credit and ConvCredit are added as 0, so only the debit side grows.
						sqlComm.Parameters["@Credit"].Value = 0;
						sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
						sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
						sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
						sqlComm.Parameters["@ConvDebit"].Value = Round(SplitNetAmount * dblCurrencyFactor,2);
						sqlComm.Parameters["@ConvCredit"].Value = 0;
						sqlComm.Parameters["@TranID"].Value = PaymentTranID;
						sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
						sqlComm.ExecuteNonQuery();
					}
				}
				else
				{
					// Without a supplier, each call inserts its own analysis row with no existence
					// check. This is the only insert that fills the LinkedOutlay column.
					SQL  = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, PayType, TranDate, PeriodNo, ";
					SQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, LinkedOutlay, ";
					SQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
					SQL += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
					SQL += "CreatedOn , ConvDebit, ConvCredit, ConvNetAmount, ConvVATAmount, ConvGrossAmount, ConvGrossAmount1 ) ";

					SQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @PayType, @TranDate, @PeriodNo, ";
					SQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, @LinkedOutlay, ";
					SQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
					SQL += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
					SQL += "@CreatedOn , @ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVATAmount, @ConvGrossAmount, @ConvGrossAmount1 ) ";

					sqlComm.CommandText = SQL;

					sqlComm.Parameters.Clear();

					//Add the Parameters
					sqlComm.Parameters.Add(new SqlParameter("@TranID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@DocNo",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@DocDate",System.Data.SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@RefNo",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@PayType",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@TranDate",System.Data.SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@PeriodNo",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@TranType",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@TranSubType",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@SupplierID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@NominalID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@AnalysisID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlay",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@Debit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@Credit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@NetAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@VATAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@GrossAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@VATID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@VATRefID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@VATCode",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@VATRate",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@Narration",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@CreatedBy",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CreatedOn",System.Data.SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@ConvDebit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvDiscAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1",System.Data.SqlDbType.Float));

					sqlComm.Parameters["@TranID"].Value = PaymentTranID;
					sqlComm.Parameters["@DocNo"].Value = "";
					sqlComm.Parameters["@DocDate"].Value = PaymentTranDate;
					sqlComm.Parameters["@RefNo"].Value = strRefNo;
					sqlComm.Parameters["@PayType"].Value = strPayType;
					sqlComm.Parameters["@TranDate"].Value = PaymentTranDate;
					sqlComm.Parameters["@PeriodNo"].Value = PaymentPeriodNo;
					sqlComm.Parameters["@TranType"].Value = "Payment";
					sqlComm.Parameters["@TranSubType"].Value = "Analysis";
					sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
					sqlComm.Parameters["@NominalID"].Value = AnalysisID;
					sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
					sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
					sqlComm.Parameters["@LinkedOutlay"].Value = IsLinkedOutlay;
					sqlComm.Parameters["@Debit"].Value = SplitNetAmount;
					sqlComm.Parameters["@Credit"].Value = 0;
					sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
					sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
					sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
					sqlComm.Parameters["@VATID"].Value = VATID;
					// When VATID is not positive, v_id is already 0, so both arms store the same
					// value as VATRefID. The VAT row identity is used only when one was created.
					if(VATID > 0)
						sqlComm.Parameters["@VATRefID"].Value = v_id;
					else
						sqlComm.Parameters["@VATRefID"].Value = 0;
					sqlComm.Parameters["@VATCode"].Value = VATCode;
					sqlComm.Parameters["@VATRate"].Value = VATRate;
					sqlComm.Parameters["@Narration"].Value = Notes;
					sqlComm.Parameters["@HeaderNarration"].Value = strHNotes;
					sqlComm.Parameters["@CreatedBy"].Value = intUserID;
					sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
					sqlComm.Parameters["@ConvDebit"].Value = SplitNetAmount;
					sqlComm.Parameters["@ConvCredit"].Value = 0;
					sqlComm.Parameters["@ConvNetAmount"].Value = SplitNetAmount;
					sqlComm.Parameters["@ConvVATAmount"].Value = SplitVATAmount;
					sqlComm.Parameters["@ConvGrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
					sqlComm.Parameters["@ConvDiscAmount"].Value = 0;
					sqlComm.Parameters["@ConvGrossAmount1"].Value = (SplitNetAmount + SplitVATAmount);
					sqlComm.ExecuteNonQuery();
				}
				//*****************************//
				//Update the balance on Nominal//
				//Debit RateID or Nominal      //
				//*****************************//
				if(PaymentPeriodNo != 9999)
					Functions.UpdateNomAnalBalance(sqlComm,AnalysisID,0,SplitNetAmount);
				//*****************************//
				//Check if the Control Rec     //
				//already Exits                //
				//*****************************//
				SQL  = "SELECT Count(ID) TotRec FROM Journal ";
				// The control row check runs on every call, whether or not there is a supplier,
				// and matches on the same TranID and CostCentreID key as the analysis check.
				SQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
				SQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";

				sqlComm.CommandText = SQL;
		
				sqlComm.Parameters.Clear();

				//Add the Parameters
				sqlComm.Parameters.Add(new SqlParameter("@TranID",System.Data.SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",System.Data.SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = PaymentTranID;
				sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
				drSQL = sqlComm.ExecuteReader();
				// As with the analysis check, a missing result counts as zero so the control row
				// is inserted.
				rec_count = 0;
				if(drSQL.Read())
					rec_count = Convert.ToInt32(drSQL["TotRec"]);
				drSQL.Close();

				// An existing control row is credited with the split's gross and has its
				// AllocAmount, net and VAT totals grown. For example, a first split of net 100,
				// VAT 20 and allocation 120 gives Credit 120. A second split of 50, 10 and 60
				// raises it to Credit 180, AllocAmount 180, NetAmount 150 and VATAmount 30.
				if(rec_count > 0)
				{
					SQL  = "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, "; 
					SQL += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
					SQL += "GrossAmount = GrossAmount + @GrossAmount, AllocAmount = AllocAmount + @AllocAmount, ";
					SQL += "DiscAmount = DiscAmount + @DiscAmount,ConvDebit=ConvDebit + @ConvDebit,ConvCredit=ConvCredit + @ConvCredit ";
					SQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
					SQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
					sqlComm.CommandText = SQL;
		
					sqlComm.Parameters.Clear();

					//Add the Parameters
					sqlComm.Parameters.Add(new SqlParameter("@TranID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@Debit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@Credit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@NetAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@VATAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@GrossAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@AllocAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@DiscAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvDebit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",System.Data.SqlDbType.Float));

					sqlComm.Parameters["@TranID"].Value = PaymentTranID;
					sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
					// Debit, DiscAmount and ConvDebit are added as 0, so those columns keep their
					// values. ConvCredit grows by the converted gross, for example 120 at a factor
					// of 1.25 adds 150.
					sqlComm.Parameters["@Debit"].Value = 0;
					sqlComm.Parameters["@Credit"].Value = (SplitNetAmount + SplitVATAmount);
					sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
					sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
					sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
					sqlComm.Parameters["@AllocAmount"].Value = SplitAllocAmt;
					sqlComm.Parameters["@DiscAmount"].Value = 0;
					sqlComm.Parameters["@ConvDebit"].Value = 0;
					sqlComm.Parameters["@ConvCredit"].Value = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2);
					sqlComm.ExecuteNonQuery();
				}
				else
				{
					// The first control row for this payment and cost centre is posted to
					// intNominalID, with intAnalysisID as its AnalysisID. It credits the gross and
					// is the balancing side of the VAT and analysis debits.
					SQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, PayType, TranDate, PeriodNo, ";
					SQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
					SQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, AllocAmount, DiscAmount, ";
					SQL += "VATID, VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, CreatedOn, ";
					SQL += "ConvDebit, ConvCredit, ConvNetAmount, ConvVatAmount, ConvGrossAmount, ConvGrossAmount1) ";
					SQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @PayType, @TranDate, @PeriodNo, ";
					SQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
					SQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @AllocAmount, @DiscAmount, ";
					SQL += "@VATID, @VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
					SQL += "@CreatedOn, @ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVatAmount, @ConvGrossAmount, @ConvGrossAmount1) ";

					sqlComm.CommandText = SQL;
		
					sqlComm.Parameters.Clear();

					//Add the Parameters
					sqlComm.Parameters.Add(new SqlParameter("@TranID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@DocNo",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@DocDate",System.Data.SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@RefNo",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@PayType",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@TranDate",System.Data.SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@PeriodNo",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@TranType",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@TranSubType",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@SupplierID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@NominalID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@AnalysisID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CostCentreID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@Debit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@Credit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@NetAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@VATAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@GrossAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@AllocAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@DiscAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@VATID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@VATRefID",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@VATCode",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@VATRate",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@Narration",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration",System.Data.SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@CreatedBy",System.Data.SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CreatedOn",System.Data.SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@ConvDebit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvVatAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount",System.Data.SqlDbType.Float));
					sqlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount1",System.Data.SqlDbType.Float));

					sqlComm.Parameters["@TranID"].Value = PaymentTranID;
					sqlComm.Parameters["@DocNo"].Value = "";
					sqlComm.Parameters["@DocDate"].Value = PaymentTranDate;
					sqlComm.Parameters["@RefNo"].Value = strRefNo;
					sqlComm.Parameters["@PayType"].Value = strPayType;
					sqlComm.Parameters["@TranDate"].Value = PaymentTranDate;
					sqlComm.Parameters["@PeriodNo"].Value = PaymentPeriodNo;
					sqlComm.Parameters["@TranType"].Value = "Payment";
					// This literal must match the 'Control' filter in the count query and the
					// update, or later splits would insert duplicate control rows.
					sqlComm.Parameters["@TranSubType"].Value = "Control";
					sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
					sqlComm.Parameters["@NominalID"].Value = intNominalID;
					sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
					sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
					sqlComm.Parameters["@Debit"].Value = 0;
					sqlComm.Parameters["@Credit"].Value = (SplitNetAmount + SplitVATAmount);
					sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
					sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
					sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
					sqlComm.Parameters["@AllocAmount"].Value = SplitAllocAmt;
					sqlComm.Parameters["@DiscAmount"].Value = 0;
					// The control row carries no VAT details, and both of its narrations use
					// strHNotes rather than the split's Notes.
					sqlComm.Parameters["@VATID"].Value = 0;
					sqlComm.Parameters["@VATRefID"].Value = 0;
					sqlComm.Parameters["@VATCode"].Value = "";
					sqlComm.Parameters["@VATRate"].Value = 0;
					sqlComm.Parameters["@Narration"].Value = strHNotes;
					sqlComm.Parameters["@HeaderNarration"].Value = strHNotes;
					sqlComm.Parameters["@CreatedBy"].Value = intUserID;
					sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
					sqlComm.Parameters["@ConvDebit"].Value = 0;
					sqlComm.Parameters["@ConvCredit"].Value = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2);
					sqlComm.Parameters["@ConvNetAmount"].Value = Round(SplitNetAmount * dblCurrencyFactor, 2);
					sqlComm.Parameters["@ConvVATAmount"].Value = Round(SplitVATAmount * dblCurrencyFactor, 2);
					sqlComm.Parameters["@ConvGrossAmount"].Value = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2);
					sqlComm.Parameters["@ConvGrossAmount1"].Value = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2);

					if (SameCurrency)
					{
						double dblConvVal = Round((SplitNetAmount + SplitVATAmount) * dblCurrencyFactor, 2);
						sqlComm.Parameters["@ConvGrossAmount1"].Value = Round(dblConvVal / dblCurrencyFactor, 2);
					}
					else
					{
						double dblConvVal = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
						sqlComm.Parameters["@ConvGrossAmount1"].Value = Round(dblConvVal / dblSuppCurrencyFactor, 2);
					}

					sqlComm.ExecuteNonQuery();
				}
				// Only a transaction opened by this method is committed here, after which the
				// command is disposed and the connection closed. When boolInTran is true, the
				// connection stays open with the caller's transaction still pending.
				if(!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				return true;
			}
			catch(Exception e)
			{
				// The full exception text, including the stack trace, goes to strErrMsg for the
				// caller to read after a false return.
				strErrMsg = e.ToString();
				// Cleanup runs only for a transaction this method owns. When boolInTran is true,
				// nothing is rolled back here even though earlier rows of this call may already be
				// written, so the caller must roll back after a false return.
				if(!boolInTran)
				{
					// SqlTransaction.Connection becomes null once the transaction is committed or
					// rolled back. The check therefore skips Rollback when the failure came after
					// a completed Commit, for example while disposing the command or closing the
					// connection.
					if(sqlTran != null && sqlTran.Connection != null)
						sqlTran.Rollback();
					// A reader is still open if the failure came between ExecuteReader and its
					// Close. It is closed before the connection is closed.
					if(drSQL != null && !drSQL.IsClosed)
					{
						drSQL.Close();
					}
					if(sqlComm != null)
						sqlComm.Dispose();
					sqlConn.Close();
				}
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				// A false return with strErrMsg set is the only failure signal. No exception
				// leaves this method.
				return false;
			}
		}
	}
}

/*
 * Posts one sales invoice from a stored recurring bill inside a single SQL transaction. It loads
 * the bill, numbers the document and writes a provisional Master Control journal row, then bills
 * each job into WIP rows and allocates the billed amount against the job's open WIP. It then
 * writes VAT, Analysis and Control journal rows from the nominal analysis rows, scaled to what was
 * actually billed. The running totals dblTotalBilled and dblTotalAmt link these stages: they
 * overwrite the master row's amounts, drive the split of VAT across jobs, and feed the client and
 * job fee balances. Every statement goes through objSQlComm with the transaction attached, and a
 * SqlException rolls the whole posting back and returns false.
 */
namespace VelroZo
{
	using System;
	using System.Data.SqlClient;

	public partial class RecurringBill
	{		
		/// <summary>
		/// GenerationDate becomes the document date, transaction date and the recurring journal's
		/// LastEntry. PeriodNo is stamped on every journal and WIP row, MaskDigit sets the zero
		/// padding of the invoice number, and intLoginStaffID is stored as DraftedByID on each
		/// journal row. Returns true only after the closing updates and EndTransaction have run.
		/// Returns false when the bill cannot be loaded, when numbering yields a value below 1, or
		/// on a SqlException.
		/// </summary>
		public bool GenerateRecurringInvoice(int RecurringInvoiceID, System.DateTime GenerationDate, int PeriodNo, int MaskDigit, int intLoginStaffID)
		{
			string strSQL;

			// One reader variable serves each identity read-back and the WIP read-back. It is
			// closed after each use because an open data reader blocks other commands on the same
			// connection.
			System.Data.SqlClient.SqlDataReader obRead = null;
			// Nominal analysis rows for the bill. They are read before any insert but only posted
			// after the job loop, because their amounts are scaled by dblTotalBilled.
			System.Data.DataTable objData;
			// An in-memory copy of this invoice's WIP rows, filled so the reader can be closed
			// before the WIPAnalysis updates run on the same connection.
			System.Data.DataTable objData_Wip;
			// Job rows to bill. The job loop writes ACTUALNETAMOUNT back into each row, and the
			// VAT split later reads it again.
			System.Data.DataTable objAlloc;
			// Open WIP rows for one client and job, refetched for each job that has an amount to
			// allocate.
			System.Data.DataTable objWipAlloc;

			// Identity of the Master Control journal row. It becomes JOURNALID on the WIP rows,
			// ADJID on the WIP allocations, and the key for the final journal update and the WIP
			// follow-up calls. It stays 0 if the identity read returns no row.
			int intInvoiceID = 0;
			// One more than the highest existing Sales Invoice TranID. Every journal row written
			// here gets this value, which ties the master, VAT, Analysis and Control rows into one
			// transaction.
			int _TranID = 0;
			// The sequence number from GenerateInvoice. Values below 1 abort the posting.
			int intInvoiceNo = 0;
			// Identity of the VAT journal row written for the current analysis row. It is reset
			// for each row and stored as VATRefID on the matching Analysis row, which links the
			// pair.
			int intCC = 0;
			// The document number stored as DocNo on every journal and WIP row of this invoice.
			string strInvNO="";
			// The job's share of the bill's VAT, in proportion to the net billed to that job.
			// Example: VATAmount 20 on dblNetAmount 100 with dblActual 50 gives Round(0.2 * 50, 2)
			// = 10.
			double dblLineVAT = 0;

		
			//start off inserting the bill
			//insert the master control first

			try
			{

				// set defaults
				dblVATAmount = 0;

			if(this.Connection.State == System.Data.ConnectionState.Open)
			{
				this.Connection.Close();
			}
				// The transaction begun here is attached to objSQlComm below. Every insert and
				// update in the method runs through that one command, so a rollback on any failure
				// path undoes the whole invoice.
				sqlConn.Open();
				//Start transaction
				SQLTran = sqlConn.BeginTransaction();
				//make sure this is attached to the transaction
				objSQlComm = new System.Data.SqlClient.SqlCommand();
				// SqlClient requires a command on a connection with a pending local transaction to
				// carry that transaction. Without these two assignments every Execute call would
				// throw.
				objSQlComm.Connection = this.Connection;
				objSQlComm.Transaction = SQLTran;
				// Marks the instance as being inside a transaction before any statement runs.
				boolInTran = true;

				//renew TranID
				_TranID = Functions.GetMaxTranID(objSQlComm, "Sales Invoice") + 1;
				// FetchData takes no argument, so the recurring bill's ID is put on the instance
				// before it is called.
				this.intID = RecurringInvoiceID;

				// Loads the recurring bill into the instance fields used below, such as the
				// amounts, IDs, narration and flags. On false, the transaction is rolled back
				// and the method returns.
				if(!FetchData())
				{
					// The rollback comes before Dispose and Close so that the TranID lookup and
					// anything else done on this transaction is undone. ErrorMsg is not set on
					// this path, so callers see only the false result.
					SQLTran.Rollback();
					objSQlComm.Dispose();
					this.Connection.Close();
					return false;
				}

				string strDocNoInPlace = "";
				int intDocLength = 0;

				intDocLength = strDocNO.Length;

				intInvoiceNo = GenerateInvoice();

				// Any value below 1, including 0 and negative values, is treated as a failed
				// numbering. The posting is rolled back before anything is inserted.
				if(intInvoiceNo < 1)
				{
					SQLTran.Rollback();
					objSQlComm.Dispose();
					this.Connection.Close();
					return false;
				}

				if(MaskDigit > 0)
				{
					// PadLeft only adds zeros and never truncates. Example: prefix "INV", number
					// 42 and MaskDigit 5 give "INV00042"; number 123456 with MaskDigit 5 gives
					// "INV123456".
					strInvNO = strDocNO + intInvoiceNo.ToString().PadLeft(MaskDigit, '0');
				}
				else
				{
					// With MaskDigit 0 or negative the number is appended bare, so 42 gives
					// "INV42".
					strInvNO = strDocNO + intInvoiceNo.ToString();
				}

				// Both flags are compared case-sensitively with "Yes". When drafts are on but
				// draft numbers are not auto-numbered, a draft number replaces the generated one.
				// If GenerateDraftBillNumber returns false, strInvNO keeps the generated number.
				if(strDraftBilling == "Yes" && strAutoNumDraftBills != "Yes") 
				{
					// The draft numbering runs on its own connection built from the same
					// connection string, outside this method's transaction.
					InvoiceGen objInv = new InvoiceGen();
					// On a connection of its own, as GenerateDraftBillNumber reopens its connection.
					objInv.Connection = new SqlConnection(this.Connection.ConnectionString);
					if(objInv.GenerateDraftBillNumber())
					{
						strInvNO = objInv.InvoiceNumber;
					}
					// Only the separate draft connection is closed here. The transaction's
					// connection stays open.
					objInv.Connection.Close();
				}


				// The rows are fetched now but used only after the job loop, once dblTotalBilled
				// is known.
				objData = FetchNominalAnalysisData();

				strSQL = "";
				// The Master Control row is inserted first because its identity is needed as
				// JOURNALID on the WIP rows and as ADJID on the allocations. SELECT @@IDENTITY in
				// the same batch returns the new ID as a one-row result named ID.
				strSQL = "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
				strSQL = strSQL + "TranType, TranSubType, ClientID, JobID, NominalID, AnalysisID, ";
				strSQL = strSQL + "ConvDebit, ConvCredit, ConvNetAmount, ConvVATAmount, ConvGrossAmount, VATID, ";
				strSQL = strSQL + "VATRefID, VATCode, VATRate, Narration, HeaderNarration, ProformaBill, IgnoreWIP,CurrentStatus,DraftedByID,DraftDate, TemplateID, CreatedBy, ";
				strSQL = strSQL + "CreatedOn,FixedBill) ";
				strSQL = strSQL + "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
				strSQL = strSQL + "@TranType, @TranSubType, @ClientID, @JobID, @NominalID, @AnalysisID, ";
				strSQL = strSQL + "@ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVATAmount, @ConvGrossAmount, @VATID, ";
				strSQL = strSQL + "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @ProformaBill, @IgnoreWIP,@CurrentStatus,@DraftedByID,@DraftDate, @TemplateID, @CreatedBy, ";
				strSQL = strSQL + "@CreatedOn,@FixedBill) ";
				strSQL = strSQL + "SELECT @@IDENTITY AS ID";

				// The same command object is reused for every statement, so each statement clears
				// the previous parameters and sets its own CommandText before adding new ones.
				objSQlComm.Parameters.Clear();
				objSQlComm.CommandText = strSQL;

				objSQlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@TranID"].Value = _TranID;

				objSQlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
				objSQlComm.Parameters["@DocNo"].Value = strInvNO;

				objSQlComm.Parameters.Add(new SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));
				objSQlComm.Parameters["@DocDate"].Value = GenerationDate;

				objSQlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
				objSQlComm.Parameters["@RefNo"].Value = strRefNO;

				objSQlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
				objSQlComm.Parameters["@TranDate"].Value = GenerationDate;

				objSQlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@PeriodNo"].Value = PeriodNo;

				objSQlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
				objSQlComm.Parameters["@TranType"].Value = "Sales Invoice";

				objSQlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
				objSQlComm.Parameters["@TranSubType"].Value = "Master Control";

				objSQlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@ClientID"].Value = intClientID;

				objSQlComm.Parameters.Add(new SqlParameter("@JobID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@JobID"].Value = intJobID;

				objSQlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@NominalID"].Value = intNominalID;

				objSQlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@AnalysisID"].Value = intAnalysisID;

				objSQlComm.Parameters.Add(new SqlParameter("@ConvDebit", System.Data.SqlDbType.Float));
				// These amounts come from the bill as loaded and are provisional. The closing
				// update replaces ConvDebit, net, VAT and gross with the totals actually billed.
				objSQlComm.Parameters["@ConvDebit"].Value = dblNetAmount + dblVATAmount;

				objSQlComm.Parameters.Add(new SqlParameter("@ConvCredit", System.Data.SqlDbType.Float));
				objSQlComm.Parameters["@ConvCredit"].Value = 0;

				objSQlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Float));
				objSQlComm.Parameters["@ConvNetAmount"].Value = dblNetAmount;

				objSQlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", System.Data.SqlDbType.Float));
				objSQlComm.Parameters["@ConvVATAmount"].Value = dblVATAmount;

				objSQlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Float));
				objSQlComm.Parameters["@ConvGrossAmount"].Value = dblNetAmount + dblVATAmount;
				
				objSQlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@VATID"].Value = intVATID;

				objSQlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
				// The master row has no VAT row to point to, so VATRefID is 0. Analysis rows later
				// carry the ID of their VAT row instead.
				objSQlComm.Parameters["@VATRefID"].Value = 0;

				objSQlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
				objSQlComm.Parameters["@VATCode"].Value = strVATCode;

				objSQlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
				objSQlComm.Parameters["@VATRate"].Value = dblVATRate;

				objSQlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
				// Both Narration and HeaderNarration take the bill's header narration on the
				// master row.
				objSQlComm.Parameters["@Narration"].Value = strHeaderNarration;

				objSQlComm.Parameters.Add(new SqlParameter("@HeaderNarration", System.Data.SqlDbType.VarChar));
				objSQlComm.Parameters["@HeaderNarration"].Value = strHeaderNarration;

				objSQlComm.Parameters.Add(new SqlParameter("@ProformaBill", System.Data.SqlDbType.VarChar));
				objSQlComm.Parameters["@ProformaBill"].Value = this.ProformaBill;

				objSQlComm.Parameters.Add(new SqlParameter("@IgnoreWIP", System.Data.SqlDbType.VarChar));
				objSQlComm.Parameters["@IgnoreWIP"].Value = this.IgnoreWIP;

				objSQlComm.Parameters.Add(new SqlParameter("@CurrentStatus", System.Data.SqlDbType.VarChar));
				// The status is "Drafted" only when strDraftBilling is exactly "Yes". Otherwise it
				// is an empty string, not null. The same rule is repeated for every journal row.
				if(strDraftBilling == "Yes")
					objSQlComm.Parameters["@CurrentStatus"].Value = "Drafted";
				else 
					objSQlComm.Parameters["@CurrentStatus"].Value = "";

				objSQlComm.Parameters.Add(new SqlParameter("@DraftedByID", System.Data.SqlDbType.Int));
				// DraftedByID and DraftDate are filled whether or not the bill is a draft.
				objSQlComm.Parameters["@DraftedByID"].Value = intLoginStaffID;

				objSQlComm.Parameters.Add(new SqlParameter("@DraftDate", System.Data.SqlDbType.DateTime));
				// DateTime.Today carries no time of day, so DraftDate and CreatedOn hold midnight
				// of the posting day.
				objSQlComm.Parameters["@DraftDate"].Value = System.DateTime.Today;

				objSQlComm.Parameters.Add(new SqlParameter("@TemplateID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@TemplateID"].Value = intTemplateID;

				objSQlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@CreatedBy"].Value = intUserID;

				objSQlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
				objSQlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

				objSQlComm.Parameters.Add(new SqlParameter("@FixedBill", System.Data.SqlDbType.VarChar));
				// The master row stores the trimmed FixedBill value. The VAT, Analysis and Control
				// rows store strFixedBill as it is.
				objSQlComm.Parameters["@FixedBill"].Value = strFixedBill.Trim();
				
				obRead = objSQlComm.ExecuteReader();

				// If the batch returns no row, intInvoiceID stays 0 and the later rows are written
				// with JOURNALID and ADJID 0.
				if(obRead.Read()) intInvoiceID = System.Convert.ToInt32(obRead["ID"]);
				// The reader must be closed before the next command runs on this connection.
				obRead.Close();

				// Sum of dblActual over all jobs. It scales the nominal rows, sets the master
				// row's net, and divides the VAT across jobs. Example: jobs billed 600 and 400
				// give 1000.
				double dblTotalBilled = 0;

				// Each row must supply NETAMOUNT, UNALLOCAMOUNT, CLIENTID and JOBID, and must have
				// a writable ACTUALNETAMOUNT column.
				objAlloc = FetchJobData();

				foreach (System.Data.DataRow dr in objAlloc.Rows)
				{
					// A SqlException for one job stores the message in ErrorMsg, rolls back
					// everything written so far and returns false. The remaining jobs are not
					// processed.
					try
					{
						// Rows with a null or zero NETAMOUNT are skipped entirely. They get no WIP
						// rows, no ACTUALNETAMOUNT and no share of dblTotalBilled, and the later
						// VAT split filters them out the same way.
						if(dr["NETAMOUNT"] != System.DBNull.Value && System.Convert.ToDouble(dr["NETAMOUNT"]) != 0)
						{

							//allocate to each job

							double dblTotal = 0;
							// The job's WIP not yet allocated, compared with the job's bill amount
							// to choose what is billed.
							double dblUnAlloc = 0;
							// Net amount billed to this job. It is the Bills Raised amount and the
							// job's share of dblTotalBilled.
							double dblActual = 0;
							// Part of the bill matched against existing WIP. It is posted as WIP
							// Billed and allocated to open WIP rows, and it stays 0 unless
							// auto-allocation runs.
							double dblActualAmt = 0;
							// Part of the bill not covered by WIP. It is posted as a negative
							// Accrued WIP amount and is 0 when WIP covers the bill.
							double dblWIPAlloc = 0;
		
							// The job's configured bill amount, which each basis compares with
							// dblUnAlloc.
							dblTotal = System.Convert.ToDouble(dr["NETAMOUNT"].ToString());
							dblUnAlloc = System.Convert.ToDouble(dr["UNALLOCAMOUNT"].ToString());
							


							//insert the bills raised journal
							strSQL = "";
		
							// The WIP insert is built once per job. Its parameters are defined
							// once and their values overwritten between executions, so one job
							// produces up to three WIP rows that share journal, client, job and
							// audit columns.
							strSQL = "INSERT INTO WIP(JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
							strSQL = strSQL + "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID,WIPDRID, WIPCRID, ";
							strSQL = strSQL + "CONVNETAMOUNT,CONVVATAMOUNT, CONVGROSSAMOUNT, ";
							strSQL = strSQL + "BALANCE,PROFORMABILL, IGNOREWIP,SignedOff,";
							strSQL = strSQL + "DISCPERCENT, DISCAMOUNT,";
							strSQL = strSQL + "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
							strSQL = strSQL + " VALUES ";
							strSQL = strSQL + "(@JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
							strSQL = strSQL + "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, ";
							strSQL = strSQL + "@CONVNETAMOUNT, @CONVVATAMOUNT,@CONVGROSSAMOUNT, ";
							strSQL = strSQL + "@BALANCE, @PROFORMABILL, @IGNOREWIP,@SignedOff,@DISCPERCENT, @DISCAMOUNT,";
							strSQL = strSQL + "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
							
							objSQlComm.Parameters.Clear();
							objSQlComm.CommandText = strSQL;
							//Define the parameters of the query
							//Set JOURNALID
							objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
							//Set DOCNO
							objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", System.Data.SqlDbType.VarChar));
							//Set REFNO
							objSQlComm.Parameters.Add(new SqlParameter("@REFNO", System.Data.SqlDbType.VarChar));
							//Set TRANTYPE
							objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
							//Set TRANSUBTYPE
							objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
							//Set TRANDATE
							objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", System.Data.SqlDbType.DateTime));
							//Set PERIODNO
							objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", System.Data.SqlDbType.Int));
							//Set PARENTCLIENTID
							objSQlComm.Parameters.Add(new SqlParameter("@PARENTCLIENTID", System.Data.SqlDbType.Int));
							//Set CLIENTID
							objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
							//Set JOBID
							objSQlComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
							//Set WIPDRID
							objSQlComm.Parameters.Add(new SqlParameter("@WIPDRID", System.Data.SqlDbType.Int));
							//Set WIPCRID
							objSQlComm.Parameters.Add(new SqlParameter("@WIPCRID", System.Data.SqlDbType.Int));
							//Set DISCPERCENT
							objSQlComm.Parameters.Add(new SqlParameter("@DISCPERCENT", System.Data.SqlDbType.Decimal));
							//Set DISCAMOUNT
							objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
							//Set CONVNETAMOUNT
							objSQlComm.Parameters.Add(new SqlParameter("@CONVNETAMOUNT", System.Data.SqlDbType.Decimal));
							//Set CONVVATAMOUNT
							objSQlComm.Parameters.Add(new SqlParameter("@CONVVATAMOUNT", System.Data.SqlDbType.Decimal));
							//Set CONVGROSSAMOUNT
							objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT", System.Data.SqlDbType.Decimal));
							//Set BALANCE
							objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", System.Data.SqlDbType.Decimal));
							//Set PROFORMABILL
							objSQlComm.Parameters.Add(new SqlParameter("@PROFORMABILL", System.Data.SqlDbType.VarChar));
							//Set IGNOREWIP
							objSQlComm.Parameters.Add(new SqlParameter("@IGNOREWIP", System.Data.SqlDbType.VarChar));
							//Set SignedOff
							objSQlComm.Parameters.Add(new SqlParameter("@SignedOff", System.Data.SqlDbType.VarChar));
							//Set CREATEDBY
							objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
							//Set CREATEDON
							objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
							//Set LASTCHANGEDBY
							objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
							//Set LASTCHANGEDON
							objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));

							// Every WIP row carries the master row's identity. The read-back of
							// WIP rows for WIPAnalysis finds them by this value.
							objSQlComm.Parameters["@JOURNALID"].Value = intInvoiceID;
							objSQlComm.Parameters["@DOCNO"].Value = strInvNO;
							// The WIP rows take the trimmed RefNO property, while the journal rows
							// use strRefNO unchanged.
							objSQlComm.Parameters["@REFNO"].Value = RefNO.Trim();
							objSQlComm.Parameters["@TRANTYPE"].Value = "Bill";
							objSQlComm.Parameters["@TRANDATE"].Value = GenerationDate;
							objSQlComm.Parameters["@PERIODNO"].Value = PeriodNo;
							// Parent client and client are both set to the job row's CLIENTID.
							objSQlComm.Parameters["@PARENTCLIENTID"].Value = System.Convert.ToInt32(dr["CLIENTID"].ToString());
							objSQlComm.Parameters["@CLIENTID"].Value = System.Convert.ToInt32(dr["CLIENTID"].ToString());
							objSQlComm.Parameters["@JOBID"].Value = System.Convert.ToInt32(dr["JOBID"].ToString());
							// Bills Raised debits BillRaisedCont by default. Each subtype below
							// sets its own control IDs before it executes.
							objSQlComm.Parameters["@WIPDRID"].Value = BillRaisedCont;
							objSQlComm.Parameters["@WIPCRID"].Value = 0;
							objSQlComm.Parameters["@PROFORMABILL"].Value = this.ProformaBill;
							objSQlComm.Parameters["@IGNOREWIP"].Value = this.IgnoreWIP;
							objSQlComm.Parameters["@SignedOff"].Value = "No";
							// CREATEDBY is UserID in both branches. Only CREATEDON differs: the
							// current time when intUserID is 0 or less, otherwise the instance's
							// CreatedOn.
							if(intUserID <= 0)
							{
								objSQlComm.Parameters["@CREATEDBY"].Value = UserID;
								objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
							}
							else
							{
								objSQlComm.Parameters["@CREATEDBY"].Value = UserID;
								objSQlComm.Parameters["@CREATEDON"].Value = CreatedOn;	
							}
							objSQlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
							objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;

							// When WIP is ignored, both control IDs are zeroed and AutoAllocate is
							// forced to "No" on the instance. Every later job row therefore takes
							// the non-allocating branch, and the allocating branch only ever runs
							// with WIP not ignored.
							if(this.IgnoreWIP == "Yes")
							{
								objSQlComm.Parameters["@WIPDRID"].Value = 0;
								objSQlComm.Parameters["@WIPCRID"].Value = 0;
								this.AutoAllocate = "No"; // doesnt matter now
							}

							// Without auto-allocation each job gets a Bills Raised row and, in
							// most cases, an Accrued WIP row reversing the billed net.
							// dblActualAmt stays 0, so no WIPALLOCATION rows are written for the
							// job.
							if(this.AutoAllocate == "No")
							{
								
								// The Fixed basis bills the full NETAMOUNT whatever WIP the job
								// holds.
								if(this.AmountBasis == "Fixed")
								{
									dblLineVAT = 0;
									dblActual = dblTotal;
									// The bill's VAT is spread in proportion to net. Example:
									// VATAmount 200 on dblNetAmount 1000 with dblActual 500 gives
									// 100.
									dblLineVAT = Round((this.VATAmount / this.dblNetAmount) * dblActual, 2);

									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
									objSQlComm.Parameters["@WIPDRID"].Value = BillRaisedCont;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblActual;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = dblLineVAT;
									// Only the Bills Raised row carries an open balance, equal to
									// its gross. Accrued WIP and WIP Billed rows post a balance of
									// 0.
									objSQlComm.Parameters["@BALANCE"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
									objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}
									objSQlComm.ExecuteNonQuery();
									// The Accrued WIP row is written only when IgnoreWIP is empty
									// or "No". Any other value, including "Yes", leaves just the
									// Bills Raised row.
									if(this.IgnoreWIP == "" || this.IgnoreWIP == "No")
									{
										objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Accrued WIP";
										objSQlComm.Parameters["@WIPDRID"].Value = intAccruedCont;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
										// The reversal is the negative of the billed net with no
										// VAT. Example: a bill of 500 posts -500.
										objSQlComm.Parameters["@CONVNETAMOUNT"].Value = -dblActual;
										objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
										objSQlComm.Parameters["@BALANCE"].Value = 0;
										objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = -dblActual;
									
										if(this.IgnoreWIP == "Yes")
										{
											objSQlComm.Parameters["@WIPDRID"].Value = 0;
											objSQlComm.Parameters["@WIPCRID"].Value = 0;
										}
										objSQlComm.ExecuteNonQuery();
									}
								}
								else if(this.AmountBasis == "WIP Maximum")
								{
									// WIP Maximum bills the smaller of the WIP and the bill
									// amount. Example: NETAMOUNT 1000 and UNALLOCAMOUNT 600 bill
									// 600. With UNALLOCAMOUNT 0 the job is billed 0.
									if(dblUnAlloc < dblTotal)	dblActual = dblUnAlloc; else dblActual = dblTotal;

									dblLineVAT = 0;
									dblLineVAT = Round((this.VATAmount / this.dblNetAmount) * dblActual, 2);

									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
									objSQlComm.Parameters["@WIPDRID"].Value = BillRaisedCont;
									objSQlComm.Parameters["@WIPCRID"].Value = 0;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblActual;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = dblLineVAT;
									objSQlComm.Parameters["@BALANCE"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
									objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}
									objSQlComm.ExecuteNonQuery();

									// Unlike the Fixed case, this Accrued WIP row is written
									// whatever IgnoreWIP holds.
									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Accrued WIP";
									objSQlComm.Parameters["@WIPDRID"].Value = intAccruedCont;
									objSQlComm.Parameters["@WIPCRID"].Value = 0;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = -dblActual;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
									objSQlComm.Parameters["@BALANCE"].Value = 0;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = -dblActual;

									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}

									objSQlComm.ExecuteNonQuery();

								}
								else if(this.AmountBasis == "WIP Minimum")
								{
									// WIP Minimum bills the larger of the WIP and the bill amount.
									// Example: NETAMOUNT 1000 and UNALLOCAMOUNT 1200 bill 1200,
									// while UNALLOCAMOUNT 600 bills 1000.
									if(dblUnAlloc > dblTotal)	dblActual = dblUnAlloc; else dblActual = dblTotal;

									dblLineVAT = 0;
									dblLineVAT = Round((this.VATAmount / this.dblNetAmount) * dblActual, 2);

									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
									objSQlComm.Parameters["@WIPDRID"].Value = BillRaisedCont;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblActual;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = dblLineVAT;
									objSQlComm.Parameters["@BALANCE"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
									objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}
									objSQlComm.ExecuteNonQuery();

									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Accrued WIP";
									objSQlComm.Parameters["@WIPDRID"].Value = intAccruedCont;
									objSQlComm.Parameters["@WIPCRID"].Value = 0;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = -dblActual;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
									objSQlComm.Parameters["@BALANCE"].Value = 0;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = -dblActual;

									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}

									objSQlComm.ExecuteNonQuery();
								}
								// When WIP is not ignored, the client and job WIP balances drop by
								// the billed net converted by dblCurrencyFactor. Example: 1000
								// with factor 1.25 gives -800.
								if(this.IgnoreWIP != "Yes")
								{
									Functions.UpdateClientWIPBalance(objSQlComm,System.Convert.ToInt32(dr["CLIENTID"]), -Round(dblActual / dblCurrencyFactor, 2));
									Functions.UpdateJobWIPBalance(objSQlComm,System.Convert.ToInt32(dr["JOBID"]), -Round(dblActual / dblCurrencyFactor, 2));
								}
							}
							else
							{
								//automatically allocate to wip adjustments
								if(this.AmountBasis == "Fixed")
								{
									
									// Fixed bills the full NETAMOUNT and splits it into WIP
									// matched and WIP accrued. Example with NETAMOUNT 1000:
									// UNALLOCAMOUNT 600 gives 600 billed WIP and -400 accrued;
									// 1500 gives 1000 billed WIP and 0 accrued; 0 or less gives 0
									// billed WIP and -1000 accrued.
									if(dblUnAlloc > 0)
									{
										if(dblUnAlloc < dblTotal)
										{
											dblActual = dblTotal;
											dblActualAmt = dblUnAlloc;
											dblWIPAlloc = -(dblActual - dblUnAlloc);
										}
										else
										{
											dblActual = dblTotal;
											dblActualAmt = dblTotal;
											dblWIPAlloc = 0;
										}
									}
									else
									{
										dblActual = dblTotal;
										dblActualAmt = 0;
										dblWIPAlloc = -dblTotal;
									}
									
									dblLineVAT = 0;
									// The line VAT is taken on the whole billed net, not only on
									// the WIP-matched part.
									dblLineVAT = Round((this.VATAmount / this.dblNetAmount) * dblActual, 2);

									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
									objSQlComm.Parameters["@WIPDRID"].Value = BillRaisedCont;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblActual;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = dblLineVAT;
									objSQlComm.Parameters["@BALANCE"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
									objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}
									objSQlComm.ExecuteNonQuery();

									// The WIP Billed row credits WIPBilledControl with the matched
									// part. It is written even when that part is 0.
									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "WIP Billed";
									objSQlComm.Parameters["@WIPDRID"].Value = 0;
									objSQlComm.Parameters["@WIPCRID"].Value = WIPBilledControl;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblActualAmt;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
									objSQlComm.Parameters["@BALANCE"].Value = 0;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblActualAmt;

									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}

									objSQlComm.ExecuteNonQuery();

									// The Accrued WIP row is written only when part of the bill
									// was not covered by WIP.
									if(dblWIPAlloc != 0)
									{
										objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Accrued WIP";
										objSQlComm.Parameters["@WIPDRID"].Value = intAccruedCont;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
										objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblWIPAlloc;
										objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
										objSQlComm.Parameters["@BALANCE"].Value = 0;
										objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblWIPAlloc;
										objSQlComm.ExecuteNonQuery();
									}


								}
								else if(this.AmountBasis == "WIP Maximum")
								{
									
									
									// WIP Maximum bills at most the WIP held. Example with
									// NETAMOUNT 1000: UNALLOCAMOUNT 600 bills 600, all matched;
									// 1500 bills 1000, all matched. Zero or negative WIP bills the
									// full 1000 as accrued (-1000), unlike the non-allocating
									// branch, which would bill 0.
									if(dblUnAlloc > 0)
									{
										if(dblUnAlloc < dblTotal)
										{
											dblActual = dblUnAlloc;
											dblActualAmt = dblUnAlloc;
											dblWIPAlloc = 0;
										}
										else
										{
											dblActual = dblTotal;
											dblActualAmt = dblTotal;
											dblWIPAlloc = 0;
										}
									}
									else
									{
										dblActual = dblTotal;
										dblActualAmt = 0;
										dblWIPAlloc = -dblTotal;
									}

									dblLineVAT = 0;
									dblLineVAT = Round((this.VATAmount / this.dblNetAmount) * dblActual, 2);

									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
									objSQlComm.Parameters["@WIPDRID"].Value = BillRaisedCont;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblActual;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = dblLineVAT;
									objSQlComm.Parameters["@BALANCE"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
									objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}
									objSQlComm.ExecuteNonQuery();

									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "WIP Billed";
									objSQlComm.Parameters["@WIPDRID"].Value = 0;
									objSQlComm.Parameters["@WIPCRID"].Value = WIPBilledControl;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblActualAmt;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
									objSQlComm.Parameters["@BALANCE"].Value = 0;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblActualAmt;

									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}

									objSQlComm.ExecuteNonQuery();

									if(dblWIPAlloc != 0)
									{
										objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Accrued WIP";
										objSQlComm.Parameters["@WIPDRID"].Value = intAccruedCont;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
										objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblWIPAlloc;
										objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
										objSQlComm.Parameters["@BALANCE"].Value = 0;
										objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblWIPAlloc;
										if(this.IgnoreWIP == "Yes")
										{
											objSQlComm.Parameters["@WIPDRID"].Value = 0;
											objSQlComm.Parameters["@WIPCRID"].Value = 0;
										}
										objSQlComm.ExecuteNonQuery();
									}
								}
								else if(this.AmountBasis == "WIP Minimum")
								{
										
									// WIP Minimum bills at least NETAMOUNT. Example with NETAMOUNT
									// 1000: UNALLOCAMOUNT 1200 bills 1200, all matched; 600 bills
									// 1000 with 600 matched and -400 accrued; 0 or less bills 1000
									// with -1000 accrued.
									if(dblUnAlloc > 0)
									{
										if(dblUnAlloc > dblTotal)
										{
											dblActual = dblUnAlloc;
											dblActualAmt = dblUnAlloc;
											dblWIPAlloc = 0;
										}
										else
										{
											dblActual = dblTotal;
											dblActualAmt = dblUnAlloc;
											dblWIPAlloc = -(dblTotal-dblUnAlloc);
										}
									}
									else
									{
										dblActual = dblTotal;
										dblActualAmt = 0;
										dblWIPAlloc = -dblTotal;
									}

									dblLineVAT = 0;
									dblLineVAT = Round((this.VATAmount / this.dblNetAmount) * dblActual, 2);

									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
									objSQlComm.Parameters["@WIPDRID"].Value = BillRaisedCont;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblActual;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = dblLineVAT;
									objSQlComm.Parameters["@BALANCE"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblActual + dblLineVAT;
									objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
									objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}
									objSQlComm.ExecuteNonQuery();

									objSQlComm.Parameters["@TRANSUBTYPE"].Value = "WIP Billed";
									objSQlComm.Parameters["@WIPDRID"].Value = 0;
									objSQlComm.Parameters["@WIPCRID"].Value = WIPBilledControl;
									objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblActualAmt;
									objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
									objSQlComm.Parameters["@BALANCE"].Value = 0;
									objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblActualAmt;

									if(this.IgnoreWIP == "Yes")
									{
										objSQlComm.Parameters["@WIPDRID"].Value = 0;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
									}

									objSQlComm.ExecuteNonQuery();

									if(dblWIPAlloc != 0)
									{
										objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Accrued WIP";
										objSQlComm.Parameters["@WIPDRID"].Value = intAccruedCont;
										objSQlComm.Parameters["@WIPCRID"].Value = 0;
										objSQlComm.Parameters["@CONVNETAMOUNT"].Value = dblWIPAlloc;
										objSQlComm.Parameters["@CONVVATAMOUNT"].Value = 0;
										objSQlComm.Parameters["@BALANCE"].Value = 0;
										objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = dblWIPAlloc;
										if(this.IgnoreWIP == "Yes")
										{
											objSQlComm.Parameters["@WIPDRID"].Value = 0;
											objSQlComm.Parameters["@WIPCRID"].Value = 0;
										}
										objSQlComm.ExecuteNonQuery();
									}
								}

								// The WIP reduction is the size of the matched part plus the size
								// of the accrued part, converted by the currency factor. Example:
								// 600 matched and -400 accrued at factor 1 reduce both balances by
								// 1000.
								if(this.IgnoreWIP != "Yes")
								{
									Functions.UpdateClientWIPBalance(objSQlComm,System.Convert.ToInt32(dr["CLIENTID"]), -Round((System.Math.Abs(dblActualAmt) + System.Math.Abs(dblWIPAlloc)) / dblCurrencyFactor,2));
									Functions.UpdateJobWIPBalance(objSQlComm,System.Convert.ToInt32(dr["JOBID"]), -Round((System.Math.Abs(dblActualAmt) + System.Math.Abs(dblWIPAlloc)) / dblCurrencyFactor,2));
								}
								//edit job/client wip balance - actual amount
							}

							// Only jobs with a non-zero NETAMOUNT reach here, so dblTotalBilled is
							// the sum of their billed nets.
							dblTotalBilled = dblTotalBilled + dblActual;


							// Stores the billed net back on the job row, where the VAT split reads
							// it after the nominal postings.
							dr["ACTUALNETAMOUNT"] = dblActual;

							double dblToAllocate = 0;
							// Starts from the matched part and decreases as open WIP rows absorb
							// it.
							dblToAllocate = dblActualAmt;

							// Allocation runs only for a positive matched amount. Non-allocating
							// jobs keep dblActualAmt at 0 and skip it.
							if(dblActualAmt > 0)
							{
								// Each row must supply ID, TRANTYPE, TRANDATE, UNALLOCAMOUNT and
								// STAFFID. Rows are consumed in the order the table returns them.
								objWipAlloc = FetchWIPAllocationData(System.Convert.ToInt32(dr["CLIENTID"].ToString()), System.Convert.ToInt32(dr["JOBID"].ToString()));

								foreach(System.Data.DataRow drAlloc in objWipAlloc.Rows)
								{
									try
									{
										// Once the amount is used up, the remaining rows are
										// passed over without inserts.
										if(dblToAllocate != 0)
										{
										
											strSQL = "";

											strSQL = "INSERT INTO WIPALLOCATION(WIPID, WIPTRANTYPE,    ";
											strSQL = strSQL + "WIPTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE,    ";
											strSQL = strSQL + "AMOUNT, STAFFID, CREATEDBY, CREATEDON,           ";
											strSQL = strSQL + "LASTCHANGEDBY, LASTCHANGEDON)                    ";
											strSQL = strSQL + " VALUES\t\t\t\t\t\t\t\t\t\t\t ";
											strSQL = strSQL + "(@WIPID, @WIPTRANTYPE,";
											strSQL = strSQL + "@WIPTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE,";
											strSQL = strSQL + "@AMOUNT, @STAFFID, @CREATEDBY, @CREATEDON,\t\t ";
											strSQL = strSQL + "@LASTCHANGEDBY, @LASTCHANGEDON)\t\t\t\t\t ";

											objSQlComm.Parameters.Clear();
											objSQlComm.CommandText = strSQL;

											//Define the parameters of the query
											//Set WIPID
											objSQlComm.Parameters.Add(new SqlParameter("@WIPID", System.Data.SqlDbType.Int));
											//Set WIPTRANTYPE
											objSQlComm.Parameters.Add(new SqlParameter("@WIPTRANTYPE", System.Data.SqlDbType.VarChar));
											//Set WIPTRANDATE
											objSQlComm.Parameters.Add(new SqlParameter("@WIPTRANDATE", System.Data.SqlDbType.DateTime));
											//Set ADJID
											objSQlComm.Parameters.Add(new SqlParameter("@ADJID", System.Data.SqlDbType.Int));
											//Set ADJTRANTYPE
											objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANTYPE", System.Data.SqlDbType.VarChar));
											//Set ADJTRANDATE
											objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANDATE", System.Data.SqlDbType.DateTime));
											//Set AMOUNT
											objSQlComm.Parameters.Add(new SqlParameter("@AMOUNT", System.Data.SqlDbType.Decimal));
											//Set STAFFID
											objSQlComm.Parameters.Add(new SqlParameter("@STAFFID", System.Data.SqlDbType.Int));
											//Set CREATEDBY
											objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
											//Set CREATEDON
											objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
											//Set LASTCHANGEDBY
											objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
											//Set LASTCHANGEDON
											objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));

											//if uhnassigned payment is less than balance, insert max of it.
											//if unassigned payment is more, insert just the balance (unassigned payment -= balance)
											double dblUnallocate = 0;
											// Greedy fill: each WIP row takes the lesser of its
											// own open amount and what remains. Example: 600 to
											// allocate over rows of 250 and 500 inserts 250, then
											// 350, leaving 0. When a row holds exactly what
											// remains, the else branch takes it all and leaves 0.
											// Any amount left after the last row is not posted by
											// this loop.
											dblUnallocate = System.Convert.ToDouble(drAlloc["UNALLOCAMOUNT"].ToString());
											if(dblToAllocate < dblUnallocate)
											{
												dblUnallocate = dblToAllocate;
												dblToAllocate = 0;
											}
											else
											{
												dblToAllocate = dblToAllocate - dblUnallocate;
											}
												
											//set parameter values
											objSQlComm.Parameters["@WIPID"].Value = System.Convert.ToInt32(drAlloc["ID"].ToString());
											objSQlComm.Parameters["@WIPTRANTYPE"].Value = drAlloc["TRANTYPE"].ToString();
											objSQlComm.Parameters["@WIPTRANDATE"].Value = System.Convert.ToDateTime(drAlloc["TRANDATE"].ToString());
											// Each allocation points back to the invoice's master
											// row as the adjusting Bill.
											objSQlComm.Parameters["@ADJID"].Value = intInvoiceID;
											objSQlComm.Parameters["@ADJTRANTYPE"].Value = "Bill";
											// The adjustment date is the WIP row's own date, not
											// GenerationDate.
											objSQlComm.Parameters["@ADJTRANDATE"].Value = System.Convert.ToDateTime(drAlloc["TRANDATE"].ToString());
											objSQlComm.Parameters["@AMOUNT"].Value = dblUnallocate;
											objSQlComm.Parameters["@STAFFID"].Value = System.Convert.ToDouble(drAlloc["STAFFID"].ToString());
											// This check uses the UserID property, while the WIP
											// rows test intUserID. CREATEDBY is UserID either way;
											// only CREATEDON differs.
											if(this.UserID <= 0)
											{
												objSQlComm.Parameters["@CREATEDBY"].Value = UserID;
												objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
											}
											else
											{
												objSQlComm.Parameters["@CREATEDBY"].Value = UserID;
												objSQlComm.Parameters["@CREATEDON"].Value = CreatedOn;	
											}
											objSQlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
											objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;

											objSQlComm.ExecuteNonQuery();
											
										}

									}
									catch(System.Data.SqlClient.SqlException exErr)
									{
										// An allocation failure rolls back the whole invoice,
										// including the WIP rows of jobs already processed.
										ErrorMsg = exErr.ToString();
										SQLTran.Rollback();
										objSQlComm.Dispose();
										this.Connection.Close();
										return false;
									}
								

								}
							}


							// calculate VAT
							dblLineVAT = Round((this.VATAmount / this.dblNetAmount) * dblActual, 2);


						}
					}
					catch(System.Data.SqlClient.SqlException oErr)
					{
						// Covers failures in the WIP inserts and balance updates of the current
						// job.
						ErrorMsg = oErr.ToString();
						SQLTran.Rollback();
						objSQlComm.Dispose();
						this.Connection.Close();
						return false;
					}
				}


				// obtain the nominal summaries for 	invoices
				double dblAmt = 0;
				// dblAmt is the analysis row's net scaled to what was billed, dblTmpAmt its
				// template VAT, dblRate its VAT percentage, dblPayable the VAT posted for it, and
				// dblTotalAmt the running VAT total for the master row.
				double dblTmpAmt = 0;
				double dblRate = 0;
				double dblPayable = 0;
				double dblTotalAmt = 0;

				// The second pass runs only after every job is billed, because each row is scaled
				// by the final dblTotalBilled.
				foreach (System.Data.DataRow dr in objData.Rows)
				{

					// Reset for each row so an Analysis row never links to the VAT row of an
					// earlier row.
					intCC = 0;


					// Rows with a null TranSubType post nothing. "Analysis" rows post a VAT row
					// and an Analysis row; any other subtype posts a single Control row.
					if(dr["TranSubType"] != System.DBNull.Value)
					{

						if(dr["TranSubType"].ToString() == "Analysis")
						{
							//analysis only

							if(dr["Net"] != System.DBNull.Value && System.Convert.ToDouble(dr["Net"]) != 0)
							{

								dblAmt = 0;
								dblRate = 0;
								dblPayable = 0;
						
								// Example: a row net of 400 on a bill net of 1000, with 750
								// actually billed, gives Round(0.4 * 750, 2) = 300 once scaled
								// below.
								dblAmt = System.Convert.ToDouble(dr["Net"]);
								dblTmpAmt = System.Convert.ToDouble(dr["VATAmt"]);
								dblRate = System.Convert.ToDouble(dr["VATRate"]);
					
								// calculate VAT Nominal

							
								dblAmt = Round((dblAmt / this.dblNetAmount) * dblTotalBilled, 2);

								// Under WIP Maximum, VAT is recomputed from the rate on the scaled
								// net, but only when the template row had VAT. Example: 300 at 20
								// gives 60. A template VAT of 0 leaves dblPayable at 0.
								if(this.AmountBasis == "WIP Maximum")
								{
									// compute from rate
									if(dblTmpAmt != 0)
									{
										dblPayable = dblAmt * dblRate * 0.01;
										dblPayable = Round(dblPayable, 2);
									}
								}
								else
								{
									// compute VAT from product
									if(dblTmpAmt != 0)
									{
										// Other bases scale the template VAT by the same ratio.
										// Example: 80 on a bill net of 1000 with 750 billed gives
										// 60.
										dblPayable = Round((dblTmpAmt / this.dblNetAmount) * dblTotalBilled, 2);
									}
									else
									{
										// This branch is reached only when dblTmpAmt is 0, so
										// dblPayable is set to 0.
										if(dblTmpAmt == 0)
											dblPayable = dblTmpAmt;
										else
										{
											dblPayable = dblAmt * dblRate * 0.01;
											dblPayable = Round(dblPayable, 2);
										}
									}
								}




								// insert nominal summary
								strSQL = "";
								// The VAT row credits the nominal in VATContID with dblPayable.
								// Its identity is read back so the Analysis row that follows can
								// reference it.
								strSQL = strSQL + "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
								strSQL = strSQL + "TranType, TranSubType, ClientID, JobID, CostCentreID, NominalID, AnalysisID, ";
								strSQL = strSQL + "ConvDebit, ConvCredit, ConvNetAmount, ConvVATAmount, ConvGrossAmount, VATID, ";
								strSQL = strSQL + "VATRefID, VATCode, VATRate, Narration, HeaderNarration, ProformaBill, IgnoreWIP,CurrentStatus,DraftedByID,DraftDate, CreatedBy, ";
								strSQL = strSQL + "CreatedOn,FixedBill) ";
								strSQL = strSQL + "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
								strSQL = strSQL + "@TranType, @TranSubType, @ClientID, @JobID, @CostCentreID, @NominalID, @AnalysisID, ";
								strSQL = strSQL + "@ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVATAmount, @ConvGrossAmount, @VATID, ";
								strSQL = strSQL + "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @ProformaBill, @IgnoreWIP,@CurrentStatus,@DraftedByID,@DraftDate, @CreatedBy, ";
								strSQL = strSQL + "@CreatedOn,@FixedBill) ";
								strSQL = strSQL + "SELECT @@IDENTITY AS ID";

								objSQlComm.CommandText = strSQL;

								objSQlComm.Parameters.Clear();

								//Defone parameters of the query

								//Set TranID
								objSQlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));

								//Set DocNo
								objSQlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));

								//Set DocDate
								objSQlComm.Parameters.Add(new SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));

								//Set RefNo
								objSQlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));

								//Set TranDate
								objSQlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
								
								//Set PeriodNo
								objSQlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));

								//Set TranType
								objSQlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));

								//Set TranSubType
								objSQlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));

								//Set ClientID
								objSQlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));

								//Set JobID
								objSQlComm.Parameters.Add(new SqlParameter("@JobID", System.Data.SqlDbType.Int));

								//Set CostCentreID
								objSQlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));

								//Set NominalID
								objSQlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));

								//Set AnalysisID
								objSQlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));

								//Set ConvDebit
								objSQlComm.Parameters.Add(new SqlParameter("@ConvDebit", System.Data.SqlDbType.Float));

								//Set ConvCredit
								objSQlComm.Parameters.Add(new SqlParameter("@ConvCredit", System.Data.SqlDbType.Float));
								
								//Set ConvNetAmount
								objSQlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Float));

								//Set ConvVATAmount
								objSQlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", System.Data.SqlDbType.Float));

								//Set ConvGrossAmount
								objSQlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Float));

								//Set VATID
								objSQlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));

								//Set VATRefID
								objSQlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
							
								//Set VATCode
								objSQlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
								
								//Set VATRate
								objSQlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
								
								//Set Narration
								objSQlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));

								//Set HeaderNarration
								objSQlComm.Parameters.Add(new SqlParameter("@HeaderNarration", System.Data.SqlDbType.VarChar));

								//Set ProformaBill
								objSQlComm.Parameters.Add(new SqlParameter("@ProformaBill", System.Data.SqlDbType.VarChar));

								//Set IgnoreWIP
								objSQlComm.Parameters.Add(new SqlParameter("@IgnoreWIP", System.Data.SqlDbType.VarChar));

								//Set CurrentStatus
								objSQlComm.Parameters.Add(new SqlParameter("@CurrentStatus", System.Data.SqlDbType.VarChar));
								// DraftedByID and DraftDate follow the same rule as on the master
								// row.
								objSQlComm.Parameters.Add(new SqlParameter("@DraftedByID", System.Data.SqlDbType.Int));
								objSQlComm.Parameters.Add(new SqlParameter("@DraftDate", System.Data.SqlDbType.DateTime));

								//Set CreatedBy
								objSQlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));

								//Set Created On
								objSQlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));

								objSQlComm.Parameters.Add(new SqlParameter("@FixedBill", System.Data.SqlDbType.VarChar));


								objSQlComm.Parameters["@TranID"].Value = _TranID;

								objSQlComm.Parameters["@DocNo"].Value = strInvNO;

								// Convert.ToDateTime(null) returns DateTime.MinValue. A
								// GenerationDate left at the default therefore stores NULL instead
								// of that minimum date.
								if(GenerationDate == System.Convert.ToDateTime(null))
								{
									objSQlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
								}
								else
								{
									objSQlComm.Parameters["@DocDate"].Value = GenerationDate;
								}

								objSQlComm.Parameters["@RefNo"].Value = strRefNO;


								if(GenerationDate == System.Convert.ToDateTime(null))
								{
									objSQlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
								}
								else
								{
									objSQlComm.Parameters["@TranDate"].Value = GenerationDate;
								}

								objSQlComm.Parameters["@PeriodNo"].Value = PeriodNo;

								objSQlComm.Parameters["@TranType"].Value = "Sales Invoice";

								objSQlComm.Parameters["@TranSubType"].Value = "VAT";


								objSQlComm.Parameters["@ClientID"].Value = intClientID;

								objSQlComm.Parameters["@JobID"].Value = intJobID;

								objSQlComm.Parameters["@CostCentreID"].Value = System.Convert.ToInt32(dr["CostCentreID"]);

								// The VAT control nominal comes from the analysis row, while
								// AnalysisID holds the bill's own nominal.
								objSQlComm.Parameters["@NominalID"].Value = System.Convert.ToInt32(dr["VATContID"]);

								objSQlComm.Parameters["@AnalysisID"].Value = intNominalID;

								objSQlComm.Parameters["@ConvDebit"].Value = 0;

								// The VAT row is a pure credit of the VAT amount, while its net
								// and gross still describe the scaled line.
								objSQlComm.Parameters["@ConvCredit"].Value = dblPayable;

								objSQlComm.Parameters["@ConvNetAmount"].Value = dblAmt;

								objSQlComm.Parameters["@ConvVATAmount"].Value = dblPayable;

								// Example: 300 net with 60 VAT gives gross 360.
								objSQlComm.Parameters["@ConvGrossAmount"].Value = dblAmt + dblPayable;

								objSQlComm.Parameters["@VATID"].Value = System.Convert.ToInt32(dr["VATID"]);

								objSQlComm.Parameters["@VATRefID"].Value = 0;

								objSQlComm.Parameters["@VATCode"].Value = System.Convert.ToString(dr["VATCode"]);

								objSQlComm.Parameters["@VATRate"].Value = System.Convert.ToDouble(dr["VATRate"]);

								// Narration comes from the analysis row's Narr column.
								objSQlComm.Parameters["@Narration"].Value = System.Convert.ToString(dr["Narr"]);

								objSQlComm.Parameters["@HeaderNarration"].Value = dr["HeaderNarration"].ToString();

								objSQlComm.Parameters["@ProformaBill"].Value = this.ProformaBill;

								objSQlComm.Parameters["@IgnoreWIP"].Value = this.IgnoreWIP;

								if(strDraftBilling == "Yes")
									objSQlComm.Parameters["@CurrentStatus"].Value = "Drafted";
								else 
									objSQlComm.Parameters["@CurrentStatus"].Value = "";

								objSQlComm.Parameters["@DraftedByID"].Value = intLoginStaffID;

								objSQlComm.Parameters["@DraftDate"].Value = System.DateTime.Today;

								objSQlComm.Parameters["@FixedBill"].Value = this.strFixedBill;

								objSQlComm.Parameters["@CreatedBy"].Value = intUserID;

								objSQlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;


								// Like the master insert, this batch ends with SELECT @@IDENTITY,
								// so it is run as a reader to get the ID.
								obRead = objSQlComm.ExecuteReader();

								// The VAT row's ID is kept in intCC for the Analysis row's
								// VATRefID. It stays 0 if no row comes back.
								if(obRead.Read()) intCC = System.Convert.ToInt32(obRead["ID"]);
								obRead.Close();

								// account for this direct posting
								strSQL = "";
								// This batch has no identity select, so it runs with
								// ExecuteNonQuery.
								strSQL = strSQL + "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
								strSQL = strSQL + "TranType, TranSubType, ClientID, JobID, CostCentreID, NominalID, AnalysisID, ";
								strSQL = strSQL + "ConvDebit, ConvCredit, ConvNetAmount, ConvVATAmount, ConvGrossAmount, VATID, ";
								strSQL = strSQL + "VATRefID, VATCode, VATRate, Narration, HeaderNarration, ProformaBill, IgnoreWIP,CurrentStatus,DraftedByID,DraftDate, CreatedBy, ";
								strSQL = strSQL + "CreatedOn,FixedBill) ";
								strSQL = strSQL + "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
								strSQL = strSQL + "@TranType, @TranSubType, @ClientID, @JobID, @CostCentreID, @NominalID, @AnalysisID, ";
								strSQL = strSQL + "@ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVATAmount, @ConvGrossAmount, @VATID, ";
								strSQL = strSQL + "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @ProformaBill, @IgnoreWIP,@CurrentStatus,@DraftedByID,@DraftDate, @CreatedBy, ";
								strSQL = strSQL + "@CreatedOn,@FixedBill) ";

								objSQlComm.CommandText = strSQL;

								objSQlComm.Parameters.Clear();

								//Defone parameters of the query

								//Set TranID
								objSQlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));

								//Set DocNo
								objSQlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));

								//Set DocDate
								objSQlComm.Parameters.Add(new SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));

								//Set RefNo
								objSQlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));

								//Set TranDate
								objSQlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
								
								//Set PeriodNo
								objSQlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));

								//Set TranType
								objSQlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));

								//Set TranSubType
								objSQlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));

								//Set ClientID
								objSQlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));

								//Set JobID
								objSQlComm.Parameters.Add(new SqlParameter("@JobID", System.Data.SqlDbType.Int));

								//Set CostCentreID
								objSQlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));

								//Set NominalID
								objSQlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));

								//Set AnalysisID
								objSQlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));

								//Set ConvDebit
								objSQlComm.Parameters.Add(new SqlParameter("@ConvDebit", System.Data.SqlDbType.Float));

								//Set ConvCredit
								objSQlComm.Parameters.Add(new SqlParameter("@ConvCredit", System.Data.SqlDbType.Float));
								
								//Set ConvNetAmount
								objSQlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Float));

								//Set ConvVATAmount
								objSQlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", System.Data.SqlDbType.Float));

								//Set ConvGrossAmount
								objSQlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Float));

								//Set VATID
								objSQlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));

								//Set VATRefID
								objSQlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
							
								//Set VATCode
								objSQlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
								
								//Set VATRate
								objSQlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
								
								//Set Narration
								objSQlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));

								//Set HeaderNarration
								objSQlComm.Parameters.Add(new SqlParameter("@HeaderNarration", System.Data.SqlDbType.VarChar));

								//Set ProformaBill
								objSQlComm.Parameters.Add(new SqlParameter("@ProformaBill", System.Data.SqlDbType.VarChar));

								//Set IgnoreWIP
								objSQlComm.Parameters.Add(new SqlParameter("@IgnoreWIP", System.Data.SqlDbType.VarChar));

								//Set CurrentStatus
								objSQlComm.Parameters.Add(new SqlParameter("@CurrentStatus", System.Data.SqlDbType.VarChar));
								objSQlComm.Parameters.Add(new SqlParameter("@DraftedByID", System.Data.SqlDbType.Int));
								objSQlComm.Parameters.Add(new SqlParameter("@DraftDate", System.Data.SqlDbType.DateTime));

								//Set CreatedBy
								objSQlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));

								//Set Created On
								objSQlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));

								objSQlComm.Parameters.Add(new SqlParameter("@FixedBill", System.Data.SqlDbType.VarChar));

								objSQlComm.Parameters["@TranID"].Value = _TranID;

								objSQlComm.Parameters["@DocNo"].Value = strInvNO;

								if(GenerationDate == System.Convert.ToDateTime(null))
								{
									objSQlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
								}
								else
								{
									objSQlComm.Parameters["@DocDate"].Value = GenerationDate;
								}

								objSQlComm.Parameters["@RefNo"].Value = strRefNO;


								if(GenerationDate == System.Convert.ToDateTime(null))
								{
									objSQlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
								}
								else
								{
									objSQlComm.Parameters["@TranDate"].Value = GenerationDate;
								}

								objSQlComm.Parameters["@PeriodNo"].Value = PeriodNo;

								objSQlComm.Parameters["@TranType"].Value = "Sales Invoice";

								objSQlComm.Parameters["@TranSubType"].Value = "Analysis";


								objSQlComm.Parameters["@ClientID"].Value = intClientID;

								objSQlComm.Parameters["@JobID"].Value = intJobID;

								objSQlComm.Parameters["@CostCentreID"].Value = System.Convert.ToInt32(dr["CostCentreID"]);

								objSQlComm.Parameters["@NominalID"].Value = System.Convert.ToInt32(dr["NomID"]);

								objSQlComm.Parameters["@AnalysisID"].Value = intNominalID;

								objSQlComm.Parameters["@ConvDebit"].Value = 0;

								// The Analysis row credits the line's nominal with the scaled net.
								// The VAT row already credits the VAT, so together they credit the
								// gross.
								objSQlComm.Parameters["@ConvCredit"].Value = dblAmt;

								objSQlComm.Parameters["@ConvNetAmount"].Value = dblAmt;

								objSQlComm.Parameters["@ConvVATAmount"].Value = dblPayable;

								objSQlComm.Parameters["@ConvGrossAmount"].Value = dblAmt + dblPayable;

								objSQlComm.Parameters["@VATID"].Value = System.Convert.ToInt32(dr["VATID"]);

								// Links this Analysis row to the VAT row just inserted for the
								// same analysis line.
								objSQlComm.Parameters["@VATRefID"].Value = intCC;

								objSQlComm.Parameters["@VATCode"].Value = System.Convert.ToString(dr["VATCode"]);

								objSQlComm.Parameters["@VATRate"].Value = System.Convert.ToDouble(dr["VATRate"]);

								objSQlComm.Parameters["@Narration"].Value = System.Convert.ToString(dr["Narr"]);

								objSQlComm.Parameters["@HeaderNarration"].Value = System.Convert.ToString(dr["HeaderNarration"]);

								objSQlComm.Parameters["@ProformaBill"].Value = this.ProformaBill;

								objSQlComm.Parameters["@IgnoreWIP"].Value = this.IgnoreWIP;

								if(strDraftBilling == "Yes")
									objSQlComm.Parameters["@CurrentStatus"].Value = "Drafted";
								else 
									objSQlComm.Parameters["@CurrentStatus"].Value = "";

								objSQlComm.Parameters["@DraftedByID"].Value = intLoginStaffID;

								objSQlComm.Parameters["@DraftDate"].Value = System.DateTime.Today;

								objSQlComm.Parameters["@CreatedBy"].Value = intUserID;

								objSQlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

								objSQlComm.Parameters["@FixedBill"].Value = strFixedBill;

								objSQlComm.ExecuteNonQuery();

								// Only VAT from Analysis lines is added to the invoice total.
								// Control lines do not change dblTotalAmt.
								dblTotalAmt = dblTotalAmt + dblPayable;

							}
						}
						else
						{
					
							// control only

							dblAmt = 0;
							// Control rows are scaled the same way but have no null or zero Net
							// guard, unlike the Analysis branch.
							dblRate = 0;
							dblPayable = 0;

							dblAmt = System.Convert.ToDouble(dr["Net"]);
							dblTmpAmt = System.Convert.ToDouble(dr["VATAmt"]);
							dblRate = System.Convert.ToDouble(dr["VATRate"]);
					
							// compute subsequent nominal control amount
							dblAmt = Round((dblAmt / dblNetAmount) * dblTotalBilled, 2);

							// The VAT rule matches the Analysis branch: recompute from the rate
							// under WIP Maximum, otherwise scale the template VAT.
							if(this.AmountBasis == "WIP Maximum")
							{
								if(dblTmpAmt != 0)
								{
									dblPayable = dblAmt * dblRate * 0.01;
									dblPayable = Round(dblPayable,2);
								}
							}
							else
							{
								if(dblTmpAmt != 0)
								{
									dblPayable = Round((dblTmpAmt / dblNetAmount) * dblTotalBilled, 2);
								}
								else
								{
									// Reached only when dblTmpAmt is 0, so dblPayable is 0.
									if(dblTmpAmt == 0)
										dblPayable = dblTmpAmt;
									else
									{
										dblPayable = dblAmt * dblRate * 0.01;
										dblPayable = Round(dblPayable, 2);
									}
								}
							}


							strSQL = "";
							strSQL = strSQL + "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
							strSQL = strSQL + "TranType, TranSubType, ClientID, JobID, CostCentreID, NominalID, AnalysisID, ";
							strSQL = strSQL + "ConvDebit, ConvCredit, ConvNetAmount, ConvVATAmount, ConvGrossAmount, VATID, ";
							strSQL = strSQL + "VATRefID, VATCode, VATRate, Narration, HeaderNarration, ProformaBill, IgnoreWIP,CurrentStatus,DraftedByID,DraftDate, CreatedBy, ";
							strSQL = strSQL + "CreatedOn,FixedBill) ";
							strSQL = strSQL + "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
							strSQL = strSQL + "@TranType, @TranSubType, @ClientID, @JobID, @CostCentreID, @NominalID, @AnalysisID, ";
							strSQL = strSQL + "@ConvDebit, @ConvCredit, @ConvNetAmount, @ConvVATAmount, @ConvGrossAmount, @VATID, ";
							strSQL = strSQL + "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @ProformaBill, @IgnoreWIP,@CurrentStatus,@DraftedByID,@DraftDate, @CreatedBy, ";
							strSQL = strSQL + "@CreatedOn,@FixedBill) ";

							objSQlComm.CommandText = strSQL;

							objSQlComm.Parameters.Clear();

							//Defone parameters of the query

							//Set TranID
							objSQlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));

							//Set DocNo
							objSQlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));

							//Set DocDate
							objSQlComm.Parameters.Add(new SqlParameter("@DocDate", System.Data.SqlDbType.DateTime));

							//Set RefNo
							objSQlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));

							//Set TranDate
							objSQlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
								
							//Set PeriodNo
							objSQlComm.Parameters.Add(new SqlParameter("@PeriodNo", System.Data.SqlDbType.Int));

							//Set TranType
							objSQlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));

							//Set TranSubType
							objSQlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));

							//Set ClientID
							objSQlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));

							//Set JobID
							objSQlComm.Parameters.Add(new SqlParameter("@JobID", System.Data.SqlDbType.Int));

							//Set CostCentreID
							objSQlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));

							//Set NominalID
							objSQlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));

							//Set AnalysisID
							objSQlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));

							//Set ConvDebit
							objSQlComm.Parameters.Add(new SqlParameter("@ConvDebit", System.Data.SqlDbType.Float));

							//Set ConvCredit
							objSQlComm.Parameters.Add(new SqlParameter("@ConvCredit", System.Data.SqlDbType.Float));
								
							//Set ConvNetAmount
							objSQlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Float));

							//Set ConvVATAmount
							objSQlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", System.Data.SqlDbType.Float));

							//Set ConvGrossAmount
							objSQlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Float));

							//Set VATID
							objSQlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));

							//Set VATRefID
							objSQlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
							
							//Set VATCode
							objSQlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
								
							//Set VATRate
							objSQlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
								
							//Set Narration
							objSQlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));

							//Set HeaderNarration
							objSQlComm.Parameters.Add(new SqlParameter("@HeaderNarration", System.Data.SqlDbType.VarChar));

							//Set ProformaBill
							objSQlComm.Parameters.Add(new SqlParameter("@ProformaBill", System.Data.SqlDbType.VarChar));

							//Set IgnoreWIP
							objSQlComm.Parameters.Add(new SqlParameter("@IgnoreWIP", System.Data.SqlDbType.VarChar));

							// These three parameters follow the same drafted rule as the other
							// journal rows.
							objSQlComm.Parameters.Add(new SqlParameter("@CurrentStatus", System.Data.SqlDbType.VarChar));
							objSQlComm.Parameters.Add(new SqlParameter("@DraftedByID", System.Data.SqlDbType.Int));
							objSQlComm.Parameters.Add(new SqlParameter("@DraftDate", System.Data.SqlDbType.DateTime));

							//Set CreatedBy
							objSQlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));

							//Set Created On
							objSQlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));

							objSQlComm.Parameters.Add(new SqlParameter("@FixedBill", System.Data.SqlDbType.VarChar));


							objSQlComm.Parameters["@TranID"].Value = _TranID;

							objSQlComm.Parameters["@DocNo"].Value = strInvNO;

							if(GenerationDate == System.Convert.ToDateTime(null))
							{
								objSQlComm.Parameters["@DocDate"].Value = System.DBNull.Value;
							}
							else
							{
								objSQlComm.Parameters["@DocDate"].Value = GenerationDate;
							}

							objSQlComm.Parameters["@RefNo"].Value = strRefNO;


							if(GenerationDate == System.Convert.ToDateTime(null))
							{
								objSQlComm.Parameters["@TranDate"].Value = System.DBNull.Value;
							}
							else
							{
								objSQlComm.Parameters["@TranDate"].Value = GenerationDate;
							}

							objSQlComm.Parameters["@PeriodNo"].Value = PeriodNo;

							objSQlComm.Parameters["@TranType"].Value = "Sales Invoice";

							// The Control row debits the nominal in NomID, balancing the credits
							// posted by the VAT and Analysis rows.
							objSQlComm.Parameters["@TranSubType"].Value = "Control";

							objSQlComm.Parameters["@ClientID"].Value = intClientID;

							objSQlComm.Parameters["@JobID"].Value = intJobID;

							objSQlComm.Parameters["@CostCentreID"].Value = System.Convert.ToInt32(dr["CostCentreID"]);

							objSQlComm.Parameters["@NominalID"].Value = System.Convert.ToInt32(dr["NomID"]);

							objSQlComm.Parameters["@AnalysisID"].Value = intNominalID;

							// The debit is the scaled gross. Example: 300 net with 60 VAT debits
							// 360.
							objSQlComm.Parameters["@ConvDebit"].Value = dblAmt + dblPayable;

							objSQlComm.Parameters["@ConvCredit"].Value = 0;

							objSQlComm.Parameters["@ConvNetAmount"].Value = dblAmt;

							objSQlComm.Parameters["@ConvVATAmount"].Value = dblPayable;

							objSQlComm.Parameters["@ConvGrossAmount"].Value = dblAmt + dblPayable;

							// A Control row carries no VAT code, rate or reference.
							objSQlComm.Parameters["@VATID"].Value = 0;

							objSQlComm.Parameters["@VATRefID"].Value = 0;

							objSQlComm.Parameters["@VATCode"].Value = "";

							objSQlComm.Parameters["@VATRate"].Value = 0;

							// Control rows use the HeaderNarration property for both narration
							// columns, not the analysis row's Narr.
							objSQlComm.Parameters["@Narration"].Value = HeaderNarration;

							objSQlComm.Parameters["@HeaderNarration"].Value = HeaderNarration;

							objSQlComm.Parameters["@ProformaBill"].Value = this.ProformaBill;

							objSQlComm.Parameters["@IgnoreWIP"].Value = this.IgnoreWIP;

							if(strDraftBilling == "Yes")
								objSQlComm.Parameters["@CurrentStatus"].Value = "Drafted";
							else 
								objSQlComm.Parameters["@CurrentStatus"].Value = "";

							objSQlComm.Parameters["@DraftedByID"].Value = intLoginStaffID;

							objSQlComm.Parameters["@DraftDate"].Value = System.DateTime.Today;

							objSQlComm.Parameters["@CreatedBy"].Value = intUserID;

							objSQlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

							objSQlComm.Parameters["@FixedBill"].Value = strFixedBill;


							objSQlComm.ExecuteNonQuery();

						}
					}											
				}


				// analyse wip data by control and update balances
				objSQlComm.CommandText = "Select JOURNALID, WIPDRID, WIPCRID, CONVNETAMOUNT from WIP where JournalID=@JournalID";

				// Reads back every WIP row written under this invoice's master row so each amount
				// can be added to its WIPAnalysis control.
				objSQlComm.Parameters.Clear();

				objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));

				objSQlComm.Parameters["@JOURNALID"].Value = intInvoiceID;

				// A fixed three-column table holds debit ID, credit ID and converted amount, so
				// the reader can be closed before the updates run on the same connection.
				objData_Wip = new System.Data.DataTable();
				objData_Wip.Columns.Add("WIPDRID", System.Type.GetType("System.Int32"));
				objData_Wip.Columns.Add("WIPCRID", System.Type.GetType("System.Int32"));
				objData_Wip.Columns.Add("AMOUNT", System.Type.GetType("System.Double"));

				obRead = objSQlComm.ExecuteReader();
				
				while(obRead.Read())
				{
					// Amounts are converted by the currency factor and rounded to 2 places.
					// Example: 500 at factor 1.25 gives 400.
					objData_Wip.Rows.Add(new object[] {System.Convert.ToInt32(obRead["WIPDRID"].ToString()), System.Convert.ToInt32(obRead["WIPCRID"].ToString()), Round(System.Convert.ToDouble(obRead["CONVNETAMOUNT"].ToString())/this.dblCurrencyFactor,2)});
				}
				obRead.Close();
				obRead = null;

				int intDrID = 0;
				int intCrID = 0;
				double dblWipAmt = 0;
				int intAccID = 0;

				foreach(System.Data.DataRow dr in objData_Wip.Rows)
				{
					intDrID = System.Convert.ToInt32(dr["WIPDRID"].ToString());
					intCrID = System.Convert.ToInt32(dr["WIPCRID"].ToString());
					dblWipAmt = System.Convert.ToDouble(dr["AMOUNT"].ToString());

					intAccID=0;
					
					// A negative amount is posted as a positive entry on the opposite side by
					// swapping the IDs. Example: an Accrued WIP row with debit ID intAccruedCont,
					// credit ID 0 and amount -500 becomes a credit of 500 to intAccruedCont.
					if(dblWipAmt < 0)
					{
						intAccID = intDrID;
						intDrID = intCrID;
						intCrID = intAccID;
						dblWipAmt = System.Math.Abs(dblWipAmt);
					}

					// A positive debit ID adds to Debit. Otherwise Credit is increased on the
					// credit ID. When both IDs are 0, as on ignored-WIP rows, the update targets
					// WIPAnalysis ID 0.
					if(intDrID > 0)
					{
						objSQlComm.CommandText = "Update WIPAnalysis Set Debit=Debit+@Amount Where ID=@ID";
						intAccID = intDrID;
					}else
					{
						objSQlComm.CommandText = "Update WIPAnalysis Set Credit=Credit+@Amount Where ID=@ID";	
						intAccID = intCrID;
					}
					
					objSQlComm.Parameters.Clear();
	
					objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
					objSQlComm.Parameters["@ID"].Value = intAccID;

					objSQlComm.Parameters.Add(new SqlParameter("@Amount", System.Data.SqlDbType.Decimal));
					objSQlComm.Parameters["@Amount"].Value = dblWipAmt;


					objSQlComm.ExecuteNonQuery();
					// Clearing here leaves the command without parameters for the statement that
					// follows.
					objSQlComm.Parameters.Clear();
				}

				// update VAT for WIP
				// find out the VAT Proportion
				double dblActualNet = 0;
				// The invoice VAT total is shared across billed jobs in proportion to each job's
				// billed net. dblVATPortion tracks the shares handed out so far.
				double dblVATCo = 0;
				double dblVATPortion = 0;
				int intRowNum = 0;
				string strFilter = "NETAMOUNT <> 0";
				System.Array allocationRows;

				// The same NETAMOUNT filter as the job loop selects the rows that got an
				// ACTUALNETAMOUNT.
				allocationRows = objAlloc.Select(strFilter);

				foreach (System.Data.DataRow dr in allocationRows)
				{
					intRowNum++;

					if(dr["NETAMOUNT"] != System.DBNull.Value && System.Convert.ToDouble(dr["NETAMOUNT"]) != 0)
					{

						dblActualNet = 0;
						dblVATCo = 0;

						dblActualNet = System.Convert.ToDouble(dr["ACTUALNETAMOUNT"].ToString());
						// A total billed of 0 or less leaves every job's VAT share at 0. A
						// negative total is reset to 0 here, so the master row update below posts
						// a net of 0.
						if(dblTotalBilled <= 0) dblTotalBilled = 0;
						else
						{	
							// The last row takes the remainder so the shares add up to dblTotalAmt
							// exactly. Example: VAT 100 over three jobs of 100 each gives 33.33,
							// 33.33 and 33.34.
							if(intRowNum == allocationRows.Length)
							{
								dblVATCo = Round(dblTotalAmt - dblVATPortion, 2);
							}
							else
							{
								dblVATCo = Round((dblTotalAmt / dblTotalBilled) * dblActualNet,2);
								dblVATPortion = dblVATPortion + dblVATCo;
							}
						}

					
						// value gross,vat and net in WIP
						UpdateVATforWIP(System.Convert.ToInt32(dr["CLIENTID"].ToString()), System.Convert.ToInt32(dr["JOBID"].ToString()), intInvoiceID, dblActualNet + dblVATCo, dblVATCo);

					}

				}




				// The master row's provisional amounts are replaced by what was actually billed.
				// Example: 750 billed with 150 VAT sets debit and gross to 900, net to 750 and VAT
				// to 150.
				objSQlComm.Parameters.Clear();

				// update invoice amount
				strSQL = "UPDATE Journal SET ConvDebit=@ConvDebit, ConvNetAmount=@ConvNetAmount, ConvGrossAmount=@ConvGrossAmount,";
				strSQL = strSQL + "ConvVATAmount=@ConvVATAmount WHERE TranType='Sales Invoice' and TranSubType='Master Control' ";
				strSQL = strSQL + "and ID = @ID";

				objSQlComm.CommandText = strSQL;

				objSQlComm.Parameters.Clear();

				objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@ID"].Value = intInvoiceID;

				objSQlComm.Parameters.Add(new SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
				objSQlComm.Parameters["@ConvDebit"].Value = dblTotalBilled + dblTotalAmt;

				objSQlComm.Parameters.Add(new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Decimal));
				objSQlComm.Parameters["@ConvNetAmount"].Value = dblTotalBilled;

				objSQlComm.Parameters.Add(new SqlParameter("@ConvVATAmount", System.Data.SqlDbType.Decimal));
				objSQlComm.Parameters["@ConvVATAmount"].Value = dblTotalAmt;

				objSQlComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Decimal));
				objSQlComm.Parameters["@ConvGrossAmount"].Value = dblTotalBilled + dblTotalAmt;

				objSQlComm.ExecuteNonQuery();
				
				// Drafts leave the client fees balance unchanged. Otherwise the balance grows by
				// the invoice gross converted by the currency factor.
				if(strDraftBilling != "Yes")
					Functions.UpdateClientFeesBalance(objSQlComm, intClientID, Round((dblTotalBilled + dblTotalAmt) / dblCurrencyFactor, 2));

				// update fees balance for job
				System.Data.DataTable objWipJobData;
				// Per-job WIP amounts for this invoice, each with JOBID, ConvNetAmount and
				// ConvVATAmount. Rows with a zero net are filtered out.
				objWipJobData = FetchWIPJobData(intInvoiceID);
				string strJobFilter = "CONVNETAMOUNT <> 0";
				System.Array jobRows;

				jobRows = objWipJobData.Select(strJobFilter);

				foreach(System.Data.DataRow dr in jobRows)
				{
					// Each job's fees balance grows by its converted net plus VAT, and only when
					// the bill is not a draft.
					if(strDraftBilling != "Yes")
						Functions.UpdateJobFeesBalance(objSQlComm, System.Convert.ToInt32(dr["JOBID"].ToString()), Round((System.Convert.ToDouble(dr["ConvNetAmount"].ToString())+System.Convert.ToDouble(dr["ConvVATAmount"].ToString())) / dblCurrencyFactor, 2)) ;
				}

				// reduce wip
				AdjustWIPAlloc(intInvoiceID);


				// update posting of recurring journal
				objSQlComm.Parameters.Clear();

				// Records this posting on the recurring journal. LastEntry becomes GenerationDate
				// and EntriesPosted goes up by one in the same transaction, so a rollback leaves
				// the count unchanged.
				strSQL = "UPDATE RecurringJournal SET LastEntry = @LastEntry, EntriesPosted = EntriesPosted + 1 ";
				strSQL = strSQL + "WHERE TranID = @TranID AND TranType = 'Sales Invoice' ";

				objSQlComm.CommandText = strSQL;

				objSQlComm.Parameters.Clear();

				objSQlComm.Parameters.Add(new SqlParameter("@LastEntry", System.Data.SqlDbType.DateTime));
				objSQlComm.Parameters["@LastEntry"].Value = GenerationDate;

				objSQlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
				// The recurring bill is matched by the loaded intTranID, not by the new invoice's
				// _TranID.
				objSQlComm.Parameters["@TranID"].Value = intTranID;

				objSQlComm.ExecuteNonQuery();


				//recalculate converted amount
				if(_TranID > 0)
				{
					// Runs only when a positive TranID was assigned, with both the new TranID and
					// the master row's identity.
					RecalculateConvertedAmount(objSQlComm, _TranID, intInvoiceID);
				}

				// Update Nominal and Analysis Summary
				if(strDraftBilling != "Yes")
					UpdateNomAnalBal(intInvoiceID);


				// commit transaction
				EndTransaction();
				
				// Reached only after EndTransaction. The command and connection are released
				// before returning true.
				objSQlComm.Dispose();
				this.Connection.Close();		

				// Success means all statements ran within the one transaction.
				return true;

			}
			catch(System.Data.SqlClient.SqlException oErr)
			{
				// rollback transaction
				strErrMsg = oErr.ToString();
				// The outer handler stores the message in strErrMsg, while the job-level handlers
				// use ErrorMsg. In both cases the transaction is rolled back and false is
				// returned.
				SQLTran.Rollback();
				objSQlComm.Dispose();
				this.Connection.Close();		
				return false;
			}
		
		
		}

	}
}

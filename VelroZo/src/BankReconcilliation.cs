/*
 * Reads and updates Journal rows in SQL Server to reconcile one nominal account up to a cut-off
 * date, keeping its own connection, a running balance and the last error text between calls.
 * FetchGridData first caches receipt lines through FillSingleReceipt. It then adds per-type
 * journal totals to the balance behind NominalAccBalance and builds a grid table of single and
 * grouped entries, filling private scratch fields that GetSingleReceipt and the row loop share.
 * UpdateData writes the reconciled text and date back for one grid entry, GetNominalBalance
 * computes a separate balance, and SetLock and ReleaseLock pass the shared connection to UserLock.
 * Connection must be assigned before any of these run, and failures come back as false, null or 0
 * with ErrorMsg set.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	/// <summary>
	/// Instances keep state between calls: FetchGridData adds to the running balance rather than
	/// resetting it, and it replaces the two cached receipt DataSets each time it runs.
	/// </summary>
	public class BankReconcilliation
	{
		#region Public Property

		/// <summary>
		/// Sets or returns the account balance
		/// </summary>
		public double NominalAccBalance
		{
			// FetchGridData adds the journal totals to this value and never resets it, so whatever
			// is stored here before the call is where the computed balance starts.
			get{return dblAccountBal;}
			set{dblAccountBal = value;}
		}
		/// <summary>
		/// Sets or returns the unrecianciled payment amount
		/// </summary>
		public double OutstandingPayment
		{
			get{return dblOutPayment;}
			set{dblOutPayment = value;}
		}
		/// <summary>
		/// Sets or returns the unrecianciled receipt amount
		/// </summary>
		public double OutstandingReceipt
		{
			get{return dblOutReceipt;}
			set{dblOutReceipt = value;}
		}
		/// <summary>
		/// Sets or returns the recianciled balance of the account
		/// </summary>
		public double ReconciledBalance
		{
			get{return dblReconciledBal;}
			set{dblReconciledBal = value;}
		}
		/// <summary>
		/// Sets or returns the user identifier
		/// </summary>
		public int UserID
		{
			get{return intUserID;}
			set{intUserID = value;} 
		}
		/// <summary>
		/// Sets or returns the database connection
		/// </summary>
		public SqlConnection Connection
		{
			// Every data method closes and reopens this shared connection, and the receipt helpers
			// open extra connections from its ConnectionString, so it has to be set before any
			// data or lock method is called.
			set	{sqlConn = value;}
			get {return sqlConn;}
		}
		/// <summary>
		/// Sets or returns the application error message
		/// </summary>
		public string ErrorMsg
		{
			// Holds the full ToString text of the last caught exception, or the lock refusal
			// message; it is overwritten on each failure and is not cleared when a later call
			// succeeds.
			get{return strErrMsg;}
			set{strErrMsg = value;}
		}
		#endregion
		#region Public Method

		/// <summary>
		/// Update the single journal
		/// </summary>
		public bool UpdateData(string TranType, string TranSubType, int ID,int TranID,string DocNo,string Reconciled,DateTime ReconciledDate)
		{
			// Sets the Reconciled text and ReconcileDate on the Journal rows behind one grid
			// entry. It returns true, or false with ErrorMsg set on any exception. TranType, and
			// TranSubType for receipts, chooses the key: DocNo for lodgements, TranID for purchase
			// and fees journals, DocNo alone for analysis receipts, DocNo plus TranID for other
			// receipts and payments, and the row ID for anything else.
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				// An already open shared connection is closed first, so the update always runs on
				// a freshly opened connection.
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();

				sqlComm = new SqlCommand();
				sqlComm.Connection = sqlConn;
           
				string strSQLQuery = "UPDATE JOURNAL SET Reconciled = @Reconciled, ";
				// DateTime.MinValue, which Convert.ToDateTime(null) returns, marks a cleared date:
				// the SQL writes ReconcileDate = null and the parameter block below skips
				// @ReconcileDate, so these two checks must stay in step.
				if (ReconciledDate == Convert.ToDateTime(null))
					strSQLQuery = strSQLQuery + "ReconcileDate = null ";
				else
					strSQLQuery = strSQLQuery + "ReconcileDate = @ReconcileDate ";

				// Order matters: the Receipt-with-Analysis test must come before the plain Receipt
				// test, or it would never be reached. A Lodgement matches every RECEIPT row with
				// the DocNo, whatever its subtype or nominal, so one call marks all its lines. Any
				// TranType not listed, such as Bank Transfer or Nominal Journal, falls back to the
				// single row ID.
				if (TranType == "Lodgement")
					strSQLQuery = strSQLQuery + "WHERE DocNo = @DocNo AND TranType = 'RECEIPT' ";
			    else if (TranType == "Purchase Journal")
					strSQLQuery = strSQLQuery + "WHERE TranID = @TranID AND TranType = 'Purchase Journal' ";
				else if (TranType == "Fees Journal")
					strSQLQuery = strSQLQuery + "WHERE TranID = @TranID AND TranType = 'Fees Journal' ";
				else if (TranType == "Receipt" & TranSubType=="Analysis")
					strSQLQuery = strSQLQuery + "WHERE DocNo = @DocNo AND TranType = 'RECEIPT' and TranSubType ='Analysis' ";
			    else if (TranType == "Receipt")
					strSQLQuery = strSQLQuery + "WHERE DocNo = @DocNo AND TranID = @TranID AND TranType = 'RECEIPT' ";
				else if (TranType == "Payment")
					strSQLQuery = strSQLQuery + "WHERE DocNo = @DocNo AND TranID = @TranID AND TranType = 'Payment' ";
				else
					strSQLQuery = strSQLQuery + "WHERE ID = @ID ";


				// Parameters are added in the same branch order as the WHERE clause above, so each
				// placeholder in the text gets exactly one matching parameter.
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strSQLQuery;
				
				if (TranType=="Lodgement")
				{
					sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
					sqlComm.Parameters["@DocNo"].Value = DocNo;
				}
				else if (TranType=="Purchase Journal")
				{
					sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
					sqlComm.Parameters["@TranID"].Value = TranID;
				}
				else if (TranType=="Fees Journal")
				{
					sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
					sqlComm.Parameters["@TranID"].Value = TranID;
				}
				else if (TranType=="Receipt" & TranSubType=="Analysis")
				{
					sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
					sqlComm.Parameters["@DocNo"].Value = DocNo;
				}
				else if (TranType=="Receipt")
				{
					sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
					sqlComm.Parameters["@DocNo"].Value = DocNo;
					sqlComm.Parameters["@TranID"].Value = TranID;
				}
				else if (TranType=="Payment")
				{
					sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
					sqlComm.Parameters["@DocNo"].Value = DocNo;
					sqlComm.Parameters["@TranID"].Value = TranID;
				}
				else
				{
					sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					sqlComm.Parameters["@ID"].Value = ID;
				}
				// Reconciled is stored as text; when FetchGridData reads the grid back it maps
				// "Yes" to true and "No" or NULL to false.
				sqlComm.Parameters.Add(new SqlParameter("@Reconciled", SqlDbType.VarChar));
				sqlComm.Parameters["@Reconciled"].Value = Reconciled;

				if (ReconciledDate!=Convert.ToDateTime(null))
				{
					sqlComm.Parameters.Add(new SqlParameter("@ReconcileDate", SqlDbType.DateTime));
					sqlComm.Parameters["@ReconcileDate"].Value = ReconciledDate;
				}

				// attempt to update data
				sqlComm.ExecuteNonQuery();
				// The command is disposed and the connection closed both here and in the catch
				// block, so the shared connection is left closed after every call.
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				
				return true;
			}
			catch (Exception ErrorMessage)
			{
                // Every exception type is caught here, whereas FetchGridData and GetNominalBalance
                // handle only SqlException and let others propagate.
                ErrorMsg = ErrorMessage.ToString();
				if (sqlComm != null)
					sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}
		/// <summary>
		/// Fetch Grid Data
		/// </summary>
		public DataTable FetchGridData(int NominalID,DateTime ReconcileDate,string Entriestype,bool boolReceiptOnly)
		{
			// Returns a grid of journal entries for NominalID dated on or before ReconcileDate.
			// Entriestype "Reconciled" keeps rows with a ReconcileDate, "Unreconciled" keeps rows
			// without one, and any other value keeps all rows. As a side effect the method adds
			// the account's totals to dblAccountBal. The receipt caches are filled first, on their
			// own connection, because GetSingleReceipt reads them while the main reader below is
			// still open.
			FillSingleReceipt(NominalID,ReconcileDate);
			string strQ1;
			SqlDataReader dsBankReconcile = null;
			DataTable dtBankReconcile = null;
			Cursor.Current = Cursors.WaitCursor;
			DateTime pReconcileDate;

			double pDebit = 0,pCredit=0,pTemp=0;
			try
			{
				sqlComm = new SqlCommand();
				dtBankReconcile = new DataTable();
                
				sqlComm.Connection = sqlConn;
				
				// Closing an open connection first discards any state left from an earlier call;
				// FillSingleReceipt has already finished on its own connection by this point.
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();


				// First query: one total row per TranType for Master Control receipts and
				// payments, bank transfers, nominal journals other than opening balances, and
				// purchase, fees and sales Analysis lines. The second half of the UNION ALL
				// returns receipt and payment Analysis lines with Sum(Debit) and Sum(Credit)
				// swapped and Reverse set to 'Yes'. So Receipt or Payment can each appear twice.
				strQ1 = "SELECT TranType,Sum(Credit) Credit, Sum(Debit) Debit,Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,Sum(ConvGrossAmount1) ConvGrossAmount1,";
				strQ1 = strQ1 + " Sum(VATAmount) VATAmount,Sum(ConvVATAmount) ConvVATAmount,'' as Reverse ";
				strQ1 = strQ1 + "FROM Journal WHERE ";
		        strQ1 = strQ1 + "((TranType IN ('Payment','Receipt') AND TranSubType = 'Master Control') ";
				strQ1 = strQ1 + "OR (TranType = 'Bank Transfer') ";
				strQ1 = strQ1 + "OR ((TranType = 'Nominal Journal') and (TransubType !='Opening Balance')) ";
                strQ1 = strQ1 + "OR (TranType IN ('Purchase Journal','Purchase Invoice','Purchase Credit Note','Fees Journal','Sales Invoice','Sales Credit Note') AND TranSubType = 'Analysis')) ";
                strQ1 = strQ1 + "AND (NominalID = @NominalID) AND TranDate <= @TranDate ";
				strQ1 = strQ1 + "Group by TranType ";

				strQ1 = strQ1 + "Union All ";

				strQ1 = strQ1 + "SELECT TranType,Sum(Debit) Credit, Sum(Credit) Debit,Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,Sum(ConvGrossAmount1) ConvGrossAmount1,";
				strQ1 = strQ1 + " Sum(VATAmount) VATAmount,Sum(ConvVATAmount) ConvVATAmount,'Yes' as Reverse ";
				strQ1 = strQ1 + "FROM Journal WHERE ";
				strQ1 = strQ1 + "((TranType IN ('Payment','Receipt') AND TranSubType = 'Analysis')) ";
				strQ1 = strQ1 + "AND (NominalID = @NominalID) AND TranDate <= @TranDate ";
				strQ1 = strQ1 + "Group by TranType ";

				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strQ1;
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters["@NominalID"].Value = NominalID;
				sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
				sqlComm.Parameters["@TranDate"].Value = ReconcileDate;
				// Both queries include lines dated up to and including ReconcileDate, compared as
				// a full DateTime with its time of day.
				dsBankReconcile = sqlComm.ExecuteReader();

				string ReverseEntry="";
				// Each total row moves the running balance: debits add and credits subtract. Bank
				// transfers and nominal journals use ConvGrossAmount1 when it is non-zero, taking
				// its sign from whichever of Credit or Debit is non-zero. For example,
				// ConvGrossAmount1 50 with Credit 60 and Debit 0 lowers the balance by 50; with
				// ConvGrossAmount1 0 the same row lowers it by 60.
				while(dsBankReconcile.Read())
				{
					strpTranType = dsBankReconcile["TranType"].ToString();
					if (strpTranType=="Bank Transfer" || strpTranType=="Nominal Journal")
					{
						pTemp = SetDoubleValue(dsBankReconcile["ConvGrossAmount1"]);
						pCredit = SetDoubleValue(dsBankReconcile["Credit"]);
						pDebit = SetDoubleValue(dsBankReconcile["Debit"]);

						if (pTemp==0)
							dblAccountBal =  dblAccountBal + pDebit - pCredit;
						else
						{
							if (pCredit!=0)
								dblAccountBal =  dblAccountBal - pTemp;							
							if (pDebit!=0)
								dblAccountBal =  dblAccountBal + pTemp;	
						}
					}
					else
					{
						// Receipt totals prefer the ConvDebit and ConvCredit sums and fall back to
						// Debit and Credit for each side whose converted sum is zero; every other
						// type uses Debit and Credit directly. In the reversed half the swapped
						// aliases apply only to Debit and Credit, while the Conv sums keep their
						// own sides.
						if (strpTranType=="Lodgement" || strpTranType== "Receipt")
						{
							pDebit = SetDoubleValue(dsBankReconcile["ConvDebit"]);
							pCredit = SetDoubleValue(dsBankReconcile["ConvCredit"]);
							if (pDebit==0)
								pDebit = SetDoubleValue(dsBankReconcile["Debit"]);
							if (pCredit==0)
								pCredit = SetDoubleValue(dsBankReconcile["Credit"]);
						}
						else
						{
							pCredit = SetDoubleValue(dsBankReconcile["Credit"]);
							pDebit = SetDoubleValue(dsBankReconcile["Debit"]);
						}
						if (pCredit!=0)
							dblAccountBal =  dblAccountBal - pCredit;
						if (pDebit!=0)
							dblAccountBal =  dblAccountBal + pDebit;
					}
				}
				// The reader has to be closed before the same command and connection run the grid
				// query, because a connection serves only one open reader at a time unless
				// multiple active result sets are enabled.
				dsBankReconcile.Close();

				// With boolReceiptOnly, receipts that have a DocNo are listed per TranID, DocNo
				// and RefNo, all labelled Receipt. Master Control lines get Reverse '' and
				// Analysis lines get Reverse 'Yes'.
				if (boolReceiptOnly)
				{
					strQ1 = "SELECT 0 AS ID, TranID, DOCDATE AS TrnDate, ";
			        strQ1 = strQ1 + "'Receipt' As TranType, DOCNO, ";
			        strQ1 = strQ1 + "RefNo, SUM(Credit) Credit, SUM(Debit) Debit, ";
			        strQ1 = strQ1 + "Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,Sum(ConvGrossAmount1) ConvGrossAmount1, ";
			        strQ1 = strQ1 + "Sum(VATAmount) VATAmount, Sum(ConvVATAmount) ConvVATAmount, ";
			        // CAST(FLOOR(CAST(... AS Float)) AS DateTime) drops the time of day, so lines
			        // reconciled at different times on the same date fall into one group.
			        strQ1 = strQ1 + "HeaderNarration As Narration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) as ReconcileDate,'' as Type,'' as Name,'' as Reverse ";
					strQ1 = strQ1 + "FROM JOURNAL WHERE ";
			        strQ1 = strQ1 + "TRANTYPE = 'RECEIPT' AND TRANSUBTYPE = 'Master Control' AND ";
			        strQ1 = strQ1 + "DOCNO IS NOT NULL AND NominalID = @NominalID AND DOCDATE <= @TranDate ";
					if (Entriestype=="Reconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
					else if (Entriestype=="Unreconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NULL ";
					strQ1 = strQ1 + "GROUP By TranID,DocDate, DocNo,RefNo, HeaderNarration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) ";

					// UNION, unlike UNION ALL, drops rows that match in every column; the Reverse
					// and Type columns keep rows from different branches apart.
					strQ1 = strQ1 + "UNION ";

					strQ1 = strQ1 + "SELECT 0 AS ID, TranID, DOCDATE AS TrnDate, ";
					strQ1 = strQ1 + "'Receipt' As TranType, DOCNO, ";
					strQ1 = strQ1 + "RefNo, SUM(Credit) Credit, SUM(Debit) Debit, ";
					strQ1 = strQ1 + "Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,Sum(ConvGrossAmount1) ConvGrossAmount1, ";
                    strQ1 = strQ1 + "Sum(VATAmount) VATAmount, Sum(ConvVATAmount) ConvVATAmount, ";
					strQ1 = strQ1 + "HeaderNarration As Narration, Reconciled,CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) as ReconcileDate,'' as Type,'' as Name ,'Yes' as Reverse ";
					strQ1 = strQ1 + "FROM JOURNAL WHERE ";
					strQ1 = strQ1 + "TRANTYPE = 'RECEIPT' AND TRANSUBTYPE = 'Analysis' AND ";
					strQ1 = strQ1 + "DOCNO IS NOT NULL AND NominalID = @NominalID AND DOCDATE <= @TranDate ";
					if (Entriestype=="Reconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
					else if (Entriestype=="Unreconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NULL ";
					strQ1 = strQ1 + "GROUP By TranID,DocDate, DocNo,RefNo, HeaderNarration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) ";
				}
				else
				{
					// Otherwise receipts with a DocNo are grouped by date, DocNo, narration and
					// reconciled state. Groups with more than one TranID become a Lodgement row.
					// Groups with one or none become a Receipt row tagged Type 'Single Receipt',
					// which the read loop expands from the caches. The same split is repeated for
					// Analysis lines with Reverse 'Yes'. ID and TranID come back as 0 in all these
					// rows.
					strQ1 = "SELECT 0 AS ID, 0 AS TranID, DOCDATE AS TrnDate, ";
					strQ1 = strQ1 + "'Lodgement' As TranType, DOCNO, ";
					strQ1 = strQ1 + "'' AS RefNo, SUM(Credit) Credit, SUM(Debit) Debit, ";
					strQ1 = strQ1 + "Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,Sum(ConvGrossAmount1) ConvGrossAmount1, ";
                    strQ1 = strQ1 + "Sum(VATAmount) VATAmount, Sum(ConvVATAmount) ConvVATAmount, ";
					strQ1 = strQ1 + "HeaderNarration As Narration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) as ReconcileDate,'' as Type,'' as Name,'' as Reverse ";
					strQ1 = strQ1 + "FROM JOURNAL WHERE ";
					strQ1 = strQ1 + "TRANTYPE = 'RECEIPT' AND TRANSUBTYPE = 'Master Control' AND ";
					strQ1 = strQ1 + "DOCNO IS NOT NULL AND NominalID = @NominalID AND DOCDATE <= @TranDate ";
					if (Entriestype=="Reconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
					else if (Entriestype=="Unreconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NULL ";
					strQ1 = strQ1 + "GROUP By DocDate, DocNo, HeaderNarration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) ";
					// Count(TranID) counts the non-null TranIDs in each group: a DocNo whose
					// header lines carry three TranIDs sums into one Lodgement row, and one with a
					// single TranID goes to the Single Receipt branch below.
					strQ1 = strQ1 + "having Count(TranID) >1 ";

					strQ1 = strQ1 + "UNION ";

					strQ1 = strQ1 + "SELECT 0 AS ID,0 as TranID, DOCDATE AS TrnDate, ";
					strQ1 = strQ1 + "'Receipt' As TranType, DOCNO, ";
					strQ1 = strQ1 + "'' as RefNo, SUM(Credit) Credit, SUM(Debit) Debit, ";
					strQ1 = strQ1 + "Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,Sum(ConvGrossAmount1) ConvGrossAmount1, ";
                    strQ1 = strQ1 + "Sum(VATAmount) VATAmount, Sum(ConvVATAmount) ConvVATAmount, ";
					strQ1 = strQ1 + "HeaderNarration As Narration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) as ReconcileDate,'Single Receipt' as Type,'' as Name,'' as Reverse ";
					strQ1 = strQ1 + "FROM JOURNAL WHERE ";
					strQ1 = strQ1 + "TRANTYPE = 'RECEIPT' AND TRANSUBTYPE = 'Master Control' AND ";
					strQ1 = strQ1 + "DOCNO IS NOT NULL AND NominalID = @NominalID AND DOCDATE <= @TranDate ";
					if (Entriestype=="Reconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
					else if (Entriestype=="Unreconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NULL ";
					strQ1 = strQ1 + "GROUP By DocDate, DocNo, HeaderNarration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) ";
					strQ1 = strQ1 + "having Count(TranID) <=1 ";

					strQ1 = strQ1 + "UNION ";

					strQ1 = strQ1 + "SELECT 0 AS ID, 0 AS TranID, DOCDATE AS TrnDate, ";
					strQ1 = strQ1 + "'Lodgement' As TranType, DOCNO, ";
					strQ1 = strQ1 + "'' AS RefNo, SUM(Credit) Credit, SUM(Debit) Debit, ";
					strQ1 = strQ1 + "Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,Sum(ConvGrossAmount1) ConvGrossAmount1, ";
                    strQ1 = strQ1 + "Sum(VATAmount) VATAmount, Sum(ConvVATAmount) ConvVATAmount, ";
					strQ1 = strQ1 + "HeaderNarration As Narration, Reconciled,CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) as ReconcileDate,'' as Type,'' as Name ,'Yes' as Reverse ";
					strQ1 = strQ1 + "FROM JOURNAL WHERE ";
					strQ1 = strQ1 + "TRANTYPE = 'RECEIPT' AND TRANSUBTYPE = 'Analysis' AND ";
					strQ1 = strQ1 + "DOCNO IS NOT NULL AND NominalID = @NominalID AND DOCDATE <= @TranDate ";
					if (Entriestype=="Reconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
					else if (Entriestype=="Unreconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NULL ";
					strQ1 = strQ1 + "GROUP By DocDate, DocNo, HeaderNarration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) ";
					strQ1 = strQ1 + "having Count(TranID) >1 ";

					strQ1 = strQ1 + "UNION ";

					strQ1 = strQ1 + "SELECT 0 AS ID,0 as TranID, DOCDATE AS TrnDate, ";
					strQ1 = strQ1 + "'Receipt' As TranType, DOCNO, ";
					strQ1 = strQ1 + "'' AS RefNo, SUM(Credit) Credit, SUM(Debit) Debit, ";
					strQ1 = strQ1 + "Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,Sum(ConvGrossAmount1) ConvGrossAmount1, ";
                    strQ1 = strQ1 + "Sum(VATAmount) VATAmount, Sum(ConvVATAmount) ConvVATAmount, ";
					strQ1 = strQ1 + "HeaderNarration As Narration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) as ReconcileDate,'Single Receipt' as Type,'' as Name,'Yes' as Reverse ";
					strQ1 = strQ1 + "FROM JOURNAL WHERE ";
					strQ1 = strQ1 + "TRANTYPE = 'RECEIPT' AND TRANSUBTYPE = 'Analysis' AND ";
					strQ1 = strQ1 + "DOCNO IS NOT NULL AND NominalID = @NominalID AND DOCDATE <= @TranDate ";
					if (Entriestype=="Reconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
					else if (Entriestype=="Unreconciled")
						strQ1 = strQ1 + "AND ReconcileDate IS NULL ";
					strQ1 = strQ1 + "GROUP By DocDate, DocNo, HeaderNarration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) ";
					strQ1 = strQ1 + "having Count(TranID) <=1 ";
				}
				// Add here single Journal Transaction without Docno
				strQ1 = strQ1 + "UNION ";
				// Receipt lines with a NULL or empty DocNo cannot be grouped, so Master Control
				// and Analysis lines are listed one by one with their own ID and TranID; these are
				// dated by TranDate rather than DocDate.
				strQ1 = strQ1 + "SELECT ID, TranID, TranDate AS TrnDate, TranType, DOCNO, ";
				strQ1 = strQ1 + "RefNo, Credit, Debit,";
                strQ1 = strQ1 + "ConvCredit,ConvDebit,ConvGrossAmount1, ";
                strQ1 = strQ1 + "VATAmount, ConvVATAmount, ";
				strQ1 = strQ1 + "Narration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) as ReconcileDate,'' as Type,'' as Name,'' as Reverse ";
				strQ1 = strQ1 + "FROM JOURNAL WHERE ";
				strQ1 = strQ1 + "TRANTYPE = 'RECEIPT' AND TRANSUBTYPE = 'Master Control' AND ";
				strQ1 = strQ1 + "(DOCNO IS NULL OR DOCNO = '') AND NominalID = @NominalID AND ";
				strQ1 = strQ1 + "TranDate <= @TranDate ";
				if (Entriestype=="Reconciled")
					strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
				else if (Entriestype=="Unreconciled")
					strQ1 = strQ1 + "AND ReconcileDate IS NULL ";
				
				strQ1 = strQ1 + "UNION ";
				
				strQ1 = strQ1 + "SELECT ID, TranID, TranDate AS TrnDate, TranType, DOCNO, ";
				strQ1 = strQ1 + "RefNo, Credit, Debit,";
                strQ1 = strQ1 + "ConvCredit,ConvDebit,ConvGrossAmount1, ";
                strQ1 = strQ1 + "VATAmount, ConvVATAmount, ";
				strQ1 = strQ1 + "Narration, Reconciled, CAST(FLOOR(CAST(Reconciledate AS Float)) AS DateTime) as ReconcileDate,'' as Type,'' as Name,'' as Reverse ";
				strQ1 = strQ1 + "FROM JOURNAL WHERE ";
				strQ1 = strQ1 + "TRANTYPE = 'RECEIPT' AND TRANSUBTYPE = 'Analysis' AND ";
				strQ1 = strQ1 + "(DOCNO IS NULL OR DOCNO = '') AND NominalID = @NominalID AND ";
				strQ1 = strQ1 + "TranDate <= @TranDate ";
				if (Entriestype=="Reconciled")
					strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
				else if (Entriestype=="Unreconciled")
					strQ1 = strQ1 + "AND ReconcileDate IS NULL ";
				
				strQ1 = strQ1 + "UNION ";
				
				// Payment header and analysis lines are listed one by one, with the supplier's
				// name reached through left joins to Supplier and Name. A payment without a
				// supplier still appears with a NULL Name, and analysis lines carry Reverse 'Yes'.
				strQ1 = strQ1 + "SELECT J.ID, J.TranID, J.TranDate AS TrnDate, J.TranType, J.DocNo, ";
				strQ1 = strQ1 + "J.RefNo, J.Credit, J.Debit,";
                strQ1 = strQ1 + "J.ConvCredit,J.ConvDebit,ConvGrossAmount1, ";
                strQ1 = strQ1 + "J.VATAmount,J.ConvVATAmount, ";
				strQ1 = strQ1 + "J.Narration, J.Reconciled, J.ReconcileDate,'' as Type,N.Name,'' as Reverse ";
				strQ1 = strQ1 + "FROM JOURNAL J ";
				strQ1 = strQ1 + "Left Join Supplier S on J.SupplierID=S.ID ";
				strQ1 = strQ1 + "Left Join Name N on S.NameID=N.ID ";
				strQ1 = strQ1 + "WHERE J.TranType = 'Payment' AND J.TranSubType = 'Master Control' AND ";
				strQ1 = strQ1 + "(J.NominalID = @NominalID) AND J.TranDate <= @TranDate ";
				if (Entriestype=="Reconciled")
					strQ1 = strQ1 + "AND J.ReconcileDate IS NOT NULL ";
				else if (Entriestype=="Unreconciled")
					strQ1 = strQ1 + "AND J.ReconcileDate IS NULL ";


				strQ1 = strQ1 + "UNION ";
				
				strQ1 = strQ1 + "SELECT J.ID, J.TranID, J.TranDate AS TrnDate, J.TranType, J.DocNo, ";
				strQ1 = strQ1 + "J.RefNo, J.Credit, J.Debit,";
                strQ1 = strQ1 + "J.ConvCredit,J.ConvDebit,ConvGrossAmount1, ";
                strQ1 = strQ1 + "J.VATAmount,J.ConvVATAmount, ";
				strQ1 = strQ1 + "J.Narration, J.Reconciled, J.ReconcileDate,'' as Type,N.Name,'Yes' as Reverse ";
				strQ1 = strQ1 + "FROM JOURNAL J ";
				strQ1 = strQ1 + "Left Join Supplier S on J.SupplierID=S.ID ";
				strQ1 = strQ1 + "Left Join Name N on S.NameID=N.ID ";
				strQ1 = strQ1 + "WHERE J.TranType = 'Payment' AND J.TranSubType = 'Analysis' AND ";
				strQ1 = strQ1 + "(J.NominalID = @NominalID) AND J.TranDate <= @TranDate ";
				if (Entriestype=="Reconciled")
					strQ1 = strQ1 + "AND J.ReconcileDate IS NOT NULL ";
				else if (Entriestype=="Unreconciled")
					strQ1 = strQ1 + "AND J.ReconcileDate IS NULL ";



				strQ1 = strQ1 + "UNION ";

				strQ1 = strQ1 + "SELECT ID, TranID, TranDate AS TrnDate, TranType, DocNo, ";
				strQ1 = strQ1 + "RefNo, Credit, Debit,";
                strQ1 = strQ1 + "ConvCredit,ConvDebit,ConvGrossAmount1, ";
                strQ1 = strQ1 + "VATAmount,ConvVATAmount, ";
				strQ1 = strQ1 + "Narration, Reconciled, ReconcileDate,'' as Type,'' as Name,'' as Reverse ";
				strQ1 = strQ1 + "FROM JOURNAL WHERE ";
				// AND binds tighter than OR here, so the Opening Balance exclusion applies only to
				// nominal journals, and every bank transfer line for the account is included.
				strQ1 = strQ1 + "((TranType ='Bank Transfer') or ";
				strQ1 = strQ1 + "(TranType='Nominal Journal') and (TransubType !='Opening Balance')) ";
			    strQ1 = strQ1 + "and NominalID = @NominalID AND TranDate <= @TranDate ";
				if (Entriestype=="Reconciled")
					strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
				else if (Entriestype=="Unreconciled")
					strQ1 = strQ1 + "AND ReconcileDate IS NULL ";

				strQ1 = strQ1 + "UNION ";

				strQ1 = strQ1 + "SELECT ID, TranID, TranDate AS TrnDate, TranType, DocNo, ";
				strQ1 = strQ1 + "RefNo, Credit, Debit,";
                strQ1 = strQ1 + "ConvCredit,ConvDebit,ConvGrossAmount1, ";
                strQ1 = strQ1 + "VATAmount,ConvVATAmount, ";
				strQ1 = strQ1 + "Narration, Reconciled, ReconcileDate,'' as Type,'' as Name,'' as Reverse ";
				strQ1 = strQ1 + "FROM JOURNAL WHERE ";
                strQ1 = strQ1 + "TranType IN ('Purchase Journal','Purchase Invoice','Purchase Credit Note','Fees Journal','Sales Invoice','Sales Credit Note') AND TranSubType = 'Analysis' AND ";
				strQ1 = strQ1 + "NominalID = @NominalID AND TranDate <= @TranDate ";
				if (Entriestype=="Reconciled")
					strQ1 = strQ1 + "AND ReconcileDate IS NOT NULL ";
				else if (Entriestype=="Unreconciled")
					strQ1 = strQ1 + "AND ReconcileDate IS NULL ";
				// A single ORDER BY after the last SELECT sorts the whole union by date.
				strQ1 = strQ1 + "Order By TrnDate ";
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strQ1;
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters["@NominalID"].Value = NominalID;
				sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
				sqlComm.Parameters["@TranDate"].Value = ReconcileDate;
				dsBankReconcile = sqlComm.ExecuteReader();
				// The 13 columns are filled by position in Rows.Add below, so the object array
				// there must keep this order. Currency holds a signed amount, negative for
				// credits, and Credit and Debit hold the alternate amounts, as traced at the end
				// of the loop. TranSubType is filled only for reversed lodgements that are
				// relabelled as receipts.
				dtBankReconcile.Columns.Add("ID", System.Type.GetType("System.Int32"));
				dtBankReconcile.Columns.Add("TranID", System.Type.GetType("System.Int32"));
				dtBankReconcile.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
				dtBankReconcile.Columns.Add("TranType", System.Type.GetType("System.String"));
				dtBankReconcile.Columns.Add("TranSubType", System.Type.GetType("System.String"));
				dtBankReconcile.Columns.Add("DocNo", System.Type.GetType("System.String"));
				dtBankReconcile.Columns.Add("RefNo", System.Type.GetType("System.String"));
				dtBankReconcile.Columns.Add("Currency", System.Type.GetType("System.Double"));
				dtBankReconcile.Columns.Add("Credit", System.Type.GetType("System.Double"));
				dtBankReconcile.Columns.Add("Debit", System.Type.GetType("System.Double"));
				dtBankReconcile.Columns.Add("Narration", System.Type.GetType("System.String"));
				dtBankReconcile.Columns.Add("Reconciled", System.Type.GetType("System.Boolean"));
				dtBankReconcile.Columns.Add("ReconcileDate", System.Type.GetType("System.DateTime"));

				bool pReconciled = false;
			    ReverseEntry="";
				string SingleType="";
				// Each reader row becomes exactly one grid row. The scratch fields are reset first
				// so that values from the previous row do not carry into this one.
				while (dsBankReconcile.Read())
				{
					intpID = 0;
					intpTranID = 0;
					dtpTranDate = Convert.ToDateTime(null);
					strpTranType = "";
					strpTranSubType = "";
					strpDocNo = "";
					strpRefNo = "";
					dblpTempCr = 0;
					dblpTempDr = 0;
					strpNarration = "";
					boolpReconciled = false;
					dtpReconcileDate = Convert.ToDateTime(null);

					// Reverse is 'Yes' for rows built from Analysis lines and '' otherwise; it
					// chooses the cache GetSingleReceipt searches and gates the Lodgement
					// relabelling below.
					ReverseEntry= dsBankReconcile["Reverse"].ToString();
					intpID = SetIntegerValue(dsBankReconcile["ID"]);
					intpTranID = SetIntegerValue(dsBankReconcile["TranID"]);
					dtpTranDate = SetDateTimeValue(dsBankReconcile["TrnDate"]);
					strpTranType = Convert.ToString(dsBankReconcile["TranType"]);
					strpDocNo = Convert.ToString(dsBankReconcile["DocNo"]);
					strpRefNo = Convert.ToString(dsBankReconcile["RefNo"]);
					SingleType=dsBankReconcile["Type"].ToString();
					// A NULL ReconcileDate becomes DateTime.MinValue, the same no-date marker
					// UpdateData recognises.
					if (dsBankReconcile["ReconcileDate"]==DBNull.Value)
						pReconcileDate = Convert.ToDateTime(null);
					else
						pReconcileDate = Convert.ToDateTime(dsBankReconcile["ReconcileDate"]);
					// A reversed Lodgement row is relabelled Receipt with subtype Analysis when
					// IsMultipleReceipt returns false. That happens when at most one Master
					// Control receipt line in the whole table has the DocNo, and also for an empty
					// DocNo or a failed query.
					if (ReverseEntry=="Yes" && strpTranType=="Lodgement")
					{
						if (IsMultipleReceipt(strpDocNo)==false)
						{
							strpTranSubType = "Analysis";
							strpTranType="Receipt";
						}
					}
					// Single Receipt rows take their values from the cached lines for the DocNo
					// instead of the reader: the Analysis cache for reversed rows and the Master
					// Control cache for the rest.
					if (SingleType=="Single Receipt")
					{
						GetSingleReceipt(dsBankReconcile["DocNo"].ToString(),ReverseEntry);
					}
					else
					{
						dblCurrency = 0;
						// Reconciled text maps to the Boolean column: NULL and "No" give false and
						// "Yes" gives true.
						if (dsBankReconcile["Reconciled"]==DBNull.Value)
							pReconciled = false;
						else if (Convert.ToString(dsBankReconcile["Reconciled"])=="No")
							pReconciled = false;
						else if (Convert.ToString(dsBankReconcile["Reconciled"])=="Yes")
							pReconciled = true;

						// Receipts and lodgements take Debit and Credit as their primary amounts
						// and ConvDebit/ConvCredit as the alternate. Other types do the opposite:
						// Conv amounts first, falling back per side to Debit and Credit when zero,
						// with Debit and Credit as the alternate.
						if (strpTranType=="Lodgement" || strpTranType== "Receipt")
						{
							pDebit = SetDoubleValue(dsBankReconcile["Debit"]);
							pCredit = SetDoubleValue(dsBankReconcile["Credit"]);
						}
						else
						{
							pDebit = SetDoubleValue(dsBankReconcile["ConvDebit"]);
							pCredit = SetDoubleValue(dsBankReconcile["ConvCredit"]);
						}
						if (pDebit==0)
							pDebit = SetDoubleValue(dsBankReconcile["Debit"]);
						if (pCredit==0)
							pCredit = SetDoubleValue(dsBankReconcile["Credit"]);
						// For bank transfers and nominal journals the alternate amount is
						// ConvGrossAmount1 when it is non-zero; otherwise dblCurrency stays 0.
						if (strpTranType=="Bank Transfer" ||  strpTranType=="Nominal Journal")
						{
							pTemp = SetDoubleValue(dsBankReconcile["ConvGrossAmount1"]);
							if (pTemp!=0)
								dblCurrency = pTemp;
						}
						else
						{
							if (strpTranType=="Lodgement" || strpTranType== "Receipt")
							{
								dblTempCuCr = SetDoubleValue(dsBankReconcile["ConvCredit"]);
								dblTempCuDr = SetDoubleValue(dsBankReconcile["ConvDebit"]);
							}
							else
							{
								dblTempCuCr = SetDoubleValue(dsBankReconcile["Credit"]);
								dblTempCuDr = SetDoubleValue(dsBankReconcile["Debit"]);
							}
							// When both alternate sides are non-zero, the debit wins because it is
							// assigned last.
							if (dblTempCuCr!=0)
								dblCurrency = dblTempCuCr;
							if (dblTempCuDr!=0)
								dblCurrency = dblTempCuDr;
						}
                        ReverseEntry= dsBankReconcile["Reverse"].ToString();
						dblpTempCr = pCredit;
						dblpTempDr = pDebit;
						strpNarration = Convert.ToString(dsBankReconcile["Narration"]);
						// Payment narration gets the supplier name in front: name S and narration
						// "Rent" give "S - Rent". A blank narration is replaced by the name alone.
						if (strpTranType=="Payment")
						{
							if (strpNarration.Trim()=="")
								strpNarration = Convert.ToString(dsBankReconcile["Name"]);
							else
							{
								if (Convert.ToString(dsBankReconcile["Name"])!="")
									strpNarration = Convert.ToString(dsBankReconcile["Name"]) + " - " + strpNarration;
							}
						}
						boolpReconciled = pReconciled;
						dtpReconcileDate = pReconcileDate;
					}
					// Swaps the amounts so that Credit and Debit show the alternate amount and
					// Currency shows the primary amount, negative for a credit. For a Payment with
					// Credit 100 and ConvCredit 80, the primary credit is 80 and the alternate is
					// 100: pTempCr becomes 100 and pCuAmt -80, so the row shows Credit 100, Debit
					// 0, Currency -80. A zero alternate leaves the primary value in place.
					double pTempDr = 0;
					double pTempCr = 0;
					double pCuAmt = 0;
					if (dblpTempCr !=0)
					{
						pTempCr = dblCurrency;
						pCuAmt = -dblpTempCr;
					}
					if (dblpTempDr !=0)
					{
						pTempDr = dblCurrency;
						pCuAmt = dblpTempDr;
					}
					if (pTempCr !=0)
						dblpTempCr = pTempCr;
					if (pTempDr !=0)
						dblpTempDr = pTempDr;
					dblCurrency = pCuAmt;

					dtBankReconcile.Rows.Add(new object[] {
											   intpID,intpTranID,dtpTranDate, strpTranType, strpTranSubType, 
											   strpDocNo, strpRefNo, dblCurrency, dblpTempCr,dblpTempDr,
											   strpNarration,boolpReconciled,dtpReconcileDate
										   });
				}
				dsBankReconcile.Close();


                // The DataTable holds its own rows, so the reader, command and connection can all
                // be closed before it is returned.
                sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return dtBankReconcile;
			}
			catch (SqlException ErrorMessage)
			{
				// Only SqlException is handled: the open reader is closed and null is returned
				// with ErrorMsg set.
				ErrorMsg = ErrorMessage.ToString();
				if (dsBankReconcile != null)
					dsBankReconcile.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return null;
			}
		}
		// Get Nominal Balance
		public double GetNominalBalance(int NominalID,DateTime ReconcileDate,bool CurrentYearOnly,bool boolMultiCurrency)
		{
			// Returns debits minus credits for NominalID up to ReconcileDate, optionally only for
			// rows with YearFlag 'C'. It does not touch dblAccountBal. A zero NominalID returns 0
			// without querying, and a SqlException also returns 0 with ErrorMsg set.
			if (NominalID==0)
				return 0;
			string strSQLQuery = "";
			double dBalance = 0;
			double dTempDebit = 0;
			double dTempCredit = 0;
			SqlDataReader dsNewBankReconcile = null;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				sqlComm = new SqlCommand();
				sqlComm.Connection = sqlConn;
				
				if (sqlConn.State == ConnectionState.Open)
				{
					sqlConn.Close();
				}
				sqlConn.Open();
				// Multi-currency mode reads three UNION ALL parts. The first has per-type sums of
				// non-Control lines for types other than purchases, payments, transfers and
				// nominal journals. The second has per-type sums of purchase and payment lines.
				// The third has every nominal journal and bank transfer line unsummed, Control
				// lines included, so gross converted amounts apply line by line. The first two
				// parts return 0 for both gross columns.
				if (boolMultiCurrency)
				{
					if (CurrentYearOnly == true)
					{
						strSQLQuery = "SELECT Sum(Credit) Credit, Sum(Debit) Debit,Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,0 as ConvGrossAmount,0 as ConvGrossAmount1,TranType ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "TranSubType <> 'Control' AND NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate AND YearFlag = 'C' ";
						strSQLQuery = strSQLQuery + "and TranType not in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment','Bank Transfer','Nominal Journal') ";
						strSQLQuery = strSQLQuery + "Group by TranType ";

						strSQLQuery = strSQLQuery + "Union All ";
						strSQLQuery = strSQLQuery + "SELECT Sum(Credit) Credit, Sum(Debit) Debit,Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,0 as ConvGrossAmount,0 as ConvGrossAmount1,TranType ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "TranSubType <> 'Control' AND NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate AND YearFlag = 'C' ";
						strSQLQuery = strSQLQuery + "and TranType in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment') ";
						strSQLQuery = strSQLQuery + "Group by TranType ";

						strSQLQuery = strSQLQuery + "Union All ";
						strSQLQuery = strSQLQuery + "SELECT Credit, Debit,ConvCredit, ConvDebit,ConvGrossAmount,ConvGrossAmount1,TranType ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate AND YearFlag = 'C' ";
						strSQLQuery = strSQLQuery + "and TranType in ('Nominal Journal','Bank Transfer') ";
						
					}
					else
					{
						strSQLQuery = "SELECT Sum(Credit) Credit, Sum(Debit) Debit,Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,0 as ConvGrossAmount,0 as ConvGrossAmount1,TranType ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "TranSubType <> 'Control' AND NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate ";
						strSQLQuery = strSQLQuery + "and TranType not in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment','Bank Transfer','Nominal Journal') ";
						strSQLQuery = strSQLQuery + "Group by TranType ";

						strSQLQuery = strSQLQuery + "Union All ";
						strSQLQuery = strSQLQuery + "SELECT Sum(Credit) Credit, Sum(Debit) Debit,Sum(ConvCredit) ConvCredit, Sum(ConvDebit) ConvDebit,0 as ConvGrossAmount,0 as ConvGrossAmount1,TranType ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "TranSubType <> 'Control' AND NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate ";
						strSQLQuery = strSQLQuery + "and TranType in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment') ";
						strSQLQuery = strSQLQuery + "Group by TranType ";

						strSQLQuery = strSQLQuery + "Union All ";
						strSQLQuery = strSQLQuery + "SELECT Credit, Debit,ConvCredit, ConvDebit,ConvGrossAmount,ConvGrossAmount1,TranType ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate ";
						strSQLQuery = strSQLQuery + "and TranType in ('Nominal Journal','Bank Transfer') ";
					}
				}
				else
				{
					// Without multi-currency, each half has no GROUP BY and returns one total row.
					// Most types use base Credit and Debit; purchase, payment and bank transfer
					// lines use ConvCredit and ConvDebit aliased as Credit and Debit. A half with
					// no matching lines returns NULL sums, which SetDoubleValue turns into 0.
					if (CurrentYearOnly == true)
					{
						strSQLQuery = "SELECT Sum(Credit) Credit, Sum(Debit) Debit ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "TranSubType <> 'Control' AND NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate AND YearFlag = 'C' ";
						strSQLQuery = strSQLQuery + "and TranType not in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment','Bank Transfer') ";
						strSQLQuery = strSQLQuery + "Union All ";
						strSQLQuery = strSQLQuery + "SELECT Sum(ConvCredit) Credit, Sum(ConvDebit) Debit ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "TranSubType <> 'Control' AND NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate AND YearFlag = 'C' ";
						strSQLQuery = strSQLQuery + "and TranType in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment','Bank Transfer') ";
						
					}
					else
					{
						strSQLQuery = "SELECT Sum(Credit) Credit, Sum(Debit) Debit ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "TranSubType <> 'Control' AND NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate ";
						strSQLQuery = strSQLQuery + "and TranType not in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment','Bank Transfer') ";
						strSQLQuery = strSQLQuery + "Union All ";
						strSQLQuery = strSQLQuery + "SELECT Sum(ConvCredit) Credit, Sum(ConvDebit) Debit ";
						strSQLQuery = strSQLQuery + "FROM Journal WHERE ";
						strSQLQuery = strSQLQuery + "TranSubType <> 'Control' AND NominalID = @NominalID AND ";
						strSQLQuery = strSQLQuery + "TranDate <= @TranDate ";
						strSQLQuery = strSQLQuery + "and TranType in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment','Bank Transfer') ";
					}
				}
							
				// Every query variant above binds the same two parameters, @NominalID and
				// @TranDate.
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strSQLQuery;
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters["@NominalID"].Value = NominalID;
				sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
				sqlComm.Parameters["@TranDate"].Value = ReconcileDate;
				dsNewBankReconcile = sqlComm.ExecuteReader();
				double dSubTotal=0;
				while (dsNewBankReconcile.Read())
				{
					// Receipts prefer ConvDebit/ConvCredit, falling back per side to Debit and
					// Credit; other types use Debit and Credit. For nominal journals and bank
					// transfers a non-zero ConvGrossamount1, or else ConvGrossamount, replaces the
					// amount, with its sign taken from the non-zero side. A line with Credit 60
					// and ConvGrossamount1 50 lowers the balance by 50.
					if (boolMultiCurrency==true)
					{
						dTempDebit = 0;
						dTempCredit = 0;
						if (dsNewBankReconcile["TranType"].ToString()=="Receipt")
						{
							dTempDebit = SetDoubleValue(dsNewBankReconcile["ConvDebit"]);
							dTempCredit = SetDoubleValue(dsNewBankReconcile["ConvCredit"]);
						}
						if (dTempDebit==0)
							dTempDebit = SetDoubleValue(dsNewBankReconcile["Debit"]);
						if (dTempCredit==0)
							dTempCredit = SetDoubleValue(dsNewBankReconcile["Credit"]);
						dSubTotal=0;
						if (dsNewBankReconcile["TranType"].ToString()=="Nominal Journal" || dsNewBankReconcile["TranType"].ToString()=="Bank Transfer")
						{
							dSubTotal =  SetDoubleValue(dsNewBankReconcile["ConvGrossamount1"]);
							if (dSubTotal==0)
								dSubTotal =  SetDoubleValue(dsNewBankReconcile["ConvGrossamount"]);
							if (dSubTotal!=0)
							{
								if (dTempDebit!=0)
									dBalance =  dBalance + dSubTotal;
								if (dTempCredit!=0)
									dBalance =  dBalance - dSubTotal;							
							}
							else
							{
								if (dTempDebit!=0)
									dBalance =  dBalance + dTempDebit;
								if (dTempCredit!=0)
									dBalance =  dBalance - dTempCredit;													
							}

						}
						else
						{
							if (dTempDebit!=0)
								dBalance =  dBalance + dTempDebit;
							if (dTempCredit!=0)
								dBalance =  dBalance - dTempCredit;
						}
					}
					else
					{
						// Single-currency rows just add Debit and subtract Credit, so the result
						// is the net of both total rows.
						dTempDebit = SetDoubleValue(dsNewBankReconcile["Debit"]);
						dTempCredit = SetDoubleValue(dsNewBankReconcile["Credit"]);
						if (dTempDebit!=0)
							dBalance =  dBalance + dTempDebit;
						if (dTempCredit!=0)
							dBalance =  dBalance - dTempCredit;
					}
				}
				dsNewBankReconcile.Close();

				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return dBalance;
			}
			catch (SqlException ErrorMessage)
			{
				ErrorMsg = ErrorMessage.ToString();
				if (dsNewBankReconcile != null)
					dsNewBankReconcile.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
				return 0;
			}
		}

		private void GetSingleReceipt(int NominalID,string strDocNo,DateTime ReconcileDate,string strReverse)
		{
			if (strDocNo=="")
				return;
			string strQ1;
			DataSet dsMultipleReceipt = new DataSet();
			SqlConnection xsqlConn = new SqlConnection(this.Connection.ConnectionString);
			if (xsqlConn.State == ConnectionState.Open)
			{
				xsqlConn.Close();
			}
			xsqlConn.Open();
			SqlCommand dsMcomm = new SqlCommand();
			dsMcomm.Connection = xsqlConn;
			try
			{
				strQ1 = "Select J.ID,J.TranID,J.DocDate,J.TranType,J.DocNo,J.RefNo, ";
				strQ1 = strQ1 + "J.Narration,CAST(FLOOR(CAST(J.Reconciledate AS Float)) AS DateTime) as ReconcileDate,J.Reconciled, ";
				strQ1 = strQ1 + "Sum(J.Credit) as Credit,Sum(J.Debit) as Debit,Sum(J.ConvCredit) as ConvCredit,Sum(J.ConvDebit) as ConvDebit,";
                strQ1 = strQ1 + "Sum(J.VATAmount) as VATAmount,Sum(J.ConvVATAmount) as ConvVATAmount, ";
				strQ1 = strQ1 + "N.Name from Journal J ";
				strQ1 = strQ1 + "Left Join Client C on J.ClientID=C.ID ";
				strQ1 = strQ1 + "Left Join Name N on C.NameID=N.ID ";
				if (strReverse=="Yes")
				{
					strQ1 = strQ1 + "where J.trantype='Receipt' and J.TranSubtype='Analysis' ";
					strQ1 = strQ1 + "and J.NominalID=@NominalID and J.DocNo=@DocNo and J.DocDate <= @TranDate ";
				}
				else
				{
					strQ1 = strQ1 + "where J.trantype='Receipt' and J.TranSubtype='Master Control' ";
					strQ1 = strQ1 + "and J.NominalID=@NominalID and J.DocNo=@DocNo and J.DocDate <= @TranDate ";
				}
				strQ1 = strQ1 + "Group by J.ID,J.TranID,J.DocDate,J.TranType,J.DocNo,J.RefNo, ";
				strQ1 = strQ1 + "J.Narration,CAST(FLOOR(CAST(J.Reconciledate AS Float)) AS DateTime),J.Reconciled,N.Name ";
				
				SqlDataAdapter RegA = new SqlDataAdapter(strQ1,xsqlConn);
				RegA.SelectCommand.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				RegA.SelectCommand.Parameters["@NominalID"].Value = NominalID;
				RegA.SelectCommand.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
				RegA.SelectCommand.Parameters["@DocNo"].Value = strDocNo;
				RegA.SelectCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
				RegA.SelectCommand.Parameters["@TranDate"].Value = ReconcileDate;
				RegA.Fill(dsMultipleReceipt);
				RegA.Dispose();
				int iNoTry = dsMultipleReceipt.Tables[0].Rows.Count;
				for (int i = 0; i<= iNoTry - 1; i++)
				{
					intpID = Convert.ToInt32(dsMultipleReceipt.Tables[0].Rows[i]["ID"]);
					intpTranID = Convert.ToInt32(dsMultipleReceipt.Tables[0].Rows[i]["TranID"]);
					dtpTranDate = Convert.ToDateTime(dsMultipleReceipt.Tables[0].Rows[i]["DocDate"]);
					strpTranType = Convert.ToString(dsMultipleReceipt.Tables[0].Rows[i]["TranType"]);
					strpDocNo = Convert.ToString(dsMultipleReceipt.Tables[0].Rows[i]["DocNo"]);
					strpRefNo = Convert.ToString(dsMultipleReceipt.Tables[0].Rows[i]["RefNo"]);
					dblpTempCr = SetDoubleValue(dsMultipleReceipt.Tables[0].Rows[i]["Credit"]);
					dblpTempDr = SetDoubleValue(dsMultipleReceipt.Tables[0].Rows[i]["Debit"]);
					
					dblTempCuCr = SetDoubleValue(dsMultipleReceipt.Tables[0].Rows[i]["ConvCredit"]);
					dblTempCuDr = SetDoubleValue(dsMultipleReceipt.Tables[0].Rows[i]["ConvDebit"]);
					if (dblTempCuCr!=0)	
						dblCurrency = dblTempCuCr;
					if (dblTempCuDr!=0)
						dblCurrency = dblTempCuDr;

					strpNarration = Convert.ToString(dsMultipleReceipt.Tables[0].Rows[i]["Narration"]);
					if (strpNarration.Trim()=="")
					{
						strpNarration = Convert.ToString(dsMultipleReceipt.Tables[0].Rows[i]["Name"]);
					}
					else
					{
						if (Convert.ToString(dsMultipleReceipt.Tables[0].Rows[i]["Name"])!="")
							strpNarration = Convert.ToString(dsMultipleReceipt.Tables[0].Rows[i]["Name"]) + " - " + strpNarration;
					}
					if (dsMultipleReceipt.Tables[0].Rows[i]["ReconcileDate"]==DBNull.Value)
						dtpReconcileDate = Convert.ToDateTime(null);
					else
						dtpReconcileDate = Convert.ToDateTime(dsMultipleReceipt.Tables[0].Rows[i]["ReconcileDate"]);
					boolpReconciled = false;
					if (dsMultipleReceipt.Tables[0].Rows[i]["Reconciled"]==DBNull.Value)
						boolpReconciled = false;
					else if (Convert.ToString(dsMultipleReceipt.Tables[0].Rows[i]["Reconciled"])=="No")
						boolpReconciled = false;
					else if (Convert.ToString(dsMultipleReceipt.Tables[0].Rows[i]["Reconciled"])=="Yes")
						boolpReconciled = true;
				}
				dsMultipleReceipt.Dispose();
				dsMcomm.Dispose();
				xsqlConn.Close();
			}
			catch (SqlException ErrorMessage)
			{
				ErrorMsg = ErrorMessage.ToString();
				dsMultipleReceipt.Dispose();
				dsMcomm.Dispose();
				xsqlConn.Close();
				Cursor.Current = Cursors.Default;
			}
		}
		private bool IsMultipleReceipt(string strDocNo)
		{
			// Returns true when more than one Receipt Master Control line in the whole Journal
			// table carries strDocNo, with no nominal or date filter. An empty DocNo returns false
			// without a query, and a SqlException also gives false with ErrorMsg set. It uses its
			// own connection because FetchGridData's reader still holds the shared one.
			bool boolMultRec=false;
			if (strDocNo=="")
				return boolMultRec;
			string strQ1;
			DataSet dsMultipleReceipt = new DataSet();
			SqlConnection xsqlConn = new SqlConnection(this.Connection.ConnectionString);
			if (xsqlConn.State == ConnectionState.Open)
			{
				xsqlConn.Close();
			}
			xsqlConn.Open();
			SqlCommand dsMcomm = new SqlCommand();
			dsMcomm.Connection = xsqlConn;
			try
			{
				strQ1 = "Select DocNo from Journal ";
				strQ1 = strQ1 + "where trantype='Receipt' and TranSubtype='Master Control' ";
				strQ1 = strQ1 + "and DocNo=@DocNo ";
				SqlDataAdapter RegA = new SqlDataAdapter(strQ1,xsqlConn);
				RegA.SelectCommand.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
				RegA.SelectCommand.Parameters["@DocNo"].Value = strDocNo;
				RegA.Fill(dsMultipleReceipt);
				RegA.Dispose();
				// Fill builds Tables[0] from the result schema even when no row matches, so no
				// match counts as 0 and gives false.
				int iNoTry = dsMultipleReceipt.Tables[0].Rows.Count;
				if (iNoTry>1)
					boolMultRec=true;
				dsMultipleReceipt.Dispose();
				dsMcomm.Dispose();
				xsqlConn.Close();
				return boolMultRec;
			}
			catch (SqlException ErrorMessage)
			{
				ErrorMsg = ErrorMessage.ToString();
				dsMultipleReceipt.Dispose();
				dsMcomm.Dispose();
				xsqlConn.Close();
				Cursor.Current = Cursors.Default;
				return boolMultRec;
			}
		}

		private void FillSingleReceipt(int NominalID,DateTime ReconcileDate)
		{
			// Loads Receipt lines for NominalID dated on or before ReconcileDate into two caches:
			// Master Control lines into dsSingleReceipt and Analysis lines into
			// dsSingleReceiptReverse. GetSingleReceipt(string,string) then searches them by DocNo.
			// Grouping includes J.ID, so each cached row is one Journal line. Both sets are
			// replaced on each call, and any exception only closes the connection and leaves
			// ErrorMsg unchanged.
			dsSingleReceipt = new DataSet();
			dsSingleReceiptReverse = new DataSet();
			string strQ1;
			SqlConnection xsqlConn = new SqlConnection(this.Connection.ConnectionString);
			if (xsqlConn.State == ConnectionState.Open)
			{
				xsqlConn.Close();
			}
			xsqlConn.Open();
			try
			{
				// Apostrophes in DocNo become the text chr(39) so the value can sit inside a
				// quoted DataTable.Select filter; GetSingleReceipt applies the same replacement to
				// the key it searches for.
				strQ1 = "Select J.ID,J.TranID,J.DocDate,J.TranType,Replace(J.Docno,char(39),'chr(39)') as DocNo,J.RefNo, ";
				strQ1 = strQ1 + "J.Narration,CAST(FLOOR(CAST(J.Reconciledate AS Float)) AS DateTime) as ReconcileDate,J.Reconciled, ";
				strQ1 = strQ1 + "Sum(J.Credit) as Credit,Sum(J.Debit) as Debit,Sum(J.ConvCredit) as ConvCredit,Sum(J.ConvDebit) as ConvDebit,";
				strQ1 = strQ1 + "Sum(J.VATAmount) as VATAmount,Sum(J.ConvVATAmount) as ConvVATAmount, ";
				strQ1 = strQ1 + "N.Name from Journal J ";
				strQ1 = strQ1 + "Left Join Client C on J.ClientID=C.ID ";
				strQ1 = strQ1 + "Left Join Name N on C.NameID=N.ID ";
				strQ1 = strQ1 + "where J.trantype='Receipt' and J.TranSubtype='Master Control' ";
				strQ1 = strQ1 + "and J.NominalID=@NominalID and J.DocDate <= @TranDate ";
				strQ1 = strQ1 + "Group by J.ID,J.TranID,J.DocDate,J.TranType,J.DocNo,J.RefNo, ";
				strQ1 = strQ1 + "J.Narration,CAST(FLOOR(CAST(J.Reconciledate AS Float)) AS DateTime),J.Reconciled,N.Name ";
				
				SqlDataAdapter dsA = new SqlDataAdapter(strQ1,xsqlConn);
				dsA.SelectCommand.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				dsA.SelectCommand.Parameters["@NominalID"].Value = NominalID;
				dsA.SelectCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
				dsA.SelectCommand.Parameters["@TranDate"].Value = ReconcileDate;
				dsA.Fill(dsSingleReceipt);
				dsA.Dispose();
				// Fill leaves an already open connection open, so the connection is closed and
				// reopened before the Analysis query runs.
				if (xsqlConn.State == ConnectionState.Open)
				{
					xsqlConn.Close();
				}
				xsqlConn.Open();

				strQ1 = "Select J.ID,J.TranID,J.DocDate,J.TranType,Replace(J.Docno,char(39),'chr(39)') as DocNo,J.RefNo, ";
				strQ1 = strQ1 + "J.Narration,CAST(FLOOR(CAST(J.Reconciledate AS Float)) AS DateTime) as ReconcileDate,J.Reconciled, ";
				strQ1 = strQ1 + "Sum(J.Credit) as Credit,Sum(J.Debit) as Debit,Sum(J.ConvCredit) as ConvCredit,Sum(J.ConvDebit) as ConvDebit,";
				strQ1 = strQ1 + "Sum(J.VATAmount) as VATAmount,Sum(J.ConvVATAmount) as ConvVATAmount, ";
				strQ1 = strQ1 + "N.Name from Journal J ";
				strQ1 = strQ1 + "Left Join Client C on J.ClientID=C.ID ";
				strQ1 = strQ1 + "Left Join Name N on C.NameID=N.ID ";
				strQ1 = strQ1 + "where J.trantype='Receipt' and J.TranSubtype='Analysis' ";
				strQ1 = strQ1 + "and J.NominalID=@NominalID and J.DocDate <= @TranDate ";
				strQ1 = strQ1 + "Group by J.ID,J.TranID,J.DocDate,J.TranType,J.DocNo,J.RefNo, ";
				strQ1 = strQ1 + "J.Narration,CAST(FLOOR(CAST(J.Reconciledate AS Float)) AS DateTime),J.Reconciled,N.Name ";
				
				SqlDataAdapter dsA1 = new SqlDataAdapter(strQ1,xsqlConn);
				dsA1.SelectCommand.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				dsA1.SelectCommand.Parameters["@NominalID"].Value = NominalID;
				dsA1.SelectCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
				dsA1.SelectCommand.Parameters["@TranDate"].Value = ReconcileDate;
				dsA1.Fill(dsSingleReceiptReverse);
				dsA1.Dispose();
				xsqlConn.Close();
			}
			catch
			{
				xsqlConn.Close();
			}
		}

		private void GetSingleReceipt(string strDocNo,string strReverse)
		{
			// Copies the cached receipt lines for strDocNo into the scratch fields, which
			// FetchGridData's row loop then writes into the grid. strReverse "Yes" searches the
			// Analysis cache and any other value the Master Control cache. An empty DocNo returns
			// at once and leaves the fields as the caller set them.
			if (strDocNo=="")
				return;
			bool IchangeRemark = false;
			// A DocNo such as 12'A becomes 12chr(39)A, which matches the cached form and keeps the
			// quoted Select filter valid; IchangeRemark records the change so the apostrophe is
			// put back in strpDocNo.
			if (strDocNo.IndexOf("'")>=0)
			{
				strDocNo = strDocNo.Replace("'","chr(39)");
				IchangeRemark = true;
			}

			DataRow[] dr = null;
			if (strReverse=="Yes")
				dr = dsSingleReceiptReverse.Tables[0].Select("DocNo='" + strDocNo + "'");
			else
				dr = dsSingleReceipt.Tables[0].Select("DocNo='" + strDocNo + "'");
			
			int iNoTry = dr.Length;
			if (iNoTry<0)
				return;
			// Each match overwrites the same fields, so with several lines the grid row shows the
			// last one Select returned. With no match, the fields keep the values the row loop
			// read from the reader, and Credit and Debit stay 0.
			for (int i = 0; i<= iNoTry - 1; i++)
			{
				intpID = Convert.ToInt32(dr[i]["ID"]);
				intpTranID = Convert.ToInt32(dr[i]["TranID"]);
				dtpTranDate = Convert.ToDateTime(dr[i]["DocDate"]);
				strpTranType = Convert.ToString(dr[i]["TranType"]);
				strpDocNo = strDocNo;
				if (IchangeRemark)
					strpDocNo =	strpDocNo.Replace("chr(39)","'");
				strpRefNo = Convert.ToString(dr[i]["RefNo"]);
				if (dr[i]["ReconcileDate"]==DBNull.Value)
					dtpReconcileDate = Convert.ToDateTime(null);
				else
					dtpReconcileDate = Convert.ToDateTime(dr[i]["ReconcileDate"]);
				dblpTempCr = SetDoubleValue(dr[i]["Credit"]);
				dblpTempDr = SetDoubleValue(dr[i]["Debit"]);
				dblTempCuCr = SetDoubleValue(dr[i]["ConvCredit"]);
				dblTempCuDr = SetDoubleValue(dr[i]["ConvDebit"]);
				// Converted amounts fall back per side to the base amount, and the debit wins when
				// both are non-zero, so dblCurrency ends as the alternate amount used by the swap
				// in FetchGridData.
				if (dblTempCuCr==0)	
					dblTempCuCr = SetDoubleValue(dr[i]["Credit"]);
				if (dblTempCuDr==0)
					dblTempCuDr = SetDoubleValue(dr[i]["Debit"]);
				if (dblTempCuCr!=0)	
					dblCurrency = dblTempCuCr;
				if (dblTempCuDr!=0)
					dblCurrency = dblTempCuDr;
				strpNarration = Convert.ToString(dr[i]["Narration"]);
				if (strpNarration.Trim()=="")
				{
					strpNarration = Convert.ToString(dr[i]["Name"]);
				}
				else
				{
					if (Convert.ToString(dr[i]["Name"])!="")
						strpNarration = Convert.ToString(dr[i]["Name"]) + " - " + strpNarration;
				}
				boolpReconciled = false;
				if (dr[i]["Reconciled"]==DBNull.Value)
					boolpReconciled = false;
				else if (Convert.ToString(dr[i]["Reconciled"])=="No")
					boolpReconciled = false;
				else if (Convert.ToString(dr[i]["Reconciled"])=="Yes")
					boolpReconciled = true;
			}

		}
		private double SetDoubleValue(object Val)
		{
			double dblTemp = 0;
			try
			{
				dblTemp = Convert.ToDouble(Val);
			}
			catch{}
			return dblTemp;
		}
		private DateTime SetDateTimeValue(object Val)
		{
			// DateTime(1,1,1) equals DateTime.MinValue and Convert.ToDateTime(null), so an
			// unconvertible or NULL date becomes the same no-date marker used elsewhere in the
			// class.
			DateTime dtTemp = new DateTime(1,1,1); // System default datetime
			try
			{
				dtTemp = Convert.ToDateTime(Val);
			}
			catch{}
			return dtTemp;
		}
		private int SetIntegerValue(object Val)
		{
			// Returns 0 for DBNull or unconvertible values, the same value that grouped Lodgement
			// and Receipt rows carry as ID and TranID.
			int iTemp = 0;
			try
			{
				iTemp = Convert.ToInt32(Val);
			}
			catch{}
			return iTemp;
		}
		#endregion

		#region User Lock Functions
		/// <summary>
		/// This function attempts to set the lock for the given process and
		/// the records previously set for this user are released
		/// </summary>
		public bool SetLock()
		{
			// Asks UserLock to insert a lock with code "BT" and LockUNO 0 for UserID on the shared
			// connection. If it is refused, ErrorMsg becomes the lock's own message followed by a
			// second line of text. An exception returns false with ErrorMsg set.
			try
			{
				bool Result;
				UserLock ObjLock = new UserLock();
				ObjLock.Connection= sqlConn;
				ObjLock.UserID = UserID;
				ObjLock.LockCode="BT";
				ObjLock.LockUNO = 0;
				Result = ObjLock.Insertlock();
				if (!Result)
				{
					ErrorMsg = ObjLock.ErrorMsg + "\n" +
						"is already working on Bank Transfer";
				}
				return Result;
			}
			catch(Exception excp)
			{
				ErrorMsg = excp.ToString();
				return false;
			}
		}
		/// <summary>
		/// This function attempts to release the lock for the given field
		/// </summary>
		public bool ReleaseLock()
		{
			// Passes the same code, LockUNO and UserID as SetLock to Releaselock; an exception
			// returns false with ErrorMsg set.
			try
			{
				bool Result;
				UserLock ObjLock = new UserLock();
				ObjLock.Connection = sqlConn;
				ObjLock.UserID = UserID;
				ObjLock.LockCode="BT";
				ObjLock.LockUNO = 0;
				Result = ObjLock.Releaselock();
				return Result;
			}
			catch(Exception excp)
			{
				ErrorMsg = excp.ToString();
				return false;
			}
		}
		#endregion

		#region "Member Variables"

		/// <summary>
		/// Running balance behind NominalAccBalance; it starts at 0, and FetchGridData adds to it.
		/// </summary>
		private double dblAccountBal;
		private double dblOutPayment;
		private double dblOutReceipt;
		private double dblReconciledBal;

		private SqlConnection sqlConn;
		/// <summary>
		/// Shared command replaced by each data method; UpdateData's catch checks it for null
		/// because an exception can occur before it is created.
		/// </summary>
		private SqlCommand sqlComm;

		private int intUserID;
		private string strErrMsg;
		

		/// <summary>
		/// Scratch fields for the grid row being built: FetchGridData resets and fills them for
		/// each reader row, GetSingleReceipt may overwrite them, and Rows.Add copies them. The date
		/// fields use DateTime.MinValue as no date.
		/// </summary>
		private int intpID=0;
		private int intpTranID=0;
		private DateTime dtpTranDate=Convert.ToDateTime(null);
		private String strpTranType="";
		private String strpTranSubType="";
		private String strpDocNo="";
		private String strpRefNo="";
		private double dblpTempCr=0;
		private double dblpTempDr=0;
		private String strpNarration="";
		private bool boolpReconciled=false;
		private DateTime dtpReconcileDate=Convert.ToDateTime(null);
		/// <summary>
		/// dblTempCuCr and dblTempCuDr hold the alternate credit and debit; dblCurrency holds the
		/// alternate amount before the swap and the signed Currency value after it.
		/// </summary>
		private double dblTempCuCr = 0;
		private double dblTempCuDr = 0;
		private double dblCurrency = 0;

		/// <summary>
		/// Receipt line caches filled by FillSingleReceipt and searched by GetSingleReceipt; they
		/// stay null until FetchGridData has run.
		/// </summary>
		private DataSet dsSingleReceipt = null;
		private DataSet dsSingleReceiptReverse = null;

		#endregion
		#region "Constructor"
		public BankReconcilliation()
		{
			// The connection starts null, so it must be assigned through the Connection property
			// before any data or lock method runs.
			Initialize();
		}
		private void Initialize()
		{
			sqlConn = null;
			sqlComm = null;
			intUserID = 0;
			strErrMsg = "";
		}
		#endregion
		
	}
}

/*
 * Stores one recurring receipt as a template of RECURRINGJOURNAL rows that share a TRANID: a
 * Master Control row plus Control and Analysis lines, and also VAT lines for split receipts.
 * InsertData writes or rewrites that template in one transaction on Connection. It takes the
 * single-line client path when ClientID is non-zero and the split-grid path when it is 0.
 * InsertIntoMainJournalTable posts one occurrence on TranConnection: it copies the template rows
 * into JOURNAL under a new TRANID and records the posting on the Master Control row. For a client
 * receipt it also writes a WIP row, applies allocations against open bills and passes the negated
 * gross to the client and job fee helpers. The steps share one SqlCommand bound to SQLTran, and
 * most writing steps roll SQLTran back and return false on a SqlException.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	/// <summary>
	/// Instances carry state between calls. The save and post methods read header fields that the
	/// caller must fill first, and they write back intID, intCostCentreID, intNewMainID,
	/// dblAllocAmount, dblAllocationDataTable, intEntriesPosted and the error text.
	/// </summary>
	public class RecReceipt
	{
		private int intUserID;
		private int intID;
		/// <summary>
		/// JOURNAL ID of the Master Control line written by the latest posting, read back by
		/// GetMaxMainID. The receipt's WIP row, its ALLOCATION rows (as ADJID) and its own control
		/// update all key on it.
		/// </summary>
		private int intNewMainID;
		/// <summary>
		/// Ties all template rows of one recurring receipt together. Most RECURRINGJOURNAL inserts,
		/// updates and deletes in this class stamp or filter by it.
		/// </summary>
		private int intTranID;
		/// <summary>
		/// Header cost centre. InsertAnalysisReceipt and InsertSplitControl overwrite a 0 here with
		/// intDefaultCostID, so later steps on the same object see the default.
		/// </summary>
		private int intCostCentreID;
		/// <summary>
		/// Cost centre substituted wherever a line or header cost centre is 0.
		/// </summary>
		private int intDefaultCostID;
		private string strDocNo;
		private string strRefNo;
		private string strPayType;
		private DateTime dtDocDate;
		private string strTranType;
		private string strTranSubType;
		private int intClientID;
		private int intJobID;
		private string strNarration;
		/// <summary>
		/// Account of the Master Control and Control lines. On Analysis and VAT lines it is written
		/// to ANALYSISID instead.
		/// </summary>
		private int intNominalID;
		private int intAnalysisID;
		/// <summary>
		/// Account that VAT lines from the split grid post to as NOMINALID.
		/// </summary>
		private int intVATControlID;
		private int intDiscountID;
		/// <summary>
		/// The bank factor scales the CONV amount columns and HEADERTOTAL, and this factor scales
		/// only CONVGROSSAMOUNT1. Both fields start at 0, and only the property setters turn a
		/// non-positive value into 1.
		/// </summary>
		private double dblCurrencyFactor=0;
		private double dblBCurrencyFactor=0;
		private double dblDebit;
		private double dblCredit;
		private string strReconciled;
		private double dblNetAmount;
		private double dblVATAmount;
		private double dblGrossAmount;
		private double dblBalanceAmount;
		private double dblAllocAmount;
		private double dblDiscAmount;
		private double dblPrevAllocAmount;
		private double dblPrevDiscAmount;
		private int intVATID;
		private string strVATCode;
		private double dblVATRate;
		/// <summary>
		/// Split grid for receipts without a client. Rows are read by the column names GROSS,
		/// VATID, VATRate, VATAmt, NomID, COSTCENTREID, DiscountNet, VATCode and Narr, and a blank
		/// cell is read as 0 or empty.
		/// </summary>
		private DataTable dblSplitDataTable;
		/// <summary>
		/// Allocation grid in the layout built by FetchAllocRecords. Posting reads ID, JOURNALID,
		/// TRANTYPE, TRANDATE, THISALLOC, DISCOUNT and the OLDTHISALLOC and OLDDISCOUNT copies.
		/// </summary>
		private DataTable dblAllocationDataTable;
		/// <summary>
		/// Compared only against the exact text "Yes". Any other value, null included, means the
		/// grid is used as given.
		/// </summary>
		private string strAutoAllocate;
		private DateTime dtFirstEntry;
		private int intNoOfEntries;
		private string strFrequency;
		private string strOnHold;
		private DateTime dtLastEntry;
		private int intEntriesPosted;
		/// <summary>
		/// Serves template reads and writes, lookups and locks. FetchRecurringRecords closes and
		/// reopens it, even while a posting transaction is open on TranConnection.
		/// </summary>
		private SqlConnection sqlConn;
		/// <summary>
		/// Carries the posting transaction in InsertIntoMainJournalTable. It must be a different
		/// SqlConnection object from Connection, because closing a connection ends any transaction
		/// pending on it.
		/// </summary>
		private SqlConnection sqlTranConn;
		private string strErrMsg;
		/// <summary>
		/// "Add" makes InsertData insert a new Master Control row, and any other value updates the
		/// existing one. "Edit" also makes posting delete the receipt's WIP rows before writing
		/// one.
		/// </summary>
		private string strMode;
		/// <summary>
		/// Created fresh by InsertData and InsertIntoMainJournalTable. The helpers roll it back
		/// through the SQLTran property when a statement fails.
		/// </summary>
		private SqlTransaction objSQLTran;
		/// <summary>
		/// Chooses between one Control line per cost centre in the split grid and a single Control
		/// line for the whole receipt.
		/// </summary>
		private bool boolCostCentreSplit;
		/// <summary>
		/// Public transaction handle. It is disposed only in the failure path of
		/// GetNextLodgementNumber.
		/// </summary>
		public SqlTransaction SaveTran;
		private string strConnString;

		public RecReceipt()
		{
		}
		/// <summary>
		/// A value of 0 or below is stored as 1, so 0 and -2 both read back as 1, while 0.9 stays
		/// 0.9. It multiplies only CONVGROSSAMOUNT1 in JOURNAL and WIP.
		/// </summary>
		public double CurrencyFactor
		{
			get
			{
				return dblCurrencyFactor;
			}
			set
			{
				if (value > 0)
					dblCurrencyFactor = value;
				else
					dblCurrencyFactor=1;
			}
		}
		/// <summary>
		/// Same rule as CurrencyFactor: 1.2 stays 1.2 and 0 becomes 1. It multiplies CONVDEBIT,
		/// CONVCREDIT, CONVNETAMOUNT, CONVVATAMOUNT, CONVGROSSAMOUNT and HEADERTOTAL.
		/// </summary>
		public double BankCurrencyFactor
		{
			get
			{
				return dblBCurrencyFactor;
			}
			set
			{
				if (value > 0)
					dblBCurrencyFactor = value;
				else
					dblBCurrencyFactor=1;
			}
		}
		/// <summary>
		/// InsertData, FetchRecurringRecords, InsertIntoMainJournalTable and GetNextLodgementNumber
		/// apply this to their connection after closing it and before opening. FetchData and
		/// DeleteRecurringReceipts use Connection as they find it.
		/// </summary>
		public string ConnString
		{
			set
			{
				strConnString = value;
			}
			get
			{
				return strConnString;
			}
		}
		/// <summary>
		/// Shared connection for template work. InsertData closes and disposes it at the end, and
		/// later calls set ConnString again before reopening it.
		/// </summary>
		public SqlConnection Connection 
		{
			set
			{
				sqlConn = value;
			}
			get
			{
				return sqlConn;
			}
		}
		/// <summary>
		/// Connection for postings. InsertIntoMainJournalTable closes and disposes it when it
		/// finishes, whatever the outcome.
		/// </summary>
		public SqlConnection TranConnection 
		{
			set
			{
				sqlTranConn = value;
			}
			get
			{
				return sqlTranConn;
			}
		}
		/// <summary>
		/// Same object as objSQLTran. Helpers call Rollback through this property, after which the
		/// transaction's Connection is null and a later Commit throws InvalidOperationException.
		/// </summary>
		public SqlTransaction SQLTran 
		{
			set
			{
				objSQLTran = value;
			}
			get
			{
				return objSQLTran;
			}
		}
		/// <summary>
		/// Holds the last failure text. Most write helpers store SqlException.ToString(), which
		/// includes the stack trace, while lookups and the outer handlers store only the Message.
		/// </summary>
		public string ErrorMsg 
		{
			set
			{
				strErrMsg = value;
			}
			get
			{
				return strErrMsg;
			}
		}
		/// <summary>
		/// Compared against "Add" in InsertData and against "Edit" in InsertIntoMainJournalTable
		/// and DeleteWIP.
		/// </summary>
		public string Mode 
		{
			set
			{
				strMode = value;
			}
			get
			{
				return strMode;
			}
		}
		/// <summary>
		/// Written to CREATEDBY and LASTCHANGEDBY of every row and passed to UserLock.
		/// </summary>
		public int UserID 
		{
			set
			{
				intUserID = value;
			}
			get
			{
				return intUserID;
			}
		}
		public int ID 
		{
			set
			{
				intID = value;
			}
			get
			{
				return intID;
			}
		}
		/// <summary>
		/// A 0 here leaves cost centres at 0 wherever the code falls back to the default.
		/// </summary>
		public int DefaultCostID 
		{
			set
			{
				intDefaultCostID = value;
			}
			get
			{
				return intDefaultCostID;
			}
		}
		/// <summary>
		/// Must be set before InsertData. In Add mode the caller supplies a TRANID that no other
		/// receipt template uses, since every step matches rows by it.
		/// </summary>
		public int TranID 
		{
			set
			{
				intTranID = value;
			}
			get
			{
				return intTranID;
			}
		}
		public int CostCentreID 
		{
			set
			{
				intCostCentreID = value;
			}
			get
			{
				return intCostCentreID;
			}
		}
		/// <summary>
		/// Written into every template line, into JOURNAL DOCNO at posting and into the WIP row.
		/// The two Master Control updates leave the stored DOCNO unchanged.
		/// </summary>
		public string DocNo 
		{
			set
			{
				strDocNo = value;
			}
			get
			{
				return strDocNo;
			}
		}
		public string RefNo 
		{
			set
			{
				strRefNo = value;
			}
			get
			{
				return strRefNo;
			}
		}
		public string PayType 
		{
			set
			{
				strPayType = value;
			}
			get
			{
				return strPayType;
			}
		}
		public DateTime DocDate 
		{
			set
			{
				dtDocDate = value;
			}
			get
			{
				return dtDocDate;
			}
		}
		
		public string TranType
		{
			set
			{
				strTranType = value;
			}
			get
			{
				return strTranType;
			}
		}
		public string TranSubType
		{
			set
			{
				strTranSubType = value;
			}
			get
			{
				return strTranSubType;
			}
		}
		/// <summary>
		/// Zero selects the split path in InsertData and skips the WIP, allocation and fee balance
		/// steps when posting.
		/// </summary>
		public int ClientID
		{
			set
			{
				intClientID = value;
			}
			get
			{
				return intClientID;
			}
		}
		
		public int JobID
		{
			set
			{
				intJobID = value;
			}
			get
			{
				return intJobID;
			}
		}
		
		public string Narration
		{
			set
			{
				strNarration = value;
			}
			get
			{
				return strNarration;
			}
		}
		
		/// <summary>
		/// Control and Master Control account. Analysis and VAT lines carry it as ANALYSISID.
		/// </summary>
		public int NominalID
		{
			set
			{
				intNominalID = value;
			}
			get
			{
				return intNominalID;
			}
		}
		
		/// <summary>
		/// Master Control ANALYSISID. It is also the NOMINALID of the client Analysis line and of
		/// the split Analysis line written without a grid.
		/// </summary>
		public int AnalysisID
		{
			set
			{			
				intAnalysisID = value;
			}
			get
			{
				return intAnalysisID;
			}
		}
		
		/// <summary>
		/// Used as NOMINALID on every VAT line that InsertBillforSplit writes.
		/// </summary>
		public int VATControlID
		{
			set
			{			
				intVATControlID = value;
			}
			get
			{
				return intVATControlID;
			}
		}
		
		public int DiscountID
		{
			set
			{			
				intDiscountID = value;
			}
			get
			{
				return intDiscountID;
			}
		}
		
		public double Debit
		{
			set
			{
				dblDebit = value;
			}
			get
			{
				return dblDebit;
			}
		}
		
		public double Credit
		{
			set
			{
				dblCredit = value;
			}
			get
			{
				return dblCredit;
			}
		}

		public string Reconciled
		{
			set
			{
				strReconciled = value;
			}
			get
			{
				return strReconciled;
			}
		}
		
		/// <summary>
		/// Budget for AutoAllocation and the amount on the receipt's WIP row. For a split receipt
		/// without a grid, NetAmount minus VATAmount is the Analysis credit.
		/// </summary>
		public double NetAmount
		{
			set
			{
				dblNetAmount = value;
			}
			get
			{
				return dblNetAmount;
			}
		}
		
		/// <summary>
		/// Debit of the Master Control and single Control lines and credit of the client Analysis
		/// line. When posting, it is passed negated to the client and job fee helpers, so 120
		/// becomes -120.
		/// </summary>
		public double GrossAmount
		{
			set
			{
				dblGrossAmount = value;
			}
			get
			{
				return dblGrossAmount;
			}
		}
		
		/// <summary>
		/// Stored as BALANCE on split Master Control rows and on every split Control line,
		/// including each line written per cost centre.
		/// </summary>
		public double BalanceAmount
		{
			set
			{
				dblBalanceAmount = value;
			}
			get
			{
				return dblBalanceAmount;
			}
		}	

		/// <summary>
		/// Stored on client template rows. Posting resets this field before
		/// UpdateReceiptAllocAmount adds it to JOURNAL.
		/// </summary>
		public double AllocAmount
		{
			set
			{
				dblAllocAmount = value;
			}
			get
			{
				return dblAllocAmount;
			}
		}	
		
		/// <summary>
		/// Stored on the client Master Control and Control rows only; Analysis lines get 0.
		/// </summary>
		public double DiscAmount
		{
			set
			{
				dblDiscAmount = value;
			}
			get
			{
				return dblDiscAmount;
			}
		}	
		
		public double PrevAllocAmount
		{
			set
			{
				dblPrevAllocAmount = value;
			}
			get
			{
				return dblPrevAllocAmount;
			}
		}	
		
		public double PrevDiscAmount
		{
			set
			{
				dblPrevDiscAmount = value;
			}
			get
			{
				return dblPrevDiscAmount;
			}
		}	
		
		/// <summary>
		/// VAT total for split receipts, stored on the split Master Control and single Control
		/// rows. The no-grid Analysis line subtracts it from NetAmount.
		/// </summary>
		public double VATAmount
		{
			set
			{
				dblVATAmount = value;
			}
			get
			{
				return dblVATAmount;
			}
		}
		
		public string VATCode
		{
			set
			{
				strVATCode = value;
			}
			get
			{
				return strVATCode;
			}
		}
		
		
		public double VATRate
		{
			set
			{
				dblVATRate = value;
			}
			get
			{
				return dblVATRate;
			}
		}

		public int VATID
		{
			set
			{
				intVATID = value;
			}
			get
			{
				return intVATID;
			}
		}
	
		/// <summary>
		/// Only the text "Yes" turns on automatic allocation during posting.
		/// </summary>
		public string AutoAllocate
		{
			set
			{
				strAutoAllocate = value;
			}
			get
			{
				return strAutoAllocate;
			}
		}
		/// <summary>
		/// Scheduling values kept on the Master Control row and read back by FetchData. Posting
		/// does not consult them.
		/// </summary>
		public DateTime FirstEntry 
		{
			set
			{
				dtFirstEntry = value;
			}
			get
			{
				return dtFirstEntry;
			}
		}
		public int NoOfEntries 
		{
			set
			{
				intNoOfEntries = value;
			}
			get
			{
				return intNoOfEntries;
			}
		}
		public string Frequency 
		{
			set
			{
				strFrequency = value;
			}
			get
			{
				return strFrequency;
			}
		}
		/// <summary>
		/// Written to the PUTONHOLD column.
		/// </summary>
		public string OnHold 
		{
			set
			{
				strOnHold = value;
			}
			get
			{
				return strOnHold;
			}
		}
		/// <summary>
		/// DateTime.MinValue, the default and what Convert.ToDateTime(null) returns, is written as
		/// NULL by both Master Control updates.
		/// </summary>
		public DateTime LastEntry 
		{
			set
			{
				dtLastEntry = value;
			}
			get
			{
				return dtLastEntry;
			}
		}
		/// <summary>
		/// The posting counter in the database rises through UpdateLastEntry, and this copy rises
		/// in memory after a successful commit.
		/// </summary>
		public int EntriesPosted 
		{
			set
			{
				intEntriesPosted = value;
			}
			get
			{
				return intEntriesPosted;
			}
		}
		
		/// <summary>
		/// Null means no grid. The split path then writes one Analysis line from the header amounts
		/// and no VAT lines.
		/// </summary>
		public DataTable SplitDataTable
		{
			get
			{
				return dblSplitDataTable;
			}
			set
			{
				dblSplitDataTable = value;
			}
		}
		/// <summary>
		/// InsertWIP, and AdjustAllocationGridRecords when AutoAllocate is "Yes", replace this
		/// table during posting, so a caller's grid is used only when AutoAllocate is off and the
		/// table is non-null.
		/// </summary>
		public DataTable AllocationDataTable 
		{
			get
			{
				return dblAllocationDataTable;
			}
			set
			{
				dblAllocationDataTable = value;
			}
		}
		/// <summary>
		/// Read only by InsertData on the split path.
		/// </summary>
		public bool CostCentreSplit 
		{
			get
			{
				return boolCostCentreSplit;
			}
			set
			{
				boolCostCentreSplit = value;
			}
		}

		
		private bool InsertMasterControlReceipt(SqlCommand objSQlComm)
		{
			// The command is shared across steps and still holds the previous step's parameters,
			// so they are cleared before building new ones.
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "INSERT INTO RECURRINGJOURNAL(TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strSQLComm = strSQLComm +  "TRANTYPE, TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "NOMINALID, ANALYSISID, DEBIT, CREDIT, NETAMOUNT, GROSSAMOUNT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
				strSQLComm = strSQLComm +  "AUTOALLOCATE, FIRSTENTRY, NOOFENTRIES, FREQUENCY, PUTONHOLD, ";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strSQLComm = strSQLComm +  "@TRANTYPE, @TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NETAMOUNT, @GROSSAMOUNT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
				strSQLComm = strSQLComm +  "@AUTOALLOCATE, @FIRSTENTRY, @NOOFENTRIES, @FREQUENCY, @PUTONHOLD, ";
				strSQLComm = strSQLComm +  "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				// The SELECT follows the closing parenthesis directly. T-SQL runs both statements
				// as one batch, and @@IDENTITY returns the last identity value generated on this
				// connection.
				strSQLComm = strSQLComm +  "SELECT @@IDENTITY AS AUTOID";
				objSQlComm.CommandText = strSQLComm;
				SqlDataReader dr=null;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@AUTOALLOCATE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@FIRSTENTRY",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@NOOFENTRIES",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@FREQUENCY",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PUTONHOLD",SqlDbType.VarChar));				
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				// The literal TRANTYPE and TRANSUBTYPE values are what the later updates and
				// deletes match on: 'Receipt' with 'Master Control'.
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Master Control";
				objSQlComm.Parameters["@NOMINALID"].Value=intNominalID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intAnalysisID;
				objSQlComm.Parameters["@DEBIT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@CREDIT"].Value=0;
				objSQlComm.Parameters["@NETAMOUNT"].Value=dblNetAmount;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value=dblAllocAmount;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=dblDiscAmount;
				objSQlComm.Parameters["@AUTOALLOCATE"].Value=strAutoAllocate;
				objSQlComm.Parameters["@FIRSTENTRY"].Value=dtFirstEntry;
				objSQlComm.Parameters["@NOOFENTRIES"].Value=intNoOfEntries;
				objSQlComm.Parameters["@FREQUENCY"].Value=strFrequency;
				objSQlComm.Parameters["@PUTONHOLD"].Value=strOnHold;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				// DateTime.Now is the local clock of the machine running this code, not the
				// server's.
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
                
				// ExecuteReader is used so the identity row can be read. The reader must be closed
				// before the shared command runs again, because a connection allows only one open
				// reader unless multiple active result sets are enabled.
				dr=objSQlComm.ExecuteReader();
				
				if(dr.Read()) 
					intID = Convert.ToInt32(dr["AUTOID"]);
				dr.Close();

				return true;
			}
			catch(SqlException err)
			{
				// This rollback ends the whole InsertData transaction. InsertData then throws
				// InvalidOperationException, so it skips Commit and returns false.
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Edit-mode rewrite of the client Master Control row of TranID with the current header
		/// values. DOCNO and the CREATED columns stay as first written. LASTENTRY and ENTRIESPOSTED
		/// are written from LastEntry and EntriesPosted, so those must hold the row's current
		/// values.
		/// </summary>
		private bool UpdateMasterControlReceipt(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "UPDATE RECURRINGJOURNAL SET CLIENTID = @CLIENTID, ";
				strSQLComm = strSQLComm + "JOBID = @JOBID, REFNO = @REFNO, PayType = @PayType, NOMINALID = @NOMINALID, ANALYSISID = @ANALYSISID, ";
				strSQLComm = strSQLComm + "DEBIT = @DEBIT, CREDIT = @CREDIT, NETAMOUNT = @NETAMOUNT, GROSSAMOUNT = @GROSSAMOUNT, ";
				strSQLComm = strSQLComm + "NARRATION = @NARRATION, ALLOCAMOUNT = @ALLOCAMOUNT, DISCAMOUNT = @DISCAMOUNT, AUTOALLOCATE = @AUTOALLOCATE, ";
				strSQLComm = strSQLComm + "FIRSTENTRY = @FIRSTENTRY, NOOFENTRIES = @NOOFENTRIES, FREQUENCY = @FREQUENCY, PUTONHOLD = @PUTONHOLD, ";
				strSQLComm = strSQLComm + " LASTENTRY=@LASTENTRY, ENTRIESPOSTED=@ENTRIESPOSTED, LASTCHANGEDBY = @LASTCHANGEDBY, LASTCHANGEDON = @LASTCHANGEDON ";
				// The row is matched by TRANID and subtype rather than by intID, so intID need not
				// be loaded for this update.
				strSQLComm = strSQLComm + "WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE = 'Master Control'";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@AUTOALLOCATE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@FIRSTENTRY",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@NOOFENTRIES",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@FREQUENCY",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PUTONHOLD",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTENTRY",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@ENTRIESPOSTED",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@NOMINALID"].Value=intNominalID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intAnalysisID;
				objSQlComm.Parameters["@DEBIT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@CREDIT"].Value=0;
				objSQlComm.Parameters["@NETAMOUNT"].Value=dblNetAmount;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value=dblAllocAmount;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=dblDiscAmount;
				objSQlComm.Parameters["@AUTOALLOCATE"].Value=strAutoAllocate;
				objSQlComm.Parameters["@FIRSTENTRY"].Value=dtFirstEntry;
				objSQlComm.Parameters["@NOOFENTRIES"].Value=intNoOfEntries;
				objSQlComm.Parameters["@FREQUENCY"].Value=strFrequency;
				objSQlComm.Parameters["@PUTONHOLD"].Value=strOnHold;
				// MinValue marks that nothing has been posted yet and is sent as NULL. It also
				// lies below the range of SQL Server's datetime type.
				if(LastEntry == Convert.ToDateTime(null))
				{
					objSQlComm.Parameters["@LASTENTRY"].Value=DBNull.Value;
				}
				else
				{
					objSQlComm.Parameters["@LASTENTRY"].Value=LastEntry;
				}
				objSQlComm.Parameters["@ENTRIESPOSTED"].Value=EntriesPosted;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				// If no row matches the TRANID, nothing is updated and the method still returns
				// true.
				objSQlComm.ExecuteNonQuery();

				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				return false;
			}
		}
		
		/// <summary>
		/// Adds the Control line of a client receipt, repeating the Master Control amounts with a
		/// COSTCENTREID. InsertData calls it after InsertAnalysisReceipt, which has already
		/// replaced a zero intCostCentreID with the default, and does not check its result.
		/// </summary>
		private bool InsertControlReceipt(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "INSERT INTO RECURRINGJOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strSQLComm = strSQLComm +  "TRANTYPE, TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "NOMINALID, ANALYSISID, DEBIT, CREDIT, NETAMOUNT, GROSSAMOUNT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
				strSQLComm = strSQLComm +  "AUTOALLOCATE, FIRSTENTRY, NOOFENTRIES, FREQUENCY, PUTONHOLD, ";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strSQLComm = strSQLComm +  "@TRANTYPE, @TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NETAMOUNT, @GROSSAMOUNT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
				strSQLComm = strSQLComm +  "@AUTOALLOCATE, @FIRSTENTRY, @NOOFENTRIES, @FREQUENCY, @PUTONHOLD, ";
				strSQLComm = strSQLComm +  "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				// The identity SELECT stays in the text, but ExecuteNonQuery discards its result,
				// so intID still holds the Master Control ID.
				strSQLComm = strSQLComm +  "SELECT @@IDENTITY AS AUTOID";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@AUTOALLOCATE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@FIRSTENTRY",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@NOOFENTRIES",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@FREQUENCY",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PUTONHOLD",SqlDbType.VarChar));				
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				objSQlComm.Parameters["@COSTCENTREID"].Value=intCostCentreID;
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Control";
				objSQlComm.Parameters["@NOMINALID"].Value=intNominalID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intAnalysisID;
				objSQlComm.Parameters["@DEBIT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@CREDIT"].Value=0;
				objSQlComm.Parameters["@NETAMOUNT"].Value=dblNetAmount;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value=dblAllocAmount;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=dblDiscAmount;
				objSQlComm.Parameters["@AUTOALLOCATE"].Value=strAutoAllocate;
				objSQlComm.Parameters["@FIRSTENTRY"].Value=dtFirstEntry;
				objSQlComm.Parameters["@NOOFENTRIES"].Value=intNoOfEntries;
				objSQlComm.Parameters["@FREQUENCY"].Value=strFrequency;
				objSQlComm.Parameters["@PUTONHOLD"].Value=strOnHold;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Removes every line of TranID except the Master Control row, so Control, Analysis and VAT
		/// lines are rewritten from the current state rather than updated in place. A failure is
		/// only recorded: there is no rollback, and InsertData does not check the result.
		/// </summary>
		private bool DeleteAnalysisRecords(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm="DELETE FROM RECURRINGJOURNAL WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE <> 'Master Control'";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				return false;
			}
		}
		
		/// <summary>
		/// Adds the single Analysis line of a client receipt: credit GrossAmount, debit 0, and
		/// allocation and discount stored as 0. For a 120 receipt the Master Control line debits
		/// 120 and this line credits 120.
		/// </summary>
		private bool InsertAnalysisReceipt(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "INSERT INTO RECURRINGJOURNAL(COSTCENTREID,TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strSQLComm = strSQLComm +  "TRANTYPE, TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strSQLComm = strSQLComm +  "@TRANTYPE, @TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
				strSQLComm = strSQLComm +  "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				// This replaces the field, not just the parameter, so InsertControlReceipt and any
				// later InsertWIP on this object also use the default cost centre.
				if(intCostCentreID == 0)
					intCostCentreID=intDefaultCostID;
				objSQlComm.Parameters["@COSTCENTREID"].Value=intCostCentreID;
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Analysis";
				// The two account IDs are crossed relative to the Master Control row: NOMINALID
				// takes the header AnalysisID and ANALYSISID takes the header NominalID.
				objSQlComm.Parameters["@NOMINALID"].Value=intAnalysisID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intNominalID;
				objSQlComm.Parameters["@DEBIT"].Value=0;
				objSQlComm.Parameters["@CREDIT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value=0;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=0;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Master Control row for a receipt without a client. Unlike InsertMasterControlReceipt it
		/// stores VATAMOUNT and BALANCE and leaves out ALLOCAMOUNT and DISCAMOUNT. The new identity
		/// goes into intID, which UpdateControlAnalysisID uses next.
		/// </summary>
		private bool InsertSplitMasterControl(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "INSERT INTO RECURRINGJOURNAL(TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strSQLComm = strSQLComm +  "TRANTYPE, TRANSUBTYPE,  ";
				strSQLComm = strSQLComm +  "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
				strSQLComm = strSQLComm +  "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE, ";
				strSQLComm = strSQLComm +  "AUTOALLOCATE, FIRSTENTRY, NOOFENTRIES, FREQUENCY, PUTONHOLD, ";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strSQLComm = strSQLComm +  "@TRANTYPE, @TRANSUBTYPE,  ";
				strSQLComm = strSQLComm +  "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
				strSQLComm = strSQLComm +  "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE, ";
				strSQLComm = strSQLComm +  "@AUTOALLOCATE, @FIRSTENTRY, @NOOFENTRIES, @FREQUENCY, @PUTONHOLD, ";
				strSQLComm = strSQLComm +  "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				strSQLComm = strSQLComm +  "SELECT @@IDENTITY AS AUTOID";
				objSQlComm.CommandText = strSQLComm;
				SqlDataReader dr=null;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@AUTOALLOCATE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@FIRSTENTRY",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@NOOFENTRIES",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@FREQUENCY",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PUTONHOLD",SqlDbType.VarChar));				
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Master Control";
				objSQlComm.Parameters["@NOMINALID"].Value=intNominalID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intAnalysisID;
				objSQlComm.Parameters["@DEBIT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@CREDIT"].Value=0;
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@NETAMOUNT"].Value=dblNetAmount;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@VATAMOUNT"].Value=dblVATAmount;
				objSQlComm.Parameters["@BALANCE"].Value=dblBalanceAmount;
				objSQlComm.Parameters["@AUTOALLOCATE"].Value=strAutoAllocate;
				objSQlComm.Parameters["@FIRSTENTRY"].Value=dtFirstEntry;
				objSQlComm.Parameters["@NOOFENTRIES"].Value=intNoOfEntries;
				objSQlComm.Parameters["@FREQUENCY"].Value=strFrequency;
				objSQlComm.Parameters["@PUTONHOLD"].Value=strOnHold;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
				dr=objSQlComm.ExecuteReader();
				if(dr.Read()) 
					intID = Convert.ToInt32(dr["AUTOID"]);
				dr.Close();
				
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Edit-mode counterpart of InsertSplitMasterControl. It matches by TRANID and the Master
		/// Control subtype and leaves DOCNO and the CREATED columns alone.
		/// </summary>
		private bool UpdateMasterControlSplit(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "UPDATE RECURRINGJOURNAL SET CLIENTID = @CLIENTID, ";
				strSQLComm = strSQLComm + "JOBID = @JOBID, REFNO = @REFNO, PayType = @PayType, NOMINALID = @NOMINALID, ANALYSISID = @ANALYSISID, ";
				strSQLComm = strSQLComm + "DEBIT = @DEBIT, CREDIT = @CREDIT, NARRATION = @NARRATION, ";
				strSQLComm = strSQLComm + "AUTOALLOCATE = @AUTOALLOCATE, FIRSTENTRY = @FIRSTENTRY, ";
				strSQLComm = strSQLComm + "NETAMOUNT = @NETAMOUNT, GROSSAMOUNT = @GROSSAMOUNT, VATAMOUNT = @VATAMOUNT, BALANCE = @BALANCE, ";
				strSQLComm = strSQLComm + "NOOFENTRIES = @NOOFENTRIES, FREQUENCY = @FREQUENCY, PUTONHOLD = @PUTONHOLD, ";
				strSQLComm = strSQLComm + "LASTENTRY=@LASTENTRY, ENTRIESPOSTED=@ENTRIESPOSTED, LASTCHANGEDBY = @LASTCHANGEDBY, ";
				strSQLComm = strSQLComm + "LASTCHANGEDON = @LASTCHANGEDON ";
				strSQLComm = strSQLComm + "WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE = 'Master Control'";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@AUTOALLOCATE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@FIRSTENTRY",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@NOOFENTRIES",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@FREQUENCY",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PUTONHOLD",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTENTRY",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@ENTRIESPOSTED",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@NOMINALID"].Value=intNominalID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intAnalysisID;
				objSQlComm.Parameters["@DEBIT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@CREDIT"].Value=0;
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@NETAMOUNT"].Value=dblNetAmount;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@VATAMOUNT"].Value=dblVATAmount;
				objSQlComm.Parameters["@BALANCE"].Value=dblBalanceAmount;
				objSQlComm.Parameters["@AUTOALLOCATE"].Value=strAutoAllocate;
				objSQlComm.Parameters["@FIRSTENTRY"].Value=dtFirstEntry;
				objSQlComm.Parameters["@NOOFENTRIES"].Value=intNoOfEntries;
				objSQlComm.Parameters["@FREQUENCY"].Value=strFrequency;
				objSQlComm.Parameters["@PUTONHOLD"].Value=strOnHold;
				// Same rule as the client update: a LastEntry equal to DateTime.MinValue is stored
				// as NULL.
				if(LastEntry == Convert.ToDateTime(null))
				{
					objSQlComm.Parameters["@LASTENTRY"].Value=DBNull.Value;
				}
				else
				{
					objSQlComm.Parameters["@LASTENTRY"].Value=LastEntry;
				}
				objSQlComm.Parameters["@ENTRIESPOSTED"].Value=EntriesPosted;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;				
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Sets ANALYSISID on the row whose ID is intID from the split grid. When exactly one row
		/// has a GROSS value, that row's NomID is used; with none or several, 0 is stored. Rows
		/// with GROSS 100 and NomID 12 plus a blank-GROSS row give 12, while two filled rows give
		/// 0.
		/// </summary>
		private bool UpdateControlAnalysisID(SqlCommand objSQlComm)
		{
			int intNomID=0;
			int intCount=0;
			// Without a grid nothing is written and the call counts as success.
			if(dblSplitDataTable == null)
				return true;
			foreach (DataRow dr in dblSplitDataTable.Rows)
			{
				if( dr["GROSS"].ToString()=="")
					continue;
				else
				{
					// A counted row with a blank NomID leaves intNomID unchanged, which is 0 when
					// it is the only counted row.
					if( dr["NomID"].ToString()!="")
						intNomID=Convert.ToInt32(dr["NomID"]);
					intCount++;
				}
			}
			if(intCount > 1)
				intNomID=0;
			
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "UPDATE RECURRINGJOURNAL SET ANALYSISID = @ANALYSISID ";
				// Targets one row by its ID, not by TRANID. In Add mode that is the row
				// InsertSplitMasterControl just created.
				strSQLComm = strSQLComm + "WHERE ID = @ID";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters["@ANALYSISID"].Value=intNomID;
				objSQlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				objSQlComm.Parameters["@ID"].Value=intID;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				// No rollback here, and InsertData does not check the result.
				ErrorMsg=err.ToString();
				return false;
			}
		}
		/// <summary>
		/// Builds the VAT and Analysis lines of a split receipt from SplitDataTable. Without a
		/// table, one Analysis line is written from the header amounts. Rows with a blank GROSS are
		/// skipped. Blank numeric cells become 0, and blank COSTCENTREID is later replaced by
		/// DefaultCostID. Exceptions are kept in ErrorMsg and not rethrown, so InsertData still
		/// commits unless a failed line insert has rolled the transaction back.
		/// </summary>
		private void AdjustSplitGridRecords(SqlCommand objSQlComm)
		{
			double dblGross;
			int intVATID;
			string strVATCode;
			double dblVATAmt;
			double dblVATRate;
			int iCostID;
			int iNomID;
			string strNarr;
			double dblDiscount;

			try
			{
				// InsertAnalysisSplit's result is not checked. The second null test then ends the
				// method, so UpdateControlForSplit and the loop run only when a grid exists.
				if(dblSplitDataTable == null)
				{
					InsertAnalysisSplit(objSQlComm);
				}
				if(dblSplitDataTable == null)
					return;
				// This matches the Master Control row by TRANID and runs after
				// UpdateControlAnalysisID. Where both updates reach the same row, the header
				// AnalysisID written here is the value that stays.
				UpdateControlForSplit(objSQlComm);

				foreach (DataRow dr in dblSplitDataTable.Rows)
				{
					if(dr["GROSS"].ToString()=="")
					{
						
						continue;
						
					}
					else
					{
						// Every value is reset for each row, so a blank cell never inherits the
						// previous row's value.
						dblGross=0;
						intVATID=0;
						strVATCode="";
						dblVATRate=0;
						dblVATAmt=0;
						iCostID=0;
						iNomID=0;
						strNarr="";
						dblDiscount=0;

						// Blank cells keep the zero just assigned. Text that is not a number makes
						// Convert throw FormatException, which the catch below records.
						if(dr["GROSS"].ToString()!="")
							dblGross = Convert.ToDouble(dr["GROSS"]);
						if(dr["VATID"].ToString()!="")
							intVATID = Convert.ToInt32(dr["VATID"]);
						if(dr["VATRate"].ToString()!="")
							dblVATRate=Convert.ToDouble(dr["VATRate"]);
						if(dr["VATAmt"].ToString()!="")
							dblVATAmt=Convert.ToDouble(dr["VATAmt"]);
						if(dr["NomID"].ToString()!="")
							iNomID=Convert.ToInt32(dr["NomID"]);
						if(dr["COSTCENTREID"].ToString()!="")
							iCostID=Convert.ToInt32(dr["COSTCENTREID"]);
						if(dr["DiscountNet"].ToString()!="")
							dblDiscount=Convert.ToDouble(dr["DiscountNet"]);
						strVATCode=dr["VATCode"].ToString();
						strNarr=dr["Narr"].ToString();

						// A false result means InsertBillforSplit has already rolled SQLTran back,
						// so the remaining rows are skipped. InsertData detects this through the
						// transaction's null Connection.
						if(!InsertBillforSplit(objSQlComm, dblGross, intVATID, strVATCode, dblVATRate, dblVATAmt, iCostID, iNomID, strNarr, dblDiscount))
							return;
					}
				}	
			}
			catch(Exception err)
			{
				// Unlike the SQL helpers, this keeps only the exception's Message, not the full
				// ToString text.
				ErrorMsg=err.Message;
			}
		}

		/// <summary>
		/// Writes one split-grid row as two template lines linked by VATREFID. A VAT line credits
		/// VATAmt to the VAT control account, then an Analysis line credits GROSS minus VATAmt to
		/// NomID. For GROSS 120 and VATAmt 20, the VAT line credits 20 with net 100 and the
		/// Analysis line credits 100; both store gross and balance 120. The VAT line is written
		/// even when VATAmt is 0.
		/// </summary>
		public bool InsertBillforSplit(SqlCommand objSQlComm, double GROSS, int VATID, string VATCode, double VATRate, double VATAmt, 
			int CostID, int NomID, string Narr, double Discount)
		{
			// A zero gross writes nothing and reports success. A negative gross is still written.
			if(GROSS == 0)
				return true;

			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;

				strSQLComm = "INSERT INTO RECURRINGJOURNAL(TRANID, COSTCENTREID, DocNO,";
				strSQLComm = strSQLComm +  "REFNO, PayType, TRANTYPE, TRANSUBTYPE,";
				strSQLComm = strSQLComm +  "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
				strSQLComm = strSQLComm +  "NARRATION, VATREFID, VATID, VATCODE, VATRATE,";
				strSQLComm = strSQLComm +  "NETAMOUNT, GROSSAMOUNT, BALANCE, DISCAMOUNT,";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@TRANID, @COSTCENTREID, @DocNO,";
				strSQLComm = strSQLComm +  "@REFNO, @PayType, @TRANTYPE, @TRANSUBTYPE,";
				strSQLComm = strSQLComm +  "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
				strSQLComm = strSQLComm +  "@VATAMOUNT, @NARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
				strSQLComm = strSQLComm +  "@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @DISCAMOUNT, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATREFID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@VATID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@VATCODE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@VATRATE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));				
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				// A zero CostID falls back to DefaultCostID for both lines, so the repeated check
				// before the Analysis line changes nothing further.
				if(CostID == 0)
					CostID = intDefaultCostID;
				objSQlComm.Parameters["@COSTCENTREID"].Value=CostID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="VAT";
				// The VAT line posts to the VAT control account, with the header NominalID as its
				// ANALYSISID and VATREFID 0.
				objSQlComm.Parameters["@NOMINALID"].Value=intVATControlID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intNominalID;
				objSQlComm.Parameters["@DEBIT"].Value=0;
				objSQlComm.Parameters["@CREDIT"].Value=VATAmt;
				objSQlComm.Parameters["@VATAMOUNT"].Value=VATAmt;
				objSQlComm.Parameters["@NARRATION"].Value=Narr;
				objSQlComm.Parameters["@VATREFID"].Value=0;
				objSQlComm.Parameters["@VATID"].Value=VATID;
				objSQlComm.Parameters["@VATCODE"].Value=VATCode;
				objSQlComm.Parameters["@VATRATE"].Value=VATRate;
				objSQlComm.Parameters["@NETAMOUNT"].Value=GROSS-VATAmt;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=GROSS;
				objSQlComm.Parameters["@BALANCE"].Value=GROSS;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=0;
				objSQlComm.ExecuteNonQuery();
				objSQlComm.Parameters.Clear();
				int intVATRefID=0;

				string strMaxSQL;
				// The Analysis line needs the VAT line's ID as VATREFID. The highest ID among
				// Receipt VAT rows, read inside the same transaction, is taken as that ID.
				strMaxSQL = "SELECT MAX(ID) AS MAXID FROM RECURRINGJOURNAL WHERE ";
				strMaxSQL = strMaxSQL +  "TRANTYPE = 'Receipt' AND TRANSUBTYPE='VAT'";
				objSQlComm.CommandText = strMaxSQL;
				SqlDataReader dr=null;
				dr=objSQlComm.ExecuteReader();
				// MAX cannot be NULL here, because the insert above added at least one matching
				// row visible to this transaction, so int.Parse gets a number.
				while (dr.Read())
					intVATRefID=int.Parse(dr["MAXID"].ToString());
				dr.Close();
				
				objSQlComm.Parameters.Clear();
				// The same INSERT text is reused with a freshly built parameter set for the
				// Analysis line.
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATREFID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@VATID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@VATCODE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@VATRATE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));				
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				if(CostID == 0)
					CostID = intDefaultCostID;
				objSQlComm.Parameters["@COSTCENTREID"].Value=CostID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Analysis";
				// NomID from the grid row is this line's account. The header NominalID again goes
				// to ANALYSISID, as on the VAT line.
				objSQlComm.Parameters["@NOMINALID"].Value=NomID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intNominalID;
				objSQlComm.Parameters["@DEBIT"].Value=0;
				objSQlComm.Parameters["@CREDIT"].Value=GROSS-VATAmt;
				objSQlComm.Parameters["@VATAMOUNT"].Value=VATAmt;
				objSQlComm.Parameters["@NARRATION"].Value=Narr;
				objSQlComm.Parameters["@VATREFID"].Value=intVATRefID;
				objSQlComm.Parameters["@VATID"].Value=VATID;
				objSQlComm.Parameters["@VATCODE"].Value=VATCode;
				objSQlComm.Parameters["@VATRATE"].Value=VATRate;
				objSQlComm.Parameters["@NETAMOUNT"].Value=GROSS-VATAmt;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=GROSS;
				objSQlComm.Parameters["@BALANCE"].Value=GROSS;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=0;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
				objSQlComm.ExecuteNonQuery();
				
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				// The rollback also undoes the VAT line when the Analysis insert fails, since both
				// ran in SQLTran.
				SQLTran.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Fallback Analysis line for a split receipt without a grid. It credits NetAmount minus
		/// VATAmount and stores NET, GROSS, VAT and BALANCE as 0: NetAmount 100 and VATAmount 20
		/// give a credit of 80. The account IDs are crossed as in InsertAnalysisReceipt.
		/// </summary>
		private bool InsertAnalysisSplit(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "INSERT INTO RECURRINGJOURNAL(TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strSQLComm = strSQLComm +  "TRANTYPE, TRANSUBTYPE,  ";
				strSQLComm = strSQLComm +  "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
				strSQLComm = strSQLComm +  "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE, ";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strSQLComm = strSQLComm +  "@TRANTYPE, @TRANSUBTYPE,  ";
				strSQLComm = strSQLComm +  "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
				strSQLComm = strSQLComm +  "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE, ";
				strSQLComm = strSQLComm +  "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Analysis";
				objSQlComm.Parameters["@NOMINALID"].Value=intAnalysisID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intNominalID;
				objSQlComm.Parameters["@DEBIT"].Value=0;
				objSQlComm.Parameters["@CREDIT"].Value=dblNetAmount-dblVATAmount;
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@NETAMOUNT"].Value=0;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=0;
				objSQlComm.Parameters["@VATAMOUNT"].Value=0;
				objSQlComm.Parameters["@BALANCE"].Value=0;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;				
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Sets the Master Control row's ANALYSISID to the header AnalysisID. Failures are only
		/// recorded, and AdjustSplitGridRecords ignores the result.
		/// </summary>
		private bool UpdateControlForSplit(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "UPDATE RECURRINGJOURNAL SET ANALYSISID = @ANALYSISID ";
				strSQLComm = strSQLComm + "WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE = 'Master Control'";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters["@ANALYSISID"].Value=intAnalysisID;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				return false;
			}
		}
		/// <summary>
		/// Loads the bill grid through FetchAllocRecords and fills two derived columns per row.
		/// ALLOCAMOUNT becomes what other documents have allocated: the total allocated minus this
		/// receipt's THISALLOC and DISCOUNT. UNALLOCATED becomes the gross minus the total
		/// allocated. The total comes from ALLOCATION when the row has an allocation from this
		/// receipt, and from the WIP ALLOCAMOUNT otherwise.
		/// </summary>
		public DataTable FetchAllocGridData(SqlCommand objSQlComm, int intClient, int intJob, int intReceiptID, bool IsDraftBill)
		{
			DataTable dtAlloc = new DataTable();
			dtAlloc = FetchAllocRecords(objSQlComm, intClient, intJob, intReceiptID, IsDraftBill);
			double dblGross;
			double dblAlloc;
			double dblThisAlloc;
			double dblDiscount;
			foreach(DataRow row in dtAlloc.Rows)
			{
				dblGross = Convert.ToDouble(row["GROSSAMOUNT"].ToString());
				dblAlloc = 0;
				dblThisAlloc = Convert.ToDouble(row["THISALLOC"].ToString());
				dblDiscount = Convert.ToDouble(row["DISCOUNT"].ToString());
				// INVNO holds the bill's DOCID from this receipt's ALLOCATION row, or "0" when the
				// left join found none.
				if(Convert.ToInt32(row["INVNO"].ToString()) != 0)
				{
					// With gross 500, an ALLOCATION sum of 300, THISALLOC 100 and DISCOUNT 10,
					// ALLOCAMOUNT becomes 190 and UNALLOCATED 200. The sum counts AMOUNT only, not
					// discount.
					dblAlloc = GetTotalAllocAmount(objSQlComm, Convert.ToInt32(row["INVNO"].ToString()));
					row["ALLOCAMOUNT"] = dblAlloc - (dblThisAlloc + dblDiscount);
					row["UNALLOCATED"] = dblGross - dblAlloc;
				}
				else
				{
					// Without this receipt's allocation, THISALLOC and DISCOUNT were loaded as 0,
					// so ALLOCAMOUNT keeps the WIP value. Gross 500 and 300 allocated give
					// UNALLOCATED 200.
					dblAlloc = Convert.ToDouble(row["ALLOCAMOUNT"].ToString());
					row["ALLOCAMOUNT"] = dblAlloc - (dblThisAlloc + dblDiscount);
					row["UNALLOCATED"] = dblGross - dblAlloc;
				}
			}

			return dtAlloc;
		}
		
		/// <summary>
		/// Reads the client's and job's WIP items of type Bill or Fees Journal with subtype Bills
		/// Raised, ordered by TRANDATE. Each is left-joined to any ALLOCATION row this receipt
		/// holds against it. With ReceiptID 0, only items with YEARFLAG 'C' and ALLOCAMOUNT below
		/// GROSSAMOUNT are listed. Otherwise every such item is listed, so bills this receipt has
		/// fully settled still appear.
		/// </summary>
		public DataTable FetchAllocRecords(SqlCommand objSQlComm, int intClient, int intJob, int intReceiptID, bool IsDraftBill)
		{
			// Shows the wait cursor. Both the success and the SqlException paths put the default
			// cursor back.
			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			objSQlComm.Parameters.Clear();
			DataTable dtblGrid = new DataTable();

			string sSQLString;
			if(intReceiptID == 0)
			{
				sSQLString = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, ";
				sSQLString += "W.GROSSAMOUNT, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO ";
				// The receipt test sits in the join condition, not the WHERE clause, so bills
				// without such an allocation still appear with NULL allocation columns.
				sSQLString += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID ";
				sSQLString += "WHERE W.TRANTYPE  IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' ";
				sSQLString += "AND W.CLIENTID = @CLIENTID AND W.ALLOCAMOUNT < W.GROSSAMOUNT ";
				// With IsDraftBill set, bills also need SignedOff 'Yes', an empty string or NULL,
				// while Fees Journal items pass regardless.
				if(IsDraftBill)
					sSQLString += " AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
				// Only this branch filters on YEARFLAG 'C' and on unallocated items.
				sSQLString += "AND W.JOBID = @JOBID AND W.YEARFLAG = 'C' ORDER BY W.TRANDATE ";
			}
			else
			{
				sSQLString = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, ";
				sSQLString += "W.GROSSAMOUNT, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO ";
				sSQLString += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID ";
				sSQLString += "WHERE W.TRANTYPE  IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' ";
				sSQLString += "AND W.CLIENTID = @CLIENTID  ";
				if(IsDraftBill)
					sSQLString += " AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
				sSQLString += "AND W.JOBID = @JOBID ORDER BY W.TRANDATE ";
			}

			objSQlComm.CommandText=sSQLString;
			objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
			objSQlComm.Parameters["@CLIENTID"].Value=intClient;
			objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
			objSQlComm.Parameters["@JOBID"].Value=intJob;
			objSQlComm.Parameters.Add(new SqlParameter("@RECEIPTID",SqlDbType.Int));
			objSQlComm.Parameters["@RECEIPTID"].Value=intReceiptID;
			SqlDataReader dr=null;
			try
			{
				// The connection is opened only if closed. An open connection, with or without a
				// transaction, is used as it is.
				if(objSQlComm.Connection.State == ConnectionState.Closed)
				{
					objSQlComm.Connection.Open();
				}
				dr=objSQlComm.ExecuteReader();
				dtblGrid.Columns.Add("ID",Type.GetType("System.String"));
				dtblGrid.Columns.Add("JOURNALID",Type.GetType("System.String"));
				dtblGrid.Columns.Add("DOCNO",Type.GetType("System.String"));
				dtblGrid.Columns.Add("REFNO",Type.GetType("System.String"));
				dtblGrid.Columns.Add("INVNO",Type.GetType("System.String"));
				dtblGrid.Columns.Add("TRANDATE",Type.GetType("System.DateTime"));
				dtblGrid.Columns.Add("TRANTYPE",Type.GetType("System.String"));
				dtblGrid.Columns.Add("TRANSUBTYPE",Type.GetType("System.String"));
				dtblGrid.Columns.Add("GROSSAMOUNT",Type.GetType("System.Double"));
				dtblGrid.Columns.Add("DISCAMOUNT",Type.GetType("System.Double"));
				dtblGrid.Columns.Add("ALLOCAMOUNT",Type.GetType("System.Double"));
				dtblGrid.Columns.Add("UNALLOCATED",Type.GetType("System.Double"));
				dtblGrid.Columns.Add("DISCOUNT",Type.GetType("System.Double"));
				dtblGrid.Columns.Add("THISALLOC",Type.GetType("System.Double"));
				// OLDDISCOUNT and OLDTHISALLOC start as copies of the loaded values.
				// AdjustAllocationGridRecords subtracts them, so only the change made in the grid
				// is posted.
				dtblGrid.Columns.Add("OLDDISCOUNT",Type.GetType("System.Double"));
				dtblGrid.Columns.Add("OLDTHISALLOC",Type.GetType("System.Double"));

				while (dr.Read())
				{
					// A blank TRANDATE leaves DateTime.MinValue in the grid.
					DateTime dtDocDate1 = Convert.ToDateTime(null);
					if(dr["TRANDATE"].ToString().Length>0)
						dtDocDate1 = Convert.ToDateTime(dr["TRANDATE"].ToString());
					int intINVNO=0;
					if(dr["INVNO"].ToString()!="")
						intINVNO=Convert.ToInt32(dr["INVNO"].ToString());
					double dblAllocAmt=0;
					if(dr["THISALLOC"].ToString()!="")
						dblAllocAmt=Convert.ToDouble(dr["THISALLOC"].ToString());
					double dblDisc=0;
					if(dr["DISCOUNT"].ToString()!="")
						dblDisc=Convert.ToDouble(dr["DISCOUNT"].ToString());
					// UNALLOCATED starts at 0 and is filled in by FetchAllocGridData or
					// AutoAllocation.
					double dblUnAlloc=0;
					dtblGrid.Rows.Add(new object[] { dr["ID"].ToString(), dr["JOURNALID"].ToString(),
													   dr["DOCNO"].ToString(), dr["REFNO"].ToString(), intINVNO.ToString(),
													   dtDocDate1, dr["TRANTYPE"].ToString(),dr["TRANSUBTYPE"].ToString(), 
													   Convert.ToDouble(dr["GROSSAMOUNT"].ToString()),
													   Convert.ToDouble(dr["DISCAMOUNT"].ToString()),
													   Convert.ToDouble(dr["ALLOCAMOUNT"].ToString()),
														dblUnAlloc,
														dblDisc,
														dblAllocAmt,
														dblDisc,
														dblAllocAmt}); 
				}
				dr.Close();
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				return dtblGrid;
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				dr.Close();
				// On a SqlException the method returns null and leaves the message in ErrorMsg.
				return null;
			}
		}
		/// <summary>
		/// Sums ALLOCATION.AMOUNT for one document over every ADJID; discounts are not part of the
		/// sum. On a SqlException it returns 0 with the message in ErrorMsg.
		/// </summary>
		public double GetTotalAllocAmount(SqlCommand objSQlComm, int intDoc)
		{
			objSQlComm.Parameters.Clear();
			double dblAmt=0;
			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			string sSQLString;
			sSQLString = "SELECT  SUM (AMOUNT) AS ALLOCAMT FROM ALLOCATION ";
			sSQLString += "WHERE DOCID = @DOCID ";
			objSQlComm.CommandText=sSQLString;
			objSQlComm.Parameters.Add(new SqlParameter("@DOCID",SqlDbType.Int));
			objSQlComm.Parameters["@DOCID"].Value=intDoc;
			try
			{
				SqlDataReader dr=null;
				dr=objSQlComm.ExecuteReader();
				while (dr.Read())
				{
					// SUM over no rows is NULL, which ToString turns into an empty string, so a
					// document with no allocations gives 0.
					if(dr["ALLOCAMT"].ToString()=="")
					{
						dblAmt=0;
					}
					else
					{
						dblAmt=Convert.ToDouble(dr["ALLOCAMT"].ToString());
					}
				}
				dr.Close();
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				return dblAmt;
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				return dblAmt;
			}
		}	
		/// <summary>
		/// Spreads NetAmount over the grid rows in their order, which FetchAllocRecords sets to
		/// oldest TRANDATE first. Any earlier DISCOUNT and THISALLOC are cleared first. A row whose
		/// unallocated amount fits in what remains is cleared in full, the first row that does not
		/// fit takes the remainder, and later rows get 0.
		/// </summary>
		private void AutoAllocation(DataTable dtbl)
		{
			// The budget is NetAmount, not GrossAmount.
			double dblAmountRemaining=dblNetAmount;
			double dblUnAllocAmt;
			foreach(DataRow dr in dtbl.Rows)
			{
				dr["DISCOUNT"]=0;
				dr["THISALLOC"]=0;
				dblUnAllocAmt=0;
				// ALLOCAMOUNT here is the amount allocated by other documents, as
				// FetchAllocGridData set it.
				dblUnAllocAmt=Convert.ToDouble(dr["GROSSAMOUNT"]) - Convert.ToDouble(dr["ALLOCAMOUNT"]);
				// NetAmount 250 over unallocated amounts of 100, 200 and 50 gives THISALLOC 100,
				// 150 and 0, leaving UNALLOCATED 0, 50 and 50.
				if(dblUnAllocAmt <= dblAmountRemaining && dblAmountRemaining > 0 )
				{
					dr["THISALLOC"]=dblUnAllocAmt;
					dblAmountRemaining-=dblUnAllocAmt;
				}
				else if(dblUnAllocAmt >= dblAmountRemaining && dblAmountRemaining > 0 )
				{
					dr["THISALLOC"]=dblAmountRemaining;	
					dblAmountRemaining=0;
				}
				dr["UNALLOCATED"]=dblUnAllocAmt-(Convert.ToDouble(dr["DISCOUNT"]) + Convert.ToDouble(dr["THISALLOC"]));
			}
		}

		/// <summary>
		/// Applies the allocation grid for the posted receipt. With AutoAllocate "Yes", the grid is
		/// reloaded and filled by AutoAllocation; otherwise the caller's AllocationDataTable is
		/// used. AllocAmount is rebuilt as the sum of THISALLOC. Any failure is passed to the
		/// caller, which rolls the posting back.
		/// </summary>
		private void AdjustAllocationGridRecords(SqlCommand objSQlComm, DateTime dtTranDate, bool IsDraftBill)
		{
			// Reset so the total built in the loop counts only this grid's THISALLOC values, never
			// a value left from the template.
			dblAllocAmount=0;
			try
			{
				// Auto-allocation reloads the grid with ReceiptID 0, so only open items with
				// YEARFLAG 'C' are offered.
				if(strAutoAllocate == "Yes")
				{
					dblAllocationDataTable = FetchAllocGridData(objSQlComm, intClientID, intJobID, 0, IsDraftBill);
					AutoAllocation(dblAllocationDataTable);
				}
				if(dblAllocationDataTable == null)
					return;
				if(dblAllocationDataTable.Rows.Count == 0)
					return;
				int intInvoice=0;
				int iCostID=0;
				string strDocType="";
				foreach (DataRow dr in dblAllocationDataTable.Rows)
				{
					strDocType="";
					strDocType = dr["TRANTYPE"].ToString().Trim();
					// WIP rows carry TRANTYPE "Bill", but the bill's JOURNAL Control line is
					// looked up as "Sales Invoice". "Fees Journal" passes through unchanged.
					if(strDocType == "Bill")
						strDocType="Sales Invoice";
					// Each update posts only the change against the grid's OLD values, and the
					// allocation figure includes the discount. Old THISALLOC 50 with discount 0
					// and new THISALLOC 80 with discount 5 add 35 to the allocated amount and 5 to
					// the discount.
					UpdateWIPAllocAmount(objSQlComm, Convert.ToDouble(dr["DISCOUNT"]) + Convert.ToDouble(dr["THISALLOC"]), 
						Convert.ToDouble(dr["OLDDISCOUNT"]) + Convert.ToDouble(dr["OLDTHISALLOC"]),
						Convert.ToDouble(dr["DISCOUNT"]),
						Convert.ToDouble(dr["OLDDISCOUNT"]),
						Convert.ToInt32(dr["ID"]));
					// The bill's JOURNAL row, named by JOURNALID, gets the same deltas.
					UpdateJournalAllocAmount(objSQlComm, Convert.ToInt32(dr["JOURNALID"]), Convert.ToDouble(dr["DISCOUNT"]) + Convert.ToDouble(dr["THISALLOC"]), 
						Convert.ToDouble(dr["OLDDISCOUNT"]) + Convert.ToDouble(dr["OLDTHISALLOC"]),
						Convert.ToDouble(dr["DISCOUNT"]), Convert.ToDouble(dr["OLDDISCOUNT"]));
				
					// The bill's TRANID and its WIP cost centre together locate its Control line
					// in JOURNAL.
					intInvoice=GetMasterTranID(objSQlComm, Convert.ToInt32(dr["JOURNALID"]));
					iCostID = GetWIPCostCentre(objSQlComm, Convert.ToInt32(dr["JOURNALID"]), intClientID, intJobID, "Bill");
				
					UpdateInvoiceControl(objSQlComm, intInvoice, iCostID, Convert.ToDouble(dr["DISCOUNT"]) + Convert.ToDouble(dr["THISALLOC"]),
						Convert.ToDouble(dr["OLDDISCOUNT"]) + Convert.ToDouble(dr["OLDTHISALLOC"]),
						Convert.ToDouble(dr["DISCOUNT"]), Convert.ToDouble(dr["OLDDISCOUNT"]), strDocType);
				
					// The same deltas go to the receipt's own Control line. It is found through
					// intNewMainID and the receipt's WIP row, which InsertWIP wrote just before
					// this step.
					intInvoice=GetMasterTranID(objSQlComm, intNewMainID);
					iCostID = GetWIPCostCentre(objSQlComm, intNewMainID, intClientID, intJobID, "Receipt");
				
					UpdateInvoiceControl(objSQlComm, intInvoice, iCostID, Convert.ToDouble(dr["DISCOUNT"]) + Convert.ToDouble(dr["THISALLOC"]),
						Convert.ToDouble(dr["OLDDISCOUNT"]) + Convert.ToDouble(dr["OLDTHISALLOC"]),
						Convert.ToDouble(dr["DISCOUNT"]), Convert.ToDouble(dr["OLDDISCOUNT"]), "Receipt");
				
					// Removes this receipt's ALLOCATION row keyed by the grid row's ID, then
					// writes a new one keyed by its JOURNALID. InsertToAllocation skips a row
					// whose amount and discount are both 0.
					DeleteFromAllocation(objSQlComm, Convert.ToInt32(dr["ID"]), intNewMainID);
					InsertToAllocation(objSQlComm, Convert.ToInt32(dr["JOURNALID"]), dr["TRANTYPE"].ToString(), 
						Convert.ToDateTime(dr["TRANDATE"]), Convert.ToDouble(dr["THISALLOC"]), Convert.ToDouble(dr["DISCOUNT"]), dtTranDate);
					dblAllocAmount = dblAllocAmount + Convert.ToDouble(dr["THISALLOC"]);
				}
			}
			catch
			{
				// The helper calls above report SQL errors through return values that are not
				// checked here, so only other exception types reach this rethrow.
				throw;
			}
		}

		/// <summary>
		/// Applies allocation and discount deltas to one Bill or Fees Journal WIP row. ALLOCAMOUNT
		/// and ALLOCDISC rise by the deltas and BALANCE falls by the allocation delta. A grid row
		/// with ID 0 is skipped as success.
		/// </summary>
		private bool UpdateWIPAllocAmount(SqlCommand objSQlComm,double dblAllocAmt, double dblPrevAllocAmt,double dbldisc, double dblPrevDisc, int intWIPID)
		{
			if(intWIPID == 0)
				return true;
			objSQlComm.Parameters.Clear();
			try
			{	
				string strSQLComm;
				strSQLComm = "UPDATE WIP SET ";
				strSQLComm = strSQLComm + "ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, ";
				strSQLComm = strSQLComm + "ALLOCDISC = ALLOCDISC + @ALLOCDISC, BALANCE = BALANCE - @ALLOCAMOUNT ";
				strSQLComm = strSQLComm + "WHERE ID = @ID AND TRANTYPE IN('Bill', 'Fees Journal') AND TRANSUBTYPE = 'Bills Raised'";
				objSQlComm.CommandText=strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCDISC",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				// A lowered allocation gives a negative delta: an old total of 100 and a new one
				// of 60 send -40, so BALANCE rises by 40.
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value=dblAllocAmt - dblPrevAllocAmt;
				objSQlComm.Parameters["@ALLOCDISC"].Value=dbldisc - dblPrevDisc;
				objSQlComm.Parameters["@ID"].Value=intWIPID;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Adds the allocation and discount deltas to one JOURNAL row by ID; the caller passes the
		/// bill's JOURNALID.
		/// </summary>
		private bool UpdateJournalAllocAmount(SqlCommand objSQlComm,int intJournalID,double dblAllocAmt, 
			double dblPrevAllocAmt, double dbldisc, double dblPrevDisc)
		{
			objSQlComm.Parameters.Clear();
			try
			{	
				string strSQLComm;
				strSQLComm = "UPDATE JOURNAL SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, ";
				strSQLComm = strSQLComm + " DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT WHERE ID = @ID";
				objSQlComm.CommandText=strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value=dblAllocAmt-dblPrevAllocAmt;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=dbldisc-dblPrevDisc;
				objSQlComm.Parameters["@ID"].Value=intJournalID;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}
		
		private bool UpdateReceiptAllocAmount(SqlCommand objSQlComm,int intRec,double dblAllocAmt)
		{
			objSQlComm.Parameters.Clear();
			try
			{	
				string strSQLComm;
				strSQLComm = "UPDATE JOURNAL SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT  ";
				strSQLComm = strSQLComm + " WHERE ID = @ID";
				objSQlComm.CommandText=strSQLComm;
				
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				if(dblAllocationDataTable == null)
					objSQlComm.Parameters["@ALLOCAMOUNT"].Value=0;
				if(dblAllocationDataTable.Rows.Count == 0)
					objSQlComm.Parameters["@ALLOCAMOUNT"].Value=0;
					
				objSQlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value=dblAllocAmt;
				objSQlComm.Parameters["@ID"].Value=intRec;
				objSQlComm.ExecuteNonQuery();

				// This overwrites the value InsertWIP stored on the receipt's WIP row, so the grid
				// total is what remains after posting.
				strSQLComm = "UPDATE WIP SET ALLOCAMOUNT = @ALLOCAMOUNT  ";
				strSQLComm = strSQLComm + " WHERE JournalID = @ID";
				if(dblAllocationDataTable == null)
					objSQlComm.Parameters["@ALLOCAMOUNT"].Value=0;
				if(dblAllocationDataTable.Rows.Count == 0)
					objSQlComm.Parameters["@ALLOCAMOUNT"].Value=0;
				objSQlComm.CommandText=strSQLComm;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Deletes ALLOCATION rows that pair DOCID with the given receipt as ADJID. No match is not
		/// an error.
		/// </summary>
		private bool DeleteFromAllocation(SqlCommand objSQlComm,int intDocID, int intReceiptID)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm="DELETE FROM ALLOCATION WHERE DOCID = @DOCID AND ADJID = @ADJID";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@DOCID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ADJID",SqlDbType.Int));
				objSQlComm.Parameters["@DOCID"].Value=intDocID;
				objSQlComm.Parameters["@ADJID"].Value=intReceiptID;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Writes one ALLOCATION row linking the bill (DOCID, its type and its date) to the posted
		/// receipt (ADJID intNewMainID, type "Receipt", the posting date). CONVAMOUNT copies AMOUNT
		/// without applying a currency factor.
		/// </summary>
		private bool InsertToAllocation(SqlCommand objSQlComm,int intDocID, string strDocTranType, DateTime dtDocTranDate, double dblAllocationAmt, double dblDiscountAmt, DateTime dtTranDate)
		{
			// Nothing is stored for a zero allocation with zero discount, so a row cleared in the
			// grid leaves no ALLOCATION record.
			if(dblAllocationAmt == 0 && dblDiscountAmt == 0)
				return true;
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "INSERT INTO ALLOCATION(DOCID, DOCTRANTYPE, DOCTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, ";
				strSQLComm = strSQLComm +  "AMOUNT, DISCOUNT, CLIENTID, JOBID, CONVAMOUNT, ";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@DOCID, @DOCTRANTYPE, @DOCTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, ";
				strSQLComm = strSQLComm +  "@AMOUNT, @DISCOUNT, @CLIENTID, @JOBID, @CONVAMOUNT, ";
				strSQLComm = strSQLComm +  "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@DOCID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANDATE",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@ADJID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANDATE",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@AMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				objSQlComm.Parameters["@DOCID"].Value=intDocID;
				objSQlComm.Parameters["@DOCTRANTYPE"].Value=strDocTranType;
				objSQlComm.Parameters["@DOCTRANDATE"].Value=dtDocTranDate;
				objSQlComm.Parameters["@ADJID"].Value=intNewMainID;
				objSQlComm.Parameters["@ADJTRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@ADJTRANDATE"].Value=dtTranDate;
				objSQlComm.Parameters["@AMOUNT"].Value=dblAllocationAmt;
				objSQlComm.Parameters["@DISCOUNT"].Value=dblDiscountAmt;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@CONVAMOUNT"].Value=dblAllocationAmt;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Loads the template row whose ID is intID, joined to the client code, client name, job
		/// code and a bank account label made of the nominal code, four spaces and the description.
		/// Only the columns added below are copied into the result, and a missing row gives an
		/// empty table. Connection is opened if needed and left open.
		/// </summary>
		public DataTable FetchData()
		{
			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			DataTable dtReceipt = new DataTable();

			string sSQLString;
			sSQLString = "select R.*, C.CODE AS CLIENTCODE, NA.NAME, (N.CODE + '    ' + N.DESCRIPTION) AS ";
			sSQLString = sSQLString + "BANKACCOUNT, J.CODE AS JOBCODE ";
			sSQLString = sSQLString + " FROM RECURRINGJOURNAL R LEFT OUTER JOIN CLIENT C ON ";
			sSQLString = sSQLString + " R.CLIENTID = C.ID ";
			sSQLString = sSQLString + " LEFT OUTER JOIN JOB J ON ";
			sSQLString = sSQLString + " R.JOBID = J.ID ";
			sSQLString = sSQLString + " LEFT OUTER JOIN NOMINALANALYSIS N ON ";
			sSQLString = sSQLString + " R.NOMINALID = N.ID ";
			sSQLString = sSQLString + " LEFT JOIN NAME NA ON ";
			sSQLString = sSQLString + " C.NAMEID = NA.ID ";
			// The YEARFLAG 'C' condition means a row with any other flag returns no data.
			sSQLString = sSQLString + " WHERE R.ID = @ID AND R.YEARFLAG = 'C'";
			SqlCommand objSQlComm = new SqlCommand(sSQLString, this.Connection);
			if(this.Connection.State == ConnectionState.Closed)
			{
				this.Connection.Open();
			}

			objSQlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
			objSQlComm.Parameters["@ID"].Value=intID;

			SqlDataReader dr=null;
			try
			{
				dr=objSQlComm.ExecuteReader();
				// Amounts arrive as text and the DataTable converts them to Double. NOOFENTRIES
				// and ENTRIESPOSTED are string columns.
				dtReceipt.Columns.Add("BANKACCOUNT",Type.GetType("System.String"));
				dtReceipt.Columns.Add("REFNO",Type.GetType("System.String"));
				dtReceipt.Columns.Add("PayType",Type.GetType("System.String"));
				dtReceipt.Columns.Add("CLIENTID",Type.GetType("System.String"));
				dtReceipt.Columns.Add("JOBID",Type.GetType("System.String"));
				dtReceipt.Columns.Add("NARRATION",Type.GetType("System.String"));
				dtReceipt.Columns.Add("DEBIT",Type.GetType("System.Double"));
				dtReceipt.Columns.Add("NETAMOUNT",Type.GetType("System.Double"));
				dtReceipt.Columns.Add("VATAMOUNT",Type.GetType("System.Double"));
				dtReceipt.Columns.Add("GROSSAMOUNT",Type.GetType("System.Double"));
				dtReceipt.Columns.Add("AUTOALLOCATE",Type.GetType("System.String"));
				dtReceipt.Columns.Add("FIRSTENTRY",Type.GetType("System.DateTime"));
				dtReceipt.Columns.Add("NOOFENTRIES",Type.GetType("System.String"));
				dtReceipt.Columns.Add("FREQUENCY",Type.GetType("System.String"));
				dtReceipt.Columns.Add("PUTONHOLD",Type.GetType("System.String"));
				dtReceipt.Columns.Add("LASTENTRY",Type.GetType("System.DateTime"));
				dtReceipt.Columns.Add("ENTRIESPOSTED",Type.GetType("System.String"));
				
				while (dr.Read())
				{
					// Blank dates stay DateTime.MinValue, which the Master Control updates later
					// write back as NULL.
					DateTime dtDocDate = Convert.ToDateTime(null);
					if(dr["FIRSTENTRY"].ToString().Length>0)
						dtDocDate = Convert.ToDateTime(dr["FIRSTENTRY"].ToString());
					DateTime dtLastEntDate = Convert.ToDateTime(null);
					if(dr["LASTENTRY"].ToString().Length>0)
						dtLastEntDate = Convert.ToDateTime(dr["LASTENTRY"].ToString());
					int iEntsPosted=0;
					if(dr["ENTRIESPOSTED"].ToString()!="")
						iEntsPosted=Convert.ToInt32(dr["ENTRIESPOSTED"].ToString());
					dtReceipt.Rows.Add(new object[] { dr["BANKACCOUNT"].ToString(), dr["REFNO"].ToString(),
														dr["PayType"].ToString(), dr["CLIENTID"].ToString(), dr["JOBID"].ToString(),
														dr["NARRATION"].ToString(), dr["DEBIT"].ToString(), dr["NETAMOUNT"].ToString(),
														dr["VATAMOUNT"].ToString(), dr["GROSSAMOUNT"].ToString(), dr["AUTOALLOCATE"].ToString(),
														dtDocDate, dr["NOOFENTRIES"].ToString(), dr["FREQUENCY"].ToString(), 
														dr["PUTONHOLD"].ToString(), dtLastEntDate, iEntsPosted}); 
				}
				dr.Close();
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				return (dtReceipt);
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				dr.Close();
				objSQlComm.Dispose();
				return null;
			}
		}

		/// <summary>
		/// Returns every template row of a TRANID, Master Control included, in the layout
		/// TransferTojournal reads. It closes Connection, applies ConnString, reopens it and closes
		/// it again before returning, so it always runs outside any transaction on that object.
		/// </summary>
		public DataTable FetchRecurringRecords(int intTran)
		{
			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			DataTable dtblRecurring = new DataTable();
			string sSQLString;
			sSQLString = "SELECT * FROM RECURRINGJOURNAL ";
			sSQLString = sSQLString + "WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID";
			SqlCommand objSQlComm = new SqlCommand(sSQLString, this.Connection);
			objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
			objSQlComm.Parameters["@TRANID"].Value=intTran;
			SqlDataReader dr=null;
			try
			{
				// A connection string can be changed only while the connection is closed. Closing
				// also ends anything still open on Connection.
				this.Connection.Close();
				this.Connection.ConnectionString=strConnString;
				if(this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				dr=objSQlComm.ExecuteReader();
				// The column names match those TransferTojournal reads, with the amount columns
				// typed as Double.
				dtblRecurring.Columns.Add("ID",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("COSTCENTREID",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("TRANID",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("REFNO",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("PayType",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("TRANTYPE",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("TRANSUBTYPE",Type.GetType("System.String"));
				
				dtblRecurring.Columns.Add("CLIENTID",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("JOBID",Type.GetType("System.String"));
				
				dtblRecurring.Columns.Add("NOMINALID",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("ANALYSISID",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("DEBIT",Type.GetType("System.Double"));
				dtblRecurring.Columns.Add("CREDIT",Type.GetType("System.Double"));
				dtblRecurring.Columns.Add("NETAMOUNT",Type.GetType("System.Double"));
				dtblRecurring.Columns.Add("VATAMOUNT",Type.GetType("System.Double"));
				dtblRecurring.Columns.Add("GROSSAMOUNT",Type.GetType("System.Double"));
				dtblRecurring.Columns.Add("NARRATION",Type.GetType("System.String"));
				
				dtblRecurring.Columns.Add("VATID",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("VATREFID",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("VATCODE",Type.GetType("System.String"));
				dtblRecurring.Columns.Add("VATRATE",Type.GetType("System.Double"));
				
				while (dr.Read())
				{
					
					dtblRecurring.Rows.Add(new object[] { 
														    dr["ID"].ToString(), dr["COSTCENTREID"].ToString(), dr["TRANID"].ToString(),
				 										    dr["REFNO"].ToString(), dr["PayType"].ToString(), dr["TRANTYPE"].ToString(),
														    dr["TRANSUBTYPE"].ToString(),
				 										    dr["CLIENTID"].ToString(), dr["JOBID"].ToString(),
														    dr["NOMINALID"].ToString(), dr["ANALYSISID"].ToString(),
														    Convert.ToDouble(dr["DEBIT"].ToString()),Convert.ToDouble(dr["CREDIT"].ToString()),
														    Convert.ToDouble(dr["NETAMOUNT"].ToString()),Convert.ToDouble(dr["VATAMOUNT"].ToString()),Convert.ToDouble(dr["GROSSAMOUNT"].ToString()),
														    dr["NARRATION"].ToString(),
														    dr["VATID"].ToString(),dr["VATREFID"].ToString(),dr["VATCODE"].ToString(),Convert.ToDouble(dr["VATRATE"].ToString())});

				}
				dr.Close();
				objSQlComm.Dispose();
				this.Connection.Close();
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				return (dtblRecurring);
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				this.Connection.Close();
				dr.Close();
				objSQlComm.Dispose();
				return null;
			}
		}
		
		/// <summary>
		/// Copies each template row into JOURNAL as one posted receipt. All lines share a new
		/// TRANID, use the posting date as TRANDATE and DOCDATE, and take the period given and this
		/// object's DocNo. Gross is recomputed as net plus VAT, and the CONV columns are the row's
		/// amounts times a currency factor, rounded to 2 places. Unless the period is 9999,
		/// Control, Analysis and VAT lines also call Functions.UpdateNomAnalBalance.
		/// </summary>
		private void TransferTojournal(SqlCommand objSQlComm, DataTable RecurringData, DateTime JournalTranDate, int JournalPeriodNo)
		{
			string sSQLString;
			string strSubType;
			try
			{
				objSQlComm.Parameters.Clear();
				strSubType="";
				
				sSQLString = "INSERT INTO JOURNAL(COSTCENTREID, TRANDATE, PERIODNO, TRANID, CLIENTID, JOBID, REFNO, PayType, DOCNO, DOCDATE, ";
				sSQLString = sSQLString + "TRANTYPE, TRANSUBTYPE, ";
				sSQLString = sSQLString + "NOMINALID, ANALYSISID, DEBIT, CREDIT, NETAMOUNT, VATAMOUNT, GROSSAMOUNT, HEADERTOTAL, ";
				sSQLString = sSQLString + "NARRATION, VATID, VATREFID, VATCODE, VATRATE, ";
				sSQLString = sSQLString + "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON, CONVDEBIT, CONVCREDIT, CONVNETAMOUNT, CONVGROSSAMOUNT, CONVVATAMOUNT, CONVGROSSAMOUNT1)";
				sSQLString = sSQLString + " VALUES ";
				sSQLString = sSQLString + "(@COSTCENTREID, @TRANDATE, @PERIODNO, @TRANID, @CLIENTID, @JOBID, @REFNO, @PayType, @DOCNO, @DOCDATE, ";
				sSQLString = sSQLString + "@TRANTYPE, @TRANSUBTYPE, ";
				sSQLString = sSQLString + "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NETAMOUNT, @VATAMOUNT, @GROSSAMOUNT, @HEADERTOTAL, ";
				sSQLString = sSQLString + "@NARRATION, @VATID, @VATREFID, @VATCODE, @VATRATE, ";
				sSQLString = sSQLString + "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON, @CONVDEBIT, @CONVCREDIT, @CONVNETAMOUNT, @CONVGROSSAMOUNT, @CONVVATAMOUNT, @CONVGROSSAMOUNT1)";
				// The identity SELECT is part of the text, but ExecuteNonQuery discards it.
				// GetMaxMainID recovers the Master Control ID afterwards.
				sSQLString = sSQLString + "SELECT @@IDENTITY AS AUTOID";
				// Read once, before the loop, so every line of this posting gets the same TRANID,
				// taken as MAX plus one inside the posting transaction.
				int iTranID = GetMainTranID(objSQlComm, "Receipt");
				foreach (DataRow dr in RecurringData.Rows)
				{
					// Kept for choosing the balance call after the insert.
					strSubType=dr["TRANSUBTYPE"].ToString();
					objSQlComm.Parameters.Clear();
					objSQlComm.CommandText = sSQLString;
					objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE",SqlDbType.DateTime));
					objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
					objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
					objSQlComm.Parameters.Add(new SqlParameter("@DOCNO",SqlDbType.VarChar));
					objSQlComm.Parameters.Add(new SqlParameter("@DOCDATE",SqlDbType.DateTime));
					objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
					objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
					objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
					objSQlComm.Parameters.Add(new SqlParameter("@VATID",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@VATREFID",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@VATCODE",SqlDbType.VarChar));
					objSQlComm.Parameters.Add(new SqlParameter("@VATRATE",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
					objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
					objSQlComm.Parameters.Add(new SqlParameter("@CONVDEBIT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@CONVCREDIT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@CONVNETAMOUNT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@CONVVATAMOUNT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT",SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT1",SqlDbType.Decimal));
					
					if(Convert.ToInt32(dr["CLIENTID"].ToString()) != 0)
					{
						if(dr["TRANSUBTYPE"].ToString() == "Master Control")
						{
							objSQlComm.Parameters["@COSTCENTREID"].Value=0;
						}
						else
						{
							objSQlComm.Parameters["@COSTCENTREID"].Value=this.intCostCentreID;
						}
					}
					else
					{
						objSQlComm.Parameters["@COSTCENTREID"].Value=Convert.ToInt32(dr["COSTCENTREID"].ToString());
					}

					// The COSTCENTREID sent is the template row's own value.
					objSQlComm.Parameters["@COSTCENTREID"].Value=Convert.ToInt32(dr["COSTCENTREID"].ToString());
					objSQlComm.Parameters["@TRANDATE"].Value=JournalTranDate;
					objSQlComm.Parameters["@PERIODNO"].Value=JournalPeriodNo;
					objSQlComm.Parameters["@TRANID"].Value=iTranID;
					objSQlComm.Parameters["@CLIENTID"].Value=Convert.ToInt32(dr["CLIENTID"].ToString());
					objSQlComm.Parameters["@JOBID"].Value=Convert.ToInt32(dr["JOBID"].ToString());
					objSQlComm.Parameters["@REFNO"].Value=dr["REFNO"].ToString();
					objSQlComm.Parameters["@PayType"].Value=dr["PayType"].ToString();

					// DOCNO comes from this object, not from the template row, so DocNo must be
					// set before posting.
					objSQlComm.Parameters["@DOCNO"].Value=strDocNo;
					// DOCDATE is the posting date, not a stored document date.
					objSQlComm.Parameters["@DOCDATE"].Value=JournalTranDate;
					objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
					objSQlComm.Parameters["@TRANSUBTYPE"].Value=dr["TRANSUBTYPE"].ToString();
					objSQlComm.Parameters["@NOMINALID"].Value=Convert.ToInt32(dr["NOMINALID"].ToString());
					objSQlComm.Parameters["@ANALYSISID"].Value=Convert.ToInt32(dr["ANALYSISID"].ToString());
					objSQlComm.Parameters["@DEBIT"].Value=Convert.ToDouble(dr["DEBIT"].ToString());
					objSQlComm.Parameters["@CREDIT"].Value=Convert.ToDouble(dr["CREDIT"].ToString());
					objSQlComm.Parameters["@NETAMOUNT"].Value=Convert.ToDouble(dr["NETAMOUNT"].ToString());
					objSQlComm.Parameters["@VATAMOUNT"].Value=Convert.ToDouble(dr["VATAMOUNT"].ToString());
					// GROSSAMOUNT is rebuilt from net plus VAT rather than copied: a split VAT
					// line with net 100 and VAT 20 posts 120.
					objSQlComm.Parameters["@GROSSAMOUNT"].Value=Convert.ToDouble(dr["NETAMOUNT"].ToString()) + Convert.ToDouble(dr["VATAMOUNT"].ToString());
					// A row gross of 120 with BankCurrencyFactor 1.1 gives a HEADERTOTAL of 132.
					// The same value is assigned again further down.
					objSQlComm.Parameters["@HEADERTOTAL"].Value= Round(Convert.ToDouble(dr["GROSSAMOUNT"].ToString()) * this.dblBCurrencyFactor,2);
					objSQlComm.Parameters["@NARRATION"].Value=dr["NARRATION"].ToString();
					int intVATID=0;
					if(dr["VATID"].ToString() != "")
						intVATID=Convert.ToInt32(dr["VATID"]);
					objSQlComm.Parameters["@VATID"].Value=intVATID;
					int intVATRefID=0;
					if(dr["VATREFID"].ToString() != "")
						intVATRefID=Convert.ToInt32(dr["VATREFID"]);
					objSQlComm.Parameters["@VATREFID"].Value=intVATRefID;
					objSQlComm.Parameters["@VATCODE"].Value=dr["VATCODE"].ToString();
					double dbl=0;
					if(dr["VATRATE"].ToString() != "")
						dbl=Convert.ToDouble(dr["VATRATE"]);
					objSQlComm.Parameters["@VATRATE"].Value=dbl;
					objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
					objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
					objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
					objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
					objSQlComm.Parameters["@CONVDEBIT"].Value=Round(Convert.ToDouble(dr["DEBIT"].ToString()) * this.dblBCurrencyFactor,2);
					objSQlComm.Parameters["@CONVCREDIT"].Value=Round(Convert.ToDouble(dr["CREDIT"].ToString()) * this.dblBCurrencyFactor,2);
					objSQlComm.Parameters["@CONVNETAMOUNT"].Value=Round(Convert.ToDouble(dr["NETAMOUNT"].ToString()) * this.dblBCurrencyFactor,2);
					objSQlComm.Parameters["@CONVVATAMOUNT"].Value=Round(Convert.ToDouble(dr["VATAMOUNT"].ToString()) * this.dblBCurrencyFactor,2);
					objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value=Round(Convert.ToDouble(dr["GROSSAMOUNT"].ToString()) * this.dblBCurrencyFactor,2);
					// Only CONVGROSSAMOUNT1 uses CurrencyFactor: gross 120 with factor 0.9 gives
					// 108.
					objSQlComm.Parameters["@CONVGROSSAMOUNT1"].Value=Round(Convert.ToDouble(dr["GROSSAMOUNT"].ToString()) * this.dblCurrencyFactor,2);
					objSQlComm.Parameters["@HEADERTOTAL"].Value=Round(Convert.ToDouble(dr["GROSSAMOUNT"].ToString()) * this.dblBCurrencyFactor,2);
					// An insert failure is recorded in ErrorMsg and passed to the caller, which
					// rolls the posting back.
					try
					{
						objSQlComm.ExecuteNonQuery();
					}
					catch(SqlException err)
					{
						strErrMsg=err.Message;
						throw;
					}
					// Period 9999 posts the lines without any balance call. Master Control lines
					// never reach a balance call.
					if(JournalPeriodNo != 9999)
					{
						if(strSubType == "Control")
						{
							// Control lines pass their DEBIT as the last argument with 0 third.
							// Analysis and VAT lines pass their CREDIT third with 0 last.
							Functions.UpdateNomAnalBalance(objSQlComm, Convert.ToInt32(dr["NOMINALID"].ToString()), 0, Convert.ToDouble(dr["DEBIT"].ToString()));
						}
						else if(strSubType == "Analysis")
						{
							Functions.UpdateNomAnalBalance(objSQlComm, Convert.ToInt32(dr["NOMINALID"].ToString()), Convert.ToDouble(dr["CREDIT"].ToString()), 0);
						}
						else if(strSubType == "VAT")
						{
							Functions.UpdateNomAnalBalance(objSQlComm, Convert.ToInt32(dr["NOMINALID"].ToString()), Convert.ToDouble(dr["CREDIT"].ToString()), 0);
						}
					}
				}
			}
			catch(SqlException err)
			{
				// Sets the message for SqlExceptions raised outside the inner insert try, then
				// rethrows so InsertIntoMainJournalTable rolls back.
				strErrMsg=err.Message;
				throw;
			}
			
		}

		/// <summary>
		/// Marks one posting on the Master Control row of the TRANID. LASTENTRY becomes the posting
		/// date, and ENTRIESPOSTED rises by 1 in SQL rather than from this object's copy. A NULL
		/// ENTRIESPOSTED stays NULL, since NULL plus 1 is NULL in SQL. Errors are recorded without
		/// rollback.
		/// </summary>
		private bool UpdateLastEntry(SqlCommand objSQlComm, int intRecTran, DateTime dtRecTranDate, int intRecNo)
		{
			objSQlComm.Parameters.Clear();
			try
			{	
				string strSQLComm;
				strSQLComm = "UPDATE RECURRINGJOURNAL SET LASTENTRY = @LASTENTRY, ENTRIESPOSTED = ENTRIESPOSTED + @ENTRIESPOSTED ";
				strSQLComm = strSQLComm + "WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE = 'Master Control'";
				objSQlComm.CommandText=strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@LASTENTRY",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@ENTRIESPOSTED",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters["@LASTENTRY"].Value=dtRecTranDate;
				objSQlComm.Parameters["@ENTRIESPOSTED"].Value=1;
				objSQlComm.Parameters["@TRANID"].Value=intRecTran;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				return false;
			}
		}

		/// <summary>
		/// Saves the template in one transaction on Connection, reopened with ConnString. A client
		/// receipt gets Master Control, one Analysis and one Control line. A receipt without a
		/// client gets Master Control, VAT and Analysis lines per split row, and Control lines per
		/// cost centre or one in total, following CostCentreSplit. Returns true after Commit and
		/// false after a handled failure, with ErrorMsg set.
		/// </summary>
		public bool InsertData()
		{
			SqlCommand objSQlComm=new SqlCommand();
			objSQLTran=null;
			SqlConnection objSQLConn=this.Connection;
			// The connection is closed first so ConnString can be applied to it.
			if(objSQLConn.State == ConnectionState.Open)
				objSQLConn.Close();
			objSQLConn.ConnectionString=strConnString;
			objSQLConn.Open();
			objSQLTran=objSQLConn.BeginTransaction();

			// SqlClient rejects a command on a connection with a pending local transaction unless
			// the command's Transaction is set, so both are bound here once for all steps.
			objSQlComm.Connection=objSQLConn;
			objSQlComm.Transaction=objSQLTran;
	
			try
			{
				// A non-zero ClientID selects the single-line client path; 0 selects the
				// split-grid path.
				if(intClientID != 0)
				{
					// Only "Add" inserts a new Master Control row. Any other Mode updates the
					// existing row by TRANID.
					if(strMode == "Add")
					{
						if(!InsertMasterControlReceipt(objSQlComm))
							throw new InvalidOperationException();
					}
					else
					{
						if(!UpdateMasterControlReceipt(objSQlComm))
							throw new InvalidOperationException();
					}
					// Old lines are removed before the rewrite. Neither this delete's result nor
					// InsertControlReceipt's result below is checked.
					DeleteAnalysisRecords(objSQlComm);
					if(!InsertAnalysisReceipt(objSQlComm))
						throw new InvalidOperationException();
					InsertControlReceipt(objSQlComm);
				}
				else
				{
					if(strMode == "Add")
					{
						if(!InsertSplitMasterControl(objSQlComm))
							throw new InvalidOperationException();
					}
					else
					{
						if(!UpdateMasterControlSplit(objSQlComm))
							throw new InvalidOperationException();
					}
					DeleteAnalysisRecords(objSQlComm);
					// Must follow the master insert, which in Add mode sets intID to the row this
					// update targets.
					UpdateControlAnalysisID(objSQlComm);
					AdjustSplitGridRecords(objSQlComm);
					// A line insert that failed there has rolled the transaction back.
					if(objSQLTran.Connection == null)
						throw new InvalidOperationException();
					// True writes one summed Control line per cost centre from the grid. False
					// writes one Control line with the header amounts.
					if(CostCentreSplit)
						InsertCostCentreSplitControl(objSQlComm);
					else
						InsertSplitControl(objSQlComm);
				}	
				// Commit on a transaction that a step already rolled back throws
				// InvalidOperationException, which the first catch handles.
				objSQLTran.Commit();
				objSQLTran.Dispose();
				objSQlComm.Dispose();
				objSQLConn.Close();
				objSQLConn.Dispose();
				return true;
			}
			catch(InvalidOperationException)
			{
				// A step failed and rolled SQLTran back already, leaving its message in ErrorMsg.
				objSQLTran.Dispose();
				objSQlComm.Dispose();
				objSQLConn.Close();
				objSQLConn.Dispose();
				return false;
			}
			catch(SqlException err)
			{
				// Covers SqlExceptions that escape the steps, such as one from Commit. The
				// transaction is still live there, so it is rolled back.
				strErrMsg=err.Message;
				objSQLTran.Rollback();
				objSQLTran.Dispose();
				objSQlComm.Dispose();
				objSQLConn.Close();
				objSQLConn.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Returns one more than the highest TRANID in JOURNAL for the given type. A highest value
		/// of 41 gives 42, and a type with no rows gives 1.
		/// </summary>
		public int GetMainTranID(SqlCommand objSQlComm, string TranType)
		{
			objSQlComm.Parameters.Clear();
			int intReceipt=0;
			string sSQLString;
			sSQLString = "SELECT MAX(TRANID) AS MAXID FROM JOURNAL WHERE ";
			sSQLString = sSQLString + "TRANTYPE = @TRANTYPE";
			try
			{
				SqlDataReader dr=null;
				objSQlComm.CommandText=sSQLString;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters["@TRANTYPE"].Value=TranType;
				dr=objSQlComm.ExecuteReader();
				while (dr.Read())
				{
					if(dr["MAXID"]==System.DBNull.Value)
						intReceipt=0;
					else
						intReceipt=int.Parse(dr["MAXID"].ToString());
				}
				dr.Close();
				// An empty result reads as NULL, stays 0 and becomes 1 here.
				intReceipt++;
				return intReceipt;
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				// A failure returns 0 rather than a next number.
				return 0;
			}
		}

		/// <summary>
		/// Returns the highest JOURNAL ID among Receipt Master Control lines, or 0 when there are
		/// none.
		/// </summary>
		private int GetMaxMainID(SqlCommand objSQlComm)
		{
			int intMaxMainID=0;
			objSQlComm.Parameters.Clear();
			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			string sSQLString;
			sSQLString = "SELECT MAX(ID) AS MAXIMUMID FROM JOURNAL WHERE ";
			sSQLString = sSQLString + "TRANTYPE = 'Receipt' AND TRANSUBTYPE = 'Master Control'";
			try
			{
				objSQlComm.CommandText=sSQLString;
				SqlDataReader dr=null;
				dr=objSQlComm.ExecuteReader();
				while (dr.Read())
				{
					if( dr["MAXIMUMID"].ToString()!="")
						intMaxMainID=Convert.ToInt32(dr["MAXIMUMID"].ToString());
				}
				dr.Close();
				return intMaxMainID;
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				return intMaxMainID;
			}
		}

		/// <summary>
		/// Posts one occurrence of template intRecTranID dated dtRecTranDate in period intPeriodNo,
		/// with all writes in one transaction on TranConnection. The JOURNAL lines come from the
		/// stored template, but the WIP row, allocations and fee helpers use this object's fields,
		/// which must describe the same receipt. intRecNo is passed on to UpdateLastEntry.
		/// </summary>
		public bool InsertIntoMainJournalTable(int intRecTranID, DateTime dtRecTranDate, int intPeriodNo, int intRecNo, bool IsDraftBill)
		{
			SqlCommand objSQlComm=new SqlCommand();
			objSQLTran=null;
			// TranConnection carries this transaction because FetchRecurringRecords below closes
			// and reopens Connection.
			SqlConnection objSQLConn=TranConnection;
			if(objSQLConn.State == ConnectionState.Open)
				objSQLConn.Close();
			objSQLConn.ConnectionString=strConnString;
			objSQLConn.Open();
			objSQLTran=objSQLConn.BeginTransaction();

			objSQlComm.Connection=objSQLConn;
			objSQlComm.Transaction=objSQLTran;
			DataTable dtJournalData = new DataTable();
			
			try
			{
				// Read on Connection, outside this transaction.
				dtJournalData = FetchRecurringRecords(intRecTranID);
				TransferTojournal(objSQlComm, dtJournalData, dtRecTranDate, intPeriodNo);
				// Must follow TransferTojournal, since the Master Control line just inserted in
				// this transaction is taken as the highest such ID.
				intNewMainID=GetMaxMainID(objSQlComm);
				// Its result is not checked, so a failure here does not stop the posting.
				UpdateLastEntry(objSQlComm, intRecTranID, dtRecTranDate, intRecNo);
				if(intClientID != 0)
				{
					// In Edit mode, the Receipt WIP rows for the new JOURNAL ID are deleted before
					// InsertWIP writes one.
					if(strMode=="Edit")
						DeleteWIP(objSQlComm, intNewMainID);
					InsertWIP(objSQlComm, dtRecTranDate, intPeriodNo, intNewMainID, IsDraftBill);
					// Allocation must follow InsertWIP, because the receipt's control update looks
					// up the receipt's WIP cost centre. It must come before
					// UpdateReceiptAllocAmount, which reads the total it builds.
					AdjustAllocationGridRecords(objSQlComm, dtRecTranDate, IsDraftBill);
					UpdateReceiptAllocAmount(objSQlComm, intNewMainID, dblAllocAmount);
					// The gross is passed negated, so a 120 receipt sends -120 to both helpers.
					Functions.UpdateClientFeesBalance(objSQlComm, intClientID, dblGrossAmount * (-1));
					Functions.UpdateJobFeesBalance(objSQlComm, intJobID, dblGrossAmount * (-1));
				}
				objSQLTran.Commit();
				objSQLTran.Dispose();
				objSQlComm.Dispose();
				objSQLConn.Close();
				objSQLConn.Dispose();
				dtJournalData.Dispose();
				dtJournalData.Dispose();
				// Counts in memory only; the stored count was already raised by UpdateLastEntry.
				intEntriesPosted++;
				return true;
			}
			catch(InvalidOperationException)
			{
				// A step failed and rolled SQLTran back already, leaving its message in ErrorMsg.
				objSQLTran.Dispose();
				objSQlComm.Dispose();
				objSQLConn.Close();
				objSQLConn.Dispose();
				return false;
			}
			catch(Exception err)
			{
				strErrMsg=err.Message;
				dtJournalData.Dispose();
				objSQLTran.Rollback();
				objSQLTran.Dispose();
				objSQlComm.Dispose();
				objSQLConn.Close();
				objSQLConn.Dispose();
				dtJournalData.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Deletes every template row of the TRANID, Master Control included. It runs outside any
		/// transaction on Connection, opening it if closed and leaving it open.
		/// </summary>
		public bool DeleteRecurringReceipts(int intRecTranID)
		{
			try
			{
				string sSQLString;
				sSQLString="DELETE FROM RECURRINGJOURNAL WHERE TRANTYPE = 'Receipt'  AND TRANID = @TRANID";
				SqlCommand objSQlComm=new SqlCommand(sSQLString,this.Connection);
				if(this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters["@TRANID"].Value = intRecTranID;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				return false;
			}
		}

		/// <summary>
		/// Writes the receipt's WIP row with net only (VAT 0, gross = net, balance 0). With
		/// AutoAllocate "Yes", or no grid set, it first loads the bill grid into AllocationDataTable.
		/// ALLOCAMOUNT is NetAmount only with AutoAllocate "Yes" and at least one open bill;
		/// otherwise it is 0.
		/// </summary>
		public bool InsertWIP(SqlCommand objSQlComm, DateTime TrDate, int PeriodNo, int JrnlID, bool IsDraftBill)
		{
			// The grid is reloaded with ReceiptID 0, so only open items with YEARFLAG 'C' reach
			// the allocation step that follows.
			if(strAutoAllocate == "Yes" || dblAllocationDataTable == null)
				dblAllocationDataTable=FetchAllocGridData(objSQlComm, intClientID, intJobID, 0, IsDraftBill);
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm="";
				strSQLComm = "INSERT INTO WIP(COSTCENTREID, JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
				strSQLComm = strSQLComm +  "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
				strSQLComm = strSQLComm +  "VATAMOUNT, GROSSAMOUNT, BALANCE,ALLOCAMOUNT,";
				strSQLComm = strSQLComm +  "DISCPERCENT, DISCAMOUNT,";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON, CONVNETAMOUNT, CONVGROSSAMOUNT,CONVGROSSAMOUNT1, CONVVATAMOUNT)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@COSTCENTREID, @JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
				strSQLComm = strSQLComm +  "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
				strSQLComm = strSQLComm +  "@GROSSAMOUNT, @BALANCE, @ALLOCAMOUNT,";
				strSQLComm = strSQLComm +  "@DISCPERCENT, @DISCAMOUNT,";
				strSQLComm = strSQLComm +  "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON, @CONVNETAMOUNT, @CONVGROSSAMOUNT,@CONVGROSSAMOUNT1, @CONVVATAMOUNT)";
				objSQlComm.Parameters.Clear();
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@PARENTCLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@WIPDRID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@WIPCRID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCPERCENT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVNETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVVATAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT1",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				// The header cost centre is used. InsertAnalysisReceipt or InsertSplitControl may
				// already have replaced a 0 with the default on this same object.
				objSQlComm.Parameters["@COSTCENTREID"].Value=intCostCentreID;

				objSQlComm.Parameters["@JOURNALID"].Value=JrnlID;
				objSQlComm.Parameters["@DOCNO"].Value=DocNo;
				objSQlComm.Parameters["@REFNO"].Value=RefNo;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="";
				objSQlComm.Parameters["@TRANDATE"].Value=TrDate;
				objSQlComm.Parameters["@PERIODNO"].Value=PeriodNo;
				objSQlComm.Parameters["@PARENTCLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@WIPDRID"].Value=0;
				objSQlComm.Parameters["@WIPCRID"].Value=0;
				objSQlComm.Parameters["@NETAMOUNT"].Value=dblNetAmount;
				// UpdateReceiptAllocAmount later sets this row's ALLOCAMOUNT to the grid's
				// THISALLOC total, so the value chosen here does not last past the posting.
				if(strAutoAllocate == "Yes")
				{
					objSQlComm.Parameters["@ALLOCAMOUNT"].Value=dblNetAmount;
					if(dblAllocationDataTable == null)
						objSQlComm.Parameters["@ALLOCAMOUNT"].Value=0;
					if(dblAllocationDataTable.Rows.Count == 0)
						objSQlComm.Parameters["@ALLOCAMOUNT"].Value=0;
				}
				else
				{
					objSQlComm.Parameters["@ALLOCAMOUNT"].Value=0;
				}
				objSQlComm.Parameters["@VATAMOUNT"].Value=0;
				objSQlComm.Parameters["@BALANCE"].Value=0;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=dblNetAmount;
				objSQlComm.Parameters["@DISCPERCENT"].Value=0;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=0;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=UserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;

				// NetAmount 250 with BankCurrencyFactor 1.2 and CurrencyFactor 0.8 gives
				// CONVNETAMOUNT and CONVGROSSAMOUNT 300 and CONVGROSSAMOUNT1 200.
				objSQlComm.Parameters["@CONVNETAMOUNT"].Value=Round(dblNetAmount * dblBCurrencyFactor,2);
				objSQlComm.Parameters["@CONVVATAMOUNT"].Value=0;
				objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value=Round(dblNetAmount * dblBCurrencyFactor,2);
				objSQlComm.Parameters["@CONVGROSSAMOUNT1"].Value=Round(dblNetAmount * dblCurrencyFactor,2);

				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Rounds to intDigit places by scaling by 10^intDigit, adding 0.5 and flooring, then
		/// restoring the sign and the scale. Halves go upward: a scaled 250.5 becomes 251 but
		/// -250.5 becomes -250, so two digits give 2.51 and -2.50.
		/// </summary>
		public static double Round(double dblVal, int intDigit)
        {
            // The scaled value passes through a string and back, using the current culture both
            // ways. This keeps only the digits ToString prints and drops binary residue beyond
            // them.
            double tempdbl=Convert.ToDouble(Convert.ToString(dblVal*Math.Pow(10, intDigit)));
            // Sign comes from the scaled value itself, so a result between -0.5 and 0 ends as 0.
            tempdbl = Math.Sign(tempdbl) * Math.Abs(Math.Floor(tempdbl + 0.5));
            return (tempdbl / Math.Pow(10, intDigit));
		}
		/// <summary>
		/// Writes one Control line per cost centre found in the split grid, summing GROSS and
		/// VATAmt over rows whose GROSS is above zero. Each line debits its summed gross, with net
		/// equal to gross minus VAT, and carries the header BalanceAmount. Lines come out in
		/// COSTCENTREID order, and cost centre 0 is written as DefaultCostID.
		/// </summary>
		private bool InsertCostCentreSplitControl(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "INSERT INTO RECURRINGJOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strSQLComm = strSQLComm +  "TRANTYPE, TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
				strSQLComm = strSQLComm +  "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE, ";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strSQLComm = strSQLComm +  "@TRANTYPE, @TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
				strSQLComm = strSQLComm +  "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE, ";
				strSQLComm = strSQLComm +  "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));

				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Control";
				objSQlComm.Parameters["@NOMINALID"].Value=intNominalID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intAnalysisID;
				objSQlComm.Parameters["@CREDIT"].Value=0;
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@BALANCE"].Value=dblBalanceAmount;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;

				DataTable dtbl = new DataTable();
				dtbl.Columns.Add("COSTID",Type.GetType("System.Int32"));
				dtbl.Columns.Add("GROSS",Type.GetType("System.Double"));
				dtbl.Columns.Add("VAT",Type.GetType("System.Double"));
				
				int intIndex=0;
				// Rows (cost centre 3, gross 60, VAT 10), (3, 40, 5) and (0, 20, 0) give two
				// lines: the default cost centre with debit 20 and net 20, and cost centre 3 with
				// debit 100 and net 85.
				foreach (DataRow dr in dblSplitDataTable.Select("", "COSTCENTREID ASC"))
				{
					double SplitGrossAmt=0;
					double SplitVATAmt=0;
					
					int SplitCostCentreID=0;
					if(dr["GROSS"].ToString()!="")
						SplitGrossAmt=Convert.ToDouble(dr["GROSS"]);
					if(dr["VATAmt"].ToString()!="")
						SplitVATAmt=Convert.ToDouble(dr["VATAmt"]);
					
					if(dr["COSTCENTREID"].ToString()!="")
						SplitCostCentreID=Convert.ToInt32(dr["COSTCENTREID"]);
					// Zero, blank and negative gross rows add nothing to the totals.
					if(SplitGrossAmt > 0)
					{
						intIndex=GetDataIndex(dtbl,SplitCostCentreID);
						if(intIndex < 0)
							dtbl.Rows.Add(new object[]{SplitCostCentreID, SplitGrossAmt, SplitVATAmt});
						else
						{	
							dtbl.Rows[intIndex]["GROSS"]=Convert.ToDouble(dtbl.Rows[intIndex]["GROSS"].ToString()) + SplitGrossAmt;
							dtbl.Rows[intIndex]["VAT"]=Convert.ToDouble(dtbl.Rows[intIndex]["VAT"].ToString()) + SplitVATAmt;
						}
					}
				}
				// Parameters set above the loop stay in place, and only the cost centre and
				// amounts change between executions.
				foreach (DataRow dr in dtbl.Rows)
				{
					if(Convert.ToInt32(dr["COSTID"].ToString()) == 0)
					{
						objSQlComm.Parameters["@COSTCENTREID"].Value=intDefaultCostID;
					}
					else
					{
						objSQlComm.Parameters["@COSTCENTREID"].Value=Convert.ToInt32(dr["COSTID"].ToString());
					}

					objSQlComm.Parameters["@DEBIT"].Value=Convert.ToDouble(dr["GROSS"].ToString());
					objSQlComm.Parameters["@NETAMOUNT"].Value=Convert.ToDouble(dr["GROSS"].ToString()) - Convert.ToDouble(dr["VAT"].ToString());
					objSQlComm.Parameters["@VATAMOUNT"].Value=Convert.ToDouble(dr["VAT"].ToString());
					objSQlComm.Parameters["@GROSSAMOUNT"].Value=Convert.ToDouble(dr["GROSS"].ToString());
					
					objSQlComm.ExecuteNonQuery();
				}
				dtbl.Dispose();

				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Single Control line for a split receipt when CostCentreSplit is off, carrying the header
		/// gross, net, VAT and balance.
		/// </summary>
		private bool InsertSplitControl(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				string strSQLComm;
				strSQLComm = "INSERT INTO RECURRINGJOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strSQLComm = strSQLComm +  "TRANTYPE, TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
				strSQLComm = strSQLComm +  "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE, ";
				strSQLComm = strSQLComm +  "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm +  " VALUES ";
				strSQLComm = strSQLComm +  "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strSQLComm = strSQLComm +  "@TRANTYPE, @TRANSUBTYPE, ";
				strSQLComm = strSQLComm +  "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
				strSQLComm = strSQLComm +  "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE, ";
				strSQLComm = strSQLComm +  "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				// Writes the default back into the field, as InsertAnalysisReceipt does.
				if(intCostCentreID == 0)
					intCostCentreID=intDefaultCostID;
				objSQlComm.Parameters["@COSTCENTREID"].Value=intCostCentreID;
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Control";
				objSQlComm.Parameters["@NOMINALID"].Value=intNominalID;
				objSQlComm.Parameters["@ANALYSISID"].Value=intAnalysisID;
				objSQlComm.Parameters["@DEBIT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@CREDIT"].Value=0;
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@NETAMOUNT"].Value=dblNetAmount;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=dblGrossAmount;
				objSQlComm.Parameters["@VATAMOUNT"].Value=dblVATAmount;
				objSQlComm.Parameters["@BALANCE"].Value=dblBalanceAmount;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Returns the position of the first row whose COSTID equals CostID, or -1 when there is
		/// none or the table is null.
		/// </summary>
		private int GetDataIndex(DataTable dbtbl, int CostID)
		{
			int intIndex=-1;
			int idx=0;
			if(dbtbl == null)
				return intIndex;
			foreach (DataRow dr in dbtbl.Rows)
			{
				if(Convert.ToInt32(dr["COSTID"].ToString()) == CostID)
					return idx;
				idx++;
			}
			return intIndex;
		}
		/// <summary>
		/// Removes the Receipt WIP rows of JrnlID, but only in Edit mode. In any other mode nothing
		/// runs and true is returned.
		/// </summary>
		public bool DeleteWIP(SqlCommand objSQlComm, int JrnlID)
		{
			try
			{
				string strSQLComm="";
				if(strMode == "Edit")
				{	
					strSQLComm = "DELETE FROM WIP WHERE TRANTYPE='Receipt' AND JOURNALID = @JOURNALID ";
					objSQlComm.Parameters.Clear();
					objSQlComm.CommandText=strSQLComm;
					objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID",SqlDbType.Int));
					objSQlComm.Parameters["@JOURNALID"].Value=JrnlID;

					objSQlComm.ExecuteNonQuery();
				}
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Calls UserLock.Insertlock on Connection with lock code "RE", this user and intID as the
		/// record number. On a false result the lock's message is followed by "this Recurring
		/// Receipt" and false is returned. Exceptions also return false.
		/// </summary>
		public bool SetLock()
		{
			try
			{
				bool boolPassed;
				UserLock lkUC =new UserLock();
				lkUC.Connection=this.Connection ;
				lkUC.UserID=intUserID ;
				lkUC.LockCode="RE";
				lkUC.LockUNO=intID;
				boolPassed=lkUC.Insertlock();
				if(!boolPassed)
				{
					ErrorMsg=lkUC.ErrorMsg + "this Recurring Receipt";
				}
				return boolPassed;
			}
			catch(Exception err)
			{
				ErrorMsg=err.ToString();
				return false;
			}
		}

		/// <summary>
		/// Calls UserLock.Releaselock with the same code, user and intID as SetLock, so intID must
		/// not change between the two calls.
		/// </summary>
		public bool ReleaseLock()
		{
			try
			{
				bool boolPassed;
				UserLock lkUC =new UserLock();
				lkUC.Connection=this.Connection ;
				lkUC.UserID=intUserID ;
				lkUC.LockCode="RE";
				lkUC.LockUNO=intID;
				boolPassed=lkUC.Releaselock();
				return boolPassed;
			}
			catch(Exception err)
			{
				ErrorMsg=err.ToString();
				return false;
			}
		}
		/// <summary>
		/// Returns the TRANID of a JOURNAL row by ID. A missing row, a NULL TRANID or a failed
		/// query gives 0.
		/// </summary>
		public int GetMasterTranID(SqlCommand objSQlComm,int MasterControlID)
		{
			objSQlComm.Parameters.Clear();
			int iID=0;
			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			string sSQLString;
			sSQLString = "SELECT  TRANID FROM JOURNAL WHERE ID=@ID ";
			objSQlComm.CommandText=sSQLString;
			objSQlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
			objSQlComm.Parameters["@ID"].Value=MasterControlID;
			try
			{
				SqlDataReader dr=null;
				dr=objSQlComm.ExecuteReader();
				while (dr.Read())
				{
					if(dr["TRANID"].ToString()=="")
					{
						iID=0;
					}
					else
					{
						iID=Convert.ToInt32(dr["TRANID"].ToString());
					}
				}
				dr.Close();
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				return iID;
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				return iID;
			}
		}
	
		/// <summary>
		/// Returns COSTCENTREID of the WIP row for a journal ID, client, job and TRANTYPE. With
		/// several matches the last row read wins, and no match, NULL or a failure gives 0.
		/// </summary>
		public int GetWIPCostCentre(SqlCommand objSQlComm,int JID, int Client, int Job, string AdjType) 
		{
			objSQlComm.Parameters.Clear();
			int iID=0;
			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			string sSQLString;
			sSQLString = "SELECT  COSTCENTREID FROM WIP WHERE JOURNALID=@JOURNALID AND CLIENTID = @CLIENTID ";
			sSQLString += "AND JOBID = @JOBID AND TRANTYPE = @TRANTYPE ";
			// The subtype condition is added here to the text and below as a parameter, for the
			// same two types. Both checks must stay in step.
			if(AdjType=="Sales Credit Note" || AdjType=="Bill")
				sSQLString +=" AND TRANSUBTYPE = @TRANSUBTYPE";
			objSQlComm.CommandText=sSQLString;
			objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID",SqlDbType.Int));
			objSQlComm.Parameters["@JOURNALID"].Value=JID;
			objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
			objSQlComm.Parameters["@CLIENTID"].Value=Client;
			objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
			objSQlComm.Parameters["@JOBID"].Value=Job;
			objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
			objSQlComm.Parameters["@TRANTYPE"].Value=AdjType;
			if(AdjType=="Sales Credit Note" || AdjType=="Bill")
			{
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Bills Raised";
			}
			try
			{
				SqlDataReader dr=null;
				dr=objSQlComm.ExecuteReader();
				while (dr.Read())
				{
					if(dr["COSTCENTREID"].ToString()=="")
					{
						iID=0;
					}
					else
					{
						iID=Convert.ToInt32(dr["COSTCENTREID"].ToString());
					}
				}
				dr.Close();
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				return iID;
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				return iID;
			}
		}

		/// <summary>
		/// Adds allocation and discount deltas to the JOURNAL Control line matched by TRANID, cost
		/// centre and TRANTYPE. If no line matches, nothing changes and true is returned. Failures
		/// are recorded without rollback.
		/// </summary>
		private bool UpdateInvoiceControl(SqlCommand objSQlComm,int TranID,int CostID,double dblAllocAmt, 
			double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, string AdjType)
		{
			objSQlComm.Parameters.Clear();
			try
			{	
				string strSQLComm;
				strSQLComm = "UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, ";
				strSQLComm = strSQLComm + " DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT ";
				strSQLComm = strSQLComm + "WHERE TRANID = @TRANID AND COSTCENTREID = @COSTCENTREID ";
				strSQLComm = strSQLComm + "AND TRANTYPE = @TRANTYPE AND TRANSUBTYPE = 'Control'";
				objSQlComm.CommandText=strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value=dblAllocAmt-dblPrevAllocAmt;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=dbldisc-dblPrevDisc;
				objSQlComm.Parameters["@TRANID"].Value=TranID;
				objSQlComm.Parameters["@COSTCENTREID"].Value=CostID;
				objSQlComm.Parameters["@TRANTYPE"].Value=AdjType;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
				objSQlComm.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Reads LASTLODGEMENTNO from TOKEN, using the last row read if there are several. A blank
		/// value or a failure gives 0.
		/// </summary>
		private int GetLastLodgementToken(SqlCommand objSQlComm)
		{
			int iMax=0;
			objSQlComm.Parameters.Clear();
			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			string sSQLString;
			sSQLString = "SELECT LASTLODGEMENTNO FROM TOKEN";
			try
			{
				objSQlComm.CommandText=sSQLString;
				SqlDataReader dr=null;
				dr=objSQlComm.ExecuteReader();
				while (dr.Read())
				{
					if(dr["LASTLODGEMENTNO"].ToString()=="")
					{
						iMax=0;
					}
					else
					{
						iMax=Convert.ToInt32(dr["LASTLODGEMENTNO"].ToString());
					}
				}
				dr.Close();
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				return iMax;
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				return 0;
			}
		}
		/// <summary>
		/// Sets LASTLODGEMENTNO on every TOKEN row. Errors are only recorded, so callers cannot
		/// tell that the write failed.
		/// </summary>
		private void UpdateToken(SqlCommand objSQlComm, int TokenValue)
		{
			objSQlComm.Parameters.Clear();
			try
			{	
				string strSQLComm;
				strSQLComm = "UPDATE TOKEN SET LASTLODGEMENTNO = @LASTLODGEMENTNO";
				objSQlComm.CommandText=strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@LASTLODGEMENTNO",SqlDbType.Int));
				objSQlComm.Parameters["@LASTLODGEMENTNO"].Value=TokenValue;
				objSQlComm.ExecuteNonQuery();
			}
			catch(SqlException err)
			{
				ErrorMsg=err.ToString();
			}
		}
		/// <summary>
		/// True when any Receipt JOURNAL row with YEARFLAG 'C' already carries the document number.
		/// A failed query reads as false.
		/// </summary>
		private bool LodgementExists(SqlCommand objSQlComm, string strLodgDoc)
		{
			bool boolExists=false;
			objSQlComm.Parameters.Clear();
			System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
			string sSQLString;
			sSQLString = "SELECT ID FROM JOURNAL WHERE DOCNO = @DOCNO AND TRANTYPE = 'Receipt' AND YEARFLAG = 'C' ";
			try
			{
				objSQlComm.CommandText=sSQLString;
				objSQlComm.Parameters.Add(new SqlParameter("@DOCNO",SqlDbType.VarChar));
				objSQlComm.Parameters["@DOCNO"].Value=strLodgDoc;
				SqlDataReader dr=null;
				dr=objSQlComm.ExecuteReader();
				while (dr.Read())
				{
					boolExists=true;
				}
				dr.Close();
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				return boolExists;
			}
			catch(SqlException err)
			{
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				strErrMsg=err.Message;
				return false;
			}
		}
		/// <summary>
		/// Issues the next lodgement document number, LodgPrefix followed by a counter, and stores
		/// the counter in TOKEN inside a named transaction on Connection. The counter is
		/// intLodgStart when the stored token is below it, and token plus one otherwise. With
		/// prefix "L" and start 100, a token of 57 gives "L100" and a token of 150 gives "L151".
		/// Returns an empty string on a SqlException.
		/// </summary>
		public string GetNextLodgementNumber(string LodgPrefix, int intLodgStart)
		{
			SqlTransaction myTrans=null;
			SqlCommand objSQlComm=new SqlCommand();
			try
			{
				// Closed and reopened so that ConnString applies; closing also ends any
				// transaction still pending on Connection.
				sqlConn.Close();
				sqlConn.ConnectionString=strConnString;
				sqlConn.Open();
				myTrans=sqlConn.BeginTransaction("SampleTransaction");
				objSQlComm.Connection=sqlConn;
				objSQlComm.Transaction=myTrans;
				int intMax=0;
				string strVal="";
				intMax=GetLastLodgementToken(objSQlComm);
				if(intMax < intLodgStart)
					intMax= intLodgStart; 
				else
					intMax=intMax+1;
				strVal= LodgPrefix +  intMax.ToString();
				// While the candidate is already used, the candidate is rebuilt from the stored
				// token, the token is advanced by one and saved, and the check repeats.
				while (LodgementExists(objSQlComm, strVal))
				{
					intMax=GetLastLodgementToken(objSQlComm);
					strVal= LodgPrefix +  intMax.ToString();
					intMax=intMax+1;
					UpdateToken(objSQlComm, intMax);
				}
				// The final counter is saved before commit, so the next call starts after it.
				UpdateToken(objSQlComm, intMax);
				myTrans.Commit();
				return strVal;
			}
			catch(SqlException err)
			{
				strErrMsg=err.Message;
				// The name given to Rollback matches the one passed to BeginTransaction.
				myTrans.Rollback("SampleTransaction");
				SaveTran.Dispose();
				objSQlComm.Dispose();
				sqlConn.Close();
				return "";
			}
		}
	}
}

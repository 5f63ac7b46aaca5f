/*
 * Holds one fees journal posting in memory and writes it to the JOURNAL table through ADO.NET
 * commands that share one connection and one transaction. Callers fill the public properties and
 * call BeginTransaction to open Connection and start SQLTran. DeleteBill and UpdateBill then run
 * inside that transaction, and EndTransaction commits. DeleteBill removes the Analysis, VAT and
 * Control rows for TranID, while UpdateBill rewrites the Master Control row, so together they
 * clear and refresh one transaction's lines. FromPosting chooses 'Currency Adjustment' or 'Fees
 * Journal' rows, and FeesMode chooses the debit or credit side.
 */
namespace VelroZo
{
	public partial class FeesJournal
	{
		private System.Int32 intID = 0;
		/// <summary>
		/// Key that DeleteBill and UpdateBill both match against the TRANID column, so every row
		/// either method touches carries this value.
		/// </summary>
		private System.Int32 intTranID;
		private string strMode;
		private string strDocNo;
		private string strRefNo;
		private System.DateTime dtTranDate;
		private System.Int32 intPeriodNo;
		private string strPeriodDesc;
		private string strTranType;
		private string strTranSubType;
		private System.Int32 intClientID = 0;
		private System.Int32 intJobID = 0;
		private System.Int32 intNominalID = 0;
		private System.Int32 intAnalysisID = 0;
		private System.Double dblDebit;
		private System.Double dblCredit;
		/// <summary>
		/// UpdateBill never reads dblGrossAmount; it recomputes gross as NetAmount plus VATAmount,
		/// so these net and VAT fields are what drive the stored totals.
		/// </summary>
		private System.Double dblNetAmount;
		private System.Double dblVATAmount;
		private System.Double dblGrossAmount;
		/// <summary>
		/// Written straight to ALLOCAMOUNT by UpdateBill. InitializeData does not reset it, so an
		/// instance that is reused keeps the earlier value unless the caller sets it again.
		/// </summary>
		private double dblAllocAmount;
		/// <summary>
		/// Both start at zero, and in this class only their setters change them.
		/// </summary>
		private double dblPrevAllocAmount = 0;
		private double dblPrevDiscAmount = 0;
		private double dblBalance;
		private System.Int32 intVATID;
		private System.Int32 intVATRefID;
		private System.Int32 intCostCentreID;
		private string strVATCode;		
		private double dblVATRate;
		private System.Double dblDiscAmount;		
		private string strReconciled;
		private System.DateTime dtReconcileDate;
		private string strNarration;
        private string strSplitNarration;
		private string strProcessFlag;
		private System.Int32 intCreatedBy;
		private System.DateTime dtCreatedOn;
		private System.Int32 intLastChangedBy;
		private System.DateTime dtLastChangedOn;
		private System.Boolean boolHideVAT;

		private string strPurpose;

		private string strAddEditMode;
		private string strFeesMode;
		private bool boolIsSplitted;
        private int intSalesControlID;
        private int intVATControlID;

		private string strErrMsg;

		/// <summary>
		/// Used by BeginTransaction and by both write methods. The caller must assign it before
		/// BeginTransaction, which reads its State straight away.
		/// </summary>
		private System.Data.SqlClient.SqlConnection sqlConn;

		/// <summary>
		/// Created by BeginTransaction. Every command is enlisted in it, and a SqlException in
		/// either write method rolls it back.
		/// </summary>
		private System.Data.SqlClient.SqlTransaction objSQLTran;

		private System.Data.SqlClient.SqlConnection sqlDelConn;

		private int intUserID;

		private bool boolCostCentreSplit = false;
		private System.Data.DataTable dblAllocationDataTable;
		private System.Data.DataTable dblSplitDataTable;
		private System.Data.DataTable dblJobDataTable;
		private System.Data.DataTable dblCostCentreJobDataTable;
		private System.Data.DataTable dblCostCentreAllocationDataTable;

		public System.Data.DataTable tblCostCentreControl;
				
		System.Data.DataTable dblHeaderTable;
		System.Data.DataTable JournalAllocDataTable;

		private string strYearFlag;
		private double dblConversionRate;

		private int intSuspenCentreID;
		private double dblCurrencyFactor = 0;

		private string strUseCostCentre;
		private System.Double dblConvDebit;
		private System.Double dblConvCredit;
		private System.Double dblConvNetAmount;
		private System.Double dblConvVATAmount;
		private System.Double dblConvGrossAmount;
		private System.Double dblConvGrossAmount1;

		/// <summary>
		/// Starts empty, but the constructor runs InitializeData, which sets it to "No", so a new
		/// instance reports "No".
		/// </summary>
		private string strInterestCalc = "";
		private string strInvType = "";
		private string strInvSubType = "";
		private string strBillType = "";
		private string strFromPosting;
		private string strEnhancedLinkedClientFunction;
        private string strDraftBilling;

        /// <summary>
        /// Runs InitializeData, so a new instance starts with zero ids and amounts, empty texts and
        /// InterestCalc set to "No".
        /// </summary>
        public FeesJournal()
		{
			InitializeData();
		}

		public int ID
		{
			get
			{
				return intID;
			}
			set
			{
				intID = value;
			}
		}

		public int TranID
		{
			get
			{
				return intTranID;
			}
			set
			{
				intTranID = value;
			}
		}
		public string Mode
		{
			get
			{
				return strMode;
			}
			set
			{
				strMode = value;
			}
		}

		public string DocNo
		{
			get
			{
				return strDocNo;
			}
			set
			{
				strDocNo = value;
			}
		}

		/// <summary>
		/// Only the exact, case-sensitive text "Currency Adjustment" switches DeleteBill and
		/// UpdateBill to that transaction type. Null or any other value selects 'Fees Journal'
		/// rows.
		/// </summary>
		public string FromPosting
		{
			get
			{
				return strFromPosting;
			}
			set
			{
				strFromPosting = value;
			}
		}
		
		public int SuspenCostCentreID
		{
			get
			{
				return intSuspenCentreID;
			}
			set
			{
				intSuspenCentreID = value;
			}
		} 

		public string UseCostCentre
		{
			get
			{
				return strUseCostCentre;
			}
			set
			{
				strUseCostCentre = value;
			}
		}

		/// <summary>
		/// UpdateBill writes this unchanged to CONVERSIONRATE. Nothing here multiplies amounts by
		/// it, so the caller must set the Conv amounts directly.
		/// </summary>
		public double ConversionRate
		{
			get
			{
				return dblConversionRate;
			}
			set
			{
				dblConversionRate = value;
			}
		}

		public string RefNo
		{
			get
			{
				return strRefNo;
			}
			set
			{
				strRefNo = value;
			}
		}

		public System.DateTime TranDate
		{
			get
			{
				return dtTranDate;
			}
			set
			{
				dtTranDate = value;
			}
		}

		public int PeriodNo
		{
			get
			{
				return intPeriodNo;
			}
			set
			{
				intPeriodNo = value;
			}
		}

		public string PeriodDesc
		{
			get
			{
				return strPeriodDesc;
			}
			set
			{
				strPeriodDesc = value;
			}
		}

		public string TranType
		{
			get
			{
				return strTranType;
			}
			set
			{
				strTranType = value;
			}
		}

		public string TranSubType
		{
			get
			{
				return strTranSubType;
			}
			set
			{
				strTranSubType = value;
			}
		}	

		public int ClientID
		{
			get
			{
				return intClientID;
			}
			set
			{
				intClientID = value;
			}
		}

		public int JobID
		{
			get
			{
				return intJobID;
			}
			set
			{
				intJobID = value;
			}
		}

		public int NominalID
		{
			get
			{
				return intNominalID;
			}
			set
			{
				intNominalID = value;
			}
		}

		public int AnalysisID
		{
			get
			{
				return intAnalysisID;
			}
			set
			{
				intAnalysisID = value;
			}
		}

		public double Debit
		{
			get
			{
				return dblDebit;
			}
			set
			{
				dblDebit = value;
			}
		}

		public double Credit
		{
			get
			{
				return dblCredit;
			}
			set
			{
				dblCredit = value;
			}
		}

		public double NetAmount
		{
			get
			{
				return dblNetAmount;
			}
			set
			{
				dblNetAmount = value;
			}
		}

		public double VATAmount
		{
			get
			{
				return dblVATAmount;
			}
			set
			{
				dblVATAmount = value;
			}
		}

		public double GrossAmount
		{
			get
			{
				return dblGrossAmount;
			}
			set
			{
				dblGrossAmount = value;
			}
		}

		public double AllocAmount
		{
			get
			{
				return dblAllocAmount;
			}
			set
			{
				dblAllocAmount = value;
			}
		}

		public double Balance
		{
			get
			{
				return dblBalance;
			}
			set
			{
				dblBalance = value;
			}
		}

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

		public int VATID
		{
			get
			{
				return intVATID;
			}
			set
			{
				intVATID = value;
			}
		}

		public int VATRefID
		{
			get
			{
				return intVATRefID;
			}
			set
			{
				intVATRefID = value;
			}
		}
		public int CostCentreID
		{
			get
			{
				return intCostCentreID;
			}
			set
			{
				intCostCentreID = value;
			}
		}


		public string VATCode
		{
			get
			{
				return strVATCode;
			}
			set
			{
				strVATCode = value;
			}
		}

		public double VATRate
		{
			get
			{
				return dblVATRate;
			}
			set
			{
				dblVATRate = value;
			}
		}

		public double DiscAmount
		{
			get
			{
				return dblDiscAmount;
			}
			set
			{
				dblDiscAmount = value;
			}
		}
		public string Reconciled
		{
			get
			{
				return strReconciled;
			}
			set
			{
				strReconciled = value;
			}
		}

		public System.DateTime ReconcileDate
		{
			get
			{
				return dtReconcileDate;
			}
			set
			{
				dtReconcileDate = value;
			}
		}

		public string Narration
		{
			get
			{
				return strNarration;
			}
			set
			{
				strNarration = value;
			}
		} 

		public string SplitNarration
		{
			get
			{
				return strSplitNarration;
			}
			set
			{
				strSplitNarration = value;
			}
		}

		/// <summary>
		/// UpdateBill posts to the debit columns only when this is exactly "Debit". Any other
		/// value, including the empty string set by InitializeData, posts to the credit columns.
		/// </summary>
		public string FeesMode
		{
			get
			{
				return strFeesMode;
			}
			set
			{
				strFeesMode = value;
			}
		}

		public string AddEditMode
		{
			get
			{
				return strAddEditMode;
			}
			set
			{
				strAddEditMode = value;
			}
		}

		public bool IsSplitted
		{
			get
			{
				return boolIsSplitted;
			}
			set
			{
				boolIsSplitted = value;
			}
		}
	
		public string ProcessFlag
		{
			get
			{
				return strProcessFlag;
			}
			set
			{
				strProcessFlag = value;
			}
		}

		public int CreatedBy
		{
			get
			{
				return intCreatedBy;
			}
			set
			{
				intCreatedBy = value;
			}
		}

		public System.DateTime CreatedOn
		{
			get
			{
				return dtCreatedOn;
			}
			set
			{
				dtCreatedOn = value;
			}
		}

		public int LastChangedBy
		{
			get
			{
				return intLastChangedBy;
			}
			set
			{
				intLastChangedBy = value;
			}
		}

		public System.DateTime LastChangedOn
		{
			get
			{
				return dtLastChangedOn;
			}
			set
			{
				dtLastChangedOn = value;
			}
		}

		public string Purpose
		{
			get
			{
				return strPurpose;
			}
			set
			{
				strPurpose = value;
			}
		}

		public bool HideVAT
		{
			get
			{
				return boolHideVAT;
			}
			set
			{
				boolHideVAT = value;
			}
		}

		/// <summary>
		/// UpdateBill writes this value, not NominalID, to the NOMINALID column of the Master
		/// Control row.
		/// </summary>
		public int SalesControlID
		{
			get
			{
				return intSalesControlID;
			}
			set
			{
				intSalesControlID = value;
			}
		}

		public int VATControlID
		{
			get
			{
				return intVATControlID;
			}
			set
			{
				intVATControlID = value;
			}
		}

		/// <summary>
		/// Filled with the full exception text when DeleteBill or UpdateBill catches a
		/// SqlException. Nothing here clears it after a later success, so read it only after a
		/// false result.
		/// </summary>
		public string ErrorMsg
		{
			get
			{
				return strErrMsg;
			}
			set
			{
				strErrMsg = value;
			}
		}

		public System.Data.SqlClient.SqlConnection Connection
		{
			get
			{
				return sqlConn;
			}
			set
			{
				sqlConn = value;
			}
		}

		public System.Data.SqlClient.SqlTransaction SQLTran
		{
			get
			{
				return objSQLTran;
			}
			set
			{
				objSQLTran = value;
			}
		}

		public System.Data.SqlClient.SqlConnection DelConnection
		{
			get
			{
				return sqlDelConn;
			}
			set
			{
				sqlDelConn = value;
			}
		}

		/// <summary>
		/// UpdateBill stamps this value, not LastChangedBy, into LASTCHANGEDBY.
		/// </summary>
		public int UserID
		{
			get
			{
				return intUserID;
			}
			set
			{
				intUserID = value;
			}
		}

		public System.Data.DataTable AllocationDataTable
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

		public double PrevAllocAmount
		{
			get
			{
				return dblPrevAllocAmount;
			}
			set
			{
				dblPrevAllocAmount = value;
			}
		}

		public double PrevDiscAmount
		{
			get
			{
				return dblPrevDiscAmount;
			}
			set
			{
				dblPrevDiscAmount = value;
			}
		}

		public System.Data.DataTable SplitDataTable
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

		public System.Data.DataTable JobDataTable
		{
			get
			{
				return dblJobDataTable;
			}
			set
			{
				dblJobDataTable = value;
			}
		}

		public System.Data.DataTable CostCentreJobDataTable
		{
			get
			{
				return dblCostCentreJobDataTable;
			}
			set
			{
				dblCostCentreJobDataTable = value;
			}
		}

		public System.Data.DataTable CostCentreAllocationDataTable
		{
			get
			{
				return dblCostCentreAllocationDataTable;
			}
			set
			{
				dblCostCentreAllocationDataTable = value;
			}
		}

		public double CurrencyFactor
		{
			get
			{
				return dblCurrencyFactor;
			}
			set
			{
				dblCurrencyFactor = value;
			}
		}

		public System.Data.DataTable HeaderTable
		{
			get
			{
				return dblHeaderTable;
			}
			set
			{
				dblHeaderTable = value;
			}
		}

		public string YearFlag
		{
			get
			{
				return strYearFlag;
			}
			set
			{
				strYearFlag = value;
			}
		}

		public double ConvDebit
		{
			get
			{
				return dblConvDebit;
			}
			set
			{
				dblConvDebit = value;
			}
		}

		public double ConvCredit
		{
			get
			{
				return dblConvCredit;
			}
			set
			{
				dblConvCredit = value;
			}
		}

		public double ConvNetAmount
		{
			get
			{
				return dblConvNetAmount;
			}
			set
			{
				dblConvNetAmount = value;
			}
		}

		public double ConvVATAmount
		{
			get
			{
				return dblConvVATAmount;
			}
			set
			{
				dblConvVATAmount = value;
			}
		}

		public double ConvGrossAmount
		{
			get
			{
				return dblConvGrossAmount;
			}
			set
			{
				dblConvGrossAmount = value;
			}
		}

		/// <summary>
		/// Zero means UpdateBill computes CONVGROSSAMOUNT1 from ConvNetAmount plus ConvVATAmount;
		/// any other value is written exactly as given.
		/// </summary>
		public double ConvGrossAmount1
		{
			get
			{
				return dblConvGrossAmount1;
			}
			set
			{
				dblConvGrossAmount1 = value;
			}
		}

		public string EnhancedLinkedClientFunction
		{
			get
			{
				return strEnhancedLinkedClientFunction;
			}
			set
			{
				strEnhancedLinkedClientFunction = value;
			}
		}

		public string InterestCalc
		{
			get
			{
				return strInterestCalc;
			}
			set
			{
				strInterestCalc = value;
			}
		}

		public string DraftBilling
		{
			get
			{
				return strDraftBilling;
			}
			set
			{
				strDraftBilling = value;
			}
		}

		/// <summary>
		/// Sets identifiers, VAT details, net, VAT and gross amounts, converted debit, credit, net
		/// and gross amounts, the modes and HideVAT back to zero, false or empty. Debit, Credit,
		/// Narration, NominalID, AllocAmount, ConvVATAmount, ConversionRate, TranDate, Mode and the
		/// connection objects are left alone, so they keep any earlier value when an instance is
		/// reused.
		/// </summary>
		public void InitializeData()
		{
			UserID = 0;

			ID = 0;
			TranID = 0;
			ClientID = 0;
			JobID = 0;
			PeriodNo = 0;
			PeriodDesc = "";
			RefNo = "";
			DocNo = "";
			TranType = "";
			Purpose = "";
			AnalysisID = 0;
			VATID = 0;
			VATCode = "";
			VATRate = 0;
			VATAmount = 0;
			NetAmount = 0;
			GrossAmount = 0;
			VATControlID = 0;
			boolHideVAT = false;			
			SalesControlID = 0;
			SplitNarration = "";
			VATControlID = 0;
			strFeesMode = "";
			strAddEditMode = "";
			CreatedBy = 0;			
			strYearFlag = "";
			ConvDebit = 0;
			ConvCredit = 0;
			ConvNetAmount = 0;	
			ConvGrossAmount = 0;
			ConvGrossAmount1 = 0;
			// The only member this method sets to non-empty text, so it reads "No" rather than
			// empty after a reset.
			InterestCalc = "No";
		}		

		/// <summary>
		/// Reopens Connection and starts a new SqlTransaction in SQLTran, which DeleteBill and
		/// UpdateBill then attach to their commands. Call this before either write method, because
		/// SQLTran is null until it runs.
		/// </summary>
		public void BeginTransaction()
		{
            // Closing a SqlConnection rolls back any transaction still pending on it, so calling
            // this twice discards the work of the first transaction.
            if (this.Connection.State == System.Data.ConnectionState.Open)
            {
                this.Connection.Close();
            }
			// Opening a SqlConnection that is already open throws InvalidOperationException, which
			// the close above prevents.
			this.Connection.Open();
            SQLTran = this.Connection.BeginTransaction();
		}

		/// <summary>
		/// Commits the work done since BeginTransaction and leaves the connection open. If a write
		/// method has already rolled SQLTran back after an error, the transaction is complete and
		/// Commit throws, so check the boolean results first.
		/// </summary>
		public void EndTransaction()
		{
			SQLTran.Commit();
		}
		
		
		/// <summary>
		/// Removes the Analysis, VAT and Control rows of the posting with this TranID and leaves
		/// its Master Control row for UpdateBill to rewrite. Returns true even when no row matches,
		/// because the affected-row count is not checked.
		/// </summary>
		public bool DeleteBill()
		{
			System.Data.SqlClient.SqlCommand comDelBill = null;

			try
			{
				string strSQL = "";
                // Example: with FromPosting set to "Currency Adjustment", only rows typed
                // 'Currency Adjustment' are deleted. With FromPosting null, only 'Fees Journal'
                // rows go, so rows of the other type under the same TranID survive.
                if (strFromPosting == "Currency Adjustment")  
                    strSQL = "DELETE FROM JOURNAL WHERE TRANID = @TRANID AND TRANTYPE='Currency Adjustment' AND TRANSUBTYPE IN('Analysis', 'VAT', 'Control')";
                else
				    strSQL = "DELETE FROM JOURNAL WHERE TRANID = @TRANID AND TRANTYPE='Fees Journal' AND TRANSUBTYPE IN('Analysis', 'VAT', 'Control')";
				
				comDelBill = new System.Data.SqlClient.SqlCommand(strSQL, this.Connection);
				
				// SqlClient rejects a command on a connection with a pending local transaction
				// unless the command is enlisted in that transaction.
				comDelBill.Transaction = SQLTran;

				comDelBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANID", System.Data.SqlDbType.Int));
				
				comDelBill.Parameters["@TRANID"].Value = TranID;
				
				comDelBill.ExecuteNonQuery();
				
				return true;
			}
			catch (System.Data.SqlClient.SqlException ex)
			{
				ErrorMsg = ex.ToString();
				// The rollback undoes everything done since BeginTransaction, not just this
				// delete. Only SqlException is caught, so any other exception reaches the caller
				// with the transaction still open.
				SQLTran.Rollback();
				return false;	
			}
		}

		/// <summary>
		/// Rewrites the Master Control row for TranID from the current properties. Debit, credit
		/// and gross values are derived from NetAmount and VATAmount, not read from Debit, Credit
		/// or GrossAmount. Passing bolSplit as true blanks the analysis and VAT identification on
		/// that row. Returns true even if no row matched.
		/// </summary>
		public bool UpdateBill(bool bolSplit)
		{
			string strSQL;
			System.Data.SqlClient.SqlCommand comUpdateBill = null;
			
			try
			{
				
				strSQL = "UPDATE JOURNAL SET TRANDATE=@TRANDATE,PERIODNO=@PERIODNO,DEBIT=@DEBIT,CREDIT=@CREDIT,CLIENTID=@CLIENTID,";
				strSQL = strSQL + "JOBID=@JOBID, DOCNO=@DOCNO, REFNO=@REFNO, NETAMOUNT=@NETAMOUNT, VATAMOUNT=@VATAMOUNT,";
				strSQL = strSQL + "GROSSAMOUNT=@GROSSAMOUNT, ALLOCAMOUNT=@ALLOCAMOUNT, VATID=@VATID, VATCODE=@VATCODE,";
				strSQL = strSQL + "VATRATE=@VATRATE, NARRATION=@NARRATION,ANALYSISID=@ANALYSISID,NOMINALID=@NOMINALID,PURPOSE=@PURPOSE,";
				strSQL = strSQL + "LASTCHANGEDBY = @LASTCHANGEDBY, LASTCHANGEDON = @LASTCHANGEDON, CONVERSIONRATE = @CONVERSIONRATE, ";
				strSQL = strSQL + "CONVDEBIT = @CONVDEBIT, CONVCREDIT = @CONVCREDIT, CONVNETAMOUNT=@CONVNETAMOUNT, CONVVATAMOUNT=@CONVVATAMOUNT, ";
				strSQL = strSQL + "CONVGROSSAMOUNT = @CONVGROSSAMOUNT, CONVGROSSAMOUNT1 = @CONVGROSSAMOUNT1 ";
				// The filter limits the write to the Master Control subtype, so the Analysis, VAT
				// and Control rows that DeleteBill targets are not changed.
				strSQL = strSQL + "WHERE TRANID = @TRANID AND ";

                if (strFromPosting == "Currency Adjustment") 
				    strSQL = strSQL + "TRANTYPE='Currency Adjustment' AND TRANSUBTYPE ='Master Control'"; 
                else
                    strSQL = strSQL + "TRANTYPE='Fees Journal' AND TRANSUBTYPE ='Master Control'";

				comUpdateBill = new System.Data.SqlClient.SqlCommand(strSQL, this.Connection);
				
				comUpdateBill.Transaction = SQLTran;
				
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANDATE", System.Data.SqlDbType.DateTime));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PERIODNO", System.Data.SqlDbType.Int));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANID", System.Data.SqlDbType.Int));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@JOBID", System.Data.SqlDbType.Int));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocNO", System.Data.SqlDbType.VarChar));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@REFNO", System.Data.SqlDbType.VarChar));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DEBIT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CREDIT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NOMINALID", System.Data.SqlDbType.Int));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ANALYSISID", System.Data.SqlDbType.Int));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NARRATION", System.Data.SqlDbType.VarChar));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATAMOUNT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATID", System.Data.SqlDbType.Int));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATCODE", System.Data.SqlDbType.VarChar));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRATE", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NETAMOUNT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GROSSAMOUNT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@BALANCE", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PURPOSE", System.Data.SqlDbType.VarChar));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CONVERSIONRATE", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CONVDEBIT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CONVCREDIT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CONVNETAMOUNT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CONVVATAMOUNT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CONVGROSSAMOUNT", System.Data.SqlDbType.Decimal));
				comUpdateBill.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CONVGROSSAMOUNT1", System.Data.SqlDbType.Decimal));
				
				
				comUpdateBill.Parameters["@TRANDATE"].Value = TranDate;
				comUpdateBill.Parameters["@PERIODNO"].Value = PeriodNo;
				comUpdateBill.Parameters["@TRANID"].Value = TranID;
				comUpdateBill.Parameters["@CLIENTID"].Value = ClientID;
				comUpdateBill.Parameters["@JOBID"].Value = JobID;

                if (strFromPosting == "Currency Adjustment")
                    comUpdateBill.Parameters["@TRANTYPE"].Value = "Currency Adjustment";
                else
                    comUpdateBill.Parameters["@TRANTYPE"].Value = "Fees Journal";

				comUpdateBill.Parameters["@TRANSUBTYPE"].Value = "Master Control";
				comUpdateBill.Parameters["@NOMINALID"].Value = SalesControlID;

                // Example: with bolSplit true, an AnalysisID of 7 is still stored as 0 on the
                // control row.
                if (!bolSplit)
                    comUpdateBill.Parameters["@ANALYSISID"].Value = AnalysisID;
                else
                    comUpdateBill.Parameters["@ANALYSISID"].Value = 0;
                
                // Example: NetAmount 100 and VATAmount 20 with FeesMode "Debit" give DEBIT 120 and
                // CREDIT 0. With FeesMode "" they give DEBIT 0 and CREDIT 120.
                if (strFeesMode == "Debit")
				{
					comUpdateBill.Parameters["@DEBIT"].Value = NetAmount + VATAmount;
					comUpdateBill.Parameters["@CREDIT"].Value = 0;
				}
				else
				{
					comUpdateBill.Parameters["@DEBIT"].Value = 0;
					comUpdateBill.Parameters["@CREDIT"].Value = NetAmount + VATAmount;
				}
				
				comUpdateBill.Parameters["@DOCNO"].Value = DocNo;
				comUpdateBill.Parameters["@REFNO"].Value = RefNo;
				comUpdateBill.Parameters["@VATAMOUNT"].Value = VATAmount;
				comUpdateBill.Parameters["@NARRATION"].Value = Narration;

                // A split posting keeps VATAMOUNT but stores VATID 0, an empty VATCODE and VATRATE
                // 0, so the control row names no single VAT code.
                if (!bolSplit)
                {
                    comUpdateBill.Parameters["@VATID"].Value = VATID;
                    comUpdateBill.Parameters["@VATCODE"].Value = VATCode;
                    comUpdateBill.Parameters["@VATRATE"].Value = VATRate;
                }
                else
                {
                    comUpdateBill.Parameters["@VATID"].Value = 0;
                    comUpdateBill.Parameters["@VATCODE"].Value = "";
                    comUpdateBill.Parameters["@VATRATE"].Value = 0;
                }
				
				// Reads the field directly; it holds the same value that the AllocAmount property
				// exposes.
				comUpdateBill.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmount;
				comUpdateBill.Parameters["@NETAMOUNT"].Value = NetAmount;
				// Gross is always net plus VAT here, replacing whatever the row held, and the
				// GrossAmount property is ignored.
				comUpdateBill.Parameters["@GROSSAMOUNT"].Value = (NetAmount + VATAmount);
				comUpdateBill.Parameters["@BALANCE"].Value = (NetAmount + VATAmount);
				comUpdateBill.Parameters["@PURPOSE"].Value = Purpose;
				comUpdateBill.Parameters["@LASTCHANGEDBY"].Value = UserID;
				// Taken from the local clock of the machine running this code, not from the
				// LastChangedOn property.
				comUpdateBill.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
				comUpdateBill.Parameters["@CONVERSIONRATE"].Value = ConversionRate;

				// Applies the same side rule as above to the converted amounts; the ConvDebit and
				// ConvCredit properties are not read.
				if (strFeesMode == "Debit")
				{
					comUpdateBill.Parameters["@CONVDEBIT"].Value = ConvNetAmount + ConvVATAmount;
					comUpdateBill.Parameters["@CONVCREDIT"].Value = 0;
				}
				else
				{
					comUpdateBill.Parameters["@CONVDEBIT"].Value = 0;
					comUpdateBill.Parameters["@CONVCREDIT"].Value = ConvNetAmount + ConvVATAmount;
				}

				comUpdateBill.Parameters["@CONVVATAMOUNT"].Value = ConvVATAmount;
				comUpdateBill.Parameters["@CONVNETAMOUNT"].Value = ConvNetAmount;
				comUpdateBill.Parameters["@CONVGROSSAMOUNT"].Value = ConvNetAmount + ConvVATAmount;

				// Example: ConvNetAmount 50 and ConvVATAmount 10 with ConvGrossAmount1 at 0 give
				// 60; with ConvGrossAmount1 at 75 the value stays 75. InitializeData zeroes
				// ConvGrossAmount1, so the computed path is the default.
				if (ConvGrossAmount1 == 0)
					comUpdateBill.Parameters["@CONVGROSSAMOUNT1"].Value = ConvNetAmount + ConvVATAmount;
				else
					comUpdateBill.Parameters["@CONVGROSSAMOUNT1"].Value = ConvGrossAmount1;

				comUpdateBill.ExecuteNonQuery();

				return true;
			}

			catch (System.Data.SqlClient.SqlException ex)
			{

				ErrorMsg = ex.ToString();
				// As in DeleteBill, the whole transaction is undone and SQLTran can no longer be
				// used, so the caller must call BeginTransaction again before writing anything
				// else.
				SQLTran.Rollback();
				return false;
				
			}
		}
	} 
}

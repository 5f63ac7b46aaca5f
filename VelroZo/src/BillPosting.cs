/*
 * Holds the values for one bill posting and writes work-in-progress allocation rows to SQL Server.
 * Callers assign Connection, call BeginTransaction, run the delete and insert methods, then call
 * EndTransaction to commit. The delete and insert methods run on the one connection and the shared
 * SQLTran. On a SqlException they store the exception text in ErrorMsg, roll back that shared
 * transaction and return false. UpdateExistingBillStatus is separate: it opens its own connection
 * from ConnStr and works outside SQLTran.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections;
using DevExpress.XtraEditors;

namespace VelroZo
{
	/// <summary>
	/// Summary description for BillPosting.
	/// </summary>
	public partial class BillPosting
	{
		/// <summary>
		/// Backing field for Connection; InsertWriteOffAlloc reads this field directly rather than
		/// going through the property, so both refer to the same connection.
		/// </summary>
		private SqlConnection sqlConn;
        /// <summary>
        /// Set by BeginTransaction and assigned to every command in the delete and insert methods;
        /// their catch blocks roll it back, which ends it for all later calls too.
        /// </summary>
        public SqlTransaction SQLTran
        {
            get { return objSQLTran; }
            set { objSQLTran = value; }
        }
        private SqlTransaction objSQLTran;
        private string strErrMsg;
        /// <summary>
        /// Filled with the full SqlException.ToString() text when a transactional method fails;
        /// UpdateExistingBillStatus never sets it.
        /// </summary>
        public string ErrorMsg
        {
            get{return strErrMsg;}
            set{strErrMsg = value;}
        }

        private int intWIPBilledCont = 0;
        public int WIPBilledCont
        {
            get { return intWIPBilledCont; }
            set { intWIPBilledCont = value; }
        }

        private int intBillRaisedCont = 0;
        public int BillRaisedCont
        {
            get { return intBillRaisedCont; }
            set { intBillRaisedCont = value; }
        }

        private int intProfitLossCont = 0;
        public int ProfitLossCont
        {
            get { return intProfitLossCont; }
            set { intProfitLossCont = value; }
        }

        private int intAccruedCont = 0;
        public int AccruedCont
        {
            get { return intAccruedCont; }
            set { intAccruedCont = value; }
        }

        private double dblConversionRate = 0;
        public double ConversionRate
        {
            get { return dblConversionRate; }
            set { dblConversionRate = value; }
        }
		
		private string strStatus;
		public string Status
		{
            get{return strStatus;} 
            set{strStatus=value;}
		}

        private int intUserID;
		public int UserID
		{
            get{return intUserID;}
            set{intUserID = value;}
		}

        private int intID = 0;
		public int ID
		{
            get{return intID;}
            set{intID = value;}
		}

        private int intWIPID = 0;
		public int WIPID
		{
            get{return intWIPID;}
            set{intWIPID = value;}
		}

        private int intTranID = 0;
		public int TranID
		{
            get{return intTranID;}
            set{intTranID = value;}
		}

        private int intBatchID = 0;
		public int BatchID
		{
            get{return intBatchID;}
            set{intBatchID = value;}
		}

        private int intTemplateID = 0;
		public int TemplateID
		{
            get{return intTemplateID;}
            set{intTemplateID = value;}
		}

        private string strClientLink = "";
		public string ClientLink
		{
            get{return strClientLink;}
            set{strClientLink = value;}
		}

        private int intParentClientID = 0;
		public int ParentClientID
		{
            get{return intParentClientID;}
            set{intParentClientID = value;}
		}

        private int intClientID = 0;
		public int ClientID
		{
            get{return intClientID;}
            set{intClientID = value;}
		}

        private int intJobID = 0;
		public int JobID
		{
            get{return intJobID;}
            set{intJobID = value;}
		}

        private string strProformaBill;
		public string ProformaBill
		{
            get{return strProformaBill;}
            set{strProformaBill = value;}
		}
        /// <summary>
        /// Used only by UpdateExistingBillStatus to build its own connection, independent of
        /// Connection and SQLTran.
        /// </summary>
        string strConnStr;
        public string ConnStr
        {
            get
            {
                return strConnStr;
            }

            set
            {
                strConnStr = value;
            }
        }
        /// <summary>
        /// Write-only from outside; it starts as "No".
        /// </summary>
        private string strDraftBilling = "No";
		public string DraftBilling
		{
            set{strDraftBilling = value;}
        }
        private string strCurrentStatus = "";
		public string CurrentStatus
		{
            get{return strCurrentStatus;}
            set{strCurrentStatus = value;}
        }
        private int intDraftedByID = 0;
		public int DraftedByID
		{
            get{return intDraftedByID;}
            set{intDraftedByID = value;}
        }
        private DateTime dtDraftDate;
		public DateTime DraftDate
		{
            get{return dtDraftDate;}
            set{dtDraftDate = value;}
        }
        private int intReviewedByID = 0;
		public int ReviewedByID
		{
            get{return intReviewedByID;}
            set{intReviewedByID = value;}
        }
        private DateTime dtReviewDate;
		public DateTime ReviewDate
		{
            get{return dtReviewDate;}
            set{dtReviewDate = value;}
        }
        private int intApprovedByID = 0;
		public int ApprovedByID
		{
            get{return intApprovedByID;}
            set{intApprovedByID = value;}
        }
        private DateTime dtApproveDate;
		public DateTime ApproveDate
		{
            get{return dtApproveDate;}
            set{dtApproveDate = value;}
        }
        private int intSignOffByID = 0;
		public int SignOffByID
		{
            get{return intSignOffByID;}
            set{intSignOffByID = value;}
        }
        private DateTime dtSignOffDate;
		public DateTime SignOffDate
		{
            get{return dtSignOffDate;}
            set{dtSignOffDate = value;}
        }

        private int intPartnerID = 0;
		public int PartnerID
		{
            get{return intPartnerID;}
            set{intPartnerID = value;}
        }

        private int intManagerID = 0;
		public int ManagerID
		{
            get{return intManagerID;}
            set{intManagerID = value;}
        }

        private int intLeadStaffID = 0;
		public int LeadStaffID
		{
            get{return intLeadStaffID;}
            set{intLeadStaffID = value;}
        }

        private string strFixedBill;
		public string FixedBill
		{
            get{return strFixedBill;}
            set{strFixedBill = value;}
        }

        /// <summary>
        /// The insert methods write only when this equals "No" exactly (case-sensitive). Any other
        /// value, including null, makes them do nothing and still return true.
        /// </summary>
        private string strIgnoreWIP;
		public string IgnoreWIP
		{
            get{return strIgnoreWIP;}
            set{strIgnoreWIP = value;}
        }

        private string strDocNo;
		public string DocNo
		{
            get{return strDocNo;}
            set{strDocNo = value;}
        }

        private string strREFNO;
		public string REFNO
		{
            get{return strREFNO;}
            set{strREFNO = value;}
        }

        private DateTime dtTranDate;
		public DateTime TranDate
		{
            get{return dtTranDate;}
            set{dtTranDate = value;}
        }

        private int intPeriodNo = 0;
		public int PeriodNo
		{
            get{return intPeriodNo;}
            set{intPeriodNo = value;}
        }

        private string strPeriodDesc;
		public string PeriodDesc
		{
            get{return strPeriodDesc;}
            set{strPeriodDesc = value;}
        }

        private string strInvType = "";
        
        private string strInvSubType = "";

        private string strBillType = "";

        private string strTranType;
		public string TranType
		{
            get{return strTranType;}
            set{strTranType = value;}
        }

        private int intDefAnalysisID = 0;
		public int DefAnalysisID
		{
            get{return intDefAnalysisID;}
            set{intDefAnalysisID = value;}
        }

        private int intCostCentreID = 0;
		public int CostCentreID
		{
            get{return intCostCentreID;}
            set{intCostCentreID = value;}
        }

        private int intSalesControlID = 0;
		public int SalesControlID
		{
            get{return intSalesControlID;}
            set{intSalesControlID = value;}
        }

        private int intVATControlID = 0;
		public int VATControlID
		{
            get{return intVATControlID;}
            set{intVATControlID = value;}
        }

        private double dblNetAmount = 0;
		public double NetAmount
		{
            get{return dblNetAmount;}
            set{dblNetAmount = value;}
        }

        private double dblGrossAmount = 0;
		public double GrossAmount
		{
            get{return dblGrossAmount;}
            set{dblGrossAmount = value;}
        }

        private double dblVATAmount = 0;
		public double VATAmount
		{
            get{return dblVATAmount;}
            set{dblVATAmount = value;}
        }

        private double dblDiscPercent = 0;
		public double DiscPercent
		{
            get{return dblDiscPercent;}
            set{dblDiscPercent = value;}
        }
           
        private double dblDiscAmount = 0;
		public double DiscAmount
		{
            get{return dblDiscAmount;}
            set{dblDiscAmount = value;}
        }
            
        private int intWriteOffID = 0;
		public int WriteOffID
		{
            get{return intWriteOffID;}
            set{intWriteOffID = value;}
        }
            
        private double dblWriteOffAmount = 0;
		public double WriteOffAmount
		{
            get{return dblWriteOffAmount;}
            set{dblWriteOffAmount = value;}
        }
           
        private int intWIPDebitID = 0;
		public int WIPDebitID
		{
            get{return intWIPDebitID;}
            set{intWIPDebitID = value;}
        }

        private int intWIPCreditID = 0;
		public int WIPCreditID
		{
            get{return intWIPCreditID;}
            set{intWIPCreditID = value;}
        }

        private string strNarration;
		public string Narration
		{
            get{return strNarration;}
            set{strNarration = value;}
        }

        private string strRecoveryNarration;
		public string RecoveryNarration
		{
            get{return strRecoveryNarration;}
            set{strRecoveryNarration = value;}
        }

        private string strSplitNarration;
		public string SplitNarration
		{
            get{return strSplitNarration;}
            set{strSplitNarration = value;}
        }

        private string strVATCode;
		public string VATCode
		{
            get{return strVATCode;}
            set{strVATCode = value;}
        }

        private double dblVATRate = 0;
		public double VATRate
		{
            get{return dblVATRate;}
            set{dblVATRate = value;}
        }
        
        private int intVATID = 0;
		public int VATID
		{
            get{return intVATID;}
            set{intVATID = value;}
		}

        private string strYearFlag;
		public string YearFlag
		{
            get{return strYearFlag;}
            set{strYearFlag = value;}
        }

        private bool boolIsSplitted = false;
		public bool IsSplitted
		{
            get{return boolIsSplitted;}
            set{boolIsSplitted = value;}
        }

        private bool boolIsLink = false;
		public bool IsLink
		{
            get{return boolIsLink;}
            set{boolIsLink = value;}
        }

        private DateTime dtCreatedOn;
		public DateTime CreatedOn
		{
            get{return dtCreatedOn;}
            set{dtCreatedOn = value;}
		}
        
		private int intCreatedBy = 0;
		public int CreatedBy
		{
            get{return intCreatedBy;}
            set{intCreatedBy = value;}
		}

        /// <summary>
        /// Non-positive input is replaced by 1, so assigning 0 or -2 gives 1, while 1.25 is stored
        /// as 1.25.
        /// </summary>
        private double dblCurrencyFactor = 0;
		public double CurrencyFactor
		{
            get{return dblCurrencyFactor;}
            set
            {
                if (value > 0)
                    dblCurrencyFactor = value;
                else
                    dblCurrencyFactor = 1;
            }
        }

        /// <summary>
        /// Convert.ToDateTime on null yields DateTime.MinValue, so VATDate starts at MinValue until
        /// assigned.
        /// </summary>
        private DateTime dtVATDate = Convert.ToDateTime(null);
		public DateTime VATDate
		{
            get{return dtVATDate;}
            set{dtVATDate = value;}
		}
        
        public DataTable dtblAdjustedAllocation = null;

        private bool boolRelateUser = false;
        public bool RelateUser 
        {
            get { return boolRelateUser; }
            set { boolRelateUser = value; }
        }

        ArrayList WipIDs = new ArrayList();

		/// <summary>
		/// Does no setup; Connection must be assigned before BeginTransaction, or the
		/// Connection.State check there throws NullReferenceException.
		/// </summary>
		public BillPosting()
		{
		}

        public SqlConnection Connection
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
        
        /// <summary>
        /// Initialise the attributes
        /// </summary>
        public void InitializeData()
        {
            // Resets the per-posting fields between postings, but leaves BatchID, TemplateID,
            // IgnoreWIP, CreatedOn, the discount fields and the staff and approval fields as they
            // were.
            UserID = 0;
            
            ID = 0;
            TranID = 0;
            WIPID = 0;
            ParentClientID = 0;
            ClientID = 0;
            JobID = 0;
            PeriodNo = 0;
            PeriodDesc = "";
            REFNO = "";
            DocNo = "";
            
            //reset Tran Type
            TranType = "";

            DefAnalysisID = 0;

            VATID = 0;
            VATCode = "";
            VATRate = 0;
            VATAmount = 0;

            NetAmount = 0;
            GrossAmount = 0;
            VATControlID = 0;
            SalesControlID = 0;

            CreatedBy = 0;

            SplitNarration = "";
            Narration = "";
            WriteOffID = 0;
            WriteOffAmount = 0;

            WIPDebitID = 0;
            WIPCreditID = 0;
            ClientLink = "";
            IsLink = false;
            // With RelateUser false, InsertWriteOffAlloc skips its WIP, client and job balance
            // updates.
            boolRelateUser = false;
            // Assigns the field directly and bypasses the CurrencyFactor setter, so the property
            // reads 0, not 1, until it is set again.
            dblCurrencyFactor = 0;
            Status = "";
        }
        
        /// <summary>
        /// To Begin Transaction
        /// </summary>
        public void BeginTransaction()
        {
            // Closing an already open connection rolls back any transaction still pending on it,
            // so each call starts from a freshly opened connection with no leftover work.
            if ( this.Connection.State == ConnectionState.Open )
            {
                this.Connection.Close();
            }
            
            this.Connection.Open();

            // The new transaction is stored in SQLTran; every command in the delete and insert
            // methods must carry it, because a command on a connection with a pending transaction
            // and no Transaction set throws InvalidOperationException.
            SQLTran = this.Connection.BeginTransaction();
        }
        
        /// <summary>
        /// To End Transaction
        /// </summary>
        public void EndTransaction()
        {
            // Commits but leaves the connection open. If any method has returned false, the
            // transaction is already rolled back and Commit throws InvalidOperationException, so
            // callers must check each result first.
            SQLTran.Commit();
        }                       
        
        /// <summary>
        /// Clear Transaction existing in Adjustment While Edit
        /// </summary>
        /// <returns></returns>
		public bool DeleteWIPAlloc(string ADJTRANTYPE)
		{
            SqlCommand sqlCmd = null;
			try
			{	
					string sqlStr;
                    // Removes every allocation row whose ADJID equals this.ID and whose
                    // ADJTRANTYPE matches the argument, so ID must be set first. Unlike the insert
                    // methods, it runs whatever IgnoreWIP holds.
                    sqlStr = "DELETE FROM WIPALLOCATION WHERE ADJID = @ADJID AND ADJTRANTYPE = @ADJTRANTYPE";

                    sqlCmd = new SqlCommand(sqlStr,Connection);
                    // Enlists in the shared transaction so the delete is undone together with
                    // later inserts if anything fails before EndTransaction.
                    sqlCmd.Transaction = SQLTran;
					sqlCmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
					sqlCmd.Parameters["@ADJID"].Value = this.ID;
					sqlCmd.Parameters["@ADJTRANTYPE"].Value = ADJTRANTYPE;
                    sqlCmd.ExecuteNonQuery();
                    
				return true;
			}
			catch(SqlException SQLExcep)
			{
				// The rollback undoes everything done since BeginTransaction, not just this
				// delete, and the full error text is kept for the caller.
				this.ErrorMsg = SQLExcep.ToString();
                objSQLTran.Rollback();
                sqlCmd.Dispose();
				return false;
			}
        }
                                
        /// <summary>
        /// To Insert Into WIP Allocation
        /// </summary>
        /// <returns></returns>
		public bool InsertWIPAlloc(int WIPID, int STAFFID, string WIPTRANTYPE, DateTime WIPTRANDATE, int ADJID, string ADJTRANTYPE, DateTime ADJTRANDATE, double AMOUNT)
        {
            SqlCommand sqlCmd = null;
			try
			{	
				// When IgnoreWIP is not "No", nothing is written and the method still reports
				// success.
				if( IgnoreWIP == "No")
				{
					string sqlStr;
					sqlStr = "INSERT INTO WIPALLOCATION(WIPID, WIPTRANTYPE, WIPTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, AMOUNT, STAFFID, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
					sqlStr += " VALUES ";
					sqlStr += "(@WIPID, @WIPTRANTYPE, @WIPTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, @AMOUNT, @STAFFID, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                    sqlCmd = new SqlCommand(sqlStr,Connection);
                    sqlCmd.Transaction = SQLTran;
					sqlCmd.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@WIPTRANTYPE", SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@WIPTRANDATE", SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
					sqlCmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

					sqlCmd.Parameters["@WIPID"].Value = WIPID;
					sqlCmd.Parameters["@WIPTRANTYPE"].Value = WIPTRANTYPE;
					sqlCmd.Parameters["@WIPTRANDATE"].Value = WIPTRANDATE;
					sqlCmd.Parameters["@ADJID"].Value = this.ID;
					sqlCmd.Parameters["@ADJTRANTYPE"].Value = ADJTRANTYPE;
					sqlCmd.Parameters["@ADJTRANDATE"].Value = ADJTRANDATE;
					sqlCmd.Parameters["@AMOUNT"].Value = AMOUNT;
					sqlCmd.Parameters["@STAFFID"].Value = STAFFID;
					
					// When CreatedBy has been set (greater than 0), the stored creator and
					// CreatedOn are written. Otherwise the current UserID and the current time
					// count as the creation.
					if( CreatedBy > 0 )
					{
						//Created 
						sqlCmd.Parameters["@CREATEDBY"].Value = CreatedBy;
						sqlCmd.Parameters["@CREATEDON"].Value = CreatedOn;
					}
					else
					{
                        //Created 
                        sqlCmd.Parameters["@CREATEDBY"].Value = UserID;
						sqlCmd.Parameters["@CREATEDON"].Value = DateTime.Now;
					}
					//Last Changed
					sqlCmd.Parameters["@LASTCHANGEDBY"].Value = UserID;
					sqlCmd.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                    
					sqlCmd.ExecuteNonQuery();
					sqlCmd.Dispose();
				}
				return true;
			}
			catch(SqlException SQLExcep)
			{
				this.ErrorMsg = SQLExcep.ToString();
				SQLTran.Rollback();
				sqlCmd.Dispose();
				return false;
			}
        }
        public bool UpdateExistingBillStatus()
        {
            // This local sqlConn hides the field of the same name, so Connection and SQLTran are
            // untouched; the updates below are not part of the shared transaction and are not
            // undone by its rollback.
            using (SqlConnection sqlConn = new SqlConnection(ConnStr))
            {
                try
                {
                    // The WHERE clause filters only on Trantype, so every Journal row of these two
                    // types becomes "Signed Off", not just the current bill.
                    string sqlUpdate = "Update Journal Set CurrentStatus=@CurrentStatus where Trantype in('Sales Invoice','Sales Credit Note') ";

                    SqlCommand cmd = new SqlCommand(sqlUpdate, sqlConn);

                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlParameter("@CurrentStatus", SqlDbType.VarChar));
                    cmd.Parameters["@CurrentStatus"].Value = "Signed Off";

                    // The connection is opened and closed around each statement, so each update
                    // commits on its own. If the second fails, the first stays applied.
                    sqlConn.Open();
                    cmd.ExecuteNonQuery();
                    sqlConn.Close();


                    // Same approach for WIP: every row of type Bill or Sales Credit Note gets
                    // SignedOff = "Yes".
                    sqlUpdate = "Update WIP Set SignedOff=@SignedOff where Trantype in('Bill','Sales Credit Note') ";
                    cmd.CommandText = sqlUpdate;

                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlParameter("@SignedOff", SqlDbType.VarChar));
                    cmd.Parameters["@SignedOff"].Value = "Yes";
                    
                    sqlConn.Open();
                    cmd.ExecuteNonQuery();
                    sqlConn.Close();

                    return true;
                   
                }
                catch (SqlException)
                {
                }
            }
            // Reached only when a SqlException was swallowed; ErrorMsg is not set, and the Journal
            // update may already have been committed.
            return false;
        }

		public bool InsertWIPAllocForAccrued(int WIPID, int STAFFID, string WIPTRANTYPE, DateTime WIPTRANDATE, int ADJID, string ADJTRANTYPE, DateTime ADJTRANDATE, double AMOUNT)
		{
            SqlCommand sqlCmd = null;
			try
			{	
				if( IgnoreWIP == "No")
				{
					string sqlStr;
					// Checks whether an allocation for this WIP row and adjustment already exists,
					// choosing between insert and accumulate below.
					sqlStr = "SELECT COUNT(*) AS TCNT FROM WIPALLOCATION WHERE WIPID=@WIPID AND ADJID=@ADJID";

                    sqlCmd = new SqlCommand(sqlStr,Connection);
                    sqlCmd.Transaction = SQLTran;
					sqlCmd.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
					sqlCmd.Parameters["@WIPID"].Value = WIPID;
					sqlCmd.Parameters["@ADJID"].Value = ADJID;
					SqlDataReader dr = null;
					dr = sqlCmd.ExecuteReader();
					int iCnt = 0;
					// COUNT(*) returns a single row, so this loop runs once and iCnt ends up as
					// that count.
					while(dr.Read())
						iCnt = int.Parse(dr["TCNT"].ToString());
					// The reader must be closed before the same command runs another statement on
					// this connection, or ExecuteNonQuery throws.
					dr.Close();

					if( iCnt <= 0 )
					{
						sqlStr = "INSERT INTO WIPALLOCATION(WIPID, WIPTRANTYPE, WIPTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, AMOUNT, STAFFID, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
						sqlStr += " VALUES ";
						sqlStr += "(@WIPID, @WIPTRANTYPE, @WIPTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, @AMOUNT, @STAFFID, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
						
						// The command object is reused, so the count query's parameters are
						// cleared before the insert's are added.
						sqlCmd.Parameters.Clear();
						sqlCmd.CommandText = sqlStr;

						sqlCmd.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
						sqlCmd.Parameters.Add(new SqlParameter("@WIPTRANTYPE", SqlDbType.VarChar));
						sqlCmd.Parameters.Add(new SqlParameter("@WIPTRANDATE", SqlDbType.DateTime));
						sqlCmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
						sqlCmd.Parameters.Add(new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
						sqlCmd.Parameters.Add(new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));
						sqlCmd.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
						sqlCmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
						sqlCmd.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
						sqlCmd.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
						sqlCmd.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
						sqlCmd.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

						sqlCmd.Parameters["@WIPID"].Value = WIPID;
						sqlCmd.Parameters["@WIPTRANTYPE"].Value = WIPTRANTYPE;
						sqlCmd.Parameters["@WIPTRANDATE"].Value = WIPTRANDATE;
						// ADJID here comes from the argument, so the inserted row carries the same
						// key pair that was counted above.
						sqlCmd.Parameters["@ADJID"].Value = ADJID;
						sqlCmd.Parameters["@ADJTRANTYPE"].Value = ADJTRANTYPE;
						sqlCmd.Parameters["@ADJTRANDATE"].Value = ADJTRANDATE;
						sqlCmd.Parameters["@AMOUNT"].Value = AMOUNT;
						sqlCmd.Parameters["@STAFFID"].Value = STAFFID;

						if( CreatedBy > 0 )
						{
							//Created 
							sqlCmd.Parameters["@CREATEDBY"].Value = CreatedBy;
							sqlCmd.Parameters["@CREATEDON"].Value = CreatedOn;
						}
						else
						{
							//Created 
							sqlCmd.Parameters["@CREATEDBY"].Value = UserID;
							sqlCmd.Parameters["@CREATEDON"].Value = DateTime.Now;
						}
						//Last Changed
						sqlCmd.Parameters["@LASTCHANGEDBY"].Value = UserID;
						sqlCmd.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

					}
					else
					{
                        // Adds to the existing allocation instead of making a duplicate row. For
                        // example, an existing AMOUNT of 100 plus an argument of 40 becomes 140.
                        sqlStr = "UPDATE WIPALLOCATION SET AMOUNT=AMOUNT+@AMOUNT WHERE WIPID=@WIPID AND ADJID=@ADJID";

						sqlCmd.Parameters.Clear();
						sqlCmd.CommandText = sqlStr;

						sqlCmd.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
						sqlCmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
						sqlCmd.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));

						sqlCmd.Parameters["@WIPID"].Value = WIPID;
						sqlCmd.Parameters["@ADJID"].Value = ADJID;                      
						sqlCmd.Parameters["@AMOUNT"].Value = AMOUNT;
					}
                    
					// Runs whichever statement was prepared above, the insert or the accumulate
					// update.
					sqlCmd.ExecuteNonQuery();

					//Update ALLOCAMOUNT and BALANCE in WIP Table
					sqlStr = "UPDATE WIP SET ALLOCAMOUNT=(ALLOCAMOUNT+@AMOUNT), BALANCE=(BALANCE-@AMOUNT) ";
					// Only WIP rows of type Time, Expense or Journal are adjusted. For any other
					// type, the allocation above is still written but the WIP totals stay
					// unchanged.
					sqlStr += "WHERE ID = @ID AND TRANTYPE IN('Time','Expense','Journal')";

					sqlCmd.CommandText = sqlStr;
					sqlCmd.Parameters.Clear();

					sqlCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
					
					sqlCmd.Parameters["@ID"].Value = WIPID;
					sqlCmd.Parameters["@AMOUNT"].Value = AMOUNT;

                    sqlCmd.ExecuteNonQuery();

                    sqlCmd.Dispose();
				}
				return true;
			}
			catch(SqlException SQLExcep)
			{
				this.ErrorMsg = SQLExcep.ToString();
				SQLTran.Rollback();
				sqlCmd.Dispose();
				return false;
			}
		}
                   
        /// <summary>
        /// To Insert Into WIP Allocation
        /// </summary>
        /// <returns></returns>
		public bool InsertWriteOffAlloc(int WIPID, string WIPTRANTYPE, DateTime WIPTRANDATE, DateTime ADJTRANDATE, double AMOUNT)
        {
            SqlCommand sqlCmd = null;
			try
			{	
				if( IgnoreWIP == "No")
				{
					string sqlStr="";
					
					//get write off id
					sqlStr = "SELECT ID FROM WIP WHERE TRANTYPE='Write-Off' AND CLIENTID=@CLIENTID AND ";
					sqlStr += "JOBID=@JOBID AND BATCHID = @BATCHID";

                    sqlCmd = new SqlCommand(sqlStr,sqlConn);
                    sqlCmd.Transaction = SQLTran;

					SqlDataReader dr = null;

					sqlCmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));

					sqlCmd.Parameters["@CLIENTID"].Value = ClientID;
					sqlCmd.Parameters["@JOBID"].Value = JobID;
					sqlCmd.Parameters["@BATCHID"].Value = intBatchID;

					dr = sqlCmd.ExecuteReader();
					
					// If several rows match, the last one read wins. If none match, intWriteOffID
					// keeps its previous value (0 after InitializeData), and that value is used as
					// ADJID.
					while(dr.Read())
						intWriteOffID = int.Parse(dr["ID"].ToString());
					dr.Close();

					sqlStr="";
					// This insert has no STAFFID column, unlike the other two insert methods.
					sqlStr = "INSERT INTO WIPALLOCATION(WIPID, WIPTRANTYPE, WIPTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, AMOUNT, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
					sqlStr += " VALUES ";
					sqlStr += "(@WIPID, @WIPTRANTYPE, @WIPTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, @AMOUNT, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

					// The lookup's three parameters are not cleared. The insert's parameters are
					// added alongside them under different names, so none collide.
					sqlCmd.CommandText = sqlStr;
					
					sqlCmd.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@WIPTRANTYPE", SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@WIPTRANDATE", SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
					sqlCmd.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

					sqlCmd.Parameters["@WIPID"].Value = WIPID;
					sqlCmd.Parameters["@WIPTRANTYPE"].Value = WIPTRANTYPE;
					sqlCmd.Parameters["@WIPTRANDATE"].Value = WIPTRANDATE;
					sqlCmd.Parameters["@ADJID"].Value = intWriteOffID;
					// The adjustment type is fixed as "Write-Off" rather than passed in, to match
					// the lookup above.
					sqlCmd.Parameters["@ADJTRANTYPE"].Value = "Write-Off";
					sqlCmd.Parameters["@ADJTRANDATE"].Value = ADJTRANDATE;
					sqlCmd.Parameters["@AMOUNT"].Value = AMOUNT;
					
					if( CreatedBy > 0 )
					{
						//Created 
						sqlCmd.Parameters["@CREATEDBY"].Value = CreatedBy;
						sqlCmd.Parameters["@CREATEDON"].Value = CreatedOn;
					}
					else
					{
						//Created 
						sqlCmd.Parameters["@CREATEDBY"].Value = UserID;
						sqlCmd.Parameters["@CREATEDON"].Value = DateTime.Now;
					}
					//Last Changed
					sqlCmd.Parameters["@LASTCHANGEDBY"].Value = UserID;
					sqlCmd.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                    
					sqlCmd.ExecuteNonQuery();
					
					// The WIP, client and job balance updates run only when RelateUser is true.
					// They reuse sqlCmd, which still carries SQLTran.
					if( boolRelateUser )
					{
						//update wip allocation amount at WIP
                        Functions.UpdateWIPAllocAmount( sqlCmd, WIPID, AMOUNT );
                        // The client and job calls receive the negated amount: writing off 50
                        // passes -50 to each, while the WIP call receives +50.
                        Functions.UpdateClientWIPBalance( sqlCmd, ClientID, -AMOUNT );
                        Functions.UpdateJobWIPBalance( sqlCmd, JobID, -AMOUNT );
					}
				}
				return true;
			}
			catch(SqlException SQLExcep)
			{
				// As in the other methods, the shared transaction is rolled back, discarding
				// earlier allocations in this posting as well.
				this.ErrorMsg = SQLExcep.ToString();
				SQLTran.Rollback();
				sqlCmd.Dispose();
				return false;
			}
        }

    }
}

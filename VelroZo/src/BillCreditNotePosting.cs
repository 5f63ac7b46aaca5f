/*
 * Holds the values of one sales credit note as settable properties and writes them to the JOURNAL
 * and ALLOCATION tables through one shared SqlConnection and SqlTransaction. A caller fills the
 * properties, sets Connection, calls BeginTransaction to reopen the connection and start SQLTran,
 * runs DeleteBill, DeleteBillCreditNote, DeleteAllocation or UpdateBill, then calls EndTransaction
 * to commit. Each of those four write methods enlists its command in SQLTran. On a SqlException it
 * stores the error text in ErrorMsg, rolls SQLTran back and returns false, so once one returns
 * false the transaction is already over and EndTransaction must not follow. IsBillAdjust reads
 * outside the transaction and opens the connection itself when it finds it closed. InsertWIPData
 * blanks the VAT fields when HideVAT is set and then calls InsertWIP.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using System.Collections;
namespace VelroZo
{
	public partial class BillCreditNotePosting
	{
        /// <summary>
        /// Transaction created by BeginTransaction and shared by every write method; it is set on
        /// each command, because a command on a connection with an open transaction must carry that
        /// transaction.
        /// </summary>
        SqlTransaction objSQLTran;
		/// <summary>
		/// intTranID is the key that every JOURNAL query here filters on; IsBillAdjust reads the
		/// field directly, while the other methods read it through TranID.
		/// </summary>
		int intTranID=0,intPeriodNo,intUserID;
		string strDocNo,strRefNo,strPeriodDesc;
		string strTranType,strTranSubType,strUseCostCentre;
		string strReconciled,strNarration,strRecoveryNarration,strSplitNarration;
		int intSuspenCentreID,intVATID,intVATRefID;
        int intClientID, intJobID;
        int intCostCentreID = 0;
		int intParentClientID, intNominalID, intAnalysisID;
		string strVATCode,strErrMsg;
		int intCreatedBy,intComboClientID;
        int intLastChangedBy;
		double dblDebit,dblCredit,dblGrossAmount,dblNetAmount,dblVATAmount;
		double dblVATRate,dblDiscAmount,dblAllocAmount,dblWIPAllocAmount;
		double dblBalance;
        DateTime dtTranDate, dtReconcileDate, dtCreatedOn, dtLastChangedOn;
		bool boolHideVAT;
		SqlConnection sqlConn;
        SqlConnection sqlDelConn;
		string strAddEditMode;
		bool boolIsSplitted,boolIsJobSplitted;
		string strDeletedLogItems;
		/// <summary>
		/// strClientLink starts as an empty string rather than null, so reading ClientLink before
		/// it is set yields "".
		/// </summary>
		string strClientLink="",strMode,strProcessFlag;
        /// <summary>
        /// These start as empty strings; InitializeData later sets ProformaBill and IgnoreWIP to
        /// "No", and UpdateBill turns an empty ProformaBill into "No" before writing it.
        /// </summary>
        string strProformaBill="", strIgnoreWIP = "", strCurrentStatus = "";
        string strFixedBill = "";
		DateTime dtDraftDate, dtReviewDate, dtApproveDate, dtSignOffDate;
		int intDraftedByID,intReviewedByID,intApprovedByID,intSignOffByID;
        int intPartnerID = 0, intManagerID = 0, intLeadStaffID = 0;
		/// <summary>
		/// Defaults to "No" and can only be changed through the write-only DraftBilling property.
		/// </summary>
		string strDraftBilling = "No";
		int intSalesControlID;
		int intVATControlID;
		int intBillRaisedCont;
		int intWIPBilledCont;
		bool boolRelateUser;
        bool boolIsLink;
		int intTemplateID = 0;
        int intID = 0;
        string strConnStr;

		/// <summary>
		/// Previous allocation and discount amounts, kept apart from AllocAmount and DiscAmount so
		/// both old and new figures can be held at once; both start at zero.
		/// </summary>
		double dblPrevAllocAmount = 0, dblPrevDiscAmount = 0;
        double dblCurrencyFactor = 0;
		System.Collections.ArrayList WipIDs = new System.Collections.ArrayList();

        string strYearFlag;
        /// <summary>
        /// Convert.ToDateTime on a null string returns DateTime.MinValue, so VATDate starts at year
        /// 1 until a caller sets it.
        /// </summary>
        DateTime dtVATDate = System.Convert.ToDateTime((string)null);

        string strEnhancedLinkedClientFunction;

		string strInvType="", strInvSubType="";
		string strBillType="";

        /// <summary>
        /// Auto-property with no backing field; it stays null until a caller assigns a table.
        /// </summary>
        public DataTable JobDataTable { get; set; }
        /// <summary>
        /// Exposes intID; DeleteAllocation uses it as the ADJID to delete, which is a separate key
        /// from TranID.
        /// </summary>
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }
        public BillCreditNotePosting()
        {
        }
        public string ConnStr
        {
            get { return strConnStr; }
            set { strConnStr = value; }
        }
        /// <summary>
        /// Auto-property written as CONVERSIONRATE by UpdateBill; it is separate from
        /// CurrencyFactor, which has its own field.
        /// </summary>
        public double ConversionRate { get; set; }
        /// <summary>
        /// TranID selects the JOURNAL rows that DeleteBill, DeleteBillCreditNote and UpdateBill
        /// touch, and IsBillAdjust reads the same value through its field.
        /// </summary>
        public int TranID
        {
            get { return intTranID; }
            set { intTranID = value; }
        }
        public string Mode
        {
            get { return strMode; }
            set { strMode = value; }
        }
        public string DocNo
        {
            get { return strDocNo; }
            set { strDocNo = value; }
        }
        public string RefNo
        {
            get { return strRefNo; }
            set { strRefNo = value; }
        }
        public DateTime TranDate
        {
            get { return dtTranDate; }
            set { dtTranDate = value; }
        }

        public int PeriodNo
        {
            get { return intPeriodNo; }
            set { intPeriodNo = value; }
        }
        public string PeriodDesc
        {
            get { return strPeriodDesc; }
            set { strPeriodDesc = value; }
        }
        public string TranType
        {
            get { return strTranType; }
            set { strTranType = value; }
        }
        public string TranSubType
        {
            get { return strTranSubType; }
            set { strTranSubType = value; }
        }

		public string ClientLink
		{
			get {return strClientLink;}
			set {strClientLink=value;}
		}
		public int ParentClientID
		{
			get	{	return intParentClientID; }
			set	{	intParentClientID=value; }
		}
		public int ClientID
		{
			get	{	return intClientID;	}
			set	{	intClientID=value;	}
		}
		public int JobID
		{
			get {return intJobID;}
			set {intJobID=value;}
		}
        public int NominalID
        {
            get { return intNominalID; }
            set { intNominalID = value; }
        }
        public int AnalysisID
        {
            get { return intAnalysisID; }
            set { intAnalysisID = value; }
        }

        public int CostCentreID
        {
            get { return intCostCentreID; }
            set { intCostCentreID = value; }
        }
        public int SuspenCostCentreID
        {
            get { return intSuspenCentreID; }
            set { intSuspenCentreID = value; }
        }
        public string UseCostCentre
        {
            get { return strUseCostCentre; }
            set { strUseCostCentre = value; }
        }
        public double Debit
        {
            get { return dblDebit; }
            set { dblDebit = value; }
        }
        /// <summary>
        /// UpdateBill does not write this value: it always stores CREDIT as NetAmount plus
        /// VATAmount and DEBIT as 0.
        /// </summary>
        public double Credit
        {
            get { return dblCredit; }
            set { dblCredit = value; }
        }
        public double NetAmount
        {
            get { return dblNetAmount; }
            set { dblNetAmount = value; }
        }
        public double VATAmount
        {
            get { return dblVATAmount; }
            set { dblVATAmount = value; }
        }
        public double GrossAmount
        {
            get { return dblGrossAmount; }
            set { dblGrossAmount = value; }
        }
        /// <summary>
        /// UpdateBill stores this amount negated, so 50 here becomes -50 in ALLOCAMOUNT.
        /// </summary>
        public double AllocAmount
        {
            get { return dblAllocAmount; }
            set { dblAllocAmount = value; }
        }
        public double WIPAllocAmount
        {
            get { return dblWIPAllocAmount; }
            set { dblWIPAllocAmount = value; }
        }
        public double Balance
        {
            get { return dblBalance; }
            set { dblBalance = value; }
        }
        public int VATID
        {
            get { return intVATID; }
            set { intVATID = value; }
        }
        public int VATRefID
        {
            get { return intVATRefID; }
            set { intVATRefID = value; }
        }
        public string VATCode
        {
            get { return strVATCode; }
            set { strVATCode = value; }
        }
        public double VATRate
        {
            get { return dblVATRate; }
            set { dblVATRate = value; }
        }

        public double DiscAmount
        {
            get { return dblDiscAmount; }
            set { dblDiscAmount = value; }
        }
        public string Reconciled
        {
            get { return strReconciled; }
            set { strReconciled = value; }
        }
        public DateTime ReconcileDate
        {
            get { return dtReconcileDate; }
            set { dtReconcileDate = value; }
        }
        /// <summary>
        /// Must not be null before UpdateBill runs, because UpdateBill reads its Length and that
        /// exception is not a SqlException, so it is not caught there.
        /// </summary>
        public string Narration
        {
            get { return strNarration; }
            set { strNarration = value; }
        }
        public string RecoveryNarration
        {
            get { return strRecoveryNarration; }
            set { strRecoveryNarration = value; }
        }
        public string SplitNarration
        {
            get { return strSplitNarration; }
            set { strSplitNarration = value; }
        }

		public string AddEditMode
		{
			get { return strAddEditMode; }
			set { strAddEditMode = value; }
		}
		public bool IsSplitted 
		{
			get {return boolIsSplitted;}
			set {boolIsSplitted = value;}
		}
		public bool IsJobSplitted 
		{
			get {return boolIsJobSplitted;}
			set { boolIsJobSplitted = value;}
		}
		
		public string ProcessFlag
		{
			get {return strProcessFlag;}
			set {strProcessFlag = value;}
		}
		
		public string ProformaBill
		{
			get { return strProformaBill;}
			set { strProformaBill=value; }
		}
		public string IgnoreWIP
		{
			get{return strIgnoreWIP;}
			set{strIgnoreWIP=value;}
		}

		/// <summary>
		/// Write-only; nothing in this class reads strDraftBilling back through a getter.
		/// </summary>
		public string DraftBilling
		{
			set{strDraftBilling=value;}
		}
		public string CurrentStatus
		{
			get{return strCurrentStatus;}
			set{strCurrentStatus=value;}
		}
		public int DraftedByID
		{
			get{return intDraftedByID;}
			set{intDraftedByID=value;}
		}
		/// <summary>
		/// For this date and the review, approve and sign-off dates, a year of 1, which is the
		/// DateTime default, is written to the database as NULL by UpdateBill.
		/// </summary>
		public DateTime DraftDate
		{
			get{return dtDraftDate;}
			set{dtDraftDate=value;}
		}
		public int ReviewedByID
		{
			get{return intReviewedByID;}
			set{intReviewedByID=value;}
		}
		public DateTime ReviewDate
		{
			get{return dtReviewDate;}
			set{dtReviewDate=value;}
		}
		public int ApprovedByID
		{
			get{return intApprovedByID;}
			set{intApprovedByID=value;}
		}
		public DateTime ApproveDate
		{
			get{return dtApproveDate;}
			set{dtApproveDate=value;}
		}
		public int SignOffByID
		{
			get{return intSignOffByID;}
			set{intSignOffByID=value;}
		}
		public DateTime SignOffDate
		{
			get{return dtSignOffDate;}
			set{dtSignOffDate=value;}
		}
		public int PartnerID
		{
			get{return intPartnerID;}
			set{intPartnerID=value;}
		}
		public int ManagerID
		{
			get{return intManagerID;}
			set{intManagerID=value;}
		}
		public int LeadStaffID
		{
			get{return intLeadStaffID;}
			set{intLeadStaffID=value;}
		}

		public string FixedBill
		{
			get{return strFixedBill;}
			set {strFixedBill=value;}
		}
		
		public int CreatedBy
		{
			get { return intCreatedBy; }
			set { intCreatedBy = value; }
		}
		public int ComboClientID
		{
			get { return intComboClientID; }
			set { intComboClientID = value; }
		}
		public DateTime CreatedOn
		{
			get	{ return dtCreatedOn; }
			set	{ dtCreatedOn = value; }
		}

		/// <summary>
		/// UpdateBill does not use this value for LASTCHANGEDBY; it writes UserID there and takes
		/// the timestamp from the local clock.
		/// </summary>
		public int LastChangedBy
		{
			get	{ return intLastChangedBy; }
			set	{ intLastChangedBy = value; }
		}
		public DateTime LastChangedOn
		{
			get	{ return dtLastChangedOn; }
			set	{ dtLastChangedOn = value; }
		}
		/// <summary>
		/// When true, InsertWIPData zeroes all VAT fields before InsertWIP runs.
		/// </summary>
		public bool HideVAT
		{
			get	{ return boolHideVAT; }
			set	{ boolHideVAT = value; }
		}

		/// <summary>
		/// UpdateBill writes this value into the NOMINALID column of the master row.
		/// </summary>
		public int SalesControlID
		{
			get	{ return intSalesControlID; }
			set	{ intSalesControlID = value; }
		}
		public int VATControlID
		{
			get	{ return intVATControlID; }
			set	{ intVATControlID = value; }
		}
		public int BillRaisedCont
		{
			get { return intBillRaisedCont; }
			set { intBillRaisedCont = value; }
		}
		public int WIPBilledCont
		{
			get { return intWIPBilledCont; }
			set { intWIPBilledCont = value; }
		}
		
		/// <summary>
		/// Filled with the full text of the SqlException, stack trace included, whenever a query
		/// method catches one.
		/// </summary>
		public string ErrorMsg
		{
			get { return strErrMsg; }
			set { strErrMsg = value; }
		}

		/// <summary>
		/// Must be set before BeginTransaction or IsBillAdjust; both call members on it without a
		/// null check.
		/// </summary>
		public SqlConnection Connection
		{
			get { return sqlConn; }
			set { sqlConn = value; }
		}
		public SqlTransaction SQLTran
		{
			get { return objSQLTran; }
			set { objSQLTran = value; }
		}
		/// <summary>
		/// Written as LASTCHANGEDBY by UpdateBill.
		/// </summary>
		public int UserID
		{
			get { return intUserID; }
			set { intUserID = value; }
		}
		public DataTable AllocationDataTable { get; set; }
		public double PrevAllocAmount
		{
			get { return dblPrevAllocAmount; }
			set { dblPrevAllocAmount = value; }
		}
		public double PrevDiscAmount
		{
			get { return dblPrevDiscAmount; }
			set { dblPrevDiscAmount = value; }
		}
		/// <summary>
		/// A second connection slot with its own backing field; none of the methods shown uses it.
		/// </summary>
		public SqlConnection DelConnection
		{
			get { return sqlDelConn; }
			set { sqlDelConn = value; }
		}
		public bool IsLink
		{
            get { return boolIsLink; }
            set { boolIsLink = value; }
        }
        public bool RelateUser
        {
            get { return boolRelateUser; }
            set { boolRelateUser = value; }
        }
        public int TemplateID
        {
            get { return intTemplateID; }
            set { intTemplateID = value; }
        }
        public double CurrencyFactor
        {
            get { return dblCurrencyFactor; }
            set { dblCurrencyFactor = value; }
        }
        public string YearFlag
        {
            get { return strYearFlag; }
            set { strYearFlag = value; }
        }
        public DateTime VATDate
        {
            get { return dtVATDate; }
            set { dtVATDate = value; }
        }

        public string EnhancedLinkedClientFunction
        {
            get { return strEnhancedLinkedClientFunction; }
            set { strEnhancedLinkedClientFunction = value; }
        }

        public string DeletedLogItems
        {
            get { return strDeletedLogItems; }
            set { strDeletedLogItems = value; }
        }
        /// <summary>
        /// Resets a chosen subset of properties to zero, empty or "No"; anything not named here,
        /// such as Narration, TranDate, DiscAmount or the sign-off fields, keeps its earlier value.
        /// VATControlID is cleared twice, which has no extra effect.
        /// </summary>
        public void InitializeData()
        {
            this.UserID = 0;
            this.ID = 0;
            this.TranID = 0;
            this.ClientLink = "";
            this.ParentClientID = 0;
            this.ClientID = 0;
            this.JobID = 0;
            this.RefNo = "";
            this.DocNo  = "";
            this.PeriodNo = 0;
            this.PeriodDesc = "";
            this.TranType = "";
            this.AnalysisID = 0;

            this.VATID = 0;
            this.VATCode = "";
            this.VATRate = 0;
            this.VATAmount = 0;
            this.NetAmount = 0;
            this.GrossAmount = 0;
            this.AllocAmount = 0;
            this.WIPAllocAmount = 0;
            this.VATControlID = 0;
            this.HideVAT = false;
            this.SalesControlID = 0;
            this.SplitNarration = "";
            this.VATControlID = 0;
            // Written to the field directly, which has the same effect as going through
            // AddEditMode.
            this.strAddEditMode = "";
            this.ProformaBill = "No";
            this.IgnoreWIP = "No";
            this.CreatedBy = 0;
            this.RelateUser = false;
        }
		/// <summary>
		/// Closing an open connection first gives every posting a fresh connection; closing a
		/// SqlConnection also ends any transaction still pending on it, so earlier uncommitted work
		/// is lost.
		/// </summary>
		public void BeginTransaction()
		{
            if (this.Connection.State == System.Data.ConnectionState.Open)
            {
                this.Connection.Close();
            }
            this.Connection.Open();

			// The new transaction is stored in SQLTran, so every later write method enlists in the
			// same unit of work until EndTransaction or a rollback.
			this.SQLTran = this.Connection.BeginTransaction();
        }
		/// <summary>
		/// Only commits; the connection stays open, and calling this after a write method has
		/// returned false fails because that transaction was already rolled back.
		/// </summary>
		public void EndTransaction()
		{
			this.SQLTran.Commit();
		}

        #region Methods

		/// <summary>
		/// Reports whether the credit note's master row already carries a non-zero allocation,
		/// judged by counting matching JOURNAL rows. It runs without SQLTran, so it is meant for
		/// use outside a transaction. A SqlException also yields false, so only a set ErrorMsg
		/// tells a failed query apart from an unadjusted bill.
		/// </summary>
		public bool IsBillAdjust()
		{
			// The wait cursor is restored on both the success path and the SqlException path.
			Cursor.Current = Cursors.WaitCursor;
			bool boolAdjusted=false;
			string strSQL="";

			// Only the 'Master Control' row is checked, because that is where UpdateBill writes
			// ALLOCAMOUNT.
			strSQL = "SELECT COUNT(*) AS CNT FROM JOURNAL WHERE TRANTYPE='Sales Credit Note' AND TRANSUBTYPE='Master Control' ";
			strSQL += "AND TRANID = @TRANID AND ALLOCAMOUNT<>0";
			
			// Opens only a closed connection; it leaves the connection open afterwards, except on
			// error, when it closes it.
			if (this.Connection.State == System.Data.ConnectionState.Closed) 
			{
                this.Connection.Open();
			}
			SqlCommand cmdBillAdjusted = new SqlCommand(strSQL, this.Connection);
			try
			{
				SqlDataReader drBill = null;
				cmdBillAdjusted.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				cmdBillAdjusted.Parameters["@TRANID"].Value = intTranID;
				drBill = cmdBillAdjusted.ExecuteReader();
				// COUNT(*) returns exactly one row, so the loop runs once; a count of 3, for
				// example, passes the > 0 test and the method returns true.
				while (drBill.Read())
				{
					if (!(drBill["CNT"] == System.DBNull.Value))
					{
						if (int.Parse(drBill["CNT"].ToString()) > 0)
						{
							boolAdjusted = true;
							break;
						}
					} 
				} 
				drBill.Close();
				Cursor.Current = Cursors.Default;
				cmdBillAdjusted.Dispose();
				return boolAdjusted;
			} 
			catch (SqlException sqlErr)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg = sqlErr.ToString();
                // Closing here also drops any transaction a caller may have left open on this
                // connection.
                this.Connection.Close();

				cmdBillAdjusted.Dispose();
				return false;
			}			
		}

		/// <summary>
		/// Removes the Analysis, VAT and Control rows of this credit note but keeps the 'Master
		/// Control' row, so UpdateBill can then rewrite the master row in place under the same
		/// TranID.
		/// </summary>
		public bool DeleteBill()
		{
			SqlCommand objSQLComm=null;
			try
			{
				string strSQL = "DELETE FROM JOURNAL WHERE TRANID = @TRANID AND TRANTYPE='Sales Credit Note' AND TRANSUBTYPE IN('Analysis', 'VAT', 'Control')";
                objSQLComm = new SqlCommand(strSQL, this.Connection);
                
                // Without the transaction the command would be rejected, because the connection
                // has an open transaction, and the delete would not roll back with the rest of the
                // posting.
                objSQLComm.Transaction = SQLTran; 

                objSQLComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQLComm.Parameters["@TRANID"].Value = TranID;
                objSQLComm.ExecuteNonQuery();
				return true;
			} 
			catch (SqlException sqlErr)
			{
				ErrorMsg = sqlErr.ToString();
				// A rollback here ends SQLTran, so after a false return the caller cannot commit
				// and must start a new transaction.
				SQLTran.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Removes every JOURNAL row of type 'Sales Credit Note' for this TranID, the master row
		/// included, unlike DeleteBill.
		/// </summary>
		public bool DeleteBillCreditNote()
		{
			SqlCommand objSQLComm=null;
			try
			{
				string strSQL = "DELETE FROM JOURNAL WHERE TRANID = @TRANID AND TRANTYPE='Sales Credit Note'";
                objSQLComm = new SqlCommand(strSQL, this.Connection);
                objSQLComm.Transaction = SQLTran; 

                objSQLComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQLComm.Parameters["@TRANID"].Value = TranID;
                objSQLComm.ExecuteNonQuery();
				return true;
			} 
			catch (SqlException sqlErr)
			{
				ErrorMsg = sqlErr.ToString();
				SQLTran.Rollback();
				return false;
			}
		}
		
		/// <summary>
		/// Deletes allocation rows keyed by ADJID = ID inside SQLTran; ID must be set, or the rows
		/// for ADJID 0 are targeted.
		/// </summary>
		public bool DeleteAllocation()
		{
			SqlCommand objSQLComm=new SqlCommand("", this.Connection);
            objSQLComm.Transaction = SQLTran;
            // The command is new, so this clear has nothing to remove.
            objSQLComm.Parameters.Clear();

			try
			{
				string strSQL = "DELETE FROM ALLOCATION WHERE ADJID = @ADJID";
				objSQLComm.CommandText = strSQL;
                objSQLComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQLComm.Parameters["@ADJID"].Value = ID;
                objSQLComm.ExecuteNonQuery();
				return true;
			} 
			catch (SqlException sqlErr)
			{
				ErrorMsg = sqlErr.ToString();
				SQLTran.Rollback();
				objSQLComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Rewrites only the 'Master Control' JOURNAL row of this credit note from the current
		/// properties, inside SQLTran. With Net 100 and VAT 20 it stores DEBIT 0, CREDIT 120 and
		/// GROSSAMOUNT 120. When bolSplit is true, ANALYSISID and the VAT id, code and rate on this
		/// row are written as 0, "" and 0, but VATAMOUNT is still stored.
		/// </summary>
		public bool UpdateBill(bool bolSplit)
		{
			SqlCommand objSQLComm=null;
            try
            {
                string strSQL = "UPDATE JOURNAL SET TRANDATE=@TRANDATE,PERIODNO=@PERIODNO,DEBIT=@DEBIT,CREDIT=@CREDIT,";
                strSQL += "CLIENTID=@CLIENTID, JOBID=@JOBID, DOCNO=@DOCNO, REFNO=@REFNO, NETAMOUNT=@NETAMOUNT,";
                strSQL += "VATAMOUNT=@VATAMOUNT, ALLOCAMOUNT=@ALLOCAMOUNT,";
                strSQL += "GROSSAMOUNT=@GROSSAMOUNT, VATID=@VATID, VATCODE=@VATCODE,";
                strSQL += "VATRATE=@VATRATE, NARRATION=@NARRATION,NOMINALID=@NOMINALID,ANALYSISID=@ANALYSISID,PROFORMABILL=@PROFORMABILL,IGNOREWIP=@IGNOREWIP,CurrentStatus=@CurrentStatus,DraftedByID=@DraftedByID,DraftDate=@DraftDate,ReviewedByID=@ReviewedByID,ReviewDate=@ReviewDate,ApprovedByID=@ApprovedByID,ApproveDate=@ApproveDate,SignOffByID=@SignOffByID,SignOffDate=@SignOffDate,PartnerID=@PartnerID,ManagerID=@ManagerID,LeadStaffID=@LeadStaffID,";
                strSQL += "FIXEDBILL=@FIXEDBILL, TEMPLATEID=@TEMPLATEID, LASTCHANGEDBY = @LASTCHANGEDBY, LASTCHANGEDON = @LASTCHANGEDON,CONVERSIONRATE = @CONVERSIONRATE ";
                // The WHERE clause limits the update to the master row; the Analysis, VAT and
                // Control rows are not touched here.
                strSQL += "WHERE TRANID = @TRANID AND ";
                strSQL += "TRANTYPE='Sales Credit Note' AND TRANSUBTYPE ='Master Control'";

                objSQLComm = new SqlCommand(strSQL, this.Connection);
                objSQLComm.Transaction = SQLTran;

                objSQLComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                // The TRANTYPE, TRANSUBTYPE and BALANCE parameters are added and filled but the
                // SQL text does not reference them, so those columns are not changed by this
                // statement.
                objSQLComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@VATCODE", SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@VATRATE", SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@FIXEDBILL", SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@PROFORMABILL", SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@IGNOREWIP", SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@CurrentStatus", SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@DraftedByID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@DraftDate", SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@ReviewedByID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@ReviewDate", SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@ApprovedByID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@ApproveDate", SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@SignOffByID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@SignOffDate", SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@PartnerID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@ManagerID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@LeadStaffID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@TEMPLATEID", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));
				objSQLComm.Parameters["@TRANID"].Value = TranID;
                objSQLComm.Parameters["@CLIENTID"].Value = ClientID;
                objSQLComm.Parameters["@JOBID"].Value = JobID;
                objSQLComm.Parameters["@TRANTYPE"].Value = "Sales Credit Note";
                objSQLComm.Parameters["@TRANSUBTYPE"].Value = "Master Control";
                objSQLComm.Parameters["@NOMINALID"].Value = SalesControlID;
                // A split credit note spreads its analysis over several lines, so the master row
                // keeps analysis id 0 instead of a single analysis.
                if (!bolSplit)
                    objSQLComm.Parameters["@ANALYSISID"].Value = this.AnalysisID;
                else
                    objSQLComm.Parameters["@ANALYSISID"].Value = 0;
                objSQLComm.Parameters["@DEBIT"].Value = 0;
                // The credit side of the master row is the gross total, for example 100 + 20 =
                // 120.
                objSQLComm.Parameters["@CREDIT"].Value = NetAmount + VATAmount;
                objSQLComm.Parameters["@DOCNO"].Value = DocNo;
                objSQLComm.Parameters["@REFNO"].Value = RefNo;
                objSQLComm.Parameters["@VATAMOUNT"].Value = VATAmount;
                // The allocation is stored with its sign flipped, so 50 becomes -50.
                objSQLComm.Parameters["@ALLOCAMOUNT"].Value = (-1) * this.dblAllocAmount;
                // The narration is cut to its first 2048 characters before saving; a shorter one
                // is stored as it is.
                if (Narration.Length > 2048)
                    objSQLComm.Parameters["@NARRATION"].Value = Narration.Substring(0, 2048);
                else
                    objSQLComm.Parameters["@NARRATION"].Value = Narration;
                objSQLComm.Parameters["@TRANDATE"].Value = TranDate;
                objSQLComm.Parameters["@PERIODNO"].Value = PeriodNo;
                if (!bolSplit)
                {
                    objSQLComm.Parameters["@VATID"].Value = VATID;
                    objSQLComm.Parameters["@VATCODE"].Value = VATCode;
                    objSQLComm.Parameters["@VATRATE"].Value = VATRate;
                }
                else
                {
                    objSQLComm.Parameters["@VATID"].Value = 0;
                    objSQLComm.Parameters["@VATCODE"].Value = "";
                    objSQLComm.Parameters["@VATRATE"].Value = 0;
                }
                objSQLComm.Parameters["@NETAMOUNT"].Value = NetAmount;
                objSQLComm.Parameters["@GROSSAMOUNT"].Value = NetAmount + VATAmount;
                objSQLComm.Parameters["@BALANCE"].Value = NetAmount + VATAmount;
                objSQLComm.Parameters["@fixedbill"].Value = FixedBill;

                // This replaces an empty ProformaBill on the object itself, not only in the
                // parameter, so the property reads "No" afterwards.
                if (ProformaBill == "")
                    ProformaBill = "No";
                objSQLComm.Parameters["@PROFORMABILL"].Value = ProformaBill;
                objSQLComm.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                objSQLComm.Parameters["@CurrentStatus"].Value = CurrentStatus;
                objSQLComm.Parameters["@DraftedByID"].Value = DraftedByID;
                // A year of 1 means the date was never set, so the column is written as NULL
                // rather than 01/01/0001, which the SQL DATETIME type cannot hold.
                if (DraftDate.Year == 1)
                    objSQLComm.Parameters["@DraftDate"].Value = System.DBNull.Value;
                else
                    objSQLComm.Parameters["@DraftDate"].Value = DraftDate;
                
                objSQLComm.Parameters["@ReviewedByID"].Value = ReviewedByID;
                if (ReviewDate.Year == 1)
                    objSQLComm.Parameters["@ReviewDate"].Value = System.DBNull.Value;
                else
                    objSQLComm.Parameters["@ReviewDate"].Value = ReviewDate;
                
                objSQLComm.Parameters["@ApprovedByID"].Value = ApprovedByID;
                if (ApproveDate.Year == 1)
                    objSQLComm.Parameters["@ApproveDate"].Value = System.DBNull.Value;
                else
                    objSQLComm.Parameters["@ApproveDate"].Value = ApproveDate;
                
                objSQLComm.Parameters["@SignOffByID"].Value = SignOffByID;
                if (SignOffDate.Year == 1)
                    objSQLComm.Parameters["@SignOffDate"].Value = System.DBNull.Value;
                else
                    objSQLComm.Parameters["@SignOffDate"].Value = SignOffDate;
                
                objSQLComm.Parameters["@PartnerID"].Value = PartnerID;
                objSQLComm.Parameters["@ManagerID"].Value = ManagerID;
                objSQLComm.Parameters["@LeadStaffID"].Value = LeadStaffID;
                objSQLComm.Parameters["@TEMPLATEID"].Value = TemplateID;
                objSQLComm.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                // The audit user comes from UserID, and the timestamp is the local clock at save
                // time, not LastChangedOn.
                objSQLComm.Parameters["@LASTCHANGEDBY"].Value = this.UserID;
                objSQLComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                objSQLComm.ExecuteNonQuery(); 

                return true;
            } 
            catch (SqlException sqlErr)
            {
				ErrorMsg = sqlErr.ToString();
				SQLTran.Rollback();
				return false;
			}
		}

		/// <summary>
		/// When HideVAT is set, clears the VAT id, code, amount, rate, reference id and control id
		/// on this object before InsertWIP runs, so the WIP insert sees no VAT. The cleared values
		/// stay zeroed afterwards.
		/// </summary>
		public void InsertWIPData()
		{
			if (boolHideVAT)
			{
				VATID=0; VATCode="";VATAmount=0;VATRate=0;VATRefID=0;VATControlID=0;
			}
	
			InsertWIP();
		}
		#endregion
	}
}

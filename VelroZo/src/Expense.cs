/*
 * Holds the fields of one expense line and its batch. It reads a batch's expense lines into a
 * display table and deletes a single line inside a transaction. FetchBatchData runs one joined
 * query on Connection, filtered by batch, staff, year prefix, year flag and sub type. It then
 * reshapes each row, looking up a missing cost centre through BrowseConnection or falling back to
 * DefaultCostCode. DeleteData may first call the shared WIP balance updaters, then deletes the
 * line, and commits both together. Connection, and BrowseConnection when rows lack a cost centre,
 * must be set before these calls; SQL failures are reported through ErrorMsg.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using DataTable = System.Data.DataTable;

namespace VelroZo
{
	public partial class Expense
	{
		/// <summary>
		/// Shared by FetchBatchData and DeleteData, and opened on demand when its state is Closed.
		/// DeleteData always closes it before returning. FetchBatchData leaves it open after a
		/// successful read and closes it only when a SqlException is caught.
		/// </summary>
		private SqlConnection sqlConn;
		/// <summary>
		/// Handed to a GenerateTimesheet helper by GetCostCentreCode, so it is needed only when a
		/// fetched row has no cost centre of its own but has a job code.
		/// </summary>
		private SqlConnection sqlBrowseConn;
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
		public string ConnStr{get;set;}
		public SqlConnection BrowseConnection
		{
			get
			{	
				return sqlBrowseConn;
			}
			set
			{
				sqlBrowseConn = value;
			}
		}

		private int intID;
		private int intBatchID;
		private string strFilterOption = "C";
		private string strWIPCode = "";
		private string strWIPDescription = "";
		/// <summary>
		/// This field and dtBatchEndDate are written through ref parameters by the timesheet helper
		/// in SetBatchDate.
		/// </summary>
		private System.DateTime dtBatchStartDate;
		private System.DateTime dtBatchEndDate;
		private string strTranType;
		private string strSubTranType;
		private string strBatchType = "";
		private string strBatchNo;
		private int intStaffID;
		private System.DateTime dtPostDate;
		private string strRefNo;
		private double dblAccUnits;
		private double dblBatchTotal;
		private double dblCheckTotal;
		private string strChequeNo;
		private string strNarration;
		private System.DateTime dtTranDate;
		private int intClientID;
		private int intJobID;
		private int intCostID;
		private int intWIPDrID;
		private int intWIPCrID;
		private int intActivityID;
		private double dblUnits;
		private int intRateID;
		private double dblRate;
		private double dblNetAmount;
		private double dblDiscPercent;
		private double dblDiscAmount;
		private double dblSurchargePercent;
		private double dblSurchargeAmount;
		private double dblCap;
		private double dblGrossAmount;
		private double dblCostGrossAmount;
		private double dblCostNetAmount;
		private double dblCostVATAmount;
		private double dblMarkupPercent;
		private double dblMarkupAmount;

		private double dblCostRate;
		private double dblCostAmount;
		private double dblBalance;
		private string strPassed;
		private string strExpenseType;
		private string strRateSource;
		private string strStaffName;
		private int intGradeID;
		private int intLogonUser;
		System.Collections.ArrayList WipIDs = new System.Collections.ArrayList();

		private string strVATCode;
		private double dblVATRate;
		private double dblVATAmount;
		private int intYrPrefix;
		private string strErrMsg;
		private double dblControlAmount;
		private string strAction;
		/// <summary>
		/// SetBatchDate passes this and PracticeEndDate to the timesheet helper, which uses them to
		/// bound the computed batch dates.
		/// </summary>
		public System.DateTime PracticeStartDate;
		public System.DateTime PracticeEndDate;
		/// <summary>
		/// Last fallback for a row's cost code in FetchBatchData, used when neither the row nor its
		/// job yields a non-empty code.
		/// </summary>
		private string strDefaultCostCode;

		/// <summary>
		/// Every field keeps its default or initializer, such as strFilterOption "C" and empty WIP
		/// and batch-type strings. Connection must be assigned before any method that touches the
		/// database.
		/// </summary>
		public Expense()
		{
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
		
		public int BatchID
		{
			get
			{	
				return intBatchID;
			}
			set
			{
				intBatchID = value;
			}
		}
		
		public string WIPCode
		{
			get
			{	
				return strWIPCode;
			}
			set
			{
				strWIPCode = value;
			}
		}

		public string WIPDescription
		{
			get
			{	
				return strWIPDescription;
			}
			set
			{
				strWIPDescription = value;
			}
		}

		public string BatchType
		{
			get
			{	
				return strBatchType;
			}
			set
			{
				strBatchType = value;
			}
		}
		
		public string BatchNo
		{
			get
			{	
				return strBatchNo;
			}
			set
			{
				strBatchNo = value;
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
		
		public string SubTranType
		{
			get
			{	
				return strSubTranType;
			}
			set
			{
				strSubTranType = value;
			}
		}
		
		public int StaffID
		{
			get
			{	
				return intStaffID;
			}
			set
			{
				intStaffID = value;
			}
		}
		
		public System.DateTime PostDate
		{
			get
			{	
				return dtPostDate;
			}
			set
			{
				dtPostDate = value;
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
		
		public double AccUnits
		{
			get
			{	
				return dblAccUnits;
			}
			set
			{
				dblAccUnits = value;
			}
		}
		
		public double BatchTotal
		{
			get
			{	
				return dblBatchTotal;
			}
			set
			{
				dblBatchTotal = value;
			}
		}
		public int CostID
		{
			get
			{	
				return intCostID;
			}
			set
			{
				intCostID = value;
			}
		}

		public double CheckTotal
		{
			get
			{	
				return dblCheckTotal;
			}
			set
			{
				dblCheckTotal = value;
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
		
		public string ChequeNo
		{
			get
			{	
				return strChequeNo;
			}
			set
			{
				strChequeNo = value;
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
		
		public int WIPDrID
		{
			get
			{	
				return intWIPDrID;
			}
			set
			{
				intWIPDrID = value;
			}
		}

		public int WIPCrID
		{
			get
			{	
				return intWIPCrID;
			}
			set
			{
				intWIPCrID = value;
			}
		}

		public int ActivityID
		{
			get
			{	
				return intActivityID;
			}
			set
			{
				intActivityID = value;
			}
		}
		
		public double Units
		{
			get
			{	
				return dblUnits;
			}
			set
			{
				dblUnits = value;
			}
		}
		
		public int RateID
		{
			get
			{	
				return intRateID;
			}
			set
			{
				intRateID = value;
			}
		}
		
		public double Rate
		{
			get
			{	
				return dblRate;
			}
			set
			{
				dblRate = value;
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
		
		public double DiscPercent
		{
			get
			{	
				return dblDiscPercent;
			}
			set
			{
				dblDiscPercent = value;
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
		
		public double SurchargePercent
		{
			get
			{	
				return dblSurchargePercent;
			}
			set
			{
				dblSurchargePercent = value;
			}
		}
		
		public double SurchargeAmount
		{
			get
			{	
				return dblSurchargeAmount;
			}
			set
			{
				dblSurchargeAmount = value;
			}
		}
		
		public double Cap
		{
			get
			{	
				return dblCap;
			}
			set
			{
				dblCap = value;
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
		public double CostGrossAmount
		{
			get
			{	
				return dblCostGrossAmount;
			}
			set
			{
				dblCostGrossAmount = value;
			}
		}
		public double CostNetAmount
		{
			get
			{	
				return dblCostNetAmount;
			}
			set
			{
				dblCostNetAmount = value;
			}
		}
		public double CostVATAmount
		{
			get
			{	
				return dblCostVATAmount;
			}
			set
			{
				dblCostVATAmount = value;
			}
		}
		public double MarkupPercent
		{
			get
			{	
				return dblMarkupPercent;
			}
			set
			{
				dblMarkupPercent = value;
			}
		}
		public double MarkupAmount
		{
			get
			{	
				return dblMarkupAmount;
			}
			set
			{
				dblMarkupAmount = value;
			}
		}

		public double CostRate
		{
			get
			{	
				return dblCostRate;
			}
			set
			{
				dblCostRate = value;
			}
		}
		
		public double CostAmount
		{
			get
			{	
				return dblCostAmount;
			}
			set
			{
				dblCostAmount = value;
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
		
		public string Passed
		{
			get
			{	
				return strPassed;
			}
			set
			{
				strPassed = value;
			}
		}
		
		public string ExpenseType
		{
			get
			{	
				return strExpenseType;
			}
			set
			{
				strExpenseType = value;
			}
		}
		
		public string RateSource
		{
			get
			{	
				return strRateSource;
			}
			set
			{
				strRateSource = value;
			}
		}
		
		public string StaffName
		{
			get
			{	
				return strStaffName;
			}
			set
			{
				strStaffName = value;
			}
		}
		
		public int GradeID
		{
			get
			{	
				return intGradeID;
			}
			set
			{
				intGradeID = value;
			}
		}
		
		public int LogonUser
		{
			get
			{	
				return intLogonUser;
			}
			set
			{
				intLogonUser = value;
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
		
		public int YrPrefix
		{
			get
			{	
				return intYrPrefix;
			}
			set
			{
				intYrPrefix = value;
			}
		}

		/// <summary>
		/// Write-only: the value replaces the initial "C" held in strFilterOption.
		/// </summary>
		public string FilterOption
		{
			set{strFilterOption = value;}
		}

		/// <summary>
		/// Set from the SqlException message by FetchBatchData and DeleteData, and copied from the
		/// timesheet helper by GetCostCentreCode. No method here clears it on success, so it can
		/// still hold a message from an earlier call.
		/// </summary>
		public string ErrorMsg
		{
			get {return strErrMsg;}
			set {strErrMsg = value;}
		}

		public double ControlAmount
		{
			get{return dblControlAmount;}
			set{dblControlAmount = value;}
		}
		public string DefaultCostCode
		{
			get{return strDefaultCostCode;}
			set{strDefaultCostCode=value;}
		}
		public string Action
		{
			get{return strAction;}
			set{strAction = value;}
		}
		
		/// <summary>
		/// Returns one table row per matching WIP line, or null when a SqlException occurs, with
		/// the message left in ErrorMsg. DateFormat shapes only the TranDate text. YearFlag is
		/// bound straight to the query's year flag filter. The filters are intBatchID, intStaffID,
		/// intYrPrefix and strSubTranType, and strExpenseType picks which staff filter applies.
		/// </summary>
		public DataTable FetchBatchData(string DateFormat, string YearFlag)
		{
			Cursor.Current = Cursors.WaitCursor;
			var dt = new DataTable();
			var strSQL  = "";
			// Direct expenses are limited to the set staff member through @STAFFID. Any other
			// expense type matches only lines stored with STAFFID = 0.
			if (strExpenseType == "Direct") 
			{
				strSQL = "select E.*, C.CODE AS CLIENTCODE, C.CLIENTTYPE, N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE,W.MarkupPercent as DefaultMarkupPercent,W.Description as WIPDescription,'N' as MarkupChanged, A.DESCRIPTION AS ACTIVITYDESC, CC.CODE AS COSTCODE FROM WIP E LEFT OUTER JOIN CLIENT C ON  E.CLIENTID = C.ID LEFT OUTER JOIN JOB J ON  E.JOBID = J.ID LEFT OUTER JOIN WIPANALYSIS W ON  E.WIPDrID = W.ID LEFT OUTER JOIN ACTIVITY A ON  E.ACTIVITYID = A.ID LEFT OUTER JOIN COSTCENTRE CC ON  E.COSTCENTREID = CC.ID LEFT JOIN NAME N ON  C.NAMEID = N.ID WHERE E.BATCHID = @BATCHID AND E.STAFFID = @STAFFID AND TRANTYPE = @TRANTYPE AND YRPREFIX = @YRPREFIX AND YEARFLAG = @YEARFLAG ";
			}
			else 
			{
				strSQL = "select E.*, C.CODE AS CLIENTCODE, C.CLIENTTYPE, N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE,W.MarkupPercent as DefaultMarkupPercent,W.Description as WIPDescription,'N' as MarkupChanged, A.DESCRIPTION AS ACTIVITYDESC, CC.CODE AS COSTCODE FROM WIP E LEFT OUTER JOIN CLIENT C ON  E.CLIENTID = C.ID LEFT OUTER JOIN JOB J ON  E.JOBID = J.ID LEFT OUTER JOIN WIPANALYSIS W ON  E.WIPDrID = W.ID LEFT OUTER JOIN ACTIVITY A ON  E.ACTIVITYID = A.ID LEFT OUTER JOIN COSTCENTRE CC ON  E.COSTCENTREID = CC.ID LEFT JOIN NAME N ON  C.NAMEID = N.ID WHERE E.BATCHID = @BATCHID AND E.STAFFID = 0 AND TRANTYPE = @TRANTYPE AND YRPREFIX = @YRPREFIX AND YEARFLAG = @YEARFLAG ";
			}
			

			// An empty sub type matches lines whose TRANSUBTYPE is NULL or blank. The @TRANSUBTYPE
			// parameter is still added below, where that query does not reference it.
			if (strSubTranType == "") strSQL = strSQL + " AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') ";
			else strSQL = strSQL + " AND TRANSUBTYPE = @TRANSUBTYPE ";
			// Rows come back in ascending WIP ID order, which is the order they are added to the
			// table.
			strSQL = strSQL + " ORDER BY E.ID";
			
			var cmd = new SqlCommand(strSQL, Connection);
			
			cmd.Parameters.Add(new SqlParameter("@BATCHID", System.Data.SqlDbType.Int));
			cmd.Parameters["@BATCHID"].Value = intBatchID;
			// @STAFFID is added only for a nonzero staff ID, since the non-Direct query has no
			// placeholder for it.
			if (intStaffID == 0) {} 
			else 
			{
				cmd.Parameters.Add(new SqlParameter("@STAFFID", System.Data.SqlDbType.Int));
				cmd.Parameters["@STAFFID"].Value = intStaffID;
			}
			cmd.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
			// The transaction type is fixed to "Expense" here; the strTranType field plays no part
			// in this query.
			cmd.Parameters["@TRANTYPE"].Value = "Expense";
			cmd.Parameters.Add(new SqlParameter("@YRPREFIX", System.Data.SqlDbType.Int));
			cmd.Parameters["@YRPREFIX"].Value = intYrPrefix;
			cmd.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
			cmd.Parameters["@TRANSUBTYPE"].Value = strSubTranType;
			cmd.Parameters.Add(new SqlParameter("@YearFlag", System.Data.SqlDbType.VarChar));
			cmd.Parameters["@YearFlag"].Value = YearFlag;
			
			SqlDataReader dr = null;
			try
			{
				// The connection is opened only when it is Closed, so a caller can keep it open
				// across several calls.
				if (Connection.State == System.Data.ConnectionState.Closed)
				{
					Connection.Open();
				}
				
				dr = cmd.ExecuteReader();
			
				// The column order here must match the value order in the Rows.Add array below,
				// because rows are added by position. A new or moved column needs the same change
				// in both places. Several numeric fields, such as DiscPercent and Cap, are held as
				// strings. TranDate is a string formatted with DateFormat, while PostDate stays a
				// DateTime.
				dt.Columns.Add("ID",System.Type.GetType("System.String"));
				dt.Columns.Add("BatchID",System.Type.GetType("System.String"));
				dt.Columns.Add("BatchNo",System.Type.GetType("System.String"));
				dt.Columns.Add("StaffID",System.Type.GetType("System.String"));
				dt.Columns.Add("PostDate",System.Type.GetType("System.DateTime"));
				dt.Columns.Add("RefNo",System.Type.GetType("System.String"));
				dt.Columns.Add("BatchTotal",System.Type.GetType("System.String"));
				dt.Columns.Add("CheckTotal",System.Type.GetType("System.String"));
				dt.Columns.Add("ChequeNo",System.Type.GetType("System.String"));
				dt.Columns.Add("Narration",System.Type.GetType("System.String"));
				dt.Columns.Add("TranDate",System.Type.GetType("System.String"));
				dt.Columns.Add("ClientCode",System.Type.GetType("System.String"));
				dt.Columns.Add("JobCode",System.Type.GetType("System.String"));
				dt.Columns.Add("CostCode",System.Type.GetType("System.String"));
				dt.Columns.Add("WIPDrCode",System.Type.GetType("System.String"));
				dt.Columns.Add("Units",System.Type.GetType("System.Double"));
				dt.Columns.Add("Rate",System.Type.GetType("System.Double"));
				dt.Columns.Add("NetAmount",System.Type.GetType("System.Double"));
				dt.Columns.Add("DiscPercent",System.Type.GetType("System.String"));
				dt.Columns.Add("DiscAmount",System.Type.GetType("System.String"));
				dt.Columns.Add("SurchargePercent",System.Type.GetType("System.String"));
				dt.Columns.Add("SurchargeAmount",System.Type.GetType("System.String"));
				dt.Columns.Add("Cap",System.Type.GetType("System.String"));
				dt.Columns.Add("GrossAmount",System.Type.GetType("System.Double"));
				dt.Columns.Add("CostRate",System.Type.GetType("System.String"));
				dt.Columns.Add("CostAmount",System.Type.GetType("System.String"));
				dt.Columns.Add("Balance",System.Type.GetType("System.String"));
				dt.Columns.Add("VATCode",System.Type.GetType("System.String"));
				dt.Columns.Add("VATRate",System.Type.GetType("System.Double"));
				dt.Columns.Add("VATAmount",System.Type.GetType("System.Double"));
				// A real checkbox-style boolean, derived below from the stored text "Yes".
				dt.Columns.Add("Passed",System.Type.GetType("System.Boolean"));
				dt.Columns.Add("ExpenseType",System.Type.GetType("System.String"));
				dt.Columns.Add("CreatedBy",System.Type.GetType("System.String"));
				dt.Columns.Add("CreatedOn",System.Type.GetType("System.String"));
				dt.Columns.Add("LastChangedBy",System.Type.GetType("System.String"));
				dt.Columns.Add("LastChangedOn",System.Type.GetType("System.String"));
				dt.Columns.Add("Name",System.Type.GetType("System.String"));
				dt.Columns.Add("IsProspect",System.Type.GetType("System.String"));
				dt.Columns.Add("CostGrossAmount",System.Type.GetType("System.Double"));
				dt.Columns.Add("CostNetAmount",System.Type.GetType("System.Double"));
				dt.Columns.Add("CostVATAmount",System.Type.GetType("System.Double"));
				dt.Columns.Add("MarkupPercent",System.Type.GetType("System.Double"));
				dt.Columns.Add("MarkupAmount",System.Type.GetType("System.Double"));
				dt.Columns.Add("DefaultMarkupPercent",System.Type.GetType("System.Double"));
				dt.Columns.Add("WIPDescription",System.Type.GetType("System.String"));
				dt.Columns.Add("MarkupChanged",System.Type.GetType("System.String"));
				
				while ( dr.Read() ) 
				{
					// Convert.ToDateTime with null gives DateTime.MinValue, so an empty date
					// column stays at MinValue. This local shadows the dtPostDate field, so
					// reading rows never changes the object's own post date; the same holds for
					// dtTranDate.
					DateTime dtPostDate= Convert.ToDateTime(null);
					if (dr["POSTDATE"].ToString().Length > 0)
						dtPostDate = Convert.ToDateTime(dr["POSTDATE"].ToString());
					DateTime dtTranDate= Convert.ToDateTime(null);
					if (dr["TranDate"].ToString().Length > 0)
						dtTranDate = Convert.ToDateTime(dr["TranDate"].ToString());
					DateTime dtCreatedOn= Convert.ToDateTime(null);
					if (dr["CreatedOn"].ToString().Length > 0)
						dtCreatedOn = Convert.ToDateTime(dr["CreatedOn"].ToString());
					DateTime dtLastChangedOn= Convert.ToDateTime(null);
					if (dr["LastChangedOn"].ToString().Length > 0)
						dtLastChangedOn = Convert.ToDateTime(dr["LastChangedOn"].ToString());

					var strIsProspect = "No";
					// Trim lets a padded stored value still compare equal to "Prospect"; any other
					// client type, or no client, shows "No".
					if (dr["CLIENTTYPE"].ToString().Trim() == "Prospect")
						strIsProspect = "Yes"; 

					bool blnPassed;
					// Only the exact text "Yes" counts as passed. "yes", NULL or anything else
					// gives false.
					if (dr["Passed"].ToString() == "Yes") 
					{
						blnPassed = true;
					}
					else 
					{
						blnPassed = false;
					}

					// The display form joins the code and the rate with the culture's "n" format.
					// For example, code "S" with rate 20 becomes "S 20.00%". A blank code is left
					// blank. VATRate is converted without a DBNull check, so the column must hold
					// a value.
					var strVATCode = dr["VATCode"].ToString();
					var dblVATRate = Convert.ToDouble(dr["VATRate"]);
					if (dr["VATCode"].ToString() != "" ) 
					{
						strVATCode = dr["VATCode"].ToString() + " " + dblVATRate.ToString("n") + "%";
					}
					// The cost code falls back in three steps. The row's own cost centre is used
					// first. If that is blank and the row has a job, GetCostCentreCode looks up
					// the job's code, and a blank result then falls to strDefaultCostCode. A row
					// with no job goes straight to strDefaultCostCode. The job lookup runs once
					// for each such row.
					var strCostCode = dr["COSTCODE"].ToString();
					if (dr["CostCode"].ToString() == "") 
					{
						//Get cost code from job
						if (dr["JobCode"].ToString() != "") 
						{
							strCostCode = GetCostCentreCode(Convert.ToInt32(dr["JOBID"].ToString()));
							if (strCostCode == "")
								strCostCode = strDefaultCostCode;
						} 
						else 
						{
							strCostCode = strDefaultCostCode;
						}
					}

					// These locals shadow the same-named fields. Each nullable cost and markup
					// column stays 0 when it is DBNull and is otherwise parsed from its text.
					var dblCostGrossAmount = 0D;
					var dblCostNetAmount = 0D;
					var dblCostVATAmount = 0D;
					var dblMarkupPercent = 0D;
					var dblMarkupAmount = 0D;
					var dblDefaultMarkupPercent = 0D;

					if (dr["CostGrossAmount"] != DBNull.Value) dblCostGrossAmount = Convert.ToDouble(dr["CostGrossAmount"].ToString());
					if (dr["CostNetAmount"] != DBNull.Value) dblCostNetAmount = Convert.ToDouble(dr["CostNetAmount"].ToString());
					if (dr["CostVATAmount"] != DBNull.Value) dblCostVATAmount = Convert.ToDouble(dr["CostVATAmount"].ToString());
					if (dr["MarkupPercent"] != DBNull.Value) dblMarkupPercent = Convert.ToDouble(dr["MarkupPercent"].ToString());
					if (dr["MarkupAmount"] != DBNull.Value) dblMarkupAmount = Convert.ToDouble(dr["MarkupAmount"].ToString());
					if (dr["DefaultMarkupPercent"] != DBNull.Value) dblDefaultMarkupPercent = Convert.ToDouble(dr["DefaultMarkupPercent"].ToString());
					
					// Values are positional and follow the column list above. Units, Rate,
					// NetAmount, GrossAmount, VATRate and VATAmount are parsed without a null
					// check, so those columns must hold numbers.
					dt.Rows.Add(new object[] { 
						dr["ID"].ToString(),
						dr["BatchID"].ToString(),
						dr["BatchNo"].ToString(),
						dr["StaffID"].ToString(),
						dtPostDate,
						dr["RefNo"].ToString(),
						dr["BatchTotal"].ToString(),
						dr["CheckTotal"].ToString(),
						dr["ChequeNo"].ToString(),
						dr["Narration"].ToString(),
						dtTranDate.ToString(DateFormat),
						dr["ClientCode"].ToString(),
						dr["JobCode"].ToString(),
						strCostCode,
						dr["WIPDrCode"].ToString(),
						Convert.ToDouble(dr["Units"].ToString()),
						Convert.ToDouble(dr["Rate"].ToString()),
						Convert.ToDouble(dr["NetAmount"].ToString()),
						dr["DiscPercent"].ToString(),
						dr["DiscAmount"].ToString(),
						dr["SurchargePercent"].ToString(),
						dr["SurchargeAmount"].ToString(),
						dr["Cap"].ToString(),
						Convert.ToDouble(dr["GrossAmount"].ToString()),
						dr["CostRate"].ToString(),
						dr["CostAmount"].ToString(),
						dr["Balance"].ToString(),
						strVATCode, 
						Convert.ToDouble(dr["VATRate"].ToString()),
						Convert.ToDouble(dr["VATAmount"].ToString()),
						blnPassed,
						dr["ExpenseType"].ToString(),
						dr["CreatedBy"].ToString(),
						dtCreatedOn,
						dr["LastChangedBy"].ToString(),
						dtLastChangedOn,
						dr["Name"].ToString(),
						strIsProspect,
						dblCostGrossAmount,
						dblCostNetAmount,
						dblCostVATAmount,
						dblMarkupPercent,
						dblMarkupAmount,
						dblDefaultMarkupPercent,
						dr["WIPDescription"].ToString(),
						dr["MarkupChanged"].ToString() 
					});
				}

				// On success the reader and command are released but Connection is left open for
				// the caller.
				dr.Close();
				cmd.Dispose();

				Cursor.Current = Cursors.Default;

				return dt;
			}
			catch(SqlException SQLexc)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLexc.Message;
				Connection.Close();
				if (dr != null) dr.Close();
				cmd.Dispose();
				return null;
			}
		}
		
		/// <summary>
		/// Deletes the WIP line whose ID is in intID and returns true once committed. If the delete
		/// raises a SqlException, it rolls back, stores the message in ErrorMsg and returns false.
		/// </summary>
		public bool DeleteData()
		{
			var strSQL = "DELETE FROM WIP WHERE ID = " + "@ID";

			SqlCommand command = null;
			SqlTransaction sqltran = null;

			command = new SqlCommand();

			if (Connection.State == System.Data.ConnectionState.Closed)
			{
				Connection.Open();
			}
			// The transaction is started before any balance update, so those updates and the
			// delete commit or roll back as one unit on this connection.
			sqltran = Connection.BeginTransaction();
			
			command.Connection = Connection;
			command.Transaction = sqltran;

			// When GetPass returns "Yes", the three Functions updaters run on this same command,
			// and so in the same transaction. Each receives the line's ID and true, and all of
			// them run before the row is deleted.
			if (GetPass() == "Yes") 
			{
				Functions.UpdateClientWIPBalance(command,intID,true);
				Functions.UpdateJobWIPBalance(command,intID,true);
				Functions.UpdateWIPAnalBalance(command,intID,true);
			}

			// The command is reused after the balance helpers, so any parameters they left are
			// cleared before @ID is added for the delete.
			command.Parameters.Clear();
			command.CommandText = strSQL;

			command.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
			command.Parameters["@ID"].Value = ID;
			
			try 
			{
				command.ExecuteNonQuery();
				sqltran.Commit();
	
				command.Dispose();
				Connection.Close();

				Cursor.Current = Cursors.Default;

				return true;	
			}
			catch (SqlException SQLexc)
			{
				// Rolling back also undoes the balance updates made earlier in this transaction.
				sqltran.Rollback();
				Connection.Close();
				command.Dispose();
				sqltran.Dispose();

				Cursor.Current = Cursors.Default;

				strErrMsg = SQLexc.Message;

				return false;
			}
			finally
			{
				// Runs after both the commit and the rollback paths, so the close and the
				// disposals repeat ones already done there. The value from the try or catch is
				// returned after this block completes.
				Connection.Close();
				command.Dispose();
				sqltran.Dispose();

				Cursor.Current = Cursors.Default;
			}


		}

		/// <summary>
		/// The job's cost centre code, looked up on BrowseConnection the way the timesheet does.
		/// </summary>
		private string GetCostCentreCode(int JobID)
		{
			GenerateTimesheet objTimesheet = new GenerateTimesheet();
			objTimesheet.BrowseConnection = sqlBrowseConn;
			string strCode = objTimesheet.GetCostCentreCode(JobID);
			// A new helper is created for each lookup, and its message is copied only when it is
			// non-null, replacing any earlier ErrorMsg. The code it found is returned either way,
			// and FetchBatchData treats an empty result as "no cost centre".
			if (objTimesheet.ErrorMsg != null) strErrMsg = objTimesheet.ErrorMsg;
			return strCode;
		}

		/// <summary>
		/// Sets dtBatchStartDate and dtBatchEndDate for the batch name under strBatchType, by the
		/// timesheet's batch rules, bounded by PracticeStartDate and PracticeEndDate.
		/// </summary>
		private void SetBatchDate(string _batchname)
		{
			// A new helper is given the batch type and practice dates. It writes the computed
			// start and end straight into dtBatchStartDate and dtBatchEndDate through the ref
			// arguments.
			GenerateTimesheet objTimesheet = new GenerateTimesheet();
			objTimesheet.BatchType = strBatchType;
			objTimesheet.PracticeStartDate = PracticeStartDate;
			objTimesheet.PracticeEndDate = PracticeEndDate;
			objTimesheet.SetBatchDate(_batchname, ref dtBatchStartDate, ref dtBatchEndDate);
		}
		
	}
}

/*
 * Holds the header, line, VAT, allocation and currency values of a receipt posting as settable
 * properties, and loads receipt listings from the JOURNAL table for display. Both fetch methods
 * select JOURNAL rows of type RECEIPT and sub type Master Control whose nominal account is flagged
 * as a bank account. They can narrow these by a year-flag choice and by bank description. Each
 * copies every reader row into a DataTable whose columns it builds itself. They run on the shared
 * Connection, opening it only when it is closed and leaving it open on success; on a SqlException
 * they store the message in ErrorMsg, close the connection and return null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	/// <summary>
	/// Summary description for Receipt.
	/// </summary>
		public partial class Receipt
		{
		
			/// <summary>
			/// Private backing fields for the public properties further down. The fetch methods use
			/// only a few of them: the connection, the error message, the year flag and the period
			/// description.
			/// </summary>
			private int intUserID;
			private int intParentClientID;
			private int intID;
			private int intTranID;
			private int intCostCentreID;
			private int intSuspenCentreID;
			private int intDefaultCostID;
			private string strDocNo;
			private string strRefNo;
			private string strPayType;
			
			private DateTime dtTranDate;
			private int intPeriodNo;
			private string strPeriodDesc;
			private DateTime dtDocDate;
			private string strTranType;
			private string strTranSubType;
			private int intClientID;
			private int intJobID;
			private string strNarration;
			private string strHeaderNarration;
			private double dblHeaderTotal;
			private int intNominalID;
			private int intAnalysisID;
			private int intNonDebtorsID;
			private int intVATControlID;
			private int intDiscountID;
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
			/// <summary>
			/// These tables are set and read only through their properties; neither fetch method
			/// reads or fills them.
			/// </summary>
			private DataTable dblAllocationDataTable;
			private DataTable dblSplitDataTable;
			private DataTable dblJobDataTable;
			private DataTable dblCostCentreJobDataTable;
			private DataTable dblCostCentreAllocationDataTable;
			private DataTable dblHeaderTable;
			/// <summary>
			/// Both fetch methods build their commands on sqlConn. sqlDelConn is only stored and
			/// exposed through DelConnection.
			/// </summary>
			private SqlConnection sqlConn;
			private SqlConnection sqlDelConn;
			private string strErrMsg;
			private string strMode;
			private int intVATID;
			private string strVATCode;
			private double dblVATRate;
			private string strUseCostCentre;
			private SqlTransaction objSQLTranGlobal;
			private string strClientLink;
			private bool boolCostCentreSplit;
			private bool boolDiscountSplit;
			private string strConnectionString;
			public DataTable tblCostCentreControl;
			public SqlTransaction SaveTran;
			public SqlCommand SaveComm;
			public SqlConnection SaveCon;
			private int intComboClientID;
			private DateTime dt_DocDate;
			private DateTime dt_TranDate;
			private double dblConversionRate;
			private string strEnhancedLinkedClientFunction;
			private string strDraftBilling;
            public string DraftBilling { get { return strDraftBilling; } set { strDraftBilling = value; } }
			private bool boolRelateUser = false;
			private bool boolNegativeReceipt = false;
			private bool boolIsLink = false;
			private bool boolStandAlone = false;
			/// <summary>
			/// Both currency factors hold 0.0 until a value is assigned. Their property setters
			/// store 1 for any value that is not above zero.
			/// </summary>
			private double dblCurrencyFactor= 0.0d;
			private double dblClientCurrencyFactor= 0.0d;
			private bool boolMultiCurr = false;
			private string strClientAccRefID = "";
			private int intClientBankID = 0;
			private string strYearFlag = "";
			/// <summary>
			/// This set of underscore-prefixed fields is separate storage from the like-named
			/// fields above, so writing one never changes the other.
			/// </summary>
			private int int_CostCentreID = 0;
			private int int_TranID = 0;
            private int int_CID = 0;
			private int int_JID = 0;
			private string str_DocNo = "";
			private string str_RefNo = "";
			private string str_PayType = "";
			private int int_PeriodNo = 0;
			private double dbl_HeaderTotal = 0.0d;
			private string str_HeaderNarration = "";
			private int int_AnalysisID = 0;
			private int int_DiscountID = 0;
			private double dbl_DiscAmount = 0.0d;
			private double dbl_DAmt = 0.0d;
			private string str_YearFlag = "";				
			
			/// <summary>
			/// Convert.ToDateTime(null) yields DateTime.MinValue, so ReconcileDate reads as
			/// MinValue until a caller assigns a real date.
			/// </summary>
			private DateTime dtReconcileDate = Convert.ToDateTime(null);
				/// <summary>
				/// Every field keeps its default or initializer value. Connection must be assigned
				/// before either fetch method runs, because both read its State first; a null
				/// connection raises a NullReferenceException, which their SqlException handlers do
				/// not catch.
				/// </summary>
				public Receipt()
			{
			}
			/// <summary>
			/// Callers may set this directly. FetchBatchData also overwrites it with "C" or "L"
			/// when the matching year option is chosen, and leaves it unchanged for any other
			/// option.
			/// </summary>
			public string YearFlag{get{ return strYearFlag;}set{strYearFlag =value;}}
			//Connection
			public SqlConnection Connection{get{ return sqlConn;}set{sqlConn =value;}}
			/// <summary>
			/// Only stored; the fetch methods run on Connection and never open a connection from
			/// this string.
			/// </summary>
			public string ConnectionString{get{return strConnectionString;}set{strConnectionString =value;}}
			public SqlConnection DelConnection{get{ return sqlDelConn;}set{sqlDelConn =value;}}
            //Transaction
			public SqlTransaction SQLTran{get{ return objSQLTranGlobal;}set{objSQLTranGlobal =value;}}
			//Message for Out
			public string ErrorMsg{get{ return strErrMsg;}set{strErrMsg =value;}}
			//Modes: Add, Edit, Delete
			public string Mode{get{ return strMode;}set{strMode =value;}}
            //Other Fields
			public double ConversionRate{get{ return dblConversionRate;}set{dblConversionRate = value;}}
        
			public int UserID{get{ return intUserID;}set{intUserID =value;}}		
			public int ID{get{ return intID;}set{intID =value;}}
			public int TranID{get{ return intTranID;}set{intTranID =value;}}
			public int CostCentreID{get{ return intCostCentreID;}set{intCostCentreID = value;}}
			public int SuspenCostCentreID{get{ return intSuspenCentreID;}set{intSuspenCentreID = value;}}
			public int DefaultCostID{get{ return intDefaultCostID;}set{intDefaultCostID = value;}}
			public string DocNo{get{ return strDocNo;}set{strDocNo =value;}}
			public string RefNo{get{ return strRefNo;}set{strRefNo =value;}}
            public string PayType{get{ return strPayType;}set{strPayType =value;}}
			public string UseCostCentre{get{ return strUseCostCentre; } set{ strUseCostCentre = value; }}
			public DateTime DocDate{get{return dtDocDate;}set{dtDocDate =value;}}
			//For enhanced Linked Client Billing
			public bool IsLink{ get{ return boolIsLink; } set{ boolIsLink = value; } }
			public bool StandAlone{ get{ return boolStandAlone; } set{ boolStandAlone = value; } }
			public bool CostCentreSplit{get{ return boolCostCentreSplit; } set{ boolCostCentreSplit = value; } }
			public bool DiscountSplit{get{ return boolDiscountSplit; } set{ boolDiscountSplit = value; } }
			public string ClientLink{ get{ return strClientLink; } set{ strClientLink = value; } }	
	
			public string TranType{get{ return strTranType;}set{strTranType =value;}}
			public string TranSubType{get{ return strTranSubType;}set{strTranSubType =value;}}
            //Debtors & Creditors TranSub Types
			public int ParentClientID{get{ return intParentClientID;}set{intParentClientID =value;}}
			public int ClientID{get{ return intClientID;}set{intClientID =value;}}
			public int JobID{get{ return intJobID;}set{intJobID =value;}}
			public string Narration{get{ return strNarration;}set{strNarration =value;}}
			public string HeaderNarration{get{ return strHeaderNarration;}set{strHeaderNarration =value;}}
			public double HeaderTotal{get{ return dblHeaderTotal;}set{dblHeaderTotal =value;}}
			public DateTime TranDate{get{return dtTranDate;}set{dtTranDate =value;}}
			public int PeriodNo{get{ return intPeriodNo;}set{intPeriodNo =value;}}
			public string PeriodDesc{get{return strPeriodDesc;}set{strPeriodDesc =value;}}
			public int NominalID{get{return intNominalID;}set{intNominalID =value;}}
			public int AnalysisID{get{return intAnalysisID;}set{intAnalysisID =value;}}
			public int NonDebtorsID{get{return intNonDebtorsID;}set{intNonDebtorsID =value;}}
			public int VATControlID{get{return intVATControlID;}set{intVATControlID =value;}}
			public int DiscountID{get{return intDiscountID;}set{intDiscountID =value;}}
			public double Debit{get{return dblDebit;}set{dblDebit =value;}}
			public double Credit{get{return dblCredit;}set{dblCredit =value;}}
			public string Reconciled{get{return strReconciled;}set{strReconciled =value;}}
			public double NetAmount{get{return dblNetAmount;}set{dblNetAmount =value;}}
			public double GrossAmount{get{return dblGrossAmount;}set{dblGrossAmount =value;}}
			public double BalanceAmount{get{return dblBalanceAmount;}set{dblBalanceAmount =value;}}
			public double AllocAmount{get{return dblAllocAmount;}set{dblAllocAmount =value;}}
			public double DiscAmount{get{return dblDiscAmount;}set{dblDiscAmount =value;}}
			public double PrevAllocAmount{get{return dblPrevAllocAmount;}set{dblPrevAllocAmount =value;}}
			public double PrevDiscAmount{get{return dblPrevDiscAmount;}set{dblPrevDiscAmount =value;}}
			public double VATAmount{get{ return dblVATAmount;}set{dblVATAmount =value;}}
			public string VATCode{get{ return strVATCode;}set{strVATCode =value;}}
			public double VATRate{get{ return dblVATRate;}set{dblVATRate =value;}}
			public int VATID{get{ return intVATID;}set{intVATID =value;}}
			public DataTable  AllocationDataTable{get{return dblAllocationDataTable;}set{dblAllocationDataTable=value;}}
			public DataTable  JobDataTable{get{return dblJobDataTable;}set{dblJobDataTable=value;}}
			public int ComboClientID{get{return intComboClientID;}set{intComboClientID=value;}}
			public DataTable CostCentreJobDataTable{get{return dblCostCentreJobDataTable;}set{dblCostCentreJobDataTable=value;}}
			public DataTable CostCentreAllocationDataTable{get{return dblCostCentreAllocationDataTable;}set{dblCostCentreAllocationDataTable=value;}}
			public DataTable HeaderTable{get{return dblHeaderTable;}set{dblHeaderTable=value;}}
			public bool RelateUser{get{return boolRelateUser;}set{boolRelateUser =value;}}
			public bool NegativeReceipt{get{return boolNegativeReceipt;}set{boolNegativeReceipt =value;}}
			public DataTable  SplitDataTable{get{return dblSplitDataTable;}set{dblSplitDataTable=value;}}
			//edited on 16th july for currency
			public double CurrencyFactor{ get { return dblCurrencyFactor; } set { if (value > 0) dblCurrencyFactor = value; else dblCurrencyFactor = 1; } }
			/// <summary>
			/// Same clamp as CurrencyFactor: assigning 0 or -2 stores 1, while assigning 0.85
			/// stores 0.85.
			/// </summary>
			public double ClientCurrencyFactor{ get { return dblClientCurrencyFactor; } set { if (value > 0) dblClientCurrencyFactor = value; else dblClientCurrencyFactor = 1; } }
			public bool MultiCurr{ get { return boolMultiCurr; } set { boolMultiCurr = value; } }		
			public string ClientAccRefID{get{ return strClientAccRefID;} set{strClientAccRefID =value;}}
			public int ClientBankID{get{ return intClientBankID;} set{intClientBankID = value;}}
			//reconcile date update added on 16th Feb 2006
			public DateTime ReconcileDate{get{ return dtReconcileDate;} set{dtReconcileDate = value;}}
			public string EnhancedLinkedClientFunction{get{ return strEnhancedLinkedClientFunction;}set{strEnhancedLinkedClientFunction =value;}}
			/// <summary>
			/// Returns one row per distinct receipt master-control entry for the grid, with bank
			/// code, account, currency, document number, total and reconciled flag. BankSelection
			/// "All" or an empty string means every bank; any other value must equal a bank account
			/// description exactly. On a SqlException it returns null and the message is in
			/// ErrorMsg.
			/// </summary>
			public DataTable FetchGridData(string BankSelection , string TransactionYear)
			{
				// The wait cursor is put back to the default on both the success and the
				// SqlException paths.
				Cursor.Current = Cursors.WaitCursor;
				DataTable MyTable=new DataTable();
				string strSQL="";
				 
				// ID is the constant 0, so DISTINCT returns once any set of rows that agree on
				// every other selected column.
				strSQL="SELECT DISTINCT 0 AS ID, J. DOCNO,  J.DOCDATE, J.TRANTYPE,  J.RECONCILED, ";
				strSQL+="J.NOMINALID AS BANKID, J.TRANSUBTYPE,  J.HEADERTOTAL AS TOTAL, N.DESCRIPTION AS BANKACCOUNT,  ";
				strSQL+="N.CODE AS BANKCODE, C.DESCRIPTION AS CURRENCY, J.YEARFLAG FROM JOURNAL J ";
				strSQL+="LEFT OUTER JOIN NOMINALANALYSIS N ON J.NOMINALID = N.ID ";
				strSQL+="LEFT OUTER JOIN CURRENCY C ON N.CURRENCYID = C.ID ";				
				// Only master-control receipt lines on nominal accounts flagged as bank accounts
				// are listed; the join condition is repeated here as a filter.
				strSQL+="WHERE TRANTYPE = 'RECEIPT' AND TRANSUBTYPE = 'Master Control' AND J.NOMINALID = N.ID AND N.ISBANKACC = 'Yes' ";
				//Added to check for Null values
				strSQL+="AND J.DOCNO IS NOT NULL "; 
				// YEARFLAG 'C' marks current-year rows and 'L' previous-year rows. Any other
				// TransactionYear text applies no year filter, so both years are returned.
				if (TransactionYear == "Current Year Transactions" )
					strSQL+="AND J.YEARFLAG = 'C' ";
				else if (TransactionYear == "Previous Year Transactions" )
					strSQL+="AND J.YEARFLAG = 'L' ";

				// This condition must stay identical to the one that adds @BankName below.
				// Otherwise the SQL would name a parameter the command lacks, or carry a parameter
				// the SQL never uses.
				if (BankSelection != "All" && BankSelection != "")
				{
                    strSQL+="AND N.DESCRIPTION = @BankName ";
				}
				strSQL+="ORDER BY TRANTYPE, ID DESC ";
				SqlCommand dcmdStdLookup = new SqlCommand(strSQL,this.Connection);
				
				if (BankSelection != "All" && BankSelection != "")
				{
					// The bank name is passed as a parameter rather than spliced into the SQL
					// text.
					dcmdStdLookup.Parameters.Add(new SqlParameter("@BankName", SqlDbType.VarChar));
					dcmdStdLookup.Parameters["@BankName"].Value				=	BankSelection;	
				}
				SqlDataReader dr=null;
                try
				{
					// An already-open connection is reused as it is; it is opened here only when
					// closed.
					if(this.Connection.State == System.Data.ConnectionState.Closed) {
						this.Connection.Open(); 
					}
					dr = dcmdStdLookup.ExecuteReader();
					// The columns are added in the exact order of the value array in Rows.Add
					// below. Inserting or moving a column means changing both places together.
					MyTable.Columns.Add("ID", System.Type.GetType("System.String"));
					MyTable.Columns.Add("BANKID", System.Type.GetType("System.String"));
					MyTable.Columns.Add("TYPE", System.Type.GetType("System.String"));
					MyTable.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
					MyTable.Columns.Add("TRANSUBTYPE", System.Type.GetType("System.String"));
					MyTable.Columns.Add("DOCDATE", System.Type.GetType("System.DateTime"));				
					MyTable.Columns.Add("BANKACCOUNT", System.Type.GetType("System.String"));
					MyTable.Columns.Add("BANKCODE", System.Type.GetType("System.String"));
					MyTable.Columns.Add("CURRENCY", System.Type.GetType("System.String"));
					MyTable.Columns.Add("DOCNO", System.Type.GetType("System.String"));								
					MyTable.Columns.Add("TOTAL", System.Type.GetType("System.Double"));
					MyTable.Columns.Add("RECONCILED", System.Type.GetType("System.String"));																	
					MyTable.Columns.Add("YEARFLAG", System.Type.GetType("System.String"));																	
					while(dr.Read())
					{
						object objDocDate;
						string strTranType="";
						string strSubTranType="";
						string strReconcile="";
						// The TYPE column is chosen from the numeric value of the row's ID: zero
						// gives "Lodgement" and any other value gives "Receipt".
						if(SetDoubleValue(dr["ID"].ToString())==0)
						{
							strTranType="Lodgement";
						}
						else
						{
							strTranType="Receipt";
						}
						strReconcile = dr["RECONCILED"].ToString();
                        
						// A database null document date is passed as null, leaving that cell empty
						// instead of raising a conversion error.
						if (dr["DOCDATE"]==System.DBNull.Value)
							objDocDate=null;
						else
							objDocDate=Convert.ToDateTime(dr["DOCDATE"]);
						
						// The BANKACCOUNT cell is the bank code, four spaces, then the account
						// description; for example code "1200" and description "Main" give "1200
						// Main". TOTAL is converted to a double through SetDoubleValue.
						MyTable.Rows.Add(new object[]{dr["ID"].ToString(),
														 dr["BANKID"].ToString(),
														  strTranType,dr["TRANTYPE"].ToString(),dr["TRANSUBTYPE"].ToString(),
														 objDocDate,dr["BANKCODE"].ToString()
														  +"    "+dr["BANKACCOUNT"].ToString(),dr["BANKCODE"].ToString(),
														  dr["CURRENCY"].ToString(),dr["DOCNO"].ToString(),
														  SetDoubleValue(dr["TOTAL"].ToString()),strReconcile,dr["YEARFLAG"].ToString()});
						
					}				
										
					// On success the reader and command are released, but the connection stays
					// open for the caller.
					dr.Close();
					dcmdStdLookup.Dispose();
					Cursor.Current = Cursors.Default;
					return MyTable;
				}
				catch (SqlException selectException)
				{
					Cursor.Current = Cursors.Default;
					// ErrorMsg is written only here, so a successful call leaves any earlier
					// message in place.
					strErrMsg = selectException.Message; 
					this.Connection.Close();
					if (dr != null)
						dr.Close();
					dcmdStdLookup.Dispose();
					return null;
				}
			}
			
			/// <summary>
			/// Returns one row per receipt journal line, with client, job, period, bank, analysis,
			/// net, VAT and totals. Each row also carries the amount allocated against it and the
			/// remainder left unallocated. It filters exactly as FetchGridData does. As side
			/// effects it sets the YearFlag field for the chosen year and leaves the last row's
			/// period text in PeriodDesc.
			/// </summary>
			public DataTable FetchBatchData(string BankSelection , string TransactionYear)
			{            
				Cursor.Current=Cursors.WaitCursor;
				DataTable MyBatchTable=new DataTable();
				
				string strSQL="SELECT J.ID, J.TRANID, J.DOCNO, J.DOCDATE, J.REFNO, J.PayType, J.TRANDATE, J.PERIODNO, PD.PERIODDESC, J.TRANTYPE, J.TRANSUBTYPE, ";
				// Each allocation's converted amount is summed with the sign of the linked WIP net
				// amount. For example, a CONVAMOUNT of 50 on a WIP line whose net amount is -50
				// adds -50 to ALLOCAMOUNT.
				strSQL+="sum(case when WIP.netamount <0 then -AL.CONVAMOUNT else AL.CONVAMOUNT end) AS ALLOCAMOUNT, ";
				strSQL+="J.CLIENTID, J.JOBID, J.RECONCILED, ";
				strSQL+="J.NARRATION, J.HEADERNARRATION, J.HEADERTOTAL, J.CONVDEBIT AS TOTAL, NA.NAME AS CLIENTNAME, ";
				strSQL+="CL.CODE AS CLIENTCODE, JO.NAME AS JOBNAME, JO.CODE AS JOBCODE, J.ANALYSISID, ";
				strSQL+="J.CONVNETAMOUNT AS NETAMOUNT, J.CONVVATAMOUNT AS VATAMOUNT, (N.CODE + '    ' + N.DESCRIPTION) AS BANKACCOUNT, N.ID AS BANKID, N1.DESCRIPTION AS ANALYSISDESC, C.DESCRIPTION AS CURRENCY, ";
				strSQL+="J.YEARFLAG FROM JOURNAL J LEFT OUTER JOIN CLIENT CL ON J.CLIENTID = CL.ID LEFT OUTER JOIN JOB JO ON J.JOBID = JO.ID ";
				strSQL+="LEFT OUTER JOIN NAME NA ON CL.NAMEID = NA.ID LEFT OUTER JOIN NOMINALANALYSIS N ON J.NOMINALID = N.ID LEFT OUTER JOIN NOMINALANALYSIS N1 ON J.ANALYSISID = N1.ID ";
				strSQL+="LEFT OUTER JOIN CURRENCY C ON N.CURRENCYID = C.ID LEFT OUTER JOIN PERIODSDATE PD ON J.PERIODNO = PD.PERIODNO ";
				// WIP lines of type Receipt tie the journal to allocations. An allocation counts
				// when the journal is either its ADJID or its DocID and the client and job also
				// match. A journal with no matches gets a null ALLOCAMOUNT.
				strSQL+="LEFT Join WIP on WIP.Journalid=J.ID and WIP.TranType='Receipt' ";
				strSQL+="LEFT OUTER JOIN ALLOCATION AL ON ((WIP.Journalid = AL.ADJID or WIP.Journalid = AL.DocID) and WIP.Clientid=AL.Clientid and WIP.Jobid=AL.Jobid) ";
				strSQL+="WHERE J.TRANTYPE = 'RECEIPT'";
				
				strSQL+="AND J.TRANSUBTYPE = 'Master Control' AND J.NOMINALID = N.ID AND N.ISBANKACC = 'Yes' ";
				// Besides filtering the query, the chosen year is recorded in strYearFlag for
				// later use through YearFlag.
				if (TransactionYear == "Current Year Transactions" )
				{
					strSQL+="AND J.YEARFLAG = 'C' ";
					strYearFlag = "C";
				}
				else if (TransactionYear == "Previous Year Transactions" )
				{
					strSQL+="AND J.YEARFLAG = 'L' ";
					strYearFlag = "L";
				}

				if (BankSelection != "All" && BankSelection != "")
				{
					strSQL+="AND N.DESCRIPTION = @BankName ";
				}
				
				// Every non-aggregated column in the SELECT must appear in this GROUP BY. Adding a
				// selected column means adding it here too, or the query fails.
				strSQL+="GROUP BY J.ID, J.TranID, J.DocNo, J.DocDate, J.RefNo, J.PayType, J.TranDate, J.PeriodNo, PD.PeriodDesc, J.TranType, J.TranSubType,";
				strSQL+="J.ClientID, J.JobID, J.Reconciled, J.Narration, J.HeaderNarration, J.HeaderTotal, J.ConvDebit,";
				strSQL+="NA.Name, CL.Code, JO.Code, JO.Name, JO.Code, J.AnalysisID, J.ConvNetAmount, ";
				strSQL+="J.ConvVATAmount, N.Code,N.Description, N.ID, N1.Description, C.Description, J.YearFlag ";
				strSQL+="ORDER BY J.TRANDATE, J.DOCNO ";
				
				SqlCommand MyCommand = new SqlCommand(strSQL,this.Connection);
				// The timeout is raised to 300 seconds because the grouped query joins allocations
				// for every receipt line.
				MyCommand.CommandTimeout=300;
				if (BankSelection != "All" && BankSelection != "")
				{
					MyCommand.Parameters.Add(new SqlParameter("@BankName", SqlDbType.VarChar));
					MyCommand.Parameters["@BankName"].Value = BankSelection;	
				}
				SqlDataReader    dr=null;
			
				try
				{
					if(this.Connection.State == System.Data.ConnectionState.Closed) {
						this.Connection.Open(); 
					}
					dr =MyCommand.ExecuteReader();
					MyBatchTable.Columns.Add("ID", System.Type.GetType("System.String")); 
					MyBatchTable.Columns.Add("TRANID", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("REFNO", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("PayType", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("TRANSUBTYPE", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("ALLOCAMOUNT", System.Type.GetType("System.Double"));
					MyBatchTable.Columns.Add("CLIENTID", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("JOBID", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("CLIENTNAME", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("JOBNAME", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("CLIENTCODE", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("JOBCODE", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("TRANDATE", System.Type.GetType("System.DateTime"));				
					MyBatchTable.Columns.Add("PERIODNO", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("PERIODDESC", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("BANKACCOUNT", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("DOCNO", System.Type.GetType("System.String"));								
					MyBatchTable.Columns.Add("DOCDATE", System.Type.GetType("System.DateTime"));				
					MyBatchTable.Columns.Add("HEADERTOTAL", System.Type.GetType("System.Double"));
					MyBatchTable.Columns.Add("HEADERNARRATION", System.Type.GetType("System.String"));			
					MyBatchTable.Columns.Add("NARRATION", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("TOTAL", System.Type.GetType("System.Double"));

					MyBatchTable.Columns.Add("NETAMOUNT", System.Type.GetType("System.Double"));
					MyBatchTable.Columns.Add("VATAMOUNT", System.Type.GetType("System.Double"));					
					MyBatchTable.Columns.Add("ANALYSISDESC", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("BANKID", System.Type.GetType("System.String"));			
					MyBatchTable.Columns.Add("RECONCILED", System.Type.GetType("System.String"));
					MyBatchTable.Columns.Add("UNALLOCAMOUNT", System.Type.GetType("System.Double"));
					while(dr.Read())
					{               
						// A missing TRANDATE or DOCDATE becomes DateTime.MinValue rather than
						// null, unlike FetchGridData.
						DateTime TranDate = Convert.ToDateTime(null);
						if (dr["TRANDATE"].ToString().Length > 0)
							TranDate = Convert.ToDateTime(dr["TRANDATE"].ToString());						
						DateTime DocDate = Convert.ToDateTime(null);
						if (dr["DOCDATE"].ToString().Length > 0)
							DocDate = Convert.ToDateTime(dr["DOCDATE"].ToString());
						string strAnalysisDesc = "";
						// An analysis ID of zero is shown as "Split Analysis" in place of a single
						// analysis account description.
						if (SetIntegerValue(dr["ANALYSISID"].ToString())==0)
						{
							strAnalysisDesc = "Split Analysis";
						}
						else
						{
							strAnalysisDesc = dr["ANALYSISDESC"].ToString();
						}						
						// For current-year rows, period 9999 is shown as "Future Period" and any
						// other period uses the PERIODSDATE description. Every row not flagged "C"
						// shows "Previous Year". The text is kept in the strPeriodDesc field, so
						// it holds the last row's value after the loop.
						if(Convert.ToString(dr["YearFlag"]) == "C")
						{
							if (SetIntegerValue(dr["PeriodNo"]) == 9999)
								strPeriodDesc = "Future Period";
							else
								strPeriodDesc = Convert.ToString(dr["PeriodDesc"]);
						}
						else
						{
							strPeriodDesc = "Previous Year";
						}
						// This local variable hides the dblAllocAmount field, which the loop
						// leaves untouched. A null sum is treated as nothing allocated.
						double dblAllocAmount = 0;
						if (dr["ALLOCAMOUNT"] != System.DBNull.Value)
							dblAllocAmount =  SetDoubleValue(dr["ALLOCAMOUNT"].ToString());
						// The unallocated figure is the net amount less the allocated sum. For
						// example, net 100 with 40 allocated gives 60, and net 100 with no
						// allocations gives 100.
						double dblUnAllocAmount =  SetDoubleValue(dr["NETAMOUNT"].ToString()) - dblAllocAmount;

						// The values follow the column order defined above, ending with the
						// computed unallocated amount.
						MyBatchTable.Rows.Add(new object[]{dr["ID"].ToString(),
														 dr["TRANID"].ToString(),											 
                                                         dr["REFNO"].ToString(),
                                                         dr["PayType"].ToString(),
														  dr["TRANTYPE"].ToString(),dr["TRANSUBTYPE"].ToString(),														  
														  dblAllocAmount,
														  dr["CLIENTID"].ToString(),dr["JOBID"].ToString(),
														  dr["CLIENTNAME"].ToString(),dr["JOBNAME"].ToString(),
														  dr["CLIENTCODE"].ToString(),dr["JOBCODE"].ToString(),
														  TranDate,
														  dr["PERIODNO"].ToString(),strPeriodDesc,
														  dr["BANKACCOUNT"].ToString(),dr["DOCNO"].ToString(),
														  DocDate,
														  SetDoubleValue(dr["HEADERTOTAL"].ToString()),
														  dr["HEADERNARRATION"].ToString(),dr["NARRATION"].ToString(),
														  SetDoubleValue(dr["TOTAL"].ToString()),
														  SetDoubleValue(dr["NETAMOUNT"].ToString()),SetDoubleValue(dr["VATAMOUNT"].ToString()),														  
														  strAnalysisDesc,dr["BANKID"].ToString(),dr["RECONCILED"].ToString(), dblUnAllocAmount});          
					}
				
					// As in FetchGridData, the connection is left open after a successful read.
					dr.Close();
					MyCommand.Dispose();
					Cursor.Current=Cursors.Default;
					return MyBatchTable;
				}
				catch (SqlException mySqlException)
				{
					Cursor.Current=Cursors.Default;
					// Only a SqlException is handled here; any other exception leaves the method
					// without resetting the cursor or closing the connection.
					strErrMsg = mySqlException.Message; 
					this.Connection.Close();
					if (dr != null)
						dr.Close();
					MyCommand.Dispose();
					return null;
				}
            }
        }
    }

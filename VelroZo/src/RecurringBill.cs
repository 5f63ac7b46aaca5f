/*
 * Holds one recurring sales-invoice journal entry in private fields exposed through plain
 * properties, and reads and writes the RecurringJournal and RecurringWIP tables over a
 * SqlConnection supplied by the caller. A caller sets Connection, then calls BeginTransaction,
 * which reopens the connection and stores a new transaction in SQLTran. DeleteRecurringBill,
 * DeleteRecurringWIP and UpdateBill each enlist their command in that shared transaction, and
 * EndTransaction commits it or RollbackTransaction undoes it. Failures are reported through
 * ErrorMsg together with a false return or a possibly incomplete table, not through exceptions.
 * FetchGridData reads every recurring journal row into a DataTable and runs outside any
 * transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace VelroZo
{
	public partial class RecurringBill
	{ 
		private SqlDataReader objReader;
		private SqlConnection sqlConn;
		private string strSQL;
		private SqlCommand objSQlComm;
		private SqlTransaction objSQLTran;
		/// <summary>
		/// Sentinel for "no date", set to 1 January of year 1. AddDateParameter turns it into NULL,
		/// and FetchGridData substitutes it for empty date columns.
		/// </summary>
		private DateTime dtNull;
		private int intID;
		/// <summary>
		/// Groups the journal rows of one bill. DeleteRecurringBill and UpdateBill filter on it,
		/// and InitDatabaseFields does not reset it.
		/// </summary>
		private int intTranID = 0;
		private int intClientID;
		private int intJobID, intCostCentreID;
		private int intTemplateID = 0;
		private string strDocNO;
		private string strRefNO;
		private	DateTime dtTranDate;
		private string strTranType;
		private string strTranSubType;
		private int intNominalID;
		private int intAnalysisID;
		private	double dblAmount;
		private string strReconciled;
		private DateTime dtReconcileDate;
		private string strNarration;
		private string strSplitNarration;
		private string strHeaderNarration;
		private string strProcessFlag;
		private DateTime dtFirstEntry;
		private int intNoOfEntries;
		private string strFrequency;
		private string strPutOnHold;
		private DateTime dtLastEntry;
		private int intEntriesPosted;
		private string strNominalDesc;
		private string strAnalysisDesc;
		private	int intVATID;
		private string strVATCode;
		private	double dblVATRate;
		private	double dblVATAmount;
		private	double  dblNetAmount;
		private	double  dblGrossAmount;
		private bool boolIsSplitted = false;
		private string strProformaBill;
		/// <summary>
		/// True between a successful BeginTransaction and the following commit or rollback.
		/// </summary>
		private bool boolInTran = false;
		private string strIgnoreWIP;
		private string strAutoAllocate;
		private string strAmountBasis;
		private string strFixedBill;
		private DateTime dtCreatedOn;
		private int intLastChangedBy;
		private DateTime dtLastChangedOn;
		private	int intSalesControlID;
		private	int intVATControlID;
		private	int intBillRaisedCont;
		private	int intWIPBilledControl;
		private int intProfitLossCont;
		private int intAccruedCont;
		private int intUserID; 
		/// <summary>
		/// Starts at 0 and is reset to 0 directly in InitDatabaseFields. Only values passed through
		/// the CurrencyFactor setter are forced to be positive.
		/// </summary>
		private	double dblCurrencyFactor = 0;
		private string strErrMsg;
		private string strErrType;
		private string strInvType = "";
		private string strInvSubType = "";
		private string strBillType = "";
		private string strDraftBilling = "";
		private string strAutoNumDraftBills = "";
		public RecurringBill()
		{
			// dtNull must be assigned before InitDatabaseFields runs, because that method copies
			// it into every date field.
			dtNull = new DateTime(1,1,1);
			intID = 0;
			InitDatabaseFields();
		} 
		/// <summary>
		/// Resets the record fields to 0, empty string or dtNull. It leaves ID, TranID, TemplateID,
		/// CostCentreID, BillRaisedCont, WIPBilledControl, ProfitLossCont, the connection and the
		/// transaction untouched.
		/// </summary>
		private void InitDatabaseFields()
		{
			int intZeroValue=0;
			// This local shadows the field but holds the same sentinel value.
			DateTime dtNull=this.dtNull;
			string strNull="";
			double dblZero=0;
			this.intClientID=intZeroValue;
			this.intJobID=intZeroValue;
			this.strDocNO=strNull;
			this.strRefNO=strNull;
			this.dtTranDate=dtNull;
			this.strTranType=strNull;
			this.strTranSubType=strNull;
			this.intNominalID=intZeroValue;
			this.intAnalysisID=intZeroValue;
			this.intAccruedCont=intZeroValue;
			this.dblAmount=dblZero;
			this.strReconciled=strNull;
			this.dtReconcileDate=dtNull; 
			this.strNarration=strNull;
			this.strSplitNarration=strNull;
			this.strHeaderNarration=strNull;
			this.strProcessFlag=strNull;
			this.dtFirstEntry=dtNull;
			this.intNoOfEntries=intZeroValue;
			this.strFrequency=strNull;
			this.strPutOnHold=strNull;
			this.dtLastEntry=dtNull;
			this.intEntriesPosted=intZeroValue;
			this.strNominalDesc=strNull;
			this.strAnalysisDesc=strNull;
			this.intSalesControlID=intZeroValue;
			this.intVATControlID=intZeroValue;
			this.intVATID=intZeroValue;
			this.strVATCode=strNull;
			this.dblVATRate=dblZero;
			this.dblVATAmount=dblZero;
			this.dblNetAmount=dblZero;
			this.dblGrossAmount=dblZero;
			this.strProformaBill=strNull;
			this.strIgnoreWIP=strNull;
			this.strAutoAllocate=strNull;
			this.strAmountBasis=strNull;
			this.intUserID=intZeroValue;
			this.dtCreatedOn=dtNull;
			this.intLastChangedBy=intZeroValue;
			this.dtLastChangedOn=dtNull;
			this.strErrMsg=strNull;
			this.strErrType=strNull; 
			// Assigns the field directly, bypassing the CurrencyFactor setter, which would have
			// turned 0 into 1.
			dblCurrencyFactor = dblZero;
			boolIsSplitted = false;
		}
		/// <summary>
		/// Must be set before any database method is called. BeginTransaction and FetchGridData
		/// open it as needed, and the delete and update methods expect it already open.
		/// </summary>
		public SqlConnection Connection
		{
			get
			{
				return sqlConn;
			}
			set
			{
				sqlConn=value;
			}
		}
		/// <summary>
		/// Filled by BeginTransaction. Every delete and update command is attached to it, and a
		/// failed command rolls it back.
		/// </summary>
		public SqlTransaction SQLTran
		{
			get
			{
				return objSQLTran;
			}
			set
			{
				objSQLTran=value;
			}
		} 
		public string ErrorMsg
		{
			get
			{
				return strErrMsg;
			}
			set
			{
				strErrMsg=value;
			}
		}
		/// <summary>
		/// Journal row identity. DeleteRecurringWIP uses it as the JOURNALID key, whereas the
		/// RecurringJournal statements key on TranID.
		/// </summary>
		public int ID
		{
			get
			{
				return intID;
			}
			set
			{
				intID=value;
			}
		}
		/// <summary>
		/// Shared by all rows of one bill. DeleteRecurringBill and UpdateBill both select rows by
		/// this value.
		/// </summary>
		public int TranID
		{
			get
			{
				return intTranID;
			}
			set
			{
				intTranID=value;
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
				intClientID=value;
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
				intJobID=value;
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
				intCostCentreID=value;
			}
		}
		public string DraftBilling
		{
			set
			{
				strDraftBilling=value;
			}
		}
		public string AutoNumDraftBills
		{
			set
			{
				strAutoNumDraftBills=value;
			}
		}
		public int TemplateID
		{
			get
			{
				return intTemplateID;
			}
			set
			{
				intTemplateID=value;
			}
		}
		public string DocNO
		{
			get
			{
				return strDocNO;
			}
			set
			{
				strDocNO=value;
			}
		}
		public string RefNO
		{
			get
			{
				return strRefNO;
			}
			set
			{
				strRefNO=value;
			}
		}
		public DateTime TranDate
		{
			get
			{
				return dtTranDate;
			}
			set
			{
				dtTranDate=value;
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
				strTranType=value;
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
				strTranSubType=value;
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
				intNominalID=value;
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
				intAnalysisID=value;
			}
		}
		public double Amount
		{
			get
			{
				return dblAmount;
			}
			set
			{
				dblAmount=value;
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
				strReconciled=value;
			}
		}
		public DateTime ReconcileDate
		{
			get
			{
				return dtReconcileDate;
			}
			set
			{
				dtReconcileDate=value;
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
				strNarration=value;
			}
		}
		public string HeaderNarration
		{
			get
			{
				return strHeaderNarration;
			}
			set
			{
				strHeaderNarration=value;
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
				strSplitNarration=value;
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
				strProcessFlag=value;
			}
		} 
		public DateTime FirstEntry
		{
			get
			{
				return dtFirstEntry;
			}
			set
			{
				dtFirstEntry=value;
			}
		}
		public int NoOfEntries
		{
			get
			{
				return intNoOfEntries;
			}
			set
			{
				intNoOfEntries=value;
			}
		}
		public string Frequency
		{
			get
			{
				return strFrequency;
			}
			set
			{
				strFrequency=value;
			}
		}
		public string PutOnHold
		{
			get
			{
				return strPutOnHold;
			}
			set
			{
				strPutOnHold=value;
			}
		}
		public DateTime LastEntry
		{
			get
			{
				return dtLastEntry;
			}
			set
			{
				dtLastEntry=value;
			}
		}
		public int EntriesPosted
		{
			get
			{
				return intEntriesPosted;
			}
			set
			{
				intEntriesPosted=value;
			}
		} 
		public string NominalDesc
		{
			get
			{
				return strNominalDesc;
			}
			set
			{
				strNominalDesc=value;
			}
		}
		public string AnalysisDesc
		{
			get
			{
				return strAnalysisDesc;
			}
			set
			{
				strAnalysisDesc=value;
			}
		}
		public	int VATID
		{
			get
			{
				return intVATID;
			}
			set
			{
				intVATID=value;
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
				strVATCode=value;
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
				dblVATRate=value;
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
				dblVATAmount=value;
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
				dblNetAmount=value;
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
				dblGrossAmount=value;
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
		public string ProformaBill
		{
			get
			{
				return strProformaBill;
			}
			set
			{
				strProformaBill=value;
			}
		}
		public string IgnoreWIP
		{
			get
			{
				return strIgnoreWIP;
			}
			set
			{
				strIgnoreWIP=value;
			}
		}
		public string AutoAllocate
		{
			get
			{
				return strAutoAllocate;
			}
			set
			{
				strAutoAllocate=value;
			}
		}
		public string AmountBasis
		{
			get
			{
				return strAmountBasis;
			}
			set
			{
				strAmountBasis=value;
			}
		} 
		public int SalesControlID
		{
			get
			{
				return intSalesControlID;
			}
			set
			{
				intSalesControlID=value;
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
				intVATControlID=value;
			}
		} 
		public int BillRaisedCont
		{
			get
			{
				return intBillRaisedCont;
			}
			set
			{
				intBillRaisedCont=value;
			}
		}
		public int WIPBilledControl
		{
			get
			{
				return intWIPBilledControl;
			}
			set
			{
				intWIPBilledControl=value;
			}
		}
		public int ProfitLossCont
		{
			get
			{
				return intProfitLossCont ;
			}
			set
			{
				intProfitLossCont=value;
			}
		}
		public int AccruedCont
		{
			get
			{
				return intAccruedCont;
			}
			set
			{
				intAccruedCont=value;
			}
		} 
		public int UserID
		{
			get
			{
				return intUserID;
			}
			set
			{
				intUserID=value;
			}
		}
		public DateTime CreatedOn
		{
			get
			{
				return dtCreatedOn;
			}
			set
			{
				dtCreatedOn=value;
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
				intLastChangedBy=value;
			}
		}
		public DateTime LastChangedOn
		{
			get
			{
				return dtLastChangedOn;
			}
			set
			{
				dtLastChangedOn=value;
			}
		} 
		public double CurrencyFactor
		{
			get
			{
				return dblCurrencyFactor;
			}
			// Values of zero or below are replaced with 1. For example, 0 or -2.5 is stored as 1,
			// while 1.2 is stored as 1.2.
			set
			{
				if(value > 0)
					dblCurrencyFactor = value;
				else
					dblCurrencyFactor = 1;
			}
		}
		public string ErrorType
		{
			get
			{
				return strErrType;
			}
			set
			{
				strErrType=value;
			}
		}
		/// <summary>
		/// Closes the connection first if it is open, so the new transaction always starts on a
		/// freshly opened connection. On any failure only ErrorMsg is set, boolInTran stays false
		/// and SQLTran keeps its earlier value.
		/// </summary>
		public void BeginTransaction()
		{
			try
			{
				if (this.Connection.State == ConnectionState.Open)
				{
					Connection.Close() ; 
				}
				Connection.Open() ;
				SQLTran = Connection.BeginTransaction(); 
				boolInTran = true; 
			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString() ; 
			}
		}

		/// <summary>
		/// Runs the rollback, command disposal and connection close in that order. The first
		/// exception stops the sequence, and its text goes to ErrorMsg instead of being thrown.
		/// </summary>
		public void RollbackTransaction()
		{
			try
			{
				SQLTran.Rollback() ;
				objSQlComm.Dispose() ; 
				Connection.Close() ; 
				boolInTran = false; 
			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString() ; 
			}
		}

		/// <summary>
		/// Commits but leaves the connection open, unlike RollbackTransaction, so the caller closes
		/// it.
		/// </summary>
		public void EndTransaction()
		{
			try
			{
				SQLTran.Commit() ; 
				boolInTran = false ; 
			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString() ; 
			}
		} 
		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			// A date in year 1, that is dtNull, is sent as NULL; any date from year 2 on is sent
			// unchanged.
			objCmd.Parameters[strParameterName].Value = (dtValue.Year>1)? dtValue : System.Convert.DBNull ;
		}

		private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{
			// strValue must not be null because Trim is called on it. A blank or whitespace-only
			// string, such as "  ", trims to length 0 and is sent as NULL.
			strValue = strValue.Trim(); 
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
			objCmd.Parameters[strParameterName].Value = (strValue.Length>0)?strValue : System.Convert.DBNull;
		}

		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			// Zero is sent as 0, not NULL, unlike the date and char helpers.
			objCmd.Parameters[strParameterName].Value = intValue;
		}

		private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
			// The double is sent unchanged as a SQL float, so zero stays 0.
			objCmd.Parameters[strParameterName].Value = dblValue;
		}
		/// <summary>
		/// Returns every RecurringJournal row with no filter, typed for a grid. On error it returns
		/// whatever rows were read before the failure, possibly none, and sets strErrMsg and
		/// strErrType.
		/// </summary>
		public DataTable FetchGridData()
		{
			DataTable dt = new DataTable();
			strSQL = "SELECT RJ.ID, RJ.DocNO, RJ.TranDate, RJ.TranType, RJ.TranSubType, "; 
			strSQL = strSQL + "RJ.NominalID, RJ.AnalysisID, RJ.Debit, RJ.Credit, RJ.Reconciled, ";
			strSQL = strSQL + "RJ.ReconcileDate, RJ.Narration, RJ.HeaderNarration, RJ.ProcessFlag, ";
			strSQL = strSQL + "RJ.FirstEntry, RJ.NoOfEntries, RJ.Frequency, RJ.PutOnHold, ";
			strSQL = strSQL + "RJ.LastEntry, RJ.EntriesPosted, N.Description as NominalDesc, A.Description as AnalysisDesc, RJ.CostCentreID ";
			// The same NominalAnalysis table is joined twice, once for the nominal description and
			// once for the analysis description. A missing match yields NULL, which ToString later
			// turns into "".
			strSQL = strSQL + "FROM RecurringJournal RJ Left Join NominalAnalysis N on RJ.NominalID = N.ID "; 
			strSQL = strSQL + "Left Join NominalAnalysis A on RJ.AnalysisID = A.ID ";
			try
			{ 
				SqlCommand objCmd = new SqlCommand(strSQL,Connection); 
				// The connection is opened only if closed and is left open after the read.
				if ( Connection.State == ConnectionState.Closed )
				{
					Connection.Open();
				}
				objCmd = new SqlCommand(strSQL,Connection); 
				objReader = objCmd.ExecuteReader(); 
				// Column order must match the object array in Rows.Add below. NominalID and
				// AnalysisID are selected but not given columns.
				dt.Columns.Add("ID", System.Type.GetType("System.Int32")); 
				dt.Columns.Add("DocNO", System.Type.GetType("System.String"));
				dt.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
				dt.Columns.Add("TranType", System.Type.GetType("System.String")) ;
				dt.Columns.Add("TranSubType", System.Type.GetType("System.String")); 
				dt.Columns.Add("Debit", System.Type.GetType("System.Decimal")) ;
				dt.Columns.Add("Credit", System.Type.GetType("System.Decimal")) ;
				dt.Columns.Add("Reconciled", System.Type.GetType("System.String")) ;
				dt.Columns.Add("ReconcileDate", System.Type.GetType("System.DateTime"));
				dt.Columns.Add("Narration", System.Type.GetType("System.String"));
				dt.Columns.Add("HeaderNarration", System.Type.GetType("System.String"));
				dt.Columns.Add("ProcessFlag", System.Type.GetType("System.String"));
				dt.Columns.Add("FirstEntry", System.Type.GetType("System.DateTime"));
				dt.Columns.Add("NoOfEntries", System.Type.GetType("System.Int32"));
				dt.Columns.Add("Frequency", System.Type.GetType("System.String"));
				dt.Columns.Add("PutOnHold", System.Type.GetType("System.String"));
				dt.Columns.Add("LastEntry", System.Type.GetType("System.DateTime"));
				dt.Columns.Add("EntriesPosted", System.Type.GetType("System.Int32"));
				dt.Columns.Add("NominalDesc", System.Type.GetType("System.String"));
				dt.Columns.Add("AnalysisDesc", System.Type.GetType("System.String"));
				dt.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
				// Each value is converted through ToString. A NULL column gives DBNull, whose
				// ToString is "", so a NULL TranDate becomes dtNull instead of failing to parse.
				while(objReader.Read())
				{  
					DateTime dteTranDate;
					if(objReader["TranDate"].ToString().Length > 0)
						dteTranDate = System.Convert.ToDateTime((objReader["TranDate"]).ToString()) ;
					else
						dteTranDate = dtNull;
					DateTime dteReconcileDate;
					if(objReader["ReconcileDate"].ToString().Length > 0)
						dteReconcileDate = System.Convert.ToDateTime((objReader["ReconcileDate"]).ToString()) ;
					else
						dteReconcileDate = dtNull;
					DateTime dteFirstEntry;
					if(objReader["FirstEntry"].ToString().Length > 0)
						dteFirstEntry = System.Convert.ToDateTime((objReader["FirstEntry"]).ToString()) ;
					else
						dteFirstEntry = dtNull;
					DateTime dteLastEntry;
					if(objReader["LastEntry"].ToString().Length > 0)
						dteLastEntry = System.Convert.ToDateTime((objReader["LastEntry"]).ToString()) ;
					else
						dteLastEntry = dtNull;
					
					// The Debit, Credit, NoOfEntries, EntriesPosted, CostCentreID and ID columns
					// have no empty check. A NULL in any of them gives "", which makes the
					// conversion throw; the catch below then returns the rows added so far.
					dt.Rows.Add(new object[]{
												System.Convert.ToInt32(objReader["ID"].ToString()) ,
												objReader["DocNO"].ToString(),
												dteTranDate,
												objReader["TranType"].ToString(),
												objReader["TranSubType"].ToString(),
												System.Convert.ToDecimal(objReader["Debit"].ToString()),
												System.Convert.ToDecimal(objReader["Credit"].ToString()),
												objReader["Reconciled"].ToString(),
												dteReconcileDate,
												objReader["Narration"].ToString(),
												objReader["HeaderNarration"].ToString(), 
												objReader["ProcessFlag"].ToString(),
												dteFirstEntry,
												System.Convert.ToInt32(objReader["NoOfEntries"].ToString()) ,
												objReader["Frequency"].ToString(),
												objReader["PutOnHold"].ToString(),
												dteLastEntry,
												System.Convert.ToInt32(objReader["EntriesPosted"].ToString()),
												objReader["NominalDesc"].ToString(),
												objReader["AnalysisDesc"].ToString(),
												System.Convert.ToInt32(objReader["CostCentreID"].ToString()) 
											 } ); 
				}  
				objReader.Close();
				objCmd.Dispose() ; 
			}
			catch(Exception e )
			{
				// Marks the error as a system error rather than a validation message.
				strErrMsg = e.ToString(); 
				strErrType = "System" ; 
				// Closing the reader on failure frees the connection for further commands.
				if (objReader != null && !objReader.IsClosed)
				{
					objReader.Close();
				}
			}
			return dt;
		}

		/// <summary>
		/// Removes the Analysis, VAT and Control sales-invoice rows for TranID but keeps the Master
		/// Control row, which UpdateBill rewrites. BeginTransaction must have been called, because
		/// the command runs inside SQLTran.
		/// </summary>
		public bool DeleteRecurringBill()
		{
			SqlCommand objCmd = null; 
			try
			{ 
				string strSQL = "DELETE FROM RECURRINGJOURNAL WHERE TRANID = @TRANID ";
				strSQL += "AND TRANTYPE='Sales Invoice' AND TRANSUBTYPE ";
				strSQL += "IN('Analysis', 'VAT', 'Control')";

				objCmd = new SqlCommand(strSQL, Connection);
				objCmd.Transaction = SQLTran;
				objCmd.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				objCmd.Parameters["@TRANID"].Value = TranID;
				// Returns true even when no rows matched.
				objCmd.ExecuteNonQuery();
 
				return true; 
			}
			catch(SqlException eSql)
			{ 
				// Only SqlException is caught; other exceptions propagate. The rollback undoes all
				// earlier work in the shared transaction, so after a false return the caller must
				// not call EndTransaction.
				ErrorMsg = eSql.ToString();  
				objSQLTran.Rollback();  
				objCmd.Dispose();
				return false; 
			} 
		}
		/// <summary>
		/// Deletes the RecurringWIP rows linked by JOURNALID to ID, not TranID, inside the shared
		/// transaction. It returns true even when no rows matched.
		/// </summary>
		public bool DeleteRecurringWIP()
		{
			SqlCommand objCmd = null; 
			try
			{ 
				string strSQL = "DELETE FROM RECURRINGWIP WHERE JOURNALID = @JOURNALID";
				objCmd = new SqlCommand(strSQL, Connection);
				objCmd.Transaction = SQLTran;
				objCmd.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				objCmd.Parameters["@JOURNALID"].Value = ID;
				objCmd.ExecuteNonQuery();
 
				return true; 
			}
			catch(SqlException eSql)
			{ 
				ErrorMsg = eSql.ToString();  
				// As in DeleteRecurringBill, a SqlException rolls back the whole shared
				// transaction before false is returned.
				objSQLTran.Rollback();  
				objCmd.Dispose();
				return false; 
			} 
		}


		/// <summary>
		/// Rewrites the Master Control sales-invoice row for TranID from the current property
		/// values. When boolSplit is true, the analysis and VAT columns on that row are zeroed and
		/// blanked instead of taken from the properties.
		/// </summary>
		public bool UpdateBill(bool boolSplit)
		{
			SqlCommand objCmd = null; 
			try
			{
				string strSQL = "UPDATE RECURRINGJOURNAL SET TEMPLATEID=@TEMPLATEID,";
				strSQL += "CLIENTID=@CLIENTID, JOBID=@JOBID, DOCNO=@DOCNO, REFNO=@REFNO, DEBIT=@DEBIT,";
				strSQL += "NETAMOUNT=@NETAMOUNT, VATAMOUNT=@VATAMOUNT,";
				strSQL += "GROSSAMOUNT=@GROSSAMOUNT, VATID=@VATID, VATCODE=@VATCODE,";
				strSQL += "VATRATE=@VATRATE, NARRATION=@NARRATION,";
				strSQL += "HEADERNARRATION=@HEADERNARRATION,";
				strSQL += "ANALYSISID=@ANALYSISID,";
				strSQL += "NOOFENTRIES=@NOOFENTRIES, FREQUENCY=@FREQUENCY, PUTONHOLD=@PUTONHOLD,";
				strSQL += "AUTOALLOCATE=@AUTOALLOCATE, AMOUNTBASIS=@AMOUNTBASIS,";
				strSQL += "PROFORMABILL=@PROFORMABILL, IGNOREWIP=@IGNOREWIP, FIRSTENTRY=@FIRSTENTRY,";
				strSQL += "ENTRIESPOSTED=@ENTRIESPOSTED, LASTENTRY=@LASTENTRY, LASTCHANGEDBY=@LASTCHANGEDBY,";
				strSQL += " LASTCHANGEDON=@LASTCHANGEDON ";
				strSQL += "WHERE TRANID=@TRANID AND ";
				strSQL += "TRANTYPE='Sales Invoice' AND TRANSUBTYPE ='Master Control'";


				objCmd = new SqlCommand(strSQL, Connection);
				objCmd.Transaction = SQLTran;
				objCmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				objCmd.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
				objCmd.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				objCmd.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
				objCmd.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
				objCmd.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@HEADERNARRATION", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
				objCmd.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
				objCmd.Parameters.Add(new SqlParameter("@VATCODE", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@VATRATE", SqlDbType.Decimal));
				objCmd.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
				objCmd.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
				objCmd.Parameters.Add(new SqlParameter("@NOOFENTRIES", SqlDbType.Int));
				objCmd.Parameters.Add(new SqlParameter("@FREQUENCY", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@PUTONHOLD", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@AUTOALLOCATE", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@AMOUNTBASIS", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@PROFORMABILL", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@IGNOREWIP", SqlDbType.VarChar));
				objCmd.Parameters.Add(new SqlParameter("@TEMPLATEID", SqlDbType.Int));
				objCmd.Parameters.Add(new SqlParameter("@LASTENTRY", SqlDbType.DateTime));
				objCmd.Parameters.Add(new SqlParameter("@ENTRIESPOSTED", SqlDbType.Int));
				objCmd.Parameters.Add(new SqlParameter("@FIRSTENTRY", SqlDbType.DateTime));
				objCmd.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				objCmd.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

				objCmd.Parameters["@TRANID"].Value = TranID;
				objCmd.Parameters["@CLIENTID"].Value = ClientID;
				objCmd.Parameters["@JOBID"].Value = JobID;
				// With boolSplit true, ANALYSISID is stored as 0 whatever AnalysisID holds.
				if(!boolSplit)
					objCmd.Parameters["@ANALYSISID"].Value = intAnalysisID;
				else
					objCmd.Parameters["@ANALYSISID"].Value = 0;
				// Debit and gross are both derived as net plus VAT, so the GrossAmount property is
				// ignored. For example, NetAmount 100 and VATAmount 20 store 120 in DEBIT and
				// GROSSAMOUNT.
				objCmd.Parameters["@DEBIT"].Value = NetAmount + VATAmount;
				objCmd.Parameters["@VATAMOUNT"].Value = VATAmount;
				objCmd.Parameters["@NARRATION"].Value = Narration;
				objCmd.Parameters["@HEADERNARRATION"].Value = HeaderNarration;
				if(!boolSplit)
				{
					objCmd.Parameters["@VATID"].Value = VATID;
					objCmd.Parameters["@VATCODE"].Value = VATCode;
					objCmd.Parameters["@VATRATE"].Value = VATRate;
				}
				else
				{
					// A split bill stores VATID 0, an empty VATCODE and VATRATE 0.
					objCmd.Parameters["@VATID"].Value = 0;
					objCmd.Parameters["@VATCODE"].Value = "";
					objCmd.Parameters["@VATRATE"].Value = 0;
				}
				objCmd.Parameters["@DOCNO"].Value = DocNO;
				objCmd.Parameters["@REFNO"].Value = RefNO;
				objCmd.Parameters["@NETAMOUNT"].Value = NetAmount;
				objCmd.Parameters["@GROSSAMOUNT"].Value = NetAmount + VATAmount;
				objCmd.Parameters["@NOOFENTRIES"].Value = NoOfEntries;
				objCmd.Parameters["@FREQUENCY"].Value = Frequency;
				objCmd.Parameters["@PUTONHOLD"].Value = PutOnHold;
				objCmd.Parameters["@AUTOALLOCATE"].Value = AutoAllocate;
				objCmd.Parameters["@AMOUNTBASIS"].Value = strAmountBasis;
				objCmd.Parameters["@PROFORMABILL"].Value = ProformaBill;
				objCmd.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
				objCmd.Parameters["@TEMPLATEID"].Value = TemplateID;
				// FirstEntry is sent unchanged, unlike LastEntry, so it should hold a real date
				// before the call.
				objCmd.Parameters["@FIRSTENTRY"].Value = dtFirstEntry;
				// Convert.ToDateTime on a null string returns DateTime.MinValue, which equals
				// dtNull. An unset LastEntry is therefore stored as NULL.
				if(LastEntry == Convert.ToDateTime((string)null))
				{
					objCmd.Parameters["@LASTENTRY"].Value = DBNull.Value;
				}
				else
				{
					objCmd.Parameters["@LASTENTRY"].Value = LastEntry;
				}
				objCmd.Parameters["@ENTRIESPOSTED"].Value = EntriesPosted;
				// The change is stamped with UserID, not the LastChangedBy property, and with the
				// local clock's current time.
				objCmd.Parameters["@LASTCHANGEDBY"].Value = UserID;
				objCmd.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
				// Succeeds and returns true even when no Master Control row matches TranID.
				objCmd.ExecuteNonQuery();
 
				return true; 
			}
			catch(SqlException eSql)
			{ 
				ErrorMsg = eSql.ToString();  
				// A SqlException rolls back the shared transaction, so any deletes already run in
				// it are undone as well.
				objSQLTran.Rollback();  
				objCmd.Dispose();
				return false; 
			} 
		}
	}
}

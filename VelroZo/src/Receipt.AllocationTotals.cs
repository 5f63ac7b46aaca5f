/*
 * Records receipts as a debit line in JOURNAL and a row in WIP, finds a client's only job code,
 * and sums allocated amounts and discounts from ALLOCATION. The two inserts take most of their
 * values from the Receipt's own members; only the job, cost centre and amount are passed in. Every
 * method given a SqlCommand clears its parameters and replaces its CommandText, so calls that
 * share one command must run one after another, and the command needs an open connection. Failures
 * are reported by the return value (false, "" or the running total). The SQL message goes to
 * ErrorMsg for the inserts and to strErrMsg for the lookups.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class Receipt
	{
		/// <summary>
		/// Writes one JOURNAL row of type Receipt/Control that debits dblAmount against a job and
		/// cost centre. If the year flag and period allow it, it then passes the same amount to
		/// Functions.UpdateNomAnalBalance. Returns true on success, or false after a SqlException.
		/// </summary>
		private bool InsertCostCentreControlClientReceipt(SqlCommand objSQlComm, int intJobID, int intCostCentID, double dblAmount)
		{

			// Clearing here, before the try, drops any parameters left by the caller's previous
			// use of the command, because the Add calls below would clash with parameters of the
			// same names.
			objSQlComm.Parameters.Clear();	
			try
			{
				// create a new record in the journals table
				// set the default constants
				string strsql1="INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strsql1 = strsql1 + "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
				strsql1 = strsql1 + "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
				strsql1 = strsql1 + "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE, ";
				strsql1 = strsql1 + "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strsql1 = strsql1 + " VALUES ";
				strsql1 = strsql1 + "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strsql1 = strsql1 + "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
				strsql1 = strsql1 + "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
				strsql1 = strsql1 + "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE, ";
				strsql1 = strsql1 + "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				objSQlComm.CommandText=strsql1;
				// Parameters are bound by name, so the Add order need not follow the column list.
				// Every @name in the text needs exactly one Add, and every one of them must get a
				// Value before ExecuteNonQuery.
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCDATE", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@HEADERNARRATION", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

				// These values are read from Receipt members, so the header fields (tran id,
				// client, doc and ref numbers, dates, period, nominal) must be set before this
				// method is called.
				objSQlComm.Parameters["@TRANID"].Value=intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJobID;
				objSQlComm.Parameters["@DocNO"].Value=strDocNo;
				objSQlComm.Parameters["@REFNO"].Value=strRefNo;
				objSQlComm.Parameters["@PayType"].Value=strPayType;
				// An unset DocDate (DateTime.MinValue) is written as NULL, as ReconcileDate is below.
				if (dtDocDate!=Convert.ToDateTime(null))
					objSQlComm.Parameters["@DOCDATE"].Value=dtDocDate;
				else
					objSQlComm.Parameters["@DOCDATE"].Value=DBNull.Value;
				objSQlComm.Parameters["@TRANDATE"].Value=dtTranDate;
				objSQlComm.Parameters["@PERIODNO"].Value=intPeriodNo;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="Control";
				objSQlComm.Parameters["@HEADERTOTAL"].Value=dblHeaderTotal;
				objSQlComm.Parameters["@HEADERNARRATION"].Value=strHeaderNarration;
				objSQlComm.Parameters["@NOMINALID"].Value=intNominalID;

				// A positive client id uses intAnalysisID; zero or a negative id falls back to
				// intNonDebtorsID.
				if (intClientID>0)
					objSQlComm.Parameters["@ANALYSISID"].Value=intAnalysisID;
				else
					objSQlComm.Parameters["@ANALYSISID"].Value=intNonDebtorsID;

				// The row is one-sided: credit is fixed at 0 and the whole amount goes to DEBIT
				// below.
				objSQlComm.Parameters["@CREDIT"].Value=0d;	
				objSQlComm.Parameters["@NARRATION"].Value=strNarration;
				objSQlComm.Parameters["@BALANCE"].Value=dblBalanceAmount;
				objSQlComm.Parameters["@YEARFLAG"].Value=strYearFlag;     
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;

				// A cost centre of 0 means none was chosen, so intDefaultCostID is used. For
				// example, a call with 0 stores intDefaultCostID, and a call with 7 stores 7.
				if (intCostCentID==0)
				{
					objSQlComm.Parameters["@COSTCENTREID"].Value=intDefaultCostID;
				}
				else
				{
					objSQlComm.Parameters["@COSTCENTREID"].Value=intCostCentID;
				}

				// Net and gross both equal the amount and VAT is 0. For example, 120.50 gives
				// DEBIT 120.50, NETAMOUNT 120.50, GROSSAMOUNT 120.50, VATAMOUNT 0 and CREDIT 0.
				objSQlComm.Parameters["@DEBIT"].Value=dblAmount;
				objSQlComm.Parameters["@NETAMOUNT"].Value=dblAmount;
				objSQlComm.Parameters["@VATAMOUNT"].Value=0;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=dblAmount;


				objSQlComm.Parameters["@RECONCILED"].Value=Reconciled;
					
				if (ReconcileDate!=Convert.ToDateTime(null))
					objSQlComm.Parameters["@RECONCILEDATE"].Value=ReconcileDate;
				else
					objSQlComm.Parameters["@RECONCILEDATE"].Value=DBNull.Value;

				// Only SqlException is caught below; any other exception from the execute or the
				// balance update reaches the caller.
				objSQlComm.ExecuteNonQuery();

				// The balance update runs only when boolRelateUser is set, the period is not 9999
				// and the year flag is not "L". It is passed the same command, so it comes after
				// the insert has executed and no longer needs these parameters.
				if (boolRelateUser==true) 
				{
					if (intPeriodNo!=9999 && strYearFlag!="L")
						Functions.UpdateNomAnalBalance(objSQlComm,intNominalID,0,dblAmount);
				}
				
				return true;
			}
			catch(System.Data.SqlClient.SqlException e)
			{
				// The command passed in is disposed before returning false, so the caller gets it
				// back disposed.
				ErrorMsg=e.ToString();
				objSQlComm.Dispose();
				return false;
			}

		}

		/// <summary>
		/// Writes one WIP row of type Receipt for a job, with the amount as both net and gross. It
		/// returns true, or false after a SqlException with ErrorMsg set.
		/// </summary>
		public bool  InsertWIP(SqlCommand objSQlComm,int intJID, int intCostCentID, double dblAmount)
		{
			try
			{
				string strsql1;	

				//Insert  new record in the WIP table  
				strsql1="INSERT INTO WIP(COSTCENTREID, JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
				strsql1 = strsql1 + "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
				strsql1 = strsql1 + "VATAMOUNT, GROSSAMOUNT, BALANCE,ALLOCAMOUNT,";
				strsql1 = strsql1 + "DISCPERCENT, DISCAMOUNT,";
				strsql1 = strsql1 + "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,CONVERSIONRATE)";
				strsql1 = strsql1 + " VALUES ";
				strsql1 = strsql1 + "(@COSTCENTREID, @JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
				strsql1 = strsql1 + "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
				strsql1 = strsql1 + "@GROSSAMOUNT, @BALANCE, @ALLOCAMOUNT,";
				strsql1 = strsql1 + "@DISCPERCENT, @DISCAMOUNT,";
				strsql1 = strsql1 + "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@CONVERSIONRATE)";


				// Unlike the journal insert, the clear sits inside the try and runs only after the
				// SQL text is built. Either way, the caller's old parameters are gone.
				objSQlComm.Parameters.Clear();
				objSQlComm.CommandText=strsql1;
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar ));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar ));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar ));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar ));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime ));
				objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@PARENTCLIENTID", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@WIPDRID", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@WIPCRID", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCPERCENT", SqlDbType.Decimal ));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal ));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal ));
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal ));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal ));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal ));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal ));
				objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar ));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime ));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int ));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime ));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal ));

				// The cost centre is stored as given; a 0 is not replaced with intDefaultCostID as
				// it is in the journal insert.
				objSQlComm.Parameters["@COSTCENTREID"].Value=intCostCentID;
				// The journal id comes from the intID member, not from an argument, so intID must
				// hold the intended id before the call.
				objSQlComm.Parameters["@JOURNALID"].Value=intID;
				objSQlComm.Parameters["@DOCNO"].Value=DocNo;
				objSQlComm.Parameters["@REFNO"].Value=RefNo;
				objSQlComm.Parameters["@TRANTYPE"].Value="Receipt";
				// TRANSUBTYPE is stored as an empty string rather than NULL.
				objSQlComm.Parameters["@TRANSUBTYPE"].Value="";
				objSQlComm.Parameters["@TRANDATE"].Value=TranDate;
				objSQlComm.Parameters["@PERIODNO"].Value=intPeriodNo;
				objSQlComm.Parameters["@PARENTCLIENTID"].Value=ParentClientID;
				objSQlComm.Parameters["@CLIENTID"].Value=intClientID;
				objSQlComm.Parameters["@JOBID"].Value=intJID;
				// The WIP debit and credit links, VAT, balance and discount columns are all stored
				// as 0.
				objSQlComm.Parameters["@WIPDRID"].Value=0;
				objSQlComm.Parameters["@WIPCRID"].Value=0;
				objSQlComm.Parameters["@NETAMOUNT"].Value=dblAmount;
				// ALLOCAMOUNT is read from dblAllocAmount, separately from dblAmount, so the two
				// can differ on the same row.
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value=dblAllocAmount;
				objSQlComm.Parameters["@VATAMOUNT"].Value=0;
				objSQlComm.Parameters["@BALANCE"].Value=0;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value=dblAmount;
				objSQlComm.Parameters["@DISCPERCENT"].Value=0;
				objSQlComm.Parameters["@DISCAMOUNT"].Value=0;
				objSQlComm.Parameters["@YEARFLAG"].Value=strYearFlag;
				objSQlComm.Parameters["@CREATEDBY"].Value=intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value=UserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value=DateTime.Now;
				objSQlComm.Parameters["@CONVERSIONRATE"].Value=ConversionRate;

				objSQlComm.ExecuteNonQuery();

				return true;
			}
			catch(System.Data.SqlClient.SqlException e)
			{
				ErrorMsg=e.ToString();
				objSQlComm.Dispose();
				return false;
			}

		}		
		/// <summary>
		/// Returns the code of a client's job only when the client has exactly one job; otherwise,
		/// or on a SqlException, it returns "".
		/// </summary>
		public string GetDefaultJobCode(int intClient)
		{
			string strJobCode="";

			Cursor.Current=Cursors.WaitCursor;
			// The WHERE on C.ID drops rows with no matching client, so the LEFT OUTER JOIN here
			// acts like an inner join.
			string strsql="select J.CODE AS JOBCODE FROM JOB J LEFT OUTER JOIN CLIENT C ON "; 
			strsql=strsql+" J.CLIENTID = C.ID  WHERE C.ID = @ID";
			SqlCommand sqlComm=new SqlCommand(strsql,Connection);
			sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
			sqlComm.Parameters["@ID"].Value=intClient;
			try
			{
				// The shared Connection is opened only if it is closed, and this path does not
				// close it again on success.
				if(Connection.State==ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataReader objReader = null;
				objReader= sqlComm.ExecuteReader();
				
				int counter=0;
				// Every row overwrites strJobCode and increments counter, so after the loop
				// strJobCode holds the last code read.
				while(objReader.Read())
				{
					strJobCode=objReader["JOBCODE"].ToString();
					counter++;
				}
				objReader.Close();
				sqlComm.Dispose();
				Cursor.Current=Cursors.Default;
				// For example, a client with two jobs gives counter 2 and returns "", and a client
				// with no jobs gives counter 0 and returns "".
				if (counter==1)
					return strJobCode;
				else
					return "";

				

			}
			catch(SqlException err)
			{
				// On error the cursor is reset and the shared Connection is closed, unlike the
				// success path.
				Cursor.Current=Cursors.Default;
				strErrMsg=err.Message;
				Connection.Close();
				sqlComm.Dispose();
				return "";
			}

		}
		/// <summary>
		/// Sums allocations for one client, job and document. With boolNegative it sums AMOUNT
		/// where AdjID matches intDoc; without it, it sums AMOUNT plus DISCOUNT where DOCID matches
		/// intDoc.
		/// </summary>
		public double GetTotalAllocAmount(SqlCommand objSQlComm,int Clientid,int Jobid,int intDoc,bool boolNegative,bool boolActiveJobOnly)
		{
			
			objSQlComm.Parameters.Clear();	

			double doubleAllocAmt=0;
			Cursor.Current=Cursors.WaitCursor;
			string strSQLAmount="";

			if (boolActiveJobOnly)
			{
				// The negative case leaves out DISCOUNT, so only the amount itself is totalled.
				if (boolNegative)
					strSQLAmount="SELECT  SUM (A.AMOUNT) AS ALLOCAMT ";
				else
					strSQLAmount="SELECT  (SUM (A.AMOUNT) + SUM (A.DISCOUNT)) AS ALLOCAMT ";
						
				strSQLAmount=strSQLAmount + "FROM ALLOCATION A ";
				strSQLAmount=strSQLAmount + "Inner Join Job J on A.JobID = J.ID ";
				strSQLAmount=strSQLAmount + "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
				// A job with no status gets a NULL Description through the left join. The IS NULL
				// test keeps such jobs, because a plain <> 'Closed' is not true for NULL and would
				// drop them.
				strSQLAmount=strSQLAmount + " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
				strSQLAmount=strSQLAmount + "AND A.CLIENTID=@CLIENTID AND A.JOBID=@JOBID ";
						
				// The same @DOCID parameter is compared with AdjID in the negative case and with
				// DOCID otherwise.
				if (boolNegative)
					strSQLAmount=strSQLAmount + "AND A.AdjID = @DOCID ";
				else
					strSQLAmount=strSQLAmount + "AND A.DOCID = @DOCID ";

			}
			else
			{
					
				if (boolNegative)
				{
					strSQLAmount="SELECT  SUM (AMOUNT)  AS ALLOCAMT FROM ALLOCATION WHERE CLIENTID=@CLIENTID AND JOBID=@JOBID AND AdjID = @DOCID ";
				}
				else
				{
					strSQLAmount="SELECT  (SUM (AMOUNT) + SUM (DISCOUNT)) AS ALLOCAMT FROM ALLOCATION WHERE CLIENTID=@CLIENTID AND JOBID=@JOBID AND DOCID = @DOCID ";
				}
			}
			// The command must already have an open connection; ExecuteReader on a closed one
			// throws an exception that is not a SqlException, so it is not caught here.
			objSQlComm.CommandText=strSQLAmount;
			objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int ));
			objSQlComm.Parameters["@CLIENTID"].Value=Clientid;
			objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int ));
			objSQlComm.Parameters["@JOBID"].Value=Jobid;
			objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int ));
			objSQlComm.Parameters["@DOCID"].Value=intDoc;
			
			try
			{
				SqlDataReader myReader=null;
				// An aggregate without GROUP BY returns a single row, so the loop below runs once.
				myReader= objSQlComm.ExecuteReader();
						
				while(myReader.Read())
				{
					// SUM over no rows is NULL, and DBNull prints as "", so no matching
					// allocations gives 0. Because NULL plus a number is NULL in SQL, the
					// AMOUNT+DISCOUNT form also gives 0 when every DISCOUNT is NULL.
					if(myReader["ALLOCAMT"].ToString()=="")
					{
						doubleAllocAmt=0;
					}
					else
					{
						doubleAllocAmt=SetDoubleValue(myReader["ALLOCAMT"].ToString());

					}
						
				}
				// The reader is closed before returning so that the caller can run its next
				// command on the same connection.
				myReader.Close();
				Cursor.Current=Cursors.Default;
						
				return doubleAllocAmt;
			}

			catch(SqlException er)
			{
				// A failure returns the running total, which is still 0 unless the row had already
				// been read.
				Cursor.Current=Cursors.Default;
				strErrMsg=er.Message;
				return doubleAllocAmt;
			
			}
		}
		/// <summary>
		/// Totals AMOUNT plus DISCOUNT for a document across every client and job;
		/// boolActiveJobOnly leaves out jobs whose status is Closed.
		/// </summary>
		public double GetTotalAllocAmount(SqlCommand objSQlComm,int intDoc,bool boolActiveJobOnly)
		{
			objSQlComm.Parameters.Clear();	

			double doubleAllocAmt=0;
			Cursor.Current=Cursors.WaitCursor;
			string strSQLAmount="";

			if (boolActiveJobOnly) 
			{
				strSQLAmount="SELECT  (SUM (A.AMOUNT) + SUM (A.DISCOUNT)) AS ALLOCAMT ";
				strSQLAmount=strSQLAmount + "FROM ALLOCATION A ";
				strSQLAmount=strSQLAmount + "Inner Join Job J on A.JobID = J.ID ";
				strSQLAmount=strSQLAmount + "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
				strSQLAmount=strSQLAmount + " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
				strSQLAmount=strSQLAmount + "and A.DOCID = @DOCID ";
			}
			else
			{
				// Without the job filter, allocations whose job has no Job row are counted too;
				// the inner join in the other branch drops them.
				strSQLAmount="SELECT  (SUM (AMOUNT) + SUM (DISCOUNT)) AS ALLOCAMT FROM ALLOCATION WHERE DOCID = @DOCID ";
			}
			objSQlComm.CommandText=strSQLAmount;
			objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int ));
			objSQlComm.Parameters["@DOCID"].Value=intDoc;
			try
			{
				SqlDataReader myReader=null;
				myReader= objSQlComm.ExecuteReader();
						
				while(myReader.Read())
				{
					if(myReader["ALLOCAMT"].ToString()=="")
					{
						doubleAllocAmt=0;
					}
					else
					{
						doubleAllocAmt=SetDoubleValue(myReader["ALLOCAMT"].ToString());

					}

				}
				myReader.Close();
				Cursor.Current=Cursors.Default;
						
				return doubleAllocAmt;
			}

			catch(SqlException er)
			{
				Cursor.Current=Cursors.Default;
				strErrMsg=er.Message;
				return doubleAllocAmt;
			
			}
		}

		/// <summary>
		/// Totals AMOUNT plus DISCOUNT for a document and one client. A non-zero iCostID also
		/// limits the total to jobs in that cost centre, and 0 means all cost centres.
		/// </summary>
		public double GetTotalAllocAmount(SqlCommand objSQlComm,int intDoc,int iClientID, int iCostID, bool boolActiveJobOnly)
		{
			objSQlComm.Parameters.Clear();	

			double doubleAllocAmt=0;
			Cursor.Current=Cursors.WaitCursor;
			string strSQLAmount="";

			if (boolActiveJobOnly) 
			{
				strSQLAmount="SELECT  (SUM (A.AMOUNT) + SUM (A.DISCOUNT)) AS ALLOCAMT ";
				strSQLAmount=strSQLAmount + "FROM ALLOCATION A ";
				strSQLAmount=strSQLAmount + "Inner Join Job J on A.JobID = J.ID ";
				strSQLAmount=strSQLAmount + "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
				strSQLAmount=strSQLAmount + " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
				strSQLAmount=strSQLAmount + "and A.DOCID = @DOCID and A.ClientID=@ClientID ";
				// The cost-centre test is added only for a non-zero iCostID, matching the Add of
				// @CostCentreID below.
				if(iCostID!=0)strSQLAmount=strSQLAmount + "and J.CostCentreID=@CostCentreID ";
			}
			else
			{
				// Without the job join, the cost centre is checked through a subquery on the
				// client's jobs in that cost centre.
				if(iCostID!=0)
					strSQLAmount="SELECT  (SUM (AMOUNT) + SUM (DISCOUNT)) AS ALLOCAMT FROM ALLOCATION WHERE DOCID = @DOCID and ClientID=@ClientID and JobID in(Select ID from Job where ClientID=@ClientID and CostCentreID=@CostCentreID)";
				else
					strSQLAmount="SELECT  (SUM (AMOUNT) + SUM (DISCOUNT)) AS ALLOCAMT FROM ALLOCATION WHERE DOCID = @DOCID and ClientID=@ClientID ";
			}
			objSQlComm.CommandText=strSQLAmount;
			objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int ));
			objSQlComm.Parameters["@DOCID"].Value=intDoc;
			objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int ));
			objSQlComm.Parameters["@ClientID"].Value=iClientID;
			// @CostCentreID is added only when the SQL text names it. Adding it alone, or naming
			// it without adding it, would leave the text and parameters out of step.
			if(iCostID!=0)
			{
				objSQlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int ));
				objSQlComm.Parameters["@CostCentreID"].Value=iCostID;
			}
			try
			{
				SqlDataReader myReader=null;
				myReader= objSQlComm.ExecuteReader();
						
				while(myReader.Read())
				{
					if(myReader["ALLOCAMT"].ToString()=="")
					{
						doubleAllocAmt=0;
					}
					else
					{
						doubleAllocAmt=SetDoubleValue(myReader["ALLOCAMT"].ToString());

					}

				}
				myReader.Close();
				Cursor.Current=Cursors.Default;
						
				return doubleAllocAmt;
			}

			catch(SqlException er)
			{
				Cursor.Current=Cursors.Default;
				strErrMsg=er.Message;
				return doubleAllocAmt;
			
			}
		}
		/// <summary>
		/// Totals AMOUNT alone, with no discount, for allocations that match both the document and
		/// intAdjID.
		/// </summary>
		public double GetTotalAllocAmountByReceipt(SqlCommand objSQlComm,int intDoc,int intAdjID, bool boolActiveJobOnly)
		{
			
			objSQlComm.Parameters.Clear();	

			double doubleAllocAmt=0;
			Cursor.Current=Cursors.WaitCursor;
			string strSQLAmount="";

			if (boolActiveJobOnly) 
			{
				strSQLAmount="SELECT  SUM (A.AMOUNT) AS ALLOCAMT ";
				strSQLAmount=strSQLAmount + "FROM ALLOCATION A ";
				strSQLAmount=strSQLAmount + "Inner Join Job J on A.JobID = J.ID ";
				strSQLAmount=strSQLAmount + "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
				strSQLAmount=strSQLAmount + " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
				strSQLAmount=strSQLAmount + "AND A.DOCID = @DOCID AND A.AdjID = @AdjID ";
			}
			else
			{
				strSQLAmount="SELECT  SUM (AMOUNT)  AS ALLOCAMT FROM ALLOCATION WHERE DOCID = @DOCID AND AdjID = @AdjID ";
			}
			objSQlComm.CommandText=strSQLAmount;
			objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int ));
			objSQlComm.Parameters["@DOCID"].Value=intDoc;
			objSQlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int ));
			objSQlComm.Parameters["@AdjID"].Value=intAdjID;
			try
			{
				SqlDataReader myReader=null;
				myReader= objSQlComm.ExecuteReader();
						
				while(myReader.Read())
				{
					if(myReader["ALLOCAMT"].ToString()=="")
					{
						doubleAllocAmt=0;
					}
					else
					{
						doubleAllocAmt=SetDoubleValue(myReader["ALLOCAMT"].ToString());

					}
							
				}
				myReader.Close();
				Cursor.Current=Cursors.Default;
						
				return doubleAllocAmt;
			}

			catch(SqlException er)
			{
				Cursor.Current=Cursors.Default;
				strErrMsg=er.Message;
				return doubleAllocAmt;
			
			}
		}
		/// <summary>
		/// Totals DISCOUNT for allocations that match both the document and intAdjID. It reuses the
		/// ALLOCAMT alias, so the read loop is the same as in the other totals and doubleAllocAmt
		/// holds the discount.
		/// </summary>
		public double GetTotalDiscAmountByReceipt(SqlCommand objSQlComm,int intDoc,int intAdjID, bool boolActiveJobOnly)
		{
			objSQlComm.Parameters.Clear();	

			double doubleAllocAmt=0;
			Cursor.Current=Cursors.WaitCursor;
			string strSQLAmount="";

			if (boolActiveJobOnly) 
			{
				// If no rows match, or every discount is NULL, SUM gives NULL and the method
				// returns 0.
				strSQLAmount="SELECT  SUM(A.DISCOUNT) AS ALLOCAMT ";
				strSQLAmount=strSQLAmount + "FROM ALLOCATION A ";
				strSQLAmount=strSQLAmount + "Inner Join Job J on A.JobID = J.ID ";
				strSQLAmount=strSQLAmount + "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
				strSQLAmount=strSQLAmount + " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
				strSQLAmount=strSQLAmount + "and A.DOCID = @DOCID  AND A.AdjID = @AdjID ";
			}
			else
			{
				strSQLAmount="SELECT  SUM (DISCOUNT) AS ALLOCAMT FROM ALLOCATION WHERE DOCID = @DOCID AND AdjID = @AdjID " ;
			}
			objSQlComm.CommandText=strSQLAmount;
			objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int ));
			objSQlComm.Parameters["@DOCID"].Value=intDoc;
			objSQlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int ));
			objSQlComm.Parameters["@AdjID"].Value=intAdjID;
			try
			{
				SqlDataReader myReader=null;
				myReader= objSQlComm.ExecuteReader();
						
				while(myReader.Read())
				{
					if(myReader["ALLOCAMT"].ToString()=="")
					{
						doubleAllocAmt=0;
					}
					else
					{
						doubleAllocAmt=SetDoubleValue(myReader["ALLOCAMT"].ToString());

					}
							
				}
				myReader.Close();
				Cursor.Current=Cursors.Default;
						
				return doubleAllocAmt;
			}

			catch(SqlException er)
			{
				Cursor.Current=Cursors.Default;
				strErrMsg=er.Message;
				return doubleAllocAmt;
			
			}
		}
		
	}

}

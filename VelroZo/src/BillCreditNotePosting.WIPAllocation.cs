/*
 * Posts a sales credit note's effect on work-in-progress records, running every statement on
 * this.Connection inside the shared SQLTran transaction. WIPALLOCATION rows link a WIP item to the
 * credit note. The InsertWIPAlloc overloads only write such rows. InsertWIPAllocForAccrued writes
 * or increases a row and also moves the amount from BALANCE to ALLOCAMOUNT on the WIP item, and
 * AdjustAlloc sums a credit note's allocations per WIP item to apply or reverse them in bulk.
 * UpdateWIP keeps the credit note's own WIP lines, adding to an existing line or creating one
 * through InsertWIPForAccrued from the journal's "Bills Raised" line. After a SqlException,
 * ErrorMsg holds the exception text; every catch except AdjustAlloc's outer one also rolls back
 * SQLTran.
 */
using System;
using System.Data;
using System.Data.SqlClient; 

namespace VelroZo
{
	public partial class BillCreditNotePosting
	{
		/// <summary>
		/// Records that this credit note (ADJID = this.ID) allocates AMOUNT against WIP item WIPID
		/// for STAFFID by writing one WIPALLOCATION row; no WIP totals change here. Both dates take
		/// the credit note's dtTranDate. Returns true on success; on a SqlException it stores the
		/// text in ErrorMsg, rolls back SQLTran and returns false, while other exception types
		/// propagate to the caller.
		/// </summary>
		public bool InsertWIPAlloc(int WIPID, int STAFFID, string WIPTRANTYPE, double AMOUNT)
		{
			SqlCommand oInsertCommand = null ;    													
			try
			{
				string strQuery="";
				// The column list and the VALUES list match by position, so a new column needs an
				// entry in both strings plus its own parameter.
				strQuery = "INSERT INTO WIPALLOCATION(WIPID, WIPTRANTYPE, WIPTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, AMOUNT, STAFFID, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strQuery = strQuery + " VALUES ";
				strQuery = strQuery + "(@WIPID, @WIPTRANTYPE, @WIPTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, @AMOUNT, @STAFFID, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				oInsertCommand = new SqlCommand(strQuery ,this.Connection);          
				// The command must join SQLTran: SqlClient refuses to run a command without its
				// Transaction set on a connection that has a pending local transaction, and
				// joining keeps this row inside the posting's rollback.
				oInsertCommand.Transaction = SQLTran;       
				oInsertCommand.Parameters.Add( new SqlParameter("@WIPID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@WIPTRANTYPE", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@WIPTRANDATE", SqlDbType.DateTime));
				oInsertCommand.Parameters.Add( new SqlParameter("@ADJID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));
				oInsertCommand.Parameters.Add( new SqlParameter("@AMOUNT", SqlDbType.Decimal));	
				oInsertCommand.Parameters.Add( new SqlParameter("@STAFFID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@CREATEDBY", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@CREATEDON", SqlDbType.DateTime));
				oInsertCommand.Parameters.Add( new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));						
		  
				oInsertCommand.Parameters["@WIPID"].Value = WIPID;
				oInsertCommand.Parameters["@WIPTRANTYPE"].Value = WIPTRANTYPE;         
				oInsertCommand.Parameters["@WIPTRANDATE"].Value = dtTranDate; 
				oInsertCommand.Parameters["@ADJID"].Value = this.ID; 
				// The fixed type 'Sales Cr. Note' is the value AdjustAlloc filters on when it
				// totals this credit note's allocations.
				oInsertCommand.Parameters["@ADJTRANTYPE"].Value = "Sales Cr. Note";         
				oInsertCommand.Parameters["@ADJTRANDATE"].Value = dtTranDate; 
				oInsertCommand.Parameters["@AMOUNT"].Value = AMOUNT;
				oInsertCommand.Parameters["@STAFFID"].Value = STAFFID;
				// A positive CreatedBy means an existing record is being rewritten, so its
				// original creator and CreatedOn are kept; zero or below records the current
				// UserID and clock time. For example, CreatedBy 12 stores 12, while CreatedBy 0
				// stores UserID. The last-changed pair always takes the current user and time.
				if (this.CreatedBy > 0)
				{
					oInsertCommand.Parameters["@CREATEDBY"].Value = this.CreatedBy;
					oInsertCommand.Parameters["@CREATEDON"].Value = this.CreatedOn;
				}	
				else
				{
					oInsertCommand.Parameters["@CREATEDBY"].Value = this.UserID;
					oInsertCommand.Parameters["@CREATEDON"].Value = DateTime.Now;
				}	
				oInsertCommand.Parameters["@LASTCHANGEDBY"].Value = this.UserID;
				oInsertCommand.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
				oInsertCommand.ExecuteNonQuery();
		 		return true;
			}
			catch(SqlException oInsertException)
			{
				this.ErrorMsg = oInsertException.ToString();
				// The rollback covers the whole shared transaction, so every earlier step of the
				// posting done on SQLTran is undone too, not just this insert.
				SQLTran.Rollback();
				oInsertCommand.Dispose();
                return false;
			}
		}
		
		/// <summary>
		/// Same insert as the overload above, except that WIPTRANDATE takes dtWIPDate while
		/// ADJTRANDATE still takes the credit note's dtTranDate.
		/// </summary>
		public bool InsertWIPAlloc(int WIPID, int STAFFID, 
		string WIPTRANTYPE, DateTime dtWIPDate, double AMOUNT)
		{
			SqlCommand oInsertCommand = null ;    													
			try
			{
				string strQuery="";
				strQuery = "INSERT INTO WIPALLOCATION(WIPID, WIPTRANTYPE, WIPTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, AMOUNT, STAFFID, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strQuery = strQuery + " VALUES ";
				strQuery = strQuery + "(@WIPID, @WIPTRANTYPE, @WIPTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, @AMOUNT, @STAFFID, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				oInsertCommand = new SqlCommand(strQuery ,this.Connection);          
				oInsertCommand.Transaction = SQLTran;       
				oInsertCommand.Parameters.Add( new SqlParameter("@WIPID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@WIPTRANTYPE", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@WIPTRANDATE", SqlDbType.DateTime));
				oInsertCommand.Parameters.Add( new SqlParameter("@ADJID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));
				oInsertCommand.Parameters.Add( new SqlParameter("@AMOUNT", SqlDbType.Decimal));	
				oInsertCommand.Parameters.Add( new SqlParameter("@STAFFID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@CREATEDBY", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@CREATEDON", SqlDbType.DateTime));
				oInsertCommand.Parameters.Add( new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));						
		  
				oInsertCommand.Parameters["@WIPID"].Value = WIPID;
				oInsertCommand.Parameters["@WIPTRANTYPE"].Value = WIPTRANTYPE;         
				// The only difference from the first overload: the WIP item's own date is stored
				// on the WIP side instead of the credit note date.
				oInsertCommand.Parameters["@WIPTRANDATE"].Value = dtWIPDate; 
				oInsertCommand.Parameters["@ADJID"].Value = this.ID; 
				oInsertCommand.Parameters["@ADJTRANTYPE"].Value = "Sales Cr. Note";         
				oInsertCommand.Parameters["@ADJTRANDATE"].Value = dtTranDate; 
				oInsertCommand.Parameters["@AMOUNT"].Value = AMOUNT;
				oInsertCommand.Parameters["@STAFFID"].Value = STAFFID;
				if (this.CreatedBy > 0)
				{
					oInsertCommand.Parameters["@CREATEDBY"].Value = this.CreatedBy;
					oInsertCommand.Parameters["@CREATEDON"].Value = this.CreatedOn;
				}	
				else
				{
					oInsertCommand.Parameters["@CREATEDBY"].Value = this.UserID;
					oInsertCommand.Parameters["@CREATEDON"].Value = DateTime.Now;
				}	
				oInsertCommand.Parameters["@LASTCHANGEDBY"].Value = this.UserID;
				oInsertCommand.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
				oInsertCommand.ExecuteNonQuery();
		 		return true;
			}
			catch(SqlException oInsertException)
			{
				this.ErrorMsg = oInsertException.ToString();
				SQLTran.Rollback();
				oInsertCommand.Dispose();
                return false;
			}
		}
		
		/// <summary>
		/// Adds AMOUNT to the allocation between WIPID and the given ADJID, then moves the same
		/// amount from BALANCE to ALLOCAMOUNT on the WIP item. When IgnoreWIP is anything but "No"
		/// (compared case-sensitively), nothing is written and true is returned. Repeated calls
		/// accumulate on one row: 30 and then 50 leave a single allocation of 80.
		/// </summary>
		public bool InsertWIPAllocForAccrued(int WIPID, int STAFFID, string WIPTRANTYPE, 
		DateTime WIPTRANDATE, int ADJID, string ADJTRANTYPE, DateTime ADJTRANDATE, double AMOUNT)
		{
			SqlCommand oSqlCommand = null;			
			try
			{	
				if (this.IgnoreWIP=="No")
				{
					string strSQLString;
					// The existence check matches on WIPID and ADJID only, so an existing row with
					// a different ADJTRANTYPE or STAFFID is increased instead of a second row
					// being added.
					strSQLString = "SELECT COUNT(*) AS TCNT FROM WIPALLOCATION WHERE WIPID=@WIPID AND ADJID=@ADJID";
					oSqlCommand = new SqlCommand(strSQLString, this.Connection);
					oSqlCommand.Transaction = SQLTran;
					oSqlCommand.Parameters.Add(new SqlParameter("@WIPID",SqlDbType.Int));
					oSqlCommand.Parameters.Add(new SqlParameter("@ADJID",SqlDbType.Int));
					oSqlCommand.Parameters["@WIPID"].Value = WIPID;
					oSqlCommand.Parameters["@ADJID"].Value = ADJID;
					SqlDataReader dtrd;	
					dtrd = oSqlCommand.ExecuteReader();
					int intCnt=0;	
					while(dtrd.Read())
						intCnt = int.Parse(dtrd["TCNT"].ToString());
					// The reader must be closed before the same command and connection run another
					// statement; without multiple active result sets, SqlClient throws while a
					// reader is open.
					dtrd.Close();
							
					if (intCnt <= 0)
					{
						strSQLString = "INSERT INTO WIPALLOCATION(WIPID, WIPTRANTYPE, WIPTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, AMOUNT, STAFFID, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
						strSQLString = strSQLString + " VALUES ";
						strSQLString = strSQLString + "(@WIPID, @WIPTRANTYPE, @WIPTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, @AMOUNT, @STAFFID, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
						// Parameters are cleared before the command is reused, so none from the
						// count query stay behind next to the new ones.
						oSqlCommand.Parameters.Clear();
						oSqlCommand.CommandText = strSQLString;
						oSqlCommand.Parameters.Add( new SqlParameter("@WIPID", SqlDbType.Int));
						oSqlCommand.Parameters.Add( new SqlParameter("@WIPTRANTYPE", SqlDbType.VarChar));
						oSqlCommand.Parameters.Add( new SqlParameter("@WIPTRANDATE", SqlDbType.DateTime));
						oSqlCommand.Parameters.Add( new SqlParameter("@ADJID", SqlDbType.Int));
						oSqlCommand.Parameters.Add( new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
						oSqlCommand.Parameters.Add( new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));
						oSqlCommand.Parameters.Add( new SqlParameter("@AMOUNT", SqlDbType.Decimal));	
						oSqlCommand.Parameters.Add( new SqlParameter("@STAFFID", SqlDbType.Int));
						oSqlCommand.Parameters.Add( new SqlParameter("@CREATEDBY", SqlDbType.Int));
						oSqlCommand.Parameters.Add( new SqlParameter("@CREATEDON", SqlDbType.DateTime));
						oSqlCommand.Parameters.Add( new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
						oSqlCommand.Parameters.Add( new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
				
						oSqlCommand.Parameters["@WIPID"].Value = WIPID;
						oSqlCommand.Parameters["@WIPTRANTYPE"].Value = WIPTRANTYPE;         
						oSqlCommand.Parameters["@WIPTRANDATE"].Value = WIPTRANDATE; 
						oSqlCommand.Parameters["@ADJID"].Value = ADJID; 
						oSqlCommand.Parameters["@ADJTRANTYPE"].Value = ADJTRANTYPE;         
						oSqlCommand.Parameters["@ADJTRANDATE"].Value = ADJTRANDATE; 
						oSqlCommand.Parameters["@AMOUNT"].Value = AMOUNT;
						oSqlCommand.Parameters["@STAFFID"].Value = STAFFID;
						if (this.CreatedBy > 0)
						{
							oSqlCommand.Parameters["@CREATEDBY"].Value = this.CreatedBy;
							oSqlCommand.Parameters["@CREATEDON"].Value = this.CreatedOn;
						}
						else
						{
							oSqlCommand.Parameters["@CREATEDBY"].Value = this.UserID;
							oSqlCommand.Parameters["@CREATEDON"].Value = DateTime.Now;
						}
						oSqlCommand.Parameters["@LASTCHANGEDBY"].Value = this.UserID;
						oSqlCommand.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
					}
					else
					{
						// For an existing allocation only AMOUNT grows; dates, staff and audit
						// columns keep the values from the first insert.
						strSQLString = "UPDATE WIPALLOCATION SET AMOUNT=AMOUNT+@AMOUNT WHERE WIPID=@WIPID AND ADJID=@ADJID";
						oSqlCommand.Parameters.Clear();
						oSqlCommand.CommandText = strSQLString;
						oSqlCommand.Parameters.Add( new SqlParameter("@WIPID", SqlDbType.Int));
						oSqlCommand.Parameters.Add( new SqlParameter("@ADJID", SqlDbType.Int));
						oSqlCommand.Parameters.Add( new SqlParameter("@AMOUNT", SqlDbType.Decimal));
				
						oSqlCommand.Parameters["@WIPID"].Value = WIPID;
						oSqlCommand.Parameters["@ADJID"].Value = ADJID;
						oSqlCommand.Parameters["@AMOUNT"].Value = AMOUNT;
					}
					oSqlCommand.ExecuteNonQuery();
					
					// Both branches change the WIP item by the same AMOUNT. With ALLOCAMOUNT 100,
					// BALANCE 200 and AMOUNT 50, the row becomes 150 and 150. Only Time, Expense
					// and Journal items match, so for any other type the allocation row is still
					// written but the totals stay unchanged.
					strSQLString = "UPDATE WIP SET ALLOCAMOUNT=(ALLOCAMOUNT+@AMOUNT), BALANCE=(BALANCE-@AMOUNT) ";
					strSQLString = strSQLString + "WHERE ID = @ID AND TRANTYPE IN('Time','Expense','Journal')";
					oSqlCommand.CommandText = strSQLString;
					oSqlCommand.Parameters.Clear();
					oSqlCommand.Parameters.Add( new SqlParameter("@ID", SqlDbType.Int));
					oSqlCommand.Parameters.Add( new SqlParameter("@AMOUNT", SqlDbType.Decimal));
					oSqlCommand.Parameters["@ID"].Value = WIPID;
					oSqlCommand.Parameters["@AMOUNT"].Value = AMOUNT;
					oSqlCommand.ExecuteNonQuery();
					oSqlCommand.Dispose();
				}
				return true;
			}
			catch(SqlException ex)
			{
				this.ErrorMsg = ex.ToString();
				this.SQLTran.Rollback();
				oSqlCommand.Dispose();
                return false;
			}	
		}
	
		/// <summary>
		/// Inserts a credit note WIP line whose net, gross and balance all equal mAmount. VAT and
		/// allocated amount start at zero. WIPCRID is stored as 0, and WIPDRID too except on an
		/// Accrued WIP line, which keeps mWIPDrID.
		/// </summary>
		public bool InsertWIPForAccrued(int mJournalID, string mDocNo, string mRefNo, int mParentClientID,
		string mTranSubType, DateTime mTranDate, int mPeriodNo, int mClientId, int mJobID, int mWIPDrID, int mWIPCrID,
		double mAmount, string mProforma)
		{
			SqlCommand oInsertCommand = null ;    													
			try
			{
				string strQuery="";
				strQuery = "INSERT INTO WIP(JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
				strQuery = strQuery + "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
				strQuery = strQuery + "VATAMOUNT, GROSSAMOUNT, ALLOCAMOUNT, BALANCE, PROFORMABILL,SignedOff, IGNOREWIP,";
				strQuery = strQuery + "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strQuery = strQuery + " VALUES ";
				strQuery = strQuery + "(@JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
				strQuery = strQuery + "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
				strQuery = strQuery + "@GROSSAMOUNT, @ALLOCAMOUNT, @BALANCE, @PROFORMABILL,@SignedOff, @IGNOREWIP,";
				strQuery = strQuery + "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
				oInsertCommand = new SqlCommand(strQuery ,this.Connection);          
				oInsertCommand.Transaction = SQLTran;       
				oInsertCommand.Parameters.Add( new SqlParameter("@JOURNALID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@DOCNO", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@REFNO", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@TRANDATE", SqlDbType.DateTime));
				oInsertCommand.Parameters.Add( new SqlParameter("@PERIODNO", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@PARENTCLIENTID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@CLIENTID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@JOBID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@WIPDRID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@WIPCRID", SqlDbType.Int));	 
				oInsertCommand.Parameters.Add( new SqlParameter("@DISCPERCENT", SqlDbType.Decimal));	 
				oInsertCommand.Parameters.Add( new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));	 
				oInsertCommand.Parameters.Add( new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));	
				oInsertCommand.Parameters.Add( new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));	
				oInsertCommand.Parameters.Add( new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));	
				oInsertCommand.Parameters.Add( new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));	
				oInsertCommand.Parameters.Add( new SqlParameter("@BALANCE", SqlDbType.Decimal));
				oInsertCommand.Parameters.Add( new SqlParameter("@PROFORMABILL", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@SignedOff", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@IGNOREWIP", SqlDbType.VarChar));
				oInsertCommand.Parameters.Add( new SqlParameter("@CREATEDBY", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@CREATEDON", SqlDbType.DateTime));
				oInsertCommand.Parameters.Add( new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
		  
				oInsertCommand.Parameters["@JOURNALID"].Value = mJournalID;
				oInsertCommand.Parameters["@DOCNO"].Value = mDocNo;         
				oInsertCommand.Parameters["@REFNO"].Value = mRefNo; 
				// The type is always 'Sales Credit Note', the value UpdateWIP counts on and
				// AdjustAlloc matches for Accrued WIP lines.
				oInsertCommand.Parameters["@TRANTYPE"].Value = "Sales Credit Note";         
				oInsertCommand.Parameters["@TRANSUBTYPE"].Value = mTranSubType;  
				oInsertCommand.Parameters["@TRANDATE"].Value = mTranDate; 
				oInsertCommand.Parameters["@PERIODNO"].Value = mPeriodNo;	
				oInsertCommand.Parameters["@PARENTCLIENTID"].Value = mParentClientID;	
				oInsertCommand.Parameters["@CLIENTID"].Value = mClientId;
				oInsertCommand.Parameters["@JOBID"].Value = mJobID;
				oInsertCommand.Parameters["@WIPDRID"].Value = 0;
				// On an Accrued WIP line, WIPDRID keeps mWIPDrID, which lets UpdateWIP tell apart
				// several accrued lines of one journal, client and job.
				if (mTranSubType=="Accrued WIP")
					oInsertCommand.Parameters["@WIPDRID"].Value = mWIPDrID;
				oInsertCommand.Parameters["@WIPCRID"].Value = 0; 
				oInsertCommand.Parameters["@NETAMOUNT"].Value = mAmount;
				oInsertCommand.Parameters["@VATAMOUNT"].Value = 0;
				oInsertCommand.Parameters["@ALLOCAMOUNT"].Value = 0;
				oInsertCommand.Parameters["@BALANCE"].Value = mAmount;
				oInsertCommand.Parameters["@GROSSAMOUNT"].Value = mAmount;
				oInsertCommand.Parameters["@DISCPERCENT"].Value = 0;		
				oInsertCommand.Parameters["@DISCAMOUNT"].Value = 0;
				oInsertCommand.Parameters["@PROFORMABILL"].Value = mProforma;
				// An empty CurrentStatus is treated the same as 'Signed Off'; any other status
				// stores 'No'.
				if ((this.CurrentStatus=="Signed Off") || (this.CurrentStatus==""))
					oInsertCommand.Parameters["@SignedOff"].Value = "Yes";
				else
					oInsertCommand.Parameters["@SignedOff"].Value = "No";
				oInsertCommand.Parameters["@IGNOREWIP"].Value = "No";								
				if (this.CreatedBy > 0)
				{
					oInsertCommand.Parameters["@CREATEDBY"].Value = this.CreatedBy;
					oInsertCommand.Parameters["@CREATEDON"].Value = this.CreatedOn;
				}
				else
				{
					oInsertCommand.Parameters["@CREATEDBY"].Value = this.UserID;
					oInsertCommand.Parameters["@CREATEDON"].Value = DateTime.Now;
				}
				oInsertCommand.Parameters["@LASTCHANGEDBY"].Value = this.UserID;
				oInsertCommand.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
				oInsertCommand.ExecuteNonQuery();
				oInsertCommand.Dispose();
		 		return true;
			}
			catch(SqlException oInsertException)
			{
				this.ErrorMsg = oInsertException.ToString();
				SQLTran.Rollback();
				return false;
			}
		}
		
		/// <summary>
		/// Adds AMT to the net amount of this journal's credit note WIP line for a client, job and
		/// sub-type, and creates the line through InsertWIPForAccrued when none exists. For
		/// 'Accrued WIP' the match also requires WIPDRID, giving each debit item its own line; for
		/// other sub-types WIPDRID is ignored and the new line stores 0. A SqlException sets
		/// ErrorMsg, rolls back SQLTran and returns false.
		/// </summary>
		public bool UpdateWIP(int JournalID, int CLIENTID, int JOBID, string TRANSUBTYPE, double AMT, int WIPDRID)
		{
			SqlCommand oInsertCommand = null ;			
			try
			{		
				string strQuery="";
				strQuery = "SELECT COUNT(*) AS TCNT FROM WIP WHERE TRANTYPE='Sales Credit Note' AND TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID";
				// The WIPDRID filter and its parameter are added under the same condition, which
				// keeps the SQL text and the parameter list in step.
				if (TRANSUBTYPE=="Accrued WIP")
					strQuery = strQuery + " AND WIPDRID=@WIPDRID";
				oInsertCommand = new SqlCommand(strQuery ,this.Connection);          
				oInsertCommand.Transaction = SQLTran;       
				oInsertCommand.Parameters.Add( new SqlParameter("@JOURNALID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));	
				oInsertCommand.Parameters.Add( new SqlParameter("@CLIENTID", SqlDbType.Int));
				oInsertCommand.Parameters.Add( new SqlParameter("@JOBID", SqlDbType.Int));
				oInsertCommand.Parameters["@JOURNALID"].Value = JournalID;
				oInsertCommand.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
				oInsertCommand.Parameters["@CLIENTID"].Value = CLIENTID;
				oInsertCommand.Parameters["@JOBID"].Value = JOBID;
				if (TRANSUBTYPE=="Accrued WIP")
					oInsertCommand.Parameters.Add( new SqlParameter("@WIPDRID", SqlDbType.Int)).Value = WIPDRID;
				SqlDataReader dtrd;	
				dtrd = oInsertCommand.ExecuteReader();
				int intCnt=0;	
				while(dtrd.Read())
					intCnt = Convert.ToInt32(dtrd["TCNT"].ToString());
				dtrd.Close();
							
				// When the count is zero, the new line takes its document, reference, parent
				// client and proforma values from the credit note's "Bills Raised" row of the same
				// journal, client and job. Each field keeps its empty or zero default unless a
				// row is returned.
				if (intCnt <= 0)
				{
					string strDocNo="";
					string strRefNo="";
					int intParentID=0;
					string strProforma="";
					strQuery = "SELECT DOCNO, REFNO, PARENTCLIENTID, PROFORMABILL FROM WIP WHERE TRANTYPE='Sales Credit Note' AND TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID";
					oInsertCommand.Parameters.Clear();
					oInsertCommand.CommandText = strQuery;
					oInsertCommand.Parameters.Add( new SqlParameter("@JOURNALID", SqlDbType.Int));
					oInsertCommand.Parameters.Add( new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));	
					oInsertCommand.Parameters.Add( new SqlParameter("@CLIENTID", SqlDbType.Int));
					oInsertCommand.Parameters.Add( new SqlParameter("@JOBID", SqlDbType.Int));
					oInsertCommand.Parameters["@JOURNALID"].Value = JournalID;
					oInsertCommand.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
					oInsertCommand.Parameters["@CLIENTID"].Value = CLIENTID;
					oInsertCommand.Parameters["@JOBID"].Value = JOBID;
					dtrd.Close();
					dtrd = oInsertCommand.ExecuteReader();
					while(dtrd.Read())
					{
						strDocNo = dtrd["DOCNO"].ToString();
						strRefNo = dtrd["REFNO"].ToString();
						// If several Bills Raised rows match, the values of the last row read win.
						intParentID = Convert.ToInt32(dtrd["PARENTCLIENTID"].ToString());
						strProforma = dtrd["PROFORMABILL"].ToString();
					}
					dtrd.Close();
					
					// The new line takes the class's dtTranDate and intPeriodNo, not values from
					// the Bills Raised row; AMT becomes its net, gross and balance.
					this.InsertWIPForAccrued(JournalID, strDocNo, strRefNo, intParentID,TRANSUBTYPE, dtTranDate, intPeriodNo,
						CLIENTID, JOBID, WIPDRID, 0, AMT, strProforma);
				}
				else
				{
					// For an existing line only NETAMOUNT changes; GROSSAMOUNT and BALANCE keep
					// their values from creation. A line created with 100 followed by an AMT of
					// -100 leaves a NETAMOUNT of 0.
					strQuery = "UPDATE WIP SET NETAMOUNT=NETAMOUNT + @AMOUNT WHERE TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID ";
					if (TRANSUBTYPE=="Accrued WIP")
						strQuery = strQuery + "AND WIPDRID=@WIPDRID";
					oInsertCommand.Parameters.Clear();
					oInsertCommand.CommandText = strQuery;
					oInsertCommand.Parameters.Add( new SqlParameter("@JOURNALID", SqlDbType.Int));
					oInsertCommand.Parameters.Add( new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));	
					oInsertCommand.Parameters.Add( new SqlParameter("@CLIENTID", SqlDbType.Int));
					oInsertCommand.Parameters.Add( new SqlParameter("@JOBID", SqlDbType.Int));
					oInsertCommand.Parameters.Add( new SqlParameter("@AMOUNT", SqlDbType.Decimal));
					if (TRANSUBTYPE=="Accrued WIP")
						oInsertCommand.Parameters.Add( new SqlParameter("@WIPDRID", SqlDbType.Int));
					oInsertCommand.Parameters["@JOURNALID"].Value = JournalID;
					oInsertCommand.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
					oInsertCommand.Parameters["@CLIENTID"].Value = CLIENTID;
					oInsertCommand.Parameters["@JOBID"].Value = JOBID;
					oInsertCommand.Parameters["@AMOUNT"].Value = AMT;
					if (TRANSUBTYPE=="Accrued WIP")
						oInsertCommand.Parameters["@WIPDRID"].Value = WIPDRID;
				}
				oInsertCommand.ExecuteNonQuery();		
				
				if (TRANSUBTYPE=="Accrued WIP")
				{
					// For Accrued WIP, lines whose net amount is zero, such as the 100 plus -100
					// case, are deleted. The statement reuses the parameters already on the
					// command and sets only @AMOUNT, adding it when the insert branch left none.
					// It has no WIPDRID condition.
					strQuery = "DELETE FROM WIP WHERE TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID AND NETAMOUNT=@AMOUNT";
					oInsertCommand.CommandText = strQuery;
					if (!oInsertCommand.Parameters.Contains("@AMOUNT"))
						oInsertCommand.Parameters.Add( new SqlParameter("@AMOUNT", SqlDbType.Decimal));
					oInsertCommand.Parameters["@AMOUNT"].Value = 0;
					oInsertCommand.ExecuteNonQuery();	
				}	
				oInsertCommand.Dispose();
		 		return true;
			}
			catch(SqlException oInsertException)
			{
				this.ErrorMsg = oInsertException.ToString();
				SQLTran.Rollback();
				return false;
			}
		}
		
		/// <summary>
		/// Applies or undoes, on the WIP items, the allocations this credit note holds in
		/// WIPALLOCATION. With AdjustMode "Reverse", each total is subtracted from ALLOCAMOUNT and
		/// added back to BALANCE; any other value, null included, does the opposite. The method
		/// returns nothing, so a failure shows only through ErrorMsg.
		/// </summary>
		public void AdjustAlloc(string AdjustMode)
		{
			SqlCommand oSqlCommand = null;
			try
			{	
				string strSQLString="";
				// Grouping by WIPID updates each WIP item once with the sum of its allocation
				// rows: rows of 40 and 60 for WIP 7 give one total of 100.
				strSQLString = "SELECT ADJID, WIPID, SUM(AMOUNT) AS TOTAMOUNT FROM WIPALLOCATION ";
				strSQLString = strSQLString + "WHERE ADJID=@ADJID AND ADJTRANTYPE='Sales Cr. Note' ";
				strSQLString = strSQLString + "GROUP BY ADJID, WIPID";

				if (this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				oSqlCommand = new SqlCommand(strSQLString, this.Connection);
				oSqlCommand.Transaction = SQLTran;			

				SqlDataReader dtrd = null;
				oSqlCommand.Parameters.Add(new SqlParameter("@ADJID",SqlDbType.Int));
				oSqlCommand.Parameters["@ADJID"].Value = this.ID;
				dtrd = oSqlCommand.ExecuteReader();
				// Rows are copied into a DataTable first because the reader has to be closed
				// before the same connection can run the updates.
				DataTable dtbl = new DataTable();
				dtbl.Columns.Add("ADJID", Type.GetType("System.Int32"));
				dtbl.Columns.Add("WIPID", Type.GetType("System.Int32"));
				dtbl.Columns.Add("TOTAMOUNT", Type.GetType("System.Decimal"));
				while(dtrd.Read())
				{
					dtbl.Rows.Add(new object[]{int.Parse(dtrd["ADJID"].ToString()), 
					int.Parse(dtrd["WIPID"].ToString()), 
					Double.Parse(dtrd["TOTAMOUNT"].ToString())});
				}
				dtrd.Close();

				// With no allocations for this.ID, the method ends without running any update.
				if (dtbl.Rows.Count>0)
				{
					strSQLString = "";
					// With a total of 100, 'Reverse' turns ALLOCAMOUNT 100 and BALANCE 0 into 0
					// and 100; any other mode moves 100 the other way.
					if (AdjustMode=="Reverse")
						strSQLString = "UPDATE WIP SET ALLOCAMOUNT=(ALLOCAMOUNT-@AMOUNT), BALANCE=(BALANCE+@AMOUNT) ";
					else
						strSQLString = "UPDATE WIP SET ALLOCAMOUNT=(ALLOCAMOUNT+@AMOUNT), BALANCE=(BALANCE-@AMOUNT) ";
					// Besides Time, Expense and Journal items, Accrued WIP credit note lines match
					// here, a wider set than the one InsertWIPAllocForAccrued updates.
					strSQLString = strSQLString + "WHERE ID = @ID AND (TRANTYPE IN('Time','Expense','Journal') OR ";
					strSQLString = strSQLString + "((TRANTYPE='Sales Credit Note') AND (TRANSUBTYPE='Accrued WIP')))";
					oSqlCommand.CommandText = strSQLString;
					oSqlCommand.Parameters.Clear();
					oSqlCommand.Parameters.Add( new SqlParameter("@ID", SqlDbType.Int));
					oSqlCommand.Parameters.Add( new SqlParameter("@AMOUNT", SqlDbType.Decimal));
				
					// Items are updated one at a time. The first SqlException rolls back SQLTran
					// and returns, so later items are never processed and the earlier updates are
					// undone with the rollback.
					for (int i=0; i<dtbl.Rows.Count; i++)
					{
						try
						{
							oSqlCommand.Parameters["@ID"].Value = int.Parse(dtbl.Rows[i]["WIPID"].ToString());
							oSqlCommand.Parameters["@AMOUNT"].Value = Double.Parse(dtbl.Rows[i]["TOTAMOUNT"].ToString());
							oSqlCommand.ExecuteNonQuery();
						}
						catch(SqlException ex)
						{
							this.ErrorMsg = ex.ToString();
							this.SQLTran.Rollback();
							oSqlCommand.Dispose();
							return;
						}
					}
				}
			}
			catch(SqlException ex)
			{
				// Errors from the grouping query land here; ErrorMsg is set but SQLTran is not
				// rolled back, unlike the per-item failure above.
				this.ErrorMsg = ex.ToString();
				oSqlCommand.Dispose();
				return;
			}
		}
	}
}

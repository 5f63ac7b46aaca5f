/*
 * Writes Sales Credit Note rows into the JOURNAL table on the class's shared Connection, inside
 * its shared SQLTran. InsertBillforSplit writes two rows for one split line: a VAT row, then an
 * Analysis row whose VATREFID points back to the VAT row's ID. InsertControlForCostCentre writes
 * one Control row for a cost centre, crediting NET + VATAmt against the sales control nominal.
 * Both read the same instance state (TranID, DocNo, TranDate, approval IDs and dates, and so on),
 * so that state, Connection and an open SQLTran must be set before either is called. On a
 * SqlException each one rolls back SQLTran, stores the error text in ErrorMsg and returns false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace VelroZo
{
	public partial class BillCreditNotePosting
	{
		#region public methods
		/// <summary>
		/// Posts one split line as two JOURNAL rows in SQLTran and returns true. The VAT row debits
		/// VATAmt to VATControlID. The Analysis row debits NET to NomID and carries the VAT row's
		/// ID in VATREFID. Both rows record NET, VATAmt and a gross of NET + VATAmt. It never
		/// commits; the caller owns the transaction.
		/// </summary>
		public bool InsertBillforSplit(double NET, int VATID, string VATCode, double VATRate,
			double VATAmt, int NomID, string Narr)
		{
			SqlCommand myCommand = null;
            try 
			{
                // Define INSERT query.
				string strSql;
				strSql ="INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO,";
				strSql +="REFNO, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE,";
				strSql +="NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
				strSql +="NARRATION, VATREFID, VATID, VATCODE, VATRATE,";
				strSql +="NETAMOUNT, GROSSAMOUNT, BALANCE, COSTCENTREID,CurrentStatus,DraftedByID,DraftDate,ReviewedByID,ReviewDate,ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID, ";
				strSql +="CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,YEARFLAG,CONVERSIONRATE,VATDATE)";
				strSql +=" VALUES ";
				strSql +="(@TRANID, @CLIENTID, @JOBID, @DocNO,";
				strSql +="@REFNO, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE,";
				strSql +="@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
				strSql +="@VATAMOUNT, @NARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
				strSql +="@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @COSTCENTREID,@CurrentStatus,@DraftedByID,@DraftDate,@ReviewedByID,@ReviewDate,@ApprovedByID,@ApproveDate,@SignOffByID,@SignOffDate,@PartnerID,@ManagerID,@LeadStaffID," ;
				strSql +="@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@YEARFLAG,@CONVERSIONRATE,@VATDATE)";
				myCommand = new SqlCommand(strSql,Connection);
				// A command on a connection with a pending local transaction must be given that
				// transaction, or ADO.NET refuses to execute it, so every statement below runs
				// inside SQLTran.
				myCommand.Transaction =SQLTran;
				// Each placeholder in the INSERT text needs a matching parameter here. The order
				// of Add calls does not matter because values are assigned by name, but a missing
				// name makes the server reject the statement.
				myCommand.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@TRANDATE",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@PERIODNO",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@VATREFID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@VATID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@VATCODE",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@VATRATE",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@CurrentStatus",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@DraftedByID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@DraftDate",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@ReviewedByID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ReviewDate",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@ApprovedByID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ApproveDate",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@SignOffByID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@SignOffDate",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@PartnerID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ManagerID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@LeadStaffID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@YEARFLAG",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@CONVERSIONRATE",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@VATDATE",SqlDbType.DateTime));
								
				// A positive CreatedBy means the row keeps an existing creator and CreatedOn.
				// Otherwise the current UserID and the current time count as creator, while
				// last-changed is always the current user and time.
				if(CreatedBy >0)
				{
					myCommand.Parameters["@CREATEDBY"].Value =CreatedBy;
					myCommand.Parameters["@CREATEDON"].Value =CreatedOn;
				}
				else
				{
					myCommand.Parameters["@CREATEDBY"].Value =UserID;
					myCommand.Parameters["@CREATEDON"].Value =System.DateTime.Now;
				}
				myCommand.Parameters["@LASTCHANGEDBY"].Value =UserID;
				myCommand.Parameters["@LASTCHANGEDON"].Value =System.DateTime.Now;

				// VATDATE defaults to NULL and is only replaced further down when a VAT date is
				// present.
				myCommand.Parameters["@VATDATE"].Value=System.DBNull.Value;

				myCommand.Parameters["@TRANID"].Value =TranID;
				myCommand.Parameters["@CLIENTID"].Value =ClientID;
				// When the job is split across jobs, the row is stored with JOBID 0 instead of the
				// instance JobID.
				if (IsJobSplitted)
					myCommand.Parameters["@JOBID"].Value =0;
				else
					myCommand.Parameters["@JOBID"].Value =JobID;
				myCommand.Parameters["@DocNO"].Value =DocNo;
				myCommand.Parameters["@REFNO"].Value =RefNo;
				myCommand.Parameters["@TRANDATE"].Value =TranDate;
				myCommand.Parameters["@PERIODNO"].Value =PeriodNo;
				myCommand.Parameters["@TRANTYPE"].Value ="Sales Credit Note";
				myCommand.Parameters["@TRANSUBTYPE"].Value ="VAT";
				// The VAT row posts to the VAT control nominal and records the sales control as
				// its analysis account.
				myCommand.Parameters["@NOMINALID"].Value =VATControlID;
				myCommand.Parameters["@ANALYSISID"].Value =SalesControlID;
				myCommand.Parameters["@COSTCENTREID"].Value =CostCentreID;
				// The VAT row is a pure debit of the VAT amount. Example: NET 100, VATAmt 20 gives
				// DEBIT 20, CREDIT 0.
				myCommand.Parameters["@DEBIT"].Value =VATAmt;
				myCommand.Parameters["@CREDIT"].Value =0;
				myCommand.Parameters["@VATAMOUNT"].Value =VATAmt;
				// Narration is cut to its first 2048 characters. A 3000-character Narr is stored
				// as characters 0 to 2047, and a shorter one is stored unchanged.
				if (Narr.Length > 2048)
					myCommand.Parameters["@NARRATION"].Value=Narr.Substring(0,2048);
				else
					myCommand.Parameters["@NARRATION"].Value=Narr;
				// The VAT row references no other row. Only the Analysis row written next carries
				// a VATREFID.
				myCommand.Parameters["@VATREFID"].Value =0;
				myCommand.Parameters["@VATID"].Value =VATID;
				myCommand.Parameters["@VATCODE"].Value =VATCode;
				myCommand.Parameters["@VATRATE"].Value =VATRate;
				myCommand.Parameters["@NETAMOUNT"].Value =NET;
				// Gross and balance are both NET + VATAmt. With NET 100 and VATAmt 20, each is 120
				// on this row and again on the Analysis row.
				myCommand.Parameters["@GROSSAMOUNT"].Value =NET + VATAmt;
				myCommand.Parameters["@BALANCE"].Value =NET + VATAmt;
				myCommand.Parameters["@YEARFLAG"].Value =YearFlag;
				myCommand.Parameters["@CONVERSIONRATE"].Value =ConversionRate;
				myCommand.Parameters["@CurrentStatus"].Value=CurrentStatus;
				myCommand.Parameters["@DraftedByID"].Value=DraftedByID;
				// A DateTime still at its default has Year 1, and it is stored as NULL rather than
				// as that default date. The same rule applies to each approval date below.
				if (DraftDate.Year==1)
					myCommand.Parameters["@DraftDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@DraftDate"].Value=DraftDate;
				myCommand.Parameters["@ReviewedByID"].Value=ReviewedByID;
				if (ReviewDate.Year==1)
					myCommand.Parameters["@ReviewDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@ReviewDate"].Value=ReviewDate;
				myCommand.Parameters["@ApprovedByID"].Value=ApprovedByID;
				if (ApproveDate.Year==1)
					myCommand.Parameters["@ApproveDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@ApproveDate"].Value=ApproveDate;
				myCommand.Parameters["@SignOffByID"].Value=SignOffByID;
				if (SignOffDate.Year==1)
					myCommand.Parameters["@SignOffDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@SignOffDate"].Value=SignOffDate;
				myCommand.Parameters["@PartnerID"].Value=PartnerID;
				myCommand.Parameters["@ManagerID"].Value=ManagerID;
				myCommand.Parameters["@LeadStaffID"].Value=LeadStaffID;
				// Convert.ToDateTime(null) returns DateTime.MinValue, so the NULL set earlier is
				// replaced by VATDate only when dtVATDate holds some other date.
				if (dtVATDate!=Convert.ToDateTime(null))
				{
					myCommand.Parameters["@VATDATE"].Value=VATDate;
				}
				
				// Runs inside SQLTran, so the new row is visible to the SELECT below on the same
				// connection before any commit.
				myCommand.ExecuteNonQuery();
				int VATRefID=0;
				// The id of the VAT line just written is read back as the highest id among the
				// Sales Credit Note VAT rows of this TRANID. The insert above guarantees at least
				// one such row inside this transaction.
				myCommand.CommandText="SELECT MAX(ID) AS MAXID FROM JOURNAL WHERE "
					+ "TRANTYPE = 'Sales Credit Note' AND TRANSUBTYPE='VAT' AND TRANID = @TRANID";
				SqlDataReader anyReader = null;
				// The SELECT reuses the same command object, so @TRANID is still bound to TranID.
				// The extra unused parameters are sent along but are not referenced by the query
				// text.
				anyReader =myCommand.ExecuteReader();
				// MAX returns a single row, so the loop body runs once and leaves the new VAT
				// row's ID in VATRefID.
				while(anyReader.Read())
					VATRefID=int.Parse(anyReader["MAXID"].ToString());
				// The reader must be closed before the command runs again. A connection without
				// multiple active result sets allows only one open reader and rejects other
				// commands while it is open.
				anyReader.Close();

				// Switches the command back to the INSERT text. All parameters stay attached, and
				// only those reassigned below change value.
				myCommand.CommandText=strSql;
				myCommand.Parameters["@TRANID"].Value =TranID;
				myCommand.Parameters["@CLIENTID"].Value =ClientID;
				if (IsJobSplitted)
					myCommand.Parameters["@JOBID"].Value =0;
				else
					myCommand.Parameters["@JOBID"].Value =JobID;
				myCommand.Parameters["@DocNO"].Value =DocNo;
				myCommand.Parameters["@REFNO"].Value =RefNo;
				myCommand.Parameters["@TRANDATE"].Value =TranDate;
				myCommand.Parameters["@PERIODNO"].Value =PeriodNo;
				myCommand.Parameters["@TRANTYPE"].Value ="Sales Credit Note";
				// Second row of the pair: the Analysis line that carries the net amount.
				myCommand.Parameters["@TRANSUBTYPE"].Value ="Analysis";
				// Posts to the nominal passed in by the caller, with the sales control as
				// analysis. DEBIT is NET, so with NET 100 the row debits 100.
				myCommand.Parameters["@NOMINALID"].Value =NomID;
				myCommand.Parameters["@ANALYSISID"].Value =SalesControlID;
				myCommand.Parameters["@COSTCENTREID"].Value =CostCentreID;
				myCommand.Parameters["@DEBIT"].Value =NET;
				myCommand.Parameters["@CREDIT"].Value =0;
				myCommand.Parameters["@VATAMOUNT"].Value =VATAmt;
				if (Narr.Length > 2048)
					myCommand.Parameters["@NARRATION"].Value=Narr.Substring(0,2048);
				else
					myCommand.Parameters["@NARRATION"].Value=Narr;
				// Links this Analysis row to the VAT row written above through the ID read back
				// from MAX(ID).
				myCommand.Parameters["@VATREFID"].Value =VATRefID;
				myCommand.Parameters["@VATID"].Value =VATID;
				myCommand.Parameters["@VATCODE"].Value =VATCode;
				myCommand.Parameters["@VATRATE"].Value =VATRate;
				myCommand.Parameters["@NETAMOUNT"].Value =NET;
				myCommand.Parameters["@GROSSAMOUNT"].Value =NET + VATAmt;
				myCommand.Parameters["@BALANCE"].Value =NET + VATAmt;
				// CONVERSIONRATE, CREATEDBY, CREATEDON, LASTCHANGEDBY and LASTCHANGEDON are not
				// reassigned, so this row reuses the values bound for the VAT row.
				myCommand.Parameters["@YEARFLAG"].Value =YearFlag;
				myCommand.Parameters["@CurrentStatus"].Value=CurrentStatus;
				myCommand.Parameters["@DraftedByID"].Value=DraftedByID;
				if (DraftDate.Year==1)
					myCommand.Parameters["@DraftDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@DraftDate"].Value=DraftDate;
				myCommand.Parameters["@ReviewedByID"].Value=ReviewedByID;
				if (ReviewDate.Year==1)
					myCommand.Parameters["@ReviewDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@ReviewDate"].Value=ReviewDate;
				myCommand.Parameters["@ApprovedByID"].Value=ApprovedByID;
				if (ApproveDate.Year==1)
					myCommand.Parameters["@ApproveDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@ApproveDate"].Value=ApproveDate;
				myCommand.Parameters["@SignOffByID"].Value=SignOffByID;
				if (SignOffDate.Year==1)
					myCommand.Parameters["@SignOffDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@SignOffDate"].Value=SignOffDate;
				myCommand.Parameters["@PartnerID"].Value=PartnerID;
				myCommand.Parameters["@ManagerID"].Value=ManagerID;
				myCommand.Parameters["@LeadStaffID"].Value=LeadStaffID;
				// If this test fails, VATDATE keeps the NULL bound for the VAT row, because the
				// same condition failed there too.
				if (dtVATDate!=Convert.ToDateTime(null))
				{
					myCommand.Parameters["@VATDATE"].Value=VATDate;
				}
				myCommand.ExecuteNonQuery();
				// Both rows are written but not committed. Committing or rolling back SQLTran is
				// left to the caller.
				return true;
			}
			catch(SqlException SQLexc)
			{
				// Only SqlException is handled here. The whole SQLTran is rolled back, including
				// rows written by earlier calls in the same transaction, so the caller must not
				// commit after a false result. Any other exception type propagates without
				// rollback.
				ErrorMsg=SQLexc.ToString();
				SQLTran.Rollback();
				myCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Writes one Control row for the given cost centre in SQLTran and returns true. The row
		/// credits NET + VATAmt to SalesControlID under ParentClientID and stores the allocation as
		/// a negative ALLOCAMOUNT. For the same NET and VATAmt, its credit equals the sum of the
		/// two debits InsertBillforSplit writes.
		/// </summary>
		public bool InsertControlForCostCentre(int mCostCentreID,double NET, double VATAmt,
			double ALLOC)
		{
			SqlCommand myCommand = null;
			try
			{
				string strSql;
				strSql ="INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO,";
				strSql +="REFNO, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE,";
				strSql +="NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
				strSql +="NARRATION, VATREFID, VATID, VATCODE, VATRATE,";
				// Unlike the split insert, this statement also fills ALLOCAMOUNT and IGNOREWIP.
				strSql +="NETAMOUNT, GROSSAMOUNT, ALLOCAMOUNT, BALANCE, COSTCENTREID, ";
				strSql +="CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,YEARFLAG,IGNOREWIP,CurrentStatus,DraftedByID,DraftDate,";
				strSql += "ReviewedByID,ReviewDate,ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID,CONVERSIONRATE,VATDATE)";
				strSql +=" VALUES ";
				strSql +="(@TRANID, @CLIENTID, @JOBID, @DocNO,";
				strSql +="@REFNO, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE,";
				strSql +="@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
				strSql +="@VATAMOUNT, @NARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
				strSql +="@NETAMOUNT, @GROSSAMOUNT, @ALLOCAMOUNT, @BALANCE, @COSTCENTREID, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@YEARFLAG,@IGNOREWIP,@CurrentStatus,@DraftedByID,@DraftDate,";
				strSql +="@ReviewedByID,@ReviewDate,@ApprovedByID,@ApproveDate,@SignOffByID,@SignOffDate,@PartnerID,@ManagerID,@LeadStaffID,@CONVERSIONRATE,@VATDATE)";
				myCommand = new SqlCommand(strSql,Connection);
				myCommand.Transaction =SQLTran;
				myCommand.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@TRANDATE",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@PERIODNO",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@VATREFID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@VATID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@VATCODE",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@VATRATE",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@YEARFLAG",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@IGNOREWIP",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@CurrentStatus",SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@DraftedByID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@DraftDate",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@ReviewedByID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ReviewDate",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@ApprovedByID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ApproveDate",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@SignOffByID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@SignOffDate",SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@PartnerID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ManagerID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@LeadStaffID",SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@CONVERSIONRATE",SqlDbType.Decimal));
				myCommand.Parameters.Add(new SqlParameter("@VATDATE",SqlDbType.DateTime));
				// Same creator rule as the split insert: a positive CreatedBy keeps the stored
				// creator and date, and otherwise the current user and time are used.
				if(CreatedBy >0)
				{
					myCommand.Parameters["@CREATEDBY"].Value =CreatedBy;
					myCommand.Parameters["@CREATEDON"].Value =CreatedOn;
				}
				else
				{
					myCommand.Parameters["@CREATEDBY"].Value =UserID;
					myCommand.Parameters["@CREATEDON"].Value =System.DateTime.Now;
				}

				myCommand.Parameters["@LASTCHANGEDBY"].Value =UserID;
				myCommand.Parameters["@LASTCHANGEDON"].Value =System.DateTime.Now;

				// VATDATE starts as NULL and is replaced only when dtVATDate is not
				// DateTime.MinValue.
				myCommand.Parameters["@VATDATE"].Value=System.DBNull.Value;
					
				myCommand.Parameters["@TRANID"].Value =TranID;
				// The Control row is booked to ParentClientID rather than to ClientID, which the
				// split rows use.
				myCommand.Parameters["@CLIENTID"].Value =ParentClientID;
				if (IsJobSplitted)
					myCommand.Parameters["@JOBID"].Value =0;
				else
					myCommand.Parameters["@JOBID"].Value =JobID;
				myCommand.Parameters["@DocNO"].Value =DocNo;
				myCommand.Parameters["@REFNO"].Value =RefNo;
				myCommand.Parameters["@TRANDATE"].Value =TranDate;
				myCommand.Parameters["@PERIODNO"].Value =PeriodNo;
				myCommand.Parameters["@TRANTYPE"].Value ="Sales Credit Note";
				// Control row: the sales control nominal is the account posted, not only the
				// analysis.
				myCommand.Parameters["@TRANSUBTYPE"].Value ="Control";
				myCommand.Parameters["@NOMINALID"].Value =SalesControlID;
				// When boolIsSplitted is set, the row carries no single analysis account and
				// ANALYSISID is 0. Otherwise it takes the instance AnalysisID.
				if (boolIsSplitted)
					myCommand.Parameters["@ANALYSISID"].Value =0;
				else
					myCommand.Parameters["@ANALYSISID"].Value =AnalysisID;
				// The cost centre comes from the argument, not from the instance CostCentreID the
				// split rows use.
				myCommand.Parameters["@COSTCENTREID"].Value =mCostCentreID;
				myCommand.Parameters["@DEBIT"].Value =0;
				// A pure credit of the gross amount. NET 100 and VATAmt 20 give CREDIT 120 and
				// DEBIT 0.
				myCommand.Parameters["@CREDIT"].Value =NET + VATAmt;
				myCommand.Parameters["@VATAMOUNT"].Value =VATAmt;
				// The Control row carries no VAT detail, so narration, VAT code, VAT id, VAT rate
				// and VATREFID are blank or zero, although VATAMOUNT still holds VATAmt.
				myCommand.Parameters["@NARRATION"].Value ="";
				myCommand.Parameters["@VATREFID"].Value =0;
				myCommand.Parameters["@VATID"].Value =0;
				myCommand.Parameters["@VATCODE"].Value ="";
				myCommand.Parameters["@VATRATE"].Value =0;
				myCommand.Parameters["@NETAMOUNT"].Value =NET;
				myCommand.Parameters["@GROSSAMOUNT"].Value =NET + VATAmt;
				// The allocation is stored with its sign flipped. An ALLOC of 50 is written as
				// -50, and an ALLOC of 0 stays 0.
				myCommand.Parameters["@ALLOCAMOUNT"].Value =-1 * ALLOC;
				myCommand.Parameters["@BALANCE"].Value =NET + VATAmt;
				myCommand.Parameters["@YEARFLAG"].Value =YearFlag;
				// IGNOREWIP is written only on this Control row. The split rows do not set it.
				myCommand.Parameters["@IGNOREWIP"].Value =IgnoreWIP;
				myCommand.Parameters["@CurrentStatus"].Value=CurrentStatus;
				myCommand.Parameters["@DraftedByID"].Value=DraftedByID;
				if (DraftDate.Year==1)
					myCommand.Parameters["@DraftDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@DraftDate"].Value=DraftDate;
				myCommand.Parameters["@ReviewedByID"].Value=ReviewedByID;
				if (ReviewDate.Year==1)
					myCommand.Parameters["@ReviewDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@ReviewDate"].Value=ReviewDate;
				myCommand.Parameters["@ApprovedByID"].Value=ApprovedByID;
				if (ApproveDate.Year==1)
					myCommand.Parameters["@ApproveDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@ApproveDate"].Value=ApproveDate;
				myCommand.Parameters["@SignOffByID"].Value=SignOffByID;
				if (SignOffDate.Year==1)
					myCommand.Parameters["@SignOffDate"].Value=System.DBNull.Value;
				else
					myCommand.Parameters["@SignOffDate"].Value=SignOffDate;
				myCommand.Parameters["@PartnerID"].Value=PartnerID;
				myCommand.Parameters["@ManagerID"].Value=ManagerID;
				myCommand.Parameters["@LeadStaffID"].Value=LeadStaffID;
				myCommand.Parameters["@CONVERSIONRATE"].Value =ConversionRate;
				if (dtVATDate!=Convert.ToDateTime(null))
				{
					myCommand.Parameters["@VATDATE"].Value=VATDate;
				}
				myCommand.ExecuteNonQuery();
				// The row is written but not committed. SQLTran stays open for the caller.
				return true;
			}
			catch(SqlException SQLexc)
			{
				// On a SqlException the shared transaction is rolled back and the error text is
				// kept in ErrorMsg. The caller sees only false and must treat every earlier row in
				// SQLTran as discarded.
				ErrorMsg=SQLexc.ToString();
				SQLTran.Rollback();
				myCommand.Dispose();
				return false;
			}
		}
		
		
		#endregion public methods
	}
}

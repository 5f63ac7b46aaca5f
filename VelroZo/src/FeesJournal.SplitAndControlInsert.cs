/*
 * Writes fees journal rows into the JOURNAL table, using the open Connection and the transaction
 * held in SQLTran, which must already be started on that connection. InsertBillforSplit posts one
 * split line as two rows: a VAT row on VATControlID, then an Analysis row on the given nominal
 * that carries the VAT row's new ID. InsertControlForCostCentre posts one Control row on
 * SalesControlID for one cost centre, holding net plus VAT on the side opposite the split rows.
 * Both methods take header values such as TranID, ClientID, DocNo, TranDate, strFeesMode and
 * ConversionRate from shared members of the partial class. On a SqlException each method copies
 * the error text to ErrorMsg, rolls back SQLTran and returns false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace VelroZo
{
	public partial class FeesJournal
	{	
		# region "Methods"
			/// <summary>
			/// Returns true when both rows are written, or when NET is zero and nothing is written.
			/// In that case no row is written even if VATAmt is nonzero. Only SqlException is
			/// caught, so any other exception reaches the caller without a rollback.
			/// </summary>
			public bool InsertBillforSplit(double NET,int VATID,string VATCode,double VATRate,double VATAmt,int NomID,string Narr)
			{
				// A zero net line is skipped before any conversion or database work, so the caller
				// still sees success.
				if(NET == 0) 
					return true;
				
				// A zero ConversionRate is treated as 1 for the converted amounts only. The raw
				// ConversionRate is still stored in the CONVERSIONRATE column further down.
				double CONVRATE = ConversionRate;
				if(CONVRATE == 0)
				CONVRATE = 1;
				// Converted amounts are rounded to two places. For example, NET 100, VATAmt 20 and
				// rate 1.5 give CONVNETAMOUNT 150 and CONVVATAMT 30, so the converted gross is
				// 180.
				double CONVNETAMOUNT = Round(NET * CONVRATE,2);
				double CONVVATAMT = Round(VATAmt * CONVRATE,2);
				double CONVGROSS = CONVNETAMOUNT + CONVVATAMT;
				
				// If rounding brings a converted amount to zero, the unconverted amount is used
				// instead, so a tiny nonzero amount is not stored as zero in the converted
				// columns.
				if(CONVNETAMOUNT == 0)
				CONVNETAMOUNT = NET;
				if(CONVVATAMT == 0)
				CONVVATAMT = VATAmt;
				if(CONVGROSS == 0)
				CONVGROSS = CONVNETAMOUNT + CONVGROSS;
				
				SqlCommand cmdInsJournal = null;
				try{
					string SqlStr = ("INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO,");
					SqlStr += "REFNO, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE,";
					SqlStr +=  "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
					SqlStr +=   "NARRATION, VATREFID, VATID, VATCODE, VATRATE,";
					SqlStr +=   "NETAMOUNT, GROSSAMOUNT, BALANCE, PURPOSE, COSTCENTREID,";
					SqlStr +=   "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,YEARFLAG,CONVERSIONRATE,";
					SqlStr +=   "CONVDEBIT, CONVCREDIT,CONVNETAMOUNT,CONVVATAMOUNT,";
					SqlStr +=   "CONVGROSSAMOUNT, CONVGROSSAMOUNT1)";
					SqlStr += " VALUES ";
					SqlStr += "(@TRANID, @CLIENTID, @JOBID, @DocNO,";
					SqlStr += "@REFNO, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE,";
					SqlStr += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
					SqlStr += "@VATAMOUNT, @NARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
					SqlStr += "@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @PURPOSE, @COSTCENTREID,";
					SqlStr += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@YEARFLAG,@CONVERSIONRATE,";
					SqlStr +=   "@CONVDEBIT, @CONVCREDIT,@CONVNETAMOUNT,@CONVVATAMOUNT,";
					SqlStr +=   "@CONVGROSSAMOUNT, @CONVGROSSAMOUNT1)";
					// A single command and a single parameter set serve both inserts. The second
					// insert only reassigns values, so every parameter declared here must be given
					// a value again before the second ExecuteNonQuery.
					cmdInsJournal = new SqlCommand(SqlStr,this.Connection);
					// The command is enlisted in SQLTran so that the VAT row, the Analysis row and
					// the caller's other rows commit or roll back together.
					cmdInsJournal.Transaction = SQLTran;
					cmdInsJournal.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));

					cmdInsJournal.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@TRANDATE",SqlDbType.DateTime));
					cmdInsJournal.Parameters.Add(new SqlParameter("@PERIODNO",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATREFID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATCODE",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATRATE",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@PURPOSE",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
					cmdInsJournal.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
					cmdInsJournal.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVERSIONRATE",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVDEBIT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVCREDIT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVNETAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVVATAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT1",SqlDbType.Decimal));
					// A positive CreatedBy keeps an existing creator and timestamp on the new
					// rows. Otherwise the current UserID and the current time are recorded as the
					// creator.
					if(CreatedBy > 0)
					{
					cmdInsJournal.Parameters["@CREATEDBY"].Value = CreatedBy;
					cmdInsJournal.Parameters["@CREATEDON"].Value = CreatedOn;
					}
					else
					{
					cmdInsJournal.Parameters["@CREATEDBY"].Value = UserID;
					cmdInsJournal.Parameters["@CREATEDON"].Value = DateTime.Now;
					}
					cmdInsJournal.Parameters["@LASTCHANGEDBY"].Value = UserID;
					cmdInsJournal.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
					cmdInsJournal.Parameters["@TRANID"].Value = TranID;
					cmdInsJournal.Parameters["@CLIENTID"].Value = ClientID;
					cmdInsJournal.Parameters["@JOBID"].Value = JobID;
					cmdInsJournal.Parameters["@DocNO"].Value = DocNo;

					cmdInsJournal.Parameters["@REFNO"].Value = RefNo;
					cmdInsJournal.Parameters["@TRANDATE"].Value = TranDate;
					cmdInsJournal.Parameters["@PERIODNO"].Value = PeriodNo;
					// This first row is the VAT half of the split. It is posted to VATControlID,
					// and its analysis column points to SalesControlID.
					cmdInsJournal.Parameters["@TRANTYPE"].Value = ("Fees Journal");
					cmdInsJournal.Parameters["@TRANSUBTYPE"].Value = ("VAT");
					cmdInsJournal.Parameters["@NOMINALID"].Value = VATControlID;
					cmdInsJournal.Parameters["@ANALYSISID"].Value = SalesControlID;
					// In Debit mode the VAT goes to the credit side, and in any other mode to the
					// debit side. The Control row written by InsertControlForCostCentre takes the
					// opposite side.
					if(strFeesMode == "Debit")
					{
						cmdInsJournal.Parameters["@DEBIT"].Value = 0;
						cmdInsJournal.Parameters["@CREDIT"].Value = VATAmt;						
					}
					else
					{
						cmdInsJournal.Parameters["@DEBIT"].Value = VATAmt;
						cmdInsJournal.Parameters["@CREDIT"].Value = 0;						
					}					
					// The VAT row records the full NET and VATAmt, so its net, gross and balance
					// columns describe the whole split line and not just the VAT.
					cmdInsJournal.Parameters["@VATAMOUNT"].Value = VATAmt;
					cmdInsJournal.Parameters["@NARRATION"].Value = Narr;
					cmdInsJournal.Parameters["@VATREFID"].Value = 0;
					cmdInsJournal.Parameters["@VATID"].Value = VATID;
					cmdInsJournal.Parameters["@VATCODE"].Value = VATCode;
					cmdInsJournal.Parameters["@VATRATE"].Value = VATRate;
					cmdInsJournal.Parameters["@NETAMOUNT"].Value = NET;
					// Gross and balance are both NET + VATAmt, for example 100 + 20 = 120.
					cmdInsJournal.Parameters["@GROSSAMOUNT"].Value = NET + VATAmt;
					cmdInsJournal.Parameters["@BALANCE"].Value = NET + VATAmt;
					cmdInsJournal.Parameters["@PURPOSE"].Value = Purpose;
					cmdInsJournal.Parameters["@COSTCENTREID"].Value = intCostCentreID;
					cmdInsJournal.Parameters["@YEARFLAG"].Value = YearFlag;
					cmdInsJournal.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
					// The converted debit and credit follow the same side rule as the unconverted
					// ones, with the rounded CONVVATAMT as the amount.
					if(strFeesMode == "Debit")
					{
					cmdInsJournal.Parameters["@CONVDEBIT"].Value = 0;
					cmdInsJournal.Parameters["@CONVCREDIT"].Value = CONVVATAMT;						
					}
					else
					{
					cmdInsJournal.Parameters["@CONVDEBIT"].Value = CONVVATAMT;
					cmdInsJournal.Parameters["@CONVCREDIT"].Value = 0;						
					}	
					cmdInsJournal.Parameters["@CONVVATAMOUNT"].Value = CONVVATAMT;
					cmdInsJournal.Parameters["@CONVNETAMOUNT"].Value = CONVNETAMOUNT;
					// Converted gross is recomputed from the two rounded parts, 150 + 30 = 180 in
					// the example above.
					cmdInsJournal.Parameters["@CONVGROSSAMOUNT"].Value = CONVNETAMOUNT + CONVVATAMT;
					cmdInsJournal.Parameters["@CONVGROSSAMOUNT1"].Value = CONVNETAMOUNT + CONVVATAMT;					
					cmdInsJournal.ExecuteNonQuery();					
					int intID = 0;
					// The new VAT row's ID is read back as the last identity generated on this
					// connection. It is then stored as VATREFID on the Analysis row below, which is
					// how the two rows of one split are linked.
					string strSqlMax = "SELECT CAST(@@IDENTITY AS INT) AS MAXID";
					cmdInsJournal.CommandText = strSqlMax;
					SqlDataReader readMAX = null;
					// The reader runs on the same command and transaction. If more than one row
					// comes back, the last value read is kept, and if no row comes back intID
					// stays 0.
					readMAX = cmdInsJournal.ExecuteReader();					
					while(readMAX.Read())
					intID = int.Parse(readMAX["MAXID"].ToString());
					// The reader must be closed before the command runs again, because the
					// connection cannot execute another command while a reader is open on it.
					readMAX.Close();
					
					// Restores the INSERT text. The parameter collection still holds the VAT row's
					// values, and each one is overwritten below for the Analysis row.
					cmdInsJournal.CommandText = SqlStr;
					cmdInsJournal.Parameters["@TRANID"].Value = TranID;
					cmdInsJournal.Parameters["@CLIENTID"].Value = ClientID;
					cmdInsJournal.Parameters["@JOBID"].Value = JobID;
					cmdInsJournal.Parameters["@DocNO"].Value = DocNo;

					cmdInsJournal.Parameters["@REFNO"].Value = RefNo;
					cmdInsJournal.Parameters["@TRANDATE"].Value = TranDate;
					cmdInsJournal.Parameters["@PERIODNO"].Value = PeriodNo;
					cmdInsJournal.Parameters["@TRANTYPE"].Value = ("Fees Journal");
					// The second row is the Analysis half. It is posted to the caller's NomID and
					// carries the net amount on the same side that the VAT row used.
					cmdInsJournal.Parameters["@TRANSUBTYPE"].Value = ("Analysis");
					cmdInsJournal.Parameters["@NOMINALID"].Value = NomID;
					cmdInsJournal.Parameters["@ANALYSISID"].Value = SalesControlID;
					// With NET 100 in Debit mode, this row credits 100 and the VAT row credits 20,
					// which together match a Control row debiting 120.
					if(strFeesMode == "Debit")
					{
						cmdInsJournal.Parameters["@DEBIT"].Value = 0;
						cmdInsJournal.Parameters["@CREDIT"].Value = NET;						
					}
					else
					{
						cmdInsJournal.Parameters["@DEBIT"].Value = NET;
						cmdInsJournal.Parameters["@CREDIT"].Value = 0;						
					}	
					// The VAT amount is repeated on the Analysis row, so both rows of a split hold
					// the same net, VAT and gross figures.
					cmdInsJournal.Parameters["@VATAMOUNT"].Value = VATAmt;
					cmdInsJournal.Parameters["@NARRATION"].Value = Narr;
					cmdInsJournal.Parameters["@VATREFID"].Value = intID;
					cmdInsJournal.Parameters["@VATID"].Value = VATID;
					cmdInsJournal.Parameters["@VATCODE"].Value = VATCode;
					cmdInsJournal.Parameters["@VATRATE"].Value = VATRate;
					cmdInsJournal.Parameters["@NETAMOUNT"].Value = NET;
					cmdInsJournal.Parameters["@GROSSAMOUNT"].Value = NET + VATAmt;
					cmdInsJournal.Parameters["@BALANCE"].Value = NET + VATAmt;
					cmdInsJournal.Parameters["@PURPOSE"].Value = Purpose;
					cmdInsJournal.Parameters["@COSTCENTREID"].Value = intCostCentreID;
					cmdInsJournal.Parameters["@YEARFLAG"].Value = YearFlag;
					cmdInsJournal.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
					if(strFeesMode == "Debit")
					{
					cmdInsJournal.Parameters["@CONVDEBIT"].Value = 0;
					// The converted credit or debit is CONVNETAMOUNT, 150 in the example, which
					// pairs with 30 on the VAT row.
					cmdInsJournal.Parameters["@CONVCREDIT"].Value = CONVNETAMOUNT;						
					}
					else
					{
					cmdInsJournal.Parameters["@CONVDEBIT"].Value = CONVNETAMOUNT;
					cmdInsJournal.Parameters["@CONVCREDIT"].Value = 0;						
					}					
					cmdInsJournal.Parameters["@CONVVATAMOUNT"].Value = CONVVATAMT;
					cmdInsJournal.Parameters["@CONVNETAMOUNT"].Value = CONVNETAMOUNT;
					cmdInsJournal.Parameters["@CONVGROSSAMOUNT"].Value = CONVNETAMOUNT + CONVVATAMT;
					cmdInsJournal.Parameters["@CONVGROSSAMOUNT1"].Value = CONVNETAMOUNT + CONVVATAMT;
					// No ID is read back for the Analysis row. Only the VAT row's ID is needed,
					// and it is used for the link.
					cmdInsJournal.ExecuteNonQuery();					
					return true;				
				}
				 catch (SqlException sqlError) 
					{				
						ErrorMsg = sqlError.ToString();
						// The rollback undoes everything done so far in SQLTran, including rows
						// written by earlier calls. A caller that gets false should not go on
						// using that transaction.
						SQLTran.Rollback();
						cmdInsJournal.Dispose();
						return false;
					}
			}
			/// <summary>
			/// Writes the Control row for one cost centre. The debit or credit is mNetAmount +
			/// mVATAmount, and mAllocAmount goes to ALLOCAMOUNT and also sets the balance.
			/// </summary>
			public bool InsertControlForCostCentre(int mCostCentreID,double mNetAmount,double mVATAmount,double mAllocAmount)
			{
				// A zero net amount writes nothing and reports success, even if mVATAmount is
				// nonzero.
				if(mNetAmount == 0)
				return true;
				double mConvNetAmount =0;
				double mConvVATAmount =0;
				double mConvGrossAmount=0;
				// When ConversionRate is zero, CurrencyFactor is used in its place, unlike
				// InsertBillforSplit, which falls back to 1. Either way the results are rounded to
				// two places.
				if(ConversionRate == 0)
				{
					mConvNetAmount = Round(mNetAmount * CurrencyFactor,2);
					mConvVATAmount = Round(mVATAmount * CurrencyFactor,2);
					mConvGrossAmount= mConvNetAmount + mConvVATAmount;					
				}
				else
				{
					mConvNetAmount = Round(mNetAmount * ConversionRate,2);
					mConvVATAmount = Round(mVATAmount * ConversionRate,2);
					mConvGrossAmount= mConvNetAmount + mConvVATAmount;	
				}

				// As in InsertBillforSplit, a converted amount that comes out as zero falls back
				// to the unconverted value. Gross is then rebuilt from the two parts.
				if(mConvNetAmount == 0)
				mConvNetAmount = mNetAmount;
				if(mConvVATAmount == 0)
				mConvVATAmount = mVATAmount;
				if(mConvGrossAmount == 0)
				mConvGrossAmount = mConvNetAmount + mConvVATAmount;
				
				SqlCommand cmdInsJournal = null;
				try{
					string SqlStr = ("INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO,");
					SqlStr += "REFNO, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE,";
					SqlStr +=  "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
					SqlStr +=   "NARRATION, VATREFID, VATID, VATCODE, VATRATE,";
					// This column list has ALLOCAMOUNT, which the split insert lacks, and the
					// VALUES list below keeps the same order.
					SqlStr +=   "NETAMOUNT, GROSSAMOUNT, ALLOCAMOUNT, BALANCE, PURPOSE, COSTCENTREID,";
					SqlStr +=   "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,YEARFLAG,CONVERSIONRATE,";
					SqlStr +=   "CONVDEBIT, CONVCREDIT,CONVNETAMOUNT,CONVVATAMOUNT,";
					SqlStr +=   "CONVGROSSAMOUNT, CONVGROSSAMOUNT1)";
					SqlStr += " VALUES ";
					SqlStr += "(@TRANID, @CLIENTID, @JOBID, @DocNO,";
					SqlStr += "@REFNO, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE,";
					SqlStr += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
					SqlStr += "@VATAMOUNT, @NARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
					SqlStr += "@NETAMOUNT, @GROSSAMOUNT, @ALLOCAMOUNT, @BALANCE, @PURPOSE, @COSTCENTREID,";
					SqlStr += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@YEARFLAG,@CONVERSIONRATE,";
					SqlStr +=   "@CONVDEBIT, @CONVCREDIT,@CONVNETAMOUNT,@CONVVATAMOUNT,";
					SqlStr +=   "@CONVGROSSAMOUNT, @CONVGROSSAMOUNT1)";
					cmdInsJournal = new SqlCommand(SqlStr,this.Connection);
					cmdInsJournal.Transaction = SQLTran;
					cmdInsJournal.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));

					cmdInsJournal.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@TRANDATE",SqlDbType.DateTime));
					cmdInsJournal.Parameters.Add(new SqlParameter("@PERIODNO",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@COSTCENTREID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATREFID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATID",SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATCODE",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@VATRATE",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@ALLOCAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@PURPOSE",SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
					cmdInsJournal.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
					cmdInsJournal.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
					cmdInsJournal.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVERSIONRATE",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVDEBIT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVCREDIT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVNETAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVVATAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT",SqlDbType.Decimal));
					cmdInsJournal.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT1",SqlDbType.Decimal));
					
					// The creator and change stamps follow the same rule as in InsertBillforSplit.
					if(CreatedBy > 0)
					{
					cmdInsJournal.Parameters["@CREATEDBY"].Value = CreatedBy;
					cmdInsJournal.Parameters["@CREATEDON"].Value = CreatedOn;
					}
					else
					{
					cmdInsJournal.Parameters["@CREATEDBY"].Value = UserID;
					cmdInsJournal.Parameters["@CREATEDON"].Value = DateTime.Now;
					}
					cmdInsJournal.Parameters["@LASTCHANGEDBY"].Value = UserID;
					cmdInsJournal.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
					cmdInsJournal.Parameters["@TRANID"].Value = TranID;
					cmdInsJournal.Parameters["@CLIENTID"].Value = ClientID;
					cmdInsJournal.Parameters["@JOBID"].Value = JobID;
					cmdInsJournal.Parameters["@DocNO"].Value = DocNo;

					cmdInsJournal.Parameters["@REFNO"].Value = RefNo;
					cmdInsJournal.Parameters["@TRANDATE"].Value = TranDate;
					cmdInsJournal.Parameters["@PERIODNO"].Value = PeriodNo;
					// The transaction type is "Currency Adjustment" only when strFromPosting is
					// exactly that string. Every other value gives "Fees Journal".
					if(strFromPosting == "Currency Adjustment")
					cmdInsJournal.Parameters["@TRANTYPE"].Value = ("Currency Adjustment");
					else
					cmdInsJournal.Parameters["@TRANTYPE"].Value = ("Fees Journal");
					cmdInsJournal.Parameters["@TRANSUBTYPE"].Value = ("Control");
					// The Control row is posted to SalesControlID, the same account that the split
					// rows carry as their analysis ID.
					cmdInsJournal.Parameters["@NOMINALID"].Value = SalesControlID;
					// A split posting stores analysis ID 0, because the analysis nominals sit on
					// the separate split rows. An unsplit posting stores AnalysisID directly.
					if(boolIsSplitted)
					cmdInsJournal.Parameters["@ANALYSISID"].Value = 0;
					else
					cmdInsJournal.Parameters["@ANALYSISID"].Value = AnalysisID;
					// In Debit mode the gross goes to debit, for example 100 + 20 = 120, and in
					// any other mode to credit. This is the reverse of the sides used for VAT and
					// Analysis rows.
					if(strFeesMode == "Debit")
					{
						cmdInsJournal.Parameters["@DEBIT"].Value = mNetAmount + mVATAmount;
						cmdInsJournal.Parameters["@CREDIT"].Value = 0;						
					}
					else
					{
						cmdInsJournal.Parameters["@DEBIT"].Value = 0;
						cmdInsJournal.Parameters["@CREDIT"].Value = mNetAmount + mVATAmount;						
					}
					cmdInsJournal.Parameters["@VATAMOUNT"].Value = mVATAmount;
					// Narration and the VAT reference, ID, code and rate are blanked or zeroed,
					// because the Control row is not tied to a single VAT code.
					cmdInsJournal.Parameters["@NARRATION"].Value = "";
					cmdInsJournal.Parameters["@VATREFID"].Value = 0;
					cmdInsJournal.Parameters["@VATID"].Value = 0;
					cmdInsJournal.Parameters["@VATCODE"].Value = "";
					cmdInsJournal.Parameters["@VATRATE"].Value = 0;
					cmdInsJournal.Parameters["@NETAMOUNT"].Value = mNetAmount;
					cmdInsJournal.Parameters["@GROSSAMOUNT"].Value = (mNetAmount + mVATAmount);
					cmdInsJournal.Parameters["@ALLOCAMOUNT"].Value = (mAllocAmount);
					// Balance is allocation minus gross. For example, mAllocAmount 50 against net
					// 100 and VAT 20 gives a balance of -70, and an allocation of 0 gives -120.
					cmdInsJournal.Parameters["@BALANCE"].Value = (mAllocAmount - (mNetAmount + mVATAmount));
					cmdInsJournal.Parameters["@PURPOSE"].Value = Purpose;
					// The cost centre comes from the argument, not from intCostCentreID as in the
					// split insert, so one call is made per cost centre.
					cmdInsJournal.Parameters["@COSTCENTREID"].Value = mCostCentreID;
					cmdInsJournal.Parameters["@YEARFLAG"].Value = YearFlag;
					cmdInsJournal.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
					if(strFeesMode == "Debit")
					{
					// The converted debit or credit is the sum of the two rounded converted parts,
					// on the same side as the unconverted amount.
					cmdInsJournal.Parameters["@CONVDEBIT"].Value = mConvNetAmount + mConvVATAmount;
					cmdInsJournal.Parameters["@CONVCREDIT"].Value = 0;						
					}
					else
					{
					cmdInsJournal.Parameters["@CONVDEBIT"].Value = 0;
					cmdInsJournal.Parameters["@CONVCREDIT"].Value = mConvNetAmount + mConvVATAmount;						
					}	
					cmdInsJournal.Parameters["@CONVVATAMOUNT"].Value = mConvVATAmount;
					cmdInsJournal.Parameters["@CONVNETAMOUNT"].Value = mConvNetAmount;
					cmdInsJournal.Parameters["@CONVGROSSAMOUNT"].Value = mConvNetAmount + mConvVATAmount;
					cmdInsJournal.Parameters["@CONVGROSSAMOUNT1"].Value = mConvNetAmount + mConvVATAmount;
					// No ID is read back here, because nothing links to the Control row by ID in
					// this code.
					cmdInsJournal.ExecuteNonQuery();
					return true;
				}
				 catch (SqlException sqlError) 
					{				
						ErrorMsg = sqlError.ToString();
						// As in InsertBillforSplit, a failure stores the error text, rolls back
						// SQLTran, disposes of the command and returns false.
						SQLTran.Rollback();
						cmdInsJournal.Dispose();
						return false;
					}
			}
		#endregion
	}
}

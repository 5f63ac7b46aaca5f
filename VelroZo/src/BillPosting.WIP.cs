/*
 * Writes and removes rows in the WIP table and related tables for one bill journal, with every
 * command run on this.Connection inside this.SQLTran. Journal-wide steps use the intID field as
 * the key: InsertAuditWIP copies WIP rows into AuditWIP, DeleteWIP removes them, and
 * DeleteInvoicePrg and DeleteQuote clear InvCrnParagraph and QuoteLink rows. InsertWIP writes a
 * 'Bills Raised' row and sometimes a 'WIP Billed' row. UpdateWIP adds an amount to a single Bill
 * row of a given subtype, or creates that row through InsertWIPForAccrued. The connection must be
 * open and the transaction begun before any call. On SqlException each method stores the error
 * text in ErrorMsg, calls Rollback and returns false instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class BillPosting
    {
        //Insert Method
        public bool InsertAuditWIP(string TRANTYPE)
        {

            SqlCommand objSQLComm = null;
            try
            {
                // One INSERT ... SELECT copies, column for column, every WIP row whose JournalID
                // equals intID and whose TranType equals the argument, including its ID and all
                // amounts. If no row matches, nothing is inserted and the method still returns
                // true. The target and source column lists must keep the same order and length, so
                // a new WIP column has to be added to both halves.
                string strSQL = "Insert Into AuditWIP (ID,JournalID,TranDate,PeriodNo,TranType,TranSubType,BatchID,BatchNo,YrPrefix,StaffID,PostDate,DocNo,RefNo,AccUnits,BatchTotal,CheckTotal,ChequeNo,Narration,ParentClientID,ClientID,JobID,WIPDrID,WIPCrID,ActivityID,Units,RateID,Rate,OriginalRate,RateSource,NetAmount, ";
                    strSQL = strSQL + "DiscPercent,DiscAmount,AllocDisc,SurchargePercent,SurchargeAmount,Cap,GrossAmount,AllocAmount,Balance,CostRate,CostAmount,VATCode,VATRate,VATAmount,LinkedOutlayRefID,Passed,HeaderPassed,YearFlag,ProcessFlag,ProformaBill,IgnoreWIP,ExpenseType,CreatedBy,CreatedOn, ";
                    strSQL = strSQL + "LastChangedBy,LastChangedOn,CostCentreID,Chargeable,NonChargeable,Total,OverTime,BatchDate,ConvNetAmount,ConvGrossAmount,ConvVATAmount,ConvAllocDisc,ConvGrossAmount1,OriginalDate,Reviewed,ReviewedBy,ReviewedOn,ConversionRate,StartTime,FinishTime,SignedOff, ";
                    strSQL = strSQL + "CostNetAmount,CostVATAmount,CostGrossAmount,MarkupPercent,MarkupAmount) Select ID,JournalID,TranDate,PeriodNo,TranType,TranSubType,BatchID,BatchNo,YrPrefix,StaffID,PostDate,DocNo,RefNo,AccUnits,BatchTotal,CheckTotal,ChequeNo,Narration,ParentClientID,ClientID,JobID,WIPDrID,WIPCrID,ActivityID,Units,RateID,Rate,OriginalRate,RateSource,NetAmount, ";
                    strSQL = strSQL + "DiscPercent,DiscAmount,AllocDisc,SurchargePercent,SurchargeAmount,Cap,GrossAmount,AllocAmount,Balance,CostRate,CostAmount,VATCode,VATRate,VATAmount,LinkedOutlayRefID,Passed,HeaderPassed,YearFlag,ProcessFlag,ProformaBill,IgnoreWIP,ExpenseType,CreatedBy,CreatedOn, ";
                    strSQL = strSQL + "LastChangedBy,LastChangedOn,CostCentreID,Chargeable,NonChargeable,Total,OverTime,BatchDate,ConvNetAmount,ConvGrossAmount,ConvVATAmount,ConvAllocDisc,ConvGrossAmount1,OriginalDate,Reviewed,ReviewedBy,ReviewedOn,ConversionRate,StartTime,FinishTime,SignedOff, ";
                    strSQL = strSQL + "CostNetAmount,CostVATAmount,CostGrossAmount,MarkupPercent,MarkupAmount FROM WIP WHERE JOURNALID = @JOURNALID AND TRANTYPE = @TRANTYPE ";
                // The command must be bound to SQLTran. SqlClient refuses to execute a command
                // whose Transaction is unset while its connection has a pending local transaction.
                objSQLComm = new SqlCommand(strSQL, this.Connection); // Create the command
                //Attaching Transaction property
                objSQLComm.Transaction = this.SQLTran;
                objSQLComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));

                // The journal key is taken from the intID field rather than from an argument, so
                // intID must be set before this call.
                objSQLComm.Parameters["@JOURNALID"].Value = intID;
                objSQLComm.Parameters["@TRANTYPE"].Value = TRANTYPE;
                objSQLComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLExc)
            {
                // Only SqlException is caught. Any other exception reaches the caller without a
                // rollback here.
                ErrorMsg = SQLExc.ToString();
                objSQLTran.Rollback();
                objSQLComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Deletes the WIP rows of journal intID that have the given TranType. The WHERE clause is
        /// the same as in InsertAuditWIP, so if an audit copy is wanted, InsertAuditWIP has to run
        /// first with the same TRANTYPE. Once this runs, the rows are gone. Zero matching rows is
        /// not an error.
        /// </summary>
        public bool DeleteWIP(string TRANTYPE)
        {

            SqlCommand objSQLComm = null;
            try
            {
                string strSQL = "DELETE FROM WIP WHERE JOURNALID = @JOURNALID AND TRANTYPE = @TRANTYPE";
                objSQLComm = new SqlCommand(strSQL, this.Connection); // Create the command
                //Attaching Transaction property
                objSQLComm.Transaction = this.SQLTran;
                objSQLComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));

                objSQLComm.Parameters["@JOURNALID"].Value = intID;
                objSQLComm.Parameters["@TRANTYPE"].Value = TRANTYPE;
                objSQLComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLExc)
            {
                ErrorMsg = SQLExc.ToString();
                objSQLTran.Rollback();
                objSQLComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Removes every InvCrnParagraph row for journal intID. It returns true even when there was
        /// nothing to delete.
        /// </summary>
        public bool DeleteInvoicePrg()
        {

            SqlCommand objSQLComm = null;
            try
            {
                string strSQL = "Delete from InvCrnParagraph Where JournalID=@JournalID";
                objSQLComm = new SqlCommand(strSQL, this.Connection); // Create the command
                //Attaching Transaction property
                objSQLComm.Transaction = this.SQLTran;
                objSQLComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));

                objSQLComm.Parameters["@JOURNALID"].Value = intID;
                objSQLComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLExc)
            {
                ErrorMsg = SQLExc.ToString();
                objSQLTran.Rollback();
                objSQLComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Same pattern for QuoteLink: every row linked to journal intID is removed inside the
        /// shared transaction.
        /// </summary>
        public bool DeleteQuote()
        {

            SqlCommand objSQLComm = null;
            try
            {
                string strSQL = "Delete from QuoteLink Where JournalID=@JournalID";
                objSQLComm = new SqlCommand(strSQL, this.Connection); // Create the command
                //Attaching Transaction property
                objSQLComm.Transaction = this.SQLTran;
                objSQLComm.Parameters.Add(new SqlParameter("@JournalID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@JournalID"].Value = intID;
                objSQLComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLExc)
            {
                ErrorMsg = SQLExc.ToString();
                objSQLTran.Rollback();
                objSQLComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Inserts a 'Bills Raised' WIP row for the bill. When IgnoreWIP is "No" and ALLOC is not
        /// zero, it inserts a second 'WIP Billed' row by running the same command again with some
        /// parameter values changed. The journal key, document and reference numbers, parent
        /// client, proforma flag, year flag and conversion rate come from class fields, not from
        /// the arguments. On SqlException it rolls back SQLTran, which both inserts ran under, so a
        /// failure on the second insert also undoes the first.
        /// </summary>
        public bool InsertWIP(int JournalID, string TRANTYPE, DateTime TRANDATE, int PeriodNo, int Clientid, int JobID, int WIPDrID, int WIPCrID, double BILL, double ALLOC, double PROFIT, double LOSS, double ACCRUED, double VATAmount, double DiscPercent, double DiscAmount, int COSTCENTREID)
        {
            SqlCommand objSQLComm = null;
            
            try
            {
                string strSQL = "INSERT INTO WIP(JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
                        strSQL += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
                        strSQL += "VATAMOUNT, GROSSAMOUNT, ALLOCAMOUNT,AllocDisc, BALANCE,";
                        strSQL += "PROFORMABILL,SignedOff, IGNOREWIP,";
                        strSQL += "DISCPERCENT, DISCAMOUNT, COSTCENTREID, YEARFLAG, ";
                        strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,CONVERSIONRATE) ";
                        strSQL += "VALUES ";
                        strSQL += "(@JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
                        strSQL += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
                        strSQL += "@GROSSAMOUNT, @ALLOCAMOUNT,@AllocDisc, @BALANCE, @PROFORMABILL,@SignedOff, @IGNOREWIP,";
                        strSQL += "@DISCPERCENT, @DISCAMOUNT, @COSTCENTREID, @YEARFLAG,";
                        strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@CONVERSIONRATE)";
                objSQLComm = new SqlCommand(strSQL, this.Connection);
                objSQLComm.Transaction = this.SQLTran;
                objSQLComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@DOCNO", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@REFNO", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANDATE", System.Data.SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@PERIODNO", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@PARENTCLIENTID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));

                objSQLComm.Parameters.Add(new SqlParameter("@WIPDRID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@WIPCRID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@DISCPERCENT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@NETAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@VATAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@AllocDisc", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@BALANCE", System.Data.SqlDbType.Decimal));

                objSQLComm.Parameters.Add(new SqlParameter("@PROFORMABILL", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@SignedOff", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@IGNOREWIP", System.Data.SqlDbType.VarChar));

                objSQLComm.Parameters.Add(new SqlParameter("@COSTCENTREID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@YEARFLAG", System.Data.SqlDbType.VarChar));

                objSQLComm.Parameters.Add(new SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", System.Data.SqlDbType.Decimal));

                // @JOURNALID is filled from the ID field. DocNo, REFNO and intParentClientID are
                // likewise read from fields.
                objSQLComm.Parameters["@JOURNALID"].Value = ID;
                objSQLComm.Parameters["@DOCNO"].Value = DocNo;
                objSQLComm.Parameters["@REFNO"].Value = REFNO;
                objSQLComm.Parameters["@TRANTYPE"].Value = TRANTYPE;
                objSQLComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
                objSQLComm.Parameters["@TRANDATE"].Value = TRANDATE;
                objSQLComm.Parameters["@PERIODNO"].Value = PeriodNo;
                objSQLComm.Parameters["@PARENTCLIENTID"].Value = intParentClientID;

                objSQLComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQLComm.Parameters["@JOBID"].Value = JobID;
                // The debit account is 0 when strIgnoreWIP is "Yes" and BillRaisedCont otherwise.
                // This test reads strIgnoreWIP. The IGNOREWIP column and the second-row check
                // below both read IgnoreWIP.
                if (strIgnoreWIP == "Yes")
                    objSQLComm.Parameters["@WIPDRID"].Value = 0;
                else
                    objSQLComm.Parameters["@WIPDRID"].Value = BillRaisedCont;
                // The Bills Raised row always has a credit account of 0.
                objSQLComm.Parameters["@WIPCRID"].Value = 0; 
                
                // A zero BILL stores an integer 0; any other value stores BILL as it is.
                if (BILL == 0)
                    objSQLComm.Parameters["@NETAMOUNT"].Value = 0;
                else
                    objSQLComm.Parameters["@NETAMOUNT"].Value = BILL;

                objSQLComm.Parameters["@VATAMOUNT"].Value = VATAmount;

                // The allocation and allocated discount are looked up per job through
                // GetAdjustedAllocAmount and GetAdjustedDiscAmount, not taken from the ALLOC
                // argument.
                objSQLComm.Parameters["@ALLOCAMOUNT"].Value = GetAdjustedAllocAmount(JobID);
                objSQLComm.Parameters["@AllocDisc"].Value = GetAdjustedDiscAmount(JobID);
                // Balance and gross are both BILL + VATAmount. For BILL 1000 and VATAmount 200
                // each is 1200, while NETAMOUNT stays 1000.
                objSQLComm.Parameters["@BALANCE"].Value = BILL + VATAmount;
                objSQLComm.Parameters["@GROSSAMOUNT"].Value = BILL + VATAmount;
                objSQLComm.Parameters["@DISCPERCENT"].Value = DiscPercent;
                objSQLComm.Parameters["@DISCAMOUNT"].Value = DiscAmount;
                objSQLComm.Parameters["@PROFORMABILL"].Value = ProformaBill;
                // SignedOff is "Yes" when CurrentStatus is "Signed Off" or the empty string, and
                // "No" for any other text. A null CurrentStatus matches neither test and gives
                // "No".
                if (CurrentStatus == "Signed Off" || CurrentStatus=="")
                    objSQLComm.Parameters["@SignedOff"].Value = "Yes";
                else
                    objSQLComm.Parameters["@SignedOff"].Value = "No";
                objSQLComm.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                objSQLComm.Parameters["@COSTCENTREID"].Value = COSTCENTREID;
                objSQLComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQLComm.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                // A positive CreatedBy keeps the earlier creator and CreatedOn on the new row.
                // Zero or less stamps the current UserID and DateTime.Now instead. The LastChanged
                // pair is always the current user and time.
                if (CreatedBy > 0)
                {
                    objSQLComm.Parameters["@CREATEDBY"].Value = CreatedBy;
                    objSQLComm.Parameters["@CREATEDON"].Value = CreatedOn;
                }
                else
                {
                    objSQLComm.Parameters["@CREATEDBY"].Value = UserID;
                    objSQLComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                }
                objSQLComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
                objSQLComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                objSQLComm.ExecuteNonQuery();



                // The second row reuses this command and its parameters. Any value not reset below
                // repeats the first row: ALLOCAMOUNT, AllocDisc, the discount fields,
                // PROFORMABILL, SignedOff, IGNOREWIP, COSTCENTREID, YEARFLAG, DOCNO, REFNO and the
                // audit stamps. BALANCE is set to 0 so the WIP Billed row is stored with a zero
                // balance.
                objSQLComm.Parameters["@BALANCE"].Value = 0;
                if (IgnoreWIP == "No")
                {
                    // With BILL 1000, VATAmount 200 and ALLOC 800, the first row has net 1000 and
                    // gross and balance 1200. The WIP Billed row has net and gross 800, VAT 0,
                    // balance 0, debit 0 and credit WIPBilledCont. With ALLOC 0, or IgnoreWIP
                    // anything but "No", only the first row is written.
                    if (ALLOC != 0)
                    {
                        objSQLComm.Parameters["@JOURNALID"].Value = ID;
                        objSQLComm.Parameters["@TRANTYPE"].Value = TRANTYPE;
                        objSQLComm.Parameters["@TRANSUBTYPE"].Value = "WIP Billed";
                        objSQLComm.Parameters["@TRANDATE"].Value = TRANDATE;
                        objSQLComm.Parameters["@PERIODNO"].Value = PeriodNo;
                        objSQLComm.Parameters["@PARENTCLIENTID"].Value = intParentClientID;

                        objSQLComm.Parameters["@CLIENTID"].Value = Clientid;
                        objSQLComm.Parameters["@JOBID"].Value = JobID;
                        objSQLComm.Parameters["@WIPDRID"].Value = 0;
                        objSQLComm.Parameters["@WIPCRID"].Value = WIPBilledCont;
                        objSQLComm.Parameters["@NETAMOUNT"].Value = ALLOC;

                        objSQLComm.Parameters["@VATAMOUNT"].Value = 0;

                        objSQLComm.Parameters["@GROSSAMOUNT"].Value = ALLOC;
                        objSQLComm.ExecuteNonQuery();
                    }
                }
                objSQLComm.Dispose();
                return true;
            }
            catch (SqlException SQLExc)
            {
                // Rolls back SQLTran, which undoes the Bills Raised insert as well when the second
                // insert is the one that failed.
                ErrorMsg = SQLExc.ToString();
                SQLTran.Rollback();
                return false;
            }
        }
        /// <summary>
        /// Inserts one WIP row with TranType "Bill" and the given subtype. Net, gross and balance
        /// all equal mAmount, while VAT, allocation and discount are zero and IGNOREWIP is always
        /// "No". UpdateWIP calls it when no matching row exists yet and passes document details
        /// copied from the journal's Bills Raised row. SignedOff and the creator stamps follow the
        /// same rules as in InsertWIP.
        /// </summary>
        public bool InsertWIPForAccrued(int mJournalID, string mDocNo, string mRefNo, int mParentClientID, string mTranSubType, DateTime mTranDate, int mPeriodNo, int mClientId, int mJobID, int mWIPDrID, int mWIPCrID, double mAmount,string mProforma)
        {

            SqlCommand objSQLComm = null;
            try
            {
                string strSQL = "INSERT INTO WIP(JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
                        strSQL += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
                        strSQL += "VATAMOUNT, GROSSAMOUNT, ALLOCAMOUNT, BALANCE, PROFORMABILL,SignedOff, IGNOREWIP, YEARFLAG,";
                        strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                        strSQL += " VALUES ";
                        strSQL += "(@JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
                        strSQL += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
                        strSQL += "@GROSSAMOUNT, @ALLOCAMOUNT, @BALANCE, @PROFORMABILL, @SignedOff,@IGNOREWIP, @YEARFLAG,";
                        strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                objSQLComm = new SqlCommand(strSQL, this.Connection);
                objSQLComm.Transaction = this.SQLTran;
                objSQLComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@DOCNO", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@REFNO", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANDATE", System.Data.SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@PERIODNO", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@PARENTCLIENTID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));

                objSQLComm.Parameters.Add(new SqlParameter("@WIPDRID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@WIPCRID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@DISCPERCENT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@NETAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@VATAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQLComm.Parameters.Add(new SqlParameter("@BALANCE", System.Data.SqlDbType.Decimal));

                objSQLComm.Parameters.Add(new SqlParameter("@PROFORMABILL", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@SignedOff", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@IGNOREWIP", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@YEARFLAG", System.Data.SqlDbType.VarChar));

                objSQLComm.Parameters.Add(new SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                objSQLComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));

                objSQLComm.Parameters["@JOURNALID"].Value = mJournalID;
                objSQLComm.Parameters["@DOCNO"].Value = mDocNo;
                objSQLComm.Parameters["@REFNO"].Value = mRefNo;
                // TranType is fixed to "Bill". UpdateWIP filters on that value when it counts
                // existing rows, so a row written here is found on the next call.
                objSQLComm.Parameters["@TRANTYPE"].Value = "Bill";
                objSQLComm.Parameters["@TRANSUBTYPE"].Value = mTranSubType;
                objSQLComm.Parameters["@TRANDATE"].Value = mTranDate;
                objSQLComm.Parameters["@PERIODNO"].Value = mPeriodNo;
                objSQLComm.Parameters["@PARENTCLIENTID"].Value = mParentClientID;

                objSQLComm.Parameters["@CLIENTID"].Value = mClientId;
                objSQLComm.Parameters["@JOBID"].Value = mJobID;

                // WIPDRID is 0 here except for the "Accrued WIP" subtype, which takes mWIPDrID.
                // WIPCRID becomes WIPBilledCont only for the "WIP Billed" subtype, matching the
                // second row that InsertWIP writes.
                objSQLComm.Parameters["@WIPDRID"].Value = 0;
                if (mTranSubType == "Accrued WIP")
                    objSQLComm.Parameters["@WIPDRID"].Value = mWIPDrID;
                objSQLComm.Parameters["@WIPCRID"].Value = 0;
                if (mTranSubType == "WIP Billed")
                {
                    objSQLComm.Parameters["@WIPCRID"].Value = WIPBilledCont;
                }
                // For mAmount 250, the row stores 250 as net, gross and balance, with VAT 0 and
                // ALLOCAMOUNT 0.
                objSQLComm.Parameters["@NETAMOUNT"].Value = mAmount;

                objSQLComm.Parameters["@VATAMOUNT"].Value = 0;

                objSQLComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                objSQLComm.Parameters["@BALANCE"].Value = mAmount;
                objSQLComm.Parameters["@GROSSAMOUNT"].Value = mAmount;

                objSQLComm.Parameters["@DISCPERCENT"].Value = 0;
                objSQLComm.Parameters["@DISCAMOUNT"].Value = 0;

                objSQLComm.Parameters["@PROFORMABILL"].Value = mProforma;
                // SignedOff follows the same rule as in InsertWIP: "Yes" only for "Signed Off" or
                // an empty status.
                if (CurrentStatus == "Signed Off" || CurrentStatus == "")
                    objSQLComm.Parameters["@SignedOff"].Value = "Yes";
                else
                    objSQLComm.Parameters["@SignedOff"].Value = "No";
                objSQLComm.Parameters["@IGNOREWIP"].Value = "No";
                objSQLComm.Parameters["@YEARFLAG"].Value = strYearFlag;

                // A positive CreatedBy keeps the earlier creator and date. Otherwise the current
                // UserID and time are used.
                if (CreatedBy > 0)
                {
                    objSQLComm.Parameters["@CREATEDBY"].Value = CreatedBy;
                    objSQLComm.Parameters["@CREATEDON"].Value = CreatedOn;
                }
                else
                {
                    objSQLComm.Parameters["@CREATEDBY"].Value = UserID;
                    objSQLComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                }
                objSQLComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
                objSQLComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                objSQLComm.ExecuteNonQuery();
                objSQLComm.Dispose();

                return true;
            }
            catch (SqlException SQLExc)
            {
                ErrorMsg = SQLExc.ToString();
                // Rolls back SQLTran, so every earlier write in that transaction is undone, not
                // only this insert.
                SQLTran.Rollback();
                return false;
            }
        }
        /// <summary>
        /// Adds AMT to NETAMOUNT on the matching WIP row for a journal, client, job and subtype, or
        /// creates that row through InsertWIPForAccrued when none exists. For "Accrued WIP" the
        /// match also includes WIPDRID, so each debit account keeps its own row. After the change,
        /// Accrued WIP rows of that journal, client and job whose net amount is exactly zero are
        /// deleted. One command object serves every step, with its text and parameters replaced in
        /// between.
        /// </summary>
        public bool UpdateWIP(int JournalID, int CLIENTID, int JOBID, string TRANSUBTYPE, Double AMT,int WIPDRID)
        {

            SqlCommand objSQLComm = null;
            try
            {
                string DocNo = "";
                string RefNo = "";
                string strProformaNo = "";
                int intParentClieniId = 0;
                // Convert.ToDateTime(null) gives DateTime.MinValue. That is the date passed on if
                // no Bills Raised row is found below.
                DateTime dtTranDate = Convert.ToDateTime(null);
                // The count decides between inserting and updating. The WIPDRID filter is added
                // only for Accrued WIP, so other subtypes match one row per journal, client and
                // job whatever the debit account.
                string strSQL = "SELECT COUNT(*) AS CNT FROM WIP WHERE TRANTYPE='Bill' AND TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID";
                if (TRANSUBTYPE == "Accrued WIP")
                    strSQL += " AND WIPDRID=@WIPDRID";
                objSQLComm = new SqlCommand(strSQL, this.Connection);
                objSQLComm.Transaction = this.SQLTran;
                objSQLComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                objSQLComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@JOURNALID"].Value = JournalID;
                objSQLComm.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
                objSQLComm.Parameters["@CLIENTID"].Value = CLIENTID;
                objSQLComm.Parameters["@JOBID"].Value = JOBID;
                if (TRANSUBTYPE == "Accrued WIP")
                    objSQLComm.Parameters.Add(new SqlParameter("@WIPDRID", System.Data.SqlDbType.Int)).Value = WIPDRID;

                SqlDataReader objSQLReader = objSQLComm.ExecuteReader();
                int CNT = 0;
                // COUNT(*) returns exactly one row, so the loop runs once and CNT ends as that
                // count.
                while (objSQLReader.Read())
                {
                    CNT = Convert.ToInt32(objSQLReader["CNT"].ToString());
                }
                // The reader must be closed before this command is reused or another command runs
                // on the connection. Without MARS, a connection allows only one open reader.
                objSQLReader.Close();
                if (CNT <= 0)
                {
                    // When no row exists yet, the code reads the journal's Bills Raised row for
                    // this client and job to borrow its document number, reference, parent client,
                    // proforma flag and date. @TRANSUBTYPE is set to "Bills Raised" here, not to
                    // the requested subtype.
                    strSQL = "SELECT * FROM WIP WHERE TRANTYPE='Bill' AND TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID";
                    objSQLComm.Parameters.Clear();
                    objSQLComm.CommandText = strSQL;
                    objSQLComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                    objSQLComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters["@JOURNALID"].Value = JournalID;
                    objSQLComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
                    objSQLComm.Parameters["@CLIENTID"].Value = CLIENTID;
                    objSQLComm.Parameters["@JOBID"].Value = JOBID;
                    objSQLReader.Close();
                    objSQLReader = objSQLComm.ExecuteReader();
                    // If several Bills Raised rows match, the last one read wins. If none match,
                    // the empty strings, a parent client of 0 and the MinValue date are passed on.
                    while (objSQLReader.Read())
                    {
                        DocNo = objSQLReader["DOCNO"].ToString();
                        RefNo = objSQLReader["REFNO"].ToString();
                        intParentClieniId = Convert.ToInt32(objSQLReader["PARENTCLIENTID"].ToString());
                        strProformaNo = objSQLReader["PROFORMABILL"].ToString();
                        dtTranDate = Convert.ToDateTime(objSQLReader["TRANDATE"].ToString());
                    }
                    // Closed before InsertWIPForAccrued, which runs its own command on the same
                    // connection and transaction.
                    objSQLReader.Close();
                    // The period comes from the intPeriodNo field. The new row stores AMT as net,
                    // gross and balance, and for Accrued WIP it takes WIPDRID as its debit
                    // account.
                    InsertWIPForAccrued(JournalID, DocNo, RefNo, intParentClieniId, TRANSUBTYPE, dtTranDate, intPeriodNo, CLIENTID, JOBID, WIPDRID, 0, AMT, strProformaNo);
                }
                else
                {
                    // When a row exists, AMT is added to NETAMOUNT only, and GROSSAMOUNT and
                    // BALANCE stay as they were. Unlike the count, this WHERE clause has no
                    // TRANTYPE filter. For example, a net of 500 with AMT -200 becomes 300.
                    strSQL = "UPDATE WIP SET NETAMOUNT=NETAMOUNT + @AMOUNT WHERE TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID ";
                    if (TRANSUBTYPE == "Accrued WIP")
                        strSQL += "AND WIPDRID=@WIPDRID";
                    objSQLComm.Parameters.Clear();
                    objSQLComm.CommandText = strSQL;
                    objSQLComm.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                    objSQLComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters.Add(new SqlParameter("@AMOUNT", System.Data.SqlDbType.Decimal));
                    if (TRANSUBTYPE == "Accrued WIP")
                        objSQLComm.Parameters.Add(new SqlParameter("@WIPDRID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters["@JOURNALID"].Value = JournalID;
                    objSQLComm.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
                    objSQLComm.Parameters["@CLIENTID"].Value = CLIENTID;
                    objSQLComm.Parameters["@JOBID"].Value = JOBID;
                    objSQLComm.Parameters["@AMOUNT"].Value = AMT;
                    if (TRANSUBTYPE == "Accrued WIP")
                        objSQLComm.Parameters["@WIPDRID"].Value = WIPDRID;
                }
                objSQLComm.ExecuteNonQuery();
                // For Accrued WIP, rows of this journal, client, job and subtype whose NETAMOUNT
                // is exactly 0 are removed, for example a net of 200 brought to 0 by AMT -200.
                // This delete does not filter on WIPDRID, so a zeroed row under any debit account
                // is removed.
                if (TRANSUBTYPE=="Accrued WIP")
                {
                    strSQL = "DELETE FROM WIP WHERE TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID AND NETAMOUNT=@AMOUNT";
                    objSQLComm.CommandText = strSQL;
                    // @AMOUNT exists only if the update branch ran. The insert branch cleared the
                    // parameters down to the four used by its SELECT.
                    if (!objSQLComm.Parameters.Contains("@AMOUNT"))
                        objSQLComm.Parameters.Add(new SqlParameter("@AMOUNT", System.Data.SqlDbType.Decimal));
                    // Reset because the insert branch left @TRANSUBTYPE as "Bills Raised". Without
                    // this, the delete would target Bills Raised rows.
                    objSQLComm.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
                    // @AMOUNT now holds the zero to match, replacing AMT.
                    objSQLComm.Parameters["@AMOUNT"].Value = 0;
                    objSQLComm.ExecuteNonQuery();
                }
                objSQLComm.Dispose();
                return true;
            }
            catch (SqlException SQLExc)
            {
                // Only SqlException is caught. Rolling back SQLTran also undoes a row written
                // through InsertWIPForAccrued earlier in this call.
                ErrorMsg = SQLExc.ToString();
                SQLTran.Rollback();
                return false;
            }
        }
    }
}

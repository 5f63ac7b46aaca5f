/*
 * Posts a sales invoice into the JOURNAL table as separate ledger rows, all through the class's
 * shared Connection and SQLTran. InsertBillforSplit writes a VAT row credited with the VAT amount
 * and reads back that row's generated identity. It then reuses the same command and parameters to
 * write an analysis row, credited with the net amount, that points back to the VAT row through
 * VATREFID. InsertControlForCostCentre writes the matching control row, debited with net plus VAT.
 * Both methods take the remaining columns from class state such as TranID, ClientID and the
 * workflow IDs and dates, and on a SqlException they store the text in ErrorMsg, roll back SQLTran
 * and return false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VelroZo
{
    public partial class BillPosting
    {
        //Insert Bill to Journal

        public bool InsertBillforSplit(double NET, int mCostCentreID, int VATID, string VATCode, double VATRate, double VATAmt, int NomID, string Narr, double Discount)
        {
            // Writes two JOURNAL rows for one cost centre and VAT code, and returns true when both
            // inserts have run. With NET 100 and VATAmt 20, the VAT row is credited with 20 and
            // the analysis row with 100, and both have gross and balance 120. Narr must not be
            // null because its Length is read. Only SqlException is caught, so any other exception
            // reaches the caller with SQLTran not rolled back. cmdJournal is declared outside the
            // try so the catch block can dispose it.
            SqlCommand cmdJournal = null;
            try
            {
                // The column list and the VALUES list are matched by position, so a column added
                // to one needs its placeholder at the same place in the other. Parameters are
                // bound by name, so the Add calls below may come in any order.
                string strSQLJournal = "INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO,";
                strSQLJournal += "REFNO, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE,";
                strSQLJournal += "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
                strSQLJournal += "NARRATION, VATREFID, VATID, VATCODE, VATRATE,";
                strSQLJournal += "NETAMOUNT, GROSSAMOUNT, BALANCE, DISCAMOUNT,";
                strSQLJournal += "PROFORMABILL, IGNOREWIP,CurrentStatus,DraftedByID,DraftDate,ReviewedByID,ReviewDate,ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID, COSTCENTREID,";
                strSQLJournal += "VATDATE,";
                strSQLJournal += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,YEARFLAG,CONVERSIONRATE)";
                strSQLJournal += " VALUES ";
                strSQLJournal += "(@TRANID, @CLIENTID, @JOBID, @DocNO,";
                strSQLJournal += "@REFNO, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE,";
                strSQLJournal += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
                strSQLJournal += "@VATAMOUNT, @NARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
                strSQLJournal += "@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @DISCAMOUNT, @PROFORMABILL,";
                strSQLJournal += "@IGNOREWIP,@CurrentStatus,@DraftedByID,@DraftDate,@ReviewedByID,@ReviewDate,@ApprovedByID,@ApproveDate,@SignOffByID,@SignOffDate,@PartnerID,@ManagerID,@LeadStaffID, @COSTCENTREID,";
                strSQLJournal += "@VATDATE,";
                strSQLJournal += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@YEARFLAG,@CONVERSIONRATE)";
                // Enlisting in the shared SQLTran is required because SqlClient refuses to run a
                // command on a connection that has an open local transaction unless the command is
                // enlisted in it. It also means both rows are rolled back together.
                cmdJournal = new SqlCommand(strSQLJournal, Connection);
                cmdJournal.Transaction = SQLTran; 
                // Each placeholder gets one typed parameter here. The second insert reuses this
                // same collection and only changes values, so nothing is added twice.
                cmdJournal.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@DocNO", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@REFNO", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@TRANDATE", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@PERIODNO", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@NOMINALID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@ANALYSISID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@COSTCENTREID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@DEBIT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@CREDIT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@NARRATION", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@VATAMOUNT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@VATREFID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@VATCODE", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@VATRATE", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@NETAMOUNT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@GROSSAMOUNT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@BALANCE", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@PROFORMABILL", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@IGNOREWIP", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@CurrentStatus", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@DraftedByID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@DraftDate", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@ReviewedByID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@ReviewDate", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@ApprovedByID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@ApproveDate", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@SignOffByID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@SignOffDate", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@PartnerID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@ManagerID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@LeadStaffID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@YEARFLAG", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@CONVERSIONRATE", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@VATDATE", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));
                // A CreatedBy of zero or less means no creator is stored, so the current UserID
                // and the current time are used. Otherwise the stored CreatedBy and CreatedOn are
                // written. These audit values are set once and carry over unchanged into the
                // second row.
                if (CreatedBy <= 0)
                {
                    cmdJournal.Parameters["@CREATEDBY"].Value = UserID;
                    cmdJournal.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                }
                else
                {
                    cmdJournal.Parameters["@CREATEDBY"].Value = CreatedBy;
                    cmdJournal.Parameters["@CREATEDON"].Value = CreatedOn;
                }
                cmdJournal.Parameters["@LASTCHANGEDBY"].Value = UserID;
                cmdJournal.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                cmdJournal.Parameters["@YEARFLAG"].Value = strYearFlag;
                cmdJournal.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                // VATDATE starts as NULL and is replaced further down only when VATDate holds a
                // real date.
                cmdJournal.Parameters["@VATDATE"].Value = DBNull.Value;

                // The values from here down to the VATDATE check describe the VAT row: TRANSUBTYPE
                // "VAT", posted to VATControlID with SalesControlID as the analysis, and credited
                // with VATAmt. Its VATREFID is 0 because it is the row that the analysis row
                // refers to.
                cmdJournal.Parameters["@TRANID"].Value = TranID;
                cmdJournal.Parameters["@CLIENTID"].Value = ClientID;
                cmdJournal.Parameters["@JOBID"].Value = JobID;
                cmdJournal.Parameters["@DocNO"].Value = DocNo;
                cmdJournal.Parameters["@REFNO"].Value = REFNO;
                cmdJournal.Parameters["@TRANDATE"].Value = TranDate;
                cmdJournal.Parameters["@PERIODNO"].Value = PeriodNo;
                cmdJournal.Parameters["@TRANTYPE"].Value = "Sales Invoice";
                cmdJournal.Parameters["@TRANSUBTYPE"].Value = "VAT";
                cmdJournal.Parameters["@NOMINALID"].Value = VATControlID;
                cmdJournal.Parameters["@ANALYSISID"].Value = SalesControlID;
                cmdJournal.Parameters["@COSTCENTREID"].Value = mCostCentreID;
                cmdJournal.Parameters["@DEBIT"].Value = 0;
                cmdJournal.Parameters["@CREDIT"].Value = VATAmt;
                cmdJournal.Parameters["@VATAMOUNT"].Value = VATAmt;
                // Narration is cut to its first 2048 characters, so a 3000-character Narr is
                // stored as characters 0 to 2047. Shorter text passes through unchanged.
                if (Narr.Length > 2048)
                    cmdJournal.Parameters["@NARRATION"].Value = Narr.Substring(0, 2048);
                else
                    cmdJournal.Parameters["@NARRATION"].Value = Narr;
                cmdJournal.Parameters["@VATREFID"].Value = 0;
                cmdJournal.Parameters["@VATID"].Value = VATID;
                cmdJournal.Parameters["@VATCODE"].Value = VATCode;
                cmdJournal.Parameters["@VATRATE"].Value = VATRate;
                cmdJournal.Parameters["@NETAMOUNT"].Value = NET;
                // Gross and balance both hold net plus VAT, for example 100 + 20 = 120. The same
                // pair is written on both rows this method inserts.
                cmdJournal.Parameters["@GROSSAMOUNT"].Value = NET + VATAmt;
                cmdJournal.Parameters["@BALANCE"].Value = NET + VATAmt;
                cmdJournal.Parameters["@DISCAMOUNT"].Value = Discount;
                cmdJournal.Parameters["@PROFORMABILL"].Value = ProformaBill;
                cmdJournal.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                cmdJournal.Parameters["@CurrentStatus"].Value = CurrentStatus;
                cmdJournal.Parameters["@DraftedByID"].Value = DraftedByID;
                // DateTime's default value has Year 1, so a workflow date that was never set is
                // written as NULL rather than 0001-01-01, which falls outside SQL Server's
                // datetime range. The same test is applied to the review, approval and sign-off
                // dates.
                if (DraftDate.Year == 1)
                    cmdJournal.Parameters["@DraftDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@DraftDate"].Value = DraftDate;
                cmdJournal.Parameters["@ReviewedByID"].Value = ReviewedByID;
                if (ReviewDate.Year == 1)
                    cmdJournal.Parameters["@ReviewDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@ReviewDate"].Value = ReviewDate;
                cmdJournal.Parameters["@ApprovedByID"].Value = ApprovedByID;
                if (ApproveDate.Year == 1)
                    cmdJournal.Parameters["@ApproveDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@ApproveDate"].Value = ApproveDate;
                cmdJournal.Parameters["@SignOffByID"].Value = SignOffByID;
                if (SignOffDate.Year == 1)
                    cmdJournal.Parameters["@SignOffDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@SignOffDate"].Value = SignOffDate;
                cmdJournal.Parameters["@PartnerID"].Value = PartnerID;
                cmdJournal.Parameters["@ManagerID"].Value = ManagerID;
                cmdJournal.Parameters["@LeadStaffID"].Value = LeadStaffID;
                // Convert.ToDateTime(null) yields DateTime.MinValue, so this test leaves VATDATE
                // NULL for an unset VATDate and writes the date otherwise.
                if (VATDate != Convert.ToDateTime(null))
                {
                    cmdJournal.Parameters["@VATDATE"].Value = VATDate;
                }
                int iVATRefID = 0;
                // The analysis line links back to its VAT line through the identity value that the
                // VAT insert generates. The insert and the identity query run as one batch on the
                // same command, so they share the connection and transaction.
                string strSQL = strSQLJournal;
                // @@IDENTITY returns the ID generated by the VAT insert in this same batch,
                // not a row written by another session.
                strSQL += "; SELECT CAST(@@IDENTITY AS INT) AS MAXID";
                // The batch text is used only for the VAT insert. Before the analysis insert the
                // text goes back to the plain strSQLJournal, so no second identity is read.
                cmdJournal.CommandText = strSQL;
                SqlDataReader dtrVATRefID = null;
                // ExecuteReader runs the insert and then the SELECT. The insert produces no result
                // set, so the reader's row comes from the SELECT's MAXID column.
                dtrVATRefID = cmdJournal.ExecuteReader();
                while (dtrVATRefID.Read()) iVATRefID = int.Parse(dtrVATRefID["MAXID"].ToString());
                // If the batch returns no row, iVATRefID stays 0. The reader must be closed here
                // because, unless multiple active result sets are enabled, a connection cannot run
                // the next insert while a reader is open on it.
                dtrVATRefID.Close();
                //Nominal Posting
                cmdJournal.CommandText = strSQLJournal;
                // With the command text reset to the plain insert, the parameters are overwritten
                // for the analysis row: TRANSUBTYPE "Analysis", posted to the caller's NomID, and
                // credited with NET rather than VAT. Values that are not reassigned, such as
                // DISCAMOUNT, YEARFLAG, CONVERSIONRATE and the created and changed audit fields,
                // keep what the VAT row used.
                cmdJournal.Parameters["@TRANID"].Value = TranID;
                cmdJournal.Parameters["@CLIENTID"].Value = ClientID;
                cmdJournal.Parameters["@JOBID"].Value = JobID;
                cmdJournal.Parameters["@DocNO"].Value = DocNo;
                cmdJournal.Parameters["@REFNO"].Value = REFNO;
                cmdJournal.Parameters["@TRANDATE"].Value = TranDate;
                cmdJournal.Parameters["@PERIODNO"].Value = PeriodNo;
                cmdJournal.Parameters["@TRANTYPE"].Value = "Sales Invoice";
                cmdJournal.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                cmdJournal.Parameters["@NOMINALID"].Value = NomID;
                cmdJournal.Parameters["@ANALYSISID"].Value = SalesControlID;
                cmdJournal.Parameters["@COSTCENTREID"].Value = mCostCentreID;
                cmdJournal.Parameters["@DEBIT"].Value = 0;
                cmdJournal.Parameters["@CREDIT"].Value = NET;
                // VATAMOUNT still records VATAmt on the analysis row, so the VAT figure appears on
                // both rows even though only the VAT row is credited with it.
                cmdJournal.Parameters["@VATAMOUNT"].Value = VATAmt;
                if (Narr.Length > 2048)
                    cmdJournal.Parameters["@NARRATION"].Value = Narr.Substring(0, 2048);
                else
                    cmdJournal.Parameters["@NARRATION"].Value = Narr;
                // This identity ties the analysis row to the VAT row written by the batch above.
                // If no identity row was read it is 0, the same value the VAT row itself carries.
                cmdJournal.Parameters["@VATREFID"].Value = iVATRefID;
                cmdJournal.Parameters["@VATID"].Value = VATID;
                cmdJournal.Parameters["@VATCODE"].Value = VATCode;
                cmdJournal.Parameters["@VATRATE"].Value = VATRate;
                cmdJournal.Parameters["@NETAMOUNT"].Value = NET;
                cmdJournal.Parameters["@GROSSAMOUNT"].Value = NET + VATAmt;
                cmdJournal.Parameters["@BALANCE"].Value = NET + VATAmt;
                cmdJournal.Parameters["@PROFORMABILL"].Value = ProformaBill;
                cmdJournal.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                cmdJournal.Parameters["@CurrentStatus"].Value = CurrentStatus;
                cmdJournal.Parameters["@DraftedByID"].Value = DraftedByID;
                if (DraftDate.Year == 1)
                    cmdJournal.Parameters["@DraftDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@DraftDate"].Value = DraftDate;
                cmdJournal.Parameters["@ReviewedByID"].Value = ReviewedByID;
                if (ReviewDate.Year == 1)
                    cmdJournal.Parameters["@ReviewDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@ReviewDate"].Value = ReviewDate;
                cmdJournal.Parameters["@ApprovedByID"].Value = ApprovedByID;
                if (ApproveDate.Year == 1)
                    cmdJournal.Parameters["@ApproveDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@ApproveDate"].Value = ApproveDate;
                cmdJournal.Parameters["@SignOffByID"].Value = SignOffByID;
                if (SignOffDate.Year == 1)
                    cmdJournal.Parameters["@SignOffDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@SignOffDate"].Value = SignOffDate;
                cmdJournal.Parameters["@PartnerID"].Value = PartnerID;
                cmdJournal.Parameters["@ManagerID"].Value = ManagerID;
                cmdJournal.Parameters["@LeadStaffID"].Value = LeadStaffID;
                // VATDATE already holds this value from the first insert, since VATDate has not
                // changed between the two inserts. The repeat leaves the analysis row with the
                // same VAT date as the VAT row.
                if (VATDate != Convert.ToDateTime(null))
                {
                    cmdJournal.Parameters["@VATDATE"].Value = VATDate;
                }
                // ExecuteNonQuery is enough here because this insert has no identity query
                // attached.
                cmdJournal.ExecuteNonQuery();
                // Only the command is disposed on success. Neither the connection nor SQLTran is
                // closed or committed here, so further postings can join the same transaction.
                cmdJournal.Dispose();
                cmdJournal = null;
                return true;
            }
            catch (SqlException ex)
            {
                // On a database error the full exception text goes to ErrorMsg and the whole
                // shared transaction is rolled back. This undoes this method's rows and any
                // earlier work done in SQLTran, so after a false result SQLTran can no longer be
                // used for further commands.
                ErrorMsg = ex.ToString();
                SQLTran.Rollback();
                // cmdJournal is not null here because a SqlException can only come from the
                // execute calls, which run after the command is created.
                cmdJournal.Dispose();
                return false;
            }
        }


        /// <summary>
        /// Writes the single "Control" row for one cost centre, posted to SalesControlID and
        /// debited with NET + VATAmt. For the same NET and VATAmt it balances InsertBillforSplit's
        /// rows: NET 100 and VAT 20 give a debit of 120 against credits of 20 and 100. It creates
        /// its own command on the shared Connection and SQLTran and has the same null-Narr and
        /// SqlException behaviour as InsertBillforSplit.
        /// </summary>
        public bool InsertControlForCostCentre(double NET, int mCostCentreID, int VATID, string VATCode, double VATRate, double VATAmt, int NomID, string Narr, double Discount)
        {
            // cmdJournal is declared before the try so the catch block can dispose it after a
            // failed insert.
            SqlCommand cmdJournal = null;
            try
            {
                //Control Posting
                string strSQLJournal = "INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO,";
                strSQLJournal += "REFNO, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE,";
                strSQLJournal += "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
                strSQLJournal += "NARRATION, VATREFID, VATID, VATCODE, VATRATE,";
                strSQLJournal += "NETAMOUNT, GROSSAMOUNT, BALANCE, DISCAMOUNT,";
                // YEARFLAG and CONVERSIONRATE sit earlier in this column list than in
                // InsertBillforSplit. This has no effect on the row because each VALUES entry
                // lines up with its column and parameters are matched by name.
                strSQLJournal += "PROFORMABILL, IGNOREWIP,CurrentStatus,DraftedByID,DraftDate,ReviewedByID,ReviewDate,ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID, COSTCENTREID, YEARFLAG,CONVERSIONRATE,";
                strSQLJournal += "VATDATE,";
                strSQLJournal += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQLJournal += " VALUES ";
                strSQLJournal += "(@TRANID, @CLIENTID, @JOBID, @DocNO,";
                strSQLJournal += "@REFNO, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE,";
                strSQLJournal += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
                strSQLJournal += "@VATAMOUNT, @NARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
                strSQLJournal += "@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @DISCAMOUNT, @PROFORMABILL,";
                strSQLJournal += "@IGNOREWIP, @CurrentStatus,@DraftedByID,@DraftDate,@ReviewedByID,@ReviewDate,@ApprovedByID,@ApproveDate,@SignOffByID,@SignOffDate,@PartnerID,@ManagerID,@LeadStaffID,@COSTCENTREID, @YEARFLAG,@CONVERSIONRATE,";
                strSQLJournal += "@VATDATE,";
                strSQLJournal += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                // The command joins the shared SQLTran for the same reason as in
                // InsertBillforSplit: SqlClient needs it enlisted, and the rollback below then
                // covers this row too.
                cmdJournal = new SqlCommand(strSQLJournal, Connection);
                cmdJournal.Transaction = SQLTran; 
                cmdJournal.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@DocNO", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@REFNO", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@TRANDATE", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@PERIODNO", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@NOMINALID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@ANALYSISID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@COSTCENTREID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@DEBIT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@CREDIT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@NARRATION", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@VATAMOUNT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@VATREFID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@VATCODE", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@VATRATE", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@NETAMOUNT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@GROSSAMOUNT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@BALANCE", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@PROFORMABILL", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@IGNOREWIP", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@CurrentStatus", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@DraftedByID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@DraftDate", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@ReviewedByID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@ReviewDate", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@ApprovedByID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@ApproveDate", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@SignOffByID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@SignOffDate", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@PartnerID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@ManagerID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@LeadStaffID", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@YEARFLAG", System.Data.SqlDbType.VarChar));
                cmdJournal.Parameters.Add(new SqlParameter("@CONVERSIONRATE", System.Data.SqlDbType.Decimal));
                cmdJournal.Parameters.Add(new SqlParameter("@VATDATE", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                cmdJournal.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                cmdJournal.Parameters.Add(new SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));
                // Same creator rule as the split insert: zero or less means the current user and
                // time, otherwise the stored creator and creation time are kept.
                if (CreatedBy <= 0)
                {
                    cmdJournal.Parameters["@CREATEDBY"].Value = UserID;
                    cmdJournal.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                }
                else
                {
                    cmdJournal.Parameters["@CREATEDBY"].Value = CreatedBy;
                    cmdJournal.Parameters["@CREATEDON"].Value = CreatedOn;
                }
                cmdJournal.Parameters["@LASTCHANGEDBY"].Value = UserID;
                cmdJournal.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                // VATDATE starts NULL and is overwritten further down only when VATDate is not
                // DateTime.MinValue.
                cmdJournal.Parameters["@VATDATE"].Value = DBNull.Value;

                cmdJournal.Parameters["@TRANID"].Value = TranID;
                cmdJournal.Parameters["@CLIENTID"].Value = ClientID;
                cmdJournal.Parameters["@JOBID"].Value = JobID;
                cmdJournal.Parameters["@DocNO"].Value = DocNo;
                cmdJournal.Parameters["@REFNO"].Value = REFNO;
                cmdJournal.Parameters["@TRANDATE"].Value = TranDate;
                cmdJournal.Parameters["@PERIODNO"].Value = PeriodNo;
                cmdJournal.Parameters["@TRANTYPE"].Value = "Sales Invoice";
                // The "Control" subtype, together with the SalesControlID nominal, marks this as
                // the debit side of the invoice. The analysis and VAT rows are credited against
                // it.
                cmdJournal.Parameters["@TRANSUBTYPE"].Value = "Control";
                cmdJournal.Parameters["@NOMINALID"].Value = SalesControlID;
                cmdJournal.Parameters["@YEARFLAG"].Value = strYearFlag;
                cmdJournal.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                // A split bill carries analysis 0 on its control row. An unsplit bill carries
                // DefAnalysisID instead.
                if (boolIsSplitted)
                    cmdJournal.Parameters["@ANALYSISID"].Value = 0;
                else
                    cmdJournal.Parameters["@ANALYSISID"].Value = DefAnalysisID;
                cmdJournal.Parameters["@COSTCENTREID"].Value = mCostCentreID;
                // The debit equals the sum of the two credits InsertBillforSplit posts for the
                // same inputs, for example 20 + 100 = 120. The credit is fixed at 0.
                cmdJournal.Parameters["@DEBIT"].Value = NET + VATAmt;
                cmdJournal.Parameters["@CREDIT"].Value = 0;
                cmdJournal.Parameters["@VATAMOUNT"].Value = VATAmt;
                // Narration is truncated at 2048 characters here as well, matching the limit the
                // split rows use.
                if (Narr.Length > 2048)
                    cmdJournal.Parameters["@NARRATION"].Value = Narr.Substring(0, 2048);
                else
                    cmdJournal.Parameters["@NARRATION"].Value = Narr;
                // The control row carries no VAT reference, VAT ID, code or rate. Only VATAMOUNT
                // keeps the VAT figure, next to the net and gross amounts.
                cmdJournal.Parameters["@VATREFID"].Value = 0;
                cmdJournal.Parameters["@VATID"].Value = 0;
                cmdJournal.Parameters["@VATCODE"].Value = "";
                cmdJournal.Parameters["@VATRATE"].Value = 0;
                cmdJournal.Parameters["@NETAMOUNT"].Value = NET;
                cmdJournal.Parameters["@GROSSAMOUNT"].Value = NET + VATAmt;
                cmdJournal.Parameters["@BALANCE"].Value = NET + VATAmt;
                cmdJournal.Parameters["@DISCAMOUNT"].Value = Discount;
                cmdJournal.Parameters["@PROFORMABILL"].Value = ProformaBill;
                cmdJournal.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                cmdJournal.Parameters["@CurrentStatus"].Value = CurrentStatus;
                cmdJournal.Parameters["@DraftedByID"].Value = DraftedByID;
                // Unset workflow dates (Year 1) are written as NULL, exactly as on the split rows.
                if (DraftDate.Year == 1)
                    cmdJournal.Parameters["@DraftDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@DraftDate"].Value = DraftDate;
                cmdJournal.Parameters["@ReviewedByID"].Value = ReviewedByID;
                if (ReviewDate.Year == 1)
                    cmdJournal.Parameters["@ReviewDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@ReviewDate"].Value = ReviewDate;
                cmdJournal.Parameters["@ApprovedByID"].Value = ApprovedByID;
                if (ApproveDate.Year == 1)
                    cmdJournal.Parameters["@ApproveDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@ApproveDate"].Value = ApproveDate;
                cmdJournal.Parameters["@SignOffByID"].Value = SignOffByID;
                if (SignOffDate.Year == 1)
                    cmdJournal.Parameters["@SignOffDate"].Value = DBNull.Value;
                else
                    cmdJournal.Parameters["@SignOffDate"].Value = SignOffDate;
                cmdJournal.Parameters["@PartnerID"].Value = PartnerID;
                cmdJournal.Parameters["@ManagerID"].Value = ManagerID;
                cmdJournal.Parameters["@LeadStaffID"].Value = LeadStaffID;
                // VATDate is written only when it differs from DateTime.MinValue; otherwise the
                // NULL set earlier stays.
                if (VATDate != Convert.ToDateTime(null))
                    cmdJournal.Parameters["@VATDATE"].Value = VATDate;

                // A single statement is executed here because no identity needs to be read back
                // for the control row.
                cmdJournal.ExecuteNonQuery();
                // Only the command is disposed. The connection and SQLTran stay open, so other
                // postings can continue in the same transaction.
                cmdJournal.Dispose();
                cmdJournal = null;
                return true;
            }
            catch (SqlException ex)
            {
                // A database error records the exception text and rolls back the whole shared
                // transaction, including any rows InsertBillforSplit already wrote in it. The
                // method then returns false.
                ErrorMsg = ex.ToString();
                SQLTran.Rollback();
                cmdJournal.Dispose();
                return false;
            }
        }
    }
}

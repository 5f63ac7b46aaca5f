/*
 * Posts a sales bill as rows in the JOURNAL table through the class's shared Connection and
 * SQLTran, so every row this method writes belongs to the caller's open transaction. One
 * parameterised INSERT command is built once and run again with new values for each row. In Add
 * mode it first writes a "Master Control" debit of the gross amount on the sales control account.
 * Unless the bill is split, it then writes a "VAT" credit and an "Analysis" credit that together
 * balance that debit. In Edit mode DeleteBill and UpdateBill run first; after an Add the new
 * master row's ID is read back into ID.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class BillPosting
	{
        /// <summary>
        /// Mode is compared exactly against "Add" and "Edit", case included. Connection must be
        /// open with SQLTran begun on it, and the bill's fields (ids, amounts, narrations, dates)
        /// must be filled before the call. Returns true once every statement has run, or false
        /// after a SqlException, with ErrorMsg set and SQLTran rolled back.
        /// </summary>
        public bool InsertBill(string Mode,bool bolSplit)
        {
            // DeleteBill and UpdateBill run before the try block, so a SqlException they throw is
            // not caught or rolled back here. The master row is not inserted in Edit mode. Any
            // Mode other than "Add" or "Edit" skips both this block and the master insert, but
            // still writes the VAT and Analysis rows when bolSplit is false.
            if (Mode == "Edit")
            {
                DeleteBill();
                UpdateBill(bolSplit);
            }
            // Declared outside the try so that the catch block can reach and dispose the same
            // command.
            SqlCommand cmd = null;

            try
            {
                // Parameters bind by name, so the column list and the VALUES list must name the
                // same fields, but the order of the Parameters.Add calls below does not have to
                // match them.
                string strSQL = "INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO,";
                strSQL += "REFNO, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE,";
                strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
                strSQL += "NARRATION, VATID, VATCODE, VATRATE, NETAMOUNT,";
                strSQL += "GROSSAMOUNT, BALANCE, PROFORMABILL, IGNOREWIP,CurrentStatus,DraftedByID,DraftDate,ReviewedByID,ReviewDate,ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID,";
                strSQL += "FIXEDBILL, COSTCENTREID, TEMPLATEID, VATDATE, YEARFLAG,";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,CONVERSIONRATE)";
                strSQL += " VALUES ";
                strSQL += "(@TRANID, @CLIENTID, @JOBID, @DocNO,";
                strSQL += "@REFNO, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE,";
                strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
                strSQL += "@VATAMOUNT, @NARRATION, @VATID, @VATCODE, @VATRATE,";
                strSQL += "@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @PROFORMABILL,";
                strSQL += "@IGNOREWIP,@CurrentStatus,@DraftedByID,@DraftDate,@ReviewedByID,@ReviewDate,@ApprovedByID,@ApproveDate,@SignOffByID,@SignOffDate,@PartnerID,@ManagerID,@LeadStaffID, @FIXEDBILL, @COSTCENTREID, @TEMPLATEID, @VATDATE, @YEARFLAG,";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@CONVERSIONRATE)";
                // SqlClient will not run a command on a connection that has a pending local
                // transaction unless Transaction is set to it. This binds every insert and the
                // later MAX(ID) query to SQLTran.
                cmd = new SqlCommand(strSQL, Connection);
                cmd.Transaction = SQLTran;
                // Parameters are declared once with their types and only given values later. Each
                // ExecuteNonQuery reuses whatever values the previous row left behind, so every
                // row block must assign each field it needs to change.
                cmd.Parameters.Add(new SqlParameter("@TRANID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@DocNO", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@REFNO", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@TRANDATE", System.Data.SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@PERIODNO", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@NOMINALID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@ANALYSISID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@COSTCENTREID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@DEBIT", System.Data.SqlDbType.Decimal));
                cmd.Parameters.Add(new SqlParameter("@CREDIT", System.Data.SqlDbType.Decimal));
                cmd.Parameters.Add(new SqlParameter("@NARRATION", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@VATAMOUNT", System.Data.SqlDbType.Decimal));
                cmd.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@VATCODE", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@VATRATE", System.Data.SqlDbType.Decimal));
                cmd.Parameters.Add(new SqlParameter("@NETAMOUNT", System.Data.SqlDbType.Decimal));
                cmd.Parameters.Add(new SqlParameter("@GROSSAMOUNT", System.Data.SqlDbType.Decimal));
                cmd.Parameters.Add(new SqlParameter("@BALANCE", System.Data.SqlDbType.Decimal));
                cmd.Parameters.Add(new SqlParameter("@PROFORMABILL", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@IGNOREWIP", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@CurrentStatus", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@DraftedByID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@DraftDate", System.Data.SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@ReviewedByID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@ReviewDate", System.Data.SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@ApprovedByID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@ApproveDate", System.Data.SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@SignOffByID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@SignOffDate", System.Data.SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@PartnerID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@ManagerID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@LeadStaffID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@FIXEDBILL", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@TEMPLATEID", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@VATDATE", System.Data.SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@YEARFLAG", System.Data.SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@CONVERSIONRATE", System.Data.SqlDbType.Decimal));

                // A CreatedBy of zero or less means the bill has no creator yet, so the current
                // user and time are stamped. Otherwise the stored creator and creation time are
                // kept. For example, CreatedBy 0 gives UserID, while CreatedBy 7 keeps 7 and
                // CreatedOn.
                if (CreatedBy <= 0)
                {
                    cmd.Parameters["@CREATEDBY"].Value = UserID;
                    cmd.Parameters["@CREATEDON"].Value = DateTime.Now;
                }
                else
                {
                    cmd.Parameters["@CREATEDBY"].Value = CreatedBy;
                    cmd.Parameters["@CREATEDON"].Value = CreatedOn;
                }

                // The last-changed stamp is always the current user and time, whatever the mode.
                cmd.Parameters["@LASTCHANGEDBY"].Value = UserID;
                cmd.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                // A split bill carries cost centre 0 on the master row. The VAT and Analysis rows
                // assign CostCentreID again for themselves.
                if (bolSplit == false)
                    cmd.Parameters["@COSTCENTREID"].Value = CostCentreID;
                else
                    cmd.Parameters["@COSTCENTREID"].Value = 0;
                cmd.Parameters["@YEARFLAG"].Value = strYearFlag;
                // VATDATE starts as NULL and is only replaced inside the non-split block, so the
                // master row is always written with a NULL VATDATE.
                cmd.Parameters["@VATDATE"].Value = System.DBNull.Value; 

                // The master control row is written only when a new bill is added.
                if (Mode == "Add")
                {
                    cmd.Parameters["@TRANID"].Value = TranID;
                    cmd.Parameters["@CLIENTID"].Value = ClientID;
                    cmd.Parameters["@JOBID"].Value = JobID;
                    cmd.Parameters["@DocNO"].Value = DocNo;
                    cmd.Parameters["@REFNO"].Value = REFNO;
                    cmd.Parameters["@TRANDATE"].Value = TranDate;
                    cmd.Parameters["@PERIODNO"].Value = PeriodNo;
                    cmd.Parameters["@TRANTYPE"].Value = "Sales Invoice";
                    cmd.Parameters["@TRANSUBTYPE"].Value = "Master Control";
                    cmd.Parameters["@NOMINALID"].Value = SalesControlID;
                    // DefAnalysisID goes into ANALYSISID on the master row, but it becomes
                    // NOMINALID on the Analysis row, which in turn carries SalesControlID as its
                    // ANALYSISID.
                    if (bolSplit == false)
                        cmd.Parameters["@ANALYSISID"].Value = DefAnalysisID;
                    else
                        cmd.Parameters["@ANALYSISID"].Value = 0;
                    // The debit is the gross amount. For example, Net 100 and VAT 20 give a debit
                    // of 120, which the VAT credit of 20 and the Analysis credit of 100 balance in
                    // the non-split case.
                    cmd.Parameters["@DEBIT"].Value = NetAmount + VATAmount;
                    cmd.Parameters["@CREDIT"].Value = 0;
                    cmd.Parameters["@VATAMOUNT"].Value = VATAmount;
                    // Narration is cut to its first 2048 characters. It must not be null, because
                    // Length would throw a NullReferenceException that the SqlException handler
                    // does not catch.
                    if (Narration.Length > 2048)
                        cmd.Parameters["@NARRATION"].Value = Narration.Substring(0, 2048);
                    else
                        cmd.Parameters["@NARRATION"].Value = Narration;
                    // On a split bill the master row carries no VAT details: id 0, an empty code
                    // and rate 0.
                    if (bolSplit == false)
                    {
                        cmd.Parameters["@VATID"].Value = VATID;
                        cmd.Parameters["@VATCODE"].Value = VATCode;
                        cmd.Parameters["@VATRATE"].Value = VATRate;
                    }
                    else
                    {
                        cmd.Parameters["@VATID"].Value = 0;
                        cmd.Parameters["@VATCODE"].Value = "";
                        cmd.Parameters["@VATRATE"].Value = 0;
                    }
                    cmd.Parameters["@NETAMOUNT"].Value = NetAmount;
                    cmd.Parameters["@GROSSAMOUNT"].Value = NetAmount + VATAmount;
                    // Balance starts equal to the gross amount, just as the debit does.
                    cmd.Parameters["@BALANCE"].Value = NetAmount + VATAmount;
                    cmd.Parameters["@PROFORMABILL"].Value = ProformaBill;
                    cmd.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                    cmd.Parameters["@CurrentStatus"].Value = CurrentStatus;
                    cmd.Parameters["@DraftedByID"].Value = DraftedByID;
                    // Year 1 marks a DateTime left at its default value. SQL Server's datetime
                    // type cannot hold dates before 1753, so unset workflow dates are sent as
                    // NULL. The same test repeats for each date in every row block.
                    if (DraftDate.Year == 1)
                        cmd.Parameters["@DraftDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@DraftDate"].Value = DraftDate;
                    cmd.Parameters["@ReviewedByID"].Value = ReviewedByID;
                    if (ReviewDate.Year == 1)
                        cmd.Parameters["@ReviewDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@ReviewDate"].Value = ReviewDate;
                    cmd.Parameters["@ApprovedByID"].Value = ApprovedByID;
                    if (ApproveDate.Year == 1)
                        cmd.Parameters["@ApproveDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@ApproveDate"].Value = ApproveDate;
                    cmd.Parameters["@SignOffByID"].Value = SignOffByID;
                    if (SignOffDate.Year == 1)
                        cmd.Parameters["@SignOffDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@SignOffDate"].Value = SignOffDate;
                    cmd.Parameters["@PartnerID"].Value = PartnerID;
                    cmd.Parameters["@ManagerID"].Value = ManagerID;
                    cmd.Parameters["@LeadStaffID"].Value = LeadStaffID;
                    cmd.Parameters["@FIXEDBILL"].Value = FixedBill;
                    cmd.Parameters["@TEMPLATEID"].Value = TemplateID;
                    cmd.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                    cmd.ExecuteNonQuery();
                }
                // These two rows are written whenever bolSplit is false, in Add and Edit mode
                // alike. A split bill gets only the master row from this method.
                if (bolSplit == false)
                {
                    cmd.Parameters["@TRANID"].Value = TranID;
                    cmd.Parameters["@CLIENTID"].Value = ClientID;
                    cmd.Parameters["@JOBID"].Value = JobID;
                    cmd.Parameters["@DocNO"].Value = DocNo;
                    cmd.Parameters["@REFNO"].Value = REFNO;
                    cmd.Parameters["@TRANDATE"].Value = TranDate;
                    cmd.Parameters["@PERIODNO"].Value = PeriodNo;
                    cmd.Parameters["@TRANTYPE"].Value = "Sales Invoice";
                    cmd.Parameters["@TRANSUBTYPE"].Value = "VAT";
                    cmd.Parameters["@NOMINALID"].Value = VATControlID;
                    // The VAT row records SalesControlID in ANALYSISID, while its NOMINALID is
                    // VATControlID.
                    cmd.Parameters["@ANALYSISID"].Value = SalesControlID; 
                    cmd.Parameters["@COSTCENTREID"].Value = CostCentreID;
                    cmd.Parameters["@DEBIT"].Value = 0;
                    // The VAT row credits only the VAT amount. NETAMOUNT, GROSSAMOUNT and BALANCE
                    // still carry the whole bill's figures, as on the master row.
                    cmd.Parameters["@CREDIT"].Value = VATAmount;
                    cmd.Parameters["@VATAMOUNT"].Value = VATAmount;
                    cmd.Parameters["@VATID"].Value = VATID;
                    cmd.Parameters["@VATCODE"].Value = VATCode;
                    cmd.Parameters["@VATRATE"].Value = VATRate;
                    cmd.Parameters["@NETAMOUNT"].Value = NetAmount;
                    cmd.Parameters["@GROSSAMOUNT"].Value = VATAmount + NetAmount;
                    cmd.Parameters["@BALANCE"].Value = VATAmount + NetAmount;
                    if (Narration.Length > 2048)
                        cmd.Parameters["@NARRATION"].Value = Narration.Substring(0, 2048);
                    else
                        cmd.Parameters["@NARRATION"].Value = Narration;
                    cmd.Parameters["@PROFORMABILL"].Value = ProformaBill;
                    cmd.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                    cmd.Parameters["@CurrentStatus"].Value = CurrentStatus;
                    cmd.Parameters["@DraftedByID"].Value = DraftedByID;
                    if (DraftDate.Year == 1)
                        cmd.Parameters["@DraftDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@DraftDate"].Value = DraftDate;
                    cmd.Parameters["@ReviewedByID"].Value = ReviewedByID;
                    if (ReviewDate.Year == 1)
                        cmd.Parameters["@ReviewDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@ReviewDate"].Value = ReviewDate;
                    cmd.Parameters["@ApprovedByID"].Value = ApprovedByID;
                    if (ApproveDate.Year == 1)
                        cmd.Parameters["@ApproveDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@ApproveDate"].Value = ApproveDate;
                    cmd.Parameters["@SignOffByID"].Value = SignOffByID;
                    if (SignOffDate.Year == 1)
                        cmd.Parameters["@SignOffDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@SignOffDate"].Value = SignOffDate;
                    cmd.Parameters["@PartnerID"].Value = PartnerID;
                    cmd.Parameters["@ManagerID"].Value = ManagerID;
                    cmd.Parameters["@LeadStaffID"].Value = LeadStaffID;
                    // FIXEDBILL and TEMPLATEID carry real values only on the master row. They are
                    // blank and 0 on the VAT and Analysis rows.
                    cmd.Parameters["@FIXEDBILL"].Value = "";
                    cmd.Parameters["@TEMPLATEID"].Value = 0;
                    cmd.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                    // Convert.ToDateTime(null) yields DateTime.MinValue, so VATDATE is set only
                    // when dtVATDate has been given a value. Otherwise it keeps the NULL assigned
                    // earlier.
                    if (dtVATDate != Convert.ToDateTime(null))
                    {
                        cmd.Parameters["@VATDATE"].Value = dtVATDate;
                    }
                    // Writes the VAT row with the same command and transaction as the master row.
                    cmd.ExecuteNonQuery();
                    // The Analysis row reuses the same parameters and reassigns each one. The only
                    // exception is VATDATE, which is set again by the same test further down.
                    cmd.Parameters["@TRANID"].Value = TranID;
                    cmd.Parameters["@CLIENTID"].Value = ClientID;
                    cmd.Parameters["@JOBID"].Value = JobID;
                    cmd.Parameters["@DocNO"].Value = DocNo;
                    cmd.Parameters["@REFNO"].Value = REFNO;
                    cmd.Parameters["@TRANDATE"].Value = TranDate;
                    cmd.Parameters["@PERIODNO"].Value = PeriodNo;
                    cmd.Parameters["@TRANTYPE"].Value = "Sales Invoice";
                    cmd.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                    cmd.Parameters["@NOMINALID"].Value = DefAnalysisID;
                    cmd.Parameters["@ANALYSISID"].Value = SalesControlID;
                    cmd.Parameters["@COSTCENTREID"].Value = CostCentreID;
                    cmd.Parameters["@DEBIT"].Value = 0;
                    // The Analysis row credits the net amount. Together with the VAT credit it
                    // matches the master debit: for example, 100 + 20 = 120.
                    cmd.Parameters["@CREDIT"].Value = NetAmount;
                    cmd.Parameters["@VATAMOUNT"].Value = VATAmount;
                    cmd.Parameters["@VATID"].Value = VATID;
                    cmd.Parameters["@VATCODE"].Value = VATCode;
                    cmd.Parameters["@VATRATE"].Value = VATRate;
                    cmd.Parameters["@NETAMOUNT"].Value = NetAmount;
                    cmd.Parameters["@GROSSAMOUNT"].Value = NetAmount + VATAmount;
                    cmd.Parameters["@BALANCE"].Value = NetAmount + VATAmount;
                    // The Analysis row uses SplitNarration rather than Narration, with the same
                    // 2048-character cut, so SplitNarration must not be null either.
                    if (SplitNarration.Length > 2048)
                        cmd.Parameters["@NARRATION"].Value = SplitNarration.Substring(0, 2048);
                    else
                        cmd.Parameters["@NARRATION"].Value = SplitNarration;
                    cmd.Parameters["@PROFORMABILL"].Value = ProformaBill;
                    cmd.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                    cmd.Parameters["@CurrentStatus"].Value = CurrentStatus;
                    cmd.Parameters["@DraftedByID"].Value = DraftedByID;
                    if (DraftDate.Year == 1)
                        cmd.Parameters["@DraftDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@DraftDate"].Value = DraftDate;
                    cmd.Parameters["@ReviewedByID"].Value = ReviewedByID;
                    if (ReviewDate.Year == 1)
                        cmd.Parameters["@ReviewDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@ReviewDate"].Value = ReviewDate;
                    cmd.Parameters["@ApprovedByID"].Value = ApprovedByID;
                    if (ApproveDate.Year == 1)
                        cmd.Parameters["@ApproveDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@ApproveDate"].Value = ApproveDate;
                    cmd.Parameters["@SignOffByID"].Value = SignOffByID;
                    if (SignOffDate.Year == 1)
                        cmd.Parameters["@SignOffDate"].Value = System.DBNull.Value;
                    else
                        cmd.Parameters["@SignOffDate"].Value = SignOffDate;
                    cmd.Parameters["@PartnerID"].Value = PartnerID;
                    cmd.Parameters["@ManagerID"].Value = ManagerID;
                    cmd.Parameters["@LeadStaffID"].Value = LeadStaffID;
                    cmd.Parameters["@FIXEDBILL"].Value = "";
                    cmd.Parameters["@TEMPLATEID"].Value = 0;
                    cmd.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                    if (dtVATDate != Convert.ToDateTime(null))
                    {
                        cmd.Parameters["@VATDATE"].Value = dtVATDate;
                    }
                    cmd.ExecuteNonQuery();
                }
                // Only an Add creates a new master row, so only then is its identity read back
                // into ID. In Edit mode ID is left as it was.
                if (Mode == "Add")
                {
                    int intMaxID = 0;
                    // MAX(ID) returns the highest identity among master control rows with this
                    // bill's TRANID, CLIENTID and DocNO. Within this transaction that is normally
                    // the row just inserted.
                    strSQL = "SELECT MAX(ID) AS MAXID FROM JOURNAL WHERE ";
                    strSQL += "TRANTYPE = 'Sales Invoice' AND TRANSUBTYPE='Master Control'";
                    strSQL += " AND TRANID = @TRANID AND CLIENTID = @CLIENTID AND DocNO = @DocNO";
                    // The same command is reused for the query. The insert parameters stay
                    // attached, and @TRANID, @CLIENTID and @DocNO narrow the match to this bill.
                    cmd.CommandText = strSQL;
                    SqlDataReader dr = null;
                    dr = cmd.ExecuteReader();
                    // The aggregate query returns one row, so the loop runs once, and int.Parse
                    // turns the value into an int through its text form.
                    while (dr.Read())
                        intMaxID = int.Parse(dr["MAXID"].ToString());
                    ID = intMaxID;
                    // The reader must be closed before another command can run on this connection,
                    // so it is closed before the method returns.
                    dr.Close();
                }
                // Disposing here and setting cmd to null means a later statement cannot reuse the
                // finished command by mistake.
                cmd.Dispose();
                cmd = null;
                return true;
            }
            catch (SqlException ex)
            {
                // ex.ToString() stores the full exception text, stack trace included, for the
                // caller to read.
                ErrorMsg = ex.ToString();
                // Rolling back ends the caller's transaction, so every statement run on SQLTran so
                // far, including rows written earlier in this call, is undone. The caller must not
                // try to commit after a false result.
                SQLTran.Rollback();
                // The command is still disposed on failure. Exceptions other than SqlException are
                // not caught here and pass to the caller without a rollback.
                cmd.Dispose();
                return false;
            }
        }
	}
}

/*
 * Reads and changes the sales credit note side of the ledger: job WIP balances, the grid of
 * master-control journals, and the approval status of a credit note. ReverseJobWIPBalance(bool)
 * reads the WIP lines of the journal in intID, turns each job's total into a signed amount and
 * passes it to the per-job overload. That overload and UpdateJobWIPBalance run their updates on
 * the shared Connection under SQLTran, so they join whatever transaction the caller has open.
 * FetchGridData opens and closes Connection itself, while ApproveBill opens its own connection
 * from ConnStr and commits on its own.
 */
#region Import_Directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
#endregion

namespace VelroZo
{
    public partial class BillCreditNotePosting
    {
        #region Public_Methods
        /// <summary>
        /// Reverse picks the sign of the change: true applies the negated per-job amounts, false
        /// applies them as read. Does nothing unless intID holds a positive journal ID.
        /// </summary>
        public void ReverseJobWIPBalance(bool Reverse)
        {
            if (intID <= 0)
                return;

            SqlCommand cmdTest = null;
            SqlDataReader reader = null;

            try
            {
                // Fetch the Job and the Amount Allocated lines from WIP (EXCLUDING "ACCR DISB")...
                string strSQL = "Select JOBID,TRANSUBTYPE, SUM(NETAMOUNT) AS TOTALLOC From WIP Where TranType='Sales Credit Note' And ";
                strSQL += "TranSubType IN('WIP Billed','Accrued WIP') And JournalID = @JournalID GROUP BY JOBID,TRANSUBTYPE";

                // Setting Transaction to SQLTran makes the query see rows the caller wrote earlier
                // in the same transaction.
                cmdTest = new SqlCommand(strSQL, this.Connection);
                cmdTest.Transaction = SQLTran;
                cmdTest.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmdTest.Parameters["@JournalID"].Value = intID;

                reader = cmdTest.ExecuteReader();
                // The rows are buffered here so the reader can be closed before the balance
                // updates run. An open reader blocks other commands on the same connection.
                DataTable dt = new DataTable();
                dt.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("NETAMOUNT", System.Type.GetType("System.Decimal"));
                // Declared outside the loop. The query only returns the two subtypes tested below,
                // so every row sets the value before it is stored.
                double dblamount = 0;

                while (reader.Read())
                {
                    Int32 iJobID = Int32.Parse(reader["JOBID"].ToString());

                    // Both branches negate the total: -150 becomes 150 and 200 becomes -200.
                    // Billed WIP is stored with the opposite sign to its journal total.
                    if (reader["TRANSUBTYPE"].ToString().Trim() == "WIP Billed")
                    {
                        if (Convert.ToDouble(reader["TOTALLOC"].ToString()) < 0)
                            dblamount = Math.Abs(Convert.ToDouble(reader["TOTALLOC"].ToString()));
                        else
                            dblamount = (-1 * Convert.ToDouble(reader["TOTALLOC"].ToString()));
                    }
                    // Accrued WIP keeps the sign of its journal total.
                    if (reader["TRANSUBTYPE"].ToString().Trim() == "Accrued WIP")
                            dblamount = Convert.ToDouble(reader["TOTALLOC"].ToString());

                    // The double is stored in a Decimal column, then read back through ToString
                    // and double.Parse below.
                    dt.Rows.Add(new object[] { iJobID, dblamount});
                }

                reader.Close();
                cmdTest.Dispose();

                foreach (DataRow jrow in dt.Rows)
                {
                    // Example: a job with a WIP Billed total of 200 is stored as -200.
                    // Reverse=true passes 200, and Reverse=false passes -200.
                    if (Reverse)
                        ReverseJobWIPBalance(Int32.Parse(jrow["JOBID"].ToString()), (-1 * double.Parse(jrow["NETAMOUNT"].ToString())));
                    else
                        ReverseJobWIPBalance(Int32.Parse(jrow["JOBID"].ToString()), double.Parse(jrow["NETAMOUNT"].ToString()));
                }

                dt.Dispose();
            }
            catch
            {
                // Closes the reader and disposes the command before rethrowing, so the connection
                // is not left busy for the caller's rollback.
                if (reader != null)
                    reader.Close();
                if (cmdTest != null)
                    cmdTest.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Applies the negated amount to the job's WIP balance, so 50 is sent as -50. A zero amount
        /// skips the update and creates no command.
        /// </summary>
        public void UpdateJobWIPBalance(Int32 JID, double dblAmount)
        {
            if (dblAmount != 0)
            {
                SqlCommand cmdChangeStatus = new SqlCommand("", this.Connection);
                cmdChangeStatus.Transaction = SQLTran;
                Functions.UpdateJobWIPBalance(cmdChangeStatus, JID, (-1 * dblAmount));
            }
        }

        /// <summary>
        /// Passes the amount to the client WIP update unchanged. A zero amount is skipped, and the
        /// update runs under SQLTran.
        /// </summary>
        public void ReverseClientWIPBalance(int intclient, double dblAmount)
        {
            if (dblAmount != 0)
            {
                SqlCommand cmdChangeStatus = new SqlCommand("", this.Connection);
                cmdChangeStatus.Transaction = SQLTran;
                Functions.UpdateClientWIPBalance(cmdChangeStatus, intclient, dblAmount);
            }
        }
        /// <summary>
        /// Per-job counterpart called by the bool overload. Unlike UpdateJobWIPBalance, it does not
        /// negate the amount.
        /// </summary>
        public void ReverseJobWIPBalance(Int32 JID, double dblAmount)
        {
            if (dblAmount != 0)
            {
                SqlCommand cmdChangeStatus = new SqlCommand("", this.Connection);
                cmdChangeStatus.Transaction = SQLTran;
                Functions.UpdateJobWIPBalance(cmdChangeStatus, JID, dblAmount);
            }
        }

        /// <summary>
        /// Stores the journal ID in intID before the control update. ReverseJobWIPBalance(bool)
        /// reads the same field, so later calls also act on this journal.
        /// </summary>
        public void UpdateBillControl(Int32 mID)
        {
            intID = mID;
            UpdateAllocatedAmtInControl();
        }

        public string InvoiceType
        {
            get { return strInvType; }
            set { strInvType = value; }
        }

        public string InvoiceSubType
        {
            get { return strInvSubType; }
            set { strInvSubType = value; }
        }

        public string BillType
        {
            get { return strBillType; }
            set { strBillType = value; }
        }

        /// <summary>
        /// Returns master-control journals for the grid, or null after a SqlException with its text
        /// in ErrorMsg. boolStandAlone switches from the caller's transaction types and year filter
        /// to the fixed filter for credit notes that are not fully allocated.
        /// </summary>
        public DataTable FetchGridData(string strTranType, bool boolStandAlone, string TransactionYear)
        {
            string sqlStmt;
            DataTable dt = null;
            SqlCommand cmd = new SqlCommand();
            SqlDataAdapter da = new SqlDataAdapter();
            string[] tranTypes = null;

            // The wait cursor is reset before each return below.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            sqlStmt = "Select J.ID, J.TranID,J.DocNO,J.RefNO,J.TranDate,J.PeriodNo,PeriodDesc=CASE WHEN  J.YearFlag='L' THEN 'Previous Year' ELSE PD.PeriodDesc END,J.TranType,";
            sqlStmt += "J.Purpose, J.ClientID,J.JobID,J.NominalID,J.AnalysisID,NA.Description as Analysis,";
            sqlStmt += "J.NetAmount,J.VATAmount,J.GrossAmount, J.VATCode,J.VATRate,J.Narration,";
            sqlStmt += "J.ProformaBill,J.IgnoreWIP,CL.NameID, NM.Name as ClientName, JB.Name As JobName,";
            sqlStmt += "J.AllocAmount, J.Purpose, CL.Code as ClientCode, JB.Code as JobCode, J.YearFlag,J.ReviewedByID,J.ApprovedByID,J.SignOffByID,";

            sqlStmt += "S.Name as CreatedBy, J.CreatedOn, S1.Name as LastChangedBy, J.LastChangedOn,S2.Name as Partner,";
            sqlStmt += "CurrentStatus=CASE WHEN  J.CurrentStatus is null or J.CurrentStatus='' THEN 'Signed Off' ELSE J.CurrentStatus END,S3.Code as DraftStaff, ";
            sqlStmt += "J.DraftDate,S4.Code as ReviewStaff,J.ReviewDate,S5.Code as ApproveStaff,J.ApproveDate,S6.Code as SignOffStaff,J.SignOffDate,J.PartnerID,J.ManagerID,J.LeadStaffID,J.OriginalDate,  ";

            // With draft billing "No", every row is coloured Approved. With "Yes", a row is
            // Approved only when its status is Signed Off or empty, and Draft otherwise.
            if (strDraftBilling == "No")
                sqlStmt += "ColorCode='Approved' ";

            if (strDraftBilling == "Yes")
                sqlStmt += "ColorCode=CASE WHEN J.CurrentStatus='Signed Off' or J.CurrentStatus is null or J.CurrentStatus='' THEN 'Approved' ELSE 'Draft' END ";

            sqlStmt += "From Journal J ";

            sqlStmt += "Inner Join Client CL ON J.ClientID = CL.ID ";
            sqlStmt += "Inner Join Name NM ON (NM.ID = CL.NameID) ";
            sqlStmt += "Left Outer Join PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
            sqlStmt += "Left Outer Join NominalAnalysis NA ON (NA.ID = J.AnalysisID) ";			
            sqlStmt += "Left Outer Join Job JB ON J.JobID = JB.ID ";

            sqlStmt += "Left Outer Join Staff S ON S.ID = J.CreatedBy ";
            sqlStmt += "Left Outer Join Staff S1 ON S1.ID = J.LastChangedBy ";
            sqlStmt += "Left Outer Join Staff S2 ON S2.ID = CL.PartnerID ";
            sqlStmt += "Left  Join Staff S3 ON S3.ID = J.DraftedByID ";
            sqlStmt += "Left  Join Staff S4 ON S4.ID = J.ReviewedByID ";
            sqlStmt += "Left  Join Staff S5 ON S5.ID = J.ApprovedByID ";
            sqlStmt += "Left  Join Staff S6 ON S6.ID = J.SignOffByID ";

            // Keeps the listed types only where the allocated amount still differs from the net
            // amount. A credit note fully allocated against its net amount drops out.
            if (boolStandAlone) //All Pending Credit Notes - (WO or LDUF or incomplete unpostedCN or incomplete posted CN)
            {
                sqlStmt += "Where (J.TranType IN ('Sales Credit Note', 'Receipt') or (J.TranType='Fees Journal' ";
                sqlStmt += "AND J.PURPOSE IN('Write-Off Bad Debts', 'Rounding Credit'))) ";
                sqlStmt += "AND J.NetAmount<>J.AllocAmount AND ";
            }
            else
            {
                // strTranType is a quoted list joined by "','". For example, "Sales Credit
                // Note','Receipt" splits into two values bound as @TranType0 and @TranType1,
                // giving IN (@TranType0,@TranType1). A null input is treated as an empty string.
                tranTypes = (strTranType ?? "").Split(new string[] { "','" }, StringSplitOptions.None);
                List<string> paramNames = new List<string>();
                for (int k = 0; k < tranTypes.Length; k++)
                    paramNames.Add("@TranType" + k);
                sqlStmt += "Where J.TranType IN (" + string.Join(",", paramNames.ToArray()) + ") AND ";
            }

            // Both branches end with "AND ", which this condition completes.
            sqlStmt += "J.TranSubTYpe = 'Master Control' ";

            if (!boolStandAlone)
            {
                // Any other TransactionYear value adds no year filter, so both years are returned.
                if (TransactionYear == "Current Year Transactions")
                    sqlStmt += "AND J.YearFlag = 'C' ";
                else if (TransactionYear == "Previous Year Transactions")
                    sqlStmt += "AND J.YearFlag = 'L' ";
            }

            try
            {
                dt = new DataTable();
                cmd.Connection = this.Connection;
                cmd.CommandText = sqlStmt;
                // Opens the connection only when it is closed, but it is closed below on both the
                // success path and the SqlException path.
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                // Predefines the column types so the grid gets typed columns. Fill maps query
                // columns to these by name.
                dt.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("TRANID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("DOCNO", System.Type.GetType("System.String"));
                dt.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dt.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                dt.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
                dt.Columns.Add("TranType", System.Type.GetType("System.String"));
                dt.Columns.Add("Purpose", System.Type.GetType("System.String"));
                dt.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                dt.Columns.Add("ClientName", System.Type.GetType("System.String"));
                dt.Columns.Add("JobID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("JobCode", System.Type.GetType("System.String"));
                dt.Columns.Add("JobName", System.Type.GetType("System.String"));
                dt.Columns.Add("NominalID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("AnalysisID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("Analysis", System.Type.GetType("System.String"));
                dt.Columns.Add("VATCode", System.Type.GetType("System.String"));
                dt.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                dt.Columns.Add("Narration", System.Type.GetType("System.String"));
                dt.Columns.Add("ProformaBill", System.Type.GetType("System.String"));
                dt.Columns.Add("IgnoreWIP", System.Type.GetType("System.String"));
                dt.Columns.Add("YearFlag", System.Type.GetType("System.String"));
                dt.Columns.Add("Partner", System.Type.GetType("System.String"));
                dt.Columns.Add("ReviewedByID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("ApprovedByID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("SignOffByID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("CurrentStatus", System.Type.GetType("System.String"));
                dt.Columns.Add("DraftedBy", System.Type.GetType("System.String"));
                dt.Columns.Add("DraftDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("ReviewedBy", System.Type.GetType("System.String"));
                dt.Columns.Add("ReviewDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("ApprovedBy", System.Type.GetType("System.String"));
                dt.Columns.Add("ApproveDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("SignedOffBy", System.Type.GetType("System.String"));
                dt.Columns.Add("SignOffDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("PartnerID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("ManagerID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("LeadStaffID", System.Type.GetType("System.Int32"));
                dt.Columns.Add("ColorCode", System.Type.GetType("System.String"));
                dt.Columns.Add("OriginalDate", System.Type.GetType("System.DateTime"));

                // Only the non-standalone branch set tranTypes, so standalone queries bind no
                // parameters.
                da.SelectCommand = new SqlCommand(sqlStmt, this.Connection);
                if (tranTypes != null)
                {
                    for (int k = 0; k < tranTypes.Length; k++)
                        da.SelectCommand.Parameters.AddWithValue("@TranType" + k, tranTypes[k]);
                }
                da.Fill(dt);

                // An AnalysisID of 0 marks a journal whose analysis is spread over several lines,
                // and the grid shows that label instead of a name.
                foreach (DataRow dr in dt.Select("AnalysisID=0"))
                    dr["Analysis"] = "Split Analysis";

                da.Dispose();
                cmd.Dispose();
                this.Connection.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                return (dt);
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();
                da.Dispose();
                cmd.Dispose();
                this.Connection.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return (null);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Records one approval step for the credit note in TranID and returns true after commit,
        /// or false after any failure. The journal and WIP updates run in one transaction, so
        /// neither is saved without the other.
        /// </summary>
        public bool ApproveBill(Int32 intStaffID, string strApprovalLevel, bool boolUpdateCrNoteNo)
        {
            // Uses a fresh connection rather than Connection and SQLTran, so this commit does not
            // depend on any transaction the caller holds.
            using (SqlConnection cn = new SqlConnection(ConnStr))
            {
                cn.Open();

                SqlCommand cmdSQL = cn.CreateCommand();
                SqlTransaction SqlTran = cn.BeginTransaction("DITransaction");
                cmdSQL.Connection = cn;
                cmdSQL.Transaction = SqlTran;

                try
                {
                    // DocNo is written only at SignOff with boolUpdateCrNoteNo. This gives the
                    // credit note its number at the final step.
                    if (strApprovalLevel == "SignOff" && boolUpdateCrNoteNo)
                        cmdSQL.CommandText = "UPDATE JOURNAL SET DocNo=@DocNo,CurrentStatus=@CurrentStatus,LastChangedBy=@LASTCHANGEDBY,LastChangedOn=@LASTCHANGEDON,";
                    else
                        cmdSQL.CommandText = "UPDATE JOURNAL SET CurrentStatus=@CurrentStatus,LastChangedBy=@LASTCHANGEDBY,LastChangedOn=@LASTCHANGEDON,";
                    
                    // The trailing comma of the SET list needs one of Review, Approve or SignOff to
                    // supply the rest of the SET list.
                    if (strApprovalLevel == "Review")
                        cmdSQL.CommandText += "ReviewedByID=@ReviewedByID,ReviewDate=@ReviewDate ";

                    if (strApprovalLevel == "Approve")
                        cmdSQL.CommandText += "ApprovedByID=@ApprovedByID,ApproveDate=@ApproveDate ";

                    if (strApprovalLevel == "SignOff")
                        cmdSQL.CommandText += "SignOffByID=@SignOffByID,SignOffDate=@SignOffDate ";

                    // Matches every Journal row of the credit note's TranID, not only the
                    // master-control line, so all lines share the status.
                    cmdSQL.CommandText += "WHERE TRANID = @TRANID AND ";
                    cmdSQL.CommandText += "TRANTYPE='Sales Credit Note' ";

                    // The command is new and has no parameters yet. Each parameter is added only
                    // when its placeholder is in the statement text built above.
                    cmdSQL.Parameters.Clear();
                    cmdSQL.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                    cmdSQL.Parameters.Add(new SqlParameter("@CurrentStatus", SqlDbType.VarChar));

                    if (strApprovalLevel == "Review")
                    {
                        cmdSQL.Parameters.Add(new SqlParameter("@ReviewedByID", SqlDbType.Int));
                        cmdSQL.Parameters.Add(new SqlParameter("@ReviewDate", SqlDbType.DateTime));
                    }

                    if (strApprovalLevel == "Approve")
                    {
                        cmdSQL.Parameters.Add(new SqlParameter("@ApprovedByID", SqlDbType.Int));
                        cmdSQL.Parameters.Add(new SqlParameter("@ApproveDate", SqlDbType.DateTime));
                    }

                    if (strApprovalLevel == "SignOff")
                    {
                        cmdSQL.Parameters.Add(new SqlParameter("@SignOffByID", SqlDbType.Int));
                        cmdSQL.Parameters.Add(new SqlParameter("@SignOffDate", SqlDbType.DateTime));
                        if (boolUpdateCrNoteNo)
                            cmdSQL.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                    }

                    cmdSQL.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                    cmdSQL.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                    // Example for "Approve": CurrentStatus becomes "Approved", ApprovedByID is the
                    // staff ID, and ApproveDate is today's date at midnight.
                    cmdSQL.Parameters["@TRANID"].Value = TranID;

                    if (strApprovalLevel == "Review")
                        cmdSQL.Parameters["@CurrentStatus"].Value = "Reviewed";

                    if (strApprovalLevel == "Approve")
                        cmdSQL.Parameters["@CurrentStatus"].Value = "Approved";

                    if (strApprovalLevel == "SignOff")
                        cmdSQL.Parameters["@CurrentStatus"].Value = "Signed Off";

                    if (strApprovalLevel == "Review")
                    {
                        cmdSQL.Parameters["@ReviewedByID"].Value = intStaffID;
                        cmdSQL.Parameters["@ReviewDate"].Value = System.DateTime.Today;
                    }
                    if (strApprovalLevel == "Approve")
                    {
                        cmdSQL.Parameters["@ApprovedByID"].Value = intStaffID;
                        cmdSQL.Parameters["@ApproveDate"].Value = System.DateTime.Today;
                    }
                    if (strApprovalLevel == "SignOff")
                    {
                        cmdSQL.Parameters["@SignOffByID"].Value = intStaffID;
                        cmdSQL.Parameters["@SignOffDate"].Value = System.DateTime.Today;
                        if (boolUpdateCrNoteNo)
                            cmdSQL.Parameters["@DocNo"].Value = DocNo;
                    }

                    cmdSQL.Parameters["@LASTCHANGEDBY"].Value = UserID;
                    // LastChangedOn takes the full time from Now, while the approval dates above
                    // use Today and carry no time.
                    cmdSQL.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                    cmdSQL.ExecuteNonQuery();

                    // Clearing is required because the second statement reuses this command with a
                    // different set of parameters.
                    cmdSQL.Parameters.Clear();
                    if (strApprovalLevel == "SignOff" && boolUpdateCrNoteNo)
                        cmdSQL.CommandText = "Update WIP set DocNo=@DocNo,SignedOff=@SignedOff from Journal J where WIP.Journalid=J.ID and WIP.Trantype='Sales Credit Note' and  J.Tranid=@TranID";
                    else
                        cmdSQL.CommandText = "Update WIP set SignedOff=@SignedOff from Journal J where WIP.Journalid=J.ID and WIP.Trantype='Sales Credit Note' and  J.Tranid=@TranID";
                    
                    if (strApprovalLevel == "SignOff" && boolUpdateCrNoteNo)
                        cmdSQL.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));

                    cmdSQL.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                    cmdSQL.Parameters["@TRANID"].Value = TranID;
                    cmdSQL.Parameters.Add(new SqlParameter("@SignedOff", SqlDbType.VarChar));
                    // Only SignOff marks the WIP lines "Yes". Review and Approve set "No", which
                    // resets any earlier value.
                    if (strApprovalLevel == "SignOff")
                    {
                        cmdSQL.Parameters["@SignedOff"].Value = "Yes";
                        if (boolUpdateCrNoteNo)
                            cmdSQL.Parameters["@DocNo"].Value = DocNo;
                    }
                    else
                        cmdSQL.Parameters["@SignedOff"].Value = "No";

                    cmdSQL.ExecuteNonQuery();

                    cmdSQL.Parameters.Clear();

                    // Commit comes after both updates, so a failure in either one leaves nothing
                    // saved.
                    SqlTran.Commit();

                    return true;
                }
                catch  
                {
                    // Rollback can itself throw, for example if the connection has dropped. The
                    // inner catch still returns false, and the using block then disposes the
                    // connection.
                    try
                    {
                        SqlTran.Rollback();
                        return false; 
                    }
                    catch
                    {
                        return false; 
                    }
                }
            }
        }
        #endregion
    }
}

/*
 * Loads bill journal rows for a grid and recomputes the currency-converted amounts of one sales
 * invoice. FetchDraftGridData builds a SELECT over Journal rows of sub-type Master Control, joined
 * to client, job, period, staff and cost-centre tables. The query is narrowed by a type list, an
 * outstanding-WIP mode, a year flag and a workflow-status choice, and the method returns a typed
 * DataTable, or null on a SQL error. PrevRecalculateConvertedAmount works from instance state
 * (Connection, SQLTran, intTranID, ID and dblCurrencyFactor). It converts each Sales Invoice line,
 * moves rounding differences onto one Analysis line and one Control line, then converts the bill's
 * WIP rows. Both methods report SQL failures only through ErrorMsg.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
namespace VelroZo
{
    public partial class BillPosting
    {
        /// Fetching Bill using Control and Transaction filters
        public DataTable FetchDraftGridData(string strTranType,
            string strSelectMode,
            string TransactionYear,
            string strDraftFilterData, int intStaffID)
        {
            // Builds the whole SQL text first, then creates the result table, fills it and
            // relabels the rows whose analysis or cost-centre id is 0; the type names are the only
            // values sent as parameters.
            string m_strsqlString;
            Boolean m_blnOutStandingTran;
            // Only the exact text "Outstanding" turns on outstanding mode; any other value, null
            // included, gives the plain listing.
            if (strSelectMode == "Outstanding")
                m_blnOutStandingTran = true;
            else
                m_blnOutStandingTran = false;
            // The adapter gets its SelectCommand only inside the try block, after the query text
            // is complete.
            SqlDataAdapter m_daGridData = new SqlDataAdapter();
            DataTable m_dtGridData = null;
            // Shows the wait cursor for the query; both return paths put the default cursor back.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            m_strsqlString = "Select ";
            // DISTINCT is needed only in outstanding mode, where the WIP inner join can match
            // several WIP rows per journal row and would repeat it.
            if (m_blnOutStandingTran)
                m_strsqlString += " distinct ";
            // PeriodDesc shows 'Previous Year' for rows flagged 'L' instead of the joined period
            // text.
            m_strsqlString += "J.ID, J.TranID,J.DocNO,J.RefNO,J.TranDate,J.PeriodNo,PeriodDesc=CASE WHEN  J.YearFlag='L' THEN 'Previous Year' ELSE PD.PeriodDesc END,";
            m_strsqlString += "J.TranType,J.ProformaBill,J.IgnoreWIP,J.ClientID,J.JobID,";
            m_strsqlString += "J.NominalID,J.AnalysisID,NA.Description As Analysis,J.NetAmount,";
            m_strsqlString += "J.VATAmount,J.GrossAmount, J.VATCode,J.VATRate,J.Narration,";
            m_strsqlString += "J.ProformaBill, J.YearFlag,J.Status,J.ReviewedByID,J.ApprovedByID,J.SignOffByID, NM.Name ClientName,JB.Name As JobName,";
            m_strsqlString += "CL.Code as ClientCode, JB.Code as JobCode, S.Name as CreatedBy, ";
            m_strsqlString += "J.CreatedOn, S1.Name as LastChangedBy, J.LastChangedOn, C.Description As CostCentreCode, J.CostCentreID,";
            // A null or empty CurrentStatus is shown as 'Signed Off', so the grid never shows a
            // blank status.
            m_strsqlString += "CurrentStatus=CASE WHEN  J.CurrentStatus is null or J.CurrentStatus='' THEN 'Signed Off' ELSE J.CurrentStatus END,S3.Code as DraftStaff, ";
            m_strsqlString += "J.DraftDate,S4.Code as ReviewStaff,J.ReviewDate,S5.Code as ApproveStaff,J.ApproveDate,S6.Code as SignOffStaff,J.SignOffDate,J.OriginalDate ";
            m_strsqlString += "From Journal J ";
            m_strsqlString += "Inner Join Client CL ON J.ClientID = CL.ID ";
            m_strsqlString += "Inner Join Name NM ON NM.ID = CL.NameID ";
            // In outstanding mode, journal rows with no WIP row are dropped by this inner join;
            // the WIP conditions come later in the WHERE clause.
            if (m_blnOutStandingTran)
                m_strsqlString += "Inner Join WIP W ON J.ID = W.JournalID ";
            m_strsqlString += "Left Outer Join Job JB ON J.JobID = JB.ID ";
            m_strsqlString += "Left Outer Join NominalAnalysis NA ON (NA.ID = J.AnalysisID) ";
            m_strsqlString += "Left Outer Join PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
            m_strsqlString += "Left Outer Join Staff S ON S.ID = J.CreatedBy ";
            m_strsqlString += "Left Outer Join Staff S1 ON S1.ID = J.LastChangedBy ";
            m_strsqlString += "Left  Join Staff S3 ON S3.ID = J.DraftedByID ";
            m_strsqlString += "Left  Join Staff S4 ON S4.ID = J.ReviewedByID ";
            m_strsqlString += "Left  Join Staff S5 ON S5.ID = J.ApprovedByID ";
            m_strsqlString += "Left  Join Staff S6 ON S6.ID = J.SignOffByID ";
            m_strsqlString += "Left Outer Join CostCentre C ON C.ID = J.CostCentreID ";
            // The caller passes types joined by the three-character separator quote-comma-quote,
            // e.g. "Sales Invoice','Credit Note", which splits into two names. Null becomes "",
            // giving one empty name and so one placeholder.
            string[] m_strTranTypes = (strTranType ?? "").Split(new string[] { "','" }, StringSplitOptions.None);
            m_strsqlString += "Where J.TranType IN (";
            // Writes one placeholder per name, e.g. two names give "IN (@TranType0,@TranType1)";
            // the values are bound with the same indexes after the command is created.
            for (int k = 0; k < m_strTranTypes.Length; k++)
                m_strsqlString += (k > 0 ? "," : "") + "@TranType" + k;
            m_strsqlString += ") AND ";
            m_strsqlString += "J.TranSubTYpe = 'Master Control' ";
            // Keeps only bill WIP of sub-type Accrued WIP whose net amount is not fully allocated
            // (NetAmount differs from AllocAmount).
            if (m_blnOutStandingTran)
                m_strsqlString += "and W.TranType='Bill' and W.TranSubType='Accrued WIP' and W.NetAmount<>W.AllocAmount ";
            // Only these two exact strings add a YearFlag condition; any other text lists both
            // years.
            if (TransactionYear == "Current Year Transactions")
                m_strsqlString += "AND J.YearFlag = 'C' ";
            else if (TransactionYear == "Last Year Transactions")
                m_strsqlString += "AND J.YearFlag = 'L' ";
            // Each "My ..." choice keeps rows where the staff id is partner, manager or lead staff
            // and the status matches; each "All ..." choice checks the status only. At most one of
            // these six strings can match, and other values add nothing.
            if (strDraftFilterData == "My Draft Bills")
                m_strsqlString += "AND ((J.PartnerID=" + intStaffID + " OR J.ManagerID=" + intStaffID + " OR J.LeadStaffID=" + intStaffID + ") AND J.CurrentStatus ='Drafted')";
            if (strDraftFilterData == "My Reviewed Bills")
                m_strsqlString += "AND ((J.PartnerID=" + intStaffID + " OR J.ManagerID=" + intStaffID + " OR J.LeadStaffID=" + intStaffID + ") AND J.CurrentStatus ='Reviewed')";
            if (strDraftFilterData == "My Approved Bills")
                m_strsqlString += "AND ((J.PartnerID=" + intStaffID + " OR J.ManagerID=" + intStaffID + " OR J.LeadStaffID=" + intStaffID + ") AND J.CurrentStatus ='Approved')";
            if (strDraftFilterData == "All Draft Bills")
            {
                m_strsqlString += "AND (J.CurrentStatus ='Drafted')";
            }
            if (strDraftFilterData == "All Reviewed Bills")
            {
                m_strsqlString += "AND (J.CurrentStatus ='Reviewed')";
            }
            if (strDraftFilterData == "All Approved Bills")
            {
                m_strsqlString += "AND (J.CurrentStatus ='Approved')";
            }
            try
            {
                // The table is created with typed columns before Fill, so the filled values take
                // these types, e.g. money as Double and the ids as Int32.
                m_dtGridData = new DataTable();
                m_dtGridData.Columns.Add("ID", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("TRANID", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("DOCNO", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("RefNo", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                m_dtGridData.Columns.Add("PeriodNo", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("PeriodDesc", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("BillType", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("TranType", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("ClientID", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("ClientCode", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("ClientName", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("JobId", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("JobCode", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("JobName", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("NominalID", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("AnalysisID", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("NetAmount", Type.GetType("System.Double"));
                m_dtGridData.Columns.Add("VATAmount", Type.GetType("System.Double"));
                m_dtGridData.Columns.Add("GrossAmount", Type.GetType("System.Double"));
                m_dtGridData.Columns.Add("Analysis", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("VATCode", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("VATRate", Type.GetType("System.Double"));
                m_dtGridData.Columns.Add("Narration", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("ProformaBill", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("YearFlag", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("CostCentreCode", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("CostCentreID", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("ReviewedByID", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("ApprovedByID", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("SignOffByID", Type.GetType("System.Int32"));
                m_dtGridData.Columns.Add("Status", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("CurrentStatus", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("DraftStaff", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("DraftDate", Type.GetType("System.DateTime"));
                m_dtGridData.Columns.Add("ReviewStaff", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("ReviewDate", Type.GetType("System.DateTime"));
                m_dtGridData.Columns.Add("ApproveStaff", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("ApproveDate", Type.GetType("System.DateTime"));
                m_dtGridData.Columns.Add("SignOffStaff", Type.GetType("System.String"));
                m_dtGridData.Columns.Add("SignOffDate", Type.GetType("System.DateTime"));
                m_dtGridData.Columns.Add("OriginalDate", Type.GetType("System.DateTime"));

                // Runs on the shared Connection; Fill opens it if it is closed, and the explicit
                // Close calls below close it in every case.
                m_daGridData.SelectCommand = new SqlCommand(m_strsqlString, this.Connection);
                // Binds each name to the placeholder with the same index written into the IN list
                // above.
                for (int k = 0; k < m_strTranTypes.Length; k++)
                    m_daGridData.SelectCommand.Parameters.AddWithValue("@TranType" + k, m_strTranTypes[k]);
                // Allows the query up to 300 seconds before it times out.
                m_daGridData.SelectCommand.CommandTimeout = 300;
                m_daGridData.Fill(m_dtGridData);
                // An AnalysisID of 0 marks a bill spread over several analyses, so the grid shows
                // "Split Analysis"; rows with a null AnalysisID do not match this filter.
                DataRow[] dr = m_dtGridData.Select("AnalysisID=0");
                for (int i = 0; i < dr.Length; i++)
                {
                    DataRow drow = dr[i];
                    drow["Analysis"] = "Split Analysis";
                    // Accepting the edit keeps the row Unchanged, so this display label does not
                    // count as a pending change.
                    drow.AcceptChanges();
                }
                // In the same way, a CostCentreID of 0 is shown as "Multiple" in place of a single
                // cost-centre description.
                dr = m_dtGridData.Select("CostCentreID=0");
                for (int i = 0; i < dr.Length; i++)
                {
                    DataRow drow = dr[i];
                    drow["CostCentreCode"] = "Multiple";
                    drow.AcceptChanges();
                }

                // Closes the shared connection before returning, even if it was open before the
                // call.
                Connection.Close();
                m_daGridData.Dispose();
                m_daGridData = null;
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return m_dtGridData;
            }
            catch (SqlException sqle)
            {
                // Only the message text is kept; the caller sees null and must read ErrorMsg.
                // Exception types other than SqlException are not caught here.
                ErrorMsg = sqle.Message;
                Connection.Close();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return null;
            }
            finally { }
        }
        /// <summary>
        /// Recomputes converted amounts for the Sales Invoice rows of intTranID and the Bill WIP
        /// rows of ID, in this order: lines, debit/credit balance, Control against Master Control,
        /// then WIP. Connection must already be open, since the reads run ExecuteReader directly.
        /// </summary>
        public void PrevRecalculateConvertedAmount()
        {
            string m_strsqlString = "";
            double m_dblDebit = 0;
            double m_dblCredit = 0;
            double m_dblVariance = 0;
            int m_intJournalID = 0;
            SqlDataReader m_drReader = null;
            SqlCommand m_cmdMasterLine = null;
            try
            {
                // One command object is reused for every statement, so its parameters are cleared
                // or partly reused between steps.
                m_cmdMasterLine = new SqlCommand();
                m_cmdMasterLine.Connection = Connection;
                // Every read and update joins SQLTran; this method neither commits nor rolls back,
                // so that is left to the owner of the transaction.
                m_cmdMasterLine.Transaction = SQLTran;
                //Need to recalculate Conv amounts in Sales Lines
                DataTable m_dtSalesLines = new DataTable();
                // The lines are first copied into memory because the reader must be closed before
                // the update commands can run on the same connection.
                m_dtSalesLines.Columns.Add("ID", Type.GetType("System.Int32"));
                m_dtSalesLines.Columns.Add("Debit", Type.GetType("System.Double"));
                m_dtSalesLines.Columns.Add("Credit", Type.GetType("System.Double"));
                m_dtSalesLines.Columns.Add("NetAmount", Type.GetType("System.Double"));
                m_dtSalesLines.Columns.Add("VATAmount", Type.GetType("System.Double"));

                m_cmdMasterLine.Parameters.Clear();
                m_strsqlString = "Select ID, Debit, Credit, NetAmount, VatAmount From Journal Where TranType='Sales Invoice' and TranID=@TranID";
                m_cmdMasterLine.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                m_cmdMasterLine.Parameters["@TranID"].Value = intTranID;
                m_cmdMasterLine.CommandText = m_strsqlString;
                // Reads every Sales Invoice journal row of the transaction, whatever its sub-type,
                // so Master Control, Control and Analysis rows are all converted.
                m_drReader = m_cmdMasterLine.ExecuteReader();
                while (m_drReader.Read())
                {
                    DataRow m_drSalesLines = m_dtSalesLines.NewRow();
                    m_drSalesLines["ID"] = System.Convert.ToInt32(m_drReader["ID"].ToString());
                    m_drSalesLines["Debit"] = System.Convert.ToDouble(m_drReader["Debit"].ToString());
                    m_drSalesLines["Credit"] = System.Convert.ToDouble(m_drReader["Credit"].ToString());
                    m_drSalesLines["NetAmount"] = System.Convert.ToDouble(m_drReader["NetAmount"].ToString());
                    m_drSalesLines["VATAmount"] = System.Convert.ToDouble(m_drReader["VATAmount"].ToString());
                    m_dtSalesLines.Rows.Add(m_drSalesLines);
                }
                // The reader has to be closed here, before the loop below runs its updates on this
                // command.
                m_drReader.Close();
                int m_intLineID = 0;
                double m_dblLineDebit = 0;
                double m_dblLineCredit = 0;
                double m_dblLineNet = 0;
                double m_dblLineVat = 0;
                // Each line is written back at its base amount times dblCurrencyFactor, passed
                // through Round(..., 2). For example, Debit 100, Net 100 and VAT 20 with a factor
                // of 0.85 store ConvDebit 85, ConvNetAmount 85 and ConvGrossAmount 102.
                foreach (DataRow m_drSal in m_dtSalesLines.Rows)
                {
                    m_intLineID = 0;
                    m_dblLineDebit = 0;
                    m_dblLineCredit = 0;
                    m_dblLineNet = 0;
                    m_dblLineVat = 0;
                    m_intLineID = System.Convert.ToInt32(m_drSal["ID"].ToString());
                    m_dblLineDebit = System.Convert.ToDouble(m_drSal["Debit"].ToString());
                    m_dblLineCredit = System.Convert.ToDouble(m_drSal["Credit"].ToString());
                    m_dblLineNet = System.Convert.ToDouble(m_drSal["NetAmount"].ToString());
                    m_dblLineVat = System.Convert.ToDouble(m_drSal["VATAmount"].ToString());
                    // Both gross columns get the same value, built from net plus VAT and not from
                    // any stored gross figure.
                    m_strsqlString = "Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
                    m_strsqlString += "ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
                    m_strsqlString += "ConvGrossAmount=@ConvGrossAmount,ConvGrossAmount1=@ConvGrossAmount1 Where ID=@ID";
                    m_cmdMasterLine.Parameters.Clear();
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters["@ID"].Value = m_intLineID;
                    // Each figure is rounded on its own, so the converted debits and credits of
                    // the lines may no longer balance; the next step corrects this.
                    m_cmdMasterLine.Parameters["@ConvDebit"].Value = Round(m_dblLineDebit * dblCurrencyFactor, 2);
                    m_cmdMasterLine.Parameters["@ConvCredit"].Value = Round(m_dblLineCredit * dblCurrencyFactor, 2);
                    m_cmdMasterLine.Parameters["@ConvNetAmount"].Value = Round(m_dblLineNet * dblCurrencyFactor, 2);
                    m_cmdMasterLine.Parameters["@ConvVATAmount"].Value = Round(m_dblLineVat * dblCurrencyFactor, 2);
                    m_cmdMasterLine.Parameters["@ConvGrossAmount"].Value = Round((m_dblLineNet + m_dblLineVat) * dblCurrencyFactor, 2);
                    m_cmdMasterLine.Parameters["@ConvGrossAmount1"].Value = Round((m_dblLineNet + m_dblLineVat) * dblCurrencyFactor, 2);
                    m_cmdMasterLine.CommandText = m_strsqlString;
                    m_cmdMasterLine.ExecuteNonQuery();
                }
                // The in-memory copy is no longer needed once all the lines have been updated.
                m_dtSalesLines.Dispose();
                m_dtSalesLines = null;

                //Need to check the variance in Debit & Credit
                m_strsqlString = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
                m_strsqlString += "From Journal Where TranType='Sales Invoice' and TranID=@TranID ";
                m_strsqlString += "and TranSubType<>'Master Control'";
                // Sums the converted debits and credits of every line except Master Control, to
                // check that the entries still balance after rounding.
                m_cmdMasterLine.Parameters.Clear();
                m_cmdMasterLine.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                m_cmdMasterLine.Parameters["@TranID"].Value = intTranID;
                m_cmdMasterLine.CommandText = m_strsqlString;
                m_drReader = m_cmdMasterLine.ExecuteReader();
                while (m_drReader.Read())
                {
                    m_dblDebit = System.Convert.ToDouble(m_drReader["TotalDebit"].ToString());
                    m_dblCredit = System.Convert.ToDouble(m_drReader["TotalCredit"].ToString());
                }
                m_drReader.Close();
                // If the sums differ, the difference (credit minus debit) goes onto one line. For
                // example, total debits 101.99 and credits 102.00 give a variance of 0.01, added
                // to that line's ConvDebit.
                if (m_dblDebit != m_dblCredit)
                {
                    m_dblVariance = m_dblCredit - m_dblDebit;
                    m_dblVariance = Round(m_dblVariance, 2);
                    m_strsqlString = "";
                    // The @TranID parameter set for the totals query is still on the command, so
                    // it is not added again here.
                    m_strsqlString = "Select ID from Journal Where TranType='Sales Invoice' ";
                    m_strsqlString += "and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";
                    m_cmdMasterLine.CommandText = m_strsqlString;
                    // Sorted by ID descending, the first row read is the Analysis line with the
                    // highest ID.
                    m_drReader = m_cmdMasterLine.ExecuteReader();
                    while (m_drReader.Read())
                    {
                        // The loop stops after the first row, so the highest-ID Analysis line
                        // takes the whole variance.
                        m_intJournalID = System.Convert.ToInt32(m_drReader["ID"].ToString());
                        break;
                    }
                    m_drReader.Close();
                    m_strsqlString = "";
                    // The variance is added to the stored ConvDebit rather than overwriting it, so
                    // the line keeps its own converted amount.
                    m_strsqlString = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit Where ID=@ID";
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    m_cmdMasterLine.Parameters["@ID"].Value = m_intJournalID;
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters["@ConvDebit"].Value = m_dblVariance;
                    m_cmdMasterLine.CommandText = m_strsqlString;
                    m_cmdMasterLine.ExecuteNonQuery();
                }
                //Need to recalculate for Control
                m_strsqlString = "";
                // Totals the Control rows so they can be checked against the Master Control totals
                // read next.
                m_cmdMasterLine.Parameters.Clear();
                m_strsqlString = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                m_strsqlString += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                m_strsqlString += "Where TranType='Sales Invoice' and TranID=@TranID and TranSubType='Control'";
                m_cmdMasterLine.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                m_cmdMasterLine.Parameters["@TranID"].Value = intTranID;
                m_cmdMasterLine.CommandText = m_strsqlString;
                m_drReader = m_cmdMasterLine.ExecuteReader();
                // The totals start at 0, and a SUM that returns NULL (no Control rows) leaves them
                // at 0 because of the DBNull checks.
                double m_dblTotalDebit = 0;
                double m_dblTotalCredit = 0;
                double m_dblTotalNet = 0;
                double m_dblTotalVAT = 0;
                while (m_drReader.Read())
                {
                    if (m_drReader["TotalDebit"] != System.DBNull.Value)
                        m_dblTotalDebit = System.Convert.ToDouble(m_drReader["TotalDebit"].ToString());
                    if (m_drReader["TotalCredit"] != System.DBNull.Value)
                        m_dblTotalCredit = System.Convert.ToDouble(m_drReader["TotalCredit"].ToString());
                    if (m_drReader["TotalNet"] != System.DBNull.Value)
                        m_dblTotalNet = System.Convert.ToDouble(m_drReader["TotalNet"].ToString());
                    if (m_drReader["TotalVAT"] != System.DBNull.Value)
                        m_dblTotalVAT = System.Convert.ToDouble(m_drReader["TotalVAT"].ToString());
                }
                // Both sets of totals are rounded to two places before comparing, so tiny
                // floating-point residues are not treated as differences.
                m_dblTotalDebit = Round(m_dblTotalDebit, 2);
                m_dblTotalCredit = Round(m_dblTotalCredit, 2);
                m_dblTotalNet = Round(m_dblTotalNet, 2);
                m_dblTotalVAT = Round(m_dblTotalVAT, 2);
                m_drReader.Close();
                m_strsqlString = "";
                // The Master Control totals are read into variables reused from earlier steps:
                // m_dblDebit and m_dblCredit, plus the line net and VAT variables.
                m_cmdMasterLine.Parameters.Clear();
                m_strsqlString = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                m_strsqlString += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                m_strsqlString += "Where TranType='Sales Invoice' and TranID=@TranID and TranSubType='Master Control'";
                m_cmdMasterLine.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                m_cmdMasterLine.Parameters["@TranID"].Value = intTranID;
                m_cmdMasterLine.CommandText = m_strsqlString;
                m_drReader = m_cmdMasterLine.ExecuteReader();
                while (m_drReader.Read())
                {
                    if (m_drReader["TotalDebit"] != System.DBNull.Value)
                        m_dblDebit = System.Convert.ToDouble(m_drReader["TotalDebit"].ToString());
                    if (m_drReader["TotalCredit"] != System.DBNull.Value)
                        m_dblCredit = System.Convert.ToDouble(m_drReader["TotalCredit"].ToString());
                    if (m_drReader["TotalNet"] != System.DBNull.Value)
                        m_dblLineNet = System.Convert.ToDouble(m_drReader["TotalNet"].ToString());
                    if (m_drReader["TotalVAT"] != System.DBNull.Value)
                        m_dblLineVat = System.Convert.ToDouble(m_drReader["TotalVAT"].ToString());
                }
                // Rounds the Master Control totals in the same way as the Control totals, so the
                // two can be compared directly.
                m_dblDebit = Round(m_dblDebit, 2);
                m_dblCredit = Round(m_dblCredit, 2);
                m_dblLineNet = Round(m_dblLineNet, 2);
                m_dblLineVat = Round(m_dblLineVat, 2);
                m_drReader.Close();
                // Each variance is Master Control minus Control. For example, a master net of
                // 85.00 against a control total of 84.99 gives a net variance of +0.01.
                double m_dblDebitVariance = 0, m_dblCreditVariance = 0, m_dblNetVariance = 0, m_dblVatVariance = 0;
                if (m_dblDebit != m_dblTotalDebit)
                    m_dblDebitVariance = m_dblDebit - m_dblTotalDebit;
                if (m_dblCredit != m_dblTotalCredit)
                    m_dblCreditVariance = m_dblCredit - m_dblTotalCredit;
                if (m_dblLineNet != m_dblTotalNet)
                    m_dblNetVariance = m_dblLineNet - m_dblTotalNet;
                if (m_dblLineVat != m_dblTotalVAT)
                    m_dblVatVariance = m_dblLineVat - m_dblTotalVAT;
                // The Control line is updated only when at least one of the four variances is
                // nonzero.
                if (m_dblDebitVariance != 0 || m_dblCreditVariance != 0 || m_dblNetVariance != 0 || m_dblVatVariance != 0)
                {
                    m_strsqlString = "";
                    m_cmdMasterLine.Parameters.Clear();
                    // Sorted by ID descending and read to the end, so the value left is the ID of
                    // the Control row with the lowest ID.
                    m_strsqlString = "Select ID From Journal Where TranType='Sales Invoice' and ";
                    m_strsqlString += "TranID=@TranID and TranSubType='Control' Order By ID DESC";
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    m_cmdMasterLine.Parameters["@TranID"].Value = intTranID;
                    m_cmdMasterLine.CommandText = m_strsqlString;
                    m_drReader = m_cmdMasterLine.ExecuteReader();
                    int m_intControlID = 0;
                    // There is no break here, unlike the Analysis lookup, so each row read
                    // replaces the previous ID.
                    while (m_drReader.Read())
                    {
                        m_intControlID = System.Convert.ToInt32(m_drReader["ID"].ToString());
                    }
                    m_drReader.Close();
                    m_strsqlString = "";
                    m_cmdMasterLine.Parameters.Clear();
                    // All four variances are added to the chosen Control row in one update, so the
                    // Control totals then equal the Master Control totals.
                    m_strsqlString = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
                    m_strsqlString += "ConvCredit=ConvCredit+@ConvCredit,";
                    m_strsqlString += "ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    m_strsqlString += "ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
                    m_strsqlString += "Where TranType='Sales Invoice' and ";
                    m_strsqlString += "TranID=@TranID and ID=@ID";
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    m_cmdMasterLine.Parameters["@TranID"].Value = intTranID;
                    m_cmdMasterLine.Parameters["@ID"].Value = m_intControlID;
                    m_cmdMasterLine.Parameters["@ConvDebit"].Value = m_dblDebitVariance;
                    m_cmdMasterLine.Parameters["@ConvCredit"].Value = m_dblCreditVariance;
                    m_cmdMasterLine.Parameters["@ConvNetAmount"].Value = m_dblNetVariance;
                    m_cmdMasterLine.Parameters["@ConvVATAmount"].Value = m_dblVatVariance;
                    m_cmdMasterLine.CommandText = m_strsqlString;
                    m_cmdMasterLine.ExecuteNonQuery();
                }
                //Adjust with Converted amounts for Narrative
                m_strsqlString = "Update WIP Set ConvNetAmount=NetAmount*@Conv,";
                    m_strsqlString += "ConvGrossAmount=GrossAmount*@Conv,ConvGrossAmount1=GrossAmount*@Conv,";
                    m_strsqlString += "ConvVATAmount=VATAmount*@Conv ";
                m_strsqlString += "Where TranType='Bill' and ";
                m_strsqlString += "JournalID=@ID";
                // Converts the WIP rows of type Bill that belong to this journal (the ID field).
                // Unlike the journal lines, these products are not passed through Round.
                m_cmdMasterLine.Parameters.Clear();
                m_cmdMasterLine.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                m_cmdMasterLine.Parameters.Add(new SqlParameter("@Conv", SqlDbType.Decimal));
                // The WIP match uses the instance ID, not intTranID, so both fields must refer to
                // the same bill before the call.
                m_cmdMasterLine.Parameters["@ID"].Value = ID;
                m_cmdMasterLine.Parameters["@Conv"].Value = dblCurrencyFactor;
                m_cmdMasterLine.CommandText = m_strsqlString;
                m_cmdMasterLine.ExecuteNonQuery();
                // On success the command is disposed here; the catch block below does the same on
                // the error path.
                m_cmdMasterLine.Dispose();
                m_cmdMasterLine = null;
            }
            catch (SqlException sqle)
            {
                // Stores the full exception text rather than just the message, and the method
                // returns normally, so the caller must check ErrorMsg to see that it failed.
                ErrorMsg = sqle.ToString();
                if (m_drReader != null)
                    m_drReader.Close();
                // Closes any open reader and disposes the command; the transaction stays open for
                // its owner to handle.
                m_cmdMasterLine.Dispose();
                m_cmdMasterLine = null;
            }
        }
    }
}

/*
 * Builds and runs the SQL queries that fill the bill-posting grids with 'Master Control' journal
 * rows, and returns them as DataTables with a fixed set of typed columns. FetchDraftGridData
 * filters by workflow stage and, under the "My" option, by the staff member's role on the bill.
 * FetchGridData can restrict the rows to bills whose accrued WIP is not fully allocated. Both
 * methods split the quoted transaction-type list with SplitTranTypes, put one placeholder per type
 * into the IN clause with TranTypePlaceholders, and bind the same values with
 * AddTranTypeParameters, so the names and their order must match between the last two. Both run on
 * the shared Connection, write SQL errors to ErrorMsg and return null on failure.
 */
namespace VelroZo
{
    using System;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.Windows.Forms;

    public partial class BillPosting
    {
        /// <summary>
        /// Builds the query in stages: select list, ColorCode expression, joins and type filter,
        /// optional year filter, then the bill-by and stage filters. When no stage flag is "Yes",
        /// it returns an empty table with the grid's columns and never runs the query.
        /// strBillByFilterData values other than "My" or "All" add no staff or stage filter.
        /// intStaffID only matters under "My".
        /// </summary>
        public DataTable FetchDraftGridData(string strTranType, bool boolStandAlone, string TransactionYear, string strBillByFilterData, string strDraftFilterData, string strReviewFilterData, string strApproveFilterData, string strSignOffFilterData, int intStaffID)
        {
            string commandText;
            SqlDataAdapter adapter = new SqlDataAdapter();
            DataTable table = null;
            // The wait cursor is put back to Cursors.Default before every return below, including
            // the two empty-table returns and the SqlException path.
            Cursor.Current = Cursors.WaitCursor;
            commandText = "Select ";
            // With boolStandAlone the query selects distinct rows and skips the year filter
            // further down.
            if (boolStandAlone)
            {
                commandText = commandText + " distinct ";
            }
            // PeriodDesc shows 'Previous Year' for YearFlag 'L' rows instead of the period lookup.
            // A null or empty CurrentStatus is reported as 'Signed Off', so rows with no workflow
            // status appear as finished. The trailing comma is needed because the ColorCode
            // expression follows.
            commandText = commandText + "J.ID, J.TranID,J.DocNO,J.RefNO,J.TranDate,J.PeriodNo,PeriodDesc=CASE WHEN  J.YearFlag='L' THEN 'Previous Year' ELSE PD.PeriodDesc END," + "J.TranType,J.ProformaBill,J.IgnoreWIP,J.ClientID,J.JobID," + "J.NominalID,J.AnalysisID,NA.Description As Analysis,J.NetAmount," + "J.VATAmount,J.GrossAmount,J.VATCode,J.VATRate,J.Narration," + "J.ProformaBill,NM.Name ClientName,JB.Name As JobName," + "CL.Code as ClientCode, JB.Code as JobCode, J.YearFlag,J.Status,J.ReviewedByID,J.ApprovedByID,J.SignOffByID," + "S.Name as CreatedBy, J.CreatedOn, S1.Name as LastChangedBy," + "J.LastChangedOn, C.Description As CostCentreCode, J.CostCentreID,S2.Name as Partner," + "CurrentStatus=CASE WHEN  J.CurrentStatus is null or J.CurrentStatus='' THEN 'Signed Off' ELSE J.CurrentStatus END,S3.Code as DraftStaff, " + "J.DraftDate,S4.Code as ReviewStaff,J.ReviewDate,S5.Code as ApproveStaff,J.ApproveDate,S6.Code as SignOffStaff,J.SignOffDate,J.PartnerID,J.ManagerID,J.LeadStaffID,J.OriginalDate, ";
            // When draft billing is "No", every row gets ColorCode 'Approved' whatever its status.
            if (this.strDraftBilling == "No")
            {
                commandText = commandText + "ColorCode='Approved' ";
            }
            // When draft billing is "Yes", rows that are signed off or have no status get
            // 'Approved' and all other rows get 'Draft'. The test uses the raw J.CurrentStatus,
            // not the CASE alias above.
            if (this.strDraftBilling == "Yes")
            {
                commandText = commandText + "ColorCode=CASE WHEN J.CurrentStatus='Signed Off' or J.CurrentStatus is null or J.CurrentStatus='' THEN 'Approved' ELSE 'Draft' END ";
            }
            // For example, "Bill','Credit" becomes two values, which turn into @TranType0 and
            // @TranType1 in the IN clause and in the parameter list.
            string[] tranTypes = SplitTranTypes(strTranType);
            // The inner joins to Client and Name keep only journals whose client and client name
            // exist. Every other join is a left join, so a missing job, analysis, period, staff or
            // cost centre leaves that column null. S2 is the client's partner and S3 to S6 are the
            // draft, review, approve and sign-off staff.
            commandText = commandText + "From Journal J " + "Inner Join Client CL ON J.ClientID = CL.ID " + "Inner Join Name NM ON NM.ID = CL.NameID " + "Left Outer Join Job JB ON J.JobID = JB.ID " + "Left Outer Join NominalAnalysis NA ON (NA.ID = J.AnalysisID) " + "Left Outer Join PeriodsDate PD ON J.PeriodNo = PD.PeriodNo " + "Left Outer Join Staff S ON S.ID = J.CreatedBy " + "Left Outer Join Staff S1 ON S1.ID = J.LastChangedBy " + "Left Outer Join Staff S2 ON S2.ID = CL.PartnerID " + "Left  Join Staff S3 ON S3.ID = J.DraftedByID " + "Left  Join Staff S4 ON S4.ID = J.ReviewedByID " + "Left  Join Staff S5 ON S5.ID = J.ApprovedByID " + "Left  Join Staff S6 ON S6.ID = J.SignOffByID " + "Left Outer Join CostCentre C ON C.ID = J.CostCentreID " + "Where J.TranType IN (" + TranTypePlaceholders(tranTypes.Length) + ") AND " + "J.TranSubTYpe = 'Master Control' ";
            // The year test only recognises "Current Year Transactions" ('C') and "Previous Year
            // Transactions" ('L'). Any other text leaves both years in the result.
            if (!boolStandAlone)
            {
                if (TransactionYear == "Current Year Transactions")
                {
                    commandText = commandText + "AND J.YearFlag = 'C' ";
                }
                else if (TransactionYear == "Previous Year Transactions")
                {
                    commandText = commandText + "AND J.YearFlag = 'L' ";
                }
            }
            // "My" keeps the bills where the given staff ID fills any of the seven roles below,
            // further limited to the chosen stages.
            if (strBillByFilterData == "My")
            {
                // All four stage flags are compared with the exact text "Yes". Any other value
                // counts as not chosen.
                if ((((strDraftFilterData == "Yes") || (strApproveFilterData == "Yes")) || (strReviewFilterData == "Yes")) || (strSignOffFilterData == "Yes"))
                {
                    // The ID is written into the SQL as integer text. This opens two groups: the
                    // role ORs, closed here, and a stage group that the closing step below
                    // finishes.
                    commandText = commandText + "AND ((J.PartnerID=" + intStaffID + " OR J.ManagerID=" + intStaffID + " OR J.LeadStaffID=" + intStaffID + " OR J.DraftedByID=" + intStaffID + " OR J.ReviewedByID=" + intStaffID + " OR J.ApprovedByID=" + intStaffID + " OR J.SignOffByID=" + intStaffID + ") AND (";
                    // Each stage clause adds "OR" only when an earlier stage was added. For
                    // example, Draft and Approve both "Yes" give "(J.CurrentStatus ='Drafted'OR
                    // J.CurrentStatus ='Approved' )".
                    if (strDraftFilterData == "Yes")
                    {
                        commandText = commandText + "J.CurrentStatus ='Drafted'";
                    }
                    // Review is first in the group unless Draft was already added.
                    if (strReviewFilterData == "Yes")
                    {
                        commandText = (strDraftFilterData != "Yes") ? (commandText + "J.CurrentStatus ='Reviewed' ") : (commandText + "OR J.CurrentStatus ='Reviewed' ");
                    }
                    // Approve needs an OR if Draft or Review came before it.
                    if (strApproveFilterData == "Yes")
                    {
                        commandText = ((strDraftFilterData == "Yes") || (strReviewFilterData == "Yes")) ? (commandText + "OR J.CurrentStatus ='Approved' ") : (commandText + "J.CurrentStatus ='Approved' ");
                    }
                    // Sign-off needs an OR if any of the other three stages came before it.
                    if (strSignOffFilterData == "Yes")
                    {
                        commandText = (((strDraftFilterData == "Yes") || (strReviewFilterData == "Yes")) || (strApproveFilterData == "Yes")) ? (commandText + "OR J.CurrentStatus ='Signed Off' ") : (commandText + "J.CurrentStatus ='Signed Off' ");
                    }
                    // If no stage clause followed the open "AND (", that text is cut back out so
                    // the statement does not end in an empty group.
                    if (commandText.EndsWith("AND ("))
                    {
                        commandText = commandText.Remove(commandText.LastIndexOf("AND ("), 5);
                    }
                    else
                    {
                        // Two closing brackets: one for the stage group and one for the outer
                        // group that wraps both the role test and the stage test.
                        commandText = commandText + "))";
                    }
                }
                else
                {
                    // No stage chosen under "My": the grid gets this empty table with the same
                    // column names and types as a filled one, and the database is not queried.
                    table = new DataTable();
                    table.Columns.Add("ID", Type.GetType("System.Int32"));
                    table.Columns.Add("TRANID", Type.GetType("System.Int32"));
                    table.Columns.Add("DOCNO", Type.GetType("System.String"));
                    table.Columns.Add("RefNo", Type.GetType("System.String"));
                    table.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("PeriodNo", Type.GetType("System.Int32"));
                    table.Columns.Add("PeriodDesc", Type.GetType("System.String"));
                    table.Columns.Add("BillType", Type.GetType("System.String"));
                    table.Columns.Add("TranType", Type.GetType("System.String"));
                    table.Columns.Add("ClientID", Type.GetType("System.Int32"));
                    table.Columns.Add("ClientCode", Type.GetType("System.String"));
                    table.Columns.Add("ClientName", Type.GetType("System.String"));
                    table.Columns.Add("JobId", Type.GetType("System.Int32"));
                    table.Columns.Add("JobCode", Type.GetType("System.String"));
                    table.Columns.Add("JobName", Type.GetType("System.String"));
                    table.Columns.Add("NominalID", Type.GetType("System.Int32"));
                    table.Columns.Add("AnalysisID", Type.GetType("System.Int32"));
                    table.Columns.Add("NetAmount", Type.GetType("System.Double"));
                    table.Columns.Add("VATAmount", Type.GetType("System.Double"));
                    table.Columns.Add("GrossAmount", Type.GetType("System.Double"));
                    table.Columns.Add("Analysis", Type.GetType("System.String"));
                    table.Columns.Add("VATCode", Type.GetType("System.String"));
                    table.Columns.Add("VATRate", Type.GetType("System.Double"));
                    table.Columns.Add("Narration", Type.GetType("System.String"));
                    table.Columns.Add("ProformaBill", Type.GetType("System.String"));
                    table.Columns.Add("YearFlag", Type.GetType("System.String"));
                    table.Columns.Add("CostCentreCode", Type.GetType("System.String"));
                    table.Columns.Add("CostCentreID", Type.GetType("System.Int32"));
                    table.Columns.Add("Status", Type.GetType("System.String"));
                    table.Columns.Add("Partner", Type.GetType("System.String"));
                    table.Columns.Add("ReviewedByID", Type.GetType("System.Int32"));
                    table.Columns.Add("ApprovedByID", Type.GetType("System.Int32"));
                    table.Columns.Add("SignOffByID", Type.GetType("System.Int32"));
                    table.Columns.Add("CurrentStatus", Type.GetType("System.String"));
                    table.Columns.Add("DraftStaff", Type.GetType("System.String"));
                    table.Columns.Add("DraftDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("ReviewStaff", Type.GetType("System.String"));
                    table.Columns.Add("ReviewDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("ApproveStaff", Type.GetType("System.String"));
                    table.Columns.Add("ApproveDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("SignOffStaff", Type.GetType("System.String"));
                    table.Columns.Add("SignOffDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("PartnerID", Type.GetType("System.Int32"));
                    table.Columns.Add("ManagerID", Type.GetType("System.Int32"));
                    table.Columns.Add("LeadStaffID", Type.GetType("System.Int32"));
                    table.Columns.Add("ColorCode", Type.GetType("System.String"));
                    table.Columns.Add("OriginalDate", Type.GetType("System.DateTime"));
                    // The adapter is disposed and the cursor reset here because this return
                    // happens before the try block.
                    adapter.Dispose();
                    adapter = null;
                    Cursor.Current = Cursors.Default;
                    return table;
                }
            }
            // "All" uses the same stage chain as "My" but with no staff test, so only one group is
            // opened and closed.
            if (strBillByFilterData == "All")
            {
                if ((((strDraftFilterData == "Yes") || (strApproveFilterData == "Yes")) || (strReviewFilterData == "Yes")) || (strSignOffFilterData == "Yes"))
                {
                    // Opens the single stage group. With only Review chosen, the result is "AND
                    // (J.CurrentStatus ='Reviewed' )".
                    commandText = commandText + "AND (";
                    if (strDraftFilterData == "Yes")
                    {
                        commandText = commandText + "J.CurrentStatus ='Drafted'";
                    }
                    if (strReviewFilterData == "Yes")
                    {
                        commandText = (strDraftFilterData != "Yes") ? (commandText + "J.CurrentStatus ='Reviewed' ") : (commandText + "OR J.CurrentStatus ='Reviewed' ");
                    }
                    if (strApproveFilterData == "Yes")
                    {
                        commandText = ((strDraftFilterData == "Yes") || (strReviewFilterData == "Yes")) ? (commandText + "OR J.CurrentStatus ='Approved' ") : (commandText + "J.CurrentStatus ='Approved' ");
                    }
                    if (strSignOffFilterData == "Yes")
                    {
                        commandText = (((strDraftFilterData == "Yes") || (strReviewFilterData == "Yes")) || (strApproveFilterData == "Yes")) ? (commandText + "OR J.CurrentStatus ='Signed Off' ") : (commandText + "J.CurrentStatus ='Signed Off' ");
                    }
                    // Removes the open group when nothing was written after it.
                    if (commandText.EndsWith("AND ("))
                    {
                        commandText = commandText.Remove(commandText.LastIndexOf("AND ("), 5);
                    }
                    else
                    {
                        // One bracket here, against two in the "My" branch, because no role group
                        // was opened.
                        commandText = commandText + ")";
                    }
                }
                else
                {
                    // This empty table has the same columns as the "My" path, including
                    // OriginalDate, so the grid binds the same way when the "All" filter is
                    // used with no stage chosen.
                    table = new DataTable();
                    table.Columns.Add("ID", Type.GetType("System.Int32"));
                    table.Columns.Add("TRANID", Type.GetType("System.Int32"));
                    table.Columns.Add("DOCNO", Type.GetType("System.String"));
                    table.Columns.Add("RefNo", Type.GetType("System.String"));
                    table.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("PeriodNo", Type.GetType("System.Int32"));
                    table.Columns.Add("PeriodDesc", Type.GetType("System.String"));
                    table.Columns.Add("BillType", Type.GetType("System.String"));
                    table.Columns.Add("TranType", Type.GetType("System.String"));
                    table.Columns.Add("ClientID", Type.GetType("System.Int32"));
                    table.Columns.Add("ClientCode", Type.GetType("System.String"));
                    table.Columns.Add("ClientName", Type.GetType("System.String"));
                    table.Columns.Add("JobId", Type.GetType("System.Int32"));
                    table.Columns.Add("JobCode", Type.GetType("System.String"));
                    table.Columns.Add("JobName", Type.GetType("System.String"));
                    table.Columns.Add("NominalID", Type.GetType("System.Int32"));
                    table.Columns.Add("AnalysisID", Type.GetType("System.Int32"));
                    table.Columns.Add("NetAmount", Type.GetType("System.Double"));
                    table.Columns.Add("VATAmount", Type.GetType("System.Double"));
                    table.Columns.Add("GrossAmount", Type.GetType("System.Double"));
                    table.Columns.Add("Analysis", Type.GetType("System.String"));
                    table.Columns.Add("VATCode", Type.GetType("System.String"));
                    table.Columns.Add("VATRate", Type.GetType("System.Double"));
                    table.Columns.Add("Narration", Type.GetType("System.String"));
                    table.Columns.Add("ProformaBill", Type.GetType("System.String"));
                    table.Columns.Add("YearFlag", Type.GetType("System.String"));
                    table.Columns.Add("CostCentreCode", Type.GetType("System.String"));
                    table.Columns.Add("CostCentreID", Type.GetType("System.Int32"));
                    table.Columns.Add("Status", Type.GetType("System.String"));
                    table.Columns.Add("Partner", Type.GetType("System.String"));
                    table.Columns.Add("ReviewedByID", Type.GetType("System.Int32"));
                    table.Columns.Add("ApprovedByID", Type.GetType("System.Int32"));
                    table.Columns.Add("SignOffByID", Type.GetType("System.Int32"));
                    table.Columns.Add("CurrentStatus", Type.GetType("System.String"));
                    table.Columns.Add("DraftStaff", Type.GetType("System.String"));
                    table.Columns.Add("DraftDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("ReviewStaff", Type.GetType("System.String"));
                    table.Columns.Add("ReviewDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("ApproveStaff", Type.GetType("System.String"));
                    table.Columns.Add("ApproveDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("SignOffStaff", Type.GetType("System.String"));
                    table.Columns.Add("SignOffDate", Type.GetType("System.DateTime"));
                    table.Columns.Add("PartnerID", Type.GetType("System.Int32"));
                    table.Columns.Add("ManagerID", Type.GetType("System.Int32"));
                    table.Columns.Add("LeadStaffID", Type.GetType("System.Int32"));
                    table.Columns.Add("ColorCode", Type.GetType("System.String"));
                    table.Columns.Add("OriginalDate", Type.GetType("System.DateTime"));
                    adapter.Dispose();
                    adapter = null;
                    Cursor.Current = Cursors.Default;
                    return table;
                }
            }
            // Only SqlException is caught. Any other exception leaves this method with the wait
            // cursor still set.
            try
            {
                // Fill maps result columns onto these predefined columns by name, so their types
                // come from here. Result columns with no match, such as CreatedBy or IgnoreWIP,
                // are added by Fill's default schema action. A predefined column with no matching
                // result column, such as BillType, stays null.
                table = new DataTable();
                table.Columns.Add("ID", Type.GetType("System.Int32"));
                table.Columns.Add("TRANID", Type.GetType("System.Int32"));
                table.Columns.Add("DOCNO", Type.GetType("System.String"));
                table.Columns.Add("RefNo", Type.GetType("System.String"));
                table.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                table.Columns.Add("PeriodNo", Type.GetType("System.Int32"));
                table.Columns.Add("PeriodDesc", Type.GetType("System.String"));
                table.Columns.Add("BillType", Type.GetType("System.String"));
                table.Columns.Add("TranType", Type.GetType("System.String"));
                table.Columns.Add("ClientID", Type.GetType("System.Int32"));
                table.Columns.Add("ClientCode", Type.GetType("System.String"));
                table.Columns.Add("ClientName", Type.GetType("System.String"));
                table.Columns.Add("JobId", Type.GetType("System.Int32"));
                table.Columns.Add("JobCode", Type.GetType("System.String"));
                table.Columns.Add("JobName", Type.GetType("System.String"));
                table.Columns.Add("NominalID", Type.GetType("System.Int32"));
                table.Columns.Add("AnalysisID", Type.GetType("System.Int32"));
                table.Columns.Add("NetAmount", Type.GetType("System.Double"));
                table.Columns.Add("VATAmount", Type.GetType("System.Double"));
                table.Columns.Add("GrossAmount", Type.GetType("System.Double"));
                table.Columns.Add("Analysis", Type.GetType("System.String"));
                table.Columns.Add("VATCode", Type.GetType("System.String"));
                table.Columns.Add("VATRate", Type.GetType("System.Double"));
                table.Columns.Add("Narration", Type.GetType("System.String"));
                table.Columns.Add("ProformaBill", Type.GetType("System.String"));
                table.Columns.Add("YearFlag", Type.GetType("System.String"));
                table.Columns.Add("CostCentreCode", Type.GetType("System.String"));
                table.Columns.Add("CostCentreID", Type.GetType("System.Int32"));
                table.Columns.Add("Status", Type.GetType("System.String"));
                table.Columns.Add("Partner", Type.GetType("System.String"));
                table.Columns.Add("ReviewedByID", Type.GetType("System.Int32"));
                table.Columns.Add("ApprovedByID", Type.GetType("System.Int32"));
                table.Columns.Add("SignOffByID", Type.GetType("System.Int32"));
                table.Columns.Add("CurrentStatus", Type.GetType("System.String"));
                table.Columns.Add("DraftStaff", Type.GetType("System.String"));
                table.Columns.Add("DraftDate", Type.GetType("System.DateTime"));
                table.Columns.Add("ReviewStaff", Type.GetType("System.String"));
                table.Columns.Add("ReviewDate", Type.GetType("System.DateTime"));
                table.Columns.Add("ApproveStaff", Type.GetType("System.String"));
                table.Columns.Add("ApproveDate", Type.GetType("System.DateTime"));
                table.Columns.Add("SignOffStaff", Type.GetType("System.String"));
                table.Columns.Add("SignOffDate", Type.GetType("System.DateTime"));
                table.Columns.Add("PartnerID", Type.GetType("System.Int32"));
                table.Columns.Add("ManagerID", Type.GetType("System.Int32"));
                table.Columns.Add("LeadStaffID", Type.GetType("System.Int32"));
                table.Columns.Add("ColorCode", Type.GetType("System.String"));
                // The command uses the shared Connection. Fill opens a closed connection itself,
                // and the transaction-type parameters must be added before Fill runs.
                adapter.SelectCommand = new SqlCommand(commandText, this.Connection);
                AddTranTypeParameters(adapter.SelectCommand, tranTypes);
                // Allows up to 300 seconds for the query before a SqlException is raised.
                adapter.SelectCommand.CommandTimeout = 300;
                adapter.Fill(table);
                // AnalysisID 0 is shown as "Split Analysis", taking the place of any joined
                // description.
                foreach (DataRow row in table.Select("AnalysisID=0"))
                {
                    row["Analysis"] = "Split Analysis";
                    // AcceptChanges sets the relabelled row back to Unchanged, so these display
                    // edits are not seen as pending modifications.
                    row.AcceptChanges();
                }
                // CostCentreID 0 is shown as "Multiple" in the cost centre column.
                foreach (DataRow row2 in table.Select("CostCentreID=0"))
                {
                    row2["CostCentreCode"] = "Multiple";
                    row2.AcceptChanges();
                }
                // Closes the shared connection so it is left closed after the method returns.
                this.Connection.Close();
                adapter.Dispose();
                adapter = null;
                Cursor.Current = Cursors.Default;
                return table;
            }
            catch (SqlException exception)
            {
                // The error text is kept in ErrorMsg for the caller to show. The method itself
                // displays nothing.
                this.ErrorMsg = exception.Message;
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                // Callers must treat a null result as a failed query and read ErrorMsg. An empty
                // table means success with no rows.
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// strSelectMode "Outstanding" restricts the grid to bills with unallocated accrued WIP.
        /// Any other mode returns all matching journals. This query has no staff or stage filter
        /// and no Partner column.
        /// </summary>
        public DataTable FetchGridData(string strTranType, string strSelectMode, string TransactionYear)
        {
            string commandText;
            bool boolStandAlone = false;
            // Outstanding mode controls three things below: DISTINCT, the WIP inner join and the
            // WIP filter.
            if (strSelectMode == "Outstanding")
            {
                boolStandAlone = true;
            }
            else
            {
                boolStandAlone = false;
            }
            SqlDataAdapter adapter = new SqlDataAdapter();
            DataTable table = null;
            Cursor.Current = Cursors.WaitCursor;
            commandText = "Select ";
            // DISTINCT stops duplicate journal rows when one journal joins to more than one
            // matching WIP row.
            if (boolStandAlone)
            {
                commandText = commandText + " distinct ";
            }
            // Same select list as the draft query, except there is no Partner column and no S2
            // join. The CurrentStatus and ColorCode rules are the same.
            commandText = commandText + "J.ID, J.TranID,J.DocNO,J.RefNO,J.TranDate,J.PeriodNo,PeriodDesc=CASE WHEN  J.YearFlag='L' THEN 'Previous Year' ELSE PD.PeriodDesc END," + "J.TranType,J.ProformaBill,J.IgnoreWIP,J.ClientID,J.JobID," + "J.NominalID,J.AnalysisID,NA.Description As Analysis,J.NetAmount," + "J.VATAmount,J.GrossAmount, J.VATCode,J.VATRate,J.Narration," + "J.ProformaBill, J.YearFlag,J.Status, J.ReviewedByID,J.ApprovedByID,J.SignOffByID,NM.Name ClientName,JB.Name As JobName," + "CL.Code as ClientCode, JB.Code as JobCode, S.Name as CreatedBy, " + "J.CreatedOn, S1.Name as LastChangedBy, J.LastChangedOn, C.Description As CostCentreCode, J.CostCentreID," + "CurrentStatus=CASE WHEN  J.CurrentStatus is null or J.CurrentStatus='' THEN 'Signed Off' ELSE J.CurrentStatus END,S3.Code as DraftStaff, " + "J.DraftDate,S4.Code as ReviewStaff,J.ReviewDate,S5.Code as ApproveStaff,J.ApproveDate,S6.Code as SignOffStaff,J.SignOffDate,J.PartnerID,J.ManagerID,J.LeadStaffID,J.OriginalDate, ";
            if (this.strDraftBilling == "No")
            {
                commandText = commandText + "ColorCode='Approved' ";
            }
            if (this.strDraftBilling == "Yes")
            {
                commandText = commandText + "ColorCode=CASE WHEN J.CurrentStatus='Signed Off' or J.CurrentStatus is null or J.CurrentStatus='' THEN 'Approved' ELSE 'Draft' END ";
            }
            string[] tranTypes = SplitTranTypes(strTranType);
            // The WIP inner join appears only in Outstanding mode, so journals with no WIP row
            // drop out only then.
            commandText = commandText + "From Journal J " + "Inner Join Client CL ON J.ClientID = CL.ID " + "Inner Join Name NM ON NM.ID = CL.NameID " + (boolStandAlone ? "Inner Join WIP W ON J.ID = W.JournalID " : "") + "Left Outer Join Job JB ON J.JobID = JB.ID " + "Left Outer Join NominalAnalysis NA ON (NA.ID = J.AnalysisID) " + "Left Outer Join PeriodsDate PD ON J.PeriodNo = PD.PeriodNo " + "Left Outer Join Staff S ON S.ID = J.CreatedBy " + "Left Outer Join Staff S1 ON S1.ID = J.LastChangedBy " + "Left  Join Staff S3 ON S3.ID = J.DraftedByID " + "Left  Join Staff S4 ON S4.ID = J.ReviewedByID " + "Left  Join Staff S5 ON S5.ID = J.ApprovedByID " + "Left  Join Staff S6 ON S6.ID = J.SignOffByID " + "Left Outer Join CostCentre C ON C.ID = J.CostCentreID " + "Where J.TranType IN (" + TranTypePlaceholders(tranTypes.Length) + ") AND " + "J.TranSubTYpe = 'Master Control' ";
            if (boolStandAlone)
            {
                // Keeps only 'Bill' WIP rows of sub-type 'Accrued WIP' whose net amount differs
                // from the allocated amount. For example, net 500 and allocated 500 is excluded,
                // while net 500 and allocated 200 is kept.
                commandText = commandText + "and W.TranType='Bill' and W.TranSubType='Accrued WIP' and W.NetAmount<>W.AllocAmount ";
            }
            // Here the previous-year text is "Last Year Transactions". Any other value, including
            // "Previous Year Transactions", adds no year filter.
            if (TransactionYear == "Current Year Transactions")
            {
                commandText = commandText + "AND J.YearFlag = 'C' ";
            }
            else if (TransactionYear == "Last Year Transactions")
            {
                commandText = commandText + "AND J.YearFlag = 'L' ";
            }
            try
            {
                // The predefined columns include OriginalDate and leave out Partner, matching this
                // method's select list.
                table = new DataTable();
                table.Columns.Add("ID", Type.GetType("System.Int32"));
                table.Columns.Add("TRANID", Type.GetType("System.Int32"));
                table.Columns.Add("DOCNO", Type.GetType("System.String"));
                table.Columns.Add("RefNo", Type.GetType("System.String"));
                table.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                table.Columns.Add("PeriodNo", Type.GetType("System.Int32"));
                table.Columns.Add("PeriodDesc", Type.GetType("System.String"));
                table.Columns.Add("BillType", Type.GetType("System.String"));
                table.Columns.Add("TranType", Type.GetType("System.String"));
                table.Columns.Add("ClientID", Type.GetType("System.Int32"));
                table.Columns.Add("ClientCode", Type.GetType("System.String"));
                table.Columns.Add("ClientName", Type.GetType("System.String"));
                table.Columns.Add("JobId", Type.GetType("System.Int32"));
                table.Columns.Add("JobCode", Type.GetType("System.String"));
                table.Columns.Add("JobName", Type.GetType("System.String"));
                table.Columns.Add("NominalID", Type.GetType("System.Int32"));
                table.Columns.Add("AnalysisID", Type.GetType("System.Int32"));
                table.Columns.Add("NetAmount", Type.GetType("System.Double"));
                table.Columns.Add("VATAmount", Type.GetType("System.Double"));
                table.Columns.Add("GrossAmount", Type.GetType("System.Double"));
                table.Columns.Add("Analysis", Type.GetType("System.String"));
                table.Columns.Add("VATCode", Type.GetType("System.String"));
                table.Columns.Add("VATRate", Type.GetType("System.Double"));
                table.Columns.Add("Narration", Type.GetType("System.String"));
                table.Columns.Add("ProformaBill", Type.GetType("System.String"));
                table.Columns.Add("YearFlag", Type.GetType("System.String"));
                table.Columns.Add("CostCentreCode", Type.GetType("System.String"));
                table.Columns.Add("CostCentreID", Type.GetType("System.Int32"));
                table.Columns.Add("Status", Type.GetType("System.String"));
                table.Columns.Add("ReviewedByID", Type.GetType("System.Int32"));
                table.Columns.Add("ApprovedByID", Type.GetType("System.Int32"));
                table.Columns.Add("SignOffByID", Type.GetType("System.Int32"));
                table.Columns.Add("CurrentStatus", Type.GetType("System.String"));
                table.Columns.Add("DraftStaff", Type.GetType("System.String"));
                table.Columns.Add("DraftDate", Type.GetType("System.DateTime"));
                table.Columns.Add("ReviewStaff", Type.GetType("System.String"));
                table.Columns.Add("ReviewDate", Type.GetType("System.DateTime"));
                table.Columns.Add("ApproveStaff", Type.GetType("System.String"));
                table.Columns.Add("ApproveDate", Type.GetType("System.DateTime"));
                table.Columns.Add("SignOffStaff", Type.GetType("System.String"));
                table.Columns.Add("SignOffDate", Type.GetType("System.DateTime"));
                table.Columns.Add("PartnerID", Type.GetType("System.Int32"));
                table.Columns.Add("ManagerID", Type.GetType("System.Int32"));
                table.Columns.Add("LeadStaffID", Type.GetType("System.Int32"));
                table.Columns.Add("ColorCode", Type.GetType("System.String"));
                table.Columns.Add("OriginalDate", Type.GetType("System.DateTime"));
                // As in the draft query, the parameter names added here must match the
                // placeholders written into the IN clause.
                adapter.SelectCommand = new SqlCommand(commandText, this.Connection);
                AddTranTypeParameters(adapter.SelectCommand, tranTypes);
                adapter.SelectCommand.CommandTimeout = 300;
                adapter.Fill(table);
                // Same display relabelling as the draft query: AnalysisID 0 becomes "Split
                // Analysis" and CostCentreID 0 becomes "Multiple", each accepted so the row stays
                // Unchanged.
                foreach (DataRow row in table.Select("AnalysisID=0"))
                {
                    row["Analysis"] = "Split Analysis";
                    row.AcceptChanges();
                }
                foreach (DataRow row2 in table.Select("CostCentreID=0"))
                {
                    row2["CostCentreCode"] = "Multiple";
                    row2.AcceptChanges();
                }
                this.Connection.Close();
                adapter.Dispose();
                adapter = null;
                Cursor.Current = Cursors.Default;
                return table;
            }
            catch (SqlException exception)
            {
                // Same error contract as the draft query: the message goes to ErrorMsg, the
                // connection is closed and null is returned.
                this.ErrorMsg = exception.Message;
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// The input is the inner part of a quoted SQL list, and splitting on the quote-comma-quote
        /// separator removes the quotes. A value with no separator gives one element, and null is
        /// treated as empty and also gives one element.
        /// </summary>
        private static string[] SplitTranTypes(string strTranType)
        {
            return (strTranType ?? string.Empty).Split(new string[] { "','" }, StringSplitOptions.None);
        }

        private static string TranTypePlaceholders(int count)
        {
            string[] names = new string[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = "@TranType" + i;
            }
            return string.Join(",", names);
        }

        private static void AddTranTypeParameters(SqlCommand command, string[] tranTypes)
        {
            for (int i = 0; i < tranTypes.Length; i++)
            {
                command.Parameters.AddWithValue("@TranType" + i, tranTypes[i]);
            }
        }
    }
}

/*
 * Builds and runs three variants of one dynamic SELECT over the Communication table, each
 * returning a DataTable for a grid. Each method first assembles a WHERE fragment from instance
 * filters (strStatus, strCommStatus, strStaffID, and in the client variant strCommType). It then
 * builds a column list from the names arrColumns holds, adding each left join alongside the column
 * that needs it, and glues columns, joins and filter into one statement. Filter values travel as
 * SqlCommand parameters, while the staff ID list and integer IDs are written into the text. All
 * three share objConnection, arrColumns and the error fields strErrMsg and strErrType.
 */
using System;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class Communication
    {
        // Retrieves the communication grid data
        public DataTable FetchGridDataX(string strIDType, int intSelectionID, int intLogonUserID,
            bool boolTaskTableAlso, int intCmbStaffID, string strType)
        {
            string strRetValue = "";

            string strWhereFilter= "";
            string strOrderByFilter = "";
            string strAddtlJoins = "";
            string strMaxRecsQry = "";
            string strCommTypeWhere = "";
            string strColumns = "";
            string strSQL = "";
            // The selection is recorded on the instance before any SQL is built, so intOwnerID is
            // set even when the query later fails.
            intOwnerID = intSelectionID;
            // A blank strStatus adds no condition. 'Sent' also matches rows whose Status is an
            // empty string; any other value must match exactly. Each fragment here ends in 'and '
            // so the next one can follow it directly.
            if (strStatus.Trim().Length > 0)
            {
                if (strStatus == "Sent") strWhereFilter = strWhereFilter + "C.Status in ('',@Status) and ";
                else strWhereFilter = strWhereFilter + "C.Status = @Status and ";
            }

            // 'All' and blank add nothing. 'Not Completed' keeps rows whose joined status
            // description differs from 'Completed', and also rows with no CommStatus match, whose
            // description comes back null from the left join. Any other text is compared through
            // @CommStatus.
            if ((strCommStatus.Trim().Length > 0))
            {
                if (strCommStatus != "All")
                {
                    if (strCommStatus == "Not Completed")
                        strWhereFilter += "(CS.Description != 'Completed' or CS.Description is null) and ";
                    else
                        strWhereFilter = strWhereFilter + "CS.Description = @CommStatus and ";
                }
            }

            // When a Staff grid shows someone other than the logged-on user, rows whose call type
            // is 'Private' are hidden; rows with no call type stay visible through the null test.
            // Viewing your own ID shows private rows.
            if (strIDType == "Staff" && intSelectionID != intLogonUserID)
            {
                strWhereFilter = strWhereFilter + "(CT.Description <> 'Private' or CT.Description is null) and ";
            }

            // Staff grids keep only open support work: neither history flag is 'Yes', the
            // creator's department is 'Support', and the status is not 'Completed'. This fragment
            // does not end in 'and'; the type fragment below supplies its own leading 'and' to
            // join it.
            if (strIDType == "Staff")
            {
                strWhereFilter = strWhereFilter + " (C.History<>'Yes' and C.AssignToHistory <> 'Yes'" +
                    " and D.Description ='Support' and (CS.Description <> 'Completed' or CS.Description is null)) ";
            }
            
           

            // With no staff list, only communication type limits rows. 'All' means phone calls
            // plus e-mails whose Status is not 'Sent'; any other strType is matched through
            // @CommType, and 'E-Mail' also drops sent rows. Every path ends by excluding subjects
            // containing the out-of-office or auto-reply phrases.
            if (strStaffID == "")
            {
                if (strType == "All") strCommTypeWhere = "and ((CommType='Phone') or (CommType='E-Mail' and Status !='Sent')) ";
                else strCommTypeWhere = "and (CommType=@CommType) ";

                if (strType == "E-Mail") strCommTypeWhere += " and Status !='Sent' ";

                strCommTypeWhere += " and (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
            }
            else
            {
                //Else on ID= strStaffAndTeam
                string strSafeStaffID = Regex.Replace(strStaffID ?? "", "[^0-9,]", "");
                // strSafeStaffID keeps only digits and commas, so '12, 7' becomes '12,7', and is
                // written straight into two IN lists; a row qualifies when either its creator or
                // its assignee is listed, on top of the same type rules as the branch above.
                if (strType == "All") strCommTypeWhere = "and (C.STAFFID IN(" + strSafeStaffID + ") OR C.AssignToID IN (" + strSafeStaffID +
                    ")) and ((CommType='Phone') or (CommType='E-Mail' and Status !='Sent')) ";
                else strCommTypeWhere = "and (C.STAFFID IN(" + strSafeStaffID + ") OR C.AssignToID IN ("
                    + strSafeStaffID + ")) and (CommType=@CommType) ";

                if (strType == "E-Mail") strCommTypeWhere += " and Status !='Sent' ";

                strCommTypeWhere += " and (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
            }

            // Both branches above assign a non-empty string, so this block always runs. For
            // non-Staff grids the leading 'and' is cut with Substring(3), because no staff clause
            // precedes it: 'and (CommType=@CommType) ...' becomes ' (CommType=@CommType) ...',
            // which follows either nothing or a fragment ending in 'and '.
            if (strCommTypeWhere.Trim().Length > 0)
            {
                if (strIDType != "Staff")
                    strCommTypeWhere = strCommTypeWhere.Trim().Substring(3);
                strWhereFilter += strCommTypeWhere;
                // Clearing it means the later concatenation between the joins and ' Where ' adds
                // nothing; the whole filter now lives in strWhereFilter.
                strCommTypeWhere = "";
            }

            // If secetion 1which is staff then OrderBy startdate where communications are communications done by staff            
            if (strIDType == "Staff")
            {
                // The ORDER BY is appended to the filter string itself, so it has to come after
                // every WHERE fragment. It only applies when the grid shows StartDate; non-Staff
                // grids get no ordering from this method.
                if (arrColumns.IndexOf("StartDate") >= 0)
                {
                    strWhereFilter += " Order By C.StartDate Desc ";
                }
            }

            //Actual and History Communication and Calltype
            DataTable objDataTable = new DataTable();
            strAddtlJoins = "";
            // These key columns come first for every grid; SDate aliases StartDate so the date is
            // present even when the StartDate column is not selected. Every fragment ends in ', '
            // and the final trailing comma is removed once the list is complete.
            strColumns = "SELECT C.ID, C.StaffID, C.ClientID, C.JobID, " +
                " C.CampaignID, C.CampaignValue,C.StartDate as SDate, C.SupplierID, "+
                "C.MessageID, C.Direction, C.Priority, C.HasAttachment, " +
                "C.CommType"+
                ",C.IncidentNo,C.IncidentDescription, ";
            // Both branches add the same three columns and differ only in whose ID decides
            // ReadFlag1. ReadFlag1 shows the assignee's read flag when the row was assigned to
            // someone other than its creator and that assignee is the viewed staff member (Staff
            // grids) or the logged-on user (others). For example, with StaffID 3, AssignToID 9 and
            // viewer 9, AssignToReadFlag is shown; otherwise the row's own ReadFlag.
            if (strIDType == "Staff")
            {
                strColumns = strColumns + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strColumns = strColumns + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intSelectionID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }
            else
            {
                strColumns = strColumns + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strColumns = strColumns + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intLogonUserID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }

            // Selected columns in Communications table
            if (arrColumns.IndexOf("CommType1") >= 0)
            {
                strColumns += "C.CommType as CommType1, ";
            }          

            if (arrColumns.IndexOf("StartDate") >= 0)
            {
                strColumns += "C.StartDate, ";
            }
            if (arrColumns.IndexOf("Contact") >= 0)
            {
                strColumns += "C.Contact, ";
            }
            if (arrColumns.IndexOf("CreatedByName") >= 0)
            {
                strColumns += "CB.Name as CreatedByName, ";
                // CB is a second join to Staff, aliased apart from S and AT, used only for the
                // creator's name.
                strAddtlJoins += " Left Join Staff CB on C.CreatedBy = CB.ID ";
            }
            if (arrColumns.IndexOf("MailSize") >= 0)
            {
                strColumns += "C.MailSize, ";
            }
            if (arrColumns.IndexOf("Published") >= 0)
            {
                strColumns += "C.Published, ";
            }
            if (arrColumns.IndexOf("Subject") >= 0)
            {
                strColumns += "C.Subject, ";
            }
            if (arrColumns.IndexOf("EndDate") >= 0)
            {
                strColumns += "C.EndDate, ";
            }
            if (arrColumns.IndexOf("FromAddress") >= 0)
            {
                strColumns += "C.FromAddress, ";
            }
            if (arrColumns.IndexOf("ToAddress") >= 0)
            {
                strColumns += "C.ToAddress, ";
            }
            if (arrColumns.IndexOf("CCAddress") >= 0)
            {
                strColumns += "C.CCAddress, ";
            }
            if (arrColumns.IndexOf("BCCAddress") >= 0)
            {
                strColumns += "C.BCCAddress, ";
            }
            if (arrColumns.IndexOf("ReadFlag") >= 0)
            {
                strColumns += "C.ReadFlag, ";
            }
            if (arrColumns.IndexOf("DocumentFile") >= 0)
            {
                strColumns += "C.DocumentFile, ";
            }
            if (arrColumns.IndexOf("Stage") >= 0)
            {
                strColumns += "C.Stage, ";
            }
            if (arrColumns.IndexOf("Weighting") >= 0)
            {
                strColumns += "C.Weighting, ";
            }
            if (arrColumns.IndexOf("CallType") >= 0)
            {
                strColumns += "CT.Description as CallType, ";
            }
            // The CommType join is added even without the CallType column, because the Private
            // filter built earlier refers to CT.Description.
            strAddtlJoins += " Left Join CommType CT on C.CallTypeID = CT.ID ";



            if (arrColumns.IndexOf("Completed") >= 0)
            {
                strColumns += "C.Completed, ";
            }
            if (arrColumns.IndexOf("CompletedOn") >= 0)
            {
                strColumns += "C.CompletedOn, ";
            }
            if (arrColumns.IndexOf("OtherRef") >= 0)
            {
                strColumns += "C.OtherRef, ";
            }
            if (arrColumns.IndexOf("CallNumber") >= 0)
            {
                strColumns += "C.CallNumber, ";
            }

            if (arrColumns.IndexOf("CallBackNumber") >= 0)
            {
                strColumns += "C.CallBackNumber, ";
            }
            if (arrColumns.IndexOf("StaffName") >= 0)
            {
                // S is joined unconditionally further down, so StaffName needs no join of its own
                // here.
                strColumns += "S.Name as StaffName, ";
            }
            if (arrColumns.IndexOf("ClientName") >= 0)
            {
                strColumns += "NCL.Name as ClientName, ";
                // Client names take two hops: Communication to Client, then the client's NameID to
                // the Name table. Suppliers below follow the same pattern.
                strAddtlJoins += " Left Join Client CL on C.ClientID = CL.ID ";
                strAddtlJoins += " Left Join Name NCL on NCL.ID = CL.NameID ";
            }
            if (arrColumns.IndexOf("JobName") >= 0)
            {
                strColumns += "J.Name as JobName, ";
                strAddtlJoins += " Left Join Job J on C.JobID = J.ID ";
            }
            if (arrColumns.IndexOf("CampaignName") >= 0)
            {
                strColumns += "CA.CampName as CampaignName, ";
                strAddtlJoins += " Left Join Campaign CA on C.CampaignID = CA.ID ";
            }            

            // CommStatus is always selected and joined, since the status filters built earlier
            // refer to CS.Description whether or not the grid shows it.
            strColumns += "CS.Description as CommStatus, ";
            strAddtlJoins += " Left Join CommStatus CS on C.StatusID = CS.ID ";

            if (arrColumns.IndexOf("AssignToStaff") >= 0)
            {
                strColumns += "AT.Name as AssignToStaff, ";
                strAddtlJoins += " Left Join Staff AT on C.AssignToID = AT.ID ";
            }

            if (arrColumns.IndexOf("SupplierName") >= 0)
            {
                strColumns += "NSP.Name as SupplierName, ";
                strAddtlJoins += " Left Join Supplier SP on C.SupplierID = SP.ID ";
                strAddtlJoins += " Left Join Name NSP on NSP.ID = SP.NameID ";
            }

            if (arrColumns.IndexOf("TaskRemind") >= 0)
            {
                // TaskRemind and RemindTime are constant columns ('No' and null) with no table
                // behind them, so grids expecting those names still find them.
                strColumns += "'No' as TaskRemind, ";
            }

            if (arrColumns.IndexOf("RemindTime") >= 0)
            {
                strColumns += "null as RemindTime, ";
            }

            // Staff S is joined in every query: StaffName reads it and the Department join below
            // hangs off S.DeptID.
            strAddtlJoins += " Left Join Staff S on C.StaffID = S.ID ";

            ////// For OutStanding Hours
            strColumns += "D.Description as Department, CONVERT(varchar,DATEDIFF(HOUR, C. Startdate, GETDATE())/24 ) + ' Days '  + CONVERT(varchar,DATEDIFF(HOUR, C. Startdate, GETDATE()) % 24) +  ' Hours '   as HrsOutStanding   , ";
            // The HrsOutStanding column just added splits the hours since StartDate into days and
            // leftover hours with integer division and modulo: a DATEDIFF of 50 hours gives '2
            // Days 2 Hours'. The Department join serves both that Department column and the Staff
            // filter on D.Description = 'Support'.
            strAddtlJoins += " Left Join Department D on S.DeptID = D.ID ";

            // Trimming first puts the last fragment's comma at the very end, so Substring removes
            // exactly that comma.
            strColumns = strColumns.Trim();
            strColumns = strColumns.Substring(0, strColumns.Length - 1);

            // strCommTypeWhere is empty after the merge above, so the statement reads SELECT
            // columns, FROM Communication C with its joins, then ' Where ' and the combined
            // filter, including any ORDER BY at its end.
            strSQL = strColumns + " " + strMaxRecsQry + " From Communication C " +
                strAddtlJoins + strCommTypeWhere + " Where " + strWhereFilter;


            strColumns = "";
            strAddtlJoins = "";

            strSQL = strSQL.Trim();

            int chars = strSQL.Length;
            // If the statement ends in a filter fragment's joining 'and', those three characters
            // are dropped. The comparison is case-sensitive and checks only the last three
            // characters of the trimmed text.
            if (strSQL.Substring(chars - 3, 3) == "and") strSQL = strSQL.Substring(0, strSQL.Length - 3);

            if (strRetValue.Length > 0)
            {
                strSQL = strRetValue;
            }
            else
            {
                if (strOrderByFilter.Length > 0)
                {
                    strSQL += strOrderByFilter;
                }
            }
           
            try
            {
                SqlDataAdapter objCmd = new SqlDataAdapter();
                // The connection is closed first so SqlDataAdapter.Fill opens it itself and closes
                // it again after filling, leaving it closed on return.
                if (objConnection.State != ConnectionState.Closed) objConnection.Close();
                objCmd.SelectCommand = new SqlCommand(strSQL, objConnection);
                // These three parameters are added whether or not the built text references them;
                // strType is trimmed, and a null strType is sent as an empty string.
                objCmd.SelectCommand.Parameters.AddWithValue("@Status", strStatus.Trim());
                objCmd.SelectCommand.Parameters.AddWithValue("@CommStatus", strCommStatus.Trim());
                objCmd.SelectCommand.Parameters.AddWithValue("@CommType", strType == null ? "" : strType.Trim());
                if (strIDType != "All Communications")
                {
                    objCmd.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
                    objCmd.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
                }
                objCmd.Fill(objDataTable);
            }
            catch (SqlException e)
            {
                // Only SqlException is caught: the message is shown in a dialog and kept in
                // strErrMsg with strErrType set to 'System', and the table is returned as it
                // stands. Other exceptions reach the caller.
                strErrMsg = e.Message.ToString(); MessageBox.Show(strErrMsg); strErrType = "System";
            }
            return objDataTable;
        }

        // Retrieves the communication grid data for the issue history
        public DataTable FetchGridDataForIssueHistory(string strIDType, int intSelectionID, int intLogonUserID,
            bool boolTaskTableAlso, int intCmbStaffID, string strType,int intIssue)
        {
            string strRetValue = "";

            string strWhereFilter = "";
            string strOrderByFilter = "";
            string strAddtlJoins = "";
            string strMaxRecsQry = "";
            string strCommTypeWhere = "";
            string strColumns = "";
            string strSQL = "";
            // As in FetchGridDataX, intOwnerID takes the selection before anything else, and the
            // Status and CommStatus fragments below follow the same rules.
            intOwnerID = intSelectionID;
            if (strStatus.Trim().Length > 0)
            {
                if (strStatus == "Sent") strWhereFilter = strWhereFilter + "C.Status in ('',@Status) and ";
                else strWhereFilter = strWhereFilter + "C.Status = @Status and ";
            }

            if ((strCommStatus.Trim().Length > 0))
            {
                if (strCommStatus != "All")
                {
                    if (strCommStatus == "Not Completed")
                        strWhereFilter += "(CS.Description != 'Completed' or CS.Description is null) and ";
                    else
                        strWhereFilter = strWhereFilter + "CS.Description = @CommStatus and ";
                }
            }

            // An issue number above zero keeps only the communications of that incident.
            if (intIssue > 0) strWhereFilter = strWhereFilter + "C.IncidentNo = @Issue and ";

            // Private call types are hidden from a Staff grid unless it shows the logged-on user's
            // own ID.
            if (strIDType == "Staff" && intSelectionID != intLogonUserID)
            {
                strWhereFilter = strWhereFilter + "(CT.Description <> 'Private' or CT.Description is null) and ";
            }

            // Unlike FetchGridDataX, this staff clause has no Department = 'Support' condition, so
            // open, non-history rows from any department are kept. It ends without 'and', leaving
            // the type fragment's leading 'and' to join it.
            if (strIDType == "Staff")
            {
                strWhereFilter = strWhereFilter + " (C.History<>'Yes' and C.AssignToHistory <> 'Yes' " +
                " and (CS.Description <> 'Completed' or CS.Description is null)) ";
            }



            // Type and staff-list rules match FetchGridDataX: without a staff list only type
            // limits rows; with one, the digits-and-commas list is inlined into IN lists matched
            // against creator or assignee.
            if (strStaffID == "")
            {
                if (strType == "All") strCommTypeWhere = "and ((CommType='Phone') or (CommType='E-Mail' and Status !='Sent')) ";
                else strCommTypeWhere = "and (CommType=@CommType) ";

                if (strType == "E-Mail") strCommTypeWhere += " and Status !='Sent' ";
                strCommTypeWhere += " and (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
            }
            else
            {
                //Else on ID= strStaffAndTeam
                string strSafeStaffID = Regex.Replace(strStaffID ?? "", "[^0-9,]", "");
                if (strType == "All") strCommTypeWhere = "and (C.STAFFID IN(" + strSafeStaffID + ") OR C.AssignToID IN (" + strSafeStaffID +
                    ")) and ((CommType='Phone') or (CommType='E-Mail' and Status !='Sent')) ";
                else strCommTypeWhere = "and (C.STAFFID IN(" + strSafeStaffID + ") OR C.AssignToID IN ("
                    + strSafeStaffID + ")) and (CommType=@CommType) ";

                if (strType == "E-Mail") strCommTypeWhere += " and Status !='Sent' ";
                strCommTypeWhere += " and (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
            }

            // The type fragment's leading 'and' is cut for non-Staff grids, where the text before
            // it (issue, status or nothing) already ends in 'and ' or is absent; Staff grids keep
            // it to join the staff clause.
            if (strCommTypeWhere.Trim().Length > 0)
            {
                if (strIDType != "Staff")
                    strCommTypeWhere = strCommTypeWhere.Trim().Substring(3);
                strWhereFilter += strCommTypeWhere;
                strCommTypeWhere = "";
            }

            // If secetion 1which is staff then OrderBy startdate where communications are communications done by staff            
            if (strIDType == "Staff")
            {
                // Placed after all WHERE fragments so the ORDER BY closes the statement, and only
                // for Staff grids that display StartDate.
                if (arrColumns.IndexOf("StartDate") >= 0)
                {
                    strWhereFilter += " Order By C.StartDate Desc ";
                }
            }

            //Actual and History Communication and Calltype
            DataTable objDataTable = new DataTable();
            strAddtlJoins = "";
            // FolderID is selected here on top of the columns FetchGridDataX returns.
            strColumns = "SELECT C.ID, C.StaffID, C.ClientID, C.JobID, " +
                " C.CampaignID, C.CampaignValue,C.StartDate as SDate, C.SupplierID, " +
                "C.MessageID, C.Direction, C.Priority, C.HasAttachment, " +
                "C.CommType" +
                ",C.IncidentNo,C.IncidentDescription,C.FolderID, ";
            // ReadFlag1 is keyed on the viewed staff ID for Staff grids and on the logged-on
            // user's ID otherwise.
            if (strIDType == "Staff")
            {
                strColumns = strColumns + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strColumns = strColumns + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intSelectionID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }
            else
            {
                strColumns = strColumns + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strColumns = strColumns + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intLogonUserID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }

            // Selected columns in Communications table
            if (arrColumns.IndexOf("CommType1") >= 0)
            {
                strColumns += "C.CommType as CommType1, ";
            }

            if (arrColumns.IndexOf("StartDate") >= 0)
            {
                strColumns += "C.StartDate, ";
            }
            if (arrColumns.IndexOf("Contact") >= 0)
            {
                strColumns += "C.Contact, ";
            }
            if (arrColumns.IndexOf("CreatedByName") >= 0)
            {
                strColumns += "CB.Name as CreatedByName, ";
                strAddtlJoins += " Left Join Staff CB on C.CreatedBy = CB.ID ";
            }
            if (arrColumns.IndexOf("MailSize") >= 0)
            {
                strColumns += "C.MailSize, ";
            }
            if (arrColumns.IndexOf("Published") >= 0)
            {
                strColumns += "C.Published, ";
            }
            if (arrColumns.IndexOf("Subject") >= 0)
            {
                strColumns += "C.Subject, ";
            }
            if (arrColumns.IndexOf("EndDate") >= 0)
            {
                strColumns += "C.EndDate, ";
            }
            if (arrColumns.IndexOf("FromAddress") >= 0)
            {
                strColumns += "C.FromAddress, ";
            }
            if (arrColumns.IndexOf("ToAddress") >= 0)
            {
                strColumns += "C.ToAddress, ";
            }
            if (arrColumns.IndexOf("CCAddress") >= 0)
            {
                strColumns += "C.CCAddress, ";
            }
            if (arrColumns.IndexOf("BCCAddress") >= 0)
            {
                strColumns += "C.BCCAddress, ";
            }
            if (arrColumns.IndexOf("ReadFlag") >= 0)
            {
                strColumns += "C.ReadFlag, ";
            }
            if (arrColumns.IndexOf("DocumentFile") >= 0)
            {
                strColumns += "C.DocumentFile, ";
            }
            if (arrColumns.IndexOf("Stage") >= 0)
            {
                strColumns += "C.Stage, ";
            }
            if (arrColumns.IndexOf("Weighting") >= 0)
            {
                strColumns += "C.Weighting, ";
            }
            if (arrColumns.IndexOf("CallType") >= 0)
            {
                strColumns += "CT.Description as CallType, ";
            }
            // CT is joined unconditionally because the Private filter refers to CT.Description.
            strAddtlJoins += " Left Join CommType CT on C.CallTypeID = CT.ID ";



            if (arrColumns.IndexOf("Completed") >= 0)
            {
                strColumns += "C.Completed, ";
            }
            if (arrColumns.IndexOf("CompletedOn") >= 0)
            {
                strColumns += "C.CompletedOn, ";
            }
            if (arrColumns.IndexOf("OtherRef") >= 0)
            {
                strColumns += "C.OtherRef, ";
            }
            if (arrColumns.IndexOf("CallNumber") >= 0)
            {
                strColumns += "C.CallNumber, ";
            }

            if (arrColumns.IndexOf("CallBackNumber") >= 0)
            {
                strColumns += "C.CallBackNumber, ";
            }
            if (arrColumns.IndexOf("StaffName") >= 0)
            {
                strColumns += "S.Name as StaffName, ";
            }
            if (arrColumns.IndexOf("ClientName") >= 0)
            {
                strColumns += "NCL.Name as ClientName, ";
                strAddtlJoins += " Left Join Client CL on C.ClientID = CL.ID ";
                strAddtlJoins += " Left Join Name NCL on NCL.ID = CL.NameID ";
            }
            if (arrColumns.IndexOf("JobName") >= 0)
            {
                strColumns += "J.Name as JobName, ";
                strAddtlJoins += " Left Join Job J on C.JobID = J.ID ";
            }
            if (arrColumns.IndexOf("CampaignName") >= 0)
            {
                strColumns += "CA.CampName as CampaignName, ";
                strAddtlJoins += " Left Join Campaign CA on C.CampaignID = CA.ID ";
            }

            strColumns += "CS.Description as CommStatus, ";
            // CS is joined unconditionally for the CommStatus column and the status filters.
            strAddtlJoins += " Left Join CommStatus CS on C.StatusID = CS.ID ";

            if (arrColumns.IndexOf("AssignToStaff") >= 0)
            {
                strColumns += "AT.Name as AssignToStaff, ";
                strAddtlJoins += " Left Join Staff AT on C.AssignToID = AT.ID ";
            }

            if (arrColumns.IndexOf("SupplierName") >= 0)
            {
                strColumns += "NSP.Name as SupplierName, ";
                strAddtlJoins += " Left Join Supplier SP on C.SupplierID = SP.ID ";
                strAddtlJoins += " Left Join Name NSP on NSP.ID = SP.NameID ";
            }

            if (arrColumns.IndexOf("TaskRemind") >= 0)
            {
                strColumns += "'No' as TaskRemind, ";
            }

            if (arrColumns.IndexOf("RemindTime") >= 0)
            {
                strColumns += "null as RemindTime, ";
            }

            strAddtlJoins += " Left Join Staff S on C.StaffID = S.ID ";

            ////// For OutStanding Hours
            strColumns += "D.Description as Department, CONVERT(varchar,DATEDIFF(HOUR, C. Startdate, GETDATE())/24 ) + ' Days '  + CONVERT(varchar,DATEDIFF(HOUR, C. Startdate, GETDATE()) % 24) +  ' Hours '   as HrsOutStanding   , ";
            // Department and HrsOutStanding use the same expressions as FetchGridDataX; a row
            // whose StartDate is 30 hours back reads '1 Days 6 Hours'.
            strAddtlJoins += " Left Join Department D on S.DeptID = D.ID ";

            strColumns = strColumns.Trim();
            // Drops the trailing comma left by the last column fragment.
            strColumns = strColumns.Substring(0, strColumns.Length - 1);

            // With strCommTypeWhere already cleared, the joins lead straight into ' Where '.
            strSQL = strColumns + " " + strMaxRecsQry + " From Communication C " +
                strAddtlJoins + strCommTypeWhere + " Where " + strWhereFilter;


            strColumns = "";
            strAddtlJoins = "";

            strSQL = strSQL.Trim();

            int chars = strSQL.Length;
            // A trailing joining 'and' is removed, case-sensitively, from the trimmed statement.
            if (strSQL.Substring(chars - 3, 3) == "and") strSQL = strSQL.Substring(0, strSQL.Length - 3);

            if (strRetValue.Length > 0)
            {
                strSQL = strRetValue;
            }
            else
            {
                if (strOrderByFilter.Length > 0)
                {
                    strSQL += strOrderByFilter;
                }
            }

            try
            {
                SqlDataAdapter objCmd = new SqlDataAdapter();
                // Closing first lets Fill open and close the connection itself.
                if (objConnection.State != ConnectionState.Closed) objConnection.Close();
                objCmd.SelectCommand = new SqlCommand(strSQL, objConnection);
                objCmd.SelectCommand.Parameters.AddWithValue("@Status", strStatus.Trim());
                objCmd.SelectCommand.Parameters.AddWithValue("@CommStatus", strCommStatus.Trim());
                objCmd.SelectCommand.Parameters.AddWithValue("@CommType", strType == null ? "" : strType.Trim());
                // @Issue is passed as the decimal text of intIssue and is added even when no issue
                // filter was built.
                objCmd.SelectCommand.Parameters.AddWithValue("@Issue", intIssue.ToString());
                if (strIDType != "All Communications")
                {
                    objCmd.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
                    objCmd.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
                }
                objCmd.Fill(objDataTable);
            }
            catch (SqlException e)
            {
                // Only SqlException is handled: shown in a dialog and stored in strErrMsg with
                // strErrType 'System', and the table is returned as it stands.
                strErrMsg = e.Message.ToString(); MessageBox.Show(strErrMsg); strErrType = "System";
            }
            return objDataTable;
        }

        // Retrieves the communication grid data for a client's open issues
        public DataTable FetchGridDataForClientIssue(string strIDType, int intSelectionID, int intLogonUserID,
            bool boolTaskTableAlso, int intCmbStaffID, int intClientIID)
        {
            string strRetValue = "";
            string strWhereFilter = "";
            string strOrderByFilter = "";
            string strAddtlJoins = "";
            string strMaxRecsQry = "";
            string strCommTypeWhere = "";
            string strColumns = "";
            string strSQL = "";
            intOwnerID = intSelectionID;

            // 'All Communications' is cleared on the instance field itself, so strCommType stays
            // empty for later calls. A remaining non-blank value becomes the first fragment,
            // compared through @CommTypeFilter.
            if (strCommType == "All Communications") strCommType = "";
            if (strCommType.Trim().Length > 0) strWhereFilter = "C.CommType = @CommTypeFilter and ";
            // Status and CommStatus fragments follow the same rules as in the other two methods.
            if (strStatus.Trim().Length > 0)
            {
                if (strStatus == "Sent") strWhereFilter = strWhereFilter + "C.Status in ('',@Status) and ";
                else strWhereFilter = strWhereFilter + "C.Status = @Status and ";
            }

            if ((strCommStatus.Trim().Length > 0))
            {
                if (strCommStatus != "All")
                {
                    if (strCommStatus == "Not Completed")
                        strWhereFilter += "(CS.Description != 'Completed' or CS.Description is null) and ";
                    else
                        strWhereFilter = strWhereFilter + "CS.Description = @CommStatus and ";
                }
            }

            // Private call types are hidden from a Staff grid unless it shows the logged-on user's
            // own ID.
            if (strIDType == "Staff" && intSelectionID != intLogonUserID)
            {
                strWhereFilter = strWhereFilter + "(CT.Description <> 'Private' or CT.Description is null) and ";
            }

            // Staff grids here again require the Support department, as FetchGridDataX does, along
            // with no history flag and a status other than 'Completed'.
            if (strIDType == "Staff")
            {
                strWhereFilter = strWhereFilter + " (C.History<>'Yes' and C.AssignToHistory <> 'Yes'" +
                    " and D.Description ='Support' and (CS.Description <> 'Completed' or CS.Description is null)) ";
            }


            // Unlike the other methods, the type limit is fixed to phone or e-mail, with no sent
            // or auto-reply exclusion, and no type parameter is consulted. The staff list is
            // reduced to digits and commas before it is inlined.
            string strSafeStaffID = Regex.Replace(strStaffID ?? "", "[^0-9,]", "");
            if (strStaffID == "") strCommTypeWhere = "and (CommType='Phone' or CommType='E-Mail')";
            else strCommTypeWhere = "and (C.STAFFID IN(" + strSafeStaffID + ") OR C.AssignToID IN ("
                + strSafeStaffID + ")) and (CommType='Phone' or CommType='E-Mail') ";

            // A positive client ID keeps only that client's rows whose status is not 'Completed'.
            // Rows without a CommStatus match drop out too, because <> against null is not true.
            // The ID is an int written into the text directly; for Staff grids the fragment starts
            // with 'and' to follow the staff clause.
            if (intClientIID > 0) { strWhereFilter += (strIDType == "Staff" ? " and" : "") + " CS.Description <> 'Completed' and C.ClientID=" + intClientIID; }

            if (strCommTypeWhere.Trim().Length > 0)
            {
                // The type fragment's leading 'and' is kept whenever a staff clause or the client
                // condition precedes it, since neither ends in 'and'. It is cut only for non-Staff
                // grids without a positive client ID.
                if (strIDType != "Staff" && intClientIID <= 0)
                    strCommTypeWhere = strCommTypeWhere.Trim().Substring(3);
                strWhereFilter += strCommTypeWhere;
                strCommTypeWhere = "";
            }

            // If secetion 1which is staff then OrderBy startdate where communications are communications done by staff            
            if (strIDType == "Staff")
            {
                // The ORDER BY closes the filter only for Staff grids that display StartDate.
                if (arrColumns.IndexOf("StartDate") >= 0)
                {
                    strWhereFilter += " Order By C.StartDate Desc ";
                }
            }

            //Actual and History Communication and Calltype
            DataTable objDataTable = new DataTable();
            strAddtlJoins = "";
            // Same fixed key columns as FetchGridDataForIssueHistory, FolderID included.
            strColumns = "SELECT C.ID, C.StaffID, C.ClientID, C.JobID, " +
                " C.CampaignID, C.CampaignValue,C.StartDate as SDate, C.SupplierID, " +
                "C.MessageID, C.Direction, C.Priority, C.HasAttachment, " +
                "C.CommType" +
                ",C.IncidentNo,C.IncidentDescription,C.FolderID, ";
            // ReadFlag1 is keyed on the viewed staff ID for Staff grids and on the logged-on user
            // otherwise.
            if (strIDType == "Staff")
            {
                strColumns = strColumns + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strColumns = strColumns + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intSelectionID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }
            else
            {
                strColumns = strColumns + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strColumns = strColumns + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intLogonUserID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }

            // Selected columns in Communications table
            if (arrColumns.IndexOf("CommType1") >= 0)
            {
                strColumns += "C.CommType as CommType1, ";
            }

            if (arrColumns.IndexOf("StartDate") >= 0)
            {
                strColumns += "C.StartDate, ";
            }
            if (arrColumns.IndexOf("Contact") >= 0)
            {
                strColumns += "C.Contact, ";
            }
            if (arrColumns.IndexOf("CreatedByName") >= 0)
            {
                strColumns += "CB.Name as CreatedByName, ";
                strAddtlJoins += " Left Join Staff CB on C.CreatedBy = CB.ID ";
            }
            if (arrColumns.IndexOf("MailSize") >= 0)
            {
                strColumns += "C.MailSize, ";
            }
            if (arrColumns.IndexOf("Published") >= 0)
            {
                strColumns += "C.Published, ";
            }
            if (arrColumns.IndexOf("Subject") >= 0)
            {
                strColumns += "C.Subject, ";
            }
            if (arrColumns.IndexOf("EndDate") >= 0)
            {
                strColumns += "C.EndDate, ";
            }
            if (arrColumns.IndexOf("FromAddress") >= 0)
            {
                strColumns += "C.FromAddress, ";
            }
            if (arrColumns.IndexOf("ToAddress") >= 0)
            {
                strColumns += "C.ToAddress, ";
            }
            if (arrColumns.IndexOf("CCAddress") >= 0)
            {
                strColumns += "C.CCAddress, ";
            }
            if (arrColumns.IndexOf("BCCAddress") >= 0)
            {
                strColumns += "C.BCCAddress, ";
            }
            if (arrColumns.IndexOf("ReadFlag") >= 0)
            {
                strColumns += "C.ReadFlag, ";
            }
            if (arrColumns.IndexOf("DocumentFile") >= 0)
            {
                strColumns += "C.DocumentFile, ";
            }
            if (arrColumns.IndexOf("Stage") >= 0)
            {
                strColumns += "C.Stage, ";
            }
            if (arrColumns.IndexOf("Weighting") >= 0)
            {
                strColumns += "C.Weighting, ";
            }
            if (arrColumns.IndexOf("CallType") >= 0)
            {
                strColumns += "CT.Description as CallType, ";
            }
            // CT is joined unconditionally because the Private filter refers to CT.Description.
            strAddtlJoins += " Left Join CommType CT on C.CallTypeID = CT.ID ";



            if (arrColumns.IndexOf("Completed") >= 0)
            {
                strColumns += "C.Completed, ";
            }
            if (arrColumns.IndexOf("CompletedOn") >= 0)
            {
                strColumns += "C.CompletedOn, ";
            }
            if (arrColumns.IndexOf("OtherRef") >= 0)
            {
                strColumns += "C.OtherRef, ";
            }
            if (arrColumns.IndexOf("CallNumber") >= 0)
            {
                strColumns += "C.CallNumber, ";
            }

            if (arrColumns.IndexOf("CallBackNumber") >= 0)
            {
                strColumns += "C.CallBackNumber, ";
            }
            if (arrColumns.IndexOf("StaffName") >= 0)
            {
                strColumns += "S.Name as StaffName, ";
            }
            if (arrColumns.IndexOf("ClientName") >= 0)
            {
                strColumns += "NCL.Name as ClientName, ";
                strAddtlJoins += " Left Join Client CL on C.ClientID = CL.ID ";
                strAddtlJoins += " Left Join Name NCL on NCL.ID = CL.NameID ";
            }
            if (arrColumns.IndexOf("JobName") >= 0)
            {
                strColumns += "J.Name as JobName, ";
                strAddtlJoins += " Left Join Job J on C.JobID = J.ID ";
            }
            if (arrColumns.IndexOf("CampaignName") >= 0)
            {
                strColumns += "CA.CampName as CampaignName, ";
                strAddtlJoins += " Left Join Campaign CA on C.CampaignID = CA.ID ";
            }

            strColumns += "CS.Description as CommStatus, ";
            // CS is joined unconditionally because the status and client filters refer to
            // CS.Description.
            strAddtlJoins += " Left Join CommStatus CS on C.StatusID = CS.ID ";

            if (arrColumns.IndexOf("AssignToStaff") >= 0)
            {
                strColumns += "AT.Name as AssignToStaff, ";
                strAddtlJoins += " Left Join Staff AT on C.AssignToID = AT.ID ";
            }

            if (arrColumns.IndexOf("SupplierName") >= 0)
            {
                strColumns += "NSP.Name as SupplierName, ";
                strAddtlJoins += " Left Join Supplier SP on C.SupplierID = SP.ID ";
                strAddtlJoins += " Left Join Name NSP on NSP.ID = SP.NameID ";
            }

            if (arrColumns.IndexOf("TaskRemind") >= 0)
            {
                strColumns += "'No' as TaskRemind, ";
            }

            if (arrColumns.IndexOf("RemindTime") >= 0)
            {
                strColumns += "null as RemindTime, ";
            }

            // Staff S is always joined, feeding StaffName and the Department join.
            strAddtlJoins += " Left Join Staff S on C.StaffID = S.ID ";

            // Unlike the other two methods, no HrsOutStanding column is produced; Department is
            // the last column, and its trailing comma is removed next.
            strColumns += "D.Description as Department, ";
            strAddtlJoins += " Left Join Department D on S.DeptID = D.ID ";

            strColumns = strColumns.Trim();
            strColumns = strColumns.Substring(0, strColumns.Length - 1);

            // strCommTypeWhere was merged into the filter and cleared, so the joins lead straight
            // into ' Where '.
            strSQL = strColumns + " " + strMaxRecsQry + " From Communication C " +
                strAddtlJoins + strCommTypeWhere + " Where " + strWhereFilter;


            strColumns = "";
            strAddtlJoins = "";

            strSQL = strSQL.Trim();

            int chars = strSQL.Length;
            // A trailing joining 'and' is removed, case-sensitively, from the trimmed statement.
            if (strSQL.Substring(chars - 3, 3) == "and") strSQL = strSQL.Substring(0, strSQL.Length - 3);

            if (strRetValue.Length > 0)
            {
                strSQL = strRetValue;
            }
            else
            {
                if (strOrderByFilter.Length > 0)
                {
                    strSQL += strOrderByFilter;
                }
            }

            try
            {
                SqlDataAdapter objCmd = new SqlDataAdapter();
                // Closing first lets Fill open and close the connection itself.
                if (objConnection.State != ConnectionState.Closed) objConnection.Close();
                objCmd.SelectCommand = new SqlCommand(strSQL, objConnection);
                // @CommTypeFilter carries strCommType after the 'All Communications' reset; no
                // @CommType or @Issue parameter is added in this method.
                objCmd.SelectCommand.Parameters.AddWithValue("@CommTypeFilter", strCommType.Trim());
                objCmd.SelectCommand.Parameters.AddWithValue("@Status", strStatus.Trim());
                objCmd.SelectCommand.Parameters.AddWithValue("@CommStatus", strCommStatus.Trim());
                if (strIDType != "All Communications")
                {
                    objCmd.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
                    objCmd.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
                }
                objCmd.Fill(objDataTable);
            }
            catch (SqlException e)
            {
                // Only SqlException is handled: shown in a dialog and stored in strErrMsg with
                // strErrType 'System', and the table is returned as it stands.
                strErrMsg = e.Message.ToString(); MessageBox.Show(strErrMsg); strErrType = "System";
            }
            return objDataTable;
        }

    }
}

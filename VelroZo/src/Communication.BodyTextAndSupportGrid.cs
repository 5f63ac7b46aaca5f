/*
 * Builds SQL SELECT statements over the Communication table from filter values held in the class's
 * fields (type, direction, status, communication status, history flag and column list), runs them
 * through a SqlDataAdapter and returns the rows as a DataTable. FetchBodyText returns only ID,
 * body text and start date. FetchGridDataSupport returns the grid columns named in arrColumns and
 * can append a UNION over the Task table. Both methods write the shared strSQL and intOwnerID
 * fields, build their filters from "... and " fragments and then cut the trailing "and". The
 * Add*Parameter helpers bind typed SqlParameters, turning empty input into an empty string or
 * DBNull.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class Communication
	{
        /* get the bodytext of the selected all communication table records */
        public DataTable FetchBodyText(string strIDType, int intSelectionID, int intLogonUserID, bool boolTaskTableAlso)
        {
            // Reads the filter fields set on the class and returns one row per matching
            // communication with its ID, its text as BodyText and its start date as SDate. The
            // staff, history and access-right filters depend on strIDType and on whether the
            // selection is the logged-on user.
            DataTable tblRead = new DataTable();
            string strWhereClause = "";
            string strComm = "";
            string strAccessRightSQL = "";
            string strJoinClause = "";

            strSQL = "";
            intOwnerID = intSelectionID;

            // This overwrites the shared strCommType field, so after one call with "All
            // Communications" it stays blank for later calls and no CommType filter is added.
            if (strCommType == "All Communications") strCommType = "";
            // Every filter fragment ends in " and " so the next one can be appended directly; the
            // final trailing "and" is cut once the statement is assembled.
            if (strCommType.Trim().Length > 0) strWhereClause = "C.CommType = @CommType and ";
            if (strDirection.Trim().Length > 0) strWhereClause = strWhereClause + "C.Direction = @Direction and ";
            if (strStatus.Trim().Length > 0)
		        {
                    // For "Sent", rows with an empty Status also match, so the test becomes
                    // C.Status in ('', 'Sent').
                    if (strStatus == "Sent")
                        strWhereClause = strWhereClause + "C.Status in ('', @Status) and ";
                    else
						strWhereClause = strWhereClause + "C.Status = @Status and ";
			    }
            if (strCommStatus.Trim().Length > 0)
			    {
                    if (strCommStatus != "All")
                    {
                        // "Not Completed" keeps rows whose status description is anything but
                        // Completed, including rows with no CommStatus match (null from the left
                        // join), and needs no parameter value; "All" adds no status filter at all.
                        if (strCommStatus == "Not Completed")
                            strWhereClause += "(CS.Description != 'Completed' or CS.Description is null) and ";
                        else
                            strWhereClause = strWhereClause + "CS.Description = @CommStatus and ";
                    }
			    }
		
            // With boolHistory set, a row counts as history when the creator archived it and
            // either the assignee archived it too, it is unassigned (AssignToID 0) or it is
            // self-assigned. Otherwise a row is current when the creator has not archived it, or
            // when it is assigned to another staff member who has not archived it.
            if (strIDType == "All Communications" || strIDType == "Communications History")
			    {
			     
                    if (boolHistory)
                        strWhereClause += "C.History = 'Yes' and (C.AssignToHistory = 'Yes' or C.AssignToID=0 or C.AssignToID=C.StaffID)  and ";
                    else
                        strWhereClause += " ((C.History <> 'Yes' or C.History is null) or (C.StaffID<>C.AssignToID and C.AssignToID<>0 and ( C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) and ";
			    }

            strJoinClause = "";
            // A staff member looking at their own records gets no access-right clause; any other
            // view adds the clause from GetAccessRightSQL, when it is not blank, together with a
            // left join to Staff under alias S.
            if (strIDType == "Staff" && intSelectionID == intLogonUserID)
            { }
            else
            {
                    strAccessRightSQL = GetAccessRightSQL(intLogonUserID);
                
                if (strAccessRightSQL.Trim().Length > 0)
                {
                    strWhereClause = strWhereClause + strAccessRightSQL + " and ";
                    // Cleared here because the clause is now part of strWhereClause, so the later
                    // concatenation onto strSQL adds nothing more.
                    strAccessRightSQL = "";
                    strJoinClause += "Left Join Staff S on C.StaffID = S.ID ";
                }    
            }
            if (strIDType != "All Communications")
            {
                // For a staff selection, a row matches when that staff member created it or when
                // it is assigned to them. The creator side is bound through @SelectionID, while
                // the assignee side embeds the ID as a number. The history rules for each side
                // mirror the ones above.
                if (strIDType == "Staff")
                {
                    if (boolHistory)
                        strWhereClause = strWhereClause + " ((C.StaffID = @SelectionID and C.History='Yes') or (C.AssignToID = " + intSelectionID.ToString() + "  and C.AssignToHistory='Yes')) ";
                    else
                        strWhereClause = strWhereClause + " ((C.StaffID = @SelectionID and (C.History <> 'Yes' or C.History is null)) or (C.AssignToID = " + intSelectionID.ToString() + " and C.StaffId<>C.AssignToID and C.AssignToID<>0 and (C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) ";
                }
            }
            // Memo rows keep their text in the Body column and other types use BodyText; both come
            // back under the alias BodyText, so callers read one column name.
            if (strCommType == "Memo")
                strComm = "SELECT C.ID, C.Body as BodyText ,C.StartDate as SDate  ";
            else
                strComm = "SELECT C.ID, C.BodyText as BodyText,C.StartDate as SDate  ";

			strComm= strComm.Substring(0,strComm.Length - 1);//To remove the last ,

            // The CommStatus join under alias CS is needed only when a status filter may refer to
            // CS.Description.
            if (strCommStatus != "All")
                strJoinClause += "Left Join CommStatus CS on C.StatusID = CS.ID";

            strSQL = strComm + "  From Communication C " + strJoinClause;
            
            strSQL = strSQL + strAccessRightSQL + " Where " + strWhereClause;
           

            strComm = "";
            strJoinClause = "";

            strSQL = strSQL.Trim();
            // Example: "... Where C.Direction = @Direction and" ends in "and" after Trim, so the
            // last three characters are dropped.
            int intStr = strSQL.Length;//to remove the last "and" in the string
            if (strSQL.Substring(intStr - 3, 3) == "and")
                strSQL = strSQL.Substring(0, strSQL.Length - 3);
            // The Order By follows the cut, so a trailing "and" is not left before it.
            if (arrColumns.IndexOf("StartDate")>=0) strSQL += " Order By C.StartDate Desc ";

            try
            {
                    // create the DataAdapter & DataSet
                    SqlDataAdapter objDataAdapter = new SqlDataAdapter();
                    // SqlDataAdapter.Fill opens a closed connection itself and closes it again
                    // afterwards, so closing first leaves the connection closed once the fill
                    // ends.
                    if (objConnection.State != ConnectionState.Closed)
                        objConnection.Close();
                    objDataAdapter.SelectCommand = new SqlCommand(strSQL, objConnection);
                    // All four text parameters are bound whether or not the WHERE clause uses
                    // them; an inactive filter gets an empty string value.
                    AddCharParameter(objDataAdapter.SelectCommand, "@CommType", strCommType.Trim());
                    AddCharParameter(objDataAdapter.SelectCommand, "@Direction", strDirection.Trim());
                    AddCharParameter(objDataAdapter.SelectCommand, "@Status", strStatus.Trim());
                    AddCharParameter(objDataAdapter.SelectCommand, "@CommStatus", strCommStatus.Trim());
                    // @SelectionID is bound only for a selection other than "All Communications",
                    // which matches the only case in which the staff filter can use it.
                    if(strIDType != "All Communications")
                    {
                        objDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
                        objDataAdapter.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
                    }
                    // Fill the DataSet.
                    objDataAdapter.Fill(tblRead);
            }
            // Catch database exceptions.
            catch (SqlException e)
            {
                // Only SqlException is caught. The message is shown to the user and recorded in
                // strErrMsg with strErrType "System", and the returned table holds whatever rows
                // were filled before the error.
                strErrMsg = e.Message.ToString();
                MessageBox.Show(strErrMsg);
                strErrType = "System";
            }
            
            return tblRead;
        }

        /// <summary>
        /// Returns the rows for the communication grid. For a Staff selection these are
        /// communications of Support-department staff that are not completed. When no communication
        /// type is chosen and boolTaskTableAlso is set, Task rows are appended with UNION, with
        /// each Task column shaped to line up with a Communication column.
        /// </summary>
        public DataTable FetchGridDataSupport(string strIDType, int intSelectionID, int intLogonUserID, bool boolTaskTableAlso, int intCmbStaffID)
        {
            DataTable tblRead = new DataTable();
            string strWhereClause = "";
            string strComm = "";
            string strTask = "";
            string strCommProcess = "";
            string strJoinClause = "";

            strSQL = "";
            intOwnerID = intSelectionID;

            if (strCommType.Trim().Length > 0) strWhereClause = "C.CommType = @CommType and ";
            else
            {
                // UNION needs both SELECTs to yield the same number of columns in the same order.
                // The Task list below therefore follows the Communication list column by column,
                // filling columns a task lacks with '' or fixed values.
                if (boolTaskTableAlso)
                {
                    strTask = " UNION Select T.ID, T.StaffID, T.ClientID, T.JobID,  0 as CampaignID, 0 as CampaignValue,T.SupplierID, '' as MessageID, ";
			        strTask += "'' as Direction, T.TaskPriority as Priority, 'N' as HasAttachment, T.TaskType as CommType, ";
			        // Completed1 maps TaskStatus to Yes or No, matching the values in the
			        // Completed column on the communication side.
			        strTask += "Completed1 = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, ";
			        strTask += "'' as ToAddress1, T.DraftActual Status, 'Y' as ReadFlag1, ";
                    if (arrColumns.IndexOf("CommType1") >= 0)
                    {
                        strTask += "T.TaskType as CommType1, ";
                    }
			        if (arrColumns.IndexOf("StartDate") >= 0)
			        {
				        strTask += "T.StartDateTime as StartDate, "; 
			        }
			        if (arrColumns.IndexOf("Contact") >= 0)
			        {
				        strTask += "T.ContactName as Contact, ";
			        }
			        if (arrColumns.IndexOf("CreatedByName") >= 0)
			        {
				        strTask += "CB.Name as CreatedByName, ";
				        strJoinClause += " Left Join Staff CB on T.CreatedBy = CB.ID ";
			        }
			        if (arrColumns.IndexOf("MailSize") >= 0)
			        {
				        strTask += "'' as MailSize, ";
			        }
			        if (arrColumns.IndexOf("Published") >= 0)
			        {
				        strTask += "'' as Published, ";
			        }
			        if (arrColumns.IndexOf("Subject") >= 0)
			        {
				        strTask += "T.TaskDesc as Subject, ";
			        }
			        if (arrColumns.IndexOf("EndDate") >= 0)
			        {
				        strTask += "T.EndDateTime as EndDate, ";
			        }
			        if (arrColumns.IndexOf("FromAddress") >= 0)
			        {
				        strTask += "'' as FromAddress, ";
			        }
			        if (arrColumns.IndexOf("ToAddress") >= 0)
			        {
				        strTask += "'' as ToAddress, "; 
			        }
			        if (arrColumns.IndexOf("CCAddress") >= 0)
			        {
				        strTask += "'' as CCAddress, ";
			        }
			        if (arrColumns.IndexOf("BCCAddress") >= 0)
			        {
				        strTask += "'' as BCCAddress, ";
			        }
			        if (arrColumns.IndexOf("ReadFlag") >= 0)
			        {
				        strTask += "'Y' as ReadFlag, ";
			        }
			        if (arrColumns.IndexOf("DocumentFile") >= 0)
			        {
				        strTask += "'' as DocumentFile, ";
			        }
			        if (arrColumns.IndexOf("Stage") >= 0)
			        {
				        strTask += "'' as Stage, ";
			        }
			        if (arrColumns.IndexOf("Weighting") >= 0)
			        {
				        strTask += "'' as Weighting, ";
			        }
			        if (arrColumns.IndexOf("CallType") >=0)
			        {
				        strTask += "CT.Description as CallType, ";
			        }
			        // The CommType join is added even when CallType is not shown. The later Staff
			        // join on S is also unconditional, so Department can always join through
			        // S.DeptID.
			        strJoinClause += " Left Join CommType CT on T.CallTypeID = CT.ID ";
			        if (arrColumns.IndexOf("Completed") >= 0)
			        {
				        strTask += "Completed = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, ";
			        }
			        if (arrColumns.IndexOf("CompletedOn") >=0)
			        {
				        strTask += "T.EndDateTime as CompletedOn, ";
			        }
			        if (arrColumns.IndexOf("OtherRef") >=0)
			        {
				        strTask += "'' as OtherRef, ";
			        }
			        if (arrColumns.IndexOf("CallNumber") >=0)
			        {
				        strTask += "'' as CallNumber, ";
			        }
			        if (arrColumns.IndexOf("CallBackNumber") >=0)
			        {
				        strTask += "'' as CallBackNumber, ";
			        }
			        if (arrColumns.IndexOf("StaffName") >= 0)
			        {
				        strTask += "S.Name as StaffName, ";  
			        }
			        if (arrColumns.IndexOf("ClientName") >= 0)
			        {
				        strTask += "NCL.Name as ClientName, ";
				        strJoinClause += " Left Join Client CL on T.ClientID = CL.ID ";
				        strJoinClause += " Left Join Name NCL on NCL.ID = CL.NameID ";
			        }
			        if (arrColumns.IndexOf("JobName") >= 0)
			        {
				        strTask += "J.Name as JobName, ";
				        strJoinClause += " Left Join Job J on T.JobID = J.ID ";
			        }
			        if (arrColumns.IndexOf("CampaignName") >= 0)
			        {
				        strTask += "'' as CampaignName, ";
			        }
			        strTask += "T.TaskStatus as CommStatus, ";
			        if (arrColumns.IndexOf("AssignToStaff") >= 0)
			        {
				        strTask += "SA.Name as AssignToStaff, ";
				        strJoinClause += " Left Join Staff SA on T.AssignToID = SA.ID ";
			        }
			        if (arrColumns.IndexOf("SupplierName") >= 0)
			        {
				        strTask += "NSP.Name as SupplierName, ";
				        strJoinClause += " Left Join Supplier SP on T.SupplierID = SP.ID ";
				        strJoinClause += " Left Join Name NSP on NSP.ID = SP.NameID ";
			        }
			        if (arrColumns.IndexOf("TaskRemind") >= 0)
			        {
				        strTask += "T.TaskRemind, ";
			        }
			        if (arrColumns.IndexOf("RemindTime") >= 0)
			        {
				        strTask += "T.RemindTime, "; 
			        }
			        strJoinClause += " Left Join Staff S on T.StaffID = S.ID ";
			        // Department is always present, either as a real value or as '', to match the
			        // Communication side, which always selects D.Description as Department.
			        if (arrColumns.IndexOf("Department") >= 0)
			        {
				        strTask += "D.Description as Department, ";
				        strJoinClause += " Left Join Department D on S.DeptID = D.ID ";
			        }
			        else strTask += "'' as Department, ";

                    // Example: "... '' as Department," ends in a comma after Trim, and dropping
                    // the last character leaves "... '' as Department".
                    strTask = strTask.Trim();
                    strTask = strTask.Substring(0, strTask.Length - 1);//To remove the last ,
                    // The task access rule from GetTaskAccessRightSQL is wrapped in parentheses so
                    // that its own terms stay grouped when it becomes the WHERE condition of the
                    // Task branch.
                    strCommProcess = GetTaskAccessRightSQL(intLogonUserID);
                        if (strCommProcess != "") strCommProcess = "(" + strCommProcess + ")";

                    strTask = strTask + " From Task T " + strJoinClause;
                    if (strCommProcess.Length > 0) strTask = strTask + " Where " + strCommProcess;
                    // Reset so the Communication SELECT starts its own joins; the Task joins are
                    // already inside strTask.
                    strJoinClause = "";

                }
            }
            
            if (strDirection.Trim().Length > 0) strWhereClause = strWhereClause + "C.Direction = @Direction and ";
            if (strStatus.Trim().Length > 0)
            {
                if (strStatus == "Sent")
                    strWhereClause = strWhereClause + "C.Status in ('', @Status) and ";
                else
                    strWhereClause = strWhereClause + "C.Status = @Status and ";
            }
            if (strCommStatus.Trim().Length > 0)
            {
                if (strCommStatus != "All")
                { 
                    if (strCommStatus == "Not Completed")
                        strWhereClause += "(CS.Description != 'Completed' or CS.Description is null) and ";
                    else
                        strWhereClause = strWhereClause + "CS.Description = @CommStatus and ";
                }
            }

            // When viewing another staff member, communications whose call type is Private are
            // hidden, while rows with no call type stay visible. CT comes from the CommType join
            // that is added unconditionally below.
            if (strIDType == "Staff" && intSelectionID != intLogonUserID)
            {
                //User cannot see others members' private comm
                strWhereClause += "(CT.Description <> 'Private' or CT.Description is null) and ";
            }

            if (strIDType != "All Communications")
            {
                if (strIDType == "Staff")
                {
                    // D.Description and CS.Description refer to the Department and CommStatus
                    // joins that are always added below, so these filters work whichever columns
                    // are chosen.
                    if (boolHistory)
                        strWhereClause = strWhereClause + " ((C.History='Yes') or (C.AssignToID = " + intSelectionID.ToString() + "  and C.AssignToHistory='Yes')) and D.Description ='Support' and (CS.Description <> 'Completed' or CS.Description is null) ";
                    else
                    {
                      
                        // In the current (non-history) view, a non-zero intCmbStaffID narrows the
                        // grid to communications created by that staff member; zero keeps all
                        // Support staff.
                        if (intCmbStaffID != 0)
                        {
                            strWhereClause = strWhereClause + " ((C.History <> 'Yes' or C.History is null) or (C.StaffId<>C.AssignToID and C.AssignToID<>0 and (C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) and (CS.Description <> 'Completed' or CS.Description is null) and (D.Description ='Support' and C.StaffID =" + intCmbStaffID + " ) ";
                        
                        }
                        else
                        strWhereClause = strWhereClause + " ((C.History <> 'Yes' or C.History is null) or (C.StaffId<>C.AssignToID and C.AssignToID<>0 and (C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) and (CS.Description <> 'Completed' or CS.Description is null) and (D.Description ='Support' ) ";
                    }
                }
            }
            
            strComm = "SELECT C.ID, C.StaffID, C.ClientID, C.JobID,  C.CampaignID, C.CampaignValue, C.SupplierID, C.MessageID, C.Direction, C.Priority, C.HasAttachment, C.CommType, ";

            // ReadFlag1 shows the assignee's read flag when the row is assigned to someone other
            // than its creator and that assignee is the viewed person: the selected staff member
            // for a Staff view, or the logged-on user otherwise. Example: StaffID 5, AssignToID 9
            // and selection 9 give AssignToReadFlag.
            if (strIDType == "Staff")
            {
                strComm += "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strComm = strComm + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intSelectionID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }
            else
            {
                strComm += "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strComm = strComm + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intLogonUserID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }
			// Each optional column is added only when its name is in arrColumns, in the same order
			// as in the Task branch, so the UNION columns line up.
			if (arrColumns.IndexOf("CommType1") >=0)
			{
				strComm += "C.CommType as CommType1, ";
			}
			if (arrColumns.IndexOf("StartDate") >= 0)
			{
				strComm += "C.StartDate, ";
			}
			if (arrColumns.IndexOf("Contact") >= 0)
			{
				strComm += "C.Contact, ";
			}
			if (arrColumns.IndexOf("CreatedByName") >= 0)
			{
				strComm += "CB.Name as CreatedByName, ";
				strJoinClause += " Left Join Staff CB on C.CreatedBy = CB.ID ";
			}
			if (arrColumns.IndexOf("MailSize") >= 0)
			{
				strComm += "C.MailSize, ";
			}
			if (arrColumns.IndexOf("Published") >= 0)
			{
				strComm += "C.Published, ";
			}
			if (arrColumns.IndexOf("Subject") >= 0)
			{
				strComm += "C.Subject, ";
			}
			if (arrColumns.IndexOf("EndDate") >= 0)
			{
				strComm += "C.EndDate, ";
			}
			if (arrColumns.IndexOf("FromAddress") >= 0)
			{
				strComm += "C.FromAddress, "; 
			}
			if (arrColumns.IndexOf("ToAddress") >= 0)
			{
				strComm += "C.ToAddress, ";
			}
			if (arrColumns.IndexOf("CCAddress") >= 0)
			{
				strComm += "C.CCAddress, ";
			}
			if (arrColumns.IndexOf("BCCAddress") >= 0)
			{
				strComm += "C.BCCAddress, ";
			}
			if (arrColumns.IndexOf("ReadFlag") >= 0)
			{
				strComm += "C.ReadFlag, ";
			}
			if (arrColumns.IndexOf("DocumentFile") >= 0)
			{
				strComm += "C.DocumentFile, ";
			}
			if (arrColumns.IndexOf("Stage") >= 0)
			{
				strComm += "C.Stage, ";
			}
			if (arrColumns.IndexOf("Weighting") >= 0)
			{
				strComm += "C.Weighting, ";
			}
			if (arrColumns.IndexOf("CallType") >=0)
			{
				strComm += "CT.Description as CallType, ";
			}
			strJoinClause += " Left Join CommType CT on C.CallTypeID = CT.ID ";
			if (arrColumns.IndexOf("Completed") >= 0)
			{
				strComm += "C.Completed, ";
			}
			if (arrColumns.IndexOf("CompletedOn") >=0)
			{
				strComm += "C.CompletedOn, ";
			}
			if (arrColumns.IndexOf("OtherRef") >=0)
			{
				strComm += "C.OtherRef, ";
			}
			if (arrColumns.IndexOf("CallNumber") >=0)
			{
				strComm += "C.CallNumber, ";
			}
			if (arrColumns.IndexOf("CallBackNumber") >=0)
			{
				strComm += "C.CallBackNumber, ";
			}
			if (arrColumns.IndexOf("StaffName") >= 0)
			{
				strComm += "S.Name as StaffName, ";  
			}
			if (arrColumns.IndexOf("ClientName") >= 0)
			{
				strComm += "NCL.Name as ClientName, ";
				strJoinClause += " Left Join Client CL on C.ClientID = CL.ID ";
				strJoinClause += " Left Join Name NCL on NCL.ID = CL.NameID ";
			}
			if (arrColumns.IndexOf("JobName") >= 0)
			{
                strComm += "J.Name as JobName, ";
				strJoinClause += " Left Join Job J on C.JobID = J.ID ";
			}
			if (arrColumns.IndexOf("CampaignName") >= 0)
			{
				strComm += "CA.CampName as CampaignName, ";
				strJoinClause += " Left Join Campaign CA on C.CampaignID = CA.ID ";
			}
			// CommStatus and Department are always selected because the Task branch always
			// supplies them too.
			strComm += "CS.Description as CommStatus, ";
			strJoinClause += " Left Join CommStatus CS on C.StatusID = CS.ID ";
			if (arrColumns.IndexOf("AssignToStaff") >= 0)
			{
				strComm += "AT.Name as AssignToStaff, ";
				strJoinClause += " Left Join Staff AT on C.AssignToID = AT.ID ";
			}
			if (arrColumns.IndexOf("SupplierName") >= 0)
			{
				strComm += "NSP.Name as SupplierName, ";
				strJoinClause += " Left Join Supplier SP on C.SupplierID = SP.ID ";
				strJoinClause += " Left Join Name NSP on NSP.ID = SP.NameID ";
			}
			// These fixed values, 'No' and null, fill the reminder columns so they line up with
			// T.TaskRemind and T.RemindTime on the Task side.
			if (arrColumns.IndexOf("TaskRemind") >= 0)
			{
				strComm += "'No' as TaskRemind, ";
			}
			if (arrColumns.IndexOf("RemindTime") >= 0)
			{
				strComm += "null as RemindTime, ";
			}
			strJoinClause += " Left Join Staff S on C.StaffID = S.ID ";
			
			strComm += "D.Description as Department, ";
			strJoinClause += " Left Join Department D on S.DeptID = D.ID ";

			strComm= strComm.Trim();
            strComm = strComm.Substring(0, strComm.Length - 1);//To remove the last ,
	        
			strSQL = strComm + "  From Communication C " + strJoinClause;
			
            // Unlike FetchBodyText, Where is added only when at least one filter fragment exists.
            if (strWhereClause.Length > 0) strSQL = strSQL + " Where " + strWhereClause;
			
            strComm = "";
            strJoinClause = "";

            strSQL = strSQL.Trim();
            int intStr = strSQL.Length;//to remove the last "and" in the string
            // The cut happens before the UNION is appended, so it trims only the Communication
            // WHERE clause.
            if (strSQL.Substring(intStr - 3, 3) == "and")
                strSQL = strSQL.Substring(0, strSQL.Length - 3);
            
            if (strTask.Length > 0)
                strSQL += " " + strTask;
            // The ORDER BY names the output column StartDate rather than C.StartDate because it
            // sorts the whole statement, including the UNION result. It is added only for a Staff
            // view that shows StartDate.
            if (strIDType == "Staff" && arrColumns.IndexOf("StartDate") >= 0)
                strSQL += " Order By StartDate Desc ";

            try
            {
                // create the DataAdapter & DataSet
                SqlDataAdapter objDataAdapter = new SqlDataAdapter();
                if (objConnection.State != ConnectionState.Closed)
                    objConnection.Close();
                objDataAdapter.SelectCommand = new SqlCommand(strSQL, objConnection);
                AddCharParameter(objDataAdapter.SelectCommand, "@CommType", strCommType.Trim());
                AddCharParameter(objDataAdapter.SelectCommand, "@Direction", strDirection.Trim());
                AddCharParameter(objDataAdapter.SelectCommand, "@Status", strStatus.Trim());
                AddCharParameter(objDataAdapter.SelectCommand, "@CommStatus", strCommStatus.Trim());
                if (strIDType != "All Communications")
                {
                    objDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
                    objDataAdapter.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
                }
                // Fill the DataSet.
                objDataAdapter.Fill(tblRead);
            }
            // Catch database exceptions.
            catch (SqlException e)
            {
                strErrMsg = e.Message.ToString();
                MessageBox.Show(strErrMsg);
                strErrType = "System";
            }
            return tblRead;
        }

        
            private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
	        if (strValue == null)
	        {
                objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));   // The helpdesk templates must have this field a VarChar
		        objCmd.Parameters[strParameterName].Value = "";
	        }
	        else
	        {
		        strValue.Trim();
                objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
                objCmd.Parameters[strParameterName].Value = strValue.Length > 0 ? strValue : "";
	        }
         
        }

        /// <summary>
        /// Binds text as NText, and both null and empty strings are sent as DBNull; in the null
        /// case the parameter is typed Char instead.
        /// </summary>
        private void AddNTextParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
			if (strValue == null)
			{
                objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
				objCmd.Parameters[strParameterName].Value = DBNull.Value;
			}
			else
			{
				strValue.Trim();
                objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.NText));
                objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? (object)strValue : DBNull.Value);
			}
        }

        /// <summary>
        /// A DateTime whose year is 1, such as DateTime.MinValue or default(DateTime), is sent as
        /// DBNull; any later date is sent unchanged.
        /// </summary>
        private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
        {
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1 ? (object)dtValue : DBNull.Value);
		}

        private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
        {
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;
		}

        /// <summary>
        /// Unlike the text and date helpers, the int and float helpers send the value as given,
        /// with no mapping to DBNull.
        /// </summary>
        private void AddFloatParameter(SqlCommand objCmd, string strParameterName, double dblValue)
        {
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
			objCmd.Parameters[strParameterName].Value = dblValue;
		}
    }
}

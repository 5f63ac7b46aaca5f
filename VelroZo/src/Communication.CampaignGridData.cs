/*
 * Builds and runs one SQL SELECT that feeds a communications grid for a campaign, and returns the
 * rows as a DataTable. FetchGridData assembles the statement from string pieces. A Communication
 * select takes its columns from the requested grid columns in arrColumns, and its WHERE clause
 * comes from the object's filter fields and the view type. A Task select is either joined on with
 * UNION or used instead of the Communication select. Most filter values go in as SQL parameters,
 * and ParseCommTypeList splits a multi-type filter into one parameter per value. The finished
 * statement is left in strSQL, and SQL errors are shown in a message box and stored in strErrMsg
 * and strErrType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class Communication
	{
		/// <summary>
		/// strIDType chooses the view (Staff, Client, Job, Supplier, Campaign, All Communications
		/// or Communications History), and intSelectionID chooses the record whose rows are shown.
		/// intLogonUserID drives the privacy and access-right clauses. Task rows are merged in when
		/// no comm type filter is set and boolTaskTableAlso is true. They are returned on their own
		/// when the comm type is Task, Event or Meeting. The method reads strCommType,
		/// strDirection, strStatus, strCommStatus, strCommDept, boolHistory and arrColumns, and
		/// overwrites strSQL and intOwnerID.
		/// </summary>
		public DataTable FetchGridData(string strIDType, int intSelectionID, int 
                        intLogonUserID, bool boolTaskTableAlso,int intCampaignID,Boolean boolDataMinePage)
		{

            // Each WHERE condition added to strFilter ends in "and ", so a later condition can be
            // appended without checking what came before.
            string strFilter = "";
            string strAccessRightSQL = "";
            // strTaskSQL is filled only for a Task, Event or Meeting type, and then replaces the
            // Communication statement completely.
            string strTaskSQL = "";
            string strTaskFilter = "";
            // strTemp holds the Communication select list and strTemp2 holds the CommunicationDtl
            // join for Client, Job and Supplier views.
            string strTemp = "";
            string strTemp2 = "";
            // strTemp3 collects the joins for the Communication select and strTemp4 collects the
            // joins for the task select.
            string strTemp3 = "";
            string strTemp4 = "";
            // strUnion holds the task half of a UNION, starting with the UNION keyword, so it can
            // be appended to the finished Communication statement as it is.
            string strUnion = "";
            // strCLID is an extra computed column, with its own leading comma, used only by the
            // Client, Job and Supplier views.
            string strCLID = "";
            int intLength = 0; 
            // lstCommTypes gets one entry per value parsed from a multi-type filter, and each
            // entry becomes its own @CommTypeN parameter.
            List<string> lstCommTypes = new List<string>();

            // strSQL is a field; it is cleared here and holds the final statement after this call
            // returns.
            strSQL = "";

            // intOwnerID is a field; it takes the selected record's ID and keeps that value after
            // the call.
            intOwnerID = intSelectionID; 

            // Treating the "All Communications" type as no filter writes back to the field, so the
            // field stays empty after the call.
            if (this.strCommType == "All Communications")
                this.strCommType = "";

            if (this.strCommType.Trim().Length > 0)
            {
                // Only the All Communications view accepts a list of types; every other view
                // compares against the single @CommType value.
                if (strIDType == "All Communications")
                {
                    // For example, "'Email', 'Letter'" gives two values and the clause "C.CommType
                    // in (@CommType0,@CommType1)".
                    lstCommTypes = ParseCommTypeList(this.strCommType.Trim());
                    string strInList = "";
                    for (int i = 0; i < lstCommTypes.Count; i++)
                    {
                        if (i > 0) strInList += ",";
                        strInList += "@CommType" + i.ToString();
                    }
                    // If the list parses to no values, "in (NULL)" matches no row and keeps the
                    // SQL valid, where "in ()" would fail.
                    if (strInList.Length == 0) strInList = "NULL";
                    strFilter = "C.CommType in (" + strInList + ") and ";
                }
                else
                    strFilter = "C.CommType = @CommType and ";
            }
            else
            {
                // With no type filter, task rows can be added to the grid. A UNION needs the same
                // number of columns in the same order as the Communication select built further
                // down. So each optional column here mirrors the one added there, using '' or
                // fixed values where tasks have no such data.
                if (boolTaskTableAlso)
                {
                    // These fixed leading columns line up by position with the Communication
                    // select's ID through ReadFlag1. A task counts as Completed1 'Yes' only when
                    // TaskStatus is 'Completed', and its read flag is always 'Y'.
                    strUnion = " UNION Select T.ID, T.StaffID, T.ClientID, T.JobID,  0 as CampaignID, 0 as CampaignValue,T.StartDateTime as SDate,T.SupplierID, '' as MessageID, ";
                    strUnion += "'' as Direction, T.TaskPriority as Priority, 'N' as HasAttachment, T.TaskType as CommType, ";
                    strUnion += "Completed1 = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, ";
                    strUnion += "'' as ToAddress1, T.DraftActual Status, 'Y' as ReadFlag1, ";

                    if (this.arrColumns.IndexOf("CommType1") >= 0)
                    { strUnion += "T.TaskType as CommType1, "; }
                    if (this.arrColumns.IndexOf("StartDate") >= 0)
                    { strUnion += "T.StartDateTime as StartDate, "; }
                    if (this.arrColumns.IndexOf("Contact") >= 0)
                    { strUnion += "T.ContactName as Contact, "; }
                    if (this.arrColumns.IndexOf("CreatedByName") >= 0)
                    {
                        strUnion += "CB.Name as CreatedByName, "; strTemp4 += " Left Join Staff CB on T.CreatedBy = CB.ID ";
                    }
                    if (this.arrColumns.IndexOf("MailSize") >= 0)
                    { strUnion += "'' as MailSize, "; }
                    if (this.arrColumns.IndexOf("Published") >= 0)
                    { strUnion += "'' as Published, "; }
                    if (this.arrColumns.IndexOf("Subject") >= 0)
                    { strUnion += "T.TaskDesc as Subject, "; }
                    if (this.arrColumns.IndexOf("EndDate") >= 0)
                    { strUnion += "T.EndDateTime as EndDate, "; }
                    if (this.arrColumns.IndexOf("FromAddress") >= 0)
                    { strUnion += "'' as FromAddress, "; }
                    if (this.arrColumns.IndexOf("ToAddress") >= 0)
                    { strUnion += "'' as ToAddress, "; }
                    if (this.arrColumns.IndexOf("CCAddress") >= 0)
                    { strUnion += "'' as CCAddress, "; }
                    if (this.arrColumns.IndexOf("BCCAddress") >= 0)
                    { strUnion += "'' as BCCAddress, "; }
                    if (this.arrColumns.IndexOf("ReadFlag") >= 0) 
                    { strUnion += "'Y' as ReadFlag, "; }
                    if (this.arrColumns.IndexOf("DocumentFile") >= 0) 
                    { strUnion += "'' as DocumentFile, "; }
                    if (this.arrColumns.IndexOf("Stage") >= 0) 
                    { strUnion += "'' as Stage, "; }
                    if (this.arrColumns.IndexOf("Weighting") >= 0) 
                    { strUnion += "'' as Weighting, "; }
                    if (this.arrColumns.IndexOf("CallType") >= 0) 
                    { strUnion += "CT.Description as CallType, "; }
                    // The CommType join is added even when CallType is not a grid column, the same
                    // as on the Communication side.
                    strTemp4 += " Left Join CommType CT on T.CallTypeID = CT.ID ";
                    if (this.arrColumns.IndexOf("Completed") >= 0)
                    { strUnion += "Completed = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, "; }
                    if (this.arrColumns.IndexOf("CompletedOn") >= 0)
                    { strUnion += "T.EndDateTime as CompletedOn, "; }
                    if (this.arrColumns.IndexOf("OtherRef") >= 0)
                    { strUnion += "'' as OtherRef, "; }
                    if (this.arrColumns.IndexOf("CallNumber") >= 0)
                    { strUnion += "'' as CallNumber, "; }
                    if (this.arrColumns.IndexOf("CallBackNumber") >= 0) 
                    { strUnion += "'' as CallBackNumber, "; }
                    if (this.arrColumns.IndexOf("StaffName") >= 0) 
                    { strUnion += "S.Name as StaffName, "; }
                    if (this.arrColumns.IndexOf("ClientName") >= 0)
                    { strUnion += "NCL.Name as ClientName, "; strTemp4 += " Left Join Client CL on T.ClientID = CL.ID "; strTemp4 += " Left Join Name NCL on NCL.ID = CL.NameID ";} 
                    if (this.arrColumns.IndexOf("JobName") >= 0)
                    { strUnion += "J.Name as JobName, "; strTemp4 += " Left Join Job J on T.JobID = J.ID "; }
                    if (this.arrColumns.IndexOf("CampaignName") >= 0)
                    { strUnion += "'' as CampaignName, "; }
                   
                    // CommStatus is always selected, to match the CS.Description column that the
                    // Communication select always has.
                    strUnion += "T.TaskStatus as CommStatus, ";

                     if (this.arrColumns.IndexOf("AssignToStaff") >= 0)
                     {
                         strUnion += "SA.Name as AssignToStaff, "; strTemp4 += " Left Join Staff SA on T.AssignToID = SA.ID ";}
                     if (this.arrColumns.IndexOf("SupplierName") >= 0){ 
                         strUnion += "NSP.Name as SupplierName, "; strTemp4 += " Left Join Supplier SP on T.SupplierID = SP.ID "; strTemp4 += " Left Join Name NSP on NSP.ID = SP.NameID ";}
                     if (this.arrColumns.IndexOf("TaskRemind") >= 0)
                     {
                         strUnion += "T.TaskRemind, ";
                     }
                     if (this.arrColumns.IndexOf("RemindTime") >= 0)
                     {
                         strUnion += "T.RemindTime, ";
                     }
                    // Department must appear exactly once either way, because the Communication
                    // select always includes D.Description as Department. Otherwise the UNION
                    // column counts would differ.
                    if (this.arrColumns.IndexOf("Department") < 0) strUnion += "'' as Department, ";
                    // The Staff join S serves StaffName and the Department join on S.DeptID, so it
                    // is appended before that join.
                    strTemp4 += " Left Join Staff S on T.StaffID = S.ID ";
                    if (this.arrColumns.IndexOf("Department") >= 0)
                    { 
                        strUnion += "D.Description as Department, "; strTemp4 += " Left Join Department D on S.DeptID = D.ID ";
                    } 
                    // The Client, Job and Supplier views add a CLID column at the end of the
                    // Communication select, so the task half needs a 0 in the same last position.
                    if (strIDType == "Client" || strIDType == "Job" || strIDType == "Supplier") strUnion += "0 as CLID, ";
                      
                   
                    // Trimming and then dropping the last character removes the trailing comma
                    // after the final column. For example, "..., 0 as CLID," becomes "..., 0 as
                    // CLID".
                    strUnion = strUnion.Trim();
                    strUnion = strUnion.Substring(0, strUnion.Length - 1);
                    // The task access-right condition is put in parentheses so that any OR inside
                    // it cannot mix with the AND or WHERE it is joined by.
                    strTaskFilter = GetTaskAccessRightSQL(intLogonUserID);
                    
                    if (strTaskFilter != "") strTaskFilter = "(" + strTaskFilter + ")";

                    strUnion = strUnion + " From Task T " + strTemp4;
                    // All Communications, Communications History and Campaign take the task access
                    // right here; Staff, Client, Job and Supplier add it after their ID below.
                    if ((strIDType == "All Communications" || strIDType == "Communications History" || strIDType == "Campaign") && strTaskFilter.Length > 0) strUnion = strUnion + " Where " + strTaskFilter;
                    // The joins now sit inside strUnion, so strTemp4 is cleared for reuse.
                    strTemp4 = "";
                }
           
            }

            //     ADD FILTERS BY COMMTYPE..............
            if  (this.strCommType == "Task" || this.strCommType == "Event" || this.strCommType == "Meeting")
            {
               
                // This block runs only for a Task, Event or Meeting type, whose rows come from the
                // Task table alone. It builds a standalone statement rather than a UNION half, so
                // its leading column order does not have to match the Communication select.
                strUnion = " Select  T.ID, T.StaffID, T.ClientID, T.JobID,  0 as CampaignID, 0 as CampaignValue,T.StartDateTime as SDate, T.SupplierID, '' as MessageID, ";
                strUnion += "'' as Direction, T.TaskPriority as Priority, 'N' as HasAttachment, T.TaskType as CommType, ";
                strUnion += "Completed1 = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, ";
                strUnion += "'Y' as ReadFlag1, '' as ToAddress1, T.DraftActual Status, ";

                    if (this.arrColumns.IndexOf("CommType1") >= 0)
                    { strUnion += "T.TaskType as CommType1, "; }
                    if (this.arrColumns.IndexOf("StartDate") >= 0)
                    { strUnion += "T.StartDateTime as StartDate, "; }
                    if (this.arrColumns.IndexOf("Contact") >= 0)
                    { strUnion += "T.ContactName as Contact, "; }
                    if (this.arrColumns.IndexOf("CreatedByName") >= 0)
                    {
                        strUnion += "CB.Name as CreatedByName, "; strTemp4 += " Left Join Staff CB on T.CreatedBy = CB.ID ";
                    }
                    if (this.arrColumns.IndexOf("MailSize") >= 0)
                    { strUnion += "'' as MailSize, "; }
                    if (this.arrColumns.IndexOf("Published") >= 0)
                    { strUnion += "'' as Published, "; }
                    if (this.arrColumns.IndexOf("Subject") >= 0)
                    { strUnion += "T.TaskDesc as Subject, "; }
                    if (this.arrColumns.IndexOf("EndDate") >= 0)
                    { strUnion += "T.EndDateTime as EndDate, "; }
                    if (this.arrColumns.IndexOf("FromAddress") >= 0)
                    { strUnion += "'' as FromAddress, "; }
                    if (this.arrColumns.IndexOf("ToAddress") >= 0)
                    { strUnion += "'' as ToAddress, "; }
                    if (this.arrColumns.IndexOf("CCAddress") >= 0)
                    { strUnion += "'' as CCAddress, "; }
                    if (this.arrColumns.IndexOf("BCCAddress") >= 0)
                    { strUnion += "'' as BCCAddress, "; }
                    if (this.arrColumns.IndexOf("ReadFlag") >= 0) 
                    { strUnion += "'Y' as ReadFlag, "; }
                    if (this.arrColumns.IndexOf("DocumentFile") >= 0) 
                    { strUnion += "'' as DocumentFile, "; }
                    if (this.arrColumns.IndexOf("Stage") >= 0) 
                    { strUnion += "'' as Stage, "; }
                    if (this.arrColumns.IndexOf("Weighting") >= 0) 
                    { strUnion += "'' as Weighting, "; }
                    if (this.arrColumns.IndexOf("CallType") >= 0) 
                    { strUnion += "CT.Description as CallType, "; }
                    strTemp4 += " Left Join CommType CT on T.CallTypeID = CT.ID ";
                    if (this.arrColumns.IndexOf("Completed") >= 0)
                    { strUnion += "Completed = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, "; }
                    if (this.arrColumns.IndexOf("CompletedOn") >= 0)
                    { strUnion += "T.EndDateTime as CompletedOn, "; }
                    if (this.arrColumns.IndexOf("OtherRef") >= 0)
                    { strUnion += "'' as OtherRef, "; }
                    if (this.arrColumns.IndexOf("CallNumber") >= 0)
                    { strUnion += "'' as CallNumber, "; }
                    if (this.arrColumns.IndexOf("CallBackNumber") >= 0) 
                    { strUnion += "'' as CallBackNumber, "; }
                    if (this.arrColumns.IndexOf("StaffName") >= 0) 
                    { strUnion += "S.Name as StaffName, "; }
                    if (this.arrColumns.IndexOf("ClientName") >= 0)
                    { strUnion += "NCL.Name as ClientName, "; strTemp4 += " Left Join Client CL on T.ClientID = CL.ID "; strTemp4 += " Left Join Name NCL on NCL.ID = CL.NameID ";} 
                    if (this.arrColumns.IndexOf("JobName") >= 0)
                    { strUnion += "J.Name as JobName, "; strTemp4 += " Left Join Job J on T.JobID = J.ID "; }
                    if (this.arrColumns.IndexOf("CampaignName") >= 0)
                    { strUnion += "'' as CampaignName, "; }
                   
                    strUnion += "T.TaskStatus as CommStatus, ";

                     if (this.arrColumns.IndexOf("AssignToStaff") >= 0)
                     {
                         strUnion += "SA.Name as AssignToStaff, "; strTemp4 += " Left Join Staff SA on T.AssignToID = SA.ID ";}
                     if (this.arrColumns.IndexOf("SupplierName") >= 0){ 
                         strUnion += "NSP.Name as SupplierName, "; strTemp4 += " Left Join Supplier SP on T.SupplierID = SP.ID "; strTemp4 += " Left Join Name NSP on NSP.ID = SP.NameID ";}
                     if (this.arrColumns.IndexOf("TaskRemind") >= 0)
                     {
                         strUnion += "T.TaskRemind, ";
                     }
                     if (this.arrColumns.IndexOf("RemindTime") >= 0)
                     {
                         strUnion += "T.RemindTime, ";
                     }
                    strTemp4 += " Left Join Staff S on T.StaffID = S.ID ";
                    if (this.arrColumns.IndexOf("Department") >= 0)
                    { 
                        strUnion += "D.Description as Department, "; strTemp4 += " Left Join Department D on S.DeptID = D.ID ";
                    } 
                    // Here CLID is always included and is 0 for every view.
                    strUnion += "0 as CLID, ";
                      
                   
                    strUnion = strUnion.Trim();
                    strUnion = strUnion.Substring(0, strUnion.Length - 1);
                    strTaskFilter = GetTaskAccessRightSQL(intLogonUserID);
                    if (strTaskFilter != "") strTaskFilter = "(" + strTaskFilter + ")";

                    // Tasks are filtered by type through the same @CommType parameter that the
                    // communication filter uses.
                    strTaskSQL = strUnion + " From Task T " + strTemp4 + " WHERE T.TaskType = @CommType";
                    // Staff takes the staff member's own tasks and, with All Communications,
                    // Communications History and Campaign, the task access right here; Client, Job
                    // and Supplier add theirs with their ID below.
                    if (strIDType == "Staff") strTaskSQL = strTaskSQL + " AND T.StaffID = @SelectionID";
                    if ((strIDType == "Staff" || strIDType == "All Communications" || strIDType == "Communications History" || strIDType == "Campaign") && strTaskFilter.Length > 0) strTaskSQL = strTaskSQL + " AND " + strTaskFilter;
                    // With strUnion cleared, no UNION is appended later, and the final step uses
                    // strTaskSQL in place of the Communication statement.
                    strTemp3 = ""; strUnion = ""; strTemp4 = "";
            
            }

            //	ADD FILTERS BY COMMSTATUS..............
            if (this.strDirection.Trim().Length > 0)
                strFilter = strFilter + "C.Direction = @Direction and ";

            // The value "Sent" also matches rows with an empty Status, by listing both in an IN
            // clause. Any other status is compared through @Status.
            if (this.strStatus.Trim().Length > 0)
            {
                if (this.strStatus == "Sent")
                    strFilter = strFilter + "C.Status in ('','" + this.strStatus.Trim() + "') and ";
                else
                    strFilter = strFilter + "C.Status = @Status and ";
            }

            // "All" adds no condition. "Not Completed" also keeps rows with no status, because a
            // NULL Description from the CommStatus left join would fail the != test.
            if (this.strCommStatus.Trim().Length > 0)
            {
                if (this.strCommStatus != "All")
                {
                    if (this.strCommStatus == "Not Completed")
                        strFilter += "(CS.Description != 'Completed' or CS.Description is null) and ";
                    else
                        strFilter = strFilter + "CS.Description = @CommStatus and ";
                }
            }
            if (strIDType == "All Communications")
            {
                // The department filter relies on the D join, which the Communication select
                // always adds. It is skipped when a comm type is set, or when the department is
                // blank or ALL in any letter case.
                if (this.strCommDept.Trim().ToUpper() != "ALL" && this.strCommDept.Trim() != "" && this.strCommType == "")
                {
                    strFilter = strFilter + "D.Description = @CommDept and ";
                }
            }

			// A private call type is visible only to its creator. A row passes if the logon user
			// created it, if its call type is not 'Private', or if it has no call type (NULL from
			// the CT left join).
			if (strIDType=="Campaign" || strIDType =="Client" || strIDType =="Job" || strIDType =="Supplier" || strIDType =="All Communications")
                strFilter = strFilter  + "((C.StaffID = " + intLogonUserID.ToString() + " ) or (C.StaffID <> " + intLogonUserID.ToString() + " and CT.Description <> 'Private') or CT.Description is null) and ";

            if (strIDType == "Staff")
            {
                // Looking at your own staff record shows private items too; another staff member's
                // record hides them.
                if (intSelectionID != intLogonUserID)
                {
                    strFilter = strFilter + "(CT.Description <> 'Private' or CT.Description is null) and ";
                }
            }
			    
            if (strIDType == "All Communications" || strIDType =="Communications History")
            {
                // In history mode, a row shows when it is flagged History and either its assignee
                // has also archived it, it is unassigned (AssignToID 0) or it is assigned to its
                // creator. Otherwise a row shows if the creator has not archived it, or if a
                // different assignee has not archived it.
                if (this.boolHistory)
                    strFilter = strFilter + "C.History = 'Yes' and (C.AssignToHistory = 'Yes' or C.AssignToID=0 or C.AssignToID=C.StaffID)  and ";
                else
                    strFilter = strFilter + " ((C.History <> 'Yes' or C.History is null) or (C.StaffID<>C.AssignToID and C.AssignToID<>0 and ( C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) and ";
            }

            // Only viewing your own staff record skips the general access-right clause; every
            // other view, including other staff members' records, gets it.
            if (strIDType == "Staff" && intSelectionID == intLogonUserID)
            {
            }
            else		//Add Access right SQL
            {
                strAccessRightSQL = this.GetAccessRightSQL(intLogonUserID);
                if (strAccessRightSQL.Trim().Length > 0)
                {
                    strFilter = strFilter + strAccessRightSQL + " and ";
                    strAccessRightSQL = "";
                }
            }

            // Everything below narrows the rows to the selected record, so the All Communications
            // view skips it.
            if (strIDType != "All Communications")
            {
                if (strIDType == "Staff")
                {
                    // A staff member sees items they created and items assigned to them, and each
                    // arm is judged by its own history flag. In the non-history case the
                    // assignment arm also leaves out unassigned and self-assigned items, which the
                    // creator arm already covers.
                    if (boolHistory)
                        strFilter = strFilter + " ((C.StaffID = @SelectionID and C.History='Yes') or (C.AssignToID = " + intSelectionID.ToString() + "  and C.AssignToHistory='Yes')) and ";
                    else
                        strFilter = strFilter + " ((C.StaffID = @SelectionID and (C.History <> 'Yes' or C.History is null)) or (C.AssignToID = " + intSelectionID.ToString() + " and C.StaffId<>C.AssignToID and C.AssignToID<>0 and (C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) and ";
                    // The Staff task half has no WHERE yet, so the staff condition opens it and
                    // the task access right follows with AND.
                    if (strUnion.Length > 0) strUnion = strUnion + " Where T.StaffID = @SelectionID";
                    if (strUnion.Length > 0 && strTaskFilter.Length > 0) strUnion = strUnion + " AND " + strTaskFilter;
                }

                if (strIDType == "Client")
                {
                    // A communication belongs to the client directly through C.ClientID, or
                    // through a CommunicationDtl row of a client link type; the CDtl left join in
                    // strTemp2 supplies those rows.
                    strFilter += " (CDtl.LinkID = @SelectionID or C.ClientID = @SelectionID) and ";
                    // CLID reports which client matched: the linked ID when a detail link exists,
                    // otherwise the communication's own ClientID. For example, LinkID 0 and
                    // ClientID 12 give CLID 12.
                    strCLID = ",CLID = CASE WHEN CDtl.LinkID <> 0 THEN CDtl.LinkID ELSE C.ClientID END";
                    strTemp2 = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and (CDtl.LinkType = 'Client/Prospects/Contacts' or CDtl.LinkType = 'Client Contact') ";
                    // strTaskSQL already has a WHERE on TaskType, so the client, access-right and
                    // status conditions are joined on with AND.
                    if (strTaskSQL.Length > 0)
                    {
                        strTaskSQL = strTaskSQL + " AND T.ClientID =  " + intSelectionID.ToString();
                        //Add Task Access Right SQL
                        if (strTaskFilter.Length > 0) strTaskSQL = strTaskSQL + " AND " + strTaskFilter;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (this.strCommStatus != "All")
                            {
                                if (this.strCommStatus == "Not Completed")
                                    strTaskSQL += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strTaskSQL = strTaskSQL + " AND T.TaskStatus = @CommStatus ";
                            }
                        }

                    }

                    // The ordering is appended after all conditions of the standalone task
                    // statement, because Order By must end the statement.
                    if (this.arrColumns.IndexOf("StartDate") >= 0)
                    {
                        if (strTaskSQL.Length > 0) strTaskSQL += " Order By T.StartDateTime Desc "; 
                    }

                    // For the UNION half, the WHERE starts here because the client ID is its first
                    // condition.
                    if (strUnion.Length > 0)
                    {

                        strUnion = strUnion + " Where T.ClientID =  " + intSelectionID.ToString();
                        //Add Access right SQL
                        if (strTaskFilter.Length > 0) strUnion = strUnion + " AND " + strTaskFilter;
                       
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (this.strCommStatus != "All")
                            {
                                if (this.strCommStatus == "Not Completed")
                                    strUnion += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strUnion = strUnion + " AND T.TaskStatus = @CommStatus ";
                            }
                        }

                        // This Order By ends the whole UNION statement, and it comes last because
                        // an ORDER BY on a UNION applies to the combined result.
                        if (this.arrColumns.IndexOf("StartDate") >= 0)
                        {
                            strUnion += " Order By C.StartDate Desc ";
                        }
                    }
                }

                if (strIDType == "Job")
                {
                    // For a job, client-type detail rows also count when they carry this job in
                    // CDtl.JobID, which matches the extra branch of the join below.
                    strFilter += " (CDtl.LinkID = @SelectionID or C.JobID = @SelectionID or CDtl.JobID = @SelectionID) and ";
                    strCLID = ",CLID = CASE WHEN CDtl.LinkID <> 0 THEN CDtl.LinkID ELSE C.JobID END";
                    // The job ID is written into the join text, so the join admits client-type
                    // detail rows only for this job.
                    strTemp2 = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and ((CDtl.LinkType = 'Job' or CDtl.LinkType = 'Job Contact') or ((CDtl.LinkType = 'Client/Prospects/Contacts' or CDtl.LinkType = 'Client Contact') and CDtl.JobID = " + intSelectionID.ToString() + "))";
                    if (strTaskSQL.Length > 0)
                    {
                        // This follows the same pattern as the client view, but uses T.JobID as
                        // the key.
                        strTaskSQL = strTaskSQL + " AND T.JobID =  " + intSelectionID.ToString();
                         //Add Access right SQL
                        if (strTaskFilter.Length > 0) strTaskSQL = strTaskSQL + " AND " + strTaskFilter;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (this.strCommStatus != "All")
                            {
                                if (this.strCommStatus == "Not Completed")
                                    strTaskSQL += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strTaskSQL = strTaskSQL + " AND T.TaskStatus = @CommStatus ";
                            }
                        }


                    }

                    if (this.arrColumns.IndexOf("StartDate") >= 0)
                    {
                        if (strTaskSQL.Length > 0) strTaskSQL += " Order By T.StartDateTime Desc "; 
                    }


                    if (strUnion.Length > 0)
                    {

                        strUnion = strUnion + " Where T.JobID =  " + intSelectionID.ToString();
                        //Add Access right SQL
                        if (strTaskFilter.Length > 0) strUnion = strUnion + " AND " + strTaskFilter;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (this.strCommStatus != "All")
                            {
                                if (this.strCommStatus == "Not Completed")
                                    strUnion += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                   strUnion = strUnion + " AND T.TaskStatus = @CommStatus ";
                            }
                        }

                        if (this.arrColumns.IndexOf("StartDate") >= 0)
                        {
                            strUnion += " Order By C.StartDate Desc ";
                        }
                    }
                }
            

                if (strIDType == "Supplier")
                {
                    // This follows the client view's pattern with supplier link types, and uses
                    // SupplierID as the key.
                    strFilter += " (CDtl.LinkID = @SelectionID or C.SupplierID = @SelectionID) and ";
                    strCLID = ",CLID = CASE WHEN CDtl.LinkID <> 0 THEN CDtl.LinkID ELSE C.SupplierID END";
                    strTemp2 = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and (CDtl.LinkType = 'Supplier' or CDtl.LinkType = 'Supplier Contact') ";
                    if (strTaskSQL.Length > 0)
                    {
                        strTaskSQL = strTaskSQL + " AND T.SupplierID =  " + intSelectionID.ToString();
                        //Add Access right SQL
                        if (strTaskFilter.Length > 0) strTaskSQL = strTaskSQL + " AND " + strTaskFilter;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (this.strCommStatus != "All")
                            {
                                if (this.strCommStatus == "Not Completed")
                                    strTaskSQL += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strTaskSQL = strTaskSQL + " AND T.TaskStatus = @CommStatus ";
                            }
                        }


                    }
                                           
                    if (this.arrColumns.IndexOf("StartDate") >= 0)
                    {
                        if (strTaskSQL.Length > 0) strTaskSQL += " Order By T.StartDateTime Desc ";
                    }

                    if (strUnion.Length > 0)
                    {

                        strUnion = strUnion + " Where T.SupplierID =  " + intSelectionID.ToString();

                        //Add Access right SQL
                        if (strTaskFilter.Length > 0) strUnion = strUnion + " AND " + strTaskFilter;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (this.strCommStatus != "All")
                            {
                                if (this.strCommStatus == "Not Completed")
                                    strUnion += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strUnion = strUnion + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                        if (this.arrColumns.IndexOf("StartDate") >= 0)
                        {
                            strUnion += " Order By C.StartDate Desc ";
                        }
                    }
                }
            }


            // The table is created before the try block, so one is returned even when the query
            // fails.
            DataTable objDataTable = new DataTable();
            strTemp3 = "";

            // The 17 fixed leading columns come first so that the optional columns below line up
            // with the task half of a UNION.
            strTemp = "SELECT  C.ID, C.StaffID, C.ClientID, C.JobID,  C.CampaignID, C.CampaignValue,C.StartDate as SDate, C.SupplierID, C.MessageID, C.Direction, C.Priority, C.HasAttachment, C.CommType, ";
            // ReadFlag1 shows the assignee's read flag when the row is assigned to someone other
            // than its creator and that assignee is the viewed staff member; otherwise it shows
            // the creator's flag. For example, with creator 5, assignee 9 and viewed staff 9,
            // AssignToReadFlag is shown. Other views test against the logon user instead.
            if (strIDType == "Staff")
            {
                strTemp += "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strTemp = strTemp + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intSelectionID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }
            else
            {
                strTemp += "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                strTemp = strTemp + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intLogonUserID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }

            if (this.arrColumns.IndexOf("CommType1") >= 0) 
            { strTemp += "C.CommType as CommType1, "; }
            if (this.arrColumns.IndexOf("StartDate") >= 0) 
            { strTemp += "C.StartDate, "; }
            if (this.arrColumns.IndexOf("Contact") >= 0) 
            { strTemp += "C.Contact, "; }
            if (this.arrColumns.IndexOf("CreatedByName") >= 0)
            { strTemp += "CB.Name as CreatedByName, "; strTemp3 += " Left Join Staff CB on C.CreatedBy = CB.ID "; }
            if (this.arrColumns.IndexOf("MailSize") >= 0) 
            { strTemp += "C.MailSize, "; }
            if (this.arrColumns.IndexOf("Published") >= 0) 
            { strTemp += "C.Published, "; }
            if (this.arrColumns.IndexOf("Subject") >= 0)
            { strTemp += "C.Subject, "; } 
            if (this.arrColumns.IndexOf("EndDate") >= 0) 
            { strTemp += "C.EndDate, "; }
            if (this.arrColumns.IndexOf("FromAddress") >= 0) 
            { strTemp += "C.FromAddress, "; } 
            if (this.arrColumns.IndexOf("ToAddress") >= 0) 
            { strTemp += "C.ToAddress, "; } 
            if (this.arrColumns.IndexOf("CCAddress") >= 0) 
            { strTemp += "C.CCAddress, "; } 
            if (this.arrColumns.IndexOf("BCCAddress") >= 0) 
            { strTemp += "C.BCCAddress, "; } 
            if (this.arrColumns.IndexOf("ReadFlag") >= 0) 
            { strTemp += "C.ReadFlag, "; } 
            if (this.arrColumns.IndexOf("DocumentFile") >= 0) 
            { strTemp += "C.DocumentFile, "; }
            if (this.arrColumns.IndexOf("Stage") >= 0) 
            { strTemp += "C.Stage, "; }
            if (this.arrColumns.IndexOf("Weighting") >= 0) 
            { strTemp += "C.Weighting, "; }
            if (this.arrColumns.IndexOf("CallType") >= 0) 
            { strTemp += "CT.Description as CallType, "; }
            // CT is joined every time because the privacy filters test CT.Description even when
            // CallType is not a grid column.
            strTemp3 += " Left Join CommType CT on C.CallTypeID = CT.ID ";
            if (this.arrColumns.IndexOf("Completed") >= 0) 
            { strTemp += "C.Completed, "; }
            if (this.arrColumns.IndexOf("CompletedOn") >= 0) 
            { strTemp += "C.CompletedOn, "; }
            if (this.arrColumns.IndexOf("OtherRef") >= 0) 
            { strTemp += "C.OtherRef, "; } 
            if (this.arrColumns.IndexOf("CallNumber") >= 0) 
            { strTemp += "C.CallNumber, "; } 
            if (this.arrColumns.IndexOf("CallBackNumber") >= 0) 
            { strTemp += "C.CallBackNumber, "; } 
            if (this.arrColumns.IndexOf("StaffName") >= 0) 
            { strTemp += "S.Name as StaffName, "; } 
            if (this.arrColumns.IndexOf("ClientName") >= 0)
            { strTemp += "NCL.Name as ClientName, "; strTemp3 += " Left Join Client CL on C.ClientID = CL.ID "; strTemp3 += " Left Join Name NCL on NCL.ID = CL.NameID "; }
            if (this.arrColumns.IndexOf("JobName") >= 0)
            { strTemp += "J.Name as JobName, "; strTemp3 += " Left Join Job J on C.JobID = J.ID "; }
            if (this.arrColumns.IndexOf("CampaignName") >= 0)
            { strTemp += "CA.CampName as CampaignName, "; strTemp3 += " Left Join Campaign CA on C.CampaignID = CA.ID "; }
                // CommStatus and its CS join are always present, because the status filters test
                // CS.Description.
                strTemp += "CS.Description as CommStatus, "; strTemp3 += " Left Join CommStatus CS on C.StatusID = CS.ID "; 

             if (this.arrColumns.IndexOf("AssignToStaff") >= 0)
             {
                 strTemp += "AT.Name as AssignToStaff, "; strTemp3 += " Left Join Staff AT on C.AssignToID = AT.ID ";}
          
             if (this.arrColumns.IndexOf("SupplierName") >= 0)
             {
                 strTemp += "NSP.Name as SupplierName, "; strTemp3 += " Left Join Supplier SP on C.SupplierID = SP.ID "; strTemp3 += " Left Join Name NSP on NSP.ID = SP.NameID ";}
             // Communications have no reminder data, so the fixed values 'No' and null fill these
             // columns to match the task half.
             if (this.arrColumns.IndexOf("TaskRemind") >= 0)
             {
                 strTemp += "'No' as TaskRemind, ";
             }
             if (this.arrColumns.IndexOf("RemindTime") >= 0)
             {
                 strTemp += "null as RemindTime, ";
             }
                // S and D are always joined, because Department is always selected and the
                // department filter uses D.Description. D joins through S.DeptID, so S must come
                // first.
                strTemp3 += " Left Join Staff S on C.StaffID = S.ID "; 
                strTemp += "D.Description as Department, "; strTemp3 += " Left Join Department D on S.DeptID = D.ID "; 
            
                // This clause always comes last in strFilter and has no trailing "and". Rows must
                // belong to the requested campaign with a nonzero CampaignID, so a campaign ID of
                // 0 returns no communication rows. boolDataMinePage then keeps only communications
                // that have CommunicationDtl rows (true) or that have none (false).
                if (boolDataMinePage)
                strFilter += " (C.ID in (Select Distinct CommID from CommunicationDtl) and (C.CampaignID=@CampID)and (C.CampaignID<> 0)) ";
            else
                strFilter += " (C.ID not in (Select Distinct CommID from CommunicationDtl) and (C.CampaignID=@CampID)and (C.CampaignID<> 0)) ";
            // The Order By ends the statement, so it follows the campaign clause, or the task half
            // of the UNION when there is one (Client, Job and Supplier order that half themselves).
            if (strIDType != "All Communications" && strUnion.Length == 0 && this.arrColumns.IndexOf("StartDate") >= 0) strFilter += " Order By C.StartDate Desc ";

            // This drops the trailing comma of the select list, in the same way as the task half.
            strTemp = strTemp.Trim();
            strTemp = strTemp.Substring(0,strTemp.Length-1);
            // strCLID and strTemp2 are empty except in the Client, Job and Supplier views. In
            // those views they add the CLID column and the CommunicationDtl join.
            strSQL = strTemp + " " + strCLID + " From Communication C " + strTemp3 + strTemp2 + " Where " + strFilter;
            strTemp = ""; strTemp3 = "";
            strSQL = strSQL.Trim();
            intLength = strSQL.Length;
            // A trailing "and" is removed if the trimmed statement ends with one, so the WHERE
            // clause does not end on a dangling operator.
            if (strSQL.Substring(intLength - 3, 3) == "and")
                strSQL = strSQL.Substring(0, strSQL.Length - 3);

            // A non-empty strTaskSQL means a Task, Event or Meeting type was chosen, so it
            // replaces the Communication statement. Otherwise the task UNION half, if one was
            // built, is appended.
            if (strTaskSQL.Length > 0)
            {
                strSQL = strTaskSQL;
            }
            else
            {
                if (strUnion.Length > 0) strSQL = strSQL + strUnion;
            }
            
			try
			{
				SqlDataAdapter objAdapter = new SqlDataAdapter();

                // The connection is closed first so that Fill opens it itself and closes it again
                // when done.
                if (objConnection.State != ConnectionState.Closed) objConnection.Close();
                objAdapter.SelectCommand = new SqlCommand(strSQL,objConnection);
                // This allows 300 seconds instead of the 30-second SqlCommand default.
                objAdapter.SelectCommand.CommandTimeout = 300;
                // @SelectionID appears only in clauses built for views other than All
                // Communications, so it is added only then.
                if (strIDType != "All Communications")
                {
                    objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
                    objAdapter.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
                }
                // The remaining parameters are added whether or not the built statement uses them.
                // SQL Server ignores declared parameters that the text does not reference.
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@CampID", SqlDbType.Int));
                objAdapter.SelectCommand.Parameters["@CampID"].Value = intCampaignID;
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@CommType", SqlDbType.VarChar));
                objAdapter.SelectCommand.Parameters["@CommType"].Value = this.strCommType.Trim();
                // There is one parameter per parsed type, named to match the @CommType0,
                // @CommType1 list built at the start.
                for (int i = 0; i < lstCommTypes.Count; i++)
                {
                    objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@CommType" + i.ToString(), SqlDbType.VarChar));
                    objAdapter.SelectCommand.Parameters["@CommType" + i.ToString()].Value = lstCommTypes[i];
                }
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@Direction", SqlDbType.VarChar));
                objAdapter.SelectCommand.Parameters["@Direction"].Value = this.strDirection.Trim();
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
                objAdapter.SelectCommand.Parameters["@Status"].Value = this.strStatus.Trim();
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@CommStatus", SqlDbType.VarChar));
                objAdapter.SelectCommand.Parameters["@CommStatus"].Value = this.strCommStatus.Trim();
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@CommDept", SqlDbType.VarChar));
                // strCommDept is the only value guarded against null here.
                objAdapter.SelectCommand.Parameters["@CommDept"].Value = this.strCommDept == null ? "" : this.strCommDept.Trim();
                objAdapter.Fill(objDataTable);

			}
			catch(SqlException Ex)
			{
				// SQL errors are not rethrown. The message is shown and stored, strErrType is set,
				// and the table is still returned. Callers can tell that the query failed only
				// from these fields, and other exception types propagate.
				this.strErrMsg = Ex.Message.ToString();
				MessageBox.Show(this.strErrMsg);
				this.strErrType = "System";
			}

			return objDataTable;
		}

		/// <summary>
		/// Splits a comma-separated list of comm types into values. An item may be in single
		/// quotes, where a doubled quote stands for one quote and anything after the closing quote
		/// up to the next comma is dropped. Unquoted items are trimmed. Whitespace and commas
		/// between items are skipped, so no empty unquoted item is produced. For example, "'A''B'
		/// x, Fax" gives A'B and Fax.
		/// </summary>
		private static List<string> ParseCommTypeList(string strList)
		{
			List<string> lstValues = new List<string>();
			int i = 0;
			while (i < strList.Length)
			{
				while (i < strList.Length && (char.IsWhiteSpace(strList[i]) || strList[i] == ',')) i++;
				if (i >= strList.Length) break;
				// Only a quote at the start of an item begins quoted reading; a quote inside an
				// unquoted item is kept as an ordinary character.
				if (strList[i] == '\'')
				{
					System.Text.StringBuilder sbValue = new System.Text.StringBuilder();
					i++;
					while (i < strList.Length)
					{
						if (strList[i] == '\'')
						{
							// A doubled quote adds one quote and reading goes on; a single quote
							// closes the value. An unclosed quote reads to the end of the string.
							if (i + 1 < strList.Length && strList[i + 1] == '\'') { sbValue.Append('\''); i += 2; continue; }
							i++;
							break;
						}
						sbValue.Append(strList[i]);
						i++;
					}
					while (i < strList.Length && strList[i] != ',') i++;
					// A quoted value is added without trimming, so spaces inside the quotes stay,
					// and '' gives an empty value.
					lstValues.Add(sbValue.ToString());
				}
				else
				{
					int intStart = i;
					while (i < strList.Length && strList[i] != ',') i++;
					// An unquoted item runs up to the next comma or the end, and is trimmed of
					// surrounding whitespace.
					lstValues.Add(strList.Substring(intStart, i - intStart).Trim());
				}
			}
			return lstValues;
		}
	}
}

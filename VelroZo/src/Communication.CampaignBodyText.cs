/*
 * Builds and runs one SQL query that returns the ID, body text and start date (SDate) of
 * communication records. The records are filtered by campaign, by the selected staff member,
 * client, job or supplier, and by filter fields held on the Communication instance. FetchBodyText
 * reads shared fields such as strCommType, strDirection, strStatus, strCommStatus, strCommDept,
 * boolHistory and arrColumns. It writes strSQL and intOwnerID, writes strErrMsg and strErrType on
 * a database error, and sets strCommType to empty when it held "All Communications". Conditions
 * are gathered as text fragments and attached to a Communication select; when tasks are wanted,
 * Task rows are either added by UNION or, for a Task, Event or Meeting type, returned in place of
 * communications. Access-right conditions come from GetAccessRightSQL and GetTaskAccessRightSQL,
 * and filter values go in as SQL parameters before the adapter fills a new DataTable.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
    /// <summary>
    /// Summary description for Communication
    /// </summary>
    public partial class Communication
    {
        /// <summary>
        /// Create and populate a DataTable with different 
        /// communication records based on the parameters passed in
        /// </summary>
        /// <param name="strIDType">defines the IN clause for the table/view</param>
        /// <param name="intSelectionID">Contains the ID of the record being accessed</param>
        /// <param name="intLogonUserID">UserID of the person logon</param>
        /// <returns>returns a DataTable with the specified columns or ALL</returns>
        public DataTable FetchBodyText(string strIDType, int intSelectionID, int intLogonUserID, bool boolTaskTableAlso, int intCampaignID, bool boolDataMinePage)
        {


            // Every condition appended to strClauseWhere ends in "and " so the next one can follow
            // directly; the campaign condition added near the end has no trailing "and" and closes
            // the list.
            string strClauseWhere = "";
            // Holds the CommunicationDtl join that the Client, Job and Supplier views need; it
            // stays empty for the other views, so the Where follows the other joins directly.
            string strWhereTask = "";
            // Task access-right condition from GetTaskAccessRightSQL, wrapped in parentheses once
            // fetched so that an OR inside it cannot mix with the AND conditions around it.
            string strTaskAccessRightSQL = "";
            // When non-empty at the end, this holds a Task-only query that replaces the
            // communication query entirely; the UNION branch clears it so that path is not taken
            // there.
            string strTaskUnionSQL = "";


            // Communication access-right condition; it is fetched for every view except a Staff
            // view of the logon user's own record.
            string strAccessRightSQL = "";
            string strOrderBy = "";
            string strTableCommType = "";

            // strBaseTask1SQL ends up holding the UNION half that adds Task rows after the
            // communication query, and strBaseTask2SQL holds that half's joins while it is built.
            string strBaseTask1SQL = "";
            string strBaseTask2SQL = "";
            // strBaseTask3SQL and strBaseTask4SQL play the same roles for the Task-only query and
            // are cleared once it is assembled.
            string strBaseTask3SQL = "";
            string strBaseTask4SQL = "";



            // strSQL and intOwnerID are instance fields, so they keep this call's query text and
            // selection ID after the method returns.
            strSQL = "";

            //initial communication record selection
            intOwnerID = intSelectionID;

            //If without Communication Type is to display for all 
            //communication type "",strCommType is cleared out
            if (strCommType == "All Communications")
                strCommType = "";

            //check if Communication Type has input
            if (strCommType.Trim().Length > 0)
                strClauseWhere = "C.CommType = @CommType and ";
            //if do not have then join the task table also
            else if (boolTaskTableAlso) 
            {
                // build 1st part of sql statement that fetches data from Task table        
                strBaseTask1SQL = " UNION Select T.ID, cast(T.TaskNotes as varchar(8000)) as BodyText, T.StartDateTime as SDate, ";

                // Optional joins are added only for names present in arrColumns, while the
                // CommType and Staff joins are always added, whatever columns are asked for.
                if (arrColumns.IndexOf("CreatedByName") >= 0)
                    strBaseTask2SQL += " Left Join Staff CB on T.CreatedBy = CB.ID ";

                strBaseTask2SQL += " Left Join CommType CT on T.CallTypeID = CT.ID ";

                if (arrColumns.IndexOf("ClientName") >= 0) 
                {
                    strBaseTask2SQL += " Left Join Client CL on T.ClientID = CL.ID ";
                    strBaseTask2SQL += " Left Join Name NCL on NCL.ID = CL.NameID ";
                }

                if (arrColumns.IndexOf("JobName") >= 0)
                    strBaseTask2SQL += " Left Join Job J on T.JobID = J.ID ";

                if (arrColumns.IndexOf("AssignToStaff") >= 0)
                    strBaseTask2SQL += " Left Join Staff SA on T.AssignToID = SA.ID ";

                if (arrColumns.IndexOf("SupplierName") >= 0) 
                {
                    strBaseTask2SQL += " Left Join Supplier SP on T.SupplierID = SP.ID ";
                    strBaseTask2SQL += " Left Join Name NSP on NSP.ID = SP.NameID ";
                }

                //add join on staff table
                strBaseTask2SQL += " Left Join Staff S on T.StaffID = S.ID ";

                // Department is joined through the S alias, so it has to come after the Staff join
                // above.
                if (arrColumns.IndexOf("Department") >= 0)
                    strBaseTask2SQL += " Left Join Department D on S.DeptID = D.ID ";

                //build final sql for task table
                strTaskUnionSQL = strBaseTask1SQL.Trim();
                // Trim drops the trailing space and Substring then drops the comma left after
                // SDate; the leading space of " UNION" is trimmed too, which is why a space is put
                // back when this half is appended at the end.
                strTaskUnionSQL = strTaskUnionSQL.Substring(0, strTaskUnionSQL.Length - 1);

                // An empty result means no task restriction; a non-empty one is parenthesized
                // before later code ANDs it in.
                strTaskAccessRightSQL = GetTaskAccessRightSQL(intLogonUserID);

                //add parantheses around condition
                if (strTaskAccessRightSQL != "")
                    strTaskAccessRightSQL = "(" + strTaskAccessRightSQL + ")";

                // The union half now reads "UNION Select T.ID, ..., T.StartDateTime as SDate From
                // Task T" plus its joins, with no Where; each view adds its own Where either right
                // below or in the selection section further down.
                strBaseTask1SQL = strTaskUnionSQL + " From Task T " + strBaseTask2SQL;
                // All Communications, Communications History and Campaign take the task access
                // right here; Staff, Client, Job and Supplier add it after their ID below.
                if ((strIDType == "All Communications" || strIDType == "Communications History" || strIDType == "Campaign") && strTaskAccessRightSQL.Length > 0) strBaseTask1SQL = strBaseTask1SQL + " Where " + strTaskAccessRightSQL;

                // Clearing strTaskUnionSQL matters, because later code treats a non-empty
                // strTaskUnionSQL as the Task-only query and would replace the communication query
                // with it.
                strTaskUnionSQL = "";
                strBaseTask2SQL = "";
            }

            
            //if task type specified then do it for task table instead of communication table
            if (strCommType == "Task" || strCommType == "Event" || strCommType == "Meeting") {

                // build 1st part of sql statement that fetches data from Task table        
                strBaseTask3SQL = "Select  T.ID, cast(T.TaskNotes as varchar(8000)) as BodyText, T.StartDateTime as SDate, ";

                // This branch runs instead of the UNION branch, since a non-empty strCommType
                // skipped that branch above; the resulting query filters T.TaskType by the same
                // @CommType value.
                if (arrColumns.IndexOf("CreatedByName") >= 0)
                    strBaseTask4SQL += " Left Join Staff CB on T.CreatedBy = CB.ID ";

                strBaseTask4SQL += " Left Join CommType CT on T.CallTypeID = CT.ID ";

                if (arrColumns.IndexOf("ClientName") >= 0) 
                {
                    strBaseTask4SQL += " Left Join Client CL on T.ClientID = CL.ID ";
                    strBaseTask4SQL += " Left Join Name NCL on NCL.ID = CL.NameID ";
                }

                if (arrColumns.IndexOf("JobName") >= 0)
                    strBaseTask4SQL += " Left Join Job J on T.JobID = J.ID ";

                if (arrColumns.IndexOf("AssignToStaff") >= 0)
                    strBaseTask4SQL += " Left Join Staff SA on T.AssignToID = SA.ID ";

                if (arrColumns.IndexOf("SupplierName") >= 0) 
                {
                    strBaseTask4SQL += " Left Join Supplier SP on T.SupplierID = SP.ID ";
                    strBaseTask4SQL += " Left Join Name NSP on NSP.ID = SP.NameID ";
                }

                //add join on staff table
                strBaseTask4SQL += " Left Join Staff S on T.StaffID = S.ID ";

                if (arrColumns.IndexOf("Department") >= 0)
                    strBaseTask4SQL += " Left Join Department D on S.DeptID = D.ID ";

                //build final sql for task table
                strTaskUnionSQL = strBaseTask3SQL.Trim();
                strTaskUnionSQL = strTaskUnionSQL.Substring(0, strTaskUnionSQL.Length - 1);

                // Same access-right handling as the UNION branch; the condition is applied just
                // below for the listed views and later, beside their IDs, for Client, Job and
                // Supplier.
                strTaskAccessRightSQL = GetTaskAccessRightSQL(intLogonUserID);
                if (strTaskAccessRightSQL != "") strTaskAccessRightSQL = "(" + strTaskAccessRightSQL + ")";
                // Unlike the UNION half, this query already has a WHERE, so every later task
                // condition joins with AND; for a Meeting type and a Client ID of 42 it continues
                // "WHERE T.TaskType = @CommType AND T.ClientID = 42 AND (...)".
                strTaskUnionSQL = strTaskUnionSQL + " From Task T " + strBaseTask4SQL + " WHERE T.TaskType = @CommType";
                // Staff takes the staff member's own tasks and, with All Communications,
                // Communications History and Campaign, the task access right here; Client, Job and
                // Supplier add theirs with their ID below.
                if (strIDType == "Staff") strTaskUnionSQL = strTaskUnionSQL + " AND T.StaffID = @SelectionID";
                if ((strIDType == "Staff" || strIDType == "All Communications" || strIDType == "Communications History" || strIDType == "Campaign") && strTaskAccessRightSQL.Length > 0) strTaskUnionSQL = strTaskUnionSQL + " AND " + strTaskAccessRightSQL;

                // Only strTaskUnionSQL survives this block, and its non-empty value is what later
                // selects the Task-only path.
                strBaseTask3SQL = "";
                strBaseTask4SQL = "";
            }

            // An empty filter field adds no condition; values are referenced as parameters and
            // supplied when the command is built.
            if (strDirection.Trim().Length > 0)
                strClauseWhere = strClauseWhere + "C.Direction = @Direction and ";

            if (strStatus.Trim().Length > 0) 
            {
                // A Sent filter also matches communications whose Status is an empty string.
                if (strStatus == "Sent")
                    strClauseWhere = strClauseWhere + "C.Status in ('',@Status) and ";
                else
                    strClauseWhere = strClauseWhere + "C.Status = @Status and ";
            }

            if (strCommStatus.Trim().Length > 0) 
            {
                // "All" adds no status condition; "Not Completed" keeps rows whose CommStatus
                // description is anything but Completed, including rows with no status, and any
                // other value must match the description exactly.
                if (strCommStatus != "All")
                {
                    if (strCommStatus == "Not Completed")
                        strClauseWhere += "(CS.Description != 'Completed' or CS.Description is null) and "; ;
                    if (strCommStatus != "Not Completed")
                        strClauseWhere = strClauseWhere + "CS.Description = @CommStatus and ";
                }
            }

            if (strIDType == "All Communications") 
            {
                // The department filter applies only to All Communications with no communication
                // type chosen; "all" in any letter case or a blank value means no filter, and D is
                // the department of the communication's staff member.
                if (strCommDept.Trim().ToUpper() != "ALL" && strCommDept.Trim() != "" && strCommType == "")
                {
                    strClauseWhere = strClauseWhere + "D.Description=@CommDept and ";
                }
            }
   
            // only 1 ID is being pass into this function therefore the sql IN is 
            // different
            if (strIDType == "Campaign" || strIDType == "Client" || strIDType == "Job" || 
                strIDType == "Supplier" || strIDType == "All Communications" )
                strClauseWhere = strClauseWhere + "((C.StaffID = " + intLogonUserID.ToString() + 
                              " ) or (C.StaffID <> " + intLogonUserID.ToString() + 
                              " and CT.Description <> 'Private') or CT.Description is null) and ";
            // The clause just above lets the Campaign, Client, Job, Supplier and All
            // Communications views show every row of the logon user, rows of others unless their
            // CommType is Private, and rows with no CommType; a Staff view of someone else drops
            // every Private row, while a Staff view of oneself keeps them.
            if (strIDType == "Staff")
            {
                if (intSelectionID != intLogonUserID)
                {
                    strClauseWhere = strClauseWhere + "(CT.Description <> 'Private' or CT.Description is null) and ";
                }
            }

            if (strIDType == "All Communications" || strIDType == "Communications History")
            {
                // A communication counts as history only when its owner marked it and, if it is
                // assigned to another staff member, that assignee marked it too; the else branch
                // keeps rows the owner has not marked, or rows assigned to another staff member
                // who has not marked them.
                if (boolHistory)
                    strClauseWhere = strClauseWhere + "C.History = 'Yes' and (C.AssignToHistory = 'Yes' or C.AssignToID=0 or C.AssignToID=C.StaffID)  and ";
                else
                    strClauseWhere = strClauseWhere + " ((C.History <> 'Yes' or C.History is null) or (C.StaffID<>C.AssignToID and C.AssignToID<>0 and ( C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) and ";

            }
               
            // if staff specified then no need for access right sql (So it can display private comm)
            if (strIDType == "Staff" && intSelectionID == intLogonUserID)
            {
            }
            //if logon person is not the same as who it was trying to obtain then use access right
            else 
            {
                // Any view other than a Staff view of one's own record ANDs in the condition
                // returned by GetAccessRightSQL, and an empty result adds nothing.
                strAccessRightSQL = GetAccessRightSQL(intLogonUserID);

                if (strAccessRightSQL.Trim().Length > 0)
                {
                    strClauseWhere = strClauseWhere + strAccessRightSQL + " and ";
                    strAccessRightSQL = "";
                }
            }

            // All Communications has no selection filter; the other views add their own below, and
            // views such as Communications History or Campaign add nothing in this section.
            if (strIDType != "All Communications")
            {
                if (strIDType == "Staff")
                {
                    // A Staff view covers communications owned by the selected staff member and
                    // those assigned to them, each judged by its own history flag; in the
                    // non-history case assigned rows count only when the assignee is not also the
                    // owner.
                    if (boolHistory)
                        strClauseWhere = strClauseWhere + " ((C.StaffID = @SelectionID and C.History='Yes') or (C.AssignToID = " + intSelectionID.ToString() + "  and C.AssignToHistory='Yes')) and ";
                    else
                        strClauseWhere = strClauseWhere + " ((C.StaffID = @SelectionID and (C.History <> 'Yes' or C.History is null)) or (C.AssignToID = " + intSelectionID.ToString() + " and C.StaffId<>C.AssignToID and C.AssignToID<>0 and (C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) and ";
                    // With tasks unioned in, the task half takes only this staff member's tasks,
                    // under the task access right.
                    if (strBaseTask1SQL.Length > 0) strBaseTask1SQL = strBaseTask1SQL + " Where T.StaffID = @SelectionID";
                    if (strBaseTask1SQL.Length > 0 && strTaskAccessRightSQL.Length > 0) strBaseTask1SQL = strBaseTask1SQL + " AND " + strTaskAccessRightSQL;
                } 
                if (strIDType == "Client") {
                    // Client rows match through a CommunicationDtl link of a client link type or
                    // through the communication's own ClientID; the detail join is kept in
                    // strWhereTask and placed after the other joins.
                    strClauseWhere +=" (CDtl.LinkID = @SelectionID or C.ClientID = @SelectionID) and ";
                    strWhereTask = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and (CDtl.LinkType = 'Client/Prospects/Contacts' or CDtl.LinkType = 'Client Contact') ";
 
                    // The Task-only query already has WHERE, so each Client condition is added
                    // with AND, and its status filter mirrors the communication one but tests
                    // T.TaskStatus directly.
                    if (strTaskUnionSQL.Length > 0) 
                    {
                        strTaskUnionSQL = strTaskUnionSQL + " AND T.ClientID =  " + intSelectionID.ToString();

                        if (strTaskAccessRightSQL.Length > 0)
                            strTaskUnionSQL = strTaskUnionSQL + " AND " + strTaskAccessRightSQL;

                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strTaskUnionSQL += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) "; ;
                                if (strCommStatus != "Not Completed")
                                    strTaskUnionSQL = strTaskUnionSQL + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                    }

                    // The Task-only query gets its own Order By here, because the Order By near
                    // the end is added only on the communication path.
                    if (arrColumns.IndexOf("StartDate") >= 0)
                    {
                        if (strTaskUnionSQL.Length > 0)
                            strTaskUnionSQL += " Order By T.StartDateTime Desc ";
                    }

                    if (strBaseTask1SQL.Length > 0) 
                    {
                        // The union half has no Where yet for a Client view, so this starts it;
                        // for ID 42 it becomes "Where T.ClientID = 42 AND (...)", with the ID
                        // written into the text rather than passed as @SelectionID.
                        strBaseTask1SQL = strBaseTask1SQL + " Where T.ClientID =  " + intSelectionID.ToString();

                        if (strTaskAccessRightSQL.Length > 0)
                            strBaseTask1SQL = strBaseTask1SQL + " AND " + strTaskAccessRightSQL;

                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strBaseTask1SQL += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) "; ;
                                if (strCommStatus != "Not Completed")
                                    strBaseTask1SQL = strBaseTask1SQL + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                    }
                }
                if (strIDType == "Job")
                {
                    // A Job view also takes client-linked detail rows, but only those whose detail
                    // JobID equals the selected job, a check the join condition below writes in as
                    // text.
                    strClauseWhere = strClauseWhere + " (CDtl.LinkID = @SelectionID or C.JobID = @SelectionID or CDtl.JobID = @SelectionID) and ";
                    strWhereTask = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and ((CDtl.LinkType = 'Job' or CDtl.LinkType = 'Job Contact') or ((CDtl.LinkType = 'Client/Prospects/Contacts' or CDtl.LinkType = 'Client Contact') and CDtl.JobID = "+intSelectionID.ToString()+"))";


                    if (strTaskUnionSQL.Length > 0) 
                    {
                        // Same task conditions as the Client view, keyed on T.JobID.
                        strTaskUnionSQL = strTaskUnionSQL + " AND T.JobID =  " + intSelectionID.ToString();

                        if (strTaskAccessRightSQL.Length > 0)
                            strTaskUnionSQL = strTaskUnionSQL + " AND " + strTaskAccessRightSQL;

                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strTaskUnionSQL += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) "; ;
                                if (strCommStatus != "Not Completed")
                                    strTaskUnionSQL = strTaskUnionSQL + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                    }

                    if (arrColumns.IndexOf("StartDate") >= 0)
                    {
                        if (strTaskUnionSQL.Length > 0)
                            strTaskUnionSQL += " Order By T.StartDateTime Desc ";
                    }
                    // Union half for a Job view, started with its own Where as for Client.
                    if (strBaseTask1SQL.Length > 0) 
                    {
                        strBaseTask1SQL = strBaseTask1SQL + " Where T.JobID =  " + intSelectionID.ToString();

                        if (strTaskAccessRightSQL.Length > 0)
                            strBaseTask1SQL = strBaseTask1SQL + " AND " + strTaskAccessRightSQL;

                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strBaseTask1SQL += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) "; ;
                                if (strCommStatus != "Not Completed")
                                    strBaseTask1SQL = strBaseTask1SQL + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                    }
                }
                if (strIDType == "Supplier")
                {
                    // Supplier follows the Client pattern, with supplier link types and
                    // T.SupplierID.
                    strClauseWhere = strClauseWhere + " (CDtl.LinkID = @SelectionID or C.SupplierID = @SelectionID) and ";
                    strWhereTask = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and (CDtl.LinkType = 'Supplier' or CDtl.LinkType = 'Supplier Contact') ";

                    if (strTaskUnionSQL.Length > 0) 
                    {
                        strTaskUnionSQL = strTaskUnionSQL + " AND T.SupplierID =  " + intSelectionID.ToString();

                        if (strTaskAccessRightSQL.Length > 0)
                            strTaskUnionSQL = strTaskUnionSQL + " AND " + strTaskAccessRightSQL;

                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strTaskUnionSQL += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) "; ;
                                if (strCommStatus != "Not Completed")
                                    strTaskUnionSQL = strTaskUnionSQL + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                    }

                    if (arrColumns.IndexOf("StartDate") >= 0)
                    {
                        if (strTaskUnionSQL.Length > 0)
                            strTaskUnionSQL += " Order By T.StartDateTime Desc ";
                    }
                    // Union half for a Supplier view, started with its own Where as for Client.
                    if (strBaseTask1SQL.Length > 0) 
                    {
                        strBaseTask1SQL = strBaseTask1SQL + " Where T.SupplierID =  " + intSelectionID.ToString();

                        if (strTaskAccessRightSQL.Length > 0)
                            strBaseTask1SQL = strBaseTask1SQL + " AND " + strTaskAccessRightSQL;

                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strBaseTask1SQL += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) "; ;
                                if (strCommStatus != "Not Completed")
                                    strBaseTask1SQL = strBaseTask1SQL + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                    }
                }
            }

            // The table is created before the try, so a caught SQL error still returns a DataTable
            // rather than null.
            DataTable dtCommunication = new DataTable();
            strTableCommType = "";

            // A Memo type reads its text from C.Body and every other type from C.BodyText; both
            // come back under the BodyText name, matching the task halves.
            if (strCommType == "Memo")
                strSQL = "SELECT  C.ID, C.Body as BodyText, C.StartDate as SDate, ";
            else
                strSQL = "SELECT  C.ID, C.BodyText as BodyText, C.StartDate as SDate, ";

            // As for tasks, optional joins follow the names in arrColumns; the select list itself
            // stays ID, BodyText and SDate.
            if (arrColumns.IndexOf("CreatedByName") >= 0)
                strTableCommType += " Left Join Staff CB on C.CreatedBy = CB.ID ";

            // The CommType, CommStatus, Staff and Department joins are always present because the
            // private, status and department conditions refer to CT, CS and D.
            strTableCommType += " Left Join CommType CT on C.CallTypeID = CT.ID ";

            if (arrColumns.IndexOf("ClientName") >= 0) 
            {
                strTableCommType += " Left Join Client CL on C.ClientID = CL.ID ";
                strTableCommType += " Left Join Name NCL on NCL.ID = CL.NameID ";
            }

            if (arrColumns.IndexOf("JobName") >= 0)
                strTableCommType += " Left Join Job J on C.JobID = J.ID ";

            if (arrColumns.IndexOf("CampaignName") >= 0)
                strTableCommType += " Left Join Campaign CA on C.CampaignID = CA.ID ";

            strTableCommType += " Left Join CommStatus CS on C.StatusID = CS.ID ";
            
            if (arrColumns.IndexOf("AssignToStaff") >= 0)
                strTableCommType += " Left Join Staff AT on C.AssignToID = AT.ID ";

            if (arrColumns.IndexOf("SupplierName") >= 0) 
            {
                strTableCommType += " Left Join Supplier SP on C.SupplierID = SP.ID ";
                strTableCommType += " Left Join Name NSP on NSP.ID = SP.NameID ";
            }

            strTableCommType += " Left Join Staff S on C.StaffID = S.ID ";
            strTableCommType += " Left Join Department D on S.DeptID = D.ID ";

            // if datamine page load then only upload those in communication that are in comm dtl
            if (boolDataMinePage)
                strClauseWhere = strClauseWhere + " (C.ID in (Select  CommID from CommunicationDtl) and (C.CampaignID=@CampID)and (C.CampaignID<> 0)) ";
            else
                strClauseWhere = strClauseWhere + " (C.ID not in (Select  CommID from CommunicationDtl) and (C.CampaignID=@CampID)and (C.CampaignID<> 0)) ";

            // The campaign condition appended just above must stay the last condition of
            // strClauseWhere, because it follows the "and"-terminated fragments. The UNION text,
            // if any, must come after it.
            strSQL = strSQL.Trim();
            // Drops the comma after SDate, as done for the task selects.
            strSQL = strSQL.Substring(0, strSQL.Length - 1);

            strSQL = strSQL + " " + strOrderBy + " From Communication C " + strTableCommType;
            // The order is joins, then the optional CommunicationDtl join, then Where with
            // strClauseWhere, which always ends with the campaign condition.
            strSQL = strSQL + strWhereTask + " Where " + strClauseWhere;
            strTableCommType = "";

            strSQL = strSQL.Trim();
            int intLength = strSQL.Length;
         
            if (strSQL.Substring(intLength - 3, 3) == "and")
                strSQL = strSQL.Substring(0, strSQL.Length - 3);


            // A Task-only query replaces the whole communication query, so the campaign, datamine
            // and communication filters do not apply to it, and a Staff view gets no Order By
            // there.
            if (strTaskUnionSQL.Length > 0)
            {
                strSQL = strTaskUnionSQL;
            }
            else 
            {
                // Otherwise the UNION half, if built, follows the campaign condition, and UNION
                // removes duplicate rows across both halves.
                if (strBaseTask1SQL.Length > 0)
                    strSQL = strSQL + " " + strBaseTask1SQL;
                // One Order By ends the statement, after the campaign clause or the task half of
                // the UNION; SDate names the result column of either.
                if (strIDType != "All Communications" && arrColumns.IndexOf("StartDate") >= 0)
                    strSQL += " Order By SDate Desc ";
            }


            try 
            {
                SqlDataAdapter objAdapter = new SqlDataAdapter();
                // SqlDataAdapter.Fill opens a closed connection and closes it again afterwards, so
                // closing first leaves the connection closed once the fill is done.
                if (objConnection.State != ConnectionState.Closed)
                    objConnection.Close();
                objAdapter.SelectCommand = new SqlCommand(strSQL, objConnection);
                //set timeout to 300 (default is 30)
                objAdapter.SelectCommand.CommandTimeout = 300;

                //sql command if any of the id is passed in add @SelectionID and param to it  
                if (strIDType != "All Communications") 
                {
                    // @SelectionID is supplied for every view but All Communications, whose query
                    // text does not use it.
                    objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
                    objAdapter.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
                }

              //  add sql parameter in for campaign id
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@CampID", SqlDbType.Int));
                // @CampID is always added because the campaign condition is always part of the
                // communication query; the filter parameters below are supplied even when the text
                // does not refer to them.
                objAdapter.SelectCommand.Parameters["@CampID"].Value = intCampaignID;

                //add sql parameters for the filter values
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@CommType", SqlDbType.NVarChar));
                objAdapter.SelectCommand.Parameters["@CommType"].Value = strCommType.Trim();
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@Direction", SqlDbType.NVarChar));
                objAdapter.SelectCommand.Parameters["@Direction"].Value = strDirection.Trim();
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@Status", SqlDbType.NVarChar));
                objAdapter.SelectCommand.Parameters["@Status"].Value = strStatus.Trim();
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@CommStatus", SqlDbType.NVarChar));
                objAdapter.SelectCommand.Parameters["@CommStatus"].Value = strCommStatus.Trim();
                objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@CommDept", SqlDbType.NVarChar));
                objAdapter.SelectCommand.Parameters["@CommDept"].Value = (strCommDept ?? "").Trim();

                //add record to the data table
                objAdapter.Fill(dtCommunication);

            }
            catch (System.Data.SqlClient.SqlException SqlErrExec) 
            {
                // Only SqlException is caught; its message is stored in strErrMsg and shown in a
                // message box, strErrType becomes System, and other exceptions reach the caller.
                strErrMsg = SqlErrExec.Message.ToString();
                System.Windows.Forms.MessageBox.Show(strErrMsg);
                strErrType = "System";
            }

            // An empty table can mean either no matching rows or a caught SQL error recorded in
            // strErrMsg and strErrType.
            return dtCommunication;
            
        }
       
    }
}

/*
 * Builds one SQL Server query for a communications grid, runs it and returns the loaded rows as a
 * DataTable. Filter settings are read from instance fields of the Communication class, and
 * arrColumns decides which grid columns are selected; each requested column adds a select item
 * and, where needed, a LEFT JOIN. Conditions collect in strWhere, each ending in "and ", and the
 * scope branches then add the ID match and an optional Order By. Tasks enter in one of two ways:
 * unioned after the communication SELECT when no type filter is set, or replacing it outright for
 * the task-like types, so the Task and Communication column lists must line up by position. The
 * method also writes instance state: strCommType, strSQL, intOwnerID and, on a SQL error,
 * strErrMsg and strErrType.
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
        /// Builds and runs one SELECT for the communications grid, and returns whatever rows it
        /// loads. strIDType picks the scope: "Staff", "Client", "Job", "Supplier", "All
        /// Communications" or "Communications History". The filter settings come from instance
        /// fields. The returned table is empty if the query fails.
        /// </summary>
        public System.Data.DataTable FetchGridData(string strIDType, int intSelectionID, int intLogonUserID, bool boolTaskTableAlso, bool boolShowLinkComm, bool boolHideDuplicates)
        {
            // The string locals are build buffers. strWhere gathers the communication conditions.
            // strTaskTable and strAlsoTable hold the select list and join list of whichever SELECT
            // is being built, and are reused for each one. strSQLQry holds the unioned task half,
            // and strTaskQuery holds the task-only query that replaces everything. strOrderBy
            // carries the CLID and FolderID select items for the linked scopes, and strAddLink
            // carries the CommunicationDtl join.
            string strWhere = "";
            string strOrderBy = "";
            string strAddLink = "";
            string strTaskTable = "";
            string strTaskAccessRight = "";
            string strAlsoTable = "";
            string strTaskQuery = "";
            string strSQLQry = "";
            string strLinkIds = "";
            string strDSQL = "";
            string strFilterTask = "";
            // lstCommTypes stays empty unless a list scope parses a type list. The binding loop
            // near the end adds one parameter per entry, in the same index order as the names
            // generated below.
            List<string> lstCommTypes = new List<string>();

            // The linked IDs are only used by the "Client" scope when linked clients are shown.
            if (boolShowLinkComm) strLinkIds = GetLinkedIDs(intSelectionID);

            // strSQL is an instance field. It is reset here, and after the call it holds the exact
            // text that was executed.
            strSQL = "";
            // intOwnerID records the selected ID on the instance; this method does not read it
            // again.
            intOwnerID = intSelectionID;

            // "All Communications" means no type filter, so it is cleared to the empty string.
            if (strCommType == "All Communications") strCommType = "";

            // A non-empty type filter adds a CommType condition and skips the task UNION entirely,
            // so boolTaskTableAlso only has an effect when no type is chosen. The "All
            // Communications" value emptied just above stays emptied in the field for later calls.
            if (strCommType.Trim().Length > 0)
            {
                // These two scopes accept a list of types. Each parsed value gets its own
                // parameter; for example, two types become "C.CommType in
                // (@CommTypeIn0,@CommTypeIn1)".
                if (strIDType == "All Communications" || strIDType == "Communications History")
                {
                    // ParseCommTypeList splits the trimmed field into separate values. Each value
                    // becomes its own parameter rather than being inlined into the SQL.
                    lstCommTypes = ParseCommTypeList(strCommType.Trim());
                    List<string> lstNames = new List<string>();
                    // For example, three parsed types yield @CommTypeIn0, @CommTypeIn1 and
                    // @CommTypeIn2, which the binding loop near the end fills in the same order.
                    for (int i = 0; i < lstCommTypes.Count; i++) lstNames.Add("@CommTypeIn" + i.ToString());
                    // The condition is assigned, not appended, because strWhere is still empty
                    // here; every later piece is appended after it.
                    strWhere = "C.CommType in (" + string.Join(",", lstNames) + ") and ";
                }
                else
                    strWhere = "C.CommType = @CommType and ";
            }
            else
            {
                // include Task in Email history
                if (boolTaskTableAlso)
                {
                    // This SELECT becomes the second half of a UNION with the communication SELECT
                    // built further down. UNION pairs columns by position, not by name, so every
                    // column added here must match, in count and order, what the communication
                    // SELECT adds for the same arrColumns.
                    strTaskTable = " UNION Select T.ID, T.StaffID, T.ClientID, T.JobID,  0 as CampaignID, 0 as CampaignValue,T.StartDateTime as SDate,T.SupplierID, '' as MessageID, ";
                    strTaskTable = strTaskTable + "'' as Direction, T.TaskPriority as Priority, 'N' as HasAttachment, T.TaskType as CommType, ";
                    strTaskTable = strTaskTable + "Completed1 = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, ";
                    strTaskTable = strTaskTable + "'' as ToAddress1, T.DraftActual Status, 'Y' as ReadFlag1, ";
                    // FolderID goes into the task half for Staff and All Communications only,
                    // matching the communication SELECT, which selects C.FolderID for just those
                    // two scopes. Communications History gets no FolderID in either half.
                    if (strIDType == "Staff" || strIDType == "All Communications") strTaskTable = strTaskTable + "T.FolderID, ";
                    // From here on, each optional column is added only when its name is in
                    // arrColumns. IndexOf returns -1 for a missing name, so "not less than zero"
                    // means requested. Columns that have no Task equivalent are filled with blank
                    // literals, so the count still matches the communication SELECT.
                    if (!(arrColumns.IndexOf("CommType1") < 0))
                    {
                        strTaskTable = strTaskTable + "T.TaskType as CommType1, ";
                    }
                    if (!(arrColumns.IndexOf("StartDate") < 0))
                    {
                        strTaskTable = strTaskTable + "T.StartDateTime as StartDate, ";
                    }
                    if (!(arrColumns.IndexOf("Contact") < 0))
                    {
                        strTaskTable = strTaskTable + "T.ContactName as Contact, ";
                    }
                    if (!(arrColumns.IndexOf("CreatedByName") < 0))
                    {
                        strTaskTable = strTaskTable + "CB.Name as CreatedByName, ";
                        // strAlsoTable collects the joins for the task half. A join is added
                        // together with the column that reads from it, so an unrequested column
                        // adds no join.
                        strAlsoTable = strAlsoTable + " Left Join Staff CB on T.CreatedBy = CB.ID ";
                    }
                    if (!(arrColumns.IndexOf("MailSize") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as MailSize, ";
                    }
                    if (!(arrColumns.IndexOf("Published") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as Published, ";
                    }
                    if (!(arrColumns.IndexOf("Subject") < 0))
                    {
                        strTaskTable = strTaskTable + "T.TaskDesc as Subject, ";
                    }
                    if (!(arrColumns.IndexOf("EndDate") < 0))
                    {
                        strTaskTable = strTaskTable + "T.EndDateTime as EndDate, ";
                    }
                    if (!(arrColumns.IndexOf("FromAddress") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as FromAddress, ";
                    }
                    if (!(arrColumns.IndexOf("ToAddress") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as ToAddress, ";
                    }
                    if (!(arrColumns.IndexOf("CCAddress") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as CCAddress, ";
                    }
                    if (!(arrColumns.IndexOf("BCCAddress") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as BCCAddress, ";
                    }
                    if (!(arrColumns.IndexOf("ReadFlag") < 0))
                    {
                        strTaskTable = strTaskTable + "'Y' as ReadFlag, ";
                    }

                    if (!(arrColumns.IndexOf("DocumentFile") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as DocumentFile, ";
                    }
                    if (!(arrColumns.IndexOf("Stage") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as Stage, ";
                    }
                    if (!(arrColumns.IndexOf("Weighting") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as Weighting, ";
                    }
                    if (!(arrColumns.IndexOf("CallType") < 0))
                    {
                        strTaskTable = strTaskTable + "CT.Description as CallType, ";
                    }
                    strAlsoTable = strAlsoTable + " Left Join CommType CT on T.CallTypeID = CT.ID ";
                    if (!(arrColumns.IndexOf("Completed") < 0))
                    {
                        strTaskTable = strTaskTable + "Completed = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, ";
                    }
                    if (!(arrColumns.IndexOf("CompletedOn") < 0))
                    {
                        strTaskTable = strTaskTable + "T.EndDateTime as CompletedOn, ";
                    }
                    if (!(arrColumns.IndexOf("OtherRef") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as OtherRef, ";
                    }
                    if (!(arrColumns.IndexOf("CallNumber") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as CallNumber, ";
                    }
                    if (!(arrColumns.IndexOf("CallBackNumber") < 0))
                    {
                        strTaskTable = strTaskTable + "'' as CallBackNumber, ";
                    }
                    if (!(arrColumns.IndexOf("StaffName") < 0))
                    {
                        strTaskTable = strTaskTable + "S.Name as StaffName, ";
                    }
                    if (!(arrColumns.IndexOf("ClientName") < 0))
                    {
                        // ClientName joins CL, and the LeadStaff, Partner and Manager blocks below
                        // rely on that join when they test for ClientName.
                        strTaskTable = strTaskTable + "NCL.Name as ClientName, ";
                        strAlsoTable = strAlsoTable + " Left Join Client CL on T.ClientID = CL.ID ";
                        strAlsoTable = strAlsoTable + " Left Join Name NCL on NCL.ID = CL.NameID ";
                    }
                    // Lead staff comes from the Client row. CL is joined here only when ClientName
                    // did not already join it, because joining CL twice under one alias would
                    // break the query.
                    if ((arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0) && arrColumns.IndexOf("ClientName") >= 0)
                    {
                        // In this branch CL already exists from ClientName, so only LDS is joined.
                        // LeadStaff and LeadStaffCode are selected as a pair when either one is
                        // requested, and the communication SELECT does the same, which keeps the
                        // pair in step across the UNION.
                        strTaskTable = strTaskTable + " LDS.Name as LeadStaff,LDS.Code as LeadStaffCode, ";
                        strAlsoTable = strAlsoTable + " Left Join Staff LDS on CL.LeadStaffID = LDS.ID ";
                    }
                    else if (arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0)
                    {
                        // Here CL has not been joined yet, so it is added before LDS, which reads
                        // CL.LeadStaffID.
                        strTaskTable = strTaskTable + " LDS.Name as LeadStaff,LDS.Code as LeadStaffCode, ";
                        strAlsoTable = strAlsoTable + " Left Join Client CL on T.ClientID = CL.ID ";
                        strAlsoTable = strAlsoTable + " Left Join Staff LDS on CL.LeadStaffID = LDS.ID ";
                    }

                    // CL is already present if ClientName or LeadStaff/LeadStaffCode was
                    // requested. Otherwise this branch joins it.
                    if ((arrColumns.IndexOf("Partner") >= 0 || arrColumns.IndexOf("PartnerCode") >= 0) && (arrColumns.IndexOf("ClientName") >= 0 ||
                        arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0))
                    {
                        strTaskTable = strTaskTable + " PART.Name as Partner,PART.Code as PartnerCode, ";
                        strAlsoTable = strAlsoTable + " Left Join Staff PART on CL.PartnerID = PART.ID ";
                    }
                    else if (arrColumns.IndexOf("Partner") >= 0 || arrColumns.IndexOf("PartnerCode") >= 0)
                    {
                        strTaskTable = strTaskTable + " PART.Name as Partner,PART.Code as PartnerCode, ";
                        strAlsoTable = strAlsoTable + " Left Join Client CL on T.ClientID = CL.ID ";
                        strAlsoTable = strAlsoTable + " Left Join Staff PART on CL.PartnerID = PART.ID ";
                    }

                    // Also requesting Partner or PartnerCode counts as CL already being joined,
                    // because the Partner branch above always joins it.
                    if (((arrColumns.IndexOf("Manager") >= 0 || arrColumns.IndexOf("ManagerCode") >= 0) && (arrColumns.IndexOf("ClientName") >= 0 ||
                        arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0)) || arrColumns.IndexOf("Partner") >= 0 ||
                        arrColumns.IndexOf("PartnerCode") >= 0)
                    {
                        // Example: with Partner and Manager requested but neither ClientName nor
                        // LeadStaff, the Partner else-branch joins CL. This first branch then
                        // matches on Partner, so only MAN is joined and CL appears once.
                        strTaskTable = strTaskTable + " MAN.Name as Manager,MAN.Code as ManagerCode, ";
                        strAlsoTable = strAlsoTable + " Left Join Staff MAN on CL.ManagerID = MAN.ID ";
                    }
                    else if (arrColumns.IndexOf("Manager") >= 0 || arrColumns.IndexOf("ManagerCode") >= 0)
                    {
                        strTaskTable = strTaskTable + " MAN.Name as Manager,MAN.Code as ManagerCode, ";
                        strAlsoTable = strAlsoTable + " Left Join Client CL on T.ClientID = CL.ID ";
                        strAlsoTable = strAlsoTable + " Left Join Staff MAN on CL.ManagerID = MAN.ID ";
                    }

                    if (!(arrColumns.IndexOf("JobName") < 0))
                    {
                        strTaskTable = strTaskTable + "J.Name as JobName, ";
                        // JobName joins Job on the task's JobID, in step with the communication
                        // SELECT's join on C.JobID.
                        strAlsoTable = strAlsoTable + " Left Join Job J on T.JobID = J.ID ";
                    }
                    if (!(arrColumns.IndexOf("CampaignName") < 0))
                    {
                        // Tasks have no campaign, so a blank CampaignName keeps the column
                        // position filled.
                        strTaskTable = strTaskTable + "'' as CampaignName, ";
                    }
                    // CommStatus is always selected, to keep the UNION column count fixed.
                    strTaskTable = strTaskTable + "T.TaskStatus as CommStatus, ";
                    // This SELECT uses the alias SA for AssignToStaff while the communication
                    // SELECT uses AT. The UNION pairs columns by position, so only the output name
                    // and slot have to agree.
                    if (!(arrColumns.IndexOf("AssignToStaff") < 0))
                    {
                        strTaskTable = strTaskTable + "SA.Name as AssignToStaff, ";
                        strAlsoTable = strAlsoTable + " Left Join Staff SA on T.AssignToID = SA.ID ";
                    }
                    if (!(arrColumns.IndexOf("SupplierName") < 0))
                    {
                        strTaskTable = strTaskTable + "NSP.Name as SupplierName, ";
                        strAlsoTable = strAlsoTable + " Left Join Supplier SP on T.SupplierID = SP.ID ";
                        strAlsoTable = strAlsoTable + " Left Join Name NSP on NSP.ID = SP.NameID ";
                    }
                    if (!(arrColumns.IndexOf("TaskRemind") < 0))
                    {
                        strTaskTable = strTaskTable + "T.TaskRemind, ";
                    }
                    if (!(arrColumns.IndexOf("RemindTime") < 0))
                    {
                        strTaskTable = strTaskTable + "T.RemindTime, ";
                    }
                    if (!(arrColumns.IndexOf("IncidentNo") < 0))
                    {
                        strTaskTable = strTaskTable + " '' as IncidentNo, ";
                    }
                    // The task half must supply Department in every case, because the
                    // communication SELECT selects D.Description as Department whether or not it
                    // was requested. When it is not requested, this blank placeholder takes that
                    // position, right after IncidentNo.
                    if (!(arrColumns.IndexOf("Department") >= 0))
                        strTaskTable = strTaskTable + "'' as Department, ";
                    // S is always joined because StaffName and the Department join both read from
                    // it.
                    strAlsoTable = strAlsoTable + " Left Join Staff S on T.StaffID = S.ID ";
                    if (!(arrColumns.IndexOf("Department") < 0))
                    {
                        strTaskTable = strTaskTable + "D.Description as Department, ";
                        strAlsoTable = strAlsoTable + " Left Join Department D on S.DeptID = D.ID ";
                    }
                    // Tasks have no notes and no link owner, so Notes is blank and CLID is 0 here.
                    // The Staff and All Communications SELECTs have FolderID after ReadFlag1 and no
                    // CLID; only Client, Job and Supplier end with CLID and FolderID.
                    strTaskTable = strTaskTable + "'' As Notes, ";
                    // For these three scopes the communication SELECT ends with strOrderBy, which
                    // adds CLID and FolderID after Notes, so the task half ends with the same two
                    // columns. Task rows get a CLID of 0.
                    if (strIDType == "Client" || strIDType == "Job" || strIDType == "Supplier") strTaskTable = strTaskTable + "0 as CLID,T.FolderID, ";

                    // Each piece ends in ", ". Trimming and then cutting one character removes the
                    // final comma before FROM.
                    strTaskTable = strTaskTable.Trim();
                    // Example: "A, B, " trims to "A, B,", and cutting one character leaves "A, B".
                    strTaskTable = strTaskTable.Substring(0, strTaskTable.Length - 1);
                    // The task access-right text is fetched once here and reused by every task
                    // condition added later in the method.
                    strTaskAccessRight = GetTaskAccessRightSQL(intLogonUserID);
                    // The access-right SQL is wrapped in brackets so that any OR inside it cannot
                    // escape the AND it is attached with.
                    if (strTaskAccessRight != "") strTaskAccessRight = "(" + strTaskAccessRight + ")";
                    // strSQLQry now starts with " UNION Select". It is appended to the finished
                    // communication SQL at the end, and the scope branches below give it its WHERE
                    // and optional Order By.
                    strSQLQry = strTaskTable + " From Task T " + strAlsoTable;
                    // All Communications and Communications History take the task access right
                    // here; Staff, Client, Job and Supplier add it after their ID below.
                    if ((strIDType == "All Communications" || strIDType == "Communications History") && strTaskAccessRight.Length > 0) strSQLQry = strSQLQry + " Where " + strTaskAccessRight;
                    // These buffers are reused for the next SELECT, so they are cleared here.
                    strTaskTable = "";
                    // Later code checks whether a UNION half exists by testing strSQLQry, not
                    // these buffers.
                    strAlsoTable = "";
                }
            }

            // A single task-like type reads only the Task table. strTaskQuery then replaces the
            // whole communication query at the end of the method, so the communication filters
            // built below do not apply to it.
            if (strCommType == "Task" || strCommType == "Event" || strCommType == "Meeting" || strCommType == "Training")
            {
                // This task-only SELECT keeps T.StartDateTime under its own name instead of SDate,
                // and lists ReadFlag1 before ToAddress1. It runs alone rather than in a UNION, so
                // its column order does not have to match the communication SELECT.
                strTaskTable = " Select T.ID, T.StaffID, T.ClientID, T.JobID,  0 as CampaignID, 0 as CampaignValue,T.StartDateTime, T.SupplierID, '' as MessageID, ";
                strTaskTable = strTaskTable + "'' as Direction, T.TaskPriority as Priority, 'N' as HasAttachment, T.TaskType as CommType, ";
                strTaskTable = strTaskTable + "Completed1 = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, ";
                strTaskTable = strTaskTable + "'Y' as ReadFlag1, '' as ToAddress1, T.DraftActual Status, ";
                if (!(arrColumns.IndexOf("CommType1") < 0))
                {
                    strTaskTable = strTaskTable + "T.TaskType as CommType1, ";
                }
                if (!(arrColumns.IndexOf("StartDate") < 0))
                {
                    strTaskTable = strTaskTable + "T.StartDateTime as StartDate, ";
                }
                if (!(arrColumns.IndexOf("Contact") < 0))
                {
                    strTaskTable = strTaskTable + "T.ContactName as Contact, ";
                }
                if (!(arrColumns.IndexOf("CreatedByName") < 0))
                {
                    strTaskTable = strTaskTable + "CB.Name as CreatedByName, ";
                    strAlsoTable = strAlsoTable + " Left Join Staff CB on T.CreatedBy = CB.ID ";
                }
                if (!(arrColumns.IndexOf("MailSize") < 0))
                {
                    strTaskTable = strTaskTable + "'' as MailSize, ";
                }
                if (!(arrColumns.IndexOf("Published") < 0))
                {
                    strTaskTable = strTaskTable + "'' as Published, ";
                }
                if (!(arrColumns.IndexOf("Subject") < 0))
                {
                    strTaskTable = strTaskTable + "T.TaskDesc as Subject, ";
                }
                if (!(arrColumns.IndexOf("EndDate") < 0))
                {
                    strTaskTable = strTaskTable + "T.EndDateTime as EndDate, ";
                }
                if (!(arrColumns.IndexOf("FromAddress") < 0))
                {
                    strTaskTable = strTaskTable + "'' as FromAddress, ";
                }
                if (!(arrColumns.IndexOf("ToAddress") < 0))
                {
                    strTaskTable = strTaskTable + "'' as ToAddress, ";
                }
                if (!(arrColumns.IndexOf("CCAddress") < 0))
                {
                    strTaskTable = strTaskTable + "'' as CCAddress, ";
                }
                if (!(arrColumns.IndexOf("BCCAddress") < 0))
                {
                    strTaskTable = strTaskTable + "'' as BCCAddress, ";
                }
                if (!(arrColumns.IndexOf("ReadFlag") < 0))
                {
                    strTaskTable = strTaskTable + "'Y' as ReadFlag, ";
                }

                if (!(arrColumns.IndexOf("DocumentFile") < 0))
                {
                    strTaskTable = strTaskTable + "'' as DocumentFile, ";
                }
                if (!(arrColumns.IndexOf("Stage") < 0))
                {
                    strTaskTable = strTaskTable + "'' as Stage, ";
                }
                if (!(arrColumns.IndexOf("Weighting") < 0))
                {
                    strTaskTable = strTaskTable + "'' as Weighting, ";
                }
                if (!(arrColumns.IndexOf("CallType") < 0))
                {
                    strTaskTable = strTaskTable + "CT.Description as CallType, ";
                }
                strAlsoTable = strAlsoTable + " Left Join CommType CT on T.CallTypeID = CT.ID ";
                if (!(arrColumns.IndexOf("Completed") < 0))
                {
                    strTaskTable = strTaskTable + "Completed = CASE WHEN T.TaskStatus = 'Completed' THEN 'Yes' ELSE 'No' END, ";
                }
                if (!(arrColumns.IndexOf("CompletedOn") < 0))
                {
                    strTaskTable = strTaskTable + "T.EndDateTime as CompletedOn, ";
                }
                if (!(arrColumns.IndexOf("OtherRef") < 0))
                {
                    strTaskTable = strTaskTable + "'' as OtherRef, ";
                }
                if (!(arrColumns.IndexOf("CallNumber") < 0))
                {
                    strTaskTable = strTaskTable + "'' as CallNumber, ";
                }
                if (!(arrColumns.IndexOf("CallBackNumber") < 0))
                {
                    strTaskTable = strTaskTable + "'' as CallBackNumber, ";
                }
                if (!(arrColumns.IndexOf("StaffName") < 0))
                {
                    strTaskTable = strTaskTable + "S.Name as StaffName, ";
                }
                if (!(arrColumns.IndexOf("ClientName") < 0))
                {
                    strTaskTable = strTaskTable + "NCL.Name as ClientName, ";
                    strAlsoTable = strAlsoTable + " Left Join Client CL on T.ClientID = CL.ID ";
                    strAlsoTable = strAlsoTable + " Left Join Name NCL on NCL.ID = CL.NameID ";
                }
                if ((arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0) && arrColumns.IndexOf("ClientName") >= 0)
                {
                    strTaskTable = strTaskTable + " LDS.Name as LeadStaff,LDS.Code as LeadStaffCode, ";
                    strAlsoTable = strAlsoTable + " Left Join Staff LDS on CL.LeadStaffID = LDS.ID ";
                }
                else if (arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0)
                {
                    strTaskTable = strTaskTable + " LDS.Name as LeadStaff,LDS.Code as LeadStaffCode, ";
                    strAlsoTable = strAlsoTable + " Left Join Client CL on T.ClientID = CL.ID ";
                    strAlsoTable = strAlsoTable + " Left Join Staff LDS on CL.LeadStaffID = LDS.ID ";
                }

                if ((arrColumns.IndexOf("Partner") >= 0 || arrColumns.IndexOf("PartnerCode") >= 0) && (arrColumns.IndexOf("ClientName") >= 0 ||
                    arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0))
                {
                    strTaskTable = strTaskTable + " PART.Name as Partner,PART.Code as PartnerCode, ";
                    strAlsoTable = strAlsoTable + " Left Join Staff PART on CL.PartnerID = PART.ID ";
                }
                else if (arrColumns.IndexOf("Partner") >= 0 || arrColumns.IndexOf("PartnerCode") >= 0)
                {
                    strTaskTable = strTaskTable + " PART.Name as Partner,PART.Code as PartnerCode, ";
                    strAlsoTable = strAlsoTable + " Left Join Client CL on T.ClientID = CL.ID ";
                    strAlsoTable = strAlsoTable + " Left Join Staff PART on CL.PartnerID = PART.ID ";
                }

                if (((arrColumns.IndexOf("Manager") >= 0 || arrColumns.IndexOf("ManagerCode") >= 0) && (arrColumns.IndexOf("ClientName") >= 0 ||
                    arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0)) || arrColumns.IndexOf("Partner") >= 0 ||
                    arrColumns.IndexOf("PartnerCode") >= 0)
                {
                    strTaskTable = strTaskTable + " MAN.Name as Manager,MAN.Code as ManagerCode, ";
                    strAlsoTable = strAlsoTable + " Left Join Staff MAN on CL.ManagerID = MAN.ID ";
                }
                else if (arrColumns.IndexOf("Manager") >= 0 || arrColumns.IndexOf("ManagerCode") >= 0)
                {
                    strTaskTable = strTaskTable + " MAN.Name as Manager,MAN.Code as ManagerCode, ";
                    strAlsoTable = strAlsoTable + " Left Join Client CL on T.ClientID = CL.ID ";
                    strAlsoTable = strAlsoTable + " Left Join Staff MAN on CL.ManagerID = MAN.ID ";
                }

                if (!(arrColumns.IndexOf("JobName") < 0))
                {
                    strTaskTable = strTaskTable + "J.Name as JobName, ";
                    strAlsoTable = strAlsoTable + " Left Join Job J on T.JobID = J.ID ";
                }
                if (!(arrColumns.IndexOf("CampaignName") < 0))
                {
                    strTaskTable = strTaskTable + "'' as CampaignName, ";
                }
                // CommStatus is selected unconditionally here, as in the other two SELECTs.
                strTaskTable = strTaskTable + "T.TaskStatus as CommStatus, ";
                if (!(arrColumns.IndexOf("AssignToStaff") < 0))
                {
                    strTaskTable = strTaskTable + "SA.Name as AssignToStaff, ";
                    strAlsoTable = strAlsoTable + " Left Join Staff SA on T.AssignToID = SA.ID ";
                }
                if (!(arrColumns.IndexOf("SupplierName") < 0))
                {
                    strTaskTable = strTaskTable + "NSP.Name as SupplierName, ";
                    strAlsoTable = strAlsoTable + " Left Join Supplier SP on T.SupplierID = SP.ID ";
                    strAlsoTable = strAlsoTable + " Left Join Name NSP on NSP.ID = SP.NameID ";
                }
                if (!(arrColumns.IndexOf("TaskRemind") < 0))
                {
                    strTaskTable = strTaskTable + "T.TaskRemind, ";
                }
                if (!(arrColumns.IndexOf("RemindTime") < 0))
                {
                    strTaskTable = strTaskTable + "T.RemindTime, ";
                }
                if (!(arrColumns.IndexOf("IncidentNo") < 0))
                {
                    strTaskTable = strTaskTable + " '' as IncidentNo, ";
                }
                strAlsoTable = strAlsoTable + " Left Join Staff S on T.StaffID = S.ID ";
                if (!(arrColumns.IndexOf("Department") < 0))
                {
                    strTaskTable = strTaskTable + "D.Description as Department, ";
                    strAlsoTable = strAlsoTable + " Left Join Department D on S.DeptID = D.ID ";
                }
                // Tasks have no link owner, so CLID is 0.
                strTaskTable = strTaskTable + "0 as CLID,T.FolderID, ";

                // This is the same comma removal as in the UNION half: every piece ends in ", ",
                // so after Trim the last character is the comma.
                strTaskTable = strTaskTable.Trim();
                strTaskTable = strTaskTable.Substring(0, strTaskTable.Length - 1);
                strTaskAccessRight = GetTaskAccessRightSQL(intLogonUserID);
                if (strTaskAccessRight != "") strTaskAccessRight = "(" + strTaskAccessRight + ")";

                // The query ends in a WHERE clause so that the Client, Job and Supplier branches
                // can append " AND ..." conditions.
                strTaskQuery = strTaskTable + " From Task T " + strAlsoTable + " WHERE T.TaskType = @CommType";
                // Staff takes the staff member's own tasks and, with All Communications and
                // Communications History, the task access right here; Client, Job and Supplier add
                // theirs with their ID below.
                if (strIDType == "Staff") strTaskQuery = strTaskQuery + " AND T.StaffID = @SelectionID";
                // Only the type, the Staff owner and the access right apply here. The
                // communication filters for direction, status and department are built into
                // strWhere, which never reaches this query.
                if ((strIDType == "Staff" || strIDType == "All Communications" || strIDType == "Communications History") && strTaskAccessRight.Length > 0) strTaskQuery = strTaskQuery + " AND " + strTaskAccessRight;
                // strDSQL is emptied so that nothing stale remains. The communication access-right
                // SQL is fetched separately further down.
                strDSQL = "";
                strTaskTable = "";
                strAlsoTable = "";
            }
            // Each filter below is skipped when its field is blank. Each appended piece ends in
            // "and " so that the next piece can follow it.
            if (strDirection.Trim().Length > 0) strWhere = strWhere + "C.Direction = @Direction and ";

            // Example: strStatus "Sent" produces "C.Status in ('',@Status)", so rows with Status
            // '' or 'Sent' match. Any other value must match exactly through @Status.
            if (strStatus.Trim().Length > 0)
            {
                // "Sent" also matches rows with a blank status.
                if (strStatus == "Sent")
                    strWhere = strWhere + "C.Status in ('',@Status) and ";
                else
                    strWhere = strWhere + "C.Status = @Status and ";
            }
            // Both "All" and a blank value mean no CommStatus condition. CS comes from the
            // CommStatus join that the communication SELECT adds unconditionally.
            if (strCommStatus.Trim().Length > 0)
            {
                if (strCommStatus != "All")
                {
                    // A communication with no CommStatus row joins to null, so "Not Completed"
                    // must include the null case.
                    if (strCommStatus == "Not Completed")
                        strWhere += "(CS.Description != 'Completed' or CS.Description is null) and ";
                    else
                        strWhere = strWhere + "CS.Description = @CommStatus and ";
                }
            }

            if (strIDType == "All Communications")
            {
                // The "ALL" test ignores case, so "All" or "all" selects every department, and a
                // blank value also skips the filter. D comes from the Department join that the
                // communication SELECT always adds.
                if (strCommDept.Trim().ToUpper() != "ALL" && strCommDept.Trim() != "")
                {
                    strWhere = strWhere + "D.Description=@CommDept and ";
                }
            }
            // Private call types are hidden unless they belong to the logged-on user. A row with
            // no call type stays visible.
            if (strIDType == "Client" || strIDType == "Job" || strIDType == "Supplier" || strIDType == "All Communications")
            {
                // The logged-on user's ID is an int, so inlining it yields only digits. Example
                // with user 7: a row owned by 7 is shown, a row owned by 9 with call type
                // "Private" is hidden, and a row owned by 9 with no call type is shown.
                strWhere = strWhere + "((C.StaffID = " + intLogonUserID.ToString() + " ) or (C.StaffID <> " + intLogonUserID.ToString() +
                " and CT.Description <> 'Private') or CT.Description is null) and ";
            }
            // Viewing another staff member's list hides their private items. Viewing your own
            // shows everything.
            if (strIDType == "Staff" && intSelectionID != intLogonUserID)
            {
                // Unlike the check above, this one has no exemption for the logged-on user's own
                // rows, because this branch runs only when the list belongs to someone else.
                strWhere += "(CT.Description <> 'Private' or CT.Description is null) and ";
            }

            // The history view shows items whose owner has archived them, where the assignee has
            // too, or where there is no separate assignee. The active view shows the reverse:
            // items not yet archived, or items assigned to someone else who has not archived them.
            if (strIDType == "All Communications" || strIDType == "Communications History")
            {
                // boolHistory is an instance flag. Example: a row with History 'Yes' and
                // AssignToID 0 appears only in the history view. A row with History 'Yes' that is
                // assigned to another staff member whose AssignToHistory is null appears only in
                // the active view.
                if (boolHistory)
                    strWhere += "C.History = 'Yes' and (C.AssignToHistory = 'Yes' or C.AssignToID=0 or C.AssignToID=C.StaffID)  and ";
                else
                    strWhere += " ((C.History <> 'Yes' or C.History is null) or (C.StaffID<>C.AssignToID and C.AssignToID<>0 and ( C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) and ";
            }

            // A staff member viewing their own list is not restricted by access rights.
            if (strIDType == "Staff" && intSelectionID == intLogonUserID)
            {
            }
            else
            {
                // The general access-right SQL is added to strWhere with a trailing "and"; a blank
                // result adds nothing.
                strDSQL = GetAccessRightSQL(intLogonUserID);
                // The final assembly places strDSQL before " Where ", so clearing it after the
                // merge keeps the same text from being inserted a second time.
                if (strDSQL.Trim().Length > 0) { strWhere = strWhere + strDSQL + " and "; strDSQL = ""; }
            }

            // All Communications gets no ID filter and no Order By here, so its strWhere still
            // ends in "and ", which the final trim removes. Communications History also enters
            // this block but matches none of the four scope names, so it ends the same way.
            if (strIDType != "All Communications")
            {
                // The Staff filter does not end in "and" because it is the last condition; the
                // pieces added earlier already end in "and " and lead into it.
                if (strIDType == "Staff")
                {
                    // The staff view also includes items assigned to this staff member. The
                    // assignee's own History flag decides which of the two views these appear in.
                    if (boolHistory)
                        strWhere += " ((C.StaffID = @SelectionID and C.History='Yes') or (C.AssignToID = " + intSelectionID.ToString() + "  and C.AssignToHistory='Yes')) ";
                    else
                        strWhere += " ((C.StaffID = @SelectionID and (C.History <> 'Yes' or C.History is null)) or (C.AssignToID = " + intSelectionID.ToString() + " and C.StaffId<>C.AssignToID and C.AssignToID<>0 and (C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) ";

                    // Order By is appended into strWhere, so nothing may be added to strWhere
                    // after this point. With tasks unioned in, it ends the task half instead.
                    if (strSQLQry.Length > 0)
                    {
                        // The task half's WHERE is built apart from strWhere. It limits tasks only
                        // by owner, access right and task status, so direction, status and the
                        // private-type rules do not apply to task rows.
                        strSQLQry = strSQLQry + " Where T.StaffID = @SelectionID";
                        if (strTaskAccessRight.Length > 0) strSQLQry = strSQLQry + " AND " + strTaskAccessRight;
                        // The "Not Completed" and named-status rules are repeated against
                        // T.TaskStatus so that both halves of the UNION follow the same CommStatus
                        // choice. Both halves share the single @CommStatus parameter.
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strSQLQry += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strSQLQry = strSQLQry + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                        if (!(arrColumns.IndexOf("StartDate") < 0))
                        {
                            // strSQLQry is the last text in the statement, so this Order By sorts
                            // the combined UNION result, and strWhere gets none.
                            strSQLQry += " Order By C.StartDate Desc ";
                        }
                    }
                    else if (!(arrColumns.IndexOf("StartDate") < 0))
                    {
                        // Without a task half, the Order By ends strWhere. The final
                        // trailing-"and" check leaves it intact, because the text then ends in
                        // "Desc".
                        strWhere += " Order By C.StartDate Desc ";
                    }
                }
                if (strIDType == "Client")
                {
                    // With linked communications shown, a row matches if a client link points to
                    // the selected ID or if its own ClientID is in strLinkIds.
                    if (boolShowLinkComm)
                    {
                        // strLinkIds is inlined into an IN list. It must be a non-empty,
                        // comma-separated list of integers, or the SQL will not parse.
                        strWhere = strWhere + " (CDtl.LinkID = @SelectionID or C.ClientID IN (" + strLinkIds.Trim() + "))";
                    }
                    else
                        strWhere += " (CDtl.LinkID = @SelectionID or C.ClientID = @SelectionID) ";

                    // CLID and FolderID come from the link row when the item is reached through a
                    // link, and otherwise from the communication itself.
                    strOrderBy = ",CLID = CASE WHEN CDtl.LinkID <> 0 THEN CDtl.LinkID ELSE C.ClientID END,CASE WHEN CDtl.LinkID <> 0 THEN CDtl.FolderID ELSE C.FolderID END as FolderID";
                    // This is a left join, so items with no client link still match on C.ClientID.
                    strAddLink = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and (CDtl.LinkType = 'Client/Prospects/Contacts' or CDtl.LinkType = 'Client Contact') ";

                    // strDSQL has already been merged into strWhere, so it must not be appended
                    // again at the final assembly.
                    strDSQL = "";
                    // strTaskQuery and strSQLQry are never both set: the UNION half needs a blank
                    // type and the task-only query needs a task-like type. Here the client match,
                    // access right and task status are ANDed onto the "WHERE T.TaskType =
                    // @CommType" that the query already ends with.
                    if (strTaskQuery.Length > 0)
                    {
                        if (boolShowLinkComm)
                        {
                            // This uses the same inlined list as the communication filter, so
                            // tasks of the linked clients are included as well.
                            strTaskQuery = strTaskQuery + " AND T.ClientID IN( " + strLinkIds.Trim() + ")";
                        }
                        else
                            strTaskQuery = strTaskQuery + " AND T.ClientID =  " + intSelectionID.ToString();

                        // The task half gets the task access rights. The communication half gets
                        // its rights through strWhere.
                        if (strTaskAccessRight.Length > 0) strTaskQuery = strTaskQuery + " AND " + strTaskAccessRight;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strTaskQuery += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strTaskQuery = strTaskQuery + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                    }
                    if (!(arrColumns.IndexOf("StartDate") < 0))
                    {
                        // The task-only query sorts on the Task column T.StartDateTime directly,
                        // because no communication SELECT surrounds it.
                        if (strTaskQuery.Length > 0) strTaskQuery += " Order By T.StartDateTime Desc ";
                    }

                    // When tasks are unioned in, the Order By must go on the task half, because it
                    // ends the whole statement. Without tasks, it goes on the communication WHERE
                    // instead. Only one of the two may carry it.
                    if (strSQLQry.Length > 0)
                    {
                        // The UNION task half gets the same client match as the task-only query,
                        // but it opens its own WHERE, because strSQLQry does not already end in
                        // one.
                        if (boolShowLinkComm)
                        {
                            strSQLQry = strSQLQry + " Where T.ClientID IN(" + strLinkIds.Trim() + ")";
                        }
                        else
                            strSQLQry = strSQLQry + " Where T.ClientID = " + intSelectionID.ToString();

                        if (strTaskAccessRight.Length > 0) strSQLQry = strSQLQry + " AND " + strTaskAccessRight;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strSQLQry += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strSQLQry = strSQLQry + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                        if (!(arrColumns.IndexOf("StartDate") < 0))
                        {
                            strSQLQry += " Order By C.StartDate Desc ";
                        }
                    }
                    else
                    {
                        if (!(arrColumns.IndexOf("StartDate") < 0))
                        {
                            strWhere += " Order By C.StartDate Desc ";
                        }
                    }
                }
                // The Job scope matches in three ways: a job link whose LinkID is the job, a
                // communication whose own JobID is the job, or a link row that carries the job's
                // ID in CDtl.JobID.
                if (strIDType == "Job")
                {
                    strWhere += " (CDtl.LinkID = @SelectionID or C.JobID = @SelectionID or CDtl.JobID = @SelectionID) ";
                    // Here the non-link fallback for CLID is C.JobID instead of C.ClientID.
                    strOrderBy = ",CLID = CASE WHEN CDtl.LinkID <> 0 THEN CDtl.LinkID ELSE C.JobID END,CASE WHEN CDtl.LinkID <> 0 THEN CDtl.FolderID ELSE C.FolderID END as FolderID";
                    // Job scope also picks up client links that carry this job's ID.
                    strAddLink = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and ((CDtl.LinkType = 'Job' or CDtl.LinkType = 'Job Contact') or ((CDtl.LinkType = 'Client/Prospects/Contacts' or CDtl.LinkType = 'Client Contact') and CDtl.JobID = " + intSelectionID.ToString() + "))";

                    // As in the Client branch, strDSQL has already been merged into strWhere, so
                    // it is emptied before the final assembly.
                    strDSQL = "";
                    if (strTaskQuery.Length > 0)
                    {
                        // The job ID is inlined from the int parameter as digits. The task side
                        // matches only T.JobID and has no link table to consult.
                        strTaskQuery = strTaskQuery + " AND T.JobID =  " + intSelectionID.ToString();
                        if (strTaskAccessRight.Length > 0) strTaskQuery = strTaskQuery + " AND " + strTaskAccessRight;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strTaskQuery += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strTaskQuery = strTaskQuery + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                    }
                    if (!(arrColumns.IndexOf("StartDate") < 0))
                    {
                        if (strTaskQuery.Length > 0) strTaskQuery += " Order By T.StartDateTime Desc ";
                    }

                    if (strSQLQry.Length > 0)
                    {
                        strSQLQry = strSQLQry + " Where T.JobID =  " + intSelectionID.ToString();
                        if (strTaskAccessRight.Length > 0) strSQLQry = strSQLQry + " AND " + strTaskAccessRight;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strSQLQry += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strSQLQry = strSQLQry + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                        if (!(arrColumns.IndexOf("StartDate") < 0))
                        {
                            strSQLQry += " Order By C.StartDate Desc ";
                        }
                    }
                    else
                    {
                        if (!(arrColumns.IndexOf("StartDate") < 0))
                        {
                            strWhere += " Order By C.StartDate Desc ";
                        }
                    }
                }
                // The Supplier scope follows the Client pattern without the linked-ID option: a
                // supplier link to the selected ID, or C.SupplierID equal to it.
                if (strIDType == "Supplier")
                {
                    strWhere += " (CDtl.LinkID = @SelectionID or C.SupplierID = @SelectionID) ";
                    strOrderBy = ",CLID = CASE WHEN CDtl.LinkID <> 0 THEN CDtl.LinkID ELSE C.SupplierID END,CASE WHEN CDtl.LinkID <> 0 THEN CDtl.FolderID ELSE C.FolderID END as FolderID";
                    // Links of type Supplier and Supplier Contact both count.
                    strAddLink = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and (CDtl.LinkType = 'Supplier' or CDtl.LinkType = 'Supplier Contact') ";

                    strDSQL = "";
                    if (strTaskQuery.Length > 0)
                    {
                        strTaskQuery = strTaskQuery + " AND T.SupplierID =  " + intSelectionID.ToString();
                        if (strTaskAccessRight.Length > 0) strTaskQuery = strTaskQuery + " AND " + strTaskAccessRight;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strTaskQuery += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strTaskQuery = strTaskQuery + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                    }
                    if (!(arrColumns.IndexOf("StartDate") < 0))
                    {
                        if (strTaskQuery.Length > 0) strTaskQuery += " Order By T.StartDateTime Desc ";
                    }

                    if (strSQLQry.Length > 0)
                    {
                        strSQLQry = strSQLQry + " Where T.SupplierID =  " + intSelectionID.ToString();
                        if (strTaskAccessRight.Length > 0) strSQLQry = strSQLQry + " AND " + strTaskAccessRight;
                        if (strCommStatus.Trim().Length > 0)
                        {
                            if (strCommStatus != "All")
                            {
                                if (strCommStatus == "Not Completed")
                                    strSQLQry += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
                                else
                                    strSQLQry = strSQLQry + " AND T.TaskStatus = @CommStatus ";
                            }
                        }
                        if (!(arrColumns.IndexOf("StartDate") < 0))
                        {
                            strSQLQry += " Order By C.StartDate Desc ";
                        }
                    }
                    else
                    {
                        if (!(arrColumns.IndexOf("StartDate") < 0))
                        {
                            strWhere += " Order By C.StartDate Desc ";
                        }
                    }
                }
            }

            // The table is created before the try, so a failed query still returns a table,
            // possibly with no rows, rather than null.
            DataTable dctCommunications = new System.Data.DataTable();

            // The communication SELECT starts with an empty join list of its own.
            strAlsoTable = "";

            // This is the communication SELECT. Its column list is paired by position with the
            // task SELECTs above, so any column added, removed or moved here needs the same change
            // in both task blocks.
            strTaskTable = "SELECT C.ID, C.StaffID, C.ClientID, C.JobID,  C.CampaignID, C.CampaignValue,C.StartDate as SDate, C.SupplierID, C.MessageID, C.Direction, C.Priority, C.HasAttachment, C.CommType, ";

            // The unread flag shown is the assignee's own flag when the person viewed is the
            // assignee and not the owner. Otherwise it is the owner's flag.
            if (strIDType == "Staff")
            {
                // Completed1, ToAddress1 and Status sit in the same slots as in the UNION task
                // half, which fills them from TaskStatus, a blank and DraftActual. Both branches
                // add these three columns; only ReadFlag1 differs.
                strTaskTable = strTaskTable + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                // Example: with owner 3, assignee 5 and selected staff 5, the row shows
                // AssignToReadFlag. If the selected staff is 3, or the owner assigned the item to
                // themselves, it shows C.ReadFlag.
                strTaskTable = strTaskTable + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intSelectionID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }
            else
            {
                strTaskTable = strTaskTable + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, ";
                // For the non-staff scopes, the assignee test uses the logged-on user instead of
                // the selected ID.
                strTaskTable = strTaskTable + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intLogonUserID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            }

            // Other scopes get FolderID from strOrderBy instead, so it must not be selected twice.
            if (strIDType == "Staff" || strIDType == "All Communications")
            {
                strTaskTable = strTaskTable + "C.FolderID, ";
            }

            // The optional columns below are added in the same order as in the task halves, so a
            // requested name takes the same position on both sides of the UNION.
            if (!(arrColumns.IndexOf("CommType1") < 0))
            {
                strTaskTable = strTaskTable + "C.CommType as CommType1, ";
            }
            if (!(arrColumns.IndexOf("StartDate") < 0))
            {
                strTaskTable = strTaskTable + "C.StartDate, ";
            }
            if (!(arrColumns.IndexOf("Contact") < 0))
            {
                strTaskTable = strTaskTable + "C.Contact, ";
            }
            if (!(arrColumns.IndexOf("CreatedByName") < 0))
            {
                strTaskTable = strTaskTable + "CB.Name as CreatedByName, ";
                // The task halves also use the alias CB, but each SELECT has its own FROM, so the
                // aliases do not clash.
                strAlsoTable = strAlsoTable + " Left Join Staff CB on C.CreatedBy = CB.ID ";
            }
            if (!(arrColumns.IndexOf("MailSize") < 0))
            {
                strTaskTable = strTaskTable + "C.MailSize, ";
            }
            if (!(arrColumns.IndexOf("Published") < 0))
            {
                strTaskTable = strTaskTable + "C.Published, ";
            }
            if (!(arrColumns.IndexOf("Subject") < 0))
            {
                strTaskTable = strTaskTable + "C.Subject, ";
            }
            if (!(arrColumns.IndexOf("EndDate") < 0))
            {
                strTaskTable = strTaskTable + "C.EndDate, ";
            }
            if (!(arrColumns.IndexOf("FromAddress") < 0))
            {
                strTaskTable = strTaskTable + "C.FromAddress, ";
            }
            if (!(arrColumns.IndexOf("ToAddress") < 0))
            {
                strTaskTable = strTaskTable + "C.ToAddress, ";
            }
            if (!(arrColumns.IndexOf("CCAddress") < 0))
            {
                strTaskTable = strTaskTable + "C.CCAddress, ";
            }
            if (!(arrColumns.IndexOf("BCCAddress") < 0))
            {
                strTaskTable = strTaskTable + "C.BCCAddress, ";
            }
            if (!(arrColumns.IndexOf("ReadFlag") < 0))
            {
                strTaskTable = strTaskTable + "C.ReadFlag, ";
            }

            if (!(arrColumns.IndexOf("DocumentFile") < 0))
            {
                strTaskTable = strTaskTable + "C.DocumentFile, ";
            }
            if (!(arrColumns.IndexOf("Stage") < 0))
            {
                strTaskTable = strTaskTable + "C.Stage, ";
            }
            if (!(arrColumns.IndexOf("Weighting") < 0))
            {
                strTaskTable = strTaskTable + "C.Weighting, ";
            }
            if (!(arrColumns.IndexOf("CallType") < 0))
            {
                strTaskTable = strTaskTable + "CT.Description as CallType, ";
            }
            // CT is always joined because the private-type filters in strWhere read
            // CT.Description.
            strAlsoTable = strAlsoTable + " Left Join CommType CT on C.CallTypeID = CT.ID ";
            if (!(arrColumns.IndexOf("Completed") < 0))
            {
                strTaskTable = strTaskTable + "C.Completed, ";
            }
            if (!(arrColumns.IndexOf("CompletedOn") < 0))
            {
                strTaskTable = strTaskTable + "C.CompletedOn, ";
            }
            if (!(arrColumns.IndexOf("OtherRef") < 0))
            {
                strTaskTable = strTaskTable + "C.OtherRef, ";
            }
            if (!(arrColumns.IndexOf("CallNumber") < 0))
            {
                strTaskTable = strTaskTable + "C.CallNumber, ";
            }
            if (!(arrColumns.IndexOf("CallBackNumber") < 0))
            {
                strTaskTable = strTaskTable + "C.CallBackNumber, ";
            }
            if (!(arrColumns.IndexOf("StaffName") < 0))
            {
                strTaskTable = strTaskTable + "S.Name as StaffName, ";
            }
            if (!(arrColumns.IndexOf("ClientName") < 0))
            {
                strTaskTable = strTaskTable + "NCL.Name as ClientName, ";
                // The client columns join on C.ClientID, the communication's own client, and not
                // on the linked client from CDtl.
                strAlsoTable = strAlsoTable + " Left Join Client CL on C.ClientID = CL.ID ";
                strAlsoTable = strAlsoTable + " Left Join Name NCL on NCL.ID = CL.NameID ";
            }
            if ((arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0) && arrColumns.IndexOf("ClientName") >= 0)
            {
                strTaskTable = strTaskTable + " LDS.Name as LeadStaff,LDS.Code as LeadStaffCode, ";
                strAlsoTable = strAlsoTable + " Left Join Staff LDS on CL.LeadStaffID = LDS.ID ";
            }
            else if (arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0)
            {
                strTaskTable = strTaskTable + " LDS.Name as LeadStaff,LDS.Code as LeadStaffCode, ";
                strAlsoTable = strAlsoTable + " Left Join Client CL on C.ClientID = CL.ID ";
                strAlsoTable = strAlsoTable + " Left Join Staff LDS on CL.LeadStaffID = LDS.ID ";
            }

            if ((arrColumns.IndexOf("Partner") >= 0 || arrColumns.IndexOf("PartnerCode") >= 0) && (arrColumns.IndexOf("ClientName") >= 0 ||
                arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0))
            {
                strTaskTable = strTaskTable + " PART.Name as Partner,PART.Code as PartnerCode, ";
                strAlsoTable = strAlsoTable + " Left Join Staff PART on CL.PartnerID = PART.ID ";
            }
            else if (arrColumns.IndexOf("Partner") >= 0 || arrColumns.IndexOf("PartnerCode") >= 0)
            {
                strTaskTable = strTaskTable + " PART.Name as Partner,PART.Code as PartnerCode, ";
                strAlsoTable = strAlsoTable + " Left Join Client CL on C.ClientID = CL.ID ";
                strAlsoTable = strAlsoTable + " Left Join Staff PART on CL.PartnerID = PART.ID ";
            }

            if (((arrColumns.IndexOf("Manager") >= 0 || arrColumns.IndexOf("ManagerCode") >= 0) && (arrColumns.IndexOf("ClientName") >= 0 ||
                arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0)) || arrColumns.IndexOf("Partner") >= 0 ||
                arrColumns.IndexOf("PartnerCode") >= 0)
            {
                strTaskTable = strTaskTable + " MAN.Name as Manager,MAN.Code as ManagerCode, ";
                strAlsoTable = strAlsoTable + " Left Join Staff MAN on CL.ManagerID = MAN.ID ";
            }
            else if (arrColumns.IndexOf("Manager") >= 0 || arrColumns.IndexOf("ManagerCode") >= 0)
            {
                strTaskTable = strTaskTable + " MAN.Name as Manager,MAN.Code as ManagerCode, ";
                strAlsoTable = strAlsoTable + " Left Join Client CL on C.ClientID = CL.ID ";
                strAlsoTable = strAlsoTable + " Left Join Staff MAN on CL.ManagerID = MAN.ID ";
            }

            if (!(arrColumns.IndexOf("JobName") < 0))
            {
                strTaskTable = strTaskTable + "J.Name as JobName, ";
                strAlsoTable = strAlsoTable + " Left Join Job J on C.JobID = J.ID ";
            }
            if (!(arrColumns.IndexOf("CampaignName") < 0))
            {
                strTaskTable = strTaskTable + "CA.CampName as CampaignName, ";
                strAlsoTable = strAlsoTable + " Left Join Campaign CA on C.CampaignID = CA.ID ";
            }
            // CommStatus is selected unconditionally, which keeps the column count fixed against
            // the task half; the task half fills this slot with T.TaskStatus.
            strTaskTable = strTaskTable + "CS.Description as CommStatus, ";
            // CS is always joined because the CommStatus filter reads CS.Description.
            strAlsoTable = strAlsoTable + " Left Join CommStatus CS on C.StatusID = CS.ID ";

            if (!(arrColumns.IndexOf("AssignToStaff") < 0))
            {
                strTaskTable = strTaskTable + "AT.Name as AssignToStaff, ";
                strAlsoTable = strAlsoTable + " Left Join Staff AT on C.AssignToID = AT.ID ";
            }
            if (!(arrColumns.IndexOf("SupplierName") < 0))
            {
                strTaskTable = strTaskTable + "NSP.Name as SupplierName, ";
                strAlsoTable = strAlsoTable + " Left Join Supplier SP on C.SupplierID = SP.ID ";
                strAlsoTable = strAlsoTable + " Left Join Name NSP on NSP.ID = SP.NameID ";
            }
            if (!(arrColumns.IndexOf("TaskRemind") < 0))
            {
                // Communications have no reminder, so TaskRemind and RemindTime are constants that
                // pair with the task columns of the same names.
                strTaskTable = strTaskTable + "'No' as TaskRemind, ";
            }
            if (!(arrColumns.IndexOf("RemindTime") < 0))
            {
                strTaskTable = strTaskTable + "null as RemindTime, ";
            }
            if (!(arrColumns.IndexOf("IncidentNo") < 0))
            {
                // IncidentNo is selected without the C prefix, so it must stay unambiguous among
                // the joined tables for the query to parse.
                strTaskTable = strTaskTable + "IncidentNo, ";
            }
            // S and D are always joined because Department is always selected and the department
            // filter reads D.Description.
            strAlsoTable = strAlsoTable + " Left Join Staff S on C.StaffID = S.ID ";
            // Department and Notes are selected regardless of arrColumns. The UNION task half
            // supplies its own Department and a blank Notes in these two positions.
            strTaskTable = strTaskTable + "D.Description as Department,c.Notes, ";
            strAlsoTable = strAlsoTable + " Left Join Department D on S.DeptID = D.ID ";

            strTaskTable = strTaskTable.Trim();
            strTaskTable = strTaskTable.Substring(0, strTaskTable.Length - 1);

            // strFilterTask stays empty, and so adds nothing to the FROM, unless the Client scope
            // hides duplicates.
            strFilterTask = "";

            // Hiding duplicates keeps only the lowest ID for each Subject, ClientID, StartDate,
            // Direction and SupplierID. A row with a null Subject fails the equality test and is
            // dropped.
            if (strIDType == "Client" && boolHideDuplicates)
            {
                // Example: rows 10, 12 and 15 share the same Subject, ClientID, StartDate,
                // Direction and SupplierID. The group keeps min(id) 10, and the inner join on c.ID
                // = b.ID drops 12 and 15.
                strFilterTask = " inner join (Select Distinct Subject,Clientid,Startdate,Direction,Supplierid, min(id) as ID from communication ";
                // The join also requires c.Clientid = @SelectionID. With this filter on, only rows
                // whose own ClientID is the selected client remain, and rows reached only through
                // a client link are dropped.
                strFilterTask = strFilterTask + " group by Subject,ClientID,Startdate,Direction,SupplierID) as b on c.Subject = b.Subject and c.ID = b.ID and c.Clientid=@SelectionID ";
            }

            // The FROM order matters: the duplicate filter and the link join come before the joins
            // that the SELECT columns need.
            string joinQuery = strTaskTable + " " + strOrderBy + " From Communication C " + strFilterTask.Trim() + strAddLink + strAlsoTable;
            // strDSQL is empty or blank by now on every path, so the text reads select list, FROM
            // and joins, then " Where " and the conditions.
            strSQL = joinQuery + strDSQL + " Where "
                                   + strWhere;
            strTaskTable = "";
            strAlsoTable = "";

            // Trim removes the space after the last "and", so the check below finds it in the
            // final three characters.
            strSQL = strSQL.Trim();
            // Example: "...C.Direction = @Direction and" loses its last three characters before
            // execution. A scope filter ends in ")" and an Order By ends in "Desc", so neither is
            // touched.
            int intLength = strSQL.Length;
            // Every WHERE piece ends in "and " so that the next piece can follow it. This removes
            // the dangling one left after the last piece.
            if (strSQL.Substring(intLength - 3, 3) == "and") strSQL = strSQL.Substring(0, strSQL.Length - 3);

            // A single task type wins outright: the communication SQL built above is discarded in
            // favour of the Task-only query.
            if (strTaskQuery.Length > 0)
            {
                // The task-only text already carries its own WHERE and Order By, so nothing from
                // strWhere reaches it.
                strSQL = strTaskQuery;
            }
            else
            {
                // Otherwise the task half of the UNION, when built, is appended after the
                // communication WHERE. Its Order By then sorts the combined result.
                if (strSQLQry.Length > 0) strSQL += strSQLQry;
            }
            // Only SqlException is caught below. Any other exception thrown while the command is
            // built or run leaves the method.
            try
            {
                SqlDataAdapter objAdapter = new SqlDataAdapter();
                // The adapter opens and closes a closed connection itself, so the connection is
                // closed first and left closed afterwards.
                if (objConnection.State != ConnectionState.Closed) objConnection.Close();
                // strSQL is sent as the command text. Values that are not inlined reach the server
                // only through the named parameters added below.
                objAdapter.SelectCommand = new SqlCommand(strSQL, objConnection);
                // Long histories can be slow, so the query is allowed 300 seconds.
                objAdapter.SelectCommand.CommandTimeout = 300;
                if (strIDType != "All Communications")
                {
                    // @SelectionID is referenced only by the scoped filters, so it is not added
                    // for "All Communications".
                    objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
                    objAdapter.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
                }
                // The remaining parameters are always added, whether or not the built SQL uses
                // them.
                objAdapter.SelectCommand.Parameters.AddWithValue("@CommType", strCommType.Trim());
                // Each parsed type is bound under the index-based name that the IN list was built
                // with. When no list was parsed, the loop adds nothing.
                for (int i = 0; i < lstCommTypes.Count; i++)
                    objAdapter.SelectCommand.Parameters.AddWithValue("@CommTypeIn" + i.ToString(), lstCommTypes[i]);
                // These values are trimmed when bound, the same way the Trim tests above decided
                // whether each filter was written into the SQL.
                objAdapter.SelectCommand.Parameters.AddWithValue("@Direction", strDirection.Trim());
                objAdapter.SelectCommand.Parameters.AddWithValue("@Status", strStatus.Trim());
                objAdapter.SelectCommand.Parameters.AddWithValue("@CommStatus", strCommStatus.Trim());
                // A null department is passed as an empty string.
                objAdapter.SelectCommand.Parameters.AddWithValue("@CommDept", (strCommDept ?? "").Trim());

                // Fill builds the table's columns from the result set, so the grid gets whatever
                // columns the built SQL selected.
                objAdapter.Fill(dctCommunications);
            }
            catch (SqlException e)
            {
                // On a SQL error the message is stored in strErrMsg and shown in a message box,
                // and strErrType is set to "System". The table, empty or partly filled, is still
                // returned.
                strErrMsg = e.Message.ToString();
                MessageBox.Show(strErrMsg);
                strErrType = "System";
            }
            return dctCommunications;
        }
    }
}

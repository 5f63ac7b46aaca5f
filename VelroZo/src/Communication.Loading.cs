/*
 * Loads one communication record from the database into this class's fields, and looks up the
 * e-mail addresses stored for a mail-merge link. FetchData and FetchDataMailMerge each build one
 * joined SELECT keyed on the intID field. They run it through the shared objConnection, objCommand
 * and objReader members and copy the first returned row into string, integer, double and date
 * fields; the mail-merge variant also requires a matching CommunicationDtl link and can take its
 * folder from that link. Both report failure only through a false result plus strErrMsg and
 * strErrType. FetchMailMergeAddressID uses its own connection built from the given connection
 * string and returns a comma-joined address list instead of filling fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class Communication
    {

        /// <summary>
        /// Reads the Communication row whose ID equals the intID field, which must be set before
        /// the call, and fills this object's fields from it along with names brought in through the
        /// joins. Returns true when the query ran, even if no row matched; in that case no field
        /// changes, so the result alone does not tell a missing record from a found one. Returns
        /// false after any exception, with the details left in strErrMsg and strErrType.
        /// </summary>
        public bool FetchData()
        {

            // Every join is a LEFT JOIN, so a communication with no client, supplier, job,
            // campaign, staff, call type or status still comes back, with the joined name columns
            // NULL. Client and supplier names come through a second join to Name on each one's
            // NameID. Staff is joined four times under separate aliases for the received-by,
            // for-whom, taken-by and assigned-to roles.
            strSQL = "SELECT C.RefID, C.MessageID, C.CommType, C.Direction, C.Priority, C.HasAttachment, C.PlainText, "
            + "C.StaffID, C.StartDate, C.IndexYear, C.Published, C.Contact, C.MailSize, C.CallNumber, C.CallBackNumber, "
            + "C.JobID, C.SupplierID, C.Subject, C.EndDate, C.FromAddress, C.ToAddress, C.CCAddress, C.BCCAddress, "
            + "C.ReadFlag, C.AssignToReadFlag, C.IsNew, C.AssignToIsNew, C.DocumentFile, C.Body, C.BodyText, C.Attachments, "
            + "C.CampaignID, C.Stage, C.Weighting, C.CallTypeID, CT.Description as CallType, C.History, C.SendToHistory, C.StatusID, CS.Description as CommStatus, "
            + "C.AssignToID, SA.Name as AssignToStaffName, C.Status, C.ClientID, C.Interest, C.OtherRef, C.RecdByStaffID, C.ForWhomStaffID, "
            + "C.TakenByStaffID, C.Completed, C.CompletedOn, C.CampaignValue, C.CreatedBy, C.CreatedOn, C.LastChangedBy, C.LastChangedOn,C.FollowupDate,C.IsReadReceipt, "
            + "CL.Code as ClientCode, NCL.Name as ClientName, NSU.Name as SupplierName, C.WIPRefID, C.WipID, C.ActivityID, C.CostID, C.Amount, C.Unit, C.RateID, "
            + "C.RateAmount, J.Name as JobName, CA.CampName as CampaignName, SR.Name as RecdByStaffName, SF.Name as ForWhomStaffName, ST.Name as TakenByStaffName,FolderID,DivNumber,C.Notes,"
            + "C.IncidentNo,C.IncidentDescription,C.CallSubTypeID,C.Issue,C.TaskID,C.Query,C.Solution,C.Description,C.AddToKB,C.Recipients,C.GTAUsed,C.DataRequested,C.DeveloperRequired,C.AddedToTaskManager "
            + "from Communication C Left Join Client CL on C.ClientID = CL.ID "
            + "Left Join Name NCL on NCL.ID = CL.NameID "
            + "Left Join Supplier SU on C.SupplierID = SU.ID "
            + "Left Join Name NSU on NSU.ID = SU.NameID "
            + "Left Join Job J on C.JobID = J.ID "
            + "Left Join Campaign CA on C.CampaignID = CA.ID "
            + "Left Join Staff SR on C.RecdByStaffID = SR.ID "
            + "Left Join Staff SF on C.ForWhomStaffID = SF.ID "
            + "Left Join Staff ST on C.TakenByStaffID = ST.ID "
            + "Left Join CommType CT on C.CallTypeID = CT.ID "
            + "Left Join CommStatus CS on C.StatusID = CS.ID "
            + "Left Join Staff SA on C.AssignToID = SA.ID "
            + "Where C.ID = @ID";

            try
            {
                // objConnection must already exist with its connection string set; a null
                // reference here ends in the catch block with false. It is closed first when open
                // because SqlConnection.Open throws InvalidOperationException on a connection that
                // is not closed.
                if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                //Fetch using id value
                objCommand = new System.Data.SqlClient.SqlCommand(strSQL, objConnection);

                // The record key is sent as the @ID parameter rather than pasted into the SQL
                // text; AddIntParameter is the helper this class uses to bind integer parameters.
                AddIntParameter(objCommand, "@ID", intID);

                objReader = objCommand.ExecuteReader();

                // Only the first row is read. When the query returns none, the whole block is
                // skipped and every field keeps the value it had before the call.
                if (objReader.Read())
                {
                    // ToString on a DBNull column gives an empty string, so the string fields
                    // below become empty rather than null when their column is NULL, and Trim
                    // removes leading and trailing whitespace.
                    strNotes = objReader["Notes"].ToString().Trim();

                    // DivNumber is assigned only when the column is not NULL; a NULL leaves
                    // intDivNumber at whatever it held before, unlike the string fields, which are
                    // always overwritten.
                    if (objReader["DivNumber"].ToString().Length > 0)
                    {
                        intDivNumber = Convert.ToInt32(objReader["DivNumber"]);
                    }

                    // Each text column maps to the string field of the same name, except where the
                    // select gives an alias, such as CallType and CommStatus taken from the
                    // descriptions of the joined lookup tables.
                    strMessageID = objReader["MessageID"].ToString().Trim();
                    strCommType = objReader["CommType"].ToString().Trim();
                    strDirection = objReader["Direction"].ToString().Trim();
                    strPriority = objReader["Priority"].ToString().Trim();
                    strHasAttachment = objReader["HasAttachment"].ToString().Trim();
                    strPlainText = objReader["PlainText"].ToString().Trim();
                    strContact = objReader["Contact"].ToString().Trim();
                    strMailSize = objReader["MailSize"].ToString().Trim();
                    strCallNumber = objReader["CallNumber"].ToString().Trim();
                    strCallBackNumber = objReader["CallBackNumber"].ToString().Trim();
                    strSubject = objReader["Subject"].ToString().Trim();
                    strFromAddress = objReader["FromAddress"].ToString().Trim();
                    strToAddress = objReader["ToAddress"].ToString().Trim();
                    strCCAddress = objReader["CCAddress"].ToString().Trim();
                    strBCCAddress = objReader["BCCAddress"].ToString().Trim();
                    strReadFlag = objReader["ReadFlag"].ToString().Trim();
                    strAssignToReadFlag = objReader["AssignToReadFlag"].ToString().Trim();
                    strIsNew = objReader["IsNew"].ToString().Trim();
                    strAssignToIsNew = objReader["AssignToIsNew"].ToString().Trim();
                    strDocumentFile = objReader["DocumentFile"].ToString().Trim();
                    strBody = objReader["Body"].ToString().Trim();
                    strBodyText = objReader["BodyText"].ToString().Trim();
                    strAttachments = objReader["Attachments"].ToString().Trim();
                    strStage = objReader["Stage"].ToString().Trim();
                    strWeighting = objReader["Weighting"].ToString().Trim();
                    strCallType = objReader["CallType"].ToString().Trim();
                    strCommStatus = objReader["CommStatus"].ToString().Trim();
                    // AssignToStaffName comes from the SA alias of the Staff join, so it is empty
                    // when AssignToID is NULL or matches no Staff row.
                    strAssignTo = objReader["AssignToStaffName"].ToString().Trim();
                    strStatus = objReader["Status"].ToString().Trim();
                    strInterest = objReader["Interest"].ToString().Trim();
                    // OtherRef, unlike its neighbours, is not trimmed, so any leading or trailing
                    // whitespace stored in the column reaches strOtherRef unchanged.
                    strOtherRef = objReader["OtherRef"].ToString();
                    strCampaignName = objReader["CampaignName"].ToString().Trim();
                    strClientName = objReader["ClientName"].ToString().Trim();
                    // Appends the client code in square brackets when one exists: name North with
                    // code N7 gives North [N7]. An empty or NULL code leaves just the name, which
                    // is itself empty when no client is linked.
                    if (objReader["ClientCode"].ToString().Trim().Length > 0) strClientNameWithCode = strClientName + " [" + objReader["ClientCode"].ToString().Trim() + "]"; else strClientNameWithCode = strClientName;
                    strSupplierName = objReader["SupplierName"].ToString().Trim();
                    strJobName = objReader["JobName"].ToString().Trim();
                    strRecdByStaffName = objReader["RecdByStaffName"].ToString().Trim();
                    strForWhomStaffName = objReader["ForWhomStaffName"].ToString().Trim();
                    strTakenByStaffName = objReader["TakenByStaffName"].ToString().Trim();
                    // strCompleted keeps the trimmed text and is later compared with the exact
                    // string Yes to decide which date feeds strEndTime.
                    strCompleted = objReader["Completed"].ToString().Trim();

                    // History is stored as text, and the flag becomes true only for the exact,
                    // case-sensitive trimmed value Yes; NULL, empty, yes or any other text gives
                    // false.
                    if (objReader["History"].ToString().Length > 0)
                    {
                        if (objReader["History"].ToString().Trim() == "Yes") boolHistory = true; else boolHistory = false;
                    }
                    else boolHistory = false;

                    // Same rule as History: only a trimmed Yes sets the flag.
                    if (objReader["SendToHistory"].ToString().Length > 0)
                    {
                        if (objReader["SendToHistory"].ToString().Trim() == "Yes") boolSendToHistory = true; else boolSendToHistory = false;
                    }
                    else boolSendToHistory = false;

                    // Each ID below is parsed from the column's text only when the column is not
                    // NULL. A NULL leaves the field unchanged, so on an object reused for several
                    // records it keeps the earlier record's value. Text that is not a whole number
                    // makes Convert.ToInt32 throw FormatException, which the catch turns into
                    // false after earlier fields have already been overwritten.
                    if (objReader["CallTypeID"].ToString().Length > 0)
                    {
                        intCallTypeID = Convert.ToInt32(objReader["CallTypeID"].ToString());
                    }

                    // StatusID fills intCommStatusID, the ID behind the CommStatus description
                    // read above.
                    if (objReader["StatusID"].ToString().Length > 0)
                    {
                        intCommStatusID = Convert.ToInt32(objReader["StatusID"].ToString());
                    }

                    if (objReader["AssignToID"].ToString().Length > 0)
                    {
                        intAssignToID = Convert.ToInt32(objReader["AssignToID"].ToString());
                    }

                    if (objReader["RefID"].ToString().Length > 0)
                    {
                        intRefID = Convert.ToInt32(objReader["RefID"].ToString());
                    }

                    if (objReader["StaffID"].ToString().Length > 0)
                    {
                        intStaffID = Convert.ToInt32(objReader["StaffID"].ToString());
                    }

                    if (objReader["JobID"].ToString().Length > 0)
                    {
                        intJobID = Convert.ToInt32(objReader["JobID"].ToString());
                    }

                    if (objReader["SupplierID"].ToString().Length > 0)
                    {
                        intSupplierID = Convert.ToInt32(objReader["SupplierID"].ToString());
                    }

                    if (objReader["CreatedBy"].ToString().Length > 0)
                    {
                        intCreatedBy = Convert.ToInt32(objReader["CreatedBy"].ToString());
                    }

                    if (objReader["LastChangedBy"].ToString().Length > 0)
                    {
                        intLastChangedBy = Convert.ToInt32(objReader["LastChangedBy"].ToString());
                    }

                    if (objReader["CampaignID"].ToString().Length > 0)
                    {
                        intCampaignID = Convert.ToInt32(objReader["CampaignID"].ToString());
                    }

                    if (objReader["ClientID"].ToString().Length > 0)
                    {
                        intClientID = Convert.ToInt32(objReader["ClientID"].ToString());
                    }

                    if (objReader["RecdByStaffID"].ToString().Length > 0)
                    {
                        intRecdByStaffID = Convert.ToInt32(objReader["RecdByStaffID"].ToString());
                    }

                    if (objReader["ForWhomStaffID"].ToString().Length > 0)
                    {
                        intForWhomStaffID = Convert.ToInt32(objReader["ForWhomStaffID"].ToString());
                    }

                    if (objReader["TakenByStaffID"].ToString().Length > 0)
                    {
                        intTakenByStaffID = Convert.ToInt32(objReader["TakenByStaffID"].ToString());
                    }

                    // IndexYear is read before the dates so that, when it is still 0, the
                    // StartDate block can replace it with the start date's year.
                    if (objReader["IndexYear"].ToString().Length > 0)
                    {
                        intIndexYear = Convert.ToInt32(objReader["IndexYear"].ToString());
                    }

                    strPublished = objReader["Published"].ToString().Trim();

                    // Picks the party the communication belongs to by precedence. The checks run
                    // Supplier, Client, Job, and each later match overwrites the earlier one, so
                    // Job beats Client, Client beats Supplier, and Staff remains only when all
                    // three IDs are 0 or less. Example: SupplierID 5, ClientID 0, JobID 12 gives
                    // Job; SupplierID 5 with the other two at 0 gives Supplier. This must come
                    // after the IDs are read, and it uses whatever those fields hold, including
                    // values kept from before the call.
                    strCommunicationFor = "Staff";
                    if (intSupplierID > 0) strCommunicationFor = "Supplier";
                    if (intClientID > 0) strCommunicationFor = "Client";
                    if (intJobID > 0) strCommunicationFor = "Job";

                    // The DateTime column is turned into text with ToString and parsed back with
                    // Convert.ToDateTime, both under the current culture. strStartTime comes from
                    // GetTime on the parsed value. With no start date, strStartTime is cleared but
                    // dtStartDate keeps its earlier value, and an IndexYear of 0 is then left at
                    // 0.
                    if (objReader["StartDate"].ToString().Length > 0)
                    {
                        dtStartDate = Convert.ToDateTime(objReader["StartDate"].ToString());
                        strStartTime = GetTime(dtStartDate);
                        if (intIndexYear == 0) intIndexYear = dtStartDate.Date.Year;
                    }
                    else strStartTime = "";

                    // With an end date, dtEndDate and strEndTime are both set; with none,
                    // strEndTime is cleared while dtEndDate keeps its earlier value.
                    if (objReader["EndDate"].ToString().Length > 0)
                    {
                        dtEndDate = Convert.ToDateTime(objReader["EndDate"].ToString());
                        strEndTime = GetTime(dtEndDate);
                    }
                    else strEndTime = "";

                    // For a communication whose Completed text is not exactly Yes, strEndTime is
                    // replaced by the time from FollowupDate, or cleared when there is none, so
                    // open items show the follow-up time rather than the end time. dtEndDate
                    // itself is not touched, and completed items keep the time from EndDate.
                    if (strCompleted != "Yes")
                    {
                        if (objReader["FollowupDate"].ToString().Length > 0)
                        {
                            dtFollowupDate = Convert.ToDateTime(objReader["FollowupDate"].ToString());
                            strEndTime = GetTime(dtFollowupDate);
                        }
                        else strEndTime = "";
                    }

                    // Completion and audit dates follow the same rule as the IDs: a NULL leaves
                    // the field unchanged.
                    if (objReader["CompletedOn"].ToString().Length > 0)
                    {
                        dtCompletedOn = Convert.ToDateTime(objReader["CompletedOn"].ToString());
                    }

                    if (objReader["CreatedOn"].ToString().Length > 0)
                    {
                        dtCreatedOn = Convert.ToDateTime(objReader["CreatedOn"].ToString());
                    }

                    if (objReader["LastChangedOn"].ToString().Length > 0)
                    {
                        dtLastChangedOn = Convert.ToDateTime(objReader["LastChangedOn"].ToString());
                    }

                    // These columns are tested against DBNull directly instead of by text length,
                    // and Convert receives the column object itself rather than its text. A NULL
                    // again leaves the field unchanged.
                    if (objReader["WipID"] != System.DBNull.Value) intWIPID = Convert.ToInt32(objReader["WipID"]);
                    if (objReader["ActivityID"] != System.DBNull.Value) intActivityID = Convert.ToInt32(objReader["ActivityID"]);
                    if (objReader["CostID"] != System.DBNull.Value) intCostID = Convert.ToInt32(objReader["CostID"]);
                    if (objReader["Amount"] != System.DBNull.Value) dblAmount = Convert.ToDouble(objReader["Amount"]);
                    if (objReader["Unit"] != System.DBNull.Value) dblUnit = Convert.ToDouble(objReader["Unit"]);
                    if (objReader["RateID"] != System.DBNull.Value) intRateID = Convert.ToInt32(objReader["RateID"]);
                    if (objReader["RateAmount"] != System.DBNull.Value) dblRateAmount = Convert.ToDouble(objReader["RateAmount"]);
                    if (objReader["WIPRefID"] != System.DBNull.Value) intWIPRefID = Convert.ToInt32(objReader["WIPRefID"]);
                    if (objReader["CampaignValue"] != System.DBNull.Value) dblCampaignValue = Convert.ToDouble(objReader["CampaignValue"]);
                    // IsReadReceipt is copied untrimmed, and only when it is not NULL.
                    if (objReader["IsReadReceipt"] != System.DBNull.Value) strIsReadReceipt = objReader["IsReadReceipt"].ToString();
                    if (objReader["FolderID"] != System.DBNull.Value) intFolderID = Convert.ToInt32(objReader["FolderID"]);

                    // Unlike the fields above, each of these is reset to empty or 0 before its
                    // NULL check, so a NULL always clears it and no value from an earlier record
                    // survives.
                    strIncidentNo = ""; if (objReader["IncidentNo"] != System.DBNull.Value) strIncidentNo = objReader["IncidentNo"].ToString().Trim();
                    strIncidentDescription = ""; if (objReader["IncidentDescription"] != System.DBNull.Value) strIncidentDescription = objReader["IncidentDescription"].ToString().Trim();
                    intCallSubTypeID = 0; if (objReader["CallSubTypeID"] != System.DBNull.Value) intCallSubTypeID = Convert.ToInt32(objReader["CallSubTypeID"].ToString().Trim());
                    strIssue = ""; if (objReader["Issue"] != System.DBNull.Value) strIssue = objReader["Issue"].ToString().Trim();
                    strTaskID = ""; if (objReader["TaskID"] != System.DBNull.Value) strTaskID = objReader["TaskID"].ToString().Trim();
                    strQuery = ""; if (objReader["Query"] != System.DBNull.Value) strQuery = objReader["Query"].ToString().Trim();
                    strSolution = ""; if (objReader["Solution"] != System.DBNull.Value) strSolution = objReader["Solution"].ToString().Trim();
                    strDescription = ""; if (objReader["Description"] != System.DBNull.Value) strDescription = objReader["Description"].ToString().Trim();
                    strAddToKB = ""; if (objReader["AddToKB"] != System.DBNull.Value) strAddToKB = objReader["AddToKB"].ToString().Trim();
                    strRecipients = ""; if (objReader["Recipients"] != System.DBNull.Value) strRecipients = objReader["Recipients"].ToString().Trim();
                    strGTAUsed = ""; if (objReader["GTAUsed"] != System.DBNull.Value) strGTAUsed = objReader["GTAUsed"].ToString().Trim();
                    strDataRequested = ""; if (objReader["DataRequested"] != System.DBNull.Value) strDataRequested = objReader["DataRequested"].ToString().Trim();
                    strDeveloperRequired = ""; if (objReader["DeveloperRequired"] != System.DBNull.Value) strDeveloperRequired = objReader["DeveloperRequired"].ToString().Trim();
                    strAddedToTaskManager = ""; if (objReader["AddedToTaskManager"] != System.DBNull.Value) strAddedToTaskManager = objReader["AddedToTaskManager"].ToString().Trim();

                }

                // Closing the reader frees the shared connection for its next command; the
                // connection itself stays open after this method returns.
                objReader.Close();
                objCommand.Dispose();

                return true;

            }

            catch (System.Exception e)
            {
                // The full exception text, including the stack trace, goes to strErrMsg and
                // strErrType is set to System. Nothing is rethrown, so callers must read these
                // fields after a false result.
                strErrMsg = e.ToString();
                strErrType = "System";
                return false;
            }
        }

        /// <summary>
        /// Returns the e-mail addresses stored in CommunicationDtl for one communication and one
        /// linked record, joined with commas, or an empty string when none are found or anything
        /// fails. intCommID selects the communication, intTypeID is matched against LinkID, and
        /// strType is matched against LinkType after mapping. It opens its own connection from
        /// ConnStr, so it needs neither intID nor the shared objConnection.
        /// </summary>
        public string FetchMailMergeAddressID(int intCommID, int intTypeID, string strType, string ConnStr)
        {

            DataTable dt = new DataTable();
            string strSQL;
            string strEMailList = "";

            // Maps the caller's type name to the LinkType text stored in CommunicationDtl. Client
            // becomes Client/Prospects/Contacts, Supplier and Job stay as they are, and any other
            // value passes through unchanged, so it matches only rows stored under that exact
            // text.
            if (strType == "Client") strType = "Client/Prospects/Contacts";
            if (strType == "Supplier") strType = "Supplier";
            if (strType == "Job") strType = "Job";

            // The using block disposes the connection when control leaves it, whether the query
            // succeeded or failed.
            using (SqlConnection conn = new SqlConnection(ConnStr))
            {
                try
                {
                    // This local strSQL hides the class's strSQL, so building this query does not
                    // overwrite the text used by the fetch methods.
                    strSQL = "select EMail " +
                        " from CommunicationDtl " +
                        "where CommID=@CommID And LinkType=@LinkType And LinkID=@LinkID";

                    // SqlDataAdapter.Fill opens a closed connection itself and closes it again
                    // afterwards, so no explicit Open is needed here.
                    SqlDataAdapter objAda = new SqlDataAdapter();
                    SqlCommand objCmd = new SqlCommand(strSQL, conn);
                    objAda.SelectCommand = objCmd;
                    AddIntParameter(objCmd, "@CommID", intCommID);
                    // intTypeID is bound to @LinkID, so the caller must pass the linked record's
                    // ID as it is stored in CommunicationDtl.LinkID.
                    AddIntParameter(objCmd, "@LinkID", intTypeID);
                    AddCharParameter(objCmd, "@LinkType", strType);

                    dt.Rows.Clear();
                    objAda.Fill(dt);

                    if (dt != null)
                    {
                        // Appends each non-empty address followed by a comma, then drops the final
                        // comma: rows A, NULL and B give the text A,B, and then A,B. Duplicate
                        // addresses are kept as often as they occur. The length test is made on
                        // the untrimmed text, so a value of only spaces passes it and adds an
                        // empty entry.
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            if (r["EMail"].ToString().Length > 0) strEMailList = strEMailList + r["EMail"].ToString().Trim() + ",";
                        }

                        // With no rows the text stays empty and EndsWith is false, so Substring is
                        // never called on an empty string.
                        if(strEMailList.EndsWith(",")) strEMailList = strEMailList.Substring(0, strEMailList.Length - 1);

                    }
                }
                catch
                {
                    // Any exception yields an empty string, the same result as finding no
                    // addresses, and nothing is recorded in strErrMsg.
                    strEMailList = "";
                }
            }

            return strEMailList;
        }

        public bool FetchDataMailMerge(string strLinkType, int intLinkID)
        {

            // The column list repeats FetchData's except for FolderID. Example: @LinkID 15 returns
            // only detail rows with LinkID 15, so CDtl.FolderID is chosen; @LinkID 0 matches
            // detail rows with LinkID 0, so C.FolderID is chosen.
            strSQL = "SELECT C.RefID, C.MessageID, C.CommType, C.Direction, C.Priority, C.HasAttachment, C.PlainText, "
           + "C.StaffID, C.StartDate, C.IndexYear, C.Published, C.Contact, C.MailSize, C.CallNumber, C.CallBackNumber, "
           + "C.JobID, C.SupplierID, C.Subject, C.EndDate, C.FromAddress, C.ToAddress, C.CCAddress, C.BCCAddress, "
           + "C.ReadFlag, C.AssignToReadFlag, C.IsNew, C.AssignToIsNew, C.DocumentFile, C.Body, C.BodyText, C.Attachments, "
           + "C.CampaignID, C.Stage, C.Weighting, C.CallTypeID, CT.Description as CallType, C.History, C.SendToHistory, C.StatusID, CS.Description as CommStatus, "
           + "C.AssignToID, SA.Name as AssignToStaffName, C.Status, C.ClientID, C.Interest, C.OtherRef, C.RecdByStaffID, C.ForWhomStaffID, "
           + "C.TakenByStaffID, C.Completed, C.CompletedOn, C.CampaignValue, C.CreatedBy, C.CreatedOn, C.LastChangedBy, C.LastChangedOn,C.FollowupDate,C.IsReadReceipt, "
           + "CL.Code as ClientCode, NCL.Name as ClientName, NSU.Name as SupplierName, C.WIPRefID, C.WipID, C.ActivityID, C.CostID, C.Amount, C.Unit, C.RateID, "
           + "C.RateAmount, J.Name as JobName, CA.CampName as CampaignName, SR.Name as RecdByStaffName, SF.Name as ForWhomStaffName, ST.Name as TakenByStaffName"
           +",CASE WHEN CDtl.LinkID <> 0 THEN CDtl.FolderID ELSE C.FolderID END as FolderID" //if communication is mail-merged into document manager, use CommunicationDtl folder id
           +",  DivNumber,C.Notes,"
           + "C.IncidentNo,C.IncidentDescription,C.CallSubTypeID,C.Issue,C.TaskID,C.Query,C.Solution,C.Description,C.AddToKB,C.Recipients,C.GTAUsed,C.DataRequested,C.DeveloperRequired,C.AddedToTaskManager "
           + "from Communication C Left Join Client CL on C.ClientID = CL.ID "
           + "Left Join Name NCL on NCL.ID = CL.NameID "
           + "Left Join Supplier SU on C.SupplierID = SU.ID "
           + "Left Join Name NSU on NSU.ID = SU.NameID "
           + "Left Join Job J on C.JobID = J.ID "
           + "Left Join Campaign CA on C.CampaignID = CA.ID "
           + "Left Join Staff SR on C.RecdByStaffID = SR.ID "
           + "Left Join Staff SF on C.ForWhomStaffID = SF.ID "
           + "Left Join Staff ST on C.TakenByStaffID = ST.ID "
           + "Left Join CommType CT on C.CallTypeID = CT.ID "
           + "Left Join CommStatus CS on C.StatusID = CS.ID "
           + "Left Join Staff SA on C.AssignToID = SA.ID "
           + "Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and (CDtl.LinkType = @LinkType) "
            + "Where C.ID = @ID And CDtl.LinkID=@LinkID";

            try
            {
                // As in FetchData, the shared connection is closed when open and then reopened
                // before the command is built.
                if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                //Fetch using id value
                objCommand = new System.Data.SqlClient.SqlCommand(strSQL, objConnection);
                objCommand.Parameters.Clear();

                // @ID takes the object's intID field, while the link values come from the
                // arguments. @LinkType is bound as character data and tested in the join
                // condition; @LinkID is tested in the WHERE clause.
                AddIntParameter(objCommand, "@ID", intID);
                AddIntParameter(objCommand, "@LinkID", intLinkID);
                AddCharParameter(objCommand, "@LinkType", strLinkType);

                objReader = objCommand.ExecuteReader();

                // The field mapping below matches FetchData, with the same NULL rules. The
                // differences are where Notes and DivNumber are read and how IsReadReceipt is
                // handled.
                if (objReader.Read())
                {
                    strMessageID = objReader["MessageID"].ToString().Trim();
                    strCommType = objReader["CommType"].ToString().Trim();
                    strDirection = objReader["Direction"].ToString().Trim();
                    strPriority = objReader["Priority"].ToString().Trim();
                    strHasAttachment = objReader["HasAttachment"].ToString().Trim();
                    strPlainText = objReader["PlainText"].ToString().Trim();
                    strContact = objReader["Contact"].ToString().Trim();
                    strMailSize = objReader["MailSize"].ToString().Trim();
                    strCallNumber = objReader["CallNumber"].ToString().Trim();
                    strCallBackNumber = objReader["CallBackNumber"].ToString().Trim();
                    strSubject = objReader["Subject"].ToString().Trim();
                    strFromAddress = objReader["FromAddress"].ToString().Trim();
                    strToAddress = objReader["ToAddress"].ToString().Trim();
                    strCCAddress = objReader["CCAddress"].ToString().Trim();
                    strBCCAddress = objReader["BCCAddress"].ToString().Trim();
                    strReadFlag = objReader["ReadFlag"].ToString().Trim();
                    strAssignToReadFlag = objReader["AssignToReadFlag"].ToString().Trim();
                    strIsNew = objReader["IsNew"].ToString().Trim();
                    strAssignToIsNew = objReader["AssignToIsNew"].ToString().Trim();
                    strDocumentFile = objReader["DocumentFile"].ToString().Trim();
                    strBody = objReader["Body"].ToString().Trim();
                    strBodyText = objReader["BodyText"].ToString().Trim();
                    strAttachments = objReader["Attachments"].ToString().Trim();
                    strStage = objReader["Stage"].ToString().Trim();
                    strWeighting = objReader["Weighting"].ToString().Trim();
                    strCallType = objReader["CallType"].ToString().Trim();
                    strCommStatus = objReader["CommStatus"].ToString().Trim();
                    strAssignTo = objReader["AssignToStaffName"].ToString().Trim();
                    strStatus = objReader["Status"].ToString().Trim();
                    strInterest = objReader["Interest"].ToString().Trim();
                    strOtherRef = objReader["OtherRef"].ToString();
                    strCampaignName = objReader["CampaignName"].ToString().Trim();
                    strClientName = objReader["ClientName"].ToString().Trim();
                    if (objReader["ClientCode"].ToString().Trim().Length > 0) strClientNameWithCode = strClientName + " [" + objReader["ClientCode"].ToString().Trim() + "]"; else strClientNameWithCode = strClientName;
                    strSupplierName = objReader["SupplierName"].ToString().Trim();
                    strJobName = objReader["JobName"].ToString().Trim();
                    strRecdByStaffName = objReader["RecdByStaffName"].ToString().Trim();
                    strForWhomStaffName = objReader["ForWhomStaffName"].ToString().Trim();
                    strTakenByStaffName = objReader["TakenByStaffName"].ToString().Trim();
                    strCompleted = objReader["Completed"].ToString().Trim();

                    if (objReader["History"].ToString().Length > 0)
                    {
                        if (objReader["History"].ToString().Trim() == "Yes") boolHistory = true; else boolHistory = false;
                    }
                    else boolHistory = false;

                    if (objReader["SendToHistory"].ToString().Length > 0)
                    {
                        if (objReader["SendToHistory"].ToString().Trim() == "Yes") boolSendToHistory = true; else boolSendToHistory = false;
                    }
                    else boolSendToHistory = false;

                    if (objReader["CallTypeID"].ToString().Length > 0)
                    {
                        intCallTypeID = Convert.ToInt32(objReader["CallTypeID"].ToString());
                    }

                    if (objReader["StatusID"].ToString().Length > 0)
                    {
                        intCommStatusID = Convert.ToInt32(objReader["StatusID"].ToString());
                    }

                    if (objReader["AssignToID"].ToString().Length > 0)
                    {
                        intAssignToID = Convert.ToInt32(objReader["AssignToID"].ToString());
                    }

                    if (objReader["RefID"].ToString().Length > 0)
                    {
                        intRefID = Convert.ToInt32(objReader["RefID"].ToString());
                    }

                    if (objReader["StaffID"].ToString().Length > 0)
                    {
                        intStaffID = Convert.ToInt32(objReader["StaffID"].ToString());
                    }

                    if (objReader["JobID"].ToString().Length > 0)
                    {
                        intJobID = Convert.ToInt32(objReader["JobID"].ToString());
                    }

                    if (objReader["SupplierID"].ToString().Length > 0)
                    {
                        intSupplierID = Convert.ToInt32(objReader["SupplierID"].ToString());
                    }

                    if (objReader["CreatedBy"].ToString().Length > 0)
                    {
                        intCreatedBy = Convert.ToInt32(objReader["CreatedBy"].ToString());
                    }

                    if (objReader["LastChangedBy"].ToString().Length > 0)
                    {
                        intLastChangedBy = Convert.ToInt32(objReader["LastChangedBy"].ToString());
                    }

                    if (objReader["CampaignID"].ToString().Length > 0)
                    {
                        intCampaignID = Convert.ToInt32(objReader["CampaignID"].ToString());
                    }

                    if (objReader["ClientID"].ToString().Length > 0)
                    {
                        intClientID = Convert.ToInt32(objReader["ClientID"].ToString());
                    }

                    if (objReader["RecdByStaffID"].ToString().Length > 0)
                    {
                        intRecdByStaffID = Convert.ToInt32(objReader["RecdByStaffID"].ToString());
                    }

                    if (objReader["ForWhomStaffID"].ToString().Length > 0)
                    {
                        intForWhomStaffID = Convert.ToInt32(objReader["ForWhomStaffID"].ToString());
                    }

                    if (objReader["TakenByStaffID"].ToString().Length > 0)
                    {
                        intTakenByStaffID = Convert.ToInt32(objReader["TakenByStaffID"].ToString());
                    }

                    if (objReader["IndexYear"].ToString().Length > 0)
                    {
                        intIndexYear = Convert.ToInt32(objReader["IndexYear"].ToString());
                    }

                    strPublished = objReader["Published"].ToString().Trim();

                    // Same precedence as in FetchData: Job over Client over Supplier, with Staff
                    // kept only when none of the three IDs is positive.
                    strCommunicationFor = "Staff";
                    if (intSupplierID > 0) strCommunicationFor = "Supplier";
                    if (intClientID > 0) strCommunicationFor = "Client";
                    if (intJobID > 0) strCommunicationFor = "Job";

                    // An IndexYear of 0 falls back to the start date's year here too, and a
                    // missing start date clears strStartTime while dtStartDate keeps its earlier
                    // value.
                    if (objReader["StartDate"].ToString().Length > 0)
                    {
                        dtStartDate = Convert.ToDateTime(objReader["StartDate"].ToString());
                        strStartTime = GetTime(dtStartDate);
                        if (intIndexYear == 0) intIndexYear = dtStartDate.Date.Year;
                    }
                    else strStartTime = "";

                    if (objReader["EndDate"].ToString().Length > 0)
                    {
                        dtEndDate = Convert.ToDateTime(objReader["EndDate"].ToString());
                        strEndTime = GetTime(dtEndDate);
                    }
                    else strEndTime = "";

                    // As in FetchData, an item not marked Yes in Completed shows the follow-up
                    // time in strEndTime instead of the end time.
                    if (strCompleted != "Yes")
                    {
                        if (objReader["FollowupDate"].ToString().Length > 0)
                        {
                            dtFollowupDate = Convert.ToDateTime(objReader["FollowupDate"].ToString());
                            strEndTime = GetTime(dtFollowupDate);
                        }
                        else strEndTime = "";
                    }

                    if (objReader["CompletedOn"].ToString().Length > 0)
                    {
                        dtCompletedOn = Convert.ToDateTime(objReader["CompletedOn"].ToString());
                    }

                    if (objReader["CreatedOn"].ToString().Length > 0)
                    {
                        dtCreatedOn = Convert.ToDateTime(objReader["CreatedOn"].ToString());
                    }

                    if (objReader["LastChangedOn"].ToString().Length > 0)
                    {
                        dtLastChangedOn = Convert.ToDateTime(objReader["LastChangedOn"].ToString());
                    }

                    if (objReader["WipID"] != System.DBNull.Value) intWIPID = Convert.ToInt32(objReader["WipID"]);
                    if (objReader["ActivityID"] != System.DBNull.Value) intActivityID = Convert.ToInt32(objReader["ActivityID"]);
                    if (objReader["CostID"] != System.DBNull.Value) intCostID = Convert.ToInt32(objReader["CostID"]);
                    if (objReader["Amount"] != System.DBNull.Value) dblAmount = Convert.ToDouble(objReader["Amount"]);
                    if (objReader["Unit"] != System.DBNull.Value) dblUnit = Convert.ToDouble(objReader["Unit"]);
                    if (objReader["RateID"] != System.DBNull.Value) intRateID = Convert.ToInt32(objReader["RateID"]);
                    if (objReader["RateAmount"] != System.DBNull.Value) dblRateAmount = Convert.ToDouble(objReader["RateAmount"]);
                    if (objReader["WIPRefID"] != System.DBNull.Value) intWIPRefID = Convert.ToInt32(objReader["WIPRefID"]);
                    if (objReader["CampaignValue"] != System.DBNull.Value) dblCampaignValue = Convert.ToDouble(objReader["CampaignValue"]);
                    // Here IsReadReceipt is assigned without a NULL check. DBNull.ToString gives
                    // an empty string, so a NULL clears the field instead of keeping the earlier
                    // value as FetchData does.
                    strIsReadReceipt = objReader["IsReadReceipt"].ToString();
                    // FolderID here is the CASE result from the query, so it may be the detail
                    // row's folder rather than the communication's own.
                    if (objReader["FolderID"] != System.DBNull.Value) intFolderID = Convert.ToInt32(objReader["FolderID"]);
                    // Notes and DivNumber are read after the numeric fields here, whereas
                    // FetchData reads them first; the NULL rules are the same.
                    strNotes = ""; strNotes = objReader["Notes"].ToString().Trim();

                    if (objReader["DivNumber"].ToString().Length > 0)
                    {
                        intDivNumber = Convert.ToInt32(objReader["DivNumber"]);
                    }

                    // These fields are reset before their NULL checks exactly as in FetchData, so
                    // no value from an earlier record survives.
                    strIncidentNo = ""; if (objReader["IncidentNo"] != System.DBNull.Value) strIncidentNo = objReader["IncidentNo"].ToString().Trim();
                    strIncidentDescription = ""; if (objReader["IncidentDescription"] != System.DBNull.Value) strIncidentDescription = objReader["IncidentDescription"].ToString().Trim();
                    intCallSubTypeID = 0; if (objReader["CallSubTypeID"] != System.DBNull.Value) intCallSubTypeID = Convert.ToInt32(objReader["CallSubTypeID"].ToString().Trim());
                    strIssue = ""; if (objReader["Issue"] != System.DBNull.Value) strIssue = objReader["Issue"].ToString().Trim();
                    strTaskID = ""; if (objReader["TaskID"] != System.DBNull.Value) strTaskID = objReader["TaskID"].ToString().Trim();
                    strQuery = ""; if (objReader["Query"] != System.DBNull.Value) strQuery = objReader["Query"].ToString().Trim();
                    strSolution = ""; if (objReader["Solution"] != System.DBNull.Value) strSolution = objReader["Solution"].ToString().Trim();
                    strDescription = ""; if (objReader["Description"] != System.DBNull.Value) strDescription = objReader["Description"].ToString().Trim();
                    strAddToKB = ""; if (objReader["AddToKB"] != System.DBNull.Value) strAddToKB = objReader["AddToKB"].ToString().Trim();
                    strRecipients = ""; if (objReader["Recipients"] != System.DBNull.Value) strRecipients = objReader["Recipients"].ToString().Trim();
                    strGTAUsed = ""; if (objReader["GTAUsed"] != System.DBNull.Value) strGTAUsed = objReader["GTAUsed"].ToString().Trim();
                    strDataRequested = ""; if (objReader["DataRequested"] != System.DBNull.Value) strDataRequested = objReader["DataRequested"].ToString().Trim();
                    strDeveloperRequired = ""; if (objReader["DeveloperRequired"] != System.DBNull.Value) strDeveloperRequired = objReader["DeveloperRequired"].ToString().Trim();
                    strAddedToTaskManager = ""; if (objReader["AddedToTaskManager"] != System.DBNull.Value) strAddedToTaskManager = objReader["AddedToTaskManager"].ToString().Trim();

                }

                // Closing the reader lets the still-open shared connection run its next command;
                // the connection stays open after return.
                objReader.Close();
                objCommand.Dispose();

                return true;

            }

            catch (System.Exception e)
            {
                // Failures are reported the same way as in FetchData, through strErrMsg and
                // strErrType with a false result and nothing rethrown.
                strErrMsg = e.ToString();
                strErrType = "System";
                return false;
            }
        }
    }
}

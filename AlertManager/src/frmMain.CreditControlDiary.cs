/*
 * Builds and sends alerts for the coming week in two sections, credit control follow-ups and diary
 * tasks, and records them in AlertData. FetchCreditControlData and FetchDiaryData query rows dated
 * from today through GetWeekLastdate() and group them by the partner, manager or staff IDs that
 * their "Yes" flags switch on. For each recipient they call ConstructCreditControlData or
 * ConstructDiaryData, which append one piece of text per row using the Construct*Body helpers;
 * SendMail and SendMessage are then called. FetchSettings reads one section's flags, and the two
 * Insert methods upsert one AlertData row per data row. Every database call shares the form's
 * objConnection, closing it if it is open, reopening it, and closing it again afterwards; caught
 * exceptions are logged through RelateFunctions.WriteToLogFile instead of being rethrown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net.Mail;
using System.Collections;
namespace AlertManager
{
    public partial class frmMain : Form 
    {

        /// <summary>
        /// Upserts one AlertData row per credit control row under Section "Credit Control", keyed
        /// on ClientID, SendTo and due date. It reads the ClientID and MaxFollowupDate columns,
        /// which are the names produced by FetchCreditControlData's query. Each row gets its own
        /// command and its own open and close of objConnection. A failure on one row is logged, and
        /// the loop carries on with the next row.
        /// </summary>
        private void InsertCreditControlAlertData(DataTable dt, string strSendTo)
        {
            string strQry = "";
            DateTime dtDueDate; 
            SqlCommand objCommand;
            foreach (DataRow dr in dt.Rows)
            {
                // The existence test includes DueDate. A client whose follow-up has a date not yet
                // stored for this recipient therefore takes the INSERT branch and gets a further
                // row.
                strQry = " IF EXISTS (Select * from AlertData where Section=@Section and ClientID=@ClientID and SendTo=@SendTo And DueDate=@DueDate) ";
                strQry += " Update AlertData set  DueDate=@DueDate where  Section=@Section and ClientID=@ClientID and SendTo=@SendTo ";
                strQry += " ELSE  INSERT INTO AlertData ( Section,DueDate,ClientID,SendTo) ";
                strQry += " VALUES (@Section,@DueDate,@ClientID,@SendTo) ";
                // ExecuteNonQuery below returns only an affected-row count, so this method never
                // reads the identity selected here.
                strQry += " SELECT @@IDENTITY AS ID";
                dtDueDate=Convert.ToDateTime(dr.Field<DateTime>("MaxFollowupDate"));
                objCommand = new SqlCommand(strQry, objConnection);
                objCommand.Parameters.AddWithValue("@Section", "Credit Control");
                // ClientID is converted to a string before binding, so AddWithValue infers a
                // string-typed parameter rather than an integer one.
                objCommand.Parameters.AddWithValue("@ClientID", Convert.ToString(dr.Field<Int32>("ClientID")));
                objCommand.Parameters.AddWithValue("@DueDate", Convert.ToDateTime(dr.Field<DateTime>("MaxFollowupDate")));
                objCommand.Parameters.AddWithValue("@SendTo", strSendTo);
                try
                {
                    // Closing first stops Open from throwing on the shared objConnection if an
                    // earlier call left it open.
                    if (objConnection.State == ConnectionState.Open) objConnection.Close();
                    objConnection.Open();
                    objCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Logging and swallowing the error lets the remaining rows still be written;
                    // the cursor is reset to the default arrow.
                    RelateFunctions.WriteToLogFile("InsertCreditControlAlertData - " + ex.ToString());
                    Cursor.Current = Cursors.Default;
                }
                // Runs after both success and a caught exception, so the connection is released
                // before the next row reopens it.
                objConnection.Close();
                objCommand.Dispose();
            }
        }
        /// <summary>
        /// Diary version of InsertCreditControlAlertData, keyed on Section "Diary", TaskID (the
        /// row's ID column) and SendTo. Running it again for the same task and recipient updates
        /// DueDate (from StartDateTime) and ClientID instead of inserting a second row.
        /// </summary>
        private void InsertAlertData(DataTable dt, string strSendTo)
        {
            string strQry = "";
            SqlCommand objCommand;
            foreach (DataRow dr in dt.Rows)
            {
                strQry = " IF EXISTS (Select * from AlertData where Section=@Section and TaskID=@TaskID and SendTo=@SendTo) ";
                strQry += " Update AlertData set  DueDate=@DueDate,ClientID=@ClientID ,SendTo=@SendTo where  Section=@Section and TaskID=@TaskID and SendTo=@SendTo ";
                strQry += " ELSE  INSERT INTO AlertData ( Section,TaskID,DueDate,ClientID,SendTo) ";
                strQry += " VALUES (@Section,@TaskID,@DueDate,@ClientID,@SendTo) ";
                strQry += " SELECT @@IDENTITY AS ID";
                objCommand = new SqlCommand(strQry, objConnection);
                objCommand.Parameters.AddWithValue("@Section", "Diary");
                objCommand.Parameters.AddWithValue("@TaskID", Convert.ToString(dr.Field<Int32>("ID")));
                objCommand.Parameters.AddWithValue("@ClientID", Convert.ToString(dr.Field<Int32>("ClientID")));
                objCommand.Parameters.AddWithValue("@DueDate", Convert.ToDateTime(dr.Field<DateTime>("StartDateTime")));
                objCommand.Parameters.AddWithValue("@SendTo", strSendTo);
                try
                {
                    if (objConnection.State == ConnectionState.Open) objConnection.Close();
                    objConnection.Open();
                    objCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    RelateFunctions.WriteToLogFile("InsertAlertData - " + ex.ToString());
                    Cursor.Current = Cursors.Default;
                }
                objConnection.Close();
                objCommand.Dispose();
            }
        }
        /// <summary>
        /// Loads the AlertManagerSettings row for strSection into the ref outputs: the Partner,
        /// Manager and Staff flags, the SMS, EMail and Frequency values for each role, and Active.
        /// Staff values come from the unsuffixed SMS, EMail and Frequency columns; partner and
        /// manager values come from the columns with the Partner or Manager suffix.
        /// </summary>
        private void FetchSettings(string strSection, ref string strPartner, ref string strSMSPartner, ref string strEMailPartner, ref string strFrequencyPartner, ref string strManager, ref string strSMSManager, ref string strEMailManager, ref string strFrequencyManager, ref string strStaff, ref string strSMSStaff, ref string strEMailStaff, ref string strFrequencyStaff, ref String strActive)
        {
            // Every output is reset first. When no row matches, or a SqlException is caught, the
            // caller gets empty strings rather than whatever the variables held before.
            strPartner = "";
            strManager = "";
            strStaff = "";
            strSMSStaff = "";
            strEMailStaff = "";
            strFrequencyStaff = "";
            strSMSPartner = "";
            strEMailPartner = "";
            strFrequencyPartner = "";
            strSMSManager = "";
            strEMailManager = "";
            strFrequencyManager = "";
            strActive = "";
            SqlDataReader objReader=null;
            string strQry = " Select * from AlertManagerSettings where Section= @Section";
            SqlCommand objCommand = new SqlCommand(strQry, objConnection);
            // A null section is bound as an empty string, so it matches only rows whose Section is
            // empty.
            objCommand.Parameters.AddWithValue("@Section", strSection ?? "");
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                objReader = objCommand.ExecuteReader();
                // Only the first matching row is read; any further rows for the same section are
                // ignored.
                if (objReader.Read())
                {
                    strPartner = Convert.ToString(objReader["Partner"]);
                    strManager = Convert.ToString(objReader["Manager"]);
                    strStaff = Convert.ToString(objReader["Staff"]);
                    strSMSStaff = Convert.ToString(objReader["SMS"]);
                    strEMailStaff = Convert.ToString(objReader["EMail"]);
                    strActive = Convert.ToString(objReader["Active"]);
                    strFrequencyStaff = Convert.ToString(objReader["Frequency"]);
                    strSMSPartner = Convert.ToString(objReader["SMSPartner"]);
                    strEMailPartner = Convert.ToString(objReader["EMailPartner"]);
                    strFrequencyPartner = Convert.ToString(objReader["FrequencyPartner"]);
                    strSMSManager = Convert.ToString(objReader["SMSManager"]);
                    strEMailManager = Convert.ToString(objReader["EMailManager"]);
                    strFrequencyManager = Convert.ToString(objReader["FrequencyManager"]);
                }
            }
            catch (SqlException ex)
            {
                RelateFunctions.WriteToLogFile("FetchSettings - " + ex.ToString());
                Cursor.Current = Cursors.Default;
            }
            // objReader is still null when a SqlException was caught before ExecuteReader
            // returned, hence the check before closing it.
            if (objReader != null) objReader.Close();
            objConnection.Close();
            objCommand.Dispose();
        }
        /// <summary>
        /// Fetches this week's open credit control follow-ups, then e-mails and texts each partner
        /// or manager a digest of the rows linked to them. strPartner and strManager act as on/off
        /// flags compared with "Yes"; strStaff is accepted but not read here. Returns the full
        /// fetched table, which is empty if the query failed.
        /// </summary>
        private DataTable FetchCreditControlData(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dt = new DataTable();
            DateTime dtWeekEnd = GetWeekLastdate();
            DateTime dtNow = System.DateTime.Today;
            string strQry = "";
            // The comma joins put their join conditions in the WHERE clause. The FollowupDate
            // alias MaxFollowupDate is the column name every later step reads.
            strQry += " SELECT ClientID,PartnerID,ManagerID,FollowupDate as MaxFollowupDate,Name from Communication CO,CommStatus CS,CommType CT,Client C,Name N  where  ";
            strQry += " CO.Statusid=CS.ID and CS.Description <>'Completed' and FollowupDate is not null and  ";
            // Keeps only memos, e-mails and phone calls of call type 'Credit Control' that are not
            // Completed and belong to a client (ClientID > 0). Their follow-up date must lie
            // between today at midnight and GetWeekLastdate(), with both ends inclusive.
            strQry += " ClientID>0  and CommType in ('Memo','E-Mail','Phone') and CO.CallTypeID=CT.ID and CT.Description='Credit Control' And FollowupDate >=@dtNow And FollowupDate <= @dtWeekEnd ";
            strQry += " AND C.ID=CO.ClientID  AND N.ID=C.NameID " ;

            SqlCommand objCommand = new SqlCommand(strQry, objConnection);
            objCommand.Parameters.AddWithValue("@dtNow", dtNow);
            objCommand.Parameters.AddWithValue("@dtWeekEnd", dtWeekEnd);
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                SqlDataAdapter da = new SqlDataAdapter(objCommand);
                da.Fill(dt);
            }
            catch (SqlException ex)
            {
                RelateFunctions.WriteToLogFile("FetchCreditControlData - " + ex.ToString());
                Cursor.Current = Cursors.Default;
            }
            objConnection.Close();
            objCommand.Dispose();
            // Nothing is sent when no rows came back, which includes the case where the fill
            // failed.
            if (dt.Rows.Count > 0)
            {
                // Collects the distinct positive partner and manager IDs; 0 means none and is
                // skipped. Example: PartnerIDs 5, 5, 7, 0 give arrPartner [5, 7].
                ArrayList arrPartner = new ArrayList();
                ArrayList arrManager = new ArrayList();
                int intTempPartID = 0;
                int intTempManID = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    if (strPartner == "Yes")
                    {
                        intTempPartID = Convert.ToInt32(dr["PartnerID"]);
                        if (!arrPartner.Contains(intTempPartID))
                        {
                            if (intTempPartID > 0) arrPartner.Add(intTempPartID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intTempManID = Convert.ToInt32(dr["ManagerID"]);
                        if (!arrManager.Contains(intTempManID))
                        {
                            if (intTempManID > 0) arrManager.Add(intTempManID);
                        }
                    }
                }
                int intRecCountPart = dt.Select("PartnerID = " + intTempPartID).Length;
                int intRecCountMan = dt.Select("ManagerID = " + intTempManID).Length;
                // One digest per partner. That partner's rows are copied into dtTemp and formatted
                // with only the partner flag passed, so ConstructCreditControlData adds partner
                // text alone.
                foreach (object obj in arrPartner)
                {
                    object objID = obj;
                    DataTable dtTemp = new DataTable();
                    DataRow[] dr1;
                    // The filter string is built by concatenating an integer ID, so it is a plain
                    // numeric comparison on the column.
                    dr1 = dt.Select("PartnerID = " + objID);
                    if (dr1.Length > 0)
                    {
                        // CopyToDataTable throws on an empty row array; the guard leaves dtTemp as
                        // an empty table in that case. IDs taken from dt always match at least one
                        // of its rows.
                        dtTemp = dr1.CopyToDataTable();
                    }
                    string strBodyPart = "";
                    string strSubjectPart = "";
                    string strSMSBodyPart = "";
                    string strStaffPhoneNo = "";
                    string strStaffEmail = "";
                    string strStaffFirstName = "";
                    // The recipient's phone, e-mail address and first name come from
                    // GetContactDetails, keyed by the partner ID.
                    GetContactDetails(Convert.ToInt32(objID), ref strStaffPhoneNo, ref strStaffEmail, ref strStaffFirstName);
                    int intRecCount = dtTemp.Rows.Count;
                    // The ref arguments bind by position. strBodyPart receives
                    // ConstructCreditControlData's strSub (the subject), and strSubjectPart
                    // receives its accumulated strEmailBody text. Both are then passed to SendMail
                    // in that order.
                    ConstructCreditControlData(dtTemp, strPartner, "", "", ByEmail, BySMS, intRecCount, ref strBodyPart, ref strSubjectPart, ref strSMSBodyPart);
                    // With more than one row, the text is a list of bare lines, so a greeting and
                    // an AccountName sign-off are wrapped around it here. Example: first name Ann
                    // and two clients give "Dear Ann,\n\n" plus two follow-up lines plus
                    // "Regards,\n" and AccountName. Single-row text already carries its own
                    // greeting and sign-off and goes unchanged to the else branch, as does empty
                    // text.
                    if(intRecCount>1 && strSubjectPart.Trim() !="") 
                    {
                        strSubjectPart = "Dear " + strStaffFirstName + ",\n\n" + strSubjectPart;
                        strSubjectPart = strSubjectPart + "Regards,\n" + AccountName;
                        SendMail(strStaffEmail, strSubjectPart, strStaffFirstName, strBodyPart, "Partner", "Credit Control");
                    }
                    else SendMail(strStaffEmail, strSubjectPart, strStaffFirstName, strBodyPart, "Partner", "Credit Control");
                    // An SMS goes out only when at least one row added SMS text.
                    if (strSMSBodyPart.Trim() != "")
                    {
                        SendMessage(strStaffPhoneNo, strSMSBodyPart, "Partner", strStaffFirstName);
                    }
                }
                // Same flow for managers, passing only the manager flag so each digest holds
                // manager entries only.
                foreach (object obj in arrManager)
                {
                    object objID = obj;
                    DataTable dtTemp = new DataTable();
                    DataRow[] dr1;
                    dr1 = dt.Select("ManagerID = " + objID);
                    if (dr1.Length > 0)
                    {
                        dtTemp = dr1.CopyToDataTable();
                    }
                    string strBodyMan = "";
                    string strSubjectMan = "";
                    string strSMSBodyMan = "";
                    string strStaffPhoneNo = "";
                    string strStaffEmail = "";
                    string strStaffFirstName = "";
                    GetContactDetails(Convert.ToInt32(objID), ref strStaffPhoneNo, ref strStaffEmail, ref strStaffFirstName);
                    int intRecCount = dtTemp.Rows.Count;
                    // As in the partner loop, strBodyMan receives the subject and strSubjectMan
                    // the accumulated text.
                    ConstructCreditControlData(dtTemp, "", strManager, "", ByEmail, BySMS,intRecCount, ref strBodyMan, ref strSubjectMan, ref strSMSBodyMan);
                    if (intRecCount > 1 && strSubjectMan.Trim() != "")
                    {
                        strSubjectMan = "Dear " + strStaffFirstName + ",\n\n" + strSubjectMan;
                        strSubjectMan = strSubjectMan + "Regards,\n" + AccountName;
                        SendMail(strStaffEmail, strSubjectMan, strStaffFirstName, strBodyMan, "Manager", "Credit Control");
                    }
                    else SendMail(strStaffEmail, strSubjectMan, strStaffFirstName, strBodyMan, "Manager", "Credit Control");
                    if (strSMSBodyMan.Trim() != "")
                    {
                        SendMessage(strStaffPhoneNo, strSMSBodyMan, "Manager", strStaffFirstName);
                    }
                }
            }
            // Callers get every fetched row, not only the rows that produced a message.
            return dt;
        }
        /// <summary>
        /// Appends one entry per row of dtbl to strEmailBody and strSMSBody, and leaves strSub set
        /// by the last e-mail entry built. For each row it looks up the partner's and manager's
        /// contacts. It adds an e-mail entry only when ByEmail is "Yes", that role's flag is "Yes"
        /// and the person's e-mail is not blank; an SMS entry needs BySMS "Yes" and a non-blank
        /// phone. intRecCount picks the single e-mail form (with its own greeting and sign-off) or
        /// the Multiple form (a bare line). strStaff is not read.
        /// </summary>
        private void ConstructCreditControlData(DataTable dtbl, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            int intClientID;
            DateTime dtFollowUp;
            string strClientName;
            int PartnerID, ManagerID;
            string strPartnerPhoneNo = "";
            string strPartnerEmail = "";
            string strPartnerFirstName = "";
            string strManagerPhoneNo = "";
            string strManagerEmail = "";
            string strManagerFirstName = "";
            string strStaffFirstName = "";
            // The contact variables are cleared on every row. A row whose partner or manager ID is
            // 0 then skips the lookup and fails the non-blank checks, instead of reusing the
            // previous row's details.
            foreach (DataRow dr in dtbl.Rows)
            {
                intClientID = Convert.ToInt32(dr.Field<int>("ClientID"));
                dtFollowUp = Convert.ToDateTime(dr.Field<DateTime>("MaxFollowupDate"));
                strClientName = Convert.ToString(dr.Field<string>("Name"));
                PartnerID = Convert.ToInt32(dr.Field<int>("PartnerID"));
                ManagerID = Convert.ToInt32(dr.Field<int>("ManagerID"));
                strStaffFirstName = "";
                strPartnerPhoneNo = "";
                strPartnerEmail = "";
                strPartnerFirstName = "";
                strManagerPhoneNo = "";
                strManagerEmail = "";
                strManagerFirstName = "";
                PartnerID = Convert.ToInt32(dr.Field<int>("PartnerID"));
                ManagerID = Convert.ToInt32(dr.Field<int>("ManagerID"));
                // IDs of 0 or less skip the lookup, leaving that role's contact strings empty so
                // its entries are not added.
                if (ManagerID > 0)
                {
                    GetContactDetails(ManagerID, ref strManagerPhoneNo, ref strManagerEmail, ref strManagerFirstName);
                } 
                if (PartnerID > 0)
                {
                    GetContactDetails(PartnerID, ref strPartnerPhoneNo, ref strPartnerEmail, ref strPartnerFirstName);
                }
                if (ByEmail == "Yes")
                {
                    if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                    {
                        // The name comes from the Staff FirstName via RelateFunctions.GetString.
                        // ConstructCreditControlEmailBody uses it as the greeting; the Multiple
                        // form and the SMS helper ignore it.
                        strStaffFirstName=RelateFunctions.GetString("Staff", "FirstName", PartnerID);
                        if (intRecCount > 1) strEmailBody = strEmailBody + ConstructCreditControlEmailBodyMultiple(strClientName, strStaffFirstName, dtFollowUp, ref strSub);
                        else strEmailBody = strEmailBody + ConstructCreditControlEmailBody(strClientName, strStaffFirstName, dtFollowUp, ref strSub);
                    }
                    if (strManagerEmail.Trim() != "" && strManager == "Yes")
                    {
                        strStaffFirstName = RelateFunctions.GetString("Staff", "FirstName", ManagerID);
                        if (intRecCount > 1) strEmailBody = strEmailBody + ConstructCreditControlEmailBodyMultiple(strClientName, strStaffFirstName, dtFollowUp, ref strSub);
                        else strEmailBody = strEmailBody + ConstructCreditControlEmailBody(strClientName, strStaffFirstName, dtFollowUp, ref strSub);

                    }
                }
                // SMS text uses the same form whatever intRecCount is. Each entry ends in a blank
                // line, so appended entries stack as separate paragraphs.
                if (BySMS == "Yes")
                {
                    if (strPartnerPhoneNo.Trim() != "" && strPartner == "Yes")
                    {
                        strStaffFirstName = RelateFunctions.GetString("Staff", "FirstName", PartnerID);
                        strSMSBody = strSMSBody + ConstructCreditControlSMSBody(strClientName, strStaffFirstName, dtFollowUp);
                    }
                    if (strManagerPhoneNo.Trim() != "" && strManager == "Yes")
                    {
                        strStaffFirstName = RelateFunctions.GetString("Staff", "FirstName", ManagerID);
                        strSMSBody = strSMSBody + ConstructCreditControlSMSBody(strClientName, strStaffFirstName, dtFollowUp);

                    }
                }
                // Written once for every row processed.
                RelateFunctions.WriteToLogFile("Construct Credit Control data ended");
            }
        }
        /// <summary>
        /// Diary version of FetchCreditControlData. It fetches this week's tasks and sends one
        /// digest per staff member, partner and manager whose flag is "Yes". Returns the full task
        /// table, which is empty if the query failed.
        /// </summary>
        private DataTable FetchDiaryData(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dt = new DataTable();
            DateTime dtWeekEnd = GetWeekLastdate();
            DateTime dtNow = System.DateTime.Today;
            // PartnerID and ManagerID come from the task owner's Staff record through alias S, not
            // from the client.
            string strQry = " Select T.ID,T.TaskType,T.ClientID,N.Name,T.StartDateTime,T.TaskStatus,T.StaffID,T.StaffID,T.TaskDesc,S.PartnerID,S.ManagerID from Task T ";
            // The left joins keep tasks that have no client or no staff record; their Name,
            // PartnerID or ManagerID columns are then DBNull.
            strQry +=" Left Join Client C on C.ID=T.ClientID  " ;
            strQry +=" Left Join Name N on N.ID=C.NameID " ;
            strQry += " Left Join Staff S on S.ID=T.StaffID ";
            strQry += " where T.StartDateTime >= @dtNow";
            strQry += " and T.StartDateTime <= @dtWeekEnd";
            // Excludes tasks of type 'PHoliday'. The date window runs from today at midnight
            // through GetWeekLastdate(), with both ends inclusive.
            strQry +=" and T.TaskType != 'PHoliday' ";
            SqlCommand objCommand = new SqlCommand(strQry, objConnection);
            objCommand.Parameters.AddWithValue("@dtNow", dtNow);
            objCommand.Parameters.AddWithValue("@dtWeekEnd", dtWeekEnd);
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                SqlDataAdapter da = new SqlDataAdapter(objCommand);
                da.Fill(dt);
            }
            catch (SqlException ex)
            {
                RelateFunctions.WriteToLogFile("FetchDiaryData - " + ex.ToString());
                Cursor.Current = Cursors.Default;
            }
            objConnection.Close();
            objCommand.Dispose();
            // Nothing is sent when no tasks came back, including after a failed fill.
            if (dt.Rows.Count > 0)
            {
                ArrayList arrStaffID = new ArrayList();
                ArrayList arrPartner = new ArrayList();
                ArrayList arrManager = new ArrayList();
                int intTempStaffID = 0;
                int intTempPartID = 0;
                int intTempManID = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    if (strStaff == "Yes")
                    {
                        intTempStaffID = Convert.ToInt32(dr["StaffID"]);
                        if (!arrStaffID.Contains(intTempStaffID))
                        {
                            if (intTempStaffID > 0) arrStaffID.Add(intTempStaffID);
                        }
                    }
                    if (strPartner == "Yes")
                    {
                        // PartnerID and ManagerID can be DBNull because of the left join. Null
                        // becomes 0, which the > 0 test then skips.
                        intTempPartID = dr.IsNull("PartnerID") ? 0 : Convert.ToInt32(dr["PartnerID"]);
                        if (!arrPartner.Contains(intTempPartID))
                        {
                            if (intTempPartID > 0) arrPartner.Add(intTempPartID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intTempManID = dr.IsNull("ManagerID") ? 0 : Convert.ToInt32(dr["ManagerID"]);
                        if (!arrManager.Contains(intTempManID))
                        {
                            if (intTempManID > 0) arrManager.Add(intTempManID);
                        }
                    }
                }
                int intRecCountPart = dt.Select("PartnerID = " + intTempPartID).Length;
                int intRecCountMan = dt.Select("ManagerID = " + intTempManID).Length;
                // Staff digests group the tasks each staff member owns and pass only the staff
                // flag, so the "You have an upcoming..." wording is used.
                foreach (object obj in arrStaffID)
                {
                    object objID=obj;
                    DataTable dtTemp = new DataTable();
                    DataRow[] dr;
                    dr = dt.Select("StaffID = " + objID);
                    if (dr.Length > 0)
                    {
                        dtTemp = dr.CopyToDataTable();
                    }
                    string strBodyStaff = "";
                    string strSubjectStaff = "";
                    string strSMSBodyStaff = "";
                    string strStaffPhoneNo = "";
                    string strStaffEmail = "";
                    string strStaffFirstName = "";
                    // These contact details are the task owner's own, so the mail and SMS go to
                    // the owner.
                    GetContactDetails(Convert.ToInt32(objID), ref strStaffPhoneNo, ref strStaffEmail, ref strStaffFirstName);
                    int intRecCount = dtTemp.Rows.Count;
                    // As in the credit control loops, strBodyStaff receives the subject and
                    // strSubjectStaff the accumulated text.
                    ConstructDiaryData(dtTemp, "", "", strStaff, ByEmail, BySMS,intRecCount, ref strBodyStaff, ref strSubjectStaff, ref strSMSBodyStaff);
                    
                    // Text covering several tasks gets the greeting and sign-off added here;
                    // single-task text already contains them.
                    if(intRecCount>1 && strSubjectStaff.Trim() !="") 
                    {
                        strSubjectStaff = "Dear " + strStaffFirstName + ",\n\n" + strSubjectStaff;
                        strSubjectStaff = strSubjectStaff + "Regards,\n" + AccountName;
                        SendMail(strStaffEmail, strSubjectStaff, strStaffFirstName, strBodyStaff, "Staff","Diary");
                    }
                    else SendMail(strStaffEmail, strSubjectStaff, strStaffFirstName, strBodyStaff, "Staff", "Diary");
                    if (strSMSBodyStaff.Trim() != "")
                    {
                        SendMessage(strStaffPhoneNo, strSMSBodyStaff, "Staff", strStaffFirstName);
                    }
                }
                // Partner digests group tasks by the staff record's PartnerID. A partner therefore
                // gets the tasks of every staff member whose record names them.
                foreach (object obj in arrPartner)
                {
                    object objID = obj;
                    DataTable dtTemp = new DataTable();
                    DataRow[] dr1;
                    dr1 = dt.Select("PartnerID = " + objID);
                    if (dr1.Length > 0)
                    {
                        dtTemp = dr1.CopyToDataTable();
                    }
                    string strBodyPart = "";
                    string strSubjectPart = "";
                    string strSMSBodyPart = "";
                    string strStaffPhoneNo = "";
                    string strStaffEmail = "";
                    string strStaffFirstName = "";
                    GetContactDetails(Convert.ToInt32(objID), ref strStaffPhoneNo, ref strStaffEmail, ref strStaffFirstName);
                    int intRecCount = dtTemp.Rows.Count;
                    // Only the partner flag is passed, so ConstructDiaryData adds only partner
                    // entries, and no e-mail entry for tasks the partner owns.
                    ConstructDiaryData(dtTemp, strPartner, "", "", ByEmail, BySMS,intRecCount, ref strBodyPart, ref strSubjectPart, ref strSMSBodyPart);
                    if(intRecCount>1 && strSubjectPart.Trim() !="") 
                    {
                        strSubjectPart = "Dear " + strStaffFirstName + ",\n\n" + strSubjectPart;
                        strSubjectPart = strSubjectPart + "Regards,\n" + AccountName;
                        SendMail(strStaffEmail, strSubjectPart, strStaffFirstName, strBodyPart, "Partner", "Diary");
                    }
                    else SendMail(strStaffEmail, strSubjectPart, strStaffFirstName, strBodyPart, "Partner", "Diary");
                   
                    if (strSMSBodyPart.Trim() != "")
                    {
                        SendMessage(strStaffPhoneNo, strSMSBodyPart, "Partner", strStaffFirstName);
                    }
                }
                // Manager digests follow the same pattern, grouped on the staff record's
                // ManagerID.
                foreach (object obj in arrManager)
                {
                    object objID = obj;
                    DataTable dtTemp = new DataTable();
                    DataRow[] dr1;
                    dr1 = dt.Select("ManagerID = " + objID);
                    if (dr1.Length > 0)
                    {
                        dtTemp = dr1.CopyToDataTable();
                    }
                    string strBodyMan = "";
                    string strSubjectMan = "";
                    string strSMSBodyMan = "";
                    string strStaffPhoneNo = "";
                    string strStaffEmail = "";
                    string strStaffFirstName = "";
                    GetContactDetails(Convert.ToInt32(objID), ref strStaffPhoneNo, ref strStaffEmail, ref strStaffFirstName);
                    int intRecCount = dtTemp.Rows.Count;
                    // Only the manager flag is passed, so ConstructDiaryData adds only manager
                    // entries, and no e-mail entry for tasks the manager owns.
                    ConstructDiaryData(dtTemp, "", strManager, "", ByEmail, BySMS, intRecCount, ref strBodyMan, ref strSubjectMan, ref strSMSBodyMan);
                    if (intRecCount > 1 && strSubjectMan.Trim() != "")
                    {
                        strSubjectMan = "Dear " + strStaffFirstName + ",\n\n" + strSubjectMan;
                        strSubjectMan = strSubjectMan + "Regards,\n" + AccountName;
                        SendMail(strStaffEmail, strSubjectMan, strStaffFirstName, strBodyMan, "Manager", "Diary");
                    }
                    else SendMail(strStaffEmail, strSubjectMan, strStaffFirstName, strBodyMan, "Manager", "Diary");
                    if (strSMSBodyMan.Trim() != "")
                    {
                        SendMessage(strStaffPhoneNo, strSMSBodyMan, "Manager", strStaffFirstName);
                    }
                }
            }
            // Callers get every fetched task, not only the tasks that produced a message.
            return dt;
        }
        /// <summary>
        /// For each task row, looks up the owner's name and first name and the owner's PartnerID
        /// and ManagerID through RelateFunctions. It then appends entries for each role whose flag
        /// is "Yes". intRecCount == 1 picks the single e-mail form, which has its own greeting and
        /// sign-off and sets a detailed subject. Otherwise the Multiple form sets the subject to
        /// "Diary Alert " and returns a bare line for the caller to wrap.
        /// </summary>
        private void ConstructDiaryData(DataTable dtbl, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            int intStaffID;
            string strTaskType;
            string strTaskDesc;
            DateTime dt;
            int PartnerID, ManagerID;
            string strPartnerPhoneNo = "";
            string strPartnerEmail = "";
            string strPartnerFirstName = "";
            string strManagerPhoneNo = "";
            string strManagerEmail = "";
            string strManagerFirstName = "";
            string strStaffPhoneNo = "";
            string strStaffEmail = "";
            string strStaffFirstName = "";
            
            string strStaffName = "";
            foreach (DataRow dr in dtbl.Rows)
            {
                // Logged at the start of each row, paired with the "ended" message at the bottom
                // of the loop.
                RelateFunctions.WriteToLogFile("Construct Diary data started");
                intStaffID = Convert.ToInt32(dr.Field<Int32>("StaffID"));
                strTaskType = Convert.ToString(dr.Field<string>("TaskType"));
                strTaskDesc = Convert.ToString(dr.Field<string>("TaskDesc"));
                dt = Convert.ToDateTime(dr.Field<DateTime>("StartDateTime"));
                PartnerID = 0;
                ManagerID = 0;
                strPartnerPhoneNo = "";
                strPartnerEmail = "";
                strPartnerFirstName = "";
                strManagerPhoneNo = "";
                strManagerEmail = "";
                strManagerFirstName = "";
                strStaffName = "";
                strStaffFirstName = "";
                // These Staff lookups are keyed by the task's StaffID, so names and IDs reflect
                // the task owner's record at send time.
                strStaffName=RelateFunctions.GetString("Staff", "Name", intStaffID);
                strStaffFirstName = RelateFunctions.GetString("Staff", "FirstName", intStaffID);
                strStaffPhoneNo = "";
                strStaffEmail = "";
                strStaffPhoneNo=RelateFunctions.GetString("Staff", "Mobile1", intStaffID);
                strStaffEmail = RelateFunctions.GetString("Staff", "Email1", intStaffID);
                // Partner and manager are read again from the Staff record through
                // RelateFunctions.GetID. The row's PartnerID and ManagerID columns are not used
                // here.
                PartnerID = RelateFunctions.GetID("Staff","PartnerID", intStaffID);
                ManagerID = RelateFunctions.GetID("Staff", "ManagerID", intStaffID);
                if (ManagerID > 0)
                {
                    GetContactDetails(ManagerID, ref strManagerPhoneNo, ref strManagerEmail, ref strManagerFirstName);
                } 
                if (PartnerID > 0)
                {
                    GetContactDetails(PartnerID, ref strPartnerPhoneNo, ref strPartnerEmail, ref strPartnerFirstName);
                }
                // The e-mail branches need the role flag, a non-blank address for partner and
                // manager, and ByEmail "Yes".
                if (ByEmail == "Yes")
                {
                    if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                    {
                        // A partner who owns the task gets no partner e-mail entry for it.
                        if (intStaffID != PartnerID)
                        {
                            if (intRecCount == 1) strEmailBody = strEmailBody + ConstructDiaryEmailBody("Partner", strTaskType, dt, strPartnerFirstName, strStaffName, strTaskDesc, ref strSub);
                            else strEmailBody = strEmailBody + ConstructDiaryEmailBodyMultiple("Partner", strTaskType, dt, strPartnerFirstName, strStaffName, strTaskDesc, ref strSub);
                        }
                    }
                    if (strManagerEmail.Trim() != "" && strManager == "Yes")
                    {
                        if (intStaffID != ManagerID)
                        {
                            if (intRecCount == 1) strEmailBody = strEmailBody + ConstructDiaryEmailBody("Manager", strTaskType, dt, strManagerFirstName, strStaffName, strTaskDesc, ref strSub);
                            else strEmailBody = strEmailBody + ConstructDiaryEmailBodyMultiple("Manager", strTaskType, dt, strManagerFirstName, strStaffName, strTaskDesc, ref strSub);
                        }

                    }
                    // The staff entry needs no e-mail check here; when it is added, it is sent to
                    // the address the caller looked up.
                    if (strStaff == "Yes")
                    {
                        // In the Staff form, ConstructDiaryEmailBody and its Multiple form do not
                        // read the fourth argument; the owner's first name becomes the greeting.
                        if (intRecCount == 1) strEmailBody = strEmailBody + ConstructDiaryEmailBody("Staff", strTaskType, dt, strManagerFirstName, strStaffFirstName, strTaskDesc, ref strSub);
                        else strEmailBody = strEmailBody + ConstructDiaryEmailBodyMultiple("Staff", strTaskType, dt, strManagerFirstName, strStaffFirstName, strTaskDesc, ref strSub);
                    }
                }
                // The SMS branches mirror the e-mail branches but handle self-ownership
                // differently.
                if (BySMS == "Yes")
                {
                    if (strPartnerPhoneNo.Trim() != "" && strPartner == "Yes")
                    {
                        // The partner SMS is skipped only when the partner owns the task and staff
                        // alerts are on, so the owner hears about it once, through the staff
                        // entry. Example: staff 5 with PartnerID 5 and strStaff "Yes" gets only
                        // the staff entry; with strStaff "" the partner entry is added instead.
                        // The partner loop passes strStaff as "", so there this test always
                        // passes.
                        if (intStaffID != PartnerID || (intStaffID == PartnerID && strStaff != "Yes"))
                        {
                            // Both arms build the same SMS text; the task count does not change
                            // the SMS wording.
                            if (intRecCount == 1) strSMSBody = strSMSBody + ConstructDiarySMSBody("Partner", strTaskType, dt, strPartnerFirstName, strTaskDesc);
                            else strSMSBody = strSMSBody + ConstructDiarySMSBody("Partner", strTaskType, dt, strPartnerFirstName, strTaskDesc);
                        }
                    }
                    if (strManagerPhoneNo.Trim() != "" && strManager == "Yes")
                    {
                        // Same rule for managers: skipped only when the manager owns the task and
                        // staff alerts are on.
                        if (intStaffID != ManagerID || (intStaffID == ManagerID && strStaff != "Yes"))
                        {
                            if (intRecCount == 1) strSMSBody = strSMSBody + ConstructDiarySMSBody("Manager", strTaskType, dt, strManagerFirstName, strTaskDesc);
                            else strSMSBody = strSMSBody + ConstructDiarySMSBody("Manager", strTaskType, dt, strManagerFirstName, strTaskDesc);
                        }
                    }
                    // The staff SMS entry uses the owner's first name, which the Staff form of
                    // ConstructDiarySMSBody does not print.
                    if (strStaff == "Yes")
                    {
                        if (intRecCount == 1) strSMSBody = strSMSBody + ConstructDiarySMSBody("Staff", strTaskType, dt, strStaffFirstName, strTaskDesc);
                        else strSMSBody = strSMSBody + ConstructDiarySMSBody("Staff", strTaskType, dt, strStaffFirstName, strTaskDesc);
                    }
                }
                RelateFunctions.WriteToLogFile("Construct Diary data ended");
            }
        }
        /// <summary>
        /// Single-task e-mail. For the owner ("Staff"), the greeting uses strStaffName and the
        /// subject reads "Diary Alert for &lt;type&gt; on  &lt;date&gt; &lt;time&gt;". For a
        /// partner or manager, the greeting uses strPartnerName and the subject and text name the
        /// owner. ToShortDateString and ToShortTimeString follow the current culture. Example: type
        /// Meeting with description Budget gives "You have an upcoming Meeting Budget on
        /// &lt;date&gt; &lt;time&gt;. ".
        /// </summary>
        private string ConstructDiaryEmailBody(string strStaffType, string strTaskType, DateTime dt, string strPartnerName, string strStaffName,string strTaskDesc, ref string strSubject)
        {
            string strMessageBody = "";
            if (strStaffType == "Staff")
            {
                strSubject = "Diary Alert for " + strTaskType + " on  " + dt.ToShortDateString() + " " + dt.ToShortTimeString();
                strMessageBody = "Dear " + strStaffName + ",\n\n";
                strMessageBody += "You have an upcoming " + strTaskType + " " + strTaskDesc + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". ";
                strMessageBody += "\n\nRegards,\n" + AccountName;
            }
            else
            {
                strSubject = "Diary Alert for " + strStaffName + " (" + strTaskDesc + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ")";
                strMessageBody = "Dear " + strPartnerName + ",\n\n";
                strMessageBody += strStaffName + " has an upcoming " + strTaskType + " " + strTaskDesc + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". ";
                strMessageBody += "\n\nRegards,\n" + AccountName;
            }
            return strMessageBody;
        }
        /// <summary>
        /// Multi-task form. The subject is just "Diary Alert " and the result is one line ending in
        /// a blank line, with no greeting, for the caller to wrap. strPartnerName is not read.
        /// </summary>
        private string ConstructDiaryEmailBodyMultiple(string strStaffType, string strTaskType, DateTime dt, string strPartnerName, string strStaffName, string strTaskDesc, ref string strSubject)
        {
            string strMessageBody = "";
            if (strStaffType == "Staff")
            {
                strSubject = "Diary Alert ";
                strMessageBody +="You have an upcoming " + strTaskType + " " + strTaskDesc + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". \n\n";
            }
            else
            {
                strSubject = "Diary Alert ";
                strMessageBody +=strStaffName + " has an upcoming " + strTaskType + " " + strTaskDesc + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". \n\n";
            }
            return strMessageBody;
        }
        /// <summary>
        /// SMS line for one task. The trailing blank line separates entries appended together, and
        /// only the non-Staff form prints strStaffName.
        /// </summary>
        private string ConstructDiarySMSBody(string strStaffType, string strTaskType, DateTime dt,string strStaffName,string strTaskDesc)
        {
            string strMessageBody = "";
            if (strStaffType == "Staff")
            {
                strMessageBody = "You have an upcoming " + strTaskType + " " + strTaskDesc + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". ";
                strMessageBody += "\n\n";
            }
            else
            {
                strMessageBody = strStaffName + " has an upcoming " + strTaskType + " " + strTaskDesc + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". ";
                strMessageBody += "\n\n";
            }
            return strMessageBody;
        }
        /// <summary>
        /// Single-row credit control mail. The subject names the client, and the body has a
        /// greeting, the follow-up date (date only, current culture) and three blank lines before
        /// the AccountName sign-off.
        /// </summary>
        private string ConstructCreditControlEmailBody(string strClientName, string strPartnerName, DateTime dtFollowUp, ref string strSubject)
        {
            string strMessageBody = "";
            strSubject = "Credit Control Follow Up Alert for " + strClientName;
            strMessageBody = "Dear " + strPartnerName + ",\n\n";
            strMessageBody += "You will need to follow up " + strClientName + " on :- " + dtFollowUp.ToShortDateString() + ". ";
            strMessageBody += "\n\n";
            strMessageBody += "\n\nRegards,\n" + AccountName;
            return strMessageBody;
        }
        /// <summary>
        /// Multi-row form. It sets a generic subject and returns one line ending in a blank line,
        /// with no greeting; strPartnerName is not read.
        /// </summary>
        private string ConstructCreditControlEmailBodyMultiple(string strClientName, string strPartnerName, DateTime dtFollowUp, ref string strSubject)
        {
            string strMessageBody = "";
            strSubject = "Credit Control Follow Up Alert ";
            strMessageBody = "You will need to follow up " + strClientName + " on " + dtFollowUp.ToShortDateString() + ". \n\n";
            return strMessageBody;
        }
        /// <summary>
        /// SMS entry ending in a blank line so that appended entries stay apart; strPartnerName is
        /// not read.
        /// </summary>
        private string ConstructCreditControlSMSBody(string strClientName, string strPartnerName, DateTime dtFollowUp)
        {
            string strMessageBody = "";
            strMessageBody = "You will need to follow up " + strClientName + " on " + dtFollowUp.ToShortDateString() + ". ";
            strMessageBody += "\n\n";
            return strMessageBody;
        }
        /// <summary>
        /// Same sentence as ConstructCreditControlSMSBody but without the trailing blank line, so
        /// consecutive results would run together on one line.
        /// </summary>
        private string ConstructCreditControlSMSBodyMultiple(string strClientName, string strPartnerName, DateTime dtFollowUp)
        {
            string strMessageBody = "";
            strMessageBody = "You will need to follow up " + strClientName + " on " + dtFollowUp.ToShortDateString() + ". ";
            return strMessageBody;
        }
    }
}

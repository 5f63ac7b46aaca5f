/*
 * Finds outstanding client deadlines and client fee records, groups them by the staff member,
 * partner or manager responsible, and sends each person one email and one SMS built from their
 * rows. Each fetch method queries the shared objConnection and collects distinct positive
 * recipient IDs. It then slices the result per recipient with DataTable.Select, reads contact
 * details with GetContactDetails, and hands each slice to a Construct method that appends one
 * section per row to ref email and SMS strings. The JustOnce path also skips deadlines already
 * logged in AlertData for the current send-to role and logs each row it processes through
 * InsertDeadLineData, so later runs skip those rows. Every database step in this file closes
 * objConnection if it is open, reopens it and closes it afterwards, so these calls must run one
 * after another.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Text;

namespace AlertManager
{
    public partial class frmMain : Form
    {
        #region Deadline Date Section
        /// <summary>
        /// Sends deadline alerts only for deadlines that no earlier run has recorded in AlertData
        /// for the same send-to role. Each flag argument is compared with the exact string "Yes".
        /// ByEmail and BySMS pass straight through to ConstructDeadlineDataJustOnce, which decides
        /// which channels get text. Every deadline it processes is written to AlertData during
        /// construction, and that record is what keeps the fetch query from returning the deadline
        /// on a later run.
        /// </summary>
        private void FetchDeadLineDataJustOnce(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dtbl = new DataTable();
            // Upper bound for the query: every applicable outstanding deadline on or before this
            // value is included. Overdue deadlines therefore keep qualifying until they are
            // recorded in AlertData or their status changes.
            DateTime dtWeek = GetWeekLastdate();
            DateTime dtToday = DateTime.Today;
            string strSendTo = "";
            // Picks a single send-to role, used both to filter AlertData and to record rows. Staff
            // overrides the other two. With Partner=Yes, Manager=Yes and Staff=No the role is
            // "Partner". With Partner=Yes and Staff=Yes it is "Staff". If no flag is "Yes" it
            // stays empty.
            if (strPartner == "Yes") strSendTo = "Partner"; else if (strManager == "Yes") strSendTo = "Manager";
            if (strStaff == "Yes") strSendTo = "Staff"; 
            // Selects each client deadline with the client name, the status text, the assigned
            // staff member, and that staff member's partner and manager from the Staff table.
            // Later steps locate columns by these aliases (Name, ClientID, Start, EndDate,
            // TaskStatus, StaffID, PartnerID, ManagerID), so renaming an alias breaks them.
            string strSQL = " Select N.Name, CD.ID as ID,CD.ClientID,DD.DescriptionDate as Subject,'Normal' as TaskPriority, ";
            // Start and EndDate are the deadline shifted by 9 and 17 hours. Adding
            // DateAdd(minute,0,0), which is the datetime zero point, leaves the value unchanged. A
            // deadline stored at midnight therefore gives Start at 09:00 and EndDate at 17:00 on
            // the same day.
            strSQL = strSQL + " DateAdd(hour,9,CD.DeadlineDate)+DateAdd(minute,0,0) as Start,  "; 
            strSQL = strSQL + " DateAdd(hour,17,CD.DeadlineDate)+DateAdd(minute,0,0) as EndDate,  ";
            strSQL = strSQL + " DDS.Description as TaskStatus,'ClientDeadlineDates' as TType,CD.StaffID,S.PartnerID,S.ManagerID   "; 
            strSQL = strSQL + " from ClientDeadlineDates CD inner Join DefineDeadlineDates DD on DD.ID=CD.DateDescID   "; 
            strSQL = strSQL + " inner Join DeadlineStatus DDS on DDS.ID=CD.StatusID    ";
            strSQL = strSQL + " Left join ClientDeadlineDateSetup CDS on CDS.DateID=CD.DateDescID and CD.ClientID=CDS.ClientID   ";
            strSQL = strSQL + " Left Join Client C on C.ID=CD.ClientID  ";
            strSQL = strSQL + " Left join Name N on N.ID=C.NameID  ";
            strSQL = strSQL + " Left join Staff S on S.ID=CD.StaffID  ";
            // An AlertData row matches when it has the same client, a DueDate equal to this
            // deadline's EndDate, and the current send-to role. Section is not part of the match,
            // so any AlertData row with those three values counts.
            strSQL = strSQL + " left join AlertData AD on (AD.ClientID=CD.ClientID and DateAdd(hour,17,CD.DeadlineDate)+DateAdd(minute,0,0) = AD.DueDate  And SendTo = @SendTo)";
            // CDS is left-joined, but this condition requires a matching setup row marked
            // Applicable. Deadlines with no setup row are dropped.
            strSQL = strSQL + " Where  CDS.Applicable = 'Yes'   ";
            strSQL = strSQL + " and DDS.Description= 'Outstanding' ";
            // The join already requires an equal DueDate, so any matched AlertData row fails the
            // <> test. Only deadlines with no AlertData match remain. This anti-join is what stops
            // an alert from repeating for the same client, EndDate and role.
            strSQL = strSQL + " and ((ad.duedate<>DateAdd(hour,17,CD.DeadlineDate)+DateAdd(minute,0,0) or Ad.DueDate is null) ) ";
            strSQL = strSQL + " and CD.DeadlineDate <= @DeadlineDate ";

            SqlCommand myCommand = new SqlCommand(strSQL, objConnection);

            // An empty strSendTo (no flag set) matches only AlertData rows whose SendTo is an
            // empty string.
            myCommand.Parameters.AddWithValue("@SendTo", strSendTo);
            myCommand.Parameters.AddWithValue("@DeadlineDate", dtWeek);

            try
            {
                // objConnection is a shared field. Closing it before opening lets this method
                // start cleanly even if an earlier call left it open.
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(dtbl);

            }
            catch
            {
                // Any exception from opening or filling is swallowed here. dtbl keeps whatever it
                // held when the error occurred, and the row-count check below decides whether
                // anything is sent.
                Cursor.Current = Cursors.Default;

            }
            // This runs after the try on both success and failure. The helpers called below open
            // and close the connection themselves.
            objConnection.Close();
            myCommand.Dispose();
            // An empty result sends nothing, including one left by a failed query.
            if (dtbl.Rows.Count > 0)
            {
                // Distinct recipient IDs, one list per role. Only the lists whose role flag is
                // "Yes" get filled.
                ArrayList arrStaff = new ArrayList();
                ArrayList arrPartner = new ArrayList();
                ArrayList arrManager = new ArrayList();
                Int32 intStaff = 0;
                Int32 intPartner = 0;
                Int32 intManager = 0;
                foreach (DataRow dr in dtbl.Rows)
                {
                    if (strStaff == "Yes")
                    {
                        // ArrayList.Contains compares the boxed integers by value, so each staff
                        // ID is listed once however many deadlines it has. IDs of zero or less are
                        // not collected.
                        intStaff = Convert.ToInt32(dr["StaffID"]);
                        if (!arrStaff.Contains(intStaff))
                        {
                            if (intStaff > 0) arrStaff.Add(intStaff);
                        }
                    }
                    if (strPartner == "Yes")
                    {
                        // A NULL PartnerID becomes 0 and is then skipped by the > 0 test. This
                        // covers a staff member with no partner, or no staff row from the left
                        // join.
                        intPartner = dr.IsNull("PartnerID") ? 0 : Convert.ToInt32(dr["PartnerID"]);
                        if (!arrPartner.Contains(intPartner))
                        {
                            if (intPartner > 0) arrPartner.Add(intPartner);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManager = dr.IsNull("ManagerID") ? 0 : Convert.ToInt32(dr["ManagerID"]);
                        if (!arrManager.Contains(intManager))
                        {
                            if (intManager > 0) arrManager.Add(intManager);
                        }
                    }
                }

                int iPartnerCount = dtbl.Select("PartnerID = " + intPartner).Length;
                int iManagerCount = dtbl.Select("ManagerID = " + intManager).Length;
                // One pass per staff member, producing a single message that covers all of their
                // deadlines in this result.
                foreach (var obStaff in arrStaff)
                {
                    string strSubject = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    string strContactPhone = "";
                    int j = 0;
                    DataTable dtDeadLineData = new DataTable();

                    // The filter expression is built from the boxed ID, for example "StaffID =
                    // 12", and returns every deadline row assigned to that staff member.
                    DataRow[] rows = dtbl.Select("StaffID = " + obStaff);
                    // CopyToDataTable throws on an empty sequence, so the copy is made only when
                    // rows exist. Otherwise the empty table gives j = 0 and nothing is built.
                    if (rows.Length > 0)
                    {
                        dtDeadLineData = rows.CopyToDataTable();
                    }
                    strContactEmail = "";
                    strContactName = "";
                    strSubject = "";
                    strEmailBody = "";
                    strSMSBody = "";
                    // GetContactDetails fills its ref arguments in the order phone, email, name.
                    // Here strContactName therefore receives the phone and strContactPhone
                    // receives the display name. The greeting, SendMail and SendMessage below use
                    // them in that sense.
                    GetContactDetails(Convert.ToInt32(obStaff), ref strContactName, ref strContactEmail, ref strContactPhone);
                    j = dtDeadLineData.Rows.Count;
                    // Only strStaff is passed as a role flag, so only the builder's staff branches
                    // add text. Rows are recorded under the role "Staff". The subject, email body
                    // and SMS body come back through the ref strings.
                    ConstructDeadlineDataJustOnce(dtDeadLineData, "", "", strStaff, ByEmail, BySMS, j, ref strSubject, ref strEmailBody, ref strSMSBody, "Staff");
                    // With two or more deadlines the builder uses the Multiple email builder for
                    // each row, and the greeting and sign-off are wrapped around the result here.
                    // With one deadline, the body from ConstructDeadlineEmailBody is sent as
                    // built. A blank body sends no email in either case.
                    if (j > 1 && strEmailBody.Trim() != "")
                    {
                        // strContactPhone holds the Staff FirstName, or Name if FirstName is NULL,
                        // because of the ref order noted above. AccountName supplies the sign-off.
                        strEmailBody = "Dear " + strContactPhone + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Staff", "DeadLines");
                    }
                    else
                        if (strEmailBody.Trim() != "") SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Staff", "DeadLines");
                    // The SMS is sent independently of the email, and only when the builder
                    // appended non-blank SMS text, which needs BySMS to be "Yes".
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactName, strSMSBody, "Staff", strContactPhone);
                    }

                }
                // Partner pass: each partner gets one message covering every row whose PartnerID
                // column is theirs.
                foreach (var obPartner in arrPartner)
                {
                    string strSubject = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    string strContactPhone = "";
                    int j = 0;
                    DataTable dtDeadLineData = new DataTable();

                    DataRow[] rows = dtbl.Select("PartnerID = " + obPartner);
                    if (rows.Length > 0)
                    {
                        dtDeadLineData = rows.CopyToDataTable();
                    }
                    strContactEmail = "";
                    strContactName = "";
                    strSubject = "";
                    strEmailBody = "";
                    strSMSBody = "";
                    // Same ref order as in the staff pass: strContactPhone ends up holding the
                    // partner's name and strContactName the partner's phone.
                    GetContactDetails(Convert.ToInt32(obPartner), ref strContactName, ref strContactEmail, ref strContactPhone);
                    j = dtDeadLineData.Rows.Count;
                    // Only strPartner is passed, so the builder adds partner sections only. Rows
                    // are recorded under strSendTo, which is "Partner" here unless Staff was also
                    // "Yes", in which case it is "Staff".
                    ConstructDeadlineDataJustOnce(dtDeadLineData, strPartner, "", "", ByEmail, BySMS, j, ref strSubject, ref strEmailBody, ref strSMSBody, strSendTo);
                    if (j > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strContactPhone + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Partner", "DeadLines");
                    }
                    else
                        if (strEmailBody.Trim() != "") SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Partner", "DeadLines");
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactName, strSMSBody, "Partner", strContactPhone);
                    }

                }
                // The manager pass mirrors the partner pass, keyed on the ManagerID column.
                foreach (var obManager in arrManager)
                {
                    string strSubject = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    string strContactPhone = "";
                    int j = 0;
                    DataTable dtDeadLineData = new DataTable();

                    DataRow[] rows = dtbl.Select("ManagerID = " + obManager);
                    if (rows.Length > 0)
                    {
                        dtDeadLineData = rows.CopyToDataTable();
                    }
                    strContactEmail = "";
                    strContactName = "";
                    strSubject = "";
                    strEmailBody = "";
                    strSMSBody = "";
                    GetContactDetails(Convert.ToInt32(obManager), ref strContactName, ref strContactEmail, ref strContactPhone);
                    j = dtDeadLineData.Rows.Count;
                    // With Partner and Manager both "Yes" and Staff not, strSendTo is "Partner",
                    // so this pass also records its rows under "Partner".
                    ConstructDeadlineDataJustOnce(dtDeadLineData, "", strManager, "", ByEmail, BySMS, j, ref strSubject, ref strEmailBody, ref strSMSBody, strSendTo);
                    if (j > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strContactPhone + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Manager", "DeadLines");
                    }
                    else
                        if (strEmailBody.Trim() != "") SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Manager", "DeadLines");
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactName, strSMSBody, "Manager", strContactPhone);
                    }

                }

            }
        }
        /// <summary>
        /// Walks the rows for one recipient, records each row in AlertData, and appends one section
        /// per row to the ref email and SMS strings. Each caller in this file sets only one of
        /// strPartner, strManager and strStaff, and that flag decides whose sections are added.
        /// intRecCount is the recipient's total row count, not a position, and it chooses between
        /// the single and multiple email builders.
        /// </summary>
        private void ConstructDeadlineDataJustOnce(DataTable dtClient, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody, string strSendTo)
        {
            foreach (DataRow r in dtClient.Rows)
            {
                RelateFunctions.WriteToLogFile("Construct Client DeadLine data Just Once started");
                // Field<int> and Field<DateTime> throw on NULL, so ClientID, EndDate, Start and
                // StaffID must be non-null in every row passed in.
                Int32 intClientID = Convert.ToInt32(r.Field<int>("ClientID"));
                DateTime dtEnd = Convert.ToDateTime(r.Field<DateTime>("EndDate"));
                // The row is recorded before any text is built and regardless of the flags. It is
                // marked for this role even if no email or SMS results, and the next fetch skips
                // it. A row seen by the staff, partner and manager passes is recorded once per
                // pass, and the upsert keeps one AlertData row per key.
                InsertDeadLineData("DeadLine", intClientID, dtEnd, strSendTo);
                string strName = "";
                string strTaskStatus = "";
                DateTime dtStart = Convert.ToDateTime(r.Field<DateTime>("Start"));
                Int32 intStaffID = Convert.ToInt32(r.Field<int>("StaffID"));
                strName = Convert.ToString(r.Field<string>("Name"));
                strTaskStatus = Convert.ToString(r.Field<string>("TaskStatus"));
                Int32 intPartnerID = 0;
                Int32 intManagerID = 0;
                string strPartnerPhone = "";
                string strPartnerEmail = "";
                string strPartnerName = "";
                string strManagerPhone = "";
                string strManagerEmail = "";
                string strManagerName = "";
                string strStaffPhone = "";
                string strStaffEmail = "";
                string strStaffName = "";
                string strStaffFirstName = "";
                // Staff details come from RelateFunctions lookups by the row's StaffID. The full
                // Name goes into partner and manager sections, and FirstName into staff sections.
                strStaffName = RelateFunctions.GetString("Staff", "Name", intStaffID);
                strStaffFirstName = RelateFunctions.GetString("Staff", "FirstName", intStaffID);
                strStaffPhone = "";
                strStaffEmail = "";
                strStaffPhone = RelateFunctions.GetString("Staff", "Mobile1", intStaffID);
                strStaffEmail = RelateFunctions.GetString("Staff", "Email1", intStaffID);
                // Partner and manager IDs are read again from the Staff record, not from the row's
                // PartnerID and ManagerID columns. Their contact details are fetched only for
                // positive IDs; otherwise the strings stay empty and the email and SMS tests below
                // fail.
                intPartnerID = RelateFunctions.GetID("Staff", "PartnerID", intStaffID);
                intManagerID = RelateFunctions.GetID("Staff", "ManagerID", intStaffID);
                if (intManagerID > 0)
                {
                    // Here the ref arguments line up with GetContactDetails's order of phone,
                    // email, name.
                    GetContactDetails(intManagerID, ref strManagerPhone, ref strManagerEmail, ref strManagerName);
                }
                if (intPartnerID > 0)
                {
                    GetContactDetails(intPartnerID, ref strPartnerPhone, ref strPartnerEmail, ref strPartnerName);
                }
                // Email sections for a partner or manager need a non-blank email on file and their
                // role flag, and are skipped when the staff member is their own partner or
                // manager. The staff section needs only the staff flag.
                if (ByEmail == "Yes")
                {
                    if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                    {
                        if (intStaffID != intPartnerID)
                        {
                            // intRecCount > 1 picks ConstructDeadlineEmailBodyMultiple, otherwise
                            // ConstructDeadlineEmailBody. Both receive strSub by ref, which is how
                            // the caller's subject gets filled.
                            if (intRecCount > 1) strEmailBody = strEmailBody + ConstructDeadlineEmailBodyMultiple("Partner", strName, dtStart, strPartnerName, strStaffName, strTaskStatus, ref strSub); else strEmailBody = strEmailBody + ConstructDeadlineEmailBody("Partner", strName, dtStart, strPartnerName, strStaffName, strTaskStatus, ref strSub);
                        }
                    }
                    if (strManagerEmail.Trim() != "" && strManager == "Yes")
                    {
                        if (intStaffID != intManagerID)
                        {
                            if (intRecCount > 1) strEmailBody = strEmailBody + ConstructDeadlineEmailBodyMultiple("Manager", strName, dtStart, strManagerName, strStaffName, strTaskStatus, ref strSub); else strEmailBody = strEmailBody + ConstructDeadlineEmailBody("Manager", strName, dtStart, strManagerName, strStaffName, strTaskStatus, ref strSub);
                        }
                    }
                    if (strStaff == "Yes")
                    {
                        // Staff sections pass the partner's name together with the staff member's
                        // first name.
                        if (intRecCount > 1) strEmailBody = strEmailBody + ConstructDeadlineEmailBodyMultiple("Staff", strName, dtStart, strPartnerName, strStaffFirstName, strTaskStatus, ref strSub); else strEmailBody = strEmailBody + ConstructDeadlineEmailBody("Staff", strName, dtStart, strPartnerName, strStaffFirstName, strTaskStatus, ref strSub);
                    }

                }

                // SMS sections are built separately from the email ones and depend only on the
                // phone numbers fetched above and the flags.
                if (BySMS == "Yes")
                {
                    if (strPartnerPhone.Trim() != "" && strPartner == "Yes")
                    {
                        // Unlike the email rule, the partner SMS is kept when the staff member is
                        // the partner, as long as strStaff is not "Yes". The partner pass always
                        // passes an empty strStaff. For example, staff 5 whose partner is also 5
                        // gets no partner email section but does get the partner SMS section.
                        if (intStaffID != intPartnerID || (intStaffID == intPartnerID && strStaff != "Yes"))
                        {
                            RelateFunctions.WriteToLogFile("Send SMS to Partner started");
                            strSMSBody = strSMSBody + ConstructDeadlineSMSBody("Partner", strName, dtStart, strPartnerName, strStaffName, strTaskStatus);
                        }
                    }
                    if (strManagerPhone.Trim() != "" && strManager == "Yes")
                    {
                        // The manager SMS follows the same rule: a staff member who is their own
                        // manager still gets it, because the manager pass passes an empty
                        // strStaff.
                        if (intStaffID != intManagerID || (intStaffID == intManagerID && strStaff != "Yes"))
                        {
                            strSMSBody = strSMSBody + ConstructDeadlineSMSBody("Manager", strName, dtStart, strPartnerName, strStaffName, strTaskStatus);
                        }
                    }
                    if (strStaff == "Yes")
                    {
                        strSMSBody = strSMSBody + ConstructDeadlineSMSBody("Staff", strName, dtStart, strPartnerName, strStaffFirstName, strTaskStatus);
                    }
                }
                // The start and end log lines are written once per row, not once per call.
                RelateFunctions.WriteToLogFile("Construct Client DeadLine data Just Once ended");
            }

        }

        /// <summary>
        /// Reads one staff member's phone, email and display name by ID, preferring Phone1, Email1
        /// and FirstName over Phone2, Email2 and Name. The ref parameters are written in the order
        /// phone, email, name whatever their names at the call site. If no row matches or the query
        /// fails, the refs keep the values the caller passed in.
        /// </summary>
        private void GetContactDetails(int intID, ref string strPartnerPhone, ref string strPartnerEmail, ref string strStaffName)
        {
            string strSQL = " Select Coalesce(Phone1,Phone2) as Phone,Coalesce(Email1,Email2) as Email,Coalesce(FirstName,Name) as Name from Staff Where ID=@ID";
            SqlCommand myCommand = new SqlCommand(strSQL, objConnection);
            myCommand.Parameters.AddWithValue("@ID", intID);
            try
            {
                // Closing the shared connection first means this call must not run while another
                // reader on objConnection is still open.
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    // Convert.ToString turns DBNull (both columns NULL) into an empty string,
                    // which callers treat as having no contact for that channel.
                    strPartnerPhone = Convert.ToString(myReader["Phone"]);
                    strPartnerEmail = Convert.ToString(myReader["Email"]);
                    strStaffName = Convert.ToString(myReader["Name"]);

                }
                myReader.Close();

            }
            catch
            {
                // On any error the refs are left as they were and only the cursor is reset.
                Cursor.Current = Cursors.Default;

            }
            objConnection.Close();
            myCommand.Dispose();
        }
        /// <summary>
        /// Records that an alert was produced, keyed on Section, ClientID, DueDate and SendTo. If
        /// the key already exists, the UPDATE rewrites the same values, so repeated calls still
        /// leave one row. Otherwise a new row is inserted. The fetch query matches these rows on
        /// ClientID, DueDate and SendTo.
        /// </summary>
        private void InsertDeadLineData( string strSection, int intClientID, DateTime dtDueDate,string strSendTo)
        {
            String strSQL = " IF EXISTS (Select * from AlertData where Section=@Section and ClientID=@ClientID and Duedate=@DueDate and SendTo=@SendTo) "
                    +" Update AlertData set  ClientID=@ClientID,Duedate=@DueDate where "
                    +" Section=@Section and ClientID=@ClientID and Duedate=@DueDate and SendTo=@SendTo"
                    +" ELSE "
                    +" INSERT INTO AlertData ( Section,Duedate,ClientID,SendTo) " 
                    + " VALUES (@Section,@Duedate,@ClientID,@SendTo) "
                    +" SELECT @@IDENTITY AS ID";
            SqlCommand myCommand = new SqlCommand(strSQL, objConnection);
            myCommand.Parameters.AddWithValue("@Section", strSection);
            myCommand.Parameters.AddWithValue("@DueDate", dtDueDate);
            myCommand.Parameters.AddWithValue("@ClientID", intClientID);
            myCommand.Parameters.AddWithValue("@SendTo", strSendTo);
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                // ExecuteNonQuery discards the result set of the trailing SELECT @@IDENTITY, so no
                // ID comes back. If this fails, the exception is swallowed, the deadline is not
                // recorded, and a later JustOnce fetch can return it again.
                myCommand.ExecuteNonQuery();

            }
            catch
            {
                Cursor.Current = Cursors.Default;

            }
            objConnection.Close();
            myCommand.Dispose();
        }

        /// <summary>
        /// Groups and sends like FetchDeadLineDataJustOnce but without the AlertData filter or any
        /// recording. Each call therefore includes every applicable outstanding deadline up to the
        /// bound. Only SqlException is caught and logged here. The full fetched table is returned
        /// after the messages are sent.
        /// </summary>
        private DataTable FetchDeadLineData(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dtbl = new DataTable();
            DateTime dtWeek = GetWeekLastdate();
            DateTime dtToday = DateTime.Today;
            string strSQL= " Select N.Name, CD.ID as ID,CD.ClientID,DD.DescriptionDate as Subject,'Normal' as TaskPriority, ";
            strSQL = strSQL + " DateAdd(hour,9,CD.DeadlineDate)+DateAdd(minute,0,0) as Start,  "; 
            strSQL = strSQL+" DateAdd(hour,17,CD.DeadlineDate)+DateAdd(minute,0,0) as EndDate,  ";
            strSQL = strSQL + " DDS.Description as TaskStatus,'ClientDeadlineDates' as TType,CD.StaffID,S.PartnerID,S.ManagerID   "; 
            strSQL = strSQL + " from ClientDeadlineDates CD inner Join DefineDeadlineDates DD on DD.ID=CD.DateDescID   "; 
            strSQL = strSQL + " inner Join DeadlineStatus DDS on DDS.ID=CD.StatusID    ";
            strSQL = strSQL+" Left join ClientDeadlineDateSetup CDS on CDS.DateID=CD.DateDescID and CD.ClientID=CDS.ClientID   ";
            strSQL = strSQL + " Left Join Client C on C.ID=CD.ClientID  ";
            strSQL = strSQL + " Left join Name N on N.ID=C.NameID  ";
            strSQL = strSQL + " Left join Staff S on S.ID=CD.StaffID  ";
            strSQL = strSQL+" Where  CDS.Applicable = 'Yes'   ";
            strSQL = strSQL+" and DDS.Description= 'Outstanding' ";
            // There is no AlertData join, so the result depends only on the setup, the status and
            // the date bound, not on earlier runs.
            strSQL = strSQL + " and CD.DeadlineDate <= @DeadlineDate ";

            SqlCommand myCommand = new SqlCommand(strSQL, objConnection);

            myCommand.Parameters.AddWithValue("@DeadlineDate",dtWeek );

            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(dtbl);

            }
            catch (SqlException myException)
            {
                // The full exception text is logged with the method name before the cursor is
                // reset and an empty or partial table is processed.
                RelateFunctions.WriteToLogFile("FetchDeadLineData - " + myException.ToString());
                Cursor.Current = Cursors.Default;

            }
            objConnection.Close();
            myCommand.Dispose();
            // As in the JustOnce path, an empty table skips all sending and is returned as is.
            if (dtbl.Rows.Count > 0)
            {
                ArrayList arrStaff = new ArrayList();
                ArrayList arrPartner = new ArrayList();
                ArrayList arrManager = new ArrayList();
                Int32 intStaff = 0;
                Int32 intPartner = 0;
                Int32 intManager = 0;
                foreach (DataRow dr in dtbl.Rows)
                {
                    if (strStaff == "Yes")
                    {
                        intStaff = Convert.ToInt32(dr["StaffID"]);
                        if (!arrStaff.Contains(intStaff))
                        {
                            if (intStaff > 0) arrStaff.Add(intStaff);
                        }
                    }
                    if (strPartner == "Yes")
                    {
                        intPartner = dr.IsNull("PartnerID") ? 0 : Convert.ToInt32(dr["PartnerID"]);
                        if (!arrPartner.Contains(intPartner))
                        {
                            if (intPartner > 0) arrPartner.Add(intPartner);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManager = dr.IsNull("ManagerID") ? 0 : Convert.ToInt32(dr["ManagerID"]);
                        if (!arrManager.Contains(intManager))
                        {
                            if (intManager > 0) arrManager.Add(intManager);
                        }
                    }
                }

                int iPartnerCount = dtbl.Select("PartnerID = " + intPartner).Length;
                int iManagerCount = dtbl.Select("ManagerID = " + intManager).Length;
                foreach (var obStaff in arrStaff)
                {
                    string strSubject = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    string strContactPhone = "";
                    int j = 0;
                    DataTable dtDeadLineData = new DataTable();

                    // The same per-staff slicing as the JustOnce path, for example "StaffID = 12"
                    // selects all of that staff member's rows.
                    DataRow[] rows = dtbl.Select("StaffID = " + obStaff);
                    if (rows.Length > 0)
                    {
                        dtDeadLineData = rows.CopyToDataTable();
                    }
                    strContactEmail = "";
                    strContactName = "";
                    strSubject = "";
                    strEmailBody = "";
                    strSMSBody = "";
                    GetContactDetails(Convert.ToInt32(obStaff), ref strContactName, ref strContactEmail, ref strContactPhone);
                    j = dtDeadLineData.Rows.Count;
                    // ConstructDeadLineData takes no send-to role because it records nothing in
                    // AlertData.
                    ConstructDeadLineData(dtDeadLineData, "", "", strStaff, ByEmail, BySMS, j, ref strSubject, ref strEmailBody, ref strSMSBody);
                    if (j > 1 && strEmailBody.Trim() != "")
                    {
                           strEmailBody = "Dear " + strContactPhone + ",\n\n" + strEmailBody;
                           strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                           SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Staff", "Deadlines");
                    }
                    else
                        if (strEmailBody.Trim() != "") SendMail(strContactEmail, strEmailBody, strContactPhone ,strSubject, "Staff", "Deadlines");
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactName, strSMSBody, "Staff", strContactPhone);
                    }

                }
                foreach (var obPartner in arrPartner)
                {
                    string strSubject = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    string strContactPhone = "";
                    int j = 0;
                    DataTable dtDeadLineData = new DataTable();

                    DataRow[] rows = dtbl.Select("PartnerID = " + obPartner);
                    if (rows.Length > 0)
                    {
                        dtDeadLineData = rows.CopyToDataTable();
                    }
                    strContactEmail = "";
                    strContactName = "";
                    strSubject = "";
                    strEmailBody = "";
                    strSMSBody = "";
                    GetContactDetails(Convert.ToInt32(obPartner), ref strContactName, ref strContactEmail, ref strContactPhone);
                    j = dtDeadLineData.Rows.Count;
                    // Partner rows go through the same builder with only strPartner set, so only
                    // partner sections are added.
                    ConstructDeadLineData(dtDeadLineData, strPartner, "", "", ByEmail, BySMS, j, ref strSubject, ref strEmailBody, ref strSMSBody);
                    if (j > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strContactPhone + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strContactEmail , strEmailBody, strContactPhone, strSubject, "Partner", "Deadlines");
                    }
                    else
                        if (strEmailBody.Trim() != "") SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Partner", "Deadlines");
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactName, strSMSBody, "Partner", strContactPhone);
                    }

                }
                foreach (var obManager in arrManager)
                {
                    string strSubject = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    string strContactPhone = "";
                    int j = 0;
                    DataTable dtDeadLineData = new DataTable();

                    DataRow[] rows = dtbl.Select("ManagerID = " + obManager);
                    if (rows.Length > 0)
                    {
                        dtDeadLineData = rows.CopyToDataTable();
                    }
                    strContactEmail = "";
                    strContactName = "";
                    strSubject = "";
                    strEmailBody = "";
                    strSMSBody = "";
                    GetContactDetails(Convert.ToInt32(obManager), ref strContactName, ref strContactEmail, ref strContactPhone);
                    j = dtDeadLineData.Rows.Count;
                    // The manager pass mirrors the partner pass, keyed on the ManagerID column.
                    ConstructDeadLineData(dtDeadLineData, "", strManager, "", ByEmail, BySMS, j, ref strSubject, ref strEmailBody, ref strSMSBody);
                    if (j > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strContactPhone + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Manager", "DeadLines");
                    }
                    else
                        if (strEmailBody.Trim() != "") SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Manager", "DeadLines");
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactName, strSMSBody, "Manager", strContactPhone);
                    }

                }

            }
            // The table is returned whether or not anything was sent, and empty if the query
            // failed.
            return dtbl;
        }
        
        /// <summary>
        /// Builds the per-row email and SMS sections like ConstructDeadlineDataJustOnce but records
        /// nothing in AlertData. Its SMS rule matches its email rule: partner and manager SMS
        /// sections are skipped whenever the staff member is their own partner or manager.
        /// </summary>
        private void ConstructDeadLineData(DataTable dtbl, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS,int intRecCount,ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            // An empty table leaves the ref subject, email and SMS strings as the caller passed
            // them.
            if (dtbl.Rows.Count > 0)
            {
                foreach (DataRow r in dtbl.Rows)
                {
                    RelateFunctions.WriteToLogFile("Construct Client Deadline data started");
                    string strName = "";
                    string strTaskStatus = "";
                    DateTime dtStart = Convert.ToDateTime(r.Field<DateTime>("Start"));
                    Int32 intStaffID = Convert.ToInt32(r.Field<int>("StaffID"));
                    strName = Convert.ToString(r.Field<string>("Name"));
                    strTaskStatus = Convert.ToString(r.Field<string>("TaskStatus"));
                    Int32 intPartnerID = 0;
                    Int32 intManagerID = 0;
                    string strPartnerPhone = "";
                    string strPartnerEmail = "";
                    string strPartnerName = "";
                    string strManagerPhone = "";
                    string strManagerEmail = "";
                    string strManagerName = "";
                    string strStaffPhone = "";
                    string strStaffEmail = "";
                    string strStaffName = "";
                    string strStaffFirstName="";
                    strStaffName = RelateFunctions.GetString("Staff", "Name", intStaffID);
                    strStaffFirstName = RelateFunctions.GetString("Staff", "FirstName", intStaffID);
                    strStaffPhone = "";
                    strStaffEmail = "";
                    strStaffPhone = RelateFunctions.GetString("Staff", "Mobile1", intStaffID);
                    strStaffEmail = RelateFunctions.GetString("Staff", "Email1", intStaffID);
                    intPartnerID = RelateFunctions.GetID("Staff", "PartnerID", intStaffID);
                    intManagerID = RelateFunctions.GetID("Staff", "ManagerID", intStaffID);
                    if (intManagerID > 0)
                    {
                        GetContactDetails(intManagerID, ref strManagerPhone, ref strManagerEmail, ref strManagerName);
                    }
                    if (intPartnerID > 0)
                    {
                        GetContactDetails(intPartnerID, ref strPartnerPhone, ref strPartnerEmail, ref strPartnerName);
                    }
                    
                    if (ByEmail == "Yes")
                    {
                        if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                        {
                            if (intStaffID != intPartnerID)
                            {
                                if (intRecCount > 1) strEmailBody = strEmailBody + ConstructDeadlineEmailBodyMultiple("Partner", strName, dtStart, strPartnerName, strStaffName, strTaskStatus, ref strSub); else strEmailBody = strEmailBody + ConstructDeadlineEmailBody("Partner", strName, dtStart, strPartnerName, strStaffName, strTaskStatus, ref strSub);
                            }
                        }
                        if (strManagerEmail.Trim() != "" && strManager == "Yes")
                        {
                            if (intStaffID != intManagerID)
                            {
                                if (intRecCount > 1) strEmailBody = strEmailBody + ConstructDeadlineEmailBodyMultiple("Manager", strName, dtStart, strManagerName, strStaffName, strTaskStatus, ref strSub); else strEmailBody = strEmailBody + ConstructDeadlineEmailBody("Manager", strName, dtStart, strManagerName, strStaffName, strTaskStatus, ref strSub);
                            }
                        }
                        if (strStaff == "Yes")
                        {
                            if (intRecCount > 1) strEmailBody = strEmailBody + ConstructDeadlineEmailBodyMultiple("Staff", strName, dtStart, strPartnerName, strStaffFirstName, strTaskStatus, ref strSub); else strEmailBody = strEmailBody + ConstructDeadlineEmailBody("Staff", strName, dtStart, strPartnerName, strStaffFirstName, strTaskStatus, ref strSub);
                        }

                    }

                    if (BySMS == "Yes")
                    {

                        if (strPartnerPhone.Trim() != "" && strPartner == "Yes")
                        {
                            // For example, staff 5 whose partner is also 5 gets neither a partner
                            // email section nor a partner SMS section here.
                            if (intStaffID != intPartnerID)
                            {
                                strSMSBody = strSMSBody + ConstructDeadlineSMSBody("Partner", strName, dtStart, strPartnerName, strStaffName, strTaskStatus);
                            }
                        }
                        if (strManagerPhone.Trim() != "" && strManager == "Yes")
                        {
                            if (intStaffID != intManagerID)
                            {
                                strSMSBody = strSMSBody + ConstructDeadlineSMSBody("Manager", strName, dtStart, strPartnerName, strStaffName, strTaskStatus);
                            }
                        }
                        // Staff SMS sections need only the staff flag, using the partner's name
                        // and the staff member's first name.
                        if (strStaff == "Yes")
                        {
                            strSMSBody = strSMSBody + ConstructDeadlineSMSBody("Staff", strName, dtStart, strPartnerName, strStaffFirstName, strTaskStatus);
                        }
                    }
                    RelateFunctions.WriteToLogFile("Construct Client Deadline data ended");
                }
            }
        }
        #endregion
        #region Client Fee Budget Section

        /// <summary>
        /// Sends fee budget alerts for each partner and each manager over all clients.
        /// ConstructClientFeesData builds the text from each recipient's client rows. Only partner
        /// and manager lists are built, so strStaff has no effect here.
        /// </summary>
        private void FetchClientFeesData(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dtbl = new DataTable();
            // Every client is fetched with its own PartnerID and ManagerID and no filter, so each
            // recipient's slice holds all of their clients.
            string strSQL = "Select C.ID,N.Name,C.PartnerID,C.ManagerID from Client C ";
           
            
            strSQL = strSQL + " left Join Name N on N.ID=C.NameID ";
            SqlCommand myCommand = new SqlCommand(strSQL, objConnection);

            SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                myAdapter.Fill(dtbl);

            }
            catch (SqlException myException)
            {
                // Only SqlException is caught and logged; dtbl then holds whatever was filled and
                // the row check below decides what is sent.
                RelateFunctions.WriteToLogFile("FetchFeesData - " + myException.ToString());
                Cursor.Current = Cursors.Default;

            }
            objConnection.Close();
            myCommand.Dispose();
            if (dtbl.Rows.Count > 0)
            {
               
                ArrayList arrPartner = new ArrayList();
                ArrayList arrManager = new ArrayList();
                Int32 intPartner = 0;
                Int32 intManager = 0;
                foreach (DataRow dr in dtbl.Rows)
                {
                   
                    if (strPartner == "Yes")
                    {
                        // Positive partner IDs are collected once each, with ArrayList.Contains
                        // comparing the boxed values, as in the deadline fetch.
                        intPartner = Convert.ToInt32(dr["PartnerID"]);
                        if (!arrPartner.Contains(intPartner))
                        {
                            if (intPartner > 0) arrPartner.Add(intPartner);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManager = Convert.ToInt32(dr["ManagerID"]);
                        if (!arrManager.Contains(intManager))
                        {
                            if (intManager > 0) arrManager.Add(intManager);
                        }
                    }
                }

                int iPartnerCount = dtbl.Select("PartnerID = " + intPartner).Length;
                int iManagerCount = dtbl.Select("ManagerID = " + intManager).Length;
              
                foreach (var obPartner in arrPartner)
                {
                    string strSubject = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    string strContactPhone = "";
                    int j = 0;
                    DataTable dtFeesData = new DataTable();

                    // For example, "PartnerID = 3" selects every client whose partner is 3. j is
                    // that client count and decides the greeting wrapping below.
                    DataRow[] rows = dtbl.Select("PartnerID = " + obPartner);
                    if (rows.Length > 0)
                    {
                        dtFeesData = rows.CopyToDataTable();
                    }
                    strContactEmail = "";
                    strContactName = "";
                    strSubject = "";
                    strEmailBody = "";
                    strSMSBody = "";
                    // The same ref order applies: strContactPhone receives the name used in the
                    // greeting and strContactName the phone used for SMS.
                    GetContactDetails(Convert.ToInt32(obPartner), ref strContactName, ref strContactEmail, ref strContactPhone);
                    j = dtFeesData.Rows.Count;
                    ConstructClientFeesData(dtFeesData, strPartner, "", "", ByEmail, BySMS, j, ref strSubject, ref strEmailBody, ref strSMSBody);
                    if (j > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strContactPhone + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        // "FeesBudget" is passed as the last SendMail argument, where the deadline
                        // passes pass their deadline label.
                        SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Partner", "FeesBudget");
                    }
                    else
                        if (strEmailBody.Trim() != "") SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Partner", "FeesBudget");
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactName, strSMSBody, "Partner", strContactPhone);
                    }

                }
                foreach (var obManager in arrManager)
                {
                    string strSubject = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    string strContactEmail = "";
                    string strContactName = "";
                    string strContactPhone = "";
                    int j = 0;
                    DataTable dtFeesData = new DataTable();

                    // The manager pass repeats the partner pass, keyed on each client's ManagerID.
                    DataRow[] rows = dtbl.Select("ManagerID = " + obManager);
                    if (rows.Length > 0)
                    {
                        dtFeesData = rows.CopyToDataTable();
                    }
                    strContactEmail = "";
                    strContactName = "";
                    strSubject = "";
                    strEmailBody = "";
                    strSMSBody = "";
                    GetContactDetails(Convert.ToInt32(obManager), ref strContactName, ref strContactEmail, ref strContactPhone);
                    j = dtFeesData.Rows.Count;
                    // Only strManager is set, so only manager content is expected from the
                    // builder.
                    ConstructClientFeesData(dtFeesData, "", strManager, "", ByEmail, BySMS, j, ref strSubject, ref strEmailBody, ref strSMSBody);
                    if (j > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strContactPhone + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Manager", "FeesBudget");
                    }
                    else
                        if (strEmailBody.Trim() != "") SendMail(strContactEmail, strEmailBody, strContactPhone, strSubject, "Manager", "FeesBudget");
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strContactName, strSMSBody, "Manager", strContactPhone);
                    }

                }

            }
        }
        #endregion
    }
}

/*
 * Builds and sends email and SMS alerts about clients whose WIP or fees balance is over budget,
 * credit-control follow-ups and diary tasks due between today and the week end. Each Fetch method
 * loads rows with one SQL query on the shared objConnection and collects the distinct positive
 * partner and manager IDs, plus staff IDs for diary tasks. For each person it copies their rows
 * into a sub-table and passes it to a Construct method. That method appends one entry per row to
 * the email and SMS bodies and the subject, all passed by reference. The Fetch method then wraps a
 * multi-row email in a greeting and sign-off and calls SendMail and SendMessage. The
 * credit-control and diary queries leave out rows that already have a matching AlertData record
 * for the chosen recipient type, and their Construct methods pass the rows to an insert method
 * before building any text.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using DevExpress.XtraEditors;

namespace AlertManager
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Builds fee-overrun alert text for the client rows in dtClient and appends it to the
        /// caller's bodies through the ref parameters, so earlier text is kept and grows. For each
        /// row the balance and budget come from separate GetDouble lookups on the client ID, not
        /// from the table. A row adds text only when the budget is non-zero and the balance is
        /// positive and above it. For example, a budget of 1000 and a balance of 1250 give a
        /// difference of 250 and an entry, while a balance of 900 gives 0 and none.
        /// </summary>
        private void ConstructClientFeesData(DataTable dtClient, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, 
            ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            double dblBalance, dblBudget;
            string strName;
            double dblBudgetDiff;
            int PartnerID, ManagerID;
            string strPartnerEmail, strPartnerSMS, strManagerEmail, strManagerSMS, strPartnerName, strManagerName;
            foreach (DataRow drClient in dtClient.Rows)
            {
                // The start and end log lines are written for each row. A row skipped by the
                // zero-budget test below logs a start with no matching end.
                RelateFunctions.WriteToLogFile("Construct Client Fees data started");
                dblBalance = RelateFunctions.GetDouble("Client", "FeesBalance", Convert.ToInt32(drClient.Field<int>("ID")));
                dblBudget = RelateFunctions.GetDouble("Client", "FeesBudget", Convert.ToInt32(drClient.Field<int>("ID")));
                strName = Convert.ToString(drClient.Field<string>("Name"));
                // Reset for each row so a difference from the previous client cannot carry over to
                // a client whose balance is within budget.
                dblBudgetDiff = 0.0;
                PartnerID = 0; ManagerID = 0;

                if (dblBalance > dblBudget && dblBalance>0)
                {
                    dblBudgetDiff = dblBalance - dblBudget;
                }
                // The order of this test and the one above does not change the result: with a zero
                // budget the row is skipped whatever difference was computed. For example, a
                // balance of 500 and a budget of 0 give a difference of 500 but no entry.
                if (dblBudget == 0.0)
                {
                    continue;
                }
                if (dblBudgetDiff > 0.0)
                {
                    // Contact fields are cleared before the lookups because GetContactDetails is
                    // skipped for a zero ID. Without this, the previous client's address and name
                    // would stay in place.
                    strPartnerEmail = "";
                    strPartnerSMS = "";
                    strManagerEmail = "";
                    strManagerSMS = "";
                    strPartnerName = "";
                    strManagerName = "";
                    // These IDs are read from the row itself, so dtClient must carry PartnerID and
                    // ManagerID as non-null int columns, as Field<int> requires.
                    PartnerID = Convert.ToInt32(drClient.Field<int>("PartnerID"));
                    ManagerID = Convert.ToInt32(drClient.Field<int>("ManagerID"));
                    if (ManagerID > 0)
                    {
                        GetContactDetails(ManagerID, ref strManagerSMS, ref strManagerEmail, ref strManagerName);
                    }
                    if (PartnerID > 0)
                    {
                        GetContactDetails(PartnerID, ref strPartnerSMS, ref strPartnerEmail, ref strPartnerName);
                    }
                    // The flags are compared with the exact string Yes, so any other value,
                    // including a different casing, turns that channel or recipient off.
                    if (ByEmail == "Yes")
                    {
                        //Send Partner Email
                        if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                        {
                            // intRecCount is the caller's count of rows in the whole group, not of
                            // over-budget rows, so a group of three clients with one overrun still
                            // uses the multiple-entry builder. strSub is passed by reference so
                            // the builder can set the subject the caller sends with.
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructFeesWIPEmailBodyMultiple("Fees", strName, strPartnerName, dblBudget, dblBalance, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructFeesWIPEmailBody("Fees", strName, strPartnerName, dblBudget, dblBalance, ref strSub);
                        }
                        //Send Manager Email
                        if (strManagerEmail.Trim() != "" && strManager == "Yes")
                        {
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructFeesWIPEmailBodyMultiple("Fees", strName, strManagerName, dblBudget, dblBalance, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructFeesWIPEmailBody("Fees", strName, strManagerName, dblBudget, dblBalance, ref strSub);
                        }
                    }
                    // SMS text is built independently of email, so a recipient with only a mobile
                    // number still gets an SMS entry when BySMS is Yes.
                    if (BySMS == "Yes")
                    {
                        //Send Partner SMS
                        if (strPartnerSMS.Trim() != "" && strPartner == "Yes")
                        {
                            strSMSBody = strSMSBody + ConstructFeesWIPSMSBody("Fees", strName, strPartnerName, dblBudget, dblBalance);
                        }
                        //Send Manager SMS
                        if (strManagerSMS.Trim() != "" && strManager == "Yes")
                        {
                            strSMSBody = strSMSBody + ConstructFeesWIPSMSBody("Fees", strName, strManagerName, dblBudget, dblBalance);
                        }
                    }
                }
                RelateFunctions.WriteToLogFile("Construct Client Fees data ended");
            }
        }

        /// <summary>
        /// Sends WIP-over-budget alerts grouped by partner and by manager. It loads every client
        /// once and builds the distinct ID lists. Then, for each person, it filters that person's
        /// clients into a sub-table, lets ConstructClientWIPData fill the subject and bodies, and
        /// sends the result.
        /// </summary>
        private void FetchClientWIPData(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dt = new DataTable();
            // The left join to Name keeps clients with no name row, whose Name is then null. All
            // clients are loaded, and the budget test happens later for each row.
            string strSql = "Select C.ID,N.Name,C.PartnerID,C.ManagerID from Client C ";
            strSql = strSql + " left Join Name N on N.ID=C.NameID ";

            // The command runs on the form's shared objConnection, which each Fetch method in this
            // file opens and closes itself.
            SqlCommand DataCommand = new SqlCommand(strSql, objConnection);
            SqlDataAdapter DataAdapter = new SqlDataAdapter(DataCommand);

            try
            {
                // Closing an already open shared connection first means Open below is never called
                // on an open connection, which would throw.
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                DataAdapter.Fill(dt);

            }
            catch (SqlException e)
            {
                // On a SQL error the failure is logged and the cursor reset. dt keeps whatever
                // Fill had loaded, and with no rows the check below sends nothing.
                RelateFunctions.WriteToLogFile("FetchWIPData - " + e.ToString());
                Cursor.Current = Cursors.Default;
            }

            // This runs on both the success path and the SqlException path, so the connection is
            // closed before any mail is sent.
            objConnection.Close();
            DataCommand.Dispose();

            if (dt.Rows.Count > 0)
            {
                // ArrayList.Contains compares boxed ints by value, so each ID is kept once. For
                // PartnerID values 5, 5, 7 and 0 the list becomes 5 and 7, because zero is never
                // added.
                ArrayList arPartner = new ArrayList();
                ArrayList arManager = new ArrayList();
                int intStaffID = 0;
                int intPartnerID = 0;
                int intManagerID = 0;
                foreach (DataRow drWorkSheet in dt.Rows)
                {
                    // IDs are gathered only when the matching flag is Yes. With the flag off the
                    // list stays empty and its send loop below does nothing.
                    if (strPartner == "Yes")
                    {
                        intPartnerID = Convert.ToInt32(drWorkSheet["PartnerID"]);
                        if (arPartner.Contains(intPartnerID) == false)
                        {
                            if (intPartnerID > 0)
                                arPartner.Add(intPartnerID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManagerID = Convert.ToInt32(drWorkSheet["ManagerID"]);
                        if (arManager.Contains(intManagerID) == false)
                        {
                            if (intManagerID > 0)
                                arManager.Add(intManagerID);
                        }
                    }
                }

                int intPartnerCount = dt.Select("PartnerID = " + intPartnerID).Length;
                int intManagerCount = dt.Select("ManagerID = " + intManagerID).Length;

                // Each partner is handled separately. dt.Select builds a filter such as PartnerID
                // = 5, and CopyToDataTable is guarded because it throws on an empty row set.
                foreach (var p in arPartner)
                {
                    var PartnerID = p;
                    DataTable dt3 = new DataTable();
                    var queryResults = dt.Select("PartnerID = " + PartnerID);
                    if (queryResults.Length > 0) 
                    { 
                        dt3 = queryResults.CopyToDataTable(); 
                    }
                    string strSubject = "";
                    string strPartnerEmail = "";
                    string strPartnerSMS = "";
                    string strManagerEmail = "";
                    string strManagerSMS = "";
                    string strManagerName = "";

                    // Despite the Manager names, these variables receive the partner's own mobile
                    // number, email address and name, which become the recipient and greeting
                    // below.
                    GetContactDetails(Convert.ToInt32(PartnerID), ref strManagerSMS, ref strManagerEmail, ref strManagerName);
                    int recCount = dt3.Rows.Count;
                    // Only the partner flag is passed on, with empty manager and staff flags, so
                    // the bodies hold partner entries only. strPartnerEmail and strPartnerSMS
                    // receive the built text, not contact details.
                    ConstructClientWIPData(dt3, strPartner, "", "", ByEmail, BySMS, recCount, ref strSubject, ref strPartnerEmail, ref strPartnerSMS);
                    // A multi-row group gets a Dear greeting and a Regards sign-off with
                    // AccountName around the joined entries, while a single-row body is sent as
                    // built. For three clients with one overrun, recCount is 3, so the wrapping is
                    // applied.
                    if (recCount > 1 && strPartnerEmail.Trim() != "")
                    {
                        strPartnerEmail = "Dear " + strManagerName + ",\n\n" + strPartnerEmail;
                        strPartnerEmail = strPartnerEmail + "Regards,\n" + AccountName;
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Partner", "WIPBudget");
                    }
                    else if (strPartnerEmail.Trim() != "")
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Partner", "WIPBudget");
                    // SMS text is sent with no greeting or sign-off, and only when at least one
                    // entry was built.
                    if (strPartnerSMS.Trim() != "")
                    {
                        SendMessage(strManagerSMS, strPartnerSMS, "Partner", strManagerName);
                    }
                }

                // Mirrors the partner loop for managers: the same variable names now hold the
                // manager's contact details and body, and the send calls pass Manager as the
                // recipient kind.
                foreach (var m in arManager)
                {
                    var ManagerID = m;
                    DataTable dt3 = new DataTable();
                    var queryResults = dt.Select("ManagerID = " + ManagerID);
                    if (queryResults.Length > 0) 
                    { 
                        dt3 = queryResults.CopyToDataTable(); 
                    }
                    string strSubject = "";
                    string strPartnerEmail = "";
                    string strPartnerSMS = "";
                    string strManagerEmail = "";
                    string strManagerSMS = "";
                    string strManagerName = "";

                    GetContactDetails(Convert.ToInt32(ManagerID), ref strManagerSMS, ref strManagerEmail, ref strManagerName);
                    
                    int recCount = dt3.Rows.Count;
                    // Only the manager flag is passed, so the partner entries for each row are
                    // left out of the manager's message.
                    ConstructClientWIPData(dt3, "", strManager, "", ByEmail, BySMS, recCount, ref strSubject, ref strPartnerEmail, ref strPartnerSMS);
                    if (recCount > 1 && strPartnerEmail.Trim() != "")
                    {
                        strPartnerEmail = "Dear " + strManagerName + ",\n\n" + strPartnerEmail;
                        strPartnerEmail = strPartnerEmail + "Regards,\n" + AccountName;
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Manager", "WIPBudget");
                    }
                    else if (strPartnerEmail.Trim() != "")
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Manager", "WIPBudget");
                    if (strPartnerSMS.Trim() != "")
                    {
                        SendMessage(strManagerSMS, strPartnerSMS, "Manager", strManagerName);
                    }

                }
            }
        }

        /// <summary>
        /// Applies the same checks as ConstructClientFeesData to the WIPBalance and WIPBudget
        /// figures, labelled WIP. Here the zero-budget test comes first, so a row with no budget
        /// skips the difference step. A budget of 2000 and a balance of 2600 give a difference of
        /// 600 and entries; a balance of 1800 gives none.
        /// </summary>
        private void ConstructClientWIPData(DataTable dtClient, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, 
            ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            int ClientID;
            double dblBalance, dblBudget;
            string strName;
            double dblBudgetDiff;
            int PartnerID, ManagerID;
            string strPartnerEmail, strPartnerSMS, strManagerEmail, strManagerSMS, strPartnerName, strManagerName;
            foreach (DataRow drClient in dtClient.Rows)
            {
                RelateFunctions.WriteToLogFile("Construct Client WIP data started");
                // The client ID is read once and reused for both lookups. Both figures come from
                // the Client record through GetDouble, not from dtClient.
                ClientID = Convert.ToInt32(drClient.Field<int>("ID"));
                dblBalance = RelateFunctions.GetDouble("Client", "WIPBalance", ClientID);
                dblBudget = RelateFunctions.GetDouble("Client", "WIPBudget", ClientID);
                strName = Convert.ToString(drClient.Field<string>("Name"));
                dblBudgetDiff = 0.0;
                PartnerID = 0; ManagerID = 0;

                if (dblBudget == 0.0)
                {
                    continue;
                }
                if (dblBalance > dblBudget && dblBalance>0)
                {
                    dblBudgetDiff = dblBalance - dblBudget;
                }
                if (dblBudgetDiff > 0.0)
                {
                    strPartnerEmail = "";
                    strPartnerSMS = "";
                    strManagerEmail = "";
                    strManagerSMS = "";
                    strPartnerName = "";
                    strManagerName = "";
                    PartnerID = Convert.ToInt32(drClient.Field<int>("PartnerID"));
                    ManagerID = Convert.ToInt32(drClient.Field<int>("ManagerID"));
                    if (ManagerID > 0)
                    {
                        GetContactDetails(ManagerID, ref strManagerSMS, ref strManagerEmail, ref strManagerName);
                    }
                    if (PartnerID > 0)
                    {
                        GetContactDetails(PartnerID, ref strPartnerSMS, ref strPartnerEmail, ref strPartnerName);
                    }
                    if (ByEmail == "Yes")
                    {
                        //Send Partner Email
                        if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                        {
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructFeesWIPEmailBodyMultiple("WIP", strName, strPartnerName, dblBudget, dblBalance, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructFeesWIPEmailBody("WIP", strName, strPartnerName, dblBudget, dblBalance, ref strSub);
                        }
						//Send Manager Email
                        if (strManagerEmail.Trim() != "" && strManager == "Yes")
                        {
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructFeesWIPEmailBodyMultiple("WIP", strName, strManagerName, dblBudget, dblBalance, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructFeesWIPEmailBody("WIP", strName, strManagerName, dblBudget, dblBalance, ref strSub);
                        }
                    }
                    if (BySMS == "Yes")
                    {
                        //Send Partner SMS
                        if (strPartnerSMS.Trim() != "" && strPartner == "Yes")
                        {
                            strSMSBody = strSMSBody + ConstructFeesWIPSMSBody("WIP", strName, strPartnerName, dblBudget, dblBalance);
                        }
						//Send Manager SMS
                        if (strManagerSMS.Trim() != "" && strManager == "Yes")
                        {
                            strSMSBody = strSMSBody + ConstructFeesWIPSMSBody("WIP", strName, strManagerName, dblBudget, dblBalance);
                        }
                    }
                }
               
                RelateFunctions.WriteToLogFile("Construct Client WIP data ended");
            }
        }

        /// <summary>
        /// Sends credit-control follow-up reminders due between today and the week end, grouped by
        /// partner and by manager. Unlike the WIP path, the query skips follow-ups already recorded
        /// in AlertData for the resolved type and due date. The construct step then hands the rows
        /// it receives to InsertCreditControlAlertData.
        /// </summary>
        private void FetchCreditControlDataJustOnce(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dt = new DataTable();
            DateTime dtWEnd = GetWeekLastdate();
            // This holds today's date at midnight, so follow-ups due earlier
            // today are still included. The window runs from today up to the date returned by
            // GetWeekLastdate.
            DateTime dtToday = DateTime.Today;
            string strType = "";
            // Partner takes priority over Manager, and Staff overrides both. The single resulting
            // type decides which recorded alerts the query leaves out, even when several recipient
            // kinds are switched on, so the partner and manager alerts are recorded under it too.
            if (strPartner == "Yes")
                strType = "Partner";
            else
                if (strManager == "Yes")
                    strType = "Manager";
            if (strStaff == "Yes")
                strType = "Staff";
            

            // Picks credit control communications of type Memo, E-Mail or Phone that are not
            // completed and have a follow-up date in the window. A communication with no matching
            // status or type row is dropped, because a NULL description fails both WHERE
            // comparisons.
            string strSql = "SELECT CO.ClientID,PartnerID,ManagerID,FollowupDate as MaxFollowupDate,Name from Communication CO ";
                strSql = strSql + " LEFT JOIN CommStatus CS On CO.Statusid=CS.ID ";
                strSql = strSql + " LEFT JOIN CommType CT ON CO.CallTypeID=CT.ID ";
                strSql = strSql + " LEFT JOIN Client C ON  C.ID=CO.ClientID ";
                strSql = strSql + " LEFT JOIN Name N  ON N.ID=C.NameID  ";
                // AlertData joins only when its due date equals this follow-up date and its SendTo
                // equals the resolved type, so the test on the last line drops exactly those rows.
                // For example, a follow-up recorded for Partner on its date is excluded on the
                // next run. If the follow-up moves to a later date, it no longer matches and is
                // included again.
                strSql = strSql + " LEFT JOIN AlertData AD on (AD.ClientID=C.ID and FollowupDate = AD.DueDate And SendTo = @SendTo ) where  ";
                strSql = strSql + " CS.Description <>'Completed' and FollowupDate is not null and  ";
                strSql = strSql + " CO.ClientID>0  and CommType in ('Memo','E-Mail','Phone') and CT.Description='Credit Control' And FollowupDate >=@dtNow And FollowupDate <= @dtWeekEnd  ";
                strSql = strSql + " AND (ad.duedate<>FollowupDate or Ad.DueDate is null) ";

            SqlCommand DataCommand = new SqlCommand(strSql, objConnection);

            // When neither Partner nor Manager is Yes, the ID lists below stay empty and nothing
            // is sent, whatever type is passed here.
            DataCommand.Parameters.AddWithValue("@SendTo", strType);
            DataCommand.Parameters.AddWithValue("@dtNow", dtToday);
            DataCommand.Parameters.AddWithValue("@dtWeekEnd", dtWEnd);

            SqlDataAdapter DataAdapter = new SqlDataAdapter(DataCommand);

            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                DataAdapter.Fill(dt);

            }
            catch (SqlException e)
            {
                RelateFunctions.WriteToLogFile("FetchCreditControlDataJustOnce - " + e.ToString());
                Cursor.Current = Cursors.Default;
            }

            objConnection.Close();
            DataCommand.Dispose();


            if (dt.Rows.Count > 0)
            {
                ArrayList arPartner = new ArrayList();
                ArrayList arManager = new ArrayList();
                int intPartnerID = 0;
                int intManagerID = 0;
                foreach (DataRow drWorkSheet in dt.Rows)
                {
                    if (strPartner == "Yes")
                    {
                        // PartnerID comes through a left join to Client, so it can be null. IsNull
                        // maps that to 0, which is never added to the list.
                        intPartnerID = drWorkSheet.IsNull("PartnerID") ? 0 : Convert.ToInt32(drWorkSheet["PartnerID"]);
                        if (arPartner.Contains(intPartnerID) == false)
                        {
                            if (intPartnerID > 0)
                                arPartner.Add(intPartnerID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        // The same null handling applies to ManagerID, for the same reason.
                        intManagerID = drWorkSheet.IsNull("ManagerID") ? 0 : Convert.ToInt32(drWorkSheet["ManagerID"]);
                        if (arManager.Contains(intManagerID) == false)
                        {
                            if (intManagerID > 0)
                                arManager.Add(intManagerID);
                        }
                    }
                }

                int intPartnerCount = dt.Select("PartnerID = " + intPartnerID).Length;
                int intManagerCount = dt.Select("ManagerID = " + intManagerID).Length;

                foreach (var p in arPartner)
                {
                    var PartnerID = p;
                    DataTable dt3 = new DataTable();
                    var queryResults = dt.Select("PartnerID = " + PartnerID);
                    if (queryResults.Length > 0) 
                    { 
                        dt3 = queryResults.CopyToDataTable(); 
                    }
                    string strSubject = "";
                    string strPartnerEmail = "";
                    string strPartnerSMS = "";
                    string strManagerEmail = "";
                    string strManagerSMS = "";
                    string strManagerName = "";

                    // As in the WIP path, these variables receive the partner's own contact
                    // details despite their Manager names.
                    GetContactDetails(Convert.ToInt32(PartnerID), ref strManagerSMS, ref strManagerEmail, ref strManagerName);
                    int recCount = dt3.Rows.Count;
                    // The rows handed over are recorded under strType inside the construct call
                    // before any text is built, so they are recorded even when no body comes back
                    // to send.
                    ConstructCreditControlDataJustOnce(dt3, strPartner, "", "", ByEmail, BySMS, recCount, ref strSubject, ref strPartnerEmail, ref strPartnerSMS, strType);
                    // Same wrapping rule as the WIP alerts: two or more follow-ups for this
                    // partner get a greeting and a Regards line with AccountName.
                    if (recCount > 1 && strPartnerEmail.Trim() != "")
                    {
                        strPartnerEmail = "Dear " + strManagerName + ",\n\n" + strPartnerEmail;
                        strPartnerEmail = strPartnerEmail + "Regards,\n" + AccountName;
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Partner", "Credit Control");
                    }
                    else if (strPartnerEmail.Trim() != "")
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Partner", "Credit Control");
                    if (strPartnerSMS.Trim() != "")
                    {
                        SendMessage(strManagerSMS, strPartnerSMS, "Partner", strManagerName);
                    }
                }

                foreach (var m in arManager)
                {
                    var ManagerID = m;
                    DataTable dt3 = new DataTable();
                    var queryResults = dt.Select("ManagerID = " + ManagerID);
                    if (queryResults.Length > 0) 
                    { 
                        dt3 = queryResults.CopyToDataTable(); 
                    }
                    string strSubject = "";
                    string strPartnerEmail = "";
                    string strPartnerSMS = "";
                    string strManagerEmail = "";
                    string strManagerSMS = "";
                    string strManagerName = "";

                    GetContactDetails(Convert.ToInt32(ManagerID), ref strManagerSMS, ref strManagerEmail, ref strManagerName);
                    
                    int recCount = dt3.Rows.Count;
                    // When both flags are Yes, a follow-up with both a partner and a manager is
                    // handed to the construct step once in each loop, each time with the same
                    // strType.
                    ConstructCreditControlDataJustOnce(dt3, "", strManager, "", ByEmail, BySMS, recCount, ref strSubject, ref strPartnerEmail, ref strPartnerSMS, strType);
                    if (recCount > 1 && strPartnerEmail.Trim() != "")
                    {
                        strPartnerEmail = "Dear " + strManagerName + ",\n\n" + strPartnerEmail;
                        strPartnerEmail = strPartnerEmail + "Regards,\n" + AccountName;
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Manager", "Credit Control");
                    }
                    else if (strPartnerEmail.Trim() != "")
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Manager", "Credit Control");
                    if (strPartnerSMS.Trim() != "")
                    {
                        SendMessage(strManagerSMS, strPartnerSMS, "Manager", strManagerName);
                    }
                }
            }
        }

        /// <summary>
        /// Sends reminders for diary tasks that start between today and the week end, grouped by
        /// the task's staff member, that staff member's partner and their manager. Tasks are
        /// matched to a partner and manager through the Staff row of the task's StaffID, not
        /// through the client.
        /// </summary>
        private void FetchDiaryDataOnce(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dt = new DataTable();
            DateTime dtWEnd = GetWeekLastdate();
            DateTime dtToday = DateTime.Today;
            string strType = "";
            if (strPartner == "Yes")
                strType = "Partner";
            else
                if (strManager == "Yes")
                    strType = "Manager";
            // The Staff flag overrides Partner and Manager here as well. Rows are then filtered
            // against alerts recorded under that one type only, which every group below records.
            if (strStaff == "Yes")
                strType = "Staff";

            // PHoliday tasks are left out. The AlertData join matches on task and type only. The
            // test on the last line then keeps a task unless one of its records has a due date
            // equal to its start, so moving a task to a new start time makes it eligible again.
            string strSql = "select T.ID,T.TaskType,T.ClientID,N.Name,T.StartDateTime,T.TaskStatus,T.StaffID,T.TaskDesc,T.AssignToID,S.PartnerID,S.ManagerID from task T ";
            strSql = strSql + " left join AlertData AD on AD.TaskID=T.ID And SendTo = @SendTo ";
            strSql = strSql + " Left Join Client C on C.ID=T.ClientID    ";
            strSql = strSql + " Left Join Name N on N.ID=C.NameID   ";
            strSql = strSql + " Left Join Staff S on S.ID=T.StaffID   ";
            strSql = strSql + " where T.TaskType != 'PHoliday' and T.StartDateTime >= @dtNow and T.StartDateTime <= @dtWeekEnd ";
            strSql = strSql + " and (ad.duedate<>startdatetime or Ad.DueDate is null) ";

            SqlCommand DataCommand = new SqlCommand(strSql, objConnection);

            DataCommand.Parameters.AddWithValue("@SendTo", strType);
            DataCommand.Parameters.AddWithValue("@dtNow", dtToday);
            DataCommand.Parameters.AddWithValue("@dtWeekEnd", dtWEnd);

            SqlDataAdapter DataAdapter = new SqlDataAdapter(DataCommand);

            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                DataAdapter.Fill(dt);

            }
            catch (SqlException e)
            {
                RelateFunctions.WriteToLogFile("FetchDiaryDataOnce - " + e.ToString());
                Cursor.Current = Cursors.Default;
            }

            objConnection.Close();
            DataCommand.Dispose();


            if (dt.Rows.Count > 0)
            {
                ArrayList arStaff = new ArrayList();
                ArrayList arPartner = new ArrayList();
                ArrayList arManager = new ArrayList();
                int intStaffID = 0;
                int intPartnerID = 0;
                int intManagerID = 0;
                foreach (DataRow drWorkSheet in dt.Rows)
                {
                    // Staff grouping uses the task's own StaffID and is gathered only when the
                    // Staff flag is Yes.
                    if (strStaff == "Yes")
                    {
                        intStaffID = Convert.ToInt32(drWorkSheet["StaffID"]);
                        if (arStaff.Contains(intStaffID) == false)
                        {
                            if (intStaffID > 0)
                                arStaff.Add(intStaffID);
                        }
                    }
                    if (strPartner == "Yes")
                    {
                        intPartnerID = drWorkSheet.IsNull("PartnerID") ? 0 : Convert.ToInt32(drWorkSheet["PartnerID"]);
                        if (arPartner.Contains(intPartnerID) == false)
                        {
                            if (intPartnerID > 0)
                                arPartner.Add(intPartnerID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManagerID = drWorkSheet.IsNull("ManagerID") ? 0 : Convert.ToInt32(drWorkSheet["ManagerID"]);
                        if (arManager.Contains(intManagerID) == false)
                        {
                            if (intManagerID > 0)
                                arManager.Add(intManagerID);
                        }
                    }
                }

                int intPartnerCount = dt.Select("PartnerID = " + intPartnerID).Length;
                int intManagerCount = dt.Select("ManagerID = " + intManagerID).Length;

                // Each staff member gets one message listing their own tasks. Their contact
                // details go into the variables named for the manager.
                foreach (var s in arStaff)
                {
                    var StaffID = s;
                    DataTable dt3 = new DataTable();
                    var queryResults = dt.Select("StaffID = " + StaffID);
                    if (queryResults.Length > 0)
                    {
                        dt3 = queryResults.CopyToDataTable();
                    }
                    string strSubject = "";
                    string strPartnerEmail = "";
                    string strPartnerSMS = "";
                    string strManagerEmail = "";
                    string strManagerSMS = "";
                    string strManagerName = "";

                    GetContactDetails(Convert.ToInt32(StaffID), ref strManagerSMS, ref strManagerEmail, ref strManagerName);

                    int recCount = dt3.Rows.Count;
                    // Only strStaff is passed, so the partner and manager entries are left out of
                    // the staff member's own message.
                    ConstructDiaryDataOnce(dt3, "", "", strStaff, ByEmail, BySMS, recCount, ref strSubject, ref strPartnerEmail, ref strPartnerSMS, "Staff");
                    if (recCount > 1 && strPartnerEmail.Trim() != "")
                    {
                        strPartnerEmail = "Dear " + strManagerName + ",\n\n" + strPartnerEmail;
                        strPartnerEmail = strPartnerEmail + "Regards,\n" + AccountName;
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Staff", "Diary");
                    }
                    else if (strPartnerEmail.Trim() != "")
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Staff", "Diary");
                    if (strPartnerSMS.Trim() != "")
                    {
                        SendMessage(strManagerSMS, strPartnerSMS, "Staff", strManagerName);
                    }

                }

                foreach (var p in arPartner)
                {
                    var PartnerID = p;
                    DataTable dt3 = new DataTable();
                    var queryResults = dt.Select("PartnerID = " + PartnerID);
                    if (queryResults.Length > 0) 
                    { 
                        dt3 = queryResults.CopyToDataTable(); 
                    }
                    string strSubject = "";
                    string strPartnerEmail = "";
                    string strPartnerSMS = "";
                    string strManagerEmail = "";
                    string strManagerSMS = "";
                    string strManagerName = "";

                    GetContactDetails(Convert.ToInt32(PartnerID), ref strManagerSMS, ref strManagerEmail, ref strManagerName);

                    int recCount = dt3.Rows.Count;
                    // Only the partner flag is passed, and the construct step skips tasks whose
                    // own staff member is this partner.
                    ConstructDiaryDataOnce(dt3, strPartner, "", "", ByEmail, BySMS, recCount, ref strSubject, ref strPartnerEmail, ref strPartnerSMS, strType);
                    if (recCount > 1 && strPartnerEmail.Trim() != "")
                    {
                        strPartnerEmail = "Dear " + strManagerName + ",\n\n" + strPartnerEmail;
                        strPartnerEmail = strPartnerEmail + "Regards,\n" + AccountName;
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Partner", "Diary");
                    }
                    else if (strPartnerEmail.Trim() != "")
                        SendMail(strManagerEmail, strPartnerEmail, strManagerName, strSubject, "Partner", "Diary");
                    if (strPartnerSMS.Trim() != "")
                    {
                        SendMessage(strManagerSMS, strPartnerSMS, "Partner", strManagerName);
                    }
                }

                foreach (var m in arManager)
                {
                    var ManagerID = m;
                    DataTable dt3 = new DataTable();
                    var queryResults = dt.Select("ManagerID = " + ManagerID);
                    if (queryResults.Length > 0) 
                    { 
                        dt3 = queryResults.CopyToDataTable(); 
                    }
                    string strSubject = "";
                    string strEmailBody = "";
                    string strSMSBody = "";
                    // strEmailBody and strSMSBody hold the message bodies, while strManagerEmail and
                    // strManagerSMS hold the manager's address and number.
                    string strManagerEmail = "";
                    string strManagerSMS = "";
                    string strManagerName = "";

                    GetContactDetails(Convert.ToInt32(ManagerID), ref strManagerSMS, ref strManagerEmail, ref strManagerName);
                    int recCount = dt3.Rows.Count;
                    // The manager group uses separately named body variables, but the flow matches
                    // the other two groups: build, wrap when there is more than one task, then
                    // send.
                    ConstructDiaryDataOnce(dt3, "", strManager, "", ByEmail, BySMS, recCount, ref strSubject, ref strEmailBody, ref strSMSBody, strType);
                    if (recCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strManagerName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strManagerEmail, strEmailBody, strManagerName, strSubject, "Manager", "Diary");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(strManagerEmail, strEmailBody, strManagerName, strSubject, "Manager", "Diary");
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strManagerSMS, strSMSBody, "Manager", strManagerName);
                    }
                }
            }
        }

        /// <summary>
        /// Records the given follow-ups through InsertCreditControlAlertData, then appends one
        /// entry per row for each enabled channel and recipient. The insert happens once for the
        /// whole table, before the loop. It happens even when no entry is built, for example when
        /// the partner has no email address and SMS is off. An empty table produces neither a
        /// record nor any text.
        /// </summary>
        private void ConstructCreditControlDataJustOnce(DataTable dtNewData, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, 
            ref string strSub, ref string strEmailBody, ref string strSMSBody, string strSendTo)
        {
            if (dtNewData.Rows.Count > 0)
            {
                InsertCreditControlAlertData(dtNewData, strSendTo);

                int ClientID;
                DateTime dtFollowupDate;
                string strName;
                int PartnerID, ManagerID;
                string strPartnerEmail, strPartnerSMS, strManagerEmail, strManagerSMS, strPartnerName, strManagerName, strFirstName;
                foreach (DataRow drNewData in dtNewData.Rows)
                {
                    ClientID = Convert.ToInt32(drNewData.Field<int>("ClientID"));
                    dtFollowupDate = Convert.ToDateTime(drNewData.Field<DateTime>("MaxFollowupDate"));
                    strName = Convert.ToString(drNewData.Field<string>("Name"));
                    // Nullable reads with a zero fallback cover follow-ups whose client row, and
                    // therefore partner and manager, is missing from the left join.
                    PartnerID = Convert.ToInt32(drNewData.Field<int?>("PartnerID") ?? 0);
                    ManagerID = Convert.ToInt32(drNewData.Field<int?>("ManagerID") ?? 0);
                    strPartnerEmail = "";
                    strPartnerSMS = "";
                    strManagerEmail = "";
                    strManagerSMS = "";
                    strPartnerName = "";
                    strManagerName = "";
                    strFirstName = "";
                    PartnerID = Convert.ToInt32(drNewData.Field<int?>("PartnerID") ?? 0);
                    ManagerID = Convert.ToInt32(drNewData.Field<int?>("ManagerID") ?? 0);
                    // A zero ID skips the lookup and leaves the address empty, which then blocks
                    // that recipient's entries below.
                    if (ManagerID > 0)
                    {
                        GetContactDetails(ManagerID, ref strManagerSMS, ref strManagerEmail, ref strManagerName);
                    }
                    if (PartnerID > 0)
                    {
                        GetContactDetails(PartnerID, ref strPartnerSMS, ref strPartnerEmail, ref strPartnerName);
                    }
                    if (ByEmail == "Yes")
                    {
                        //Send Partner Email
                        if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                        {
                            // The greeting uses the Staff FirstName looked up by the partner's ID,
                            // not the name returned by GetContactDetails. The entry carries the
                            // follow-up date.
                            strFirstName = RelateFunctions.GetString("Staff", "FirstName", PartnerID);
                            // More than one row selects the multiple-entry builder. The count is
                            // the size of this group, passed in by the caller.
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructCreditControlEmailBodyMultiple(strName, strFirstName, dtFollowupDate, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructCreditControlEmailBody(strName, strFirstName, dtFollowupDate, ref strSub);
                        }
                        //Send Manager Email
                        if (strManagerEmail.Trim() != "" && strManager == "Yes")
                        {
                            strFirstName = RelateFunctions.GetString("Staff", "FirstName", ManagerID);
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructCreditControlEmailBodyMultiple(strName, strFirstName, dtFollowupDate, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructCreditControlEmailBody(strName, strFirstName, dtFollowupDate, ref strSub);
                        }
                    }
                    if (BySMS == "Yes")
                    {
                        //Send Partner SMS
                        if (strPartnerSMS.Trim() != "" && strPartner == "Yes")
                        {
                            strFirstName = RelateFunctions.GetString("Staff", "FirstName", PartnerID);
                            strSMSBody = strSMSBody + ConstructCreditControlSMSBody(strName, strFirstName, dtFollowupDate);
                        }
                        //Send Manager SMS
                        if (strManagerSMS.Trim() != "" && strManager == "Yes")
                        {
                            strFirstName = RelateFunctions.GetString("Staff", "FirstName", ManagerID);
                            strSMSBody = strSMSBody + ConstructCreditControlSMSBody(strName, strFirstName, dtFollowupDate);
                        }
                    }
                    // Written once for each row after its entries. Unlike the other construct
                    // methods, there is no matching start line.
                    RelateFunctions.WriteToLogFile("Construct Credit Control data ended");
                }
            }
        }

        /// <summary>
        /// Records the tasks through InsertAlertData with the given type, then appends entries for
        /// each task. Contacts are resolved from the task's StaffID: the staff member's names and
        /// details come from Staff. Their partner and manager are looked up from the same Staff row
        /// rather than taken from the table's columns.
        /// </summary>
        private void ConstructDiaryDataOnce(DataTable dtNewData, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, 
            ref string strSub, ref string strEmailBody, ref string strSMSBody, string strSendTo)
        {
            if (dtNewData.Rows.Count > 0)
            {
                // The whole table is recorded before any text is built, whatever the flags or
                // addresses below turn out to be.
                InsertAlertData(dtNewData, strSendTo);

                int AssignToID;
                string strTaskType, strTaskDesc;
                DateTime dtStartDateTime;
                int PartnerID, ManagerID;
                string strPartnerEmail, strPartnerSMS, strManagerEmail, strManagerSMS, strPartnerName, strManagerName, strStaffName, strFirstName;
                string strStaffEmail, strStaffSMS;
                foreach (DataRow drNewData in dtNewData.Rows)
                {
                    RelateFunctions.WriteToLogFile("Construct Diary data Just Once started");
                    // This holds the ID of the task's staff member (StaffID), by whose partner and
                    // manager the caller grouped the task. All the staff, partner and manager lookups
                    // below are keyed on it.
                    AssignToID = Convert.ToInt32(drNewData.Field<int>("StaffID"));
                    // These columns must be present in the copied table. StartDateTime is the task
                    // start that the query limited to the window.
                    strTaskType = Convert.ToString(drNewData.Field<string>("TaskType"));
                    strTaskDesc = Convert.ToString(drNewData.Field<string>("TaskDesc"));
                    dtStartDateTime = Convert.ToDateTime(drNewData.Field<DateTime>("StartDateTime"));
                    PartnerID = 0;
                    ManagerID = 0;
                    strPartnerEmail = "";
                    strPartnerSMS = "";
                    strManagerEmail = "";
                    strManagerSMS = "";
                    strPartnerName = "";
                    strManagerName = "";
                    strStaffName = "";
                    strFirstName = "";
                    strStaffEmail = "";
                    strStaffSMS = "";

                    // Name is used in the partner and manager entries, and FirstName in the staff
                    // member's own entries.
                    strStaffName = RelateFunctions.GetString("Staff", "Name", AssignToID);
                    strFirstName = RelateFunctions.GetString("Staff", "FirstName", AssignToID);
                    strStaffEmail = RelateFunctions.GetString("Staff", "Email1", AssignToID);
                    strStaffSMS = RelateFunctions.GetString("Staff", "Mobile1", AssignToID);


                    // GetID reads the staff member's PartnerID and ManagerID. A non-positive
                    // result skips the contact lookup, and the empty address then skips that
                    // recipient's entries.
                    PartnerID = RelateFunctions.GetID("Staff", "PartnerID", AssignToID);
                    ManagerID = RelateFunctions.GetID("Staff", "ManagerID", AssignToID);

                    if (ManagerID > 0)
                    {
                        GetContactDetails(ManagerID, ref strManagerSMS, ref strManagerEmail, ref strManagerName);
                    }
                    if (PartnerID > 0)
                    {
                        GetContactDetails(PartnerID, ref strPartnerSMS, ref strPartnerEmail, ref strPartnerName);
                    }
                    if (ByEmail == "Yes")
                    {
                        //Send Partner Email
                        if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                        {
                            // A partner who is also the task's staff member gets no separate partner
                            // entry about their own task.
                            if (AssignToID != PartnerID)
                                if (intRecCount == 1)
                                    strEmailBody = strEmailBody + ConstructDiaryEmailBody("Partner", strTaskType, dtStartDateTime, strPartnerName, strStaffName, strTaskDesc, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructDiaryEmailBodyMultiple("Partner", strTaskType, dtStartDateTime, strPartnerName, strStaffName, strTaskDesc, ref strSub);
                        }
                        //Send Manager Email
                        if (strManagerEmail.Trim() != "" && strManager == "Yes")
                        {
                            // In the same way, a manager whose own task it is is not also told
                            // about it as a manager.
                            if (AssignToID != ManagerID)
                                if (intRecCount == 1)
                                    strEmailBody = strEmailBody + ConstructDiaryEmailBody("Manager", strTaskType, dtStartDateTime, strManagerName, strStaffName, strTaskDesc, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructDiaryEmailBodyMultiple("Manager", strTaskType, dtStartDateTime, strManagerName, strStaffName, strTaskDesc, ref strSub);
                        }
                        //Send Staff Email
                        if (strStaff == "Yes")
                        {
                            // The staff entry uses the staff member's first name and also carries
                            // the manager name found above, which is empty when the staff member
                            // has no manager.
                            if (intRecCount == 1)
                                strEmailBody = strEmailBody + ConstructDiaryEmailBody("Staff", strTaskType, dtStartDateTime, strManagerName, strFirstName, strTaskDesc, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructDiaryEmailBodyMultiple("Staff", strTaskType, dtStartDateTime, strManagerName, strFirstName, strTaskDesc, ref strSub);
                        }
                    }
                    if (BySMS == "Yes")
                    {
                        //Send Partner SMS
                        if (strPartnerSMS.Trim() != "" && strPartner == "Yes")
                        {
                            // Both branches call the same SMS builder with the same arguments, so
                            // the row count does not change SMS text. The check that skips a
                            // partner's own task still applies.
                            if (AssignToID != PartnerID)
                                if (intRecCount == 1)
                                    strSMSBody = strSMSBody + ConstructDiarySMSBody("Partner", strTaskType, dtStartDateTime, strStaffName, strTaskDesc);
                                else
                                    strSMSBody = strSMSBody + ConstructDiarySMSBody("Partner", strTaskType, dtStartDateTime, strStaffName, strTaskDesc);
                        }
                        //Send Manager SMS
                        if (strManagerSMS.Trim() != "" && strManager == "Yes")
                        {
                            if (AssignToID != ManagerID)
                                if (intRecCount == 1)
                                {
                                    strSMSBody = strSMSBody + ConstructDiarySMSBody("Manager", strTaskType, dtStartDateTime, strStaffName, strTaskDesc);
                                }
                                else
                                    strSMSBody = strSMSBody + ConstructDiarySMSBody("Manager", strTaskType, dtStartDateTime, strStaffName, strTaskDesc);
                        }
                        // The staff SMS entry uses the staff member's first name and, like the
                        // staff email entry, depends only on the Staff flag.
                        if (strStaff == "Yes")
                        {
                            if (intRecCount == 1)
                                strSMSBody = strSMSBody + ConstructDiarySMSBody("Staff", strTaskType, dtStartDateTime, strFirstName, strTaskDesc);
                            else
                                strSMSBody = strSMSBody + ConstructDiarySMSBody("Staff", strTaskType, dtStartDateTime, strFirstName, strTaskDesc);
                        }
                    }
                    RelateFunctions.WriteToLogFile("Construct Diary data Just Once ended");
                }
            }
        }
        
    }
}

/*
 * Runs in the tray and sends budget alerts. The constructor connects, patches the database schema,
 * runs TransferAll and builds the tray menu. The fees and WIP fetch methods load every client,
 * group the clients by partner and by manager, and pass each group to the matching Construct
 * method. That method compares each client's balance with its budget and appends alert text
 * through ref strings, which the fetch method sends as at most one email and one SMS per person.
 * AlertData keeps the last overage alerted per client, section and recipient, so an unchanged
 * overage is not alerted twice.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraEditors;
using Microsoft.Win32;
using System.Net;
using System.Text;
using Quiksoft.EasyMail.Parse;
using RelateCommon.Functions;

namespace AlertManager
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Tray menu built in the constructor and attached to m_notifyicon.
        /// </summary>
        private System.Windows.Forms.ContextMenu m_menu;
        //For Email
        private string ConnectionString = "";
        /// <summary>
        /// Shared by the fetch methods and the AlertData writes. Each closes it if open, opens it
        /// for one command and closes it again, so no method may rely on it staying open.
        /// </summary>
        private System.Data.SqlClient.SqlConnection objConnection;
        Quiksoft.EasyMail.Parse.EmailMessage Message;
        //For SMS
        WebClient objClickatell;
        WebClient objsmsportal;
        IntelliSoftware.IntelliSMS objSMS;
        /// <summary>
        /// Section names; "FeesBudget" and "WIPBudget" are the same strings the budget alerts below
        /// write to AlertData.Section.
        /// </summary>
        string[] arrSection = { "Timesheet", "Diary", "Deadlines", "FeesBudget", "WIPBudget" };
        /// <summary>
        /// Filled by DriveVersionInfo in the constructor and appended to the window title.
        /// </summary>
        private static string strVersion;

        DateTime dtPracticeStartDate, dtBatchStartDate, dtBatchEndDate, dtLeavingDate, dtTakeOnDate;
        private System.Windows.Forms.Panel pnl_Body;
        private System.Windows.Forms.Button btn_AlertManagerSettings;
        private System.Windows.Forms.Label lbl_Database;
        private System.Windows.Forms.Label lbl_Server;
        private System.Windows.Forms.TextBox txt_Database;
        private System.Windows.Forms.TextBox txt_Server;
        private System.Windows.Forms.Button btn_ChangeDatabase;
        private System.Windows.Forms.Button btn_Shutdown;
        private System.Windows.Forms.Panel pnl_Message;
        public System.Windows.Forms.RichTextBox red_action;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.NotifyIcon m_notifyicon;
        public System.Windows.Forms.ProgressBar pbrMail;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.StatusBar sbarpnlElapsedTime;
        private System.Windows.Forms.Timer RemTimer;
        private System.Windows.Forms.Panel pnl_Bottom;
        Quiksoft.EasyMail.SMTP.SMTP SMTPClient = new Quiksoft.EasyMail.SMTP.SMTP();
        VelroZo.Communication objCommunication = new VelroZo.Communication();
        string strConnString = "";

        string strXML = "";
        int intCommID = 0;
        /// <summary>
        /// Added as the signature when one email covers more than one client.
        /// </summary>
        string AccountName = "";

        /// <summary>
        /// Switches for which alerts go out: one flag per alert kind, for each of daily and weekly
        /// sends to staff, partners and managers. All start false.
        /// </summary>
        bool boolSendDiaryDailyStaff = false;
        bool boolSendTimesheetDailyStaff = false;
        bool boolSendDeadlineDailyStaff = false;
        bool boolSendFeesDailyStaff = false;
        bool boolSendWIPDailyStaff = false;
        bool boolSendFeesDailyStaffJob = false;
        bool boolSendWIPDailyStaffJob = false;
        bool boolSendQuoteDailyStaff = false;
        bool boolSendCCDailyStaff = false;

        bool boolSendDiaryWeeklyStaff = false;
        bool boolSendTimesheetWeeklyStaff = false;
        bool boolSendDeadlineWeeklyStaff = false;
        bool boolSendFeesWeeklyStaff = false;
        bool boolSendWIPWeeklyStaff = false;
        bool boolSendFeesWeeklyStaffJob = false;
        bool boolSendWIPWeeklyStaffJob = false;
        bool boolSendQuoteWeeklyStaff = false;
        bool boolSendCCWeeklyStaff = false;

        bool boolSendDiaryDailyPartner = false;
        bool boolSendTimesheetDailyPartner = false;
        bool boolSendDeadlineDailyPartner = false;
        bool boolSendFeesDailyPartner = false;
        bool boolSendWIPDailyPartner = false;
        bool boolSendFeesDailyPartnerJob = false;
        bool boolSendWIPDailyPartnerJob = false;
        bool boolSendQuoteDailyPartner = false;
        bool boolSendCCDailyPartner = false;

        bool boolSendDiaryWeeklyPartner = false;
        bool boolSendTimesheetWeeklyPartner = false;
        bool boolSendDeadlineWeeklyPartner = false;
        bool boolSendFeesWeeklyPartner = false;
        bool boolSendWIPWeeklyPartner = false;
        bool boolSendFeesWeeklyPartnerJob = false;
        bool boolSendWIPWeeklyPartnerJob = false;
        bool boolSendQuoteWeeklyPartner = false;
        bool boolSendCCWeeklyPartner = false;

        bool boolSendDiaryDailyManager = false;
        bool boolSendTimesheetDailyManager = false;
        bool boolSendDeadlineDailyManager = false;
        bool boolSendFeesDailyManager = false;
        bool boolSendWIPDailyManager = false;
        bool boolSendFeesDailyManagerJob = false;
        bool boolSendWIPDailyManagerJob = false;
        bool boolSendQuoteDailyManager = false;
        bool boolSendCCDailyManager = false;

        bool boolSendDiaryWeeklyManager = false;
        bool boolSendTimesheetWeeklyManager = false;
        bool boolSendDeadlineWeeklyManager = false;
        bool boolSendFeesWeeklyManager = false;
        bool boolSendWIPWeeklyManager = false;
        bool boolSendFeesWeeklyManagerJob = false;
        bool boolSendWIPWeeklyManagerJob = false;
        bool boolSendQuoteWeeklyManager = false;
        bool boolSendCCWeeklyManager = false;


        VelroZo.TimeSheetData objAccUnitData = new VelroZo.TimeSheetData();
        
        bool boolAlreadySend = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Startup order matters. The controls must exist before the status bar and tray icon are
        /// used, and the schema must be patched before TransferAll. The tray menu is built only
        /// once the database is reachable.
        /// </summary>
        public frmMain()
        {

            InitializeComponent();
            DriveVersionInfo();
            this.Text = this.Text + " " + strVersion;
            RelateFunctions.WriteToLogFile(System.DateTime.Now + " - Alert Manager Started");
            // Set on the mail library's static License classes before UpdateDB and TransferAll
            // run.
            Quiksoft.EasyMail.SMTP.License.Key = "<EASYMAIL_SMTP_LICENSE_KEY>";
            Quiksoft.EasyMail.Parse.License.Key = "<EASYMAIL_PARSE_LICENSE_KEY>";

            // On failure the rest of setup is skipped: no schema update, transfer, tray menu,
            // timer interval or Hide. The form keeps only its designer setup.
            if (!GetData())
            {
                RelateFunctions.WriteToLogFile("Connect to database failed");
                return;
            }
            else
                RelateFunctions.WriteToLogFile("Sucessfully connected to database");


            // Adds the SendTo and JobID columns that the AlertData upserts below name, so it runs
            // before TransferAll.
            UpdateDB();
            TransferAll();

            sbarpnlElapsedTime.Text = " Running since : " + DateTime.Now;
            // objCommunication gets the static RelateVariables connection rather than
            // objConnection; strConnString keeps the matching connection string.
            objCommunication.Connection = RelateVariables.Conn;
            strConnString = RelateVariables.ConnectionString;

            // Four tray items: Start Transfer, Show, Hide and Shutdown, the last using the same
            // handler as the Close button. Double-clicking the icon also shows the form.
            m_menu = new System.Windows.Forms.ContextMenu();
            m_menu.MenuItems.Add(0, new System.Windows.Forms.MenuItem("Start Transfer", new System.EventHandler(btn_Download_Click)));
            m_menu.MenuItems.Add(1, new System.Windows.Forms.MenuItem("Show", new System.EventHandler(Show_Click)));
            m_menu.MenuItems.Add(2, new System.Windows.Forms.MenuItem("Hide", new System.EventHandler(Hide_Click)));
            m_menu.MenuItems.Add(3, new System.Windows.Forms.MenuItem("Shutdown", new System.EventHandler(btn_Shutdown_Click)));
            m_notifyicon.ContextMenu = m_menu;
            m_notifyicon.DoubleClick += new System.EventHandler(Show_Click);

            // This is the same 60-second value the designer sets. The line sets the interval only
            // and does not start the timer.
            RemTimer.Interval = 1000 * 60;   // Every Minute
            this.Hide();
        }

        // To update the database scheme for future updates
        static void UpdateDB()
        {
            // Each ALTER runs in its own try so one failure does not stop the rest. This method
            // runs at every start, so a change already applied (a column that already exists or is
            // already gone) fails and is ignored. If the connection cannot open, the outer catch
            // skips them all.
            try
            {
                // Uses its own connection built from RelateVariables.ConnectionString, because a
                // static method cannot reach the objConnection field.
                SqlConnection con = new SqlConnection(RelateVariables.ConnectionString);
                if (con.State == ConnectionState.Open) con.Close();
                con.Open();

                SqlCommand cmd = new SqlCommand();
                cmd.Connection = con;

                try
                {
                    // JobID
                    cmd.CommandText = "ALTER TABLE AlertData ADD JobID int Null ";
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    // no Statement as we don't need to show any error messages
                }
                try
                {
                    // SendTo to AlertData Table
                    cmd.CommandText = "ALTER TABLE AlertData ADD SendTo varchar(10) Null ";
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    // no Statement as we don't need to show any error messages
                }
                try
                {
                    //SendTo in TimesheetAlertData
                    cmd.CommandText = "ALTER TABLE TimesheetAlertData ADD SendTo varchar(10) Null ";
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    // no Statement as we don't need to show any error messages
                }
                // All six columns are added in one statement, so if any of them already exists
                // this statement adds none.
                try
                {
                    //Modification in AlertManagerSettings
                    cmd.CommandText = "ALTER TABLE AlertManagerSettings ADD EmailPartner varchar(10) Null,EmailManager varchar(10) Null,SMSPartner varchar(10) Null,SMSManager varchar(10) Null,FrequencyPartner varchar(10) Null,FrequencyManager varchar(10) Null  ";
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    // no Statement as we don't need to show any error messages
                }
                // The five columns are dropped in one statement, so it takes effect only while
                // every one of them still exists.
                try
                {
                    //Modification in AlertManagerSettings
                    cmd.CommandText = "ALTER TABLE AlertManagerSettings DROP Column TimeSheetEmailAlsoSendTo,DiaryEmailAlsoSendTo,DeadLineEmailAlsoSendTo,FeesEmailAlsoSendTo,WIPEmailAlsoSendTo";
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    // no Statement as we don't need to show any error messages
                }
                // Makes Section nvarchar(50) and nullable; it holds values such as "FeesBudget"
                // and "WIPBudget".
                try
                {
                    //Modification in AlertManagerSettings
                    cmd.CommandText = "ALTER TABLE AlertManagerSettings Alter Column Section nvarchar(50) Null";
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    // no Statement as we don't need to show any error messages
                }
                try
                {
                    //Modification in AlertData
                    cmd.CommandText = "ALTER TABLE AlertData Alter Column Section nvarchar(50) Null";
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    // no Statement as we don't need to show any error messages
                }
                try
                {
                    //Modification in AlertManagerSettings ExtraEmail
                    cmd.CommandText = "ALTER TABLE AlertManagerSettings ADD ExtraEmail nvarchar(500) Null";
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    // no Statement as we don't need to show any error messages
                }
                con.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// strPartner and strManager choose who is alerted, and ByEmail and BySMS choose the
        /// channels. Each counts only when it equals "Yes" exactly.
        /// </summary>
        private void FetchClientFeesDataJustOnce(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dtClient = new DataTable();

            // Loads every client with its name. The left join keeps clients without a Name row,
            // and ordering by ID sets the order of client lines in each email.
            string strSelectClient = "Select C.ID,N.Name,C.PartnerID,C.ManagerID from Client C ";
            strSelectClient = strSelectClient + " left Join Name N on N.ID=C.NameID order by C.ID ";


            SqlCommand cmdSelectClient = new SqlCommand(strSelectClient, objConnection);
            SqlDataAdapter sda = new SqlDataAdapter(cmdSelectClient);



            // If the query fails, only the cursor is reset; dtClient stays empty and the method
            // sends nothing.
            try
            {
                if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                sda.Fill(dtClient);
            }
            catch
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            objConnection.Close();
            cmdSelectClient.Dispose();

            if (dtClient.Rows.Count > 0)
            {
                ArrayList arrPartner = new ArrayList();
                ArrayList arrManager = new ArrayList();

                int intPartnerRecCount = 0;
                int intPartnerID = 0;
                int intManagerID = 0;
                // Collects distinct partner and manager IDs, leaving out zero and negative IDs, so
                // clients without one are never grouped under anyone. Example: PartnerIDs 3, 3, 0,
                // 5 give [3, 5].
                foreach (DataRow drowRow in dtClient.Rows)
                {
                    if (strPartner == "Yes")
                    {
                        intPartnerID = Convert.ToInt32(drowRow["PartnerID"]);
                        if (!arrPartner.Contains(intPartnerID))
                        {
                            if (intPartnerID > 0) arrPartner.Add(intPartnerID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManagerID = Convert.ToInt32(drowRow["ManagerID"]);
                        if (!arrManager.Contains(intManagerID)) // if it is not
                        {
                            if (intManagerID > 0) arrManager.Add(intManagerID);
                        }
                    }
                }

                intPartnerRecCount = dtClient.Select("PartnerID = " + intPartnerID).Length;
                int intManagerRecCount = dtClient.Select("ManagerID = " + intManagerID).Length;
                // One pass per partner. The partner's clients are copied into their own table, the
                // Construct method appends text for each, and the result goes out as at most one
                // email and one SMS.
                foreach (object objPartnerID in arrPartner)
                {
                    DataTable dtclientForPartner = new DataTable();
                    DataRow[] drowClient = dtClient.Select("PartnerID = " + objPartnerID);
                    // CopyToDataTable throws on an empty row set, hence the check; an ID taken
                    // from dtClient always matches at least one row.
                    if (drowClient.Length > 0)
                    {
                        dtclientForPartner = dtClient.Select("PartnerID = " + objPartnerID).CopyToDataTable<DataRow>();
                    }
                    string strSub = "";
                    string strEmailBody = "";
                    string strsms = "";
                    string strPhone = "";
                    string strPartnerEmail = "";
                    string strPartnerName = "";
                    // Fills phone, email and name for the greeting and the send calls through the
                    // ref arguments.
                    GetContactDetails(Convert.ToInt32(objPartnerID), ref strPhone, ref strPartnerEmail, ref strPartnerName);
                    int intRecCount = dtclientForPartner.Rows.Count;

                    // Passing "" for the manager flag makes the Construct method build partner
                    // text only and record the alert under SendTo "Partner".
                    ConstructClientFeesDataJustOnce(dtclientForPartner, strPartner, "", "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strsms);
                    // Call the function to send email
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strPartnerName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "FeesBudget");
                    }
                    else if (strEmailBody.Trim() != "") SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "FeesBudget");

                    //send the sms
                    if (strsms.Trim() != "")
                    {
                        SendMessage(strPhone, strsms, "Partner", strPartnerName);
                    }
                }

                // Mirror of the partner loop with "" for the partner flag, so alerts are recorded
                // under SendTo "Manager".
                foreach (object objManagerID in arrManager)
                {
                    DataTable dtclientForManager = new DataTable();
                    DataRow[] drowClient = dtClient.Select("ManagerID = " + objManagerID);
                    if (drowClient.Length > 0)
                    {
                        dtclientForManager = dtClient.Select("ManagerID = " + objManagerID).CopyToDataTable<DataRow>();
                    }
                    string strSub = "";
                    string strEmailBody = "";
                    string strsms = "";
                    string strPhone = "";
                    string strManagerEmail = "";
                    string strManagerName = "";
                    GetContactDetails(Convert.ToInt32(objManagerID), ref strPhone, ref strManagerEmail, ref strManagerName);
                    int intRecCount = dtclientForManager.Rows.Count;

                    ConstructClientFeesDataJustOnce(dtclientForManager, "", strManager, "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strsms);
                    // Call the function to send email
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strManagerName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strManagerEmail, strEmailBody, strManagerName, strSub, "Manager", "FeesBudget");
                    }
                    else if (strEmailBody.Trim() != "") SendMail(strManagerEmail, strEmailBody, strManagerName, strSub, "Manager", "FeesBudget");
                    //send the sms
                    if (strsms.Trim() != "")
                    {
                        SendMessage(strPhone, strsms, "Manager", strManagerName);
                    }
                }
            }
        }

        /// <summary>
        /// Appends alert text for the given clients to strSub, strEmailBody and strSMSBody without
        /// resetting them, so the caller passes fresh empty strings for each recipient. intRecCount
        /// picks the multi-client or single-client email format.
        /// </summary>
        private void ConstructClientFeesDataJustOnce(DataTable dtClient, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            RelateFunctions.WriteToLogFile("Construct Client Fees data Just Once started");
            foreach (DataRow drowClient in dtClient.Rows)
            {
                int intClientID = Convert.ToInt32(drowClient.Field<int>("ID"));

                // now check the client current fees balance agianst the client budget fees value .
                double dblFeesCB = RelateFunctions.GetDouble("Client", "FeesBalance", intClientID);
                // Balance and budget are read per client by ID, each with its own lookup.
                double dblFeesBudget = RelateFunctions.GetDouble("Client", "FeesBudget", intClientID);
                string strClientName = Convert.ToString(drowClient.Field<string>("Name"));
                double decDif = 0;


                int intPartnerID = 0;
                int intManagerID = 0;

                dblFeesCB = Math.Round(dblFeesCB, 2); dblFeesBudget = Math.Round(dblFeesBudget, 2);
                // A budget of zero after rounding means none is set, so the client is skipped.
                if (dblFeesBudget == 0)
                {
                    // dont need to send email
                }
                else
                {
                    // The overage is set only when the balance is above budget; otherwise it stays
                    // 0 and no alert follows. Example: budget 1000.00 and balance 1250.40 give
                    // 250.40.
                    if (dblFeesCB > dblFeesBudget && dblFeesCB > 0) //if client's current work balance is greater then budget work balance than send email
                    {
                        decDif = dblFeesCB - dblFeesBudget;
                    }

                    decDif = Math.Round(decDif, 2);

                    // Staff overrides Partner and Manager. This key must match the SendTo used by
                    // both the AlertData lookup and the write.
                    string atSendTo = "";
                    if (strPartner == "Yes") atSendTo = "Partner";
                    else if (strManager == "Yes") atSendTo = "Manager";
                    if (strStaff == "Yes") atSendTo = "Staff";

                    // Alerts only when the overage has changed. With 250.40 stored, a client still
                    // 250.40 over is skipped, while 300.00 over alerts and stores 300.00. Nothing
                    // is written when the overage is 0, so the stored value survives a drop under
                    // budget.
                    double dblAmountDue = RelateFunctions.GetDoubleFieldValue("AlertData", "AmountDue", " Where Section='FeesBudget' and  ClientID= " + intClientID + " and SendTo = '" + atSendTo + "'");
                    dblAmountDue = Math.Round(dblAmountDue, 2);

                    // Check the value in Alert Table and the diff value , if the diff is lessthan the alert value than don't send email
                    if (decDif > 0 && decDif != dblAmountDue)
                    {
                        // The overage is recorded before any text is built, so it counts as
                        // alerted even when the recipient has no email or phone.
                        InsertBugetData("FeesBudget", intClientID, decDif, atSendTo);

                        // Now send Email
                        string strPartnerSalutation = "";
                        string strPartnerEmail = "";
                        string strPartnerContactNo = "";
                        string strManagerSalutation = "";
                        string strManagerEmail = "";
                        string strManagerContactNo = "";
                        string strUserName = "";
                        intPartnerID = Convert.ToInt32(drowClient.Field<int>("PartnerID"));
                        intManagerID = Convert.ToInt32(drowClient.Field<int>("ManagerID"));
                        // Both people's details are looked up, but text is added only for the side
                        // whose flag is "Yes" and who has an email address or phone number.
                        if (intManagerID > 0)
                        {
                            GetContactDetails(intManagerID, ref strManagerContactNo, ref strManagerEmail, ref strManagerSalutation);
                        }
                        if (intPartnerID > 0)
                        {
                            GetContactDetails(intPartnerID, ref strPartnerContactNo, ref strPartnerEmail, ref strPartnerSalutation);
                        }
                        if (ByEmail == "Yes")
                        {
                            if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                            {
                                strUserName = RelateFunctions.GetString("Staff", "FirstName", intPartnerID);

                                // Multi-client wording when the recipient has more than one
                                // client, single-client wording otherwise; strSub is passed
                                // through by ref.
                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructFeesWIPEmailBodyMultiple("Fees", strClientName, strUserName, dblFeesBudget, dblFeesCB, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructFeesWIPEmailBody("Fees", strClientName, strUserName, dblFeesBudget, dblFeesCB, ref strSub);

                            }
                            if (strManagerEmail.Trim() != "" && strManager == "Yes")
                            {
                                strUserName = RelateFunctions.GetString("Staff", "FirstName", intManagerID);
                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructFeesWIPEmailBodyMultiple("Fees", strClientName, strUserName, dblFeesBudget, dblFeesCB, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructFeesWIPEmailBody("Fees", strClientName, strUserName, dblFeesBudget, dblFeesCB, ref strSub);
                            }
                        }
                        // SMS text is built from the same figures whether or not ByEmail is set.
                        if (BySMS == "Yes")
                        {
                            if (strPartnerContactNo.Trim() != "" && strPartner == "Yes")
                            {
                                strUserName = RelateFunctions.GetString("Staff", "FirstName", intPartnerID);
                                strSMSBody = strSMSBody + ConstructFeesWIPSMSBody("Fees", strClientName, strUserName, dblFeesBudget, dblFeesCB);
                            }
                            if (strManagerContactNo.Trim() != "" && strManager == "Yes")
                            {
                                strUserName = RelateFunctions.GetString("Staff", "FirstName", intManagerID);
                                strSMSBody = strSMSBody + ConstructFeesWIPSMSBody("Fees", strClientName, strUserName, dblFeesBudget, dblFeesCB);
                            }
                        }
                    }
                    // Logged once per client that has a budget, because it sits inside the loop.
                    RelateFunctions.WriteToLogFile("Construct Client Fees data Just Once ended");
                }
            }
        }

        /// <summary>
        /// Same grouping and sending as the fees version, but for WIP. The query has no ORDER BY,
        /// so client order within an email follows whatever order the server returns.
        /// </summary>
        private void FetchClientWIPDataJustOnce(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dtClient = new DataTable();
            string strSelectClient = "Select C.ID,N.Name,C.PartnerID,C.ManagerID from Client C ";
            strSelectClient = strSelectClient + " left Join Name N on N.ID=C.NameID ";
            SqlCommand cmdSelectClient = new SqlCommand(strSelectClient, objConnection);
            SqlDataAdapter sda = new SqlDataAdapter(cmdSelectClient);

            try
            {
                if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                sda.Fill(dtClient);
            }
            catch
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            objConnection.Close();
            cmdSelectClient.Dispose();

            if (dtClient.Rows.Count > 0)
            {
                ArrayList arrPartner = new ArrayList();
                ArrayList arrManager = new ArrayList();

                int intPartnerRecCount = 0;
                int intPartnerID = 0;
                int intManagerID = 0;
                foreach (DataRow drowRow in dtClient.Rows)
                {
                    if (strPartner == "Yes")
                    {
                        intPartnerID = Convert.ToInt32(drowRow["PartnerID"]);
                        if (!arrPartner.Contains(intPartnerID))
                        {
                            if (intPartnerID > 0) arrPartner.Add(intPartnerID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManagerID = Convert.ToInt32(drowRow["ManagerID"]);
                        if (!arrManager.Contains(intManagerID)) // if it is not
                        {
                            if (intManagerID > 0) arrManager.Add(intManagerID);
                        }
                    }
                }

                int intManagerRecCount = dtClient.Select("ManagerID = " + intManagerID).Length;
                intPartnerRecCount = dtClient.Select("PartnerID = " + intPartnerID).Length;
                // Partner loop, identical to the fees version except that mail is tagged
                // "WIPBudget".
                foreach (object objPartnerID in arrPartner)
                {
                    DataTable dtclientForPartner = new DataTable();
                    DataRow[] drowClient = dtClient.Select("PartnerID = " + objPartnerID);
                    if (drowClient.Length > 0)
                    {
                        dtclientForPartner = dtClient.Select("PartnerID = " + objPartnerID).CopyToDataTable<DataRow>();
                    }
                    string strSub = "";
                    string strEmailBody = "";
                    string strsms = "";
                    string strPhone = "";
                    string strPartnerEmail = "";
                    string strPartnerName = "";
                    GetContactDetails(Convert.ToInt32(objPartnerID), ref strPhone, ref strPartnerEmail, ref strPartnerName);
                    int intRecCount = dtclientForPartner.Rows.Count;

                    ConstructClientWIPDataJustOnce(dtclientForPartner, strPartner, "", "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strsms);
                    // Call the function to send email
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strPartnerName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "WIPBudget");
                    }
                    else if (strEmailBody.Trim() != "") SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "WIPBudget");
                    //send the sms
                    if (strsms.Trim() != "")
                    {
                        SendMessage(strPhone, strsms, "Partner", strPartnerName);
                    }
                }
                // Manager loop; "" for the partner flag records alerts under SendTo "Manager".
                foreach (object objManagerID in arrManager)
                {
                    DataTable dtclientForManager = new DataTable();
                    DataRow[] drowClient = dtClient.Select("ManagerID = " + objManagerID);
                    if (drowClient.Length > 0)
                    {
                        dtclientForManager = dtClient.Select("ManagerID = " + objManagerID).CopyToDataTable<DataRow>();
                    }
                    string strSub = "";
                    string strEmailBody = "";
                    string strsms = "";
                    string strPhone = "";
                    string strManagerEmail = "";
                    string strManagerName = "";
                    GetContactDetails(Convert.ToInt32(objManagerID), ref strPhone, ref strManagerEmail, ref strManagerName);
                    int intRecCount = dtclientForManager.Rows.Count;

                    ConstructClientWIPDataJustOnce(dtclientForManager, "", strManager, "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strsms);
                    // Call the function to send email
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strManagerName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strManagerEmail, strEmailBody, strManagerName, strSub, "Manager", "WIPBudget");
                    }
                    else if (strEmailBody.Trim() != "") SendMail(strManagerEmail, strEmailBody, strManagerName, strSub, "Manager", "WIPBudget");
                    //send the sms
                    if (strsms.Trim() != "")
                    {
                        SendMessage(strPhone, strsms, "Manager", strManagerName);
                    }
                }
            }
        }

        /// <summary>
        /// WIP counterpart of the fees method: it compares WIPBalance with WIPBudget and records
        /// under Section "WIPBudget". Here the start message is logged once per client.
        /// </summary>
        private void ConstructClientWIPDataJustOnce(DataTable dtClient, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            foreach (DataRow drowClient in dtClient.Rows)
            {
                RelateFunctions.WriteToLogFile("Construct Client WIP data Just Once started");
                int intClientID = Convert.ToInt32(drowClient.Field<int>("ID"));

                // now check the client current WIP balance agianst the client budget WIP value .
                double dblWIPCB = RelateFunctions.GetDouble("Client", "WIPBalance", intClientID);
                double dblWIPBudget = RelateFunctions.GetDouble("Client", "WIPBudget", intClientID);
                string strClientName = Convert.ToString(drowClient.Field<string>("Name"));
                double decDif = 0;
                int intPartnerID = 0;
                int intManagerID = 0;

                // Round and compare
                dblWIPCB = Math.Round(dblWIPCB, 2);
                dblWIPBudget = Math.Round(dblWIPBudget, 2);
                if (dblWIPBudget == 0)
                {
                    // dont need to send email
                }
                else
                {
                    // Overage as in the fees version. Example: budget 500.00 and balance 620.25
                    // give 120.25.
                    if (dblWIPCB > dblWIPBudget && dblWIPCB > 0) //if client's current work balance is greater then budget work balance than send email
                    {
                        decDif = dblWIPCB - dblWIPBudget;
                    }

                    decDif = Math.Round(decDif, 2);

                    string atSendTo = "";
                    if (strPartner == "Yes") atSendTo = "Partner";
                    else if (strManager == "Yes") atSendTo = "Manager";
                    if (strStaff == "Yes") atSendTo = "Staff";


                    double dblAmountDue = RelateFunctions.GetDoubleFieldValue("AlertData", "AmountDue", " Where Section='WIPBudget' and  ClientID= " + intClientID + " and SendTo = '" + atSendTo + "'");
                    // Unlike the fees check, the first test rounds the overage to a whole number
                    // with .NET's default to-even rounding. So 0.40 or 0.50 over budget raises no
                    // alert, while 0.51 does. The second test compares against the stored overage
                    // at two decimals.
                    dblAmountDue = Math.Round(dblAmountDue, 2);
                    // Check the value in Alert Table and the diff value , if the diff is lessthan the alert value than don't send email
                    if (Math.Round(decDif) > 0 && Math.Round(decDif, 2) != Math.Round(dblAmountDue, 2))
                    {
                        // Recorded before the text is built, as in the fees version.
                        InsertBugetData("WIPBudget", intClientID, decDif, atSendTo);

                        // Now send Email
                        string strPartnerSalutation = "";
                        string strPartnerEmail = "";
                        string strPartnerContactNo = "";
                        string strManagerSalutation = "";
                        string strManagerEmail = "";
                        string strManagerContactNo = "";
                        string strUserName = "";
                        intPartnerID = Convert.ToInt32(drowClient.Field<int>("PartnerID"));
                        intManagerID = Convert.ToInt32(drowClient.Field<int>("ManagerID"));

                        // Details for both people are fetched, but text follows only the flags and
                        // the available contact details.
                        if (intManagerID > 0)
                        {
                            GetContactDetails(intManagerID, ref strManagerContactNo, ref strManagerEmail, ref strManagerSalutation);
                        }
                        if (intPartnerID > 0)
                        {
                            GetContactDetails(intPartnerID, ref strPartnerContactNo, ref strPartnerEmail, ref strPartnerSalutation);
                        }
                        if (ByEmail == "Yes")
                        {
                            if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                            {
                                strUserName = RelateFunctions.GetString("Staff", "FirstName", intPartnerID);

                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructFeesWIPEmailBodyMultiple("WIP", strClientName, strUserName, dblWIPBudget, dblWIPCB, ref strSub);
                                else
                                    // for individual emails and report WIP
                                    strEmailBody = strEmailBody + ConstructFeesWIPEmailBody("WIP", strClientName, strUserName, dblWIPBudget, dblWIPCB, ref strSub);

                            }
                            if (strManagerEmail.Trim() != "" && strManager == "Yes")
                            {
                                strUserName = RelateFunctions.GetString("Staff", "FirstName", intManagerID);

                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructFeesWIPEmailBodyMultiple("WIP", strClientName, strUserName, dblWIPBudget, dblWIPCB, ref strSub);
                                else
                                    // for individual emails and report WIP
                                    strEmailBody = strEmailBody + ConstructFeesWIPEmailBody("WIP", strClientName, strUserName, dblWIPBudget, dblWIPCB, ref strSub);

                            }
                        }
                        if (BySMS == "Yes")
                        {
                            if (strPartnerContactNo.Trim() != "" && strPartner == "Yes")
                            {
                                strUserName = RelateFunctions.GetString("Staff", "FirstName", intPartnerID);
                                strSMSBody = strSMSBody + ConstructFeesWIPSMSBody("WIP", strClientName, strUserName, dblWIPBudget, dblWIPCB);
                            }
                            if (strManagerContactNo.Trim() != "" && strManager == "Yes")
                            {
                                strUserName = RelateFunctions.GetString("Staff", "FirstName", intManagerID);
                                strSMSBody = strSMSBody + ConstructFeesWIPSMSBody("WIP", strClientName, strUserName, dblWIPBudget, dblWIPCB);
                            }
                        }
                    }
                    RelateFunctions.WriteToLogFile("Construct Client WIP data Just Once ended");
                }
            }
        }

        /// <summary>
        /// Upsert into AlertData keyed on Section, ClientID, JobID and SendTo: it updates AmountDue
        /// when the row exists and inserts it otherwise. ExecuteNonQuery discards the trailing
        /// SELECT's result. Any failure is swallowed apart from resetting the cursor.
        /// </summary>
        private void InsertBugetDataForJob(string strSection, int intClientID, double dblAmt, int intJobID, string strSendTo)
        {
            string sql = " IF EXISTS (Select * from AlertData where Section=@Section and ClientID=@ClientID and JobID=@JobID and SendTo=@SendTo) " +
                         " Update AlertData set  AmountDue=@AmountDue,ClientID=@ClientID where  Section=@Section and ClientID=@ClientID and JobID=@JobID and SendTo=@SendTo " +
                         " ELSE  INSERT INTO AlertData ( Section,AmountDue,ClientID,JobID,SendTo) " +
                         " VALUES (@Section,@AmountDue,@ClientID,@JobID,@SendTo) " +
                         " SELECT @@IDENTITY AS ID";
            SqlCommand cmd = new SqlCommand(sql, objConnection);
            cmd.Parameters.AddWithValue("@Section", strSection);
            cmd.Parameters.AddWithValue("@AmountDue", dblAmt);
            cmd.Parameters.AddWithValue("@ClientID", intClientID);
            cmd.Parameters.AddWithValue("@JobID", intJobID);
            cmd.Parameters.AddWithValue("@SendTo", strSendTo);
            try
            {
                // Closed first so Open never runs on an already open connection.
                if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                cmd.ExecuteNonQuery();
            }
            catch
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            // Runs whether or not the command failed, leaving objConnection closed for the next
            // caller.
            objConnection.Close();
            cmd.Dispose();
        }

        /// <summary>
        /// Same upsert keyed on Section, ClientID and SendTo. New rows get no JobID, and because
        /// JobID is not matched, an update also changes job rows for that section, client and
        /// recipient.
        /// </summary>
        private void InsertQuotesData(string strSection, int intClientID, double dblAmt, string strSendTo)
        {
            string sql = " IF EXISTS (Select * from AlertData where Section=@Section and ClientID=@ClientID and SendTo=@SendTo) " +
                         " Update AlertData set  AmountDue=@AmountDue,ClientID=@ClientID where  Section=@Section and ClientID=@ClientID and SendTo=@SendTo" +
                         " ELSE  INSERT INTO AlertData ( Section,AmountDue,ClientID,SendTo) " +
                         " VALUES (@Section,@AmountDue,@ClientID,@SendTo) " +
                         " SELECT @@IDENTITY AS ID";
            SqlCommand cmd = new SqlCommand(sql, objConnection);
            cmd.Parameters.AddWithValue("@Section", strSection);
            cmd.Parameters.AddWithValue("@AmountDue", dblAmt);
            cmd.Parameters.AddWithValue("@ClientID", intClientID);
            cmd.Parameters.AddWithValue("@SendTo", strSendTo);
            try
            {
                if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                cmd.ExecuteNonQuery();
            }
            catch
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            objConnection.Close();
            cmd.Dispose();
        }

        /// <summary>
        /// Stores the overage that the Construct methods compare against on the next run. If the
        /// write fails, the stored value stays as it was, so the next run alerts again for the same
        /// overage.
        /// </summary>
        private void InsertBugetData(string strSection, int intClientID, double dblAmt, string strSendTo)
        {
            string sql = " IF EXISTS (Select * from AlertData where Section=@Section and ClientID=@ClientID and SendTo=@SendTo) " +
                         " Update AlertData set  AmountDue=@AmountDue,ClientID=@ClientID where  Section=@Section and ClientID=@ClientID and SendTo=@SendTo" +
                         " ELSE  INSERT INTO AlertData ( Section,AmountDue,ClientID,SendTo) " +
                         " VALUES (@Section,@AmountDue,@ClientID,@SendTo) " +
                         " SELECT @@IDENTITY AS ID";
            SqlCommand cmd = new SqlCommand(sql, objConnection);
            cmd.Parameters.AddWithValue("@Section", strSection);
            cmd.Parameters.AddWithValue("@AmountDue", dblAmt);
            cmd.Parameters.AddWithValue("@ClientID", intClientID);
            cmd.Parameters.AddWithValue("@SendTo", strSendTo);
            try
            {
                // Closed first so Open never runs on an already open connection.
                if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                cmd.ExecuteNonQuery();
            }
            catch
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            // Closed after success or failure so the next method finds the shared connection
            // closed.
            objConnection.Close();
            cmd.Dispose();
        }

    }
}

/*
 * Sends alerts by e-mail and SMS, and supplies the weekly gate and the timesheet batch figures.
 * ConnectSmtp must succeed first: it sets up the shared SMTPClient from the sender account and
 * sets strSenderEmail and AccountName. SendMail uses those as the sender, and SendMessage passes
 * AccountName as the SMS sender. GetExtraEmail and GetBatchAccountableUnits each reopen the form's
 * objConnection for one query and leave it closed afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Quiksoft.EasyMail.SMTP;
using RelateCommon.Functions;

namespace AlertManager
{
    // The sending side of the alert pass: the SMTP connection from the sender account, e-mail and
    // SMS sending, the weekly gate and the timesheet batch figures.
    public partial class frmMain
    {
        /// <summary>
        /// Empty until ConnectSmtp succeeds; SendMail puts it in the From address.
        /// </summary>
        private string strSenderEmail = "";

        /// <summary>
        /// Sets up SMTPClient from the sender account (the MailSettings row that
        /// frm_DefaultMailSettings keeps) and checks that its server answers. On failure lsError
        /// says why. lsUserLike gets the sender as "Name &lt;address&gt;".
        /// </summary>
        private bool ConnectSmtp(ref string lsError, ref string lsUserLike)
        {
            // Created before the try so that the finally block can close its connection on every
            // exit path.
            VelroZo.MailSettings objMailSettings = new VelroZo.MailSettings();
            try
            {
                objMailSettings.Connection = new SqlConnection(RelateVariables.ConnectionString);
                objMailSettings.StaffID = frm_DefaultMailSettings.intSenderStaffID;
                objMailSettings.ID = objMailSettings.GetFirstID();
                // The checks short-circuit: FetchData runs only when an ID above 0 was found. An
                // account with no SMTP server or no address fails the same way as no account.
                if (objMailSettings.ID <= 0 || !objMailSettings.FetchData() || objMailSettings.SMTPServer == "" || objMailSettings.Email == "")
                {
                    lsError = "No sender mail settings";
                    return false;
                }
                // The client is disconnected and its server list emptied first, so a repeat call
                // replaces the earlier account instead of adding a second server.
                SMTPClient.Disconnect();
                SMTPClient.SMTPServers.Clear();
                // A port of 0 or less falls back to 25, e.g. 0 gives 25 while 587 stays 587; plain
                // authentication is used only when the account asks for it.
                SMTPServer objServer = SMTPClient.SMTPServers.Add(objMailSettings.SMTPServer, objMailSettings.SMTPPort > 0 ? objMailSettings.SMTPPort : 25,
                    objMailSettings.SMTPUserName, objMailSettings.SMTPUserPassword, objMailSettings.IsAuthenticate ? AuthMode.Plain : AuthMode.None);
                // Only the exact text "SSL" turns SSL on; any other value, including "ssl", leaves
                // it off.
                objServer.UseSSL = objMailSettings.OutSSL == "SSL";
                // Connecting now means an unreachable server fails here, with its message in
                // lsError, rather than at the first send.
                SMTPClient.Connect();

                // The sender values are stored only after the connection succeeds, so a failed
                // call leaves the previous ones in place.
                strSenderEmail = objMailSettings.Email;
                AccountName = objMailSettings.AccountName;
                lsUserLike = AccountName + " <" + strSenderEmail + ">";
                return true;
            }
            catch (Exception ex)
            {
                lsError = ex.Message;
                RelateFunctions.WriteToLogFile("ConnectSmtp - " + ex.Message);
                return false;
            }
            finally
            {
                if (objMailSettings.Connection != null) objMailSettings.Connection.Close();
            }
        }

        /// <summary>
        /// Mails one alert to strEmail through SMTPClient, copying the section's extra addresses
        /// (AlertManagerSettings.ExtraEmail, separated by ; or ,). Returns whether it went.
        /// </summary>
        private bool SendMail(string strEmail, string strBody, string strName, string strSubject, string strSendTo, string strSection)
        {
            // An invalid recipient is logged and skipped without contacting the server.
            if (!IsValidEmailID(strEmail))
            {
                RelateFunctions.WriteToLogFile("SendMail - " + strSection + " " + strSendTo + " " + strName + " has no valid e-mail address");
                return false;
            }
            try
            {
                EmailMessage objMessage = new EmailMessage();
                objMessage.From.Email = strSenderEmail;
                objMessage.From.Name = AccountName;
                objMessage.Recipients.Add(strEmail, strName, RecipientType.To);
                // The extra list is read from the database for every message. Empty entries are
                // dropped, so "a; b,,c" gives a, b and c after trimming, and each invalid entry is
                // left out silently.
                foreach (string strExtra in GetExtraEmail(strSection).Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (IsValidEmailID(strExtra.Trim())) objMessage.Recipients.Add(strExtra.Trim(), "", RecipientType.CC);
                }
                objMessage.Subject = strSubject;
                objMessage.BodyParts.Add(strBody);
                // A send failure throws into the catch below, so the log and the action pane
                // record only messages that went.
                SMTPClient.Send(objMessage);
                RelateFunctions.WriteToLogFile(DateTime.Now + " - " + strSection + " e-mail sent to " + strSendTo + " " + strName + " (" + strEmail + ")");
                red_action.AppendText(DateTime.Now + " - " + strSubject + " sent to " + strName + "\n");
                return true;
            }
            catch (Exception ex)
            {
                RelateFunctions.WriteToLogFile("SendMail - " + strSection + " to " + strEmail + " : " + ex.Message);
                return false;
            }
        }

        private string GetExtraEmail(string strSection)
        {
            string strExtra = "";
            SqlCommand objCommand = new SqlCommand("SELECT ExtraEmail FROM AlertManagerSettings WHERE Section = @Section", objConnection);
            objCommand.Parameters.AddWithValue("@Section", strSection.Trim());
            try
            {
                // An open connection is closed and reopened, so the query starts from a fresh open
                // whatever state earlier code left.
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                // Convert.ToString gives "" both for no row and for NULL, so a section without
                // extra addresses yields "".
                strExtra = Convert.ToString(objCommand.ExecuteScalar());
            }
            catch (SqlException ex)
            {
                RelateFunctions.WriteToLogFile("GetExtraEmail - " + ex.Message);
            }
            // Runs after the catch, so a SQL error still leaves the connection closed; other
            // exception types are not caught here.
            objConnection.Close();
            objCommand.Dispose();
            return strExtra;
        }

        /// <summary>
        /// Sends one SMS alert through IntelliSMS to the gateway that the config file names
        /// (SMSGateway, SMSUserName, SMSPassword). Returns whether the gateway took it.
        /// </summary>
        private bool SendMessage(string strPhone, string strText, string strSendTo, string strName)
        {
            // A null or blank number is logged and reported as not sent, without creating the
            // gateway client.
            if (strPhone == null || strPhone.Trim() == "")
            {
                RelateFunctions.WriteToLogFile("SendMessage - " + strSendTo + " " + strName + " has no phone number");
                return false;
            }
            try
            {
                // The client is created once and reused. The gateway and login are copied from
                // RelateVariables on every call, so values reread from the config file apply to
                // the next message.
                if (objSMS == null) objSMS = new IntelliSoftware.IntelliSMS();
                objSMS.PrimaryGateway = RelateVariables.SMSGateway;
                objSMS.Username = RelateVariables.SMSUserName;
                objSMS.Password = RelateVariables.SMSPassword;
                // The returned message ID goes only to the log.
                string strMessageID = objSMS.SendMessage(strPhone.Trim(), strText.Trim(), AccountName);
                RelateFunctions.WriteToLogFile(DateTime.Now + " - SMS sent to " + strSendTo + " " + strName + " (" + strPhone + ") : " + strMessageID);
                red_action.AppendText(DateTime.Now + " - SMS sent to " + strName + "\n");
                return true;
            }
            catch (Exception ex)
            {
                RelateFunctions.WriteToLogFile("SendMessage - " + strPhone + " : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The weekly counterpart of boolSendDaily: weekly alerts may go out on Monday between 00:01
        /// and 00:30, once per section and recipient type (a set flag means already sent this week).
        /// Outside that window every weekly flag is cleared and false is returned.
        /// </summary>
        bool boolSendWeekly(string strSection, string strSendTo)
        {
            // The time is read once, so the day, hour and minute all come from the same moment.
            DateTime objDate = DateTime.Now;
            // The window is Monday 00:01 to 00:30:59: 00:15 passes, while 00:00 and 00:31 fall
            // through to the clearing below.
            if (objDate.DayOfWeek == DayOfWeek.Monday && objDate.Hour == 0 && (objDate.Minute >= 1 && objDate.Minute <= 30))
            {
                bool blnStaff = false, blnPartner = false, blnManager = false;
                switch (strSection)
                {
                    case "Diary": blnStaff = boolSendDiaryWeeklyStaff; blnPartner = boolSendDiaryWeeklyPartner; blnManager = boolSendDiaryWeeklyManager; break;
                    case "Timesheet": blnStaff = boolSendTimesheetWeeklyStaff; blnPartner = boolSendTimesheetWeeklyPartner; blnManager = boolSendTimesheetWeeklyManager; break;
                    case "Deadlines": blnStaff = boolSendDeadlineWeeklyStaff; blnPartner = boolSendDeadlineWeeklyPartner; blnManager = boolSendDeadlineWeeklyManager; break;
                    case "FeesBudget": blnStaff = boolSendFeesWeeklyStaff; blnPartner = boolSendFeesWeeklyPartner; blnManager = boolSendFeesWeeklyManager; break;
                    case "JobFeesBudget": blnStaff = boolSendFeesWeeklyStaffJob; blnPartner = boolSendFeesWeeklyPartnerJob; blnManager = boolSendFeesWeeklyManagerJob; break;
                    case "WIPBudget": blnStaff = boolSendWIPWeeklyStaff; blnPartner = boolSendWIPWeeklyPartner; blnManager = boolSendWIPWeeklyManager; break;
                    case "JobWIPBudget": blnStaff = boolSendWIPWeeklyStaffJob; blnPartner = boolSendWIPWeeklyPartnerJob; blnManager = boolSendWIPWeeklyManagerJob; break;
                    case "Quotes": blnStaff = boolSendQuoteWeeklyStaff; blnPartner = boolSendQuoteWeeklyPartner; blnManager = boolSendQuoteWeeklyManager; break;
                    case "Credit Control": blnStaff = boolSendCCWeeklyStaff; blnPartner = boolSendCCWeeklyPartner; blnManager = boolSendCCWeeklyManager; break;
                }
                // A true flag for the matching recipient type blocks sending. An unlisted section,
                // or a strSendTo other than Staff, Partner or Manager, returns true; this method
                // never sets a flag to true.
                if ((blnStaff && strSendTo == "Staff") || (blnPartner && strSendTo == "Partner") || (blnManager && strSendTo == "Manager"))
                    return false;
                return true;
            }
            // Every call outside the window clears all 27 flags that the switch reads, so each
            // week's window starts with nothing marked as sent.
            boolSendFeesWeeklyPartner = false; boolSendFeesWeeklyPartnerJob = false; boolSendWIPWeeklyPartner = false; boolSendWIPWeeklyPartnerJob = false;
            boolSendDeadlineWeeklyPartner = false; boolSendTimesheetWeeklyPartner = false; boolSendDiaryWeeklyPartner = false; boolSendQuoteWeeklyPartner = false; boolSendCCWeeklyPartner = false;

            boolSendFeesWeeklyManager = false; boolSendFeesWeeklyManagerJob = false; boolSendWIPWeeklyManager = false; boolSendWIPWeeklyManagerJob = false;
            boolSendDeadlineWeeklyManager = false; boolSendTimesheetWeeklyManager = false; boolSendDiaryWeeklyManager = false; boolSendQuoteWeeklyManager = false; boolSendCCWeeklyManager = false;

            boolSendFeesWeeklyStaff = false; boolSendFeesWeeklyStaffJob = false; boolSendWIPWeeklyStaff = false; boolSendWIPWeeklyStaffJob = false;
            boolSendDeadlineWeeklyStaff = false; boolSendTimesheetWeeklyStaff = false; boolSendDiaryWeeklyStaff = false; boolSendQuoteWeeklyStaff = false; boolSendCCWeeklyStaff = false;
            return false;
        }

        /// <summary>
        /// The staff member's current batch (this week, Sunday to Saturday): the time units posted
        /// to WIP in it (dblPostedUnits), the units still to post against the accountable units that
        /// GetTSMSettings read (dblOutstandingUnits, never below 0), and the week number.
        /// </summary>
        private void GetBatchAccountableUnits(int intStaffID, ref double dblPostedUnits, ref double dblOutstandingUnits, ref int intWeekID)
        {
            // The start is six days before the end, at midnight of that date, so the range spans
            // seven calendar days; both dates stay in the form's dtBatch fields.
            dtBatchEndDate = GetWeekLastdate();
            dtBatchStartDate = dtBatchEndDate.Date.AddDays(-6);
            // Weeks start on Sunday, and week 1 is the one holding the year's first day; the count
            // uses the batch start and the current culture's calendar.
            intWeekID = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(dtBatchStartDate, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
            // Reset first, so an error leaves 0 for both while intWeekID is already set.
            dblPostedUnits = 0;
            dblOutstandingUnits = 0;

            // Only time transactions count, and both dates are inclusive.
            string strSQL = "SELECT SUM(Units) FROM WIP WHERE StaffID = @StaffID AND TranType = 'Time' AND TranDate >= @StartDate AND TranDate <= @EndDate";
            SqlCommand objCommand = new SqlCommand(strSQL, objConnection);
            objCommand.Parameters.AddWithValue("@StaffID", intStaffID);
            objCommand.Parameters.AddWithValue("@StartDate", dtBatchStartDate);
            objCommand.Parameters.AddWithValue("@EndDate", dtBatchEndDate);
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                object objSum = objCommand.ExecuteScalar();
                // SUM over no rows is NULL, which leaves 0 posted; the total is rounded to two
                // places.
                if (objSum != null && objSum != DBNull.Value) dblPostedUnits = Math.Round(Convert.ToDouble(objSum), 2);
                // Accountable 37.5 with 29.25 posted gives 8.25, while 40 posted gives 0 rather
                // than -2.5.
                dblOutstandingUnits = Math.Max(0, Math.Round(RelateFunctions.dblTSMAccUnits - dblPostedUnits, 2));
            }
            catch (SqlException ex)
            {
                RelateFunctions.WriteToLogFile("GetBatchAccountableUnits - " + ex.Message);
            }
            // Closed after the catch, as in GetExtraEmail, so the connection is left closed.
            objConnection.Close();
            objCommand.Dispose();
        }
    }
}
